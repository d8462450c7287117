/*
 * Sends the RPS batch XML in msgDados to the NFS-e web service of the municipality in cMunicipio
 * and returns the reply XML, with a result code in cResultado and text in msgResultado. After the
 * municipality, the provider CNPJ and the licence are checked, SelURL_v2 supplies the URL, SOAP
 * action, timeout and a flag for skipping server-certificate checks. The municipality is then
 * looked up in a chain of provider tables, and the first match wins. Each provider branch either
 * calls a generated service proxy or builds a SOAP envelope as text and posts it through a chamaWS
 * helper, then hands the reply to pegaEnviarLoteRPS and pegaListaMensagemRetorno_v2 for the batch
 * number, receipt date, protocol and message list. Branches that authenticate with values packed
 * into nomeCertificado run before the certificate lookup, and the rest run after it, while the
 * proxy branches change process-wide ServicePointManager settings around their call.
 */
using System;
using System.Xml.Schema;
using System.Net;
using System.Net.Security;
using NFSe_Util;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using WSMaringa = NFSe_Util.WSMaringa;
using WSMaringaTeste = NFSe_Util.WSMaringaTeste;
using WSJPessoa = NFSe_Util.WSJPessoa;
using WSPronin203 = NFSe_Util.WSPronin203;
using WSTiplanv2 = NFSe_Util.WSTiplanv2;
using System.Windows.Forms;


namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        #region "EnviaLoteRPS_v2"
        //------------------------------------------------------------------------------------------------------
        //MÉTODO PARA ENVIAR O LOTE DE RPS
        //------------------------------------------------------------------------------------------------------
        public string EnviaLoteRPS_v2(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados, out int cResultado, out string msgResultado, string CNPJPrestador, out string numeroLote, out string dataRecebimento, out string protocolo, out string listaMensagemRetorno, out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca)
        {
            string cabecalho = "";
            string url;
            string soapAction;
            string metodo;
            string timeOut;
            bool naoValidaServer;
            // Starts empty so that, when a proxy call throws and is caught, the parsing helpers
            // and the caller receive an empty string rather than null.
            string xmlRetorno = "";
            msgResultado = "";
            cabecalho = "";
            numeroLote = "";
            dataRecebimento = "";
            protocolo = "";
            listaMensagemRetorno = "";
            // Only the branches that build the envelope by hand fill SoapMsgRx and SoapMsgTx.
            // Branches using a generated proxy return both as these empty strings.
            SoapMsgRx = "";
            SoapMsgTx = "";

            #region Validações
            //valida o código do município passado
            if (string.IsNullOrEmpty(cMunicipio))
            {
                // Each validation failure returns an empty string with its own code in cResultado.
                // The out strings were already initialised above, so the caller gets empty,
                // non-null values on these early returns.
                msgResultado = string.Format(M5601);
                cResultado = 5601;
                return "";
            }

            // A null or empty CNPJ is rejected with 5605 before any trimming, so the Trim call
            // below never receives null.
            if (string.IsNullOrEmpty(CNPJPrestador))
            {
                msgResultado = string.Format(M5605);
                cResultado = 5605;
                return "";
            }

            // The trimmed copy goes only to the licence check. The format check below receives
            // CNPJPrestador exactly as given.
            string cnpj = CNPJPrestador.Trim();

            if (!ValidarCNPJ(CNPJPrestador))
            {
                // The rejected CNPJ text is inserted into the 5606 message through string.Format.
                msgResultado = string.Format(M5606, CNPJPrestador);
                cResultado = 5606;
                return "";
            }

            // The method continues only when ValidaLicenca returns zero or less. Any positive code
            // is returned unchanged, together with the message it wrote to msgResultado, and the
            // operation name "EnviarLoteRPS" is passed along with the environment and trimmed
            // CNPJ.
            cResultado = ValidaLicenca(tipoAmbiente, cnpj, licenca, out msgResultado, "EnviarLoteRPS", true);
            if (cResultado > 0) { return ""; }


            //atribui os dados das variáveis de acordo com o município, etc
            cResultado = SelURL_v2(cMunicipio, tipoAmbiente, "EnviarLoteRPS", out url, out soapAction, out msgResultado, out metodo, out timeOut, out naoValidaServer);
            // A positive code from SelURL_v2 means no endpoint data was found, so the method
            // returns before any branch runs. Each branch below relies on the url and timeOut
            // values it filled.
            if (cResultado > 0) { return ""; }
            #endregion

            // Declared here but only assigned after the credential-based branches, which never
            // touch it. The certificate-based branches further down depend on that later
            // assignment.
            X509Certificate2 X509Cert;

            // Each provider test calls IndexOf on a municipality table and requires a position
            // greater than zero. Tables are tried in this order and the first hit returns, so a
            // code present in two tables is served by the earlier branch.
            if (TabMuneReceita.IndexOf(cMunicipio) > 0) //eReceita
            {
                // The eReceita header is an XML declaration plus an ABRASF cabecalho of version
                // 2.02 whose versaoDados carries the trimmed versao. Because Trim is called on it,
                // versao must not be null here, and the header goes to the proxy as a separate
                // argument.
                cabecalho = string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                          "<cabecalho versao=\"2.02\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                                          "<versaoDados>{0}</versaoDados>" +
                                          "</cabecalho>", versao.Trim());

                // The generated proxy's RecepcionarLoteRps takes header and data as two strings
                // and returns the reply XML directly, so no envelope text or extraction step is
                // needed.
                WSeReceita.NfseWebService ws = new WSeReceita.NfseWebService();

                #region Definir dados para WebProxy

                // A proxy address creates a WebProxy that bypasses local addresses (second
                // constructor argument true). Credentials are attached only when a user name is
                // given, so a password without a user is not used.
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy prox = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        prox.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = prox;
                }

                #endregion

                // timeOut arrives as text from SelURL_v2 and is parsed outside the try block. It
                // must be an integer string, or the FormatException leaves this method instead of
                // becoming a result code.
                ws.Timeout = int.Parse(timeOut);

                // The bypass callback is attached to the static ServicePointManager. While
                // attached it applies to every HTTPS request in the process, not just this proxy,
                // so it is detached again after the call.
                if (naoValidaServer)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                // Forces TLS 1.2 process-wide before the request. The setting is not restored
                // afterwards, so later connections in the process keep it.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    ws.Url = url;

                    // A null or empty reply is normalised to "" and reported as 5018, and the
                    // empty string fills the message placeholder. Any non-empty reply counts as
                    // 5000 without its content being inspected, and service-level errors are left
                    // to the message list parsed below.
                    xmlRetorno = ws.RecepcionarLoteRps(cabecalho, msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = string.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException ex)
                {
                    // Timeouts get 5015 with the configured timeout text and the exception
                    // message, and CryptographicException gets 5016. C# requires these specific
                    // catches to come before the general Exception handler.
                    msgResultado = string.Format(M5015, timeOut, ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = string.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    // Any other failure goes to trataConectividade, which produces the message and
                    // sets cResultado through its out parameter.
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }

                // Every exception is caught above, so this removal runs after each outcome of the
                // call. The add and the remove are both guarded by the same naoValidaServer test,
                // which keeps them paired.
                if (naoValidaServer)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                // The reply is parsed even after a failure, when xmlRetorno is still empty.
                // pegaEnviarLoteRPS returns the batch number and writes the receipt date and
                // protocol through its out parameters.
                numeroLote = pegaEnviarLoteRPS(xmlRetorno, out dataRecebimento, out protocolo);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);

                // The whole reply XML is returned, not just the fields the two helpers extract.
                return xmlRetorno;
            }

            // Same proxy flow as eReceita, but the header has no XML declaration and uses a
            // provider-specific namespace with version 2.00.
            if (TabMunPortalFacil.IndexOf(cMunicipio) > 0) //PortalFacil
            {
                cabecalho = string.Format("<cabecalho xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\" versao=\"2.00\">" +
                    "<versaoDados>{0}</versaoDados>" +
                    "</cabecalho>", versao.Trim());

                // The callback and TLS settings below must be in place before RecepcionarLoteRps
                // opens the connection, so their order relative to the call matters.
                WSPortalFacil.NfseWSService ws = new WSPortalFacil.NfseWSService();

                #region Definir dados para WebProxy

                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy prox = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        prox.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = prox;
                }

                #endregion

                ws.Timeout = int.Parse(timeOut);

                if (naoValidaServer)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    // Here the URL is assigned inside the try, immediately before the call, after
                    // timeout and proxy are configured.
                    ws.Url = url;
                    xmlRetorno = ws.RecepcionarLoteRps(cabecalho, msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = string.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException ex)
                {
                    msgResultado = string.Format(M5015, timeOut, ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = string.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }

                if (naoValidaServer)
                {
                    // Removing the handler mirrors the registration made before the call, so
                    // repeated sends do not stack multiple bypass handlers on the static event.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                numeroLote = pegaEnviarLoteRPS(xmlRetorno, out dataRecebimento, out protocolo);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);

                return xmlRetorno;
            }

            // SEMFAZ uses the ABRASF namespace with version 2.00 and no XML declaration, and its
            // proxy class comes from the WSPortoVelho namespace.
            if (TabMunSEMFAZ.IndexOf(cMunicipio) > 0) //SEMFAZ
            {
                cabecalho = string.Format("<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.00\">" +
                    "<versaoDados>{0}</versaoDados>" +
                    "</cabecalho>", versao.Trim());

                WSPortoVelho.NfseWSService ws = new WSPortoVelho.NfseWSService();

                #region Definir dados para WebProxy

                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy prox = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        prox.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = prox;
                }

                #endregion

                ws.Timeout = int.Parse(timeOut);

                if (naoValidaServer)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    ws.Url = url;
                    // By the end of this try/catch, cResultado holds 5000, 5018, 5015, 5016 or the
                    // value set by trataConectividade. The licence and URL codes from earlier are
                    // overwritten.
                    xmlRetorno = ws.RecepcionarLoteRps(cabecalho, msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = string.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException ex)
                {
                    msgResultado = string.Format(M5015, timeOut, ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = string.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }

                if (naoValidaServer)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                numeroLote = pegaEnviarLoteRPS(xmlRetorno, out dataRecebimento, out protocolo);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);

                return xmlRetorno;
            }

            // Fiorilli authenticates with a user name and password packed into nomeCertificado as
            // "CNPJ|user|password" instead of a certificate, which is why this branch runs before
            // the certificate lookup.
            if (TabMunFiorilli.IndexOf(cMunicipio) > 0) //Fiorilli
            {
                string recepcionarLoteRps;
                string nomeCertificadoUsuario = "";
                string senhaCertificadoUsuario = "";
                string soapEnv;
                string soapHead;
                string soapBody;

                // An empty value is rejected with 5406 before Trim, so Trim never sees null.
                if (string.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = string.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }

                nomeCertificado = nomeCertificado.Trim();

                // Only the CNPJ| prefix, case-sensitive and checked after trimming, is accepted
                // here. Any other form, including CPF| or TOKEN|, returns 5410.
                if (nomeCertificado.StartsWith("CNPJ|"))
                {
                    try
                    {
                        string[] parts = nomeCertificado.Split('|');

                        // For example, "CNPJ| u1 | p1" splits into "CNPJ", " u1 " and " p1",
                        // giving user "u1" and password "p1" after trimming. "CNPJ|u1" has only
                        // two parts and yields 5407, and segments after the third are ignored, so
                        // a password containing a pipe is cut at it.
                        if (parts.Length < 3)
                        {
                            msgResultado = string.Format(M5407, nomeCertificado);
                            cResultado = 5407;
                            return "";
                        }

                        nomeCertificadoUsuario = parts[1].Trim();
                        senhaCertificadoUsuario = parts[2].Trim();
                    }
                    catch (Exception ex)
                    {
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

                cabecalho = string.Format("<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                                 "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" " +
                                 "xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\">" +
                                 "<versaoDados>{0}</versaoDados>" +
                                 "</cabecalho>", versao.Trim());

                recepcionarLoteRps = "";
                soapEnv = "";
                soapHead = "";
                soapBody = "";

                // The envelope is a format string with {0} for the header content and {1} for the
                // body. The payload is passed as a format argument, so braces inside msgDados do
                // not affect formatting.
                soapEnv = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                soapEnv = soapEnv + "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ws=\"http://ws.issweb.fiorilli.com.br/\"  xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\">";
                soapEnv = soapEnv + "<soapenv:Header>{0}</soapenv:Header>";
                soapEnv = soapEnv + "<soapenv:Body>{1}</soapenv:Body></soapenv:Envelope>";

                // The body places the data XML, after eliminaDecXML, directly as child markup of
                // ws:recepcionarLoteRps with no escaping or CDATA, followed by the username and
                // password elements. soapHead stays empty, so the Header element is sent empty.
                soapBody = string.Format("<ws:recepcionarLoteRps>{0}<username>{1}</username><password>{2}</password></ws:recepcionarLoteRps>", eliminaDecXML(msgDados), nomeCertificadoUsuario, senhaCertificadoUsuario);

                SoapMsgTx = string.Format(soapEnv, soapHead, soapBody);

                try
                {
                    // chamaWSHTTP2 is not given a certificate and reports its own code and message
                    // through out parameters. If it throws, 5020 replaces them and SoapMsgRx keeps
                    // the empty string set at the start.
                    SoapMsgRx = chamaWSHTTP2(timeOut, SoapMsgTx, url, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    msgResultado = string.Format(M5020, ex.Message);
                    cResultado = 5020;
                }

                // The reply is reduced to its EnviarLoteRpsResposta part with extraiRespostaTXT2,
                // not with the extraiRespostaTXT used by the other hand-built branches.
                recepcionarLoteRps = extraiRespostaTXT2(SoapMsgRx, "EnviarLoteRpsResposta");

                numeroLote = pegaEnviarLoteRPS(recepcionarLoteRps, out dataRecebimento, out protocolo);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(recepcionarLoteRps);

                // The extracted fragment is returned, while the full SOAP reply remains in
                // SoapMsgRx for the caller.
                return recepcionarLoteRps;
            }

            // SAATRI expects credentials as "CPF|user|password" in nomeCertificado and sends them
            // in a WS-Security header rather than in the body.
            if (TabMunSAATRI.IndexOf(cMunicipio) > 0) // SAATRI
            {

                string nomeCertificadoUsuario = "";
                string senhaCertificadoUsuario = "";
                string soapEnv;
                string soapHead;
                string soapBody;

                if (string.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = string.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }

                nomeCertificado = nomeCertificado.Trim();

                // Any prefix other than CPF| ends with 5409. The split rules match the Fiorilli
                // branch, with at least three parts required.
                if (nomeCertificado.StartsWith("CPF|"))
                {
                    try
                    {
                        string[] parts = nomeCertificado.Split('|');

                        if (parts.Length < 3)
                        {
                            msgResultado = string.Format(M5407, nomeCertificado);
                            cResultado = 5407;
                            return "";
                        }

                        nomeCertificadoUsuario = parts[1].Trim();
                        senhaCertificadoUsuario = parts[2].Trim();
                    }
                    catch (Exception ex)
                    {
                        msgResultado = string.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + ex.Message + "]");
                        cResultado = 5406;
                        return "";
                    }
                }
                else
                {
                    msgResultado = string.Format(M5409, nomeCertificado);
                    cResultado = 5409;
                    return "";
                }

                cabecalho = string.Format("<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                                 "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" " +
                                 "xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\">" +
                                 "<versaoDados>{0}</versaoDados>" +
                                 "</cabecalho>", versao.Trim());

                soapEnv = "";
                soapHead = "";
                soapBody = "";

                soapEnv = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                soapEnv += "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
                soapEnv += "<s:Header>{0}</s:Header>";
                soapEnv += "<s:Body>{1}</s:Body></s:Envelope>";

                // The header is a WS-Security UsernameToken marked mustUnderstand="1", so the
                // server has to process it. The password is sent as PasswordText, that is, as
                // given, under a fixed token Id.
                soapHead = "<wsse:Security s:mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\" xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">";
                soapHead += "<wsse:UsernameToken wsu:Id=\"UsernameToken-18\">";
                soapHead = soapHead + "<wsse:Username>" + nomeCertificadoUsuario.Trim() + "</wsse:Username>";
                soapHead = soapHead + "<wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">" + senhaCertificadoUsuario.Trim() + "</wsse:Password>";
                soapHead += "</wsse:UsernameToken></wsse:Security>";

                // Header and data travel as CDATA inside nfseCabecMsg and nfseDadosMsg. Their
                // xmlns="" takes these two elements out of the default namespace declared on the
                // request element, and the CDATA keeps their markup as text inside the envelope.
                soapBody = "<nfse:RecepcionarLoteRpsRequest xmlns=\"http://nfse.abrasf.org.br\">";
                soapBody = soapBody + "<nfseCabecMsg xmlns=\"\"><![CDATA[" + cabecalho + "]]></nfseCabecMsg>";
                soapBody = soapBody + "<nfseDadosMsg xmlns=\"\"><![CDATA[" + msgDados + "]]></nfseDadosMsg>";
                soapBody += "</nfse:RecepcionarLoteRpsRequest>";

                SoapMsgTx = string.Format(soapEnv, soapHead, soapBody);

                try
                {
                    SoapMsgRx = chamaWSHTTP2(timeOut, SoapMsgTx, url, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    msgResultado = string.Format(M5020, ex.Message);
                    cResultado = 5020;
                }

                // Empty xmlns attributes are stripped from the reply before the outputXML element
                // is extracted.
                xmlRetorno = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");

                numeroLote = pegaEnviarLoteRPS(xmlRetorno, out dataRecebimento, out protocolo);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);

                return xmlRetorno;
            }

            // SuperNova needs neither header nor credentials. cabecalho is cleared and the proxy's
            // RecepcionarLoteRps receives only msgDados.
            if (TabMunSuperNova.IndexOf(cMunicipio) > 0) // SUPERNOVA
            {
                cabecalho = "";

                WSSuperNova.IuWebServiceIssDigitalservice wsSuperNova = new WSSuperNova.IuWebServiceIssDigitalservice();

                wsSuperNova.Url = url;

                #region Definir dados para WebProxy

                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy prox = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        prox.Credentials = new NetworkCredential(usuario, senha);
                    }
                    wsSuperNova.Proxy = prox;
                }

                #endregion

                wsSuperNova.Timeout = int.Parse(timeOut);

                if (naoValidaServer)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    // Only the data payload is sent, and success and failure are coded with the
                    // same 5000/5018/5015/5016 scheme as the other proxy branches.
                    xmlRetorno = wsSuperNova.RecepcionarLoteRps(msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = string.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException ex)
                {
                    msgResultado = string.Format(M5015, timeOut, ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = string.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }

                if (naoValidaServer)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                numeroLote = pegaEnviarLoteRPS(xmlRetorno, out dataRecebimento, out protocolo);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);

                return xmlRetorno;

            }

            // Agili authenticates with a token given as "TOKEN|value" in nomeCertificado. Two
            // parts are enough, so "TOKEN|abc" yields the key "abc" and anything after a second
            // pipe is dropped.
            if (TabMunAgili.IndexOf(cMunicipio) > 0) // Agili
            {
                string tokenValue = "";

                if (string.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = string.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }

                nomeCertificado = nomeCertificado.Trim();

                if (nomeCertificado.StartsWith("TOKEN|"))
                {
                    try
                    {
                        string[] parts = nomeCertificado.Split('|');

                        if (parts.Length < 2)
                        {
                            msgResultado = string.Format(M5407, nomeCertificado);
                            cResultado = 5407;
                            return "";
                        }

                        tokenValue = parts[1].Trim();
                    }
                    catch (Exception ex)
                    {
                        msgResultado = string.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + ex.Message + "]");
                        cResultado = 5406;
                        return "";
                    }
                }
                else
                {
                    // Values without the TOKEN| prefix return 5413.
                    msgResultado = string.Format(M5413, nomeCertificado);
                    cResultado = 5413;
                    return "";
                }

                cabecalho = string.Format("<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\">" +
                    "<versaoDados>{0}</versaoDados>" +
                    "</cabecalho>", versao.Trim());

                WSAgili.ServicoNFSe wsAgili = new WSAgili.ServicoNFSe();
                // The key is wrapped in a Token object and assigned to the proxy's TokenValue
                // before the call is made.
                WSAgili.Token agiliToken = new WSAgili.Token();

                agiliToken.Chave = tokenValue;
                wsAgili.TokenValue = agiliToken;

                #region Definir dados para WebProxy

                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy prox = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        prox.Credentials = new NetworkCredential(usuario, senha);
                    }
                    wsAgili.Proxy = prox;
                }

                #endregion

                // Like the other proxy branches, the timeout is parsed from text after the token
                // and proxy are set, so a bad timeout value throws only once the credential checks
                // have passed.
                wsAgili.Timeout = int.Parse(timeOut);

                if (naoValidaServer)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    wsAgili.Url = url;

                    xmlRetorno = wsAgili.RecepcionarLoteRps(cabecalho, msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = string.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException ex)
                {
                    msgResultado = string.Format(M5015, timeOut, ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = string.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }

                if (naoValidaServer)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                numeroLote = pegaEnviarLoteRPS(xmlRetorno, out dataRecebimento, out protocolo);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);

                return xmlRetorno;
            }

            // The certificate lookup happens here, after every credential-based branch has
            // returned, so only the branches below and the final not-found case reach it. The
            // marker "[SEM_CERTIFICADO]" skips the lookup and leaves X509Cert as the instance from
            // the parameterless constructor, which later branches use as is.
            X509Cert = new X509Certificate2();
            if (nomeCertificado != "[SEM_CERTIFICADO]")
            {
                // buscaCertNome can change nomeCertificado and fills X509Cert through ref
                // parameters, and results up to 1 let the send continue. Because the lookup runs
                // before the remaining table tests, an unlisted municipality still goes through
                // it, and a lookup failure is reported instead of 5602.
                cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref X509Cert);
                if (cResultado > 1)
                {
                    return "";
                }
            }

            // Coplan's header has no namespace. Header and data both pass through trataEscape and
            // are placed as element text in nfseCabecMsg and nfseDadosMsg rather than as CDATA.
            if (TabMunCoplan.IndexOf(cMunicipio) > 0)
            {
                cabecalho = "<cabecalho versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                string soapEnv = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\"><soapenv:Header/><soapenv:Body><nfse:RecepcionarLoteRpsRequest><nfseCabecMsg>{0}</nfseCabecMsg><nfseDadosMsg>{1}</nfseDadosMsg></nfse:RecepcionarLoteRpsRequest></soapenv:Body></soapenv:Envelope>";


                SoapMsgTx = string.Format(soapEnv, trataEscape(cabecalho), trataEscape(msgDados));

                try
                {
                    // chamaWSHTTP2 is not given X509Cert, so the certificate looked up above does
                    // not reach this call.
                    SoapMsgRx = chamaWSHTTP2(timeOut, SoapMsgTx, url, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    msgResultado = string.Format(M5020, ex.Message);
                    cResultado = 5020;
                }

                // The reply payload is read from its outputXML element.
                xmlRetorno = extraiRespostaTXT(SoapMsgRx, "outputXML");

                numeroLote = pegaEnviarLoteRPS(xmlRetorno, out dataRecebimento, out protocolo);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);

                return xmlRetorno;
            }

            // This endpoint uses the SOAP 1.2 envelope namespace and its own iss namespace, and
            // the escaped header and data go in iss:cabecalho and iss:xml.
            if (TabMunfintelISS.IndexOf(cMunicipio) > 0)
            {
                cabecalho = "<cabecalho versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                string soapEnv = "<soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:iss=\"https://iss.pontagrossa.pr.gov.br\"><soap:Header/><soap:Body><iss:RecepcionarLoteRps><iss:cabecalho>{0}</iss:cabecalho><iss:xml>{1}</iss:xml></iss:RecepcionarLoteRps></soap:Body></soap:Envelope>";

                SoapMsgTx = string.Format(soapEnv, trataEscape(cabecalho), trataEscape(msgDados));

                try
                {
                    // Within this method, only this branch uses chamaWSSOAP12, and unlike
                    // chamaWSHTTP2 it is given the certificate.
                    SoapMsgRx = chamaWSSOAP12(timeOut, SoapMsgTx, url, soapAction, X509Cert, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    msgResultado = string.Format(M5020, ex.Message);
                    cResultado = 5020;
                }

                // The payload is taken from the RecepcionarLoteRpsResult element.
                xmlRetorno = extraiRespostaTXT(SoapMsgRx, "RecepcionarLoteRpsResult");

                numeroLote = pegaEnviarLoteRPS(xmlRetorno, out dataRecebimento, out protocolo);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);

                return xmlRetorno;
            }

            // LINK3 sends no header at all. The escaped data is the single arg0 argument of
            // impl:recepcionarLoteRps, and the reply payload is read from its return element.
            if (TabMunLINK3.IndexOf(cMunicipio) > 0)
            {

                string soapEnv = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:impl=\"http://impl.nfse.services.l3grp.link3.com.br/\"><soapenv:Header/><soapenv:Body><impl:recepcionarLoteRps><arg0>{0}</arg0></impl:recepcionarLoteRps></soapenv:Body></soapenv:Envelope>";

                SoapMsgTx = string.Format(soapEnv, trataEscape(msgDados));

                try
                {
                    SoapMsgRx = chamaWSHTTP2(timeOut, SoapMsgTx, url, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    msgResultado = string.Format(M5020, ex.Message);
                    cResultado = 5020;
                }

                xmlRetorno = extraiRespostaTXT(SoapMsgRx, "return");

                numeroLote = pegaEnviarLoteRPS(xmlRetorno, out dataRecebimento, out protocolo);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);

                return xmlRetorno;
            }

            // DigiFred's header keeps its XML declaration because it travels inside CDATA rather
            // than as envelope markup.
            if (TabMunDigiFred.IndexOf(cMunicipio) > 0)
            {
                cabecalho = string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                    "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.00\">" +
                    "<versaoDados>{0}</versaoDados>" +
                    "</cabecalho>", versao.Trim());


                // The {0} and {1} placeholders sit inside the CDATA sections, so string.Format
                // inserts header and data there unescaped.
                string soapEnv = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
                soapEnv += "<soapenv:Header/>";
                soapEnv += "<soapenv:Body>";
                soapEnv += "<nfse:RecepcionarLoteRpsRequest>";
                soapEnv += "<nfseCabecMsg><![CDATA[{0}]]></nfseCabecMsg>";
                soapEnv += "<nfseDadosMsg><![CDATA[{1}]]></nfseDadosMsg>";
                soapEnv += "</nfse:RecepcionarLoteRpsRequest>";
                soapEnv += "</soapenv:Body>";
                soapEnv += "</soapenv:Envelope>";

                SoapMsgTx = string.Format(soapEnv, cabecalho, msgDados);

                try
                {
                    SoapMsgRx = chamaWSHTTP2(timeOut, SoapMsgTx, url, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    msgResultado = string.Format(M5020, ex.Message);
                    cResultado = 5020;
                }

                // As in the SAATRI branch the element is outputXML, but here the reply is searched
                // without removing empty xmlns attributes.
                xmlRetorno = extraiRespostaTXT(SoapMsgRx, "outputXML");

                numeroLote = pegaEnviarLoteRPS(xmlRetorno, out dataRecebimento, out protocolo);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);

                return xmlRetorno;
            }

            // ISSe picks the proxy by environment: tipoAmbiente 1 uses WSMaringa, and any other
            // value, including 0 or 2, uses WSMaringaTeste. Both send only msgDados, with the
            // certificate attached.
            if (TabMunISSe.IndexOf(cMunicipio) > 0) // ISSe
            {
                if (tipoAmbiente == 1)
                {
                    #region produção

                    WSMaringa.NfseServicesService wsMaringa = new WSMaringa.NfseServicesService();

                    wsMaringa.Url = url;

                    // The looked-up certificate is offered as a TLS client certificate. With
                    // [SEM_CERTIFICADO] it is the empty instance created earlier.
                    wsMaringa.ClientCertificates.Add(X509Cert);

                    #region Definir dados para WebProxy

                    if (!string.IsNullOrEmpty(proxy))
                    {
                        WebProxy prox = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            prox.Credentials = new NetworkCredential(usuario, senha);
                        }
                        wsMaringa.Proxy = prox;
                    }

                    #endregion

                    wsMaringa.Timeout = int.Parse(timeOut);

                    if (naoValidaServer)
                    {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }

#pragma warning disable SYSLIB0014 // 'ServicePointManager' está obsoleto: 'SecurityProtocolType.Ssl3, SecurityProtocolType.Tls and SecurityProtocolType.Tls11 are no longer supported or used'
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
#pragma warning restore SYSLIB0014 // 'ServicePointManager' está obsoleto: 'SecurityProtocolType.Ssl3, SecurityProtocolType.Tls and SecurityProtocolType.Tls11 are no longer supported or used'
                    // Besides TLS 1.2, this branch turns on the process-wide Expect100Continue
                    // flag, which stays on for later requests. With it, a POST first sends its
                    // headers and waits for a 100-Continue reply before sending the body.
                    System.Net.ServicePointManager.Expect100Continue = true;

                    try
                    {
                        // The generated method here is EnviarLoteRps and takes the data only, and
                        // results are coded as in the other proxy branches.
                        xmlRetorno = wsMaringa.EnviarLoteRps(msgDados);
                        if (string.IsNullOrEmpty(xmlRetorno))
                        {
                            xmlRetorno = "";
                            msgResultado = string.Format(M5018, xmlRetorno);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (TimeoutException ex)
                    {
                        msgResultado = string.Format(M5015, timeOut, ex.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException ex)
                    {
                        msgResultado = string.Format(M5016, ex.Message);
                        cResultado = 5016;
                    }
                    catch (Exception ex)
                    {
                        msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                    }

                    if (naoValidaServer)
                    {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }

                    numeroLote = pegaEnviarLoteRPS(xmlRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);

                    return xmlRetorno;

                    #endregion
                }
                else
                {
                    # region homologação

                    // The test-environment block repeats the production steps one for one, so a
                    // change in one block needs the same change in the other to keep both
                    // environments alike.
                    WSMaringaTeste.NfseServicesService wsMaringa = new WSMaringaTeste.NfseServicesService();

                    wsMaringa.Url = url;

                    wsMaringa.ClientCertificates.Add(X509Cert);

                    #region Definir dados para WebProxy

                    if (!string.IsNullOrEmpty(proxy))
                    {
                        WebProxy prox = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            prox.Credentials = new NetworkCredential(usuario, senha);
                        }
                        wsMaringa.Proxy = prox;
                    }

                    #endregion

                    wsMaringa.Timeout = int.Parse(timeOut);

                    if (naoValidaServer)
                    {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }

#pragma warning disable SYSLIB0014 // 'ServicePointManager' está obsoleto: 'SecurityProtocolType.Ssl3, SecurityProtocolType.Tls and SecurityProtocolType.Tls11 are no longer supported or used'
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
#pragma warning restore SYSLIB0014 // 'ServicePointManager' está obsoleto: 'SecurityProtocolType.Ssl3, SecurityProtocolType.Tls and SecurityProtocolType.Tls11 are no longer supported or used'
                    System.Net.ServicePointManager.Expect100Continue = true;

                    try
                    {
                        xmlRetorno = wsMaringa.EnviarLoteRps(msgDados);
                        if (string.IsNullOrEmpty(xmlRetorno))
                        {
                            xmlRetorno = "";
                            msgResultado = string.Format(M5018, xmlRetorno);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (TimeoutException ex)
                    {
                        msgResultado = string.Format(M5015, timeOut, ex.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException ex)
                    {
                        msgResultado = string.Format(M5016, ex.Message);
                        cResultado = 5016;
                    }
                    catch (Exception ex)
                    {
                        msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                    }

                    if (naoValidaServer)
                    {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }

                    numeroLote = pegaEnviarLoteRPS(xmlRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);

                    return xmlRetorno;
                    #endregion

                }

            }

            // The João Pessoa header carries an XML declaration and version 2.02. It is passed
            // separately from msgDados to a proxy that also holds the client certificate.
            if (TabMunJP.IndexOf(cMunicipio) > 0) // João Pessoa
            {
                cabecalho = string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                    "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\">" +
                    "<versaoDados>{0}</versaoDados>" +
                    "</cabecalho>", versao.Trim());

                WSJPessoa.NfseWSService ws = new WSJPessoa.NfseWSService();

                ws.Url = url;

                ws.ClientCertificates.Add(X509Cert);

                #region Definir dados para WebProxy

                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy prox = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        prox.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = prox;
                }

                #endregion

                ws.Timeout = int.Parse(timeOut);

                if (naoValidaServer)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    xmlRetorno = ws.RecepcionarLoteRps(cabecalho, msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = string.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException ex)
                {
                    msgResultado = string.Format(M5015, timeOut, ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = string.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }

                if (naoValidaServer)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                numeroLote = pegaEnviarLoteRPS(xmlRetorno, out dataRecebimento, out protocolo);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);

                return xmlRetorno;
            }

            // WebISS v2 builds the envelope by concatenation instead of string.Format, and the
            // header (version 2.02, ABRASF namespace) and the data travel as CDATA.
            if (TabMunWebISS_v2.IndexOf(cMunicipio) > 0) // WebISS v2
            {
                cabecalho = "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                string soapEnv = "";
                soapEnv += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
                soapEnv += "<soapenv:Header/>";
                soapEnv += "<soapenv:Body>";
                soapEnv += "<nfse:RecepcionarLoteRpsRequest>";
                soapEnv += "<nfseCabecMsg><![CDATA[" + cabecalho + "]]></nfseCabecMsg>";
                soapEnv += "<nfseDadosMsg><![CDATA[" + msgDados + "]]></nfseDadosMsg>";
                soapEnv += "</nfse:RecepcionarLoteRpsRequest>";
                soapEnv += "</soapenv:Body>";
                soapEnv += "</soapenv:Envelope>";

                SoapMsgTx = soapEnv;

                try
                {
                    // chamaWSHTTPS2 is given X509Cert along with the proxy settings, unlike
                    // chamaWSHTTP2.
                    SoapMsgRx = chamaWSHTTPS2(timeOut, SoapMsgTx, url, soapAction, X509Cert, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    msgResultado = string.Format(M5020, ex.Message);
                    cResultado = 5020;
                }

                // As in SAATRI, empty xmlns attributes are removed from the reply before outputXML
                // is extracted.
                xmlRetorno = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");

                numeroLote = pegaEnviarLoteRPS(xmlRetorno, out dataRecebimento, out protocolo);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);

                return xmlRetorno;

            }

            // The AVMB header uses the trimmed versao for both the version attribute and
            // versaoDados. For example, versao " 2.04 " produces versao="2.04" and
            // <versaoDados>2.04</versaoDados>.
            if (TabMunAVMB.IndexOf(cMunicipio) > 0)
            {
                cabecalho = "<cabecalho versao=\"" + versao.Trim() + "\" " +
                    "xmlns:dsig=\"http://www.w3.org/2000/09/xmldsig#\" " +
                    "xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                string soapEnv = "";
                soapEnv += "<soapenv:Envelope " +
                    "xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" " +
                    "xmlns=\"http://nfse.abrasf.org.br\">";
                soapEnv += "<soapenv:Header/>";
                soapEnv += "<soapenv:Body>";
                soapEnv += "<RecepcionarLoteRps>";
                soapEnv += "<parameters>";
                soapEnv += "<nfseCabecMsg>" + cabecalho + "</nfseCabecMsg>";
                // Header and data are inserted as plain markup inside a parameters element, and
                // the data's XML declaration is removed first because a declaration cannot appear
                // inside another document. Only the two exact spellings shown are removed, so a
                // declaration with single quotes or a standalone attribute stays.
                soapEnv += "<nfseDadosMsg>" + msgDados.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "").Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "") + "</nfseDadosMsg>";
                soapEnv += "</parameters>";
                soapEnv += "</RecepcionarLoteRps>";
                soapEnv += "</soapenv:Body>";
                soapEnv += "</soapenv:Envelope>";

                SoapMsgTx = soapEnv;

                try
                {
                    // Within this method, only this branch uses chamaWSHTTPS3, which receives the
                    // certificate.
                    SoapMsgRx = chamaWSHTTPS3(timeOut, SoapMsgTx, url, soapAction, X509Cert, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    msgResultado = string.Format(M5020, ex.Message);
                    cResultado = 5020;
                }

                xmlRetorno = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");

                numeroLote = pegaEnviarLoteRPS(xmlRetorno, out dataRecebimento, out protocolo);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);

                return xmlRetorno;

            }

            // The Tiplan v2 header uses the trimmed versao for both attribute and versaoDados. It
            // is passed with msgDados to a proxy that holds the client certificate.
            if (TabMunTiplan_v2.IndexOf(cMunicipio) > 0) // Tiplan v2
            {
                cabecalho = string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                    "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"{0}\"><versaoDados>{1}</versaoDados></cabecalho>", versao.Trim(), versao.Trim());

                WSTiplanv2.NfseWSService wSTiplanv2 = new WSTiplanv2.NfseWSService();

                wSTiplanv2.Url = url;

                wSTiplanv2.ClientCertificates.Add(X509Cert);

                #region Definir dados para WebProxy

                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy prox = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        prox.Credentials = new NetworkCredential(usuario, senha);
                    }
                    wSTiplanv2.Proxy = prox;
                }

                #endregion

                wSTiplanv2.Timeout = int.Parse(timeOut);

                if (naoValidaServer)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    xmlRetorno = wSTiplanv2.RecepcionarLoteRps(cabecalho, msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = string.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException ex)
                {
                    msgResultado = string.Format(M5015, timeOut, ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = string.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }

                if (naoValidaServer)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                numeroLote = pegaEnviarLoteRPS(xmlRetorno, out dataRecebimento, out protocolo);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);

                return xmlRetorno;
            }

            // The Pronin 2.03 municipalities are listed inline as one string of bracketed
            // code-name/UF entries searched with string.IndexOf. Because the list starts with '[',
            // a value such as "3202405" or "3202405-Guarapari/ES" is found at a position above
            // zero, and a shorter fragment of an entry matches too.
            if ("[3202405-Guarapari/ES][3118601-Contagem/MG][3113404-Caratinga/MG][3511102-Catanduva/SP][3525201-Jarinu/SP][3504008-Assis/SP][3305505-Saquarema/RJ][4313375-Nova Santa Rita/RS][4201307-Araquari/SC][4310207-Ijui/RS][4205902-Gaspar/SC][4118501-Pato Branco/PR][4309407-Guapore/RS][3541505-Presidente Venceslau/SP][3530300-Mirassol/SP]".IndexOf(cMunicipio) > 0) // Pronin v2.03
            {
                cabecalho = string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                    "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"{0}\"><versaoDados>{1}</versaoDados></cabecalho>", versao.Trim(), versao.Trim());

                // The header is sent as a typed Cabecalho object with versao in both fields,
                // assigned to the proxy's cabecalho member. RecepcionarLoteRps then receives only
                // msgDados.
                WSPronin203.Cabecalho cabecalhoPronin = new WSPronin203.Cabecalho();
                cabecalhoPronin.versao = versao.Trim();
                cabecalhoPronin.versaoDados = versao.Trim();

                WSPronin203.BasicHttpBinding_INFSEGeracao wsPronin = new WSPronin203.BasicHttpBinding_INFSEGeracao();

                wsPronin.cabecalho = cabecalhoPronin;

                wsPronin.Url = url;

                // As in the other certificate-based proxies, the client certificate is attached
                // before timeout and TLS settings and before the call.
                wsPronin.ClientCertificates.Add(X509Cert);

                #region Definir dados para WebProxy

                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy prox = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        prox.Credentials = new NetworkCredential(usuario, senha);
                    }
                    wsPronin.Proxy = prox;
                }

                #endregion

                wsPronin.Timeout = int.Parse(timeOut);

                if (naoValidaServer)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    xmlRetorno = wsPronin.RecepcionarLoteRps(msgDados);
                    if (string.IsNullOrEmpty(xmlRetorno))
                    {
                        xmlRetorno = "";
                        msgResultado = string.Format(M5018, xmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException ex)
                {
                    msgResultado = string.Format(M5015, timeOut, ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = string.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }

                if (naoValidaServer)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                numeroLote = pegaEnviarLoteRPS(xmlRetorno, out dataRecebimento, out protocolo);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetorno);

                return xmlRetorno;
            }

            // Reached only when no provider test matched and, unless [SEM_CERTIFICADO] was given,
            // the certificate lookup returned 1 or less. The municipality code is inserted into
            // the 5602 message.
            msgResultado = string.Format(M5602, cMunicipio);
            cResultado = 5602;
            return "";
        }
        #endregion
    }
}
