namespace NFSe_Util.WSTecnosCancelarNfse {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="CancelamentoNFSeBinding", Namespace="http://www.nfse-tecnos.com.br/nfse.xsd")]
    public partial class CancelamentoNFSe : SoapHttpClientProtocol {

        [SoapDocumentMethod("http://www.nfse-tecnos.com.br/nfse.xsd/mCancelamentoNFSe", RequestNamespace="http://www.nfse-tecnos.com.br/nfse.xsd", ResponseNamespace="http://www.nfse-tecnos.com.br/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string mCancelamentoNFSe(string remessa, string cabecalho) {
            object[] results = this.Invoke("mCancelamentoNFSe", new object[] { remessa, cabecalho });
            return ((string)(results[0]));
        }
    }
}
