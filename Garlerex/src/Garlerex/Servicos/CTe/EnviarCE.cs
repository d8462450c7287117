/*
 * Sends a CT-e delivery proof (CE) event whose parameters arrive and leave as one XML string.
 * CTeEnviarCE parses that string into a tParams value, validates it with ValidaEnviarCE and looks
 * up a certificate name if none was given. It then builds the infEntrega group from the NF-e keys
 * with GrupoInfEntrega, Base64-encodes the proof image and hashes it together with the CT-e key
 * before calling cte.EnviaCECTE. On every return it replaces the caller's string with the XML
 * built by ConverteToXML, so status and messages travel back the same way the inputs came in. The
 * returned XML is saved to disk only for status 135.
 */
using System;
using System.Xml;
namespace Garlerex.Servicos.CTe
{
    internal class EnviarCE
    {
        /// <summary>
        /// Holds both the values read from the input XML and the results written back. Because it
        /// is a struct, ConverteToXML receives a copy, and the ref and out calls in CTeEnviarCE
        /// write straight into the local p.
        /// </summary>
        struct tParams
        {
            public string siglaWS;
            public int tpAmb;
            public string nomeCertificado;
            public string versao;
            public string arqXMLPathCompletoSalva;
            public int nroCECTe;
            public string chCTe;
            public string nProtCTe;
            public string dhEntrega;
            public string nDocRecebeu;
            public string xNome;
            public double latitude;
            public double longitude;
            /// <summary>
            /// Only its length is validated; it is passed on to the service unchanged.
            /// </summary>
            public string dhHashEntrega;
            /// <summary>
            /// NF-e keys separated by '|', each expected to be 44 characters; GrupoInfEntrega
            /// splits and checks them.
            /// </summary>
            public string chavesNFeEntrega;
            public string dhEvento;
            public string proxy;
            public string usuario;
            public string senha;
            public string licenca;
            /// <summary>
            /// Image file whose Base64 text is hashed with the CT-e key; validation requires the
            /// file to exist.
            /// </summary>
            public string pathComprovanteEntrega;

            //Saida
            public string msgDados;
            /// <summary>
            /// These result fields, together with nomeCertificado, are the ones ConverteToXML
            /// writes back; input fields such as siglaWS are not echoed.
            /// </summary>
            public string msgRetWS;
            public int cStat;
            public int cStatSalvaArq;
            public string msgResultado;
            public string msgResultSalvaArq;
            public string XMLRet;
            /// <summary>
            /// Filled from the hash computed during the send; any value given in the input is
            /// cleared before use.
            /// </summary>
            public string hashEntrega;
            public string nroProtocoloCE;
            public string dhProtocoloCE;
        }
        /// <summary>
        /// Shared helper used for the certificate lookup, the Base64 encoding, the hash and the
        /// send.
        /// </summary>
        private CTe_Util.Util cte = new CTe_Util.Util();

        #region Métodos internos
        /// <summary>
        /// XmlvParams is both input and output: on each return the caller's string is replaced by
        /// the result XML. Returns false when validation, the certificate lookup, the infEntrega
        /// group or the image encoding fails. Returns true once the web service has been called,
        /// whatever status it gave.
        /// </summary>
        internal bool CTeEnviarCE(ref string XmlvParams)
        {
            tParams p = TraformarStringXmlToStruct(XmlvParams);
            // The result fields are reset after parsing, so output values present in the input
            // XML, hashEntrega included, are discarded.
            p.msgDados = "";
            p.msgRetWS = "";
            p.msgResultado = "";
            p.msgResultSalvaArq = "";
            p.nroProtocoloCE = "";
            p.dhProtocoloCE = "";
            p.XMLRet = "";

            p.hashEntrega = "";
            p.cStat = 0;
            p.cStatSalvaArq = 0;

            // Validation stops at the first failed rule and writes its text into p.msgResultado
            // through ref.
            bool dadosInvalidos = ValidaEnviarCE(
                                    p.arqXMLPathCompletoSalva,
                                    p.tpAmb,
                                    ref p.msgResultado,
                                    p.siglaWS,
                                    p.versao,
                                    "EnviaCECTE:",
                                    p.chCTe,
                                    p.dhHashEntrega,
                                    p.pathComprovanteEntrega
                                    );

            if (dadosInvalidos)
            {
                // Any validation failure is reported as cStat -1.
                p.cStat = -1;
                XmlvParams = ConverteToXML(p);
                return false;
            }

            //Procura nome do certificado, se não encontrar sai...
            if (string.IsNullOrEmpty(p.nomeCertificado))
            {
                // Runs only when the nomeCertificado element was missing or empty, and the name
                // found is echoed back in the result XML. A result above 1 returns false with
                // cStat still 0.
                int resul = cte.PegaNomeCertificado(ref p.nomeCertificado, ref p.msgResultado);
                if (resul > 1)
                {
                    XmlvParams = ConverteToXML(p);
                    return false;
                }
            }
            // InfEntrega sets p.msgResultado and p.cStat through out on every call, replacing any
            // message left by the certificate lookup.
            GrupoInfEntrega grupoEntrega = new GrupoInfEntrega();
            string infEntrega = grupoEntrega.InfEntrega("EnviaCECTE:", p.chavesNFeEntrega, out p.msgResultado, out p.cStat);
            // -99 is the only failure code InfEntrega sets, for a key whose length is not 44; on
            // success it sets 0.
            if (p.cStat == -99)
            {
                XmlvParams = ConverteToXML(p);
                return false;
            }

            //converte a imagem para base64
            string base64 = cte.encodeBase64(p.pathComprovanteEntrega, ref p.cStat, ref p.msgResultado);
            // encodeBase64 reports through ref p.cStat, and any value other than 7340 stops the
            // send with the message it left in p.msgResultado.
            if (p.cStat != 7340)
            {
                XmlvParams = ConverteToXML(p);
                return false;
            }
            // The hash input is the 44-character CT-e key followed directly by the Base64 text,
            // with no separator; changing either part or their order changes the hash sent.
            p.hashEntrega = cte.calcSha1(p.chCTe + base64);

            //enviar para o web service
            p.XMLRet = cte.EnviaCECTE(p.siglaWS, p.tpAmb, p.nomeCertificado, p.versao,
                                    ref p.msgDados, ref p.msgRetWS, ref p.cStat, ref p.msgResultado,
                                    p.nroCECTe, p.chCTe, p.nProtCTe, p.dhEntrega, p.nDocRecebeu, p.xNome, p.latitude, p.longitude, p.hashEntrega,
                                    p.dhHashEntrega, infEntrega, p.dhEvento, ref p.nroProtocoloCE, ref p.dhProtocoloCE, p.proxy,
                                    p.usuario, p.senha, p.licenca);

            // Only status 135 saves XMLRet to arqXMLPathCompletoSalva. cStatSalvaArq becomes 1
            // when gravarArquivo returned true and 0 otherwise.
            if (p.cStat == 135)
            {
                bool valida = global::Util.ManipulaArquivo.gravarArquivo(out p.msgResultSalvaArq, p.XMLRet, p.arqXMLPathCompletoSalva);
                p.cStatSalvaArq = (valida) ? 1 : 0;
            }

            // The result XML is written whatever cStat the service returned, so the caller checks
            // cStat inside it.
            XmlvParams = ConverteToXML(p);

            return true;
        }

        /// <summary>
        /// Valida parametros do evento envio de carta de CE
        /// </summary>
        private bool ValidaEnviarCE(
                                  string arqXMLPathCompletoSalvar,
                                  int tipoAmbiente,
                                  ref string msgResultado,
                                  string siglaWS,
                                  string versao,
                                  string NOME_FUNCAO,
                                  string chaveCTe,
                                  string dhHashEntrega,
                                  string pathComprovanteEntrega
            )
        {
            // Rules are tried in order and the first failure returns true. The save path must name
            // a file in an existing folder: "ret.xml" alone has an empty directory part and fails
            // the next check. A path ending in a backslash passes that check but fails the one
            // after.
            if (string.IsNullOrEmpty(arqXMLPathCompletoSalvar))
            {
                msgResultado = NOME_FUNCAO + "Não foi informado o caminho do arquivo de retorno.";
                return true;
            }
            else if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(arqXMLPathCompletoSalvar)))
            {
                msgResultado = NOME_FUNCAO + "o caminho informado no parâmetro '" + arqXMLPathCompletoSalvar + "' não é válido.";
                return true;
            }
            else if (arqXMLPathCompletoSalvar.EndsWith("\\"))
            {
                msgResultado = NOME_FUNCAO + " nome do arquivo " + arqXMLPathCompletoSalvar + " não é válido.";
                return true;
            }
            else if (string.IsNullOrEmpty(pathComprovanteEntrega) || !System.IO.File.Exists(pathComprovanteEntrega))
            {
                // The proof image is checked here because its path is handed to encodeBase64 later
                // in CTeEnviarCE.
                msgResultado = NOME_FUNCAO + " O caminho do arquivo com a imagem do comprovante de entrega, não é válido ou não foi informado! (" + pathComprovanteEntrega + ")";
                return true;
            }
            else if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                // tpAmb is 0 when its element was missing or not an integer, so that case also
                // fails here.
                msgResultado = NOME_FUNCAO + "O parâmetro iAmbiente deve ser 1 (Produção) ou 2 (Homologação).";
                return true;
            }
            else if (String.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + "a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            else if (String.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + "parâmetro 'sVersão' é obrigatório.";
                return true;
            }
            else if (string.IsNullOrEmpty(chaveCTe) || !(chaveCTe.Length == 44))
            {
                msgResultado = NOME_FUNCAO + "A chave da CTe não é válida. A chave deve ter exatamente 44 dígitos.";
                return true;
            }
            else if (string.IsNullOrEmpty(dhHashEntrega) || !((dhHashEntrega.Length) == 25))
            {
                // Only the length is compared with the 25 characters of the pattern; dhEntrega and
                // dhEvento are not validated at all.
                msgResultado = NOME_FUNCAO + " A data da entrega não está em um formato válido. O formato é AAAA-MM-DDThh:mm:ss-hh:mm!";
                return true;
            }

            return false;
        }

        /// <summary>
        /// Transforma os parâmetros da entrada em struct que retornara os valores calculados indexados com o parâmetro de entrada,
        /// para poder facilitar o envio das variáveis e retorno dos dados
        /// </summary>
        private tParams TraformarStringXmlToStruct(string paramsXml)
        {
            // The parameter element is the root element, with or without an XML declaration before
            // it. Unknown element names are ignored.
            tParams tp = new tParams();
            // LoadXml throws on malformed text, and that exception leaves CTeEnviarCE without
            // writing any result into XmlvParams.
            XmlDocument xmd = new XmlDocument();
            xmd.PreserveWhitespace = false;
            xmd.LoadXml(paramsXml);
            XmlNode dNode = xmd.DocumentElement;

            string nome, conteudo;
            int vlr;

            // Only direct children of the root are read; if a name repeats, the later element
            // overwrites the earlier one.
            for (int i = 0; i < dNode.ChildNodes.Count; i++)
            {
                nome = dNode.ChildNodes[i].Name.ToString();
                // InnerText joins all text inside the element, so nested markup is flattened into
                // one value.
                conteudo = dNode.ChildNodes[i].InnerText.Trim();
                switch (nome)
                {
                    case "siglaWS":
                        tp.siglaWS = conteudo.Trim();
                        break;
                    case "tpAmb":
                        // A value that does not parse leaves the field at 0.
                        if (Int32.TryParse(conteudo, out vlr)) tp.tpAmb = vlr;
                        break;
                    case "nomeCertificado":
                        tp.nomeCertificado = conteudo.Trim();
                        break;
                    case "versao":
                        tp.versao = conteudo.Trim();
                        break;
                    case "arqXMLPathCompletoSalva":
                        tp.arqXMLPathCompletoSalva = conteudo.Trim();
                        break;
                    case "nroCECTe":
                        if (Int32.TryParse(conteudo, out vlr)) tp.nroCECTe = vlr;
                        break;
                    case "chCTe":
                        tp.chCTe = conteudo.Trim();
                        break;
                    case "nProtCTe":
                        tp.nProtCTe = conteudo.Trim();
                        break;
                    case "dhEntrega":
                        tp.dhEntrega = conteudo.Trim();
                        break;
                    case "nDocRecebeu":
                        tp.nDocRecebeu = conteudo.Trim();
                        break;
                    case "xNome":
                        tp.xNome = conteudo.Trim();
                        break;
                    case "latitude":
                        // vlr_d is declared in this section, but its scope is the whole switch
                        // block, which is why the longitude section can reuse it after assigning
                        // 0. A failed read leaves the coordinate at 0.
                        double vlr_d = 0;
                        // Read with a decimal point first, then in the machine's culture.
                        if (Util.TrataDados.LerCoordenada(conteudo, out vlr_d)) tp.latitude = vlr_d;
                        break;
                    case "longitude":
                        vlr_d = 0;
                        if (Util.TrataDados.LerCoordenada(conteudo, out vlr_d)) tp.longitude = vlr_d;
                        break;
                    case "dhHashEntrega":
                        tp.dhHashEntrega = conteudo.Trim();
                        break;
                    case "chavesNFeEntrega":
                        tp.chavesNFeEntrega = conteudo.Trim();
                        break;
                    case "dhEvento":
                        tp.dhEvento = conteudo.Trim();
                        break;
                    case "proxy":
                        tp.proxy = conteudo.Trim();
                        break;
                    // The input element is named usuarioProxy; an element named usuario is
                    // ignored.
                    case "usuarioProxy":
                        tp.usuario = conteudo.Trim();
                        break;
                    case "senha":
                        tp.senha = conteudo.Trim();
                        break;
                    case "licenca":
                        tp.licenca = conteudo.Trim();
                        break;
                    // Accepted here but cleared in CTeEnviarCE before the hash is computed.
                    case "hashEntrega":
                        tp.hashEntrega = conteudo.Trim();
                        break;
                    case "pathComprovanteEntrega":
                        tp.pathComprovanteEntrega = conteudo.Trim();
                        break;
                }
            }
            return tp;
        }

        /// <summary>
        /// Converte a Struct tp para XML.
        /// </summary>
        private string ConverteToXML(tParams vParams)
        {
            // The root is a Param element. XElement escapes text content, so XMLRet and msgRetWS
            // travel as escaped text rather than nested elements, and null strings become empty
            // elements.
            var p = new System.Xml.Linq.XDocument(
                    new System.Xml.Linq.XElement("Param",
                        new System.Xml.Linq.XElement("cStat", vParams.cStat),
                        new System.Xml.Linq.XElement("nomeCertificado", vParams.nomeCertificado),
                        new System.Xml.Linq.XElement("hashEntrega", vParams.hashEntrega),
                        new System.Xml.Linq.XElement("msgDados", vParams.msgDados),
                        new System.Xml.Linq.XElement("msgRetWS", vParams.msgRetWS),
                        new System.Xml.Linq.XElement("msgResultado", vParams.msgResultado),
                        new System.Xml.Linq.XElement("nroProtocoloCE", vParams.nroProtocoloCE),
                        new System.Xml.Linq.XElement("dhProtocoloCE", vParams.dhProtocoloCE),
                        new System.Xml.Linq.XElement("cStatSalvaArq", vParams.cStatSalvaArq),
                        new System.Xml.Linq.XElement("msgResultSalvaArq", vParams.msgResultSalvaArq),
                        new System.Xml.Linq.XElement("XMLRet", vParams.XMLRet)
                    )
                );
            // XDocument.ToString writes no XML declaration and, by default, indents the elements.
            return p.ToString();
        }

        #endregion

    }
}
