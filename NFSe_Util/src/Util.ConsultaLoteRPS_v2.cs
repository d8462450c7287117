/*
 * Queries a municipal NFS-e web service for the status and result of an RPS batch that was sent
 * earlier, identified by its protocol number. After checking the inputs and the license, it asks
 * SelURL_v2 for the endpoint, version and timeout, then tests a fixed chain of municipality tables
 * in order. The first table that contains the municipality code decides how the
 * ConsultarLoteRpsEnvio request is wrapped and sent: through a generated SOAP client class, or as
 * a hand-built envelope posted by one of the chamaWS helpers. Branches placed before the
 * buscaCertNome lookup authenticate with credentials packed into nomeCertificado, or with nothing;
 * later branches can use the loaded client certificate. Every service branch passes the raw
 * response to the same five parsers that fill situacao, listaNFSe and the three message lists, and
 * returns the response text.
 */
using System;
using System.Threading;
using System.Security;
using System.Net;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Serialization.Formatters; 
using System.Windows.Forms;
using System.Xml.Xsl;

namespace NFSe_Util
{
	public partial class Util: NFSeLibrary_Interface
	{
        /// <summary>
        /// Returns the service's response XML (the extracted inner document for hand-built
        /// envelopes), or "" when validation, license, URL lookup or certificate lookup stops the
        /// call. cResultado carries the outcome code and msgResultado its text. msgDados returns
        /// the request document that was built. SoapMsgTx and SoapMsgRx are filled only by the
        /// branches that post an envelope themselves; branches that use a generated client leave
        /// both as "". C# requires every out parameter to be assigned on every return path, so the
        /// early returns rely on the blanket initialisation at the top.
        /// </summary>
        public String ConsultaLoteRPS_v2(String cMunicipio, String nomeCertificado, Int32 tipoAmbiente,
                                                 String versao, out String msgDados, out Int32 cResultado, out String msgResultado,
                                                 String CNPJPrestador, String IMPrestador, String protocolo,
                                                 out String situacao, out String listaNFSe, out String listaMensagemAlertaRetorno,
                                                 out String listaMensagemRetorno, out String listaMensagemRetornoLote,
                                                 out String SoapMsgTx, out String SoapMsgRx,
                                                 String proxy, String usuario, String senha, String licenca)
        {
            // Resposta starts as "" so that the parsers at the end of each branch still get a
            // string when the service call throws before Resposta is assigned. Url, Versao,
            // Timeout, UF and Soap12 are filled later by SelURL_v2.
            String cabecalhoMsg = "";
            String Url = "";
            String Versao = "";
            String UF = "";
            String Timeout = "";
            Boolean Soap12 = false;
            String Resposta = "";
            // Every out string except cResultado is set to "" before the first validation. Each
            // early return below therefore only has to set msgResultado and cResultado.
            msgResultado = "";
            cabecalhoMsg = "";
            msgDados = "";
            listaNFSe = "";
            listaMensagemAlertaRetorno = "";
            listaMensagemRetorno = "";
            listaMensagemRetornoLote = "";
            situacao = "";
            // Starting SoapMsgRx at "" matters in the hand-built branches. If chamaWSHTTP2 or a
            // sibling throws, SoapMsgRx keeps this value, and the later Replace and
            // extraiRespostaTXT calls act on an empty string instead of dereferencing null.
            SoapMsgRx = "";
            SoapMsgTx = "";
            // All table lookups below use this copy of the municipality code.
            String CMunicipio = cMunicipio;
            // A null or empty municipality code is rejected first with 5601. M5601 is formatted
            // with no arguments, and no license or URL lookup happens.
            if (String.IsNullOrEmpty(CMunicipio))
            {
                msgResultado = String.Format(M5601);
                cResultado = 5601;
                return "";
            }
            // The provider's CNPJ is required, because it is used for license validation and goes
            // into every request as Prestador/CpfCnpj/Cnpj. A null or empty value returns 5605.
            if (String.IsNullOrEmpty(CNPJPrestador))
            {
                msgResultado = String.Format(M5605);
                cResultado = 5605;
                return "";
            }
            // The trimmed copy is used only for the license check. The request XML trims
            // CNPJPrestador again where it embeds it.
            string CNPJ = CNPJPrestador.Trim();
            // ValidarCNPJ receives the value as passed in. On failure, M5606 echoes that same
            // value back in the message together with code 5606.
            if (!ValidarCNPJ(CNPJPrestador))
            {
                msgResultado = String.Format(M5606, CNPJPrestador);
                cResultado = 5606;
                return "";
            }
            // Any positive code from ValidaLicenca stops the call and keeps the message
            // ValidaLicenca wrote into msgResultado. Zero lets the call continue. The operation
            // name is passed so that the check applies to the ConsultaLoteRPS operation.
            cResultado = ValidaLicenca(tipoAmbiente, CNPJ, licenca, out msgResultado, "ConsultaLoteRPS", true);
            if (cResultado > 0)
                return "";
            // SelURL_v2 resolves the endpoint for this municipality, environment and operation,
            // and also sets Versao, Timeout, UF and Soap12. A positive result returns "" with
            // SelURL_v2's message. As a result, the tables below are only consulted for codes it
            // accepted.
            cResultado = SelURL_v2(CMunicipio, tipoAmbiente, "ConsultaLoteRPS", out Url, out Versao,
                out msgResultado, out Timeout, out UF, out Soap12);
            if (cResultado > 0)
                return "";
            // The branches form a first-match chain, and each one returns, so a code listed in two
            // tables is always handled by the earlier one. IndexOf(...) > 0 counts a match only
            // after the first character of the table string. For example, if a table starts with
            // "[" followed by the code, the code is found at index 1.
            if (TabMuneReceita.IndexOf(CMunicipio) > 0)
            {
                // The header carries a fixed versao attribute of 2.02. versaoDados comes from the
                // caller's versao after trimming, so " 2.02 " becomes "2.02". A null versao throws
                // NullReferenceException here, outside any try block, so the exception reaches the
                // caller.
                cabecalhoMsg = String.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><cabecalho versao=\"2.02\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());
                WSeReceita.NfseWebService consulta = new WSeReceita.NfseWebService();
                // The data document is built by string concatenation in the ABRASF namespace. It
                // is exposed through msgDados so the caller can log exactly what was sent.
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                msgDados += "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                // InscricaoMunicipal is optional. When IMPrestador is null or empty the element is
                // left out entirely rather than sent empty; otherwise the trimmed value is
                // written.
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                // protocolo is trimmed with no null check. A null protocolo raises
                // NullReferenceException before any network call, outside the try block.
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados += "</ConsultarLoteRpsEnvio>";
                // A proxy is configured only when an address is given. Otherwise the client keeps
                // its default proxy behaviour.
                if (!String.IsNullOrEmpty(proxy))
                {
                    // The second constructor argument (true) makes local addresses bypass the
                    // proxy. Proxy credentials are attached only when usuario is non-empty; senha
                    // is used as-is, even when it is empty.
                    WebProxy wp = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    consulta.Proxy = wp;
                }
                // Timeout is the string that SelURL_v2 returned. Int32.Parse runs outside the try
                // block, so a non-numeric or empty value throws FormatException to the caller
                // instead of producing a result code.
                consulta.Timeout = Int32.Parse(Timeout);
                // ServicePointManager.SecurityProtocol is a process-wide static. The value set
                // here stays in effect after this method returns and applies to every later HTTPS
                // connection in the process, not just this client.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    consulta.Url = Url;
                    // Success is judged only by whether the response is non-empty. Any returned
                    // text gives 5000, even when it contains rejection messages; those surface
                    // through the message lists parsed below. A null or empty reply gives 5018.
                    Resposta = consulta.ConsultarLoteRps(cabecalhoMsg, msgDados);
                    if (String.IsNullOrEmpty(Resposta))
                    {
                        Resposta = "";
                        msgResultado = String.Format(M5018, Resposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException te)
                {
                    msgResultado = String.Format(M5015, Timeout.ToString(), te.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ce)
                {
                    msgResultado = String.Format(M5016, ce.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    // Every other exception is passed to trataConectividade, which chooses both
                    // the message and the result code through its out parameter.
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                // The five parsers run whether or not the call succeeded. After a failure Resposta
                // is "", so they receive an empty string and the caller still gets assigned
                // outputs alongside the error code.
                situacao = pegaSituacao(Resposta);
                listaNFSe = ExtrairNFSe(Resposta);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(Resposta);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(Resposta);
                listaMensagemRetornoLote = pegaListaMensagemRetornoLote(Resposta);
                return Resposta;
            }
            // Same flow as the branch above, but this service uses its own schema namespace in
            // both header and data. The header has no XML declaration and a fixed versao of 2.00,
            // with the caller's version only in versaoDados.
            if (TabMunPortalFacil.IndexOf(CMunicipio) > 0)
            {
                cabecalhoMsg = String.Format("<cabecalho xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\" versao=\"2.00\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());
                WSPortalFacil.NfseWSService consulta = new WSPortalFacil.NfseWSService();
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                // The data document must use the same namespace as this branch's header. Copying
                // the ABRASF namespace from the other branches would produce a different document
                // for this service.
                msgDados += "<ConsultarLoteRpsEnvio xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados += "</ConsultarLoteRpsEnvio>";
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    consulta.Proxy = wp;
                }
                // As in every generated-client branch, Timeout is parsed outside the try block. A
                // FormatException here escapes before the request is sent.
                consulta.Timeout = Int32.Parse(Timeout);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    consulta.Url = Url;
                    // The header and data strings are passed as two separate arguments to the
                    // generated client's ConsultarLoteRps method, in that order.
                    Resposta = consulta.ConsultarLoteRps(cabecalhoMsg, msgDados);
                    if (String.IsNullOrEmpty(Resposta))
                    {
                        Resposta = "";
                        msgResultado = String.Format(M5018, Resposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException te)
                {
                    msgResultado = String.Format(M5015, Timeout.ToString(), te.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ce)
                {
                    msgResultado = String.Format(M5016, ce.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                situacao = pegaSituacao(Resposta);
                listaNFSe = ExtrairNFSe(Resposta);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(Resposta);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(Resposta);
                listaMensagemRetornoLote = pegaListaMensagemRetornoLote(Resposta);
                return Resposta;
            }
            // Municipalities in TabMunSEMFAZ are served through the WSPortoVelho.NfseWSService
            // client class. The header uses the ABRASF namespace and a fixed versao of 2.00.
            if (TabMunSEMFAZ.IndexOf(CMunicipio) > 0)
            {
                cabecalhoMsg = String.Format("<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.00\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                msgDados += "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados += "</ConsultarLoteRpsEnvio>";

                // The client is created after the request text is complete. Only proxy, timeout
                // and URL are set on it; this branch attaches no certificate.
                WSPortoVelho.NfseWSService consulta = new WSPortoVelho.NfseWSService();
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    consulta.Proxy = wp;
                }
                consulta.Timeout = Int32.Parse(Timeout);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    consulta.Url = Url;
                    // The outcome rules match the other generated-client branches: empty gives
                    // 5018, non-empty gives 5000, and exceptions are mapped by type.
                    Resposta = consulta.ConsultarLoteRps(cabecalhoMsg, msgDados);
                    if (String.IsNullOrEmpty(Resposta))
                    {
                        Resposta = "";
                        msgResultado = String.Format(M5018, Resposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException te)
                {
                    msgResultado = String.Format(M5015, Timeout.ToString(), te.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ce)
                {
                    msgResultado = String.Format(M5016, ce.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                situacao = pegaSituacao(Resposta);
                listaNFSe = ExtrairNFSe(Resposta);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(Resposta);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(Resposta);
                listaMensagemRetornoLote = pegaListaMensagemRetornoLote(Resposta);
                return Resposta;
            }
            // This branch takes no certificate. nomeCertificado must instead hold
            // "CNPJ|user|password". For example, "CNPJ|abc|xyz" splits into three fields, giving
            // user "abc" and password "xyz"; any fields after the third are ignored.
            if (TabMunFiorilli.IndexOf(CMunicipio) > 0)
            {
                String usuario_IssWeb = "";
                String senha_IssWeb = "";
                // An empty nomeCertificado is rejected with 5406 and an empty detail string,
                // because this branch has no other way to obtain credentials.
                if (String.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = String.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }
                else
                {
                    nomeCertificado = nomeCertificado.Trim();
                    // StartsWith is case-sensitive here. A value such as "cnpj|abc|xyz", or a
                    // certificate name, falls to the else clause and returns 5410 with the value
                    // echoed.
                    if (nomeCertificado.StartsWith("CNPJ|"))
                    {
                        try
                        {
                            string[] list = nomeCertificado.Split('|');
                            // Two fields are not enough. "CNPJ|abc" splits into ["CNPJ","abc"],
                            // Length 2, and returns 5407.
                            if (list.Length < 3)
                            {
                                msgResultado = String.Format(M5407, nomeCertificado);
                                cResultado = 5407;
                                return "";
                            }
                            usuario_IssWeb = list[1].Trim();
                            senha_IssWeb = list[2].Trim();
                        }
                        catch (Exception er)
                        {
                            msgResultado = String.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + er.Message + "]");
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
                }
                cabecalhoMsg = String.Format("<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());
                string soapMsg = "";
                string dadosMsg = "";
                string metodoMsg = "";
                // No XML declaration is placed on msgDados in this branch. The document is
                // inserted as raw markup inside the SOAP body, where a declaration cannot appear
                // mid-document, and it also passes through eliminaDecXML before insertion.
                msgDados = "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados += "</ConsultarLoteRpsEnvio>";
                // soapMsg is a composite format string with {0} for the header content and {1} for
                // the body content. The XML itself contains no other braces, so String.Format only
                // substitutes those two slots.
                soapMsg = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                soapMsg += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ws=\"http://ws.issweb.fiorilli.com.br/\"  xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\">";
                soapMsg += "<soapenv:Header>{0}</soapenv:Header>";
                soapMsg += "<soapenv:Body>{1}</soapenv:Body></soapenv:Envelope>";
                // The credentials are written as username and password elements that are siblings
                // of the request document, inside the ws:consultarLoteRps operation element. They
                // are inserted verbatim, so the text of any brace they contain is passed through
                // as an argument and is not interpreted as a format item.
                metodoMsg = String.Format("<ws:consultarLoteRps>{0}<username>{1}</username><password>{2}</password></ws:consultarLoteRps>", eliminaDecXML(msgDados), usuario_IssWeb, senha_IssWeb);
                // SoapMsgTx keeps the exact envelope text, and the caller receives it through the
                // out parameter.
                SoapMsgTx = String.Format(soapMsg, dadosMsg, metodoMsg);
                try
                {
                    // chamaWSHTTP2 sets cResultado and msgResultado itself. If it throws instead,
                    // 5020 with the exception text replaces whatever it had set, and SoapMsgRx
                    // stays "".
                    SoapMsgRx = chamaWSHTTP2(Timeout, SoapMsgTx, Url, Versao, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception erro)
                {
                    msgResultado = String.Format(M5020, erro.Message);
                    cResultado = 5020;
                }
                // extraiRespostaTXT2 takes the ConsultarLoteRpsResposta content from the raw SOAP
                // reply. This is the only branch that uses that extractor and that tag.
                Resposta = extraiRespostaTXT2(SoapMsgRx, "ConsultarLoteRpsResposta");
                situacao = pegaSituacao(Resposta);
                listaNFSe = ExtrairNFSe(Resposta);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(Resposta);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(Resposta);
                listaMensagemRetornoLote = pegaListaMensagemRetornoLote(Resposta);
                return Resposta;
            }
            // This branch reads credentials from nomeCertificado in the form "CPF|user|password".
            // The same split and Length checks as above apply, but a wrong prefix returns 5409
            // instead of 5410.
            if (TabMunSAATRI.IndexOf(CMunicipio) > 0)
            {
                string usuario_Saatri = "";
                string senha_Saatri = "";
                if (String.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = String.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }
                else
                {
                    nomeCertificado = nomeCertificado.Trim();
                    if (nomeCertificado.StartsWith("CPF|"))
                    {
                        try
                        {
                            string[] list = nomeCertificado.Split('|');
                            if (list.Length < 3)
                            {
                                msgResultado = String.Format(M5407, nomeCertificado);
                                cResultado = 5407;
                                return "";
                            }
                            usuario_Saatri = list[1].Trim();
                            senha_Saatri = list[2].Trim();
                        }
                        catch (Exception er)
                        {
                            msgResultado = String.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + er.Message + "]");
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
                }

                cabecalhoMsg = String.Format("<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());
                string soapMsg = "";
                string wSSecurity = "";
                string bodyMsg = "";
                // Unlike the other branches, the data document here also declares the xsi and xsd
                // namespace prefixes on its root element.
                msgDados = "<ConsultarLoteRpsEnvio  xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados += "</ConsultarLoteRpsEnvio>";
                // The envelope is SOAP 1.1. The header slot receives the WS-Security block and the
                // body slot receives the request wrapper; both are passed as format arguments.
                soapMsg = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                soapMsg += "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
                soapMsg += "<s:Header>{0}</s:Header>";
                soapMsg += "<s:Body>{1}</s:Body></s:Envelope>";
                // The username and password are sent in a WS-Security UsernameToken, with the
                // password in clear text (PasswordText). s:mustUnderstand="1" requires the
                // receiving endpoint to process this header rather than ignore it.
                wSSecurity = "<wsse:Security s:mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\" xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">";
                wSSecurity += "<wsse:UsernameToken wsu:Id=\"UsernameToken-18\">";
                wSSecurity += "<wsse:Username>" + usuario_Saatri.Trim() + "</wsse:Username>";
                wSSecurity += "<wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">" + senha_Saatri.Trim() + "</wsse:Password>";
                wSSecurity += "</wsse:UsernameToken></wsse:Security>";
                // Header and data travel as CDATA text, so their markup is not parsed as part of
                // the envelope. xmlns="" on both child elements resets the default namespace that
                // the enclosing request element declares.
                bodyMsg = "<nfse:ConsultarLoteRpsRequest xmlns=\"http://nfse.abrasf.org.br\">";
                bodyMsg += "<nfseCabecMsg xmlns=\"\"><![CDATA[" + cabecalhoMsg + "]]></nfseCabecMsg>";
                bodyMsg += "<nfseDadosMsg xmlns=\"\"><![CDATA[" + msgDados + "]]></nfseDadosMsg>";
                bodyMsg += "</nfse:ConsultarLoteRpsRequest>";
                SoapMsgTx = String.Format(soapMsg, wSSecurity, bodyMsg);
                try
                {
                    SoapMsgRx = chamaWSHTTP2(Timeout, SoapMsgTx, Url, Versao, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception erro)
                {
                    msgResultado = String.Format(M5020, erro.Message);
                    cResultado = 5020;
                }
                // Empty default-namespace declarations are removed from the reply before outputXML
                // is extracted. The extractor is therefore given tags without a stray xmlns=""
                // attribute.
                Resposta = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");
                situacao = pegaSituacao(Resposta);
                listaNFSe = ExtrairNFSe(Resposta);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(Resposta);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(Resposta);
                listaMensagemRetornoLote = pegaListaMensagemRetornoLote(Resposta);
                return Resposta;
            }
            // Credentials come from nomeCertificado in the form "SENHA|a|b". The second field goes
            // into the Senha element and the third into FraseSecreta, inside Prestador. A wrong
            // prefix returns 5412.
            if (TabMunSuperNova.IndexOf(CMunicipio) > 0)
            {
                String usuario_SN = "";
                String senha_SN = "";
                if (String.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = String.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }
                else
                {
                    nomeCertificado = nomeCertificado.Trim();
                    if (nomeCertificado.StartsWith("SENHA|"))
                    {
                        try
                        {
                            string[] list = nomeCertificado.Split('|');
                            if (list.Length < 3)
                            {
                                msgResultado = String.Format(M5407, nomeCertificado);
                                cResultado = 5407;
                                return "";
                            }
                            usuario_SN = list[1].Trim();
                            senha_SN = list[2].Trim();
                        }
                        catch (Exception er)
                        {
                            msgResultado = String.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + er.Message + "]");
                            cResultado = 5406;
                            return "";
                        }
                    }
                    else
                    {
                        msgResultado = String.Format(M5412, nomeCertificado);
                        cResultado = 5412;
                        return "";
                    }
                }
                // No header is sent to this service. The client method takes only the data
                // document, and cabecalhoMsg is just cleared.
                cabecalhoMsg = "";
                msgDados = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                msgDados += "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                // Both credential fields are written after InscricaoMunicipal and before the
                // closing Prestador tag. They were already trimmed when split.
                msgDados += "<Senha>" + usuario_SN + "</Senha>";
                msgDados += "<FraseSecreta>" + senha_SN + "</FraseSecreta>";
                msgDados += "</Prestador>";
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados += "</ConsultarLoteRpsEnvio>";
                // Here the URL is assigned outside the try block, before the proxy and timeout are
                // configured. Other branches assign it inside the try.
                WSSuperNova.IuWebServiceIssDigitalservice consulta = new WSSuperNova.IuWebServiceIssDigitalservice();
                consulta.Url = Url;
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    consulta.Proxy = wp;
                }
                consulta.Timeout = Int32.Parse(Timeout);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    // The data document is the only argument, because this client's
                    // ConsultarLoteRps takes no header string.
                    Resposta = consulta.ConsultarLoteRps(msgDados);

                    if (String.IsNullOrEmpty(Resposta))
                    {
                        Resposta = "";
                        msgResultado = String.Format(M5018, Resposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException te)
                {
                    msgResultado = String.Format(M5015, Timeout.ToString(), te.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ce)
                {
                    msgResultado = String.Format(M5016, ce.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                situacao = pegaSituacao(Resposta);
                listaNFSe = ExtrairNFSe(Resposta);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(Resposta);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(Resposta);
                listaMensagemRetornoLote = pegaListaMensagemRetornoLote(Resposta);
                return Resposta;
            }
            // Authentication comes from nomeCertificado in the form "TOKEN|key". Only two fields
            // are required, so "TOKEN|k1" yields the key "k1" and any further fields are ignored.
            // A wrong prefix returns 5413.
            if (TabMunAgili.IndexOf(CMunicipio) > 0)
            {
                String UsuarioAgili = "";
                if (String.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = String.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }
                else
                {
                    nomeCertificado = nomeCertificado.Trim();
                    if (nomeCertificado.StartsWith("TOKEN|"))
                    {
                        try
                        {
                            string[] list = nomeCertificado.Split('|');
                            if (list.Length < 2)
                            {
                                msgResultado = String.Format(M5407, nomeCertificado);
                                cResultado = 5407;
                                return "";
                            }
                            UsuarioAgili = list[1].Trim();
                        }
                        catch (Exception er)
                        {
                            msgResultado = String.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + er.Message + "]");
                            cResultado = 5406;
                            return "";
                        }
                    }
                    else
                    {
                        msgResultado = String.Format(M5413, nomeCertificado);
                        cResultado = 5413;
                        return "";
                    }
                }
                // The header uses a fixed versao of 2.01. The data document is assembled the same
                // way as in the other ABRASF branches.
                cabecalhoMsg = String.Format("<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                msgDados = msgDados + "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<Prestador>";
                msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "</Prestador>";
                msgDados = msgDados + "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados = msgDados + "</ConsultarLoteRpsEnvio>";
                WSAgili.ServicoNFSe consulta = new WSAgili.ServicoNFSe();
                // The key is wrapped in a WSAgili.Token and set on the client as TokenValue before
                // the call, apart from the header and data strings.
                WSAgili.Token TokenValue = new WSAgili.Token();
                TokenValue.Chave = UsuarioAgili;
                consulta.TokenValue = TokenValue;
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    consulta.Proxy = wp;
                }
                consulta.Timeout = Int32.Parse(Timeout);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    consulta.Url = Url;
                    Resposta = consulta.ConsultarLoteRps(cabecalhoMsg, msgDados);
                    
                    if (String.IsNullOrEmpty(Resposta))
                    {
                        Resposta = "";
                        msgResultado = String.Format(M5018, Resposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException te)
                {
                    msgResultado = String.Format(M5015, Timeout.ToString(), te.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ce)
                {
                    msgResultado = String.Format(M5016, ce.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                situacao = pegaSituacao(Resposta);
                listaNFSe = ExtrairNFSe(Resposta);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(Resposta);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(Resposta);
                listaMensagemRetornoLote = pegaListaMensagemRetornoLote(Resposta);
                return Resposta;
            }
            // Branches handled above return before reaching this point, so only the tables below
            // take part in certificate lookup. When nomeCertificado is exactly "[SEM_CERTIFICADO]"
            // the lookup is skipped and certificado stays a newly constructed X509Certificate2.
            X509Certificate2 certificado = new X509Certificate2();
            if (nomeCertificado != "[SEM_CERTIFICADO]")
            {
                // buscaCertNome can rewrite nomeCertificado and fill certificado through its ref
                // parameters. Results 0 and 1 let execution continue; anything above 1 returns ""
                // with its message. This check runs before the remaining tables are tested, so a
                // failed lookup is reported even for a code that no later table contains.
                cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref certificado);
                if (cResultado > 1)
                    return "";
            }
            // The header is built without a namespace or XML declaration. The data document is
            // also built without a declaration, because both are placed as element text inside the
            // SOAP body.
            if (TabMunCoplan.IndexOf(CMunicipio) > 0)
            {
                cabecalhoMsg = "<cabecalho versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";
                msgDados = "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados += "</ConsultarLoteRpsEnvio>";

                String SoapMsg = "";
                // The envelope is SOAP 1.1, with the header and data slots filled through
                // String.Format.
                SoapMsg = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\"><soapenv:Header/><soapenv:Body><nfse:ConsultarLoteRpsRequest><nfseCabecMsg>{0}</nfseCabecMsg><nfseDadosMsg>{1}</nfseDadosMsg></nfse:ConsultarLoteRpsRequest></soapenv:Body></soapenv:Envelope>";

                // Instead of CDATA, header and data pass through trataEscape before insertion into
                // nfseCabecMsg and nfseDadosMsg, because they become element text.
                SoapMsgTx = String.Format(SoapMsg, trataEscape(cabecalhoMsg), trataEscape(msgDados));
                try
                {
                    SoapMsgRx = chamaWSHTTP2(Timeout, SoapMsgTx, Url, Versao, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception erro)
                {
                    msgResultado = String.Format(M5020, erro.Message);
                    cResultado = 5020;
                }
                // The reply is read from outputXML without removing xmlns="" declarations first,
                // unlike the branches that do.
                Resposta = extraiRespostaTXT(SoapMsgRx, "outputXML");
                situacao = pegaSituacao(Resposta);
                listaNFSe = ExtrairNFSe(Resposta);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(Resposta);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(Resposta);
                listaMensagemRetornoLote = pegaListaMensagemRetornoLote(Resposta);
                return Resposta;
            }
            // The data document uses the namespace this service defines, not the ABRASF one. The
            // header keeps the bare versao 2.00 form.
            if (TabMunfintelISS.IndexOf(CMunicipio) > 0)
            {
                cabecalhoMsg = "<cabecalho versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";
                msgDados = "<ConsultarLoteRpsEnvio xmlns=\"http://iss.pontagrossa.pr.gov.br/Arquivos/nfse.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados += "</ConsultarLoteRpsEnvio>";
                string SoapMsg = "";
                // This envelope uses the SOAP 1.2 envelope namespace, so it is posted through
                // chamaWSSOAP12. The operation elements are iss:cabecalho and iss:xml.
                SoapMsg = "<soapenv:Envelope xmlns:soapenv=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:iss=\"https://iss.pontagrossa.pr.gov.br\"><soapenv:Header/><soapenv:Body><iss:ConsultarLoteRps><iss:cabecalho>{0}</iss:cabecalho><iss:xml>{1}</iss:xml></iss:ConsultarLoteRps></soapenv:Body></soapenv:Envelope>";
                SoapMsgTx = String.Format(SoapMsg, trataEscape(cabecalhoMsg), trataEscape(msgDados));
                try
                {
                    // This is the first hand-built branch that passes the loaded certificado to
                    // the transport helper.
                    SoapMsgRx = chamaWSSOAP12(Timeout, SoapMsgTx, Url, Versao, certificado, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception erro)
                {
                    msgResultado = String.Format(M5020, erro.Message);
                    cResultado = 5020;
                }
                // The answer is taken from the ConsultarLoteRpsResult element of the reply.
                Resposta = extraiRespostaTXT(SoapMsgRx, "ConsultarLoteRpsResult");
                situacao = pegaSituacao(Resposta);
                listaNFSe = ExtrairNFSe(Resposta);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(Resposta);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(Resposta);
                listaMensagemRetornoLote = pegaListaMensagemRetornoLote(Resposta);
                return Resposta;
            }
            // No header is sent to this service, and cabecalhoMsg stays "". The data document
            // keeps its XML declaration, which is allowed because it travels as CDATA character
            // data.
            if (TabMunLINK3.IndexOf(CMunicipio) > 0)
            {
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                           "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados += "</ConsultarLoteRpsEnvio>";
                // The whole request goes into a single arg0 element inside impl:consultarLoteRps.
                // The template's only format item is {0}.
                string SoapMsgFormatadaTx = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:impl=\"http://impl.nfse.services.l3grp.link3.com.br/\"><soapenv:Header/><soapenv:Body><impl:consultarLoteRps><arg0><![CDATA[{0}]]></arg0></impl:consultarLoteRps></soapenv:Body></soapenv:Envelope>";
                SoapMsgTx = String.Format(SoapMsgFormatadaTx, msgDados);
                try
                {
                    SoapMsgRx = chamaWSHTTP2(Timeout, SoapMsgTx, Url, Versao, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception erro)
                {
                    msgResultado = String.Format(M5020, erro.Message);
                    cResultado = 5020;
                }
                // The result is read from the element named return in the SOAP reply.
                Resposta = extraiRespostaTXT(SoapMsgRx, "return");
                situacao = pegaSituacao(Resposta);
                listaNFSe = ExtrairNFSe(Resposta);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(Resposta);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(Resposta);
                listaMensagemRetornoLote = pegaListaMensagemRetornoLote(Resposta);

                return Resposta;
            }
            // Both documents keep their XML declarations, because the envelope carries them inside
            // CDATA sections. The header has a fixed versao of 2.00.
            if (TabMunDigiFred.IndexOf(CMunicipio) > 0)
            {
                cabecalhoMsg = String.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.00\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());
                string SOAP_MSG_FORMATADA_TX = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\"><soapenv:Header/><soapenv:Body><nfse:ConsultarLoteRpsRequest><nfseCabecMsg><![CDATA[{0}]]></nfseCabecMsg><nfseDadosMsg><![CDATA[{1}]]></nfseDadosMsg></nfse:ConsultarLoteRpsRequest></soapenv:Body></soapenv:Envelope>";
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                msgDados += "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados += "</ConsultarLoteRpsEnvio>";

                // cabecalhoMsg and msgDados fill {0} and {1} of the template in that order.
                SoapMsgTx = String.Format(SOAP_MSG_FORMATADA_TX, cabecalhoMsg, msgDados);
                try
                {
                    SoapMsgRx = chamaWSHTTP2(Timeout, SoapMsgTx, Url, Versao, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception erro)
                {
                    msgResultado = String.Format(M5020, erro.Message);
                    cResultado = 5020;
                }
                Resposta = extraiRespostaTXT(SoapMsgRx, "outputXML");
                situacao = pegaSituacao(Resposta);
                listaNFSe = ExtrairNFSe(Resposta);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(Resposta);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(Resposta);
                listaMensagemRetornoLote = pegaListaMensagemRetornoLote(Resposta);
                return Resposta;
            }
            // The same data document is sent in either environment; only the generated client
            // class changes. The header string is not used, because the client method takes the
            // data alone.
            if (TabMunISSe.IndexOf(CMunicipio) > 0)
            {
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                msgDados += "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados += "</ConsultarLoteRpsEnvio>";

                // Only tipoAmbiente 1 selects the WSMaringa client. Any other value, such as 2 or
                // 0, uses the WSMaringaTeste class, with the URL that SelURL_v2 returned for that
                // environment.
                if (tipoAmbiente == 1)
                {
                    WSMaringa.NfseServicesService wsMaringa = new WSMaringa.NfseServicesService();
                    wsMaringa.Url = Url;
                    // The certificate from buscaCertNome is attached to the client. If the lookup
                    // was skipped, this is the empty certificate constructed earlier.
                    wsMaringa.ClientCertificates.Add(certificado);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);
                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new NetworkCredential(usuario, senha);
                        }
                        wsMaringa.Proxy = wp;
                    }
                    wsMaringa.Timeout = Int32.Parse(Timeout);
                    // This branch restricts SecurityProtocol to TLS 1.2 alone and turns on
                    // Expect100Continue. Both are process-wide ServicePointManager settings that
                    // stay in effect for later connections.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    ServicePointManager.Expect100Continue = true;
                    try
                    {
                        Resposta = wsMaringa.ConsultarLoteRps(msgDados);

                        if (String.IsNullOrEmpty(Resposta))
                        {
                            Resposta = "";
                            msgResultado = String.Format(M5018, Resposta);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (TimeoutException te)
                    {
                        msgResultado = String.Format(M5015, Timeout.ToString(), te.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException ce)
                    {
                        msgResultado = String.Format(M5016, ce.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                }
                else
                {
                    // The test client follows exactly the same steps as the production branch
                    // above. A change to one usually needs to be mirrored in the other.
                    WSMaringaTeste.NfseServicesService wsMaringaTeste = new WSMaringaTeste.NfseServicesService();
                    wsMaringaTeste.Url = Url;
                    wsMaringaTeste.ClientCertificates.Add(certificado);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);
                        if (!String.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new NetworkCredential(usuario, senha);
                        }
                        wsMaringaTeste.Proxy = wp;
                    }
                    wsMaringaTeste.Timeout = Int32.Parse(Timeout);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    ServicePointManager.Expect100Continue = true;
                    try
                    {
                        Resposta = wsMaringaTeste.ConsultarLoteRps(msgDados);

                        if (String.IsNullOrEmpty(Resposta))
                        {
                            Resposta = "";
                            msgResultado = String.Format(M5018, Resposta);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (TimeoutException te)
                    {
                        msgResultado = String.Format(M5015, Timeout.ToString(), te.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException ce)
                    {
                        msgResultado = String.Format(M5016, ce.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                }
                situacao = pegaSituacao(Resposta);
                listaNFSe = ExtrairNFSe(Resposta);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(Resposta);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(Resposta);
                listaMensagemRetornoLote = pegaListaMensagemRetornoLote(Resposta);
                return Resposta;
            }
            // The request goes through a client whose operation method is Execute. It takes only
            // the data document and carries the client certificate.
            if (TabMunSistemas4R.IndexOf(CMunicipio) > 0)
            {
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                msgDados += "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados += "</ConsultarLoteRpsEnvio>";
                WS4RConsultarLoteRps.ConsultarLoteRps consulta = new WS4RConsultarLoteRps.ConsultarLoteRps();
                consulta.Url = Url;
                consulta.ClientCertificates.Add(certificado);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    consulta.Proxy = wp;
                }
                consulta.Timeout = Int32.Parse(Timeout);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    Resposta = consulta.Execute(msgDados);

                    if (String.IsNullOrEmpty(Resposta))
                    {
                        Resposta = "";
                        msgResultado = String.Format(M5018, Resposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException te)
                {
                    msgResultado = String.Format(M5015, Timeout.ToString(), te.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ce)
                {
                    msgResultado = String.Format(M5016, ce.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                situacao = pegaSituacao(Resposta);
                listaNFSe = ExtrairNFSe(Resposta);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(Resposta);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(Resposta);
                listaMensagemRetornoLote = pegaListaMensagemRetornoLote(Resposta);
                return Resposta;
            }
            if (TabMunTECNOS.IndexOf(CMunicipio) > 0)
            {
                // The header is fixed, with versao and versaoDados both set to 20.01 and the
                // service's own namespace. The caller's versao is not used anywhere in this
                // branch.
                cabecalhoMsg = "<?xml version=\"1.0\" encoding=\"utf-8\"?><cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" versao=\"20.01\" xmlns=\"http://www.nfse-tecnos.com.br/nfse.xsd\"><versaoDados>20.01</versaoDados></cabecalho>";
                msgDados = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                // The data root also declares the xmldsig and xsi prefixes and an
                // xsi:schemaLocation pairing the ABRASF namespace with its schema file name.
                msgDados += "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\" xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.abrasf.org.br/nfse.xsd nfse_v2.01.xsd \">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!string.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados += "</ConsultarLoteRpsEnvio>";
                WSTecnosConsultaLoteRPS.ConsultaLoteRPS consulta = new WSTecnosConsultaLoteRPS.ConsultaLoteRPS();
                consulta.Url = Url;
                // This is the only generated-client branch that checks the no-certificate marker.
                // With "[SEM_CERTIFICADO]" the request goes out without a client certificate.
                if (nomeCertificado != "[SEM_CERTIFICADO]")
                {
                    consulta.ClientCertificates.Add(certificado);
                }
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    consulta.Proxy = wp;
                }
                consulta.Timeout = Int32.Parse(Timeout);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    // The argument order is reversed compared with the other clients: data
                    // document first, header second.
                    Resposta = consulta.mConsultaLoteRPS(msgDados, cabecalhoMsg);
                    
                    if (String.IsNullOrEmpty(Resposta))
                    {
                        Resposta = "";
                        msgResultado = String.Format(M5018, Resposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException te)
                {
                    msgResultado = String.Format(M5015, Timeout.ToString(), te.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ce)
                {
                    msgResultado = String.Format(M5016, ce.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                situacao = pegaSituacao(Resposta);
                listaNFSe = ExtrairNFSe(Resposta);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(Resposta);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(Resposta);
                listaMensagemRetornoLote = pegaListaMensagemRetornoLote(Resposta);
                return Resposta;
            }
            if (TabMunJP.IndexOf(CMunicipio) > 0)
            {
                // The header keeps its XML declaration and a fixed versao of 2.02. Both strings
                // are passed separately to the client, together with the certificate.
                cabecalhoMsg = String.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                msgDados += "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados += "</ConsultarLoteRpsEnvio>";
                WSJPessoa.NfseWSService consulta = new WSJPessoa.NfseWSService();
                consulta.Url = Url;
                consulta.ClientCertificates.Add(certificado);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    consulta.Proxy = wp;
                }
                consulta.Timeout = Int32.Parse(Timeout);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    Resposta = consulta.ConsultarLoteRps(cabecalhoMsg, msgDados);

                    if (String.IsNullOrEmpty(Resposta))
                    {
                        Resposta = "";
                        msgResultado = String.Format(M5018, Resposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException te)
                {
                    msgResultado = String.Format(M5015, Timeout.ToString(), te.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ce)
                {
                    msgResultado = String.Format(M5016, ce.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                situacao = pegaSituacao(Resposta);
                listaNFSe = ExtrairNFSe(Resposta);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(Resposta);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(Resposta);
                listaMensagemRetornoLote = pegaListaMensagemRetornoLote(Resposta);
                return Resposta;
            }
            if (TabMunWebISS_v2.IndexOf(CMunicipio) > 0)
            {
                // The header carries a fixed versao of 2.02 in the ABRASF namespace. Neither
                // document has an XML declaration, although both travel as CDATA.
                cabecalhoMsg = "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";
                msgDados = "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados += "</ConsultarLoteRpsEnvio>";
                // The envelope is built by plain concatenation rather than String.Format, so
                // braces in any value need no special handling.
                string SoapMsg = "";
                SoapMsg += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
                SoapMsg += "<soapenv:Header/>";
                SoapMsg += "<soapenv:Body>";
                SoapMsg += "<nfse:ConsultarLoteRpsRequest>";
                SoapMsg += "<nfseCabecMsg><![CDATA[" + cabecalhoMsg + "]]></nfseCabecMsg>";
                SoapMsg += "<nfseDadosMsg><![CDATA[" + msgDados + "]]></nfseDadosMsg>";
                SoapMsg += "</nfse:ConsultarLoteRpsRequest>";
                SoapMsg += "</soapenv:Body>";
                SoapMsg += "</soapenv:Envelope>";
                SoapMsgTx = SoapMsg;
                try
                {
                    // chamaWSHTTPS2 receives the certificate and posts the envelope. Its result
                    // code and message replace the values from the earlier steps unless it throws,
                    // in which case 5020 applies.
                    SoapMsgRx = chamaWSHTTPS2(Timeout, SoapMsgTx, Url, Versao, certificado, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception erro)
                {
                    msgResultado = String.Format(M5020, erro.Message);
                    cResultado = 5020;
                }
                // xmlns="" declarations are stripped from the reply before outputXML is extracted,
                // as in the SAATRI branch.
                Resposta = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");
                situacao = pegaSituacao(Resposta);
                listaNFSe = ExtrairNFSe(Resposta);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(Resposta);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(Resposta);
                listaMensagemRetornoLote = pegaListaMensagemRetornoLote(Resposta);
                return Resposta;
            }
            if (TabMunAVMB.IndexOf(CMunicipio) > 0)
            {
                // Here the caller's versao fills both the versao attribute and versaoDados. A
                // value of "2.02" therefore appears twice, and the header also declares the dsig
                // prefix.
                cabecalhoMsg = "<cabecalho versao=\"" + versao.Trim() + "\" xmlns:dsig=\"http://www.w3.org/2000/09/xmldsig#\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                               "<versaoDados>" + versao.Trim() + "</versaoDados>" +
                               "</cabecalho>";
                msgDados = "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    // separaIM_v2 splits IMPrestador into two parts, written as InscricaoMunicipal
                    // and Token. An empty IMPrestador skips both elements, so no Token is sent
                    // either.
                    string _inscMunicipal = "";
                    string _token = "";
                    separaIM_v2(IMPrestador, out _inscMunicipal, out _token);
                    msgDados += "<InscricaoMunicipal>" + _inscMunicipal + "</InscricaoMunicipal>";
                    msgDados += "<Token>" + _token + "</Token>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados += "</ConsultarLoteRpsEnvio>";
                string SoapMsg = "";
                SoapMsg += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns=\"http://nfse.abrasf.org.br\">";
                SoapMsg += "<soapenv:Header/>";
                SoapMsg += "<soapenv:Body>";
                // The documents are inserted as raw markup under parameters, with no CDATA and no
                // trataEscape. They therefore become child elements of the envelope and must be
                // well-formed XML on their own.
                SoapMsg += "<ConsultarLoteRps><parameters>";
                SoapMsg += "<nfseCabecMsg>" + cabecalhoMsg + "</nfseCabecMsg>";
                SoapMsg += "<nfseDadosMsg>" + msgDados + "</nfseDadosMsg>";
                SoapMsg += "</parameters></ConsultarLoteRps>";
                SoapMsg += "</soapenv:Body>";
                SoapMsg += "</soapenv:Envelope>";
                SoapMsgTx = SoapMsg;
                try
                {
                    // This branch uses chamaWSHTTPS3 and passes the certificate. The result-code
                    // handling is the same as in the other hand-built branches.
                    SoapMsgRx = chamaWSHTTPS3(Timeout, SoapMsgTx, Url, Versao, certificado, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception erro)
                {
                    msgResultado = String.Format(M5020, erro.Message);
                    cResultado = 5020;
                }
                Resposta = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");
                situacao = pegaSituacao(Resposta);
                listaNFSe = ExtrairNFSe(Resposta);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(Resposta);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(Resposta);
                listaMensagemRetornoLote = pegaListaMensagemRetornoLote(Resposta);
                return Resposta;
            }
            if (TabMunTiplan_v2.IndexOf(CMunicipio) > 0)
            {
                // Both the versao attribute and versaoDados come from the caller's trimmed versao.
                cabecalhoMsg = String.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"{0}\"><versaoDados>{1}</versaoDados></cabecalho>", versao.Trim(), versao.Trim());
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                msgDados += "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados += "</ConsultarLoteRpsEnvio>";
                WSTiplanv2.NfseWSService consulta = new WSTiplanv2.NfseWSService();
                consulta.Url = Url;
                consulta.ClientCertificates.Add(certificado);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    consulta.Proxy = wp;
                }
                consulta.Timeout = Int32.Parse(Timeout);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    Resposta = consulta.ConsultarLoteRps(cabecalhoMsg, msgDados);

                    if (String.IsNullOrEmpty(Resposta))
                    {
                        Resposta = "";
                        msgResultado = String.Format(M5018, Resposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException te)
                {
                    msgResultado = String.Format(M5015, Timeout.ToString(), te.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ce)
                {
                    msgResultado = String.Format(M5016, ce.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                situacao = pegaSituacao(Resposta);
                listaNFSe = ExtrairNFSe(Resposta);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(Resposta);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(Resposta);
                listaMensagemRetornoLote = pegaListaMensagemRetornoLote(Resposta);
                return Resposta;
            }
            // An inline list is tested here instead of a TabMun table. Matching is by substring,
            // so 3202405 is found at index 1 and 3118601 at index 23, after the 22-character first
            // entry. Any fragment of an entry that appears past the first character also counts as
            // a match.
            if (("[3202405-Guarapari/ES]" +
                "[3118601-Contagem/MG]" +
                "[3113404-Caratinga/MG]" +
                "[3511102-Catanduva/SP]" +
                "[3525201-Jarinu/SP]" +
                "[3504008-Assis/SP]" +
                "[3305505-Saquarema/RJ]" +
                "[4313375-Nova Santa Rita/RS]" +
                "[4201307-Araquari/SC]" +
                "[4310207-Ijui/RS]" +
                "[4205902-Gaspar/SC]" +
                "[4118501-Pato Branco/PR]" +
                "[4309407-Guapore/RS]" +
                "[3541505-Presidente Venceslau/SP]" +
                "[3530300-Mirassol/SP]").IndexOf(CMunicipio) > 0)
            {
                cabecalhoMsg = String.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"{0}\"><versaoDados>{1}</versaoDados></cabecalho>", versao.Trim(), versao.Trim());
                // The header is passed as a WSPronin203.Cabecalho object set on
                // consulta.cabecalho, with versao and versaoDados from the trimmed versao, rather
                // than as a string argument.
                WSPronin203.Cabecalho cabec = new WSPronin203.Cabecalho();
                cabec.versao = versao.Trim();
                cabec.versaoDados = versao.Trim();
                msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                // In this branch the data root element has no namespace declaration, unlike the
                // other branches.
                msgDados += "<ConsultarLoteRpsEnvio>";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados += "</ConsultarLoteRpsEnvio>";
                WSPronin203.BasicHttpBinding_INFSEConsultas consulta = new WSPronin203.BasicHttpBinding_INFSEConsultas();
                consulta.cabecalho = cabec;
                consulta.Url = Url;
                consulta.ClientCertificates.Add(certificado);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    consulta.Proxy = wp;
                }
                consulta.Timeout = Int32.Parse(Timeout);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    // The client method takes only the data document. The header reaches the call
                    // through the cabecalho property set above.
                    Resposta = consulta.ConsultarLoteRps(msgDados);
                    
                    if (String.IsNullOrEmpty(Resposta))
                    {
                        Resposta = "";
                        msgResultado = String.Format(M5018, Resposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException te)
                {
                    msgResultado = String.Format(M5015, Timeout.ToString(), te.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ce)
                {
                    msgResultado = String.Format(M5016, ce.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                situacao = pegaSituacao(Resposta);
                listaNFSe = ExtrairNFSe(Resposta);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(Resposta);
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(Resposta);
                listaMensagemRetornoLote = pegaListaMensagemRetornoLote(Resposta);
                return Resposta;
            }
            // When no table matches, the call fails with 5602 and the municipality code in the
            // message. Only codes that passed SelURL_v2 and any certificate lookup get this far.
            msgResultado = String.Format(M5602, CMunicipio);
            cResultado = 5602;
            return "";
        }
    }
}
