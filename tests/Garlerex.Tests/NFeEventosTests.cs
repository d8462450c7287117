/*
 * Integration tests for the NFe_DLL event members. Each positive test first authorizes a fresh
 * NF-e through Autoriza, then sends one event, or an event and its cancellation. It checks cStat
 * 135, the 15-character protocols, and that the returned XML matches the file written to disk.
 * Keys come from NovaChave, which takes distinct numbers from a static counter and appends a
 * mod-11 check digit. Members that take an XML parameter string by ref get it from Xml and one
 * builder dictionary per event, and Campo reads their results back. The rejection tests change one
 * field at a time and check the cStat, the message text and that no return file appears.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using NFe_DLL;
using NFe_DLL.Dll;
using Xunit;

namespace Garlerex.Tests
{
    /// <summary>
    /// Eventos da NF-e pelo NFeDLL: cada teste autoriza a sua NF-e (NFeEnviar síncrono, número novo) na
    /// autoridade substituta e registra os eventos sobre ela; depois, as regras de validação e as recusas.
    /// </summary>
    public class NFeEventosTests
    {
        readonly INFeDLL nfe = new NFeDLL();
        /// <summary>
        /// Initialized once per class instance, and xUnit creates one instance per test, so every
        /// file name below is combined with this instance's folder.
        /// </summary>
        readonly string pasta = Comum.NovaPasta();
        /// <summary>
        /// Shared by every test and advanced only through Interlocked.Increment in NovaChave, so
        /// tests running concurrently still get distinct note numbers. The first key built uses
        /// 870001.
        /// </summary>
        static int numero = 870000;
        /// <summary>
        /// Emit holds the same 14 digits that NovaChave embeds in every key. Several tests expect
        /// it back inside a CNPJ element of the event XML, even when the author was passed with
        /// punctuation.
        /// </summary>
        const string Emit = "11222333000181", Dh = "";
        static readonly string Certificado = Comum.Certificado;

        /// <summary>
        /// Common signature of the IBS/CBS event members, so they can be listed and looped over.
        /// tpAmbcStatGravacao goes in as the environment (2); the tests expect 0 after a successful
        /// send, and the value passed in after a rejection.
        /// </summary>
        delegate string EvGrupo(string siglaWS, ref int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor,
            string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string grupo, string pathXMLRetEvento,
            out string msgResulGravacao, out string nProt, out string dProt, out string msgDados, out string msgRetWS, out int cStat, out string msgResult,
            string proxy, string usuario, string senha, string licenca);

        // ---------------- auxiliares ----------------

        static string Chave(string c43)
        {
            // Mod-11 check digit over the 43 digits. Walking from the rightmost digit leftwards,
            // the weights run 2, 3, …, 9 and then restart at 2.
            int soma = 0, peso = 2;
            for (int i = 42; i >= 0; i--) { soma += (c43[i] - '0') * peso; peso = peso == 9 ? 2 : peso + 1; }
            // A remainder of 0 or 1 gives 11 or 10, and both become digit 0. A remainder of 3
            // gives dv 8. The result is 44 characters long, and Autoriza copies its last character
            // into cDV.
            int dv = 11 - soma % 11;
            return c43 + (dv >= 10 ? 0 : dv);
        }

        /// <summary>Chave válida de uma NF-e nova (número e cNF que nenhum outro teste usa).</summary>
        static string NovaChave(out int n, out string cNF)
        {
            // Atomic increment, so two tests never receive the same n even when xUnit runs them in
            // parallel.
            n = Interlocked.Increment(ref numero);
            // An eight-digit cNF derived from the number. For n = 870001, 870001 * 37 = 32190037,
            // which is already below 10^8, so cNF is "32190037". The long multiplication keeps
            // larger n from overflowing int.
            cNF = (n * 37L % 100000000).ToString("00000000");
            // 25 fixed digits, plus n as 9 digits, plus "1", plus the 8-digit cNF, give the 43
            // digits that Chave completes.
            return Chave("3526121122233300018155001" + n.ToString("000000000") + "1" + cNF);
        }

        /// <summary>Autoriza uma NF-e de número novo pelo NFeEnviar (síncrono); devolve a chave e o protocolo.</summary>
        string Autoriza(out string nProt)
        {
            // n also names the input and proc files, so each authorization writes its own pair.
            string ch = NovaChave(out int n, out string cNF), arq = Path.Combine(pasta, "nfe" + n + ".xml");
            // Puts the new key into the Id after "NFe" and sets nNF. The nNF replace only takes
            // effect if the template contains exactly <nNF>1</nNF>.
            string xml = Regex.Replace(Comum.Dado("NFe/evt_nfe.xml"), "NFe\\d{44}", "NFe" + ch).Replace("<nNF>1</nNF>", "<nNF>" + n + "</nNF>");
            // cNF and cDV must agree with the digits inside the key. ch[43] is the check digit
            // Chave appended.
            xml = Regex.Replace(Regex.Replace(xml, "<cNF>\\d+</cNF>", "<cNF>" + cNF + "</cNF>"), "<cDV>\\d</cDV>", "<cDV>" + ch[43] + "</cDV>");
            File.WriteAllText(arq, xml);
            // Synchronous send. The processed XML is both returned and written to the -proc file.
            string proc = nfe.NFeEnviar("SP", arq, "4.00", out _, out _, out int cStat, out string msg, out _, out _, out _, "", "", "", "",
                Path.Combine(pasta, "nfe" + n + "-proc.xml"), Certificado);
            // Fails the calling test here, before any event is sent, when the note is not
            // authorized (cStat other than 100).
            Assert.True(cStat == 100, "NF-e não autorizada: " + cStat + " " + msg);
            // If no 15-digit nProt is found, the failed match yields an empty string rather than
            // an exception.
            nProt = Regex.Match(proc, "<nProt>(\\d{15})</nProt>").Groups[1].Value;
            return ch;
        }

        /// <summary>O XML de parâmetros dos membros "XML por referência": uma declaração e o nó Param.</summary>
        static string Xml(Dictionary<string, object> campos, string campo = null, object valor = null)
        {
            // Copies the builder's dictionary so that overriding one field for a rejection case
            // does not affect the other cases built from the same call.
            var d = new Dictionary<string, object>(campos);
            if (campo != null) d[campo] = valor;
            // An XElement value, such as itensPedido, becomes a nested child. Any other value
            // becomes text, e.g. TipoAmbiente 2 gives <TipoAmbiente>2</TipoAmbiente>.
            return "<?xml version=\"1.0\"?>" + new XElement("Param", d.Select(c => new XElement(c.Key, c.Value)));
        }

        /// <summary>
        /// Text of a direct child of the returned Param. It is null when the element is absent,
        /// which is why the rejection test probes both msgResultado and MsgResultado.
        /// </summary>
        static string Campo(string xml, string nome) => (string)XElement.Parse(xml).Element(nome);

        static string Hash(string chave, byte[] imagem)
        {
            // Expected event hash, computed locally: SHA-1 over the UTF-8 bytes of the key
            // followed by the Base64 of the image bytes, then Base64 of the digest. The tests
            // compare it with hashComprovante and hashTentativaEntrega.
            using (var sha = SHA1.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(chave + Convert.ToBase64String(imagem))));
        }

        string Imagem(byte[] bytes)
        {
            // The file name depends only on the byte count, so two images of equal length in the
            // same test would overwrite each other.
            string arq = Path.Combine(pasta, "imagem" + bytes.Length + ".png");
            File.WriteAllBytes(arq, bytes);
            return arq;
        }

        /// <summary>
        /// Parameters for EnviarPedProrrog. These keys start in lower case, and the result is read
        /// from msgResultado and retNroProtocolo. itensPedido is parsed into an XElement so Xml
        /// nests the item XML instead of escaping it.
        /// </summary>
        static Dictionary<string, object> Prorrog(string ch, string prot, string arq) => new Dictionary<string, object> {
            {"siglaWS", "SP"}, {"tipoAmbiente", 2}, {"nomeCertificado", Certificado}, {"versao", "1.00"}, {"chaveNFe", ch}, {"nProtocolo", prot},
            {"itensPedido", XElement.Parse(new NFeDLL().itemPedProrrog("1", "2.0000"))}, {"tpEvento", "111500"}, {"textoAcentuado", 0},
            {"nroSeq", 1}, {"arquivoRetorno", arq} };

        /// <summary>
        /// Parameters for EnviarCancPedProrrog. IdPedidoCancelado joins "ID", the 111500 type used
        /// by Prorrog, the key and "01" for Prorrog's nroSeq 1. The first test checks this same Id
        /// in the written cancellation.
        /// </summary>
        static Dictionary<string, object> CancProrrog(string ch, string protPed, string arq) => new Dictionary<string, object> {
            {"SiglaWS", "SP"}, {"TipoAmbiente", 2}, {"NomeCertificado", Certificado}, {"Versao", "1.00"}, {"ChaveNFe", ch}, {"TpEvento", "111502"},
            {"IdPedidoCancelado", "ID111500" + ch + "01"}, {"nProtocolo", protPed}, {"TextoAcentuado", 0}, {"NroSeq", 1}, {"ArquivoRetorno", arq} };

        /// <summary>
        /// Parameters for NFeEnviarAtorInter, sent to AN. Both CNPJs carry punctuation, while the
        /// first test expects the authorized CNPJ written as digits only.
        /// </summary>
        static Dictionary<string, object> Ator(string ch, string arq) => new Dictionary<string, object> {
            {"SiglaWS", "AN"}, {"TipoAmbiente", 2}, {"NomeCertificado", Certificado}, {"Versao", "1.00"}, {"ChaveNFe", ch},
            {"CNPJCPFAutor", "11.222.333/0001-81"}, {"OrgaoAutor", "35"}, {"TpAutor", 1}, {"VerAplic", "1.0"}, {"CNPJCPFAutorizado", "12.345.678/0001-95"},
            {"TpAutorizacao", 1}, {"NroSeqEvento", 1}, {"Licenca", ""}, {"PathArquivoXML", arq} };

        /// <summary>
        /// Parameters for NFeEnviarCENFE. ArqTentativaEntregaHash is the path of the image file.
        /// The positive test expects its hash in the event, and a missing file is refused with
        /// cStat 7341.
        /// </summary>
        static Dictionary<string, object> CE(string ch, string img, string arq) => new Dictionary<string, object> {
            {"SiglaWS", "AN"}, {"TipoAmbiente", 2}, {"NomeCertificado", Certificado}, {"Versao", "1.00"}, {"ChaveNFe", ch}, {"NroCENFe", 1},
            {"VerAplic", "1.0"}, {"DhEntrega", "2025-03-10T10:00:00-03:00"}, {"NDoc", "12345678909"}, {"xNome", "RECEBEDOR TESTE"},
            {"ArqTentativaEntregaHash", img}, {"PathArqXMLRetorno", arq} };

        /// <summary>
        /// Parameters for EnviarIENFe, with Emit as the author and the image path in
        /// ArqTentativaEntregaHash.
        /// </summary>
        static Dictionary<string, object> IE(string ch, string img, string arq) => new Dictionary<string, object> {
            {"SiglaWS", "AN"}, {"TipoAmbiente", 2}, {"NomeCertificado", Certificado}, {"Versao", "1.00"}, {"CNPJCPFAutor", Emit}, {"ChaveNFe", ch},
            {"SeqIENFe", 1}, {"VerAplic", "1.0"}, {"NroTentativa", 1}, {"TpMotivo", 1}, {"Licenca", ""}, {"PathArqXMLRetorno", arq},
            {"ArqTentativaEntregaHash", img} };

        // ---------------- os trabalhos ----------------

        [Fact]
        public void PedidoDeProrrogacao_e_cancelamento_registram_e_gravam_os_eventos()
        {
            // Authorization supplies both the key and the NF-e protocol, which the extension
            // request must quote.
            string ch = Autoriza(out string prot), arq = Path.Combine(pasta, "prorrog.xml"), arqCanc = Path.Combine(pasta, "prorrog-canc.xml");
            string p = Xml(Prorrog(ch, prot, arq));

            // p is replaced through ref by the result Param, so every later Campo call reads the
            // outcome, not the request.
            Assert.True(nfe.EnviarPedProrrog(ref p), Campo(p, "msgResultado"));
            Assert.Equal("135", Campo(p, "cStat"));
            // The protocol of the request event, not the note's. The cancellation refers to it.
            string protPed = Campo(p, "retNroProtocolo");
            Assert.Equal(15, protPed.Length);
            string gravado = File.ReadAllText(arq);
            Assert.Contains("<tpEvento>111500</tpEvento>", gravado);
            // The written event must carry the note protocol followed by the item built by
            // itemPedProrrog("1", "2.0000").
            Assert.Contains("<nProt>" + prot + "</nProt><itemPedido numItem=\"1\"><qtdeItem>2.0000</qtdeItem></itemPedido>", gravado);

            p = Xml(CancProrrog(ch, protPed, arqCanc));
            // This member's result uses MsgResultado, unlike the lower-case msgResultado of
            // EnviarPedProrrog.
            Assert.True(nfe.EnviarCancPedProrrog(ref p), Campo(p, "MsgResultado"));
            Assert.Equal("135", Campo(p, "cStat"));
            Assert.Contains("<idPedidoCancelado>ID111500" + ch + "01</idPedidoCancelado><nProt>" + protPed + "</nProt>", File.ReadAllText(arqCanc));
        }

        [Fact]
        public void AtorInteressado_registra_o_evento_e_grava_o_retorno()
        {
            // The note's protocol is not needed; the authorized actor event refers only to the
            // key.
            string ch = Autoriza(out _), arq = Path.Combine(pasta, "ator.xml");
            string p = Xml(Ator(ch, arq));

            Assert.True(nfe.NFeEnviarAtorInter(ref p), Campo(p, "MsgResultado"));
            Assert.Equal("135", Campo(p, "cStat"));
            // Here a successful save is reported as "1". The IE test expects "0" from its member.
            Assert.Equal("1", Campo(p, "cStatGravaArq"));
            Assert.Equal(15, Campo(p, "NroProtocolo").Length);
            string gravado = File.ReadAllText(arq);
            // The returned XML in RetXMLProtocoloAutorizado must be exactly what was written to
            // arq.
            Assert.Equal(Campo(p, "RetXMLProtocoloAutorizado"), gravado);
            Assert.Contains("<tpEvento>110150</tpEvento>", gravado);
            Assert.Contains("<autXML><CNPJ>12345678000195</CNPJ></autXML><tpAutorizacao>1</tpAutorizacao><xCondUso>", gravado);
        }

        [Fact]
        public void ComprovanteDeEntrega_leva_o_hash_da_imagem_e_o_cancelamento_o_protocolo()
        {
            string ch = Autoriza(out _), arq = Path.Combine(pasta, "ce.xml"), arqCanc = Path.Combine(pasta, "ce-canc.xml");
            // Arbitrary bytes. Only their hash matters, and it is computed from this same array.
            byte[] imagem = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 };
            string p = Xml(CE(ch, Imagem(imagem), arq));

            // This member returns the event XML and also rewrites p with its result fields.
            string ret = nfe.NFeEnviarCENFE(ref p);
            Assert.True(Campo(p, "cStat") == "135", Campo(p, "MsgResultado"));
            Assert.Equal(ret, File.ReadAllText(arq));
            Assert.Contains("<tpEvento>110130</tpEvento>", ret);
            Assert.Contains("<hashComprovante>" + Hash(ch, imagem) + "</hashComprovante>", ret);

            string protCE = Campo(p, "NroProtocolo");
            // The cancellation goes through the parameter-list member, quoting the delivery
            // receipt's protocol as nProtEvento.
            string retCanc = nfe.NFeEnviarCancCENFe("AN", 2, Certificado, "1.00", out _, out _, out int cStat, out string msg, ch, Dh, 1, "1.0", protCE,
                out string protCanc, out _, "", "", "", "", arqCanc);
            Assert.True(cStat == 135, msg);
            Assert.Equal(15, protCanc.Length);
            Assert.Equal(retCanc, File.ReadAllText(arqCanc));
            Assert.Contains("<nProtEvento>" + protCE + "</nProtEvento>", retCanc);
        }

        [Fact]
        public void InsucessoNaEntrega_leva_o_hash_da_imagem_e_o_cancelamento_o_protocolo()
        {
            string ch = Autoriza(out _), arq = Path.Combine(pasta, "ie.xml"), arqCanc = Path.Combine(pasta, "ie-canc.xml");
            // A different length from the CE image, so Imagem writes a separate file.
            byte[] imagem = { 0x89, 0x50, 0x4E, 0x47, 9, 8, 7 };
            string p = Xml(IE(ch, Imagem(imagem), arq));

            Assert.True(nfe.EnviarIENFe(ref p), Campo(p, "MsgResultado"));
            Assert.Equal("135", Campo(p, "cStat"));
            // For this member "0" is the expected save status after the file is written.
            Assert.Equal("0", Campo(p, "cStatGravaArq"));
            string gravado = File.ReadAllText(arq);
            Assert.Contains("<tpEvento>110192</tpEvento>", gravado);
            Assert.Contains("<tpMotivo>1</tpMotivo><hashTentativaEntrega>" + Hash(ch, imagem) + "</hashTentativaEntrega>", gravado);

            string protIE = Campo(p, "NroProtocolo");
            Assert.True(nfe.CancelarEnvioIENFe("AN", 2, Certificado, "1.00", out _, out _, out int cStat, out string msg, "11.222.333/0001-81", ch, Dh, 1,
                "1.0", protIE, out string protCanc, out _, arqCanc, out int grav, out _, out string xmlCanc, "", "", "", ""), msg);
            Assert.Equal(135, cStat);
            Assert.Equal(0, grav);
            Assert.Equal(xmlCanc, File.ReadAllText(arqCanc));
            Assert.Contains("<CNPJ>" + Emit + "</CNPJ>", xmlCanc);
            Assert.Contains("<tpEvento>110193</tpEvento>", xmlCanc);
            Assert.Contains("<nProtEvento>" + protIE + "</nProtEvento>", xmlCanc);
        }

        [Fact]
        public void ECONF_e_cancelamento_registram_e_gravam_os_eventos()
        {
            string ch = Autoriza(out _), arq = Path.Combine(pasta, "econf.xml"), arqCanc = Path.Combine(pasta, "econf-canc.xml");
            // detPag must appear in the written event exactly as passed, without being rewritten.
            string detPag = "<detPag><indPag>0</indPag><tPag>01</tPag><vPag>100.00</vPag><dPag>2025-03-10</dPag></detPag>";

            // Sent to SP, not AN, with an explicit event time that the assertion below finds next
            // to tpEvento 110750.
            Assert.True(nfe.EnviarECONF("SP", 2, Certificado, "1.00", out _, out _, out int cStat, out string msg, ch, detPag, "2025-03-10T11:00:00-03:00", 1,
                "1.0", out string protE, out string dProt, arq, out int grav, out _, out string xml, "", "", "", ""), msg);
            Assert.Equal(135, cStat);
            Assert.Equal(0, grav);
            Assert.NotEqual("", dProt);
            Assert.Equal(xml, File.ReadAllText(arq));
            Assert.Contains("<dhEvento>2025-03-10T11:00:00-03:00</dhEvento><tpEvento>110750</tpEvento>", xml);
            Assert.Contains(detPag, xml);

            // The cancellation quotes protE, the ECONF event protocol, not the note's.
            Assert.True(nfe.CancelarECONFNFe("SP", 2, Certificado, "1.00", out _, out _, out cStat, out msg, ch, protE, Dh, 1, "1.0",
                out string protC, out _, arqCanc, out grav, out _, out xml, "", "", "", ""), msg);
            Assert.Equal(135, cStat);
            Assert.Equal(15, protC.Length);
            Assert.Equal(xml, File.ReadAllText(arqCanc));
            Assert.Contains("<tpEvento>110751</tpEvento>", xml);
            Assert.Contains("<nProtEvento>" + protE + "</nProtEvento>", xml);
        }

        [Fact]
        public void InformarPagto_registra_e_CancelarEvento_o_cancela_com_o_autor_pelo_ref()
        {
            string ch = Autoriza(out _), arq = Path.Combine(pasta, "pagto.xml"), arqCanc = Path.Combine(pasta, "pagto-canc.xml");

            // Author type 1 and órgão "91" are passed as plain arguments here. grav is expected to
            // be 0 after the file is saved.
            string r = nfe.NFeInformarPagtoEv("AN", 2, Certificado, "1.00", 1, "11.222.333/0001-81", "91", ch, Dh, 1, "1.00.00", arq,
                out _, out int grav, out string nProt, out string dProt, out _, out _, out int cStat, out string msg, "", "", "", "");
            Assert.True(cStat == 135, msg);
            Assert.Equal(0, grav);
            Assert.NotEqual("", dProt);
            Assert.Equal(r, File.ReadAllText(arq));
            Assert.Contains("<CNPJ>" + Emit + "</CNPJ>", r);
            Assert.Contains("<tpEvento>112110</tpEvento>", r);

            // Both are ref. amb carries the environment in and the save status out (0 expected).
            // autorcStat carries the author type in (2, checked in the XML below) and the cStat
            // out.
            int amb = 2, autorcStat = 2;
            string rc = nfe.NFeCancelarEventoEv("AN", ref amb, Certificado, "1.00", ref autorcStat, Emit, "91", ch, Dh, 1, "1.00.00", "112110", nProt,
                arqCanc, out _, out string nProtC, out _, out _, out _, out msg, "", "", "", "");
            Assert.True(autorcStat == 135, msg);
            Assert.Equal(0, amb);
            Assert.Equal(15, nProtC.Length);
            Assert.Equal(rc, File.ReadAllText(arqCanc));
            Assert.Contains("<tpEvento>110001</tpEvento>", rc);
            Assert.Contains("<tpAutor>2</tpAutor>", rc);
            // The generic cancellation names the cancelled event by its type and protocol.
            Assert.Contains("<tpEventoAut>112110</tpEventoAut><nProtEvento>" + nProt + "</nProtEvento>", rc);
        }

        [Fact]
        public void Eventos_IBS_CBS_levam_o_grupo_gerado_e_gravam_o_retorno()
        {
            string ch = Autoriza(out _);
            var casos = new List<(EvGrupo ev, string grupo, string tpEvento, string esperado)>();
            // The current culture is saved so it can be restored in finally even if a generator
            // throws.
            CultureInfo cultura = Thread.CurrentThread.CurrentCulture;
            // In pt-BR the decimal separator is a comma. Building the groups under it checks that
            // values such as 1000.5 still come out with a dot.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR"); // os grupos saem com ponto decimal em qualquer cultura
            try
            {
                casos.Add((nfe.NFeSolicitarApropCredPresumidoEv, nfe.NFeGerargCredPres(1, 1000.5, "01", 1.5, 15.01, "", 0, 0), "211110",
                    "<gCredPres><nItem>1</nItem><vBC>1000.5</vBC><gIBS><cCredPres>01</cCredPres><pCredPres>1.5</pCredPres><vCredPres>15.01</vCredPres></gIBS></gCredPres>"));
                casos.Add((nfe.NFeDestinarConsumoPessoalEv, nfe.NFeGerargConsumo(2, 2.5, 3.5, 4, "UN", ch, 1), "211120",
                    "<gConsumo><nItem>2</nItem><vIBS>2.5</vIBS><vCBS>3.5</vCBS><gControleEstoque><qConsumo>4</qConsumo><uConsumo>UN</uConsumo></gControleEstoque><refNF>" + ch + "</refNF><nItemRefNFe>1</nItemRefNFe></gConsumo>"));
                casos.Add((nfe.NFeInfPerecimentoPerdaRouboFurtoFOBEv, nfe.NFeGerargPerecimentoFOB(1, 2.5, 3.5, 1.25, "KG"), "211124",
                    "<gPerecimento><nItem>1</nItem><vIBS>2.5</vIBS><vCBS>3.5</vCBS><gControleEstoque><qPerecimento>1.25</qPerecimento><uPerecimento>KG</uPerecimento></gControleEstoque></gPerecimento>"));
                // Only the tail of the CIF group is compared; its leading nItem and first
                // vIBS/vCBS are left unchecked.
                casos.Add((nfe.NFeInfPerecimentoPerdaRouboFurtoCIFEv, nfe.NFeGerargPerecimentoCIF(1, 2.5, 3.5, 1.25, "KG", 4.5, 5.5), "112130",
                    "<gControleEstoque><qPerecimento>1.25</qPerecimento><uPerecimento>KG</uPerecimento></gControleEstoque><vIBS>4.5</vIBS><vCBS>5.5</vCBS></gPerecimento>"));
                casos.Add((nfe.NFeImobilizarItemEv, nfe.NFeGerargImobilizacao(3, 2.5, 3.5, 1, "UN"), "211130",
                    "<gImobilizacao><nItem>3</nItem><vIBS>2.5</vIBS><vCBS>3.5</vCBS><gControleEstoque><qImobilizado>1</qImobilizado><uImobilizado>UN</uImobilizado></gControleEstoque></gImobilizacao>"));
                casos.Add((nfe.NFeSolicitarApropCredCombivelEv, nfe.NFeGerargConsumoComb(1, 2.5, 3.5, 100.5, "L"), "211140",
                    "<gConsumoComb><nItem>1</nItem><vIBS>2.5</vIBS><vCBS>3.5</vCBS><gControleEstoque><qComb>100.5</qComb><uComb>L</uComb></gControleEstoque></gConsumoComb>"));
                casos.Add((nfe.NFeSolicitarApropCredBensServAdquirenteEv, nfe.NFeGerargCredito(1, 10.5, 2), "211150",
                    "<gCredito><nItem>1</nItem><vCredIBS>10.5</vCredIBS><vCredCBS>2</vCredCBS></gCredito>"));
                casos.Add((nfe.NFeInformarNaoOcorrFornecPgtoAntecipadoEv, nfe.NFeGerargItemNaoFornecido(1, 2.5, 3.5, 3.25, "UN"), "112140",
                    "<gItemNaoFornecido><nItem>1</nItem><vIBS>2.5</vIBS><vCBS>3.5</vCBS><gControleEstoque><qNaoFornecida>3.25</qNaoFornecida><uNaoFornecida>UN</uNaoFornecida></gControleEstoque></gItemNaoFornecido>"));
                casos.Add((nfe.NFeImportarALC_ZFMNaoConvertidaIsencaoEv, nfe.NFeGerargConsumoZFM(1, 2.5, 3.5, 7, "UN"), "112120",
                    "<gConsumo><nItem>1</nItem><vIBS>2.5</vIBS><vCBS>3.5</vCBS><gControleEstoque><qtde>7</qtde><unidade>UN</unidade></gControleEstoque></gConsumo>"));
            }
            finally { Thread.CurrentThread.CurrentCulture = cultura; }
            // These three events take a bare acceptance indicator as the group. It is wrapped as
            // indAceitacao, and "2" is refused in the rejection test.
            casos.Add((nfe.NFeAceitarDebitoEv, "1", "211128", "<indAceitacao>1</indAceitacao>"));
            casos.Add((nfe.NFeManifestarPedTransCredIBSEv, "1", "212110", "<indAceitacao>1</indAceitacao>"));
            casos.Add((nfe.NFeManifestarPedTransCredCBSEv, "0", "212120", "<indAceitacao>0</indAceitacao>"));

            foreach (var c in casos)
            {
                // Reset on every pass because the ref call overwrites it with the save status.
                int amb = 2;
                // Named by event type, so each case writes its own file.
                string arq = Path.Combine(pasta, c.tpEvento + ".xml");
                string r = c.ev("AN", ref amb, Certificado, "1.00", 1, Emit, "91", ch, Dh, 1, "1.0", c.grupo, arq,
                    out _, out string nProt, out string dProt, out _, out _, out int cStat, out string msg, "", "", "", "");
                // The message includes the event type, so a failure shows which case in the loop
                // broke.
                Assert.True(cStat == 135, c.tpEvento + ": " + cStat + " " + msg);
                Assert.Equal(0, amb);
                Assert.Equal(15, nProt.Length);
                Assert.NotEqual("", dProt);
                Assert.Equal(r, File.ReadAllText(arq));
                Assert.Contains("<tpEvento>" + c.tpEvento + "</tpEvento>", r);
                Assert.Contains(c.esperado, r);
            }
        }

        // ---------------- regras e recusas ----------------

        delegate bool PorRef(ref string xmlParams);

        [Fact]
        public void Membros_XML_por_referencia_recusam_parametros_invalidos_e_devolvem_o_motivo()
        {
            // A valid key that was never authorized is enough here, since each case is meant to be
            // refused before the event reaches the authority. img is a one-byte file that exists.
            string ch = NovaChave(out _, out _), arq = Path.Combine(pasta, "v.xml"), img = Imagem(new byte[] { 1 });
            string semPasta = Path.Combine(pasta, "nao-existe", "v.xml"), prot = "135260000000001";
            // Adapts every XML-by-reference member to one bool signature. For NFeEnviarCENFE, a
            // non-empty returned XML counts as success.
            PorRef prorrog = (ref string p) => nfe.EnviarPedProrrog(ref p), canc = (ref string p) => nfe.EnviarCancPedProrrog(ref p),
                ator = (ref string p) => nfe.NFeEnviarAtorInter(ref p), ce = (ref string p) => nfe.NFeEnviarCENFE(ref p) != "",
                ie = (ref string p) => nfe.EnviarIENFe(ref p);
            var casos = new (PorRef membro, string p, string cStat, string motivo)[] {
                (prorrog, Xml(Prorrog(ch, prot, arq), "nroSeq", 21), "0", "entre 1 e 20"),
                (prorrog, Xml(Prorrog(ch, prot, arq), "nProtocolo", "13526000000001"), "0", "15 caracteres"),
                (prorrog, Xml(Prorrog(ch, prot, arq), "itensPedido", "1"), "0", "nenhum item"),
                (prorrog, Xml(Prorrog(ch, prot, arq), "arquivoRetorno", semPasta), "0", "sArquivoRetorno"),
                (prorrog, Xml(Prorrog(ch, prot, arq), "tipoAmbiente", 3), "0", "tipo de ambiente"),
                (canc, Xml(CancProrrog(ch, prot, arq), "IdPedidoCancelado", ""), "0", "sIdPedidoCancelado"),
                (canc, Xml(CancProrrog(ch, prot, arq), "TextoAcentuado", 2), "0", "iTextoAcentuado"),
                (ator, Xml(Ator(ch, arq), "TpAutorizacao", 2), "0", "Tipo de autorização"),
                (ator, Xml(Ator(ch, arq), "CNPJCPFAutorizado", ""), "0", "autorizado"),
                (ce, Xml(CE(ch, img, arq), "NroCENFe", 0), "0", "nroCENFe"),
                (ce, Xml(CE(ch, img, arq), "PathArqXMLRetorno", semPasta), "0", "não foi localizado"),
                (ce, Xml(CE(ch, Path.Combine(pasta, "nao-existe.png"), arq)), "7341", "Base64"),
                (ie, Xml(IE(ch, img, arq), "PathArqXMLRetorno", Path.Combine(pasta, "v.txt")), "0", "não é válido"),
                (ie, Xml(IE(ch, img, arq), "ArqTentativaEntregaHash", Path.Combine(pasta, "nao-existe.png")), "0", "imagem capturada"),
                (ie, Xml(IE(ch, img, arq), "SeqIENFe", 0), "0", "nrIENFe") };
            foreach (var c in casos)
            {
                string p = c.p;
                Assert.False(c.membro(ref p), c.motivo);
                XElement r = XElement.Parse(p);
                Assert.Equal(c.cStat, (string)r.Element("cStat"));
                // Members differ in the casing of the message element, so whichever one is present
                // is used.
                Assert.Contains(c.motivo, (string)r.Element("msgResultado") ?? (string)r.Element("MsgResultado"));
            }
            // None of the refused calls may have created the shared return file.
            Assert.False(File.Exists(arq));
        }

        [Fact]
        public void Membros_por_parametros_recusam_parametros_invalidos()
        {
            string ch = NovaChave(out _, out _), arq = Path.Combine(pasta, "v.xml"), prot = "135260000000001", msg;
            int cStat;

            // A 43-digit key. The refusal returns an empty string and explains it in msg.
            Assert.Equal("", nfe.NFeEnviarCancCENFe("AN", 2, Certificado, "1.00", out _, out _, out cStat, out msg, ch.Substring(1), Dh, 1, "1.0", prot,
                out _, out _, "", "", "", "", arq));
            Assert.Contains("44 dígitos", msg);
            Assert.Equal("", nfe.NFeEnviarCancCENFe("AN", 2, Certificado, "1.00", out _, out _, out cStat, out msg, ch, Dh, 0, "1.0", prot,
                out _, out _, "", "", "", "", arq));
            Assert.Contains("nroCanCENFe", msg);

            // Each call must return false and leave cStat 0; the lambda returns only the message,
            // for the Contains checks.
            Func<int, string, string, string> cancIE = (seq, autor, protIE) =>
            {
                Assert.False(nfe.CancelarEnvioIENFe("AN", 2, Certificado, "1.00", out _, out _, out int cs, out string m, autor, ch, Dh, seq, "1.0", protIE,
                    out _, out _, arq, out _, out _, out _, "", "", "", ""));
                Assert.Equal(0, cs);
                return m;
            };
            Assert.Contains("nroCancNFe", cancIE(1000, Emit, prot));
            // A 13-digit CNPJ, one short.
            Assert.Contains("sCNPJCPFAutor", cancIE(1, "1122233300018", prot));
            Assert.Contains("snrProtEventoIE", cancIE(1, Emit, prot.Substring(1)));

            Func<int, string, string, string> econf = (seq, detPag, caminho) =>
            {
                Assert.False(nfe.EnviarECONF("SP", 2, Certificado, "1.00", out _, out _, out int cs, out string m, ch, detPag, Dh, seq, "1.0",
                    out _, out _, caminho, out _, out _, out _, "", "", "", ""));
                Assert.Equal(0, cs);
                return m;
            };
            // Sequence 0 is refused with a message naming nroCancNFe, as in the IE cancellation.
            Assert.Contains("nroCancNFe", econf(0, "<detPag/>", arq));
            Assert.Contains("detalhe do pagamento", econf(1, "", arq));
            Assert.Contains("não é válido", econf(1, "<detPag/>", Path.Combine(pasta, "v.txt")));

            Func<int, string, string> cancEconf = (seq, protE) =>
            {
                Assert.False(nfe.CancelarECONFNFe("SP", 2, Certificado, "1.00", out _, out _, out int cs, out string m, ch, protE, Dh, seq, "1.0",
                    out _, out _, arq, out _, out _, out _, "", "", "", ""));
                Assert.Equal(0, cs);
                return m;
            };
            Assert.Contains("entre 1 e 20", cancEconf(21, prot));
            // A 14-digit event protocol.
            Assert.Contains("15 dígitos", cancEconf(1, prot.Substring(1)));
            // None of the refused calls may have created arq.
            Assert.False(File.Exists(arq));
        }

        [Fact]
        public void Eventos_IBS_CBS_recusam_parametros_invalidos_e_pasta_inexistente()
        {
            string ch = Autoriza(out _), arq = Path.Combine(pasta, "v.xml");
            // Returns the XML, amb after the call, cStat and both messages joined, so the reason
            // is found whichever output carries it.
            Func<EvGrupo, string, int, string, string, (string r, int amb, int cStat, string msg)> envia = (ev, chave, amb, grupo, caminho) =>
            {
                string r = ev("AN", ref amb, Certificado, "1.00", 1, Emit, "91", chave, Dh, 1, "1.0", grupo, caminho,
                    out string msgGrav, out _, out _, out _, out _, out int cs, out string m, "", "", "", "");
                return (r, amb, cs, m + msgGrav);
            };
            var v = envia(nfe.NFeImobilizarItemEv, ch.Substring(1), 2, "<gImobilizacao/>", arq);
            // On a refusal amb keeps the value passed in, instead of becoming a save status.
            Assert.Equal(("", 2, 0), (v.r, v.amb, v.cStat));
            Assert.Contains("44 caracteres", v.msg);
            v = envia(nfe.NFeImobilizarItemEv, ch, 3, "<gImobilizacao/>", arq);
            Assert.Equal(("", 3, 0), (v.r, v.amb, v.cStat));
            Assert.Contains("tipo de ambiente", v.msg);
            foreach (EvGrupo ev in new EvGrupo[] { nfe.NFeAceitarDebitoEv, nfe.NFeManifestarPedTransCredIBSEv, nfe.NFeManifestarPedTransCredCBSEv })
            {
                // "2" is outside the accepted indicator values for all three members.
                v = envia(ev, ch, 2, "2", arq);
                Assert.Equal(("", 2, 0), (v.r, v.amb, v.cStat));
                Assert.Contains("indicador de concordância", v.msg);
            }
            // An empty WS sigla is refused with an empty return and a message.
            Assert.Equal("", nfe.NFeInformarPagtoEv("", 2, Certificado, "1.00", 1, Emit, "91", ch, Dh, 1, "1.0", arq,
                out _, out _, out _, out _, out _, out _, out int cStat, out string msg, "", "", "", ""));
            Assert.Contains("sigla do WS", msg);
            Assert.False(File.Exists(arq));

            // pasta inexistente: o evento é recusado antes do envio
            v = envia(nfe.NFeImobilizarItemEv, ch, 2, nfe.NFeGerargImobilizacao(1, 1, 1, 1, "UN"), Path.Combine(pasta, "nao-existe", "v.xml"));
            Assert.Equal(("", 2, 0), (v.r, v.amb, v.cStat));
            Assert.Contains("não foi localizado", v.msg);
        }

        [Fact]
        public void Evento_recusado_pela_autoridade_nao_grava_o_retorno()
        {
            // NF-e que a autoridade não conhece: 494, sem arquivo
            string semNota = NovaChave(out _, out _), arq = Path.Combine(pasta, "r1.xml");
            // The key was never authorized, so the authority answers 494.
            string p = Xml(Prorrog(semNota, "135260000000001", arq));
            // The member still returns true: it completed the exchange, and the outcome is in
            // cStat.
            Assert.True(nfe.EnviarPedProrrog(ref p));
            Assert.Equal("494", Campo(p, "cStat"));
            Assert.False(File.Exists(arq));

            // evento repetido (mesmo tipo e sequência): 573 na segunda vez, sem arquivo
            string ch = Autoriza(out _), detPag = "<detPag><tPag>01</tPag><vPag>1.00</vPag></detPag>";
            // The same event type and sequence sent twice on one note: the first is accepted and
            // saved, the second gets 573 and no file.
            foreach (var (caminho, esperado) in new[] { (Path.Combine(pasta, "r2.xml"), 135), (Path.Combine(pasta, "r3.xml"), 573) })
            {
                Assert.True(nfe.EnviarECONF("SP", 2, Certificado, "1.00", out _, out _, out int cStat, out _, ch, detPag, Dh, 1, "1.0",
                    out string nProt, out string dProt, caminho, out _, out _, out _, "", "", "", ""));
                Assert.Equal(esperado, cStat);
                Assert.Equal(esperado == 135, File.Exists(caminho));
                // dProt is filled only when the event is accepted.
                Assert.Equal(esperado == 135, dProt != "");
            }
        }

        [Fact]
        public void Producao_e_recusada_pela_regra_da_licenca()
        {
            string ch = NovaChave(out _, out _), arq = Path.Combine(pasta, "prod.xml");

            // Environment 1 (production) is refused with -99 under the license rule, before
            // anything is sent.
            Assert.False(nfe.EnviarECONF("SP", 1, Certificado, "1.00", out _, out _, out int cStat, out string msg, ch, "<detPag/>", Dh, 1, "1.0",
                out _, out _, arq, out _, out _, out _, "", "", "", ""));
            Assert.Equal(-99, cStat);
            Assert.StartsWith("NFeEnviaECONF: a chave da licença", msg);

            // The same rule applied through the XML-by-reference member, with only TipoAmbiente
            // changed to 1.
            string p = Xml(Ator(ch, arq), "TipoAmbiente", 1);
            Assert.False(nfe.NFeEnviarAtorInter(ref p));
            Assert.Equal("-99", Campo(p, "cStat"));
            Assert.StartsWith("NFeEnviarAtorInter: ", Campo(p, "MsgResultado"));

            p = Xml(IE(ch, Imagem(new byte[] { 2, 2 }), arq), "TipoAmbiente", 1);
            Assert.False(nfe.EnviarIENFe(ref p));
            Assert.Equal("-99", Campo(p, "cStat"));

            Assert.Equal("", nfe.NFeInformarPagtoEv("AN", 1, Certificado, "1.00", 1, Emit, "91", ch, Dh, 1, "1.0", arq,
                out _, out _, out _, out _, out _, out _, out cStat, out msg, "", "", "", ""));
            Assert.Equal(-99, cStat);

            // amb carries the environment in, and autorcStat returns -99 in place of a cStat.
            int amb = 1, autorcStat = 1;
            Assert.Equal("", nfe.NFeCancelarEventoEv("AN", ref amb, Certificado, "1.00", ref autorcStat, Emit, "91", ch, Dh, 1, "1.0", "112110",
                "135260000000001", arq, out _, out _, out _, out _, out _, out msg, "", "", "", ""));
            Assert.Equal(-99, autorcStat);
            Assert.StartsWith("NFeCancelarEventoEv: ", msg);
            // None of the refused production calls may have created the return file.
            Assert.False(File.Exists(arq));
        }
    }
}
