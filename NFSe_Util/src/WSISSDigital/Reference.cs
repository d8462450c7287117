namespace NFSe_Util.WSISSDigital {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="ServicosBinding", Namespace="http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd")]
    public partial class Servicos : SoapHttpClientProtocol {

        [SoapDocumentMethod("http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd/CancelarNfse", RequestNamespace="http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd", ResponseNamespace="http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string CancelarNfse(string nfseDadosMsg) {
            object[] results = this.Invoke("CancelarNfse", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd/ConsultarNFSePorRPS", RequestNamespace="http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd", ResponseNamespace="http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarNFSePorRPS(string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarNFSePorRPS", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd/ConsultarLoteRps", RequestNamespace="http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd", ResponseNamespace="http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarLoteRps(string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarLoteRps", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd/ConsultarNfse", RequestNamespace="http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd", ResponseNamespace="http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarNfse(string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarNfse", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd/RecepcionarLoteRps", RequestNamespace="http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd", ResponseNamespace="http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string RecepcionarLoteRps(string nfseDadosMsg) {
            object[] results = this.Invoke("RecepcionarLoteRps", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }
    }
}
