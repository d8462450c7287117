/*
 * Cancels an issued NFS-e by routing the request to one of many municipal web-service dialects,
 * chosen from the municipality code. CancelaNFSe first checks the inputs and the licence, then
 * asks SelURL for the endpoint, the timeout and the lHomologacao flag. It tests the code against a
 * fixed sequence of tables, and the first match wins. That branch builds its own XML, usually
 * signs it with Assinar, wraps it and sends it through a generated SOAP proxy, a helper such as
 * chamaWSHTTP, or a hand-built HttpWebRequest, then reads the reply. Three branches send without a
 * certificate and run before buscaCertNome; every later branch runs only when buscaCertNome
 * returns 0 or 1. The status comes back through cResultado and msgResultado, the reply fields are
 * extracted where the branch does so, and process-wide ServicePointManager settings and the
 * ignoreCertCallback subscription are changed along the way.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        // Cancela a NFSe
        public string CancelaNFSe(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados, out int cResultado, out string msgResultado, string CNPJPrestador, string IMPrestador, string numeroNFSe, string codigoMunicipio, string codigoCancelamento, string motivoCancelamento, out string sucesso, out string dataHoraCancelamento, out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca)
        {
            // Header message handed as a separate first argument to the proxies whose cancel call
            // takes two strings (CancelarNfse with header, CancelarNfseV3, Execute with header,
            // esCancelarNfse). Branches that never assign it leave it empty, and several branches
            // build it without passing it anywhere.
            string pedidoCabecalho = "";
            string URL, ConnectionTimeout;
            string CNPJCert;
            string t;
            bool lHomologacao;
            // Default reply. A branch that fails before any service answers returns this empty
            // value, and in most branches the extraction helpers then run on the empty string.
            string msgResposta = "";
            // Every out parameter gets a value before the first possible return, as C# requires
            // for out arguments. Each early exit therefore hands the caller empty reply fields,
            // and only cResultado and msgResultado describe the failure.
            msgResultado = "";
            pedidoCabecalho = "";
            listaMensagemRetorno = "";
            sucesso = "";
            dataHoraCancelamento = "";

            // Valida o município informado
            if (String.IsNullOrEmpty(cMunicipio))
            {
                // With no municipality code no table lookup is possible, so the call stops with
                // 5601 and the M5601 text formatted without arguments. msgDados, a ref parameter,
                // is left exactly as the caller passed it on this and every other early exit
                // before a branch assigns it.
                msgResultado = String.Format(M5601);
                cResultado = 5601;
                return "";
            }

            // CNPJ do prestador não informado
            if (String.IsNullOrEmpty(CNPJPrestador))
            {
                // This null or empty test comes before any Trim on CNPJPrestador, so the many
                // CNPJPrestador.Trim() calls further down never meet a null CNPJ.
                msgResultado = String.Format(M5605);
                cResultado = 5605;
                return "";
            }

            // Tirando os espaços do CNPJ Prestador
            CNPJCert = CNPJPrestador.Trim();
            // CNPJCert is the trimmed copy, and only the licence check receives it. The validation
            // here and every request body below use CNPJPrestador itself, trimming it again at
            // each use.
            if (!ValidarCNPJ(CNPJPrestador))
            {
                // The rejected value is substituted into M5606 so the caller can see which CNPJ
                // failed.
                msgResultado = String.Format(M5606, CNPJPrestador);
                cResultado = 5606;
                return "";
            }

            // Verificando se a versão da DLL esta valida p/ uso
            cResultado = ValidaLicenca(tipoAmbiente, CNPJCert, licenca, out msgResultado, "CancelaNfse", true);
            if (cResultado > 0)
                return "";

            // Seleciona a URL do WebService
            cResultado = SelURL(cMunicipio, tipoAmbiente, "CancelaNFSe", out URL, out msgResultado, out ConnectionTimeout, out t, out lHomologacao);
            if (cResultado > 0)
                return "";

            // Declared here but created only after the three branches below that send without a
            // certificate; from the certificate lookup onward every branch attaches it.
            X509Certificate2 cert;

            // WebISS
            if (TabMunISSWeb.IndexOf(cMunicipio) > 0)
            {
                // A table matches only when IndexOf returns a position greater than zero, so the
                // code must appear somewhere after the first character of TabMunISSWeb. In this
                // branch nomeCertificado names no certificate: it carries "CPF|user|password"
                // credentials.
                string cpfUsuario = "";
                string senhaUsuario = "";
                if (String.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = String.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }
                // Trimming first lets a value with leading blanks still pass the "CPF|" prefix
                // test, and keeps trailing blanks off the last piece.
                nomeCertificado = nomeCertificado.Trim();
                // Separando CPF|SENHA
                if (nomeCertificado.StartsWith("CPF|"))
                {
                    try
                    {
                        // Example: "CPF|123|abc" splits into {"CPF","123","abc"}, giving
                        // cpfUsuario "123" and senhaUsuario "abc". Pieces after the third are
                        // ignored, so "CPF|123|abc|x" sends the same values.
                        string[] p = nomeCertificado.Split('|');
                        // "CPF|123" yields only two pieces and is rejected with 5407. An empty
                        // piece such as "CPF||abc" still has three pieces, passes this test and
                        // sends an empty cpfUsuario.
                        if (p.Length < 3)
                        {
                            msgResultado = String.Format(M5407, nomeCertificado);
                            cResultado = 5407;
                            return "";
                        }
                        cpfUsuario = p[1].Trim();
                        senhaUsuario = p[2].Trim();
                    }
                    catch (Exception e)
                    {
                        // Any exception raised while splitting or trimming maps to 5406, with the
                        // raw parameter and the exception text placed in the message.
                        msgResultado = String.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + e.Message + "]");
                        cResultado = 5406;
                        return "";
                    }
                }
                else
                {
                    // Without the "CPF|" prefix this branch has no other way to authenticate, so
                    // it stops with 5409 and formats the rejected value into the message.
                    msgResultado = String.Format(M5409, nomeCertificado);
                    cResultado = 5409;
                    return "";
                }
                string pedido;
                pedido = "";
                // The envelope is a String.Format template; {0}, {1} and {2} are filled in one
                // pass further down, and values substituted into it are not reparsed as format
                // items, so braces inside them are harmless.
                pedido = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:web=\"http://webservices.sil.com/\"><soapenv:Header/><soapenv:Body><web:nfdEntradaCancelar>";
                pedido += "<cpfUsuario>{0}</cpfUsuario><hashSenha>{1}</hashSenha><nfd>{2}</nfd>";
                pedido += "</web:nfdEntradaCancelar></soapenv:Body></soapenv:Envelope>";
                // Here motivoCancelamento supplies the content of the nfd element and goes through
                // trataEscape first. The password reaches the envelope only through cSha1B64.
                pedido = String.Format(pedido, cpfUsuario, cSha1B64(senhaUsuario), trataEscape(motivoCancelamento));
                // msgDados is a ref parameter, so the caller gets back the exact envelope handed
                // to the sender.
                msgDados = pedido;
                // The double quotes are part of the SOAPAction string passed to chamaWSHTTP.
                string soapAction = "\"http://webservices.sil.com/WSEntrada/nfdEntradaRequest\"";
                // For these two codes the SOAPAction becomes a pair of empty quotes instead of the
                // operation URI; every other code in the table keeps the URI.
                if (cMunicipio == "3205002" || cMunicipio == "3551702")
                    soapAction = "\"\"";
                // chamaWSHTTP sets cResultado and msgResultado itself. The raw reply is returned
                // without ExtSoapBody, and listaMensagemRetorno, sucesso and dataHoraCancelamento
                // stay empty in this branch.
                msgResposta = chamaWSHTTP(ConnectionTimeout, msgDados, URL, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                return msgResposta;
            }

            // SimplISSPetropolis
            if (TabMunSimplISS.IndexOf(cMunicipio) > 0)
            {
                // Same credential idea as the previous branch with a "CNPJ|" prefix. This branch
                // also signs, so after user and password the string must carry the certificate
                // name that Assinar receives.
                string cnpjUsuario = "";
                string senhaUsuario = "";
                string nomeCertificadoEnc = "";
                if (String.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = String.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }
                // Trimmed before the prefix test for the same reason as above: leading blanks
                // would otherwise make StartsWith fail.
                nomeCertificado = nomeCertificado.Trim();
                // Separando CNPJ|SENHA
                if (nomeCertificado.StartsWith("CNPJ|"))
                {
                    try
                    {
                        string[] p = nomeCertificado.Split('|');
                        // Fewer than three pieces, for instance "CNPJ|u", is rejected with 5411
                        // before any piece is read.
                        if (p.Length < 3)
                        {
                            msgResultado = String.Format(M5411, nomeCertificado);
                            cResultado = 5411;
                            return "";
                        }
                        cnpjUsuario = p[1].Trim();
                        senhaUsuario = p[2].Trim();
                        // The piece count decides the certificate name: "CNPJ|u|s|Cert" has 4
                        // pieces and uses "Cert"; "CNPJ|u|s|A|B|C" has 6 and rejoins the last
                        // three as "A|B|C".
                        if (p.Length == 6)
                        {
                            // The trailing pieces are trimmed one by one and joined back with "|",
                            // so a certificate identifier that itself contains two bars survives
                            // the split with only the blanks around each piece removed.
                            nomeCertificadoEnc = p[3].Trim() + "|" + p[4].Trim() + "|" + p[5].Trim();
                        }
                        else if (p.Length == 4)
                        {
                            nomeCertificadoEnc = p[3].Trim();
                        }
                        else
                        {
                            // Counts of 3, 5 or more than 6 pieces fall here and fail with 5411,
                            // the same code as too few pieces; "CNPJ|u|s" with no certificate name
                            // is rejected this way.
                            msgResultado = String.Format(M5411, nomeCertificado);
                            cResultado = 5411;
                            return "";
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception in the parsing above is reported as 5406 with the raw
                        // parameter and the exception text.
                        msgResultado = String.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + e.Message + "]");
                        cResultado = 5406;
                        return "";
                    }
                }
                else
                {
                    // A value without the "CNPJ|" prefix is rejected with 5410; this branch offers
                    // no certificate-only mode.
                    msgResultado = String.Format(M5410, nomeCertificado);
                    cResultado = 5410;
                    return "";
                }
                string pedido;
                pedido = "";
                // Outer SOAP template: {0} receives the signed cancel document, {1} and {2} the
                // escaped user and password. The envelope itself declares the sis and nfse
                // prefixes that the inner document uses.
                pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:sis=\"http://www.sistema.com.br/Sistema.Ws.Nfse\" xmlns:nfse=\"http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd\" xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\" xmlns:sis1=\"http://www.sistema.com.br/Sistema.Ws.Nfse.Cn\">";
                pedido += "<soapenv:Header/><soapenv:Body>";
                pedido += "<sis:CancelarNfse>{0}<sis:pParam><sis1:P1>{1}</sis1:P1><sis1:P2>{2}</sis1:P2></sis:pParam>";
                pedido += "</sis:CancelarNfse></soapenv:Body></soapenv:Envelope>";

                // Montando XML do cancelamento de NFS-e
                string pedido2;
                // Inner cancel document, built and signed on its own; Assinar sees only this text
                // and never the envelope around it.
                pedido2 = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><sis:CancelarNfseEnvio xmlns:sis=\"http://www.sistema.com.br/Sistema.Ws.Nfse\" xmlns:nfse=\"http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd\">";
                pedido2 += "<nfse:Pedido>";
                // The Id is the prefix followed by CNPJ, IM and NFS-e number with no separators:
                // for CNPJ c, IM "10" and number "7" it is "pedidoCancelamento_" + c + "107".
                // IMPrestador, numeroNFSe, codigoMunicipio and codigoCancelamento are trimmed
                // without a null check, and this branch has no try, so a null among them throws
                // out of the method.
                pedido2 += "<nfse:InfPedidoCancelamento Id=\"pedidoCancelamento_" + CNPJPrestador.Trim() + IMPrestador.Trim() + numeroNFSe.Trim() + "\">";
                pedido2 += "<nfse:IdentificacaoNfse><nfse:Numero>" + numeroNFSe.Trim().Trim() + "</nfse:Numero>";
                pedido2 += "<nfse:Cnpj>" + CNPJPrestador.Trim() + "</nfse:Cnpj>";
                pedido2 += "<nfse:InscricaoMunicipal>" + IMPrestador.Trim() + "</nfse:InscricaoMunicipal>";
                pedido2 += "<nfse:CodigoMunicipio>" + codigoMunicipio.Trim() + "</nfse:CodigoMunicipio>";
                pedido2 += "</nfse:IdentificacaoNfse><nfse:CodigoCancelamento>" + codigoCancelamento.Trim() + "</nfse:CodigoCancelamento>";
                pedido2 += "</nfse:InfPedidoCancelamento></nfse:Pedido></sis:CancelarNfseEnvio>";

                // Assinar receives the element name, the attribute that carries its Id and
                // nomeCertificadoEnc from the credential string. 5300 is the only result the code
                // treats as success.
                string xmlAssinado = Assinar(pedido2, "nfse:InfPedidoCancelamento", "Id", nomeCertificadoEnc, out cResultado, out msgResultado);
                // On failure cResultado and msgResultado already hold Assinar's code and text, so
                // the branch just returns empty and msgDados keeps the caller's value.
                if (cResultado != 5300)
                    return "";
                else
                    msgDados = xmlAssinado.Replace("<sis:CancelarNfseEnvio xmlns:sis=\"http://www.sistema.com.br/Sistema.Ws.Nfse\" xmlns:nfse=\"http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd\">", "<sis:CancelarNfseEnvio>");
                // The preceding Replace removes the namespace declarations from the root by exact
                // string match, since the envelope declares the same prefixes with the same URIs.
                // Any change to the pedido2 root tag must be repeated in that search string.
                // SecurityElement.Escape turns markup characters into entities, for example "a<b"
                // becomes "a&lt;b".
                pedido = String.Format(pedido, eliminaDecXML(msgDados), System.Security.SecurityElement.Escape(cnpjUsuario), System.Security.SecurityElement.Escape(senhaUsuario));

                string soapAction = "\"http://www.sistema.com.br/Sistema.Ws.Nfse/INfseService/CancelarNfse\"";

                // The envelope in pedido is what gets posted. msgDados keeps only the signed inner
                // document, so in this branch the caller sees the signed request rather than the
                // envelope.
                msgResposta = chamaWSHTTP(ConnectionTimeout, pedido, URL, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                // The SOAP body is extracted first, so the message list and the cancellation date
                // are searched in the service payload only.
                msgResposta = ExtSoapBody(msgResposta);
                // Pegando a lista de Mensagem de Retorno do XML de retorno
                listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                // pegaDataHoraCancelamento also fills sucesso through its out parameter.
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // SIGISS
            if (TabMunSIGISS.IndexOf(cMunicipio) > 0)
            {
                // In this branch motivoCancelamento carries the whole request body, already built
                // by the caller. Nothing is signed and no certificate is involved.
                string pedido;
                string soapAction;
                // 4113700 gets its own envelope and SOAPAction; every other code in TabMunSIGISS
                // uses the generic envelope in the else part.
                if (cMunicipio == "4113700")       //LONDRINA (PR)  -  SIGISS novo
                {
                    pedido = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:v1=\"http://iss.londrina.pr.gov.br/ws/v1_01\">";
                    pedido += "<soapenv:Header/><soapenv:Body>";
                    pedido += "<v1:CancelarNota>{0}</v1:CancelarNota>";
                    pedido += "</soapenv:Body></soapenv:Envelope>";
                    soapAction = "\"http://iss.londrina.pr.gov.br/ws/v1_01#CancelarNota\"";
                    // eliminaDecXML is applied to the caller's XML before it goes into {0}, so it
                    // sits inside the CancelarNota element.
                    pedido = String.Format(pedido, eliminaDecXML(motivoCancelamento));
                    msgDados = pedido;
                    msgResposta = chamaWSHTTP(ConnectionTimeout, msgDados, URL, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                    // Only the SOAP body is returned. Neither path of this branch extracts the
                    // message list or the date, so those out fields stay empty.
                    msgResposta = ExtSoapBody(msgResposta);
                    return msgResposta;
                }
                else
                {
                    // The generic envelope places the caller's XML directly in the Body, with no
                    // operation element around it.
                    pedido = "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\">";
                    pedido += "<soapenv:Header/><soapenv:Body>{0}</soapenv:Body></soapenv:Envelope>";
                    soapAction = "\"urn:sigiss_ws#CancelarNota\"";
                    // Same preparation as the 4113700 path: eliminaDecXML on the caller's XML,
                    // then substitution into the Body.
                    pedido = String.Format(pedido, eliminaDecXML(motivoCancelamento));
                    msgDados = pedido;
                    // This path sends through chamaWSHTTPSSL, whereas the 4113700 path uses
                    // chamaWSHTTP with the same arguments.
                    msgResposta = chamaWSHTTPSSL(ConnectionTimeout, msgDados, URL, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                    msgResposta = ExtSoapBody(msgResposta);
                    return msgResposta;
                }
            }

            // Trabalhando com Certificado Digital ICP_BRASIL
            cert = new X509Certificate2();
            // buscaCertNome may rewrite nomeCertificado through ref and fills cert; codes 0 and 1
            // both continue, anything above 1 stops. Because every later branch relies on this
            // certificate, branch order matters: a code found in one of the three tables above
            // never reaches any branch below.
            cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref cert);
            if (cResultado > 1)
                return "";

            // Belo Horizonte
            if (TabMunpBH.IndexOf(cMunicipio) > 0)
            {
                // Generated SOAP proxy. Setting Url replaces the address the proxy was generated
                // with, and the certificate is added to its client certificates for the TLS
                // handshake.
                WSNFSe.NfseWSService myBHService = new WSNFSe.NfseWSService();
                myBHService.Url = URL;
                myBHService.ClientCertificates.Add(cert);
                // The proxy is optional. The second WebProxy argument bypasses it for local
                // addresses, and credentials are added only when usuario is non-empty.
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    myBHService.Proxy = myProxy;
                }
                // Int32.Parse runs before the try, so a non-numeric ConnectionTimeout throws
                // FormatException out of the method instead of becoming a result code. The value
                // is in milliseconds: "30000" allows 30 seconds.
                myBHService.Timeout = Int32.Parse(ConnectionTimeout);
                // ignoreCertCallback is attached only when lHomologacao is false and detached in
                // the finally block under the same condition. The pair stays balanced, so repeated
                // calls do not stack delegates on the process-wide event.
                if (!lHomologacao)
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                // ServicePointManager settings are static and apply to the whole process. This
                // branch sets Expect100Continue true, raises DefaultConnectionLimit and restricts
                // SecurityProtocol to TLS 1.2, and those values stay in force for any later
                // request, including other branches.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.DefaultConnectionLimit = 9999;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    // Header document passed as the first argument of CancelarNfse; it is never
                    // signed.
                    pedidoCabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"1.00\"><versaoDados>1.00</versaoDados></cabecalho>";
                    string pedido;
                    pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    pedido += "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                    // Concatenated Id as in the TabMunSimplISS branch, with the attribute spelled
                    // "Id" to match the name given to Assinar.
                    pedido += "<InfPedidoCancelamento Id=\"pedidoCancelamento_" + CNPJPrestador.Trim() + IMPrestador.Trim() + numeroNFSe.Trim() + "\">";
                    pedido += "<IdentificacaoNfse><Numero>" + numeroNFSe.Trim().Trim() + "</Numero>";
                    pedido += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    pedido += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    pedido += "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                    pedido += "</IdentificacaoNfse><CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    pedido += "</InfPedidoCancelamento></Pedido>";

                    string xmlAssinado = Assinar(pedido, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    // A return inside the try still runs the finally block, so the callback is
                    // removed. The message list and date extraction after the block are skipped
                    // and stay empty.
                    if (cResultado != 5300)
                        return "";
                    else
                        msgDados = xmlAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">").Replace("</Pedido>", "</Pedido></CancelarNfseEnvio>");
                    // msgDados is now the signed Pedido wrapped in CancelarNfseEnvio by string
                    // replacement. The wrapper is added after Assinar returns, so it lies outside
                    // the text that was signed, and each "</Pedido>" in the signed text gains the
                    // closing wrapper tag.
                    msgResposta = myBHService.CancelarNfse(pedidoCabecalho, msgDados);
                    // A null or empty reply is reported as 5018. Any non-empty reply counts as
                    // 5000, even one that carries a rejection, which only the extraction helpers
                    // below reveal.
                    if (String.IsNullOrEmpty(msgResposta))
                    {
                        msgResposta = "";
                        msgResultado = String.Format(M5018, msgResposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException ex)
                {
                    // TimeoutException becomes 5015, with the configured timeout string and the
                    // exception text in the message.
                    msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    // CryptographicException becomes 5016 with the exception text.
                    msgResultado = String.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    // Any other exception goes to trataConectividade, which receives the prefixed
                    // message and sets cResultado through its out parameter.
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }
                finally
                {
                    // Runs on success, after any caught exception and after the early return on a
                    // signing failure.
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }
                // These helpers also run after a caught failure, when msgResposta is still empty.
                listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // ISSNET
            if (TabMunISSNET.IndexOf(cMunicipio) > 0)
            {
                // Same proxy setup as the TabMunpBH branch. Here SecurityProtocol allows both SSL
                // 3.0 and TLS 1.2, and Expect100Continue keeps whatever value earlier code left.
                WSISSDigital.Servicos ISSNet = new WSISSDigital.Servicos();
                ISSNet.Url = URL;
                ISSNet.ClientCertificates.Add(cert);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ISSNet.Proxy = myProxy;
                }
                // Same parse-before-try rule: a non-numeric timeout throws out of the method.
                ISSNet.Timeout = Int32.Parse(ConnectionTimeout);
                if (!lHomologacao)
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                // The flags are combined with a bitwise OR, so both protocol versions are offered;
                // like every ServicePointManager setting, this stays for the rest of the process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    string pedido;
                    // Every element of this request carries the tc prefix, and
                    // InfPedidoCancelamento has no Id attribute; Assinar is called below with
                    // empty element and attribute names.
                    pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";
                    pedido += "<Pedido xmlns:tc=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd\">";
                    pedido += "<tc:InfPedidoCancelamento>";
                    pedido += "<tc:IdentificacaoNfse>";
                    pedido += "<tc:Numero>" + numeroNFSe.Trim().Trim() + "</tc:Numero>";
                    pedido += "<tc:Cnpj>" + CNPJPrestador.Trim() + "</tc:Cnpj>";
                    pedido += "<tc:InscricaoMunicipal>" + IMPrestador.Trim() + "</tc:InscricaoMunicipal>";
                    pedido += "<tc:CodigoMunicipio>" + codigoMunicipio.Trim() + "</tc:CodigoMunicipio>";
                    pedido += "</tc:IdentificacaoNfse>";
                    pedido += "<tc:CodigoCancelamento>" + codigoCancelamento.Trim() + "</tc:CodigoCancelamento>";
                    pedido += "</tc:InfPedidoCancelamento>";
                    // Only the tc prefix is declared on Pedido at this point. The p1 wrapper and
                    // the ts declaration are added after signing.
                    pedido += "</Pedido>";

                    //ASSINANDO O XML
                    string xmlAssinado = Assinar(pedido, "", "", nomeCertificado, out cResultado, out msgResultado);
                    // The replacement swaps the exact Pedido start tag for a p1:CancelarNfseEnvio
                    // start tag declaring p1, tc and ts, followed by a bare <Pedido>. The tc
                    // declaration thus moves from Pedido to the wrapper, and the search string
                    // must match the tag written above character for character.
                    if (cResultado != 5300)
                        return "";
                    else
                        msgDados = xmlAssinado.Replace("<Pedido xmlns:tc=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd\">", "<p1:CancelarNfseEnvio xmlns:p1=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_cancelar_nfse_envio.xsd\" xmlns:tc=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd\" xmlns:ts=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_simples.xsd\"><Pedido>").Replace("</Pedido>", "</Pedido></p1:CancelarNfseEnvio>");
                    // This proxy's CancelarNfse takes only the data document; there is no header
                    // argument.
                    msgResposta = ISSNet.CancelarNfse(msgDados);
                    // Same empty-versus-non-empty rule: only the presence of text decides between
                    // 5018 and 5000.
                    if (String.IsNullOrEmpty(msgResposta))
                    {
                        msgResposta = "";
                        msgResultado = String.Format(M5018, msgResposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException ex)
                {
                    msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = String.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    // Any exception other than timeout or cryptographic errors, including a parse
                    // failure inside the proxy, is mapped by trataConectividade.
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }
                finally
                {
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }
                // Extraction uses the full reply string as the proxy returned it, without
                // ExtSoapBody.
                listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // SMARAPD
            if (cMunicipio == "2927408")
            {
                cResultado = 5019;
                msgResultado = String.Format(M5019, cMunicipio, "CancelarNFSe");
                return "";
            }

            // Rio de Janeiro
            if (cMunicipio == "3304557")
            {
                // Single-municipality branch with the same proxy, protocol and callback pattern as
                // TabMunISSNET.
                WSCarioca.Nfse carioca = new WSCarioca.Nfse();
                carioca.Url = URL;
                carioca.ClientCertificates.Add(cert);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    carioca.Proxy = myProxy;
                }
                // Timeout parsed outside the try, so a bad value propagates as an exception.
                carioca.Timeout = Int32.Parse(ConnectionTimeout);
                if (!lHomologacao)
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    string pedido;
                    pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";
                    pedido += "<Pedido xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                    // The Id is "pedidoCancelamento_" followed only by the number, without CNPJ or
                    // IM: number "45" gives "pedidoCancelamento_45".
                    pedido += "<InfPedidoCancelamento Id=\"pedidoCancelamento_" + numeroNFSe.Trim() + "\"><IdentificacaoNfse>";
                    pedido += "<Numero>" + numeroNFSe.Trim().Trim() + "</Numero>";
                    pedido += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    pedido += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    pedido += "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                    pedido += "</IdentificacaoNfse>";
                    pedido += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    pedido += "</InfPedidoCancelamento></Pedido>";

                    //ASSINANDO O XML
                    string xmlAssinado = Assinar(pedido, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    // The wrapper declares the same default namespace as Pedido, and Pedido keeps
                    // its own identical declaration after the replacement.
                    if (cResultado != 5300)
                        return "";
                    else
                        msgDados = xmlAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">", "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\"><Pedido xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">").Replace("</Pedido>", "</Pedido></CancelarNfseEnvio>");
                    // The proxy call takes only the wrapped signed document.
                    msgResposta = carioca.CancelarNfse(msgDados);
                    if (String.IsNullOrEmpty(msgResposta))
                    {
                        msgResposta = "";
                        msgResultado = String.Format(M5018, msgResposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException ex)
                {
                    msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = String.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }
                finally
                {
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }
                // Reached after success or any caught exception; on the signing-failure return
                // these lines are skipped.
                listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // GINFES-FORTALEZA
            if (cMunicipio == "2304400")
            {
                // tipoAmbiente 2 selects the proxy class for the test service; every other value,
                // not only 1, takes the production class in the else part. The URL still comes
                // from SelURL in both.
                if (tipoAmbiente == 2) // Homologação
                {
                    WSFortalezaHom.ServiceGinfesImplServiceService FORTALEZA = new WSFortalezaHom.ServiceGinfesImplServiceService();
                    FORTALEZA.Url = URL;
                    // The certificate found by buscaCertNome is attached here and also named to
                    // Assinar below through nomeCertificado.
                    FORTALEZA.ClientCertificates.Add(cert);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!String.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        FORTALEZA.Proxy = myProxy;
                    }
                    // Parsed before the try, so a non-numeric timeout throws out of the method.
                    FORTALEZA.Timeout = Int32.Parse(ConnectionTimeout);
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try
                    {
                        pedidoCabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";

                        string pedido;
                        pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";
                        // The namespaced root is the document that gets signed. There is no Pedido
                        // or InfPedidoCancelamento here, only Prestador and NumeroNfse.
                        pedido += "<CancelarNfseEnvio  xmlns=\"http://www.ginfes.com.br/servico_cancelar_nfse_envio\" xmlns:tipos=\"http://www.ginfes.com.br/tipos\">";
                        pedido += "<Prestador><tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                        // InscricaoMunicipal is optional. Null or empty omits the element, while a
                        // value of blanks still writes it and trims it to nothing: "  " gives an
                        // empty tipos:InscricaoMunicipal element.
                        if (!String.IsNullOrEmpty(IMPrestador))
                        {
                            pedido += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                        }
                        pedido += "</Prestador>";
                        // The number is trimmed twice; the second Trim has no further effect.
                        pedido += "<NumeroNfse>" + numeroNFSe.Trim().Trim() + "</NumeroNfse>";
                        pedido += "</CancelarNfseEnvio>";
                        // A separate variable holds the signing result, so cResultado, still
                        // holding the buscaCertNome result, changes only when signing fails or the
                        // service answers.
                        int cResAssinatura = 0;

                        // Signed with empty element and attribute names; the output goes straight
                        // into msgDados because the root already is the element the service
                        // expects.
                        msgDados = Assinar(pedido, "", "", nomeCertificado, out cResAssinatura, out msgResultado);
                        // On failure the Assinar code is copied into cResultado before returning;
                        // the finally block still runs.
                        if (cResAssinatura != 5300)
                        {
                            cResultado = cResAssinatura;
                            return "";
                        }

                        // Only the signed document is sent; this proxy call has a single string
                        // argument.
                        msgResposta = FORTALEZA.CancelarNfse(msgDados);
                        if (String.IsNullOrEmpty(msgResposta))
                        {
                            msgResposta = "";
                            msgResultado = String.Format(M5018, msgResposta);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException ex)
                    {
                        msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException ex)
                    {
                        msgResultado = String.Format(M5016, ex.Message);
                        cResultado = 5016;
                    }
                    catch (Exception ex)
                    {
                        msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                    }
                    finally
                    {
                        if (!lHomologacao)
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                    // Runs after success or any caught exception; skipped on the signing-failure
                    // return.
                    listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                    dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                    return msgResposta;
                }
                else                // Produção
                {
                    // Production twin of the block above. Only the proxy class differs, so any
                    // change to the request, signing or result handling must be made in both.
                    WSFortalezaProd.ServiceGinfesImplServiceService FORTALEZA = new WSFortalezaProd.ServiceGinfesImplServiceService();
                    FORTALEZA.Url = URL;
                    FORTALEZA.ClientCertificates.Add(cert);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!String.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        FORTALEZA.Proxy = myProxy;
                    }
                    // Same parse-before-try rule as the test-service path.
                    FORTALEZA.Timeout = Int32.Parse(ConnectionTimeout);
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try
                    {
                        pedidoCabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";

                        string pedido;
                        pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";
                        // Root and namespaces identical to the test-service request.
                        pedido += "<CancelarNfseEnvio  xmlns=\"http://www.ginfes.com.br/servico_cancelar_nfse_envio\" xmlns:tipos=\"http://www.ginfes.com.br/tipos\">";
                        pedido += "<Prestador><tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                        // Same optional InscricaoMunicipal rule: null or empty omits the element.
                        if (!String.IsNullOrEmpty(IMPrestador))
                        {
                            pedido += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                        }
                        pedido += "</Prestador>";
                        pedido += "<NumeroNfse>" + numeroNFSe.Trim().Trim() + "</NumeroNfse>";
                        pedido += "</CancelarNfseEnvio>";
                        int cResAssinatura = 0;

                        // Same signing call with empty names and the separate cResAssinatura
                        // variable.
                        msgDados = Assinar(pedido, "", "", nomeCertificado, out cResAssinatura, out msgResultado);
                        if (cResAssinatura != 5300)
                        {
                            cResultado = cResAssinatura;
                            return "";
                        }

                        // Production proxy call with the signed document only.
                        msgResposta = FORTALEZA.CancelarNfse(msgDados);
                        if (String.IsNullOrEmpty(msgResposta))
                        {
                            msgResposta = "";
                            msgResultado = String.Format(M5018, msgResposta);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException ex)
                    {
                        msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException ex)
                    {
                        msgResultado = String.Format(M5016, ex.Message);
                        cResultado = 5016;
                    }
                    catch (Exception ex)
                    {
                        msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                    }
                    finally
                    {
                        if (!lHomologacao)
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                    listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                    dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                    return msgResposta;
                }
            }

            // São José dos Campos (Ginfes simplificado)
            if (TabMunGINFES_SJC.IndexOf(cMunicipio) > 0)
            {
                // Single-argument-per-table branch for TabMunGINFES_SJC, using a proxy whose
                // cancel operation takes a header and a data document.
                WSjoseense.NotaFiscalSoap GINFES_SJC = new WSjoseense.NotaFiscalSoap();
                GINFES_SJC.Url = URL;
                GINFES_SJC.ClientCertificates.Add(cert);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    GINFES_SJC.Proxy = myProxy;
                }
                // Parsed before the try, so a bad timeout throws out of the method.
                GINFES_SJC.Timeout = Int32.Parse(ConnectionTimeout);
                if (!lHomologacao)
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    // Header document given as the first argument of CancelarNfseV3; it is not
                    // signed.
                    pedidoCabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho versao=\"3\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><versaoDados>3</versaoDados></cabecalho>";

                    string pedido;
                    pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    // CancelarNfseEnvio is written directly into the text to be signed here, so no
                    // replacement step follows signing, unlike the branches that start from a bare
                    // Pedido.
                    pedido += "<CancelarNfseEnvio xmlns=\"http:/www.abrasf.org.br/nfse.xsd\">";
                    pedido += "<Pedido>";
                    pedido += "<InfPedidoCancelamento>";
                    pedido += "<IdentificacaoNfse>";
                    pedido += "<Numero>" + numeroNFSe.Trim().Trim() + "</Numero>";
                    pedido += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    // InscricaoMunicipal is optional as in the 2304400 branch: null or empty omits
                    // the element.
                    if (!String.IsNullOrEmpty(IMPrestador))
                    {
                        pedido += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    pedido += "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                    pedido += "</IdentificacaoNfse>";
                    pedido += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    pedido += "</InfPedidoCancelamento></Pedido>";
                    pedido += "</CancelarNfseEnvio>";
                    // Separate result variable as in the 2304400 branch; cResultado is copied only
                    // on failure.
                    int cResAssinatura = 0;

                    // The whole document is signed with empty element and attribute names.
                    msgDados = Assinar(pedido, "", "", nomeCertificado, out cResAssinatura, out msgResultado);
                    if (cResAssinatura != 5300)
                    {
                        cResultado = cResAssinatura;
                        return "";
                    }

                    // Two-argument call: header first, signed data second.
                    msgResposta = GINFES_SJC.CancelarNfseV3(pedidoCabecalho, msgDados);
                    if (String.IsNullOrEmpty(msgResposta))
                    {
                        msgResposta = "";
                        msgResultado = String.Format(M5018, msgResposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException ex)
                {
                    msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = String.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }
                finally
                {
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }
                // Reply fields are extracted from the raw proxy reply.
                listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // GINFES
            if (TabMunGINFES.IndexOf(cMunicipio) > 0)
            {
                // Same request as the 2304400 branch but selected by TabMunGINFES. tipoAmbiente 2
                // picks the WSGinfes class and anything else WSGinfesProd, with the URL from
                // SelURL in both cases.
                if (tipoAmbiente == 2)  // Homologação
                {
                    // Test-service proxy; URL, certificate, proxy and timeout are applied in the
                    // same order as elsewhere.
                    WSGinfes.ServiceGinfesImplService GINFES = new WSGinfes.ServiceGinfesImplService();
                    GINFES.Url = URL;
                    GINFES.ClientCertificates.Add(cert);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!String.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        GINFES.Proxy = myProxy;
                    }
                    GINFES.Timeout = Int32.Parse(ConnectionTimeout);
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try
                    {
                        // Header is assembled but the proxy call below takes only the signed data.
                        pedidoCabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";

                        string pedido;
                        pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";
                        pedido += "<CancelarNfseEnvio  xmlns=\"http://www.ginfes.com.br/servico_cancelar_nfse_envio\" xmlns:tipos=\"http://www.ginfes.com.br/tipos\">";
                        pedido += "<Prestador><tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                        // Null or empty IMPrestador omits InscricaoMunicipal, so only CNPJ and
                        // number identify the note in that case.
                        if (!String.IsNullOrEmpty(IMPrestador))
                        {
                            pedido += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                        }
                        pedido += "</Prestador>";
                        pedido += "<NumeroNfse>" + numeroNFSe.Trim().Trim() + "</NumeroNfse>";
                        pedido += "</CancelarNfseEnvio>";
                        int cResAssinatura = 0;

                        // Whole document signed with empty names; 5300 is the only accepted
                        // result.
                        msgDados = Assinar(pedido, "", "", nomeCertificado, out cResAssinatura, out msgResultado);
                        if (cResAssinatura != 5300)
                        {
                            cResultado = cResAssinatura;
                            return "";
                        }

                        // Single-argument call with the signed document.
                        msgResposta = GINFES.CancelarNfse(msgDados);
                        if (String.IsNullOrEmpty(msgResposta))
                        {
                            msgResposta = "";
                            msgResultado = String.Format(M5018, msgResposta);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException ex)
                    {
                        msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException ex)
                    {
                        msgResultado = String.Format(M5016, ex.Message);
                        cResultado = 5016;
                    }
                    catch (Exception ex)
                    {
                        msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                    }
                    finally
                    {
                        if (!lHomologacao)
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                    // Extraction on the raw reply, which is empty after a caught exception.
                    listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                    dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                    return msgResposta;
                }
                else    // Produção
                {
                    // Production twin; only the proxy class differs from the test path above, so
                    // edits must be made in both.
                    WSGinfesProd.ServiceGinfesImplService GINFES = new WSGinfesProd.ServiceGinfesImplService();
                    GINFES.Url = URL;
                    GINFES.ClientCertificates.Add(cert);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!String.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        GINFES.Proxy = myProxy;
                    }
                    GINFES.Timeout = Int32.Parse(ConnectionTimeout);
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                    try
                    {
                        pedidoCabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://www.ginfes.com.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";

                        string pedido;
                        pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";
                        pedido += "<CancelarNfseEnvio  xmlns=\"http://www.ginfes.com.br/servico_cancelar_nfse_envio\" xmlns:tipos=\"http://www.ginfes.com.br/tipos\">";
                        pedido += "<Prestador><tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                        if (!String.IsNullOrEmpty(IMPrestador))
                        {
                            pedido += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                        }
                        pedido += "</Prestador>";
                        pedido += "<NumeroNfse>" + numeroNFSe.Trim().Trim() + "</NumeroNfse>";
                        pedido += "</CancelarNfseEnvio>";
                        int cResAssinatura = 0;

                        // Same signing step and failure handling as the test path.
                        msgDados = Assinar(pedido, "", "", nomeCertificado, out cResAssinatura, out msgResultado);
                        if (cResAssinatura != 5300)
                        {
                            cResultado = cResAssinatura;
                            return "";
                        }

                        // Production proxy call with the signed document.
                        msgResposta = GINFES.CancelarNfse(msgDados);
                        if (String.IsNullOrEmpty(msgResposta))
                        {
                            msgResposta = "";
                            msgResultado = String.Format(M5018, msgResposta);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                    catch (System.TimeoutException ex)
                    {
                        msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException ex)
                    {
                        msgResultado = String.Format(M5016, ex.Message);
                        cResultado = 5016;
                    }
                    catch (Exception ex)
                    {
                        msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                    }
                    finally
                    {
                        if (!lHomologacao)
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                    listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                    dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                    return msgResposta;
                }
            }

            // Curitiba
            if (cMunicipio == "4106902")
            {
                // Single-municipality branch; its proxy exposes one generic RecepcionarXml entry
                // point instead of a named cancel method.
                WSCuritiba.WSNFSeV1001 curitiba = new WSCuritiba.WSNFSeV1001();
                curitiba.Url = URL;
                curitiba.ClientCertificates.Add(cert);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    curitiba.Proxy = myProxy;
                }
                // Parsed before the try; a bad timeout throws out of the method.
                curitiba.Timeout = Int32.Parse(ConnectionTimeout);
                if (!lHomologacao)
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    string pedido;
                    pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";
                    // Pedido carries a default namespace that the wrapper added after signing
                    // repeats.
                    pedido += "<Pedido xmlns=\"http://isscuritiba.curitiba.pr.gov.br/iss/nfse.xsd\">";
                    // The attribute is lowercase "id", and Assinar receives "id" to match;
                    // attribute names are case-sensitive in XML, so "Id" would not be found.
                    pedido += "<InfPedidoCancelamento id=\"pedidoCancelamento_" + numeroNFSe.Trim() + "\">";
                    pedido += "<IdentificacaoNfse><Numero>" + numeroNFSe.Trim().Trim() + "</Numero>";
                    pedido += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    pedido += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    pedido += "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                    pedido += "</IdentificacaoNfse>";
                    pedido += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    pedido += "</InfPedidoCancelamento></Pedido>";

                    //ASSINANDO O XML
                    string xmlAssinado = Assinar(pedido, "InfPedidoCancelamento", "id", nomeCertificado, out cResultado, out msgResultado);
                    // On a signing failure the return inside the try still runs the finally block.
                    if (cResultado != 5300)
                        return "";
                    else
                        msgDados = xmlAssinado.Replace("<Pedido xmlns=\"http://isscuritiba.curitiba.pr.gov.br/iss/nfse.xsd\">", "<CancelarNfseEnvio xmlns=\"http://isscuritiba.curitiba.pr.gov.br/iss/nfse.xsd\"><Pedido xmlns=\"http://isscuritiba.curitiba.pr.gov.br/iss/nfse.xsd\">").Replace("</Pedido>", "</Pedido></CancelarNfseEnvio>");
                    //ENVIANDO O CONTEÚDO PARA O WEB-SERVICE
                    msgResposta = curitiba.RecepcionarXml("CancelarNfse", msgDados);
                    // RecepcionarXml takes the operation name "CancelarNfse" as its first argument
                    // and the wrapped signed XML as its second; an empty reply becomes 5018.
                    if (String.IsNullOrEmpty(msgResposta))
                    {
                        msgResposta = "";
                        msgResultado = String.Format(M5018, msgResposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException ex)
                {
                    msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = String.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }
                finally
                {
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }
                // Reply fields read from the raw RecepcionarXml result.
                listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // São Paulo
            if (cMunicipio == "3550308")
            {
                // Single-municipality branch whose request carries two signatures: a cancellation
                // signature over a numeric key from assinarSP, and an XML signature over the whole
                // document from Assinar.
                WSPaulista.LoteNFe paulista = new WSPaulista.LoteNFe();
                paulista.Url = URL;
                paulista.ClientCertificates.Add(cert);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    paulista.Proxy = myProxy;
                }
                // Parsed before the try; a non-numeric timeout escapes as an exception.
                paulista.Timeout = Int32.Parse(ConnectionTimeout);
                if (!lHomologacao)
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                // Inside this try long.Parse turns IM and number into integers, which are
                // zero-padded to 8 and 12 digits: IM "123" and number "45" give
                // "00000123000000000045". A non-numeric or empty value throws FormatException,
                // which the generic catch hands to trataConectividade.
                try
                {
                    // Chave da assinatura do cancelamento: Inscrição Municipal com 8 digitos e Num da NFe com 12 digitos
                    string chaveCancelamento = String.Format("{0:00000000}{1:000000000000}", long.Parse(IMPrestador), long.Parse(numeroNFSe));

                    string pedido;
                    pedido = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                    // The root puts its children in a default namespace; Cabecalho and Detalhe
                    // reset it with xmlns="", so their content is in no namespace.
                    pedido += "<PedidoCancelamentoNFe xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.prefeitura.sp.gov.br/nfe\">";
                    // versao.Trim() becomes the Versao attribute text; versao is also parsed to an
                    // integer for the proxy call.
                    pedido += "<Cabecalho Versao=\"" + versao.Trim() + "\"  xmlns=\"\">";
                    pedido += "<CPFCNPJRemetente><CNPJ>" + CNPJPrestador.Trim() + "</CNPJ></CPFCNPJRemetente>";
                    pedido += "<transacao>true</transacao>";
                    pedido += "</Cabecalho>";
                    pedido += "<Detalhe xmlns=\"\">";
                    pedido += "<ChaveNFe>";
                    // IM and number are written trimmed but unpadded here, while the signed key
                    // above uses the padded forms.
                    pedido += "<InscricaoPrestador>" + IMPrestador.Trim() + "</InscricaoPrestador>";
                    pedido += "<NumeroNFe>" + numeroNFSe.Trim() + "</NumeroNFe>";
                    pedido += "</ChaveNFe>";
                    // assinarSP receives the 20-character key and the certificate name; its return
                    // value is concatenated as element text without escaping.
                    pedido += "<AssinaturaCancelamento>" + assinarSP(chaveCancelamento, nomeCertificado) + "</AssinaturaCancelamento>";
                    pedido += "</Detalhe>";
                    pedido += "</PedidoCancelamentoNFe>";

                    //ASSINANDO O XML
                    string xmlAssinado = Assinar(pedido, "", "", nomeCertificado, out cResultado, out msgResultado);
                    // The whole document is signed with empty names and sent as is, with no
                    // wrapper.
                    if (cResultado != 5300)
                        return "";
                    else
                        msgDados = xmlAssinado;
                    //ENVIANDO O CONTEÚDO PARA O WEB-SERVICE
                    msgResposta = paulista.CancelamentoNFe(Int32.Parse(versao), msgDados);
                    // CancelamentoNFe receives versao parsed to int inside the try, so a
                    // non-numeric versao reaches the generic catch. An empty reply is 5018.
                    if (String.IsNullOrEmpty(msgResposta))
                    {
                        msgResposta = "";
                        msgResultado = String.Format(M5018, msgResposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException ex)
                {
                    msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = String.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }
                finally
                {
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }
                // Reply fields read from the raw proxy reply.
                listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // Blumenau
            if (cMunicipio == "4202404")
            {
                // Same request structure and two-signature scheme as the 3550308 branch, with a
                // different root namespace and proxy class.
                WSBlu.LoteNFe wsBlumenau = new WSBlu.LoteNFe();
                wsBlumenau.Url = URL;
                wsBlumenau.ClientCertificates.Add(cert);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    wsBlumenau.Proxy = myProxy;
                }
                wsBlumenau.Timeout = Int32.Parse(ConnectionTimeout);
                if (!lHomologacao)
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                // The key in this try is built exactly as in the 3550308 branch, with the same
                // FormatException path for non-numeric IM or number.
                try
                {
                    // Chave da assinatura do cancelamento: Inscrição Municipal com 8 digitos e Num da NFe com 12 digitos
                    string chaveCancelamento = String.Format("{0:00000000}{1:000000000000}", long.Parse(IMPrestador), long.Parse(numeroNFSe));

                    string pedido;
                    pedido = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                    // The root's default namespace differs from the 3550308 branch; Cabecalho and
                    // Detalhe again reset to no namespace.
                    pedido += "<PedidoCancelamentoNFe xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://nfse.blumenau.sc.gov.br\">";
                    pedido += "<Cabecalho Versao=\"" + versao.Trim() + "\"  xmlns=\"\">";
                    pedido += "<CPFCNPJRemetente><CNPJ>" + CNPJPrestador.Trim() + "</CNPJ></CPFCNPJRemetente>";
                    pedido += "<transacao>true</transacao>";
                    pedido += "</Cabecalho>";
                    pedido += "<Detalhe xmlns=\"\">";
                    pedido += "<ChaveNFe>";
                    pedido += "<InscricaoPrestador>" + IMPrestador.Trim() + "</InscricaoPrestador>";
                    pedido += "<NumeroNFe>" + numeroNFSe.Trim() + "</NumeroNFe>";
                    pedido += "</ChaveNFe>";
                    // assinarSP output is embedded unescaped, as in the 3550308 branch.
                    pedido += "<AssinaturaCancelamento>" + assinarSP(chaveCancelamento, nomeCertificado) + "</AssinaturaCancelamento>";
                    pedido += "</Detalhe>";
                    pedido += "</PedidoCancelamentoNFe>";

                    //ASSINANDO O XML
                    string xmlAssinado = Assinar(pedido, "", "", nomeCertificado, out cResultado, out msgResultado);
                    // Whole-document signature with empty names; a failure returns after the
                    // finally block.
                    if (cResultado != 5300)
                        return "";
                    else
                        msgDados = xmlAssinado;
                    //ENVIANDO O CONTEÚDO PARA O WEB-SERVICE
                    msgResposta = wsBlumenau.CancelamentoNFe(Int32.Parse(versao), msgDados);
                    // The versao integer and signed document go to CancelamentoNFe; empty reply
                    // maps to 5018.
                    if (String.IsNullOrEmpty(msgResposta))
                    {
                        msgResposta = "";
                        msgResultado = String.Format(M5018, msgResposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException ex)
                {
                    msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = String.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }
                finally
                {
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }
                // Extraction on the raw reply.
                listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // Recife / PE
            if (cMunicipio == "2611606")
            {
                // Single-municipality branch using the Pedido-then-wrap pattern with the
                // ABRASF-style namespace seen in the 3304557 branch.
                WSRecife.Nfse_v01 RECIFE = new WSRecife.Nfse_v01();
                RECIFE.Url = URL;
                RECIFE.ClientCertificates.Add(cert);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    RECIFE.Proxy = myProxy;
                }
                // Parsed before the try; a non-numeric value throws out of the method.
                RECIFE.Timeout = Int32.Parse(ConnectionTimeout);
                if (!lHomologacao)
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    string pedido;
                    pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";
                    pedido += "<Pedido xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                    // The Id is "Cancelamento_" plus the number: "45" gives "Cancelamento_45".
                    pedido += "<InfPedidoCancelamento Id=\"Cancelamento_" + numeroNFSe.Trim() + "\">";
                    pedido += "<IdentificacaoNfse><Numero>" + numeroNFSe.Trim().Trim() + "</Numero>";
                    pedido += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    pedido += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    pedido += "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                    pedido += "</IdentificacaoNfse>";
                    pedido += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    pedido += "</InfPedidoCancelamento></Pedido>";

                    //ASSINANDO O XML
                    string xmlAssinado = Assinar(pedido, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    // On failure the finally block runs, and the reply fields stay empty.
                    if (cResultado != 5300)
                        return "";
                    else
                        msgDados = xmlAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">", "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\"><Pedido xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">").Replace("</Pedido>", "</Pedido></CancelarNfseEnvio>");
                    // Sends the wrapped signed document; the wrapper was inserted by replacing the
                    // exact namespaced Pedido start tag.
                    msgResposta = RECIFE.CancelarNfse(msgDados);
                    if (String.IsNullOrEmpty(msgResposta))
                    {
                        msgResposta = "";
                        msgResultado = String.Format(M5018, msgResposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException ex)
                {
                    msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = String.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }
                finally
                {
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }
                // Extraction on the raw reply.
                listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // Tiplan / Novo Padrão ABRASF
            if (TabMunTiplan.IndexOf(cMunicipio) > 0)
            {
                // Same request, Id scheme and wrapping as the 2611606 branch, selected by
                // TabMunTiplan with the WSTiplan class.
                WSTiplan.Nfse TIPLAN = new WSTiplan.Nfse();
                TIPLAN.Url = URL;
                TIPLAN.ClientCertificates.Add(cert);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    TIPLAN.Proxy = myProxy;
                }
                TIPLAN.Timeout = Int32.Parse(ConnectionTimeout);
                if (!lHomologacao)
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    string pedido;
                    pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";
                    pedido += "<Pedido xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                    // "Cancelamento_" plus the number, as in the 2611606 branch.
                    pedido += "<InfPedidoCancelamento Id=\"Cancelamento_" + numeroNFSe.Trim() + "\">";
                    pedido += "<IdentificacaoNfse><Numero>" + numeroNFSe.Trim().Trim() + "</Numero>";
                    pedido += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    pedido += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    pedido += "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                    pedido += "</IdentificacaoNfse>";
                    pedido += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    pedido += "</InfPedidoCancelamento></Pedido>";

                    //ASSINANDO O XML
                    string xmlAssinado = Assinar(pedido, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    // 5300 is the only accepted signing result.
                    if (cResultado != 5300)
                        return "";
                    else
                        msgDados = xmlAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">", "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\"><Pedido xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">").Replace("</Pedido>", "</Pedido></CancelarNfseEnvio>");
                    // Single-argument call with the wrapped signed document.
                    msgResposta = TIPLAN.CancelarNfse(msgDados);
                    if (String.IsNullOrEmpty(msgResposta))
                    {
                        msgResposta = "";
                        msgResultado = String.Format(M5018, msgResposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException ex)
                {
                    msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = String.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }
                finally
                {
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }
                // Extraction on the raw reply.
                listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // WebISS
            if (TabMunWebISS.IndexOf(cMunicipio) > 0)
            {
                // TabMunWebISS is a different table from TabMunISSWeb checked first; this branch
                // uses the certificate and signs, while that one sends login credentials.
                WSWebISS.NfseServices WEBISS = new WSWebISS.NfseServices();
                WEBISS.Url = URL;
                WEBISS.ClientCertificates.Add(cert);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    WEBISS.Proxy = myProxy;
                }
                WEBISS.Timeout = Int32.Parse(ConnectionTimeout);
                if (!lHomologacao)
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    // The header's default namespace is the same as the request root's, without an
                    // ".xsd" suffix.
                    pedidoCabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse\" versao=\"1.00\"><versaoDados>1.00</versaoDados></cabecalho>";
                    string pedido;
                    pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";
                    pedido += "<Pedido xmlns=\"http://www.abrasf.org.br/nfse\">";
                    // Id "Cancelamento_" plus the number, as in the 2611606 branch.
                    pedido += "<InfPedidoCancelamento Id=\"Cancelamento_" + numeroNFSe.Trim() + "\">";
                    pedido += "<IdentificacaoNfse><Numero>" + numeroNFSe.Trim() + "</Numero>";
                    pedido += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    pedido += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    pedido += "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                    pedido += "</IdentificacaoNfse>";
                    pedido += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    pedido += "</InfPedidoCancelamento></Pedido>";

                    //ASSINANDO O XML
                    string xmlAssinado = Assinar(pedido, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    // The replacement must match the exact start tag with this namespace;
                    // otherwise msgDados would remain the unwrapped Pedido.
                    if (cResultado != 5300)
                        return "";
                    else
                        msgDados = xmlAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse\">", "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse\"><Pedido xmlns=\"http://www.abrasf.org.br/nfse\">").Replace("</Pedido>", "</Pedido></CancelarNfseEnvio>");
                    // Two-argument call: header first, wrapped signed document second.
                    msgResposta = WEBISS.CancelarNfse(pedidoCabecalho, msgDados);
                    if (String.IsNullOrEmpty(msgResposta))
                    {
                        msgResposta = "";
                        msgResultado = String.Format(M5018, msgResposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException ex)
                {
                    msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = String.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }
                finally
                {
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }
                // Extraction on the raw reply.
                listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // DSF
            if (cMunicipio == "1501402")
            {
                // Runs only for 1501402; TabMunDFS below covers the rest of this request format
                // with another proxy class.
                SIAT.LoteRpsService DSF = new SIAT.LoteRpsService();
                DSF.Url = URL;
                DSF.ClientCertificates.Add(cert);
                // code holds the CodCidade value written into the request header.
                string code;
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    DSF.Proxy = myProxy;
                }
                // Parsed before the try; a bad timeout throws out of the method.
                DSF.Timeout = Int32.Parse(ConnectionTimeout);
                if (!lHomologacao)
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                // CodCidade is chosen from the municipality code; any code not listed in the chain
                // gets 9999.
                code = "";
                if (cMunicipio == "1501402") code = "427";
                else if (cMunicipio == "2211001") code = "1219";
                else if (cMunicipio == "3509502") code = "6291";
                else if (cMunicipio == "5002704") code = "9051";
                else if (cMunicipio == "3170206") code = "5403";
                else if (cMunicipio == "3303500") code = "5869";
                else if (cMunicipio == "2111300") code = "921";
                else if (cMunicipio == "3552205") code = "7145";
                else code = "9999";
                // Set after the code mapping; the order has no effect on the request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    // The declaration names ISO-8859-1, but msgDados stays a .NET string handed to
                    // DSF.cancelar.
                    msgDados = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\" ?>";	//iso8859-1
                    msgDados += "<ns1:ReqCancelamentoNFSe  xmlns:ns1=\"http://localhost:8080/WsNFe2/lote\" xmlns:tipos=\"http://localhost:8080/WsNFe2/tp\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://localhost:8080/WsNFe2/lote http://localhost:8080/WsNFe2/xsd/ReqCancelamentoNFSe.xsd\">";
                    msgDados += "<Cabecalho>";
                    // The mapped value, not cMunicipio, is what the service receives as the city.
                    msgDados += "<CodCidade>" + code + "</CodCidade>";
                    msgDados += "<CPFCNPJRemetente>" + CNPJPrestador.Trim() + "</CPFCNPJRemetente>";
                    msgDados += "<transacao>true</transacao>";
                    msgDados += "<Versao>" + versao.Trim() + "</Versao>";
                    msgDados += "</Cabecalho>";
                    // The Lote Id is the same literal for every request; Assinar is told to sign
                    // the element Lote through this Id attribute.
                    msgDados += "<Lote Id=\"lote_ABCDZ\">";
                    // The Nota Id is "nota_" plus the number: "45" gives "nota_45".
                    msgDados += "<Nota Id=\"nota_" + numeroNFSe.Trim() + "\">";
                    msgDados += "<InscricaoMunicipalPrestador>" + IMPrestador.Trim() + "</InscricaoMunicipalPrestador>";
                    msgDados += "<NumeroNota>" + numeroNFSe.Trim() + "</NumeroNota>";
                    // codigoCancelamento goes into CodigoVerificacao in this format.
                    msgDados += "<CodigoVerificacao>" + codigoCancelamento.Trim() + "</CodigoVerificacao>";
                    // motivoCancelamento is concatenated unescaped and trimmed without a null
                    // check, so it must be non-null text that is valid inside an XML element. A
                    // null throws inside the try and is reported through trataConectividade.
                    msgDados += "<MotivoCancelamento>" + motivoCancelamento.Trim() + "</MotivoCancelamento>";
                    msgDados += "</Nota>";
                    msgDados += "</Lote>";
                    msgDados += "</ns1:ReqCancelamentoNFSe>";

                    // Assinar's return value replaces msgDados before the result is checked, so
                    // the caller sees that value even when signing fails.
                    msgDados = Assinar(msgDados, "Lote", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300)
                        return "";
                    // The proxy's cancelar operation takes the signed document as its only
                    // argument.
                    msgResposta = DSF.cancelar(msgDados);
                    if (String.IsNullOrEmpty(msgResposta))
                    {
                        msgResposta = "";
                        msgResultado = String.Format(M5018, msgResposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException ex)
                {
                    msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = String.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }
                finally
                {
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }
                // This format reads messages with pegaListaMensagemRetorno2 instead of
                // pegaListaMensagemRetorno; the date uses the same helper as the other branches.
                listaMensagemRetorno = pegaListaMensagemRetorno2(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // DSF-DUO
            if (TabMunDFS.IndexOf(cMunicipio) > 0)
            {
                // Same request as the 1501402 branch, selected by TabMunDFS and sent through the
                // WSDSF proxy class.
                WSDSF.LoteRpsService DSF = new WSDSF.LoteRpsService();
                DSF.Url = URL;
                DSF.ClientCertificates.Add(cert);
                string code;
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    DSF.Proxy = myProxy;
                }
                // Parsed before the try; a non-numeric timeout escapes as an exception.
                DSF.Timeout = Int32.Parse(ConnectionTimeout);
                if (!lHomologacao)
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                code = "";
                // Maps municipality codes to CodCidade; for example 3509502 gives 6291, and any
                // unlisted code gives 9999.
                if (cMunicipio == "1501402") code = "427";
                else if (cMunicipio == "2211001") code = "1219";
                else if (cMunicipio == "3509502") code = "6291";
                else if (cMunicipio == "5002704") code = "9051";
                else if (cMunicipio == "3170206") code = "5403";
                else if (cMunicipio == "3303500") code = "5869";
                else if (cMunicipio == "2111300") code = "921";
                else if (cMunicipio == "3552205") code = "7145";
                else code = "9999";
                // Everything from building the XML to the proxy call is inside this try, so a null
                // reason or other input raises a caught exception instead of escaping.
                try
                {
                    msgDados = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\" ?>";	//iso8859-1
                    msgDados += "<ns1:ReqCancelamentoNFSe  xmlns:ns1=\"http://localhost:8080/WsNFe2/lote\" xmlns:tipos=\"http://localhost:8080/WsNFe2/tp\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://localhost:8080/WsNFe2/lote http://localhost:8080/WsNFe2/xsd/ReqCancelamentoNFSe.xsd\">";
                    msgDados += "<Cabecalho>";
                    msgDados += "<CodCidade>" + code + "</CodCidade>";
                    msgDados += "<CPFCNPJRemetente>" + CNPJPrestador.Trim() + "</CPFCNPJRemetente>";
                    msgDados += "<transacao>true</transacao>";
                    msgDados += "<Versao>" + versao.Trim() + "</Versao>";
                    msgDados += "</Cabecalho>";
                    msgDados += "<Lote Id=\"lote_ABCDZ\">";
                    msgDados += "<Nota Id=\"nota_" + numeroNFSe.Trim() + "\">";
                    msgDados += "<InscricaoMunicipalPrestador>" + IMPrestador.Trim() + "</InscricaoMunicipalPrestador>";
                    msgDados += "<NumeroNota>" + numeroNFSe.Trim() + "</NumeroNota>";
                    msgDados += "<CodigoVerificacao>" + codigoCancelamento.Trim() + "</CodigoVerificacao>";
                    msgDados += "<MotivoCancelamento>" + motivoCancelamento.Trim() + "</MotivoCancelamento>";
                    msgDados += "</Nota>";
                    msgDados += "</Lote>";
                    msgDados += "</ns1:ReqCancelamentoNFSe>";
                    // As in the 1501402 branch, msgDados is overwritten by Assinar's return before
                    // the 5300 check.
                    msgDados = Assinar(msgDados, "Lote", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300)
                        return "";
                    // Single-argument cancelar call with the signed document.
                    msgResposta = DSF.cancelar(msgDados);
                    if (String.IsNullOrEmpty(msgResposta))
                    {
                        msgResposta = "";
                        msgResultado = String.Format(M5018, msgResposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException ex)
                {
                    msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = String.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }
                finally
                {
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }
                // Messages are read with pegaListaMensagemRetorno2, as in the 1501402 branch.
                listaMensagemRetorno = pegaListaMensagemRetorno2(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // DSFTeresina
            if (TabMunDSF.IndexOf(cMunicipio) > 0)
            {
                // Selected by TabMunDSF, a different table from TabMunDFS above. No proxy class is
                // used and no certificate is handed to the sender; the document is signed, then
                // posted by chamaWSHTTP.
                string code;
                // Only 5003207 has its own CodCidade here; every other code in the table sends
                // 9999.
                if (cMunicipio == "5003207") code = "9063";
                else code = "9999";
                // Same request document as the two preceding branches, built outside any try, so a
                // null field throws out of the method.
                msgDados = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\" ?>";	//iso8859-1
                msgDados += "<ns1:ReqCancelamentoNFSe  xmlns:ns1=\"http://localhost:8080/WsNFe2/lote\" xmlns:tipos=\"http://localhost:8080/WsNFe2/tp\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://localhost:8080/WsNFe2/lote http://localhost:8080/WsNFe2/xsd/ReqCancelamentoNFSe.xsd\">";
                msgDados += "<Cabecalho>";
                msgDados += "<CodCidade>" + code + "</CodCidade>";
                msgDados += "<CPFCNPJRemetente>" + CNPJPrestador.Trim() + "</CPFCNPJRemetente>";
                msgDados += "<transacao>true</transacao>";
                msgDados += "<Versao>" + versao.Trim() + "</Versao>";
                msgDados += "</Cabecalho>";
                msgDados += "<Lote Id=\"lote_ABCDZ\">";
                msgDados += "<Nota Id=\"nota_" + numeroNFSe.Trim() + "\">";
                msgDados += "<InscricaoMunicipalPrestador>" + IMPrestador.Trim() + "</InscricaoMunicipalPrestador>";
                msgDados += "<NumeroNota>" + numeroNFSe.Trim() + "</NumeroNota>";
                msgDados += "<CodigoVerificacao>" + codigoCancelamento.Trim() + "</CodigoVerificacao>";
                msgDados += "<MotivoCancelamento>" + motivoCancelamento.Trim() + "</MotivoCancelamento>";
                msgDados += "</Nota>";
                msgDados += "</Lote>";
                msgDados += "</ns1:ReqCancelamentoNFSe>";
                // Signing runs outside a try; a failure returns with Assinar's code after msgDados
                // has already been replaced by Assinar's return value.
                msgDados = Assinar(msgDados, "Lote", "Id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                    return "";
                // The envelope is RPC-encoded: the signed XML travels as escaped text inside
                // mensagemXml, typed as xsd:string.
                string parametros = "";

                parametros += "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Header/><soapenv:Body>";
                parametros += "<def:cancelar xsi:type=\"def:cancelar\" xmlns:def=\"http://DefaultNamespace\"><mensagemXml xsi:type=\"xsd:string\">";
                // trataEscape prepares the signed document for use as element text inside
                // mensagemXml.
                parametros += trataEscape(msgDados);
                parametros += "</mensagemXml></def:cancelar>";
                parametros += "</soapenv:Body></soapenv:Envelope>";
                // The SOAPAction is an empty string, without quotes.
                string soapAction = "";
                try
                {
                    // chamaWSHTTP sets cResultado and msgResultado; an exception thrown out of it
                    // is reported as 5020 instead.
                    msgResposta = chamaWSHTTP(ConnectionTimeout, parametros, URL, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    msgResultado = String.Format(M5020, ex.Message);
                    cResultado = 5020;
                }
                // extraiRespostaTXT takes the text of cancelarReturn from the reply; it runs even
                // after a failure, on whatever msgResposta holds.
                msgResposta = extraiRespostaTXT(msgResposta, "cancelarReturn");
                // Messages read with pegaListaMensagemRetorno2, as in the other branches with this
                // request format.
                listaMensagemRetorno = pegaListaMensagemRetorno2(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // Abaco
            if (TabMunAbaco.IndexOf(cMunicipio) > 0)
            {
                // Proxy class whose Execute operation takes a header and a data document.
                WSAbacoCancelarNfse.CancelarNfse ABACO = new WSAbacoCancelarNfse.CancelarNfse();
                ABACO.Url = URL;
                ABACO.ClientCertificates.Add(cert);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ABACO.Proxy = myProxy;
                }
                // Parsed before the try; a non-numeric timeout throws out of the method.
                ABACO.Timeout = Int32.Parse(ConnectionTimeout);
                // Sets Expect100Continue false for the whole process, so the body is posted
                // without waiting for a 100-continue answer; the setting remains for later
                // requests.
                System.Net.ServicePointManager.Expect100Continue = false;
                if (!lHomologacao)
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    // Header carrying a versao attribute and a versaoDados element; passed as the
                    // first argument of Execute and not signed.
                    pedidoCabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                                      "<cabecalho xmlns=\"http://www.e-nfs.com.br\" versao=\"201001\">" +
                                      "<versaoDados>V2010</versaoDados>" +
                                      "</cabecalho>";

                    string pedido;
                    pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    // CancelarNfseEnvio and Pedido are written directly, both with the same
                    // default namespace, so the text handed to Assinar already has its final
                    // shape.
                    pedido += "<CancelarNfseEnvio xmlns=\"http://www.e-nfs.com.br\"><Pedido xmlns=\"http://www.e-nfs.com.br\">";
                    // The Id uses lowercase "id" and the concatenated scheme, but Assinar is
                    // called with empty element and attribute names.
                    pedido += "<InfPedidoCancelamento id=\"pedidoCancelamento_" + CNPJPrestador.Trim() + IMPrestador.Trim() + numeroNFSe.Trim() + "\">";
                    pedido += "<IdentificacaoNfse><Numero>" + numeroNFSe.Trim().Trim() + "</Numero>";
                    pedido += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    pedido += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    pedido += "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                    pedido += "</IdentificacaoNfse><CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    pedido += "</InfPedidoCancelamento></Pedido></CancelarNfseEnvio>";

                    string xmlAssinado = Assinar(pedido, "", "", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300)
                        return "";
                    else
                        msgDados = xmlAssinado;

                    // Execute takes the header first and the signed document second; an empty
                    // reply becomes 5018.
                    msgResposta = ABACO.Execute(pedidoCabecalho, msgDados);
                    if (String.IsNullOrEmpty(msgResposta))
                    {
                        msgResposta = "";
                        msgResultado = String.Format(M5018, msgResposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException ex)
                {
                    msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = String.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }
                finally
                {
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }
                // Extraction on the raw Execute reply.
                listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // Betha
            if (TabMunBetha.IndexOf(cMunicipio) > 0)
            {
                // No proxy class here: the branch builds the SOAP envelope by hand and posts it
                // through HttpWebRequest, with a SOAPAction of two empty quotes.
                string soapAction = "\"\"";
                string pedido;
                pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                // Pedido has no namespace. The namespaced wrapper added after signing uses the e
                // prefix, so Pedido and its children stay in no namespace.
                pedido += "<Pedido>";
                // Concatenated Id, signed below through the "Id" attribute of
                // InfPedidoCancelamento.
                pedido += "<InfPedidoCancelamento Id=\"pedidoCancelamento_" + CNPJPrestador.Trim() + IMPrestador.Trim() + numeroNFSe.Trim() + "\">";
                pedido += "<IdentificacaoNfse><Numero>" + numeroNFSe.Trim().Trim() + "</Numero>";
                pedido += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                pedido += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                pedido += "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                pedido += "</IdentificacaoNfse><CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                pedido += "</InfPedidoCancelamento></Pedido>";

                // Signing runs outside any try; a failure returns directly with Assinar's code.
                string xmlAssinado = Assinar(pedido, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                    return "";
                else
                    msgDados = xmlAssinado.Replace("<Pedido>", "<e:CancelarNfseEnvio xmlns:e=\"http://www.betha.com.br/e-nota-contribuinte-ws\"><Pedido>").Replace("</Pedido>", "</Pedido></e:CancelarNfseEnvio>");
                // eliminaDecXML output goes straight into the Body, and the envelope also declares
                // the xd prefix.
                pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\"><soapenv:Header/><soapenv:Body>" + eliminaDecXML(msgDados) + "</soapenv:Body></soapenv:Envelope>";
                // The caller receives the whole envelope through msgDados.
                msgDados = pedido;
                // This outer try catches failures before the inner try, such as a malformed
                // envelope in LoadXml, WebRequest.Create, or Int32.Parse on the timeout, and maps
                // them to 5020. It also catches anything thrown by the extraction helpers at its
                // end.
                try
                {
                    XmlDocument requestDocument = new XmlDocument();
                    // Parsing rejects a malformed envelope before any connection is opened. What
                    // is sent is requestDocument.OuterXml, the envelope re-serialized by
                    // XmlDocument, not the pedido string itself.
                    requestDocument.LoadXml(pedido);
                    HttpWebRequest requestObject = (HttpWebRequest)WebRequest.Create(URL);
                    // The header value is the literal two quotes from soapAction.
                    requestObject.Headers.Add("SOAPAction", soapAction);
                    // Content type declares UTF-8, matching the encoding used for the body bytes.
                    requestObject.ContentType = "text/xml;charset=\"utf-8\"";
                    requestObject.Accept = "text/xml";
                    requestObject.Method = "POST";
                    // The client certificate is attached to this single request instead of to a
                    // proxy object.
                    requestObject.ClientCertificates.Add(cert);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!String.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        requestObject.Proxy = myProxy;
                    }
                    // Here the parse is inside the outer try, so a non-numeric timeout becomes
                    // 5020 instead of escaping.
                    requestObject.Timeout = Int32.Parse(ConnectionTimeout);
                    // Process-wide setting, left false for later requests.
                    ServicePointManager.Expect100Continue = false;
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    // The inner try covers sending and reading; its catches map timeouts to 5015,
                    // cryptographic errors to 5016, and everything else through
                    // trataConectividade.
                    try
                    {
                        // Envia a solicitação
                        byte[] content = System.Text.Encoding.UTF8.GetBytes(requestDocument.OuterXml);
                        // ContentLength is the UTF-8 byte count, not the character count: "ç" is
                        // one character but two bytes.
                        requestObject.ContentLength = content.Length;
                        // The body is written and its stream closed before GetResponse is called.
                        Stream requestStream = requestObject.GetRequestStream();
                        requestStream.Write(content, 0, content.Length);
                        requestStream.Close();

                        //LE A SOLUCAO
                        HttpWebResponse httpResponse = null;
                        Stream responseStream = null;
                        XmlDocument responseDocument = new XmlDocument();
                        // Fallback reply used when no HTTP response object exists; it is
                        // well-formed XML, so the later LoadXml still succeeds.
                        string respRetorno = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";
                        try
                        {
                            // GetResponse throws WebException for HTTP error statuses such as a
                            // 500 SOAP fault. The catch keeps wex.Response so that error body is
                            // still read; with no response at all, wex.Response is null and the
                            // fallback text remains.
                            httpResponse = (HttpWebResponse)requestObject.GetResponse();
                        }
                        catch (WebException wex)
                        {
                            httpResponse = (HttpWebResponse)wex.Response;
                        }
                        if (httpResponse != null)
                        {
                            // Pega o envelope retornado 
                            responseStream = httpResponse.GetResponseStream();
                            // limite counts the bytes copied and doubles as the length passed to
                            // the decoder.
                            int limite = 0;
                            byte[] resposta = null;
                            ArrayList byteStream = new ArrayList();
                            int byteDados = responseStream.ReadByte();
                            // Bytes are read one at a time up to 1,024,000. The cap is tested
                            // before each add, so a reply of exactly 1,024,000 bytes also ends
                            // with limite at the cap.
                            while (byteDados != -1 && limite < 1024000)		//TAMANHO MAXIMO DE 1 MB
                            {
                                byteStream.Add((byte)byteDados);
                                limite++;
                                byteDados = responseStream.ReadByte();
                            }
                            responseStream.Close();
                            resposta = (byte[])byteStream.ToArray(typeof(byte));
                            // At the cap the reply is discarded and replaced by a fixed message,
                            // so anything of 1,024,000 bytes or more counts as too large.
                            if (limite >= 1024000)
                            {
                                responseDocument.LoadXml("<mensagemDLL>retorno maior que 1MB</mensagemDLL>");
                            }
                            else
                            {
                                // The bytes are decoded as UTF-8 and parsed. A body that is not
                                // XML throws here, the exception reaches the generic catch of the
                                // inner try, and msgResposta stays empty.
                                responseDocument.LoadXml(System.Text.Encoding.UTF8.GetString(resposta, 0, limite));
                            }
                            // respRetorno becomes the re-serialized form of the parsed reply,
                            // envelope included.
                            respRetorno = responseDocument.OuterXml;
                        }
                        XmlDocument retornoDocument = new XmlDocument();
                        try
                        {
                            // IDENTIFICA SE O RETORNO CONTEM A SOLUCAO
                            retornoDocument.LoadXml(respRetorno);
                            // The reply is accepted only if it has an element with exactly this
                            // tag name at any depth. The first match is returned with a new XML
                            // declaration in front of it.
                            if (retornoDocument.GetElementsByTagName("CancelarNfseReposta").Count > 0)
                            {
                                XmlNodeList resultados = retornoDocument.GetElementsByTagName("CancelarNfseReposta");
                                msgResposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + resultados[0].OuterXml;
                                msgResultado = String.Format(M5000);
                                cResultado = 5000;
                            }
                            else
                            {
                                // Without that element the whole reply, possibly the fallback
                                // message, is returned under 5018, and the same text is formatted
                                // into msgResultado.
                                msgResposta = respRetorno;
                                msgResultado = String.Format(M5018, msgResposta);
                                cResultado = 5018;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A reply that cannot be parsed is returned raw under 5017.
                            msgResposta = respRetorno;
                            msgResultado = String.Format(M5017, ex.Message);
                            cResultado = 5017;
                        }
                    }
                    catch (System.TimeoutException ex)
                    {
                        msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException ex)
                    {
                        msgResultado = String.Format(M5016, ex.Message);
                        cResultado = 5016;
                    }
                    catch (Exception ex)
                    {
                        msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                    }
                    finally
                    {
                        if (!lHomologacao)
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                    // The helpers run inside the outer try, so an exception from them is reported
                    // as 5020.
                    listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                    dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                }
                catch (Exception ex)
                {
                    msgResultado = String.Format(M5020, ex.Message);
                    cResultado = 5020;
                }
                // Returns whatever the inner logic left in msgResposta, which is empty after
                // network errors.
                return msgResposta;
            }

            // ISSIntel
            if (TabMunISSIntel.IndexOf(cMunicipio) > 0)
            {
                // Hand-built HTTP branch like TabMunBetha, but the wrapped document sits inside a
                // urn:CancelarNfse operation element.
                string pedido;
                pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                pedido += "<Pedido>";
                // The Id is "P" followed by CNPJ, IM and number without separators.
                pedido += "<InfPedidoCancelamento Id=\"P" + CNPJPrestador.Trim() + IMPrestador.Trim() + numeroNFSe.Trim() + "\">";
                pedido += "<IdentificacaoNfse><Numero>" + numeroNFSe.Trim().Trim() + "</Numero>";
                pedido += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                pedido += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                pedido += "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                pedido += "</IdentificacaoNfse><CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                pedido += "</InfPedidoCancelamento></Pedido>";

                int cResAssinatura;
                // The result goes into cResAssinatura, and cResultado is overwritten only on
                // failure.
                string xmlAssinado = Assinar(pedido, "InfPedidoCancelamento", "Id", nomeCertificado, out cResAssinatura, out msgResultado);
                if (cResAssinatura != 5300)
                {
                    cResultado = cResAssinatura;
                    return "";
                }
                else
                    msgDados = xmlAssinado.Replace("<Pedido>", "<CancelarNfseEnvio><Pedido>").Replace("</Pedido>", "</Pedido></CancelarNfseEnvio>");
                // The signed, wrapped document goes into the operation element after
                // eliminaDecXML.
                pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:urn=\"urn:seriorsIssIntel\"><soapenv:Header/><soapenv:Body><urn:CancelarNfse>" + eliminaDecXML(msgDados) + "</urn:CancelarNfse></soapenv:Body></soapenv:Envelope>";
                msgDados = pedido;

                // The URL from SelURL serves both as the request address and as the base of the
                // SOAPAction header.
                string soapAction = URL;
                // Example: URL X gives the header value "X/CancelarNfse" enclosed in double
                // quotes; X is trimmed here but not where the request is created.
                string SOAPAction = "\"" + soapAction.Trim() + "/CancelarNfse\"";
                try
                {
                    XmlDocument requestDocument = new XmlDocument();
                    requestDocument.LoadXml(pedido);
                    // The request is created from the untrimmed URL.
                    HttpWebRequest requestObject = (HttpWebRequest)WebRequest.Create(soapAction);
                    requestObject.Headers.Add("SOAPAction", SOAPAction);
                    requestObject.ContentType = "text/xml;charset=\"utf-8\"";
                    requestObject.Accept = "text/xml";
                    requestObject.Method = "POST";
                    requestObject.ClientCertificates.Add(cert);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!String.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        requestObject.Proxy = myProxy;
                    }
                    // Parsed inside the outer try, so a bad timeout becomes 5020.
                    requestObject.Timeout = Int32.Parse(ConnectionTimeout);
                    ServicePointManager.Expect100Continue = false;
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    try
                    {
                        // Envia a solicitação
                        byte[] content = System.Text.Encoding.UTF8.GetBytes(requestDocument.OuterXml);
                        requestObject.ContentLength = content.Length;
                        Stream requestStream = requestObject.GetRequestStream();
                        requestStream.Write(content, 0, content.Length);
                        requestStream.Close();

                        //LE A SOLUCAO
                        HttpWebResponse httpResponse = null;
                        Stream responseStream = null;
                        XmlDocument responseDocument = new XmlDocument();
                        // Fallback text kept when no HTTP response is available.
                        string respRetorno = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";
                        try
                        {
                            httpResponse = (HttpWebResponse)requestObject.GetResponse();
                        }
                        catch (WebException wex)
                        {
                            // HTTP error statuses still yield a readable body through
                            // wex.Response.
                            httpResponse = (HttpWebResponse)wex.Response;
                        }
                        if (httpResponse != null)
                        {
                            // Pega o envelope retornado 
                            responseStream = httpResponse.GetResponseStream();
                            int limite = 0;
                            byte[] resposta = null;
                            ArrayList byteStream = new ArrayList();
                            int byteDados = responseStream.ReadByte();
                            while (byteDados != -1 && limite < 1024000)		//TAMANHO MAXIMO DE 1 MB
                            {
                                byteStream.Add((byte)byteDados);
                                limite++;
                                byteDados = responseStream.ReadByte();
                            }
                            responseStream.Close();
                            resposta = (byte[])byteStream.ToArray(typeof(byte));
                            // Over the cap the reply is replaced by a fixed message and serialized
                            // through XmlDocument.
                            if (limite >= 1024000)
                            {
                                responseDocument.LoadXml("<mensagemDLL>retorno maior que 1MB</mensagemDLL>");
                                respRetorno = responseDocument.OuterXml;
                            }
                            else
                            {
                                // Both decodings are produced and the shorter one kept. The UTF-8
                                // bytes C3 A7 for "ç" decode to one character as UTF-8 but two
                                // under a single-byte code page, so UTF-8 wins; on a tie the
                                // Encoding.Default text is kept. On .NET Framework
                                // Encoding.Default is the system ANSI code page.
                                string resposta1 = System.Text.Encoding.Default.GetString(resposta, 0, limite);
                                string resposta2 = System.Text.Encoding.UTF8.GetString(resposta, 0, limite);
                                // ExtSoapBody strips the envelope, and every "ii:" substring is
                                // removed: "<ii:CancelarNfseResposta>" becomes
                                // "<CancelarNfseResposta>". The removal also applies to matching
                                // text inside values.
                                if (resposta1.Length <= resposta2.Length) respRetorno = ExtSoapBody(resposta1).Replace("ii:", "");
                                else respRetorno = ExtSoapBody(resposta2).Replace("ii:", "");
                            }
                        }
                        XmlDocument retornoDocument = new XmlDocument();
                        try
                        {
                            // IDENTIFICA SE O RETORNO CONTEM A SOLUCAO
                            retornoDocument.LoadXml(respRetorno);
                            // After the prefix removal the unprefixed element name can be found at
                            // any depth.
                            if (retornoDocument.GetElementsByTagName("CancelarNfseResposta").Count > 0)
                            {
                                XmlNodeList resultados = retornoDocument.GetElementsByTagName("CancelarNfseResposta");
                                // The first match is returned with a fresh XML declaration.
                                msgResposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + resultados[0].OuterXml;
                                msgResultado = String.Format(M5000);
                                cResultado = 5000;
                            }
                            else
                            {
                                msgResposta = respRetorno;
                                msgResultado = String.Format(M5018, msgResposta);
                                cResultado = 5018;
                            }
                        }
                        catch (Exception ex)
                        {
                            msgResposta = respRetorno;
                            msgResultado = String.Format(M5017, ex.Message);
                            cResultado = 5017;
                        }
                    }
                    catch (System.TimeoutException ex)
                    {
                        msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException ex)
                    {
                        msgResultado = String.Format(M5016, ex.Message);
                        cResultado = 5016;
                    }
                    catch (Exception ex)
                    {
                        msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                    }
                    finally
                    {
                        if (!lHomologacao)
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                    // Extraction runs inside the outer try on the final msgResposta.
                    listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                    dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                }
                catch (Exception ex)
                {
                    // Failures before or after the inner exchange map to 5020.
                    msgResultado = String.Format(M5020, ex.Message);
                    cResultado = 5020;
                }
                return msgResposta;
            }

            // Equiplano
            if (TabMunEquiplano.IndexOf(cMunicipio) > 0)
            {
                // Proxy class whose cancel call takes a header string and the signed document.
                WSEnfs.Enfs EQUIPLANO = new WSEnfs.Enfs();
                EQUIPLANO.Url = URL;
                EQUIPLANO.ClientCertificates.Add(cert);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    EQUIPLANO.Proxy = myProxy;
                }
                // Parsed before the try; a bad timeout throws out of the method.
                EQUIPLANO.Timeout = Int32.Parse(ConnectionTimeout);
                if (!lHomologacao)
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    // The header argument in this format is the literal "1", not an XML document.
                    pedidoCabecalho = "1";

                    string pedido;
                    pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    // The es-prefixed root is signed as a whole; the schemaLocation attribute lies
                    // in the xsi namespace declared on the same element.
                    pedido += "<es:esCancelarNfseEnvio xmlns:es=\"http://www.equiplano.com.br/esnfs\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.equiplano.com.br/enfs esCancelarNfseEnvio_v01.xsd\">";
                    pedido += "<prestador>";
                    // CNPJ and IM sit under prestador; IMPrestador is sent in idEntidade.
                    pedido += "<cnpj>" + CNPJPrestador.Trim() + "</cnpj>";
                    // IMPrestador is trimmed without a null check; a null throws inside the try
                    // and reaches trataConectividade.
                    pedido += "<idEntidade>" + IMPrestador.Trim() + "</idEntidade>";
                    pedido += "</prestador>";
                    pedido += "<nrNfse>" + numeroNFSe.Trim() + "</nrNfse>";
                    // motivoCancelamento is concatenated unescaped, so it must already be valid
                    // element text.
                    pedido += "<dsMotivoCancelamento>" + motivoCancelamento.Trim() + "</dsMotivoCancelamento>";
                    pedido += "</es:esCancelarNfseEnvio>";

                    // Signing with empty element and attribute names.
                    msgDados = Assinar(pedido, "", "", nomeCertificado, out cResultado, out msgResultado);
                    // The service is called only when signing succeeded. Otherwise no request is
                    // sent, msgResposta stays empty and cResultado keeps Assinar's code, and the
                    // flow continues to the extraction below instead of returning.
                    if (cResultado == 5300)
                    {
                        // esCancelarNfse receives the literal header and the signed document.
                        msgResposta = EQUIPLANO.esCancelarNfse(pedidoCabecalho, msgDados);
                        if (String.IsNullOrEmpty(msgResposta))
                        {
                            msgResposta = "";
                            msgResultado = String.Format(M5018, msgResposta);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = String.Format(M5000);
                            cResultado = 5000;
                        }
                    }
                }
                catch (System.TimeoutException ex)
                {
                    msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = String.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }
                finally
                {
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }
                // This format reads messages with pegaListaMensagemRetorno3.
                listaMensagemRetorno = pegaListaMensagemRetorno3(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // Guarapari/ES(3202405)+Contagem/MG(3118601)+Caratinga/MG(3113404)+Catanduva/SP(3511102)+Jarinu/SP(3525201)+Assis/SP(3504008)+Saquarema/RJ+Nova Santa Rita/RS(4313375)+Araquari/SC+Ijui/RS(4310207)+Gaspar/SC+Pato Branco/PR+Guapore/RS+Presidente Venceslau/SP+Mirassol/SP(3530300)
            if ("[3202405-Guarapari/ES][3118601-Contagem/MG][3113404-Caratinga/MG][3511102-Catanduva/SP][3525201-Jarinu/SP][3504008-Assis/SP][3305505-Saquarema/RJ][4313375-Nova Santa Rita/RS][4201307-Araquari/SC][4310207-Ijui/RS][4205902-Gaspar/SC][4118501-Pato Branco/PR][4309407-Guapore/RS][3541505-Presidente Venceslau/SP][3530300-Mirassol/SP]".IndexOf(cMunicipio) > 0)
            {
                // The table is a literal in the condition. Because it starts with "[", any match
                // has a positive index, and the test is a plain substring search on cMunicipio.
                WSGuarapari.basic_INFSEGeracao GUARAPARI = new WSGuarapari.basic_INFSEGeracao();
                GUARAPARI.Url = URL;
                GUARAPARI.ClientCertificates.Add(cert);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    GUARAPARI.Proxy = myProxy;
                }
                // Parsed before the try; a non-numeric value throws out of the method.
                GUARAPARI.Timeout = Int32.Parse(ConnectionTimeout);
                if (!lHomologacao)
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    // Pedido and its children carry no namespace.
                    string pedido;
                    pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    pedido += "<Pedido>";
                    // The decision uses codigoMunicipio from the request data, not cMunicipio.
                    if (codigoMunicipio.Trim() != "4118501")
                        pedido += "<InfPedidoCancelamento>";
                    else        //Pato Branco  (precisa do atributo id)
                        pedido += "<InfPedidoCancelamento id=\"cancelamento" + CNPJPrestador.Trim() + "_" + numeroNFSe.Trim().Trim() + "\">";
                    // The same trimmed number fills both the optional id above and the Numero
                    // element.
                    pedido += "<IdentificacaoNfse><Numero>" + numeroNFSe.Trim().Trim() + "</Numero>";
                    pedido += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    pedido += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    pedido += "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                    pedido += "</IdentificacaoNfse><CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    pedido += "</InfPedidoCancelamento></Pedido>";
                    // Starts as the unsigned text, so 4118501 requests are sent without an XML
                    // signature.
                    string xmlAssinado = pedido;
                    // Every other codigoMunicipio has the whole Pedido signed with empty names;
                    // 4118501 is sent unsigned, with only the id attribute added.
                    if (codigoMunicipio.Trim() != "4118501")
                    {
                        // A return on signing failure still runs the finally block and skips the
                        // extraction.
                        xmlAssinado = Assinar(pedido, "", "", nomeCertificado, out cResultado, out msgResultado);
                        if (cResultado != 5300)
                            return "";
                    }
                    // The unprefixed CancelarNfseEnvio wrapper is applied to signed and unsigned
                    // text alike and declares no namespace.
                    msgDados = xmlAssinado.Replace("<Pedido>", "<CancelarNfseEnvio><Pedido>").Replace("</Pedido>", "</Pedido></CancelarNfseEnvio>");

                    // Single-argument proxy call.
                    msgResposta = GUARAPARI.CancelarNfse(msgDados);
                    if (String.IsNullOrEmpty(msgResposta))
                    {
                        msgResposta = "";
                        msgResultado = String.Format(M5018, msgResposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException ex)
                {
                    msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = String.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }
                finally
                {
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }
                // Extraction on the raw reply.
                listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // FISS-LEX
            if (TabMunFISSLex.IndexOf(cMunicipio) > 0)
            {
                // Proxy class whose Execute operation takes only the data document.
                WSCaceresCancelarNfse.WS_CancelarNfse LEX = new WSCaceresCancelarNfse.WS_CancelarNfse();
                LEX.Url = URL;
                LEX.ClientCertificates.Add(cert);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    LEX.Proxy = myProxy;
                }
                LEX.Timeout = Int32.Parse(ConnectionTimeout);
                if (!lHomologacao)
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    // Header assembled here, while Execute below receives only msgDados.
                    pedidoCabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"1.00\"><versaoDados>1.00</versaoDados></cabecalho>";

                    string pedido;
                    pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    pedido += "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                    // Concatenated Id with capital "Id", signed through that attribute.
                    pedido += "<InfPedidoCancelamento Id=\"pedidoCancelamento_" + CNPJPrestador.Trim() + IMPrestador.Trim() + numeroNFSe.Trim() + "\">";
                    pedido += "<IdentificacaoNfse><Numero>" + numeroNFSe.Trim().Trim() + "</Numero>";
                    pedido += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    pedido += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    pedido += "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                    pedido += "</IdentificacaoNfse><CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    pedido += "</InfPedidoCancelamento></Pedido>";

                    //ASSINANDO O XML
                    string xmlAssinado = Assinar(pedido, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    // The wrapper is named Cancelarnfseenvio in lowercase form and declares the
                    // same default namespace as Pedido, which keeps its own declaration.
                    if (cResultado != 5300)
                        return "";
                    else
                        msgDados = xmlAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Cancelarnfseenvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">").Replace("</Pedido>", "</Pedido></Cancelarnfseenvio>");
                    //ENVIANDO O CONTEÚDO PARA O WEB-SERVICE
                    msgResposta = LEX.Execute(msgDados);
                    // Empty reply from Execute maps to 5018, anything else to 5000.
                    if (String.IsNullOrEmpty(msgResposta))
                    {
                        msgResposta = "";
                        msgResultado = String.Format(M5018, msgResposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException ex)
                {
                    msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = String.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }
                finally
                {
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }
                // Extraction on the raw reply.
                listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // Sistemas4R (BRISA)
            if (TabMunSistemas4R.IndexOf(cMunicipio) > 0)
            {
                // Hand-built HTTP branch: the document is signed, wrapped, placed in an
                // e:issOnline.CANCELARNFSE element and posted with HttpWebRequest.
                string pedido;
                pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                // Pedido carries the default namespace until the wrapper replacement below.
                pedido += "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                pedido += "<InfPedidoCancelamento Id=\"pedidoCancelamento_" + CNPJPrestador.Trim() + IMPrestador.Trim() + numeroNFSe.Trim() + "\">";
                pedido += "<IdentificacaoNfse><Numero>" + numeroNFSe.Trim().Trim() + "</Numero>";
                // The CNPJ is nested in CpfCnpj, unlike the flat Cnpj of the other Pedido
                // requests.
                pedido += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                pedido += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                pedido += "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                pedido += "</IdentificacaoNfse><CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                pedido += "</InfPedidoCancelamento></Pedido>";

                //ASSINANDO O XML
                string xmlAssinado = Assinar(pedido, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                // The replacement drops the xmlns from Pedido. Since Cancelarnfseenvio declares
                // the same default namespace, Pedido and its children stay in it by inheritance.
                if (cResultado != 5300)
                    return "";
                else
                    msgDados = xmlAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Cancelarnfseenvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Pedido>").Replace("</Pedido>", "</Pedido></Cancelarnfseenvio>");
                //Monta mensagem de envio
                pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\"><soapenv:Header/><soapenv:Body><e:issOnline.CANCELARNFSE xmlns:e=\"ServerAbrasf2\">" + eliminaDecXML(msgDados) + "</e:issOnline.CANCELARNFSE></soapenv:Body></soapenv:Envelope>";
                // The URL from SelURL is the request address.
                string soapAction = URL;
                // The SOAPAction is a fixed literal, not derived from the URL.
                string SOAPAction = "\"Abrasf2action/ACANCELARNFSE.Execute\"";
                try
                {
                    XmlDocument requestDocument = new XmlDocument();
                    requestDocument.LoadXml(pedido);
                    HttpWebRequest requestObject = (HttpWebRequest)WebRequest.Create(soapAction);
                    requestObject.Headers.Add("SOAPAction", SOAPAction);
                    requestObject.ContentType = "text/xml;charset=\"utf-8\"";
                    requestObject.Accept = "text/xml";
                    requestObject.Method = "POST";
                    requestObject.ClientCertificates.Add(cert);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!String.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        requestObject.Proxy = myProxy;
                    }
                    requestObject.Timeout = Int32.Parse(ConnectionTimeout);
                    // Process-wide setting that stays false for later requests.
                    ServicePointManager.Expect100Continue = false;
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    try
                    {
                        // Envia a solicitação
                        byte[] content = System.Text.Encoding.UTF8.GetBytes(requestDocument.OuterXml);
                        requestObject.ContentLength = content.Length;
                        Stream requestStream = requestObject.GetRequestStream();
                        requestStream.Write(content, 0, content.Length);
                        requestStream.Close();

                        //LE A SOLUCAO
                        HttpWebResponse httpResponse = null;
                        Stream responseStream = null;
                        // Fallback reply when no HTTP response exists.
                        string respRetorno = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";
                        try
                        {
                            httpResponse = (HttpWebResponse)requestObject.GetResponse();
                        }
                        catch (WebException wex)
                        {
                            httpResponse = (HttpWebResponse)wex.Response;
                        }
                        if (httpResponse != null)
                        {
                            // Pega o envelope retornado 
                            responseStream = httpResponse.GetResponseStream();
                            int limite = 0;
                            byte[] resposta = null;
                            ArrayList byteStream = new ArrayList();
                            int byteDados = responseStream.ReadByte();
                            while (byteDados != -1 && limite < 1024000)		//TAMANHO MAXIMO DE 1 MB
                            {
                                byteStream.Add((byte)byteDados);
                                limite++;
                                byteDados = responseStream.ReadByte();
                            }
                            responseStream.Close();
                            resposta = (byte[])byteStream.ToArray(typeof(byte));
                            // At or above 1,024,000 bytes the reply is dropped.
                            if (limite >= 1024000)
                            {
                                // The fixed message is assigned as text, without the XmlDocument
                                // round trip the TabMunBetha branch uses.
                                respRetorno = "<mensagemDLL>retorno maior que 1MB</mensagemDLL>";
                            }
                            else
                            {
                                // Same shortest-decoding choice as the TabMunISSIntel branch, but
                                // without removing "ii:".
                                string resposta1 = System.Text.Encoding.Default.GetString(resposta, 0, limite);
                                string resposta2 = System.Text.Encoding.UTF8.GetString(resposta, 0, limite);
                                if (resposta1.Length <= resposta2.Length) respRetorno = ExtSoapBody(resposta1);
                                else respRetorno = ExtSoapBody(resposta2);
                            }
                        }
                        // retornoDocument parses the extracted body; a parse failure leads to 5017
                        // with the raw text returned.
                        XmlDocument retornoDocument = new XmlDocument();
                        try
                        {
                            // IDENTIFICA SE O RETORNO CONTEM A SOLUCAO
                            retornoDocument.LoadXml(respRetorno);
                            // Lookup by local name and namespace URI "ServerAbrasf2", so an
                            // element with the same name in another namespace does not count.
                            if (retornoDocument.GetElementsByTagName("Cancelarnfseresposta", "ServerAbrasf2").Count > 0)
                            {
                                XmlNodeList resultados = retornoDocument.GetElementsByTagName("Cancelarnfseresposta", "ServerAbrasf2");
                                // Entities are decoded in this order: &lt;, &gt;, &amp;, &quot;.
                                // "&lt;Numero&gt;" becomes "<Numero>", while "&amp;lt;" becomes
                                // "&lt;" because &amp; is decoded after &lt;.
                                msgResposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + resultados[0].OuterXml.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").Replace("&quot;", "\"");
                                msgResultado = String.Format(M5000);
                                cResultado = 5000;
                            }
                            else
                            {
                                // Without the expected element the body text is returned under
                                // 5018.
                                msgResposta = respRetorno;
                                msgResultado = String.Format(M5018, msgResposta);
                                cResultado = 5018;
                            }
                        }
                        catch (Exception ex)
                        {
                            msgResposta = respRetorno;
                            msgResultado = String.Format(M5017, ex.Message);
                            cResultado = 5017;
                        }
                    }
                    catch (System.TimeoutException ex)
                    {
                        msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException ex)
                    {
                        msgResultado = String.Format(M5016, ex.Message);
                        cResultado = 5016;
                    }
                    catch (Exception ex)
                    {
                        msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                    }
                    finally
                    {
                        if (!lHomologacao)
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                    // Only the message list is extracted here; sucesso and dataHoraCancelamento
                    // keep the empty strings set at entry.
                    listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                }
                catch (Exception ex)
                {
                    msgResultado = String.Format(M5020, ex.Message);
                    cResultado = 5020;
                }
                // Returns the decoded result, the body text, or empty after a network error.
                return msgResposta;
            }

            // Lexom / BauNFe  WebISSLXM  Udi-NFe  Consistem
            if (TabMunLexom.IndexOf(cMunicipio) > 0)
            {
                // Branch that signs, wraps and posts through chamaWSHTTP, with the document as
                // child markup of an xml element.
                string pedido;
                pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                // Namespaced Pedido; the wrapper replacement below matches this exact start tag.
                pedido += "<Pedido xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                // Lowercase "id" with an "ID_" prefix followed by CNPJ, IM and number; Assinar
                // receives "id" to match.
                pedido += "<InfPedidoCancelamento id=\"ID_" + CNPJPrestador.Trim() + IMPrestador.Trim() + numeroNFSe.Trim() + "\">";
                pedido += "<IdentificacaoNfse><Numero>" + numeroNFSe.Trim().Trim() + "</Numero>";
                pedido += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                pedido += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                pedido += "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                pedido += "</IdentificacaoNfse><CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                pedido += "</InfPedidoCancelamento></Pedido>";

                //ASSINANDO O XML
                string xmlAssinado = Assinar(pedido, "InfPedidoCancelamento", "id", nomeCertificado, out cResultado, out msgResultado);
                // On failure the call returns with Assinar's code; no request is sent.
                if (cResultado != 5300)
                    return "";
                else
                    xmlAssinado = xmlAssinado.Replace("<Pedido>", "<CancelarNfseEnvio><Pedido>");
                msgDados = xmlAssinado.Replace("</Pedido>", "</Pedido></CancelarNfseEnvio>");
                // msgDados is built from xmlAssinado by wrapping the namespaced Pedido in
                // CancelarNfseEnvio with the same default namespace.
                msgDados = xmlAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">", "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\"><Pedido xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">").Replace("</Pedido>", "</Pedido></CancelarNfseEnvio>");
                // msgDados goes in after eliminaDecXML as child markup of the xml element, not as
                // escaped text.
                string pedido2 = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><CancelamentoNFSE xmlns=\"http://tempuri.org/\"><xml>" + eliminaDecXML(msgDados) + "</xml></CancelamentoNFSE></soap:Body></soap:Envelope>";

                // Quoted SOAPAction passed to chamaWSHTTP.
                string soapAction = "\"http://tempuri.org/CancelamentoNFSE\"";
                try
                {
                    // An exception from chamaWSHTTP becomes 5020; otherwise it sets the result
                    // itself.
                    msgResposta = chamaWSHTTP(ConnectionTimeout, pedido2, URL, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    msgResultado = String.Format(M5020, ex.Message);
                    cResultado = 5020;
                }
                // The message list is read from the complete reply before extraiResposta narrows
                // it; the date below is read from the narrowed text.
                listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                // extraiResposta keeps the CancelarNfseResposta part of the reply.
                msgResposta = extraiResposta(msgResposta, "CancelarNfseResposta");
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // Thema
            if (TabMunThema.IndexOf(cMunicipio) > 0)
            {
                // Branch that posts the signed document as escaped text through chamaWSHTTP.
                string pedido;
                // The ISO-8859-1 declaration is part of the string handed to Assinar.
                pedido = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>";	//iso8859-1
                pedido += "<Pedido xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                // Lowercase "id" with the "ID_" concatenated scheme; Assinar receives "id".
                pedido += "<InfPedidoCancelamento id=\"ID_" + CNPJPrestador.Trim() + IMPrestador.Trim() + numeroNFSe.Trim() + "\">";
                pedido += "<IdentificacaoNfse><Numero>" + numeroNFSe.Trim().Trim() + "</Numero>";
                pedido += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                pedido += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                pedido += "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                pedido += "</IdentificacaoNfse><CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                pedido += "</InfPedidoCancelamento></Pedido>";

                //ASSINANDO O XML
                string xmlAssinado = Assinar(pedido, "InfPedidoCancelamento", "id", nomeCertificado, out cResultado, out msgResultado);
                // Signing failure returns Assinar's code; otherwise the namespaced Pedido is
                // wrapped.
                if (cResultado != 5300)
                    return "";
                else
                    msgDados = xmlAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">", "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\"><Pedido xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">").Replace("</Pedido>", "</Pedido></CancelarNfseEnvio>");
                // trataEscape prepares the signed document as the text content of ser:xml, unlike
                // the TabMunLexom branch, which embeds it as markup.
                string pedido2 = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ser=\"http://server.nfse.thema.inf.br\"><soapenv:Header/><soapenv:Body><ser:cancelarNfse><ser:xml>" + trataEscape(msgDados) + "</ser:xml></ser:cancelarNfse></soapenv:Body></soapenv:Envelope>";
                // Quoted SOAPAction.
                string soapAction = "\"urn:cancelarNfse\"";
                try
                {
                    // Exceptions out of chamaWSHTTP become 5020.
                    msgResposta = chamaWSHTTP(ConnectionTimeout, pedido2, URL, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    msgResultado = String.Format(M5020, ex.Message);
                    cResultado = 5020;
                }
                // extraiRespostaTXT takes the text of ns:return before both extraction helpers
                // run.
                msgResposta = extraiRespostaTXT(msgResposta, "ns:return");
                listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // Publica
            if (TabMunPublica.IndexOf(cMunicipio) > 0)
            {
                // Montando XML do cancelamento de NFS-e
                string pedido;
                // Branch whose request may carry an optional MotivoCancelamento element.
                pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                // Namespaced Pedido; the wrapper replacement below matches this start tag exactly.
                pedido += "<Pedido xmlns=\"http://www.publica.inf.br\">";
                // The id is the fixed literal "assinar" for every request, and Assinar signs
                // InfPedidoCancelamento through "id".
                pedido += "<InfPedidoCancelamento id=\"assinar\">";
                pedido += "<IdentificacaoNfse><Numero>" + numeroNFSe.Trim().Trim() + "</Numero>";
                pedido += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                pedido += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                pedido += "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                pedido += "</IdentificacaoNfse><CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                // The try around this optional element has an empty catch. IsNullOrEmpty already
                // covers null, so a missing reason is simply omitted.
                try
                {
                    // Only a non-empty reason is written, trimmed and unescaped.
                    if (!String.IsNullOrEmpty(motivoCancelamento))
                    {
                        pedido += "<MotivoCancelamento>" + motivoCancelamento.Trim() + "</MotivoCancelamento>";
                    }
                }
                catch { }
                // Closing tags follow whether or not the reason was added.
                pedido += "</InfPedidoCancelamento></Pedido>";

                // Assinando o xml
                string xmlAssinado = Assinar(pedido, "InfPedidoCancelamento", "id", nomeCertificado, out cResultado, out msgResultado);
                // The wrapper takes the namespace declaration and Pedido loses it, staying in that
                // namespace by inheritance.
                if (cResultado != 5300)
                    return "";
                else
                    msgDados = xmlAssinado.Replace("<Pedido xmlns=\"http://www.publica.inf.br\">", "<CancelarNfseEnvio xmlns=\"http://www.publica.inf.br\"><Pedido>").Replace("</Pedido>", "</Pedido></CancelarNfseEnvio>");
                //Monta mensagem de envio
                string pedido2 = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ser=\"http://service.nfse.integracao.ws.publica/\"><soapenv:Header/><soapenv:Body><ser:CancelarNfse><XML>" + trataEscape(msgDados) + "</XML></ser:CancelarNfse></soapenv:Body></soapenv:Envelope>";
                // The envelope in pedido2 carries the signed document as escaped text inside XML.
                // The SOAPAction here is an empty string without quotes.
                string soapAction = "";
                try
                {
                    // Exceptions out of chamaWSHTTP become 5020.
                    msgResposta = chamaWSHTTP(ConnectionTimeout, pedido2, URL, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception ex)
                {
                    msgResultado = String.Format(M5020, ex.Message);
                    cResultado = 5020;
                }
                // Same ns:return extraction as the TabMunThema branch.
                msgResposta = extraiRespostaTXT(msgResposta, "ns:return");
                listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // LuniconRS
            if (TabMunDirecta.IndexOf(cMunicipio) > 0)
            {
                // Hand-built HTTP branch whose header and data travel as CDATA inside nfseCabecMsg
                // and nfseDadosMsg.
                string pedido;
                pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                pedido += "<Pedido xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                // The Id is "P" plus CNPJ, IM and number, signed through "Id".
                pedido += "<InfPedidoCancelamento Id=\"P" + CNPJPrestador.Trim() + IMPrestador.Trim() + numeroNFSe.Trim() + "\">";
                pedido += "<IdentificacaoNfse><Numero>" + numeroNFSe.Trim().Trim() + "</Numero>";
                pedido += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                pedido += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                pedido += "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                pedido += "</IdentificacaoNfse><CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                pedido += "</InfPedidoCancelamento></Pedido>";
                // Separate signing result variable; cResultado changes only on failure.
                int cResAssinatura;
                // Assinar is named InfPedidoCancelamento and "Id" to sign.
                string xmlAssinado = Assinar(pedido, "InfPedidoCancelamento", "Id", nomeCertificado, out cResAssinatura, out msgResultado);
                // On failure the Assinar code is copied and the call returns.
                if (cResAssinatura != 5300)
                {
                    cResultado = cResAssinatura;
                    return "";
                }
                else
                    msgDados = xmlAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">", "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\"><Pedido>").Replace("</Pedido>", "</Pedido></CancelarNfseEnvio>");
                // Envelope text built piece by piece depending on tipoAmbiente.
                string pedido2 = "";
                string soapAction = "";
                // tipoAmbiente 1 selects the production SOAPAction and wsn namespace; any other
                // value selects the homologation ones. The request address is still the SelURL
                // URL.
                if (tipoAmbiente == 1)
                {
                    soapAction = "\"https://wsnfsev1.natal.rn.gov.br:8444/axis2/services/CancelarNfse\"";
                    pedido2 += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wsn=\"https://wsnfsev1.natal.rn.gov.br:8444\">";
                }
                else
                {
                    // Non-production SOAPAction and namespace pair; both must change together.
                    soapAction = "\"https://wsnfsev1homologacao.natal.rn.gov.br:8443/axis2/services/CancelarNfse\"";
                    pedido2 += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wsn=\"https://wsnfsev1homologacao.natal.rn.gov.br:8443\">";
                }
                pedido2 += "<soapenv:Header/>";
                pedido2 += "<soapenv:Body>";
                pedido2 += "<wsn:CancelarNfseRequest>";
                // The header goes inside CDATA, so its markup travels as text without escaping.
                pedido2 += "<nfseCabecMsg><![CDATA[<cabecalho xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\" versao=\"1\"><versaoDados>1</versaoDados></cabecalho>]]></nfseCabecMsg>";
                // msgDados, the wrapped signed document, also goes inside CDATA and is what the
                // caller receives through ref.
                pedido2 += "<nfseDadosMsg><![CDATA[" + msgDados + "]]></nfseDadosMsg>";
                pedido2 += "</wsn:CancelarNfseRequest>";
                pedido2 += "</soapenv:Body>";
                pedido2 += "</soapenv:Envelope>";
                // URL2 is a copy of URL used to create the request.
                string URL2 = "";
                URL2 = URL;
                try
                {
                    XmlDocument requestDocument = new XmlDocument();
                    requestDocument.LoadXml(pedido2);
                    // The request is created from URL2.
                    HttpWebRequest requestObject = (HttpWebRequest)WebRequest.Create(URL2);
                    requestObject.Headers.Add("SOAPAction", soapAction);
                    requestObject.ContentType = "text/xml;charset=\"utf-8\"";
                    requestObject.Accept = "text/xml";
                    requestObject.Method = "POST";
                    requestObject.ClientCertificates.Add(cert);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        WebProxy myProxy = new WebProxy(proxy, true);
                        if (!String.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new NetworkCredential(usuario, senha);
                        }
                        requestObject.Proxy = myProxy;
                    }
                    requestObject.Timeout = Int32.Parse(ConnectionTimeout);
                    ServicePointManager.Expect100Continue = false;
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    try
                    {
                        // Envia a solicitação
                        byte[] content = System.Text.Encoding.UTF8.GetBytes(requestDocument.OuterXml);
                        requestObject.ContentLength = content.Length;
                        Stream requestStream = requestObject.GetRequestStream();
                        requestStream.Write(content, 0, content.Length);
                        requestStream.Close();

                        //LE A SOLUCAO
                        HttpWebResponse httpResponse = null;
                        Stream responseStream = null;
                        XmlDocument responseDocument = new XmlDocument();
                        string respRetorno = "<mensagemDLL>Nao houve resposta do WS acessado</mensagemDLL>";
                        try
                        {
                            httpResponse = (HttpWebResponse)requestObject.GetResponse();
                        }
                        catch (WebException wex)
                        {
                            httpResponse = (HttpWebResponse)wex.Response;
                        }
                        if (httpResponse != null)
                        {
                            // Pega o envelope retornado 
                            responseStream = httpResponse.GetResponseStream();
                            int limite = 0;
                            byte[] resposta = null;
                            ArrayList byteStream = new ArrayList();
                            int byteDados = responseStream.ReadByte();
                            while (byteDados != -1 && limite < 1024000)		//TAMANHO MAXIMO DE 1 MB
                            {
                                byteStream.Add((byte)byteDados);
                                limite++;
                                byteDados = responseStream.ReadByte();
                            }
                            responseStream.Close();
                            resposta = (byte[])byteStream.ToArray(typeof(byte));
                            // At the 1,024,000-byte cap the reply is replaced by a fixed message.
                            if (limite >= 1024000)
                            {
                                responseDocument.LoadXml("<mensagemDLL>retorno maior que 1MB</mensagemDLL>");
                                respRetorno = responseDocument.OuterXml;
                            }
                            else
                            {
                                // Same shortest-decoding choice and "ii:" removal as the
                                // TabMunISSIntel branch.
                                string resposta1 = System.Text.Encoding.Default.GetString(resposta, 0, limite);
                                string resposta2 = System.Text.Encoding.UTF8.GetString(resposta, 0, limite);
                                if (resposta1.Length <= resposta2.Length) respRetorno = ExtSoapBody(resposta1).Replace("ii:", "");
                                else respRetorno = ExtSoapBody(resposta2).Replace("ii:", "");
                            }
                        }
                        XmlDocument retornoDocument = new XmlDocument();
                        try
                        {
                            // IDENTIFICA SE O RETORNO CONTEM A SOLUCAO
                            retornoDocument.LoadXml(respRetorno);
                            // The result is looked for in an outputXML element at any depth.
                            if (retornoDocument.GetElementsByTagName("outputXML").Count > 0)
                            {
                                // InnerText already decodes one level of entities, and the Replace
                                // calls decode a second one: "&amp;lt;" in the raw XML becomes
                                // "&lt;" in InnerText and "<" after Replace.
                                msgResposta = retornoDocument.GetElementsByTagName("outputXML")[0].InnerText.Replace("&gt;", ">").Replace("&lt;", "<").Replace("&amp;", "&");
                                msgResultado = String.Format(M5000);
                                cResultado = 5000;
                            }
                            else
                            {
                                msgResposta = respRetorno;
                                msgResultado = String.Format(M5018, msgResposta);
                                cResultado = 5018;
                            }
                        }
                        catch (Exception ex)
                        {
                            msgResposta = respRetorno;
                            msgResultado = String.Format(M5017, ex.Message);
                            cResultado = 5017;
                        }
                    }
                    catch (System.TimeoutException ex)
                    {
                        msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException ex)
                    {
                        msgResultado = String.Format(M5016, ex.Message);
                        cResultado = 5016;
                    }
                    catch (Exception ex)
                    {
                        msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                    }
                    finally
                    {
                        if (!lHomologacao)
                            ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    }
                    // Extraction runs inside the outer try; an exception there becomes 5020.
                    listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                    dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                }
                catch (Exception ex)
                {
                    msgResultado = String.Format(M5020, ex.Message);
                    cResultado = 5020;
                }
                // Returns the decoded output, the raw body, or empty after a network failure.
                return msgResposta;
            }

            // SJPinhais
            if (TabMunSJPinhais.IndexOf(cMunicipio) > 0)
            {
                // Proxy branch with the same Prestador/NumeroNfse request shape as the 2304400
                // branch and a different namespace.
                WSSJPinhais.nfse SJPinhais = new WSSJPinhais.nfse();
                SJPinhais.Url = URL;
                SJPinhais.ClientCertificates.Add(cert);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy myProxy = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    SJPinhais.Proxy = myProxy;
                }
                // Parsed before the try; a bad timeout throws out of the method.
                SJPinhais.Timeout = Int32.Parse(ConnectionTimeout);
                if (!lHomologacao)
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                try
                {
                    // Header assembled, while the proxy call below receives only the signed
                    // document.
                    pedidoCabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ns2:cabecalho versao=\"3\" xmlns:ns2=\"http://nfe.sjp.pr.gov.br/cabecalho_v03.xsd\"><versaoDados>3</versaoDados></ns2:cabecalho>";

                    string pedido;
                    pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>";
                    // The namespaced root is signed as a whole, as in the 2304400 branch.
                    pedido += "<CancelarNfseEnvio  xmlns=\"http://nfe.sjp.pr.gov.br/servico_cancelar_nfse_envio\" xmlns:tipos=\"http://nfe.sjp.pr.gov.br/tipos\">";
                    pedido += "<Prestador><tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj>";
                    // Null or empty IMPrestador omits InscricaoMunicipal.
                    if (!String.IsNullOrEmpty(IMPrestador))
                    {
                        pedido += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                    }
                    pedido += "</Prestador>";
                    pedido += "<NumeroNfse>" + numeroNFSe.Trim().Trim() + "</NumeroNfse>";
                    pedido += "</CancelarNfseEnvio>";

                    // Assinar writes cResultado directly, with the same outcome as the separate
                    // variable used elsewhere.
                    msgDados = Assinar(pedido, "", "", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300)
                        return "";

                    // Single-argument call with the signed document.
                    msgResposta = SJPinhais.CancelarNfse(msgDados);
                    if (String.IsNullOrEmpty(msgResposta))
                    {
                        msgResposta = "";
                        msgResultado = String.Format(M5018, msgResposta);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (System.TimeoutException ex)
                {
                    msgResultado = String.Format(M5015, ConnectionTimeout.ToString(), ex.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgResultado = String.Format(M5016, ex.Message);
                    cResultado = 5016;
                }
                catch (Exception ex)
                {
                    msgResultado = trataConectividade("Erro: " + ex.Message, out cResultado);
                }
                finally
                {
                    if (!lHomologacao)
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }
                // Extraction on the raw reply.
                listaMensagemRetorno = pegaListaMensagemRetorno(msgResposta);
                dataHoraCancelamento = pegaDataHoraCancelamento(msgResposta, out sucesso);
                return msgResposta;
            }

            // Reached only when no branch matched the code: the call ends with 5602, the code
            // formatted into the message, and msgDados untouched.
            msgResultado = String.Format(M5602, cMunicipio);
            cResultado = 5602;
            return "";
        }
    }
}
