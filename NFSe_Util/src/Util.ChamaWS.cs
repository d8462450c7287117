/*
 * Sends SOAP messages to web services by HTTP POST and returns the reply text, and also provides
 * string helpers that cut one element out of a reply. Each chamaWS method first parses the input
 * envelope, then sends its re-serialized form and reads at most 10,240,000 bytes of the reply. It
 * decodes that reply, reports the outcome through the out parameters cResultado and msgErro, and
 * returns the reply text or an empty string. These methods change static ServicePointManager
 * settings shared by the whole process, and each adds a certificate validation callback before
 * sending and removes it just before returning. The extraiResposta helpers work on plain text
 * rather than parsed XML, and they return their input unchanged when the element is missing or an
 * exception occurs.
 */
namespace NFSe_Util;

using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

public partial class Util : NFSeLibrary_Interface
{
    /// <summary>
    /// Returns the first element named argumento as markup, from its opening tag through its
    /// closing tag, or the whole input when either tag is missing. Example: entrada
    /// "x&lt;a&gt;1&lt;/a&gt;y" with argumento "a" gives index 1, trecho "&lt;a&gt;1&lt;/a&gt;y"
    /// and fim 4, so the cut length is 4 + 1 + 3 = 8 and the result is "&lt;a&gt;1&lt;/a&gt;".
    /// </summary>
    internal static string extraiResposta(string entrada, string argumento)
    {
        try
        {
            string resposta = entrada;
            // The opening tag is matched without its closing bracket, so tags carrying attributes
            // are found, and so is a longer tag name that begins with the same text.
            int index = entrada.IndexOf("<" + argumento.Trim());
            if (index >= 0)
            {
                string trecho = entrada.Substring(index).Trim();
                int fim = trecho.IndexOf("</" + argumento.Trim() + ">");
                if (fim >= 0)
                {
                    // The 3 is the length of "</" plus ">", so the cut ends just after the closing
                    // tag; fim is counted from the opening tag because trecho starts there.
                    resposta = trecho.Substring(0, fim + (argumento.Trim().Length + 3));
                }
            }
            return resposta;
        }
        catch
        {
            // Any exception, such as one from a null argumento, yields the input unchanged; a null
            // entrada therefore comes back as null.
            return entrada;
        }
    }

    /// <summary>
    /// Returns the unescaped text between &lt;argumento&gt; and &lt;/argumento&gt;. Unlike
    /// extraiResposta, the opening tag must appear exactly, with no attributes, or the input comes
    /// back unchanged. Example: "&lt;r&gt;&amp;lt;b&amp;gt;&lt;/r&gt;" with argumento "r" gives
    /// "&lt;b&gt;".
    /// </summary>
    internal static string extraiRespostaTXT(string entrada, string argumento)
    {
        string resposta;

        try
        {
            resposta = entrada;
            int index = entrada.IndexOf("<" + argumento.Trim() + ">");
            if (index >= 0)
            {
                string conteudo = entrada.Substring(index).Trim();
                string tagFim = "</" + argumento.Trim() + ">";
                // fim is measured from the opening tag, so the cut below still starts with
                // <argumento>, and the first Replace is what strips it from the result.
                int fim = conteudo.IndexOf(tagFim);
                if (fim >= 0)
                {
                    // Removing the opening tag string also drops any nested copies of it inside
                    // the content. &amp; is handled after &gt; and &lt;, so "&amp;lt;" becomes
                    // "&lt;" rather than "<".
                    resposta = conteudo.Substring(0, fim).Replace("<" + argumento.Trim() + ">", "").Replace("&gt;", ">").Replace("&lt;", "<").Replace("&amp;", "&").Replace("&quot;", "\"");
                }
            }
            return resposta;
        }
        catch
        {
            // Failures, such as a null argumento, return the input unchanged.
            return entrada;
        }
    }

    /// <summary>
    /// Works like extraiRespostaTXT, but first drops the namespace prefixes ns1: through ns6: and
    /// accepts an opening tag with attributes. Example: "&lt;ns2:ret a='1'&gt;x&lt;/ns2:ret&gt;"
    /// with argumento "ret" becomes "&lt;ret a='1'&gt;x&lt;/ret&gt;". The content after the first
    /// "&gt;" is "x&lt;/ret&gt;", fim is 1, and the result is "x".
    /// </summary>
    internal static string extraiRespostaTXT2(string entrada, string argumento)
    {
        try
        {
            string resposta = entrada;
            // The prefixes are removed everywhere in the text, content included. Only these six
            // forms are removed, so a tag with any other prefix is not found by the search below.
            string semPrefixo = entrada.Replace("ns1:", "").Replace("ns2:", "").Replace("ns3:", "").Replace("ns4:", "").Replace("ns5:", "").Replace("ns6:", "");
            int index = semPrefixo.IndexOf("<" + argumento.Trim());
            if (index >= 0)
            {
                // entrada is reassigned here, so from this point the catch block would return the
                // shortened, prefix-free text rather than the caller's input.
                entrada = semPrefixo.Substring(index);
                // Everything up to the first ">" after the match is skipped, which drops the
                // opening tag together with its attributes. The Replace below then only removes
                // exact nested copies of the bare tag.
                string conteudo = entrada.Substring(entrada.IndexOf(">") + 1).Trim();
                string tagFim = "</" + argumento.Trim() + ">";
                int fim = conteudo.IndexOf(tagFim);
                if (fim >= 0)
                {
                    resposta = conteudo.Substring(0, fim).Replace("<" + argumento.Trim() + ">", "").Replace("&gt;", ">").Replace("&lt;", "<").Replace("&amp;", "&").Replace("&quot;", "\"");
                }
            }
            // When the tag or its closing tag is missing, resposta still holds the original input,
            // not the prefix-stripped text.
            return resposta;
        }
        catch
        {
            return entrada;
        }
    }

    /// <summary>
    /// Posts the SOAP envelope to url and returns either the reply body or the unescaped content of
    /// its first "return" element. timeOut is in milliseconds, as HttpWebRequest.Timeout expects.
    /// Codes: 5000 reply read, 5017 reply too large, 5107 reply not XML, 5105 no reply, 5015
    /// timeout, 5016 cryptography failure, 5018 input not XML or setup failure, and otherwise
    /// whatever trataConectividade sets.
    /// </summary>
    internal static string chamaWSHTTP(string timeOut, string mensagemSOAP, string url, string SoapAction, string proxy, string usuario, string senha, out int cResultado, out string msgErro)
    {
        string resposta = "";

        try
        {
            XmlDocument documentoSOAP = new XmlDocument
            {
                PreserveWhitespace = false
            };
            // Parsing rejects malformed input before any connection is made. What is sent later is
            // the re-serialized OuterXml, not the original string.
            documentoSOAP.LoadXml(mensagemSOAP);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Headers.Add("SOAPAction", SoapAction);
            request.ContentType = "text/xml;charset=UTF-8";
            request.Accept = "text/xml";
            request.Method = "POST";
            // A proxy is used only when one is given. The true argument bypasses it for local
            // addresses, and credentials are attached only when usuario is non-empty.
            if (!string.IsNullOrEmpty(proxy))
            {
                WebProxy proxy2 = new WebProxy(proxy, true);
                if (!string.IsNullOrEmpty(usuario))
                {
                    proxy2.Credentials = new NetworkCredential(usuario, senha);
                }
                request.Proxy = proxy2;
            }
            // A non-numeric timeOut throws here and is caught by the outer handler, so it is
            // reported as 5018.
            request.Timeout = int.Parse(timeOut);
            // These ServicePointManager settings are static and stay in effect for every later
            // request in the process. Only TLS 1.2 is offered, the body goes out without waiting
            // for a 100-Continue reply, and revocation lists are not checked.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.CheckCertificateRevocationList = false;
            // Adding to the existing callback builds a multicast delegate. Its result is the value
            // returned by the last handler in the list, so ValidateRemoteCertificate2 decides
            // while it is the last one attached.
            ServicePointManager.ServerCertificateValidationCallback = (ServicePointManager.ServerCertificateValidationCallback + new RemoteCertificateValidationCallback(ValidateRemoteCertificate2));
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(documentoSOAP.OuterXml);
                request.ContentLength = (long)bytes.Length;
                // Opening the request stream makes the connection and, for HTTPS, the TLS
                // handshake, so connection and certificate failures surface here and go to the
                // catch blocks below.
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();
                HttpWebResponse response = null;
                Stream responseStream = null;
                new XmlDocument();
                // This preset outcome stands when no later branch overrides it. Every path below
                // either replaces or keeps these values, so both out parameters are always set.
                cResultado = 5105;
                msgErro = "5105 - Erro: O WS não devolveu nenhum resultado";
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException exception)
                {
                    // An HTTP error status raises a WebException whose Response still carries the
                    // server's body, so an error reply such as a SOAP fault is read and reported
                    // as 5000. When the exception has no response, response stays null and the
                    // result is 5105.
                    response = (HttpWebResponse)exception.Response;
                }
                if (response != null)
                {
                    responseStream = response.GetResponseStream();
                    int bytesLidos = 0;
                    byte[] buffer = null;
                    ArrayList list = new ArrayList();
                    // Reads one byte at a time until the end of the stream or until 10,240,000
                    // bytes (0x9c4000) have been read, whichever comes first.
                    for (int i = responseStream.ReadByte(); (i != -1) && (bytesLidos < 0x9c4000); i = responseStream.ReadByte())
                    {
                        list.Add((byte)i);
                        bytesLidos++;
                    }
                    responseStream.Close();
                    buffer = (byte[])list.ToArray(typeof(byte));
                    // Reaching the cap counts as oversize even when the body was exactly
                    // 10,240,000 bytes long. resposta stays "" in this case.
                    if (bytesLidos >= 0x9c4000)
                    {
                        cResultado = 5017;
                        msgErro = "5017 - Erro: Falha ao tratar o XML de retorno do WS [tamanho do retorno maior que 10MB]";
                    }
                    else
                    {
                        // 0x1388 is 5000. It stays only if the reply parses as XML.
                        cResultado = 0x1388;
                        msgErro = string.Format("5000 - Web Service consumido com sucesso, analise a mensagem de resposta do Web Service.");
                        string respostaDef = Encoding.Default.GetString(buffer, 0, bytesLidos);
                        string respostaUTF8 = Encoding.UTF8.GetString(buffer, 0, bytesLidos);
                        // Both decodings come from the same bytes, and the shorter text is kept. A
                        // single-byte system code page always gives one character per byte, and
                        // UTF-8 never gives more. So the code page wins ties, and UTF-8 wins when
                        // multi-byte sequences are present. Example: "ção" is 5 bytes in UTF-8,
                        // which decode to 3 characters as UTF-8 and 5 as ANSI.
                        if (respostaDef.Length <= respostaUTF8.Length)
                        {
                            resposta = respostaDef;
                        }
                        else
                        {
                            resposta = respostaUTF8;
                        }
                        XmlDocument documentoResposta = new XmlDocument();
                        try
                        {
                            documentoResposta.LoadXml(resposta);
                            // GetElementsByTagName matches the qualified name, so only an element
                            // written exactly as "return", with no prefix, is unwrapped.
                            if (documentoResposta.GetElementsByTagName("return").Count > 0)
                            {
                                // InnerXml keeps the escaped payload escaped, so the entities are
                                // turned back into markup here. &amp; is replaced last, so
                                // "&amp;lt;" becomes "&lt;" rather than "<".
                                resposta = ((XmlElement)documentoResposta.GetElementsByTagName("return")[0]).InnerXml.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").Replace("&quot;", "\"");
                            }
                            else
                            {
                                // The parser drops whitespace-only text between elements by
                                // default, so the returned text can be more compact than the bytes
                                // received.
                                resposta = documentoResposta.OuterXml;
                            }
                        }
                        catch (Exception excecaoXml)
                        {
                            // This overrides the 5000 set above. resposta still holds the decoded text,
                            // so the caller gets the raw reply together with code 5107.
                            cResultado = 5107;
                            msgErro = "5017 - Erro: Falha ao tratar o XML de retorno do WS: MENSAGEM DE ERRO=[" + excecaoXml.Message + "], RETORNO WS=[" + resposta + "]";
                        }
                    }
                }
                else
                {
                    cResultado = 5105;
                    msgErro = "5105 - Erro: O WS não devolveu nenhum resultado";
                }
            }
            catch (TimeoutException exception3)
            {
                // Only a TimeoutException lands here. A WebException from GetResponse is absorbed
                // above, and one from GetRequestStream goes to the general handler.
                cResultado = 5015;
                msgErro = "5015 - Erro: Falha na Comunicação com o WS, tempo limite de time-out alcançado (300.000ms): " + exception3.Message;
            }
            catch (System.Security.Cryptography.CryptographicException exception4)
            {
                cResultado = 5016;
                msgErro = "5016 - Erro: Falha na conexão: Falha da Biblioteca Criptografica:[" + exception4.Message + "]";
            }
            catch (Exception exception5)
            {
                // Other failures, such as a WebException while opening the request stream, are
                // mapped to a code and message by trataConectividade, which also sets cResultado.
                msgErro = trataConectividade(exception5.Message, out cResultado);
            }
        }
        catch (Exception exception)
        {
            // Reached when mensagemSOAP is not XML, and also for any exception thrown before the
            // inner try, such as a malformed url or a non-numeric timeOut.
            cResultado = 5018;
            msgErro = "5018 - Erro: a mensagem SOAP de entrada não é um XML válido: [" + exception.Message + "]";
        }
        // Removing an equal delegate undoes the addition above. This runs on every path, and if
        // the callback was never added the removal leaves the list unchanged.
        ServicePointManager.ServerCertificateValidationCallback = (ServicePointManager.ServerCertificateValidationCallback - new RemoteCertificateValidationCallback(ValidateRemoteCertificate2));
        return resposta;
    }

    /// <summary>
    /// Uses the same request, reading and decoding steps as chamaWSHTTP, including unwrapping of a
    /// "return" element. The difference is that the static ServicePointManager settings and the
    /// validation callback are applied before the request object is created.
    /// </summary>
    internal static string chamaWSHTTPSSL(string timeOut, string mensagemSOAP, string url, string SoapAction, string proxy, string usuario, string senha, out int cResultado, out string msgErro)
    {
        string resposta = "";

        try
        {
            XmlDocument documentoSOAP = new XmlDocument
            {
                PreserveWhitespace = false
            };
            documentoSOAP.LoadXml(mensagemSOAP);
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.CheckCertificateRevocationList = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = (ServicePointManager.ServerCertificateValidationCallback + new RemoteCertificateValidationCallback(ValidateRemoteCertificate2));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Headers.Add("SOAPAction", SoapAction);
            request.ContentType = "text/xml;charset=UTF-8";
            request.Accept = "text/xml";
            request.Method = "POST";
            if (!string.IsNullOrEmpty(proxy))
            {
                WebProxy proxy2 = new WebProxy(proxy, true);
                if (!string.IsNullOrEmpty(usuario))
                {
                    proxy2.Credentials = new NetworkCredential(usuario, senha);
                }
                request.Proxy = proxy2;
            }
            // A non-numeric timeOut still ends as 5018. Here the callback is already attached at
            // that point, and the removal at the end still detaches it.
            request.Timeout = int.Parse(timeOut);
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(documentoSOAP.OuterXml);
                request.ContentLength = (long)bytes.Length;
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();
                HttpWebResponse response = null;
                Stream responseStream = null;
                new XmlDocument();
                cResultado = 5105;
                msgErro = "5105 - Erro: O WS não devolveu nenhum resultado";
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException exception)
                {
                    // Error-status replies are read through the exception's Response, so a fault
                    // body still reaches the caller.
                    response = (HttpWebResponse)exception.Response;
                }
                if (response != null)
                {
                    responseStream = response.GetResponseStream();
                    int bytesLidos = 0;
                    byte[] buffer = null;
                    ArrayList list = new ArrayList();
                    for (int i = responseStream.ReadByte(); (i != -1) && (bytesLidos < 0x9c4000); i = responseStream.ReadByte())
                    {
                        list.Add((byte)i);
                        bytesLidos++;
                    }
                    responseStream.Close();
                    buffer = (byte[])list.ToArray(typeof(byte));
                    // A reply that reaches 10,240,000 bytes leaves the return value empty and
                    // reports 5017.
                    if (bytesLidos >= 0x9c4000)
                    {
                        cResultado = 5017;
                        msgErro = "5017 - Erro: Falha ao tratar o XML de retorno do WS [tamanho do retorno maior que 10MB]";
                    }
                    else
                    {
                        // 0x1388 is 5000. It stays only if the reply parses as XML.
                        cResultado = 0x1388;
                        msgErro = string.Format("5000 - Web Service consumido com sucesso, analise a mensagem de resposta do Web Service.");
                        string respostaDef = Encoding.Default.GetString(buffer, 0, bytesLidos);
                        string respostaUTF8 = Encoding.UTF8.GetString(buffer, 0, bytesLidos);
                        if (respostaDef.Length <= respostaUTF8.Length)
                        {
                            resposta = respostaDef;
                        }
                        else
                        {
                            resposta = respostaUTF8;
                        }
                        XmlDocument documentoResposta = new XmlDocument();
                        try
                        {
                            documentoResposta.LoadXml(resposta);
                            // Only an unprefixed element named "return" is unwrapped, and its
                            // entities are turned back into markup in the same order as in
                            // chamaWSHTTP.
                            if (documentoResposta.GetElementsByTagName("return").Count > 0)
                            {
                                resposta = ((XmlElement)documentoResposta.GetElementsByTagName("return")[0]).InnerXml.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").Replace("&quot;", "\"");
                            }
                            else
                            {
                                resposta = documentoResposta.OuterXml;
                            }
                        }
                        catch (Exception excecaoXml)
                        {
                            // The decoded reply is still returned along with code 5107.
                            cResultado = 5107;
                            msgErro = "5017 - Erro: Falha ao tratar o XML de retorno do WS: MENSAGEM DE ERRO=[" + excecaoXml.Message + "], RETORNO WS=[" + resposta + "]";
                        }
                    }
                }
                else
                {
                    cResultado = 5105;
                    msgErro = "5105 - Erro: O WS não devolveu nenhum resultado";
                }
            }
            catch (TimeoutException exception3)
            {
                cResultado = 5015;
                msgErro = "5015 - Erro: Falha na Comunicação com o WS, tempo limite de time-out alcançado (300.000ms): " + exception3.Message;
            }
            catch (System.Security.Cryptography.CryptographicException exception4)
            {
                cResultado = 5016;
                msgErro = "5016 - Erro: Falha na conexão: Falha da Biblioteca Criptografica:[" + exception4.Message + "]";
            }
            catch (Exception exception5)
            {
                msgErro = trataConectividade(exception5.Message, out cResultado);
            }
        }
        catch (Exception exception)
        {
            cResultado = 5018;
            msgErro = "5018 - Erro: a mensagem SOAP de entrada não é um XML válido: [" + exception.Message + "]";
        }
        // Detaches the callback on every path, including after a 5018 failure.
        ServicePointManager.ServerCertificateValidationCallback = (ServicePointManager.ServerCertificateValidationCallback - new RemoteCertificateValidationCallback(ValidateRemoteCertificate2));
        return resposta;
    }

    /// <summary>
    /// Accepts the server certificate only when the SSL policy check reported no errors: no name
    /// mismatch, no missing certificate and no chain error. The sender, certificate and chain
    /// arguments are not consulted.
    /// </summary>
    private static bool ValidateRemoteCertificate2(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors)
    {
        return policyErrors == System.Net.Security.SslPolicyErrors.None;
    }

    /// <summary>
    /// Uses the same request and reading steps as chamaWSHTTP, but the reply is not unwrapped. The
    /// decoded text is returned whole, and parsing only decides between 5000 and 5107. It attaches
    /// ValidateRemoteCertificate3 instead of ValidateRemoteCertificate2.
    /// </summary>
    internal static string chamaWSHTTP2(string timeOut, string mensagemSOAP, string url, string SoapAction, string proxy, string usuario, string senha, out int cResultado, out string msgErro)
    {
        string resposta = "";

        try
        {
            XmlDocument documentoSOAP = new XmlDocument
            {
                PreserveWhitespace = false
            };
            documentoSOAP.LoadXml(mensagemSOAP);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Headers.Add("SOAPAction", SoapAction);
            request.ContentType = "text/xml;charset=UTF-8";
            request.Accept = "text/xml";
            request.Method = "POST";
            if (!string.IsNullOrEmpty(proxy))
            {
                WebProxy proxy2 = new WebProxy(proxy, true);
                if (!string.IsNullOrEmpty(usuario))
                {
                    proxy2.Credentials = new NetworkCredential(usuario, senha);
                }
                request.Proxy = proxy2;
            }
            request.Timeout = int.Parse(timeOut);
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.CheckCertificateRevocationList = false;
            // Each call adds its own delegate, so concurrent calls can have several copies
            // attached until each caller removes one at its end.
            ServicePointManager.ServerCertificateValidationCallback = (ServicePointManager.ServerCertificateValidationCallback + new RemoteCertificateValidationCallback(ValidateRemoteCertificate3));
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(documentoSOAP.OuterXml);
                request.ContentLength = (long)bytes.Length;
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();
                HttpWebResponse response = null;
                Stream responseStream = null;
                new XmlDocument();
                cResultado = 5105;
                msgErro = "5105 - Erro: O WS não devolveu nenhum resultado";
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException exception)
                {
                    // As above, an error-status reply is still read from the exception's Response.
                    response = (HttpWebResponse)exception.Response;
                }
                if (response != null)
                {
                    responseStream = response.GetResponseStream();
                    int bytesLidos = 0;
                    byte[] buffer = null;
                    ArrayList list = new ArrayList();
                    // Stops at the end of the stream or at 10,240,000 bytes (0x9c4000).
                    for (int i = responseStream.ReadByte(); (i != -1) && (bytesLidos < 0x9c4000); i = responseStream.ReadByte())
                    {
                        list.Add((byte)i);
                        bytesLidos++;
                    }
                    responseStream.Close();
                    buffer = (byte[])list.ToArray(typeof(byte));
                    if (bytesLidos >= 0x9c4000)
                    {
                        cResultado = 5017;
                        msgErro = "5017 - Erro: Falha ao tratar o XML de retorno do WS [tamanho do retorno maior que 10MB]";
                    }
                    else
                    {
                        // 0x1388 is 5000.
                        cResultado = 0x1388;
                        msgErro = string.Format("5000 - Web Service consumido com sucesso, analise a mensagem de resposta do Web Service.");
                        string respostaDef = Encoding.Default.GetString(buffer, 0, bytesLidos);
                        string respostaUTF8 = Encoding.UTF8.GetString(buffer, 0, bytesLidos);
                        if (respostaDef.Length <= respostaUTF8.Length)
                        {
                            resposta = respostaDef;
                        }
                        else
                        {
                            resposta = respostaUTF8;
                        }
                        XmlDocument documentoResposta = new XmlDocument();
                        try
                        {
                            // The parse only serves as a check; the document is discarded and resposta
                            // is returned as decoded.
                            documentoResposta.LoadXml(resposta);
                        }
                        catch (Exception excecaoXml)
                        {
                            // A parse failure changes only the code and message; the return value
                            // keeps the decoded text.
                            cResultado = 5107;
                            msgErro = "5017 - Erro: Falha ao tratar o XML de retorno do WS: MENSAGEM DE ERRO=[" + excecaoXml.Message + "], RETORNO WS=[" + resposta + "]";
                        }
                    }
                }
                else
                {
                    cResultado = 5105;
                    msgErro = "5105 - Erro: O WS não devolveu nenhum resultado";
                }
            }
            catch (TimeoutException exception3)
            {
                cResultado = 5015;
                msgErro = "5015 - Erro: Falha na Comunicação com o WS, tempo limite de time-out alcançado (300.000ms): " + exception3.Message;
            }
            catch (System.Security.Cryptography.CryptographicException exception4)
            {
                cResultado = 5016;
                msgErro = "5016 - Erro: Falha na conexão: Falha da Biblioteca Criptografica:[" + exception4.Message + "]";
            }
            catch (Exception exception5)
            {
                msgErro = trataConectividade(exception5.Message, out cResultado);
            }
        }
        catch (Exception exception)
        {
            cResultado = 5018;
            msgErro = "5018 - Erro: a mensagem SOAP de entrada não é um XML válido: [" + exception.Message + "]";
        }
        // Removes the ValidateRemoteCertificate3 delegate added above, on every path.
        ServicePointManager.ServerCertificateValidationCallback = (ServicePointManager.ServerCertificateValidationCallback - new RemoteCertificateValidationCallback(ValidateRemoteCertificate3));
        return resposta;
    }

    /// <summary>
    /// Applies the same rule as ValidateRemoteCertificate2: a certificate passes only with
    /// SslPolicyErrors.None.
    /// </summary>
    private static bool ValidateRemoteCertificate3(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors)
    {
        return policyErrors == System.Net.Security.SslPolicyErrors.None;
    }

    /// <summary>
    /// Posts the envelope like chamaWSHTTP2, but presents certificado as a client certificate
    /// during the TLS handshake, then returns the decoded reply text unchanged. Outcome codes
    /// follow the same scheme: 5000, 5017, 5107, 5105, 5015, 5016, 5018, or the code from
    /// trataConectividade.
    /// </summary>
    internal static string chamaWSHTTPS2(string timeOut, string mensagemSOAP, string url, string SoapAction, X509Certificate2 certificado, string proxy, string usuario, string senha, out int cResultado, out string msgErro)
    {
        string functionReturnValue = "";


        try
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = false;
            doc.LoadXml(mensagemSOAP);

            #region 1-Conectando-se
            HttpWebRequest conn = (HttpWebRequest)WebRequest.Create(url);

            // @@@@@@@@@@ Set the Headers of the HTTP Request @@@@@@@@@@
            conn.Headers.Add("SOAPAction", SoapAction);
            conn.ContentType = "text/xml;charset=UTF-8";
            conn.Accept = "text/xml";
            conn.Method = "POST";
            // The certificate is attached to this request only and is offered when the server asks
            // for one during the handshake. Client authentication needs the certificate's private
            // key.
            conn.ClientCertificates.Add(certificado);

            // @@@@@@@@@@ Dados de Proxy, Login e Senha @@@@@@@@@@
            if (!string.IsNullOrEmpty(proxy))
            {
                var wp = new WebProxy(proxy, true);
                if (!string.IsNullOrEmpty(usuario))
                    wp.Credentials = new NetworkCredential(usuario, senha);
                conn.Proxy = wp;
            }

            // @@@@@@@@@@ Tempo de espera @@@@@@@@@@
            conn.Timeout = int.Parse(timeOut);
            // These are the same process-wide settings as in chamaWSHTTP. A non-numeric timeOut
            // has already thrown to the outer handler just above, so it yields 5018.
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.CheckCertificateRevocationList = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // From here until the removal at the end, the added callback takes part in server
            // certificate validation for the whole process.
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(ValidateRemoteCertificate3);
            #endregion

            #region 2-Enviando

            // @@@@@@@@@@ Entra MENSAGEM SOAP no fluxo de dados @@@@@@@@@@
            try
            {
                byte[] msgBytes = Encoding.UTF8.GetBytes(doc.OuterXml);

                // ContentLength must be the UTF-8 byte count written below, not the character
                // count, so accented characters in the envelope are counted as their full byte
                // length.
                conn.ContentLength = msgBytes.Length;
                Stream reqStream = conn.GetRequestStream();
                reqStream.Write(msgBytes, 0, msgBytes.Length);
                reqStream.Close();
                #endregion

                #region 3-Retornando

                HttpWebResponse resp = null;
                Stream respStream = null;
                XmlDocument docResp = new XmlDocument();

                // This preset outcome is kept when no branch below overrides it.
                cResultado = 5105;
                msgErro = "5105 - Erro: O WS não devolveu nenhum resultado";

                try
                {
                    resp = (HttpWebResponse)conn.GetResponse();
                }
                catch (WebException e)
                {
                    // An error status still yields a readable body through e.Response. Without
                    // one, resp stays null and 5105 follows.
                    resp = (HttpWebResponse)e.Response;
                }

                if (resp != null)
                {
                    // Carrega a resposta
                    respStream = resp.GetResponseStream();

                    // declara Array com tamanho, bytes efetivamente lidos e o array de bytes de fato
                    int numRead = 0;
                    byte[] respBytes = null;
                    var respBytesArray = new ArrayList();

                    // faz leitura de cada byte separadamente
                    int i = respStream.ReadByte();
                    // The non-short-circuit & evaluates both tests on each pass. Neither has side
                    // effects, so the loop behaves like && and stops at the end of the stream or
                    // at 10,240,000 bytes.
                    while ((i != -1) & (numRead < 10240000))
                    {
                        respBytesArray.Add((byte)(i));
                        numRead = numRead + 1;
                        i = respStream.ReadByte();
                    }

                    respStream.Close();
                    respBytes = (byte[])respBytesArray.ToArray(typeof(byte));

                    // This uses the same cap as the loop, so a reply of exactly 10,240,000 bytes
                    // also counts as too large, and the return value stays empty.
                    if (numRead >= 10240000)
                    {
                        cResultado = 5017;
                        msgErro = "5017 - Erro: Falha ao tratar o XML de retorno do WS [tamanho do retorno maior que 10MB]";
                    }
                    else
                    {
                        // Set functionReturnValue to the status and text of the response
                        cResultado = 5000;
                        msgErro = "5000 - Web Service consumido com sucesso, analise a mensagem de resposta do Web Service.";

                        string s2 = Encoding.Default.GetString(respBytes, 0, numRead);
                        string s = Encoding.UTF8.GetString(respBytes, 0, numRead);

                        // Same decoding choice as in chamaWSHTTP: the shorter of the system code
                        // page and UTF-8 texts is kept, with the code page winning ties.
                        if (s2.Length <= s.Length)
                        {
                            functionReturnValue = s2;
                        }
                        else
                        {
                            functionReturnValue = s;
                        }

                        XmlDocument respDoc = new XmlDocument();
                        try
                        {
                            // The parse is only a check; the return value is the decoded text
                            // either way.
                            respDoc.LoadXml(functionReturnValue);
                        }
                        catch (Exception exception)
                        {
                            cResultado = 5107;
                            msgErro = "5017 - Erro: Falha ao tratar o XML de retorno do WS: MENSAGEM DE ERRO=[" + exception.Message + "], RETORNO WS=[" + functionReturnValue + "]";
                        }
                    }
                }
                else
                {
                    cResultado = 5105;
                    msgErro = "5105 - Erro: O WS não devolveu nenhum resultado";
                }
            }
            catch(TimeoutException exception)
            {
                cResultado = 5015;
                msgErro = "5015 - Erro: Falha na Comunicação com o WS, tempo limite de time-out alcançado (300.000ms): " + exception.Message;
            }
            catch (System.Security.Cryptography.CryptographicException exception)
            {
                cResultado = 5016;
                msgErro = "5016 - Erro: Falha na conexão: Falha da Biblioteca Criptografica:[" + exception.Message + "]";
            }
            catch(Exception exception)
            {
                // trataConectividade sets both cResultado and the message from the exception text.
                msgErro = trataConectividade(exception.Message, out cResultado);
            }
        }
        catch(Exception exception)
        {
            cResultado = 5018;
            msgErro = "5018 - Erro: a mensagem SOAP de entrada não é um XML válido: [" + exception.Message + "]";
        }

        #endregion

        // Detaches the callback added in step 1 on every path.
        ServicePointManager.ServerCertificateValidationCallback -= new RemoteCertificateValidationCallback(ValidateRemoteCertificate3);
        return functionReturnValue;
    }

    /// <summary>
    /// Follows the same steps as chamaWSHTTPS2: client certificate, TLS 1.2 only, and
    /// ValidateRemoteCertificate3 attached for the call. The reply is capped at 10,240,000 bytes,
    /// decoded and returned whole, with parsing deciding between 5000 and 5107.
    /// </summary>
    internal static string chamaWSHTTPS3(string timeOut, string mensagemSOAP, string url, string SoapAction, X509Certificate2 certificado, string proxy, string usuario, string senha, out int cResultado, out string msgErro)
    {
        string functionReturnValue = "";

        try
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = false;
            doc.LoadXml(mensagemSOAP);

            #region 1-Conectando-se
            HttpWebRequest conn = (HttpWebRequest)WebRequest.Create(url);

            // @@@@@@@@@@ Set the Headers of the HTTP Request @@@@@@@@@@
            conn.Headers.Add("SOAPAction", SoapAction);
            conn.ContentType = "text/xml;charset=UTF-8";
            conn.Accept = "text/xml";
            conn.Method = "POST";
            // The client certificate is offered only for this request, while the static settings
            // below affect every request in the process.
            conn.ClientCertificates.Add(certificado);

            // @@@@@@@@@@ Dados de Proxy, Login e Senha @@@@@@@@@@
            if (!string.IsNullOrEmpty(proxy))
            {
                var wp = new WebProxy(proxy, true);
                if (!string.IsNullOrEmpty(usuario))
                    wp.Credentials = new NetworkCredential(usuario, senha);
                conn.Proxy = wp;
            }

            // @@@@@@@@@@ Tempo de espera @@@@@@@@@@
            conn.Timeout = int.Parse(timeOut);
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.CheckCertificateRevocationList = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // The callback is attached after the request is configured but before any data is
            // sent, so it applies to this call's handshake.
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(ValidateRemoteCertificate3);
            #endregion

            #region 2-Enviando

            // @@@@@@@@@@ Entra MENSAGEM SOAP no fluxo de dados @@@@@@@@@@
            try
            {
                byte[] msgBytes = Encoding.UTF8.GetBytes(doc.OuterXml);

                // Must equal the number of bytes written below.
                conn.ContentLength = msgBytes.Length;
                Stream reqStream = conn.GetRequestStream();
                reqStream.Write(msgBytes, 0, msgBytes.Length);
                reqStream.Close();
                #endregion

                #region 3-Retornando

                HttpWebResponse resp = null;
                Stream respStream = null;
                XmlDocument docResp = new XmlDocument();

                cResultado = 5105;
                msgErro = "5105 - Erro: O WS não devolveu nenhum resultado";

                try
                {
                    resp = (HttpWebResponse)conn.GetResponse();
                }
                catch (WebException e)
                {
                    // An error-status reply is read through e.Response, so the server's fault body
                    // reaches the caller with code 5000.
                    resp = (HttpWebResponse)e.Response;
                }

                if (resp != null)
                {
                    // Carrega a resposta
                    respStream = resp.GetResponseStream();

                    // declara Array com tamanho, bytes efetivamente lidos e o array de bytes de fato
                    int numRead = 0;
                    byte[] respBytes = null;
                    var respBytesArray = new ArrayList();

                    // faz leitura de cada byte separadamente
                    int i = respStream.ReadByte();
                    // Stops at the end of the stream or at 10,240,000 bytes.
                    while ((i != -1) & (numRead < 10240000))
                    {
                        respBytesArray.Add((byte)(i));
                        numRead = numRead + 1;
                        i = respStream.ReadByte();
                    }

                    respStream.Close();
                    respBytes = (byte[])respBytesArray.ToArray(typeof(byte));

                    // Reaching the cap reports 5017 and leaves the return value empty.
                    if (numRead >= 10240000)
                    {
                        cResultado = 5017;
                        msgErro = "5017 - Erro: Falha ao tratar o XML de retorno do WS [tamanho do retorno maior que 10MB]";
                    }
                    else
                    {
                        // Set functionReturnValue to the status and text of the response
                        cResultado = 5000;
                        msgErro = "5000 - Web Service consumido com sucesso, analise a mensagem de resposta do Web Service.";

                        string s2 = Encoding.Default.GetString(respBytes, 0, numRead);
                        string s = Encoding.UTF8.GetString(respBytes, 0, numRead);

                        // The shorter decoding wins, and the system code page wins ties, as in
                        // chamaWSHTTP.
                        if (s2.Length <= s.Length)
                        {
                            functionReturnValue = s2;
                        }
                        else
                        {
                            functionReturnValue = s;
                        }

                        XmlDocument respDoc = new XmlDocument();
                        try
                        {
                            // Validation only; the parsed document is not used.
                            respDoc.LoadXml(functionReturnValue);
                        }
                        catch (Exception exception)
                        {
                            cResultado = 5107;
                            msgErro = "5017 - Erro: Falha ao tratar o XML de retorno do WS: MENSAGEM DE ERRO=[" + exception.Message + "], RETORNO WS=[" + functionReturnValue + "]";
                        }
                    }
                }
                else
                {
                    cResultado = 5105;
                    msgErro = "5105 - Erro: O WS não devolveu nenhum resultado";
                }
            }
            catch (TimeoutException exception)
            {
                cResultado = 5015;
                msgErro = "5015 - Erro: Falha na Comunicação com o WS, tempo limite de time-out alcançado (300.000ms): " + exception.Message;
            }
            catch (System.Security.Cryptography.CryptographicException exception)
            {
                cResultado = 5016;
                msgErro = "5016 - Erro: Falha na conexão: Falha da Biblioteca Criptografica:[" + exception.Message + "]";
            }
            catch (Exception exception)
            {
                // Remaining failures are classified by trataConectividade.
                msgErro = trataConectividade(exception.Message, out cResultado);
            }
        }
        catch (Exception exception)
        {
            // Also reached for a malformed url or a non-numeric timeOut, since both fail before
            // the inner try.
            cResultado = 5018;
            msgErro = "5018 - Erro: a mensagem SOAP de entrada não é um XML válido: [" + exception.Message + "]";
        }

        #endregion

        // Runs after both handlers, so the callback is detached once the call finishes.
        ServicePointManager.ServerCertificateValidationCallback -= new RemoteCertificateValidationCallback(ValidateRemoteCertificate3);
        return functionReturnValue;
    }
}
