/*
 * Cancels an issued service invoice at a municipal web service. It validates the inputs, checks
 * the licence, looks up the municipality's endpoint, and then runs the first branch of a chain of
 * municipality-table tests that matches. Each branch builds a cancellation request XML around a
 * similar IdentificacaoNfse block and, in most branches, signs it with Assinar. It then either
 * wraps the request in a hand-written SOAP envelope or passes it to a generated proxy class. The
 * extracted reply is returned and also parsed into listaMensagemRetorno, nfseCancelamento and
 * dataHoraCancelamento, while cResultado and msgResultado carry the code and message of the last
 * step that ran.
 */
using System;
using System.EnterpriseServices;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System.Xml.Xsl;
using static NFSe_Util.Util;
namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        /// <summary>
        /// The method returns the extracted response XML, or "" when validation, licence, endpoint
        /// lookup, credential parsing or signing fails; in those early exits cResultado holds the
        /// failing code. A failing service call does not stop the method: it still parses whatever
        /// reply text it holds and returns it, leaving the call's error code in cResultado.
        /// SoapMsgTx and SoapMsgRx are filled only by branches that build the envelope by hand;
        /// proxy-class branches leave them as "". codigoMunicipio is read only by the
        /// TabMunFiorilli branch, and every other branch writes cMunicipio into CodigoMunicipio.
        /// </summary>
        public string CancelaNFSe_v2(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, out string msgDados, out int cResultado, out string msgResultado, string CNPJPrestador, string IMPrestador, string numeroNFSe, string codigoMunicipio, string codigoCancelamento, out string nfseCancelamento, out string dataHoraCancelamento, out string listaMensagemRetorno, out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca)
        {
            // Variáveis locais
            //
            string CAB = "";
            // URL, SOAPAction, SOAPUrl, TimeOut and ValidaCertServidor get their real values from
            // SelURL_v2 before any branch runs. TimeOut stays text: hand-built branches pass it as
            // a string to the HTTP helpers, while proxy-class branches convert it with
            // Int32.Parse.
            string URL = "";
            string SOAPAction = "";  // SOAPAction a ser enviado ao serviço da prefeitura
            string SOAPUrl = "";
            string TimeOut = "";
            // XmlRetorno is what every branch that reaches a service call returns. Starting it as
            // "" means the response parsers receive an empty string rather than null when the call
            // throws before a reply is stored.
            string XmlRetorno = "";
            // There is no initial value here. SelURL_v2 assigns it through its out parameter, and
            // branches read it only after that lookup returned without error.
            bool ValidaCertServidor;

            // Inicializa variáveis
            //
            cResultado = 0;
            // Every out parameter is reset here so that each early return below hands the caller
            // empty strings and a known code. C# also requires each out parameter to be assigned
            // before any return, and these lines cover all the validation exits.
            msgResultado = "";
            CAB = "";
            msgDados = "";
            dataHoraCancelamento = "";
            nfseCancelamento = "";
            listaMensagemRetorno = "";
            SoapMsgRx = "";
            SoapMsgTx = "";

            // ============================
            // Validações
            // ============================
            //
            if (string.IsNullOrEmpty(cMunicipio))
            {
                // The checks run in a fixed order and stop at the first failure, so a call missing
                // both cMunicipio and numeroNFSe reports only 5601. string.Format is given no
                // arguments here, so the M5601 text must not contain a placeholder such as {0}, or
                // Format throws FormatException.
                msgResultado = string.Format(M5601);
                cResultado = 5601;
                return "";
            }
            if (string.IsNullOrEmpty(numeroNFSe))
            {
                // An empty or null invoice number is rejected before any network work; every
                // branch below writes numeroNFSe into Numero, and most of them also build the Id
                // attribute from it.
                msgResultado = string.Format(M5615);
                cResultado = 5615;
                return "";
            }
            if (string.IsNullOrEmpty(codigoMunicipio))
            {
                // This value is required for every municipality even though only the
                // TabMunFiorilli branch places it in the request; the other branches use
                // cMunicipio.
                msgResultado = string.Format(M5616);
                cResultado = 5616;
                return "";
            }
            if (string.IsNullOrEmpty(CNPJPrestador))
            {
                // A missing provider document is reported as 5605, separately from the
                // malformed-document case that follows with 5606.
                msgResultado = string.Format(M5605);
                cResultado = 5605;
                return "";
            }
            // CnpjPrestador, the trimmed copy, is passed only to ValidaLicenca. The XML builders
            // below call Trim on CNPJPrestador inline each time they write it.
            string CnpjPrestador = CNPJPrestador.Trim();
            if (!ValidarCNPJ(CNPJPrestador))
            {
                // On failure, the value exactly as received is placed into the {0} slot of M5606,
                // so the caller sees what was rejected.
                msgResultado = string.Format(M5606, CNPJPrestador);
                cResultado = 5606;
                return "";
            }

            // Validando a Licença e setando as variáveis necessárias
            cResultado = ValidaLicenca(tipoAmbiente, CnpjPrestador, licenca, out msgResultado, "CancelaNfse", true);
            // ValidaLicenca's return is used as a result code: 0 lets the cancellation continue,
            // and anything above 0 ends the call with that code and the message it wrote into
            // msgResultado. The same "CancelaNfse" operation name is also passed to SelURL_v2
            // below.
            if (cResultado > 0) return "";

            // ============================
            // Recupera os dados do município
            // ============================
            //
            cResultado = SelURL_v2(cMunicipio, tipoAmbiente, "CancelaNfse", out URL, out SOAPAction, out msgResultado, out TimeOut, out SOAPUrl, out ValidaCertServidor);
            // SelURL_v2 looks up the entry for this municipality, environment (tipoAmbiente) and
            // operation. A positive return aborts with the code and message it produced, so no
            // branch runs without URL and TimeOut having been filled.
            if (cResultado > 0)
            {
                return "";
            }

            // ======================================================
            // FIORILLI
            // ======================================================
            //
            if (TabMunFiorilli.IndexOf(cMunicipio) > 0)
            {
                // The branch chain tests tables in order, so a code listed in several tables takes
                // the first branch that matches. IndexOf must return more than 0, meaning the code
                // has to appear after the table's first character. In this branch nomeCertificado
                // carries a user name, a password and a certificate name instead of a certificate
                // name alone.
                String Usuario = "";
                String Senha = "";
                String nomeCert = "";

                // Valida informação do Certificado
                //
                if (string.IsNullOrEmpty(nomeCertificado))
                {
                    // An empty credential string is rejected with 5406 and an empty detail. The
                    // same code is reused below when splitting the string throws.
                    msgResultado = string.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }

                // The trimmed string must have the form "CNPJ|user|password|cert" (4 parts) or
                // "CNPJ|user|password|p1|p2|p3" (6 parts). For example "CNPJ|u|p|X" splits into
                // four items, giving Usuario "u", Senha "p" and nomeCert "X". "CNPJ|u|p|A|B|C"
                // yields nomeCert "A|B|C", rebuilt with its pipes so the last three parts reach
                // Assinar as one string.
                nomeCertificado = nomeCertificado.Trim();
                if ((nomeCertificado.StartsWith("CNPJ|")))
                {
                    try
                    {
                        string[] aux = nomeCertificado.Split('|');
                        // Fewer than three parts, such as "CNPJ|u", fails here before aux[1] and
                        // aux[2] are read, so the indexing below cannot run past the array.
                        if (aux.Length < 3)
                        {
                            msgResultado = string.Format(M5411, nomeCertificado);
                            cResultado = 5411;
                            return "";
                        }

                        Usuario = aux[1].Trim();
                        Senha = aux[2].Trim();

                        // Only 4 and 6 parts are accepted: "CNPJ|u|p" (3 parts) or a 5-part value
                        // passes the earlier check but falls to the else below with 5411.
                        if (aux.Length == 6)
                        {
                            nomeCert = aux[3].Trim() + "|" + aux[4].Trim() + "|" + aux[5].Trim();
                        }
                        else if (aux.Length == 4)
                        {
                            nomeCert = aux[3].Trim();
                        }
                        else
                        {
                            msgResultado = string.Format(M5411, nomeCertificado);
                            cResultado = 5411;
                            return "";
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception raised while splitting or indexing becomes 5406, with the
                        // exception text appended to the detail.
                        msgResultado = string.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + e.Message + "]");
                        cResultado = 5406;
                        return "";
                    }
                }
                else
                {
                    // A string that does not begin with "CNPJ|" after trimming is rejected with
                    // 5410. The prefix test is case-sensitive, so "cnpj|..." also ends here.
                    msgResultado = string.Format(M5410, nomeCertificado);
                    cResultado = 5410;
                    return "";
                }

                // From here on nomeCertificado holds only the certificate part, and that is what
                // Assinar receives below. The user name and password stay in Usuario and Senha for
                // the SOAP body.
                nomeCertificado = nomeCert;

                // Monta Cabeçalho
                //
                CAB = "<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"" + " versao=\"2.01\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                // Monta a mensagem XML que forma o campo RPS
                //
                string SAux = "";
                // msgCab becomes the envelope template, with {0} for the header content and {1}
                // for the body content.
                string msgCab = "";
                string Metodo = "";             // String que indica qual método esta sendo chamado no webservice (Para ver quais são os métodos disponíveis em um webservice acesse a URL do webservice com o sufixo ?WSDL/)

                // Pedido carries its own default namespace only while it is being signed. The Id
                // "Cancelamento_" followed by the trimmed CNPJ gives InfPedidoCancelamento the
                // attribute that Assinar is told to use as the signed element's identifier.
                msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<InfPedidoCancelamento Id=\"Cancelamento_" + CNPJPrestador.Trim() + "\">";
                msgDados += "<IdentificacaoNfse>";
                msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                // A trimmed length of exactly 14 writes a Cnpj element. Any other length, for
                // example 11 characters, writes Cpf instead; the same rule is repeated in every
                // branch below.
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                // IMPrestador is optional: null or "" leaves out the whole InscricaoMunicipal
                // element instead of emitting an empty one. The same applies to codigoCancelamento
                // further down.
                if (!string.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados += "</IdentificacaoNfse>";
                if (!string.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados += "</InfPedidoCancelamento>";
                msgDados += "</Pedido>";

                // Assinar receives the element name to sign and the name of its identifier
                // attribute. The code treats 5300 as the only result that lets the flow continue;
                // any other code ends the method with Assinar's code and message left in
                // cResultado and msgResultado.
                string assinRPS = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300) return "";

                // After signing, the default namespace declaration moves from Pedido to the new
                // CancelarNfseEnvio wrapper. Pedido still resolves to the same namespace through
                // inheritance, so the signed element's qualified names do not change. Replace
                // needs an exact textual match, so if the signed text writes the tag differently
                // the declaration simply stays on Pedido.
                msgDados = assinRPS.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");

                msgDados = "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + msgDados + "</CancelarNfseEnvio>";

                // Monta SOAP de Envio
                //
                msgCab = "";
                msgCab += "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                // The envelope declares the ws prefix used by the method element, and also
                // declares the XML-signature namespace on the envelope.
                msgCab += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ws=\"http://ws.issweb.fiorilli.com.br/\" xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\">";
                msgCab += "<soapenv:Header>{0}</soapenv:Header>";
                msgCab += "<soapenv:Body>{1}</soapenv:Body></soapenv:Envelope>";

                // The user name and password travel inside the body element after the signed
                // request, not in a SOAP header. {0} receives the request text and {1} and {2}
                // receive the credentials.
                Metodo = "<ws:cancelarNfse>" +
                         "{0}" +
                         "<username>{1}</username><password>{2}</password>" +
                         "</ws:cancelarNfse>";

                // string.Format interprets braces only in its first argument, so braces inside the
                // signed XML, Usuario or Senha are copied as they are. The request passes through
                // eliminaDecXML before it is inserted.
                SAux = string.Format(Metodo, eliminaDecXML(msgDados), Usuario, Senha);

                // The header slot receives "", which produces an empty Header element; this
                // flavour authenticates through the body fields instead.
                SoapMsgTx = string.Format(msgCab, "", SAux);

                try
                {
                    // chamaWSHTTP2 receives the timeout, the envelope, the endpoint, the
                    // SOAPAction and the proxy settings, returns the reply text, and sets the
                    // result code and message itself. If it throws, SoapMsgRx keeps its initial
                    // "", and 5020 with the exception text is recorded instead.
                    SoapMsgRx = chamaWSHTTP2(TimeOut, SoapMsgTx, URL, SOAPAction, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = string.Format(M5020, e.Message);
                    cResultado = 5020;
                }

                // Of all the branches, only this one uses extraiRespostaTXT2, searching the reply
                // for CancelarNfseResposta. The three calls that follow all parse this same
                // extracted string.
                XmlRetorno = extraiRespostaTXT2(SoapMsgRx, "CancelarNfseResposta");
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);
                nfseCancelamento = pegaNfseCancelamento(XmlRetorno);
                dataHoraCancelamento = pegaDataHoraCancelamento(XmlRetorno);

                // The reply is returned even when cResultado holds an error from the call, so
                // callers have to check cResultado and not only the returned text.
                return XmlRetorno;
            }
            // ======================================================
            // SAATRI
            // ======================================================
            //
            else if (TabMunSAATRI.IndexOf(cMunicipio) > 0)
            {
                // In this branch the credential string must look like "CPF|user|password". For
                // example "CPF|u|p|x" gives Usuario "u" and Senha "p", and any parts after the
                // third are ignored.
                String Usuario = "";
                String Senha = "";

                // Valida informação do Certificado
                //
                if (string.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = string.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }

                nomeCertificado = nomeCertificado.Trim();
                if ((nomeCertificado.StartsWith("CPF|")))
                {
                    try
                    {
                        string[] aux = nomeCertificado.Split('|');
                        if (aux.Length < 3)
                        {
                            // Fewer than three parts gives 5407 here, while a missing "CPF|"
                            // prefix gives 5409 in the else below.
                            msgResultado = string.Format(M5407, nomeCertificado);
                            cResultado = 5407;
                            return "";
                        }

                        Usuario = aux[1].Trim();
                        Senha = aux[2].Trim();
                    }
                    catch (Exception e)
                    {
                        msgResultado = string.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + e.Message + "]");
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

                // Monta Cabeçalho
                //
                CAB = "<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                // Monta a mensagem XML que forma o campo RPS
                //
                string SAux = "";
                // CAB is built from versao and sent, unsigned, inside CDATA next to the request;
                // no request in this branch goes through Assinar.
                string msgCab = "";
                string msgHeader = "";          // Header passado na mensagem do webservice

                // Monta SOAP de Envio
                //
                msgCab = "";
                msgCab += "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                // The nfse prefix declared on the envelope is the one used by the
                // CancelarNfseRequest element in the body.
                msgCab += "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
                msgCab += "<s:Header>{0}</s:Header>";
                msgCab += "<s:Body>{1}</s:Body></s:Envelope>";

                // This is a WS-Security UsernameToken header. The SOAP mustUnderstand="1" flag
                // tells the receiver to fail rather than ignore the header, and the PasswordText
                // type means Senha is sent as given, not as a digest. The wsu:Id value is a fixed
                // literal.
                msgHeader = "<wsse:Security s:mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\" xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">";
                msgHeader += "<wsse:UsernameToken wsu:Id=\"UsernameToken-18\">";
                msgHeader += "<wsse:Username>" + Usuario.Trim() + "</wsse:Username>";
                msgHeader += "<wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">" + Senha.Trim() + "</wsse:Password>";
                msgHeader += "</wsse:UsernameToken></wsse:Security>";

                // The request is built unsigned, with its namespace declared directly on
                // CancelarNfseEnvio, so no namespace move is needed. The Id attribute is still
                // written in the same form as the signed branches use.
                msgDados = "<CancelarNfseEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<Pedido>";
                msgDados += "<InfPedidoCancelamento Id=\"Cancelamento_" + CNPJPrestador.Trim() + "\">";
                msgDados += "<IdentificacaoNfse>";
                msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!string.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                // Here, as in every later branch, CodigoMunicipio comes from cMunicipio and not
                // from the codigoMunicipio parameter.
                msgDados += "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados += "</IdentificacaoNfse>";
                if (!string.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados += "</InfPedidoCancelamento>";
                msgDados += "</Pedido>";
                msgDados += "</CancelarNfseEnvio>";

                SAux = "<nfse:CancelarNfseRequest xmlns=\"http://nfse.abrasf.org.br\">";
                // xmlns="" puts nfseCabecMsg and nfseDadosMsg in no namespace, even though their
                // parent sets a default namespace. The header and request are wrapped in CDATA so
                // they travel as text content rather than as child elements.
                SAux += "<nfseCabecMsg xmlns=\"\"><![CDATA[" + CAB + "]]></nfseCabecMsg>";
                SAux += "<nfseDadosMsg xmlns=\"\"><![CDATA[" + msgDados + "]]></nfseDadosMsg>";
                SAux += "</nfse:CancelarNfseRequest>";

                // Unlike the branch above, the header slot is filled, so the security block
                // appears inside the envelope's Header.
                SoapMsgTx = string.Format(msgCab, msgHeader, SAux);

                try
                {
                    SoapMsgRx = chamaWSHTTP2(TimeOut, SoapMsgTx, URL, SOAPAction, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = string.Format(M5020, e.Message);
                    cResultado = 5020;
                }

                // Empty-namespace declarations are stripped from the reply text before outputXML
                // is searched, so the extracted XML carries no xmlns="" attributes.
                XmlRetorno = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);
                nfseCancelamento = pegaNfseCancelamento(XmlRetorno);
                dataHoraCancelamento = pegaDataHoraCancelamento(XmlRetorno);

                return XmlRetorno;
            }
            // ======================================================
            // SUPERNOVA
            // ======================================================
            //
            else if (TabMunSuperNova.IndexOf(cMunicipio) > 0)
            {
                // Valida informação do Certificado
                //
                if (string.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = string.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }

                nomeCertificado = nomeCertificado.Trim();
                // The credential string must start with "SENHA|" and have at least three
                // pipe-separated parts, such as "SENHA|u|p". A wrong prefix gives 5412 and too few
                // parts gives 5407.
                if (!(nomeCertificado.StartsWith("SENHA|")))
                {
                    msgResultado = string.Format(M5412, nomeCertificado);
                    cResultado = 5412;
                    return "";
                }
                else
                {
                    try
                    {
                        string[] aux = nomeCertificado.Split('|');
                        if (aux.Length < 3)
                        {
                            msgResultado = string.Format(M5407, nomeCertificado);
                            cResultado = 5407;
                            return "";
                        }

                        string Usuario = aux[1].Trim();
                        string Senha = aux[2].Trim();
                    }
                    catch (Exception e)
                    {
                        msgResultado = string.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + e.Message + "]");
                        cResultado = 5406;
                        return "";
                    }
                }

                //
                // Monta a mensagem XML que forma o campo RPS
                //
                CAB = "";

                // Monta o xml que será gerado/assinado
                msgDados = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                // This request is built unsigned and keeps its XML declaration. It is passed whole
                // as the proxy's single argument, and CAB is cleared and not sent.
                msgDados += "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<Pedido>";
                msgDados += "<InfPedidoCancelamento Id=\"Cancelamento_" + CNPJPrestador.Trim() + "\">";
                msgDados += "<IdentificacaoNfse>";
                msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!string.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados += "</IdentificacaoNfse>";
                if (!string.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados += "</InfPedidoCancelamento>";
                msgDados += "</Pedido>";
                msgDados += "</CancelarNfseEnvio>";

                // This branch and the other proxy-class branches call a generated client instead
                // of hand-building the envelope, so SoapMsgTx and SoapMsgRx stay "". The endpoint
                // from SelURL_v2 replaces the client's built-in address.
                NFSe_Util.WSSuperNova.IuWebServiceIssDigitalservice ws = new WSSuperNova.IuWebServiceIssDigitalservice();

                ws.Url = URL;
                if (!string.IsNullOrEmpty(proxy))
                {
                    // The second WebProxy argument makes local addresses bypass the proxy.
                    // Credentials are attached only when usuario is non-empty, and senha may still
                    // be empty then.
                    WebProxy wp = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = wp;
                }
                // Int32.Parse runs outside the try block, so a TimeOut that is not an integer
                // string throws FormatException out of this method instead of becoming a result
                // code.
                ws.Timeout = Int32.Parse(TimeOut);
                // ServicePointManager settings are static and shared by every request in the
                // process. Removing ignoreCertCallback before the conditional add stops repeated
                // calls from stacking copies of the handler. A later call with ValidaCertServidor
                // true removes the copy this call added.
                ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                if (!ValidaCertServidor) ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                // Assigning the property replaces the whole set of enabled protocols, so after
                // this line the process offers only TLS 1.2 until something else changes it.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    // A null or empty reply becomes "" and is reported as 5018. Any other text is
                    // reported as 5000 without being inspected; errors reported inside the reply
                    // reach the caller only through listaMensagemRetorno.
                    XmlRetorno = ws.CancelarNfse(msgDados);
                    if (string.IsNullOrEmpty(XmlRetorno))
                    {
                        XmlRetorno = "";
                        msgResultado = string.Format(M5018, XmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }

                }
                catch (TimeoutException e)
                {
                    // C# requires the more specific catch clauses to come before the general
                    // Exception clause. Timeouts map to 5015 with the configured TimeOut text, and
                    // cryptographic failures map to 5016.
                    msgResultado = string.Format(M5015, TimeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    // Any other exception goes to trataConectividade, which sets cResultado
                    // through its out parameter and returns the message.
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }

                // Trata retorno de erro
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);
                nfseCancelamento = pegaNfseCancelamento(XmlRetorno);
                dataHoraCancelamento = pegaDataHoraCancelamento(XmlRetorno);

                // When a catch fired, XmlRetorno is still the initial "", so the parsers above ran
                // on an empty string and the method returns "".
                return XmlRetorno;
            }
            // ======================================================
            // AGILI
            // ======================================================
            //
            else if (TabMunAgili.IndexOf(cMunicipio) > 0)
            {
                // strToken receives the text after "TOKEN|". For example "TOKEN|abc" gives "abc",
                // and "TOKEN|" gives "" because the split still produces two items. Plain "TOKEN"
                // lacks the pipe, so it gets 5413.
                string strToken = "";

                // Valida informação do Certificado
                //
                if (string.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = string.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }

                nomeCertificado = nomeCertificado.Trim();
                if ((nomeCertificado.StartsWith("TOKEN|")))
                {
                    try
                    {
                        string[] aux = nomeCertificado.Split('|');
                        if (aux.Length < 2)
                        {
                            msgResultado = string.Format(M5407, nomeCertificado);
                            cResultado = 5407;
                            return "";
                        }
                        strToken = aux[1].Trim();
                    }
                    catch (Exception e)
                    {
                        msgResultado = string.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + e.Message + "]");
                        cResultado = 5406;
                        return "";
                    }
                }
                else
                {
                    msgResultado = string.Format(M5413, nomeCertificado);
                    cResultado = 5413;
                    return "";
                }

                // Monta Cabeçalho
                //
                CAB = string.Format("<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());

                // Monta o xml que será gerado/assinado
                msgDados = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                // The request goes unsigned, with its XML declaration, and is passed to the proxy
                // next to CAB. CAB declares version 2.01 and carries versao in versaoDados.
                msgDados += "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados += "<Pedido>";
                msgDados += "<InfPedidoCancelamento Id=\"Cancelamento_" + CNPJPrestador.Trim() + "\">";
                msgDados += "<IdentificacaoNfse>";
                msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!string.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados += "</IdentificacaoNfse>";
                if (!string.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados += "</InfPedidoCancelamento>";
                msgDados += "</Pedido></CancelarNfseEnvio>";

                NFSe_Util.WSAgili.ServicoNFSe ws = new WSAgili.ServicoNFSe();
                NFSe_Util.WSAgili.Token header = new WSAgili.Token();
                // The Token object holds the key taken from the credential string and is attached
                // to the client through TokenValue before the call.
                header.Chave = strToken;

                ws.TokenValue = header;

                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = wp;
                }
                ws.Timeout = Int32.Parse(TimeOut);
                ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                if (!ValidaCertServidor) ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    // Here the endpoint is assigned inside the try block, so an exception from
                    // setting it is handled like a call failure.
                    ws.Url = URL;
                    // CAB is the first argument and the request the second.
                    XmlRetorno = ws.CancelarNfse(CAB, msgDados);
                    if (string.IsNullOrEmpty(XmlRetorno))
                    {
                        XmlRetorno = "";
                        msgResultado = string.Format(M5018, XmlRetorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = string.Format(M5000);
                        cResultado = 5000;
                    }

                }
                catch (TimeoutException e)
                {
                    msgResultado = string.Format(M5015, TimeOut.ToString(), e.Message);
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

                // Trata retorno de erro
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);
                nfseCancelamento = pegaNfseCancelamento(XmlRetorno);
                dataHoraCancelamento = pegaDataHoraCancelamento(XmlRetorno);

                return XmlRetorno;
            }
            else
            {
                // ======================================================
                // REGRA ANTIGA
                // ======================================================
                //
                X509Certificate2 ObjX509Certificate2 = new X509Certificate2();
                // The "[SEM_CERTIFICADO]" value skips the certificate lookup, leaving
                // ObjX509Certificate2 as the empty instance created above. Otherwise buscaCertNome
                // may rewrite nomeCertificado through ref and fills the certificate object that
                // later branches attach or pass on.
                if (nomeCertificado != "[SEM_CERTIFICADO]")
                {
                    // Valida informação do Certificado
                    //
                    cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref ObjX509Certificate2);
                    // Only codes above 1 abort, so buscaCertNome results 0 and 1 both let the
                    // municipality branches run.
                    if (cResultado > 1)
                    {
                        return "";
                    }
                }

                // ======================================================
                // COPLAN
                // ======================================================
                //
                if (TabMunCoplan.IndexOf(cMunicipio) > 0)
                {
                    // CAB fixes the version attribute at 2.00, while versaoDados takes the
                    // caller's versao.
                    CAB = "<cabecalho versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                    // Monta o xml que será gerado/assinado
                    msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                    // From this branch on, most Ids are "Id" plus the trimmed invoice number; for
                    // example numeroNFSe " 123 " gives Id "Id123". The signature references
                    // whatever value is written here.
                    msgDados += "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                    msgDados += "<IdentificacaoNfse>";
                    msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                    if (CNPJPrestador.Trim().Length == 14)
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                    msgDados += "</IdentificacaoNfse>";
                    if (!string.IsNullOrEmpty(codigoCancelamento))
                    {
                        msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    }
                    msgDados += "</InfPedidoCancelamento>";
                    msgDados += "</Pedido>";

                    // Signing happens before the namespace move and wrapping, so the signature
                    // covers only the Pedido content built above.
                    string assinCanc = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300) return "";

                    msgDados = assinCanc.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");

                    msgDados = "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + msgDados + "</CancelarNfseEnvio>";


                    // Monta SOAP de Envio
                    //
                    string SoapMsg = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\"><soapenv:Header/><soapenv:Body><nfse:CancelarNfseRequest><nfseCabecMsg>{0}</nfseCabecMsg><nfseDadosMsg>{1}</nfseDadosMsg></nfse:CancelarNfseRequest></soapenv:Body></soapenv:Envelope>";

                    // Both the header and the signed request pass through trataEscape before being
                    // placed as element text. The other hand-built branches below either use
                    // trataEscape the same way or wrap their content in CDATA.
                    SoapMsgTx = string.Format(SoapMsg, trataEscape(CAB), trataEscape(msgDados));

                    try
                    {
                        // No client certificate is passed to this call; in this branch the
                        // certificate is used only for signing.
                        SoapMsgRx = chamaWSHTTP2(TimeOut, SoapMsgTx, URL, SOAPAction, proxy, usuario, senha, out cResultado, out msgResultado);
                    }
                    catch (Exception e)
                    {
                        msgResultado = string.Format(M5020, e.Message);
                        cResultado = 5020;
                    }

                    // Trata retorno de Sucesso
                    XmlRetorno = extraiRespostaTXT(SoapMsgRx, "outputXML");

                    // Trata retorno de erro
                    listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);
                    // All three parsers read the outputXML content extracted from the reply, so an
                    // unexpected reply shape affects all three outputs together.
                    nfseCancelamento = pegaNfseCancelamento(XmlRetorno);
                    dataHoraCancelamento = pegaDataHoraCancelamento(XmlRetorno);

                    return XmlRetorno;

                }
                else if (TabMunfintelISS.IndexOf(cMunicipio) > 0)
                {

                    // This branch uses a municipality-specific schema namespace instead of the
                    // common one. That namespace appears on Pedido, in the Replace below and on
                    // the wrapper, and all three strings must stay identical for the move to take
                    // place.
                    CAB = "<cabecalho versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";
                    // Monta o xml que será gerado/assinado
                    msgDados = "<Pedido xmlns=\"http://iss.pontagrossa.pr.gov.br/Arquivos/nfse.xsd\">";
                    msgDados += "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                    msgDados += "<IdentificacaoNfse>";
                    msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                    if (CNPJPrestador.Trim().Length == 14)
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                    }

                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                    msgDados += "</IdentificacaoNfse>";
                    if (!string.IsNullOrEmpty(codigoCancelamento))
                    {
                        msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    }

                    msgDados += "</InfPedidoCancelamento>";
                    msgDados += "</Pedido>";

                    string assinCanc = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300) return "";

                    // If this literal drifts from the one used when building Pedido, Replace finds
                    // nothing and the namespace stays on Pedido.
                    msgDados = assinCanc.Replace("<Pedido xmlns=\"http://iss.pontagrossa.pr.gov.br/Arquivos/nfse.xsd\">", "<Pedido>");

                    msgDados = "<CancelarNfseEnvio xmlns=\"http://iss.pontagrossa.pr.gov.br/Arquivos/nfse.xsd\">" + msgDados + "</CancelarNfseEnvio>";

                    string SoapMsg = "<soapenv:Envelope xmlns:soapenv=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:iss=\"https://iss.pontagrossa.pr.gov.br\"><soapenv:Header/><soapenv:Body><iss:CancelarNfse><iss:cabecalho>{0}</iss:cabecalho><iss:xml>{1}</iss:xml></iss:CancelarNfse></soapenv:Body></soapenv:Envelope>";

                    // The envelope uses the SOAP 1.2 namespace, which is why this branch calls
                    // chamaWSSOAP12 below instead of chamaWSHTTP2.
                    SoapMsgTx = string.Format(SoapMsg, trataEscape(CAB), trataEscape(msgDados));

                    try
                    {
                        // This helper also receives the client certificate, unlike the
                        // certificate-less HTTP calls in the branches above.
                        SoapMsgRx = chamaWSSOAP12(TimeOut, SoapMsgTx, URL, SOAPAction, ObjX509Certificate2, proxy, usuario, senha, out cResultado, out msgResultado);
                    }
                    catch (Exception e)
                    {
                        msgResultado = string.Format(M5020, e.Message);
                        cResultado = 5020;
                    }

                    // Trata retorno de Sucesso
                    XmlRetorno = extraiRespostaTXT(SoapMsgRx, "CancelarNfseResult");

                    // Trata retorno de erro
                    listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);
                    nfseCancelamento = pegaNfseCancelamento(XmlRetorno);
                    dataHoraCancelamento = pegaDataHoraCancelamento(XmlRetorno);

                    return XmlRetorno;

                }
                else if (TabMunLINK3.IndexOf(cMunicipio) > 0)
                {

                    // Monta o xml que será gerado/assinado
                    msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                    // No CAB is built here; the envelope below has a single slot, arg0, for the
                    // escaped signed request.
                    msgDados += "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                    msgDados += "<IdentificacaoNfse>";
                    msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                    if (CNPJPrestador.Trim().Length == 14)
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                    msgDados += "</IdentificacaoNfse>";
                    if (!string.IsNullOrEmpty(codigoCancelamento))
                    {
                        msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    }
                    msgDados += "</InfPedidoCancelamento>";
                    msgDados += "</Pedido>";

                    string assinCanc = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300) return "";

                    msgDados = assinCanc.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");

                    msgDados = "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + msgDados + "</CancelarNfseEnvio>";

                    // Monta SOAP de Envio
                    //
                    string SoapMsg = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:impl=\"http://impl.nfse.services.l3grp.link3.com.br/\"><soapenv:Header/><soapenv:Body><impl:cancelarNfse><arg0>{0}</arg0></impl:cancelarNfse></soapenv:Body></soapenv:Envelope>";

                    // The format string has only {0}, so only the request is inserted.
                    SoapMsgTx = string.Format(SoapMsg, trataEscape(msgDados));

                    try
                    {
                        SoapMsgRx = chamaWSHTTP2(TimeOut, SoapMsgTx, URL, SOAPAction, proxy, usuario, senha, out cResultado, out msgResultado);
                    }
                    catch (Exception e)
                    {
                        msgResultado = string.Format(M5020, e.Message);
                        cResultado = 5020;
                    }

                    // Trata retorno de Sucesso
                    XmlRetorno = extraiRespostaTXT(SoapMsgRx, "return");

                    // Trata retorno de erro
                    listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);
                    // The payload is read from the return element, so the three parsers work on
                    // that extracted text.
                    nfseCancelamento = pegaNfseCancelamento(XmlRetorno);
                    dataHoraCancelamento = pegaDataHoraCancelamento(XmlRetorno);

                    return XmlRetorno;
                }
                else if (cMunicipio == "5101803") // BARRA DO GARCAS - MT
                {

                    // Only this one municipality code selects this branch, compared with ==,
                    // unlike the table lookups elsewhere.
                    CAB = "<cabecalho versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                    // Monta o xml que será gerado/assinado
                    msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">";
                    msgDados += "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                    msgDados += "<IdentificacaoNfse>";
                    msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                    if (CNPJPrestador.Trim().Length == 14)
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                    }

                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                    msgDados += "</IdentificacaoNfse>";
                    if (!string.IsNullOrEmpty(codigoCancelamento))
                    {
                        msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    }
                    msgDados += "</InfPedidoCancelamento>";
                    msgDados += "</Pedido>";

                    string assinCanc = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300) return "";

                    // The Replace literal must match the namespace written on Pedido above for the
                    // move to happen.
                    msgDados = assinCanc.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">", "<Pedido>");

                    // XML names are case-sensitive, so Cancelarnfseenvio here and
                    // Cancelarnfseresposta below are different names from the CancelarNfseEnvio
                    // and CancelarNfseResposta used in other branches.
                    msgDados = "<Cancelarnfseenvio xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\">" + msgDados + "</Cancelarnfseenvio>";

                    // Monta SOAP de Envio
                    //
                    CAB = "<cabecalho versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                    // The body element declares its own default namespace, and the request is
                    // placed inside it as escaped text.
                    string SoapMsg = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" " +
                        "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" " +
                        "xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\" " +
                        "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><SOAP-ENV:Header/>" +
                        "<SOAP-ENV:Body>" +
                            "<nfse_barradogarcas.CANCELARNFSE  xmlns=\"NFSE_BarradoGarcas\">{0}</nfse_barradogarcas.CANCELARNFSE>" +
                        "</SOAP-ENV:Body>" +
                    "</SOAP-ENV:Envelope>";

                    // The signed request passes through eliminaDecXML before escaping, and the {0}
                    // slot is its only insertion.
                    SoapMsgTx = string.Format(SoapMsg, trataEscape(eliminaDecXML(msgDados)));

                    try
                    {
                        SoapMsgRx = chamaWSHTTP2(TimeOut, SoapMsgTx, URL, SOAPAction, proxy, usuario, senha, out cResultado, out msgResultado);
                    }
                    catch (Exception e)
                    {
                        msgResultado = string.Format(M5020, e.Message);
                        cResultado = 5020;
                    }

                    // Trata retorno de Sucesso
                    XmlRetorno = extraiRespostaTXT(SoapMsgRx, "Cancelarnfseresposta");

                    // Trata retorno de erro
                    listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);

                    // This branch sets only listaMensagemRetorno, so nfseCancelamento and
                    // dataHoraCancelamento keep the "" assigned at the top of the method.
                    return XmlRetorno;
                }
                else if (TabMunDigiFred.IndexOf(cMunicipio) > 0)
                {
                    // CAB here includes an XML declaration and declares the common schema
                    // namespace. It is inserted unescaped inside CDATA.
                    CAB = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                    // Conforme manual [SOAP msgDadosHeader] --> <nfseCabecMsg>[XML" Assinado]</nfseCabecMsg>

                    string SoapMsg = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
                    // The template is built before the request, with {0} and {1} placed inside
                    // CDATA sections that are filled by string.Format further down.
                    SoapMsg += "<soapenv:Header/>";
                    SoapMsg += "<soapenv:Body>";
                    SoapMsg += "<nfse:CancelarNfseRequest>";
                    SoapMsg += "<nfseCabecMsg><![CDATA[{0}]]></nfseCabecMsg>";
                    SoapMsg += "<nfseDadosMsg><![CDATA[{1}]]></nfseDadosMsg>";
                    SoapMsg += "</nfse:CancelarNfseRequest>";
                    SoapMsg += "</soapenv:Body>";
                    SoapMsg += "</soapenv:Envelope>";

                    // Monta o xml que será gerado/assinado
                    msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                    msgDados += "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                    msgDados += "<IdentificacaoNfse>";
                    msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                    if (CNPJPrestador.Trim().Length == 14)
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                    msgDados += "</IdentificacaoNfse>";
                    if (!string.IsNullOrEmpty(codigoCancelamento))
                    {
                        msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    }
                    msgDados += "</InfPedidoCancelamento>";
                    msgDados += "</Pedido>";

                    string assinCanc = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300) return "";

                    msgDados = assinCanc.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");

                    msgDados = "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + msgDados + "</CancelarNfseEnvio>";

                    // CAB and the signed request go in raw; the surrounding CDATA keeps their
                    // markup as text.
                    SoapMsgTx = string.Format(SoapMsg, CAB, msgDados);

                    try
                    {
                        // The call uses no client certificate; the certificate only signs the
                        // request.
                        SoapMsgRx = chamaWSHTTP2(TimeOut, SoapMsgTx, URL, SOAPAction, proxy, usuario, senha, out cResultado, out msgResultado);
                    }
                    catch (Exception e)
                    {
                        msgResultado = string.Format(M5020, e.Message);
                        cResultado = 5020;
                    }

                    // Trata retorno de Sucesso
                    XmlRetorno = extraiRespostaTXT(SoapMsgRx, "outputXML");

                    // Trata retorno de erro
                    listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);
                    nfseCancelamento = pegaNfseCancelamento(XmlRetorno);
                    dataHoraCancelamento = pegaDataHoraCancelamento(XmlRetorno);

                    return XmlRetorno;

                }
                // ======================================================
                // ABASE
                // ======================================================
                //
                else if (TabMunISSe.IndexOf(cMunicipio) > 0)
                {
                    // Monta o xml que será gerado/assinado
                    msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                    // This branch also signs InfPedidoCancelamento with an Id built from the
                    // invoice number, then sends the request through one of two generated clients
                    // chosen by environment.
                    msgDados += "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                    msgDados += "<IdentificacaoNfse>";
                    msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                    if (CNPJPrestador.Trim().Length == 14)
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                    }

                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                    msgDados += "</IdentificacaoNfse>";
                    if (!string.IsNullOrEmpty(codigoCancelamento))
                    {
                        msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    }
                    msgDados += "</InfPedidoCancelamento>";
                    msgDados += "</Pedido>";

                    string assinCanc = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300) return "";

                    msgDados = assinCanc.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");

                    msgDados = "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + msgDados + "</CancelarNfseEnvio>";

                    // Monta SOAP de Envio
                    //
                    if (tipoAmbiente == 1) // 1 - Produção
                    {
                        // Only tipoAmbiente 1 uses this client. Any other value, not just 2, uses
                        // the test-environment client in the else branch.
                        NFSe_Util.WSMaringa.NfseServicesService ws = new WSMaringa.NfseServicesService();
                        ws.Url = URL;
                        // The certificate found by buscaCertNome is attached as a client
                        // certificate for the connection, in addition to its use in signing.
                        ws.ClientCertificates.Add(ObjX509Certificate2);
                        if (!string.IsNullOrEmpty(proxy))
                        {
                            WebProxy wp = new WebProxy(proxy, true);
                            if (!string.IsNullOrEmpty(usuario))
                            {
                                wp.Credentials = new NetworkCredential(usuario, senha);
                            }
                            ws.Proxy = wp;
                        }
                        ws.Timeout = Int32.Parse(TimeOut);
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        if (!ValidaCertServidor) ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        // Expect100Continue is another process-wide setting: HTTP requests from
                        // this process send an Expect: 100-continue header and wait for the server
                        // before sending the body.
                        ServicePointManager.Expect100Continue = true;
                        try
                        {
                            XmlRetorno = ws.CancelarNfse(msgDados);
                            if (string.IsNullOrEmpty(XmlRetorno))
                            {
                                XmlRetorno = "";
                                msgResultado = string.Format(M5018, XmlRetorno);
                                cResultado = 5018;
                            }
                            else
                            {
                                msgResultado = string.Format(M5000);
                                cResultado = 5000;
                            }

                        }
                        catch (TimeoutException e)
                        {
                            msgResultado = string.Format(M5015, TimeOut.ToString(), e.Message);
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

                    }
                    else
                    {
                        // 2 - Homologação
                        //
                        NFSe_Util.WSMaringaTeste.NfseServicesService ws = new WSMaringaTeste.NfseServicesService();
                        // This path repeats the production path step for step; only the generated
                        // client type differs.
                        ws.Url = URL;
                        ws.ClientCertificates.Add(ObjX509Certificate2);
                        if (!string.IsNullOrEmpty(proxy))
                        {
                            WebProxy wp = new WebProxy(proxy, true);
                            if (!string.IsNullOrEmpty(usuario))
                            {
                                wp.Credentials = new NetworkCredential(usuario, senha);
                            }
                            ws.Proxy = wp;
                        }
                        ws.Timeout = Int32.Parse(TimeOut);
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                        if (!ValidaCertServidor) ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        ServicePointManager.Expect100Continue = true;
                        try
                        {
                            XmlRetorno = ws.CancelarNfse(msgDados);
                            if (string.IsNullOrEmpty(XmlRetorno))
                            {
                                XmlRetorno = "";
                                msgResultado = string.Format(M5018, XmlRetorno);
                                cResultado = 5018;
                            }
                            else
                            {
                                msgResultado = string.Format(M5000);
                                cResultado = 5000;
                            }

                        }
                        catch (TimeoutException e)
                        {
                            msgResultado = string.Format(M5015, TimeOut.ToString(), e.Message);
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
                    }

                    // Trata retorno de erro
                    listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);
                    // XmlRetorno is "" here whenever either client threw, so the parsers run on an
                    // empty string in that case.
                    nfseCancelamento = pegaNfseCancelamento(XmlRetorno);
                    dataHoraCancelamento = pegaDataHoraCancelamento(XmlRetorno);

                    return XmlRetorno;

                }
                else if (TabMunSistemas4R.IndexOf(cMunicipio) > 0)
                {

                    // Monta o xml que será gerado/assinado
                    msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                    // The request is built, signed, moved into CancelarNfseEnvio and sent without
                    // a CAB.
                    msgDados += "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                    msgDados += "<IdentificacaoNfse>";
                    msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                    if (CNPJPrestador.Trim().Length == 14)
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                    }

                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                    msgDados += "</IdentificacaoNfse>";
                    if (!string.IsNullOrEmpty(codigoCancelamento))
                    {
                        msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    }
                    msgDados += "</InfPedidoCancelamento>";
                    msgDados += "</Pedido>";

                    string assinCanc = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300) return "";

                    msgDados = assinCanc.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");

                    msgDados = "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + msgDados + "</CancelarNfseEnvio>";

                    // Monta SOAP de Envio
                    //
                    NFSe_Util.WS4RCancelarNfse.CancelarNfse ws = new WS4RCancelarNfse.CancelarNfse();
                    // The endpoint comes from SelURL_v2, and the certificate from buscaCertNome is
                    // attached to the connection.
                    ws.Url = URL;
                    ws.ClientCertificates.Add(ObjX509Certificate2);
                    if (!string.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new NetworkCredential(usuario, senha);
                        }
                        ws.Proxy = wp;
                    }
                    ws.Timeout = Int32.Parse(TimeOut);
                    ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    if (!ValidaCertServidor) ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        // Execute takes only the wrapped request; nothing else goes with it.
                        XmlRetorno = ws.Execute(msgDados);
                        if (string.IsNullOrEmpty(XmlRetorno))
                        {
                            XmlRetorno = "";
                            msgResultado = string.Format(M5018, XmlRetorno);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }

                    }
                    catch (TimeoutException e)
                    {
                        msgResultado = string.Format(M5015, TimeOut.ToString(), e.Message);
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

                    // Trata retorno de erro
                    listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);
                    nfseCancelamento = pegaNfseCancelamento(XmlRetorno);
                    dataHoraCancelamento = pegaDataHoraCancelamento(XmlRetorno);

                    return XmlRetorno;
                }
                else if (TabGovDigital.IndexOf(cMunicipio) > 0)
                {
                    msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                    // This is the same signed structure as the other signed branches, with the Id
                    // taken from the invoice number.
                    msgDados += "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                    msgDados += "<IdentificacaoNfse>";
                    msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                    if (CNPJPrestador.Trim().Length == 14)
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                    msgDados += "</IdentificacaoNfse>";
                    if (!string.IsNullOrEmpty(codigoCancelamento))
                    {
                        msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    }
                    msgDados += "</InfPedidoCancelamento>";
                    msgDados += "</Pedido>";

                    string assinCanc = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300) return "";

                    msgDados = assinCanc.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");

                    msgDados = "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + msgDados + "</CancelarNfseEnvio>";

                    // Monta SOAP de Envio
                    //

                    NFSe_Util.WSGovDigital.NfseServiceImplPocosService ws = new WSGovDigital.NfseServiceImplPocosService();
                    // The client certificate is added before the Url is set. Both are plain
                    // property changes made before the call, so their order does not matter.
                    ws.ClientCertificates.Add(ObjX509Certificate2);
                    ws.Url = URL;
                    if (!string.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new NetworkCredential(usuario, senha);
                        }
                        ws.Proxy = wp;
                    }
                    ws.Timeout = Int32.Parse(TimeOut);
                    ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    if (!ValidaCertServidor) ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        // CAB is built inside the try block, with an XML declaration and version
                        // 2.01, and goes as the first argument of the call.
                        CAB = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                        XmlRetorno = ws.CancelarNfse(CAB, msgDados);
                        if (string.IsNullOrEmpty(XmlRetorno))
                        {
                            XmlRetorno = "";
                            msgResultado = string.Format(M5018, XmlRetorno);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }

                    }
                    catch (TimeoutException e)
                    {
                        msgResultado = string.Format(M5015, TimeOut.ToString(), e.Message);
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

                    // Trata retorno de erro
                    listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);
                    nfseCancelamento = pegaNfseCancelamento(XmlRetorno);
                    dataHoraCancelamento = pegaDataHoraCancelamento(XmlRetorno);

                    return XmlRetorno;

                }
                else if (TabMunTECNOS.IndexOf(cMunicipio) > 0)
                {
                    // For example, a 14-digit CNPJ with numeroNFSe "123" gives "R2", the 14
                    // digits, then "0000000000000123": 32 characters. PadLeft only pads, so a
                    // number longer than 16 characters is kept whole and the Id grows.
                    string IdDPS = "R2" + CNPJPrestador.Trim() + numeroNFSe.Trim().PadLeft(16, '0');

                    // This header ignores versao and fixes both the version attribute and
                    // versaoDados at 20.01, under a provider-specific namespace.
                    CAB = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + "<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" versao=\"20.01\" xmlns=\"http://www.nfse-tecnos.com.br/nfse.xsd\"><versaoDados>20.01</versaoDados></cabecalho>";

                    // Monta o xml que será gerado/assinado
                    msgDados = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                    // The Id built above replaces the "Id"+number form used in the other branches.
                    msgDados += "<InfPedidoCancelamento Id=\"" + IdDPS + "\">";
                    msgDados += "<IdentificacaoNfse>";
                    msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                    if (CNPJPrestador.Trim().Length == 14)
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                    msgDados += "</IdentificacaoNfse>";
                    if (!string.IsNullOrEmpty(codigoCancelamento))
                    {
                        // A code longer than one character is split: the first character becomes
                        // CodigoCancelamento and the rest MotivoCancelamento. For example
                        // "2Duplicate" gives code "2" and reason "Duplicate". Only the
                        // one-character path trims, so leading spaces stay in the split path.
                        if (codigoCancelamento.Length > 1)
                        {
                            msgDados += "<CodigoCancelamento>" + codigoCancelamento.Substring(0, 1) + "</CodigoCancelamento>";
                            msgDados += "<MotivoCancelamento>" + codigoCancelamento.Substring(1) + "</MotivoCancelamento>";
                        }
                        else
                        {
                            msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                        }
                    }
                    msgDados += "</InfPedidoCancelamento>";
                    msgDados += "</Pedido>";

                    string assinCanc = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300) return "";

                    // Remove a declaração XML
                    msgDados = assinCanc.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");

                    // The Replace above works only when the signed text still begins with exactly
                    // that declaration and tag; otherwise the declaration and namespace remain
                    // inside the wrapper.
                    msgDados = "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + msgDados + "</CancelarNfseEnvio>";

                    // Monta SOAP de Envio
                    //
                    NFSe_Util.WSTecnosCancelarNfse.CancelamentoNFSe ws = new WSTecnosCancelarNfse.CancelamentoNFSe();
                    ws.Url = URL;
                    // The certificate is attached only when a lookup actually ran, matching the
                    // sentinel check made before the branch chain.
                    if (nomeCertificado != "[SEM_CERTIFICADO]")
                    {
                        ws.ClientCertificates.Add(ObjX509Certificate2);
                    }
                    if (!string.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new NetworkCredential(usuario, senha);
                        }
                        ws.Proxy = wp;
                    }
                    ws.Timeout = Int32.Parse(TimeOut);
                    ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    if (!ValidaCertServidor) ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        // This client takes the request first and CAB second, the reverse of the
                        // other two-argument clients in this method.
                        XmlRetorno = ws.mCancelamentoNFSe(msgDados, CAB);
                        if (string.IsNullOrEmpty(XmlRetorno))
                        {
                            XmlRetorno = "";
                            msgResultado = string.Format(M5018, XmlRetorno);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }

                    }
                    catch (TimeoutException e)
                    {
                        msgResultado = string.Format(M5015, TimeOut.ToString(), e.Message);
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

                    // Trata retorno de erro
                    listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);
                    nfseCancelamento = pegaNfseCancelamento(XmlRetorno);
                    dataHoraCancelamento = pegaDataHoraCancelamento(XmlRetorno);

                    return XmlRetorno;
                }
                else if (TabMunJP.IndexOf(cMunicipio) > 0)
                {
                    // CAB includes an XML declaration and fixes version 2.02, while versaoDados
                    // takes versao.
                    CAB = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                    // Monta o xml que será gerado/assinado
                    msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                    msgDados += "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                    msgDados += "<IdentificacaoNfse>";
                    msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                    if (CNPJPrestador.Trim().Length == 14)
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                    msgDados += "</IdentificacaoNfse>";
                    if (!string.IsNullOrEmpty(codigoCancelamento))
                    {
                        msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    }
                    msgDados += "</InfPedidoCancelamento>";
                    msgDados += "</Pedido>";

                    string assinCanc = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300) return "";

                    msgDados = assinCanc.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");

                    msgDados = "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + msgDados + "</CancelarNfseEnvio>";

                    // Monta SOAP de Envio
                    //
                    NFSe_Util.WSJPessoa.NfseWSService ws = new WSJPessoa.NfseWSService();
                    // The endpoint and client certificate are set the same way as in the other
                    // proxy-class branches.
                    ws.Url = URL;
                    ws.ClientCertificates.Add(ObjX509Certificate2);
                    if (!string.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new NetworkCredential(usuario, senha);
                        }
                        ws.Proxy = wp;
                    }
                    ws.Timeout = Int32.Parse(TimeOut);
                    ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    if (!ValidaCertServidor) ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        XmlRetorno = ws.CancelarNfse(CAB, msgDados);
                        if (string.IsNullOrEmpty(XmlRetorno))
                        {
                            XmlRetorno = "";
                            msgResultado = string.Format(M5018, XmlRetorno);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }

                    }
                    catch (TimeoutException e)
                    {
                        msgResultado = string.Format(M5015, TimeOut.ToString(), e.Message);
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

                    // Trata retorno de erro
                    listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);
                    nfseCancelamento = pegaNfseCancelamento(XmlRetorno);
                    dataHoraCancelamento = pegaDataHoraCancelamento(XmlRetorno);

                    return XmlRetorno;
                }
                else if (TabMunPortalFacil.IndexOf(cMunicipio) > 0)
                {

                    // Here the header, Pedido, the Replace and the wrapper all use a schema
                    // namespace specific to this provider, and all four occurrences must match.
                    CAB = "<cabecalho xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\" versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                    // Monta o xml que será gerado/assinado
                    msgDados = "<Pedido xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\">";
                    msgDados += "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                    msgDados += "<IdentificacaoNfse>";
                    msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                    if (CNPJPrestador.Trim().Length == 14)
                    {
                        // Cnpj or Cpf is written directly under IdentificacaoNfse, without the
                        // CpfCnpj wrapper that other branches use.
                        msgDados += "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                    }
                    else
                    {
                        msgDados += "<Cpf>" + CNPJPrestador.Trim() + "</Cpf>";
                    }
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                    msgDados += "</IdentificacaoNfse>";
                    if (!string.IsNullOrEmpty(codigoCancelamento))
                    {
                        msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    }

                    msgDados += "</InfPedidoCancelamento>";
                    msgDados += "</Pedido>";

                    // With the "[SEM_CERTIFICADO]" sentinel the request stays unsigned. The
                    // namespace move and wrapping below still run on the unsigned text.
                    string assinCanc = msgDados;
                    if (nomeCertificado != "[SEM_CERTIFICADO]")
                    {
                        assinCanc = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                        if (cResultado != 5300) return "";
                    }

                    msgDados = assinCanc.Replace("<Pedido xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\">", "<Pedido>");

                    msgDados = "<CancelarNfseEnvio xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\">" + msgDados + "</CancelarNfseEnvio>";

                    // Monta SOAP de Envio
                    //

                    NFSe_Util.WSPortalFacil.NfseWSService ws = new WSPortalFacil.NfseWSService();
                    ws.Url = URL;
                    // The certificate is attached only when a lookup ran, so an unsigned request
                    // also travels without a client certificate.
                    if (nomeCertificado != "[SEM_CERTIFICADO]")
                    {
                        ws.ClientCertificates.Add(ObjX509Certificate2);
                    }
                    if (!string.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new NetworkCredential(usuario, senha);
                        }
                        ws.Proxy = wp;
                    }
                    ws.Timeout = Int32.Parse(TimeOut);
                    ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    if (!ValidaCertServidor) ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        XmlRetorno = ws.CancelarNfse(CAB, msgDados);
                        if (string.IsNullOrEmpty(XmlRetorno))
                        {
                            XmlRetorno = "";
                            msgResultado = string.Format(M5018, XmlRetorno);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }

                    }
                    catch (TimeoutException e)
                    {
                        msgResultado = string.Format(M5015, TimeOut.ToString(), e.Message);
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

                    // Trata retorno de erro
                    listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);
                    nfseCancelamento = pegaNfseCancelamento(XmlRetorno);
                    dataHoraCancelamento = pegaDataHoraCancelamento(XmlRetorno);

                    return XmlRetorno;
                }
                else if (TabMuneReceita.IndexOf(cMunicipio) > 0)
                {

                    // CAB fixes version 2.02, carries an XML declaration and puts versao in
                    // versaoDados.
                    CAB = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                          "<cabecalho versao=\"2.02\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                          "<versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                    // Monta o xml que será gerado/assinado

                    msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                    // The Id is the fixed literal "PDD1", whatever the invoice number, so the
                    // signature reference is the same on every call.
                    msgDados += "<InfPedidoCancelamento Id=\"PDD1\">";
                    msgDados += "<IdentificacaoNfse>";
                    msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                    if (CNPJPrestador.Trim().Length == 14)
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                    msgDados += "</IdentificacaoNfse>";
                    if (!string.IsNullOrEmpty(codigoCancelamento))
                    {
                        msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    }
                    msgDados += "</InfPedidoCancelamento>";
                    msgDados += "</Pedido>";

                    string assinCanc = msgDados;

                    // The assignment above is replaced immediately by the signed text; only the
                    // 5300 check decides whether the branch continues.
                    assinCanc = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300) return "";

                    msgDados = assinCanc.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");

                    msgDados = "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + msgDados + "</CancelarNfseEnvio>";

                    // Monta SOAP de Envio
                    //
                    NFSe_Util.WSeReceita.NfseWebService ws = new WSeReceita.NfseWebService();
                    // The generated client gets the endpoint and client certificate, then the
                    // common proxy, timeout and TLS settings.
                    ws.Url = URL;
                    ws.ClientCertificates.Add(ObjX509Certificate2);
                    if (!string.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new NetworkCredential(usuario, senha);
                        }
                        ws.Proxy = wp;
                    }
                    ws.Timeout = Int32.Parse(TimeOut);
                    ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    if (!ValidaCertServidor) ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        XmlRetorno = ws.CancelarNfse(CAB, msgDados);
                        if (string.IsNullOrEmpty(XmlRetorno))
                        {
                            XmlRetorno = "";
                            msgResultado = string.Format(M5018, XmlRetorno);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }

                    }
                    catch (TimeoutException e)
                    {
                        msgResultado = string.Format(M5015, TimeOut.ToString(), e.Message);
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

                    // Trata retorno de erro
                    listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);
                    nfseCancelamento = pegaNfseCancelamento(XmlRetorno);
                    dataHoraCancelamento = pegaDataHoraCancelamento(XmlRetorno);

                    return XmlRetorno;
                }
                else if (TabMunWebISS_v2.IndexOf(cMunicipio) > 0)
                {
                    // CAB declares version 2.02 and is later placed inside CDATA along with the
                    // signed request.
                    CAB = "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                    // Monta o xml que será gerado/assinado
                    msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                    msgDados += "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                    msgDados += "<IdentificacaoNfse>";
                    msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                    if (CNPJPrestador.Trim().Length == 14)
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                    msgDados += "</IdentificacaoNfse>";
                    if (!string.IsNullOrEmpty(codigoCancelamento))
                    {
                        msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    }
                    msgDados += "</InfPedidoCancelamento>";
                    msgDados += "</Pedido>";

                    string assinCanc = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300) return "";

                    msgDados = assinCanc.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");

                    msgDados = "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + msgDados + "</CancelarNfseEnvio>";

                    // Monta SOAP de Envio
                    //
                    string SoapMsg = "";
                    SoapMsg += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
                    SoapMsg += "<soapenv:Header/>";
                    SoapMsg += "<soapenv:Body>";
                    SoapMsg += "<nfse:CancelarNfseRequest>";
                    // CAB and the request are concatenated directly into CDATA rather than through
                    // string.Format, so the SoapMsg text has no placeholders.
                    SoapMsg = SoapMsg + "<nfseCabecMsg><![CDATA[" + CAB + "]]></nfseCabecMsg>";
                    SoapMsg = SoapMsg + "<nfseDadosMsg><![CDATA[" + msgDados + "]]></nfseDadosMsg>";
                    SoapMsg += "</nfse:CancelarNfseRequest>";
                    SoapMsg += "</soapenv:Body>";
                    SoapMsg += "</soapenv:Envelope>";

                    SoapMsgTx = SoapMsg;

                    try
                    {
                        // chamaWSHTTPS2 is the only helper here that receives the client
                        // certificate together with the hand-built envelope.
                        SoapMsgRx = chamaWSHTTPS2(TimeOut, SoapMsgTx, URL, SOAPAction, ObjX509Certificate2, proxy, usuario, senha, out cResultado, out msgResultado);
                    }
                    catch (Exception e)
                    {
                        msgResultado = string.Format(M5020, e.Message);
                        cResultado = 5020;
                    }

                    // Trata retorno de Sucesso (Retirado outputXML e xmlns do XmlRetorno)
                    XmlRetorno = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");

                    // Trata retorno de erro
                    listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);
                    // The outputXML content, with empty-namespace declarations already removed,
                    // feeds all three parsers.
                    nfseCancelamento = pegaNfseCancelamento(XmlRetorno);
                    dataHoraCancelamento = pegaDataHoraCancelamento(XmlRetorno);

                    return XmlRetorno;
                }
                else if (TabMunAVMB.IndexOf(cMunicipio) > 0)
                {
                    // versao fills both the version attribute and versaoDados here, so a
                    // caller-supplied "2.02" shows up in both places.
                    CAB = "<cabecalho versao=\"" + versao.Trim() + "\" xmlns:dsig=\"http://www.w3.org/2000/09/xmldsig#\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                        "<versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                    // Monta o xml que será gerado/assinado
                    msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                    msgDados += "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                    msgDados += "<IdentificacaoNfse>";
                    msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                    if (CNPJPrestador.Trim().Length == 14)
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                    msgDados += "</IdentificacaoNfse>";
                    if (!string.IsNullOrEmpty(codigoCancelamento))
                    {
                        msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    }
                    msgDados += "</InfPedidoCancelamento>";
                    msgDados += "</Pedido>";

                    string assinCanc = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300) return "";

                    msgDados = assinCanc.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");

                    msgDados = "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + msgDados + "</CancelarNfseEnvio>";

                    // Monta SOAP de Envio
                    //
                    string SoapMsg = "";
                    // The envelope sets the service namespace as the default, so CancelarNfse and
                    // parameters inherit it. CAB and the request are inserted as raw child XML,
                    // not escaped or CDATA, so their own xmlns declarations override that default
                    // inside them.
                    SoapMsg += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns=\"http://nfse.abrasf.org.br\">";
                    SoapMsg += "<soapenv:Header/>";
                    SoapMsg += "<soapenv:Body>";
                    SoapMsg += "<CancelarNfse>";
                    SoapMsg += "<parameters>";
                    SoapMsg = SoapMsg + "<nfseCabecMsg>" + CAB + "</nfseCabecMsg>";
                    SoapMsg = SoapMsg + "<nfseDadosMsg>" + msgDados + "</nfseDadosMsg>";
                    SoapMsg += "</parameters>";
                    SoapMsg += "</CancelarNfse>";
                    SoapMsg += "</soapenv:Body>";
                    SoapMsg += "</soapenv:Envelope>";

                    SoapMsgTx = SoapMsg;

                    try
                    {
                        // chamaWSHTTPS3 receives the same arguments as the HTTPS helper used by
                        // the branch above.
                        SoapMsgRx = chamaWSHTTPS3(TimeOut, SoapMsgTx, URL, SOAPAction, ObjX509Certificate2, proxy, usuario, senha, out cResultado, out msgResultado);
                    }
                    catch (Exception e)
                    {
                        msgResultado = string.Format(M5020, e.Message);
                        cResultado = 5020;
                    }

                    // Trata retorno de Sucesso (Retirado outputXML e xmlns do XmlRetorno)
                    XmlRetorno = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");

                    // Trata retorno de erro
                    listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);
                    nfseCancelamento = pegaNfseCancelamento(XmlRetorno);
                    dataHoraCancelamento = pegaDataHoraCancelamento(XmlRetorno);

                    return XmlRetorno;
                }
                else if (TabMunTiplan_v2.IndexOf(cMunicipio) > 0)
                {
                    // versao fills both the version attribute and versaoDados, and the header
                    // carries an XML declaration.
                    CAB = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"" +
                            versao.Trim() + "\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

                    // Monta o xml que será gerado/assinado
                    msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                    msgDados += "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                    msgDados += "<IdentificacaoNfse>";
                    msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                    if (CNPJPrestador.Trim().Length == 14)
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                    msgDados += "</IdentificacaoNfse>";
                    if (!string.IsNullOrEmpty(codigoCancelamento))
                    {
                        msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    }
                    msgDados += "</InfPedidoCancelamento>";
                    msgDados += "</Pedido>";

                    string assinCanc = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300) return "";

                    msgDados = assinCanc.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");

                    msgDados = "<CancelarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + msgDados + "</CancelarNfseEnvio>";

                    // Monta SOAP de Envio
                    //
                    NFSe_Util.WSTiplanv2.NfseWSService ws = new WSTiplanv2.NfseWSService();
                    // The same client setup pattern is followed by a two-argument call taking CAB
                    // and the wrapped request.
                    ws.Url = URL;
                    ws.ClientCertificates.Add(ObjX509Certificate2);
                    if (!string.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new NetworkCredential(usuario, senha);
                        }
                        ws.Proxy = wp;
                    }
                    ws.Timeout = Int32.Parse(TimeOut);
                    ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    if (!ValidaCertServidor) ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        XmlRetorno = ws.CancelarNfse(CAB, msgDados);
                        if (string.IsNullOrEmpty(XmlRetorno))
                        {
                            XmlRetorno = "";
                            msgResultado = string.Format(M5018, XmlRetorno);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }

                    }
                    catch (TimeoutException e)
                    {
                        msgResultado = string.Format(M5015, TimeOut.ToString(), e.Message);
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

                    // Trata retorno de erro
                    listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);
                    nfseCancelamento = pegaNfseCancelamento(XmlRetorno);
                    dataHoraCancelamento = pegaDataHoraCancelamento(XmlRetorno);

                    return XmlRetorno;
                }
                else if ("[3202405-Guarapari/ES][3118601-Contagem/MG][3113404-Caratinga/MG][3511102-Catanduva/SP][3525201-Jarinu/SP][3504008-Assis/SP][3305505-Saquarema/RJ][4313375-Nova Santa Rita/RS][4201307-Araquari/SC][4310207-Ijui/RS][4205902-Gaspar/SC][4118501-Pato Branco/PR][4309407-Guapore/RS][3541505-Presidente Venceslau/SP][3530300-Mirassol/SP]".IndexOf(cMunicipio) > 0)
                {

                    // The branch is selected by searching for cMunicipio in the bracketed literal
                    // list; for example "3202405" is found at index 1, which passes the > 0 test.
                    // The CAB string built here is not passed to the client below, which takes its
                    // version values from the Cabecalho object.
                    CAB = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"" + versao.Trim() + "\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";



                    // Monta o xml que será gerado/assinado
                    msgDados = "<Pedido>";
                    // Pedido is written without any namespace, so after signing it is wrapped as
                    // is and no Replace is needed.
                    msgDados += "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                    msgDados += "<IdentificacaoNfse>";
                    msgDados += "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                    if (CNPJPrestador.Trim().Length == 14)
                    {
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                    }
                    else
                    {
                        msgDados += "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                    }
                    if (!string.IsNullOrEmpty(IMPrestador))
                    {
                        msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                    }
                    msgDados += "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                    msgDados += "</IdentificacaoNfse>";
                    if (!string.IsNullOrEmpty(codigoCancelamento))
                    {
                        msgDados += "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                    }
                    msgDados += "</InfPedidoCancelamento>";
                    msgDados += "</Pedido>";

                    string assinCanc = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300) return "";

                    // The wrapper has no namespace either, matching the unqualified Pedido inside
                    // it.
                    msgDados = "<CancelarNfseEnvio>" + assinCanc + "</CancelarNfseEnvio>";

                    // Both version fields of the header object get the trimmed versao. The object
                    // is attached to the client before the call.
                    NFSe_Util.WSPronin203.Cabecalho cabec = new WSPronin203.Cabecalho();
                    cabec.versao = versao.Trim();
                    cabec.versaoDados = versao.Trim();

                    // Monta SOAP de Envio
                    //
                    NFSe_Util.WSPronin203.BasicHttpBinding_INFSEGeracao ws = new WSPronin203.BasicHttpBinding_INFSEGeracao();
                    ws.cabecalho = cabec;
                    ws.Url = URL;
                    ws.ClientCertificates.Add(ObjX509Certificate2);
                    if (!string.IsNullOrEmpty(proxy))
                    {
                        WebProxy wp = new WebProxy(proxy, true);
                        if (!string.IsNullOrEmpty(usuario))
                        {
                            wp.Credentials = new NetworkCredential(usuario, senha);
                        }
                        ws.Proxy = wp;
                    }
                    ws.Timeout = Int32.Parse(TimeOut);
                    ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                    if (!ValidaCertServidor) ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    try
                    {
                        // Only the wrapped request is passed; the header travels through the
                        // cabecalho property set above.
                        XmlRetorno = ws.CancelarNfse(msgDados);
                        if (string.IsNullOrEmpty(XmlRetorno))
                        {
                            XmlRetorno = "";
                            msgResultado = string.Format(M5018, XmlRetorno);
                            cResultado = 5018;
                        }
                        else
                        {
                            msgResultado = string.Format(M5000);
                            cResultado = 5000;
                        }

                    }
                    catch (TimeoutException e)
                    {
                        msgResultado = string.Format(M5015, TimeOut.ToString(), e.Message);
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

                    // Trata retorno de erro
                    listaMensagemRetorno = pegaListaMensagemRetorno_v2(XmlRetorno);
                    nfseCancelamento = pegaNfseCancelamento(XmlRetorno);
                    dataHoraCancelamento = pegaDataHoraCancelamento(XmlRetorno);

                    return XmlRetorno;
                }
                else
                {
                    // No table or code matched, so 5602 is returned with the municipality code in
                    // the message. The certificate lookup above may already have run in this case.
                    msgResultado = string.Format(M5602, cMunicipio);
                    cResultado = 5602;
                    return "";
                }
            }
        }
    }
}
