/*
 * Sends a cancellation event for a CT-e, identified by its 44-character key and its protocols. The
 * entry method clears outputs, trims inputs, validates them and the return-file path, and resolves
 * a certificate name if it is blank. It then checks the license with an empty CNPJ and calls
 * cte.EnviaCancCE, which fills the protocol fields and returns XML. When cStat is 135 and XML came
 * back, that XML is written to arqRetorno. A failed write sets cStat to -5 but still returns true.
 */
using Garlerex.Util;
using CTe_Util;
using System.IO;
using Util;

namespace Garlerex.Servicos.CTe
{
    class EnviarCancCE
    {
        /// <summary>
        /// Per-instance helper for certificate lookup and the event submission.
        /// </summary>
        private CTe_Util.Util cte = new CTe_Util.Util(); 

        internal bool CTeEnviarCancCE(string siglaWS, int tpAmbiente, string nomeCertificado,
            string versao, string arqRetorno, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado,
            int nroCancCE, string chaveCTe, string nProtCTe, string nProtCE, string dhEvento, out string nProtocolo,
            out string dhProtocolo, out string retXML, string proxy, string usuario, string senha, string licenca)
        {
            cStat = 0;
            dhProtocolo = "";
            msgDados = "";
            msgResultado = "";
            msgRetWS = "";
            nProtocolo = "";
            retXML = "";

            // arqRetorno is trimmed before the path checks, so surrounding spaces never reach
            // Path.GetDirectoryName.
            arqRetorno = arqRetorno.Trim();
            chaveCTe = chaveCTe.Trim();
            dhEvento = dhEvento.Trim();
            licenca = licenca.Trim();
            nomeCertificado = nomeCertificado.Trim();
            nProtCE = nProtCE.Trim();
            nProtCTe = nProtCTe.Trim();
            proxy = proxy.Trim();
            senha = senha.Trim();
            siglaWS = siglaWS.Trim();
            usuario = usuario.Trim();
            versao = versao.Trim();

            if (ValidaParametros("CTeEnviaCancCE:", arqRetorno, siglaWS, versao, tpAmbiente, chaveCTe, ref msgResultado, ref cStat))
                return false;

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                int ret;
                if ((ret = cte.PegaNomeCertificado(ref nomeCertificado, ref msgResultado)) > 1)
                    return false;
            }

            // Unlike the other checks, a license failure returns with the unprefixed message and
            // the cStat set by ValidarLicenca.
            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbiente, ValidaLicenca.Produto.CTeLibrary, out msgResultado, out cStat, true, ""))
                return false;

            // nroCancCE and dhEvento are passed through unchecked. Only the key, version,
            // environment, sigla and return path are validated here.
            retXML = cte.EnviaCancCE(siglaWS, tpAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat,
                ref msgResultado, nroCancCE, chaveCTe, nProtCTe, nProtCE, dhEvento, ref nProtocolo, ref dhProtocolo,
                proxy, usuario, senha, licenca);

            // 27 and 15 are the only replies that turn into a false result. The caller still
            // receives msgRetWS, msgDados and retXML as set by the call.
            if (cStat == 27 || cStat == 15)
                return false;

            // The file is written only for cStat 135 with a non-empty reply. Any other accepted
            // cStat returns true without touching arqRetorno.
            if (cStat == 135 && !string.IsNullOrEmpty(retXML))
            {
                bool gravou = ManipulaArquivo.gravarArquivo(out string msgErro, retXML, arqRetorno);
                // The two messages are joined with ". " whatever msgErro holds, so the service
                // message always comes first.
                msgResultado = string.Join(". ", msgResultado, msgErro);
                if (!gravou)
                    cStat = -5;
            }

            // True means a reply was received; the caller decides success from cStat.
            return true;
        }

        /// <summary>
        /// The order is return path, sigla, version, environment, key. Only the path, sigla and key
        /// failures set cStat. An empty arqRetorno passes both path checks, since the folder test
        /// is skipped and EndsWith is false.
        /// </summary>
        private bool ValidaParametros(string NOME_FUNCAO, string arqRetorno, string siglaWS, string versao, int tpAmbiente, string chaveCTe,
                                      ref string msgResultado, ref int cStat)
        {
            string pasta = "";
            if (!string.IsNullOrEmpty(arqRetorno))
                pasta = Path.GetDirectoryName(arqRetorno);

            if (!string.IsNullOrEmpty(arqRetorno) && !Directory.Exists(pasta))
            {
                msgResultado = NOME_FUNCAO + " impossível criar o arquivo " + arqRetorno + ". Verifique se o caminho é válido e/ou se tem permissão de gravação!";
                cStat = -3; // sCStat = Nome do arquivo de retorno com erro! Esse arquivo rebecerá o XML de retorno, CTe-ret.
                return true;
            }

            // A path such as "C:\\saida\\" passes the folder test, because GetDirectoryName yields
            // "C:\\saida". This check rejects it for having no file name.
            if (arqRetorno.EndsWith("\\"))
            {
                msgResultado = NOME_FUNCAO + " nome do arquivo " + arqRetorno + " não é válido.";
                cStat = -3; // sCStat = Nome do arquivo de retorno com erro! Esse arquivo rebecerá o XML de retorno, CTe-ret.
                return true;
            }

            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO +
                    "a sigla do WS é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exmeplo a sigla pode ser 'RS', 'SVAN' ou 'SVRS'!";
                cStat = -4; // sSiglaWS = sSigla da SEFAZ. Se a UF não tiver, por exmeplo a sigla pode ser 'RS', 'SVAN' ou 'SVRS'!
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " erro ao informar a versão do XML. Entre em contato com o administrador do sistema.";
                return true;
            }

            if (!(tpAmbiente == 1 || tpAmbiente == 2))
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válido.";
                return true;
            }

            // The length is counted after trimming: a 43- or 45-character key is rejected with -6.
            if (string.IsNullOrEmpty(chaveCTe) || chaveCTe.Length != 44)
            {
                msgResultado = NOME_FUNCAO + " a chave do CTe não é válida ou não foi informada. A chave deve ter exatos 44 dígitos.";
                cStat = -6; // sCStat = Chave do CT-e a ser cancelado é inválida! Esse campo deve ser preenchido com a chave do CT-e a ser Cancelado!
                return true;
            }
            return false;
        }
    }
}
