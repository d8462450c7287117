// Stand-in (substituto) da biblioteca CT-e CTe_Util do fabricante, escrito para este projeto.
// NÃO é a biblioteca real nem a SEFAZ: é uma autoridade simulada, em processo, que faz o papel dos
// web services de CT-e do ambiente de homologação. Calcula cada resposta a partir da mensagem
// recebida (leiaute do Manual de Orientação do Contribuinte do CT-e) e guarda em memória (estático)
// o que autorizou, para que consultas, eventos e a distribuição DF-e posteriores o vejam.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;
using static CTe_Util.Comum;

namespace CTe_Util
{
    internal static class Autoridade
    {
        private const string VerAplic = "CTeUtil-Substituto-1.0";

        private class Registro
        {
            public string NProt, ProtCTe;
            public bool Cancelado;
            public Dictionary<string, string> Eventos = new Dictionary<string, string>(); // "tpEvento|nSeq" -> nProt
            public List<string> ProcEventos = new List<string>();
            public HashSet<string> Interessados;
        }

        private class Distribuido
        {
            public long NSU;
            public string Schema, Xml;
            public HashSet<string> Interessados;
        }

        private static readonly object trava = new object();
        private static readonly Dictionary<string, Registro> autorizados = new Dictionary<string, Registro>();
        private static readonly Dictionary<string, List<XElement>> lotes = new Dictionary<string, List<XElement>>();
        private static readonly List<Distribuido> distribuidos = new List<Distribuido>();
        private static long sequencia;

        private static readonly Dictionary<int, string> Motivos = new Dictionary<int, string>
        {
            { 100, "Autorizado o uso do CT-e" }, { 101, "Cancelamento de CT-e homologado" },
            { 103, "Lote recebido com sucesso" }, { 104, "Lote processado" }, { 106, "Lote não localizado" },
            { 107, "Serviço em Operação" }, { 135, "Evento registrado e vinculado a CT-e" },
            { 137, "Nenhum documento localizado" }, { 138, "Documento localizado" },
            { 204, "Rejeição: Duplicidade de CT-e" }, { 215, "Rejeição: Falha no schema XML" },
            { 217, "Rejeição: CT-e não consta na base de dados da SEFAZ" },
            { 218, "Rejeição: CT-e já está cancelado na base de dados da SEFAZ" },
            { 222, "Rejeição: Protocolo de Autorização de Uso difere do cadastrado" },
            { 236, "Rejeição: Chave de Acesso com dígito verificador inválido" },
            { 244, "Rejeição: Falha na descompactação da área de dados" },
            { 252, "Rejeição: Ambiente informado diverge do Ambiente de recebimento" },
            { 297, "Rejeição: Assinatura difere do calculado" },
            { 502, "Rejeição: Erro na Chave de Acesso - Campo Id não corresponde à concatenação dos campos correspondentes" },
            { 631, "Rejeição: Duplicidade de evento" },
        };

        private static readonly Dictionary<string, string> Respostas = new Dictionary<string, string>
        {
            { "CTeStatusServicoV4", "retConsStatServCTe" }, { "CTeRecepcaoSincV4", "retCTe" },
            { "CTeRecepcaoOSV4", "retCTeOS" }, { "CTeRecepcaoGTVeV4", "retGTVe" }, { "CTeRecepcao", "retEnviCte" },
            { "CTeRetRecepcao", "retConsReciCTe" }, { "CTeConsultaV4", "retConsSitCTe" },
            { "CTeRecepcaoEventoV4", "retEventoCTe" }, { "CTeDistribuicaoDFe", "retDistDFeInt" },
        };

        /// <summary>Atende a mensagem (msgDados) enviada ao serviço e devolve a resposta (msgRetWS).</summary>
        internal static string Atender(string servico, string msg)
        {
            string raiz;
            if (!Respostas.TryGetValue(servico, out raiz))
                throw new ArgumentException("Serviço desconhecido: " + servico);
            lock (trava)
            {
                try
                {
                    switch (servico)
                    {
                        case "CTeStatusServicoV4": return Status(msg);
                        case "CTeRecepcao": return Lote(msg);
                        case "CTeRetRecepcao": return Recibo(msg);
                        case "CTeConsultaV4": return Situacao(msg);
                        case "CTeRecepcaoEventoV4": return Evento(msg);
                        case "CTeDistribuicaoDFe": return Distribuicao(msg);
                        default: return Sincrono(raiz, msg);
                    }
                }
                catch (Exception ex) when (ex is XmlException || ex is FormatException || ex is NullReferenceException)
                {
                    return Resposta(raiz, "4.00", "", 215, " (" + ex.Message + ")");
                }
            }
        }

        private static string Resposta(string raiz, string versao, string tpAmb, int cStat, string complemento, params object[] resto)
        {
            var r = new XElement(NS + raiz, new XAttribute("versao", versao), E("tpAmb", tpAmb), E("verAplic", VerAplic),
                E("cStat", cStat), E("xMotivo", Motivos[cStat] + complemento), resto);
            return Texto(r);
        }

        private static string Versao(XElement x)
        {
            return x.Attribute("versao")?.Value ?? "4.00";
        }

        private static string Status(string msg)
        {
            XElement x = Ler(msg);
            string tpAmb = Valor(x, "tpAmb");
            int c = tpAmb == "2" ? 107 : 252;
            return Resposta("retConsStatServCTe", Versao(x), tpAmb, c, "", E("cUF", Valor(x, "cUF")),
                E("dhRecbto", Agora()), c == 107 ? E("tMed", 1) : null);
        }

        /// <summary>Recepção síncrona (CT-e, CT-e OS, GTV-e): a área de dados vem compactada (GZip + Base64).</summary>
        private static string Sincrono(string raiz, string msg)
        {
            string xml;
            try { xml = Descompactar(msg); }
            catch (Exception) { return Resposta(raiz, "4.00", "", 244, ""); }
            string esperado = raiz.Substring(3) == "CTeOS" || raiz.Substring(3) == "GTVe" ? raiz.Substring(3) : "CTe";
            if (Ler(xml).Name != NS + esperado)
                return Resposta(raiz, "4.00", "", 215, " (este serviço recebe o documento " + esperado + ")");
            XElement prot = Autorizar(xml);
            int c = int.Parse(Valor(prot, "cStat"));
            return Resposta(raiz, prot.Attribute("versao").Value, Valor(prot, "tpAmb"), c, Motivo(prot, c),
                E("cUF", Valor(prot, "chCTe").PadRight(2).Substring(0, 2)), c == 100 ? prot : null);
        }

        private static string Motivo(XElement prot, int c)
        {
            string x = Valor(prot, "xMotivo");
            return x.Length > Motivos[c].Length ? x.Substring(Motivos[c].Length) : "";
        }

        /// <summary>Recepção assíncrona (enviCTe): processa o lote na hora e guarda o resultado sob o recibo.</summary>
        private static string Lote(string msg)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(msg);
            string versao = doc.DocumentElement.GetAttribute("versao");
            var ctes = doc.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "CTe").ToList();
            if (ctes.Count == 0) return Resposta("retEnviCte", versao, "", 215, " (lote sem CT-e)");
            string tpAmb = Valor(Ler(ctes[0].OuterXml), "tpAmb");
            string cUF = Valor(Ler(ctes[0].OuterXml), "cUF");
            if (tpAmb != "2") return Resposta("retEnviCte", versao, tpAmb, 252, "", E("cUF", cUF));
            string nRec = cUF.PadLeft(2, '0') + "1" + (++sequencia).ToString("D12");
            lotes[nRec] = ctes.Select(e => Autorizar(e.OuterXml)).ToList();
            return Resposta("retEnviCte", versao, tpAmb, 103, "", E("cUF", cUF),
                E("infRec", new object[] { E("nRec", nRec), E("dhRecbto", Agora()), E("tMed", 1) }));
        }

        private static string Recibo(string msg)
        {
            XElement x = Ler(msg);
            string tpAmb = Valor(x, "tpAmb"), nRec = Valor(x, "nRec");
            List<XElement> prots;
            int c = tpAmb != "2" ? 252 : lotes.TryGetValue(nRec, out prots) ? 104 : 106;
            return Resposta("retConsReciCTe", Versao(x), tpAmb, c, "", E("nRec", nRec),
                E("cUF", nRec.PadRight(2).Substring(0, 2)), c == 104 ? lotes[nRec] : null);
        }

        private static string Situacao(string msg)
        {
            XElement x = Ler(msg);
            string tpAmb = Valor(x, "tpAmb"), chave = Valor(x, "chCTe");
            Registro r;
            autorizados.TryGetValue(chave, out r);
            int c = !ChaveValida(chave) ? 236 : tpAmb != "2" ? 252 : r == null ? 217 : r.Cancelado ? 101 : 100;
            return Resposta("retConsSitCTe", Versao(x), tpAmb, c, "", E("cUF", chave.PadRight(2).Substring(0, 2)),
                r == null || c == 236 || c == 252 ? null : new object[] { XElement.Parse(r.ProtCTe), r.ProcEventos.Select(p => XElement.Parse(p)) });
        }

        /// <summary>
        /// Núcleo da autorização de um documento (CTe, CTeOS, GTVe): confere a chave (DV e campos), o
        /// ambiente e a assinatura, e devolve o protCTe (autorização ou rejeição).
        /// </summary>
        private static XElement Autorizar(string xml)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(SemDeclaracao(xml));
            XElement x = Ler(xml);
            XElement inf = x.Element(NS + "infCte");
            string id = inf?.Attribute("Id")?.Value ?? "", versao = inf?.Attribute("versao")?.Value ?? "4.00";
            string chave = id.StartsWith("CTe") ? id.Substring(3) : id;
            string tpAmb = Valor(inf?.Element(NS + "ide"), "tpAmb"), digVal;
            bool assinado = AssinaturaValida(doc, doc.DocumentElement, "#" + id, out digVal);
            string nProt = "", extra = "";
            // The authorization here rests only on the key's check digit, tpAmb being 2, the key
            // matching the document's fields, the one enveloped signature checking against the key
            // in its own KeyInfo, and the key not being already stored. The SEFAZ authorizer also
            // validates the XML against the CT-e schema, rejecting with 215, and checks the
            // signing certificate and many business rules before it returns 100.
            int c = !ChaveValida(chave) ? 236 : tpAmb != "2" ? 252 : chave != ChaveDosCampos(inf) ? 502
                : !assinado ? 297 : autorizados.ContainsKey(chave) ? 204 : 100;
            if (c == 204) extra = " [nProt:" + autorizados[chave].NProt + "]";
            if (c == 100) nProt = NovoProtocolo(chave);
            var prot = new XElement(NS + "protCTe", new XAttribute("versao", versao),
                new XElement(NS + "infProt", c == 100 ? new XAttribute("Id", "CTe" + nProt) : null,
                    E("tpAmb", tpAmb), E("verAplic", VerAplic), E("chCTe", chave), E("dhRecbto", Agora()),
                    c == 100 ? E("nProt", nProt) : null, digVal != "" ? E("digVal", digVal) : null,
                    E("cStat", c), E("xMotivo", Motivos[c] + extra)));
            if (c == 100)
            {
                autorizados[chave] = new Registro { NProt = nProt, ProtCTe = Texto(prot), Interessados = Distribuir(Proc(xml, Texto(prot)), null) };
            }
            return prot;
        }

        /// <summary>Chave montada com os campos do documento (cUF, AAMM, CNPJ/CPF, mod, série, número, tpEmis, cCT, cDV).</summary>
        private static string ChaveDosCampos(XElement inf)
        {
            XElement ide = inf.Element(NS + "ide"), emit = inf.Element(NS + "emit");
            string dh = Valor(ide, "dhEmi"), doc = Valor(emit, "CNPJ");
            if (doc == "") doc = Valor(emit, "CPF").PadLeft(14, '0');
            return Valor(ide, "cUF") + (dh.Length >= 7 ? dh.Substring(2, 2) + dh.Substring(5, 2) : "") + doc
                + Valor(ide, "mod") + Valor(ide, "serie").PadLeft(3, '0') + Valor(ide, "nCT").PadLeft(9, '0')
                + Valor(ide, "tpEmis") + Valor(ide, "cCT").PadLeft(8, '0') + Valor(ide, "cDV");
        }

        /// <summary>Confere a assinatura filha de <paramref name="dono"/>, que deve referenciar <paramref name="uri"/>.</summary>
        private static bool AssinaturaValida(XmlDocument doc, XmlElement dono, string uri, out string digVal)
        {
            digVal = "";
            XmlElement sig = dono.ChildNodes.OfType<XmlElement>()
                .FirstOrDefault(e => e.LocalName == "Signature" && e.NamespaceURI == SignedXml.XmlDsigNamespaceUrl);
            if (sig == null) return false;
            try
            {
                var sx = new SignedXml(doc);
                sx.LoadXml(sig);
                var refs = sx.SignedInfo.References.OfType<Reference>().ToList();
                if (refs.Count != 1 || refs[0].Uri != uri) return false;
                digVal = Convert.ToBase64String(refs[0].DigestValue);
                return sx.CheckSignature();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Número do protocolo (15 dígitos): 1 + cUF + ano + sequencial.</summary>
        private static string NovoProtocolo(string chave)
        {
            return "1" + chave.Substring(0, 2) + DateTime.Now.ToString("yy") + (++sequencia).ToString("D10");
        }

        private static string Evento(string msg)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(SemDeclaracao(msg));
            XElement x = Ler(msg), inf = x.Element(NS + "infEvento"), det = Elem(inf, "detEvento");
            string id = inf.Attribute("Id")?.Value ?? "", chave = Valor(inf, "chCTe"), tpAmb = Valor(inf, "tpAmb");
            string tp = Valor(inf, "tpEvento"), seq = Valor(inf, "nSeqEvento"), digVal;
            string nProtCTe = Valor(det, "nProt"), nProtEv = Valor(det, "nProtCE") + Valor(det, "nProtIE");
            Registro r;
            autorizados.TryGetValue(chave, out r);
            int c = !ChaveValida(chave) ? 236 : tpAmb != "2" ? 252 : !AssinaturaValida(doc, doc.DocumentElement, "#" + id, out digVal) ? 297
                : r == null ? 217 : r.Cancelado ? 218
                : (nProtCTe != "" && nProtCTe != r.NProt) || (nProtEv != "" && !r.Eventos.ContainsValue(nProtEv)) ? 222
                : r.Eventos.ContainsKey(tp + "|" + seq) ? 631 : 135;
            string nProt = c == 135 ? NovoProtocolo(chave) : "";
            string ret = Texto(new XElement(NS + "retEventoCTe", new XAttribute("versao", Versao(x)),
                new XElement(NS + "infEvento", c == 135 ? new XAttribute("Id", "ID" + nProt) : null,
                    E("tpAmb", tpAmb), E("verAplic", VerAplic), E("cOrgao", Valor(inf, "cOrgao")), E("cStat", c), E("xMotivo", Motivos[c]),
                    E("chCTe", chave), E("tpEvento", tp), E("xEvento", Valor(det, "descEvento")), E("nSeqEvento", seq),
                    E("dhRegEvento", Agora()), c == 135 ? E("nProt", nProt) : null)));
            if (c == 135)
            {
                r.Eventos[tp + "|" + seq] = nProt;
                if (tp == "110111") r.Cancelado = true;
                string proc = ProcEvento(msg, ret);
                r.ProcEventos.Add(proc);
                r.Interessados.UnionWith(Distribuir(proc, r.Interessados));
            }
            return ret;
        }

        /// <summary>
        /// Põe o documento (proc do CT-e ou do evento) na distribuição DF-e, com o próximo NSU, para os
        /// CNPJ/CPF que aparecem nele e os do CT-e a que se refere; devolve esses interessados.
        /// </summary>
        private static HashSet<string> Distribuir(string xml, HashSet<string> doCTe)
        {
            XElement x = Ler(xml);
            string raiz = x.Name.LocalName;
            string schema = (raiz == "cteOSProc" ? "procCTeOS" : raiz == "GTVeProc" ? "procGTVe" : raiz == "cteProc" ? "procCTe" : "procEventoCTe")
                + "_v" + (Versao(x)) + ".xsd";
            var interessados = new HashSet<string>(x.Descendants().Where(d => d.Name.LocalName == "CNPJ" || d.Name.LocalName == "CPF").Select(d => d.Value));
            if (doCTe != null) interessados.UnionWith(doCTe);
            distribuidos.Add(new Distribuido { NSU = distribuidos.Count + 1, Schema = schema, Xml = xml, Interessados = interessados });
            return interessados;
        }

        /// <summary>distDFeInt: distNSU (a partir do último NSU recebido, até 50) ou consNSU (um NSU).</summary>
        private static string Distribuicao(string msg)
        {
            XElement x = Ler(msg);
            string tpAmb = Valor(x, "tpAmb"), interessado = Valor(x, "CNPJ") + Valor(x, "CPF");
            XElement cons = Elem(x, "consNSU");
            long pedido = long.Parse("0" + (cons != null ? Valor(cons, "NSU") : Valor(x, "ultNSU")));
            var dele = distribuidos.Where(d => d.Interessados.Contains(interessado)).ToList();
            var lista = cons != null ? dele.Where(d => d.NSU == pedido).ToList() : dele.Where(d => d.NSU > pedido).Take(50).ToList();
            int c = tpAmb != "2" ? 252 : lista.Count == 0 ? 137 : 138;
            if (c == 252) lista.Clear();
            long ult = lista.Count > 0 ? lista.Last().NSU : cons != null ? pedido : Math.Max(pedido, dele.Count > 0 ? dele.Last().NSU : 0);
            return Resposta("retDistDFeInt", Versao(x), tpAmb, c, "", E("dhResp", Agora()),
                E("ultNSU", ult.ToString("D15")), E("maxNSU", (dele.Count > 0 ? dele.Last().NSU : 0).ToString("D15")),
                lista.Count == 0 ? null : E("loteDistDFeInt", lista.Select(d => new XElement(NS + "docZip",
                    new XAttribute("NSU", d.NSU.ToString("D15")), new XAttribute("schema", d.Schema), Compactar(d.Xml)))));
        }
    }
}
