using System;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        /// <summary>
        /// Assina o XML com a Reference URI "#" + URI (URI vazia assina o documento inteiro) e anexa
        /// a Signature ao elemento raiz, com as mesmas transformações e algoritmos de Assinar
        /// (enveloped + C14N, SHA-1/RSA-SHA1). O certificado é localizado como em Assinar
        /// (buscaCertNome, aceitando "ARQUIVO|pfx|senha"). Códigos: 5300 assinado; os de
        /// buscaCertNome (> 1) quando o certificado não é achado; 5305 XML inválido; 5308 falha na
        /// assinatura (por exemplo, nenhum elemento com Id igual à URI); 5306 outra falha.
        /// </summary>
        public String AssinarURI(String XMLString, String URI, String NomeCertificado, out Int32 cResultado, out String msgResultado)
        {
            try
            {
                X509Certificate2 _cert = new X509Certificate2();
                cResultado = buscaCertNome(ref NomeCertificado, out msgResultado, ref _cert);
                if (cResultado > 1)
                    return "";

                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = false;
                try
                {
                    doc.LoadXml(XMLString);
                }
                catch (System.Exception e)
                {
                    cResultado = 5305;
                    msgResultado = String.Format(M5305, e.Message);
                    return "";
                }
                try
                {
                    SignedXml signedXml = new SignedXml(doc);
                    signedXml.SigningKey = _cert.PrivateKey;
                    Reference reference = new Reference();
                    reference.Uri = String.IsNullOrEmpty(URI) ? "" : "#" + URI.Trim();
                    reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                    reference.AddTransform(new XmlDsigC14NTransform());
                    reference.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
                    signedXml.AddReference(reference);
                    KeyInfo keyInfo = new KeyInfo();
                    keyInfo.AddClause(new KeyInfoX509Data(_cert));
                    signedXml.KeyInfo = keyInfo;
                    signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
                    signedXml.ComputeSignature();
                    doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
                }
                catch (System.Exception e)
                {
                    cResultado = 5308;
                    msgResultado = String.Format(M5308, e.Message);
                    return "";
                }
                cResultado = 5300;
                msgResultado = M5300;
                return doc.OuterXml;
            }
            catch (System.Exception e)
            {
                cResultado = 5306;
                msgResultado = String.Format(M5306, e.Message);
                return "";
            }
        }

        /// <summary>
        /// Assinatura RSA-SHA1 (PKCS#1 v1.5) da cadeia ASCII chave com a chave privada do
        /// certificado, em base64: é a tag Assinatura do RPS e a AssinaturaCancelamento de São
        /// Paulo/Blumenau. Devolve "" se o certificado não for achado ou não tiver chave privada.
        /// </summary>
        public string assinarSP(string chave, string nomeCertificado)
        {
            try
            {
                X509Certificate2 _cert = new X509Certificate2();
                string msg;
                if (buscaCertNome(ref nomeCertificado, out msg, ref _cert) > 1)
                    return "";
                return rsaSha1B64(chave, _cert);
            }
            catch
            {
                return "";
            }
        }

        internal static string rsaSha1B64(string chave, X509Certificate2 cert)
        {
            // A chave não é descartada aqui: em algumas plataformas ela é o próprio objeto do
            // certificado, que o lote reutiliza para os RPS seguintes.
            RSA rsa = cert.GetRSAPrivateKey();
            byte[] assinatura = rsa.SignData(Encoding.ASCII.GetBytes(chave), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            return Convert.ToBase64String(assinatura);
        }

        /// <summary>
        /// SHA-1 do texto (UTF-8) em hexadecimal minúsculo, 40 caracteres: é o formato da tag
        /// Assinatura do RPS DSF.
        /// </summary>
        public string cSha1(string txt)
        {
            StringBuilder hex = new StringBuilder();
            foreach (byte b in sha1(txt))
                hex.Append(b.ToString("x2"));
            return hex.ToString();
        }

        /// <summary>
        /// SHA-1 do texto (UTF-8) em base64, usado como hashSenha nos serviços da SIL.
        /// </summary>
        public string cSha1B64(string txt)
        {
            return Convert.ToBase64String(sha1(txt));
        }

        private static byte[] sha1(string txt)
        {
            using (SHA1 sha = SHA1.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(txt ?? ""));
            }
        }
    }
}
