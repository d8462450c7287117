/*
 * Turns a fixed-layout RPS text batch into signed batch XML for two non-ABRASF layouts, and sends
 * ABRASF 1 and 2 requests through one shared SOAP envelope. The batch builders share one path.
 * First come validaEntradaLote and a municipality check, then ValidaLoteRPSTXT (or its v2 form),
 * which must report 1 to 100 records. A line-by-line pass then builds each RPS element while
 * adding up totals in centavos and tracking the date range, and finally a header is added and
 * Assinar signs the result, with its 5300 turned into 5800. The service methods share another
 * path: argument and CNPJ checks, ValidaLicenca, SelURL or SelURL_v2, buscaCertNome, message
 * building, then chamaWSAbrasf (or the WebISS proxy) and the response readers. An exception inside
 * a builder's record loop or signing becomes 5805 with an empty result.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        #region Lotes DSF e São Paulo

        /// <summary>
        /// Checagens iniciais comuns aos geradores de lote, na ordem de geraLoteRPS: texto (5801),
        /// número do lote 1..999999999999999 (5802/5803) e certificado (5804). 0 = ok.
        /// </summary>
        private int validaEntradaLote(string LoteRPSTXT, string nroLote, string nomeCertificado, out long nLote, out string msgResultado)
        {
            // The out values are cleared first so every early return leaves them defined. The
            // checks run in order and only the first failing rule is reported, so nroLote "abc"
            // gives 5802 even when the certificate name is also missing.
            nLote = 0;
            msgResultado = "";
            if (String.IsNullOrEmpty(LoteRPSTXT)) { msgResultado = String.Format(M5801); return 5801; }
            if (String.IsNullOrEmpty(nroLote)) { msgResultado = String.Format(M5802, ""); return 5802; }
            // TryParse turns text that is not a whole number in the long range into 5802 instead
            // of throwing, e.g. "12a". A signed value such as "-5" does parse and is then caught
            // by the range check below.
            if (!long.TryParse(nroLote, out nLote)) { msgResultado = String.Format(M5802, nroLote); return 5802; }
            // "0", "-5" or any value above fifteen nines ends here with 5803, so nLote is 1 or
            // more once this method returns 0.
            if (nLote <= 0 || nLote > 999999999999999) { msgResultado = String.Format(M5803, nroLote); return 5803; }
            if (String.IsNullOrEmpty(nomeCertificado)) { msgResultado = String.Format(M5804); return 5804; }
            return 0;
        }

        /// <summary>
        /// Invariant culture keeps "." as the decimal separator whatever the machine's regional
        /// settings, so 123.45 never comes out as 123,45.
        /// </summary>
        private static readonly CultureInfo culturaValor = CultureInfo.InvariantCulture;

        private static string digitos(string s)
        {
            // Only ASCII 0 to 9 are kept, so masks vanish: "12.345.678/0001-99" becomes
            // "12345678000199". Null is read as an empty string.
            StringBuilder d = new StringBuilder();
            foreach (char c in s ?? "")
                if (c >= '0' && c <= '9') d.Append(c);
            return d.ToString();
        }

        /// <summary>Os dígitos significativos do campo em exatamente tam posições, com zeros à esquerda (só zeros quando vazio).</summary>
        private static string zeros(string campo, int tam)
        {
            // Leading zeros are stripped before padding, then the last tam characters are kept. So
            // zeros("00123", 8) gives "00000123", an over-long zeros("123456789", 8) keeps the
            // rightmost "23456789", and an empty field gives tam zeros.
            string d = digitos(campo).TrimStart('0').PadLeft(tam, '0');
            return d.Substring(d.Length - tam);
        }

        /// <summary>Valor monetário do registro (em centavos) como decimal com ponto: 12345 = "123.45".</summary>
        private static string valorTexto(long centavos)
        {
            // The value passes through double before it is formatted with two decimals: 12345
            // gives "123.45" and 5 gives "0.05".
            return (centavos / 100.0).ToString("0.00", culturaValor);
        }

        /// <summary>
        /// Código da cidade no serviço DSF (CodCidade), o mesmo de-para das consultas DSF em
        /// Util.ConsultaNFSeRPS.cs/Util.ConsultaLoteRPS.cs; códigos fora da lista vão como 9999.
        /// </summary>
        private static string codCidadeDSF(string cMunicipio)
        {
            // A flat list of pairs: each even position holds a municipality code to match, and the
            // next position holds the code sent to the DSF service. CodCidade, CidadeTomador and
            // MunicipioPrestacao all go through this lookup.
            string[] tabela = { "1501402", "427", "2211001", "1219", "3509502", "6291", "5002704", "9051", "3170206", "5403",
                                "3303500", "5869", "2111300", "921", "3552205", "7145", "5003207", "9063" };
            // The step of 2 visits only the lookup entries. The input is trimmed before the
            // comparison, so surrounding spaces do not cause a miss.
            for (int i = 0; i < tabela.Length; i += 2)
                if (tabela[i] == cMunicipio.Trim()) return tabela[i + 1];
            return "9999";
        }

        /// <summary>
        /// Gera o lote DSF (ReqEnvioLoteRPS, WsNFe2) a partir do TXT v1 (validado por
        /// ValidaLoteRPSTXT), com a Assinatura de cada RPS (SHA-1 hexadecimal, cSha1) e o Lote
        /// assinado (XML-DSig, Reference no Id do Lote). 5800 = lote gerado.
        /// </summary>
        public string geraLoteRPSDSF(string LoteRPSTXT, string nroLote, string CNPJRemetente, string RazaoSocialRemetente, string nomeCertificado, string cMunicipio, out int resultado, out string msgResultado, out string erros, string licenca)
        {
            // The order is: text, number and certificate name; then membership in a DSF table;
            // then the full text validation; then the record count. Each failure returns "" with
            // its code in resultado.
            erros = "";
            long nLote;
            resultado = validaEntradaLote(LoteRPSTXT, nroLote, nomeCertificado, out nLote, out msgResultado);
            if (resultado > 0) return "";
            // Both tables are searched with IndexOf, and a position above zero in either one
            // counts as found. A miss in both ends with 5810.
            if (TabMunDSF.IndexOf(cMunicipio) <= 0 && TabMunDFS.IndexOf(cMunicipio) <= 0)
            {
                msgResultado = String.Format(M5810, cMunicipio);
                resultado = 5810;
                return "";
            }
            string cnpj, im;
            int qtdRPS;
            // ValidaLoteRPSTXT checks the lines and fills cnpj, im and the record count. Its cnpj
            // is used later only as the sender when CNPJRemetente has no digits.
            resultado = ValidaLoteRPSTXT(LoteRPSTXT, cMunicipio, out cnpj, out im, out qtdRPS, out msgResultado, out erros);
            if (resultado > 0) return "";
            // A batch holds 1 to 100 RPS, so 0 or 101 records stop with 5808 before any XML is
            // built.
            if (qtdRPS < 1 || qtdRPS > 100)
            {
                msgResultado = String.Format(M5808, qtdRPS);
                resultado = 5808;
                return "";
            }
            try
            {
                StringBuilder lista = new StringBuilder();
                // Totals are kept as whole centavos in long and only become decimal text in the
                // header, so no rounding piles up from record to record.
                long totalServicos = 0, totalDeducoes = 0;
                string dtInicio = "", dtFim = "";
                int qtd = 0;
                // The text is read again line by line. Blank or whitespace-only lines are skipped
                // and do not raise qtd.
                StringReader leitor = new StringReader(LoteRPSTXT);
                string linha;
                while ((linha = leitor.ReadLine()) != null)
                {
                    if (linha.Trim() == "") continue;
                    // false makes RegistroRPS read the v1 layout.
                    RegistroRPS r = new RegistroRPS(linha, false);
                    qtd++;
                    // Money fields are whole centavos in the text. long.Parse throws on a
                    // non-numeric field, and the catch below turns that into 5805.
                    long servicos = long.Parse(r.ValorServicos.Trim()), deducoes = long.Parse(r.ValorDeducoes.Trim());
                    totalServicos += servicos;
                    totalDeducoes += deducoes;
                    // The first 10 characters of DataEmissao are the date. For yyyy-mm-dd text,
                    // ordinal comparison matches date order. dtFim starts empty, so the first
                    // record's date always becomes both the start and the end.
                    string data = r.DataEmissao.Substring(0, 10);
                    if (dtInicio == "" || String.CompareOrdinal(data, dtInicio) < 0) dtInicio = data;
                    if (String.CompareOrdinal(data, dtFim) > 0) dtFim = data;

                    // Natureza da operação ABRASF -> tributação DSF: 1 tributável (H se optante do
                    // Simples), 2 não incidência no município, 3 isenta, 4 imune, 5/6 suspensa.
                    int n = "123456".IndexOf(r.NaturezaOperacao);
                    // Trace: "1" gives H when OptanteSimples is "1" and T otherwise; "2" gives E,
                    // "3" C, "4" F, "5" and "6" K; a value not in the list gives T.
                    string tributacao = n == 0 && r.OptanteSimples == "1" ? "H" : n < 0 ? "T" : "TECFKK".Substring(n, 1);
                    string recolhimento = r.IssRetido == "1" ? "R" : "A";
                    // Operacao is C when the nature is "3" or "4" (n of 2 or 3). Otherwise it is B
                    // when the record carries deductions and A when it does not.
                    string operacao = (n == 2 || n == 3) ? "C" : deducoes > 0 ? "B" : "A";
                    string situacao = r.Status == "2" ? "C" : "N";
                    // The activity code uses the digits of CodigoTributacao, falling back to the
                    // digits of CodigoCnae when CodigoTributacao has none.
                    string atividade = digitos(r.CodigoTributacao) != "" ? digitos(r.CodigoTributacao) : digitos(r.CodigoCnae);
                    // The tomador document is the CNPJ when that is not blank, otherwise the CPF,
                    // which may itself be blank and then signs as 14 zeros.
                    string docTomador = r.CnpjTomador.Trim() != "" ? r.CnpjTomador : r.CpfTomador;
                    // Fixed-width string hashed by cSha1 for Assinatura: IM 11, series 5 padded
                    // right with spaces, number 12, date yyyymmdd 8, tributação 2, situação 1, ISS
                    // retained S or N 1, services minus deductions 15, deductions 15, activity 10,
                    // tomador document 14, for 94 characters in all. Recolhimento A signs as N and
                    // R as S.
                    string assinatura = zeros(r.IMPrestador, 11) + r.Serie.Trim().PadRight(5) + zeros(r.Numero, 12)
                        + data.Replace("-", "") + tributacao.PadRight(2) + situacao + (recolhimento == "A" ? "N" : "S")
                        + zeros((servicos - deducoes).ToString(), 15) + zeros(deducoes.ToString(), 15)
                        + zeros(atividade, 10) + zeros(docTomador, 14);
                    // Telefone do registro: DDD nos 2 primeiros dígitos (com 0 na frente) quando há DDD.
                    string fone = digitos(r.Telefone);
                    // "11987654321" has 11 digits, giving DDD "011" and phone "987654321". A
                    // 9-digit number gets no DDD and stays whole.
                    string ddd = fone.Length >= 10 ? "0" + fone.Substring(0, 2) : "";
                    fone = fone.Length >= 10 ? fone.Substring(2) : fone;
                    // O tipo do logradouro é a primeira palavra do endereço ("Rua das Flores").
                    string endereco = r.Endereco.Trim();
                    // With no space in the trimmed address, the whole text goes to
                    // LogradouroTomador and TipoLogradouroTomador stays empty.
                    int espaco = endereco.IndexOf(' ');

                    // The Id uses the RPS number parsed as long, so "000123" becomes rps_123. A
                    // non-numeric number throws and ends in 5805.
                    lista.Append("<RPS Id=\"rps_" + long.Parse(r.Numero.Trim()).ToString() + "\">");
                    lista.Append("<Assinatura>" + cSha1(assinatura) + "</Assinatura>");
                    lista.Append(tagTexto(true, "InscricaoMunicipalPrestador", r.IMPrestador, ""));
                    lista.Append(tagTexto(true, "RazaoSocialPrestador", RazaoSocialRemetente, ""));
                    lista.Append("<TipoRPS>RPS</TipoRPS>");
                    lista.Append(tagTexto(true, "SerieRPS", r.Serie, ""));
                    lista.Append(tagNumeroDSF(true, "NumeroRPS", r.Numero, ""));
                    lista.Append(tagTexto(true, "DataEmissaoRPS", r.DataEmissao, ""));
                    lista.Append("<SituacaoRPS>" + situacao + "</SituacaoRPS>");
                    // Free-text values written between hand-built tags go through trataEscape
                    // first, so characters such as & or < do not break the XML.
                    lista.Append("<SerieRPSSubstituido>" + trataEscape(r.SerieSubstituido.Trim()) + "</SerieRPSSubstituido>");
                    lista.Append(tagNumeroDSF(true, "NumeroRPSSubstituido", r.NumeroSubstituido, ""));
                    lista.Append("<NumeroNFSeSubstituida>0</NumeroNFSeSubstituida>");
                    lista.Append("<DataEmissaoNFSeSubstituida>1900-01-01</DataEmissaoNFSeSubstituida>");
                    lista.Append("<SeriePrestacao>99</SeriePrestacao>");
                    // IMTomador is reduced to digits before it reaches tagNumeroDSF.
                    lista.Append(tagNumeroDSF(true, "InscricaoMunicipalTomador", digitos(r.IMTomador), ""));
                    lista.Append("<CPFCNPJTomador>" + digitos(docTomador) + "</CPFCNPJTomador>");
                    lista.Append("<RazaoSocialTomador>" + trataEscape(r.RazaoTomador.Trim()) + "</RazaoSocialTomador>");
                    lista.Append("<TipoLogradouroTomador>" + trataEscape(espaco > 0 ? endereco.Substring(0, espaco) : "") + "</TipoLogradouroTomador>");
                    lista.Append("<LogradouroTomador>" + trataEscape(espaco > 0 ? endereco.Substring(espaco + 1).Trim() : endereco) + "</LogradouroTomador>");
                    lista.Append("<NumeroEnderecoTomador>" + trataEscape(r.NumeroEndereco.Trim()) + "</NumeroEnderecoTomador>");
                    lista.Append("<ComplementoEnderecoTomador>" + trataEscape(r.Complemento.Trim()) + "</ComplementoEnderecoTomador>");
                    lista.Append("<TipoBairroTomador>Bairro</TipoBairroTomador>");
                    lista.Append("<BairroTomador>" + trataEscape(r.Bairro.Trim()) + "</BairroTomador>");
                    // An empty tomador municipality leaves CidadeTomador empty instead of sending
                    // the 9999 fallback.
                    lista.Append("<CidadeTomador>" + (r.MunicipioTomador.Trim() == "" ? "" : codCidadeDSF(r.MunicipioTomador)) + "</CidadeTomador>");
                    lista.Append("<CidadeTomadorDescricao></CidadeTomadorDescricao>");
                    lista.Append("<CEPTomador>" + digitos(r.CepTomador) + "</CEPTomador>");
                    lista.Append("<EmailTomador>" + trataEscape(r.Email.Trim()) + "</EmailTomador>");
                    lista.Append("<CodigoAtividade>" + atividade + "</CodigoAtividade>");
                    lista.Append(tagValor(true, "AliquotaAtividade", r.Aliquota, ""));
                    lista.Append("<TipoRecolhimento>" + recolhimento + "</TipoRecolhimento>");
                    // Here there is no empty check: a prestação code missing from the table is
                    // sent as 9999.
                    lista.Append("<MunicipioPrestacao>" + codCidadeDSF(r.CodigoMunicipio) + "</MunicipioPrestacao>");
                    lista.Append("<MunicipioPrestacaoDescricao></MunicipioPrestacaoDescricao>");
                    lista.Append("<Operacao>" + operacao + "</Operacao>");
                    lista.Append("<Tributacao>" + tributacao + "</Tributacao>");
                    lista.Append(tagValor(true, "ValorPIS", r.ValorPis, "") + tagValor(true, "ValorCOFINS", r.ValorCofins, "")
                        + tagValor(true, "ValorINSS", r.ValorInss, "") + tagValor(true, "ValorIR", r.ValorIr, "") + tagValor(true, "ValorCSLL", r.ValorCsll, ""));
                    lista.Append("<AliquotaPIS>0.00</AliquotaPIS><AliquotaCOFINS>0.00</AliquotaCOFINS><AliquotaINSS>0.00</AliquotaINSS><AliquotaIR>0.00</AliquotaIR><AliquotaCSLL>0.00</AliquotaCSLL>");
                    lista.Append(tagTexto(true, "DescricaoRPS", r.Discriminacao, ""));
                    lista.Append("<DDDPrestador></DDDPrestador><TelefonePrestador></TelefonePrestador>");
                    // ddd and fone come from the split above, while the prestador phone fields are
                    // always written empty.
                    lista.Append("<DDDTomador>" + ddd + "</DDDTomador><TelefoneTomador>" + fone + "</TelefoneTomador>");
                    lista.Append("<MotCancelamento></MotCancelamento>");
                    // The intermediary document is the CNPJ when that is not blank, otherwise the
                    // CPF, sent as digits only.
                    if (r.TemIntermediario)
                        lista.Append("<CPFCNPJIntermediario>" + digitos(r.CnpjIntermediario.Trim() != "" ? r.CnpjIntermediario : r.CpfIntermediario) + "</CPFCNPJIntermediario>");
                    lista.Append("<Deducoes>");
                    // Any positive deduction produces a single Deducao of type Despesas com
                    // Materiais for the whole amount. With none, Deducoes stays an empty element.
                    if (deducoes > 0)
                        lista.Append("<Deducao><DeducaoPor>Valor</DeducaoPor><TipoDeducao>Despesas com Materiais</TipoDeducao><CPFCNPJReferencia></CPFCNPJReferencia>"
                            + "<NumeroNFReferencia></NumeroNFReferencia><ValorTotalReferencia>0.00</ValorTotalReferencia><PercentualDeduzir>0.00</PercentualDeduzir>"
                            + "<ValorDeduzir>" + valorTexto(deducoes) + "</ValorDeduzir></Deducao>");
                    lista.Append("</Deducoes>");
                    // O registro não traz itens: o serviço vai como um item único.
                    string item = r.Discriminacao.Trim();
                    // The item text keeps only the first 80 characters of the trimmed description,
                    // while DescricaoRPS above gets it whole. Quantity is 1, and both unit and
                    // total equal the services value, e.g. 150000 centavos gives 1500.00 in each.
                    lista.Append("<Itens><Item>" + tagTexto(true, "DiscriminacaoServico", item.Length > 80 ? item.Substring(0, 80) : item, "")
                        + "<Quantidade>1</Quantidade><ValorUnitario>" + valorTexto(servicos) + "</ValorUnitario><ValorTotal>" + valorTexto(servicos) + "</ValorTotal>"
                        + "<Tributavel>S</Tributavel></Item></Itens>");
                    lista.Append("</RPS>");
                }
                leitor.Close();

                // The sender is the digits of CNPJRemetente, or the CNPJ from ValidaLoteRPSTXT
                // when CNPJRemetente has no digits.
                string remetente = digitos(CNPJRemetente) != "" ? digitos(CNPJRemetente) : cnpj;
                // The header takes the loop's results: QtdRPS is the number of non-blank lines
                // read, and the totals are the centavo sums formatted by valorTexto. The Lote Id
                // lote_{nLote} is what Assinar looks up next.
                string lote = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                    + "<ns1:ReqEnvioLoteRPS xmlns:ns1=\"http://localhost:8080/WsNFe2/lote\" xmlns:tipos=\"http://localhost:8080/WsNFe2/tp\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://localhost:8080/WsNFe2/lote http://localhost:8080/WsNFe2/xsd/ReqEnvioLoteRPS.xsd\">"
                    + "<Cabecalho>"
                    + "<CodCidade>" + codCidadeDSF(cMunicipio) + "</CodCidade>"
                    + "<CPFCNPJRemetente>" + remetente + "</CPFCNPJRemetente>"
                    + tagTexto(true, "RazaoSocialRemetente", RazaoSocialRemetente, "")
                    + "<transacao>true</transacao>"
                    + "<dtInicio>" + dtInicio + "</dtInicio><dtFim>" + dtFim + "</dtFim>"
                    + "<QtdRPS>" + qtd.ToString() + "</QtdRPS>"
                    + "<ValorTotalServicos>" + valorTexto(totalServicos) + "</ValorTotalServicos>"
                    + "<ValorTotalDeducoes>" + valorTexto(totalDeducoes) + "</ValorTotalDeducoes>"
                    + "<Versao>1</Versao><MetodoEnvio>WS</MetodoEnvio>"
                    + "</Cabecalho>"
                    + "<Lote Id=\"lote_" + nLote.ToString() + "\">" + lista.ToString() + "</Lote>"
                    + "</ns1:ReqEnvioLoteRPS>";

                // Assinar signs the Lote element by its Id attribute with the named certificate.
                // Its 5300 is rewritten to 5800 with the M5800 text; any other code and message
                // pass through together with whatever Assinar returned.
                string ret = Assinar(lote, "Lote", "Id", nomeCertificado, out resultado, out msgResultado);
                if (resultado == 5300)
                {
                    msgResultado = String.Format(M5800);
                    resultado = 5800;
                }
                return ret;
            }
            catch (Exception ex)
            {
                // Parse failures, a DataEmissao shorter than 10 characters, and any other
                // exception from the loop or signing end here, returning "" with 5805 and the
                // exception text.
                msgResultado = String.Format(M5805, ex.Message);
                resultado = 5805;
            }
            return "";
        }

        /// <summary>
        /// Lote de São Paulo / Blumenau (PedidoEnvioLoteRPS, Cabecalho Versao="1") do TXT v1. 5800 = lote gerado.
        /// </summary>
        public string geraLoteRPSSP(string LoteRPSTXT, string nroLote, string CNPJRemetente, string nomeCertificado, string cMunicipio, out int resultado, out string msgResultado, out string erros, string licenca)
        {
            // Same builder as geraLoteRPSSP2, with v2 false: v1 record layout, ValidaLoteRPSTXT,
            // six nature values and Versao="1" in the header.
            return geraLoteSP(LoteRPSTXT, nroLote, CNPJRemetente, nomeCertificado, cMunicipio, false, out resultado, out msgResultado, out erros);
        }

        /// <summary>
        /// Lote de São Paulo / Blumenau (PedidoEnvioLoteRPS, Cabecalho Versao="2") do TXT v2
        /// (validado por ValidaLoteRPSTXTv2). 5800 = lote gerado.
        /// </summary>
        public string geraLoteRPSSP2(string LoteRPSTXT, string nroLote, string CNPJRemetente, string nomeCertificado, string cMunicipio, out int resultado, out string msgResultado, out string erros, string licenca)
        {
            // With v2 true, RegistroRPS reads the v2 layout, validation goes through
            // ValidaLoteRPSTXTv2, the nature has a seventh value and the header gets Versao="2".
            return geraLoteSP(LoteRPSTXT, nroLote, CNPJRemetente, nomeCertificado, cMunicipio, true, out resultado, out msgResultado, out erros);
        }

        /// <summary>
        /// Monta o PedidoEnvioLoteRPS: cada RPS leva a Assinatura RSA-SHA1 (base64) da cadeia de 86
        /// posições do manual (inscrição 8, série 5, número 12, data aaaammdd, tributação, status,
        /// ISS retido S/N, valor dos serviços 15, deduções 15, código do serviço 5, indicador e
        /// CPF/CNPJ do tomador 1+14, mais indicador/CPF-CNPJ/ISS retido do intermediário quando
        /// houver); o pedido inteiro é assinado (Assinar sem tag, URI ""), como em GeraLoteRPSSPSP.
        /// </summary>
        private string geraLoteSP(string LoteRPSTXT, string nroLote, string CNPJRemetente, string nomeCertificado, string cMunicipio, bool v2, out int resultado, out string msgResultado, out string erros)
        {
            // The order is: input, municipality, text validation, count, certificate. Each failure
            // returns "" with its code in resultado.
            erros = "";
            long nLote;
            resultado = validaEntradaLote(LoteRPSTXT, nroLote, nomeCertificado, out nLote, out msgResultado);
            if (resultado > 0) return "";
            // Only two municipality codes are accepted, each giving the default namespace of the
            // request. Any other code leaves the namespace empty and stops with 5810.
            string ns = cMunicipio == "3550308" ? "http://www.prefeitura.sp.gov.br/nfe" : cMunicipio == "4202404" ? "http://nfse.blumenau.sc.gov.br" : "";
            if (ns == "")
            {
                msgResultado = String.Format(M5810, cMunicipio);
                resultado = 5810;
                return "";
            }
            string cnpj, im;
            int qtdRPS;
            if (v2)
                resultado = ValidaLoteRPSTXTv2(LoteRPSTXT, cMunicipio, out cnpj, out im, out qtdRPS, out msgResultado, out erros);
            else
                resultado = ValidaLoteRPSTXT(LoteRPSTXT, cMunicipio, out cnpj, out im, out qtdRPS, out msgResultado, out erros);
            if (resultado > 0) return "";
            if (qtdRPS < 1 || qtdRPS > 100)
            {
                msgResultado = String.Format(M5808, qtdRPS);
                resultado = 5808;
                return "";
            }
            // The certificate is loaded before the loop because rsaSha1B64 needs it for every RPS
            // signature. buscaCertNome codes 0 and 1 both let the build go on.
            X509Certificate2 cert = new X509Certificate2();
            string nome = nomeCertificado;
            resultado = buscaCertNome(ref nome, out msgResultado, ref cert);
            if (resultado > 1) return "";
            try
            {
                StringBuilder lista = new StringBuilder();
                long totalServicos = 0, totalDeducoes = 0;
                string dtInicio = "", dtFim = "";
                int qtd = 0;
                StringReader leitor = new StringReader(LoteRPSTXT);
                string linha;
                while ((linha = leitor.ReadLine()) != null)
                {
                    if (linha.Trim() == "") continue;
                    // v2 decides which text layout RegistroRPS parses.
                    RegistroRPS r = new RegistroRPS(linha, v2);
                    qtd++;
                    long servicos = long.Parse(r.ValorServicos.Trim()), deducoes = long.Parse(r.ValorDeducoes.Trim());
                    totalServicos += servicos;
                    totalDeducoes += deducoes;
                    string data = r.DataEmissao.Substring(0, 10);
                    if (dtInicio == "" || String.CompareOrdinal(data, dtInicio) < 0) dtInicio = data;
                    if (String.CompareOrdinal(data, dtFim) > 0) dtFim = data;

                    // Posição 40 -> TributacaoRPS: no v1 a natureza da operação (tributado, fora,
                    // isento, imune, suspensa); no v2 a exigibilidade do ISS (com exportação).
                    int n = (v2 ? "1234567" : "123456").IndexOf(r.NaturezaOperacao);
                    // v1 trace: "1" T, "2" F, "3" A, "4" M, "5" and "6" X. v2 trace: "1" T, "2" F,
                    // "3" A, "4" P, "5" M, "6" and "7" X. Anything else gives T in both.
                    string tributacao = n < 0 ? "T" : (v2 ? "TFAPMXX" : "TFAMXX").Substring(n, 1);
                    string status = r.Status == "2" ? "C" : "N";
                    string retido = r.IssRetido == "1" ? "S" : "N";
                    // The service code uses the digits of CodigoTributacao, falling back to
                    // ItemListaServico rather than the CNAE used in the DSF builder.
                    string servico = digitos(r.CodigoTributacao) != "" ? digitos(r.CodigoTributacao) : digitos(r.ItemListaServico);
                    // Indicator 2 means CNPJ, 1 means CPF, and 3 means neither. With 3 the
                    // document is empty, its 14 key positions are zeros, and CPFCNPJTomador is
                    // left out below.
                    string indTomador = r.CnpjTomador.Trim() != "" ? "2" : r.CpfTomador.Trim() != "" ? "1" : "3";
                    string docTomador = indTomador == "2" ? r.CnpjTomador : indTomador == "1" ? r.CpfTomador : "";
                    // Unlike the DSF key, this one takes the full services value rather than
                    // services minus deductions, an 8-position IM and a 1-character tributação:
                    // 8+5+12+8+1+1+1+15+15+5+1+14 = 86 characters.
                    string chave = zeros(r.IMPrestador, 8) + r.Serie.Trim().PadRight(5) + zeros(r.Numero, 12) + data.Replace("-", "")
                        + tributacao + status + retido + zeros(servicos.ToString(), 15) + zeros(deducoes.ToString(), 15)
                        + zeros(servico, 5) + indTomador + zeros(docTomador, 14);
                    // When an intermediary CNPJ or CPF exists, 16 characters are appended: the
                    // indicator, the 14-digit document and a fixed N, giving 102. The same fixed
                    // false goes to ISSRetidoIntermediario below.
                    string docInterm = r.CnpjIntermediario.Trim() != "" ? r.CnpjIntermediario : r.CpfIntermediario;
                    if (docInterm.Trim() != "")
                        chave += (r.CnpjIntermediario.Trim() != "" ? "2" : "1") + zeros(docInterm, 14) + "N";

                    // xmlns="" takes each RPS out of the request's default namespace, as the
                    // Cabecalho is.
                    lista.Append("<RPS xmlns=\"\">");
                    // rsaSha1B64 signs the key string with the certificate loaded before the loop,
                    // and its base64 text becomes Assinatura.
                    lista.Append("<Assinatura>" + rsaSha1B64(chave, cert) + "</Assinatura>");
                    // InscricaoPrestador uses the same 8-digit padded IM as the signed key, so the
                    // element and the key carry the same value.
                    lista.Append("<ChaveRPS><InscricaoPrestador>" + zeros(r.IMPrestador, 8) + "</InscricaoPrestador>"
                        + tagTexto(true, "SerieRPS", r.Serie, "") + tagNumero(true, "NumeroRPS", r.Numero, "") + "</ChaveRPS>");
                    // Tipo "2" gives RPS-M, "3" gives RPS-C, and anything else gives RPS.
                    lista.Append("<TipoRPS>" + (r.Tipo == "2" ? "RPS-M" : r.Tipo == "3" ? "RPS-C" : "RPS") + "</TipoRPS>");
                    lista.Append("<DataEmissao>" + data + "</DataEmissao>");
                    lista.Append("<StatusRPS>" + status + "</StatusRPS>");
                    lista.Append("<TributacaoRPS>" + tributacao + "</TributacaoRPS>");
                    lista.Append(tagValor(true, "ValorServicos", r.ValorServicos, "") + tagValor(true, "ValorDeducoes", r.ValorDeducoes, ""));
                    lista.Append(tagValor(false, "ValorPIS", r.ValorPis, "") + tagValor(false, "ValorCOFINS", r.ValorCofins, "")
                        + tagValor(false, "ValorINSS", r.ValorInss, "") + tagValor(false, "ValorIR", r.ValorIr, "") + tagValor(false, "ValorCSLL", r.ValorCsll, ""));
                    // Parsing the padded code drops leading zeros: "01234" is sent as 1234, and a
                    // code with no digits is sent as 0.
                    lista.Append("<CodigoServico>" + long.Parse(zeros(servico, 5)).ToString() + "</CodigoServico>");
                    lista.Append(tagAliquota52(true, "AliquotaServicos", r.Aliquota, ""));
                    lista.Append("<ISSRetido>" + (retido == "S" ? "true" : "false") + "</ISSRetido>");
                    if (indTomador != "3")
                        lista.Append("<CPFCNPJTomador>" + (indTomador == "2" ? "<CNPJ>" : "<CPF>") + digitos(docTomador) + (indTomador == "2" ? "</CNPJ>" : "</CPF>") + "</CPFCNPJTomador>");
                    // InscricaoMunicipalTomador is written only when the tomador IM has digits.
                    if (digitos(r.IMTomador) != "")
                        lista.Append("<InscricaoMunicipalTomador>" + digitos(r.IMTomador) + "</InscricaoMunicipalTomador>");
                    lista.Append(tagTexto(false, "RazaoSocialTomador", r.RazaoTomador, ""));
                    // EnderecoTomador is written only when TemEndereco is set. A CEP without
                    // digits leaves out the CEP element.
                    if (r.TemEndereco)
                        lista.Append("<EnderecoTomador>" + tagTexto(false, "Logradouro", r.Endereco, "") + tagTexto(false, "NumeroEndereco", r.NumeroEndereco, "")
                            + tagTexto(false, "ComplementoEndereco", r.Complemento, "") + tagTexto(false, "Bairro", r.Bairro, "")
                            + tagNumero(false, "Cidade", r.MunicipioTomador, "") + tagTexto(false, "UF", r.UfTomador, "")
                            + (digitos(r.CepTomador) != "" ? "<CEP>" + digitos(r.CepTomador) + "</CEP>" : "") + "</EnderecoTomador>");
                    lista.Append(tagTexto(false, "EmailTomador", r.Email, ""));
                    if (docInterm.Trim() != "")
                        lista.Append("<CPFCNPJIntermediario>" + (r.CnpjIntermediario.Trim() != "" ? "<CNPJ>" + digitos(docInterm) + "</CNPJ>" : "<CPF>" + digitos(docInterm) + "</CPF>")
                            + "</CPFCNPJIntermediario>" + (digitos(r.IMIntermediario) != "" ? "<InscricaoMunicipalIntermediario>" + digitos(r.IMIntermediario) + "</InscricaoMunicipalIntermediario>" : "")
                            + "<ISSRetidoIntermediario>false</ISSRetidoIntermediario>");
                    // Quebra de linha da discriminação em São Paulo: "|".
                    lista.Append(tagTexto(true, "Discriminacao", r.Discriminacao.Replace("\r\n", "|"), ""));
                    lista.Append("</RPS>");
                }
                leitor.Close();

                // A sender of exactly 11 digits goes as CPF; any other length goes as CNPJ.
                string remetente = digitos(CNPJRemetente) != "" ? digitos(CNPJRemetente) : cnpj;
                string pedido = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                    + "<PedidoEnvioLoteRPS xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"" + ns + "\">"
                    + "<Cabecalho Versao=\"" + (v2 ? "2" : "1") + "\" xmlns=\"\">"
                    + "<CPFCNPJRemetente>" + (remetente.Length == 11 ? "<CPF>" + remetente + "</CPF>" : "<CNPJ>" + remetente + "</CNPJ>") + "</CPFCNPJRemetente>"
                    + "<transacao>true</transacao>"
                    + "<dtInicio>" + dtInicio + "</dtInicio><dtFim>" + dtFim + "</dtFim>"
                    + "<QtdRPS>" + qtd.ToString() + "</QtdRPS>"
                    + "<ValorTotalServicos>" + valorTexto(totalServicos) + "</ValorTotalServicos>"
                    + "<ValorTotalDeducoes>" + valorTexto(totalDeducoes) + "</ValorTotalDeducoes>"
                    + "</Cabecalho>"
                    + lista.ToString()
                    + "</PedidoEnvioLoteRPS>";

                // As in the DSF builder, 5300 from Assinar becomes 5800, and any other code passes
                // through with Assinar's output.
                string ret = Assinar(pedido, "", "", nomeCertificado, out resultado, out msgResultado);
                if (resultado == 5300)
                {
                    msgResultado = String.Format(M5800);
                    resultado = 5800;
                }
                return ret;
            }
            catch (Exception ex)
            {
                // Any failure in the loop or signing returns "" with 5805 and the exception text.
                msgResultado = String.Format(M5805, ex.Message);
                resultado = 5805;
            }
            return "";
        }

        #endregion

        #region Chamadas ABRASF (SOAP)

        /// <summary>
        /// Envia cabecalho e dados no envelope SOAP 1.1 do WSDL modelo ABRASF (namespace
        /// http://nfse.abrasf.org.br, elemento nfse:{operacao}Request com nfseCabecMsg e
        /// nfseDadosMsg em CDATA), como os ramos genéricos de EnviaLoteRPS_v2 e
        /// ConsultaNFSeServicoPrestado_v2: endereço https vai por chamaWSHTTPS2 com o certificado
        /// do cliente, http por chamaWSHTTP2. Devolve o texto de outputXML (5000 = WS respondeu).
        /// </summary>
        private string chamaWSAbrasf(string operacao, string cabecalho, string dados, string url, string soapAction, string timeOut,
            X509Certificate2 certificado, string proxy, string usuario, string senha,
            out string SoapMsgTx, out string SoapMsgRx, out int cResultado, out string msgResultado)
        {
            // SoapMsgRx starts empty, so a call that throws still hands "" to extraiRespostaTXT.
            SoapMsgRx = "";
            // cabecalho and dados are placed inside CDATA sections exactly as given, with no
            // escaping. operacao names the wrapper, e.g. "GerarNfse" gives nfse:GerarNfseRequest.
            SoapMsgTx = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">"
                + "<soapenv:Header/><soapenv:Body><nfse:" + operacao + "Request>"
                + "<nfseCabecMsg><![CDATA[" + cabecalho + "]]></nfseCabecMsg>"
                + "<nfseDadosMsg><![CDATA[" + dados + "]]></nfseDadosMsg>"
                + "</nfse:" + operacao + "Request></soapenv:Body></soapenv:Envelope>";
            try
            {
                // The scheme check ignores case and surrounding spaces. An https URL with a
                // certificate goes through chamaWSHTTPS2; plain http, or https with a null
                // certificate, goes through chamaWSHTTP2.
                if (url.Trim().StartsWith("https", StringComparison.OrdinalIgnoreCase) && certificado != null)
                    SoapMsgRx = chamaWSHTTPS2(timeOut, SoapMsgTx, url, soapAction, certificado, proxy, usuario, senha, out cResultado, out msgResultado);
                else
                    SoapMsgRx = chamaWSHTTP2(timeOut, SoapMsgTx, url, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
            }
            catch (Exception ex)
            {
                // An exception from either sender becomes 5020 with its message, and the
                // extraction below still runs on the empty SoapMsgRx.
                msgResultado = String.Format(M5020, ex.Message);
                cResultado = 5020;
            }
            // Empty default-namespace declarations are removed from the response before the text
            // of outputXML is taken out.
            return extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");
        }

        /// <summary>
        /// Municípios dos serviços v1 que não seguem as mensagens ABRASF 1 (São Paulo, Blumenau,
        /// DSF, ISS.NET, GINFES, SimplISS, ISSWeb/SIL): ConsultaSituacaoLoteRPS e GerarNFSe os
        /// recusam com 5602.
        /// </summary>
        private bool naoAbrasf1(string cMunicipio)
        {
            // A code counts as excluded when it equals one of the two codes accepted by geraLoteSP
            // or sits at a position above zero in any of the listed tables.
            return cMunicipio == "3550308" || cMunicipio == "4202404" || TabMunDSF.IndexOf(cMunicipio) > 0 || TabMunDFS.IndexOf(cMunicipio) > 0
                || TabMunISSNET.IndexOf(cMunicipio) > 0 || TabMunGINFES.IndexOf(cMunicipio) > 0 || TabMunGINFES_SJC.IndexOf(cMunicipio) > 0
                || TabMunSimplISS.IndexOf(cMunicipio) > 0 || TabMunISSWeb.IndexOf(cMunicipio) > 0;
        }

        /// <summary>
        /// Namespace das mensagens ABRASF 1 do município, o mesmo que geraRPS/geraLoteRPS usam
        /// para cada família.
        /// </summary>
        private string nsAbrasf1(string cMunicipio)
        {
            // The checks run in order and the first match wins, so 4106902 is settled before any
            // table lookup. 1302603 is kept out of the Abaco branch and moves on to the later
            // checks, and an unmatched code gets the default ABRASF namespace.
            if (cMunicipio == "4106902") return "http://isscuritiba.curitiba.pr.gov.br/iss/nfse.xsd";
            if (TabMunWebISS.IndexOf(cMunicipio) > 0) return "http://www.abrasf.org.br/nfse";
            if (TabMunPortalFacil.IndexOf(cMunicipio) > 0) return "http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd";
            if (TabMunAbaco.IndexOf(cMunicipio) > 0 && cMunicipio != "1302603") return "http://www.e-nfs.com.br";
            if (cMunicipio == "3304557" || cMunicipio == "2927408" || cMunicipio == "2611606" || TabMunTiplan.IndexOf(cMunicipio) > 0
                || TabMunDirecta.IndexOf(cMunicipio) > 0 || TabMunLexom.IndexOf(cMunicipio) > 0)
                return "http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd";
            return "http://www.abrasf.org.br/nfse.xsd";
        }

        /// <summary>Grupo de identificação (Prestador, Tomador...) com CpfCnpj e InscricaoMunicipal; "" sem CNPJ/CPF.</summary>
        private static string identificacao(string elemento, string cnpj, string cpf, string im)
        {
            // The CNPJ wins over the CPF when both are given, each is trimmed, and the IM is added
            // only when it is not empty. With neither document the whole group is dropped, e.g.
            // identificacao("Tomador", "", "", "123") gives "".
            string doc = !String.IsNullOrEmpty(cnpj) ? "<Cnpj>" + cnpj.Trim() + "</Cnpj>" : !String.IsNullOrEmpty(cpf) ? "<Cpf>" + cpf.Trim() + "</Cpf>" : "";
            if (doc == "") return "";
            return "<" + elemento + "><CpfCnpj>" + doc + "</CpfCnpj>"
                + (String.IsNullOrEmpty(im) ? "" : "<InscricaoMunicipal>" + im.Trim() + "</InscricaoMunicipal>") + "</" + elemento + ">";
        }

        #endregion

        #region Serviços v1

        /// <summary>
        /// Consulta a situação de um lote (ConsultarSituacaoLoteRpsEnvio ABRASF 1). WebISS vai pelo
        /// proxy WSWebISS; as demais famílias ABRASF 1 pelo envelope ABRASF (chamaWSAbrasf).
        /// numeroLote e situacao vêm de pegaSituacaoLoteRPS. 5000 = WS respondeu.
        /// </summary>
        public string ConsultaSituacaoLoteRPS(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados,
            out int cResultado, out string msgResultado, string CNPJPrestador, string IMPrestador, string protocolo, out string numeroLote,
            out string situacao, out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca)
        {
            // The out values start empty, so every early return leaves them defined.
            string url, timeOut, servico, soapTx, soapRx;
            bool validaServidor;
            string retorno = "";
            numeroLote = "";
            situacao = "";
            listaMensagemRetorno = "";

            // The order is: municipality, CNPJ presence and validity, license, ABRASF 1 family,
            // URL, certificate. buscaCertNome codes 0 and 1 continue.
            if (String.IsNullOrEmpty(cMunicipio)) { msgResultado = String.Format(M5601); cResultado = 5601; return ""; }
            if (String.IsNullOrEmpty(CNPJPrestador)) { msgResultado = String.Format(M5605); cResultado = 5605; return ""; }
            if (!ValidarCNPJ(CNPJPrestador)) { msgResultado = String.Format(M5606, CNPJPrestador); cResultado = 5606; return ""; }
            cResultado = ValidaLicenca(tipoAmbiente, CNPJPrestador.Trim(), licenca, out msgResultado, "ConsultaSituacaoLoteRPS", true);
            if (cResultado > 0) return "";
            if (naoAbrasf1(cMunicipio)) { msgResultado = String.Format(M5602, cMunicipio); cResultado = 5602; return ""; }
            cResultado = SelURL(cMunicipio, tipoAmbiente, "ConsultaSituacaoLoteRPS", out url, out msgResultado, out timeOut, out servico, out validaServidor);
            if (cResultado > 0) return "";
            X509Certificate2 certificado = new X509Certificate2();
            cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref certificado);
            if (cResultado > 1) return "";

            string ns = nsAbrasf1(cMunicipio);
            // versao only sets versaoDados, with 1.00 when it is empty. The cabecalho versao
            // attribute is always 1.00 here.
            string cabecalho = "<cabecalho xmlns=\"" + ns + "\" versao=\"1.00\"><versaoDados>" + (String.IsNullOrEmpty(versao) ? "1.00" : versao.Trim()) + "</versaoDados></cabecalho>";
            // msgDados is replaced by the request built here, so the caller gets it back through
            // ref. protocolo is trimmed and escaped, and null is read as empty.
            msgDados = "<ConsultarSituacaoLoteRpsEnvio xmlns=\"" + ns + "\"><Prestador><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj>"
                + (String.IsNullOrEmpty(IMPrestador) ? "" : "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>")
                + "</Prestador><Protocolo>" + trataEscape((protocolo ?? "").Trim()) + "</Protocolo></ConsultarSituacaoLoteRpsEnvio>";

            if (TabMunWebISS.IndexOf(cMunicipio) > 0)
            {
                // The WebISS path uses the WSWebISS.NfseServices proxy class with the client
                // certificate. A web proxy is set only when one is given, and credentials only
                // when usuario is set.
                WSWebISS.NfseServices ws = new WSWebISS.NfseServices();
                ws.Url = url;
                ws.ClientCertificates.Add(certificado);
                if (!String.IsNullOrEmpty(proxy))
                {
                    WebProxy wp = new WebProxy(proxy, true);
                    if (!String.IsNullOrEmpty(usuario))
                        wp.Credentials = new NetworkCredential(usuario, senha);
                    ws.Proxy = wp;
                }
                // timeOut from SelURL must be integer text; int.Parse runs before the try below.
                ws.Timeout = int.Parse(timeOut);
                if (!validaServidor)
                    ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                try
                {
                    retorno = ws.ConsultarSituacaoLoteRps(cabecalho, msgDados);
                    // A null or empty reply is reported as 5018 with retorno set to "". Any other
                    // text counts as 5000.
                    if (String.IsNullOrEmpty(retorno))
                    {
                        retorno = "";
                        msgResultado = String.Format(M5018, retorno);
                        cResultado = 5018;
                    }
                    else
                    {
                        msgResultado = String.Format(M5000);
                        cResultado = 5000;
                    }
                }
                catch (TimeoutException e)
                {
                    msgResultado = String.Format(M5015, timeOut, e.Message);
                    cResultado = 5015;
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    msgResultado = String.Format(M5016, e.Message);
                    cResultado = 5016;
                }
                catch (Exception e)
                {
                    // Other failures go to trataConectividade, which supplies both the message and
                    // cResultado.
                    msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
                }
                finally
                {
                    if (!validaServidor)
                        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
                }
            }
            else
            {
                retorno = chamaWSAbrasf("ConsultarSituacaoLoteRps", cabecalho, msgDados, url, "", timeOut, certificado, proxy, usuario, senha,
                    out soapTx, out soapRx, out cResultado, out msgResultado);
            }
            // Both branches leave retorno as the response text or "", and the readers run on it
            // even after an error code.
            numeroLote = pegaSituacaoLoteRPS(retorno, out situacao);
            listaMensagemRetorno = pegaListaMensagemRetorno(retorno);
            return retorno;
        }

        /// <summary>
        /// Envia um GerarNfseEnvio ABRASF 1 já montado e assinado (msgDados) pelo envelope ABRASF.
        /// O CNPJ do prestador (para a licença) vem do próprio msgDados. Devolve o código
        /// (5000 = WS respondeu); msgCabec é o cabeçalho enviado e msgRetWS a resposta.
        /// </summary>
        public int GerarNFSe(string cMunicipio, string nomeCertificado, int tipoAmbiente, out string msgCabec, ref string msgDados,
            out string msgRetWS, out string msgResultado, string proxy, string usuario, string senha, string licenca)
        {
            string url, timeOut, servico, soapTx, soapRx;
            bool validaServidor;
            int cResultado;
            msgCabec = "";
            msgRetWS = "";

            // Codes are returned directly. msgDados must parse as XML (5611 otherwise), contain a
            // Prestador (5612) with a Cnpj inside it (5613), and that CNPJ must be valid (5614).
            if (String.IsNullOrEmpty(cMunicipio)) { msgResultado = String.Format(M5601); return 5601; }
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(msgDados);
            }
            catch (Exception e)
            {
                msgResultado = String.Format(M5611, e.Message);
                return 5611;
            }
            XmlNodeList prestador = doc.GetElementsByTagName("Prestador");
            if (prestador.Count == 0) { msgResultado = String.Format(M5612); return 5612; }
            // Only the first Prestador element and the first Cnpj at any depth under it are read.
            XmlNodeList cnpjs = ((XmlElement)prestador[0]).GetElementsByTagName("Cnpj");
            if (cnpjs.Count == 0) { msgResultado = String.Format(M5613); return 5613; }
            string cnpj = cnpjs[0].InnerText.Trim();
            if (!ValidarCNPJ(cnpj)) { msgResultado = String.Format(M5614, cnpj); return 5614; }
            cResultado = ValidaLicenca(tipoAmbiente, cnpj, licenca, out msgResultado, "GerarNfse", true);
            if (cResultado > 0) return cResultado;
            if (naoAbrasf1(cMunicipio)) { msgResultado = String.Format(M5602, cMunicipio); return 5602; }
            cResultado = SelURL(cMunicipio, tipoAmbiente, "GerarNfse", out url, out msgResultado, out timeOut, out servico, out validaServidor);
            if (cResultado > 0) return cResultado;
            X509Certificate2 certificado = new X509Certificate2();
            cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref certificado);
            if (cResultado > 1) return cResultado;

            // versaoDados is fixed at 1.00 under the family namespace. msgDados is sent unchanged,
            // so any signature it needs must already be in it.
            msgCabec = "<cabecalho xmlns=\"" + nsAbrasf1(cMunicipio) + "\" versao=\"1.00\"><versaoDados>1.00</versaoDados></cabecalho>";
            msgRetWS = chamaWSAbrasf("GerarNfse", msgCabec, msgDados, url, "", timeOut, certificado, proxy, usuario, senha,
                out soapTx, out soapRx, out cResultado, out msgResultado);
            // The code is whatever chamaWSAbrasf set, and msgRetWS holds the text of outputXML, ""
            // when the call failed.
            return cResultado;
        }

        #endregion

        #region Serviços v2

        /// <summary>
        /// Envia o lote síncrono ABRASF 2 (EnviarLoteRpsSincronoEnvio já assinado em msgDados,
        /// p. ex. geraLoteRPS_v2 tipo "S") pela operação RecepcionarLoteRpsSincrono do envelope
        /// ABRASF. 5000 = WS respondeu; as listas vêm dos mesmos leitores de EnviaLoteRPSSincrono20x.
        /// </summary>
        public string EnviaLoteRPSSincrono_v2(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados,
            out int cResultado, out string msgResultado, string CNPJPrestador, out string numeroLote, out string dataRecebimento, out string protocolo,
            out string listaNFSe, out string listaMensagemAlertaRetorno, out string listaMensagemRetorno, out string listaMensagemRetornoLote,
            out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca)
        {
            string url, soapAction, timeOut, metodo;
            bool certFlag;
            // Every out value is cleared first, so each early return leaves them defined.
            numeroLote = ""; dataRecebimento = ""; protocolo = ""; listaNFSe = ""; listaMensagemAlertaRetorno = "";
            listaMensagemRetorno = ""; listaMensagemRetornoLote = ""; SoapMsgTx = ""; SoapMsgRx = "";

            if (String.IsNullOrEmpty(cMunicipio)) { msgResultado = String.Format(M5601); cResultado = 5601; return ""; }
            if (String.IsNullOrEmpty(CNPJPrestador)) { msgResultado = String.Format(M5605); cResultado = 5605; return ""; }
            if (!ValidarCNPJ(CNPJPrestador)) { msgResultado = String.Format(M5606, CNPJPrestador); cResultado = 5606; return ""; }
            cResultado = ValidaLicenca(tipoAmbiente, CNPJPrestador.Trim(), licenca, out msgResultado, "EnviarLoteRPSSincrono", true);
            if (cResultado > 0) return "";
            // SelURL_v2 supplies the URL, the soapAction passed to the HTTP sender and the timeout
            // for this operation.
            cResultado = SelURL_v2(cMunicipio, tipoAmbiente, "RecepcionarLoteRpsSincrono", out url, out soapAction, out msgResultado, out timeOut, out metodo, out certFlag);
            if (cResultado > 0) return "";
            X509Certificate2 certificado = new X509Certificate2();
            cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref certificado);
            if (cResultado > 1) return "";

            // The namespace is fixed to ABRASF 2, and the trimmed versao fills both the versao
            // attribute and versaoDados.
            string cabecalho = "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"" + versao.Trim() + "\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";
            string retorno = chamaWSAbrasf("RecepcionarLoteRpsSincrono", cabecalho, msgDados, url, soapAction, timeOut, certificado, proxy, usuario, senha,
                out SoapMsgTx, out SoapMsgRx, out cResultado, out msgResultado);

            // The readers run even after a failed call, on "" in that case. pegaEnviarLoteRPS
            // returns numeroLote and also fills dataRecebimento and protocolo.
            numeroLote = pegaEnviarLoteRPS(retorno, out dataRecebimento, out protocolo);
            listaNFSe = ExtrairNFSe(retorno);
            listaMensagemAlertaRetorno = pegaListaMensagemAlertaRetorno(retorno);
            listaMensagemRetorno = pegaListaMensagemRetorno_v2(retorno);
            listaMensagemRetornoLote = pegaListaMensagemRetornoLote(retorno);
            return retorno;
        }

        /// <summary>
        /// Consulta as NFS-e de serviços tomados (ConsultarNfseServicoTomadoEnvio ABRASF 2) pelo
        /// envelope ABRASF. Quem consulta é o Consulente (CNPJ ou CPF, validado e usado na
        /// licença, como faz o chamador); os demais são filtros. 5000 = WS respondeu.
        /// </summary>
        public string ConsultaNFSeServicoTomado_v2(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, out string msgDados,
            out int cResultado, out string msgResultado, string CNPJConsulente, string CPFConsulente, string IMConsulente, string CNPJPrestador,
            string CPFPrestador, string IMPrestador, string NumeroNfse, string DataInicialEmissao, string DataFinalEmissao,
            string DataInicialCompetencia, string DataFinalCompetencia, string CNPJTomador, string CPFTomador, string IMTomador,
            string CNPJIntermediario, string CPFIntermediario, string IMIntermediario, string pagina, out string listaNFSe,
            out string proximaPagina, out string listaMensagemRetorno, out string SoapMsgTx, out string SoapMsgRx,
            string proxy, string usuario, string senha, string licenca)
        {
            string url, soapAction, timeOut, infoURL;
            bool certFlag;
            msgDados = ""; listaNFSe = ""; proximaPagina = ""; listaMensagemRetorno = ""; SoapMsgTx = ""; SoapMsgRx = "";

            if (String.IsNullOrEmpty(cMunicipio)) { msgResultado = String.Format(M5601); cResultado = 5601; return ""; }
            // At least one consulente document is required. A CNPJ, when given, is checked with
            // ValidarCNPJ and wins over the CPF as the license key.
            if (String.IsNullOrEmpty(CNPJConsulente) && String.IsNullOrEmpty(CPFConsulente)) { msgResultado = String.Format(M5605); cResultado = 5605; return ""; }
            if (!String.IsNullOrEmpty(CNPJConsulente) && !ValidarCNPJ(CNPJConsulente)) { msgResultado = String.Format(M5606, CNPJConsulente); cResultado = 5606; return ""; }
            string consulente = !String.IsNullOrEmpty(CNPJConsulente) ? CNPJConsulente.Trim() : CPFConsulente.Trim();
            cResultado = ValidaLicenca(tipoAmbiente, consulente, licenca, out msgResultado, "ConsultaNfseServTomado", true);
            if (cResultado > 0) return "";
            cResultado = SelURL_v2(cMunicipio, tipoAmbiente, "ConsultarNfseServicoTomado", out url, out soapAction, out msgResultado, out timeOut, out infoURL, out certFlag);
            if (cResultado > 0) return "";
            X509Certificate2 certificado = new X509Certificate2();
            cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref certificado);
            if (cResultado > 1) return "";

            // Ordem do esquema: Consulente, NumeroNfse ou (período, Prestador, Tomador, Intermediario), Pagina.
            StringBuilder m = new StringBuilder("<ConsultarNfseServicoTomadoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">");
            // The Consulente group is dropped entirely when it has neither CNPJ nor CPF, through
            // identificacao's empty result.
            m.Append(identificacao("Consulente", CNPJConsulente, CPFConsulente, IMConsulente));
            // A NumeroNfse leaves out the period and all party filters, so only Consulente,
            // NumeroNfse and Pagina are sent.
            if (!String.IsNullOrEmpty(NumeroNfse))
                m.Append("<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>");
            else
            {
                // The emission period wins over the competence period, so at most one is sent. A
                // null DataFinal is written as an empty element.
                if (!String.IsNullOrEmpty(DataInicialEmissao))
                    m.Append("<PeriodoEmissao><DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial><DataFinal>" + (DataFinalEmissao ?? "").Trim() + "</DataFinal></PeriodoEmissao>");
                else if (!String.IsNullOrEmpty(DataInicialCompetencia))
                    m.Append("<PeriodoCompetencia><DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial><DataFinal>" + (DataFinalCompetencia ?? "").Trim() + "</DataFinal></PeriodoCompetencia>");
                // Each party group is added only when it has a CNPJ or CPF, so unused filters
                // leave nothing behind.
                m.Append(identificacao("Prestador", CNPJPrestador, CPFPrestador, IMPrestador));
                m.Append(identificacao("Tomador", CNPJTomador, CPFTomador, IMTomador));
                m.Append(identificacao("Intermediario", CNPJIntermediario, CPFIntermediario, IMIntermediario));
            }
            // An empty page asks for page 1.
            m.Append("<Pagina>" + (String.IsNullOrEmpty(pagina) ? "1" : pagina.Trim()) + "</Pagina>");
            m.Append("</ConsultarNfseServicoTomadoEnvio>");
            msgDados = m.ToString();

            string cabecalho = "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"" + versao.Trim() + "\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";
            string retorno = chamaWSAbrasf("ConsultarNfseServicoTomado", cabecalho, msgDados, url, soapAction, timeOut, certificado, proxy, usuario, senha,
                out SoapMsgTx, out SoapMsgRx, out cResultado, out msgResultado);

            // The list readers run on the extracted outputXML text, on "" when the call failed.
            listaNFSe = ExtrairNFSe(retorno);
            proximaPagina = pegaProximaPagina(retorno);
            listaMensagemRetorno = pegaListaMensagemRetorno_v2(retorno);
            return retorno;
        }

        #endregion
    }
}
