/*
 * Runs the first NFS-e API end to end against the substitute server held by the shared
 * ServidoresFixture, calling some services through NFSeDLL and others through NFSe_Util.Util.
 * LoteTXT rewrites the sample TXT batch with fresh RPS numbers, and EnviarLote turns it into
 * Joinville batch XML with geraLoteRPS and sends it. Most tests then find what the server recorded
 * (servidor.Lotes, servidor.Notas) by protocol or RPS number and compare it with what the library
 * returned. The static RPS counter is the only state shared between tests, and it keeps RPS
 * numbers distinct so the Single lookups match one entry.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using NFSe_DLL.Dll;
using NFSe_Util;
using Servidores;
using Xunit;

namespace Garlerex.Tests
{
    /// <summary>
    /// Serviços web da primeira API de NFS-e (ABRASF 1), pelo NFSeDLL e pelo NFSe_Util.Util, contra o servidor
    /// substituto: Joinville (WebISS, proxy gerado) do envio ao cancelamento; Abreu e Lima (SimplISS, login no
    /// lugar do certificado, chamaWSHTTP) no envio.
    /// </summary>
    [Collection("Servidores")]
    public class NFSeWebV1Tests
    {
        /// <summary>
        /// Cnpj and Im go into every request; Serie is written into each RPS by LoteTXT and used
        /// again to find notes on the server.
        /// </summary>
        const string Joinville = "4209102", AbreuLima = "2600054", Cnpj = "11222333000181", Im = "12345678", Serie = "V1";
        /// <summary>
        /// Static so RPS numbers keep rising across all test instances of the class; it starts at
        /// zero and is changed only through Interlocked, so two calls never get the same number.
        /// </summary>
        static int ultimoRps;
        readonly ServicoNFSe servidor;
        readonly NFSeLibrary_Interface util = new NFSe_Util.Util();
        readonly INFSeDLL dll = new NFSeDLL();
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder and fixed
        /// names like lote.xml and resposta.xml do not collide.
        /// </summary>
        readonly string pasta = Comum.NovaPasta();

        public NFSeWebV1Tests(ServidoresFixture s) { servidor = s.Http.NFSe; }

        /// <summary>Lote TXT de exemplo com RPS ainda não enviados (série V1); no SimplISS cada RPS leva um item de serviço.</summary>
        static string LoteTXT(string cMunicipio, out string primeiroRps)
        {
            // The sample is split on CRLF and joined back with CRLF, so the layout is kept apart
            // from the rewritten fields.
            string[] linhas = Comum.LoteTXT("lote_v1.txt", cMunicipio).Split(new[] { "\r\n" }, StringSplitOptions.None);
            primeiroRps = "";
            for (int i = 0; i < linhas.Length; i++)
            {
                // Each line takes the next counter value: with ultimoRps at 4, the first line
                // becomes RPS 5 and the second RPS 6, and primeiroRps keeps "5".
                string numero = Interlocked.Increment(ref ultimoRps).ToString();
                if (i == 0) primeiroRps = numero;
                // The first 20 characters are replaced, 15 for the zero-padded RPS number and 5
                // for the series padded with spaces, e.g. "000000000000005" + "V1   ". For Abreu e
                // Lima a 100-character description, a 15-character "1" padded left and a fixed
                // 15-digit value are appended.
                linhas[i] = numero.PadLeft(15, '0') + Serie.PadRight(5) + linhas[i].Substring(20)
                    + (cMunicipio == AbreuLima ? "Suporte".PadRight(100) + "1".PadLeft(15) + "000000000150000" : "");
            }
            return string.Join("\r\n", linhas);
        }

        /// <summary>Gera o lote de Joinville com geraLoteRPS, grava-o e o envia pelo NFSeDLL; devolve o protocolo.</summary>
        string EnviarLote(out string arquivoLote, out string primeiroRps, out string nrLote)
        {
            // Batch number "31" goes in here and comes back as nrLote from the send; r must be
            // 5800, and msg plus erros are shown when it is not.
            string lote = util.geraLoteRPS(LoteTXT(Joinville, out primeiroRps), "31", Comum.Certificado, Joinville, out int r, out string msg, out string erros, "");
            Assert.True(r == 5800, msg + erros);
            arquivoLote = Path.Combine(pasta, "lote.xml");
            // The DLL send takes a file path, not the XML text, so the batch is written first; the
            // path is returned so later queries can pass the same file.
            File.WriteAllText(arquivoLote, lote);
            string msgResultado = "";
            // The response is written to resposta.xml, and the protocol out value is what ties
            // this send to servidor.Lotes; the production test passes 1 where this passes 2.
            dll.EnviaLoteRPSAssinc(Joinville, Comum.Certificado, 2, "1.00", arquivoLote, Path.Combine(pasta, "resposta.xml"), out int cd, ref msgResultado,
                Cnpj, out nrLote, out _, out string protocolo, out _, "", "", "", "");
            Assert.True(cd == 5000, msgResultado);
            return protocolo;
        }

        /// <summary>
        /// Single throws on zero or several matches, so this relies on the counter keeping RPS
        /// numbers unique within series V1.
        /// </summary>
        NotaEmitida Nota(string rps) => servidor.Notas.Single(n => n.NumeroRps == rps && n.SerieRps == Serie);

        [Fact]
        public void EnviaLoteRPSAssinc_envia_o_lote_gerado_e_devolve_o_protocolo()
        {
            string protocolo = EnviarLote(out _, out string rps, out string nrLote);

            LoteRecebido recebido = servidor.Lotes.Single(l => l.Protocolo == protocolo);
            Assert.Equal("31", nrLote);
            Assert.Equal(4, recebido.Situacao);
            // The sample batch yields two RPS with consecutive numbers, so the server must hold
            // exactly rps and rps+1 in that order, e.g. "5" and "6".
            Assert.Equal(new[] { rps, (int.Parse(rps) + 1).ToString() }, recebido.Notas.Select(n => n.NumeroRps));
            // a resposta do serviço fica no arquivo de resposta
            Assert.Contains("<Protocolo>" + protocolo + "</Protocolo>", File.ReadAllText(Path.Combine(pasta, "resposta.xml")));
        }

        [Fact]
        public void EnviaLoteRPS_SimplISS_usa_o_login_no_lugar_do_certificado()
        {
            // Same builder for Abreu e Lima with batch number "32"; its lines carry the extra
            // service item added by LoteTXT.
            string lote = util.geraLoteRPS(LoteTXT(AbreuLima, out string rps), "32", Comum.Certificado, AbreuLima, out int r, out string msg, out string erros, "");
            Assert.True(r == 5800, msg + erros);

            // a senha com "&" vai escapada no envelope
            util.EnviaLoteRPS(AbreuLima, "CNPJ|" + Cnpj + "|s&nha", 2, "1.00", ref lote, out int c, out msg, Cnpj,
                out string nrLote, out string dataRecebimento, out string protocolo, out string lista, "", "", "", "");

            // The credential string "CNPJ|<cnpj>|s&nha" took the place of the certificate, and
            // this Util call takes the batch XML by ref instead of a file path.
            Assert.True(c == 5000, msg);
            LoteRecebido recebido = servidor.Lotes.Single(l => l.Protocolo == protocolo);
            Assert.Equal("32", nrLote);
            // The reception time comes back as text in yyyy-MM-ddTHH:mm:ss and must equal the time
            // the server stored, to the second.
            Assert.Equal(recebido.DataRecebimento.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture), dataRecebimento);
            Assert.Equal(rps, recebido.Notas[0].NumeroRps);
            // Errors come back in this list as "code|text" entries (see
            // Mensagem_de_erro_do_servidor_vem_em_listaMensagemRetorno), so empty means the
            // service returned none.
            Assert.Equal("", lista);
        }

        [Fact]
        public void ConsultarSituacaoLoteRPS_informa_o_lote_processado()
        {
            string protocolo = EnviarLote(out string arquivoLote, out _, out _);

            // The lot file that was sent is passed in, and the XML actually posted comes back in
            // xmlEnvio for the last check.
            bool ok = dll.ConsultarSituacaoLoteRPS(Joinville, Comum.Certificado, 2, "1.00", out string xmlEnvio, arquivoLote, out _, out int c, out string msg,
                Cnpj, Im, protocolo, out string nrLote, out string situacao, out _, "", "", "", "");

            Assert.True(ok && c == 5000, msg);
            Assert.Equal("31", nrLote);
            // The situation comes back as text; "4" matches the numeric 4 the server stores for a
            // processed batch in the first test.
            Assert.Equal("4", situacao);
            // mesmo namespace das demais mensagens WebISS (o do lote)
            Assert.Contains("<ConsultarSituacaoLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse\">", xmlEnvio);
        }

        [Fact]
        public void ConsultarLoteRPS_devolve_as_NFSe_do_lote()
        {
            string protocolo = EnviarLote(out _, out string rps, out _);
            // xmlEnvio is passed by ref and so must be initialised before the call.
            string xmlEnvio = "";

            bool ok = dll.ConsultarLoteRPS(Joinville, Comum.Certificado, 2, "1.00", ref xmlEnvio, out string xmlRetorno, out int c, out string msg,
                Cnpj, Im, protocolo, out string lista, "", "", "", "");

            Assert.True(ok && c == 5000, msg);
            Assert.Equal("", lista);
            // Each note of the batch, found on the server by protocol, must appear with its number
            // immediately followed by its verification code.
            foreach (NotaEmitida n in servidor.Lotes.Single(l => l.Protocolo == protocolo).Notas)
                Assert.Contains("<Numero>" + n.Numero + "</Numero><CodigoVerificacao>" + n.CodigoVerificacao + "</CodigoVerificacao>", xmlRetorno);
        }

        [Fact]
        public void ConsultarNFSeRPS_devolve_a_NFSe_do_RPS()
        {
            EnviarLote(out string arquivoLote, out string rps, out _);
            string xmlEnvio = "";

            // Queries by RPS number, series and the literal "1", writing the answer to nfse.xml as
            // well as returning it.
            bool ok = dll.ConsultarNFSeRPS(Joinville, Comum.Certificado, 2, "1.00", ref xmlEnvio, arquivoLote, Path.Combine(pasta, "nfse.xml"), out int c, out string msg,
                out string xmlRetorno, Cnpj, Im, rps, Serie, "1", out _, "", "", "", "");

            Assert.True(ok && c == 5000, msg);
            // The first check finds the NFS-e number the server assigned, the second the RPS
            // number followed by its series.
            Assert.Contains("<Numero>" + Nota(rps).Numero + "</Numero>", xmlRetorno);
            Assert.Contains("<Numero>" + rps + "</Numero><Serie>" + Serie + "</Serie>", xmlRetorno);
            Assert.Equal(xmlRetorno, File.ReadAllText(Path.Combine(pasta, "nfse.xml")));
        }

        [Fact]
        public void ConsultaNFSe_filtra_pelo_numero()
        {
            EnviarLote(out _, out string rps, out _);
            NotaEmitida nota = Nota(rps);
            string msgDados = "";

            // Only the NFS-e number is filled in; the nine empty strings after it are left blank,
            // and the answer must contain exactly one CompNfse.
            string xml = util.ConsultaNFSe(Joinville, Comum.Certificado, 2, "1.00", ref msgDados, out int c, out string msg, Cnpj, Im, nota.Numero.ToString(),
                "", "", "", "", "", "", "", "", "", out string lista, "", "", "", "");

            Assert.True(c == 5000, msg);
            Assert.Equal("", lista);
            Assert.Single(Regex.Matches(xml, "<CompNfse>").Cast<Match>());
            Assert.Contains("<CodigoVerificacao>" + nota.CodigoVerificacao + "</CodigoVerificacao>", xml);
        }

        [Fact]
        public void CancelarNFSe_cancela_e_a_consulta_mostra_o_cancelamento()
        {
            EnviarLote(out string arquivoLote, out string rps, out _);
            NotaEmitida nota = Nota(rps);

            // Cancels by the server-assigned NFS-e number with the reason "Erro na emissão";
            // msgDados comes back holding the signed request.
            dll.CancelarNFSe(Joinville, Comum.Certificado, 2, "1.00", out string msgDados, out int c, out string msg, Cnpj, Im, nota.Numero.ToString(), "", "1",
                "Erro na emissão", out string sucesso, out string dataHora, out string lista, "", "", "", "");

            Assert.True(c == 5000, msg);
            Assert.Equal("true", sucesso);
            // Value throws if the server recorded no cancellation, so this also checks that the
            // cancel reached it.
            Assert.Equal(nota.Cancelamento.Value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture), dataHora);
            // The request's signature must reference the element id "Cancelamento_" followed by
            // the NFS-e number.
            Assert.True(Comum.AssinaturaConfere(msgDados, "#Cancelamento_" + nota.Numero));
            string xmlEnvio = "";
            // Queries the same RPS again with the same lot file; the answer must now carry an
            // NfseCancelamento block.
            dll.ConsultarNFSeRPS(Joinville, Comum.Certificado, 2, "1.00", ref xmlEnvio, arquivoLote, Path.Combine(pasta, "nfse.xml"), out c, out msg,
                out string xmlRetorno, Cnpj, Im, rps, Serie, "1", out _, "", "", "", "");
            Assert.Contains("<NfseCancelamento>", xmlRetorno);
        }

        [Fact]
        public void GerarNFSe_emite_a_NFSe_do_RPS_assinado()
        {
            string lote = util.geraLoteRPS(LoteTXT(Joinville, out string rps), "33", Comum.Certificado, Joinville, out int r, out string msg, out string erros, "");
            // Non-greedy match with Singleline, so "." crosses line breaks and only the first Rps
            // element, with its attributes, is taken and wrapped in a GerarNfseEnvio root; the
            // batch's second RPS is not sent.
            string msgDados = "<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse\">"
                + Regex.Match(lote, "<Rps .*?</Rps>", RegexOptions.Singleline).Value + "</GerarNfseEnvio>";

            // Emission returns its code directly and fills cabecalho with a header that must
            // declare the ABRASF namespace.
            int c = util.GerarNFSe(Joinville, Comum.Certificado, 2, out string cabecalho, ref msgDados, out string retorno, out msg, "", "", "", "");

            Assert.True(c == 5000, msg);
            Assert.Contains("<Numero>" + Nota(rps).Numero + "</Numero>", retorno);
            Assert.Contains("xmlns=\"http://www.abrasf.org.br/nfse\"", cabecalho);
        }

        [Fact]
        public void Erros_de_entrada_municipio_e_CNPJ()
        {
            // A bare envelope is enough because each call here is expected to stop at its input
            // checks; an empty municipality gives 5601.
            string msgDados = "<EnviarLoteRpsEnvio/>";
            util.EnviaLoteRPS("", Comum.Certificado, 2, "1.00", ref msgDados, out int c, out string msg, Cnpj, out _, out _, out _, out _, "", "", "", "");
            Assert.Equal(5601, c);

            // The CNPJ differs from Cnpj only in the last digit and gives 5606.
            dll.CancelarNFSe(Joinville, Comum.Certificado, 2, "1.00", out _, out c, out msg, "11222333000182", Im, "1", "", "1", "x",
                out _, out _, out _, "", "", "", "");
            Assert.Equal(5606, c);

            // município WebISS sem endereço na tabela de URLs
            util.ConsultaNFSe("3302403", Comum.Certificado, 2, "1.00", ref msgDados, out c, out msg, Cnpj, Im, "1",
                "", "", "", "", "", "", "", "", "", out _, "", "", "", "");
            Assert.Equal(5203, c);
        }

        [Fact]
        public void Mensagem_de_erro_do_servidor_vem_em_listaMensagemRetorno()
        {
            string xmlEnvio = "";
            // Protocol "999" belongs to no batch: the call still reports 5000, and the server's
            // error arrives in lista as an entry starting "E86|".
            dll.ConsultarLoteRPS(Joinville, Comum.Certificado, 2, "1.00", ref xmlEnvio, out _, out int c, out string msg, Cnpj, Im, "999", out string lista, "", "", "", "");
            Assert.Equal(5000, c);
            Assert.StartsWith("E86|", lista);

            // Cancelling a number the server never issued yields an "E78|" entry and leaves
            // sucesso and dataHora empty.
            dll.CancelarNFSe(Joinville, Comum.Certificado, 2, "1.00", out _, out c, out msg, Cnpj, Im, "999999", "", "1", "x",
                out string sucesso, out string dataHora, out lista, "", "", "", "");
            Assert.StartsWith("E78|", lista);
            Assert.Equal("", sucesso + dataHora);
        }

        [Fact]
        public void Producao_sem_licenca_e_recusada_antes_do_servidor()
        {
            // Counts taken before the calls; if they are unchanged afterwards, neither request
            // reached the server.
            int lotes = servidor.Lotes.Count, canceladas = servidor.Notas.Count(n => n.Cancelamento != null);
            string arquivo = Path.Combine(pasta, "lote.xml"), msg = "";
            File.WriteAllText(arquivo, "<EnviarLoteRpsEnvio/>");

            // Environment 1 on the same send EnviarLote makes with 2; the send answers -99 while
            // the cancel below answers 5603.
            dll.EnviaLoteRPSAssinc(Joinville, Comum.Certificado, 1, "1.00", arquivo, Path.Combine(pasta, "resposta.xml"), out int c, ref msg,
                Cnpj, out _, out _, out _, out _, "", "", "", "");
            Assert.Equal(-99, c);

            dll.CancelarNFSe(Joinville, Comum.Certificado, 1, "1.00", out _, out c, out msg, Cnpj, Im, "1", "", "1", "x", out _, out _, out _, "", "", "", "");
            Assert.Equal(5603, c);
            Assert.Equal(lotes, servidor.Lotes.Count);
            Assert.Equal(canceladas, servidor.Notas.Count(n => n.Cancelamento != null));
        }
    }
}
