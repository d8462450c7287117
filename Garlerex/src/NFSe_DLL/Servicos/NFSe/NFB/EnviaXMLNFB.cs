/*
 * Signs a national NFS-e XML file and sends it through the synchronous SOAP service. EnviarXMLNFB
 * checks the license, selects a certificate, validates the path and environment with
 * ValidaEnviarXMLNFB, rejects already signed files, signs, sends, and then passes the reply to
 * TrataRetornoEnviarXMLNFB. That parser reads the access key and invoice number when the status is
 * PROCESSADO_COM_SUCESSO.
 */
using Garlerex.Servicos.NFSe.ABRASF2_03;
using Garlerex.Util;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace NFSe_DLL.Servicos.NFSe.NFB
{
    internal class EnviaXMLNFB
    {
        /// <summary>
        /// Returns true only when the reply status is PROCESSADO_COM_SUCESSO. Failure codes are -4
        /// for a signed file, -6 for an empty reply, and -7 for any other status, including an
        /// unknown one where the parser's -9999 is replaced.
        /// </summary>
        internal bool EnviarXMLNFB(
            string cdMunicipio,
            string certificado,
            int tpAmbiente,
            string versaoDados,
            string arquivoEntrada,
            out int cdResultado,
            out string msgResultado,
            string CNPJPrestador,
            out string chaveAcesso,
            out string nNFSe,
            string proxy,
            string usuario,
            string senha,
            string licencaDll)
        {
            string retorno = string.Empty;

            cdResultado = 0;
            msgResultado = "";
            chaveAcesso = "";
            nNFSe = "";

            arquivoEntrada = arquivoEntrada.Trim();
            licencaDll = licencaDll.Trim();
            certificado = certificado.Trim();
            CNPJPrestador = TrataDados.TratarCNPJCPF(CNPJPrestador);

            if (!ValidaLicenca.ValidarLicenca(licencaDll, tpAmbiente, ValidaLicenca.Produto.NFSeLibrary, out msgResultado, out cdResultado, true, CNPJPrestador))
                return false;

            // The store certificate's Subject becomes certificado, which is then used for both
            // signing and sending.
            if (string.IsNullOrEmpty(certificado))
            {
                X509Certificate2 cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cdResultado, ref certificado);
                if (cdResultado == -1)
                    return false;

                certificado = cert.Subject;
            }

            // Returns true when a check fails. cdResultado keeps the license check's value.
            bool vRetorno = ValidaEnviarXMLNFB(
                                    arquivoEntrada,
                                    tpAmbiente,
                                    ref msgResultado);

            if (vRetorno)
            {
                return false;
            }

            string XMLEnvio = File.ReadAllText(arquivoEntrada);

            if (XMLEnvio.Contains("Signature"))
            {
                cdResultado = -4;
                msgResultado = "O arquivo XML está assinado. Favor gerar novamente o XML antes de realizar o envio";
                return false;
            }

            var objAssinaDoc = new Garlerex.Util.Assinatura();
            // Signs with empty element and Id arguments.
            XMLEnvio = objAssinaDoc.Assinar(XMLEnvio, "", "", certificado, out cdResultado, out msgResultado);
            if (cdResultado != 0)
            {
                return false;
            }

            var aux = string.Empty;

            var servicos = new Garlerex.Servicos.NFSe.ABRASF2_03.Servicos();
            // The outgoing SOAP text is written to aux and not used afterwards.
            var retornoWS = servicos.NFSerecepcaoRpsSincrono(cdMunicipio, XMLEnvio, out msgResultado, out cdResultado, out aux, versaoDados, tpAmbiente, proxy, usuario, senha, certificado);

            if (string.IsNullOrEmpty(retornoWS))
            {
                cdResultado = -6;
                msgResultado = "Webservice não respondeu.";
                return false;
            }

            // The parser decides cdResultado, and any non-zero value is reported as -7 while
            // keeping the parser's message.
            TrataRetornoEnviarXMLNFB(retornoWS, out chaveAcesso, out nNFSe, out msgResultado, out cdResultado);
            if (cdResultado != 0)
            {
                cdResultado = -7;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when a check fails, with the reason in msgResultado. The input path must be
        /// given and exist, and tpAmbiente must be 1 or 2.
        /// </summary>
        private bool ValidaEnviarXMLNFB(string arquivoEntrada, int tpAmbiente, ref string msgResultado)
        {
            if (string.IsNullOrEmpty(arquivoEntrada))
            {
                msgResultado = "o caminho do arquivo de entrada é obrigatório. Verifique a chamada da função.";
                return true;
            }
            else
            {
                if (!File.Exists(arquivoEntrada))
                {
                    msgResultado = "arquivo de entrada, " + arquivoEntrada + ", não foi localizado. Verifique se o caminho é válido!";
                    return true;
                }
            }

            if (tpAmbiente > 2 || tpAmbiente < 1)
            {
                msgResultado = "parâmetro \"iTpAmbiente\" não é inválido (" + tpAmbiente.ToString() + ").";
                return true;
            }

            return false;
        }
        /// <summary>
        /// Extracts the "return" content inside ns2:NotaFiscalNacionalGerarResponse and branches on
        /// Retorno/Status. "PROCESSADO_COM_SUCESSO" gives 0 with chaveAcesso and nNFSe, "ERRO"
        /// gives -7 with MensagemErro, and any other value gives -9999 with the whole extracted
        /// content as the message.
        /// </summary>
        private void TrataRetornoEnviarXMLNFB(string Xml, out string chaveAcesso, out string nNFSe, out string msgResultado, out int cdResultado)
        {

            chaveAcesso = string.Empty;
            nNFSe = string.Empty;
            msgResultado = string.Empty;
            cdResultado = 0;

            Xml = Garlerex.Util.ManipulaXML.BuscaConteudoTag(Xml, "return", "ns2:NotaFiscalNacionalGerarResponse");

            var codRet = Garlerex.Util.ManipulaXML.BuscaConteudoTag(Xml, "Status", "Retorno");
            if (codRet == "PROCESSADO_COM_SUCESSO")
            {
                msgResultado = "NFSe gerada com sucesso.";
                chaveAcesso = Garlerex.Util.ManipulaXML.BuscaConteudoTag(Xml, "chaveAcesso", "Retorno");
                nNFSe = Garlerex.Util.ManipulaXML.BuscaConteudoTag(Xml, "nNFSe", "Retorno");
                cdResultado = 0;
            }
            else if (codRet == "ERRO")
            {
                msgResultado = Garlerex.Util.ManipulaXML.BuscaConteudoTag(Xml, "MensagemErro", "Retorno");
                cdResultado = -7;
            }
            else
            {
                msgResultado = Xml;
                cdResultado = -9999;
            }
        }
    }
}
