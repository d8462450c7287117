/*
 * Exercises the NFeDLL services that need a remote endpoint, through the shared ServidoresFixture
 * of the "Servidores" collection: GNRE submission and lookups, GTIN lookup and SMTP delivery. The
 * GNRE helper submits a sample batch and returns its receipt, which the lookup test then queries.
 * The e-mail test checks what the SMTP server actually received: sender, recipients, TLS, user and
 * attachment. The last three tests expect the v2 e-mail, IBPT and CNPJ services to stop at the
 * license check with -99.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NFe_DLL;
using NFe_DLL.Dll;
using Servidores;
using Xunit;

namespace Garlerex.Tests
{
    /// <summary>NFeDLL com os outros serviços: GNRE (autoridade substituta da NFe_Util_2G), GTIN e SMTP (servidores
    /// substitutos em 127.0.0.1), e os que só passam pela licença em produção (e-mail v2, IBPT, dados do CNPJ).</summary>
    [Collection("Servidores")]
    public class NFeServicosTests
    {
        /// <summary>
        /// Each test gets a new NFeDLL, while the fixture and its servers are shared by the whole
        /// collection.
        /// </summary>
        readonly INFeDLL nfe = new NFeDLL();
        readonly ServidoresFixture servidores;

        /// <summary>
        /// xUnit injects the collection fixture, which provides access to the messages the SMTP
        /// server received.
        /// </summary>
        public NFeServicosTests(ServidoresFixture servidores) { this.servidores = servidores; }

        /// <summary>
        /// Submits the sample batch loc_gnre.xml and asserts that the call succeeded and that the
        /// sent data contains TDadosGNRE. It returns the receipt number for later lookups.
        /// </summary>
        string EnviarLoteGNRE(out int cStat, out string msgRetWS)
        {
            string arquivo = Path.Combine(Comum.Base, "Dados", "NFe", "loc_gnre.xml");
            // Returns cStat and the raw reply through the out parameters so callers can check
            // them.
            Assert.True(nfe.EnviarGNRE(2, Comum.Certificado, arquivo, "2.00", "", out string msgDados, out msgRetWS, out string msg, out cStat,
                out string recibo, out string dhRecibo, out string tEstProc, "", "", ""), msg);
            Assert.Contains("<TDadosGNRE", msgDados);
            return recibo;
        }

        [Fact]
        public void EnviarGNRE_envia_o_lote_e_recebe_o_recibo()
        {
            string recibo = EnviarLoteGNRE(out int cStat, out string msgRetWS);

            Assert.Equal(100, cStat);
            // The receipt must be exactly ten digits.
            Assert.Matches("^[0-9]{10}$", recibo);
            Assert.Contains("<numero>" + recibo + "</numero>", msgRetWS);
        }

        [Fact]
        public void BuscarGNRE_devolve_as_guias_do_lote_e_grava_o_retorno()
        {
            // A new batch is submitted first, so the receipt exists on the server before the
            // lookup.
            string recibo = EnviarLoteGNRE(out _, out _);
            string retorno = Path.Combine(Comum.NovaPasta(), "ret-gnre.xml");

            // The last argument is the path where the raw reply is written.
            bool ok = nfe.BuscarGNRE(2, Comum.Certificado, "2.00", "", out string msgDados, out string msgRetWS, out string txt, recibo, out int cStat,
                out string msg, "", "", "", retorno);

            Assert.True(ok && cStat == 402, msg);
            Assert.Contains("<numeroRecibo>" + recibo + "</numeroRecibo>", msgDados);
            Assert.Equal(msgRetWS, File.ReadAllText(retorno));
            // The text output is line-based. Its last line is the guide from this batch, with
            // pipe-separated fields.
            string guia = txt.Split('\n').Last().Trim();
            // The guide field is the receipt followed by "01".
            Assert.StartsWith("0|SP|100099|150.75|" + recibo + "01|85", guia);
        }

        [Fact]
        public void ConsultarConfigGNRE_consulta_a_UF_e_grava_o_retorno()
        {
            string retorno = Path.Combine(Comum.NovaPasta(), "config-gnre.xml");

            bool ok = nfe.ConsultarConfigGNRE(2, Comum.Certificado, "2.00", "", out string msgDados, out string msgRetWS, "SP", "100102", out int cStat,
                out string msg, "", "", "", retorno);

            // 450 is the success status for the configuration lookup.
            Assert.True(ok && cStat == 450, msg);
            Assert.Contains("<uf>SP</uf>", msgDados);
            Assert.Contains("<receita codigo=\"100102\">", msgRetWS);
            Assert.Equal(msgRetWS, File.ReadAllText(retorno));
        }

        [Fact]
        public void ConsultarGTIN_devolve_o_produto_do_cadastro()
        {
            // 7891000000021 is a valid GTIN-13: with weights 1 and 3 alternating from the left,
            // the first 12 digits sum to 49, giving check digit (10 − 9) = 1.
            bool ok = nfe.ConsultarGTIN(Comum.Certificado, "1.00", "7891000000021", out string msgDados, out string msgRetWS, out int cStat, out string msg,
                out string dhResp, out string xProd, out string ncm, out string cest, out string cest2, out string cest3, "", "", "", "");

            Assert.True(ok && cStat == 9490, msg);
            Assert.Contains("<GTIN>7891000000021</GTIN>", msgDados);
            Assert.Contains("REFRIGERANTE DE COLA 2L", msgRetWS);
            // The fifth output (cest3) is empty because the record has only two CEST codes.
            Assert.Equal(new[] { "REFRIGERANTE DE COLA 2L", "22021000", "0301000", "0301100", "" }, new[] { xProd, ncm, cest, cest2, cest3 });
            Assert.NotEqual("", dhResp);
        }

        [Fact]
        public void GTIN_com_digito_errado_ou_tamanho_errado_e_recusado()
        {
            // o serviço recusa o dígito verificador; produto fica vazio
            Assert.True(nfe.ConsultarGTIN(Comum.Certificado, "1.00", "7891000000022", out _, out _, out int cStat, out string msg,
                out _, out string xProd, out _, out _, out _, out _, "", "", "", ""));
            Assert.Equal(9494, cStat);
            Assert.Equal("", xProd);

            // 10 dígitos: recusado antes de chamar o serviço
            Assert.False(nfe.ConsultarGTIN(Comum.Certificado, "1.00", "7891000000", out string msgDados, out _, out cStat, out msg,
                out _, out _, out _, out _, out _, out _, "", "", "", ""));
            // No request was built, so the sent data stays empty. The message lists the accepted
            // lengths.
            Assert.Equal("", msgDados);
            Assert.Contains("8, 12, 13 ou 14", msg);
        }

        [Fact]
        public void EnviarEmail_entrega_a_mensagem_e_o_anexo_ao_SMTP()
        {
            // A unique subject picks out this message among all those the shared server has
            // received.
            string assunto = "DANFE " + Guid.NewGuid().ToString("N");
            string anexo = Path.Combine(Comum.NovaPasta(), "nota-123.xml");
            File.WriteAllText(anexo, "<NFe>conteudo do anexo</NFe>");

            // Positional arguments after the body are the attachment, server, port, TLS flag "1",
            // user, password, two "0" flags and an empty value.
            bool ok = nfe.EnviarEmail("emissor@empresa.example", "Empresa Teste", "cliente@destino.example", "arquivo@empresa.example", assunto,
                "Segue a nota fiscal.", anexo, "127.0.0.1", Comum.PortaSmtp.ToString(), "1", "usuario", "senha", "0", "0", "", out int cStat, out string msg);

            Assert.True(ok && cStat == 7100, msg);
            MensagemRecebida m = servidores.Smtp.Mensagens.Single(x => x.Mime.Contains(assunto));
            Assert.Equal("emissor@empresa.example", m.Remetente);
            // The archive address is delivered as a recipient in addition to the main one. Both
            // lists are sorted so the order does not matter.
            Assert.Equal(new[] { "arquivo@empresa.example", "cliente@destino.example" }, m.Destinatarios.OrderBy(d => d));
            Assert.True(m.Tls);
            Assert.Equal("usuario", m.Usuario);
            Assert.Contains("nota-123.xml", m.Mime);
            // Removing the CRLFs undoes MIME's line wrapping of the Base64 attachment before the
            // search.
            Assert.Contains(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("<NFe>conteudo do anexo</NFe>")), m.Mime.Replace("\r\n", ""));
        }

        [Fact]
        public void EnviarEmailV2_em_producao_para_na_licenca()
        {
            string assunto = "V2 " + Guid.NewGuid().ToString("N");

            // Sends to the same local SMTP server, so the check below can show that nothing was
            // delivered.
            bool ok = nfe.EnviarEmailV2("emissor@empresa.example", "Empresa Teste", "cliente@destino.example", "", assunto, "Mensagem.", "",
                "127.0.0.1", Comum.PortaSmtp, "", "", 0, 0, 0, 0, out int cStat, out string msg, "11.222.333/0001-81", "CHAVE-DE-TESTE");

            Assert.False(ok);
            Assert.Equal(-99, cStat);
            Assert.StartsWith("NFSEnviarEmailV2: Erro ao consultar a licença", msg);
            // The license failure stops the call before any message reaches the server.
            Assert.DoesNotContain(servidores.Smtp.Mensagens, x => x.Mime.Contains(assunto));
        }

        [Fact]
        public void BuscarCargaTributariaIBPTProduto_em_producao_para_na_licenca()
        {
            bool ok = nfe.BuscarCargaTributariaIBPTProduto("TOKEN", "11.222.333/0001-81", "22021000", "SP", "0", "REFRIGERANTE DE COLA 2L", "UN", "10,50",
                "7891000000021", "CHAVE-DE-TESTE", out string retXml, out int cStat, out string msg, 1);

            Assert.False(ok);
            Assert.Equal(-99, cStat);
            Assert.StartsWith("NFeBuscarCargaTributariaIBPTProduto: Erro ao consultar a licença", msg);
            Assert.Equal("", retXml);
        }

        [Fact]
        public void NFeConsultarDadosCNPJ_em_producao_para_na_licenca()
        {
            // The last argument is a 128-character key made of "A".
            bool ok = nfe.NFeConsultarDadosCNPJ("33.000.167/0001-01", out string dados, out string msg, out int codRetorno, "TOKEN", "11222333000181",
                new string('A', 128));

            Assert.False(ok);
            Assert.Equal(-99, codRetorno);
            Assert.StartsWith("Erro ao consultar a licença", msg);
            // On a license failure, the data output stays empty.
            Assert.Equal("", dados);
        }
    }
}
