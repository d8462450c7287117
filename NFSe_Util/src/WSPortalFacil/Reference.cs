namespace NFSe_Util.WSPortalFacil {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="NfseWSServiceBinding", Namespace="http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd")]
    public partial class NfseWSService : SoapHttpClientProtocol {

        [SoapDocumentMethod("http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd/RecepcionarLoteRps", RequestNamespace="http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd", ResponseNamespace="http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string RecepcionarLoteRps(string nfseCabecMsg, string nfseDadosMsg) {
            object[] results = this.Invoke("RecepcionarLoteRps", new object[] { nfseCabecMsg, nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd/GerarNfse", RequestNamespace="http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd", ResponseNamespace="http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string GerarNfse(string nfseCabecMsg, string nfseDadosMsg) {
            object[] results = this.Invoke("GerarNfse", new object[] { nfseCabecMsg, nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd/CancelarNfse", RequestNamespace="http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd", ResponseNamespace="http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string CancelarNfse(string nfseCabecMsg, string nfseDadosMsg) {
            object[] results = this.Invoke("CancelarNfse", new object[] { nfseCabecMsg, nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd/SubstituirNfse", RequestNamespace="http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd", ResponseNamespace="http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string SubstituirNfse(string nfseCabecMsg, string nfseDadosMsg) {
            object[] results = this.Invoke("SubstituirNfse", new object[] { nfseCabecMsg, nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd/ConsultarLoteRps", RequestNamespace="http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd", ResponseNamespace="http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarLoteRps(string nfseCabecMsg, string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarLoteRps", new object[] { nfseCabecMsg, nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd/ConsultarNfsePorRps", RequestNamespace="http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd", ResponseNamespace="http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarNfsePorRps(string nfseCabecMsg, string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarNfsePorRps", new object[] { nfseCabecMsg, nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd/ConsultarNfseServicoPrestado", RequestNamespace="http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd", ResponseNamespace="http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarNfseServicoPrestado(string nfseCabecMsg, string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarNfseServicoPrestado", new object[] { nfseCabecMsg, nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd/ConsultarNfsePorFaixa", RequestNamespace="http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd", ResponseNamespace="http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarNfsePorFaixa(string nfseCabecMsg, string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarNfsePorFaixa", new object[] { nfseCabecMsg, nfseDadosMsg });
            return ((string)(results[0]));
        }
    }
}
