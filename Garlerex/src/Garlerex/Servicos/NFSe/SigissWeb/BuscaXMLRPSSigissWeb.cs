using System;
using System.Threading.Tasks;

namespace Garlerex.Servicos.NFSe.SigissWeb
{
    /// <summary>
    /// Fetches the XML of an RPS by number and series, saving it to disk, and returns
    /// the XML text or an empty string on any failure.
    /// </summary>
    internal class BuscaXMLRPSSigissWeb : LoginSigissWeb
    {
        /// <summary>
        /// Status codes run in this order: validation codes 99 to 90, then licence, then token,
        /// then the HTTP status of the fetch; cStatGravacao is -92 only when the save to pathXML
        /// fails.
        /// </summary>
        internal string BuscarXMLRPSSigissWeb(int tpAmbiente, int rps, string serie, int cdMunicipio, out string retMensagem, out int cStat, string pathXML, out string msgResulGravacao, out int cStatGravacao, string CNPJCPFPrestador, string pw, string proxy, string usuarioProxy, string senhaProxy, string chLicenca)
        {
            cStat = 0;
            cStatGravacao = 0;
            msgResulGravacao = string.Empty;
            retMensagem = string.Empty;
            string url = string.Empty;

            // The document is normalised before validation so that the empty check and the login
            // both see the treated value.
            CNPJCPFPrestador = Util.TrataDados.TratarCNPJCPF(CNPJCPFPrestador);
            //valida os paramentros recebidos com as entradas para do SigissWeb
            if (ValidaBuscarXMLRPSSigissWeb("NFSeBuscarXMLRPSSigissWeb:", rps, serie, CNPJCPFPrestador, pw, ref retMensagem, tpAmbiente, out cStat, pathXML, cdMunicipio)) { return ""; }

            //valida de a licença esta ativa
            if (!Util.ValidaLicenca.ValidarLicenca(chLicenca, tpAmbiente, Util.ValidaLicenca.Produto.NFSeLibrary, out retMensagem, out cStat, true, CNPJCPFPrestador)) { retMensagem = "NFSeBuscarXMLRPSSigissWeb: " + retMensagem; return ""; }

            //GARANTE O TOKEN VALIDO
            String token = PegarTokenBearer(tpAmbiente, CNPJCPFPrestador, pw, cdMunicipio, out retMensagem, out cStat, proxy, usuarioProxy, senhaProxy);
            // On an empty token, retMensagem and cStat still hold what the login returned, so the
            // caller sees the login failure.
            if (token == "") { return ""; }

            // Production URLs depend on the municipality, while the test environment uses one
            // shared host.
            if (tpAmbiente == 1)
            {
                #region Município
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

                // An unlisted municipality code ends here with a message but leaves cStat as the
                // login set it.
                if (url == "")
                {
                    retMensagem = string.Format("O município {0} não é suportado por esta função.", cdMunicipio);
                    return string.Empty;
                }

                // Example: rps 15 and serie "A" give "rest/nfes/pegaxml/15/serierps/A" after the
                // municipal base URL.
                url = string.Format(Garlerex.Properties.Settings.Default.Garlerex_WSSigissWebProd_rest, url) + string.Format("nfes/pegaxml/{0}/serierps/{1}", rps,serie);
            }
            else if (tpAmbiente == 2)
            {
                url = Garlerex.Properties.Settings.Default.Garlerex_WSSigissWeb2_rest + string.Format("nfes/pegaxml/{0}/serierps/{1}", rps, serie);
            }

            //executa a consulta da consulta após validar os parâmetros
            Task<ResultadoRequisicaoSigissWeb> retorno = RequisitarWebServerAsync(url, "", verbo.Get, token, proxy, usuarioProxy, senhaProxy);
            // Each access to Result blocks the calling thread until the request has finished.
            retMensagem = retorno.Result.mensagem;
            cStat = retorno.Result.cStat;

            if (cStat == 200) 
            {
                if (pathXML != "")
                {
                    if (!Util.ManipulaArquivos.GravarArquivo(out msgResulGravacao, retorno.Result.mensagem, pathXML))
                    {
                        cStatGravacao = -92;
                    }
                }
                // The message is replaced only after the save attempt, so a save failure shows in
                // msgResulGravacao and cStatGravacao and not here.
                retMensagem = "XML obtido com sucesso.";
                return retorno.Result.mensagem; 
            }
            else 
            {
                //Todas mensagens de retorno das chadas HTTP POST, GEY, PUT são encapuladas na tag title, 
                //portanto capturo a mesagem que ta dentro da tag title injetando a mensagem no conteúdo da tag retMensagem
                if (retMensagem.Contains("<title>"))
                {
                    // Keeps only the text between "<title>" and "</title>", with 7 being the
                    // length of "<title>"; example: "<title>HTTP Status 404 – Not Found</title>"
                    // gives "404 – Not Found".
                    retMensagem = retMensagem.Substring(retMensagem.IndexOf("<title>") + 7, retMensagem.IndexOf("</title>")
                                    - retMensagem.IndexOf("<title>") - 7).Replace("HTTP Status", "").Trim();
                }

                return "";
            }

        }

        /// <summary>
        /// Returning true stops the caller; the municipality check (cStat 89) only fills
        /// msgResultado and cStat without blocking the call.
        /// </summary>
        private bool ValidaBuscarXMLRPSSigissWeb(string nomeFuncao, int RPS, string serie, string CNPJCPFPrestador, string pw, ref string msgResultado, int tipoAmbiente, out int cStat, string pathXML, int cdMunicipio)
        {
            cStat = 0;

            //Valida se RPS é valido
            if (!(RPS > 0))
            {
                msgResultado = nomeFuncao + " o número do RPS não foi informado ou não é válido.";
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
            //Valida caminho onde o arquivo XML será salvo
            else if (string.IsNullOrEmpty(pathXML) || !pathXML.ToUpper().EndsWith(".XML"))
            {
                msgResultado = nomeFuncao + " local onde o arquivo XML será salvo não foi informado ou não é válido.";
                cStat = 91;
                return true;
            }
            else if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathXML)))
            {
                msgResultado = nomeFuncao + " o diretório '" + System.IO.Path.GetDirectoryName(pathXML) + "' informado não foi localizado.";
                cStat = 90;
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
