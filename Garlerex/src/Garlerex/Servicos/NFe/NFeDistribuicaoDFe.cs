/*
 * Queries the distribution service for documents of a CNPJ through NFe_Util_2G.Util, either by a
 * single NSU or from an NSU onward. The input is validated, a certificate name is filled in if
 * absent and the license is checked before the single service call, whose result string is
 * returned.
 */
using Util;
using Garlerex.Util;

namespace Garlerex.Servicos.NFe
{
    internal class NFeDistribuicaoDFe
    {
        /// <summary>
        /// Every out parameter is reset first, so an early return yields an empty string with cStat
        /// still 0 unless the license check set it.
        /// </summary>
        public string DistribuirDFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS,
            out int cStat, out string msgResultado, string CNPJ, string cUF, string NSU, out string verAplic, out string dhResp, out string ultNSU, out string maxNSU,
            out string NSUXML, out string schemaXML, out int qtdeDocto, bool consultarNSU, string proxy, string usuario, string senha, string licenca)
        {
            cStat = 0;
            qtdeDocto = 0;
            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            verAplic = "";
            dhResp = "";
            ultNSU = "";
            maxNSU = "";
            NSUXML = "";
            schemaXML = "";
            string retNFeDistribuicaoDFe = "";

            // The CNPJ is normalized by TrataDados.RetornaApenasNumeros before validation, so the
            // empty check and the license see the normalized value.
            CNPJ = TrataDados.RetornaApenasNumeros(CNPJ);

            if (!ValidarDistribuirDFe("NFeDistribuicaoDFe:", ref msgResultado, versao, tipoAmbiente, CNPJ))
            {
                return "";
            }

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // A lookup result above 5402 ends the call, and that code is not kept in cStat.
                int tmp = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);                
                if (tmp > 5402)
                {
                    return "";
                }
            }

            if (!ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, ValidaLicenca.Produto.NFeLibrary, out msgResultado, out cStat, true, CNPJ))
            {
                msgResultado = "NFeDistribuicaoDFe: " + msgResultado;
                return "";
            }

            // consultarNSU selects consNSU, which fills NSUXML and schemaXML; otherwise distNSU
            // runs and fills qtdeDocto instead.
            if (consultarNSU)
            {
                retNFeDistribuicaoDFe = nfe.consNSU(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, CNPJ, cUF, NSU,
                    ref verAplic, ref dhResp, ref ultNSU, ref maxNSU, ref NSUXML, ref schemaXML, proxy, usuario, senha, licenca);
            }
            else
            {
                retNFeDistribuicaoDFe = nfe.distNSU(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, CNPJ, cUF, NSU,
                    ref verAplic, ref dhResp, ref ultNSU, ref maxNSU, ref qtdeDocto, proxy, usuario, senha, licenca);
            }

            // On cStat 138 the result goes back untouched, and msgResultado stays as the service
            // left it.
            if (cStat == 138)
            {
                return retNFeDistribuicaoDFe;
            }

            // Codes 5001, 214 and 137 get a prefix naming the kind of failure, and any other code
            // leaves msgResultado unchanged.
            switch (cStat)
            {
                case 5001:
                    msgResultado = "NFeDistribuicaoDFe: erro na consulta de destinação: " + msgResultado;
                    break;
                case 214:
                    msgResultado = "NFeDistribuicaoDFe: rejeição da consulta de destinação: " + msgResultado;
                    break;
                case 137:
                    msgResultado = "NFeDistribuicaoDFe: falha na consulta de destinação: " + msgResultado;
                    break;
            }

            // The service result is returned even for error codes, so callers decide by cStat.
            return retNFeDistribuicaoDFe;            
        }

        /// <summary>
        /// Checks the version, an environment of 1 or 2, and the CNPJ in that order, stopping at
        /// the first failure with its message in msgResultado.
        /// </summary>
        private bool ValidarDistribuirDFe(string NOME_FUNCAO, ref string msgResultado, string versao, int tipoAmbiente, string CNPJ)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " obrigatório informar a versão.";
                return false;
            }
            else if ((tipoAmbiente < 1) || (tipoAmbiente > 2))
            {
                msgResultado = NOME_FUNCAO + " o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }
            else if (string.IsNullOrEmpty(CNPJ))
            {
                msgResultado = NOME_FUNCAO + " CNPJ informado não é válido.";
                return false;
            }

            return true;
        }

        NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();                
    }
}
