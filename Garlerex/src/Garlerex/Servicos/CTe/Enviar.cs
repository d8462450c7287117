/*
 * Sends a CT-e XML file and saves what comes back. The input parameters are checked first, then
 * the XML file is read once. Its emitter document and environment drive the licence check.
 * Certificate lookup comes next, then the synchronous send, the asynchronous send, or both. A send
 * is kept only when its return code is 103 or 100. The text in `retorno` is written over the input
 * path. The signed document from the synchronous call is written to `arquivoAutorizado` only for
 * code 100.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using CTe_Util;
namespace Garlerex.Servicos.CTe
{
    class Enviar
    {
        /// <summary>
        /// Each instance has its own helper object, used for the certificate lookup and both send
        /// calls.
        /// </summary>
        private CTe_Util.Util cte = new CTe_Util.Util();
        /// <summary>
        /// Returns true only when the return code is 103 or 100 and every needed file was written.
        /// All out values are blanked first, so an early return leaves them empty or 0, with the
        /// reason in `msgResultado`.
        /// </summary>
        internal bool EnviarCTe(string arquivoXMLPath, string siglaWS, out string nrReciboEnvio, string nomeCertificado, string proxy, string usuario, string senha, string licencaDLL, out string msgResultado, out int cdRetorno, out string retDhProtocolo, string versao, out string msgDados, bool assincrono, string arquivoAutorizado, out string msgRetWS)
        {
            nrReciboEnvio = string.Empty;
            msgResultado = string.Empty;
            retDhProtocolo = string.Empty;
            msgDados = string.Empty;
            msgRetWS = string.Empty;
            cdRetorno = 0;
            string retorno = "";
            string fileAssinadoAutorizacao = "";
            // Trimming runs before validation, so a value made only of spaces fails the emptiness
            // checks.
            arquivoXMLPath = arquivoXMLPath.Trim();
            arquivoAutorizado = arquivoAutorizado.Trim();
            licencaDLL = licencaDLL.Trim();
            siglaWS = siglaWS.Trim();

            // Valida os parâmetros de entrada informados na função pelo usuário.
            bool result = ValidaEnviar(arquivoXMLPath, arquivoAutorizado, ref msgResultado, siglaWS, versao, assincrono, "CTeEnviar:");
            // `ValidaEnviar` returns true when a parameter is wrong, and it has already set
            // `msgResultado`.
            if (result == true) // parâmetro errado
            {
                return false;
            }
            //Validar licença:
            
            string fileTeste = System.IO.File.ReadAllText(arquivoXMLPath);
            // Valida CNPJ do Emitente com base na licença atual:
            string CNPJo = Garlerex.Util.ManipulaXML.BuscaConteudoTag(fileTeste, "CNPJ", "emit");
            // When the `emit` group has no `CNPJ` tag, the `CPF` tag is used for the licence
            // check.
            if (string.IsNullOrEmpty(CNPJo)) CNPJo = Garlerex.Util.ManipulaXML.BuscaConteudoTag(fileTeste, "CPF", "emit");
            //Obtem o código do ambiente: 1-Prod;2-Homologaçao.
            int tp_amb;
            if (!Int32.TryParse(Garlerex.Util.ManipulaXML.BuscaConteudoTag(fileTeste, "tpAmb", "ide"), out tp_amb))
            {
                msgResultado = "CTeEnviar:Erro, não foi possível obter o ambiente do webService. Verifique o XML.";
                return false;
            }
            // The licence is checked against the environment read from `ide/tpAmb` and the emitter
            // document. Its own message is kept and gets the function prefix.
            if (!Garlerex.Util.ValidaLicenca.ValidarLicenca(licencaDLL, tp_amb, Garlerex.Util.ValidaLicenca.Produto.CTeLibrary, out msgResultado, out cdRetorno, true, CNPJo))
            {
                msgResultado = "CTeEnviar: " + msgResultado;
                return false;
            }
            //Validar se certificado existe:
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                int resultado = cte.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                // With no certificate name given, `PegaNomeCertificado` fills one in. A result of
                // 0 or 1 continues, and anything above 1 stops with the message it set.
                if (resultado > 1)
                {
                    return false;
                }
            }
            //Enviar CTe:
            if (!assincrono)
            {
                // The synchronous call returns the signed document, which is kept for the second
                // file written below.
                fileAssinadoAutorizacao = cte.EnviaCTeSinc(siglaWS, versao, nomeCertificado, fileTeste, ref msgDados, ref msgRetWS, ref cdRetorno, ref msgResultado, ref retorno, ref nrReciboEnvio, ref retDhProtocolo, proxy, usuario, senha, licencaDLL);
            }
            if (assincrono || cdRetorno == 3)//se der erro 3 (contingência) tenta outro serviço.
            {
                // This runs in asynchronous mode, or after the synchronous call set code 3.
                // `fileTeste` is passed by ref, and the returned code replaces `cdRetorno`.
                cdRetorno = cte.EnviaCTe(siglaWS, ref fileTeste, ref nrReciboEnvio, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref msgResultado, ref retorno, proxy, usuario, senha, licencaDLL);
            }
            // valida retorno
            if (cdRetorno != 103 && cdRetorno != 100) //ver se enviou
            {              
                // Any code other than 103 or 100 ends here, and no file is written.
                return false;
            }
            // Salva o arquivo de envio.
            string MensagemERRO;
            // This writes `retorno` to the same path the XML was read from. `ValidaEnviar` rejects
            // an authorized path equal to it so the next write cannot land on this file.
            bool resultsetSalvaArquivoAutorizacao = global::Util.ManipulaArquivo.gravarArquivo(out MensagemERRO, retorno, arquivoXMLPath);
            if (!resultsetSalvaArquivoAutorizacao)
            {
                msgResultado = msgResultado + "|" + MensagemERRO;
                return false;
            }
            // With code 103, only the first file is written.
            if (cdRetorno.Equals(100))
            {
                resultsetSalvaArquivoAutorizacao = global::Util.ManipulaArquivo.gravarArquivo(out MensagemERRO, fileAssinadoAutorizacao, arquivoAutorizado);
                if (!resultsetSalvaArquivoAutorizacao)
                {
                    msgResultado = msgResultado + "|" + MensagemERRO;
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The return is inverted: true means a check failed. The first failing check sets the
        /// message, prefixed with `NOME_FUNCAO`, and no later check runs.
        /// </summary>
        private bool ValidaEnviar(string arquivoXMLPath, string arquivoAutorizado, ref string msgResultado, string siglaWS, string versao, bool assincrono, string NOME_FUNCAO)
        {            
            if (string.IsNullOrEmpty(arquivoXMLPath))
            {
                msgResultado = NOME_FUNCAO + "o parâmetro 'sArquivoXML' é obrigatório. Verifique a chamada da função.";
                return true;
            }

            if (!System.IO.File.Exists(arquivoXMLPath))
            {
                msgResultado = NOME_FUNCAO + "o arquivo XML '" + arquivoXMLPath + "' informado não foi localizado. Verifique se o caminho é válido!";
                return true;
            }
            // The authorized-file checks apply only to synchronous sends.
            if (!assincrono)
            {
                if (String.IsNullOrEmpty(arquivoAutorizado))
                {
                    msgResultado = NOME_FUNCAO + "o parâmetro 'sArquivoAutorizado' é obrigatório a partir da versão 2020/01 da CTeLibrary. Verifique a chamada da função.";
                    return true;
                }
                // A bare file name such as "a.xml" has an empty directory part, and
                // `Directory.Exists("")` is false, so it is rejected.
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(arquivoAutorizado)))
                {
                    msgResultado = NOME_FUNCAO + "o caminho informado no parâmetro 'sArquivoAutorizado' não é válido. (" + arquivoAutorizado + ")";
                    return true;
                }
                // The comparison ignores case, so "C:\x\A.XML" and "c:\x\a.xml" count as the same
                // file.
                if (arquivoXMLPath.ToLower() == arquivoAutorizado.ToLower())
                {
                    msgResultado = NOME_FUNCAO + "o arquivo informado no parâmetro 'sArquivoXML' não pode ser o mesmo informado no parâmetro 'sArquivoAutorizado'.";
                    return true;
                }
            }

            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + "a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }      
            
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + "parâmetro 'versão' é obrigatório.";
                return true;
            }

            return false;
        }
    }
}
