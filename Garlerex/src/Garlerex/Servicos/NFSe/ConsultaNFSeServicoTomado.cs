/*
 * Takes the parameters of a query for NFS-e received as service taker as an XML string and turns
 * them into a private struct. It then normalizes the note number and the four date filters,
 * validates the municipality, the environment and each party's CNPJ/CPF, checks the licence, and
 * runs the query through NFSe_Util.Util. The struct is the shared state: each step reads and
 * writes its fields. Every exit that reaches a return, early or not, serializes it back into the
 * by-ref string, so the caller reads cStat, MsgResultado and the returned lists from there.
 */
using System;
using System.Xml.Linq;
using System.Xml;
using Garlerex.Util;
using NFSe_Util;

namespace Garlerex.Servicos.NFSe
{
    class ConsultaNFSeServicoTomado
    {
        /// <summary>
        /// One Util instance per object, used both for the certificate-name lookup and for the
        /// query itself.
        /// </summary>
        NFSe_Util.Util nfse = new NFSe_Util.Util();

        /// <summary>
        /// XmlvParams is both input and output: it arrives with the request elements and is
        /// replaced by the serialized struct before any return. The return value is the query
        /// result, or an empty string when a step before the query fails. Exceptions from parsing
        /// the XML or the dates are not caught here and reach the caller with XmlvParams unchanged.
        /// </summary>
        internal string ConsultarNFSeServicoTomado(ref string XmlvParams)
        {
            // A missing element leaves its string field null, and TipoAmbiente stays 0 when absent
            // or not an integer.
            tParams vParams = TraformarStringXmlToStruct(XmlvParams);

            vParams.NumeroNFSe = TrataDados.RetornaApenasNumeros(vParams.NumeroNFSe);

            // Each date filter is rewritten only when given. DateTime.Parse reads it with the
            // current culture and throws FormatException on text it cannot parse. The result is
            // kept as a four-digit-year, two-digit-month, two-digit-day date with any time part
            // dropped; the same applies to the three filters below.
            if (!string.IsNullOrEmpty(vParams.DataInicialEmissao))
            {
                DateTime xDataInicial = DateTime.Parse(vParams.DataInicialEmissao);
                vParams.DataInicialEmissao = xDataInicial.ToString("yyyy-MM-dd");
            }
            if (!string.IsNullOrEmpty(vParams.DataFinalEmissao))
            {
                DateTime xDataFinal = DateTime.Parse(vParams.DataFinalEmissao);
                vParams.DataFinalEmissao = xDataFinal.ToString("yyyy-MM-dd");
            }
            if (!string.IsNullOrEmpty(vParams.DataInicialCompetencia))
            {
                DateTime xDataInicial = DateTime.Parse(vParams.DataInicialCompetencia);
                vParams.DataInicialCompetencia = xDataInicial.ToString("yyyy-MM-dd");
            }
            if (!string.IsNullOrEmpty(vParams.DataFinalCompetencia))
            {
                DateTime xDataInicial = DateTime.Parse(vParams.DataFinalCompetencia);
                vParams.DataFinalCompetencia = xDataInicial.ToString("yyyy-MM-dd");
            }

            // With no certificate name supplied, one is looked up and written into the struct, so
            // the name actually used also appears in the returned XML.
            if (string.IsNullOrEmpty(vParams.NomeCertificado))
            {
                vParams.cStat = nfse.PegaNomeCertificado(ref vParams.NomeCertificado, out vParams.MsgResultado);
                // A lookup status above 5402 ends the call, with cStat and MsgResultado already
                // holding what the lookup returned.
                if (vParams.cStat > 5402)
                {
                    XmlvParams = ConverteToXML(vParams);
                    // An empty return marks an early exit; the details are in XmlvParams.
                    return "";
                }
            }

            // The validator returns true on failure. Its out variables split each party's CNPJ/CPF
            // into separate CNPJ and CPF values for the query. The struct keeps the values as
            // received, so the returned XML shows the input form, not the cleaned one.
            if (ValidarConsultarNFSeServicoTomado("NFSeConsultarServicoTomado:", ref vParams.MsgResultado,
                                                   vParams.CdMunicipio, vParams.TipoAmbiente, vParams.CNPJCPFPrestador, out string CNPJPrestador, out string CPFPrestador,
                                                   vParams.CNPJCPFTomador, out string CNPJTomador, out string CPFTomador,
                                                   vParams.CNPJCPFConsulente, out string CNPJConsulente, out string CPFConsulente,
                                                   vParams.CNPJCPFIntermediario, out string CNPJIntermediario, out string CPFIntermediario))
            {
                // Validation failures get the fixed status Status.EXCEPTION_VALIDACAO; the message
                // was already set by the validator.
                vParams.cStat = Status.EXCEPTION_VALIDACAO;
                XmlvParams = ConverteToXML(vParams);
                return "";
            }
            // On failure ValidarLicenca supplies both cStat and the message, and the message only
            // gets the function prefix added. The licence is checked against the consulente
            // CNPJ/CPF as received, not the cleaned value.
            if (!ValidaLicenca.ValidarLicenca(vParams.Licenca, vParams.TipoAmbiente, ValidaLicenca.Produto.NFSeLibrary, out vParams.MsgResultado,
                                              out vParams.cStat, true, vParams.CNPJCPFConsulente))
            {
                vParams.MsgResultado = "NFSeConsultarServicoTomado: " + vParams.MsgResultado;
                XmlvParams = ConverteToXML(vParams);
                return "";
            }
            // Every result of the query lands in struct fields through out arguments, which is why
            // tParams uses public fields rather than properties. These are the data, status,
            // message, NFS-e list, next-page marker, return messages, and the SOAP messages sent
            // and received.
            string result = nfse.ConsultaNFSeServicoTomado_v2(vParams.CdMunicipio, vParams.NomeCertificado, vParams.TipoAmbiente, vParams.Versao, out vParams.MsgDados, out vParams.cStat,
                          out vParams.MsgResultado, CNPJConsulente, CPFConsulente, vParams.IMConsulente, CNPJPrestador, CPFPrestador, vParams.IMPrestador,
                          vParams.NumeroNFSe, vParams.DataInicialEmissao, vParams.DataFinalEmissao, vParams.DataInicialCompetencia,
                          vParams.DataFinalCompetencia, CNPJTomador, CPFTomador, vParams.IMTomador, CNPJIntermediario, CPFIntermediario,
                          vParams.IMIntermediario, vParams.Pagina, out vParams.ListaNFSe, out vParams.ProximaPag, out vParams.ListaMensagemRetorno,
                          out vParams.SoapMsgTx, out vParams.SoapMsgRx, vParams.Proxy, vParams.Usuario, vParams.Senha, vParams.Licenca);
            // Serialized after the query so that all those outputs reach the caller.
            XmlvParams = ConverteToXML(vParams);
            return result;
        }

        /// <summary>
        /// Returns true when a check fails, with msgResultado set; false means every check passed.
        /// Checks run in a fixed order, and the first failure ends the method: municipality,
        /// environment, then the provider, taker, consulente and intermediary documents.
        /// </summary>
        private bool ValidarConsultarNFSeServicoTomado(string NOME_FUNCAO, ref string msgResultado, string cMunicipio, int tipoAmbiente, string CNPJCPFPrestador,
                                                        out string CNPJPrestador, out string CPFPrestador, string CNPJCPFTomador, out string CNPJTomador, out string CPFTomador,
                                                        string CNPJCPFConsulente, out string CNPJConsulente, out string CPFConsulente, string CNPJCPFIntermediario,
                                                        out string CNPJIntermediario, out string CPFIntermediario)
        {

            // All eight outs start empty so every return leaves them assigned, and any party not
            // given reaches the query with empty CNPJ and CPF.
            CNPJPrestador = "";
            CPFPrestador = "";
            CNPJTomador = "";
            CPFTomador = "";
            CNPJConsulente = "";
            CPFConsulente = "";
            CNPJIntermediario = "";
            CPFIntermediario = "";

            // Only emptiness is checked here, not the form of the municipality code.
            if (string.IsNullOrEmpty(cMunicipio))
            {
                msgResultado = NOME_FUNCAO + " o parâmetro 'sCdMunicípio' deve conter o código do IBGE do município que será consultado.";
                return true;
            }
            if (tipoAmbiente != Status.PRODUCAO && tipoAmbiente != Status.HOMOLOGACAO)
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                return true;
            }

            // An empty result from TratarCNPJCPF counts as invalid. Otherwise a value of 14
            // characters is taken as CNPJ and one of 11 as CPF, and any other length fills
            // neither, so that party goes out empty. Reassigning the parameter changes only the
            // local copy. The same rule repeats for the three parties below.
            if (!string.IsNullOrEmpty(CNPJCPFPrestador))
            {
                CNPJCPFPrestador = TrataDados.TratarCNPJCPF(CNPJCPFPrestador);
                if (CNPJCPFPrestador == "")
                {
                    msgResultado = NOME_FUNCAO + " o CNPJ/CPF do prestador não é válido.";
                    return true;
                }
                if (CNPJCPFPrestador.Length == 14) CNPJPrestador = CNPJCPFPrestador;
                else if (CNPJCPFPrestador.Length == 11) CPFPrestador = CNPJCPFPrestador;
            }
            if (!string.IsNullOrEmpty(CNPJCPFTomador))
            {
                CNPJCPFTomador = TrataDados.TratarCNPJCPF(CNPJCPFTomador);
                if (CNPJCPFTomador == "")
                {
                    msgResultado = NOME_FUNCAO + " o CNPJ/CPF do tomador não é válido.";
                    return true;
                }
                if (CNPJCPFTomador.Length == 14) CNPJTomador = CNPJCPFTomador;
                else if (CNPJCPFTomador.Length == 11) CPFTomador = CNPJCPFTomador;
            }
            if (!string.IsNullOrEmpty(CNPJCPFConsulente))
            {
                CNPJCPFConsulente = TrataDados.TratarCNPJCPF(CNPJCPFConsulente);
                if (CNPJCPFConsulente == "")
                {
                    msgResultado = NOME_FUNCAO + " o CNPJ/CPF do consulente não é válido.";
                    return true;
                }
                if (CNPJCPFConsulente.Length == 14) CNPJConsulente = CNPJCPFConsulente;
                else if (CNPJCPFConsulente.Length == 11) CPFConsulente = CNPJCPFConsulente;

            }
            if (!string.IsNullOrEmpty(CNPJCPFIntermediario))
            {
                CNPJCPFIntermediario = TrataDados.TratarCNPJCPF(CNPJCPFIntermediario);
                if (CNPJCPFIntermediario == "")
                {
                    msgResultado = NOME_FUNCAO + " o CNPJ/CPF do Intermediário não é válido.";
                    return true;
                }
                if (CNPJCPFIntermediario.Length == 14) CNPJIntermediario = CNPJCPFIntermediario;
                else if (CNPJCPFIntermediario.Length == 11) CPFIntermediario = CNPJCPFIntermediario;
            }
            return false;
        }

        /// <summary>
        /// Reads the child elements of the root element, with or without an XML declaration before
        /// it; unknown element names are ignored.
        /// </summary>
        private tParams TraformarStringXmlToStruct(string paramsXml)
        {
            // Starts from defaults, with strings null and ints 0. MsgDados and cStat have no case
            // below, so the input never sets them.
            tParams xProNfse = new tParams();
            
            XmlDocument document = new XmlDocument();
            // Whitespace is not preserved, so indentation becomes no node of its own.
            document.PreserveWhitespace = false;
            // LoadXml throws XmlException on malformed or empty input.
            document.LoadXml(paramsXml);
            XmlNode notNode = document.DocumentElement;
            for (int i = 0; i < notNode.ChildNodes.Count; i++)
            {
                // Name matching is exact and case-sensitive. If an element repeats, the last one
                // wins because each case overwrites its field.
                string xName = notNode.ChildNodes[i].Name.ToString();
                // InnerText joins the text of all descendants, so a child holding nested markup
                // yields its flattened text, trimmed at both ends.
                string xValue = notNode.ChildNodes[i].InnerText.Trim();
                switch (xName)
                {
                    case "CdMunicipio":
                        xProNfse.CdMunicipio = xValue;
                        break;
                    case "NomeCertificado":
                        xProNfse.NomeCertificado = xValue;
                        break;
                    // A value that is not an integer is ignored and TipoAmbiente keeps 0.
                    case "TipoAmbiente":
                        if(int.TryParse(xValue, out int vInt)) xProNfse.TipoAmbiente = vInt;
                        break;
                    case "Versao":
                        xProNfse.Versao = xValue;
                        break;
                    case "MsgResultado":
                        xProNfse.MsgResultado = xValue;
                        break;
                    case "CNPJCPFConsulente":
                        xProNfse.CNPJCPFConsulente = xValue;
                        break;
                    case "IMConsulente":
                        xProNfse.IMConsulente = xValue;
                        break;
                    case "CNPJCPFPrestador":
                        xProNfse.CNPJCPFPrestador = xValue;
                        break;
                    case "IMPrestador":
                        xProNfse.IMPrestador = xValue;
                        break;
                    // The element is named NumeroNfse with lowercase 'fse', the same name
                    // ConverteToXML writes.
                    case "NumeroNfse":
                        xProNfse.NumeroNFSe = xValue;
                        break;
                    case "DataInicialEmissao":
                        xProNfse.DataInicialEmissao = xValue;
                        break;
                    case "DataFinalEmissao":
                        xProNfse.DataFinalEmissao = xValue;
                        break;
                    case "DataInicialCompetencia":
                        xProNfse.DataInicialCompetencia = xValue;
                        break;
                    case "DataFinalCompetencia":
                        xProNfse.DataFinalCompetencia = xValue;
                        break;
                    case "CNPJCPFTomador":
                        xProNfse.CNPJCPFTomador = xValue;
                        break;
                    case "IMTomador":
                        xProNfse.IMTomador = xValue;
                        break;
                    case "CNPJCPFIntermediario":
                        xProNfse.CNPJCPFIntermediario = xValue;
                        break;
                    case "IMIntermediario":
                        xProNfse.IMIntermediario = xValue;
                        break;
                    case "Pagina":
                        xProNfse.Pagina = xValue;
                        break;
                    case "ListaNFSe":
                        xProNfse.ListaNFSe = xValue;
                        break;
                    case "ProximaPag":
                        xProNfse.ProximaPag = xValue;
                        break;
                    case "ListaMensagemRetorno":
                        xProNfse.ListaMensagemRetorno = xValue;
                        break;
                    case "SoapMsgTx":
                        xProNfse.SoapMsgTx = xValue;
                        break;
                    case "SoapMsgRx":
                        xProNfse.SoapMsgRx = xValue;
                        break;
                    case "Proxy":
                        xProNfse.Proxy = xValue;
                        break;
                    case "Usuario":
                        xProNfse.Usuario = xValue;
                        break;
                    case "Senha":
                        xProNfse.Senha = xValue;
                        break;
                    case "Licenca":
                        xProNfse.Licenca = xValue;
                        break;
                }
            }
            return xProNfse;
        }

        /// <summary>
        /// Writes every struct field under a Param root, including MsgDados and cStat. It uses the
        /// element names the parser reads, so the output can be sent back as input. A null field
        /// becomes an empty element.
        /// </summary>
        private string ConverteToXML(tParams vParams)
        {
            var xDoc = new XDocument(
                new XElement("Param",
                        new XElement("CdMunicipio", vParams.CdMunicipio),
                        new XElement("NomeCertificado", vParams.NomeCertificado),
                        new XElement("TipoAmbiente", vParams.TipoAmbiente),
                        new XElement("Versao", vParams.Versao),
                        new XElement("MsgDados", vParams.MsgDados),
                        new XElement("cStat", vParams.cStat),
                        new XElement("MsgResultado", vParams.MsgResultado),
                        new XElement("CNPJCPFConsulente", vParams.CNPJCPFConsulente),
                        new XElement("IMConsulente", vParams.IMConsulente),
                        new XElement("CNPJCPFPrestador", vParams.CNPJCPFPrestador),
                        new XElement("IMPrestador", vParams.IMPrestador),
                        new XElement("NumeroNfse", vParams.NumeroNFSe),
                        new XElement("DataInicialEmissao", vParams.DataInicialEmissao),
                        new XElement("DataFinalEmissao", vParams.DataFinalEmissao),
                        new XElement("DataInicialCompetencia", vParams.DataInicialCompetencia),
                        new XElement("DataFinalCompetencia", vParams.DataFinalCompetencia),
                        new XElement("CNPJCPFTomador", vParams.CNPJCPFTomador),
                        new XElement("IMTomador", vParams.IMTomador),
                        new XElement("CNPJCPFIntermediario", vParams.CNPJCPFIntermediario),
                        new XElement("IMIntermediario", vParams.IMIntermediario),
                        new XElement("Pagina", vParams.Pagina),
                        new XElement("ListaNFSe", vParams.ListaNFSe),
                        new XElement("ProximaPag", vParams.ProximaPag),
                        new XElement("ListaMensagemRetorno", vParams.ListaMensagemRetorno),
                        new XElement("SoapMsgTx", vParams.SoapMsgTx),
                        new XElement("SoapMsgRx", vParams.SoapMsgRx),
                        new XElement("Proxy", vParams.Proxy),
                        new XElement("Usuario", vParams.Usuario),
                        new XElement("Senha", vParams.Senha),
                        new XElement("Licenca", vParams.Licenca)
                    )
                );
            // XDocument.ToString() gives indented XML without an XML declaration.
            return xDoc.ToString();                
        }
        /// <summary>
        /// A value type: passing it to ConverteToXML copies it, while out and ref arguments in the
        /// main method write straight into the fields of its local variable.
        /// </summary>
        private struct tParams
        {
            public string CdMunicipio;
            public string NomeCertificado;
            public int TipoAmbiente;
            public string Versao;
            public string MsgDados;
            public int cStat;
            public string MsgResultado;
            public string CNPJCPFConsulente;
            public string IMConsulente;
            public string CNPJCPFPrestador;
            public string IMPrestador;
            public string NumeroNFSe;
            public string DataInicialEmissao;
            public string DataFinalEmissao;
            public string DataInicialCompetencia;
            public string DataFinalCompetencia;
            public string CNPJCPFTomador;
            public string IMTomador;
            public string CNPJCPFIntermediario;
            public string IMIntermediario;
            public string Pagina;
            public string ListaNFSe;
            public string ProximaPag;
            public string ListaMensagemRetorno;
            public string SoapMsgTx;
            public string SoapMsgRx;
            public string Proxy;
            public string Usuario;
            public string Senha;
            public string Licenca;
        }
    }
}
