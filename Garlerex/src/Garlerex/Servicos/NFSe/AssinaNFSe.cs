/*
 * Signs an XML file on disk with a certificate and writes the signed text to an output path. The
 * input path is checked first. When no certificate name is given, one comes from
 * NFSe_Util.Util.PegaNomeCertificado. The file content, tag and attribute then go to Util.Assinar,
 * and the output file is written only for a 5300 status with non-empty signed text.
 */
namespace Garlerex.Servicos.NFSe
{
    using System.IO;
    using Garlerex.Util;

    internal class AssinaNFSe
    {
        internal bool AssinarNFSe(string arquivoXMLEntrada, string arquivoXMLSaida, string tag, string atributo, string certificado, out int cStat, out string msgResultado, out string xmlRetornoAssinado, out string msgRetGravacao, out int statusGravacao)
        {
            tag = tag.Trim();
            certificado = certificado.Trim();
            arquivoXMLEntrada = arquivoXMLEntrada.Trim();

            cStat = 0;
            msgResultado = "";
            xmlRetornoAssinado = "";
            msgRetGravacao = "";
            statusGravacao = 0;

            // ValidarAssinarNFSe returns true on failure, so an empty or missing input path
            // returns false here with its message in msgResultado.
            if (this.ValidarAssinarNFSe(ref msgResultado, arquivoXMLEntrada))
            {
                return false;
            }
            else
            {

                NFSe_Util.Util nfse = new NFSe_Util.Util();

                if (string.IsNullOrEmpty(certificado))
                {
                    cStat = nfse.PegaNomeCertificado(ref certificado, out msgResultado);
                    if (cStat > 5402)
                    { return false; }
                }

                var xmlRetorno = File.ReadAllText(arquivoXMLEntrada);

                xmlRetornoAssinado = nfse.Assinar(xmlRetorno, tag, atributo, certificado, out cStat, out msgResultado);

                if ((cStat == 5300) && xmlRetornoAssinado != "")
                {
                    var res = ManipulaArquivos.GravarArquivo(out msgRetGravacao, xmlRetornoAssinado, arquivoXMLSaida);

                    if (!res)
                    { statusGravacao = -1; }
                }
                // True here only means the input file existed and the certificate step passed;
                // whether signing and saving worked is read from cStat, xmlRetornoAssinado and
                // statusGravacao, which is -1 when GravarArquivo fails.
                return true;
            }
        }

        private bool ValidarAssinarNFSe(ref string msgResultado, string pathCompletoXMLAssinar)
        {
            if (string.IsNullOrEmpty(pathCompletoXMLAssinar) || !File.Exists(pathCompletoXMLAssinar))
            {
                msgResultado = "NFSeAssinar: Arquivo " + pathCompletoXMLAssinar + " não localizado!";
                return true;
            }
            else
            { return false; }
        }
    }
}
