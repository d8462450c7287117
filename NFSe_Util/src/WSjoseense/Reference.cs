namespace NFSe_Util.WSjoseense {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="NotaFiscalSoapBinding", Namespace="http://www.abrasf.org.br/nfse.xsd")]
    public partial class NotaFiscalSoap : SoapHttpClientProtocol {

        [SoapDocumentMethod("http://www.abrasf.org.br/nfse.xsd/CancelarNfseV3", RequestNamespace="http://www.abrasf.org.br/nfse.xsd", ResponseNamespace="http://www.abrasf.org.br/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string CancelarNfseV3(string arg0, string arg1) {
            object[] results = this.Invoke("CancelarNfseV3", new object[] { arg0, arg1 });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.abrasf.org.br/nfse.xsd/ConsultarNfsePorRpsV3", RequestNamespace="http://www.abrasf.org.br/nfse.xsd", ResponseNamespace="http://www.abrasf.org.br/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarNfsePorRpsV3(string arg0, string arg1) {
            object[] results = this.Invoke("ConsultarNfsePorRpsV3", new object[] { arg0, arg1 });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.abrasf.org.br/nfse.xsd/ConsultarLoteRpsV3", RequestNamespace="http://www.abrasf.org.br/nfse.xsd", ResponseNamespace="http://www.abrasf.org.br/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarLoteRpsV3(string arg0, string arg1) {
            object[] results = this.Invoke("ConsultarLoteRpsV3", new object[] { arg0, arg1 });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.abrasf.org.br/nfse.xsd/ConsultarNfseV3", RequestNamespace="http://www.abrasf.org.br/nfse.xsd", ResponseNamespace="http://www.abrasf.org.br/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarNfseV3(string arg0, string arg1) {
            object[] results = this.Invoke("ConsultarNfseV3", new object[] { arg0, arg1 });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.abrasf.org.br/nfse.xsd/RecepcionarLoteRpsV3", RequestNamespace="http://www.abrasf.org.br/nfse.xsd", ResponseNamespace="http://www.abrasf.org.br/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string RecepcionarLoteRpsV3(string arg0, string arg1) {
            object[] results = this.Invoke("RecepcionarLoteRpsV3", new object[] { arg0, arg1 });
            return ((string)(results[0]));
        }
    }
}
