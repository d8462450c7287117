using System.IO;

namespace Garlerex.Servicos.CTe
{
    internal class ValidarSchemaXML
    {
        private CTe_Util.Util cte = new CTe_Util.Util();

        /// <summary>
        /// Valida o XML do arquivo contra o schema escolhido por tipoXML. Retorna false só quando o arquivo
        /// não é válido; o resultado da validação vem em codigoRetorno, qtdeErros e txtMsgErros.
        /// </summary>
        internal bool CTeValidarSchemaXML(string arquivoXMLPathOrigem, int tipoXML, out string msgResultado, out int qtdeErros, out string txtMsgErros, out int codigoRetorno)
        {
            arquivoXMLPathOrigem = arquivoXMLPathOrigem.Trim();
            msgResultado = "";
            qtdeErros = 0;
            txtMsgErros = "";
            codigoRetorno = 0;

            if (!File.Exists(arquivoXMLPathOrigem))
            {
                msgResultado = "CTeValidarSchemaXML: o arquivo XML '" + arquivoXMLPathOrigem + "' informado não foi localizado. Verifique se o caminho é válido!";
                return false;
            }

            string xml = File.ReadAllText(arquivoXMLPathOrigem);
            codigoRetorno = cte.ValidaXML(xml, tipoXML, ref msgResultado, ref qtdeErros, ref txtMsgErros);
            return true;
        }
    }
}
