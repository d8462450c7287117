/*
 * Builds an NFS-e replacement request, which cancels one note and issues a new RPS in its place,
 * and sends it to the municipal web service picked by finding cMunicipio in a chain of lookup
 * strings. Inputs are checked first, then the licence, then SelURL_v2 supplies the endpoint,
 * timeout and certificate flag for the "SubstituirNfse" operation. The first branches authenticate
 * with a login, key or token parsed from nomeCertificado. Every later branch loads a client
 * certificate with buscaCertNome and signs InfPedidoCancelamento, and in some branches also
 * SubstituicaoNfse, with Assinar. The request goes out either through a hand-built SOAP envelope
 * or a generated proxy, and the reply is parsed into message lists and the replaced and replacing
 * notes. The raw reply text is returned, while every early failure returns "" with the reason in
 * cResultado and msgResultado.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace NFSe_Util
{
    public partial class Util
    {
        //*****************************************************************
        // Substituição de NFS-e - V2
        //*****************************************************************
        public string SubstituirNFSe_v2(string cMunicipio, string nomeCertificado, int tipoAmbiente,
                                        string versao, out string msgDados,
                                        out int cResultado, out string msgResultado,
                                        string CNPJPrestador, string IMPrestador, string numeroNFSe, string codigoMunicipio,
                                        string codigoCancelamento, string novoRPS,
                                        out string NfseSubstituidora, out string novoNumeroNfse, out string codigoVerificacao, out string NfseSubstituida,
                                        out string listaMensagemAlertaRetorno, out string listaMensagemRetorno,
                                        out string SoapMsgTx, out string SoapMsgRx,
                                        string proxy, string usuario, string senha, string licenca)
        {
            //		Inicializar as variáveis de retorno
            string cabecTXT = "";
            // These receive the endpoint settings from SelURL_v2 below. cTimeOut stays as text and
            // is parsed with int.Parse wherever a generated proxy needs a timeout.
            // lIgnoraCertificado decides whether ignoreCertCallback is attached before a proxy
            // call.
            string cURL;
            string cMetodo;
            string cTimeOut;
            string cNameSpace;
            bool lIgnoraCertificado;
            // Holds the reply text that becomes the return value. It stays empty on every early
            // exit and when a service call throws.
            string msgRetorno = "";

            // Every out parameter is assigned before the first return, as C# requires. On an early
            // validation failure the caller therefore gets empty strings everywhere, and only
            // cResultado and msgResultado carry the reason.
            cResultado = 0; msgResultado = "";
            cabecTXT = ""; // cabec da solicitacao
            msgDados = "";
            listaMensagemAlertaRetorno = "";
            listaMensagemRetorno = "";
            NfseSubstituida = "";
            NfseSubstituidora = "";
            novoNumeroNfse = "";
            codigoVerificacao = "";

            // Only branches that build their own envelope fill these two. Branches that call a
            // generated proxy leave both empty, so they give a trace of the exchange only for the
            // hand-built SOAP paths.
            SoapMsgRx = "";
            SoapMsgTx = "";

            // Validar 
            if (String.IsNullOrEmpty(cMunicipio))
            {
                // The checks run in this order, and the first failure decides the code: 5601 for
                // no municipality, 5615 for no note number, 5616 for no municipality code, 5617
                // for no new RPS, 5605 for no provider CNPJ and 5606 for an invalid one. Each
                // returns an empty string.
                msgResultado = string.Format(M5601);
                cResultado = 5601;
                return "";
            }
            if (String.IsNullOrEmpty(numeroNFSe))
            {
                msgResultado = string.Format(M5615);
                cResultado = 5615;
                return "";
            }
            // codigoMunicipio is required for every municipality, but only the TabMunFiorilli
            // branch writes it into the request. All other branches put cMunicipio into
            // CodigoMunicipio instead.
            if (String.IsNullOrEmpty(codigoMunicipio))
            {
                msgResultado = string.Format(M5616);
                cResultado = 5616;
                return "";
            }
            // novoRPS is the replacement RPS as ready XML text. It is appended verbatim inside
            // SubstituicaoNfse, so it must already match what the chosen service expects. Only the
            // TabMuneReceita and TabMunAVMB branches strip parts of it before nesting.
            if (String.IsNullOrEmpty(novoRPS))
            {
                msgResultado = string.Format(M5617);
                cResultado = 5617;
                return "";
            }
            if (String.IsNullOrEmpty(CNPJPrestador))
            {
                msgResultado = string.Format(M5605);
                cResultado = 5605;
                return "";
            }
            // The trimmed copy is what ValidaLicenca receives as the CNPJ. The XML below trims
            // CNPJPrestador again wherever it is written.
            string cnpj = CNPJPrestador.Trim();
            if (!ValidarCNPJ(CNPJPrestador))
            {
                // The rejected value is put into the message so the caller can see which CNPJ
                // failed the check.
                msgResultado = string.Format(M5606, CNPJPrestador);
                cResultado = 5606;
                return "";
            }

            // Valida a Licença no aplicativo e no web service
            cResultado = ValidaLicenca(tipoAmbiente, cnpj, licenca, out msgResultado, "SubstituirNfse ", true);
            // Any positive code from the licence check ends the call. Its message is already in
            // msgResultado, because that variable was passed as the out argument.
            if (cResultado > 0)
                return "";

            // URL do Webservice
            cResultado = SelURL_v2(cMunicipio, tipoAmbiente, "SubstituirNfse", out cURL, out cMetodo,
                                   out msgResultado, out cTimeOut, out cNameSpace, out lIgnoraCertificado);
            // SelURL_v2 fills cURL, cMetodo, cTimeOut, cNameSpace and lIgnoraCertificado for this
            // municipality and operation. A positive code ends the call with the message that
            // SelURL_v2 set.
            if (cResultado > 0)
                return "";

            // m is only created after the credential-based branches below, which authenticate by
            // login, key or token and never touch a client certificate.
            X509Certificate2 m;

            //**************************************************
            // Fiorilli
            //**************************************************
            if (TabMunFiorilli.IndexOf(cMunicipio) > 0)
            {
                // Branch selection uses IndexOf(cMunicipio) > 0 on a lookup string, so a match at
                // position 0 is not taken, and cMunicipio can also match as a substring of a
                // longer entry. Branches are tried from top to bottom, and the first one that
                // matches returns.
                string login = "";
                string chave = "";
                string certificado = "";

                // In this branch nomeCertificado is not a certificate name but a pipe-separated
                // credential string that must start with "CNPJ|". An empty value gives 5406, and
                // any other prefix gives 5410.
                if (string.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = string.Format(M5406, "");
                    cResultado = 5406;
                    return "";
                }
                else
                {
                    nomeCertificado = nomeCertificado.Trim();
                    if (nomeCertificado.StartsWith("CNPJ|"))
                    {
                        try
                        {
                            string[] foo;
                            foo = nomeCertificado.Split('|');

                            // Fewer than three fields means the login or the key is missing, which
                            // is rejected with 5411 before either is read.
                            if (foo.Length < 3)
                            {
                                msgResultado = string.Format(M5411, nomeCertificado);
                                cResultado = 5411;
                                return "";
                            }
                            login = foo[1].Trim();
                            chave = foo[2].Trim();

                            // Worked example: "CNPJ|user|key|cert" splits into 4 parts, giving
                            // login "user", chave "key" and certificado "cert". With six parts,
                            // "CNPJ|user|key|a|b|c" rebuilds certificado as "a|b|c". Three or five
                            // parts fall through to 5411.
                            if (foo.Length == 6)
                            {
                                certificado = foo[3].Trim() + "|" + foo[4].Trim() + "|" + foo[5].Trim();
                            }
                            else if (foo.Length == 4)
                            {
                                certificado = foo[3].Trim();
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
                            // Any exception during parsing is reported as 5406, with the raw value
                            // and the exception message placed in the text.
                            msgResultado = string.Format(M5406, "[NomeCertificado=" + nomeCertificado + "]" + "[Erro=" + e.Message + "]");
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
                }
                // From here on nomeCertificado holds only the certificate part, and that is what
                // Assinar receives for both signatures in this branch. buscaCertNome is never
                // called here.
                nomeCertificado = certificado;

                cabecTXT = string.Format("<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());
                string strCabecXML = "";
                string strHeaderXML = "";
                string strBodyXML = "";

                // The cancellation order is first built as a standalone Pedido with its own
                // default namespace, so it can be signed on its own before being nested. Its Id is
                // "Cancelamento_" plus the trimmed CNPJ, and the element and attribute names are
                // passed to Assinar.
                msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<InfPedidoCancelamento Id=\"Cancelamento_" + CNPJPrestador.Trim() + "\">";
                msgDados = msgDados + "<IdentificacaoNfse>";
                msgDados = msgDados + "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                // A trimmed value of 14 characters is written as Cnpj. Any other length, such as
                // an 11-digit CPF, is written as Cpf, and no other length check is made here.
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados = msgDados + "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                // InscricaoMunicipal and CodigoCancelamento are optional. A null or empty value
                // leaves the element out instead of writing it empty.
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                // Unlike every later branch, this one writes the separate codigoMunicipio argument
                // here rather than cMunicipio.
                msgDados = msgDados + "<CodigoMunicipio>" + codigoMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados = msgDados + "</IdentificacaoNfse>";
                if (!String.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados = msgDados + "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados = msgDados + "</InfPedidoCancelamento>";
                msgDados = msgDados + "</Pedido>";

                // assinar o pedido de cancelamento
                string pedidoAssinado = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                // Assinar reports success as 5300. Any other code is returned to the caller
                // unchanged, with msgResultado describing the signing failure, and nothing is
                // sent.
                if (cResultado != 5300)
                {
                    return "";
                }

                // The namespace declaration on Pedido is removed before nesting. The enclosing
                // SubstituirNfseEnvio declares the same default namespace, so the element stays in
                // it. The replacement RPS follows the signed order inside SubstituicaoNfse, whose
                // Id again uses the CNPJ.
                msgDados = "<SubstituirNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<SubstituicaoNfse Id=\"Substituicao_" + CNPJPrestador.Trim() + "\">";
                msgDados = msgDados + pedidoAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");
                msgDados = msgDados + novoRPS;
                msgDados = msgDados + "</SubstituicaoNfse>";
                msgDados = msgDados + "</SubstituirNfseEnvio>";

                // assinar a substituição
                msgDados = Assinar(msgDados, "SubstituicaoNfse", "Id", nomeCertificado, out cResultado, out msgResultado);
                // The second signature covers the whole SubstituicaoNfse, including the order that
                // is already signed, so the two Assinar calls must run in this order.
                if (cResultado != 5300)
                {
                    return "";
                }

                // The envelope is a format string with {0} for the header and {1} for the body.
                // The header stays empty in this branch. The data go in as format arguments, so
                // any braces inside them are not read as placeholders.
                strCabecXML = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                strCabecXML = strCabecXML + "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ws=\"http://ws.issweb.fiorilli.com.br/\" xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\">";
                strCabecXML = strCabecXML + "<soapenv:Header>{0}</soapenv:Header>";
                strCabecXML = strCabecXML + "<soapenv:Body>{1}</soapenv:Body></soapenv:Envelope>";

                // eliminaDecXML drops everything up to the first "?>". An XML declaration at the
                // start of the signed text is therefore not embedded inside the SOAP body, where
                // it would make the envelope malformed. The login and key travel as plain username
                // and password elements next to the signed document.
                strBodyXML = string.Format("<ws:substituirNfse>{0}<username>{1}</username><password>{2}</password></ws:substituirNfse>", eliminaDecXML(msgDados), login, chave);

                SoapMsgTx = string.Format(strCabecXML, strHeaderXML, strBodyXML);

                try
                {
                    // If chamaWSHTTP2 throws, SoapMsgRx keeps the empty value set at the top, and
                    // the reply parsing below still runs on it.
                    SoapMsgRx = chamaWSHTTP2(cTimeOut, SoapMsgTx, cURL, cMetodo, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = string.Format(M5020, e.Message);
                    cResultado = 5020;
                }
                // The reply is cut out of the SOAP response by the element name
                // SubstituirNfseResposta and then read five ways. pegaNfseSubstituida and
                // pegaNfseSubstituidora both write novoNumeroNfse and codigoVerificacao, so the
                // caller receives the values from the second call.
                msgRetorno = extraiRespostaTXT2(SoapMsgRx, "SubstituirNfseResposta");
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(msgRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(msgRetorno);
                NfseSubstituida = pegaNfseSubstituida(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                NfseSubstituidora = pegaNfseSubstituidora(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                // cResultado and msgResultado keep whatever the transport call set. Errors
                // reported inside the reply reach the caller only through the two message lists.
                return msgRetorno;
            }

            //**************************************************
            // SAAT
            //**************************************************
            if (TabMunSAATRI.IndexOf(cMunicipio) > 0)
            {
                // This branch also authenticates without a certificate. nomeCertificado must start
                // with "CPF|" and carry at least a login and a key, as in "CPF|user|key", and any
                // further fields are ignored. Too few fields gives 5407, and a wrong prefix gives
                // 5409.
                string login = "";
                string chave = "";

                if (string.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = string.Format(M5406, "");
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
                            string[] foo;
                            foo = nomeCertificado.Split('|');

                            if (foo.Length < 3)
                            {
                                msgResultado = string.Format(M5407, nomeCertificado);
                                cResultado = 5407;
                                return "";
                            }
                            login = foo[1].Trim();
                            chave = foo[2].Trim();
                        }
                        catch (Exception e)
                        {
                            msgResultado = string.Format(M5406, "[NomeCertificado=" + nomeCertificado + "]" + "[Erro=" + e.Message + "]");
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
                }

                // The cabecalho has a fixed versao attribute of 2.01, and only versaoDados takes
                // the caller's versao. It is later placed in CDATA inside the body.
                cabecTXT = string.Format("<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());
                string strEnvelopeXML = "";
                string strHeaderXML = "";
                string strBodyXML = "";

                strEnvelopeXML = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                // The envelope declares the nfse prefix used by the request element. {0} receives
                // the security header and {1} the body.
                strEnvelopeXML += "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
                strEnvelopeXML += "<s:Header>{0}</s:Header>";
                strEnvelopeXML += "<s:Body>{1}</s:Body></s:Envelope>";

                // The WS-Security UsernameToken uses the PasswordText type, so the key is sent as
                // readable text in the header. mustUnderstand="1" requires the server to process
                // this header.
                strHeaderXML = "<wsse:Security s:mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\" xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">";
                strHeaderXML += "<wsse:UsernameToken wsu:Id=\"UsernameToken-18\">";
                strHeaderXML = strHeaderXML + "<wsse:Username>" + login.Trim() + "</wsse:Username>";
                strHeaderXML = strHeaderXML + "<wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">" + chave.Trim() + "</wsse:Password>";
                strHeaderXML += "</wsse:UsernameToken></wsse:Security>";

                // Here the whole request, with the order and the replacement RPS together, is
                // built in one pass and sent unsigned. No certificate is loaded for this branch.
                msgDados = "<SubstituirNfseEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<SubstituicaoNfse Id=\"Substituicao_" + CNPJPrestador.Trim() + "\">";
                msgDados = msgDados + "<Pedido>";
                msgDados = msgDados + "<InfPedidoCancelamento Id=\"Cancelamento_" + CNPJPrestador.Trim() + "\">";
                msgDados = msgDados + "<IdentificacaoNfse>";
                msgDados = msgDados + "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados = msgDados + "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados = msgDados + "</IdentificacaoNfse>";
                if (!String.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados = msgDados + "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados = msgDados + "</InfPedidoCancelamento>";
                msgDados = msgDados + "</Pedido>";
                msgDados = msgDados + novoRPS;
                msgDados = msgDados + "</SubstituicaoNfse>";
                msgDados = msgDados + "</SubstituirNfseEnvio>";

                strBodyXML = "<nfse:SubstituirNfseRequest xmlns=\"http://nfse.abrasf.org.br\">";
                // Both parts are wrapped in CDATA, so the inner XML is sent as text and needs no
                // escaping. xmlns="" keeps these two elements out of the default namespace
                // declared on the request element.
                strBodyXML = strBodyXML + "<nfseCabecMsg xmlns=\"\"><![CDATA[" + cabecTXT + "]]></nfseCabecMsg>";
                strBodyXML = strBodyXML + "<nfseDadosMsg xmlns=\"\"><![CDATA[" + msgDados + "]]></nfseDadosMsg>";
                strBodyXML += "</nfse:SubstituirNfseRequest>";

                SoapMsgTx = string.Format(strEnvelopeXML, strHeaderXML, strBodyXML);

                try
                {
                    // As in the previous branch, a throwing call leaves SoapMsgRx empty and
                    // records 5020 with the exception message.
                    SoapMsgRx = chamaWSHTTP2(cTimeOut, SoapMsgTx, cURL, cMetodo, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = string.Format(M5020, e.Message);
                    cResultado = 5020;
                }
                // Empty namespace undeclarations are removed from the response text before the
                // outputXML element is extracted by name.
                msgRetorno = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(msgRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(msgRetorno);
                NfseSubstituida = pegaNfseSubstituida(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                NfseSubstituidora = pegaNfseSubstituidora(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                return msgRetorno;
            }

            //**************************************************
            // SUPERNOVA 
            //**************************************************
            if (TabMunSuperNova.IndexOf(cMunicipio) > 0)
            {
                // nomeCertificado must start with "SENHA|" and contain at least three fields. Too
                // few fields gives 5407, and a different prefix gives 5412.
                if (string.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = string.Format(M5406, "");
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
                            string[] foo;
                            foo = nomeCertificado.Split('|');

                            if (foo.Length < 3)
                            {
                                msgResultado = string.Format(M5407, nomeCertificado);
                                cResultado = 5407;
                                return "";
                            }
                        }
                        catch (Exception e)
                        {
                            msgResultado = string.Format(M5406, "[NomeCertificado=" + nomeCertificado + "]" + "[Erro=" + e.Message + "]");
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
                }

                // No header text is used in this branch. The generated proxy receives a single
                // document that starts with its own XML declaration.
                cabecTXT = "";

                msgDados = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                msgDados = msgDados + "<SubstituirNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<SubstituicaoNfse Id=\"Substituicao_" + CNPJPrestador.Trim() + "\">";
                msgDados = msgDados + "<Pedido>";
                msgDados = msgDados + "<InfPedidoCancelamento Id=\"Cancelamento_" + CNPJPrestador.Trim() + "\">";
                msgDados = msgDados + "<IdentificacaoNfse>";
                msgDados = msgDados + "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados = msgDados + "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados = msgDados + "</IdentificacaoNfse>";
                if (!String.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados = msgDados + "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados = msgDados + "</InfPedidoCancelamento>";
                msgDados = msgDados + "</Pedido>";
                msgDados = msgDados + novoRPS;
                msgDados = msgDados + "</SubstituicaoNfse>";
                msgDados = msgDados + "</SubstituirNfseEnvio>";

                // This branch, like several later ones, calls a generated SOAP proxy instead of
                // building an envelope, so SoapMsgTx and SoapMsgRx stay empty.
                NFSe_Util.WSSuperNova.IuWebServiceIssDigitalservice ws = new NFSe_Util.WSSuperNova.IuWebServiceIssDigitalservice();

                ws.Url = cURL;
                if (!String.IsNullOrEmpty(proxy))
                {
                    // The second WebProxy argument makes requests to local addresses bypass the
                    // proxy. Credentials are attached only when a proxy user is given, and senha
                    // goes with it unchecked.
                    System.Net.WebProxy myProxy = new System.Net.WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new System.Net.NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                // The proxy timeout is in milliseconds. int.Parse runs outside the try below, so a
                // non-numeric cTimeOut throws straight to the caller instead of becoming a result
                // code.
                ws.Timeout = int.Parse(cTimeOut);
                // ServicePointManager is static, so a callback added here and the protocol setting
                // below apply to every later HTTPS request in the process, not only to this call.
                if (!lIgnoraCertificado)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(ignoreCertCallback);
                }
                // Assigning Tls12 replaces the whole protocol set rather than adding to it, so
                // only TLS 1.2 is offered afterwards.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                try
                {
                    msgRetorno = ws.SubstituirNfse(msgDados);

                    // An empty or null reply is turned into "" and reported as 5018. Any non-empty
                    // reply counts as 5000, even if it carries service errors, which are read
                    // below.
                    if (String.IsNullOrEmpty(msgRetorno))
                    {
                        msgRetorno = "";
                        msgResultado = string.Format(M5018, msgRetorno);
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
                    // Exceptions are mapped in this order: TimeoutException to 5015 with the
                    // configured timeout, CryptographicException to 5016, and anything else
                    // through trataConectividade, which also sets cResultado.
                    msgResultado = string.Format(M5015, cTimeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                // Parsing runs even after an exception, with msgRetorno still holding its empty
                // initial value.
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(msgRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(msgRetorno);
                NfseSubstituida = pegaNfseSubstituida(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                NfseSubstituidora = pegaNfseSubstituidora(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                return msgRetorno;
            }

            //**************************************************
            // AGILI
            //**************************************************
            if (TabMunAgili.IndexOf(cMunicipio) > 0)
            {
                // Only a key is needed here: "TOKEN|abc" gives chave "abc", and anything after a
                // second pipe is ignored. A missing key gives 5407, and another prefix gives 5413.
                string chave = "";

                if (string.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = string.Format(M5406, "");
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
                            string[] foo;
                            foo = nomeCertificado.Split('|');

                            if (foo.Length < 2)
                            {
                                msgResultado = string.Format(M5407, nomeCertificado);
                                cResultado = 5407;
                                return "";
                            }
                            chave = foo[1].Trim();
                        }
                        catch (Exception e)
                        {
                            msgResultado = string.Format(M5406, "[NomeCertificado=" + nomeCertificado + "]" + "[Erro=" + e.Message + "]");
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
                }

                // The header has no XML declaration, while the data document starts with one. Both
                // are passed to the proxy as separate arguments.
                cabecTXT = string.Format("<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());
                msgDados = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                msgDados = msgDados + "<SubstituirNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<SubstituicaoNfse Id=\"Substituicao_" + CNPJPrestador.Trim() + "\">";
                msgDados = msgDados + "<Pedido>";
                msgDados = msgDados + "<InfPedidoCancelamento Id=\"Cancelamento_" + CNPJPrestador.Trim() + "\">";
                msgDados = msgDados + "<IdentificacaoNfse>";
                msgDados = msgDados + "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados = msgDados + "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados = msgDados + "</IdentificacaoNfse>";
                if (!String.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados = msgDados + "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados = msgDados + "</InfPedidoCancelamento>";
                msgDados = msgDados + "</Pedido>";
                msgDados = msgDados + novoRPS;
                msgDados = msgDados + "</SubstituicaoNfse>";
                msgDados = msgDados + "</SubstituirNfseEnvio>";

                NFSe_Util.WSAgili.ServicoNFSe ws = new NFSe_Util.WSAgili.ServicoNFSe();
                // The key reaches the service through the proxy's Token SOAP header object, which
                // is assigned to TokenValue before the call.
                NFSe_Util.WSAgili.Token token = new NFSe_Util.WSAgili.Token();

                token.Chave = chave;
                ws.TokenValue = token;

                if (!String.IsNullOrEmpty(proxy))
                {
                    System.Net.WebProxy myProxy = new System.Net.WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new System.Net.NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = int.Parse(cTimeOut);
                if (!lIgnoraCertificado)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(ignoreCertCallback);
                }
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                try
                {
                    ws.Url = cURL;
                    // The proxy takes the header and the data as two string arguments and returns
                    // the reply text directly, with no envelope extraction needed.
                    msgRetorno = ws.SubstituirNfse(cabecTXT, msgDados);

                    if (String.IsNullOrEmpty(msgRetorno))
                    {
                        msgRetorno = "";
                        msgResultado = string.Format(M5018, msgRetorno);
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
                    msgResultado = string.Format(M5015, cTimeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                // The same parsing sequence as the other proxy branches runs here, on whatever
                // text the call returned or on "" after an exception.
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(msgRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(msgRetorno);
                NfseSubstituida = pegaNfseSubstituida(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                NfseSubstituidora = pegaNfseSubstituidora(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                return msgRetorno;
            }

            //*******************************************
            // MUNICIPIOS COM USO DE CERTIFICADO
            //*******************************************
            m = new X509Certificate2();
            // From here on every branch uses an X.509 certificate. The literal "[SEM_CERTIFICADO]"
            // skips the lookup and leaves m as an empty certificate. Only the TabMunPortalFacil
            // branch also skips signing in that case.
            if (nomeCertificado != "[SEM_CERTIFICADO]")
            {
                // buscaCertNome can rewrite nomeCertificado through ref and loads m. Codes 0 and 1
                // continue, and anything above 1 ends the call with its message. The lookup runs
                // before the remaining tables are checked, so even an unsupported municipality can
                // fail here first.
                cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref m);
                if (cResultado > 1)
                    return "";
            }

            //**************************************************
            // Coplan
            //**************************************************
            if (TabMunCoplan.IndexOf(cMunicipio) > 0)
            {
                // This cabecalho has no namespace and a fixed versao of 2.00. The caller's versao
                // fills only versaoDados.
                cabecTXT = "<cabecalho versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";
                msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                // The order's Id is "Id" plus the trimmed note number. For example, numeroNFSe "
                // 123 " gives Id="Id123".
                msgDados = msgDados + "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                msgDados = msgDados + "<IdentificacaoNfse>";
                msgDados = msgDados + "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados = msgDados + "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados = msgDados + "</IdentificacaoNfse>";
                if (!String.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados = msgDados + "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados = msgDados + "</InfPedidoCancelamento>";
                msgDados = msgDados + "</Pedido>";

                // assinar o pedido de cancelamento
                string pedidoAssinado = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                {
                    return "";
                }
                // Only the cancellation order is signed in this branch. SubstituicaoNfse has no Id
                // and gets no second signature.
                msgDados = pedidoAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");
                msgDados = "<SubstituirNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><SubstituicaoNfse>" + msgDados + novoRPS + "</SubstituicaoNfse></SubstituirNfseEnvio>";

                string XML = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\"><soapenv:Header/><soapenv:Body><nfse:SubstituirNfseRequest><nfseCabecMsg>{0}</nfseCabecMsg><nfseDadosMsg>{1}</nfseDadosMsg></nfse:SubstituirNfseRequest></soapenv:Body></soapenv:Envelope>";

                // Both parts pass through trataEscape before being placed inside nfseCabecMsg and
                // nfseDadosMsg. This envelope has no CDATA sections, unlike the branches that wrap
                // the data in CDATA.
                SoapMsgTx = string.Format(XML, trataEscape(cabecTXT), trataEscape(msgDados));

                try
                {
                    SoapMsgRx = chamaWSHTTP2(cTimeOut, SoapMsgTx, cURL, cMetodo, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = string.Format(M5020, e.Message);
                    cResultado = 5020;
                }
                // The answer is taken from the outputXML element of the raw response, without
                // removing empty namespace declarations first.
                msgRetorno = extraiRespostaTXT(SoapMsgRx, "outputXML");
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(msgRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(msgRetorno);
                NfseSubstituida = pegaNfseSubstituida(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                NfseSubstituidora = pegaNfseSubstituidora(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                return msgRetorno;
            }

            //**************************************************
            // FINTEL-ISS
            //**************************************************
            if (TabMunfintelISS.IndexOf(cMunicipio) > 0)
            {
                // This branch uses its own schema namespace for Pedido and SubstituirNfseEnvio
                // instead of the common one. The Replace after signing must match that exact
                // declaration to strip it.
                cabecTXT = "<cabecalho versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";
                msgDados = "<Pedido xmlns=\"http://iss.pontagrossa.pr.gov.br/Arquivos/nfse.xsd\">";
                msgDados = msgDados + "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                msgDados = msgDados + "<IdentificacaoNfse>";
                msgDados = msgDados + "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados = msgDados + "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados = msgDados + "</IdentificacaoNfse>";
                if (!String.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados = msgDados + "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados = msgDados + "</InfPedidoCancelamento>";
                msgDados = msgDados + "</Pedido>";

                // assinar o pedido de cancelamento
                string pedidoAssinado = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                {
                    return "";
                }
                msgDados = pedidoAssinado.Replace("<Pedido xmlns=\"http://iss.pontagrossa.pr.gov.br/Arquivos/nfse.xsd\">", "<Pedido>");
                msgDados = "<SubstituirNfseEnvio xmlns=\"http://iss.pontagrossa.pr.gov.br/Arquivos/nfse.xsd\"><SubstituicaoNfse>" + msgDados + novoRPS + "</SubstituicaoNfse></SubstituirNfseEnvio>";

                // This envelope uses the SOAP 1.2 namespace. The escaped header and data go into
                // the cabecalho and xml elements of the request.
                string XML = "<soapenv:Envelope xmlns:soapenv=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:iss=\"https://iss.pontagrossa.pr.gov.br\"><soapenv:Header/><soapenv:Body><iss:SubstituirNfse><iss:cabecalho>{0}</iss:cabecalho><iss:xml>{1}</iss:xml></iss:SubstituirNfse></soapenv:Body></soapenv:Envelope>";

                SoapMsgTx = string.Format(XML, trataEscape(cabecTXT), trataEscape(msgDados));

                try
                {
                    SoapMsgRx = chamaWSHTTP2(cTimeOut, SoapMsgTx, cURL, cMetodo, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = string.Format(M5020, e.Message);
                    cResultado = 5020;
                }
                // Only listaMensagemRetorno is filled, from the SubstituirNfseResult element. The
                // alert list and the note outputs keep their empty initial values.
                msgRetorno = extraiRespostaTXT(SoapMsgRx, "SubstituirNfseResult");
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(msgRetorno);
                return msgRetorno;
            }

            //**************************************************
            // LINK3
            //**************************************************
            if (TabMunLINK3.IndexOf(cMunicipio) > 0)
            {
                // No cabecalho is built here. The envelope carries only the escaped data, in a
                // single arg0 element.
                msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                msgDados = msgDados + "<IdentificacaoNfse>";
                msgDados = msgDados + "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados = msgDados + "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados = msgDados + "</IdentificacaoNfse>";
                if (!String.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados = msgDados + "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados = msgDados + "</InfPedidoCancelamento>";
                msgDados = msgDados + "</Pedido>";

                // assinar o pedido de cancelamento
                string pedidoAssinado = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                {
                    return "";
                }
                msgDados = pedidoAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");
                msgDados = "<SubstituirNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><SubstituicaoNfse>" + msgDados + novoRPS + "</SubstituicaoNfse></SubstituirNfseEnvio>";

                string XML = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:impl=\"http://impl.nfse.services.l3grp.link3.com.br/\"><soapenv:Header/><soapenv:Body><impl:substituirNfse><arg0>{0}</arg0></impl:substituirNfse></soapenv:Body></soapenv:Envelope>";

                SoapMsgTx = string.Format(XML, trataEscape(msgDados));

                try
                {
                    SoapMsgRx = chamaWSHTTP2(cTimeOut, SoapMsgTx, cURL, cMetodo, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = string.Format(M5020, e.Message);
                    cResultado = 5020;
                }
                // The reply is read from the element named return, and as in the previous branch
                // only the message list is filled.
                msgRetorno = extraiRespostaTXT(SoapMsgRx, "return");
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(msgRetorno);
                return msgRetorno;
            }

            //**************************************************
            // DigiFred
            //**************************************************
            if (TabMunDigiFred.IndexOf(cMunicipio) > 0)
            {
                // The header string starts with its own XML declaration. Inside CDATA that is
                // plain text, so the envelope stays well-formed.
                cabecTXT = string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.00\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());

                // The envelope is prepared first as a format string whose CDATA sections hold {0}
                // and {1}. They are filled only after signing.
                string XML = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
                XML += "<soapenv:Header/>";
                XML += "<soapenv:Body>";
                XML += "<nfse:SubstituirNfseRequest>";
                XML += "<nfseCabecMsg><![CDATA[{0}]]></nfseCabecMsg>";
                XML += "<nfseDadosMsg><![CDATA[{1}]]></nfseDadosMsg>";
                XML += "</nfse:SubstituirNfseRequest>";
                XML += "</soapenv:Body>";
                XML += "</soapenv:Envelope>";

                msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                msgDados = msgDados + "<IdentificacaoNfse>";
                msgDados = msgDados + "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados = msgDados + "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados = msgDados + "</IdentificacaoNfse>";
                if (!String.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados = msgDados + "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados = msgDados + "</InfPedidoCancelamento>";
                msgDados = msgDados + "</Pedido>";

                // assinar o pedido de cancelamento
                string pedidoAssinado = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                {
                    return "";
                }
                msgDados = pedidoAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");
                msgDados = "<SubstituirNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><SubstituicaoNfse>" + msgDados + novoRPS + "</SubstituicaoNfse></SubstituirNfseEnvio>";

                // The signed data go in as format arguments, so any braces inside them are left
                // alone.
                SoapMsgTx = string.Format(XML, cabecTXT, msgDados);

                try
                {
                    SoapMsgRx = chamaWSHTTP2(cTimeOut, SoapMsgTx, cURL, cMetodo, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = string.Format(M5020, e.Message);
                    cResultado = 5020;
                }
                msgRetorno = extraiRespostaTXT(SoapMsgRx, "outputXML");
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(msgRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(msgRetorno);
                NfseSubstituida = pegaNfseSubstituida(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                NfseSubstituidora = pegaNfseSubstituidora(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                return msgRetorno;
            }

            //**************************************************
            // NOTA CARIOCA - ISSe
            //**************************************************
            if (TabMunISSe.IndexOf(cMunicipio) > 0)
            {
                msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                msgDados = msgDados + "<IdentificacaoNfse>";
                msgDados = msgDados + "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados = msgDados + "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados = msgDados + "</IdentificacaoNfse>";
                if (!String.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados = msgDados + "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados = msgDados + "</InfPedidoCancelamento>";
                msgDados = msgDados + "</Pedido>";

                // assinar o pedido de cancelamento
                string pedidoAssinado = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                {
                    return "";
                }
                msgDados = pedidoAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");
                msgDados = "<SubstituirNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><SubstituicaoNfse>" + msgDados + novoRPS + "</SubstituicaoNfse></SubstituirNfseEnvio>";

                // The proxy class is chosen by tipoAmbiente: 1 uses the production proxy, and
                // every other value uses the test proxy. The two paths differ only in the class.
                if (tipoAmbiente == 1)
                {       // produção
                    NFSe_Util.WSMaringa.NfseServicesService ws = new NFSe_Util.WSMaringa.NfseServicesService();

                    ws.Url = cURL;
                    // The certificate loaded by buscaCertNome is attached as a TLS client
                    // certificate for this proxy instance.
                    ws.ClientCertificates.Add(m);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        System.Net.WebProxy myProxy = new System.Net.WebProxy(proxy, true);
                        if (!String.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        ws.Proxy = myProxy;
                    }
                    ws.Timeout = int.Parse(cTimeOut);
                    if (!lIgnoraCertificado)
                    {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(ignoreCertCallback);
                    }
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(ignoreCertCallback);
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    // Expect100Continue is process-wide as well. With true, requests with a body
                    // first send an Expect: 100-continue header and wait for the server's interim
                    // reply before sending the body.
                    System.Net.ServicePointManager.Expect100Continue = true;
                    try
                    {
                        msgRetorno = ws.SubstituirNfse(msgDados);

                        if (String.IsNullOrEmpty(msgRetorno))
                        {
                            msgRetorno = "";
                            msgResultado = string.Format(M5018, msgRetorno);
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
                        msgResultado = string.Format(M5015, cTimeOut.ToString(), e.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException e)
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
                {                              // homologacao
                    NFSe_Util.WSMaringaTeste.NfseServicesService ws = new NFSe_Util.WSMaringaTeste.NfseServicesService();

                    ws.Url = cURL;
                    ws.ClientCertificates.Add(m);
                    if (!String.IsNullOrEmpty(proxy))
                    {
                        System.Net.WebProxy myProxy = new System.Net.WebProxy(proxy, true);
                        if (!String.IsNullOrEmpty(usuario))
                        {
                            myProxy.Credentials = new System.Net.NetworkCredential(usuario, senha);
                        }
                        ws.Proxy = myProxy;
                    }
                    ws.Timeout = int.Parse(cTimeOut);
                    if (!lIgnoraCertificado)
                    {
                        System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(ignoreCertCallback);
                    }
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(ignoreCertCallback);
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    System.Net.ServicePointManager.Expect100Continue = true;
                    try
                    {
                        msgRetorno = ws.SubstituirNfse(msgDados);

                        if (String.IsNullOrEmpty(msgRetorno))
                        {
                            msgRetorno = "";
                            msgResultado = string.Format(M5018, msgRetorno);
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
                        msgResultado = string.Format(M5015, cTimeOut.ToString(), e.Message);
                        cResultado = 5015;
                    }
                    catch (System.Security.Cryptography.CryptographicException e)
                    {
                        msgResultado = string.Format(M5016, e.Message);
                        cResultado = 5016;
                    }
                    catch (Exception e)
                    {
                        msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                    }
                }

                // The parsing is shared by both environment paths and runs once after whichever
                // proxy was used.
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(msgRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(msgRetorno);
                NfseSubstituida = pegaNfseSubstituida(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                NfseSubstituidora = pegaNfseSubstituidora(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                return msgRetorno;
            }

            //**************************************************
            // GovDigital
            //**************************************************
            if (TabGovDigital.IndexOf(cMunicipio) > 0)
            {
                msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                msgDados = msgDados + "<IdentificacaoNfse>";
                msgDados = msgDados + "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados = msgDados + "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados = msgDados + "</IdentificacaoNfse>";
                if (!String.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados = msgDados + "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados = msgDados + "</InfPedidoCancelamento>";
                msgDados = msgDados + "</Pedido>";

                // assinar o pedido de cancelamento
                string pedidoAssinado = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                {
                    return "";
                }
                msgDados = pedidoAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");
                // The SubstituicaoNfse Id is "IdNFSe" plus the note number, so 123 gives
                // "IdNFSe123". That is distinct from the order's "Id123", so each signature has
                // its own reference.
                msgDados = "<SubstituirNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><SubstituicaoNfse Id=\"IdNFSe" + numeroNFSe.Trim() + "\">" + msgDados + novoRPS + "</SubstituicaoNfse></SubstituirNfseEnvio>";

                // assinar a substituição
                msgDados = Assinar(msgDados, "SubstituicaoNfse", "Id", nomeCertificado, out cResultado, out msgResultado);
                // The second signature wraps the first, so the cancellation order has to be signed
                // and nested before this call.
                if (cResultado != 5300)
                {
                    return "";
                }

                NFSe_Util.WSGovDigital.NfseServiceImplPocosService ws = new NFSe_Util.WSGovDigital.NfseServiceImplPocosService();
                ws.ClientCertificates.Add(m);
                ws.Url = cURL;
                if (!String.IsNullOrEmpty(proxy))
                {
                    System.Net.WebProxy myProxy = new System.Net.WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new System.Net.NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = int.Parse(cTimeOut);
                if (!lIgnoraCertificado)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(ignoreCertCallback);
                }
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                try
                {
                    // The header, with its XML declaration and fixed versao of 2.01, is built
                    // inside the try just before the call.
                    cabecTXT = string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());
                    msgRetorno = ws.SubstituirNfse(cabecTXT, msgDados);

                    if (String.IsNullOrEmpty(msgRetorno))
                    {
                        msgRetorno = "";
                        msgResultado = string.Format(M5018, msgRetorno);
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
                    msgResultado = string.Format(M5015, cTimeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(msgRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(msgRetorno);
                NfseSubstituida = pegaNfseSubstituida(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                NfseSubstituidora = pegaNfseSubstituidora(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                return msgRetorno;
            }

            //**************************************************
            // João Pessoa
            //**************************************************
            if (TabMunJP.IndexOf(cMunicipio) > 0)
            {
                // This header has a fixed versao attribute of 2.02 and starts with an XML
                // declaration.
                cabecTXT = string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());
                msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                msgDados = msgDados + "<IdentificacaoNfse>";
                msgDados = msgDados + "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados = msgDados + "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados = msgDados + "</IdentificacaoNfse>";
                if (!String.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados = msgDados + "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados = msgDados + "</InfPedidoCancelamento>";
                msgDados = msgDados + "</Pedido>";

                // assinar o pedido de cancelamento
                string pedidoAssinado = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                {
                    return "";
                }
                msgDados = pedidoAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");
                // Only the order is signed here. SubstituicaoNfse carries no Id and is sent
                // without its own signature.
                msgDados = "<SubstituirNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><SubstituicaoNfse>" + msgDados + novoRPS + "</SubstituicaoNfse></SubstituirNfseEnvio>";

                NFSe_Util.WSJPessoa.NfseWSService ws = new NFSe_Util.WSJPessoa.NfseWSService();
                ws.Url = cURL;
                ws.ClientCertificates.Add(m);
                if (!String.IsNullOrEmpty(proxy))
                {
                    System.Net.WebProxy myProxy = new System.Net.WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new System.Net.NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = int.Parse(cTimeOut);
                if (!lIgnoraCertificado)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(ignoreCertCallback);
                }
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                try
                {
                    msgRetorno = ws.SubstituirNfse(cabecTXT, msgDados);

                    if (String.IsNullOrEmpty(msgRetorno))
                    {
                        msgRetorno = "";
                        msgResultado = string.Format(M5018, msgRetorno);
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
                    msgResultado = string.Format(M5015, cTimeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(msgRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(msgRetorno);
                NfseSubstituida = pegaNfseSubstituida(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                NfseSubstituidora = pegaNfseSubstituidora(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                return msgRetorno;
            }

            //**************************************************
            // Portal Fácil
            //**************************************************
            if (TabMunPortalFacil.IndexOf(cMunicipio) > 0)
            {
                // This branch uses its own schema namespace for the header, the order and the
                // request. Cnpj or Cpf is written directly under IdentificacaoNfse, without the
                // CpfCnpj wrapper used elsewhere.
                cabecTXT = string.Format("<cabecalho xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\" versao=\"2.00\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());

                NFSe_Util.WSPortalFacil.NfseWSService ws = new NFSe_Util.WSPortalFacil.NfseWSService();
                ws.Url = cURL;

                msgDados = "<Pedido xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\">";
                msgDados = msgDados + "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                msgDados = msgDados + "<IdentificacaoNfse>";
                msgDados = msgDados + "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados = msgDados + "<Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>";
                }
                else
                {
                    msgDados = msgDados + "<Cpf>" + CNPJPrestador.Trim() + "</Cpf>";
                }
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados = msgDados + "</IdentificacaoNfse>";
                if (!String.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados = msgDados + "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados = msgDados + "</InfPedidoCancelamento>";
                msgDados = msgDados + "</Pedido>";

                // assinar o pedido de cancelamento, quando houver certificado
                string pedidoAssinado = msgDados;
                // With "[SEM_CERTIFICADO]" the order is sent unsigned, the earlier certificate
                // lookup was skipped, and cResultado still holds the SelURL_v2 result. Otherwise
                // the order is signed as in the other branches.
                if (nomeCertificado != "[SEM_CERTIFICADO]")
                {
                    pedidoAssinado = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                    if (cResultado != 5300)
                    {
                        return "";
                    }
                }
                msgDados = pedidoAssinado.Replace("<Pedido xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\">", "<Pedido>");
                msgDados = "<SubstituirNfseEnvio xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\"><SubstituicaoNfse>" + msgDados + novoRPS + "</SubstituicaoNfse></SubstituirNfseEnvio>";

                // A client certificate is attached only when one was loaded. With
                // "[SEM_CERTIFICADO]" m is the empty certificate and is left out.
                if (nomeCertificado != "[SEM_CERTIFICADO]")
                {
                    ws.ClientCertificates.Add(m);
                }
                if (!String.IsNullOrEmpty(proxy))
                {
                    System.Net.WebProxy myProxy = new System.Net.WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new System.Net.NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = int.Parse(cTimeOut);
                if (!lIgnoraCertificado)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(ignoreCertCallback);
                }
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                try
                {
                    msgRetorno = ws.SubstituirNfse(cabecTXT, msgDados);

                    if (String.IsNullOrEmpty(msgRetorno))
                    {
                        msgRetorno = "";
                        msgResultado = string.Format(M5018, msgRetorno);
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
                    msgResultado = string.Format(M5015, cTimeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(msgRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(msgRetorno);
                NfseSubstituida = pegaNfseSubstituida(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                NfseSubstituidora = pegaNfseSubstituidora(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                return msgRetorno;
            }

            //**************************************************
            // eReceita
            //**************************************************
            if (TabMuneReceita.IndexOf(cMunicipio) > 0)
            {
                cabecTXT = string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><cabecalho versao=\"2.02\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());
                msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                // The Ids are fixed: "PDD1" for the order and "SNF1" for the replacement, so they
                // do not depend on the note number.
                msgDados = msgDados + "<InfPedidoCancelamento Id=\"PDD1\">";
                msgDados = msgDados + "<IdentificacaoNfse>";
                msgDados = msgDados + "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados = msgDados + "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados = msgDados + "</IdentificacaoNfse>";
                if (!String.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados = msgDados + "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados = msgDados + "</InfPedidoCancelamento>";
                msgDados = msgDados + "</Pedido>";

                // assinar o pedido de cancelamento
                string pedidoAssinado = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                {
                    return "";
                }
                msgDados = pedidoAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");
                // The new RPS loses its own default namespace declaration and an XML declaration
                // written exactly as uppercase UTF-8. It then sits in the enclosing namespace,
                // with no declaration in the middle of the document. A declaration written with
                // lowercase utf-8 is not removed here.
                novoRPS = novoRPS.Replace("<Rps xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Rps>");
                novoRPS = novoRPS.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "");
                msgDados = "<SubstituirNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><SubstituicaoNfse Id=\"SNF1\">" + msgDados + novoRPS + "</SubstituicaoNfse></SubstituirNfseEnvio>";

                // assinar a substituição
                msgDados = Assinar(msgDados, "SubstituicaoNfse", "Id", nomeCertificado, out cResultado, out msgResultado);
                // Both the order and the whole replacement are signed, the inner one first. A
                // failure of either returns "" with the Assinar code.
                if (cResultado != 5300)
                {
                    return "";
                }

                NFSe_Util.WSeReceita.NfseWebService ws = new NFSe_Util.WSeReceita.NfseWebService();
                ws.ClientCertificates.Add(m);
                if (!String.IsNullOrEmpty(proxy))
                {
                    System.Net.WebProxy myProxy = new System.Net.WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new System.Net.NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = int.Parse(cTimeOut);
                if (!lIgnoraCertificado)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(ignoreCertCallback);
                }
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                try
                {
                    msgRetorno = ws.SubstituirNfse(cabecTXT, msgDados);

                    if (String.IsNullOrEmpty(msgRetorno))
                    {
                        msgRetorno = "";
                        msgResultado = string.Format(M5018, msgRetorno);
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
                    msgResultado = string.Format(M5015, cTimeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(msgRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(msgRetorno);
                NfseSubstituida = pegaNfseSubstituida(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                NfseSubstituidora = pegaNfseSubstituidora(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                return msgRetorno;
            }

            //**************************************************
            // WebISS - v2
            //**************************************************
            if (TabMunWebISS_v2.IndexOf(cMunicipio) > 0)
            {
                // The cabecalho has a fixed versao of 2.02 and is later placed in CDATA next to
                // the signed data.
                cabecTXT = "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";
                msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                msgDados = msgDados + "<IdentificacaoNfse>";
                msgDados = msgDados + "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados = msgDados + "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados = msgDados + "</IdentificacaoNfse>";
                if (!String.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados = msgDados + "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados = msgDados + "</InfPedidoCancelamento>";
                msgDados = msgDados + "</Pedido>";

                // assinar o pedido de cancelamento
                string pedidoAssinado = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                {
                    return "";
                }
                msgDados = pedidoAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");
                // As in the TabGovDigital branch, SubstituicaoNfse gets the Id "IdNFSe" plus the
                // note number, so it can carry a second signature.
                msgDados = "<SubstituirNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><SubstituicaoNfse Id=\"IdNFSe" + numeroNFSe.Trim() + "\">" + msgDados + novoRPS + "</SubstituicaoNfse></SubstituirNfseEnvio>";

                // assinar a substituição
                msgDados = Assinar(msgDados, "SubstituicaoNfse", "Id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                {
                    return "";
                }

                string XML = "";
                XML += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
                XML += "<soapenv:Header/>";
                XML += "<soapenv:Body>";
                XML += "<nfse:SubstituirNfseRequest>";
                // The header and the signed data are concatenated into the CDATA sections
                // directly, not through string.Format.
                XML = XML + "<nfseCabecMsg><![CDATA[" + cabecTXT + "]]></nfseCabecMsg>";
                XML = XML + "<nfseDadosMsg><![CDATA[" + msgDados + "]]></nfseDadosMsg>";
                XML += "</nfse:SubstituirNfseRequest>";
                XML += "</soapenv:Body>";
                XML += "</soapenv:Envelope>";

                SoapMsgTx = XML;

                try
                {
                    // chamaWSHTTPS2 also receives the certificate m, unlike chamaWSHTTP2, which
                    // the branches without a client certificate use.
                    SoapMsgRx = chamaWSHTTPS2(cTimeOut, SoapMsgTx, cURL, cMetodo, m, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = string.Format(M5020, e.Message);
                    cResultado = 5020;
                }
                // As in the TabMunSAATRI branch, empty namespace undeclarations are removed before
                // outputXML is extracted.
                msgRetorno = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(msgRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(msgRetorno);
                NfseSubstituida = pegaNfseSubstituida(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                NfseSubstituidora = pegaNfseSubstituidora(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                return msgRetorno;
            }

            //**************************************************
            // AVMB - AVMBNet
            //**************************************************
            if (TabMunAVMB.IndexOf(cMunicipio) > 0)
            {
                // Here versao fills both the versao attribute and versaoDados, and the header
                // declares the dsig prefix along with the common namespace.
                cabecTXT = "<cabecalho versao=\"" + versao.Trim() + "\" xmlns:dsig=\"http://www.w3.org/2000/09/xmldsig#\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";
                msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                msgDados = msgDados + "<IdentificacaoNfse>";
                msgDados = msgDados + "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados = msgDados + "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    string nToken;
                    string nIM;
                    // separaIM_v2 splits IMPrestador into the registration and a token. The token
                    // is written as an extra Token element after InscricaoMunicipal, and neither
                    // part is trimmed here.
                    separaIM_v2(IMPrestador, out nIM, out nToken);
                    msgDados = msgDados + "<InscricaoMunicipal>" + nIM + "</InscricaoMunicipal>";
                    msgDados = msgDados + "<Token>" + nToken + "</Token>";
                }
                msgDados = msgDados + "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados = msgDados + "</IdentificacaoNfse>";
                if (!String.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados = msgDados + "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados = msgDados + "</InfPedidoCancelamento>";
                msgDados = msgDados + "</Pedido>";

                // assinar o pedido de cancelamento
                string pedidoAssinado = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                {
                    return "";
                }
                msgDados = pedidoAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");
                // XML declarations in both uppercase and lowercase UTF-8 are stripped from the new
                // RPS before it is nested and signed.
                msgDados = "<SubstituirNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><SubstituicaoNfse Id=\"IdNFSe" + numeroNFSe.Trim() + "\">" + msgDados + novoRPS.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "").Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "") + "</SubstituicaoNfse></SubstituirNfseEnvio>";

                // assinar a substituição
                msgDados = Assinar(msgDados, "SubstituicaoNfse", "Id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                {
                    return "";
                }

                string XML = "";
                // The envelope makes the service namespace the default. The header and the signed
                // data are embedded as raw XML child elements inside parameters, neither escaped
                // nor in CDATA.
                XML += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns=\"http://nfse.abrasf.org.br\">";
                XML += "<soapenv:Header/>";
                XML += "<soapenv:Body>";
                XML += "<SubstituirNfse>";
                XML += "<parameters>";
                XML = XML + "<nfseCabecMsg>" + cabecTXT + "</nfseCabecMsg>";
                XML = XML + "<nfseDadosMsg>" + msgDados + "</nfseDadosMsg>";
                XML += "</parameters>";
                XML += "</SubstituirNfse>";
                XML += "</soapenv:Body>";
                XML += "</soapenv:Envelope>";

                SoapMsgTx = XML;

                try
                {
                    // chamaWSHTTPS3 takes the same arguments as chamaWSHTTPS2, including the
                    // client certificate m.
                    SoapMsgRx = chamaWSHTTPS3(cTimeOut, SoapMsgTx, cURL, cMetodo, m, proxy, usuario, senha, out cResultado, out msgResultado);
                }
                catch (Exception e)
                {
                    msgResultado = string.Format(M5020, e.Message);
                    cResultado = 5020;
                }

                msgRetorno = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(msgRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(msgRetorno);
                NfseSubstituida = pegaNfseSubstituida(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                NfseSubstituidora = pegaNfseSubstituidora(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                return msgRetorno;
            }

            //**************************************************
            // Tiplan - TIPLAN 
            //**************************************************
            if (TabMunTiplan_v2.IndexOf(cMunicipio) > 0)
            {
                // versao fills both the versao attribute and versaoDados. The single signature
                // covers only the order.
                cabecTXT = string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"{0}\"><versaoDados>{1}</versaoDados></cabecalho>", versao.Trim(), versao.Trim());
                msgDados = "<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                msgDados = msgDados + "<IdentificacaoNfse>";
                msgDados = msgDados + "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados = msgDados + "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados = msgDados + "</IdentificacaoNfse>";
                if (!String.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados = msgDados + "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados = msgDados + "</InfPedidoCancelamento>";
                msgDados = msgDados + "</Pedido>";

                // assinar o pedido de cancelamento
                string pedidoAssinado = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                {
                    return "";
                }
                // SubstituicaoNfse has no Id here, and the proxy receives the header and data as
                // two string arguments.
                msgDados = pedidoAssinado.Replace("<Pedido xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", "<Pedido>");
                msgDados = "<SubstituirNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><SubstituicaoNfse>" + msgDados + novoRPS + "</SubstituicaoNfse></SubstituirNfseEnvio>";

                NFSe_Util.WSTiplanv2.NfseWSService ws = new NFSe_Util.WSTiplanv2.NfseWSService();
                ws.ClientCertificates.Add(m);

                if (!String.IsNullOrEmpty(proxy))
                {
                    System.Net.WebProxy myProxy = new System.Net.WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new System.Net.NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = int.Parse(cTimeOut);
                if (!lIgnoraCertificado)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(ignoreCertCallback);
                }
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                try
                {
                    msgRetorno = ws.SubstituirNfse(cabecTXT, msgDados);

                    if (String.IsNullOrEmpty(msgRetorno))
                    {
                        msgRetorno = "";
                        msgResultado = string.Format(M5018, msgRetorno);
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
                    msgResultado = string.Format(M5015, cTimeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(msgRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(msgRetorno);
                NfseSubstituida = pegaNfseSubstituida(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                NfseSubstituidora = pegaNfseSubstituidora(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                return msgRetorno;
            }

            //*******************************************************************
            // PRONIN-203 3.2.05 
            //*******************************************************************
            if (("[" +
                "3202405-Guarapari/ES]" +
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
                "[3530300-Mirassol/SP]").IndexOf(cMunicipio) > 0)
            {
                // The municipality list is written inline as one string of bracketed entries.
                // Worked example: the first entry "[3202405-Guarapari/ES]" is 22 characters long,
                // so for cMunicipio "3118601-Contagem/MG" IndexOf returns 23, which passes the > 0
                // test. A bare code such as "3118601" matches at the same position.
                cabecTXT = string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"{0}\"><versaoDados>{1}</versaoDados></cabecalho>", versao.Trim(), versao.Trim());
                // The order here has no namespace at all. No Replace is needed before nesting, and
                // the SubstituirNfseEnvio wrapper is also unqualified.
                msgDados = "<Pedido>";
                msgDados = msgDados + "<InfPedidoCancelamento Id=\"Id" + numeroNFSe.Trim() + "\">";
                msgDados = msgDados + "<IdentificacaoNfse>";
                msgDados = msgDados + "<Numero>" + numeroNFSe.Trim() + "</Numero>";
                if (CNPJPrestador.Trim().Length == 14)
                {
                    msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados = msgDados + "<CpfCnpj><Cpf>" + CNPJPrestador.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "<CodigoMunicipio>" + cMunicipio.Trim() + "</CodigoMunicipio>";
                msgDados = msgDados + "</IdentificacaoNfse>";
                if (!String.IsNullOrEmpty(codigoCancelamento))
                {
                    msgDados = msgDados + "<CodigoCancelamento>" + codigoCancelamento.Trim() + "</CodigoCancelamento>";
                }
                msgDados = msgDados + "</InfPedidoCancelamento>";
                msgDados = msgDados + "</Pedido>";

                // assinar o pedido de cancelamento
                string pedidoAssinado = Assinar(msgDados, "InfPedidoCancelamento", "Id", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                {
                    return "";
                }
                msgDados = "<SubstituirNfseEnvio><SubstituicaoNfse>" + pedidoAssinado + novoRPS + "</SubstituicaoNfse></SubstituirNfseEnvio>";

                // The version goes to the service in a Cabecalho SOAP header object assigned to
                // ws.cabecalho, and the call itself takes only the data document.
                NFSe_Util.WSPronin203.Cabecalho ws_cab = new NFSe_Util.WSPronin203.Cabecalho();

                ws_cab.versao = versao.Trim();
                ws_cab.versaoDados = versao.Trim();

                NFSe_Util.WSPronin203.BasicHttpBinding_INFSEGeracao ws = new NFSe_Util.WSPronin203.BasicHttpBinding_INFSEGeracao();
                ws.cabecalho = ws_cab;
                ws.Url = cURL;
                ws.ClientCertificates.Add(m);
                if (!String.IsNullOrEmpty(proxy))
                {
                    System.Net.WebProxy myProxy = new System.Net.WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                    {
                        myProxy.Credentials = new System.Net.NetworkCredential(usuario, senha);
                    }
                    ws.Proxy = myProxy;
                }
                ws.Timeout = int.Parse(cTimeOut);
                if (!lIgnoraCertificado)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(ignoreCertCallback);
                }
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                try
                {
                    msgRetorno = ws.SubstituirNfse(msgDados);

                    if (String.IsNullOrEmpty(msgRetorno))
                    {
                        msgRetorno = "";
                        msgResultado = string.Format(M5018, msgRetorno);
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
                    msgResultado = string.Format(M5015, cTimeOut.ToString(), e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = string.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                listaMensagemRetorno = pegaListaMensagemRetorno_v2(msgRetorno);
                listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(msgRetorno);
                NfseSubstituida = pegaNfseSubstituida(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                NfseSubstituidora = pegaNfseSubstituidora(msgRetorno, out novoNumeroNfse, out codigoVerificacao);
                return msgRetorno;
            }

            //**************************************************
            // Demais municipios
            //**************************************************
            msgResultado = string.Format(M5602, cMunicipio);
            // Reaching here means no table matched cMunicipio. Code 5602 and a message naming the
            // municipality are returned along with an empty string.
            cResultado = 5602;
            return "";
        }
    }
}
