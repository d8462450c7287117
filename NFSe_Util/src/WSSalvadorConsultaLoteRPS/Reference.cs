namespace NFSe_Util.WSSalvadorConsultaLoteRPS {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="ConsultaLoteRPSBinding", Namespace="http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd")]
    public partial class ConsultaLoteRPS : SoapHttpClientProtocol {

        [SoapDocumentMethod("http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd/ConsultarLoteRPS", RequestNamespace="http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", ResponseNamespace="http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarLoteRPS(string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarLoteRPS", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }
    }
}
