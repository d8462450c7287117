/*
 * Cancels an issued NFS-e on the SigissWeb REST service, identified by invoice number and series,
 * and sends a reason with it. It follows the same steps as the other SigissWeb operations:
 * normalise the provider document, validate the parameters, check the licence, then get a bearer
 * token from LoginSigissWeb. It then builds the cancel URL for the environment and sends it as an
 * authenticated GET. The result is reported through cStat, which holds the HTTP status, and the
 * method returns whether that status is 200.
 */
using System;
using System.Threading.Tasks;

namespace Garlerex.Servicos.NFSe.SigissWeb
{
    internal class CancelaNFSeSigissWeb : LoginSigissWeb
    {
        /// <summary>
        /// The validator only requires motivo to be non-empty. Otherwise the reason goes into the
        /// URL path exactly as given.
        /// </summary>
        internal bool CancelarNFSeSigissWeb (int tpAmbiente, int notaFiscal, string serie, int cdMunicipio, string motivo, out string retMensagem, out int cStat, string CNPJCPFPrestador, string pw, string proxy, string usuarioProxy, string senhaProxy, string chLicenca)
        {
            cStat = 0;
            retMensagem = string.Empty;
            string url = string.Empty;

            CNPJCPFPrestador = Util.TrataDados.TratarCNPJCPF(CNPJCPFPrestador);
            //valida os paramentros recebidos com as entradas para do SigissWeb
            if (ValidaCancelarNFSeSigissWeb("NFSeCancelarNFSeSigissWeb:", notaFiscal, serie, CNPJCPFPrestador, pw, ref retMensagem, tpAmbiente, out cStat, motivo, cdMunicipio)) { return false; }

            //valida de a licença esta ativa
            if (!Util.ValidaLicenca.ValidarLicenca(chLicenca, tpAmbiente, Util.ValidaLicenca.Produto.NFSeLibrary, out retMensagem, out cStat, true, CNPJCPFPrestador)) { retMensagem = "NFSeCancelarNFSeSigissWeb: " + retMensagem; return false; }

            //GARANTE O TOKEN VALIDO
            String token = PegarTokenBearer(tpAmbiente, CNPJCPFPrestador, pw, cdMunicipio, out retMensagem, out cStat, proxy, usuarioProxy, senhaProxy);
            // On a failed login, retMensagem and cStat still hold what PegarTokenBearer set, so
            // the login's error is what the caller sees.
            if (token == "") { return false; }

            if (tpAmbiente == 1)
            {
                #region Município
                // Uses the same code-to-slug table as the login, which picks the production host
                // for each municipality.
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

                // For invoice 55, series "1" and reason "erro", the suffix
                // nfes/cancela/55/serie/1/motivo/erro is appended to the municipality's base
                // address.
                url = string.Format(Garlerex.Properties.Settings.Default.Garlerex_WSSigissWebProd_rest, url) + string.Format("nfes/cancela/{0}/serie/{1}/motivo/{2}", notaFiscal, serie, motivo);
            }
            else if (tpAmbiente == 2)
            {
                url = Garlerex.Properties.Settings.Default.Garlerex_WSSigissWeb2_rest + string.Format("nfes/cancela/{0}/serie/{1}/motivo/{2}", notaFiscal, serie, motivo);
            }

            //executa a consulta da consulta após validar os parâmetros
            Task<ResultadoRequisicaoSigissWeb> retorno = RequisitarWebServerAsync(url, "", verbo.Get, token, proxy, usuarioProxy, senhaProxy);
            // Result waits synchronously for the request. Transport errors come back as cStat 93,
            // not as exceptions.
            cStat = retorno.Result.cStat;
            retMensagem = retorno.Result.mensagem;

            // This runs for every status, so any body that contains a title element is cut down to
            // its title text, whether or not the cancel succeeded.
            if (retMensagem.Contains("<title>"))
            {
                retMensagem = retMensagem.Substring(retMensagem.IndexOf("<title>") + 7, retMensagem.IndexOf("</title>")
                                - retMensagem.IndexOf("<title>") - 7).Replace("HTTP Status", "").Trim();
            }


            // Only HTTP 200 counts as success. Any other status, or 93 from the transport layer,
            // returns false with cStat kept for the caller.
            return (cStat == 200);
        }

        /// <summary>
        /// Returns true to block the call. Checks run in this order: invoice 99, series 98,
        /// provider 97, password 96, environment 95, reason 94. A municipality code that is not
        /// seven digits sets 89 but returns false, so the call goes on. The licence check then
        /// overwrites both the message and the code through its out parameters.
        /// </summary>
        private bool ValidaCancelarNFSeSigissWeb(string nomeFuncao, int notaFiscal, string serie, string CNPJCPFPrestador, string pw, ref string msgResultado, int tipoAmbiente, out int cStat, string motivo, int cdMunicipio)
        {
            cStat = 0;

            //Valida se NotaFiscal é valido
            if (!(notaFiscal > 0))
            {
                msgResultado = nomeFuncao + " o número da nota fiscal não foi informado ou não é válido.";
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
            //Valida se o cancelamento possui o motivo não foi informado
            else if (string.IsNullOrEmpty(motivo))
            {
                msgResultado = nomeFuncao + " o motivo do cancelamento não foi informado.";
                cStat = 94;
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
