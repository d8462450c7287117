namespace NFSe_Util.WSDSF {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="LoteRpsServiceBinding", Namespace="http://localhost:8080/WsNFe2/lote")]
    public partial class LoteRpsService : SoapHttpClientProtocol {

        [SoapDocumentMethod("http://localhost:8080/WsNFe2/lote/cancelar", RequestNamespace="http://localhost:8080/WsNFe2/lote", ResponseNamespace="http://localhost:8080/WsNFe2/lote", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string cancelar(string mensagemXml) {
            object[] results = this.Invoke("cancelar", new object[] { mensagemXml });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://localhost:8080/WsNFe2/lote/consultarNota", RequestNamespace="http://localhost:8080/WsNFe2/lote", ResponseNamespace="http://localhost:8080/WsNFe2/lote", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string consultarNota(string mensagemXml) {
            object[] results = this.Invoke("consultarNota", new object[] { mensagemXml });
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

        [SoapDocumentMethod("http://localhost:8080/WsNFe2/lote/enviar", RequestNamespace="http://localhost:8080/WsNFe2/lote", ResponseNamespace="http://localhost:8080/WsNFe2/lote", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string enviar(string mensagemXml) {
            object[] results = this.Invoke("enviar", new object[] { mensagemXml });
            return ((string)(results[0]));
        }
    }
}
