namespace NFSe_Util.WSTecnosConsultaNfsePrestados {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="ConsultaNFSeServicosPrestadosBinding", Namespace="http://www.nfse-tecnos.com.br/nfse.xsd")]
    public partial class ConsultaNFSeServicosPrestados : SoapHttpClientProtocol {

        [SoapDocumentMethod("http://www.nfse-tecnos.com.br/nfse.xsd/mConsultaNFSeServicosPrestados", RequestNamespace="http://www.nfse-tecnos.com.br/nfse.xsd", ResponseNamespace="http://www.nfse-tecnos.com.br/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string mConsultaNFSeServicosPrestados(string remessa, string cabecalho) {
            object[] results = this.Invoke("mConsultaNFSeServicosPrestados", new object[] { remessa, cabecalho });
            return ((string)(results[0]));
        }
    }
}
