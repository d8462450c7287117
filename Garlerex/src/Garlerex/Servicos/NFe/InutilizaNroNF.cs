/*
 * Runs a number-range inutilization request whose parameters arrive and leave as a single XML
 * string. InutilizarNroNF parses the string into a tParams struct, validates it, checks the
 * license and builds the output file path. It then resolves a certificate name if needed, calls
 * NFe_Util_2G.Util.InutilizaNroNF2G and, on cStat 102, writes the returned XML to that path. At
 * every exit ConverteToXML serializes the struct back into the same ref string, so results and
 * error messages travel in the XML rather than in the return value. The tag names read by the
 * parser match those written back, which lets the output be fed in again.
 */
using System;
using Util;
using Garlerex.Util;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Net.NetworkInformation;

namespace Garlerex.Servicos.NFe
{
    internal class InutilizaNroNF
    {
        /// <summary>
        /// Returns false when validation, the license or the certificate lookup stops the call, and
        /// true once the service has been called, whatever cStat it returned.
        /// </summary>
        internal bool InutilizarNroNF(ref string XmlvParams)
        {
            // Parsing comes first, and malformed XML makes LoadXml throw, so the exception leaves
            // without rewriting XmlvParams.
            tParams vParams = TraformarStringXmlToStruct(XmlvParams);

            // ValidarInutilizarNroNF returns true when a check fails, so a true result here is the
            // error path.
            if (ValidarInutilizarNroNF(ref vParams.msgResultado, vParams.siglaWS, vParams.tipoAmbiente, vParams.diretorioXML, vParams.justificativa, 
                vParams.ano, vParams.serie, vParams.cnpj, vParams.versao, out vParams.cStat, "NFeInutilizar:"))
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }

            // The license check runs after field validation and overwrites both msgResultado and
            // cStat with its own outcome.
            if (!Garlerex.Util.ValidaLicenca.ValidarLicenca(vParams.licenca, vParams.tipoAmbiente, Garlerex.Util.ValidaLicenca.Produto.NFeLibrary, out vParams.msgResultado, out vParams.cStat, true, vParams.cnpj))
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }

            // The directory was checked for existence in its original form and only now becomes a
            // full file path. nrNFIni and nrNFFim must be present here because PadLeft is called
            // on them.
            if (!string.IsNullOrEmpty(vParams.diretorioXML))
            {
                if (vParams.diretorioXML.Reverse().First() != '\\')
                {
                    vParams.diretorioXML = vParams.diretorioXML + @"\"; //Diferenciar os diretórios com contran
                }
                // Example: directory C:\ret, ano 10, cnpj 123, modelo 55, serie 1, nrNFIni 10 and
                // nrNFFim 20 give C:\ret\10123551000000010000000020-inu.xml, with each number
                // padded to nine digits.
                vParams.diretorioXML = vParams.diretorioXML + vParams.ano + vParams.cnpj + vParams.modelo + vParams.serie +
                    vParams.nrNFIni.PadLeft(9, '0') + vParams.nrNFFim.PadLeft(9, '0') + "-inu.xml";
            }

            if (string.IsNullOrEmpty(vParams.nomeCertificado))
            {
                // The lookup result is kept in cStat, so when it exceeds 5402 the caller sees that
                // code in the returned XML.
                vParams.cStat = nfe.PegaNomeCertificado(ref vParams.nomeCertificado, ref vParams.msgResultado);
                if (vParams.cStat > 5402)
                {
                    XmlvParams = ConverteToXML(vParams);
                    return false;
                }
            }

            // The returned XML goes to xmlRetorno, while the protocol number and date, cStat and
            // the messages come back through the struct's ref fields.
            vParams.xmlRetorno = nfe.InutilizaNroNF2G(vParams.siglaWS,
                                                vParams.tipoAmbiente,
                                                vParams.nomeCertificado,
                                                vParams.versao,
                                                ref vParams.msgDados,
                                                ref vParams.msgRetWS,
                                                ref vParams.cStat,
                                                ref vParams.msgResultado,
                                                vParams.cdEstado,
                                                vParams.ano,
                                                vParams.cnpj,
                                                vParams.modelo,
                                                vParams.serie,
                                                vParams.nrNFIni,
                                                vParams.nrNFFim,
                                                vParams.justificativa,
                                                ref vParams.nProtocoloInut,
                                                ref vParams.dProtocoloInut,
                                                vParams.proxy,
                                                vParams.usuario,
                                                vParams.senha, 
                                                vParams.licenca);

            if (vParams.cStat == 102)
            {
                // Only a cStat of 102 triggers the write. statusGravacao becomes -1 when the write
                // fails and otherwise stays 0, since it is never read from the input.
                if (!ManipulaArquivos.GravarArquivo(out vParams.msgRetGravacao, vParams.xmlRetorno, vParams.diretorioXML))
                {
                    vParams.statusGravacao = -1;
                }
            }            

            // This point is reached after the service call for any cStat, so true means the
            // request was made, not that it was accepted.
            XmlvParams = ConverteToXML(vParams);
            return true;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which sets msgResultado with
        /// NOME_FUNCAO in front and sets cStat to -1; when all pass, cStat is 0. justificativa and
        /// ano must not be null, because their Length is read without a null test.
        /// </summary>
        private bool ValidarInutilizarNroNF( ref string msgResultado, 
                                                    string siglaWS,
                                                    int tipoAmbiente,
                                                    string diretorioXMLRet,
                                                    string justificativa, 
                                                    string ano, 
                                                    string serie, 
                                                    string CNPJAutor, 
                                                    string versao, 
                                                    out int cStat,
                                                    string NOME_FUNCAO)
        {
            cStat = 0;

            if (string.IsNullOrEmpty (siglaWS) ) {
                msgResultado = NOME_FUNCAO + " a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                cStat = -1;
	            return true;
            } 
	        else if ( tipoAmbiente != 1 && tipoAmbiente != 2 ) {
		        msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
		        cStat = -1;
		        return true;
	        }
	        else if ( !string.IsNullOrEmpty (diretorioXMLRet) && !Directory.Exists (diretorioXMLRet) ) {
		        msgResultado = NOME_FUNCAO + " o diretorio informado no parâmetro 'sDiretorioXML' não é válido.";
		        cStat = -1;
		        return true;
	        }
	        else if ( justificativa.Length < 15 ) {
                    msgResultado = NOME_FUNCAO + " a justificativa da inutilização deve ter pelo menos 15 caracteres.";
                    cStat = -1;
                    return true;
	        }
	        else if ( ano.Length != 2 ) {
		        msgResultado = NOME_FUNCAO + " o ano deve ser passado com 2 dígitos.";
		        cStat = -1;
		        return true;
	        }
	        else if ( string.IsNullOrEmpty (serie) ) {
                msgResultado = NOME_FUNCAO + " a série é obrigatória. Informe '0' caso não haja série.";
		        cStat = -1;
		        return true;
	        }
	        else if ( string.IsNullOrEmpty (CNPJAutor) ) {
		        msgResultado = NOME_FUNCAO + " o CNPJ/CPF é inválido, ou está em branco.";
		        cStat = -1;
		        return true;
	        }
	        else if (string.IsNullOrEmpty(versao)) {
		        msgResultado = NOME_FUNCAO + " parâmetro 'versão' é obrigatório.";
		        cStat = -1;
		        return true;
	        }

            return false;
        }

        /// <summary>
        /// Reads the parameter element as the document element, whether or not an XML declaration
        /// comes before it.
        /// </summary>
        private tParams TraformarStringXmlToStruct(string paramsXml)
        {
            // A new struct starts with null strings and zero integers, so any tag absent from the
            // input leaves that default in place.
            tParams vParams = new tParams();
            XmlDocument xmlDoc = new XmlDocument();
            // With whitespace preserved, indentation between elements appears as whitespace nodes
            // named #whitespace, which match no case and are skipped.
            xmlDoc.PreserveWhitespace = true;
            xmlDoc.LoadXml(paramsXml);

            XmlNode xmlNode = xmlDoc.DocumentElement;

            // Each child element is matched by exact, case-sensitive name. Unknown tags are
            // ignored, and a repeated tag overwrites the earlier value.
            for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
            {
                string nomeAtributo = xmlNode.ChildNodes[i].Name.ToString();
                // InnerText joins all nested text, so an element holding markup contributes only
                // its text.
                string conteudoAtributo = xmlNode.ChildNodes[i].InnerText.Trim();
                int tmp;

                switch (nomeAtributo)
                {
                    case "siglaWS":
                        vParams.siglaWS = conteudoAtributo.Trim();
                        break;
                    case "tipoAmbiente":
                        // Text that does not parse as an integer leaves tipoAmbiente at 0, which
                        // validation then rejects.
                        if (int.TryParse(conteudoAtributo, out tmp)) vParams.tipoAmbiente = tmp;
                        break;
                    case "nomeCertificado":
                        vParams.nomeCertificado = conteudoAtributo.Trim();
                        break;
                    case "cdEstado":
                        vParams.cdEstado = conteudoAtributo.Trim();
                        break;
                    case "ano":
                        vParams.ano = conteudoAtributo.Trim();
                        break;
                    case "cnpj":
                        // The CNPJ is passed through TrataDados.TratarCNPJCPF rather than only
                        // trimmed, so the stored value is whatever that helper returns.
                        vParams.cnpj = TrataDados.TratarCNPJCPF(conteudoAtributo);
                        break;
                    case "modelo":
                        vParams.modelo = conteudoAtributo.Trim();
                        break;
                    case "serie":
                        vParams.serie = conteudoAtributo.Trim();
                        break;
                    // "nrNFIn" is the documented input tag; "nrNFIni" is the one written back.
                    case "nrNFIn":
                    case "nrNFIni":
                        vParams.nrNFIni = conteudoAtributo.Trim();
                        break;
                    case "nrNFFim":
                        vParams.nrNFFim = conteudoAtributo.Trim();
                        break;
                    case "justificativa":
                        vParams.justificativa = conteudoAtributo.Trim();
                        break;
                    case "proxy":
                        vParams.proxy = conteudoAtributo.Trim();
                        break;
                    case "usuarioProxy":
                        vParams.usuario = conteudoAtributo.Trim();
                        break;
                    case "senha":
                        vParams.senha = conteudoAtributo.Trim();
                        break;
                    case "licenca":
                        vParams.licenca = conteudoAtributo.Trim();
                        break;
                    case "diretorioXML":
                        vParams.diretorioXML = conteudoAtributo.Trim();
                        break;
                    case "versao":
                        vParams.versao = conteudoAtributo.Trim();
                        break;
                    case "msgCabec":
                        vParams.msgCabec = conteudoAtributo.Trim();
                        break;
                    case "msgDados":
                        vParams.msgDados = conteudoAtributo.Trim();
                        break;
                    case "msgRetWS":
                        vParams.msgRetWS = conteudoAtributo.Trim();
                        break;
                    case "msgResultado":
                        vParams.msgResultado = conteudoAtributo.Trim();
                        break;
                    case "nProtocoloInut":
                        vParams.nProtocoloInut = conteudoAtributo.Trim();
                        break;
                    case "dProtocoloInut":
                        vParams.dProtocoloInut = conteudoAtributo.Trim();
                        break;
                    case "cStat":
                        // cStat may come in from the input, but validation always overwrites it
                        // through its out parameter.
                        if (int.TryParse(conteudoAtributo, out tmp)) vParams.cStat = tmp;
                        break;
                }
            }
            return vParams;
        }
        
        /// <summary>
        /// Carries every input and output of one call. As a struct it is copied when passed to
        /// ConverteToXML, and its fields are written directly by ref and out arguments.
        /// </summary>
        struct tParams
        {            
            public string siglaWS;
	        public int tipoAmbiente;
	        public string nomeCertificado;
	        public string cdEstado;
            public string ano;
        	public string cnpj;
            public string modelo;
            public string serie;
            public string nrNFIni;
	        public string nrNFFim;
	        public string justificativa;
            public string proxy;
            public string usuario;
            public string senha;
            public string licenca;
            public string diretorioXML;
	        public string versao;
	        public string msgCabec;
            public string msgDados;
            public string msgRetWS;
            public string msgResultado;
            public string nProtocoloInut;
            public string dProtocoloInut;
            /// <summary>
            /// Holds the status from validation, the license, the certificate lookup or the
            /// service, whichever of these steps ran last.
            /// </summary>
            public int cStat;
            public string xmlRetorno;
            /// <summary>
            /// Stays 0 unless writing the returned XML failed, in which case it is -1.
            /// </summary>
            public int statusGravacao;
            public string msgRetGravacao;
        }

        /// <summary>
        /// Writes every tParams field as a child of a Param element, using the names the parser
        /// reads. Null strings become empty elements and integers become their decimal text.
        /// XDocument.ToString indents the elements and emits no XML declaration.
        /// </summary>
        private string ConverteToXML(tParams vParams)
        {
            var xmlOut = new XDocument(
                new XElement("Param",
                    new XElement("siglaWS", vParams.siglaWS),
	                new XElement("tipoAmbiente", vParams.tipoAmbiente),
	                new XElement("nomeCertificado", vParams.nomeCertificado),
	                new XElement("cdEstado", vParams.cdEstado),
                    new XElement("ano", vParams.ano),
                    new XElement("cnpj", vParams.cnpj),
                    new XElement("modelo", vParams.modelo),
                    new XElement("serie", vParams.serie),
                    new XElement("nrNFIni", vParams.nrNFIni),
                    new XElement("nrNFFim", vParams.nrNFFim),
                    new XElement("justificativa", vParams.justificativa),
                    new XElement("proxy", vParams.proxy),
                    new XElement("usuarioProxy", vParams.usuario),
                    new XElement("senha", vParams.senha),
                    new XElement("licenca", vParams.licenca),
                    new XElement("diretorioXML", vParams.diretorioXML),
	                new XElement("versao", vParams.versao),
	                new XElement("msgCabec", vParams.msgCabec),
                    new XElement("msgDados", vParams.msgDados),
                    new XElement("msgRetWS", vParams.msgRetWS),
                    new XElement("msgResultado", vParams.msgResultado),
                    new XElement("nProtocoloInut", vParams.nProtocoloInut),
                    new XElement("dProtocoloInut", vParams.dProtocoloInut),
                    new XElement("cStat", vParams.cStat),
                    new XElement("xmlRetorno", vParams.xmlRetorno),
                    new XElement("statusGravacao", vParams.statusGravacao),
                    new XElement("msgRetGravacao", vParams.msgRetGravacao)
                    )
                );

            return xmlOut.ToString();
        }


        /// <summary>
        /// One helper instance per InutilizaNroNF object, used for both the certificate lookup and
        /// the service call.
        /// </summary>
        NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();
    }
}
