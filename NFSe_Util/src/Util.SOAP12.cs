/*
 * Sends a SOAP 1.2 request over TLS 1.2 with a client certificate and returns the response text,
 * with the outcome given as a numeric code and message. The input is first parsed and
 * re-serialized as UTF-8; if it is not XML, 5018 is returned before any network use. The
 * ServicePointManager settings are process-wide, and the certificate callback is attached only for
 * the length of the call. The response is read up to a size cap, decoded, and checked as XML.
 * Other exceptions get their code and message from trataConectividade.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        /// <summary>
        /// Igual a chamaWSHTTPS2 (certificado cliente, proxy, tempo de espera, mesmos códigos de retorno), mas
        /// envia SOAP 1.2: Content-Type application/soap+xml com a action, sem o cabeçalho SOAPAction.
        /// </summary>
        internal static string chamaWSSOAP12(string timeOut, string mensagemSOAP, string url, string SoapAction, X509Certificate2 certificado, string proxy, string usuario, string senha, out int cResultado, out string msgErro)
        {
            string retorno = "";
            byte[] msgBytes;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = false;
                // Parsing with PreserveWhitespace off makes OuterXml drop insignificant
                // whitespace, so the bytes sent can be shorter than the input text.
                doc.LoadXml(mensagemSOAP);
                msgBytes = Encoding.UTF8.GetBytes(doc.OuterXml);
            }
            catch (Exception exception)
            {
                cResultado = 5018;
                msgErro = "5018 - Erro: a mensagem SOAP de entrada não é um XML válido: [" + exception.Message + "]";
                return "";
            }

            cResultado = 5105;
            msgErro = "5105 - Erro: O WS não devolveu nenhum resultado";
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.CheckCertificateRevocationList = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // The handler is added with += and removed in the finally block, so repeated calls do
            // not pile up handlers.
            ServicePointManager.ServerCertificateValidationCallback += ValidateRemoteCertificate;
            try
            {
                HttpWebRequest conn = (HttpWebRequest)WebRequest.Create(url);
                // Whitespace and surrounding quotes are stripped so the action is quoted exactly
                // once; a null SoapAction yields action="".
                conn.ContentType = "application/soap+xml; charset=utf-8; action=\"" + (SoapAction ?? "").Trim().Trim('"') + "\"";
                conn.Accept = "application/soap+xml, text/xml";
                conn.Method = "POST";
                conn.ClientCertificates.Add(certificado);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    conn.Proxy = wp;
                }
                // The value is in milliseconds; a non-numeric timeOut throws FormatException,
                // which the generic catch passes to trataConectividade.
                conn.Timeout = int.Parse(timeOut);
                // ContentLength must match the bytes written to the request stream, or the request
                // fails.
                conn.ContentLength = msgBytes.Length;
                using (Stream reqStream = conn.GetRequestStream())
                    reqStream.Write(msgBytes, 0, msgBytes.Length);

                HttpWebResponse resp;
                try
                {
                    resp = (HttpWebResponse)conn.GetResponse();
                }
                catch (WebException e)
                {
                    // Falhas SOAP chegam como HTTP 500 com o envelope no corpo.
                    resp = (HttpWebResponse)e.Response;
                    // Without a response (DNS failure, refused connection), the original exception
                    // reaches the outer catch blocks.
                    if (resp == null)
                        throw;
                }

                MemoryStream respBytes = new MemoryStream();
                using (Stream respStream = resp.GetResponseStream())
                {
                    byte[] buffer = new byte[8192];
                    int lidos;
                    // The size check runs before each write: after 1250 full reads of 8192 bytes
                    // the stream holds exactly 10240000 bytes and reading stops. Short reads can
                    // push it a little past the limit.
                    while ((lidos = respStream.Read(buffer, 0, buffer.Length)) > 0 && respBytes.Length < 10240000)
                        respBytes.Write(buffer, 0, lidos);
                }
                resp.Close();

                // With an oversized response, retorno stays "" and only code 5017 is reported.
                if (respBytes.Length >= 10240000)
                {
                    cResultado = 5017;
                    msgErro = "5017 - Erro: Falha ao tratar o XML de retorno do WS [tamanho do retorno maior que 10MB]";
                }
                else
                {
                    cResultado = 5000;
                    msgErro = "5000 - Web Service consumido com sucesso, analise a mensagem de resposta do Web Service.";
                    // Como em chamaWSHTTPS2: fica o texto mais curto entre a página de código do sistema e o UTF-8.
                    string s2 = Encoding.Default.GetString(respBytes.ToArray());
                    string s = Encoding.UTF8.GetString(respBytes.ToArray());
                    // The bytes C3 A7 decode to one character in UTF-8 but two in a single-byte
                    // code page, so UTF-8 text wins. Pure ASCII gives equal lengths and keeps the
                    // system code page.
                    retorno = (s2.Length <= s.Length) ? s2 : s;
                    try
                    {
                        // This only checks the text: retorno is still returned when parsing fails,
                        // with cResultado 5107.
                        new XmlDocument().LoadXml(retorno);
                    }
                    catch (Exception exception)
                    {
                        cResultado = 5107;
                        msgErro = "5017 - Erro: Falha ao tratar o XML de retorno do WS: MENSAGEM DE ERRO=[" + exception.Message + "], RETORNO WS=[" + retorno + "]";
                    }
                }
            }
            catch (TimeoutException exception)
            {
                cResultado = 5015;
                msgErro = "5015 - Erro: Falha na Comunicação com o WS, tempo limite de time-out alcançado (300.000ms): " + exception.Message;
            }
            catch (CryptographicException exception)
            {
                cResultado = 5016;
                msgErro = "5016 - Erro: Falha na conexão: Falha da Biblioteca Criptografica:[" + exception.Message + "]";
            }
            catch (Exception exception)
            {
                msgErro = trataConectividade(exception.Message, out cResultado);
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback -= ValidateRemoteCertificate;
            }
            return retorno;
        }

        /// <summary>
        /// Aceita o certificado do servidor só quando o TLS não relatou erro de cadeia, nome ou disponibilidade.
        /// </summary>
        private static bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors)
        {
            // A broken chain, a name mismatch, or a missing server certificate all reject the
            // connection.
            return policyErrors == SslPolicyErrors.None;
        }
    }
}
