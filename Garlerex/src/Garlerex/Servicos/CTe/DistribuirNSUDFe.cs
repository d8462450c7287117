/*
 * Fetches distributed documents that follow the last NSU received for a CNPJ. The call sequence is
 * trim, validate, resolve the certificate, check the license against the CNPJ, then call
 * cte.distNSU. distNSU fills verAplic, dhResp, ultNSU, maxNSU and qtdeDocto through ref and
 * returns the XML, which is stored in XMLRet. Failures before the call return false. After it,
 * false comes only from cStat 27 or 15.
 */
using Garlerex.Util;
using CTe_Util;
using System;
using Util;

namespace Garlerex.Servicos.CTe
{
    class DistribuirNSUDFe
    {
        /// <summary>
        /// Per-instance helper for certificate lookup and the NSU distribution call.
        /// </summary>
        private CTe_Util.Util cte = new CTe_Util.Util(); 

        internal bool CTeDistribuirNSUDFe(string siglaWS, string UF, string ultNSURecebido, int tpAmbiente, string nomeCertificado,
            string versao, string CNPJ, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado,
            out string verAplic, out string dhResp, out string ultNSU, out string maxNSU, out string XMLRet, out int qtdeDocto,
            string proxy, string usuario, string senha, string licencaDLL)
        {
            cStat = 0;
            dhResp = "";
            // qtdeDocto starts at 0, so an early return reports zero documents.
            qtdeDocto = 0;
            maxNSU = "";
            msgDados = "";
            msgResultado = "";
            msgRetWS = "";
            ultNSU = "";
            verAplic = "";
            XMLRet = "";

            CNPJ = CNPJ.Trim();
            licencaDLL = licencaDLL.Trim();
            nomeCertificado = nomeCertificado.Trim();
            proxy = proxy.Trim();
            senha = senha.Trim();
            siglaWS = siglaWS.Trim();
            UF = UF.Trim();
            // ultNSURecebido is trimmed but not validated, so an empty value reaches distNSU
            // as-is.
            ultNSURecebido = ultNSURecebido.Trim();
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

            // The out parameters of ValidarLicenca overwrite msgResultado and cStat. On failure
            // the message gets the "CTeDistribuicaoDFe: " prefix before returning.
            if (!ValidaLicenca.ValidarLicenca(licencaDLL, tpAmbiente, ValidaLicenca.Produto.CTeLibrary, out msgResultado, out cStat, true, CNPJ))
            {
                msgResultado = "CTeDistribuicaoDFe: " + msgResultado;
                return false;
            }

            // The returned ultNSU is the value a caller would pass back in as ultNSURecebido on
            // the next request.
            XMLRet = cte.distNSU(siglaWS, tpAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat,
                ref msgResultado, CNPJ, UF, ultNSURecebido, ref verAplic, ref dhResp, ref ultNSU, ref maxNSU, ref qtdeDocto,
                proxy, usuario, senha, licencaDLL);

            // Any cStat other than 27 or 15 returns true, so the caller must inspect cStat to tell
            // accepted replies from rejected ones.
            return !(cStat == 27 || cStat == 15);
        }

        /// <summary>
        /// The order is sigla, version, environment, UF. Only a missing sigla sets cStat (-4);
        /// other failures leave it at 0.
        /// </summary>
        private bool ValidaParametros(string NOME_FUNCAO, string siglaWS, string versao, int tpAmbiente, string UF, string CNPJ, ref string msgResultado, ref int cStat)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO +
                    "a sigla do WS é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exmeplo a sigla pode ser 'RS', 'SVAN' ou 'SVRS'!";
                cStat = -4; 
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
                // A plain string literal, so the braces around sUF are printed as written.
                msgResultado = NOME_FUNCAO + " o parâmetro {sUF} é obrigatório.";
                return true;
            }
            return false;
        }
    }
}
