/*
 * Cancels a previously registered IE event for an NF-e through the NFe_Util_2G library's
 * EnviaCancIENFe and saves the returned protocol XML. The author's CNPJ or CPF is first normalised
 * by TratarCNPJCPF. It is then used both for the licence check and as the author sent to the
 * service. Next the parameters are validated, a certificate name is looked up when blank, and the
 * service is called. False means the method stopped before the service call; true means the call
 * was made, with the outcome in cStat and the file written only on status 135.
 */
using System;
using System.IO;

namespace Garlerex.Servicos.NFe
{
    class CancelaEnvioIENFe
    {
        internal bool CancelarEnvioIENFe(string siglaWS, int tpAmb, string nmCertificado, string versao, out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado,
                                        string CNPJCPFAutor, string chNFe, string dhEvento, int nSeqCancIENFe, string verAplic, string nrProtEventoIE, out string retNroProtocolo, out string dProtocolo, 
                                        string pathArqXMLRetorno, out int retStatusGravacao, out string retMsgRetGravacao, out string retXMLProtocoloCancelamento,
                                        string proxy, string usuario, string senha, string licenca)
        {

            NFe_Util_2G.Util objDLL_NFe = new NFe_Util_2G.Util();

            retMsgDados = "";
            retMsgRetWS = "";
            retMsgResultado = "";
            retNroProtocolo = "";
            dProtocolo = "";
            retXMLProtocoloCancelamento = "";
            retMsgRetGravacao = "";
            retStatusGravacao = 0;
            cStat = 0;
            // Only pathArqXMLRetorno, dhEvento, verAplic and nrProtEventoIE are trimmed here, and
            // none of these may be null; siglaWS, nmCertificado, chNFe and usuario are used as
            // given.
            pathArqXMLRetorno = pathArqXMLRetorno.Trim();
            dhEvento = dhEvento.Trim();
            verAplic = verAplic.Trim();
            nrProtEventoIE = nrProtEventoIE.Trim();
            // Normalised before validation, so the 11- or 14-character length test below applies
            // to the processed value.
            CNPJCPFAutor = Util.TrataDados.TratarCNPJCPF(CNPJCPFAutor);
            if (!Util.ValidaLicenca.ValidarLicenca(licenca, tpAmb, Util.ValidaLicenca.Produto.NFeLibrary, out retMsgResultado, out cStat, true, CNPJCPFAutor))
            {
                retMsgResultado = "NFeCancEnviaIE: " + retMsgResultado;
                return false;
            }
            if (!ValidarCancEnvioIENFE("NFeCancEnviaIE:", ref retMsgResultado, versao, tpAmb, siglaWS, chNFe, pathArqXMLRetorno, CNPJCPFAutor, nrProtEventoIE, nSeqCancIENFe))
                return false;
            if (String.IsNullOrEmpty(nmCertificado))
            {
                // A lookup status above 5402 ends the call with false and the lookup's message.
                int retorno = objDLL_NFe.PegaNomeCertificado(ref nmCertificado, ref retMsgResultado);
                if (retorno > 5402)
                    return false;
            }
            retXMLProtocoloCancelamento = objDLL_NFe.EnviaCancIENFe(siglaWS, tpAmb, nmCertificado, versao, ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado,
                                                                    CNPJCPFAutor, chNFe, dhEvento, nSeqCancIENFe, verAplic, nrProtEventoIE, ref retNroProtocolo, ref dProtocolo,
                                                                     proxy, usuario, senha, licenca);
            // Any other status returns true without writing, leaving retStatusGravacao at 0.
            if (cStat == 135)
            {
                if (!global::Util.ManipulaArquivo.gravarArquivo(out retMsgRetGravacao, retXMLProtocoloCancelamento, pathArqXMLRetorno))
                    retStatusGravacao = -1;
            }

            return true;
        }
        /// <summary>
        /// Checks run in order; the first failure sets msgResultado, prefixed with nomeFuncao, and
        /// returns false.
        /// </summary>
        private bool ValidarCancEnvioIENFE(string nomeFuncao,  ref string msgResultado, string versao, int tipoAmbiente, string siglaWS, string chaveNFe, string pathArqXMLRetorno, string CNPJCPFAutor, string ProtocoloEventoIe, int nSeqCancIENFe)
        {

            if (String.IsNullOrEmpty(versao))
            {
                msgResultado = nomeFuncao + " obrigatório informar a versão.";
                return false;
            }
            if (String.IsNullOrEmpty(siglaWS))
            {
                msgResultado = nomeFuncao + " obrigatório informar a sigla do Webservice (siglaWS).";
                return false;
            };
            if (String.IsNullOrEmpty(chaveNFe) || chaveNFe.Length != 44)
            {
                msgResultado = nomeFuncao + " obrigatório informar a chave da NF-e com 44 dígitos.";
                return false;
            }
            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = nomeFuncao + " o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }
            // The accepted range is 1 to 999 inclusive; 0, negatives and 1000 fail.
            if (nSeqCancIENFe <= 0 || nSeqCancIENFe > 999)
            {
                msgResultado = nomeFuncao + " obrigatório informar o número sequencial do evento \"nroCancNFe\" entre 1 e 99.";
                return false;
            }
            if (string.IsNullOrEmpty(pathArqXMLRetorno) || !pathArqXMLRetorno.ToUpper().EndsWith(".XML"))
            {
                msgResultado = nomeFuncao + " local onde o arquivo XML será salvo não foi informado ou não é válido.";
                return false;
            }
            // Path.GetDirectoryName returns an empty string for a bare file name, and
            // Directory.Exists is false for that, so the path needs a directory part.
            if (!Directory.Exists(Path.GetDirectoryName(pathArqXMLRetorno)))
            {
                msgResultado = nomeFuncao + " o diretório '" + Path.GetDirectoryName(pathArqXMLRetorno) + "' informado não foi localizado.";
                return false;
            }
            // Length 11 fits a CPF and 14 a CNPJ; any other length, including an empty string, is
            // rejected.
            if (CNPJCPFAutor.Length != 14 && CNPJCPFAutor.Length != 11)
            {
                msgResultado = nomeFuncao + " o parâmetro \"sCNPJCPFAutor\" não é válido ou não foi informado.";
                return false;
            }
            // The protocol of the IE event being cancelled must be exactly 15 characters after
            // trimming.
            if (ProtocoloEventoIe.Length != 15)
            {
                msgResultado = nomeFuncao + " o parâmetro \"snrProtEventoIE\" não é válido ou não foi informado. O protocolo dever ter 15 digitos.";
                return false;
            }
            return true;
        }
    }
}
