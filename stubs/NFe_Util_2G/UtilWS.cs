// Stand-in for the maker's NF-e library NFe_Util_2G, written for this project: not the real library.
// Members that talk to an authority: each builds msgDados as the layout manual lays it out (signed where the
// manual signs it), hands it to the in-process Autoridade and reads msgRetWS back. Library codes: 5203 WS
// inexistente para a sigla; 54xx certificado (see Comum.Certificado); 530x assinatura; 62xx nfeProc.
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using static NFe_Util_2G.Comum;

namespace NFe_Util_2G
{
    public partial class Util
    {
        private static string V4(string versao) => string.IsNullOrEmpty(versao) ? "4.00" : versao.Trim();

        private static string Lote() => DateTime.Now.ToString("yyMMddHHmmssfff");

        private static bool SemCert(string nome, ref int cStat, ref string msg)
        {
            Certificado(ref nome, out cStat, out msg);
            return cStat > 5402;
        }

        /// <summary>Manda o pedido à autoridade; devolve a raiz da resposta (null se a sigla não tem WS) com cStat e xMotivo.</summary>
        private static XmlElement Chama(string siglaWS, int amb, string servico, string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado)
        {
            string ret = Autoridade.Atender((siglaWS ?? "").Trim().ToUpperInvariant(), amb, servico, msgDados);
            if (ret == null) { cStat = 5203; msgResultado = "WS inexistente para a sigla '" + siglaWS + "'."; return null; }
            msgRetWS = ret;
            XmlElement r = Carrega(ret);
            string c = r.NamespaceURI == NsG ? V(r, "codigo") : V(r, "cStat");
            cStat = int.Parse(c);
            msgResultado = r.NamespaceURI == NsG ? V(r, "descricao") : V(r, "xMotivo");
            return r;
        }

        // ---------------- Consultas ----------------

        public int ConsultaStatus2G(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados,
                                    ref string msgRetWS, ref string msgResultado, string proxy, string usuario, string senha)
        {
            // The proxy, usuario and senha arguments are never read in this stub, whereas the
            // library uses them to reach the authority's web service through an HTTP proxy; the
            // same holds for every method here that takes them.
            int cStat = 0;
            if (SemCert(nomeCertificado, ref cStat, ref msgResultado)) return cStat;
            msgDados = Raiz("consStatServ", V4(versao), T("tpAmb", tipoAmbiente) + T("cUF", CodUF.TryGetValue(siglaUF.ToUpperInvariant(), out string c) ? c : siglaUF) + T("xServ", "STATUS"));
            Chama(siglaWS, tipoAmbiente, "consStatServ", msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            return cStat;
        }

        public int ConsultaNF2G(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS,
                                ref string msgResultado, string chaveNFe, string proxy, string usuario, string senha)
        {
            int cStat = 0;
            if (SemCert(nomeCertificado, ref cStat, ref msgResultado)) return cStat;
            msgDados = Raiz("consSitNFe", V4(versao), T("tpAmb", tipoAmbiente) + T("xServ", "CONSULTAR") + T("chNFe", chaveNFe));
            Chama(siglaWS, tipoAmbiente, "consSitNFe", msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            return cStat;
        }

        /// <summary>Consulta cadastro; xTipoDoc "0" = IE, senão CNPJ (14) ou CPF (11). UF = sigla do WS (últimas 2 letras).</summary>
        public int ConsultaCad2G(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS,
                                 ref string msgResultado, string xTipoDoc, string documento, string proxy, string usuario, string senha)
        {
            int cStat = 0;
            if (SemCert(nomeCertificado, ref cStat, ref msgResultado)) return cStat;
            string uf = siglaWS.Length > 2 ? siglaWS.Substring(siglaWS.Length - 2) : siglaWS;
            msgDados = Raiz("ConsCad", "2.00", "<infCons>" + T("xServ", "CONS-CAD") + T("UF", uf.ToUpperInvariant()) + (xTipoDoc == "0" ? T("IE", documento) : Doc(documento)) + "</infCons>");
            Chama(siglaWS, tipoAmbiente, "ConsCad", msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            return cStat;
        }

        /// <summary>Consulta o recibo de um lote; cStat = o da NF-e quando o lote foi processado (104).</summary>
        public string BuscaLoteV3(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref int cStat,
                                  ref string msgResultado, string nroRecibo, ref string cMsg, ref string xMsg, string proxy, string usuario, string senha)
        {
            if (SemCert(nomeCertificado, ref cStat, ref msgResultado)) return "";
            msgDados = Raiz("consReciNFe", V4(versao), T("tpAmb", tipoAmbiente) + T("nRec", nroRecibo));
            string ret = "";
            XmlElement r = Chama(siglaWS, tipoAmbiente, "consReciNFe", msgDados, ref ret, ref cStat, ref msgResultado);
            if (r == null) return "";
            cMsg = V(r, "cMsg");
            xMsg = V(r, "xMsg");
            XmlElement ip = El(r, "infProt");
            if (cStat == 104 && ip != null) { cStat = int.Parse(V(ip, "cStat")); msgResultado = V(ip, "xMotivo"); }
            return ret;
        }

        // ---------------- Autorização ----------------

        public string EnviaNFSincrono(string siglaWS, string arquivoXML, string nomeCertificado, string versao, out string msgDados, out string msgRetWS,
                                      out int cStat, out string msgResultado, out string nroRecibo, out string dhProtocolo, out string NFAssinada,
                                      string proxy, string usuarioProxy, string senha, string licenca)
        {
            msgDados = msgRetWS = msgResultado = nroRecibo = dhProtocolo = NFAssinada = "";
            cStat = 0;
            return EnviaLote(siglaWS, arquivoXML, nomeCertificado, versao, true, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nroRecibo, ref dhProtocolo, ref NFAssinada);
        }

        /// <summary>Envio assíncrono: 103 com nroRecibo; devolve a NF-e assinada (também em arquivoXML e NFAssinada).</summary>
        public string EnviaNFe2G(string siglaWS, ref string arquivoXML, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS,
                                 ref int cStat, ref string msgResultado, ref string nroRecibo, ref string dhRecbto, ref string NFAssinada,
                                 string proxy, string usuario, string senha, string licenca)
        {
            string r = EnviaLote(siglaWS, arquivoXML, nomeCertificado, versao, false, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nroRecibo, ref dhRecbto, ref NFAssinada);
            if (NFAssinada != "") arquivoXML = NFAssinada;
            return r;
        }

        /// <summary>Assina as NF-e ainda sem assinatura, monta o enviNFe e envia. Síncrono: devolve o nfeProc; assíncrono (103): a NF-e assinada.</summary>
        private string EnviaLote(string siglaWS, string xml, string nomeCertificado, string versao, bool sinc, ref string msgDados, ref string msgRetWS,
                                 ref int cStat, ref string msgResultado, ref string nroRecibo, ref string dhRecbto, ref string NFAssinada)
        {
            X509Certificate2 c = Certificado(ref nomeCertificado, out cStat, out msgResultado);
            if (c == null) return "";
            XmlElement raiz;
            try { raiz = Carrega(xml); }
            catch (Exception e) { cStat = 5301; msgResultado = "XML mal formado: " + e.Message; return ""; }
            Func<XmlElement, XmlElement[]> notas = x => x.LocalName == "NFe" ? new[] { x } : x.GetElementsByTagName("NFe", Ns).Cast<XmlElement>().ToArray();
            if (notas(raiz).Length == 0) { cStat = 5302; msgResultado = "O XML não contém o grupo NFe."; return ""; }
            if (notas(raiz).Any(n => n.ChildNodes.OfType<XmlElement>().All(x => x.LocalName != "Signature")))
            {
                string ass = Comum.Assinar(raiz.OwnerDocument.OuterXml, "infNFe", c, out cStat, out msgResultado);
                if (cStat != 5300) return "";
                raiz = Carrega(ass);
            }
            XmlElement[] nfes = notas(raiz);
            NFAssinada = raiz.OwnerDocument.OuterXml;
            int.TryParse(V(nfes[0], "tpAmb"), out int amb);
            msgDados = Raiz("enviNFe", V4(versao), T("idLote", Lote()) + T("indSinc", sinc ? 1 : 0) + string.Concat(nfes.Select(n => n.OuterXml)));
            XmlElement r = Chama(siglaWS, amb, "enviNFe", msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            if (r == null) return "";
            dhRecbto = V(r, "dhRecbto");
            if (cStat == 103) { nroRecibo = V(r, "nRec"); return NFAssinada; }
            XmlElement prot = El(r, "protNFe");
            if (cStat != 104 || prot == null) return "";
            cStat = int.Parse(V(prot, "cStat"));
            msgResultado = V(prot, "xMotivo");
            return new[] { 100, 110, 150, 301, 302 }.Contains(cStat) ? Raiz("nfeProc", "4.00", nfes[0].OuterXml + prot.OuterXml) : "";
        }

        /// <summary>
        /// Monta o nfeProc consultando o protocolo da NF-e assinada. 6201 autorizada, 6216 cancelada (retCancNFe = procEventoNFe
        /// do cancelamento), 6217 denegada; 6202 digVal difere, 6203 XML sem NF-e assinada. Falha da consulta: cStat da SEFAZ (ou 5203).
        /// </summary>
        public string CriaProcNFe2G(string siglaWS, ref string xmlNFeAssinado, ref string protocolo, ref string retCancNFe, ref int cStat,
                                    string nomeCertificado, ref string msgResultado, string proxy, string usuario, string senha)
        {
            if (SemCert(nomeCertificado, ref cStat, ref msgResultado)) return "";
            XmlElement nfe = null;
            try { nfe = Carrega(xmlNFeAssinado); if (nfe.LocalName != "NFe") nfe = El(nfe, "NFe"); } catch (XmlException) { }
            string dig = V(nfe, "DigestValue");
            if (El(nfe, "infNFe") == null || dig == "") { cStat = 6203; msgResultado = "O XML informado não contém uma NF-e assinada."; return ""; }
            string ch = El(nfe, "infNFe").GetAttribute("Id").Replace("NFe", ""), ret = "";
            int.TryParse(V(nfe, "tpAmb"), out int amb);
            XmlElement r = Chama(siglaWS, amb, "consSitNFe", Raiz("consSitNFe", "4.00", T("tpAmb", amb) + T("xServ", "CONSULTAR") + T("chNFe", ch)), ref ret, ref cStat, ref msgResultado);
            XmlElement prot = El(r, "protNFe");
            if (prot == null) return "";
            protocolo = prot.OuterXml;
            if (V(prot, "digVal") != dig) { cStat = 6202; msgResultado = "O digVal do protocolo difere do DigestValue da NF-e assinada."; return ""; }
            XmlElement canc = r.GetElementsByTagName("procEventoNFe", "*").Cast<XmlElement>().FirstOrDefault(p => V(p, "tpEvento") == "110111");
            if (canc != null) retCancNFe = canc.OuterXml;
            int sit = int.Parse(V(prot, "cStat"));
            cStat = canc != null ? 6216 : sit == 100 || sit == 150 ? 6201 : 6217;
            msgResultado = "nfeProc gerado: " + (canc != null ? "NF-e cancelada" : V(prot, "xMotivo")) + ".";
            return Raiz("nfeProc", "4.00", nfe.OuterXml + prot.OuterXml);
        }

        /// <summary>Inutilização de faixa (inutNFe assinado); 102 devolve o procInutNFe.</summary>
        public string InutilizaNroNF2G(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS,
                                       ref int cStat, ref string msgResultado, string cdEstado, string ano, string cnpj, string modelo, string serie,
                                       string nrNFIni, string nrNFFim, string justificativa, ref string nProtocoloInut, ref string dProtocoloInut,
                                       string proxy, string usuario, string senha, string licenca)
        {
            X509Certificate2 c = Certificado(ref nomeCertificado, out cStat, out msgResultado);
            if (c == null) return "";
            string cUF = CodUF.TryGetValue(cdEstado.ToUpperInvariant(), out string u) ? u : cdEstado;
            string id = "ID" + cUF + ano + cnpj.PadLeft(14, '0') + modelo + serie.PadLeft(3, '0') + nrNFIni.PadLeft(9, '0') + nrNFFim.PadLeft(9, '0');
            string inut = Raiz("inutNFe", V4(versao), "<infInut Id=\"" + id + "\">" + T("tpAmb", tipoAmbiente) + T("xServ", "INUTILIZAR") + T("cUF", cUF)
                + T("ano", ano) + Doc(cnpj) + T("mod", modelo) + T("serie", serie) + T("nNFIni", nrNFIni) + T("nNFFin", nrNFFim) + T("xJust", justificativa) + "</infInut>");
            msgDados = Comum.Assinar(inut, "infInut", c, out cStat, out msgResultado);
            if (cStat != 5300) return "";
            XmlElement r = Chama(siglaWS, tipoAmbiente, "inutNFe", msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            if (r == null || cStat != 102) return "";
            nProtocoloInut = V(r, "nProt");
            dProtocoloInut = V(r, "dhRecbto");
            return Raiz("procInutNFe", V4(versao), msgDados + r.OuterXml);
        }

        // ---------------- Distribuição DF-e (Ambiente Nacional) ----------------

        private static XmlElement Dist(int amb, string nomeCertificado, string CNPJ, string cUF, string consulta, ref string msgDados, ref string msgRetWS,
                                       ref int cStat, ref string msgResultado, ref string verAplic, ref string NSUXML, ref string schemaXML)
        {
            if (SemCert(nomeCertificado, ref cStat, ref msgResultado)) return null;
            msgDados = Raiz("distDFeInt", "1.01", T("tpAmb", amb) + TO("cUFAutor", cUF) + Doc(CNPJ) + consulta);
            XmlElement r = Chama("AN", amb, "distDFeInt", msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            verAplic = V(r, "verAplic");
            XmlElement doc = El(r, "docZip");
            if (doc != null) { NSUXML = UnGZip64(doc.InnerText); schemaXML = doc.GetAttribute("schema"); }
            return r;
        }

        public string consChNFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS,
                                ref int cStat, ref string msgResultado, string CNPJ, string chaveNFe, ref string verAplic, ref string NSUXML,
                                ref string schemaXML, string proxy, string usuario, string senha, string licenca)
        {
            Dist(tipoAmbiente, nomeCertificado, CNPJ, "", "<consChNFe>" + T("chNFe", chaveNFe) + "</consChNFe>", ref msgDados, ref msgRetWS,
                ref cStat, ref msgResultado, ref verAplic, ref NSUXML, ref schemaXML);
            return msgRetWS;
        }

        public string consNSU(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS,
                              ref int cStat, ref string msgResultado, string CNPJ, string cUF, string NSU, ref string verAplic, ref string dhResp,
                              ref string ultNSU, ref string maxNSU, ref string NSUXML, ref string schemaXML, string proxy, string usuario,
                              string senha, string licenca)
        {
            XmlElement r = Dist(tipoAmbiente, nomeCertificado, CNPJ, cUF, "<consNSU>" + T("NSU", (NSU ?? "").PadLeft(15, '0')) + "</consNSU>", ref msgDados,
                ref msgRetWS, ref cStat, ref msgResultado, ref verAplic, ref NSUXML, ref schemaXML);
            dhResp = V(r, "dhResp"); ultNSU = V(r, "ultNSU"); maxNSU = V(r, "maxNSU");
            return msgRetWS;
        }

        public string distNSU(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS,
                              ref int cStat, ref string msgResultado, string CNPJ, string cUF, string NSU, ref string verAplic, ref string dhResp,
                              ref string ultNSU, ref string maxNSU, ref int qtdeDocto, string proxy, string usuario, string senha, string licenca)
        {
            string x = "", s = "";
            XmlElement r = Dist(tipoAmbiente, nomeCertificado, CNPJ, cUF, "<distNSU>" + T("ultNSU", (NSU ?? "").PadLeft(15, '0')) + "</distNSU>", ref msgDados,
                ref msgRetWS, ref cStat, ref msgResultado, ref verAplic, ref x, ref s);
            dhResp = V(r, "dhResp"); ultNSU = V(r, "ultNSU"); maxNSU = V(r, "maxNSU");
            qtdeDocto = r == null ? 0 : r.GetElementsByTagName("docZip", "*").Count;
            return msgRetWS;
        }

        // ---------------- GNRE ----------------

        public int EnviaGNRE(int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref string msgResultado,
                             ref string nroRecibo, ref string dhRecibo, ref string tEstProc, string proxy, string usuario, string senha)
        {
            int cStat = 0;
            if (SemCert(nomeCertificado, ref cStat, ref msgResultado)) return cStat;
            XmlElement r = Chama("GNRE", tipoAmbiente, "TLote_GNRE", msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            nroRecibo = V(r, "numero"); dhRecibo = V(r, "dataHoraRecibo"); tEstProc = V(r, "tempoEstimadoProc");
            return cStat;
        }

        /// <summary>Resultado do lote GNRE; devolve o texto: situação e uma linha por guia (situação|UF|receita|valor|identificador|barras|linha digitável).</summary>
        public string BuscaGNRE(int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, string nroRecibo,
                                ref int cStat, ref string msgResultado, string proxy, string usuario, string senha)
        {
            if (SemCert(nomeCertificado, ref cStat, ref msgResultado)) return "";
            msgDados = "<TConsLote_GNRE xmlns=\"" + NsG + "\">" + T("ambiente", tipoAmbiente) + T("numeroRecibo", nroRecibo) + T("incluirPDFGuias", "N") + "</TConsLote_GNRE>";
            XmlElement r = Chama("GNRE", tipoAmbiente, "TConsLote_GNRE", msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            return cStat + " - " + msgResultado + string.Concat(r.GetElementsByTagName("guia", "*").Cast<XmlElement>()
                .Select(g => Environment.NewLine + string.Join("|", g.ChildNodes.OfType<XmlElement>().Select(e => e.InnerText))));
        }

        public string ConsultaConfigGNRE(int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, string UF, string CodReceita,
                                         ref int cStat, ref string msgResultado, string proxy, string usuario, string senha)
        {
            if (SemCert(nomeCertificado, ref cStat, ref msgResultado)) return "";
            msgDados = "<TConsultaConfigUf xmlns=\"" + NsG + "\">" + T("ambiente", tipoAmbiente) + T("uf", UF)
                + (string.IsNullOrEmpty(CodReceita) ? "" : "<receita courier=\"N\">" + CodReceita + "</receita>") + "</TConsultaConfigUf>";
            string ret = "";
            Chama("GNRE", tipoAmbiente, "TConsultaConfigUf", msgDados, ref ret, ref cStat, ref msgResultado);
            return ret;
        }
    }
}
