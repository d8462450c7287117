/*
 * Queries a municipality's NFS-e web service for the notes a provider (prestador) issued within a
 * number range, one page at a time, and returns the raw reply XML. The method first validates the
 * municipality code and CNPJ, checks the licence with ValidaLicenca and gets endpoint settings
 * from SelURL_v2. It then tests cMunicipio against a fixed sequence of municipality tables, and
 * the first table that matches handles the whole request. Each handling branch builds the same
 * ConsultarNfseFaixaEnvio payload with service-specific namespaces and headers, then sends it
 * either through a proxy class or as a hand-assembled SOAP envelope via the chamaWS helpers. Every
 * reply, empty or not, then goes through pegaListaMensagemRetorno_v2, ExtrairNFSe and
 * pegaProximaPagina. Proxy-class branches change process-wide ServicePointManager settings, and
 * the branches that need no client certificate are placed before the call to buscaCertNome.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Threading;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.EnterpriseServices;
using System.Xml.XPath;
using System.Security.Cryptography.Xml;

namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        /// <summary>
        /// Returns the reply XML, or "" when validation, licensing, endpoint lookup, certificate
        /// lookup or credential parsing stops early, or when no table matches. cResultado and
        /// msgResultado carry the outcome code and text; msgDados returns the payload that was
        /// built. listaMensagemRetorno, listaNFSe and proximaPagina come from the reply. SoapMsgTx
        /// and SoapMsgRx are filled only by branches that assemble the SOAP envelope themselves;
        /// proxy-class branches leave both as "".
        /// </summary>
        public string ConsultaNFSeFaixa_v2(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, out string msgDados, out int cResultado, out string msgResultado, string CNPJPrestador, string IMPrestador, string NumeroNfseInicial, string NumeroNfseFinal, string pagina, out string listaNFSe, out string proximaPagina, out string listaMensagemRetorno, out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca)
        {
            // Header XML sent beside the data payload; its namespace, version attribute and XML
            // declaration differ per service, so each branch that sends one rebuilds it from
            // scratch.
            string cabecalho = "";
            string urlWS;
            string metodo;
            string versaoSOAP;
            // Arrives as text from SelURL_v2; proxy branches parse it with Int32.Parse, while the
            // chamaWS helpers receive the string unchanged.
            string timeOut;
            // When false, proxy branches attach ignoreCertCallback to the server-certificate
            // validation hook around their call and detach it afterwards.
            bool exigeCertificado;
            // Trimmed copy of the CNPJ, used only for the licence check.
            string CNPJLicenca;
            // Starts as "" so that, when the service call throws, the extraction helpers and the
            // final return see an empty string rather than a missing value.
            string xRespostaWS = "";

            // C# requires every out parameter to be assigned on every return path, including the
            // early returns below. Clearing the string outputs here covers them all. cResultado is
            // instead assigned right before each return.
            msgResultado = "";
            cabecalho = "";
            msgDados = "";
            listaNFSe = "";
            listaMensagemRetorno = "";
            SoapMsgRx = "";
            SoapMsgTx = "";
            proximaPagina = "";

            //==========================================================================
            // Valida o código do municipio 
            //==========================================================================
            if (String.IsNullOrEmpty(cMunicipio))
            {
                // In this method each explicit cResultado matches the suffix of the message
                // constant used (M5601 with 5601, and so on), so callers can branch on the number
                // and show the text.
                msgResultado = string.Format(M5601);
                cResultado = 5601;
                return "";
            }

            //==========================================================================
            // Verifica se foi informado o CNPJ do prestador
            //==========================================================================
            if (String.IsNullOrEmpty(CNPJPrestador))
            {
                // The CNPJ is needed before anything else because the licence check and every
                // payload below use it.
                msgResultado = string.Format(M5605);
                cResultado = 5605;
                return "";
            }

            //===========================================
            // Valida o CNPJ do Prestador
            //===========================================
            CNPJLicenca = CNPJPrestador.Trim();

            // ValidarCNPJ receives the parameter as given, while CNPJLicenca and each payload use
            // the trimmed form.
            if (!ValidarCNPJ(CNPJPrestador))
            {
                // The rejected CNPJ is placed into the message so the caller can see which value
                // failed.
                msgResultado = string.Format(M5606, CNPJPrestador);
                cResultado = 5606;
                return "";
            }

            //===========================================
            // Verifica a licença de uso da DLL
            //===========================================
            cResultado = ValidaLicenca(tipoAmbiente, CNPJLicenca, licenca, out msgResultado, "ConsultaNfseFaixa", true);
            // ValidaLicenca has already filled msgResultado through its out parameter, so any
            // positive result only needs to stop the method here.
            if (cResultado > 0)
            {
                return "";
            }

            //======================================================
            // Pegas as propriedade do webservice
            //======================================================
            cResultado = SelURL_v2(cMunicipio, tipoAmbiente, "ConsultaNfseFaixa", out urlWS, out versaoSOAP, out msgResultado, out timeOut, out metodo, out exigeCertificado);
            // SelURL_v2 resolves the URL, SOAP version, timeout, operation name and certificate
            // requirement for this municipality, environment and operation; a positive result ends
            // the method with its message.
            if (cResultado > 0)
            {
                return "";
            }

            // Declared here but assigned only just before buscaCertNome; none of the branches
            // above that assignment use it.
            X509Certificate2 winCertificado;

            //============================================
            // TABELA INFISA
            //============================================
            if (TabMuneReceita.IndexOf(cMunicipio) > 0)
            {

                // Tables are tested with IndexOf, a substring search, and the branch runs when
                // cMunicipio occurs past the table string's first character. The first matching
                // table wins, so a code listed in two tables goes to the earlier branch. This
                // header carries an XML declaration and a fixed versao attribute of 2.02, while
                // versaoDados comes from the caller.
                cabecalho = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                            string.Format("<cabecalho versao=\"2.02\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());

                // Every payload in this method keeps this element order: Prestador (CpfCnpj/Cnpj,
                // optional InscricaoMunicipal), Faixa (NumeroNfseInicial, optional
                // NumeroNfseFinal), then Pagina. Only namespaces, declarations and a few extra
                // elements change from branch to branch.
                msgDados = "<ConsultarNfseFaixaEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                // A null or empty IMPrestador drops the element entirely, giving
                // <Prestador><CpfCnpj><Cnpj>…</Cnpj></CpfCnpj></Prestador>.
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Faixa>";
                // Trim is called on NumeroNfseInicial and pagina with no null check, so both must
                // be non-null; a null throws NullReferenceException before any request is sent.
                msgDados += "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                // With NumeroNfseInicial " 10 " and an empty NumeroNfseFinal, the range becomes
                // <Faixa><NumeroNfseInicial>10</NumeroNfseInicial></Faixa>, with no final element.
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados += "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados += "</Faixa>";
                // The caller picks the page here, for example pagina "2" gives <Pagina>2</Pagina>.
                // proximaPagina, read from the reply, is returned alongside the result.
                msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados += "</ConsultarNfseFaixaEnvio>";

                // This proxy class takes the header and the payload as two separate string
                // arguments.
                NFSe_Util.WSeReceita.NfseWebService wsProxy = new WSeReceita.NfseWebService();

                // An empty proxy string leaves the proxy object's default proxy setting untouched.
                if (!string.IsNullOrEmpty(proxy))
                {
                    // The second argument of WebProxy is BypassProxyOnLocal, so requests to local
                    // addresses skip the proxy.
                    WebProxy wp = new WebProxy(proxy, true);
                    //
                    // Verifica se tem a identificação do usuario do Proxy
                    //
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        // Proxy credentials are set only when usuario is given; senha is passed as
                        // it is, even if empty.
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    wsProxy.Proxy = wp;
                }

                // The parsed value is assigned to the proxy object's Timeout property.
                wsProxy.Timeout = Int32.Parse(timeOut);

                if (exigeCertificado == false)
                {
                    // ServerCertificateValidationCallback is static on ServicePointManager, so
                    // while attached the handler applies to every HTTPS request the process makes.
                    // That is why it is added just before the call and removed right after.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                // SecurityProtocol is also process-wide, and it stays set after the method
                // returns, affecting later connections. The other proxy-class branches assign it
                // again before their calls.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;

                // This outer try classifies failures from the URL assignment, the call and the
                // reply check into the codes below.
                try
                {
                    wsProxy.Url = urlWS;

                    //==========================================================================
                    // CHAMA O MÉTODO QUE INVOCA O WEBSERVICE
                    //==========================================================================
                    try
                    {
                        // Only this branch detaches the callback in a finally. The removal
                        // therefore happens even when ConsultarNfseFaixa throws, before the outer
                        // catches turn the exception into a code.
                        xRespostaWS = wsProxy.ConsultarNfseFaixa(cabecalho, msgDados);
                    }
                    finally
                    {
                        if (exigeCertificado == false)
                        {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    //==========================================================================
                    // TRATA RETORNO
                    //==========================================================================
                    if (String.IsNullOrEmpty(xRespostaWS))
                    {
                        // A null or empty reply is normalised to "" so the helpers below never
                        // receive null. M5018 is then formatted with that empty text.
                        xRespostaWS = "";
                        cResultado = 5018;
                        msgResultado = string.Format(M5018, xRespostaWS);
                    }
                    else
                    {
                        // Any non-empty reply is reported as 5000; its content is judged only by
                        // the extraction helpers that follow.
                        cResultado = 5000;
                        msgResultado = string.Format(M5000);
                    }
                }
                catch (TimeoutException et)
                {
                    // The configured timeout text and the exception message both go into M5015.
                    cResultado = 5015;
                    msgResultado = string.Format(M5015, timeOut.ToString(), et.Message);
                }
                catch (System.Security.Cryptography.CryptographicException ec)
                {
                    // CryptographicException must be caught before the general Exception handler.
                    // C# rejects a specific catch placed after a catch that already covers it.
                    cResultado = 5016;
                    msgResultado = string.Format(M5016, ec.Message);
                }
                catch (Exception ex)
                {
                    // trataConectividade maps any other failure text to a message and sets
                    // cResultado through its out parameter.
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }

                //====================================================
                // Coloca o retorno em formato de XML
                //====================================================
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xRespostaWS);

                // The three extraction helpers run even after a failure, when xRespostaWS is still
                // "". The method then returns that same text.
                listaNFSe = ExtrairNFSe(xRespostaWS);

                proximaPagina = pegaProximaPagina(xRespostaWS);

                // The caller receives the reply as the service sent it; the outs above hold the
                // parts derived from it.
                return xRespostaWS;

            }

            //============================================
            // TABELA PORTAL FACIL
            //============================================
            if (TabMunPortalFacil.IndexOf(cMunicipio) > 0)
            {

                // This header has no XML declaration, uses a municipal schema namespace instead of
                // the common one, and fixes versao at 2.00.
                cabecalho = string.Format("<cabecalho xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\" versao=\"2.00\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());

                // The payload root uses the same municipal namespace as the header above.
                msgDados = "<ConsultarNfseFaixaEnvio xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Faixa>";
                msgDados += "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados += "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados += "</Faixa>";
                msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados += "</ConsultarNfseFaixaEnvio>";

                // This proxy's operation is ConsultarNfsePorFaixa, a different method name from
                // the previous branch's ConsultarNfseFaixa. It also takes header and payload as
                // two arguments.
                NFSe_Util.WSPortalFacil.NfseWSService wsProxy = new WSPortalFacil.NfseWSService();

                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    //
                    // Verifica se tem a identificação do usuario do Proxy
                    //
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    wsProxy.Proxy = wp;
                }

                // Parsed again here because each proxy object keeps its own Timeout.
                wsProxy.Timeout = Int32.Parse(timeOut);

                if (exigeCertificado == false)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;

                // The call and the reply check share this try, so an exception skips the 5000/5018
                // assignment and leaves xRespostaWS at "".
                try
                {
                    wsProxy.Url = urlWS;

                    //==========================================================================
                    // CHAMA O MÉTODO QUE INVOCA O WEBSERVICE
                    //==========================================================================
                    xRespostaWS = wsProxy.ConsultarNfsePorFaixa(cabecalho, msgDados);
                    //==========================================================================
                    // TRATA RETORNO
                    //==========================================================================
                    if (String.IsNullOrEmpty(xRespostaWS))
                    {
                        // An empty reply is reported as 5018, in the same way as the first branch.
                        xRespostaWS = "";
                        cResultado = 5018;
                        msgResultado = string.Format(M5018, xRespostaWS);
                    }
                    else
                    {
                        cResultado = 5000;
                        msgResultado = string.Format(M5000);
                    }
                }
                catch (TimeoutException et)
                {
                    cResultado = 5015;
                    msgResultado = string.Format(M5015, timeOut.ToString(), et.Message);
                }
                catch (System.Security.Cryptography.CryptographicException ec)
                {
                    cResultado = 5016;
                    msgResultado = string.Format(M5016, ec.Message);
                }
                catch (Exception ex)
                {
                    // This is the last catch and it takes any Exception, so every failure of the
                    // call ends here or in one of the two catches above.
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }

                // Unlike the first branch, the callback is detached after the try/catch rather
                // than in a finally. Because the catches absorb the call's exceptions, this line
                // is still reached after a failed call.
                if (exigeCertificado == false)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                //====================================================
                // Coloca o retorno em formato de XML
                //====================================================
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xRespostaWS);
                // ExtrairNFSe and pegaProximaPagina read the same reply text that the caller
                // receives as the return value.
                listaNFSe = ExtrairNFSe(xRespostaWS);
                proximaPagina = pegaProximaPagina(xRespostaWS);

                return xRespostaWS;

            }

            //============================================
            // TABELA SEMFAZ
            //============================================
            if (TabMunSEMFAZ.IndexOf(cMunicipio) > 0)
            {

                // The header uses the common abrasf namespace with versao fixed at 2.00 and no XML
                // declaration.
                cabecalho = string.Format("<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.00\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());

                msgDados = "<ConsultarNfseFaixaEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<Prestador>";
                msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "</Prestador>";
                msgDados = msgDados + "<Faixa>";
                msgDados = msgDados + "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados = msgDados + "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados = msgDados + "</Faixa>";
                msgDados = msgDados + "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados = msgDados + "</ConsultarNfseFaixaEnvio>";

                // The proxy class is named WSPortoVelho.NfseWSService, and like the previous
                // branch it calls ConsultarNfsePorFaixa with header and payload.
                NFSe_Util.WSPortoVelho.NfseWSService wsProxy = new WSPortoVelho.NfseWSService();

                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    //
                    // Verifica se tem a identificação do usuario do Proxy
                    //
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    wsProxy.Proxy = wp;
                }

                wsProxy.Timeout = Int32.Parse(timeOut);

                if (exigeCertificado == false)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                // This is the same process-wide protocol assignment as in the earlier proxy
                // branches.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;

                try
                {
                    // The URL is set inside the try, so a failure while assigning it is classified
                    // by the catches below.
                    wsProxy.Url = urlWS;

                    //==========================================================================
                    // CHAMA O MÉTODO QUE INVOCA O WEBSERVICE
                    //==========================================================================
                    xRespostaWS = wsProxy.ConsultarNfsePorFaixa(cabecalho, msgDados);
                    //==========================================================================
                    // TRATA RETORNO
                    //==========================================================================
                    if (String.IsNullOrEmpty(xRespostaWS))
                    {
                        xRespostaWS = "";
                        cResultado = 5018;
                        msgResultado = string.Format(M5018, xRespostaWS);
                    }
                    else
                    {
                        cResultado = 5000;
                        msgResultado = string.Format(M5000);
                    }
                }
                catch (TimeoutException et)
                {
                    cResultado = 5015;
                    msgResultado = string.Format(M5015, timeOut.ToString(), et.Message);
                }
                catch (System.Security.Cryptography.CryptographicException ec)
                {
                    cResultado = 5016;
                    msgResultado = string.Format(M5016, ec.Message);
                }
                catch (Exception ex)
                {
                    // Failures other than timeout and cryptographic errors get their code from
                    // trataConectividade, not from a constant in this method.
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }

                if (exigeCertificado == false)
                {
                    // The handler is removed only when it was added above, keeping the += and -=
                    // on the static delegate balanced.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                //====================================================
                // Coloca o retorno em formato de XML
                //====================================================
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xRespostaWS);
                listaNFSe = ExtrairNFSe(xRespostaWS);
                proximaPagina = pegaProximaPagina(xRespostaWS);

                // This is the last branch resolved before the hand-built SOAP branches, which use
                // the three locals declared next.
                return xRespostaWS;

            }

            // Text template for the SOAP envelope, with slots for header and body, used by
            // branches that post XML through the chamaWS helpers instead of a proxy class.
            string cabMsg;
            // Holds the inner SOAP part each branch builds. In the TabMunSAATRI branch it is the
            // security header, not the body.
            string dadosMsg;
            // Holds the request element or the complete envelope, depending on the branch.
            string SoapMsg;

            // Fiorilli e-Grov
            if (TabMunFiorilli.IndexOf(cMunicipio) > 0)
            {
                // In this branch nomeCertificado does not name a certificate; it carries login
                // credentials in the form "CNPJ|login|password".
                string login = "";
                string password = "";

                // A missing value stops with 5406 and an empty detail, because without it there
                // are no credentials to send.
                if (String.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = string.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }

                // Trimming first means surrounding spaces do not defeat the prefix test below.
                nomeCertificado = nomeCertificado.Trim();
                // Only the "CNPJ|" prefix is accepted here; any other text ends with 5410 in the
                // else branch.
                if (nomeCertificado.StartsWith("CNPJ|"))
                {
                    try
                    {
                        string[] wCertificado;
                        wCertificado = nomeCertificado.Split('|');
                        // Split on '|' must give at least three parts. For example "CNPJ|abc|xyz"
                        // gives ["CNPJ","abc","xyz"], so login "abc" and password "xyz".
                        // "CNPJ|abc" gives only two parts and ends with 5407. Parts after the
                        // third are ignored.
                        if (wCertificado.Length < 3)
                        {
                            msgResultado = string.Format(M5407, nomeCertificado);
                            cResultado = 5407;
                            return "";
                        }
                        login = wCertificado[1].Trim();
                        password = wCertificado[2].Trim();
                    }
                    catch (Exception ex)
                    {
                        // The detail text repeats the whole nomeCertificado value and the
                        // exception message inside bracketed labels.
                        msgResultado = string.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + ex.Message + "]");
                        cResultado = 5406;
                        return "";
                    }
                }
                else
                {
                    // A value without the expected prefix is reported with code 5410, which is
                    // specific to this branch's credential format.
                    msgResultado = string.Format(M5410, nomeCertificado);
                    cResultado = 5410;
                    return "";
                }

                // The header uses versao attribute 2.01; this branch builds it, but the envelope
                // below is formed from msgDados only.
                cabecalho = "<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>{0}</versaoDados></cabecalho>";
                cabecalho = string.Format(cabecalho, versao.Trim());

                cabMsg = "";
                dadosMsg = "";
                SoapMsg = "";

                //==========================================================================
                // Montar dados da mensagem
                //==========================================================================
                msgDados = "<ConsultarNfseFaixaEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<Prestador>";
                msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "</Prestador>";
                msgDados = msgDados + "<Faixa>";
                msgDados = msgDados + "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados = msgDados + "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados = msgDados + "</Faixa>";
                msgDados = msgDados + "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados = msgDados + "</ConsultarNfseFaixaEnvio>";

                // The envelope declares the SOAP 1.1 envelope namespace; slot {0} is the Header
                // content and slot {1} the Body content.
                cabMsg = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                cabMsg = cabMsg + "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ws=\"http://ws.issweb.fiorilli.com.br/\"  xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\">";
                cabMsg = cabMsg + "<soapenv:Header>{0}</soapenv:Header>";
                cabMsg = cabMsg + "<soapenv:Body>{1}</soapenv:Body></soapenv:Envelope>";

                dadosMsg = "";
                // eliminaDecXML processes the payload before it is embedded. The username and
                // password follow it as sibling elements inside the operation element.
                dadosMsg = string.Format("<ws:consultarNfsePorFaixa>{0}<username>{1}</username><password>{2}</password></ws:consultarNfsePorFaixa>", eliminaDecXML(msgDados), login, password);
                // Passing "" for slot {0} leaves an empty soapenv:Header.
                SoapMsgTx = string.Format(cabMsg, "", dadosMsg);

                // This try covers only the HTTP call; the extraction below runs whatever the
                // outcome.
                try
                {
                    // Chama o WebService
                    SoapMsgRx = chamaWSHTTP2(timeOut, SoapMsgTx, urlWS, versaoSOAP, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    // If chamaWSHTTP2 throws, SoapMsgRx keeps the "" it got at the top, so the
                    // extraction below works on an empty string.
                    msgResultado = string.Format(M5020, ex.Message);
                    cResultado = 5020;
                }

                // extraiRespostaTXT2 takes the response text and the element name
                // ConsultarNfseFaixaResposta; the other hand-built branches use extraiRespostaTXT
                // instead.
                xRespostaWS = extraiRespostaTXT2(SoapMsgRx, "ConsultarNfseFaixaResposta");

                // cResultado here comes from chamaWSHTTP2's out parameters or from the 5020 catch,
                // not from the 5000/5018 check that the proxy branches use.
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xRespostaWS);
                listaNFSe = ExtrairNFSe(xRespostaWS);
                proximaPagina = pegaProximaPagina(xRespostaWS);

                return xRespostaWS;

            }

            // Prefeitura de Liberdade
            if (TabMunSAATRI.IndexOf(cMunicipio) > 0)
            {
                // Credentials come from nomeCertificado in the form "CPF|cpf|password".
                string cpf = "";
                // Named senha1 because senha is already the proxy-password parameter, and C#
                // forbids a local with a parameter's name in the same method.
                string senha1 = "";

                if (String.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = string.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }

                nomeCertificado = nomeCertificado.Trim();
                // A prefix other than "CPF|" ends with 5409, a code distinct from the other
                // credential branches.
                if (nomeCertificado.StartsWith("CPF|"))
                {
                    try
                    {
                        string[] wCertificado;
                        wCertificado = nomeCertificado.Split('|');
                        // For example "CPF|a|b" splits into three parts, giving cpf "a" and senha1
                        // "b"; fewer than three parts ends with 5407.
                        if (wCertificado.Length < 3)
                        {
                            msgResultado = string.Format(M5407, nomeCertificado);
                            cResultado = 5407;
                            return "";
                        }
                        cpf = wCertificado[1].Trim();
                        senha1 = wCertificado[2].Trim();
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

                // The header uses versao attribute 2.01 and is placed inside CDATA in the request
                // element further down.
                cabecalho = "<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>{0}</versaoDados></cabecalho>";
                cabecalho = string.Format(cabecalho, versao.Trim());

                // Unlike most branches, this payload root also declares the xsi and xsd
                // namespaces.
                msgDados = "<ConsultarNfseFaixaEnvio  xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<Prestador>";
                msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "</Prestador>";
                msgDados = msgDados + "<Faixa>";
                msgDados = msgDados + "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados = msgDados + "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados = msgDados + "</Faixa>";
                msgDados = msgDados + "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados = msgDados + "</ConsultarNfseFaixaEnvio>";

                cabMsg = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                // Slot {0} receives the WS-Security header and slot {1} the request element; the
                // nfse prefix is declared on the envelope itself.
                cabMsg = cabMsg + "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
                cabMsg = cabMsg + "<s:Header>{0}</s:Header>";
                cabMsg = cabMsg + "<s:Body>{1}</s:Body></s:Envelope>";

                // mustUnderstand="1" tells the receiver it must process this security header or
                // reject the message.
                dadosMsg = "<wsse:Security s:mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\" xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">";
                dadosMsg = dadosMsg + "<wsse:UsernameToken wsu:Id=\"UsernameToken-18\">";
                dadosMsg = dadosMsg + "<wsse:Username>" + cpf.Trim() + "</wsse:Username>";
                // The PasswordText type, defined by the WS-Security UsernameToken profile, means
                // the password is sent as written, not as a digest.
                dadosMsg = dadosMsg + "<wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">" + senha1.Trim() + "</wsse:Password>";
                dadosMsg = dadosMsg + "</wsse:UsernameToken></wsse:Security>";

                // The request element sets a default namespace, so its children would inherit it
                // without the xmlns="" below.
                SoapMsg = "<nfse:ConsultarNfsePorFaixaRequest xmlns=\"http://nfse.abrasf.org.br\">";
                // xmlns="" resets the default namespace, so nfseCabecMsg and nfseDadosMsg are
                // unqualified. CDATA carries the header XML as literal text.
                SoapMsg = SoapMsg + "<nfseCabecMsg xmlns=\"\"><![CDATA[" + cabecalho + "]]></nfseCabecMsg>";
                SoapMsg = SoapMsg + "<nfseDadosMsg xmlns=\"\"><![CDATA[" + msgDados + "]]></nfseDadosMsg>";
                SoapMsg = SoapMsg + "</nfse:ConsultarNfsePorFaixaRequest>";

                // The resulting envelope is also returned to the caller through SoapMsgTx.
                SoapMsgTx = string.Format(cabMsg, dadosMsg, SoapMsg);

                try
                {
                    // Chama o WebService
                    SoapMsgRx = chamaWSHTTP2(timeOut, SoapMsgTx, urlWS, versaoSOAP, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    // A thrown call is reported as 5020, and SoapMsgRx remains "" from the top of
                    // the method.
                    msgResultado = string.Format(M5020, ex.Message);
                    cResultado = 5020;
                }

                // Empty default-namespace declarations are stripped from the response before
                // extraiRespostaTXT looks for the outputXML element.
                xRespostaWS = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");

                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xRespostaWS);
                listaNFSe = ExtrairNFSe(xRespostaWS);
                proximaPagina = pegaProximaPagina(xRespostaWS);

                return xRespostaWS;

            }


            // SuperNova
            if (TabMunSuperNova.IndexOf(cMunicipio) > 0)
            {
                // Credentials come from nomeCertificado in the form "SENHA|senha|frase", and both
                // values are placed in the payload itself.
                string senha1 = "";
                string fraseSecreta = "";

                if (String.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = string.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }

                nomeCertificado = nomeCertificado.Trim();
                // A prefix other than "SENHA|" ends with 5412.
                if (nomeCertificado.StartsWith("SENHA|"))
                {
                    try
                    {
                        string[] wCertificado;
                        wCertificado = nomeCertificado.Split('|');
                        // For example "SENHA|p|f" gives senha1 "p" and fraseSecreta "f"; fewer
                        // than three parts ends with 5407.
                        if (wCertificado.Length < 3)
                        {
                            msgResultado = string.Format(M5407, nomeCertificado);
                            cResultado = 5407;
                            return "";
                        }
                        senha1 = wCertificado[1].Trim();
                        fraseSecreta = wCertificado[2].Trim();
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
                    msgResultado = string.Format(M5412, nomeCertificado);
                    cResultado = 5412;
                    return "";
                }

                // No header is built, because this proxy's call takes only the payload.
                cabecalho = "";

                // This payload begins with its own XML declaration.
                msgDados = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                msgDados = msgDados + "<ConsultarNfseFaixaEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<Prestador>";
                msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                // Senha and FraseSecreta sit inside Prestador, after the optional
                // InscricaoMunicipal. Unlike the other values, they are not trimmed again here,
                // although they were already trimmed when split.
                msgDados = msgDados + "<Senha>" + senha1 + "</Senha>";
                msgDados = msgDados + "<FraseSecreta>" + fraseSecreta + "</FraseSecreta>";
                msgDados = msgDados + "</Prestador>";
                msgDados = msgDados + "<Faixa>";
                msgDados = msgDados + "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados = msgDados + "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados = msgDados + "</Faixa>";
                msgDados = msgDados + "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados = msgDados + "</ConsultarNfseFaixaEnvio>";

                // The URL is assigned right after construction, outside the try, unlike the
                // earlier proxy branches.
                NFSe_Util.WSSuperNova.IuWebServiceIssDigitalservice wsProxy = new WSSuperNova.IuWebServiceIssDigitalservice();
                wsProxy.Url = urlWS;

                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    //
                    // Verifica se tem a identificação do usuario do Proxy
                    //
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    wsProxy.Proxy = wp;
                }

                // The proxy object gets its own parsed timeout.
                wsProxy.Timeout = Int32.Parse(timeOut);

                if (exigeCertificado == false)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;

                // The call passes msgDados as its single argument, so the credentials embedded in
                // it are the only authentication this branch sends.
                try
                {
                    //==========================================================================
                    // CHAMA O MÉTODO QUE INVOCA O WEBSERVICE
                    //==========================================================================
                    xRespostaWS = wsProxy.ConsultarNfseFaixa(msgDados);
                    //==========================================================================
                    // TRATA RETORNO
                    //==========================================================================
                    if (String.IsNullOrEmpty(xRespostaWS))
                    {
                        xRespostaWS = "";
                        cResultado = 5018;
                        msgResultado = string.Format(M5018, xRespostaWS);
                    }
                    else
                    {
                        cResultado = 5000;
                        msgResultado = string.Format(M5000);
                    }
                }
                catch (TimeoutException et)
                {
                    cResultado = 5015;
                    msgResultado = string.Format(M5015, timeOut.ToString(), et.Message);
                }
                catch (System.Security.Cryptography.CryptographicException ec)
                {
                    cResultado = 5016;
                    msgResultado = string.Format(M5016, ec.Message);
                }
                catch (Exception ex)
                {
                    // Other failures go through trataConectividade, as in the previous proxy
                    // branches.
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }

                if (exigeCertificado == false)
                {
                    // The callback is removed after the catches, as in the PortalFacil and SEMFAZ
                    // branches.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                //====================================================
                // Coloca o retorno em formato de XML
                //====================================================
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xRespostaWS);

                listaNFSe = ExtrairNFSe(xRespostaWS);

                proximaPagina = pegaProximaPagina(xRespostaWS);

                // The same three extractions and the raw return close this branch.
                return xRespostaWS;

            }


            //============================================
            //  TABELA AGILI - INDEPENDENTE
            //============================================
            if (TabMunAgili.IndexOf(cMunicipio) > 0)
            {
                // A match in TabMunAgili is answered with 5602, the same code as an unmatched
                // municipality, and no request is sent.
                msgResultado = string.Format(M5602, cMunicipio);
                cResultado = 5602;
                return "";
            }

            // Every branch below can read winCertificado. When nomeCertificado is
            // "[SEM_CERTIFICADO]", no lookup runs and it stays this empty X509Certificate2
            // instance.
            winCertificado = new System.Security.Cryptography.X509Certificates.X509Certificate2();

            //===========================================
            // Busca aqruivo do certificado
            //===========================================
            if (nomeCertificado != "[SEM_CERTIFICADO]")
            {
                // buscaCertNome fills winCertificado and may rewrite nomeCertificado, since both
                // are passed by ref. A result of 0 or 1 lets the method continue, and anything
                // above 1 stops it.
                cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref winCertificado);
                if (cResultado > 1)
                {
                    return "";
                }
            }

            // COPLAN
            if (TabMunCoplan.IndexOf(cMunicipio) > 0)
            {
                // This header has no namespace and a fixed versao of 2.00, with versaoDados from
                // the caller.
                cabecalho = "<cabecalho versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                msgDados = "<ConsultarNfseFaixaEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<Prestador>";
                msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "</Prestador>";
                msgDados = msgDados + "<Faixa>";
                msgDados = msgDados + "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados = msgDados + "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados = msgDados + "</Faixa>";
                msgDados = msgDados + "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados = msgDados + "</ConsultarNfseFaixaEnvio>";

                // Slot {0} fills nfseCabecMsg and slot {1} fills nfseDadosMsg; the template has no
                // other braces that string.Format could misread.
                SoapMsg = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\"><soapenv:Header/><soapenv:Body><nfse:ConsultarNfsePorFaixaRequest><nfseCabecMsg>{0}</nfseCabecMsg><nfseDadosMsg>{1}</nfseDadosMsg></nfse:ConsultarNfsePorFaixaRequest></soapenv:Body></soapenv:Envelope>";
                // Header and payload go through trataEscape and are placed as element text, not in
                // CDATA as in the TabMunSAATRI and TabMunDigiFred branches.
                SoapMsgTx = string.Format(SoapMsg, trataEscape(cabecalho), trataEscape(msgDados));

                // cResultado and msgResultado come from chamaWSHTTP2 unless it throws.
                try
                {
                    // Chama o WebService
                    SoapMsgRx = chamaWSHTTP2(timeOut, SoapMsgTx, urlWS, versaoSOAP, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    msgResultado = string.Format(M5020, ex.Message);
                    cResultado = 5020;
                }

                // The reply XML is taken from the outputXML element of the response text.
                xRespostaWS = extraiRespostaTXT(SoapMsgRx, "outputXML");

                //====================================================
                // Coloca o retorno em formato de XML
                //====================================================
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xRespostaWS);

                listaNFSe = ExtrairNFSe(xRespostaWS);

                proximaPagina = pegaProximaPagina(xRespostaWS);

                return xRespostaWS;
            }

            // Itabaiana/SE fintelISS
            if (TabMunfintelISS.IndexOf(cMunicipio) > 0)
            {
                // The header has no namespace and a fixed versao of 2.00.
                cabecalho = "<cabecalho versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                // This payload uses a municipal schema namespace instead of the common abrasf one.
                msgDados = "<ConsultarNfseFaixaEnvio xmlns=\"http://iss.pontagrossa.pr.gov.br/Arquivos/nfse.xsd\">";
                msgDados = msgDados + "<Prestador>";
                msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "</Prestador>";
                msgDados = msgDados + "<Faixa>";
                msgDados = msgDados + "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados = msgDados + "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados = msgDados + "</Faixa>";
                msgDados = msgDados + "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados = msgDados + "</ConsultarNfseFaixaEnvio>";

                // The envelope uses the SOAP 1.2 namespace, which matches the call to
                // chamaWSSOAP12 below; the escaped header and payload fill the iss:cabecalho and
                // iss:xml elements.
                SoapMsg = "<soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:iss=\"https://iss.pontagrossa.pr.gov.br\"><soap:Header/><soap:Body><iss:ConsultarNfseFaixa><iss:cabecalho>{0}</iss:cabecalho><iss:xml>{1}</iss:xml></iss:ConsultarNfseFaixa></soap:Body></soap:Envelope>";
                SoapMsgTx = string.Format(SoapMsg, trataEscape(cabecalho), trataEscape(msgDados));

                // This is the first hand-built branch that passes winCertificado to its helper, so
                // a certificate found by buscaCertNome goes with the request.
                try
                {
                    // Chama o WebService
                    SoapMsgRx = chamaWSSOAP12(timeOut, SoapMsgTx, urlWS, versaoSOAP, winCertificado, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    msgResultado = string.Format(M5020, ex.Message);
                    cResultado = 5020;
                }

                // The reply is read from the ConsultarNfseFaixaResult element.
                xRespostaWS = extraiRespostaTXT(SoapMsgRx, "ConsultarNfseFaixaResult");

                //====================================================
                // Coloca o retorno em formato de XML
                //====================================================
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xRespostaWS);

                listaNFSe = ExtrairNFSe(xRespostaWS);

                proximaPagina = pegaProximaPagina(xRespostaWS);

                return xRespostaWS;
            }

            // Link3
            if (TabMunLINK3.IndexOf(cMunicipio) > 0)
            {
                // The header is built in the same form as the other branches, but this branch's
                // envelope sends only the payload.
                cabecalho = "<cabecalho versao=\"2.00\"><versaoDados>" + versao.Trim()  +"</versaoDados></cabecalho>";

                // The payload starts with an XML declaration, and that declaration is escaped into
                // the envelope along with the rest.
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarNfseFaixaEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<Prestador>";
                msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "</Prestador>";
                msgDados = msgDados + "<Faixa>";
                msgDados = msgDados + "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados = msgDados + "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados = msgDados + "</Faixa>";
                msgDados = msgDados + "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados = msgDados + "</ConsultarNfseFaixaEnvio>";

                // The whole escaped payload goes into a single arg0 element of the
                // consultarNfseFaixa operation.
                SoapMsg = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:impl=\"http://impl.nfse.services.l3grp.link3.com.br/\"><soapenv:Header/><soapenv:Body><impl:consultarNfseFaixa><arg0>{0}</arg0></impl:consultarNfseFaixa></soapenv:Body></soapenv:Envelope>";
                SoapMsgTx = string.Format(SoapMsg, trataEscape(msgDados));

                // This branch calls chamaWSHTTP2, which receives no certificate.
                try
                {
                    // Chama o WebService
                    SoapMsgRx = chamaWSHTTP2(timeOut, SoapMsgTx, urlWS, versaoSOAP, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    msgResultado = string.Format(M5020, ex.Message);
                    cResultado = 5020;
                }

                // The reply is read from the element named return.
                xRespostaWS = extraiRespostaTXT(SoapMsgRx, "return");

                //====================================================
                // Coloca o retorno em formato de XML
                //====================================================
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xRespostaWS);

                listaNFSe = ExtrairNFSe(xRespostaWS);

                proximaPagina = pegaProximaPagina(xRespostaWS);

                return xRespostaWS;

            }

            // DigiFred
            if (TabMunDigiFred.IndexOf(cMunicipio) > 0)
            {
                // The header carries its own XML declaration, and that declaration travels inside
                // CDATA as part of the text.
                cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                            string.Format("<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.00\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());

                // The CDATA slots {0} and {1} are filled by string.Format after the payload is
                // built below, so this template can be assembled first.
                SoapMsg = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
                SoapMsg = SoapMsg + "<soapenv:Header/>";
                SoapMsg = SoapMsg + "<soapenv:Body>";
                SoapMsg = SoapMsg + "<nfse:ConsultarNfsePorFaixaRequest>";
                SoapMsg = SoapMsg + "<nfseCabecMsg><![CDATA[{0}]]></nfseCabecMsg>";
                SoapMsg = SoapMsg + "<nfseDadosMsg><![CDATA[{1}]]></nfseDadosMsg>";
                SoapMsg = SoapMsg + "</nfse:ConsultarNfsePorFaixaRequest>";
                SoapMsg = SoapMsg + "</soapenv:Body>";
                SoapMsg = SoapMsg + "</soapenv:Envelope>";

                // The payload itself has no XML declaration, unlike the header.
                msgDados = "<ConsultarNfseFaixaEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<Prestador>";
                msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "</Prestador>";
                msgDados = msgDados + "<Faixa>";
                msgDados = msgDados + "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados = msgDados + "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados = msgDados + "</Faixa>";
                msgDados = msgDados + "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados = msgDados + "</ConsultarNfseFaixaEnvio>";

                // Values are inserted as format arguments, so any braces inside them are copied as
                // written and not read as placeholders.
                SoapMsgTx = string.Format(SoapMsg, cabecalho, msgDados);

                // This call goes through chamaWSHTTP2 without the client certificate.
                try
                {
                    // Chama o WebService
                    SoapMsgRx = chamaWSHTTP2(timeOut, SoapMsgTx, urlWS, versaoSOAP, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    msgResultado = string.Format(M5020, ex.Message);
                    cResultado = 5020;
                }

                // The reply is read from outputXML in the raw response, without the xmlns=""
                // stripping used in other branches.
                xRespostaWS = extraiRespostaTXT(SoapMsgRx, "outputXML");

                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xRespostaWS);
                listaNFSe = ExtrairNFSe(xRespostaWS);
                proximaPagina = pegaProximaPagina(xRespostaWS);

                return xRespostaWS;
            }

            //============================================
            // TABELA MARINGA
            //============================================
            if (TabMunISSe.IndexOf(cMunicipio) > 0)
            {
                // No header is built in this branch, because both proxy classes below take only
                // the payload.
                msgDados = "<ConsultarNfseFaixaEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<Prestador>";
                msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "</Prestador>";
                msgDados = msgDados + "<Faixa>";
                msgDados = msgDados + "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados = msgDados + "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados = msgDados + "</Faixa>";
                msgDados = msgDados + "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados = msgDados + "</ConsultarNfseFaixaEnvio>";

                // A tipoAmbiente of 1 selects the production proxy class; any other value, not
                // just 2, selects the test class. The two paths differ only in the class.
                if (tipoAmbiente == 1)
                {
                    //
                    // Produção
                    //
                    NFSe_Util.WSMaringa.NfseServicesService wsProxy = new WSMaringa.NfseServicesService();
                    //
                    // Define a URL do Serviço Web
                    //
                    wsProxy.Url = urlWS;
                    // The certificate from buscaCertNome is added as a client certificate for the
                    // TLS handshake.
                    wsProxy.ClientCertificates.Add(winCertificado);
                    if (!string.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);
                        //
                        // Verifica se tem a identificação do usuario do Proxy
                        //
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new NetworkCredential(usuario, senha);
                        }
                        wsProxy.Proxy = wp;
                    }

                    // This timeout belongs to the production proxy object only.
                    wsProxy.Timeout = Int32.Parse(timeOut);

                    if (exigeCertificado == false)
                    {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }

                    // Unlike the other proxy branches, this one allows only TLS 1.2, and like them
                    // it sets the value process-wide.
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // Expect100Continue is also a process-wide ServicePointManager setting; when
                    // true, POST requests first wait for the server's 100-Continue reply before
                    // sending the body.
                    System.Net.ServicePointManager.Expect100Continue = true;

                    // The call, the empty check and the exception mapping repeat the earlier proxy
                    // pattern.
                    try
                    {
                        //==========================================================================
                        // CHAMA O MÉTODO QUE INVOCA O WEBSERVICE
                        //==========================================================================
                        xRespostaWS = wsProxy.ConsultarNfseFaixa(msgDados);

                        //==========================================================================
                        // TRATA RETORNO
                        //==========================================================================
                        if (String.IsNullOrEmpty(xRespostaWS))
                        {
                            xRespostaWS = "";
                            cResultado = 5018;
                            msgResultado = string.Format(M5018, xRespostaWS);
                        }
                        else
                        {
                            cResultado = 5000;
                            msgResultado = string.Format(M5000);
                        }
                    }
                    catch (TimeoutException et)
                    {
                        cResultado = 5015;
                        msgResultado = string.Format(M5015, timeOut.ToString(), et.Message);
                    }
                    catch (System.Security.Cryptography.CryptographicException ec)
                    {
                        cResultado = 5016;
                        msgResultado = string.Format(M5016, ec.Message);
                    }
                    catch (Exception ex)
                    {
                        msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                    }

                    // The callback is detached in both environment paths, so neither leaves it
                    // attached after returning.
                    if (exigeCertificado == false)
                    {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }

                }
                else
                {
                    //
                    // Teste/Homologação
                    //

                    NFSe_Util.WSMaringaTeste.NfseServicesService wsProxy = new WSMaringaTeste.NfseServicesService();
                    //
                    // Define a URL do Serviço Web
                    //
                    wsProxy.Url = urlWS;
                    // The test path also attaches the client certificate, so a certificate must be
                    // available in either environment.
                    wsProxy.ClientCertificates.Add(winCertificado);
                    if (!string.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);
                        //
                        // Verifica se tem a identificação do usuario do Proxy
                        //
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new NetworkCredential(usuario, senha);
                        }
                        wsProxy.Proxy = wp;
                    }

                    wsProxy.Timeout = Int32.Parse(timeOut);

                    if (exigeCertificado == false)
                    {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }

                    // The test path sets the same protocol and Expect100Continue values as
                    // production.
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    System.Net.ServicePointManager.Expect100Continue = true;

                    // The reply handling matches the production path, so callers see the same
                    // codes in both environments.
                    try
                    {
                        //==========================================================================
                        // CHAMA O MÉTODO QUE INVOCA O WEBSERVICE
                        //==========================================================================
                        xRespostaWS = wsProxy.ConsultarNfseFaixa(msgDados);

                        //==========================================================================
                        // TRATA RETORNO
                        //==========================================================================
                        if (String.IsNullOrEmpty(xRespostaWS))
                        {
                            xRespostaWS = "";
                            cResultado = 5018;
                            msgResultado = string.Format(M5018, xRespostaWS);
                        }
                        else
                        {
                            cResultado = 5000;
                            msgResultado = string.Format(M5000);
                        }
                    }
                    catch (TimeoutException et)
                    {
                        cResultado = 5015;
                        msgResultado = string.Format(M5015, timeOut.ToString(), et.Message);
                    }
                    catch (System.Security.Cryptography.CryptographicException ec)
                    {
                        cResultado = 5016;
                        msgResultado = string.Format(M5016, ec.Message);
                    }
                    catch (Exception ex)
                    {
                        msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                    }

                    if (exigeCertificado == false)
                    {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                }

                //====================================================
                // Coloca o retorno em formato de XML
                //====================================================
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xRespostaWS);

                // The extraction runs once, after either environment path has set xRespostaWS.
                listaNFSe = ExtrairNFSe(xRespostaWS);

                proximaPagina = pegaProximaPagina(xRespostaWS);

                return xRespostaWS;

            }

            //============================================
            // TABELA GOVDIGITAL
            //============================================
            if (TabGovDigital.IndexOf(cMunicipio) > 0)
            {
                // The payload is built before the proxy; the header is built later, inside the try
                // block.
                msgDados = "<ConsultarNfseFaixaEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<Prestador>";
                msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "</Prestador>";
                msgDados = msgDados + "<Faixa>";
                msgDados = msgDados + "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados = msgDados + "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados = msgDados + "</Faixa>";
                msgDados = msgDados + "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados = msgDados + "</ConsultarNfseFaixaEnvio>";

                // The client certificate is attached before the URL is set; the order of these two
                // assignments does not affect the request.
                NFSe_Util.WSGovDigital.NfseServiceImplPocosService wsProxy = new WSGovDigital.NfseServiceImplPocosService();

                wsProxy.ClientCertificates.Add(winCertificado);
                //
                // Define a URL do Serviço Web
                //
                wsProxy.Url = urlWS;

                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    //
                    // Verifica se tem a identificação do usuario do Proxy
                    //
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    wsProxy.Proxy = wp;
                }

                wsProxy.Timeout = Int32.Parse(timeOut);

                if (exigeCertificado == false)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;

                // Because the header is built inside this try, a null versao throws here and ends
                // in the generic catch, not outside the method.
                try
                {
                    // The header includes an XML declaration and versao attribute 2.01.
                    cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                string.Format("<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());


                    //==========================================================================
                    // CHAMA O MÉTODO QUE INVOCA O WEBSERVICE
                    //==========================================================================
                    xRespostaWS = wsProxy.ConsultarNfsePorFaixa(cabecalho, msgDados);
                    //==========================================================================
                    // TRATA RETORNO
                    //==========================================================================
                    if (String.IsNullOrEmpty(xRespostaWS))
                    {
                        // An empty reply is reported as 5018, as in the other proxy branches.
                        xRespostaWS = "";
                        cResultado = 5018;
                        msgResultado = string.Format(M5018, xRespostaWS);
                    }
                    else
                    {
                        cResultado = 5000;
                        msgResultado = string.Format(M5000);
                    }
                }
                catch (TimeoutException et)
                {
                    cResultado = 5015;
                    msgResultado = string.Format(M5015, timeOut.ToString(), et.Message);
                }
                catch (System.Security.Cryptography.CryptographicException ec)
                {
                    cResultado = 5016;
                    msgResultado = string.Format(M5016, ec.Message);
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }

                // The handler comes off after the catches, keeping the static delegate balanced.
                if (exigeCertificado == false)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                //====================================================
                // Coloca o retorno em formato de XML
                //====================================================
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xRespostaWS);

                listaNFSe = ExtrairNFSe(xRespostaWS);

                proximaPagina = pegaProximaPagina(xRespostaWS);

                return xRespostaWS;

            }

            // TECNOS
            if (TabMunTECNOS.IndexOf(cMunicipio) > 0)
            {
                // The header ignores the versao parameter: versaoDados is fixed at 2.01 and the
                // header uses its own provider namespace.
                cabecalho = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                    + "<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" versao=\"2.01\" xmlns=\"http://www.nfse-tecnos.com.br/nfse.xsd\">"
                    + "<versaoDados>2.01</versaoDados></cabecalho>";
                // The payload carries an XML declaration and xsi/xsd declarations besides the
                // abrasf namespace.
                msgDados = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                msgDados = msgDados + "<ConsultarNfseFaixaEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<Prestador>";
                msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "</Prestador>";
                msgDados = msgDados + "<Faixa>";
                msgDados = msgDados + "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados = msgDados + "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados = msgDados + "</Faixa>";
                msgDados = msgDados + "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados = msgDados + "</ConsultarNfseFaixaEnvio>";

                // This proxy type is specific to this operation, unlike the shared service classes
                // used elsewhere.
                NFSe_Util.WSTecnosConsultaNFSeFaixa.ConsultaNFSePorFaixa wsProxy = new WSTecnosConsultaNFSeFaixa.ConsultaNFSePorFaixa();

                wsProxy.Url = urlWS;

                // Only this branch checks the sentinel before attaching the certificate, so it can
                // run without one. Other certificate branches add winCertificado even when it is
                // the empty instance.
                if (nomeCertificado != "[SEM_CERTIFICADO]")
                {
                    wsProxy.ClientCertificates.Add(winCertificado);
                }

                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    //
                    // Verifica se tem a identificação do usuario do Proxy
                    //
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    wsProxy.Proxy = wp;
                }

                wsProxy.Timeout = Int32.Parse(timeOut);

                if (exigeCertificado == false)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;

                // The call takes the payload first and the header second, the reverse of the other
                // two-argument proxies; swapping them would send each document in the wrong slot.
                try
                {
                    //==========================================================================
                    // CHAMA O MÉTODO QUE INVOCA O WEBSERVICE
                    //==========================================================================
                    xRespostaWS = wsProxy.mConsultaNFSePorFaixa(msgDados, cabecalho);
                    //==========================================================================
                    // TRATA RETORNO
                    //==========================================================================
                    if (String.IsNullOrEmpty(xRespostaWS))
                    {
                        xRespostaWS = "";
                        cResultado = 5018;
                        msgResultado = string.Format(M5018, xRespostaWS);
                    }
                    else
                    {
                        cResultado = 5000;
                        msgResultado = string.Format(M5000);
                    }
                }
                catch (TimeoutException et)
                {
                    cResultado = 5015;
                    msgResultado = string.Format(M5015, timeOut.ToString(), et.Message);
                }
                catch (System.Security.Cryptography.CryptographicException ec)
                {
                    cResultado = 5016;
                    msgResultado = string.Format(M5016, ec.Message);
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }

                // The handler is detached after the catches, as in most proxy branches.
                if (exigeCertificado == false)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                //====================================================
                // Coloca o retorno em formato de XML
                //====================================================
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xRespostaWS);

                listaNFSe = ExtrairNFSe(xRespostaWS);

                proximaPagina = pegaProximaPagina(xRespostaWS);

                // The reply is returned as text, with the derived outputs already set.
                return xRespostaWS;

            }

            // JP Pessoa
            if (TabMunJP.IndexOf(cMunicipio) > 0)
            {
                // The header includes an XML declaration and versao attribute 2.02, the same
                // attribute value as the first branch.
                cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                            string.Format("<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());

                msgDados = "<ConsultarNfseFaixaEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<Prestador>";
                msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "</Prestador>";
                msgDados = msgDados + "<Faixa>";
                msgDados = msgDados + "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados = msgDados + "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados = msgDados + "</Faixa>";
                msgDados = msgDados + "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados = msgDados + "</ConsultarNfseFaixaEnvio>";

                // The proxy is configured with URL, client certificate, proxy and timeout before
                // the call, in that order.
                NFSe_Util.WSJPessoa.NfseWSService wsProxy = new WSJPessoa.NfseWSService();
                wsProxy.Url = urlWS;

                wsProxy.ClientCertificates.Add(winCertificado);

                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    //
                    // Verifica se tem a identificação do usuario do Proxy
                    //
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    wsProxy.Proxy = wp;
                }

                wsProxy.Timeout = Int32.Parse(timeOut);

                if (exigeCertificado == false)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                // The process-wide protocol is set again before this call, since earlier calls in
                // the process may have changed it.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;

                // The proxy's ConsultarNfsePorFaixa takes the header first and then the payload.
                try
                {
                    //==========================================================================
                    // CHAMA O MÉTODO QUE INVOCA O WEBSERVICE
                    //==========================================================================
                    xRespostaWS = wsProxy.ConsultarNfsePorFaixa(cabecalho, msgDados);
                    //==========================================================================
                    // TRATA RETORNO
                    //==========================================================================
                    if (String.IsNullOrEmpty(xRespostaWS))
                    {
                        xRespostaWS = "";
                        cResultado = 5018;
                        msgResultado = string.Format(M5018, xRespostaWS);
                    }
                    else
                    {
                        cResultado = 5000;
                        msgResultado = string.Format(M5000);
                    }
                }
                catch (TimeoutException et)
                {
                    cResultado = 5015;
                    msgResultado = string.Format(M5015, timeOut.ToString(), et.Message);
                }
                catch (System.Security.Cryptography.CryptographicException ec)
                {
                    cResultado = 5016;
                    msgResultado = string.Format(M5016, ec.Message);
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }

                if (exigeCertificado == false)
                {
                    // The handler is removed only if exigeCertificado caused it to be added.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                //====================================================
                // Coloca o retorno em formato de XML
                //====================================================
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xRespostaWS);

                listaNFSe = ExtrairNFSe(xRespostaWS);

                proximaPagina = pegaProximaPagina(xRespostaWS);

                return xRespostaWS;

            }

            // WEBISS
            if (TabMunWebISS_v2.IndexOf(cMunicipio) > 0)
            {
                // The header has no XML declaration and a fixed versao of 2.02.
                cabecalho = "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                msgDados = "<ConsultarNfseFaixaEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<Prestador>";
                msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "</Prestador>";
                msgDados = msgDados + "<Faixa>";
                msgDados = msgDados + "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados = msgDados + "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados = msgDados + "</Faixa>";
                msgDados = msgDados + "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados = msgDados + "</ConsultarNfseFaixaEnvio>";

                SoapMsg = "";

                // Header and payload go inside CDATA in nfseCabecMsg and nfseDadosMsg, so their
                // XML travels as literal text.
                SoapMsg = SoapMsg + "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
                SoapMsg = SoapMsg + "<soapenv:Header/>";
                SoapMsg = SoapMsg + "<soapenv:Body>";
                SoapMsg = SoapMsg + "<nfse:ConsultarNfsePorFaixaRequest>";
                SoapMsg = SoapMsg + "<nfseCabecMsg><![CDATA[" + cabecalho + "]]></nfseCabecMsg>";
                SoapMsg = SoapMsg + "<nfseDadosMsg><![CDATA[" + msgDados + "]]></nfseDadosMsg>";
                SoapMsg = SoapMsg + "</nfse:ConsultarNfsePorFaixaRequest>";
                SoapMsg = SoapMsg + "</soapenv:Body>";
                SoapMsg = SoapMsg + "</soapenv:Envelope>";

                // The finished envelope is also what the caller receives in SoapMsgTx.
                SoapMsgTx = SoapMsg;

                // chamaWSHTTPS2 receives winCertificado, so this hand-built request carries the
                // client certificate.
                try
                {
                    // Chama o WebService
                    SoapMsgRx = chamaWSHTTPS2(timeOut, SoapMsgTx, urlWS, versaoSOAP, winCertificado, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    msgResultado = string.Format(M5020, ex.Message);
                    cResultado = 5020;
                }

                // Empty default-namespace declarations are removed from the response before
                // outputXML is searched.
                xRespostaWS = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");

                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xRespostaWS);

                listaNFSe = ExtrairNFSe(xRespostaWS);

                proximaPagina = pegaProximaPagina(xRespostaWS);

                return xRespostaWS;

            }

            //============================================
            // TABELA AVMB
            //============================================
            if (TabMunAVMB.IndexOf(cMunicipio) > 0)
            {
                // versao fills both the versao attribute and versaoDados, and the header also
                // declares the XML signature namespace under the dsig prefix.
                cabecalho = "<cabecalho versao=\"" + versao.Trim() + "\" xmlns:dsig=\"http://www.w3.org/2000/09/xmldsig#\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                msgDados = "<ConsultarNfseFaixaEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<Prestador>";
                msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                // When IMPrestador is given, this branch adds a Token element, unlike the others.
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    string token = "";
                    string im = "";
                    // separaIM_v2 splits IMPrestador into im and token through out parameters. The
                    // two values are written as two adjacent elements.
                    separaIM_v2(IMPrestador, out im, out token);
                    msgDados = msgDados + "<InscricaoMunicipal>" + im + "</InscricaoMunicipal>";
                    msgDados = msgDados + "<Token>" + token + "</Token>";
                }
                msgDados = msgDados + "</Prestador>";
                msgDados = msgDados + "<Faixa>";
                msgDados = msgDados + "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados = msgDados + "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados = msgDados + "</Faixa>";
                msgDados = msgDados + "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados = msgDados + "</ConsultarNfseFaixaEnvio>";

                SoapMsg = "";

                // The envelope sets a default namespace, so ConsultarNfsePorFaixa, parameters and
                // the two message elements inherit it. The embedded header and payload redeclare
                // their own abrasf namespace.
                SoapMsg = SoapMsg + "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns=\"http://nfse.abrasf.org.br\">";
                SoapMsg = SoapMsg + "<soapenv:Header/>";
                SoapMsg = SoapMsg + "<soapenv:Body>";
                SoapMsg = SoapMsg + "<ConsultarNfsePorFaixa>";
                SoapMsg = SoapMsg + "<parameters>";
                // Header and payload are inserted as raw child XML, neither escaped nor in CDATA,
                // so they become part of the envelope's element tree.
                SoapMsg = SoapMsg + "<nfseCabecMsg>" + cabecalho + "</nfseCabecMsg>";
                SoapMsg = SoapMsg + "<nfseDadosMsg>" + msgDados + "</nfseDadosMsg>";
                SoapMsg = SoapMsg + "</parameters>";
                SoapMsg = SoapMsg + "</ConsultarNfsePorFaixa>";
                SoapMsg = SoapMsg + "</soapenv:Body>";
                SoapMsg = SoapMsg + "</soapenv:Envelope>";


                SoapMsgTx = SoapMsg;

                // chamaWSHTTPS3 also receives the certificate, and it is the only caller in this
                // method of that variant.
                try
                {
                    // Chama o WebService
                    SoapMsgRx = chamaWSHTTPS3(timeOut, SoapMsgTx, urlWS, versaoSOAP, winCertificado, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    msgResultado = string.Format(M5020, ex.Message);
                    cResultado = 5020;
                }

                // The response is cleaned of xmlns="" and then read from outputXML, as in the
                // TabMunWebISS_v2 branch.
                xRespostaWS = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");

                //====================================================
                // Coloca o retorno em formato de XML
                //====================================================
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xRespostaWS);

                listaNFSe = ExtrairNFSe(xRespostaWS);

                proximaPagina = pegaProximaPagina(xRespostaWS);

                return xRespostaWS;

            }

            // Tiplan v2
            if (TabMunTiplan_v2.IndexOf(cMunicipio) > 0)
            {
                // The header takes versao for both its attribute and versaoDados, so the caller's
                // version controls the whole header.
                cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                            string.Format("<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"{0}\"><versaoDados>{1}</versaoDados></cabecalho>", versao.Trim(), versao.Trim());

                msgDados = "<ConsultarNfseFaixaEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<Prestador>";
                msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "</Prestador>";
                msgDados = msgDados + "<Faixa>";
                msgDados = msgDados + "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados = msgDados + "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados = msgDados + "</Faixa>";
                msgDados = msgDados + "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados = msgDados + "</ConsultarNfseFaixaEnvio>";

                // This proxy class follows the two-argument header-and-payload form.
                NFSe_Util.WSTiplanv2.NfseWSService wsProxy = new WSTiplanv2.NfseWSService();
                wsProxy.Url = urlWS;

                wsProxy.ClientCertificates.Add(winCertificado);

                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    //
                    // Verifica se tem a identificação do usuario do Proxy
                    //
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    wsProxy.Proxy = wp;
                }

                // The timeout is parsed for this proxy object just before the certificate callback
                // is arranged.
                wsProxy.Timeout = Int32.Parse(timeOut);

                if (exigeCertificado == false)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;

                // The call, the empty-reply check and the catches keep the order used throughout
                // the proxy branches.
                try
                {
                    //==========================================================================
                    // CHAMA O MÉTODO QUE INVOCA O WEBSERVICE
                    //==========================================================================
                    xRespostaWS = wsProxy.ConsultarNfsePorFaixa(cabecalho, msgDados);
                    //==========================================================================
                    // TRATA RETORNO
                    //==========================================================================
                    if (String.IsNullOrEmpty(xRespostaWS))
                    {
                        xRespostaWS = "";
                        cResultado = 5018;
                        msgResultado = string.Format(M5018, xRespostaWS);
                    }
                    else
                    {
                        cResultado = 5000;
                        msgResultado = string.Format(M5000);
                    }
                }
                catch (TimeoutException et)
                {
                    cResultado = 5015;
                    msgResultado = string.Format(M5015, timeOut.ToString(), et.Message);
                }
                catch (System.Security.Cryptography.CryptographicException ec)
                {
                    cResultado = 5016;
                    msgResultado = string.Format(M5016, ec.Message);
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }

                if (exigeCertificado == false)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                //====================================================
                // Coloca o retorno em formato de XML
                //====================================================
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xRespostaWS);

                listaNFSe = ExtrairNFSe(xRespostaWS);

                proximaPagina = pegaProximaPagina(xRespostaWS);

                // This is the last branch driven by a table field; the next one matches against an
                // inline list.
                return xRespostaWS;

            }

            // Pronin v2.03
            if ("[3202405-Guarapari/ES][3118601-Contagem/MG][3113404-Caratinga/MG][3511102-Catanduva/SP][3525201-Jarinu/SP][3504008-Assis/SP][3305505-Saquarema/RJ][4313375-Nova Santa Rita/RS][4201307-Araquari/SC][4310207-Ijui/RS][4205902-Gaspar/SC][4118501-Pato Branco/PR][4309407-Guapore/RS][3541505-Presidente Venceslau/SP][3530300-Mirassol/SP]".IndexOf(cMunicipio) > 0)
            {
                // The inline list is a bracketed string of code-name entries starting with '[', so
                // any contained code is found at index 1 or later and passes the > 0 test. This
                // header string is built, but the request's version data travels in wcabec.
                cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                            string.Format("<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"{0}\"><versaoDados>{1}</versaoDados></cabecalho>", versao.Trim(), versao.Trim());

                // Version data for this service is set on a header object, which the proxy sends
                // with the call, not as a text argument.
                NFSe_Util.WSPronin203.Cabecalho wcabec = new NFSe_Util.WSPronin203.Cabecalho();
                wcabec.versao = versao.Trim();
                wcabec.versaoDados = versao.Trim();

                // Unlike every other branch, this payload root declares no namespace.
                msgDados = "<ConsultarNfseFaixaEnvio>";
                msgDados = msgDados + "<Prestador>";
                msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "</Prestador>";
                msgDados = msgDados + "<Faixa>";
                msgDados = msgDados + "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados = msgDados + "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados = msgDados + "</Faixa>";
                msgDados = msgDados + "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados = msgDados + "</ConsultarNfseFaixaEnvio>";

                NFSe_Util.WSPronin203.BasicHttpBinding_INFSEConsultas wsProxy = new WSPronin203.BasicHttpBinding_INFSEConsultas();
                // The header object is attached to the proxy before the call, so the
                // single-argument call below goes out with it.
                wsProxy.cabecalho = wcabec;

                wsProxy.Url = urlWS;

                // The client certificate is added without checking the sentinel.
                wsProxy.ClientCertificates.Add(winCertificado);
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    //
                    // Verifica se tem a identificação do usuario do Proxy
                    //
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    wsProxy.Proxy = wp;
                }

                wsProxy.Timeout = Int32.Parse(timeOut);

                if (exigeCertificado == false)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                }

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;

                // The call passes msgDados only; the version travels through wcabec.
                try
                {
                    //==========================================================================
                    // CHAMA O MÉTODO QUE INVOCA O WEBSERVICE
                    //==========================================================================
                    xRespostaWS = wsProxy.ConsultarNfsePorFaixa(msgDados);
                    //==========================================================================
                    // TRATA RETORNO
                    //==========================================================================
                    if (String.IsNullOrEmpty(xRespostaWS))
                    {
                        xRespostaWS = "";
                        cResultado = 5018;
                        msgResultado = string.Format(M5018, xRespostaWS);
                    }
                    else
                    {
                        cResultado = 5000;
                        msgResultado = string.Format(M5000);
                    }
                }
                catch (TimeoutException et)
                {
                    cResultado = 5015;
                    msgResultado = string.Format(M5015, timeOut.ToString(), et.Message);
                }
                catch (System.Security.Cryptography.CryptographicException ec)
                {
                    cResultado = 5016;
                    msgResultado = string.Format(M5016, ec.Message);
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }

                if (exigeCertificado == false)
                {
                    // The callback is detached after the catches, as in the other proxy branches.
                    System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }

                //====================================================
                // Coloca o retorno em formato de XML
                //====================================================
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(xRespostaWS);

                listaNFSe = ExtrairNFSe(xRespostaWS);

                proximaPagina = pegaProximaPagina(xRespostaWS);

                return xRespostaWS;

            }


            // A municipality found in none of the tables gets 5602, the same code as a TabMunAgili
            // match, and no request is sent.
            msgResultado = string.Format(M5602, cMunicipio);
            cResultado = 5602;
            return "";

        }

    }
}
