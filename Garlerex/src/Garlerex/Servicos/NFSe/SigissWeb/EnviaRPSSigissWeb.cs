/*
 * Sends an RPS held in a local file to SigissWeb by POSTing the file's text to the nfes endpoint.
 * The path is trimmed and validated, and the licence is checked. The file is read before the
 * login, so a read error surfaces before any network call, and nothing in this method catches it.
 * The token from LoginSigissWeb authorises the POST, and the method returns true only when the
 * service answers HTTP 200.
 */
using System;
using System.Threading.Tasks;

namespace Garlerex.Servicos.NFSe.SigissWeb
{
    internal class EnviaRPSSigissWeb : LoginSigissWeb
    {
        internal bool EnviarRPSSigissWeb(int tpAmbiente, string pathAarquivoEntrada, int cdMunicipio, out string retMensagem, out int cStat, string CNPJCPFPrestador, string pw, string proxy, string usuarioProxy, string senhaProxy, string chLicenca)
        {
            cStat = 0;
            retMensagem = string.Empty;
            string url = string.Empty;

            CNPJCPFPrestador = Util.TrataDados.TratarCNPJCPF(CNPJCPFPrestador);
            // Trimming comes first so that stray spaces do not make File.Exists fail. The trimmed
            // path is also the one read later.
            pathAarquivoEntrada = pathAarquivoEntrada.Trim();
            //valida os paramentros recebidos com as entradas para do SigissWeb
            if (ValidaEnviarRPSSigissWeb("NFSeEnviarRPSSigissWeb:", pathAarquivoEntrada, CNPJCPFPrestador, pw, ref retMensagem, tpAmbiente, out cStat, cdMunicipio)) {  return false; }

            //valida de a licença esta ativa
            if (!Util.ValidaLicenca.ValidarLicenca(chLicenca, tpAmbiente, Util.ValidaLicenca.Produto.NFSeLibrary, out retMensagem, out cStat, true, CNPJCPFPrestador)) { retMensagem = "NFSeEnviarRPSSigissWeb: " + retMensagem; return false; }

            //carrega o arquivo XML com o RPS para enviar como conteúdo da requisição
            string conteudo = System.IO.File.ReadAllText(pathAarquivoEntrada);

            //GARANTE O TOKEN VALIDO
            String token = PegarTokenBearer(tpAmbiente, CNPJCPFPrestador, pw, cdMunicipio, out retMensagem, out cStat, proxy, usuarioProxy, senhaProxy);
            // If the login fails, the file has already been read but nothing is sent. The login's
            // message and status stay in the out parameters.
            if (token == "") { return false; }

            if (tpAmbiente == 1)
            {
                #region Município
                // Maps each supported municipality code to the slug that selects its production
                // host.
                switch (cdMunicipio)
                {
                    case 3503307:
                        url = "araras";
                        break;
                    case 3512209:
                        url = "conchal";
                        break;
                    case 3301504:
                        url = "cordeiro";
                        break;
                    case 3523602:
                        url = "itirapina";
                        break;
                    case 3526704:
                        url = "leme";
                        break;
                    case 3545803:
                        url = "santabarbara";
                        break;
                    case 3546702:
                        url = "santagertrudes";
                        break;
                    case 3552403:
                        url = "sumare";
                        break;
                    case 3556206:
                        url = "valinhos";
                        break;
                    default:
                        url = string.Empty;
                        break;
                }
                #endregion

                if (url == "")
                {
                    retMensagem = string.Format("O município {0} não é suportado por esta função.", cdMunicipio);
                    return false;
                }

                // The production path is just "nfes" after the municipality host. The RPS travels
                // in the body, not in the URL.
                url = string.Format(Garlerex.Properties.Settings.Default.Garlerex_WSSigissWebProd_rest, url) + "nfes";
            }
            else if (tpAmbiente == 2)
            {
                // Environment 2 here uses Garlerex_WSSigissWeb_rest, the same setting as the
                // login, not the Garlerex_WSSigissWeb2_rest used by the fetch, cancel and
                // send-copy operations.
                url = Garlerex.Properties.Settings.Default.Garlerex_WSSigissWeb_rest + "nfes";
            }
            
            //executa o envio do arquivo após validar os parâmetros
            Task<ResultadoRequisicaoSigissWeb> retorno = RequisitarWebServerAsync(url, conteudo, verbo.Post, token, proxy, usuarioProxy, senhaProxy);
            // There is no title extraction here, so on failure retMensagem holds the whole
            // response body as returned.
            retMensagem = retorno.Result.mensagem;
            cStat = retorno.Result.cStat;

            // A 200 status is the only success. Any other HTTP status, or 93 from a caught
            // transport error, returns false.
            return (cStat == 200);
        }

        /// <summary>
        /// Checks run in this order: file path empty 93, file not found, directory not found,
        /// provider 97, password 96, environment 95. A municipality code that is not seven digits
        /// sets 89 but returns false, and the licence check then overwrites it.
        /// </summary>
        private bool ValidaEnviarRPSSigissWeb(string nomeFuncao, string pathAarquivoEntrada, string CNPJCPFPrestador, string pw, ref string msgResultado, int tipoAmbiente, out int cStat, int cdMunicipio)
        {
            cStat = 0;

            //Valida se o caminho do arquivo é válido
            if (string.IsNullOrEmpty(pathAarquivoEntrada))
            {
                msgResultado = nomeFuncao + " caminho do arquivo com o XML do RPS não foi informado.";
                cStat = 93;
                return true;
            }
            //valida se o arquivo existe
            else if (!System.IO.File.Exists(pathAarquivoEntrada))
            {
                // This refusal and the directory one below leave cStat at 0, so the caller gets
                // false with code 0 and only the message explains why.
                msgResultado = nomeFuncao + " arquivo '" + pathAarquivoEntrada + "' não foi encontrado!";
                return true;
            }
            //Valida caminho do arquivo de entrada
            else if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathAarquivoEntrada)))
            {
                msgResultado = nomeFuncao + " o caminho informado no parâmetro 'pathAarquivoEntrada' não é válido! (" + pathAarquivoEntrada + ")";
                return true;
            }
            //Valida se CNPJCPFPrestador é valida
            else if (string.IsNullOrEmpty(CNPJCPFPrestador))
            {
                msgResultado = nomeFuncao + " CNPJ do prestador não foi informado ou não é válido.";
                cStat = 97;
                return true;
            }
            //Valida se senha é válida
            else if (string.IsNullOrEmpty(pw))
            {
                msgResultado = nomeFuncao + " senha não foi informado.";
                cStat = 96;
                return true;
            }
            //Valida se tipo de ambiente é válida
            else if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = nomeFuncao + " o código de tipo de ambiente não é válida.";
                cStat = 95;
                return true;
            }
            else if (cdMunicipio.ToString().Length != 7)
            {
                msgResultado = nomeFuncao + " o código do município de ser informado no parâmetro icMunicipio com 7 dígitos!";
                cStat = 89;
                return false;
            }
            else
            {
                return false;
            }
        }
    }
}
