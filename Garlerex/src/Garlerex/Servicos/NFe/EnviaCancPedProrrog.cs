/*
 * Sends an event request through the NFe_Util_2G library, with every input and output carried in
 * one XML parameter string. EnviarCancPedProrrog parses that string into a tParams struct,
 * validates it, fills in the certificate name when blank and calls the library. It writes the
 * returned XML to ArquivoRetorno only for status 135. After parsing, every path serializes the
 * struct back into the same ref string, so callers read results from the XML; the boolean is false
 * only when validation or the certificate lookup stops the call.
 */
using System;
using System.Xml.Linq;


namespace Garlerex.Servicos.NFe
{
    internal class EnviaCancPedProrrog
    {
        internal bool EnviarCancPedProrrog(ref string XmlvParams)
        {
            // LoadXml inside the parser throws on malformed XML and nothing here catches it, so in
            // that case the ref string is left as it was.
            tParams w = TraformarStringXmlToStruct(XmlvParams);

            // w is a local struct, so passing its fields by ref lets the validator and the library
            // write straight into the copy that is serialized back. The validator receives
            // ArquivoRetorno in its pathXMLAutorizado parameter.
            if (ValidarEnviarCancPedProrrog(ref w.MsgResultado, w.SiglaWS, w.Versao, w.TipoAmbiente, w.ArquivoRetorno, w.ChaveNFe, w.TpEvento, w.NroSeq, w.IdPedidoCancelado, w.TextoAcentuado, w.nProt))
            {
                // A validation failure still returns the whole parameter XML, now carrying
                // MsgResultado.
                XmlvParams = ConverteToXML(w);
                return false;
            }
            else
            {
                //Pega nome certificado abastecido a partir da PK do Licenciado
                if (string.IsNullOrEmpty(w.NomeCertificado))
                {
                    // Above 5402 the call stops, and the serialized XML carries the cStat and
                    // MsgResultado set by the lookup.
                    w.cStat = nfe.PegaNomeCertificado(ref w.NomeCertificado, ref w.MsgResultado);
                    if (w.cStat > 5402)
                    {
                        XmlvParams = ConverteToXML(w);
                        return false;
                    }
                }

                // The returned XML goes to XMLRetorno, while MsgDados, MsgRetWS, cStat,
                // MsgResultado, RetNroProtocolo and RetDhProtocolo come back through ref.
                w.XMLRetorno = nfe.EnviaCancPedProrrog(w.SiglaWS, w.TipoAmbiente, w.NomeCertificado, w.Versao, ref w.MsgDados, ref w.MsgRetWS, ref w.cStat, ref w.MsgResultado,
                                                                            w.ChaveNFe, w.TpEvento, w.IdPedidoCancelado, w.nProt, w.TextoAcentuado, w.NroSeq, w.DataEvento,
                                                                            ref w.RetNroProtocolo, ref w.RetDhProtocolo, w.Proxy, w.Usuario, w.Senha, w.Licenca);

                // Only status 135 with non-empty XML is written; any other status leaves the file
                // alone and still returns true.
                if (w.cStat == 135 && w.XMLRetorno != "")
                {
                    bool gravaStatus = Garlerex.Util.ManipulaArquivos.GravarArquivo(out w.MsgRetGravacao, w.XMLRetorno, w.ArquivoRetorno);
                    if (gravaStatus == false)
                    {
                        // A failed write shows only in StatusGravacao -1 and in the MsgRetGravacao
                        // text from GravarArquivo; the return value stays true.
                        w.StatusGravacao = -1;
                    }
                }
                XmlvParams = ConverteToXML(w);

                return true;
            }
        }

        /// <summary>
        /// Returns true at the first failing rule, in this order, with msgResultado set: sigla and
        /// version present, environment 1 or 2, an existing directory for the return file, a
        /// 44-character key, an event type, a sequence from 1 to 20, a cancelled-request id,
        /// TextoAcentuado 0 or 1, and a 15-character nProt. Lengths are counted on the trimmed
        /// strings; their characters are not checked.
        /// </summary>
        private bool ValidarEnviarCancPedProrrog(ref string msgResultado, string siglaWS, string versao, int tipoAmbiente, string pathXMLAutorizado,
                                                string chaveNFe, string tpEvento, int nSeqEvento, string idPedidoCancelado, int textoAcentuado, string nProt)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeEnviaCancPedProrrog: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            else if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeEnviaCancPedProrrog: parâmetro 'versão' é obrigatório.";
                return true;
            }
            else if ((tipoAmbiente != 1) && (tipoAmbiente != 2))
            {
                msgResultado = "NFeEnviaCancPedProrrog: o código de tipo de ambiente não é válida.";
                return true;
            }
            else if (string.IsNullOrEmpty(pathXMLAutorizado) || !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathXMLAutorizado)))
            {
                msgResultado = "NFeEnviaCancPedProrrog: o diretorio informado no parâmetro 'sArquivoRetorno' não é válido ou não foi informado.";
                return true;
            }
            else if (chaveNFe == null || chaveNFe.Length != 44)
            {
                msgResultado = "NFeEnviaCancPedProrrog: a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }
            else if (string.IsNullOrEmpty(tpEvento))
            {
                msgResultado = "NFeEnviaCancPedProrrog:o parâmetro sTpEvento não foi informado.";
                return true;
            }
            else if (nSeqEvento < 1 || nSeqEvento > 20)
            {
                msgResultado = "NFeEnviaCancPedProrrog: o número da sequência da CC-e deve estar entre 1 e 20!";
                return true;
            }
            else if (string.IsNullOrEmpty(idPedidoCancelado))
            {
                msgResultado = "NFeEnviaCancPedProrrog: o parâmetro sIdPedidoCancelado não foi informado.";
                return true;
            }
            else if (textoAcentuado < 0 || textoAcentuado > 1)
            {
                msgResultado = "NFeEnviaCancPedProrrog: o parâmetro iTextoAcentuado deve ser 0 (texto não acentuado) ou 1 (texto acentuado).";
                return true;
            }
            else if (nProt == null || nProt.Length != 15)
            {
                msgResultado = "NFeEnviaCancPedProrrog: a parâmetro snProt está em branco, ou não possui 15 caracteres.";
                return true;
            }

            return false;
        }

        /// <summary>
        /// One library instance per object, used for both the certificate lookup and the event
        /// call.
        /// </summary>
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// One field per parameter tag, serving as both input and output; string fields absent from
        /// the input stay null and int fields stay 0 until something sets them.
        /// </summary>
        struct tParams
        {
            public string SiglaWS;
            public int TipoAmbiente;
            public string NomeCertificado;
            public string Versao;
            public string MsgDados;
            public string MsgRetWS;
            public int cStat;
            public string MsgResultado;
            public string ChaveNFe;
            public string TpEvento;
            public string IdPedidoCancelado;
            /// <summary>
            /// Read from and written to the tag nProtocolo, not nProt.
            /// </summary>
            public string nProt;
            public int TextoAcentuado;
            public int NroSeq;
            public string DataEvento;
            public string RetNroProtocolo;
            public string RetDhProtocolo;
            public string XMLRetorno;
            public string MsgRetGravacao;
            public int StatusGravacao;
            public string ArquivoRetorno;
            public string Proxy;
            public string Usuario;
            public string Senha;
            public string Licenca;
        }

        /// <summary>
        /// The parameter group is the root element, with or without an XML declaration before it.
        /// </summary>
        private tParams TraformarStringXmlToStruct(string paramsXml)
        {
            // Each direct child of the root is matched by exact, case-sensitive tag name; unknown
            // tags and comment nodes fall to default and are ignored, and a repeated tag
            // overwrites the earlier value.
            string w_tag;
            string w_tagValue;
            int numInt;
            tParams w_parm = new tParams();
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // With whitespace not preserved, indentation between tags is not loaded as child
            // nodes, so the loop does not see it.
            doc.PreserveWhitespace = false;
            doc.LoadXml(paramsXml);

            System.Xml.XmlNode groupNode = doc.DocumentElement;
            for (int count = 0; count < groupNode.ChildNodes.Count; count++)
            {
                w_tag = groupNode.ChildNodes[count].Name.ToString();
                // InnerText joins all descendant text and is trimmed once here, so the later Trim
                // calls and the untrimmed Senha case all store the same trimmed value.
                w_tagValue = groupNode.ChildNodes[count].InnerText.Trim();
                switch (w_tag)
                {
                    case "SiglaWS":
                        w_parm.SiglaWS = w_tagValue.Trim();
                        break;
                    case "TipoAmbiente":
                        // A numeric tag that fails TryParse, such as an empty element or the text
                        // abc, leaves its field at 0; for TipoAmbiente or NroSeq that value then
                        // fails validation, while TextoAcentuado 0 passes.
                        if (int.TryParse(w_tagValue, out numInt)) w_parm.TipoAmbiente = numInt;
                        break;
                    case "NomeCertificado":
                        w_parm.NomeCertificado = w_tagValue.Trim();
                        break;
                    case "Versao":
                        w_parm.Versao = w_tagValue.Trim();
                        break;
                    case "MsgDados":
                        w_parm.MsgDados = w_tagValue.Trim();
                        break;
                    case "MsgRetWS":
                        w_parm.MsgRetWS = w_tagValue.Trim();
                        break;
                    case "cStat":
                        if (int.TryParse(w_tagValue, out numInt)) w_parm.cStat = numInt;
                        break;
                    case "MsgResultado":
                        w_parm.MsgResultado = w_tagValue.Trim();
                        break;
                    case "ChaveNFe":
                        w_parm.ChaveNFe = w_tagValue.Trim();
                        break;
                    case "TpEvento":
                        w_parm.TpEvento = w_tagValue.Trim();
                        break;
                    case "IdPedidoCancelado":
                        w_parm.IdPedidoCancelado = w_tagValue.Trim();
                        break;
                    case "nProtocolo":
                        w_parm.nProt = w_tagValue.Trim();
                        break;
                    case "TextoAcentuado":
                        if (int.TryParse(w_tagValue, out numInt)) w_parm.TextoAcentuado = numInt;
                        break;
                    case "NroSeq":
                        if (int.TryParse(w_tagValue, out numInt)) w_parm.NroSeq = numInt;
                        break;
                    case "DataEvento":
                        w_parm.DataEvento = w_tagValue.Trim();
                        break;
                    case "RetNroProtocolo":
                        w_parm.RetNroProtocolo = w_tagValue.Trim();
                        break;
                    case "RetDhProtocolo":
                        w_parm.RetDhProtocolo = w_tagValue.Trim();
                        break;
                    case "XMLRetorno":
                        w_parm.XMLRetorno = w_tagValue.Trim();
                        break;
                    case "MsgRetGravacao":
                        w_parm.MsgRetGravacao = w_tagValue.Trim();
                        break;
                    case "StatusGravacao":
                        if (int.TryParse(w_tagValue, out numInt)) w_parm.StatusGravacao = numInt;
                        break;
                    case "ArquivoRetorno":
                        w_parm.ArquivoRetorno = w_tagValue.Trim();
                        break;
                    case "Proxy":
                        w_parm.Proxy = w_tagValue.Trim();
                        break;
                    case "Usuario":
                        w_parm.Usuario = w_tagValue.Trim();
                        break;
                    case "Senha":
                        w_parm.Senha = w_tagValue;
                        break;
                    case "Licenca":
                        w_parm.Licenca = w_tagValue.Trim();
                        break;
                    default:
                        break;
                }
            }
            return w_parm;
        }

        /// <summary>
        /// Writes every field under a Param root in a fixed order. A null string becomes an empty
        /// element, which the parser reads back as an empty string, and an int is written as its
        /// decimal text.
        /// </summary>
        private string ConverteToXML(tParams vParams)
        {
            XDocument doc = new XDocument(
                    new XElement("Param",
                        new XElement("SiglaWS", vParams.SiglaWS),
                        new XElement("TipoAmbiente", vParams.TipoAmbiente),
                        new XElement("NomeCertificado", vParams.NomeCertificado),
                        new XElement("Versao", vParams.Versao),
                        new XElement("MsgDados", vParams.MsgDados),
                        new XElement("MsgRetWS", vParams.MsgRetWS),
                        new XElement("cStat", vParams.cStat),
                        new XElement("MsgResultado", vParams.MsgResultado),
                        new XElement("ChaveNFe", vParams.ChaveNFe),
                        new XElement("TpEvento", vParams.TpEvento),
                        new XElement("IdPedidoCancelado", vParams.IdPedidoCancelado),
                        new XElement("nProtocolo", vParams.nProt),
                        new XElement("TextoAcentuado", vParams.TextoAcentuado),
                        new XElement("NroSeq", vParams.NroSeq),
                        new XElement("DataEvento", vParams.DataEvento),
                        new XElement("RetNroProtocolo", vParams.RetNroProtocolo),
                        new XElement("RetDhProtocolo", vParams.RetDhProtocolo),
                        new XElement("XMLRetorno", vParams.XMLRetorno),
                        new XElement("MsgRetGravacao", vParams.MsgRetGravacao),
                        new XElement("StatusGravacao", vParams.StatusGravacao),
                        new XElement("ArquivoRetorno", vParams.ArquivoRetorno),
                        new XElement("Proxy", vParams.Proxy),
                        new XElement("Usuario", vParams.Usuario),
                        new XElement("Senha", vParams.Senha),
                        new XElement("Licenca", vParams.Licenca)
                        )
            );
            // XDocument.ToString leaves out the XML declaration and indents the elements; the
            // parser accepts that form.
            return doc.ToString();
        }
    }
}
