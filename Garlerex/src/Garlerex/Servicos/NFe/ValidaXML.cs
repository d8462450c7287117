/*
 * Validates an XML file against the given type through NFe_Util_2G.Util.ValidaXML, returning the
 * error count and error text. False means the path was rejected; true means the library ran, with
 * its result in cStat.
 */
using Garlerex.Util;
using System;
using System.IO;

namespace Garlerex.Servicos.NFe
{
    internal class ValidaXML
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        internal bool ValidarXML(Int32 tipoXML, string arquivoPath, out string msgResultado,
                                 out Int32 cStat, out string errosXML, out Int32 qtdeErros)
        {
            // arquivoPath must be non-null, since Trim is called on it before any check.
            arquivoPath = arquivoPath.Trim();
            msgResultado = "";
            errosXML = "";
            qtdeErros = 0;
            cStat = 0;

            if (!ValidarValidarXML(ref msgResultado, arquivoPath))
                return false;

            // An empty path passes the validator but fails here, since File.Exists is false for
            // it.
            if (!File.Exists(arquivoPath))
            {
                msgResultado = "NFeValidaXML: local informado no parâmetro sXMLNFeAssinado não é válido (" + arquivoPath + ").";
                return false;
            }

            // The file is known to exist at this point.
            string _XML = File.ReadAllText(arquivoPath);

            cStat = nfe.ValidaXML(_XML, tipoXML, ref msgResultado, ref qtdeErros, ref errosXML);

            return true;
        }

            /// <summary>
            /// Returns false only for a non-empty path whose folder is missing or which does not
            /// end in .xml in any case.
            /// </summary>
            private bool ValidarValidarXML(ref string msgResultado, string arquivoPath)
        {
            if (!string.IsNullOrEmpty(arquivoPath))
            {
                if (!System.IO.Directory.Exists(Path.GetDirectoryName(arquivoPath)) ||
                    !arquivoPath.ToUpper().EndsWith(".XML"))
                {
                    msgResultado = "NFeValidaXML: local informado no parâmetro sXMLNFeAssinado não é válido (" + arquivoPath + ").";
                    return false;
                }
            }

            return true;
        }
    }
}
