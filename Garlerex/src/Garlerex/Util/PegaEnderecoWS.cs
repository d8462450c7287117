using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;

namespace Garlerex.Util
{
    class PegaEnderecoWS
    {
        /// <summary>
        /// Pegar o endereço do WebService por município
        /// </summary>
        /// <param name="cdMunicipio">Código Ibge do Município para pegar o endereço do WS</param>
        /// <param name="tpAmb">Tipos de Ambiente 1 = Produção 2 = Homologação</param>
        /// <param name="ws">WebServiceTipo que será usado</param>
        /// <param name="URL">Endereço do Webservice</param>
        /// <param name="msgResultado">Mensagem de erro/sucesso</param>
        /// <param name="timeOut">Tempo de espera para conexão</param>
        /// <param name="soapVersion">Versão do SOAP</param>
        /// <param name="validaCertificadoWS">Indica se o certificado do WS deve ser validado</param>
        /// <returns>0 em caso de sucesso ou o código do erro</returns>
        internal static int PegarEnderecoWS(string cdMunicipio, int tpAmb, string ws, out string URL, out string msgResultado,
                                         out string timeOut, out string soapVersion, out Boolean validaCertificadoWS)
        {
            // Every error return leaves these defaults in place. timeOut and soapVersion keep them
            // until an entry matches.
            URL = "";
            timeOut = "180000";//inicializada default
            soapVersion = "1.1";//inicializada default
            msgResultado = "";
            validaCertificadoWS = true;

            // Codes found in this list skip the length test; any other code must have exactly
            // seven characters after trimming. A null code throws ArgumentNullException here.
            if ("1111111%2222222%3333333%4444444%5555555%6666666%7777777%8888888%9999999".IndexOf(cdMunicipio) < 0)
            {
                if (cdMunicipio.Trim().Length != 7)
                {
                    msgResultado = "Erro: O código do município não é válido: (" + cdMunicipio + ")";
                    return 5607;
                }
            }

            // The município code is checked first, so when both the code and the environment are
            // invalid, 5607 is returned.
            if ((tpAmb != 1) && (tpAmb != 2))
            {
                msgResultado = "Erro: O código do ambiente informado não é válido: (" + tpAmb.ToString() + ") Informe 1-produção ou 2-homologação.";
                return 5201;
            }

            //Pegar o Diretório onde a library está sendo executada
            string DiretorioBase;

            try
            {
                // GetDirectoryName drops the trailing separator, so "C:\App\" gives "C:\App". If
                // that fails, the executable's folder is used instead. The Windows-style file
                // paths below are appended to this.
                DiretorioBase = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory).ToString();
            }
            catch
            {
                DiretorioBase = Path.GetDirectoryName(Application.ExecutablePath).ToString();
            }

            //Valida o arquivo wsNFSE.XML pelo schema - e pega a url de acordo com o Município selecionado
            if (File.Exists(DiretorioBase + @"\NFSE_Util\NFSE_URL\wsNFSE.xml"))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                try
                {
                    // Exceptions from loading the XSD or opening the XML reach the outer catch
                    // (5205). Exceptions from Load and from the lookup reach the inner catch
                    // (5202).
                    settings.Schemas.Add(null, DiretorioBase + @"\NFSE_Util\NFSE_URL\wsNFSE.xsd");
                    settings.ValidationType = ValidationType.Schema;
                    XmlReader reader = XmlReader.Create(DiretorioBase + @"\NFSE_Util\NFSE_URL\wsNFSE.xml", settings);
                    XmlDocument xmlEnderecos = new XmlDocument();
                    xmlEnderecos.PreserveWhitespace = false;

                    try
                    {
                        xmlEnderecos.Load(reader);
                        XmlNodeList enderecos = xmlEnderecos.GetElementsByTagName("WS");

                        // Only the first WS element is read. Each entry is matched by its first
                        // child's text, and since there is no break, the last matching entry wins.
                        // A file without WS, or a matching entry missing soapVersion, timeOut,
                        // validaCertificadoWS or the ws element, throws NullReferenceException and
                        // returns 5202.
                        foreach (XmlNode item in enderecos.Item(0).ChildNodes)
                        {
                            if (item.FirstChild.InnerText == cdMunicipio)
                            {
                                soapVersion = item["soapVersion"].InnerText;
                                timeOut = item["timeOut"].InnerText;
                                // Only "true" (in any case, ignoring surrounding spaces) gives
                                // true; any other text gives false.
                                validaCertificadoWS = ((item["validaCertificadoWS"].InnerText.Trim().ToUpper()) == "TRUE") ? true : false;

                                if (tpAmb == 2)//homologação
                                {
                                    URL = item["homologacao"][ws].InnerText;
                                }
                                else if (tpAmb == 1)//produção
                                {
                                    URL = item["producao"][ws].InnerText;
                                }
                                else
                                {
                                    URL = string.Empty;
                                }
                            }
                        }

                        // An empty URL element in the file is reported the same way as a missing
                        // município.
                        if (URL == "")
                        {
                            msgResultado = "Erro: URL do o município '" + cdMunicipio + "' inexistente para o ambiente informado '" + tpAmb.ToString() + "'. Verifique se existe atualização do arquivo wsNFSE.xml disponível.";
                            return 5203;
                        }
                        else
                        {
                            msgResultado = "ok";
                            return 0;
                        }
                    }
                    //Caso o XML não seja válido cai na exception
                    catch (Exception ex2)
                    {
                        msgResultado = "Erro: Ocorreu um erro de validação do XML do arquivo wsNFSE.xml: " + ex2.Message;
                        return 5202;
                    }
                }
                catch (Exception e)
                {
                    //Erro no processamento das urls
                    msgResultado = "Erro: Ocorreu um erro inesperado no processamento da URL do município '" + cdMunicipio + "': " + e.Message;
                    return 5205;
                }
            }
            else
            {
                msgResultado = "Erro: URL do ws não localizada no arquivo wsNFSE.XML: (" + DiretorioBase + @"\NFSE_Util\NFSE_URL)";
                return 5204;
            }
        }
    }
}
