namespace NFSe_Util.WsAbacoConsultaNfseRPS {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="ConsultarNfsePorRpsBinding", Namespace="http://www.e-nfs.com.br")]
    public partial class ConsultarNfsePorRps : SoapHttpClientProtocol {

        [SoapDocumentMethod("http://www.e-nfs.com.br/Execute", RequestNamespace="http://www.e-nfs.com.br", ResponseNamespace="http://www.e-nfs.com.br", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string Execute(string Nfsecabecmsg, string Nfsedadosmsg) {
            object[] results = this.Invoke("Execute", new object[] { Nfsecabecmsg, Nfsedadosmsg });
            return ((string)(results[0]));
        }
    }
}
