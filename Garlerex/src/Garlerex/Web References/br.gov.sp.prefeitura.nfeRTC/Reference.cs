namespace Garlerex.br.gov.sp.prefeitura.nfeRTC {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="LoteNFeSoap", Namespace="http://www.prefeitura.sp.gov.br/nfe")]
    public partial class LoteNFe : SoapHttpClientProtocol {
        
        /// <remarks/>
        public LoteNFe() {
            this.Url = global::Garlerex.Properties.Settings.Default.Garlerex_br_gov_sp_prefeitura_nfeRTC_LoteNFe;
        }
        
        /// <remarks/>
        [SoapDocumentMethodAttribute("http://www.prefeitura.sp.gov.br/nfe/EnvioLoteRPS", RequestNamespace="http://www.prefeitura.sp.gov.br/nfe", ResponseNamespace="http://www.prefeitura.sp.gov.br/nfe", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string EnvioLoteRPS(int VersaoSchema, string MensagemXML) {
            object[] results = this.Invoke("EnvioLoteRPS", new object[] {
                        VersaoSchema,
                        MensagemXML});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [SoapDocumentMethodAttribute("http://www.prefeitura.sp.gov.br/nfe/TesteEnvioLoteRPS", RequestNamespace="http://www.prefeitura.sp.gov.br/nfe", ResponseNamespace="http://www.prefeitura.sp.gov.br/nfe", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string TesteEnvioLoteRPS(int VersaoSchema, string MensagemXML) {
            object[] results = this.Invoke("TesteEnvioLoteRPS", new object[] {
                        VersaoSchema,
                        MensagemXML});
            return ((string)(results[0]));
        }
    }
}
