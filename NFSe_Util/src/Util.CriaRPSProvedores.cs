/*
 * Turns one fixed-width RPS text record into an RPS XML string, in one of three variants, and adds
 * two helpers: one reads a tax id from a certificate and one maps connection error messages to
 * numeric codes. Each builder reads every field at an absolute character offset in the same record
 * string, so all three share one layout, and a record shorter than 3053 characters makes Substring
 * throw ArgumentOutOfRangeException. Each builder appends elements one by one to a StringBuilder
 * through the class's tagNumero, tagTexto, tagValor and aliquota helpers. An optional group is
 * written only when its whole source span is not blank. The variants differ in prefixing, root
 * attributes, which values are passed true and a few tag names and field splits; every method is
 * static and they share no state.
 */
using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Media;
using System.Text;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.EnterpriseServices;

namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        // <summary>
        /// criaRPS3AliquotaSJC
        /// </summary>
        ///
        internal static String criaRPS3AliquotaSJC(String _RPSTXT, String _namespace, String _Id, String _prefix, String cMun)
        {
            // Builds the prefixed variant. _prefix goes before every element name, and _namespace
            // and _Id are spliced verbatim into the Rps and InfRps opening tags, so they must
            // already be full attribute text or empty. Fields come from fixed offsets, and the
            // last one read ends at offset 3053.
            StringBuilder sXmlRPS = new StringBuilder();

            sXmlRPS.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
            sXmlRPS.Append(@"<" + _prefix + "Rps " + _namespace + ">");
            sXmlRPS.Append(@"<" + _prefix + "InfRps " + _Id + ">");
            sXmlRPS.Append(@"<" + _prefix + "IdentificacaoRps>");
            // Identification takes offsets 0 to 20: a 15-char number, a 5-char series and a 1-char
            // type. The 19-char DataEmissao then starts at 21.
            sXmlRPS.Append(tagNumero(true, "Numero", _RPSTXT.Substring(0, 15), _prefix));
            sXmlRPS.Append(tagTexto(true, "Serie", _RPSTXT.Substring(15, 5), _prefix));
            sXmlRPS.Append(tagNumero(true, "Tipo", _RPSTXT.Substring(20, 1), _prefix));
            sXmlRPS.Append(@"</" + _prefix + "IdentificacaoRps>");
            sXmlRPS.Append(tagTexto(true, "DataEmissao", _RPSTXT.Substring(21, 19), _prefix));
            // Single-char flags sit in sequence: nature 40, special regime 41, Simples 42,
            // cultural incentive 43, status 44.
            sXmlRPS.Append(tagNumero(true, "NaturezaOperacao", _RPSTXT.Substring(40, 1), _prefix));
            // The special regime code is written only when it is neither a space nor "0", so
            // either of those values leaves the element out.
            if (_RPSTXT.Substring(41, 1) != " " && _RPSTXT.Substring(41, 1) != "0")
            {
                sXmlRPS.Append(tagNumero(false, "RegimeEspecialTributacao", _RPSTXT.Substring(41, 1), _prefix));
            }
            sXmlRPS.Append(tagNumero(true, "OptanteSimplesNacional", _RPSTXT.Substring(42, 1), _prefix));
            sXmlRPS.Append(tagNumero(true, "IncentivadorCultural", _RPSTXT.Substring(43, 1), _prefix));
            sXmlRPS.Append(tagNumero(true, "Status", _RPSTXT.Substring(44, 1), _prefix));
            // The 21-char span 45 to 65 holds exactly the substituted number (15), series (5) and
            // type (1). When it is all blank, no RpsSubstituido group is written.
            if (_RPSTXT.Substring(45, 21).Trim() != "")
            {
                sXmlRPS.Append(@"<" + _prefix + "RpsSubstituido>");
                sXmlRPS.Append(tagNumero(true, "Numero", _RPSTXT.Substring(45, 15), _prefix));
                sXmlRPS.Append(tagTexto(true, "Serie", _RPSTXT.Substring(60, 5), _prefix));
                sXmlRPS.Append(tagNumero(true, "Tipo", _RPSTXT.Substring(65, 1), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "RpsSubstituido>");
            }
            sXmlRPS.Append(@"<" + _prefix + "Servico>");
            sXmlRPS.Append(@"<" + _prefix + "Valores>");
            // Money fields are 15 chars each from offset 66 on, so ValorDeducoes starts at 66+15 =
            // 81 and ValorPis at 96. The run breaks at 171 for the one-char IssRetido flag, so
            // ValorIss starts at 172.
            sXmlRPS.Append(tagValor(true, "ValorServicos", _RPSTXT.Substring(66, 15), _prefix));
            sXmlRPS.Append(tagValor(false, "ValorDeducoes", _RPSTXT.Substring(81, 15), _prefix));
            sXmlRPS.Append(tagValor(false, "ValorPis", _RPSTXT.Substring(96, 15), _prefix));
            sXmlRPS.Append(tagValor(false, "ValorCofins", _RPSTXT.Substring(111, 15), _prefix));
            sXmlRPS.Append(tagValor(false, "ValorInss", _RPSTXT.Substring(126, 15), _prefix));
            sXmlRPS.Append(tagValor(false, "ValorIr", _RPSTXT.Substring(141, 15), _prefix));
            sXmlRPS.Append(tagValor(false, "ValorCsll", _RPSTXT.Substring(156, 15), _prefix));
            sXmlRPS.Append(tagNumero(true, "IssRetido", _RPSTXT.Substring(171, 1), _prefix));
            sXmlRPS.Append(tagValor(true, "ValorIss", _RPSTXT.Substring(172, 15), _prefix));
            sXmlRPS.Append(tagValor(false, "ValorIssRetido", _RPSTXT.Substring(187, 15), _prefix));
            sXmlRPS.Append(tagValor(false, "OutrasRetencoes", _RPSTXT.Substring(202, 15), _prefix));
            sXmlRPS.Append(tagValor(false, "BaseCalculo", _RPSTXT.Substring(217, 15), _prefix));
            // Aliquota is only 5 chars, at 232, and goes through tagAliquota52. The 15-char values
            // resume at 237.
            sXmlRPS.Append(tagAliquota52(false, "Aliquota", _RPSTXT.Substring(232, 5), _prefix));
            sXmlRPS.Append(tagValor(false, "ValorLiquidoNfse", _RPSTXT.Substring(237, 15), _prefix));
            sXmlRPS.Append(tagValor(false, "DescontoIncondicionado", _RPSTXT.Substring(252, 15), _prefix));
            sXmlRPS.Append(tagValor(false, "DescontoCondicionado", _RPSTXT.Substring(267, 15), _prefix));
            sXmlRPS.Append(@"</" + _prefix + "Valores>");
            // The service item takes 5 chars at 282, CNAE 7 at 287 and the municipal tax code 20
            // at 294.
            sXmlRPS.Append(tagTexto(true, "ItemListaServico", _RPSTXT.Substring(282, 5), _prefix));
            sXmlRPS.Append(tagNumero(false, "CodigoCnae", _RPSTXT.Substring(287, 7), _prefix));
            sXmlRPS.Append(tagTexto(false, "CodigoTributacaoMunicipio", _RPSTXT.Substring(294, 20), _prefix));
            // Description is a 2000-char block at 314. Each "||" becomes CR LF, so a line break
            // can travel inside a single-line record. The next field starts at 314+2000 = 2314.
            sXmlRPS.Append(tagTexto(true, "Discriminacao", _RPSTXT.Substring(314, 2000).Replace(@"||", "" + (char)13 + (char)10 + ""), _prefix));
            sXmlRPS.Append(tagNumero(true, "CodigoMunicipio", _RPSTXT.Substring(2314, 7), _prefix));
            sXmlRPS.Append(@"</" + _prefix + "Servico>");
            sXmlRPS.Append(@"<" + _prefix + "Prestador>");
            // Provider Cnpj is 14 chars at 2321 and its InscricaoMunicipal 15 at 2335, ending at
            // 2350, where the taker Cpf begins.
            sXmlRPS.Append(tagTexto(true, "Cnpj", _RPSTXT.Substring(2321, 14), _prefix));
            sXmlRPS.Append(tagTexto(false, "InscricaoMunicipal", _RPSTXT.Substring(2335, 15), _prefix));
            sXmlRPS.Append(@"</" + _prefix + "Prestador>");
            // The Tomador element is always written, even when every taker field is blank.
            sXmlRPS.Append(@"<" + _prefix + "Tomador>");
            // Taker identification uses the first non-blank of three: Cnpj (2361, 14), then Cpf
            // (2350, 11), then InscricaoMunicipal alone (2375, 15). If Cnpj and Cpf are both
            // filled, only Cnpj is written. If all three are blank, no IdentificacaoTomador
            // appears.
            if (_RPSTXT.Substring(2361, 14).Trim() != "")
            {
                sXmlRPS.Append(@"<" + _prefix + "IdentificacaoTomador>");
                sXmlRPS.Append(@"<" + _prefix + "CpfCnpj>");
                sXmlRPS.Append(tagTexto(true, "Cnpj", _RPSTXT.Substring(2361, 14), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "CpfCnpj>");
                sXmlRPS.Append(tagTexto(false, "InscricaoMunicipal", _RPSTXT.Substring(2375, 15), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "IdentificacaoTomador>");
            }
            else if (_RPSTXT.Substring(2350, 11).Trim() != "")
            {
                sXmlRPS.Append(@"<" + _prefix + "IdentificacaoTomador>");
                sXmlRPS.Append(@"<" + _prefix + "CpfCnpj>");
                sXmlRPS.Append(tagTexto(true, "Cpf", _RPSTXT.Substring(2350, 11), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "CpfCnpj>");
                sXmlRPS.Append(tagTexto(false, "InscricaoMunicipal", _RPSTXT.Substring(2375, 15), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "IdentificacaoTomador>");
            }
            else if (_RPSTXT.Substring(2375, 15).Trim() != "")
            {
                sXmlRPS.Append(@"<" + _prefix + "IdentificacaoTomador>");
                sXmlRPS.Append(tagTexto(false, "InscricaoMunicipal", _RPSTXT.Substring(2375, 15), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "IdentificacaoTomador>");
            }
            // The taker name is 115 chars at 2390 and is written whether or not any identification
            // was found.
            sXmlRPS.Append(tagTexto(false, "RazaoSocial", _RPSTXT.Substring(2390, 115), _prefix));
            // The 272-char span at 2505 covers exactly the seven address fields
            // (125+10+60+60+7+2+8), so Endereco appears when any one of them holds text.
            if (_RPSTXT.Substring(2505, 272).Trim() != "")
            {
                sXmlRPS.Append(@"<" + _prefix + "Endereco>");
                sXmlRPS.Append(tagTexto(false, "Endereco", _RPSTXT.Substring(2505, 125), _prefix));
                sXmlRPS.Append(tagTexto(false, "Numero", _RPSTXT.Substring(2630, 10), _prefix));
                sXmlRPS.Append(tagTexto(false, "Complemento", _RPSTXT.Substring(2640, 60), _prefix));
                sXmlRPS.Append(tagTexto(false, "Bairro", _RPSTXT.Substring(2700, 60), _prefix));
                sXmlRPS.Append(tagTexto(false, "CodigoMunicipio", _RPSTXT.Substring(2760, 7), _prefix));
                sXmlRPS.Append(tagTexto(false, "Uf", _RPSTXT.Substring(2767, 2), _prefix));
                sXmlRPS.Append(tagTexto(false, "Cep", _RPSTXT.Substring(2769, 8), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "Endereco>");
            }
            // Contato covers the phone (11) and email (80) fields: 2777+91 = 2868, where the
            // intermediary starts.
            if (_RPSTXT.Substring(2777, 91).Trim() != "")
            {
                sXmlRPS.Append(@"<" + _prefix + "Contato>");
                sXmlRPS.Append(tagTexto(false, "Telefone", _RPSTXT.Substring(2777, 11), _prefix));
                sXmlRPS.Append(tagTexto(false, "Email", _RPSTXT.Substring(2788, 80), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "Contato>");
            }
            sXmlRPS.Append(@"</" + _prefix + "Tomador>");
            // The intermediary span 2868 to 3022 covers the name (115), Cpf (11 at 2983), Cnpj (14
            // at 2994) and InscricaoMunicipal (15 at 3008). It is tested as a whole.
            if (_RPSTXT.Substring(2868, 155).Trim() != "")
            {
                sXmlRPS.Append(@"<" + _prefix + "IntermediarioServico>");
                sXmlRPS.Append(tagTexto(true, "RazaoSocial", _RPSTXT.Substring(2868, 115), _prefix));
                sXmlRPS.Append(@"<" + _prefix + "CpfCnpj>");
                // Cnpj is preferred. When it is blank, the Cpf tag is written from 2983 whether or
                // not that field holds text.
                if (_RPSTXT.Substring(2994, 14).Trim() != "")
                {
                    sXmlRPS.Append(tagTexto(true, "Cnpj", _RPSTXT.Substring(2994, 14), _prefix));
                }
                else
                {
                    sXmlRPS.Append(tagTexto(true, "Cpf", _RPSTXT.Substring(2983, 11), _prefix));
                }
                sXmlRPS.Append(@"</" + _prefix + "CpfCnpj>");
                sXmlRPS.Append(tagTexto(false, "InscricaoMunicipal", _RPSTXT.Substring(3008, 15), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "IntermediarioServico>");
            }
            // The construction group takes two 15-char codes at 3023 and 3038. Its end at 3053
            // sets the minimum record length for every builder here.
            if (_RPSTXT.Substring(3023, 30).Trim() != "")
            {
                sXmlRPS.Append(@"<" + _prefix + "ConstrucaoCivil>");
                sXmlRPS.Append(tagTexto(true, "CodigoObra", _RPSTXT.Substring(3023, 15), _prefix));
                sXmlRPS.Append(tagTexto(true, "Art", _RPSTXT.Substring(3038, 15), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "ConstrucaoCivil>");
            }
            sXmlRPS.Append(@"</" + _prefix + "InfRps>");
            sXmlRPS.Append(@"</" + _prefix + "Rps>");

            // Only text is returned; nothing in this method parses or validates the XML it built.
            return sXmlRPS.ToString();
        }

        // <summary>
        /// criaRPS_ISSNT
        /// </summary>
        ///
        internal static String criaRPS_ISSNT(String _RPSTXT, String _prefix)
        {
            // Same record layout as criaRPS3AliquotaSJC, but with no namespace or Id attribute,
            // Serie written through tagNumero, more values passed true and Aliquota going through
            // tagAliquotaISSNET.
            StringBuilder sXmlRPS = new StringBuilder();

            sXmlRPS.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
            sXmlRPS.Append(@"<" + _prefix + "Rps>");
            sXmlRPS.Append(@"<" + _prefix + "InfRps>");
            sXmlRPS.Append(@"<" + _prefix + "IdentificacaoRps>");
            sXmlRPS.Append(tagNumero(true, "Numero", _RPSTXT.Substring(0, 15), _prefix));
            // Both series fields, here and in RpsSubstituido, go through tagNumero rather than
            // tagTexto.
            sXmlRPS.Append(tagNumero(true, "Serie", _RPSTXT.Substring(15, 5), _prefix));
            sXmlRPS.Append(tagNumero(true, "Tipo", _RPSTXT.Substring(20, 1), _prefix));
            sXmlRPS.Append(@"</" + _prefix + "IdentificacaoRps>");
            sXmlRPS.Append(tagTexto(true, "DataEmissao", _RPSTXT.Substring(21, 19), _prefix));
            sXmlRPS.Append(tagNumero(true, "NaturezaOperacao", _RPSTXT.Substring(40, 1), _prefix));
            if (_RPSTXT.Substring(41, 1) != " " && _RPSTXT.Substring(41, 1) != "0")
            {
                sXmlRPS.Append(tagNumero(false, "RegimeEspecialTributacao", _RPSTXT.Substring(41, 1), _prefix));
            }
            sXmlRPS.Append(tagNumero(true, "OptanteSimplesNacional", _RPSTXT.Substring(42, 1), _prefix));
            sXmlRPS.Append(tagNumero(true, "IncentivadorCultural", _RPSTXT.Substring(43, 1), _prefix));
            sXmlRPS.Append(tagNumero(true, "Status", _RPSTXT.Substring(44, 1), _prefix));
            if (_RPSTXT.Substring(45, 21).Trim() != "")
            {
                sXmlRPS.Append(@"<" + _prefix + "RpsSubstituido>");
                sXmlRPS.Append(tagNumero(true, "Numero", _RPSTXT.Substring(45, 15), _prefix));
                sXmlRPS.Append(tagNumero(true, "Serie", _RPSTXT.Substring(60, 5), _prefix));
                sXmlRPS.Append(tagNumero(true, "Tipo", _RPSTXT.Substring(65, 1), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "RpsSubstituido>");
            }
            sXmlRPS.Append(@"<" + _prefix + "Servico>");
            sXmlRPS.Append(@"<" + _prefix + "Valores>");
            sXmlRPS.Append(tagValor(true, "ValorServicos", _RPSTXT.Substring(66, 15), _prefix));
            sXmlRPS.Append(tagValor(false, "ValorDeducoes", _RPSTXT.Substring(81, 15), _prefix));
            sXmlRPS.Append(tagValor(false, "ValorPis", _RPSTXT.Substring(96, 15), _prefix));
            sXmlRPS.Append(tagValor(false, "ValorCofins", _RPSTXT.Substring(111, 15), _prefix));
            sXmlRPS.Append(tagValor(false, "ValorInss", _RPSTXT.Substring(126, 15), _prefix));
            sXmlRPS.Append(tagValor(false, "ValorIr", _RPSTXT.Substring(141, 15), _prefix));
            sXmlRPS.Append(tagValor(false, "ValorCsll", _RPSTXT.Substring(156, 15), _prefix));
            sXmlRPS.Append(tagNumero(true, "IssRetido", _RPSTXT.Substring(171, 1), _prefix));
            // Only one ISS amount is written, and IssRetido picks it. A "2" sends ValorIss from
            // 172; any other value, including a blank, sends ValorIssRetido from 187 instead.
            if (_RPSTXT.Substring(171, 1) == "2")
            {
                sXmlRPS.Append(tagValor(true, "ValorIss", _RPSTXT.Substring(172, 15), _prefix));
            }
            else
            {
                sXmlRPS.Append(tagValor(true, "ValorIssRetido", _RPSTXT.Substring(187, 15), _prefix));
            }
            sXmlRPS.Append(tagValor(false, "OutrasRetencoes", _RPSTXT.Substring(202, 15), _prefix));
            // BaseCalculo, Aliquota, ValorLiquidoNfse and both discounts are passed true here,
            // whereas the other two builders pass false.
            sXmlRPS.Append(tagValor(true, "BaseCalculo", _RPSTXT.Substring(217, 15), _prefix));
            sXmlRPS.Append(tagAliquotaISSNET(true, "Aliquota", _RPSTXT.Substring(232, 5), _prefix));
            sXmlRPS.Append(tagValor(true, "ValorLiquidoNfse", _RPSTXT.Substring(237, 15), _prefix));
            sXmlRPS.Append(tagValor(true, "DescontoIncondicionado", _RPSTXT.Substring(252, 15), _prefix));
            sXmlRPS.Append(tagValor(true, "DescontoCondicionado", _RPSTXT.Substring(267, 15), _prefix));
            sXmlRPS.Append(@"</" + _prefix + "Valores>");
            // The 12 chars at 282 to 293 are split 4 + 8 here (ItemListaServico 282 to 285,
            // CodigoCnae 286 to 293), not 5 + 7 as in the other builders, so one record yields
            // different values for each field.
            sXmlRPS.Append(tagTexto(true, "ItemListaServico", _RPSTXT.Substring(282, 4), _prefix));
            sXmlRPS.Append(tagNumero(false, "CodigoCnae", _RPSTXT.Substring(286, 8), _prefix));
            sXmlRPS.Append(tagTexto(false, "CodigoTributacaoMunicipio", _RPSTXT.Substring(294, 20), _prefix));
            // Discriminacao is passed false here; its CR LF replacement of "||" matches the other
            // builders.
            sXmlRPS.Append(tagTexto(false, "Discriminacao", _RPSTXT.Substring(314, 2000).Replace(@"||", "" + (char)13 + (char)10 + ""), _prefix));
            // The municipality code at 2314 is written under the name MunicipioPrestacaoServico.
            sXmlRPS.Append(tagNumero(false, "MunicipioPrestacaoServico", _RPSTXT.Substring(2314, 7), _prefix));
            sXmlRPS.Append(@"</" + _prefix + "Servico>");

            sXmlRPS.Append(@"<" + _prefix + "Prestador>");
            sXmlRPS.Append(@"<" + _prefix + "CpfCnpj>");
            // The trimmed length of the 14-char provider id picks the tag. Fourteen non-space
            // chars give Cnpj, written as read. Anything shorter, such as 11 digits plus 3 spaces,
            // gives Cpf with the padding trimmed.
            if (_RPSTXT.Substring(2321, 14).Trim().Length == 14)
            {
                sXmlRPS.Append(tagTexto(true, "Cnpj", _RPSTXT.Substring(2321, 14), _prefix));
            }
            else
            {
                sXmlRPS.Append(tagTexto(true, "Cpf", _RPSTXT.Substring(2321, 14).Trim(), _prefix));
            }
            sXmlRPS.Append(@"</" + _prefix + "CpfCnpj>");
            // Provider InscricaoMunicipal is passed true here, unlike the other builders.
            sXmlRPS.Append(tagTexto(true, "InscricaoMunicipal", _RPSTXT.Substring(2335, 15), _prefix));
            sXmlRPS.Append(@"</" + _prefix + "Prestador>");


            sXmlRPS.Append(@"<" + _prefix + "Tomador>");
            // Taker identification follows the same Cnpj, then Cpf, then InscricaoMunicipal-only
            // order as in criaRPS3AliquotaSJC.
            if (_RPSTXT.Substring(2361, 14).Trim() != "")
            {
                sXmlRPS.Append(@"<" + _prefix + "IdentificacaoTomador>");
                sXmlRPS.Append(@"<" + _prefix + "CpfCnpj>");
                sXmlRPS.Append(tagTexto(true, "Cnpj", _RPSTXT.Substring(2361, 14), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "CpfCnpj>");
                sXmlRPS.Append(tagTexto(false, "InscricaoMunicipal", _RPSTXT.Substring(2375, 15), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "IdentificacaoTomador>");
            }
            else if (_RPSTXT.Substring(2350, 11).Trim() != "")
            {
                sXmlRPS.Append(@"<" + _prefix + "IdentificacaoTomador>");
                sXmlRPS.Append(@"<" + _prefix + "CpfCnpj>");
                sXmlRPS.Append(tagTexto(true, "Cpf", _RPSTXT.Substring(2350, 11), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "CpfCnpj>");
                sXmlRPS.Append(tagTexto(false, "InscricaoMunicipal", _RPSTXT.Substring(2375, 15), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "IdentificacaoTomador>");
            }
            else if (_RPSTXT.Substring(2375, 15).Trim() != "")
            {
                sXmlRPS.Append(@"<" + _prefix + "IdentificacaoTomador>");
                sXmlRPS.Append(tagTexto(false, "InscricaoMunicipal", _RPSTXT.Substring(2375, 15), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "IdentificacaoTomador>");
            }
            sXmlRPS.Append(tagTexto(false, "RazaoSocial", _RPSTXT.Substring(2390, 115), _prefix));
            if (_RPSTXT.Substring(2505, 272).Trim() != "")
            {
                sXmlRPS.Append(@"<" + _prefix + "Endereco>");
                sXmlRPS.Append(tagTexto(false, "Endereco", _RPSTXT.Substring(2505, 125), _prefix));
                sXmlRPS.Append(tagTexto(false, "Numero", _RPSTXT.Substring(2630, 10), _prefix));
                sXmlRPS.Append(tagTexto(false, "Complemento", _RPSTXT.Substring(2640, 60), _prefix));
                sXmlRPS.Append(tagTexto(false, "Bairro", _RPSTXT.Substring(2700, 60), _prefix));
                // The address uses the tag names Cidade and Estado, filled from the same offsets
                // (2760, 2767) that feed CodigoMunicipio and Uf elsewhere.
                sXmlRPS.Append(tagTexto(false, "Cidade", _RPSTXT.Substring(2760, 7), _prefix));
                sXmlRPS.Append(tagTexto(false, "Estado", _RPSTXT.Substring(2767, 2), _prefix));
                sXmlRPS.Append(tagTexto(false, "Cep", _RPSTXT.Substring(2769, 8), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "Endereco>");
            }
            if (_RPSTXT.Substring(2777, 91).Trim() != "")
            {
                sXmlRPS.Append(@"<" + _prefix + "Contato>");
                sXmlRPS.Append(tagTexto(false, "Telefone", _RPSTXT.Substring(2777, 11), _prefix));
                sXmlRPS.Append(tagTexto(false, "Email", _RPSTXT.Substring(2788, 80), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "Contato>");
            }
            sXmlRPS.Append(@"</" + _prefix + "Tomador>");
            if (_RPSTXT.Substring(2868, 155).Trim() != "")
            {
                sXmlRPS.Append(@"<" + _prefix + "IntermediarioServico>");
                sXmlRPS.Append(tagTexto(true, "RazaoSocial", _RPSTXT.Substring(2868, 115), _prefix));
                sXmlRPS.Append(@"<" + _prefix + "CpfCnpj>");
                // Same intermediary rule as the other builders: Cnpj when present, otherwise Cpf
                // from 2983 as read.
                if (_RPSTXT.Substring(2994, 14).Trim() != "")
                {
                    sXmlRPS.Append(tagTexto(true, "Cnpj", _RPSTXT.Substring(2994, 14), _prefix));
                }
                else
                {
                    sXmlRPS.Append(tagTexto(true, "Cpf", _RPSTXT.Substring(2983, 11), _prefix));
                }
                sXmlRPS.Append(@"</" + _prefix + "CpfCnpj>");
                sXmlRPS.Append(tagTexto(false, "InscricaoMunicipal", _RPSTXT.Substring(3008, 15), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "IntermediarioServico>");
            }
            // The construction group is written only when one of its two 15-char codes holds text;
            // the element name is used exactly as written below.
            if (_RPSTXT.Substring(3023, 30).Trim() != "")
            {
                sXmlRPS.Append(@"<" + _prefix + "ContrucaoCivil>");
                sXmlRPS.Append(tagTexto(true, "CodigoObra", _RPSTXT.Substring(3023, 15), _prefix));
                sXmlRPS.Append(tagTexto(true, "Art", _RPSTXT.Substring(3038, 15), _prefix));
                sXmlRPS.Append(@"</" + _prefix + "ContrucaoCivil>");
            }
            sXmlRPS.Append(@"</" + _prefix + "InfRps>");
            sXmlRPS.Append(@"</" + _prefix + "Rps>");

            return sXmlRPS.ToString();
        }

        // <summary>
        /// criaRPSISSIntel
        /// </summary>
        ///
        internal static String criaRPSISSIntel(String _RPSTXT, String _namespace, String _Id)
        {
            // This is the unprefixed variant. Every helper gets "" as prefix, the Rps root gets no
            // attributes, and InfRps gets _Id plus a fixed versao="1.00" attribute.
            StringBuilder sXmlRPS = new StringBuilder();

            sXmlRPS.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
            sXmlRPS.Append(@"<Rps>");
            sXmlRPS.Append(@"<InfRps " + _Id + @" versao=""1.00"">");
            sXmlRPS.Append(@"<IdentificacaoRps>");
            sXmlRPS.Append(tagNumero(true, "Numero", _RPSTXT.Substring(0, 15), ""));
            sXmlRPS.Append(tagTexto(true, "Serie", _RPSTXT.Substring(15, 5), ""));
            sXmlRPS.Append(tagNumero(true, "Tipo", _RPSTXT.Substring(20, 1), ""));
            sXmlRPS.Append(@"</IdentificacaoRps>");
            sXmlRPS.Append(tagTexto(true, "DataEmissao", _RPSTXT.Substring(21, 19), ""));
            // NaturezaOperacao gets a leading zero and goes through tagTexto, so a "1" at offset
            // 40 is written as "01".
            sXmlRPS.Append(tagTexto(true, "NaturezaOperacao", "0" + _RPSTXT.Substring(40, 1), ""));
            if (_RPSTXT.Substring(41, 1) != " " && _RPSTXT.Substring(41, 1) != "0")
            {
                sXmlRPS.Append(tagNumero(false, "RegimeEspecialTributacao", _RPSTXT.Substring(41, 1), ""));
            }
            sXmlRPS.Append(tagNumero(true, "OptanteSimplesNacional", _RPSTXT.Substring(42, 1), ""));
            sXmlRPS.Append(tagNumero(true, "IncentivadorCultural", _RPSTXT.Substring(43, 1), ""));
            sXmlRPS.Append(tagNumero(true, "Status", _RPSTXT.Substring(44, 1), ""));
            if (_RPSTXT.Substring(45, 21).Trim() != "")
            {
                sXmlRPS.Append(@"<RpsSubstituido>");
                sXmlRPS.Append(tagNumero(true, "Numero", _RPSTXT.Substring(45, 15), ""));
                sXmlRPS.Append(tagTexto(true, "Serie", _RPSTXT.Substring(60, 5), ""));
                sXmlRPS.Append(tagNumero(true, "Tipo", _RPSTXT.Substring(65, 1), ""));
                sXmlRPS.Append(@"</RpsSubstituido>");
            }
            sXmlRPS.Append(@"<Servico>");
            sXmlRPS.Append(@"<Valores>");
            sXmlRPS.Append(tagValor(true, "ValorServicos", _RPSTXT.Substring(66, 15), ""));
            sXmlRPS.Append(tagValor(false, "ValorDeducoes", _RPSTXT.Substring(81, 15), ""));
            sXmlRPS.Append(tagValor(false, "ValorPis", _RPSTXT.Substring(96, 15), ""));
            sXmlRPS.Append(tagValor(false, "ValorCofins", _RPSTXT.Substring(111, 15), ""));
            sXmlRPS.Append(tagValor(false, "ValorInss", _RPSTXT.Substring(126, 15), ""));
            sXmlRPS.Append(tagValor(false, "ValorIr", _RPSTXT.Substring(141, 15), ""));
            sXmlRPS.Append(tagValor(false, "ValorCsll", _RPSTXT.Substring(156, 15), ""));
            // IssRetido is passed true, while ValorIss and the other amounts are passed false
            // here.
            sXmlRPS.Append(tagNumero(true, "IssRetido", _RPSTXT.Substring(171, 1), ""));
            sXmlRPS.Append(tagValor(false, "ValorIss", _RPSTXT.Substring(172, 15), ""));
            sXmlRPS.Append(tagValor(false, "ValorIssRetido", _RPSTXT.Substring(187, 15), ""));
            sXmlRPS.Append(tagValor(false, "OutrasRetencoes", _RPSTXT.Substring(202, 15), ""));
            sXmlRPS.Append(tagValor(false, "BaseCalculo", _RPSTXT.Substring(217, 15), ""));
            // Aliquota goes through the plain tagAliquota helper, still reading 5 chars at 232.
            sXmlRPS.Append(tagAliquota(false, "Aliquota", _RPSTXT.Substring(232, 5), ""));
            sXmlRPS.Append(tagValor(false, "ValorLiquidoNfse", _RPSTXT.Substring(237, 15), ""));
            sXmlRPS.Append(tagValor(false, "DescontoIncondicionado", _RPSTXT.Substring(252, 15), ""));
            sXmlRPS.Append(tagValor(false, "DescontoCondicionado", _RPSTXT.Substring(267, 15), ""));
            sXmlRPS.Append(@"</Valores>");
            // Item and CNAE use the 5 + 7 split at 282 and 287, as in criaRPS3AliquotaSJC.
            sXmlRPS.Append(tagTexto(true, "ItemListaServico", _RPSTXT.Substring(282, 5), ""));
            sXmlRPS.Append(tagNumero(false, "CodigoCnae", _RPSTXT.Substring(287, 7), ""));
            sXmlRPS.Append(tagTexto(false, "CodigoTributacaoMunicipio", _RPSTXT.Substring(294, 20), ""));
            sXmlRPS.Append(tagTexto(true, "Discriminacao", _RPSTXT.Substring(314, 2000).Replace(@"||", "" + (char)13 + (char)10 + ""), ""));
            sXmlRPS.Append(tagNumero(true, "CodigoMunicipio", _RPSTXT.Substring(2314, 7), ""));
            sXmlRPS.Append(@"</Servico>");
            sXmlRPS.Append(@"<Prestador>");
            // The provider is always written as Cnpj from 2321, with no CpfCnpj wrapper and no
            // length test.
            sXmlRPS.Append(tagTexto(true, "Cnpj", _RPSTXT.Substring(2321, 14), ""));
            sXmlRPS.Append(tagTexto(false, "InscricaoMunicipal", _RPSTXT.Substring(2335, 15), ""));
            sXmlRPS.Append(@"</Prestador>");
            sXmlRPS.Append(@"<Tomador>");
            // The taker, address, contact, intermediary and construction blocks repeat the offsets
            // and blank tests of criaRPS3AliquotaSJC without prefixes.
            if (_RPSTXT.Substring(2361, 14).Trim() != "")
            {
                sXmlRPS.Append(@"<IdentificacaoTomador>");
                sXmlRPS.Append(@"<CpfCnpj>");
                sXmlRPS.Append(tagTexto(true, "Cnpj", _RPSTXT.Substring(2361, 14), ""));
                sXmlRPS.Append(@"</CpfCnpj>");
                sXmlRPS.Append(tagTexto(false, "InscricaoMunicipal", _RPSTXT.Substring(2375, 15), ""));
                sXmlRPS.Append(@"</IdentificacaoTomador>");
            }
            else if (_RPSTXT.Substring(2350, 11).Trim() != "")
            {
                sXmlRPS.Append(@"<IdentificacaoTomador>");
                sXmlRPS.Append(@"<CpfCnpj>");
                sXmlRPS.Append(tagTexto(true, "Cpf", _RPSTXT.Substring(2350, 11), ""));
                sXmlRPS.Append(@"</CpfCnpj>");
                sXmlRPS.Append(tagTexto(false, "InscricaoMunicipal", _RPSTXT.Substring(2375, 15), ""));
                sXmlRPS.Append(@"</IdentificacaoTomador>");
            }
            else if (_RPSTXT.Substring(2375, 15).Trim() != "")
            {
                sXmlRPS.Append(@"<IdentificacaoTomador>");
                sXmlRPS.Append(tagTexto(false, "InscricaoMunicipal", _RPSTXT.Substring(2375, 15), ""));
                sXmlRPS.Append(@"</IdentificacaoTomador>");
            }
            sXmlRPS.Append(tagTexto(false, "RazaoSocial", _RPSTXT.Substring(2390, 115), ""));
            if (_RPSTXT.Substring(2505, 272).Trim() != "")
            {
                sXmlRPS.Append(@"<Endereco>");
                sXmlRPS.Append(tagTexto(false, "Endereco", _RPSTXT.Substring(2505, 125), ""));
                sXmlRPS.Append(tagTexto(false, "Numero", _RPSTXT.Substring(2630, 10), ""));
                sXmlRPS.Append(tagTexto(false, "Complemento", _RPSTXT.Substring(2640, 60), ""));
                sXmlRPS.Append(tagTexto(false, "Bairro", _RPSTXT.Substring(2700, 60), ""));
                sXmlRPS.Append(tagTexto(false, "CodigoMunicipio", _RPSTXT.Substring(2760, 7), ""));
                sXmlRPS.Append(tagTexto(false, "Uf", _RPSTXT.Substring(2767, 2), ""));
                sXmlRPS.Append(tagTexto(false, "Cep", _RPSTXT.Substring(2769, 8), ""));
                sXmlRPS.Append(@"</Endereco>");
            }
            if (_RPSTXT.Substring(2777, 91).Trim() != "")
            {
                sXmlRPS.Append(@"<Contato>");
                sXmlRPS.Append(tagTexto(false, "Telefone", _RPSTXT.Substring(2777, 11), ""));
                sXmlRPS.Append(tagTexto(false, "Email", _RPSTXT.Substring(2788, 80), ""));
                sXmlRPS.Append(@"</Contato>");
            }
            sXmlRPS.Append(@"</Tomador>");
            if (_RPSTXT.Substring(2868, 155).Trim() != "")
            {
                sXmlRPS.Append(@"<IntermediarioServico>");
                sXmlRPS.Append(tagTexto(true, "RazaoSocial", _RPSTXT.Substring(2868, 115), ""));
                sXmlRPS.Append(@"<CpfCnpj>");
                if (_RPSTXT.Substring(2994, 14).Trim() != "")
                {
                    sXmlRPS.Append(tagTexto(true, "Cnpj", _RPSTXT.Substring(2994, 14), ""));
                }
                else
                {
                    sXmlRPS.Append(tagTexto(true, "Cpf", _RPSTXT.Substring(2983, 11), ""));
                }
                sXmlRPS.Append(@"</CpfCnpj>");
                sXmlRPS.Append(tagTexto(false, "InscricaoMunicipal", _RPSTXT.Substring(3008, 15), ""));
                sXmlRPS.Append(@"</IntermediarioServico>");
            }
            if (_RPSTXT.Substring(3023, 30).Trim() != "")
            {
                sXmlRPS.Append(@"<ConstrucaoCivil>");
                sXmlRPS.Append(tagTexto(true, "CodigoObra", _RPSTXT.Substring(3023, 15), ""));
                sXmlRPS.Append(tagTexto(true, "Art", _RPSTXT.Substring(3038, 15), ""));
                sXmlRPS.Append(@"</ConstrucaoCivil>");
            }
            sXmlRPS.Append(@"</InfRps>");
            sXmlRPS.Append(@"</Rps>");

            return sXmlRPS.ToString();
        }

        /// <summary>
        /// pegaCNPJ
        /// </summary>
        ///
        internal static String pegaCNPJ(X509Certificate2 _X509Cert)
        {
            try
            {
                String _ext = _X509Cert.Extensions["2.5.29.17"].Format(false);
                String _cnpj = "";
                // A match must be at index 2 or later; one at 0 or 1 counts as absent. When both
                // OIDs occur, this first one wins.
                if (_ext.IndexOf("2.16.76.1.3.3") > 1)
                {
                    // Takes 42 chars starting 19 past the OID and keeps positions 2, 5, ..., 41,
                    // one char from each 3-char group, for 14 chars in all.
                    _ext = _ext.Substring(_ext.IndexOf("2.16.76.1.3.3") + 19, 42);
                    for (int i = 2; i < 42; i = i + 3)
                    {
                        _cnpj = _cnpj + _ext.Substring(i, 1);
                    }
                }
                else if (_ext.IndexOf("2.16.76.1.3.1") > 1)
                {
                    // Here the window is 33 chars starting 43 past the OID, and positions 2, 5,
                    // ..., 32 give 11 chars.
                    _ext = _ext.Substring(_ext.IndexOf("2.16.76.1.3.1") + 43, 33);
                    for (int i = 2; i < 33; i = i + 3)
                    {
                        _cnpj = _cnpj + _ext.Substring(i, 1);
                    }
                }
                // Empty when neither OID appears past index 1.
                return _cnpj;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Maps an error message to a code from 5001 to 5014 by substring tests in a fixed order,
        /// and formats the matching M50xx template with the message as argument. resultado is set
        /// on every path. The first match wins, and &gt; 0 means a match at position 0 is ignored.
        /// For example, "The remote server returned an error: (503) Server Unavailable." fails
        /// every test from 403 through 501 and matches "503", giving 5010.
        /// </summary>
        internal static String trataConectividade(String mensagem, out int resultado)
        {
            // Status codes are matched as plain substrings, so "403" also matches inside a longer
            // number anywhere in the text.
            if (mensagem.IndexOf("403") > 0)
            {
                resultado = 5001;
                return string.Format(M5001, mensagem);
            }
            else if (mensagem.IndexOf("SSL/TLS") > 0)
            {
                resultado = 5002;
                return string.Format(M5002, mensagem);
            }
            else if (mensagem.IndexOf("404") > 0)
            {
                resultado = 5003;
                return string.Format(M5003, mensagem);
            }
            else if (mensagem.IndexOf("405") > 0)
            {
                resultado = 5004;
                return string.Format(M5004, mensagem);
            }
            else if (mensagem.IndexOf("could not be") > 0)
            {
                resultado = 5005;
                return string.Format(M5005, mensagem);
            }
            else if (mensagem.IndexOf("408") > 0)
            {
                resultado = 5006;
                return string.Format(M5006, mensagem);
            }
            else if (mensagem.IndexOf("413") > 0)
            {
                resultado = 5007;
                return string.Format(M5007, mensagem);
            }
            else if (mensagem.IndexOf("500") > 0)
            {
                resultado = 5008;
                return string.Format(M5008, mensagem);
            }
            else if (mensagem.IndexOf("501") > 0)
            {
                resultado = 5009;
                return string.Format(M5009, mensagem);
            }
            else if (mensagem.IndexOf("503") > 0)
            {
                resultado = 5010;
                return string.Format(M5010, mensagem);
            }
            else if (mensagem.IndexOf("connect") > 0)
            {
                resultado = 5011;
                return string.Format(M5011, mensagem);
            }
            else if (mensagem.IndexOf("415") > 0)
            {
                resultado = 5012;
                return string.Format(M5012, mensagem);
            }
            else if (mensagem.IndexOf("object") > 0 || mensagem.IndexOf("objeto") > 0)
            {
                resultado = 5013;
                return string.Format(M5013, mensagem);
            }
            else
            {
                resultado = 5014;
                return string.Format(M5014, mensagem);
            }
        }
    }
}
