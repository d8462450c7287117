/*
 * Drives NFSe_Util.Util through NFSeLibrary_Interface the way a client would: it signs an XML
 * element by its Id reference, builds the DSF and São Paulo RPS lots from the fixed-width text
 * files that Comum.LoteTXT fills with a municipality code, and checks error and license codes.
 * Each lot test first requires the overall result code and a valid XML signature. It then rebuilds
 * each RPS signature string from the expected fixed-width fields and compares it with what the
 * library wrote into each Assinatura element. No test depends on another test's state.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using NFSe_Util;
using Xunit;

namespace Garlerex.Tests
{
    /// <summary>NFSe_Util.Util, criada como o programa cliente a cria: assinatura por URI, lotes DSF e São Paulo, licença.</summary>
    public class NFSeUtilLoteTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own Util and
        /// shares nothing with the others.
        /// </summary>
        readonly NFSeLibrary_Interface nfse = new NFSe_Util.Util();

        /// <summary>Lote v1 com a inscrição municipal do prestador escrita com zeros à esquerda ("000012345678").</summary>
        static string LoteComZeros(string cMunicipio) => Comum.LoteTXT("lote_v1.txt", cMunicipio).Replace("12345678       ", "000012345678   ");

        [Fact]
        public void AssinarURI_assina_o_elemento_da_referencia()
        {
            // Minimal ABRASF RPS whose InfDeclaracaoPrestacaoServico carries the Id rps1A, the
            // same value passed as the reference below.
            string xml = "<Rps xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><InfDeclaracaoPrestacaoServico Id=\"rps1A\"><Competencia>2024-05-10</Competencia></InfDeclaracaoPrestacaoServico></Rps>";
            string assinado = nfse.AssinarURI(xml, "rps1A", Comum.Certificado, out int cResultado, out string msg);

            // The test requires code 5300 after signing; msg only explains a failed assertion.
            Assert.Equal(5300, cResultado);
            // AssinaturaConfere is given "#rps1A", so the check is tied to the referenced element,
            // not to any signature in the document.
            Assert.True(Comum.AssinaturaConfere(assinado, "#rps1A"), msg);
        }

        [Fact]
        public void GeraLoteRPSDSF_gera_o_lote_assinado_com_o_codigo_da_cidade()
        {
            // LoteComZeros replaces the 15-character field "12345678" plus seven spaces with
            // "000012345678" plus three spaces, so every later column stays in place; the trailing
            // "" fills the last argument.
            string lote = nfse.geraLoteRPSDSF(LoteComZeros("3509502"), "45", "11222333000181", "EMPRESA TESTE LTDA",
                Comum.Certificado, "3509502", out int resultado, out string msg, out string erros, "");

            // Using msg + erros as the failure text shows both the summary and the per-line errors
            // when the code is not 5800.
            Assert.True(resultado == 5800, msg + erros);
            // For municipality 3509502 the lot carries CodCidade 6291, so the seven-digit code
            // passed in is not copied through as it stands.
            Assert.Contains("<CodCidade>6291</CodCidade>", lote);
            Assert.True(Comum.AssinaturaConfere(lote), "assinatura do lote");
            // SHA-1 das 94 posições: inscrição 11, série 5, número 12, data, tributação 2, situação, recolhimento,
            // valor 15, deduções 15, atividade 10, CPF/CNPJ do tomador 14
            string[] esperadas = {
                "00012345678" + "1    " + "000000000001" + "20240510" + "T N" + "N" + "000000000150000" + "000000000000000" + "0000010701" + "11444777000161",
                "00012345678" + "1    " + "000000000002" + "20240511" + "T N" + "S" + "000000000020000" + "000000000000000" + "0000010701" + "00012345678909" };
            // Captures each Assinatura text in document order, so index i lines up with the i-th
            // RPS line of the file.
            MatchCollection assinaturas = Regex.Matches(lote, "<Assinatura>([^<]*)</Assinatura>");
            Assert.Equal(2, assinaturas.Count);
            using (SHA1 sha = SHA1.Create())
                for (int i = 0; i < 2; i++)
                {
                    // Checking the length first turns a miscounted field into a clear failure
                    // instead of a bare hash mismatch: 11+5+12+8+3+1+15+15+10+14 = 94.
                    Assert.Equal(94, esperadas[i].Length);
                    // BitConverter gives "AB-CD-..."; removing the dashes and lowering the case
                    // gives the 40-character lowercase hex of the 20-byte SHA-1, the form expected
                    // in the lot.
                    string hash = BitConverter.ToString(sha.ComputeHash(Encoding.ASCII.GetBytes(esperadas[i]))).Replace("-", "").ToLowerInvariant();
                    Assert.Equal(hash, assinaturas[i].Groups[1].Value);
                }
        }

        [Fact]
        public void GeraLoteRPSSP_assina_cada_RPS_e_o_pedido()
        {
            string lote = nfse.geraLoteRPSSP(LoteComZeros("3550308"), "7", "11222333000181", Comum.Certificado, "3550308",
                out int resultado, out string msg, out string erros, "");

            Assert.True(resultado == 5800, msg + erros);
            // A version 1 header, unlike the version 2 header that geraLoteRPSSP2 produces below.
            Assert.Contains("<Cabecalho Versao=\"1\"", lote);
            // The zero-padded twelve-digit inscription from LoteComZeros comes out as the plain
            // eight digits 12345678 in the RPS key.
            Assert.Contains("<ChaveRPS><InscricaoPrestador>12345678</InscricaoPrestador>", lote);
            Assert.True(Comum.AssinaturaConfere(lote));
            // RSA-SHA1 das 86 posições: inscrição 8, série 5, número 12, data, tributação, status, ISS retido,
            // serviços 15, deduções 15, código do serviço 5, indicador + CPF/CNPJ do tomador 1+14
            string[] esperadas = {
                "12345678" + "1    " + "000000000001" + "20240510" + "TNN" + "000000000150000" + "000000000000000" + "10701" + "2" + "11444777000161",
                "12345678" + "1    " + "000000000002" + "20240511" + "TNS" + "000000000020000" + "000000000000000" + "10701" + "1" + "00012345678909" };
            MatchCollection assinaturas = Regex.Matches(lote, "<Assinatura>([^<]*)</Assinatura>");
            Assert.Equal(2, assinaturas.Count);
            // The public key of the test PFX verifies each Base64 RSA signature; the using block
            // disposes it after both checks.
            using (RSA chave = new X509Certificate2(Comum.ArquivoPfx, "1234").GetRSAPublicKey())
                for (int i = 0; i < 2; i++)
                {
                    // 8+5+12+8+3+15+15+5+1+14 = 86, so a wrong literal fails here before
                    // verification.
                    Assert.Equal(86, esperadas[i].Length);
                    // RSA with PKCS#1 v1.5 padding over SHA-1 of the ASCII bytes; the expected
                    // string is the failure message, so a mismatch shows which RPS failed.
                    Assert.True(chave.VerifyData(Encoding.ASCII.GetBytes(esperadas[i]), Convert.FromBase64String(assinaturas[i].Groups[1].Value),
                        HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1), esperadas[i]);
                }
        }

        [Fact]
        public void GeraLoteRPSSP2_le_o_leiaute_v2_e_recusa_o_v1()
        {
            // lote_v2.txt is in the second layout, which this generator reads, producing a header
            // marked Versao 2.
            string lote = nfse.geraLoteRPSSP2(Comum.LoteTXT("lote_v2.txt", "3550308"), "8", "11222333000181", Comum.Certificado, "3550308",
                out int resultado, out string msg, out string erros, "");
            Assert.True(resultado == 5800, msg + erros);
            Assert.Contains("<Cabecalho Versao=\"2\"", lote);
            Assert.True(Comum.AssinaturaConfere(lote));

            // The same call fed the version 1 file must be refused with 5806 instead of producing
            // a lot; its returned string is ignored.
            nfse.geraLoteRPSSP2(Comum.LoteTXT("lote_v1.txt", "3550308"), "8", "11222333000181", Comum.Certificado, "3550308",
                out resultado, out msg, out erros, "");
            Assert.Equal(5806, resultado);
        }

        [Fact]
        public void Erros_de_entrada_dos_geradores_e_da_assinatura()
        {
            // município que não é da família DSF
            nfse.geraLoteRPSDSF(Comum.LoteTXT("lote_v1.txt", "3106200"), "45", "11222333000181", "EMPRESA", Comum.Certificado, "3106200",
                out int resultado, out string msg, out string erros, "");
            // The DSF generator rejects municipality 3106200 with 5810.
            Assert.Equal(5810, resultado);

            // a referência não existe no XML
            nfse.AssinarURI("<Rps><Inf Id=\"a\"/></Rps>", "b", Comum.Certificado, out resultado, out msg);
            // Reference b matches no Id in the XML, where only a exists, and the call returns
            // 5308.
            Assert.Equal(5308, resultado);
        }

        [Fact]
        public void Licenca_homologacao_passa_e_producao_sem_chave_e_recusada()
        {
            // msgDados is passed by ref, so it needs a value before the call even though no
            // assertion reads it.
            string msgDados = "";
            // produção sem chave: para na licença, antes de procurar o endereço
            nfse.ConsultaSituacaoLoteRPS("3106200", Comum.Certificado, 1, "1.00", ref msgDados, out int cResultado, out string msg,
                "11222333000181", "12345", "123", out _, out _, out _, "", "", "", "");
            // 5603 is also the code EnviaLoteRPS20x returns for environment 1 in the web tests.
            Assert.Equal(5603, cResultado);

            // homologação: passa a licença e chega à tabela de endereços (sem endereço para este município)
            nfse.ConsultaSituacaoLoteRPS("3106200", Comum.Certificado, 2, "1.00", ref msgDados, out cResultado, out msg,
                "11222333000181", "12345", "123", out _, out _, out _, "", "", "", "");
            // With environment 2 the call gets past the license and fails later with 5203; a
            // license failure would have given 5603 again, which shows the license is checked
            // first.
            Assert.Equal(5203, cResultado);
        }
    }
}
