/*
 * Sends a DPS to a REST endpoint and collects the national NFS-e it returns. EnviarXMLDPSRest
 * checks the license against the CPF or CNPJ read from the file, along with the certificate and
 * paths, and rejects files that are already signed. It then adds xsi/xsd declarations to the DPS
 * root, signs infDPS, overwrites the input with the signed XML, and posts it GZip-compressed and
 * Base64-encoded in a JSON body. The first lot of the ResultadoRequisicao reply supplies the keys
 * and date. The NFS-e is decompressed and saved only on "SUCESSO", and the whole reply is
 * serialized into retornoXMLWS. ValidarEnviarXMLDPSRest returns true when a check fails.
 */
using Garlerex.Servicos.NFSe.ABRASF2_03;
using Garlerex.Util;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using Util;

namespace NFSe_DLL.Servicos.NFSe.NFB
{
    internal class EnviaXMLDPS
    {

        /// <summary>
        /// Returns true only when the first lot's statusProcessamento is "SUCESSO". Failure codes
        /// are -5 for path or input checks, -4 for an already signed file, -7 for a rejected lot,
        /// and -9999 for an exception during the send or while reading the reply.
        /// </summary>
        internal bool EnviarXMLDPSRest(
          string cdMunicipio,
          string pathXmlEnvio,
          string certificado,
          int tpAmbiente,
          string DirGravaXML,
          string licencaDll,
          string versaoDados,
          out string msgDados,
          out string msgResultado,
          out int cdResultado,
          out string XMLNFSe,
          out bool salvouXML,
          out string retornoXMLWS,
          out string chDPS,
          out string chNFSe,
          out string dhProcessamento,
          out string codAutenticidade,
          string proxy,
          string usuarioProxy,
          string senhaProxy)
        {
            salvouXML = false;
            msgResultado = string.Empty;
            msgDados = string.Empty;
            retornoXMLWS = string.Empty;
            XMLNFSe = string.Empty;
            chDPS = string.Empty;
            chNFSe = string.Empty;
            dhProcessamento = string.Empty;
            codAutenticidade = string.Empty;

            cdResultado = 0;
            pathXmlEnvio = pathXmlEnvio.Trim();
            certificado = certificado.Trim();
            DirGravaXML = DirGravaXML.Trim();
            proxy = proxy.Trim();

            // These path checks come before the validator because the file must be read to find
            // the provider's document for the license check.
            if (string.IsNullOrEmpty(pathXmlEnvio))
            {
                msgResultado = "Erro: o caminho do arquivo de envio é obrigatório. Verifique a chamada da função.";
                cdResultado = -5;
                return false;
            }
            if (!File.Exists(pathXmlEnvio))
            {
                msgResultado = "Erro: o arquivo de envio, " + pathXmlEnvio + ", não foi localizado. Verifique se o caminho é válido!";
                cdResultado = -5;
                return false;
            }

            string value = File.ReadAllText(pathXmlEnvio);
            // The CNPJ under prest is used, falling back to the CPF. The same string feeds both
            // the license check and the validator's 11-or-14 length check.
            string cnpjPrest = Garlerex.Util.ManipulaXML.BuscaConteudoTag(value, "CNPJ", "prest");
            if (cnpjPrest == string.Empty)
                cnpjPrest = Garlerex.Util.ManipulaXML.BuscaConteudoTag(value, "CPF", "prest");

            if (!ValidaLicenca.ValidarLicenca(licencaDll, tpAmbiente, ValidaLicenca.Produto.NFSeLibrary, out msgResultado, out cdResultado, true, cnpjPrest))
                return false;

            // Only the ref argument can change certificado here, since the returned certificate
            // itself is not kept.
            if (string.IsNullOrEmpty(certificado))
            {
                X509Certificate2 cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cdResultado, ref certificado);

                if (cdResultado == -1)
                    return false;
            }

            if (ValidarEnviarXMLDPSRest(cnpjPrest, pathXmlEnvio, tpAmbiente, DirGravaXML, out msgResultado))
            {
                cdResultado = -5;
                return false;
            }

            if (value.Contains("Signature"))
            {
                cdResultado = -4;
                msgResultado = "O arquivo XML está assinado. Favor gerar novamente o XML antes de realizar o envio";
                return false;
            }

            // Adds the xsi and xsd declarations only when the root is written exactly as shown,
            // and leaves any other form unchanged. This happens before signing, so the signature
            // covers the declarations.
            value = value.Replace(@"<DPS xmlns=""http://www.sped.fazenda.gov.br/nfse""", @"<DPS xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns=""http://www.sped.fazenda.gov.br/nfse""");

            //Assina XML
            var objAssinaDoc = new Assinatura();
            // Signs the infDPS element, referenced through its Id attribute.
            value = objAssinaDoc.Assinar(value, "infDPS", "Id", certificado, out cdResultado, out msgResultado);
            if (cdResultado != 0)
            {
                return false;
            }

            // The signed XML overwrites pathXmlEnvio before the send. A failed write returns false
            // with the write's message.
            if (!Util.ManipulaArquivo.gravarArquivo(out msgResultado, value, pathXmlEnvio))
            {
                return false;
            }

            var xmlGZipB64 = new Garlerex.Util.CompactaGZip64Bits();
            string xmlCompGZip64B = xmlGZipB64.CompactarGZip64Bits(value);
            // The JSON body carries a single-element loteXmlGZipB64 array holding the compressed,
            // encoded signed XML.
            msgDados = "{ \"loteXmlGZipB64\" : [\"" + xmlCompGZip64B + "\"] }";

            try
            {
                string endpoint = string.Empty;

                // An endpoint is set only for this municipality with tpAmbiente 1 or 2. For every
                // other cdMunicipio the request is built with an empty endpoint.
                if (cdMunicipio == "3550407") // São Pedro
                {
                    if (tpAmbiente == 1)
                        endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSSaoPedroSPProd_NotaNacional;
                    else if (tpAmbiente == 2)
                        endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSSaoPedroSP_NotaNacional;
                }

                var requisicao = new Garlerex.Servicos.NFSe.ABRASF2_03.Requisicao();

                // The certificate is fetched from the store again for the request. Its out values
                // are assigned first and then overwritten by the request's own cdResultado and
                // msgResultado.
                var _respNFSe = requisicao.SendRequestRestSinc<ResultadoRequisicao>(
                             endpoint,
                             msgDados,
                             Garlerex.Servicos.NFSe.ABRASF2_03.Requisicao.verbo.Post,
                             proxy,
                             usuarioProxy,
                             senhaProxy,
                             PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cdResultado, ref certificado),
                             out cdResultado,
                             out msgResultado);

                var xmlDeGZipB64 = new Garlerex.Util.DecompactaGZip64Bits();

                // Only the first lot is read. The NFS-e is decompressed and saved only when it has
                // XML content and the status is "SUCESSO".
                if (!string.IsNullOrEmpty(_respNFSe.lote.FirstOrDefault().xmlGZipB64) && _respNFSe.lote.FirstOrDefault().statusProcessamento == "SUCESSO")
                {
                    XMLNFSe = xmlDeGZipB64.DecompactarGZip64Bits(_respNFSe.lote.FirstOrDefault().xmlGZipB64);
                    // The NFS-e is saved as the access key followed by "-NFSe.xml" in DirGravaXML.
                    // The signed input is then rewritten; salvouXML keeps the NFS-e save result.
                    salvouXML = Util.ManipulaArquivo.gravarArquivo(out msgResultado, XMLNFSe, DirGravaXML + @"\" + _respNFSe.lote.FirstOrDefault().chaveAcesso + "-NFSe.xml");

                    cdResultado = 0;
                    msgResultado = "Web service consumido com sucesso.";

                    Util.ManipulaArquivo.gravarArquivo(out msgResultado, value, pathXmlEnvio);
                }

                // The keys, date and authenticity code are copied even for a non-success status,
                // so the caller can still see the lot's identifiers.
                chDPS = _respNFSe.lote.FirstOrDefault().id;
                chNFSe = _respNFSe.lote.FirstOrDefault().chaveAcesso;
                dhProcessamento = _respNFSe.dataHoraProcessamento;
                codAutenticidade = _respNFSe.lote.FirstOrDefault().codAutenticidade;

                // Serializing through the UTF-8 writer makes retornoXMLWS declare UTF-8 encoding.
                XmlSerializer serializer = new XmlSerializer(typeof(ResultadoRequisicao));

                using (StringWriterUtf8 writer = new Garlerex.Util.StringWriterUtf8())
                {
                    serializer.Serialize(writer, _respNFSe);

                    retornoXMLWS = writer.ToString();
                }

                if (_respNFSe.lote.FirstOrDefault().statusProcessamento != "SUCESSO")
                {
                    cdResultado = -7;
                    msgResultado = "Erro ao processar a solicitação. Verifiquei o parâmetro de erros.";
                    return false;
                }
                else
                {
                    cdResultado = 0;
                    msgResultado = "Web service consumido com sucesso.";
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends with -9999 and the exception message. Out values that were
                // already assigned keep what they had.
                cdResultado = -9999;
                msgResultado = ex.Message;
            }

            return false;

        }


        /// <summary>
        /// Returns true when a check fails, with the reason in msgResultado. The checks run in
        /// order: input path, input file, output path, the parent directory of the output path,
        /// document length, environment.
        /// </summary>
        private bool ValidarEnviarXMLDPSRest(
                      string cnpjCpf,
                      string pathXmlEnvio,
                      int tpAmb,
                      string pathGravaXML,
                      out string msgResultado)
        {

            msgResultado = string.Empty;

            if (string.IsNullOrEmpty(pathXmlEnvio))
            {
                msgResultado = "Erro: o caminho do arquivo de envio é obrigatório. Verifique a chamada da função.";
                return true;
            }

            if (!File.Exists(pathXmlEnvio))
            {
                msgResultado = "Erro: o arquivo de envio, " + pathXmlEnvio + ", não foi localizado. Verifique se o caminho é válido!";
                return true;
            }

            if (string.IsNullOrEmpty(pathGravaXML))
            {
                msgResultado = "Erro: é obrigatório informar o caminho do arquivo de resposta.";
                return true;
            }
            // The parent of pathGravaXML must exist, not pathGravaXML itself. For example, a path
            // "a\b" only requires "a".
            if (!Directory.Exists(Path.GetDirectoryName(pathGravaXML)))
            {
                msgResultado = "Erro: o caminho, " + pathGravaXML + ", informado é inválido. Verifique o caminho informado!";
                return true;
            }

            // Only the length is checked: 11 characters for a CPF or 14 for a CNPJ. The digits
            // themselves are not validated.
            if (cnpjCpf.Length != 11 && cnpjCpf.Length != 14)
            {
                msgResultado = "Erro: o CNPJ/CPF informado não é válido: (" + cnpjCpf + ")!";
                return true;
            }

            if (tpAmb != 1 && tpAmb != 2)
            {
                msgResultado = "Erro: ao obter o tipo do ambiente: (" + tpAmb.ToString() + ")!";
                return true;
            }

            return false;
        }
    }
}
