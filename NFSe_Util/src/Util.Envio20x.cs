/*
 * Builds SOAP requests for the 2.0x lot submission, synchronous lot submission, NFSe generation
 * and cancellation operations, posts them over HTTPS with a client certificate, and pulls the
 * reply payload out of the response. Each public method checks its inputs and the license, then
 * loads per-municipality, per-operation endpoint settings through SelURLv24 and loads the
 * certificate. It wraps header and data in ENVSOAP11 or ENVSOAP12 and hands the text to
 * chamaWSTLS, which returns the payload and reports the outcome through cResultado and a message.
 * chamaWSTLS changes process-wide ServicePointManager settings before each request, so the last
 * call's protocol choice applies to later connections too. The sent and received SOAP text is
 * exposed as SoapMsgTx and SoapMsgRx, and parsing helpers then extract fields from the returned
 * string.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {

        /// <summary>
        /// Posts mensagemSOAP and returns the InnerXml of the first tagResposta element. If that
        /// tag is absent, it returns the whole re-serialized response. After a failure it returns
        /// the HTTP error body or an empty string. cResultado is 0 after a response parses as XML,
        /// 4024 or 4025 for bad or oversized replies, 28 for a null response, 4027 for failures
        /// before sending, and otherwise the code trataConectividade derives. timeOut must parse as
        /// an integer number of milliseconds.
        /// </summary>
        internal static string chamaWSTLS(string timeOut, string mensagemSOAP,
           string url, string SoapAction, X509Certificate2 certificado, string proxy, string usuario, string senha,
           out int cResultado, out string msgErro, string validaCertificadoWS, string protocoloSeguranca, string tagResposta, string escaped, out string soapResult)
        {
            // Every out value gets a defined default, so each return path, including the outer
            // catch, hands back strings that are never null.
            soapResult = "";
            cResultado = 0;
            msgErro = "";
            try
            {
                // Disabling Expect100Continue makes the POST send its body at once instead of
                // waiting for an interim 100 reply. Both flags are static, so they also stay in
                // force for any later request in the process.
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.CheckCertificateRevocationList = false;
                // Only the exact text "true", after trimming, attaches ValidateRemoteCertificate.
                // The += adds to the static ServicePointManager callback, so the subscription
                // outlives this call.
                if (validaCertificadoWS.Trim() == "true")
                {
                    ServicePointManager.ServerCertificateValidationCallback += ValidateRemoteCertificate;
                }
                // Maps a slash-separated protocol list onto OR-ed SecurityProtocolType flags; for
                // example, "TLS/TLS12" gives Tls | Tls12. Matching is exact and order-sensitive,
                // so "TLS12/TLS" or an empty string hits no case and leaves the previous
                // process-wide setting in place.
                switch (protocoloSeguranca.Trim())
                {
                    case "SSL":
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3;
                        break;
                    case "TLS":
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
                        break;
                    case "TLS11":
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11;
                        break;
                    case "TLS12":
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        break;
                    case "SSL/TLS":
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls;
                        break;
                    case "SSL/TLS11":
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls11;
                        break;
                    case "SSL/TLS12":
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                        break;
                    case "TLS/TLS11":
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11;
                        break;
                    case "TLS/TLS12":
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls12;
                        break;
                    case "TLS11/TLS12":
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        break;
                    case "SSL/TLS/TLS11":
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11;
                        break;
                    case "SSL/TLS/TLS11/TLS12":
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        break;
                    case "SSL/TLS/TLS12":
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls12;
                        break;
                    case "SSL/TLS11/TLS12":
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        break;
                    case "TLS/TLS11/TLS12":
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        break;
                }
                // Loading the text both checks that the input is well-formed XML and drops
                // insignificant whitespace before OuterXml re-serializes it for sending. A parse
                // error escapes to the outer catch as 4027.
                XmlDocument MsgSoap = new XmlDocument();
                MsgSoap.PreserveWhitespace = false;
                MsgSoap.LoadXml(mensagemSOAP);
                // The cast to HttpWebRequest holds only for http and https URLs. Another scheme
                // throws, and the outer catch reports it as 4027.
                HttpWebRequest conn = (HttpWebRequest)WebRequest.Create(url);

                // The SOAP action travels in a header named action. The content type carries the
                // UTF-8 charset that matches how the body is encoded below.
                conn.Headers.Add("action", SoapAction);
                conn.ContentType = "text/xml;charset=UTF-8";
                conn.Accept = "text/xml";
                conn.Method = "POST";
                conn.KeepAlive = true;

                // Adiciona o certificado digital cliente na requisição.
                conn.ClientCertificates.Add(certificado);
                // The proxy is used only when an address is given, and credentials are attached
                // only when usuario is non-empty. The true argument makes the proxy bypass local
                // addresses.
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy p = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        p.Credentials = new NetworkCredential(usuario, senha);
                    }
                    conn.Proxy = p;
                }
                // int.Parse runs before the inner try, so a non-numeric timeOut also ends in the
                // outer 4027 handler.
                conn.Timeout = int.Parse(timeOut);


                try
                {
                    // ContentLength must be the UTF-8 byte count, not the character count, and it
                    // must be set before GetRequestStream. For example, "ação" is 4 characters but
                    // 6 bytes.
                    byte[] inputBytes = Encoding.UTF8.GetBytes(MsgSoap.OuterXml);
                    conn.ContentLength = inputBytes.Length;
                    Stream newStream = conn.GetRequestStream();
                    newStream.Write(inputBytes, 0, inputBytes.Length);
                    newStream.Close();
                    HttpWebResponse HttpWResp = null;
                    Stream strm = null;


                    XmlDocument r2 = new XmlDocument();
                    // Preset outcome that stays only until a response is read or an exception
                    // handler replaces it.
                    cResultado = 4026;
                    msgErro = "4026 - Erro: O WS não devolveu nenhum resultado";
                    try
                    {
                        HttpWResp = (HttpWebResponse)conn.GetResponse();
                        if (HttpWResp != null)
                        {
                            strm = HttpWResp.GetResponseStream();
                            int bytesLidos = 0;
                            byte[] respostaByte = null;
                            ArrayList arRespostaByte = new ArrayList();

                            // Reads the response byte by byte into a list and stops at 1,024,000
                            // bytes. A longer reply is cut off there, and because the test below
                            // uses >=, a reply of exactly 1,024,000 bytes is also reported as
                            // 4025.
                            int read = strm.ReadByte();
                            while (read != -1 && bytesLidos < 1024000)
                            {
                                arRespostaByte.Add((byte)read);
                                bytesLidos = bytesLidos + 1;
                                read = strm.ReadByte();

                            }
                            strm.Close();
                            respostaByte = (byte[])arRespostaByte.ToArray(typeof(byte));

                            if (bytesLidos >= 1024000)
                            {
                                cResultado = 4025;
                                msgErro = "4025 - Erro: Falha ao tratar o XML de retorno do WS [tamanho do retorno maior que 1MB]";
                            }
                            else
                            {
                                cResultado = 0;
                                msgErro = "";
                                // Decodes the bytes twice: RespWS_UTF8 holds the Encoding.Default
                                // result and RespWS_UTF8BOM holds the UTF-8 result. The shorter
                                // string wins, and Default wins a tie. When Default is a
                                // single-byte code page, UTF-8 text such as "ção" (5 bytes) gives
                                // 5 characters under Default but 3 under UTF-8, so the UTF-8
                                // decoding is kept. Pure ASCII gives equal lengths, and the
                                // Default decoding is kept.
                                string RespWS_UTF8 = System.Text.Encoding.Default.GetString(respostaByte, 0, bytesLidos);
                                string RespWS_UTF8BOM = System.Text.Encoding.UTF8.GetString(respostaByte, 0, bytesLidos);
                                if( RespWS_UTF8.Length <= RespWS_UTF8BOM.Length)
                                {
                                    soapResult = RespWS_UTF8;
                                }
                                else
                                {
                                    soapResult = RespWS_UTF8BOM;
                                }
                                XmlDocument r = new XmlDocument();
                                try
                                {
                                    // A successful parse replaces soapResult with the normalized
                                    // document and sets code 0. If tagResposta is not found,
                                    // execution falls through and the method returns that full
                                    // document with code 0.
                                    r.LoadXml(soapResult);
                                    soapResult = r.OuterXml;
                                    cResultado = 0;
                                    // GetElementsByTagName matches the qualified name, so a
                                    // prefixed response element must be requested with its prefix.
                                    // Only the first match is used.
                                    if (r.GetElementsByTagName(tagResposta).Count > 0)
                                    {

                                        XmlNodeList res = r.GetElementsByTagName(tagResposta);
                                        // In escaped mode, the payload arrives as entity-escaped
                                        // text, which InnerXml keeps escaped, so the four entities
                                        // are undone by text replacement. For example,
                                        // "&lt;a&gt;x&amp;y&lt;/a&gt;" becomes "<a>x&y</a>".
                                        if (escaped == "true")
                                        {
                                            return res.Item(0).InnerXml.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").Replace("&quot;", "\"");
                                        }
                                        else
                                        {
                                            return res.Item(0).InnerXml;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A reply that does not parse as XML keeps the decoded text in
                                    // soapResult, and that text is embedded in msgErro for
                                    // diagnosis.
                                    cResultado = 4024;  // ERRO AO CONVERTER O RESULTADO EM XML
                                    msgErro = "4024 - Erro: Falha ao tratar o XML de retorno do WS: " +
                                        "MENSAGEM DE ERRO=[" + ex.Message + "], RETORNO WS=[" + soapResult + "]";
                                }


                            }

                        }
                        else
                        {
                            // Reached only if GetResponse returns null rather than throwing.
                            cResultado = 28;
                            msgErro = "28 - Erro: O WS não devolveu nenhum resultado";

                        }

                    }
                    catch (WebException Erro)
                    {

                        // WebException covers both connection failures and HTTP error statuses
                        // such as a SOAP fault returned with status 500. The hex HResult is
                        // prefixed to the message, and trataConectividade supplies the result code
                        // from that text.
                        string rmensagem = "[0X" + Erro.HResult.ToString("X") + "] ";
                        msgErro = trataConectividade(rmensagem + Erro.Message, out cResultado);
                        // When the server did send a body, such as a SOAP fault, it is read into
                        // soapResult so the caller receives it as the return value and as
                        // SoapMsgRx. The response is closed in finally even if reading fails.
                        HttpWResp = (HttpWebResponse)Erro.Response;
                        if (HttpWResp != null)
                        {
                            try
                            {
                                using (StreamReader leitorErro = new StreamReader(HttpWResp.GetResponseStream()))
                                {
                                    soapResult = leitorErro.ReadToEnd();
                                }
                            }
                            finally
                            {
                                HttpWResp.Close();
                            }
                        }

                    }



                }
                catch (TimeoutException ex)
                {
                    // HttpWebRequest normally reports its own timeouts as WebException, handled
                    // above; this branch covers a TimeoutException thrown directly.
                    cResultado = 4022;  // O TEMPO LIMITE ESGOTOU
                    msgErro = "4022 - Erro: Falha na Comunicação com o WS, tempo limite de time-out alcançado (300.000ms): " + ex.Message;
                }
                catch (CryptographicException Erro)
                {
                    // Failures from the cryptography library are reported separately as 4023.
                    cResultado = 4023;  // PROBLEMAS COM O CERTIFICADO DIGITAL
                    msgErro = "4023 - Erro: Falha na conexão: Falha da Biblioteca Criptografica:[" + Erro.Message + "]";
                }
                catch (Exception Erro)
                {
                    // Any other failure after sending began, such as a stream error, is classified
                    // from its message text by trataConectividade.
                    msgErro = trataConectividade(Erro.Message, out cResultado);
                }

            }
            catch (Exception Erro)
            {
                // Catches whatever fails before the inner try: malformed SOAP XML, an invalid URL
                // or a non-numeric timeOut all map to 4027.
                cResultado = 4027;  // ERRO DE ESTRUTURA DA MENSAGEM DE ENTRADA
                msgErro = "4027 - Erro: a mensagem SOAP de entrada não é um XML válido: [" + Erro.Message + "]";
            }

            // Reached when tagResposta was not found or after any failure, so the value is the
            // full response, the error body or an empty string.
            return soapResult;
        }
       

        /// <summary>
        /// Builds a SOAP 1.2 envelope with a cteCabecMsg header carrying cUF and versaoDados; the
        /// header is left out when versaoDados is exactly "4.00". The placeholders are filled by
        /// Replace over the whole finished string, msgDados included. For example, cUF "35" and
        /// version "3.00" give
        /// &lt;cUF&gt;35&lt;/cUF&gt;&lt;versaoDados&gt;3.00&lt;/versaoDados&gt;.
        /// </summary>
        internal static string criaSoapCTe(string cUF, string versaoDados, string nameSpace, string msgDados)
        {
            string soapMsg = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
            soapMsg +="<soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">";
            if (versaoDados != "4.00")
            {
                soapMsg += "<soap:Header><cteCabecMsg xmlns=\"{nameSpace}\">";
                soapMsg += "<cUF>{cUF}</cUF>";
                soapMsg += "<versaoDados>{versaoDados}</versaoDados>";
                soapMsg += "</cteCabecMsg></soap:Header>";
            }
            soapMsg += "<soap:Body>";
            soapMsg += "<cteDadosMsg xmlns=\"{nameSpace}\">";

            // msgDados is embedded inside the envelope, and an XML declaration is only allowed at
            // the start of a document, so its declaration is stripped first.
            soapMsg += removeDecXML(msgDados);
            soapMsg += "</cteDadosMsg></soap:Body></soap:Envelope>";
            return soapMsg.Replace("{cUF}", cUF).Replace("{versaoDados}", versaoDados).Replace("{nameSpace}", nameSpace);

        }    


        /// <summary>
        /// Trims the input and, if it starts with "&lt;?", drops everything through the first
        /// "?&gt;". For example, "  &lt;?xml version=\"1.0\"?&gt;&lt;a/&gt;" becomes "&lt;a/&gt;".
        /// If "?&gt;" is missing, IndexOf gives -1 and only the leading "&lt;" is removed. A null
        /// input throws on Trim.
        /// </summary>
        internal static string removeDecXML(string XML)
        {
            string xmlResult = XML.Trim();
            if (xmlResult.StartsWith("<?"))
            {
                int posIni = xmlResult.IndexOf("?>");
                xmlResult = xmlResult.Substring(posIni + 2);
            }

            return xmlResult;
        }


        /// <summary>
        /// Métodos da versão 2.04
        /// </summary>

        #region "v2_04"


        public string EnviaLoteRPS20x(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados,
                         out int cResultado, out string msgResultado, string CNPJPrestador, out string numeroLote, out string dataRecebimento,
                         out string protocolo, out string listaMensagemRetorno, out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca)
        {

            // Sends msgDados unchanged as a lot through the RecepcionarLoteRps operation and
            // returns the extracted reply payload. From that reply it also fills the lot number,
            // receipt date, protocol and message list. These locals receive the endpoint settings
            // that SelURLv24 returns for the municipality and operation.
            string urlEndpoint = "";
            string homologacao = "";
            string tempoEsperaWS = "";
            string soapActionRequest = "";
            string versaoSoap = "";
            string protocoloSeguranca = "";
            string validaCertificadoWS = "";
            string escaped = "";
            string sqlRetorno = "";
            string padraoNFSe = "";
            string operacao = "";
            string tagResposta = "";
            string removeAcentos = "";
            string removerDeclaracaoXML = "";
            string portaForcada = "";
            string xmlNameSpace = "";
            string xmlNameSpaceCabecalho = "";
            string metodoEnvio = "false";

            numeroLote = "";
            dataRecebimento = "";
            protocolo = "";
            msgResultado = "";
            sqlRetorno = "";
            listaMensagemRetorno = "";
            SoapMsgRx = "";
            SoapMsgTx = "";

            // Checks run in a fixed order: municipality, CNPJ presence, CNPJ validity, license,
            // endpoint settings, certificate. The first failure returns an empty string with its
            // code and message, and nothing is sent.
            if (string.IsNullOrEmpty(cMunicipio))
            {
                msgResultado = string.Format(M5601);
                cResultado = 5601;
                return "";
            }

            if (string.IsNullOrEmpty(CNPJPrestador))
            {
                msgResultado = string.Format(M5605);
                cResultado = 5605;
                return "";
            }

            // The trimmed CNPJ is what the license check receives.
            string cnpj = CNPJPrestador.Trim();
            //Valida CNPJ
            if (!ValidarCNPJ(CNPJPrestador))
            {
                msgResultado = string.Format(M5606, CNPJPrestador);
                cResultado = 5606;
                return "";
            }


            // Valida a licença
            cResultado = ValidaLicenca(tipoAmbiente, cnpj, licenca, out msgResultado, "EnviaLoteRPS20x", true);
            // Any positive code from ValidaLicenca aborts, keeping the message ValidaLicenca wrote
            // into msgResultado.
            if (cResultado > 0)
            {
                return "";
            }

            // The operation name selects which endpoint, SOAP version, action, response tag, TLS
            // options, escaping flag and namespaces are used for this municipality and
            // environment.
            cResultado = SelURLv24(cMunicipio, tipoAmbiente, "RecepcionarLoteRps", out urlEndpoint, out msgResultado,
                         out tempoEsperaWS, out versaoSoap, out homologacao, out removeAcentos, out removerDeclaracaoXML,
                         out soapActionRequest, out operacao, out tagResposta, out protocoloSeguranca, out validaCertificadoWS,
                         out portaForcada, out padraoNFSe, out escaped, out xmlNameSpace, out xmlNameSpaceCabecalho,
                         out metodoEnvio);
            

            if (cResultado > 0)
            {
                return "";
            }

            // buscaCertNome fills certificado through ref and may also update nomeCertificado.
            // Codes 0 and 1 both let the call continue; only codes above 1 stop it.
            X509Certificate2 certificado = new X509Certificate2();
            cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref certificado);
            if (cResultado > 1)
            {
                return "";
            }

            string msgCabecalho;
            // MSGCABEC receives the header namespace as {0} and the trimmed version as {1}.
            msgCabecalho = string.Format(MSGCABEC, xmlNameSpaceCabecalho, versao.Trim());

            string soapBody = "";
            string x509Cabecalho = msgCabecalho;
            string dadosMensagem = msgDados;
            // With escaped set to exactly "true", header and data are wrapped in CDATA so the
            // service receives them as text. chamaWSTLS unescapes the reply using the same flag.
            if (escaped == "true")
            {
                x509Cabecalho = "<![CDATA[" + x509Cabecalho + "]]>";
                dadosMensagem = "<![CDATA[" + dadosMensagem + "]]>";
            }

            // Only the exact string "1.1" selects ENVSOAP11; any other value, including an empty
            // one, selects ENVSOAP12. Both templates take operation, namespace, header and data in
            // that order.
            if (versaoSoap == "1.1")
                soapBody = string.Format(ENVSOAP11, operacao, xmlNameSpace, x509Cabecalho, dadosMensagem);
            else
                soapBody = string.Format(ENVSOAP12, operacao, xmlNameSpace, x509Cabecalho, dadosMensagem);

            // The exact text sent is exposed to the caller, for example for logging.
            SoapMsgTx = soapBody;

            try
            {
                // chamaWSTLS catches its own exceptions. This handler reports anything that still
                // escapes as 4022 through M4022.
                sqlRetorno = chamaWSTLS(tempoEsperaWS, SoapMsgTx, urlEndpoint, soapActionRequest, certificado, proxy, usuario, senha,
                         out cResultado, out msgResultado, validaCertificadoWS, protocoloSeguranca, tagResposta, escaped, out SoapMsgRx);
            }
            catch (Exception Erro)
            {
                msgResultado = string.Format(M4022, Erro.Message);
                cResultado = 4022;
            }

            // The parsers run even after a failed call, over whatever sqlRetorno holds: an empty
            // string, an error body or the extracted payload.
            numeroLote = pegaEnviarLoteRPS(sqlRetorno, out dataRecebimento, out protocolo);
            listaMensagemRetorno = pegaListaMensagemRetorno_v2(sqlRetorno);
            return sqlRetorno;

        }


        public string EnviaLoteRPSSincrono20x(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados,
                         out int cResultado, out string msgResultado, string CNPJPrestador, out string numeroLote, out string dataRecebimento,
                         out string protocolo, out string listaNFSe, out string listaMensagemAlertaRetorno, out string listaMensagemRetorno, out string listaMensagemRetornoLote, out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca)
        {

            // Follows the same steps as EnviaLoteRPS20x but calls the RecepcionarLoteRpsSincrono
            // operation, whose reply is also parsed for issued notes, alert messages and lot-level
            // messages.
            string urlEndpoint = "";
            string homologacao = "";
            string tempoEsperaWS = "";
            string soapActionRequest = "";
            string versaoSoap = "";
            string protocoloSeguranca = "";
            string validaCertificadoWS = "";
            string escaped = "";
            string sqlRetorno = "";
            string padraoNFSe = "";
            string operacao = "";
            string tagResposta = "";
            string removeAcentos = "";
            string removerDeclaracaoXML = "";
            string portaForcada = "";
            string xmlNameSpace = "";
            string xmlNameSpaceCabecalho = "";
            string metodoEnvio = "false";

            numeroLote = "";
            dataRecebimento = "";
            protocolo = "";
            msgResultado = "";
            sqlRetorno = "";
            listaNFSe = "";
            listaMensagemAlertaRetorno = "";
            listaMensagemRetorno = "";
            listaMensagemRetornoLote = "";
            SoapMsgRx = "";
            SoapMsgTx = "";

            // The guards, and their codes, are the same as in EnviaLoteRPS20x.
            if (string.IsNullOrEmpty(cMunicipio))
            {
                msgResultado = string.Format(M5601);
                cResultado = 5601;
                return "";
            }

            if (string.IsNullOrEmpty(CNPJPrestador))
            {
                msgResultado = string.Format(M5605);
                cResultado = 5605;
                return "";
            }

            string cnpj = CNPJPrestador.Trim();
            //Valida CNPJ
            if (!ValidarCNPJ(CNPJPrestador))
            {
                msgResultado = string.Format(M5606, CNPJPrestador);
                cResultado = 5606;
                return "";
            }

            // Valida a licença
            cResultado = ValidaLicenca(tipoAmbiente, cnpj, licenca, out msgResultado, "EnviaLoteRPSSincrono20x", true);
            if (cResultado > 0)
            {
                return "";
            }

            // The same settings lookup, keyed on the synchronous operation name, so a municipality
            // can route it to a different endpoint or action.
            cResultado = SelURLv24(cMunicipio, tipoAmbiente, "RecepcionarLoteRpsSincrono", out urlEndpoint, out msgResultado,
                         out tempoEsperaWS, out versaoSoap, out homologacao, out removeAcentos, out removerDeclaracaoXML,
                         out soapActionRequest, out operacao, out tagResposta, out protocoloSeguranca, out validaCertificadoWS,
                         out portaForcada, out padraoNFSe, out escaped, out xmlNameSpace, out xmlNameSpaceCabecalho,
                         out metodoEnvio);


            if (cResultado > 0)
            {
                return "";
            }

            // As in the other methods, certificate lookup codes 0 and 1 both allow the request to
            // be sent.
            X509Certificate2 certificado = new X509Certificate2();
            cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref certificado);
            if (cResultado > 1)
            {
                return "";
            }

            string msgCabecalho;
            msgCabecalho = string.Format(MSGCABEC, xmlNameSpaceCabecalho, versao.Trim());

            string soapBody = "";
            string x509Cabecalho = msgCabecalho;
            string dadosMensagem = msgDados;
            // CDATA wrapping depends on the escaped flag from the endpoint settings and matches
            // how chamaWSTLS reads the reply.
            if (escaped == "true")
            {
                x509Cabecalho = "<![CDATA[" + x509Cabecalho + "]]>";
                dadosMensagem = "<![CDATA[" + dadosMensagem + "]]>";
            }


            if (versaoSoap == "1.1")
                soapBody = string.Format(ENVSOAP11, operacao, xmlNameSpace, x509Cabecalho, dadosMensagem);
            else
                soapBody = string.Format(ENVSOAP12, operacao, xmlNameSpace, x509Cabecalho, dadosMensagem);

            SoapMsgTx = soapBody;

            try
            {
                // Outcome codes and messages come from chamaWSTLS, apart from 4022 for an
                // exception that escapes it.
                sqlRetorno = chamaWSTLS(tempoEsperaWS, SoapMsgTx, urlEndpoint, soapActionRequest, certificado, proxy, usuario, senha,
                         out cResultado, out msgResultado, validaCertificadoWS, protocoloSeguranca, tagResposta, escaped, out SoapMsgRx);
            }
            catch(Exception Erro)
            {
                msgResultado = string.Format(M4022, Erro.Message);
                cResultado = 4022;
            }

            // A synchronous reply can carry lot data, generated notes and several message lists,
            // so each parser is applied to the same payload.
            numeroLote = pegaEnviarLoteRPS(sqlRetorno, out dataRecebimento, out protocolo);
            listaNFSe = ExtrairNFSe(sqlRetorno);
            listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(sqlRetorno);
            listaMensagemRetorno = pegaListaMensagemRetorno_v2(sqlRetorno);
            listaMensagemRetornoLote = pegaListaMensagemRetornoLote(sqlRetorno);
            return sqlRetorno;

        }


        public string GerarNFSeEnvio20x(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados,
                                     out int cResultado, out string msgResultado, out string listaNFSe,  out string listaMensagemRetorno,out string listaMensagemAlertaRetorno,
                                     out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca)
        {

            // Generates notes through the GerarNfse operation. Unlike the lot methods, the CNPJ
            // for the license check is read from msgDados instead of a parameter and is not passed
            // through ValidarCNPJ. msgDados is still sent unchanged; the parsed copy is used only
            // to find the CNPJ.
            string urlEndpoint = "";
            string homologacao = "";
            string tempoEsperaWS = "";
            string soapActionRequest = "";
            string versaoSoap = "";
            string protocoloSeguranca = "";
            string validaCertificadoWS = "";
            string escaped = "";
            string sqlRetorno = "";
            string padraoNFSe = "";
            string operacao = "";
            string tagResposta = "";
            string removeAcentos = "";
            string removerDeclaracaoXML = "";
            string portaForcada = "";
            string xmlNameSpace = "";
            string xmlNameSpaceCabecalho = "";
            string metodoEnvio = "false";

            // cResultado is not preset here; each return path assigns it before leaving.
            msgResultado = "";
            sqlRetorno = "";   
            listaNFSe = ""; 
            listaMensagemAlertaRetorno = "";
            listaMensagemRetorno = "";
            SoapMsgRx = "";
            SoapMsgTx = "";

            if (string.IsNullOrEmpty(cMunicipio))
            {
                msgResultado = string.Format(M5601);
                cResultado = 5601;
                return "";
            }

            // msgDados must be well-formed XML; a parse error returns 5611 with the parser's
            // message.
            XmlDocument xmlGeraRPS = new XmlDocument();
            string cnpj;
            try
            {
                xmlGeraRPS.LoadXml(msgDados);
            }
            catch (Exception ex)
            {
                msgResultado = string.Format(M5611, ex.Message);
                cResultado = 5611;
                return "";
            }

            // A Prestador element must appear somewhere in the document, otherwise the method
            // returns 5612.
            if (xmlGeraRPS.GetElementsByTagName("Prestador").Count == 0)
            {
                msgResultado = M5612;
                cResultado = 5612;
                return "";
            }

            XmlNodeList listaNodos = xmlGeraRPS.GetElementsByTagName("Prestador");
            
            // The presence check searches for Cnpj anywhere under the first Prestador, while the
            // value is read from that element's CpfCnpj/Cnpj child path. A provider identified
            // only by Cpf returns 5613.
            if (((XmlElement)listaNodos[0]).GetElementsByTagName("Cnpj").Count > 0)
            {
                cnpj = listaNodos[0]["CpfCnpj"]["Cnpj"].InnerText;
            }
            else
            {
                msgResultado = M5613;
                cResultado = 5613;
                return "";
            }

            // Valida a licença
            cResultado = ValidaLicenca(tipoAmbiente, cnpj, licenca, out msgResultado, "GerarNFSeEnvio20x", true);
            if (cResultado > 0)
            {
                return "";
            }

            // GerarNfse is the operation name used for the settings lookup.
            cResultado = SelURLv24(cMunicipio, tipoAmbiente, "GerarNfse", out urlEndpoint, out msgResultado,
                             out tempoEsperaWS, out versaoSoap, out homologacao, out removeAcentos, out removerDeclaracaoXML,
                             out soapActionRequest, out operacao, out tagResposta, out protocoloSeguranca, out validaCertificadoWS,
                             out portaForcada, out padraoNFSe, out escaped, out xmlNameSpace, out xmlNameSpaceCabecalho,
                             out metodoEnvio);
             

            if (cResultado > 0)
            {
                return "";
            }

            X509Certificate2 certificado = new X509Certificate2();
            cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref certificado);
            if (cResultado > 1)
            {
                return "";
            }



            string msgCabecalho;
            msgCabecalho = string.Format(MSGCABEC, xmlNameSpaceCabecalho, versao.Trim());

            string soapBody = "";
            string x509Cabecalho = msgCabecalho;
            // The original msgDados text, not the parsed document, is what goes into the envelope.
            string dadosMensagem = msgDados;
            if (escaped == "true")
            {
                x509Cabecalho = "<![CDATA[" + x509Cabecalho + "]]>";
                dadosMensagem = "<![CDATA[" + dadosMensagem + "]]>";
            }

            if (versaoSoap == "1.1")
                soapBody = string.Format(ENVSOAP11, operacao, xmlNameSpace, x509Cabecalho, dadosMensagem);
            else
                soapBody = string.Format(ENVSOAP12, operacao, xmlNameSpace, x509Cabecalho, dadosMensagem);

            SoapMsgTx = soapBody;

            try
            {
                // Failures are reported as in the lot methods: the codes from chamaWSTLS, or 4022
                // for an escaping exception.
                sqlRetorno = chamaWSTLS(tempoEsperaWS, SoapMsgTx, urlEndpoint, soapActionRequest, certificado, proxy, usuario, senha,
                         out cResultado, out msgResultado, validaCertificadoWS, protocoloSeguranca, tagResposta, escaped, out SoapMsgRx);
            }
            catch (Exception Erro)
            {
                msgResultado = string.Format(M4022, Erro.Message);
                cResultado = 4022;
            }

            // The issued notes, alerts and messages are all parsed from the returned payload,
            // which is empty after a failure.
            listaNFSe = ExtrairNFSe(sqlRetorno);
            listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(sqlRetorno);
            listaMensagemRetorno = pegaListaMensagemRetorno_v2(sqlRetorno);
            return sqlRetorno;

        }


        public string CancelaNFSe20x(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, out string msgDados,
            out int cResultado, out string msgResultado, string CNPJPrestador, string IMPrestador, string numeroNFSe, string codigoMunicipio, string codigoCancelamento, out string nfseCancelamento, out string dataHoraCancelamento, out string listaMensagemRetorno, out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha,
            string licenca)
        {

            // Builds and signs the cancellation request from the parameters rather than taking it
            // from the caller. The signed request is returned through the out msgDados, and the
            // reply is parsed for the canceled note and the cancellation date and time.
            string urlEndpoint = "";
            string homologacao = "";
            string tempoEsperaWS = "";
            string soapActionRequest = "";
            string versaoSoap = "";
            string protocoloSeguranca = "";
            string validaCertificadoWS = "";
            string escaped = "";
            string sqlRetorno = "";
            string padraoNFSe = "";
            string operacao = "";
            string tagResposta = "";
            string removeAcentos = "";
            string removerDeclaracaoXML = "";
            string portaForcada = "";
            string xmlNameSpace = "";
            string xmlNameSpaceCabecalho = "";
            string metodoEnvio = "false";
            // Unlike the other methods, cResultado starts at 0 here.
            cResultado = 0;
            msgResultado = "";
            sqlRetorno = "";
            msgDados = "";
            dataHoraCancelamento = "";
            nfseCancelamento = "";
            listaMensagemRetorno = "";
            SoapMsgRx = "";
            SoapMsgTx = "";

            // The guards are the same as in the lot methods, with the license checked under the
            // name CancelarNfse.
            if (string.IsNullOrEmpty(cMunicipio))
            {
                msgResultado = string.Format(M5601);
                cResultado = 5601;
                return "";
            }

            if (string.IsNullOrEmpty(CNPJPrestador))
            {
                msgResultado = string.Format(M5605);
                cResultado = 5605;
                return "";
            }

            string cnpj = CNPJPrestador.Trim();
            //Valida CNPJ
            if (!ValidarCNPJ(CNPJPrestador))
            {
                msgResultado = string.Format(M5606, CNPJPrestador);
                cResultado = 5606;
                return "";
            }

            // Valida a licença
            cResultado = ValidaLicenca(tipoAmbiente, cnpj, licenca, out msgResultado, "CancelarNfse", true);
            if (cResultado > 0)
            {
                return "";
            }

            // padraoNFSe from this lookup decides below which request layout is built.
            cResultado = SelURLv24(cMunicipio, tipoAmbiente, "CancelarNfse", out urlEndpoint, out msgResultado,
                             out tempoEsperaWS, out versaoSoap, out homologacao, out removeAcentos, out removerDeclaracaoXML,
                             out soapActionRequest, out operacao, out tagResposta, out protocoloSeguranca, out validaCertificadoWS,
                             out portaForcada, out padraoNFSe, out escaped, out xmlNameSpace, out xmlNameSpaceCabecalho,
                             out metodoEnvio);


            if (cResultado > 0)
            {
                return "";
            }

            // Certificate codes 0 and 1 continue. The same nomeCertificado, possibly updated here,
            // is passed later to Assinar.
            X509Certificate2 certificado = new X509Certificate2();
            cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref certificado);
            if (cResultado > 1)
            {
                return "";
            }

            // Monta o cabecalho da mensagem de cancelamento
            string msgCabecalho = string.Format(MSGCABEC, xmlNameSpaceCabecalho, versao.Trim());

            // Exactly "GISS" selects the prefixed tipos layout; any other value builds the ABRASF
            // layout.
            if (padraoNFSe == "GISS")
            {   // GISS versão 2.x
                // Parameter values are concatenated as-is without XML escaping, so they must
                // already be XML-safe. numeroNFSe and codigoMunicipio must be non-null because
                // Trim is called on them.
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                msgDados += "<CancelarNfseEnvio xmlns=\"http://www.giss.com.br/cancelar-nfse-envio-v2_04.xsd\" xmlns:tipos=\"http://www.giss.com.br/tipos-v2_04.xsd\">";
                msgDados += "<Pedido>";
                msgDados += "<tipos:InfPedidoCancelamento>";
                msgDados += "<tipos:IdentificacaoNfse>";
                msgDados += "<tipos:Numero>" + numeroNFSe.Trim() + "</tipos:Numero>";
                // Exactly 14 characters after trimming are written as Cnpj; any other length is
                // written as Cpf.
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados += "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                }
                else
                {
                    msgDados += "<tipos:CpfCnpj><tipos:Cpf>" + CNPJPrestador.Trim() + "</tipos:Cpf></tipos:CpfCnpj>";
                }
                // The municipal registration is optional and is omitted when null or empty.
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                }
                msgDados += "<tipos:CodigoMunicipio>" + codigoMunicipio.Trim() + "</tipos:CodigoMunicipio>";
                msgDados += "</tipos:IdentificacaoNfse>";
                // The cancellation code is optional and is omitted when null or empty.
                if (!String.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados += "<tipos:CodigoCancelamento>" + codigoCancelamento.Trim() + "</tipos:CodigoCancelamento>";
                }

                msgDados += "</tipos:InfPedidoCancelamento>";
                msgDados += "</Pedido>";
                msgDados += "</CancelarNfseEnvio>";


                // Assinar is called with empty tag and attribute names, and it returns the signed
                // document text.
                string sigMensagem = Assinar(msgDados, "", "", nomeCertificado,
                            out cResultado, out msgResultado);

                // Assinar reports 5300 on success. Any other code returns an empty string, with
                // Assinar's code and message passed to the caller.
                if (cResultado != 5300)
                {        // 5300 = ASSINATURA DO XML OK
                    return "";
                }

                // If the signature follows </Pedido>, it is moved inside Pedido. For example,
                // "…</Pedido><Signature>S</Signature></CancelarNfseEnvio>" becomes
                // "…<Signature>S</Signature></Pedido></CancelarNfseEnvio>". The first Replace
                // drops that closing tag and the second re-adds it after </Signature>.
                msgDados = sigMensagem.Replace("</Pedido><Signature", "<Signature").Replace("</Signature>", "</Signature></Pedido>");

            }
            else
            {       // ABRASF v2.x
                // In the ABRASF layout only Pedido is signed. The Id is "Cancelamento_" followed
                // by the trimmed CNPJ, and it is the attribute that Assinar uses to locate
                // InfPedidoCancelamento.
                msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<InfPedidoCancelamento Id=\"Cancelamento_" + CNPJPrestador.Trim() + "\">";
                msgDados += "<IdentificacaoNfse>";
                msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                // As in the GISS branch, 14 characters select Cnpj and any other length selects
                // Cpf. Values are not XML-escaped.
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados += "</IdentificacaoNfse>";
                if (!String.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }

                msgDados += "</InfPedidoCancelamento>";
                msgDados += "</Pedido>";

                // Signs the element named InfPedidoCancelamento, identified through its Id
                // attribute.
                string sigMensagem = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado,
                out cResultado, out msgResultado);

                // Stops with Assinar's code unless signing returned 5300.
                if (cResultado != 5300)
                {        // 5300 = ASSINATURA DO XML OK
                    return "";
                }

                // The Replace needs the exact opening tag text written above. The wrapper declares
                // the same default namespace, so Pedido stays in the ABRASF namespace through
                // inheritance.
                msgDados = sigMensagem.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");
                msgDados = "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + msgDados + "</CancelarNfseEnvio>";
            }

            // The envelope is assembled the same way as in the other operations, with CDATA
            // applied to the already signed data when escaped is "true".
            string soapBody = "";
            string x509Cabecalho = msgCabecalho;
            string dadosMensagem = msgDados;
            if (escaped == "true")
            {
                x509Cabecalho = "<![CDATA[" + x509Cabecalho + "]]>";
                dadosMensagem = "<![CDATA[" + dadosMensagem + "]]>";
            }

            if (versaoSoap == "1.1")
                soapBody = string.Format(ENVSOAP11, operacao, xmlNameSpace, x509Cabecalho, dadosMensagem);
            else
                soapBody = string.Format(ENVSOAP12, operacao, xmlNameSpace, x509Cabecalho, dadosMensagem);

            SoapMsgTx = soapBody;

            try
            {
                // Errors are reported as in the other methods; the signed request text remains
                // available through msgDados.
                sqlRetorno = chamaWSTLS(tempoEsperaWS, SoapMsgTx, urlEndpoint, soapActionRequest, certificado, proxy, usuario, senha,
                         out cResultado, out msgResultado, validaCertificadoWS, protocoloSeguranca, tagResposta, escaped, out SoapMsgRx);
            }
            catch (Exception Erro)
            {
                msgResultado = string.Format(M4022, Erro.Message);
                cResultado = 4022;
            }

            // The cancellation reply is parsed for the message list, the canceled note and its
            // timestamp, even after a failed call.
            listaMensagemRetorno = pegaListaMensagemRetorno_v2(sqlRetorno);
            nfseCancelamento = pegaNfseCancelamento(sqlRetorno);
            dataHoraCancelamento = pegaDataHoraCancelamento(sqlRetorno);
            return sqlRetorno;

        }
        #endregion



    }
}
