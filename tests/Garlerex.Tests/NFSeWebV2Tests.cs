/*
 * Exercises the v2 web-service calls of NFSe_Util.Util and NFSeDLL against the substitute HTTP
 * server, mostly for one municipality code. Lote builds each request from an example text, with
 * RPS numbers taken from a static counter, and signs it through geraLoteRPS_v2. EnviarLote sends
 * such a batch so that later queries, cancellation and substitution have issued notes to act on.
 * Results are checked against the notes and batches the server recorded. Dispose puts back the
 * global certificate callback captured when the instance was created, because the library calls
 * change it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Threading;
using System.Xml.Linq;
using NFSe_DLL.Dll;
using NFSe_Util;
using Servidores;
using Xunit;

namespace Garlerex.Tests
{
    /// <summary>
    /// Serviços web da API v2 do NFSe_Util (ABRASF 2.0x), pelo NFSe_Util.Util e pelo NFSeDLL, contra o servidor
    /// substituto: João Pessoa (família JP, proxy gerado WSJPessoa), do lote de geraLoteRPS_v2 ao cancelamento;
    /// o envio síncrono e os serviços tomados pelo envelope ABRASF genérico.
    /// </summary>
    [Collection("Servidores")]
    public class NFSeWebV2Tests : IDisposable
    {
        /// <summary>
        /// Cnpj and Im identify the provider in requests, Tomador is the consulting party, Serie
        /// tags every RPS built here, and Versao is the layout version sent with each call.
        /// </summary>
        const string JoaoPessoa = "2507507", Cnpj = "11222333000181", Im = "12345678", Tomador = "11444777000161", Serie = "V2", Versao = "2.02";
        /// <summary>
        /// Static so that numbers keep rising across test instances; Nota uses Single on number and
        /// series, which would throw if two tests produced the same RPS.
        /// </summary>
        static int ultimoRps;
        readonly ServicoNFSe servidor;
        readonly NFSeLibrary_Interface util = new NFSe_Util.Util();
        readonly INFSeDLL dll = new NFSeDLL();
        readonly string pasta = Comum.NovaPasta();

        // Os ramos do proxy WSJPessoa somam ignoreCertCallback (que só aceita certificado sem erros) à validação global
        // a cada chamada; devolvida ao fim de cada teste, para o STARTTLS do SMTP substituto seguir aceito.
        readonly RemoteCertificateValidationCallback validacao = ServicePointManager.ServerCertificateValidationCallback;

        public NFSeWebV2Tests(ServidoresFixture s) { servidor = s.Http.NFSe; }

        /// <summary>
        /// Runs after every test, so each test starts with the callback the SMTP STARTTLS handshake
        /// accepts.
        /// </summary>
        public void Dispose() => ServicePointManager.ServerCertificateValidationCallback = validacao;

        /// <summary>Lote (tipo E, S, G ou R de geraLoteRPS_v2) com RPS da série V2 ainda não enviados; devolve o 1º número.</summary>
        string Lote(string tipo, int quantos, out string primeiroRps)
        {
            // Only the first two lines of the example are used; each must be at least 20
            // characters long, since the first 20 are replaced.
            string[] exemplo = Comum.LoteTXT("lote_v2.txt", JoaoPessoa).Split(new[] { "\r\n" }, StringSplitOptions.None);
            string[] linhas = new string[quantos];
            primeiroRps = "";
            for (int i = 0; i < quantos; i++)
            {
                // Interlocked keeps numbers unique even if instances run at once; the first
                // increment yields "1".
                string numero = Interlocked.Increment(ref ultimoRps).ToString();
                if (i == 0) primeiroRps = numero;
                linhas[i] = numero.PadLeft(15, '0') + Serie.PadRight(5) + exemplo[i % 2].Substring(20);
            }
            // "21" is the batch number, which the send tests later read back as nrLote; 5800 is
            // the success code of this generation step.
            string lote = util.geraLoteRPS_v2(tipo, string.Join("\r\n", linhas), "21", Comum.Certificado, JoaoPessoa, out int r, out string msg, out string erros, "");
            Assert.True(r == 5800, msg + erros);
            return lote;
        }

        string EnviarLote(out string primeiroRps)
        {
            // Always two RPS, so callers can reach the second note as the returned number plus
            // one.
            string lote = Lote("E", 2, out primeiroRps);
            util.EnviaLoteRPS_v2(JoaoPessoa, Comum.Certificado, 2, Versao, ref lote, out int c, out string msg, Cnpj, out _, out _,
                out string protocolo, out _, out _, out _, "", "", "", "");
            // 5000 is the success code of every web-service call in these tests.
            Assert.True(c == 5000, msg);
            return protocolo;
        }

        NotaEmitida Nota(string rps) => servidor.Notas.Single(n => n.NumeroRps == rps && n.SerieRps == Serie);

        /// <summary>
        /// Matches the text format of dates the library returns, without fraction or zone, so
        /// server DateTimes can be compared as strings.
        /// </summary>
        static string Texto(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>Números das NFS-e de listaNFSe (uma linha por NFS-e, número no 1º campo).</summary>
        static string[] Numeros(string listaNFSe) =>
            listaNFSe.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('|')[0]).ToArray();

        [Fact]
        public void EnviaLoteRPS_v2_envia_o_lote_gerado_e_devolve_o_protocolo()
        {
            string lote = Lote("E", 2, out string rps);

            util.EnviaLoteRPS_v2(JoaoPessoa, Comum.Certificado, 2, Versao, ref lote, out int c, out string msg, Cnpj, out string nrLote,
                out string dataRecebimento, out string protocolo, out string lista, out _, out _, "", "", "", "");

            Assert.True(c == 5000, msg);
            LoteRecebido recebido = servidor.Lotes.Single(l => l.Protocolo == protocolo);
            Assert.Equal("21", nrLote);
            Assert.Equal(Texto(recebido.DataRecebimento), dataRecebimento);
            // The server must have received both RPS, in the order they were generated.
            Assert.Equal(new[] { rps, (int.Parse(rps) + 1).ToString() }, recebido.Notas.Select(n => n.NumeroRps));
            // An empty message list means the server reported no errors.
            Assert.Equal("", lista);
        }

        [Fact]
        public void EnviaLoteRPSSincrono_v2_pelo_NFSeDLL_devolve_as_NFSe()
        {
            string arquivo = Path.Combine(pasta, "lote.xml");
            File.WriteAllText(arquivo, Lote("S", 2, out string rps));
            string msgDados = "";

            // NFSeDLL reads the request from a file and writes the server's answer to the second
            // path.
            string xml = dll.EnviaLoteRPSSincrono_v2(JoaoPessoa, Comum.Certificado, 2, Versao, arquivo, Path.Combine(pasta, "resposta.xml"), ref msgDados,
                out int c, out string msg, Cnpj, out string nrLote, out _, out string protocolo, out string listaNFSe, out string lista, out _, out string listaLote,
                out _, out _, "", "", "", "");

            Assert.True(c == 5000, msg);
            Assert.Equal("21", nrLote);
            // The NFS-e returned must be exactly the notes recorded for this protocol, in the same
            // order.
            Assert.Equal(servidor.Lotes.Single(l => l.Protocolo == protocolo).Notas.Select(n => n.Numero.ToString()), Numeros(listaNFSe));
            // Each NFS-e line carries the RPS number and series between bars.
            Assert.Contains("|" + rps + "|" + Serie + "|", listaNFSe);
            Assert.Equal("", lista + listaLote);
            Assert.Contains("EnviarLoteRpsSincronoResposta", xml);
            Assert.Equal(xml, File.ReadAllText(Path.Combine(pasta, "resposta.xml")));
        }

        [Fact]
        public void GerarNFSeEnvioV2_pelo_NFSeDLL_emite_e_grava_a_resposta()
        {
            string arquivo = Path.Combine(pasta, "gerar.xml"), resposta = Path.Combine(pasta, "resposta.xml");
            File.WriteAllText(arquivo, Lote("G", 1, out string rps));

            string xml = dll.GerarNFSeEnvioV2(JoaoPessoa, Comum.Certificado, 2, Versao, arquivo, resposta, out int c, out string msg, out string listaNFSe,
                out string alertas, out string lista, out _, out _, "", "", "", "");

            Assert.True(c == 5000, msg);
            NotaEmitida nota = Nota(rps);
            // Fields are expected in the order number, issue date, verification code, RPS.
            Assert.StartsWith(nota.Numero + "|" + Texto(nota.DataEmissao) + "|" + nota.CodigoVerificacao + "|" + rps + "|", listaNFSe);
            Assert.Equal(xml, File.ReadAllText(resposta));
            Assert.Equal("", alertas + lista);
        }

        [Fact]
        public void ConsultaLoteRPS_v2_devolve_a_situacao_e_as_NFSe_do_lote()
        {
            string protocolo = EnviarLote(out _);

            util.ConsultaLoteRPS_v2(JoaoPessoa, Comum.Certificado, 2, Versao, out string msgDados, out int c, out string msg, Cnpj, Im, protocolo,
                out string situacao, out string listaNFSe, out _, out string lista, out _, out _, out _, "", "", "", "");

            Assert.True(c == 5000, msg);
            // The test expects situation "4" for a batch that was processed.
            Assert.Equal("4", situacao);
            Assert.Equal(servidor.Lotes.Single(l => l.Protocolo == protocolo).Notas.Select(n => n.Numero.ToString()), Numeros(listaNFSe));
            Assert.Equal("", lista);
            // msgDados returns the request that was sent, which must carry the protocol.
            Assert.Contains("<Protocolo>" + protocolo + "</Protocolo>", msgDados);
        }

        [Fact]
        public void ConsultaNFSeRPS_v2_devolve_a_NFSe_do_RPS()
        {
            EnviarLote(out string rps);

            util.ConsultaNFSeRPS_v2(JoaoPessoa, Comum.Certificado, 2, Versao, out _, out int c, out string msg, Cnpj, Im, rps, Serie, "1",
                out string listaNFSe, out string lista, out _, out _, "", "", "", "");

            Assert.True(c == 5000, msg);
            Assert.Equal(new[] { Nota(rps).Numero.ToString() }, Numeros(listaNFSe));
            Assert.Equal("", lista);
        }

        [Fact]
        public void Consultas_por_servico_prestado_e_por_faixa_filtram_as_NFSe()
        {
            EnviarLote(out string rps);
            int n = Nota(rps).Numero;

            util.ConsultaNFSeServicoPrestado_v2(JoaoPessoa, Comum.Certificado, 2, Versao, out _, out int c, out string msg, Cnpj, Im, n.ToString(),
                "", "", "", "", "", "", "", "", "", "", "1", out string listaNFSe, out string proxima, out string lista, out _, out _, "", "", "", "");
            Assert.True(c == 5000, msg);
            Assert.Equal(new[] { n.ToString() }, Numeros(listaNFSe));
            Assert.Equal("", proxima + lista);

            // The range n to n+1 must return both notes of the batch, so the second note must be
            // numbered n+1.
            util.ConsultaNFSeFaixa_v2(JoaoPessoa, Comum.Certificado, 2, Versao, out _, out c, out msg, Cnpj, Im, n.ToString(), (n + 1).ToString(), "1",
                out listaNFSe, out proxima, out lista, out _, out _, "", "", "", "");
            Assert.True(c == 5000, msg);
            Assert.Equal(new[] { n.ToString(), Nota((int.Parse(rps) + 1).ToString()).Numero.ToString() }, Numeros(listaNFSe));
            Assert.Equal("", proxima + lista);
        }

        [Fact]
        public void ConsultarNFSeServicoTomado_pelo_NFSeDLL_devolve_as_NFSe_do_consulente()
        {
            EnviarLote(out string rps);
            int n = Nota(rps).Numero;
            // Parameters go as XML; the call writes its results back into the same string as
            // cStat, MsgResultado, ListaNFSe and MsgDados elements.
            string parametros = "<?xml version=\"1.0\"?><Param><CdMunicipio>" + JoaoPessoa + "</CdMunicipio><NomeCertificado>" + Comum.Certificado
                + "</NomeCertificado><TipoAmbiente>2</TipoAmbiente><Versao>" + Versao + "</Versao><CNPJCPFConsulente>" + Tomador
                + "</CNPJCPFConsulente><NumeroNfse>" + n + "</NumeroNfse><Pagina>1</Pagina></Param>";

            string xml = dll.ConsultarNFSeServicoTomado(ref parametros);

            XElement p = XElement.Parse(parametros);
            Assert.True((string)p.Element("cStat") == "5000", (string)p.Element("MsgResultado"));
            Assert.Equal(new[] { n.ToString() }, Numeros((string)p.Element("ListaNFSe")));
            // The consulting party's CNPJ must appear in the request the library built.
            Assert.Contains("<Consulente><CpfCnpj><Cnpj>" + Tomador + "</Cnpj></CpfCnpj></Consulente>", (string)p.Element("MsgDados"));
            Assert.Contains("ConsultarNfseServicoTomadoResposta", xml);
        }

        [Fact]
        public void CancelaNFSe_v2_cancela_com_o_pedido_assinado()
        {
            EnviarLote(out string rps);
            NotaEmitida nota = Nota(rps);

            util.CancelaNFSe_v2(JoaoPessoa, Comum.Certificado, 2, Versao, out string msgDados, out int c, out string msg, Cnpj, Im, nota.Numero.ToString(),
                JoaoPessoa, "1", out string nfseCancelamento, out string dataHora, out string lista, out _, out _, "", "", "", "");

            Assert.True(c == 5000, msg);
            // The returned date and time must equal the cancellation moment the server recorded.
            Assert.Equal(Texto(nota.Cancelamento.Value), dataHora);
            Assert.Contains("<Numero>" + nota.Numero + "</Numero>", nfseCancelamento);
            Assert.Equal("", lista);
            // The request must carry a signature that checks out and refers to "#Id" followed by
            // the note number.
            Assert.True(Comum.AssinaturaConfere(msgDados, "#Id" + nota.Numero));
        }

        [Fact]
        public void SubstituirNFSe_v2_emite_a_substituta_e_cancela_a_anterior()
        {
            EnviarLote(out string rps);
            NotaEmitida antiga = Nota(rps);
            // Type "R" builds the replacement RPS, numbered after the two just sent.
            string novoRps = Lote("R", 1, out string rpsNovo);

            util.SubstituirNFSe_v2(JoaoPessoa, Comum.Certificado, 2, Versao, out _, out int c, out string msg, Cnpj, Im, antiga.Numero.ToString(), JoaoPessoa,
                "1", novoRps, out string substituidora, out string numero, out string codigo, out string substituida, out _, out string lista, out _, out _,
                "", "", "", "");

            Assert.True(c == 5000, msg);
            NotaEmitida nova = Nota(rpsNovo);
            Assert.Equal(nova.Numero.ToString(), numero);
            Assert.Equal(nova.CodigoVerificacao, codigo);
            // The server links the old note to the new one and marks the old one cancelled.
            Assert.Equal(nova.Numero, antiga.SubstituidaPor);
            Assert.NotNull(antiga.Cancelamento);
            Assert.Contains("<Numero>" + antiga.Numero + "</Numero>", substituida);
            Assert.Contains("<Numero>" + nova.Numero + "</Numero>", substituidora);
            Assert.Equal("", lista);
        }

        [Fact]
        public void SubstituirNFSe_v2_de_Ipatinga_vai_ao_endereco_da_tabela()
        {
            EnviarLote(out string rps);
            NotaEmitida antiga = Nota(rps);
            string novoRps = Lote("R", 1, out string rpsNovo);

            // The same replacement flow under the municipality code the test name ties to the URL
            // table; it must reach the same substitute server.
            util.SubstituirNFSe_v2("3131307", Comum.Certificado, 2, Versao, out _, out int c, out string msg, Cnpj, Im, antiga.Numero.ToString(), "3131307",
                "1", novoRps, out _, out string numero, out _, out _, out _, out _, out _, out _, "", "", "", "");

            Assert.True(c == 5000, msg);
            Assert.Equal(Nota(rpsNovo).Numero.ToString(), numero);
            Assert.Equal(Nota(rpsNovo).Numero, antiga.SubstituidaPor);
        }

        [Fact]
        public void Mensagens_de_erro_do_servidor_vem_em_listaMensagemRetorno()
        {
            // Three copies of one text, because the ref calls may rewrite their argument; texto
            // stays as first generated.
            string texto = Lote("G", 1, out _), gerar = texto, repetido = texto;
            util.GerarNFSeEnvio_v2(JoaoPessoa, Comum.Certificado, 2, Versao, ref gerar, out int c, out string msg, out _, out _, out _, out _, out _, "", "", "", "");
            Assert.True(c == 5000, msg);

            // o mesmo RPS outra vez: a recusa vem na lista de mensagens, não na de alertas
            util.GerarNFSeEnvio_v2(JoaoPessoa, Comum.Certificado, 2, Versao, ref repetido, out c, out msg, out string listaNFSe, out string lista,
                out string alertas, out _, out _, "", "", "", "");
            // A rejected RPS still returns 5000: the failure appears only as "E10|" at the start
            // of the message list.
            Assert.Equal(5000, c);
            Assert.StartsWith("E10|", lista);
            Assert.Equal("", listaNFSe + alertas);
            string arquivo = Path.Combine(pasta, "gerar.xml");
            File.WriteAllText(arquivo, texto);
            // NFSeDLL, sent the same RPS from a file, must report the same rejection in the same
            // list.
            dll.GerarNFSeEnvioV2(JoaoPessoa, Comum.Certificado, 2, Versao, arquivo, Path.Combine(pasta, "r.xml"), out c, out msg, out _, out alertas, out lista,
                out _, out _, "", "", "", "");
            Assert.StartsWith("E10|", lista);
            Assert.Equal("", alertas);

            // Protocol "999" matches no batch, so the server answers with "E86|" and no situation
            // or notes.
            util.ConsultaLoteRPS_v2(JoaoPessoa, Comum.Certificado, 2, Versao, out _, out c, out msg, Cnpj, Im, "999", out string situacao, out listaNFSe,
                out _, out lista, out _, out _, out _, "", "", "", "");
            Assert.StartsWith("E86|", lista);
            Assert.Equal("", situacao + listaNFSe);

            util.CancelaNFSe_v2(JoaoPessoa, Comum.Certificado, 2, Versao, out _, out c, out msg, Cnpj, Im, "999999", JoaoPessoa, "1",
                out string nfseCancelamento, out string dataHora, out lista, out _, out _, "", "", "", "");
            Assert.StartsWith("E78|", lista);
            Assert.Equal("", nfseCancelamento + dataHora);
        }

        [Fact]
        public void Entradas_invalidas_e_producao_sem_licenca_param_antes_do_servidor()
        {
            // Counts taken first so the end of the test can show that no request stored anything
            // on the server.
            int lotes = servidor.Lotes.Count, notas = servidor.Notas.Count;
            string[] casos = { "<GerarNfseEnvio", "<GerarNfseEnvio/>", "<GerarNfseEnvio><Prestador/></GerarNfseEnvio>",
                "<GerarNfseEnvio><Prestador><CpfCnpj><Cnpj>11222333000182</Cnpj></CpfCnpj></Prestador></GerarNfseEnvio>" };
            // One expected code per malformed request, in the same order: unclosed tag, empty
            // element, empty provider, and a provider CNPJ different from Cnpj.
            int[] codigos = { 5611, 5612, 5613, 5614 };
            for (int i = 0; i < casos.Length; i++)
            {
                util.GerarNFSeEnvio_v2(JoaoPessoa, Comum.Certificado, 2, Versao, ref casos[i], out int c, out _, out _, out _, out _, out _, out _, "", "", "", "");
                Assert.Equal(codigos[i], c);
            }

            string lote = Lote("E", 1, out _);
            // The only change from a valid send is environment 1 instead of 2; the test name ties
            // 5603 to production without a licence.
            util.EnviaLoteRPS_v2(JoaoPessoa, Comum.Certificado, 1, Versao, ref lote, out int cd, out _, Cnpj, out _, out _, out _, out _, out _, out _, "", "", "", "");
            Assert.Equal(5603, cd);
            // município sem endereço do serviço na tabela de URLs
            util.EnviaLoteRPS_v2("4115200", Comum.Certificado, 2, Versao, ref lote, out cd, out _, Cnpj, out _, out _, out _, out _, out _, out _, "", "", "", "");
            Assert.Equal(5203, cd);

            // NFSeDLL: arquivo de entrada inexistente e resposta no lugar da entrada
            string arquivo = Path.Combine(pasta, "lote.xml"), msgDados = "";
            // The file is not written yet, so the call must stop with a message saying it was not
            // found.
            dll.EnviaLoteRPSSincrono_v2(JoaoPessoa, Comum.Certificado, 2, Versao, arquivo, Path.Combine(pasta, "r.xml"), ref msgDados, out cd, out string msg,
                Cnpj, out _, out _, out _, out _, out _, out _, out _, out _, out _, "", "", "", "");
            Assert.Contains("não foi localizado", msg);
            File.WriteAllText(arquivo, lote);
            // The response path is the input path in upper case; the test expects -5 and the input
            // file left unchanged.
            dll.GerarNFSeEnvioV2(JoaoPessoa, Comum.Certificado, 2, Versao, arquivo, arquivo.ToUpper(), out cd, out msg, out _, out _, out _, out _, out _, "", "", "", "");
            Assert.Equal(-5, cd);
            Assert.Equal(lote, File.ReadAllText(arquivo));
            // Neither batches nor notes may have been added by any of the calls above.
            Assert.Equal((lotes, notas), (servidor.Lotes.Count, servidor.Notas.Count));
        }
    }
}
