/*
 * Queries the status of one NF-e by its 44-character key. ConsultarNFe trims its inputs, validates
 * them with ValidarConsultarNFe (true means a check failed), resolves a certificate name when
 * needed and calls ConsultaNF2G. If the service reports status 5203 for a two-letter WS code, it
 * retries once with "3" appended and keeps the retry only if that succeeds.
 */
using Garlerex.Util;

namespace Garlerex.Servicos.NFe
{
    internal class ConsultaNFe
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// Returns false only for validation or certificate failure; any service outcome returns
        /// true with the status in cStat.
        /// </summary>
        internal bool ConsultarNFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out int cStat, out string msgDados, out string msgRetWS, out string msgResultado, string chaveNFe, string proxy, string usuario, string senha)
        {
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();

            chaveNFe = chaveNFe.Trim();

            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            cStat = 0;

            if (ValidarConsultarNFe(ref msgResultado, siglaWS, versao, tipoAmbiente, chaveNFe))
            {
                return false;
            }

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                cStat = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStat > 5402)  //Erro ao buscar certificado válido: 5403.
                {
                    return false;
                }
            }

            cStat = nfe.ConsultaNF2G(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref msgResultado, chaveNFe, proxy, usuario, senha);

            // For example, "SP" returning 5203 is retried as "SP3". The first call's outputs are
            // copied beforehand because the retry overwrites them through its ref parameters.
            if (cStat == 5203 && siglaWS.Length == 2) //WS inexistente
            {
                string _msgDados = msgDados;
                string _msgRetWS = msgRetWS;
                string _msgResultado = msgResultado;
                cStat = nfe.ConsultaNF2G(siglaWS + "3", tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref msgResultado, chaveNFe, proxy, usuario, senha);

                // A retry status of 5000 or more counts as failure. cStat is set back to 5203 and
                // the first call's messages are restored, so the caller sees the original error
                // rather than the retry's.
                if (!(cStat < 5000))
                {
                    cStat = 5203;
                    msgDados = _msgDados;
                    msgRetWS = _msgRetWS;
                    msgResultado = _msgResultado;
                }
            }
            return true;
        }

        private bool ValidarConsultarNFe(ref string msgResultado, string siglaWS, string versao, int tipoAmbiente, string chaveNFe)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeConsultar: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeConsultar: parâmetro 'versão' é obrigatório.";
                return true;
            }

            if (tipoAmbiente != 1 && !(tipoAmbiente == 2))
            {
                msgResultado = "NFeConsultar: o código de tipo de ambiente não é válida.";
                return true;
            }

            // chaveNFe was trimmed by the caller, so surrounding spaces do not count toward the 44
            // characters.
            if (!(chaveNFe.Length == 44))
            {
                msgResultado = "NFeConsultar: a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }
            return false;
        }
    }
}
