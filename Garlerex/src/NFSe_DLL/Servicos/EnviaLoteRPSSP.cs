/*
 * Sends an RPS batch through the LoteNFe SOAP client and accepts only municipality code 3550308.
 * The steps are: load the certificate from the store, check the licence, confirm the input file
 * exists and read it, then look up the service URL and timeout. The client is then set up with the
 * certificate, an optional proxy and TLS 1.2, and the production or test operation is called.
 * TrataRetornoRPS splits the reply into header, key, error and alert parts for the out parameters.
 * Only cdResultado 5000 decides whether the raw reply text is returned.
 */
using System;
using System.Xml;
using System.Net;
using System.Security.Cryptography.X509Certificates;//SPLABRASF2
using Garlerex.br.gov.sp.prefeitura.nfeRTC;//SPLABRASF2    
using Garlerex.Util;


namespace NFSe_DLL.Servicos
{
    class EnviaLoteRPSSP
    {


        internal string EnviarLoteRPSSP(string cdMunicipio, string certificado, int tpAmbiente, string versao, string arquivoEntrada, out int cdResultado, out string msgResultado, string CNPJPrestador, out string retChaveNFeRPS, out string retAlertas, out string retErros, out bool retSucesso, out string retNumLote, string proxy, string usuario, string senha, string licencaDll)
        {
            // Every out value is cleared up front, so each early return leaves empty results.
            cdResultado = 0;
            msgResultado = "";

            int iTpAmbiente = tpAmbiente;

            retAlertas = string.Empty;
            retErros = string.Empty;
            retChaveNFeRPS = string.Empty;
            retSucesso = false;
            retNumLote = string.Empty;

            arquivoEntrada = arquivoEntrada.Trim();
            licencaDll = licencaDll.Trim();
            certificado = certificado.Trim();

            if (cdMunicipio != "3550308") //Somente a capital de SP (3550308)
            {
                msgResultado = "NFSeEnviaLoteRPSSP:  município (" + cdMunicipio + ") não é suportado por esta função.";
                return "";
            }

            // Configurando o certificado digital: o nome informado (ou a escolha no repositório, se vazio)
            X509Certificate2 certificadoDigital = Garlerex.Util.PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cdResultado, ref certificado);

            // certificado goes by reference, so an empty name may come back filled in from the
            // store. A null certificate ends the call, and the store's message gets the function
            // prefix.
            if (certificadoDigital == null)
            {
                msgResultado = "NFSeEnviaLoteRPSSP: " + msgResultado;
                return "";
            }

            //valida licença
            if (!ValidaLicenca.ValidarLicenca(licencaDll, iTpAmbiente, ValidaLicenca.Produto.NFSeLibrary, out msgResultado, out cdResultado, false, CNPJPrestador))
            {
                msgResultado = "NFSeEnviaLoteRPSSP:  " + msgResultado;
                return "";
            }

            bool boErro = ValidaRPS("NFSeEnviaLoteRPSSP: ", arquivoEntrada, ref msgResultado);
            if (boErro)
            {
                return "";
            }

            string fileReq = System.IO.File.ReadAllText(arquivoEntrada);

            // Pegar endereco do webservice
            string urlws = "";
            string vTimeOut;
            string TipoAplicacao;
            bool boZipaSoap = true;

            // Any positive code from the address lookup aborts, with its message already set. The
            // operation name "RecepcaoLoteRPS" selects which address is returned.
            cdResultado = PegaEnderecoWS.PegarEnderecoWS(cdMunicipio, tpAmbiente, "RecepcaoLoteRPS", out urlws,
            out msgResultado, out vTimeOut, out TipoAplicacao,
            out boZipaSoap);
            if (cdResultado > 0)
                return "";

            var cliente = new LoteNFe();
            cliente.Url = urlws;
            // The store certificate is attached to the client so the call presents it.
            cliente.ClientCertificates.Add(certificadoDigital);
            // Configurar proxy
            if (!String.IsNullOrEmpty(proxy))
            {
                // The second argument makes the proxy bypass local addresses. Credentials are
                // added only when a user name is given.
                WebProxy proxyXml = new WebProxy(proxy, true);
                if (!String.IsNullOrEmpty(usuario))
                    proxyXml.Credentials = new NetworkCredential(usuario, senha);
                cliente.Proxy = proxyXml;
            }

            // vTimeOut must be an integer string, or int.Parse throws here, outside the try. The
            // SecurityProtocol setting that follows is process-wide, so later connections anywhere
            // in the process are also limited to TLS 1.2.
            cliente.Timeout = int.Parse(vTimeOut);

            //Security Protocol 
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;


            String fileResp = string.Empty;
            try
            {
                // tpAmbiente 1 calls the production operation and any other value calls the test
                // one. versao is parsed as an integer, so a value like "2.03" throws
                // FormatException and ends in the general catch with 5014.
                if (tpAmbiente == 1)
                    fileResp = cliente.EnvioLoteRPS(int.Parse(versao), fileReq);
                else
                    fileResp = cliente.TesteEnvioLoteRPS(int.Parse(versao), fileReq);
                // Success here only means text came back; whether the service accepted the batch
                // is reported through retSucesso, retErros and retAlertas.
                bool boRetornoErro = TrataRetornoRPS(fileResp, out retChaveNFeRPS, out retAlertas, out retErros, out retSucesso, out retNumLote);
                if (fileResp == "" || fileResp == null)
                {
                    fileResp = "";
                    msgResultado = "Erro: web service não retornou um xml válido.";
                    cdResultado = -1;
                }
                else
                {
                    msgResultado = "Web service consumido com sucesso.";
                    cdResultado = 5000;
                }

            }
            catch (System.TimeoutException ex)
            {
                // A timeout maps to 5015 and a cryptography fault to 5016. Everything else maps to
                // 5014, including an XmlException raised while TrataRetornoRPS parses the reply.
                msgResultado = "Erro: Falha na conexão. Tempo limite alcançado";
                cdResultado = 5015;
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                msgResultado = "Erro: Falha ao na criptografia: " + ex.Message;
                cdResultado = 5016;
            }
            catch (System.Exception ex)
            {
                msgResultado = "Erro inexperado: " + ex.Message;
                cdResultado = 5014;
            }
            // Only 5000 returns the reply; every other outcome returns an empty string, with the
            // reason in msgResultado.
            if (cdResultado == 5000)
                return fileResp;
            else
                return "";
        }

        /// <summary>
        /// Returns true on error. Only the input path is checked, because this service hands the
        /// reply back instead of writing a file.
        /// </summary>
        private bool ValidaRPS(string NOME_FUNCAO, string arquivoEntrada, ref string msgResultado)
        {

            if (String.IsNullOrEmpty(arquivoEntrada))
            {
                msgResultado = "Erro: o caminho do arquivo de entrada é obrigatório. Verifique a chamada da função.";
                return (true);
            }
            if (!System.IO.File.Exists(arquivoEntrada))
            {
                msgResultado = "Erro: o arquivo de entrada, " + arquivoEntrada + ", não foi localizado. Verifique se o caminho é válido!";
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// Walks only the direct children of the reply root. Each ChaveNFeRPS, Erro and Alerta
        /// element has its whole OuterXml appended to its output, so two errors give
        /// "&lt;Erro&gt;…&lt;/Erro&gt;&lt;Erro&gt;…&lt;/Erro&gt;" in retErros.
        /// </summary>
        private bool TrataRetornoRPS(string xmlret, out string retChaveNFeRPS, out string retAlertas, out string retErros, out bool retSucesso, out string retNumLote)
        {
            retAlertas = string.Empty;
            retErros = string.Empty;
            retChaveNFeRPS = string.Empty;
            retSucesso = false;
            retNumLote = string.Empty;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlret);
            XmlElement root = xmlDoc.DocumentElement;
            // Obtendo um NodeList do elemento de raiz.
            XmlNodeList nodeList = root.ChildNodes;
            foreach (XmlElement itemXmlNode in nodeList)
            {
                if (itemXmlNode.Name == "Cabecalho")
                {
                    // Cabecalho must contain Sucesso holding "true" or "false", plus
                    // InformacoesLote/NumeroLote, otherwise bool.Parse or the null indexer result
                    // throws.
                    retSucesso = bool.Parse(itemXmlNode["Sucesso"].InnerText);
                    retNumLote = itemXmlNode["InformacoesLote"]["NumeroLote"].InnerText;
                }
                else if (itemXmlNode.Name == "ChaveNFeRPS")
                {
                    retChaveNFeRPS += itemXmlNode.OuterXml;
                }
                else if (itemXmlNode.Name == "Erro")
                {
                    // tratar mais de um erro
                    retErros += itemXmlNode.OuterXml;
                }
                else if (itemXmlNode.Name == "Alerta")
                {
                    retAlertas           += itemXmlNode.OuterXml;
                }
            }
            // The return value is the same as retSucesso.
            return retSucesso;
        }
    }
}
