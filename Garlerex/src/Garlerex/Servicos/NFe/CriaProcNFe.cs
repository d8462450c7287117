/*
 * Builds the processed NF-e XML for a signed NF-e file and writes it to a target path, with the
 * web-service work done by the NFe_Util_2G library. CriarProcNFe trims its inputs and validates
 * both paths. It reads the emitter UF from the signed XML when no WS sigla is given, and fills in
 * the certificate name when it is blank. It then calls CriaProcNFe2G in a loop, stepping through a
 * fixed chain of fallback siglas until one of three accepted status codes returns or the chain
 * runs out, and writes the returned XML only on acceptance. Results travel in out parameters; the
 * boolean is false only for failures before the first service call.
 */
using System;
using Garlerex.Util;

namespace Garlerex.Servicos.NFe
{
    internal class CriaProcNFe
    {
        internal bool CriarProcNFe(string pathXMLNFeAssinado, out string protocolo, out string retCancNFe,
                                                        out int cStat, string nomeCertificado, out string msgResultado,
                                                        out string msgRetGravacao, out int statusGravacao,
                                                        string proxy, string usuario, string senha,
                                                        string pathXMLNFeProcNFe, string siglaWS, out string retXml)
        {

            pathXMLNFeAssinado = pathXMLNFeAssinado.Trim();
            nomeCertificado = nomeCertificado.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            pathXMLNFeProcNFe = pathXMLNFeProcNFe.Trim();
            siglaWS = siglaWS.Trim();

            protocolo = "";
            msgResultado = "";
            retCancNFe = "";
            msgRetGravacao = "";
            retXml = "";
            cStat = 0;
            statusGravacao = 0;
            string msgRetWSAux = "";

            // The validator returns true when a path is invalid, with msgResultado already set, so
            // this branch is the failure path.
            if (ValidarCriarProcNFe(ref msgResultado, pathXMLNFeAssinado, pathXMLNFeProcNFe))
            { return false; }
            else
            {
                //Pega o codigo da UF no XML
                if (string.IsNullOrEmpty(siglaWS))
                {
                    // On failure the error text comes back in place of a UF, with cStat -1, which
                    // is why the returned string is copied into msgResultado.
                    siglaWS = PegaUfXMLEnvio(pathXMLNFeAssinado, out cStat);
                    if (cStat == -1)
                    {
                        msgResultado = siglaWS;
                        return false;
                    }
                }

                // Also covers a UF element that exists but is empty, which PegaUfXMLEnvio reports
                // with cStat 0 and an empty string.
                if (string.IsNullOrEmpty(siglaWS)) //Não pode acontecer!!!!!
                {
                    msgResultado = "NFeCriaProcNFe: não foi possível localizar a UF do emitente no arquivo!";
                    return false;
                }

                string xmlNFeAssinado = System.IO.File.ReadAllText(pathXMLNFeAssinado);
                //Pega nome certificado abastecido a partir da PK do Licenciado
                if (string.IsNullOrEmpty(nomeCertificado))
                {
                    // A result above 5402 ends the call with false; 5402 or below continues with
                    // whatever name was filled in.
                    cStat = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                    if (cStat > 5402) { return false; }
                }

                do
                {
                    retXml = nfe.CriaProcNFe2G(siglaWS, ref xmlNFeAssinado, ref protocolo, ref retCancNFe, ref cStat, nomeCertificado, ref msgResultado, proxy, usuario, senha);

                    // Any status above 6000 other than the three accepted codes returns true at
                    // once, skipping both the fallback chain and file writing; a status of 6000 or
                    // below moves on to the next sigla.
                    if (cStat != 6201 && cStat != 6216 && cStat != 6217 && cStat > 6000)
                    {
                        msgResultado = "NFeCriaProcNFe: Não foi possível verificar a situação da NF-e. Erro:" + msgResultado + ".";
                        return true;
                    }

                    msgRetWSAux = "Erro: " + msgResultado + ".";
                    // Fallback chain: any other sigla goes to SVAN, then SVRS, then SCAN, then
                    // empty, which ends the loop. Starting at SP with every attempt returning 0
                    // gives four calls: SP, SVAN, SVRS, SCAN.
                    if (siglaWS != "SVAN" && siglaWS != "SVRS" && siglaWS != "SCAN")
                    {
                        siglaWS = "SVAN";
                    }
                    else if (siglaWS == "SVAN")
                    {
                        siglaWS = "SVRS";
                    }
                    else if (siglaWS == "SVRS")
                    {
                        siglaWS = "SCAN";
                    }
                    else
                        siglaWS = "";

                } while (cStat != 6201 && cStat != 6216 && cStat != 6217 && siglaWS != "");

                //Gerar XML retorno
                if ((cStat == 6201 || cStat == 6216 || cStat == 6217) && retXml != "")
                {
                    // Only an accepted code with non-empty XML from the last attempt is written.
                    bool gravaStatus = ManipulaArquivos.GravarArquivo(out msgRetGravacao, retXml, pathXMLNFeProcNFe);
                    if (gravaStatus == false)
                    {
                        statusGravacao = -1;
                        // This replaces the text GravarArquivo returned, and the method still
                        // returns true, so statusGravacao -1 is the only failure signal.
                        msgRetGravacao = "Erro ao gravar XML.";
                        return true;
                    }
                }
                else
                {
                    // Reached when the chain runs out or an accepted code brings empty XML; either
                    // way the last attempt's message is reported.
                    msgResultado = msgRetWSAux;
                }

                return true;
            }
        }

        /// <summary>
        /// Returns true when invalid: the signed file's directory must exist and its name must end
        /// in .XML in any letter case, and the output file's directory must exist; neither file is
        /// checked for existence.
        /// </summary>
        private bool ValidarCriarProcNFe(ref string msgResultado, string pathXMLNFeAssinado, string pathXMLNFeProcNFe)
        {
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathXMLNFeAssinado)) ||
                   !pathXMLNFeAssinado.ToUpper().EndsWith(".XML"))
            {
                msgResultado = "NFeCriaProcNFe: local informado no parâmetro sXMLNFeAssinado não é válido (" + pathXMLNFeAssinado + ").";
                return true;
            }

            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathXMLNFeProcNFe)))
            {
                msgResultado = "NFeCriaProcNFe: local informado no parâmetro sArquivoXMLPedido não é válido (" + pathXMLNFeProcNFe + ").";
                return true;
            }

            return false;
        }

        private string PegaUfXMLEnvio(string pathXMLNFeAssinado, out int cStat)
        {
            //Carregar o XML da NFe no objeto XmlDocument
            System.Xml.XmlDocument XMLDocEnv = new System.Xml.XmlDocument();
            XMLDocEnv.Load(pathXMLNFeAssinado);

            //Criar o objeto XPathNavigator para navegar no XML
            System.Xml.XPath.XPathNavigator nav = XMLDocEnv.CreateNavigator();
            nav.MoveToRoot();

            // Takes the first enderEmit in document order within the NF-e namespace; its direct UF
            // child in that namespace supplies the returned text.
            if (nav.MoveToFollowing("enderEmit", "http://www.portalfiscal.inf.br/nfe"))
            {
                if (nav.MoveToChild("UF", "http://www.portalfiscal.inf.br/nfe"))
                {
                    cStat = 0;
                    return nav.InnerXml;
                }
                else
                {
                    cStat = -1;
                    return "NFeCriaProcNFe: Não foi possível localizar a UF do emitente no arquivo!";
                }
            }
            else
            {
                cStat = -1;
                return "NFeCriaProcNFe: Não foi possível localizar a UF do emitente no arquivo!";
            }
        }

        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();
    }
}
