/*
 * Sends the GTV information group for a CT-e and saves the protocol XML. The save path, version
 * and WS code are trimmed and validated. A certificate name is looked up when none is given. The
 * call to `EnviaInfGTV` fills the message, code and protocol values. The returned XML is written
 * to `arquivoXMLPath` only when the code is 135.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using CTe_Util;
using Newtonsoft.Json.Linq;
namespace Garlerex.Servicos.CTe
{
    class EnviarOSGTV
    {
        private CTe_Util.Util cte = new CTe_Util.Util();

        /// <summary>
        /// Returns true only for code 135 with the file written. `RetXMLProtocolo` holds the reply
        /// even when the code is different. Out values start empty or 0.
        /// </summary>
        internal bool EnviarOsCTeGTV(out string RetXMLProtocolo, string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado, string chaveCTe, int nroInfGTV, string dhEvento, out string retNProtocolo, out string retDProtocolo, string proxy, string usuario, string senha, string licenca, string arquivoXMLInfGTV, string arquivoXMLPath)
        {
            // Atribui o valor vazio a variáveis out.
            retMsgDados = "";
            retMsgRetWS = "";
            retMsgResultado = "";
            retNProtocolo = "";
            retDProtocolo = "";
            cStat = 0;
            RetXMLProtocolo = "";
            // Only these three values are trimmed. The others, including `arquivoXMLInfGTV`, reach
            // the validation and the send as given.
            siglaWS = siglaWS.Trim();
            versao = versao.Trim();
            arquivoXMLPath = arquivoXMLPath.Trim();

            // Valida os parâmetros de entrada informados na função pelo usuário.
            bool result = ValidaEnviar(arquivoXMLInfGTV, ref retMsgResultado, siglaWS, versao, arquivoXMLPath);
            if (result == true) // parâmetro errado
            {
                return false;
            }
            //Validar se certificado existe:
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // A lookup result above 1 stops the send. Results of 0 or 1 continue with the name
                // found.
                int resultado = cte.PegaNomeCertificado(ref nomeCertificado, ref retMsgResultado);
                if (resultado > 1)
                {
                    return false;
                }
            }
            // Envia O GTV:
            RetXMLProtocolo = cte.EnviaInfGTV(siglaWS, tipoAmbiente, nomeCertificado, versao, ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado, chaveCTe, nroInfGTV, arquivoXMLInfGTV, dhEvento, ref retNProtocolo, ref retDProtocolo, proxy, usuario, senha, licenca);
            // valida retorno
            if (cStat != 135)
            {
                // Any code other than 135 returns false without writing the file.
                return false;
            }
            // Salva o arquivo de envio.
            string MensagemERRO;
            // The text written is the XML returned by `EnviaInfGTV`.
            bool resultsetSalvaArquivoAutorizacao = global::Util.ManipulaArquivo.gravarArquivo(out MensagemERRO, RetXMLProtocolo, arquivoXMLPath);
            if (!resultsetSalvaArquivoAutorizacao)
            {
                // The save error goes after a "|" so the send message is kept in front of it.
                retMsgResultado = retMsgResultado + "|" + MensagemERRO;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns true on the first failing check, with a message fixed to the "CTeOSEnviaGTV:"
        /// prefix.
        /// </summary>
        private bool ValidaEnviar(string arquivoXMLInfGTV, ref string retMsgResultado, string siglaWS, string versao, string arquivoXMLPath)
        {
            // The GTV group is compared with "" exactly, so a group given only as spaces passes
            // this check.
            if (arquivoXMLInfGTV == "")
            {
                retMsgResultado = "CTeOSEnviaGTV: obrigatório informar o grupo de informações do GTV.";
                return true;
            }
            if (string.IsNullOrEmpty(siglaWS))
            {
                retMsgResultado = "CTeOSEnviaGTV: a sigla do WS (SP, SVRS, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVRS ou SVRS.";
                return true;
            }
            if (string.IsNullOrEmpty(versao))
            {
                retMsgResultado = "CTeOSEnviaGTV: parâmetro 'versão' é obrigatório.";
                return true;
            }
            if (string.IsNullOrEmpty(arquivoXMLPath))
            {
                retMsgResultado = "CTeOSEnviaGTV: local onde o arquivo XML será salvo não foi informado.";
                return true;
            }
            // A path with no folder part, such as "gtv.xml", gives an empty directory name and
            // fails here.
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(arquivoXMLPath)))
            {
                retMsgResultado = "CTeOSEnviaGTV: o diretório '" + System.IO.Path.GetDirectoryName(arquivoXMLPath) + "' informado não foi localizado.";
                return true;
            }

            return false;
        }
    }
}
