/*
 * Adds XML-DSig signatures to an XML string with a certificate found by name, either once over the
 * whole document or once per element with a given local name. Each signature is built by
 * GerarSignature with RSA-SHA1 and an enveloped transform followed by C14N, and it carries the
 * certificate in KeyInfo. Every failure is returned as "" together with a numeric code and a
 * message, and exceptions are caught as well. cSha1SP is a separate static helper that signs plain
 * text with the certificate's RSA key.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace Garlerex.Util
{
    class Assinatura
    {
        /// <summary>
        /// Assina (XML-DSig, RSA-SHA1, enveloped + C14N) cada elemento de nome local <paramref name="tag"/>,
        /// referenciado pelo valor do atributo <paramref name="atributoId"/>; a Signature fica logo após o
        /// elemento assinado. Com tag vazia assina o documento inteiro (URI "") e a Signature vai ao final da raiz.
        /// cdResultado: 0 assinado; -1 certificado; -3 XML inválido; -5 tag/atributo não encontrado; -9999 outro erro.
        /// </summary>
        internal string Assinar(string xml, string tag, string atributoId, string certificado, out int cdResultado, out string msgResultado)
        {
            try
            {
                // The certificate is looked up again on every call; certificado is passed by ref
                // and may be rewritten by the lookup.
                X509Certificate2 cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cdResultado, ref certificado);
                if (cert == null || !cert.HasPrivateKey)
                {
                    cdResultado = (int)ErrosMessagens.CodigoErros.ErroBucandoCertificadoDigital;
                    msgResultado = "Assinar: certificado digital não encontrado ou sem chave privada. " + msgResultado;
                    return "";
                }

                // With PreserveWhitespace false, whitespace-only text between tags is dropped on
                // load, so the digests and the returned XML use the compact form.
                XmlDocument doc = new XmlDocument { PreserveWhitespace = false };
                try
                {
                    doc.LoadXml(xml);
                }
                catch (XmlException ex)
                {
                    cdResultado = (int)ErrosMessagens.CodigoErros.ErroCarregandoArqXML;
                    msgResultado = "Assinar: XML inválido. " + ex.Message;
                    return "";
                }

                if (string.IsNullOrEmpty(tag))
                {
                    // An empty URI signs the whole document, and the enveloped transform leaves
                    // this appended Signature out of the digest.
                    doc.DocumentElement.AppendChild(doc.ImportNode(GerarSignature(doc, "", cert), true));
                }
                else
                {
                    // Matches are gathered first because GetElementsByTagName returns a live list,
                    // and inserting Signature elements while iterating it would change that list.
                    var elementos = new System.Collections.Generic.List<XmlElement>();
                    foreach (XmlElement el in doc.GetElementsByTagName("*"))
                        if (el.LocalName == tag)
                            elementos.Add(el);
                    if (elementos.Count == 0)
                    {
                        cdResultado = (int)ErrosMessagens.CodigoErros.ErroParametroInvalido;
                        msgResultado = "Assinar: tag '" + tag + "' não encontrada no XML.";
                        return "";
                    }
                    foreach (XmlElement el in elementos)
                    {
                        // A null atributoId becomes "", which finds no attribute and leads to the
                        // error below.
                        string id = el.GetAttribute(atributoId ?? "");
                        // Elements already signed are discarded along with the document, because
                        // this path returns "".
                        if (string.IsNullOrEmpty(id))
                        {
                            cdResultado = (int)ErrosMessagens.CodigoErros.ErroParametroInvalido;
                            msgResultado = "Assinar: atributo '" + atributoId + "' não encontrado na tag '" + tag + "'.";
                            return "";
                        }
                        // The Signature is built against doc and imported before it is inserted as
                        // the next sibling of the signed element.
                        el.ParentNode.InsertAfter(doc.ImportNode(GerarSignature(doc, "#" + id, cert), true), el);
                    }
                }

                cdResultado = (int)ErrosMessagens.CodigoErros.Sucesso;
                msgResultado = "XML assinado com sucesso.";
                return doc.OuterXml;
            }
            catch (Exception ex)
            {
                cdResultado = (int)ErrosMessagens.CodigoErros.ErroDesconhecido;
                msgResultado = "Assinar: " + ex.Message;
                return "";
            }
        }

        private static XmlElement GerarSignature(XmlDocument doc, string uri, X509Certificate2 cert)
        {
            // GetRSAPrivateKey gives the RSA key used to sign; the HasPrivateKey check above runs
            // before this point.
            SignedXml signedXml = new SignedXml(doc) { SigningKey = cert.GetRSAPrivateKey() };
            Reference reference = new Reference { Uri = uri, DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1" };
            // The enveloped transform is added before C14N, so the signature element is removed
            // before canonicalization.
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());
            signedXml.AddReference(reference);
            KeyInfo keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(cert));
            signedXml.KeyInfo = keyInfo;
            signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
            signedXml.ComputeSignature();
            return signedXml.GetXml();
        }

        /// <summary>
        /// Assinatura do RPS de São Paulo: RSA-SHA1 (PKCS#1) do texto da tag Assinatura (ASCII) com a
        /// chave privada do certificado, em Base64.
        /// </summary>
        internal static string cSha1SP(string assinaturaTexto, X509Certificate2 certificado)
        {
            // Encoding.ASCII writes '?' in place of any non-ASCII character, so the signed bytes
            // are what the signature covers.
            byte[] assinado = certificado.GetRSAPrivateKey().SignData(Encoding.ASCII.GetBytes(assinaturaTexto), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            return Convert.ToBase64String(assinado);
        }
    }
}
