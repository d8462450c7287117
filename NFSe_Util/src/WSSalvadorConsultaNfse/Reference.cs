namespace NFSe_Util.WSSalvadorConsultaNfse {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="ConsultaNfseBinding", Namespace="http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd")]
    public partial class ConsultaNfse : SoapHttpClientProtocol {

        [SoapDocumentMethod("http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd/ConsultarNfse", RequestNamespace="http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", ResponseNamespace="http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarNfse(string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarNfse", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }
    }
}
