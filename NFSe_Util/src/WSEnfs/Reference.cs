namespace NFSe_Util.WSEnfs {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="EnfsBinding", Namespace="http://www.equiplano.com.br/esnfs")]
    public partial class Enfs : SoapHttpClientProtocol {

        [SoapDocumentMethod("http://www.equiplano.com.br/esnfs/esCancelarNfse", RequestNamespace="http://www.equiplano.com.br/esnfs", ResponseNamespace="http://www.equiplano.com.br/esnfs", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string esCancelarNfse(string nfseCabecMsg, string nfseDadosMsg) {
            object[] results = this.Invoke("esCancelarNfse", new object[] { nfseCabecMsg, nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.equiplano.com.br/esnfs/esConsultarNfsePorRps", RequestNamespace="http://www.equiplano.com.br/esnfs", ResponseNamespace="http://www.equiplano.com.br/esnfs", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string esConsultarNfsePorRps(string nfseCabecMsg, string nfseDadosMsg) {
            object[] results = this.Invoke("esConsultarNfsePorRps", new object[] { nfseCabecMsg, nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.equiplano.com.br/esnfs/esConsultarLoteRps", RequestNamespace="http://www.equiplano.com.br/esnfs", ResponseNamespace="http://www.equiplano.com.br/esnfs", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string esConsultarLoteRps(string nfseCabecMsg, string nfseDadosMsg) {
            object[] results = this.Invoke("esConsultarLoteRps", new object[] { nfseCabecMsg, nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.equiplano.com.br/esnfs/esConsultarNfse", RequestNamespace="http://www.equiplano.com.br/esnfs", ResponseNamespace="http://www.equiplano.com.br/esnfs", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string esConsultarNfse(string nfseCabecMsg, string nfseDadosMsg) {
            object[] results = this.Invoke("esConsultarNfse", new object[] { nfseCabecMsg, nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.equiplano.com.br/esnfs/esRecepcionarLoteRps", RequestNamespace="http://www.equiplano.com.br/esnfs", ResponseNamespace="http://www.equiplano.com.br/esnfs", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string esRecepcionarLoteRps(string nfseCabecMsg, string nfseDadosMsg) {
            object[] results = this.Invoke("esRecepcionarLoteRps", new object[] { nfseCabecMsg, nfseDadosMsg });
            return ((string)(results[0]));
        }
    }
}
