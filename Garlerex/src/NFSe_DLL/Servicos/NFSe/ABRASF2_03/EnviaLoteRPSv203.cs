/*
 * Sends an RPS batch to an ABRASF 2.03 or 2.04 service and reads the reply. The input file must
 * hold an unsigned EnviarLoteRpsEnvio, plain or ns4-prefixed. It is signed with the resolved
 * certificate, checked against the schema chosen by versaoDados and posted through the ABRASF2_03
 * Servicos client. TrataRetornoRPSv203Assin extracts the lot number, receipt date, protocol and
 * messages. A receipt date or protocol sets cdResultado 5000 and saves the reply, with the save
 * result reported separately in msgResultGravacao and cStatGravacao.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using Garlerex.Util;
using Garlerex.Servicos.NFSe.ABRASF2_03;
using System.Security.Cryptography.X509Certificates;


namespace NFSe_DLL.Servicos.NFSe.ABRASF2_03
{
    class EnviaLoteRPSv203
    {

        internal string EnviarLoteRPSv203Assinc(string cdMunicipio, string certificado, int tpAmbiente, string versaoDados, string arquivoEntrada, string arquivoResposta, out int cdResultado, out string msgResultado, string CNPJPrestador,
            out  string nrLote, out  string dtRecebimento, out string protocolo, out string listaMensagemRetorno, out string msgResultGravacao, out int cStatGravacao, string proxy, string usuario, string senha, string licencaDll)
        {
            // A new Util per call is used only for signing.
            NFSe_Util.Util nfse = new NFSe_Util.Util();

            cdResultado = 0;
            dtRecebimento = "";
            listaMensagemRetorno = "";
            msgResultado = "";
            protocolo = "";
            nrLote = "";
            msgResultGravacao = "";
            cStatGravacao = 0;

            arquivoEntrada = arquivoEntrada.Trim();
            licencaDll = licencaDll.Trim();
            certificado = certificado.Trim();
            CNPJPrestador = TrataDados.TratarCNPJCPF(CNPJPrestador);

            //valida licença
            if (!ValidaLicenca.ValidarLicenca(licencaDll, tpAmbiente, ValidaLicenca.Produto.NFSeLibrary, out msgResultado, out cdResultado, true, CNPJPrestador))
            {
                msgResultado = "NFSeEnviaLoteRPSv203:  " + msgResultado;
                return "";
            }

            // Configurando o certificado digital
            if (String.IsNullOrEmpty(certificado))
            {
                // cdResultado -1 from the store stops the call. Otherwise the certificate's
                // Subject is the name used for signing and sending.
                X509Certificate2 certificadoDigital = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cdResultado, ref certificado);
                if (cdResultado == -1)
                    return "";
                certificado = certificadoDigital.Subject;
            }

            //VALIDA ENVIO RPS
            bool boErro = ValidaRPSv203Assinc("NFSeEnviaLoteRPSv203: ", arquivoEntrada, arquivoResposta, tpAmbiente, ref msgResultado);
            if (boErro)
            {
                return "";
            }

            // Ler o arquivo XML
            string msgDados = System.IO.File.ReadAllText(arquivoEntrada);
            // Any occurrence of the text "Signature" rejects the file with -4, because the XML is
            // signed below. The root test is a plain substring check for the unprefixed or
            // ns4-prefixed element.
            if (msgDados.Contains("Signature"))
            {
                cdResultado = -4;
                msgResultado = "O arquivo XML está assinado. Favor gerar novamente o XML antes de realizar o envio";
                return "";
            }
            else if (!msgDados.Contains("<EnviarLoteRpsEnvio") && !msgDados.Contains("<ns4:EnviarLoteRpsEnvio"))
            {
                cdResultado = -4;
                msgResultado = "O arquivo XML informado não é válido. Favor gerar novamente o XML antes de realizar o envio";
                return "";
            }

            //Assina
            msgDados = nfse.Assinar(msgDados, "", "", certificado, out cdResultado, out msgResultado);
            // Only 5300 counts as signed, and msgDados now holds the signed XML.
            if (cdResultado != 5300)
            {
                return "";
            }

            // Selecionar o arquivo XSD de acordo com a versão do Leiaute
            string arquivoXSD = "";
            string diretorio = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory).ToString();
            // Any versaoDados other than "2.04" falls back to the 2.03 schema, so no version is
            // rejected at this point.
            if (versaoDados == "2.04")
                arquivoXSD = diretorio + @"\NFSe_Util\NFSe_Schemas\2.04\v2.04.xsd";
            else
                arquivoXSD = diretorio + @"\NFSe_Util\NFSe_Schemas\2.03\nfse_v2-03-2016.xsd";

            if (!ManipulaXML.ValidaXMLSchema(arquivoXSD, "http://www.abrasf.org.br/nfse.xsd", msgDados, out msgResultado, out cdResultado)) //Validar XSD de acordo com a abrasf
                return "";

            // Enviando a requisição para o webservice
            Garlerex.Servicos.NFSe.ABRASF2_03.Servicos cliente = new Garlerex.Servicos.NFSe.ABRASF2_03.Servicos();
            // cdResultado and msgResultado from this call feed only the 1001 test below before
            // they are replaced.
            string retornoWS = cliente.NFSerecepcaoRps(cdMunicipio, msgDados, out msgResultado, out cdResultado, certificado,
                                                        versaoDados, tpAmbiente, proxy, usuario, senha, licencaDll);

            // An empty or null reply stops with -6 before any parsing.
            if (String.IsNullOrEmpty(retornoWS))
            {
                cdResultado = -6;
                msgResultado = "Webservice não respondeu.";
                return "";
            }

            TrataRetornoRPSv203Assin(retornoWS, out listaMensagemRetorno, out dtRecebimento, out protocolo, out nrLote);

            // A 1001 from the service call (request answered) leads to saving the reply and overwriting
            // the input file with the signed XML; the write result for the input file is not checked.
            if (cdResultado == (int)ErrosMessagens.CodigoRetWebService.RequisicaoProcessadaPeloWS)
            {
                msgResultGravacao = "Arquivo de resposta não salvo.";
                cStatGravacao = -9;
                if (!ManipulaArquivos.GravarArquivo(out msgResultGravacao, retornoWS, arquivoResposta))
                {
                    cStatGravacao = -2;
                }
                else
                {
                    cStatGravacao = 0;
                    msgResultGravacao = "Arquivo de resposta salvo com sucesso.";
                }

                //Salvar o xml de envio
                string info;
                bool boGravarXML = ManipulaArquivos.GravarArquivo(out info, msgDados, arquivoEntrada);
            }
            // A non-empty receipt date or protocol is the success test, and the reply is then
            // written to arquivoResposta again. So a 1001 reply that has a protocol is saved
            // twice, and the second write sets the final cStatGravacao.
            if (dtRecebimento != "" || protocolo != "")
            {
                cdResultado = 5000;
                msgResultado = "Lote enviado com sucesso.";

                msgResultGravacao = "Arquivo não salvo.";
                cStatGravacao = -9;
                if (ManipulaArquivos.GravarArquivo(out msgResultGravacao, retornoWS, arquivoResposta))
                {
                    cStatGravacao = 0;
                    msgResultGravacao = "Arquivo salvo com sucesso.";
                }
            }
            else
            {
                // The raw reply is still returned with -7, so callers must read cdResultado rather
                // than test for an empty result.
                cdResultado = -7;
                msgResultado = "Erro ao enviar o RPS.";
            }
            return retornoWS;

        }

        /// <summary>
        /// Returns true on the first failure: input path given, input file exists, response path
        /// given, and tpAmbiente is 1 or 2. Each message is prefixed with NOME_FUNCAO.
        /// </summary>
        private bool ValidaRPSv203Assinc(string NOME_FUNCAO, string arquivoEntrada, string arquivoResposta, int tpAmbiente, ref string msgResultado)
        {

            if (String.IsNullOrEmpty(arquivoEntrada))
            {
                msgResultado = NOME_FUNCAO + "o caminho do arquivo de entrada é obrigatório. Verifique a chamada da função.";
                return (true);
            }
            if (!System.IO.File.Exists(arquivoEntrada))
            {
                msgResultado = NOME_FUNCAO + "arquivo de entrada, " + arquivoEntrada + ", não foi localizado. Verifique se o caminho é válido!";
                return (true);
            }

            if (String.IsNullOrEmpty(arquivoResposta))
            {
                msgResultado = NOME_FUNCAO + "o caminho do arquivo de resposta é obrigatório. Verifique a chamada da função.";
                return (true);
            }

            if (tpAmbiente > 2 || tpAmbiente < 1)
            {
                msgResultado = NOME_FUNCAO + "parâmetro \"iTpAmbiente\" não é inválido (" + tpAmbiente.ToString() + ").";
                return (true);
            }

            return (false);
        }

        /// <summary>
        /// Strips the envelope around RecepcionarLoteRpsResult when "Envelope" appears. It then
        /// reads NumeroLote, DataRecebimento and Protocolo inside EnviarLoteRpsResposta, and each
        /// MensagemRetorno as Codigo|Mensagem. Two messages give "A|B|C|D|" and one gives "A|B".
        /// </summary>
        private void TrataRetornoRPSv203Assin(string XMLret, out string listaMsgRetorno, out string dtRecebimento, out string protocolo, out string nrLote)
        {
            listaMsgRetorno = "";
            dtRecebimento = "";
            protocolo = "";

            // Antes de salvar o retorno, verificar se existe envelope e remover
            // E assinatura
            if (XMLret.IndexOf("Envelope") > -1)
            {
                XMLret = ManipulaXML.RemoveEnvelope(XMLret, "RecepcionarLoteRpsResult");
            }

            StringBuilder lstMsgRet = new StringBuilder();

            nrLote = ManipulaXML.BuscaConteudoTag(XMLret, "NumeroLote", "EnviarLoteRpsResposta");
            dtRecebimento = ManipulaXML.BuscaConteudoTag(XMLret, "DataRecebimento", "EnviarLoteRpsResposta");
            protocolo = ManipulaXML.BuscaConteudoTag(XMLret, "Protocolo", "EnviarLoteRpsResposta");
            XmlDocument xmlDoc = new XmlDocument();
            // LoadXml requires well-formed XML; an exception here propagates to the caller of
            // EnviarLoteRPSv203Assinc.
            xmlDoc.LoadXml(XMLret);
            XmlNodeList miscList = xmlDoc.GetElementsByTagName("MensagemRetorno");

            lstMsgRet.Clear();
            foreach (XmlElement iMsgRet in miscList)
            {
                lstMsgRet.Append(ManipulaXML.BuscaConteudoTag(iMsgRet.OuterXml, "Codigo", "MensagemRetorno") + "|" +
                                    ManipulaXML.BuscaConteudoTag(iMsgRet.OuterXml, "Mensagem", "MensagemRetorno"));
                if (miscList.Count > 1)
                    lstMsgRet.Append("|");
            }
            if (miscList.Count > 0)
                listaMsgRetorno = lstMsgRet.ToString();
        }
    }
}
