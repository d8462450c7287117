/*
 * Builds an RPS XML document as a string from one fixed-width text record, cutting each field at a
 * fixed character offset and wrapping it with the tagNumero, tagTexto, tagValor or tagAliquota52
 * helpers. The prefix goes before every element name, and the namespace and Id texts go verbatim
 * into the opening tags. Optional groups (substituted RPS, taker identification, address, contact,
 * intermediary, construction work) are written only when their span of the record holds non-blank
 * text. Service items come from repeating 130-character blocks that follow the fixed layout at
 * offset 3053.
 */
using System;
using System.Text;

namespace NFSe_Util
{
    /// <summary>
    /// Métodos para criação de estruturas XML de RPS
    /// </summary>
    public partial class Util : NFSeLibrary_Interface
    {
        /// <summary>
        /// Converte a string de RPS enviada pelo sistema do cliente em um arquivo XML válido para ISSNET de diferentes padrões baseados nos parâmetros informados
        /// </summary>
        /// <param name="_RPSTXT">RPS enviado pelo cliente</param>
        internal static String criaRPS3(String _RPSTXT, String _namespace, String _Id, String _prefix, String _cMunicipio)
        {
            StringBuilder _RPS = new StringBuilder();

            _RPS.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
            // _namespace and _Id are appended after a space with no quoting, so callers must pass
            // complete attribute text such as an xmlns declaration or an Id attribute.
            _RPS.Append("<" + _prefix + "Rps " + _namespace + ">");
            _RPS.Append("<" + _prefix + "InfRps " + _Id + ">");
            _RPS.Append("<" + _prefix + "IdentificacaoRps>");
            // Every Substring throws ArgumentOutOfRangeException when the record is too short; the
            // fixed layout ends with the Art field at 3038+15, so the record needs at least 3053
            // characters.
            _RPS.Append(tagNumero(true, "Numero", _RPSTXT.Substring(0, 15), _prefix));
            _RPS.Append(tagTexto(true, "Serie", _RPSTXT.Substring(15, 5), _prefix));
            _RPS.Append(tagNumero(true, "Tipo", _RPSTXT.Substring(20, 1), _prefix));
            _RPS.Append("</" + _prefix + "IdentificacaoRps>");
            // The 19-character emission date is passed on unchanged, so the record must already
            // carry it in the format the schema expects.
            _RPS.Append(tagTexto(true, "DataEmissao", _RPSTXT.Substring(21, 19), _prefix));
            _RPS.Append(tagNumero(true, "NaturezaOperacao", _RPSTXT.Substring(40, 1), _prefix));

            // Position 41 is dropped entirely when it holds a space or "0", so zero never reaches
            // the output as a special regime code.
            if ((_RPSTXT.Substring(41, 1) != " ") &&
               (_RPSTXT.Substring(41, 1) != "0"))
            {
                _RPS.Append(tagNumero(false, "RegimeEspecialTributacao", _RPSTXT.Substring(41, 1), _prefix));
            }

            _RPS.Append(tagNumero(true, "OptanteSimplesNacional", _RPSTXT.Substring(42, 1), _prefix));
            _RPS.Append(tagNumero(true, "IncentivadorCultural", _RPSTXT.Substring(43, 1), _prefix));
            _RPS.Append(tagNumero(true, "Status", _RPSTXT.Substring(44, 1), _prefix));

            // The 21 characters from 45 cover the substituted number (15), series (5) and type
            // (1); all blank means no RpsSubstituido element.
            if (_RPSTXT.Substring(45, 21).Trim() != "")
            {
                _RPS.Append("<" + _prefix + "RpsSubstituido>");
                _RPS.Append(tagNumero(true, "Numero", _RPSTXT.Substring(45, 15), _prefix));
                _RPS.Append(tagTexto(true, "Serie", _RPSTXT.Substring(60, 5), _prefix));
                _RPS.Append(tagNumero(true, "Tipo", _RPSTXT.Substring(65, 1), _prefix));
                _RPS.Append("</" + _prefix + "RpsSubstituido>");
            }

            _RPS.Append("<" + _prefix + "Servico>");
            _RPS.Append("<" + _prefix + "Valores>");
            // Monetary fields are 15 characters each and lie back to back, e.g. ValorServicos at
            // 66, ValorDeducoes at 66+15=81, up to ValorCsll ending at 171.
            _RPS.Append(tagValor(true, "ValorServicos", _RPSTXT.Substring(66, 15), _prefix));
            _RPS.Append(tagValor(false, "ValorDeducoes", _RPSTXT.Substring(81, 15), _prefix));
            _RPS.Append(tagValor(false, "ValorPis", _RPSTXT.Substring(96, 15), _prefix));
            _RPS.Append(tagValor(false, "ValorCofins", _RPSTXT.Substring(111, 15), _prefix));
            _RPS.Append(tagValor(false, "ValorInss", _RPSTXT.Substring(126, 15), _prefix));
            _RPS.Append(tagValor(false, "ValorIr", _RPSTXT.Substring(141, 15), _prefix));
            _RPS.Append(tagValor(false, "ValorCsll", _RPSTXT.Substring(156, 15), _prefix));

            _RPS.Append(tagNumero(true, "IssRetido", _RPSTXT.Substring(171, 1), _prefix));
            _RPS.Append(tagValor(false, "ValorIss", _RPSTXT.Substring(172, 15), _prefix));
            _RPS.Append(tagValor(false, "ValorIssRetido", _RPSTXT.Substring(187, 15), _prefix));
            _RPS.Append(tagValor(false, "OutrasRetencoes", _RPSTXT.Substring(202, 15), _prefix));

            _RPS.Append(tagValor(false, "BaseCalculo", _RPSTXT.Substring(217, 15), _prefix));

            // The 5-character rate at 232 uses its own helper instead of tagValor.
            _RPS.Append(tagAliquota52(false, "Aliquota", _RPSTXT.Substring(232, 5), _prefix));

            _RPS.Append(tagValor(false, "ValorLiquidoNfse", _RPSTXT.Substring(237, 15), _prefix));
            _RPS.Append(tagValor(false, "DescontoIncondicionado", _RPSTXT.Substring(252, 15), _prefix));
            _RPS.Append(tagValor(false, "DescontoCondicionado", _RPSTXT.Substring(267, 15), _prefix));
            _RPS.Append("</" + _prefix + "Valores>");
            _RPS.Append(tagTexto(true, "ItemListaServico", _RPSTXT.Substring(282, 5), _prefix));

            _RPS.Append(tagNumero(false, "CodigoCnae", _RPSTXT.Substring(287, 7), _prefix));

            _RPS.Append(tagTexto(false, "CodigoTributacaoMunicipio", _RPSTXT.Substring(294, 20), _prefix));

            // Discriminacao takes 2000 characters, and each "||" in it becomes a CRLF line break.
            _RPS.Append(tagTexto(true, "Discriminacao", _RPSTXT.Substring(314, 2000).Replace(@"||", "\r\n"), _prefix));
            _RPS.Append(tagNumero(true, "CodigoMunicipio", _RPSTXT.Substring(2314, 7), _prefix));
            // The item count is integer division of the length beyond 3053 by 130: a
            // 3313-character record gives (3313-3053)/130 = 2 items at offsets 3053 and 3183, a
            // 3053-character record gives none, and a trailing partial block is ignored.
            for (Int32 _i = 0; _i < (_RPSTXT.Length - 3053) / 130; _i++)
            {
                _RPS.Append("<" + _prefix + "ItensServico>");
                // Each block holds a 100-character description, a 15-character quantity and a
                // 15-character unit value. The description and quantity are trimmed, but the value
                // is passed untrimmed like the other monetary fields.
                _RPS.Append(tagTexto(true, "Descricao", _RPSTXT.Substring(3053 + (_i * 130), 100).Trim(), _prefix));
                _RPS.Append(tagTexto(true, "Quantidade", _RPSTXT.Substring(3153 + (_i * 130), 15).Trim(), _prefix));
                _RPS.Append(tagValor(true, "ValorUnitario", _RPSTXT.Substring(3168 + (_i * 130), 15), _prefix));
                _RPS.Append("</" + _prefix + "ItensServico>");

            }
            // Servico closes only after the items, so the items sit inside Servico even though
            // their data comes last in the record.
            _RPS.Append("</" + _prefix + "Servico>");
            _RPS.Append("<" + _prefix + "Prestador>");
            _RPS.Append(tagTexto(true, "Cnpj", _RPSTXT.Substring(2321, 14), _prefix));
            _RPS.Append(tagTexto(false, "InscricaoMunicipal", _RPSTXT.Substring(2335, 15), _prefix));
            _RPS.Append("</" + _prefix + "Prestador>");
            _RPS.Append("<" + _prefix + "Tomador>");

            // The taker's CNPJ at 2361 is checked first, then the CPF at 2350, then the municipal
            // registration at 2375 alone; if all three are blank, no IdentificacaoTomador element
            // is written.
            if (_RPSTXT.Substring(2361, 14).Trim() != "")
            {
                _RPS.Append("<" + _prefix + "IdentificacaoTomador>");
                _RPS.Append("<" + _prefix + "CpfCnpj>");
                _RPS.Append(tagTexto(true, "Cnpj", _RPSTXT.Substring(2361, 14), _prefix));
                _RPS.Append("</" + _prefix + "CpfCnpj>");
                _RPS.Append(tagTexto(false, "InscricaoMunicipal", _RPSTXT.Substring(2375, 15), _prefix));
                _RPS.Append("</" + _prefix + "IdentificacaoTomador>");
            }
            else
                if (_RPSTXT.Substring(2350, 11).Trim() != "")
                {
                    _RPS.Append("<" + _prefix + "IdentificacaoTomador>");
                    _RPS.Append("<" + _prefix + "CpfCnpj>");
                    _RPS.Append(tagTexto(true, "Cpf", _RPSTXT.Substring(2350, 11), _prefix));
                    _RPS.Append("</" + _prefix + "CpfCnpj>");
                    _RPS.Append(tagTexto(false, "InscricaoMunicipal", _RPSTXT.Substring(2375, 15), _prefix));
                    _RPS.Append("</" + _prefix + "IdentificacaoTomador>");
                }
                else
                    if (_RPSTXT.Substring(2375, 15).Trim() != "")
                    {
                        _RPS.Append("<" + _prefix + "IdentificacaoTomador>");
                        _RPS.Append(tagTexto(false, "InscricaoMunicipal", _RPSTXT.Substring(2375, 15), _prefix));
                        _RPS.Append("</" + _prefix + "IdentificacaoTomador>");
                    }


            // The company name is written whether or not any identification was found.
            _RPS.Append(tagTexto(false, "RazaoSocial", _RPSTXT.Substring(2390, 115), _prefix));

            // The 272-character span covers street 125, number 10, complement 60, district 60,
            // municipality 7, state 2 and postcode 8, ending at 2777.
            if (_RPSTXT.Substring(2505, 272).Trim() != "")
            {
                _RPS.Append("<" + _prefix + "Endereco>");
                _RPS.Append(tagTexto(false, "Endereco", _RPSTXT.Substring(2505, 125), _prefix));
                _RPS.Append(tagTexto(false, "Numero", _RPSTXT.Substring(2630, 10), _prefix));
                _RPS.Append(tagTexto(false, "Complemento", _RPSTXT.Substring(2640, 60), _prefix));
                _RPS.Append(tagTexto(false, "Bairro", _RPSTXT.Substring(2700, 60), _prefix));
                _RPS.Append(tagTexto(false, "CodigoMunicipio", _RPSTXT.Substring(2760, 7), _prefix));
                _RPS.Append(tagTexto(false, "Uf", _RPSTXT.Substring(2767, 2), _prefix));
                _RPS.Append(tagTexto(false, "Cep", _RPSTXT.Substring(2769, 8), _prefix));
                _RPS.Append("</" + _prefix + "Endereco>");
            }
            // The contact span is the phone (11) plus the email (80), so 91 characters.
            if (_RPSTXT.Substring(2777, 91).Trim() != "")
            {
                _RPS.Append("<" + _prefix + "Contato>");
                _RPS.Append(tagTexto(false, "Telefone", _RPSTXT.Substring(2777, 11), _prefix));
                _RPS.Append(tagTexto(false, "Email", _RPSTXT.Substring(2788, 80), _prefix));
                _RPS.Append("</" + _prefix + "Contato>");
            }
            _RPS.Append("</" + _prefix + "Tomador>");


            // The 155 characters are the intermediary's name 115, CPF 11, CNPJ 14 and municipal
            // registration 15; any non-blank part triggers the whole group.
            if (_RPSTXT.Substring(2868, 155).Trim() != "")
            {
                _RPS.Append("<" + _prefix + "IntermediarioServico>");
                _RPS.Append(tagTexto(true, "RazaoSocial", _RPSTXT.Substring(2868, 115), _prefix));

                _RPS.Append("<" + _prefix + "CpfCnpj>");
                // A CNPJ wins over a CPF; when the CNPJ is blank the CPF is written even if it is
                // also blank, because the group was opened on other fields.
                if (_RPSTXT.Substring(2994, 14).Trim() != "")
                {
                    _RPS.Append(tagTexto(true, "Cnpj", _RPSTXT.Substring(2994, 14), _prefix));
                }
                else
                {
                    _RPS.Append(tagTexto(true, "Cpf", _RPSTXT.Substring(2983, 11), _prefix));
                }
                _RPS.Append("</" + _prefix + "CpfCnpj>");

                _RPS.Append(tagTexto(false, "InscricaoMunicipal", _RPSTXT.Substring(3008, 15), _prefix));

                _RPS.Append("</" + _prefix + "IntermediarioServico>");
            }

            // CodigoObra and Art are 15 characters each; both are written whenever either is
            // non-blank.
            if (_RPSTXT.Substring(3023, 30).Trim() != "")
            {
                _RPS.Append("<" + _prefix + "ConstrucaoCivil>");
                _RPS.Append(tagTexto(true, "CodigoObra", _RPSTXT.Substring(3023, 15), _prefix));
                _RPS.Append(tagTexto(true, "Art", _RPSTXT.Substring(3038, 15), _prefix));
                _RPS.Append("</" + _prefix + "ConstrucaoCivil>");
            }

            // InfRps must close before Rps to keep the nesting opened at the start.
            _RPS.Append("</" + _prefix + "InfRps>");
            _RPS.Append("</" + _prefix + "Rps>");

            // The declaration only names UTF-8; the returned string is not encoded here, so the
            // caller decides the actual byte encoding.
            return (_RPS.ToString());
        }
    }
}
