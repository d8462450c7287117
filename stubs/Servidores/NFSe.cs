// Stand-in written for this project, not a real municipal service: keeps in memory the lots, RPS and NFS-e it
// received and answers the ABRASF 1.x and 2.x messages (one routine per operation, whatever the version) and
// São Paulo's PedidoEnvioLoteRPS and the national DPS (Bauru's NotaFiscalNacionalGerar), computing each reply from
// the request and from what came before.
// Error codes used (ABRASF table): E4 RPS não enviado, E10 RPS já informado, E78 NFS-e inexistente,
// E79 NFS-e já cancelada, E86 protocolo inexistente, E160 mensagem fora do leiaute.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using static Servidores.Xml;

namespace Servidores
{
    /// <summary>NFS-e emitida pelo servidor de teste.</summary>
    public class NotaEmitida
    {
        public int Numero { get; internal set; }
        public string CodigoVerificacao { get; internal set; }
        /// <summary>Chave de acesso de 50 dígitos (só a NFS-e emitida de uma DPS nacional).</summary>
        public string ChaveAcesso { get; internal set; }
        public DateTime DataEmissao { get; internal set; }
        /// <summary>CNPJ/CPF do prestador (em São Paulo, a inscrição municipal).</summary>
        public string Prestador { get; internal set; }
        public string Tomador { get; internal set; }
        public string NumeroRps { get; internal set; }
        public string SerieRps { get; internal set; }
        public string TipoRps { get; internal set; }
        public DateTime? Cancelamento { get; internal set; }
        /// <summary>Número da NFS-e que substituiu esta.</summary>
        public int? SubstituidaPor { get; internal set; }
        /// <summary>Número da NFS-e que esta substituiu.</summary>
        public int? Substitui { get; internal set; }
        /// <summary>O RPS recebido (InfRps, InfDeclaracaoPrestacaoServico ou o RPS de São Paulo).</summary>
        public XElement Rps { get; internal set; }
        internal bool V2;
        internal DateTime Competencia;
        internal XElement PedidoCancelamento;
    }

    /// <summary>Lote recebido por EnviarLoteRps / EnviarLoteRpsSincrono.</summary>
    public class LoteRecebido
    {
        public string Protocolo { get; internal set; }
        public string NumeroLote { get; internal set; }
        public DateTime DataRecebimento { get; internal set; }
        /// <summary>Situação ABRASF: 3 processado com erro, 4 processado com sucesso.</summary>
        public int Situacao => Erros.Count == 0 ? 4 : 3;
        public IList<NotaEmitida> Notas { get; internal set; }
        internal List<XElement> Erros;
        internal bool V2;
    }

    public class ServicoNFSe
    {
        /// <summary>NFS-e por página nas consultas paginadas (50; um teste pode reduzir para paginar com poucas notas).</summary>
        public int PorPagina { get; set; } = 50;
        readonly object trava = new object();
        readonly List<NotaEmitida> notas = new List<NotaEmitida>();
        readonly List<LoteRecebido> lotes = new List<LoteRecebido>();
        int ultimoProtocolo;

        public IList<NotaEmitida> Notas { get { lock (trava) return notas.ToList(); } }
        public IList<LoteRecebido> Lotes { get { lock (trava) return lotes.ToList(); } }

        /// <summary>Resposta à mensagem, no namespace dela; null se não é uma mensagem destes serviços.</summary>
        internal XElement Responder(string metodo, XElement pedido)
        {
            string nome = pedido.Name.LocalName;
            lock (trava)
            {
                if (nome == "DPS")
                    return Ns(Dps(pedido), pedido.Name.Namespace);
                if (nome == "PedidoEnvioLoteRPS")
                    return Ns(LoteSP(pedido, metodo.StartsWith("Teste")), pedido.Name.Namespace);
                if (!nome.EndsWith("Envio"))
                    return null;
                string op = nome.Substring(0, nome.Length - 5);
                object corpo;
                switch (op)
                {
                    case "EnviarLoteRps": corpo = EnviarLote(pedido, false); break;
                    case "EnviarLoteRpsSincrono": corpo = EnviarLote(pedido, true); break;
                    case "GerarNfse": corpo = Gerar(pedido); break;
                    case "ConsultarSituacaoLoteRps": corpo = ConsultarLote(pedido, true); break;
                    case "ConsultarLoteRps": corpo = ConsultarLote(pedido, false); break;
                    case "ConsultarNfseRps":
                    case "ConsultarNfsePorRps": corpo = ConsultarRps(pedido); break;
                    case "ConsultarNfse":
                    case "ConsultarNfseServicoPrestado":
                    case "ConsultarNfseServicoTomado":
                    case "ConsultarNfseFaixa":
                    case "ConsultarNfsePorFaixa": corpo = Consultar(pedido, op != "ConsultarNfse"); break;
                    case "CancelarNfse": corpo = Cancelar(pedido); break;
                    case "SubstituirNfse": corpo = Substituir(pedido); break;
                    default: return null;
                }
                // GISS usa um namespace por mensagem: ...-envio-v2_04.xsd responde em ...-resposta-v2_04.xsd.
                return Ns(new XElement(op + "Resposta", corpo), pedido.Name.NamespaceName.Replace("-envio", "-resposta"));
            }
        }

        object EnviarLote(XElement pedido, bool sincrono)
        {
            XElement lote = F(pedido, "LoteRps");
            List<XElement> rpss = lote?.Descendants().Where(e => e.Name.LocalName == "Rps" && F(e, "InfDeclaracaoPrestacaoServico") != null || e.Name.LocalName == "InfRps").ToList();
            if (rpss == null || rpss.Count == 0)
                return Lista(Msg("E160", "Lote sem RPS ou fora do leiaute.", "Envie o LoteRps com a ListaRps."));
            var erros = new List<XElement>();
            var novas = new List<NotaEmitida>();
            foreach (XElement rps in rpss)
            {
                NotaEmitida n = Preparar(rps, erros, novas);
                if (n != null)
                    novas.Add(n);
            }
            // Even a lot sent to the asynchronous EnviarLoteRps is processed here before its
            // protocol is returned, so its Situacao can only be 3 or 4. On an ABRASF service, a
            // lot consulted soon after it is sent can still be in situation 2, not yet processed.
            if (erros.Count == 0)
                novas.ForEach(Emitir);
            var l = new LoteRecebido
            {
                Protocolo = DateTime.Now.ToString("yyyyMMdd") + (++ultimoProtocolo).ToString("D6"),
                NumeroLote = V(lote, "NumeroLote"),
                DataRecebimento = Agora(),
                Notas = erros.Count == 0 ? novas : new List<NotaEmitida>(),
                Erros = erros,
                V2 = D(lote, "InfDeclaracaoPrestacaoServico") != null
            };
            lotes.Add(l);
            var r = new List<object> { new XElement("NumeroLote", l.NumeroLote), new XElement("DataRecebimento", Texto(l.DataRecebimento)), new XElement("Protocolo", l.Protocolo) };
            if (sincrono)
                r.Add(erros.Count == 0 ? new XElement("ListaNfse", novas.Select(Comp)) : new XElement("ListaMensagemRetornoLote", erros));
            return r;
        }

        object Gerar(XElement pedido)
        {
            var erros = new List<XElement>();
            NotaEmitida n = Preparar(D(pedido, "Rps"), erros, new List<NotaEmitida>());
            if (n == null)
                return Lista(erros.ToArray());
            Emitir(n);
            return new XElement("ListaNfse", Comp(n));
        }

        object ConsultarLote(XElement pedido, bool situacao)
        {
            LoteRecebido l = lotes.FirstOrDefault(x => x.Protocolo == V(pedido, "Protocolo"));
            if (l == null)
                return Lista(Msg("E86", "Número do protocolo de recebimento do lote inexistente na base de dados.", "Confira o protocolo informado."));
            if (situacao)
                return new object[] { new XElement("NumeroLote", l.NumeroLote), new XElement("Situacao", l.Situacao) };
            return new object[] { l.V2 ? new XElement("Situacao", l.Situacao) : null,
                                  l.Erros.Count == 0 ? new XElement("ListaNfse", l.Notas.Select(Comp)) : Lista(l.Erros.ToArray()) };
        }

        object ConsultarRps(XElement pedido)
        {
            XElement id = F(pedido, "IdentificacaoRps");
            string prestador = Doc(F(pedido, "Prestador")), tipo = V(id, "Tipo");
            NotaEmitida n = notas.FirstOrDefault(x => x.NumeroRps == V(id, "Numero") && x.SerieRps == V(id, "Serie")
                                                   && (tipo == "" || x.TipoRps == tipo) && (prestador == "" || x.Prestador == prestador));
            if (n == null)
                return Lista(Msg("E4", "Esse RPS não foi enviado para a nossa base de dados.", "Envie o RPS antes de consultá-lo."));
            return Comp(n);
        }

        /// <summary>ConsultarNfse (1.x) e as consultas 2.x por serviço prestado, tomado ou faixa (paginadas).</summary>
        object Consultar(XElement pedido, bool paginada)
        {
            IEnumerable<NotaEmitida> q = notas;
            string prestador = Doc(F(pedido, "Prestador")), tomador = Doc(F(pedido, "Tomador")), consulente = Doc(F(pedido, "Consulente"));
            string numero = V(pedido, "NumeroNfse").TrimStart('0'), inicial = V(pedido, "NumeroNfseInicial"), final = V(pedido, "NumeroNfseFinal");
            if (prestador != "") q = q.Where(n => n.Prestador == prestador);
            if (tomador != "") q = q.Where(n => n.Tomador == tomador);
            if (consulente != "") q = q.Where(n => n.Tomador == consulente);
            if (numero != "") q = q.Where(n => n.Numero.ToString() == numero);
            if (inicial != "") q = q.Where(n => n.Numero >= int.Parse(inicial));
            if (final != "") q = q.Where(n => n.Numero <= int.Parse(final));
            foreach (string periodo in new[] { "PeriodoEmissao", "PeriodoCompetencia" })
            {
                XElement p = F(pedido, periodo);
                if (p == null) continue;
                DateTime de = Data(V(p, "DataInicial")) ?? DateTime.MinValue, ate = Data(V(p, "DataFinal")) ?? DateTime.MaxValue;
                q = q.Where(n => (periodo == "PeriodoEmissao" ? n.DataEmissao : n.Competencia).Date >= de && (periodo == "PeriodoEmissao" ? n.DataEmissao : n.Competencia).Date <= ate);
            }
            List<NotaEmitida> achadas = q.OrderBy(n => n.Numero).ToList();
            if (achadas.Count == 0)
                return Lista(Msg("E78", "Nenhuma NFS-e encontrada na base de dados para os parâmetros informados.", "Confira os filtros da consulta."));
            if (!paginada)
                return new XElement("ListaNfse", achadas.Select(Comp));
            int pagina = int.TryParse(V(pedido, "Pagina"), out int pg) && pg > 1 ? pg : 1;
            return new XElement("ListaNfse", achadas.Skip((pagina - 1) * PorPagina).Take(PorPagina).Select(Comp),
                                achadas.Count > pagina * PorPagina ? new XElement("ProximaPagina", pagina + 1) : null);
        }

        object Cancelar(XElement pedido)
        {
            XElement ped = D(pedido, "Pedido");
            NotaEmitida n = Cancelavel(ped, out XElement erro);
            if (n == null)
                return Lista(erro);
            MarcarCancelada(n, ped);
            return n.V2 ? new XElement("RetCancelamento", new XElement("NfseCancelamento", Confirmacao(n)))
                        : new XElement("Cancelamento", Confirmacao(n));
        }

        object Substituir(XElement pedido)
        {
            XElement sub = F(pedido, "SubstituicaoNfse") ?? pedido, ped = D(sub, "Pedido");
            NotaEmitida antiga = Cancelavel(ped, out XElement erro);
            if (antiga == null)
                return Lista(erro);
            var erros = new List<XElement>();
            NotaEmitida nova = Preparar(F(sub, "Rps") ?? D(sub, "Rps"), erros, new List<NotaEmitida>());
            if (nova == null)
                return Lista(erros.ToArray());
            Emitir(nova);
            nova.Substitui = antiga.Numero;
            MarcarCancelada(antiga, ped);
            antiga.SubstituidaPor = nova.Numero;
            return new XElement("RetSubstituicao", new XElement("NfseSubstituida", Comp(antiga)), new XElement("NfseSubstituidora", Comp(nova)));
        }

        NotaEmitida Cancelavel(XElement pedidoCancelamento, out XElement erro)
        {
            XElement id = D(pedidoCancelamento, "IdentificacaoNfse");
            string numero = V(id, "Numero").TrimStart('0'), prestador = Doc(id);
            NotaEmitida n = notas.FirstOrDefault(x => x.Numero.ToString() == numero && (prestador == "" || x.Prestador == prestador));
            erro = n == null ? Msg("E78", "Número da NFS-e inexistente na base de dados para esse prestador de serviço.", "Confira o número da NFS-e.")
                 : n.Cancelamento != null ? Msg("E79", "Essa NFS-e já está cancelada.", null) : null;
            return erro == null ? n : null;
        }

        static void MarcarCancelada(NotaEmitida n, XElement pedido)
        {
            n.Cancelamento = Agora();
            n.PedidoCancelamento = new XElement(pedido);
        }

        static XElement Confirmacao(NotaEmitida n)
        {
            var dataHora = new XElement("DataHora", Texto(n.Cancelamento.Value));
            return new XElement("Confirmacao", new XElement(n.PedidoCancelamento),
                                n.V2 ? dataHora : new XElement("InfConfirmacaoCancelamento", new XElement("Sucesso", "true"), dataHora));
        }

        /// <summary>Lê o RPS (InfRps 1.x ou InfDeclaracaoPrestacaoServico 2.x); null e erro na lista se não pode ser emitido.</summary>
        NotaEmitida Preparar(XElement rps, List<XElement> erros, List<NotaEmitida> doMesmoLote)
        {
            XElement inf = rps == null ? null : rps.Name.LocalName == "InfRps" ? rps : D(rps, "InfDeclaracaoPrestacaoServico") ?? D(rps, "InfRps");
            if (inf == null)
            {
                erros.Add(Msg("E160", "RPS fora do leiaute.", "Envie o Rps com InfRps ou InfDeclaracaoPrestacaoServico."));
                return null;
            }
            XElement id = D(inf, "IdentificacaoRps");
            var n = new NotaEmitida
            {
                V2 = inf.Name.LocalName != "InfRps",
                Rps = new XElement(inf),
                NumeroRps = V(id, "Numero"),
                SerieRps = V(id, "Serie"),
                TipoRps = V(id, "Tipo"),
                Prestador = Doc(F(inf, "Prestador")),
                Tomador = Doc(F(inf, "TomadorServico") ?? F(inf, "Tomador")),
                Competencia = Data(V(inf, "Competencia")) ?? Data(V(inf, "DataEmissao")) ?? Agora()
            };
            if (id != null && notas.Concat(doMesmoLote).Any(x => x.Prestador == n.Prestador && x.NumeroRps == n.NumeroRps && x.SerieRps == n.SerieRps && x.TipoRps == n.TipoRps))
            {
                erros.Add(Msg("E10", "RPS já informado (número " + n.NumeroRps + ", série " + n.SerieRps + ").", "Informe um número de RPS ainda não utilizado."));
                return null;
            }
            return n;
        }

        void Emitir(NotaEmitida n)
        {
            n.Numero = notas.Count == 0 ? 1 : notas.Max(x => x.Numero) + 1;
            n.DataEmissao = Agora();
            using (var sha = SHA1.Create())
                n.CodigoVerificacao = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(n.Prestador + "|" + n.Numero + "|" + n.NumeroRps + "|" + Texto(n.DataEmissao))))
                                                  .Replace("-", "").Substring(0, 9);
            notas.Add(n);
        }

        /// <summary>CompNfse da nota: 1.x com os campos do InfRps; 2.x com ValoresNfse e a DeclaracaoPrestacaoServico.</summary>
        static XElement Comp(NotaEmitida n)
        {
            var inf = new XElement("InfNfse", new XAttribute("Id", "NFSe" + n.Numero), new XElement("Numero", n.Numero),
                                   new XElement("CodigoVerificacao", n.CodigoVerificacao), new XElement("DataEmissao", Texto(n.DataEmissao)));
            if (n.V2)
                inf.Add(n.Substitui == null ? null : new XElement("NfseSubstituida", n.Substitui), Valores(n.Rps),
                        new XElement("PrestadorServico", new XElement("IdentificacaoPrestador", F(n.Rps, "Prestador")?.Elements())),
                        new XElement("DeclaracaoPrestacaoServico", new XElement(n.Rps)));
            else
            {
                foreach (XElement e in n.Rps.Elements())
                    switch (e.Name.LocalName)
                    {
                        case "DataEmissao": inf.Add(new XElement("DataEmissaoRps", e.Value)); break;
                        case "Status":
                        case "RpsSubstituido": break;
                        case "Prestador": inf.Add(new XElement("PrestadorServico", new XElement("IdentificacaoPrestador", e.Elements()))); break;
                        case "Tomador": inf.Add(new XElement("TomadorServico", e.Elements())); break;
                        default: inf.Add(e); break;
                    }
                inf.Add(n.Substitui == null ? null : new XElement("NfseSubstituida", n.Substitui));
            }
            return new XElement("CompNfse", new XElement("Nfse", inf),
                n.Cancelamento == null ? null : new XElement("NfseCancelamento", Confirmacao(n)),
                n.SubstituidaPor == null ? null : new XElement("NfseSubstituicao", new XElement("SubstituicaoNfse", new XElement("NfseSubstituidora", n.SubstituidaPor))));
        }

        /// <summary>ValoresNfse 2.x calculados dos valores do RPS (alíquota em % ou fração).</summary>
        static XElement Valores(XElement inf)
        {
            XElement servico = F(inf, "Servico"), v = D(servico, "Valores");
            Func<string, decimal> d = nome => decimal.TryParse(V(v, nome), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal x) ? x : 0;
            decimal aliquota = d("Aliquota") > 1 ? d("Aliquota") / 100 : d("Aliquota");
            decimal baseCalculo = d("ValorServicos") - d("ValorDeducoes") - d("DescontoIncondicionado");
            decimal iss = V(v, "ValorIss") != "" ? d("ValorIss") : Math.Round(baseCalculo * aliquota, 2);
            decimal liquido = d("ValorServicos") - d("ValorPis") - d("ValorCofins") - d("ValorInss") - d("ValorIr") - d("ValorCsll") - d("OutrasRetencoes")
                            - (V(servico, "IssRetido") == "1" ? iss : 0) - d("DescontoIncondicionado") - d("DescontoCondicionado");
            return new XElement("ValoresNfse", new XElement("BaseCalculo", Valor(baseCalculo)), new XElement("Aliquota", Valor(aliquota * 100)),
                                new XElement("ValorIss", Valor(iss)), new XElement("ValorLiquidoNfse", Valor(liquido)));
        }

        /// <summary>São Paulo (PedidoEnvioLoteRPS): o teste só valida e resume o lote; o envio também emite as NFS-e.</summary>
        XElement LoteSP(XElement pedido, bool teste)
        {
            XElement cab = F(pedido, "Cabecalho");
            List<XElement> rpss = pedido.Elements().Where(e => e.Name.LocalName == "RPS").ToList();
            Func<string, decimal> soma = nome => rpss.Sum(r => decimal.TryParse(V(r, nome), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal x) ? x : 0);
            // Sucesso is always true here, and no RPS is checked before it is emitted. The São
            // Paulo service answers Sucesso false, with Erro elements, when it rejects a lot.
            var ret = new XElement("RetornoEnvioLoteRPS", new XElement("Cabecalho", new XAttribute("Versao", (string)cab?.Attribute("Versao") ?? "1"),
                new XElement("Sucesso", "true"),
                new XElement("InformacoesLote", new XElement("NumeroLote", ++ultimoProtocolo),
                    new XElement("InscricaoPrestador", V(rpss.FirstOrDefault(), "InscricaoPrestador")),
                    new XElement("CPFCNPJRemetente", F(cab, "CPFCNPJRemetente")?.Elements()),
                    new XElement("DataEnvioLote", Texto(Agora())), new XElement("QtdNotasProcessadas", rpss.Count),
                    new XElement("TempoProcessamento", 0), new XElement("ValorTotalServicos", Valor(soma("ValorServicos"))),
                    new XElement("ValorTotalDeducoes", Valor(soma("ValorDeducoes"))))));
            if (!teste)
                foreach (XElement rps in rpss)
                {
                    XElement chave = F(rps, "ChaveRPS");
                    var n = new NotaEmitida { Prestador = V(chave, "InscricaoPrestador"), NumeroRps = V(chave, "NumeroRPS"), SerieRps = V(chave, "SerieRPS"),
                                              TipoRps = V(rps, "TipoRPS"), Tomador = Doc(F(rps, "CPFCNPJTomador")), Rps = new XElement(rps),
                                              Competencia = Data(V(rps, "DataEmissao")) ?? Agora() };
                    Emitir(n);
                    ret.Add(new XElement("ChaveNFeRPS", new XElement("ChaveNFe", new XElement("InscricaoPrestador", n.Prestador),
                        new XElement("NumeroNFe", n.Numero), new XElement("CodigoVerificacao", n.CodigoVerificacao)), new XElement("ChaveRPS", chave?.Elements())));
                }
            return ret;
        }

        /// <summary>
        /// DPS nacional: emite a NFS-e e responde Retorno com Status PROCESSADO_COM_SUCESSO, chaveAcesso (cLocEmi, ambiente
        /// gerador 2, tipo e número de inscrição, nNFSe, AAMM, código numérico, DV módulo 11) e nNFSe; ou Status ERRO.
        /// </summary>
        XElement Dps(XElement dps)
        {
            XElement inf = D(dps, "infDPS");
            string doc = Doc(F(inf, "prest")), serie = V(inf, "serie"), numero = V(inf, "nDPS"), erro = null;
            // Only the length of cLocEmi, the presence of nDPS and the provider's CNPJ or CPF are
            // checked here. The national service validates the whole DPS against its schema and
            // its signature.
            if (doc == "" || numero == "" || V(inf, "cLocEmi").Length != 7)
                erro = "DPS fora do leiaute: infDPS com cLocEmi, nDPS e prest/CNPJ ou CPF.";
            else if (notas.Any(x => x.TipoRps == "DPS" && x.Prestador == doc && x.SerieRps == serie && x.NumeroRps == numero))
                erro = "DPS já informada (número " + numero + ", série " + serie + ").";
            if (erro != null)
                return new XElement("Retorno", new XElement("Status", "ERRO"), new XElement("MensagemErro", erro));
            var n = new NotaEmitida { Prestador = doc, NumeroRps = numero, SerieRps = serie, TipoRps = "DPS", Tomador = Doc(F(inf, "toma")),
                                      Rps = new XElement(inf), Competencia = Data(V(inf, "dCompet")) ?? Agora() };
            Emitir(n);
            string chave = V(inf, "cLocEmi") + "2" + (doc.Length == 14 ? "2" : "1") + doc.PadLeft(14, '0') + n.Numero.ToString("D13")
                         + n.DataEmissao.ToString("yyMM") + (Convert.ToUInt64(n.CodigoVerificacao, 16) % 1000000000).ToString("D9");
            int soma = chave.Reverse().Select((c, i) => (c - '0') * (2 + i % 8)).Sum(), dv = 11 - soma % 11;
            n.ChaveAcesso = chave + (dv >= 10 ? 0 : dv);
            return new XElement("Retorno", new XElement("Status", "PROCESSADO_COM_SUCESSO"), new XElement("chaveAcesso", n.ChaveAcesso), new XElement("nNFSe", n.Numero));
        }

        static XElement Msg(string codigo, string mensagem, string correcao) =>
            new XElement("MensagemRetorno", new XElement("Codigo", codigo), new XElement("Mensagem", mensagem),
                         correcao == null ? null : new XElement("Correcao", correcao));

        static XElement Lista(params XElement[] mensagens) => new XElement("ListaMensagemRetorno", mensagens);

        static DateTime Agora() { DateTime a = DateTime.Now; return a.AddTicks(-(a.Ticks % TimeSpan.TicksPerSecond)); }

        static string Texto(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

        static string Valor(decimal v) => v.ToString("0.00", CultureInfo.InvariantCulture);

        static DateTime? Data(string s) =>
            s.Length >= 10 && DateTime.TryParseExact(s.Substring(0, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d : (DateTime?)null;
    }
}
