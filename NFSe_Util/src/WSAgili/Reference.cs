namespace NFSe_Util.WSAgili {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void CancelarNfseCompletedEventHandler(object sender, CancelarNfseCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void ConsultarLoteRpsCompletedEventHandler(object sender, ConsultarLoteRpsCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void ConsultarNfsePorRpsCompletedEventHandler(object sender, ConsultarNfsePorRpsCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void GerarNfseCompletedEventHandler(object sender, GerarNfseCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void RecepcionarLoteRpsCompletedEventHandler(object sender, RecepcionarLoteRpsCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void SubstituirNfseCompletedEventHandler(object sender, SubstituirNfseCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="ServicoNFSeBinding", Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public partial class ServicoNFSe : SoapHttpClientProtocol {

        public Token TokenValue;

        [SoapHeader("TokenValue")]
        [SoapDocumentMethod("http://www.abrasf.org.br/nfse.xsd/RecepcionarLoteRps", RequestNamespace="http://www.abrasf.org.br/nfse.xsd", ResponseNamespace="http://www.abrasf.org.br/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string RecepcionarLoteRps(string nfseCabecMsg, string nfseDadosMsg) {
            object[] results = this.Invoke("RecepcionarLoteRps", new object[] { nfseCabecMsg, nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapHeader("TokenValue")]
        [SoapDocumentMethod("http://www.abrasf.org.br/nfse.xsd/GerarNfse", RequestNamespace="http://www.abrasf.org.br/nfse.xsd", ResponseNamespace="http://www.abrasf.org.br/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string GerarNfse(string nfseCabecMsg, string nfseDadosMsg) {
            object[] results = this.Invoke("GerarNfse", new object[] { nfseCabecMsg, nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapHeader("TokenValue")]
        [SoapDocumentMethod("http://www.abrasf.org.br/nfse.xsd/CancelarNfse", RequestNamespace="http://www.abrasf.org.br/nfse.xsd", ResponseNamespace="http://www.abrasf.org.br/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string CancelarNfse(string nfseCabecMsg, string nfseDadosMsg) {
            object[] results = this.Invoke("CancelarNfse", new object[] { nfseCabecMsg, nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapHeader("TokenValue")]
        [SoapDocumentMethod("http://www.abrasf.org.br/nfse.xsd/SubstituirNfse", RequestNamespace="http://www.abrasf.org.br/nfse.xsd", ResponseNamespace="http://www.abrasf.org.br/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string SubstituirNfse(string nfseCabecMsg, string nfseDadosMsg) {
            object[] results = this.Invoke("SubstituirNfse", new object[] { nfseCabecMsg, nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapHeader("TokenValue")]
        [SoapDocumentMethod("http://www.abrasf.org.br/nfse.xsd/ConsultarLoteRps", RequestNamespace="http://www.abrasf.org.br/nfse.xsd", ResponseNamespace="http://www.abrasf.org.br/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarLoteRps(string nfseCabecMsg, string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarLoteRps", new object[] { nfseCabecMsg, nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapHeader("TokenValue")]
        [SoapDocumentMethod("http://www.abrasf.org.br/nfse.xsd/ConsultarNfsePorRps", RequestNamespace="http://www.abrasf.org.br/nfse.xsd", ResponseNamespace="http://www.abrasf.org.br/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarNfsePorRps(string nfseCabecMsg, string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarNfsePorRps", new object[] { nfseCabecMsg, nfseDadosMsg });
            return ((string)(results[0]));
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [XmlRoot(Namespace="http://www.abrasf.org.br/nfse.xsd", IsNullable=false)]
    public partial class Token : SoapHeader {
        public string Chave;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public partial class CancelarNfseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal CancelarNfseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public partial class ConsultarLoteRpsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal ConsultarLoteRpsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public partial class ConsultarNfsePorRpsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal ConsultarNfsePorRpsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public partial class GerarNfseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal GerarNfseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public partial class RecepcionarLoteRpsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal RecepcionarLoteRpsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public partial class SubstituirNfseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal SubstituirNfseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }
}
