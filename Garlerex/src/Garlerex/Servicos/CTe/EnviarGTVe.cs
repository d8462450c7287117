/*
 * Sends a GTV-e document and saves the signed XML. The caller's parameters are trimmed and
 * validated. The source XML is read to get the emitter CNPJ and the environment for the licence
 * check. A certificate name is looked up when none is given. After the send, only an empty reply
 * counts as failure. The signed XML returned through `retGTVeAssinadoXML` is written to the
 * destination path.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Garlerex.Util;
using CTe_Util;
namespace Garlerex.Servicos.CTe
{
    class EnviarGTVe
    {
        private CTe_Util.Util cte = new CTe_Util.Util();

        /// <summary>
        /// Returns true only when the send returned non-empty text and the signed XML was written.
        /// Out values start empty or 0, so they stay that way on an early return.
        /// </summary>
        internal bool EnviarCTeGTVe(string siglaWS, string versao, string nomeCertificado, out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado, out string retGTVeAssinadoXML, out string retNProtocolo, out string retDProtocolo, string proxy, string usuario, string senha, string licenca, string arquivoXMLPathOrigem, string arquivoXMLPathDestino)
        {
            // Atribui o valor vazio a variáveis out.
            retMsgDados = "";
            retMsgRetWS = "";
            retMsgResultado = "";
            retGTVeAssinadoXML = "";
            retNProtocolo = "";
            retDProtocolo = "";
            cStat = 0;
            // Trimming comes before `ValidaEnviar`, so blank-only values count as empty. `senha`
            // is passed on as given.
            siglaWS = siglaWS.Trim();
            versao = versao.Trim();
            arquivoXMLPathOrigem = arquivoXMLPathOrigem.Trim();
            arquivoXMLPathDestino = arquivoXMLPathDestino.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            licenca = licenca.Trim();
            nomeCertificado = nomeCertificado.Trim();
            // Valida os parâmetros de entrada informados na função pelo usuário.
            bool result = ValidaEnviar(ref retMsgResultado, siglaWS, versao, arquivoXMLPathOrigem, arquivoXMLPathDestino, "CTeGTVeEnviar:");
            if (result == true) // parâmetro errado
            {
                return false;
            }
            //Validar licença:
            
            string fileTeste = System.IO.File.ReadAllText(arquivoXMLPathOrigem);
            // Valida CNPJ do Emitente com base na licença atual:
            string CNPJo = Garlerex.Util.ManipulaXML.BuscaConteudoTag(fileTeste, "CNPJ", "emit");
            //Obtem o código do ambiente: 1-Prod;2-Homologaçao.
            int tp_amb;
            // The environment comes from the `ide/tpAmb` tag. A missing or non-numeric value stops
            // the call before the licence check.
            if (!Int32.TryParse(Garlerex.Util.ManipulaXML.BuscaConteudoTag(fileTeste, "tpAmb", "ide"), out tp_amb))
            {
                retMsgResultado = "CTeGTVeEnviar:Erro, não foi possível obter o ambiente do webService. Verifique o XML.";
                return false;
            }
            // The licence check gets the CNPJ read from the `emit` group. It overwrites
            // `retMsgResultado` and `cStat`, and the message then gets the function prefix.
            if (!Garlerex.Util.ValidaLicenca.ValidarLicenca(licenca, tp_amb, Garlerex.Util.ValidaLicenca.Produto.CTeLibrary, out retMsgResultado, out cStat, true, CNPJo))
            {
                retMsgResultado = "CTeGTVeEnviar: " + retMsgResultado;
                return false;
            }
            //Validar se certificado existe:
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // A result above 1 from the certificate lookup stops the call with the message it
                // set. Results of 0 or 1 continue.
                int resultado = cte.PegaNomeCertificado(ref nomeCertificado, ref retMsgResultado);
                if (resultado > 1)
                {
                    return false;
                }
            }
            //Enviar CTe:
            string retornoWS = cte.EnviaGTVe(siglaWS, versao, nomeCertificado, fileTeste, ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado, ref retGTVeAssinadoXML, ref retNProtocolo, ref retDProtocolo, proxy, usuario, senha, licenca);
            // valida retorno
            if (retornoWS == "")
            {
                // An empty reply from `EnviaGTVe` is the only failure tested here. `cStat` is not
                // examined, so any non-empty reply goes on to the save.
                return false;
            }
            // Salva o arquivo de envio.
            string MensagemERRO;
            // The file written is the signed GTV-e from the ref parameter, not the reply text.
            bool resultsetSalvaArquivoAutorizacao = global::Util.ManipulaArquivo.gravarArquivo(out MensagemERRO, retGTVeAssinadoXML, arquivoXMLPathDestino);
            if (!resultsetSalvaArquivoAutorizacao)
            {
                // The save error is appended after a "|", so the send message stays in front.
                retMsgResultado = retMsgResultado + "|" + MensagemERRO;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns true when a parameter is wrong. Checks run in order, and the first failure sets
        /// the message prefixed with `NOME_FUNCAO`.
        /// </summary>
        private bool ValidaEnviar(ref string retMsgResultado, string siglaWS, string versao, string arquivoXMLPathOrigem, string arquivoXMLPathDestino, string NOME_FUNCAO)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                retMsgResultado = NOME_FUNCAO + " a sigla do WS (SP, SVRS, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVRS.";
                return true;
            }
            if (String.IsNullOrEmpty(versao))
            {
                retMsgResultado = NOME_FUNCAO + " parâmetro 'versão' é obrigatório.";
                return true;
            }
            if (string.IsNullOrEmpty(arquivoXMLPathOrigem))
            {
                retMsgResultado = NOME_FUNCAO + " o parâmetro 'sArquivoXMLPathOrigem' é obrigatório. Verifique a chamada da função.";
                return true;
            }
            if (!System.IO.File.Exists(arquivoXMLPathOrigem))
            {
                retMsgResultado = NOME_FUNCAO + " o arquivo XML '" + arquivoXMLPathOrigem + "' informado não foi localizado. Verifique se o caminho é válido!";
                return true;
            }
            if (string.IsNullOrEmpty(arquivoXMLPathDestino))
            {
                retMsgResultado = NOME_FUNCAO + " local onde o arquivo XML será salvo não foi informado.";
                return true;
            }
            // A destination with no folder part, such as "out.xml", gives an empty directory name
            // and fails here.
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(arquivoXMLPathDestino)))
            {
                retMsgResultado = NOME_FUNCAO + " o diretório '" + System.IO.Path.GetDirectoryName(arquivoXMLPathDestino) + "' informado não foi localizado.";
                return true;
            }
            // The paths are compared ignoring case. The source file is read before the destination
            // is written, and this check keeps them apart.
            if (arquivoXMLPathOrigem.ToLower() == arquivoXMLPathDestino.ToLower())
            {
                retMsgResultado = NOME_FUNCAO + " o arquivo informado no parâmetro 'sArquivoXMLPathOrigem' não pode ser o mesmo informado no parâmetro 'sArquivoXMLPathDestino'.";
                return true;
            }


            return false;
        }
    }
}
