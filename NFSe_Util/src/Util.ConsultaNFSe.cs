/*
 * Queries service invoices from municipal web services. It checks the inputs and the licence, then
 * takes the endpoint, timeout and a certificate-check flag from SelURL. It then picks one branch
 * by municipality code, either by exact match or by lookup in a TabMun* string. Each branch builds
 * its own request XML from the same provider, number, period, customer and intermediary
 * parameters. It signs the request with Assinar where required, sends it through a generated SOAP
 * proxy or a hand-built HTTP POST, and sets cResultado and msgResultado. Two branches run before
 * buscaCertNome loads the client certificate, the rest need it, and all share process-wide
 * ServicePointManager settings.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Text;
using System.Xml;
using System.Windows.Forms;

namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        /// <summary>
        /// Returns the service reply text, or "" when a check fails before any call. cResultado and
        /// msgResultado are set on every path, and 5000 means a non-empty reply arrived. msgDados
        /// works as an output: each branch overwrites it with the request it built, which may be
        /// signed, wrapped in an envelope or body-extracted depending on the branch. versao,
        /// tipoAmbiente and several query fields are read only by some branches, so a value that
        /// matters for one group may be ignored by another.
        /// </summary>
        public string ConsultaNFSe(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados, out int cResultado, out string msgResultado, string CNPJPrestador, string IMPrestador, string NumeroNfse, string DataInicial, string DataFinal, string CNPJTomador, string CPFTomador, string IMTomador, string RSIntermediario, string CNPJIntermediario, string CPFIntermediario, string IMIntermediario, out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca)
        {
            // Header document sent as the first argument by the proxy branches whose operation
            // takes a separate header. It stays empty elsewhere, and the TabMunEquiplano branch
            // puts the plain string "1" in it instead of XML.
            string namespaces = "";
            // endereco and xmlns are filled by SelURL below. endereco becomes the Url of every
            // proxy and the target of every hand-built POST.
            string endereco, xmlns;
            // When DesPreVal is false, ignoreCertCallback is hooked into ServicePointManager
            // around each call and unhooked in a finally. When it is true, the callback is left
            // untouched.
            bool DesPreVal;
            // Kept as text and parsed with Int32.Parse as milliseconds in each branch, so "30000"
            // means a 30-second limit. Non-numeric text raises FormatException wherever it is
            // parsed.
            string timeOut;
            // Holds the service reply. Because it starts as "", a branch whose call throws still
            // returns "" and hands "" to the message-list extractor.
            string cabOut = "";
            // Out parameters must be assigned before any return, and the validation returns below
            // come before any other assignment, so these defaults cover them.
            msgResultado = "";
            namespaces = "";
            // listaMensagemRetorno stays "" in branches that never extract messages, such as the
            // TabMunSIGISS group.
            listaMensagemRetorno = "";

            // A missing municipality code stops everything with 5601, since every later choice of
            // endpoint and branch is keyed on it.
            if (String.IsNullOrEmpty(cMunicipio))
            {
                msgResultado = string.Format(M5601);
                cResultado = 5601;
                return "";
            }

            // Every branch needs the provider CNPJ: it feeds the licence check and every request
            // body. Without it the method returns 5605.
            if (String.IsNullOrEmpty(CNPJPrestador))
            {
                msgResultado = string.Format(M5605);
                cResultado = 5605;
                return "";
            }

            string CNPJPrest;
            // The trimmed copy goes only to the licence check. ValidarCNPJ and the request
            // builders work from CNPJPrestador itself and trim it at each use.
            CNPJPrest = CNPJPrestador.Trim();
            // An invalid number returns 5606, with the value as passed formatted into the message.
            if (!ValidarCNPJ(CNPJPrestador))
            {
                msgResultado = string.Format(M5606, CNPJPrestador);
                cResultado = 5606;
                return "";
            }

            // The licence check gets the environment, the trimmed CNPJ and the operation name
            // "ConsultarNfse". Any positive result aborts, leaving that check's own code and
            // message in the out parameters.
            cResultado = ValidaLicenca(tipoAmbiente, CNPJPrest, licenca, out msgResultado, "ConsultarNfse", true);
            if (cResultado > 0)
                return "";

            // SelURL resolves the endpoint, timeout, namespace and certificate-validation flag for
            // this municipality and service. A positive code ends the call before any network
            // traffic.
            cResultado = SelURL(cMunicipio, tipoAmbiente, "ConsultaNFSe", out endereco, out msgResultado, out timeOut, out xmlns, out DesPreVal);
            if (cResultado > 0) return "";

            // Branch selection is a substring search: a code matches when it occurs in the table
            // string at an index above zero. In a table written like the bracketed inline list
            // further down, the first code sits at index 1 and matches. This group is tested
            // before buscaCertNome, so it needs no installed certificate.
            if (TabMunSimplISS.IndexOf(cMunicipio) > 0)
            {
                string Cnpj = "";
                string ChaveAplicacao = "";
                // In this group nomeCertificado carries credentials instead of a certificate name,
                // so an empty value returns 5406.
                if (String.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = string.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }
                // Trimming first lets a value with leading spaces, such as " CNPJ|123|k1", still
                // pass the prefix test.
                nomeCertificado = nomeCertificado.Trim();
                // Only the form CNPJ|<cnpj>|<key> is accepted. Any other text, such as an ordinary
                // certificate name, falls to the 5410 branch below.
                if (nomeCertificado.StartsWith("CNPJ|"))
                {
                    try
                    {
                        // Example: "CNPJ|123|k1" splits into ["CNPJ", "123", "k1"], so Cnpj comes
                        // from position 1 and ChaveAplicacao from position 2.
                        string[] parametros = nomeCertificado.Split(new char[] { '|' });
                        // "CNPJ|123" yields only two parts and returns 5407. Parts beyond the
                        // third are ignored, so "CNPJ|123|k1|x" still proceeds.
                        if (parametros.Length < 3)
                        {
                            msgResultado = string.Format(M5407, nomeCertificado);
                            cResultado = 5407;
                            return "";
                        }
                        Cnpj = parametros[1].Trim();
                        ChaveAplicacao = parametros[2].Trim();
                    }
                    catch (Exception ex)
                    {
                        // Any exception while splitting is reported as 5406, with both the input
                        // text and the exception message embedded in the result message.
                        msgResultado = string.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + ex.Message + "]");
                        cResultado = 5406;
                        return "";
                    }
                }
                else
                {
                    msgResultado = string.Format(M5410, nomeCertificado);
                    cResultado = 5410;
                    return "";
                }

                string soapString;
                soapString = "";
                // Envelope template with three placeholders: {0} takes the request body built
                // below, and {1} and {2} take the two credential parts. The template has no other
                // braces, which string.Format would otherwise treat as format items.
                soapString = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:sis=\"http://www.sistema.com.br/Sistema.Ws.Nfse\" xmlns:nfse=\"http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd\" xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\" xmlns:sis1=\"http://www.sistema.com.br/Sistema.Ws.Nfse.Cn\">";
                soapString += "<soapenv:Header/><soapenv:Body>";
                soapString += "<sis:ConsultarNfse>{0}<sis:pParam><sis1:P1>{1}</sis1:P1><sis1:P2>{2}</sis1:P2></sis:pParam>";
                soapString += "</sis:ConsultarNfse></soapenv:Body></soapenv:Envelope>";

                // The body elements use the sis: and nfse: prefixes declared on the envelope.
                // msgDados on its own is therefore not namespace-complete until it is placed into
                // the template.
                msgDados = "<sis:ConsultarNfseEnvio>";

                msgDados += "<nfse:Prestador>";
                // Prestador always carries Cnpj. InscricaoMunicipal is added only when IMPrestador
                // is non-empty.
                msgDados += "<nfse:Cnpj>" + CNPJPrestador.Trim() + "</nfse:Cnpj>";
                if (!(String.IsNullOrEmpty(IMPrestador)))
                {
                    msgDados += "<nfse:InscricaoMunicipal>" + IMPrestador.Trim() + "</nfse:InscricaoMunicipal>";
                }
                msgDados += "</nfse:Prestador>";

                // NumeroNfse, the period and the parties are independent filters. Any combination
                // is sent as given, including Prestador alone.
                if (!(String.IsNullOrEmpty(NumeroNfse)))
                {
                    msgDados += "<nfse:NumeroNfse>" + NumeroNfse.Trim() + "</nfse:NumeroNfse>";
                }
                // The period is written only when both dates are present. Supplying only
                // DataInicial drops the period silently rather than failing.
                if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                {
                    msgDados += "<nfse:PeriodoEmissao>";
                    msgDados += "<nfse:DataInicial>" + DataInicial.Trim() + "</nfse:DataInicial>";
                    msgDados += "<nfse:DataFinal>" + DataFinal.Trim() + "</nfse:DataFinal>";
                    msgDados += "</nfse:PeriodoEmissao>";
                }
                // Any one of the three customer fields opens Tomador. CPF wins over CNPJ: with
                // both CPFTomador and CNPJTomador set, only Cpf is written. With only IMTomador
                // set, the Cnpj form is still chosen and filled from CNPJTomador, and a null
                // CNPJTomador there throws NullReferenceException, which nothing in this group
                // catches.
                if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                {
                    msgDados += "<nfse:Tomador>";
                    if (String.IsNullOrEmpty(CPFTomador))
                    {
                        msgDados += "<nfse:CpfCnpj><nfse:Cnpj>" + CNPJTomador.Trim() + "</nfse:Cnpj></nfse:CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<nfse:CpfCnpj><nfse:Cpf>" + CPFTomador.Trim() + "</nfse:Cpf></nfse:CpfCnpj>";
                    }
                    if (!(String.IsNullOrEmpty(IMTomador)))
                    {
                        msgDados += "<nfse:InscricaoMunicipal>" + IMTomador.Trim() + "</nfse:InscricaoMunicipal>";
                    }
                    msgDados += "</nfse:Tomador>";
                }
                // Intermediary data follows the same rule as the customer. Any of the four fields
                // opens the block, RazaoSocial comes first when present, and CPF takes precedence
                // over CNPJ.
                if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                {
                    msgDados += "<nfse:IntermediarioServico>";
                    if (!String.IsNullOrEmpty(RSIntermediario))
                    {
                        msgDados += "<nfse:RazaoSocial>" + RSIntermediario.Trim() + "</nfse:RazaoSocial>";
                    }
                    if (String.IsNullOrEmpty(CPFIntermediario))
                    {
                        msgDados += "<nfse:CpfCnpj><nfse:Cnpj>" + CNPJIntermediario.Trim() + "</nfse:Cnpj></nfse:CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<nfse:CpfCnpj><nfse:Cpf>" + CPFIntermediario.Trim() + "</nfse:Cpf></nfse:CpfCnpj>";
                    }
                    if (!(String.IsNullOrEmpty(IMIntermediario)))
                    {
                        msgDados += "<nfse:InscricaoMunicipal>" + IMIntermediario.Trim() + "</nfse:InscricaoMunicipal>";
                    }

                    msgDados += "</nfse:IntermediarioServico>";
                }
                msgDados += "</sis:ConsultarNfseEnvio>";
                // The credential parts are escaped with SecurityElement.Escape, so characters such
                // as & or < become entities. msgDados is inserted as is because it is markup.
                soapString = string.Format(soapString, msgDados, System.Security.SecurityElement.Escape(Cnpj), System.Security.SecurityElement.Escape(ChaveAplicacao));
                // msgDados is overwritten with ExtSoapBody applied to the finished envelope, the
                // same extraction used on the reply below. The caller therefore does not receive
                // the bare ConsultarNfseEnvio fragment built above.
                msgDados = ExtSoapBody(soapString);

                string Action;
                // The SOAPAction value includes its own double quotes, which go into the HTTP
                // header as written.
                Action = "\"http://www.sistema.com.br/Sistema.Ws.Nfse/INfseService/ConsultarNfse\"";
                // chamaWSHTTP performs the POST and sets cResultado and msgResultado itself. No
                // certificate object is passed, since this group sends its credentials in the
                // body.
                cabOut = chamaWSHTTP(timeOut, soapString, endereco, Action, proxy, usuario, senha, out cResultado, out msgResultado);
                cabOut = ExtSoapBody(cabOut);
                // Messages are read from the extracted body, after ExtSoapBody, rather than from
                // the raw reply.
                listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                return cabOut;

            }
            else if (TabMunSIGISS.IndexOf(cMunicipio) > 0)
            {
                // This group also runs before the certificate lookup. It builds nothing from the
                // query fields: NumeroNfse must already hold the complete request XML, which is
                // only placed into an envelope.
                string soapString;
                string Action;
                // Municipality 4113700 has its own envelope, operation wrapper and SOAPAction, and
                // is sent through chamaWSHTTP rather than chamaWSHTTPSSL.
                if (cMunicipio == "4113700")
                {
                    soapString = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:v1=\"http://iss.londrina.pr.gov.br/ws/v1_01\">";
                    soapString += "<soapenv:Header/><soapenv:Body>";
                    soapString += "<v1:ConsultarNfseServicoPrestado>{0}</v1:ConsultarNfseServicoPrestado>";
                    soapString += "</soapenv:Body></soapenv:Envelope>";
                    Action = "\"http://iss.londrina.pr.gov.br/ws/v1_01#ConsultarNfseServicoPrestado\"";
                    // The caller's XML passes through eliminaDecXML before being embedded, since
                    // an XML declaration is only legal at the very start of a document.
                    soapString = String.Format(soapString, eliminaDecXML(NumeroNfse));
                    // Here msgDados receives the whole envelope, unlike most branches, where it
                    // holds only the request body.
                    msgDados = soapString;
                    cabOut = chamaWSHTTP(timeOut, msgDados, endereco, Action, proxy, usuario, senha, out cResultado, out msgResultado);
                    cabOut = ExtSoapBody(cabOut);
                    // No message list is extracted in this group, so listaMensagemRetorno stays as
                    // initialized.
                    return cabOut;

                }
                // The other codes in the group share a bare envelope whose body is the caller's
                // XML itself. No operation wrapper is added here.
                soapString = "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\">";
                soapString += "<soapenv:Header/><soapenv:Body>{0}</soapenv:Body></soapenv:Envelope>";
                // This SOAPAction is the same for every code in the group except 4113700.
                Action = "\"urn:sigiss_ws#ConsultarNotaPrestador\"";
                soapString = String.Format(soapString, eliminaDecXML(NumeroNfse));
                msgDados = soapString;
                // These codes are sent with chamaWSHTTPSSL, which, like chamaWSHTTP, fills
                // cResultado and msgResultado.
                cabOut = chamaWSHTTPSSL(timeOut, msgDados, endereco, Action, proxy, usuario, senha, out cResultado, out msgResultado);
                cabOut = ExtSoapBody(cabOut);
                return cabOut;

            }
            // Every branch from here on needs the client certificate. buscaCertNome may rewrite
            // nomeCertificado through ref and fills data. The proxy and hand-built branches attach
            // data to their requests, and the signing branches pass nomeCertificado to Assinar.
            X509Certificate2 data = new X509Certificate2();
            cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref data);
            // Results 0 and 1 both continue; only values above 1 abort, with the lookup's message.
            // Because this runs before the remaining branch tests, an unknown municipality with a
            // bad certificate name reports the certificate error, not 5602.
            if (cResultado > 1) return "";
            // First certificate-based group. Its proxy takes the header and the body as two
            // separate string arguments.
            if (TabMunpBH.IndexOf(cMunicipio) > 0)
            {
                // Generated SOAP client. Its built-in Url is replaced with the endpoint from
                // SelURL, so one class serves every municipality in the table.
                WSNFSe.NfseWSService NFSeWSService = new WSNFSe.NfseWSService();
                NFSeWSService.Url = endereco;
                // The certificate is offered for TLS client authentication on this proxy's
                // connections.
                NFSeWSService.ClientCertificates.Add(data);
                // A proxy is used only when an address is given, and the true argument bypasses it
                // for local addresses. Credentials are attached only when usuario is non-empty,
                // with senha passed as is. This setup runs outside the try, so a malformed proxy
                // address throws out of the method.
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    NFSeWSService.Proxy = myProxy;
                }
                // Parsed before the try, so a non-numeric timeOut throws FormatException out of
                // the method instead of becoming a result code.
                NFSeWSService.Timeout = Int32.Parse(timeOut);
                // ServerCertificateValidationCallback is a static event shared by the whole
                // process. The handler added here stays active for every other request until the
                // finally below removes it.
                if (!DesPreVal)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }
                // These ServicePointManager values are process-wide and persist after the method
                // returns. Only this branch sets Expect100Continue to true, raises the connection
                // limit and allows TLS 1.2 without SSL 3. Later calls to other branches inherit
                // these values until they set their own.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.DefaultConnectionLimit = 9999;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // Everything from building the body to the call sits in this try, so the finally
                // can unhook the validation callback on every outcome.
                try
                {
                    // Header document passed as the first argument of ConsultarNfse. It declares
                    // data version 1.00.
                    namespaces = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"1.00\"><versaoDados>1.00</versaoDados></cabecalho>";
                    // The elements below have no prefix and inherit the default namespace declared
                    // on ConsultarNfseEnvio.
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                    msgDados += "<Prestador>";
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!(String.IsNullOrEmpty(IMPrestador)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";

                    if (!(String.IsNullOrEmpty(NumeroNfse)))
                    {
                        msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                    }
                    // Same rule as elsewhere: both dates are needed, and one alone is dropped.
                    if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                    {
                        msgDados += "<PeriodoEmissao>";
                        msgDados += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                        msgDados += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                        msgDados += "</PeriodoEmissao>";
                    }
                    // Customer block with CPF taking precedence over CNPJ. With only IMTomador
                    // set, the Cnpj element is still written from CNPJTomador.
                    if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                    {
                        msgDados += "<Tomador>";
                        if (String.IsNullOrEmpty(CPFTomador))
                        {
                            msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
                        }
                        else
                        {
                            msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMTomador)))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                        }

                        msgDados += "</Tomador>";
                    }
                    // The intermediary block opens when any of its four fields is set, and
                    // RazaoSocial leads.
                    if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                    || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                    {
                        msgDados += "<IntermediarioServico>";
                        if (!String.IsNullOrEmpty(RSIntermediario))
                        {
                            msgDados += "<RazaoSocial>" + RSIntermediario.Trim() + "</RazaoSocial>";
                        }
                        if (String.IsNullOrEmpty(CPFIntermediario))
                        {
                            msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
                        }
                        else
                        {
                            msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMIntermediario)))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
                        }

                        msgDados += "</IntermediarioServico>";
                    }
                    msgDados += "</ConsultarNfseEnvio>";
                    // The reply string is kept unparsed; nothing in it decides the result code
                    // here.
                    cabOut = NFSeWSService.ConsultarNfse(namespaces, msgDados);
                    // An empty or null reply is normalized to "" and reported as 5018, whose
                    // message is formatted with that empty value.
                    if (String.IsNullOrEmpty(cabOut))
                    {
                        cabOut = "";
                        msgResultado = string.Format(M5018, cabOut);
                        cResultado = 5018;
                    }
                    else
                    {
                        // Any non-empty reply counts as 5000, even one that carries the service's
                        // own error list. Such errors show up only through listaMensagemRetorno.
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException e)
                {
                    // A timeout reports 5015, with the configured milliseconds and the exception
                    // text in the message.
                    msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    // Certificate or key failures surface as CryptographicException and map to
                    // 5016.
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    // Any other failure text goes to trataConectividade, which chooses both the
                    // message and cResultado.
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    // The removal mirrors the addition above. Both steps are skipped when
                    // DesPreVal is true, which keeps every -= paired with a +=.
                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                // Runs after any outcome. After a failure cabOut is still "", so the list is
                // extracted from an empty string.
                listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                return cabOut;

            } // Belo Horizonte
            else if (TabMunISSNET.IndexOf(cMunicipio) > 0)
            {
                // Proxy for the TabMunISSNET group. Unlike the previous branch, its ConsultarNfse
                // takes only the body, with no header document.
                WSISSDigital.Servicos ServicosWS = new WSISSDigital.Servicos();
                ServicosWS.Url = endereco;
                // Same client-certificate attachment as the other proxy branches.
                ServicosWS.ClientCertificates.Add(data);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ServicosWS.Proxy = myProxy;
                }
                // Proxy timeout in milliseconds, parsed outside the try like the previous branch.
                ServicosWS.Timeout = Int32.Parse(timeOut);

                // Hooked before the try and unhooked in its finally, as in every proxy branch.
                if (!DesPreVal)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }
                // Allows SSL 3 or TLS 1.2 for the whole process; most later branches set this same
                // pair. Expect100Continue and the connection limit are not touched here, so values
                // left by earlier calls remain in force.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    // Two namespaces are declared: the default one for the operation elements and
                    // tc: for the shared types. That is why identity elements below carry tc:
                    // while Prestador, NumeroNfse and the period do not.
                    msgDados += "<ConsultarNfseEnvio xmlns=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_nfse_envio.xsd\" xmlns:tc=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd\">";
                    msgDados += "<Prestador>";
                    // The provider document type is chosen by length after trimming.
                    // "12345678000199" has 14 characters and goes out as tc:Cnpj. Anything else,
                    // including the 18-character formatted "12.345.678/0001-99", goes out as
                    // tc:Cpf.
                    if (CNPJPrestador.Trim().Length == 14)
                    {
                        msgDados += "<tc:CpfCnpj><tc:Cnpj>" + CNPJPrestador.Trim() + "</tc:Cnpj></tc:CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<tc:CpfCnpj><tc:Cpf>" + CNPJPrestador.Trim() + "</tc:Cpf></tc:CpfCnpj>";
                    }
                    // The optional provider registration also uses the tc: type.
                    if (!(String.IsNullOrEmpty(IMPrestador)))
                    {
                        msgDados += "<tc:InscricaoMunicipal>" + IMPrestador.Trim() + "</tc:InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";

                    if (!(String.IsNullOrEmpty(NumeroNfse)))
                    {
                        // NumeroNfse stays unprefixed in the default namespace.
                        msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                    }
                    if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                    {
                        msgDados += "<PeriodoEmissao>";
                        msgDados += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                        msgDados += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                        msgDados += "</PeriodoEmissao>";
                    }
                    // Customer identity uses the tc: types, with CPF preferred over CNPJ as
                    // elsewhere.
                    if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                    {
                        msgDados += "<Tomador>";
                        if (String.IsNullOrEmpty(CPFTomador))
                        {
                            msgDados += "<tc:CpfCnpj><tc:Cnpj>" + CNPJTomador.Trim() + "</tc:Cnpj></tc:CpfCnpj>";
                        }
                        else
                        {
                            msgDados += "<tc:CpfCnpj><tc:Cpf>" + CPFTomador.Trim() + "</tc:Cpf></tc:CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMTomador)))
                        {
                            msgDados += "<tc:InscricaoMunicipal>" + IMTomador.Trim() + "</tc:InscricaoMunicipal>";
                        }

                        msgDados += "</Tomador>";
                    }
                    // Intermediary elements RazaoSocial, CpfCnpj and InscricaoMunicipal come in
                    // that order, all in the tc: namespace.
                    if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                    || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                    {
                        msgDados += "<IntermediarioServico>";
                        if (!String.IsNullOrEmpty(RSIntermediario))
                        {
                            msgDados += "<tc:RazaoSocial>" + RSIntermediario.Trim() + "</tc:RazaoSocial>";
                        }
                        if (String.IsNullOrEmpty(CPFIntermediario))
                        {
                            msgDados += "<tc:CpfCnpj><tc:Cnpj>" + CNPJIntermediario.Trim() + "</tc:Cnpj></tc:CpfCnpj>";
                        }
                        else
                        {
                            msgDados += "<tc:CpfCnpj><tc:Cpf>" + CPFIntermediario.Trim() + "</tc:Cpf></tc:CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMIntermediario)))
                        {
                            msgDados += "<tc:InscricaoMunicipal>" + IMIntermediario.Trim() + "</tc:InscricaoMunicipal>";
                        }

                        msgDados += "</IntermediarioServico>";
                    }
                    msgDados += "</ConsultarNfseEnvio>";
                    // Single-argument call. The reply goes through the same empty-versus-non-empty
                    // test as the other proxy branches.
                    cabOut = ServicosWS.ConsultarNfse(msgDados);
                    if (String.IsNullOrEmpty(cabOut))
                    {
                        cabOut = "";
                        msgResultado = string.Format(M5018, cabOut);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException e)
                {
                    // Timeout mapping shared with the other branches: 5015 with the configured
                    // value.
                    msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    // Connectivity and other errors are classified by trataConectividade.
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    // Callback removal, skipped when DesPreVal is true, like the matching
                    // addition.
                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                // Messages are extracted with the same helper as the header-based branch above.
                listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                return cabOut;

            } // ISS.NET
            else if (cMunicipio == "2927408")
            {
                // Dedicated proxy for code 2927408, selected by exact comparison rather than a
                // table. The body uses unprefixed elements under a single default namespace.
                WSSalvadorConsultaNfse.ConsultaNfse ConsultaNfse = new WSSalvadorConsultaNfse.ConsultaNfse();
                ConsultaNfse.Url = endereco;
                // The certificate from buscaCertNome authenticates this client.
                ConsultaNfse.ClientCertificates.Add(data);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ConsultaNfse.Proxy = myProxy;
                }
                // This timeout applies to this proxy only; the ServicePointManager settings below
                // are shared by the process.
                ConsultaNfse.Timeout = Int32.Parse(timeOut);
                if (!DesPreVal)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }
                // The protocol choice persists for later requests in the same process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;

                try
                {
                    // Same element order as the earlier branches: Prestador, then optional
                    // NumeroNfse, period, Tomador and IntermediarioServico.
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                    msgDados += "<Prestador>";
                    // The provider is identified by Cnpj here; the length-based Cpf choice of the
                    // TabMunISSNET branch is not repeated.
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!(String.IsNullOrEmpty(IMPrestador)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    if (!(String.IsNullOrEmpty(NumeroNfse)))
                    {
                        msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                    }
                    if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                    {
                        msgDados += "<PeriodoEmissao>";
                        msgDados += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                        msgDados += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                        msgDados += "</PeriodoEmissao>";
                    }
                    // The customer block appears as soon as any customer field is set.
                    if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                    {
                        msgDados += "<Tomador>";
                        if (String.IsNullOrEmpty(CPFTomador))
                        {
                            msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
                        }
                        else
                        {
                            msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMTomador)))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                        }

                        msgDados += "</Tomador>";
                    }
                    // Intermediary block under the same opening rule as the customer block.
                    if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                    || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                    {
                        msgDados += "<IntermediarioServico>";
                        if (!String.IsNullOrEmpty(RSIntermediario))
                        {
                            msgDados += "<RazaoSocial>" + RSIntermediario.Trim() + "</RazaoSocial>";
                        }
                        if (String.IsNullOrEmpty(CPFIntermediario))
                        {
                            msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
                        }
                        else
                        {
                            msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMIntermediario)))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
                        }

                        msgDados += "</IntermediarioServico>";
                    }
                    msgDados += "</ConsultarNfseEnvio>";
                    // The body is the only argument; no header document is sent to this service.
                    cabOut = ConsultaNfse.ConsultarNfse(msgDados);
                    if (String.IsNullOrEmpty(cabOut))
                    {
                        // An empty reply becomes "" with code 5018.
                        cabOut = "";
                        msgResultado = string.Format(M5018, cabOut);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException e)
                {
                    // A timeout is reported with the timeout text and exception message.
                    msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    // A CryptographicException from the TLS client certificate maps to 5016.
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    // Any other exception, for example a name-resolution or connection failure, is
                    // classified by trataConectividade.
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                // Extracted after the finally, so it runs for success and failure alike.
                listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                return cabOut;

            } // Salvador
            else if (cMunicipio == "3304557")
            {
                // Exact match on 3304557 with its own proxy class. Request layout and result
                // handling are the same as in the preceding exact-code branch; only the client
                // type differs.
                WSCarioca.Nfse Carioca = new WSCarioca.Nfse();
                Carioca.Url = endereco;
                // Client certificate for the TLS connection.
                Carioca.ClientCertificates.Add(data);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    Carioca.Proxy = myProxy;
                }
                // Timeout in milliseconds from SelURL, parsed before the try.
                Carioca.Timeout = Int32.Parse(timeOut);
                if (!DesPreVal)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }
                // Shared protocol setting, as in the preceding branches.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;

                try
                {
                    // The body is built inside the try, so the finally still unhooks the callback
                    // if building or sending throws.
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                    msgDados += "<Prestador>";
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!(String.IsNullOrEmpty(IMPrestador)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    if (!(String.IsNullOrEmpty(NumeroNfse)))
                    {
                        msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                    }
                    if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                    {
                        msgDados += "<PeriodoEmissao>";
                        msgDados += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                        msgDados += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                        msgDados += "</PeriodoEmissao>";
                    }
                    // Tomador appears when CPF, CNPJ or registration is given, with CPF taking
                    // precedence.
                    if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                    {
                        msgDados += "<Tomador>";
                        if (String.IsNullOrEmpty(CPFTomador))
                        {
                            msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
                        }
                        else
                        {
                            msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMTomador)))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                        }

                        msgDados += "</Tomador>";
                    }
                    // Optional intermediary data, structured as in the preceding branch.
                    if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                    || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                    {
                        msgDados += "<IntermediarioServico>";
                        if (!String.IsNullOrEmpty(RSIntermediario))
                        {
                            msgDados += "<RazaoSocial>" + RSIntermediario.Trim() + "</RazaoSocial>";
                        }
                        if (String.IsNullOrEmpty(CPFIntermediario))
                        {
                            msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
                        }
                        else
                        {
                            msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMIntermediario)))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
                        }

                        msgDados += "</IntermediarioServico>";
                    }
                    msgDados += "</ConsultarNfseEnvio>";
                    // Reply handling: "" becomes 5018, anything else 5000.
                    cabOut = Carioca.ConsultarNfse(msgDados);
                    if (String.IsNullOrEmpty(cabOut))
                    {
                        cabOut = "";
                        msgResultado = string.Format(M5018, cabOut);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException e)
                {
                    msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    // Failure classification is delegated, as in every proxy branch.
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!DesPreVal)
                    {
                        // Unhooks the handler added before the try.
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                // The message list comes from whatever reply text was received, possibly "".
                listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                return cabOut;

            } // Rio de Janeiro-RJ
            else if (cMunicipio == "2304400")
            {
                // tipoAmbiente 2 selects the WSFortalezaHom proxy class; 1 or any other value
                // falls to the else and uses WSFortalezaProd. Both classes take their Url from
                // SelURL.
                if (tipoAmbiente == 2)
                {
                    // Generated client whose ConsultarNfseV3 takes a header and a signed body.
                    WSFortalezaHom.ServiceGinfesImplServiceService GinfesWS = new WSFortalezaHom.ServiceGinfesImplServiceService();
                    GinfesWS.Url = endereco;
                    // Certificate for TLS; the signature below is made separately by Assinar using
                    // nomeCertificado.
                    GinfesWS.ClientCertificates.Add(data);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        GinfesWS.Proxy = myProxy;
                    }
                    // Parsed outside the try, so an invalid timeout throws out of the method.
                    GinfesWS.Timeout = Int32.Parse(timeOut);

                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try
                    {
                        // Version-3 header in its own prefixed namespace, sent separately from the
                        // signed body.
                        namespaces = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";
                        // The body is built in a separate variable because Assinar's output, not
                        // this text, is what gets sent.
                        string dadosEnvio = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                        // Default namespace for the operation elements and tipos: for the shared
                        // types. So Cnpj and InscricaoMunicipal inside Prestador are prefixed,
                        // while Prestador itself is not.
                        dadosEnvio += "<ConsultarNfseEnvio xmlns:tipos=\"http://www.ginfes.com.br/tipos_v03.xsd\" xmlns=\"http://www.ginfes.com.br/servico_consultar_nfse_envio_v03.xsd\">";
                        dadosEnvio += "<Prestador>";
                        dadosEnvio += "<tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                        if (!(String.IsNullOrEmpty(IMPrestador)))
                        {
                            dadosEnvio += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                        }
                        dadosEnvio += "</Prestador>";
                        // NumeroNfse stays in the default namespace, unprefixed.
                        if (!(String.IsNullOrEmpty(NumeroNfse)))
                        {
                            dadosEnvio += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                        }
                        // The period needs both dates, as in every ABRASF-style layout here.
                        if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                        {
                            dadosEnvio += "<PeriodoEmissao>";
                            dadosEnvio += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                            dadosEnvio += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                            dadosEnvio += "</PeriodoEmissao>";
                        }
                        // Customer identity goes into tipos:CpfCnpj, with CPF preferred.
                        if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                        {
                            dadosEnvio += "<Tomador>";
                            if (String.IsNullOrEmpty(CPFTomador))
                            {
                                dadosEnvio += "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJTomador.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                            }
                            else
                            {
                                dadosEnvio += "<tipos:CpfCnpj><tipos:Cpf>" + CPFTomador.Trim() + "</tipos:Cpf></tipos:CpfCnpj>";
                            }
                            if (!(String.IsNullOrEmpty(IMTomador)))
                            {
                                dadosEnvio += "<tipos:InscricaoMunicipal>" + IMTomador.Trim() + "</tipos:InscricaoMunicipal>";
                            }

                            dadosEnvio += "</Tomador>";
                        }
                        // Intermediary block using tipos: types throughout.
                        if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                        || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                        {
                            dadosEnvio += "<IntermediarioServico>";
                            if (!String.IsNullOrEmpty(RSIntermediario))
                            {
                                dadosEnvio += "<tipos:RazaoSocial>" + RSIntermediario.Trim() + "</tipos:RazaoSocial>";
                            }
                            if (String.IsNullOrEmpty(CPFIntermediario))
                            {
                                dadosEnvio += "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJIntermediario.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                            }
                            else
                            {
                                dadosEnvio += "<tipos:CpfCnpj><tipos:Cpf>" + CPFIntermediario.Trim() + "</tipos:Cpf></tipos:CpfCnpj>";
                            }
                            if (!(String.IsNullOrEmpty(IMIntermediario)))
                            {
                                dadosEnvio += "<tipos:InscricaoMunicipal>" + IMIntermediario.Trim() + "</tipos:InscricaoMunicipal>";
                            }

                            dadosEnvio += "</IntermediarioServico>";
                        }
                        dadosEnvio += "</ConsultarNfseEnvio>";
                        // Signs the whole document. Assinar gets empty element and attribute names
                        // here, whereas other branches pass Cabecalho/Id or Prestador/id. Only
                        // 5300 counts as a successful signature.
                        msgDados = Assinar(dadosEnvio, "", "", nomeCertificado, out cResultado, out msgResultado);
                        // Any code other than 5300 skips the call. cResultado and msgResultado
                        // then keep Assinar's values, and cabOut stays "" and is returned after
                        // the finally.
                        if (cResultado == 5300)
                        {
                            // ConsultarNfseV3 receives the header and the signed body.
                            cabOut = GinfesWS.ConsultarNfseV3(namespaces, msgDados);
                            if (String.IsNullOrEmpty(cabOut))
                            {
                                cabOut = "";
                                // 5018 when the service answers with nothing.
                                msgResultado = string.Format(M5018, cabOut);
                                cResultado = 5018;
                            }
                            else
                            {
                                msgResultado = string.Format(M5000);
                                cResultado = 5000;
                            }
                        }

                    }
                    catch (System.TimeoutException e)
                    {
                        // Timeout during signing or the call lands here with 5015.
                        msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                        cResultado = 5015;
                    }
                    catch (CryptographicException e)
                    {
                        // A CryptographicException may come from signing as well as from TLS, and
                        // either maps to 5016.
                        msgResultado = string.Format(M5016, e.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally
                    {
                        if (!DesPreVal)
                        {
                            // The callback is removed even when signing failed and no call was
                            // made.
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // With a failed signature cabOut is "", so the list extracted from it is
                    // derived from empty text.
                    listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                    return cabOut;

                }
                else
                {
                    // Production class for the same code. The rest repeats the WSFortalezaHom
                    // block above, so a change to the request layout has to be made in both.
                    WSFortalezaProd.ServiceGinfesImplServiceService GinfesWS = new WSFortalezaProd.ServiceGinfesImplServiceService();
                    GinfesWS.Url = endereco;
                    // Same certificate attachment as in the other Fortaleza block.
                    GinfesWS.ClientCertificates.Add(data);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        GinfesWS.Proxy = myProxy;
                    }
                    // Timeout parsed before the try, as in the other block.
                    GinfesWS.Timeout = Int32.Parse(timeOut);

                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try
                    {
                        // Identical version-3 header for this proxy class.
                        namespaces = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";
                        string dadosEnvio = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                        // Same two-namespace layout as the other Fortaleza block.
                        dadosEnvio += "<ConsultarNfseEnvio xmlns:tipos=\"http://www.ginfes.com.br/tipos_v03.xsd\" xmlns=\"http://www.ginfes.com.br/servico_consultar_nfse_envio_v03.xsd\">";
                        dadosEnvio += "<Prestador>";
                        dadosEnvio += "<tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                        if (!(String.IsNullOrEmpty(IMPrestador)))
                        {
                            dadosEnvio += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                        }
                        dadosEnvio += "</Prestador>";
                        if (!(String.IsNullOrEmpty(NumeroNfse)))
                        {
                            dadosEnvio += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                        }
                        if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                        {
                            dadosEnvio += "<PeriodoEmissao>";
                            dadosEnvio += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                            dadosEnvio += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                            dadosEnvio += "</PeriodoEmissao>";
                        }
                        if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                        {
                            dadosEnvio += "<Tomador>";
                            if (String.IsNullOrEmpty(CPFTomador))
                            {
                                dadosEnvio += "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJTomador.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                            }
                            else
                            {
                                dadosEnvio += "<tipos:CpfCnpj><tipos:Cpf>" + CPFTomador.Trim() + "</tipos:Cpf></tipos:CpfCnpj>";
                            }
                            if (!(String.IsNullOrEmpty(IMTomador)))
                            {
                                dadosEnvio += "<tipos:InscricaoMunicipal>" + IMTomador.Trim() + "</tipos:InscricaoMunicipal>";
                            }

                            dadosEnvio += "</Tomador>";
                        }
                        if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                        || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                        {
                            dadosEnvio += "<IntermediarioServico>";
                            if (!String.IsNullOrEmpty(RSIntermediario))
                            {
                                dadosEnvio += "<tipos:RazaoSocial>" + RSIntermediario.Trim() + "</tipos:RazaoSocial>";
                            }
                            if (String.IsNullOrEmpty(CPFIntermediario))
                            {
                                dadosEnvio += "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJIntermediario.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                            }
                            else
                            {
                                dadosEnvio += "<tipos:CpfCnpj><tipos:Cpf>" + CPFIntermediario.Trim() + "</tipos:Cpf></tipos:CpfCnpj>";
                            }
                            if (!(String.IsNullOrEmpty(IMIntermediario)))
                            {
                                dadosEnvio += "<tipos:InscricaoMunicipal>" + IMIntermediario.Trim() + "</tipos:InscricaoMunicipal>";
                            }

                            dadosEnvio += "</IntermediarioServico>";
                        }
                        dadosEnvio += "</ConsultarNfseEnvio>";
                        // Whole-document signature, and only 5300 proceeds to the call.
                        msgDados = Assinar(dadosEnvio, "", "", nomeCertificado, out cResultado, out msgResultado);
                        if (cResultado == 5300)
                        {
                            // Header first, signed body second.
                            cabOut = GinfesWS.ConsultarNfseV3(namespaces, msgDados);
                            if (String.IsNullOrEmpty(cabOut))
                            {
                                cabOut = "";
                                msgResultado = string.Format(M5018, cabOut);
                                cResultado = 5018;
                            }
                            else
                            {
                                msgResultado = string.Format(M5000);
                                cResultado = 5000;
                            }
                        }

                    }
                    catch (System.TimeoutException e)
                    {
                        msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                        cResultado = 5015;
                    }
                    catch (CryptographicException e)
                    {
                        msgResultado = string.Format(M5016, e.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        // Other exceptions are classified by trataConectividade.
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally
                    {
                        if (!DesPreVal)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // The message list is extracted from the reply or from "".
                    listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                    return cabOut;

                }

            } // Fortaleza-CE
            else if (TabMunGINFES_SJC.IndexOf(cMunicipio) > 0)
            {
                // Table-based group whose proxy also exposes ConsultarNfseV3 with a header and a
                // signed body. Its elements are unprefixed in a single default namespace, unlike
                // the tipos: layout of the neighbouring branches.
                WSjoseense.NotaFiscalSoap JoseenseWS = new WSjoseense.NotaFiscalSoap();
                JoseenseWS.Url = endereco;
                // Certificate attached for TLS.
                JoseenseWS.ClientCertificates.Add(data);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    JoseenseWS.Proxy = myProxy;
                }
                // Timeout in milliseconds, parsed outside the try.
                JoseenseWS.Timeout = Int32.Parse(timeOut);

                if (!DesPreVal)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }
                // Shared protocol setting, persisting after the call.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    // Header without a prefix, declaring data version 3.
                    namespaces = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho versao=\"3\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><versaoDados>3</versaoDados></cabecalho>";
                    // Built separately because only the signed result is sent.
                    string dadosEnvio = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    dadosEnvio += "<ConsultarNfseEnvio xmlns=\"http:/www.abrasf.org.br/nfse.xsd\">";
                    dadosEnvio += "<Prestador>";
                    // The provider is identified by Cnpj and an optional registration, without the
                    // tipos: prefix.
                    dadosEnvio += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!(String.IsNullOrEmpty(IMPrestador)))
                    {
                        dadosEnvio += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    dadosEnvio += "</Prestador>";
                    if (!(String.IsNullOrEmpty(NumeroNfse)))
                    {
                        dadosEnvio += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                    }
                    if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                    {
                        dadosEnvio += "<PeriodoEmissao>";
                        dadosEnvio += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                        dadosEnvio += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                        dadosEnvio += "</PeriodoEmissao>";
                    }
                    // Customer block, with CPF preferred over CNPJ.
                    if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                    {
                        dadosEnvio += "<Tomador>";
                        if (String.IsNullOrEmpty(CPFTomador))
                        {
                            dadosEnvio += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
                        }
                        else
                        {
                            dadosEnvio += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMTomador)))
                        {
                            dadosEnvio += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                        }

                        dadosEnvio += "</Tomador>";
                    }
                    // Intermediary block with the usual opening rule.
                    if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                    || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                    {
                        dadosEnvio += "<IntermediarioServico>";
                        if (!String.IsNullOrEmpty(RSIntermediario))
                        {
                            dadosEnvio += "<RazaoSocial>" + RSIntermediario.Trim() + "</RazaoSocial>";
                        }
                        if (String.IsNullOrEmpty(CPFIntermediario))
                        {
                            dadosEnvio += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
                        }
                        else
                        {
                            dadosEnvio += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMIntermediario)))
                        {
                            dadosEnvio += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
                        }

                        dadosEnvio += "</IntermediarioServico>";
                    }
                    dadosEnvio += "</ConsultarNfseEnvio>";
                    // Signed as a whole, like the version-3 branches, so an unsigned request never
                    // reaches the service.
                    msgDados = Assinar(dadosEnvio, "", "", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado == 5300)
                    {
                        // The call happens only after a 5300 signature result.
                        cabOut = JoseenseWS.ConsultarNfseV3(namespaces, msgDados);
                        if (String.IsNullOrEmpty(cabOut))
                        {
                            cabOut = "";
                            msgResultado = string.Format(M5018, cabOut);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }

                }
                catch (System.TimeoutException e)
                {
                    // Timeout mapping, as in the other proxy branches.
                    msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                // Message extraction after the finally.
                listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                return cabOut;

            } // São José dos Campos-SP
            else if (TabMunGINFES.IndexOf(cMunicipio) > 0)
            {
                // Same environment split as the exact-code branch above: 2 uses WSGinfes, and
                // every other value uses WSGinfesProd.
                if (tipoAmbiente == 2)
                {
                    // Client for tipoAmbiente 2; its Url still comes from SelURL.
                    WSGinfes.ServiceGinfesImplService GinfesWS = new WSGinfes.ServiceGinfesImplService();
                    GinfesWS.Url = endereco;
                    GinfesWS.ClientCertificates.Add(data);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        GinfesWS.Proxy = myProxy;
                    }
                    // Timeout parsed before the try.
                    GinfesWS.Timeout = Int32.Parse(timeOut);

                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;

                    try
                    {
                        // Version-3 header with the ns2 prefix, sent as the first argument.
                        namespaces = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";
                        string dadosEnvio = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                        // Same tipos:/default namespace split as the exact-code version-3 branch.
                        dadosEnvio += "<ConsultarNfseEnvio xmlns:tipos=\"http://www.ginfes.com.br/tipos_v03.xsd\" xmlns=\"http://www.ginfes.com.br/servico_consultar_nfse_envio_v03.xsd\">";
                        dadosEnvio += "<Prestador>";
                        dadosEnvio += "<tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                        if (!(String.IsNullOrEmpty(IMPrestador)))
                        {
                            dadosEnvio += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                        }
                        dadosEnvio += "</Prestador>";
                        if (!(String.IsNullOrEmpty(NumeroNfse)))
                        {
                            // Optional invoice number in the default namespace.
                            dadosEnvio += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                        }
                        if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                        {
                            dadosEnvio += "<PeriodoEmissao>";
                            dadosEnvio += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                            dadosEnvio += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                            dadosEnvio += "</PeriodoEmissao>";
                        }
                        // Customer block using tipos: identity elements.
                        if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                        {
                            dadosEnvio += "<Tomador>";
                            if (String.IsNullOrEmpty(CPFTomador))
                            {
                                dadosEnvio += "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJTomador.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                            }
                            else
                            {
                                dadosEnvio += "<tipos:CpfCnpj><tipos:Cpf>" + CPFTomador.Trim() + "</tipos:Cpf></tipos:CpfCnpj>";
                            }
                            if (!(String.IsNullOrEmpty(IMTomador)))
                            {
                                dadosEnvio += "<tipos:InscricaoMunicipal>" + IMTomador.Trim() + "</tipos:InscricaoMunicipal>";
                            }

                            dadosEnvio += "</Tomador>";
                        }
                        if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                        || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                        {
                            dadosEnvio += "<IntermediarioServico>";
                            if (!String.IsNullOrEmpty(RSIntermediario))
                            {
                                dadosEnvio += "<tipos:RazaoSocial>" + RSIntermediario.Trim() + "</tipos:RazaoSocial>";
                            }
                            if (String.IsNullOrEmpty(CPFIntermediario))
                            {
                                dadosEnvio += "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJIntermediario.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                            }
                            else
                            {
                                dadosEnvio += "<tipos:CpfCnpj><tipos:Cpf>" + CPFIntermediario.Trim() + "</tipos:Cpf></tipos:CpfCnpj>";
                            }
                            if (!(String.IsNullOrEmpty(IMIntermediario)))
                            {
                                dadosEnvio += "<tipos:InscricaoMunicipal>" + IMIntermediario.Trim() + "</tipos:InscricaoMunicipal>";
                            }

                            dadosEnvio += "</IntermediarioServico>";
                        }
                        dadosEnvio += "</ConsultarNfseEnvio>";
                        // Only a 5300 signature leads to the call; otherwise Assinar's code is
                        // returned with an empty reply.
                        msgDados = Assinar(dadosEnvio, "", "", nomeCertificado, out cResultado, out msgResultado);
                        if (cResultado == 5300)
                        {
                            // Header and signed body go to ConsultarNfseV3.
                            cabOut = GinfesWS.ConsultarNfseV3(namespaces, msgDados);
                            if (String.IsNullOrEmpty(cabOut))
                            {
                                cabOut = "";
                                msgResultado = string.Format(M5018, cabOut);
                                cResultado = 5018;
                            }
                            else
                            {
                                msgResultado = string.Format(M5000);
                                cResultado = 5000;
                            }
                        }

                    }
                    catch (System.TimeoutException e)
                    {
                        msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                        cResultado = 5015;
                    }
                    catch (CryptographicException e)
                    {
                        msgResultado = string.Format(M5016, e.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        // Other failures are classified by trataConectividade.
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally
                    {
                        if (!DesPreVal)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // Extraction runs after the finally on every outcome.
                    listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                    return cabOut;

                }
                else
                {
                    // Client used for every tipoAmbiente other than 2.
                    WSGinfesProd.ServiceGinfesImplService GinfesWS = new WSGinfesProd.ServiceGinfesImplService();
                    GinfesWS.Url = endereco;
                    GinfesWS.ClientCertificates.Add(data);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        GinfesWS.Proxy = myProxy;
                    }
                    // Timeout for this client, parsed before the try.
                    GinfesWS.Timeout = Int32.Parse(timeOut);

                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;

                    try
                    {
                        // Same header as the WSGinfes block.
                        namespaces = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";
                        string dadosEnvio = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                        // Same body layout as the WSGinfes block, so both must change together.
                        dadosEnvio += "<ConsultarNfseEnvio xmlns:tipos=\"http://www.ginfes.com.br/tipos_v03.xsd\" xmlns=\"http://www.ginfes.com.br/servico_consultar_nfse_envio_v03.xsd\">";
                        dadosEnvio += "<Prestador>";
                        dadosEnvio += "<tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                        if (!(String.IsNullOrEmpty(IMPrestador)))
                        {
                            dadosEnvio += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                        }
                        dadosEnvio += "</Prestador>";
                        if (!(String.IsNullOrEmpty(NumeroNfse)))
                        {
                            dadosEnvio += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                        }
                        if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                        {
                            dadosEnvio += "<PeriodoEmissao>";
                            dadosEnvio += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                            dadosEnvio += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                            dadosEnvio += "</PeriodoEmissao>";
                        }
                        if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                        {
                            dadosEnvio += "<Tomador>";
                            if (String.IsNullOrEmpty(CPFTomador))
                            {
                                dadosEnvio += "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJTomador.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                            }
                            else
                            {
                                dadosEnvio += "<tipos:CpfCnpj><tipos:Cpf>" + CPFTomador.Trim() + "</tipos:Cpf></tipos:CpfCnpj>";
                            }
                            if (!(String.IsNullOrEmpty(IMTomador)))
                            {
                                dadosEnvio += "<tipos:InscricaoMunicipal>" + IMTomador.Trim() + "</tipos:InscricaoMunicipal>";
                            }

                            dadosEnvio += "</Tomador>";
                        }
                        if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                        || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                        {
                            dadosEnvio += "<IntermediarioServico>";
                            if (!String.IsNullOrEmpty(RSIntermediario))
                            {
                                dadosEnvio += "<tipos:RazaoSocial>" + RSIntermediario.Trim() + "</tipos:RazaoSocial>";
                            }
                            if (String.IsNullOrEmpty(CPFIntermediario))
                            {
                                dadosEnvio += "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJIntermediario.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                            }
                            else
                            {
                                dadosEnvio += "<tipos:CpfCnpj><tipos:Cpf>" + CPFIntermediario.Trim() + "</tipos:Cpf></tipos:CpfCnpj>";
                            }
                            if (!(String.IsNullOrEmpty(IMIntermediario)))
                            {
                                dadosEnvio += "<tipos:InscricaoMunicipal>" + IMIntermediario.Trim() + "</tipos:InscricaoMunicipal>";
                            }

                            dadosEnvio += "</IntermediarioServico>";
                        }
                        dadosEnvio += "</ConsultarNfseEnvio>";
                        // Signature over the whole document.
                        msgDados = Assinar(dadosEnvio, "", "", nomeCertificado, out cResultado, out msgResultado);
                        if (cResultado == 5300)
                        {
                            // Call made only after a successful signature.
                            cabOut = GinfesWS.ConsultarNfseV3(namespaces, msgDados);
                            if (String.IsNullOrEmpty(cabOut))
                            {
                                cabOut = "";
                                msgResultado = string.Format(M5018, cabOut);
                                cResultado = 5018;
                            }
                            else
                            {
                                msgResultado = string.Format(M5000);
                                cResultado = 5000;
                            }
                        }

                    }
                    catch (System.TimeoutException e)
                    {
                        // Timeout reported with the configured value.
                        msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                        cResultado = 5015;
                    }
                    catch (CryptographicException e)
                    {
                        msgResultado = string.Format(M5016, e.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally
                    {
                        if (!DesPreVal)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // Message list extracted from the reply, or from "".
                    listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                    return cabOut;

                }
            }
            else if (cMunicipio == "4106902")
            {
                // Exact code 4106902. The body uses its own default namespace and is not signed.
                WSCuritiba.WSNFSeV1001 NFSeWS = new WSCuritiba.WSNFSeV1001();
                NFSeWS.Url = endereco;
                // Certificate for TLS client authentication.
                NFSeWS.ClientCertificates.Add(data);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    NFSeWS.Proxy = myProxy;
                }
                // Timeout parsed outside the try.
                NFSeWS.Timeout = Int32.Parse(timeOut);

                if (!DesPreVal)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    // Body built inside the try so that the finally always runs.
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseEnvio xmlns=\"http://isscuritiba.curitiba.pr.gov.br/iss/nfse.xsd\">";
                    msgDados += "<Prestador>";
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!(String.IsNullOrEmpty(IMPrestador)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";

                    if (!(String.IsNullOrEmpty(NumeroNfse)))
                    {
                        msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                    }
                    if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                    {
                        msgDados += "<PeriodoEmissao>";
                        msgDados += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                        msgDados += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                        msgDados += "</PeriodoEmissao>";
                    }
                    // Customer block; CPF is used over CNPJ when both are set.
                    if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                    {
                        msgDados += "<Tomador>";
                        if (String.IsNullOrEmpty(CPFTomador))
                        {
                            msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
                        }
                        else
                        {
                            msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMTomador)))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                        }

                        msgDados += "</Tomador>";
                    }
                    // Intermediary block, sent when any intermediary field is set.
                    if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                    || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                    {
                        msgDados += "<IntermediarioServico>";
                        if (!String.IsNullOrEmpty(RSIntermediario))
                        {
                            msgDados += "<RazaoSocial>" + RSIntermediario.Trim() + "</RazaoSocial>";
                        }
                        if (String.IsNullOrEmpty(CPFIntermediario))
                        {
                            msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
                        }
                        else
                        {
                            msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMIntermediario)))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
                        }

                        msgDados += "</IntermediarioServico>";
                    }
                    msgDados += "</ConsultarNfseEnvio>";
                    // This service exposes a generic entry point: the operation name
                    // "ConsultarNfse" is the first argument and the body the second.
                    cabOut = NFSeWS.RecepcionarXml("ConsultarNfse", msgDados);
                    if (String.IsNullOrEmpty(cabOut))
                    {
                        // An empty reply is normalized and reported as 5018.
                        cabOut = "";
                        msgResultado = string.Format(M5018, cabOut);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException e)
                {
                    msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    // Other errors are classified by trataConectividade.
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                // Messages extracted from the reply text.
                listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                return cabOut;

            } // Curitiba
            else if (cMunicipio == "3550308")
            {
                // Exact code 3550308, with a request format of its own: a Cabecalho with a version
                // attribute and two different documents, depending on whether a period is given.
                WSPaulista.LoteNFe LoteNFe = new WSPaulista.LoteNFe();
                LoteNFe.Url = endereco;
                // Certificate for TLS; the signature uses nomeCertificado separately.
                LoteNFe.ClientCertificates.Add(data);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    LoteNFe.Proxy = myProxy;
                }
                // Timeout parsed before the try.
                LoteNFe.Timeout = Int32.Parse(timeOut);

                if (!DesPreVal)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    // Holds the unsigned request; msgDados receives the signed form.
                    string cabDados = "";
                    // Both dates present selects the period query; otherwise the query is by
                    // invoice number. With only DataInicial set, the number form is used and that
                    // date is not sent.
                    if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                    {
                        cabDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><p1:PedidoConsultaNFePeriodo xmlns:p1=\"http://www.prefeitura.sp.gov.br/nfe\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">";
                        // versao appears twice: as the Versao attribute here and, parsed with
                        // Int32.Parse, as the first argument of the service call. A value like "1"
                        // works for both. Non-numeric text throws FormatException, which the
                        // generic catch hands to trataConectividade.
                        cabDados += "<Cabecalho Versao=\"" + versao.Trim() + "\">";
                        // In the period form the provider CNPJ fills both the sender and the
                        // queried taxpayer.
                        cabDados += "<CPFCNPJRemetente><CNPJ>" + CNPJPrestador.Trim() + "</CNPJ></CPFCNPJRemetente>";
                        cabDados += "<CPFCNPJ><CNPJ>" + CNPJPrestador.Trim() + "</CNPJ></CPFCNPJ>";
                        // IMPrestador and the dates are trimmed without an emptiness check, so
                        // this form expects them to be non-null.
                        cabDados += "<Inscricao>" + IMPrestador.Trim() + "</Inscricao>";
                        cabDados += "<dtInicio>" + DataInicial.Trim() + "</dtInicio>";
                        cabDados += "<dtFim>" + DataFinal.Trim() + "</dtFim>";
                        // In the period form NumeroNfse fills NumeroPagina. The same parameter is
                        // therefore a page number here and an invoice number in the other form.
                        cabDados += "<NumeroPagina>" + NumeroNfse.Trim() + "</NumeroPagina>";
                        cabDados += "</Cabecalho>";
                        cabDados += "</p1:PedidoConsultaNFePeriodo>";
                        // Whole-document signature. A failure returns "" straight from inside the
                        // try, and the finally still removes the validation callback.
                        msgDados = Assinar(cabDados, "", "", nomeCertificado, out cResultado, out msgResultado);
                        if (cResultado != 5300)
                            return "";
                        // Period queries go to ConsultaNFeEmitidas.
                        cabOut = LoteNFe.ConsultaNFeEmitidas(Int32.Parse(versao), msgDados);
                    }
                    else
                    {
                        // The number form sends only the sender CNPJ in Cabecalho, with the
                        // invoice key in Detalhe.
                        cabDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><p1:PedidoConsultaNFe xmlns:p1=\"http://www.prefeitura.sp.gov.br/nfe\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">";
                        cabDados += "<Cabecalho Versao=\"" + versao.Trim() + "\">";
                        cabDados += "<CPFCNPJRemetente><CNPJ>" + CNPJPrestador.Trim() + "</CNPJ></CPFCNPJRemetente>";
                        cabDados += "</Cabecalho>";
                        cabDados += "<Detalhe>";
                        cabDados += "<ChaveNFe>";
                        // The invoice is identified by the provider registration and the invoice
                        // number; both are trimmed without an emptiness check.
                        cabDados += "<InscricaoPrestador>" + IMPrestador.Trim() + "</InscricaoPrestador>";
                        cabDados += "<NumeroNFe>" + NumeroNfse.Trim() + "</NumeroNFe>";
                        cabDados += "</ChaveNFe>";
                        cabDados += "</Detalhe>";
                        cabDados += "</p1:PedidoConsultaNFe>";
                        // Same signing rule as the period form: anything but 5300 returns "".
                        msgDados = Assinar(cabDados, "", "", nomeCertificado, out cResultado, out msgResultado);
                        if (cResultado != 5300)
                            return "";
                        // Number queries go to ConsultaNFe.
                        cabOut = LoteNFe.ConsultaNFe(Int32.Parse(versao), msgDados);
                    }
                    // One result test shared by both forms.
                    if (String.IsNullOrEmpty(cabOut))
                    {
                        cabOut = "";
                        msgResultado = string.Format(M5018, cabOut);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException e)
                {
                    msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    // FormatException from Int32.Parse(versao) also ends here.
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                // Message list taken from the reply text.
                listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                return cabOut;

            } // São Paulo
            else if (cMunicipio == "4202404")
            {
                // Exact code 4202404. This branch repeats the two-form layout of the preceding
                // branch, with another namespace and proxy class.
                WSBlu.LoteNFe LoteNFe = new WSBlu.LoteNFe();
                LoteNFe.Url = endereco;
                LoteNFe.ClientCertificates.Add(data);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    LoteNFe.Proxy = myProxy;
                }
                // Timeout parsed before the try.
                LoteNFe.Timeout = Int32.Parse(timeOut);

                if (!DesPreVal)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    string cabDados = "";
                    // Same selection rule: both dates choose the period query.
                    if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                    {
                        cabDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><p1:PedidoConsultaNFePeriodo xmlns:p1=\"http://nfse.blumenau.sc.gov.br\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">";
                        // versao again serves as the attribute text and, parsed, as the call
                        // argument.
                        cabDados += "<Cabecalho Versao=\"" + versao.Trim() + "\">";
                        cabDados += "<CPFCNPJRemetente><CNPJ>" + CNPJPrestador.Trim() + "</CNPJ></CPFCNPJRemetente>";
                        cabDados += "<CPFCNPJ><CNPJ>" + CNPJPrestador.Trim() + "</CNPJ></CPFCNPJ>";
                        cabDados += "<Inscricao>" + IMPrestador.Trim() + "</Inscricao>";
                        cabDados += "<dtInicio>" + DataInicial.Trim() + "</dtInicio>";
                        cabDados += "<dtFim>" + DataFinal.Trim() + "</dtFim>";
                        // NumeroNfse again doubles as the page number for the period query.
                        cabDados += "<NumeroPagina>" + NumeroNfse.Trim() + "</NumeroPagina>";
                        cabDados += "</Cabecalho>";
                        cabDados += "</p1:PedidoConsultaNFePeriodo>";
                        // Signature failure returns "" from inside the try; the finally still
                        // runs.
                        msgDados = Assinar(cabDados, "", "", nomeCertificado, out cResultado, out msgResultado);
                        if (cResultado != 5300)
                            return "";
                        // Period query call.
                        cabOut = LoteNFe.ConsultaNFeEmitidas(Int32.Parse(versao), msgDados);
                    }
                    else
                    {
                        // Number query document, identified by registration and invoice number.
                        cabDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><p1:PedidoConsultaNFe xmlns:p1=\"http://nfse.blumenau.sc.gov.br\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">";
                        cabDados += "<Cabecalho Versao=\"" + versao.Trim() + "\">";
                        cabDados += "<CPFCNPJRemetente><CNPJ>" + CNPJPrestador.Trim() + "</CNPJ></CPFCNPJRemetente>";
                        cabDados += "</Cabecalho>";
                        cabDados += "<Detalhe>";
                        cabDados += "<ChaveNFe>";
                        cabDados += "<InscricaoPrestador>" + IMPrestador.Trim() + "</InscricaoPrestador>";
                        cabDados += "<NumeroNFe>" + NumeroNfse.Trim() + "</NumeroNFe>";
                        cabDados += "</ChaveNFe>";
                        cabDados += "</Detalhe>";
                        cabDados += "</p1:PedidoConsultaNFe>";
                        // Signs the number query before sending.
                        msgDados = Assinar(cabDados, "", "", nomeCertificado, out cResultado, out msgResultado);
                        if (cResultado != 5300)
                            return "";
                        // Number query call.
                        cabOut = LoteNFe.ConsultaNFe(Int32.Parse(versao), msgDados);
                    }
                    if (String.IsNullOrEmpty(cabOut))
                    {
                        cabOut = "";
                        msgResultado = string.Format(M5018, cabOut);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException e)
                {
                    msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    // Other exceptions are classified by trataConectividade.
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                // Messages extracted after the finally.
                listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                return cabOut;

            } // Blumenau
            else if (cMunicipio == "2611606")// Recife
            {
                // Exact code 2611606, with an unsigned body in the default-namespace layout.
                WSRecife.Nfse_v01 RecifeWS = new WSRecife.Nfse_v01();
                RecifeWS.Url = endereco;
                RecifeWS.ClientCertificates.Add(data);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    RecifeWS.Proxy = myProxy;
                }
                // Timeout parsed before the try.
                RecifeWS.Timeout = Int32.Parse(timeOut);

                if (!DesPreVal)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    // Body built within the try.
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                    msgDados += "<Prestador>";
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!(String.IsNullOrEmpty(IMPrestador)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    if (!(String.IsNullOrEmpty(NumeroNfse)))
                    {
                        msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                    }
                    if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                    {
                        msgDados += "<PeriodoEmissao>";
                        msgDados += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                        msgDados += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                        msgDados += "</PeriodoEmissao>";
                    }
                    // This layout ends after Tomador; intermediary parameters are not sent to this
                    // service.
                    if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                    {
                        msgDados += "<Tomador>";
                        if (String.IsNullOrEmpty(CPFTomador))
                        {
                            msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
                        }
                        else
                        {
                            msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMTomador)))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                        }

                        msgDados += "</Tomador>";
                    }
                    msgDados += "</ConsultarNfseEnvio>";
                    // Single-argument call with the body.
                    cabOut = RecifeWS.ConsultarNfse(msgDados);
                    if (String.IsNullOrEmpty(cabOut))
                    {
                        cabOut = "";
                        msgResultado = string.Format(M5018, cabOut);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException e)
                {
                    msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    // Other exceptions are classified by trataConectividade.
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                // Messages extracted from the reply or from "".
                listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                return cabOut;

            }
            else if (TabMunTiplan.IndexOf(cMunicipio) > 0)
            {
                // Table group TabMunTiplan. Same body shape as the previous branch, again without
                // an intermediary block, sent through its own proxy class.
                WSTiplan.Nfse TiplanWS = new WSTiplan.Nfse();
                TiplanWS.Url = endereco;
                // Certificate attached for TLS.
                TiplanWS.ClientCertificates.Add(data);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    TiplanWS.Proxy = myProxy;
                }
                // Timeout in milliseconds, parsed outside the try.
                TiplanWS.Timeout = Int32.Parse(timeOut);

                if (!DesPreVal)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                    msgDados += "<Prestador>";
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!(String.IsNullOrEmpty(IMPrestador)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    if (!(String.IsNullOrEmpty(NumeroNfse)))
                    {
                        msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                    }
                    if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                    {
                        msgDados += "<PeriodoEmissao>";
                        msgDados += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                        msgDados += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                        msgDados += "</PeriodoEmissao>";
                    }
                    // The customer block is the last optional part of this request.
                    if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                    {
                        msgDados += "<Tomador>";
                        if (String.IsNullOrEmpty(CPFTomador))
                        {
                            msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
                        }
                        else
                        {
                            msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMTomador)))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                        }

                        msgDados += "</Tomador>";
                    }
                    msgDados += "</ConsultarNfseEnvio>";
                    // Body-only call.
                    cabOut = TiplanWS.ConsultarNfse(msgDados);
                    if (String.IsNullOrEmpty(cabOut))
                    {
                        cabOut = "";
                        msgResultado = string.Format(M5018, cabOut);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException e)
                {
                    // Timeout mapped to 5015.
                    msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                // Message extraction after the finally.
                listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                return cabOut;

            }
            else if (TabMunWebISS.IndexOf(cMunicipio) > 0)
            {
                // Table group TabMunWebISS: a header document plus an unsigned body, with no
                // intermediary block.
                WSWebISS.NfseServices WebISSWS = new WSWebISS.NfseServices();
                WebISSWS.Url = endereco;
                WebISSWS.ClientCertificates.Add(data);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    WebISSWS.Proxy = myProxy;
                }
                // Timeout parsed before the try.
                WebISSWS.Timeout = Int32.Parse(timeOut);
                if (!DesPreVal)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;

                try
                {
                    // Header in the same namespace as the body, declaring version 1.00.
                    namespaces = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse\" versao=\"1.00\"><versaoDados>1.00</versaoDados></cabecalho>";
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    // The body's default namespace matches the header's.
                    msgDados += "<ConsultarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse\">";
                    msgDados += "<Prestador>";
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!(String.IsNullOrEmpty(IMPrestador)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    if (!(String.IsNullOrEmpty(NumeroNfse)))
                    {
                        msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                    }
                    if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                    {
                        msgDados += "<PeriodoEmissao>";
                        msgDados += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                        msgDados += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                        msgDados += "</PeriodoEmissao>";
                    }
                    // Customer block, with CPF taking precedence.
                    if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                    {
                        msgDados += "<Tomador>";
                        if (String.IsNullOrEmpty(CPFTomador))
                        {
                            msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
                        }
                        else
                        {
                            msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMTomador)))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                        }

                        msgDados += "</Tomador>";
                    }
                    msgDados += "</ConsultarNfseEnvio>";
                    // Two-argument call: header first, then body.
                    cabOut = WebISSWS.ConsultarNfse(namespaces, msgDados);
                    if (String.IsNullOrEmpty(cabOut))
                    {
                        cabOut = "";
                        msgResultado = string.Format(M5018, cabOut);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException e)
                {
                    msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    // Other exceptions are classified by trataConectividade.
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                // Messages extracted from the reply.
                listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                return cabOut;

            }
            else if (cMunicipio == "1501402")
            {
                // Exact code 1501402. It builds a signed request that names the city by a numeric
                // code of the service's own, and reads messages through pegaListaMensagemRetorno2.
                SIAT.LoteRpsService ReinfNFeWS = new SIAT.LoteRpsService();
                ReinfNFeWS.Url = endereco;
                ReinfNFeWS.ClientCertificates.Add(data);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ReinfNFeWS.Proxy = myProxy;
                }
                // Timeout parsed before the try.
                ReinfNFeWS.Timeout = Int32.Parse(timeOut);

                if (!DesPreVal)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }
                // CodMunic is the value written into CodCidade. This branch is entered only for
                // 1501402, so the first arm applies and CodCidade becomes 427.
                string CodMunic;
                if (cMunicipio == "1501402")
                {
                    CodMunic = "427";
                }
                else if (cMunicipio == "2211001")
                {
                    CodMunic = "1219";
                }
                else if (cMunicipio == "3509502")
                {
                    CodMunic = "6291";
                }
                else if (cMunicipio == "5002704")
                {
                    CodMunic = "9051";
                }
                else if (cMunicipio == "3170206")
                {
                    CodMunic = "5403";
                }
                else if (cMunicipio == "3303500")
                {
                    CodMunic = "5869";
                }
                else if (cMunicipio == "2111300")
                {
                    CodMunic = "921";
                }
                else if (cMunicipio == "3552205")
                {
                    CodMunic = "7145";
                }
                else
                {
                    CodMunic = "9999";
                }
                // The protocol is set after the callback is hooked; both are in place before the
                // call, so the order has no effect.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    // Declares ISO-8859-1 in the document text, unlike the UTF-8 declarations of
                    // most branches.
                    msgDados = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\" ?>";
                    msgDados += "<ns1:ReqConsultaNotas xmlns:ns1=\"http://localhost:8080/WsNFe2/lote\" xmlns:tipos=\"http://localhost:8080/WsNFe2/tp\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://localhost:8080/WsNFe2/lote http://localhost:8080/WsNFe2/xsd/ReqConsultaNotas.xsd\">";
                    // Assinar is told below to reference the Id attribute on Cabecalho.
                    msgDados += "<Cabecalho Id=\"Consulta_notas\">";
                    msgDados += "<CodCidade>" + CodMunic + "</CodCidade>";
                    // Every Cabecalho field is written after Trim without an emptiness check, so
                    // each of these parameters has to be non-null. A missing one throws
                    // NullReferenceException inside the try and ends in trataConectividade.
                    msgDados += "<CPFCNPJRemetente>" + CNPJPrestador.Trim() + "</CPFCNPJRemetente>";
                    msgDados += "<InscricaoMunicipalPrestador>" + IMPrestador.Trim() + "</InscricaoMunicipalPrestador>";
                    msgDados += "<dtInicio>" + DataInicial.Trim() + "</dtInicio>";
                    msgDados += "<dtFim>" + DataFinal.Trim() + "</dtFim>";
                    // NumeroNfse fills NotaInicial.
                    msgDados += "<NotaInicial>" + NumeroNfse.Trim() + "</NotaInicial>";
                    // versao is written as text here and is not parsed.
                    msgDados += "<Versao>" + versao.Trim() + "</Versao>";
                    msgDados += "</Cabecalho>";
                    msgDados += "</ns1:ReqConsultaNotas>";
                    // The signature targets the Cabecalho element through its Id attribute; only
                    // 5300 proceeds.
                    msgDados = Assinar(msgDados, "Cabecalho", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300)
                        return "";
                    // The signed document is sent to consultarNota.
                    cabOut = ReinfNFeWS.consultarNota(msgDados);
                    if (String.IsNullOrEmpty(cabOut))
                    {
                        cabOut = "";
                        msgResultado = string.Format(M5018, cabOut);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException e)
                {
                    msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    // Other exceptions are classified by trataConectividade.
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                // This request family's reply is read with pegaListaMensagemRetorno2 instead of
                // the helper used by the ABRASF-style branches.
                listaMensagemRetorno = pegaListaMensagemRetorno2(cabOut);
                return cabOut;

            }
            else if (TabMunDFS.IndexOf(cMunicipio) > 0)
            {
                // Table group TabMunDFS. Same request as the previous branch, with its own proxy
                // class.
                WSDSF.LoteRpsService ReinfNFeWS = new WSDSF.LoteRpsService();
                ReinfNFeWS.Url = endereco;
                ReinfNFeWS.ClientCertificates.Add(data);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ReinfNFeWS.Proxy = myProxy;
                }
                // Timeout parsed before the try.
                ReinfNFeWS.Timeout = Int32.Parse(timeOut);
                if (!DesPreVal)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                // Maps the municipality code to the CodCidade value. For example, 3509502 gives
                // 6291 and 3552205 gives 7145, while a code in the table but absent from this
                // chain gets 9999.
                string CodMunic;
                if (cMunicipio == "1501402")
                {
                    CodMunic = "427";
                }
                else if (cMunicipio == "2211001")
                {
                    CodMunic = "1219";
                }
                else if (cMunicipio == "3509502")
                {
                    CodMunic = "6291";
                }
                else if (cMunicipio == "5002704")
                {
                    CodMunic = "9051";
                }
                else if (cMunicipio == "3170206")
                {
                    CodMunic = "5403";
                }
                else if (cMunicipio == "3303500")
                {
                    CodMunic = "5869";
                }
                else if (cMunicipio == "2111300")
                {
                    CodMunic = "921";
                }
                else if (cMunicipio == "3552205")
                {
                    CodMunic = "7145";
                }
                else
                {
                    CodMunic = "9999";
                }
                try
                {
                    // Same ISO-8859-1 request text as the previous branch.
                    msgDados = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\" ?>";
                    msgDados += "<ns1:ReqConsultaNotas xmlns:ns1=\"http://localhost:8080/WsNFe2/lote\" xmlns:tipos=\"http://localhost:8080/WsNFe2/tp\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://localhost:8080/WsNFe2/lote http://localhost:8080/WsNFe2/xsd/ReqConsultaNotas.xsd\">";
                    // The Id value is the signature reference.
                    msgDados += "<Cabecalho Id=\"Consulta_notas\">";
                    msgDados += "<CodCidade>" + CodMunic + "</CodCidade>";
                    msgDados += "<CPFCNPJRemetente>" + CNPJPrestador.Trim() + "</CPFCNPJRemetente>";
                    msgDados += "<InscricaoMunicipalPrestador>" + IMPrestador.Trim() + "</InscricaoMunicipalPrestador>";
                    msgDados += "<dtInicio>" + DataInicial.Trim() + "</dtInicio>";
                    msgDados += "<dtFim>" + DataFinal.Trim() + "</dtFim>";
                    // NumeroNfse is written as NotaInicial, trimmed, with no emptiness check.
                    msgDados += "<NotaInicial>" + NumeroNfse.Trim() + "</NotaInicial>";
                    msgDados += "<Versao>" + versao.Trim() + "</Versao>";
                    msgDados += "</Cabecalho>";
                    msgDados += "</ns1:ReqConsultaNotas>";
                    // Signs Cabecalho by its Id; any result other than 5300 returns "" and the
                    // finally still unhooks the callback.
                    msgDados = Assinar(msgDados, "Cabecalho", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300)
                        return "";
                    // Signed request sent to consultarNota.
                    cabOut = ReinfNFeWS.consultarNota(msgDados);
                    if (String.IsNullOrEmpty(cabOut))
                    {
                        cabOut = "";
                        msgResultado = string.Format(M5018, cabOut);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException e)
                {
                    msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    // Other exceptions are classified by trataConectividade.
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                // Messages extracted with pegaListaMensagemRetorno2, as in the previous branch.
                listaMensagemRetorno = pegaListaMensagemRetorno2(cabOut);
                return cabOut;

            }
            else if (TabMunDSF.IndexOf(cMunicipio) > 0)
            {
                // Table group TabMunDSF sends the same signed request without a proxy class, as a
                // hand-built envelope through chamaWSHTTP. Signing happens before any network
                // call.
                String CodMunic;
                // Only 5003207 has its own CodCidade value, 9063; every other code in the table
                // gets 9999.
                if (cMunicipio == "5003207")
                {
                    CodMunic = "9063";
                }
                else {
                    CodMunic = "9999";
                }
                msgDados = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\" ?>";
                msgDados += "<ns1:ReqConsultaNotas xmlns:ns1=\"http://localhost:8080/WsNFe2/lote\" xmlns:tipos=\"http://localhost:8080/WsNFe2/tp\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://localhost:8080/WsNFe2/lote http://localhost:8080/WsNFe2/xsd/ReqConsultaNotas.xsd\">";
                msgDados += "<Cabecalho Id=\"Consulta_notas\">";
                msgDados += "<CodCidade>" + CodMunic + "</CodCidade>";
                msgDados += "<CPFCNPJRemetente>" + CNPJPrestador.Trim() + "</CPFCNPJRemetente>";
                msgDados += "<InscricaoMunicipalPrestador>" + IMPrestador.Trim() + "</InscricaoMunicipalPrestador>";
                msgDados += "<dtInicio>" + DataInicial.Trim() + "</dtInicio>";
                msgDados += "<dtFim>" + DataFinal.Trim() + "</dtFim>";
                msgDados += "<NotaInicial>" + NumeroNfse.Trim() + "</NotaInicial>";
                msgDados += "<Versao>" + versao.Trim() + "</Versao>";
                msgDados += "</Cabecalho>";
                msgDados += "</ns1:ReqConsultaNotas>";
                // A signature failure returns "" with Assinar's code. No certificate-validation
                // callback is hooked in this branch, so nothing has to be undone.
                msgDados = Assinar(msgDados, "Cabecalho", "Id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                    return "";
                string isEnv = "";
                isEnv += "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Header/><soapenv:Body>";
                // The signed XML travels as text inside mensagemXml, typed xsd:string, so
                // trataEscape is applied to make it character data rather than child elements.
                isEnv += "<def:consultarNota xsi:type=\"def:consultarNota\" xmlns:def=\"http://DefaultNamespace\"><mensagemXml xsi:type=\"xsd:string\">";
                isEnv += trataEscape(msgDados);
                isEnv += "</mensagemXml></def:consultarNota>";
                isEnv += "</soapenv:Body></soapenv:Envelope>";
                // An empty SOAPAction is passed for this service.
                string soapAction = "";
                try
                {
                    // chamaWSHTTP receives no certificate object; the certificate is used in this
                    // branch only through the signature.
                    cabOut = chamaWSHTTP(timeOut, isEnv, endereco, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    // A thrown exception becomes 5020, and cabOut then stays "" for the extraction
                    // below.
                    msgResultado = string.Format(M5020, e.Message);
                    cResultado = 5020;
                }
                // The reply text inside consultarNotaReturn is extracted first, and the message
                // list is read from it.
                cabOut = extraiRespostaTXT(cabOut, "consultarNotaReturn");
                listaMensagemRetorno = pegaListaMensagemRetorno2(cabOut);
                return cabOut;

            }
            else if (TabMunAbaco.IndexOf(cMunicipio) > 0)
            {
                // Table group TabMunAbaco sends a header and a body through the proxy's Execute
                // operation.
                WSAbacoConsultaNfse.ConsultarNfse AbacoWS = new WSAbacoConsultaNfse.ConsultarNfse();
                AbacoWS.Url = endereco;
                // Certificate attached for TLS.
                AbacoWS.ClientCertificates.Add(data);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    AbacoWS.Proxy = myProxy;
                }
                // Timeout parsed before the try.
                AbacoWS.Timeout = Int32.Parse(timeOut);
                // Switched off before the call, so the request body is sent without waiting for an
                // interim 100 response. The setting is process-wide and stays false afterwards.
                ServicePointManager.Expect100Continue = false;
                if (!DesPreVal)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    // Header with this service's own version strings, passed first to Execute.
                    namespaces = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecalho xmlns=\"http://www.e-nfs.com.br\" versao=\"201001\"><versaoDados>V2010</versaoDados></cabecalho>";
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    // Default namespace shared by the header and the body.
                    msgDados += "<ConsultarNfseEnvio xmlns=\"http://www.e-nfs.com.br\">";
                    msgDados += "<Prestador>";
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!(String.IsNullOrEmpty(IMPrestador)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    if (!(String.IsNullOrEmpty(NumeroNfse)))
                    {
                        msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                    }
                    if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                    {
                        msgDados += "<PeriodoEmissao>";
                        msgDados += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                        msgDados += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                        msgDados += "</PeriodoEmissao>";
                    }
                    // Customer block with the usual CPF precedence.
                    if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                    {
                        msgDados += "<Tomador>";
                        if (String.IsNullOrEmpty(CPFTomador))
                        {
                            msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
                        }
                        else
                        {
                            msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMTomador)))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                        }

                        msgDados += "</Tomador>";
                    }
                    // Intermediary block, included when any intermediary field is set.
                    if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                    || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                    {
                        msgDados += "<IntermediarioServico>";
                        if (!String.IsNullOrEmpty(RSIntermediario))
                        {
                            msgDados += "<RazaoSocial>" + RSIntermediario.Trim() + "</RazaoSocial>";
                        }
                        if (String.IsNullOrEmpty(CPFIntermediario))
                        {
                            msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
                        }
                        else
                        {
                            msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMIntermediario)))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
                        }

                        msgDados += "</IntermediarioServico>";
                    }
                    msgDados += "</ConsultarNfseEnvio>";
                    // Execute receives the header, then the body.
                    cabOut = AbacoWS.Execute(namespaces, msgDados);
                    if (String.IsNullOrEmpty(cabOut))
                    {
                        cabOut = "";
                        msgResultado = string.Format(M5018, cabOut);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException e)
                {
                    msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    // Other exceptions are classified by trataConectividade.
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                // Messages extracted from the reply.
                listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                return cabOut;

            }
            else if (TabMunBetha.IndexOf(cMunicipio) > 0)
            {
                // Table group TabMunBetha: no proxy class and no signature. The body is wrapped in
                // an envelope and posted by hand.
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                // Only the root carries the e: prefix; the child elements have no prefix and no
                // default namespace, so they are in no namespace.
                msgDados += "<e:ConsultarNfseEnvio xmlns:e=\"http://www.betha.com.br/e-nota-contribuinte-ws\">";
                msgDados += "<Prestador>";
                msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                if (!(String.IsNullOrEmpty(IMPrestador)))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                if (!(String.IsNullOrEmpty(NumeroNfse)))
                {
                    msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                }
                if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                {
                    msgDados += "<PeriodoEmissao>";
                    msgDados += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                    msgDados += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                    msgDados += "</PeriodoEmissao>";
                }
                // Customer block, with CPF preferred over CNPJ.
                if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                {
                    msgDados += "<Tomador>";
                    if (String.IsNullOrEmpty(CPFTomador))
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!(String.IsNullOrEmpty(IMTomador)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                    }

                    msgDados += "</Tomador>";
                }
                if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                {
                    msgDados += "<IntermediarioServico>";
                    if (!String.IsNullOrEmpty(RSIntermediario))
                    {
                        msgDados += "<RazaoSocial>" + RSIntermediario.Trim() + "</RazaoSocial>";
                    }
                    if (String.IsNullOrEmpty(CPFIntermediario))
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!(String.IsNullOrEmpty(IMIntermediario)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
                    }

                    msgDados += "</IntermediarioServico>";
                }
                msgDados += "</e:ConsultarNfseEnvio>";
                // The fragment passes through eliminaDecXML before being embedded, since an XML
                // declaration is only legal at the very start of a document.
                string isEnv = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\"><soapenv:Header/><soapenv:Body>" + eliminaDecXML(msgDados) + "</soapenv:Body></soapenv:Envelope>";
                // In this branch msgDados hands the full envelope back to the caller.
                msgDados = isEnv;
                string isEndereco = "";
                isEndereco = endereco;
                // The header value is a pair of double quotes: an empty but present SOAPAction.
                string isSoapAction = "\"\"";
                // The outer try catches anything before the response handling, such as malformed
                // envelope text in LoadXml, an invalid endpoint URI or a non-numeric timeout, and
                // reports it as 5020.
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // Parsing checks that the envelope is well-formed before anything is sent.
                    // What is posted is the re-serialized OuterXml, not the original string.
                    doc.LoadXml(isEnv);
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(isEndereco);
                    httpWebRequest.Headers.Add("SOAPAction", isSoapAction);
                    // UTF-8 content type, matching the encoding of the bytes below.
                    httpWebRequest.ContentType = "text/xml;charset=\"utf-8\"";
                    httpWebRequest.Accept = "text/xml";
                    httpWebRequest.Method = "POST";
                    // The client certificate is attached directly to this request.
                    httpWebRequest.ClientCertificates.Add(data);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        httpWebRequest.Proxy = myProxy;
                    }
                    // HttpWebRequest.Timeout in milliseconds; a non-numeric value ends in the
                    // outer catch.
                    httpWebRequest.Timeout = Int32.Parse(timeOut);
                    // Set before sending so this POST does not wait for a 100-continue reply. The
                    // change is process-wide.
                    ServicePointManager.Expect100Continue = false;

                    // The callback is hooked inside the outer try and removed by the inner
                    // finally.
                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    try
                    {
                        // ContentLength has to be the byte count, not the character count. Each
                        // "ç" is one character but two UTF-8 bytes, so the string length would
                        // understate the body.
                        byte[] formData = UTF8Encoding.UTF8.GetBytes(doc.OuterXml);
                        httpWebRequest.ContentLength = formData.Length;
                        Stream requestStream = httpWebRequest.GetRequestStream();
                        requestStream.Write(formData, 0, formData.Length);
                        // Closing the request stream completes the upload before GetResponse is
                        // called.
                        requestStream.Close();
                        HttpWebResponse httpWebResponse = null;
                        Stream responseStream = null;
                        XmlDocument xmldoccab = new XmlDocument();
                        // Placeholder reply, kept when no HTTP response is obtained at all.
                        string retorno = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";
                        try
                        {
                            // GetResponse throws WebException for HTTP error statuses, so the
                            // catch takes the response from the exception and the body of, for
                            // example, a status-500 reply is still read. With no response at all,
                            // such as a failed connection, e.Response is null and the placeholder
                            // remains.
                            httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                        }
                        catch (WebException e) { httpWebResponse = (HttpWebResponse)e.Response; }
                        if (httpWebResponse != null)
                        {
                            responseStream = httpWebResponse.GetResponseStream();

                            // The reply is read byte by byte into an ArrayList, stopping at end of
                            // stream or after 1,024,000 bytes.
                            int numBytesRead = 0;
                            byte[] buff = null;
                            ArrayList abyte = new ArrayList();

                            int readByte = responseStream.ReadByte();
                            // A 1,023,999-byte reply is read completely. At exactly 1,024,000
                            // bytes the loop stops and the reply is treated as oversized, even if
                            // the stream ended there.
                            while (readByte != -1 && numBytesRead < 1024000)
                            {
                                abyte.Add((byte)readByte);
                                numBytesRead++;
                                readByte = responseStream.ReadByte();
                            }
                            responseStream.Close();

                            // ArrayList.ToArray with typeof(byte) turns the boxed bytes back into
                            // a byte array.
                            buff = (byte[])abyte.ToArray(typeof(byte));
                            // Oversized replies are replaced by a fixed message element instead of
                            // being parsed.
                            if (numBytesRead >= 1024000)
                            {
                                xmldoccab.LoadXml("<mensagemDLL>retorno maior que 1MB</mensagemDLL>");
                            }
                            else
                            {
                                // Decoded as UTF-8 and parsed here. Text that is not XML throws
                                // outside the inner try and ends in the generic catch and
                                // trataConectividade.
                                xmldoccab.LoadXml(UTF8Encoding.UTF8.GetString(buff, 0, numBytesRead));
                            }
                            // retorno becomes the re-serialized reply.
                            retorno = xmldoccab.OuterXml;
                        }
                        XmlDocument xmldoc = new XmlDocument();
                        try
                        {
                            // Parsed again to look for the answer element by name.
                            xmldoc.LoadXml(retorno);
                            // GetElementsByTagName matches the qualified name, so the element has
                            // to appear without a prefix to be found; the first match is used.
                            if (xmldoc.GetElementsByTagName("ConsultarNfseResposta").Count > 0)
                            {
                                XmlNodeList nodeListFormRecognizerResults = xmldoc.GetElementsByTagName("ConsultarNfseResposta");
                                // The element is returned on its own behind a fresh UTF-8
                                // declaration, without the SOAP envelope around it.
                                cabOut = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + nodeListFormRecognizerResults[0].OuterXml;
                                msgResultado = string.Format(M5000);
                                cResultado = 5000;
                            }
                            else
                            {
                                // Without the answer element, the whole reply, for instance a
                                // fault or the placeholder, is returned with 5018.
                                cabOut = retorno;
                                msgResultado = string.Format(M5018, cabOut);
                                cResultado = 5018;
                            }
                        }
                        catch (Exception e)
                        {
                            // A parse failure at this stage keeps the raw reply and reports 5017.
                            cabOut = retorno;
                            msgResultado = string.Format(M5017, e.Message);
                            cResultado = 5017;
                        }
                    }
                    catch (System.TimeoutException e)
                    {
                        // Timeout mapping for the hand-built request.
                        msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                        cResultado = 5015;
                    }
                    catch (CryptographicException e)
                    {
                        msgResultado = string.Format(M5016, e.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        // Network errors, including XML errors from the first parse of the reply,
                        // are classified by trataConectividade.
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally
                    {
                        if (!DesPreVal)
                        {
                            // The inner finally removes the handler hooked at the start of the
                            // outer try.
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // The message list is extracted inside the outer try, so a 5020 failure leaves
                    // it at "".
                    listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                }
                catch (Exception e)
                {
                    // Errors raised before the inner try, including a malformed envelope or a bad
                    // timeout, become 5020.
                    msgResultado = string.Format(M5020, e.Message);
                    cResultado = 5020;
                }
                return cabOut;

            }
            else if (TabMunISSIntel.IndexOf(cMunicipio) > 0)
            {
                // Table group TabMunISSIntel. The body has no namespace declaration at all and is
                // placed inside a urn:ConsultarNfse wrapper.
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                msgDados += "<ConsultarNfseEnvio>";
                msgDados += "<Prestador>";
                msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                if (!(String.IsNullOrEmpty(IMPrestador)))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                if (!(String.IsNullOrEmpty(NumeroNfse)))
                {
                    msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                }
                if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                {
                    msgDados += "<PeriodoEmissao>";
                    msgDados += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                    msgDados += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                    msgDados += "</PeriodoEmissao>";
                }
                if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                {
                    msgDados += "<Tomador>";
                    // Customer identity chosen as elsewhere: CPF when present, otherwise CNPJ.
                    if (String.IsNullOrEmpty(CPFTomador))
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!(String.IsNullOrEmpty(IMTomador)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                    }

                    msgDados += "</Tomador>";
                }
                if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                {
                    msgDados += "<IntermediarioServico>";
                    if (!String.IsNullOrEmpty(RSIntermediario))
                    {
                        msgDados += "<RazaoSocial>" + RSIntermediario.Trim() + "</RazaoSocial>";
                    }
                    if (String.IsNullOrEmpty(CPFIntermediario))
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!(String.IsNullOrEmpty(IMIntermediario)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
                    }

                    msgDados += "</IntermediarioServico>";
                }
                msgDados += "</ConsultarNfseEnvio>";
                // The wrapper element binds the operation; the body inside it stays unqualified.
                string isEnv = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:urn=\"urn:seriorsIssIntel\"><soapenv:Header/><soapenv:Body><urn:ConsultarNfse>" + eliminaDecXML(msgDados) + "</urn:ConsultarNfse></soapenv:Body></soapenv:Envelope>";
                msgDados = isEnv;
                string isEndereco = "";
                isEndereco = endereco;
                // SOAPAction is built from the endpoint: a trimmed endpoint E yields the quoted
                // text E/ConsultarNfse.
                string isSoapAction = "\"" + isEndereco.Trim() + "/ConsultarNfse\"";
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // A malformed envelope throws here and becomes 5020 before any request is
                    // created.
                    doc.LoadXml(isEnv);
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(isEndereco);
                    httpWebRequest.Headers.Add("SOAPAction", isSoapAction);
                    httpWebRequest.ContentType = "text/xml;charset=\"utf-8\"";
                    httpWebRequest.Accept = "text/xml";
                    httpWebRequest.Method = "POST";
                    // Certificate attached to the request itself.
                    httpWebRequest.ClientCertificates.Add(data);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        httpWebRequest.Proxy = myProxy;
                    }
                    httpWebRequest.Timeout = Int32.Parse(timeOut);
                    // Process-wide switch, also used by the other hand-built branches.
                    ServicePointManager.Expect100Continue = false;

                    if (!DesPreVal)
                    {
                        // Hooked for the duration of the request and removed by the inner finally.
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    try
                    {
                        // Byte length of the UTF-8 body, not its character count.
                        byte[] formData = UTF8Encoding.UTF8.GetBytes(doc.OuterXml);
                        httpWebRequest.ContentLength = formData.Length;
                        Stream requestStream = httpWebRequest.GetRequestStream();
                        requestStream.Write(formData, 0, formData.Length);
                        requestStream.Close();
                        HttpWebResponse httpWebResponse = null;
                        Stream responseStream = null;
                        XmlDocument xmldoccab = new XmlDocument();
                        // Returned as is if no HTTP response arrives.
                        string retorno = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";
                        try
                        {
                            // A WebException for an error status still yields a readable response
                            // through e.Response.
                            httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                        }
                        catch (WebException e) { httpWebResponse = (HttpWebResponse)e.Response; }
                        if (httpWebResponse != null)
                        {
                            responseStream = httpWebResponse.GetResponseStream();
                            int numBytesRead = 0;
                            byte[] buff = null;
                            ArrayList abyte = new ArrayList();

                            int readByte = responseStream.ReadByte();
                            // Same 1,024,000-byte cap as the TabMunBetha branch.
                            while (readByte != -1 && numBytesRead < 1024000)
                            {
                                abyte.Add((byte)readByte);
                                numBytesRead++;
                                readByte = responseStream.ReadByte();
                            }
                            responseStream.Close();

                            buff = (byte[])abyte.ToArray(typeof(byte));
                            // Here the oversize message goes straight into retorno. In the other
                            // case nothing is parsed before the inner try, so a non-XML reply ends
                            // as 5017 instead of going through trataConectividade as in the
                            // TabMunBetha branch.
                            if (numBytesRead >= 1024000)
                            {
                                xmldoccab.LoadXml("<mensagemDLL>retorno maior que 1MB</mensagemDLL>");
                                retorno = xmldoccab.OuterXml;
                            }
                            else
                            {
                                // The reply is decoded twice and the shorter text is kept.
                                // Example: the bytes C3 A7 give one character in UTF-8 but two in
                                // a single-byte code page, so the UTF-8 result wins. On a tie, the
                                // Encoding.Default result is used.
                                String v1 = System.Text.Encoding.Default.GetString(buff, 0, numBytesRead);
                                String v2 = System.Text.Encoding.UTF8.GetString(buff, 0, numBytesRead);
                                if (v1.Length <= v2.Length)
                                {
                                    // After ExtSoapBody, every "ii:" is removed, so prefixed
                                    // answer elements can be matched by their bare name below.
                                    retorno = ExtSoapBody(v1).Replace("ii:", "");
                                }
                                else
                                {
                                    retorno = ExtSoapBody(v2).Replace("ii:", "");
                                }
                            }
                        }
                        XmlDocument xmldoc = new XmlDocument();
                        try
                        {
                            xmldoc.LoadXml(retorno);
                            // Same name lookup as in the TabMunBetha branch, run on the cleaned
                            // text.
                            if (xmldoc.GetElementsByTagName("ConsultarNfseResposta").Count > 0)
                            {
                                XmlNodeList nodeListFormRecognizerResults = xmldoc.GetElementsByTagName("ConsultarNfseResposta");
                                // The answer element is returned on its own behind a UTF-8
                                // declaration.
                                cabOut = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + nodeListFormRecognizerResults[0].OuterXml;
                                msgResultado = string.Format(M5000);
                                cResultado = 5000;
                            }
                            else
                            {
                                // A reply without the answer element is returned whole with 5018.
                                cabOut = retorno;
                                msgResultado = string.Format(M5018, cabOut);
                                cResultado = 5018;
                            }
                        }
                        catch (Exception e)
                        {
                            cabOut = retorno;
                            // A reply that does not parse is returned raw with 5017.
                            msgResultado = string.Format(M5017, e.Message);
                            cResultado = 5017;
                        }
                    }
                    catch (System.TimeoutException e)
                    {
                        msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                        cResultado = 5015;
                    }
                    catch (CryptographicException e)
                    {
                        msgResultado = string.Format(M5016, e.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        // Other exceptions are classified by trataConectividade.
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally
                    {
                        if (!DesPreVal)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // Message list extracted inside the outer try.
                    listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                }
                catch (Exception e)
                {
                    // Setup failures before the request is sent become 5020.
                    msgResultado = string.Format(M5020, e.Message);
                    cResultado = 5020;
                }
                return cabOut;

            }
            else if (TabMunEquiplano.IndexOf(cMunicipio) > 0)
            {
                // Table group TabMunEquiplano uses its own lower-case element names, signs the
                // body, and reads messages with pegaListaMensagemRetorno3.
                WSEnfs.Enfs Enfsws = new WSEnfs.Enfs();
                Enfsws.Url = endereco;
                Enfsws.ClientCertificates.Add(data);
                // Here the protocol is set before the proxy and callback; all these setup steps
                // precede the call, so their order does not matter.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    Enfsws.Proxy = myProxy;
                }
                // Timeout parsed before the try.
                Enfsws.Timeout = Int32.Parse(timeOut);

                if (!DesPreVal)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }
                try
                {
                    // The first argument of esConsultarNfse is the literal "1" rather than a
                    // header document.
                    namespaces = "1";
                    string dadosEnvio = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    dadosEnvio += "<es:esConsultarNfseEnvio xmlns:es=\"http://www.equiplano.com.br/esnfs\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.equiplano.com.br/enfs esConsultarNfseEnvio_v01.xsd\">";
                    dadosEnvio += "<prestador>";
                    dadosEnvio += "<cnpj>" + CNPJPrestador.Trim() + "</cnpj>";
                    // IMPrestador fills idEntidade and is trimmed without an emptiness check, so
                    // this group needs it supplied.
                    dadosEnvio += "<idEntidade>" + IMPrestador.Trim() + "</idEntidade>";
                    dadosEnvio += "</prestador>";
                    // Invoice number and period are exclusive: when NumeroNfse is set, the dates
                    // are not sent even if given.
                    if (!(String.IsNullOrEmpty(NumeroNfse)))
                    {
                        dadosEnvio += "<nrNfse>" + NumeroNfse.Trim() + "</nrNfse>";
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                        {
                            dadosEnvio += "<periodoEmissao>";
                            dadosEnvio += "<dtInicial>" + DataInicial.Trim() + "</dtInicial>";
                            dadosEnvio += "<dtFinal>" + DataFinal.Trim() + "</dtFinal>";
                            dadosEnvio += "</periodoEmissao>";
                        }
                    }
                    // Only a CPF or CNPJ opens Tomador. IMTomador and all intermediary fields are
                    // not used by this group.
                    if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador))
                    {
                        dadosEnvio += "<Tomador><documento>";
                        if (String.IsNullOrEmpty(CPFTomador))
                        {
                            // tpDocumento marks the document type: 2 goes with the CNPJ and 1 with
                            // the CPF, and CPF is again preferred when both are present.
                            dadosEnvio += "<nrDocumento>" + CNPJTomador.Trim() + "</nrDocumento><tpDocumento>2</tpDocumento>";
                        }
                        else
                        {
                            dadosEnvio += "<nrDocumento>" + CPFTomador.Trim() + "</nrDocumento><tpDocumento>1</tpDocumento>";
                        }
                        dadosEnvio += "</documento></Tomador>";
                    }
                    dadosEnvio += "</es:esConsultarNfseEnvio>";
                    // Whole-document signature; only 5300 leads to the call.
                    msgDados = Assinar(dadosEnvio, "", "", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado == 5300)
                    {
                        // Sent with the literal "1" and the signed body.
                        cabOut = Enfsws.esConsultarNfse(namespaces, msgDados);
                        if (String.IsNullOrEmpty(cabOut))
                        {
                            cabOut = "";
                            msgResultado = string.Format(M5018, cabOut);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                }
                catch (System.TimeoutException e)
                {
                    msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    // Other exceptions are classified by trataConectividade.
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                // Messages come from pegaListaMensagemRetorno3.
                listaMensagemRetorno = pegaListaMensagemRetorno3(cabOut);
                return cabOut;

            }
            else if ("[3202405-Guarapari/ES][3118601-Contagem/MG][3113404-Caratinga/MG][3511102-Catanduva/SP][3525201-Jarinu/SP][3504008-Assis/SP][3305505-Saquarema/RJ][4313375-Nova Santa Rita/RS][4201307-Araquari/SC][4310207-Ijui/RS][4205902-Gaspar/SC][4118501-Pato Branco/PR][4309407-Guapore/RS][3541505-Presidente Venceslau/SP][3530300-Mirassol/SP]".IndexOf(cMunicipio) > 0)
            {
                // Membership is tested against an inline list instead of a TabMun* field. Entries
                // are bracketed code-name pairs, so the first code is found at index 1 and
                // matches, while a code not in the list gives -1.
                WSGuarapari.basic_INFSEConsultas Guarapariws = new WSGuarapari.basic_INFSEConsultas();
                Guarapariws.Url = endereco;
                Guarapariws.ClientCertificates.Add(data);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    Guarapariws.Proxy = myProxy;
                }
                // Timeout parsed before the try.
                Guarapariws.Timeout = Int32.Parse(timeOut);

                if (!DesPreVal)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    // The root has no namespace declaration, so every element is sent unqualified.
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseEnvio>";
                    msgDados += "<Prestador>";
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!(String.IsNullOrEmpty(IMPrestador)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";

                    if (!(String.IsNullOrEmpty(NumeroNfse)))
                    {
                        msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                    }
                    if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                    {
                        msgDados += "<PeriodoEmissao>";
                        msgDados += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                        msgDados += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                        msgDados += "</PeriodoEmissao>";
                    }
                    // Customer block, with CPF preferred over CNPJ.
                    if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                    {
                        msgDados += "<Tomador>";
                        if (String.IsNullOrEmpty(CPFTomador))
                        {
                            msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
                        }
                        else
                        {
                            msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMTomador)))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                        }

                        msgDados += "</Tomador>";
                    }
                    // Intermediary block, opened by any of its four fields.
                    if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                    || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                    {
                        msgDados += "<IntermediarioServico>";
                        if (!String.IsNullOrEmpty(RSIntermediario))
                        {
                            msgDados += "<RazaoSocial>" + RSIntermediario.Trim() + "</RazaoSocial>";
                        }
                        if (String.IsNullOrEmpty(CPFIntermediario))
                        {
                            msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
                        }
                        else
                        {
                            msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMIntermediario)))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
                        }

                        msgDados += "</IntermediarioServico>";
                    }
                    msgDados += "</ConsultarNfseEnvio>";
                    // Body-only call to this proxy.
                    cabOut = Guarapariws.ConsultarNfse(msgDados);
                    if (String.IsNullOrEmpty(cabOut))
                    {
                        cabOut = "";
                        msgResultado = string.Format(M5018, cabOut);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException e)
                {
                    msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    // Other exceptions are classified by trataConectividade.
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                // Messages extracted from the reply.
                listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                return cabOut;

            }
            else if (TabMunFISSLex.IndexOf(cMunicipio) > 0)
            {
                // Table group TabMunFISSLex wraps the body in two fiss: elements, whose prefix is
                // declared only on the envelope below.
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                msgDados += "<fiss:WS_ConsultaNfse.Execute><fiss:Consultarnfseenvio>";
                msgDados += "<Prestador>";
                msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                if (!(String.IsNullOrEmpty(IMPrestador)))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                if (!(String.IsNullOrEmpty(NumeroNfse)))
                {
                    msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                }
                if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                {
                    msgDados += "<PeriodoEmissao>";
                    msgDados += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                    msgDados += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                    msgDados += "</PeriodoEmissao>";
                }
                // Customer block with the usual precedence.
                if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                {
                    msgDados += "<Tomador>";
                    if (String.IsNullOrEmpty(CPFTomador))
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!(String.IsNullOrEmpty(IMTomador)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                    }

                    msgDados += "</Tomador>";
                }
                if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                {
                    msgDados += "<IntermediarioServico>";
                    if (!String.IsNullOrEmpty(RSIntermediario))
                    {
                        msgDados += "<RazaoSocial>" + RSIntermediario.Trim() + "</RazaoSocial>";
                    }
                    if (String.IsNullOrEmpty(CPFIntermediario))
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!(String.IsNullOrEmpty(IMIntermediario)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
                    }

                    msgDados += "</IntermediarioServico>";
                }
                msgDados += "</fiss:Consultarnfseenvio></fiss:WS_ConsultaNfse.Execute>";
                // The fiss prefix is bound on the envelope, so the embedded fragment is
                // namespace-complete only here. eliminaDecXML is applied first because the
                // fragment starts with a declaration.
                string isEnv = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"  xmlns:fiss=\"FISS-LEX\"><soapenv:Header/><soapenv:Body>" + eliminaDecXML(msgDados) + "</soapenv:Body></soapenv:Envelope>";
                msgDados = isEnv;
                string isEndereco = "";
                isEndereco = endereco;
                // Fixed SOAPAction for this service.
                string isSoapAction = "\"FISS-LEXaction/AWS_CONSULTANFSE.Execute\"";
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // Parsing checks the envelope before anything is sent; a failure becomes 5020.
                    doc.LoadXml(isEnv);
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(isEndereco);
                    httpWebRequest.Headers.Add("SOAPAction", isSoapAction);
                    httpWebRequest.ContentType = "text/xml;charset=\"utf-8\"";
                    httpWebRequest.Accept = "text/xml";
                    httpWebRequest.Method = "POST";
                    // Certificate attached to the request.
                    httpWebRequest.ClientCertificates.Add(data);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        httpWebRequest.Proxy = myProxy;
                    }
                    httpWebRequest.Timeout = Int32.Parse(timeOut);
                    // Process-wide setting, left false after the call.
                    ServicePointManager.Expect100Continue = false;

                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    try
                    {
                        // Length in UTF-8 bytes.
                        byte[] formData = UTF8Encoding.UTF8.GetBytes(doc.OuterXml);
                        httpWebRequest.ContentLength = formData.Length;
                        Stream requestStream = httpWebRequest.GetRequestStream();
                        requestStream.Write(formData, 0, formData.Length);
                        requestStream.Close();
                        HttpWebResponse httpWebResponse = null;
                        Stream responseStream = null;
                        XmlDocument xmldoccab = new XmlDocument();
                        string retorno = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";
                        try
                        {
                            // Error statuses still deliver their body through the WebException
                            // response.
                            httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                        }
                        catch (WebException e) { httpWebResponse = (HttpWebResponse)e.Response; }
                        if (httpWebResponse != null)
                        {
                            responseStream = httpWebResponse.GetResponseStream();
                            int numBytesRead = 0;
                            byte[] buff = null;
                            ArrayList abyte = new ArrayList();

                            int readByte = responseStream.ReadByte();
                            // Replies are capped at 1,024,000 bytes.
                            while (readByte != -1 && numBytesRead < 1024000)
                            {
                                abyte.Add((byte)readByte);
                                numBytesRead++;
                                readByte = responseStream.ReadByte();
                            }
                            responseStream.Close();

                            buff = (byte[])abyte.ToArray(typeof(byte));
                            if (numBytesRead >= 1024000)
                            {
                                xmldoccab.LoadXml("<mensagemDLL>retorno maior que 1MB</mensagemDLL>");
                            }
                            else
                            {
                                // Decoded as UTF-8 only; non-XML text throws outside the inner try
                                // and goes to trataConectividade.
                                xmldoccab.LoadXml(UTF8Encoding.UTF8.GetString(buff, 0, numBytesRead));
                            }
                            retorno = xmldoccab.OuterXml;
                        }
                        XmlDocument xmldoc = new XmlDocument();
                        try
                        {
                            xmldoc.LoadXml(retorno);
                            // The answer element is matched as "Consultarnfseresposta".
                            // GetElementsByTagName is case-sensitive, so this spelling must match
                            // the reply exactly.
                            if (xmldoc.GetElementsByTagName("Consultarnfseresposta").Count > 0)
                            {
                                XmlNodeList nodeListFormRecognizerResults = xmldoc.GetElementsByTagName("Consultarnfseresposta");
                                // The returned element's escaped content is turned back into
                                // markup by text replacement, in the order &lt;, &gt;, &amp;,
                                // &quot;. Because &amp; is handled third, "&amp;lt;" becomes
                                // "&lt;" and goes only one level.
                                cabOut = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + nodeListFormRecognizerResults[0].OuterXml.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").Replace("&quot;", "\"");
                                msgResultado = string.Format(M5000);
                                cResultado = 5000;
                            }
                            else
                            {
                                // Without the answer element the whole reply is returned with
                                // 5018.
                                cabOut = retorno;
                                msgResultado = string.Format(M5018, cabOut);
                                cResultado = 5018;
                            }
                        }
                        catch (Exception e)
                        {
                            cabOut = retorno;
                            msgResultado = string.Format(M5017, e.Message);
                            cResultado = 5017;
                        }
                    }
                    catch (System.TimeoutException e)
                    {
                        msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                        cResultado = 5015;
                    }
                    catch (CryptographicException e)
                    {
                        msgResultado = string.Format(M5016, e.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        // Other exceptions are classified by trataConectividade.
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally
                    {
                        if (!DesPreVal)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // Message list extracted inside the outer try.
                    listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                }
                catch (Exception e)
                {
                    // Setup failures become 5020.
                    msgResultado = string.Format(M5020, e.Message);
                    cResultado = 5020;
                }
                return cabOut;

            }
            else if (TabMunLexom.IndexOf(cMunicipio) > 0)
            {
                // Table group TabMunLexom. No XML declaration, because the body is inserted as
                // child markup of the xml element rather than as escaped text.
                msgDados = "<ConsultarNfseEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                if (!(String.IsNullOrEmpty(IMPrestador)))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                if (!(String.IsNullOrEmpty(NumeroNfse)))
                {
                    msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                }
                if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                {
                    msgDados += "<PeriodoEmissao>";
                    msgDados += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                    msgDados += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                    msgDados += "</PeriodoEmissao>";
                }
                // Customer block, with CPF preferred.
                if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                {
                    msgDados += "<Tomador>";
                    if (String.IsNullOrEmpty(CPFTomador))
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!(String.IsNullOrEmpty(IMTomador)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                    }

                    msgDados += "</Tomador>";
                }
                if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                {
                    msgDados += "<IntermediarioServico>";
                    if (!String.IsNullOrEmpty(RSIntermediario))
                    {
                        msgDados += "<RazaoSocial>" + RSIntermediario.Trim() + "</RazaoSocial>";
                    }
                    if (String.IsNullOrEmpty(CPFIntermediario))
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!(String.IsNullOrEmpty(IMIntermediario)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
                    }

                    msgDados += "</IntermediarioServico>";
                }
                msgDados += "</ConsultarNfseEnvio>";
                // The body goes in unescaped and arrives as nested elements inside
                // ConsultaNFSE/xml.
                string isEnv = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><ConsultaNFSE xmlns=\"http://tempuri.org/\"><xml>" + msgDados + "</xml></ConsultaNFSE></soap:Body></soap:Envelope>";
                string soapAction = "\"http://tempuri.org/ConsultaNFSE\"";
                try
                {
                    // chamaWSHTTP sets the result code; an exception from it becomes 5020 below.
                    cabOut = chamaWSHTTP(timeOut, isEnv, endereco, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = string.Format(M5020, e.Message);
                    cResultado = 5020;
                }
                // Here the message list is read from the full reply before extraction, the reverse
                // of the TabMunThema branch that follows.
                listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                // extraiResposta then narrows cabOut to the ConsultarNfseResposta part.
                cabOut = extraiResposta(cabOut, "ConsultarNfseResposta");
                return cabOut;

            }
            else if (TabMunThema.IndexOf(cMunicipio) > 0)
            {
                // Table group TabMunThema: the same body, sent as escaped text.
                msgDados = "<ConsultarNfseEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                if (!(String.IsNullOrEmpty(IMPrestador)))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                if (!(String.IsNullOrEmpty(NumeroNfse)))
                {
                    msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                }
                if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                {
                    msgDados += "<PeriodoEmissao>";
                    msgDados += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                    msgDados += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                    msgDados += "</PeriodoEmissao>";
                }
                // Customer block, with CPF preferred over CNPJ.
                if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                {
                    msgDados += "<Tomador>";
                    if (String.IsNullOrEmpty(CPFTomador))
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!(String.IsNullOrEmpty(IMTomador)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                    }

                    msgDados += "</Tomador>";
                }
                if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                {
                    msgDados += "<IntermediarioServico>";
                    if (!String.IsNullOrEmpty(RSIntermediario))
                    {
                        msgDados += "<RazaoSocial>" + RSIntermediario.Trim() + "</RazaoSocial>";
                    }
                    if (String.IsNullOrEmpty(CPFIntermediario))
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!(String.IsNullOrEmpty(IMIntermediario)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
                    }

                    msgDados += "</IntermediarioServico>";
                }
                msgDados += "</ConsultarNfseEnvio>";
                // trataEscape turns the body into character data of ser:xml, so the service
                // receives it as a string.
                string isEnv = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ser=\"http://server.nfse.thema.inf.br\"><soapenv:Header/><soapenv:Body><ser:consultarNfse><ser:xml>" + trataEscape(msgDados) + "</ser:xml></ser:consultarNfse></soapenv:Body></soapenv:Envelope>";
                string soapAction = "\"urn:consultarNfse\"";
                try
                {
                    // An exception from the POST becomes 5020, leaving cabOut "".
                    cabOut = chamaWSHTTP(timeOut, isEnv, endereco, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = string.Format(M5020, e.Message);
                    cResultado = 5020;
                }
                // The answer is the text of ns:return, extracted before the message list is read.
                cabOut = extraiRespostaTXT(cabOut, "ns:return");
                listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                return cabOut;

            }
            else if (TabMunPublica.IndexOf(cMunicipio) > 0)
            {
                // Table group TabMunPublica queries a range of invoice numbers instead of using
                // the usual filters.
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                msgDados += "<ConsultarNfseFaixaEnvio xmlns=\"http://www.publica.inf.br\">";
                // The id value "assinar" is what the signature below references through the
                // Prestador/id arguments.
                msgDados += "<Prestador id=\"assinar\">";
                msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                if (!(String.IsNullOrEmpty(IMPrestador)))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Faixa>";
                // DataInicial and DataFinal fill NumeroNfseInicial and NumeroNfseFinal in this
                // group, trimmed without a check, so both must be given. NumeroNfse, customer and
                // intermediary are not sent.
                msgDados += "<NumeroNfseInicial>" + DataInicial.Trim() + "</NumeroNfseInicial>";
                msgDados += "<NumeroNfseFinal>" + DataFinal.Trim() + "</NumeroNfseFinal>";
                msgDados += "</Faixa>";
                msgDados += "</ConsultarNfseFaixaEnvio>";
                // The unsigned text is kept in isMsg because msgDados is reassigned with the
                // signed result in the same call.
                string isMsg = msgDados;
                // Signs the Prestador element identified by its id attribute; anything but 5300
                // returns "" with Assinar's message.
                msgDados = Assinar(isMsg, "Prestador", "id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                    return "";
                // The signed document is escaped into the XML element as text.
                string isEnv = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ser=\"http://service.nfse.integracao.ws.publica/\"><soapenv:Header/><soapenv:Body><ser:ConsultarNfseFaixa><XML>" + trataEscape(msgDados) + "</XML></ser:ConsultarNfseFaixa></soapenv:Body></soapenv:Envelope>";
                string soapAction = "";
                try
                {
                    cabOut = chamaWSHTTP(timeOut, isEnv, endereco, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    // A failed POST becomes 5020.
                    msgResultado = string.Format(M5020, e.Message);
                    cResultado = 5020;
                }
                // The answer is the ns:return text, from which the message list is read.
                cabOut = extraiRespostaTXT(cabOut, "ns:return");
                listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                return cabOut;

            }
            else if (TabMunDirecta.IndexOf(cMunicipio) > 0)
            {
                // Table group TabMunDirecta: the body is in the default namespace, header and body
                // both travel inside CDATA, and the request is posted by hand.
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                msgDados += "<ConsultarNfseEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                if (!(String.IsNullOrEmpty(IMPrestador)))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                if (!(String.IsNullOrEmpty(NumeroNfse)))
                {
                    msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                }
                if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                {
                    msgDados += "<PeriodoEmissao>";
                    msgDados += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                    msgDados += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                    msgDados += "</PeriodoEmissao>";
                }
                // Customer block, the last optional part; no intermediary block is built here.
                if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                {
                    msgDados += "<Tomador>";
                    if (String.IsNullOrEmpty(CPFTomador))
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!(String.IsNullOrEmpty(IMTomador)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                    }

                    msgDados += "</Tomador>";
                }
                if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                {
                    msgDados += "<IntermediarioServico>";
                    if (!String.IsNullOrEmpty(RSIntermediario))
                    {
                        msgDados += "<RazaoSocial>" + RSIntermediario.Trim() + "</RazaoSocial>";
                    }
                    if (String.IsNullOrEmpty(CPFIntermediario))
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!(String.IsNullOrEmpty(IMIntermediario)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
                    }

                    msgDados += "</IntermediarioServico>";
                }
                msgDados += "</ConsultarNfseEnvio>";
                string isEnv = "";
                string isSoapAction = "";
                // tipoAmbiente 1 picks one SOAPAction and namespace pair, and any other value
                // picks the second pair. Both pairs are fixed strings, independent of the endpoint
                // from SelURL.
                if (tipoAmbiente == 1)
                {
                    isSoapAction = "\"https://wsnfsev1.natal.rn.gov.br:8444/axis2/services/ConsultarNfse\"";
                    isEnv += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wsn=\"https://wsnfsev1.natal.rn.gov.br:8444\">";
                }
                else
                {
                    isSoapAction = "\"https://wsnfsev1homologacao.natal.rn.gov.br:8443/axis2/services/ConsultarNfse\"";
                    isEnv += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wsn=\"https://wsnfsev1homologacao.natal.rn.gov.br:8443\">";
                }
                isEnv += "<soapenv:Header/>";
                isEnv += "<soapenv:Body>";
                isEnv += "<wsn:ConsultarNfseRequest>";
                // CDATA lets the header and body travel as raw markup without escaping; the
                // service receives them as text.
                isEnv += "<nfseCabecMsg><![CDATA[<cabecalho xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\" versao=\"1\"><versaoDados>1</versaoDados></cabecalho>]]></nfseCabecMsg>";
                // msgDados, including its own XML declaration, sits inside CDATA, where a
                // declaration is just text.
                isEnv += "<nfseDadosMsg><![CDATA[" + msgDados + "]]></nfseDadosMsg>";
                isEnv += "</wsn:ConsultarNfseRequest>";
                isEnv += "</soapenv:Body>";
                isEnv += "</soapenv:Envelope>";
                string isEndereco = "";
                isEndereco = endereco;
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // Parsing before sending rejects a malformed envelope with 5020. CDATA content
                    // is not parsed, so the body itself is not checked here.
                    doc.LoadXml(isEnv);
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(isEndereco);
                    httpWebRequest.Headers.Add("SOAPAction", isSoapAction);
                    httpWebRequest.ContentType = "text/xml;charset=\"utf-8\"";
                    httpWebRequest.Accept = "text/xml";
                    httpWebRequest.Method = "POST";
                    // Certificate attached to the request.
                    httpWebRequest.ClientCertificates.Add(data);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        httpWebRequest.Proxy = myProxy;
                    }
                    httpWebRequest.Timeout = Int32.Parse(timeOut);
                    // Process-wide setting, left false afterwards.
                    ServicePointManager.Expect100Continue = false;

                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    try
                    {
                        // Body length in UTF-8 bytes.
                        byte[] formData = UTF8Encoding.UTF8.GetBytes(doc.OuterXml);
                        httpWebRequest.ContentLength = formData.Length;
                        Stream requestStream = httpWebRequest.GetRequestStream();
                        requestStream.Write(formData, 0, formData.Length);
                        requestStream.Close();
                        HttpWebResponse httpWebResponse = null;
                        Stream responseStream = null;
                        XmlDocument xmldoccab = new XmlDocument();
                        string retorno = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";
                        try
                        {
                            // Error statuses still provide a readable response through the
                            // exception.
                            httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                        }
                        catch (WebException e) { httpWebResponse = (HttpWebResponse)e.Response; }
                        if (httpWebResponse != null)
                        {
                            responseStream = httpWebResponse.GetResponseStream();
                            int numBytesRead = 0;
                            byte[] buff = null;
                            ArrayList abyte = new ArrayList();

                            int readByte = responseStream.ReadByte();
                            // Same 1,024,000-byte cap on the reply.
                            while (readByte != -1 && numBytesRead < 1024000)
                            {
                                abyte.Add((byte)readByte);
                                numBytesRead++;
                                readByte = responseStream.ReadByte();
                            }
                            responseStream.Close();

                            buff = (byte[])abyte.ToArray(typeof(byte));
                            if (numBytesRead >= 1024000)
                            {
                                xmldoccab.LoadXml("<mensagemDLL>retorno maior que 1MB</mensagemDLL>");
                                retorno = xmldoccab.OuterXml;
                            }
                            else
                            {
                                // Same shorter-decoding rule as the TabMunISSIntel branch,
                                // followed by ExtSoapBody and removal of "ii:".
                                String v1 = System.Text.Encoding.Default.GetString(buff, 0, numBytesRead);
                                String v2 = System.Text.Encoding.UTF8.GetString(buff, 0, numBytesRead);
                                if (v1.Length <= v2.Length)
                                {
                                    retorno = ExtSoapBody(v1).Replace("ii:", "");
                                }
                                else
                                {
                                    retorno = ExtSoapBody(v2).Replace("ii:", "");
                                }
                            }
                        }
                        XmlDocument xmldoc = new XmlDocument();
                        try
                        {
                            xmldoc.LoadXml(retorno);
                            // The answer is the text of outputXML rather than a named answer
                            // element.
                            if (xmldoc.GetElementsByTagName("outputXML").Count > 0)
                            {
                                // InnerText already decodes one level of entities, and the
                                // replacements decode a second. Raw "&amp;lt;" becomes "&lt;"
                                // through InnerText and "<" after Replace.
                                cabOut = xmldoc.GetElementsByTagName("outputXML")[0].InnerText.Replace("&gt;", ">").Replace("&lt;", "<").Replace("&amp;", "&");
                                msgResultado = string.Format(M5000);
                                cResultado = 5000;
                            }
                            else
                            {
                                // Without outputXML the whole reply is returned with 5018.
                                cabOut = retorno;
                                msgResultado = string.Format(M5018, cabOut);
                                cResultado = 5018;
                            }
                        }
                        catch (Exception e)
                        {
                            cabOut = retorno;
                            msgResultado = string.Format(M5017, e.Message);
                            cResultado = 5017;
                        }
                    }
                    catch (System.TimeoutException e)
                    {
                        msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                        cResultado = 5015;
                    }
                    catch (CryptographicException e)
                    {
                        msgResultado = string.Format(M5016, e.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        // Other exceptions are classified by trataConectividade.
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally
                    {
                        if (!DesPreVal)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // Message list extracted inside the outer try.
                    listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                }
                catch (Exception e)
                {
                    // Setup failures become 5020.
                    msgResultado = string.Format(M5020, e.Message);
                    cResultado = 5020;
                }
                return cabOut;

            }
            else if ("".IndexOf(cMunicipio) > -1)
            {
                // Proxy branch that sends the body in its own default namespace, with no signature
                // and no intermediary block.
                WSRPS.NfsWebserviceService RPSWS = new WSRPS.NfsWebserviceService();
                RPSWS.Url = endereco;
                RPSWS.ClientCertificates.Add(data);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    RPSWS.Proxy = myProxy;
                }
                // Timeout parsed before the try.
                RPSWS.Timeout = Int32.Parse(timeOut);
                if (!DesPreVal)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    msgDados += "<ConsultarNfseEnvio xmlns=\"http://betim.rps.com.br/sgm/zend/default/xsd/nfse?format=xml\">";
                    msgDados += "<Prestador>";
                    msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!(String.IsNullOrEmpty(IMPrestador)))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>";
                    if (!(String.IsNullOrEmpty(NumeroNfse)))
                    {
                        msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                    }
                    if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                    {
                        msgDados += "<PeriodoEmissao>";
                        msgDados += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                        msgDados += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                        msgDados += "</PeriodoEmissao>";
                    }
                    if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                    {
                        msgDados += "<Tomador>";
                        if (String.IsNullOrEmpty(CPFTomador))
                        {
                            msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
                        }
                        else
                        {
                            msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMTomador)))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                        }

                        msgDados += "</Tomador>";
                    }
                    msgDados += "</ConsultarNfseEnvio>";
                    // Body-only call.
                    cabOut = RPSWS.ConsultarNfse(msgDados);
                    if (String.IsNullOrEmpty(cabOut))
                    {
                        cabOut = "";
                        msgResultado = string.Format(M5018, cabOut);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException e)
                {
                    msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                // Messages extracted from the reply.
                listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                return cabOut;

            }
            else if (TabMunSJPinhais.IndexOf(cMunicipio) > 0)
            {
                // Table group TabMunSJPinhais follows the version-3 pattern: a separate header,
                // tipos:-prefixed shared types, a signed body and ConsultarNfseV3.
                WSSJPinhais.nfse SJPWS = new WSSJPinhais.nfse();
                SJPWS.Url = endereco;
                SJPWS.ClientCertificates.Add(data);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    SJPWS.Proxy = myProxy;
                }
                // Timeout parsed before the try.
                SJPWS.Timeout = Int32.Parse(timeOut);

                if (!DesPreVal)
                {
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    // Version-3 header in this service's own namespace.
                    namespaces = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://nfe.sjp.pr.gov.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";
                    string dadosEnvio = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    // Default namespace for the operation elements and tipos: for the shared
                    // types, as in the other version-3 branches.
                    dadosEnvio += "<ConsultarNfseEnvio xmlns:tipos=\"http://nfe.sjp.pr.gov.br/tipos_v03.xsd\" xmlns=\"http://nfe.sjp.pr.gov.br/servico_consultar_nfse_envio_v03.xsd\">";
                    dadosEnvio += "<Prestador>";
                    dadosEnvio += "<tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                    if (!(String.IsNullOrEmpty(IMPrestador)))
                    {
                        dadosEnvio += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                    }
                    dadosEnvio += "</Prestador>";
                    if (!(String.IsNullOrEmpty(NumeroNfse)))
                    {
                        dadosEnvio += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                    }
                    if (!String.IsNullOrEmpty(DataInicial) && !String.IsNullOrEmpty(DataFinal))
                    {
                        dadosEnvio += "<PeriodoEmissao>";
                        dadosEnvio += "<DataInicial>" + DataInicial.Trim() + "</DataInicial>";
                        dadosEnvio += "<DataFinal>" + DataFinal.Trim() + "</DataFinal>";
                        dadosEnvio += "</PeriodoEmissao>";
                    }
                    // Customer identity uses tipos:CpfCnpj, with CPF preferred.
                    if (!String.IsNullOrEmpty(CPFTomador) || !String.IsNullOrEmpty(CNPJTomador) || !String.IsNullOrEmpty(IMTomador))
                    {
                        dadosEnvio += "<Tomador>";
                        if (String.IsNullOrEmpty(CPFTomador))
                        {
                            dadosEnvio += "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJTomador.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                        }
                        else
                        {
                            dadosEnvio += "<tipos:CpfCnpj><tipos:Cpf>" + CPFTomador.Trim() + "</tipos:Cpf></tipos:CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMTomador)))
                        {
                            dadosEnvio += "<tipos:InscricaoMunicipal>" + IMTomador.Trim() + "</tipos:InscricaoMunicipal>";
                        }

                        dadosEnvio += "</Tomador>";
                    }
                    if (!String.IsNullOrEmpty(CPFIntermediario) || !String.IsNullOrEmpty(CNPJIntermediario)
                    || !String.IsNullOrEmpty(IMIntermediario) || !String.IsNullOrEmpty(RSIntermediario))
                    {
                        dadosEnvio += "<IntermediarioServico>";
                        if (!String.IsNullOrEmpty(RSIntermediario))
                        {
                            dadosEnvio += "<tipos:RazaoSocial>" + RSIntermediario.Trim() + "</tipos:RazaoSocial>";
                        }
                        if (String.IsNullOrEmpty(CPFIntermediario))
                        {
                            dadosEnvio += "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJIntermediario.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                        }
                        else
                        {
                            dadosEnvio += "<tipos:CpfCnpj><tipos:Cpf>" + CPFIntermediario.Trim() + "</tipos:Cpf></tipos:CpfCnpj>";
                        }
                        if (!(String.IsNullOrEmpty(IMIntermediario)))
                        {
                            dadosEnvio += "<tipos:InscricaoMunicipal>" + IMIntermediario.Trim() + "</tipos:InscricaoMunicipal>";
                        }

                        dadosEnvio += "</IntermediarioServico>";
                    }
                    dadosEnvio += "</ConsultarNfseEnvio>";
                    // Whole-document signature; the call follows only on 5300.
                    msgDados = Assinar(dadosEnvio, "", "", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado == 5300)
                    {
                        // Header first, signed body second.
                        cabOut = SJPWS.ConsultarNfseV3(namespaces, msgDados);
                        if (String.IsNullOrEmpty(cabOut))
                        {
                            cabOut = "";
                            msgResultado = string.Format(M5018, cabOut);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }

                }
                catch (System.TimeoutException e)
                {
                    msgResultado = string.Format(M5015, timeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    // Other exceptions are classified by trataConectividade.
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!DesPreVal)
                    {
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }
                // Message extraction after the finally.
                listaMensagemRetorno = pegaListaMensagemRetorno(cabOut);
                return cabOut;

            }
            // Reached when no branch matched. The code passed SelURL and the certificate lookup
            // but has no request format here, so 5602 is returned with the code in the message.
            msgResultado = string.Format(M5602, cMunicipio);
            cResultado = 5602;
            return "";
        }
    } // Public Class
} // NameSpace
