/*
 * Adds the license service URL setting to the partial Settings class, with a built-in default that
 * application configuration can override.
 */
namespace NFSe_Util.Properties
{
    internal sealed partial class Settings
    {
        // Endereço do serviço de controle de licenças (WSLicenca.ControleLicencasWS).
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.licencas.example/WS/ControleLicencasWS.wso")]
        public string NFSe_Util_WSLicenca_ControleLicencasWS {
            get {
                // Reads the value by its setting name, which falls back to the DefaultSettingValue
                // when configuration does not supply one.
                return ((string)(this["NFSe_Util_WSLicenca_ControleLicencasWS"]));
            }
        }
    }
}
