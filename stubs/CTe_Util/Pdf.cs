// Stand-in (substituto) da biblioteca CT-e CTe_Util do fabricante, escrito para este projeto.
// NÃO é a biblioteca real: o DACTE aqui é um PDF simples de uma página com os campos principais
// do CT-e, escrito por um gerador de PDF mínimo próprio (sem leiaute oficial, sem impressão).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using static CTe_Util.Comum;

namespace CTe_Util
{
    public partial class Util
    {
        /// <summary>
        /// Gera o DACTE em PDF. outros1: [ARQUIVO= nome] ou [CTeId.PDF] (nome = Id do infCte), [PASTA=],
        /// [MENSAGEM=], [RODAPE=] (as demais opções de impressão/visualização não se aplicam aqui).
        /// 0 = PDF gerado (caminho em retMsgResultado); 1 = XML não é CT-e; 2 = erro ao gerar/gravar.
        /// </summary>
        public int geraPdfDACTE(string strXMLCTe, string dadosEmissor, string quadroRecibo, string visualizar, string outros1, ref string retMsgResultado)
        {
            XElement inf;
            try { inf = Ler(strXMLCTe).DescendantsAndSelf(NS + "infCte").FirstOrDefault(); }
            catch (Exception) { inf = null; }
            if (inf == null)
            {
                retMsgResultado = "O XML informado não é um CT-e.";
                return 1;
            }
            try
            {
                string arquivo = Opcao(outros1, "ARQUIVO") ?? inf.Attribute("Id")?.Value + ".pdf";
                if (Path.GetExtension(arquivo) == "") arquivo += ".pdf";
                string caminho = Path.GetFullPath(Path.Combine(Opcao(outros1, "PASTA") ?? "", arquivo));
                // The quadroRecibo and visualizar arguments are never read in this stub, so the
                // page has no receipt block and is only saved to the file, never shown.
                File.WriteAllBytes(caminho, Pdf.Gerar(Linhas(inf, dadosEmissor, outros1)));
                retMsgResultado = "DACTE gerado: " + caminho;
                return 0;
            }
            catch (Exception ex)
            {
                retMsgResultado = "Erro ao gerar o DACTE: " + ex.Message;
                return 2;
            }
        }

        private static string Opcao(string opcoes, string nome)
        {
            int i = (opcoes ?? "").IndexOf("[" + nome + "=", StringComparison.OrdinalIgnoreCase);
            if (i < 0) return null;
            int ini = i + nome.Length + 2, fim = opcoes.IndexOf(']', ini);
            return (fim < 0 ? opcoes.Substring(ini) : opcoes.Substring(ini, fim - ini)).Trim();
        }

        private static IEnumerable<string> Linhas(XElement inf, string dadosEmissor, string outros1)
        {
            XElement ide = inf.Element(NS + "ide"), prot = Elem(inf.Parent?.Parent, "protCTe");
            string mod = Valor(ide, "mod"), chave = (inf.Attribute("Id")?.Value ?? "").Replace("CTe", "");
            yield return (mod == "67" ? "DACTE OS" : mod == "64" ? "DAGTV-e" : "DACTE") + " - Documento Auxiliar do "
                + (mod == "67" ? "CT-e Outros Serviços" : mod == "64" ? "GTV-e" : "Conhecimento de Transporte Eletrônico");
            if (!string.IsNullOrEmpty(dadosEmissor)) yield return dadosEmissor;
            yield return "Modelo " + mod + "   Série " + Valor(ide, "serie") + "   Número " + Valor(ide, "nCT") + "   Emissão " + Valor(ide, "dhEmi");
            yield return "Chave de acesso: " + Regex.Replace(chave, ".{4}", "$0 ").Trim();
            yield return prot != null ? "Protocolo de autorização: " + Valor(prot, "nProt") + "   " + Valor(prot, "dhRecbto")
                : "Sem protocolo de autorização de uso";
            if (Valor(ide, "tpAmb") == "2") yield return "EMITIDO EM AMBIENTE DE HOMOLOGAÇÃO - SEM VALOR FISCAL";
            yield return "CFOP " + Valor(ide, "CFOP") + " - " + Valor(ide, "natOp");
            if (Valor(ide, "xMunIni") != "")
                yield return "Início da prestação: " + Valor(ide, "xMunIni") + "/" + Valor(ide, "UFIni") + "   Término: " + Valor(ide, "xMunFim") + "/" + Valor(ide, "UFFim");
            var partes = new[] { "emit", "rem", "exped", "receb", "dest", "toma" }.Select(n => inf.Element(NS + n)).Concat(new[] { Elem(ide, "toma4") });
            string[] rotulos = { "Emitente", "Remetente", "Expedidor", "Recebedor", "Destinatário", "Tomador", "Tomador" };
            int k = 0;
            foreach (XElement p in partes)
            {
                if (p != null)
                    yield return rotulos[k] + ": " + Valor(p, "xNome") + "   CNPJ/CPF " + Valor(p, "CNPJ") + Valor(p, "CPF") + "   IE " + Valor(p, "IE")
                        + "   " + Valor(p, "xMun") + "/" + Valor(p, "UF");
                k++;
            }
            yield return "Valor total da prestação: " + Valor(inf, "vTPrest") + "   Valor a receber: " + Valor(inf, "vRec");
            if (Valor(inf, "vICMS") != "")
                yield return "ICMS: base " + Valor(inf, "vBC") + "   alíquota " + Valor(inf, "pICMS") + "   valor " + Valor(inf, "vICMS");
            if (Valor(inf, "vCarga") != "") yield return "Carga: " + Valor(inf, "proPred") + "   valor " + Valor(inf, "vCarga");
            if (Valor(inf, "xObs") != "") yield return "Observações: " + Valor(inf, "xObs");
            if (Opcao(outros1, "MENSAGEM") != null) yield return Opcao(outros1, "MENSAGEM");
            if (Opcao(outros1, "RODAPE") != null) yield return Opcao(outros1, "RODAPE");
        }
    }

    /// <summary>Gerador mínimo de PDF: uma página A4, Helvetica 9, uma linha de texto por item.</summary>
    internal static class Pdf
    {
        internal static byte[] Gerar(IEnumerable<string> linhas)
        {
            var texto = new StringBuilder("BT /F1 9 Tf 12 TL 40 810 Td\n");
            foreach (string l in linhas.SelectMany(l => Quebrar(l ?? "", 110)).Take(64))
                texto.Append('(').Append(l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
            texto.Append("ET");
            byte[] conteudo = Latin1(texto.ToString());
            string[] objetos =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            };
            var ms = new MemoryStream();
            var posicoes = new List<long>();
            Action<string> escrever = s => { byte[] b = Latin1(s); ms.Write(b, 0, b.Length); };
            escrever("%PDF-1.4\n");
            for (int i = 0; i < objetos.Length; i++)
            {
                posicoes.Add(ms.Position);
                escrever((i + 1) + " 0 obj\n" + objetos[i] + "\nendobj\n");
            }
            posicoes.Add(ms.Position);
            escrever("5 0 obj\n<< /Length " + conteudo.Length + " >>\nstream\n");
            ms.Write(conteudo, 0, conteudo.Length);
            escrever("\nendstream\nendobj\n");
            long xref = ms.Position;
            escrever("xref\n0 6\n0000000000 65535 f \n" + string.Concat(posicoes.Select(p => p.ToString("D10") + " 00000 n \n"))
                + "trailer\n<< /Size 6 /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return ms.ToArray();
        }

        private static IEnumerable<string> Quebrar(string linha, int largura)
        {
            do
            {
                yield return linha.Length > largura ? linha.Substring(0, largura) : linha;
                linha = linha.Length > largura ? linha.Substring(largura) : "";
            } while (linha != "");
        }

        // WinAnsi coincide com o Latin-1 nos caracteres acentuados do português.
        private static byte[] Latin1(string s)
        {
            return s.Select(c => c < 256 ? (byte)c : (byte)'?').ToArray();
        }
    }
}
