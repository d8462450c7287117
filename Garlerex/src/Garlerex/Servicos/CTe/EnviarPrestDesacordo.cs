/*
 * Registers a disagreement event for a CT-e and returns the reply XML. The steps run in order. The
 * tomador CNPJ is reduced to digits and checked against the licence, a certificate name is looked
 * up when missing, and then the parameters are validated. Only after these does
 * `EnviaPrestDesacordo` run. Code 135 makes the reply be written to the destination and returned.
 * Any other code gives an empty string.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using Garlerex.Util;
using CTe_Util;
using Newtonsoft.Json.Linq;
namespace Garlerex.Servicos.CTe
{
    class EnviarPrestDesacordo
    {
        private CTe_Util.Util cte = new CTe_Util.Util();
        /// <summary>
        /// The result is the reply text, or "" on any failure or code other than 135. Out values
        /// start empty or 0, and `msgResultado` holds the reason.
        /// </summary>
        internal string EnviarPrestDesacordoCTe(string siglaWS, int ambiente, string nomeCertificado, string versao, string arquivoDestino, out string msgDadosXml, out string msgRetWSXml, out int cStat, out string msgResultado, string chaveCTe, string CNPJTomador, string xObs, string dhEvento, out string nProtocolo, out string retDhProtocolo, string proxy, string usuario, string senha, string licencaDLL)
        {
            msgResultado = "";
            msgDadosXml = "";
            msgRetWSXml = "";
            cStat = 0;
            nProtocolo = "";
            retDhProtocolo = "";
            arquivoDestino = arquivoDestino.Trim();
            licencaDLL = licencaDLL.Trim();
            siglaWS = siglaWS.Trim();
            chaveCTe = chaveCTe.Trim();
            xObs = xObs.Trim();
            dhEvento = dhEvento.Trim();
            versao = versao.Trim();
            // Only digits are kept, so "12.345.678/0001-90" becomes the 14-character
            // "12345678000190" before the licence and length checks.
            CNPJTomador = Garlerex.Util.TrataDados.RetornaApenasNumeros(CNPJTomador);
            // The licence is checked before parameter validation, using the caller's environment
            // and the digit-only CNPJ. Its message gets the function name in front.
            if (!Garlerex.Util.ValidaLicenca.ValidarLicenca(licencaDLL, ambiente, Garlerex.Util.ValidaLicenca.Produto.CTeLibrary, out msgResultado, out cStat, true,CNPJTomador))
            {
                msgResultado = "CTeEnviarPrestDesacordo " + msgResultado;
                return "";
            }

            // Valida os parâmetros de entrada informados na função pelo usuário.
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // A result above 1 stops the call. Results of 0 or 1 continue with the certificate
                // name found.
                int resultado = cte.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (resultado > 1)
                {
                    return "";
                }
            }
            
            // Validation runs after the licence and certificate steps. So a parameter error
            // replaces any message those steps left.
            bool resultParams = ValidaParametros(arquivoDestino, ambiente, chaveCTe, CNPJTomador, xObs, ref msgResultado, siglaWS, versao, "CTeEnviarPrestDesacordo");
            if (resultParams)
                return "";

            // Retorno CTe:
            string retornoWS = cte.EnviaPrestDesacordo(siglaWS, ambiente, nomeCertificado, versao, ref msgDadosXml, ref msgRetWSXml, ref cStat, ref msgResultado, chaveCTe, CNPJTomador, xObs, dhEvento, ref nProtocolo, ref retDhProtocolo, proxy, usuario, senha, licencaDLL);

            //Evento Registrado e Vinculado a CT-e:
            if (cStat == 135)
            {
                bool resultEvento;
                string msgResultEvento;
                // The save goes through `ManipulaArquivos.GravarArquivo`, the same target path
                // that `ValidaParametros` checked.
                resultEvento = Garlerex.Util.ManipulaArquivos.GravarArquivo(out msgResultEvento,retornoWS, arquivoDestino);
                if (!resultEvento)
                {
                    // A failed save only adds its message after a "|". The reply text is still
                    // returned.
                    msgResultado = msgResultado.Trim() + "|" + msgResultEvento.Trim();
                }
            }
            else
                return "";

            return retornoWS;
        }
        /// <summary>
        /// Returns true when a parameter is wrong. The first failing check sets the message with
        /// `NOME_FUNCAO` and ": " in front.
        /// </summary>
        private bool ValidaParametros(string arquivoDestino, int ambiente, string chaveCTe, string CNPJTomador, string xObs, ref string msgResultado, string siglaWS, string versao, string NOME_FUNCAO)
        {
            if (String.IsNullOrEmpty(arquivoDestino))
            {
                msgResultado = NOME_FUNCAO + ": local onde o arquivo XML será salvo não foi informado.";
                return true;
            }
            // A bare file name, with no folder part, gives an empty directory and is rejected.
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(arquivoDestino)))
            {
                msgResultado = NOME_FUNCAO + ": o diretório '" + System.IO.Path.GetDirectoryName(arquivoDestino) + "' informado não foi localizado.";
                return true;
            }
            if (ambiente != 1 && ambiente != 2)
            {
                msgResultado = NOME_FUNCAO + ": a informação do parâmetro 'iTpAmbiente' (" + ambiente + ") não é válida! Deve ser informado o código 1 para ambiente de produção ou 2 para ambiente de homologação";
                return true;
            }
            // The key was trimmed by the caller, so the length test ignores surrounding spaces.
            if (chaveCTe.Length != 44)
            {
                msgResultado = NOME_FUNCAO + ": a chave de CT-e informada no parâmetro 'sChaveCte' (" + chaveCTe + ") não é válida!";
                return true;
            }
            if (CNPJTomador.Length != 14)
            {
                msgResultado = NOME_FUNCAO + ": o CNPJ do tomado, informado no parâmetro 'sCNPJ' (" + CNPJTomador + ") não é válida!";
                return true;
            }
            // The limits are inclusive. A 15-character note passes, and one of 14 or 256
            // characters is rejected.
            if (xObs.Length < 15 || xObs.Length > 255)
            {
                msgResultado = NOME_FUNCAO + ": a informação do parâmetro 'sxObservação' (" + xObs + ") não é válida! Deve ter entre 15 e 255 caracteres.";
                return true;
            }
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + ": a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + ": parâmetro 'versão' é obrigatório.";
                return true;
            }


            return false;
        }

    }
}
