namespace NFSe_Util.WSLicenca {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    // Serviço de controle de licenças. O endereço vem de Properties.Settings (NFSe_Util_WSLicenca_ControleLicencasWS),
    // que o .config do programa chamador pode substituir.
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="ControleLicencasWSSoap", Namespace="http://tempuri.org/")]
    public partial class ControleLicencasWS : SoapHttpClientProtocol {

        public ControleLicencasWS() {
            this.Url = global::NFSe_Util.Properties.Settings.Default.NFSe_Util_WSLicenca_ControleLicencasWS;
        }

        [SoapDocumentMethod("http://tempuri.org/GetValidadeLicencaLibraries", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string GetValidadeLicencaLibraries(string codLicenca, string cnpjCpf, int produto) {
            object[] results = this.Invoke("GetValidadeLicencaLibraries", new object[] { codLicenca, cnpjCpf, produto });
            return ((string)(results[0]));
        }
    }
}
