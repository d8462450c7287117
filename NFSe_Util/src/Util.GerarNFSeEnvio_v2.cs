/*
 * Sends one GerarNfse request (a single RPS, per the comment below) to the municipal web service
 * chosen for cMunicipio, and returns the reply XML with a result code and message in the out
 * parameters. Before any network call it parses msgDados, reads and validates the provider CNPJ,
 * and runs the licence and URL lookups; each failure returns "" with its own code. It then tests
 * the municipality against lookup tables in a fixed order: the first group authenticates with
 * values packed into nomeCertificado, while later branches need the client certificate loaded by
 * buscaCertNome. Each branch either calls a proxy class or builds the SOAP envelope text and posts
 * it through a chamaWS helper, then fills the NFSe and message lists from the reply. Several
 * branches change process-wide ServicePointManager settings.
 */
using System;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;
using System.Xml.Serialization;
using NFSe_Util.WSMaringa;
using NFSe_Util.WSMaringaTeste;
using NFSe_Util.WSAgili;
using NFSe_Util.WSJPessoa;
using NFSe_Util.WSPortoVelho;
using NFSe_Util.WSGovDigital;
using NFSe_Util.WSTiplanv2;
using NFSe_Util.WSPortalFacil;
using NFSe_Util.WSSuperNova;
using NFSe_Util.WSeReceita;
using NFSe_Util.WS4RGerarNfse;
using NFSe_Util.WSPronin203;

namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        // processar XML para Gerar NFSe
        // para solicitar nota única RPS
        public string GerarNFSeEnvio_v2(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados, out int cResultado, out string msgResultado,
            out string listaNFSe, out string listaMensagemRetorno, out string listaMensagemAlertaRetorno, out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca)
        {
            // cabecMsg is the per-service header XML. Each branch rebuilds it in its own format,
            // and it stays "" for services that receive only the data message.
            string cabecMsg = "";
            string urlWS;
            // operacao, outMsgKey, outVersao and certValidacao are all filled by SelURL_v2.
            // outMsgKey is later parsed as the request timeout, and certValidacao decides whether
            // server certificate checks are switched off around the call.
            string operacao;
            string outMsgKey;
            string outVersao;
            bool certValidacao;
            string CNPJPrestador = "";
            // xmlRetorno starts as "", so a branch that fails before getting a reply still passes
            // "" to the list extractors and returns "".
            string xmlRetorno = "";
            // Every out string gets a value up front because many early returns leave without
            // touching it, and C# requires each out parameter to be assigned on every return path.
            msgResultado = "";
            cabecMsg = "";
            listaNFSe = "";
            listaMensagemRetorno = "";
            listaMensagemAlertaRetorno = "";
            // Only the branches that build the envelope by hand fill SoapMsgTx and SoapMsgRx.
            // Branches that call a proxy class return both as "".
            SoapMsgRx = "";
            SoapMsgTx = "";

            // This check comes before any XML work, so an empty code fails with 5601 even when
            // msgDados is also invalid.
            if (String.IsNullOrEmpty(cMunicipio))
            {
                // Every early return below follows the same pattern: msgResultado gets the
                // formatted message, cResultado gets the matching number, and the method returns
                // "".
                msgResultado = String.Format(M5601);
                cResultado = 5601;
                return "";
            }

            // The parsed document is used only to check and read the provider. The raw msgDados
            // string, not this parsed copy, is what gets sent to every service.
            XmlDocument docDadosMsg = new XmlDocument();

            try
            {
                // Any parse failure, including empty text, is reported as 5611 carrying the
                // parser's own message.
                docDadosMsg.LoadXml(msgDados);
            }
            catch (Exception e)
            {
                msgResultado = String.Format(M5611, e.Message);
                cResultado = 5611;
                return "";
            }

            // verificar se tem CNPJ/CPF do Prestador
            if (docDadosMsg.GetElementsByTagName("Prestador").Count == 0)
            {
                // GetElementsByTagName searches the whole tree, so a Prestador element at any
                // depth passes this test. Only the first one found is used below.
                msgResultado = String.Format(M5612);
                cResultado = 5612;
                return "";
            }

            // The list is fetched a second time here. Index 0 is the first Prestador in document
            // order.
            XmlNodeList elemListDadosMsg = docDadosMsg.GetElementsByTagName("Prestador");

            // validar CPF/CNPJ do Prestador
            if (((XmlElement)elemListDadosMsg[0]).GetElementsByTagName("Cnpj").Count > 0)
            {
                // The presence test looks for Cnpj anywhere inside Prestador, but the value is
                // read through the CpfCnpj/Cnpj child path. A Prestador that carries only a Cpf
                // goes to the else branch and gets 5613.
                CNPJPrestador = elemListDadosMsg[0]["CpfCnpj"]["Cnpj"].InnerText;
            }
            else
            {
                // The provider must be identified by CNPJ. A provider identified only by CPF is
                // refused here, before the licence or the URL is checked.
                msgResultado = String.Format(M5613);
                cResultado = 5613;
                return "";
            }

            // ValidarCNPJ receives the element text exactly as written, with no trimming. The
            // rejected value is echoed back inside M5614.
            if (!ValidarCNPJ(CNPJPrestador))
            {
                msgResultado = String.Format(M5614, CNPJPrestador);
                cResultado = 5614;
                return "";
            }

            // validar licença
            cResultado = ValidaLicenca(tipoAmbiente, CNPJPrestador, licenca, out msgResultado, "GerarNfse", true);

            // ValidaLicenca is keyed by environment, provider CNPJ, licence and the operation name
            // "GerarNfse". Any positive code stops the request, with msgResultado already filled
            // by that call.
            if (cResultado > 0)
            {
                return "";
            }

            // selecionar URL
            cResultado = SelURL_v2(cMunicipio, tipoAmbiente, "GerarNfse", out urlWS, out operacao, out msgResultado, out outMsgKey, out outVersao, out certValidacao);

            // SelURL_v2 resolves the endpoint for this municipality, environment and operation. A
            // positive code means there is no usable entry, and the request ends before anything
            // is sent.
            if (cResultado > 0)
            {
                return "";
            }

            // Each table test uses IndexOf(...) > 0, so a match at position 0 counts as a miss.
            // Being a substring test, it also matches any entry that contains the code as text.
            // The first matching test wins, so a code listed in two tables is served by whichever
            // branch comes first.
            if (TabMuneReceita.IndexOf(cMunicipio) > 0)
            {
                // The header fixes version="2.02", while versaoDados carries the caller's version
                // with whitespace trimmed. For example, " 2.02 " becomes
                // <versaoDados>2.02</versaoDados>.
                cabecMsg = String.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><cabecalho versao=\"2.02\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><versaoDados>{0}</versaoDados></cabecalho>",
                versao.Trim());

                // chamar o webservice
                WSeReceita.NfseWebService ws = new WSeReceita.NfseWebService();

                // verificar se usa proxy
                if (!String.IsNullOrEmpty(proxy))
                {
                    // The second argument sets BypassProxyOnLocal, so local addresses are reached
                    // directly. Credentials are attached only when a user name is given; a
                    // password without a user name is ignored.
                    WebProxy webProxy = new WebProxy(proxy, true);

                    if (!String.IsNullOrEmpty(usuario))
                    {
                        webProxy.Credentials = new NetworkCredential(usuario, senha);
                    }

                    ws.Proxy = webProxy;
                }

                // outMsgKey becomes the SOAP client Timeout in milliseconds, so "60000" allows one
                // minute. The parse sits outside the try, so a non-numeric value throws
                // FormatException out of this method instead of becoming a result code.
                ws.Timeout = (int.Parse(outMsgKey));

                if (!certValidacao)
                {
                    // ServerCertificateValidationCallback is static and applies to the whole
                    // process. While ignoreCertCallback is attached, other HTTPS requests running
                    // at the same time also use it, which is why every branch detaches it once its
                    // call ends.
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                try
                {
                    ws.Url = urlWS;
                    // The header and the data message go as two string parameters. The proxy class
                    // writes the SOAP envelope itself, so SoapMsgTx and SoapMsgRx stay "".
                    xmlRetorno = ws.GerarNfse(cabecMsg, msgDados);

                    // A null or empty reply counts as failure 5018. xmlRetorno is set to "" so the
                    // extractors always get a string, which means the argument formatted into
                    // M5018 is always empty.
                    if (String.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = String.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        // 5000 is the success code. Only a non-empty reply reaches it, and that
                        // reply is returned unchanged.
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException e)
                {
                    // A timeout is reported together with the configured timeout value from
                    // outMsgKey, so the message shows the limit that was hit.
                    msgResultado = String.Format(M5015, outMsgKey.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    // CryptographicException is reported separately as 5016, ahead of the general
                    // handler below.
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    // Every other exception goes to trataConectividade. It receives the text
                    // prefixed with "Erro: " and sets both the message and cResultado.
                    msgResultado = trataConectividade("Erro: " +  e.Message, out cResultado);
                }
                finally
                {
                    // This branch detaches the callback in a finally block. The later branches
                    // detach it right after the try instead, which is still reached after every
                    // failure because the last catch accepts any Exception.
                    if (!certValidacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                // The three lists are extracted even after a failure, when xmlRetorno is "", so
                // the out lists always receive whatever the extractors return for that text.
                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                // The reply is returned whatever cResultado holds, so callers must read cResultado
                // to tell success (5000) from failure.
                return xmlRetorno;
            }

            // Like the branch above, this one runs before the certificate lookup and sends no
            // client certificate.
            if (TabMunPortalFacil.IndexOf(cMunicipio) > 0)
            {
                // This service takes a header in its own namespace with version="2.00" fixed; only
                // versaoDados follows the caller's value.
                cabecMsg = String.Format("<cabecalho xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\" versao=\"2.00\"><versaoDados>{0}</versaoDados></cabecalho>",
                versao.Trim());

                // chamar o webservice
                WSPortalFacil.NfseWSService ws = new WSPortalFacil.NfseWSService();

                // verificar se usa proxy
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy webProxy = new WebProxy(proxy, true);

                    if (!String.IsNullOrEmpty(usuario))
                    {
                        webProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = webProxy;
                }

                // The same timeout rule applies: outMsgKey is parsed as milliseconds outside the
                // try.
                ws.Timeout = (int.Parse(outMsgKey));

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                // Assigning SecurityProtocol replaces the process-wide protocol choice with TLS
                // 1.2 alone. The setting remains in effect for later requests from this process,
                // including other branches and other calls.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    ws.Url = urlWS;
                    // As in the first branch, the header and data travel as two parameters through
                    // the proxy class.
                    xmlRetorno = ws.GerarNfse(cabecMsg, msgDados);

                    if (String.IsNullOrEmpty(xmlRetorno))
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
                catch (System.TimeoutException e)
                {
                    msgResultado = String.Format(M5015, outMsgKey.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " +  e.Message, out cResultado);
                }

                // This detach runs after both success and every caught failure, keeping the
                // process-wide callback attached only for the duration of this call.
                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                // Extraction runs on the reply, or on "" when the call failed.
                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            // This branch sends a header in the ABRASF namespace with version="2.00" fixed,
            // through its own proxy class and without a certificate.
            if (TabMunSEMFAZ.IndexOf(cMunicipio) > 0)
            {
                cabecMsg = String.Format("<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.00\"><versaoDados>{0}</versaoDados></cabecalho>",
                versao.Trim());

                // chamar o webservice
                WSPortoVelho.NfseWSService ws = new WSPortoVelho.NfseWSService();

                // verificar se usa proxy
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy webProxy = new WebProxy(proxy, true);

                    if (!String.IsNullOrEmpty(usuario))
                    {
                        webProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = webProxy;
                }

                // Timeout comes from outMsgKey in milliseconds, as in the branches above.
                ws.Timeout = (int.Parse(outMsgKey));

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                // TLS 1.2 is forced process-wide before the call, as in the branch above.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    ws.Url = urlWS;
                    // The call and its result codes follow the same pattern as the first branch.
                    xmlRetorno = ws.GerarNfse(cabecMsg, msgDados);

                    if (String.IsNullOrEmpty(xmlRetorno))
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
                catch (System.TimeoutException e)
                {
                    msgResultado = String.Format(M5015, outMsgKey.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " +  e.Message, out cResultado);
                }

                // Detaching here pairs with the attach above; the last catch accepts any
                // Exception, so this line is reached on every path out of the try.
                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            // This service authenticates with a user name and password sent inside the SOAP body.
            // Both are taken from nomeCertificado instead of a certificate, which is why this
            // branch runs before the certificate lookup.
            if (TabMunFiorilli.IndexOf(cMunicipio) > 0)
            {
                string NomeWSUserName = "";
                string NomeSenhaUsuario = "";

                // An empty nomeCertificado has no credentials to extract, so it fails with 5406
                // and an empty detail.
                if (String.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = String.Format(M5406,"");
                    cResultado = 5406;
                    return "";
                }

                // The value is trimmed before the prefix test, so " CNPJ|..." with leading spaces
                // still matches.
                nomeCertificado = nomeCertificado.Trim();

                // The expected form is "CNPJ|user|password". For example, "CNPJ|abc|xyz" splits
                // into ["CNPJ","abc","xyz"], giving the user "abc" and the password "xyz" after
                // trimming.
                if (nomeCertificado.StartsWith("CNPJ|"))
                {
                    try
                    {
                        string[] arrUserNameSenhaUsuario = nomeCertificado.Split(new char[] { '|' });

                        // "CNPJ|abc" yields only two parts and gets 5407. Parts after the third
                        // are ignored, so "CNPJ|u|p|q" yields the password "p", and a password
                        // containing '|' is cut at that character.
                        if (arrUserNameSenhaUsuario.Length < 3)
                        {
                            msgResultado = String.Format(M5407, nomeCertificado);
                            cResultado = 5407;
                            return "";
                        }

                        NomeWSUserName = arrUserNameSenhaUsuario[1].Trim();
                        NomeSenhaUsuario = arrUserNameSenhaUsuario[2].Trim();
                    }
                    catch (Exception e)
                    {
                        // The catch returns 5406 with the full nomeCertificado and the exception
                        // message in the detail.
                        msgResultado = String.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + e.Message + "]");
                        cResultado = 5406;
                        return "";
                    }
                }
                else
                {
                    // Any value without the "CNPJ|" prefix is rejected with 5410, which is a
                    // different code from the "CPF|" branch below.
                    msgResultado = String.Format(M5410, nomeCertificado);
                    cResultado = 5410;
                    return "";
                }

                cabecMsg = String.Format("<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>{0}</versaoDados></cabecalho>",
                    versao.Trim());

                string SoapTx;
                string Header;
                string Body;

                SoapTx = "";
                Header = "";
                Body = "";

                // SoapTx is a format string: {0} receives the SOAP header and {1} the body. Header
                // stays "" here, which produces an empty soapenv:Header.
                SoapTx = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                SoapTx += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ws=\"http://ws.issweb.fiorilli.com.br/\"  xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\">";
                SoapTx += "<soapenv:Header>{0}</soapenv:Header>";
                SoapTx += "<soapenv:Body>{1}</soapenv:Body></soapenv:Envelope>";

                // The data message goes in as raw child markup after eliminaDecXML, followed by
                // username and password elements inside ws:gerarNfse. All three are joined by
                // plain concatenation.
                Body = "<ws:gerarNfse>" + eliminaDecXML(msgDados) + "<username>" + NomeWSUserName + "</username><password>" + NomeSenhaUsuario + "</password></ws:gerarNfse>";

                // SoapMsgTx holds the exact text that is posted and is handed back to the caller
                // through the out parameter.
                SoapMsgTx = String.Format(SoapTx, Header, Body);

                try
                {
                    // chamaWSHTTP2 posts without a client certificate and sets cResultado and
                    // msgResultado itself. The catch replaces them with 5020 only if the helper
                    // throws, in which case SoapMsgRx stays "".
                    SoapMsgRx = chamaWSHTTP2(outMsgKey, SoapMsgTx, urlWS, operacao, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = String.Format(M5020, e.Message);
                    cResultado = 5020;
                }

                // This is the only branch that uses extraiRespostaTXT2, with the element name
                // GerarNfseResposta. The other hand-built branches use extraiRespostaTXT.
                xmlRetorno = extraiRespostaTXT2(SoapMsgRx, "GerarNfseResposta");

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            // This service expects the credentials in a WS-Security UsernameToken header, and the
            // header and data messages as CDATA text inside the body.
            if (TabMunSAATRI.IndexOf(cMunicipio) > 0)
            {
                string NomeWSUserName = "";
                string NomeSenhaUsuario = "";

                if (String.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = String.Format(M5406,"");
                    cResultado = 5406;
                    return "";
                }

                nomeCertificado = nomeCertificado.Trim();

                // The expected form is "CPF|user|password", split the same way as the "CNPJ|"
                // branch: "CPF|abc|xyz" gives "abc" and "xyz". Fewer than three parts gets 5407.
                if (nomeCertificado.StartsWith("CPF|"))
                {
                    try
                    {
                        string[] arrUserNameSenhaUsuario = nomeCertificado.Split(new char[] { '|' });

                        if (arrUserNameSenhaUsuario.Length < 3)
                        {
                            msgResultado = String.Format(M5407, nomeCertificado);
                            cResultado = 5407;
                            return "";
                        }

                        NomeWSUserName = arrUserNameSenhaUsuario[1].Trim();
                        NomeSenhaUsuario = arrUserNameSenhaUsuario[2].Trim();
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
                    // A value without the "CPF|" prefix gets 5409.
                    msgResultado = String.Format(M5409, nomeCertificado);
                    cResultado = 5409;
                    return "";
                }

                // This header declares version="2.01" and is sent inside the body, unlike the
                // header in the branch above.
                cabecMsg = String.Format("<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>{0}</versaoDados></cabecalho>",
                    versao.Trim());

                string SoapTx;
                string Header;
                string Body;

                SoapTx = "";
                Header = "";
                Body = "";

                SoapTx = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                SoapTx += "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
                SoapTx += "<s:Header>{0}</s:Header>";
                SoapTx += "<s:Body>{1}</s:Body></s:Envelope>";

                // In SOAP, mustUnderstand="1" requires the receiver to process this Security
                // header or return a fault. The password is sent with the PasswordText type,
                // meaning it appears as plain text inside the envelope.
                Header = "<wsse:Security s:mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\" xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">";
                Header += "<wsse:UsernameToken wsu:Id=\"UsernameToken-18\">";
                // The user name and password are trimmed again here; they were already trimmed
                // when taken from the split.
                Header = Header + "<wsse:Username>" + NomeWSUserName.Trim() + "</wsse:Username>";
                Header = Header + "<wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">" + NomeSenhaUsuario.Trim() + "</wsse:Password>";
                Header += "</wsse:UsernameToken></wsse:Security>";

                // xmlns="" on the two child elements takes them out of the default namespace
                // declared on GerarNfseRequest, so the service sees them unqualified.
                Body = "<nfse:GerarNfseRequest xmlns=\"http://nfse.abrasf.org.br\">";
                // CDATA lets the header and data XML travel unescaped as text. Any "]]>" inside
                // them would end the section early.
                Body = Body + "<nfseCabecMsg xmlns=\"\"><![CDATA[" + cabecMsg + "]]></nfseCabecMsg>";
                Body = Body + "<nfseDadosMsg xmlns=\"\"><![CDATA[" + msgDados + "]]></nfseDadosMsg>";
                Body += "</nfse:GerarNfseRequest>";

                SoapMsgTx = String.Format(SoapTx, Header, Body);

                try
                {
                    // The same helper as the branch above carries this envelope, without a client
                    // certificate; only the header and body differ.
                    SoapMsgRx = chamaWSHTTP2(outMsgKey, SoapMsgTx, urlWS, operacao, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = String.Format(M5020, e.Message);
                    cResultado = 5020;
                }

                // Empty default-namespace declarations (xmlns="") are removed from the reply
                // before the outputXML element is extracted.
                xmlRetorno = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            // This service takes only the data message. cabecMsg is cleared and never sent, and no
            // certificate is attached.
            if (TabMunSuperNova.IndexOf(cMunicipio) > 0)
            {
                cabecMsg = "";

                // chamar o webservice
                WSSuperNova.IuWebServiceIssDigitalservice ws = new WSSuperNova.IuWebServiceIssDigitalservice();

                // Here the URL is set before the proxy and timeout, unlike the earlier branches,
                // which set it inside the try just before the call.
                ws.Url = urlWS;

                // verificar se usa proxy
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy webProxy = new WebProxy(proxy, true);

                    if (!String.IsNullOrEmpty(usuario))
                    {
                        webProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = webProxy;
                }

                ws.Timeout = (int.Parse(outMsgKey));

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    // The call has a single argument, the data message, through this service's
                    // proxy class.
                    xmlRetorno = ws.GerarNfse(msgDados);

                    if (String.IsNullOrEmpty(xmlRetorno))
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
                catch (System.TimeoutException e)
                {
                    msgResultado = String.Format(M5015, outMsgKey.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " +  e.Message, out cResultado);
                }

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            // This service authenticates with a token taken from nomeCertificado, sent as a SOAP
            // header object rather than in the body.
            if (TabMunAgili.IndexOf(cMunicipio) > 0)
            {
                string NomeWSToken = "";

                if (String.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = String.Format(M5406,"");
                    cResultado = 5406;
                    return "";
                }

                nomeCertificado = nomeCertificado.Trim();

                // The expected form is "TOKEN|value". "TOKEN|abc" yields the token "abc", and
                // "TOKEN|" alone yields an empty token because the split gives ["TOKEN",""]. Extra
                // parts are ignored.
                if (nomeCertificado.StartsWith("TOKEN|"))
                {
                    try
                    {
                        string[] arrToken = nomeCertificado.Split(new char[] { '|' });

                        if (arrToken.Length < 2)
                        {
                            msgResultado = String.Format(M5407, nomeCertificado);
                            cResultado = 5407;
                            return "";
                        }

                        NomeWSToken = arrToken[1].Trim();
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
                    // A value without the "TOKEN|" prefix gets 5413.
                    msgResultado = String.Format(M5413, nomeCertificado);
                    cResultado = 5413;
                    return "";
                }

                // The header declares version="2.01" in the ABRASF namespace and goes as the first
                // call parameter.
                cabecMsg = String.Format("<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>{0}</versaoDados></cabecalho>",
                    versao.Trim());

                WSAgili.ServicoNFSe ws = new WSAgili.ServicoNFSe();
                WSAgili.Token token = new WSAgili.Token();

                // Assigning TokenValue attaches the token as a SOAP header to every call made
                // through this ws instance, so it must be set before GerarNfse.
                token.Chave = NomeWSToken;
                ws.TokenValue = token;

                // verificar se usa proxy
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy webProxy = new WebProxy(proxy, true);

                    if (!String.IsNullOrEmpty(usuario))
                    {
                        webProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = webProxy;
                }

                ws.Timeout = (int.Parse(outMsgKey));

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    ws.Url = urlWS;
                    // The header, the data and the token header travel together through the proxy
                    // class.
                    xmlRetorno = ws.GerarNfse(cabecMsg, msgDados);

                    if (String.IsNullOrEmpty(xmlRetorno))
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
                catch (System.TimeoutException e)
                {
                    msgResultado = String.Format(M5015, outMsgKey.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " +  e.Message, out cResultado);
                }

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            // verificar certificado do prestador
            X509Certificate2 SecureClientCertificate = new X509Certificate2();

            // Every branch from here on runs after the certificate step. "[SEM_CERTIFICADO]" skips
            // the lookup, and the empty X509Certificate2 created above is then what gets added to
            // ClientCertificates or passed to the HTTPS helpers.
            if (nomeCertificado != "[SEM_CERTIFICADO]")
            {
                // buscaCertNome takes nomeCertificado by ref and fills SecureClientCertificate.
                // Results 0 and 1 both let the request continue; only values above 1 stop it.
                // Every branch below sets cResultado again.
                cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref SecureClientCertificate);

                if (cResultado > 1)
                {
                    return "";
                }
            }

            // This service receives the header and data as escaped element text rather than CDATA,
            // so both pass through trataEscape before being placed in the envelope.
            if (TabMunCoplan.IndexOf(cMunicipio) > 0)
            {
                // The header has no namespace and fixes version="2.00".
                cabecMsg = "<cabecalho versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                string SoapTx = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\"><soapenv:Header/><soapenv:Body><nfse:GerarNfseRequest><nfseCabecMsg>{0}</nfseCabecMsg><nfseDadosMsg>{1}</nfseDadosMsg></nfse:GerarNfseRequest></soapenv:Body></soapenv:Envelope>";
                SoapMsgTx = String.Format(SoapTx, trataEscape(cabecMsg), trataEscape(msgDados));
                
                try
                {
                    // The certificate loaded above is not sent here; chamaWSHTTP2 takes no
                    // certificate argument.
                    SoapMsgRx = chamaWSHTTP2(outMsgKey, SoapMsgTx, urlWS, operacao, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = String.Format(M5020, e.Message);
                    cResultado = 5020;
                }

                // The result is read from the outputXML element of the reply, which is not
                // modified first in this branch.
                xmlRetorno = extraiRespostaTXT(SoapMsgRx, "outputXML");

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            // This envelope uses the SOAP 1.2 namespace, which is why it goes through
            // chamaWSSOAP12; that helper also receives the client certificate.
            if (TabMunfintelISS.IndexOf(cMunicipio) > 0)
            {
                cabecMsg = "<cabecalho versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                // Both messages are wrapped in CDATA, in the iss:cabecalho and iss:xml elements.
                string SoapTx = "<soapenv:Envelope xmlns:soapenv=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:iss=\"https://iss.pontagrossa.pr.gov.br\"><soapenv:Header/><soapenv:Body><iss:GerarNfse><iss:cabecalho><![CDATA[{0}]]></iss:cabecalho><iss:xml><![CDATA[{1}]]></iss:xml></iss:GerarNfse></soapenv:Body></soapenv:Envelope>";
                SoapMsgTx = String.Format(SoapTx, cabecMsg, msgDados);

                try
                {
                    SoapMsgRx = chamaWSSOAP12(outMsgKey, SoapMsgTx, urlWS, operacao, SecureClientCertificate, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = String.Format(M5020, e.Message);
                    cResultado = 5020;
                }

                // The result is read from the GerarNfseResult element of the reply.
                xmlRetorno = extraiRespostaTXT(SoapMsgRx, "GerarNfseResult");

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            // This service takes only the data message, escaped as text inside arg0, with no
            // header message. Its result comes back in an element named return.
            if (TabMunLINK3.IndexOf(cMunicipio) > 0)
            {
                string SoapTx = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:impl=\"http://impl.nfse.services.l3grp.link3.com.br/\"><soapenv:Header/><soapenv:Body><impl:gerarNfse><arg0>{0}</arg0></impl:gerarNfse></soapenv:Body></soapenv:Envelope>";
                SoapMsgTx = String.Format(SoapTx, trataEscape(msgDados));

                try
                {
                    SoapMsgRx = chamaWSHTTP2(outMsgKey, SoapMsgTx, urlWS, operacao, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = String.Format(M5020, e.Message);
                    cResultado = 5020;
                }

                // The element name "return" matches the reply element expected for this service.
                xmlRetorno = extraiRespostaTXT(SoapMsgRx, "return");

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            if (TabMunAMTEC.IndexOf(cMunicipio) > 0)
            {
                cabecMsg = "<cabecalho versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                // The data goes inside ArquivoXML as raw markup, under a SOAP 1.1 envelope with
                // the XML declaration at the top.
                string SoapTx = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><GerarNfse xmlns=\"http://nfse.goiania.go.gov.br/ws/\"><ArquivoXML>{0}</ArquivoXML></GerarNfse></soap:Body></soap:Envelope>";
                // The data's own declaration must go, because a declaration cannot appear inside
                // the envelope. Only the two exact forms shown, with double quotes and UTF-8 in
                // upper or lower case, are removed; any other form stays in place.
                SoapMsgTx = String.Format(SoapTx, msgDados.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "").Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", ""));

                try
                {
                    // This call goes out without a client certificate, even though the lookup
                    // above has run.
                    SoapMsgRx = chamaWSHTTP2(outMsgKey, SoapMsgTx, urlWS, operacao, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = String.Format(M5020, e.Message);
                    cResultado = 5020;
                }

                // The result is read from the GerarNfseResult element of the reply.
                xmlRetorno = extraiRespostaTXT(SoapMsgRx, "GerarNfseResult");

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            // This branch matches one code exactly, with == rather than a table lookup, so
            // substring matches do not apply.
            if (cMunicipio == "5101803")
            {
                cabecMsg = "<cabecalho versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                // The operation element name is used for the request wrapper, and the same name
                // with a Response suffix is used to extract the reply below.
                string SoapTx = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Header/><soapenv:Body><gerarnfse_barradogarcas.Execute  xmlns=\"http://www.abrasf.org.br/nfse.xsd\">{0}</gerarnfse_barradogarcas.Execute></soapenv:Body></soapenv:Envelope>";
                // eliminaDecXML is applied because the data becomes raw child markup of the
                // operation element.
                SoapMsgTx = String.Format(SoapTx, eliminaDecXML(msgDados));

                try
                {
                    SoapMsgRx = chamaWSHTTP2(outMsgKey, SoapMsgTx, urlWS, operacao, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = String.Format(M5020, e.Message);
                    cResultado = 5020;
                }

                // The element name here must match the operation element sent above, with the
                // Response suffix.
                xmlRetorno = extraiRespostaTXT(SoapMsgRx, "gerarnfse_barradogarcas.ExecuteResponse");

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            if (TabMunDigiFred.IndexOf(cMunicipio) > 0)
            {
                // The header carries its own XML declaration; that is possible only because it
                // travels inside CDATA.
                cabecMsg = String.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.00\"><versaoDados>{0}</versaoDados></cabecalho>",versao.Trim());

                string SoapTx = "";
                SoapTx += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
                SoapTx += "<soapenv:Header/>";
                SoapTx += "<soapenv:Body>";
                SoapTx += "<nfse:GerarNfseRequest>";
                SoapTx += "<nfseCabecMsg><![CDATA[{0}]]></nfseCabecMsg>";
                SoapTx += "<nfseDadosMsg><![CDATA[{1}]]></nfseDadosMsg>";
                SoapTx += "</nfse:GerarNfseRequest>";
                SoapTx += "</soapenv:Body>";
                SoapTx += "</soapenv:Envelope>";

                // String.Format fills {0} with the header and {1} with the data. The template's
                // only braces are those two placeholders, so the messages are inserted unchanged.
                SoapMsgTx = String.Format(SoapTx, cabecMsg, msgDados);

                try
                {
                    SoapMsgRx = chamaWSHTTP2(outMsgKey, SoapMsgTx, urlWS, operacao, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = String.Format(M5020, e.Message);
                    cResultado = 5020;
                }

                // As in the other ABRASF-style envelopes, the result is read from outputXML.
                xmlRetorno = extraiRespostaTXT(SoapMsgRx, "outputXML");

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            // Only tipoAmbiente 1 selects the WSMaringa proxy class; every other value selects
            // WSMaringaTeste. Both get the same URL from SelURL_v2, the same certificate and the
            // same settings, and both pass only the data message.
            if (TabMunISSe.IndexOf(cMunicipio) > 0)
            {
                if (tipoAmbiente == 1)
                {
                    WSMaringa.NfseServicesService ws = new WSMaringa.NfseServicesService();
                    ws.Url = urlWS;
                    // Adding the certificate makes the proxy present it for TLS client
                    // authentication, or the empty certificate when "[SEM_CERTIFICADO]" was given.
                    ws.ClientCertificates.Add(SecureClientCertificate);

                    // verificar se usa proxy
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy webProxy = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            webProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        ws.Proxy = webProxy;
                    }

                    ws.Timeout = (int.Parse(outMsgKey));

                    if (!certValidacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }

                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // Expect100Continue is also process-wide: later POSTs in this process wait for
                    // the server's 100 Continue before sending the body.
                    ServicePointManager.Expect100Continue = true;

                    try
                    {
                        // The production call passes only the data message; no header message is
                        // built for this service.
                        xmlRetorno = ws.GerarNfse(msgDados);

                        if (String.IsNullOrEmpty(xmlRetorno))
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
                    catch (System.TimeoutException e)
                    {
                        msgResultado = String.Format(M5015, outMsgKey.ToString(), e.Message);
                        cResultado = 5015;
                    }
                    catch (CryptographicException e)
                    {
                        msgResultado = String.Format(M5016, e.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        msgResultado = trataConectividade("Erro: " +  e.Message, out cResultado);
                    }

                    // Detaching here ends the process-wide override for the production path.
                    if (!certValidacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }

                }
                else
                {
                    WSMaringaTeste.NfseServicesService ws = new WSMaringaTeste.NfseServicesService();
                    ws.Url = urlWS;
                    ws.ClientCertificates.Add(SecureClientCertificate);

                    // verificar se usa proxy
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy webProxy = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            webProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        ws.Proxy = webProxy;
                    }

                    ws.Timeout = (int.Parse(outMsgKey));

                    if (!certValidacao)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }

                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // The test path makes the same process-wide TLS and Expect100Continue changes
                    // as the production path.
                    ServicePointManager.Expect100Continue = true;

                    try
                    {
                        xmlRetorno = ws.GerarNfse(msgDados);

                        if (String.IsNullOrEmpty(xmlRetorno))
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
                    catch (System.TimeoutException e)
                    {
                        msgResultado = String.Format(M5015, outMsgKey.ToString(), e.Message);
                        cResultado = 5015;
                    }
                    catch (CryptographicException e)
                    {
                        msgResultado = String.Format(M5016, e.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        msgResultado = trataConectividade("Erro: " +  e.Message, out cResultado);
                    }

                    if (!certValidacao)
                    {
                        // Detaching here ends the process-wide override for the test path.
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                // Extraction is shared by both environment paths and runs once after either of
                // them.
                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            if (TabMunSistemas4R.IndexOf(cMunicipio) > 0)
            {
                // The certificate is attached and the URL set before the proxy and timeout; this
                // service's call is named Execute.
                WS4RGerarNfse.GerarNfse ws = new WS4RGerarNfse.GerarNfse();
                ws.ClientCertificates.Add(SecureClientCertificate);
                ws.Url = urlWS;

                // verificar se usa proxy
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy webProxy = new WebProxy(proxy, true);

                    if (!String.IsNullOrEmpty(usuario))
                    {
                        webProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = webProxy;
                }

                ws.Timeout = (int.Parse(outMsgKey));

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    // Execute takes only the data message, and its return value is handled exactly
                    // like GerarNfse in the other branches.
                    xmlRetorno = ws.Execute(msgDados);

                    if (String.IsNullOrEmpty(xmlRetorno))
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
                catch (System.TimeoutException e)
                {
                    msgResultado = String.Format(M5015, outMsgKey.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " +  e.Message, out cResultado);
                }

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            // This branch sends both messages through its proxy class, with the client certificate
            // attached.
            if (TabGovDigital.IndexOf(cMunicipio) > 0)
            {
                WSGovDigital.NfseServiceImplPocosService ws = new WSGovDigital.NfseServiceImplPocosService();
                ws.ClientCertificates.Add(SecureClientCertificate);
                ws.Url = urlWS;

                // verificar se usa proxy
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy webProxy = new WebProxy(proxy, true);

                    if (!String.IsNullOrEmpty(usuario))
                    {
                        webProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = webProxy;
                }

                ws.Timeout = (int.Parse(outMsgKey));

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    // The header is built inside the try with version="2.01" and its own XML
                    // declaration. Nothing in building it can fail through a network error.
                    cabecMsg = String.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>{0}</versaoDados></cabecalho>",
                    versao.Trim());

                    // The header and data go as two parameters, as in the first branch.
                    xmlRetorno = ws.GerarNfse(cabecMsg, msgDados);

                    if (String.IsNullOrEmpty(xmlRetorno))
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
                catch (System.TimeoutException e)
                {
                    msgResultado = String.Format(M5015, outMsgKey.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " +  e.Message, out cResultado);
                }

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            // This service takes a header declaring version="2.02" with an XML declaration, plus
            // the data, over a certificate-authenticated connection.
            if (TabMunJP.IndexOf(cMunicipio) > 0)
            {

                cabecMsg = String.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\"><versaoDados>{0}</versaoDados></cabecalho>",
                versao.Trim());

                // chamar o webservice
                WSJPessoa.NfseWSService ws = new WSJPessoa.NfseWSService();
                ws.ClientCertificates.Add(SecureClientCertificate);
                ws.Url = urlWS;

                // verificar se usa proxy
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy webProxy = new WebProxy(proxy, true);

                    if (!String.IsNullOrEmpty(usuario))
                    {
                        webProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = webProxy;
                }

                ws.Timeout = (int.Parse(outMsgKey));

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    // The call and its result codes follow the shared pattern.
                    xmlRetorno = ws.GerarNfse(cabecMsg, msgDados);

                    if (String.IsNullOrEmpty(xmlRetorno))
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
                catch (System.TimeoutException e)
                {
                    msgResultado = String.Format(M5015, outMsgKey.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " +  e.Message, out cResultado);
                }

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            if (TabMunPortalFacil.IndexOf(cMunicipio) > 0)
            {
                cabecMsg = String.Format("<cabecalho xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\" versao=\"2.00\"><versaoDados>{0}</versaoDados></cabecalho>",
                versao.Trim());

                // chamar o webservice
                WSPortalFacil.NfseWSService ws = new WSPortalFacil.NfseWSService();
                ws.ClientCertificates.Add(SecureClientCertificate);
                ws.Url = urlWS;

                // verificar se usa proxy
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy webProxy = new WebProxy(proxy, true);

                    if (!String.IsNullOrEmpty(usuario))
                    {
                        webProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = webProxy;
                }

                ws.Timeout = (int.Parse(outMsgKey));

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    xmlRetorno = ws.GerarNfse(cabecMsg, msgDados);

                    if (String.IsNullOrEmpty(xmlRetorno))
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
                catch (System.TimeoutException e)
                {
                    msgResultado = String.Format(M5015, outMsgKey.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " +  e.Message, out cResultado);
                }

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            // The header declares version="2.02". Both messages go as CDATA, and the envelope is
            // built by concatenation rather than String.Format.
            if (TabMunWebISS_v2.IndexOf(cMunicipio) > 0)
            {
                cabecMsg = "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                string SoapTx = "";
                SoapTx += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
                SoapTx += "<soapenv:Header/>";
                SoapTx += "<soapenv:Body>";
                SoapTx += "<nfse:GerarNfseRequest>";
                SoapTx += "<nfseCabecMsg><![CDATA[" + cabecMsg + "]]></nfseCabecMsg>";
                SoapTx += "<nfseDadosMsg><![CDATA[" + msgDados + "]]></nfseDadosMsg>";
                SoapTx += "</nfse:GerarNfseRequest>";
                SoapTx += "</soapenv:Body>";
                SoapTx += "</soapenv:Envelope>";
                
                // SoapMsgTx is the finished envelope text, both posted and returned to the caller.
                SoapMsgTx = SoapTx;

                try
                {
                    // chamaWSHTTPS2 receives the client certificate, unlike chamaWSHTTP2.
                    SoapMsgRx = chamaWSHTTPS2(outMsgKey, SoapMsgTx, urlWS, operacao, SecureClientCertificate, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = String.Format(M5020, e.Message);
                    cResultado = 5020;
                }

                // Empty xmlns="" declarations are stripped from the reply before outputXML is
                // extracted.
                xmlRetorno = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            // Here versao fills both the version attribute and versaoDados. A dsig prefix is
            // declared on the header, which is placed as raw markup.
            if (TabMunAVMB.IndexOf(cMunicipio) > 0)
            {
                cabecMsg = "<cabecalho versao=\"" + versao.Trim() + "\" xmlns:dsig=\"http://www.w3.org/2000/09/xmldsig#\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                string SoapTx = "";
                SoapTx += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns=\"http://nfse.abrasf.org.br\">";
                SoapTx += "<soapenv:Header/>";
                SoapTx += "<soapenv:Body>";
                SoapTx += "<GerarNfse>";
                SoapTx += "<parameters>";
                SoapTx += "<nfseCabecMsg>" + cabecMsg + "</nfseCabecMsg>";
                // The data is placed as raw markup, so its XML declaration is removed in the two
                // exact forms shown, as in the GerarNfse/ArquivoXML branch.
                SoapTx += "<nfseDadosMsg>" + msgDados.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>","").Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>","") + "</nfseDadosMsg>";
                SoapTx += "</parameters>";
                SoapTx += "</GerarNfse>";
                SoapTx += "</soapenv:Body>";
                SoapTx += "</soapenv:Envelope>";

                SoapMsgTx = SoapTx;

                try
                {
                    // chamaWSHTTPS3 is the certificate-carrying helper used for this service.
                    SoapMsgRx = chamaWSHTTPS3(outMsgKey, SoapMsgTx, urlWS, operacao, SecureClientCertificate, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = String.Format(M5020, e.Message);
                    cResultado = 5020;
                }

                // The reply is cleaned of xmlns="" and read from outputXML, as in the branch
                // above.
                xmlRetorno = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            // versao fills both the version attribute and versaoDados. For example, " 2.01 " gives
            // version="2.01" and <versaoDados>2.01</versaoDados>.
            if (TabMunTiplan_v2.IndexOf(cMunicipio) > 0)
            {
                cabecMsg = String.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"{0}\"><versaoDados>{1}</versaoDados></cabecalho>",
                    versao.Trim(), versao.Trim());

                WSTiplanv2.NfseWSService ws = new WSTiplanv2.NfseWSService();
                ws.ClientCertificates.Add(SecureClientCertificate);
                ws.Url = urlWS;

                // verificar se usa proxy
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy webProxy = new WebProxy(proxy, true);

                    if (!String.IsNullOrEmpty(usuario))
                    {
                        webProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = webProxy;
                }

                ws.Timeout = (int.Parse(outMsgKey));

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    // The header and data go as two parameters through this service's proxy class.
                    xmlRetorno = ws.GerarNfse(cabecMsg, msgDados);

                    if (String.IsNullOrEmpty(xmlRetorno))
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
                catch (System.TimeoutException e)
                {
                    msgResultado = String.Format(M5015, outMsgKey.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " +  e.Message, out cResultado);
                }

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            // Each entry in the list has the form "[code-name]". Because the list begins with '[',
            // its first code sits at index 1 and passes the > 0 test. Only the numeric code
            // matters; the names around it are just more text being searched.
            if ("[3202405-Guarapari/ES][3118601-Contagem/MG][3113404-Caratinga/MG][3511102-Catanduva/SP][3525201-Jarinu/SP][3504008-Assis/SP][3305505-Saquarema/RJ][4313375-Nova Santa Rita/RS][4201307-Araquari/SC][4310207-Ijui/RS][4205902-Gaspar/SC][4118501-Pato Branco/PR][4309407-Guapore/RS][3541505-Presidente Venceslau/SP][3530300-Mirassol/SP]".IndexOf(cMunicipio) > 0)
            {
                cabecMsg = string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"{0}\"><versaoDados>{1}</versaoDados></cabecalho>",
                    versao.Trim(), versao.Trim());

                // The header is sent as a SOAP header object with versao and versaoDados both
                // taken from the trimmed versao. GerarNfse itself passes only the data.
                WSPronin203.Cabecalho cabecalho = new WSPronin203.Cabecalho();

                cabecalho.versao = versao.Trim();
                cabecalho.versaoDados = versao.Trim();

                WSPronin203.BasicHttpBinding_INFSEGeracao ws = new WSPronin203.BasicHttpBinding_INFSEGeracao();
                // ws.cabecalho must be set before the call so that the header object goes with the
                // request.
                ws.cabecalho = cabecalho;

                ws.Url = urlWS;
                ws.ClientCertificates.Add(SecureClientCertificate);

                // verificar se usa proxy
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy webProxy = new WebProxy(proxy, true);

                    if (!String.IsNullOrEmpty(usuario))
                    {
                        webProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = webProxy;
                }

                ws.Timeout = (int.Parse(outMsgKey));

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    // The call passes only the data message; the header travels as the SOAP header
                    // object set above.
                    xmlRetorno = ws.GerarNfse(msgDados);

                    if (String.IsNullOrEmpty(xmlRetorno))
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
                catch (System.TimeoutException e)
                {
                    msgResultado = String.Format(M5015, outMsgKey.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " +  e.Message, out cResultado);
                }

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            // The branches from here use the WSNFSe proxy class, which is reached through the
            // NFSe_Util namespace without its own using directive.
            if (TabMunpBH.IndexOf(cMunicipio) > 0)
            {
                // This header fixes version 1.00 in both places and ignores the caller's versao.
                cabecMsg = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"1.00\"><versaoDados>1.00</versaoDados></cabecalho>";

                WSNFSe.NfseWSService ws = new WSNFSe.NfseWSService();
                ws.ClientCertificates.Add(SecureClientCertificate);
                ws.Url = urlWS;

                // verificar se usa proxy
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy webProxy = new WebProxy(proxy, true);

                    if (!String.IsNullOrEmpty(usuario))
                    {
                        webProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = webProxy;
                }

                ws.Timeout = (int.Parse(outMsgKey));

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                // These settings are process-wide. DefaultConnectionLimit 9999 raises the number
                // of concurrent connections allowed per host for every later request in this
                // process.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.DefaultConnectionLimit = 9999;

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    // The call and its result codes follow the shared pattern.
                    xmlRetorno = ws.GerarNfse(cabecMsg, msgDados);

                    if (String.IsNullOrEmpty(xmlRetorno))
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
                catch (System.TimeoutException e)
                {
                    msgResultado = String.Format(M5015, outMsgKey.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " +  e.Message, out cResultado);
                }

                if (!certValidacao)
                {
                    ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                listaNFSe = ExtrairNFSe(xmlRetorno);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(xmlRetorno);

                return xmlRetorno;
            }

            // No branch matched, so nothing was sent. Certificate-dependent codes reach this point
            // only after the certificate lookup above has succeeded.
            msgResultado = String.Format(M5602, cMunicipio);
            cResultado = 5602;
            return "";
        }
    }
}
