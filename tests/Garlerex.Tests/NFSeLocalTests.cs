/*
 * Runs NFSeDLL and NFSe_Util.Util on jobs that need no server: signing XML, schema validation,
 * building signed RPS lots from fixed-width TXT samples or from RPS XML, certificate lookups,
 * version data, text, XML and base64 helpers, and license refusals. Inputs are built inline or
 * taken from the sample TXT lots in Dados. Comum.LoteTXT sets the municipality in those samples,
 * and the local LoteTXT renumbers their lines. Results are checked by returned codes and text
 * fragments, by verifying XML-DSig or RSA signatures, and by running generated lots back through
 * ValidaXML.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using NFSe_DLL.Dll;
using NFSe_Util;
using Xunit;

namespace Garlerex.Tests
{
    /// <summary>
    /// Trabalhos locais de NFS-e pelo NFSeDLL e pelo NFSe_Util.Util, como o programa cliente os chama: assinatura,
    /// validação por schema, geração de lotes de RPS, certificados, versão, utilitários de texto/XML e a licença.
    /// </summary>
    public class NFSeLocalTests
    {
        /// <summary>
        /// dll is the NFSeDLL interface and nfse the NFSe_Util.Util one. Several tests produce
        /// output with one and validate it with the other.
        /// </summary>
        readonly INFSeDLL dll = new NFSeDLL();
        readonly NFSeLibrary_Interface nfse = new NFSe_Util.Util();

        /// <summary>Lote ABRASF 1.00 de Belo Horizonte com um RPS, com o valor dos serviços informado.</summary>
        static string LoteBH(string valorServicos) =>
            "<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><LoteRps Id=\"lote1\" versao=\"1.00\"><NumeroLote>1</NumeroLote>"
            + "<Cnpj>11222333000181</Cnpj><InscricaoMunicipal>12345678</InscricaoMunicipal><QuantidadeRps>1</QuantidadeRps><ListaRps><Rps>"
            + "<InfRps Id=\"rps1\"><IdentificacaoRps><Numero>1</Numero><Serie>1</Serie><Tipo>1</Tipo></IdentificacaoRps>"
            + "<DataEmissao>2024-05-10T10:30:00</DataEmissao><NaturezaOperacao>1</NaturezaOperacao><OptanteSimplesNacional>2</OptanteSimplesNacional>"
            + "<IncentivadorCultural>2</IncentivadorCultural><Status>1</Status><Servico><Valores><ValorServicos>" + valorServicos + "</ValorServicos>"
            + "<IssRetido>2</IssRetido></Valores><ItemListaServico>01.07</ItemListaServico><Discriminacao>Consultoria</Discriminacao>"
            + "<CodigoMunicipio>3106200</CodigoMunicipio></Servico><Prestador><Cnpj>11222333000181</Cnpj></Prestador><Tomador/></InfRps>"
            + "</Rps></ListaRps></LoteRps></GerarNfseEnvio>";

        /// <summary>Lote TXT com n RPS: a 1ª linha do exemplo, numerada de 1 a n.</summary>
        static string LoteTXT(string arquivo, string cMunicipio, int n)
        {
            // Keeps only the first sample line, after its municipality has been replaced. It then
            // writes n copies whose first 15 characters become the sequence number padded to 15
            // digits, each ending in CRLF. For n = 4 the lines start 000000000000001 through
            // 000000000000004.
            string linha = Comum.LoteTXT(arquivo, cMunicipio).Split('\r')[0];
            StringBuilder lote = new StringBuilder();
            for (int i = 1; i <= n; i++)
                lote.Append(i.ToString("D15")).Append(linha.Substring(15)).Append("\r\n");
            return lote.ToString();
        }

        /// <summary>Confere uma assinatura RSA-SHA1 (base64) do texto ASCII com a chave pública do certificado de teste.</summary>
        static bool ConfereRSA(string texto, string assinatura)
        {
            // Verifies with SHA-1 and PKCS#1 v1.5 padding over the ASCII bytes of texto; the
            // certificate is disposed after each check.
            using (X509Certificate2 cert = new X509Certificate2(Comum.ArquivoPfx, "1234"))
                return cert.GetRSAPublicKey().VerifyData(Encoding.ASCII.GetBytes(texto), Convert.FromBase64String(assinatura), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
        }

        // o NFSeDLL executa um trabalho que não precisa de servidor
        [Fact]
        public void AssinarNFSe_assina_a_tag_e_grava_o_arquivo_assinado()
        {
            string pasta = Comum.NovaPasta(), entrada = Path.Combine(pasta, "rps.xml"), saida = Path.Combine(pasta, "rps-assinado.xml");
            File.WriteAllText(entrada, "<Rps xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><InfRps Id=\"rps7\"><Numero>7</Numero></InfRps></Rps>");

            // InfRps and Id name the element to sign and its Id attribute. The signature must
            // reference "#rps7", the Id value with a leading #, and the out string must equal what
            // was written to saida.
            bool ok = dll.AssinarNFSe(entrada, saida, "InfRps", "Id", Comum.Certificado, out int cStat, out string msg, out string assinado, out _, out int statusGravacao);

            Assert.True(ok && cStat == 5300, msg);
            Assert.Equal(0, statusGravacao);
            Assert.Equal(assinado, File.ReadAllText(saida));
            Assert.True(Comum.AssinaturaConfere(assinado, "#rps7"));
        }

        [Fact]
        public void Assinar_sem_tag_assina_o_documento_inteiro()
        {
            // Empty tag and attribute names sign the whole document. The Signature is appended as
            // the last child of the root, with an empty Reference URI.
            string assinado = nfse.Assinar("<PedidoEnvioLoteRPS xmlns=\"http://www.prefeitura.sp.gov.br/nfe\"><Cabecalho Versao=\"1\" xmlns=\"\"><QtdRPS>1</QtdRPS></Cabecalho></PedidoEnvioLoteRPS>",
                "", "", Comum.Certificado, out int cResultado, out string msg);

            Assert.Equal(5300, cResultado);
            Assert.EndsWith("</Signature></PedidoEnvioLoteRPS>", assinado);
            Assert.True(Comum.AssinaturaConfere(assinado, ""), msg);
        }

        // assinatura do RPS de São Paulo
        [Fact]
        public void CalcRSASP_assina_a_cadeia_do_RPS_com_a_chave_do_certificado()
        {
            // The chain is a fixed string followed by a CNPJ. CalcRSASP returns its RSA signature
            // in base64, and a wrong PFX password yields an empty string.
            string chave = "12345678A    00000000000920240510TNN0000000000100000000000000000000010702" + "11444777000161";

            string assinatura = nfse.CalcRSASP(chave, Comum.Certificado);

            Assert.True(ConfereRSA(chave, assinatura));
            Assert.Equal("", nfse.CalcRSASP(chave, "ARQUIVO|" + Comum.ArquivoPfx + "|senha-errada"));
        }

        [Fact]
        public void ValidarXML_aceita_o_lote_do_schema_e_conta_os_erros()
        {
            string pasta = Comum.NovaPasta(), valido = Path.Combine(pasta, "lote.xml"), invalido = Path.Combine(pasta, "lote-invalido.xml");
            // The two files differ only in ValorServicos. "1.500,00" uses comma decimals and fails
            // that element's type, which accounts for the single error counted.
            File.WriteAllText(valido, LoteBH("150.00"));
            File.WriteAllText(invalido, LoteBH("1.500,00"));

            Assert.True(dll.ValidarXML(valido, "3106200", out int cStat, out string msg, out string erros, out int qtdErros), msg + erros);
            Assert.Equal(5501, cStat);
            Assert.Equal(0, qtdErros);

            Assert.False(dll.ValidarXML(invalido, "3106200", out cStat, out msg, out erros, out qtdErros));
            Assert.Equal(5505, cStat);
            Assert.Equal(1, qtdErros);
            Assert.Contains("ValorServicos", erros);
        }

        // NFSeDLL.GerarLoteRPS, Belo Horizonte (até 3 RPS: GerarNfseEnvio)
        [Fact]
        public void GerarLoteRPS_gera_o_lote_de_BH_assinado_e_valido()
        {
            // A local copy, because the certificate is passed by ref and the call may overwrite
            // it, as GerarLoteRPSV203 does further down.
            string certificado = Comum.Certificado;

            // Comum.LoteTXT puts 3106200 into every line of the two-line sample, and "15" becomes
            // NumeroLote.
            bool ok = dll.GerarLoteRPS("3106200", ref certificado, Comum.LoteTXT("lote_v1.txt", "3106200"), out string xml, "15", out int cStat, out string msg, out string erros, "");

            Assert.True(ok && cStat == 5800, msg + erros);
            // Here the lot Id is the plain "lote", and the RPS Ids are rps_ followed by 16 digits.
            // Both signatures must verify, and the output must pass the schema again.
            Assert.Contains("<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><LoteRps Id=\"lote\" versao=\"1.00\"><NumeroLote>15</NumeroLote>", xml);
            Assert.Contains("<QuantidadeRps>2</QuantidadeRps>", xml);
            Assert.True(Comum.AssinaturaConfere(xml, "#lote"));
            Assert.True(Comum.AssinaturaConfere(xml, "#rps_0000000000000021"));
            Assert.Equal(5501, nfse.ValidaXML(xml, "3106200", out msg, out _, out erros));
        }

        // NFSe_Util.geraLoteRPS, Belo Horizonte com 4 RPS (EnviarLoteRpsEnvio)
        [Fact]
        public void GeraLoteRPS_com_4_RPS_envia_o_lote_de_BH()
        {
            // Four renumbered copies of one line move the generator to the EnviarLoteRpsEnvio
            // form, and its return starts with an XML declaration.
            string xml = nfse.geraLoteRPS(LoteTXT("lote_v1.txt", "3106200", 4), "16", Comum.Certificado, "3106200", out int resultado, out string msg, out string erros, "");

            Assert.True(resultado == 5800, msg + erros);
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"UTF-8\"?><EnviarLoteRpsEnvio", xml);
            // The \d lets the four InfRps Ids differ in one digit, so exactly four matches show
            // that each renumbered line became its own RPS.
            Assert.Equal(4, Regex.Matches(xml, "<InfRps Id=\"rps_00000000000000\\d1\">").Count);
            Assert.True(Comum.AssinaturaConfere(xml, "#lote"));
            Assert.Equal(5501, nfse.ValidaXML(xml, "3106200", out msg, out _, out erros));
        }

        // NFSeDLL.GerarLoteRPS_v2, João Pessoa (lote assíncrono "E", RPS e lote assinados)
        [Fact]
        public void GerarLoteRPS_v2_gera_o_lote_de_Joao_Pessoa_assinado_e_valido()
        {
            string certificado = Comum.Certificado;

            // "21" is the lot number and also forms the lot Id lote21. MunicipioIncidencia carries
            // the municipality written into the lines.
            bool ok = dll.GerarLoteRPS_v2("2507507", ref certificado, Comum.LoteTXT("lote_v2.txt", "2507507"), out string xml, "21", out int cStat, out string msg, out string erros, "", "E");

            Assert.True(ok && cStat == 5800, msg + erros);
            Assert.Contains("<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><LoteRps versao=\"2.01\" Id=\"lote21\"><NumeroLote>21</NumeroLote>", xml);
            Assert.Contains("<MunicipioIncidencia>2507507</MunicipioIncidencia>", xml);
            Assert.True(Comum.AssinaturaConfere(xml, "#lote21"));
            Assert.True(Comum.AssinaturaConfere(xml, "#rps0000000000000011"));
            Assert.Equal(5501, nfse.ValidaXML(xml, "2507507", out msg, out _, out erros));

            // o tipo em minúscula escolhe o status ABRASF 2 e gera o mesmo lote
            Assert.True(dll.GerarLoteRPS_v2("2507507", ref certificado, Comum.LoteTXT("lote_v2.txt", "2507507"), out xml, "22", out cStat, out msg, out erros, "", "e"), msg + erros);
            Assert.Contains("<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><LoteRps versao=\"2.01\" Id=\"lote22\">", xml);
        }

        // NFSe_Util.geraLoteRPS_v2, Ponta Grossa (fintelISS, "G": um RPS assinado por URI, sem assinatura do lote)
        [Fact]
        public void GeraLoteRPS_v2_gera_o_GerarNfseEnvio_de_Ponta_Grossa()
        {
            // A single renumbered line is used. The root carries the municipality's own namespace,
            // and only the RPS signature is checked.
            string xml = nfse.geraLoteRPS_v2("G", LoteTXT("lote_v2.txt", "4119905", 1), "22", Comum.Certificado, "4119905", out int resultado, out string msg, out string erros, "");

            Assert.True(resultado == 5800, msg + erros);
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"UTF-8\"?><GerarNfseEnvio xmlns=\"http://iss.pontagrossa.pr.gov.br/Arquivos/nfse.xsd\"><Rps", xml);
            Assert.True(Comum.AssinaturaConfere(xml, "#rps_0000000000000011"));
        }

        // NFSeDLL.GerarLoteRPSDSF, Corumbá (DSF "outros", CodCidade 9063)
        [Fact]
        public void GerarLoteRPSDSF_gera_o_lote_de_Corumba_com_o_CNPJ_so_em_digitos()
        {
            // The CNPJ is passed with punctuation and must appear as digits in CPFCNPJRemetente;
            // the lot Id lote_31 comes from "31".
            bool ok = dll.GerarLoteRPSDSF("5003207", Comum.Certificado, Comum.LoteTXT("lote_v1.txt", "5003207"), out string xml, "31", "11.222.333/0001-81",
                "EMPRESA TESTE LTDA", out int cStat, out string msg, out string erros, "");

            Assert.True(ok && cStat == 5800, msg + erros);
            Assert.Contains("<CodCidade>9063</CodCidade><CPFCNPJRemetente>11222333000181</CPFCNPJRemetente><RazaoSocialRemetente>EMPRESA TESTE LTDA</RazaoSocialRemetente>", xml);
            Assert.Contains("<QtdRPS>2</QtdRPS>", xml);
            Assert.True(Comum.AssinaturaConfere(xml, "#lote_31"));
        }

        // NFSeDLL.GerarLoteRPSSP2, São Paulo (leiaute TXT v2, Cabecalho Versao 2)
        [Fact]
        public void GerarLoteRPSSP2_gera_o_pedido_de_Sao_Paulo_versao_2()
        {
            string certificado = Comum.Certificado;

            // The sender CNPJ is passed formatted and must come out as digits inside CNPJ. The
            // whole pedido is signed with an empty reference URI.
            bool ok = dll.GerarLoteRPSSP2("3550308", ref certificado, Comum.LoteTXT("lote_v2.txt", "3550308"), out string xml, "32", out int cStat, out string msg,
                "11.222.333/0001-81", out string erros, "");

            Assert.True(ok && cStat == 5800, msg + erros);
            Assert.Contains("<Cabecalho Versao=\"2\" xmlns=\"\"><CPFCNPJRemetente><CNPJ>11222333000181</CNPJ></CPFCNPJRemetente>", xml);
            Assert.Contains("<QtdRPS>2</QtdRPS>", xml);
            Assert.True(Comum.AssinaturaConfere(xml, ""));
        }

        // NFSeDLL.GerarLoteRPSSPSP, São Paulo a partir do XML de um RPS
        [Fact]
        public void GerarLoteRPSSPSP_assina_o_RPS_e_grava_o_pedido()
        {
            // The same chain as in the CalcRSASP test, placed in Assinatura; the call replaces it
            // with the base64 RSA signature of that chain.
            string chave = "12345678A    00000000000920240510TNN0000000000100000000000000000000010702" + "11444777000161";
            string xml = "<RPS><Assinatura>" + chave + "</Assinatura><ChaveRPS><InscricaoPrestador>12345678</InscricaoPrestador><SerieRPS>A</SerieRPS>"
                + "<NumeroRPS>9</NumeroRPS></ChaveRPS><DataEmissao>2024-05-10</DataEmissao></RPS>";
            string saida = Path.Combine(Comum.NovaPasta(), "pedido.xml");

            // xml is passed by ref and comes back as the signed pedido, which is also saved to
            // saida. Its dtInicio is taken from the RPS DataEmissao.
            bool ok = dll.GerarLoteRPSSPSP(ref xml, 3550308, "11.222.333/0001-81", Comum.Certificado, saida, out string msg, out int cStat, out bool salvou);

            Assert.True(ok && cStat == 0 && salvou, msg);
            Assert.Equal(xml, File.ReadAllText(saida));
            Assert.Contains("<CPFCNPJRemetente><CNPJ>11222333000181</CNPJ></CPFCNPJRemetente><transacao>true</transacao><dtInicio>2024-05-10</dtInicio>", xml);
            // The regex extracts the new Assinatura content and checks it against the original
            // chain with the certificate's public key.
            Assert.True(ConfereRSA(chave, Regex.Match(xml, "<Assinatura>([^<]+)</Assinatura>").Groups[1].Value));
            Assert.True(Comum.AssinaturaConfere(xml, ""));
        }

        // NFSeDLL.GerarLoteRPSV203, lote ABRASF 2.03 a partir do XML dos RPS, conferido pelo schema 2.03 do Garlerex
        [Fact]
        public void GerarLoteRPSV203_monta_assina_e_grava_o_lote_valido()
        {
            string pasta = Comum.NovaPasta(), rps = Path.Combine(pasta, "rps.xml"), lote = Path.Combine(pasta, "lote.xml");
            File.WriteAllText(rps, "<Rps xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><InfDeclaracaoPrestacaoServico Id=\"rps9\"><Rps><IdentificacaoRps><Numero>9</Numero>"
                + "<Serie>A</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>2024-05-10</DataEmissao><Status>1</Status></Rps><Competencia>2024-05-10</Competencia>"
                + "<Servico><Valores><ValorServicos>100.00</ValorServicos></Valores><IssRetido>2</IssRetido><ItemListaServico>01.07</ItemListaServico>"
                + "<Discriminacao>Consultoria</Discriminacao><CodigoMunicipio>3550407</CodigoMunicipio><ExigibilidadeISS>1</ExigibilidadeISS></Servico>"
                + "<Prestador><CpfCnpj><Cnpj>11222333000181</Cnpj></CpfCnpj><InscricaoMunicipal>12345678</InscricaoMunicipal></Prestador>"
                + "<OptanteSimplesNacional>2</OptanteSimplesNacional><IncentivoFiscal>2</IncentivoFiscal></InfDeclaracaoPrestacaoServico></Rps>");
            string certificado = Comum.Certificado;

            // Builds lot "7" from the RPS file with version 2.03; the ref certificate argument
            // comes back replaced by the certificate subject.
            bool ok = dll.GerarLoteRPSV203("3550407", rps, "", ref certificado, lote, "7", out string xml, out string msg, out int cStat, out _, out int cStatGravacao, "2.03");

            Assert.True(ok && cStat == 0 && cStatGravacao == 0, msg);
            Assert.StartsWith("CN=EMPRESA TESTE LTDA", certificado);
            Assert.Equal(xml, File.ReadAllText(lote));
            // The lot CpfCnpj comes from the RPS Prestador, and both the RPS Id rps9 and the lot
            // Id lote7 carry signatures.
            Assert.Contains("<LoteRps Id=\"lote7\" versao=\"2.03\"><NumeroLote>7</NumeroLote><CpfCnpj><Cnpj>11222333000181</Cnpj></CpfCnpj>", xml);
            Assert.True(Comum.AssinaturaConfere(xml, "#rps9"));
            Assert.True(Comum.AssinaturaConfere(xml, "#lote7"));
            // No ValidationEventHandler is set, so XmlReader throws on the first schema error, and
            // reading to the end fails the test on any mismatch.
            XmlReaderSettings esquema = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            esquema.Schemas.Add("http://www.abrasf.org.br/nfse.xsd", Path.Combine(Comum.Base, "NFSe_Util", "NFSe_Schemas", "2.03", "nfse_v2-03-2016.xsd"));
            using (XmlReader leitor = XmlReader.Create(new StringReader(xml), esquema))
                while (leitor.Read()) { }
        }

        // certificado procurado pelo nome no repositório MY do usuário
        [Fact]
        public void Certificado_do_repositorio_e_achado_pelo_nome_e_seus_dados_lidos()
        {
            using (X509Certificate2 cert = new X509Certificate2(Comum.ArquivoPfx, "1234"))
            {
                // Adds the test certificate to the current user's MY store so that lookups by name
                // can find it.
                X509Store repositorio = new X509Store("MY", StoreLocation.CurrentUser);
                repositorio.Open(OpenFlags.ReadWrite);
                repositorio.Add(cert);
                repositorio.Close();

                // The name is padded with spaces, yet PegarNomeCertificado must still find the
                // certificate and hand back the bare subject through the ref argument.
                string nome = " " + cert.Subject + " ";
                Assert.Equal(5401, dll.PegarNomeCertificado(ref nome, out string msg));
                Assert.Equal(cert.Subject, nome);
                nome = cert.Subject;
                Assert.Equal(5401, nfse.PegaNomeCertificado(ref nome, out msg));

                // Reads holder, CNPJ, serial number and issuer; the test certificate is
                // self-signed, so the issuer equals the holder.
                int r = nfse.PegaDadosCertificado(ref nome, out msg, out string titular, out string cnpj, out string serie, out string emissor, out _, out _);
                Assert.Equal("EMPRESA TESTE LTDA:11222333000181", titular);
                Assert.Equal(titular, emissor);
                Assert.Equal(cert.SerialNumber, serie);
                Assert.Equal("", cnpj); // o certificado de teste não traz o CNPJ na extensão 2.5.29.17
                Assert.Equal(6005, r);   // e o repositório do Mono não guarda a chave privada
            }
        }

        [Fact]
        public void Versao2G_le_a_versao_da_tabela_de_URLs()
        {
            // TelleRio is read straight from the test URL table, which supplies the expected date.
            XElement telleRio = XDocument.Load(Path.Combine(Comum.Base, "Dados", "WSNFSE.xml")).Root.Element("TelleRio");

            // Versao2G must return the same text as Versao, starting with the name and the DLL
            // version, and report the URL table's version and date.
            string versao = nfse.Versao2G(out string nome, out string versaoDll, out _, out _, out string versaoURL, out string dataURL);

            Assert.Equal(nfse.Versao(), versao);
            Assert.StartsWith(nome + " - versão " + versaoDll, versao);
            Assert.Equal("1.00-testes", versaoURL);
            Assert.Equal((string)telleRio.Element("data"), dataURL);
        }

        [Fact]
        public void Utilitarios_de_texto_XML_e_base64()
        {
            int c;
            string msg, pasta = Comum.NovaPasta(), arquivo = Path.Combine(pasta, "nota.txt");
            // The expected value is the lowercase hex SHA-1 of "abc".
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", nfse.CalcSHA1("abc"));

            // Indentation uses two spaces and CRLF after an added UTF-8 declaration.
            // EliminaIdentacaoXML removes the breaks and spaces but keeps the declaration.
            string identado = nfse.IdentaXML("<a><b>1</b></a>", out c, out msg);
            Assert.Equal(7310, c);
            Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<a>\r\n  <b>1</b>\r\n</a>", identado);
            Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-8\"?><a><b>1</b></a>", nfse.EliminaIdentacaoXML(identado, out c, out msg));
            Assert.Equal(7320, c);

            // Each helper reports its own code in c, and the round trips show that base64 keeps
            // non-ASCII text such as ç intact.
            string b64 = nfse.encodeBase64("Serviço prestado", out c, out msg);
            Assert.Equal(7340, c);
            Assert.Equal("Serviço prestado", nfse.decodeBase64(b64, out c, out msg));
            Assert.Equal(7350, c);
            Assert.Equal("YWJj", nfse.txt2Base64("abc"));
            Assert.Equal("abc", nfse.Base642txt("YWJj"));
            Assert.Equal("Serviço prestado", nfse.Base642txt(nfse.txt2Base64("Serviço prestado")));

            // The same reader must return the right text whether the file is UTF-8 without BOM or
            // Windows-1252.
            File.WriteAllText(arquivo, "Descrição do serviço", new UTF8Encoding(false));
            Assert.Equal("Descrição do serviço", nfse.LeArquivoANSI(arquivo, out c, out msg));
            Assert.Equal(7330, c);
            File.WriteAllText(arquivo, "Serviço de manutenção", Encoding.GetEncoding(1252));
            Assert.Equal("Serviço de manutenção", nfse.LeArquivoANSI(arquivo, out c, out msg));
            // ConverteArquivoBase64 encodes the file's raw bytes, here the Windows-1252 ones. A
            // missing file gives 7301 instead of 7300.
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(arquivo)), nfse.ConverteArquivoBase64(arquivo, out c, out msg));
            Assert.Equal(7300, c);
            nfse.ConverteArquivoBase64(Path.Combine(pasta, "nao-existe.txt"), out c, out msg);
            Assert.Equal(7301, c);
        }

        [Fact]
        public void ExtraiNFSe_lista_as_notas_da_resposta()
        {
            string resposta = "<ns2:ConsultarLoteRpsResposta xmlns:ns2=\"http://www.abrasf.org.br/nfse.xsd\"><ns2:ListaNfse><ns2:CompNfse><ns2:Nfse><ns2:InfNfse>"
                + "<ns2:Numero>123</ns2:Numero><ns2:CodigoVerificacao>AB12</ns2:CodigoVerificacao><ns2:DataEmissao>2024-05-10T10:30:00</ns2:DataEmissao>"
                + "<ns2:IdentificacaoRps><ns2:Numero>1</ns2:Numero><ns2:Serie>A</ns2:Serie></ns2:IdentificacaoRps></ns2:InfNfse></ns2:Nfse></ns2:CompNfse>"
                + "</ns2:ListaNfse></ns2:ConsultarLoteRpsResposta>";

            // The result is pipe-separated; TrimEnd drops trailing whitespace before splitting.
            string[] campos = nfse.ExtraiNFSe(resposta, out int c, out int qtde, out string msg).TrimEnd().Split('|');

            Assert.Equal(7400, c);
            Assert.Equal(1, qtde);
            // The first five fields are number, emission date, verification code, RPS number and
            // series. The sixth holds the note XML in base64, with the ns2 prefixes removed.
            Assert.Equal(new[] { "123", "2024-05-10T10:30:00", "AB12", "1", "A" }, new[] { campos[0], campos[1], campos[2], campos[3], campos[4] });
            Assert.StartsWith("<Nfse><InfNfse><Numero>123</Numero>", nfse.Base642txt(campos[5]));

            // A reply without notes and a bare Nfse outside any response give the distinct codes
            // 7402 and 7401.
            nfse.ExtraiNFSe("<Resposta><Erro/></Resposta>", out c, out qtde, out msg);
            Assert.Equal(7402, c);
            nfse.ExtraiNFSe("<Nfse><InfNfse/></Nfse>", out c, out qtde, out msg);
            Assert.Equal(7401, c);
        }

        // os dois conferem a licença em produção pelo próprio código; sem chave, param na recusa
        [Fact]
        public void EnviarEmailV2_e_IBPT_recusam_sem_chave_de_licenca()
        {
            // The last argument is the license key. With it empty the call returns false, -99 and
            // a message mentioning licença.
            Assert.False(dll.EnviarEmailV2("emissor@empresa.com.br", "Empresa", "cliente@exemplo.com.br", "", "NFS-e", "Segue a nota.", "", "127.0.0.1",
                Comum.PortaSmtp, "usuario", "senha", 0, 0, 0, 0, out int cStat, out string msg, "11222333000181", ""));
            Assert.Equal(-99, cStat);
            Assert.Contains("licença", msg);
            // CNPJ/CPF do licenciado inválido: parado antes da licença
            dll.EnviarEmailV2("emissor@empresa.com.br", "", "cliente@exemplo.com.br", "", "NFS-e", "Segue a nota.", "", "127.0.0.1",
                Comum.PortaSmtp, "usuario", "senha", 0, 0, 0, 0, out cStat, out msg, "1122233300018", "chave");
            Assert.Equal(7113, cStat);

            // The IBPT query gets the same -99 and an empty XML.
            Assert.False(dll.BuscarCargaTributariaIBPTServico("token", "11222333000181", "1.03.05", "SP", "Consultoria", "UN", "100,00", "", out string retXml, out cStat, out msg));
            Assert.Equal(-99, cStat);
            Assert.Equal("", retXml);
        }

        [Fact]
        public void Geradores_recusam_municipio_fora_da_familia_TXT_fora_do_leiaute_e_mais_de_100_RPS()
        {
            // certificado is a plain copy. Only GerarLoteRPS_v2 below takes it by ref.
            string certificado = Comum.Certificado, xml;
            int r;
            string msg, erros;

            // município vazio ou de outra família
            Assert.False(dll.GerarLoteRPSDSF("", certificado, Comum.LoteTXT("lote_v1.txt", "5003207"), out xml, "1", "", "EMPRESA", out r, out msg, out erros, ""));
            Assert.Equal(5810, r);
            nfse.geraLoteRPS_v2("E", Comum.LoteTXT("lote_v2.txt", "2507507"), "1", certificado, "", out r, out msg, out erros, "");
            Assert.Equal(5810, r);
            // AVMB: a tabela não nomeia município nenhum, então nenhum código chega ao lote
            nfse.geraLoteRPSAVMB_v2("E", Comum.LoteTXT("lote_v2.txt", "2507507"), "1", certificado, "2507507", "token", out r, out msg, out erros, "");
            Assert.Equal(5810, r);

            // linha do leiaute v2 no gerador v1 e vice-versa
            nfse.geraLoteRPS(Comum.LoteTXT("lote_v2.txt", "3106200"), "1", certificado, "3106200", out r, out msg, out erros, "");
            Assert.Equal(5806, r);
            Assert.Contains("tamanho inválido <> 3053", erros);
            Assert.False(dll.GerarLoteRPS_v2("2507507", ref certificado, Comum.LoteTXT("lote_v1.txt", "2507507"), out xml, "1", out r, out msg, out erros, "", "E"));
            Assert.Equal(5806, r);
            Assert.Contains("<> 3057", erros);

            // mais de 100 RPS, número de lote zerado, sem certificado
            nfse.geraLoteRPS(LoteTXT("lote_v1.txt", "3106200", 101), "1", certificado, "3106200", out r, out msg, out erros, "");
            Assert.Equal(5808, r);
            nfse.geraLoteRPS(Comum.LoteTXT("lote_v1.txt", "3106200"), "0", certificado, "3106200", out r, out msg, out erros, "");
            Assert.Equal(5803, r);
            nfse.geraLoteRPS_v2("E", Comum.LoteTXT("lote_v2.txt", "2507507"), "1", "", "2507507", out r, out msg, out erros, "");
            Assert.Equal(5804, r);
            xml = "<RPS><Assinatura>1</Assinatura><DataEmissao>2024-05-10</DataEmissao></RPS>";
            // This minimal RPS, sent with municipality 3509502, makes the call return false with
            // -1.
            Assert.False(dll.GerarLoteRPSSPSP(ref xml, 3509502, "11222333000181", certificado, Path.Combine(Comum.NovaPasta(), "p.xml"), out msg, out r, out _));
            Assert.Equal(-1, r);
        }

        [Fact]
        public void Assinatura_e_validacao_recusam_tag_ausente_municipio_sem_schema_e_XML_invalido()
        {
            string pasta = Comum.NovaPasta(), entrada = Path.Combine(pasta, "rps.xml"), saida = Path.Combine(pasta, "saida.xml");
            // Two InfRps with Ids r1 and r2 and no InfNfse let one file cover the missing,
            // repeated and differently cased cases.
            File.WriteAllText(entrada, "<Rps><InfRps Id=\"r1\"/><InfRps Id=\"r2\"/></Rps>");
            int r;
            string msg, erros;

            // tag não encontrada, repetida, sem o atributo
            Assert.True(dll.AssinarNFSe(entrada, saida, "InfNfse", "Id", Comum.Certificado, out r, out msg, out string assinado, out _, out _));
            Assert.Equal(5302, r);
            Assert.False(File.Exists(saida));
            // A repeated tag gives an empty result and 5303.
            Assert.Equal("", nfse.Assinar(File.ReadAllText(entrada), "InfRps", "Id", Comum.Certificado, out r, out msg));
            Assert.Equal(5303, r);
            // "id" does not match the Id attribute, because XML attribute names are
            // case-sensitive, which gives 5304.
            nfse.Assinar("<Rps><InfRps Id=\"r1\"/></Rps>", "InfRps", "id", Comum.Certificado, out r, out msg);
            Assert.Equal(5304, r);
            // A missing input file makes AssinarNFSe return false.
            Assert.False(dll.AssinarNFSe(Path.Combine(pasta, "nao-existe.xml"), saida, "InfRps", "Id", Comum.Certificado, out r, out msg, out assinado, out _, out _));

            // município vazio ou sem schema, schema não instalado, XML curto ou mal formado, BOM no texto
            Assert.Equal(5502, nfse.ValidaXML(LoteBH("1.00"), "", out msg, out _, out erros));
            Assert.Equal(5502, nfse.ValidaXML(LoteBH("1.00"), "9999999", out msg, out _, out erros));
            // 4106902 maps to a schema that is not installed, and the message names the expected
            // path under NFSE_Util.
            Assert.Equal(5504, nfse.ValidaXML(LoteBH("1.00"), "4106902", out msg, out _, out erros));
            Assert.Contains(@"\NFSE_Util\NFSE_Schemas\Curitiba\nfse.xsd", msg);
            // A root the schema does not know and an unclosed element both give 5503.
            Assert.Equal(5503, nfse.ValidaXML("<a/>", "3106200", out msg, out _, out erros));
            Assert.Equal(5503, nfse.ValidaXML("<GerarNfseEnvio>", "3106200", out msg, out _, out erros));
            // The three characters are the UTF-8 byte order mark written as separate characters;
            // placed in front of a valid lot they give 5507.
            Assert.Equal(5507, nfse.ValidaXML("\u00EF\u00BB\u00BF" + LoteBH("1.00"), "3106200", out msg, out _, out erros));
        }
    }
}
