// Stand-in written for this project, not a real mail server: an SMTP listener on 127.0.0.1 that accepts every
// message (EHLO/HELO, AUTH LOGIN/PLAIN with any credentials, STARTTLS or TLS on connect with the certificate it
// is given, MAIL/RCPT/DATA) and keeps it in memory, raw MIME and envelope, for the test to read. Nothing is
// delivered anywhere.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Servidores
{
    /// <summary>Mensagem recebida pelo servidor SMTP de teste.</summary>
    public class MensagemRecebida
    {
        /// <summary>Endereço do MAIL FROM.</summary>
        public string Remetente { get; internal set; }
        /// <summary>Endereços dos RCPT TO (inclui os Bcc).</summary>
        public IList<string> Destinatarios { get; internal set; }
        /// <summary>A mensagem como veio no DATA (cabeçalhos, corpo e anexos em MIME), sem o ponto final.</summary>
        public string Mime { get; internal set; }
        /// <summary>Usuário do AUTH, "" quando o cliente não autenticou.</summary>
        public string Usuario { get; internal set; }
        /// <summary>Se a sessão estava cifrada (STARTTLS ou TLS na conexão).</summary>
        public bool Tls { get; internal set; }
    }

    public sealed class ServidorSmtp : IDisposable
    {
        readonly TcpListener ouvinte;
        readonly X509Certificate2 certificado;
        readonly bool tlsNaConexao;
        readonly Thread laco;
        readonly List<MensagemRecebida> mensagens = new List<MensagemRecebida>();
        readonly List<TcpClient> clientes = new List<TcpClient>();

        public int Porta { get; }
        public IList<MensagemRecebida> Mensagens { get { lock (mensagens) return mensagens.ToList(); } }

        /// <param name="certificado">Certificado com chave privada para STARTTLS; sem ele o servidor não oferece STARTTLS.</param>
        /// <param name="tlsNaConexao">TLS desde a conexão (SslOnConnect do MailKit) em vez de STARTTLS.</param>
        public ServidorSmtp(int porta, X509Certificate2 certificado = null, bool tlsNaConexao = false)
        {
            Porta = porta;
            this.certificado = certificado;
            this.tlsNaConexao = tlsNaConexao && certificado != null;
            ouvinte = new TcpListener(IPAddress.Loopback, porta);
            ouvinte.Start();
            laco = new Thread(Aceitar) { IsBackground = true, Name = "ServidorSmtp" };
            laco.Start();
        }

        public void Dispose()
        {
            ouvinte.Stop();
            lock (clientes)
                clientes.ForEach(c => c.Close());
            laco.Join(2000);
        }

        void Aceitar()
        {
            while (true)
            {
                TcpClient c;
                try { c = ouvinte.AcceptTcpClient(); } catch { break; }
                lock (clientes)
                    clientes.Add(c);
                new Thread(() => Sessao(c)) { IsBackground = true }.Start();
            }
        }

        void Sessao(TcpClient cliente)
        {
            try
            {
                Stream s = cliente.GetStream();
                bool tls = false;
                if (tlsNaConexao)
                {
                    s = Cifrar(s);
                    tls = true;
                }
                var leitor = new Leitor(s);
                string usuario = "", remetente = null;
                var destinatarios = new List<string>();
                Escrever(s, "220 127.0.0.1 ESMTP servidor de teste");
                string linha;
                while ((linha = leitor.Linha()) != null)
                {
                    int espaco = linha.IndexOf(' ');
                    string comando = (espaco < 0 ? linha : linha.Substring(0, espaco)).ToUpperInvariant();
                    string argumento = espaco < 0 ? "" : linha.Substring(espaco + 1).Trim();
                    switch (comando)
                    {
                        case "EHLO":
                            // The SIZE limit advertised here is never enforced: a SIZE= parameter
                            // on MAIL is ignored and DATA takes a message of any length, whereas a
                            // server following the SMTP SIZE extension refuses a declared size
                            // above its limit with 552.
                            Escrever(s, "250-127.0.0.1\r\n250-8BITMIME\r\n250-AUTH LOGIN PLAIN\r\n" + (certificado != null && !tls ? "250-STARTTLS\r\n" : "") + "250 SIZE 52428800");
                            break;
                        case "HELO":
                            Escrever(s, "250 127.0.0.1");
                            break;
                        case "STARTTLS":
                            if (certificado == null || tls)
                            {
                                Escrever(s, "454 4.7.0 TLS not available");
                                break;
                            }
                            Escrever(s, "220 2.0.0 Ready to start TLS");
                            s = Cifrar(s);
                            tls = true;
                            leitor = new Leitor(s);
                            usuario = "";
                            remetente = null;
                            destinatarios.Clear();
                            break;
                        case "AUTH":
                            // Unlike a server following SMTP AUTH, which answers 535 when the
                            // credentials do not match and 503 to a second AUTH after a successful
                            // one, this stub answers 235 to every well-formed attempt. A repeated
                            // AUTH simply replaces the stored user name.
                            usuario = Autenticar(s, leitor, argumento) ?? usuario;
                            break;
                        case "MAIL":
                            remetente = Endereco(argumento);
                            destinatarios.Clear();
                            Escrever(s, "250 2.1.0 OK");
                            break;
                        case "RCPT":
                            if (remetente == null)
                            {
                                Escrever(s, "503 5.5.1 MAIL first");
                                break;
                            }
                            // Every recipient is taken as given, with no check on the mailbox, so
                            // this stub never answers 550 the way a real server can for an unknown
                            // address.
                            destinatarios.Add(Endereco(argumento));
                            Escrever(s, "250 2.1.5 OK");
                            break;
                        case "DATA":
                            if (destinatarios.Count == 0)
                            {
                                Escrever(s, "503 5.5.1 RCPT first");
                                break;
                            }
                            Escrever(s, "354 End data with <CR><LF>.<CR><LF>");
                            var mime = new StringBuilder();
                            while ((linha = leitor.Linha()) != null && linha != ".")
                                mime.Append(linha.StartsWith(".") ? linha.Substring(1) : linha).Append("\r\n");
                            int n;
                            lock (mensagens)
                            {
                                mensagens.Add(new MensagemRecebida { Remetente = remetente, Destinatarios = destinatarios.ToList(), Mime = mime.ToString(), Usuario = usuario, Tls = tls });
                                n = mensagens.Count;
                            }
                            remetente = null;
                            destinatarios.Clear();
                            Escrever(s, "250 2.0.0 OK queued as " + n);
                            break;
                        case "RSET":
                            remetente = null;
                            destinatarios.Clear();
                            Escrever(s, "250 2.0.0 OK");
                            break;
                        case "NOOP":
                            Escrever(s, "250 2.0.0 OK");
                            break;
                        case "QUIT":
                            Escrever(s, "221 2.0.0 Bye");
                            return;
                        default:
                            Escrever(s, "502 5.5.2 Command not recognized");
                            break;
                    }
                }
            }
            catch { }
            finally
            {
                cliente.Close();
                lock (clientes)
                    clientes.Remove(cliente);
            }
        }

        /// <summary>AUTH PLAIN / LOGIN, com ou sem resposta inicial; aceita quaisquer credenciais e devolve o usuário.</summary>
        static string Autenticar(Stream s, Leitor leitor, string argumento)
        {
            string[] p = argumento.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string mecanismo = p.Length > 0 ? p[0].ToUpperInvariant() : "", inicial = p.Length > 1 ? p[1] : null, usuario;
            try
            {
                if (mecanismo == "PLAIN")
                {
                    if (inicial == null)
                    {
                        Escrever(s, "334 ");
                        inicial = leitor.Linha();
                    }
                    string[] partes = Base64(inicial).Split('\0');
                    usuario = partes.Length > 1 ? partes[1] : "";
                }
                else if (mecanismo == "LOGIN")
                {
                    if (inicial == null)
                    {
                        Escrever(s, "334 VXNlcm5hbWU6");
                        inicial = leitor.Linha();
                    }
                    usuario = Base64(inicial);
                    Escrever(s, "334 UGFzc3dvcmQ6");
                    Base64(leitor.Linha());
                }
                else
                {
                    Escrever(s, "504 5.5.4 Unrecognized authentication type");
                    return null;
                }
            }
            catch (FormatException)
            {
                Escrever(s, "501 5.5.2 Invalid base64");
                return null;
            }
            Escrever(s, "235 2.7.0 Authentication successful");
            return usuario;
        }

        Stream Cifrar(Stream s)
        {
            var ssl = new SslStream(s, false);
            ssl.AuthenticateAsServer(certificado, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
            return ssl;
        }

        static string Base64(string texto) => Encoding.UTF8.GetString(Convert.FromBase64String(texto ?? ""));

        static string Endereco(string argumento)
        {
            int i = argumento.IndexOf('<'), f = argumento.IndexOf('>');
            return i >= 0 && f > i ? argumento.Substring(i + 1, f - i - 1) : argumento.Substring(argumento.IndexOf(':') + 1).Trim();
        }

        static void Escrever(Stream s, string linhas)
        {
            byte[] b = Encoding.ASCII.GetBytes(linhas + "\r\n");
            s.Write(b, 0, b.Length);
            s.Flush();
        }

        /// <summary>Lê linhas terminadas em LF (tira o CR) do fluxo, com buffer próprio.</summary>
        class Leitor
        {
            readonly Stream s;
            readonly byte[] buffer = new byte[8192];
            int pos, fim;

            public Leitor(Stream s) { this.s = s; }

            public string Linha()
            {
                var linha = new MemoryStream();
                while (true)
                {
                    if (pos == fim)
                    {
                        pos = 0;
                        fim = s.Read(buffer, 0, buffer.Length);
                        if (fim <= 0)
                        {
                            fim = 0;
                            return linha.Length > 0 ? Texto(linha) : null;
                        }
                    }
                    byte b = buffer[pos++];
                    if (b == '\n')
                        return Texto(linha);
                    linha.WriteByte(b);
                }
            }

            static string Texto(MemoryStream m)
            {
                string t = Encoding.UTF8.GetString(m.ToArray());
                return t.EndsWith("\r") ? t.Substring(0, t.Length - 1) : t;
            }
        }
    }
}
