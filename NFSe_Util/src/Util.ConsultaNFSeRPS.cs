/*
 * Queries a municipal web service for the NFS-e generated from one RPS, given its number, series
 * and type, and returns the service's reply text. The call first checks its inputs and the
 * license. SelURL then supplies the endpoint, the timeout and ehHomologacao. The municipality code
 * selects one branch; branches are tested in order, mostly by substring search in the TabMun*
 * tables. Each branch builds its own request XML, signs it where needed, sends it through a
 * generated SOAP proxy, chamaWSHTTP or a raw HttpWebRequest, and sets cResultado and msgResultado;
 * msgDados returns the request and listaMensagemRetorno the parsed messages.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace NFSe_Util
{
    public partial class Util
    {
        /// <summary>
        /// Every early exit returns an empty string, with the code in cResultado and its text in
        /// msgResultado. Branches that reach a service return the reply even when cResultado
        /// reports an error. tipoAmbiente goes to ValidaLicenca and SelURL. A value of 2 switches
        /// the 2304400 and TabMunGINFES branches to their WSFortalezaHom and WSGinfes proxies, and
        /// the TabMunDirecta branch treats 1 differently from every other value. versao is read
        /// only by branches that write a Versao into their header. proxy, usuario and senha reach
        /// every branch that sends a request.
        /// </summary>
        public string ConsultaNFSeRPS(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados, out int cResultado, out string msgResultado, string CNPJPrestador, string IMPrestador, string numeroRPS, string serieRPS, string tipoRPS, out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca)
        {
            // cabecalho is filled only by branches whose proxy method takes a separate header
            // argument; the others leave it empty and never send it.
            String cabecalho = "";
            String webURL;
            String timeOut;
            String resultadoWS;
            Boolean ehHomologacao;

            // The outputs get empty values before any check, so every early return leaves the
            // caller with defined strings. cResultado is assigned on each exit path, as the
            // language requires for an out parameter.
            msgResultado = "";
            String xmlRetorno = "";

            xmlRetorno = "";
            listaMensagemRetorno = "";

            // Checks run in a fixed order, so a call missing both the municipality and the CNPJ
            // reports only 5601. A null or empty cMunicipio stops before anything else, the
            // license check included.
            if (string.IsNullOrEmpty(cMunicipio))
            {
                msgResultado = String.Format(M5601);
                cResultado = 5601;
                return "";
            }

            // A null or empty CNPJPrestador gives 5605. A string of spaces passes this test and is
            // left for ValidarCNPJ to judge.
            if (string.IsNullOrEmpty(CNPJPrestador))
            {
                msgResultado = String.Format(M5605);
                cResultado = 5605;
                return "";
            }
            // cnpjsemp is the trimmed copy handed to ValidaLicenca. ValidarCNPJ and the request
            // builders below receive CNPJPrestador itself, and the builders trim it again wherever
            // they insert it.
            string cnpjsemp = CNPJPrestador.Trim();

            // A CNPJ rejected by ValidarCNPJ gives 5606, with the rejected value placed in the
            // message text so the caller can see which input failed.
            if (!ValidarCNPJ(CNPJPrestador))
            {
                msgResultado = String.Format(M5606, CNPJPrestador);
                cResultado = 5606;
                return "";
            }

            // ValidaLicenca returns its code directly and writes its own message into
            // msgResultado. Any positive code ends the call at the next test, so the caller
            // receives the license message unchanged and no request is built.
            cResultado = ValidaLicenca(tipoAmbiente, cnpjsemp, licenca, out msgResultado, "ConsultarNfseRPS", true);

            if (cResultado > 0)
            {
                return "";
            }

            // SelURL fills webURL, the timeout text and ehHomologacao for this municipality and
            // environment. The timeout text is later parsed and assigned to Timeout properties,
            // which count milliseconds. Every finally block below reads ehHomologacao. A positive
            // code stops the call here with SelURL's own message.
            cResultado = SelURL(cMunicipio,tipoAmbiente,"ConsultaNFSeRPS",out webURL, out msgResultado, out timeOut, out resultadoWS, out ehHomologacao);
            if (cResultado > 0)
            {
                return "";
            }

            // The table is searched as a string, and a positive position counts as a match. This
            // branch and the next both run before buscaCertNome because they read nomeCertificado
            // as pipe-separated text instead of looking up a certificate. Both return before the
            // certificate code is reached.
            if (TabMunISSWeb.IndexOf(cMunicipio) > 0)
            {
                 // A missing nomeCertificado gives 5406 with an empty detail, since this branch
                 // has no certificate lookup that could supply another value.
                 if (string.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = String.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }

                nomeCertificado = nomeCertificado.Trim();

                // The text is trimmed first, then it must start with CPF|. For example " CPF|u|p"
                // passes once trimmed, while "CNPJ|u|p" gives 5409 here even though the next
                // branch expects exactly that prefix.
                if (nomeCertificado.StartsWith("CPF|"))
                {
                    try
                    {
                        string[] arrayCert = nomeCertificado.Split('|');
                        // Splitting on '|' must give at least three parts. "CPF|u|p" gives [CPF,
                        // u, p] and passes. "CPF|u" gives two parts and returns 5407 with the full
                        // text in the message. Parts after the third are ignored.
                        if (arrayCert.Length < 3)
                        {
                            msgResultado = String.Format(M5407, nomeCertificado);
                            cResultado = 5407;
                            return "";
                        }
                        string usuariows = arrayCert[1].Trim();
                        String senhaws = arrayCert[2].Trim();
                    }
                    catch (Exception e)
                    {
                        // Any exception raised while splitting becomes 5406. The original
                        // nomeCertificado and the exception message are appended in brackets, so
                        // the caller can locate the bad value.
                        msgResultado = String.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + e.Message + "]");
                        cResultado = 5406;
                        return "";
                    }
                }
                else
                {
                    msgResultado = String.Format(M5409, nomeCertificado);
                    cResultado = 5409;
                    return "";
                }

                String mensagem = "";
                mensagem = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:web=\"http://webservices.sil.com/\"><soapenv:Header/><soapenv:Body><web:urlNfd>";
                mensagem += "<codigoMunicipio>{0}</codigoMunicipio><numeroNfd>{1}</numeroNfd><serieNfd>{2}</serieNfd><inscricaoMunicipal>{3}</inscricaoMunicipal>";
                mensagem += "</web:urlNfd></soapenv:Body></soapenv:Envelope>";
                // The template holds the placeholders {0} to {3} and no other braces, so
                // String.Format fills them in order with trimmed values. cMunicipio goes into
                // codigoMunicipio, numeroRPS into numeroNfd, serieRPS into serieNfd and
                // IMPrestador into inscricaoMunicipal. A null value for any of these throws
                // outside any try and leaves the method. tipoRPS is not sent by this branch.
                mensagem = String.Format(mensagem, cMunicipio.Trim(), numeroRPS.Trim(), serieRPS.Trim(), IMPrestador.Trim());

                // msgDados carries the complete SOAP envelope back to the caller, so the caller
                // sees exactly the text handed to chamaWSHTTP.
                msgDados = mensagem;
                String soapAction = "\"http://webservices.sil.com/WSUtil/urlNfdRequest\"";
                // These two municipality codes receive an empty quoted SOAPAction instead of the
                // urlNfdRequest action. Every other code in the table gets the action string
                // assigned above.
                if ((cMunicipio == "3205002")||(cMunicipio == "3551702"))
                {
                    soapAction = "\"\"";
                }
                // chamaWSHTTP posts the envelope and sets cResultado and msgResultado itself. Its
                // reply is returned as it came back, with no ExtSoapBody step and no message
                // parsing, so listaMensagemRetorno stays empty for this branch.
                xmlRetorno = chamaWSHTTP(timeOut, msgDados, webURL, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                return xmlRetorno;
            }

            // The TabMunSimplISS branch also takes credentials from nomeCertificado. It requires
            // the CNPJ| prefix instead of CPF|, and it sends the parsed user and password inside
            // the request as P1 and P2.
            if (TabMunSimplISS.IndexOf(cMunicipio) > 0)
            {
                // usuariows and senhaws are declared outside the try, so the values parsed from
                // nomeCertificado remain in scope when the envelope is built further down.
                String usuariows = "";
                String senhaws = "";

                if (string.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = String.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }

                nomeCertificado = nomeCertificado.Trim();

                // Parsing mirrors the previous branch. "CNPJ|user|pw" splits into three parts and
                // yields user and pw after trimming. Fewer than three parts gives 5407, and any
                // other prefix gives 5410 instead of 5409.
                if (nomeCertificado.StartsWith("CNPJ|"))
                {
                    try
                    {
                        string[] arrayCert = nomeCertificado.Split('|');
                        if (arrayCert.Length < 3)
                        {
                            msgResultado = String.Format(M5407, nomeCertificado);
                            cResultado = 5407;
                            return "";
                        }
                        usuariows = arrayCert[1].Trim();
                        senhaws = arrayCert[2].Trim();
                    }
                    catch (Exception e)
                    {
                        msgResultado = String.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + e.Message + "]");
                        cResultado = 5406;
                        return "";
                    }
                }
                else
                {
                    msgResultado = String.Format(M5410, nomeCertificado);
                    cResultado = 5410;
                    return "";
                }

                String mensagem = "";
                mensagem = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:sis=\"http://www.sistema.com.br/Sistema.Ws.Nfse\" xmlns:nfse=\"http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd\" xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\" xmlns:sis1=\"http://www.sistema.com.br/Sistema.Ws.Nfse.Cn\">";
                mensagem += "<soapenv:Header/><soapenv:Body>";
                mensagem += "<sis:ConsultarNfsePorRps><sis:ConsultarNfseRpsEnvio>";
                // IdentificacaoRps takes the trimmed number, series and type in that order.
                // tipoRPS is required here, and a null value would throw outside any try.
                mensagem += String.Format("<nfse:IdentificacaoRps><nfse:Numero>{0}</nfse:Numero><nfse:Serie>{1}</nfse:Serie><nfse:Tipo>{2}</nfse:Tipo></nfse:IdentificacaoRps>", numeroRPS.Trim(), serieRPS.Trim(), tipoRPS.Trim());
                mensagem += String.Format("<nfse:Prestador><nfse:Cnpj>{0}</nfse:Cnpj>", CNPJPrestador.Trim());

                // InscricaoMunicipal is written only for a non-empty IMPrestador, so Prestador may
                // carry the CNPJ alone. Most other branches below follow the same rule.
                if (!string.IsNullOrEmpty(IMPrestador))
                {
                    mensagem += String.Format("<nfse:InscricaoMunicipal>{0}</nfse:InscricaoMunicipal>", IMPrestador.Trim());
                }
                mensagem += "</nfse:Prestador></sis:ConsultarNfseRpsEnvio>";
                // SecurityElement.Escape replaces the XML special characters in the credentials. A
                // password such as a<b&c is sent as a&lt;b&amp;c, so it is read as text and does
                // not open new markup in the envelope.
                mensagem += String.Format("<sis:pParam><sis1:P1>{0}</sis1:P1><sis1:P2>{1}</sis1:P2></sis:pParam>", System.Security.SecurityElement.Escape(usuariows), System.Security.SecurityElement.Escape(senhaws));
                mensagem += "</sis:ConsultarNfsePorRps></soapenv:Body></soapenv:Envelope>";
                // msgDados receives only the SOAP body extracted by ExtSoapBody. The full envelope
                // is what chamaWSHTTP sends below, so the caller sees the body, not the exact text
                // on the wire.
                msgDados = ExtSoapBody(mensagem);
               
                String soapAction = "\"http://www.sistema.com.br/Sistema.Ws.Nfse/INfseService/ConsultarNfsePorRps\"";

                xmlRetorno = chamaWSHTTP(timeOut, mensagem, webURL, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                // The reply is reduced to its SOAP body before pegaListaMensagemRetorno reads it,
                // and that body is also what the caller gets back.
                xmlRetorno = ExtSoapBody(xmlRetorno);

                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                return xmlRetorno;
            }
            
            // buscaCertNome fills the empty certificate object through its ref parameter and may
            // also rewrite nomeCertificado. Results 0 and 1 both continue; only a code above 1
            // stops the call with the lookup's message. Branches below that attach a client
            // certificate use this object. The signing branches pass the possibly rewritten
            // nomeCertificado on to Assinar.
            X509Certificate2 cert = new X509Certificate2();
            cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref cert);
            if (cResultado > 1)
            {
                return "";
            }

            // From here each branch creates a generated SOAP proxy or a raw request for this call
            // only, points it at webURL from SelURL and, in most branches, attaches the
            // certificate found above through ClientCertificates.
            if (TabMunpBH.IndexOf(cMunicipio) > 0)
            {              

                WSNFSe.NfseWSService ws = new WSNFSe.NfseWSService();
                ws.Url = webURL;
                ws.ClientCertificates.Add(cert);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    // WebProxy(proxy, true) bypasses the proxy for local addresses. Credentials are
                    // attached only when a user name is given. The same shape repeats in every
                    // branch below.
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                // The timeout text is parsed as milliseconds. The parse runs before the try, so a
                // non-numeric timeOut throws FormatException out of this method instead of setting
                // a result code. The same holds in the other proxy branches, which parse at the
                // same point.
                ws.Timeout = Int32.Parse(timeOut);

                // ServicePointManager settings are static and apply to every later request in the
                // process, not only to this call. This branch turns Expect100Continue on, while
                // several raw-HTTP branches turn it off, so its current value depends on which
                // branch ran last. Assigning SecurityProtocol replaces the whole set of enabled
                // protocols with TLS 1.2 alone.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.DefaultConnectionLimit = 9999;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    // The header is a separate XML document passed as the first argument of the
                    // proxy call. It declares version 1.00 both as an attribute and in
                    // versaoDados.
                    cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"1.00\"><versaoDados>1.00</versaoDados></cabecalho>";

                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    // The body sets the default namespace on its root, so each child element
                    // without a prefix belongs to that namespace.
                    msgDados += "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                    msgDados += "<IdentificacaoRps>";
                    msgDados += "<Numero>" + numeroRPS.Trim() + "</Numero>";
                    msgDados += "<Serie>" + serieRPS.Trim() + "</Serie>";
                    msgDados += "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
                    msgDados += "</IdentificacaoRps>";
                    msgDados += "<Prestador>";
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!string.IsNullOrEmpty(IMPrestador)) {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    msgDados += "</ConsultarNfseRpsEnvio>";

                    // Success here only means that the service returned some text. A non-empty
                    // reply gives 5000 even if it holds the service's own error list, which
                    // pegaListaMensagemRetorno extracts afterwards. A null or empty reply becomes
                    // "" with 5018.
                    xmlRetorno = ws.ConsultarNfsePorRps(cabecalho, msgDados);
     
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = String.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException e)
                {
                    // A TimeoutException gives 5015 with the timeout setting and the exception
                    // message; the CryptographicException case below gives 5016. Both catches must
                    // stay before the general one. The general catch handles everything else
                    // through trataConectividade, which returns the message and sets the code
                    // through its out parameter.
                    msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    // This removes ignoreCertCallback from the process-wide validation callback
                    // whenever ehHomologacao is false, whether the call succeeded or threw.
                    // Removing a delegate that is not subscribed leaves the invocation list as it
                    // was.
                    if (!ehHomologacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                // Messages are parsed even after a failure, when xmlRetorno may still be the empty
                // string set at the top, so pegaListaMensagemRetorno must accept "".
                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                return xmlRetorno;
            }

            // The TabMunISSNET branch sends no separate header. Its body puts a tc prefix on the
            // typed child elements, and its proxy method takes the data XML alone.
            if (TabMunISSNET.IndexOf(cMunicipio) > 0)
            {

                WSISSDigital.Servicos ws = new WSISSDigital.Servicos();
                ws.Url = webURL;
                ws.ClientCertificates.Add(cert);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = Int32.Parse(timeOut);

                // TLS 1.2 is forced process-wide before the call, as in the other proxy branches.
                // This branch does not set Expect100Continue, so it inherits whatever an earlier
                // call left.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseRpsEnvio xmlns=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_nfse_rps_envio.xsd\" xmlns:tc=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd\" xmlns:ts=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_simples.xsd\">";
                    msgDados += "<IdentificacaoRps>";
                    msgDados += "<tc:Numero>" + numeroRPS.Trim() + "</tc:Numero>";
                    msgDados += "<tc:Serie>" + serieRPS.Trim() + "</tc:Serie>";
                    msgDados += "<tc:Tipo>" + tipoRPS.Trim() + "</tc:Tipo>";
                    msgDados += "</IdentificacaoRps>";
                    msgDados += "<Prestador>";
                    // The CpfCnpj choice depends on length after trimming. A 14-character value
                    // such as 12345678000199 goes into tc:Cnpj. Any other length, for example an
                    // 11-digit value, goes into tc:Cpf.
                    if (CNPJPrestador.Trim().Length == 14)
                    {
                        msgDados += "<tc:CpfCnpj><tc:Cnpj>" + CNPJPrestador.Trim() + "</tc:Cnpj></tc:CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<tc:CpfCnpj><tc:Cpf>" + CNPJPrestador.Trim() + "</tc:Cpf></tc:CpfCnpj>";
                    }
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<tc:InscricaoMunicipal>" + IMPrestador.Trim() + "</tc:InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    msgDados += "</ConsultarNfseRpsEnvio>";

                    // This proxy method takes only the data XML. The reply is judged as above: any
                    // text gives 5000, and an empty reply gives 5018.
                    xmlRetorno = ws.ConsultarNFSePorRPS(msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = String.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException e)
                {
                    msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!ehHomologacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                return xmlRetorno;
            }

            // Code 2927408 is matched by exact equality rather than a table search. Its request is
            // a plain body with unprefixed children and no signature, sent through a
            // single-argument proxy method.
            if (cMunicipio=="2927408")
            {
                WSSalvadorConsultaNfseRPS.ConsultaNfseRPS ws = new WSSalvadorConsultaNfseRPS.ConsultaNfseRPS();
                ws.Url = webURL;
                ws.ClientCertificates.Add(cert);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = Int32.Parse(timeOut);

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                    msgDados += "<IdentificacaoRps>";
                    msgDados += "<Numero>" + numeroRPS.Trim() + "</Numero>";
                    msgDados += "<Serie>" + serieRPS.Trim() + "</Serie>";
                    msgDados += "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
                    msgDados += "</IdentificacaoRps>";
                    msgDados += "<Prestador>";
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    msgDados += "</ConsultarNfseRpsEnvio>";

                    // The generated proxy receives the whole body string, XML declaration
                    // included, and its reply string becomes the return value unchanged.
                    xmlRetorno = ws.ConsultarNfseRPS(msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = String.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException e)
                {
                    msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!ehHomologacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                return xmlRetorno;
            }

            // Code 3304557 is also matched exactly. It sends the same unsigned body as the 2927408
            // branch; only the proxy class and the method name differ.
            if (cMunicipio == "3304557")
            {
                WSCarioca.Nfse ws = new WSCarioca.Nfse();
                ws.Url = webURL;
                ws.ClientCertificates.Add(cert);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = Int32.Parse(timeOut);

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                    msgDados += "<IdentificacaoRps>";
                    msgDados += "<Numero>" + numeroRPS.Trim() + "</Numero>";
                    msgDados += "<Serie>" + serieRPS.Trim() + "</Serie>";
                    msgDados += "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
                    msgDados += "</IdentificacaoRps>";
                    msgDados += "<Prestador>";
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    msgDados += "</ConsultarNfseRpsEnvio>";

                    xmlRetorno = ws.ConsultarNfsePorRps(msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = String.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException e)
                {
                    msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!ehHomologacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                return xmlRetorno;
            }            

            // Code 2304400 chooses between two generated proxies. tipoAmbiente 2 uses
            // WSFortalezaHom and returns inside that block. Any other value, 1 included, falls
            // through to WSFortalezaProd below. Both halves build the same signed request, so a
            // change to the layout must be made in both.
            if (cMunicipio == "2304400")
            {
                if (tipoAmbiente == 2)
                {

                    WSFortalezaHom.ServiceGinfesImplServiceService ws = new WSFortalezaHom.ServiceGinfesImplServiceService();
                    ws.Url = webURL;
                    ws.ClientCertificates.Add(cert);
                    if (!string.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        ws.Proxy = myProxy;
                    }
                    ws.Timeout = Int32.Parse(timeOut);

                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        // The header is a version 3 document with the ns2 prefix in its own
                        // namespace. The body uses a default namespace for its root and the tipos
                        // prefix on each leaf element.
                        cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";

                        msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                        msgDados += "<ConsultarNfseRpsEnvio xmlns:tipos=\"http://www.ginfes.com.br/tipos_v03.xsd\" xmlns=\"http://www.ginfes.com.br/servico_consultar_nfse_rps_envio_v03.xsd\">";
                        msgDados += "<IdentificacaoRps>";
                        msgDados += "<tipos:Numero>" + numeroRPS.Trim() + "</tipos:Numero>";
                        msgDados += "<tipos:Serie>" + serieRPS.Trim() + "</tipos:Serie>";
                        msgDados += "<tipos:Tipo>" + tipoRPS.Trim() + "</tipos:Tipo>";
                        msgDados += "</IdentificacaoRps>";
                        msgDados += "<Prestador>";
                        msgDados += "<tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                        if (!string.IsNullOrEmpty(IMPrestador))
                        {
                            msgDados += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                        }
                        msgDados += "</Prestador>";
                        msgDados += "</ConsultarNfseRpsEnvio>";

                        // Assinar replaces msgDados with the signed XML, so the caller receives
                        // the signed text. The service is called only when Assinar reports 5300.
                        // On any other code no request is sent, xmlRetorno stays "", and
                        // cResultado and msgResultado keep Assinar's values up to the return.
                        msgDados = Assinar(msgDados, "", "", nomeCertificado, out cResultado, out msgResultado);
                        if (cResultado == 5300)
                        {
                            // ConsultarNfsePorRpsV3 takes the header first and the signed body
                            // second. The reply is then judged like the other branches.
                            xmlRetorno = ws.ConsultarNfsePorRpsV3(cabecalho, msgDados);
                            if (string.IsNullOrEmpty(xmlRetorno))
                            {
                                xmlRetorno = "";
                                msgResultado = String.Format(M5018, xmlRetorno);
                                cResultado = 5018;
                            }
                            else
                            {
                                msgResultado = String.Format(M5000);
                                cResultado = 5000;
                            }
                        }
                    }
                    catch (TimeoutException e)
                    {
                        msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException e)
                    {
                        msgResultado = String.Format(M5016, e.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally
                    {
                        if (!ehHomologacao)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }

                    // The homologation block returns here, so the production code below runs only
                    // for other tipoAmbiente values.
                    listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                    return xmlRetorno;
   
                }

                // Production proxy for 2304400, set up exactly like the block above. The request
                // is built by a separate copy of the same code, so the two copies need to change
                // together.
                WSFortalezaProd.ServiceGinfesImplServiceService ws1 = new WSFortalezaProd.ServiceGinfesImplServiceService();

                ws1.Url = webURL;
                ws1.ClientCertificates.Add(cert);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws1.Proxy = myProxy;
                }
                ws1.Timeout = Int32.Parse(timeOut);

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";

                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseRpsEnvio xmlns:tipos=\"http://www.ginfes.com.br/tipos_v03.xsd\" xmlns=\"http://www.ginfes.com.br/servico_consultar_nfse_rps_envio_v03.xsd\">";
                    msgDados += "<IdentificacaoRps>";
                    msgDados += "<tipos:Numero>" + numeroRPS.Trim() + "</tipos:Numero>";
                    msgDados += "<tipos:Serie>" + serieRPS.Trim() + "</tipos:Serie>";
                    msgDados += "<tipos:Tipo>" + tipoRPS.Trim() + "</tipos:Tipo>";
                    msgDados += "</IdentificacaoRps>";
                    msgDados += "<Prestador>";
                    msgDados += "<tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    msgDados += "</ConsultarNfseRpsEnvio>";

                    msgDados = Assinar(msgDados, "", "", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado == 5300)
                    {
                        xmlRetorno = ws1.ConsultarNfsePorRpsV3(cabecalho, msgDados);
                        if (string.IsNullOrEmpty(xmlRetorno))
                        {
                            xmlRetorno = "";
                            msgResultado = String.Format(M5018, xmlRetorno);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                }
                catch (TimeoutException e)
                {
                    msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!ehHomologacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                return xmlRetorno;

            }

            // TabMunGINFES_SJC is tested before TabMunGINFES, so a code present in both tables
            // takes this branch. Unlike the GINFES branches, it uses a single proxy for every
            // environment and a header in a default namespace.
            if (TabMunGINFES_SJC.IndexOf(cMunicipio) > 0)
            {
                WSjoseense.NotaFiscalSoap ws = new WSjoseense.NotaFiscalSoap();
                ws.Url = webURL;
                ws.ClientCertificates.Add(cert);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = Int32.Parse(timeOut);

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho versao=\"3\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><versaoDados>3</versaoDados></cabecalho>";

                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseRpsEnvio xmlns=\"http:/www.abrasf.org.br/nfse.xsd\">";
                    msgDados += "<IdentificacaoRps>";
                    msgDados += "<Numero>" + numeroRPS.Trim() + "</Numero>";
                    msgDados += "<Serie>" + serieRPS.Trim() + "</Serie>";
                    msgDados += "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
                    msgDados += "</IdentificacaoRps>";
                    msgDados += "<Prestador>";
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    msgDados += "</ConsultarNfseRpsEnvio>";

                    // Signing and the 5300 gate work as in the 2304400 branch. Without 5300 no
                    // call is made, and Assinar's code is returned with an empty reply.
                    msgDados = Assinar(msgDados, "", "", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado == 5300)
                    {
                        xmlRetorno = ws.ConsultarNfsePorRpsV3(cabecalho, msgDados);
                        if (string.IsNullOrEmpty(xmlRetorno))
                        {
                            xmlRetorno = "";
                            msgResultado = String.Format(M5018, xmlRetorno);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                }
                catch (TimeoutException e)
                {
                    msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!ehHomologacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                return xmlRetorno;

            }

            // TabMunGINFES splits by environment like 2304400. tipoAmbiente 2 uses WSGinfes and
            // returns inside the block; other values continue to WSGinfesProd.
            if (TabMunGINFES.IndexOf(cMunicipio) > 0)
            {
                if (tipoAmbiente == 2)
                {

                    WSGinfes.ServiceGinfesImplService ws3 = new WSGinfes.ServiceGinfesImplService();
                    ws3.Url = webURL;
                    ws3.ClientCertificates.Add(cert);
                    if (!string.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        ws3.Proxy = myProxy;
                    }
                    ws3.Timeout = Int32.Parse(timeOut);

                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";

                        msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                        msgDados += "<ConsultarNfseRpsEnvio xmlns:tipos=\"http://www.ginfes.com.br/tipos_v03.xsd\" xmlns=\"http://www.ginfes.com.br/servico_consultar_nfse_rps_envio_v03.xsd\">";
                        msgDados += "<IdentificacaoRps>";
                        msgDados += "<tipos:Numero>" + numeroRPS.Trim() + "</tipos:Numero>";
                        msgDados += "<tipos:Serie>" + serieRPS.Trim() + "</tipos:Serie>";
                        msgDados += "<tipos:Tipo>" + tipoRPS.Trim() + "</tipos:Tipo>";
                        msgDados += "</IdentificacaoRps>";
                        msgDados += "<Prestador>";
                        msgDados += "<tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                        if (!string.IsNullOrEmpty(IMPrestador))
                        {
                            msgDados += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                        }
                        msgDados += "</Prestador>";
                        msgDados += "</ConsultarNfseRpsEnvio>";

                        // Signing replaces msgDados before the call, and only a 5300 result lets
                        // the request go out.
                        msgDados = Assinar(msgDados, "", "", nomeCertificado, out cResultado, out msgResultado);
                        if (cResultado == 5300)
                        {
                            xmlRetorno = ws3.ConsultarNfsePorRpsV3(cabecalho, msgDados);
                            if (string.IsNullOrEmpty(xmlRetorno))
                            {
                                xmlRetorno = "";
                                msgResultado = String.Format(M5018, xmlRetorno);
                                cResultado = 5018;
                            }
                            else
                            {
                                msgResultado = String.Format(M5000);
                                cResultado = 5000;
                            }
                        }
                    }
                    catch (TimeoutException e)
                    {
                        msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException e)
                    {
                        msgResultado = String.Format(M5016, e.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally
                    {
                        if (!ehHomologacao)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }

                    listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                    return xmlRetorno;

                }


                //
                // Producao
                //

                WSGinfesProd.ServiceGinfesImplService ws4 = new WSGinfesProd.ServiceGinfesImplService();

                // The production proxy takes the same signed v03 request as the homologation
                // block. Only the generated class differs, and the URL still comes from SelURL.
                ws4.Url = webURL;
                ws4.ClientCertificates.Add(cert);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws4.Proxy = myProxy;
                }
                ws4.Timeout = Int32.Parse(timeOut);

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";

                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseRpsEnvio xmlns:tipos=\"http://www.ginfes.com.br/tipos_v03.xsd\" xmlns=\"http://www.ginfes.com.br/servico_consultar_nfse_rps_envio_v03.xsd\">";
                    msgDados += "<IdentificacaoRps>";
                    msgDados += "<tipos:Numero>" + numeroRPS.Trim() + "</tipos:Numero>";
                    msgDados += "<tipos:Serie>" + serieRPS.Trim() + "</tipos:Serie>";
                    msgDados += "<tipos:Tipo>" + tipoRPS.Trim() + "</tipos:Tipo>";
                    msgDados += "</IdentificacaoRps>";
                    msgDados += "<Prestador>";
                    msgDados += "<tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    msgDados += "</ConsultarNfseRpsEnvio>";

                    msgDados = Assinar(msgDados, "", "", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado == 5300)
                    {
                        xmlRetorno = ws4.ConsultarNfsePorRpsV3(cabecalho, msgDados);
                        if (string.IsNullOrEmpty(xmlRetorno))
                        {
                            xmlRetorno = "";
                            msgResultado = String.Format(M5018, xmlRetorno);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                }
                catch (TimeoutException e)
                {
                    msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!ehHomologacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                return xmlRetorno;

            }

            if (cMunicipio == "4106902") //Curitiba
            {
                // This branch uses a generic entry point: RecepcionarXml receives the operation
                // name as its first argument and the unsigned body as its second.
                WSCuritiba.WSNFSeV1001 ws = new WSCuritiba.WSNFSeV1001();
                ws.Url = webURL;
                ws.ClientCertificates.Add(cert);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = Int32.Parse(timeOut);

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseRpsEnvio xmlns=\"http://isscuritiba.curitiba.pr.gov.br/iss/nfse.xsd\">";
                    msgDados += "<IdentificacaoRps>";
                    msgDados += "<Numero>" + numeroRPS.Trim() + "</Numero>";
                    msgDados += "<Serie>" + serieRPS.Trim() + "</Serie>";
                    msgDados += "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
                    msgDados += "</IdentificacaoRps>";
                    msgDados += "<Prestador>";
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    msgDados += "</ConsultarNfseRpsEnvio>";

                    xmlRetorno = ws.RecepcionarXml("ConsultarNfsePorRps", msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = String.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException e)
                {
                    msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!ehHomologacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                return xmlRetorno;
            }

            if (cMunicipio == "3550308") //Sao Paulo
            {
                WSPaulista.LoteNFe ws = new WSPaulista.LoteNFe();
                ws.Url = webURL;
                ws.ClientCertificates.Add(cert);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = Int32.Parse(timeOut);

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {

                    // This request uses a different layout from the IdentificacaoRps branches. A
                    // PedidoConsultaNFe root holds a Cabecalho that carries versao as an attribute
                    // and the CNPJ as sender, followed by a Detalhe that holds the RPS key.
                    string Cab = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><p1:PedidoConsultaNFe xmlns:p1=\"http://www.prefeitura.sp.gov.br/nfe\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">";
                    // versao is trimmed into the Versao attribute and parsed as an integer at the
                    // call below. Int32.Parse accepts surrounding spaces, so " 1 " yields
                    // attribute 1 and argument 1.
                    Cab += "<Cabecalho Versao=\"" + versao.Trim() + "\">";
                    Cab += "<CPFCNPJRemetente><CNPJ>" + CNPJPrestador.Trim() + "</CNPJ></CPFCNPJRemetente>";
                    Cab += "</Cabecalho>";

                    //
                    //Monta o msgDados
                    //        

                    msgDados = Cab;
                    msgDados += "<Detalhe>";
                    msgDados += "<ChaveRPS>";
                    // InscricaoPrestador is always written, so this layout needs IMPrestador. A
                    // null value throws inside the try and is reported by trataConectividade
                    // through the general catch.
                    msgDados += "<InscricaoPrestador>" + IMPrestador.Trim() + "</InscricaoPrestador>";
                    // SerieRPS is optional in this key and is left out for a null or empty
                    // serieRPS. NumeroRPS is always written after it.
                    if (!string.IsNullOrEmpty(serieRPS))
                    {
                        msgDados += "<SerieRPS>" + serieRPS.Trim() + "</SerieRPS>";
                    }
                    msgDados += "<NumeroRPS>" + numeroRPS.Trim() + "</NumeroRPS>";
                    msgDados += "</ChaveRPS>";
                    msgDados += "</Detalhe>";

                    msgDados += "</p1:PedidoConsultaNFe>";

                    // The whole PedidoConsultaNFe document is signed. Any result other than 5300
                    // returns "" from inside the try. The finally block still runs, and
                    // listaMensagemRetorno stays empty because the parse at the end is skipped.
                    msgDados = Assinar(msgDados, "", "", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300)
                    {
                        return "";
                    }

                    // The version is parsed inside the try here, so a non-numeric versao reaches
                    // the general catch and becomes a trataConectividade result instead of leaving
                    // the method as an exception.
                    xmlRetorno = ws.ConsultaNFe(Int32.Parse(versao), msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = String.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException e)
                {
                    msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!ehHomologacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                return xmlRetorno;
            }

            if (cMunicipio == "4202404") //Blumenau
            {
                // Same layout, signing and version handling as the previous branch; only the proxy
                // class and the p1 namespace differ.
                WSBlu.LoteNFe ws = new WSBlu.LoteNFe();
                ws.Url = webURL;
                ws.ClientCertificates.Add(cert);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = Int32.Parse(timeOut);

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {

                    string Cab = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><p1:PedidoConsultaNFe xmlns:p1=\"http://nfse.blumenau.sc.gov.br\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">";
                    Cab += "<Cabecalho Versao=\"" + versao.Trim() + "\">";
                    Cab += "<CPFCNPJRemetente><CNPJ>" + CNPJPrestador.Trim() + "</CNPJ></CPFCNPJRemetente>";
                    Cab += "</Cabecalho>";

                    //
                    //Monta o msgDados
                    //        

                    msgDados = Cab;
                    msgDados += "<Detalhe>";
                    msgDados += "<ChaveRPS>";
                    msgDados += "<InscricaoPrestador>" + IMPrestador.Trim() + "</InscricaoPrestador>";
                    if (!string.IsNullOrEmpty(serieRPS))
                    {
                        msgDados += "<SerieRPS>" + serieRPS.Trim() + "</SerieRPS>";
                    }
                    msgDados += "<NumeroRPS>" + numeroRPS.Trim() + "</NumeroRPS>";
                    msgDados += "</ChaveRPS>";
                    msgDados += "</Detalhe>";

                    msgDados += "</p1:PedidoConsultaNFe>";

                    msgDados = Assinar(msgDados, "", "", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300)
                    {
                        return "";
                    }

                    xmlRetorno = ws.ConsultaNFe(Int32.Parse(versao), msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = String.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException e)
                {
                    msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!ehHomologacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                return xmlRetorno;
            }

            if (cMunicipio == "2611606")
            {
                // Code 2611606 sends the unsigned plain body through a single-argument proxy
                // method, like the 2927408 branch.
                WSRecife.Nfse_v01 ws = new WSRecife.Nfse_v01();
                ws.Url = webURL;
                ws.ClientCertificates.Add(cert);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = Int32.Parse(timeOut);

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                    msgDados += "<IdentificacaoRps>";
                    msgDados += "<Numero>" + numeroRPS.Trim() + "</Numero>";
                    msgDados += "<Serie>" + serieRPS.Trim() + "</Serie>";
                    msgDados += "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
                    msgDados += "</IdentificacaoRps>";
                    msgDados += "<Prestador>";
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    msgDados += "</ConsultarNfseRpsEnvio>";

                    xmlRetorno = ws.ConsultarNfsePorRps(msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = String.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException e)
                {
                    msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!ehHomologacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                return xmlRetorno;
            }

            if (TabMunTiplan.IndexOf(cMunicipio) > 0)
            {
                // Every member of TabMunTiplan uses one proxy class and the same unsigned plain
                // body. Only the URL, which SelURL supplies per municipality, differs.
                WSTiplan.Nfse ws = new WSTiplan.Nfse();
                ws.Url = webURL;
                ws.ClientCertificates.Add(cert);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = Int32.Parse(timeOut);

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                    msgDados += "<IdentificacaoRps>";
                    msgDados += "<Numero>" + numeroRPS.Trim() + "</Numero>";
                    msgDados += "<Serie>" + serieRPS.Trim() + "</Serie>";
                    msgDados += "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
                    msgDados += "</IdentificacaoRps>";
                    msgDados += "<Prestador>";
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    msgDados += "</ConsultarNfseRpsEnvio>";

                    xmlRetorno = ws.ConsultarNfsePorRps(msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = String.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException e)
                {
                    msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!ehHomologacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                return xmlRetorno;
            }


            if (TabMunWebISS.IndexOf(cMunicipio) > 0)
            {
                WSWebISS.NfseServices ws = new WSWebISS.NfseServices();
                ws.Url = webURL;
                ws.ClientCertificates.Add(cert);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = Int32.Parse(timeOut);

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    // The TabMunWebISS header and body use a namespace without the .xsd ending
                    // that the TabMunpBH branch uses, so the two branches' strings are not
                    // interchangeable.
                    cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse\" versao=\"1.00\"><versaoDados>1.00</versaoDados></cabecalho>";

                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse\">";
                    msgDados += "<IdentificacaoRps>";
                    msgDados += "<Numero>" + numeroRPS.Trim() + "</Numero>";
                    msgDados += "<Serie>" + serieRPS.Trim() + "</Serie>";
                    msgDados += "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
                    msgDados += "</IdentificacaoRps>";
                    msgDados += "<Prestador>";
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    msgDados += "</ConsultarNfseRpsEnvio>";

                    xmlRetorno = ws.ConsultarNfsePorRps(cabecalho, msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = String.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException e)
                {
                    msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!ehHomologacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                return xmlRetorno;
            }


            if (cMunicipio == "1501402")
            {
                // Code 1501402 uses a lote-style request: a Cabecalho with a numeric city code,
                // sender and version, then a Lote holding one RPSConsulta. The body is signed and
                // sent through the SIAT proxy, and the reply is parsed with
                // pegaListaMensagemRetorno2.
                SIAT.LoteRpsService ws = new SIAT.LoteRpsService();
                ws.Url = webURL;
                ws.ClientCertificates.Add(cert);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = Int32.Parse(timeOut);
                
                // codCidade maps the municipality code to the numeric city code written into the
                // Cabecalho. Any code not listed falls back to 9999. The same table is repeated in
                // the TabMunDFS branch, so a new entry must be added in both places.
                String codCidade;
                if (cMunicipio == "1501402")
                {
                    codCidade = "427";
                }
                else if (cMunicipio == "2211001")
                {
                    codCidade = "1219";
                }
                else if (cMunicipio == "3509502")
                {
                    codCidade = "6291";
                }
                else if (cMunicipio == "5002704")
                {
                    codCidade = "9051";
                }
                else if (cMunicipio == "3170206")
                {
                    codCidade = "5403";
                }
                else if (cMunicipio == "3303500")
                {
                    codCidade = "5869";
                }
                else if (cMunicipio == "2111300")
                {
                    codCidade = "921";
                }
                else if (cMunicipio == "3552205")
                {
                    codCidade = "7145";
                }
                else
                {
                    codCidade = "9999";
                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    msgDados = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\" ?>";
                    msgDados += "<ns1:ReqConsultaNFSeRPS xmlns:ns1=\"http://localhost:8080/WsNFe2/lote\" xmlns:tipos=\"http://localhost:8080/WsNFe2/tp\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://localhost:8080/WsNFe2/lote http://localhost:8080/WsNFe2/xsd/ReqConsultaNFSeRPS.xsd\">";
                    msgDados += "<Cabecalho>";
                    msgDados += "<CodCidade>" + codCidade + "</CodCidade>";
                    msgDados += "<CPFCNPJRemetente>" + CNPJPrestador.Trim() + "</CPFCNPJRemetente>";
                    msgDados += "<transacao>true</transacao>";
                    msgDados += "<Versao>" + versao.Trim() + "</Versao>";
                    msgDados += "</Cabecalho>";
                    // The Lote Id is a fixed literal. The RPS Id is built from the trimmed number,
                    // so numeroRPS " 15 " gives Id rps_15 and NumeroRPS 15.
                    msgDados += "<Lote Id=\"lote_1ABCDZ\">";
                    msgDados += "<RPSConsulta><RPS Id=\"rps_" + numeroRPS.Trim() + "\">";
                    msgDados += "<InscricaoMunicipalPrestador>" + IMPrestador.Trim() + "</InscricaoMunicipalPrestador>";
                    msgDados += "<NumeroRPS>" + numeroRPS.Trim() + "</NumeroRPS>";
                    msgDados += "<SeriePrestacao>" + serieRPS.Trim() + "</SeriePrestacao>";
                    msgDados += "</RPS></RPSConsulta>";
                    msgDados += "</Lote>";
                    msgDados += "</ns1:ReqConsultaNFSeRPS>";

                    // Assinar receives the element name Lote and the attribute name Id, which
                    // match the Lote element built above, instead of the empty arguments the v03
                    // branches pass. Anything but 5300 returns "" before a request is sent.
                    msgDados = Assinar(msgDados, "Lote", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300)
                    {
                        return "";
                    }

                    // The signed lote goes through consultarNFSeRps and is judged only on whether
                    // text came back.
                    xmlRetorno = ws.consultarNFSeRps(msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = String.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException e)
                {
                    msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!ehHomologacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                // This reply layout is read with pegaListaMensagemRetorno2, which the TabMunDFS
                // and TabMunDSF branches also use.
                listaMensagemRetorno = pegaListaMensagemRetorno2(xmlRetorno);
                return xmlRetorno;
            }

            if (TabMunDFS.IndexOf(cMunicipio) > 0)
            {
                // TabMunDFS builds the same lote request as the 1501402 branch, codCidade table
                // included, but sends it unsigned through the WSDSF proxy.
                WSDSF.LoteRpsService ws = new WSDSF.LoteRpsService();
                ws.Url = webURL;
                ws.ClientCertificates.Add(cert);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = Int32.Parse(timeOut);

                String codCidade;
                if (cMunicipio == "1501402")
                {
                    codCidade = "427";
                }
                else if (cMunicipio == "2211001")
                {
                    codCidade = "1219";
                }
                else if (cMunicipio == "3509502")
                {
                    codCidade = "6291";
                }
                else if (cMunicipio == "5002704")
                {
                    codCidade = "9051";
                }
                else if (cMunicipio == "3170206")
                {
                    codCidade = "5403";
                }
                else if (cMunicipio == "3303500")
                {
                    codCidade = "5869";
                }
                else if (cMunicipio == "2111300")
                {
                    codCidade = "921";
                }
                else if (cMunicipio == "3552205")
                {
                    codCidade = "7145";
                }
                else
                {
                    codCidade = "9999";
                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    msgDados = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\" ?>";
                    msgDados += "<ns1:ReqConsultaNFSeRPS xmlns:ns1=\"http://localhost:8080/WsNFe2/lote\" xmlns:tipos=\"http://localhost:8080/WsNFe2/tp\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://localhost:8080/WsNFe2/lote http://localhost:8080/WsNFe2/xsd/ReqConsultaNFSeRPS.xsd\">";
                    msgDados += "<Cabecalho>";
                    msgDados += "<CodCidade>" + codCidade + "</CodCidade>";
                    msgDados += "<CPFCNPJRemetente>" + CNPJPrestador.Trim() + "</CPFCNPJRemetente>";
                    msgDados += "<transacao>true</transacao>";
                    msgDados += "<Versao>" + versao.Trim() + "</Versao>";
                    msgDados += "</Cabecalho>";
                    msgDados += "<Lote Id=\"lote_1ABCDZ\">";
                    msgDados += "<RPSConsulta><RPS Id=\"rps_" + numeroRPS.Trim() + "\">";
                    msgDados += "<InscricaoMunicipalPrestador>" + IMPrestador.Trim() + "</InscricaoMunicipalPrestador>";
                    msgDados += "<NumeroRPS>" + numeroRPS.Trim() + "</NumeroRPS>";
                    msgDados += "<SeriePrestacao>" + serieRPS.Trim() + "</SeriePrestacao>";
                    msgDados += "</RPS></RPSConsulta>";
                    msgDados += "</Lote>";
                    msgDados += "</ns1:ReqConsultaNFSeRPS>";

                    xmlRetorno = ws.consultarNFSeRps(msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = String.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException e)
                {
                    msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!ehHomologacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                listaMensagemRetorno = pegaListaMensagemRetorno2(xmlRetorno);
                return xmlRetorno;
            }

            if (TabMunDSF.IndexOf(cMunicipio) > 0)
            {
                // TabMunDSF builds the lote request again but uses no proxy class and no
                // certificate. The XML passes through trataEscape into a mensagemXml element of a
                // hand-built SOAP envelope and is posted with chamaWSHTTP. The Trim calls here run
                // outside any try, so a null IMPrestador, serieRPS or versao throws out of the
                // method.
                String codCidade;
                
                // Only one code has its own city code in this branch; every other member of
                // TabMunDSF sends 9999.
                if (cMunicipio == "5003207")
                {
                    codCidade = "9063";
                }
                else
                {
                    codCidade = "9999";
                }

                msgDados = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\" ?>";
                msgDados += "<ns1:ReqConsultaNFSeRPS xmlns:ns1=\"http://localhost:8080/WsNFe2/lote\" xmlns:tipos=\"http://localhost:8080/WsNFe2/tp\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://localhost:8080/WsNFe2/lote http://localhost:8080/WsNFe2/xsd/ReqConsultaNFSeRPS.xsd\">";
                msgDados += "<Cabecalho>";
                msgDados += "<CodCidade>" + codCidade + "</CodCidade>";
                msgDados += "<CPFCNPJRemetente>" + CNPJPrestador.Trim() + "</CPFCNPJRemetente>";
                msgDados += "<transacao>true</transacao>";
                msgDados += "<Versao>" + versao.Trim() + "</Versao>";
                msgDados += "</Cabecalho>";
                msgDados += "<Lote Id=\"lote_1ABCDZ\">";
                msgDados += "<RPSConsulta><RPS Id=\"rps_" + numeroRPS.Trim() + "\">";
                msgDados += "<InscricaoMunicipalPrestador>" + IMPrestador.Trim() + "</InscricaoMunicipalPrestador>";
                msgDados += "<NumeroRPS>" + numeroRPS.Trim() + "</NumeroRPS>";
                msgDados += "<SeriePrestacao>" + serieRPS.Trim() + "</SeriePrestacao>";
                msgDados += "</RPS></RPSConsulta>";
                msgDados += "</Lote>";
                msgDados += "</ns1:ReqConsultaNFSeRPS>";

                String envelope = "";
                envelope += "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Header/><soapenv:Body>";
                envelope += "<def:consultarNFSeRps xsi:type=\"def:consultarNFSeRps\" xmlns:def=\"http://DefaultNamespace\"><mensagemXml xsi:type=\"xsd:string\">";
                // trataEscape processes the request before it becomes the content of mensagemXml,
                // which the envelope declares as xsd:string.
                envelope += trataEscape(msgDados);
                envelope += "</mensagemXml></def:consultarNFSeRps>";
                envelope += "</soapenv:Body></soapenv:Envelope>";

                String soapAction = "";
                try
                {
                    // Exceptions from chamaWSHTTP become 5020 with their message; otherwise
                    // chamaWSHTTP sets the code and message itself. The extraction below runs in
                    // both cases, on the reply or on the empty xmlRetorno set at the top.
                    xmlRetorno = chamaWSHTTP(timeOut, envelope, webURL, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = String.Format(M5020 ,e.Message);
                    cResultado = 5020;
                }
                // extraiRespostaTXT takes the text of the consultarNFSeRpsReturn element from the
                // SOAP reply. That text is both the return value and the input to
                // pegaListaMensagemRetorno2.
                xmlRetorno = extraiRespostaTXT(xmlRetorno, "consultarNFSeRpsReturn");

                listaMensagemRetorno = pegaListaMensagemRetorno2(xmlRetorno);
                return xmlRetorno;
            }

            if (TabMunAbaco.IndexOf(cMunicipio) > 0)
            {
                // TabMunAbaco sends a separate header in its own namespace and turns
                // Expect100Continue off process-wide before the call, the opposite of the
                // TabMunpBH branch.
                WsAbacoConsultaNfseRPS.ConsultarNfsePorRps ws = new WsAbacoConsultaNfseRPS.ConsultarNfsePorRps();
                ws.Url = webURL;
                ws.ClientCertificates.Add(cert);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = Int32.Parse(timeOut);

                ServicePointManager.Expect100Continue = false;

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecalho xmlns=\"http://www.e-nfs.com.br\" versao=\"201001\"><versaoDados>V2010</versaoDados></cabecalho>";

                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseRpsEnvio xmlns=\"http://www.e-nfs.com.br\">";
                    msgDados += "<IdentificacaoRps>";
                    msgDados += "<Numero>" + numeroRPS.Trim() + "</Numero>";
                    msgDados += "<Serie>" + serieRPS.Trim() + "</Serie>";
                    msgDados += "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
                    msgDados += "</IdentificacaoRps>";
                    msgDados += "<Prestador>";
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    msgDados += "</ConsultarNfseRpsEnvio>";

                    // The proxy method is called Execute and takes the header and then the body.
                    // The reply is judged as in the other branches.
                    xmlRetorno = ws.Execute(cabecalho, msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = String.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException e)
                {
                    msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!ehHomologacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                return xmlRetorno;
            }

            if (TabMunBetha.IndexOf(cMunicipio) > 0)
            {
                // TabMunBetha does not use a proxy class. It builds the prefixed request, wraps it
                // in a SOAP envelope, posts it with HttpWebRequest and reads the raw reply itself.
                // The TabMunISSIntel, TabMunFISSLex, TabMunSistemas4R and TabMunDirecta branches
                // repeat this pattern.
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                msgDados += "<e:ConsultarNfsePorRpsEnvio xmlns:e=\"http://www.betha.com.br/e-nota-contribuinte-ws\">";
                msgDados += "<IdentificacaoRps>";
                msgDados += "<Numero>" + numeroRPS.Trim() + "</Numero>";
                msgDados += "<Serie>" + serieRPS.Trim() + "</Serie>";
                msgDados += "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
                msgDados += "</IdentificacaoRps>";
                msgDados += "<Prestador>";
                msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                if (!string.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "</e:ConsultarNfsePorRpsEnvio>";

                // eliminaDecXML is applied before embedding because an XML declaration may appear
                // only at the start of a document, not inside the SOAP Body. msgDados then becomes
                // the full envelope, and that is what the caller gets back.
                String envelope = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\"><soapenv:Header/><soapenv:Body>" + eliminaDecXML(msgDados) + "</soapenv:Body></soapenv:Envelope>";
                msgDados = envelope;

                String webURL1 = "http://asepbthlinus002.betha.com.br/e-nota-contribuinte-test-ws/recepcionarLoteRps";

                // The request goes to webURL from SelURL; the literal assigned on the line above
                // is replaced before use.
                webURL1 = webURL;
                String SOAPAction = "\"\"";

                try
                {
                    XmlDocument xmlEnviado = new XmlDocument();
                    // The envelope is parsed before anything is sent. Malformed markup fails here
                    // and reaches the outer catch as 5020 before any connection is opened. The
                    // bytes sent are taken from the parsed document.
                    xmlEnviado.LoadXml(envelope);
                    // The request is set up as a SOAP POST: text/xml content in UTF-8, the
                    // certificate from buscaCertNome, the optional proxy, and the parsed timeout
                    // in milliseconds.
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(webURL1);
                    // SOAPAction is sent as an empty quoted string; the quotes are part of the
                    // header value.
                    httpWebRequest.Headers.Add("SOAPAction", SOAPAction);
                    httpWebRequest.ContentType = "text/xml;charset=\"utf-8\"";
                    httpWebRequest.Accept = "text/xml";
                    httpWebRequest.Method = "POST";
                    httpWebRequest.ClientCertificates.Add(cert);
                    if (!string.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        httpWebRequest.Proxy = myProxy;
                    }
                    httpWebRequest.Timeout = Int32.Parse(timeOut);

                    // With Expect100Continue off, the body follows the headers at once instead of
                    // waiting for a 100 Continue reply. The setting is static and stays off for
                    // later calls in the process.
                    ServicePointManager.Expect100Continue = false;

                    try
                    {
                        // ContentLength must be the UTF-8 byte count, not the character count. A
                        // body containing one ç is one byte longer than its character count,
                        // because ç takes two bytes in UTF-8.
                        byte[] xml = System.Text.Encoding.UTF8.GetBytes(xmlEnviado.OuterXml);
                        httpWebRequest.ContentLength = xml.Length;
                        Stream strmxml = httpWebRequest.GetRequestStream();
                        strmxml.Write(xml, 0, xml.Length);
                        strmxml.Close();
                        HttpWebResponse myHttpWebResponse = null;
                        Stream strmResposta = null;
                        XmlDocument xmlResposta = new XmlDocument();
                        // This default text is kept only when no response object exists at all,
                        // for example when the connection fails without any HTTP reply.
                        string resposta = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";
                        try
                        {
                            // An HTTP error status raises WebException. Its Response is taken so
                            // that an error body, such as a SOAP fault, is still read. When the
                            // exception has no response, the cast yields null and the default text
                            // stays.
                            myHttpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                        }
                        catch (WebException e)
                        {
                            myHttpWebResponse = (HttpWebResponse)e.Response;
                        }
                        if (myHttpWebResponse != null)
                        {
                            strmResposta = myHttpWebResponse.GetResponseStream();
                            int bufferSize = new int();
                            byte[] buff = null;
                            ArrayList al = new ArrayList();
                            // The reply is read one byte at a time into an ArrayList, stopping at
                            // the end of the stream or after 1024000 bytes, whichever comes first.
                            int v = strmResposta.ReadByte();
                            while (v != -1 && bufferSize < 1024000)
                            {
                                al.Add((byte)v);
                                bufferSize++;
                                v = strmResposta.ReadByte();
                            }
                            strmResposta.Close();

                            buff = (byte[])al.ToArray(typeof(byte));
                            // Reaching the cap replaces the reply with a fixed message. A reply of
                            // exactly 1024000 bytes also stops the loop at 1024000 and is reported
                            // as too large, while 1023999 bytes are decoded normally.
                            if (bufferSize >= 1024000)
                            {
                                xmlResposta.LoadXml("<mensagemDLL>retorno maior que 1MB</mensagemDLL>");
                            }
                            else
                            {
                                // The reply is decoded as UTF-8 and passed through XmlDocument. A
                                // reply that is not well-formed XML throws here and ends in the
                                // general catch below through trataConectividade.
                                xmlResposta.LoadXml(System.Text.Encoding.UTF8.GetString(buff, 0, bufferSize));
                            }

                            resposta = xmlResposta.OuterXml;
                        }
                        

                        XmlDocument resFiltrado = new XmlDocument();
                        try
                        {
                            // GetElementsByTagName matches the qualified name, so only an
                            // unprefixed ConsultarNfseRpsResposta is found. The first match is
                            // returned with a new XML declaration and code 5000. Without a match
                            // the whole reply is returned with 5018, and a parse failure returns
                            // it with 5017.
                            resFiltrado.LoadXml(resposta);
                            if (resFiltrado.GetElementsByTagName("ConsultarNfseRpsResposta").Count > 0)
                            {
                                XmlNodeList listaLote = resFiltrado.GetElementsByTagName("ConsultarNfseRpsResposta");
                                xmlRetorno = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + listaLote[0].OuterXml;
                                msgResultado = String.Format(M5000);
                                cResultado = 5000;
                            }
                            else
                            {
                                xmlRetorno = resposta;
                                msgResultado = String.Format(M5018,xmlRetorno);
                                cResultado = 5018;
                            }
                        }
                        catch (Exception e)
                        {
                            xmlRetorno = resposta;
                            msgResultado = String.Format(M5017, e.Message);
                            cResultado = 5017;
                        }

                    }
                    catch (TimeoutException e)
                    {
                        msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException e)
                    {
                        msgResultado = String.Format(M5016, e.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally
                    {
                        if (!ehHomologacao)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }

                    // Messages are parsed whatever the inner outcome. An exception in the outer
                    // try skips this line and leaves listaMensagemRetorno empty.
                    listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                }
                catch (Exception e)
                {
                    msgResultado = String.Format(M5020, e.Message);
                    cResultado = 5020;
                }

                return xmlRetorno;
            }
            
            if (TabMunISSIntel.IndexOf(cMunicipio) > 0)
            {
                // TabMunISSIntel follows the raw-HTTP pattern with a request that has no
                // namespace, wrapped in a urn:ConsultarNfsePorRps element. The reply is decoded
                // two ways and its ii: prefixes are removed before the search.
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                msgDados += "<ConsultarNfseRpsEnvio>";
                msgDados += "<IdentificacaoRps>";
                msgDados += "<Numero>" + numeroRPS.Trim() + "</Numero>";
                msgDados += "<Serie>" + serieRPS.Trim() + "</Serie>";
                msgDados += "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
                msgDados += "</IdentificacaoRps>";
                msgDados += "<Prestador>";
                msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                if (!string.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "</ConsultarNfseRpsEnvio>";

                String envelope = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:urn=\"urn:seriorsIssIntel\"><soapenv:Header/><soapenv:Body><urn:ConsultarNfsePorRps>" + eliminaDecXML(msgDados) + "</urn:ConsultarNfsePorRps></soapenv:Body></soapenv:Envelope>";
                msgDados = envelope;

                String webURL1 = "https//serio-rs.staging-issintel.com/webservices/abrasf/api";

                webURL1 = webURL;
                // The SOAPAction is built from the endpoint: for an endpoint U, the header value
                // is U trimmed, followed by /ConsultarNfsePorRps, all inside double quotes.
                String SOAPAction = "\"" + webURL1.Trim() + "/ConsultarNfsePorRps\"";

                try
                {
                    XmlDocument xmlEnviado = new XmlDocument();
                    xmlEnviado.LoadXml(envelope);
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(webURL1);
                    httpWebRequest.Headers.Add("SOAPAction", SOAPAction);
                    httpWebRequest.ContentType = "text/xml;charset=\"utf-8\"";
                    httpWebRequest.Accept = "text/xml";
                    httpWebRequest.Method = "POST";
                    httpWebRequest.ClientCertificates.Add(cert);
                    if (!string.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        httpWebRequest.Proxy = myProxy;
                    }
                    httpWebRequest.Timeout = Int32.Parse(timeOut);

                    ServicePointManager.Expect100Continue = false;

                    try
                    {
                        byte[] xml = System.Text.Encoding.UTF8.GetBytes(xmlEnviado.OuterXml);
                        httpWebRequest.ContentLength = xml.Length;
                        Stream strmxml = httpWebRequest.GetRequestStream();
                        strmxml.Write(xml, 0, xml.Length);
                        strmxml.Close();
                        HttpWebResponse myHttpWebResponse = null;
                        Stream strmResposta = null;
                        XmlDocument xmlResposta = new XmlDocument();
                        string resposta = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";
                        try
                        {
                            myHttpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                        }
                        catch (WebException e)
                        {
                            myHttpWebResponse = (HttpWebResponse)e.Response;
                        }
                        if (myHttpWebResponse != null)
                        {
                            strmResposta = myHttpWebResponse.GetResponseStream();
                            int bufferSize = new int();
                            byte[] buff = null;
                            ArrayList al = new ArrayList();
                            int v = strmResposta.ReadByte();
                            while (v != -1 && bufferSize < 1024000)
                            {
                                al.Add((byte)v);
                                bufferSize++;
                                v = strmResposta.ReadByte();
                            }
                            strmResposta.Close();

                            buff = (byte[])al.ToArray(typeof(byte));
                            if (bufferSize >= 1024000)
                            {
                                xmlResposta.LoadXml("<mensagemDLL>retorno maior que 1MB</mensagemDLL>");
                                // Here the oversize message is serialized at once, because the
                                // decoding path below does not use xmlResposta.
                                resposta = xmlResposta.OuterXml;
                            }
                            else
                            {
                                // The same bytes are decoded twice and the shorter string is kept;
                                // ties go to the single-byte code page. For example, "ção" encoded
                                // as UTF-8 is 5 bytes. UTF-8 decoding yields 3 characters, while a
                                // single-byte code page yields 5, so the UTF-8 text wins.
                                String respostaDef = System.Text.Encoding.Default.GetString(buff, 0, bufferSize);
                                String respostaUTF8 = System.Text.Encoding.UTF8.GetString(buff, 0, bufferSize);
                                if (respostaDef.Length <= respostaUTF8.Length)
                                {
                                    // ExtSoapBody keeps the SOAP body. Removing every ii: lets the
                                    // unprefixed tag search below find ConsultarNfseRpsResposta.
                                    // The replace works on raw text, so ii: inside element content
                                    // is removed too.
                                    resposta = ExtSoapBody(respostaDef).Replace("ii:", "");
                                }
                                else
                                {
                                    resposta = ExtSoapBody(respostaUTF8).Replace("ii:", "");
                                }
                            }
                        }


                        XmlDocument resFiltrado = new XmlDocument();
                        try
                        {
                            resFiltrado.LoadXml(resposta);
                            // The search and the result codes mirror the TabMunBetha branch;
                            // LoadXml parses whichever decoded text was chosen above.
                            if (resFiltrado.GetElementsByTagName("ConsultarNfseRpsResposta").Count > 0)
                            {
                                XmlNodeList listaLote = resFiltrado.GetElementsByTagName("ConsultarNfseRpsResposta");
                                xmlRetorno = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + listaLote[0].OuterXml;
                                msgResultado = String.Format(M5000);
                                cResultado = 5000;
                            }
                            else
                            {
                                xmlRetorno = resposta;
                                msgResultado = String.Format(M5018, xmlRetorno);
                                cResultado = 5018;
                            }
                        }
                        catch (Exception e)
                        {
                            xmlRetorno = resposta;
                            msgResultado = String.Format(M5017, e.Message);
                            cResultado = 5017;
                        }

                    }
                    catch (TimeoutException e)
                    {
                        msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException e)
                    {
                        msgResultado = String.Format(M5016, e.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally
                    {
                        if (!ehHomologacao)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }

                    listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                }
                catch (Exception e)
                {
                    msgResultado = String.Format(M5020, e.Message);
                    cResultado = 5020;
                }

                return xmlRetorno;
            }
        
            if (TabMunEquiplano.IndexOf(cMunicipio) > 0)
            {
                // TabMunEquiplano uses its own request layout under the es prefix. serieRPS goes
                // into nrEmissorRps and IMPrestador into idEntidade, which is always written, and
                // tipoRPS is not sent.
                WSEnfs.Enfs ws = new WSEnfs.Enfs();
                ws.Url = webURL;
                ws.ClientCertificates.Add(cert);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = Int32.Parse(timeOut);

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    // The header argument for this proxy is the literal 1, not an XML document.
                    cabecalho = "1";

                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<es:esConsultarNfsePorRpsEnvio xmlns:es=\"http://www.equiplano.com.br/esnfs\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\txsi:schemaLocation=\"http://www.equiplano.com.br/enfs esConsultarNfsePorRpsEnvio_v01.xsd\">";
                    msgDados += "<rps><nrRps>" + numeroRPS.Trim() + "</nrRps>";
                    msgDados += "<nrEmissorRps>" + serieRPS.Trim() + "</nrEmissorRps></rps>";
                    msgDados += "<prestador>";
                    msgDados += "<cnpj>" + CNPJPrestador.Trim() + "</cnpj>";
                    msgDados += "<idEntidade>" + IMPrestador.Trim() + "</idEntidade>";
                    msgDados += "</prestador>";
                    msgDados += "</es:esConsultarNfsePorRpsEnvio>";

                    // The es request is signed and sent only on 5300. Otherwise Assinar's code
                    // stands and the reply stays empty.
                    msgDados = Assinar(msgDados, "", "", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado == 5300)
                    {
                        xmlRetorno = ws.esConsultarNfsePorRps(cabecalho, msgDados);
                        if (string.IsNullOrEmpty(xmlRetorno))
                        {
                            xmlRetorno = "";
                            msgResultado = String.Format(M5018, xmlRetorno);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                }
                catch (TimeoutException e)
                {
                    msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!ehHomologacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                // This reply layout is read by pegaListaMensagemRetorno3, the only branch that
                // uses it.
                listaMensagemRetorno = pegaListaMensagemRetorno3(xmlRetorno);
                return xmlRetorno;
            }

            // Membership is tested against an inline list instead of a table. Each entry has the
            // form [code-name], so a code found in it follows an opening bracket at a position
            // above zero. This branch attaches no client certificate and sends an unsigned body
            // declared as iso-8859-1, with no default namespace.
            if ("[3202405-Guarapari/ES][3118601-Contagem/MG][3113404-Caratinga/MG][3511102-Catanduva/SP][3525201-Jarinu/SP][3504008-Assis/SP][3305505-Saquarema/RJ][4313375-Nova Santa Rita/RS][4201307-Araquari/SC][4310207-Ijui/RS][4205902-Gaspar/SC][4118501-Pato Branco/PR][4309407-Guapore/RS][3541505-Presidente Venceslau/SP][3530300-Mirassol/SP]".IndexOf(cMunicipio) > 0)
            {
                WSGuarapari.basic_INFSEConsultas ws = new WSGuarapari.basic_INFSEConsultas();
                ws.Url = webURL;
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = Int32.Parse(timeOut);

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    msgDados = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>";
                    msgDados += "<ConsultarNfseRpsEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">";
                    msgDados += "<IdentificacaoRps>";
                    msgDados += "<Numero>" + numeroRPS.Trim() + "</Numero>";
                    msgDados += "<Serie>" + serieRPS.Trim() + "</Serie>";
                    msgDados += "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
                    msgDados += "</IdentificacaoRps>";
                    msgDados += "<Prestador>";
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    msgDados += "</ConsultarNfseRpsEnvio>";

                    // The single-argument proxy method receives the body. An empty reply gives
                    // 5018, and any text gives 5000.
                    xmlRetorno = ws.ConsultarNfsePorRps(msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = String.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException e)
                {
                    msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!ehHomologacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                return xmlRetorno;
            }

            if (TabMunFISSLex.IndexOf(cMunicipio) > 0)
            {

                // TabMunFISSLex uses the fiss prefix without declaring it, so msgDados alone is
                // not well-formed. It parses only once embedded in the envelope, whose root
                // declares xmlns:fiss; eliminaDecXML removes the declaration first.
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                msgDados += "<fiss:WS_ConsultaNfsePorRps.Execute><fiss:Consultarnfserpsenvio>";
                msgDados += "<IdentificacaoRps>";
                msgDados += "<Numero>" + numeroRPS.Trim() + "</Numero>";
                msgDados += "<Serie>" + serieRPS.Trim() + "</Serie>";
                msgDados += "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
                msgDados += "</IdentificacaoRps>";
                msgDados += "<Prestador>";
                msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                if (!string.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "</fiss:Consultarnfserpsenvio></fiss:WS_ConsultaNfsePorRps.Execute>";

                String envelope = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:fiss=\"FISS-LEX\"><soapenv:Header/><soapenv:Body>" + eliminaDecXML(msgDados) + "</soapenv:Body></soapenv:Envelope>";
                msgDados = envelope;

                String webURL1 = "";

                webURL1 = webURL;
                // SOAPAction is a fixed quoted string that names the service's Execute action.
                String SOAPAction = "\"FISS-LEXaction/AWS_CONSULTANFSEPORRPS.Execute\"";

                try
                {
                    XmlDocument xmlEnviado = new XmlDocument();
                    xmlEnviado.LoadXml(envelope);
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(webURL1);
                    httpWebRequest.Headers.Add("SOAPAction", SOAPAction);
                    httpWebRequest.ContentType = "text/xml;charset=\"utf-8\"";
                    httpWebRequest.Accept = "text/xml";
                    httpWebRequest.Method = "POST";
                    httpWebRequest.ClientCertificates.Add(cert);
                    if (!string.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        httpWebRequest.Proxy = myProxy;
                    }
                    httpWebRequest.Timeout = Int32.Parse(timeOut);

                    ServicePointManager.Expect100Continue = false;

                    try
                    {
                        byte[] xml = System.Text.Encoding.UTF8.GetBytes(xmlEnviado.OuterXml);
                        httpWebRequest.ContentLength = xml.Length;
                        Stream strmxml = httpWebRequest.GetRequestStream();
                        strmxml.Write(xml, 0, xml.Length);
                        strmxml.Close();
                        HttpWebResponse myHttpWebResponse = null;
                        Stream strmResposta = null;
                        XmlDocument xmlResposta = new XmlDocument();
                        string resposta = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";
                        try
                        {
                            myHttpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                        }
                        catch (WebException e)
                        {
                            myHttpWebResponse = (HttpWebResponse)e.Response;
                        }
                        if (myHttpWebResponse != null)
                        {
                            strmResposta = myHttpWebResponse.GetResponseStream();
                            int bufferSize = new int();
                            byte[] buff = null;
                            ArrayList al = new ArrayList();
                            int v = strmResposta.ReadByte();
                            while (v != -1 && bufferSize < 1024000)
                            {
                                al.Add((byte)v);
                                bufferSize++;
                                v = strmResposta.ReadByte();
                            }
                            strmResposta.Close();

                            buff = (byte[])al.ToArray(typeof(byte));
                            if (bufferSize >= 1024000)
                            {
                                xmlResposta.LoadXml("<mensagemDLL>retorno maior que 1MB</mensagemDLL>");
                            }
                            else
                            {
                                xmlResposta.LoadXml(System.Text.Encoding.UTF8.GetString(buff, 0, bufferSize));
                            }

                            resposta = xmlResposta.OuterXml;
                        }


                        XmlDocument resFiltrado = new XmlDocument();
                        try
                        {
                            resFiltrado.LoadXml(resposta);
                            // Tag matching is case-sensitive, so the search uses the service's
                            // spelling Consultarnfserpsresposta. The capitalized spelling used in
                            // other branches would not match.
                            if (resFiltrado.GetElementsByTagName("Consultarnfserpsresposta").Count > 0)
                            {
                                XmlNodeList listaLote = resFiltrado.GetElementsByTagName("Consultarnfserpsresposta");

                                xmlRetorno = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                                // OuterXml re-escapes the payload that this service returns as
                                // text, and these replaces turn it back into markup. For example,
                                // &lt;Numero&gt; becomes <Numero>. &amp; is replaced after &lt;
                                // and &gt;, so a payload that itself contained &lt; comes out as
                                // &lt; rather than as <.
                                xmlRetorno += listaLote[0].OuterXml.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").Replace("&quot;", "\"");
                                msgResultado = String.Format(M5000);
                                cResultado = 5000;
                            }
                            else
                            {
                                xmlRetorno = resposta;
                                msgResultado = String.Format(M5018, xmlRetorno);
                                cResultado = 5018;
                            }
                        }
                        catch (Exception e)
                        {
                            xmlRetorno = resposta;
                            msgResultado = String.Format(M5017, e.Message);
                            cResultado = 5017;
                        }

                    }
                    catch (TimeoutException e)
                    {
                        msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException e)
                    {
                        msgResultado = String.Format(M5016, e.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally
                    {
                        if (!ehHomologacao)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }



                    listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                }
                catch (Exception e)
                {
                    msgResultado = String.Format(M5020, e.Message);
                    cResultado = 5020;
                }

                return xmlRetorno;
            }

            if (TabMunSistemas4R.IndexOf(cMunicipio) > 0)
            {
                // TabMunSistemas4R wraps the request in an e:issOnline.CONSULTARNFSEPORRPS
                // element. Unlike the other raw branches, msgDados is not replaced by the
                // envelope, so the caller receives the inner request. The Cnpj is nested inside
                // CpfCnpj.
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                msgDados += "<Consultarnfserpsenvio  xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<IdentificacaoRps>";
                msgDados += "<Numero>" + numeroRPS.Trim() + "</Numero>";
                msgDados += "<Serie>" + serieRPS.Trim() + "</Serie>";
                msgDados += "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
                msgDados += "</IdentificacaoRps>";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!string.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "</Consultarnfserpsenvio>";

                String envelope = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\"><soapenv:Header/><soapenv:Body><e:issOnline.CONSULTARNFSEPORRPS xmlns:e=\"ServerAbrasf2\">" + eliminaDecXML(msgDados) + "</e:issOnline.CONSULTARNFSEPORRPS></soapenv:Body></soapenv:Envelope>";

                
                String webURL1 = webURL;
                String SOAPAction = "\"Abrasf2action/ACONSULTARNFSEPORRPS.Execute\"";

                try
                {
                    XmlDocument xmlEnviado = new XmlDocument();
                    xmlEnviado.LoadXml(envelope);
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(webURL1);
                    httpWebRequest.Headers.Add("SOAPAction", SOAPAction);
                    httpWebRequest.ContentType = "text/xml;charset=\"utf-8\"";
                    httpWebRequest.Accept = "text/xml";
                    httpWebRequest.Method = "POST";
                    httpWebRequest.ClientCertificates.Add(cert);
                    if (!string.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        httpWebRequest.Proxy = myProxy;
                    }
                    httpWebRequest.Timeout = Int32.Parse(timeOut);

                    ServicePointManager.Expect100Continue = false;

                    try
                    {
                        byte[] xml = System.Text.Encoding.UTF8.GetBytes(xmlEnviado.OuterXml);
                        httpWebRequest.ContentLength = xml.Length;
                        Stream strmxml = httpWebRequest.GetRequestStream();
                        strmxml.Write(xml, 0, xml.Length);
                        strmxml.Close();
                        HttpWebResponse myHttpWebResponse = null;
                        Stream strmResposta = null;
                        XmlDocument xmlResposta = new XmlDocument();
                        string resposta = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";
                        try
                        {
                            myHttpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                        }
                        catch (WebException e)
                        {
                            myHttpWebResponse = (HttpWebResponse)e.Response;
                        }
                        if (myHttpWebResponse != null)
                        {
                            strmResposta = myHttpWebResponse.GetResponseStream();
                            int bufferSize = new int();
                            byte[] buff = null;
                            ArrayList al = new ArrayList();
                            int v = strmResposta.ReadByte();
                            while (v != -1 && bufferSize < 1024000)
                            {
                                al.Add((byte)v);
                                bufferSize++;
                                v = strmResposta.ReadByte();
                            }
                            strmResposta.Close();

                            buff = (byte[])al.ToArray(typeof(byte));
                            if (bufferSize >= 1024000)
                            {
                                // The oversize message is stored as plain text without
                                // XmlDocument. It still parses below and, since it lacks the
                                // expected element, returns with 5018.
                                resposta = "<mensagemDLL>retorno maior que 1MB</mensagemDLL>";
                                    
                            }
                            else
                            {
                                // The reply is decoded two ways, as in the TabMunISSIntel branch,
                                // but no prefix is removed. The namespace-aware search below does
                                // not need that step.
                                String respostaDef = System.Text.Encoding.Default.GetString(buff, 0, bufferSize);
                                String respostaUTF8 = System.Text.Encoding.UTF8.GetString(buff, 0, bufferSize);
                                if (respostaDef.Length <= respostaUTF8.Length)
                                {
                                    resposta = ExtSoapBody(respostaDef);
                                }
                                else
                                {
                                    resposta = ExtSoapBody(respostaUTF8);
                                }
                            }
                        }


                        XmlDocument resFiltrado = new XmlDocument();
                        try
                        {
                            resFiltrado.LoadXml(resposta);
                            // This overload matches by local name and namespace URI, so the
                            // response element is found whatever prefix the service uses. The
                            // match is returned as it is, without an added XML declaration.
                            if (resFiltrado.GetElementsByTagName("Consultarnfserpsresposta", "ServerAbrasf2").Count > 0)
                            {
                                XmlNodeList listaLote = resFiltrado.GetElementsByTagName("Consultarnfserpsresposta", "ServerAbrasf2");

                                xmlRetorno = listaLote[0].OuterXml;
                                msgResultado = String.Format(M5000);
                                cResultado = 5000;
                            }
                            else
                            {
                                xmlRetorno = resposta;
                                msgResultado = String.Format(M5018, xmlRetorno);
                                cResultado = 5018;
                            }
                        }
                        catch (Exception e)
                        {
                            xmlRetorno = resposta;
                            msgResultado = String.Format(M5017, e.Message);
                            cResultado = 5017;
                        }

                    }
                    catch (TimeoutException e)
                    {
                        msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException e)
                    {
                        msgResultado = String.Format(M5016, e.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally
                    {
                        if (!ehHomologacao)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }



                    listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                }
                catch (Exception e)
                {
                    msgResultado = String.Format(M5020, e.Message);
                    cResultado = 5020;
                }

                return xmlRetorno;
            }

            if (TabMunLexom.IndexOf(cMunicipio) > 0)
            {
                // TabMunLexom leaves out the XML declaration so the request can be embedded
                // directly. It is placed unescaped inside the xml element and travels as child
                // elements rather than text. chamaWSHTTP sends it with a quoted SOAPAction.
                msgDados = "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                msgDados += "<IdentificacaoRps>";
                msgDados += "<Numero>" + numeroRPS.Trim() + "</Numero>";
                msgDados += "<Serie>" + serieRPS.Trim() + "</Serie>";
                msgDados += "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
                msgDados += "</IdentificacaoRps>";
                msgDados += "<Prestador>";
                msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                if (!string.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "</ConsultarNfseRpsEnvio>";

                String mensagemSenha = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><ConsultarNFSEPorRPS xmlns=\"http://tempuri.org/\"><xml>" + msgDados + "</xml></ConsultarNFSEPorRPS></soap:Body></soap:Envelope>";
                                
                String SOAPAction = "\"http://tempuri.org/ConsultarNFSEPorRPS\"";

                try
                {
                    xmlRetorno = chamaWSHTTP(timeOut, mensagemSenha, webURL, SOAPAction, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = String.Format(M5020 , e.Message);
                    cResultado = 5020;
                }

                // Messages are taken from the whole reply before extraiResposta narrows xmlRetorno
                // to the ConsultarNfseResposta part. The list and the returned text therefore
                // cover different parts of the reply.
                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                xmlRetorno = extraiResposta(xmlRetorno, "ConsultarNfseResposta");
                return xmlRetorno;
            }

            if (TabMunThema .IndexOf(cMunicipio) > 0)
            {
                // TabMunThema builds the same request without a declaration, passes it through
                // trataEscape into the content of ser:xml, and takes the answer from the text of
                // ns:return.
                msgDados = "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                msgDados += "<IdentificacaoRps>";
                msgDados += "<Numero>" + numeroRPS.Trim() + "</Numero>";
                msgDados += "<Serie>" + serieRPS.Trim() + "</Serie>";
                msgDados += "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
                msgDados += "</IdentificacaoRps>";
                msgDados += "<Prestador>";
                msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                if (!string.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "</ConsultarNfseRpsEnvio>";

                String mensagemSenha = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ser=\"http://server.nfse.thema.inf.br\"><soapenv:Header/><soapenv:Body><ser:consultarNfsePorRps><ser:xml>" + trataEscape(msgDados) + "</ser:xml></ser:consultarNfsePorRps></soapenv:Body></soapenv:Envelope>";

                String SOAPAction = "\"urn:consultarNfsePorRps\"";

                try
                {
                    xmlRetorno = chamaWSHTTP(timeOut, mensagemSenha, webURL, SOAPAction, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = String.Format(M5020 , e.Message);
                    cResultado = 5020;
                }

                // extraiRespostaTXT runs even when the call failed, on whatever xmlRetorno holds.
                // pegaListaMensagemRetorno then reads the extracted text.
                xmlRetorno = extraiRespostaTXT(xmlRetorno, "ns:return");

                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                return xmlRetorno;
            }

            if (TabMunPublica.IndexOf(cMunicipio) > 0)
            {
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                msgDados += "<ConsultarNfseRpsEnvio xmlns=\"http://www.publica.inf.br\">";
                msgDados += "<IdentificacaoRps>";
                msgDados += "<Numero>" + numeroRPS.Trim() + "</Numero>";
                msgDados += "<Serie>" + serieRPS.Trim() + "</Serie>";
                msgDados += "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
                msgDados += "</IdentificacaoRps>";
                // Prestador carries id="assinar". Assinar later receives Prestador and id, so this
                // element is the one signed.
                msgDados += "<Prestador id=\"assinar\">";
                msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                if (!string.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "</ConsultarNfseRpsEnvio>";

                // msgAssinar keeps the unsigned text. msgDados is overwritten with the signed XML,
                // which is both placed into the envelope through trataEscape and returned to the
                // caller. A result other than 5300 returns "" before any request is sent.
                String msgAssinar = msgDados;

                msgDados = Assinar(msgAssinar, "Prestador", "id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                {
                    return "";
                }

                String mensagemSenha = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ser=\"http://service.nfse.integracao.ws.publica/\"><soapenv:Header/><soapenv:Body><ser:ConsultarNfsePorRps><XML>" + trataEscape(msgDados) + "</XML></ser:ConsultarNfsePorRps></soapenv:Body></soapenv:Envelope>";

                String SOAPAction = "";

                try
                {
                    xmlRetorno = chamaWSHTTP(timeOut, mensagemSenha, webURL, SOAPAction, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = String.Format(M5020 ,e.Message);
                    cResultado = 5020;
                }

                xmlRetorno = extraiRespostaTXT(xmlRetorno, "ns:return");

                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                return xmlRetorno;
            }

            if (TabMunDirecta.IndexOf(cMunicipio) > 0)
            {
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                msgDados += "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                msgDados += "<IdentificacaoRps>";
                msgDados += "<Numero>" + numeroRPS.Trim() + "</Numero>";
                msgDados += "<Serie>" + serieRPS.Trim() + "</Serie>";
                msgDados += "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
                msgDados += "</IdentificacaoRps>";
                msgDados += "<Prestador>";
                msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                if (!string.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "</ConsultarNfseRpsEnvio>";

                String envelope = "";

                String webURL1 = "";
                String SOAPAction = "";
                
                // The SOAPAction and the wsn namespace depend on the environment. tipoAmbiente 1
                // uses one pair, and any other value, not only 2, uses the other pair.
                if (tipoAmbiente == 1)
                {
                    SOAPAction = "\"https://wsnfsev1.natal.rn.gov.br:8444/axis2/services/ConsultarNfsePorRps\"";
                    envelope += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wsn=\"https://wsnfsev1.natal.rn.gov.br:8444\">";
                }
                else
                {
                    SOAPAction = "\"https://wsnfsev1homologacao.natal.rn.gov.br:8443/axis2/services/ConsultarNfsePorRps\"";
                    envelope += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wsn=\"https://wsnfsev1homologacao.natal.rn.gov.br:8443\">";
                }

                envelope += "<soapenv:Header/>";
                envelope += "<soapenv:Body>";
                envelope += "<wsn:ConsultarNfsePorRpsRequest>";
                
                // Header and data travel inside CDATA sections, so they reach the service
                // unescaped. The header declares version 1 in the same namespace that the request
                // body uses.
                envelope += "<nfseCabecMsg><![CDATA[<cabecalho xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\" versao=\"1\"><versaoDados>1</versaoDados></cabecalho>]]></nfseCabecMsg>";
                envelope += "<nfseDadosMsg><![CDATA[" + msgDados + "]]></nfseDadosMsg>";

                envelope += "</wsn:ConsultarNfsePorRpsRequest>";
                envelope += "</soapenv:Body>";
                envelope += "</soapenv:Envelope>";

                webURL1 = webURL;

                try
                {
                    XmlDocument xmlEnviado = new XmlDocument();
                    // The envelope is parsed before sending. XmlDocument keeps CDATA sections as
                    // CDATA in OuterXml, so their content is sent as written.
                    xmlEnviado.LoadXml(envelope);
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(webURL1);
                    httpWebRequest.Headers.Add("SOAPAction", SOAPAction);
                    httpWebRequest.ContentType = "text/xml;charset=\"utf-8\"";
                    httpWebRequest.Accept = "text/xml";
                    httpWebRequest.Method = "POST";
                    httpWebRequest.ClientCertificates.Add(cert);
                    if (!string.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        httpWebRequest.Proxy = myProxy;
                    }
                    httpWebRequest.Timeout = Int32.Parse(timeOut);

                    ServicePointManager.Expect100Continue = false;

                    try
                    {
                        byte[] xml = System.Text.Encoding.UTF8.GetBytes(xmlEnviado.OuterXml);
                        httpWebRequest.ContentLength = xml.Length;
                        Stream strmxml = httpWebRequest.GetRequestStream();
                        strmxml.Write(xml, 0, xml.Length);
                        strmxml.Close();
                        HttpWebResponse myHttpWebResponse = null;
                        Stream strmResposta = null;
                        XmlDocument xmlResposta = new XmlDocument();
                        string resposta = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";
                        try
                        {
                            myHttpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                        }
                        catch (WebException e)
                        {
                            myHttpWebResponse = (HttpWebResponse)e.Response;
                        }
                        if (myHttpWebResponse != null)
                        {
                            strmResposta = myHttpWebResponse.GetResponseStream();
                            int bufferSize = new int();
                            byte[] buff = null;
                            ArrayList al = new ArrayList();
                            int v = strmResposta.ReadByte();
                            while (v != -1 && bufferSize < 1024000)
                            {
                                al.Add((byte)v);
                                bufferSize++;
                                v = strmResposta.ReadByte();
                            }
                            strmResposta.Close();

                            buff = (byte[])al.ToArray(typeof(byte));
                            if (bufferSize >= 1024000)
                            {
                                xmlResposta.LoadXml("<mensagemDLL>retorno maior que 1MB</mensagemDLL>");
                                resposta = xmlResposta.OuterXml;
                            }
                            else
                            {
                                String respostaDef = System.Text.Encoding.Default.GetString(buff, 0, bufferSize);
                                String respostaUTF8 = System.Text.Encoding.UTF8.GetString(buff, 0, bufferSize);
                                if (respostaDef.Length <= respostaUTF8.Length)
                                {
                                    // Removing ii: lets an ii:outputXML element match the
                                    // unprefixed search below.
                                    resposta = ExtSoapBody(respostaDef).Replace("ii:", "");
                                }
                                else
                                {
                                    resposta = ExtSoapBody(respostaUTF8).Replace("ii:", "");
                                }
                            }
                        }


                        XmlDocument resFiltrado = new XmlDocument();
                        try
                        {
                            resFiltrado.LoadXml(resposta);
                            // The answer is the text of the first outputXML element. When the
                            // reply has none, the decoded body is returned with 5018.
                            if (resFiltrado.GetElementsByTagName("outputXML").Count > 0)
                            {
                                XmlNodeList listaLote = resFiltrado.GetElementsByTagName("outputXML");
                                // InnerText has already undone one level of escaping, and these
                                // replaces undo a second. For example, wire text &amp;lt;a&amp;gt;
                                // becomes &lt;a&gt; in InnerText and then <a>.
                                xmlRetorno = listaLote[0].InnerText.Replace("&gt;", ">").Replace("&lt;", "<").Replace("&amp;", "&");
                                msgResultado = String.Format(M5000);
                                cResultado = 5000;
                            }
                            else
                            {
                                xmlRetorno = resposta;
                                msgResultado = String.Format(M5018,xmlRetorno);
                                cResultado = 5018;
                            }
                        }
                        catch (Exception e)
                        {
                            xmlRetorno = resposta;
                            msgResultado = String.Format(M5017, e.Message);
                            cResultado = 5017;
                        }

                    }
                    catch (TimeoutException e)
                    {
                        msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException e)
                    {
                        msgResultado = String.Format(M5016, e.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally
                    {
                        if (!ehHomologacao)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // Messages come from the unescaped outputXML text, or from the raw body when
                    // that element was missing.
                    listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                }
                catch (Exception e)
                {
                    msgResultado = String.Format(M5020, e.Message);
                    cResultado = 5020;
                }

                return xmlRetorno;
            }

            if (TabMunSJPinhais.IndexOf(cMunicipio) > 0)
            {
                // TabMunSJPinhais follows the signed v03 pattern of the GINFES branches, with its
                // own namespaces and a single proxy for all environments.
                WSSJPinhais.nfse ws = new WSSJPinhais.nfse();
                ws.Url = webURL;
                ws.ClientCertificates.Add(cert);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = Int32.Parse(timeOut);

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://nfe.sjp.pr.gov.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";

                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseRpsEnvio xmlns:tipos=\"http://nfe.sjp.pr.gov.br/tipos_v03.xsd\" xmlns=\"http://nfe.sjp.pr.gov.br/servico_consultar_nfse_rps_envio_v03.xsd\">";
                    msgDados += "<IdentificacaoRps>";
                    msgDados += "<tipos:Numero>" + numeroRPS.Trim() + "</tipos:Numero>";
                    msgDados += "<tipos:Serie>" + serieRPS.Trim() + "</tipos:Serie>";
                    msgDados += "<tipos:Tipo>" + tipoRPS.Trim() + "</tipos:Tipo>";
                    msgDados += "</IdentificacaoRps>";
                    msgDados += "<Prestador>";
                    msgDados += "<tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    msgDados += "</ConsultarNfseRpsEnvio>";

                    // Signing and the 5300 gate work as in the v03 branches above; without 5300
                    // the reply stays empty.
                    msgDados = Assinar(msgDados, "", "", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado == 5300)
                    {
                        xmlRetorno = ws.ConsultarNfsePorRpsV3(cabecalho, msgDados);
                        if (string.IsNullOrEmpty(xmlRetorno))
                        {
                            xmlRetorno = "";
                            msgResultado = String.Format(M5018, xmlRetorno);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                }
                catch (TimeoutException e)
                {
                    msgResultado = String.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!ehHomologacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                listaMensagemRetorno = pegaListaMensagemRetorno(xmlRetorno);
                return xmlRetorno;
            }
       
            // This is reached only when no branch matched. 5602 carries the municipality code in
            // its message, and msgDados keeps the caller's value because nothing on this path
            // assigns it.
            msgResultado = String.Format(M5602, cMunicipio );
            cResultado = 5602;
            return "";
        }

    }
}
