/*
 * Queries one CT-e by its key. ConsultaCTe trims every input and clears the three output messages.
 * It then runs ValidaParametros, fills in a certificate name when none was given, and passes
 * everything to cte.ConsultaCT. Its integer return value is what ConsultaCTe returns. A validation
 * failure returns 0, with the reason in msgResultado.
 */
using CTe_Util;

namespace Garlerex.Servicos.CTe
{
    class ConsultarCTe
    {
        /// <summary>
        /// Helper that supplies the certificate lookup and the query call; each ConsultarCTe
        /// instance creates its own.
        /// </summary>
        private CTe_Util.Util cte = new CTe_Util.Util();

        internal int ConsultaCTe(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado,
            string versao, out string msgDados, out string msgRetWS, out string msgResultado, string chaveCTe,
            string proxy, string usuario, string senha)
        {
            // Every string argument must be non-null, because Trim is called on each one and a
            // null would throw before any validation runs.
            siglaWS = siglaWS.Trim();
            siglaUF = siglaUF.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            chaveCTe = chaveCTe.Trim();

            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();

            // The out messages are assigned up front so that every early return below leaves them
            // defined, with empty text rather than leftovers.
            msgResultado = "";
            msgRetWS = "";
            msgDados = "";

            // Validar parâmetros
            if (ValidaParametros(ref msgResultado, siglaWS, siglaUF, tipoAmbiente, versao, chaveCTe))
                return 0;

            // The lookup runs only when the name is blank after trimming. PegaNomeCertificado
            // writes the name back through ref. A result of 0 or 1 continues to the query, and
            // anything above 1 is returned to the caller unchanged.
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                int ret;
                if ((ret = cte.PegaNomeCertificado(ref nomeCertificado, ref msgResultado)) > 1)
                    return ret;
            }

            return cte.ConsultaCT(siglaWS, siglaUF, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS,
                ref msgResultado, chaveCTe, proxy, usuario, senha);
        }

        /// <summary>
        /// Returns true as soon as one check fails, so only the first problem found is reported.
        /// The order is sigla, UF, version, key, then environment.
        /// </summary>
        private bool ValidaParametros(ref string msgResultado, string siglaWS, string siglaUF, int tipoAmbiente, string versao, string chaveCTe)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "CTeConsultar: o parâmetro sSiglaWS não foi informado.";
                return true;
            }

            if (string.IsNullOrEmpty(siglaUF))
            {
                msgResultado = "CTeConsultar: o parâmetro sSiglaUF não foi informado.";
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "CTeConsultar: o parâmetro sVersao não foi informado.";
                return true;
            }
                
            if (string.IsNullOrEmpty(chaveCTe))
            {
                msgResultado = "CTeConsultar: o parâmetro sChaveCTe não foi informado.";
                return true;
            }

            // Only 1 and 2 pass; for example 0 or 3 are rejected here.
            if (!(tipoAmbiente >= 1 && tipoAmbiente <= 2)) // 1-Produ, 2-Homolog
            {
                msgResultado = "CTeConsultar: o parâmetro iAmbiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return true;
            }

            return false;
        }
    }
}
