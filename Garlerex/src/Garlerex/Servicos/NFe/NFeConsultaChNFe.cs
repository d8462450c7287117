/*
 * Queries the status of one NF-e by its key through NFe_Util_2G.Util.consChNFe. The steps run in
 * order: CNPJ cleanup by TrataDados, input checks, a certificate name lookup when none is given, a
 * licence check, then the web service call, whose XML reply is returned. Any failure before the
 * call returns an empty string with the reason in msgResultado.
 */
using System;
using Garlerex.Util;
using Util;

namespace Garlerex.Servicos.NFe
{
    internal class NFeConsultaChNFe
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        public string ConsultarChNFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados,
                                            out string msgRetWS, out Int32 cStat, out string msgResultado, string CNPJ, string chaveNFe, out string verAplic,
                                            out string NSUXML, out string schemaXML, string proxy, string usuario, string senha, string licenca)
        {
            msgDados = "";
            msgRetWS = "";
            cStat = 0;
            msgResultado = "";
            verAplic = "";
            NSUXML = "";
            schemaXML = "";

            CNPJ = Garlerex.Util.TrataDados.RetornaApenasNumeros(CNPJ);

            // Here the validator returns true when all inputs pass, the opposite of the one in
            // EnviaCCe.
            if (!ValidarConsultarChNFe(ref msgResultado, versao, tipoAmbiente, CNPJ, chaveNFe))
                return "";

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                int iRetPegaNomeCert = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);

                // A lookup status above 5402 ends the call; cStat stays at 0 because the status
                // goes to a local.
                if (iRetPegaNomeCert > 5402)
                    return "";
            }

            // ValidarLicenca overwrites msgResultado and cStat through its out parameters, so any
            // message from the certificate lookup is lost; on failure the licence message gets the
            // NFeConsChNFe prefix.
            if (!ValidaLicenca.ValidarLicenca( licenca,  tipoAmbiente, ValidaLicenca.Produto.NFeLibrary, 
                                                                         out msgResultado, out cStat, true, CNPJ))
            {
                msgResultado = "NFeConsChNFe: " + msgResultado;
                return "";
            }

            return nfe.consChNFe(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, 
                                    ref msgRetWS, ref cStat, ref msgResultado, CNPJ, chaveNFe, ref verAplic, ref NSUXML, 
                                    ref schemaXML, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// The key is only checked for presence, not length, and tipoAmbiente must be 1 or 2.
        /// </summary>
        private bool ValidarConsultarChNFe(ref string msgResultado, string versao, Int32 tipoAmbiente, string CNPJ, string chaveNFe)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeConsChNFe: " + "obrigatório informar a versão.";
                return false;
            }
            else if (String.IsNullOrEmpty(chaveNFe))
            {
                msgResultado = "NFeConsChNFe: " + "obrigatório informar a chave da NF-e.";
                return false;
            }
            else if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = "NFeConsChNFe: " + "o tipo de ambiente informado não é válido! Os valores possíveis são: " +
                               "1-Produção ou 2-Homologação.";
                return false;
            }
            else if (String.IsNullOrEmpty(CNPJ))
            {
                msgResultado = "NFeConsChNFe: " + "CNPJ informado não é válido.";
                return false;
            }

            return true;
        }
    }
}
