using System;
using System.IO;

namespace Garlerex.Servicos.CTe
{
    internal class Assinar
    {
        private CTe_Util.Util cte = new CTe_Util.Util();

        /// <summary>
        /// Assina o XML informado
        /// </summary>
        /// <param name="arquivoXMLPathOrigem">Caminho completo do arquivo XML a ser assinado</param>
        /// <param name="cStat">Retorna '0' caso tenha sucesso. Caso tenha erro, retornar o código '-1'</param>
        /// <param name="msgResultado">Retorna uma mensagem de erro caso o retorno para cStat seja '-1'</param>
        /// <param name="nomeCertificado">Nome do certificado para assinara o XML. Opcional</param>
        /// <returns>Retorna true caso o XML tenha sido assinado (verifique se o retorno é '0' em cStat) e false caso tenho sido gerado algum erro (verifique msgResultado)</returns>
        internal bool CTeAssinar(string arquivoXMLPathOrigem, out int cStat, out string msgResultado, out string XMLAssinado, string nomeCertificado)
        {
            msgResultado = "";
            cStat = 0;
            XMLAssinado = "";
            ///valida paramêtros
            bool arquivoValido = ValidaParametros(arquivoXMLPathOrigem, ref msgResultado);

            // ValidaParametros returns true when the file is missing, so arquivoValido being true
            // means failure.
            if (arquivoValido)
            {
                return false;
            }
            string xmlOrigem = File.ReadAllText(arquivoXMLPathOrigem);

            //Procura nome do certificado, se não encontrar sai...
            if (String.IsNullOrEmpty(nomeCertificado))
            {
                int resul = cte.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (resul > 1)
                {
                    return false;
                }
            }

            // The signature is applied to the infCte element. Any value other than 0 is treated as
            // a failure.
            cStat = cte.Assinar(xmlOrigem, "infCte", nomeCertificado, ref XMLAssinado, ref msgResultado);

            if (cStat != 0)
            {
                return false;
            }

            string msgRetorno;
            bool gravarXML = global::Util.ManipulaArquivo.gravarArquivo(out msgRetorno, XMLAssinado, arquivoXMLPathOrigem);
            if (!gravarXML)
            {
                // Both messages are kept, separated by '|'.
                msgResultado = string.Join("|", msgResultado, msgRetorno);
                return false;
            }
            return true;
        }//CTeAssinar

        /// <summary>
        /// Valida os parâmetros recebidos
        /// Retorna true caso algum parâmetro NÃO passou na validação   
        /// Retorna false caso esteja tudo validado   
        /// </summary>
        /// <param name="arquivoXMLPathOrigem">Caminho completo do arquivo XML a ser assinado</param>
        /// <param name="msgResultado">Retorna uma mensagem de erro caso o retorno para cStat seja '-1'</param>
        /// <returns>Retorna true caso algum parâmetro NÃO passou na validação. Retorna false caso esteja tudo validado</returns>
        private bool ValidaParametros(string arquivoXMLPathOrigem, ref string msgResultado)
        {
            if (!File.Exists(arquivoXMLPathOrigem))
            {
                msgResultado = "CTeAssinaro arquivo XML '" + arquivoXMLPathOrigem + "' informado não foi localizado. Verifique se o caminho é válido!";
                return true;
            }
            return false;
        }
    }
}
