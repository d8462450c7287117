/*
 * Signs XML while resolving reference URIs to the first element, in document order, whose
 * attribute named exactly Id matches.
 */
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Garlerex.Util
{

    class SignedXmlComPrefixo : SignedXml
    {
        public SignedXmlComPrefixo(XmlDocument doc) : base(doc) { }

        public SignedXmlComPrefixo(XmlElement element) : base(element) { }

        public override XmlElement GetIdElement(XmlDocument doc, string id)
        {
            return doc.SelectSingleNode("//*[@Id='" + id + "']") as XmlElement;
        }
    }
}
