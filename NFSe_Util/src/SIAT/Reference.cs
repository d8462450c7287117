namespace NFSe_Util.SIAT {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void cancelarCompletedEventHandler(object sender, cancelarCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void consultarLoteCompletedEventHandler(object sender, consultarLoteCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void consultarNFSeRpsCompletedEventHandler(object sender, consultarNFSeRpsCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void consultarNotaCompletedEventHandler(object sender, consultarNotaCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void consultarSequencialRpsCompletedEventHandler(object sender, consultarSequencialRpsCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void enviarCompletedEventHandler(object sender, enviarCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void enviarSincronoCompletedEventHandler(object sender, enviarSincronoCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void testeEnviarCompletedEventHandler(object sender, testeEnviarCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="LoteRpsServiceBinding", Namespace="http://localhost:8080/WsNFe2/lote")]
    public partial class LoteRpsService : SoapHttpClientProtocol {

        [SoapDocumentMethod("http://localhost:8080/WsNFe2/lote/cancelar", RequestNamespace="http://localhost:8080/WsNFe2/lote", ResponseNamespace="http://localhost:8080/WsNFe2/lote", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string cancelar(string mensagemXml) {
            object[] results = this.Invoke("cancelar", new object[] { mensagemXml });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://localhost:8080/WsNFe2/lote/consultarNFSeRps", RequestNamespace="http://localhost:8080/WsNFe2/lote", ResponseNamespace="http://localhost:8080/WsNFe2/lote", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string consultarNFSeRps(string mensagemXml) {
            object[] results = this.Invoke("consultarNFSeRps", new object[] { mensagemXml });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://localhost:8080/WsNFe2/lote/consultarLote", RequestNamespace="http://localhost:8080/WsNFe2/lote", ResponseNamespace="http://localhost:8080/WsNFe2/lote", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string consultarLote(string mensagemXml) {
            object[] results = this.Invoke("consultarLote", new object[] { mensagemXml });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://localhost:8080/WsNFe2/lote/consultarNota", RequestNamespace="http://localhost:8080/WsNFe2/lote", ResponseNamespace="http://localhost:8080/WsNFe2/lote", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string consultarNota(string mensagemXml) {
            object[] results = this.Invoke("consultarNota", new object[] { mensagemXml });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://localhost:8080/WsNFe2/lote/enviar", RequestNamespace="http://localhost:8080/WsNFe2/lote", ResponseNamespace="http://localhost:8080/WsNFe2/lote", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string enviar(string mensagemXml) {
            object[] results = this.Invoke("enviar", new object[] { mensagemXml });
            return ((string)(results[0]));
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public partial class cancelarCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal cancelarCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public partial class consultarLoteCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal consultarLoteCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public partial class consultarNFSeRpsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal consultarNFSeRpsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public partial class consultarNotaCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal consultarNotaCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public partial class consultarSequencialRpsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal consultarSequencialRpsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public partial class enviarCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal enviarCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public partial class enviarSincronoCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal enviarSincronoCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public partial class testeEnviarCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        internal testeEnviarCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }
}
