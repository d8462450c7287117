/*
 * Calls the SigissWeb envianf endpoint for one issued NFS-e, identified by invoice number and
 * series, and places ccPrestador in the URL as the copy-to-provider segment. The steps are the
 * shared sequence: normalise the document, validate, check the licence, and get a token from
 * LoginSigissWeb, stopping with the first stage's message and code. The request is an
 * authenticated GET with no body. The response's title text, when there is one, becomes the
 * message. The method returns true only for HTTP 200.
 */
using System;
using System.Threading.Tasks;

namespace Garlerex.Servicos.NFSe.SigissWeb
{
    internal class EnviaNFSeTomadoPrestadorSigissWeb : LoginSigissWeb
    {
        /// <summary>
        /// The validator does not check ccPrestador, and it becomes the last URL segment as given.
        /// For an empty string the URL ends in "comcopiaprestador/".
        /// </summary>
        internal bool EnviarNFSeTomadoPrestadorSigissWeb(int tpAmbiente, int notaFiscal, string serie, int cdMunicipio,string ccPrestador, out string retMensagem, out int cStat, string CNPJCPFPrestador, string pw, string proxy, string usuarioProxy, string senhaProxy, string chLicenca)
        {
            cStat = 0;
            retMensagem = string.Empty;
            string url = string.Empty;

            CNPJCPFPrestador = Util.TrataDados.TratarCNPJCPF(CNPJCPFPrestador);
            //valida os paramentros recebidos com as entradas para do SigissWeb
            if (ValidaEnviarNFSeTomadoPrestadorSigissWeb("NFSeEnviarNFSeTomadoPrestadorSigissWeb:", notaFiscal, serie, CNPJCPFPrestador, pw, ref retMensagem, tpAmbiente, out cStat, cdMunicipio)) { return false; }

            //valida de a licença esta ativa
            if (!Util.ValidaLicenca.ValidarLicenca(chLicenca, tpAmbiente, Util.ValidaLicenca.Produto.NFSeLibrary, out retMensagem, out cStat, true, CNPJCPFPrestador)) { retMensagem = "NFSeEnviarNFSeTomadoPrestadorSigissWeb: " + retMensagem; return false; }

            //GARANTE O TOKEN VÁLIDO
            String token = PegarTokenBearer(tpAmbiente, CNPJCPFPrestador, pw, cdMunicipio, out retMensagem, out cStat, proxy, usuarioProxy, senhaProxy);
            // An empty token ends the call. The login's message and status are left in the out
            // parameters.
            if (token == "") { return false; }

            if (tpAmbiente == 1)
            {
                #region Município
                // Same municipality table as the login. Production hosts differ per municipality,
                // while environment 2 has one host.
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

                // For invoice 10, series "A" and ccPrestador "S", the path is
                // nfes/envianf/10/serie/A/comcopiaprestador/S, appended after the slug is
                // substituted into the production base address.
                url = string.Format(Garlerex.Properties.Settings.Default.Garlerex_WSSigissWebProd_rest, url) + string.Format("nfes/envianf/{0}/serie/{1}/comcopiaprestador/{2}", notaFiscal, serie, ccPrestador);
            }
            else if (tpAmbiente == 2)
            {
                url = Garlerex.Properties.Settings.Default.Garlerex_WSSigissWeb2_rest + string.Format("nfes/envianf/{0}/serie/{1}/comcopiaprestador/{2}", notaFiscal, serie, ccPrestador);
            }

            //executa a consulta da consulta após validar os parâmetros
            Task<ResultadoRequisicaoSigissWeb> retorno = RequisitarWebServerAsync(url, "", verbo.Get, token, proxy, usuarioProxy, senhaProxy);

            // Blocks on the async request. A caught transport error arrives as cStat 93 with
            // "Erro: " followed by the exception message.
            retMensagem = retorno.Result.mensagem;
            cStat = retorno.Result.cStat;


            // The title is extracted whatever the status, so an HTML body on success is also cut
            // down to its title text.
            if (retMensagem.Contains("<title>"))
            {
                retMensagem = retMensagem.Substring(retMensagem.IndexOf("<title>") + 7, retMensagem.IndexOf("</title>")
                                - retMensagem.IndexOf("<title>") - 7).Replace("HTTP Status", "").Trim();
            }

            // cStat keeps the raw HTTP status, so the caller can tell a 401 from a 404 after a
            // false return.
            return (cStat == 200);
        }

        /// <summary>
        /// Checks run in this order: invoice 99, series 98, provider 97, password 96, environment
        /// 95. A municipality code that is not seven digits sets 89 without blocking, and the
        /// licence check overwrites it straight after.
        /// </summary>
        private bool ValidaEnviarNFSeTomadoPrestadorSigissWeb(string nomeFuncao, int notaFiscal, string serie, string CNPJCPFPrestador, string pw, ref string msgResultado, int tipoAmbiente, out int cStat, int cdMunicipio)
        {
            cStat = 0;

            //Valida se NotaFiscal é valido
            if (!(notaFiscal > 0))
            {
                msgResultado = nomeFuncao + " o número da NFS-e não foi informado ou não é válido.";
                cStat = 99;
                return true;
            }
            //Valida se Serie if valida
            else if (string.IsNullOrEmpty(serie))
            {
                msgResultado = nomeFuncao + " a série da NFS-e não foi informada ou não é válida.";
                cStat = 98;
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
