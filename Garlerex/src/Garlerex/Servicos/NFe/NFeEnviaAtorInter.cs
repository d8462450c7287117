/*
 * Sends an event that names an authorized CNPJ/CPF for an NF-e key through
 * NFe_Util_2G.Util.EnviaAtorInter, with all parameters and results carried in one XML string.
 * NFeEnviarAtorInter parses the string into tParams, normalizes both CNPJ/CPF values and validates
 * them. It then resolves the certificate name, checks the license, calls the service and, when
 * cStat is 135, writes the returned protocol XML to PathArquivoXML. ConverteToXML serializes the
 * struct back using the same tag names the parser accepts, so the output can be parsed again.
 */
using System;
using Util;
using System.Xml;
using System.Xml.Linq;
using Garlerex.Util;

namespace Garlerex.Servicos.NFe
{
    internal class NFeEnviaAtorInter
    {
        /// <summary>
        /// On every return XmlvParams is rewritten, so the caller reads msgResultado and cStat there.
        /// </summary>
        internal bool NFeEnviarAtorInter(ref string XmlvParams)
        {
            // A fresh helper is created for each call and used for both the certificate lookup and
            // the service call.
            NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();
            // Parsing comes first, and malformed XML makes LoadXml throw, so the exception leaves
            // without rewriting XmlvParams.
            tParams vParams = TraformarStringXmlToStruct(XmlvParams);

            // Both identifiers go through TrataDados.TratarCNPJCPF before validation, so the
            // emptiness checks see the processed values.
            vParams.CNPJCPFAutor = TrataDados.TratarCNPJCPF(vParams.CNPJCPFAutor);
            vParams.CNPJCPFAutorizado = TrataDados.TratarCNPJCPF(vParams.CNPJCPFAutorizado);

            // A failed check changes only msgResultado, and cStat keeps whatever value the input
            // held, or 0 if the tag was absent.
            if (!ValidarEnviarAtorInter("NFeEnviarAtorInter:", ref vParams.msgResultado,vParams.versao, vParams.tipoAmbiente,
                vParams.CNPJCPFAutor, vParams.chaveNFe, vParams.CNPJCPFAutorizado, vParams.tpAutor, vParams.tpAutorizacao))
            {
                // The struct is serialized even on failure, carrying the normalized CNPJ/CPF
                // values and the error message back.
                XmlvParams = ConverteToXML(vParams);
                return false;
            }

            // Here the certificate is resolved before the license check, the reverse of the order
            // in InutilizarNroNF.
            if (string.IsNullOrEmpty(vParams.nomeCertificado))
            {
                // A result above 5402 stops the call, and because the code is not stored, the
                // output's cStat is unchanged from the input.
                int tmp = nfe.PegaNomeCertificado(ref vParams.nomeCertificado, ref vParams.msgResultado);
                if (tmp > 5402)
                {
                    XmlvParams = ConverteToXML(vParams);
                    return false;
                }
            }

            // The license check replaces msgResultado and cStat, and its message then gets the
            // function prefix.
            if (!ValidaLicenca.ValidarLicenca(vParams.licenca, vParams.tipoAmbiente, ValidaLicenca.Produto.NFeLibrary, out vParams.msgResultado, out vParams.cStat, true, vParams.CNPJCPFAutor))
            {
                vParams.msgResultado = "NFeEnviarAtorInter: " + vParams.msgResultado;
                XmlvParams = ConverteToXML(vParams);
                return false;
            }

            // The service returns the protocol XML, which is kept for saving, and fills cStat, the
            // messages and the protocol number and date through ref fields.
            vParams.retXMLProtocoloAutorizado = nfe.EnviaAtorInter( vParams.siglaWS,
                                                                    vParams.tipoAmbiente,
                                                                    vParams.nomeCertificado,
                                                                    vParams.versao,
                                                                    ref vParams.msgDados,
                                                                    ref vParams.msgRetWS,
                                                                    ref vParams.cStat,
                                                                    ref vParams.msgResultado,
                                                                    vParams.chaveNFe,
                                                                    vParams.CNPJCPFAutor,
                                                                    vParams.dhEvento,
                                                                    vParams.orgaoAutor,
                                                                    vParams.tpAutor,
                                                                    vParams.verAplic,
                                                                    vParams.CNPJCPFAutorizado,
                                                                    vParams.tpAutorizacao,
                                                                    vParams.nroSeqEvento,
                                                                    ref vParams.nroProtocolo,
                                                                    ref vParams.dhProtocolo,
                                                                    vParams.proxy,
                                                                    vParams.usuario,
                                                                    vParams.senha, 
                                                                    vParams.licenca);
            // Caso o processamento tenha retornado com sucesso, vamos salvar o XML do protocolo na pasta passada.
            if (vParams.cStat == 135)
            {           
                // The write goes to PathArquivoXML exactly as given. cStatGravaArq becomes 1 on
                // success and -1 on failure, and for any other cStat it keeps the input value, or
                // 0 if absent.
                if (!global::Util.ManipulaArquivo.gravarArquivo(out vParams.msgRetResultGravaArq, vParams.retXMLProtocoloAutorizado, vParams.pathArquivoXML))
                { 
                    vParams.cStatGravaArq = -1;
                }
                else
                {
                    vParams.cStatGravaArq = 1;
                }                    
            }

            // Serializing after any write carries cStatGravaArq and MsgRetResultGravaArq back to
            // the caller.
            XmlvParams = ConverteToXML(vParams);
            // Returns true for any service cStat once the call has been made.
            return true;
        }

        /// <summary>
        /// Checks run in a fixed order: version, NF-e key, environment 1 or 2, both CNPJ/CPF
        /// values, tpAutor from 0 to 3 and tpAutorizacao 0 or 1, all bounds inclusive. The first
        /// failure sets msgResultado with NOME_FUNCAO in front and returns false.
        /// </summary>
        private bool ValidarEnviarAtorInter(string NOME_FUNCAO, ref string msgResultado, string versao, int tipoAmbiente,
            string CNPJCPFAutor, string chaveNFe, string CNPJCPFAutorizado, int tpAutor, int tpAutorizacao)
        {
            if (String.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " obrigatório informar a versão.";
                return false;
            }
            else if (String.IsNullOrEmpty(chaveNFe))
            {
                msgResultado = NOME_FUNCAO + " obrigatório informar a chave da NF-e.";
                return false;
            }
            else if ((tipoAmbiente < 1) || (tipoAmbiente > 2))
            {
                msgResultado = NOME_FUNCAO + " o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }
            else if (String.IsNullOrEmpty(CNPJCPFAutor))
            {
                msgResultado = NOME_FUNCAO + " CNPJ/CPF do autor informado não é válido.";
                return false;
            }
            else if (String.IsNullOrEmpty(CNPJCPFAutorizado))
            {
                msgResultado = NOME_FUNCAO + " CNPJ/CPF do autorizado informado não é válido.";
                return false;
            }
            else if ((tpAutor < 0) || (tpAutor > 3))
            {
                msgResultado = NOME_FUNCAO + " Tipo de autor informado não é válido. As opções são: 1-Geração do Evento pelo Emitente, 2-Geração do Evento pelo Destinatário ou 3-Geração do Evento pelo Transportador Contratado.";
                return false;
            }
            else if ((tpAutorizacao < 0) || (tpAutorizacao > 1))
            {
                msgResultado = NOME_FUNCAO + " Tipo de autorização informado não é válido. As opções são: 0–Não permite ou 1–Permite o transportador autorizado pelo emitente ou destinatário autorizar outros transportadores para ter acesso ao download da NF-e.";
                return false;
            }

            return true;
        }

        private tParams TraformarStringXmlToStruct(string paramsXml)
        {
            // Starts from the struct defaults, null strings and zero integers, which remain for
            // any tag not present.
            tParams vParams = new tParams();
            XmlDocument xmlDoc = new XmlDocument();
            // Preserving whitespace puts whitespace nodes among the children, and since their
            // names match no case they are skipped.
            xmlDoc.PreserveWhitespace = true;
            xmlDoc.LoadXml(paramsXml);

            // The parameter element is the document element, with or without a leading XML declaration.
            XmlNode xmlNode = xmlDoc.DocumentElement;

            // Matching is exact and case-sensitive, so TipoAmbiente is read but tipoAmbiente is
            // ignored, and a repeated tag keeps its last value.
            for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
            {
                string nomeAtributo = xmlNode.ChildNodes[i].Name.ToString();
                // Text is trimmed here, so every field, Senha included, loses surrounding
                // whitespace. InnerText also unescapes what ConverteToXML escaped, which lets XML
                // payloads such as MsgDados survive the round trip as text.
                string conteudoAtributo = xmlNode.ChildNodes[i].InnerText.Trim();
                int tmp;

                switch (nomeAtributo)
                {
                    case "SiglaWS":
                        vParams.siglaWS = conteudoAtributo.Trim();
                        break;
                    case "TipoAmbiente":
                        // Text that is not numeric leaves the field at its previous value, which
                        // is 0 unless the tag appeared earlier; the same holds for every integer
                        // tag below.
                        if (int.TryParse(conteudoAtributo, out tmp)) vParams.tipoAmbiente = tmp;
                        break;
                    case "NomeCertificado":
                        vParams.nomeCertificado = conteudoAtributo.Trim();
                        break;                    
                    case "Versao":
                        vParams.versao = conteudoAtributo.Trim();
                        break;
                    case "MsgDados":
                        vParams.msgDados = conteudoAtributo.Trim();
                        break;
                    case "MsgRetWS":
                        vParams.msgRetWS = conteudoAtributo.Trim();
                        break;
                    case "cStat":
                        if (int.TryParse(conteudoAtributo, out tmp)) vParams.cStat = tmp;
                        break;
                    case "MsgResultado":
                        vParams.msgResultado = conteudoAtributo.Trim();
                        break;
                    case "ChaveNFe":
                        vParams.chaveNFe = conteudoAtributo.Trim();
                        break;
                    case "CNPJCPFAutor":
                        vParams.CNPJCPFAutor = conteudoAtributo.Trim();
                        break;
                    case "DhEvento":
                        vParams.dhEvento = conteudoAtributo.Trim();
                        break;
                    case "OrgaoAutor":
                        vParams.orgaoAutor = conteudoAtributo.Trim();
                        break;
                    case "TpAutor":
                        if (int.TryParse(conteudoAtributo, out tmp)) vParams.tpAutor = tmp;
                        break;
                    case "VerAplic":
                        vParams.verAplic = conteudoAtributo.Trim();
                        break;
                    case "CNPJCPFAutorizado":
                        vParams.CNPJCPFAutorizado = conteudoAtributo.Trim();
                        break;
                    case "TpAutorizacao":
                        if (int.TryParse(conteudoAtributo, out tmp)) vParams.tpAutorizacao = tmp;
                        break;
                    case "NroSeqEvento":
                        if (int.TryParse(conteudoAtributo, out tmp)) vParams.nroSeqEvento = tmp;
                        break;
                    case "NroProtocolo":
                        vParams.nroProtocolo = conteudoAtributo.Trim();
                        break;
                    case "DhProtocolo":
                        vParams.dhProtocolo = conteudoAtributo.Trim();
                        break;
                    case "Proxy":
                        vParams.proxy = conteudoAtributo.Trim();
                        break;
                    case "Usuario":
                        vParams.usuario = conteudoAtributo.Trim();
                        break;
                    case "Senha":
                        vParams.senha = conteudoAtributo;
                        break;
                    case "Licenca":
                        vParams.licenca = conteudoAtributo.Trim();
                        break;
                    case "RetXMLProtocoloAutorizado":
                        vParams.retXMLProtocoloAutorizado = conteudoAtributo.Trim();
                        break;
                    case "cStatGravaArq":
                        // cStatGravaArq can be supplied by the caller and is overwritten only when
                        // the protocol is saved or fails to save.
                        if (int.TryParse(conteudoAtributo, out tmp)) vParams.cStatGravaArq = tmp;
                        break;
                    case "MsgRetResultGravaArq":
                        vParams.msgRetResultGravaArq = conteudoAtributo.Trim();
                        break;
                    case "PathArquivoXML":
                        vParams.pathArquivoXML = conteudoAtributo.Trim();
                        break;
                }
            }
            return vParams;
        }

        /// <summary>
        /// Mirrors every tag of the XML contract. Its fields are filled through ref and out
        /// arguments, and the struct is copied into ConverteToXML.
        /// </summary>
        struct tParams
        {
            public string siglaWS;
            /// <summary>
            /// Must be 1 or 2 to pass validation, and is 0 when the tag is missing or not numeric.
            /// </summary>
            public int tipoAmbiente;
            public string nomeCertificado;
            public string versao;
            public string msgDados;
            public string msgRetWS;
            /// <summary>
            /// Holds the status of the last step that set it, the license check or the service
            /// call, while validation and certificate failures leave it as read.
            /// </summary>
            public int cStat;
            public string msgResultado;
            public string chaveNFe;
            public string CNPJCPFAutor;
            public string dhEvento;
            public string orgaoAutor;
            public int tpAutor;
            public string verAplic;
            public string CNPJCPFAutorizado;
            public int tpAutorizacao;
            /// <summary>
            /// Parsed as an integer and passed on as is, or 0 when absent.
            /// </summary>
            public int nroSeqEvento;
            public string nroProtocolo;
            public string dhProtocolo;
            public string proxy;
            public string usuario;
            public string senha;
            public string licenca;
            /// <summary>
            /// The protocol XML returned by the service, which is also the content written to
            /// pathArquivoXML when cStat is 135.
            /// </summary>
            public string retXMLProtocoloAutorizado;
            /// <summary>
            /// Holds 1 after a successful write and -1 after a failed one, and otherwise the value
            /// read from the input.
            /// </summary>
            public int cStatGravaArq;
            public string msgRetResultGravaArq;
            public string pathArquivoXML;
        }

        /// <summary>
        /// Builds a Param element with one child per field, in the tag names and casing the parser
        /// reads, so the string can be parsed again. Null strings become empty elements, integers
        /// become their decimal text and string content is XML-escaped. XDocument.ToString adds
        /// indentation and no declaration.
        /// </summary>
        private string ConverteToXML(tParams vParams)
        {
            var xmlOut = new XDocument(
                new XElement("Param",
                    new XElement("SiglaWS", vParams.siglaWS),
                    new XElement("TipoAmbiente", vParams.tipoAmbiente),
                    new XElement("NomeCertificado", vParams.nomeCertificado),
                    new XElement("Versao", vParams.versao),
                    new XElement("MsgDados", vParams.msgDados),
                    new XElement("MsgRetWS", vParams.msgRetWS),
                    new XElement("cStat", vParams.cStat),
                    new XElement("MsgResultado", vParams.msgResultado),
                    new XElement("ChaveNFe", vParams.chaveNFe),
                    new XElement("CNPJCPFAutor", vParams.CNPJCPFAutor),
                    new XElement("DhEvento", vParams.dhEvento),
                    new XElement("OrgaoAutor", vParams.orgaoAutor),
                    new XElement("TpAutor",vParams.tpAutor),
                    new XElement("VerAplic", vParams.verAplic),
                    new XElement("CNPJCPFAutorizado", vParams.CNPJCPFAutorizado),
                    new XElement("TpAutorizacao", vParams.tpAutorizacao),
                    new XElement("NroSeqEvento", vParams.nroSeqEvento),
                    new XElement("NroProtocolo", vParams.nroProtocolo),
                    new XElement("DhProtocolo", vParams.dhProtocolo),
                    new XElement("Proxy", vParams.proxy),
                    new XElement("Usuario", vParams.usuario),
                    new XElement("Senha", vParams.senha),
                    new XElement("Licenca", vParams.licenca),
                    new XElement("RetXMLProtocoloAutorizado", vParams.retXMLProtocoloAutorizado),
                    new XElement("cStatGravaArq", vParams.cStatGravaArq),
                    new XElement("MsgRetResultGravaArq", vParams.msgRetResultGravaArq),
                    new XElement("PathArquivoXML", vParams.pathArquivoXML)
                    )
                );

            return xmlOut.ToString();
        }
    }
}
