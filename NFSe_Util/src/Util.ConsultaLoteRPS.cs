/*
 * Queries an NFS-e web service for the processing status of an RPS batch previously submitted
 * under the given protocol. The municipality code decides which of many provider-specific request
 * layouts, signing rules and transports is used. The method validates the municipality, CNPJ and
 * license, then asks SelURL for the endpoint, a timeout string (l_xmlns) and an HTTPS-validation
 * flag. Each branch builds its XML, signs it with Assinar where the provider requires it, and
 * sends it through a generated SOAP proxy, chamaWSHTTP or a hand-built HttpWebRequest. Results
 * flow back through the out pair cResultado/msgResultado, the request through the ref msgDados,
 * and a message list derived from the reply. Several branches change static ServicePointManager
 * settings that outlive the call.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.EnterpriseServices;
using System.Xml;
using System.Security;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Security;
using System.Web.Services;
using System.IO;
using System.Xml.Schema;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        /// <summary>
        /// Returns the provider's reply XML, or an empty string when validation, the license check,
        /// the URL lookup, the certificate lookup or signing stops the call early. Codes set here:
        /// 5000 for a non-empty reply, 5018 for an empty or unrecognised one, 5015 for a
        /// TimeoutException, 5016 for a CryptographicException, 5017 for a reply that cannot be
        /// parsed and 5020 for an exception around a hand-built send. Both msgDados (ref) and
        /// listaMensagemRetorno (out) let the caller see the request that was built and the
        /// messages extracted from the reply.
        /// </summary>
        public String ConsultaLoteRPS(String cMunicipio, String nomeCertificado, int tipoAmbiente, String versao, ref String msgDados,
            out int cResultado, out String msgResultado, String CNPJPrestador, String IMPrestador, String protocolo, out String listaMensagemRetorno,
            String proxy, String usuario, String senha, string licenca)
        {
            // xmlns carries the per-provider header document (cabecalho) that several proxies take
            // as their first argument. Branches that send no header leave it empty, and Equiplano
            // reuses it for a plain "1".
            String xmlns = "";

            // These outputs come from SelURL. l_url is the endpoint. l_xmlns is numeric text that
            // int.Parse turns into the request timeout, that the 5015 message quotes, and that is
            // handed to chamaWSHTTP as its first argument. l_validarhttps decides whether
            // ignoreCertCallback is registered around the call.
            String l_url;
            String l_xmlns;
            string l_WebRootFileName;
            bool l_validarhttps;

            // RetornoWS keeps this empty value when a branch fails before any reply arrives. In
            // that case the final return and the pegaListaMensagemRetorno variants all receive an
            // empty string.
            String RetornoWS = "";

            // msgResultado and listaMensagemRetorno start empty so that the early validation
            // returns, which set only msgResultado and cResultado, still hand the caller defined
            // out values.
            msgResultado = "";
            xmlns = "";
            listaMensagemRetorno = "";

            #region validacoes_iniciais
            // A null or empty municipality code stops the call with 5601 before anything else is
            // checked. Every later step keys on this code, from SelURL to the provider table
            // lookups.
            if (String.IsNullOrEmpty(cMunicipio))
            {
                msgResultado = String.Format(NFSe_Util.Util.M5601);
                cResultado = 5601;
                return "";
            }

            // The provider CNPJ is required, and 5605 is returned when it is null or empty. This
            // check also keeps the Trim calls below from throwing on null.
            if (String.IsNullOrEmpty(CNPJPrestador))
            {
                msgResultado = String.Format(NFSe_Util.Util.M5605);
                cResultado = 5605;
                return "";
            }

            // cnpjX is the trimmed CNPJ and is what the license check receives. ValidarCNPJ and
            // the 5606 message get the value exactly as passed in, surrounding spaces included.
            String cnpjX = CNPJPrestador.Trim();
            if (!ValidarCNPJ(CNPJPrestador))
            {
                msgResultado = String.Format(NFSe_Util.Util.M5606, CNPJPrestador);
                cResultado = 5606;
                return "";
            }

            // ValidaLicenca is told the environment, the trimmed CNPJ, the license text and the
            // operation name. Any positive result aborts with the message ValidaLicenca wrote into
            // msgResultado. Zero or below lets the query continue.
            cResultado = ValidaLicenca(tipoAmbiente, cnpjX, licenca, out msgResultado, "ConsultaLoteRPS", true);
            if (cResultado > 0)
            {
                return "";
            }
            #endregion

            // SelURL resolves the endpoint, timeout text and HTTPS flag for this municipality,
            // environment and operation, and reports through the same code/message pair. A
            // positive result aborts with SelURL's own message, before any certificate or network
            // work.
            cResultado = SelURL(cMunicipio, tipoAmbiente, "ConsultaLoteRPS", out l_url, out msgResultado, out l_WebRootFileName, out l_xmlns, out l_validarhttps);
            if (cResultado > 0)
            {
                return "";
            }

            // certificado is only assigned in the final else branch, through buscaCertNome. The
            // two credential-based providers tested first authenticate with values parsed out of
            // nomeCertificado and never load a certificate.
            System.Security.Cryptography.X509Certificates.X509Certificate2 certificado;
            // Provider dispatch. Each table is a string searched with IndexOf, and a match counts
            // only when the result is greater than zero, that is, when the code occurs after the
            // first character. Branch order matters, because a code contained in several tables is
            // handled by the first test that matches.
            if (TabMunISSWeb.IndexOf(cMunicipio) > 0)
            {
                String CPFCertificado = "";
                String SenhaCertificado = "";

                #region valida_certificado
                // For this provider nomeCertificado does not name a certificate. It must carry
                // credentials in the form CPF|cpf|password. An empty value fails with 5406 and an
                // empty detail.
                if (String.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = String.Format(NFSe_Util.Util.M5406, "");
                    cResultado = 5406;
                    return "";
                }

                // The value is trimmed before the prefix test so that leading spaces do not defeat
                // StartsWith. The comparison is case-sensitive, so a value starting with lowercase
                // "cpf|" falls to the 5409 branch.
                nomeCertificado = nomeCertificado.Trim();

                if (nomeCertificado.StartsWith("CPF|"))
                {
                    try
                    {
                        // Split on '|' takes the CPF from index 1 and the password from index 2,
                        // each trimmed. For "CPF| 111 |abc" the parts are "CPF", " 111 " and
                        // "abc", which gives CPF "111". Extra segments are ignored, so
                        // "CPF|111|a|b" yields the password "a". Fewer than three parts, as in
                        // "CPF|111", fails with 5407.
                        String[] parametros = nomeCertificado.Split('|');

                        if (parametros.Length < 3)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5407, nomeCertificado);
                            cResultado = 5407;
                            return "";
                        }

                        CPFCertificado = parametros[1].Trim();
                        SenhaCertificado = parametros[2].Trim();

                    }
                    catch (Exception ex)
                    {
                        // Any exception while splitting is reported as 5406. The raw
                        // nomeCertificado and the exception text are appended in brackets so the
                        // caller can see which input failed.
                        msgResultado = String.Format(NFSe_Util.Util.M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + ex.Message + "]");
                        cResultado = 5406;
                        return "";
                    }
                }
                else
                {
                    // This branch never looks up a certificate store, so any value without the
                    // CPF| prefix is rejected with 5409, and nomeCertificado is quoted in the
                    // message.
                    msgResultado = String.Format(NFSe_Util.Util.M5409, nomeCertificado);
                    cResultado = 5409;
                    return "";
                }
                #endregion

                String cabec = "";
                // The envelope wraps a single web:nfdSaida element. Its four fields are left as
                // numbered placeholders so that string.Format can fill them in one pass once the
                // credentials are known.
                cabec = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:web=\"http://webservices.sil.com/\"><soapenv:Header/><soapenv:Body><web:nfdSaida>";
                cabec += "<cpfUsuario>{0}</cpfUsuario><hashSenha>{1}</hashSenha><inscricaoMunicipal>{2}</inscricaoMunicipal><recibo>{3}</recibo>";
                cabec += "</web:nfdSaida></soapenv:Body></soapenv:Envelope>";
                // Placeholders 0 to 3 receive the CPF, the password after cSha1B64, the trimmed
                // municipal registration and the protocol after Trim and trataEscape. Only the
                // protocol goes through trataEscape. IMPrestador and protocolo are trimmed without
                // a null check and outside any try, so a null in either throws straight to the
                // caller.
                cabec = string.Format(cabec, CPFCertificado, cSha1B64(SenhaCertificado), IMPrestador.Trim(), trataEscape(protocolo.Trim()));

                // The caller receives in msgDados the complete envelope, which is the exact string
                // chamaWSHTTP posts.
                msgDados = cabec;

                // This is the default SOAPAction header value for this provider. It includes the
                // surrounding double quotes, which the SOAP 1.1 SOAPAction header carries.
                String SOAPAction = "\"http://webservices.sil.com/WSSaida/nfdSaidaRequest\"";

                // These two municipality codes are served with an empty quoted SOAPAction instead
                // of the default action.
                if (cMunicipio == "3205002"
                 || cMunicipio == "3551702")
                {
                    SOAPAction = "\"\"";
                }

                // chamaWSHTTP posts the envelope to l_url and sets cResultado and msgResultado
                // itself. Its reply is returned as received, and this branch leaves
                // listaMensagemRetorno empty.
                RetornoWS = chamaWSHTTP(l_xmlns, msgDados, l_url, SOAPAction, proxy, usuario, senha, out cResultado, out msgResultado);
            }
            else if (TabMunSimplISS.IndexOf(cMunicipio) > 0)
            {
                String CNPJCertificado = "";
                String SenhaCertificado = "";

                #region valida_certificado
                // This is the same credential scheme as the CPF branch, but keyed by CNPJ:
                // nomeCertificado must be CNPJ|cnpj|password. An empty value fails with 5406, a
                // missing prefix with 5410 and fewer than three parts with 5407.
                if (String.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = String.Format(NFSe_Util.Util.M5406, "");
                    cResultado = 5406;
                    return "";
                }

                nomeCertificado = nomeCertificado.Trim();

                if (nomeCertificado.StartsWith("CNPJ|"))
                {
                    try
                    {
                        // For "CNPJ|222|pw" the parts are "CNPJ", "222" and "pw". Index 1 becomes
                        // the credential CNPJ and index 2 the password, and any further '|'
                        // segments are dropped.
                        String[] parametros = nomeCertificado.Split('|');

                        if (parametros.Length < 3)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5407, nomeCertificado);
                            cResultado = 5407;
                            return "";
                        }

                        CNPJCertificado = parametros[1].Trim();
                        SenhaCertificado = parametros[2].Trim();

                    }
                    catch (Exception ex)
                    {
                        // A failure while parsing the credential string is reported as 5406, with
                        // the raw input and the exception message embedded in brackets.
                        msgResultado = String.Format(NFSe_Util.Util.M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + ex.Message + "]");
                        cResultado = 5406;
                        return "";
                    }
                }
                else
                {
                    msgResultado = String.Format(NFSe_Util.Util.M5410, nomeCertificado);
                    cResultado = 5410;
                    return "";
                }
                #endregion

                String cabec = "";
                // The envelope root declares the service, schema, signature and credential
                // namespaces up front. The body then uses the nfse prefix for the prestador and
                // protocol fields and the sis1 prefix for the credential parameters P1 and P2, all
                // under the sis operation element.
                cabec = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:sis=\"http://www.sistema.com.br/Sistema.Ws.Nfse\" xmlns:nfse=\"http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd\" xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\" xmlns:sis1=\"http://www.sistema.com.br/Sistema.Ws.Nfse.Cn\">";
                cabec += "<soapenv:Header/><soapenv:Body>";
                cabec += "<sis:ConsultarLoteRps><sis:ConsultarLoteRpsEnvio>";
                cabec += "<nfse:Prestador><nfse:Cnpj>" + CNPJPrestador.Trim() + "</nfse:Cnpj>";
                // InscricaoMunicipal is optional and is emitted only when IMPrestador is
                // non-empty. A null IMPrestador therefore never reaches Trim here.
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    cabec += "<nfse:InscricaoMunicipal>" + IMPrestador.Trim() + "</nfse:InscricaoMunicipal>";
                }
                cabec += "</nfse:Prestador>";
                // protocolo is inserted without escaping or a null check. Because this branch has
                // no try, a null protocolo makes Trim throw out of the method.
                cabec += "<nfse:Protocolo>" + protocolo.Trim() + "</nfse:Protocolo>";
                cabec += "</sis:ConsultarLoteRpsEnvio>";
                // SecurityElement.Escape replaces XML special characters in the credential CNPJ
                // and password, so that a password containing '<' or '&' still yields a
                // well-formed envelope. For example, "a&b" is written as "a&amp;b".
                cabec += "<sis:pParam><sis1:P1>" + System.Security.SecurityElement.Escape(CNPJCertificado) + "</sis1:P1><sis1:P2>" + System.Security.SecurityElement.Escape(SenhaCertificado) + "</sis1:P2></sis:pParam>";
                cabec += "</sis:ConsultarLoteRps></soapenv:Body></soapenv:Envelope>";

                // msgDados receives only the SOAP body content that ExtSoapBody extracts. The full
                // envelope in cabec is what gets posted below.
                msgDados = ExtSoapBody(cabec);

                String SOAPAction = "\"http://www.sistema.com.br/Sistema.Ws.Nfse/INfseService/ConsultarLoteRps\"";

                // The reply is reduced to its body with ExtSoapBody before the message list is
                // read. That body is also the value the method finally returns.
                RetornoWS = chamaWSHTTP(l_xmlns, cabec, l_url, SOAPAction, proxy, usuario, senha, out cResultado, out msgResultado);
                RetornoWS = ExtSoapBody(RetornoWS);
                listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
            }
            else
            {
                // The remaining providers authenticate with a client certificate. buscaCertNome
                // resolves nomeCertificado and fills certificado; because the name is passed by
                // ref, the possibly updated name is what Assinar receives later. Results of 0 and
                // 1 continue, and anything greater returns with buscaCertNome's message.
                certificado = new X509Certificate2();
                cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref certificado);
                if (cResultado > 1)
                {
                    return "";
                }


                #region PortoBH
                // Most proxy branches below follow one pattern: create the generated proxy, point
                // it at l_url, attach the certificate, optionally route through a proxy server,
                // set the timeout from l_xmlns, and call inside a try whose finally unregisters
                // ignoreCertCallback.
                if (TabMunpBH.IndexOf(cMunicipio) > 0)
                {
                    // The generated proxy's URL is replaced with l_url, so the endpoint comes from
                    // SelURL and not from whatever address the proxy class was generated against.
                    NFSe_Util.WSNFSe.NfseWSService wsTeste = new NFSe_Util.WSNFSe.NfseWSService();

                    wsTeste.Url = l_url;
                    wsTeste.ClientCertificates.Add(certificado);

                    if (!String.IsNullOrEmpty(proxy))
                    {
                        // WebProxy(proxy, true) bypasses the proxy for local addresses.
                        // Credentials are attached only when a user name is given, and senha is
                        // used exactly as passed.
                        WebProxy wp = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        wsTeste.Proxy = wp;
                    }

                    // The proxy interprets Timeout in milliseconds. int.Parse runs before the try,
                    // so non-numeric timeout text throws FormatException out of the method, and
                    // nothing is sent.
                    wsTeste.Timeout = int.Parse(l_xmlns);
                    // ignoreCertCallback joins the static ServerCertificateValidationCallback only
                    // when SelURL reports that HTTPS validation is off. The matching finally
                    // removes it. While it is registered, it applies to every request in the
                    // process, not only this one.
                    if (!l_validarhttps)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    // These ServicePointManager settings are static and persist after the method
                    // returns. Expect100Continue is turned on, the default per-host connection
                    // limit is raised to 9999, and TLS 1.2 becomes the only enabled protocol for
                    // later connections.
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.DefaultConnectionLimit = 9999;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        // xmlns becomes a cabecalho header with version 1.00 in the nfse.xsd
                        // namespace. The proxy's ConsultarLoteRps takes it as a separate first
                        // argument, alongside the data message.
                        xmlns = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>"
                             + "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"1.00\"><versaoDados>1.00</versaoDados></cabecalho>";

                        msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                        // The data message declares the namespace as default on the root, so
                        // Prestador, Cnpj, InscricaoMunicipal and Protocolo all inherit it without
                        // prefixes.
                        msgDados += "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                        msgDados += "<Prestador>";
                        msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                        if (!String.IsNullOrEmpty(IMPrestador))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                        }
                        msgDados += "</Prestador>";
                        msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                        msgDados += "</ConsultarLoteRpsEnvio>";

                        RetornoWS = wsTeste.ConsultarLoteRps(xmlns, msgDados);

                        // An empty or null reply is normalised to an empty string and reported as
                        // 5018, and the message is formatted with that empty string. Any non-empty
                        // reply counts as 5000 here, even when it carries the provider's own error
                        // list; those errors surface only through listaMensagemRetorno.
                        if (String.IsNullOrEmpty(RetornoWS))
                        {
                            RetornoWS = "";
                            msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException myExc)
                    {
                        // A TimeoutException is reported as 5015, quoting the configured timeout
                        // text and the exception message. A timeout raised by the web stack as a
                        // WebException instead falls through to the general catch.
                        msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                        cResultado = 5016;
                    }
                    catch (Exception myExc)
                    {
                        // Any other exception, including a WebException from the transport, is
                        // passed to trataConectividade as "Erro: " plus its message.
                        // trataConectividade returns the message and sets cResultado.
                        msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                    }
                    finally
                    {
                        // The finally runs on every exit from the try, so the static callback is
                        // removed even when a catch fires. This check must test the same flag as
                        // the registration so that additions and removals stay paired.
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // The message list is taken from whatever RetornoWS holds after the call.
                    // After a failure that is an empty string.
                    listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                }
                #endregion
                #region ISS.NET
                else if (TabMunISSNET.IndexOf(cMunicipio) > 0)
                {
                    // ISS.NET uses the same proxy setup, but its call takes no header argument.
                    // The request differs from the others in wrapping the prestador's identifier
                    // in tc:CpfCnpj.
                    NFSe_Util.WSISSDigital.Servicos wsTeste = new NFSe_Util.WSISSDigital.Servicos();

                    wsTeste.Url = l_url;
                    wsTeste.ClientCertificates.Add(certificado);

                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        wsTeste.Proxy = wp;
                    }

                    // Timeout and the callback registration are set up outside the try here as
                    // well, so a FormatException from int.Parse escapes before ignoreCertCallback
                    // is added.
                    wsTeste.Timeout = int.Parse(l_xmlns);
                    if (!l_validarhttps)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        // A trimmed identifier of exactly 14 characters is sent as tc:Cnpj, and
                        // any other length goes into tc:Cpf. For example, "12345678000199" has 14
                        // characters and uses the Cnpj form, while an 11-character value takes the
                        // Cpf form.
                        if (CNPJPrestador.Trim().Length == 14)
                        {
                            msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                            // The root declares the service schema as default namespace plus the
                            // ts and tc prefixes. CpfCnpj, Cnpj, Cpf and InscricaoMunicipal are
                            // qualified with tc, while Prestador and Protocolo stay in the default
                            // namespace.
                            msgDados += "<ConsultarLoteRpsEnvio xmlns=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_lote_rps_envio.xsd\" xmlns:ts=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_simples.xsd\" xmlns:tc=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd\">";
                            msgDados += "<Prestador>";
                            msgDados += "<tc:CpfCnpj><tc:Cnpj>" + CNPJPrestador.Trim() + "</tc:Cnpj></tc:CpfCnpj>";
                            if (!String.IsNullOrEmpty(IMPrestador))
                            {
                                msgDados += "<tc:InscricaoMunicipal>" + IMPrestador.Trim() + "</tc:InscricaoMunicipal>";
                            }
                            msgDados += "</Prestador>";
                            msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                            msgDados += "</ConsultarLoteRpsEnvio>";
                        }
                        else
                        {
                            msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                            msgDados += "<ConsultarLoteRpsEnvio xmlns=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_consultar_lote_rps_envio.xsd\" xmlns:ts=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_simples.xsd\" xmlns:tc=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd\">";
                            msgDados += "<Prestador>";
                            msgDados += "<tc:CpfCnpj><tc:Cpf>" + CNPJPrestador.Trim() + "</tc:Cpf></tc:CpfCnpj>";
                            if (!String.IsNullOrEmpty(IMPrestador))
                            {
                                msgDados += "<tc:InscricaoMunicipal>" + IMPrestador.Trim() + "</tc:InscricaoMunicipal>";
                            }
                            msgDados += "</Prestador>";
                            msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                            msgDados += "</ConsultarLoteRpsEnvio>";
                        }
                        // ISS.NET's ConsultarLoteRps receives only the data message. The request
                        // is not signed and no cabecalho is sent.
                        RetornoWS = wsTeste.ConsultarLoteRps(msgDados);

                        if (String.IsNullOrEmpty(RetornoWS))
                        {
                            RetornoWS = "";
                            msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                        cResultado = 5016;
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                    }
                    finally
                    {
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                }
                #endregion
                #region Salvador
                else if (cMunicipio == "2927408")  //Salvador
                {
                    // Salvador's proxy receives an unsigned request in the abrasf.org.br ABRASF
                    // namespace through a single-argument ConsultarLoteRPS call. The method name
                    // on this proxy ends in uppercase RPS.
                    NFSe_Util.WSSalvadorConsultaLoteRPS.ConsultaLoteRPS wsTeste = new NFSe_Util.WSSalvadorConsultaLoteRPS.ConsultaLoteRPS();

                    wsTeste.Url = l_url;
                    wsTeste.ClientCertificates.Add(certificado);

                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        wsTeste.Proxy = wp;
                    }

                    wsTeste.Timeout = int.Parse(l_xmlns);
                    if (!l_validarhttps)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                        // The default namespace on the root puts every child element in the ABRASF
                        // namespace. InscricaoMunicipal is omitted when IMPrestador is empty.
                        msgDados += "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                        msgDados += "<Prestador>";
                        msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                        if (!String.IsNullOrEmpty(IMPrestador))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                        }
                        msgDados += "</Prestador>";
                        msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                        msgDados += "</ConsultarLoteRpsEnvio>";

                        RetornoWS = wsTeste.ConsultarLoteRPS(msgDados);

                        if (String.IsNullOrEmpty(RetornoWS))
                        {
                            RetornoWS = "";
                            msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                        cResultado = 5016;
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                    }
                    finally
                    {
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                }
                #endregion
                #region Rio de Janeiro
                else if (cMunicipio == "3304557")  //Rio de Janeiro
                {
                    // This branch builds the same unsigned request shape as Salvador, sent through
                    // the WSCarioca.Nfse proxy and its ConsultarLoteRps method.
                    NFSe_Util.WSCarioca.Nfse wsTeste = new NFSe_Util.WSCarioca.Nfse();

                    wsTeste.Url = l_url;
                    wsTeste.ClientCertificates.Add(certificado);

                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        wsTeste.Proxy = wp;
                    }

                    wsTeste.Timeout = int.Parse(l_xmlns);
                    if (!l_validarhttps)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        // The request text matches the Salvador branch exactly, so a layout change
                        // for one of these providers has to be made in both places if both must
                        // stay in step.
                        msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                        msgDados += "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                        msgDados += "<Prestador>";
                        msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                        if (!String.IsNullOrEmpty(IMPrestador))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                        }
                        msgDados += "</Prestador>";
                        msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                        msgDados += "</ConsultarLoteRpsEnvio>";

                        RetornoWS = wsTeste.ConsultarLoteRps(msgDados);

                        if (String.IsNullOrEmpty(RetornoWS))
                        {
                            RetornoWS = "";
                            msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                        cResultado = 5016;
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                    }
                    finally
                    {
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                }
                #endregion
                #region Fortaleza
                else if (cMunicipio == "2304400")  //Fortaleza
                {
                    // tipoAmbiente 2 selects the WSFortalezaHom proxy class, and any other value
                    // selects WSFortalezaProd. Both sub-branches build and sign an identical
                    // request; only the generated proxy type differs.
                    if (tipoAmbiente == 2)
                    {
                        NFSe_Util.WSFortalezaHom.ServiceGinfesImplServiceService wsTeste = new NFSe_Util.WSFortalezaHom.ServiceGinfesImplServiceService();

                        wsTeste.Url = l_url;
                        wsTeste.ClientCertificates.Add(certificado);

                        if (!String.IsNullOrEmpty(proxy))
                        {
                            WebProxy wp = new WebProxy(proxy, true);

                            if (!String.IsNullOrEmpty(usuario))
                            {
                                wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                            }
                            wsTeste.Proxy = wp;
                        }

                        wsTeste.Timeout = int.Parse(l_xmlns);
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                        }
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        try
                        {
                            // The v3 header binds the ns2 prefix to the cabecalho_v03 namespace,
                            // and both versao and versaoDados are 3. It travels as the first
                            // argument of ConsultarLoteRpsV3.
                            xmlns = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";

                            String xmlCab;
                            xmlCab = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                            // The root declares a default namespace plus the tipos prefix. Cnpj
                            // and InscricaoMunicipal are qualified with tipos, while Prestador and
                            // Protocolo stay in the default service namespace.
                            xmlCab += "<ConsultarLoteRpsEnvio xmlns:tipos=\"http://www.ginfes.com.br/tipos_v03.xsd\" xmlns=\"http://www.ginfes.com.br/servico_consultar_lote_rps_envio_v03.xsd\">";
                            xmlCab += "<Prestador>";
                            xmlCab += "<tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                            if (!String.IsNullOrEmpty(IMPrestador))
                            {
                                xmlCab += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                            }
                            xmlCab += "</Prestador>";
                            xmlCab += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                            xmlCab += "</ConsultarLoteRpsEnvio>";

                            // Assinar signs the request with the certificate named by
                            // nomeCertificado, and empty tag and attribute arguments are passed.
                            // Only a result of 5300 lets the request be sent. Otherwise cResultado
                            // and msgResultado keep Assinar's values, RetornoWS stays empty and no
                            // call is made.
                            msgDados = Assinar(xmlCab, "", "", nomeCertificado, out cResultado, out msgResultado);
                            if (cResultado == 5300)
                            {
                                // ConsultarLoteRpsV3 takes the header and the signed message as
                                // two separate strings. msgDados, which the caller sees, is the
                                // signed form.
                                RetornoWS = wsTeste.ConsultarLoteRpsV3(xmlns, msgDados);

                                if (String.IsNullOrEmpty(RetornoWS))
                                {
                                    RetornoWS = "";
                                    msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                                    cResultado = 5018;
                                }
                                else
                                {
                                    msgResultado = String.Format(NFSe_Util.Util.M5000);
                                    cResultado = 5000;
                                }
                            }
                        }
                        catch (System.TimeoutException myExc)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                            cResultado = 5015;
                        }
                        catch (System.Security.Cryptography.CryptographicException myExc)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                            cResultado = 5016;
                        }
                        catch (Exception myExc)
                        {
                            msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                        }
                        finally
                        {
                            if (!l_validarhttps)
                            {
                                ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                            }
                        }
                        listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                    }
                    else
                    {
                        // This is the counterpart of the block above for any tipoAmbiente other
                        // than 2. It differs only in the proxy class, taken from WSFortalezaProd.
                        NFSe_Util.WSFortalezaProd.ServiceGinfesImplServiceService wsTeste = new NFSe_Util.WSFortalezaProd.ServiceGinfesImplServiceService();

                        wsTeste.Url = l_url;
                        wsTeste.ClientCertificates.Add(certificado);

                        if (!String.IsNullOrEmpty(proxy))
                        {
                            WebProxy wp = new WebProxy(proxy, true);

                            if (!String.IsNullOrEmpty(usuario))
                            {
                                wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                            }
                            wsTeste.Proxy = wp;
                        }

                        wsTeste.Timeout = int.Parse(l_xmlns);
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                        }
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        try
                        {
                            xmlns = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";

                            String xmlCab;
                            xmlCab = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                            xmlCab += "<ConsultarLoteRpsEnvio xmlns:tipos=\"http://www.ginfes.com.br/tipos_v03.xsd\" xmlns=\"http://www.ginfes.com.br/servico_consultar_lote_rps_envio_v03.xsd\">";
                            xmlCab += "<Prestador>";
                            xmlCab += "<tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                            if (!String.IsNullOrEmpty(IMPrestador))
                            {
                                xmlCab += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                            }
                            xmlCab += "</Prestador>";
                            xmlCab += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                            xmlCab += "</ConsultarLoteRpsEnvio>";

                            // Signing again gates the call. A CryptographicException thrown while
                            // signing lands in the 5016 catch, and a 5300 result leads to the same
                            // 5000/5018 classification as before.
                            msgDados = Assinar(xmlCab, "", "", nomeCertificado, out cResultado, out msgResultado);
                            if (cResultado == 5300)
                            {
                                RetornoWS = wsTeste.ConsultarLoteRpsV3(xmlns, msgDados);

                                if (String.IsNullOrEmpty(RetornoWS))
                                {
                                    RetornoWS = "";
                                    msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                                    cResultado = 5018;
                                }
                                else
                                {
                                    msgResultado = String.Format(NFSe_Util.Util.M5000);
                                    cResultado = 5000;
                                }
                            }
                        }
                        catch (System.TimeoutException myExc)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                            cResultado = 5015;
                        }
                        catch (System.Security.Cryptography.CryptographicException myExc)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                            cResultado = 5016;
                        }
                        catch (Exception myExc)
                        {
                            msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                        }
                        finally
                        {
                            if (!l_validarhttps)
                            {
                                ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                            }
                        }
                        listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                    }
                }
                #endregion
                #region Ginfes_SJC
                else if (TabMunGINFES_SJC.IndexOf(cMunicipio) > 0)
                {
                    // The WSjoseense proxy serves municipalities in TabMunGINFES_SJC. It receives
                    // an unprefixed version 3 cabecalho and a signed ConsultarLoteRpsEnvio through
                    // ConsultarLoteRpsV3.
                    NFSe_Util.WSjoseense.NotaFiscalSoap wsTeste = new NFSe_Util.WSjoseense.NotaFiscalSoap();

                    wsTeste.Url = l_url;
                    wsTeste.ClientCertificates.Add(certificado);

                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        wsTeste.Proxy = wp;
                    }

                    wsTeste.Timeout = int.Parse(l_xmlns);
                    if (!l_validarhttps)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        // Unlike the Fortaleza header, this cabecalho uses no prefix and declares
                        // the nfse.xsd namespace as default.
                        xmlns = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho versao=\"3\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><versaoDados>3</versaoDados></cabecalho>";

                        String xmlCab;
                        xmlCab = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                        xmlCab += "<ConsultarLoteRpsEnvio xmlns=\"http:/www.abrasf.org.br/nfse.xsd\">";
                        xmlCab += "<Prestador>";
                        xmlCab += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                        if (!String.IsNullOrEmpty(IMPrestador))
                        {
                            xmlCab += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                        }
                        xmlCab += "</Prestador>";
                        xmlCab += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                        xmlCab += "</ConsultarLoteRpsEnvio>";

                        // Assinar's result is the message actually sent, with empty tag and
                        // attribute arguments. Any result other than 5300 leaves RetornoWS empty
                        // and keeps the signing error as the outcome.
                        msgDados = Assinar(xmlCab, "", "", nomeCertificado, out cResultado, out msgResultado);
                        if (cResultado == 5300)
                        {
                            RetornoWS = wsTeste.ConsultarLoteRpsV3(xmlns, msgDados);

                            if (String.IsNullOrEmpty(RetornoWS))
                            {
                                RetornoWS = "";
                                msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                                cResultado = 5018;
                            }
                            else
                            {
                                msgResultado = String.Format(NFSe_Util.Util.M5000);
                                cResultado = 5000;
                            }
                        }
                    }
                    catch (System.TimeoutException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                        cResultado = 5016;
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                    }
                    finally
                    {
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                }
                #endregion
                #region GINFES
                else if (TabMunGINFES.IndexOf(cMunicipio) > 0)
                {
                    // This uses the same environment split as Fortaleza: tipoAmbiente 2 uses
                    // WSGinfes, anything else WSGinfesProd. The Fortaleza code is tested first, so
                    // it is routed there even if this table also lists it.
                    if (tipoAmbiente == 2)
                    {
                        NFSe_Util.WSGinfes.ServiceGinfesImplService wsTeste = new NFSe_Util.WSGinfes.ServiceGinfesImplService();

                        wsTeste.Url = l_url;
                        wsTeste.ClientCertificates.Add(certificado);

                        if (!String.IsNullOrEmpty(proxy))
                        {
                            WebProxy wp = new WebProxy(proxy, true);

                            if (!String.IsNullOrEmpty(usuario))
                            {
                                wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                            }
                            wsTeste.Proxy = wp;
                        }

                        wsTeste.Timeout = int.Parse(l_xmlns);
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                        }
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        try
                        {
                            // The header and request here are identical to the Fortaleza ones.
                            // Only the proxy type, chosen by tipoAmbiente, and the table that
                            // routes here differ.
                            xmlns = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";

                            String xmlCab;
                            xmlCab = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                            xmlCab += "<ConsultarLoteRpsEnvio xmlns:tipos=\"http://www.ginfes.com.br/tipos_v03.xsd\" xmlns=\"http://www.ginfes.com.br/servico_consultar_lote_rps_envio_v03.xsd\">";
                            xmlCab += "<Prestador>";
                            xmlCab += "<tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                            if (!String.IsNullOrEmpty(IMPrestador))
                            {
                                xmlCab += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                            }
                            xmlCab += "</Prestador>";
                            xmlCab += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                            xmlCab += "</ConsultarLoteRpsEnvio>";

                            msgDados = Assinar(xmlCab, "", "", nomeCertificado, out cResultado, out msgResultado);
                            if (cResultado == 5300)
                            {
                                RetornoWS = wsTeste.ConsultarLoteRpsV3(xmlns, msgDados);

                                if (String.IsNullOrEmpty(RetornoWS))
                                {
                                    RetornoWS = "";
                                    msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                                    cResultado = 5018;
                                }
                                else
                                {
                                    msgResultado = String.Format(NFSe_Util.Util.M5000);
                                    cResultado = 5000;
                                }
                            }
                        }
                        catch (System.TimeoutException myExc)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                            cResultado = 5015;
                        }
                        catch (System.Security.Cryptography.CryptographicException myExc)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                            cResultado = 5016;
                        }
                        catch (Exception myExc)
                        {
                            msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                        }
                        finally
                        {
                            if (!l_validarhttps)
                            {
                                ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                            }
                        }
                        listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                    }
                    else
                    {
                        // This is the counterpart for any tipoAmbiente other than 2. It sends the
                        // same signed request through the WSGinfesProd proxy class.
                        NFSe_Util.WSGinfesProd.ServiceGinfesImplService wsTeste = new NFSe_Util.WSGinfesProd.ServiceGinfesImplService();

                        wsTeste.Url = l_url;
                        wsTeste.ClientCertificates.Add(certificado);

                        if (!String.IsNullOrEmpty(proxy))
                        {
                            WebProxy wp = new WebProxy(proxy, true);

                            if (!String.IsNullOrEmpty(usuario))
                            {
                                wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                            }
                            wsTeste.Proxy = wp;
                        }

                        wsTeste.Timeout = int.Parse(l_xmlns);
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                        }
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        try
                        {
                            xmlns = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";

                            String xmlCab;
                            xmlCab = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                            xmlCab += "<ConsultarLoteRpsEnvio xmlns:tipos=\"http://www.ginfes.com.br/tipos_v03.xsd\" xmlns=\"http://www.ginfes.com.br/servico_consultar_lote_rps_envio_v03.xsd\">";
                            xmlCab += "<Prestador>";
                            xmlCab += "<tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                            if (!String.IsNullOrEmpty(IMPrestador))
                            {
                                xmlCab += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                            }
                            xmlCab += "</Prestador>";
                            xmlCab += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                            xmlCab += "</ConsultarLoteRpsEnvio>";

                            msgDados = Assinar(xmlCab, "", "", nomeCertificado, out cResultado, out msgResultado);
                            if (cResultado == 5300)
                            {
                                RetornoWS = wsTeste.ConsultarLoteRpsV3(xmlns, msgDados);

                                if (String.IsNullOrEmpty(RetornoWS))
                                {
                                    RetornoWS = "";
                                    msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                                    cResultado = 5018;
                                }
                                else
                                {
                                    msgResultado = String.Format(NFSe_Util.Util.M5000);
                                    cResultado = 5000;
                                }
                            }
                        }
                        catch (System.TimeoutException myExc)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                            cResultado = 5015;
                        }
                        catch (System.Security.Cryptography.CryptographicException myExc)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                            cResultado = 5016;
                        }
                        catch (Exception myExc)
                        {
                            msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                        }
                        finally
                        {
                            if (!l_validarhttps)
                            {
                                ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                            }
                        }
                        listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                    }
                }
                #endregion
                #region Curitiba
                else if (cMunicipio == "4106902")  //Curitiba
                {
                    // Curitiba's proxy exposes a single RecepcionarXml entry point. The operation
                    // is chosen by its first string argument, "ConsultarLoteRps", and the unsigned
                    // request is the second argument.
                    NFSe_Util.WSCuritiba.WSNFSeV1001 wsTeste = new NFSe_Util.WSCuritiba.WSNFSeV1001();

                    wsTeste.Url = l_url;
                    wsTeste.ClientCertificates.Add(certificado);

                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        wsTeste.Proxy = wp;
                    }

                    wsTeste.Timeout = int.Parse(l_xmlns);
                    if (!l_validarhttps)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                        // The request uses Curitiba's own nfse.xsd namespace as default, so every
                        // child element inherits it without a prefix.
                        msgDados += "<ConsultarLoteRpsEnvio xmlns=\"http://isscuritiba.curitiba.pr.gov.br/iss/nfse.xsd\">";
                        msgDados += "<Prestador>";
                        msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                        if (!String.IsNullOrEmpty(IMPrestador))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                        }
                        msgDados += "</Prestador>";
                        msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                        msgDados += "</ConsultarLoteRpsEnvio>";

                        RetornoWS = wsTeste.RecepcionarXml("ConsultarLoteRps", msgDados);

                        if (String.IsNullOrEmpty(RetornoWS))
                        {
                            RetornoWS = "";
                            msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                        cResultado = 5016;
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                    }
                    finally
                    {
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                }
                #endregion
                #region São Paulo
                else if (cMunicipio == "3550308")  //São Paulo
                {
                    // São Paulo queries by lot number instead of an ABRASF protocol. The request
                    // is a signed PedidoConsultaLote, and the version number travels both inside
                    // the XML and as the first argument of ConsultaLote.
                    NFSe_Util.WSPaulista.LoteNFe wsTeste = new NFSe_Util.WSPaulista.LoteNFe();

                    wsTeste.Url = l_url;
                    wsTeste.ClientCertificates.Add(certificado);

                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        wsTeste.Proxy = wp;
                    }

                    wsTeste.Timeout = int.Parse(l_xmlns);
                    if (!l_validarhttps)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        // The Cabecalho takes the trimmed versao as its Versao attribute and
                        // protocolo as NumeroLote. The sender is always tagged as a CNPJ inside
                        // CPFCNPJRemetente. Only the root carries the p1 prefix.
                        String xmlX = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><p1:PedidoConsultaLote xmlns:p1=\"http://www.prefeitura.sp.gov.br/nfe\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">";
                        xmlX += "<Cabecalho Versao=\"" + versao.Trim() + "\">";
                        xmlX += "<CPFCNPJRemetente><CNPJ>" + CNPJPrestador.Trim() + "</CNPJ></CPFCNPJRemetente>";
                        xmlX += "<NumeroLote>" + protocolo.Trim() + "</NumeroLote>";
                        xmlX += "</Cabecalho></p1:PedidoConsultaLote>";

                        // If signing does not return 5300, the method returns an empty string from
                        // inside the try. The finally still runs and removes ignoreCertCallback.
                        // listaMensagemRetorno stays empty because the statement after the try
                        // block is skipped.
                        msgDados = Assinar(xmlX, "", "", nomeCertificado, out cResultado, out msgResultado);
                        if (cResultado != 5300)
                            return "";

                        // int.Parse(versao) is evaluated inside the try, so a non-numeric version
                        // ends in the general catch through trataConectividade rather than
                        // escaping. For versao "1" the call passes the integer 1 alongside the
                        // signed XML.
                        RetornoWS = wsTeste.ConsultaLote(int.Parse(versao), msgDados);

                        if (String.IsNullOrEmpty(RetornoWS))
                        {
                            RetornoWS = "";
                            msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                        cResultado = 5016;
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                    }
                    finally
                    {
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                }
                #endregion
                #region Blumenau
                else if (cMunicipio == "4202404")  //Blumenau
                {
                    // Blumenau uses the same PedidoConsultaLote layout, signing and early return
                    // as São Paulo, with its own p1 namespace and proxy class.
                    NFSe_Util.WSBlu.LoteNFe wsTeste = new NFSe_Util.WSBlu.LoteNFe();

                    wsTeste.Url = l_url;
                    wsTeste.ClientCertificates.Add(certificado);

                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        wsTeste.Proxy = wp;
                    }

                    wsTeste.Timeout = int.Parse(l_xmlns);
                    if (!l_validarhttps)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        String xmlX = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><p1:PedidoConsultaLote xmlns:p1=\"http://nfse.blumenau.sc.gov.br\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">";
                        xmlX += "<Cabecalho Versao=\"" + versao.Trim() + "\">";
                        xmlX += "<CPFCNPJRemetente><CNPJ>" + CNPJPrestador.Trim() + "</CNPJ></CPFCNPJRemetente>";
                        xmlX += "<NumeroLote>" + protocolo.Trim() + "</NumeroLote>";
                        xmlX += "</Cabecalho></p1:PedidoConsultaLote>";

                        // As in the São Paulo branch, a failed signature returns an empty string
                        // immediately. The finally unregisters the callback, and no message list
                        // is built.
                        msgDados = Assinar(xmlX, "", "", nomeCertificado, out cResultado, out msgResultado);
                        if (cResultado != 5300)
                            return "";

                        RetornoWS = wsTeste.ConsultaLote(int.Parse(versao), msgDados);

                        if (String.IsNullOrEmpty(RetornoWS))
                        {
                            RetornoWS = "";
                            msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                        cResultado = 5016;
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                    }
                    finally
                    {
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                }
                #endregion
                #region Recife
                else if (cMunicipio == "2611606")  //Recife
                {
                    // Recife sends an unsigned request in the abrasf.org.br ABRASF namespace
                    // through Nfse_v01.ConsultarLoteRps. The message is assembled from
                    // concatenated expressions, with the optional InscricaoMunicipal in between.
                    NFSe_Util.WSRecife.Nfse_v01 wsTeste = new NFSe_Util.WSRecife.Nfse_v01();

                    wsTeste.Url = l_url;
                    wsTeste.ClientCertificates.Add(certificado);

                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        wsTeste.Proxy = wp;
                    }

                    wsTeste.Timeout = int.Parse(l_xmlns);
                    if (!l_validarhttps)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        // The XML declaration and the default namespace are part of the string
                        // handed to the proxy. The proxy receives the data message only, with no
                        // header argument.
                        msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                                   "<ConsultarLoteRpsEnvio  xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">" +
                                   "<Prestador>" +
                                   "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                        if (!String.IsNullOrEmpty(IMPrestador))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                        }
                        msgDados += "</Prestador>" +
                                    "<Protocolo>" + protocolo.Trim() + "</Protocolo>" +
                                    "</ConsultarLoteRpsEnvio>";

                        RetornoWS = wsTeste.ConsultarLoteRps(msgDados);

                        if (String.IsNullOrEmpty(RetornoWS))
                        {
                            RetornoWS = "";
                            msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                        cResultado = 5016;
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                    }
                    finally
                    {
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                }
                #endregion
                #region Tiplan
                else if (TabMunTiplan.IndexOf(cMunicipio) > 0)
                {
                    // Tiplan differs from the Recife branch only in the proxy class. The request
                    // text built below is identical.
                    NFSe_Util.WSTiplan.Nfse wsTeste = new NFSe_Util.WSTiplan.Nfse();

                    wsTeste.Url = l_url;
                    wsTeste.ClientCertificates.Add(certificado);

                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        wsTeste.Proxy = wp;
                    }

                    wsTeste.Timeout = int.Parse(l_xmlns);
                    if (!l_validarhttps)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                                   "<ConsultarLoteRpsEnvio  xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">" +
                                   "<Prestador>" +
                                   "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                        if (!String.IsNullOrEmpty(IMPrestador))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                        }
                        msgDados += "</Prestador>" +
                                    "<Protocolo>" + protocolo.Trim() + "</Protocolo>" +
                                    "</ConsultarLoteRpsEnvio>";

                        RetornoWS = wsTeste.ConsultarLoteRps(msgDados);

                        if (String.IsNullOrEmpty(RetornoWS))
                        {
                            RetornoWS = "";
                            msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                        cResultado = 5016;
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                    }
                    finally
                    {
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                }
                #endregion
                #region WebISS
                else if (TabMunWebISS.IndexOf(cMunicipio) > 0)
                {
                    // WebISS passes a version 1.00 cabecalho as the first argument, like the
                    // PortoBH branch, but leaves Expect100Continue and the connection limit
                    // unchanged.
                    NFSe_Util.WSWebISS.NfseServices wsTeste = new NFSe_Util.WSWebISS.NfseServices();

                    wsTeste.Url = l_url;
                    wsTeste.ClientCertificates.Add(certificado);

                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        wsTeste.Proxy = wp;
                    }

                    wsTeste.Timeout = int.Parse(l_xmlns);
                    if (!l_validarhttps)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        xmlns = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"1.00\"><versaoDados>1.00</versaoDados></cabecalho>";

                        // The request places every element in the nfse.xsd default namespace, and
                        // InscricaoMunicipal appears only for a non-empty IMPrestador.
                        msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                   "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                                   "<Prestador>" +
                                   "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                        if (!String.IsNullOrEmpty(IMPrestador))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                        }
                        msgDados += "</Prestador>" +
                                    "<Protocolo>" + protocolo.Trim() + "</Protocolo>" +
                                    "</ConsultarLoteRpsEnvio>";

                        RetornoWS = wsTeste.ConsultarLoteRps(xmlns, msgDados);

                        if (String.IsNullOrEmpty(RetornoWS))
                        {
                            RetornoWS = "";
                            msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                        cResultado = 5016;
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                    }
                    finally
                    {
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                }
                #endregion
                #region SIAT
                else if (cMunicipio == "1501402")
                {
                    // This branch is entered only for one exact municipality code and uses the
                    // SIAT LoteRpsService proxy. Its request carries a numeric CodCidade rather
                    // than a municipality registration.
                    NFSe_Util.SIAT.LoteRpsService wsTeste = new NFSe_Util.SIAT.LoteRpsService();

                    wsTeste.Url = l_url;
                    wsTeste.ClientCertificates.Add(certificado);

                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        wsTeste.Proxy = wp;
                    }

                    wsTeste.Timeout = int.Parse(l_xmlns);
                    if (!l_validarhttps)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }

                    // CodCidade is taken from this chain keyed on cMunicipio. A code that is not
                    // listed falls back to "9999".
                    String cidade;

                    if (cMunicipio == "1501402")
                    {
                        cidade = "427";
                    }
                    else if (cMunicipio == "2211001")
                    {
                        cidade = "1219"; //Teresina
                    }
                    else if (cMunicipio == "3509502")
                    {
                        cidade = "6291"; //Campinas
                    }
                    else if (cMunicipio == "5002704")
                    {
                        cidade = "9051"; //Campo Grande
                    }
                    else if (cMunicipio == "3170206")
                    {
                        cidade = "5403"; //Uberlandia
                    }
                    else if (cMunicipio == "3303500")
                    {
                        cidade = "5869"; //Nova Iguacu
                    }
                    else if (cMunicipio == "2111300")
                    {
                        cidade = "921"; //Sao Luis
                    }
                    else if (cMunicipio == "3552205")
                    {
                        cidade = "7145"; //Sorocaba
                    }
                    else
                    {
                        cidade = "9999";
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        // The request header carries CodCidade, the sender CNPJ, the version and
                        // the protocol as NumeroLote, in the lote namespace, with the tipos and
                        // xsi prefixes declared. The XML declaration names ISO-8859-1, and nothing
                        // is signed.
                        msgDados = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\" ?>";
                        msgDados += "<ns1:ReqConsultaLote xmlns:ns1=\"http://localhost:8080/WsNFe2/lote\" xmlns:tipos=\"http://localhost:8080/WsNFe2/tp\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://localhost:8080/WsNFe2/lote http://localhost:8080/WsNFe2/xsd/ReqConsultaLote.xsd\">";
                        msgDados += "<Cabecalho>";
                        msgDados += "<CodCidade>" + cidade + "</CodCidade>";
                        msgDados += "<CPFCNPJRemetente>" + CNPJPrestador.Trim() + "</CPFCNPJRemetente>";
                        msgDados += "<Versao>" + versao.Trim() + "</Versao>";
                        msgDados += "<NumeroLote>" + protocolo.Trim() + "</NumeroLote>";
                        msgDados += "</Cabecalho>";
                        msgDados += "</ns1:ReqConsultaLote>";

                        // consultarLote receives the whole request string as its only argument.
                        // The reply is then classified as 5000 or 5018 like the other proxy
                        // branches.
                        RetornoWS = wsTeste.consultarLote(msgDados);

                        if (String.IsNullOrEmpty(RetornoWS))
                        {
                            RetornoWS = "";
                            msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                        cResultado = 5016;
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                    }
                    finally
                    {
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // pegaListaMensagemRetorno2 reads this reply format instead of
                    // pegaListaMensagemRetorno.
                    listaMensagemRetorno = pegaListaMensagemRetorno2(RetornoWS);
                }
                #endregion
                #region DFS
                else if (TabMunDFS.IndexOf(cMunicipio) > 0)
                {
                    // This branch sends the same request as the SIAT branch through the WSDSF
                    // proxy, for municipalities found in TabMunDFS. The message list is extracted
                    // with the same pegaListaMensagemRetorno2.
                    NFSe_Util.WSDSF.LoteRpsService wsTeste = new NFSe_Util.WSDSF.LoteRpsService();

                    wsTeste.Url = l_url;
                    wsTeste.ClientCertificates.Add(certificado);

                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        wsTeste.Proxy = wp;
                    }

                    wsTeste.Timeout = int.Parse(l_xmlns);
                    if (!l_validarhttps)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    // This is the same CodCidade mapping as in the SIAT branch, with "9999" for
                    // any code that is not listed.
                    String cidade;

                    if (cMunicipio == "1501402")
                    {
                        cidade = "427";
                    }
                    else if (cMunicipio == "2211001")
                    {
                        cidade = "1219"; //Teresina
                    }
                    else if (cMunicipio == "3509502")
                    {
                        cidade = "6291"; //Campinas
                    }
                    else if (cMunicipio == "5002704")
                    {
                        cidade = "9051"; //Campo Grande
                    }
                    else if (cMunicipio == "3170206")
                    {
                        cidade = "5403"; //Uberlandia
                    }
                    else if (cMunicipio == "3303500")
                    {
                        cidade = "5869"; //Nova Iguacu
                    }
                    else if (cMunicipio == "2111300")
                    {
                        cidade = "921"; //Sao Luis
                    }
                    else if (cMunicipio == "3552205")
                    {
                        cidade = "7145"; //Sorocaba
                    }
                    else
                    {
                        cidade = "9999";
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        msgDados = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\" ?>";
                        msgDados += "<ns1:ReqConsultaLote xmlns:ns1=\"http://localhost:8080/WsNFe2/lote\" xmlns:tipos=\"http://localhost:8080/WsNFe2/tp\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://localhost:8080/WsNFe2/lote http://localhost:8080/WsNFe2/xsd/ReqConsultaLote.xsd\">";
                        msgDados += "<Cabecalho>";
                        msgDados += "<CodCidade>" + cidade + "</CodCidade>";
                        msgDados += "<CPFCNPJRemetente>" + CNPJPrestador.Trim() + "</CPFCNPJRemetente>";
                        msgDados += "<Versao>" + versao.Trim() + "</Versao>";
                        msgDados += "<NumeroLote>" + protocolo.Trim() + "</NumeroLote>";
                        msgDados += "</Cabecalho>";
                        msgDados += "</ns1:ReqConsultaLote>";

                        RetornoWS = wsTeste.consultarLote(msgDados);

                        if (String.IsNullOrEmpty(RetornoWS))
                        {
                            RetornoWS = "";
                            msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                        cResultado = 5016;
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                    }
                    finally
                    {
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    listaMensagemRetorno = pegaListaMensagemRetorno2(RetornoWS);
                }
                #endregion
                #region DSF
                else if (TabMunDSF.IndexOf(cMunicipio) > 0)
                {
                    // TabMunDSF municipalities are called without a generated proxy. The request
                    // is embedded as a string in an RPC-style envelope and posted with
                    // chamaWSHTTP, which does not receive certificado. Only the one listed code
                    // maps to its own CodCidade; others use "9999".
                    String cidade;

                    if (cMunicipio == "5003207")
                    {
                        cidade = "9063";
                    }
                    else
                    {
                        cidade = "9999";
                    }
                    // The inner request repeats the SIAT layout, namespaces and ISO-8859-1
                    // declaration, differing only in the CodCidade value.
                    msgDados = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\" ?>";
                    msgDados += "<ns1:ReqConsultaLote xmlns:ns1=\"http://localhost:8080/WsNFe2/lote\" xmlns:tipos=\"http://localhost:8080/WsNFe2/tp\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://localhost:8080/WsNFe2/lote http://localhost:8080/WsNFe2/xsd/ReqConsultaLote.xsd\">";
                    msgDados += "<Cabecalho>";
                    msgDados += "<CodCidade>" + cidade + "</CodCidade>";
                    msgDados += "<CPFCNPJRemetente>" + CNPJPrestador.Trim() + "</CPFCNPJRemetente>";
                    msgDados += "<Versao>" + versao.Trim() + "</Versao>";
                    msgDados += "<NumeroLote>" + protocolo.Trim() + "</NumeroLote>";
                    msgDados += "</Cabecalho>";
                    msgDados += "</ns1:ReqConsultaLote>";

                    String xml = "";
                    xml += "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Header/><soapenv:Body>";
                    xml += "<def:consultarLote xsi:type=\"def:consultarLote\" xmlns:def=\"http://DefaultNamespace\"><mensagemXml xsi:type=\"xsd:string\">";
                    // trataEscape turns the inner request into the text content of mensagemXml,
                    // whose xsi:type is xsd:string, so its markup travels as a string and not as
                    // child elements. msgDados keeps the unescaped request for the caller.
                    xml += trataEscape(msgDados);
                    xml += "</mensagemXml></def:consultarLote>";
                    xml += "</soapenv:Body></soapenv:Envelope>";

                    String SOAPAction = "";

                    try
                    {
                        // Errors thrown by chamaWSHTTP become 5020; otherwise the result code and
                        // message come from chamaWSHTTP itself. This branch does not register
                        // ignoreCertCallback or change any ServicePointManager setting.
                        RetornoWS = chamaWSHTTP(l_xmlns, xml, l_url, SOAPAction, proxy, usuario, senha, out cResultado, out msgResultado);
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5020, myExc.Message);
                        cResultado = 5020;
                    }

                    // extraiRespostaTXT takes the content of consultarLoteReturn out of the reply
                    // before pegaListaMensagemRetorno2 reads the message list from it.
                    RetornoWS = extraiRespostaTXT(RetornoWS, "consultarLoteReturn");
                    listaMensagemRetorno = pegaListaMensagemRetorno2(RetornoWS);
                }
                #endregion
                #region Abaco
                else if (TabMunAbaco.IndexOf(cMunicipio) > 0)
                {
                    // Abaco's generated proxy is called through Execute, which takes a cabecalho
                    // and the data message.
                    NFSe_Util.WSAbacoConsultaLoteRPS.ConsultarLoteRps wsTeste = new NFSe_Util.WSAbacoConsultaLoteRPS.ConsultarLoteRps();

                    wsTeste.Url = l_url;
                    wsTeste.ClientCertificates.Add(certificado);

                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        wsTeste.Proxy = wp;
                    }

                    wsTeste.Timeout = int.Parse(l_xmlns);
                    // Expect100Continue is switched off process-wide before the call, so request
                    // bodies are sent without first waiting for an HTTP 100 response. The setting
                    // stays off for later requests until another branch, such as PortoBH, turns it
                    // back on.
                    System.Net.ServicePointManager.Expect100Continue = false;
                    if (!l_validarhttps)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        // The cabecalho uses the e-nfs.com.br namespace, with versao 201001 and
                        // versaoDados V2010. The request uses the same namespace as default.
                        xmlns = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecalho xmlns=\"http://www.e-nfs.com.br\" versao=\"201001\"><versaoDados>V2010</versaoDados></cabecalho>";

                        msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                   "<ConsultarLoteRpsEnvio  xmlns=\"http://www.e-nfs.com.br\">" +
                                   "<Prestador>" +
                                   "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                        if (!String.IsNullOrEmpty(IMPrestador))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                        }
                        msgDados += "</Prestador>" +
                                    "<Protocolo>" + protocolo.Trim() + "</Protocolo>" +
                                    "</ConsultarLoteRpsEnvio>";

                        RetornoWS = wsTeste.Execute(xmlns, msgDados);

                        if (String.IsNullOrEmpty(RetornoWS))
                        {
                            RetornoWS = "";
                            msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                        cResultado = 5016;
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                    }
                    finally
                    {
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                }
                #endregion
                #region Betha
                else if (TabMunBetha.IndexOf(cMunicipio) > 0)
                {
                    // Betha, ISSIntel, FISS-LEX, Sistemas4R and Directa post a hand-built
                    // HttpWebRequest and return from inside their own branch. Here only the root
                    // has the e prefix bound to Betha's namespace, and its children have no prefix
                    // and no default namespace, so they belong to no namespace.
                    msgDados =
                        "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                        "<e:ConsultarLoteRpsEnvio xmlns:e=\"http://www.betha.com.br/e-nota-contribuinte-ws\">" +
                        "<Prestador>" +
                        "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!String.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados +=
                        "</Prestador>" +
                        "<Protocolo>" + protocolo.Trim() + "</Protocolo>" +
                        "</e:ConsultarLoteRpsEnvio>";

                    // msgDados passes through eliminaDecXML before it is placed inside
                    // soapenv:Body. A second XML declaration there would not be well-formed, and
                    // the envelope is parsed by XmlDocument before sending.
                    String xmlEnvio = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\"><soapenv:Header/><soapenv:Body>" + eliminaDecXML(msgDados) + "</soapenv:Body></soapenv:Envelope>";

                    // The caller receives the whole envelope in msgDados, not just the inner
                    // request.
                    msgDados = xmlEnvio;

                    String url = "http://asepbthlinus002.betha.com.br/e-nota-contribuinte-test-ws/recepcionarLoteRps"; //homologação;
                    url = l_url;
                    String SOAPAction = "\"\"";
                    try
                    {
                        // Loading the envelope into an XmlDocument checks that it is well-formed
                        // before any connection is opened. A parse error lands in the outer catch
                        // as 5020. The bytes sent are the UTF-8 encoding of the document's
                        // OuterXml.
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(xmlEnvio);

                        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                        // SOAPAction is sent as an empty quoted string. The request is a POST with
                        // content type text/xml in UTF-8, and the client certificate from
                        // buscaCertNome is attached.
                        req.Headers.Add("SOAPAction", SOAPAction);
                        req.ContentType = "text/xml;charset=\"utf-8\"";
                        req.Accept = "text/xml";
                        req.Method = "POST";
                        req.ClientCertificates.Add(certificado);

                        if (!String.IsNullOrEmpty(proxy))
                        {
                            WebProxy wp = new WebProxy(proxy, true);

                            if (!String.IsNullOrEmpty(usuario))
                            {
                                wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                            }
                            req.Proxy = wp;
                        }

                        // HttpWebRequest.Timeout is in milliseconds. This int.Parse sits inside
                        // the outer try, so non-numeric timeout text yields 5020 here instead of
                        // escaping as it does in the proxy branches.
                        req.Timeout = int.Parse(l_xmlns);
                        System.Net.ServicePointManager.Expect100Continue = false;
                        // The callback is registered inside the outer try, and the inner finally
                        // below is what removes it.
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                        }
                        try
                        {
                            // ContentLength must be the UTF-8 byte count, not the character count.
                            // For "ção" that is 5 bytes for 3 characters, which is why the length
                            // is taken from docBytes.
                            Byte[] docBytes = System.Text.Encoding.UTF8.GetBytes(doc.OuterXml);

                            req.ContentLength = docBytes.Length;
                            Stream oRequestStream = req.GetRequestStream();
                            oRequestStream.Write(docBytes, 0, docBytes.Length);
                            oRequestStream.Close();

                            HttpWebResponse resp = null;
                            Stream oResponseStream = null;
                            XmlDocument resultDoc = new XmlDocument();
                            String Msg = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";
                            // A WebException that carries an HTTP response, such as a 500 with a
                            // SOAP fault, still supplies that response, so its body is parsed like
                            // a success. Without a response, resp stays null and Msg keeps the
                            // no-response placeholder.
                            try
                            {
                                resp = (HttpWebResponse)req.GetResponse();
                            }
                            catch (WebException e)
                            {
                                resp = (HttpWebResponse)e.Response;
                            }

                            if (resp != null)
                            {
                                oResponseStream = resp.GetResponseStream();
                                int porta = 0;
                                Byte[] buffer = null;
                                ArrayList _tbl = new ArrayList();
                                // The body is read one byte at a time into an ArrayList until end
                                // of stream or until 1,024,000 bytes, with porta counting the
                                // bytes. A 2,000,000-byte reply stops at 1,024,000 and is replaced
                                // by the "larger than 1MB" placeholder. Because the test uses >=,
                                // a reply of exactly 1,024,000 bytes is handled the same way.
                                Int32 _bbytes = oResponseStream.ReadByte();

                                while (_bbytes != -1 && porta < 1024000)
                                {
                                    _tbl.Add((Byte)_bbytes);
                                    porta++;
                                    _bbytes = oResponseStream.ReadByte();
                                }
                                oResponseStream.Close();

                                buffer = (Byte[])_tbl.ToArray(typeof(Byte));

                                if (porta >= 1024000)
                                {
                                    resultDoc.LoadXml("<mensagemDLL>retorno maior que 1MB</mensagemDLL>");
                                }
                                else
                                {
                                    // The bytes are decoded as UTF-8 and must form well-formed
                                    // XML. Otherwise the XmlException reaches the inner general
                                    // catch and trataConectividade.
                                    resultDoc.LoadXml(System.Text.Encoding.UTF8.GetString(buffer, (Int32)0, porta));
                                }
                                Msg = resultDoc.OuterXml;
                            }

                            XmlDocument doc1 = new XmlDocument();
                            try
                            {
                                // GetElementsByTagName matches the qualified name, so the response
                                // element must appear unprefixed. The first match is returned with
                                // a UTF-8 declaration prepended, as 5000. With no match, the whole
                                // reply is returned as 5018, and a Msg that fails to parse gives
                                // 5017.
                                doc1.LoadXml(Msg);

                                if (doc1.GetElementsByTagName("ConsultarLoteRpsResposta").Count > 0)
                                {
                                    XmlNodeList docLote = doc1.GetElementsByTagName("ConsultarLoteRpsResposta");

                                    RetornoWS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + docLote[0].OuterXml;
                                    msgResultado = String.Format(NFSe_Util.Util.M5000);
                                    cResultado = 5000;
                                }
                                else
                                {
                                    RetornoWS = Msg;
                                    msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                                    cResultado = 5018;
                                }
                            }
                            catch (Exception myExc1)
                            {
                                RetornoWS = Msg;
                                msgResultado = String.Format(NFSe_Util.Util.M5017, myExc1.Message);
                                cResultado = 5017;
                            }
                        }
                        catch (System.TimeoutException myExc)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                            cResultado = 5015;
                        }
                        catch (System.Security.Cryptography.CryptographicException myExc)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                            cResultado = 5016;
                        }
                        catch (Exception myExc)
                        {
                            msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                        }
                        finally
                        {
                            if (!l_validarhttps)
                            {
                                ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                            }
                        }
                        // This runs after the inner try completes, whatever its outcome, so the
                        // message list reflects the final RetornoWS.
                        listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5020, myExc.Message);
                        cResultado = 5020;
                    }

                    // Betha returns here directly with whatever RetornoWS holds, so the later
                    // shared return is not reached from this branch.
                    return RetornoWS;
                }
                #endregion
                #region ISSIntel
                else if (TabMunISSIntel.IndexOf(cMunicipio) > 0)
                {
                    // The ISSIntel request puts ConsultarLoteRpsEnvio in no namespace. It is
                    // wrapped in urn:ConsultarLoteRps, whose prefix the envelope binds.
                    msgDados =
                        "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                        "<ConsultarLoteRpsEnvio>" +
                        "<Prestador>" +
                        "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!String.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados +=
                        "</Prestador>" +
                        "<Protocolo>" + protocolo.Trim() + "</Protocolo>" +
                        "</ConsultarLoteRpsEnvio>";

                    String xmlEnvio = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:urn=\"urn:seriorsIssIntel\"><soapenv:Header/><soapenv:Body><urn:ConsultarLoteRps>" + eliminaDecXML(msgDados) + "</urn:ConsultarLoteRps></soapenv:Body></soapenv:Envelope>";

                    msgDados = xmlEnvio;

                    String url = "https://serio-rs.staging-issintel.com/webservices/abrasf/api"; //homologação;
                    url = l_url;
                    // SOAPAction is the trimmed endpoint followed by "/ConsultarLoteRps", wrapped
                    // in double quotes, so it changes whenever SelURL returns a different l_url.
                    String SOAPAction = "\"" + url.Trim() + "/ConsultarLoteRps\"";
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(xmlEnvio);

                        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                        req.Headers.Add("SOAPAction", SOAPAction);
                        req.ContentType = "text/xml;charset=\"utf-8\"";
                        req.Accept = "text/xml";
                        req.Method = "POST";
                        req.ClientCertificates.Add(certificado);

                        if (!String.IsNullOrEmpty(proxy))
                        {
                            WebProxy wp = new WebProxy(proxy, true);

                            if (!String.IsNullOrEmpty(usuario))
                            {
                                wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                            }
                            req.Proxy = wp;
                        }

                        // As in the Betha branch, the timeout is parsed inside the outer try, and
                        // a failure there becomes 5020.
                        req.Timeout = int.Parse(l_xmlns);
                        System.Net.ServicePointManager.Expect100Continue = false;
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                        }
                        try
                        {
                            Byte[] docBytes = System.Text.Encoding.UTF8.GetBytes(doc.OuterXml);

                            req.ContentLength = docBytes.Length;
                            Stream oRequestStream = req.GetRequestStream();
                            oRequestStream.Write(docBytes, 0, docBytes.Length);
                            oRequestStream.Close();

                            HttpWebResponse resp = null;
                            Stream oResponseStream = null;
                            XmlDocument resultDoc = new XmlDocument();
                            String Msg = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";
                            try
                            {
                                resp = (HttpWebResponse)req.GetResponse();
                            }
                            catch (WebException e)
                            {
                                resp = (HttpWebResponse)e.Response;
                            }

                            if (resp != null)
                            {
                                oResponseStream = resp.GetResponseStream();
                                int porta = 0;
                                Byte[] buffer = null;
                                ArrayList _tbl = new ArrayList();
                                Int32 _bbytes = oResponseStream.ReadByte();

                                while (_bbytes != -1 && porta < 1024000)
                                {
                                    _tbl.Add((Byte)_bbytes);
                                    porta++;
                                    _bbytes = oResponseStream.ReadByte();
                                }
                                oResponseStream.Close();

                                buffer = (Byte[])_tbl.ToArray(typeof(Byte));

                                if (porta >= 1024000)
                                {
                                    resultDoc.LoadXml("<mensagemDLL>retorno maior que 1MB</mensagemDLL>");
                                    // The oversize placeholder is serialised through resultDoc and
                                    // then reaches the tag search below, which finds no response
                                    // element and reports 5018.
                                    Msg = resultDoc.OuterXml;
                                }
                                else
                                {
                                    // The reply is decoded twice, and the shorter text wins, with
                                    // ties going to Encoding.Default. When Encoding.Default is a
                                    // single-byte code page, UTF-8 bytes C3 A3 give two characters
                                    // there but one ("ã") in UTF-8, so UTF-8 is chosen. A lone
                                    // Latin-1 byte E3 gives one character either way, so the
                                    // Default decoding is kept.
                                    String RetornoX = System.Text.Encoding.Default.GetString(buffer, (Int32)0, porta);
                                    String RetornoX2 = System.Text.Encoding.UTF8.GetString(buffer, (Int32)0, porta);
                                    if (RetornoX.Length <= RetornoX2.Length)
                                    {
                                        // ExtSoapBody strips the envelope, and every "ii:"
                                        // substring is then removed. Prefixed elements therefore
                                        // become unprefixed and can match the name-based tag
                                        // search below.
                                        Msg = ExtSoapBody(RetornoX).Replace("ii:", "");
                                    }
                                    else
                                    {
                                        Msg = ExtSoapBody(RetornoX2).Replace("ii:", "");
                                    }
                                }
                            }

                            XmlDocument doc1 = new XmlDocument();
                            try
                            {
                                doc1.LoadXml(Msg);

                                // The search matches the unprefixed element name produced by the
                                // "ii:" removal. The first match is returned with a UTF-8
                                // declaration prepended.
                                if (doc1.GetElementsByTagName("ConsultarLoteRpsResposta").Count > 0)
                                {
                                    XmlNodeList docLote = doc1.GetElementsByTagName("ConsultarLoteRpsResposta");

                                    RetornoWS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + docLote[0].OuterXml;
                                    msgResultado = String.Format(NFSe_Util.Util.M5000);
                                    cResultado = 5000;
                                }
                                else
                                {
                                    RetornoWS = Msg;
                                    msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                                    cResultado = 5018;
                                }
                            }
                            catch (Exception myExc1)
                            {
                                RetornoWS = Msg;
                                msgResultado = String.Format(NFSe_Util.Util.M5017, myExc1.Message);
                                cResultado = 5017;
                            }
                        }
                        catch (System.TimeoutException myExc)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                            cResultado = 5015;
                        }
                        catch (System.Security.Cryptography.CryptographicException myExc)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                            cResultado = 5016;
                        }
                        catch (Exception myExc)
                        {
                            msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                        }
                        finally
                        {
                            if (!l_validarhttps)
                            {
                                ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                            }
                        }

                        // The message list is built from RetornoWS after classification, so it
                        // sees the extracted response element on success or the raw Msg otherwise.
                        listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5020, myExc.Message);
                        cResultado = 5020;
                    }

                    return RetornoWS;
                }

                #endregion
                #region Equiplano
                else if (TabMunEquiplano.IndexOf(cMunicipio) > 0)
                {
                    // Equiplano's proxy takes a version string and a signed request. Its replies
                    // are read by a dedicated pegaListaMensagemRetorno3.
                    NFSe_Util.WSEnfs.Enfs wsTeste = new NFSe_Util.WSEnfs.Enfs();

                    wsTeste.Url = l_url;
                    wsTeste.ClientCertificates.Add(certificado);

                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        wsTeste.Proxy = wp;
                    }

                    wsTeste.Timeout = int.Parse(l_xmlns);
                    if (!l_validarhttps)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        // Here xmlns does not hold a header document but the literal "1", passed
                        // as the first argument of esConsultarLoteRps.
                        xmlns = "1";

                        // idEntidade is always emitted and is filled from IMPrestador.Trim(). A
                        // null IMPrestador throws inside the try and is reported through
                        // trataConectividade. The protocol goes into nrProtocolo, and all child
                        // elements are unprefixed under the es-prefixed root.
                        msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                   "<es:esConsultarLoteRpsEnvio xmlns:es=\"http://www.equiplano.com.br/esnfs\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.equiplano.com.br/enfs esConsultarLoteRpsEnvio_v01.xsd\">" +
                                   "<prestador>" +
                                   "<cnpj>" + CNPJPrestador.Trim() + "</cnpj>" +
                                   "<idEntidade>" + IMPrestador.Trim() + "</idEntidade>" +
                                   "</prestador>" +
                                   "<nrProtocolo>" + protocolo.Trim() + "</nrProtocolo>" +
                                   "</es:esConsultarLoteRpsEnvio>";

                        // The signed XML replaces msgDados, so the caller sees the signed form.
                        // Only a 5300 result from Assinar leads to the network call.
                        msgDados = Assinar(msgDados, "", "", nomeCertificado, out cResultado, out msgResultado);

                        if (cResultado == 5300)
                        {
                            RetornoWS = wsTeste.esConsultarLoteRps(xmlns, msgDados);

                            if (String.IsNullOrEmpty(RetornoWS))
                            {
                                RetornoWS = "";
                                msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                                cResultado = 5018;
                            }
                            else
                            {
                                msgResultado = String.Format(NFSe_Util.Util.M5000);
                                cResultado = 5000;
                            }
                        }
                    }
                    catch (System.TimeoutException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                        cResultado = 5016;
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                    }
                    finally
                    {
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // Equiplano replies are read with pegaListaMensagemRetorno3, not with the
                    // variants the other branches use.
                    listaMensagemRetorno = pegaListaMensagemRetorno3(RetornoWS);
                }
                #endregion
                #region GUARAPARI
                else if ("[3202405-Guarapari/ES][3118601-Contagem/MG][3113404-Caratinga/MG][3511102-Catanduva/SP][3525201-Jarinu/SP][3504008-Assis/SP][3305505-Saquarema/RJ][4313375-Nova Santa Rita/RS][4201307-Araquari/SC][4310207-Ijui/RS][4205902-Gaspar/SC][4118501-Pato Branco/PR][4309407-Guapore/RS][3541505-Presidente Venceslau/SP][3530300-Mirassol/SP]".IndexOf(cMunicipio) > 0)
                {
                    // The municipality list here is an inline literal of bracketed entries. Every
                    // code follows a '[', so IndexOf finds it at a position above zero. The
                    // request below puts ConsultarLoteRpsEnvio in no namespace and is sent
                    // unsigned through basic_INFSEConsultas.
                    NFSe_Util.WSGuarapari.basic_INFSEConsultas wsTeste = new NFSe_Util.WSGuarapari.basic_INFSEConsultas();

                    wsTeste.Url = l_url;
                    wsTeste.ClientCertificates.Add(certificado);

                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        wsTeste.Proxy = wp;
                    }

                    wsTeste.Timeout = int.Parse(l_xmlns);
                    if (!l_validarhttps)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                   "<ConsultarLoteRpsEnvio>" +
                                   "<Prestador>" +
                                   "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                        if (!String.IsNullOrEmpty(IMPrestador))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                        }
                        msgDados += "</Prestador>" +
                                    "<Protocolo>" + protocolo.Trim() + "</Protocolo>" +
                                    "</ConsultarLoteRpsEnvio>";

                        // The proxy's ConsultarLoteRps receives only the data message. The reply
                        // is classified as 5000 or 5018 like the other proxy branches.
                        RetornoWS = wsTeste.ConsultarLoteRps(msgDados);

                        if (String.IsNullOrEmpty(RetornoWS))
                        {
                            RetornoWS = "";
                            msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                        cResultado = 5016;
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                    }
                    finally
                    {
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                }
                #endregion
                #region FISS-LEX
                else if (TabMunFISSLex.IndexOf(cMunicipio) > 0)
                {
                    // The FISS-LEX request uses the fiss prefix, which only the envelope below
                    // declares. The fragment in msgDados is therefore not namespace-well-formed on
                    // its own until it is embedded in soapenv:Body.
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                        "<fiss:WS_ConsultaLoteRps.Execute><fiss:Consultarloterpsenvio>" +
                        "<Prestador>" +
                        "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!String.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados +=
                        "</Prestador>" +
                        "<Protocolo>" + protocolo.Trim() + "</Protocolo>" +
                        "</fiss:Consultarloterpsenvio></fiss:WS_ConsultaLoteRps.Execute>";

                    String xmlEnvio = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:fiss=\"FISS-LEX\"><soapenv:Header/><soapenv:Body>" + eliminaDecXML(msgDados) + "</soapenv:Body></soapenv:Envelope>";

                    msgDados = xmlEnvio;

                    String url = "";
                    url = l_url;
                    // SOAPAction names the AWS_CONSULTALOTERPS.Execute action of the FISS-LEX
                    // service and is wrapped in double quotes.
                    String SOAPAction = "\"FISS-LEXaction/AWS_CONSULTALOTERPS.Execute\"";
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(xmlEnvio);

                        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                        req.Headers.Add("SOAPAction", SOAPAction);
                        req.ContentType = "text/xml;charset=\"utf-8\"";
                        req.Accept = "text/xml";
                        req.Method = "POST";
                        req.ClientCertificates.Add(certificado);

                        if (!String.IsNullOrEmpty(proxy))
                        {
                            WebProxy wp = new WebProxy(proxy, true);

                            if (!String.IsNullOrEmpty(usuario))
                            {
                                wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                            }
                            req.Proxy = wp;
                        }

                        // The timeout is parsed inside the outer try, so non-numeric text becomes
                        // 5020 before any connection is opened.
                        req.Timeout = int.Parse(l_xmlns);
                        System.Net.ServicePointManager.Expect100Continue = false;
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                        }
                        try
                        {
                            Byte[] docBytes = System.Text.Encoding.UTF8.GetBytes(doc.OuterXml);

                            req.ContentLength = docBytes.Length;
                            Stream oRequestStream = req.GetRequestStream();
                            oRequestStream.Write(docBytes, 0, docBytes.Length);
                            oRequestStream.Close();

                            HttpWebResponse resp = null;
                            Stream oResponseStream = null;
                            XmlDocument resultDoc = new XmlDocument();
                            String Msg = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";
                            try
                            {
                                resp = (HttpWebResponse)req.GetResponse();
                            }
                            catch (WebException e)
                            {
                                resp = (HttpWebResponse)e.Response;
                            }

                            if (resp != null)
                            {
                                oResponseStream = resp.GetResponseStream();
                                int porta = 0;
                                Byte[] buffer = null;
                                ArrayList _tbl = new ArrayList();
                                Int32 _bbytes = oResponseStream.ReadByte();

                                while (_bbytes != -1 && porta < 1024000)
                                {
                                    _tbl.Add((Byte)_bbytes);
                                    porta++;
                                    _bbytes = oResponseStream.ReadByte();
                                }
                                oResponseStream.Close();

                                buffer = (Byte[])_tbl.ToArray(typeof(Byte));

                                if (porta >= 1024000)
                                {
                                    resultDoc.LoadXml("<mensagemDLL>retorno maior que 1MB</mensagemDLL>");
                                }
                                else
                                {
                                    resultDoc.LoadXml(System.Text.Encoding.UTF8.GetString(buffer, (Int32)0, porta));
                                }
                                Msg = resultDoc.OuterXml;
                            }

                            XmlDocument doc1 = new XmlDocument();
                            try
                            {
                                doc1.LoadXml(Msg);

                                // The response element is matched case-sensitively by qualified
                                // name as Consultarloterpsresposta.
                                if (doc1.GetElementsByTagName("Consultarloterpsresposta").Count > 0)
                                {
                                    XmlNodeList docLote = doc1.GetElementsByTagName("Consultarloterpsresposta");

                                    // Chained Replace calls unescape the OuterXml so that escaped
                                    // inner XML becomes markup: "&lt;Protocolo&gt;" turns into
                                    // "<Protocolo>". Because &lt; and &gt; are replaced before
                                    // &amp;, "&amp;lt;" becomes "&lt;" rather than "<".
                                    RetornoWS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + docLote[0].OuterXml.Replace("&lt;","<").Replace("&gt;",">").Replace("&amp;","&").Replace("&quot;","\"");
                                    msgResultado = String.Format(NFSe_Util.Util.M5000);
                                    cResultado = 5000;
                                }
                                else
                                {
                                    RetornoWS = Msg;
                                    msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                                    cResultado = 5018;
                                }
                            }
                            catch (Exception myExc1)
                            {
                                RetornoWS = Msg;
                                msgResultado = String.Format(NFSe_Util.Util.M5017, myExc1.Message);
                                cResultado = 5017;
                            }
                        }
                        catch (System.TimeoutException myExc)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                            cResultado = 5015;
                        }
                        catch (System.Security.Cryptography.CryptographicException myExc)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                            cResultado = 5016;
                        }
                        catch (Exception myExc)
                        {
                            msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                        }
                        finally
                        {
                            if (!l_validarhttps)
                            {
                                ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                            }
                        }
                        listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5020, myExc.Message);
                        cResultado = 5020;
                    }

                    return RetornoWS;
                }
                #endregion
                #region Sistemas4R
                else if (TabMunSistemas4R.IndexOf(cMunicipio) > 0)
                {
                    // Sistemas4R uses the element name Consultarloterpsenvio, with CpfCnpj
                    // wrapping Cnpj, in the abrasf.org.br nfse namespace. The request is unsigned
                    // and sits inside e:issOnline.CONSULTARLOTERPS.
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                        "<Consultarloterpsenvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                        "<Prestador>" +
                        "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                    if (!String.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados +=
                        "</Prestador>" +
                        "<Protocolo>" + protocolo.Trim() + "</Protocolo>" +
                        "</Consultarloterpsenvio>";

                    // Unlike the Betha branch, msgDados is not overwritten with this envelope, so
                    // the caller receives the inner request with its XML declaration.
                    String xmlEnvio = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\"><soapenv:Header/><soapenv:Body><e:issOnline.CONSULTARLOTERPS xmlns:e=\"ServerAbrasf2\">" + eliminaDecXML(msgDados) + "</e:issOnline.CONSULTARLOTERPS></soapenv:Body></soapenv:Envelope>";
                    String url = l_url;
                    String SOAPAction = "\"ServerAbrasf2action/AISSONLINE.CONSULTARLOTERPS\"";
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(xmlEnvio);

                        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                        req.Headers.Add("SOAPAction", SOAPAction);
                        req.ContentType = "text/xml;charset=\"utf-8\"";
                        req.Accept = "text/xml";
                        req.Method = "POST";
                        req.ClientCertificates.Add(certificado);

                        if (!String.IsNullOrEmpty(proxy))
                        {
                            WebProxy wp = new WebProxy(proxy, true);

                            if (!String.IsNullOrEmpty(usuario))
                            {
                                wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                            }
                            req.Proxy = wp;
                        }

                        req.Timeout = int.Parse(l_xmlns);
                        System.Net.ServicePointManager.Expect100Continue = false;
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                        }
                        try
                        {
                            Byte[] docBytes = System.Text.Encoding.UTF8.GetBytes(doc.OuterXml);

                            req.ContentLength = docBytes.Length;
                            Stream oRequestStream = req.GetRequestStream();
                            oRequestStream.Write(docBytes, 0, docBytes.Length);
                            oRequestStream.Close();

                            HttpWebResponse resp = null;
                            Stream oResponseStream = null;
                            XmlDocument resultDoc = new XmlDocument();
                            String Msg = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";
                            try
                            {
                                resp = (HttpWebResponse)req.GetResponse();
                            }
                            catch (WebException e)
                            {
                                resp = (HttpWebResponse)e.Response;
                            }

                            if (resp != null)
                            {
                                oResponseStream = resp.GetResponseStream();
                                int porta = 0;
                                Byte[] buffer = null;
                                ArrayList _tbl = new ArrayList();
                                Int32 _bbytes = oResponseStream.ReadByte();

                                while (_bbytes != -1 && porta < 1024000)
                                {
                                    _tbl.Add((Byte)_bbytes);
                                    porta++;
                                    _bbytes = oResponseStream.ReadByte();
                                }
                                oResponseStream.Close();

                                buffer = (Byte[])_tbl.ToArray(typeof(Byte));

                                if (porta >= 1024000)
                                {
                                    // The oversize case sets Msg directly rather than through an
                                    // XmlDocument. The tag search below then finds nothing and
                                    // reports 5018.
                                    Msg = "<mensagemDLL>retorno maior que 1MB</mensagemDLL>";
                                }
                                else
                                {
                                    // This uses the same shorter-decoding choice as the ISSIntel
                                    // branch, but the prefixes are kept, because the
                                    // namespace-aware search below matches them anyway.
                                    String RetornoX = System.Text.Encoding.Default.GetString(buffer, (Int32)0, porta);
                                    String RetornoX2 = System.Text.Encoding.UTF8.GetString(buffer, (Int32)0, porta);
                                    if (RetornoX.Length <= RetornoX2.Length)
                                    {
                                        Msg = ExtSoapBody(RetornoX);
                                    }
                                    else
                                    {
                                        Msg = ExtSoapBody(RetornoX2);
                                    }
                                }
                            }

                            XmlDocument doc1 = new XmlDocument();
                            try
                            {
                                doc1.LoadXml(Msg);

                                // This overload matches the local name Consultarloterpsresposta
                                // only in the ServerAbrasf2 namespace, whatever prefix the reply
                                // uses. The match is returned without an XML declaration.
                                if (doc1.GetElementsByTagName("Consultarloterpsresposta", "ServerAbrasf2").Count > 0)
                                {
                                    RetornoWS = doc1.GetElementsByTagName("Consultarloterpsresposta", "ServerAbrasf2")[0].OuterXml;
                                    msgResultado = String.Format(NFSe_Util.Util.M5000);
                                    cResultado = 5000;
                                }
                                else
                                {
                                    RetornoWS = Msg;
                                    msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                                    cResultado = 5018;
                                }
                            }
                            catch (Exception myExc1)
                            {
                                RetornoWS = Msg;
                                msgResultado = String.Format(NFSe_Util.Util.M5017, myExc1.Message);
                                cResultado = 5017;
                            }
                        }
                        catch (System.TimeoutException myExc)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                            cResultado = 5015;
                        }
                        catch (System.Security.Cryptography.CryptographicException myExc)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                            cResultado = 5016;
                        }
                        catch (Exception myExc)
                        {
                            msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                        }
                        finally
                        {
                            if (!l_validarhttps)
                            {
                                ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                            }
                        }
                        listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5020, myExc.Message);
                        cResultado = 5020;
                    }

                    return RetornoWS;
                }
                #endregion
                #region Lexom
                else if (TabMunLexom.IndexOf(cMunicipio) > 0)
                {
                    // Lexom's message has no XML declaration because it is embedded unescaped, as
                    // child markup of the xml element in the tempuri.org namespace.
                    msgDados = "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">" +
                               "<Prestador>" +
                               "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!String.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>" +
                                "<Protocolo>" + protocolo.Trim() + "</Protocolo>" +
                                "</ConsultarLoteRpsEnvio>";
                    String cmdSoap =
                        "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><ConsultarLoteRPS xmlns=\"http://tempuri.org/\"><xml>" + msgDados + "</xml></ConsultarLoteRPS></soap:Body></soap:Envelope>";

                    // SOAPAction is the quoted tempuri.org operation URI. chamaWSHTTP sets the
                    // result code and message unless it throws, in which case the catch sets 5020.
                    String SOAPAction = "\"http://tempuri.org/ConsultarLoteRPS\"";

                    try
                    {
                        RetornoWS = chamaWSHTTP(l_xmlns, cmdSoap, l_url, SOAPAction, proxy, usuario, senha, out cResultado, out msgResultado);
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5020, myExc.Message);
                        cResultado = 5020;
                    }
                    // The message list is read from the full reply before extraiResposta narrows
                    // RetornoWS to the ConsultarLoteRpsResposta part. The list and the returned
                    // XML therefore come from different spans of the same reply.
                    listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);

                    RetornoWS = extraiResposta(RetornoWS, "ConsultarLoteRpsResposta");
                    return RetornoWS;
                }
                #endregion
                #region Thema
                else if (TabMunThema.IndexOf(cMunicipio) > 0)
                {
                    msgDados = "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">" +
                               "<Prestador>" +
                               "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!String.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>" +
                                "<Protocolo>" + protocolo.Trim() + "</Protocolo>" +
                                "</ConsultarLoteRpsEnvio>";
                    // Thema receives the message as escaped text inside ser:xml, which is why
                    // trataEscape is applied. The SOAPAction is the quoted urn:consultarLoteRps.
                    String cmdSoap =
                        "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ser=\"http://server.nfse.thema.inf.br\"><soapenv:Header/><soapenv:Body><ser:consultarLoteRps><ser:xml>" + trataEscape(msgDados) + "</ser:xml></ser:consultarLoteRps></soapenv:Body></soapenv:Envelope>";

                    String SOAPAction = "\"urn:consultarLoteRps\"";

                    try
                    {
                        RetornoWS = chamaWSHTTP(l_xmlns, cmdSoap, l_url, SOAPAction, proxy, usuario, senha, out cResultado, out msgResultado);
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5020, myExc.Message);
                        cResultado = 5020;
                    }

                    // The text of ns:return is extracted first, and the message list is read from
                    // that extracted payload, which the method also returns.
                    RetornoWS = extraiRespostaTXT(RetornoWS, "ns:return");
                    listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                    return RetornoWS;
                }
                #endregion
                #region Publica
                else if (TabMunPublica.IndexOf(cMunicipio) > 0)
                {
                    // Prestador carries id="assinar". Assinar is given the tag Prestador and the
                    // attribute id, so that attribute has to stay on this element for the signing
                    // call to find its target.
                    msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                               "<ConsultarLoteRpsEnvio xmlns=\"http://www.publica.inf.br\">" +
                               "<Prestador id=\"assinar\">" +
                               "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!String.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "</Prestador>" +
                                "<Protocolo>" + protocolo.Trim() + "</Protocolo>" +
                                "</ConsultarLoteRpsEnvio>";

                    String xmlEnvio = msgDados;

                    // The signed result replaces msgDados. If signing fails, the method returns an
                    // empty string before any network call, and msgDados holds whatever Assinar
                    // returned.
                    msgDados = Assinar(xmlEnvio, "Prestador", "id", nomeCertificado, out cResultado, out msgResultado);

                    if (cResultado != 5300)
                    {
                        return "";
                    }

                    // The signed XML is escaped into the unqualified XML element of
                    // ser:ConsultarLoteRps, and no SOAPAction is sent, not even an empty quoted
                    // one.
                    String cmdSoap =
                        "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ser=\"http://service.nfse.integracao.ws.publica/\"><soapenv:Header/><soapenv:Body><ser:ConsultarLoteRps><XML>" + trataEscape(msgDados) + "</XML></ser:ConsultarLoteRps></soapenv:Body></soapenv:Envelope>";

                    String SOAPAction = "";

                    try
                    {
                        RetornoWS = chamaWSHTTP(l_xmlns, cmdSoap, l_url, SOAPAction, proxy, usuario, senha, out cResultado, out msgResultado);
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5020, myExc.Message);
                        cResultado = 5020;
                    }

                    // As in the Thema branch, the ns:return text becomes the result, and the
                    // message list is read from it.
                    RetornoWS = extraiRespostaTXT(RetornoWS, "ns:return");
                    listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                    return RetornoWS;
                }
                #endregion
                #region Directa
                else if (TabMunDirecta.IndexOf(cMunicipio) > 0)
                {
                    msgDados =
                        "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                        "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">" +
                        "<Prestador>" +
                        "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    if (!String.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados +=
                        "</Prestador>" +
                        "<Protocolo>" + protocolo.Trim() + "</Protocolo>" +
                        "</ConsultarLoteRpsEnvio>";

                    String xmlEnvio = "";
                    String SOAPAction = "";

                    // tipoAmbiente 1 selects one host for both the SOAPAction and the wsn
                    // namespace URI. Any other value selects the host with homologacao in its name
                    // and a different port. Both values are set together so that the header and
                    // the namespace always name the same host.
                    if (tipoAmbiente == 1)
                    {
                        SOAPAction = "\"https://wsnfsev1.natal.rn.gov.br:8444/axis2/services/ConsultarLoteRps\"";
                        xmlEnvio += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wsn=\"https://wsnfsev1.natal.rn.gov.br:8444\">";
                    }
                    else
                    {
                        SOAPAction = "\"https://wsnfsev1homologacao.natal.rn.gov.br:8443/axis2/services/ConsultarLoteRps\"";
                        xmlEnvio += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wsn=\"https://wsnfsev1homologacao.natal.rn.gov.br:8443\">";
                    }
                    // The header and the data travel as CDATA sections, so msgDados is embedded as
                    // is, without escaping. The cabecalho declares version 1 in the ABRASF
                    // namespace.
                    xmlEnvio +=
                        "<soapenv:Header/>" +
                        "<soapenv:Body>" +
                        "<wsn:ConsultarLoteRpsRequest>" +
                        "<nfseCabecMsg><![CDATA[<cabecalho xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\" versao=\"1\"><versaoDados>1</versaoDados></cabecalho>]]></nfseCabecMsg>" +
                        "<nfseDadosMsg><![CDATA[" + msgDados + "]]></nfseDadosMsg>" +
                        "</wsn:ConsultarLoteRpsRequest>" +
                        "</soapenv:Body>" +
                        "</soapenv:Envelope>";

                    msgDados = xmlEnvio;


                    String url = "";
                    url = l_url;
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(xmlEnvio);

                        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                        req.Headers.Add("SOAPAction", SOAPAction);
                        req.ContentType = "text/xml;charset=\"utf-8\"";
                        req.Accept = "text/xml";
                        req.Method = "POST";
                        req.ClientCertificates.Add(certificado);

                        if (!String.IsNullOrEmpty(proxy))
                        {
                            WebProxy wp = new WebProxy(proxy, true);

                            if (!String.IsNullOrEmpty(usuario))
                            {
                                wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                            }
                            req.Proxy = wp;
                        }

                        // The timeout is parsed inside the outer try, so invalid text becomes
                        // 5020. Expect100Continue is also turned off process-wide here.
                        req.Timeout = int.Parse(l_xmlns);
                        System.Net.ServicePointManager.Expect100Continue = false;
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                        }
                        try
                        {
                            Byte[] docBytes = System.Text.Encoding.UTF8.GetBytes(doc.OuterXml);

                            req.ContentLength = docBytes.Length;
                            Stream oRequestStream = req.GetRequestStream();
                            oRequestStream.Write(docBytes, 0, docBytes.Length);
                            oRequestStream.Close();

                            HttpWebResponse resp = null;
                            Stream oResponseStream = null;
                            XmlDocument resultDoc = new XmlDocument();
                            String Msg = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";
                            try
                            {
                                resp = (HttpWebResponse)req.GetResponse();
                            }
                            catch (WebException e)
                            {
                                resp = (HttpWebResponse)e.Response;
                            }

                            if (resp != null)
                            {
                                oResponseStream = resp.GetResponseStream();
                                int porta = 0;
                                Byte[] buffer = null;
                                ArrayList _tbl = new ArrayList();
                                Int32 _bbytes = oResponseStream.ReadByte();

                                while (_bbytes != -1 && porta < 1024000)
                                {
                                    _tbl.Add((Byte)_bbytes);
                                    porta++;
                                    _bbytes = oResponseStream.ReadByte();
                                }
                                oResponseStream.Close();

                                buffer = (Byte[])_tbl.ToArray(typeof(Byte));

                                if (porta >= 1024000)
                                {
                                    resultDoc.LoadXml("<mensagemDLL>retorno maior que 1MB</mensagemDLL>");
                                    Msg = resultDoc.OuterXml;
                                }
                                else
                                {
                                    // The same shorter-decoding choice as in the ISSIntel branch
                                    // picks the reply text, and "ii:" prefixes are removed before
                                    // parsing.
                                    String RetornoX = System.Text.Encoding.Default.GetString(buffer, (Int32)0, porta);
                                    String RetornoX2 = System.Text.Encoding.UTF8.GetString(buffer, (Int32)0, porta);
                                    if (RetornoX.Length <= RetornoX2.Length)
                                    {
                                        Msg = ExtSoapBody(RetornoX).Replace("ii:", "");
                                    }
                                    else
                                    {
                                        Msg = ExtSoapBody(RetornoX2).Replace("ii:", "");
                                    }
                                }
                            }

                            XmlDocument doc1 = new XmlDocument();
                            try
                            {
                                doc1.LoadXml(Msg);

                                if (doc1.GetElementsByTagName("outputXML").Count > 0)
                                {
                                    // InnerText already decodes one level of entities, and the
                                    // chained Replace decodes a second. For example, "&amp;lt;" in
                                    // the raw reply becomes "&lt;" after InnerText and "<" after
                                    // the Replace. The first outputXML element found supplies the
                                    // result.
                                    RetornoWS = doc1.GetElementsByTagName("outputXML")[0].InnerText.Replace("&gt;", ">").Replace("&lt;", "<").Replace("&amp;", "&");
                                    msgResultado = String.Format(NFSe_Util.Util.M5000);
                                    cResultado = 5000;
                                }
                                else
                                {
                                    RetornoWS = Msg;
                                    msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                                    cResultado = 5018;
                                }
                            }
                            catch (Exception myExc1)
                            {
                                RetornoWS = Msg;
                                msgResultado = String.Format(NFSe_Util.Util.M5017, myExc1.Message);
                                cResultado = 5017;
                            }
                        }
                        catch (System.TimeoutException myExc)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                            cResultado = 5015;
                        }
                        catch (System.Security.Cryptography.CryptographicException myExc)
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                            cResultado = 5016;
                        }
                        catch (Exception myExc)
                        {
                            msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                        }
                        finally
                        {
                            if (!l_validarhttps)
                            {
                                ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                            }
                        }
                        listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5020, myExc.Message);
                        cResultado = 5020;
                    }

                    return RetornoWS;
                }
                #endregion
                #region RPS
                else if (xmlns.IndexOf(cMunicipio) > -1) 
                {
                    // This branch sends an unsigned request in the betim.rps.com.br nfse namespace
                    // through NfsWebserviceService.ConsultarLoteRps, using the same proxy pattern,
                    // timeout handling and callback pairing as the other proxy branches.
                    NFSe_Util.WSRPS.NfsWebserviceService wsTeste = new NFSe_Util.WSRPS.NfsWebserviceService();

                    wsTeste.Url = l_url;
                    wsTeste.ClientCertificates.Add(certificado);

                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        wsTeste.Proxy = wp;
                    }

                    wsTeste.Timeout = int.Parse(l_xmlns);
                    if (!l_validarhttps)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        // Every element inherits the default namespace declared on the root, and
                        // InscricaoMunicipal appears only for a non-empty IMPrestador.
                        msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                                   "<ConsultarLoteRpsEnvio xmlns=\"http://betim.rps.com.br/sgm/zend/default/xsd/nfse?format=xml\">" +
                                   "<Prestador>" +
                                   "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                        if (!String.IsNullOrEmpty(IMPrestador))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                        }
                        msgDados += "</Prestador>" +
                                    "<Protocolo>" + protocolo.Trim() + "</Protocolo>" +
                                    "</ConsultarLoteRpsEnvio>";

                        RetornoWS = wsTeste.ConsultarLoteRps(msgDados);

                        if (String.IsNullOrEmpty(RetornoWS))
                        {
                            RetornoWS = "";
                            msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(NFSe_Util.Util.M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                        cResultado = 5016;
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                    }
                    finally
                    {
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                }
                #endregion
                #region SJ dos Pinhais
                else if (TabMunSJPinhais.IndexOf(cMunicipio) > 0) 
                {
                    // The WSSJPinhais.nfse proxy receives a v3 cabecalho and a request signed by
                    // its Id attribute, through ConsultarLoteRpsV3.
                    NFSe_Util.WSSJPinhais.nfse wsTeste = new NFSe_Util.WSSJPinhais.nfse();

                    wsTeste.Url = l_url;
                    wsTeste.ClientCertificates.Add(certificado);

                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);

                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        wsTeste.Proxy = wp;
                    }

                    wsTeste.Timeout = int.Parse(l_xmlns);
                    if (!l_validarhttps)
                    {
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        // The header has the same v3 shape as the Fortaleza and GINFES branches,
                        // but binds its namespaces under nfe.sjp.pr.gov.br.
                        xmlns = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://nfe.sjp.pr.gov.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";

                        String xmlCab;
                        xmlCab = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                        // Id="consultar" on the root is the attribute that the Assinar call below
                        // names, together with the ConsultarLoteRpsEnvio tag. Renaming either one
                        // requires changing that call's arguments to match.
                        xmlCab += "<ConsultarLoteRpsEnvio xmlns:tipos=\"http://nfe.sjp.pr.gov.br/tipos_v03.xsd\" xmlns=\"http://nfe.sjp.pr.gov.br/servico_consultar_lote_rps_envio_v03.xsd\" Id=\"consultar\">";
                        xmlCab += "<Prestador>";
                        xmlCab += "<tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                        if (!String.IsNullOrEmpty(IMPrestador))
                        {
                            xmlCab += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                        }
                        xmlCab += "</Prestador>";
                        xmlCab += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                        xmlCab += "</ConsultarLoteRpsEnvio>";

                        // Unlike the other signed branches, Assinar is pointed at a specific
                        // element and attribute. Only 5300 lets the request go out, and the signed
                        // XML becomes msgDados.
                        msgDados = Assinar(xmlCab, "ConsultarLoteRpsEnvio", "Id", nomeCertificado, out cResultado, out msgResultado);

                        if (cResultado == 5300)
                        {
                            RetornoWS = wsTeste.ConsultarLoteRpsV3(xmlns, msgDados);

                            if (String.IsNullOrEmpty(RetornoWS))
                            {
                                RetornoWS = "";
                                msgResultado = String.Format(NFSe_Util.Util.M5018, RetornoWS);
                                cResultado = 5018;
                            }
                            else
                            {
                                msgResultado = String.Format(NFSe_Util.Util.M5000);
                                cResultado = 5000;
                            }
                        }
                    }
                    catch (System.TimeoutException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5015, l_xmlns.ToString(), myExc.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException myExc)
                    {
                        msgResultado = String.Format(NFSe_Util.Util.M5016, myExc.Message);
                        cResultado = 5016;
                    }
                    catch (Exception myExc)
                    {
                        msgResultado = trataConectividade("Erro: " + myExc.Message, out cResultado);
                    }
                    finally
                    {
                        if (!l_validarhttps)
                        {
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    listaMensagemRetorno = pegaListaMensagemRetorno(RetornoWS);
                }
                #endregion
                else
                {
                    // A municipality found in no table reaches this branch and returns 5602, with
                    // the code in the message. buscaCertNome has already run by this point, but
                    // nothing is sent.
                    msgResultado = String.Format(NFSe_Util.Util.M5602, cMunicipio);
                    cResultado = 5602;
                    return "";
                }
            }

            // Branches that do not return on their own reach this shared return. RetornoWS holds
            // the provider's reply, or an empty string when the call failed or was never made.
            return RetornoWS;
        }
    }
}
