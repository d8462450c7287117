/*
 * Signs XML documents with a certificate taken from the Windows store, using enveloped XML-DSig
 * signatures. One method signs the element named by a tag, referencing its Id and placing the
 * signature right after it. The other signs either a GISS-namespace element or the whole document
 * with SHA-1 and RSA-SHA1. Both return the signed XML text, or an empty string with a negative
 * code when anything fails.
 */
using System;
using System.Xml;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using Garlerex.Util;

namespace Garlerex.Servicos.Shared
{
    class AssinaXML
    {
        /// <summary>
        /// Signs the first element named tag. Success returns code 0 and the serialized document, a
        /// missing Id attribute returns -5, and any exception returns -9999 with its message.
        /// </summary>
        internal string AssinarXMLAddAposElemento(string XML, string tag, string cert, out int cdResult, out string msgResult)
        {
            msgResult = string.Empty;
            cdResult = 0;

            // The status and message from the certificate lookup are not checked. Every return
            // path below overwrites them.
            X509Certificate2 X509Cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResult, out cdResult, ref cert);

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.PreserveWhitespace = true;
                xmlDoc.LoadXml(XML);

                // If no element has this name, indexing yields null and reading NamespaceURI
                // throws, which the catch turns into -9999.
                XmlNode infNodeElemento = xmlDoc.GetElementsByTagName(tag)[0];

                string namespaceUri = infNodeElemento.NamespaceURI;

                XmlNamespaceManager nsMgr = new XmlNamespaceManager(xmlDoc.NameTable);
                nsMgr.AddNamespace("nfse", namespaceUri);
                nsMgr.AddNamespace("", namespaceUri);

                // The nfse prefix is bound to the namespace of the first match. The XPath
                // therefore finds the first element with this local name in that namespace,
                // whatever prefix it uses in the text.
                XmlNode infNodeElemento2 = xmlDoc.SelectSingleNode("//nfse:" + tag, nsMgr);

                XmlElement infPed = xmlDoc.GetElementsByTagName("InfPedidoCancelamento")[0] as XmlElement;

                string InfNodeId = "";

                // Without an Id the method returns before signing, so the reference below always
                // targets an element unless the Id value itself is empty.
                if (infNodeElemento2 != null && infNodeElemento2.Attributes["Id"] != null)
                {
                    InfNodeId = infNodeElemento2.Attributes["Id"].Value;
                }
                else
                {
                    msgResult = "Atributo \"Id\" não foi localizado. Assiantura não realizada!";
                    cdResult = -5;
                    return "";
                }

                SignedXml signedXml = new SignedXml(xmlDoc);
                signedXml.SigningKey = X509Cert.GetRSAPrivateKey();

                Reference reference = new Reference();
                
                
                // An empty reference URI means the whole document is digested instead of one
                // element.
                if (!string.IsNullOrEmpty(InfNodeId))
                    reference.Uri = "#" + InfNodeId;
                else
                    reference.Uri = "";
                
                
                // The enveloped transform runs first so that the Signature element is excluded
                // from the digest, and then inclusive C14N canonicalises the content.
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                reference.AddTransform(new XmlDsigC14NTransform());

                signedXml.AddReference(reference);

                KeyInfo Keyinfo = new KeyInfo();
                Keyinfo.AddClause(new KeyInfoX509Data(X509Cert));
                signedXml.KeyInfo = Keyinfo;
                signedXml.ComputeSignature();

                var xmlDigitalSignature = signedXml.GetXml();
                if (infNodeElemento2 != null)
                {
                    // Inserting the signature as the next sibling keeps it outside the signed
                    // element.
                    infNodeElemento2.ParentNode.InsertAfter(xmlDigitalSignature, infNodeElemento2);
                }
                else
                {
                    Console.WriteLine("Elemento com Id não encontrado.");
                }

                cdResult = 0;
                msgResult = "XML assinado com sucesso.";

                return xmlDoc.OuterXml;
            }
            catch (Exception ex)
            {
                msgResult = ex.Message;
                cdResult = -9999;
                return "";
            }
        }


        /// <summary>
        /// Signs with SHA-1 digest and RSA-SHA1. URI picks the referenced Id, and noAssinar
        /// optionally names the element to sign in the GISS types namespace. It returns the signed
        /// XML with code 0, or an empty string with -9999 on any exception.
        /// </summary>
        internal string AssinarURINoEspecifico(string XMLString, string URI, string NomeCertificado, string noAssinar, out int cResultado, out string msgResultado)
        {
            msgResultado = string.Empty;
            cResultado = 0;
          
            X509Certificate2 X509Cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cResultado, ref NomeCertificado);
            try
            {
                // Carrega o arquivo XML 
                XmlDocument XMLDoc = new XmlDocument();

                XMLDoc.PreserveWhitespace = true;
                XMLDoc.LoadXml(XMLString);

                // Assina o arquivo XML.
                SignedXmlComPrefixo SignedXML = null;

                XmlNode element = null;

                // With noAssinar set, the element is located through the ns2 prefix. A missing
                // element throws, and the catch reports the exception message.
                if (!string.IsNullOrEmpty(noAssinar))
                {
                    XmlNamespaceManager nsMgr = new XmlNamespaceManager(XMLDoc.NameTable);
                    nsMgr.AddNamespace("ns2", "http://www.giss.com.br/tipos-v2_04.xsd");
                    element = XMLDoc.SelectSingleNode("//ns2:" + noAssinar, nsMgr);

                    if (element == null) throw new Exception( "Nó não encontrado.");

                    // Reading the Id attribute throws if the element has none, so such an element
                    // ends in the catch with -9999.
                    string idValue = element.Attributes["Id"].Value;

                    SignedXML = new SignedXmlComPrefixo((XmlElement)element) { SigningKey = X509Cert.PrivateKey };
                }
                else
                {
                    SignedXML = new SignedXmlComPrefixo(XMLDoc) { SigningKey = X509Cert.PrivateKey };
                }

                // Cria uma referência ao URI
                Reference reference = new Reference();

                // URI is trimmed before the leading # is added. An empty URI signs the whole
                // document.
                if (string.IsNullOrEmpty(URI))
                {
                    reference.Uri = "";
                }
                else
                {
                    reference.Uri = "#" + URI.Trim();
                }

                // Adiciona a transformação esperada para a assinatura digital específica do caso
                XmlDsigC14NTransform c14 = new XmlDsigC14NTransform();
                // Unlike AssinarXMLAddAposElemento, canonicalisation is added before the
                // enveloped-signature transform.
                reference.AddTransform(c14);

                XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
                reference.AddTransform(env);

                // Define o método do digest como SHA-1, embora existam outros disponíveis no framework dotNet
                reference.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";

                // Adiciona a referência para assinatura do XML 
                SignedXML.AddReference(reference);

                // Cria o objeto que tratará das informações do KeyInfo
                KeyInfo keyInfo = new KeyInfo();

                // Adiciona o certificado de chave publica RSA
                keyInfo.AddClause(new KeyInfoX509Data(X509Cert));

                // Adiciona as informações da chave ao objeto do XML assinado
                SignedXML.KeyInfo = keyInfo;

                // Computa a assinatura
                SignedXML.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
                // The digest and signature algorithms are fixed to SHA-1 variants before the
                // signature is computed.
                SignedXML.ComputeSignature();

                // Obtém a representação em XML da assinatura 
                XmlElement xmlDigitalSignature = SignedXML.GetXml();

                // The placement follows the same noAssinar test: the signature goes right after
                // the chosen element, or else it is appended as the last child of the root.
                if (!string.IsNullOrEmpty(noAssinar))
                {
                    element.ParentNode.InsertAfter(xmlDigitalSignature, element);
                }
                else
                {
                    // ImportNode copies the signature element into XMLDoc before it is appended to
                    // the root element.
                    XMLDoc.DocumentElement.AppendChild(XMLDoc.ImportNode(xmlDigitalSignature, true));
                }

                cResultado = 0;
                msgResultado = "XML assinado com sucesso.";

                // Retorna o XML assinado
                return XMLDoc.OuterXml;
            }
            catch (Exception ex)
            {
                // Every failure inside the try, including a missing node or Id, ends here with
                // -9999.
                msgResultado = ex.Message;
                cResultado = -9999;
                return "";
            }
        }
    }
}
