/*
 * Sends an IE event for an NF-e, with the whole request and reply carried as one XML string.
 * EnviarIENFe parses that string into a tParams struct, checks the licence and parameters, and
 * looks up a certificate name when blank. It then hashes the access key together with a Base64
 * value that encodeBase64 produces from ArqTentativaEntregaHash, calls the library's EnviaIENFe
 * and, on status 135, writes the returned XML to disk. On every return path the struct is
 * serialised back into the ref string, so the caller reads cStat, MsgResultado and the protocol
 * from it.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Garlerex.Servicos.NFe
{
    class EnviaIENFe
    {
        /// <summary>
        /// Returns false when a check stops the call before EnviaIENFe runs, and true once the
        /// service has been called, whatever status it returned; the outcome is in the cStat
        /// element of the rewritten XmlvParams.
        /// </summary>
        internal bool EnviarIENFe(ref string XmlvParams)
        {
            NFe_Util_2G.Util objDLL_NFe = new NFe_Util_2G.Util();
            string ArqTentativaEntregaHashBase64, ArqHash, DhTentativaEntregaFormatada;
            // The struct is a local value, so passing its fields by ref or out below writes
            // straight into this copy, which ConverteToXML later serialises.
            tParams vParams = TraformarStringXmlToStruct(XmlvParams);
            
            // The write-status fields are reset, so values sent in by the caller are not echoed
            // back as results.
            vParams.retStatusGravacao = 0;
            vParams.retMsgRetGravacao = "";
            // The author document is normalised before the licence check, and the normalised value
            // is what the service receives.
            vParams.CNPJAutor = Util.TrataDados.TratarCNPJCPF(vParams.CNPJAutor);

            if (!Util.ValidaLicenca.ValidarLicenca(vParams.Licenca, vParams.TipoAmbiente, Util.ValidaLicenca.Produto.NFeLibrary, out vParams.MsgResultado, out vParams.cStat, true, vParams.CNPJAutor))
            {
                vParams.MsgResultado = "NFeEnviaIE: " + vParams.MsgResultado;
                XmlvParams = ConverteToXML(vParams);
                return false;
            }
            if (!ValidarEnviarIENFE("NFeEnviaIE:", ref vParams.MsgResultado, vParams.Versao, vParams.TipoAmbiente, vParams.SiglaWS, vParams.ChaveNFe, 
                                    vParams.NSeqIENFe, vParams.PathArqXMLRetorno, vParams.ArqTentativaEntregaHash))
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }
               
            // The lookup fills NomeCertificado inside the struct, so the resolved name is echoed
            // back in the output XML.
            if (String.IsNullOrEmpty(vParams.NomeCertificado))
            {
                int retorno = objDLL_NFe.PegaNomeCertificado(ref vParams.NomeCertificado, ref vParams.MsgResultado);
                if (retorno > 5402)
                {
                    XmlvParams = ConverteToXML(vParams);
                    return false;
                }
            }
            // encodeBase64 reports through cStat and MsgResultado; any status other than 7340
            // returns false, with the library's message in the XML.
            ArqTentativaEntregaHashBase64 = objDLL_NFe.encodeBase64(vParams.ArqTentativaEntregaHash, ref vParams.cStat, ref vParams.MsgResultado);
            if (vParams.cStat != 7340) //Retorno de Nenhum Erro Encontrado
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }
            // The hash input is the 44-character key followed directly by the Base64 text, with no
            // separator; calcSha1 then replaces ArqHash with the digest of that concatenation.
            ArqHash = vParams.ChaveNFe + ArqTentativaEntregaHashBase64;
            ArqHash = objDLL_NFe.calcSha1(ArqHash);
            
            // With no DhEvento, the current local time is used twice: the event time is kept to
            // the minute without an offset, while the attempt date sent to the service has seconds
            // and a UTC offset such as -03:00.
            if (String.IsNullOrEmpty(vParams.DhEvento))
            {
                DhTentativaEntregaFormatada = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                vParams.DhEvento = DateTime.Now.ToString("yyyy-MM-ddTHH:mm");
            }
            else
            {
                // DateTime.Parse uses the current culture and throws FormatException for an
                // unparseable DhEvento, which is not caught here. The formatted attempt date comes
                // from DhEvento, not from DhTentativaEntrega, which is sent separately as given.
                DhTentativaEntregaFormatada = DateTime.Parse(vParams.DhEvento).ToString("yyyy-MM-ddTHH:mm:sszzz");
            }

            vParams.retXMLProtocoloAutorizado = objDLL_NFe.EnviaIENFe(vParams.SiglaWS, vParams.TipoAmbiente, vParams.NomeCertificado, vParams.Versao, ref vParams.MsgDados, ref vParams.MsgRetWS, ref vParams.cStat, ref vParams.MsgResultado,
                                                                      vParams.CNPJAutor, vParams.ChaveNFe, vParams.DhEvento, vParams.NSeqIENFe, vParams.VerAplic, vParams.DhTentativaEntrega,
                                                                      vParams.NroTentativa,vParams.TpMotivo, vParams.Justificativa, vParams.LatGPS, vParams.LongGPS,
                                                                      ArqHash, DhTentativaEntregaFormatada, ref vParams.NroProtocolo, ref vParams.DhProtocolo, vParams.Proxy,
                                                                      vParams.Usuario, vParams.Senha, vParams.Licenca);
            // Any status other than 135 returns true, with the reply in RetXMLProtocoloAutorizado
            // but nothing written to disk.
            if (vParams.cStat != 135)
            {
                XmlvParams = ConverteToXML(vParams);
                return true;
            }
            // A failed write only sets the status to -1 and fills the message; the call still
            // returns true.
            if (!global::Util.ManipulaArquivo.gravarArquivo(out vParams.retMsgRetGravacao, vParams.retXMLProtocoloAutorizado, vParams.PathArqXMLRetorno))
                vParams.retStatusGravacao = -1;
   
            XmlvParams = "";
            XmlvParams = ConverteToXML(vParams);
            return true;
        }
        /// <summary>
        /// Checks run in order; the first failure writes its message, prefixed with nomeFuncao, and
        /// returns false.
        /// </summary>
        private bool ValidarEnviarIENFE(string nomeFuncao, ref string msgResultado, string versao, int tipoAmbiente, string siglaWS, string chaveNFe, int nroIENFe, string pathArqXMLRetorno, string ArqTentativaEntregaHash)
        {

            if (String.IsNullOrEmpty(versao))
            {
                msgResultado = nomeFuncao + " obrigatório informar a versão.";
                return false;
            }
            if (String.IsNullOrEmpty(siglaWS))
            {
                msgResultado = nomeFuncao + " obrigatório informar a sigla do Webservice (siglaWS).";
                return false;
            };
            if (String.IsNullOrEmpty(chaveNFe) || chaveNFe.Length != 44)
            {
                msgResultado = nomeFuncao + " obrigatório informar a chave da NF-e com 44 dígitos.";
                return false;
            }
            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = nomeFuncao + " o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }
            // Only 0 is rejected here; 0 is also what remains when SeqIENFe is missing or not an
            // integer, because failed TryParse calls leave the struct default.
            if (nroIENFe == 0)
            {
                msgResultado = nomeFuncao + " obrigatório informar o número sequencial do evento nrIENFe.";
                return false;
            }
            if (string.IsNullOrEmpty(pathArqXMLRetorno) || !pathArqXMLRetorno.ToUpper().EndsWith(".XML"))
            {
                msgResultado = nomeFuncao + " local onde o arquivo XML será salvo não foi informado ou não é válido.";
                return false;
            }
            if (!Directory.Exists(Path.GetDirectoryName(pathArqXMLRetorno)))
            {
                msgResultado = nomeFuncao + " o diretório '" + Path.GetDirectoryName(pathArqXMLRetorno) + "' informado não foi localizado.";
                return false;
            }
            // File.Exists returns false for null, empty or missing paths, so this also covers an
            // absent ArqTentativaEntregaHash element.
            if (!File.Exists(ArqTentativaEntregaHash))
            {
                msgResultado = nomeFuncao + " local onde o arquivo da imagem capturada na tentativa da entrega não foi informado ou não é válido.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// The root element holds the parameter elements, with or without an XML declaration before
        /// it. Each child is matched by element name. Unknown names are ignored, and missing
        /// elements leave the struct defaults: null for strings and 0 for numbers.
        /// </summary>
        private tParams TraformarStringXmlToStruct(string paramsXml)
        {
            string XmlNomeDado, XmlValorDado;
            int intValido;
            double dblValido;
            tParams vParams = new tParams();

            var xmlDoc = new XmlDocument();
            // With whitespace preserved, indentation between elements becomes child nodes named
            // #whitespace, which fall to the default case and are skipped.
            xmlDoc.PreserveWhitespace = true;
            // LoadXml throws XmlException on malformed input; nothing here catches it, so the
            // exception propagates out of EnviarIENFe.
            xmlDoc.LoadXml(paramsXml);
            // Only direct children of the root are matched; a child with nested elements
            // contributes their concatenated text through InnerText.
            XmlNode XmlDados = xmlDoc.DocumentElement;
            for (int intX = 0; intX < XmlDados.ChildNodes.Count; intX++)
            {
                XmlNomeDado = XmlDados.ChildNodes[intX].Name.ToString();
                // Every value is trimmed once here, including Senha, which gets no further Trim
                // below.
                XmlValorDado = XmlDados.ChildNodes[intX].InnerText.Trim();
                switch (XmlNomeDado)
                {
                    case "SiglaWS":
                        vParams.SiglaWS = XmlValorDado.Trim();
                        break;
                    // Numeric fields keep their previous value, initially 0, when the text is not
                    // an integer, so a bad value looks the same as a missing one.
                    case "TipoAmbiente":
                        if (int.TryParse(XmlValorDado, out intValido))
                            vParams.TipoAmbiente = intValido;
                        break;
                    case "NomeCertificado":
                        vParams.NomeCertificado = XmlValorDado.Trim();
                        break;
                    case "Versao":
                        vParams.Versao = XmlValorDado.Trim();
                        break;
                    case "MsgDados":
                        vParams.MsgDados = XmlValorDado.Trim();
                        break;
                    case "MsgRetWS":
                        vParams.MsgRetWS = XmlValorDado.Trim();
                        break;
                    case "cStat":
                        if (int.TryParse(XmlValorDado, out intValido))
                            vParams.cStat = intValido;
                        break;
                    case "MsgResultado":
                        vParams.MsgResultado = XmlValorDado.Trim();
                        break;
                    // The input element is CNPJCPFAutor although the field is CNPJAutor;
                    // ConverteToXML writes it back under the same element name.
                    case "CNPJCPFAutor":
                        vParams.CNPJAutor = XmlValorDado.Trim();
                        break;
                    case "ChaveNFe":
                        vParams.ChaveNFe = XmlValorDado.Trim();
                        break;
                    case "DhEvento":
                        vParams.DhEvento = XmlValorDado.Trim();
                        break;
                    case "SeqIENFe":
                        if (int.TryParse(XmlValorDado, out intValido))
                            vParams.NSeqIENFe = intValido;
                        break;
                    case "VerAplic":
                        vParams.VerAplic = XmlValorDado.Trim();
                        break;
                    case "DhTentativaEntrega":
                        vParams.DhTentativaEntrega = XmlValorDado.Trim();
                        break;
                    case "NroTentativa":
                        if (int.TryParse(XmlValorDado, out intValido))
                            vParams.NroTentativa = intValido;
                        break;
                    case "TpMotivo":
                        if (int.TryParse(XmlValorDado, out intValido))
                            vParams.TpMotivo = intValido;
                        break;
                    case "JustMotivo":
                        vParams.Justificativa = XmlValorDado.Trim();
                        break;
                    case "LatGPS":
                        // Coordinates are read with a decimal point first, then in the current culture.
                        if (Util.TrataDados.LerCoordenada(XmlValorDado, out dblValido))
                            vParams.LatGPS = dblValido;
                        break;
                    case "LongGPS":
                        if (Util.TrataDados.LerCoordenada(XmlValorDado, out dblValido))
                            vParams.LongGPS = dblValido;
                        break;
                    case "NroProtocolo":
                        vParams.NroProtocolo = XmlValorDado.Trim();
                        break;
                    case "DhProtocolo":
                        vParams.DhProtocolo = XmlValorDado.Trim();
                        break;
                    case "Proxy":
                        vParams.Proxy = XmlValorDado.Trim();
                        break;
                    case "Usuario":
                        vParams.Usuario = XmlValorDado.Trim();
                        break;
                    case "Senha":
                        vParams.Senha = XmlValorDado;
                        break;
                    case "Licenca":
                        vParams.Licenca = XmlValorDado.Trim();
                        break;
                    case "PathArqXMLRetorno":
                        vParams.PathArqXMLRetorno = XmlValorDado.Trim();
                        break;
                    case "ArqTentativaEntregaHash":
                        vParams.ArqTentativaEntregaHash = XmlValorDado.Trim();
                        break;
                    case "MsgRetGravacao":
                        vParams.retMsgRetGravacao = XmlValorDado.Trim();
                        break;
                    case "StatusGravacao":
                        vParams.retMsgRetGravacao = XmlValorDado.Trim();
                        break;
                    default:
                        break;
                }
            }
            return vParams;
        }
        /// <summary>
        /// Null strings become empty elements, so a field that was null comes back as an empty
        /// string on the next parse. Numbers go through XmlConvert, so LatGPS and LongGPS always
        /// use a decimal point whatever the current culture.
        /// </summary>
        private string ConverteToXML(tParams vParams)
        {
            var xml = new XDocument(
               new XElement("Param",
                            new XElement("SiglaWS", vParams.SiglaWS),
                            new XElement("TipoAmbiente", vParams.TipoAmbiente),
                            new XElement("NomeCertificado", vParams.NomeCertificado),
                            new XElement("Versao", vParams.Versao),
                            new XElement("MsgDados", vParams.MsgDados),
                            new XElement("MsgRetWS", vParams.MsgRetWS),
                            new XElement("cStat", vParams.cStat),
                            new XElement("MsgResultado", vParams.MsgResultado),
                            new XElement("CNPJCPFAutor", vParams.CNPJAutor),
                            new XElement("ChaveNFe", vParams.ChaveNFe),
                            new XElement("DhEvento", vParams.DhEvento),
                            new XElement("NSeqIENFe", vParams.NSeqIENFe),
                            new XElement("VerAplic", vParams.VerAplic),
                            new XElement("DhTentativaEntrega", vParams.DhTentativaEntrega),
                            new XElement("NroTentativa", vParams.NroTentativa),
                            new XElement("TpMotivo", vParams.TpMotivo),
                            new XElement("JustMotivo", vParams.Justificativa),
                            new XElement("LatGPS", vParams.LatGPS),
                            new XElement("LongGPS", vParams.LongGPS),
                            new XElement("NroProtocolo", vParams.NroProtocolo),
                            new XElement("DhProtocolo", vParams.DhProtocolo),
                            new XElement("Proxy", vParams.Proxy),
                            new XElement("Usuario", vParams.Usuario),
                            new XElement("Senha", vParams.Senha),
                            new XElement("Licenca", vParams.Licenca),
                            new XElement("PathArqXMLRetorno", vParams.PathArqXMLRetorno),
                            new XElement("ArqTentativaEntregaHash", vParams.ArqTentativaEntregaHash),
                            new XElement("RetXMLProtocoloAutorizado", vParams.retXMLProtocoloAutorizado),
                            new XElement("MsgRetGravacao", vParams.retMsgRetGravacao),
                            new XElement("cStatGravaArq", vParams.retStatusGravacao)
                )
            );
            // XDocument.ToString returns indented text without an XML declaration.
            return xml.ToString();
        }
        /// <summary>
        /// Mutable value type holding both the inputs and the results of one EnviarIENFe call.
        /// Fields named ret… are filled during the call, and cStat, MsgResultado, MsgDados,
        /// MsgRetWS, NroProtocolo and DhProtocolo are passed by ref to the library and may be
        /// changed by it.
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
            public string CNPJAutor;
            public string ChaveNFe;
            public string DhEvento;
            public int NSeqIENFe;
            public string VerAplic;
            public string DhTentativaEntrega;
            public int NroTentativa;
            public int TpMotivo;
            public string Justificativa;
            /// <summary>
            /// These stay at the default 0 when the coordinate text cannot be read.
            /// </summary>
            public double LatGPS;
            public double LongGPS;
            public string NroProtocolo;
            public string DhProtocolo;
            public string Proxy;
            public string Usuario;
            public string Senha;
            public string Licenca;
            public string PathArqXMLRetorno;
            public string ArqTentativaEntregaHash;
            public string retXMLProtocoloAutorizado;
            public string retMsgRetGravacao;
            public int retStatusGravacao;
        }
    }
}
