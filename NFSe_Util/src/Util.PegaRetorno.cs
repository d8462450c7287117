/*
 * Helpers on the Util partial class read replies from NFSe web services, pick a signing
 * certificate and send e-mail. The XML readers share one pattern: empty input gives "", namespace
 * prefixes are stripped from the raw text, the text is loaded into an XmlDocument, and the first
 * matching element is read. Most of them turn any failure into an empty string. Each reader comes
 * in two tag families, such as Erro/NumeroLote and erro/nrLote, which the numbered variants
 * handle. The methods share no state beyond the class's message constants, so they can be called
 * in any order.
 */
using System;
using System.Collections.Generic;
using System.Web.Services;
using System.Xml;
using System.IO;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Mail;
using System.Net.Mime;
using NFSe_Util;


namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        /// <summary>
        /// Flattens every Erro and then every Alerta element into lines of the form
        /// "Codigo|Descricao|ChaveRPS ChaveNFe", each ended by "\r". For example, one Erro with
        /// Codigo E4 and Descricao "Lote vazio" yields "E4|Lote vazio|\r". ChaveRPS and ChaveNFe
        /// are copied as their whole XML markup, not as their text.
        /// </summary>
        internal static string pegaListaMensagemRetorno2(string _mensagemxml)
        {
            // Null and empty input both give an empty list, so callers cannot tell them apart from
            // a reply with no messages.
            if(String.IsNullOrEmpty(_mensagemxml))
                return "";

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            try
            {
                // Removing the prefixes lets the plain tag names below match elements such as
                // ns2:Erro or tc:Codigo, because GetElementsByTagName compares the qualified name.
                string mensagem = _mensagemxml.Replace("ns1:", "").Replace("ns2:", "").Replace("ns3:", "").Replace("ns4:", "").Replace("ns5:", "").Replace("ns6:", "").Replace("tc:", "").Replace("ts:", "");

                xmlDoc.LoadXml(mensagem);
                // Tag matching is case-sensitive, so lowercase erro elements are not found here;
                // pegaListaMensagemRetorno3 reads that form.
                XmlNodeList mensagemRetorno = xmlDoc.GetElementsByTagName("Erro");
                string msgretorno = "";
                // Any child that is missing stays "", so the line keeps its two pipe separators
                // even when it is incomplete.
                foreach(System.Xml.XmlElement mr in mensagemRetorno)
                {
                    string codigo = "";
                    string descricao = "";
                    string ChaveRPS = "";
                    string ChaveNFe = "";

                    // The Count check searches all descendants, while the indexer on the next line
                    // takes the first direct child with that name.
                    if(mr.GetElementsByTagName("Codigo").Count > 0)
                        codigo = mr["Codigo"].InnerText;

                    if(mr.GetElementsByTagName("Descricao").Count > 0)
                        descricao = mr["Descricao"].InnerText;

                    if(mr.GetElementsByTagName("ChaveRPS").Count > 0)
                        ChaveRPS = mr["ChaveRPS"].OuterXml;

                    if(mr.GetElementsByTagName("ChaveNFe").Count > 0)
                        ChaveNFe = mr["ChaveNFe"].OuterXml;

                    // Errors are always written before alerts, and each line ends with a bare
                    // carriage return rather than "\r\n".
                    msgretorno += codigo + "|" + descricao + "|" + ChaveRPS + ChaveNFe + "\r";
                }

                // Alerts use the same layout as errors, so callers cannot tell the two kinds apart
                // in the returned text.
                mensagemRetorno = xmlDoc.GetElementsByTagName("Alerta");
                foreach(System.Xml.XmlElement mr in mensagemRetorno)
                {
                    string codigo = "";
                    string descricao = "";
                    string ChaveRPS = "";
                    string ChaveNFe = "";

                    if(mr.GetElementsByTagName("Codigo").Count > 0)
                        codigo = mr["Codigo"].InnerText;

                    if(mr.GetElementsByTagName("Descricao").Count > 0)
                        descricao = mr["Descricao"].InnerText;

                    if(mr.GetElementsByTagName("ChaveRPS").Count > 0)
                        ChaveRPS = mr["ChaveRPS"].OuterXml;

                    if(mr.GetElementsByTagName("ChaveNFe").Count > 0)
                        ChaveNFe = mr["ChaveNFe"].OuterXml;

                    msgretorno += codigo + "|" + descricao + "|" + ChaveRPS + ChaveNFe + "\r";
                }

                return msgretorno;
            }
            catch
            {
                // A parse failure is reported as "", the same result as a reply with no messages.
                return "";
            }

        }

        /// <summary>
        /// Lowercase counterpart of pegaListaMensagemRetorno2: it reads erro and alerta elements
        /// whose children are cdMensagem, dsMensagem and dsCorrecao. Each becomes a
        /// "code|message|correction\r" line.
        /// </summary>
        internal static string pegaListaMensagemRetorno3(string _mensagemxml)
        {
            if(String.IsNullOrEmpty(_mensagemxml))
                return "";

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            try
            {
                string mensagem = _mensagemxml.Replace("ns1:", "").Replace("ns2:", "").Replace("ns3:", "").Replace("ns4:", "").Replace("ns5:", "").Replace("ns6:", "").Replace("tc:", "").Replace("ts:", "");

                xmlDoc.LoadXml(mensagem);
                // Errors come first in the output, then alerts, whatever their order in the
                // document.
                XmlNodeList mensagemRetorno = xmlDoc.GetElementsByTagName("erro");
                string msgretorno = "";
                foreach(System.Xml.XmlElement mr in mensagemRetorno)
                {
                    string codigo = "";
                    string descricao = "";
                    string correcao = "";

                    if(mr.GetElementsByTagName("cdMensagem").Count > 0)
                        codigo = mr["cdMensagem"].InnerText;

                    if(mr.GetElementsByTagName("dsMensagem").Count > 0)
                        descricao = mr["dsMensagem"].InnerText;

                    if(mr.GetElementsByTagName("dsCorrecao").Count > 0)
                        correcao = mr["dsCorrecao"].InnerText;

                    // A correction that is missing leaves the third field empty, giving for
                    // example "102|CNPJ inválido|\r".
                    msgretorno += codigo + "|" + descricao + "|" + correcao + "\r";
                }

                // For alerts the third field also holds the dsCorrecao text.
                mensagemRetorno = xmlDoc.GetElementsByTagName("alerta");
                foreach(System.Xml.XmlElement mr in mensagemRetorno)
                {
                    string codigo = "";
                    string descricao = "";
                    string ChaveNFe = "";

                    if(mr.GetElementsByTagName("cdMensagem").Count > 0)
                        codigo = mr["cdMensagem"].InnerText;

                    if(mr.GetElementsByTagName("dsMensagem").Count > 0)
                        descricao = mr["dsMensagem"].InnerText;

                    if(mr.GetElementsByTagName("dsCorrecao").Count > 0)
                        ChaveNFe = mr["dsCorrecao"].InnerText;

                    msgretorno += codigo + "|" + descricao + "|" + ChaveNFe + "\r";
                }

                return msgretorno;
            }
            catch
            {
                return "";
            }

        }


        /// <summary>
        /// Returns the text of the first NumeroLote element and puts the first Situacao text in the
        /// out parameter. Both stay "" when their tag is absent.
        /// </summary>
        internal static string pegaSituacaoLoteRPS(string _mensagem, out string situacao)
        {
            situacao = "";
            string numeroLote = "";
            if(String.IsNullOrEmpty(_mensagem))
                return "";

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            try
            {
                // Only prefixes ns1 to ns6 are removed here, so elements prefixed tc: or ts: would
                // not match the plain names below.
                string mensagem = _mensagem.Replace("ns1:", "").Replace("ns2:", "").Replace("ns3:", "").Replace("ns4:", "").Replace("ns5:", "").Replace("ns6:", "");
                xmlDoc.LoadXml(mensagem);
                // If several NumeroLote elements exist, only the first in document order is used.
                if(xmlDoc.GetElementsByTagName("NumeroLote").Count > 0)
                {
                    numeroLote = xmlDoc.GetElementsByTagName("NumeroLote")[0].InnerText;
                }
                if(xmlDoc.GetElementsByTagName("Situacao").Count > 0)
                {
                    XmlNodeList xmlSituacao = xmlDoc.GetElementsByTagName("Situacao");
                    situacao = xmlSituacao[0].InnerText;
                }

                return numeroLote;

            }
            catch(Exception ex)
            {
                // Unlike its sibling methods, a load failure returns a readable message that
                // includes the raw input. Callers can therefore get non-empty text that is not a
                // lot number, while situacao stays "".
                return "Erro no load XML: " + ex.Message + "\r\n[" + _mensagem + "]";
            }
        }

        /// <summary>
        /// Variant of pegaSituacaoLoteRPS for replies that use nrLote and stLote; any failure
        /// returns "" with situacao left empty.
        /// </summary>
        internal static string pegaSituacaoLoteRPS2(string _mensagem, out string situacao)
        {
            situacao = "";
            string numeroLote = "";
            if(String.IsNullOrEmpty(_mensagem))
                return "";

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();

            try
            {
                string mensagem = _mensagem.Replace("ns1:", "").Replace("ns2:", "").Replace("ns3:", "").Replace("ns4:", "").Replace("ns5:", "").Replace("ns6:", "");
                xmlDoc.LoadXml(mensagem);
                // The lot number and the status are looked up independently, so a reply can yield
                // one without the other.
                if(xmlDoc.GetElementsByTagName("nrLote").Count > 0)
                {
                    numeroLote = xmlDoc.GetElementsByTagName("nrLote")[0].InnerText;
                }
                if(xmlDoc.GetElementsByTagName("stLote").Count > 0)
                {
                    XmlNodeList xmlSituacao = xmlDoc.GetElementsByTagName("stLote");
                    situacao = xmlSituacao[0].InnerText;
                }

                return numeroLote;

            }
            catch
            {
                return "";
            }
        }


        /// <summary>
        /// Reads the lot-submission reply and returns the lot number. The received date and the
        /// protocol come back through out parameters, and all three stay "" when absent or on
        /// failure.
        /// </summary>
        internal static string pegaEnviarLoteRPS(string _mensagem, out string DataRecebimento, out string Protocolo)
        {
            DataRecebimento = "";
            Protocolo = "";
            string numeroLote = "";
            if(String.IsNullOrEmpty(_mensagem))
                return "";

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();

            try
            {
                string mensagem = _mensagem.Replace("ns1:", "").Replace("ns2:", "").Replace("ns3:", "").Replace("ns4:", "").Replace("ns5:", "").Replace("ns6:", "");
                xmlDoc.LoadXml(mensagem);
                if(xmlDoc.GetElementsByTagName("NumeroLote").Count > 0)
                {
                    numeroLote = xmlDoc.GetElementsByTagName("NumeroLote")[0].InnerText;
                }
                // DataRecebimento takes priority. DataEnvioLote is read only when no
                // DataRecebimento element exists.
                if(xmlDoc.GetElementsByTagName("DataRecebimento").Count > 0)
                {
                    XmlNodeList DataRec = xmlDoc.GetElementsByTagName("DataRecebimento");
                    DataRecebimento = DataRec[0].InnerText;
                }
                else
                {
                    // Fallback path: the send date fills the same out parameter, so callers cannot
                    // tell which tag it came from.
                    if(xmlDoc.GetElementsByTagName("DataEnvioLote").Count > 0)
                    {
                        XmlNodeList DataRec = xmlDoc.GetElementsByTagName("DataEnvioLote");
                        DataRecebimento = DataRec[0].InnerText;
                    }
                }
                if(xmlDoc.GetElementsByTagName("Protocolo").Count > 0)
                {
                    XmlNodeList protoc = xmlDoc.GetElementsByTagName("Protocolo");
                    Protocolo = protoc[0].InnerText;
                }

                return numeroLote;
            }
            catch
            {

                return "";
            }
        }

        /// <summary>
        /// Lowercase-tag variant of pegaEnviarLoteRPS, using nrLote, dtRecebimento and nrProtocolo,
        /// with no fallback date tag.
        /// </summary>
        internal static string pegaEnviarLoteRPS2(string _mensagem, out string DataRecebimento, out string Protocolo)
        {
            DataRecebimento = "";
            Protocolo = "";
            string numeroLote = "";
            if(String.IsNullOrEmpty(_mensagem))
                return "";

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            try
            {
                string mensagem = _mensagem.Replace("ns1:", "").Replace("ns2:", "").Replace("ns3:", "").Replace("ns4:", "").Replace("ns5:", "").Replace("ns6:", "");
                xmlDoc.LoadXml(mensagem);
                if(xmlDoc.GetElementsByTagName("nrLote").Count > 0)
                {
                    numeroLote = xmlDoc.GetElementsByTagName("nrLote")[0].InnerText;
                }
                if(xmlDoc.GetElementsByTagName("dtRecebimento").Count > 0)
                {
                    XmlNodeList DataRec = xmlDoc.GetElementsByTagName("dtRecebimento");
                    DataRecebimento = DataRec[0].InnerText;
                }
                if(xmlDoc.GetElementsByTagName("nrProtocolo").Count > 0)
                {
                    XmlNodeList protoc = xmlDoc.GetElementsByTagName("nrProtocolo");
                    Protocolo = protoc[0].InnerText;
                }

                return numeroLote;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the cancellation date and time, and puts the success flag text in Sucesso. Both
        /// stay "" when absent or when the XML does not load.
        /// </summary>
        internal static string pegaDataHoraCancelamento(string _mensagem, out string Sucesso)
        {
            string DataHora = "";
            Sucesso = "";

            if(String.IsNullOrEmpty(_mensagem))
                return "";

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();

            try
            {
                string mensagem = _mensagem.Replace("ns1:", "").Replace("ns2:", "").Replace("ns3:", "").Replace("ns4:", "").Replace("ns5:", "").Replace("ns6:", "");
                xmlDoc.LoadXml(mensagem);
                // Sucesso is checked before sucesso because tag matching is case-sensitive; the
                // lowercase form is read only if the capitalised one is missing.
                if(xmlDoc.GetElementsByTagName("Sucesso").Count > 0)
                {
                    XmlNodeList xmlSucesso = xmlDoc.GetElementsByTagName("Sucesso");
                    Sucesso = xmlSucesso[0].InnerText;
                }
                else if(xmlDoc.GetElementsByTagName("sucesso").Count > 0)
                {
                    XmlNodeList xmlSucesso = xmlDoc.GetElementsByTagName("sucesso");
                    Sucesso = xmlSucesso[0].InnerText;
                }

                // Date tags are tried in a fixed priority: DataHora, then DataHoraCancelamento,
                // then dtCancelamento. The first one present wins.
                if(xmlDoc.GetElementsByTagName("DataHora").Count > 0)
                {
                    DataHora = xmlDoc.GetElementsByTagName("DataHora")[0].InnerText;
                }
                else if(xmlDoc.GetElementsByTagName("DataHoraCancelamento").Count > 0)
                {
                    DataHora = xmlDoc.GetElementsByTagName("DataHoraCancelamento")[0].InnerText;
                }
                else if(xmlDoc.GetElementsByTagName("dtCancelamento").Count > 0)
                {
                    DataHora = xmlDoc.GetElementsByTagName("dtCancelamento")[0].InnerText;
                }

                return DataHora;
            }
            catch
            {
                return "";
            }

        }

        /// <summary>
        /// Cuts everything up to and including the first "?&gt;", which drops a leading XML
        /// declaration. For example, "&lt;?xml version=\"1.0\"?&gt;&lt;a/&gt;" becomes
        /// "&lt;a/&gt;". Text without "?&gt;" is returned unchanged.
        /// </summary>
        internal static string eliminaDecXML(string _mensagem)
        {
            if(_mensagem.IndexOf("?>") != -1)
            {
                // The +2 covers the two characters of "?>" itself.
                _mensagem = _mensagem.Remove(0, _mensagem.IndexOf("?>") + 2);
            }
            return _mensagem;
        }
        /// <summary>
        /// Round-trips the text through ISO-8859-1 bytes. Characters that Latin-1 can represent
        /// come back unchanged, and the rest are replaced by the encoding's fallback character.
        /// </summary>
        internal static string UTF8_ANSI(string Message)
        {
            //destino
            System.Text.Encoding LatinCode = System.Text.Encoding.GetEncoding("ISO-8859-1");
            //origem
            System.Text.Encoding UnicodeCode = System.Text.Encoding.UTF8;

            //pega os bytes da string
            byte[] UnicodeBytes = UnicodeCode.GetBytes(Message);

            // Encoding.Convert decodes the UTF-8 bytes and re-encodes them as Latin-1, which is
            // where the unrepresentable characters are replaced.
            byte[] LatinBytes = System.Text.Encoding.Convert(UnicodeCode, LatinCode, UnicodeBytes);

            return LatinCode.GetString(LatinBytes);
        }

        /// <summary>
        /// Picks a certificate from the current user's personal store and returns a status code:
        /// 5401 found by name, 5402 chosen in the dialog, 5403 exception, 5404 nothing chosen, 5405
        /// name not found. Nome is both input and output: on success it holds the chosen
        /// certificate's Subject.
        /// </summary>
        internal static int PegaCertificado(ref string Nome, out string MsgResultado, out X509Certificate2 Certificado)
        {
            // Certificado is given an empty certificate up front, so the out parameter holds a
            // non-null but empty object on every failure path.
            X509Certificate2 certificate = new X509Certificate2();
            Certificado = certificate;

            MsgResultado = "";
            int Resultado = 0;

            try
            {
                string local = "Repositório [MY do CurrentUser]:";
                X509Store tcpStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);

                tcpStore.Open(OpenFlags.OpenExistingOnly);

                X509Certificate2Collection Todoscertificados = tcpStore.Certificates;
                // Only certificates valid at the current time that allow digital signing are
                // offered. The false argument does not ask for chain validation.
                X509Certificate2Collection certCol1 = Todoscertificados.Find(X509FindType.FindByTimeValid, DateTime.Now, false); //Data valida
                X509Certificate2Collection certCol2 = certCol1.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);

                // An empty or null name switches to interactive selection through a Windows
                // dialog, so this path needs a desktop session.
                if(Nome == "" | Nome == null)
                {
                    Nome = "";
                    // With SingleSelection the dialog returns at most one certificate; cancelling
                    // returns an empty collection, which is handled as code 5404.
                    X509Certificate2Collection scollection = X509Certificate2UI.SelectFromCollection(certCol2, local, "Selecione o Certificado Digital para uso no aplicativo", X509SelectionFlag.SingleSelection);

                    if(scollection.Count == 0)
                    {
                        certificate.Reset();
                        MsgResultado = String.Format(M5404);
                        Resultado = 5404;
                    }
                    else
                    {
                        certificate = scollection[0];
                        Nome = certificate.Subject.ToString();
                        MsgResultado = String.Format(M5402, Nome);
                        Certificado = certificate;
                        Resultado = 5402;
                    }
                }
                else
                {

                    // The name must match the full subject distinguished name among the already
                    // filtered certificates. When several match, the first one is used.
                    X509Certificate2Collection collection1 = certCol2.Find(X509FindType.FindBySubjectDistinguishedName, Nome, false);

                    if(collection1.Count == 0)
                    {
                        certificate.Reset();
                        MsgResultado = String.Format(M5405, Nome);
                        // Nome is cleared only after it has been formatted into the message, so
                        // the message still shows the name that was searched for.
                        Nome = "";
                        Resultado = 5405;
                    }
                    else
                    {
                        certificate = collection1[0];
                        Certificado = certificate;
                        Nome = certificate.Subject.ToString();
                        MsgResultado = String.Format(M5401);
                        Resultado = 5401;
                    }
                }

                tcpStore.Close();
                return Resultado;
            }
            catch(System.Exception excecao)
            {
                // The store is not closed on this path; the exception text is passed into the 5403
                // message.
                MsgResultado = String.Format(M5403, excecao.Message);
                return 5403;
            }
        }

        /// <summary>
        /// Returns the inner markup between the opening and closing SOAP Body tags, or "" when the
        /// text is not XML, uses neither SOAP 1.1 nor SOAP 1.2, or no Body is found. For example,
        /// "&lt;s:Envelope
        /// xmlns:s=...&gt;&lt;s:Body&gt;&lt;r/&gt;&lt;/s:Body&gt;&lt;/s:Envelope&gt;" gives
        /// "&lt;r/&gt;".
        /// </summary>
        internal static string ExtSoapBody(string SoapMessage)
        {
            // Cria um documento XML com a resposta
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            try
            {
                xmlDoc.LoadXml(SoapMessage);
            }
            catch
            {
                return "";
            }

            string ns = "http://schemas.xmlsoap.org/soap/envelope/";
            // The SOAP 1.1 envelope namespace is tried first; the SOAP 1.2 namespace is tried only
            // when the 1.1 URI does not appear anywhere in the text.
            if(SoapMessage.IndexOf(ns) == -1)
            {
                ns = "http://www.w3.org/2003/05/soap-envelope";
                if(SoapMessage.IndexOf(ns) == -1)
                {
                    return "";
                }
            }

            string nspace = "";
            // Each top-level node, such as the declaration and then the envelope, is asked which
            // prefix is bound to the envelope namespace. The first non-empty prefix ends the
            // search.
            for(int i = 0; i < xmlDoc.ChildNodes.Count; i++)
            {
                nspace = xmlDoc.ChildNodes[i].GetPrefixOfNamespace(ns);
                if(nspace != null && nspace.Length > 0)
                    break;
            }
            try
            {
                int bodyStart, endBody, startBody;
                // The Body tag is located in the raw text using the prefix found above, so the tag
                // must use that prefix.
                bodyStart = SoapMessage.IndexOf("<" + nspace + ":Body");
                startBody = SoapMessage.IndexOf(">", bodyStart) + 1;
                endBody = SoapMessage.IndexOf("</" + nspace + ":Body>") - 1;

                // With the opening tag ending at index 17, startBody is 18. If the closing tag
                // begins at 22, endBody is 21, and the length 21 - 18 + 1 = 4 covers exactly the
                // characters between the tags.
                return SoapMessage.Substring(startBody, endBody - startBody + 1);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Validates every setting in a fixed order, returning the first failing code (7102 to
        /// 7114). It then builds and sends the message, returning 7100 on success. The flags
        /// smtpSSL, HTML and confirmacao must each be "0" or "1" after trimming.
        /// </summary>
        public int EnvEmail2(string eMailRemetente, string nomeRemetente, string eMailDestinatario, string eMailBcc, string assunto,
                             string mensagem, string arquivos, string smtpCliente, string smtpPorta, string smtpSSL, string smtpUsuario,
                             string smtpSenha, string HTML, string confirmacao, out string msgResultado)
        {
            // Each required field is checked once, and the method returns on the first one that is
            // empty, so only one problem is reported per call.
            if(string.IsNullOrEmpty(eMailRemetente))
            {
                msgResultado = Util.M7102;
                return 7102;
            }

            if(string.IsNullOrEmpty(eMailDestinatario))
            {
                msgResultado = Util.M7103;
                return 7103;
            }
            if(string.IsNullOrEmpty(assunto))
            {
                msgResultado = Util.M7104;
                return 7104;
            }
            if(string.IsNullOrEmpty(mensagem))
            {
                msgResultado = Util.M7105;
                return 7105;
            }
            if(string.IsNullOrEmpty(smtpCliente))
            {
                msgResultado = Util.M7107;
                return 7107;
            }
            if(string.IsNullOrEmpty(smtpPorta))
            {
                msgResultado = Util.M7108;
                return 7108;
            }
            if(string.IsNullOrEmpty(smtpSSL))
            {
                msgResultado = string.Format(M7112, "");
                return 7112;
            }
            // The SSL flag is trimmed before the check, so " 1 " is accepted, while "true" or "2"
            // fails with code 7112 and the bad value is placed in the message.
            if(smtpSSL.Trim() != "0" && smtpSSL.Trim() != "1")
            {
                msgResultado = string.Format(M7112, smtpSSL);
                return 7112;
            }
            if(string.IsNullOrEmpty(smtpUsuario))
            {
                msgResultado = Util.M7109;
                return 7109;
            }
            if(string.IsNullOrEmpty(smtpSenha))
            {
                msgResultado = Util.M7110;
                return 7110;
            }

            if(String.IsNullOrEmpty(HTML))
            {
                msgResultado = string.Format(M7113, "");
                return 7113;
            }
            if(HTML.Trim() != "0" && HTML.Trim() != "1")
            {
                msgResultado = string.Format(M7113, HTML);
                return 7113;
            }

            if(string.IsNullOrEmpty(confirmacao))
            {
                msgResultado = string.Format(M7114, "");
                return 7114;
            }
            if(confirmacao.Trim() != "0" && confirmacao.Trim() != "1")
            {
                msgResultado = string.Format(M7114, confirmacao);
                return 7114;
            }

            MailMessage message = new MailMessage();
            try
            {
                MailAddress remetente = new MailAddress(eMailRemetente, nomeRemetente);
                message.From = remetente;
                // Recipients can be separated by commas or semicolons. Empty entries, such as
                // those from a trailing ";", are skipped, and each address is trimmed before use.
                string[] destinatarios = eMailDestinatario.Replace(',', ';').Split(';');

                for(int i = 0; i < destinatarios.Length; i++)
                {
                    string toAdress = destinatarios[i];
                    if(!string.IsNullOrEmpty(toAdress))
                        message.To.Add(new System.Net.Mail.MailAddress(toAdress.Trim()));
                }

                message.Body = mensagem;
                message.Subject = assunto;
                message.Priority = System.Net.Mail.MailPriority.High;
                message.IsBodyHtml = (HTML.Trim() == "1");

                // The read-receipt header is added only when confirmacao is exactly "1" without
                // surrounding spaces.
                if(confirmacao == "1")
                    message.Headers.Add("Disposition-Notification-To", eMailRemetente);

                // The Bcc value is added as one address and is not split like the recipient list.
                if(!string.IsNullOrEmpty(eMailBcc))
                {
                    message.Bcc.Add(new System.Net.Mail.MailAddress(eMailBcc));
                }

                if(!string.IsNullOrEmpty(arquivos))
                {
                    string arquivosinexistentes = "";
                    try
                    {
                        // The recipient array variable is reused to hold the attachment paths,
                        // which are split by commas or semicolons just like the addresses.
                        destinatarios = arquivos.Replace(',', ';').Split(';');

                        for(int i = 0; i < destinatarios.Length; i++)
                        {
                            string addAttach = destinatarios[i];
                            if(!string.IsNullOrEmpty(addAttach))
                            {
                                if(File.Exists(addAttach))
                                {
                                    string MIMEType = _MimeType(addAttach);
                                    if(!string.IsNullOrEmpty(MIMEType))
                                    {
                                        message.Attachments.Add(new Attachment(addAttach, new ContentType(MIMEType)));
                                    }
                                    else
                                    {
                                        message.Attachments.Add(new System.Net.Mail.Attachment(addAttach));
                                    }
                                }
                                else
                                {
                                    // Missing paths are joined without a separator, so the missing
                                    // files "a.pdf" and "b.xml" are reported as "a.pdfb.xml".
                                    arquivosinexistentes += addAttach;
                                }
                            }
                        }
                    }
                    catch(System.Exception exc)
                    {
                        msgResultado = string.Format(M7106, exc.ToString());
                        message.Dispose();
                        return 7106;

                    }
                    // Any missing file aborts the whole send with code 7111, even when the other
                    // attachments were added.
                    if(!string.IsNullOrEmpty(arquivosinexistentes))
                    {
                        msgResultado = string.Format(M7111, arquivosinexistentes);
                        message.Dispose();
                        return 7111;
                    }
                }

                // A non-numeric port throws here, and the outer catch reports it as send failure
                // 7101.
                var smtp = new System.Net.Mail.SmtpClient(smtpCliente, int.Parse(smtpPorta));
                smtp.EnableSsl = (smtpSSL.Trim() == "1");
                // The timeout is 180000 milliseconds, which is three minutes.
                smtp.Timeout = 180000;
                System.Net.NetworkCredential credenciais = new System.Net.NetworkCredential(smtpUsuario, smtpSenha, "");
                smtp.Credentials = credenciais;
                try
                {
                    // The message is disposed on every exit path after construction, which
                    // releases the file handles held by the attachments.
                    smtp.Send(message);
                    msgResultado = M7100;
                    message.Dispose();
                    return 7100;
                }
                catch(Exception e)
                {
                    msgResultado = string.Format(M7101, e.ToString());
                    message.Dispose();
                    return 7101;
                }
            }
            catch(System.Exception exc)
            {
                // Errors thrown while building the message, such as a malformed address, are
                // reported with the same code 7101 as a failed send.
                msgResultado = string.Format(M7101, exc.ToString());
                message.Dispose();
                return 7101;
            }

        }
    }
}
