namespace Garlerex.Properties
{
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.14.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://satnfe.sef.sc.gov.br/ws/distribuicao/nfedownloadV2.asmx")]
        public string Garlerex_br_gov_sc_sef_satnfe_Nfe_Download_v2_0 {
            get {
                return ((string)(this["Garlerex_br_gov_sc_sef_satnfe_Nfe_Download_v2_0"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://nfe.prefeitura.sp.gov.br/ws/lotenfe.asmx")]
        public string Garlerex_br_gov_sp_prefeitura_nfe_LoteNFe {
            get {
                return ((string)(this["Garlerex_br_gov_sp_prefeitura_nfe_LoteNFe"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://dfe-servico.svrs.rs.gov.br/ws/ccgConsGTIN/ccgConsGTIN.asmx")]
        public string Garlerex_br_gov_rs_svrs_dfe_servico_ccgConsGTIN {
            get {
                return ((string)(this["Garlerex_br_gov_rs_svrs_dfe_servico_ccgConsGTIN"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.licencas.example/WS/ControleLicencasWS.wso")]
        public string Garlerex_br_com_garlerex_Licenca_ControleLicencasWS {
            get {
                return ((string)(this["Garlerex_br_com_garlerex_Licenca_ControleLicencasWS"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://200.159.89.202:8091/NFSe.Portal.Integracao.Teste/Services.svc")]
        public string Garlerex_WSPronim203_NFSeIntegracao {
            get {
                return ((string)(this["Garlerex_WSPronim203_NFSeIntegracao"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://homologacao.siltecnologia.com.br:80/tbbauru/services/Abrasf23")]
        public string Garlerex_WSBauruSP_Abrasf23 {
            get {
                return ((string)(this["Garlerex_WSBauruSP_Abrasf23"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://nfews.prefeitura.sp.gov.br/lotenfeasync.asmx")]
        public string Garlerex_br_gov_sp_prefeitura_nfeRTCAsync_LoteNFeAsync {
            get {
                return ((string)(this["Garlerex_br_gov_sp_prefeitura_nfeRTCAsync_LoteNFeAsync"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://nfews.prefeitura.sp.gov.br/lotenfe.asmx")]
        public string Garlerex_br_gov_sp_prefeitura_nfeRTC_LoteNFe {
            get {
                return ((string)(this["Garlerex_br_gov_sp_prefeitura_nfeRTC_LoteNFe"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://ws-jundiai.giss.com.br/service-ws/nf/nfse-ws")]
        public string Garlerex_WSGissJundiaiProd_NfseImplService {
            get {
                return ((string)(this["Garlerex_WSGissJundiaiProd_NfseImplService"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://200.159.89.202:8091/nfse.portal.integracao/Services.svc")]
        public string Garlerex_WSPronim203Prod_NFSeIntegracao {
            get {
                return ((string)(this["Garlerex_WSPronim203Prod_NFSeIntegracao"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://tributacao.smarapd.com.br/novaodessa_homolog/services/nfseSOAP")]
        public string Garlerex_WSSmarapdNovaOdessa_nfseSOAP {
            get {
                return ((string)(this["Garlerex_WSSmarapdNovaOdessa_nfseSOAP"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://smarapd.novaodessa.sp.gov.br/tb/services/nfseSOAP")]
        public string Garlerex_WSSmarapdNovaOdessaProd_nfseSOAP {
            get {
                return ((string)(this["Garlerex_WSSmarapdNovaOdessaProd_nfseSOAP"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://homologacao.siltecnologia.com.br/tbbauru/services/NotaFiscalNacional")]
        public string Garlerex_WSBauruSP_NotaFiscalNacional {
            get {
                return ((string)(this["Garlerex_WSBauruSP_NotaFiscalNacional"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://tributario.bauru.sp.gov.br/services/NotaFiscalNacional")]
        public string Garlerex_WSBauruSPProd_NotaFiscalNacional {
            get {
                return ((string)(this["Garlerex_WSBauruSPProd_NotaFiscalNacional"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://homologacao.siltecnologia.com.br/tbbauru/services/Abrasf23")]
        public string Garlerex_WSBauruSPHomolog_Abrasf23 {
            get {
                return ((string)(this["Garlerex_WSBauruSPHomolog_Abrasf23"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://tributario.bauru.sp.gov.br/services/Abrasf23")]
        public string Garlerex_WSBauruSPProd_Abrasf23 {
            get {
                return ((string)(this["Garlerex_WSBauruSPProd_Abrasf23"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://testemogimirimabrasf.meumunicipio.online/ws/nfs")]
        public string Garlerex_WSMogiMirim_nfs {
            get {
                return ((string)(this["Garlerex_WSMogiMirim_nfs"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://abrasfmogimirim.meumunicipio.online/ws/nfs")]
        public string Garlerex_WSMogiMirimProd_nfs {
            get {
                return ((string)(this["Garlerex_WSMogiMirimProd_nfs"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://reformatributaria.cidade360.cloud/NFSe.Api.Teste/NotaNacional/EnviarSincrono")]
        public string Garlerex_WSSaoPedroSP_NotaNacional {
            get {
                return ((string)(this["Garlerex_WSSaoPedroSP_NotaNacional"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://nfse.saopedro.sp.gov.br/NFSe.Api/NotaNacional/EnviarSincrono")]
        public string Garlerex_WSSaoPedroSPProd_NotaNacional {
            get {
                return ((string)(this["Garlerex_WSSaoPedroSPProd_NotaNacional"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://wshml.sigissweb.com/rest/")]
        public string Garlerex_WSSigissWeb_rest {
            get {
                return ((string)(this["Garlerex_WSSigissWeb_rest"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://wshml2.sigissweb.com/rest/")]
        public string Garlerex_WSSigissWeb2_rest {
            get {
                return ((string)(this["Garlerex_WSSigissWeb2_rest"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://ws{0}.sigissweb.com/rest/")]
        public string Garlerex_WSSigissWebProd_rest {
            get {
                return ((string)(this["Garlerex_WSSigissWebProd_rest"]));
            }
        }
    }
}
