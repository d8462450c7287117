/*
 * Validates an XML file against the rules for a provider's municipality. It first checks that the
 * path exists, then reads the whole file and passes its text to NFSe_Util, reducing the status to
 * a bool.
 */
using System.IO;
using NFSe_Util;

namespace Garlerex.Servicos.NFSe
{
    class ValidaXML
    {
        NFSe_Util.Util NFSe = new NFSe_Util.Util();

        internal bool ValidarXML(string arquivoXML, string cdMunicipioPrest, out int cStat, out string msgResultado, out string erros, out int qtdErros)
        {
            msgResultado = "";
            erros = "";
            cStat = -1;
            qtdErros = 0;

            // The helper returns true when the path is invalid. In that case the call returns
            // false with cStat still -1 and the message set by the helper.
            bool solicitacaoValida = ValidaValidarXML("NFSeValidaXML:", arquivoXML, ref msgResultado);

            if (solicitacaoValida)
            {
                return false;
            }

            string xml = System.IO.File.ReadAllText(arquivoXML);

            // qtdErros and erros come straight from the library.
            cStat = NFSe.ValidaXML(xml, cdMunicipioPrest, out msgResultado, out qtdErros, out erros);

            // Both 5501 and 5506 count as success here, so a batch the library did not evaluate
            // also returns true.
            if (cStat != 5501 && cStat != 5506) //se não retornar Lote Válido ou Lote Não avaliado o lote foi inválido!
            {
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Returns true for a blank path or one that File.Exists rejects, and puts the offending
        /// path in the message.
        /// </summary>
        private bool ValidaValidarXML(string NOME_FUNCAO, string arquivoXML, ref string msgResultado)
        {
            if (string.IsNullOrWhiteSpace(arquivoXML) || File.Exists(arquivoXML) == false)
            {
                msgResultado = NOME_FUNCAO + " caminho do arquivo que será validado não foi informado ou não é válido (" + arquivoXML + ").";
                return true;

            }

            return false;
        }
    }
}
