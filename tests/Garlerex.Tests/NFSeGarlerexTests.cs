/*
 * Drives the NFSeDLL web-service calls end to end against the stub HTTP server owned by the shared
 * collection fixture. Each test writes its input (an ABRASF 2.03 lot, a national DPS, a São Paulo
 * batch or a SigissWeb RPS) into its own temp folder. It then calls the DLL through the private
 * helpers that wrap the long parameter lists, and compares the DLL's out values and rewritten
 * files with the records the stub kept. The stub's records outlive each test, so every test draws
 * a fresh number from the static counter and looks up only its own lot or note with Single.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NFSe_DLL.Dll;
using Servidores;
using Xunit;

namespace Garlerex.Tests
{
    /// <summary>
    /// Os serviços web de NFS-e que o Garlerex atende com código próprio (ABRASF 2.03 do 3550407, DPS nacional de Bauru,
    /// São Paulo, SigissWeb), chamados pela NFSeDLL como um programa cliente chama, contra os servidores substitutos.
    /// </summary>
    [Collection("Servidores")]
    public class NFSeGarlerexTests
    {
        /// <summary>
        /// Pronim holds the same code that Lote writes as CodigoMunicipio. Cnpj is used both as the
        /// lot sender and as the provider, unless Lote receives another cnpjLote.
        /// </summary>
        const string Cnpj = "11222333000181", Pronim = "3550407";
        /// <summary>
        /// Static because xUnit creates a new instance per test, while the fixture's stub keeps
        /// every lot and note for the whole run. Each test takes ++proximoRps, starting at 7001, so
        /// its RPS, lot and DPS numbers match only its own records. Tests in the same xUnit
        /// collection do not run in parallel with each other.
        /// </summary>
        static int proximoRps = 7000;
        /// <summary>
        /// The same server instance in every test, supplied through the constructor.
        /// </summary>
        readonly ServidorHttp http;
        readonly INFSeDLL dll = new NFSeDLL();
        /// <summary>
        /// Both initializers run once per test instance, so each test gets its own DLL object and
        /// its own temp folder. File names such as resposta.xml or lotesp.xml can therefore repeat
        /// across tests without clashing.
        /// </summary>
        readonly string pasta = Comum.NovaPasta();

        /// <summary>
        /// xUnit injects the collection fixture because the class is marked
        /// [Collection("Servidores")]; only its HTTP server is kept.
        /// </summary>
        public NFSeGarlerexTests(ServidoresFixture s) { http = s.Http; }

        /// <summary>Lote ABRASF 2.03 (EnviarLoteRpsEnvio) com um RPS de série GX, gravado num arquivo da pasta do teste.</summary>
        string Lote(int numeroRps, string valor = "1000.00", string cnpjLote = Cnpj)
        {
            // numeroRps serves as lot number and RPS number, and also forms the Ids L{n} and R{n};
            // the signature checks later reference R{n} as "#R" + n. cnpjLote replaces only the
            // LoteRps Cnpj and leaves the Prestador Cnpj as the constant. Aliquota is fixed at
            // 2.00, so a valor of "1500.00" leads to the ValorIss of 30.00 that the synchronous
            // test asserts.
            string xml = "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><LoteRps Id=\"L" + numeroRps + "\" versao=\"2.03\"><NumeroLote>" + numeroRps
                + "</NumeroLote><CpfCnpj><Cnpj>" + cnpjLote + "</Cnpj></CpfCnpj><InscricaoMunicipal>4455</InscricaoMunicipal><QuantidadeRps>1</QuantidadeRps>"
                + "<ListaRps><Rps><InfDeclaracaoPrestacaoServico Id=\"R" + numeroRps + "\"><Rps><IdentificacaoRps><Numero>" + numeroRps + "</Numero><Serie>GX</Serie><Tipo>1</Tipo>"
                + "</IdentificacaoRps><DataEmissao>2026-12-13</DataEmissao><Status>1</Status></Rps><Competencia>2026-12-01</Competencia><Servico><Valores><ValorServicos>" + valor
                + "</ValorServicos><Aliquota>2.00</Aliquota></Valores><IssRetido>2</IssRetido><ItemListaServico>01.07</ItemListaServico><Discriminacao>Suporte</Discriminacao>"
                + "<CodigoMunicipio>3550407</CodigoMunicipio><ExigibilidadeISS>1</ExigibilidadeISS></Servico><Prestador><CpfCnpj><Cnpj>" + Cnpj + "</Cnpj></CpfCnpj></Prestador>"
                + "<Tomador><IdentificacaoTomador><CpfCnpj><Cpf>12345678909</Cpf></CpfCnpj></IdentificacaoTomador><RazaoSocial>Tomador</RazaoSocial></Tomador>"
                + "<OptanteSimplesNacional>2</OptanteSimplesNacional><IncentivoFiscal>2</IncentivoFiscal></InfDeclaracaoPrestacaoServico></Rps></ListaRps></LoteRps></EnviarLoteRpsEnvio>";
            // The DLL signs and rewrites this file in place, and the tests read it back to verify
            // the signatures. Calling Lote again with the same number writes the unsigned version
            // anew.
            string arquivo = Path.Combine(pasta, "lote" + numeroRps + ".xml");
            File.WriteAllText(arquivo, xml);
            return arquivo;
        }

        /// <summary>
        /// Calls the asynchronous 2.03 send with 2 as the third argument; only the production test
        /// passes 1 there. The server response is saved to resposta.xml, and the returned string is
        /// the DLL's reply, which the first test searches for the protocol.
        /// </summary>
        string EnviarAssinc(string arquivo, out int cd, out string msg, out string protocolo, out string nrLote, out string lista)
        {
            return dll.EnviarLoteRPSv203Assinc(Pronim, Comum.Certificado, 2, "2.03", arquivo, Path.Combine(pasta, "resposta.xml"), out cd, out msg, Cnpj,
                out nrLote, out _, out protocolo, out lista, out _, out _, "", "", "", "");
        }

        /// <summary>
        /// Same call pattern for the synchronous send, with the version left open so a test can
        /// pass 2.05; the reply is written to retorno.xml.
        /// </summary>
        bool EnviarSincrono(string arquivo, string versao, out int cd, out string msg, out string nrNFSe, out string prot, out string lsNFSe, out string lsMsgRetLote)
        {
            return dll.EnviarLoteRPSv203Sincrono(Pronim, Comum.Certificado, 2, versao, arquivo, out _, out cd, out msg, Cnpj, out nrNFSe, out _, out prot,
                out lsNFSe, out _, out _, out lsMsgRetLote, out _, out _, out _, "", "", "", "", Path.Combine(pasta, "retorno.xml"));
        }

        /// <summary>DPS nacional (NFS-e nacional 1.00) de outro prestador, para não se misturar com os lotes ABRASF.</summary>
        string Dps(int n)
        {
            // n is used both in the file name and as nDPS, so the stub's NumeroRps for this note
            // equals n.ToString().
            string arquivo = Path.Combine(pasta, "dps" + n + ".xml");
            // The infDPS Id concatenates a fixed prefix, then "00001", then n padded to 15 digits.
            // The prefix contains the cLocEmi code and the prest CNPJ written below. For n = 7005
            // the Id ends in 000000000007005.
            File.WriteAllText(arquivo, "<DPS xmlns=\"http://www.sped.fazenda.gov.br/nfse\" versao=\"1.00\"><infDPS Id=\"DPS3506003211444777000161" + "00001" + n.ToString("D15")
                + "\"><tpAmb>2</tpAmb><dhEmi>2026-12-13T10:00:00-03:00</dhEmi><verAplic>teste</verAplic><serie>1</serie><nDPS>" + n + "</nDPS><dCompet>2026-12-13</dCompet>"
                + "<tpEmit>1</tpEmit><cLocEmi>3506003</cLocEmi><prest><CNPJ>11444777000161</CNPJ></prest><toma><CPF>12345678909</CPF><xNome>Tomador</xNome></toma>"
                + "<serv><cServ><cTribNac>010701</cTribNac><xDescServ>Suporte</xDescServ></cServ></serv><valores><vServPrest><vServ>500.00</vServ></vServPrest></valores></infDPS></DPS>");
            return arquivo;
        }

        /// <summary>
        /// Passes 3506003 and the same CNPJ the DPS carries in prest, with version 1.00 matching
        /// the DPS versao attribute.
        /// </summary>
        bool EnviarNFB(string arquivo, out int cd, out string msg, out string chave, out string nNFSe) =>
            dll.EnviarXMLNFB("3506003", Comum.Certificado, 2, "1.00", arquivo, out cd, out msg, "11444777000161", out chave, out nNFSe, "", "", "", "");

        [Fact]
        public void EnviarLoteRPSv203Assinc_recebe_protocolo_grava_resposta_e_lote_assinado()
        {
            int rps = ++proximoRps;
            string arquivo = Lote(rps);
            string ret = EnviarAssinc(arquivo, out int cd, out string msg, out string protocolo, out string nrLote, out string lista);

            // Each assert passes the DLL message as failure text, so a wrong code shows what the
            // DLL reported.
            Assert.True(cd == 5000, msg);
            // Single fails if the stub recorded no lot or more than one lot with this number, so
            // it also proves the DLL sent exactly once.
            LoteRecebido lote = http.NFSe.Lotes.Single(l => l.NumeroLote == rps.ToString());
            Assert.Equal(lote.Protocolo, protocolo);
            Assert.Equal(rps.ToString(), nrLote);
            Assert.Equal("", lista);
            Assert.Contains(lote.Protocolo, File.ReadAllText(Path.Combine(pasta, "resposta.xml")));
            Assert.Contains(protocolo, ret);
            // After the send, the file on disk holds the signed lot; the check looks for the
            // signature whose first Reference URI is empty.
            Assert.True(Comum.AssinaturaConfere(File.ReadAllText(arquivo), ""));
        }

        [Fact]
        public void ConsultarLoteRPS203_le_situacao_numero_e_codigo_da_NFSe()
        {
            int rps = ++proximoRps;
            // Sends a lot only to obtain a protocol the stub knows; the query then reads the note
            // the stub issued for it.
            EnviarAssinc(Lote(rps), out _, out _, out string protocolo, out _, out _);

            bool ok = dll.ConsultarLoteRPS203(Pronim, Comum.Certificado, 2, out string enviado, out int cStat, out string msg, Cnpj, "4455", protocolo,
                out string lista, out string situacao, out string nrNFSe, out string codigo, "2.03", out string resposta, "", "", "", "");

            // The note is found by RPS number together with series GX, the pair that Lote always
            // writes.
            NotaEmitida nota = http.NFSe.Notas.Single(n => n.NumeroRps == rps.ToString() && n.SerieRps == "GX");
            Assert.True(ok);
            Assert.True(cStat == 5000, msg);
            // Situation "4", the note's number and its code are expected right after the send,
            // with no polling in between.
            Assert.Equal("4", situacao);
            Assert.Equal(nota.Numero.ToString(), nrNFSe);
            Assert.Equal(nota.CodigoVerificacao, codigo);
            // enviado returns the request the DLL built, and that request must carry the protocol.
            Assert.Contains("<Protocolo>" + protocolo + "</Protocolo>", enviado);

            // só a inscrição municipal, sem CNPJ/CPF: a consulta segue
            ok = dll.ConsultarLoteRPS203(Pronim, Comum.Certificado, 2, out enviado, out cStat, out msg, "", "4455", protocolo,
                out lista, out situacao, out nrNFSe, out codigo, "2.03", out resposta, "", "", "", "");
            Assert.True(cStat == 5000, msg);
            // With an empty CNPJ argument the request has no Cnpj element at all, yet the stub
            // still answers with 5000.
            Assert.DoesNotContain("<Cnpj>", enviado);
        }

        [Fact]
        public void EnviarLoteRPSv203Sincrono_emite_a_NFSe_e_regrava_o_lote_assinado()
        {
            int rps = ++proximoRps;
            // 1500.00 at the fixed 2.00 aliquot gives the ValorIss of 30.00 checked below.
            string arquivo = Lote(rps, "1500.00");
            bool ok = EnviarSincrono(arquivo, "2.03", out int cd, out string msg, out string nrNFSe, out string prot, out string lsNFSe, out _);

            Assert.True(ok && cd == 0, msg);
            NotaEmitida nota = http.NFSe.Notas.Single(n => n.NumeroRps == rps.ToString() && n.SerieRps == "GX");
            Assert.Equal(nota.Numero.ToString(), nrNFSe);
            Assert.Equal(nota.CodigoVerificacao, prot);
            Assert.Contains("<ValorIss>30.00</ValorIss>", lsNFSe);
            Assert.Contains(nota.CodigoVerificacao, File.ReadAllText(Path.Combine(pasta, "retorno.xml")));
            string assinado = File.ReadAllText(arquivo);
            // The file is rewritten under the synchronous root, so the DLL replaces the
            // EnviarLoteRpsEnvio envelope before signing.
            Assert.Contains("<EnviarLoteRpsSincronoEnvio", assinado);
            // Two signatures must verify: one referencing the RPS Id R{n}, and one with an empty
            // URI.
            Assert.True(Comum.AssinaturaConfere(assinado, "#R" + rps));
            Assert.True(Comum.AssinaturaConfere(assinado, ""));
        }

        [Fact]
        public void CancelarNFSe203_cancela_a_NFSe_emitida()
        {
            int rps = ++proximoRps;
            // The note is issued synchronously first, and only its number is kept for the
            // cancellation.
            EnviarSincrono(Lote(rps), "2.03", out _, out _, out string nrNFSe, out _, out _, out _);

            bool ok = dll.CancelarNFSe203(Pronim, Comum.Certificado, 2, out string enviado, out int cStat, out string msg, Cnpj, "4455", nrNFSe, "1", "2.03",
                out string xmlRet, out string dh, out string lista, "", "", "", "");

            NotaEmitida nota = http.NFSe.Notas.Single(n => n.Numero.ToString() == nrNFSe);
            Assert.True(ok && cStat == 53000, msg);
            // dh must equal the stub's cancellation time, formatted in invariant culture down to
            // seconds.
            Assert.Equal(nota.Cancelamento.Value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture), dh);
            Assert.Contains("<CodigoCancelamento>1</CodigoCancelamento>", enviado);
            Assert.Equal("", lista);
        }

        [Fact]
        public void EnviarXMLNFB_emite_a_NFSe_nacional_da_DPS()
        {
            // o leitor de EnviarXMLNFB é o da NotaFiscalNacional de Bauru (3506003)
            int n = ++proximoRps;
            string arquivo = Dps(n);

            bool ok = EnviarNFB(arquivo, out int cd, out string msg, out string chave, out string nNFSe);

            Assert.True(ok && cd == 0, msg);
            // Besides TipoRps "DPS", the note's NumeroRps equals nDPS, which is n.
            NotaEmitida nota = http.NFSe.Notas.Single(x => x.TipoRps == "DPS" && x.NumeroRps == n.ToString());
            Assert.Equal(nota.ChaveAcesso, chave);
            Assert.Equal(50, chave.Length);
            Assert.Equal(nota.Numero.ToString(), nNFSe);
        }

        [Fact]
        public void EnviarLoteRPSSP_teste_de_envio_devolve_o_resumo_do_lote()
        {
            // Template for one RPS: {0} is NumeroRPS, {1} is ValorServicos and {2} is
            // ValorDeducoes.
            string rps = "<RPS xmlns=\"\"><Assinatura>x</Assinatura><ChaveRPS><InscricaoPrestador>39616924</InscricaoPrestador><SerieRPS>GX</SerieRPS><NumeroRPS>{0}</NumeroRPS></ChaveRPS>"
                       + "<TipoRPS>RPS</TipoRPS><DataEmissao>2026-12-13</DataEmissao><StatusRPS>N</StatusRPS><TributacaoRPS>T</TributacaoRPS><ValorServicos>{1}</ValorServicos>"
                       + "<ValorDeducoes>{2}</ValorDeducoes><CodigoServico>2658</CodigoServico><AliquotaServicos>0.05</AliquotaServicos><ISSRetido>false</ISSRetido>"
                       + "<CPFCNPJTomador><CPF>12345678909</CPF></CPFCNPJTomador><Discriminacao>Suporte</Discriminacao></RPS>";
            string arquivo = Path.Combine(pasta, "lotesp.xml");
            // The header totals agree with the two RPS: 1000.00 + 750.50 = 1750.50 of services,
            // 100.00 + 0 = 100.00 of deductions, and QtdRPS 2.
            File.WriteAllText(arquivo, "<PedidoEnvioLoteRPS xmlns=\"http://www.prefeitura.sp.gov.br/nfe\"><Cabecalho xmlns=\"\" Versao=\"1\"><CPFCNPJRemetente><CNPJ>" + Cnpj
                + "</CNPJ></CPFCNPJRemetente><transacao>true</transacao><dtInicio>2026-12-13</dtInicio><dtFim>2026-12-13</dtFim><QtdRPS>2</QtdRPS><ValorTotalServicos>1750.50</ValorTotalServicos>"
                + "<ValorTotalDeducoes>100.00</ValorTotalDeducoes></Cabecalho>" + string.Format(rps, 1, "1000.00", "100.00") + string.Format(rps, 2, "750.50", "0") + "</PedidoEnvioLoteRPS>");

            string ret = dll.EnviarLoteRPSSP("3550308", Comum.Certificado, 2, "1", arquivo, out int cd, out string msg, Cnpj, out string chaves, out string alertas,
                out string erros, out bool sucesso, out string numLote, "", "", "", "");

            Assert.True(cd == 5000, msg);
            Assert.True(sucesso);
            // Elements are matched by local name, so the namespace of the reply does not matter.
            // The summary must repeat the lot number the DLL returned, the two processed RPS and
            // the services total.
            XElement info = XElement.Parse(ret).Descendants().Single(e => e.Name.LocalName == "InformacoesLote");
            Assert.Equal(numLote, info.Elements().Single(e => e.Name.LocalName == "NumeroLote").Value);
            Assert.Equal("2", info.Elements().Single(e => e.Name.LocalName == "QtdNotasProcessadas").Value);
            Assert.Equal("1750.50", info.Elements().Single(e => e.Name.LocalName == "ValorTotalServicos").Value);
            // The concatenation is empty only if keys, alerts and errors are all empty.
            Assert.Equal("", chaves + alertas + erros);
        }

        /// <summary>Envia pela NFSeDLL um RPS SigissWeb de série GX (arquivo escrito pelo teste) e devolve a NFS-e que o servidor emitiu.</summary>
        NotaSigiss EmitirSigiss(out bool ok, out string ret, out int cStat)
        {
            // A fresh number makes the series GX record found below belong to this call only.
            int rps = ++proximoRps;
            string arquivo = Path.Combine(pasta, "rps" + rps + ".xml");
            File.WriteAllText(arquivo, "<notafiscal><prestador_cnpj>" + Cnpj + "</prestador_cnpj><rps_num>" + rps + "</rps_num><rps_serie>GX</rps_serie><serie>1</serie>"
                                       + "<tomador_cpf>12345678909</tomador_cpf><valor>150.00</valor><descricao>Suporte</descricao></notafiscal>");
            // ok, ret and cStat come straight from the DLL. The note itself is read from the stub,
            // and SingleOrDefault returns null if nothing was issued.
            ok = dll.EnviarRPSSigissWeb(2, arquivo, 3503307, out ret, out cStat, "11.222.333/0001-81", "senha", "", "", "", "");
            return http.SigissWeb.Notas.SingleOrDefault(n => n.NumeroRps == rps.ToString() && n.SerieRps == "GX");
        }

        [Fact]
        public void EnviarRPSSigissWeb_emite_a_NFSe_do_arquivo()
        {
            NotaSigiss nota = EmitirSigiss(out bool ok, out string ret, out int cStat);
            // ret holds the server XML on success and also serves as the failure message.
            Assert.True(ok && cStat == 200, ret);
            Assert.Equal(Cnpj, nota.Prestador);
            XElement x = XElement.Parse(ret);
            Assert.Equal(nota.Numero.ToString(), (string)x.Element("numero_nf"));
            Assert.Equal("1", (string)x.Element("serie_nf"));
            Assert.Equal(nota.CodigoVerificacao, (string)x.Element("codigo_verificacao"));
        }

        [Fact]
        public void CancelarNFSeSigissWeb_cancela_com_o_motivo()
        {
            NotaSigiss nota = EmitirSigiss(out _, out _, out _);
            // Cancels the note just issued; the motive must reach the stub unchanged.
            bool ok = dll.CancelarNFSeSigissWeb(2, nota.Numero, "1", 3503307, "erro de digitacao", out string ret, out int cStat, Cnpj, "senha", "", "", "", "");
            Assert.True(ok && cStat == 200, ret);
            // nota was fetched before the cancellation, so this assertion expects the stub to
            // update that same record.
            Assert.Equal("erro de digitacao", nota.MotivoCancelamento);
            Assert.Equal("CANCELADA", (string)XElement.Parse(ret).Element("situacao"));
        }

        [Fact]
        public void BuscarXMLRPSSigissWeb_devolve_e_grava_o_XML_pelo_RPS()
        {
            NotaSigiss nota = EmitirSigiss(out _, out _, out _);
            string arquivo = Path.Combine(pasta, "nfse_rps.xml");
            // Looks the note up by its RPS number and series GX. cStatGrav reports on writing the
            // file passed as arquivo.
            string xml = dll.BuscarXMLRPSSigissWeb(2, int.Parse(nota.NumeroRps), "GX", 3503307, out string msg, out int cStat, arquivo, out string msgGrav, out int cStatGrav, Cnpj, "senha", "", "", "", "");
            Assert.True(cStat == 200 && cStatGrav == 0, msg + msgGrav);
            Assert.Equal(nota.Numero.ToString(), (string)XElement.Parse(xml).Element("numero_nf"));
            // The saved file must hold exactly the returned XML.
            Assert.Equal(xml, File.ReadAllText(arquivo));
        }

        [Fact]
        public void BuscarXMLNFSeSigissWeb_devolve_e_grava_o_XML_pelo_numero()
        {
            NotaSigiss nota = EmitirSigiss(out _, out _, out _);
            string arquivo = Path.Combine(pasta, "nfse.xml");
            // Looks the note up by its NFS-e number and series "1"; the returned XML must carry
            // the RPS number back.
            string xml = dll.BuscarXMLNFSeSigissWeb(2, nota.Numero, "1", 3503307, out string msg, out int cStat, arquivo, out string msgGrav, out int cStatGrav, Cnpj, "senha", "", "", "", "");
            Assert.True(cStat == 200 && cStatGrav == 0, msg + msgGrav);
            Assert.Equal(nota.NumeroRps, (string)XElement.Parse(xml).Element("numero_rps"));
            Assert.Equal(xml, File.ReadAllText(arquivo));
        }

        [Fact]
        public void EnviarNFSeTomadoPrestadorSigissWeb_pede_o_envio_com_copia()
        {
            NotaSigiss nota = EmitirSigiss(out _, out _, out _);
            // With "S" as the option, the stub counts one email for the note, and the reply text
            // names the note number and series.
            bool ok = dll.EnviarNFSeTomadoPrestadorSigissWeb(2, nota.Numero, "1", 3503307, "S", out string ret, out int cStat, Cnpj, "senha", "", "", "", "");
            Assert.True(ok && cStat == 200, ret);
            Assert.Equal(1, nota.EmailsEnviados);
            Assert.Equal("NFS-e " + nota.Numero + " série 1 enviada ao tomador com cópia ao prestador.", ret);
        }

        [Fact]
        public void Envio_203_recusa_lote_assinado_fora_do_leiaute_ou_de_versao_sem_esquema()
        {
            string assinado = Lote(++proximoRps);
            // Adds an empty Signature element before the closing tag, which is enough for the DLL
            // to refuse the file as already signed, with -4.
            File.WriteAllText(assinado, File.ReadAllText(assinado).Replace("</EnviarLoteRpsEnvio>", "<Signature/></EnviarLoteRpsEnvio>"));
            EnviarAssinc(assinado, out int cd, out string msg, out _, out _, out _);
            Assert.Equal(-4, cd);
            Assert.Contains("assinado", msg);

            string outro = Path.Combine(pasta, "outro.xml");
            // A file with another root element is refused with the same -4 but a different
            // message.
            File.WriteAllText(outro, "<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"/>");
            EnviarAssinc(outro, out cd, out msg, out _, out _, out _);
            Assert.Equal(-4, cd);
            Assert.Contains("não é válido", msg);

            // CNPJ com 13 dígitos: o esquema recusa antes do envio
            int rps = ++proximoRps;
            // Only the lot Cnpj is shortened. The check that no lot reached the stub shows the
            // refusal happens before sending.
            EnviarAssinc(Lote(rps, cnpjLote: "1122233300018"), out cd, out msg, out _, out _, out _);
            Assert.Equal(-4, cd);
            Assert.Contains("Cnpj", msg);
            Assert.DoesNotContain(http.NFSe.Lotes, l => l.NumeroLote == rps.ToString());

            // Version 2.05 makes the synchronous send return false with -12.
            bool ok = EnviarSincrono(Lote(++proximoRps), "2.05", out cd, out msg, out _, out _, out _, out _);
            Assert.False(ok);
            Assert.Equal(-12, cd);
        }

        [Fact]
        public void Respostas_de_erro_dos_servidores_chegam_ao_chamador()
        {
            // lote com protocolo inexistente
            bool ok = dll.ConsultarLoteRPS203(Pronim, Comum.Certificado, 2, out _, out int cStat, out string msg, Cnpj, "", "999", out string lista,
                out string situacao, out string nrNFSe, out _, "2.03", out _, "", "", "", "");
            // An unknown protocol still returns true. The server's error arrives in lista starting
            // with E86, and situacao and nrNFSe stay empty.
            Assert.True(ok);
            Assert.Equal("", situacao + nrNFSe);
            Assert.StartsWith("E86|", lista);

            // RPS já enviado: a NFS-e não é emitida de novo
            int rps = ++proximoRps;
            // Lote(rps) rewrites the unsigned file before each send, so the second send is not
            // refused as already signed. It reaches the server, which answers E10 in lsMsgRetLote
            // and returns no NFS-e.
            EnviarSincrono(Lote(rps), "2.03", out _, out _, out string nr, out _, out _, out _);
            EnviarSincrono(Lote(rps), "2.03", out _, out _, out _, out _, out string lsNFSe, out string lsMsgRetLote);
            Assert.Equal("", lsNFSe);
            Assert.StartsWith("E10|", lsMsgRetLote);

            // DPS já enviada: a resposta ERRO chega como -7 com a mensagem do servidor
            string dps = Dps(rps);
            EnviarNFB(dps, out _, out _, out _, out _);
            Assert.False(EnviarNFB(dps, out int cd, out msg, out string chave, out _));
            Assert.Equal(-7, cd);
            Assert.Equal("DPS já informada (número " + rps + ", série 1).", msg);
            Assert.Equal("", chave);

            // cancelamento repetido
            string dh;
            // Only the second call's outputs survive the loop. It cancels a note the first call
            // already cancelled, and still returns true, with -10 and E79 in lista.
            for (int i = 0; i < 2; i++)
                ok = dll.CancelarNFSe203(Pronim, Comum.Certificado, 2, out _, out cStat, out msg, Cnpj, "", nr, "2", "2.03", out _, out dh, out lista, "", "", "", "");
            Assert.True(ok);
            Assert.Equal(-10, cStat);
            Assert.Equal("E79|Essa NFS-e já está cancelada.|", lista);

            // códigos 3 e 5 são da administração municipal
            ok = dll.CancelarNFSe203(Pronim, Comum.Certificado, 2, out _, out cStat, out msg, Cnpj, "", nr, "3", "2.03", out _, out dh, out lista, "", "", "", "");
            Assert.False(ok);
            Assert.Equal(-5, cStat);
        }

        [Fact]
        public void SigissWeb_valida_parametros_e_reduz_erros_do_servidor_ao_titulo()
        {
            // One issued note serves every check. The next three calls are refused with 99, 94 and
            // 96 for note number 0, an empty motive and an empty password, so no email is counted.
            NotaSigiss nota = EmitirSigiss(out _, out _, out _);
            Assert.False(dll.CancelarNFSeSigissWeb(2, 0, "1", 3503307, "x", out string ret, out int cStat, Cnpj, "senha", "", "", "", ""));
            Assert.Equal(99, cStat);
            Assert.False(dll.CancelarNFSeSigissWeb(2, nota.Numero, "1", 3503307, "", out ret, out cStat, Cnpj, "senha", "", "", "", ""));
            Assert.Equal(94, cStat);
            Assert.False(dll.EnviarNFSeTomadoPrestadorSigissWeb(2, nota.Numero, "1", 3503307, "S", out ret, out cStat, Cnpj, "", "", "", "", ""));
            Assert.Equal(96, cStat);
            Assert.Equal(0, nota.EmailsEnviados);

            // The first cancellation succeeds. The second reaches the server, and ret carries only
            // the status and its title.
            dll.CancelarNFSeSigissWeb(2, nota.Numero, "1", 3503307, "duplicada", out ret, out cStat, Cnpj, "senha", "", "", "", "");
            Assert.False(dll.CancelarNFSeSigissWeb(2, nota.Numero, "1", 3503307, "duplicada", out ret, out cStat, Cnpj, "senha", "", "", "", ""));
            Assert.Equal(400, cStat);
            Assert.Equal("400 – NFS-e " + nota.Numero + " já está cancelada", ret);

            // An unknown RPS yields an empty string and 404, and the target file is not created.
            string xml = dll.BuscarXMLRPSSigissWeb(2, 99999, "GX", 3503307, out ret, out cStat, Path.Combine(pasta, "x.xml"), out _, out _, Cnpj, "senha", "", "", "", "");
            Assert.Equal("", xml);
            Assert.Equal(404, cStat);
            Assert.False(File.Exists(Path.Combine(pasta, "x.xml")));
        }

        [Fact]
        public void Producao_sem_licenca_e_recusada_antes_do_envio()
        {
            int rps = ++proximoRps;
            // Passing 1 instead of 2 as the third argument ends with -99 and an empty return, and
            // the stub records no lot.
            string ret = dll.EnviarLoteRPSv203Assinc(Pronim, Comum.Certificado, 1, "2.03", Lote(rps), Path.Combine(pasta, "r.xml"), out int cd, out string msg, Cnpj,
                out _, out _, out _, out _, out _, out _, "", "", "", "");
            Assert.Equal("", ret);
            Assert.Equal(-99, cd);
            Assert.DoesNotContain(http.NFSe.Lotes, l => l.NumeroLote == rps.ToString());

            // A minimal RPS file is enough here, because the SigissWeb call is refused with -99
            // and no note reaches the stub.
            File.WriteAllText(Path.Combine(pasta, "rps.xml"), "<notafiscal><rps_num>" + rps + "</rps_num></notafiscal>");
            Assert.False(dll.EnviarRPSSigissWeb(1, Path.Combine(pasta, "rps.xml"), 3503307, out msg, out cd, Cnpj, "senha", "", "", "", ""));
            Assert.Equal(-99, cd);
            Assert.DoesNotContain(http.SigissWeb.Notas, n => n.NumeroRps == rps.ToString());
        }
    }
}
