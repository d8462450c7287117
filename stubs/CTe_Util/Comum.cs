// Stand-in (substituto) da biblioteca CT-e CTe_Util do fabricante, escrito para este projeto.
// NÃO é a biblioteca real: implementa só o que o Garlerex chama. Aqui ficam as rotinas comuns
// a Util e à autoridade simulada (Autoridade.cs).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace CTe_Util
{
    internal static class Comum
    {
        internal static readonly XNamespace NS = "http://www.portalfiscal.inf.br/cte";

        private const string UFs = "RO11AC12AM13RR14PA15AP16TO17MA21PI22CE23RN24PB25PE26AL27SE28BA29MG31ES32RJ33SP35PR41SC42RS43MS50MT51GO52DF53AN91";

        /// <summary>Código IBGE da UF a partir da sigla (ou o próprio código, se já numérico); "" se desconhecida.</summary>
        internal static string CodigoUF(string uf)
        {
            uf = (uf ?? "").Trim().ToUpper();
            if (uf.Length == 2 && uf.All(char.IsDigit)) return uf;
            for (int i = 0; uf.Length == 2 && i < UFs.Length; i += 4)
                if (UFs.Substring(i, 2) == uf) return UFs.Substring(i + 2, 2);
            return "";
        }

        /// <summary>Chave de acesso de 44 dígitos com o dígito verificador (módulo 11) correto.</summary>
        internal static bool ChaveValida(string chave)
        {
            if (chave == null || chave.Length != 44 || !chave.All(char.IsDigit)) return false;
            return chave[43] - '0' == DV(chave.Substring(0, 43));
        }

        internal static int DV(string base43)
        {
            int soma = 0, peso = 2;
            for (int i = base43.Length - 1; i >= 0; i--)
            {
                soma += (base43[i] - '0') * peso;
                peso = peso == 9 ? 2 : peso + 1;
            }
            int resto = soma % 11;
            return resto < 2 ? 0 : 11 - resto;
        }

        /// <summary>Texto do primeiro elemento descendente com o nome local dado ("" se não houver).</summary>
        internal static string Valor(XContainer x, string nome)
        {
            XElement e = x?.Descendants().FirstOrDefault(d => d.Name.LocalName == nome);
            return e == null ? "" : e.Value;
        }

        internal static XElement Elem(XContainer x, string nome)
        {
            return x?.Descendants().FirstOrDefault(d => d.Name.LocalName == nome);
        }

        internal static XElement E(string nome, object valor)
        {
            return new XElement(NS + nome, valor);
        }

        internal static string Texto(XElement x)
        {
            return x.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>Lê o XML mantendo os espaços (o conteúdo assinado não pode mudar).</summary>
        internal static XElement Ler(string xml)
        {
            return XElement.Parse(SemDeclaracao(xml), LoadOptions.PreserveWhitespace);
        }

        internal static string Agora()
        {
            return DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
        }

        /// <summary>Remove a declaração &lt;?xml ...?&gt; inicial, para embutir o documento em outro.</summary>
        internal static string SemDeclaracao(string xml)
        {
            xml = (xml ?? "").Trim().TrimStart('\uFEFF');
            if (xml.StartsWith("<?xml")) xml = xml.Substring(xml.IndexOf("?>") + 2).TrimStart();
            return xml;
        }

        /// <summary>GZip + Base64 (área de dados dos serviços síncronos e docZip da distribuição).</summary>
        internal static string Compactar(string texto)
        {
            var ms = new MemoryStream();
            using (var gz = new GZipStream(ms, CompressionMode.Compress))
            {
                byte[] b = Encoding.UTF8.GetBytes(texto);
                gz.Write(b, 0, b.Length);
            }
            return Convert.ToBase64String(ms.ToArray());
        }

        internal static string Descompactar(string base64)
        {
            using (var gz = new GZipStream(new MemoryStream(Convert.FromBase64String(base64.Trim())), CompressionMode.Decompress))
            using (var sr = new StreamReader(gz, Encoding.UTF8))
                return sr.ReadToEnd();
        }

        /// <summary>
        /// Documento de distribuição (cteProc, cteOSProc, GTVeProc) a partir do documento assinado e do
        /// protCTe: o nome segue a raiz do documento (CTe, CTeOS, GTVe).
        /// </summary>
        internal static string Proc(string documento, string protCTe)
        {
            XElement doc = XElement.Parse(SemDeclaracao(documento));
            string raiz = doc.Name.LocalName;
            string nome = raiz == "CTeOS" ? "cteOSProc" : raiz == "GTVe" ? "GTVeProc" : "cteProc";
            string versao = doc.Element(NS + "infCte")?.Attribute("versao")?.Value ?? "4.00";
            return "<" + nome + " versao=\"" + versao + "\" xmlns=\"" + NS + "\">" + SemDeclaracao(documento)
                + SemDeclaracao(protCTe) + "</" + nome + ">";
        }

        /// <summary>procEventoCTe: o evento assinado e o retorno do seu registro.</summary>
        internal static string ProcEvento(string evento, string retorno)
        {
            string versao = Ler(evento).Attribute("versao")?.Value ?? "4.00";
            return "<procEventoCTe versao=\"" + versao + "\" xmlns=\"" + NS + "\">" + SemDeclaracao(evento)
                + SemDeclaracao(retorno) + "</procEventoCTe>";
        }
    }
}
