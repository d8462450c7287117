/*
 * Sends an extension request event for NF-e items, with every input and output carried in one XML
 * string that the caller passes by ref. EnviarPedProrrog parses that string into the private
 * tParams struct, validates it and fills in a certificate name if needed. It then calls the
 * library's EnviaPedProrrog and, on cStat 135 with a non-empty reply, saves the reply to
 * arquivoRetorno. On every exit it serializes the struct back into XmlvParams, so messages and
 * results reach the caller through that same string. itemPedido forwards directly to the library.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Garlerex.Util;

namespace Garlerex.Servicos.NFe
{
    internal class EnviaPedProrrog
    {
        /// <summary>
        /// Flat holder for every value exchanged through the XML string. Because it is a struct,
        /// each method works on its own copy, so EnviarPedProrrog must write it out with
        /// ConverteToXML for any change to reach the caller.
        /// </summary>
        private struct tParams
        {
            public String siglaWS;
            public Int32 tipoAmbiente;
            public String nomeCertificado;
            public String versao;
            public String msgDados;
            public String msgRetWS;
            public Int32 cStat;
            public String msgResultado;
            public String chaveNFe;
            /// <summary>
            /// Read from and written to the element named nProtocolo, not nProt.
            /// </summary>
            public String nProt;
            /// <summary>
            /// Holds the itemPedido markup cut out of the itensPedido element, or an empty string
            /// when none was found.
            /// </summary>
            public String itensPedido;
            public String tpEvento;
            public Int32 textoAcentuado;
            public Int32 nroSeq;
            public String dataEvento;
            public String retNroProtocolo;
            public String retDhProtocolo;
            public String xmlRetornoAutorizado;
            public String msgRetGravacao;
            public Int32 statusGravacao;
            public String arquivoRetorno;
            public String proxy;
            /// <summary>
            /// Read from and written to the element named usuarioProxy.
            /// </summary>
            public String usuario;
            public String senha;
            public String licenca;
        };

        #region Declaração de variáveis de escopo da classe

        /// <summary>
        /// Library object used for the certificate lookup, the web call and itemPedido.
        /// </summary>
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        #endregion

        #region Envia Pedido de Prorrogação

        /// <summary>
        /// Returns false when validation or the certificate lookup fails, and true once the web
        /// call has been made. In both cases XmlvParams is replaced by the serialized struct, from
        /// which the caller reads msgResultado, cStat and the protocol fields. A malformed
        /// XmlvParams makes LoadXml throw before anything is sent.
        /// </summary>
        internal Boolean EnviarPedProrrog(ref String XmlvParams)
        {
            tParams _Params = TraformarStringXmlToStruct(XmlvParams);
            /* ValidarEnviarPedProrrog */
            /* param  	     :
             * param  	     : out String msgResultado, // mensagem de retorno
             * param  	     : out String siglaWS,
             * param  	     : out String versao, // versão do xml 
             * param  	     : out int tipoAmbiente, // Tipo de ambiente
             * param  	     : out String pathXMLAutorizado, // Path do arquivo XML
             * param  	     : out String chaveNFe, // Chave da NFe
             * param  	     : out String nProt, // numero do protocolo
             * param  	     : out String itensPedido, // XML dos itens que serão prorrogados
             * param  	     : out String tpEvento, // tipo do evento
             * param  	     : out int iTextoAcentuado // informa que o texto está acentuado
             * param  	     : out int nSeqEvento  // numero seqüencial do evento
             * retorno      : true se não validou, false se validou
             * descrição    : validar a entrada de dados para a função EnviarPedProrrog
             */
            if (ValidarEnviarPedProrrog(ref _Params.msgResultado, _Params.siglaWS, _Params.versao, _Params.tipoAmbiente, _Params.arquivoRetorno, _Params.chaveNFe, _Params.tpEvento, 
                _Params.nroSeq, _Params.textoAcentuado, _Params.nProt, _Params.itensPedido))
            {
                // Writing the struct back before returning is what delivers msgResultado to the
                // caller; no other output carries it.
                XmlvParams = ConverteToXML(_Params);
                return false;
            }

            // A certificate code above 5402 ends the call, keeping the library's code and message
            // in the struct.
            if (String.IsNullOrEmpty(_Params.nomeCertificado))
            {
                //verifica o nome do certificado 
                _Params.cStat = nfe.PegaNomeCertificado(ref _Params.nomeCertificado, ref _Params.msgResultado);
                if (_Params.cStat > 5402)
                {
                    XmlvParams = ConverteToXML(_Params);
                    return false;
                }

            }

            // The library fills msgDados, msgRetWS, cStat, msgResultado and both protocol fields
            // of the struct by ref, and its return value becomes xmlRetornoAutorizado.
            _Params.xmlRetornoAutorizado = nfe.EnviaPedProrrog(_Params.siglaWS, _Params.tipoAmbiente, _Params.nomeCertificado, _Params.versao, ref _Params.msgDados, ref _Params.msgRetWS, 
                                                               ref _Params.cStat, ref _Params.msgResultado, _Params.chaveNFe, _Params.nProt, _Params.itensPedido, _Params.tpEvento, 
                                                               _Params.textoAcentuado, _Params.nroSeq, _Params.dataEvento, ref _Params.retNroProtocolo, ref _Params.retDhProtocolo,
                                                               _Params.proxy, _Params.usuario, _Params.senha, _Params.licenca);

            // Only code 135 with a non-empty reply is saved. A failed save sets statusGravacao to
            // -1 and leaves the reason in msgRetGravacao, and the method still returns true.
            if ((_Params.cStat == 135) && (_Params.xmlRetornoAutorizado != ""))
            {
                //grava o arquivo retornado em arquivo XML
                Boolean Grava = Util.ManipulaArquivos.GravarArquivo(out _Params.msgRetGravacao, _Params.xmlRetornoAutorizado, _Params.arquivoRetorno);
                if (!Grava)
                {
                    _Params.statusGravacao = -1;
                }
            }
            XmlvParams = ConverteToXML(_Params);
            return true;
        }
        

        #region Valida Enviar Pedido de Prorrogação

        /// <summary>
        /// No cStat is set here; msgResultado alone reports the first check that fails, in the
        /// order shown. arquivoRetorno needs an existing directory, chaveNFe exactly 44 characters
        /// and tpEvento any non-empty value. nroSeq must be 1 to 20, textoAcentuado 0 or 1, nProt
        /// exactly 15 characters and itensPedido non-empty. chaveNFe and nProt must be present in
        /// the input XML, because their Length is read directly.
        /// </summary>
        private Boolean ValidarEnviarPedProrrog(ref String msgResultado, String siglaWS, String versao,  Int32 tipoAmbiente, String pathXMLAutorizado,
            String chaveNFe, String tpEvento, Int32 nSeqEvento, Int32 textoAcentuado, String nProt, String itensPedido)
        {

            if (String.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeEnviaPedProrrog: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            else
            {
                if (String.IsNullOrEmpty(versao))
                {
                    msgResultado = "NFeEnviaPedProrrog: parâmetro 'versão' é obrigatório.";
                    return true;
                }
                else
                {
                    if (tipoAmbiente != (int)VLB.TipoAmbiente.VLB_TPAMB_PRODUCAO && tipoAmbiente != (int)VLB.TipoAmbiente.VLB_TPAMB_HOMOLOGACAO)
                    {
                        msgResultado = "NFeEnviaPedProrrog: o código de tipo de ambiente não é válida.";
                        return true;
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(pathXMLAutorizado) || !Directory.Exists(Path.GetDirectoryName(pathXMLAutorizado)))
                        {
                            msgResultado = "NFeEnviaPedProrrog: o diretorio informado no parâmetro 'sArquivoRetorno' não é válido ou não foi informado.";
                            return true;
                        }
                        else
                        {
                            if (chaveNFe.Length != 44)
                            {
                                msgResultado = "NFeEnviaPedProrrog: a chave da NF-e está em branco, ou não possui 44 caracteres.";
                                return true;
                            }
                            else
                            {
                                if (String.IsNullOrEmpty(tpEvento))
                                {
                                    msgResultado = "NFeEnviaPedProrrog:o parâmetro sTpEvento não foi informado.";
                                    return true;
                                }
                                else
                                {
                                    // For example, nroSeq 0 fails here, and 0 is also what a
                                    // missing or non-numeric nroSeq element leaves in the struct.
                                    if (nSeqEvento < 1 || nSeqEvento > 20)
                                    {
                                        msgResultado = "NFeEnviaPedProrrog: o número da sequência da CC-e deve estar entre 1 e 20!";
                                        return true;
                                    }
                                    else
                                    {
                                        if ((textoAcentuado < 0) || (textoAcentuado > 1))
                                        {
                                            msgResultado = "NFeEnviaPedProrrog: o parâmetro iTextoAcentuado deve ser 0 (texto não acentuado) ou 1 (texto acentuado).";
                                            return true;
                                        }
                                        else
                                        {
                                            if (nProt.Length != 15)
                                            {
                                                msgResultado = "NFeEnviaPedProrrog: a parâmetro snProt está em branco, ou não possui 15 caracteres.";
                                                return true;
                                            }
                                            else
                                            {
                                                // This also catches an itensPedido element whose
                                                // markup held no "<itemPedido " tag, because parsing
                                                // then stores an empty string.
                                                if (String.IsNullOrEmpty(itensPedido))
                                                {
                                                    msgResultado = "NFeEnviaPedProrrog: nenhum item informado para prorrogação.";
                                                    return true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Passes the item number and quantity unchanged to the library's itemPedido and returns
        /// its string.
        /// </summary>
        internal String itemPedido(String numItem, String qtdeItens)
        {
            return nfe.itemPedido(numItem, qtdeItens);
        }

        /// <summary>
        /// Fills a new tParams from the root element's children, matched by element name. Unknown
        /// names are ignored, a repeated name keeps its last value, and numeric fields stay 0 when
        /// their text does not parse as an int.
        /// </summary>
        private tParams TraformarStringXmlToStruct(String paramsXml)
        {
            String strElement, strInnerText;
            int iValor;

            tParams strParams = new tParams();

            // With whitespace preserved, indentation between elements becomes whitespace nodes;
            // their names match no case and fall to default.
            XmlDocument xmlDoc = new XmlDocument()
            {
                PreserveWhitespace = true
            };
            xmlDoc.LoadXml(paramsXml);

            // The parameter element is the document's root element, with or without a leading
            // node such as an XML declaration.
            XmlNode xmlNodeInfNFe = xmlDoc.DocumentElement;

            for (int i = 0; i < xmlNodeInfNFe.ChildNodes.Count; i++)
            {
                strElement = xmlNodeInfNFe.ChildNodes[i].Name.ToString();
                // Inner text is trimmed once here for every element; itensPedido is the only field
                // taken from the element's markup instead.
                strInnerText = xmlNodeInfNFe.ChildNodes[i].InnerText.Trim();

                switch (strElement)
                {
                    case "siglaWS":
                        strParams.siglaWS = strInnerText.Trim();
                        break;
                    case "tipoAmbiente":
                        if (int.TryParse(strInnerText, out iValor))
                            strParams.tipoAmbiente = iValor;
                        break;
                    case "nomeCertificado":
                        strParams.nomeCertificado = strInnerText.Trim();
                        break;
                    case "versao":
                        strParams.versao = strInnerText.Trim();
                        break;
                    case "msgDados":
                        strParams.msgDados = strInnerText.Trim();
                        break;
                    case "msgRetWS":
                        strParams.msgRetWS = strInnerText.Trim();
                        break;
                    case "cStat":
                        if (int.TryParse(strInnerText, out iValor))
                            strParams.cStat = iValor;
                        break;
                    case "msgResultado":
                        strParams.msgResultado = strInnerText.Trim();
                        break;
                    case "chaveNFe":
                        strParams.chaveNFe = strInnerText.Trim();
                        break;
                    case "nProtocolo":
                        strParams.nProt = strInnerText.Trim();
                        break;
                    case "itensPedido":
                        // The element's markup is cut from the first "<itemPedido " to the end of
                        // the last "</itemPedido>", and 13 is that closing tag's length. For
                        // "<itensPedido><itemPedido a="1">x</itemPedido></itensPedido>", iIni is
                        // 13 and iFim is 32, so 32 characters are kept: exactly the one itemPedido
                        // element. The search needs a space after the tag name, so an itemPedido
                        // with no attributes is not found and the field becomes empty.
                        strParams.itensPedido = xmlNodeInfNFe.ChildNodes[i].OuterXml;
                        int iIni = strParams.itensPedido.IndexOf("<itemPedido ");
                        int iFim = strParams.itensPedido.LastIndexOf("</itemPedido>");
                        if (iIni >= 0 && iFim > iIni)
                            strParams.itensPedido = strParams.itensPedido.Substring(iIni, iFim - iIni + 13);
                        else
                            strParams.itensPedido = "";
                        break;
                    case "tpEvento":
                        strParams.tpEvento = strInnerText.Trim();
                        break;
                    case "textoAcentuado":
                        if (int.TryParse(strInnerText, out iValor))
                            strParams.textoAcentuado = iValor;
                        break;
                    case "nroSeq":
                        if (int.TryParse(strInnerText, out iValor))
                            strParams.nroSeq = iValor;
                        break;
                    case "dataEvento":
                        strParams.dataEvento = strInnerText.Trim();
                        break;
                    case "retNroProtocolo":
                        strParams.retNroProtocolo = strInnerText.Trim();
                        break;
                    case "retDhProtocolo":
                        strParams.retDhProtocolo = strInnerText.Trim();
                        break;
                    case "xmlRetornoAutorizado":
                        strParams.xmlRetornoAutorizado = strInnerText.Trim();
                        break;
                    case "msgRetGravacao":
                        strParams.msgRetGravacao = strInnerText.Trim();
                        break;
                    case "statusGravacao":
                        if (int.TryParse(strInnerText, out iValor))
                            strParams.statusGravacao = iValor;
                        break;
                    case "arquivoRetorno":
                        strParams.arquivoRetorno = strInnerText.Trim();
                        break;
                    case "proxy":
                        strParams.proxy = strInnerText.Trim();
                        break;
                    case "usuarioProxy":
                        strParams.usuario = strInnerText.Trim();
                        break;
                    case "senha":
                        strParams.senha = strInnerText;
                        break;
                    case "licenca":
                        strParams.licenca = strInnerText.Trim();
                        break;
                    default:
                        break;
                }
            }
            return strParams;
        }

        /// <summary>
        /// Serializes every field under a Param root, using the same element names the parser
        /// reads. Null strings become empty elements, ints are written as numbers, and
        /// XDocument.ToString emits no XML declaration. itensPedido is written as text content, so
        /// its markup is escaped rather than nested as elements.
        /// </summary>
        private String ConverteToXML(tParams vParams)
        {
            XDocument xDoc = new XDocument(
                new XElement("Param",
                    new XElement("siglaWS", vParams.siglaWS),
                    new XElement("tipoAmbiente", vParams.tipoAmbiente),
                    new XElement("nomeCertificado", vParams.nomeCertificado),
                    new XElement("versao", vParams.versao),
                    new XElement("msgDados", vParams.msgDados),
                    new XElement("msgRetWS", vParams.msgRetWS),
                    new XElement("cStat", vParams.cStat),
                    new XElement("msgResultado", vParams.msgResultado),
                    new XElement("chaveNFe", vParams.chaveNFe),
                    new XElement("nProtocolo", vParams.nProt),
                    new XElement("itensPedido", vParams.itensPedido),
                    new XElement("tpEvento", vParams.tpEvento),
                    new XElement("textoAcentuado", vParams.textoAcentuado),
                    new XElement("nroSeq", vParams.nroSeq),
                    new XElement("dataEvento", vParams.dataEvento),
                    new XElement("retNroProtocolo", vParams.retNroProtocolo),
                    new XElement("retDhProtocolo", vParams.retDhProtocolo),
                    new XElement("xmlRetornoAutorizado", vParams.xmlRetornoAutorizado),
                    new XElement("msgRetGravacao", vParams.msgRetGravacao),
                    new XElement("statusGravacao", vParams.statusGravacao),
                    new XElement("arquivoRetorno", vParams.arquivoRetorno),
                    new XElement("proxy", vParams.proxy),
                    new XElement("usuarioProxy", vParams.usuario),
                    new XElement("senha", vParams.senha),
                    new XElement("licenca", vParams.licenca)
                    )
                );

            return xDoc.ToString();
        }
        #endregion
    }
}
