namespace Garlerex.br.gov.rs.svrs.dfe.servico {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="ccgConsGTINSoap12", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGtin")]
    public partial class ccgConsGTIN : SoapHttpClientProtocol {
        
        /// <remarks/>
        public ccgConsGTIN() {
            this.SoapVersion = SoapProtocolVersion.Soap12;
            this.Url = global::Garlerex.Properties.Settings.Default.Garlerex_br_gov_rs_svrs_dfe_servico_ccgConsGTIN;
        }
        
        /// <remarks/>
        [SoapDocumentMethodAttribute("http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGtin/ccgConsGTIN", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Bare)]
        [return: XmlElementAttribute("nfeResultMsg", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGtin")]
        public System.Xml.XmlNode CallccgConsGTIN([XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGtin")] System.Xml.XmlNode nfeDadosMsg) {
            object[] results = this.Invoke("CallccgConsGTIN", new object[] {
                        nfeDadosMsg});
            return ((System.Xml.XmlNode)(results[0]));
        }
    }
}
