/*
 * Cancels one NFS-e on an ABRASF 2.03 or 2.04 service. Inputs are trimmed and the provider
 * document is reduced to digits, then the method checks the licence, resolves the certificate and
 * validates the cancellation fields. It builds the CancelarNfseEnvio XML, signs it except for
 * municipality 3550407, validates it against the schema for versaoXML and sends it through the
 * ABRASF2_03 Servicos client. TrataRetornoCancelarNFSe203 strips the envelope and extracts the
 * confirmation time and the message list. False is returned only for failures before the send;
 * after the send the outcome is reported through cStat and msgResultado.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.IO;
using System.Xml;
using Garlerex.Util;
using Garlerex.Servicos.NFSe.ABRASF2_03;


namespace NFSe_DLL.Servicos.NFSe.ABRASF2_03
{
    [ComVisible(false)]
    public class CancelaNFSe203
    {
        public bool CancelarNFSe203(string cdMunicipio, string certificado, int tpAmbiente, out string msgDados, out int cStat, out string msgResultado, string CNPJCPFPrestador, string IMPrestador, string nrNFSe, string cdCancelamento, string versaoXML, out string xmlRetWs, out string dhCancelamento, out string listaMensagemRetorno, string proxy, string usuario, string senha, string cdLicenca)
        {
            dhCancelamento  = "";
            cStat           = 0;
            msgDados        = "";
            msgResultado    = "";
            listaMensagemRetorno = "";
            xmlRetWs        = "";

            certificado     = certificado.Trim();
            // Only digits are kept, so a masked CNPJ with dots, slash and dash becomes its 14
            // digits for the length checks and the Cnpj/Cpf choice.
            CNPJCPFPrestador = TrataDados.RetornaApenasNumeros(CNPJCPFPrestador);
            IMPrestador      = IMPrestador.Trim();
            nrNFSe           = nrNFSe.Trim();
            cdCancelamento   = cdCancelamento.Trim();
            proxy            = proxy.Trim();
            usuario          = usuario.Trim();
            senha            = senha.Trim();
            cdLicenca        = cdLicenca.Trim();
            cdMunicipio      = cdMunicipio.Trim();

            //valida licença
            if (!ValidaLicenca.ValidarLicenca(cdLicenca, tpAmbiente, ValidaLicenca.Produto.NFSeLibrary, out msgResultado, out cStat, true, CNPJCPFPrestador))
            {
                msgResultado = "NFSeCancelarNFSe_V2: " + msgResultado;
                return false;
            }

            // Configurando o certificado digital
            if (String.IsNullOrEmpty(certificado))
            {
                // With no name given, a certificate is taken from the store. cStat -1 stops the
                // call; otherwise its Subject becomes the name used for signing and sending.
                X509Certificate2 certificadoDigital = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cStat, ref certificado);
                if (cStat == -1)
                    return false;
                certificado = certificadoDigital.Subject;
            }

            //VALIDA CANCELAMENTO NFSE
            if (ValidaCancelarNFSe203("NFSeCancelarNFSe_V2:", tpAmbiente, cdMunicipio, cdCancelamento, CNPJCPFPrestador, ref cStat, ref msgResultado))
            {
                return false;
            }

            string msgXML = "";
           
            //Monta a mensagem de envio
            if (cdMunicipio == "3550407")//SERTAOZINHO
            {
                // For this municipality code, the request carries an Id attribute equal to the
                // NFS-e number and a bare Cnpj element. It is sent without being signed.
                msgXML = "<Pedido><InfPedidoCancelamento Id = \"" + nrNFSe.Trim() + "\"><IdentificacaoNfse><Numero>" + nrNFSe + "</Numero><Cnpj>" + CNPJCPFPrestador + "</Cnpj>" + (IMPrestador == "" ? "" : "<InscricaoMunicipal>" + IMPrestador + "</InscricaoMunicipal>") + "<CodigoMunicipio>" + cdMunicipio + "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>" + cdCancelamento + "</CodigoCancelamento></InfPedidoCancelamento></Pedido>";
                msgDados = "<CancelarNfseEnvio>" + msgXML.ToString() + "</CancelarNfseEnvio>";
            }
            else
            {
                // CpfCnpj holds Cnpj when the document has 14 digits and Cpf otherwise, which
                // after validation means 11. InscricaoMunicipal is left out when IMPrestador is
                // empty.
                msgXML = "<Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>" + nrNFSe + "</Numero><CpfCnpj>" + (CNPJCPFPrestador.Length==14?"<Cnpj>" + CNPJCPFPrestador + "</Cnpj>":"<Cpf>" + CNPJCPFPrestador + "</Cpf>") + "</CpfCnpj>" + (IMPrestador == "" ? "" : "<InscricaoMunicipal>" + IMPrestador + "</InscricaoMunicipal>") + "<CodigoMunicipio>" + cdMunicipio + "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>" + cdCancelamento + "</CodigoCancelamento></InfPedidoCancelamento></Pedido>";
                msgDados = "<CancelarNfseEnvio>" + msgXML.ToString() + "</CancelarNfseEnvio>";

                //ASSINA
                NFSe_Util.Util nfse = new NFSe_Util.Util();

                // Only cStat 5300 from Assinar counts as signed; any other value returns false
                // with the signer's message.
                msgDados = nfse.Assinar(msgDados, "", "", certificado, out cStat, out msgResultado);
                if (cStat != 5300)
                {
                    return false;
                }
            }

            // Validar o XML
            string diretorio = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory).ToString();

            string arquivoXSD = String.Empty;
            // Only "2.03" and "2.04" pick a schema under the application folder. Any other version
            // stops with cStat -12 before anything is sent.
            switch (versaoXML)
            {
                case "2.03":
                    arquivoXSD = diretorio + @"\NFSe_Util\NFSe_Schemas\2.03\nfse_v2-03-2016.xsd";
                    break;

                case "2.04":
                    arquivoXSD = diretorio + @"\NFSe_Util\NFSe_Schemas\2.04\v2.04.xsd";
                    break;
                default:
                    cStat = -12;
                    msgResultado = "Erro, versão informada não suportada.";
                    return false;
            }

            // The XML is validated against the ABRASF namespace; a failure returns false with the
            // validator's message and status.
            if (!ManipulaXML.ValidaXMLSchema(arquivoXSD, "http://www.abrasf.org.br/nfse.xsd", msgDados, out msgResultado, out cStat))
            {
                return false;
            }

            // Enviando a requisição para o webservice
            Garlerex.Servicos.NFSe.ABRASF2_03.Servicos cliente = new Garlerex.Servicos.NFSe.ABRASF2_03.Servicos();
            // The cStat and msgResultado set by this call are replaced below by the result of
            // reading the reply.
            xmlRetWs = cliente.NFSeCancelaNFSe(cdMunicipio, msgDados, out msgResultado, out cStat, certificado, versaoXML, tpAmbiente, proxy, usuario, senha, cdLicenca);

            TrataRetornoCancelarNFSe203(ref xmlRetWs, out listaMensagemRetorno, out dhCancelamento);
            // Success is read only from a Confirmacao/DataHora value in the reply. When it is
            // absent, cStat is -10 whatever the service said, and the method returns true in both
            // cases.
            if (dhCancelamento != "")
            {
                cStat = 53000;
                msgResultado = "Cancelamento executado com sucesso.";
            }
            else
            {
                cStat = -10;
                msgResultado = "Erro ao tentar cancelar NFS-e. Verifique se a NFS-e já não está cancelada.";
            }
            return true;
        }

        /// <summary>
        /// Returns true on the first failure and sets cStat -5 each time. Codes 3 and 5 are refused
        /// with their own message, and anything other than 1, 2 or 4 is invalid. tpAmbiente must be
        /// 1 or 2, the municipality must be given, and the document must have 14 or 11 digits.
        /// </summary>
        private bool ValidaCancelarNFSe203(string NOME_FUNCAO, int tpAmbiente, string cdMunicipio, string cdCancelamento, string CNPJCPFPrestador, ref int cStat, ref string msgResultado)
        {
            if (cdCancelamento == "3" || cdCancelamento == "5")
            {
                cStat = -5;
                msgResultado = NOME_FUNCAO + "os códigos de cancelamento 3 e 5 são de uso restrito da Administração Tributária Municipal.";
                return true;
            }

            if (cdCancelamento != "1" && cdCancelamento != "2" && cdCancelamento != "4")
            {
                cStat = -5;
                msgResultado = NOME_FUNCAO + "o código de cancelamento \"" + cdCancelamento + "\" não é válido!";
                return true;
            }
            
            if ((tpAmbiente != 1) && (tpAmbiente != 2))
            {
                cStat = -5;
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                return true;
            }

            if (string.IsNullOrEmpty(cdMunicipio))
            {
                cStat = -5;
                msgResultado = NOME_FUNCAO + " o código do município não foi informado.";
                return true;
            }

            if ((CNPJCPFPrestador.Length != 14) && (CNPJCPFPrestador.Length != 11))
            {
                cStat = -5;
                msgResultado = NOME_FUNCAO + " CNPJ/CPF do prestador não é válido (" + CNPJCPFPrestador + ").";
                return true;
            }
           
            return (false);
        }

        private void TrataRetornoCancelarNFSe203(ref string XMLret, out string listaMsgRetorno, out string dhCancelamento)
        {
            listaMsgRetorno = "";
            dhCancelamento = "";

            // Antes de salvar o retorno, verificar se existe envelope e remover
            // E assinatura
            if (String.IsNullOrEmpty(XMLret))
                return;
            string xret = XMLret;
            // When there is no envelope the reply is kept as it came.
            if (XMLret.IndexOf("Envelope") > -1)
            {
                // The Result wrapper is tried first; the Response wrapper is tried only when that
                // yields an empty string.
                xret = ManipulaXML.RemoveEnvelope(XMLret, "CancelarNfseResult");
                if (xret == String.Empty)
                    xret = ManipulaXML.RemoveEnvelope(XMLret, "CancelarNfseResponse");
            }
            XMLret = xret;

            StringBuilder lstMsgRet = new StringBuilder();

            // DataHora is searched inside Confirmacao. The document is then loaded to collect
            // every MensagemRetorno element at any depth.
            dhCancelamento = ManipulaXML.BuscaConteudoTag(XMLret, "DataHora", "Confirmacao");
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(XMLret);
            XmlNodeList miscList = xmlDoc.GetElementsByTagName("MensagemRetorno");

            lstMsgRet.Clear();
            foreach (XmlElement iMsgRet in miscList)
            {
                // Each message becomes Codigo|Mensagem|Correcao, and a separator follows every
                // entry only when there are two or more. So two messages give "A|B|C|D|E|F|" and
                // one gives "A|B|C".
                lstMsgRet.Append(ManipulaXML.BuscaConteudoTag(iMsgRet.OuterXml, "Codigo", "MensagemRetorno") + "|" +
                                    ManipulaXML.BuscaConteudoTag(iMsgRet.OuterXml, "Mensagem", "MensagemRetorno") + "|" +
                                    ManipulaXML.BuscaConteudoTag(iMsgRet.OuterXml, "Correcao", "MensagemRetorno"));
                if (miscList.Count > 1)
                    lstMsgRet.Append("|");
            }
            // With no MensagemRetorno elements the list stays empty.
            if (miscList.Count > 0)
                listaMsgRetorno = lstMsgRet.ToString();
        }
    }
}
