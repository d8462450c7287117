// Stand-in written for this project, not the real SigissWeb REST service: login gives a bearer token; a sent RPS
// (XML body) becomes an NFS-e kept in memory; cancel, XML by RPS or by number and the e-mail forward act on it.
// Served by ServidorHttp under /sigiss/, so a client base address "https://wshml.sigissweb.com/" becomes
// "http://127.0.0.1:<porta>/sigiss/". Errors come as Tomcat-like HTML pages (<title>HTTP Status ...</title>).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace Servidores
{
    /// <summary>NFS-e emitida pelo SigissWeb de teste.</summary>
    public class NotaSigiss
    {
        public int Numero { get; internal set; }
        public string Serie { get; internal set; }
        public string CodigoVerificacao { get; internal set; }
        public DateTime DataEmissao { get; internal set; }
        /// <summary>O login (CNPJ/CPF do prestador) que enviou o RPS.</summary>
        public string Prestador { get; internal set; }
        public string NumeroRps { get; internal set; }
        public string SerieRps { get; internal set; }
        /// <summary>O XML do RPS como veio no corpo.</summary>
        public string Rps { get; internal set; }
        public string MotivoCancelamento { get; internal set; }
        public bool Cancelada => MotivoCancelamento != null;
        /// <summary>Quantas vezes foi pedido o envio por e-mail (envianf).</summary>
        public int EmailsEnviados { get; internal set; }
    }

    public class ServicoSigissWeb
    {
        readonly object trava = new object();
        readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        readonly List<NotaSigiss> notas = new List<NotaSigiss>();

        public IList<NotaSigiss> Notas { get { lock (trava) return notas.ToList(); } }

        /// <summary>caminho: o que vem depois de /sigiss/, por exemplo "rest/nfes/cancela/1/serie/A/motivo/erro".</summary>
        internal Resposta Atender(string verbo, string caminho, string autorizacao, string corpo)
        {
            string[] p = caminho.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            lock (trava)
            {
                if (verbo == "POST" && caminho.Trim('/') == "rest/login")
                {
                    Dictionary<string, object> login = null;
                    try { login = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(corpo); } catch { }
                    string usuario = login != null && login.TryGetValue("login", out object u) ? Convert.ToString(u) : "";
                    string senha = login != null && login.TryGetValue("senha", out object s) ? Convert.ToString(s) : "";
                    if (usuario == "" || senha == "")
                        return Erro(401, "Login ou senha não informados");
                    string token = "Bearer " + Guid.NewGuid().ToString("N");
                    tokens[token] = usuario;
                    return new Resposta(200, "text/plain; charset=utf-8", token);
                }
                if (autorizacao == null || !tokens.TryGetValue(autorizacao, out string prestador))
                    return Erro(401, "Token ausente ou inválido");
                if (p.Length < 2 || p[0] != "rest" || p[1] != "nfes")
                    return Erro(404, "Recurso não encontrado");
                if (verbo == "POST" && p.Length == 2)
                    return Enviar(prestador, corpo);
                if (verbo != "GET")
                    return Erro(405, "Método não permitido");

                NotaSigiss n;
                if (p.Length == 8 && p[2] == "cancela" && p[4] == "serie" && p[6] == "motivo")
                {
                    if ((n = Achar(prestador, p[3], p[5], false)) == null)
                        return Erro(404, "NFS-e " + p[3] + " série " + p[5] + " não encontrada");
                    if (n.Cancelada)
                        return Erro(400, "NFS-e " + p[3] + " já está cancelada");
                    n.MotivoCancelamento = p[7];
                    return Documento(n);
                }
                if (p.Length == 6 && (p[2] == "pegaxml" && p[4] == "serierps" || p[2] == "pegaxmlpelonumeronf" && p[4] == "serienf"))
                {
                    bool porRps = p[2] == "pegaxml";
                    return (n = Achar(prestador, p[3], p[5], porRps)) == null
                        ? Erro(404, (porRps ? "RPS " : "NFS-e ") + p[3] + " série " + p[5] + " não encontrado(a)") : Documento(n);
                }
                if (p.Length == 8 && p[2] == "envianf" && p[4] == "serie" && p[6] == "comcopiaprestador")
                {
                    if ((n = Achar(prestador, p[3], p[5], false)) == null)
                        return Erro(404, "NFS-e " + p[3] + " série " + p[5] + " não encontrada");
                    n.EmailsEnviados++;
                    bool copia = new[] { "s", "sim", "true", "1" }.Contains(p[7].ToLowerInvariant());
                    return new Resposta(200, "text/plain; charset=utf-8", "NFS-e " + n.Numero + " série " + n.Serie + " enviada ao tomador" + (copia ? " com cópia ao prestador." : "."));
                }
                return Erro(404, "Recurso não encontrado");
            }
        }

        /// <summary>
        /// O RPS vem como XML; o número e a série do RPS são os primeiros elementos cujo nome contém "rps" e "num" /
        /// "rps" e "serie" (rps_num, numero_rps, NumeroRps...); a série da NFS-e é a do elemento "serie", se houver,
        /// senão a do RPS.
        /// </summary>
        Resposta Enviar(string prestador, string corpo)
        {
            XElement rps;
            try { rps = XDocument.Parse(corpo).Root; }
            catch (Exception e) { return Erro(400, "XML do RPS inválido: " + e.Message); }
            Func<Func<string, bool>, string> campo = teste => rps.DescendantsAndSelf().Where(e => !e.HasElements && teste(e.Name.LocalName.ToLowerInvariant()))
                                                                 .Select(e => e.Value.Trim()).FirstOrDefault() ?? "";
            string numeroRps = campo(n => n.Contains("rps") && n.Contains("num")), serieRps = campo(n => n.Contains("rps") && n.Contains("serie"));
            string serie = campo(n => n == "serie");
            if (numeroRps == "")
                return Erro(400, "Número do RPS não informado");
            NotaSigiss existente = Achar(prestador, numeroRps, serieRps, true);
            if (existente != null)
                return Erro(400, "RPS " + numeroRps + " série " + serieRps + " já enviado (NFS-e " + existente.Numero + ")");
            var nota = new NotaSigiss
            {
                Numero = notas.Count + 1,
                Serie = serie != "" ? serie : serieRps,
                DataEmissao = DateTime.Now,
                Prestador = prestador,
                NumeroRps = numeroRps,
                SerieRps = serieRps,
                Rps = corpo
            };
            nota.CodigoVerificacao = ((uint)(prestador + "|" + nota.Numero + "|" + numeroRps).GetHashCode()).ToString("X8");
            notas.Add(nota);
            return Documento(nota);
        }

        NotaSigiss Achar(string prestador, string numero, string serie, bool porRps) =>
            notas.FirstOrDefault(n => n.Prestador == prestador && (porRps ? n.NumeroRps == numero && n.SerieRps == serie
                                                                          : n.Numero.ToString() == numero.TrimStart('0') && n.Serie == serie));

        static Resposta Documento(NotaSigiss n)
        {
            XElement rps;
            try { rps = XDocument.Parse(n.Rps).Root; } catch { rps = null; }
            var x = new XElement("nfse", new XElement("numero_nf", n.Numero), new XElement("serie_nf", n.Serie),
                new XElement("codigo_verificacao", n.CodigoVerificacao), new XElement("data_emissao", n.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)),
                new XElement("prestador", n.Prestador), new XElement("numero_rps", n.NumeroRps), new XElement("serie_rps", n.SerieRps),
                new XElement("situacao", n.Cancelada ? "CANCELADA" : "NORMAL"),
                n.Cancelada ? new XElement("motivo_cancelamento", n.MotivoCancelamento) : null, new XElement("rps", rps));
            return new Resposta(200, "application/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + x.ToString(SaveOptions.DisableFormatting));
        }

        static Resposta Erro(int status, string mensagem) =>
            new Resposta(status, "text/html; charset=utf-8", "<html><head><title>HTTP Status " + status + " – " + mensagem + "</title></head><body><h1>HTTP Status "
                                                            + status + " – " + mensagem + "</h1></body></html>");
    }
}
