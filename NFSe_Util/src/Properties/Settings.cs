namespace NFSe_Util.Properties
{
    // Configurações do assembly (endereços das referências web); um .config do programa chamador pode
    // substituir o valor em applicationSettings/NFSe_Util.Properties.Settings.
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
        
        // Padrão = o endereço do WebISS citado em Util.ValidaXML.cs; os chamadores sempre definem Url a partir
        // da tabela WSNFSE.xml logo após criar o proxy (o construtor exige um URI válido no Mono).
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://fortaleza.webiss.com.br/webiss_2.1/index.php?option=com_joomlaipm&Itemid=57")]
        public string NFSe_Util_WSWebISS_NfseServices {
            get {
                return ((string)(this["NFSe_Util_WSWebISS_NfseServices"]));
            }
        }
    }
}
