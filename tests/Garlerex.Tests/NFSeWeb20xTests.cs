/*
 * Runs the 20x web-service calls of NFSe_Util.Util end to end against the ServicoNFSe of the
 * shared ServidoresFixture, then reads back the lots and notes the server recorded. Rps numbers
 * and signs a GISS RPS from a template, Mensagem wraps content in a GISS root carrying the message
 * namespace and the tipos prefix, and Lote gathers signed RPS into lot 41. EnviarLote sends such a
 * lot so that later tests can query or cancel the notes it produced. Because the server is shared,
 * RPS numbers come from a static counter so that Nota finds exactly one note per number and
 * series, and a server setting changed by a test is restored in finally. Results are checked
 * through cResultado, the pipe-separated NFSe lists, the error lists and the request or
 * transmission text the library returns.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using NFSe_Util;
using Servidores;
using Xunit;

namespace Garlerex.Tests
{
    /// <summary>
    /// Serviços web da API 20x do NFSe_Util (ABRASF 2.04 por chamaWSTLS, configurada pela tabela de URLs), contra o
    /// servidor substituto: Jundiaí (padrão GISS, SOAP 1.1, mensagens em CDATA) do envio ao cancelamento; Nova Odessa
    /// (ABRASF, SOAP 1.2, mensagens em XML e assinadas) nos ramos genéricos. Sucesso da 20x: cResultado 0.
    /// </summary>
    [Collection("Servidores")]
    public class NFSeWeb20xTests
    {
        /// <summary>
        /// Giss is the namespace prefix: Mensagem appends the message name and -v2_04.xsd, so
        /// gerar-nfse-envio becomes Giss + "gerar-nfse-envio-v2_04.xsd", and the tipos prefix gets
        /// Giss + "tipos-v2_04.xsd".
        /// </summary>
        const string Jundiai = "3525904", NovaOdessa = "3533403", Cnpj = "11222333000181", Im = "12345678", Tomador = "11444777000161",
            Serie = "20X", Versao = "2.04", Giss = "http://www.giss.com.br/";
        /// <summary>
        /// Static because xUnit makes a new instance per test; Interlocked.Increment hands out 1,
        /// 2, 3 and so on across all tests of this class, so no two RPS sent to the shared server
        /// reuse a number in series 20X.
        /// </summary>
        static int ultimoRps;
        /// <summary>
        /// Comes from the collection fixture, so the lots, notes and PorPagina it holds persist
        /// from one test to the next.
        /// </summary>
        readonly ServicoNFSe servidor;
        readonly NFSeLibrary_Interface util = new NFSe_Util.Util();

        public NFSeWeb20xTests(ServidoresFixture s) { servidor = s.Http.NFSe; }

        /// <summary>RPS GISS 2.04 (Dados/NFSe/v2_giss_rps.xml) com número novo da série 20X, assinado pela referência.</summary>
        string Rps(out string numero)
        {
            // Increment returns the updated value, so the first RPS of a run is numbered 1.
            numero = Interlocked.Increment(ref ultimoRps).ToString();
            // The trimmed template is filled with the number and the series through string.Format.
            string rps = string.Format(Comum.Dado("NFSe/v2_giss_rps.xml").Trim(), numero, Serie);
            // Signs the element whose Id is "rps" plus the number; a failed signature stops the
            // test here with the library's message, not later at the server.
            rps = util.AssinarURI(rps, "rps" + numero, Comum.Certificado, out int c, out string msg);
            Assert.True(c == 5300, msg);
            return rps;
        }

        /// <summary>Mensagem GISS: raiz no namespace da mensagem (ex.: enviar-lote-rps-envio), tipos com o prefixo tipos.</summary>
        static string Mensagem(string raiz, string ns, string conteudo) =>
            "<" + raiz + " xmlns=\"" + Giss + ns + "-v2_04.xsd\" xmlns:tipos=\"" + Giss + "tipos-v2_04.xsd\">" + conteudo + "</" + raiz + ">";

        string Lote(string raiz, string ns, int quantos, out string primeiroRps)
        {
            var lista = new StringBuilder();
            // The out parameter must be assigned on every path, including quantos of 0, where the
            // loop never runs.
            primeiroRps = "";
            for (int i = 0; i < quantos; i++)
            {
                // Each call to Rps takes the next counter value, and tests in one class run one
                // after another, so a lot of two holds numbers k and k+1; tests below rely on
                // that.
                lista.Append(Rps(out string numero));
                if (i == 0) primeiroRps = numero;
            }
            // QuantidadeRps is written from quantos, so it always equals the number of RPS placed
            // in ListaRps.
            return Mensagem(raiz, ns, "<LoteRps Id=\"lote41\" versao=\"2.04\"><tipos:NumeroLote>41</tipos:NumeroLote><tipos:Prestador><tipos:CpfCnpj><tipos:Cnpj>"
                + Cnpj + "</tipos:Cnpj></tipos:CpfCnpj><tipos:InscricaoMunicipal>" + Im + "</tipos:InscricaoMunicipal></tipos:Prestador><tipos:QuantidadeRps>"
                + quantos + "</tipos:QuantidadeRps><tipos:ListaRps>" + lista + "</tipos:ListaRps></LoteRps>");
        }

        /// <summary>
        /// Sends a lot to Jundiaí for tests that need notes already issued, fails unless the code
        /// is 0, and returns the protocol the server assigned.
        /// </summary>
        string EnviarLote(out string primeiroRps, int quantos = 2)
        {
            string lote = Lote("EnviarLoteRpsEnvio", "enviar-lote-rps-envio", quantos, out primeiroRps);
            // Environment 2; with 1 and no license key the call is refused with 5603, as the last
            // test checks.
            util.EnviaLoteRPS20x(Jundiai, Comum.Certificado, 2, Versao, ref lote, out int c, out string msg, Cnpj, out _, out _,
                out string protocolo, out _, out _, out _, "", "", "", "");
            Assert.True(c == 0, msg);
            return protocolo;
        }

        /// <summary>
        /// Single throws when no note or several notes match, so this also asserts that the server
        /// issued exactly one note for the RPS.
        /// </summary>
        NotaEmitida Nota(string rps) => servidor.Notas.Single(n => n.NumeroRps == rps && n.SerieRps == Serie);

        /// <summary>
        /// Second precision, no offset and invariant culture: the form used to compare dates
        /// returned by the library with the server's DateTime values.
        /// </summary>
        static string Texto(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>
        /// Keeps the first pipe field of each non-empty line, e.g. "101|a|b\r\n102|c" gives {"101",
        /// "102"}.
        /// </summary>
        static string[] Numeros(string listaNFSe) =>
            listaNFSe.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('|')[0]).ToArray();

        [Fact]
        public void EnviaLoteRPS20x_envia_o_lote_e_devolve_o_protocolo()
        {
            string lote = Lote("EnviarLoteRpsEnvio", "enviar-lote-rps-envio", 2, out string rps);

            util.EnviaLoteRPS20x(Jundiai, Comum.Certificado, 2, Versao, ref lote, out int c, out string msg, Cnpj, out string nrLote,
                out string dataRecebimento, out string protocolo, out string lista, out string tx, out _, "", "", "", "");

            Assert.True(c == 0, msg);
            // Finding the lot by the returned protocol proves it is the protocol the server
            // assigned.
            LoteRecebido recebido = servidor.Lotes.Single(l => l.Protocolo == protocolo);
            Assert.Equal("41", nrLote);
            Assert.Equal(Texto(recebido.DataRecebimento), dataRecebimento);
            // The server kept both RPS in order, numbered rps and rps+1 by the shared counter.
            Assert.Equal(new[] { rps, (int.Parse(rps) + 1).ToString() }, recebido.Notas.Select(n => n.NumeroRps));
            // An empty error list; refusals appear in it as lines such as E10|..., as the last
            // test shows.
            Assert.Equal("", lista);
            // operação, namespaces e CDATA vêm da tabela de URLs
            Assert.Contains("<nfse:RecepcionarLoteRpsRequest><nfseCabecMsg><![CDATA[<cabecalho xmlns=\"" + Giss + "cabecalho-v2_04.xsd\" versao=\"2.04\">", tx);
        }

        [Fact]
        public void EnviaLoteRPSSincrono20x_devolve_as_NFSe()
        {
            string lote = Lote("EnviarLoteRpsSincronoEnvio", "enviar-lote-rps-sincrono-envio", 2, out string rps);

            util.EnviaLoteRPSSincrono20x(Jundiai, Comum.Certificado, 2, Versao, ref lote, out int c, out string msg, Cnpj, out string nrLote, out _,
                out string protocolo, out string listaNFSe, out string alertas, out string lista, out string listaLote, out _, out _, "", "", "", "");

            Assert.True(c == 0, msg);
            Assert.Equal("41", nrLote);
            // Compares the NFSe numbers the server stored for the lot, in its order, with the
            // order of the lines in the returned list.
            Assert.Equal(servidor.Lotes.Single(l => l.Protocolo == protocolo).Notas.Select(n => n.Numero.ToString()), Numeros(listaNFSe));
            // Each list line also carries the RPS number and the series between pipes.
            Assert.Contains("|" + rps + "|" + Serie + "|", listaNFSe);
            Assert.Equal("", alertas + lista + listaLote);
        }

        [Fact]
        public void GerarNFSeEnvio20x_emite_a_NFSe_do_RPS()
        {
            string gerar = Mensagem("GerarNfseEnvio", "gerar-nfse-envio", Rps(out string rps));

            string xml = util.GerarNFSeEnvio20x(Jundiai, Comum.Certificado, 2, Versao, ref gerar, out int c, out string msg, out string listaNFSe,
                out string lista, out string alertas, out _, out _, "", "", "", "");

            Assert.True(c == 0, msg);
            NotaEmitida nota = Nota(rps);
            // The list line begins with the number, emission time, verification code and RPS
            // number, all taken from the note the server recorded.
            Assert.StartsWith(nota.Numero + "|" + Texto(nota.DataEmissao) + "|" + nota.CodigoVerificacao + "|" + rps + "|", listaNFSe);
            Assert.Contains("<GerarNfseResposta xmlns=\"" + Giss + "gerar-nfse-resposta-v2_04.xsd\">", xml);
            Assert.Equal("", lista + alertas);
        }

        [Fact]
        public void ConsultaLoteRPS20x_devolve_a_situacao_e_as_NFSe_do_lote()
        {
            string protocolo = EnviarLote(out _);

            util.ConsultaLoteRPS20x(Jundiai, Comum.Certificado, 2, Versao, out string msgDados, out int c, out string msg, Cnpj, Im, protocolo,
                out string situacao, out string listaNFSe, out _, out string lista, out _, out _, out _, "", "", "", "");

            Assert.True(c == 0, msg);
            Assert.Equal("4", situacao);
            Assert.Equal(servidor.Lotes.Single(l => l.Protocolo == protocolo).Notas.Select(n => n.Numero.ToString()), Numeros(listaNFSe));
            Assert.Equal("", lista);
            // msgDados returns the request the library built, here rooted in the GISS consult-lot
            // namespace.
            Assert.StartsWith("<ConsultarLoteRpsEnvio xmlns=\"" + Giss + "consultar-lote-rps-envio-v2_04.xsd\"", msgDados);
        }

        [Fact]
        public void ConsultaNFSeRPS20x_devolve_a_NFSe_do_RPS()
        {
            // Only the first RPS number is needed; the lot's second note is left unused.
            EnviarLote(out string rps);

            util.ConsultaNFSeRPS20x(Jundiai, Comum.Certificado, 2, Versao, out _, out int c, out string msg, Cnpj, Im, rps, Serie, "1",
                out string listaNFSe, out string lista, out _, out _, "", "", "", "");

            Assert.True(c == 0, msg);
            Assert.Equal(new[] { Nota(rps).Numero.ToString() }, Numeros(listaNFSe));
            Assert.Equal("", lista);
        }

        [Fact]
        public void Consultas_por_servico_prestado_e_por_faixa_filtram_as_NFSe()
        {
            EnviarLote(out string rps);
            // The NFSe number the server gave the first RPS, used as the filter value below.
            int n = Nota(rps).Numero;

            // Only the NFSe number filter is set; the last string before the outputs is page 1.
            util.ConsultaNFSeServicoPrestado20x(Jundiai, Comum.Certificado, 2, Versao, out _, out int c, out string msg, Cnpj, Im, n.ToString(),
                "", "", "", "", "", "", "", "", "", "", "1", out string listaNFSe, out string proxima, out string lista, out _, out _, "", "", "", "");
            Assert.True(c == 0, msg);
            Assert.Equal(new[] { n.ToString() }, Numeros(listaNFSe));
            Assert.Equal("", proxima + lista);

            // The range n to n+1 must return the notes of both RPS, so the server is expected to
            // have numbered the lot's notes consecutively.
            util.ConsultaNFSeFaixa20x(Jundiai, Comum.Certificado, 2, Versao, out string msgDados, out c, out msg, Cnpj, Im, n.ToString(), (n + 1).ToString(), "1",
                out listaNFSe, out proxima, out lista, out _, out _, "", "", "", "");
            Assert.True(c == 0, msg);
            Assert.Equal(new[] { n.ToString(), Nota((int.Parse(rps) + 1).ToString()).Numero.ToString() }, Numeros(listaNFSe));
            Assert.Equal("", proxima + lista);
            // The request text shows the range element built from the two limits.
            Assert.Contains("<Faixa><NumeroNfseInicial>" + n + "</NumeroNfseInicial><NumeroNfseFinal>" + (n + 1) + "</NumeroNfseFinal></Faixa>", msgDados);
        }

        [Fact]
        public void ConsultaNFSeServicoTomado20x_devolve_as_NFSe_do_consulente()
        {
            EnviarLote(out string rps);
            int n = Nota(rps).Numero;

            // The first CNPJ becomes the Consulente of the request, as checked below.
            util.ConsultaNFSeServicoTomado20x(Jundiai, Comum.Certificado, 2, Versao, out string msgDados, out int c, out string msg, Tomador, "", "", Cnpj, "", Im,
                n.ToString(), "", "", "", "", "", "", "", "", "", "", "1", out string listaNFSe, out string proxima, out string lista, out _, out _, "", "", "", "");

            Assert.True(c == 0, msg);
            Assert.Equal(new[] { n.ToString() }, Numeros(listaNFSe));
            Assert.Equal("", proxima + lista);
            Assert.Contains("<Consulente><tipos:CpfCnpj><tipos:Cnpj>" + Tomador + "</tipos:Cnpj></tipos:CpfCnpj></Consulente>", msgDados);
        }

        [Fact]
        public void CancelaNFSe20x_cancela_com_o_pedido_GISS_assinado()
        {
            EnviarLote(out string rps);
            NotaEmitida nota = Nota(rps);

            // Cancels the note issued for the first RPS of a fresh lot.
            util.CancelaNFSe20x(Jundiai, Comum.Certificado, 2, Versao, out string msgDados, out int c, out string msg, Cnpj, Im, nota.Numero.ToString(), Jundiai, "1",
                out string nfseCancelamento, out string dataHora, out string lista, out _, out _, "", "", "", "");

            Assert.True(c == 0, msg);
            // dataHora must equal the cancellation time the server stored, formatted by Texto.
            Assert.Equal(Texto(nota.Cancelamento.Value), dataHora);
            Assert.Contains("<Numero>" + nota.Numero + "</Numero>", nfseCancelamento);
            Assert.Equal("", lista);
            // The signature is looked for only after the closing InfPedidoCancelamento tag, so it
            // must follow that block; if the tag were absent, IndexOf gives -1 and Substring
            // throws.
            Assert.Contains("<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\">", msgDados.Substring(msgDados.IndexOf("</tipos:InfPedidoCancelamento>")));
            Assert.True(Comum.AssinaturaConfere(msgDados, ""));
        }

        [Fact]
        public void Consultas_paginadas_informam_a_proxima_pagina()
        {
            // Three notes, with the page size of 2 set below, split into pages of 2 and 1.
            string protocolo = EnviarLote(out _, 3);
            string[] numeros = servidor.Lotes.Single(l => l.Protocolo == protocolo).Notas.Select(n => n.Numero.ToString()).ToArray();
            // Local date, used below as both the start and the end of the date filters.
            string hoje = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // PorPagina is server state shared with other tests, so finally restores it to 50 even
            // when an assertion fails.
            servidor.PorPagina = 2;
            try
            {
                util.ConsultaNFSeFaixa20x(Jundiai, Comum.Certificado, 2, Versao, out _, out int c, out string msg, Cnpj, Im, numeros[0], numeros[2], "1",
                    out string listaNFSe, out string proxima, out _, out _, out _, "", "", "", "");
                Assert.True(c == 0, msg);
                Assert.Equal(numeros.Take(2), Numeros(listaNFSe));
                // Page 1 carries the first two numbers and points to page 2.
                Assert.Equal("2", proxima);
                util.ConsultaNFSeFaixa20x(Jundiai, Comum.Certificado, 2, Versao, out _, out c, out msg, Cnpj, Im, numeros[0], numeros[2], "2",
                    out listaNFSe, out proxima, out _, out _, out _, "", "", "", "");
                // Page 2 holds the remaining note, and an empty proxima ends the paging.
                Assert.Equal(new[] { numeros[2] }, Numeros(listaNFSe));
                Assert.Equal("", proxima);

                // Today's window covers at least the three notes of this test, more than one page
                // of 2, so a next page must be announced.
                util.ConsultaNFSeServicoPrestado20x(Jundiai, Comum.Certificado, 2, Versao, out _, out c, out msg, Cnpj, Im, "", hoje, hoje,
                    "", "", "", "", "", "", "", "", "1", out _, out proxima, out _, out _, out _, "", "", "", "");
                Assert.Equal("2", proxima);
                // The taken-services query pages the same way over the same date window.
                util.ConsultaNFSeServicoTomado20x(Jundiai, Comum.Certificado, 2, Versao, out _, out c, out msg, Tomador, "", "", Cnpj, "", Im, "", hoje, hoje,
                    "", "", "", "", "", "", "", "", "1", out _, out proxima, out _, out _, out _, "", "", "", "");
                Assert.Equal("2", proxima);
            }
            finally { servidor.PorPagina = 50; }
        }

        [Fact]
        public void Padrao_ABRASF_em_SOAP_12_assina_a_consulta_e_o_cancelamento()
        {
            // The lot goes through Jundiaí, yet the Nova Odessa query below finds its note because
            // both municipalities talk to the same ServicoNFSe.
            EnviarLote(out string rps);
            NotaEmitida nota = Nota(rps);

            util.ConsultaNFSeRPS20x(NovaOdessa, Comum.Certificado, 2, Versao, out string msgDados, out int c, out string msg, Cnpj, Im, rps, Serie, "1",
                out string listaNFSe, out _, out string tx, out _, "", "", "", "");
            Assert.True(c == 0, msg);
            Assert.Equal(new[] { nota.Numero.ToString() }, Numeros(listaNFSe));
            // In this configuration the request is in the ABRASF namespace and, per the next
            // check, carries a verifiable signature.
            Assert.StartsWith("<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">", msgDados);
            Assert.True(Comum.AssinaturaConfere(msgDados, ""));
            // The header travels as XML inside nfseCabecMsg without CDATA, unlike the Jundiaí
            // transmission checked earlier.
            Assert.Contains("<soap:Body><nfse:ConsultarNfsePorRps><nfseCabecMsg><cabecalho ", tx);

            // Cancelling the same note through Nova Odessa exercises that municipality's
            // cancellation branch.
            util.CancelaNFSe20x(NovaOdessa, Comum.Certificado, 2, Versao, out msgDados, out c, out msg, Cnpj, Im, nota.Numero.ToString(), NovaOdessa, "2",
                out _, out string dataHora, out string lista, out _, out _, "", "", "", "");
            Assert.True(c == 0, msg);
            Assert.Equal(Texto(nota.Cancelamento.Value), dataHora);
            Assert.Equal("", lista);
            // The cancellation signature must reference the Id Cancelamento_ followed by the
            // provider CNPJ.
            Assert.True(Comum.AssinaturaConfere(msgDados, "#Cancelamento_" + Cnpj));
        }

        [Fact]
        public void Entradas_invalidas_e_recusas_do_servidor()
        {
            // One single-RPS lot, reused by four calls that must all be refused before sending.
            string lote = Lote("EnviarLoteRpsEnvio", "enviar-lote-rps-envio", 1, out _);
            // Counting the lots now lets the check below prove that no refused call reached the
            // server.
            int lotes = servidor.Lotes.Count;
            // An empty CNPJ gives 5605.
            util.EnviaLoteRPS20x(Jundiai, Comum.Certificado, 2, Versao, ref lote, out int c, out string msg, "", out _, out _, out _, out _, out _, out _, "", "", "", "");
            Assert.Equal(5605, c);
            // A CNPJ differing from the lot's in its last digit gives 5606.
            util.EnviaLoteRPS20x(Jundiai, Comum.Certificado, 2, Versao, ref lote, out c, out msg, "11222333000182", out _, out _, out _, out _, out _, out _, "", "", "", "");
            Assert.Equal(5606, c);
            // Environment 1 without a license key gives 5603.
            util.EnviaLoteRPS20x(Jundiai, Comum.Certificado, 1, Versao, ref lote, out c, out msg, Cnpj, out _, out _, out _, out _, out _, out _, "", "", "", "");
            Assert.Equal(5603, c);
            // Nova Odessa não tem RecepcionarLoteRps na tabela de URLs
            util.EnviaLoteRPS20x(NovaOdessa, Comum.Certificado, 2, Versao, ref lote, out c, out msg, Cnpj, out _, out _, out _, out _, out _, out _, "", "", "", "");
            Assert.Equal(5203, c);
            Assert.Equal(lotes, servidor.Lotes.Count);

            // repetido holds the same text as gerar, so the second call resends the same RPS even
            // if the first call rewrites gerar through ref.
            string gerar = Mensagem("GerarNfseEnvio", "gerar-nfse-envio", Rps(out _)), repetido = gerar;
            util.GerarNFSeEnvio20x(Jundiai, Comum.Certificado, 2, Versao, ref gerar, out c, out msg, out _, out _, out _, out _, out _, "", "", "", "");
            // The server refuses the repeated RPS, yet c stays 0: server refusals arrive as
            // E-coded lines in lista, not as a result code.
            util.GerarNFSeEnvio20x(Jundiai, Comum.Certificado, 2, Versao, ref repetido, out c, out msg, out string listaNFSe, out string lista, out string alertas,
                out _, out _, "", "", "", "");
            Assert.Equal(0, c);
            Assert.StartsWith("E10|", lista);
            Assert.Equal("", listaNFSe + alertas);

            // Protocol 999 belongs to no lot; the server reports E86, with no situation and no
            // NFSe.
            util.ConsultaLoteRPS20x(Jundiai, Comum.Certificado, 2, Versao, out _, out c, out msg, Cnpj, Im, "999", out string situacao, out listaNFSe,
                out _, out lista, out _, out _, out _, "", "", "", "");
            Assert.StartsWith("E86|", lista);
            Assert.Equal("", situacao + listaNFSe);

            // Number 999999 matches no issued note, giving E78 and empty outputs.
            util.CancelaNFSe20x(Jundiai, Comum.Certificado, 2, Versao, out _, out c, out msg, Cnpj, Im, "999999", Jundiai, "1",
                out string nfseCancelamento, out string dataHora, out lista, out _, out _, "", "", "", "");
            Assert.StartsWith("E78|", lista);
            Assert.Equal("", nfseCancelamento + dataHora);
        }
    }
}
