// Stand-in for the maker's NF-e library NFe_Util_2G, written for this project: not the real library.
// Shared helpers: certificate lookup, XML-DSig signing/checking, access key check digit, required groups
// of each layout, small XML/text helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace NFe_Util_2G
{
    internal static class Comum
    {
        internal const string Ns = "http://www.portalfiscal.inf.br/nfe";
        internal const string NsDs = "http://www.w3.org/2000/09/xmldsig#";
        internal const string NsG = "http://www.gnre.pe.gov.br";

        internal static readonly Dictionary<string, string> CodUF = new Dictionary<string, string> {
            {"RO","11"},{"AC","12"},{"AM","13"},{"RR","14"},{"PA","15"},{"AP","16"},{"TO","17"},{"MA","21"},{"PI","22"},
            {"CE","23"},{"RN","24"},{"PB","25"},{"PE","26"},{"AL","27"},{"SE","28"},{"BA","29"},{"MG","31"},{"ES","32"},
            {"RJ","33"},{"SP","35"},{"PR","41"},{"SC","42"},{"RS","43"},{"MS","50"},{"MT","51"},{"GO","52"},{"DF","53"} };

        // Grupos obrigatórios por raiz (caminhos de nomes locais a partir da raiz; "A|B" = um dos dois; folha não vazia).
        internal static readonly Dictionary<string, string[]> Leiautes = new Dictionary<string, string[]> {
            {"NFe", new[] {"infNFe/ide/cUF","infNFe/ide/cNF","infNFe/ide/natOp","infNFe/ide/mod","infNFe/ide/serie","infNFe/ide/nNF",
                "infNFe/ide/dhEmi","infNFe/ide/tpNF","infNFe/ide/idDest","infNFe/ide/cMunFG","infNFe/ide/tpImp","infNFe/ide/tpEmis",
                "infNFe/ide/cDV","infNFe/ide/tpAmb","infNFe/ide/finNFe","infNFe/ide/indFinal","infNFe/ide/indPres","infNFe/ide/procEmi",
                "infNFe/ide/verProc","infNFe/emit/CNPJ|CPF","infNFe/emit/xNome","infNFe/emit/enderEmit/UF","infNFe/emit/IE","infNFe/emit/CRT",
                "infNFe/det/prod/xProd","infNFe/det/imposto","infNFe/total/ICMSTot/vNF","infNFe/transp/modFrete","infNFe/pag/detPag"}},
            {"enviNFe", new[] {"idLote","indSinc","NFe"}},
            {"nfeProc", new[] {"NFe","protNFe/infProt/cStat"}},
            {"envEvento", new[] {"idLote","evento"}},
            {"evento", new[] {"infEvento/cOrgao","infEvento/tpAmb","infEvento/CNPJ|CPF","infEvento/chNFe","infEvento/dhEvento",
                "infEvento/tpEvento","infEvento/nSeqEvento","infEvento/verEvento","infEvento/detEvento/descEvento"}},
            {"inutNFe", new[] {"infInut/tpAmb","infInut/xServ","infInut/cUF","infInut/ano","infInut/CNPJ|CPF","infInut/mod",
                "infInut/serie","infInut/nNFIni","infInut/nNFFin","infInut/xJust"}},
            {"consStatServ", new[] {"tpAmb","cUF","xServ"}},
            {"consSitNFe", new[] {"tpAmb","xServ","chNFe"}},
            {"consReciNFe", new[] {"tpAmb","nRec"}},
            {"ConsCad", new[] {"infCons/xServ","infCons/UF","infCons/CNPJ|CPF|IE"}},
            {"distDFeInt", new[] {"tpAmb","CNPJ|CPF","distNSU|consNSU|consChNFe"}} };

        /// <summary>Lista os grupos obrigatórios ausentes na raiz e nos grupos internos que têm leiaute próprio.</summary>
        internal static List<string> Faltantes(XmlElement raiz)
        {
            var erros = new List<string>();
            foreach (XmlElement e in new[] { raiz }.Concat(raiz.GetElementsByTagName("*").Cast<XmlElement>()))
                if (Leiautes.TryGetValue(e.LocalName, out string[] caminhos))
                    foreach (string c in caminhos)
                        if (!Existe(e, c.Split('/'), 0))
                            erros.Add(e.LocalName + "/" + c + ": grupo ou campo obrigatório ausente ou vazio");
            return erros;
        }

        private static bool Existe(XmlElement e, string[] partes, int i)
        {
            foreach (XmlElement f in e.ChildNodes.OfType<XmlElement>().Where(f => partes[i].Split('|').Contains(f.LocalName)))
                if (i == partes.Length - 1 ? (f.HasChildNodes && f.InnerText.Trim() != "") : Existe(f, partes, i + 1))
                    return true;
            return false;
        }

        /// <summary>Chave de acesso: 44 dígitos e dígito verificador módulo 11 (pesos 2 a 9 da direita para a esquerda).</summary>
        internal static bool ChaveValida(string ch)
        {
            if (ch == null || ch.Length != 44 || !ch.All(char.IsDigit)) return false;
            int soma = 0, peso = 2;
            for (int i = 42; i >= 0; i--) { soma += (ch[i] - '0') * peso; peso = peso == 9 ? 2 : peso + 1; }
            int dv = 11 - soma % 11;
            return (dv >= 10 ? 0 : dv) == ch[43] - '0';
        }

        /// <summary>
        /// Localiza o certificado: "ARQUIVO|caminho.pfx|senha", nome (Subject) no repositório MY do CurrentUser,
        /// ou, com nome vazio, a janela de escolha. 5401 achado pelo nome/arquivo, 5402 escolhido na janela,
        /// 5403 erro no repositório, 5404 escolha cancelada, 5405 não encontrado, 5406/5407/5408 erro no arquivo.
        /// </summary>
        internal static X509Certificate2 Certificado(ref string nome, out int cStat, out string msg)
        {
            nome = (nome ?? "").Trim();
            try
            {
                if (nome.StartsWith("ARQUIVO|", StringComparison.Ordinal))
                {
                    string resto = nome.Substring(8);
                    int p = resto.IndexOf('|');
                    if (p < 0) { cStat = 5407; msg = "Certificado no formato ARQUIVO|caminho|senha incompleto."; return null; }
                    if (!File.Exists(resto.Substring(0, p))) { cStat = 5406; msg = "Arquivo do certificado não localizado: " + resto.Substring(0, p); return null; }
                    try
                    {
                        var c = new X509Certificate2(resto.Substring(0, p), resto.Substring(p + 1), X509KeyStorageFlags.Exportable);
                        cStat = 5401; msg = "Certificado carregado do arquivo: " + c.Subject;
                        return c;
                    }
                    catch (Exception e) { cStat = 5408; msg = "Erro ao carregar o certificado do arquivo: " + e.Message; return null; }
                }
                var st = new X509Store("MY", StoreLocation.CurrentUser);
                st.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection validos = st.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false)
                    .Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);
                st.Close();
                if (nome == "")
                {
                    X509Certificate2Collection esc = X509Certificate2UI.SelectFromCollection(validos, "Certificado(s) Digital(is) disponível(is)",
                        "Selecione o Certificado Digital para uso no aplicativo", X509SelectionFlag.SingleSelection);
                    if (esc.Count == 0) { cStat = 5404; msg = "Nenhum certificado digital foi selecionado."; return null; }
                    nome = esc[0].Subject; cStat = 5402; msg = "Certificado digital selecionado: " + nome;
                    return esc[0];
                }
                X509Certificate2Collection achados = validos.Find(X509FindType.FindBySubjectDistinguishedName, nome, false);
                if (achados.Count == 0) { cStat = 5405; msg = "Certificado digital não localizado no repositório: " + nome; return null; }
                nome = achados[0].Subject; cStat = 5401; msg = "Certificado digital localizado.";
                return achados[0];
            }
            catch (Exception e) { cStat = 5403; msg = "Erro ao buscar certificado válido: " + e.Message; return null; }
        }

        /// <summary>
        /// Assina (enveloped, C14N, RSA-SHA1, Reference ao Id, KeyInfo X509Data) cada elemento de nome local 'tag';
        /// a Signature fica como irmã seguinte do elemento. 5300 assinado, 5301 XML mal formado, 5302 tag ou Id
        /// ausente, 5303 certificado sem chave privada ou falha ao assinar.
        /// </summary>
        internal static string Assinar(string xml, string tag, X509Certificate2 cert, out int cStat, out string msg)
        {
            var doc = new XmlDocument { PreserveWhitespace = false };
            try { doc.LoadXml(xml); }
            catch (Exception e) { cStat = 5301; msg = "XML mal formado: " + e.Message; return ""; }
            List<XmlElement> alvos = doc.GetElementsByTagName(tag, "*").Cast<XmlElement>().ToList();
            if (alvos.Count == 0 || alvos.Any(a => a.GetAttribute("Id") == ""))
            { cStat = 5302; msg = "Tag '" + tag + "' com atributo Id não encontrada no XML."; return ""; }
            if (!cert.HasPrivateKey) { cStat = 5303; msg = "O certificado não tem chave privada: " + cert.Subject; return ""; }
            try
            {
                foreach (XmlElement alvo in alvos)
                {
                    XmlNode pai = alvo.ParentNode;
                    foreach (XmlNode velha in pai.ChildNodes.OfType<XmlElement>().Where(n => n.LocalName == "Signature").ToList())
                        pai.RemoveChild(velha);
                    var sx = new SignedXml(doc) { SigningKey = cert.GetRSAPrivateKey() };
                    sx.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
                    sx.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
                    var r = new Reference("#" + alvo.GetAttribute("Id")) { DigestMethod = SignedXml.XmlDsigSHA1Url };
                    r.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                    r.AddTransform(new XmlDsigC14NTransform());
                    sx.AddReference(r);
                    var ki = new KeyInfo();
                    ki.AddClause(new KeyInfoX509Data(cert));
                    sx.KeyInfo = ki;
                    sx.ComputeSignature();
                    pai.InsertAfter(doc.ImportNode(sx.GetXml(), true), alvo);
                }
            }
            catch (Exception e) { cStat = 5303; msg = "Erro ao assinar o XML: " + e.Message; return ""; }
            cStat = 5300; msg = "XML assinado com sucesso.";
            return doc.OuterXml;
        }

        /// <summary>
        /// Confere a assinatura filha de 'pai' (NFe, evento, inutNFe...): 0 válida, 1 ausente, 2 inválida.
        /// Devolve o DigestValue e o certificado do KeyInfo.
        /// </summary>
        internal static int ConfereAssinatura(XmlElement pai, out string digVal, out X509Certificate2 cert, out string msg)
        {
            digVal = ""; cert = null;
            var d = new XmlDocument { PreserveWhitespace = true };
            d.LoadXml(pai.OuterXml);
            XmlElement sig = d.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Signature" && e.NamespaceURI == NsDs);
            if (sig == null) { msg = "XML sem assinatura."; return 1; }
            try
            {
                digVal = V(sig, "DigestValue");
                string b64 = V(sig, "X509Certificate");
                if (b64 != "") cert = new X509Certificate2(Convert.FromBase64String(b64));
                var sx = new SignedXml(d);
                sx.LoadXml(sig);
                string uri = ((Reference)sx.SignedInfo.References[0]).Uri ?? "";
                bool alvoOk = d.DocumentElement.ChildNodes.OfType<XmlElement>().Any(e => "#" + e.GetAttribute("Id") == uri);
                bool ok = alvoOk && sx.SignedInfo.References.Count == 1 && (cert != null ? sx.CheckSignature(cert, true) : sx.CheckSignature());
                msg = ok ? "Assinatura válida." : "Assinatura difere do calculado.";
                return ok ? 0 : 2;
            }
            catch (Exception e) { msg = "Assinatura inválida: " + e.Message; return 2; }
        }

        /// <summary>Texto do primeiro descendente de nome local 'nome' (qualquer namespace), ou "".</summary>
        internal static string V(XmlElement e, string nome)
        {
            XmlElement x = El(e, nome);
            return x == null ? "" : x.InnerText;
        }

        internal static XmlElement El(XmlElement e, string nome) =>
            e == null ? null : e.GetElementsByTagName(nome, "*").OfType<XmlElement>().FirstOrDefault();

        internal static XmlElement Carrega(string xml)
        {
            var d = new XmlDocument { PreserveWhitespace = true };
            d.LoadXml(xml);
            return d.DocumentElement;
        }

        /// <summary>Elemento simples com o texto escapado.</summary>
        internal static string T(string nome, object valor) => "<" + nome + ">" + SecurityElement.Escape(Convert.ToString(valor, CultureInfo.InvariantCulture)) + "</" + nome + ">";

        /// <summary>Elemento só quando há valor.</summary>
        internal static string TO(string nome, string valor) => string.IsNullOrEmpty(valor) ? "" : T(nome, valor);

        /// <summary>Raiz de mensagem no namespace da NF-e.</summary>
        internal static string Raiz(string nome, string versao, string corpo) => "<" + nome + " versao=\"" + versao + "\" xmlns=\"" + Ns + "\">" + corpo + "</" + nome + ">";

        /// <summary>CNPJ (14) ou CPF (11) no elemento certo.</summary>
        internal static string Doc(string doc) => T((doc ?? "").Length == 11 ? "CPF" : "CNPJ", doc);

        internal static string Agora() => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);

        /// <summary>Data/hora no formato AAAA-MM-DDThh:mm:ssTZD (vazia = agora).</summary>
        internal static string Dh(string s)
        {
            s = (s ?? "").Trim();
            if (s == "") return Agora();
            if (s.Length == 25) return s;
            return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d)
                ? d.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture) : s;
        }

        internal static string SemAcento(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in (s ?? "").Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) sb.Append(c);
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        internal static string Num(double v) => v.ToString("0.000000", CultureInfo.InvariantCulture);

        internal static string GZip64(string xml)
        {
            using (var ms = new MemoryStream())
            {
                using (var gz = new GZipStream(ms, CompressionMode.Compress))
                {
                    byte[] b = Encoding.UTF8.GetBytes(xml);
                    gz.Write(b, 0, b.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        internal static string UnGZip64(string b64)
        {
            using (var gz = new GZipStream(new MemoryStream(Convert.FromBase64String(b64)), CompressionMode.Decompress))
            using (var sr = new StreamReader(gz, Encoding.UTF8))
                return sr.ReadToEnd();
        }
    }
}
