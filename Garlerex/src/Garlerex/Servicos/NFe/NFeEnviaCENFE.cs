/*
 * Sends a CENFe event for an NF-e through NFe_Util_2G.Util, with all inputs and outputs carried in
 * one XML string of child elements. NFeEnviarCENFE parses that string into a tParams struct and
 * validates it. It looks up a certificate name if none was given, encodes the file named in
 * ArqTentativaEntregaHash, hashes the key plus that encoding, calls EnviaCENFE and saves the
 * reply. On every return ConverteToXML writes the struct back into the ref string. The reply XML
 * is returned only when the event gets cStat 135 and the file is saved; otherwise the result is an
 * empty string.
 */
using Garlerex.Util;
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Util;

namespace Garlerex.Servicos.NFe
{
    internal class NFeEnviaCENFe
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// XmlvParams is both input and output: it is replaced with the struct's final state on
        /// every return, so the caller reads cStat, MsgResultado and the protocol fields from it.
        /// </summary>
        internal string NFeEnviarCENFE(ref string XmlvParams)
        {
            // A malformed string makes LoadXml throw before any check runs; the exception leaves
            // this method and XmlvParams is not rewritten.
            tParams vParams = TraformarStringXmlToStruct(XmlvParams);

            // This validator returns true when the inputs pass, and writes its message straight
            // into the struct field through ref.
            if (!ValidarNFeEnviarCENFE(ref vParams.MsgResultado, vParams.Versao, vParams.TipoAmbiente, vParams.SiglaWS, 
                vParams.ChaveNFe, vParams.NroCENFe, vParams.PathArqXMLRetorno))
            {
                XmlvParams = ConverteToXML(vParams);
                return "";
            }

            if (string.IsNullOrEmpty(vParams.NomeCertificado))
            {
                // The looked-up name is written into the struct, so it is used for the send and
                // appears in the returned XML.
                int iRetPegaNomeCert = nfe.PegaNomeCertificado(ref vParams.NomeCertificado,
                                                               ref vParams.MsgResultado);

                // Lookup statuses above 5402 stop the flow, with the lookup's message returned in
                // MsgResultado.
                if (iRetPegaNomeCert > 5402)
                {
                    XmlvParams = ConverteToXML(vParams);
                    return "";
                }
            }

            // The file named by the ArqTentativaEntregaHash tag is encoded; encodeBase64 reports
            // through the same cStat field, and only 7340 lets the flow go on.
            string vArqTentativaEntregaHash = nfe.encodeBase64(vParams.PathComprovante, ref vParams.cStat, ref vParams.MsgResultado);

            if (vParams.cStat != 7340)
            {
                XmlvParams = ConverteToXML(vParams);
                return "";
            }

            // The hash input is the key followed by the encoded file: a 44-character key and a
            // 4-character encoding give a 48-character string passed to calcSha1.
            string vHashCSRT = vParams.ChaveNFe + vArqTentativaEntregaHash;
            vHashCSRT = nfe.calcSha1(vHashCSRT);

            // The attempt time comes from the local clock when the call runs, not from the input;
            // 'zzz' adds the offset, so the text is 25 characters long.
            string vdhTentativaEntrega = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");

            // DhEvento and DhEntrega are sent as read from the input; they are not checked here.
            string xmlRetorno = nfe.EnviaCENFE(vParams.SiglaWS, vParams.TipoAmbiente, vParams.NomeCertificado, vParams.Versao, ref vParams.MsgDados, 
                                               ref vParams.MsgRetWS, ref vParams.cStat, ref vParams.MsgResultado, vParams.ChaveNFe,
                                               vParams.DhEvento, vParams.NroCENFe, vParams.VerAplic, vParams.DhEntrega, vParams.NDoc,
                                               vParams.xNome, vParams.LatGPS, vParams.LongGPS, vHashCSRT, vdhTentativaEntrega,
                                               ref vParams.NroProtocolo, ref vParams.DhProtocolo, vParams.Proxy, vParams.Usuario,
                                               vParams.Senha, vParams.Licenca);

            // For any other status the service reply is discarded and no file is written.
            if (vParams.cStat != 135) //evento registrado
            {
                XmlvParams = ConverteToXML(vParams);
                return "";
            }

            string msgRetGrav;
            // The reply is saved to PathArqXMLRetorno, whose folder the validator has already
            // checked exists.
            bool bRetGrav = ManipulaArquivo.gravarArquivo(out msgRetGrav, xmlRetorno, vParams.PathArqXMLRetorno);

            if (!bRetGrav)
            {
                // Both messages are kept, joined by '|': 'A' and 'B' become 'A|B'; the reply XML
                // is not returned when the save fails.
                vParams.MsgResultado = string.Join("|", vParams.MsgResultado, msgRetGrav);
                XmlvParams = ConverteToXML(vParams);
                return "";
            }
            else
            {
                XmlvParams = ConverteToXML(vParams);
                return xmlRetorno;
            }
        }

        /// <summary>
        /// Checks run in order and the first failure sets msgResultado and returns false.
        /// </summary>
        private bool ValidarNFeEnviarCENFE(ref string msgResultado, string versao, Int32 tipoAmbiente, string siglaWS,
                                       string chaveNFe, Int32 nroCENFe, string pathArqXMLRetorno)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeEnviaCEe: " + "obrigatório informar a versão.";
                return false;
            }
            else if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeEnviaCEe: " + "obrigatório informar a sigla do Webservice (siglaWS).";
                return false;
            }
            else if (string.IsNullOrEmpty(chaveNFe) || chaveNFe.Length != 44)
            {
                msgResultado = "NFeEnviaCEe: " + "obrigatório informar a chave da NF-e com 44 dígitos.";
                return false;
            }
            else if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = "NFeEnviaCEe: " + "o tipo de ambiente informado não é válido! Os valores possíveis são: " +
                               "1-Produção ou 2-Homologação.";
                return false;
            }
            else if (nroCENFe == 0)
            {
                // Only zero is rejected, which also covers a missing or unparsable NroCENFe tag
                // since the struct default is 0; negative values pass.
                msgResultado = "NFeEnviaCEe: " + "obrigatório informar o número sequencial do evento nroCENFe.";
                return false;
            }
            else if (string.IsNullOrEmpty(pathArqXMLRetorno))
            {
                msgResultado = "NFeEnviaCEe: " + "local onde o arquivo XML será salvo não foi informado.";
                return false;
            }
            else if (!Directory.Exists(Path.GetDirectoryName(pathArqXMLRetorno)))
            {
                // A bare file name such as 'ret.xml' ends up here, because its directory part is
                // the empty string and Directory.Exists returns false for it.
                msgResultado = "NFeEnviaCEe: " + "o diretório '" + Path.GetDirectoryName(pathArqXMLRetorno) +
                               "' informado não foi localizado.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the children of the root element. Unknown tags are ignored and values that
        /// fail to parse keep their default.
        /// </summary>
        private tParams TraformarStringXmlToStruct(string paramsXml)
        {
            string TAG;
            string Dados;
            Int32 i;
            double f;
            tParams vParams = new tParams();

            XmlDocument xmlDocument = new XmlDocument();
            // With whitespace preserved, the line breaks between elements become child nodes named
            // '#whitespace'; they match no case below and are skipped.
            xmlDocument.PreserveWhitespace = true;

            xmlDocument.LoadXml(paramsXml);

            XmlNode xmlNode;
            // The root element's name is not checked; any root works as long as its children carry
            // the expected tags.
            xmlNode = xmlDocument.DocumentElement;  //Params

            for (int nodeCount = 0; nodeCount < xmlNode.ChildNodes.Count; nodeCount++)
            {
                TAG = xmlNode.ChildNodes[nodeCount].Name.ToString();
                // The text is trimmed once here, so every field, Senha included, is stored without
                // surrounding spaces.
                Dados = xmlNode.ChildNodes[nodeCount].InnerText.Trim();

                // Tag names match case-sensitively; a repeated tag overwrites the earlier value
                // when its text is accepted.
                switch (TAG)
                {
                    case "SiglaWS":
                        vParams.SiglaWS = Dados.Trim();
                        break;
                    case "TipoAmbiente":
                        // An unparsable value such as 'abc' leaves TipoAmbiente at 0, which the
                        // validator then rejects as out of range.
                        if (Int32.TryParse(Dados, out i))
                            vParams.TipoAmbiente = i;
                        break;
                    case "NomeCertificado":
                        vParams.NomeCertificado = Dados.Trim();
                        break;
                    case "Versao":
                        vParams.Versao = Dados.Trim();
                        break;
                    case "MsgDados":
                        vParams.MsgDados = Dados.Trim();
                        break;
                    case "MsgRetWS":
                        vParams.MsgRetWS = Dados.Trim();
                        break;
                    case "cStat":
                        if (Int32.TryParse(Dados, out i))
                            vParams.cStat = i;
                        break;
                    case "MsgResultado":
                        vParams.MsgResultado = Dados.Trim();
                        break;
                    case "ChaveNFe":
                        vParams.ChaveNFe = Dados.Trim();
                        break;
                    case "DhEvento":
                        vParams.DhEvento = Dados.Trim();
                        break;
                    case "NroCENFe":
                        if (Int32.TryParse(Dados, out i))
                            vParams.NroCENFe = i;
                        break;
                    case "VerAplic":
                        vParams.VerAplic = Dados.Trim();
                        break;
                    case "DhEntrega":
                        vParams.DhEntrega = Dados.Trim();
                        break;
                    case "NDoc":
                        vParams.NDoc = Dados.Trim();
                        break;
                    case "xNome":
                        vParams.xNome = Dados.Trim();
                        break;
                    // Coordinates are read with a decimal point first, then in the current culture.
                    case "LatGPS":
                        if (Util.TrataDados.LerCoordenada(Dados, out f))
                            vParams.LatGPS = f;
                        break;
                    case "LongGPS":
                        if (Util.TrataDados.LerCoordenada(Dados, out f))
                            vParams.LongGPS = f;
                        break;
                    // This tag holds a file path, stored in PathComprovante and later encoded by
                    // encodeBase64.
                    case "ArqTentativaEntregaHash":
                        vParams.PathComprovante = Dados.Trim();
                        break;
                    case "NroProtocolo":
                        vParams.NroProtocolo = Dados.Trim();
                        break;
                    case "DhProtocolo":
                        vParams.DhProtocolo = Dados.Trim();
                        break;
                    case "Proxy":
                        vParams.Proxy = Dados.Trim();
                        break;
                    case "Usuario":
                        vParams.Usuario = Dados.Trim();
                        break;
                    case "Senha":
                        vParams.Senha = Dados;
                        break;
                    case "Licenca":
                        vParams.Licenca = Dados.Trim();
                        break;
                    case "PathArqXMLRetorno":
                        vParams.PathArqXMLRetorno = Dados.Trim();
                        break;
                }
            }

            return vParams;
        }
        /// <summary>
        /// Writes every field back under a root named Param, including Senha and Licenca; a null
        /// string field becomes an empty element.
        /// </summary>
        private string ConverteToXML(tParams vParams)
        {
            // XElement writes the LatGPS and LongGPS doubles with a decimal point whatever the
            // culture, so the output reads back through the decimal-point attempt in
            // LerCoordenada.
            XDocument xmlRetorno = new XDocument(new XElement("Param",
                                  new XElement("SiglaWS", vParams.SiglaWS),
                                  new XElement("TipoAmbiente", vParams.TipoAmbiente),
                                  new XElement("NomeCertificado", vParams.NomeCertificado),
                                  new XElement("Versao", vParams.Versao),
                                  new XElement("MsgDados", vParams.MsgDados),
                                  new XElement("MsgRetWS", vParams.MsgRetWS),
                                  new XElement("cStat", vParams.cStat),
                                  new XElement("MsgResultado", vParams.MsgResultado),
                                  new XElement("ChaveNFe", vParams.ChaveNFe),
                                  new XElement("DhEvento", vParams.DhEvento),
                                  new XElement("NroCENFe", vParams.NroCENFe),
                                  new XElement("VerAplic", vParams.VerAplic),
                                  new XElement("DhEntrega", vParams.DhEntrega),
                                  new XElement("NDoc", vParams.NDoc),
                                  new XElement("xNome", vParams.xNome),
                                  new XElement("LatGPS", vParams.LatGPS),
                                  new XElement("LongGPS", vParams.LongGPS),
                                  new XElement("ArqTentativaEntregaHash", vParams.PathComprovante),
                                  new XElement("NroProtocolo", vParams.NroProtocolo),
                                  new XElement("DhProtocolo", vParams.DhProtocolo),
                                  new XElement("Proxy", vParams.Proxy),
                                  new XElement("Usuario", vParams.Usuario),
                                  new XElement("Senha", vParams.Senha),
                                  new XElement("Licenca", vParams.Licenca),
                                  new XElement("PathArqXMLRetorno", vParams.PathArqXMLRetorno)));

            return xmlRetorno.ToString();
        }


        /// <summary>
        /// A mutable struct: it is returned and passed by value, and library calls write into its
        /// fields by ref, so every change lands in the local copy inside NFeEnviarCENFE.
        /// </summary>
        private struct tParams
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
            public string DhEvento;
            public int NroCENFe;
            public string VerAplic;
            public string DhEntrega;
            public string NDoc;
            public string xNome;
            public double LatGPS;
            public double LongGPS;
            /// <summary>
            /// Filled from, and written back as, the ArqTentativaEntregaHash tag.
            /// </summary>
            public string PathComprovante;
            public string NroProtocolo;
            public string DhProtocolo;
            public string Proxy;
            public string Usuario;
            public string Senha;
            public string Licenca;
            public string PathArqXMLRetorno;
        }
    }
}
