/*
 * Exercises the CT-e operations of CTeDLL through the ICTeDLL interface, with one xUnit fact per
 * scenario: success paths, rejections and parameter errors. Documento builds each test document
 * from a data template, giving it a fresh number from a shared counter and a 44-digit key whose
 * last digit is a modulo-11 check digit. Autorizado sends that document and asserts it was
 * authorized, so event, consultation and distribution tests can start from an authorized key and
 * its protocol. Member results come back through out and ref parameters, and the tests check them
 * against the files the members write under the per-instance folder. Members that take an XML by
 * reference get a parameter document built by Parametros, and the result XML replaces it in the
 * same string.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using CTe_DLL.DLL;
using Xunit;

namespace Garlerex.Tests
{
    /// <summary>
    /// Os trabalhos de CT-e pela classe COM CTeDLL, como o programa cliente a chama, sobre o substituto CTe_Util
    /// (autoridade de homologação simulada em processo, que guarda o que autorizou: cada documento tem número novo).
    /// </summary>
    public class CTeTests
    {
        const string Sigla = "SP", Versao = "4.00", ChaveNFe = "35261211444777000161550010000001231000001238";
        /// <summary>
        /// Static, so every test instance in the process draws from one sequence; Documento raises
        /// it with Interlocked.Increment, which keeps each number distinct even if two tests build
        /// documents at the same time.
        /// </summary>
        static int numero = 1000;
        /// <summary>
        /// Each test instance creates its own CTeDLL and calls it only through the interface, as
        /// the summary above describes.
        /// </summary>
        readonly ICTeDLL cte = new CTeDLL();
        /// <summary>
        /// Every file a test writes goes under this folder, so names like "proc.xml" or "cce.xml"
        /// do not collide between tests.
        /// </summary>
        readonly string pasta = Comum.NovaPasta();
        /// <summary>
        /// Passed as the certificate-name argument to every call that signs or talks to the
        /// service.
        /// </summary>
        readonly string cert = Comum.Certificado;

        /// <summary>Grava na pasta o documento de Dados/CTe (cte, cteos, gtve) com número novo e chave com DV; devolve o caminho.</summary>
        string Documento(string modelo, out string chave, string tpAmb = "2")
        {
            // The template's Id, nCT, cDV and tpAmb are overwritten below. Everything else in it
            // stays as read.
            string xml = Comum.Dado(Path.Combine("CTe", modelo + ".xml"));
            // Increment returns the new value, so the first document gets 1001 and the next 1002.
            int n = Interlocked.Increment(ref numero);
            // Key prefix: 6 + 14 literal digits, the model code captured from <mod>, "001", the
            // number padded to 9 digits, "1" and 8 more digits. With a two-digit model code that
            // is 43 characters, so indices 0 to 42 are exactly the digits the check digit covers.
            chave = "352612" + "11222333000181" + Regex.Match(xml, "<mod>(\\d+)</mod>").Groups[1].Value + "001" + n.ToString("D9") + "1" + "12345678";
            int soma = 0;
            // Weights run from the rightmost digit leftwards as 2, 3, …, 9 and then restart at 2:
            // index 42 gets weight 2, index 35 gets weight 9 and index 34 gets weight 2 again.
            for (int i = 42, peso = 2; i >= 0; i--, peso = peso == 9 ? 2 : peso + 1) soma += (chave[i] - '0') * peso;
            // Appending an int to the string adds its decimal digit. A remainder of 0 or 1 gives
            // check digit 0; for example, sum 105 gives remainder 6 and check digit 11 - 6 = 5.
            chave += soma % 11 < 2 ? 0 : 11 - soma % 11;
            // The Id attribute gets the new key. tpAmb is rewritten only where the template has 2,
            // so the default tpAmb "2" leaves it as is and "1" switches it.
            xml = Regex.Replace(xml, "Id=\"CTe\\d{44}\"", "Id=\"CTe" + chave + "\"").Replace("<tpAmb>2</tpAmb>", "<tpAmb>" + tpAmb + "</tpAmb>");
            // nCT and cDV must match the key just built. A key whose digits disagree with these
            // fields would be a different document to the service.
            xml = Regex.Replace(Regex.Replace(xml, "<nCT>\\d+</nCT>", "<nCT>" + n + "</nCT>"), "<cDV>\\d</cDV>", "<cDV>" + chave[43] + "</cDV>");
            // The number in the file name keeps each generated document in its own file, even when
            // one test builds several.
            string arquivo = Path.Combine(pasta, modelo + n + ".xml");
            File.WriteAllText(arquivo, xml);
            return arquivo;
        }

        /// <summary>CT-e (ou CT-e OS) autorizado pelo envio síncrono; o arquivo passa a ser o assinado, o proc fica em arquivo-proc.xml.</summary>
        string Autorizado(out string nProt, out string arquivo, string modelo = "cte")
        {
            // The returned key is the one written into the document, because Documento returned it
            // through the out parameter.
            arquivo = Documento(modelo, out string chave);
            // The processed XML is written next to the document, e.g. "cte1001.xml" gives
            // "cte1001-proc.xml", which CTeGerarDACTe and CTeCriarProc later read.
            string msg, proc = arquivo.Replace(".xml", "-proc.xml");
            // The two members take the proc path in different positions: second argument for CT-e
            // OS, and near the end for CT-e. The false before it selects the synchronous path.
            bool ok = modelo == "cteos"
                ? cte.CTeOSEnviar(arquivo, proc, Sigla, Versao, cert, out _, out _, out _, out msg, out _, out nProt, out _, "", "", "", "")
                : cte.CTeEnviar(arquivo, Sigla, out nProt, cert, "", "", "", "", out msg, out _, out _, Versao, out _, false, proc, out _);
            // The member's message becomes the assertion text, so a failed authorization shows the
            // service's reason.
            Assert.True(ok, msg);
            return chave;
        }

        /// <summary>
        /// Matches on local name only, so namespaced service XML is found without a namespace; it
        /// takes the first match in document order and throws if the element is absent.
        /// </summary>
        static string Valor(string xml, string nome) => XElement.Parse(xml).DescendantsAndSelf().First(e => e.Name.LocalName == nome).Value;

        /// <summary>O XML de parâmetros dos membros que recebem um XML por referência (declaração + elemento com os campos).</summary>
        static string Parametros(params (string nome, object valor)[] campos) =>
            "<?xml version=\"1.0\"?>" + new XElement("Param", campos.Select(c => new XElement(c.nome, c.valor)));

        /// <summary>
        /// Rebuilds the hash the CE and IE tests expect: SHA-1 over the UTF-8 bytes of the key
        /// followed by the image's Base64 text, returned as Base64.
        /// </summary>
        static string Sha1Base64(string texto) => Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(texto)));

        /// <summary>
        /// Writes a small file with a .jpg name whose bytes include the folder path, so each test's
        /// image and therefore its hash differ. The Base64 of those bytes is returned for the hash
        /// check.
        /// </summary>
        string Imagem(out string base64)
        {
            string arquivo = Path.Combine(pasta, "comprovante.jpg");
            File.WriteAllBytes(arquivo, Encoding.ASCII.GetBytes("JFIF imagem de teste " + pasta));
            base64 = Convert.ToBase64String(File.ReadAllBytes(arquivo));
            return arquivo;
        }

        /// <summary>O certificado de teste no repositório MY do usuário (o do Mono), para a busca pelo nome.</summary>
        static string NoRepositorio()
        {
            // Loads the test PFX from Comum with its password so it can be added to the store.
            var c = new X509Certificate2(Comum.ArquivoPfx, "1234");
            // The current user's "MY" store is where the name lookups in CTePegarNomeCertificado
            // and CTePegarDadosCertificado are expected to find it.
            var repositorio = new X509Store("MY", StoreLocation.CurrentUser);
            repositorio.Open(OpenFlags.ReadWrite);
            repositorio.Add(c);
            repositorio.Close();
            // The subject distinguished name is what the certificate tests pass by reference as
            // the certificate name.
            return c.Subject;
        }

        // ---------------- envio do CT-e, CT-e OS e GTV-e ----------------

        [Fact]
        public void CTeEnviar_sincrono_autoriza_e_grava_o_cteProc()
        {
            string arquivo = Documento("cte", out string chave), autorizado = Path.Combine(pasta, "autorizado.xml");
            // The false argument asks for synchronous sending, and "autorizado" receives the
            // cteProc. nProt, cd, dhProt and msgRetWS are all checked against what was written.
            bool ok = cte.CTeEnviar(arquivo, Sigla, out string nProt, cert, "", "", "", "", out string msg, out int cd, out string dhProt, Versao, out _, false, autorizado, out string msgRetWS);

            Assert.True(ok, msg);
            Assert.Equal(100, cd);
            // The signature is checked against the reference "#CTe" plus the key, the Id written
            // by Documento, and read from the input file itself, which the member overwrote with
            // the signed XML.
            Assert.True(Comum.AssinaturaConfere(File.ReadAllText(arquivo), "#CTe" + chave), "o CT-e assinado volta sobre o arquivo de envio");
            string proc = File.ReadAllText(autorizado);
            Assert.StartsWith("<cteProc", proc);
            Assert.Equal(nProt, Valor(proc, "nProt"));
            // The protocol date returned by the member must be the dhRecbto recorded inside the
            // written cteProc.
            Assert.Equal(dhProt, Valor(proc, "dhRecbto"));
            Assert.Equal("100", Valor(msgRetWS, "cStat"));
        }

        [Fact]
        public void CTeEnviar_sem_envio_sincrono_na_versao_cai_no_assincrono()
        {
            string arquivo = Documento("cte", out string chave), autorizado = Path.Combine(pasta, "autorizado.xml");
            // Version "3.00" instead of Versao makes the member fall back to the batch path: the
            // out that held nProt now holds the receipt number, and cd is 103.
            bool ok = cte.CTeEnviar(arquivo, Sigla, out string recibo, cert, "", "", "", "", out string msg, out int cd, out _, "3.00", out string msgDados, false, autorizado, out string msgRetWS);

            Assert.True(ok, msg);
            Assert.Equal(103, cd);
            // msgDados carries the enviCTe batch sent, tagged with the requested version.
            Assert.StartsWith("<enviCTe versao=\"3.00\"", msgDados);
            Assert.Equal(recibo, Valor(msgRetWS, "nRec"));
            Assert.True(Comum.AssinaturaConfere(File.ReadAllText(arquivo), "#CTe" + chave));
            // Even with only a receipt, the input file is replaced by the signed XML, but the
            // authorized-file path is left unwritten.
            Assert.False(File.Exists(autorizado), "sem autorização ainda, o arquivo autorizado não é gravado");
        }

        [Fact]
        public void CTeEnviar_assincrono_e_CTeBuscar_pelo_recibo_grava_o_cteProc()
        {
            string arquivo = Documento("cte", out string chave);
            // True requests the asynchronous path directly, and the empty proc path means nothing
            // is written yet.
            Assert.True(cte.CTeEnviar(arquivo, Sigla, out string recibo, cert, "", "", "", "", out string msg, out int cd, out _, Versao, out _, true, "", out _), msg);
            Assert.Equal(103, cd);

            // Polling with the receipt finishes the authorization. The assertions below show the
            // cteProc then replaces the original file passed in.
            bool ok = cte.CTeBuscar(arquivo, Sigla, 2, "SP", recibo, out string nProt, out string dhAut, cert, Versao, out string msgDados, out _, out msg, out int cStat, "", "", "", "");

            Assert.True(ok, msg);
            Assert.Equal(100, cStat);
            Assert.Contains("<nRec>" + recibo + "</nRec>", msgDados);
            string proc = File.ReadAllText(arquivo);
            Assert.StartsWith("<cteProc", proc);
            Assert.Equal(nProt, Valor(proc, "nProt"));
            Assert.Equal(chave, Valor(proc, "chCTe"));
        }

        [Fact]
        public void CTeOSEnviar_autoriza_o_CTe_OS()
        {
            string arquivo = Documento("cteos", out string chave), autorizado = Path.Combine(pasta, "os-autorizado.xml");
            // Unlike CTeEnviar, the destination path is the second argument and the signed XML
            // comes back as a string rather than being checked on disk.
            bool ok = cte.CTeOSEnviar(arquivo, autorizado, Sigla, Versao, cert, out _, out _, out int cStat, out string msg, out string assinado, out string nProt, out string dhProt, "", "", "", "");

            Assert.True(ok, msg);
            Assert.Equal(100, cStat);
            Assert.True(Comum.AssinaturaConfere(assinado, "#CTe" + chave));
            string proc = File.ReadAllText(autorizado);
            Assert.StartsWith("<cteOSProc", proc);
            Assert.Equal(nProt, Valor(proc, "nProt"));
            Assert.NotEqual("", dhProt);
        }

        [Fact]
        public void CTeGTVeEnviar_autoriza_e_grava_a_GTVe_assinada()
        {
            string arquivo = Documento("gtve", out string chave), destino = Path.Combine(pasta, "gtve-assinada.xml");
            // Input and destination paths come last. The destination receives the signed GTV-e,
            // equal to the assinado out, while the protocol is read from msgRetWS.
            bool ok = cte.CTeGTVeEnviar(Sigla, Versao, cert, out _, out string msgRetWS, out int cStat, out string msg, out string assinado, out string nProt, out _, "", "", "", "", arquivo, destino);

            Assert.True(ok, msg);
            Assert.Equal(100, cStat);
            Assert.Equal(assinado, File.ReadAllText(destino));
            Assert.True(Comum.AssinaturaConfere(assinado, "#CTe" + chave));
            Assert.Equal(nProt, Valor(msgRetWS, "nProt"));
        }

        // ---------------- processo, consulta e status ----------------

        [Fact]
        public void CTeCriarProc_junta_ao_CTe_assinado_o_protocolo_consultado()
        {
            Autorizado(out string nProt, out string arquivo);
            string destino = Path.Combine(pasta, "proc.xml");
            // Both paths are ref parameters. On success cStat is 6201 and the same cteProc text is
            // returned and written to destino.
            bool ok = cte.CTeCriarProc(Sigla, ref arquivo, out string protocolo, out int cStat, cert, out string msg, out string procCTe, ref destino, "", "", "");

            Assert.True(ok, msg);
            Assert.Equal(6201, cStat);
            Assert.Equal(nProt, protocolo);
            Assert.Equal(procCTe, File.ReadAllText(destino));
            Assert.StartsWith("<cteProc", procCTe);
        }

        [Fact]
        public void CTeConsultarCTe_devolve_o_cStat_da_chave()
        {
            string chave = Autorizado(out string nProt, out _);
            // Returns the consultation cStat directly as an int instead of a bool; for an
            // authorized key it is 100.
            int cStat = cte.CTeConsultarCTe(Sigla, "SP", 2, cert, Versao, out string msgDados, out string msgRetWS, out string msg, chave, "", "", "");

            Assert.Equal(100, cStat);
            Assert.Equal(chave, Valor(msgDados, "chCTe"));
            Assert.Equal(nProt, Valor(msgRetWS, "nProt"));
        }

        [Fact]
        public void CTeConsultarStatus_servico_em_operacao()
        {
            // 107 is the expected status for a service in operation, and msgDados holds the
            // request that was sent.
            bool ok = cte.CTeConsultarStatus(Sigla, "SP", 2, cert, Versao, out int cStat, out string msgDados, out _, out string msg, "", "", "");

            Assert.True(ok, msg);
            Assert.Equal(107, cStat);
            // The request built for Sigla "SP" is expected to carry cUF 35.
            Assert.Equal("35", Valor(msgDados, "cUF"));
        }

        // ---------------- cancelamento e carta de correção ----------------

        [Fact]
        public void CTeCancelar_registra_o_evento_e_grava_chave_can_xml()
        {
            string chave = Autorizado(out string nProt, out _), diretorio = pasta;
            // The folder goes by reference; on success the event file is written there as the key
            // plus "-can.xml".
            bool ok = cte.CTeCancelar(Sigla, "SP", 2, cert, Versao, out _, out _, chave, nProt, "Cancelamento de teste em homologacao", ref diretorio, "",
                out _, out string nProtCanc, out string xmlCanc, out string msg, out int cStat, "", "", "", "");

            Assert.True(ok, msg);
            Assert.Equal(135, cStat);
            Assert.Equal(xmlCanc, File.ReadAllText(Path.Combine(pasta, chave + "-can.xml")));
            Assert.Contains("<nProt>" + nProtCanc + "</nProt>", xmlCanc);
            // After cancellation, consulting the same key returns 101 instead of 100.
            Assert.Equal(101, cte.CTeConsultarCTe(Sigla, "SP", 2, cert, Versao, out _, out _, out _, chave, "", "", ""));
        }

        [Fact]
        public void CTeEnviarCCe_registra_a_correcao_e_grava_o_arquivo()
        {
            string chave = Autorizado(out _, out _), retorno = Path.Combine(pasta, "cce.xml");
            // cStatSalvar reports whether retorno was written: 1 here, 0 in the rejected case
            // further down. The second of the two numeric arguments is 21 in the invalid-parameter
            // test, which fails with -1.
            bool ok = cte.CTeEnviarCCe(Sigla, 2, cert, Versao, out string msgDados, out _, out int cStat, out string msg, out int cStatSalvar, out _, chave,
                "<infCorrecao><grupoAlterado>ide</grupoAlterado><campoAlterado>natOp</campoAlterado><valorAlterado>PRESTACAO DE SERVICO</valorAlterado></infCorrecao>",
                1, 1, DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz"), out string nProt, out _, out string xmlRet, retorno, "", "", "", "");

            Assert.True(ok, msg);
            Assert.Equal(135, cStat);
            Assert.Equal(1, cStatSalvar);
            Assert.Equal(xmlRet, File.ReadAllText(retorno));
            Assert.Equal("110110", Valor(msgDados, "tpEvento"));
            Assert.Equal("natOp", Valor(msgDados, "campoAlterado"));
            Assert.NotEqual("", nProt);
        }

        // ---------------- distribuição DF-e ----------------

        [Fact]
        public void CTeDistribuirNSUDFe_e_CTeDistribuirDFe_trazem_o_CTe_autorizado()
        {
            // The first call, from NSU "0", only records the highest NSU known before this test's
            // CT-e exists.
            Assert.True(cte.CTeDistribuirNSUDFe("AN", "SP", "0", 2, cert, Versao, "11222333000181", out _, out _, out _, out string msg, out _, out _, out _,
                out string maxNSU, out _, out _, "", "", "", ""), msg);
            string chave = Autorizado(out _, out _);

            // Asking from that maxNSU should bring exactly one document, the one just authorized,
            // with the new ultNSU.
            bool ok = cte.CTeDistribuirNSUDFe("AN", "SP", maxNSU, 2, cert, Versao, "11222333000181", out _, out _, out int cStat, out msg, out _, out _,
                out string ultNSU, out _, out string lote, out int qtde, "", "", "", "");
            Assert.True(ok, msg);
            Assert.Equal(138, cStat);
            Assert.Equal(1, qtde);
            Assert.Contains(chave, lote);

            // Passing ultNSU brings back the document stored under that same NSU, so nsuXML, the
            // schema name and the key inside it can be matched.
            ok = cte.CTeDistribuirDFe("AN", "SP", ultNSU, 2, cert, Versao, "11222333000181", out _, out _, out cStat, out msg, out _, out _, out _, out _,
                out string nsuXML, out string schema, out string documento, "", "", "", "");
            Assert.True(ok, msg);
            Assert.Equal(138, cStat);
            Assert.Equal(ultNSU, nsuXML);
            Assert.Equal("procCTe_v4.00.xsd", schema);
            Assert.Equal(chave, Valor(documento, "chCTe"));
        }

        // ---------------- comprovante e insucesso de entrega ----------------

        [Fact]
        public void CTeEnviarCE_e_CTeEnviarCancCE_registram_e_gravam_os_eventos()
        {
            string chave = Autorizado(out string nProt, out _), imagem = Imagem(out string base64), arqCE = Path.Combine(pasta, "ce.xml");
            // Parameter names follow what CTeEnviarCE reads, such as tpAmb and
            // arqXMLPathCompletoSalva, unlike the IE test's names.
            string p = Parametros(("siglaWS", Sigla), ("tpAmb", 2), ("nomeCertificado", cert), ("versao", Versao), ("arqXMLPathCompletoSalva", arqCE),
                ("nroCECTe", 1), ("chCTe", chave), ("nProtCTe", nProt), ("dhEntrega", "2026-12-13T16:00:00-03:00"), ("nDocRecebeu", "12345678909"),
                ("xNome", "RECEBEDOR DE TESTE"), ("latitude", "-23.550520"), ("longitude", "-46.633308"), ("dhHashEntrega", "2026-12-13T16:05:00-03:00"),
                ("chavesNFeEntrega", ChaveNFe), ("pathComprovanteEntrega", imagem)).Replace("?><Param>", "?>\r\n<Param>");

            // numa cultura de vírgula decimal as coordenadas com ponto são lidas como escritas
            CultureInfo cultura = CultureInfo.CurrentCulture;
            // In pt-BR the decimal separator is a comma, so this shows coordinates written with a
            // point still pass through unchanged (see latitude below).
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            // The finally block restores the culture even if the assertion throws, so later tests
            // in the same thread keep the original culture.
            try { Assert.True(cte.CTeEnviarCE(ref p), p); }
            finally { CultureInfo.CurrentCulture = cultura; }
            // After the call, p no longer holds the parameters but the result XML with cStat,
            // hash, save status, XMLRet and msgDados as children.
            XElement r = XElement.Parse(p);
            Assert.Equal("135", (string)r.Element("cStat"));
            // The member reads the image file, Base64-encodes it and hashes it with the key, which
            // is what Sha1Base64 rebuilds here.
            Assert.Equal(Sha1Base64(chave + base64), (string)r.Element("hashEntrega"));
            Assert.Equal("1", (string)r.Element("cStatSalvaArq"));
            Assert.Equal((string)r.Element("XMLRet"), File.ReadAllText(arqCE));
            Assert.Equal(ChaveNFe, Valor((string)r.Element("msgDados"), "chNFe"));
            Assert.Equal("-23.550520", Valor((string)r.Element("msgDados"), "latitude"));

            string arqCanc = Path.Combine(pasta, "canc-ce.xml");
            // The cancellation refers to the CE through the nroProtocoloCE element taken from the
            // CE result.
            bool ok = cte.CTeEnviarCancCE(Sigla, 2, cert, Versao, arqCanc, out _, out _, out int cStat, out string msg, 1, chave, nProt, (string)r.Element("nroProtocoloCE"), "",
                out string nProtCanc, out _, out string retXML, "", "", "", "");
            Assert.True(ok, msg);
            Assert.Equal(135, cStat);
            Assert.Equal(retXML, File.ReadAllText(arqCanc));
            Assert.NotEqual("", nProtCanc);
        }

        [Fact]
        public void CTeEnviarIE_com_imagem_e_CTeEnviarCancIE_registram_e_gravam_os_eventos()
        {
            string chave = Autorizado(out string nProt, out _), imagem = Imagem(out string base64), arqIE = Path.Combine(pasta, "ie.xml");
            // sem dhHashTentativaEntrega: a data/hora do hash é a do momento do envio
            string p = Parametros(("siglaWS", Sigla), ("tipoAmbiente", 2), ("nomeCertificado", cert), ("versao", Versao), ("arquivoDestino", arqIE),
                ("nroSeqIECTe", 1), ("chaveCTe", chave), ("protocoloCTe", nProt), ("dhTentativaEntrega", "2026-12-13T16:00:00-03:00"),
                ("nroTentativaEntrega", 1), ("tpMotivo", 1), ("chavesNFeEntrega", ChaveNFe), ("arqTentativaEntrega", imagem));
            // sem a declaração XML: o elemento raiz traz os parâmetros
            p = p.Substring(p.IndexOf("<Param>"));

            // p now starts at <Param>, so this shows the parameter XML is accepted without a
            // declaration.
            Assert.True(cte.CTeEnviarIE(ref p), p);
            XElement r = XElement.Parse(p);
            Assert.Equal("135", (string)r.Element("cStat"));
            string msgDados = (string)r.Element("msgDados");
            Assert.Equal(Sha1Base64(chave + base64), Valor(msgDados, "hashTentativaEntrega"));
            // 25 characters is the date, time and colon offset form, as in
            // 2026-12-13T16:00:00-03:00, showing the member filled the hash time itself.
            Assert.Equal(25, Valor(msgDados, "dhHashTentativaEntrega").Length);
            Assert.Equal((string)r.Element("retornoXML"), File.ReadAllText(arqIE));

            string arqCanc = Path.Combine(pasta, "canc-ie.xml");
            // The cancellation cites the IE by the nProtocolo element of its result.
            bool ok = cte.CTeEnviarCancIE(Sigla, 2, cert, Versao, arqCanc, out _, out _, out int cStat, out int cStatSalva, out string msg, out _, 1, chave, nProt,
                (string)r.Element("nProtocolo"), "", out string nProtCanc, out _, out string retXML, "", "", "", "");
            Assert.True(ok, msg);
            Assert.Equal(135, cStat);
            // Here the save status is 0 while the file is still checked to contain retXML.
            Assert.Equal(0, cStatSalva);
            Assert.Equal(retXML, File.ReadAllText(arqCanc));
            Assert.NotEqual("", nProtCanc);
        }

        // ---------------- GTV e prestação em desacordo ----------------

        [Fact]
        public void CTeOsEnviarGTV_registra_as_informacoes_da_GTV_do_CTe_OS()
        {
            // The GTV event is sent for a CT-e OS, so Autorizado is called with the "cteos"
            // template.
            string chave = Autorizado(out _, out _, "cteos"), destino = Path.Combine(pasta, "gtv.xml");
            // The GTV data goes in as an XML fragment; its <id> is expected to reappear in the
            // event request (msgDados).
            const string infGTV = "<infGTV><nDoc>123</nDoc><id>GTV1</id><serie>1</serie><dEmi>2026-12-13</dEmi><nDV>1</nDV><qCarga>2.0000</qCarga>"
                + "<infEspecie><tpEspecie>1</tpEspecie><vEspecie>50000.00</vEspecie></infEspecie><placa>ABC1D23</placa></infGTV>";
            // The event XML comes back through the first out parameter and is also written to
            // destino, the last argument.
            bool ok = cte.CTeOsEnviarGTV(out string xml, Sigla, 2, cert, Versao, out string msgDados, out _, out int cStat, out string msg, chave, 1, "",
                out string nProt, out _, "", "", "", "", infGTV, destino);

            Assert.True(ok, msg);
            Assert.Equal(135, cStat);
            Assert.Equal(xml, File.ReadAllText(destino));
            Assert.Equal("GTV1", Valor(msgDados, "id"));
            Assert.NotEqual("", nProt);
        }

        [Fact]
        public void CTeEnviarPrestDesacordo_registra_o_evento_do_tomador()
        {
            string chave = Autorizado(out _, out _), destino = Path.Combine(pasta, "desacordo.xml");
            // This member returns the event XML as its result instead of a bool, so success is
            // judged by cStat alone.
            string xml = cte.CTeEnviarPrestDesacordo(Sigla, 2, cert, Versao, destino, out string msgDados, out _, out int cStat, out string msg, chave,
                "11.444.777/0001-61", "Servico prestado em desacordo com o contratado", "", out string nProt, out _, "", "", "", "");

            Assert.Equal(135, cStat);
            Assert.Equal(xml, File.ReadAllText(destino));
            // The tomador CNPJ is given with punctuation and sent as digits only:
            // "11.444.777/0001-61" becomes "11444777000161".
            Assert.Equal("11444777000161", Valor(msgDados, "CNPJ"));
            Assert.NotEqual("", nProt);
        }

        // ---------------- sem servidor ----------------

        /// <summary>A CTeDLL roda um trabalho que não precisa de servidor.</summary>
        [Fact]
        public void CTeAssinar_assina_infCte_sobre_o_arquivo()
        {
            string arquivo = Documento("cte", out string chave);
            // Signing needs no service; cStat 0 marks success, and the signed text both comes back
            // and overwrites the input file.
            bool ok = cte.CTeAssinar(arquivo, out int cStat, out string msg, out string assinado, cert);

            Assert.True(ok, msg);
            Assert.Equal(0, cStat);
            Assert.Equal(assinado, File.ReadAllText(arquivo));
            Assert.True(Comum.AssinaturaConfere(assinado, "#CTe" + chave));
        }

        [Fact]
        public void CTeValidarSchemaXML_aceita_o_CTe_valido()
        {
            // The second argument is 1 in every call here. A valid CT-e gives codigo 0, no errors
            // and an empty error text.
            bool ok = cte.CTeValidarSchemaXML(Documento("cte", out _), 1, out string msg, out int qtdeErros, out string erros, out int codigo);

            Assert.True(ok, msg);
            Assert.Equal(0, codigo);
            Assert.Equal(0, qtdeErros);
            Assert.Equal("", erros);
        }

        [Fact]
        public void CTeGerarDACTe_grava_o_PDF()
        {
            Autorizado(out string nProt, out string arquivo);
            // The first argument is the -proc.xml that Autorizado wrote, and "dacte" plus pasta
            // name the output, giving dacte.pdf. A return of 0 means the PDF was generated.
            int r = cte.CTeGerarDACTe(arquivo.Replace(".xml", "-proc.xml"), "", "", "", "dacte", pasta, "", 0, false, "MENSAGEM DE TESTE", false, false, "",
                "", 0, "", false, false, false, "", "", out string msg);

            Assert.Equal(0, r);
            // ISO-8859-1 maps each byte to one character, so the raw PDF bytes can be searched for
            // text without decoding failures.
            string pdf = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(Path.Combine(pasta, "dacte.pdf")));
            Assert.StartsWith("%PDF-", pdf);
            // The PDF text is expected to contain the protocol number and the extra message passed
            // in.
            Assert.Contains(nProt, pdf);
            Assert.Contains("MENSAGEM DE TESTE", pdf);
        }

        // ---------------- certificado no repositório ----------------

        [Fact]
        public void CTePegarNomeCertificado_acha_o_certificado_pelo_nome()
        {
            string nome = NoRepositorio();
            // 0 means found; the message is expected to include the certificate's CNPJ.
            Assert.Equal(0, cte.CTePegarNomeCertificado(ref nome, out string msg));
            Assert.Contains("11222333000181", msg);
        }

        [Fact]
        public void CTePegarDadosCertificado_le_titular_CNPJ_serie_e_validade()
        {
            string nome = NoRepositorio();
            // The name goes by reference; titular, CNPJ, serial, issuer and the validity dates
            // come back as separate outs.
            int r = cte.CTePegarDadosCertificado(ref nome, out string msg, out string titular, out string cnpj, out string serie, out string emissor, out string inicio, out string fim);

            Assert.Equal(0, r);
            Assert.Equal("EMPRESA TESTE LTDA", titular);
            Assert.Equal("11222333000181", cnpj);
            Assert.Equal(new X509Certificate2(Comum.ArquivoPfx, "1234").SerialNumber, serie);
            Assert.Contains("ICP-Brasil", emissor);
            // Validity dates come back day first with the month after the first slash, followed by
            // a time, not in ISO form.
            Assert.Matches(@"^\d\d/12/2026 ", inicio);
            Assert.Matches(@"^\d\d/12/2036 ", fim);
        }

        // ---------------- Regras e caminhos de erro ----------------

        [Fact]
        public void Producao_e_recusada_pela_licenca_antes_de_ir_a_SEFAZ()
        {
            // tpAmb "1" instead of "2" marks the document for production.
            string arquivo = Documento("cte", out _, "1"), antes = File.ReadAllText(arquivo);
            // The refusal happens before anything is sent: cd is -99, msgDados is empty and the
            // file still holds the unsigned text.
            Assert.False(cte.CTeEnviar(arquivo, Sigla, out _, cert, "", "", "", "", out _, out int cd, out _, Versao, out string msgDados, false, arquivo + ".aut", out _));
            Assert.Equal(-99, cd);
            Assert.Equal("", msgDados);
            Assert.Equal(antes, File.ReadAllText(arquivo));

            // The distribution call with environment 1 is refused the same way, with -99 and no
            // request built.
            Assert.False(cte.CTeDistribuirNSUDFe("AN", "SP", "0", 1, cert, Versao, "11222333000181", out msgDados, out _, out int cStat, out _, out _, out _, out _,
                out _, out _, out _, "", "", "", ""));
            Assert.Equal(-99, cStat);
            Assert.Equal("", msgDados);
        }

        [Fact]
        public void Rejeicao_da_SEFAZ_nao_grava_e_falhas_15_e_27_dao_false()
        {
            // chave com DV errado: 236, nada gravado
            string arquivo = Documento("cte", out string chave), antes = File.ReadAllText(arquivo), autorizado = Path.Combine(pasta, "aut.xml");
            // Bumps only the check digit, wrapping 9 to 0 (e.g. '4' becomes '5'), so the key in
            // the file no longer matches its digits. antes is reassigned so the later comparison
            // uses the altered text.
            File.WriteAllText(arquivo, antes = antes.Replace(chave, chave.Substring(0, 43) + (chave[43] == '9' ? '0' : (char)(chave[43] + 1))));
            Assert.False(cte.CTeEnviar(arquivo, Sigla, out _, cert, "", "", "", "", out _, out int cd, out _, Versao, out _, false, autorizado, out _));
            Assert.Equal(236, cd);
            // On rejection the input file is not overwritten with the signed XML, unlike on
            // success.
            Assert.Equal(antes, File.ReadAllText(arquivo));
            Assert.False(File.Exists(autorizado));

            // o mesmo CT-e de novo: duplicidade
            Autorizado(out _, out arquivo);
            // Sending the already-authorized file again returns 204 and false.
            Assert.False(cte.CTeEnviar(arquivo, Sigla, out _, cert, "", "", "", "", out _, out cd, out _, Versao, out _, false, autorizado, out _));
            Assert.Equal(204, cd);

            // The correct key was never authorized, since only the altered one was sent, so
            // consulting it gives 217.
            Assert.Equal(217, cte.CTeConsultarCTe(Sigla, "SP", 2, cert, Versao, out _, out _, out _, chave, "", "", ""));
            // An unknown Sigla fails before the service with cStat 27.
            Assert.False(cte.CTeConsultarStatus("XX", "SP", 2, cert, Versao, out int cStat, out _, out _, out _, "", "", ""));
            Assert.Equal(27, cStat);
            // The certificate argument can also name a file as "ARQUIVO|path|password"; a missing
            // file gives cStat 15.
            Assert.False(cte.CTeConsultarStatus(Sigla, "SP", 2, "ARQUIVO|" + Path.Combine(pasta, "nao-existe.pfx") + "|1234", Versao, out cStat, out _, out _, out _, "", "", ""));
            Assert.Equal(15, cStat);
        }

        [Fact]
        public void Evento_rejeitado_nao_grava_arquivo()
        {
            string chave = Autorizado(out string nProt, out _), diretorio = pasta, cce = Path.Combine(pasta, "cce.xml");
            // protocolo de autorização errado: 222, sem arquivo
            Assert.True(cte.CTeCancelar(Sigla, "SP", 2, cert, Versao, out _, out _, chave, "135000000000001", "Cancelamento de teste em homologacao", ref diretorio, "",
                out _, out _, out _, out string msg, out int cStat, "", "", "", ""), msg);
            Assert.Equal(222, cStat);
            Assert.False(File.Exists(Path.Combine(pasta, chave + "-can.xml")));

            Assert.True(cte.CTeCancelar(Sigla, "SP", 2, cert, Versao, out _, out _, chave, nProt, "Cancelamento de teste em homologacao", ref diretorio, "",
                out _, out _, out _, out msg, out cStat, "", "", "", ""), msg);
            Assert.Equal(135, cStat);
            // CC-e de CT-e cancelado: 218, sem arquivo
            Assert.True(cte.CTeEnviarCCe(Sigla, 2, cert, Versao, out _, out _, out cStat, out msg, out int salvou, out _, chave,
                "<infCorrecao><grupoAlterado>ide</grupoAlterado><campoAlterado>natOp</campoAlterado><valorAlterado>X</valorAlterado></infCorrecao>",
                1, 1, DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz"), out _, out _, out _, cce, "", "", "", ""), msg);
            Assert.Equal(218, cStat);
            Assert.Equal(0, salvou);
            Assert.False(File.Exists(cce));
        }

        [Fact]
        public void Parametros_invalidos_param_antes_do_servico()
        {
            string arquivo = Documento("cte", out string chave), msgDados, msg;
            int cStat;
            // The authorized-file path differs from the input only in case, and the member still
            // treats it as the same file and refuses.
            Assert.False(cte.CTeEnviar(arquivo, Sigla, out _, cert, "", "", "", "", out msg, out _, out _, Versao, out msgDados, false, Path.Combine(pasta, Path.GetFileName(arquivo).ToUpper()), out _));
            Assert.Contains("não pode ser o mesmo", msg);

            string diretorio = pasta;
            // A one-digit protocol and a five-letter justification are refused locally with cStat
            // -1.
            Assert.False(cte.CTeCancelar(Sigla, "SP", 2, cert, Versao, out msgDados, out _, chave, "1", "curta", ref diretorio, "", out _, out _, out _, out msg, out cStat, "", "", "", ""));
            Assert.Equal(-1, cStat);
            // The same -1 comes from the CC-e call whose second number is 21.
            Assert.False(cte.CTeEnviarCCe(Sigla, 2, cert, Versao, out msgDados, out _, out cStat, out msg, out _, out _, chave, "<infCorrecao/>", 1, 21,
                DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz"), out _, out _, out _, Path.Combine(pasta, "x.xml"), "", "", "", ""));
            Assert.Equal(-1, cStat);
            // An empty infGTV fails before any request is built, so msgDados stays empty.
            Assert.False(cte.CTeOsEnviarGTV(out _, Sigla, 2, cert, Versao, out msgDados, out _, out cStat, out msg, chave, 1, "", out _, out _, "", "", "", "", "", Path.Combine(pasta, "g.xml")));
            Assert.Equal("", msgDados);

            string p = Parametros(("siglaWS", Sigla), ("tipoAmbiente", 2), ("versao", Versao), ("arquivoDestino", Path.Combine(pasta, "ie.xml")), ("chaveCTe", chave),
                ("protocoloCTe", "1"), ("tpMotivo", 4), ("xJustMotivo", "curta"), ("chavesNFeEntrega", ChaveNFe));
            // This parameter set has no certificate, tpMotivo 4 and a short xJustMotivo; the
            // result replaces p and reports cStat -8.
            Assert.False(cte.CTeEnviarIE(ref p));
            Assert.Equal("-8", (string)XElement.Parse(p).Element("cStat"));
            p = Parametros(("siglaWS", Sigla), ("tpAmb", 2), ("versao", Versao), ("arqXMLPathCompletoSalva", Path.Combine(pasta, "ce.xml")), ("chCTe", chave),
                ("dhHashEntrega", "2026-12-13T16:05:00-03:00"), ("chavesNFeEntrega", ChaveNFe), ("pathComprovanteEntrega", Path.Combine(pasta, "nao-existe.jpg")));
            // The comprovante path points to a file that does not exist, and the call fails before
            // any request is built.
            Assert.False(cte.CTeEnviarCE(ref p));
            Assert.Equal("", (string)XElement.Parse(p).Element("msgDados"));
        }

        [Fact]
        public void CTeCriarProc_recusa_CTe_sem_assinatura_e_refaz_o_proc_que_ja_tem_protocolo()
        {
            string arquivo = Documento("cte", out _), destino = Path.Combine(pasta, "proc.xml");
            // An unsigned CT-e is refused with 6204, and no destination file is written.
            Assert.False(cte.CTeCriarProc(Sigla, ref arquivo, out _, out int cStat, cert, out _, out _, ref destino, "", "", ""));
            Assert.Equal(6204, cStat);
            Assert.False(File.Exists(destino));

            Autorizado(out string nProt, out arquivo);
            arquivo = arquivo.Replace(".xml", "-proc.xml");
            // Given a file that already is a cteProc, the member still succeeds with 6217, returns
            // the same protocol and writes destino.
            Assert.True(cte.CTeCriarProc(Sigla, ref arquivo, out string protocolo, out cStat, cert, out string msg, out _, ref destino, "", "", ""), msg);
            Assert.Equal(6217, cStat);
            Assert.Equal(nProt, protocolo);
            Assert.True(File.Exists(destino));
        }

        [Fact]
        public void Certificado_inexistente_e_nome_vazio()
        {
            // Puts the test certificate in the store first, so a failing lookup below shows the
            // name mismatch, not an empty store.
            NoRepositorio();
            string nome = "CN=NAO EXISTE, O=Teste, C=BR";
            // 2 means no certificate matched the name.
            Assert.Equal(2, cte.CTePegarNomeCertificado(ref nome, out _));
            nome = "";
            // An empty name returns 1 and fills nome through the ref parameter with a non-empty
            // value.
            Assert.Equal(1, cte.CTePegarNomeCertificado(ref nome, out _));
            Assert.NotEqual("", nome);

            string arquivo = Documento("cte", out _), antes = File.ReadAllText(arquivo);
            // Signing with an unknown certificate name gives cStat 2 and leaves the file exactly
            // as it was.
            Assert.False(cte.CTeAssinar(arquivo, out int cStat, out _, out _, "CN=NAO EXISTE, O=Teste, C=BR"));
            Assert.Equal(2, cStat);
            Assert.Equal(antes, File.ReadAllText(arquivo));
        }

        [Fact]
        public void CTeValidarSchemaXML_aponta_os_erros()
        {
            // The CT-e OS template, validated with argument 1, returns true but codigo 1. The
            // error text then holds one '\n'-separated entry per counted error.
            Assert.True(cte.CTeValidarSchemaXML(Documento("cteos", out _), 1, out _, out int qtde, out string erros, out int codigo));
            Assert.Equal(1, codigo);
            Assert.True(qtde > 0 && erros.Split('\n').Length == qtde, erros);
            // A missing file makes the member itself return false, unlike a document that fails
            // validation.
            Assert.False(cte.CTeValidarSchemaXML(Path.Combine(pasta, "nao-existe.xml"), 1, out _, out _, out _, out _));
        }
    }
}
