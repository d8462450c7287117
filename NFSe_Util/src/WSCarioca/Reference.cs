namespace NFSe_Util.WSCarioca {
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
    public delegate void ConsultarNfseCompletedEventHandler(object sender, ConsultarNfseCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void ConsultarNfsePorRpsCompletedEventHandler(object sender, ConsultarNfsePorRpsCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void ConsultarSituacaoLoteRpsCompletedEventHandler(object sender, ConsultarSituacaoLoteRpsCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void RecepcionarLoteRpsCompletedEventHandler(object sender, RecepcionarLoteRpsCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="NfseBinding", Namespace="http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd")]
    public partial class Nfse : SoapHttpClientProtocol {

        [SoapDocumentMethod("http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd/CancelarNfse", RequestNamespace="http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", ResponseNamespace="http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string CancelarNfse(string nfseDadosMsg) {
            object[] results = this.Invoke("CancelarNfse", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd/ConsultarNfsePorRps", RequestNamespace="http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", ResponseNamespace="http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarNfsePorRps(string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarNfsePorRps", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd/ConsultarLoteRps", RequestNamespace="http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", ResponseNamespace="http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarLoteRps(string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarLoteRps", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd/ConsultarNfse", RequestNamespace="http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", ResponseNamespace="http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarNfse(string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarNfse", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd/RecepcionarLoteRps", RequestNamespace="http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", ResponseNamespace="http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string RecepcionarLoteRps(string nfseDadosMsg) {
            object[] results = this.Invoke("RecepcionarLoteRps", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }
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
    public partial class ConsultarNfseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal ConsultarNfseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public partial class ConsultarNfsePorRpsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal ConsultarNfsePorRpsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public partial class ConsultarSituacaoLoteRpsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal ConsultarSituacaoLoteRpsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public partial class RecepcionarLoteRpsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal RecepcionarLoteRpsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }
}
