/*
 * Fetches the printed form of an issued NFS-e, identified by invoice number and series, from the
 * SigissWeb REST service. The public method normalises the provider's CNPJ/CPF, then runs the
 * local parameter checks, the licence check and the login inherited from LoginSigissWeb, in that
 * order. At each of these stages it stops at the first failure, leaving that stage's message and
 * code in retMensagem and cStat. It then builds the URL for the chosen environment and sends an
 * authenticated GET through RequisitarWebServerAsync. On a non-200 answer the HTML error page is
 * reduced to the text of its title element.
 */
using System;
using System.Threading.Tasks;

namespace Garlerex.Servicos.NFSe.SigissWeb
{
    internal class BuscaPDFNFSeSigissWeb : LoginSigissWeb
    {
        internal bool BuscarPDFNFSeSigissWeb(int tpAmbiente, int notaFiscal, string serie, int cdMinicipio,out string retMensagem, out int cStat, string CNPJCPFPrestador, string pw, string proxy, string usuarioProxy, string senhaProxy, string chLicenca)
        {
            cStat = 0;
            retMensagem = string.Empty;
            string url = string.Empty;

            // The normalised value is the one that is validated, checked against the licence and
            // sent as the login user.
            CNPJCPFPrestador = Util.TrataDados.TratarCNPJCPF(CNPJCPFPrestador);
            //valida os paramentros recebidos com as entradas para do SigissWeb
            if (ValidaBuscarPDFNFSeSigissWeb("NFSeBuscarPDFNFSeSigissWeb:", notaFiscal, serie, CNPJCPFPrestador, pw, ref retMensagem, tpAmbiente, out cStat)) { return false; }

            //valida de a licença esta ativa
            if (!Util.ValidaLicenca.ValidarLicenca(chLicenca, tpAmbiente, Util.ValidaLicenca.Produto.NFSeLibrary, out retMensagem, out cStat, true, CNPJCPFPrestador)) { retMensagem = "NFSeBuscarPDFNFSeSigissWeb: " + retMensagem; return false; }

            //GARANTE O TOKEN VALIDO
            String token = PegarTokenBearer(tpAmbiente, CNPJCPFPrestador, pw, cdMinicipio, out retMensagem, out cStat, proxy, usuarioProxy, senhaProxy);
            // An empty token means the login did not succeed, and retMensagem and cStat keep
            // whatever PegarTokenBearer left in them.
            if (token == "") { return false; }

            // Only environments 1 and 2 get this far, since the validator rejects any other value
            // with code 95.
            if (tpAmbiente == 1)
            {
                #region Município
                // A municipality outside this list was already refused by the login.
                switch (cdMinicipio)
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
                }
                #endregion

                // The production setting is a format string whose {0} takes the municipality slug:
                // code 3526704 gives "leme", and invoice 123 with series "A" appends
                // nfes/nfimpressa/123/serie/A.
                url = string.Format(Garlerex.Properties.Settings.Default.Garlerex_WSSigissWebProd_rest, url) + string.Format("nfes/nfimpressa/{0}/serie/{1}", notaFiscal, serie);
            }
            else if (tpAmbiente == 2)
            {
                // Environment 2 uses one fixed base address with no municipality segment.
                url = Garlerex.Properties.Settings.Default.Garlerex_WSSigissWeb2_rest + string.Format("nfes/nfimpressa/{0}/serie/{1}", notaFiscal, serie);
            }

            //executa a consulta da consulta após validar os parâmetros
            Task<ResultadoRequisicaoSigissWeb> retorno = RequisitarWebServerAsync(url, "", verbo.Get, token, proxy, usuarioProxy, senhaProxy);
            
            // Reading Result blocks this thread until the request ends. RequisitarWebServerAsync
            // catches its own exceptions, so a network failure arrives here as cStat 93 rather
            // than as a thrown exception.
            retMensagem = retorno.Result.mensagem;
            cStat = retorno.Result.cStat;
            if (cStat == 200)
            {
                return false;
            }

            else
            {
                //Todas mensagens de retorno das chadas HTTP POST, GEY, PUT são encapuladas na tag title, 
                //portanto capturo a mesagem que ta dentro da tag title injetando a mensagem no conteúdo da tag retMensagem
                if (retMensagem.Contains("<title>"))
                {
                    // The 7 is the length of "<title>". A body containing "<title>HTTP Status 404
                    // - Not Found</title>" is reduced to "404 - Not Found".
                    retMensagem = retMensagem.Substring(retMensagem.IndexOf("<title>") + 7, retMensagem.IndexOf("</title>")
                                    - retMensagem.IndexOf("<title>") - 7).Replace("HTTP Status", "").Trim();
                }

                return false;
            }
        }

        /// <summary>
        /// Returns true to stop the caller. Checks run in a fixed order and only the first failure
        /// is reported: invoice number 99, series 98, provider document 97, password 96,
        /// environment 95.
        /// </summary>
        private bool ValidaBuscarPDFNFSeSigissWeb(string nomeFuncao, int notaFiscal, string serie, string CNPJCPFPrestador, string pw, ref string msgResultado, int tipoAmbiente, out int cStat)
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
            else
            {
                return false;
            }
        }
    }
}
