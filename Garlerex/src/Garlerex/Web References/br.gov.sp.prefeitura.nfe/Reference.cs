namespace Garlerex.br.gov.sp.prefeitura.nfe {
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
            this.Url = global::Garlerex.Properties.Settings.Default.Garlerex_br_gov_sp_prefeitura_nfe_LoteNFe;
        }
        
        /// <remarks/>
        [SoapDocumentMethodAttribute("http://www.prefeitura.sp.gov.br/nfe/ConsultaNFeRecebidas", RequestNamespace="http://www.prefeitura.sp.gov.br/nfe", ResponseNamespace="http://www.prefeitura.sp.gov.br/nfe", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultaNFeRecebidas(int VersaoSchema, string MensagemXML) {
            object[] results = this.Invoke("ConsultaNFeRecebidas", new object[] {
                        VersaoSchema,
                        MensagemXML});
            return ((string)(results[0]));
        }
    }
}
