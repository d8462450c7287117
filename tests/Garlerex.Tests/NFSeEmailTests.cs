/*
 * Sends mail through both sending methods of the NFSe_Util library to the substitute SMTP server
 * shared by the "Servidores" collection, then reads back what that server received. The server
 * keeps messages from every test, so each success test builds a Guid-based subject and finds its
 * message by that subject. The last test checks only the integer codes returned for bad input.
 */
using System;
using System.IO;
using System.Linq;
using NFSe_Util;
using Servidores;
using Xunit;

namespace Garlerex.Tests
{
    /// <summary>E-mail do NFSe_Util (EnvEmail, EnvEmail2) entregue ao servidor SMTP substituto.</summary>
    [Collection("Servidores")]
    public class NFSeEmailTests
    {
        readonly ServidoresFixture servidores;
        /// <summary>
        /// Each test gets a new class instance, so it also gets its own library object, while the
        /// SMTP server comes from the shared fixture.
        /// </summary>
        readonly NFSeLibrary_Interface nfse = new NFSe_Util.Util();

        public NFSeEmailTests(ServidoresFixture servidores)
        {
            this.servidores = servidores;
        }

        /// <summary>A mensagem recebida pelo servidor com o assunto informado.</summary>
        MensagemRecebida Recebida(string assunto) => servidores.Smtp.Mensagens.Single(m => m.Mime.Contains(assunto));

        [Fact]
        public void EnvEmail_entrega_a_mensagem_com_anexo()
        {
            // The Guid in "N" format makes the subject unique, so the Single lookup by subject
            // cannot match a message from another test.
            string anexo = Path.Combine(Comum.NovaPasta(), "nfse.xml"), assunto = "NFS-e " + Guid.NewGuid().ToString("N");
            File.WriteAllText(anexo, "<Nfse/>");

            // Two recipients go in one string separated by "; ", and the server must report them
            // as two addresses in that order.
            int r = nfse.EnvEmail("emissor@empresa.com.br", "Empresa Teste", "a@cliente.com.br; b@cliente.com.br", "", assunto, "Segue a nota.", anexo,
                "127.0.0.1", Comum.PortaSmtp.ToString(), "0", "usuario", "senha", out string msg);

            // These tests treat 7100 as success; msg becomes the failure text.
            Assert.True(r == 7100, msg);
            MensagemRecebida m = Recebida(assunto);
            Assert.Equal("emissor@empresa.com.br", m.Remetente);
            Assert.Equal(new[] { "a@cliente.com.br", "b@cliente.com.br" }, m.Destinatarios);
            Assert.Contains("nfse.xml", m.Mime);
            Assert.Contains("Segue a nota.", m.Mime);
        }

        [Fact]
        public void EnvEmail2_envia_HTML_com_confirmacao_de_leitura_por_STARTTLS()
        {
            string assunto = "NFS-e " + Guid.NewGuid().ToString("N");

            int r = nfse.EnvEmail2("emissor@empresa.com.br", "", "cliente@exemplo.com.br", "copia@empresa.com.br", assunto, "<p>Segue a nota.</p>", "",
                "127.0.0.1", Comum.PortaSmtp.ToString(), "1", "usuario", "senha", "1", "1", out string msg);

            Assert.True(r == 7100, msg);
            MensagemRecebida m = Recebida(assunto);
            Assert.True(m.Tls);
            // The copy address is delivered as a second recipient after the main one.
            Assert.Equal(new[] { "cliente@exemplo.com.br", "copia@empresa.com.br" }, m.Destinatarios);
            Assert.Contains("text/html", m.Mime);
            Assert.Contains("Disposition-Notification-To: emissor@empresa.com.br", m.Mime);
        }

        [Fact]
        public void EnvEmail_recusa_parametros_que_faltam_endereco_invalido_e_anexo_inexistente()
        {
            string porta = Comum.PortaSmtp.ToString(), msg;
            // Each call changes one input of an otherwise valid set and expects its own code:
            // empty recipient, "2" right after the port, empty password, "S" in the first trailing
            // flag, and a missing attachment, whose path must appear in msg.
            Assert.Equal(7103, nfse.EnvEmail("emissor@empresa.com.br", "", "", "", "Assunto", "Texto", "", "127.0.0.1", porta, "0", "u", "s", out msg));
            Assert.Equal(7112, nfse.EnvEmail("emissor@empresa.com.br", "", "c@exemplo.com.br", "", "Assunto", "Texto", "", "127.0.0.1", porta, "2", "u", "s", out msg));
            Assert.Equal(7110, nfse.EnvEmail2("emissor@empresa.com.br", "", "c@exemplo.com.br", "", "Assunto", "Texto", "", "127.0.0.1", porta, "0", "u", "", "0", "0", out msg));
            Assert.Equal(7113, nfse.EnvEmail2("emissor@empresa.com.br", "", "c@exemplo.com.br", "", "Assunto", "Texto", "", "127.0.0.1", porta, "0", "u", "s", "S", "0", out msg));
            Assert.Equal(7111, nfse.EnvEmail("emissor@empresa.com.br", "", "c@exemplo.com.br", "", "Assunto", "Texto", "/nao/existe.pdf", "127.0.0.1", porta, "0", "u", "s", out msg));
            Assert.Contains("/nao/existe.pdf", msg);
            // destinatário ou remetente sem @: o código de falha volta ao chamador, sem exceção
            Assert.Equal(7101, nfse.EnvEmail("emissor@empresa.com.br", "", "cliente.exemplo.com.br", "", "Assunto", "Texto", "", "127.0.0.1", porta, "0", "u", "s", out msg));
            Assert.Equal(7101, nfse.EnvEmail2("emissor.empresa.com.br", "", "c@exemplo.com.br", "", "Assunto", "Texto", "", "127.0.0.1", porta, "0", "u", "s", "0", "0", out msg));
        }
    }
}
