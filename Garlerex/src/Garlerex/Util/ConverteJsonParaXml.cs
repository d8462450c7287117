using Newtonsoft.Json;

namespace Garlerex.Util
{
    class ConverteJsonParaXml
    {
        /// <summary>
        /// Converte o JSON (objeto) em XML: cada chave vira um elemento, dentro do elemento raiz "Retorno".
        /// </summary>
        internal static string ConverterJsonParaXml(string json)
        {
            return JsonConvert.DeserializeXmlNode(json, "Retorno").OuterXml;
        }
    }
}
