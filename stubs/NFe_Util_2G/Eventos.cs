// Stand-in for the maker's NF-e library NFe_Util_2G, written for this project: not the real library.
// NF-e events: one routine builds, signs and sends the envEvento; each member only gives tpEvento, the
// author and the detEvento payload. Registered (135/136/155): returns procEventoNFe, fills nProt/dhProt.
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using static NFe_Util_2G.Comum;

namespace NFe_Util_2G
{
    public partial class Util
    {
        // Eventos recebidos pelo Ambiente Nacional (cOrgao 91); os demais vão à UF da chave.
        private static readonly string[] EventosAN = { "110140", "110130", "110131", "110192", "110193" };

        private const string CondUsoCCe = "A Carta de Correcao e disciplinada pelo paragrafo 1o-A do art. 7o do Convenio S/N, de 15 de dezembro de 1970 "
            + "e pode ser utilizada para regularizacao de erro ocorrido na emissao de documento fiscal, desde que o erro nao esteja relacionado com: "
            + "I - as variaveis que determinam o valor do imposto tais como: base de calculo, aliquota, diferenca de preco, quantidade, valor da operacao "
            + "ou da prestacao; II - a correcao de dados cadastrais que implique mudanca do remetente ou do destinatario; III - a data de emissao ou de saida.";

        private const string CondUsoAtor = "O emitente ou destinatário da NF-e, declara que permite o transportador declarado no campo CNPJ/CPF deste evento "
            + "a autorizar os transportadores subcontratados ou redespachados a terem acesso ao download da NF-e";

        private static string Emitente(string chave) => chave.Length >= 20 ? chave.Substring(6, 14) : "";

        private static string Det(string descEvento, string cOrgaoAutor, object tpAutor, string verAplic) =>
            T("descEvento", descEvento) + T("cOrgaoAutor", cOrgaoAutor) + T("tpAutor", tpAutor) + T("verAplic", verAplic);

        private static string Gps(double lat, double lon) => lat == 0 && lon == 0 ? "" : T("latGPS", Num(lat)) + T("longGPS", Num(lon));

        /// <summary>Monta, assina e envia o evento; devolve o procEventoNFe quando registrado, senão "".</summary>
        private string Evento(string siglaWS, int tpAmb, string nomeCertificado, string chave, string tpEvento, string autor, string dhEvento, int nSeq,
                              string det, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, ref string nProt, ref string dhProt)
        {
            X509Certificate2 c = Certificado(ref nomeCertificado, out cStat, out msgResultado);
            if (c == null) return "";
            chave = (chave ?? "").Trim();
            string org = tpEvento.StartsWith("2") || EventosAN.Contains(tpEvento) ? "91" : chave.PadRight(2).Substring(0, 2);
            string ev = "<evento versao=\"1.00\" xmlns=\"" + Ns + "\"><infEvento Id=\"ID" + tpEvento + chave + nSeq.ToString("00") + "\">" + T("cOrgao", org)
                + T("tpAmb", tpAmb) + Doc(string.IsNullOrEmpty(autor) ? Emitente(chave) : autor) + T("chNFe", chave) + T("dhEvento", Dh(dhEvento))
                + T("tpEvento", tpEvento) + T("nSeqEvento", nSeq) + T("verEvento", "1.00") + "<detEvento versao=\"1.00\">" + det + "</detEvento></infEvento></evento>";
            ev = Comum.Assinar(ev, "infEvento", c, out cStat, out msgResultado);
            if (cStat != 5300) return "";
            msgDados = "<envEvento versao=\"1.00\" xmlns=\"" + Ns + "\">" + T("idLote", Lote()) + ev + "</envEvento>";
            XmlElement r = Chama(siglaWS, tpAmb, "envEvento", msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            XmlElement ret = El(r, "retEvento");
            if (ret == null) return "";
            cStat = int.Parse(V(ret, "cStat"));
            msgResultado = V(ret, "xMotivo");
            nProt = V(ret, "nProt");
            if (nProt == "") return "";
            dhProt = V(ret, "dhRegEvento");
            return "<procEventoNFe versao=\"1.00\" xmlns=\"" + Ns + "\">" + ev + ret.OuterXml + "</procEventoNFe>";
        }

        /// <summary>
        /// In this stub the version, proxy, user, password and licence arguments are never read,
        /// here or in any other public event method of this file, whereas the library uses the
        /// proxy, user and password to reach the web service through a proxy server.
        /// </summary>
        public string CancelaNFEvento(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS,
                                      ref int cStat, ref string msgResultado, string chaveNFe, string nProtocolo, string justificativa, string dhEvento,
                                      ref string nProtocoloCanc, ref string dProtocoloCanc, string proxy, string usuario, string senha, string licenca) =>
            Evento(siglaWS, tipoAmbiente, nomeCertificado, chaveNFe, "110111", "", dhEvento, 1,
                T("descEvento", "Cancelamento") + T("nProt", nProtocolo) + T("xJust", justificativa),
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nProtocoloCanc, ref dProtocoloCanc);

        public string EnviaCCe2G(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS,
                                 ref int cStat, ref string msgResultado, string chaveNFe, string textoCorrecao, int textoAcentuado, int nSeqEvento,
                                 string dataCorrecao, ref string nroProtocolo, ref string dhProtocolo, string proxy, string usuario, string senha, string licenca) =>
            Evento(siglaWS, tipoAmbiente, nomeCertificado, chaveNFe, "110110", "", dataCorrecao, nSeqEvento,
                T("descEvento", "Carta de Correcao") + T("xCorrecao", textoAcentuado == 1 ? textoCorrecao : SemAcento(textoCorrecao)) + T("xCondUso", CondUsoCCe),
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nroProtocolo, ref dhProtocolo);

        /// <summary>Manifestação do destinatário: tpEvento 0 Ciência, 1 Confirmação, 2 Desconhecimento, 3 Operação não Realizada.</summary>
        public string EnviaManDest2(string siglaWS, int tpAmb, string nmCertif, string versao, ref string msgDados, ref string msgRetWS, ref int cStat,
                                    ref string msgResul, string chNFe, string CNPJAutor, string dhEvent, int tpEvento, int seqEvent, string justific,
                                    ref string nProt, ref string dhProt, string proxy, string usu, string pw, string lic)
        {
            string[] tipos = { "210210", "210200", "210220", "210240" };
            string[] descs = { "Ciencia da Operacao", "Confirmacao da Operacao", "Desconhecimento da Operacao", "Operacao nao Realizada" };
            int i = tpEvento >= 0 && tpEvento < 4 ? tpEvento : Array.IndexOf(tipos, tpEvento.ToString());
            if (i < 0) { cStat = 5302; msgResul = "Tipo de manifestação inválido: " + tpEvento; return ""; }
            return Evento(siglaWS, tpAmb, nmCertif, chNFe, tipos[i], CNPJAutor, dhEvent, seqEvent, T("descEvento", descs[i]) + (i == 3 ? T("xJust", justific) : ""),
                ref msgDados, ref msgRetWS, ref cStat, ref msgResul, ref nProt, ref dhProt);
        }

        /// <summary>EPEC (110140) a partir da NF-e; listaChaveNFePendentes = chaves com EPEC ainda não autorizadas, separadas por ';'.</summary>
        public string EnviaEPEC(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS,
                                ref int cStat, ref string msgResultado, string sConteudo, string dhEvento, ref string nProtocoloEPEC,
                                ref string dhProtocoloEPEC, ref string listaChaveNFePendentes, string proxy, string usuario, string senha, string licenca)
        {
            XmlElement inf;
            try { inf = El(Carrega(sConteudo).OwnerDocument.DocumentElement, "infNFe"); }
            catch (Exception e) { cStat = 5301; msgResultado = "XML mal formado: " + e.Message; return ""; }
            if (inf == null) { cStat = 5302; msgResultado = "O XML não contém o grupo infNFe."; return ""; }
            string ch = inf.GetAttribute("Id").Replace("NFe", "");
            XmlElement dest = El(inf, "dest"), tot = El(inf, "ICMSTot");
            string det = Det("EPEC", ch.PadRight(2).Substring(0, 2), 1, V(inf, "verProc")) + T("dhEmi", V(inf, "dhEmi")) + T("tpNF", V(inf, "tpNF"))
                + T("IE", V(El(inf, "emit"), "IE")) + "<dest>" + T("UF", V(dest, "UF")) + TO("CNPJ", V(dest, "CNPJ")) + TO("CPF", V(dest, "CPF"))
                + TO("idEstrangeiro", V(dest, "idEstrangeiro")) + TO("IE", V(dest, "IE")) + T("vNF", V(tot, "vNF")) + T("vICMS", V(tot, "vICMS"))
                + T("vST", V(tot, "vST")) + "</dest>";
            string r = Evento(siglaWS, tipoAmbiente, nomeCertificado, ch, "110140", "", dhEvento, 1, det, ref msgDados, ref msgRetWS, ref cStat,
                ref msgResultado, ref nProtocoloEPEC, ref dhProtocoloEPEC);
            if (r != "") listaChaveNFePendentes = string.Join(";", Carrega(r).GetElementsByTagName("chNFePend", "*").Cast<XmlElement>().Select(e => e.InnerText));
            return r;
        }

        public string EnviaAtorInter(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS,
                                     ref int cStat, ref string msgResultado, string chaveNFe, string CNPJCPFAutor, string dhEvento, string orgaoAutor,
                                     int tpAutor, string verAplic, string CNPJCPFAutorizado, int tpAutorizacao, int nroSeqEvento, ref string nroProtocolo,
                                     ref string dhProtocolo, string proxy, string usuario, string senha, string licenca) =>
            Evento(siglaWS, tipoAmbiente, nomeCertificado, chaveNFe, "110150", CNPJCPFAutor, dhEvento, nroSeqEvento,
                Det("Ator interessado na NF-e", orgaoAutor, tpAutor, verAplic) + "<autXML>" + Doc(CNPJCPFAutorizado) + "</autXML>"
                + T("tpAutorizacao", tpAutorizacao) + (tpAutorizacao == 1 ? T("xCondUso", CondUsoAtor) : ""),
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nroProtocolo, ref dhProtocolo);

        public string EnviaCENFE(string SiglaWS, int TipoAmbiente, string NomeCertificado, string Versao, ref string MsgDados, ref string MsgRetWS,
                                 ref int cStat, ref string MsgResultado, string ChaveNFe, string DhEvento, int NroCENFe, string VerAplic, string DhEntrega,
                                 string NDoc, string xNome, double LatGPS, double LongGPS, string vHashCSRT, string vdhTentativaEntrega,
                                 ref string NroProtocolo, ref string DhProtocolo, string Proxy, string Usuario, string Senha, string Licenca) =>
            Evento(SiglaWS, TipoAmbiente, NomeCertificado, ChaveNFe, "110130", "", DhEvento, NroCENFe,
                Det("Comprovante de Entrega da NF-e", ChaveNFe.PadRight(2).Substring(0, 2), 1, VerAplic) + T("dhEntrega", Dh(DhEntrega)) + T("nDoc", NDoc)
                + T("xNome", xNome) + Gps(LatGPS, LongGPS) + T("hashComprovante", vHashCSRT) + T("dhHashComprovante", Dh(vdhTentativaEntrega)),
                ref MsgDados, ref MsgRetWS, ref cStat, ref MsgResultado, ref NroProtocolo, ref DhProtocolo);

        public string EnviaCancCENFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS,
                                     ref int cStat, ref string msgResultado, string chaveNFe, string dhEvento, int nroCENFe, string verAplic,
                                     string nProtEvento, ref string nroProtocolo, ref string dhProtocolo, string proxy, string usuario, string senha,
                                     string licenca) =>
            Evento(siglaWS, tipoAmbiente, nomeCertificado, chaveNFe, "110131", "", dhEvento, nroCENFe,
                Det("Cancelamento Comprovante de Entrega da NF-e", chaveNFe.PadRight(2).Substring(0, 2), 1, verAplic) + T("nProtEvento", nProtEvento),
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nroProtocolo, ref dhProtocolo);

        public string EnviaIENFe(string SiglaWS, int TipoAmbiente, string NomeCertificado, string Versao, ref string MsgDados, ref string MsgRetWS,
                                 ref int cStat, ref string MsgResultado, string CNPJAutor, string ChaveNFe, string DhEvento, int NSeqIENFe, string VerAplic,
                                 string DhTentativaEntrega, int NroTentativa, int TpMotivo, string Justificativa, double LatGPS, double LongGPS,
                                 string ArqHash, string DhTentativaEntregaFormatada, ref string NroProtocolo, ref string DhProtocolo, string Proxy,
                                 string Usuario, string Senha, string Licenca) =>
            Evento(SiglaWS, TipoAmbiente, NomeCertificado, ChaveNFe, "110192", CNPJAutor, DhEvento, NSeqIENFe,
                Det("Insucesso na Entrega da NF-e", ChaveNFe.PadRight(2).Substring(0, 2), 1, VerAplic)
                + T("dhTentativaEntrega", Dh(string.IsNullOrEmpty(DhTentativaEntrega) ? DhTentativaEntregaFormatada : DhTentativaEntrega))
                + (NroTentativa > 0 ? T("nTentativa", NroTentativa) : "") + T("tpMotivo", TpMotivo) + (TpMotivo == 4 ? T("xJustMotivo", Justificativa) : "")
                + Gps(LatGPS, LongGPS) + T("hashTentativaEntrega", ArqHash) + T("dhHashTentativaEntrega", Dh(DhTentativaEntregaFormatada)),
                ref MsgDados, ref MsgRetWS, ref cStat, ref MsgResultado, ref NroProtocolo, ref DhProtocolo);

        public string EnviaCancIENFe(string siglaWS, int tpAmb, string nmCertificado, string versao, ref string retMsgDados, ref string retMsgRetWS,
                                     ref int cStat, ref string retMsgResultado, string CNPJCPFAutor, string chNFe, string dhEvento, int nSeqCancIENFe,
                                     string verAplic, string nrProtEventoIE, ref string retNroProtocolo, ref string dProtocolo, string proxy, string usuario,
                                     string senha, string licenca) =>
            Evento(siglaWS, tpAmb, nmCertificado, chNFe, "110193", CNPJCPFAutor, dhEvento, nSeqCancIENFe,
                Det("Cancelamento Insucesso na Entrega da NF-e", chNFe.PadRight(2).Substring(0, 2), 1, verAplic) + T("nProtEvento", nrProtEventoIE),
                ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado, ref retNroProtocolo, ref dProtocolo);

        public string EnviaECONF(string siglaWS, int tpAmb, string nmCertificado, string versao, ref string retMsgDados, ref string retMsgRetWS,
                                 ref int cStat, ref string retMsgResultado, string chNFe, string detPag, string dhEvento, int nSeqECONF, string verAplic,
                                 ref string nProtocolo, ref string dProtocolo, string proxy, string usuario, string senha, string licenca) =>
            Evento(siglaWS, tpAmb, nmCertificado, chNFe, "110750", "", dhEvento, nSeqECONF, T("descEvento", "ECONF") + T("verAplic", verAplic) + detPag,
                ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado, ref nProtocolo, ref dProtocolo);

        public string EnviaCancECONF(string siglaWS, int tpAmb, string nmCertificado, string versao, ref string retMsgDados, ref string retMsgRetWS,
                                     ref int cStat, ref string retMsgResultado, string chNFe, string nProtECONF, string dhEvento, int nSeqCancelaECONF,
                                     string verAplic, ref string nProtocolo, ref string dProtocolo, string proxy, string usuario, string senha, string licenca) =>
            Evento(siglaWS, tpAmb, nmCertificado, chNFe, "110751", "", dhEvento, nSeqCancelaECONF,
                T("descEvento", "Cancelamento Conciliação Financeira") + T("verAplic", verAplic) + T("nProtEvento", nProtECONF),
                ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado, ref nProtocolo, ref dProtocolo);

        /// <summary>Pedido de prorrogação (tpEvento 111500/111501); itensPedido = grupos itemPedido.</summary>
        public string EnviaPedProrrog(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS,
                                      ref int cStat, ref string msgResultado, string chaveNFe, string nProt, string itensPedido, string tpEvento,
                                      int textoAcentuado, int nroSeq, string dataEvento, ref string retNroProtocolo, ref string retDhProtocolo,
                                      string proxy, string usuario, string senha, string licenca) =>
            Evento(siglaWS, tipoAmbiente, nomeCertificado, chaveNFe, tpEvento, "", dataEvento, nroSeq,
                T("descEvento", textoAcentuado == 1 ? "Pedido de Prorrogação" : "Pedido de Prorrogacao") + T("nProt", nProt) + itensPedido,
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref retNroProtocolo, ref retDhProtocolo);

        public string EnviaCancPedProrrog(string SiglaWS, int TipoAmbiente, string NomeCertificado, string Versao, ref string MsgDados, ref string MsgRetWS,
                                          ref int cStat, ref string MsgResultado, string ChaveNFe, string TpEvento, string IdPedidoCancelado, string nProt,
                                          int TextoAcentuado, int NroSeq, string DataEvento, ref string RetNroProtocolo, ref string RetDhProtocolo,
                                          string Proxy, string Usuario, string Senha, string Licenca) =>
            Evento(SiglaWS, TipoAmbiente, NomeCertificado, ChaveNFe, TpEvento, "", DataEvento, NroSeq,
                T("descEvento", TextoAcentuado == 1 ? "Cancelamento de Pedido de Prorrogação" : "Cancelamento de Pedido de Prorrogacao")
                + T("idPedidoCancelado", IdPedidoCancelado) + T("nProt", nProt),
                ref MsgDados, ref MsgRetWS, ref cStat, ref MsgResultado, ref RetNroProtocolo, ref RetDhProtocolo);

        // ---------------- Eventos da reforma tributária (IBS/CBS) ----------------

        private string Ev(string tpEvento, string desc, string siglaWS, int tpAmb, string nomeCertificado, int tpAutor, string CNPJCPFAutor,
                          string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string grupo, ref string nProt,
                          ref string dProt, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult) =>
            Evento(siglaWS, tpAmb, nomeCertificado, chaveNFe, tpEvento, CNPJCPFAutor, dhEvento, nSeqEvento, Det(desc, cOrgaoAutor, tpAutor, verAplic) + grupo,
                ref msgDados, ref msgRetWS, ref cStat, ref msgResult, ref nProt, ref dProt);

        public string ev110001_cancEvento(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor,
            string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string tpEventoAut, string nProtEventoCancelar, ref string nProt, ref string dProt,
            ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca) =>
            Ev("110001", "Cancelamento de Evento", siglaWS, tpAmb, nomeCertificado, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic,
                T("tpEventoAut", tpEventoAut) + T("nProtEvento", nProtEventoCancelar), ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);

        public string ev112110_informaPagto(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor,
            string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, ref string nProt, ref string dProt, ref string msgDados, ref string msgRetWS,
            ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca) =>
            Ev("112110", "Informação de efetivo pagamento integral para liberar crédito presumido do adquirente", siglaWS, tpAmb, nomeCertificado, tpAutor,
                CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, T("indQuitacao", 1), ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);

        public string ev112120_ImpALCZFM(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor,
            string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gConsumoZFM, ref string nProt, ref string dProt, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca) =>
            Ev("112120", "Importação em ALC/ZFM não convertida em isenção", siglaWS, tpAmb, nomeCertificado, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe,
                dhEvento, nSeqEvento, verAplic, gConsumoZFM, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);

        public string ev112130_perdaCIF(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor,
            string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gPerecimento, ref string nProt, ref string dProt, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca) =>
            Ev("112130", "Perecimento, perda, roubo ou furto durante o transporte contratado pelo fornecedor", siglaWS, tpAmb, nomeCertificado, tpAutor,
                CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, gPerecimento, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);

        public string ev112140_naoOcFornPagAnt(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor,
            string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gItemNaoFornecido, ref string nProt, ref string dProt, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca) =>
            Ev("112140", "Fornecimento não realizado com pagamento antecipado", siglaWS, tpAmb, nomeCertificado, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe,
                dhEvento, nSeqEvento, verAplic, gItemNaoFornecido, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);

        public string ev211110_credPresumido(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor,
            string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gCredPres, ref string nProt, ref string dProt, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca) =>
            Ev("211110", "Solicitação de Apropriação de crédito presumido", siglaWS, tpAmb, nomeCertificado, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe,
                dhEvento, nSeqEvento, verAplic, gCredPres, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);

        public string ev211120_destConsumo(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor,
            string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gConsumo, ref string nProt, ref string dProt, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca) =>
            Ev("211120", "Destinação de item para consumo pessoal", siglaWS, tpAmb, nomeCertificado, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe,
                dhEvento, nSeqEvento, verAplic, gConsumo, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);

        public string ev211124_perdaFOB(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor,
            string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gPerecimento, ref string nProt, ref string dProt, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca) =>
            Ev("211124", "Perecimento, perda, roubo ou furto durante o transporte contratado pelo adquirente", siglaWS, tpAmb, nomeCertificado, tpAutor,
                CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, gPerecimento, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);

        public string ev211128_aceiteDebito(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor,
            string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string indAceitacao, ref string nProt, ref string dProt, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca) =>
            Ev("211128", "Aceite de débito na apuração por emissão de nota de crédito", siglaWS, tpAmb, nomeCertificado, tpAutor, CNPJCPFAutor, cOrgaoAutor,
                chaveNFe, dhEvento, nSeqEvento, verAplic, T("indAceitacao", indAceitacao), ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);

        public string ev211130_imobilizaItem(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor,
            string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gImobilizacao, ref string nProt, ref string dProt, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca) =>
            Ev("211130", "Imobilização de Item", siglaWS, tpAmb, nomeCertificado, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe,
                dhEvento, nSeqEvento, verAplic, gImobilizacao, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);

        public string ev211140_credCombustivel(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor,
            string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gConsumoComb, ref string nProt, ref string dProt, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca) =>
            Ev("211140", "Solicitação de Apropriação de Crédito de Combustível", siglaWS, tpAmb, nomeCertificado, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe,
                dhEvento, nSeqEvento, verAplic, gConsumoComb, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);

        public string ev211150_credBensServicos(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor,
            string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gCredito, ref string nProt, ref string dProt, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca) =>
            Ev("211150", "Solicitação de Apropriação de Crédito para bens e serviços que dependem de atividade do adquirente", siglaWS, tpAmb, nomeCertificado,
                tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, gCredito, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);

        public string ev212110_transCredIBS(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor,
            string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string indAceitacao, ref string nProt, ref string dProt, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca) =>
            Ev("212110", "Manifestação sobre Pedido de Transferência de Crédito de IBS em Operações de Sucessão", siglaWS, tpAmb, nomeCertificado, tpAutor,
                CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, T("indAceitacao", indAceitacao), ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);

        public string ev212120_transCredCBS(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor,
            string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string indAceitacao, ref string nProt, ref string dProt, ref string msgDados,
            ref string msgRetWS, ref int cStat, ref string msgResult, string proxy, string usuario, string senha, string licenca) =>
            Ev("212120", "Manifestação sobre Pedido de Transferência de Crédito de CBS em Operações de Sucessão", siglaWS, tpAmb, nomeCertificado, tpAutor,
                CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, T("indAceitacao", indAceitacao), ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult);
    }
}
