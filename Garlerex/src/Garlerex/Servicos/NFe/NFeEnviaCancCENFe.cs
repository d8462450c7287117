/*
 * Sends the cancellation of a CENFe event through NFe_Util_2G.Util.EnviaCancCENFe and saves the
 * reply. Outputs are reset, most strings trimmed and inputs validated, and a certificate name is
 * looked up when none is given. The reply XML is returned only when cStat is 135 and the file is
 * written; otherwise the result is an empty string with the reason in msgResultado.
 */
using System;
using Garlerex.Util;
using Util;

namespace Garlerex.Servicos.NFe
{
    internal class NFeEnviaCancCENFe
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        internal string NFeEnviarCancCENFE(string siglaWS, Int32 tipoAmbiente, string nomeCertificado, string versao,
                                           out string msgDados, out string msgRetWS, out Int32 cStat,
                                           out string msgResultado, string chaveNFe, string dhEvento,
                                           Int32 nroCENFe, string verAplic, string nProtEvento, out string nroProtocolo,
                                           out string dhProtocolo, string proxy, string usuario, string senha,
                                           string licenca, string pathArqXMLRetorno)
        {
            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            nroProtocolo = "";
            dhProtocolo = "";
            cStat = 0;

            // Trim needs non-null values for these eight; usuario, senha, nProtEvento and
            // pathArqXMLRetorno are passed on as given.
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            chaveNFe = chaveNFe.Trim();
            dhEvento = dhEvento.Trim();
            verAplic = verAplic.Trim();
            proxy = proxy.Trim();
            licenca = licenca.Trim();

            // The validator returns true when the inputs pass; on failure msgResultado already
            // holds the reason.
            if (!ValidarNFeEnviarCanCENFE(ref msgResultado, versao, tipoAmbiente, siglaWS, chaveNFe, nroCENFe, pathArqXMLRetorno))
                return "";

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                int iRetPegaNomeCert = nfe.PegaNomeCertificado(ref nomeCertificado,
                                                               ref msgResultado);

                // Above 5402 the call stops; otherwise the name written back into nomeCertificado
                // is used for the send.
                if (iRetPegaNomeCert > 5402)
                    return "";
            }

            string xmlRetorno = nfe.EnviaCancCENFe(siglaWS, tipoAmbiente, nomeCertificado, versao,
                                                                    ref msgDados, ref msgRetWS, ref cStat,
                                                                    ref msgResultado, chaveNFe, dhEvento, nroCENFe,
                                                                    verAplic, nProtEvento, ref nroProtocolo,
                                                                    ref dhProtocolo, proxy, usuario, senha, licenca);

            // With any other status the reply is dropped, nothing is saved, and cStat tells the
            // caller what happened.
            if (cStat != 135) //cancelamento autorizado
                return "";

            string msgRetGrav;
            bool bRetGrav = ManipulaArquivo.gravarArquivo(out msgRetGrav, xmlRetorno, pathArqXMLRetorno);

            if (!bRetGrav)
            {
                // The save error is appended after '|', so the service message stays in front: 'A'
                // and 'B' give 'A|B'.
                msgResultado = string.Join("|", msgResultado, msgRetGrav);
                return "";
            }
            else
                return xmlRetorno;
        }

        /// <summary>
        /// Same order and messages as the CENFe send validator; nroCancCE is rejected only when it
        /// is 0.
        /// </summary>
        private bool ValidarNFeEnviarCanCENFE(ref string msgResultado, string versao, Int32 tipoAmbiente, string siglaWS,
                                              string chaveNFe, Int32 nroCancCE, string pathArqXMLRetorno)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeEnviaCanCEe: " + "obrigatório informar a versão.";
                return false;
            }
            else if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeEnviaCanCEe: " + "obrigatório informar a sigla do Webservice (siglaWS).";
                return false;
            }
            else if (string.IsNullOrEmpty(chaveNFe) || chaveNFe.Length != 44)
            {
                msgResultado = "NFeEnviaCanCEe: " + "obrigatório informar a chave da NF-e com 44 dígitos.";
                return false;
            }
            else if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = "NFeEnviaCanCEe: " + "o tipo de ambiente informado não é válido! Os valores possíveis são: " +
                               "1-Produção ou 2-Homologação.";
                return false;
            }
            else if (nroCancCE == 0)
            {
                msgResultado = "NFeEnviaCanCEe: " + "obrigatório informar o número sequencial do evento nroCanCENFe.";
                return false;
            }
            else if (string.IsNullOrEmpty(pathArqXMLRetorno))
            {
                // A null path is caught here, since IsNullOrEmpty is used and the path is not
                // trimmed first.
                msgResultado = "NFeEnviaCanCEe: " + "local onde o arquivo XML será salvo não foi informado.";
                return false;
            }
            else if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathArqXMLRetorno)))
            {
                // A bare file name has an empty directory part and fails, so the path must include
                // an existing folder.
                msgResultado = "NFeEnviaCanCEe: o diretório '" + System.IO.Path.GetDirectoryName(pathArqXMLRetorno) + "' informado não foi localizado.";
                return false;
            }

            return true;
        }
    }
}
