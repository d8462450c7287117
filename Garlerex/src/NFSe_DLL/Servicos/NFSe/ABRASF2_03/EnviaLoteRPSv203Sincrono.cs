/*
 * Sends an RPS batch synchronously and turns the service reply into out values.
 * EnviarLoteRPSv203Sincrono runs the whole flow: license and path checks, reading the unsigned XML
 * from pathEntr, renaming the batch root to its synchronous form, signing it the way cdMunic
 * selects, schema validation by versao and cdMunic, then the call to
 * Servicos.NFSerecepcaoRpsSincrono. ValidaEnviaLoteRPSv203SSincrono runs before any file is read,
 * and TrataRetornoEnviaLoteRPSv203SSincrono parses the reply after the send. Every out value is
 * reset to empty or zero at entry, so an early false return leaves the values of later steps
 * blank.
 */
using Garlerex.Util;
using Garlerex.Servicos.NFSe.ABRASF2_03;
using Garlerex.Servicos.Shared;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace NFSe_DLL.Servicos.NFSe.ABRASF2_03
{
    class EnviaLoteRPSv203Sincrono
    {

        /// <summary>
        /// Returns false when setup, validation, signing, schema checking, the send or the
        /// return-file write fails, with cdResult and msgResult coming from the step that failed.
        /// Returns true once a reply has been parsed; the caller must then read cdResult, which is
        /// 0 for success and -7 otherwise.
        /// </summary>
        internal bool EnviarLoteRPSv203Sincrono(
            string cdMunic, 
            string certif,        
            int amb, 
            string versao, 
            string pathEntr, 
            out string msgDados, 
            out int cdResult, 
            out string msgResult, 
            string CNPJPrest, 
            out string nrNFSe, 
            out string dtReceb, 
            out string prot, 
            out string lsNFSe, 
            out string lsMsgRet, 
            out string lsMsgAlertaRet,
            out string lsMsgRetLote,
            out string retSoapEnviada, 
            out string retSoapReceb, 
            out int cdGrav,
            string px, 
            string usu, 
            string pw, 
            string licenc, 
            string pathRet = "")
        
        {
            cdResult = 0;
            cdGrav = 0;

            dtReceb = "";
            lsMsgRet = "";
            msgResult = "";
            nrNFSe = "";
            prot = "";
            msgDados = "";
            lsNFSe = "";
            lsMsgAlertaRet = "";
            lsMsgRetLote = "";
            retSoapEnviada = "";
            retSoapReceb = "";

            // Trim is called directly on these arguments, so a null pathEntr, licenc, certif or
            // versao throws here instead of producing an error code.
            pathEntr = pathEntr.Trim();
            licenc = licenc.Trim();
            certif = certif.Trim();
            versao = versao.Trim();
            CNPJPrest = TrataDados.TratarCNPJCPF(CNPJPrest);

            // With no certificate given, one is taken from the store. Its Subject becomes certif,
            // which is used for both signing and sending. A cdResult of -1 from the store lookup
            // aborts.
            if (string.IsNullOrEmpty(certif))
            {
                X509Certificate2 cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResult, out cdResult, ref certif);
                if (cdResult == -1)
                {
                    return false;
                }
                certif = cert.Subject;
            }

            // The license is checked against the cleaned CNPJ, and its failure message gets the
            // function-name prefix.
            if (!ValidaLicenca.ValidarLicenca(licenc, amb, ValidaLicenca.Produto.NFSeLibrary, out msgResult, out cdResult, true, CNPJPrest))
            {
                msgResult = "NFSeEnviaLoteRPSSincrono_V2:  " + msgResult;
                return false;
            }

            bool vRetorno;
            // The helper returns true when a check fails, so true here means abort. msgResult
            // holds the reason, while cdResult keeps the value left by the license check.
            vRetorno = ValidaEnviaLoteRPSv203SSincrono("NFSeEnviaLoteRPSSincrono_V2: ", pathEntr, amb, ref msgResult, pathRet);
            if (vRetorno)
            {
                return false;
            }

            // The file is read as UTF-8. Any occurrence of the text "Signature", even inside data,
            // is treated as an already signed file and rejected with -4.
            msgDados = System.IO.File.ReadAllText(pathEntr, Encoding.UTF8);
            if (msgDados.Contains("Signature"))
            {
                cdResult = -4;
                msgResult = "O arquivo XML está assinado. Favor gerar novamente o XML antes de realizar o envio";
                return false;
            }

            // The root EnviarLoteRpsEnvio is renamed to EnviarLoteRpsSincronoEnvio, both with and
            // without the ns4 prefix, and the batch namespace URI is switched to the synchronous
            // one. This is plain text replacement, so every match in the file changes.
            msgDados = msgDados.Replace("<EnviarLoteRpsEnvio", "<EnviarLoteRpsSincronoEnvio").Replace("</EnviarLoteRpsEnvio>", "</EnviarLoteRpsSincronoEnvio>");
            msgDados = msgDados.Replace("<ns4:EnviarLoteRpsEnvio", "<ns4:EnviarLoteRpsSincronoEnvio").Replace("</ns4:EnviarLoteRpsEnvio>", "</ns4:EnviarLoteRpsSincronoEnvio>").Replace("http://www.giss.com.br/enviar-lote-rps-envio-v2_04.xsd", "http://www.giss.com.br/enviar-lote-rps-sincrono-envio-v2_04.xsd");

            var objAssinaXML = new Garlerex.Servicos.Shared.AssinaXML();

            // The XDocument is loaded once from the unsigned text, so both Ids are read before
            // signing. Each signing call, however, receives the msgDados returned by the previous
            // one. The declaration is signed first (tipos namespace) and LoteRps second
            // (synchronous batch namespace). An element or Id that is missing simply skips that
            // signature.
            if (cdMunic == "3525904")
            {
                TextReader txtr = new StringReader(msgDados);
                XDocument xDocumento = XDocument.Load(txtr);
                XNamespace ns = "http://www.giss.com.br/tipos-v2_04.xsd";
                XElement infDeclaracaoPrestacaoXml = xDocumento.Descendants(ns + "InfDeclaracaoPrestacaoServico").FirstOrDefault();
                string Id = infDeclaracaoPrestacaoXml?.Attribute("Id")?.Value;

                if (!string.IsNullOrEmpty(Id))
                {
                    msgDados = objAssinaXML.AssinarURINoEspecifico(msgDados, Id, certif, "InfDeclaracaoPrestacaoServico", out cdResult, out msgResult);
                    if (cdResult != 0)
                    {
                        return false;
                    }
                }

                XNamespace ns2 = "http://www.giss.com.br/enviar-lote-rps-sincrono-envio-v2_04.xsd";
                XElement loteRpsXml = xDocumento.Descendants(ns2 + "LoteRps").FirstOrDefault();
                Id = loteRpsXml?.Attribute("Id")?.Value;

                if (!string.IsNullOrEmpty(Id))
                {
                    msgDados = objAssinaXML.AssinarURINoEspecifico(msgDados, Id, certif, "", out cdResult, out msgResult);
                    if (cdResult != 0)
                    {
                        return false;
                    }
                }
            }
            else if (cdMunic == "3533403")
            {
                // Uses the same two-step signing as above, but both InfDeclaracaoPrestacaoServico
                // and LoteRps are looked up in the ABRASF namespace.
                TextReader txtr = new StringReader(msgDados);
                XDocument xDocumento = XDocument.Load(txtr);
                XNamespace ns = "http://www.abrasf.org.br/nfse.xsd";
                XElement infDeclaracaoPrestacaoXml = xDocumento.Descendants(ns + "InfDeclaracaoPrestacaoServico").FirstOrDefault();
                string Id = infDeclaracaoPrestacaoXml?.Attribute("Id")?.Value;

                if (!string.IsNullOrEmpty(Id))
                {
                    msgDados = objAssinaXML.AssinarURINoEspecifico(msgDados, Id, certif, "InfDeclaracaoPrestacaoServico", out cdResult, out msgResult);
                    if (cdResult != 0)
                    {
                        return false;
                    }
                }

                XElement loteRpsXml = xDocumento.Descendants(ns + "LoteRps").FirstOrDefault();
                Id = loteRpsXml?.Attribute("Id")?.Value;

                if (!string.IsNullOrEmpty(Id))
                {
                    msgDados = objAssinaXML.AssinarURINoEspecifico(msgDados, Id, certif, "", out cdResult, out msgResult);
                    if (cdResult != 0)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // For any other municipality, a signature is added after
                // InfDeclaracaoPrestacaoServico. AssinarURINoEspecifico then signs again with an
                // empty Id and an empty element name.
                msgDados = objAssinaXML.AssinarXMLAddAposElemento(msgDados, "InfDeclaracaoPrestacaoServico", certif, out cdResult, out msgResult);
                if (cdResult != 0)
                {
                    return false;
                }

                msgDados = objAssinaXML.AssinarURINoEspecifico(msgDados, "", certif, "", out cdResult, out msgResult);
                if (cdResult != 0)
                {
                    return false;
                }
            }

            // Schema validation uses the ABRASF namespace unless versao is 2.04 and cdMunic is
            // 3525904. Schema paths are built under the application base directory with backslash
            // separators.
            string strNS = "http://www.abrasf.org.br/nfse.xsd";
            string arqSchema = string.Empty;
            string aux = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory).ToString();
            // versao "2.03" maps to one schema file, and "2.04" maps to one of three files chosen
            // by cdMunic. Any other value fails with -12, but only after signing has already run.
            switch (versao)
            {
                case "2.03":
                    arqSchema = aux + @"\NFSe_Util\NFSe_Schemas\2.03\nfse_v2-03-2016.xsd";
                    break;
                case "2.04":
                    if (cdMunic == "3525904")
                    {
                        arqSchema = aux + @"\NFSe_Util\NFSe_Schemas\2.04\Giss\enviar-lote-rps-sincrono-envio-v2_04.xsd";
                        strNS = "http://www.giss.com.br/enviar-lote-rps-sincrono-envio-v2_04.xsd";
                        break;
                    }
                    else if (cdMunic == "3530805" || cdMunic == "3522604")
                    {
                        arqSchema = aux + @"\NFSe_Util\NFSe_Schemas\2.04\MogiMirim\schema_2.04_MogiMirim.xsd";
                        break;
                    }
                    else
                    {
                        arqSchema = aux + @"\NFSe_Util\NFSe_Schemas\2.04\v2.04_Padrao.xsd";
                        break;
                    }

                default:
                    cdResult = -12;
                    msgResult = "Erro, versão informada não suportada.";
                    return false;
            }

            // On a schema failure, the validator's own message and code are returned.
            if (!ManipulaXML.ValidaXMLSchema(arqSchema, strNS, msgDados, out msgResult, out cdResult))
                return false;

            var servicos = new Garlerex.Servicos.NFSe.ABRASF2_03.Servicos();
            // retSoapEnviada receives the SOAP text that was sent. An empty reply returns false
            // with whatever cdResult and msgResult the service call set.
            retSoapReceb = servicos.NFSerecepcaoRpsSincrono(cdMunic, msgDados, out msgResult, out cdResult, out retSoapEnviada, versao, amb, px, usu, pw, certif);
            
            var lsMsgRetorno_ = string.Empty;
            string caminhoArquivoGravado = string.Empty;
            if (string.IsNullOrEmpty(retSoapReceb))
                return false;

            // This returns the response with the envelope removed, or the raw reply when no known
            // wrapper was found. That string is what gets written to pathRet.
            lsMsgRetorno_ = TrataRetornoEnviaLoteRPSv203SSincrono(retSoapReceb, out lsNFSe, out lsMsgAlertaRet, out lsMsgRet, out lsMsgRetLote, out dtReceb, out prot, out nrNFSe);

            // Only an explicitly given pathRet is written. A failed write sets cdGrav to -2 and
            // returns false, even though the service has already answered.
            if (!string.IsNullOrEmpty(pathRet))
            {
                if (!ManipulaArquivos.GravarArquivo(out caminhoArquivoGravado, lsMsgRetorno_, pathRet))
                {
                    cdGrav = -2;
                    return false;
                }
            }

            // When an NFS-e came back, the signed XML overwrites the input file, and the write
            // result is not checked. prot and nrNFSe are then replaced by CodigoVerificacao and
            // Numero from InfNfse. Before this point, nrNFSe holds NumeroLote from the parser.
            if (lsNFSe != "")
            {
                cdResult = 5000;
                msgResult = "NFSe gerada com sucesso.";

                ManipulaArquivos.GravarArquivo(out caminhoArquivoGravado, msgDados, pathEntr);

                prot = ManipulaXML.BuscaConteudoTag(lsNFSe, "CodigoVerificacao", "InfNfse");
                nrNFSe = ManipulaXML.BuscaConteudoTag(lsNFSe, "Numero", "InfNfse");
            }

            // This decision overrides the 5000 set above. Success is 0 when a receipt date or a
            // verification code exists and either an invoice was returned or no return message
            // came back, and -7 otherwise.
            if ((lsNFSe != "" || string.IsNullOrEmpty(lsMsgRetLote)) && (!string.IsNullOrEmpty(dtReceb) || !string.IsNullOrEmpty(prot)))
            {
                cdResult = 0;
                msgResult = "NFS-e emitida com sucesso.";
            }
            else
            {
                cdResult = -7;
                msgResult = "Erro ao processar a solicitação.";
            }

            // Reached after every parsed reply, so true only means a response was handled;
            // cdResult carries the outcome.
            return true;
            
        } 

        /// <summary>
        /// Returns true when a check fails, with msgResultado set to NOME_FUNCAO plus the reason,
        /// and false when all checks pass. The checks run in this order: input path given, input
        /// file exists, return directory exists, environment is 1 or 2. For example, tpAmbiente 3
        /// passes the path checks and then fails on the environment check.
        /// </summary>
        private bool ValidaEnviaLoteRPSv203SSincrono(string NOME_FUNCAO, string arquivoEntrada, int tpAmbiente, ref string msgResultado, string pathArqRetorno)
        {
            if (string.IsNullOrEmpty(arquivoEntrada))
            {
                msgResultado = NOME_FUNCAO + "o caminho do arquivo de entrada é obrigatório. Verifique a chamada da função.";
                return true;
            }
            else
            {
                if (!File.Exists(arquivoEntrada))
                {
                    msgResultado = NOME_FUNCAO + "arquivo de entrada, " + arquivoEntrada + ", não foi localizado. Verifique se o caminho é válido!";
                    return true;
                }
            }

            // Only the directory part of pathArqRetorno must already exist, because the file
            // itself is created later by GravarArquivo.
            if (!string.IsNullOrEmpty(pathArqRetorno) && !Directory.Exists(Path.GetDirectoryName(pathArqRetorno)))
            {
                msgResultado = NOME_FUNCAO + "local informado, " + pathArqRetorno + ", não é válido. Verifique se o caminho é válido!";
                return true;
            }

            if (tpAmbiente > 2 || tpAmbiente < 1)
            {
                msgResultado = NOME_FUNCAO + "parâmetro \"iTpAmbiente\" não é inválido (" + tpAmbiente.ToString() + ").";
                return true;
            }

            return false;
        }

        /// <summary>
        /// Strips the SOAP envelope by trying the EnviarLoteRpsSincronoResult wrapper first and
        /// RecepcionarLoteRpsSincronoResponse second. If the reply has no "Envelope" text, or
        /// neither wrapper is found, it is returned unchanged and all outs stay empty. Otherwise
        /// NumeroLote, DataRecebimento and Protocolo are read under EnviarLoteRpsSincronoResposta,
        /// and the NFS-e and message lists are built from the document.
        /// </summary>
        private string TrataRetornoEnviaLoteRPSv203SSincrono(string XMLret, out string listaNFSe, out string msgAlertaRetorno, out string listaMsgRetorno, out string listaMSgRetornoLote, out string dtRecebimento, out string protocolo, out string nrLote)
        {
            listaNFSe = string.Empty;
            msgAlertaRetorno = string.Empty;
            listaMsgRetorno = string.Empty;
            listaMSgRetornoLote = string.Empty;
            dtRecebimento = string.Empty;
            protocolo = string.Empty;
            nrLote = string.Empty;

            string aux_ = string.Empty;
            if (XMLret.IndexOf("Envelope") > -1)
            {
                aux_ = ManipulaXML.RemoveEnvelope(XMLret, "EnviarLoteRpsSincronoResult");

                if (aux_ == string.Empty)
                    aux_ = ManipulaXML.RemoveEnvelope(XMLret, "RecepcionarLoteRpsSincronoResponse");
            }
            if (string.IsNullOrEmpty(aux_))
            {
                return XMLret;
            }

            XMLret = aux_;
            var vAux = new StringBuilder();
            
            nrLote = ManipulaXML.BuscaConteudoTag(XMLret, "NumeroLote", "EnviarLoteRpsSincronoResposta");
            dtRecebimento = ManipulaXML.BuscaConteudoTag(XMLret, "DataRecebimento", "EnviarLoteRpsSincronoResposta");
            protocolo = ManipulaXML.BuscaConteudoTag(XMLret, "Protocolo", "EnviarLoteRpsSincronoResposta");

            var objXMLDoc = new XmlDocument();
            objXMLDoc.LoadXml(XMLret);

            XmlNodeList objLista = objXMLDoc.GetElementsByTagName("CompNfse");
            vAux.Clear();

            // A "|" follows each CompNfse only when there is more than one. Two notes A and B give
            // "A|B|", while a single note gives "A" with no separator.
            foreach (XmlElement xmlNota in objLista)
            {
                vAux.Append(xmlNota.InnerXml);
                if (objLista.Count > 1)
                    vAux.Append("|");
            }
            listaNFSe = vAux.ToString();

            objLista = null;
            objLista = objXMLDoc.GetElementsByTagName("MensagemRetorno");
            vAux.Clear();

            // Each MensagemRetorno becomes "Codigo|Mensagem". One message gives "c1|m1", and two
            // give "c1|m1|c2|m2|".
            foreach (XmlElement xmlNota in objLista)
            {
                vAux.Append(ManipulaXML.BuscaConteudoTag(xmlNota.OuterXml, "Codigo", "MensagemRetorno") + "|" + ManipulaXML.BuscaConteudoTag(xmlNota.OuterXml, "Mensagem", "MensagemRetorno"));
                if (objLista.Count > 1)
                    vAux.Append("|");
            }
            listaMSgRetornoLote = vAux.ToString();

            return XMLret;
        }
    }
}
