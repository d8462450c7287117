/*
 * Requests distributed documents for a CNPJ starting from a given NSU. The entry method clears all
 * outputs, trims inputs, validates, and resolves a certificate name if it is blank. It then checks
 * the license against the CNPJ before calling cte.consNSU. That call fills the response fields
 * through ref and returns the XML, which is stored in XMLRet. The bool result is false for any
 * pre-call failure and afterwards only for cStat 27 or 15.
 */
using Garlerex.Util;
using CTe_Util;
using System;
using Util;

namespace Garlerex.Servicos.CTe
{
    class DistribuirDFe
    {
        /// <summary>
        /// Per-instance helper for certificate lookup and the distribution query.
        /// </summary>
        private CTe_Util.Util cte = new CTe_Util.Util();

        internal bool CTeDistribuirDFe(string siglaWS, string UF, string NSU, int tpAmbiente, string nomeCertificado,
            string versao, string CNPJ, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado,
            out string verAplic, out string dhResp, out string ultNSU, out string maxNSU, out string NSUXML, out string schemaXML,
            out string XMLRet, string proxy, string usuario, string senha, string licencaDLL)
        {
            cStat = 0;
            dhResp = "";
            NSUXML = "";
            maxNSU = "";
            msgDados = "";
            msgResultado = "";
            msgRetWS = "";
            schemaXML = "";
            ultNSU = "";
            verAplic = "";
            XMLRet = "";

            // Null strings are not accepted: each one is trimmed before validation and would throw
            // here.
            CNPJ = CNPJ.Trim();
            licencaDLL = licencaDLL.Trim();
            nomeCertificado = nomeCertificado.Trim();
            NSU = NSU.Trim();
            proxy = proxy.Trim();
            senha = senha.Trim();
            siglaWS = siglaWS.Trim();
            UF = UF.Trim();
            usuario = usuario.Trim();
            versao = versao.Trim();

            if (ValidaParametros("CTeDistribuicaoDFe:", siglaWS, versao, tpAmbiente, UF, CNPJ, ref msgResultado, ref cStat))
                return false;

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                int ret;
                if ((ret = cte.PegaNomeCertificado(ref nomeCertificado, ref msgResultado)) > 1)
                    return false;
            }

            // ValidarLicenca assigns msgResultado and cStat through out, replacing anything
            // earlier steps put there. On failure the method prefixes the message with the
            // function label. On success those values go straight into consNSU by ref.
            if (!ValidaLicenca.ValidarLicenca(licencaDLL, tpAmbiente, ValidaLicenca.Produto.CTeLibrary, out msgResultado, out cStat, true, CNPJ))
            {
                msgResultado = "CTeDistribuicaoDFe: " + msgResultado;
                return false;
            }
            
            // cStat, msgResultado and the NSU fields are passed by ref, so whatever consNSU leaves
            // in them is what the caller receives.
            XMLRet = cte.consNSU(siglaWS, tpAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat,
                ref msgResultado, CNPJ, UF, NSU, ref verAplic, ref dhResp, ref ultNSU, ref maxNSU, ref NSUXML, ref schemaXML, proxy,
                usuario, senha, licencaDLL);

            // All cStat values other than 27 and 15 yield true, so the caller must read cStat to
            // judge the outcome.
            return !(cStat == 27 || cStat == 15);
        }

        /// <summary>
        /// The checks run in the order sigla, version, environment, UF. Only a missing sigla sets
        /// cStat (-4); the other failures leave it at 0.
        /// </summary>
        private bool ValidaParametros(string NOME_FUNCAO, string siglaWS, string versao, int tpAmbiente, string UF, string CNPJ, ref string msgResultado, ref int cStat)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO +
                    " a sigla do WS é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exmeplo a sigla pode ser 'RS', 'SVAN' ou 'SVRS'!";
                cStat = -4; // sSiglaWS = sSigla da SEFAZ. Se a UF não tiver, por exmeplo a sigla pode ser 'RS', 'SVAN' ou 'SVRS'!
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " erro ao informar a versão da mensagem.";
                return true;
            }

            if (!(tpAmbiente == 1 || tpAmbiente == 2))
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válido.";
                return true;
            }

            if (string.IsNullOrEmpty(UF))
            {
                // This is a plain string, not an interpolated one, so "{sUF}" appears literally in
                // the message.
                msgResultado = NOME_FUNCAO + " o parâmetro {sUF} é obrigatório.";
                return true;
            }
            return false;
        }
    }
}
