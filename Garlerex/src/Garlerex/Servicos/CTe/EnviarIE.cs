/*
 * Handles a delivery-attempt event for a CT-e, driven by a single XML string in and out. The
 * string is parsed into a `tParams` struct and the parameters are validated. The certificate and
 * licence are checked, and the delivery group is built from the NF-e keys. When an image path is
 * given, its Base64 text is hashed together with the CT-e key. The event is sent through
 * `EnviaIECTe`, and the reply XML is saved only for code 135. Every exit replaces the caller's
 * string with a result XML built from the struct.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;
using CTe_Util;
namespace Garlerex.Servicos.CTe
{
    class EnviarIE
    {

        /// <summary>
        /// Holds the inputs read from the parameter XML and the outputs written back by
        /// `ConverteToXML`. Fields with no matching tag keep their defaults: null strings and zero
        /// numbers.
        /// </summary>
        private struct tParams
        {
            public string siglaWS;
            public int tipoAmbiente;
            public string NomeCertificado;
            public string versao;
            public string arquivoDestino;
            public string msgDados;
            public string msgRetWS;
            public int cStat;
            public int cStatSalvaArq;
            public string msgResultado;
            public string msgResultSalvaArq;
            public int nroSeqIECTe;
            public string chCTe;
            public string nProtCTe;
            public string dhTentativaEntrega;
            public int nroTentativaEntrega;
            public int tpMotivo;
            public string xJustMotivo;
            public double latitude;
            public double longitude;
            public string pathImageTentativaEntregaHash;
            public string dhHashTentativaEntrega;
            public string chsNFeEntrega;
            public string dhEvento;
            public string nProtocolo;
            public string dtProtocolo;
            public string retornoXML;
            public string proxy;
            public string usuario;
            public string senha;
            public string licenca;
        }

        private CTe_Util.Util cte = new CTe_Util.Util();
        /// <summary>
        /// `XmlvParams` carries the request in and the result out, whichever way the method
        /// returns. It returns false on validation, certificate, licence, delivery-group, image or
        /// code 27/15 failures, and true otherwise. True does not mean the event was accepted:
        /// `cStat` in the result holds the code.
        /// </summary>
        internal bool CTeEnviarIE(ref string XmlvParams)
        {
            EnviarIE.tParams vParams = TraformarStringXmlToStruct(XmlvParams);
            // Struct fields are passed by ref. Because `vParams` is a local variable, the message
            // and code set by the validation land in it and are serialized below.
            var retorno = ValidaParametros("CTeEnviarIE:",vParams.arquivoDestino, vParams.siglaWS, vParams.versao, vParams.tipoAmbiente, vParams.chCTe, vParams.tpMotivo, vParams.xJustMotivo, vParams.pathImageTentativaEntregaHash, vParams.chsNFeEntrega, ref vParams.msgResultado, vParams.nProtCTe, ref vParams.cStat);
            if (retorno == true)
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }
            if (string.IsNullOrEmpty(vParams.NomeCertificado))
            {
                // A lookup result above 1 stops the call. Results of 0 or 1 go on with the name it
                // filled in.
                int resultado = cte.PegaNomeCertificado(ref vParams.NomeCertificado, ref vParams.msgResultado);
                if (resultado > 1)
                {
                    XmlvParams = ConverteToXML(vParams);
                    return false;
                }
            }
            
            // `ValidaParametros` has already required a 44-character key, so `Substring(6, 14)`
            // stays inside it. It takes the 14 characters from index 6 as the emitter CNPJ for the
            // licence check.
            string cnpjEmitenteCTe = vParams.chCTe.Substring(6, 14);
            // The environment passed comes from the request's `tipoAmbiente`, already limited to 1
            // or 2.
            if (!Garlerex.Util.ValidaLicenca.ValidarLicenca(vParams.licenca, vParams.tipoAmbiente, Garlerex.Util.ValidaLicenca.Produto.CTeLibrary, out vParams.msgResultado, out vParams.cStat, true, cnpjEmitenteCTe))
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }

            //Cria a tag de informações de que trata o caso 1:
            GrupoInfEntrega vGrupoEntrega = new GrupoInfEntrega();
            // `InfEntrega` overwrites both `msgResultado` and `cStat` through its out parameters.
            string resultGrupo = vGrupoEntrega.InfEntrega("CTeEnviarIE:", vParams.chsNFeEntrega, out vParams.msgResultado, out vParams.cStat);
            // A `cStat` of -99 from `InfEntrega` ends the call. Any other value goes on, and later
            // steps overwrite it.
            if(vParams.cStat == -99)
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }
            string pHash = "";
            string pDhHashTentativaEntrega = "";
            // With no image path, `pHash` and its time stay empty strings in the send.
            if (!string.IsNullOrEmpty(vParams.pathImageTentativaEntregaHash))
            {
                string pImageTentativaEntregaBase64 = cte.encodeBase64(vParams.pathImageTentativaEntregaHash, ref vParams.cStat, ref vParams.msgResultado);
                // `encodeBase64` sets the code itself. Only 7340 lets the hash be built.
                if (vParams.cStat != 7340)
                {
                    XmlvParams = ConverteToXML(vParams);
                    return false; //stat já está setado pelo encondeBase64.
                }
                // The hash covers the CT-e key followed by the image's Base64 text, in that order.
                pHash = cte.calcSha1(vParams.chCTe + pImageTentativaEntregaBase64);

                // The time informed, or now when the tag is absent or empty: local time with the UTC
                // offset, e.g. "2024-03-05T14:07:09-03:00".
                pDhHashTentativaEntrega = string.IsNullOrEmpty(vParams.dhHashTentativaEntrega) ? System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz") : vParams.dhHashTentativaEntrega;
            }
            // The reply XML is kept in `retornoXML`. It is returned in the result whatever the
            // code is.
            vParams.retornoXML = cte.EnviaIECTe(vParams.siglaWS, vParams.tipoAmbiente, vParams.NomeCertificado, vParams.versao, ref vParams.msgDados, ref vParams.msgRetWS, ref vParams.cStat, ref vParams.msgResultado, vParams.nroSeqIECTe, vParams.chCTe, vParams.nProtCTe, vParams.dhTentativaEntrega, vParams.nroTentativaEntrega, vParams.tpMotivo, vParams.xJustMotivo, vParams.latitude, vParams.longitude, pHash, pDhHashTentativaEntrega, resultGrupo, vParams.dhEvento, ref vParams.nProtocolo, ref vParams.dtProtocolo, vParams.proxy, vParams.usuario, vParams.senha, vParams.licenca);
            // Codes 27 and 15 make the call return false. Every other code returns true.
            if (vParams.cStat == 27 || vParams.cStat == 15)
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }
            // Only code 135 with a non-empty reply writes the destination file.
            if (vParams.cStat == 135)
            {
                if (!String.IsNullOrEmpty(vParams.retornoXML))
                {
                    vParams.cStatSalvaArq = 0;
                    if (!global::Util.ManipulaArquivo.gravarArquivo(out vParams.msgResultSalvaArq, vParams.retornoXML, vParams.arquivoDestino))
                    {
                        // A failed save sets -999 and the save message, but the method still
                        // returns true. Callers must read `cStatSalvaArq` to notice.
                        vParams.cStatSalvaArq = -999;
                    }
                }
            }
            XmlvParams = ConverteToXML(vParams);
            return true;
        }
        /// <summary>
        /// Returns true when a parameter is wrong. Checks run in order and the first failure wins.
        /// For example, `tpMotivo` 0 with a valid path and key yields `cStat` -7.
        /// </summary>
        private bool ValidaParametros(string NOME_FUNCAO, string arqRetorno, string siglaWS, string versao, int tpAmbiente, string chaveCTe, int tpMotivo, string xJustMotivo, string pathArqGerarhashTentativaEntrega, string chsNFeEntrega, ref string msgResultado, string nProtCTe, ref int cStat)
        {
            // An empty destination skips the folder check. A null value (tag absent) is rejected
            // as an invalid file name.
            if (!String.IsNullOrEmpty(arqRetorno) && !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(arqRetorno)))
            {
                msgResultado = NOME_FUNCAO + " impossível criar o arquivo " + arqRetorno + ". Verifique se o caminho é válido e/ou se tem permissão de gravação!";
                cStat = -3;
                return true;
            }
            // A path ending in a backslash names a folder, not a file, so it is rejected with the
            // same `cStat` as a bad folder.
            if (arqRetorno == null || arqRetorno.EndsWith("\\"))
            {
                msgResultado = NOME_FUNCAO + " nome do arquivo " + arqRetorno + " não é válido.";
                cStat = -3;
                return true;
            }
            if (!string.IsNullOrEmpty(pathArqGerarhashTentativaEntrega) && !System.IO.File.Exists(pathArqGerarhashTentativaEntrega))
            {
                msgResultado = NOME_FUNCAO + " aquivo com a imagem da tentativa de entrega não existe (" + pathArqGerarhashTentativaEntrega + ").";
                cStat = -3;
                return true;
            }
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + "a sigla do WS é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exmeplo a sigla pode ser 'RS', 'SVAN' ou 'SVRS'!";
                cStat = -4;
                return true;
            }
            // The version and environment failures leave `cStat` unchanged. That is normally 0,
            // because the parsed struct never sets it.
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " erro ao informar a versão do XML. Esta função está disponível a partir da versão 4.00 do CT-e.";
                return true;
            }
            // `TraformarStringXmlToStruct` leaves 0 when the tag is missing or not numeric, so
            // such input fails here.
            if (tpAmbiente != 1 && tpAmbiente != 2)
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válido.";
                return true;
            }
            if (string.IsNullOrEmpty(chaveCTe) || chaveCTe.Length != 44)
            {
                msgResultado = NOME_FUNCAO + " a chave do CTe não é válida ou não foi informada. A chave deve ter exatos 44 dígitos.";
                cStat = -6;
                return true;
            }
            // Only 1 to 4 are accepted, and 4 alone needs a justification of at least 25
            // characters.
            if (tpMotivo < 1 || tpMotivo > 4)
            {
                msgResultado = NOME_FUNCAO + " o tipo do motivo não é válida ou não foi informada. Informe: 1-Recebedor não encontrado, 2-Recusa do recebedor, 3-Endereço inexistente ou 4-Outros";
                cStat = -7;
                return true;
            }
            if (tpMotivo == 4)
            {
                if (string.IsNullOrEmpty(xJustMotivo))
                {
                    msgResultado = NOME_FUNCAO + " obrigatório informar o parâmetro sxJustMotivo quando informado 4-Outros no parâmetro iTpMotivo.";
                    cStat = -8;
                    return true;
                }
                if (xJustMotivo.Length < 25)
                {
                    msgResultado = NOME_FUNCAO + " o parâmetro sxJustMotivo deve ter no mínimo 25 caracteres.";
                    cStat = -8;
                    return true;
                }
            }
            // Only a minimum of 44 characters is enforced, so longer texts pass on to
            // `InfEntrega`.
            if (string.IsNullOrEmpty(chsNFeEntrega) || chsNFeEntrega.Length < 44)
            {
                msgResultado = NOME_FUNCAO + " a chave da NFe não é válida ou não foi informada.";
                cStat = -10;
                return true;
            }
            if (string.IsNullOrEmpty(nProtCTe))
            {
                msgResultado = NOME_FUNCAO + " o protocolo de autorização do CT-e não foi informado.";
                cStat = -11;
                return true;
            }

            return false;
        }
        /// <summary>
        /// Reads the children of the root element, with or without an XML declaration before it.
        /// Unknown tags are ignored.
        /// </summary>
        private EnviarIE.tParams TraformarStringXmlToStruct(string paramsXml)
        {
            // Every field starts at its default. A tag that is missing or not parseable leaves
            // null or 0.
            EnviarIE.tParams vParams = new tParams();

            // Cria objeto XmlDocument.
            XmlDocument XmlDoc = new XmlDocument();
            // With whitespace kept, the spaces between elements become child nodes named
            // "#whitespace". The `default` case skips them.
            XmlDoc.PreserveWhitespace = true;
            // Carrega o XML com a string recebida por parâmetro.
            XmlDoc.LoadXml(paramsXml);
            // Obtendo o nó raiz, onde estão os parâmetros.
            XmlNode CteFilho = XmlDoc.DocumentElement;
            // Percorre cada nó filho do nó raiz:
            string tagField;
            string valor;
            // Only direct children of the root are read, by element name. When a tag repeats, the
            // last one wins.
            for (int i = 0; i < CteFilho.ChildNodes.Count; i++)
            {
                tagField = CteFilho.ChildNodes[i].Name.ToString();
                valor = CteFilho.ChildNodes[i].InnerText.Trim();
                double vDoubleGeral;
                int vIntGeral;
                switch (tagField)
                {
                    case "siglaWS":
                        vParams.siglaWS = valor.Trim();
                        break;
                    case "tipoAmbiente":
                        // On a failed parse the field keeps 0. For example, "2a" leaves
                        // `tipoAmbiente` at 0, which `ValidaParametros` then rejects.
                        if (Int32.TryParse(valor, out vIntGeral))
                            vParams.tipoAmbiente = vIntGeral;
                        break;
                    case "nomeCertificado":
                        vParams.NomeCertificado = valor.Trim();
                        break;
                    case "versao":
                        vParams.versao = valor.Trim();
                        break;
                    case "arquivoDestino":
                        vParams.arquivoDestino = valor.Trim();
                        break;
                    case "nroSeqIECTe":
                        if (Int32.TryParse(valor, out vIntGeral))
                            vParams.nroSeqIECTe = vIntGeral;
                        break;
                    case "chaveCTe":
                        vParams.chCTe = valor.Trim();
                        break;
                    case "protocoloCTe":
                        vParams.nProtCTe = valor.Trim();
                        break;
                    case "dhTentativaEntrega":
                        vParams.dhTentativaEntrega = valor.Trim();
                        break;
                    case "nroTentativaEntrega":
                        if (Int32.TryParse(valor, out vIntGeral))
                            vParams.nroTentativaEntrega = vIntGeral;
                        break;
                    case "tpMotivo":
                        if (Int32.TryParse(valor, out vIntGeral))
                            vParams.tpMotivo = vIntGeral;
                        break;
                    case "xJustMotivo":
                        vParams.xJustMotivo = valor.Trim();
                        break;
                    case "latitude":
                        // Read with a decimal point first, then in the machine's culture; a value
                        // that fits neither stays 0.
                        if (Util.TrataDados.LerCoordenada(valor, out vDoubleGeral))
                            vParams.latitude = vDoubleGeral;
                        break;
                    case "longitude":
                        if (Util.TrataDados.LerCoordenada(valor, out vDoubleGeral))
                            vParams.longitude = vDoubleGeral;
                        break;
                    case "arqTentativaEntrega":
                        vParams.pathImageTentativaEntregaHash = valor.Trim();
                        break;
                    case "dhHashTentativaEntrega":
                        vParams.dhHashTentativaEntrega = valor.Trim();
                        break;
                    case "chavesNFeEntrega":
                        vParams.chsNFeEntrega = valor.Trim();
                        break;
                    case "dhEvento":
                        vParams.dhEvento = valor.Trim();
                        break;
                    case "proxy":
                        vParams.proxy = valor.Trim();
                        break;
                    case "usuarioProxy":
                        vParams.usuario = valor.Trim();
                        break;
                    case "senha":
                        vParams.senha = valor.Trim();
                        break;
                    case "licenca":
                        vParams.licenca = valor.Trim();
                        break;
                    default:
                        break;
                }
            }
            return vParams;
        }
        /// <summary>
        /// The result carries only output fields, so the caller gets back none of its input values.
        /// A null string field becomes an empty element, for example `&lt;nProtocolo /&gt;`.
        /// </summary>
        private string ConverteToXML(EnviarIE.tParams vParams)
        {
            XDocument XmlRetorno = new XDocument(
            new XElement("Param",
                    new XElement("msgDados", vParams.msgDados),
                    new XElement("msgRetWS", vParams.msgRetWS),
                    new XElement("cStat", vParams.cStat),
                    new XElement("msgResultado", vParams.msgResultado),
                    new XElement("cStatSalvaArq", vParams.cStatSalvaArq),
                    new XElement("msgResultSalvaArq", vParams.msgResultSalvaArq),
                    new XElement("nProtocolo", vParams.nProtocolo),
                    new XElement("dtProtocolo", vParams.dtProtocolo),
                    new XElement("retornoXML", vParams.retornoXML)
            ));
            // `XDocument.ToString()` returns the indented `Param` element without an XML
            // declaration.
            return XmlRetorno.ToString();

        }
    }
}
