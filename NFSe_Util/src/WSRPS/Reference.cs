namespace NFSe_Util.WSRPS {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="NfsWebserviceServiceBinding", Namespace="http://betim.rps.com.br/sgm/zend/default/xsd/nfse?format=xml")]
    public partial class NfsWebserviceService : SoapHttpClientProtocol {

        [SoapDocumentMethod("http://betim.rps.com.br/sgm/zend/default/xsd/nfse?format=xml/ConsultarLoteRps", RequestNamespace="http://betim.rps.com.br/sgm/zend/default/xsd/nfse?format=xml", ResponseNamespace="http://betim.rps.com.br/sgm/zend/default/xsd/nfse?format=xml", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarLoteRps(string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarLoteRps", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://betim.rps.com.br/sgm/zend/default/xsd/nfse?format=xml/ConsultarNfse", RequestNamespace="http://betim.rps.com.br/sgm/zend/default/xsd/nfse?format=xml", ResponseNamespace="http://betim.rps.com.br/sgm/zend/default/xsd/nfse?format=xml", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarNfse(string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarNfse", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }
    }
}
