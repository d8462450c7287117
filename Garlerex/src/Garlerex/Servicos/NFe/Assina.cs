/*
 * Signs an XML file in place. It checks the tag and the path, looks up a certificate name through
 * the NFe_Util_2G library when none is given, has the library sign the file's text at the named
 * tag, and overwrites the same file with the signed result.
 */
using System;
using System.IO;

namespace Garlerex.Servicos.NFe
{
    class Assina
    {
        /// <summary>
        /// Returns false only when input validation or the certificate lookup stops it. Once the
        /// library's Assinar has run it returns true whatever cStat holds, so callers must read
        /// cStat: only 5300 with a non-empty result leads to the file being rewritten.
        /// </summary>
        internal bool Assinar(string tagAssinar, string nomeCertificado, out int cStat, out string msgResultado, out string xmlRetornoAssinado, out string msgRetGravacao, out int statusGravacao,
                              string pathCompletoXMLAssinar)
        {
            NFe_Util_2G.Util objDLL_NFe = new NFe_Util_2G.Util();
            tagAssinar = tagAssinar.Trim();
            nomeCertificado = nomeCertificado.Trim();
            pathCompletoXMLAssinar = pathCompletoXMLAssinar.Trim();
            cStat = 0;
            msgResultado = "";
            xmlRetornoAssinado = "";
            msgRetGravacao = "";
            statusGravacao = 0;

            if (ValidarAssinar(ref msgResultado, pathCompletoXMLAssinar, tagAssinar))
                return false;
            if (String.IsNullOrEmpty(nomeCertificado))
            {
                cStat = objDLL_NFe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStat > 5402)
                    return false;
            }
            string xmlParaAssinar = File.ReadAllText(pathCompletoXMLAssinar);
            xmlRetornoAssinado = objDLL_NFe.Assinar(xmlParaAssinar, tagAssinar, nomeCertificado, ref cStat, ref msgResultado);
            if (cStat == 5300 && xmlRetornoAssinado != "")
            {
                // statusGravacao stays 0 when the write succeeds or is not attempted; -1 marks a
                // failed overwrite, with the reason in msgRetGravacao.
                if (!Garlerex.Util.ManipulaArquivos.GravarArquivo(out msgRetGravacao, xmlRetornoAssinado, pathCompletoXMLAssinar))
                    statusGravacao = -1;
            }
            return true;
        }

        /// <summary>
        /// Unlike the other validators in this folder, true here means a problem was found and
        /// msgResultado has been set.
        /// </summary>
        private bool ValidarAssinar(ref string msgResultado, string pathCompletoXMLAssinar, string tagAssinar)
        {
            if (String.IsNullOrEmpty(tagAssinar))
            {
                msgResultado = "NFeAssinar: informar a tag que será assinada (Ex. infNFe para NFe, infDPEC para DPEC, etc.).";
                return true;
            }
            if (String.IsNullOrEmpty(pathCompletoXMLAssinar) || !File.Exists(pathCompletoXMLAssinar))
            {
                msgResultado = "NFeAssinar: Arquivo " + pathCompletoXMLAssinar + " não localizado!";
                return true;
            }
            return false;
        }

    }
}
