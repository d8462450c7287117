/*
 * Gets a bearer token by POSTing the provider's document and password as JSON to the SigissWeb
 * login endpoint. The other SigissWeb operations inherit this method and call it before their own
 * request. In production (environment 1) the municipality code selects the host. Any code outside
 * the nine listed ends the call with an empty token before a request is made.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Garlerex.Servicos.NFSe.SigissWeb
{
    internal class LoginSigissWeb : RequisicaoSigissWeb
    {
        internal String PegarTokenBearer(int ambiente, string usuario, string pw, int cdMunicipio, out string retMensagem, out int cStat, string proxy, string usuarioProxy, string senhaProxy)
        {
            cStat = 0;
            retMensagem = string.Empty;
            string url = string.Empty;

            if( ambiente == 1)
            {
                #region Municípios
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
                #endregion Municípios

                if (url == "")
                {
                    retMensagem = string.Format("O município {0} não é suportado por esta função.", cdMunicipio);
                    // No request was made, so cStat stays 0 and only retMensagem explains the
                    // refusal.
                    return "";
                }

                url = string.Format(Garlerex.Properties.Settings.Default.Garlerex_WSSigissWebProd_rest, url) + "login";
                
            }
            else if (ambiente == 2)
            {
                // For any environment other than 1 or 2, url stays empty. Building the Uri then
                // throws inside RequisitarWebServerAsync, which reports cStat 93.
                url = Garlerex.Properties.Settings.Default.Garlerex_WSSigissWeb_rest + "login";
            }

            var content = new { login = usuario, senha = pw };
        
            // Serialises to {"login":"...","senha":"..."} using the anonymous type's property
            // names.
            string conteudo = JsonConvert.SerializeObject(content);
            Task<ResultadoRequisicaoSigissWeb> retorno = RequisitarWebServerAsync(url, conteudo, RequisicaoSigissWeb.verbo.Post, "", proxy, usuarioProxy, senhaProxy);
            retMensagem = retorno.Result.mensagem;
            cStat = retorno.Result.cStat;

            if (cStat == 200) 
            { 
                retMensagem = "Token obtido com sucesso.";
                // The whole response body is the token. Callers pass it unchanged as the
                // Authorization header value, with no scheme prefix added.
                return retorno.Result.mensagem; 
            }
            else 
            {
                retMensagem = retorno.Result.mensagem;
                return ""; 
            }
        }


    }
}
