/*
 * Sends a GNRE XML read from disk through NFe_Util_2G.Util after checking the license, the version
 * and the environment, and picks a certificate name when none is given. The steps run in a fixed
 * order, and the first one that fails returns false with its message in an out parameter.
 */
using Util;
using Garlerex.Util;

namespace Garlerex.Servicos.NFe
{
    internal class EnviaGNRE
    {        
        internal bool EnviarGNRE(int tipoAmbiente, string nomeCertificado, string pathNomeArquivoXML, string versao, string licenca, out string msgDados, 
            out string msgRetWS, out string msgResultado, out int cStat, out string nroRecibo, out string dhRecibo, out string tEstProc, string proxy, string usuario, string senha)
        {
            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            nroRecibo = "";
            dhRecibo = "";
            tEstProc = "";
            cStat = 0;
            // Loads the file into msgDados, with msgResultado passed by ref so the read can report
            // into it.
            if (!global::Util.ManipulaArquivo.LerArquivo(ref msgResultado, pathNomeArquivoXML, out msgDados))
                return false;

            // The license is checked against the CNPJ inside the identificacao element of the
            // loaded XML, so the file must be read first.
            if (!ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, ValidaLicenca.Produto.NFeLibrary, out msgResultado, out cStat, true,
                        ManipulaXML.BuscaConteudoTag(msgDados,"CNPJ","identificacao")))
            {
                return false;
            }
            
            // Validation messages land in msgRetWS, not msgResultado, because msgRetWS is the
            // argument passed by ref here.
            if (!ValidarEnviarGNRE(ref msgRetWS, versao, tipoAmbiente))
            {
                return false;
            }
            
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                int tmp = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (tmp > 5402)
                {
                    return false;
                }
            }

            // Whatever status the service returns goes into cStat, and the method still returns
            // true, so callers must inspect cStat.
            cStat = nfe.EnviaGNRE(tipoAmbiente,
                                    nomeCertificado,
                                    versao, 
                                    ref msgDados, 
                                    ref msgRetWS, 
                                    ref msgResultado, 
                                    ref nroRecibo, 
                                    ref dhRecibo,
                                    ref tEstProc,
                                    proxy, 
                                    usuario, 
                                    senha);

            return true;
        }

        private bool ValidarEnviarGNRE(ref string msgResultado, string versao, int tipoAmbiente)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "EnviarGNRE: obrigatório informar a versão.";
                return false;
            }
            else if ((tipoAmbiente < 1) || (tipoAmbiente > 2))
            {
                msgResultado = "EnviarGNRE: o tipo de ambiente informado não é válido! Os valores possíveis são:\n1-Produção ou 2-Homologação.";
                return false;
            }

            return true;
        }     

        NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();                
    }
}
