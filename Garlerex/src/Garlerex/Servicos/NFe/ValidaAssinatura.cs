/*
 * Checks the signature of an NF-e XML, given either as text or as a path ending in .xml, through
 * NFe_Util_2G.Util.ValidaAssinatura, which also fills the certificate fields. False with cStat -4
 * means the input was rejected before the check; true means the library ran and cStat holds its
 * result.
 */
using Garlerex.Util;
using System;
using System.IO;

namespace Garlerex.Servicos.NFe
{
    internal class ValidaAssinatura
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        internal bool ValidarAssinatura(string XML, out string msgResultado, out string titular, out string CNPJ, 
                                         out string nroSerie, out string emissor, out string inicioValidade, 
                                         out string fimValidade, out int cStat)
        {
            XML = XML.Trim();
            msgResultado = "";
            titular = "";
            CNPJ = "";
            nroSerie = "";
            emissor = "";
            inicioValidade = "";
            fimValidade = "";
            cStat = 0;

            if (ValidarValidarAssinatura(ref msgResultado, XML, out cStat))
                return false;

            // The suffix test ignores case, so 'nota.XML' and 'nota.xml' are both read from disk;
            // anything else is treated as the XML text itself.
            if (XML.ToUpper().EndsWith(".XML"))
                XML = File.ReadAllText(XML);

            cStat = nfe.ValidaAssinatura(XML, ref msgResultado, ref titular, ref CNPJ, ref nroSerie, ref emissor, 
                                                      ref inicioValidade, ref fimValidade);

            return true;
        }

        /// <summary>
        /// Returns true when the input is rejected, setting cStat to -4; a path is accepted only if
        /// the file exists.
        /// </summary>
        private bool ValidarValidarAssinatura(ref string msgResultado, string XML, out int cStat)
        {
            if (string.IsNullOrEmpty(XML))
            {
                msgResultado = "NFeValidaAssinatura: o parâmetro sXML não foi informado!";
                cStat = -4;
                return true;
            }

            if (XML.ToUpper().EndsWith(".XML") && !File.Exists(XML))
            {
                msgResultado = "NFeValidaAssinatura: o caminho '" + XML + "' informado não foi localizado. Verifique se o caminho é válido!";
                cStat = -4;
                return true;
            }

            cStat = 0;
            return false;
        }
    }
}
