namespace NFSe_Util.WSTecnosConsultaNFSeFaixa {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="ConsultaNFSePorFaixaBinding", Namespace="http://www.nfse-tecnos.com.br/nfse.xsd")]
    public partial class ConsultaNFSePorFaixa : SoapHttpClientProtocol {

        [SoapDocumentMethod("http://www.nfse-tecnos.com.br/nfse.xsd/mConsultaNFSePorFaixa", RequestNamespace="http://www.nfse-tecnos.com.br/nfse.xsd", ResponseNamespace="http://www.nfse-tecnos.com.br/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string mConsultaNFSePorFaixa(string remessa, string cabecalho) {
            object[] results = this.Invoke("mConsultaNFSePorFaixa", new object[] { remessa, cabecalho });
            return ((string)(results[0]));
        }
    }
}
