/*
 * Converts between municipal service-invoice XML and the pipe-delimited text that callers of this
 * library exchange. ExtraiNFSe reads a returned XML document and emits one line per invoice,
 * carrying that invoice's XML in base64. The base64 helpers encode and decode through UTF-8.
 * geraLoteRPS works in the other direction: it validates a text batch, turns each non-blank line
 * into an RPS fragment through geraRPS, wraps the fragments in the envelope chosen by the
 * municipality code and signs the result with Assinar. ExtraiNFSe and geraLoteRPS report outcomes
 * through numeric result codes paired with the M-prefixed message constants.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;


namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        #region IdentNFSe


        /// <summary>
        /// Looks for three layouts in a fixed order and reports only the first one present: Nfse
        /// elements, then NFe, then ChaveNFeRPS. qtdeNFSe is the number of elements of that layout.
        /// Result 7400 means lines were produced, 7402 means none of the layouts was found, and
        /// 7401 means an exception occurred. On 7401, any lines already built are discarded and ""
        /// is returned. This covers a null XML argument, text that is not well-formed, and a
        /// missing required child element.
        /// </summary>
        public string ExtraiNFSe(string XML, out int cResultado, out int qtdeNFSe, out string msgResultado)
        {
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                // Namespace prefixes are removed as plain text before parsing.
                // GetElementsByTagName and the child indexers match on qualified names, so this
                // lets the bare names below find elements whatever prefix the sender used.
                // Unprefixed elements in a default namespace already have the bare name as their
                // qualified name.
                xmlDoc.LoadXml(XML.Replace("ns4:", "").Replace("ns5:", "").Replace("ns6:", "").Replace("ns3:", "").Replace("ns2:", "").Replace("ns2:", "").Replace("ns1:", "").Replace("tc:", ""));

                // The match is case-sensitive, so a document using "NFe" never satisfies this
                // test. A document that contains both Nfse and NFe elements is reported only
                // through this branch.
                if (xmlDoc.GetElementsByTagName("Nfse").Count > 0)
                {
                    XmlNodeList nfseNList = xmlDoc.GetElementsByTagName("Nfse");
                    StringBuilder sretNFSe = new StringBuilder();
                    foreach (XmlNode nfseN in nfseNList)
                    {
                        // These five values are required. If InfNfse or any of these children is
                        // absent, the indexer yields null and reading InnerText throws. The outer
                        // handler catches that and turns the whole call into 7401, not just a
                        // skipped invoice.
                        string numeroNfse = nfseN["InfNfse"]["Numero"].InnerText;
                        string dataEmissao = nfseN["InfNfse"]["DataEmissao"].InnerText;
                        string codigoVerificacao = nfseN["InfNfse"]["CodigoVerificacao"].InnerText;
                        string numeroRps = nfseN["InfNfse"]["IdentificacaoRps"]["Numero"].InnerText;
                        string serieRps = nfseN["InfNfse"]["IdentificacaoRps"]["Serie"].InnerText;

                        string outrasInformacoes = "";
                        // OutrasInformacoes is optional. When the element is missing, the
                        // exception from the null indexer is swallowed and the seventh field is
                        // left empty.
                        try
                        {
                            outrasInformacoes = nfseN["InfNfse"]["OutrasInformacoes"].InnerText;
                        }
                        catch
                        {
                            outrasInformacoes = "";
                        }


                        // Each line has seven fields: number, issue date, verification code, RPS
                        // number, RPS series, base64 of this element's XML, and other information.
                        // For example, Numero "15", CodigoVerificacao "AB12", RPS "7" series "A"
                        // and no OutrasInformacoes give "15|<date>|AB12|7|A|<base64>|" with an
                        // empty last field. The base64 holds the XML after prefix removal. Field
                        // values are written as they are, with no escaping of '|'.
                        sretNFSe.AppendLine(string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}", numeroNfse, dataEmissao, codigoVerificacao, numeroRps, serieRps, textToBase64(nfseN.OuterXml), outrasInformacoes));

                    }

                    // Each element appends exactly one line, so this count equals the number of
                    // lines returned.
                    qtdeNFSe = nfseNList.Count;
                    cResultado = 7400;
                    msgResultado = M7400;
                    return sretNFSe.ToString();
                }

                // In the NFe layout, the number and verification code sit under ChaveNFe, the date
                // sits directly under the element and the RPS keys sit under ChaveRPS. Lines have
                // six fields and no other-information column. Any missing child again throws and
                // ends in 7401.
                if (xmlDoc.GetElementsByTagName("NFe").Count > 0)
                {
                    XmlNodeList nfseNList = xmlDoc.GetElementsByTagName("NFe");
                    StringBuilder sretNFSe = new StringBuilder();
                    foreach (XmlNode nfseN in nfseNList)
                    {
                        string numeroNfse = nfseN["ChaveNFe"]["NumeroNFe"].InnerText;
                        string codigoVerificacao = nfseN["ChaveNFe"]["CodigoVerificacao"].InnerText;
                        string dataEmissao = nfseN["DataEmissaoNFe"].InnerText;
                        string numeroRps = nfseN["ChaveRPS"]["NumeroRPS"].InnerText;
                        string serieRps = nfseN["ChaveRPS"]["SerieRPS"].InnerText;

                        sretNFSe.AppendLine(string.Format("{0}|{1}|{2}|{3}|{4}|{5}", numeroNfse, dataEmissao, codigoVerificacao, numeroRps, serieRps, textToBase64(nfseN.OuterXml)));

                    }

                    qtdeNFSe = nfseNList.Count;
                    cResultado = 7400;
                    msgResultado = M7400;
                    return sretNFSe.ToString();
                }

  

                // This layout carries keys only. The date and XML columns are filled with a single
                // space so the six field positions match the NFe lines. For example, NumeroNFe
                // "15", code "AB12", RPS "7" series "A" give "15| |AB12|7|A| ".
                if (xmlDoc.GetElementsByTagName("ChaveNFeRPS").Count > 0)
                {
                    XmlNodeList nfseNList = xmlDoc.GetElementsByTagName("ChaveNFeRPS");
                    StringBuilder sretNFSe = new StringBuilder();
                    foreach (XmlNode nfseN in nfseNList)
                    {
                        string numeroNfse = nfseN["ChaveNFe"]["NumeroNFe"].InnerText;
                        string codigoVerificacao = nfseN["ChaveNFe"]["CodigoVerificacao"].InnerText;
                        string numeroRps = nfseN["ChaveRPS"]["NumeroRPS"].InnerText;
                        string serieRps = nfseN["ChaveRPS"]["SerieRPS"].InnerText;

                        sretNFSe.AppendLine(string.Format("{0}|{1}|{2}|{3}|{4}|{5}", numeroNfse, " ", codigoVerificacao, numeroRps, serieRps, " "));

                    }

                    qtdeNFSe = nfseNList.Count;
                    cResultado = 7400;
                    msgResultado = M7400;
                    return sretNFSe.ToString();
                }





                // No known layout was found. The 7402 message is formatted with the caller's
                // original XML string, prefixes included.
                qtdeNFSe = 0;
                cResultado = 7402;
                msgResultado = string.Format(M7402, XML);
                return "";

            }
            catch (Exception ex)
            {
                // Any failure in parsing or field access lands here. The message carries only the
                // exception text, and no partial output is returned.
                qtdeNFSe = 0;
                cResultado = 7401;
                msgResultado = string.Format(M7401, ex.Message);
                return "";
            }


        }

        #endregion

        #region Conversoes
        #region wrapper
        /// <summary>
        /// The text is encoded as UTF-8, so characters outside 7-bit ASCII, such as accented
        /// letters, are kept. For example, "abc" becomes "YWJj".
        /// </summary>
        internal static String textToBase64(string sAscii)
        { 
            UTF8Encoding encoding = new UTF8Encoding();
            Byte[] bytes = encoding.GetBytes(sAscii);
            return Convert.ToBase64String(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reverses textToBase64; for example, "YWJj" returns "abc". Convert.FromBase64String
        /// throws on null or malformed input. The default UTF8Encoding does not throw on invalid
        /// byte sequences and substitutes the replacement character for them.
        /// </summary>
        private String base64ToText(string sbase64)
        { 
            Byte[] btContent = Convert.FromBase64String(sbase64);
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(btContent, 0, btContent.Length);
        }
        #endregion
        /// <summary>
        /// Public entry point for textToBase64, with the same UTF-8 behaviour.
        /// </summary>
        public string txt2Base64(string txt)
        {
            return textToBase64(txt);
        }

        /// <summary>
        /// Public entry point for base64ToText, reading the bytes as UTF-8. Invalid base64 throws to
        /// the caller.
        /// </summary>
        public string Base642txt(string Base64)
        {
            return base64ToText(Base64);
        }
        #endregion

        #region geraLoteRPS
        /// <summary>
        /// Builds one signed batch document from a multi-line text batch. Checks run in this order,
        /// each returning "" with its own code: empty text 5801, missing or unparsable lot number
        /// 5802, lot number out of range 5803, missing certificate name 5804, then
        /// ValidaLoteRPSTXT's own result, then RPS count 5808. Each non-blank line must then
        /// convert through geraRPS with 5300. The first municipality branch that matches the code
        /// wraps and normally signs the fragments, mapping signing success 5300 to 5800. No branch
        /// match gives 5810, and an exception inside the try gives 5805.
        /// </summary>
        public string geraLoteRPS(string LoteRPSTXT, string nroLote, string nomeCertificado, string cMunicipio, out int resultado, out string msgResultado, out string erros, string licenca)
        {

            erros = "";
            ArrayList alRps = new ArrayList();
            ArrayList alRPSOld = new ArrayList();
            ArrayList alRPSNew = new ArrayList();

            string ret;
            string sLoteRps = "";
            string cnpjPrestador = "";
            string inscMunicipalPrestador = "";
            string lote_rps_id = "";
            string errosRps = "";

            int qtdeRps = 0;

            long nro_lote;


            msgResultado = "";
            resultado = 0;



            // Null and "" are treated alike. Whitespace-only text passes this check and is left to
            // ValidaLoteRPSTXT.
            if ((LoteRPSTXT == null || LoteRPSTXT == ""))
            {
                msgResultado = string.Format(M5801);
                resultado = 5801;
                return "";
            }

            if ((nroLote == null || nroLote == ""))
            {
                msgResultado = string.Format(M5802, "");
                resultado = 5802;
                return "";
            }
            else
            {
                try
                {
                    // Text that is not an integer, or that lies beyond the range of long, throws
                    // here and is reported as 5802, with the raw text placed into the message.
                    nro_lote = long.Parse(nroLote);
                }
                catch
                {
                    msgResultado = string.Format(M5802, nroLote);
                    resultado = 5802;
                    return "";

                }
                // Zero and anything above fifteen nines are rejected. For example,
                // "1000000000000000" (sixteen digits) parses but ends in 5803.
                if (nro_lote == 0 || nro_lote > 999999999999999)
                {
                    msgResultado = string.Format(M5803, nroLote);
                    resultado = 5803;
                    return "";
                }
            }

            if ((nomeCertificado == null || nomeCertificado == ""))
            {
                msgResultado = string.Format(M5804);
                resultado = 5804;
                return "";
            }



            #region validaRPSTXT
            // ValidaLoteRPSTXT supplies the provider CNPJ, the municipal registration and the RPS
            // count that every envelope below embeds. It also fills erros, which is handed back to
            // the caller unchanged. Any positive result stops the batch with that result and
            // message.
            resultado = ValidaLoteRPSTXT(LoteRPSTXT, cMunicipio, out cnpjPrestador, out inscMunicipalPrestador, out qtdeRps, out msgResultado, out erros);
            if (resultado > 0)  //verifica resultado de validaçãpo
            {

                return "";
            }
            // A batch must hold between 1 and 100 RPS inclusive, so 0 or 101 gives 5808 with the
            // count placed into the message.
            if (qtdeRps < 1 || (qtdeRps > 100))
            {
                msgResultado = string.Format(M5808, qtdeRps);
                resultado = 5808;
                return "";
            }

            #endregion




            sLoteRps = "";
            StringReader stringReader = new StringReader(LoteRPSTXT);
            string retLinha = null;
            try
            {
                // Lines that are empty or whitespace-only are skipped without error. Every other
                // line becomes one RPS fragment, in input order.
                while ((retLinha = stringReader.ReadLine()) != null)
                {
                    if (retLinha.Trim() != "")
                    {
                        // geraRPS also returns lote_rps_id, which is overwritten on every call.
                        // The value used in the envelopes is the one from the last non-blank line.
                        // Any result other than 5300 stops the batch, and geraRPS's own code and
                        // message are passed back with "".
                        resultado = geraRPS(cMunicipio, retLinha, nomeCertificado, nroLote, out ret, out errosRps, out lote_rps_id, out msgResultado);
                        if (resultado != 5300)
                        {
                            return "";
                        }
                                               
                        // The XML declaration is removed from each fragment so that the fragments
                        // can be nested inside the envelope, which carries a single declaration of
                        // its own.
                        sLoteRps = sLoteRps + ret.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "");
                    }
                }

                // Reached only after every line has converted with 5300.
                stringReader.Close();

                // The branches below are tested in order, and the first one that matches builds,
                // signs and returns the batch. Each table test selects a branch when IndexOf
                // returns a positive position for the municipality code within that table's
                // string. Codes compared with == select only on an exact match.
                if (TabMunpBH.IndexOf(cMunicipio) > 0)
                {
                    // Fewer than 4 RPS produce a GerarNfseEnvio envelope, while 4 up to 100
                    // produce EnviarLoteRpsEnvio. The inner LoteRps structure is the same in both.
                    if (qtdeRps < 4)  //Gerar
                    {
                        sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<GerarNfseEnvio xmlns=""http://www.abrasf.org.br/nfse.xsd""><LoteRps " + lote_rps_id + @" versao=""1.00""><NumeroLote>" + (nro_lote.ToString()) + @"</NumeroLote><Cnpj>" + cnpjPrestador.Trim() + @"</Cnpj><InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</InscricaoMunicipal><QuantidadeRps>" + qtdeRps + @"</QuantidadeRps><ListaRps>" + sLoteRps + "</ListaRps></LoteRps></GerarNfseEnvio>";
                    }
                    else
                    {
                        sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<EnviarLoteRpsEnvio xmlns=""http://www.abrasf.org.br/nfse.xsd""><LoteRps " + lote_rps_id + @" versao=""1.00""><NumeroLote>" + (nro_lote.ToString()) + @"</NumeroLote><Cnpj>" + cnpjPrestador.Trim() + @"</Cnpj><InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</InscricaoMunicipal><QuantidadeRps>" + qtdeRps + @"</QuantidadeRps><ListaRps>" + sLoteRps + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>";
                    }

                    // Assinar receives the document, the element name, the attribute name and the
                    // certificate name. Only its success code 5300 is rewritten to 5800. Any other
                    // code and message from Assinar are returned together with whatever text it
                    // produced.
                    ret = Assinar(sLoteRps, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);

                    if (resultado == 5300)
                    {
                        msgResultado = string.Format(M5800);
                        resultado = 5800;
                    }

                    return ret;
                }

                if (TabMunFISSLex.IndexOf(cMunicipio) > 0)
                {
                    // This branch replaces the identifier taken from geraRPS with one built from
                    // the CNPJ and the lot number. For example, CNPJ "123" and lot 45 give
                    // Id="lote12345".
                    lote_rps_id = "Id=\"lote" + cnpjPrestador.Trim() + nro_lote.ToString() + "\"";
                    sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<EnviarLoteRpsEnvio xmlns=""http://www.abrasf.org.br/nfse.xsd""><LoteRps " + lote_rps_id + @" versao=""1.00""><NumeroLote>" + (nro_lote.ToString()) + @"</NumeroLote><Cnpj>" + cnpjPrestador.Trim() + @"</Cnpj><InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</InscricaoMunicipal><QuantidadeRps>" + qtdeRps + @"</QuantidadeRps><ListaRps>" + sLoteRps + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>";

                    ret = Assinar(sLoteRps, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);

                    if (resultado == 5300)
                    {
                        msgResultado = string.Format(M5800);
                        resultado = 5800;
                    }

                    return ret;
                }

                if (TabMunISSNET.IndexOf(cMunicipio) > 0)
                {
                    // Here the lot number is written from the caller's nroLote text, not from the
                    // parsed value. A lot given as "007" therefore stays "007", whereas other
                    // branches would write "7". Elements use the tc prefix declared on the root.
                    sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<EnviarLoteRpsEnvio xmlns=""http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_enviar_lote_rps_envio.xsd"" xmlns:tc=""http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd""><LoteRps><tc:NumeroLote>" + (nroLote.ToString()) + @"</tc:NumeroLote><tc:CpfCnpj><tc:Cnpj>" + cnpjPrestador.Trim() + @"</tc:Cnpj></tc:CpfCnpj><tc:InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</tc:InscricaoMunicipal><tc:QuantidadeRps>" + qtdeRps + @"</tc:QuantidadeRps><tc:ListaRps>" + sLoteRps + "</tc:ListaRps></LoteRps></EnviarLoteRpsEnvio>";

                    // Empty element and attribute names are passed to Assinar for this envelope,
                    // unlike the LoteRps/Id pairs used elsewhere.
                    ret = Assinar(sLoteRps, "", "", nomeCertificado, out resultado, out msgResultado);

                    if (resultado == 5300)
                    {
                        msgResultado = string.Format(M5800);
                        resultado = 5800;
                    }

                    return ret;


                }

                if (cMunicipio == "2927408")
                {
                    sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<EnviarLoteRpsEnvio xmlns=""http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd""><LoteRps " + lote_rps_id + @"><NumeroLote>" + (nro_lote.ToString()) + @"</NumeroLote><Cnpj>" + cnpjPrestador.Trim() + @"</Cnpj><InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</InscricaoMunicipal><QuantidadeRps>" + qtdeRps + @"</QuantidadeRps><ListaRps>" + sLoteRps + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>";

                    // The signing attribute name is lowercase "id" here, unlike the "Id" used by
                    // most branches.
                    ret = Assinar(sLoteRps, "LoteRps", "id", nomeCertificado, out resultado, out msgResultado);
                    if (resultado == 5300)
                    {
                        msgResultado = string.Format(M5800);
                        resultado = 5800;

                    }

                    return ret;
                }


                if (cMunicipio == "3304557") //Rio de Janeiro
                {
                    sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<EnviarLoteRpsEnvio xmlns=""http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd""><LoteRps " + lote_rps_id + @"><NumeroLote>" + (nro_lote.ToString()) + @"</NumeroLote><Cnpj>" + cnpjPrestador.Trim() + @"</Cnpj><InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</InscricaoMunicipal><QuantidadeRps>" + qtdeRps + @"</QuantidadeRps><ListaRps>" + sLoteRps + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>";

                    ret = Assinar(sLoteRps, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);

                    if (resultado == 5300)
                    {
                        msgResultado = string.Format(M5800);
                        resultado = 5800;
                    }

                    return ret;
                }

                if (TabMunGINFES.IndexOf(cMunicipio) > 0)
                {
                    sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<EnviarLoteRpsEnvio  xmlns:tipos=""http://www.ginfes.com.br/tipos_v03.xsd"" xmlns=""http://www.ginfes.com.br/servico_enviar_lote_rps_envio_v03.xsd""><LoteRps><tipos:NumeroLote>" + (nro_lote.ToString()) + @"</tipos:NumeroLote><tipos:Cnpj>" + cnpjPrestador.Trim() + @"</tipos:Cnpj><tipos:InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</tipos:InscricaoMunicipal><tipos:QuantidadeRps>" + qtdeRps + @"</tipos:QuantidadeRps><tipos:ListaRps>" + sLoteRps + "</tipos:ListaRps></LoteRps></EnviarLoteRpsEnvio>";

                    ret = Assinar(sLoteRps, "", "", nomeCertificado, out resultado, out msgResultado);

                    if (resultado == 5300)
                    {
                        msgResultado = string.Format(M5800);
                        resultado = 5800;
                    }

                    return ret;
                }

                if (TabMunGINFES_SJC.IndexOf(cMunicipio) > 0)
                {
                    sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<EnviarLoteRpsEnvio xmlns=""http:/www.abrasf.org.br/nfse.xsd""><LoteRps " + lote_rps_id + @" versao=""1.00"" ><NumeroLote>" + (nro_lote.ToString()) + @"</NumeroLote><Cnpj>" + cnpjPrestador.Trim() + @"</Cnpj><InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</InscricaoMunicipal><QuantidadeRps>" + qtdeRps + @"</QuantidadeRps><ListaRps>" + sLoteRps + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>";

                    ret = Assinar(sLoteRps, "", "", nomeCertificado, out resultado, out msgResultado);

                    if (resultado == 5300)
                    {
                        msgResultado = string.Format(M5800);
                        resultado = 5800;
                    }

                    return ret;
                }

                if (cMunicipio == "4106902")  //Curitiba
                {
                    sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<EnviarLoteRpsEnvio xmlns=""http://isscuritiba.curitiba.pr.gov.br/iss/nfse.xsd""><LoteRps " + lote_rps_id + @"><NumeroLote>" + (nro_lote.ToString()) + @"</NumeroLote><Cnpj>" + cnpjPrestador.Trim() + @"</Cnpj><InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</InscricaoMunicipal><QuantidadeRps>" + qtdeRps + @"</QuantidadeRps><ListaRps>" + sLoteRps + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>";

                    ret = Assinar(sLoteRps, "LoteRps", "id", nomeCertificado, out resultado, out msgResultado);

                    if (resultado == 5300)
                    {
                        msgResultado = string.Format(M5800);
                        resultado = 5800;
                    }

                    return ret;
                }

                // Two tables and one exact code share this envelope and the LoteRps/Id signing
                // pair.
                if (TabMunTiplan.IndexOf(cMunicipio) > 0 || (cMunicipio == "2611606") || (TabMunDirecta.IndexOf(cMunicipio) > 0))
                {
                    sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<EnviarLoteRpsEnvio xmlns=""http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd""><LoteRps " + lote_rps_id + @"><NumeroLote>" + (nro_lote.ToString()) + @"</NumeroLote><Cnpj>" + cnpjPrestador.Trim() + @"</Cnpj><InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</InscricaoMunicipal><QuantidadeRps>" + qtdeRps + @"</QuantidadeRps><ListaRps>" + sLoteRps + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>";

                    ret = Assinar(sLoteRps, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);

                    if (resultado == 5300)
                    {
                        msgResultado = string.Format(M5800);
                        resultado = 5800;
                    }

                    return ret;
                }

                if (TabMunWebISS.IndexOf(cMunicipio) > 0)
                {
                    sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<EnviarLoteRpsEnvio xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns=""http://www.abrasf.org.br/nfse""><LoteRps " + lote_rps_id + @"><NumeroLote>" + (nro_lote.ToString()) + @"</NumeroLote><Cnpj>" + cnpjPrestador.Trim() + @"</Cnpj><InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</InscricaoMunicipal><QuantidadeRps>" + qtdeRps + @"</QuantidadeRps><ListaRps>" + sLoteRps + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>";

                    ret = Assinar(sLoteRps, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);

                    if (resultado == 5300)
                    {
                        msgResultado = string.Format(M5800);
                        resultado = 5800;
                    }

                    return ret;
                }
       


                if (TabMunAbaco.IndexOf(cMunicipio) > 0)
                {
                    // Inside this table, one exact code gets an envelope with no namespace, and
                    // every other code in the table gets the namespaced envelope. Both are signed
                    // the same way.
                    if (cMunicipio == "1302603")
                    {
                        sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<EnviarLoteRpsEnvio><LoteRps " + lote_rps_id + @"><NumeroLote>" + (nro_lote.ToString()) + @"</NumeroLote><Cnpj>" + cnpjPrestador.Trim() + @"</Cnpj><InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</InscricaoMunicipal><QuantidadeRps>" + qtdeRps + @"</QuantidadeRps><ListaRps>" + sLoteRps + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>";
                    }
                    else
                    {
                        sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<EnviarLoteRpsEnvio xmlns=""http://www.e-nfs.com.br""><LoteRps " + lote_rps_id + @"><NumeroLote>" + (nro_lote.ToString()) + @"</NumeroLote><Cnpj>" + cnpjPrestador.Trim() + @"</Cnpj><InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</InscricaoMunicipal><QuantidadeRps>" + qtdeRps + @"</QuantidadeRps><ListaRps>" + sLoteRps + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>";
                    }

                    ret = Assinar(sLoteRps, "LoteRps", "id", nomeCertificado, out resultado, out msgResultado);

                    if (resultado == 5300)
                    {
                        msgResultado = string.Format(M5800);
                        resultado = 5800;
                    }
                    return ret;
                }

                if (TabMunBetha.IndexOf(cMunicipio) > 0)
                {
                    sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<e:EnviarLoteRpsEnvio xmlns:e=""http://www.betha.com.br/e-nota-contribuinte-ws""><LoteRps " + lote_rps_id + @"><NumeroLote>" + (nro_lote.ToString()) + @"</NumeroLote><Cnpj>" + cnpjPrestador.Trim() + @"</Cnpj><InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</InscricaoMunicipal><QuantidadeRps>" + qtdeRps + @"</QuantidadeRps><ListaRps>" + sLoteRps + "</ListaRps></LoteRps></e:EnviarLoteRpsEnvio>";

                    ret = Assinar(sLoteRps, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);

                    if (resultado == 5300)
                    {
                        msgResultado = string.Format(M5800);
                        resultado = 5800;
                    }

                    return ret;
                }

                if (TabMunISSIntel.IndexOf(cMunicipio) > 0)
                {
                    sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<EnviarLoteRpsEnvio xmlns=""http://www.abrasf.org.br/nfse.xsd""><LoteRps " + lote_rps_id + @" versao=""1.0""><NumeroLote>" + (nro_lote.ToString()) + @"</NumeroLote><Cnpj>" + cnpjPrestador.Trim() + @"</Cnpj><InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</InscricaoMunicipal><QuantidadeRps>" + qtdeRps + @"</QuantidadeRps><ListaRps>" + sLoteRps + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>";

                    ret = Assinar(sLoteRps, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);

                    if (resultado == 5300)
                    {
                        msgResultado = string.Format(M5800);
                        resultado = 5800;
                    }
                    return ret;
                }

                // This membership list is written inline as a bracketed string, so the same
                // substring search applies to it. The envelope carries no namespace and no
                // identifier attribute.
                if ((("[3202405-Guarapari/ES][3118601-Contagem/MG][3113404-Caratinga/MG][3511102-Catanduva/SP][3525201-Jarinu/SP][3504008-Assis/SP][3305505-Saquarema/RJ][4313375-Nova Santa Rita/RS][4201307-Araquari/SC][4310207-Ijui/RS][4205902-Gaspar/SC][4118501-Pato Branco/PR][4309407-Guapore/RS][3541505-Presidente Venceslau/SP][3530300-Mirassol/SP]").IndexOf(cMunicipio) > 0))
                {
                    sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<EnviarLoteRpsEnvio><LoteRps><NumeroLote>" + (nro_lote.ToString()) + @"</NumeroLote><Cnpj>" + cnpjPrestador.Trim() + @"</Cnpj><InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</InscricaoMunicipal><QuantidadeRps>" + qtdeRps + @"</QuantidadeRps><ListaRps>" + sLoteRps + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>";

                    ret = Assinar(sLoteRps, "", "", nomeCertificado, out resultado, out msgResultado);

                    if (resultado == 5300)
                    {
                        msgResultado = string.Format(M5800);
                        resultado = 5800;
                    }

                    return ret;
                }

                if (TabMunSimplISS.IndexOf(cMunicipio) > 0)
                {
                    sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<sis:EnviarLoteRpsEnvio  xmlns:sis=""http://www.sistema.com.br/Sistema.Ws.Nfse"" xmlns:nfse=""http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd""><nfse:LoteRps><nfse:NumeroLote>" + (nro_lote.ToString()) + @"</nfse:NumeroLote><nfse:Cnpj>" + cnpjPrestador.Trim() + @"</nfse:Cnpj><nfse:InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</nfse:InscricaoMunicipal><nfse:QuantidadeRps>" + qtdeRps + @"</nfse:QuantidadeRps><nfse:ListaRps>" + sLoteRps + "</nfse:ListaRps></nfse:LoteRps></sis:EnviarLoteRpsEnvio>";

                    ret = Assinar(sLoteRps, "", "", nomeCertificado, out resultado, out msgResultado);

                    if (resultado == 5300)
                    {
                        msgResultado = string.Format(M5800);
                        resultado = 5800;
                    }

                    return ret;
                }

                if (TabMunLexom.IndexOf(cMunicipio) > 0)
                {
                    sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<EnviarLoteRpsEnvio xmlns=""http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd""><LoteRps " + lote_rps_id + @"><NumeroLote>" + (nro_lote.ToString()) + @"</NumeroLote><Cnpj>" + cnpjPrestador.Trim() + @"</Cnpj><InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</InscricaoMunicipal><QuantidadeRps>" + qtdeRps + @"</QuantidadeRps><ListaRps>" + sLoteRps + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>";

                    ret = Assinar(sLoteRps, "LoteRps", "id", nomeCertificado, out resultado, out msgResultado);

                    if (resultado == 5300)
                    {
                        msgResultado = string.Format(M5800);
                        resultado = 5800;
                    }
                    return ret;
                }

                if (TabMunThema.IndexOf(cMunicipio) > 0)
                {
                    // This is the only branch whose declaration names ISO-8859-1 and not UTF-8.
                    // The fragments inside it had their UTF-8 declarations removed earlier.
                    sLoteRps = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>" + @"<EnviarLoteRpsEnvio xmlns=""http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd""><LoteRps><NumeroLote>" + (nro_lote.ToString()) + @"</NumeroLote><Cnpj>" + cnpjPrestador.Trim() + @"</Cnpj><InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</InscricaoMunicipal><QuantidadeRps>" + qtdeRps + @"</QuantidadeRps><ListaRps>" + sLoteRps + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>";

                    ret = Assinar(sLoteRps, "", "", nomeCertificado, out resultado, out msgResultado);

                    if (resultado == 5300)
                    {
                        msgResultado = string.Format(M5800);
                        resultado = 5800;
                    }
                    return ret;
                }

                if (TabMunPublica.IndexOf(cMunicipio) > 0)
                {
                    sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<EnviarLoteRpsEnvio xmlns=""http://www.publica.inf.br"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""http://www.publica.inf.br schema_nfse_v02.xsd""><LoteRps versao=""1.00""><NumeroLote>" + (nro_lote.ToString()) + @"</NumeroLote><Cnpj>" + cnpjPrestador.Trim() + @"</Cnpj><InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</InscricaoMunicipal><QuantidadeRps>" + qtdeRps + @"</QuantidadeRps><ListaRps>" + sLoteRps + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>";

                    // This branch does not call Assinar, and the certificate name is not used for
                    // it. The envelope is returned unsigned, still with 5800.
                    ret = sLoteRps;
                    msgResultado = string.Format(M5800);
                    resultado = 5800;

                    return ret;

                }

                if (TabMunPortalFacil.IndexOf(cMunicipio) > 0)  //Ipatinga
                {
                    sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<EnviarLoteRpsEnvio xmlns=""http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd""><LoteRps " + lote_rps_id + @" versao=""1.00""><NumeroLote>" + (nro_lote.ToString()) + @"</NumeroLote><Cnpj>" + cnpjPrestador.Trim() + @"</Cnpj><InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</InscricaoMunicipal><QuantidadeRps>" + qtdeRps + @"</QuantidadeRps><ListaRps>" + sLoteRps + "</ListaRps></LoteRps></EnviarLoteRpsEnvio>";

                    ret = Assinar(sLoteRps, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);

                    if (resultado == 5300)
                    {
                        msgResultado = string.Format(M5800);
                        resultado = 5800;
                    }
                    return ret;
                }

                if (TabMunSJPinhais.IndexOf(cMunicipio) > 0)
                {
                    // The identifier is built from the trimmed lot text, while NumeroLote uses the
                    // parsed value. For example, nroLote " 012 " gives Id="L012" but NumeroLote
                    // 12.
                    sLoteRps = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + @"<EnviarLoteRpsEnvio  xmlns:tipos=""http://nfe.sjp.pr.gov.br/tipos_v03.xsd"" xmlns=""http://nfe.sjp.pr.gov.br/servico_enviar_lote_rps_envio_v03.xsd""><LoteRps Id=""L" + nroLote.Trim() + @"""><tipos:NumeroLote>" + (nro_lote.ToString()) + @"</tipos:NumeroLote><tipos:Cnpj>" + cnpjPrestador.Trim() + @"</tipos:Cnpj><tipos:InscricaoMunicipal>" + inscMunicipalPrestador.Trim() + @"</tipos:InscricaoMunicipal><tipos:QuantidadeRps>" + qtdeRps + @"</tipos:QuantidadeRps><tipos:ListaRps>" + sLoteRps + "</tipos:ListaRps></LoteRps></EnviarLoteRpsEnvio>";

                    ret = Assinar(sLoteRps, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);

                    if (resultado == 5300)
                    {
                        msgResultado = string.Format(M5800);
                        resultado = 5800;
                    }

                    return ret;
                }

                // No branch matched the municipality code. The 5810 result falls through to the
                // final return of "".
                msgResultado = string.Format(M5810, cMunicipio);
                resultado = 5810;


            }
            catch (Exception ex)
            {
                // Any exception thrown while converting lines, building envelopes or signing ends
                // here with 5805 and the exception text. No partial batch is returned.
                msgResultado = string.Format(M5805, ex.Message);
                resultado = 5805;
            }

            // Only the 5810 and 5805 paths reach this point. Every successful branch and every
            // early failure returns before it.
            return "";
        }
        #endregion
    }
}
