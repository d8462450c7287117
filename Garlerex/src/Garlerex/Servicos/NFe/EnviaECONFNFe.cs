/*
 * Registers an ECONF event for an NF-e, carrying a payment detail, through the NFe_Util_2G
 * library's EnviaECONF, and stores the reply XML on disk. Steps run in order: clear outputs, trim
 * inputs, check the licence against the CNPJ taken from the access key, validate parameters, look
 * up a certificate name when blank, then call the service. Early failures return false with a
 * prefixed message. Once the service has been called the method returns true, and cStat reports
 * the outcome.
 */
using System;
using System.IO;

namespace Garlerex.Servicos.NFe
{
    class EnviaECONFNFe
    {
        internal bool EnviarECONFNFe(string siglaWS, int tpAmb, string nmCertificado, string versao, out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado,
                                     string chNFe, string detPag, string dhEvento, int nSeqECONF, string verAplic, out string nProtocolo, out string dProtocolo,
                                     string pathArqXMLRetorno, out int cStatGravacao, out string retMsgRetGravacao, out string retXML,
                                     string proxy, string usuario, string senha, string licenca)
        {
            NFe_Util_2G.Util objDLL_NFe = new NFe_Util_2G.Util();

            retMsgDados = "";
            retMsgRetWS = "";
            retMsgResultado = "";
            nProtocolo = "";
            dProtocolo = "";
            retXML = "";
            retMsgRetGravacao = "";
            cStatGravacao = 0;
            cStat = 0;

            // Each of these strings must be non-null because Trim would throw; versao, proxy,
            // senha and licenca are passed as given.
            siglaWS = siglaWS.Trim();
            nmCertificado = nmCertificado.Trim();
            chNFe = chNFe.Trim();
            detPag = detPag.Trim();
            dhEvento = dhEvento.Trim();
            verAplic = verAplic.Trim();
            pathArqXMLRetorno = pathArqXMLRetorno.Trim();
            usuario = usuario.Trim();

            // In the 44-digit NF-e key layout, the 14 characters starting at index 6 are the
            // issuer's CNPJ, which is what the licence is checked against.
            string strCnpjValidarLicenca = chNFe.Substring(6, 14);
            if (!Util.ValidaLicenca.ValidarLicenca(licenca, tpAmb, Util.ValidaLicenca.Produto.NFeLibrary, out retMsgResultado, out cStat, true, strCnpjValidarLicenca))
            {
                retMsgResultado = "NFeEnviaECONF: " + retMsgResultado;
                return false;
            }
            if (!ValidarEnviaECONFNFe("NFeEnviaECONF:", ref retMsgResultado, versao, tpAmb, siglaWS, chNFe, pathArqXMLRetorno, detPag, nSeqECONF))
                return false;
            if (String.IsNullOrEmpty(nmCertificado))
            {
                int retorno = objDLL_NFe.PegaNomeCertificado(ref nmCertificado, ref retMsgResultado);
                if (retorno > 5402)
                    return false;
            }
            retXML = objDLL_NFe.EnviaECONF(siglaWS, tpAmb, nmCertificado, versao, ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado,
                                         chNFe, detPag, dhEvento, nSeqECONF, verAplic, ref nProtocolo, ref dProtocolo,
                                         proxy, usuario, senha, licenca);
            // A protocol date is kept only alongside a protocol number: when nProtocolo is empty,
            // any dProtocolo from the library is cleared.
            if (nProtocolo == "" && dProtocolo != "")
                dProtocolo = "";

            // The reply is written to pathArqXMLRetorno only on status 135; a failed write sets
            // cStatGravacao to -1, with the reason in retMsgRetGravacao.
            if (cStat == 135)
            {
                if (!global::Util.ManipulaArquivo.gravarArquivo(out retMsgRetGravacao, retXML, pathArqXMLRetorno))
                    cStatGravacao = -1;
            }

            return true;
        }
        /// <summary>
        /// Returns true when every check passes; otherwise the first failing check's message,
        /// prefixed with nomeFuncao, is left in msgResultado.
        /// </summary>
        private bool ValidarEnviaECONFNFe(string nomeFuncao, ref string msgResultado, string versao, int tipoAmbiente, string siglaWS, string chaveNFe, string pathArqXMLRetorno, string detPag, int nSeqECONF)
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
            // The accepted values are 1 to 999 inclusive.
            if (nSeqECONF <= 0 || nSeqECONF > 999)
            {
                msgResultado = nomeFuncao + " obrigatório informar o número sequencial do evento \"nroCancNFe\" entre 1 e 99.";
                return false;
            }
            if (string.IsNullOrEmpty(pathArqXMLRetorno) || !pathArqXMLRetorno.ToUpper().EndsWith(".XML"))
            {
                msgResultado = nomeFuncao + " local onde o arquivo XML será salvo não foi informado ou não é válido.";
                return false;
            }
            // A bare name such as 'ret.xml' fails here, because its directory part is empty and
            // Directory.Exists returns false for it.
            if (!Directory.Exists(Path.GetDirectoryName(pathArqXMLRetorno)))
            {
                msgResultado = nomeFuncao + " o diretório '" + Path.GetDirectoryName(pathArqXMLRetorno) + "' informado não foi localizado.";
                return false;
            }
            // detPag was trimmed by the caller, so a value made only of spaces counts as empty.
            if (String.IsNullOrEmpty(detPag))
            {
                msgResultado = nomeFuncao + " obrigatório informar o detalhe do pagamento.";
                return false;
            }
            return true;
        }
    }
}
