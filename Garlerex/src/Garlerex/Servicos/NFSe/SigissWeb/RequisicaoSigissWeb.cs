/*
 * Sends one HTTP request to SigissWeb and records its status code and body text. Each call builds
 * a fresh HttpClient, with an authenticated proxy when one is given. A thrown exception is not
 * passed on: it becomes cStat 93 with "Erro: " and the exception message.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Garlerex.Servicos.NFSe.SigissWeb
{
    internal class RequisicaoSigissWeb : ResultadoRequisicaoSigissWeb
    {
        internal enum verbo
        {
            Post,
            Get,
            Put
        }


        internal async Task<ResultadoRequisicaoSigissWeb> RequisitarWebServerAsync(string urlServer, string conteudo, verbo verbo, string token, string proxy, string usuarioProxy, string senhaProxy)
        {
            ResultadoRequisicaoSigissWeb resultado = new ResultadoRequisicaoSigissWeb();
            try
            {
                // This setting is process-wide, so it also applies to other connections in the
                // process that rely on ServicePointManager.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12;

                var handler = new HttpClientHandler();
                if(!string.IsNullOrWhiteSpace(proxy))
                {
                    handler.Proxy = new WebProxy(proxy)
                    {
                        Credentials = new NetworkCredential(usuarioProxy, senhaProxy)
                    };
                    handler.UseProxy = true;
                }

                using (HttpClient client = new HttpClient(handler))
                {
                    HttpRequestMessage request = new HttpRequestMessage();
                    // The enum name is upper-cased: Post becomes "POST", Get becomes "GET", Put
                    // becomes "PUT".
                    request.Method = new HttpMethod(verbo.ToString().ToUpper());
                    request.RequestUri = new Uri(urlServer);
                    if (verbo == verbo.Post || verbo == verbo.Put)
                    {
                        // Only POST and PUT get a body. For GET, conteudo is ignored.
                        request.Content = new StringContent( conteudo, Encoding.UTF8, "application/json");
                    }

                    if (!string.IsNullOrWhiteSpace(token))
                    {
                        // The token is added exactly as given, without a "Bearer" prefix being
                        // inserted.
                        request.Headers.Add("Authorization", token);
                    }
                    
                    HttpResponseMessage response = await client.SendAsync(request);
                    // Every HTTP status, 4xx and 5xx included, comes back as a number with its
                    // body, not as an exception.
                    resultado.cStat = (int)response.StatusCode;
                    resultado.mensagem = await response.Content.ReadAsStringAsync();

                    return resultado;
                }
            }
            catch (HttpRequestException ex)
            {
                // 93 is also the code EnviaRPSSigissWeb's validator uses for a missing file path,
                // so the code alone does not tell the two apart.
                resultado.cStat = 93;
                resultado.mensagem = "Erro: " + ex.Message;
                return resultado;
            }
            catch (Exception ex)
            {
                resultado.cStat = 93;
                resultado.mensagem = "Erro: " + ex.Message;
                return resultado;
            }
        }
    }    
}
