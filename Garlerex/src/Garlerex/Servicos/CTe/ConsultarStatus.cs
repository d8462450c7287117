/*
 * Queries the status of the service. The entry method clears its outputs, trims its inputs,
 * validates, resolves a certificate name when it is blank, and stores the integer from
 * cte.ConsultaStatus in cStat. The bool result is false for validation or certificate failures.
 * After the call, it is false only for cStat 27 or 15. The caller reads the details from msgDados,
 * msgRetWS and msgResultado.
 */
using CTe_Util;

namespace Garlerex.Servicos.CTe
{
    class ConsultarStatus // Consultar status do serviço
    {
        /// <summary>
        /// Per-instance helper used for certificate lookup and the status call.
        /// </summary>
        private CTe_Util.Util cte = new CTe_Util.Util();

        internal bool CTeConsultarStatus(string siglaWS, string UF, int tpAmbiente, string nomeCertificado,
            string versao, out int cStat, out string msgDados, out string msgRetWS, out string msgResultado,
            string proxy, string usuario, string senha)
        {
            cStat = 0;
            msgDados = "";
            msgResultado = "";
            msgRetWS = "";

            nomeCertificado = nomeCertificado.Trim();
            proxy = proxy.Trim();
            senha = senha.Trim();
            siglaWS = siglaWS.Trim();
            UF = UF.Trim();
            usuario = usuario.Trim();
            versao = versao.Trim();

            // The "CTeConsultarStatus:" prefix is joined directly to each message text, so every
            // error reads with this label in front.
            if (ValidaParametros("CTeConsultarStatus:", siglaWS, versao, tpAmbiente, UF, ref msgResultado, ref cStat))
                return false;
            
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                int ret;
                // A lookup result above 1 aborts with false. msgResultado keeps whatever
                // PegaNomeCertificado wrote into it.
                if ((ret = cte.PegaNomeCertificado(ref nomeCertificado, ref msgResultado)) > 1)
                    return false;
            }

            cStat = cte.ConsultaStatus(siglaWS, UF, tpAmbiente, nomeCertificado, versao, ref msgDados,
                ref msgRetWS, ref msgResultado, proxy, usuario, senha);

            // Every other cStat, including negative ones, returns true, so callers must inspect
            // cStat itself to tell success from an error reply.
            return !(cStat == 27 || cStat == 15);
        }

        /// <summary>
        /// The checks run in the order sigla, environment, UF, version. Only the sigla, UF and
        /// version failures set cStat. A bad environment leaves cStat at the 0 assigned by the
        /// caller.
        /// </summary>
        private bool ValidaParametros(string NOME_FUNCAO, string siglaWS, string versao, int tpAmbiente, string UF, ref string msgResultado, ref int cStat)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO +
                    "a sigla do WS é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exmeplo a sigla pode ser 'RS', 'SVAN' ou 'SVRS'!";
                cStat = -4; // sSiglaWS = sSigla da SEFAZ. Se a UF não tiver, por exmeplo a sigla pode ser 'RS', 'SVAN' ou 'SVRS'!
                return true;
            }

            if (!(tpAmbiente == 1 || tpAmbiente == 2))
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                return true;
            }

            if (string.IsNullOrEmpty(UF))
            {
                msgResultado = NOME_FUNCAO + " a UF do emitente do CT-e a ser cancelado não foi informada.";
                cStat = -8; // sCStat = UF do CT-e não informada! Esse campo deve ser a sigla da UF do emitente do CT-e a ser cancelado!
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " a versão da mensagem não foi informada.";
                // Shares -8 with the missing-UF case, so cStat alone does not tell the two apart;
                // msgResultado does.
                cStat = -8;
                return true;
            }

            return false;
        }
    }
}
