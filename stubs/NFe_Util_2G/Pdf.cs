// Stand-in for the maker's NF-e library NFe_Util_2G, written for this project: not the real library.
// DANFE: a plain one-page PDF listing the NF-e's key fields, written by a tiny PDF writer (Helvetica, WinAnsi).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using static NFe_Util_2G.Comum;

namespace NFe_Util_2G
{
    public partial class Util
    {
        /// <summary>
        /// Gera o DANFE em PDF. opcoesSaida: [ARQUIVO=nome.pdf] [PASTA=diretório] [RODAPE=texto]; sem ARQUIVO o nome é
        /// a chave + ".pdf", sem PASTA a pasta temporária. 7900 gerado (caminho em msgResultado), 7901 XML não é NF-e,
        /// 7902 erro ao gravar, 7908 texto com caracteres inválidos (arquivo ANSI lido como UTF-8).
        /// </summary>
        public int geraPdfDANFE(string strXMLNFe, string dadosEmissor, string quadroRecibo, string quadroFatura, string quadroISSQN, string DPEC,
                                string separadorItem, string opcoesSaida, ref string msgResultado)
        {
            if ((strXMLNFe ?? "").Contains('\uFFFD')) { msgResultado = "O XML contém caracteres inválidos para UTF-8 (codificação do arquivo)."; return 7908; }
            XmlElement inf;
            try { inf = El(Carrega(strXMLNFe).OwnerDocument.DocumentElement, "infNFe"); }
            catch (Exception e) { msgResultado = "XML mal formado: " + e.Message; return 7901; }
            if (inf == null) { msgResultado = "O XML não contém uma NF-e."; return 7901; }
            var op = Regex.Matches(opcoesSaida ?? "", @"\[([^\]=]+)(?:=([^\]]*))?\]").Cast<Match>()
                .GroupBy(m => m.Groups[1].Value.Trim().ToUpperInvariant()).ToDictionary(g => g.Key, g => g.First().Groups[2].Value.Trim());
            string ch = inf.GetAttribute("Id").Replace("NFe", "");
            XmlElement emit = El(inf, "emit"), dest = El(inf, "dest"), tot = El(inf, "ICMSTot"), prot = El(inf.OwnerDocument.DocumentElement, "infProt");
            var l = new List<string>();
            if (quadroRecibo.ToUpperInvariant() == "S")
                l.Add("Recebemos de " + V(emit, "xNome") + " os produtos constantes da NF-e nº " + V(inf, "nNF") + ". Data: ____/____/______  Assinatura: ____________________");
            l.Add("#DANFE - Documento Auxiliar da Nota Fiscal Eletrônica");
            if (V(inf, "tpAmb") == "2") l.Add("#SEM VALOR FISCAL - EMITIDA EM AMBIENTE DE HOMOLOGAÇÃO");
            l.Add((V(inf, "tpNF") == "0" ? "0 - Entrada" : "1 - Saída") + "    Nº " + V(inf, "nNF") + "    Série " + V(inf, "serie") + "    Emissão " + V(inf, "dhEmi"));
            l.Add("Chave de acesso: " + Regex.Replace(ch, ".{4}(?!$)", "$0 "));
            l.Add(prot != null ? "Protocolo de autorização de uso: " + V(prot, "nProt") + "  " + V(prot, "dhRecbto")
                : DPEC != "" ? "Protocolo EPEC: " + DPEC : "NF-e sem protocolo de autorização");
            l.Add("Natureza da operação: " + V(inf, "natOp"));
            l.Add("#Emitente");
            l.Add(V(emit, "xNome") + "   CNPJ/CPF " + V(emit, "CNPJ") + V(emit, "CPF") + "   IE " + V(emit, "IE"));
            l.Add(V(emit, "xLgr") + ", " + V(emit, "nro") + " - " + V(emit, "xBairro") + " - " + V(emit, "xMun") + "/" + V(emit, "UF"));
            if (dadosEmissor != "") l.Add(dadosEmissor);
            l.Add("#Destinatário");
            l.Add(dest == null ? "(não informado)" : V(dest, "xNome") + "   CNPJ/CPF " + V(dest, "CNPJ") + V(dest, "CPF") + V(dest, "idEstrangeiro") + "   IE " + V(dest, "IE"));
            if (quadroFatura.ToUpperInvariant() == "S" && El(inf, "cobr") != null)
            {
                l.Add("#Fatura / Duplicatas");
                l.AddRange(inf.GetElementsByTagName("dup", "*").Cast<XmlElement>().Select(d => V(d, "nDup") + "  venc. " + V(d, "dVenc") + "  R$ " + V(d, "vDup")));
            }
            l.Add("#Produtos");
            foreach (XmlElement d in inf.GetElementsByTagName("det", "*"))
            {
                l.Add(d.GetAttribute("nItem") + "  " + V(d, "cProd") + "  " + V(d, "xProd") + "  " + V(d, "qCom") + " " + V(d, "uCom") + " x " + V(d, "vUnCom") + " = " + V(d, "vProd"));
                if (separadorItem.ToUpperInvariant() == "L") l.Add(new string('-', 110));
            }
            l.Add("#Totais");
            l.Add("Produtos R$ " + V(tot, "vProd") + "   BC ICMS R$ " + V(tot, "vBC") + "   ICMS R$ " + V(tot, "vICMS") + "   ST R$ " + V(tot, "vST") + "   Total da nota R$ " + V(tot, "vNF"));
            if (quadroISSQN.ToUpperInvariant() == "S" && El(inf, "ISSQNtot") != null)
                l.Add("ISSQN: serviços R$ " + V(El(inf, "ISSQNtot"), "vServ") + "   BC R$ " + V(El(inf, "ISSQNtot"), "vBC") + "   ISS R$ " + V(El(inf, "ISSQNtot"), "vISS"));
            if (V(inf, "infCpl") != "") { l.Add("#Informações complementares"); l.Add(V(inf, "infCpl")); }
            if (op.TryGetValue("RODAPE", out string rod)) l.Add(rod);
            op.TryGetValue("ARQUIVO", out string arq);
            op.TryGetValue("PASTA", out string pasta);
            string caminho = Path.Combine(string.IsNullOrEmpty(pasta) ? Path.GetTempPath() : pasta, string.IsNullOrEmpty(arq) ? ch + ".pdf" : arq);
            try { File.WriteAllBytes(caminho, Pdf.UmaPagina(l)); }
            catch (Exception e) { msgResultado = "Erro ao gravar o PDF: " + e.Message; return 7902; }
            msgResultado = "DANFE gerado: " + caminho;
            return 7900;
        }
    }

    /// <summary>Escritor mínimo de PDF: uma página A4, linhas de texto (linha iniciada por '#' sai em negrito).</summary>
    internal static class Pdf
    {
        internal static byte[] UmaPagina(IEnumerable<string> linhas)
        {
            Encoding w = Encoding.GetEncoding(1252);
            var c = new StringBuilder("BT 36 806 Td 13 TL\n");
            // Only the first 60 lines reach the single page and any later ones are dropped without
            // notice, so a note with many items can lose its totals and footer, whereas the
            // library's DANFE carries its items onto continuation pages.
            foreach (string t in linhas.Take(60))
            {
                bool neg = t.StartsWith("#");
                string s = (neg ? t.Substring(1) : t);
                foreach (string parte in Enumerable.Range(0, Math.Max(1, (s.Length + 109) / 110)).Select(i => s.Substring(i * 110, Math.Min(110, s.Length - i * 110))))
                    c.Append(neg ? "/F2 10 Tf " : "/F1 8 Tf ").Append('(').Append(parte.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
            }
            c.Append("ET");
            byte[] conteudo = w.GetBytes(c.ToString());
            string[] objs = {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R /F2 5 0 R >> >> /Contents 6 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>",
                "<< /Length " + conteudo.Length + " >>\nstream\n" };
            var ms = new MemoryStream();
            Action<string> escreve = s => { byte[] b = w.GetBytes(s); ms.Write(b, 0, b.Length); };
            var pos = new List<long>();
            escreve("%PDF-1.4\n");
            for (int i = 0; i < objs.Length; i++)
            {
                pos.Add(ms.Position);
                escreve((i + 1) + " 0 obj\n" + objs[i]);
                if (i == objs.Length - 1) { ms.Write(conteudo, 0, conteudo.Length); escreve("\nendstream"); }
                escreve("\nendobj\n");
            }
            long xref = ms.Position;
            escreve("xref\n0 " + (objs.Length + 1) + "\n0000000000 65535 f \n" + string.Concat(pos.Select(p => p.ToString("0000000000") + " 00000 n \n"))
                + "trailer\n<< /Size " + (objs.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return ms.ToArray();
        }
    }
}
