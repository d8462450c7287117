/*
 * Sends four NFS-e query requests to a municipal web service: a batch by protocol number, an
 * invoice by RPS identification, invoices in a number range, and invoices for services provided.
 * Each public method follows the same sequence. It checks the inputs, validates the licence,
 * resolves the endpoint and envelope settings with SelURLv24, loads the client certificate and
 * builds the request XML by string concatenation. It then optionally signs that XML, wraps it in a
 * SOAP 1.1 or 1.2 envelope, sends it with chamaWSTLS and passes the raw reply to the extractor
 * helpers. Each result code and message comes back through the cResultado and msgResultado out
 * parameters, and an early return yields an empty string.
 */
using System;
using System.Net.Security;
using System.Xml.Schema;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        /// <summary>
        /// Queries a submitted batch by its protocol number and returns the raw reply, also split
        /// into situation, invoice list and the three message lists. The steps run in a fixed
        /// order, and each depends on values produced by the one before. Validation needs the CNPJ,
        /// the licence check needs the trimmed CNPJ, envelope building needs every SelURLv24
        /// output, and signing needs the certificate name that buscaCertNome may rewrite.
        /// </summary>
        public string ConsultaLoteRPS20x(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao,
                                        out string msgDados, out int cResultado, out string msgResultado, string CNPJPrestador,
                                        string IMPrestador, string protocolo, out string situacao, out string listaNFSe,
                                        out string listaMensagemAlertaRetorno, out string listaMensagemRetorno,
                                        out string listaMensagemRetornoLote, out string SoapMsgTx, out string SoapMsgRx,
                                        string proxy, string usuario, string senha, string licenca)
        {
            #region local objects
            // These locals are only placeholders. SelURLv24 overwrites each of them through out
            // parameters, and they decide the endpoint, SOAP version, CDATA wrapping, signing and
            // which XML variant is built.
            String MsgCabec = "";
            String url = "";
            String metodo = "";
            String SOAP_ENV = "";
            String CodCidade = "";
            String schemaURL = "";
            String tpAmb = "";
            // Starts as "false" so that signing is skipped unless SelURLv24 returns exactly the
            // string "true". Any other value, including different casing, leaves the message
            // unsigned.
            String assinarMSG = "false";
            String cnpjpref = "";
            String cUF = "";
            String soapUrl = "";
            String soapStart = "";
            String soapEnd = "";
            String ns = "";
            String CDATA = "";
            String nsTagResposta = "";
            String schemesPath = "";
            String nfseNameSpace = "";
            String schemaFile = "";

            // An empty certificate object is created so that buscaCertNome can fill it through its
            // ref parameter. The same instance is later passed to chamaWSTLS for the TLS call.
            X509Certificate2 clientCert = new X509Certificate2();

            // Every string out parameter is cleared up front, so each early return below leaves
            // the caller with empty strings rather than unassigned values. cResultado is the
            // exception and is set on each return path instead.
            msgResultado = "";
            MsgCabec = "";
            msgDados = "";
            listaNFSe = "";
            listaMensagemAlertaRetorno = "";
            listaMensagemRetorno = "";
            listaMensagemRetornoLote = "";
            situacao = "";
            SoapMsgRx = "";
            SoapMsgTx = "";

            // A null or empty municipality code stops the call at once with code 5601, before any
            // licence or network work is done.
            if (String.IsNullOrEmpty(cMunicipio))
            {
                msgResultado = String.Format(M5601);
                cResultado = 5601;
                return ("");
            }

            // The provider CNPJ is required. Null or empty gives 5605, and a value that
            // ValidarCNPJ rejects gives 5606 with the value placed in the message.
            if (String.IsNullOrEmpty(CNPJPrestador))
            {
                msgResultado = String.Format(M5605);
                cResultado = 5605;
                return ("");
            }
            else
            {
                // The trimmed copy is used only for the licence check. ValidarCNPJ receives the
                // untrimmed argument, while the XML below trims it again on its own.
                cnpjpref = CNPJPrestador.Trim();
                if (!ValidarCNPJ(CNPJPrestador))
                {
                    msgResultado = String.Format(M5606, CNPJPrestador);
                    cResultado = 5606;
                    return ("");
                }
            }
            #endregion

            // Any positive code from ValidaLicenca ends the call, and the message it wrote stays
            // in msgResultado. A code of zero lets the call continue.
            cResultado = ValidaLicenca(tipoAmbiente, cnpjpref, licenca, out msgResultado, "ConsultarLoteRps", true);
            if (cResultado > 0)
            {
                return ("");
            }

            // Selecionar a URL de conexão
            cResultado = SelURLv24(cMunicipio, tipoAmbiente, "ConsultarLoteRps", out soapUrl, out msgResultado, out url, out SOAP_ENV, out schemaURL, out schemesPath,
                                 out tpAmb, out cUF, out metodo, out nsTagResposta, out soapEnd, out soapStart,
                                 out schemaFile, out CodCidade, out CDATA, out ns, out nfseNameSpace,
                                 out assinarMSG);
            // A positive code means no endpoint configuration was found for this municipality,
            // environment and operation, so nothing is sent.
            if (cResultado > 0)
            {
                return ("");
            }

            // Buscar Certificado
            cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref clientCert);
            // Codes 0 and 1 from buscaCertNome both let the call continue, and only codes above 1
            // abort. Because nomeCertificado is passed by ref, Assinar later uses whatever name
            // this lookup settled on.
            if (cResultado > 1)
            {
                return ("");
            }


            // Preparar mensagem de cabeçalho
            MsgCabec = string.Format(MSGCABEC, nfseNameSpace, versao.Trim());

            #region Preparar e assinar XML
            // Preparar XML de envio
            if (CodCidade == "GISS")
            {
                // For the city code "GISS" the request uses its own root namespace plus a prefixed
                // types namespace. Every child of Prestador must therefore carry the tipos:
                // prefix, while Prestador and Protocolo themselves stay in the default namespace.
                msgDados = "<ConsultarLoteRpsEnvio xmlns=" + "\"" + "http://www.giss.com.br/consultar-lote-rps-envio-v2_04.xsd" + "\"" +
                            " xmlns:tipos=" + "\"" + "http://www.giss.com.br/tipos-v2_04.xsd" + "\"" + ">";
                msgDados += "<Prestador>";
                msgDados += "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                // The municipal registration is optional. When it is null or empty the element is
                // left out entirely rather than sent empty.
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                // protocolo, like versao above, is trimmed without a null check, so the caller
                // must pass a non-null string. Its value is inserted as-is, with no XML escaping.
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";
                msgDados += "</ConsultarLoteRpsEnvio>";
                
            }
            else
            {
                // The default variant puts every element under one unprefixed namespace. The
                // element order is the same as in the prefixed variant, with Prestador first and
                // then Protocolo.
                msgDados = "<ConsultarLoteRpsEnvio xmlns=" + '"' + "http://www.abrasf.org.br/nfse.xsd" + '"' + ">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Protocolo>" + protocolo.Trim() + "</Protocolo>";                
                msgDados += "</ConsultarLoteRpsEnvio>";                
            }

  
            // Assinar, se exigido
            if (assinarMSG == "true")
            {
                // Signing replaces msgDados with the signed XML, and the signed text is what the
                // caller later sees in msgDados. The two empty strings are passed unchanged to
                // Assinar.
                msgDados = Assinar(msgDados, "", "", nomeCertificado, out cResultado, out msgResultado);

                // Only code 5300 from Assinar lets the call continue. Any other code returns
                // early, keeping Assinar's code and message.
                if (cResultado != 5300)
                {
                    return ("");
                }
            }
            #endregion

            string soapMSG = "";

            // Copies are made so that the CDATA wrapping below changes only what goes into the
            // envelope. msgDados keeps the plain XML for the caller.
            string cabec = MsgCabec;
            string dados = msgDados;

            // When the endpoint expects CDATA, the header and body are wrapped so that their
            // markup travels as character data inside the SOAP body instead of being parsed as
            // child elements.
            if (CDATA == "true")
            {
                cabec = "<![CDATA[" + cabec + "]]>";
                dados = "<![CDATA[" + dados + "]]>";
            }

            // Only the exact value "1.1" selects the SOAP 1.1 template, and every other value
            // falls through to SOAP 1.2. Both templates take the same four arguments in the same
            // order: method, namespace, header and data.
            if (SOAP_ENV == "1.1")
            {
                soapMSG = string.Format(ENVSOAP11, metodo, ns, cabec, dados);
            }
            else // SOAP 1.2
            {
                soapMSG = string.Format(ENVSOAP12, metodo, ns, cabec, dados);
            }


            string nfseRetorno = "";

            // The envelope is stored before the call, so the caller can see what was sent even if
            // chamaWSTLS throws.
            SoapMsgTx = soapMSG;
            try
            {
                // chamaWSTLS sets cResultado and msgResultado itself on a normal return.
                // soapStart, soapEnd, nsTagResposta and CDATA come straight from SelURLv24 and are
                // passed through unchanged.
                nfseRetorno = chamaWSTLS(url, SoapMsgTx, soapUrl,
                                    cUF, clientCert, proxy,
                                    usuario, senha, out cResultado, out msgResultado,
                                    soapStart, soapEnd, nsTagResposta, CDATA, out SoapMsgRx);
            }
            catch (System.Exception ex)
            {
                // An exception is turned into code 4022 with its message, and the method does not
                // return here. nfseRetorno keeps its empty initial value, and the extractors below
                // still run on it.
                msgResultado = String.Format(M4022, ex.Message);
                cResultado = 4022;
            }

            // All five extractors parse the same reply string independently, so their order does
            // not matter. Each runs even when the call failed.
            situacao = pegaSituacao(nfseRetorno);
            listaNFSe = ExtrairNFSe(nfseRetorno);
            listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(nfseRetorno);
            listaMensagemRetorno = pegaListaMensagemRetorno_v2(nfseRetorno);
            listaMensagemRetornoLote = pegaListaMensagemRetornoLote(nfseRetorno);            
            // On success the caller receives the reply from chamaWSTLS, not the SOAP envelope that
            // was sent, which is available separately in SoapMsgRx.
            return (nfseRetorno);
        }

        /// <summary>
        /// Looks up an invoice by the RPS number, series and type, using the same checks, endpoint
        /// lookup, signing and envelope steps as ConsultaLoteRPS20x. This query returns only the
        /// invoice list and the message list, so there is no situation or lot-message output here.
        /// </summary>
        public string ConsultaNFSeRPS20x(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao,
                                         out string msgDados, out int cResultado, out string msgResultado, string CNPJPrestador,
                                         string IMPrestador, string numeroRPS, string serieRPS, string tipoRPS, out string listaNFSe,
                                         out string listaMensagemRetorno, out string SoapMsgTx, out string SoapMsgRx,
                                         string proxy, string usuario, string senha, string licenca)
        {
            #region local objects
            String MsgCabec = "";
            String url = "";
            String metodo = "";
            String SOAP_ENV = "";
            String CodCidade = "";
            String schemaURL = "";
            String tpAmb = "";
            String assinarMSG = "false";
            String cnpjpref = "";
            String cUF = "";
            String soapUrl = "";
            String soapStart = "";
            String soapEnd = "";
            String ns = "";
            String CDATA = "";
            String nsTagResposta = "";
            String schemesPath = "";
            String nfseNameSpace = "";
            String schemaFile = "";

            X509Certificate2 clientCert = new X509Certificate2();

            msgResultado = "";
            MsgCabec = "";
            msgDados = "";
            listaNFSe = "";
            listaMensagemRetorno = "";            
            SoapMsgRx = "";
            SoapMsgTx = "";

            if (String.IsNullOrEmpty(cMunicipio))
            {
                msgResultado = String.Format(M5601);
                cResultado = 5601;
                return ("");
            }

            if (String.IsNullOrEmpty(CNPJPrestador))
            {
                msgResultado = String.Format(M5605);
                cResultado = 5605;
                return ("");
            }
            else
            {
                cnpjpref = CNPJPrestador.Trim();
                if (!ValidarCNPJ(CNPJPrestador))
                {
                    msgResultado = String.Format(M5606, CNPJPrestador);
                    cResultado = 5606;
                    return ("");
                }
            }
            #endregion

            // This query passes its own operation name to both ValidaLicenca and SelURLv24, so
            // licence and endpoint are checked for this query alone.
            cResultado = ValidaLicenca(tipoAmbiente, cnpjpref, licenca, out msgResultado, "ConsultarNfsePorRps", true);
            if (cResultado > 0)
            {
                return ("");
            }

            // Selecionar a URL de conexão
            cResultado = SelURLv24(cMunicipio, tipoAmbiente, "ConsultarNfsePorRps", out soapUrl, out msgResultado, out url, out SOAP_ENV, out schemaURL, out schemesPath,
                                 out tpAmb, out cUF, out metodo, out nsTagResposta, out soapEnd, out soapStart,
                                 out schemaFile, out CodCidade, out CDATA, out ns, out nfseNameSpace,
                                 out assinarMSG);
            if (cResultado > 0)
            {
                return ("");
            }

            // Buscar Certificado
            cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref clientCert);
            // As in the batch query, codes 0 and 1 from the certificate lookup continue and
            // anything higher aborts.
            if (cResultado > 1)
            {
                return ("");
            }

            // Preparar mensagem de cabeçalho
            MsgCabec = string.Format(MSGCABEC, nfseNameSpace, versao.Trim());

            #region Preparar e assinar XML
            // Preparar XML de envio
            if (CodCidade == "GISS")
            {
                // In the prefixed variant, IdentificacaoRps comes before Prestador. The inner
                // Numero, Serie and Tipo elements take the tipos: prefix, while the two wrappers
                // stay unprefixed.
                msgDados = "<ConsultarNfseRpsEnvio xmlns=" + "\"" + "http://www.giss.com.br/consultar-nfse-rps-envio-v2_04.xsd" + "\"" +
                           " xmlns:tipos=" + "\"" + "http://www.giss.com.br/tipos-v2_04.xsd" + "\"" + ">";
              
                // numeroRPS, serieRPS and tipoRPS are each trimmed without a null check and are
                // always sent. Unlike the registration number, none of them is optional.
                msgDados += "<IdentificacaoRps>";
                msgDados += "<tipos:Numero>" + numeroRPS.Trim() + "</tipos:Numero>";
                msgDados += "<tipos:Serie>" + serieRPS.Trim() + "</tipos:Serie>";
                msgDados += "<tipos:Tipo>" + tipoRPS.Trim() + "</tipos:Tipo>";
                msgDados += "</IdentificacaoRps>";
                msgDados += "<Prestador>";
                msgDados += "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "</ConsultarNfseRpsEnvio>";
                
            }
            else
            {
                // The default variant has the same order as the prefixed one, identification first
                // and then provider, but uses no namespace prefixes.
                msgDados = "<ConsultarNfseRpsEnvio xmlns=" + '"' + "http://www.abrasf.org.br/nfse.xsd" + '"' + ">";
                msgDados += "<IdentificacaoRps>";
                msgDados += "<Numero>" + numeroRPS.Trim() + "</Numero>";
                msgDados += "<Serie>" + serieRPS.Trim() + "</Serie>";
                msgDados += "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
                msgDados += "</IdentificacaoRps>";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "</ConsultarNfseRpsEnvio>";
            }


            // Assinar, se exigido
            if (assinarMSG == "true")
            {
                // The signing rules match the batch query: the signed text replaces msgDados, and
                // any code other than 5300 ends the call.
                msgDados = Assinar(msgDados, "", "", nomeCertificado, out cResultado, out msgResultado);

                if (cResultado != 5300)
                {
                    return ("");
                }
            }
            #endregion

            string soapMSG = "";

            string cabec = MsgCabec;
            string dados = msgDados;

            // The CDATA wrapping affects only the envelope copies, so msgDados still holds the
            // unwrapped, possibly signed, XML.
            if (CDATA == "true")
            {
                cabec = "<![CDATA[" + cabec + "]]>";
                dados = "<![CDATA[" + dados + "]]>";
            }

            if (SOAP_ENV == "1.1")
            {
                soapMSG = string.Format(ENVSOAP11, metodo, ns, cabec, dados);
            }
            else // SOAP 1.2
            {
                soapMSG = string.Format(ENVSOAP12, metodo, ns, cabec, dados);
            }


            string nfseRetorno = "";

            SoapMsgTx = soapMSG;
            try
            {
                // A transport failure is caught below and does not propagate. Callers must
                // therefore check cResultado rather than rely on exceptions.
                nfseRetorno = chamaWSTLS(url, SoapMsgTx, soapUrl,
                                    cUF, clientCert, proxy,
                                    usuario, senha, out cResultado, out msgResultado,
                                    soapStart, soapEnd, nsTagResposta, CDATA, out SoapMsgRx);
            }
            catch (System.Exception ex)
            {
                // After an exception, the reply is empty and the code is 4022, but listaNFSe and
                // listaMensagemRetorno are still filled from that empty reply.
                msgResultado = String.Format(M4022, ex.Message);
                cResultado = 4022;
            }
            // extair a lista de NFSe
            listaNFSe = ExtrairNFSe(nfseRetorno);
            // This query extracts only the invoice list and the general message list from the
            // reply.
            listaMensagemRetorno = pegaListaMensagemRetorno_v2(nfseRetorno);            
            return (nfseRetorno);
        }

        /// <summary>
        /// Lists invoices whose numbers fall in a range, one page at a time, and also returns the
        /// page marker read from the reply. Apart from the Faixa and Pagina elements and the extra
        /// page output, it follows the same steps as the other queries.
        /// </summary>
        public string ConsultaNFSeFaixa20x(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao,
                                           out string msgDados, out int cResultado, out string msgResultado, string CNPJPrestador, 
                                           string IMPrestador, string NumeroNfseInicial, string NumeroNfseFinal, string pagina,                                          
                                           out string listaNFSe, out string proximaPagina, out string listaMensagemRetorno, 
                                           out string SoapMsgTx, out string SoapMsgRx,                                           
                                           string proxy, string usuario, string senha, string licenca)
        {
            #region local objects
            String MsgCabec = "";
            String url = "";
            String metodo = "";
            String SOAP_ENV = "";
            String CodCidade = "";
            String schemaURL = "";
            String tpAmb = "";
            String assinarMSG = "false";
            String cnpjpref = "";
            String cUF = "";
            String soapUrl = "";
            String soapStart = "";
            String soapEnd = "";
            String ns = "";
            String CDATA = "";
            String nsTagResposta = "";
            String schemesPath = "";
            String nfseNameSpace = "";
            String schemaFile = "";

            X509Certificate2 clientCert = new X509Certificate2();

            msgResultado = "";
            MsgCabec = "";
            msgDados = "";
            proximaPagina = "";
            listaNFSe = "";
            listaMensagemRetorno = "";
            SoapMsgRx = "";
            SoapMsgTx = "";

            if (String.IsNullOrEmpty(cMunicipio))
            {
                msgResultado = String.Format(M5601);
                cResultado = 5601;
                return ("");
            }

            if (String.IsNullOrEmpty(CNPJPrestador))
            {
                msgResultado = String.Format(M5605);
                cResultado = 5605;
                return ("");
            }
            else
            {
                cnpjpref = CNPJPrestador.Trim();
                if (!ValidarCNPJ(CNPJPrestador))
                {
                    msgResultado = String.Format(M5606, CNPJPrestador);
                    cResultado = 5606;
                    return ("");
                }
            }
            #endregion

            // The operation name given to the licence check here differs from the one given to
            // SelURLv24 just below. Each function receives its own string.
            cResultado = ValidaLicenca(tipoAmbiente, cnpjpref, licenca, out msgResultado, "ConsultarNfseFaixa", true);
            if (cResultado > 0)
            {
                return ("");
            }

            // Selecionar a URL de conexão
            cResultado = SelURLv24(cMunicipio, tipoAmbiente, "ConsultarNfsePorFaixa", out soapUrl, out msgResultado, out url, out SOAP_ENV, out schemaURL, out schemesPath,
                                 out tpAmb, out cUF, out metodo, out nsTagResposta, out soapEnd, out soapStart,
                                 out schemaFile, out CodCidade, out CDATA, out ns, out nfseNameSpace,
                                 out assinarMSG);
            // The endpoint lookup uses the range operation name, and a positive code stops the
            // call before the certificate is loaded.
            if (cResultado > 0)
            {
                return ("");
            }

            // Buscar Certificado
            cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref clientCert);
            if (cResultado > 1)
            {
                return ("");
            }

            // Preparar mensagem de cabeçalho
            MsgCabec = string.Format(MSGCABEC, nfseNameSpace, versao.Trim());

            #region Preparar e assinar XML
            // Preparar XML de envio
            if (CodCidade == "GISS")
            {
                // In the prefixed variant only the CpfCnpj and InscricaoMunicipal children carry
                // tipos:, while Faixa, its number elements and Pagina stay in the default
                // namespace.
                msgDados = "<ConsultarNfseFaixaEnvio xmlns=" + "\"" + "http://www.giss.com.br/consultar-nfse-faixa-envio-v2_04.xsd" + "\"" +
                            " xmlns:tipos=" + "\"" + "http://www.giss.com.br/tipos-v2_04.xsd" + "\"" + ">";                
                msgDados += "<Prestador>";
                msgDados += "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Faixa>";
                msgDados += "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                // The final number is optional. With NumeroNfseInicial "10" and NumeroNfseFinal
                // empty, Faixa holds only NumeroNfseInicial 10, and the range is open-ended as far
                // as this request goes.
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados += "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados += "</Faixa>";
                // Pagina is always sent and is trimmed without a null check, so the caller must
                // supply it. NumeroNfseInicial is handled the same way.
                msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados += "</ConsultarNfseFaixaEnvio>";
                
            }
            else
            {
                msgDados = "<ConsultarNfseFaixaEnvio xmlns=" + '"' + "http://www.abrasf.org.br/nfse.xsd" + '"' + ">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                msgDados += "<Faixa>";
                msgDados += "<NumeroNfseInicial>" + NumeroNfseInicial.Trim() + "</NumeroNfseInicial>";
                // The same rule applies in the default variant: the end of the range is emitted
                // only when it is non-empty.
                if (!String.IsNullOrEmpty(NumeroNfseFinal))
                {
                    msgDados += "<NumeroNfseFinal>" + NumeroNfseFinal.Trim() + "</NumeroNfseFinal>";
                }
                msgDados += "</Faixa>";
                msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados += "</ConsultarNfseFaixaEnvio>";
            }

            // Assinar, se exigido
            if (assinarMSG == "true")
            {
                msgDados = Assinar(msgDados, "", "", nomeCertificado, out cResultado, out msgResultado);

                if (cResultado != 5300)
                {
                    return ("");
                }
            }
            #endregion

            string soapMSG = "";

            string cabec = MsgCabec;
            string dados = msgDados;

            if (CDATA == "true")
            {
                cabec = "<![CDATA[" + cabec + "]]>";
                dados = "<![CDATA[" + dados + "]]>";
            }

            // The envelope choice is the same here: exactly "1.1" picks SOAP 1.1, and any other
            // value picks 1.2.
            if (SOAP_ENV == "1.1")
            {
                soapMSG = string.Format(ENVSOAP11, metodo, ns, cabec, dados);
            }
            else // SOAP 1.2
            {
                soapMSG = string.Format(ENVSOAP12, metodo, ns, cabec, dados);
            }

            string nfseRetorno = "";

            SoapMsgTx = soapMSG;
            try
            {
                nfseRetorno = chamaWSTLS(url, SoapMsgTx, soapUrl,
                                    cUF, clientCert, proxy,
                                    usuario, senha, out cResultado, out msgResultado,
                                    soapStart, soapEnd, nsTagResposta, CDATA, out SoapMsgRx);
            }
            catch (System.Exception ex)
            {
                // After an exception the code is 4022, and the invoice list, next page and
                // messages are all still read from the empty reply.
                msgResultado = String.Format(M4022, ex.Message);
                cResultado = 4022;
            }
            // extair a lista de NFSe
            listaNFSe = ExtrairNFSe(nfseRetorno);
            // proximaPagina comes from the reply, so the caller can pass it back as pagina in the
            // next request to fetch the following page.
            proximaPagina = pegaProximaPagina(nfseRetorno);
            listaMensagemRetorno = pegaListaMensagemRetorno_v2(nfseRetorno);            
            return (nfseRetorno);
        }

        /// <summary>
        /// Searches for invoices of services provided by the given provider, either by one invoice
        /// number or by a combination of period, customer and intermediary filters, one page at a
        /// time. The filter elements are chosen by a fixed precedence described below, and the
        /// other steps match the other queries.
        /// </summary>
        public string ConsultaNFSeServicoPrestado20x(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao,
                                               out string msgDados, out int cResultado, out string msgResultado, string CNPJPrestador,
                                               string IMPrestador, string NumeroNfse, string DataInicialEmissao, string DataFinalEmissao,
                                               string DataInicialCompetencia, string DataFinalCompetencia,
                                               string CNPJTomador, string CPFTomador, string IMTomador, string CNPJIntermediario, string CPFIntermediario,
                                               string IMIntermediario, string pagina,
                                               out string listaNFSe, out string proximaPagina, out string listaMensagemRetorno,
                                               out string SoapMsgTx, out string SoapMsgRx,
                                               string proxy, string usuario, string senha, string licenca)

        {
            #region local objects
            String MsgCabec = "";
            String url = "";
            String metodo = "";
            String SOAP_ENV = "";
            String CodCidade = "";
            String schemaURL = "";
            String tpAmb = "";
            // assinarMSG and cnpjpref share one line but play the same roles as in the other
            // queries: the signing flag defaults to "false", and the trimmed CNPJ goes to the
            // licence check.
            String assinarMSG = "false"; String cnpjpref = "";
            String cUF = "";
            String soapUrl = "";
            String soapStart = "";
            String soapEnd = "";
            String ns = "";
            String CDATA = "";
            String nsTagResposta = "";
            String schemesPath = "";
            String nfseNameSpace = "";
            String schemaFile = "";

            X509Certificate2 clientCert = new X509Certificate2();

            msgResultado = "";
            MsgCabec = "";
            msgDados = "";
            proximaPagina = "";
            listaNFSe = "";
            listaMensagemRetorno = "";
            SoapMsgRx = "";
            SoapMsgTx = "";

            if (String.IsNullOrEmpty(cMunicipio))
            {
                msgResultado = String.Format(M5601);
                cResultado = 5601;
                return ("");
            }

            if (String.IsNullOrEmpty(CNPJPrestador))
            {
                msgResultado = String.Format(M5605);
                cResultado = 5605;
                return ("");
            }
            else
            {
                cnpjpref = CNPJPrestador.Trim();
                if (!ValidarCNPJ(CNPJPrestador))
                {
                    msgResultado = String.Format(M5606, CNPJPrestador);
                    cResultado = 5606;
                    return ("");
                }
            }
            #endregion

            // The operation name checked by ValidaLicenca is not the one passed to SelURLv24 just
            // below. Each function receives its own string.
            cResultado = ValidaLicenca(tipoAmbiente, cnpjpref, licenca, out msgResultado, "ConsultaNFSeServicoPrestado", true);
            if (cResultado > 0)
            {
                return ("");
            }

            // Selecionar a URL de conexão
            cResultado = SelURLv24(cMunicipio, tipoAmbiente, "ConsultarNfseServicoPrestado", out soapUrl, out msgResultado, out url, out SOAP_ENV, out schemaURL, out schemesPath,
                                 out tpAmb, out cUF, out metodo, out nsTagResposta, out soapEnd, out soapStart,
                                 out schemaFile, out CodCidade, out CDATA, out ns, out nfseNameSpace,
                                 out assinarMSG);
            if (cResultado > 0)
            {
                return ("");
            }

            // Buscar Certificado
            cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref clientCert);
            if (cResultado > 1)
            {
                return ("");
            }

            // Preparar mensagem de cabeçalho
            MsgCabec = string.Format(MSGCABEC, nfseNameSpace, versao.Trim());

            #region Preparar e assinar XML
            // Preparar XML de envio
            if (CodCidade == "GISS")
            {
                // The prefixed variant puts tipos: on every CpfCnpj, Cpf, Cnpj and
                // InscricaoMunicipal element, while Prestador, NumeroNfse, the period, Tomador,
                // Intermediario and Pagina elements stay unprefixed.
                msgDados = "<ConsultarNfseServicoPrestadoEnvio xmlns=" + '"' + "http://www.giss.com.br/consultar-nfse-servico-prestado-envio-v2_04.xsd" + '"' +
                                     " xmlns:tipos=" + '"' + "http://www.giss.com.br/tipos-v2_04.xsd" + '"' + ">";
                msgDados += "<Prestador>";
                msgDados += "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                // A non-empty NumeroNfse takes priority over everything else. When it is given,
                // all period, customer and intermediary arguments are ignored, and only Prestador,
                // NumeroNfse and Pagina are sent.
                if (!String.IsNullOrEmpty(NumeroNfse))
                {
                    msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                }
                else
                {
                    // Only one period is sent. If both start dates are given, only PeriodoEmissao
                    // goes out. Competence dates are used only when the emission start is empty,
                    // and whichever end date goes with the chosen start must be non-null because
                    // it is trimmed unchecked.
                    if (!String.IsNullOrEmpty(DataInicialEmissao))
                    {
                        msgDados += "<PeriodoEmissao>";
                        msgDados += "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
                        msgDados += "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
                        msgDados += "</PeriodoEmissao>";
                    }
                    else if (!String.IsNullOrEmpty(DataInicialCompetencia))
                    {
                        msgDados += "<PeriodoCompetencia>";
                        msgDados += "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
                        msgDados += "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
                        msgDados += "</PeriodoCompetencia>";
                    }
                    // For the customer, a CPF beats a CNPJ. If both are given, only the CPF is
                    // sent, and the customer registration is added only when some customer
                    // document is present.
                    if (!String.IsNullOrEmpty(CPFTomador))
                    {
                        msgDados += "<Tomador>";
                        msgDados += "<tipos:CpfCnpj><tipos:Cpf>" + CPFTomador.Trim() + "</tipos:Cpf></tipos:CpfCnpj>";
                        if (!String.IsNullOrEmpty(IMTomador))
                        {
                            msgDados += "<tipos:InscricaoMunicipal>" + IMTomador.Trim() + "</tipos:InscricaoMunicipal>";
                        }
                        msgDados += "</Tomador>";
                    }
                    else if (!String.IsNullOrEmpty(CNPJTomador))
                    {
                        msgDados += "<Tomador>";
                        msgDados += "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJTomador.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                        if (!String.IsNullOrEmpty(IMTomador))
                        {
                            msgDados += "<tipos:InscricaoMunicipal>" + IMTomador.Trim() + "</tipos:InscricaoMunicipal>";
                        }
                        msgDados += "</Tomador>";
                    }

                    // The intermediary follows the same rule: CPF first, CNPJ only when the CPF is
                    // empty, and no Intermediario element at all when both are empty.
                    if (!String.IsNullOrEmpty(CPFIntermediario))
                    {
                        msgDados += "<Intermediario>";
                        msgDados += "<tipos:CpfCnpj><tipos:Cpf>" + CPFIntermediario.Trim() + "</tipos:Cpf></tipos:CpfCnpj>";
                        if (!String.IsNullOrEmpty(IMIntermediario))
                        {
                            msgDados += "<tipos:InscricaoMunicipal>" + IMIntermediario.Trim() + "</tipos:InscricaoMunicipal>";
                        }
                        msgDados += "</Intermediario>";
                    }
                    else if (!String.IsNullOrEmpty(CNPJIntermediario))
                    {
                        msgDados += "<Intermediario>";
                        msgDados += "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJIntermediario.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                        if (!String.IsNullOrEmpty(IMIntermediario))
                        {
                            msgDados += "<tipos:InscricaoMunicipal>" + IMIntermediario.Trim() + "</tipos:InscricaoMunicipal>";
                        }
                        msgDados += "</Intermediario>";
                    }
                }
                // Pagina is appended after the filters in both branches, so it is always sent and
                // must be non-null.
                msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados += "</ConsultarNfseServicoPrestadoEnvio>";
                
            }
            else
            {
                // The default variant builds the same structure with the same precedence rules,
                // but every element is unprefixed in the single default namespace.
                msgDados = "<ConsultarNfseServicoPrestadoEnvio xmlns=" + '"' + "http://www.abrasf.org.br/nfse.xsd" + '"' + ">";
                msgDados += "<Prestador>";
                msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                if (!String.IsNullOrEmpty(IMPrestador))
                {
                    msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                }
                msgDados += "</Prestador>";
                // In this variant too, a single invoice number replaces all other filters.
                if (!String.IsNullOrEmpty(NumeroNfse))
                {
                    msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                }
                else
                {
                    if (!String.IsNullOrEmpty(DataInicialEmissao))
                    {
                        msgDados += "<PeriodoEmissao>";
                        msgDados += "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
                        msgDados += "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
                        msgDados += "</PeriodoEmissao>";
                    }
                    else if (!String.IsNullOrEmpty(DataInicialCompetencia))
                    {
                        msgDados += "<PeriodoCompetencia>";
                        msgDados += "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
                        msgDados += "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
                        msgDados += "</PeriodoCompetencia>";
                    }
                    // The customer document precedence matches the prefixed variant: CPF first,
                    // then CNPJ.
                    if (!String.IsNullOrEmpty(CPFTomador))
                    {
                        msgDados += "<Tomador>";
                        msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
                        if (!String.IsNullOrEmpty(IMTomador))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                        }
                        msgDados += "</Tomador>";
                    }
                    else if (!String.IsNullOrEmpty(CNPJTomador))
                    {
                        msgDados += "<Tomador>";
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
                        if (!String.IsNullOrEmpty(IMTomador))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                        }
                        msgDados += "</Tomador>";
                    }

                    if (!String.IsNullOrEmpty(CPFIntermediario))
                    {
                        msgDados += "<Intermediario>";
                        msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
                        if (!String.IsNullOrEmpty(IMIntermediario))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
                        }
                        msgDados += "</Intermediario>";
                    }
                    else if (!String.IsNullOrEmpty(CNPJIntermediario))
                    {
                        msgDados += "<Intermediario>";
                        msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
                        if (!String.IsNullOrEmpty(IMIntermediario))
                        {
                            msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
                        }
                        msgDados += "</Intermediario>";
                    }
                }
                msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados += "</ConsultarNfseServicoPrestadoEnvio>";
            }



            // Assinar, se exigido
            if (assinarMSG == "true")
            {
                // Only code 5300 from Assinar lets the call go on. Any other code returns an empty
                // string and keeps Assinar's code and message.
                msgDados = Assinar(msgDados, "", "", nomeCertificado, out cResultado, out msgResultado);

                if (cResultado != 5300)
                {
                    return ("");
                }
            }
            #endregion

            string soapMSG = "";

            string cabec = MsgCabec;
            string dados = msgDados;

            if (CDATA == "true")
            {
                cabec = "<![CDATA[" + cabec + "]]>";
                dados = "<![CDATA[" + dados + "]]>";
            }

            if (SOAP_ENV == "1.1")
            {
                soapMSG = string.Format(ENVSOAP11, metodo, ns, cabec, dados);
            }
            else // SOAP 1.2
            {
                soapMSG = string.Format(ENVSOAP12, metodo, ns, cabec, dados);
            }

            string nfseRetorno = "";

            SoapMsgTx = soapMSG;
            try
            {
                // The call and its error handling match the other queries. An exception becomes
                // code 4022, and the extractors still run on the empty reply.
                nfseRetorno = chamaWSTLS(url, SoapMsgTx, soapUrl,
                                    cUF, clientCert, proxy,
                                    usuario, senha, out cResultado, out msgResultado,
                                    soapStart, soapEnd, nsTagResposta, CDATA, out SoapMsgRx);
            }
            catch (System.Exception ex)
            {
                msgResultado = String.Format(M4022, ex.Message);
                cResultado = 4022;
            }
            // extair a lista de NFSe
            listaNFSe = ExtrairNFSe(nfseRetorno);
            // As in the range query, the page value is read from the reply and can be passed back
            // as pagina to continue the listing.
            proximaPagina = pegaProximaPagina(nfseRetorno);
            listaMensagemRetorno = pegaListaMensagemRetorno_v2(nfseRetorno);
            return (nfseRetorno);
        }

    }
}
