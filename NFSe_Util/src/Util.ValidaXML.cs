/*
 * Checks an XML text against the schema set chosen for a municipality code and reports the outcome
 * as a numeric 55xx code with a formatted message. ValidaXML rejects texts shorter than five
 * characters or starting with byte-order-mark characters. It then picks a schema folder and main
 * file for the code, confirms that file exists under the application directory, checks
 * well-formedness with XmlDocument, and hands the text to ValidaXML2. ValidaXML2 runs a parallel
 * municipality chain that loads the schema files into a collection, reads the whole document
 * through a validating reader, and maps the error count to a result. reader_ValidationEventHandler
 * counts and collects errors in _qtdeErrosValidacao and _errosValidacao, which ValidaXML resets at
 * the start of each call and copies into its out parameters afterwards.
 */
using System;
using System.EnterpriseServices;


namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        /// <summary>
        /// Returns one of the 55xx codes, each paired with the M constant of the same number used
        /// for msgResultado. qtdeErros and erroXML carry real content only when ValidaXML2
        /// completes. XML must not be null, since its Length is read before anything else.
        /// </summary>
        public int ValidaXML(String XML, string cMunicipio, out string msgResultado, out int qtdeErros, out string erroXML)
        {
            // Result code. Both final branches assign it (ValidaXML2's result, 5503 from the
            // catch, or 5504), so the method never returns this initial 0.
            Int32 xRetorno = 0;
            // Both names are relative and begin with a backslash, so they are appended directly to
            // caminhoAplicacao, which has no trailing separator.
            string NomeArquivoSchema = "";
            string NomeDiretorioSchema = "";

            // Defaults are set first so every early return leaves all out parameters assigned: the
            // success message, no errors and an empty error text.
            msgResultado = String.Format(M5501);
            erroXML = "";
            qtdeErros = 0;
            // Resets the instance-wide counters before any path that can reach ValidaXML2. The
            // event handler only increments and appends, so without this reset a second call would
            // also report the first call's errors.
            _qtdeErrosValidacao = 0;
            _errosValidacao = "";
            // Guards ToCharArray(0, 5) below, which needs at least five characters. For example,
            // "<a/>" (4 characters) is returned as 5503 with the text quoted in the message.
            if (XML.Length < 5)
            {
                msgResultado = String.Format(M5503, "Conteúdo do XML=" + XML);
                return 5503;
            }

            // The checks below compare the first string characters (UTF-16 code units, not raw
            // bytes) with byte-order-mark patterns, each mapped to its own code. They run in order
            // and the first match returns.
            char[] Head = XML.ToCharArray(0, 5);

            //EF BB BF
            if (Head[0] == 0xEF && Head[1] == 0xBB && Head[2] == 0xBF)
            {
                msgResultado = String.Format(M5507);
                return 5507;
            }
            //FE FF
            if (Head[0] == 0xFE && Head[1] == 0xFF)
            {
                msgResultado = String.Format(M5508);
                return 5508;
            }
            //FF FE
            if (Head[0] == 0xFF && Head[1] == 0xFE)
            {
                msgResultado = String.Format(M5509);
                return 5509;
            }
            //00 00 FE FF
            if (Head[0] == 0x00 && Head[1] == 0x00 && Head[2] == 0xFE && Head[3] == 0xFF)
            {
                msgResultado = String.Format(M5510);
                return 5510;
            }
            //FF FE 00 00 
            if (Head[3] == 0x00 && Head[2] == 0x00 && Head[1] == 0xFE && Head[0] == 0xFF)
            {
                msgResultado = String.Format(M5511);
                return 5511;
            }
            //2B 2F 76 
            if (Head[0] == '+' && Head[1] == '/')
            {
                // Only the two characters "+" and "/" are compared, and a match returns 5512.
                msgResultado = String.Format(M5512);
                return 5512;
            }

            // Chooses the schema folder and main file from the municipality code. Each table is
            // searched as a string with IndexOf, and a branch is taken only when the code is found
            // at a position greater than zero. An empty code gives 0 and so matches no table,
            // while a null code makes IndexOf throw. Branches are tested in order, so a code
            // listed in two tables takes the first one.
            if (TabMunpBH.IndexOf(cMunicipio) > 0 || TabMunFISSLex.IndexOf(cMunicipio) > 0)
            {
                // Folder and file are kept apart so the 5504 message can name the folder where the
                // missing file was expected.
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\BH\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse.xsd";
            }
            else if (TabMunISSNET.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\ISSNET\";
                NomeArquivoSchema = NomeDiretorioSchema + @"servico_enviar_lote_rps_envio.xsd";
            }
            else if (cMunicipio == "2927408")
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\Salvador\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse.xsd";
            }
            else if (TabMunThema.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\Thema\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse.xsd";
            }
            else if (cMunicipio == "4106902")
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\Curitiba\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse.xsd";
            }
            else if (TabMunTiplan.IndexOf(cMunicipio) > 0 || cMunicipio == "2611606")
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\Recife\";
                NomeArquivoSchema = NomeDiretorioSchema + @"tipos_nfse_v01.xsd";
            }
            else if (cMunicipio == "3304557")
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\RJ\";
                NomeArquivoSchema = NomeDiretorioSchema + @"tipos_nfse_v01.xsd";
            }
            else if (cMunicipio == "3550308")
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\SP\";
                NomeArquivoSchema = NomeDiretorioSchema + @"PedidoEnvioLoteRPS_v01.xsd";
            }
            else if (cMunicipio == "4202404")
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\Blumenau\";
                NomeArquivoSchema = NomeDiretorioSchema + @"PedidoEnvioLoteRPS_v01.xsd";
            }
            else if (TabMunAbaco.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\Abaco\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse_v2010.xsd";
            }
            else if (TabMunGINFES_SJC.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\GINFESSJC\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse.XSD";
            }
            else if (TabMunGINFES.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\GINFES\";
                NomeArquivoSchema = NomeDiretorioSchema + @"servico_enviar_lote_rps_envio_v03.XSD";
            }
            else if (TabMunWebISS.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\WebISS\";
                NomeArquivoSchema = NomeDiretorioSchema + @"servico_enviar_lote_rps_envio.XSD";
            }
            else if (TabMunDFS.IndexOf(cMunicipio) > 0 || TabMunDSF.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\DFS\";
                NomeArquivoSchema = NomeDiretorioSchema + @"ReqEnvioLoteRPS.xsd";
            }
            else if (TabMunBetha.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\Betha\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse_v01.xsd";
                // For this provider every "e:" and ":e" sequence is removed anywhere in the text,
                // element content included. For example, "<e:Rps>" becomes "<Rps>", and "xmlns:e="
                // becomes "xmlns=", which turns the prefixed namespace into the default one.
                // Because XML is reassigned here and the StringReader is built later, the
                // rewritten text is what gets parsed and validated.
                XML = XML.Replace("e:", "").Replace(":e", "");
            }
            else if (TabMunISSIntel.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\ISSIntel\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse.xsd";
            }
            else if (TabMunEquiplano.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\Equiplano\";
                NomeArquivoSchema = NomeDiretorioSchema + @"esRecepcionarLoteRpsEnvio_v01.xsd";
            }
            else if (@"[3202405-Guarapari/ES][3118601-Contagem/MG][3113404-Caratinga/MG][3511102-Catanduva/SP][3525201-Jarinu/SP][3504008-Assis/SP][3305505-Saquarema/RJ][4313375-Nova Santa Rita/RS][4201307-Araquari/SC][4310207-Ijui/RS][4205902-Gaspar/SC][4118501-Pato Branco/PR][4309407-Guapore/RS][3541505-Presidente Venceslau/SP][3530300-Mirassol/SP]".IndexOf(cMunicipio) > 0)
            {
                // Inline list of bracketed entries, searched like the tables. Each code follows a
                // "[", so a full code is found at position 1 or later and passes the > 0 test. The
                // search is by substring, so a later piece of an entry, such as "Assis", matches
                // as well.
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\SolBR\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse.xsd";
            }
            else if (TabMunSistemas4R.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\Sistemas4R\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse_v2.0.xsd";
            }
            else if (TabMunSimplISS.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\SimpliSS\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse1.xsd";
            }
            else if (TabMunLexom.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\Lexom\";
                NomeArquivoSchema = NomeDiretorioSchema + @"NFSE.xsd";
            }
            else if (TabMunfintelISS.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\PontaGrossa_v2\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse.xsd";
            }
            else if (TabMunPublica.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\Publica\";
                NomeArquivoSchema = NomeDiretorioSchema + @"schema_nfse_v03.xsd";
            }
            else if (TabMunAMTEC.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\AMTEC\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse_gyn_v02.xsd";
            }
            else if (TabMunDigiFred.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\DigiFred\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse_v02.xsd";
            }
            else if (TabMunISSe.IndexOf(cMunicipio) > 0 || TabMunFiorilli.IndexOf(cMunicipio) > 0 || TabGovDigital.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\ISSe\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse_v2.01.xsd";
            }
            else if (TabMunSAATRI.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\SAATRI\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse_v2.01.xsd";
            }
            else if (TabMunSuperNova.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\SuperNova\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse.xsd";
            }
            else if (TabMunAgili.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\Agili\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfsev100.xsd";
            }
            else if (TabMunJP.IndexOf(cMunicipio) > 0 || TabMuneReceita.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\2.02\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfsev202.xsd";
            }
            else if (TabMunPortalFacil.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\PortalFacil\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse_v01.xsd";
            }
            else if (TabMunSJPinhais.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\SJPinhais\";
                NomeArquivoSchema = NomeDiretorioSchema + @"servico_enviar_lote_rps_envio_v03.XSD";
            }
            else if (TabMunWebISS_v2.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\WebISS_v2\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse_v2_02.xsd";
            }
            else if (TabMunAVMB.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\AVMB\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse_v2_02.xsd";
            }
            else if (TabMunTiplan_v2.IndexOf(cMunicipio) > 0)
            {
                NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\2.03\";
                NomeArquivoSchema = NomeDiretorioSchema + @"nfse_v2-03-2016.xsd";
            }
            else if (@"[3202405-Guarapari/ES][3118601-Contagem/MG][3113404-Caratinga/MG][3511102-Catanduva/SP][3525201-Jarinu/SP][3504008-Assis/SP][3305505-Saquarema/RJ][4313375-Nova Santa Rita/RS][4201307-Araquari/SC][4310207-Ijui/RS][4205902-Gaspar/SC][4118501-Pato Branco/PR][4309407-Guapore/RS][3541505-Presidente Venceslau/SP][3530300-Mirassol/SP]".IndexOf(cMunicipio) > 0)
            {
               NomeDiretorioSchema = @"\NFSE_Util\NFSE_Schemas\2.03\";
               NomeArquivoSchema = NomeDiretorioSchema + @"nfse_v2-03-2016.xsd";
            }
            else
            {
                // No branch matched, so 5502 names the unknown code and no file check or parsing
                // is attempted.
                msgResultado = String.Format(M5502, cMunicipio);
                return 5502;
            }

            // Created only after the dispatch so it wraps the final XML, including the rewrite
            // done for one provider above. ValidaXML2's reader consumes it, so each call needs
            // this fresh instance.
            System.IO.StringReader sr = new System.IO.StringReader(XML);
            string caminhoAplicacao;
            caminhoAplicacao = "";
            try
            {
                // BaseDirectory normally ends with a separator, so GetDirectoryName returns that
                // same directory without it. The schema paths then supply the leading backslash.
                caminhoAplicacao = System.IO.Path.GetDirectoryName(System.AppDomain.CurrentDomain.BaseDirectory).ToString();
            }
            catch
            {
                // If the first lookup throws, the folder of the running executable, as reported by
                // Windows Forms, is used instead.
                caminhoAplicacao = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath).ToString();
            }

            // Only the main schema file is checked here. Companion files loaded in ValidaXML2 are
            // not, so an exception while loading them reaches the catch below as 5503.
            if (System.IO.File.Exists(caminhoAplicacao + NomeArquivoSchema))
            {
                try
                {
                    System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
                    // A null resolver keeps LoadXml from fetching external resources, such as a
                    // referenced DTD, while the text is parsed.
                    xmldoc.XmlResolver = null;
                    // Parsing here makes a malformed text fail as 5503, with the parser's message,
                    // before schema validation starts. A parse error skips ValidaXML2 and leaves
                    // qtdeErros at 0.
                    xmldoc.LoadXml(XML);
                    // ValidaXML2 fills the shared error fields through the event handler, and they
                    // are copied to the out parameters only after it returns.
                    xRetorno = ValidaXML2(sr, cMunicipio, out msgResultado);
                    qtdeErros = _qtdeErrosValidacao;
                    erroXML = _errosValidacao;
                }
                catch (Exception ex)
                {
                    // Any exception from parsing, schema loading or reading becomes 5503 with the
                    // exception message. Counts gathered before the exception are not copied, so
                    // qtdeErros stays 0 and erroXML stays empty.
                    msgResultado = String.Format(M5503, ex.Message);
                    xRetorno = 5503;
                }
            }
            else
            {
                // The message receives the relative path of the main file and the full folder
                // where it was expected. For example, \NFSE_Util\NFSE_Schemas\BH\nfse.xsd is
                // reported with caminhoAplicacao plus \NFSE_Util\NFSE_Schemas\BH\.
                xRetorno = 5504;
                msgResultado = String.Format(M5504, NomeArquivoSchema, caminhoAplicacao + NomeDiretorioSchema);
                qtdeErros = _qtdeErrosValidacao;
            }
            return xRetorno;
        }

        /// <summary>
        /// Validates the text in _XML against the schema files for cMunicipio and turns the event
        /// count into a code. It only reads _qtdeErrosValidacao and _errosValidacao after the
        /// handler has added to them, so it relies on the caller having reset both first.
        /// </summary>
        private Int32 ValidaXML2(System.IO.StringReader _XML, string cMunicipio, out string msgResultado)
        {
            // Layers a schema-validating reader over a text reader that pulls from the caller's
            // StringReader. Validation happens lazily as nodes are read, not when the reader is
            // created.
            System.Xml.XmlValidatingReader objReader = new System.Xml.XmlValidatingReader(new System.Xml.XmlTextReader(_XML));
            objReader.ValidationType = System.Xml.ValidationType.Schema;
            // The resolver stays the default one: with XmlResolver = null the reader ignores the
            // schema collection below and every element only raises "no schema information".
            System.Xml.Schema.XmlSchemaCollection objSchema = new System.Xml.Schema.XmlSchemaCollection();

            // Recomputes the same application directory as ValidaXML, with the same fallback, to
            // build absolute schema paths.
            string NomeArquivoSchema;
            NomeArquivoSchema = "";
            string caminhoAplicacao;
            caminhoAplicacao = "";
            try
            {
                caminhoAplicacao = System.IO.Path.GetDirectoryName(System.AppDomain.CurrentDomain.BaseDirectory).ToString();
            }
            catch
            {
                caminhoAplicacao = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath).ToString();
            }

            // Tests the same conditions in the same order as the chain in ValidaXML, so a
            // municipality added there needs a matching branch here. In each Add the first
            // argument is a namespace name used as the key and the second is the local file that
            // is read. Providers whose schema is split across files get one Add per file, all in
            // the one collection.
            if (TabMunpBH.IndexOf(cMunicipio) > 0 || TabMunFISSLex.IndexOf(cMunicipio) > 0)
            {//http://notabh.pbh.gov.br/nfse.cfm
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\BH\nfse.xsd";
                objSchema.Add("http://www.abrasf.org.br/nfse.xsd", NomeArquivoSchema);
            }
            else if (TabMunISSNET.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\ISSNET\servico_enviar_lote_rps_envio.xsd";
                objSchema.Add("http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_enviar_lote_rps_envio.xsd", NomeArquivoSchema);
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\ISSNET\tipos_simples.xsd";
                objSchema.Add("http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_simples.xsd", NomeArquivoSchema);
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\ISSNET\tipos_complexos.xsd";
                objSchema.Add("http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd", NomeArquivoSchema);
            }
            else if (cMunicipio == "2927408")
            {//http://nfps.salvador.ba.gov.br/sgi
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\Salvador\nfse.xsd";
                objSchema.Add("http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", NomeArquivoSchema);
            }
            else if (TabMunThema.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\Thema\nfse.xsd";
                objSchema.Add("http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", NomeArquivoSchema);
            }
            else if (cMunicipio == "4106902")
            {//http://isscuritiba.curitiba.pr.gov.br/Iss.NfseWeb/Rotinas/NotasEmitidas/WS%20NFS-e%20iss%20curitiba.rar
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\Curitiba\nfse.xsd";
                objSchema.Add("http://isscuritiba.curitiba.pr.gov.br/iss/nfse.xsd", NomeArquivoSchema);
            }
            else if (TabMunTiplan.IndexOf(cMunicipio) > 0 || cMunicipio == "2611606")
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\Recife\tipos_nfse_v01.xsd";
                objSchema.Add("http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", NomeArquivoSchema);
            }
            else if (cMunicipio == "3304557")
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\RJ\tipos_nfse_v01.xsd";
                objSchema.Add("http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", NomeArquivoSchema);
            }
            else if (cMunicipio == "3550308")
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\SP\PedidoEnvioLoteRPS_v01.xsd";
                objSchema.Add("http://www.prefeitura.sp.gov.br/nfe", NomeArquivoSchema);
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\SP\TiposNFe_v01.xsd";
                objSchema.Add("http://www.prefeitura.sp.gov.br/nfe/tipos", NomeArquivoSchema);
            }
            else if (cMunicipio == "4202404")
            {//http://nfse.blumenau.sc.gov.br/infiss/tributacaoWebISSBlu.do?method=acessoNfseRps
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\Blumenau\PedidoEnvioLoteRPS_v01.xsd";
                objSchema.Add("http://nfse.blumenau.sc.gov.br", NomeArquivoSchema);
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\Blumenau\TiposNFe_v01.xsd";
                objSchema.Add("http://nfse.blumenau.sc.gov.br/tipos", NomeArquivoSchema);
            }
            else if (TabMunAbaco.IndexOf(cMunicipio) > 0)
            {//http://noobruno.camacari.ba.gov.br/camacariohomologa/fiscal/nfse/nfse.dll/localizar.pagina?PAG=NFS080
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\Abaco\nfse_v2010.xsd";
                objSchema.Add("http://www.e-nfs.com.br", NomeArquivoSchema);
            }
            else if (TabMunGINFES_SJC.IndexOf(cMunicipio) > 0)
            {//http://nfe.sjc.sp.gov.br/abrasf/_arquivos.aspx
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\GINFESSJC\nfse.xsd";
                objSchema.Add("http:/www.abrasf.org.br/nfse.xsd", NomeArquivoSchema);
            }
            else if (TabMunGINFES.IndexOf(cMunicipio) > 0)
            {//https://e-ginfes.com.br/integracao_abrasf_versao_2_02.jsp
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\GINFES\servico_enviar_lote_rps_envio_v03.xsd";
                objSchema.Add("http://www.ginfes.com.br/servico_enviar_lote_rps_envio_v03.xsd", NomeArquivoSchema);
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\GINFES\tipos_v03.xsd";
                objSchema.Add("http://www.ginfes.com.br/tipos_v03.xsd", NomeArquivoSchema);
            }
            else if (TabMunWebISS.IndexOf(cMunicipio) > 0)
            {//http://fortaleza.webiss.com.br/webiss_2.1/index.php?option=com_joomlaipm&Itemid=57
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\WebISS\servico_enviar_lote_rps_envio.xsd";
                objSchema.Add("http://www.abrasf.org.br/nfse", NomeArquivoSchema);
            }
            else if (TabMunDFS.IndexOf(cMunicipio) > 0 || TabMunDSF.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\DFS\ReqEnvioLoteRPS.xsd";
                objSchema.Add("http://localhost:8080/WsNFe2/lote", NomeArquivoSchema);
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\DFS\Tipos.xsd";
                objSchema.Add("http://localhost:8080/WsNFe2/tp", NomeArquivoSchema);
            }
            else if (TabMunBetha.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\Betha\nfse_v01.xsd";
                objSchema.Add("http://www.betha.com.br/e-nota-contribuinte-ws", NomeArquivoSchema);
            }
            else if (TabMunISSIntel.IndexOf(cMunicipio) > 0)
            {//http://www.issintel.com.br/tucurui/NFSe/Default.aspx?ReturnUrl=/tucurui/NFSE/WSGeralNFSe/Default%2Easpx
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\ISSIntel\nfse.xsd";
                objSchema.Add("", NomeArquivoSchema);
            }
            else if (TabMunEquiplano.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\Equiplano\esRecepcionarLoteRpsEnvio_v01.xsd";
                objSchema.Add("http://www.equiplano.com.br/esnfs", NomeArquivoSchema);
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\Equiplano\TiposEsnfs_v01.xsd";
                objSchema.Add("http://www.equiplano.com.br/esnfs/tipos", NomeArquivoSchema);
            }
            else if (@"[3202405-Guarapari/ES][3118601-Contagem/MG][3113404-Caratinga/MG][3511102-Catanduva/SP][3525201-Jarinu/SP][3504008-Assis/SP][3305505-Saquarema/RJ][4313375-Nova Santa Rita/RS][4201307-Araquari/SC][4310207-Ijui/RS][4205902-Gaspar/SC][4118501-Pato Branco/PR][4309407-Guapore/RS][3541505-Presidente Venceslau/SP][3530300-Mirassol/SP]".IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\SolBR\nfse.xsd";
                objSchema.Add("", NomeArquivoSchema);
            }
            else if (TabMunSistemas4R.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\Sistemas4R\nfse_v2.0.xsd";
                objSchema.Add("http://www.abrasf.org.br/nfse.xsd", NomeArquivoSchema);
            }
            else if (TabMunSimplISS.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\SimplISS\nfse1.xsd";
                // With null, the collection takes the namespace from the schema file's own
                // targetNamespace.
                objSchema.Add(null, NomeArquivoSchema);
            }
            else if (TabMunLexom.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\Lexom\NFSE.xsd";
                objSchema.Add("http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", NomeArquivoSchema);
            }
            else if (TabMunfintelISS.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\PontaGrossa_v2\nfse.xsd";
                objSchema.Add("http://iss.pontagrossa.pr.gov.br/Arquivos/nfse.xsd", NomeArquivoSchema);
            }
            else if (TabMunPublica.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\Publica\schema_nfse_v03.xsd";
                objSchema.Add("http://www.publica.inf.br", NomeArquivoSchema);
            }
            else if (TabMunAMTEC.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\AMTEC\nfse_gyn_v02.xsd";
                objSchema.Add("http://nfse.goiania.go.gov.br/xsd/nfse_gyn_v02.xsd", NomeArquivoSchema);
            }
            else if (TabMunDigiFred.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\DigiFred\nfse_v02.xsd";
                objSchema.Add("http://www.abrasf.org.br/nfse.xsd", NomeArquivoSchema);
            }
            else if (TabMunISSe.IndexOf(cMunicipio) > 0 || TabMunFiorilli.IndexOf(cMunicipio) > 0 || TabGovDigital.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\ISSe\nfse_v2.01.xsd";
                objSchema.Add("http://www.abrasf.org.br/nfse.xsd", NomeArquivoSchema);
            }
            else if (TabMunSAATRI.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\SAATRI\nfse_v2.01.xsd";
                objSchema.Add("http://www.abrasf.org.br/nfse.xsd", NomeArquivoSchema);
            }
            else if (TabMunSuperNova.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\SuperNova\nfse.xsd";
                objSchema.Add("http://www.abrasf.org.br/nfse.xsd", NomeArquivoSchema);
            }
            else if (TabMunAgili.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\Agili\nfsev100.xsd";
                objSchema.Add("http://www.abrasf.org.br/nfse.xsd", NomeArquivoSchema);
            }
            else if (TabMunJP.IndexOf(cMunicipio) > 0 || TabMuneReceita.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\2.02\nfsev202.xsd";
                objSchema.Add("http://www.abrasf.org.br/nfse.xsd", NomeArquivoSchema);
            }
            else if (TabMunPortalFacil.IndexOf(cMunicipio) > 0)
            {//http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\PortalFacil\nfse_v01.xsd";
                objSchema.Add("http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd", NomeArquivoSchema);
            }
            else if (TabMunSJPinhais.IndexOf(cMunicipio) > 0)
            {//http://nfe.sjp.pr.gov.br/ws/nfe_recepcionar_lote_rps.php
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\SJPinhais\servico_enviar_lote_rps_envio_v03.xsd";
                objSchema.Add("http://nfe.sjp.pr.gov.br/servico_enviar_lote_rps_envio_v03.xsd", NomeArquivoSchema);
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\SJPinhais\tipos_v03.xsd";
                objSchema.Add("http://nfe.sjp.pr.gov.br/tipos_v03.xsd", NomeArquivoSchema);
            }
            else if (TabMunWebISS_v2.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\WebISS_v2\nfse_v2_02.xsd";
                objSchema.Add("http://www.abrasf.org.br/nfse.xsd", NomeArquivoSchema);
            }
            else if (TabMunAVMB.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\AVMB\nfse_v2_02.xsd";
                objSchema.Add("http://www.abrasf.org.br/nfse.xsd", NomeArquivoSchema);
            }
            else if (TabMunTiplan_v2.IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\2.03\nfse_v2-03-2016.xsd";
                objSchema.Add("http://www.abrasf.org.br/nfse.xsd", NomeArquivoSchema);
            }
            else if (@"[3202405-Guarapari/ES][3118601-Contagem/MG][3113404-Caratinga/MG][3511102-Catanduva/SP][3525201-Jarinu/SP][3504008-Assis/SP][3305505-Saquarema/RJ][4313375-Nova Santa Rita/RS][4201307-Araquari/SC][4310207-Ijui/RS][4205902-Gaspar/SC][4118501-Pato Branco/PR][4309407-Guapore/RS][3541505-Presidente Venceslau/SP][3530300-Mirassol/SP]".IndexOf(cMunicipio) > 0)
            {
                NomeArquivoSchema = caminhoAplicacao + @"\NFSE_Util\NFSE_Schemas\2.03\nfse_v2-03-2016.xsd";
                objSchema.Add("http://www.abrasf.org.br/nfse.xsd", NomeArquivoSchema);
            }
            else
            {
                // Unknown code, so 5502 is returned before the reader is advanced and no
                // validation events are raised.
                msgResultado = String.Format(M5502, cMunicipio);
                return 5502;
            }

            // The collection and the handler must be attached before the first Read, because each
            // node is validated as the reader reaches it.
            objReader.Schemas.Add(objSchema);
            // With a handler attached, schema violations are passed to
            // reader_ValidationEventHandler instead of being thrown. The empty loop that follows
            // only advances the reader to the end so every node is validated. Malformed markup
            // still throws, and ValidaXML's catch turns that into 5503.
            objReader.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(reader_ValidationEventHandler);

            while (objReader.Read()) { };

            // Classifies by the count the handler built during the read, with zero events giving
            // 5501.
            if (_qtdeErrosValidacao == 0)
            {
                msgResultado = String.Format(M5501);
                return 5501;
            }
            else if (_qtdeErrosValidacao == 1 && _errosValidacao.IndexOf("Signature") > 0)
            {
                // Exactly one event whose text contains "Signature" gets its own code 5506, with
                // the full text in the message. The collected text always starts with "1 -
                // Linha:", so any occurrence of "Signature" lies past position 0 and passes the
                // test.
                msgResultado = String.Format(M5506, _errosValidacao);
                return 5506;
            }
            else
            {
                // Two or more events, or one that does not mention Signature, give 5505. The
                // details stay in _errosValidacao for ValidaXML to copy into erroXML.
                msgResultado = String.Format(M5505);
                return 5505;
            }
        }

        /// <summary>
        /// Called by the validating reader for each validation event. Severity is not checked, so
        /// warnings are counted the same way as errors.
        /// </summary>
        void reader_ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            _qtdeErrosValidacao++;
            _errosValidacao += String.Format("{0} - Linha:{1} Coluna:{2} Erro:{3}\r", _qtdeErrosValidacao, e.Exception.LineNumber, e.Exception.LinePosition, e.Exception.Message);
        }
    }
}
