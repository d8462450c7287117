/*
 * Runs the NF-e services of NFeDLL against the substitute authority: authorization, receipt
 * lookup, nfeProc creation, queries, events, number voiding and DF-e distribution. NovaNFe writes
 * a fresh NF-e from the aut_nfe.xml template with a new number and a computed access key. Enviar
 * wraps NFeEnviar for SP and version 4.00, and Autorizada chains both synchronously and reads the
 * protocol back from the written nfeProc. Most tests start from such an authorized NF-e and then
 * call one service with its key or protocol. The static counter numero is the shared state that
 * keeps each NF-e, key and voided range distinct.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using NFe_DLL;
using Xunit;

namespace Garlerex.Tests
{
    /// <summary>
    /// Serviços da NF-e junto à autoridade (a substituta em stubs/NFe_Util_2G), pelo NFeDLL como o programa cliente o cria:
    /// autorização, recibo, nfeProc, consultas, eventos, inutilização e distribuição DF-e.
    /// </summary>
    public class NFeAutoridadeTests
    {
        readonly INFeDLL nfe = new NFe_DLL.Dll.NFeDLL();
        readonly string pasta = Comum.NovaPasta();
        const string Serie = "17", Emit = "11222333000181", Dest = "99999999000191";
        // a autoridade substituta guarda no processo o que autorizou: cada NF-e leva um número novo
        static int numero = new Random().Next(1000000, 800000000);

        /// <summary>NF-e de Dados/NFe/aut_nfe.xml com número novo e chave com o DV calculado (ou errado), gravada na pasta do teste.</summary>
        string NovaNFe(out string chave, string dest = Dest, int tpAmb = 2, bool dvErrado = false)
        {
            int nNF = Interlocked.Increment(ref numero), soma = 0;
            // The key has 43 digits here: the six-digit prefix, the emitter CNPJ, model 55, the
            // series padded to three digits ("017"), the number in nine digits, a "1" and a fixed
            // eight-digit code; the check digit added below makes 44.
            chave = "352612" + Emit + "55" + Serie.PadLeft(3, '0') + nNF.ToString("000000000") + "1" + "12345678";
            // Modulus 11 over the 43 digits from right to left, with weights 2 to 9 repeating: the
            // last digit gets 2, the eighth from the end gets 9, and the ninth from the end starts
            // again at 2.
            for (int i = 42, peso = 2; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1) soma += (chave[i] - '0') * peso;
            int dv = 11 - soma % 11;
            // If soma % 11 is 0 or 1, dv is 11 or 10 and becomes 0; if it is 3, dv is 8. With
            // dvErrado the digit goes up by one and 9 wraps to 0, so it is always wrong.
            chave += ((dv >= 10 ? 0 : dv) + (dvErrado ? 1 : 0)) % 10;
            string arq = Path.Combine(pasta, "aut_" + nNF + ".xml");
            // Placeholders take the key, series, number, check digit (character 43, the last one),
            // environment and destination CNPJ.
            File.WriteAllText(arq, Comum.Dado("NFe/aut_nfe.xml").Replace("{chave}", chave).Replace("{serie}", Serie).Replace("{nNF}", nNF.ToString())
                .Replace("{cDV}", chave.Substring(43)).Replace("{tpAmb}", tpAmb.ToString()).Replace("{dest}", dest));
            return arq;
        }

        /// <summary>
        /// Returns NFeEnviar's text result, which the failure tests expect to be "Erro"; the last
        /// flag chooses asynchronous sending.
        /// </summary>
        string Enviar(string arq, string proc, bool assincrono, out int cStat, out string msg, out string nroRecibo, out string dhRecbto) =>
            nfe.NFeEnviar("SP", arq, "4.00", out _, out _, out cStat, out msg, out nroRecibo, out dhRecbto, out _, "", "", "", "", proc, Comum.Certificado, assincrono);

        /// <summary>NF-e autorizada por envio síncrono; devolve o arquivo (já assinado) e o protocolo.</summary>
        string Autorizada(out string chave, out string nProt, string dest = Dest)
        {
            // The nfeProc goes next to the input, e.g. aut_1234.xml becomes aut_1234-proc.xml.
            string arq = NovaNFe(out chave, dest), proc = arq.Replace(".xml", "-proc.xml");
            Enviar(arq, proc, false, out int cStat, out string msg, out _, out _);
            Assert.True(cStat == 100, msg);
            // The protocol is read from the nfeProc file; if no nProt is found, Groups[1].Value is
            // an empty string, not an exception.
            nProt = Regex.Match(File.ReadAllText(proc), "<nProt>(\\d+)</nProt>").Groups[1].Value;
            return arq;
        }

        /// <summary>
        /// Local time with its UTC offset (zzz, e.g. -03:00), used as the event time of the
        /// correction letter.
        /// </summary>
        static string Agora() => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);

        [Fact]
        public void NFeEnviar_sincrono_grava_o_nfeProc_e_assincrono_devolve_o_recibo()
        {
            string arq = NovaNFe(out string chave), proc = Path.Combine(pasta, "aut_proc.xml");
            // A synchronous send must return 100 and a reception time, and write an nfeProc
            // holding the key and status 100.
            Enviar(arq, proc, false, out int cStat, out string msg, out _, out string dhRecbto);
            Assert.True(cStat == 100, msg);
            Assert.NotEqual("", dhRecbto);
            string xml = File.ReadAllText(proc);
            Assert.StartsWith("<nfeProc", xml);
            Assert.Contains("<chNFe>" + chave + "</chNFe>", xml);
            Assert.Contains("<cStat>100</cStat>", xml);
            Assert.True(Comum.AssinaturaConfere(File.ReadAllText(arq)), "NF-e assinada gravada sobre a entrada");

            arq = NovaNFe(out chave);
            // The assignment inside the argument points proc at a new file; the asynchronous send
            // must return 103 with a 15-digit receipt and leave that file uncreated.
            Enviar(arq, proc = Path.Combine(pasta, "aut_proc2.xml"), true, out cStat, out msg, out string nroRecibo, out dhRecbto);
            Assert.True(cStat == 103, msg);
            Assert.Matches("^\\d{15}$", nroRecibo);
            Assert.NotEqual("", dhRecbto);
            Assert.True(Comum.AssinaturaConfere(File.ReadAllText(arq)), "NF-e assinada gravada sobre a entrada");
            Assert.False(File.Exists(proc));
        }

        [Fact]
        public void NFeBuscarLoteV3_busca_pelo_recibo_e_confere_o_digVal_com_o_arquivo()
        {
            // Only the first NF-e is sent; the second is valid but unsent and serves as a file
            // whose digest differs.
            string arq = NovaNFe(out string chave), outra = NovaNFe(out _);
            Enviar(arq, Path.Combine(pasta, "aut_p.xml"), true, out int cStat, out string msg, out string recibo, out _);
            Assert.True(cStat == 103, msg);

            // The last argument is the NF-e file whose digest is compared with the authorized one;
            // a match yields 100 and a return holding the key.
            string ret = nfe.NFeBuscarLoteV3("SP", 2, Comum.Certificado, "4.00", out _, out cStat, out msg, recibo, out _, out _, "", "", "", arq);
            Assert.True(cStat == 100, msg);
            Assert.Contains("<chNFe>" + chave + "</chNFe>", ret);

            // um arquivo que não é o autorizado (outro DigestValue): o retorno é descartado
            ret = nfe.NFeBuscarLoteV3("SP", 2, Comum.Certificado, "4.00", out _, out cStat, out msg, recibo, out _, out _, "", "", "", outra);
            Assert.Equal(-98, cStat);
            Assert.Equal("", ret);

            // um arquivo que não existe: recusado antes da consulta
            ret = nfe.NFeBuscarLoteV3("SP", 2, Comum.Certificado, "4.00", out _, out cStat, out msg, recibo, out _, out _, "", "", "", Path.Combine(pasta, "nao-existe.xml"));
            Assert.Equal(-99, cStat);
            Assert.Contains("não foi localizado", msg);
        }

        [Fact]
        public void CriarProcNFe_monta_o_nfeProc_com_a_UF_do_emitente()
        {
            string arq = Autorizada(out string chave, out string nProt), proc = Path.Combine(pasta, "aut_criado.xml");
            // Builds the nfeProc from the authorized file and writes it to proc; 6201 with
            // statusGravacao 0 is expected, and protocolo carries the protocol element.
            nfe.CriarProcNFe(arq, out string protocolo, out _, out int cStat, Comum.Certificado, out string msg, out _, out int statusGravacao,
                "", "", "", proc, "", out string retXml);
            Assert.True(cStat == 6201, msg);
            Assert.Equal(0, statusGravacao);
            Assert.Contains("<nProt>" + nProt + "</nProt>", protocolo);
            Assert.Contains("<chNFe>" + chave + "</chNFe>", retXml);
            Assert.Equal(retXml, File.ReadAllText(proc));
        }

        [Fact]
        public void ConsultarNFe_devolve_a_situacao_e_o_protocolo()
        {
            Autorizada(out string chave, out string nProt);
            // The bool result only says the call worked; cStat carries the authority's status, 100
            // here, and msgRetWS the answer with nProt.
            Assert.True(nfe.ConsultarNFe("SP", 2, Comum.Certificado, "4.00", out int cStat, out _, out string msgRetWS, out string msg, chave, "", "", ""), msg);
            Assert.Equal(100, cStat);
            Assert.Contains("<nProt>" + nProt + "</nProt>", msgRetWS);
        }

        [Fact]
        public void ConsultarStatus_responde_em_operacao()
        {
            // Asks the SVRS service for RS: the request in msgDados must carry cUF 43 and the
            // answer must be a retConsStatServ with 107.
            Assert.True(nfe.ConsultarStatus("SVRS", "RS", 2, Comum.Certificado, "4.00", out int cStat, out string msgDados, out string msgRetWS, out string msg, "", "", ""), msg);
            Assert.Equal(107, cStat);
            Assert.Contains("<cUF>43</cUF>", msgDados);
            Assert.Contains("<retConsStatServ", msgRetWS);
        }

        [Fact]
        public void ConsultarCadastro_acha_o_emitente_pelo_CNPJ()
        {
            Autorizada(out _, out _);
            // The emitter CNPJ is passed with punctuation, the same digits as Emit, using version
            // "2.00"; an NF-e is authorized first, and the answer must be 111 with the emitter's
            // name.
            Assert.True(nfe.ConsultarCadastro("SP", 2, 1, "11.222.333/0001-81", Comum.Certificado, "2.00", out int cStat, out _, out string msgRetWS, out string msg, "", "", ""), msg);
            Assert.Equal(111, cStat);
            Assert.Contains("<xNome>EMPRESA TESTE LTDA</xNome>", msgRetWS);
        }

        [Fact]
        public void CancelarNFeEv_registra_e_grava_o_pedido_e_o_retorno()
        {
            Autorizada(out string chave, out string nProt);
            string msgDados = "";
            // Cancellation with the key and protocol from Autorizada; the two folder arguments
            // receive chave-can.xml with the return and chave-ped-can.xml with the request.
            Assert.True(nfe.CancelarNFeEv("SP", 2, Comum.Certificado, "4.00", ref msgDados, out _, out int cStat, out string msg, chave, nProt,
                "Cancelamento por erro de digitacao", "", out string nProtCanc, out _, "", "", "", "", out string xmlRet, pasta, pasta), msg);
            Assert.Equal(135, cStat);
            Assert.Equal(xmlRet, File.ReadAllText(Path.Combine(pasta, chave + "-can.xml")));
            Assert.Contains("<nProt>" + nProtCanc + "</nProt>", xmlRet);
            // Event type 110111 in the request file marks it as a cancellation.
            Assert.Contains("<tpEvento>110111</tpEvento>", File.ReadAllText(Path.Combine(pasta, chave + "-ped-can.xml")));
        }

        [Fact]
        public void EnviarCCe_registra_e_grava_a_carta()
        {
            Autorizada(out string chave, out _);
            string arq = Path.Combine(pasta, "aut_cce.xml");
            // Sends sequence 1 with the time from Agora, writes the return to arq, and expects 135
            // with statusGravacao 0.
            Assert.True(nfe.EnviarCCe("SP", 2, Comum.Certificado, "4.00", out _, out _, out int cStat, out string msg, chave, "Correcao do endereco do destinatario",
                1, Agora(), out string nProt, out _, out string xmlRet, out _, out int statusGravacao, arq, "", "", "", "", 0), msg);
            Assert.Equal(135, cStat);
            Assert.Equal(0, statusGravacao);
            Assert.Contains("<nProt>" + nProt + "</nProt>", xmlRet);
            Assert.Equal(xmlRet, File.ReadAllText(arq));
        }

        [Fact]
        public void InutilizarNroNF_inutiliza_a_faixa_e_le_de_volta_o_XML_que_devolve()
        {
            // Reserves two numbers at once: with numero at 1000, Add returns 1002 and the range is
            // 1001 to 1002, which no other test can take.
            int ini = Interlocked.Add(ref numero, 2) - 1;
            // The request is a Param XML document passed by ref; the call replaces it with a
            // result document holding cStat, msgResultado and nProtocoloInut.
            string param = "<?xml version=\"1.0\"?>" + new XElement("Param", new XElement("siglaWS", "SP"), new XElement("tipoAmbiente", 2),
                new XElement("nomeCertificado", Comum.Certificado), new XElement("cdEstado", "SP"), new XElement("ano", "26"),
                new XElement("cnpj", "11.222.333/0001-81"), new XElement("modelo", "55"), new XElement("serie", Serie), new XElement("nrNFIn", ini),
                new XElement("nrNFFim", ini + 1), new XElement("justificativa", "Numeracao pulada por falha no sistema"), new XElement("versao", "4.00"),
                new XElement("diretorioXML", pasta));
            Assert.True(nfe.InutilizarNroNF(ref param));
            XElement ret = XElement.Parse(param);
            Assert.True((string)ret.Element("cStat") == "102", (string)ret.Element("msgResultado"));
            // The file name is the ano value "26", the emitter CNPJ, model 55, series "17"
            // unpadded and both range ends in nine digits, then -inu.xml.
            string arq = Path.Combine(pasta, "26" + Emit + "55" + Serie + ini.ToString("000000000") + (ini + 1).ToString("000000000") + "-inu.xml");
            Assert.Contains("<nProt>" + (string)ret.Element("nProtocoloInut") + "</nProt>", File.ReadAllText(arq));

            // o XML devolvido (nrNFIni), reenviado como veio, sem declaração, pede a mesma faixa: já inutilizada (256)
            ret.Element("diretorioXML").Value = "";
            // The previous line needs a diretorioXML element in the returned document, or it
            // throws NullReferenceException before the second call.
            param = ret.ToString();
            Assert.True(nfe.InutilizarNroNF(ref param));
            Assert.Equal("256", (string)XElement.Parse(param).Element("cStat"));
        }

        [Fact]
        public void EnviarEPEC_registra_o_evento_da_NFe_do_arquivo()
        {
            string arq = NovaNFe(out string chave), destino = Path.Combine(pasta, "aut_epec.xml");
            // EPEC for an NF-e that was only written, not sent, under sigla AN; expects 136, the
            // key in the event XML, and the event written to destino.
            Assert.True(nfe.EnviarEPEC("AN", 2, Comum.Certificado, "4.00", arq, destino, "", out _, out _, out string xmlEpec, out int cStat, out string msg,
                out string nProt, out _, out _, out _, out int statusGravacao, "", "", "", ""), msg);
            Assert.Equal(136, cStat);
            Assert.Equal(0, statusGravacao);
            Assert.Contains("<nProt>" + nProt + "</nProt>", xmlEpec);
            Assert.Contains("<chNFe>" + chave + "</chNFe>", xmlEpec);
            Assert.Equal(xmlEpec, File.ReadAllText(destino));
        }

        [Fact]
        public void EnviarManDest_registra_a_ciencia_e_grava_retorno_e_pedido()
        {
            Autorizada(out string chave, out _);
            string ret = Path.Combine(pasta, "aut_mandest.xml"), ped = Path.Combine(pasta, "aut_mandest-ped.xml");
            // Acknowledgment by the recipient Dest; the last three arguments are the return file,
            // the request file and 1, and the request must carry event type 210210.
            Assert.True(nfe.EnviarManDest("AN", 2, Comum.Certificado, out _, out _, out string msg, chave, Dest, "", "0", "", out string protDh,
                out string xmlRet, out _, out int statusGrav, out int cStat, "4.00", "", "", "", "", ret, ped, 1), msg);
            Assert.Equal(135, cStat);
            Assert.Equal(0, statusGrav);
            // protDh must be 15 digits, a pipe and a non-empty rest.
            Assert.Matches("^\\d{15}\\|.+", protDh);
            Assert.Equal(xmlRet, File.ReadAllText(ret));
            Assert.Contains("<tpEvento>210210</tpEvento>", File.ReadAllText(ped));
        }

        [Fact]
        public void NFeDistribuirDFe_e_NFeConsultarChNFe_entregam_a_NFe_ao_destinatario()
        {
            // A 14-digit recipient built from "88", nine counter digits and "000", unique to this
            // test, so the distribution sees only its one NF-e.
            string dest = "88" + Interlocked.Increment(ref numero).ToString("000000000") + "000";
            Autorizada(out string chave, out _, dest);

            // NSU "0" asks from the start; with one document, qtdeDocto is 1 and the last NSU
            // equals the maximum.
            nfe.NFeDistribuirDFe("AN", 2, Comum.Certificado, "1.01", out _, out _, out int cStat, out string msg, dest, "35", "0", out _, out _,
                out string ultNSU, out string maxNSU, out _, out _, out int qtdeDocto, false, "", "", "", "");
            Assert.True(cStat == 138, msg);
            Assert.Equal(1, qtdeDocto);
            Assert.Equal(maxNSU, ultNSU);

            // The second call passes the returned ultNSU with the flag set to true and gets back
            // the document's XML and its schema name.
            nfe.NFeDistribuirDFe("AN", 2, Comum.Certificado, "1.01", out _, out _, out cStat, out msg, dest, "35", ultNSU, out _, out _,
                out _, out _, out string nsuXml, out string schema, out _, true, "", "", "", "");
            Assert.Equal(138, cStat);
            Assert.Equal("procNFe_v4.00.xsd", schema);
            Assert.Contains("<chNFe>" + chave + "</chNFe>", nsuXml);

            // A query by key for the same recipient must return the full nfeProc.
            nfe.NFeConsultarChNFe("AN", 2, Comum.Certificado, "1.01", out _, out _, out cStat, out msg, dest, chave, out _, out nsuXml, out _, "", "", "", "");
            Assert.Equal(138, cStat);
            Assert.StartsWith("<nfeProc", nsuXml);
        }

        [Fact]
        public void Pedidos_recusados_devolvem_o_codigo_e_a_mensagem()
        {
            // chave com DV errado: a autoridade rejeita (236) e nada é gravado
            string arq = NovaNFe(out string chave, dvErrado: true), proc = Path.Combine(pasta, "aut_rejeitada.xml");
            Enviar(arq, proc, false, out int cStat, out string msg, out _, out _);
            Assert.Equal(236, cStat);
            Assert.Contains("dígito verificador", msg);
            Assert.False(File.Exists(proc));

            // arquivo de entrada inexistente
            Assert.Equal("Erro", Enviar(Path.Combine(pasta, "aut_inexistente.xml"), proc, false, out cStat, out msg, out _, out _));
            // A missing input file makes Enviar return "Erro" with a "não localizado" message.
            Assert.Contains("não localizado", msg);

            // justificativa curta: o cancelamento não chega à autoridade
            string msgDados = "";
            // "muito curta" has 11 characters, under the required 15, so the call returns false
            // with that reason.
            Assert.False(nfe.CancelarNFeEv("SP", 2, Comum.Certificado, "4.00", ref msgDados, out _, out cStat, out msg, chave, "135260000000001",
                "muito curta", "", out _, out _, "", "", "", "", out _));
            Assert.Contains("pelo menos 15 caracteres", msg);

            // sigla sem WS: 5203; a nova tentativa com "ZZ3" também falha e a resposta da primeira é mantida
            nfe.ConsultarNFe("ZZ", 2, Comum.Certificado, "4.00", out cStat, out _, out _, out msg, chave, "", "", "");
            Assert.Equal(5203, cStat);
            Assert.Contains("'ZZ'", msg);
            // BuscarLoteV3 under "ZZ" returns empty text and the same 5203.
            Assert.Equal("", nfe.NFeBuscarLoteV3("ZZ", 2, Comum.Certificado, "4.00", out _, out cStat, out msg, "135260000000001", out _, out _, "", "", "", arq));
            Assert.Equal(5203, cStat);
        }

        [Fact]
        public void Producao_sem_licenca_e_recusada()
        {
            // tpAmb 1 is written into the NF-e itself, not passed to NFeEnviar.
            string arq = NovaNFe(out _, tpAmb: 1), proc = Path.Combine(pasta, "aut_producao.xml");
            // The send returns "Erro" and -99 with a message about the license key, and no nfeProc
            // is written.
            Assert.Equal("Erro", Enviar(arq, proc, false, out int cStat, out string msg, out _, out _));
            Assert.Equal(-99, cStat);
            Assert.StartsWith("NFeEnviar: a chave da licença", msg);
            Assert.False(File.Exists(proc));

            // DF-e distribution with environment 1 fails the same way, with an empty result.
            Assert.Equal("", nfe.NFeDistribuirDFe("AN", 1, Comum.Certificado, "1.01", out _, out _, out cStat, out msg, Emit, "35", "0", out _, out _,
                out _, out _, out _, out _, out _, false, "", "", "", ""));
            Assert.Equal(-99, cStat);
        }
    }
}
