/*
 * Sends one web-service event request for an NF-e access key. Its parameters come in as an XML
 * string and go back out through the same ref argument. The string is parsed into the tParams
 * struct, checked by the validation method, and given a certificate name when none was supplied.
 * It is then used to build a SHA-1 hash before the NFe_Util_2G call, and the fields the library
 * fills are serialized back with ConverteToXML. A false return means the request stopped before
 * the web service was called; after the call the method returns true whatever status came back,
 * and the returned XML is saved only for cStat 135.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using NFe_Util_2G;

namespace Garlerex.Servicos.NFe
{
    internal class NFeEnviaIENFe
    {
        /// <summary>
        /// One library instance per NFeEnviaIENFe object, used for the certificate lookup,
        /// encoding, hashing and the web-service call of each request.
        /// </summary>
        NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// The caller must read the rewritten XmlvParams after each call: every return path
        /// replaces it with the serialized struct, so MsgResultado, cStat and the protocol fields
        /// reach the caller only through it. Malformed XML makes the parse throw before any path
        /// rewrites the argument.
        /// </summary>
        internal Boolean NFeEnviarIENFe(ref string XmlvParams)
        {
            tParams vParams = TraformarStringXmlToStruct(XmlvParams);
            // The file-write status and message are reset here, so any statusGravacao or
            // msgRetGravacao sent in the input is discarded; 0 stays unless the write below fails,
            // including when no write is attempted.
            vParams.retStatusGravacao = 0;
            vParams.retMsgRetGravacao = "";

            // Validation writes its reason into MsgResultado, which is why it is passed by ref;
            // the struct is then serialized so the caller sees the message.
            Boolean tValida = ValidarNFeEnviarIENFE("NFeEnviaIE:", ref vParams.MsgResultado, vParams.Versao, vParams.TipoAmbiente,
                                                vParams.SiglaWS, vParams.ChaveNFe, vParams.NroIENFe, vParams.PathArqXMLRetorno);
            if (!tValida)
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }

            // The certificate name is looked up only when the input left it empty; the library
            // fills both the name and the message.
            if (string.IsNullOrEmpty(vParams.NomeCertificado))
            {
                int retSeta = nfe.PegaNomeCertificado(ref vParams.NomeCertificado, ref vParams.MsgResultado);
                // Return codes up to 5402 are accepted; anything higher aborts with the library's
                // message.
                if (retSeta > 5402)
                {
                    XmlvParams = ConverteToXML(vParams);
                    return false;
                }
            }

            // This call reuses cStat for its own result, so the input cStat is overwritten here
            // and again by the web-service call; only 7340 lets the request continue.
            string strArqHashOriginal = nfe.encodeBase64(vParams.ArqTentativaEntregaHash, ref vParams.cStat, ref vParams.MsgResultado);
            if (vParams.cStat != 7340)
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }

            // The hash input is the 44-character key followed directly by the encoded text with no
            // separator, and SHA-1 is taken over the joined string.
            string hashCalculado = vParams.ChaveNFe + strArqHashOriginal;
            hashCalculado = nfe.calcSha1(hashCalculado);
            // Local time with the UTC offset, the zzz part giving a form such as -03:00. This
            // timestamp and the hash above are what the call receives, while the
            // HashTentativaEntrega and DhHashTentativaEntrega input fields are only echoed back.
            string dhTentativaEntrega = System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");

            // The library fills MsgDados, MsgRetWS, cStat, MsgResultado, NroProtocolo and
            // DhProtocolo through ref arguments and returns the XML that is saved below.
            vParams.retXMLProtocoloAutorizado = nfe.EnviaIENFe(vParams.SiglaWS, vParams.TipoAmbiente, vParams.NomeCertificado, vParams.Versao,
                                         ref vParams.MsgDados, ref vParams.MsgRetWS, ref vParams.cStat, ref vParams.MsgResultado,
                                         vParams.CNPJAutor, vParams.ChaveNFe, vParams.DhEvento, vParams.NroIENFe, vParams.VerAplic,
                                         vParams.DhTentativaEntrega, vParams.NroTentativa, vParams.TpMotivo, vParams.Justificativa,
                                         vParams.LatGPS, vParams.LongGPS, hashCalculado, dhTentativaEntrega, ref vParams.NroProtocolo,
                                         ref vParams.DhProtocolo, vParams.Proxy, vParams.Usuario, vParams.Senha, vParams.Licenca);


            // Any status other than 135 still returns true because the call was made, so the
            // caller has to inspect cStat and MsgResultado in the returned XML.
            if (vParams.cStat != 135)
            {
                XmlvParams = ConverteToXML(vParams);
                return true;
            }

            //Grava Arquivo XML
            bool retGravacao = global::Util.ManipulaArquivo.gravarArquivo(out vParams.retMsgRetGravacao, vParams.retXMLProtocoloAutorizado, vParams.PathArqXMLRetorno);
            // A failed write only sets statusGravacao to -1, with the reason in msgRetGravacao
            // from the out parameter; the result stays true because the web-service step itself
            // finished with 135.
            if (!retGravacao)
            {
                vParams.retStatusGravacao = -1;
                XmlvParams = ConverteToXML(vParams);
                return true;
            }
            
            XmlvParams = ConverteToXML(vParams);
            return true;
        }


        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so MsgResultado carries only
        /// one reason. Nothing here touches the certificate or the library.
        /// </summary>
        Boolean ValidarNFeEnviarIENFE(string nomeFuncao, ref string msgResultado, string versao, int tipoAmbiente, string siglaWS, string chaveNFe, int nroIENFe, string pathArqXMLRetorno)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = nomeFuncao + " obrigatório informar a versão.";
                return false;
            }

            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = nomeFuncao + " obrigatório informar a sigla do Webservice (siglaWS).";
                return false;
            }

            // A key of any other length fails, e.g. 43 or 45 characters; only the length is
            // checked, not that the characters are digits.
            if ((string.IsNullOrEmpty(chaveNFe)) || (chaveNFe.Length != 44))
            {
                msgResultado = nomeFuncao + " obrigatório informar a chave da NF-e com 44 dígitos.";
                return false;
            }

            //Tipo Ambiente
            if ((tipoAmbiente < 1) || (tipoAmbiente > 2))
            {
                msgResultado = nomeFuncao + " o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }

            // Only zero is rejected, so a negative number passes. Zero is also what a missing or
            // non-numeric NroIENFe element leaves after parsing.
            if (nroIENFe == 0)
            {
                msgResultado = nomeFuncao + " obrigatório informar o número sequencial do evento nroCENFe.";
                return false;
            }

            if (string.IsNullOrEmpty(pathArqXMLRetorno))
            {
                msgResultado = nomeFuncao + " local onde o arquivo XML será salvo não foi informado.";
                return false;
            }

            // A bare file name has an empty directory part and a root path has none, so both fail
            // this check; the file itself need not exist yet.
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathArqXMLRetorno)))
            {
                msgResultado = nomeFuncao + " o diretório '" + System.IO.Path.GetDirectoryName(pathArqXMLRetorno) + "' informado não foi localizado.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads each direct child of the root element by name into the struct. Unknown names are
        /// ignored, a repeated name keeps the last value, and a missing element leaves the field
        /// null or 0.
        /// </summary>
        tParams TraformarStringXmlToStruct(string paramsXml)
        {
            // With whitespace preserved, indentation between elements appears as whitespace child
            // nodes; their names start with '#' and fall to the default case.
            XmlDocument xmlDoc = new XmlDocument() { PreserveWhitespace = true };
            xmlDoc.LoadXml(paramsXml);

            // The parameter element is the root element, with or without an XML declaration before
            // it.
            XmlNode paramsNo = xmlDoc.DocumentElement;

            string tscampo;
            string tsValor;

            int tiValor;
            double tfValor;
            tParams vParams = new tParams();

            for (int i = 0; i < paramsNo.ChildNodes.Count; i++)
            {
                tscampo = paramsNo.ChildNodes[i].Name.ToString();
                // Values are trimmed once here, so the later Trim calls change nothing.
                tsValor = paramsNo.ChildNodes[i].InnerText.Trim();
                switch (tscampo)
                {
                    case "SiglaWS":
                        vParams.SiglaWS = tsValor.Trim();
                        break;
                    case "TipoAmbiente":
                        // A non-numeric value keeps the default 0, which then fails the
                        // tipo-ambiente range check in validation.
                        if (int.TryParse(tsValor, out tiValor)) vParams.TipoAmbiente = tiValor;
                        break;
                    case "NomeCertificado":
                        vParams.NomeCertificado = tsValor.Trim();
                        break;
                    case "Versao":
                        vParams.Versao = tsValor.Trim();
                        break;
                    case "MsgDados":
                        vParams.MsgDados = tsValor.Trim();
                        break;
                    case "MsgRetWS":
                        vParams.MsgRetWS = tsValor.Trim();
                        break;
                    case "cStat":
                        if (int.TryParse(tsValor, out tiValor)) vParams.cStat = tiValor;
                        break;
                    case "MsgResultado":
                        vParams.MsgResultado = tsValor.Trim();
                        break;
                    case "CNPJAutor":
                        vParams.CNPJAutor = tsValor.Trim();
                        break;
                    case "ChaveNFe":
                        vParams.ChaveNFe = tsValor.Trim();
                        break;
                    case "DhEvento":
                        vParams.DhEvento = tsValor.Trim();
                        break;
                    case "NroIENFe":
                        if (int.TryParse(tsValor, out tiValor)) vParams.NroIENFe = tiValor;
                        break;
                    case "VerAplic":
                        vParams.VerAplic = tsValor.Trim();
                        break;
                    case "DhTentativaEntrega":
                        vParams.DhTentativaEntrega = tsValor.Trim();
                        break;
                    case "NroTentativa":
                        if (int.TryParse(tsValor, out tiValor)) vParams.NroTentativa = tiValor;
                        break;
                    case "TpMotivo":
                        if (int.TryParse(tsValor, out tiValor)) vParams.TpMotivo = tiValor;
                        break;
                    case "Justificativa":
                        vParams.Justificativa = tsValor.Trim();
                        break;
                    case "LatGPS":
                        // Read with a decimal point first, then in the machine's culture. Unparsable
                        // text leaves 0.
                        if (Util.TrataDados.LerCoordenada(tsValor, out tfValor)) vParams.LatGPS = tfValor;
                        break;
                    case "LongGPS":
                        if (Util.TrataDados.LerCoordenada(tsValor, out tfValor)) vParams.LongGPS = tfValor;
                        break;
                    case "HashTentativaEntrega":
                        vParams.HashTentativaEntrega = tsValor.Trim();
                        break;
                    case "DhHashTentativaEntrega":
                        vParams.DhHashTentativaEntrega = tsValor.Trim();
                        break;
                    case "NroProtocolo":
                        vParams.NroProtocolo = tsValor.Trim();
                        break;
                    case "DhProtocolo":
                        vParams.DhProtocolo = tsValor.Trim();
                        break;
                    case "Proxy":
                        vParams.Proxy = tsValor.Trim();
                        break;
                    case "Usuario":
                        vParams.Usuario = tsValor.Trim();
                        break;
                    case "Senha":
                        vParams.Senha = tsValor;
                        break;
                    case "Licenca":
                        vParams.Licenca = tsValor.Trim();
                        break;
                    case "PathArqXMLRetorno":
                        vParams.PathArqXMLRetorno = tsValor.Trim();
                        break;
                    case "ArqTentativaEntregaHash":
                        vParams.ArqTentativaEntregaHash = tsValor.Trim();
                        break;
                    case "msgRetGravacao":
                        vParams.retMsgRetGravacao = tsValor.Trim();
                        break;
                    case "statusGravacao":
                        // Read here, but NFeEnviarIENFe resets this field right after parsing.
                        if (int.TryParse(tsValor, out tiValor)) vParams.retStatusGravacao = tiValor;
                        break;
                    default:
                        break;
                }
            }
            return vParams;
        }

        /// <summary>
        /// Writes every struct field as a child of a Param element, in a fixed order. Null strings
        /// become empty elements, and the doubles are written with XmlConvert formatting, which
        /// uses a decimal point regardless of culture. XDocument.ToString gives indented text
        /// without an XML declaration.
        /// </summary>
        private string ConverteToXML(tParams vParams)
        {
            XDocument xml = new XDocument(
                            new XElement("Param",
                                new XElement("SiglaWS", vParams.SiglaWS),
                                new XElement("TipoAmbiente", vParams.TipoAmbiente),
                                new XElement("NomeCertificado", vParams.NomeCertificado),
                                new XElement("Versao", vParams.Versao),
                                new XElement("MsgDados", vParams.MsgDados),
                                new XElement("MsgRetWS", vParams.MsgRetWS),
                                new XElement("cStat", vParams.cStat),
                                new XElement("MsgResultado", vParams.MsgResultado),
                                new XElement("CNPJAutor", vParams.CNPJAutor),
                                new XElement("ChaveNFe", vParams.ChaveNFe),
                                new XElement("DhEvento", vParams.DhEvento),
                                new XElement("NroIENFe", vParams.NroIENFe),
                                new XElement("VerAplic", vParams.VerAplic),
                                new XElement("DhTentativaEntrega", vParams.DhTentativaEntrega),
                                new XElement("NroTentativa", vParams.NroTentativa),
                                new XElement("TpMotivo", vParams.TpMotivo),
                                new XElement("JustMotivo", vParams.Justificativa),
                                new XElement("LatGPS", vParams.LatGPS),
                                new XElement("LongGPS", vParams.LongGPS),
                                new XElement("HashTentativaEntrega", vParams.HashTentativaEntrega),
                                new XElement("DhHashTentativaEntrega", vParams.DhHashTentativaEntrega),
                                new XElement("NroProtocolo", vParams.NroProtocolo),
                                new XElement("DhProtocolo", vParams.DhProtocolo),
                                new XElement("Proxy", vParams.Proxy),
                                new XElement("Usuario", vParams.Usuario),
                                new XElement("Senha", vParams.Senha),
                                new XElement("Licenca", vParams.Licenca),
                                new XElement("PathArqXMLRetorno", vParams.PathArqXMLRetorno),
                                new XElement("ArqTentativaEntregaHash", vParams.ArqTentativaEntregaHash),
                                new XElement("retXMLProtocoloAutorizado", vParams.retXMLProtocoloAutorizado),
                                new XElement("msgRetGravacao", vParams.retMsgRetGravacao),
                                new XElement("statusGravacao", vParams.retStatusGravacao))
                            );
            return xml.ToString();
        }

        #region Estrutura de chamada dos parâmetros

        /// <summary>
        /// Value type carried through one request. Its fields are grouped by the comments below,
        /// and several are filled by the library through ref arguments rather than from the input.
        /// </summary>
        struct tParams
        {
            //Varias NF-e
            public string SiglaWS;
            public int TipoAmbiente;
            public string NomeCertificado;
            public string Versao;
            public string MsgDados;
            public string MsgRetWS;
            /// <summary>
            /// Holds the last status reported by a library call; encodeBase64 overwrites it, and
            /// then EnviaIENFe does.
            /// </summary>
            public int cStat;
            public string MsgResultado;
            public string CNPJAutor;//Varia por NF-e

            //Uma NF-e
            public string ChaveNFe;
            public string DhEvento;
            public int NroIENFe;
            public string VerAplic;
            public string DhTentativaEntrega;
            public int NroTentativa;
            public int TpMotivo;
            public string Justificativa;
            public double LatGPS;
            public double LongGPS;
            public string HashTentativaEntrega;
            public string DhHashTentativaEntrega;
            public string NroProtocolo;
            public string DhProtocolo;

            //Configuração do webservice
            public string Proxy;
            public string Usuario;
            public string Senha;
            public string Licenca;

            public string PathArqXMLRetorno;
            public string ArqTentativaEntregaHash;
            /// <summary>
            /// Set only from the web-service return value; the parser has no case for it.
            /// </summary>
            public string retXMLProtocoloAutorizado;
            public string retMsgRetGravacao;
            /// <summary>
            /// 0 when no write failure occurred, -1 when saving the returned XML failed.
            /// </summary>
            public int retStatusGravacao;
        }

        #endregion
    }


}
