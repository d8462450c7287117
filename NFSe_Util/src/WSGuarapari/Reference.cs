namespace NFSe_Util.WSGuarapari {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="BasicHttpBinding_INFSEGeracao", Namespace="http://tempuri.org/")]
    public partial class basic_INFSEGeracao : SoapHttpClientProtocol {

        [SoapDocumentMethod("http://tempuri.org/INFSEGeracao/CancelarNfse", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string CancelarNfse(string nfseDadosMsg) {
            object[] results = this.Invoke("CancelarNfse", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/INFSEGeracao/RecepcionarLoteRps", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string RecepcionarLoteRps(string nfseDadosMsg) {
            object[] results = this.Invoke("RecepcionarLoteRps", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="BasicHttpBinding_INFSEConsultas", Namespace="http://tempuri.org/")]
    public partial class basic_INFSEConsultas : SoapHttpClientProtocol {

        [SoapDocumentMethod("http://tempuri.org/INFSEConsultas/ConsultarNfsePorRps", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarNfsePorRps(string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarNfsePorRps", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/INFSEConsultas/ConsultarLoteRps", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarLoteRps(string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarLoteRps", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/INFSEConsultas/ConsultarNfse", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarNfse(string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarNfse", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }
    }
}
