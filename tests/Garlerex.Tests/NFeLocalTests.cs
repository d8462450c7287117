/*
 * Exercises the NFeDLL services that run without a remote server: signing, NFC-e signing with its
 * QR Code, signature and layout checks, DANFE PDF output, the CSRT group, certificate lookup and
 * file information. The NFe helper builds each test note from one sample XML by giving it its own
 * number, model and a 44-digit access key with a valid check digit. Gravar writes that text to
 * nfe.xml in the folder Comum.NovaPasta returns, and Assinada adds a signing step that must
 * succeed. The tests then compare return codes, output strings and the rewritten file. Several
 * tests also check refusals for missing files, missing tags, wrong parameters and altered
 * signatures.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using NFe_DLL;
using NFe_DLL.Dll;
using Xunit;

namespace Garlerex.Tests
{
    /// <summary>NFeDLL, criada como o programa cliente a cria: os serviços locais (assinatura, QR Code da NFC-e, conferência
    /// da assinatura e do leiaute, DANFE, CSRT, certificados, informações de arquivo).</summary>
    public class NFeLocalTests
    {
        /// <summary>
        /// A field initializer, so xUnit's new instance per test gives each test its own NFeDLL.
        /// </summary>
        readonly INFeDLL nfe = new NFeDLL();

        /// <summary>NF-e de exemplo (Dados/NFe/loc_nfe.xml) com número, modelo e chave (dígito verificador certo) trocados.</summary>
        static string NFe(int nNF, string mod, out string chave)
        {
            // Builds the first 43 digits of the key from a fixed prefix, the emitter's CNPJ, the
            // model, series 001, the nine-digit number, the emission type and an eight-digit code.
            string c = "352612" + "11222333000181" + mod + "001" + nNF.ToString("000000000") + "1" + "12345678";
            // Modulo-11 check digit: weights run 2, 3, … 9 from the rightmost digit and then
            // restart at 2.
            int soma = 0, peso = 2;
            for (int i = c.Length - 1; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1)
                soma += (c[i] - '0') * peso;
            // A remainder of 0 or 1 would give 11 or 10, so those cases take digit 0. Otherwise
            // the digit is 11 minus the remainder; for example, remainder 3 gives 8.
            chave = c + (11 - soma % 11 >= 10 ? 0 : 11 - soma % 11);
            // Each Replace matches the exact text in the sample file: its key, `<mod>55</mod>`,
            // `<nNF>1</nNF>` and `<cDV>8</cDV>`. If the sample changes, those values stay
            // unchanged without any error. chave[43] is the new check digit.
            return Comum.Dado("NFe/loc_nfe.xml").Replace("35261211222333000181550010000000011123456788", chave)
                .Replace("<mod>55</mod>", "<mod>" + mod + "</mod>").Replace("<nNF>1</nNF>", "<nNF>" + nNF + "</nNF>")
                .Replace("<cDV>8</cDV>", "<cDV>" + chave[43] + "</cDV>");
        }

        /// <summary>
        /// Writes the text and returns its path. By default it uses UTF-8 without a BOM, and a
        /// caller can pass another encoding to produce a non-UTF-8 file.
        /// </summary>
        static string Gravar(string conteudo, Encoding codificacao = null)
        {
            string arquivo = Path.Combine(Comum.NovaPasta(), "nfe.xml");
            File.WriteAllText(arquivo, conteudo, codificacao ?? new UTF8Encoding(false));
            return arquivo;
        }

        /// <summary>
        /// Creates a model 55 note and signs its infNFe in place. The assertion stops the calling
        /// test if signing did not return 5300.
        /// </summary>
        string Assinada(int nNF, out string chave)
        {
            string arquivo = Gravar(NFe(nNF, "55", out chave));
            // Only cStat and msg are kept. The file on disk, rewritten by the service, is what the
            // caller uses.
            nfe.Assinar("infNFe", Comum.Certificado, out int cStat, out string msg, out _, out _, out _, arquivo);
            Assert.True(cStat == 5300, msg);
            return arquivo;
        }

        [Fact]
        public void Assinar_assina_a_NFe_e_regrava_o_arquivo()
        {
            string arquivo = Gravar(NFe(901, "55", out string chave));

            // The last argument is the file path, and the signed XML is also written back to that
            // path.
            bool ok = nfe.Assinar("infNFe", Comum.Certificado, out int cStat, out string msg, out string assinado, out string msgGravacao, out int statusGravacao, arquivo);

            Assert.True(ok && cStat == 5300, msg);
            Assert.Equal(0, statusGravacao);
            // The rewritten file must match the returned XML character for character, so the
            // service writes exactly what it returns.
            Assert.Equal(assinado, File.ReadAllText(arquivo));
            // The signature reference is "#NFe" followed by the key, the Id that the sample's
            // infNFe carries after the replacement.
            Assert.True(Comum.AssinaturaConfere(assinado, "#NFe" + chave));
        }

        [Fact]
        public void AssinarNFCE400_assina_e_monta_o_QRCode_versao_2()
        {
            // The model 65 note is what AssinarNFCE400 signs.
            string arquivo = Gravar(NFe(902, "65", out string chave));
            const string url = "https://www.homologacao.nfce.fazenda.sp.gov.br/qrcode", csc = "CSC-DE-TESTE-0001";

            // The arguments are the token id "000001", the CSC, QR Code version "2", the QR and
            // lookup URLs and "1". The outputs are the signed XML, status, message, batch envelope
            // and final QR URL.
            bool ok = nfe.AssinarNFCE400(arquivo, Comum.Certificado, "000001", csc, "2", url, "https://www.homologacao.nfce.fazenda.sp.gov.br/consulta", "1",
                out string xml, out int cStat, out string msg, out string lote, out string urlNFCe);

            Assert.True(ok && cStat == 5300, msg);
            // Version 2 parameter string: key, QR version, environment and token id with its
            // leading zeros dropped ("000001" becomes "1").
            string p = chave + "|2|2|1";
            // The hash is the uppercase hex SHA-1 of the parameter string followed directly by the
            // CSC, with no separator.
            string hash = string.Concat(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(p + csc)).Select(b => b.ToString("X2")));
            Assert.Equal(url + "?p=" + p + "|" + hash, urlNFCe);
            Assert.Equal(xml, File.ReadAllText(arquivo));
            // The QR URL goes into the XML inside CDATA, so its "|" and "?" characters are stored
            // without escaping.
            Assert.Contains("<qrCode><![CDATA[" + urlNFCe + "]]></qrCode>", xml);
            Assert.True(Comum.AssinaturaConfere(xml, "#NFe" + chave));
            // The returned batch holds the signed note, with indSinc 1.
            Assert.Contains("<indSinc>1</indSinc>", lote);
            Assert.Contains(chave, lote);
        }

        [Fact]
        public void ValidarAssinatura_confere_o_arquivo_assinado_e_devolve_o_certificado()
        {
            // Uses an already signed note so that only the check is under test.
            string arquivo = Assinada(903, out _);
            // Loads the same PFX the signing certificate comes from, to compare its serial number
            // and expiry.
            var cert = new X509Certificate2(Comum.ArquivoPfx, "1234");

            bool ok = nfe.ValidarAssinatura(arquivo, out string msg, out string titular, out string cnpj, out string serie, out _, out _, out string fim, out int cStat);

            // 5600 is the success status for a signature that matches.
            Assert.True(ok && cStat == 5600, msg);
            Assert.Equal("EMPRESA TESTE LTDA", titular);
            Assert.Equal("11222333000181", cnpj);
            Assert.Equal(cert.SerialNumber, serie);
            // The expiry is returned as text in the fixed format dd/MM/yyyy HH:mm:ss.
            Assert.Equal(cert.NotAfter.ToString("dd/MM/yyyy HH:mm:ss"), fim);
        }

        [Fact]
        public void ValidarXML_aponta_os_campos_obrigatorios_que_faltam()
        {
            string valido = Gravar(NFe(904, "55", out _));
            // Layout 1 on the untouched sample: status 5501 and zero errors.
            Assert.True(nfe.ValidarXML(1, valido, out string msg, out int cStat, out string erros, out int qtde));
            Assert.True(cStat == 5501 && qtde == 0, msg + erros);

            // Removing the emitter's xNome leaves one required field missing.
            string semNome = Gravar(NFe(904, "55", out _).Replace("<xNome>EMPRESA TESTE LTDA</xNome>", ""));
            Assert.True(nfe.ValidarXML(1, semNome, out msg, out cStat, out erros, out qtde));
            // Even with errors, ValidarXML returns true. The outcome is carried by cStat 5505 and
            // the error count.
            Assert.Equal(5505, cStat);
            Assert.Equal(1, qtde);
            // Each error names the path of the missing element.
            Assert.Contains("infNFe/emit/xNome", erros);

            // arquivo que não existe numa pasta que existe: false com a mensagem
            Assert.False(nfe.ValidarXML(1, Path.Combine(Path.GetDirectoryName(valido), "nao-existe.xml"), out msg, out cStat, out erros, out qtde));
            // The message names the file it could not find.
            Assert.Contains("nao-existe.xml", msg);
        }

        [Fact]
        public void GerarPdfDANFE_grava_o_PDF_com_os_campos_da_nota()
        {
            // The test note is model 55, number 905.
            string arquivo = Gravar(NFe(905, "55", out string chave));
            string pasta = Path.GetDirectoryName(arquivo);

            // The eighth argument uses bracketed [PASTA=…][ARQUIVO=…] options to place the PDF in
            // the note's folder.
            bool ok = nfe.GerarPdfDANFE(arquivo, "", "S", "S", "N", "", "L", "[PASTA=" + pasta + "][ARQUIVO=danfe.pdf]", out int cStat, out string msg);

            Assert.True(ok && cStat == 7900, msg);
            // The PDF is read as code page 1252 so its text can be searched as strings.
            string pdf = File.ReadAllText(Path.Combine(pasta, "danfe.pdf"), Encoding.GetEncoding(1252));
            Assert.StartsWith("%PDF-", pdf);
            // The key is printed as 11 groups of 4 digits separated by spaces, for example "3526
            // 1211 …".
            Assert.Contains("Chave de acesso: " + string.Join(" ", Enumerable.Range(0, 11).Select(i => chave.Substring(i * 4, 4))), pdf);
            Assert.Contains("N\u00ba 905", pdf);
            Assert.Contains("CNPJ/CPF 11222333000181", pdf);
            Assert.Contains("Total da nota R$ 100.00", pdf);
            Assert.Contains("DANFe gerado usando a NFeLibrary", pdf);   // rodapé que o Garlerex acrescenta
        }

        [Fact]
        public void GerarPdfDANFE_le_de_novo_como_ANSI_o_arquivo_que_nao_e_UTF8()
        {
            // Adds Ç and Ã so that the 1252 encoding produces bytes that are not valid UTF-8.
            string nota = NFe(906, "55", out _).Replace("VENDA DE MERCADORIA", "VENDA DE MERCADORIA - OPERA\u00c7\u00c3O INTERNA");
            string arquivo = Gravar(nota, Encoding.GetEncoding(1252));
            string pasta = Path.GetDirectoryName(arquivo);

            // A [RODAPE=…] option supplies the customer's footer.
            nfe.GerarPdfDANFE(arquivo, "", "I", "N", "N", "", "T", "[PASTA=" + pasta + "][ARQUIVO=danfe.pdf][RODAPE=rodape do cliente]", out int cStat, out string msg);

            Assert.True(cStat == 7900, msg);
            string pdf = File.ReadAllText(Path.Combine(pasta, "danfe.pdf"), Encoding.GetEncoding(1252));
            Assert.Contains("OPERA\u00c7\u00c3O INTERNA", pdf);
            Assert.Contains("rodape do cliente", pdf);
            // A custom footer replaces the default footer line.
            Assert.DoesNotContain("DANFe gerado usando", pdf);
        }

        /// <summary>Também o teste de NFeDLL com um serviço que não precisa de servidor.</summary>
        [Fact]
        public void GerarHashCSRT_monta_o_grupo_infRespTec_com_o_hash()
        {
            // Fixed CSRT and key, so the expected hash below can be a constant.
            const string csrt = "G8063VRTNDMO886SFNK5LDUDEI24XJ22YIPO", chave = "41180678393592000146558900000006041028190697";

            // The CNPJ and phone are passed with punctuation. The group stores digits only: "(11)
            // 3333-4444" becomes "1133334444".
            bool ok = nfe.GerarHashCSRT("11.222.333/0001-81", "FULANO DE TAL", "fulano@empresa.example", "(11) 3333-4444", "01", csrt, chave,
                out string msg, out string grupo);

            Assert.True(ok, msg);
            const string hash = "aWv6LeEM4X6u4+qBI2OYZ8grigw=";   // o exemplo da NT 2018.005 para este CSRT e esta chave
            Assert.Equal("<infRespTec><CNPJ>11222333000181</CNPJ><xContato>FULANO DE TAL</xContato><email>fulano@empresa.example</email>"
                + "<fone>1133334444</fone><idCSRT>01</idCSRT><hashCSRT>" + hash + "</hashCSRT></infRespTec>", grupo);
        }

        /// <summary>
        /// Stores the PFX certificate in the current user's MY store so the name-based lookups can
        /// find it. It returns the certificate for the tests to compare against.
        /// </summary>
        static X509Certificate2 CertificadoNoRepositorio()
        {
            // o repositório MY do Mono guarda só o certificado (sem a chave), o bastante para achar nome e dados
            var cert = new X509Certificate2(Comum.ArquivoPfx, "1234");
            // The using block disposes the store after the add. The certificate stays in the store
            // for the later lookup.
            using (var st = new X509Store("MY", StoreLocation.CurrentUser))
            {
                st.Open(OpenFlags.ReadWrite);
                st.Add(cert);
            }
            return cert;
        }

        [Fact]
        public void PegarNomeCertificado_acha_o_certificado_pelo_nome_no_repositorio()
        {
            var cert = CertificadoNoRepositorio();
            // Spaces around the subject check that the lookup tolerates padding.
            string nome = " " + cert.Subject + " ";

            Assert.Equal(5401, nfe.PegarNomeCertificado(ref nome, out string msg));
            // The ref parameter comes back as the store's exact subject, with the spaces removed.
            Assert.Equal(cert.Subject, nome);
        }

        [Fact]
        public void PegarDadosCertificado_devolve_titular_CNPJ_serie_e_validade()
        {
            var cert = CertificadoNoRepositorio();
            string nome = cert.Subject;

            // Lookup by exact subject. The outputs are the holder, CNPJ, serial number, issuer and
            // the start and end of validity.
            int cStat = nfe.PegarDadosCertificado(ref nome, out string msg, out string titular, out string cnpj, out string serie, out string emissor,
                out string inicio, out string fim);

            Assert.True(cStat == 5401, msg);
            Assert.Equal("EMPRESA TESTE LTDA", titular);
            Assert.Equal("11222333000181", cnpj);
            Assert.Equal(cert.SerialNumber, serie);
            // For this certificate the issuer is expected as the holder name and CNPJ joined by
            // ":".
            Assert.Equal("EMPRESA TESTE LTDA:11222333000181", emissor);
            Assert.Equal(cert.NotBefore.ToString("dd/MM/yyyy HH:mm:ss"), inicio);
        }

        [Fact]
        public void PegarInfoArquivo_le_versao_e_datas_do_arquivo()
        {
            // MailKit.dll from the test base folder is a real file with a version resource.
            string arquivo = Path.Combine(Comum.Base, "MailKit.dll");
            // The expected version is the file version attribute of the MailKit assembly that is
            // already loaded.
            string versao = typeof(MailKit.Net.Smtp.SmtpClient).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;

            bool ok = nfe.PegarInfoArquivo(ref arquivo, out string versaoArq, out string criacao, out string alteracao, out string msg);

            Assert.True(ok, msg);
            Assert.Equal(versao, versaoArq);
            // The modification date is DateTime.ToString() in the current culture. The creation
            // date is not compared.
            Assert.Equal(File.GetLastWriteTime(arquivo).ToString(), alteracao);
        }

        [Fact]
        public void Arquivo_inexistente_e_recusado_antes_do_servico()
        {
            string falta = Path.Combine(Comum.NovaPasta(), "nao-existe.xml");

            // Each service first checks that the file exists and returns false with a message. The
            // wording differs between services, hence the different Contains checks.
            Assert.False(nfe.Assinar("infNFe", Comum.Certificado, out int cStat, out string msg, out _, out _, out _, falta));
            Assert.Contains("não localizado", msg);
            Assert.False(nfe.AssinarNFCE400(falta, Comum.Certificado, "000001", "CSC", "2", "u", "u", "0", out _, out cStat, out msg, out _, out _));
            Assert.Contains("não foi localizado", msg);
            Assert.False(nfe.ValidarAssinatura(falta, out msg, out _, out _, out _, out _, out _, out _, out cStat));
            // For ValidarAssinatura, a missing file is reported as cStat -4.
            Assert.Equal(-4, cStat);
            Assert.False(nfe.GerarPdfDANFE(falta, "", "S", "S", "S", "", "L", "", out cStat, out msg));
            Assert.Contains("não localizado", msg);
            // Here the folder in the path does not exist either, because the parent is itself a
            // missing file.
            Assert.False(nfe.ValidarXML(1, Path.Combine(falta, "x.xml"), out msg, out cStat, out _, out _));
            Assert.False(nfe.PegarInfoArquivo(ref falta, out _, out _, out _, out msg));
            Assert.StartsWith("Arquivo não localizado", msg);
        }

        [Fact]
        public void Tag_ausente_e_versao_do_QRCode_errada_deixam_o_arquivo_como_estava()
        {
            string nota = NFe(907, "65", out _);
            string arquivo = Gravar(nota);

            // a tag não existe na nota: o serviço responde 5302 e o arquivo não é regravado
            Assert.True(nfe.Assinar("infEvento", Comum.Certificado, out int cStat, out string msg, out string assinado, out _, out _, arquivo));
            // Signing a tag the note does not have still returns true. The failure is carried by
            // 5302 and an empty signed XML.
            Assert.Equal(5302, cStat);
            Assert.Equal("", assinado);

            // QR Code versão 100 pede idToken de 6 dígitos
            Assert.False(nfe.AssinarNFCE400(arquivo, Comum.Certificado, "1", "CSC", "100", "u", "u", "0", out _, out cStat, out msg, out _, out string url));
            Assert.Contains("sIdToken", msg);
            Assert.Equal("", url);
            // Neither failed call changed the file's contents.
            Assert.Equal(nota, File.ReadAllText(arquivo));

            // certificado que não está no repositório
            string nome = "CN=NAO EXISTE, O=Teste";
            // A subject that is not in the store gives 5405.
            Assert.Equal(5405, nfe.PegarNomeCertificado(ref nome, out msg));
        }

        [Fact]
        public void Assinatura_alterada_ou_ausente_nao_confere()
        {
            string arquivo = Assinada(908, out _);
            // Changing the total after signing changes the digest of the signed content.
            File.WriteAllText(arquivo, File.ReadAllText(arquivo).Replace("<vNF>100.00</vNF>", "<vNF>900.00</vNF>"));

            nfe.ValidarAssinatura(arquivo, out string msg, out string titular, out _, out _, out _, out _, out _, out int cStat);
            // 5602 means the signature no longer matches, and no holder is returned.
            Assert.Equal(5602, cStat);
            Assert.Equal("", titular);

            // o texto do XML também vale no lugar do caminho
            nfe.ValidarAssinatura(NFe(908, "55", out _), out msg, out _, out _, out _, out _, out _, out _, out cStat);
            Assert.Equal(5601, cStat);
        }
    }
}
