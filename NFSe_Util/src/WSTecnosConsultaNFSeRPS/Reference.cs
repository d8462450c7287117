namespace NFSe_Util.WSTecnosConsultaNFSeRPS {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="ConsultaNFSePorRPSBinding", Namespace="http://www.nfse-tecnos.com.br/nfse.xsd")]
    public partial class ConsultaNFSePorRPS : SoapHttpClientProtocol {

        [SoapDocumentMethod("http://www.nfse-tecnos.com.br/nfse.xsd/mConsultaNFSePorRPS", RequestNamespace="http://www.nfse-tecnos.com.br/nfse.xsd", ResponseNamespace="http://www.nfse-tecnos.com.br/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string mConsultaNFSePorRPS(string remessa, string cabecalho) {
            object[] results = this.Invoke("mConsultaNFSePorRPS", new object[] { remessa, cabecalho });
            return ((string)(results[0]));
        }
    }
}
