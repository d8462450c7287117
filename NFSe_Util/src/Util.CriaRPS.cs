/*
 * Turns fixed-width TXT RPS records into ABRASF RPS XML and checks v2 batch files. Each line is
 * sliced once, by position, into a RegistroRPS. xmlRpsV1 or xmlRpsV2 then walks its fields in
 * schema order, using the shared tag helpers for formatting and the record's Tem* flags to leave
 * out empty groups. The internal wrappers differ only in layout version, XML declaration,
 * namespace, element prefix and which optional values are forced. ValidaLoteRPSTXTv2 builds the
 * same record from each non-blank batch line and collects every length, consistency, numeric, date
 * and code error before returning one result code.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        /// <summary>
        /// Campos de um registro RPS do TXT de largura fixa, lidos nas posições (base 0) usadas por
        /// criaRPS3, criaRPS3AliquotaSJC e ValidaLoteRPSTXT. Layout v1: 3053 posições. Layout v2
        /// (lotes _v2): igual até CodigoMunicipio (2314,7); em 2321 entra o CodigoPais (4) e todos
        /// os campos seguintes andam 4 posições (CNPJ do prestador em 2325, como lê o TECNOS em
        /// geraRPSv2), 3057 posições. Os valores ficam como estão no texto (com brancos e zeros à
        /// esquerda); as funções tag* fazem a formatação.
        /// </summary>
        internal sealed class RegistroRPS
        {
            /// <summary>
            /// Every field is a raw Substring slice, still padded. Value fields are 15 characters
            /// and flags are 1, so comparisons such as RegimeEspecial != " " work on the exact
            /// one-character slice.
            /// </summary>
            internal string Numero, Serie, Tipo, DataEmissao, NaturezaOperacao, RegimeEspecial, OptanteSimples, Incentivador, Status,
                NumeroSubstituido, SerieSubstituido, TipoSubstituido,
                ValorServicos, ValorDeducoes, ValorPis, ValorCofins, ValorInss, ValorIr, ValorCsll, IssRetido, ValorIss, ValorIssRetido,
                OutrasRetencoes, BaseCalculo, Aliquota, ValorLiquido, DescontoIncondicionado, DescontoCondicionado,
                ItemListaServico, CodigoCnae, CodigoTributacao, Discriminacao, CodigoMunicipio, CodigoPais,
                CnpjPrestador, IMPrestador, CpfTomador, CnpjTomador, IMTomador, RazaoTomador,
                Endereco, NumeroEndereco, Complemento, Bairro, MunicipioTomador, UfTomador, CepTomador, Telefone, Email,
                RazaoIntermediario, CpfIntermediario, CnpjIntermediario, IMIntermediario, CodigoObra, Art;

            /// <summary>
            /// The line must hold at least 3053 characters (v1) or 3057 (v2), because Art ends at
            /// 3038 + d + 15. A shorter line makes Substring throw ArgumentOutOfRangeException.
            /// Characters beyond that are ignored.
            /// </summary>
            internal RegistroRPS(string t, bool v2)
            {
                // d is the shift added to every field after CodigoMunicipio. For example,
                // CnpjPrestador starts at 2321 in v1 and at 2321 + 4 = 2325 in v2.
                int d = v2 ? 4 : 0;
                Numero = t.Substring(0, 15); Serie = t.Substring(15, 5); Tipo = t.Substring(20, 1);
                DataEmissao = t.Substring(21, 19); NaturezaOperacao = t.Substring(40, 1); RegimeEspecial = t.Substring(41, 1);
                OptanteSimples = t.Substring(42, 1); Incentivador = t.Substring(43, 1); Status = t.Substring(44, 1);
                NumeroSubstituido = t.Substring(45, 15); SerieSubstituido = t.Substring(60, 5); TipoSubstituido = t.Substring(65, 1);
                ValorServicos = t.Substring(66, 15); ValorDeducoes = t.Substring(81, 15); ValorPis = t.Substring(96, 15);
                ValorCofins = t.Substring(111, 15); ValorInss = t.Substring(126, 15); ValorIr = t.Substring(141, 15);
                ValorCsll = t.Substring(156, 15); IssRetido = t.Substring(171, 1); ValorIss = t.Substring(172, 15);
                ValorIssRetido = t.Substring(187, 15); OutrasRetencoes = t.Substring(202, 15); BaseCalculo = t.Substring(217, 15);
                Aliquota = t.Substring(232, 5); ValorLiquido = t.Substring(237, 15); DescontoIncondicionado = t.Substring(252, 15);
                DescontoCondicionado = t.Substring(267, 15); ItemListaServico = t.Substring(282, 5); CodigoCnae = t.Substring(287, 7);
                CodigoTributacao = t.Substring(294, 20);
                // "||" marca quebra de linha na discriminação, como nos outros montadores.
                Discriminacao = t.Substring(314, 2000).Replace("||", "\r\n");
                CodigoMunicipio = t.Substring(2314, 7);
                // v1 records get an empty CodigoPais. Only xmlRpsV2 writes this field, and
                // xmlRpsV1 never reads it.
                CodigoPais = v2 ? t.Substring(2321, 4) : "";
                CnpjPrestador = t.Substring(2321 + d, 14); IMPrestador = t.Substring(2335 + d, 15);
                CpfTomador = t.Substring(2350 + d, 11); CnpjTomador = t.Substring(2361 + d, 14); IMTomador = t.Substring(2375 + d, 15);
                RazaoTomador = t.Substring(2390 + d, 115); Endereco = t.Substring(2505 + d, 125); NumeroEndereco = t.Substring(2630 + d, 10);
                Complemento = t.Substring(2640 + d, 60); Bairro = t.Substring(2700 + d, 60); MunicipioTomador = t.Substring(2760 + d, 7);
                UfTomador = t.Substring(2767 + d, 2); CepTomador = t.Substring(2769 + d, 8); Telefone = t.Substring(2777 + d, 11);
                Email = t.Substring(2788 + d, 80); RazaoIntermediario = t.Substring(2868 + d, 115); CpfIntermediario = t.Substring(2983 + d, 11);
                CnpjIntermediario = t.Substring(2994 + d, 14); IMIntermediario = t.Substring(3008 + d, 15);
                CodigoObra = t.Substring(3023 + d, 15); Art = t.Substring(3038 + d, 15);
            }

            /// <summary>
            /// All four slices are concatenated and trimmed, so an all-blank group counts as
            /// absent. xmlRpsV1 and xmlRpsV2 emit the intermediary group only when this is true.
            /// </summary>
            internal bool TemIntermediario { get { return (RazaoIntermediario + CpfIntermediario + CnpjIntermediario + IMIntermediario).Trim() != ""; } }
            /// <summary>
            /// When this is false, neither builder writes an Endereco element for the tomador.
            /// </summary>
            internal bool TemEndereco { get { return (Endereco + NumeroEndereco + Complemento + Bairro + MunicipioTomador + UfTomador + CepTomador).Trim() != ""; } }
            /// <summary>
            /// When this is false, neither builder writes a Contato element.
            /// </summary>
            internal bool TemContato { get { return (Telefone + Email).Trim() != ""; } }
        }

        #region ABRASF 1.x (Rps/InfRps)

        /// <summary>
        /// Monta o Rps ABRASF 1.x (InfRps) na ordem do esquema. modo escolhe quais valores
        /// opcionais vão mesmo zerados: 0 nenhum (criaRPS); 1 ValorIss, BaseCalculo, Aliquota e
        /// ValorLiquidoNfse (criaRPS2); 2 todos os do grupo Valores (criaRPSZero); 3 Aliquota
        /// (criaRPS3Aliquota).
        /// </summary>
        private static string xmlRpsV1(RegistroRPS r, string ns, string id, string p, int modo)
        {
            bool todos = modo == 2, iss = modo == 1 || modo == 2, aliq = modo != 0;
            StringBuilder x = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            // ns and id are inserted as raw attribute text, so callers must pass complete
            // attributes such as Id="...". p goes in front of every element name but not the
            // declaration.
            x.Append("<" + p + "Rps " + ns + "><" + p + "InfRps " + id + ">");
            x.Append("<" + p + "IdentificacaoRps>" + tagNumero(true, "Numero", r.Numero, p) + tagTexto(true, "Serie", r.Serie, p)
                + tagNumero(true, "Tipo", r.Tipo, p) + "</" + p + "IdentificacaoRps>");
            x.Append(tagTexto(true, "DataEmissao", r.DataEmissao, p));
            x.Append(tagNumero(true, "NaturezaOperacao", r.NaturezaOperacao, p));
            // The regime is left out when the slice is blank or "0". Any other character is
            // written.
            if (r.RegimeEspecial != " " && r.RegimeEspecial != "0")
                x.Append(tagNumero(false, "RegimeEspecialTributacao", r.RegimeEspecial, p));
            x.Append(tagNumero(true, "OptanteSimplesNacional", r.OptanteSimples, p));
            x.Append(tagNumero(true, "IncentivadorCultural", r.Incentivador, p));
            x.Append(tagNumero(true, "Status", r.Status, p));
            // RpsSubstituido is written when any of its three slices is non-blank. Its inner tags
            // are then all passed as required.
            if ((r.NumeroSubstituido + r.SerieSubstituido + r.TipoSubstituido).Trim() != "")
                x.Append("<" + p + "RpsSubstituido>" + tagNumero(true, "Numero", r.NumeroSubstituido, p) + tagTexto(true, "Serie", r.SerieSubstituido, p)
                    + tagNumero(true, "Tipo", r.TipoSubstituido, p) + "</" + p + "RpsSubstituido>");
            x.Append("<" + p + "Servico><" + p + "Valores>");
            x.Append(tagValor(true, "ValorServicos", r.ValorServicos, p));
            x.Append(tagValor(todos, "ValorDeducoes", r.ValorDeducoes, p));
            x.Append(tagValor(todos, "ValorPis", r.ValorPis, p));
            x.Append(tagValor(todos, "ValorCofins", r.ValorCofins, p));
            x.Append(tagValor(todos, "ValorInss", r.ValorInss, p));
            x.Append(tagValor(todos, "ValorIr", r.ValorIr, p));
            x.Append(tagValor(todos, "ValorCsll", r.ValorCsll, p));
            // IssRetido is written in every modo, between ValorCsll and ValorIss, as the 1.x
            // schema order places it inside Valores.
            x.Append(tagNumero(true, "IssRetido", r.IssRetido, p));
            x.Append(tagValor(iss, "ValorIss", r.ValorIss, p));
            x.Append(tagValor(todos, "ValorIssRetido", r.ValorIssRetido, p));
            x.Append(tagValor(todos, "OutrasRetencoes", r.OutrasRetencoes, p));
            x.Append(tagValor(iss, "BaseCalculo", r.BaseCalculo, p));
            // The 5-character Aliquota slice goes through tagAliquota52 rather than tagValor,
            // unlike the 15-character value fields.
            x.Append(tagAliquota52(aliq, "Aliquota", r.Aliquota, p));
            x.Append(tagValor(iss, "ValorLiquidoNfse", r.ValorLiquido, p));
            x.Append(tagValor(todos, "DescontoIncondicionado", r.DescontoIncondicionado, p));
            x.Append(tagValor(todos, "DescontoCondicionado", r.DescontoCondicionado, p));
            x.Append("</" + p + "Valores>");
            x.Append(tagTexto(true, "ItemListaServico", r.ItemListaServico, p));
            x.Append(tagNumero(false, "CodigoCnae", r.CodigoCnae, p));
            x.Append(tagTexto(false, "CodigoTributacaoMunicipio", r.CodigoTributacao, p));
            // This slice already has "||" turned into line breaks by the record constructor.
            x.Append(tagTexto(true, "Discriminacao", r.Discriminacao, p));
            x.Append(tagNumero(true, "CodigoMunicipio", r.CodigoMunicipio, p));
            x.Append("</" + p + "Servico>");
            // In 1.x the provider is identified only by Cnpj, which is always written. The
            // inscricao is optional.
            x.Append("<" + p + "Prestador>" + tagTexto(true, "Cnpj", r.CnpjPrestador, p) + tagTexto(false, "InscricaoMunicipal", r.IMPrestador, p) + "</" + p + "Prestador>");
            x.Append("<" + p + "Tomador>");
            // Identificação do tomador: CNPJ antes do CPF; só a inscrição municipal também serve.
            string doc = r.CnpjTomador.Trim() != "" ? tagTexto(true, "Cnpj", r.CnpjTomador, p)
                       : r.CpfTomador.Trim() != "" ? tagTexto(true, "Cpf", r.CpfTomador, p) : "";
            // IdentificacaoTomador appears when there is a CNPJ, a CPF or an inscricao. CpfCnpj is
            // nested only when doc is non-empty, so an inscricao alone yields IdentificacaoTomador
            // with just InscricaoMunicipal.
            if (doc != "" || r.IMTomador.Trim() != "")
                x.Append("<" + p + "IdentificacaoTomador>" + (doc != "" ? "<" + p + "CpfCnpj>" + doc + "</" + p + "CpfCnpj>" : "")
                    + tagTexto(false, "InscricaoMunicipal", r.IMTomador, p) + "</" + p + "IdentificacaoTomador>");
            x.Append(tagTexto(false, "RazaoSocial", r.RazaoTomador, p));
            // The address group is all-or-nothing by TemEndereco. Inside it, each tag is optional.
            if (r.TemEndereco)
                x.Append("<" + p + "Endereco>" + tagTexto(false, "Endereco", r.Endereco, p) + tagTexto(false, "Numero", r.NumeroEndereco, p)
                    + tagTexto(false, "Complemento", r.Complemento, p) + tagTexto(false, "Bairro", r.Bairro, p)
                    + tagTexto(false, "CodigoMunicipio", r.MunicipioTomador, p) + tagTexto(false, "Uf", r.UfTomador, p)
                    + tagTexto(false, "Cep", r.CepTomador, p) + "</" + p + "Endereco>");
            if (r.TemContato)
                x.Append("<" + p + "Contato>" + tagTexto(false, "Telefone", r.Telefone, p) + tagTexto(false, "Email", r.Email, p) + "</" + p + "Contato>");
            x.Append("</" + p + "Tomador>");
            // Within the intermediary group, Cnpj is used when its slice is non-blank; otherwise
            // Cpf is written from the CPF slice.
            if (r.TemIntermediario)
                x.Append("<" + p + "IntermediarioServico>" + tagTexto(true, "RazaoSocial", r.RazaoIntermediario, p) + "<" + p + "CpfCnpj>"
                    + (r.CnpjIntermediario.Trim() != "" ? tagTexto(true, "Cnpj", r.CnpjIntermediario, p) : tagTexto(true, "Cpf", r.CpfIntermediario, p))
                    + "</" + p + "CpfCnpj>" + tagTexto(false, "InscricaoMunicipal", r.IMIntermediario, p) + "</" + p + "IntermediarioServico>");
            // ConstrucaoCivil appears if either CodigoObra or Art is filled. Both tags are then
            // passed as required.
            if ((r.CodigoObra + r.Art).Trim() != "")
                x.Append("<" + p + "ConstrucaoCivil>" + tagTexto(true, "CodigoObra", r.CodigoObra, p) + tagTexto(true, "Art", r.Art, p) + "</" + p + "ConstrucaoCivil>");
            x.Append("</" + p + "InfRps></" + p + "Rps>");
            return x.ToString();
        }

        /// <summary>Rps ABRASF 1.x do registro v1, só com os valores informados.</summary>
        internal static string criaRPS(string rpsTxt, string namespaces, string idInfRps, string cMunicipio)
        {
            // Reads the line as layout v1, with no prefix and modo 0. cMunicipio plays no part in
            // the result.
            return xmlRpsV1(new RegistroRPS(rpsTxt, false), namespaces, idInfRps, "", 0);
        }

        /// <summary>Como criaRPS, com ValorIss, BaseCalculo, Aliquota e ValorLiquidoNfse sempre presentes.</summary>
        internal static string criaRPS2(string rpsTxt, string namespaces, string idInfRps, string cMunicipio)
        {
            // Same parsing as criaRPS; only modo 1 changes which zero values are kept.
            return xmlRpsV1(new RegistroRPS(rpsTxt, false), namespaces, idInfRps, "", 1);
        }

        /// <summary>Como criaRPS, com todos os valores do grupo Valores, mesmo zerados.</summary>
        internal static string criaRPSZero(string rpsTxt, string namespaces, string idInfRps, string cMunicipio)
        {
            return xmlRpsV1(new RegistroRPS(rpsTxt, false), namespaces, idInfRps, "", 2);
        }

        /// <summary>
        /// Rps ABRASF 1.x com prefixo nos elementos (GINFES/São José dos Pinhais, "tipos:") e a
        /// Aliquota sempre presente; par de criaRPS3AliquotaSJC com a mesma assinatura.
        /// </summary>
        internal static string criaRPS3Aliquota(string rpsTxt, string ns, string id, string prefix, string cMunicipio)
        {
            // The caller-supplied prefix is applied to every element; modo 3 forces only Aliquota.
            return xmlRpsV1(new RegistroRPS(rpsTxt, false), ns, id, prefix, 3);
        }

        #endregion

        #region ABRASF 2.x (Rps/InfDeclaracaoPrestacaoServico)

        /// <summary>
        /// Monta o Rps ABRASF 2.x (InfDeclaracaoPrestacaoServico) na ordem do esquema 2.02.
        /// DataEmissao e Competencia são datas (dataHora = true as escreve com hora). A posição 40
        /// traz a ExigibilidadeISS (1 a 7); com naturezaV1 ela traz a NaturezaOperacao ABRASF 1
        /// e é convertida. prestadorExtra vai no fim do grupo Prestador.
        /// </summary>
        private static string xmlRpsV2(RegistroRPS r, string declaracao, string ns, string id, bool dataHora, bool naturezaV1, string prestadorExtra)
        {
            // Without hours, only the first 10 characters are kept. An aaaa-mm-ddThh:mm:ss slice
            // becomes aaaa-mm-dd, and that same value is also written as Competencia.
            string data = dataHora ? r.DataEmissao : r.DataEmissao.Substring(0, 10);
            string exig = r.NaturezaOperacao;
            if (naturezaV1)
            {
                // Position mapping from the 1.x code to ExigibilidadeISS: "1"→"1", "2"→"1",
                // "3"→"3", "4"→"5", "5"→"6", "6"→"7". A character outside "123456" passes through
                // unchanged.
                int i = "123456".IndexOf(exig);
                exig = i < 0 ? exig : "113567".Substring(i, 1);
            }
            // The declaration string starts the builder. criaRPSv2 passes an uppercase UTF-8
            // declaration; the TECNOS and SuperNova wrappers pass lowercase utf-8.
            StringBuilder x = new StringBuilder(declaracao);
            x.Append("<Rps " + ns + "><InfDeclaracaoPrestacaoServico " + id + ">");
            // In 2.x an inner Rps element sits inside InfDeclaracaoPrestacaoServico. No prefix is
            // used anywhere in this builder.
            x.Append("<Rps><IdentificacaoRps>" + tagNumero(true, "Numero", r.Numero, "") + tagTexto(true, "Serie", r.Serie, "")
                + tagNumero(true, "Tipo", r.Tipo, "") + "</IdentificacaoRps>");
            x.Append(tagTexto(true, "DataEmissao", data, "") + tagNumero(true, "Status", r.Status, ""));
            if ((r.NumeroSubstituido + r.SerieSubstituido + r.TipoSubstituido).Trim() != "")
                x.Append("<RpsSubstituido>" + tagNumero(true, "Numero", r.NumeroSubstituido, "") + tagTexto(true, "Serie", r.SerieSubstituido, "")
                    + tagNumero(true, "Tipo", r.TipoSubstituido, "") + "</RpsSubstituido>");
            x.Append("</Rps>");
            x.Append(tagTexto(true, "Competencia", data, ""));
            x.Append("<Servico><Valores>");
            // Apart from ValorServicos, every value here is optional. ValorIssRetido, BaseCalculo
            // and ValorLiquido are read from the record but not written in 2.x.
            x.Append(tagValor(true, "ValorServicos", r.ValorServicos, ""));
            x.Append(tagValor(false, "ValorDeducoes", r.ValorDeducoes, ""));
            x.Append(tagValor(false, "ValorPis", r.ValorPis, ""));
            x.Append(tagValor(false, "ValorCofins", r.ValorCofins, ""));
            x.Append(tagValor(false, "ValorInss", r.ValorInss, ""));
            x.Append(tagValor(false, "ValorIr", r.ValorIr, ""));
            x.Append(tagValor(false, "ValorCsll", r.ValorCsll, ""));
            x.Append(tagValor(false, "OutrasRetencoes", r.OutrasRetencoes, ""));
            x.Append(tagValor(false, "ValorIss", r.ValorIss, ""));
            x.Append(tagAliquota52(false, "Aliquota", r.Aliquota, ""));
            x.Append(tagValor(false, "DescontoIncondicionado", r.DescontoIncondicionado, ""));
            x.Append(tagValor(false, "DescontoCondicionado", r.DescontoCondicionado, ""));
            x.Append("</Valores>");
            // Unlike 1.x, IssRetido comes after the Valores group.
            x.Append(tagNumero(true, "IssRetido", r.IssRetido, ""));
            // ISS retido (1): o responsável pela retenção é o tomador (1).
            if (r.IssRetido == "1")
                x.Append("<ResponsavelRetencao>1</ResponsavelRetencao>");
            x.Append(tagTexto(true, "ItemListaServico", r.ItemListaServico, ""));
            x.Append(tagNumero(false, "CodigoCnae", r.CodigoCnae, ""));
            x.Append(tagTexto(false, "CodigoTributacaoMunicipio", r.CodigoTributacao, ""));
            x.Append(tagTexto(true, "Discriminacao", r.Discriminacao, ""));
            x.Append(tagNumero(true, "CodigoMunicipio", r.CodigoMunicipio, ""));
            // CodigoPais is filled only for v2 records. It is written as an optional tag after
            // CodigoMunicipio.
            x.Append(tagNumero(false, "CodigoPais", r.CodigoPais, ""));
            x.Append(tagNumero(true, "ExigibilidadeISS", exig, ""));
            // Exigível ou suspensa (1, 6, 7): incidência no município da prestação.
            if ("167".IndexOf(exig) >= 0)
                x.Append(tagNumero(true, "MunicipioIncidencia", r.CodigoMunicipio, ""));
            x.Append("</Servico>");
            // prestadorExtra is appended as raw XML after InscricaoMunicipal. SuperNova uses it
            // for Senha and FraseSecreta; the other wrappers pass "".
            x.Append("<Prestador>" + cpfCnpj(r.CnpjPrestador, "") + tagTexto(false, "InscricaoMunicipal", r.IMPrestador, "") + prestadorExtra + "</Prestador>");
            string doc = cpfCnpj(r.CnpjTomador, r.CpfTomador);
            // The tomador body is built as a string first, so the whole Tomador element can be
            // dropped when identification, name, address and contact all come out empty.
            string tomador = (doc != "" || r.IMTomador.Trim() != "" ? "<IdentificacaoTomador>" + doc + tagTexto(false, "InscricaoMunicipal", r.IMTomador, "") + "</IdentificacaoTomador>" : "")
                + tagTexto(false, "RazaoSocial", r.RazaoTomador, "")
                + (r.TemEndereco ? "<Endereco>" + tagTexto(false, "Endereco", r.Endereco, "") + tagTexto(false, "Numero", r.NumeroEndereco, "")
                    + tagTexto(false, "Complemento", r.Complemento, "") + tagTexto(false, "Bairro", r.Bairro, "")
                    + tagNumero(false, "CodigoMunicipio", r.MunicipioTomador, "") + tagTexto(false, "Uf", r.UfTomador, "")
                    + tagTexto(false, "Cep", r.CepTomador, "") + "</Endereco>" : "")
                + (r.TemContato ? "<Contato>" + tagTexto(false, "Telefone", r.Telefone, "") + tagTexto(false, "Email", r.Email, "") + "</Contato>" : "");
            if (tomador != "")
                x.Append("<Tomador>" + tomador + "</Tomador>");
            // In 2.x the intermediary's identification comes before RazaoSocial, which is the
            // reverse of the 1.x order.
            if (r.TemIntermediario)
                x.Append("<Intermediario><IdentificacaoIntermediario>" + cpfCnpj(r.CnpjIntermediario, r.CpfIntermediario)
                    + tagTexto(false, "InscricaoMunicipal", r.IMIntermediario, "") + "</IdentificacaoIntermediario>"
                    + tagTexto(true, "RazaoSocial", r.RazaoIntermediario, "") + "</Intermediario>");
            // Here CodigoObra is optional and only Art is passed as required.
            if ((r.CodigoObra + r.Art).Trim() != "")
                x.Append("<ConstrucaoCivil>" + tagTexto(false, "CodigoObra", r.CodigoObra, "") + tagTexto(true, "Art", r.Art, "") + "</ConstrucaoCivil>");
            // In 2.x the regime, Simples and incentive flags close the declaration. The same
            // blank-or-"0" omission applies as in 1.x.
            if (r.RegimeEspecial != " " && r.RegimeEspecial != "0")
                x.Append(tagNumero(false, "RegimeEspecialTributacao", r.RegimeEspecial, ""));
            x.Append(tagNumero(true, "OptanteSimplesNacional", r.OptanteSimples, ""));
            x.Append(tagNumero(true, "IncentivoFiscal", r.Incentivador, ""));
            x.Append("</InfDeclaracaoPrestacaoServico></Rps>");
            return x.ToString();
        }

        /// <summary>
        /// Grupo CpfCnpj: um CNPJ de 14 posições preenchidas vai como Cnpj; senão o CPF informado
        /// (ou o que sobrar do campo de CNPJ) vai como Cpf; "" quando não há nenhum.
        /// </summary>
        private static string cpfCnpj(string cnpj, string cpf)
        {
            // The CNPJ slice is trimmed before its length is checked. Fourteen filled positions
            // give Cnpj. Fewer fall through, so an 11-digit number placed in the CNPJ slice with a
            // blank CPF comes out as Cpf.
            if (cnpj.Trim().Length == 14)
                return "<CpfCnpj>" + tagTexto(true, "Cnpj", cnpj, "") + "</CpfCnpj>";
            string c = cpf.Trim() != "" ? cpf : cnpj;
            return c.Trim() == "" ? "" : "<CpfCnpj>" + tagTexto(true, "Cpf", c, "") + "</CpfCnpj>";
        }

        /// <summary>Rps ABRASF 2.x do registro v2; assinado depois por quem chama.</summary>
        internal static string criaRPSv2(string rpsTxt, string namespaces, string idInfRps, string cMunicipio)
        {
            // Reads the line as layout v2, keeps only the date part and does no code conversion on
            // position 40.
            return xmlRpsV2(new RegistroRPS(rpsTxt, true), "<?xml version=\"1.0\" encoding=\"UTF-8\"?>", namespaces, idInfRps, false, false, "");
        }

        /// <summary>
        /// Rps TECNOS (ABRASF 2, "20.01"): declaração utf-8 minúscula e namespace ABRASF exatamente
        /// como geraRPSv2 os retira depois de assinar, datas com hora e Id = id.
        /// </summary>
        internal static string criaRPSTECNOSv2(string rpsTxt, string id)
        {
            // Passes dataHora = true, so DataEmissao and Competencia keep the full 19-character
            // date and time. id is wrapped into an Id attribute here.
            return xmlRpsV2(new RegistroRPS(rpsTxt, true), "<?xml version=\"1.0\" encoding=\"utf-8\"?>",
                "xmlns=\"http://www.abrasf.org.br/nfse.xsd\"", "Id=\"" + id + "\"", true, false, "");
        }

        /// <summary>
        /// Rps SuperNova (ABRASF 2, sem XML-DSig): a autenticação vai no Prestador, com Senha e
        /// FraseSecreta, como nas consultas SuperNova. ambiente é a versão de status pedida pelo
        /// tipo de lote ("1" = a posição 40 traz a NaturezaOperacao ABRASF 1, convertida em
        /// ExigibilidadeISS; "2" = já traz a ExigibilidadeISS).
        /// </summary>
        internal static string criaRPSSuperNovaV2(string rpsTxt, string id, string ambiente, string senha, string fraseSecreta)
        {
            // id is passed raw, so it must already be attribute text. Only an ambiente of exactly
            // "1" turns on the conversion; any other value keeps position 40 as written.
            return xmlRpsV2(new RegistroRPS(rpsTxt, true), "<?xml version=\"1.0\" encoding=\"utf-8\"?>",
                "xmlns=\"http://www.abrasf.org.br/nfse.xsd\"", id, false, ambiente == "1",
                tagTexto(true, "Senha", senha, "") + tagTexto(true, "FraseSecreta", fraseSecreta, ""));
        }

        #endregion

        /// <summary>
        /// Valida o lote TXT no layout v2 (mesma assinatura e códigos de ValidaLoteRPSTXT): cada
        /// linha tem 3057 posições; CNPJ (2326,14) e inscrição municipal (2340,15) do prestador
        /// iguais em todas; campos numéricos numéricos; data aaaa-mm-ddThh:mm:ss. 0 = ok, com CNPJ,
        /// inscrição e quantidade de RPS; 5806 com a lista em erros; falha inesperada = 5807.
        /// </summary>
        internal static int ValidaLoteRPSTXTv2(string _LoteRPS, string cMunicipio, out string _CNPJ, out string _IM, out int _qRPS, out string msgResultado, out string _msgErro)
        {
            // The out values are set before the try, so the exception path also returns them
            // initialised.
            int registro = 0;
            _CNPJ = "";
            _IM = "";
            _qRPS = 0;
            _msgErro = "";
            StringBuilder erros = new StringBuilder();
            try
            {
                // ReadLine splits on \r\n, \n or \r, so batches with any of these line endings are
                // read the same way.
                StringReader leitor = new StringReader(_LoteRPS);
                string linha;
                while ((linha = leitor.ReadLine()) != null)
                {
                    // Blank lines are skipped before registro is incremented. Record numbers in
                    // messages therefore count only non-blank lines.
                    if (linha.Trim() == "")
                        continue;
                    registro++;
                    // The length must be exactly 3057, so both shorter and longer lines are
                    // rejected. The continue skips every other check, which keeps the RegistroRPS
                    // constructor from running on a line of the wrong size.
                    if (linha.Length != 3057)
                    {
                        erros.AppendLine("Erro: Registro " + registro.ToString() + " com tamanho inválido <> 3057 => tamanho : " + linha.Length.ToString());
                        continue;
                    }
                    RegistroRPS r = new RegistroRPS(linha, true);
                    // The first non-blank line sets the reference CNPJ and inscricao, trimmed.
                    // Every later record is compared against them.
                    if (registro == 1)
                    {
                        _CNPJ = r.CnpjPrestador.Trim();
                        _IM = r.IMPrestador.Trim();
                    }
                    else
                    {
                        if (_CNPJ != r.CnpjPrestador.Trim())
                            erros.AppendLine("Erro: Registro " + registro.ToString() + " o CNPJ Prestador (2326,14) [" + r.CnpjPrestador.Trim() + "] diverge do CNPJ do 1º Registro : " + _CNPJ);
                        if (_IM != r.IMPrestador.Trim())
                            erros.AppendLine("Erro: Registro " + registro.ToString() + " a Inscrição Municipal do Prestador (2340,15) [" + r.IMPrestador.Trim() + "] diverge da Inscrição Municipal do 1º Registro : " + _IM);
                    }
                    // (campo, posição base 1, valor): devem ser números; os opcionais só quando preenchidos.
                    string[,] numeros = {
                        { "Numero do RPS", "1,15", r.Numero }, { "Valor do Serviço", "67,15", r.ValorServicos },
                        { "Valor das Deduções", "82,15", r.ValorDeducoes }, { "Valor do PIS", "97,15", r.ValorPis },
                        { "Valor do COFINS", "112,15", r.ValorCofins }, { "Valor do INSS", "127,15", r.ValorInss },
                        { "Valor do IR", "142,15", r.ValorIr }, { "Valor do CSLL", "157,15", r.ValorCsll },
                        { "Valor do ISS", "173,15", r.ValorIss }, { "Valor do ISS Retido", "188,15", r.ValorIssRetido },
                        { "Valor das Outras Retenções", "203,15", r.OutrasRetencoes }, { "Valor da Base de Cálculo", "218,15", r.BaseCalculo },
                        { "Valor da Alíquota", "233,5", r.Aliquota }, { "Valor Líquido NFSE", "238,15", r.ValorLiquido },
                        { "Valor do desconto incondicionado", "253,15", r.DescontoIncondicionado }, { "Valor do desconto condicionado", "268,15", r.DescontoCondicionado },
                        { "Código do Município", "2315,7", r.CodigoMunicipio } };
                    string[,] opcionais = {
                        { "Numero do RPS Substituído", "46,15", r.NumeroSubstituido }, { "Código do CNAE", "288,7", r.CodigoCnae },
                        { "Código do País", "2322,4", r.CodigoPais }, { "Código do Município do Tomador", "2765,7", r.MunicipioTomador } };
                    string msg;
                    long valor;
                    // Each failing field adds its own line, using the message from notNum when
                    // notNum returns true.
                    for (int i = 0; i < numeros.GetLength(0); i++)
                        if (notNum(registro, numeros[i, 0] + " (" + numeros[i, 1] + ")", numeros[i, 2], out msg, out valor))
                            erros.AppendLine(msg);
                    // Optional numeric fields are checked only when their slice is non-blank.
                    for (int i = 0; i < opcionais.GetLength(0); i++)
                        if (opcionais[i, 2].Trim() != "" && notNum(registro, opcionais[i, 0] + " (" + opcionais[i, 1] + ")", opcionais[i, 2], out msg, out valor))
                            erros.AppendLine(msg);
                    DateTime dataEmissao;
                    // The exact format plus the 19-character slice means any trailing space or
                    // missing seconds fails. A parsed year below 2009 is also rejected.
                    if (!DateTime.TryParseExact(r.DataEmissao, "yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dataEmissao) || dataEmissao.Year < 2009)
                        erros.AppendLine("Erro: Registro " + registro.ToString() + " a Data de Emissão (22,19) [" + r.DataEmissao + "] é inválida (aaaa-mm-ddThh:mm:ss, ano >= 2009) !");
                    // (campo, posição, valor, valores aceitos)
                    string[,] codigos = {
                        { "o tipo do RPS", "21,1", r.Tipo, "123" }, { "a Exigibilidade do ISS", "41,1", r.NaturezaOperacao, "1234567" },
                        { "o código do Regime Especial de Tributação", "42,1", r.RegimeEspecial, " 0123456" },
                        { "o indicador de Optante Simples Nacional", "43,1", r.OptanteSimples, "12" },
                        { "o indicador de Incentivo Fiscal", "44,1", r.Incentivador, "12" }, { "o Status do RPS", "45,1", r.Status, "12" },
                        { "o indicador de ISS Retido", "172,1", r.IssRetido, "12" } };
                    // Each value is a single character, so IndexOf checks membership in the
                    // accepted list. A blank passes only for the regime, whose list starts with a
                    // space.
                    for (int i = 0; i < codigos.GetLength(0); i++)
                        if (codigos[i, 3].IndexOf(codigos[i, 2]) == -1)
                            erros.AppendLine("Erro: Registro " + registro.ToString() + " " + codigos[i, 0] + " (" + codigos[i, 1] + ") [" + codigos[i, 2].Trim() + "] é inválido !");
                    // The substituted RPS type is checked only when a substituted number is
                    // present.
                    if (r.NumeroSubstituido.Trim() != "" && "123".IndexOf(r.TipoSubstituido) == -1)
                        erros.AppendLine("Erro: Registro " + registro.ToString() + " o tipo do RPS Substituído (66,1) [" + r.TipoSubstituido.Trim() + "] é inválido !");
                    // These three text fields are required: an all-blank slice adds an error even
                    // though it passes the length check.
                    if (r.ItemListaServico.Trim() == "")
                        erros.AppendLine("Erro: Registro " + registro.ToString() + " o código do Item da Lista de Serviço (283,5) [] é inválido !");
                    if (r.Discriminacao.Trim() == "")
                        erros.AppendLine("Erro: Registro " + registro.ToString() + " a Discriminação do Serviço (315,2000) [] é inválida !");
                    if (r.CnpjPrestador.Trim() == "")
                        erros.AppendLine("Erro: Registro " + registro.ToString() + " o CNPJ Prestador (2326,14) não foi informado !");
                }
                // _qRPS counts every non-blank line, including those rejected for length, so it
                // can exceed the number of usable records.
                leitor.Close();
                _qRPS = registro;
                // 0 is returned only when no error line was added for any record.
                if (erros.Length == 0)
                {
                    msgResultado = "loteRPS OK!";
                    return 0;
                }
                // All messages, one per line, go to _msgErro. msgResultado only carries the fixed
                // M5806 text.
                _msgErro = erros.ToString();
                msgResultado = String.Format(M5806);
                return Convert.ToInt32(TabERRO.erNFSeRPSValidacao);
            }
            catch (Exception e)
            {
                // Any exception leaves _qRPS at 0 and _msgErro empty, but _CNPJ and _IM may
                // already hold the first record's values.
                msgResultado = String.Format(M5807, e.Message);
                return Convert.ToInt32(TabERRO.erNFSeFalhaTratXMLRetWS);
            }
        }
    }
}
