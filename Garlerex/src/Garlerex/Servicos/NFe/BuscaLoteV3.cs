/*
 * Fetches the result of a submitted NF-e batch by receipt number and, when the returned protocol
 * says the note was authorised, checks it against the local XML. BuscarLoteV3 validates its
 * inputs, resolves a certificate name if needed and calls BuscaLoteV3 on the NFe_Util_2G helper.
 * VerificaAssinaturaXML then compares the digest in the protocol with the digest in the file at
 * arquivoXMLPathOrigem. An empty return string is used for failures: cStat -99 signals bad input
 * and -98 a digest mismatch.
 */
using Garlerex.Util;
using System;
using System.IO;

namespace Garlerex.Servicos.NFe
{
    internal class BuscaLoteV3
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// Every string parameter is trimmed, so none may be null. On a digest mismatch the
        /// helper's result is discarded and "" is returned even though the service answered.
        /// </summary>
        internal string BuscarLoteV3(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out int cStat, out string msgResultado, string nroRecibo, out string cMsg, out string xMsg, string proxy, string usuario, string senha, string arquivoXMLPathOrigem)
        {
            msgDados = "";
            cStat = 0;
            msgResultado = "";
            cMsg = "";
            xMsg = "";

            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            nroRecibo = nroRecibo.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            arquivoXMLPathOrigem = arquivoXMLPathOrigem.Trim();

            if (!ValidarBuscarLoteV3(ref msgResultado, versao, tipoAmbiente, nroRecibo, arquivoXMLPathOrigem))
            {
                cStat = -99;
                return "";
            }

            if (String.IsNullOrEmpty(nomeCertificado))
            {
                cStat = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                // A certificate lookup failure returns "" with the lookup's own status left in
                // cStat.
                if (cStat > 5402)  //Erro ao buscar certificado válido: 5403.
                {
                    return "";
                }
            }

            string result = nfe.BuscaLoteV3(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref cStat, ref msgResultado, nroRecibo, ref cMsg, ref xMsg, proxy, usuario, senha);

            // Reads cStat from within infProt, the per-note protocol status, which is separate
            // from the cStat out parameter set by the helper call.
            string protStat = string.IsNullOrEmpty(result) ? "" : ManipulaXML.BuscaConteudoTag(result, "cStat", "infProt");
            if ((protStat == "100") && (!string.IsNullOrEmpty(result)))
            {
                // Needs arquivoXMLPathOrigem to exist; validation rejects a missing file before
                // this read.
                string xmlPedEntrada = File.ReadAllText(arquivoXMLPathOrigem);
                // Pairs the protocol's digVal inside infProt with DigestValue inside Reference of
                // the local XML; both must be the same text for the result to be returned.
                bool xmlVerifica = VerificaAssinaturaXML(result, "digVal", "infProt", xmlPedEntrada, "DigestValue", "Reference", ref msgResultado, ref cStat);
                if (!xmlVerifica)
                    return "";
            }

            return result;
        }

        private bool ValidarBuscarLoteV3(ref string msgResultado, string versao, int tipoAmbiente, string nroRecibo, string arquivoXMLPathOrigem)
        {
            // Checks run in order and stop at the first failure, so msgResultado carries a single
            // reason.
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeBuscar: obrigatório informar a versão.";
                return false;
            }

            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = "NFeBuscar: o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }

            if (string.IsNullOrEmpty(nroRecibo))
            {
                msgResultado = "NFeBuscar: obrigatório informar o número do recibo do GNRE.";
                return false;
            }

            if (!File.Exists(arquivoXMLPathOrigem))
            {
                msgResultado = "NFeBuscar: o arquivo XML '" + arquivoXMLPathOrigem + "' informado não foi localizado. Verifique se o caminho é válido!";
                // Returns false, so a missing file stops processing with this message.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the two extracted values are equal as strings. On any difference it
        /// sets cStat to -98 and a message and returns false.
        /// </summary>
        private bool VerificaAssinaturaXML(string XMLProtocolo, string tagXMLProtocolo, string tagPaiProtocolo, string XML, string tagXML, string tagPaiXML, ref string msgResultado, ref int cStat)
        {
            string xmlEntrada = ManipulaXML.BuscaConteudoTag(XMLProtocolo, tagXMLProtocolo, tagPaiProtocolo).ToString();
            string xmlNFe = ManipulaXML.BuscaConteudoTag(XML, tagXML, tagPaiXML).ToString();
            if (xmlEntrada != xmlNFe)
            {
                cStat = -98;
                msgResultado = "NFeBuscar: XML's diferentes! O XML enviado para busca da autorização é diferente do XML autorizado na SEFAZ.";
                return false;
            }

            return true;
        }
    }
}
