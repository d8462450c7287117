/*
 * Sends an RPS batch XML to the web service of the municipality given by cMunicipio and returns
 * the service's reply text, with cResultado and msgResultado reporting the outcome. The method
 * first checks the municipality code, the provider CNPJ and the licence, then asks SelURL for the
 * endpoint, the timeout and whether the server certificate must be validated. A chain of branches,
 * keyed either on an exact IBGE code or on membership in one of the TabMun tables, then builds the
 * request in one of three ways: a generated SOAP proxy class, the chamaWSHTTP helpers, or a
 * hand-built HttpWebRequest. The first branch that matches returns, and a code that matches no
 * branch ends with 5602. Most branches finish by parsing the reply into numeroLote,
 * dataRecebimento, protocolo and listaMensagemRetorno. Several branches change process-wide
 * ServicePointManager settings, and ignoreCertCallback is attached before a call and detached in a
 * finally after it.
 */
namespace NFSe_Util {

    using System;
    using System.IO;
    using System.Net;
    using System.Web;
    using System.Xml;
    using System.Net.Security;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.Text;
    using System.Security.Cryptography.X509Certificates;
    using System.Collections;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;

    public partial class Util : NFSeLibrary_Interface {

        #region EnviaLoteRPS
        /*
         *Metodo que envia o arquivo XML de transmissão de lote RPS.
         *@param cMunicipio é o código IBGE do municipio.
         *@param nomeCertificado é o nome certificado do repositorio de certificados que se deseja utilizar para a assinatura das mensagens.
         *@param tipoAmbiente é a variável que identifica o tipo de ambiente que a ser utilizado (produção/homologação).
         *@param versao é a variável que identifica a versão do XML (usada somente por alguns municípios).
         *@param msgDados é o arquivo XML de transmissão de lote com o conteúdo e sua assinatura, realizadas prevamente.
         *@param cResultado é a variável que identifica se a operação foi executada com sucesso (10000 -> executado/0 -> falha na operação).
         *@param msgResultado é o conteúdo do XML de retorno ou a mensagem de erro ocorrida.
         *@param CNPJPrestador é o CNPJ do prestador dos serviços. 
         *@param numeroLote é o número do lote fornecido pelo servidor.
         *@param dataRecebimento é a data de recebimento que o servidor está realizando.
         *@param protocolo é o número do protocolo que o servidor forneceu.
         *@param listaMensagemRetorno é a lista de mensagens que o servidor devolveu. Normalmente é o conjunto de alertas e erros que possuem.
         * Retorno: o XML de retorno do servidor (vazio em caso de falha).
         */
        #endregion EnviaLoteRPS
        public string EnviaLoteRPS(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados, out int cResultado, out string msgResultado, string CNPJPrestador, out string numeroLote, out string dataRecebimento, out string protocolo, out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca) {
            // cabecalho holds the header text sent by the proxy operations that take a separate
            // header argument; URL, strTimeOut and servico are filled by SelURL, and cnpjEmitente
            // receives the trimmed provider CNPJ.
            string cabecalho = "", URL, strTimeOut, servico, cnpjEmitente;
            // strRetorno is the value every exit returns; it starts empty, so a failure before any
            // reply has arrived, including one caught by the outer handler, hands back an empty
            // string.
            string strRetorno = "";
            // All out strings are given empty values here, so any early return, and any branch
            // that never parses the reply, leaves numeroLote, dataRecebimento, protocolo and
            // listaMensagemRetorno as empty strings rather than unassigned.
            msgResultado = "";
            cabecalho = "";
            protocolo = "";
            dataRecebimento = "";
            numeroLote = "";
            listaMensagemRetorno = "";
            // The outer try catches anything the branches do not handle themselves. For example,
            // in the proxy branches int.Parse(strTimeOut) runs before their inner try, so a
            // non-numeric timeout throws FormatException here and ends as 5021, with the message
            // and stack trace in msgResultado.
            try {
                #region consistência parametros entrada
                // The municipality code drives every branch below, so a null or empty value
                // returns 5601 at once, before any licence or URL lookup is made.
                if (string.IsNullOrEmpty(cMunicipio)) {
                    msgResultado = string.Format(M5601);
                    cResultado = 5601;
                    return "";
                }
                // An empty CNPJ fails with 5605 before ValidarCNPJ runs, so ValidarCNPJ never
                // receives null from this method.
                if (string.IsNullOrEmpty(CNPJPrestador)) {
                    msgResultado = string.Format(M5605);
                    cResultado = 5605;
                    return "";
                }
                // The trimmed copy is what the licence check receives; ValidarCNPJ below gets the
                // value exactly as the caller passed it, and on failure M5606 reports that
                // untrimmed value.
                cnpjEmitente = CNPJPrestador.Trim();
                bool valCNPJ = ValidarCNPJ(CNPJPrestador);
                if (!valCNPJ) {
                    msgResultado = string.Format(M5606, CNPJPrestador);
                    cResultado = 5606;
                    return "";
                }
                // Any positive result from ValidaLicenca2 stops the send and is returned to the
                // caller as is, with ValidaLicenca2's own message in msgResultado; zero or below
                // lets the call continue.
                cResultado = ValidaLicenca2(tipoAmbiente, cnpjEmitente, licenca, out msgResultado, "EnviaLoteRPS", true);
                if (cResultado > 0) {
                    return "";
                }

                // With the default of true, the server certificate is validated normally. SelURL
                // overwrites this value, and a false result makes the branches below attach
                // ignoreCertCallback around their call.
                bool certificadoObrigatorio = true;

                // SelURL maps the municipality, the environment and the operation name
                // RecepcionarLoteRPS to the endpoint URL, the timeout text and the certificate
                // flag. The branches later parse the timeout with int.Parse and pass it to
                // properties that count milliseconds. A positive return stops the method with
                // SelURL's message.
                cResultado = SelURL(cMunicipio, tipoAmbiente, "RecepcaoLoteRPS", out URL, out msgResultado, out strTimeOut, out servico, out certificadoObrigatorio);
                if (cResultado > 0) {
                    return "";
                }

                // Starts as an empty certificate object that buscaCertNome fills by reference
                // further down. The three branches that run before that lookup never attach it;
                // they read login data packed into nomeCertificado instead.
                X509Certificate2 x509Cert2 = new X509Certificate2();

                #endregion consistêncaia parametros entrada

                #region municipios  ISSWeb
                // IndexOf returns -1 when the code is absent and the position of the first match
                // otherwise, so this test is true only when the code occurs somewhere after the
                // first character of the table string.
                if (TabMunISSWeb.IndexOf(cMunicipio) > 0) {
                    //Pelotas - RS
                    string cpfcnpjUser = "", chaveUsuario = "";

                    #region busca CPF/CNPJ e ChaveUSuario

                    // In this branch nomeCertificado carries login data instead of a certificate
                    // name, so a null or empty value fails with 5406 before any parsing.
                    if (string.IsNullOrEmpty(nomeCertificado)) {
                        msgResultado = string.Format(M5406, "");
                        cResultado = 5406;
                        return "";
                    }
                    nomeCertificado = nomeCertificado.Trim();

                    // The expected layout is CPF|cpfcnpjUser|chaveUsuario, split on the pipe: for
                    // CPF|111|abc, sp[1] is 111 and sp[2] is abc, and any parts after the third
                    // are ignored. Fewer than three parts gives 5407, and a value without the CPF|
                    // prefix gives 5409.
                    if (nomeCertificado.StartsWith("CPF|")) {
                        try {
                            var sp = nomeCertificado.Split('|');
                            if (sp.Length < 3) {
                                msgResultado = string.Format(M5407, nomeCertificado);
                                cResultado = 5407;
                                return "";
                            }
                            cpfcnpjUser = sp[1].Trim();
                            chaveUsuario = sp[2].Trim();
                        }
                        catch (System.Exception Exc) {
                            // Any exception raised while splitting is reported as 5406, with the
                            // nomeCertificado value and the exception message appended to the
                            // text.
                            msgResultado = string.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + Exc.Message + "]");
                            cResultado = 5406;
                            return "";
                        }
                    }
                    else {
                        msgResultado = string.Format(M5409, nomeCertificado);
                        cResultado = 5409;
                        return "";
                    }

                    #endregion busca CPF/CNPJ e ChaveUSuario
                    string nfdEntradaXml = "";
                    nfdEntradaXml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:web=\"http://webservices.sil.com/\"><soapenv:Header/><soapenv:Body><web:nfdEntrada>";
                    nfdEntradaXml += "<cpfUsuario>{0}</cpfUsuario><hashSenha>{1}</hashSenha><codigoMunicipio>{2}</codigoMunicipio>";
                    nfdEntradaXml += "<nfd>{3}</nfd>";
                    nfdEntradaXml += "</web:nfdEntrada></soapenv:Body></soapenv:Envelope>";
                    // The placeholders are filled as follows: {0} gets the user taken from
                    // nomeCertificado, {1} gets chaveUsuario after cSha1B64, {2} gets the
                    // municipality code, and {3} gets the batch XML after eliminaDecXML and then
                    // trataEscape, placed inside the nfd element.
                    nfdEntradaXml = string.Format(nfdEntradaXml, cpfcnpjUser, cSha1B64(chaveUsuario), cMunicipio, trataEscape(eliminaDecXML(msgDados)));
                    // msgDados is a ref parameter, so after this line the caller gets back the
                    // complete SOAP envelope that was sent instead of the original batch XML.
                    msgDados = nfdEntradaXml;
                    string wSoapAction = "\"http://webservices.sil.com/WSEntrada/nfdEntradaRequest\"";
                    // For these two municipality codes the SOAPAction header is sent as an empty
                    // quoted value instead of the operation URI; every other code in the table
                    // keeps the default action.
                    if (cMunicipio == "3205002" || cMunicipio == "3551702") {
                        wSoapAction = "\"\"";
                    }
                    // chamaWSHTTP sets cResultado and msgResultado itself. Its raw response is
                    // returned with no SOAP body extraction and no lot parsing, so the lot, date,
                    // protocol and message outputs stay empty for this branch.
                    strRetorno = chamaWSHTTP(strTimeOut, msgDados, URL, wSoapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                    return strRetorno;
                }
                #endregion municipios  ISSWeb

                #region municipios SimplISS
                // Uses the same login-in-nomeCertificado scheme as the branch above, with no
                // client certificate and an empty value rejected as 5406.
                if (TabMunSimplISS.IndexOf(cMunicipio) > 0) {
                    //Abreu e Lima - PE
                    string _CnpjPrestador = "", _Senha = "";
                    if (string.IsNullOrEmpty(nomeCertificado)) {
                        msgResultado = string.Format(M5406, "");
                        cResultado = 5406;
                        return "";
                    }
                    nomeCertificado = nomeCertificado.Trim();
                    // The layout here is CNPJ|_CnpjPrestador|_Senha, for example CNPJ|222|pw,
                    // which gives 222 and pw. A missing third part gives 5407 and a different
                    // prefix gives 5410.
                    if (nomeCertificado.StartsWith("CNPJ|")) {
                        try {
                            var sp = nomeCertificado.Split('|');
                            if (sp.Length < 3) {
                                msgResultado = string.Format(M5407, nomeCertificado);
                                cResultado = 5407;
                                return "";
                            }
                            _CnpjPrestador = sp[1].Trim();
                            _Senha = sp[2].Trim();
                        }
                        catch (System.Exception Exc) {
                            msgResultado = string.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + Exc.Message + "]");
                            cResultado = 5406;
                            return "";
                        }
                    }
                    else {
                        msgResultado = string.Format(M5410, nomeCertificado);
                        cResultado = 5410;
                        return "";
                    }

                    string assinaturaLote = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:sis=\"http://www.sistema.com.br/Sistema.Ws.Nfse\" xmlns:nfse=\"http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd\" xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\" xmlns:sis1=\"http://www.sistema.com.br/Sistema.Ws.Nfse.Cn\">";
                    assinaturaLote += "<soapenv:Header/><soapenv:Body>";
                    assinaturaLote += "<sis:RecepcionarLoteRps>{0}";
                    assinaturaLote += "<sis:pParam><sis1:P1>{1}</sis1:P1><sis1:P2>{2}</sis1:P2></sis:pParam>";
                    assinaturaLote += "</sis:RecepcionarLoteRps></soapenv:Body></soapenv:Envelope>";
                    // {0} receives the batch with its XML declaration removed, inserted as markup
                    // directly inside RecepcionarLoteRps. {1} and {2} receive the CNPJ and
                    // password after SecurityElement.Escape, which turns characters such as < and
                    // & into entities, so a password a&b is sent as a&amp;b and the envelope stays
                    // well-formed. msgDados is left unchanged here.
                    assinaturaLote = string.Format(assinaturaLote, eliminaDecXML(msgDados), System.Security.SecurityElement.Escape(_CnpjPrestador.Trim()), System.Security.SecurityElement.Escape(_Senha.Trim()));
                    string wSoapAction = "\"http://www.sistema.com.br/Sistema.Ws.Nfse/INfseService/RecepcionarLoteRps\"";
                    string soapResult = "";
                    soapResult = chamaWSHTTP(strTimeOut, assinaturaLote, URL, wSoapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                    // The reply is processed whatever code chamaWSHTTP set. ExtSoapBody is applied
                    // first, and its result is both what the two parsers read and what is returned
                    // to the caller.
                    soapResult = ExtSoapBody(soapResult);
                    numeroLote = pegaEnviarLoteRPS(soapResult, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno(soapResult);
                    strRetorno = soapResult;
                    return strRetorno;

                }
                #endregion municipios SimplISS

                #region municipios SIGISS
                // Builds the envelope by string formatting and picks the transport by code:
                // 4113700 gets its own namespace and a GerarNota wrapper sent through chamaWSHTTP,
                // while every other code in the table goes through chamaWSHTTPSSL.
                if (TabMunSIGISS.IndexOf(cMunicipio) > 0) {
                    string ReceberLoteRpsXml = "";
                    string wSoapAction = "";
                    switch (cMunicipio) {
                        case "4113700": //Londrina-PR
                            ReceberLoteRpsXml = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:v1=\"http://iss.londrina.pr.gov.br/ws/v1_01\">";
                            ReceberLoteRpsXml += "<soapenv:Header/><soapenv:Body>";
                            ReceberLoteRpsXml += "<v1:GerarNota>{0}</v1:GerarNota>";
                            ReceberLoteRpsXml += "</soapenv:Body></soapenv:Envelope>";
                            wSoapAction = "\"http://iss.londrina.pr.gov.br/ws/v1_01#GerarNota\"";
                            // The batch, without its declaration, is placed unescaped inside
                            // GerarNota, and msgDados is overwritten with the whole envelope so
                            // the caller sees what was sent.
                            ReceberLoteRpsXml = string.Format(ReceberLoteRpsXml, eliminaDecXML(msgDados));
                            msgDados = ReceberLoteRpsXml;
                            strRetorno = chamaWSHTTP(strTimeOut, msgDados, URL, wSoapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                            break;
                        default:
                            ReceberLoteRpsXml = "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:urn=\"urn:sigiss_ws\">";
                            ReceberLoteRpsXml += "<soapenv:Header/><soapenv:Body>{0}</soapenv:Body></soapenv:Envelope>";
                            wSoapAction = "\"urn:sigiss_ws#GerarNota\"";
                            // Here the batch itself, without its declaration, becomes the entire
                            // SOAP body content with no wrapper element; msgDados again receives
                            // the full envelope.
                            ReceberLoteRpsXml = string.Format(ReceberLoteRpsXml, eliminaDecXML(msgDados));
                            msgDados = ReceberLoteRpsXml;
                            strRetorno = chamaWSHTTPSSL(strTimeOut, msgDados, URL, wSoapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                            break;
                    }
                    // Both variants return the ExtSoapBody result and skip lot parsing, so the
                    // lot, date, protocol and message outputs stay empty; cResultado is whatever
                    // the HTTP helper set.
                    strRetorno = ExtSoapBody(strRetorno);
                    return strRetorno;

                }
                #endregion municipios SIGISS


                // Every branch from here on presents a client certificate. buscaCertNome resolves
                // nomeCertificado, which it may change because it is passed by reference, and
                // loads x509Cert2. Results of 0 and 1 both let the send continue; anything above 1
                // stops with that code.
                cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref x509Cert2);
                if (cResultado > 1) {
                    return "";
                }

                #region municipios BH
                // First of the generated-proxy branches, which share one sequence: set the
                // endpoint, attach the certificate, optionally route through an authenticated
                // proxy, set the timeout, call the operation, map empty replies to 5018 and others
                // to 5000, map exceptions to codes, then parse the reply.
                if (TabMunpBH.IndexOf(cMunicipio) > 0) {
                    //Belo Horizonte - MG
                    NFSe_Util.WSNFSe.NfseWSService myWS;
                    myWS = new NFSe_Util.WSNFSe.NfseWSService();
                    // The endpoint comes from SelURL for the chosen environment and overrides
                    // whatever default address the proxy class was generated with.
                    myWS.Url = URL;
                    // The certificate loaded by buscaCertNome is offered as the TLS client
                    // certificate, and only on this proxy instance.
                    myWS.ClientCertificates.Add(x509Cert2);
                    //Criação do proxy caso passado
                    if (!string.IsNullOrEmpty(proxy)) {
                        WebProxy proxys;
                        // The second argument makes the WebProxy bypass the proxy for local
                        // addresses. Credentials are attached only when a user name is given, so a
                        // user with an empty senha still gets a NetworkCredential with an empty
                        // password.
                        proxys = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario)) {
                            proxys.Credentials = new NetworkCredential(usuario, senha);
                        }
                        myWS.Proxy = proxys;
                    }
                    //informa Time Out para o SOAP
                    myWS.Timeout = int.Parse(strTimeOut);
                    if (!certificadoObrigatorio) {
                        // ServerCertificateValidationCallback is a static, process-wide delegate.
                        // While ignoreCertCallback is attached it is consulted for every HTTPS
                        // connection the process opens, not only this one. The matching removal is
                        // in the finally below.
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    try {
                        // These three ServicePointManager settings are process-wide and are not
                        // restored afterwards. This branch turns Expect100Continue on, raises the
                        // per-host connection limit to 9999 and restricts new connections to TLS
                        // 1.2 only, so later calls from any branch inherit them until something
                        // changes them again.
                        System.Net.ServicePointManager.Expect100Continue = true;
                        System.Net.ServicePointManager.DefaultConnectionLimit = 9999;
                        System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        cabecalho = "";
                        // The header declares data version 1.00 in the nfse.xsd namespace and is
                        // passed as a separate argument next to the batch.
                        cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"1.00\"><versaoDados>1.00</versaoDados></cabecalho>";
                        strRetorno = myWS.RecepcionarLoteRps(cabecalho,
                            msgDados);

                        // A null or empty reply counts as failure 5018 and is normalised to an
                        // empty string, so neither the parsers below nor the caller receive null.
                        // Any non-empty text, even a rejection document, counts as 5000 and is
                        // left to the parsers to interpret.
                        if (string.IsNullOrEmpty(strRetorno)) {
                            strRetorno = "";
                            msgResultado = string.Format(M5018, strRetorno);
                            cResultado = 5018;
                        }
                        else {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException timeEx) {
                        // The handlers are tried in order. TimeoutException gives 5015 with the
                        // configured timeout text, CryptographicException gives 5016, and any
                        // other exception, such as a WebException or SoapException, goes to
                        // trataConectividade, which chooses both the code and the message.
                        msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                        msgResultado = string.Format(M5016, cryptoEx.Message);
                        cResultado = 5016;
                    }
                    catch (System.Exception e) {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally {
                        // The finally runs whether the call succeeded or threw, so every += of the
                        // callback above is paired with a -=; removing a delegate that is not
                        // attached has no effect.
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // Parsing runs on every outcome, including failures where strRetorno is still
                    // empty, so in those cases the lot outputs are whatever these helpers produce
                    // from empty text.
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                    return strRetorno;
                }
                #endregion municipios BH

                #region municipios ISSNet
                // Same proxy sequence, but RecepcionarLoteRps takes only the batch and no header.
                if (TabMunISSNET.IndexOf(cMunicipio) > 0) {
                    //Criciúma - SC
                    NFSe_Util.WSISSDigital.Servicos myWS;
                    myWS = new NFSe_Util.WSISSDigital.Servicos();
                    myWS.Url = URL;
                    myWS.ClientCertificates.Add(x509Cert2);
                    //Criação do proxy caso passado
                    if (!string.IsNullOrEmpty(proxy)) {
                        WebProxy proxys;
                        proxys = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario)) {
                            proxys.Credentials = new NetworkCredential(usuario, senha);
                        }
                        myWS.Proxy = proxys;
                    }
                    //informa Time Out para o SOAP
                    myWS.Timeout = int.Parse(strTimeOut);
                    if (!certificadoObrigatorio) {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    // SecurityProtocol is set outside the try to allow SSL 3 or TLS 1.2. It stays
                    // that way for the whole process, replacing the TLS 1.2-only value set by the
                    // first proxy branch if that branch ran earlier.
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try {
                        strRetorno = myWS.RecepcionarLoteRps(
                                msgDados);

                        // Empty and non-empty replies are handled with the same 5018/5000 rule as
                        // in the first proxy branch.
                        if (string.IsNullOrEmpty(strRetorno)) {
                            strRetorno = "";
                            msgResultado = string.Format(M5018, strRetorno);
                            cResultado = 5018;
                        }
                        else {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }

                    }
                    catch (System.TimeoutException timeEx) {
                        msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                        msgResultado = string.Format(M5016, cryptoEx.Message);
                        cResultado = 5016;
                    }
                    catch (System.Exception e) {
                        // trataConectividade receives only the exception message prefixed with
                        // Erro:, and it is the only place where the code for non-timeout,
                        // non-crypto failures is decided.
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally {
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // The standard parsers read the raw reply text, since no SOAP body extraction
                    // is needed when a generated proxy returns the operation result directly.
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                    return strRetorno;
                }
                #endregion municipios ISSNet

                #region municipios Salvador
                // Matched by exact IBGE code instead of table membership; the proxy operation is
                // EnviarLoteRPS with the batch as its only argument.
                if (cMunicipio == "2927408") {
                    //Salvador - BA
                    NFSe_Util.WSSalvadorEnvioLoteRPS.EnvioLoteRPS myWS;
                    myWS = new NFSe_Util.WSSalvadorEnvioLoteRPS.EnvioLoteRPS();
                    myWS.Url = URL;
                    myWS.ClientCertificates.Add(x509Cert2);
                    //Criação do proxy caso passado
                    if (!string.IsNullOrEmpty(proxy)) {
                        WebProxy proxys;
                        proxys = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario)) {
                            proxys.Credentials = new NetworkCredential(usuario, senha);
                        }
                        myWS.Proxy = proxys;
                    }
                    //informa Time Out para o SOAP
                    myWS.Timeout = int.Parse(strTimeOut);
                    if (!certificadoObrigatorio) {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    // TLS settings are applied after the callback is attached and before the try,
                    // so they are in place for the call even if it throws.
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try {
                        strRetorno = myWS.EnviarLoteRPS(
                            msgDados);
                        // A missing reply becomes 5018 here too; strRetorno is normalised to empty
                        // before M5018 is formatted with it.
                        if (string.IsNullOrEmpty(strRetorno)) {
                            strRetorno = "";
                            msgResultado = string.Format(M5018, strRetorno);
                            cResultado = 5018;
                        }
                        else {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException timeEx) {
                        msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                        msgResultado = string.Format(M5016, cryptoEx.Message);
                        cResultado = 5016;
                    }
                    catch (System.Exception e) {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally {
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // The reply is parsed for lot number, reception date and protocol, and the
                    // standard message parser fills listaMensagemRetorno.
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                    return strRetorno;
                }
                #endregion municipios Salvador

                #region municipios Carioca
                // Exact-code branch using its own proxy class; RecepcionarLoteRps takes only the
                // batch.
                if (cMunicipio == "3304557") {
                    //Rio de Janeiro - RJ
                    NFSe_Util.WSCarioca.Nfse myWS;
                    myWS = new NFSe_Util.WSCarioca.Nfse();
                    myWS.Url = URL;
                    myWS.ClientCertificates.Add(x509Cert2);
                    //Criação do proxy caso passado
                    if (!string.IsNullOrEmpty(proxy)) {
                        WebProxy proxys;
                        proxys = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario)) {
                            proxys.Credentials = new NetworkCredential(usuario, senha);
                        }
                        myWS.Proxy = proxys;
                    }
                    //informa Time Out para o SOAP
                    myWS.Timeout = int.Parse(strTimeOut);
                    if (!certificadoObrigatorio) {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try {
                        // The batch goes out as given by the caller, with no declaration removal
                        // or escaping, because the proxy class serialises the string argument
                        // itself.
                        strRetorno = myWS.RecepcionarLoteRps(msgDados);

                        if (string.IsNullOrEmpty(strRetorno)) {
                            strRetorno = "";
                            msgResultado = string.Format(M5018, strRetorno);
                            cResultado = 5018;
                        }
                        else {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException timeEx) {
                        msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                        msgResultado = string.Format(M5016, cryptoEx.Message);
                        cResultado = 5016;
                    }
                    catch (System.Exception e) {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally {
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // On a failed call strRetorno is empty or null-normalised, and the parsers
                    // still run on it before the return.
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                    return strRetorno;
                }
                #endregion municipios Carioca

                #region municipios Fortaleza
                // Exact-code branch with separate proxy classes for each environment.
                if (cMunicipio == "2304400") {
                    //Fortaleza - CE
                    if (tipoAmbiente == 2) {//Hom
                        NFSe_Util.WSFortalezaHom.ServiceGinfesImplServiceService myWS;
                        myWS = new NFSe_Util.WSFortalezaHom.ServiceGinfesImplServiceService();
                        myWS.Url = URL;
                        myWS.ClientCertificates.Add(x509Cert2);
                        //Criação do proxy caso passado
                        if (!string.IsNullOrEmpty(proxy)) {
                            WebProxy proxys;
                            proxys = new WebProxy(proxy, true);
                            if (!string.IsNullOrEmpty(usuario)) {
                                proxys.Credentials = new NetworkCredential(usuario, senha);
                            }
                            myWS.Proxy = proxys;
                        }
                        //informa Time Out para o SOAP
                        myWS.Timeout = int.Parse(strTimeOut);
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                        }
                        System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                        try {
                            // Version 3 header in the cabecalho_v03 namespace with the ns2 prefix;
                            // RecepcionarLoteRpsV3 takes it as the first argument and the batch as
                            // the second.
                            cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";
                            strRetorno = myWS.RecepcionarLoteRpsV3(cabecalho,
                                msgDados);

                            // Empty replies give 5018 and non-empty ones 5000, exactly as in the
                            // homologation path above.
                            if (string.IsNullOrEmpty(strRetorno)) {
                                strRetorno = "";
                                msgResultado = string.Format(M5018, strRetorno);
                                cResultado = 5018;
                            }
                            else {
                                msgResultado = string.Format(M5000);
                                cResultado = 5000;
                            }
                        }
                        catch (System.TimeoutException timeEx) {
                            msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                            cResultado = 5015;
                        }
                        catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                            msgResultado = string.Format(M5016, cryptoEx.Message);
                            cResultado = 5016;
                        }
                        catch (System.Exception e) {
                            msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                        }
                        finally {
                            if (!certificadoObrigatorio) {
                                System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                            }
                        }
                        // The homologation path returns here, so the production path below is
                        // reached only when tipoAmbiente is not 2.
                        numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                        listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                        return strRetorno;
                    }
                    else {
                        // Production proxy class; apart from the class, the steps repeat the
                        // homologation path, including the identical version 3 header.
                        NFSe_Util.WSFortalezaProd.ServiceGinfesImplServiceService myWS;
                        myWS = new NFSe_Util.WSFortalezaProd.ServiceGinfesImplServiceService();
                        myWS.Url = URL;
                        myWS.ClientCertificates.Add(x509Cert2);
                        //Criação do proxy caso passado
                        if (!string.IsNullOrEmpty(proxy)) {
                            WebProxy proxys;
                            proxys = new WebProxy(proxy, true);
                            if (!string.IsNullOrEmpty(usuario)) {
                                proxys.Credentials = new NetworkCredential(usuario, senha);
                            }
                            myWS.Proxy = proxys;
                        }
                        //informa Time Out para o SOAP
                        myWS.Timeout = int.Parse(strTimeOut);
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                        }
                        System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                        try {
                            cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";
                            strRetorno = myWS.RecepcionarLoteRpsV3(cabecalho,
                                msgDados);

                            if (string.IsNullOrEmpty(strRetorno)) {
                                strRetorno = "";
                                msgResultado = string.Format(M5018, strRetorno);
                                cResultado = 5018;
                            }
                            else {
                                msgResultado = string.Format(M5000);
                                cResultado = 5000;
                            }
                        }
                        catch (System.TimeoutException timeEx) {
                            msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                            cResultado = 5015;
                        }
                        catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                            msgResultado = string.Format(M5016, cryptoEx.Message);
                            cResultado = 5016;
                        }
                        catch (System.Exception e) {
                            msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                        }
                        finally {
                            if (!certificadoObrigatorio) {
                                System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                            }
                        }
                        // The production reply is parsed with the same standard parsers before
                        // returning.
                        numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                        listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                        return strRetorno;
                    }
                }
                #endregion municipios Fortaleza

                #region municipios GINFES_SJC
                // Table branch with its own proxy class. The version 3 header here uses the
                // nfse.xsd namespace without a prefix, unlike the cabecalho_v03 header sent by the
                // code 2304400 and TabMunGINFES branches.
                if (TabMunGINFES_SJC.IndexOf(cMunicipio) > 0) {
                    //Gravataí - RS
                    //São José dos Campos - SP
                    NFSe_Util.WSjoseense.NotaFiscalSoap myWS;
                    myWS = new NFSe_Util.WSjoseense.NotaFiscalSoap();
                    myWS.Url = URL;
                    myWS.ClientCertificates.Add(x509Cert2);
                    //Criação do proxy caso passado
                    if (!string.IsNullOrEmpty(proxy)) {
                        WebProxy proxys;
                        proxys = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario)) {
                            proxys.Credentials = new NetworkCredential(usuario, senha);
                        }
                        myWS.Proxy = proxys;
                    }
                    //informa Time Out para o SOAP
                    myWS.Timeout = int.Parse(strTimeOut);
                    if (!certificadoObrigatorio) {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try {
                        // The header is rebuilt inside the try; the string cannot fail, so any
                        // exception in this block comes from the call itself.
                        cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho versao=\"3\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><versaoDados>3</versaoDados></cabecalho>";
                        strRetorno = myWS.RecepcionarLoteRpsV3(cabecalho,
                            msgDados);

                        if (string.IsNullOrEmpty(strRetorno)) {
                            strRetorno = "";
                            msgResultado = string.Format(M5018, strRetorno);
                            cResultado = 5018;
                        }
                        else {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException timeEx) {
                        msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                        msgResultado = string.Format(M5016, cryptoEx.Message);
                        cResultado = 5016;
                    }
                    catch (System.Exception e) {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally {
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // Standard parsing of the raw reply follows, as in the other proxy branches.
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                    return strRetorno;
                }
                #endregion municipios GINFES_SJC

                #region municipios GINFES
                // Table branch that, like code 2304400, picks a proxy class by tipoAmbiente and
                // sends the same cabecalho_v03 header to both.
                if (TabMunGINFES.IndexOf(cMunicipio) > 0) {
                    // Only 2 means homologation; any other tipoAmbiente uses the production class
                    // in the else part.
                    if (tipoAmbiente == 2) {//Hom

                        NFSe_Util.WSGinfes.ServiceGinfesImplService myWS;
                        myWS = new NFSe_Util.WSGinfes.ServiceGinfesImplService();

                        myWS.Url = URL;
                        myWS.ClientCertificates.Add(x509Cert2);
                        //Criação do proxy caso passado
                        if (!string.IsNullOrEmpty(proxy)) {
                            WebProxy proxys;
                            proxys = new WebProxy(proxy, true);
                            if (!string.IsNullOrEmpty(usuario)) {
                                proxys.Credentials = new NetworkCredential(usuario, senha);
                            }
                            myWS.Proxy = proxys;
                        }
                        //informa Time Out para o SOAP
                        myWS.Timeout = int.Parse(strTimeOut);
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                        }
                        System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                        try {
                            // Identical version 3 header to the one used in the code 2304400
                            // branch.
                            cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";
                            strRetorno = myWS.RecepcionarLoteRpsV3(cabecalho,
                                msgDados);
                            if (string.IsNullOrEmpty(strRetorno)) {
                                strRetorno = "";
                                msgResultado = string.Format(M5018, strRetorno);
                                cResultado = 5018;
                            }
                            else {
                                msgResultado = string.Format(M5000);
                                cResultado = 5000;
                            }
                        }
                        catch (System.TimeoutException timeEx) {
                            msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                            cResultado = 5015;
                        }
                        catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                            msgResultado = string.Format(M5016, cryptoEx.Message);
                            cResultado = 5016;
                        }
                        catch (System.Exception e) {
                            msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                        }
                        finally {
                            if (!certificadoObrigatorio) {
                                System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                            }
                        }
                        numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                        listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                        return strRetorno;
                    }
                    else {
                        // Production counterpart; only the proxy class differs from the
                        // homologation path.
                        NFSe_Util.WSGinfesProd.ServiceGinfesImplService myWS;
                        myWS = new NFSe_Util.WSGinfesProd.ServiceGinfesImplService();

                        myWS.Url = URL;
                        myWS.ClientCertificates.Add(x509Cert2);
                        //Criação do proxy caso passado
                        if (!string.IsNullOrEmpty(proxy)) {
                            WebProxy proxys;
                            proxys = new WebProxy(proxy, true);
                            if (!string.IsNullOrEmpty(usuario)) {
                                proxys.Credentials = new NetworkCredential(usuario, senha);
                            }
                            myWS.Proxy = proxys;
                        }
                        //informa Time Out para o SOAP
                        myWS.Timeout = int.Parse(strTimeOut);
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                        }
                        System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                        try {
                            cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";
                            strRetorno = myWS.RecepcionarLoteRpsV3(cabecalho,
                                msgDados);

                            if (string.IsNullOrEmpty(strRetorno)) {
                                strRetorno = "";
                                msgResultado = string.Format(M5018, strRetorno);
                                cResultado = 5018;
                            }
                            else {
                                msgResultado = string.Format(M5000);
                                cResultado = 5000;
                            }
                        }
                        catch (System.TimeoutException timeEx) {
                            msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                            cResultado = 5015;
                        }
                        catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                            msgResultado = string.Format(M5016, cryptoEx.Message);
                            cResultado = 5016;
                        }
                        catch (System.Exception e) {
                            msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                        }
                        finally {
                            if (!certificadoObrigatorio) {
                                System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                            }
                        }
                        // The production path returns after parsing, so control never reaches the
                        // exact-code checks below for a code found in this table.
                        numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                        listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                        return strRetorno;
                    }
                }
                #endregion municipios GINFES

                #region Curitiba
                // Exact-code branch whose proxy exposes a single generic operation for several
                // message types.
                if (cMunicipio == "4106902") {
                    NFSe_Util.WSCuritiba.WSNFSeV1001 myWS;
                    myWS = new NFSe_Util.WSCuritiba.WSNFSeV1001();

                    myWS.Url = URL;
                    myWS.ClientCertificates.Add(x509Cert2);
                    //Criação do proxy caso passado
                    if (!string.IsNullOrEmpty(proxy)) {
                        WebProxy proxys;
                        proxys = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario)) {
                            proxys.Credentials = new NetworkCredential(usuario, senha);
                        }
                        myWS.Proxy = proxys;
                    }
                    //informa Time Out para o SOAP
                    myWS.Timeout = int.Parse(strTimeOut);
                    if (!certificadoObrigatorio) {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try {
                        // RecepcionarXml receives the operation name as a string and the batch as
                        // its second argument, so no header is sent and the operation is chosen by
                        // that name.
                        strRetorno = myWS.RecepcionarXml("RecepcionarLoteRps",
                            msgDados);
                        if (string.IsNullOrEmpty(strRetorno)) {
                            strRetorno = "";
                            msgResultado = string.Format(M5018, strRetorno);
                            cResultado = 5018;
                        }
                        else {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException timeEx) {
                        msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                        msgResultado = string.Format(M5016, cryptoEx.Message);
                        cResultado = 5016;
                    }
                    catch (System.Exception e) {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally {
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // The standard parsers run on the raw reply.
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                    return strRetorno;
                }
                #endregion Curitiba

                #region municipios SAO PAULO
                // Exact-code branch for which versao is required.
                if (cMunicipio == "3550308") {
                    //São Paulo - SP
                    NFSe_Util.WSPaulista.LoteNFe myWS;
                    myWS = new NFSe_Util.WSPaulista.LoteNFe();

                    myWS.Url = URL;
                    myWS.ClientCertificates.Add(x509Cert2);
                    //Criação do proxy caso passado
                    if (!string.IsNullOrEmpty(proxy)) {
                        WebProxy proxys;
                        proxys = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario)) {
                            proxys.Credentials = new NetworkCredential(usuario, senha);
                        }
                        myWS.Proxy = proxys;
                    }
                    //informa Time Out para o SOAP
                    myWS.Timeout = int.Parse(strTimeOut);
                    // The protocol is set before the callback here, the reverse of most branches;
                    // both happen before the try either way.
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    if (!certificadoObrigatorio) {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    try {
                        // int.Parse(versao) runs inside the try, so a null versao throws
                        // ArgumentNullException and a non-numeric one throws FormatException. Both
                        // are reported through trataConectividade, not as 5021.
                        strRetorno = myWS.EnvioLoteRPS(int.Parse(versao), msgDados);
                        if (string.IsNullOrEmpty(strRetorno)) {
                            strRetorno = "";
                            msgResultado = string.Format(M5018, strRetorno);
                            cResultado = 5018;
                        }
                        else {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException timeEx) {
                        msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                        msgResultado = string.Format(M5016, cryptoEx.Message);
                        cResultado = 5016;
                    }
                    catch (System.Exception e) {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally {
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    // Messages are read with pegaListaMensagemRetorno2 instead of the standard
                    // parser, as in the branches for codes 4202404 and 1501402 and for the
                    // TabMunDFS and TabMunDSF tables.
                    listaMensagemRetorno = pegaListaMensagemRetorno2(strRetorno);
                    return strRetorno;
                }
                #endregion municipios SAO PAULO

                #region municipios Blumenau
                // Exact-code branch with the same calling convention as the previous one but its
                // own proxy class: first the version parsed from versao, then the batch.
                if (cMunicipio == "4202404") {
                    //Blumenau - SC
                    NFSe_Util.WSBlu.LoteNFe myWS;
                    myWS = new NFSe_Util.WSBlu.LoteNFe();

                    myWS.Url = URL;
                    myWS.ClientCertificates.Add(x509Cert2);
                    //Criação do proxy caso passado
                    if (!string.IsNullOrEmpty(proxy)) {
                        WebProxy proxys;
                        proxys = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario)) {
                            proxys.Credentials = new NetworkCredential(usuario, senha);
                        }
                        myWS.Proxy = proxys;
                    }
                    //informa Time Out para o SOAP
                    myWS.Timeout = int.Parse(strTimeOut);
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    if (!certificadoObrigatorio) {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    try {
                        // As above, a missing or non-numeric versao throws inside the try and is
                        // handled by the generic exception handler.
                        strRetorno = myWS.EnvioLoteRPS(int.Parse(versao), msgDados);
                        if (string.IsNullOrEmpty(strRetorno)) {
                            strRetorno = "";
                            msgResultado = string.Format(M5018, strRetorno);
                            cResultado = 5018;
                        }
                        else {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException timeEx) {
                        msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                        msgResultado = string.Format(M5016, cryptoEx.Message);
                        cResultado = 5016;
                    }
                    catch (System.Exception e) {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally {
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    // Uses the second message parser, matching the reply format handled in the
                    // previous branch.
                    listaMensagemRetorno = pegaListaMensagemRetorno2(strRetorno);
                    return strRetorno;
                }
                #endregion municipios Blumenau

                #region municipios Recife
                // Exact-code branch using a proxy whose RecepcionarLoteRps takes only the batch.
                if (cMunicipio == "2611606") {
                    //Recife - PE
                    NFSe_Util.WSRecife.Nfse_v01 myWS;
                    myWS = new NFSe_Util.WSRecife.Nfse_v01();

                    myWS.Url = URL;
                    myWS.ClientCertificates.Add(x509Cert2);
                    //Criação do proxy caso passado
                    if (!string.IsNullOrEmpty(proxy)) {
                        WebProxy proxys;
                        proxys = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario)) {
                            proxys.Credentials = new NetworkCredential(usuario, senha);
                        }
                        myWS.Proxy = proxys;
                    }
                    //informa Time Out para o SOAP
                    myWS.Timeout = int.Parse(strTimeOut);
                    if (!certificadoObrigatorio) {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try {
                        strRetorno = myWS.RecepcionarLoteRps(
                            msgDados);

                        if (string.IsNullOrEmpty(strRetorno)) {
                            strRetorno = "";
                            msgResultado = string.Format(M5018, strRetorno);
                            cResultado = 5018;
                        }
                        else {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }

                    }
                    catch (System.TimeoutException timeEx) {
                        msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                        msgResultado = string.Format(M5016, cryptoEx.Message);
                        cResultado = 5016;
                    }
                    catch (System.Exception e) {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally {
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // Standard lot and message parsing of the raw reply.
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                    return strRetorno;
                }
                #endregion municipios Recife

                #region municipios Tiplan
                // Table branch; like the code 3304557 branch, it calls a single-argument
                // RecepcionarLoteRps on its own proxy class.
                if (TabMunTiplan.IndexOf(cMunicipio) > 0) {
                    NFSe_Util.WSTiplan.Nfse myWS;
                    myWS = new NFSe_Util.WSTiplan.Nfse();

                    myWS.Url = URL;
                    myWS.ClientCertificates.Add(x509Cert2);
                    //Criação do proxy caso passado
                    if (!string.IsNullOrEmpty(proxy)) {
                        WebProxy proxys;
                        proxys = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario)) {
                            proxys.Credentials = new NetworkCredential(usuario, senha);
                        }
                        myWS.Proxy = proxys;
                    }
                    //informa Time Out para o SOAP
                    myWS.Timeout = int.Parse(strTimeOut);
                    if (!certificadoObrigatorio) {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try {
                        strRetorno = myWS.RecepcionarLoteRps(
                            msgDados);

                        if (string.IsNullOrEmpty(strRetorno)) {
                            strRetorno = "";
                            msgResultado = string.Format(M5018, strRetorno);
                            cResultado = 5018;
                        }
                        else {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }

                    }
                    catch (System.TimeoutException timeEx) {
                        msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                        msgResultado = string.Format(M5016, cryptoEx.Message);
                        cResultado = 5016;
                    }
                    catch (System.Exception e) {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally {
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // Standard parsing of the raw reply before returning.
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                    return strRetorno;
                }
                #endregion municipios Tiplan

                #region municipios WEBISS
                // Table branch whose proxy takes a header and the batch.
                if (TabMunWebISS.IndexOf(cMunicipio) > 0) {
                    //  Joinville -SC
                    //  Macaé - RJ
                    NFSe_Util.WSWebISS.NfseServices myWS;
                    myWS = new NFSe_Util.WSWebISS.NfseServices();
                    myWS.Url = URL;
                    myWS.ClientCertificates.Add(x509Cert2);
                    //Criação do proxy caso passado
                    if (!string.IsNullOrEmpty(proxy)) {
                        WebProxy proxys;
                        proxys = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario)) {
                            proxys.Credentials = new NetworkCredential(usuario, senha);
                        }
                        myWS.Proxy = proxys;
                    }
                    //informa Time Out para o SOAP
                    myWS.Timeout = int.Parse(strTimeOut);
                    if (!certificadoObrigatorio) {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try {
                        // This header uses the nfse namespace without the .xsd suffix that appears
                        // in the first proxy branch; the string is passed to the service as
                        // written.
                        cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse\" versao=\"1.00\"><versaoDados>1.00</versaoDados></cabecalho>";
                        strRetorno = myWS.RecepcionarLoteRps(cabecalho,
                            msgDados);

                        if (string.IsNullOrEmpty(strRetorno)) {
                            strRetorno = "";
                            msgResultado = string.Format(M5018, strRetorno);
                            cResultado = 5018;
                        }
                        else {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException timeEx) {
                        msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                        msgResultado = string.Format(M5016, cryptoEx.Message);
                        cResultado = 5016;
                    }
                    catch (System.Exception e) {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally {
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // The standard parsers read the raw reply.
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                    return strRetorno;
                }
                #endregion municipios WEBISS

                #region municipios Belem
                // Exact-code branch whose proxy operation enviar takes only the batch.
                if (cMunicipio == "1501402") {
                    //Belém - PA
                    NFSe_Util.SIAT.LoteRpsService myWS;
                    myWS = new NFSe_Util.SIAT.LoteRpsService();

                    myWS.Url = URL;
                    myWS.ClientCertificates.Add(x509Cert2);
                    //Criação do proxy caso passado
                    if (!string.IsNullOrEmpty(proxy)) {
                        WebProxy proxys;
                        proxys = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario)) {
                            proxys.Credentials = new NetworkCredential(usuario, senha);
                        }
                        myWS.Proxy = proxys;
                    }
                    //informa Time Out para o SOAP
                    myWS.Timeout = int.Parse(strTimeOut);
                    if (!certificadoObrigatorio) {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try {
                        // enviar is a single-argument call; the batch is passed untouched.
                        strRetorno = myWS.enviar(msgDados);
                        if (string.IsNullOrEmpty(strRetorno)) {
                            strRetorno = "";
                            msgResultado = string.Format(M5018, strRetorno);
                            cResultado = 5018;
                        }
                        else {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException timeEx) {
                        msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                        msgResultado = string.Format(M5016, cryptoEx.Message);
                        cResultado = 5016;
                    }
                    catch (System.Exception e) {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally {
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    // Lot fields come from the standard lot parser, and messages from the second
                    // message parser.
                    listaMensagemRetorno = pegaListaMensagemRetorno2(strRetorno);
                    return strRetorno;
                }
                #endregion municipios Belem

                #region municipios DSF
                // TabMunDFS and TabMunDSF are separate tables. A code listed in both is handled
                // here, because the first matching branch returns.
                if (TabMunDFS.IndexOf(cMunicipio) > 0) {
                    //Aracaju - SE
                    //Ipatinga - MG
                    NFSe_Util.WSDSF.LoteRpsService myWS;
                    myWS = new NFSe_Util.WSDSF.LoteRpsService();
                    myWS.Url = URL;
                    myWS.ClientCertificates.Add(x509Cert2);
                    //Criação do proxy caso passado
                    if (!string.IsNullOrEmpty(proxy)) {
                        WebProxy proxys;
                        proxys = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario)) {
                            proxys.Credentials = new NetworkCredential(usuario, senha);
                        }
                        myWS.Proxy = proxys;
                    }
                    //informa Time Out para o SOAP
                    myWS.Timeout = int.Parse(strTimeOut);
                    if (!certificadoObrigatorio) {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try {
                        // Same single-argument enviar call as in the code 1501402 branch, but
                        // through a different proxy class.
                        strRetorno = myWS.enviar(msgDados);
                        if (string.IsNullOrEmpty(strRetorno)) {
                            strRetorno = "";
                            msgResultado = string.Format(M5018, strRetorno);
                            cResultado = 5018;
                        }
                        else {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException timeEx) {
                        msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                        msgResultado = string.Format(M5016, cryptoEx.Message);
                        cResultado = 5016;
                    }
                    catch (System.Exception e) {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally {
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    // Messages use the second message parser, as in the code 1501402 branch.
                    listaMensagemRetorno = pegaListaMensagemRetorno2(strRetorno);
                    return strRetorno;
                }
                #endregion municipios DSF

                #region municipios DSF Outros
                // Instead of a proxy class, this branch builds an rpc-style envelope by hand and
                // posts it with chamaWSHTTP.
                if (TabMunDSF.IndexOf(cMunicipio) > 0) {
                    //// Caxias do Sul - RS
                    //// Cascavel - PR
                    //// Palmas - TO
                    //// São Luis - MA                    
                    string wBody = "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Header/><soapenv:Body><def:enviar xsi:type=\"def:enviar\" xmlns:def=\"http://DefaultNamespace\"><mensagemXml xsi:type=\"xsd:string\">" + trataEscape(msgDados) + "</mensagemXml></def:enviar></soapenv:Body></soapenv:Envelope>";
                    // The batch goes through trataEscape and travels as the string content of
                    // mensagemXml, typed xsd:string. The SOAPAction header is left empty.
                    string wSoapAction = "";
                    // chamaWSHTTP sets its own codes; this catch applies only if the helper itself
                    // throws, which gives 5020 with the exception message.
                    try {
                        strRetorno = chamaWSHTTP(strTimeOut, wBody, URL, wSoapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                    }
                    catch (Exception Exc1) {
                        msgResultado = string.Format(M5020, Exc1.Message);
                        cResultado = 5020;
                    }
                    // Parsing and the return value both use what extraiRespostaTXT takes from the
                    // enviarReturn element, not the raw envelope.
                    strRetorno = extraiRespostaTXT(strRetorno, "enviarReturn");
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno2(strRetorno);
                    return strRetorno;
                }

                #endregion municipios DSF Outros

                #region municipios Abaco
                // Table branch with a proxy whose Execute takes a header and the batch.
                if (TabMunAbaco.IndexOf(cMunicipio) > 0) {
                    //Abaco
                    NFSe_Util.WSAbacoEnvioLote.RecepcionarLoteRPS myWS;
                    myWS = new NFSe_Util.WSAbacoEnvioLote.RecepcionarLoteRPS();
                    myWS.Url = URL;
                    myWS.ClientCertificates.Add(x509Cert2);
                    //Criação do proxy caso passado
                    if (!string.IsNullOrEmpty(proxy)) {
                        WebProxy proxys;
                        proxys = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario)) {
                            proxys.Credentials = new NetworkCredential(usuario, senha);
                        }
                        myWS.Proxy = proxys;
                    }
                    //informa Time Out para o SOAP
                    myWS.Timeout = int.Parse(strTimeOut);
                    // Expect100Continue is turned off process-wide and not restored, so any later
                    // call that does not set it explicitly also sends without waiting for a 100
                    // Continue reply.
                    System.Net.ServicePointManager.Expect100Continue = false;
                    if (!certificadoObrigatorio) {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try {
                        // Header with versao 201001 and versaoDados V2010 in its own namespace,
                        // passed to Execute as the first argument.
                        cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecalho xmlns=\"http://www.e-nfs.com.br\" versao=\"201001\"><versaoDados>V2010</versaoDados></cabecalho>";
                        strRetorno = myWS.Execute(cabecalho,
                            msgDados);

                        if (string.IsNullOrEmpty(strRetorno)) {
                            strRetorno = "";
                            msgResultado = string.Format(M5018, strRetorno);
                            cResultado = 5018;
                        }
                        else {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException timeEx) {
                        msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                        msgResultado = string.Format(M5016, cryptoEx.Message);
                        cResultado = 5016;
                    }
                    catch (System.Exception e) {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally {
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // Standard parsers run on the raw Execute result.
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                    return strRetorno;
                }
                #endregion municipios Abaco

                #region municipios Betha
                // A hand-built HttpWebRequest branch. The batch, without its declaration, becomes
                // the SOAP body content, msgDados is replaced with the envelope for the caller,
                // and the reply is read raw, capped at 1,024,000 bytes, and searched for
                // EnviarLoteRpsResposta.
                if (TabMunBetha.IndexOf(cMunicipio) > 0) {
                    //Betha
                    string wBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\">" +
                    "<soapenv:Header/>" +
                    "<soapenv:Body>" + eliminaDecXML(msgDados) + "</soapenv:Body>" +
                    "</soapenv:Envelope>";
                    msgDados = wBody;
                    string cUrl = "http://asepbthlinus002.betha.com.br/e-nota-contribuinte-test-ws/recepcionarLoteRps";
                    cUrl = URL;

                    // The SOAPAction header is sent as an empty quoted value; the request goes to
                    // the URL that SelURL returned.
                    string soapAction = "\"\"";
                    try {
                        // Parsing the envelope before sending rejects a batch that is not
                        // well-formed XML before any network traffic; the XmlException reaches
                        // this branch's outermost catch and gives 5020.
                        System.Xml.XmlDocument soapReq = new System.Xml.XmlDocument();
                        soapReq.LoadXml(wBody);
                        // Create returns the HTTP request type for http and https addresses; for
                        // any other scheme the cast throws, which is also caught as 5020.
                        HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(cUrl);
                        req.Headers.Add("SOAPAction", soapAction);
                        // SOAP 1.1 framing: text/xml with UTF-8, which matches the encoding of the
                        // bytes written below.
                        req.ContentType = "text/xml;charset=\"utf-8\"";
                        req.Accept = "text/xml";
                        req.Method = "POST";
                        // The client certificate is attached to this single request, not to a
                        // shared proxy object.
                        req.ClientCertificates.Add(x509Cert2);
                        // The proxy setup repeats the proxy branches. The timeout parse after it
                        // sits inside this branch's try, so a non-numeric strTimeOut gives 5020
                        // here instead of 5021.
                        if (!string.IsNullOrEmpty(proxy)) {
                            WebProxy proxys;
                            proxys = new WebProxy(proxy, true);
                            if (!string.IsNullOrEmpty(usuario)) {
                                proxys.Credentials = new NetworkCredential(usuario, senha);
                            }
                            req.Proxy = proxys;
                        }
                        //informa Time Out para o SOAP
                        req.Timeout = int.Parse(strTimeOut);

                        ///  ESTA LINHA É NECESSARIA PARA O FUNCIONAMENTO DO WS DO FORMATO IIS 6 (PARA IIS 7 NAO)
                        ///  E O QUE DIZ SE DEVE SER VERIFICADO O HEADER (SE O EXPECT100-CONTINUE) - ISTO É RFC2616
                        System.Net.ServicePointManager.Expect100Continue = false;
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                        }
                        try {
                            //  insere o texto do SOAP na requisição
                            byte[] buf = System.Text.Encoding.UTF8.GetBytes(soapReq.OuterXml);
                            // ContentLength is the UTF-8 byte count, not the character count: an
                            // envelope containing ç is one byte longer than its length in
                            // characters. What is sent is soapReq.OuterXml, a re-serialisation in
                            // which whitespace-only text between elements is dropped because
                            // PreserveWhitespace stays false.
                            req.ContentLength = buf.Length;
                            Stream st = req.GetRequestStream();
                            st.Write(buf, 0, buf.Length);
                            st.Close();

                            //  Faz a chamada do WebService
                            HttpWebResponse retorno = null;
                            Stream strm = null;
                            XmlDocument resposta = new XmlDocument();
                            // Fallback reply for when no HTTP response object exists at all. It is
                            // well-formed XML without EnviarLoteRpsResposta, so in that case the
                            // parsing below ends with 5018 and returns this text.
                            string fWebResp = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";

                            try {
                                // GetResponse throws WebException for HTTP error statuses such as
                                // 500.
                                retorno = (HttpWebResponse)req.GetResponse();
                            }
                            catch (System.Net.WebException wex) {
                                // The exception's Response still holds the server's body, for
                                // example a SOAP fault sent with status 500, so it is read like a
                                // normal reply. Connection-level failures leave Response null and
                                // keep the fallback text.
                                retorno = (HttpWebResponse)wex.Response;
                            }

                            if (retorno != null) {
                                strm = retorno.GetResponseStream();
                                int cnt = 0;
                                byte[] buffer = null;
                                ArrayList bytes = new ArrayList();
                                // Reads one byte at a time into an ArrayList of boxed bytes until
                                // the stream ends or 1,024,000 bytes have been read;
                                // ToArray(typeof(byte)) then unboxes them into a byte array.
                                int next = strm.ReadByte();
                                while (next != -1 && cnt < 1024000) {
                                    bytes.Add((byte)next);
                                    cnt++;
                                    next = strm.ReadByte();
                                }
                                strm.Close();
                                buffer = (byte[])bytes.ToArray(typeof(byte));
                                // Any body of 1,024,000 bytes or more is replaced by a fixed
                                // message instead of being parsed, because the loop stops at that
                                // count.
                                if (cnt >= 1024000) {
                                    resposta.LoadXml("<mensagemDLL>retorno maior que 1MB</mensagemDLL>");
                                }
                                else {
                                    // The body is decoded as UTF-8 and must be well-formed XML. A
                                    // parse failure here throws inside the inner try and is
                                    // reported by trataConectividade together with the envelope
                                    // that was sent.
                                    resposta.LoadXml(System.Text.Encoding.UTF8.GetString(buffer, 0, cnt).ToString());
                                }

                                fWebResp = resposta.OuterXml;
                            }

                            XmlDocument respBuf = new XmlDocument();
                            try {
                                respBuf.LoadXml(fWebResp);
                                // The one-argument GetElementsByTagName matches the qualified
                                // name, so only an unprefixed EnviarLoteRpsResposta element is
                                // found, at any depth. The first match is returned with an XML
                                // declaration prepended and counts as 5000; anything else, such as
                                // a fault, is returned whole with 5018.
                                if (respBuf.GetElementsByTagName("EnviarLoteRpsResposta").Count > 0) {
                                    System.Xml.XmlNodeList lstRetorno = respBuf.GetElementsByTagName("EnviarLoteRpsResposta");
                                    strRetorno = @"<?xml version=""1.0"" encoding=""UTF-8""?>" + lstRetorno[0].OuterXml;
                                    msgResultado = string.Format(M5000);
                                    cResultado = 5000;
                                }
                                else {
                                    strRetorno = fWebResp;
                                    msgResultado = string.Format(M5018, strRetorno);
                                    cResultado = 5018;
                                }
                            }
                            catch (System.Exception exUtil) {
                                // If fWebResp cannot be parsed, the unparsed reply is still
                                // returned, with 5017 and the parser's message.
                                strRetorno = fWebResp;
                                msgResultado = string.Format(M5017, exUtil.Message);
                                cResultado = 5017;
                            }
                        }
                        catch (System.TimeoutException timeEx) {
                            msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                            cResultado = 5015;
                        }
                        catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                            msgResultado = string.Format(M5016, cryptoEx.Message);
                            cResultado = 5016;
                        }
                        catch (System.Exception e) {
                            // The generic failure message carries the full envelope that was sent,
                            // after a carriage return, so the batch text appears in msgResultado.
                            msgResultado = trataConectividade("Erro: " + e.Message + "\r[" + msgDados + "]", out cResultado);
                        }
                        finally {
                            if (!certificadoObrigatorio) {
                                System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                            }
                        }
                        // Parsing happens inside the branch's outer try, so an exception from
                        // pegaEnviarLoteRPS or pegaListaMensagemRetorno replaces the code with
                        // 5020 while strRetorno keeps the reply.
                        numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                        listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                    }
                    catch (Exception Exc1) {
                        msgResultado = string.Format(M5020, Exc1.Message);
                        cResultado = 5020;
                    }
                    // This branch always returns strRetorno, which is empty when the request never
                    // produced a reply.
                    return strRetorno;
                }
                #endregion municipios Betha

                #region municipios ISSIntel
                // Hand-built branch like the TabMunBetha one, but it wraps the batch in a
                // RecepcionarLoteRps element of its own namespace and decodes the reply two ways.
                if (TabMunISSIntel.IndexOf(cMunicipio) > 0) {
                    //Caxias do Sul - RS
                    string wBody = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:urn=\"urn:seriorsIssIntel\">" +
                    "<soapenv:Header/>" +
                    "<soapenv:Body><urn:RecepcionarLoteRps>" + eliminaDecXML(msgDados) + "</urn:RecepcionarLoteRps></soapenv:Body>" +
                    "</soapenv:Envelope>";
                    // msgDados is replaced with the envelope here as well, so the caller gets back
                    // what was posted.
                    msgDados = wBody;
                    string cUrl = "https://serio-rs.staging-issintel.com/webservices/abrasf/api";
                    cUrl = URL;
                    // The SOAPAction is derived from the endpoint: a URL value of X, after
                    // trimming, yields the quoted string X/RecepcionarLoteRps.
                    string soapAction = "\"" + cUrl.Trim() + "/RecepcionarLoteRps\"";
                    try {
                        System.Xml.XmlDocument soapReq = new System.Xml.XmlDocument();
                        // As in the branch above, a batch that is not well-formed makes LoadXml
                        // throw before sending, and the error ends as 5020.
                        soapReq.LoadXml(wBody);
                        HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(cUrl);
                        req.Headers.Add("SOAPAction", soapAction);
                        req.ContentType = "text/xml;charset=\"utf-8\"";
                        req.Accept = "text/xml";
                        req.Method = "POST";
                        req.ClientCertificates.Add(x509Cert2);
                        if (!string.IsNullOrEmpty(proxy)) {
                            WebProxy proxys;
                            proxys = new WebProxy(proxy, true);
                            if (!string.IsNullOrEmpty(usuario)) {
                                proxys.Credentials = new NetworkCredential(usuario, senha);
                            }
                            req.Proxy = proxys;
                        }
                        //informa Time Out para o SOAP
                        req.Timeout = int.Parse(strTimeOut);

                        ///  ESTA LINHA É NECESSARIA PARA O FUNCIONAMENTO DO WS DO FORMATO IIS 6 (PARA IIS 7 NAO)
                        ///  E O QUE DIZ SE DEVE SER VERIFICADO O HEADER (SE O EXPECT100-CONTINUE) - ISTO É RFC2616
                        System.Net.ServicePointManager.Expect100Continue = false;
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                        }
                        try {
                            //  insere o texto do SOAP na requisição
                            byte[] buf = System.Text.Encoding.UTF8.GetBytes(soapReq.OuterXml);
                            req.ContentLength = buf.Length;
                            Stream st = req.GetRequestStream();
                            st.Write(buf, 0, buf.Length);
                            st.Close();

                            //  Faz a chamada do WebService
                            HttpWebResponse retorno = null;
                            Stream strm = null;
                            XmlDocument resposta = new XmlDocument();
                            // fWebRetorno keeps the decoded reply before SOAP body extraction, so
                            // a later parse failure can include the raw text in M5017.
                            string fWebRetorno = "";
                            string fWebResp = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";

                            try {
                                retorno = (HttpWebResponse)req.GetResponse();
                            }
                            catch (System.Net.WebException wex) {
                                retorno = (HttpWebResponse)wex.Response;
                            }

                            if (retorno != null) {
                                strm = retorno.GetResponseStream();
                                int cnt = 0;
                                byte[] buffer = null;
                                ArrayList bytes = new ArrayList();
                                int next = strm.ReadByte();
                                while (next != -1 && cnt < 1024000) {
                                    bytes.Add((byte)next);
                                    cnt++;
                                    next = strm.ReadByte();
                                }
                                strm.Close();
                                buffer = (byte[])bytes.ToArray(typeof(byte));
                                if (cnt >= 1024000) {
                                    // An oversized body becomes the fixed message, and fWebRetorno
                                    // stays empty in that case.
                                    resposta.LoadXml("<mensagemDLL>retorno maior que 1MB</mensagemDLL>");
                                    fWebResp = resposta.OuterXml;
                                }
                                else {
                                    string fWebRetorno1 = System.Text.Encoding.Default.GetString(buffer, 0, cnt).ToString();
                                    string fWebRetorno2 = System.Text.Encoding.UTF8.GetString(buffer, 0, cnt).ToString();
                                    // On .NET Framework, Encoding.Default is the system code page.
                                    // Decoding the same bytes both ways and keeping the shorter
                                    // text picks UTF-8 when multi-byte sequences are present: the
                                    // two UTF-8 bytes of ç give one character as UTF-8 but two
                                    // under a single-byte code page. Ties, such as pure ASCII,
                                    // keep the Default result.
                                    if (fWebRetorno1.Length <= fWebRetorno2.Length) {
                                        // Removing every ii: occurrence strips that prefix from
                                        // element names, so the qualified-name lookup below can
                                        // find an unprefixed EnviarLoteRpsResposta.
                                        fWebResp = ExtSoapBody(fWebRetorno1).Replace("ii:", "");
                                        fWebRetorno = fWebRetorno1;
                                    }
                                    else {
                                        fWebResp = ExtSoapBody(fWebRetorno2).Replace("ii:", "");
                                        fWebRetorno = fWebRetorno2;
                                    }
                                }
                            }

                            XmlDocument respBuf = new XmlDocument();
                            try {
                                respBuf.LoadXml(fWebResp);
                                // Same selection as the TabMunBetha branch: the first
                                // EnviarLoteRpsResposta, with a declaration prepended, gives 5000,
                                // and any other reply is returned with 5018.
                                if (respBuf.GetElementsByTagName("EnviarLoteRpsResposta").Count > 0) {
                                    System.Xml.XmlNodeList lstRetorno = respBuf.GetElementsByTagName("EnviarLoteRpsResposta");
                                    strRetorno = @"<?xml version=""1.0"" encoding=""UTF-8""?>" + lstRetorno[0].OuterXml;
                                    msgResultado = string.Format(M5000);
                                    cResultado = 5000;
                                }
                                else {
                                    strRetorno = fWebResp;
                                    msgResultado = string.Format(M5018, strRetorno);
                                    cResultado = 5018;
                                }
                            }
                            catch (System.Exception exUtil) {
                                strRetorno = fWebResp;
                                // The parse error message is extended with the decoded reply text,
                                // so the raw answer can be seen even when it is not XML.
                                msgResultado = string.Format(M5017, exUtil.Message + " Resposta WS=[" + fWebRetorno + "]");
                                cResultado = 5017;
                            }
                        }
                        catch (System.TimeoutException timeEx) {
                            msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                            cResultado = 5015;
                        }
                        catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                            msgResultado = string.Format(M5016, cryptoEx.Message);
                            cResultado = 5016;
                        }
                        catch (System.Exception e) {
                            msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                        }
                        finally {
                            if (!certificadoObrigatorio) {
                                System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                            }
                        }
                        // An exception thrown by the parsers is caught by this branch's outer
                        // catch and overrides the code with 5020.
                        numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                        listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                    }
                    catch (Exception Exc1) {
                        msgResultado = string.Format(M5020, Exc1.Message);
                        cResultado = 5020;
                    }
                    return strRetorno;
                }
                #endregion municipios ISSIntel

                #region municipios Equiplano
                // Table branch with a proxy operation that takes a number-like first argument and
                // the batch.
                if (TabMunEquiplano.IndexOf(cMunicipio) > 0) {
                    //Equiplano
                    NFSe_Util.WSEnfs.Enfs myWS;
                    myWS = new NFSe_Util.WSEnfs.Enfs();
                    myWS.Url = URL;
                    myWS.ClientCertificates.Add(x509Cert2);
                    //Criação do proxy caso passado
                    if (!string.IsNullOrEmpty(proxy)) {
                        WebProxy proxys;
                        proxys = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario)) {
                            proxys.Credentials = new NetworkCredential(usuario, senha);
                        }
                        myWS.Proxy = proxys;
                    }
                    //informa Time Out para o SOAP
                    myWS.Timeout = int.Parse(strTimeOut);
                    // Like the TabMunAbaco branch, this one turns Expect100Continue off
                    // process-wide before calling.
                    System.Net.ServicePointManager.Expect100Continue = false;
                    if (!certificadoObrigatorio) {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try {
                        // The first argument of esRecepcionarLoteRps is the literal text 1, not an
                        // XML header.
                        cabecalho = "1";
                        strRetorno = myWS.esRecepcionarLoteRps(cabecalho,
                            msgDados);

                        if (string.IsNullOrEmpty(strRetorno)) {
                            strRetorno = "";
                            msgResultado = string.Format(M5018, strRetorno);
                            cResultado = 5018;
                        }
                        else {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException timeEx) {
                        msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                        msgResultado = string.Format(M5016, cryptoEx.Message);
                        cResultado = 5016;
                    }
                    catch (System.Exception e) {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally {
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // The only branch that uses pegaEnviarLoteRPS2 and pegaListaMensagemRetorno3,
                    // matching this service's reply layout.
                    numeroLote = pegaEnviarLoteRPS2(strRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno3(strRetorno);
                    return strRetorno;
                }
                #endregion municipios Equiplano

                #region municipios Guarapari
                // Membership is checked against a literal list of bracketed code-name entries. For
                // 3202405, IndexOf returns 1 because the opening bracket occupies position 0, so
                // the first entry passes the > 0 test just like the later ones.
                if ("[3202405-Guarapari/ES][3118601-Contagem/MG][3113404-Caratinga/MG][3511102-Catanduva/SP][3525201-Jarinu/SP][3504008-Assis/SP][3305505-Saquarema/RJ][4313375-Nova Santa Rita/RS][4201307-Araquari/SC][4310207-Ijui/RS][4205902-Gaspar/SC][4118501-Pato Branco/PR][4309407-Guapore/RS][3541505-Presidente Venceslau/SP][3530300-Mirassol/SP]".IndexOf(cMunicipio) > 0) {
                    //Guarapari - ES
                    //Contagem - MG
                    //Caratinga (terceiro servidor) - MG
                    //Catanduva (NFSe A) - SP
                    //Jarinu - SP
                    //Assis - SP
                    //Santa rita -RS
                    NFSe_Util.WSGuarapari.basic_INFSEGeracao wsNotaGuarapari = new NFSe_Util.WSGuarapari.basic_INFSEGeracao();
                    // The proxy for this list is configured like the others: endpoint from SelURL,
                    // then client certificate, optional proxy and timeout.
                    wsNotaGuarapari.Url = URL;
                    wsNotaGuarapari.ClientCertificates.Add(x509Cert2);

                    if (!string.IsNullOrEmpty(proxy)) {
                        WebProxy proxys;
                        proxys = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario)) {
                            proxys.Credentials = new NetworkCredential(usuario, senha);
                        }
                        wsNotaGuarapari.Proxy = proxys;
                    }

                    wsNotaGuarapari.Timeout = int.Parse(strTimeOut);
                    if (!certificadoObrigatorio) {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try {
                        // RecepcionarLoteRps takes only the batch; the same 5018/5000 rule
                        // follows.
                        strRetorno = wsNotaGuarapari.RecepcionarLoteRps(msgDados);

                        if (string.IsNullOrEmpty(strRetorno)) {
                            strRetorno = "";
                            msgResultado = string.Format(M5018, strRetorno);
                            cResultado = 5018;
                        }
                        else {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException timeEx) {
                        msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                        msgResultado = string.Format(M5016, cryptoEx.Message);
                        cResultado = 5016;
                    }
                    catch (System.Exception e) {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally {
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                    return strRetorno;
                }
                #endregion municipios Guarapari

                #region municipios FISS-LEX
                // Table branch whose proxy operation Execute takes only the batch.
                if (TabMunFISSLex.IndexOf(cMunicipio) > 0) {
                    //Caceres - MT
                    NFSe_Util.WSCaceresEnviaLoteRPS.WS_RecepcionarLoteRps myWS;
                    myWS = new NFSe_Util.WSCaceresEnviaLoteRPS.WS_RecepcionarLoteRps();

                    myWS.Url = URL;
                    myWS.ClientCertificates.Add(x509Cert2);
                    //Criação do proxy caso passado
                    if (!string.IsNullOrEmpty(proxy)) {
                        WebProxy proxys;
                        proxys = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario)) {
                            proxys.Credentials = new NetworkCredential(usuario, senha);
                        }
                        myWS.Proxy = proxys;
                    }
                    //informa Time Out para o SOAP
                    myWS.Timeout = int.Parse(strTimeOut);
                    if (!certificadoObrigatorio) {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try {
                        // No header is sent; the batch string is passed as received.
                        strRetorno = myWS.Execute(
                            msgDados);

                        if (string.IsNullOrEmpty(strRetorno)) {
                            strRetorno = "";
                            msgResultado = string.Format(M5018, strRetorno);
                            cResultado = 5018;
                        }
                        else {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException timeEx) {
                        msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                        msgResultado = string.Format(M5016, cryptoEx.Message);
                        cResultado = 5016;
                    }
                    catch (System.Exception e) {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally {
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // The standard parsers read the raw reply.
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                    return strRetorno;
                }
                #endregion municipios FISS-LEX       

                #region municipios Sistemas4R
                // Hand-built branch in which the batch, after eliminaDecXML and trataEscape, is
                // carried as escaped text inside the operation element, unlike the TabMunBetha
                // branch, where it is inserted as markup.
                if (TabMunSistemas4R.IndexOf(cMunicipio) > 0) {
                    //Cacador -SC
                    //Vitoria da Conquista - BA
                    string wBody = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\">" +
                        "<soapenv:Header/>" +
                        "<soapenv:Body><e:issOnline.RECEPCIONARLOTERPS xmlns:e=\"ServerAbrasf2\">" + trataEscape(eliminaDecXML(msgDados)) + "</e:issOnline.RECEPCIONARLOTERPS></soapenv:Body>" +
                        "</soapenv:Envelope>";
                    // The endpoint is URL from SelURL. Unlike the two hand-built branches above,
                    // msgDados is not replaced with the envelope.
                    string cUrl = URL;
                    // The SOAPAction header is a fixed quoted value instead of an empty one or one
                    // derived from the URL.
                    string soapAction = "\"Abrasf2action/ARECEPCIONARLOTERPSSINCRONO.Execute\"";
                    try {
                        System.Xml.XmlDocument soapReq = new System.Xml.XmlDocument();
                        // The envelope is parsed before sending, so if the batch breaks it the
                        // request is never sent and the branch ends with 5020.
                        soapReq.LoadXml(wBody);
                        HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(cUrl);
                        req.Headers.Add("SOAPAction", soapAction);
                        req.ContentType = "text/xml;charset=\"utf-8\"";
                        req.Accept = "text/xml";
                        req.Method = "POST";
                        req.ClientCertificates.Add(x509Cert2);
                        if (!string.IsNullOrEmpty(proxy)) {
                            WebProxy proxys;
                            proxys = new WebProxy(proxy, true);
                            if (!string.IsNullOrEmpty(usuario)) {
                                proxys.Credentials = new NetworkCredential(usuario, senha);
                            }
                            req.Proxy = proxys;
                        }
                        //informa Time Out para o SOAP
                        req.Timeout = int.Parse(strTimeOut);

                        ///  ESTA LINHA É NECESSARIA PARA O FUNCIONAMENTO DO WS DO FORMATO IIS 6 (PARA IIS 7 NAO)
                        ///  E O QUE DIZ SE DEVE SER VERIFICADO O HEADER (SE O EXPECT100-CONTINUE) - ISTO É RFC2616
                        System.Net.ServicePointManager.Expect100Continue = false;
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                        }
                        try {
                            //  insere o texto do SOAP na requisição
                            byte[] buf = System.Text.Encoding.UTF8.GetBytes(soapReq.OuterXml);
                            req.ContentLength = buf.Length;
                            Stream st = req.GetRequestStream();
                            st.Write(buf, 0, buf.Length);
                            st.Close();

                            //  Faz a chamada do WebService
                            HttpWebResponse retorno = null;
                            Stream strm = null;
                            XmlDocument resposta = new XmlDocument();
                            string fWebResp = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";

                            try {
                                retorno = (HttpWebResponse)req.GetResponse();
                            }
                            catch (System.Net.WebException wex) {
                                retorno = (HttpWebResponse)wex.Response;
                            }

                            if (retorno != null) {
                                strm = retorno.GetResponseStream();
                                int cnt = 0;
                                byte[] buffer = null;
                                ArrayList bytes = new ArrayList();
                                int next = strm.ReadByte();
                                while (next != -1 && cnt < 1024000) {
                                    bytes.Add((byte)next);
                                    cnt++;
                                    next = strm.ReadByte();
                                }
                                strm.Close();
                                buffer = (byte[])bytes.ToArray(typeof(byte));
                                if (cnt >= 1024000) {
                                    // The size message is assigned directly here instead of going
                                    // through an XmlDocument; the resulting string is the same.
                                    fWebResp = "<mensagemDLL>retorno maior que 1MB</mensagemDLL>";
                                }
                                else {
                                    string fWebRetorno1 = System.Text.Encoding.Default.GetString(buffer, 0, cnt).ToString();
                                    string fWebRetorno2 = System.Text.Encoding.UTF8.GetString(buffer, 0, cnt).ToString();
                                    // Same shorter-decoding rule as in the TabMunISSIntel branch,
                                    // but no ii: prefix is removed and the decoded raw text is not
                                    // kept for the error message.
                                    if (fWebRetorno1.Length <= fWebRetorno2.Length) {
                                        fWebResp = ExtSoapBody(fWebRetorno1);
                                    }
                                    else {
                                        fWebResp = ExtSoapBody(fWebRetorno2);
                                    }
                                }
                            }

                            XmlDocument respBuf = new XmlDocument();
                            try {
                                respBuf.LoadXml(fWebResp);
                                // The two-argument overload matches local name and namespace URI,
                                // so the element is found whatever prefix the service uses. The
                                // local name must be exactly Enviarloterpsresposta, since XML
                                // names are case-sensitive. Unlike the other hand-built branches,
                                // no declaration is prepended to the result.
                                if (respBuf.GetElementsByTagName("Enviarloterpsresposta", "ServerAbrasf2").Count > 0) {
                                    strRetorno = respBuf.GetElementsByTagName("Enviarloterpsresposta", "ServerAbrasf2")[0].OuterXml;
                                    msgResultado = string.Format(M5000);
                                    cResultado = 5000;
                                }
                                else {
                                    strRetorno = fWebResp;
                                    msgResultado = string.Format(M5018, strRetorno);
                                    cResultado = 5018;
                                }
                            }
                            catch (System.Exception exUtil) {
                                // A reply that cannot be parsed is returned as is with 5017.
                                strRetorno = fWebResp;
                                msgResultado = string.Format(M5017, exUtil.Message);
                                cResultado = 5017;
                            }
                        }
                        catch (System.TimeoutException timeEx) {
                            msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                            cResultado = 5015;
                        }
                        catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                            msgResultado = string.Format(M5016, cryptoEx.Message);
                            cResultado = 5016;
                        }
                        catch (System.Exception e) {
                            // As in the TabMunBetha branch, the generic failure text includes the
                            // batch that was sent.
                            msgResultado = trataConectividade("Erro: " + e.Message + "\r[" + msgDados + "]", out cResultado);
                        }
                        finally {
                            if (!certificadoObrigatorio) {
                                System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                            }
                        }
                        // The parsers read the extracted response element, or the raw reply if
                        // none was found; an exception from them becomes 5020.
                        numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                        listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                    }
                    catch (Exception Exc1) {
                        msgResultado = string.Format(M5020, Exc1.Message);
                        cResultado = 5020;
                    }
                    return strRetorno;
                }
                #endregion municipios Sistemas4R

                #region municipios Lexom
                // Document-style envelope in which the batch, without its declaration, is inserted
                // as markup inside an xml element and posted with chamaWSHTTP.
                if (TabMunLexom.IndexOf(cMunicipio) > 0) {
                    // Lexom - SC
                    string wBody = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                        "<soap:Body><RecebeLoteRPS xmlns=\"http://tempuri.org/\">" +
                        "<xml>" + eliminaDecXML(msgDados) + "</xml>" +
                        "</RecebeLoteRPS></soap:Body>" +
                        "</soap:Envelope>";

                    // Quoted SOAPAction naming the RecebeLoteRPS operation in the default tempuri
                    // namespace.
                    string wSoapAction = "\"http://tempuri.org/RecebeLoteRPS\"";
                    try {
                        // A failure inside chamaWSHTTP is reported through its own codes; only an
                        // exception thrown by the helper itself gives 5020.
                        strRetorno = chamaWSHTTP(strTimeOut, wBody, URL, wSoapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                    }
                    catch (Exception Exc1) {
                        msgResultado = string.Format(M5020, Exc1.Message);
                        cResultado = 5020;
                    }
                    // Here the lot and message parsers read the whole reply before extraiResposta
                    // narrows it, so they see the envelope text while the caller receives only the
                    // EnviarLoteRpsResposta part.
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                    // If the parsers above throw, the outer catch returns strRetorno as it stands,
                    // which at that point is the unextracted reply.
                    strRetorno = extraiResposta(strRetorno, "EnviarLoteRpsResposta");
                    return strRetorno;
                }
                #endregion municipios Lexom

                #region municipios Thema
                // Hand-built envelope in which the batch, after trataEscape, travels as text
                // inside ser:xml, with a fixed quoted SOAPAction.
                if (TabMunThema.IndexOf(cMunicipio) > 0) {
                    //Caieiras - SP
                    string wBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ser=\"http://server.nfse.thema.inf.br\"><soapenv:Header/><soapenv:Body><ser:recepcionarLoteRps><ser:xml>" + trataEscape(msgDados) + "</ser:xml></ser:recepcionarLoteRps></soapenv:Body></soapenv:Envelope>";
                    // The action is a URN and not a URL, sent quoted in the header.
                    string wSoapAction = "\"urn:recepcionarLoteRps\"";
                    try {
                        strRetorno = chamaWSHTTP(strTimeOut, wBody, URL, wSoapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                    }
                    catch (Exception Exc1) {
                        msgResultado = string.Format(M5020, Exc1.Message);
                        cResultado = 5020;
                    }
                    // The text of the ns:return element becomes both the parsed input and the
                    // return value.
                    strRetorno = extraiRespostaTXT(strRetorno, "ns:return");
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                    return strRetorno;
                }
                #endregion municipios Thema

                #region municipios Publica
                // Same shape as the TabMunThema branch, with the escaped batch in an XML element
                // and an empty SOAPAction header.
                if (TabMunPublica.IndexOf(cMunicipio) > 0) {
                    //Jaboatão dos Guararapes
                    string wBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ser=\"http://service.nfse.integracao.ws.publica/\"><soapenv:Header/><soapenv:Body><ser:RecepcionarLoteRps><XML>" + trataEscape(msgDados) + "</XML></ser:RecepcionarLoteRps></soapenv:Body></soapenv:Envelope>";
                    // An empty SOAPAction is passed to chamaWSHTTP for this service.
                    string wSoapAction = "";
                    try {
                        strRetorno = chamaWSHTTP(strTimeOut, wBody, URL, wSoapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                    }
                    catch (Exception Exc1) {
                        msgResultado = string.Format(M5020, Exc1.Message);
                        cResultado = 5020;
                    }
                    // The reply is narrowed to the ns:return text before the lot and message
                    // parsers run.
                    strRetorno = extraiRespostaTXT(strRetorno, "ns:return");
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                    return strRetorno;
                }
                #endregion municipios Publica

                #region municipios Directa
                // Hand-built branch that wraps both the header and the batch in CDATA and reads
                // the answer from an outputXML element.
                if (TabMunDirecta.IndexOf(cMunicipio) > 0) {
                    //Natal
                    string wBody = "";
                    string wSoapAction = "";
                    // tipoAmbiente 1 selects the production action and envelope namespace; every
                    // other value falls through to the homologation pair below.
                    if (tipoAmbiente == 1) {
                        wSoapAction = "\"https://wsnfsev1.natal.rn.gov.br:8444/axis2/services/RecepcionarLoteRps\"";
                        wBody += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wsn=\"https://wsnfsev1.natal.rn.gov.br:8444\">";
                    }
                    else {
                        // The else part covers 2 and any other value, setting the matching
                        // homologation action and namespace together.
                        wSoapAction = "\"https://wsnfsev1homologacao.natal.rn.gov.br:8443/axis2/services/RecepcionarLoteRps\"";
                        wBody += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wsn=\"https://wsnfsev1homologacao.natal.rn.gov.br:8443\">";
                    }
                    wBody += "<soapenv:Header/>";
                    wBody += "<soapenv:Body>";
                    wBody += "<wsn:RecepcionarLoteRpsRequest>";
                    // Header and batch are wrapped in CDATA sections, so the batch is sent
                    // verbatim, with no escaping and no declaration removal; the whole envelope is
                    // still parsed by LoadXml before sending.
                    wBody += "<nfseCabecMsg><![CDATA[<cabecalho xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\" versao=\"1\"><versaoDados>1</versaoDados></cabecalho>]]></nfseCabecMsg>";
                    wBody += "<nfseDadosMsg><![CDATA[" + msgDados + "]]></nfseDadosMsg>";
                    wBody += "</wsn:RecepcionarLoteRpsRequest>";
                    wBody += "</soapenv:Body>";
                    wBody += "</soapenv:Envelope>";
                    string cUrl = "";
                    cUrl = URL;
                    try {
                        System.Xml.XmlDocument soapReq = new System.Xml.XmlDocument();
                        // If LoadXml fails, for example because the batch text ends a CDATA
                        // section early, the request is not sent and the branch's outer catch
                        // reports 5020.
                        soapReq.LoadXml(wBody);
                        HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(cUrl);
                        req.Headers.Add("SOAPAction", wSoapAction);
                        req.ContentType = "text/xml;charset=\"utf-8\"";
                        req.Accept = "text/xml";
                        req.Method = "POST";
                        req.ClientCertificates.Add(x509Cert2);
                        if (!string.IsNullOrEmpty(proxy)) {
                            WebProxy proxys;
                            proxys = new WebProxy(proxy, true);
                            if (!string.IsNullOrEmpty(usuario)) {
                                proxys.Credentials = new NetworkCredential(usuario, senha);
                            }
                            req.Proxy = proxys;
                        }
                        //informa Time Out para o SOAP
                        req.Timeout = int.Parse(strTimeOut);

                        ///  ESTA LINHA É NECESSARIA PARA O FUNCIONAMENTO DO WS DO FORMATO IIS 6 (PARA IIS 7 NAO)
                        ///  E O QUE DIZ SE DEVE SER VERIFICADO O HEADER (SE O EXPECT100-CONTINUE) - ISTO É RFC2616
                        System.Net.ServicePointManager.Expect100Continue = false;
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                        }
                        try {
                            //  insere o texto do SOAP na requisição
                            byte[] buf = System.Text.Encoding.UTF8.GetBytes(soapReq.OuterXml);
                            req.ContentLength = buf.Length;
                            Stream st = req.GetRequestStream();
                            st.Write(buf, 0, buf.Length);
                            st.Close();

                            //  Faz a chamada do WebService
                            HttpWebResponse retorno = null;
                            Stream strm = null;
                            XmlDocument resposta = new XmlDocument();
                            string fWebResp = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";

                            try {
                                retorno = (HttpWebResponse)req.GetResponse();
                            }
                            catch (System.Net.WebException wex) {
                                retorno = (HttpWebResponse)wex.Response;
                            }

                            if (retorno != null) {
                                strm = retorno.GetResponseStream();
                                int cnt = 0;
                                byte[] buffer = null;
                                ArrayList bytes = new ArrayList();
                                int next = strm.ReadByte();
                                while (next != -1 && cnt < 1024000) {
                                    bytes.Add((byte)next);
                                    cnt++;
                                    next = strm.ReadByte();
                                }
                                strm.Close();
                                buffer = (byte[])bytes.ToArray(typeof(byte));
                                if (cnt >= 1024000) {
                                    resposta.LoadXml("<mensagemDLL>retorno maior que 1MB</mensagemDLL>");
                                    fWebResp = resposta.OuterXml;
                                }
                                else {
                                    string fWebRetorno1 = System.Text.Encoding.Default.GetString(buffer, 0, cnt).ToString();
                                    string fWebRetorno2 = System.Text.Encoding.UTF8.GetString(buffer, 0, cnt).ToString();
                                    // Same shorter-decoding rule and ii: prefix removal as in the
                                    // TabMunISSIntel branch.
                                    if (fWebRetorno1.Length <= fWebRetorno2.Length) {
                                        fWebResp = ExtSoapBody(fWebRetorno1).Replace("ii:", "");
                                    }
                                    else {
                                        fWebResp = ExtSoapBody(fWebRetorno2).Replace("ii:", "");
                                    }
                                }
                            }

                            XmlDocument respBuf = new XmlDocument();
                            try {
                                respBuf.LoadXml(fWebResp);
                                // The answer comes back as text inside outputXML. InnerText
                                // already decodes one level of entities, and the chained Replace
                                // calls decode a second: raw &amp;lt; becomes &lt; after InnerText
                                // and < after Replace. &amp; is replaced last, so an & it produces
                                // cannot form an entity that the earlier replacements would then
                                // decode.
                                if (respBuf.GetElementsByTagName("outputXML").Count > 0) {
                                    strRetorno = respBuf.GetElementsByTagName("outputXML")[0].InnerText.Replace("&gt;", ">").Replace("&lt;", "<").Replace("&amp;", "&");
                                    msgResultado = string.Format(M5000);
                                    cResultado = 5000;
                                }
                                else {
                                    strRetorno = fWebResp;
                                    msgResultado = string.Format(M5018, strRetorno);
                                    cResultado = 5018;
                                }
                            }
                            catch (System.Exception exUtil) {
                                strRetorno = fWebResp;
                                msgResultado = string.Format(M5017, exUtil.Message);
                                cResultado = 5017;
                            }
                        }
                        catch (System.TimeoutException timeEx) {
                            msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                            cResultado = 5015;
                        }
                        catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                            msgResultado = string.Format(M5016, cryptoEx.Message);
                            cResultado = 5016;
                        }
                        catch (System.Exception e) {
                            msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                        }
                        finally {
                            if (!certificadoObrigatorio) {
                                System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                            }
                        }
                        // The message list is parsed before the lot fields here; both read the
                        // same strRetorno, so the order does not change the results.
                        listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                        numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    }
                    catch (Exception Exc1) {
                        msgResultado = string.Format(M5020, Exc1.Message);
                        cResultado = 5020;
                    }
                    return strRetorno;
                }
                #endregion municipios Directa

                #region municipios SJPinhais
                // Table branch with its own proxy class, using the header-plus-batch V3 operation.
                if (TabMunSJPinhais.IndexOf(cMunicipio) > 0) {

                    NFSe_Util.WSSJPinhais.nfse myWS;
                    myWS = new NFSe_Util.WSSJPinhais.nfse();

                    myWS.Url = URL;
                    myWS.ClientCertificates.Add(x509Cert2);
                    //Criação do proxy caso passado
                    if (!string.IsNullOrEmpty(proxy)) {
                        WebProxy proxys;
                        proxys = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario)) {
                            proxys.Credentials = new NetworkCredential(usuario, senha);
                        }
                        myWS.Proxy = proxys;
                    }
                    //informa Time Out para o SOAP
                    myWS.Timeout = int.Parse(strTimeOut);
                    if (!certificadoObrigatorio) {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try {
                        // Version 3 header in this municipality's own cabecalho_v03 namespace,
                        // with the ns2 prefix.
                        cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://nfe.sjp.pr.gov.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";
                        strRetorno = myWS.RecepcionarLoteRpsV3(cabecalho,
                            msgDados);

                        if (string.IsNullOrEmpty(strRetorno)) {
                            strRetorno = "";
                            msgResultado = string.Format(M5018, strRetorno);
                            cResultado = 5018;
                        }
                        else {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException timeEx) {
                        msgResultado = string.Format(M5015, strTimeOut.ToString(), timeEx.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException cryptoEx) {
                        msgResultado = string.Format(M5016, cryptoEx.Message);
                        cResultado = 5016;
                    }
                    catch (System.Exception e) {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                    finally {
                        if (!certificadoObrigatorio) {
                            System.Net.ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        }
                    }
                    // Standard parsing of the raw reply, as in the other V3 branches.
                    numeroLote = pegaEnviarLoteRPS(strRetorno, out dataRecebimento, out protocolo);
                    listaMensagemRetorno = pegaListaMensagemRetorno(strRetorno);
                    return strRetorno;
                }

                #endregion municipios SJPinhais

                // Reached only when no branch above matched the code. 5602 reports the unsupported
                // municipality, and nothing is sent.
                msgResultado = string.Format(M5602, cMunicipio);
                cResultado = 5602;
                return "";
            }
            catch (System.Exception e) {
                // Last-resort handler for exceptions outside the branch-level try blocks, such as
                // a bad timeout in a proxy branch or a parser failure after chamaWSHTTP. Code 5021
                // carries both the message and the stack trace.
                msgResultado = string.Format(M5021, e.Message, e.StackTrace);
                cResultado = 5021;
                // Returns strRetorno as it stood when the exception occurred: empty in most cases,
                // or the raw reply when a branch had already stored it before a parser threw.
                return strRetorno;
            }
        }
    }
}
