/*
 * Sends a cancellation of an ECONF event for an NF-e through the NFe_Util_2G library's
 * EnviaCancECONF and saves the returned XML. The steps run in a fixed order: clear every out
 * value, trim inputs, check the licence against the CNPJ inside the access key, validate the
 * remaining parameters, look up a certificate name if none was given, call the service, and write
 * the reply to pathArqXMLRetorno only when the status is 135. Validation failures return false
 * with a message prefixed by the function name. After the service call the method returns true and
 * the outcome is carried in cStat.
 */
using System;
using System.IO;

namespace Garlerex.Servicos.NFe
{
    class CancelaECONFNFe
    {
        internal bool CancelarECONFNFe(string siglaWS, int tpAmb, string nmCertificado, string versao, out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado,
                                        string chNFe, string nProtECONF, string dhEvento, int nSeqCancelaECONF, string verAplic, out string nProtocolo, out string dProtocolo,
                                        string pathArqXMLRetorno, out int cStatGravacao, out string retMsgRetGravacao, out string retXML,
                                        string proxy, string usuario, string senha, string licenca)
        {

            NFe_Util_2G.Util objDLL_NFe = new NFe_Util_2G.Util();

            // All out parameters are cleared first, so every early return hands back defined
            // values.
            retMsgDados = "";
            retMsgRetWS = "";
            retMsgResultado = "";
            nProtocolo = "";
            dProtocolo = "";
            retXML = "";
            retMsgRetGravacao = "";
            cStatGravacao = 0;
            cStat = 0;

            // Trim throws on null, so every string trimmed here must be supplied; versao, proxy,
            // senha and licenca are passed on as given.
            siglaWS = siglaWS.Trim();
            nmCertificado = nmCertificado.Trim();
            chNFe = chNFe.Trim();
            dhEvento = dhEvento.Trim();
            verAplic = verAplic.Trim();
            pathArqXMLRetorno = pathArqXMLRetorno.Trim();
            usuario = usuario.Trim();
            nProtECONF = nProtECONF.Trim();

            // In the 44-digit NF-e key layout, the 14 characters starting at index 6 hold the
            // issuer's CNPJ, and the licence is checked against that value.
            string strCnpjValidarLicenca = chNFe.Substring(6, 14);
            if (!Util.ValidaLicenca.ValidarLicenca(licenca, tpAmb, Util.ValidaLicenca.Produto.NFeLibrary, out retMsgResultado, out cStat, true, strCnpjValidarLicenca))
            {
                retMsgResultado = "NFeCancelaECONF: " + retMsgResultado;
                return false;
            }
            if (!ValidarCancelarECONFNFe("NFeCancelaECONF:", ref retMsgResultado, versao, tpAmb, siglaWS, chNFe, pathArqXMLRetorno, nProtECONF, nSeqCancelaECONF))
                return false;
            if (String.IsNullOrEmpty(nmCertificado))
            {
                int retorno = objDLL_NFe.PegaNomeCertificado(ref nmCertificado, ref retMsgResultado);
                // A lookup status above 5402 ends the call with false, leaving the lookup's
                // message in retMsgResultado.
                if (retorno > 5402)
                    return false;
            }
            retXML = objDLL_NFe.EnviaCancECONF(siglaWS, tpAmb, nmCertificado, versao, ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado,
                                               chNFe, nProtECONF, dhEvento, nSeqCancelaECONF, verAplic, ref nProtocolo, ref dProtocolo,
                                               proxy, usuario, senha, licenca);
            if (cStat == 135)
            {
                if (!global::Util.ManipulaArquivo.gravarArquivo(out retMsgRetGravacao, retXML, pathArqXMLRetorno))
                    cStatGravacao = -1;
            }

            return true;
        }
        /// <summary>
        /// Returns false at the first failed check, in the order below, with msgResultado starting
        /// with nomeFuncao; true means every check passed.
        /// </summary>
        private bool ValidarCancelarECONFNFe(string nomeFuncao, ref string msgResultado, string versao, int tipoAmbiente, string siglaWS, string chaveNFe, string pathArqXMLRetorno, string nProtECONF, int nSeqCancelarECONF)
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
            // Only the length is checked here, not whether the characters are digits.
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
            if (nSeqCancelarECONF <= 0 || nSeqCancelarECONF > 20)
            {
                msgResultado = nomeFuncao + " obrigatório informar o número sequencial do evento \"nroCancelarECONF\" entre 1 e 20.";
                return false;
            }
            // The extension test ignores case: 'Ret.xml' passes, 'ret.xml.bak' does not.
            if (String.IsNullOrEmpty(pathArqXMLRetorno) || !pathArqXMLRetorno.ToUpper().EndsWith(".XML"))
            {
                msgResultado = nomeFuncao + " local onde o arquivo XML será salvo não foi informado.";
                return false;
            }
            // A bare file name such as 'ret.xml' has an empty directory part, which
            // Directory.Exists reports as missing, so the path must include a directory.
            if (!Directory.Exists(Path.GetDirectoryName(pathArqXMLRetorno)))
            {
                msgResultado = nomeFuncao + " o diretório '" + Path.GetDirectoryName(pathArqXMLRetorno) + "' informado não foi localizado.";
                return false;
            }
            if (String.IsNullOrEmpty(nProtECONF) || nProtECONF.Length != 15)
            {
                msgResultado = nomeFuncao + " obrigatório informar o número do protocolo do evento EnviaECONFNFe com 15 dígitos.";
                return false;
            }
            return true;
        }
    }
}
