namespace NFSe_Util.WSTiplan {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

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
}
