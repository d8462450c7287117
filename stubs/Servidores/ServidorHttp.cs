// Stand-in written for this project, not the real services: one HttpListener on http://127.0.0.1:<porta>/
// that answers, in memory, the municipal NFS-e web services (ABRASF 1.x/2.x and São Paulo's lot), the GTIN
// service (SOAP, any path) and SigissWeb's REST calls (under /sigiss/). Tests start it in-process and
// dispose it; stubs/Servidores/Programa starts it from the command line.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Servidores
{
    /// <summary>
    /// Servidor HTTP de teste. Rotas: /sigiss/... para o SigissWeb; qualquer outro caminho recebe SOAP 1.1/1.2
    /// e é atendido pela mensagem que vem no corpo (NFS-e, São Paulo ou GTIN), não pelo caminho.
    /// </summary>
    public sealed class ServidorHttp : IDisposable
    {
        static readonly XNamespace Soap11 = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Soap12 = "http://www.w3.org/2003/05/soap-envelope";

        readonly HttpListener ouvinte = new HttpListener();
        readonly Thread laco;

        public int Porta { get; }
        /// <summary>"http://127.0.0.1:&lt;porta&gt;/"</summary>
        public string Endereco { get; }
        public ServicoNFSe NFSe { get; } = new ServicoNFSe();
        public ServicoSigissWeb SigissWeb { get; } = new ServicoSigissWeb();
        public ServicoGTIN GTIN { get; } = new ServicoGTIN();

        public ServidorHttp(int porta)
        {
            Porta = porta;
            Endereco = "http://127.0.0.1:" + porta + "/";
            ouvinte.Prefixes.Add(Endereco);
            ouvinte.Start();
            laco = new Thread(Atender) { IsBackground = true, Name = "ServidorHttp" };
            laco.Start();
        }

        /// <summary>Uma porta TCP livre em 127.0.0.1, para o teste escolher onde abrir os servidores.</summary>
        public static int PortaLivre()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int porta = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return porta;
        }

        public void Dispose()
        {
            try { ouvinte.Stop(); ouvinte.Close(); } catch { }
            laco.Join(2000);
        }

        void Atender()
        {
            while (ouvinte.IsListening)
            {
                HttpListenerContext c;
                try { c = ouvinte.GetContext(); } catch { break; }
                try
                {
                    string corpo = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    string caminho = c.Request.Url.AbsolutePath;
                    Resposta r = caminho.StartsWith("/sigiss/", StringComparison.OrdinalIgnoreCase)
                        ? SigissWeb.Atender(c.Request.HttpMethod, caminho.Substring(8), c.Request.Headers["Authorization"], corpo)
                        : Soap(corpo);
                    byte[] b = Encoding.UTF8.GetBytes(r.Texto);
                    c.Response.StatusCode = r.Status;
                    c.Response.ContentType = r.Tipo;
                    c.Response.ContentLength64 = b.Length;
                    c.Response.OutputStream.Write(b, 0, b.Length);
                    c.Response.Close();
                }
                catch
                {
                    try { c.Response.StatusCode = 500; c.Response.Close(); } catch { }
                }
            }
        }

        /// <summary>
        /// Lê o envelope, acha a mensagem (o próprio primeiro elemento do Body, um filho dele que é a mensagem ou a
        /// contém, ou o texto de um filho que é XML) e responde no mesmo formato: a resposta direto no Body; dentro de
        /// {W}Response/{W}Result como XML; ou ali como texto escapado. W termina em "Request" (WSDL nacional ABRASF):
        /// {W sem Request}Response/outputXML. Parâmetros arg0.. (JAX-WS): {W}Response/return. W = nfeDadosMsg (estilo
        /// "bare" da SEFAZ, como o proxy do GTIN): nfeResultMsg.
        /// </summary>
        Resposta Soap(string corpo)
        {
            XElement raiz;
            try { raiz = XDocument.Parse(corpo).Root; }
            catch (Exception e) { return new Resposta(400, "text/plain; charset=utf-8", "XML inválido: " + e.Message); }
            bool envelope = raiz.Name.LocalName == "Envelope";
            XNamespace soap = envelope ? raiz.Name.Namespace : Soap11;
            XElement w = envelope ? Xml.F(raiz, "Body")?.Elements().FirstOrDefault() : raiz;
            if (w == null)
                return Falha(soap, "Envelope sem Body.");

            XElement msg = null, resp = null;
            string modo = "direto", param = "";
            if (EhMensagem(w))
                msg = w;
            else
                foreach (XElement c in w.Elements())
                {
                    XElement x = null;
                    string m = "xml";
                    if (EhMensagem(c))
                        x = c;
                    else if (c.HasElements)
                        x = c.Elements().First();
                    else if (c.Value.TrimStart().StartsWith("<"))
                    {
                        try { x = XDocument.Parse(c.Value.Trim()).Root; m = "texto"; } catch { }
                    }
                    if (x == null)
                        continue;
                    msg = x; modo = m; param = c.Name.LocalName;
                    if (EhMensagem(x))
                        break;
                }
            if (msg != null)
                resp = NFSe.Responder(w.Name.LocalName, msg) ?? GTIN.Responder(msg);
            if (resp == null)
                return Falha(soap, "Mensagem não atendida por este servidor de teste: " + (msg ?? w).Name.LocalName);
            if (!envelope)
                return new Resposta(200, "text/xml; charset=utf-8", resp.ToString(SaveOptions.DisableFormatting));

            object conteudo = resp;
            if (modo != "direto")
            {
                string nome = w.Name.LocalName, nomeResp = nome + "Response", nomeRes = nome + "Result";
                if (nome.EndsWith("Request"))
                {
                    nomeResp = nome.Substring(0, nome.Length - 7) + "Response";
                    nomeRes = "outputXML";
                }
                else if (param.StartsWith("arg"))
                    nomeRes = "return";
                object valor = modo == "xml" ? (object)resp : resp.ToString(SaveOptions.DisableFormatting);
                conteudo = nome == "nfeDadosMsg" ? new XElement(w.Name.Namespace + "nfeResultMsg", valor)
                         : new XElement(w.Name.Namespace + nomeResp, new XElement(w.Name.Namespace + nomeRes, valor));
                // DPS nacional (NotaFiscalNacional do SIL, JAX-WS): ns2:{W}Response com return sem namespace
                if (msg.Name.LocalName == "DPS")
                    conteudo = new XElement(w.Name.Namespace + nomeResp, new XAttribute(XNamespace.Xmlns + "ns2", w.Name.Namespace), new XElement("return", valor));
            }
            return Envelope(soap, 200, conteudo);
        }

        static bool EhMensagem(XElement e)
        {
            string n = e.Name.LocalName;
            // as mensagens começam em maiúscula; xmlEnvio (WCF do 3550407) é o parâmetro que traz a mensagem
            return n.EndsWith("Envio") && char.IsUpper(n[0]) || n == "PedidoEnvioLoteRPS" || n == "DPS" || n == "consGTIN";
        }

        static Resposta Falha(XNamespace soap, string texto)
        {
            XElement f = soap == Soap12
                ? new XElement(soap + "Fault", new XElement(soap + "Code", new XElement(soap + "Value", "soap:Sender")),
                               new XElement(soap + "Reason", new XElement(soap + "Text", new XAttribute(XNamespace.Xml + "lang", "pt-BR"), texto)))
                : new XElement(soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", texto));
            return Envelope(soap, 500, f);
        }

        static Resposta Envelope(XNamespace soap, int status, object conteudo)
        {
            var env = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap), new XElement(soap + "Body", conteudo));
            return new Resposta(status, (soap == Soap12 ? "application/soap+xml" : "text/xml") + "; charset=utf-8",
                                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + env.ToString(SaveOptions.DisableFormatting));
        }
    }

    internal class Resposta
    {
        public int Status;
        public string Tipo, Texto;
        public Resposta(int status, string tipo, string texto) { Status = status; Tipo = tipo; Texto = texto; }
    }

    /// <summary>Leitura de mensagens pelo nome local dos elementos, qualquer que seja o namespace ou prefixo.</summary>
    internal static class Xml
    {
        /// <summary>Primeiro filho com o nome local.</summary>
        public static XElement F(XElement e, string nome) => e?.Elements().FirstOrDefault(x => x.Name.LocalName == nome);

        /// <summary>Primeiro descendente com o nome local.</summary>
        public static XElement D(XElement e, string nome) => e?.Descendants().FirstOrDefault(x => x.Name.LocalName == nome);

        /// <summary>Texto do primeiro descendente com o nome local, ou "".</summary>
        public static string V(XElement e, string nome) => D(e, nome)?.Value.Trim() ?? "";

        /// <summary>CNPJ ou CPF sob o elemento (Cnpj/Cpf ou CNPJ/CPF).</summary>
        public static string Doc(XElement e) =>
            e?.DescendantsAndSelf().FirstOrDefault(x => x.Name.LocalName.Equals("cnpj", StringComparison.OrdinalIgnoreCase)
                                                     || x.Name.LocalName.Equals("cpf", StringComparison.OrdinalIgnoreCase))?.Value.Trim() ?? "";

        /// <summary>Põe todo o elemento no namespace dado (as respostas seguem o namespace do pedido).</summary>
        public static XElement Ns(XElement raiz, XNamespace ns)
        {
            foreach (XElement e in raiz.DescendantsAndSelf())
            {
                e.Name = ns + e.Name.LocalName;
                e.Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
            }
            return raiz;
        }
    }
}
