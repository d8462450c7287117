// Stand-in for the maker's NF-e library NFe_Util_2G, written for this project: not the real library.
// In-process stand-in for the tax authorities (SEFAZ / virtual authorities / national environment, and
// the GNRE portal). It serves homologation only, checks each request (layout, access key check digit,
// tpAmb, signature) and answers with the manual's status codes, keeping in memory what it authorised.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using static NFe_Util_2G.Comum;

namespace NFe_Util_2G
{
    /// <summary>
    /// Answers NF-e and GNRE web-service requests from static in-memory state, all under the single
    /// lock taken in Atender. Atender parses the message and sends the GNRE services to Gnre. For
    /// every other service it looks up the expected version and schema-rejection code in Servicos.
    /// It returns a rejection shaped for that service when parsing, the root, the required
    /// elements, the version or the environment fail, and otherwise dispatches per service. Notes,
    /// event lists and receipt batches are keyed by the environment digit followed by the access
    /// key or receipt, and DoAmbiente reads that first character back. Authorisations and
    /// registered events are appended to the distribution list with NSU equal to its new length,
    /// and Distribui filters that list by environment and party.
    /// </summary>
    internal static class Autoridade
    {
        private class Nota { public string Chave, NFe, ProtNFe, NProt, UF; public int Situacao; public DateTime DhAut; }
        private class Evento { public string TpEvento, NSeq, NProt, Proc; }
        private class DocDFe { public long NSU; public int Amb; public string Chave, Schema, Xml; public string[] Partes; }
        private class Inut { public int Amb; public string CNPJ, Mod, Serie; public long Ini, Fim; }
        private class LoteGNRE { public string Recibo; public int Amb; public List<XmlElement> Guias; }

        private static readonly object trava = new object();
        private static readonly Dictionary<string, Nota> notas = new Dictionary<string, Nota>();
        private static readonly Dictionary<string, List<Evento>> eventos = new Dictionary<string, List<Evento>>();
        private static readonly Dictionary<string, string> lotes = new Dictionary<string, string>();
        private static readonly List<DocDFe> dfe = new List<DocDFe>();
        private static readonly List<Inut> inutilizadas = new List<Inut>();
        private static readonly Dictionary<string, LoteGNRE> lotesGNRE = new Dictionary<string, LoteGNRE>();
        private static long seq;

        private static readonly string[] Virtuais = { "AN", "SVAN", "SVRS", "SCAN", "SVC-AN", "SVC-RS", "GNRE" };

        // Versão do leiaute aceita e código de rejeição de schema de cada serviço (raiz do pedido).
        private static readonly Dictionary<string, Tuple<string, int, string>> Servicos = new Dictionary<string, Tuple<string, int, string>> {
            {"consStatServ", Tuple.Create("4.00", 225, "retConsStatServ")}, {"enviNFe", Tuple.Create("4.00", 225, "retEnviNFe")},
            {"consReciNFe", Tuple.Create("4.00", 225, "retConsReciNFe")}, {"consSitNFe", Tuple.Create("4.00", 225, "retConsSitNFe")},
            {"inutNFe", Tuple.Create("4.00", 225, "retInutNFe")}, {"envEvento", Tuple.Create("1.00", 215, "retEnvEvento")},
            {"ConsCad", Tuple.Create("2.00", 225, "retConsCad")}, {"distDFeInt", Tuple.Create("1.01", 215, "retDistDFeInt")} };

        private static readonly Dictionary<int, string> Motivos = new Dictionary<int, string> {
            {100,"Autorizado o uso da NF-e"}, {101,"Cancelamento de NF-e homologado"}, {102,"Inutilização de número homologado"},
            {103,"Lote recebido com sucesso"}, {104,"Lote processado"}, {106,"Lote não localizado"}, {107,"Serviço em Operação"},
            {111,"Consulta cadastro com uma ocorrência"}, {128,"Lote de Evento Processado"}, {135,"Evento registrado e vinculado a NF-e"},
            {136,"Evento registrado, mas não vinculado a NF-e"}, {137,"Nenhum documento localizado para o Destinatário"},
            {138,"Documento localizado para o Destinatário"}, {155,"Cancelamento homologado fora de prazo"},
            {204,"Rejeição: Duplicidade de NF-e"}, {215,"Rejeição: Falha no schema XML"},
            {217,"Rejeição: NF-e não consta na base de dados da SEFAZ"}, {218,"Rejeição: NF-e já está cancelada na base de dados da SEFAZ"},
            {222,"Rejeição: Protocolo de Autorização de Uso difere do cadastrado"}, {225,"Rejeição: Falha no Schema XML"},
            {236,"Rejeição: Chave de Acesso com dígito verificador inválido"}, {239,"Rejeição: Versão do arquivo XML não suportada"},
            {241,"Rejeição: Um número da faixa já foi utilizado"}, {252,"Rejeição: Ambiente informado diverge do Ambiente de recebimento"},
            {256,"Rejeição: Uma NF-e da faixa já está inutilizada na Base de dados da SEFAZ"},
            {259,"Rejeição: CNPJ da consulta não cadastrado como contribuinte na UF"}, {297,"Rejeição: Assinatura difere do calculado"},
            {298,"Rejeição: Assinatura difere do padrão do Sistema"}, {494,"Rejeição: Chave de Acesso inexistente"},
            {573,"Rejeição: Duplicidade de Evento"}, {580,"Rejeição: O evento exige uma NF-e autorizada"} };

        internal static bool Conhece(string siglaWS) => CodUF.ContainsKey(siglaWS ?? "") || Virtuais.Contains(siglaWS);

        /// <summary>
        /// Atende um pedido 'msg' feito ao serviço 'servico' (raiz esperada do pedido) da autoridade 'siglaWS'
        /// no ambiente 'amb'. Devolve o XML de retorno, ou null se a sigla não corresponde a nenhum WS.
        /// </summary>
        internal static string Atender(string siglaWS, int amb, string servico, string msg)
        {
            if (!Conhece(siglaWS)) return null;
            lock (trava)
            {
                XmlElement r = null;
                try { r = Carrega(msg); } catch (XmlException) { }
                if (servico.EndsWith("GNRE") || servico == "TConsultaConfigUf") return Gnre(servico, amb, r);
                Tuple<string, int, string> sv = Servicos[servico];
                string ver = siglaWS + "_HOM_1.0", cUF = r == null ? "" : V(r, "cUF");
                if (cUF == "") cUF = CodUF.TryGetValue(siglaWS, out string c) ? c : siglaWS == "SVRS" || siglaWS == "SVC-RS" ? "43" : "91";
                // Only homologation is accepted here: any amb other than 2 gets 252, whereas the
                // real SEFAZ web services also serve production requests with tpAmb 1.
                int erro = r == null || r.LocalName != servico || Faltantes(r).Count > 0 ? sv.Item2
                    : r.GetAttribute("versao") != sv.Item1 ? 239
                    : amb != 2 || r.GetElementsByTagName("tpAmb", "*").Cast<XmlElement>().Any(t => t.InnerText != amb.ToString()) ? 252 : 0;
                if (erro != 0)
                {
                    string cab = Cab(amb, ver, erro, "");
                    if (servico == "inutNFe") return Raiz(sv.Item3, sv.Item1, "<infInut>" + cab + T("cUF", cUF) + T("dhRecbto", Agora()) + "</infInut>");
                    if (servico == "ConsCad") return Raiz(sv.Item3, sv.Item1, "<infCons>" + T("verAplic", ver) + T("cStat", erro) + T("xMotivo", Motivos[erro]) + T("UF", siglaWS) + T("dhCons", Agora()) + T("cUF", cUF) + "</infCons>");
                    if (servico == "envEvento") return Raiz(sv.Item3, sv.Item1, T("idLote", r == null ? "0" : V(r, "idLote")) + Cab(amb, ver, erro, T("cOrgao", cUF)));
                    return Raiz(sv.Item3, sv.Item1, cab + (servico == "distDFeInt" ? T("dhResp", Agora()) : T("cUF", cUF) + T("dhRecbto", Agora())));
                }
                switch (servico)
                {
                    case "consStatServ":
                        // tMed is always 1 in this stub, whereas the real status service reports
                        // its measured average response time.
                        return Raiz(sv.Item3, sv.Item1, Cab(amb, ver, 107, "") + T("cUF", cUF) + T("dhRecbto", Agora()) + T("tMed", 1));
                    case "enviNFe":
                        {
                            string prots = string.Concat(r.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "NFe").Select(n => Autoriza(n, amb, ver)));
                            if (V(r, "indSinc") == "1")
                                return Raiz(sv.Item3, sv.Item1, Cab(amb, ver, 104, "") + T("cUF", cUF) + T("dhRecbto", Agora()) + prots);
                            string nRec = Numero(cUF);
                            lotes[amb + nRec] = prots;
                            return Raiz(sv.Item3, sv.Item1, Cab(amb, ver, 103, "") + T("cUF", cUF) + T("dhRecbto", Agora()) + "<infRec>" + T("nRec", nRec) + T("tMed", 1) + "</infRec>");
                        }
                    case "consReciNFe":
                        {
                            string nRec = V(r, "nRec");
                            bool achou = lotes.TryGetValue(amb + nRec, out string prots);
                            return Raiz(sv.Item3, sv.Item1, Cab(amb, ver, achou ? 104 : 106, T("nRec", nRec)) + T("cUF", cUF) + T("dhRecbto", Agora()) + (prots ?? ""));
                        }
                    case "consSitNFe":
                        {
                            string ch = V(r, "chNFe");
                            notas.TryGetValue(amb + ch, out Nota n);
                            int cs = !ChaveValida(ch) ? 236 : n == null ? 217 : n.Situacao;
                            string evs = eventos.TryGetValue(amb + ch, out List<Evento> l) ? string.Concat(l.Select(e => e.Proc)) : "";
                            return Raiz(sv.Item3, sv.Item1, Cab(amb, ver, cs, "") + T("cUF", cUF) + T("dhRecbto", Agora()) + T("chNFe", ch) + (n?.ProtNFe ?? "") + (n == null ? "" : evs));
                        }
                    case "inutNFe": return Inutiliza(r, amb, ver, sv);
                    case "envEvento":
                        return Raiz(sv.Item3, sv.Item1, T("idLote", V(r, "idLote")) + Cab(amb, ver, 128, T("cOrgao", V(r, "cOrgao")))
                            + string.Concat(r.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "evento").Select(e => RegistraEvento(e, amb, ver))));
                    case "ConsCad": return Cadastro(r, amb, ver, cUF, sv);
                    default: return Distribui(r, amb, ver, sv);
                }
            }
        }

        private static string Cab(int amb, string ver, int cStat, string antes) =>
            T("tpAmb", amb) + T("verAplic", ver) + antes + T("cStat", cStat) + T("xMotivo", Motivos[cStat]);

        /// <summary>Número de 15 dígitos (recibo/protocolo): tipo, órgão, ano e sequência.</summary>
        private static string Numero(string orgao) => "1" + orgao.PadLeft(2, '0').Substring(0, 2) + DateTime.Now.ToString("yy") + (++seq).ToString("0000000000");

        private static IEnumerable<Nota> DoAmbiente(int amb) => notas.Where(k => k.Key[0] - '0' == amb).Select(k => k.Value);

        private static string[] Partes(XmlElement nfe) =>
            new[] { "emit", "dest", "autXML" }.SelectMany(g => nfe.GetElementsByTagName(g, "*").Cast<XmlElement>())
                .Select(g => V(g, "CNPJ") + V(g, "CPF")).Where(s => s != "").ToArray();

        private static void Publica(int amb, string chave, string schema, string xml, string[] partes) =>
            dfe.Add(new DocDFe { NSU = dfe.Count + 1, Amb = amb, Chave = chave, Schema = schema, Xml = xml, Partes = partes });

        /// <summary>Confere uma NF-e do lote e devolve o seu protNFe (100 com protocolo, ou a rejeição).</summary>
        private static string Autoriza(XmlElement nfe, int amb, string ver)
        {
            XmlElement inf = El(nfe, "infNFe");
            string id = inf.GetAttribute("Id"), ch = id.StartsWith("NFe") ? id.Substring(3) : id, digVal = "", nProt = "";
            int cs = ChaveValida(ch) ? 0 : 236;
            if (cs == 0)
            {
                int a = ConfereAssinatura(nfe, out digVal, out _, out _);
                cs = a == 1 ? 298 : a == 2 ? 297 : notas.ContainsKey(amb + ch) ? 204 : 100;
            }
            string dh = Agora();
            if (cs == 100)
                nProt = Numero(ch.Substring(0, 2));
            string prot = "<protNFe versao=\"4.00\"><infProt>" + T("tpAmb", amb) + T("verAplic", ver) + T("chNFe", ch) + T("dhRecbto", dh)
                + TO("nProt", nProt) + TO("digVal", digVal) + T("cStat", cs) + T("xMotivo", Motivos[cs]) + "</infProt></protNFe>";
            if (cs == 100)
            {
                notas[amb + ch] = new Nota { Chave = ch, NFe = nfe.OuterXml, ProtNFe = prot, NProt = nProt, Situacao = 100, DhAut = DateTime.Now,
                    UF = V(El(inf, "enderEmit"), "UF") };
                Publica(amb, ch, "procNFe_v4.00.xsd", "<nfeProc versao=\"4.00\" xmlns=\"" + Ns + "\">" + nfe.OuterXml + prot + "</nfeProc>", Partes(nfe));
            }
            return prot;
        }

        /// <summary>Confere e registra um evento; devolve o retEvento.</summary>
        private static string RegistraEvento(XmlElement ev, int amb, string ver)
        {
            XmlElement inf = El(ev, "infEvento"), det = El(inf, "detEvento");
            string ch = V(inf, "chNFe"), tp = V(inf, "tpEvento"), nSeq = V(inf, "nSeqEvento"), org = V(inf, "cOrgao"), nProt = "", pend = "";
            notas.TryGetValue(amb + ch, out Nota n);
            if (!eventos.TryGetValue(amb + ch, out List<Evento> lista)) lista = new List<Evento>();
            int a = ConfereAssinatura(ev, out _, out _, out _);
            int cs = !ChaveValida(ch) ? 236 : a == 1 ? 298 : a == 2 ? 297
                : lista.Any(e => e.TpEvento == tp && e.NSeq == nSeq) ? 573
                : tp == "110140" ? 136
                : n == null ? (org == "91" ? 136 : 494)
                : tp == "110111" ? (n.Situacao != 100 ? 218 : V(det, "nProt") != n.NProt ? 222 : (DateTime.Now - n.DhAut).TotalHours > 24 ? 155 : 135)
                : n.Situacao != 100 ? 580 : 135;
            if (cs == 135 || cs == 136 || cs == 155)
            {
                nProt = Numero(org);
                if (tp == "110111") { n.Situacao = 101; }
                if (tp == "110140")
                {
                    string emit = ch.Substring(6, 14);
                    pend = string.Concat(eventos.Where(k => k.Key.StartsWith(amb.ToString()) && k.Key.Substring(7, 14) == emit && k.Key.Substring(1) != ch
                        && !notas.ContainsKey(k.Key) && k.Value.Any(e => e.TpEvento == "110140")).Select(k => T("chNFePend", k.Key.Substring(1))));
                }
            }
            string ret = "<retEvento versao=\"1.00\"><infEvento>" + T("tpAmb", amb) + T("verAplic", ver) + T("cOrgao", org) + T("cStat", cs)
                + T("xMotivo", Motivos[cs]) + T("chNFe", ch) + T("tpEvento", tp) + T("xEvento", V(det, "descEvento")) + T("nSeqEvento", nSeq)
                + T("dhRegEvento", Agora()) + TO("nProt", nProt) + pend + "</infEvento></retEvento>";
            if (nProt != "")
            {
                string proc = "<procEventoNFe versao=\"1.00\" xmlns=\"" + Ns + "\">" + ev.OuterXml + ret + "</procEventoNFe>";
                lista.Add(new Evento { TpEvento = tp, NSeq = nSeq, NProt = nProt, Proc = proc });
                eventos[amb + ch] = lista;
                var partes = n == null ? new string[0] : Partes(Carrega(n.NFe));
                Publica(amb, ch, "procEventoNFe_v1.00.xsd", proc, partes.Concat(new[] { V(inf, "CNPJ") + V(inf, "CPF") }).ToArray());
            }
            return ret;
        }

        private static string Inutiliza(XmlElement r, int amb, string ver, Tuple<string, int, string> sv)
        {
            XmlElement inf = El(r, "infInut");
            string cnpj = V(inf, "CNPJ") + V(inf, "CPF"), mod = V(inf, "mod"), serie = V(inf, "serie").PadLeft(3, '0'), nProt = "";
            long.TryParse(V(inf, "nNFIni"), out long ini);
            long.TryParse(V(inf, "nNFFin"), out long fim);
            int a = ConfereAssinatura(r, out _, out _, out _);
            Func<long, bool> naFaixa = x => x >= ini && x <= fim;
            int cs = a == 1 ? 298 : a == 2 || ini <= 0 || fim < ini ? (a == 2 ? 297 : 225)
                : DoAmbiente(amb).Any(n => n.Chave.Substring(6, 14) == cnpj.PadLeft(14, '0') && n.Chave.Substring(20, 2) == mod
                    && n.Chave.Substring(22, 3) == serie && naFaixa(long.Parse(n.Chave.Substring(25, 9)))) ? 241
                : inutilizadas.Any(i => i.Amb == amb && i.CNPJ == cnpj && i.Mod == mod && i.Serie == serie && i.Ini <= fim && ini <= i.Fim) ? 256 : 102;
            if (cs == 102)
            {
                nProt = Numero(V(inf, "cUF"));
                inutilizadas.Add(new Inut { Amb = amb, CNPJ = cnpj, Mod = mod, Serie = serie, Ini = ini, Fim = fim });
            }
            return Raiz(sv.Item3, sv.Item1, "<infInut" + (nProt == "" ? "" : " Id=\"ID" + nProt + "\"") + ">" + Cab(amb, ver, cs, "") + T("cUF", V(inf, "cUF"))
                + T("ano", V(inf, "ano")) + Doc(cnpj) + T("mod", mod) + T("serie", V(inf, "serie")) + T("nNFIni", ini) + T("nNFFin", fim)
                + T("dhRecbto", Agora()) + TO("nProt", nProt) + "</infInut>");
        }

        /// <summary>Cadastro: responde com os dados do emitente das NF-e que autorizou.</summary>
        private static string Cadastro(XmlElement r, int amb, string ver, string cUF, Tuple<string, int, string> sv)
        {
            string uf = V(r, "UF"), cnpj = V(r, "CNPJ"), cpf = V(r, "CPF"), ie = V(r, "IE");
            XmlElement emit = DoAmbiente(amb).Where(n => n.UF == uf).Select(n => El(Carrega(n.NFe), "emit"))
                .LastOrDefault(e => (cnpj != "" && V(e, "CNPJ") == cnpj) || (cpf != "" && V(e, "CPF") == cpf) || (ie != "" && V(e, "IE") == ie));
            int cs = emit == null ? 259 : 111;
            string cad = emit == null ? "" : "<infCad>" + T("IE", V(emit, "IE")) + TO("CNPJ", V(emit, "CNPJ")) + TO("CPF", V(emit, "CPF")) + T("UF", uf)
                + T("cSit", 1) + T("indCredNFe", 1) + T("indCredCTe", 4) + T("xNome", V(emit, "xNome")) + TO("xFant", V(emit, "xFant"))
                + "<ender>" + T("xLgr", V(emit, "xLgr")) + T("nro", V(emit, "nro")) + TO("xBairro", V(emit, "xBairro")) + T("cMun", V(emit, "cMun"))
                + T("xMun", V(emit, "xMun")) + TO("CEP", V(emit, "CEP")) + "</ender></infCad>";
            return Raiz(sv.Item3, sv.Item1, "<infCons>" + T("verAplic", ver) + T("cStat", cs) + T("xMotivo", Motivos[cs]) + T("UF", uf)
                + TO("IE", ie) + TO("CNPJ", cnpj) + TO("CPF", cpf) + T("dhCons", Agora()) + T("cUF", cUF) + cad + "</infCons>");
        }

        /// <summary>Distribuição DF-e: documentos (NF-e e eventos) de que o CNPJ/CPF é parte, por NSU ou chave.</summary>
        private static string Distribui(XmlElement r, int amb, string ver, Tuple<string, int, string> sv)
        {
            string doc = V(r, "CNPJ") + V(r, "CPF");
            List<DocDFe> meus = dfe.Where(d => d.Amb == amb && d.Partes.Contains(doc)).ToList();
            long max = meus.Count == 0 ? 0 : meus.Max(d => d.NSU), ult;
            List<DocDFe> sel;
            if (El(r, "distNSU") != null)
            {
                long.TryParse(V(r, "ultNSU"), out long u);
                sel = meus.Where(d => d.NSU > u).Take(50).ToList();
                ult = sel.Count > 0 ? sel.Last().NSU : Math.Max(u, max);
            }
            else if (El(r, "consNSU") != null)
            {
                long.TryParse(V(r, "NSU"), out ult);
                sel = meus.Where(d => d.NSU == ult).ToList();
            }
            else
            {
                sel = meus.Where(d => d.Chave == V(r, "chNFe")).ToList();
                ult = sel.Count > 0 ? sel.Last().NSU : max;
            }
            string lote = sel.Count == 0 ? "" : "<loteDistDFeInt>" + string.Concat(sel.Select(d => "<docZip NSU=\"" + d.NSU.ToString("000000000000000")
                + "\" schema=\"" + d.Schema + "\">" + GZip64(d.Xml) + "</docZip>")) + "</loteDistDFeInt>";
            return Raiz(sv.Item3, sv.Item1, Cab(amb, ver, sel.Count > 0 ? 138 : 137, "") + T("dhResp", Agora())
                + T("ultNSU", ult.ToString("000000000000000")) + T("maxNSU", max.ToString("000000000000000")) + lote);
        }

        // ---------------- GNRE ----------------
        private static string Sit(string grupo, int cod, string desc) => "<" + grupo + ">" + T("codigo", cod) + T("descricao", desc) + "</" + grupo + ">";

        private static string Gnre(string servico, int amb, XmlElement r)
        {
            string abre = " xmlns=\"" + NsG + "\">" + T("ambiente", amb);
            if (servico == "TLote_GNRE")
            {
                List<XmlElement> guias = r == null || r.LocalName != servico ? new List<XmlElement>()
                    : El(r, "guias")?.ChildNodes.OfType<XmlElement>().ToList() ?? new List<XmlElement>();
                // Any environment other than homologation is refused here with 197, whereas the
                // real GNRE portal also runs a production environment.
                if (guias.Count == 0 || amb != 2)
                    return "<TRetLote_GNRE" + abre + Sit("situacaoRecepcao", amb != 2 ? 197 : 198, amb != 2 ? "Ambiente não atendido (somente homologação)" : "Lote sem guias ou fora do leiaute") + "</TRetLote_GNRE>";
                string rec = (++seq).ToString("0000000000");
                lotesGNRE[rec] = new LoteGNRE { Recibo = rec, Amb = amb, Guias = guias };
                return "<TRetLote_GNRE" + abre + Sit("situacaoRecepcao", 100, "Lote recebido com Sucesso") + "<recibo>" + T("numero", rec)
                    + T("dataHoraRecibo", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) + T("tempoEstimadoProc", 1000) + "</recibo></TRetLote_GNRE>";
            }
            if (servico == "TConsLote_GNRE")
            {
                string rec = r == null ? "" : V(r, "numeroRecibo");
                if (!lotesGNRE.TryGetValue(rec, out LoteGNRE l) || l.Amb != amb)
                    return "<TResultLote_GNRE" + abre + T("numeroRecibo", rec) + Sit("situacaoProcess", 404, "Recibo não localizado") + "</TResultLote_GNRE>";
                int i = 0;
                string res = string.Concat(l.Guias.Select(g => Guia(g, rec, ++i)));
                return "<TResultLote_GNRE" + abre + T("numeroRecibo", rec) + Sit("situacaoProcess", 402, "Lote processado com sucesso") + "<resultado>" + res + "</resultado></TResultLote_GNRE>";
            }
            string uf = r == null ? "" : V(r, "uf"), receita = r == null ? "" : V(r, "receita");
            if (!CodUF.ContainsKey(uf))
                return "<TConfigUf" + abre + T("uf", uf) + Sit("situacaoConsulta", 451, "UF não habilitada") + "</TConfigUf>";
            var receitas = lotesGNRE.Values.Where(l => l.Amb == amb).SelectMany(l => l.Guias).Where(g => Primeiro(g, "ufFavorecida", "c01_UfFavorecida") == uf)
                .Select(g => Primeiro(g, "receita", "c02_receita")).Concat(new[] { receita }).Where(x => x != "").Distinct();
            return "<TConfigUf" + abre + T("uf", uf) + Sit("situacaoConsulta", 450, "Consulta da configuração da UF realizada com sucesso")
                + T("exigeUfFavorecida", "S") + T("exigeReceita", "S") + "<receitas>" + string.Concat(receitas.Select(x => "<receita codigo=\"" + x + "\">"
                + T("exigeContribuinteEmitente", "S") + T("exigeDataVencimento", "S") + T("exigeValor", "S") + "</receita>")) + "</receitas></TConfigUf>";
        }

        private static string Primeiro(XmlElement g, params string[] nomes) => nomes.Select(n => V(g, n)).FirstOrDefault(v => v != "") ?? "";

        /// <summary>Resultado de uma guia: código de barras (44) e linha digitável calculados do valor, UF, receita e recibo.</summary>
        private static string Guia(XmlElement g, string rec, int n)
        {
            string uf = Primeiro(g, "ufFavorecida", "c01_UfFavorecida"), receita = Primeiro(g, "receita", "c02_receita");
            decimal.TryParse(Primeiro(g, "valor", "c10_valorTotal", "c06_valorPrincipal"), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal valor);
            string corpo = "85" + ((long)(valor * 100)).ToString("00000000000") + (CodUF.TryGetValue(uf, out string c) ? c : "00")
                + receita.PadLeft(6, '0').Substring(0, 6) + (rec + n.ToString("00")).PadLeft(22, '0').Substring(0, 22);
            string barras = corpo.Substring(0, 3) + Mod10(corpo) + corpo.Substring(3);
            string linha = string.Concat(Enumerable.Range(0, 4).Select(i => barras.Substring(i * 11, 11) + Mod10(barras.Substring(i * 11, 11))));
            return "<guia>" + T("situacaoGuia", 0) + T("ufFavorecida", uf) + T("receita", receita) + T("valorGNRE", valor.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture))
                + T("identificadorGuia", rec + n.ToString("00")) + T("codigoBarras", barras) + T("linhaDigitavel", linha) + "</guia>";
        }

        private static int Mod10(string s)
        {
            int soma = 0;
            for (int i = s.Length - 1, p = 2; i >= 0; i--, p = p == 2 ? 1 : 2) { int x = (s[i] - '0') * p; soma += x / 10 + x % 10; }
            return (10 - soma % 10) % 10;
        }
    }
}
