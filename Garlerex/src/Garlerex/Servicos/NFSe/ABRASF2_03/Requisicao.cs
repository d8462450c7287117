/*
 * Sends web-service requests on the calling thread by blocking on HttpClient tasks, for both SOAP
 * and JSON REST calls. SendRequest posts a ready-made SOAP envelope, turns the HTTP status into a
 * cStat and message pair, and returns the response text whether or not the call succeeded.
 * SendRequestRestSinc sends a verb taken from the nested verbo enum, reports the numeric HTTP
 * status through cStat, and converts the body to raw bytes or a deserialised result object. Both
 * accept a client certificate and an optional authenticated proxy, and each call builds its own
 * handler and client.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Web.Services.Description;
using static Garlerex.Servicos.NFSe.ABRASF2_03.Requisicao;

namespace Garlerex.Servicos.NFSe.ABRASF2_03
{
    class Requisicao
    {
        /// <summary>
        /// The outputs are preset to -9999 and a generic error, and every normal return overwrites
        /// them: 1001 for a 2xx status, or -6 with the reason phrase. A failure inside PostAsync is
        /// not caught here; .Result raises it to the caller as an AggregateException.
        /// </summary>
        internal string SendRequest(string url, string soapAction, X509Certificate2 certificado, string soapEnvelopeXml, out string msgResultado, out int cStat, string proxy, string usuario, string senha)
        {
            msgResultado = "Erro inesperado.";
            cStat = -9999;
            string result = "";

            // The certificate is attached only when one is given, so null sends the request
            // without client authentication. The proxy is used only for a non-blank address, with
            // usuario and senha as its credentials.
            WebRequestHandler requestHandler = new WebRequestHandler();
            if (certificado != null)
                requestHandler.ClientCertificates.Add(certificado);
            if (!string.IsNullOrWhiteSpace(proxy))
            {
                requestHandler.Proxy = new WebProxy(proxy) { Credentials = new NetworkCredential(usuario, senha) };
                requestHandler.UseProxy = true;
            }
            var httpClient = new HttpClient(requestHandler);
            // With Expect: 100-continue switched off, the envelope goes out together with the
            // headers instead of waiting for an interim reply from the server.
            httpClient.DefaultRequestHeaders.ExpectContinue = false;
            httpClient.DefaultRequestHeaders.Add("Accept", "*/*");
            httpClient.DefaultRequestHeaders.Add("SOAPAction", soapAction);
            httpClient.DefaultRequestHeaders.TransferEncodingChunked = null;

            var content = new StringContent(soapEnvelopeXml, Encoding.UTF8, "text/xml");
            var response = httpClient.PostAsync(new Uri(url), content).Result;
            Stream responseStream = null;
            if (response != null)
            {
                var task = response.Content.ReadAsStreamAsync()
                    .ContinueWith(t => { responseStream = t.Result; });
                task.Wait();

                string ContentEncoding = string.Join(",", response.Content.Headers.ContentEncoding);
                // Decompression depends on Content-Encoding: gzip is checked first, then deflate,
                // and any other or missing encoding is read as it is. StreamReader reads UTF-8
                // unless a byte-order mark says otherwise.
                if (response.Content.Headers.ContentEncoding.Contains("gzip"))
                    responseStream = new GZipStream(responseStream, CompressionMode.Decompress);
                else if (response.Content.Headers.ContentEncoding.Contains("deflate"))
                    responseStream = new DeflateStream(responseStream, CompressionMode.Decompress);

                using (StreamReader sr = new StreamReader(responseStream))
                {
                    result = sr.ReadToEnd();
                }
            }
            // Only the HTTP status decides the code, so a SOAP fault returned with status 200
            // still yields 1001; callers must inspect the returned text.
            if (response.IsSuccessStatusCode)
            {
                cStat = 1001;
                msgResultado = "Requisição processada pelo webservice.";
            }
            else
            {
                cStat = -6;
                msgResultado = (string.Format("Erro de comunicação com o webservice. ({0})", response.ReasonPhrase));
            }

            return result;
        }

        /// <summary>
        /// Only byte[] and ResultadoRequisicao are accepted as T. Every exception leaves the method
        /// wrapped with the RequisicaoProcessadaPeloWS code as a prefix, so callers see cStat and
        /// mensagem only on success.
        /// </summary>
        internal T SendRequestRestSinc<T>(string endPoint, string xml, verbo verbo, string proxy, string usuarioProxy, string senhaProxy, X509Certificate2 cert, out int cStat, out string mensagem)
        {
            try
            {
                cStat = 0;
                mensagem = string.Empty;
                // SecurityProtocol is process-wide, so this TLS 1.2/1.3 setting applies to every
                // later connection until some other code sets it again.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

                var handler = new HttpClientHandler();
                handler.ClientCertificates.Add(cert);
                if (!string.IsNullOrWhiteSpace(proxy))
                {
                    handler.Proxy = new WebProxy(proxy) { Credentials = new NetworkCredential(usuarioProxy, senhaProxy) };
                    handler.UseProxy = true;
                }
                using (HttpClient client = new HttpClient(handler))
                {
                    // The method name is the enum member in upper case, e.g. verbo.Put gives
                    // "PUT". Only Post and Put carry a body, and it is sent as application/json.
                    HttpRequestMessage request = new HttpRequestMessage
                    {
                        Method = new HttpMethod(verbo.ToString().ToUpper()),
                        RequestUri = new Uri(endPoint),
                    };
                    if (verbo == verbo.Post || verbo == verbo.Put)
                    {
                        request.Content = new StringContent(xml, Encoding.UTF8, "application/json");
                    }
                    HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult();
                    // A 404, for example, gives cStat 404 and mensagem "NotFound". Both are set
                    // before the body is examined, and a non-success status does not stop the body
                    // from being converted.
                    cStat = (int)response.StatusCode;
                    mensagem = response.StatusCode.ToString();
                    if (typeof(T) == typeof(byte[]))
                    {
                        return (T)(object)response.Content.ReadAsByteArrayAsync().Result;
                    }
                    else if (typeof(T) == typeof(NFSe_DLL.Servicos.NFSe.ResultadoRequisicao))
                    {

                        var contentString = response.Content.ReadAsStringAsync().Result;
                        var contentType = response.Content.Headers.ContentType?.MediaType;
                        // A body typed text/html, or one starting with '<' after leading
                        // whitespace, is not JSON. It is thrown with its full text, and the catch
                        // below wraps it again, so the code prefix appears twice.
                        if ((contentType != null && contentType.Contains("text/html")) ||
                                contentString.TrimStart().StartsWith("<"))
                        {
                            throw new HttpRequestException($"{Util.ErrosMessagens.CodigoRetWebService.RequisicaoProcessadaPeloWS.ToString()} - {contentString.ToString()}");
                        }
                        return JsonConvert.DeserializeObject<T>(contentString);
                    }
                    else
                    {
                        throw new InvalidOperationException("Tipo de retorno não suportado.");
                    }
                }
            }
            catch (HttpRequestException e)
            {
                // HttpRequestException keeps its type, but its message becomes the prefix plus the
                // inner ToString, stack trace included. Every other exception, the
                // unsupported-type one too, becomes a plain Exception holding only the inner
                // message.
                throw new HttpRequestException($"{Util.ErrosMessagens.CodigoRetWebService.RequisicaoProcessadaPeloWS.ToString()} - {e.ToString()}");
            }
            catch (Exception e)
            {
                throw new Exception($"{Util.ErrosMessagens.CodigoRetWebService.RequisicaoProcessadaPeloWS.ToString()} - {e.Message}");
            }
        }


        /// <summary>
        /// Member names are sent as HTTP methods after ToUpper, so any new member must be named
        /// after a real verb.
        /// </summary>
        internal enum verbo
        {
            Post,
            Get,
            Put,
        }
    }
}
