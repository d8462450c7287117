using System;
using System.IO;
using System.Xml;

namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        // Tabela de URLs: <pasta base>\NFSE_Util\NFSE_URL\WSNFSE.xml, validada por WSNFSE.xsd na mesma pasta.
        // <URL><TelleRio>versao/data</TelleRio><WS><municipio> cMun, nome?, soapVersion, timeOut, validaCertificadoWS,
        // campos opcionais da v2.04, homologacao e producao (um elemento por serviço, texto = endereço,
        // atributos soapAction/operacao/tagResposta) </municipio>...</WS></URL>.
        // Devolve 0 com o elemento do município e o do serviço no ambiente; > 0 com a mensagem do erro.
        private static int lerURL(string cMunicipio, int tipoAmbiente, string servico, out XmlElement municipio, out XmlElement ws, out string msgResultado)
        {
            municipio = null;
            ws = null;
            msgResultado = "";
            if (String.IsNullOrEmpty(cMunicipio) || cMunicipio.Trim().Length != 7)
            {
                msgResultado = "5607 - Erro: O código do município não é válido: (" + cMunicipio + ")";
                return 5607;
            }
            if ((tipoAmbiente != 1) && (tipoAmbiente != 2))
            {
                msgResultado = "5201 - Erro: O código do ambiente informado não é válido: (" + tipoAmbiente.ToString() + ") Informe 1-produção ou 2-homologação.";
                return 5201;
            }

            string caminho;
            try
            {
                caminho = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory).ToString();
            }
            catch
            {
                caminho = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath).ToString();
            }
            string arquivo = caminho + @"\NFSE_Util\NFSE_URL\WSNFSE.xml";
            if (!File.Exists(arquivo))
            {
                msgResultado = "5204 - Erro: arquivo de URLs WSNFSE.xml não localizado: (" + caminho + @"\NFSE_Util\NFSE_URL)";
                return 5204;
            }

            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = false;
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                using (FileStream xsd = File.OpenRead(caminho + @"\NFSE_Util\NFSE_URL\WSNFSE.xsd"))
                    settings.Schemas.Add(null, XmlReader.Create(xsd));
                settings.ValidationType = ValidationType.Schema;
                try
                {
                    using (FileStream xml = File.OpenRead(arquivo))
                    using (XmlReader reader = XmlReader.Create(xml, settings))
                        doc.Load(reader);
                }
                catch (Exception ex2)
                {
                    msgResultado = "5202 - Erro: Ocorreu um erro de validação do XML do arquivo WSNFSE.xml: " + ex2.Message;
                    return 5202;
                }

                XmlNodeList lista = doc.GetElementsByTagName("WS");
                if (lista.Count > 0)
                {
                    foreach (XmlNode item in lista[0].ChildNodes)
                    {
                        if (item is XmlElement && item.FirstChild != null && item.FirstChild.InnerText.Trim() == cMunicipio.Trim())
                        {
                            municipio = (XmlElement)item;
                            XmlElement ambiente = municipio[(tipoAmbiente == 1) ? "producao" : "homologacao"];
                            if (ambiente != null)
                                ws = ambiente[servico];
                            break;
                        }
                    }
                }
                if (ws == null || ws.InnerText.Trim() == "")
                {
                    msgResultado = "5203 - Erro: URL do município '" + cMunicipio + "' inexistente para o serviço '" + servico + "' no ambiente informado '" + tipoAmbiente.ToString() + "'. Verifique se existe atualização do arquivo WSNFSE.xml disponível.";
                    return 5203;
                }
            }
            catch (Exception e)
            {
                msgResultado = "5205 - Erro: Ocorreu um erro inesperado no processamento da URL do município '" + cMunicipio + "': " + e.Message;
                return 5205;
            }
            msgResultado = "ok";
            return 0;
        }

        // Texto de um elemento filho da entrada do município, ou o padrão se ele não existe.
        private static string campoURL(XmlElement municipio, string nome, string padrao)
        {
            XmlElement e = (municipio == null) ? null : municipio[nome];
            return (e == null) ? padrao : e.InnerText.Trim();
        }

        // Atributo do elemento do serviço (soapAction, operacao, tagResposta), "" se ausente.
        private static string atributoURL(XmlElement ws, string nome)
        {
            return (ws == null) ? "" : ws.GetAttribute(nome).Trim();
        }

        private static bool validaCertURL(XmlElement municipio)
        {
            return campoURL(municipio, "validaCertificadoWS", "true").ToUpper() == "TRUE";
        }

        /// <summary>
        /// Endereço do serviço da v1 (mesma regra de PegaEnderecoWS do Garlerex). Serviços: RecepcaoLoteRPS,
        /// ConsultaNFSeRPS, ConsultaLoteRPS, ConsultaNFSe, CancelaNFSe. timeOut e timeOutWS recebem o mesmo tempo
        /// de espera (ms): quase todos os chamadores usam a 3ª saída, ConsultaLoteRPS usa a 4ª.
        /// validaCertificadoWS = false faz os chamadores aceitarem qualquer certificado do servidor.
        /// </summary>
        public int SelURL(string cMunicipio, int tipoAmbiente, string servico, out string url, out string msgResultado,
                          out string timeOut, out string timeOutWS, out bool validaCertificadoWS)
        {
            XmlElement municipio, ws;
            int cResultado = lerURL(cMunicipio, tipoAmbiente, servico, out municipio, out ws, out msgResultado);
            url = (cResultado == 0) ? ws.InnerText.Trim() : "";
            timeOut = campoURL(municipio, "timeOut", "180000");
            timeOutWS = timeOut;
            validaCertificadoWS = validaCertURL(municipio);
            return cResultado;
        }

        /// <summary>
        /// Endereço do serviço da v2: EnviarLoteRPS, GerarNfse, CancelaNfse, SubstituirNfse, ConsultaLoteRPS,
        /// ConsultaNfseRPS, ConsultaNfseServPrestado, ConsultaNfseFaixa. soapAction vem do atributo soapAction do
        /// elemento do serviço. timeOut e timeOutWS recebem o mesmo tempo de espera (a maioria usa a 4ª saída,
        /// EnviaLoteRPS_v2 a 5ª).
        /// </summary>
        public int SelURL_v2(string cMunicipio, int tipoAmbiente, string servico, out string url, out string soapAction,
                             out string msgResultado, out string timeOut, out string timeOutWS, out bool validaCertificadoWS)
        {
            XmlElement municipio, ws;
            int cResultado = lerURL(cMunicipio, tipoAmbiente, servico, out municipio, out ws, out msgResultado);
            url = (cResultado == 0) ? ws.InnerText.Trim() : "";
            soapAction = atributoURL(ws, "soapAction");
            timeOut = campoURL(municipio, "timeOut", "180000");
            timeOutWS = timeOut;
            validaCertificadoWS = validaCertURL(municipio);
            return cResultado;
        }

        /// <summary>
        /// Configuração do serviço da v2.04 (20x): RecepcionarLoteRps, RecepcionarLoteRpsSincrono, GerarNfse,
        /// CancelarNfse, ConsultarLoteRps, ConsultarNfsePorRps, ConsultarNfsePorFaixa, ConsultarNfseServicoPrestado,
        /// ConsultarNfseServicoTomado. removeAcentos, removerDeclaracaoXML e portaForcada não são lidos por nenhum
        /// chamador e voltam vazios.
        /// </summary>
        public int SelURLv24(string cMunicipio, int tipoAmbiente, string servico, out string urlEndpoint, out string msgResultado,
                             out string tempoEsperaWS, out string versaoSoap, out string homologacao, out string removeAcentos,
                             out string removerDeclaracaoXML, out string soapActionRequest, out string operacao, out string tagResposta,
                             out string protocoloSeguranca, out string validaCertificadoWS, out string portaForcada, out string padraoNFSe,
                             out string escaped, out string xmlNameSpace, out string xmlNameSpaceCabecalho, out string assinar)
        {
            XmlElement municipio, ws;
            int cResultado = lerURL(cMunicipio, tipoAmbiente, servico, out municipio, out ws, out msgResultado);
            urlEndpoint = (cResultado == 0) ? ws.InnerText.Trim() : "";
            tempoEsperaWS = campoURL(municipio, "timeOut", "180000");
            versaoSoap = campoURL(municipio, "soapVersion", "1.1");
            homologacao = (tipoAmbiente == 2) ? "true" : "false";
            removeAcentos = "";
            removerDeclaracaoXML = "";
            soapActionRequest = atributoURL(ws, "soapAction");
            operacao = atributoURL(ws, "operacao");
            tagResposta = atributoURL(ws, "tagResposta");
            protocoloSeguranca = campoURL(municipio, "protocoloSeguranca", "");
            validaCertificadoWS = validaCertURL(municipio) ? "true" : "false";
            portaForcada = "";
            padraoNFSe = campoURL(municipio, "padraoNFSe", "");
            escaped = campoURL(municipio, "escaped", "false").ToLower();
            xmlNameSpace = campoURL(municipio, "xmlNameSpace", "");
            xmlNameSpaceCabecalho = campoURL(municipio, "xmlNameSpaceCabecalho", "");
            assinar = campoURL(municipio, "assinar", "false").ToLower();
            return cResultado;
        }
    }
}
