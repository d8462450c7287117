/*
 * Validates the inputs, reads the CT-e OS XML and takes the issuer's CNPJ or CPF and the
 * environment from it, then checks the license, resolves a certificate name when none is given and
 * sends the document synchronously through the shared CTe_Util.Util instance. Only a result with
 * cStat 100 and a non-empty authorized XML is written to ArquivoXMLAutorizado and returns true.
 * Every failure returns false with the reason in retMsgResultado, which is prefixed with
 * "CTeOSEnviar: " on the validation and license paths.
 */
using System;
using System.IO;

namespace Garlerex.Servicos.CTe
{
    class EnviarOS
    {
        /// <summary>
        /// One Util instance per EnviarOS object, used both for the certificate lookup and for the
        /// send.
        /// </summary>
        private CTe_Util.Util cte = new CTe_Util.Util();

        /// <summary>
        /// Envia (síncrono) o CT-e OS (modelo 67) do arquivo ArquivoXMLEnvio. Com cStat 100 grava o XML
        /// autorizado (CT-e OS + protocolo) em ArquivoXMLAutorizado; o XML assinado volta em retXMLAssinado.
        /// </summary>
        internal bool EnviarCTeOS(string ArquivoXMLEnvio, string ArquivoXMLAutorizado, string siglaWS, string versao, string nomeCertificado, out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado, out string retXMLAssinado, out string retNumProtocolo, out string retDataProtocolo, string proxy, string usuario, string senha, string licencaDLL)
        {
            // Prefix added to the messages this method builds itself.
            const string NOME_FUNCAO = "CTeOSEnviar: ";
            // The out values start empty or zero, so an early return never leaves them unassigned.
            retMsgDados = "";
            retMsgRetWS = "";
            retMsgResultado = "";
            retXMLAssinado = "";
            retNumProtocolo = "";
            retDataProtocolo = "";
            cStat = 0;
            // Trim is called on these six arguments, so they must not be null; proxy, usuario and
            // senha are passed on untrimmed.
            ArquivoXMLEnvio = ArquivoXMLEnvio.Trim();
            ArquivoXMLAutorizado = ArquivoXMLAutorizado.Trim();
            siglaWS = siglaWS.Trim();
            versao = versao.Trim();
            licencaDLL = licencaDLL.Trim();
            nomeCertificado = nomeCertificado.Trim();

            // Valida os parâmetros de entrada informados na função pelo usuário.
            if (string.IsNullOrEmpty(ArquivoXMLEnvio) || !File.Exists(ArquivoXMLEnvio))
                retMsgResultado = NOME_FUNCAO + "o arquivo XML '" + ArquivoXMLEnvio + "' informado não foi localizado. Verifique se o caminho é válido!";
            else if (string.IsNullOrEmpty(ArquivoXMLAutorizado) || !Directory.Exists(Path.GetDirectoryName(ArquivoXMLAutorizado)))
                retMsgResultado = NOME_FUNCAO + "o caminho informado no parâmetro 'sArquivoXMLAutorizado' não é válido. (" + ArquivoXMLAutorizado + ")";
            else if (ArquivoXMLEnvio.ToLower() == ArquivoXMLAutorizado.ToLower())
                retMsgResultado = NOME_FUNCAO + "o arquivo de envio não pode ser o mesmo informado no parâmetro 'sArquivoXMLAutorizado'.";
            else if (string.IsNullOrEmpty(siglaWS))
                retMsgResultado = NOME_FUNCAO + "a sigla do WS (SP, SVRS, etc) é obrigatória!";
            else if (string.IsNullOrEmpty(versao))
                retMsgResultado = NOME_FUNCAO + "parâmetro 'versão' é obrigatório.";
            // The else-if chain stores only the first failing check, so the caller sees one
            // message at a time.
            if (retMsgResultado != "")
                return false;

            string xmlCTeOS = File.ReadAllText(ArquivoXMLEnvio);
            // Licença: CNPJ (ou CPF) do emitente e ambiente (ide/tpAmb) vêm do XML.
            string CNPJo = Garlerex.Util.ManipulaXML.BuscaConteudoTag(xmlCTeOS, "CNPJ", "emit");
            // When emit has no CNPJ, the CPF is used as the license key document instead.
            if (string.IsNullOrEmpty(CNPJo)) CNPJo = Garlerex.Util.ManipulaXML.BuscaConteudoTag(xmlCTeOS, "CPF", "emit");
            int tp_amb;
            // A missing or non-numeric tpAmb stops the call here, before any license or network
            // check.
            if (!Int32.TryParse(Garlerex.Util.ManipulaXML.BuscaConteudoTag(xmlCTeOS, "tpAmb", "ide"), out tp_amb))
            {
                retMsgResultado = NOME_FUNCAO + "Erro, não foi possível obter o ambiente do webService. Verifique o XML.";
                return false;
            }
            // ValidarLicenca fills retMsgResultado and cStat; on failure only the prefix is added
            // here.
            if (!Garlerex.Util.ValidaLicenca.ValidarLicenca(licencaDLL, tp_amb, Garlerex.Util.ValidaLicenca.Produto.CTeLibrary, out retMsgResultado, out cStat, true, CNPJo))
            {
                retMsgResultado = NOME_FUNCAO + retMsgResultado;
                return false;
            }
            //Validar se certificado existe:
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // A return value greater than 1 ends the call with the message PegaNomeCertificado
                // set; any other value continues with the name it wrote into nomeCertificado.
                if (cte.PegaNomeCertificado(ref nomeCertificado, ref retMsgResultado) > 1)
                    return false;
            }
            //Enviar CT-e OS (serviço síncrono):
            string xmlAutorizado = cte.EnviaCTeOS(siglaWS, versao, nomeCertificado, xmlCTeOS, ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado, ref retXMLAssinado, ref retNumProtocolo, ref retDataProtocolo, proxy, usuario, senha, licencaDLL);
            // Any status other than 100, or an empty authorized XML, returns false and leaves the
            // WS outputs as EnviaCTeOS set them.
            if (cStat != 100 || string.IsNullOrEmpty(xmlAutorizado))
                return false;

            string MensagemERRO;
            if (!global::Util.ManipulaArquivo.gravarArquivo(out MensagemERRO, xmlAutorizado, ArquivoXMLAutorizado))
            {
                // The write error is appended after a "|" so the message from the send is kept.
                retMsgResultado = retMsgResultado + "|" + MensagemERRO;
                return false;
            }
            return true;
        }
    }
}
