/*
 * Queries a GTIN code against a remote consGTIN web service and unpacks the reply into out
 * parameters. ConsultarGTIN trims the inputs and runs ValidarConsultarGTIN, where true means stop.
 * It then optionally installs a process-wide proxy, loads a certificate from the store, checks the
 * license, and builds the consGTIN request. The request goes out over TLS 1.2 with the certificate
 * attached. The method reads cStat and xMotivo from the reply, and for status 9490 also the
 * product fields and up to three CEST values.
 */
using Garlerex.br.gov.rs.svrs.dfe.servico;
using Garlerex.Util;
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace Garlerex.Servicos.NFe
{
    class ConsultaGTIN
    {
        /// <summary>
        /// Returns true once the service replied and its cStat and xMotivo were read, whatever that
        /// status is. Returns false on validation, certificate, license or connection failure, or
        /// any exception. The proxy arguments and cdLicenca are optional and default to empty.
        /// </summary>
        internal bool ConsultarGTIN(string nomeCertificado, string versao, string GTIN,
            out string msgDados, out string msgRetDadosWs, out int cStat, out string msgRetLiteral,
            out string dhResp, out string xProduto, out string NCM,
            out string CEST, out string CEST2, out string CEST3,
            string proxy = "", string usuarioProxy = "", string pwProxy = "", string cdLicenca = "")
        {
            // Out parameters must be assigned before any return, and starting them blank means
            // every early return leaves empty strings and zero rather than undefined values.
            msgDados = "";
            msgRetDadosWs = "";
            cStat = 0;
            msgRetLiteral = "";
            dhResp = "";
            xProduto = "";
            NCM = "";
            CEST = "";
            CEST2 = "";
            CEST3 = "";

            try
            {
                // Trim throws on a null argument; that exception lands in the outer catch and the
                // call returns false.
                nomeCertificado = nomeCertificado.Trim();
                versao = versao.Trim();
                GTIN = GTIN.Trim();

                // The validator returns true for bad input, so true here aborts with its message
                // already in msgRetLiteral.
                if (ValidarConsultarGTIN(ref msgRetLiteral, versao, GTIN))
                {
                    return false;
                }

                if (!string.IsNullOrEmpty(proxy))
                {
                    // The second argument makes local addresses bypass the proxy.
                    WebProxy proxyObject = new WebProxy(proxy, true);
                    proxyObject.Credentials = new NetworkCredential(usuarioProxy, pwProxy);
                    // DefaultWebProxy is process-wide, so this proxy stays in effect for every
                    // later WebRequest in the process; with an empty proxy argument the existing
                    // default is left untouched.
                    WebRequest.DefaultWebProxy = proxyObject;
                }

                // The store helper fills msgRetLiteral and cStat; on a null certificate only the
                // message gets the prefix, and cStat keeps the helper's value.
                X509Certificate2 certificado = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgRetLiteral, out cStat, nomeCertificado);
                if (certificado == null)
                {
                    msgRetLiteral = "NFeConsultarGTIN: " + msgRetLiteral;
                    return false;
                }

                // A license failure overwrites msgRetLiteral and cStat with the license check's
                // own values.
                if (!ValidaLicenca.ValidarLicenca(cdLicenca, 1, ValidaLicenca.Produto.NFeLibrary, out msgRetLiteral, out cStat, false, ""))
                {
                    return false;
                }

                XmlDocument doc = new XmlDocument();
                // versao and GTIN are spliced into the XML text as-is, so a character such as < or
                // & in them makes LoadXml throw into the outer catch. For GTIN "7891000100103" the
                // body becomes <GTIN>7891000100103</GTIN>.
                doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?> \r\n" +
                            "                            <consGTIN versao=\"" + versao + "\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">\r\n" +
                            "                                <GTIN>" + GTIN + "</GTIN>\r\n" +
                            "                            </consGTIN>");

                // Hands the caller the exact request text that is sent.
                msgDados = doc.OuterXml;


                br.gov.rs.svrs.dfe.servico.ccgConsGTIN ws = new br.gov.rs.svrs.dfe.servico.ccgConsGTIN();
                ws.ClientCertificates.Add(certificado);

                // SecurityProtocol is process-wide and must be set before the call so the
                // handshake uses TLS 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                XmlNode resultado = null;
                try
                {
                    // Every exception from the call, not only network errors, produces the same
                    // connection message; cStat keeps the value left by the license check.
                    resultado = ws.CallccgConsGTIN(doc);
                }
                catch (Exception)
                {
                    msgRetLiteral = "NFeConsultarGTIN: NFeConsultaGTIN: Não foi possível acessar o servidor da SEFAZ. " +
                                            "Possiveis causas são:\n- Problema na conexão com a internet.\n- Serviço indisponível no momneto.";
                    return false;
                }

                // InnerXml leaves out the root element's own tag, while the parse below uses
                // OuterXml to keep it.
                msgRetDadosWs = resultado.InnerXml;

                XmlDocument xmlRetorno = new XmlDocument();
                xmlRetorno.LoadXml(resultado.OuterXml);

                // GetElementsByTagName searches the whole reply by name. A missing cStat gives a
                // null nodeX[0], and non-numeric text makes int.Parse throw; both end in the outer
                // catch with false.
                XmlNodeList nodeX = xmlRetorno.GetElementsByTagName("cStat");
                cStat = int.Parse(nodeX[0].InnerText);

                nodeX = xmlRetorno.GetElementsByTagName("xMotivo");
                msgRetLiteral = nodeX[0].InnerText;

                // Only this status fills the product fields; any other status returns true with
                // just cStat and msgRetLiteral set.
                if (cStat == 9490)
                {
                    nodeX = xmlRetorno.GetElementsByTagName("dhResp");
                    dhResp = nodeX[0].InnerText;
                    nodeX = xmlRetorno.GetElementsByTagName("xProd");
                    xProduto = nodeX[0].InnerText;
                    nodeX = xmlRetorno.GetElementsByTagName("NCM");
                    NCM = nodeX[0].InnerText;

                    // CEST may appear any number of times; the first three in document order fill
                    // CEST, CEST2 and CEST3, further ones are ignored, and absent ones stay "".
                    nodeX = xmlRetorno.GetElementsByTagName("CEST");
                    int i = 0;
                    foreach (XmlNode no in nodeX)
                    {
                        if (i == 0)
                        {
                            CEST = no.InnerText;
                        }
                        if (i == 1)
                        {
                            CEST2 = no.InnerText;
                        }
                        if (i == 2)
                        {
                            CEST3 = no.InnerText;
                        }
                        i++;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // The message only reaches the console; msgRetLiteral keeps whatever was last
                // assigned.
                Console.Write(ex.Message);
                return false;
            }
        }

        #region ValidarConsultarGTIN
        /// <summary>
        /// Returns true when the input must be rejected. Only the length is checked, not that the
        /// characters are digits: 8, 12, 13 and 14 pass. A 10-character code is below 12 and not 8,
        /// so it is rejected, and so is an empty one.
        /// </summary>
        private bool ValidarConsultarGTIN(ref string msgResultado, string versao, string GTIN)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeConsultarGTIN: parâmetro 'versão' é obrigatório.";
                return true;
            }
            if ((GTIN.Length < 12 || GTIN.Length > 14) && GTIN.Length != 8)
            {
                msgResultado = "NFeConsultarGTIN: o código GTIN está em branco ou não é válido. O código é formado por 8, 12, 13 ou 14 digitos.";
                return true;
            }

            return false;
        }
        #endregion
    }
}
