namespace NFSe_Util.WSPaulista {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="LoteNFeBinding", Namespace="http://www.prefeitura.sp.gov.br/nfe")]
    public partial class LoteNFe : SoapHttpClientProtocol {

        [SoapDocumentMethod("http://www.prefeitura.sp.gov.br/nfe/CancelamentoNFe", RequestNamespace="http://www.prefeitura.sp.gov.br/nfe", ResponseNamespace="http://www.prefeitura.sp.gov.br/nfe", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string CancelamentoNFe(int VersaoSchema, string MensagemXML) {
            object[] results = this.Invoke("CancelamentoNFe", new object[] { VersaoSchema, MensagemXML });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.prefeitura.sp.gov.br/nfe/ConsultaNFe", RequestNamespace="http://www.prefeitura.sp.gov.br/nfe", ResponseNamespace="http://www.prefeitura.sp.gov.br/nfe", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultaNFe(int VersaoSchema, string MensagemXML) {
            object[] results = this.Invoke("ConsultaNFe", new object[] { VersaoSchema, MensagemXML });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.prefeitura.sp.gov.br/nfe/ConsultaLote", RequestNamespace="http://www.prefeitura.sp.gov.br/nfe", ResponseNamespace="http://www.prefeitura.sp.gov.br/nfe", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultaLote(int VersaoSchema, string MensagemXML) {
            object[] results = this.Invoke("ConsultaLote", new object[] { VersaoSchema, MensagemXML });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.prefeitura.sp.gov.br/nfe/ConsultaNFeEmitidas", RequestNamespace="http://www.prefeitura.sp.gov.br/nfe", ResponseNamespace="http://www.prefeitura.sp.gov.br/nfe", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultaNFeEmitidas(int VersaoSchema, string MensagemXML) {
            object[] results = this.Invoke("ConsultaNFeEmitidas", new object[] { VersaoSchema, MensagemXML });
            return ((string)(results[0]));
        }

        [SoapDocumentMethod("http://www.prefeitura.sp.gov.br/nfe/EnvioLoteRPS", RequestNamespace="http://www.prefeitura.sp.gov.br/nfe", ResponseNamespace="http://www.prefeitura.sp.gov.br/nfe", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string EnvioLoteRPS(int VersaoSchema, string MensagemXML) {
            object[] results = this.Invoke("EnvioLoteRPS", new object[] { VersaoSchema, MensagemXML });
            return ((string)(results[0]));
        }
    }
}
