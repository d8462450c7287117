namespace NFSe_Util.WSGinfes {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="ServiceGinfesImplServiceBinding", Namespace="http://www.ginfes.com.br/cabecalho_v03.xsd")]
    public partial class ServiceGinfesImplService : SoapHttpClientProtocol {

        [SoapDocumentMethod("http://www.ginfes.com.br/cabecalho_v03.xsd/CancelarNfse", RequestNamespace="http://www.ginfes.com.br/cabecalho_v03.xsd", ResponseNamespace="http://www.ginfes.com.br/cabecalho_v03.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string CancelarNfse(string arg0) {
            object[] results = this.Invoke("CancelarNfse", new object[] { arg0 });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.ginfes.com.br/cabecalho_v03.xsd/ConsultarNfsePorRpsV3", RequestNamespace="http://www.ginfes.com.br/cabecalho_v03.xsd", ResponseNamespace="http://www.ginfes.com.br/cabecalho_v03.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarNfsePorRpsV3(string arg0, string arg1) {
            object[] results = this.Invoke("ConsultarNfsePorRpsV3", new object[] { arg0, arg1 });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.ginfes.com.br/cabecalho_v03.xsd/ConsultarLoteRpsV3", RequestNamespace="http://www.ginfes.com.br/cabecalho_v03.xsd", ResponseNamespace="http://www.ginfes.com.br/cabecalho_v03.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarLoteRpsV3(string arg0, string arg1) {
            object[] results = this.Invoke("ConsultarLoteRpsV3", new object[] { arg0, arg1 });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.ginfes.com.br/cabecalho_v03.xsd/ConsultarNfseV3", RequestNamespace="http://www.ginfes.com.br/cabecalho_v03.xsd", ResponseNamespace="http://www.ginfes.com.br/cabecalho_v03.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarNfseV3(string arg0, string arg1) {
            object[] results = this.Invoke("ConsultarNfseV3", new object[] { arg0, arg1 });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.ginfes.com.br/cabecalho_v03.xsd/RecepcionarLoteRpsV3", RequestNamespace="http://www.ginfes.com.br/cabecalho_v03.xsd", ResponseNamespace="http://www.ginfes.com.br/cabecalho_v03.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string RecepcionarLoteRpsV3(string arg0, string arg1) {
            object[] results = this.Invoke("RecepcionarLoteRpsV3", new object[] { arg0, arg1 });
            return ((string)(results[0]));
        }
    }
}
