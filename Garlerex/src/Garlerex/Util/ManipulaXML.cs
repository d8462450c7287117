using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Garlerex.Util
{
    class ManipulaXML
    {
        /// <summary>
        /// Returns the last child's text of the first nomeTag element whose parent is named
        /// nomePaiTag, or "" when none matches. Names are compared with their prefixes. An empty
        /// matching element has no LastChild and throws NullReferenceException.
        /// </summary>
        internal static string BuscaConteudoTag(string XML, string nomeTag, string nomePaiTag)
        {
            string paiItem, nomeItem, valor;
            // With whitespace preserved, LastChild is a whitespace text node when indentation
            // follows the element's last child element.
            XmlDocument XmlItensLote = new XmlDocument
            {
                PreserveWhitespace = true
            };
            XmlItensLote.LoadXml(XML);
            var XmlListItensLote = XmlItensLote.GetElementsByTagName(nomeTag);
            foreach (XmlNode nodeTemp in XmlListItensLote)
            {
                paiItem = nodeTemp.ParentNode.Name;
                nomeItem = nodeTemp.Name.ToString();
                valor = nodeTemp.LastChild.InnerText;
                if (nomeTag == nomeItem && nomePaiTag == paiItem)
                    return valor;
            }
            return "";
        }

        /// <summary>
        /// Méodo responsável por validar o xml carregado em relação ao schema carregado. 
        /// O retorno será um boleano e caso de erro retorna mais informações no parâmetro msgRetorno
        /// </summary>
        /// <param name="pathSchemas">caminho do schema usado para validar o xml</param>
        /// <param name="namespaceXml">namespace do schema</param>
        /// <param name="Xml">conteúdo do xml carregado para ser validado</param>
        /// <param name="msgRetorno">mensagem de saída caso de erro</param>
        /// <param name="cStat">código de saída caso de erro</param>
        internal static bool ValidaXMLSchema(string pathSchemas, string namespaceXml, string Xml, out string msgRetorno, out int cStat)
        {
            msgRetorno = "XML válido!";
            cStat = 0;

            // Validation happens while document.Load reads through readerComRegras; adding the
            // schema set to document.Schemas does not validate by itself. Any failure, including a
            // missing or invalid XSD, returns false with ErroValidandoXML.
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.Schemas.Add(namespaceXml, pathSchemas);
                settings.ValidationType = ValidationType.Schema;

                //ler o XSD e depois as regras contidas nele
                XmlSchemaSet schema = new XmlSchemaSet();
                schema.Add(namespaceXml, pathSchemas);

                XmlReader readerComRegras = XmlReader.Create(new StringReader(Xml), settings);

                XmlDocument document = new XmlDocument();
                document.Schemas.Add(schema);
                document.Load(readerComRegras);
            }
            catch (XmlSchemaValidationException exVal)
            {
                int linha = exVal.LineNumber;
                int posicao = exVal.LinePosition;

                msgRetorno = string.Format("{0} (linha {1} posição {2}).", exVal.Message, linha, posicao);
                cStat = (int)ErrosMessagens.CodigoErros.ErroValidandoXML;
                return false;
            }
            catch (System.Exception ex)
            {
                msgRetorno = ex.Message;
                cStat = (int)ErrosMessagens.CodigoErros.ErroValidandoXML;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Pega o nfseReturn do xml passado por parâmetro
        /// </summary>
        internal static string RemoveEnvelope(string XML, string tagInicioXml)
        {
            // Returns the text of the last child of the first tagInicioXml element, so an escaped
            // XML payload carried as text comes back unescaped. Returns "" when the tag is absent
            // and throws NullReferenceException when the tag has no children.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(XML);

            XmlNodeList xNodeInicio = doc.GetElementsByTagName(tagInicioXml);
            string nfseReturnXML = "";

            if (xNodeInicio.Count > 0)
            {
                nfseReturnXML = xNodeInicio.Item(0).LastChild.InnerText;
            }

            return nfseReturnXML;
        }
    }
}
