namespace Garlerex.br.com.garlerex.Licenca {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="ControleLicencasWSSoap", Namespace="http://tempuri.org/")]
    public partial class ControleLicencasWS : SoapHttpClientProtocol {
        
        /// <remarks/>
        public ControleLicencasWS() {
            this.Url = global::Garlerex.Properties.Settings.Default.Garlerex_br_com_garlerex_Licenca_ControleLicencasWS;
        }
        
        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/GetValidadeLicencaLibraries", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string GetValidadeLicencaLibraries(string codLicenca, string cnpjCpf, int produto) {
            object[] results = this.Invoke("GetValidadeLicencaLibraries", new object[] {
                        codLicenca,
                        cnpjCpf,
                        produto});
            return ((string)(results[0]));
        }
    }
}
