namespace NFSe_Util.WSPronin203 {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [XmlRoot("cabecalho", Namespace="http://tempuri.org/", IsNullable=false)]
    public partial class Cabecalho : SoapHeader {
        [XmlAttribute] public string versao;
        public string versaoDados;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="BasicHttpBinding_INFSEGeracao", Namespace="http://tempuri.org/")]
    public partial class BasicHttpBinding_INFSEGeracao : SoapHttpClientProtocol {

        public Cabecalho cabecalho;

        [SoapHeader("cabecalho")]
        [SoapDocumentMethod("http://tempuri.org/INFSEGeracao/RecepcionarLoteRps", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string RecepcionarLoteRps(string nfseDadosMsg) {
            object[] results = this.Invoke("RecepcionarLoteRps", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapHeader("cabecalho")]
        [SoapDocumentMethod("http://tempuri.org/INFSEGeracao/GerarNfse", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string GerarNfse(string nfseDadosMsg) {
            object[] results = this.Invoke("GerarNfse", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapHeader("cabecalho")]
        [SoapDocumentMethod("http://tempuri.org/INFSEGeracao/CancelarNfse", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string CancelarNfse(string nfseDadosMsg) {
            object[] results = this.Invoke("CancelarNfse", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapHeader("cabecalho")]
        [SoapDocumentMethod("http://tempuri.org/INFSEGeracao/SubstituirNfse", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string SubstituirNfse(string nfseDadosMsg) {
            object[] results = this.Invoke("SubstituirNfse", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name="BasicHttpBinding_INFSEConsultas", Namespace="http://tempuri.org/")]
    public partial class BasicHttpBinding_INFSEConsultas : SoapHttpClientProtocol {

        public Cabecalho cabecalho;

        [SoapHeader("cabecalho")]
        [SoapDocumentMethod("http://tempuri.org/INFSEConsultas/ConsultarLoteRps", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarLoteRps(string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarLoteRps", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapHeader("cabecalho")]
        [SoapDocumentMethod("http://tempuri.org/INFSEConsultas/ConsultarNfsePorRps", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarNfsePorRps(string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarNfsePorRps", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapHeader("cabecalho")]
        [SoapDocumentMethod("http://tempuri.org/INFSEConsultas/ConsultarNfseServicoPrestado", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarNfseServicoPrestado(string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarNfseServicoPrestado", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }

        [SoapHeader("cabecalho")]
        [SoapDocumentMethod("http://tempuri.org/INFSEConsultas/ConsultarNfsePorFaixa", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string ConsultarNfsePorFaixa(string nfseDadosMsg) {
            object[] results = this.Invoke("ConsultarNfsePorFaixa", new object[] { nfseDadosMsg });
            return ((string)(results[0]));
        }
    }
}
