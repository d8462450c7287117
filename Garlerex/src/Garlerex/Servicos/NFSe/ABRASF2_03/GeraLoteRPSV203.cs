/*
 * Builds an ABRASF 2.02/2.03 EnviarLoteRpsEnvio from a file of RPS declarations, signs it and
 * writes it to disk. It validates the arguments first, opens the certificate once to reject a bad
 * name early and to report its Subject, then copies every top-level Rps into a LoteRps that takes
 * its CpfCnpj and InscricaoMunicipal from the first Prestador found. Assinatura.Assinar runs
 * twice, on every InfDeclaracaoPrestacaoServico first and then on LoteRps, each time looking the
 * certificate up again by name. Generation and file-writing results are reported separately
 * through cStat and cStatGravacao.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Garlerex.Util;

namespace Garlerex.Servicos.NFSe.ABRASF2_03
{
    class GeraLoteRPSV203
    {
        /// <summary>
        /// Monta o EnviarLoteRpsEnvio (LoteRps ABRASF 2.02/2.03) com os elementos Rps do arquivo XML de RPS,
        /// assina cada InfDeclaracaoPrestacaoServico e o LoteRps (atributo Id) e grava em pathArquivoXML.
        /// cStat: 0 gerado, -1 erro. nomeCertificado volta com o Subject do certificado usado.
        /// </summary>
        internal bool GerarLoteRPSV203(string codMunicipio, string pathArquivoXMLRPS, string provedor, ref string nomeCertificado, string pathArquivoXML, string lote, out string retXMLgerado, out string msgResultado, out int cStat, out string msgResulGravacao, out int cStatGravacao, string versaoXml)
        {
            const string NOME_FUNCAO = "NFSeGerarLoteRPSV203: ";
            retXMLgerado = "";
            msgResultado = "";
            msgResulGravacao = "";
            cStatGravacao = 0;
            // cStat stays -1 on every early return and becomes 0 only once both signatures
            // succeed.
            cStat = -1;
            // Null arguments are turned into "" so the checks below report them as invalid values
            // instead of throwing.
            codMunicipio = (codMunicipio ?? "").Trim();
            pathArquivoXMLRPS = (pathArquivoXMLRPS ?? "").Trim();
            pathArquivoXML = (pathArquivoXML ?? "").Trim();
            lote = (lote ?? "").Trim();
            versaoXml = (versaoXml ?? "").Trim();
            nomeCertificado = (nomeCertificado ?? "").Trim();

            if (!Regex.IsMatch(codMunicipio, @"^\d{7}$"))
                msgResultado = "código IBGE do município não é válido (" + codMunicipio + ").";
            else if (!File.Exists(pathArquivoXMLRPS))
                msgResultado = "arquivo do RPS '" + pathArquivoXMLRPS + "' não foi localizado.";
            else if (!string.IsNullOrEmpty(provedor) && provedor.Trim() != "Padrao")
                msgResultado = "provedor '" + provedor + "' não é suportado; use vazio ou \"Padrao\" (ABRASF 2.02).";
            else if (versaoXml != "2.02" && versaoXml != "2.03")
                msgResultado = "versão do XML não suportada (" + versaoXml + "); use 2.02 ou 2.03.";
            else if (!Regex.IsMatch(lote, @"^[1-9]\d{0,14}$"))
                msgResultado = "número do lote não é válido (" + lote + ").";
            else if (string.IsNullOrEmpty(pathArquivoXML) || !Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(pathArquivoXML))))
                msgResultado = "local do arquivo de saída não é válido (" + pathArquivoXML + ").";
            if (msgResultado != "")
            {
                msgResultado = NOME_FUNCAO + msgResultado;
                return false;
            }

            // O nome original (ARQUIVO|pfx|senha ou Subject) é o que a assinatura usa; o chamador recebe o Subject.
            string certAssinatura = nomeCertificado;
            int cod;
            X509Certificate2 cert = null;
            // The lookup takes certAssinatura by ref; an exception from it is turned into a
            // message, and the null check below handles both kinds of failure.
            try { cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cod, ref certAssinatura); }
            catch (System.Exception ex) { msgResultado = "erro ao abrir o certificado digital. " + ex.Message; }
            if (cert == null)
            {
                msgResultado = NOME_FUNCAO + msgResultado;
                return false;
            }
            // When the caller named a certificate, that exact string is restored for signing,
            // whatever the lookup wrote back.
            if (nomeCertificado != "") certAssinatura = nomeCertificado; // vazio: vale o escolhido na tela do repositório

            XmlDocument rps = new XmlDocument();
            try { rps.Load(pathArquivoXMLRPS); }
            catch (XmlException ex)
            {
                msgResultado = NOME_FUNCAO + "XML do RPS inválido. " + ex.Message;
                return false;
            }
            // Rps = tcDeclaracaoPrestacaoServico (o Rps interno, de IdentificacaoRps, fica dentro de InfDeclaracaoPrestacaoServico).
            XmlNodeList listaRps = rps.SelectNodes("//*[local-name()='Rps'][*[local-name()='InfDeclaracaoPrestacaoServico']]");
            // Only the first InfDeclaracaoPrestacaoServico's Prestador is read, so its CpfCnpj and
            // IM identify the whole lote.
            XmlNode prestador = rps.SelectSingleNode("//*[local-name()='InfDeclaracaoPrestacaoServico']/*[local-name()='Prestador']");
            // Takes the first child element of CpfCnpj, whether Cnpj or Cpf; its name is reused as
            // is when the lote is built.
            XmlNode cpfCnpj = prestador?.SelectSingleNode("*[local-name()='CpfCnpj']/*");
            if (listaRps.Count == 0 || cpfCnpj == null)
            {
                msgResultado = NOME_FUNCAO + "o arquivo não contém Rps com Prestador/CpfCnpj.";
                return false;
            }
            // An absent or empty InscricaoMunicipal is left out of the lote.
            string im = prestador.SelectSingleNode("*[local-name()='InscricaoMunicipal']")?.InnerText ?? "";

            StringBuilder xml = new StringBuilder("<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">");
            // The Id joins "lote" and the number, e.g. lote "42" gives Id="lote42", which the
            // second signature references as "#lote42".
            xml.Append("<LoteRps Id=\"lote" + lote + "\" versao=\"" + versaoXml + "\"><NumeroLote>" + lote + "</NumeroLote>");
            xml.Append("<CpfCnpj><" + cpfCnpj.LocalName + ">" + cpfCnpj.InnerText + "</" + cpfCnpj.LocalName + "></CpfCnpj>");
            if (im != "") xml.Append("<InscricaoMunicipal>" + im + "</InscricaoMunicipal>");
            xml.Append("<QuantidadeRps>" + listaRps.Count + "</QuantidadeRps><ListaRps>");
            foreach (XmlNode r in listaRps)
                xml.Append(r.OuterXml);
            xml.Append("</ListaRps></LoteRps></EnviarLoteRpsEnvio>");

            // Rps sem namespace próprio herdam o da ABRASF.
            Assinatura assinatura = new Assinatura();
            // The RPS are signed first, so their Signature elements already sit inside LoteRps
            // when the lote's own digest is computed.
            string xmlLote = assinatura.Assinar(xml.ToString(), "InfDeclaracaoPrestacaoServico", "Id", certAssinatura, out cod, out msgResultado);
            if (cod == 0)
                xmlLote = assinatura.Assinar(xmlLote, "LoteRps", "Id", certAssinatura, out cod, out msgResultado);
            if (cod != 0)
            {
                msgResultado = NOME_FUNCAO + msgResultado;
                return false;
            }

            // The result is recorded before writing, so a write failure returns false with cStat
            // 0, the signed XML in retXMLgerado and cStatGravacao set below.
            retXMLgerado = xmlLote;
            cStat = 0;
            msgResultado = "Lote RPS gerado e assinado com sucesso.";
            nomeCertificado = cert.Subject;

            if (!ManipulaArquivos.GravarArquivo(out msgResulGravacao, xmlLote, pathArquivoXML))
            {
                cStatGravacao = (int)ErrosMessagens.CodigoErros.ErroSalvandoArquivo;
                return false;
            }
            return true;
        }
    }
}
