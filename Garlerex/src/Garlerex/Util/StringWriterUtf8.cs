/*
 * Reports UTF-8, so XML declarations written through it say utf-8.
 */
using System.IO;
using System.Text;

namespace Garlerex.Util
{
    class StringWriterUtf8 : StringWriter
    {
        override public Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }
}
