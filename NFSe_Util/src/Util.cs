/*
 * Provides the utility operations of the NFSeLibrary_Interface partial class: version reporting,
 * enveloped XML-DSig signing with an X.509 certificate, SMTP email with attachments, Base64
 * conversion of files and text, XML reindenting and compacting, text file reading, and certificate
 * lookup. Most public methods don't let exceptions escape; they catch them and return an Int32
 * result code together with a message formatted from constants such as M5300 or M7100. Assinar
 * gets its certificate from buscaCertNome, which takes a PFX file path, Base64 PFX bytes or a
 * subject name. The store-based lookups search only currently valid certificates with digital
 * signature key usage in the current user's MY store, and they show a selection dialog when no
 * name is given.
 */
using System;
using System.Xml;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Net.Mail;
using System.Web.Services.Protocols;
using System.Net;

namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        /// <summary>
        /// Builds the version text by formatting MSGVERSAO with the DLL name, version and date
        /// fields.
        /// </summary>
        public String Versao()
        {
            return String.Format(MSGVERSAO, _DLLNOME, _DLLVERSAO, _DLLDATA);
        }
        /// <summary>
        /// The URL outputs stay "NIHIL" if the schema or XML file is missing, fails validation, or
        /// lacks the URL/TelleRio/versao or data elements. A missing element makes the indexer
        /// return null, and reading InnerText on null throws. The return value is the same string
        /// as Versao.
        /// </summary>
        public String Versao2G(out String DLL_nome, out String DLL_versao, out String DLL_data, out String DLL_dataValidade, out String URL_versao, out String URL_data)
        {
            DLL_nome = _DLLNOME;
            DLL_versao = _DLLVERSAO;
            DLL_data = _DLLDATA;
            DLL_dataValidade = _DLLVALIDADE;
            URL_data = "NIHIL";
            URL_versao = "NIHIL";
            XmlReaderSettings settings = new XmlReaderSettings();
            String caminho = "";
            try
            {
                // The application domain's base directory is tried first; if reading it throws,
                // the folder of the running Windows Forms executable is used. Both the xsd and the
                // xml are looked up under NFSE_Util\NFSE_URL below this folder.
                caminho = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory).ToString();
            }
            catch
            {
                caminho = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath).ToString();
            }
            try
            {
                // Adding the schema with a null namespace takes the schema's own targetNamespace.
                // A missing or unreadable xsd throws here and reaches the outer catch. With no
                // validation handler attached, a schema violation in the xml throws during Load
                // and reaches the inner catch.
                settings.Schemas.Add(null, caminho + @"\NFSE_Util\NFSE_URL\WSNFSE.xsd");
                settings.ValidationType = ValidationType.Schema;
                XmlReader objXmlReader = XmlReader.Create(caminho + @"\NFSE_Util\NFSE_URL\WSNFSE.xml", settings);
                XmlDocument xmlFFCERT = new XmlDocument();
                xmlFFCERT.PreserveWhitespace = false;

                try
                {
                    xmlFFCERT.Load(objXmlReader);
                    URL_versao = xmlFFCERT["URL"]["TelleRio"]["versao"].InnerText;
                    URL_data = xmlFFCERT["URL"]["TelleRio"]["data"].InnerText;
                }
                catch
                {
                    URL_data = "NIHIL";
                    URL_versao = "NIHIL";
                }
            }
            catch
            {
                URL_data = "NIHIL";
                URL_versao = "NIHIL";
            }
            return String.Format(MSGVERSAO, _DLLNOME, _DLLVERSAO, _DLLDATA);
        }

        /// <summary>
        /// Signs XMLString with an enveloped signature using the certificate that buscaCertNome
        /// resolves, and returns the signed document text. With no tagAssinatura the whole document
        /// is referenced. Otherwise the only element with that tag name must carry the attribute
        /// named by Atributo, and that attribute's value becomes the "#id" reference. Result codes:
        /// 5300 success, 5302 or 5303 tag missing or repeated, 5307 no attribute name, 5304
        /// attribute absent, 5308 signing error, 5305 XML load error, 5306 certificate error. Every
        /// failure returns an empty string.
        /// </summary>
        public String Assinar(String XMLString, String tagAssinatura, String Atributo, String NomeCertificado,
                    out Int32 cResultado, out String msgResultado)
        {

            // Preset to the success code and message; each failure path below overwrites both
            // outputs.
            cResultado = 5300;
            msgResultado = String.Format(M5300);
            String ret = "";
            try
            {
                X509Certificate2 _cert = new X509Certificate2();
                // buscaCertNome returns 0 for a loaded or picked certificate and 1 for a store
                // match by name. Any value above 1 is an error whose message it has already
                // written, so that code and message are passed through with an empty result.
                cResultado = buscaCertNome(ref NomeCertificado, out msgResultado, ref _cert);
                if (cResultado > 1)
                    return ret;

                String _chavepriv_pem;
                _chavepriv_pem = _cert.GetKeyAlgorithm().ToString();

                //Le o xml passado no parametro
                XmlDocument doc = new XmlDocument();
                // Whitespace-only nodes are dropped on load, so the digest is computed over the
                // compacted document and the returned OuterXml carries no indentation.
                doc.PreserveWhitespace = false;
                try
                {
                    doc.LoadXml(XMLString);

                    if (!String.IsNullOrEmpty(tagAssinatura))
                    {
                        // The count covers the whole document, so the tag must occur exactly once
                        // for the reference target to be unambiguous. For example, two <InfRps>
                        // elements give 5303.
                        int qtde = doc.GetElementsByTagName(tagAssinatura.Trim()).Count;
                        if (qtde == 0)
                        {
                            msgResultado = String.Format(M5302, tagAssinatura.Trim());
                            cResultado = 5302;
                            return "";
                        }
                        if (qtde > 1)
                        {
                            msgResultado = String.Format(M5303, tagAssinatura.Trim());
                            cResultado = 5303;
                            return "";
                        }
                    }
                    try  // faz a assinatura digital 
                    {
                        SignedXml signedXml = new SignedXml(doc);
                        // Any exception from reading the private key or from computing the
                        // signature is caught below and reported as 5308.
                        signedXml.SigningKey = _cert.PrivateKey;
                        Reference reference = new Reference();
                        if (String.IsNullOrEmpty(tagAssinatura))
                        {
                            // An empty URI references the entire document. Combined with the
                            // enveloped transform, the Signature element excludes itself from its
                            // own digest.
                            reference.Uri = "";
                        }
                        else
                        {
                            if (String.IsNullOrEmpty(Atributo))
                            {
                                cResultado = 5307;
                                msgResultado = String.Format(M5307);
                                return "";
                            }
                            // The count check above leaves exactly one match, so Item(0) is that
                            // element and only its attributes are examined.
                            XmlAttributeCollection atc = doc.GetElementsByTagName(tagAssinatura.Trim()).Item(0).Attributes;
                            Boolean naotem = true;

                            // Names are compared exactly against the trimmed Atributo. For
                            // example, Atributo "Id" with <InfRps Id="rps1"> gives the reference
                            // URI "#rps1", while an attribute named "id" would not match and would
                            // lead to 5304.
                            foreach (XmlAttribute attr in atc)
                            {
                                if (attr.Name == Atributo.Trim())
                                {
                                    reference.Uri = "#" + attr.InnerText;
                                    naotem = false;
                                }
                            }
                            if (naotem)
                            {
                                cResultado = 5304;
                                msgResultado = String.Format(M5304, Atributo.Trim(), tagAssinatura);
                                return "";
                            }
                        }
                        // configura a referencia do xml
                        // Create a reference to be signed
                        XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
                        // The enveloped transform comes first so the Signature element, once
                        // appended, is stripped before digesting. C14N canonicalization then runs
                        // on what remains.
                        reference.AddTransform(env);
                        // add uma transforma enveloped no XML 
                        XmlDsigC14NTransform TransformC14 = new XmlDsigC14NTransform();
                        reference.AddTransform(TransformC14);
                        // Transformacao C14n
                        reference.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
                        signedXml.AddReference(reference);
                        // Adiciona a chave publica na assinatura
                        KeyInfo keyInfo = new KeyInfo();
                        // The signer's certificate is embedded in KeyInfo so a verifier can check
                        // the signature from the document alone.
                        keyInfo.AddClause(new KeyInfoX509Data(_cert));
                        signedXml.KeyInfo = keyInfo;
                        // descreve a tag de assinatura
                        signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
                        // computa a assinatura digital
                        signedXml.ComputeSignature();
                        //recebe a tag de assinatura completa <Signature>....</Signature>
                        XmlElement xmlDigitalSignature = signedXml.GetXml();
                        // faz a assinatura ao documento ao mesmo tempo que a tag Signature eh incluida ao documento
                        doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));
                        // The Signature element was appended as the last child of the root
                        // element, whatever element the reference points to. This text is the
                        // returned result.
                        ret = doc.OuterXml;
                        msgResultado = M5300;
                        cResultado = 5300;
                    }
                    catch (System.Exception e)			/*Erro: falha ao tentar realizar a assinatura*/
                    {
                        cResultado = 5308;
                        msgResultado = String.Format(M5308, e.Message);
                        return "";
                    }
                }
                catch (System.Exception e)			/*Erro: falha ao tentar ler a xml*/
                {
                    // Reached when LoadXml or the tag lookup throws; signing errors are handled by
                    // the inner catch, so they never arrive here.
                    cResultado = 5305;
                    msgResultado = String.Format(M5305, e.Message);
                    return "";
                }
            }
            catch (System.Exception e)			/*Erro: falha ao tentar acessar o certificado digital*/
            {
                // Catches exceptions from the certificate step before any XML is parsed; ret is
                // still empty at this point.
                cResultado = 5306;
                msgResultado = String.Format(M5306, e.Message);
            }
            return ret;
        }
        public String CalcSHA1(String Txt)
        {

            return cSha1(Txt);
        }
        public String CalcRSASP(String chave, String nomeCertificado)
        {
            return assinarSP(chave, nomeCertificado);

        }
        /// <summary>
        /// Sends one email through SMTP and returns the result code, with its text in msgResultado:
        /// 7100 sent, 7102 to 7110 and 7112 for missing or invalid parameters, 7106 or 7111 for
        /// attachment problems, 7101 for address, port or send failures. nomeRemetente and arquivos
        /// may be empty. eMailBcc may be blank but not null: it is trimmed before its check, so
        /// null throws and ends as 7101.
        /// </summary>
        public Int32 EnvEmail(String eMailRemetente, String nomeRemetente, String eMailDestinatario, String eMailBcc,
                    String assunto, String mensagem, String arquivos, String smtpCliente, String smtpPorta,
                    String smtpSSL, String smtpUsuario, String smtpSenha, out String msgResultado)
        {

            #region tratamento dos parâmetros
            // Parameters are checked in this fixed order, and only the first one that fails is
            // reported.
            if (String.IsNullOrEmpty(eMailRemetente))
            {
                msgResultado = String.Format(M7102);
                return 7102;
            }
            if (String.IsNullOrEmpty(eMailDestinatario))
            {
                msgResultado = String.Format(M7103);
                return 7103;
            }
            if (String.IsNullOrEmpty(assunto))
            {
                msgResultado = String.Format(M7104);
                return 7104;
            }
            if (String.IsNullOrEmpty(mensagem))
            {
                msgResultado = String.Format(M7105);
                return 7105;
            }
            if (String.IsNullOrEmpty(smtpCliente))
            {
                msgResultado = String.Format(M7107);
                return 7107;
            }
            if (String.IsNullOrEmpty(smtpPorta))
            {
                msgResultado = String.Format(M7108);
                return 7108;
            }
            if (String.IsNullOrEmpty(smtpSSL))
            {
                msgResultado = String.Format(M7112, "");
                return 7112;
            }
            // Only "0" or "1" are accepted after trimming. For example, " 1 " passes and turns on
            // SSL below, while "true" returns 7112 with the raw value in the message.
            if (smtpSSL.Trim() != "0" && smtpSSL.Trim() != "1")
            {
                msgResultado = String.Format(M7112, smtpSSL);
                return 7112;
            }
            if (String.IsNullOrEmpty(smtpUsuario))
            {
                msgResultado = String.Format(M7109);
                return 7109;
            }
            if (String.IsNullOrEmpty(smtpSenha))
            {
                msgResultado = String.Format(M7110);
                return 7110;
            }
            #endregion

            // Created before the try so every exit path, the catches included, can dispose it.
            MailMessage mensagemEmail = new MailMessage();
            String[] emails;
            try
            {
                // A null or empty display name yields an address without one.
                MailAddress remetente = new MailAddress(eMailRemetente, nomeRemetente);
                mensagemEmail.From = remetente;

                // Commas and semicolons both separate recipients, and empty entries are skipped. An
                // invalid address, here or in the sender, is reported as 7101 by the catch below.
                emails = eMailDestinatario.Replace(',', ';').Split(';');
                foreach (String e in emails)
                {
                    if (!String.IsNullOrEmpty(e))
                    {
                        mensagemEmail.To.Add(new MailAddress(e.Trim()));
                    }
                }

                mensagemEmail.Body = mensagem;
                mensagemEmail.Subject = assunto;
                // Every message is sent with high priority.
                mensagemEmail.Priority = MailPriority.High;

                if (!String.IsNullOrEmpty(eMailBcc.Trim()))
                    mensagemEmail.Bcc.Add(new MailAddress(eMailBcc.Trim()));
                #region pega os attachs
                if (!String.IsNullOrEmpty(arquivos))
                {
                    String arqInex = "";
                    try
                    {
                        // The emails array is reused for file paths, split on the same , and ;
                        // separators. Paths are not trimmed, so a space after a separator becomes
                        // part of the path and makes File.Exists fail.
                        emails = arquivos.Replace(',', ';').Split(';');
                        foreach (String arqs in emails)
                        {
                            if (!String.IsNullOrEmpty(arqs))
                            {
                                if (File.Exists(arqs))
                                {
                                    // An empty result from _MimeType means the extension isn't in
                                    // its table, and the attachment is then built without an
                                    // explicit content type.
                                    String mime = _MimeType(arqs);
                                    if (!String.IsNullOrEmpty(mime))
                                        mensagemEmail.Attachments.Add(new Attachment(arqs, new System.Net.Mime.ContentType(mime)));
                                    else
                                        mensagemEmail.Attachments.Add(new Attachment(arqs));
                                }
                                else
                                {
                                    // Missing paths are concatenated with no separator. For
                                    // example, missing "a.pdf" and "b.txt" give "a.pdfb.txt" in
                                    // the 7111 message. The existing files have already been
                                    // attached by then, but the message is disposed without being
                                    // sent.
                                    arqInex += arqs;
                                }

                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        // Errors while attaching report the full exception text, stack trace
                        // included, and return 7106.
                        msgResultado = String.Format(M7106, e.ToString());
                        mensagemEmail.Dispose();
                        return (7106);
                    }
                    if (!String.IsNullOrEmpty(arqInex))
                    {
                        msgResultado = String.Format(M7111, arqInex);
                        mensagemEmail.Dispose();
                        return (7111);
                    }
                }
                #endregion
                // Int32.Parse throws on a non-numeric port such as "25a", and the outer catch
                // reports that as 7101.
                SmtpClient smtp = new SmtpClient(
                                                   smtpCliente,
                                                   Int32.Parse(smtpPorta)
                                                );
                smtp.EnableSsl = (smtpSSL.Trim() == "1");
                // The timeout is in milliseconds: 180000 gives the synchronous Send three minutes.
                smtp.Timeout = 180000;

                // Credentials are always set, with an empty domain; the checks above already
                // required non-empty user and password.
                NetworkCredential cred = new NetworkCredential(smtpUsuario, smtpSenha, "");
                smtp.Credentials = cred;
                try
                {
                    smtp.Send(mensagemEmail);
                }
                catch (System.Exception e)
                {
                    // Send failures share code 7101 with address and port errors; only the message
                    // text tells them apart.
                    msgResultado = String.Format(M7101, e.ToString());
                    mensagemEmail.Dispose();
                    return (7101);
                }
                msgResultado = String.Format(M7100);
                mensagemEmail.Dispose();
                return (7100);

            }
            catch (System.Exception e)
            {
                msgResultado = String.Format(M7101, e.ToString());
                mensagemEmail.Dispose();
                return (7101);
            }
        }
        /// <summary>
        /// Maps a file name to a MIME type by a lowercase suffix test, returning "" when no suffix
        /// matches. The suffix is tested without a dot, so any name ending in these letters
        /// matches; "xdoc" gives application/msword. Order matters only in the sense that
        /// "page.html" doesn't end in "htm" and so reaches the "html" test, and likewise for "tif"
        /// and "tiff".
        /// </summary>
        internal static String _MimeType(String nomeArquivo)
        {
            if (nomeArquivo.ToLower().EndsWith("doc"))
                return "application/msword";
            if (nomeArquivo.ToLower().EndsWith("gif"))
                return "image/gif";
            if (nomeArquivo.ToLower().EndsWith("htm"))
                return "text/html";
            if (nomeArquivo.ToLower().EndsWith("html"))
                return "text/html";
            if (nomeArquivo.ToLower().EndsWith("jpg"))
                return "image/jpeg";
            if (nomeArquivo.ToLower().EndsWith("jpeg"))
                return "image/jpeg";
            if (nomeArquivo.ToLower().EndsWith("pdf"))
                return "application/pdf";
            if (nomeArquivo.ToLower().EndsWith("rtf"))
                return "application/rtf";
            if (nomeArquivo.ToLower().EndsWith("tif"))
                return "image/tif";
            if (nomeArquivo.ToLower().EndsWith("tiff"))
                return "image/tiff";
            if (nomeArquivo.ToLower().EndsWith("txt"))
                return "text/plain";
            if (nomeArquivo.ToLower().EndsWith("xls"))
                return "application/vnd.ms-excel";
            if (nomeArquivo.ToLower().EndsWith("xlm"))
                return "application/vnd.ms-excel";
            if (nomeArquivo.ToLower().EndsWith("zip"))
                return "application/zip";
            return "";

        }
        /// <summary>
        /// Reads the entire file through ReadFile and returns it as Base64 with code 7300. Any
        /// exception, for example a missing file, gives 7301 with its message and an empty string.
        /// </summary>
        public String ConverteArquivoBase64(String NomeArquivo, out Int32 cResultado, out String msgResultado)
        {
            String resp = "";
            try
            {
                resp = Convert.ToBase64String(ReadFile(NomeArquivo));
                msgResultado = String.Format(M7300);
                cResultado = 7300;
                return resp;
            }
            catch (System.Exception e)
            {
                msgResultado = String.Format(M7301, e.Message);
                cResultado = 7301;
                return resp;
            }
        }
        /// <summary>
        /// Opens the file read-only and sizes one buffer from the file's length at open time,
        /// casting it to int. The buffer is then filled by a single Read call.
        /// </summary>
        internal static byte[] ReadFile(String fileName)
        {
            FileStream f = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            int size = (int)f.Length;
            byte[] data = new byte[size];
            size = f.Read(data, 0, size);
            f.Close();
            return data;
        }
        /// <summary>
        /// Parses the XML and writes it back with two-space indentation and CRLF line breaks,
        /// returning 7310. A parse failure gives 7311 and an empty string.
        /// </summary>
        public String IdentaXML(String txtXML, out Int32 cResultado, out String msgResultado)
        {
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(txtXML);
                StringBuilder sb = new StringBuilder();
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = false;
                settings.Indent = true;
                settings.IndentChars = "  ";
                settings.NewLineChars = "\r\n";
                settings.NewLineHandling = NewLineHandling.Replace;
                XmlWriter writer = XmlWriter.Create(sb, settings);
                xmlDoc.Save(writer);
                // Closing flushes the writer, so sb holds the complete text before it is read.
                writer.Close();
                msgResultado = String.Format(M7310);
                cResultado = 7310;

                // A StringBuilder-backed writer declares utf-16, and this replace makes the
                // declaration say UTF-8. It also changes any other "utf-16" text in the document,
                // such as element content.
                return sb.ToString().Replace("utf-16", "UTF-8");
            }
            catch (System.Exception e)
            {
                msgResultado = String.Format(M7311, e.Message);
                cResultado = 7311;
                return "";
            }
        }
        /// <summary>
        /// Reloads the XML with PreserveWhitespace off, so whitespace-only nodes between elements
        /// are dropped and OuterXml comes out as one line; text content keeps its spaces. Returns
        /// 7320, or 7321 and an empty string when parsing fails.
        /// </summary>
        public String EliminaIdentacaoXML(String txtXML, out Int32 cResultado, out String msgResultado)
        {
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.PreserveWhitespace = false;
                xmlDoc.LoadXml(txtXML);

                msgResultado = String.Format(M7320);
                cResultado = 7320;
                return (xmlDoc.OuterXml);
            }
            catch (System.Exception e)
            {
                msgResultado = String.Format(M7321, e.Message);
                cResultado = 7321;
                return "";
            }
        }
        /// <summary>
        /// Reads the file twice, as Windows-1252 and as UTF-8, and returns the shorter of the two
        /// texts. A byte order mark, when present, overrides both encodings because BOM detection
        /// is on. Any I/O error gives 7331 and an empty string.
        /// </summary>
        public String LeArquivoANSI(String nomeArquivo, out Int32 cResultado, out String msgResultado)
        {
            try
            {
                // Windows-1252, the ANSI code page of a Brazilian Windows (Encoding.Default is UTF-8 under Mono).
                StreamReader arq = new StreamReader(nomeArquivo, System.Text.Encoding.GetEncoding(1252), true);
                String txt = arq.ReadToEnd();
                arq.Close();
                StreamReader arq1 = new StreamReader(nomeArquivo, System.Text.Encoding.UTF8, true);
                String txt1 = arq1.ReadToEnd();
                arq1.Close();
                // UTF-8 multibyte sequences decode to fewer characters: "ç" is two bytes, two
                // characters in 1252 but one in UTF-8, so the UTF-8 text wins. In a plain 1252
                // file each invalid UTF-8 byte becomes one replacement character, the lengths tie,
                // and the 1252 text is kept.
                if (txt.Length > txt1.Length)
                    txt = txt1;
                cResultado = 7330;
                msgResultado = String.Format(M7330);
                return txt;
            }
            catch (System.Exception e)
            {
                msgResultado = String.Format(M7331, e.Message);
                cResultado = 7331;
                return "";
            }

        }
        /// <summary>
        /// Encodes with Encoding.Default, so the Base64 output depends on the platform's default
        /// encoding. decodeBase64 uses the same encoding, so on one machine a round trip returns
        /// text that this encoding can represent. Returns 7340, or 7341 on failure.
        /// </summary>
        public String encodeBase64(String txtANSI, out Int32 cResultado, out String msgResultado)
        {

            String resp = "";
            try
            {

                resp = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(txtANSI));
                msgResultado = String.Format(M7340);
                cResultado = 7340;
                return resp;
            }
            catch (System.Exception e)
            {
                msgResultado = String.Format(M7341, e.Message);
                cResultado = 7341;
                return resp;
            }
        }
        /// <summary>
        /// Text that isn't valid Base64 makes FromBase64String throw, giving 7351 and an empty
        /// string; success is 7350.
        /// </summary>
        public String decodeBase64(string txtBase64, out Int32 cResultado, out String msgResultado)
        {
            String resp = "";
            try
            {
                resp = System.Text.Encoding.Default.GetString(Convert.FromBase64String(txtBase64));
                msgResultado = String.Format(M7350);
                cResultado = 7350;
                return resp;
            }
            catch (System.Exception e)
            {
                msgResultado = String.Format(M7351, e.Message);
                cResultado = 7351;
                return resp;
            }
        }
        /// <summary>
        /// Finds a certificate in the current user's MY store and returns its Subject in Nome. With
        /// empty or null Nome a single-selection dialog opens: cancelling gives 5404, a pick gives
        /// 5402. Otherwise Nome is matched against the full subject distinguished name, not a
        /// substring: no match gives 5405 and clears Nome, a match gives 5401. Exceptions give
        /// 5403.
        /// </summary>
        public Int32 PegaNomeCertificado(ref String Nome, out String MsgResultado)
        {
            /*Retorno Success(Int32 == 0), 
             *         Warning(Int32 > 0)
             *         Error 5401-5402(Int32 < 0)
             */
            X509Certificate2 X509Cert = new X509Certificate2();
            MsgResultado = "";
            Int32 iRet = 0;
            try
            {
                X509Store st = new X509Store("MY", StoreLocation.CurrentUser);
                String StrMsg = "Repositório [MY do CurrentUser]:";
                // OpenExistingOnly makes Open throw instead of creating a missing store, and the
                // catch turns that into 5403.
                st.Open(OpenFlags.OpenExistingOnly);
                // FindByTimeValid with the current time drops expired and not-yet-valid
                // certificates. The second Find keeps those whose key usage includes digital
                // signature. With validOnly false, chain trust isn't checked by either.
                X509Certificate2Collection findResult = st.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false).Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);
                if (Nome == "" || Nome == null)
                {
                    Nome = "";
                    X509Certificate2Collection findResultado = X509Certificate2UI.SelectFromCollection(findResult, StrMsg, "Selecione o Certificado Digital para uso no aplicativo", X509SelectionFlag.SingleSelection);
                    if (findResultado.Count == 0)
                    {
                        X509Cert.Reset();
                        MsgResultado = String.Format(M5404);
                        iRet = 5404;
                    }
                    else
                    {
                        X509Cert = findResultado[0];
                        Nome = X509Cert.Subject.ToString();
                        MsgResultado = String.Format(M5402, Nome);
                        iRet = 5402;
                    }
                }
                else
                {
                    X509Certificate2Collection findResultado = findResult.Find(X509FindType.FindBySubjectDistinguishedName, Nome, false);
                    if (findResultado.Count == 0)
                    {
                        X509Cert.Reset();
                        MsgResultado = String.Format(M5405, Nome);
                        Nome = "";
                        iRet = 5405;
                    }
                    else
                    {
                        X509Cert = findResultado[0];
                        Nome = X509Cert.Subject.ToString();
                        MsgResultado = String.Format(M5401);
                        iRet = 5401;
                    }

                }
                st.Close();
                return iRet;
            }
            catch (System.Exception err)
            {
                MsgResultado = String.Format(M5403, err.Message);
                return (5403);
            }


        }
        /// <summary>
        /// Resolves the certificate Assinar signs with and writes it into X509Cert.
        /// "ARQUIVO|path|password" loads a PFX file, "CERTIFICADO|base64|password" loads PFX bytes
        /// from Base64, and any other value is looked up in the MY store, with a dialog when empty.
        /// Returns 0 for a loaded or picked certificate, 1 for a store match by name, and 5403 to
        /// 5408 on errors.
        /// </summary>
        private static Int32 buscaCertNome(ref String Nome, out String MsgResultado, ref X509Certificate2 X509Cert)
        {
            MsgResultado = "";
            Int32 iRet = 5406;
            // Null becomes empty so the StartsWith calls below can't throw.
            if (Nome == "" || Nome == null)
                Nome = "";
            if (Nome.StartsWith("ARQUIVO|"))
            {
                // Everything after the last '|' is masked in messages, so "ARQUIVO|cert.pfx|pwd"
                // appears as "ARQUIVO|cert.pfx|***".
                String nomeSeguro = Nome.Substring(0, Nome.LastIndexOf('|') + 1) + "***";
                try
                {
                    String[] campos = Nome.Split('|');
                    // Fewer than three fields means no password field, as in "ARQUIVO|cert.pfx",
                    // which gives 5407. Fields after the third are ignored.
                    if (campos.Length < 3)
                    {
                        MsgResultado = String.Format(M5407, Nome);
                        return 5407;
                    }
                    try
                    {
                        // Path and password are trimmed. An unreadable file or a wrong password
                        // throws and is reported as 5408.
                        X509Certificate2 cert = new X509Certificate2(campos[1].Trim(), campos[2].Trim());
                        X509Cert = cert;
                        MsgResultado = String.Format(M5402, nomeSeguro);
                        iRet = 0;
                        return iRet;
                    }
                    catch (System.Exception err)
                    {
                        MsgResultado = String.Format(M5408, "[NomeCertificado=" + nomeSeguro + "][Erro=" + err.Message + "]");
                        return 5408;
                    }
                }
                catch (System.Exception err)
                {
                    MsgResultado = String.Format(M5406, "[NomeCertificado=" + nomeSeguro + "][Erro=" + err.Message + "]");
                    return 5406;
                }
            }
            if (Nome.StartsWith("CERTIFICADO|"))
            {
                String nomeSeguro = Nome.Substring(0, Nome.LastIndexOf('|') + 1) + "***";
                try
                {
                    String[] campos = Nome.Split('|');
                    if (campos.Length < 3)
                    {
                        MsgResultado = String.Format(M5407, Nome);
                        return 5407;
                    }
                    try
                    {
                        // Same as the file form, but campos[1] holds the PFX bytes in Base64.
                        // Invalid Base64 also throws inside this try and becomes 5408.
                        X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(campos[1].Trim()), campos[2].Trim());
                        X509Cert = cert;
                        MsgResultado = String.Format(M5402, nomeSeguro);
                        iRet = 0;
                        return iRet;
                    }
                    catch (System.Exception err)
                    {
                        MsgResultado = String.Format(M5408, "[NomeCertificado=" + nomeSeguro + "][Erro=" + err.Message + "]");
                        return 5408;
                    }
                }
                catch (System.Exception err)
                {
                    MsgResultado = String.Format(M5406, "[NomeCertificado=" + nomeSeguro + "][Erro=" + err.Message + "]");
                    return 5406;
                }
            }
            try
            {
                X509Store st = new X509Store("MY", StoreLocation.CurrentUser);
                st.Open(OpenFlags.OpenExistingOnly);
                // Same store filter as PegaNomeCertificado: currently valid certificates with
                // digital signature key usage.
                X509Certificate2Collection findResult = st.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false).Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);
                if (Nome == "" || Nome == null)
                {
                    Nome = "";
                    // Cancelling the dialog gives 5405 with an empty name in the message. A pick
                    // returns 0 and sets Nome to the chosen certificate's Subject.
                    X509Certificate2Collection findResultado = X509Certificate2UI.SelectFromCollection(findResult, "Certificado(s) Digital(is) disponível(is)", "Selecione o Certificado Digital para uso no aplicativo", X509SelectionFlag.SingleSelection);
                    if (findResultado.Count == 0)
                    {
                        X509Cert.Reset();
                        MsgResultado = String.Format(M5405, Nome);
                        iRet = 5405;
                    }
                    else
                    {
                        X509Cert = findResultado[0];
                        Nome = X509Cert.Subject.ToString();
                        MsgResultado = String.Format(M5402, Nome);
                        iRet = 0;
                    }
                }
                else
                {
                    X509Certificate2Collection findResultado = findResult.Find(X509FindType.FindBySubjectDistinguishedName, Nome, false);
                    if (findResultado.Count == 0)
                    {
                        X509Cert.Reset();
                        MsgResultado = String.Format(M5405, Nome);
                        iRet = 5405;
                    }
                    else
                    {
                        X509Cert = findResultado[0];
                        // The message uses the name as passed in, formatted before Nome is
                        // replaced by the certificate's Subject. A name match returns 1, which
                        // Assinar accepts because it fails only on values above 1.
                        MsgResultado = String.Format(M5402, Nome);
                        Nome = X509Cert.Subject.ToString();
                        iRet = 1;
                    }

                }
                st.Close();
                return iRet;
            }
            catch (System.Exception err)
            {
                MsgResultado = String.Format(M5403, err.Message);
                return (5403);
            }
        }

        /// <summary>
        /// Picks a store certificate the same way as PegaNomeCertificado, dialog when Nome is empty
        /// and exact subject match otherwise. It then fills the holder and issuer CN values, the
        /// serial, the validity dates and the CNPJ output from it. Cancel gives 6007, and a failed
        /// match gives 6008 and clears Nome. Exceptions give 6006.
        /// </summary>
        public Int32 PegaDadosCertificado(ref String Nome, out String MsgResultado, out String Titular, out String CNPJ, out String NroSerie,
                                          out String Emissor, out String InicioValidade, out String FimValidade)
        {

            X509Certificate2 X509Cert = new X509Certificate2();
            MsgResultado = "";
            Titular = "";
            NroSerie = "";
            Emissor = "";
            InicioValidade = "";
            FimValidade = "";
            CNPJ = "";
            Int32 iRet = 0;

            try
            {
                X509Store st = new X509Store("MY", StoreLocation.CurrentUser);
                String StrMsg = "Repositório [MY do CurrentUser]:";
                st.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection findResult = st.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false).Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);
                if (Nome == "" || Nome == null)
                {
                    X509Certificate2Collection findResultado = X509Certificate2UI.SelectFromCollection(findResult, StrMsg, "Selecione o Certificado Digital para uso no aplicativo", X509SelectionFlag.SingleSelection);
                    if (findResultado.Count == 0)
                    {
                        X509Cert.Reset();
                        MsgResultado = String.Format(M6007);
                        iRet = 6007;
                    }
                    else
                    {
                        X509Cert = findResultado[0];
                        Nome = X509Cert.Subject.ToString();
                        NroSerie = X509Cert.GetSerialNumberString();
                        // pegaCN reduces the full subject and issuer distinguished names to their
                        // CN values.
                        Titular = pegaCN(X509Cert.SubjectName.Name.ToString());
                        Emissor = pegaCN(X509Cert.IssuerName.Name.ToString());
                        InicioValidade = X509Cert.NotBefore.ToString();
                        FimValidade = X509Cert.NotAfter.ToString();
                        CNPJ = pegaCNPJ(X509Cert);

                        // The length of pegaCNPJ's result selects the code: empty gives 6004, 11
                        // characters give 6002, and any other length gives 6001 in this dialog
                        // branch (6003 in the name branch).
                        if (CNPJ.Length == 0)
                        {
                            MsgResultado = String.Format(M6004);
                            iRet = 6004;
                        }
                        else
                        {
                            if (CNPJ.Length == 11)
                            {
                                MsgResultado = String.Format(M6002);
                                iRet = 6002;
                            }
                            else
                            {
                                MsgResultado = String.Format(M6001);
                                iRet = 6001;
                            }
                        }
                    }
                }
                else
                {
                    X509Certificate2Collection findResultado = findResult.Find(X509FindType.FindBySubjectDistinguishedName, Nome, false);
                    if (findResultado.Count == 0)
                    {
                        X509Cert.Reset();
                        MsgResultado = String.Format(M6008, Nome);
                        Nome = "";
                        iRet = 6008;
                    }
                    else
                    {
                        X509Cert = findResultado[0];
                        Nome = X509Cert.Subject.ToString();
                        NroSerie = X509Cert.GetSerialNumberString();
                        Titular = pegaCN(X509Cert.SubjectName.Name.ToString());
                        Emissor = pegaCN(X509Cert.IssuerName.Name.ToString());
                        InicioValidade = X509Cert.GetEffectiveDateString();
                        FimValidade = X509Cert.GetExpirationDateString();
                        CNPJ = pegaCNPJ(X509Cert);

                        if (CNPJ.Length == 0)
                        {
                            MsgResultado = String.Format(M6004);
                            iRet = 6004;
                        }
                        else
                        {
                            if (CNPJ.Length == 11)
                            {
                                MsgResultado = String.Format(M6002);
                                iRet = 6002;
                            }
                            else
                            {
                                MsgResultado = String.Format(M6003);
                                iRet = 6003;
                            }
                        }
                    }

                }
                // This is skipped for cancel (6007) and not found (6008). In those branches the
                // reset certificate has no private key, so the earlier code is kept there.
                if (iRet != 6007 && iRet != 6008 && !X509Cert.HasPrivateKey)
                {
                    MsgResultado = String.Format(M6005);
                    iRet = 6005;
                }
                st.Close();
                return iRet;

            }
            catch (System.Exception err)
            {
                MsgResultado = String.Format(M6006, err.Message);
                iRet = 6006;
            }
            // Reached only through the catch, with iRet set to 6006.
            return iRet;
        }

        /// <summary>
        /// Splits a distinguished name on commas and returns the trimmed value of the last part
        /// that starts with "CN=" after trimming, or "" if there is none. For example, "CN=Example,
        /// OU=Unit, C=BR" yields "Example". A comma inside the CN value splits it, so only the
        /// piece before the comma is returned.
        /// </summary>
        internal static String pegaCN(String nome)
        {
            String[] campos = nome.Split(',');
            String singular = "";
            foreach (String s in campos)
            {
                if (s.Trim().StartsWith("CN="))
                {
                    singular = s.Replace("CN=", "");
                }

            }
            return (singular.Trim());
        }

    }
}
