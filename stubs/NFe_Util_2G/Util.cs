// Stand-in for the maker's NF-e library NFe_Util_2G, written for this project: not the real library.
// Members done locally: certificates, signing (NF-e and NFC-e with QR code), signature and layout checks,
// hashes, files, the infRespTec and itemPedido groups, e-mail.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using static NFe_Util_2G.Comum;

namespace NFe_Util_2G
{
    public partial class Util
    {
        public Util() { }

        public int PegaNomeCertificado(ref string nomeCertificado, ref string msgResultado)
        {
            Certificado(ref nomeCertificado, out int cStat, out msgResultado);
            if (cStat > 5402 && !nomeCertificado.StartsWith("ARQUIVO|")) nomeCertificado = "";
            return cStat;
        }

        public int PegaDadosCertificado(ref string nomeCertificado, ref string msgResultado, ref string Titular, ref string CNPJ, ref string numSerie,
                                        ref string nomeEmissor, ref string iniValidade, ref string fimValidade)
        {
            X509Certificate2 c = Certificado(ref nomeCertificado, out int cStat, out msgResultado);
            if (c != null) DadosCert(c, ref Titular, ref CNPJ, ref numSerie, ref nomeEmissor, ref iniValidade, ref fimValidade);
            return cStat;
        }

        // Titular e CNPJ saem do CN no padrão ICP-Brasil "NOME:CNPJ".
        private static void DadosCert(X509Certificate2 c, ref string titular, ref string CNPJ, ref string nroSerie, ref string emissor, ref string inicio, ref string fim)
        {
            string cn = c.GetNameInfo(X509NameType.SimpleName, false);
            int p = cn.LastIndexOf(':');
            titular = p > 0 ? cn.Substring(0, p) : cn;
            CNPJ = p > 0 ? new string(cn.Substring(p + 1).Where(char.IsDigit).ToArray()) : "";
            nroSerie = c.SerialNumber;
            emissor = c.GetNameInfo(X509NameType.SimpleName, true);
            inicio = c.NotBefore.ToString("dd/MM/yyyy HH:mm:ss");
            fim = c.NotAfter.ToString("dd/MM/yyyy HH:mm:ss");
        }

        public string Assinar(string xmlParaAssinar, string tagAssinar, string nomeCertificado, ref int cStat, ref string msgResultado)
        {
            X509Certificate2 c = Certificado(ref nomeCertificado, out cStat, out msgResultado);
            return c == null ? "" : Comum.Assinar(xmlParaAssinar, tagAssinar, c, out cStat, out msgResultado);
        }

        /// <summary>
        /// Assina a NFC-e 4.00 e inclui infNFeSupl (qrCode e urlChave). QR Code versão 100 (parâmetros nomeados com
        /// hash SHA-1 do texto + CSC) ou, nas demais, versão 2 (chave|2|tpAmb|idCSC|hash; em contingência offline
        /// chave|2|tpAmb|dia|vNF|digVal|idCSC|hash). lote = enviNFe com a nota; urlNFCe = URL do QR Code.
        /// </summary>
        public string AssinarNFCe400(string xmlPedEntrada, string NomeCertificado, string idToken, string CSC, string versaoQRCode, string URLConsulta,
                                     string urlChave, string indSinc, ref int cStat, ref string msgResultado, ref string lote, ref string urlNFCe)
        {
            string assinado = Assinar(xmlPedEntrada, "infNFe", NomeCertificado, ref cStat, ref msgResultado);
            if (cStat != 5300) return "";
            XmlElement nfe = Carrega(assinado);
            XmlDocument d = nfe.OwnerDocument;
            if (nfe.LocalName != "NFe") nfe = El(nfe, "NFe");
            XmlElement inf = El(nfe, "infNFe");
            string ch = inf.GetAttribute("Id").Replace("NFe", ""), amb = V(inf, "tpAmb");
            string digHex = Hex(Encoding.UTF8.GetBytes(V(nfe, "DigestValue")));
            string sep = URLConsulta.Contains("?") ? "&" : "?";
            string token = idToken.TrimStart('0');
            if (versaoQRCode == "100")
            {
                XmlElement dest = El(inf, "dest");
                string p = "chNFe=" + ch + "&nVersao=100&tpAmb=" + amb + (dest == null ? "" : "&cDest=" + V(dest, "CNPJ") + V(dest, "CPF") + V(dest, "idEstrangeiro"))
                    + "&dhEmi=" + Hex(Encoding.UTF8.GetBytes(V(inf, "dhEmi"))) + "&vNF=" + V(El(inf, "ICMSTot"), "vNF") + "&vICMS=" + V(El(inf, "ICMSTot"), "vICMS")
                    + "&digVal=" + digHex + "&cIdToken=" + idToken;
                urlNFCe = URLConsulta + sep + p + "&cHashQRCode=" + Sha1Hex(p + CSC);
            }
            else
            {
                string p = ch + "|2|" + amb + "|" + (V(inf, "tpEmis") == "9"
                    ? V(inf, "dhEmi").Substring(8, 2) + "|" + V(El(inf, "ICMSTot"), "vNF") + "|" + digHex + "|" : "") + token;
                urlNFCe = URLConsulta + sep + "p=" + p + "|" + Sha1Hex(p + CSC);
            }
            XmlElement supl = d.CreateElement("infNFeSupl", Ns), qr = d.CreateElement("qrCode", Ns), uc = d.CreateElement("urlChave", Ns);
            qr.AppendChild(d.CreateCDataSection(urlNFCe));
            uc.InnerText = urlChave;
            supl.AppendChild(qr);
            supl.AppendChild(uc);
            nfe.InsertAfter(supl, inf);
            lote = "<enviNFe versao=\"4.00\" xmlns=\"" + Ns + "\">" + T("idLote", DateTime.Now.ToString("yyMMddHHmmssfff")) + T("indSinc", indSinc == "1" ? "1" : "0") + nfe.OuterXml + "</enviNFe>";
            msgResultado = "NFC-e assinada e QR Code gerado.";
            return d.OuterXml;
        }

        private static string Hex(byte[] b) => string.Concat(b.Select(x => x.ToString("x2")));

        private static string Sha1Hex(string s)
        {
            using (var sha = SHA1.Create()) return Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(s))).ToUpperInvariant();
        }

        /// <summary>
        /// Confere todas as assinaturas do XML. 5600 válidas (dados do certificado da primeira), 5601 sem assinatura,
        /// 5602 assinatura inválida, 5603 XML mal formado.
        /// </summary>
        public int ValidaAssinatura(string XML, ref string msgResultado, ref string titular, ref string CNPJ, ref string nroSerie, ref string emissor,
                                    ref string inicioValidade, ref string fimValidade)
        {
            XmlElement raiz;
            try { raiz = Carrega(XML); }
            catch (Exception e) { msgResultado = "XML mal formado: " + e.Message; return 5603; }
            List<XmlElement> pais = raiz.OwnerDocument.GetElementsByTagName("Signature", NsDs).Cast<XmlElement>().Select(s => (XmlElement)s.ParentNode).ToList();
            if (pais.Count == 0) { msgResultado = "XML sem assinatura."; return 5601; }
            X509Certificate2 c = null;
            foreach (XmlElement pai in pais)
            {
                int r = ConfereAssinatura(pai, out _, out X509Certificate2 ci, out msgResultado);
                c = c ?? ci;
                if (r != 0) { msgResultado = pai.LocalName + ": " + msgResultado; return 5602; }
            }
            if (c != null) DadosCert(c, ref titular, ref CNPJ, ref nroSerie, ref emissor, ref inicioValidade, ref fimValidade);
            msgResultado = "Assinatura válida.";
            return 5600;
        }

        private static readonly string[] TiposXML = { "", "NFe", "enviNFe", "nfeProc", "envEvento", "inutNFe", "evento" };

        /// <summary>
        /// Confere o XML contra os grupos obrigatórios do leiaute. tipoXML: 0 = pela raiz, 1 NF-e, 2 lote enviNFe,
        /// 3 nfeProc, 4 envEvento, 5 inutNFe, 6 evento. 5501 válido, 5502 tipo desconhecido, 5503 mal formado, 5505 com erros.
        /// </summary>
        public int ValidaXML(string _XML, int tipoXML, ref string msgResultado, ref int qtdeErros, ref string errosXML)
        {
            qtdeErros = 0; errosXML = "";
            // Only the required groups, the root name and the namespace are checked in this stub,
            // whereas the library validates the XML against the published NF-e XML Schemas.
            if (tipoXML < 0 || tipoXML >= TiposXML.Length) { msgResultado = "Tipo de XML desconhecido: " + tipoXML; return 5502; }
            XmlElement raiz;
            try { raiz = Carrega(_XML); }
            catch (Exception e) { msgResultado = "XML mal formado: " + e.Message; return 5503; }
            List<string> erros = Faltantes(raiz);
            if (tipoXML > 0 && raiz.LocalName != TiposXML[tipoXML]) erros.Insert(0, "Raiz '" + raiz.LocalName + "' no lugar de '" + TiposXML[tipoXML] + "'");
            if (raiz.NamespaceURI != Ns) erros.Insert(0, "Namespace '" + raiz.NamespaceURI + "' no lugar de '" + Ns + "'");
            qtdeErros = erros.Count;
            errosXML = string.Join(Environment.NewLine, erros);
            msgResultado = erros.Count == 0 ? "XML válido." : "XML com " + erros.Count + " erro(s) de leiaute.";
            return erros.Count == 0 ? 5501 : 5505;
        }

        /// <summary>SHA-1 do texto (UTF-8) em Base64, como pedem hashComprovante e hashTentativaEntrega.</summary>
        public string calcSha1(string texto)
        {
            using (var sha = SHA1.Create()) return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(texto ?? "")));
        }

        /// <summary>Base64 do conteúdo do arquivo. 7340 sucesso, 7341 erro.</summary>
        public string encodeBase64(string pathArquivo, ref int cStat, ref string msgResultado)
        {
            try
            {
                string r = Convert.ToBase64String(File.ReadAllBytes(pathArquivo));
                cStat = 7340; msgResultado = "Arquivo convertido para Base64.";
                return r;
            }
            catch (Exception e) { cStat = 7341; msgResultado = "Erro ao converter o arquivo para Base64: " + e.Message; return ""; }
        }

        /// <summary>Lê o arquivo como ANSI (Windows-1252). 7330 sucesso, 7331 erro.</summary>
        public string LeArquivoANSI(string arquivoXMLPathOrigem, ref int cStat, ref string msgResultado)
        {
            try
            {
                string r = File.ReadAllText(arquivoXMLPathOrigem, Encoding.GetEncoding(1252));
                cStat = 7330; msgResultado = "Arquivo lido.";
                return r;
            }
            catch (Exception e) { cStat = 7331; msgResultado = "Erro ao ler o arquivo: " + e.Message; return ""; }
        }

        /// <summary>Grupo infRespTec; com idCSRT e CSRT informados, hashCSRT = Base64(SHA-1(CSRT + chave)).</summary>
        public string infRespTec(string CNPJ, string xContato, string email, string fone, string IdCSRT, string CSRT, string chaveNFes)
        {
            bool csrt = !string.IsNullOrEmpty(IdCSRT) && !string.IsNullOrEmpty(CSRT);
            return "<infRespTec>" + T("CNPJ", CNPJ) + T("xContato", xContato) + T("email", email) + T("fone", fone)
                + (csrt ? T("idCSRT", IdCSRT) + T("hashCSRT", calcSha1(CSRT + chaveNFes)) : "") + "</infRespTec>";
        }

        public string itemPedido(string numItem, string qtdeItens) =>
            "<itemPedido numItem=\"" + System.Security.SecurityElement.Escape(numItem) + "\">" + T("qtdeItem", qtdeItens) + "</itemPedido>";

        /// <summary>
        /// Envia e-mail pelo servidor SMTP informado. Destinatários e anexos separados por ';' ou ','.
        /// 7100 enviado, 7101 erro de parâmetro ou envio, 7106 erro ao anexar, 7111 anexo não encontrado.
        /// </summary>
        public int EnvEmail2(string emailRemetente, string nomeRemetente, string emailsDestinatarios, string emailBCCs, string assunto, string mensagem,
                             string anexos, string SMTP, string portaSMTP, string SSL, string SMTPUsuario, string SMTPSenha, string HTML, string confirmacao,
                             ref string msgResultado, string timeOut)
        {
            Func<string, string[]> lista = s => (s ?? "").Split(';', ',').Select(x => x.Trim()).Where(x => x != "").ToArray();
            string[] faltam = lista(anexos).Where(a => !File.Exists(a)).ToArray();
            if (faltam.Length > 0) { msgResultado = "Anexo(s) não encontrado(s): " + string.Join(";", faltam); return 7111; }
            try
            {
                using (var m = new MailMessage { From = new MailAddress(emailRemetente, nomeRemetente), Subject = assunto, Body = mensagem, IsBodyHtml = HTML == "1" })
                {
                    foreach (string d in lista(emailsDestinatarios)) m.To.Add(d);
                    foreach (string d in lista(emailBCCs)) m.Bcc.Add(d);
                    if (confirmacao == "1") m.Headers.Add("Disposition-Notification-To", emailRemetente);
                    try { foreach (string a in lista(anexos)) m.Attachments.Add(new Attachment(a)); }
                    catch (Exception e) { msgResultado = "Erro ao anexar arquivo: " + e.Message; return 7106; }
                    using (var smtp = new SmtpClient(SMTP, int.Parse(portaSMTP)) { EnableSsl = SSL == "1", Timeout = int.TryParse(timeOut, out int t) && t > 0 ? t : 180000 })
                    {
                        if (!string.IsNullOrEmpty(SMTPUsuario)) smtp.Credentials = new NetworkCredential(SMTPUsuario, SMTPSenha);
                        smtp.Send(m);
                    }
                }
                msgResultado = "E-mail enviado.";
                return 7100;
            }
            catch (Exception e) { msgResultado = "Erro ao enviar o e-mail: " + e.Message; return 7101; }
        }
    }
}
