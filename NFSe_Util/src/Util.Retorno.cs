using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        #region leitura da resposta
        // Documentos XML da resposta do WS: o próprio texto (envelope SOAP, XML ABRASF, ou só o conteúdo de um
        // elemento, com ou sem declarações XML) e depois cada texto interno que também seja XML (a resposta
        // ABRASF escapada dentro de um ...Result/outputXML/return, ou em CDATA). Texto que não é XML não gera
        // documento, e os leitores devolvem "".
        private static List<XmlDocument> docsRetorno(string xmlResposta)
        {
            List<XmlDocument> docs = new List<XmlDocument>();
            if (!String.IsNullOrEmpty(xmlResposta))
                carregaRetorno(xmlResposta, docs, 0);
            return docs;
        }

        private static void carregaRetorno(string texto, List<XmlDocument> docs, int nivel)
        {
            // Raiz artificial: o texto pode ter vários elementos no topo (trecho recortado da resposta).
            string xml = "<r>" + Regex.Replace(texto.Trim().TrimStart('\uFEFF'), @"<\?xml[^>]*\?>", "") + "</r>";
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch
            {
                // Trecho com prefixos sem a declaração do namespace: lê sem tratar namespaces.
                try
                {
                    doc = new XmlDocument();
                    XmlTextReader leitor = new XmlTextReader(new StringReader(xml));
                    leitor.Namespaces = false;
                    leitor.DtdProcessing = DtdProcessing.Prohibit;
                    doc.Load(leitor);
                }
                catch
                {
                    return;
                }
            }
            docs.Add(doc);
            if (nivel < 3)
            {
                foreach (XmlNode n in doc.SelectNodes("//text()"))
                {
                    if (n.Value.TrimStart().StartsWith("<"))
                        carregaRetorno(n.Value, docs, nivel + 1);
                }
            }
        }

        // Nome sem prefixo (vale também para documentos lidos sem namespaces).
        private static string nomeLocal(XmlNode n)
        {
            int p = n.Name.IndexOf(':');
            return (p < 0) ? n.Name : n.Name.Substring(p + 1);
        }

        // Elementos com o nome (sem prefixo), em todos os documentos, na ordem em que aparecem.
        private static List<XmlElement> elementosRetorno(List<XmlDocument> docs, string nome)
        {
            List<XmlElement> lista = new List<XmlElement>();
            foreach (XmlDocument doc in docs)
            {
                foreach (XmlNode n in doc.GetElementsByTagName("*"))
                {
                    if (nomeLocal(n) == nome)
                        lista.Add((XmlElement)n);
                }
            }
            return lista;
        }

        // Filho direto com o nome ou, se não houver, o primeiro descendente com esse nome.
        private static XmlElement filhoRetorno(XmlNode pai, string nome)
        {
            if (pai == null)
                return null;
            foreach (XmlNode n in pai.ChildNodes)
            {
                if (n is XmlElement && nomeLocal(n) == nome)
                    return (XmlElement)n;
            }
            foreach (XmlNode n in ((XmlElement)pai).GetElementsByTagName("*"))
            {
                if (nomeLocal(n) == nome)
                    return (XmlElement)n;
            }
            return null;
        }

        private static string textoRetorno(XmlNode pai, string nome)
        {
            XmlElement e = filhoRetorno(pai, nome);
            return (e == null) ? "" : e.InnerText.Trim();
        }

        private static string primeiroTexto(string xmlResposta, string nome)
        {
            List<XmlElement> lista = elementosRetorno(docsRetorno(xmlResposta), nome);
            return (lista.Count == 0) ? "" : lista[0].InnerText.Trim();
        }

        // MensagemRetorno fora (alerta = false) ou dentro (alerta = true) de ListaMensagemAlertaRetorno,
        // uma linha "Codigo|Mensagem|Correcao\r" por mensagem.
        private static string listaMensagens(List<XmlDocument> docs, bool alerta)
        {
            StringBuilder lista = new StringBuilder();
            foreach (XmlElement e in elementosRetorno(docs, "MensagemRetorno"))
            {
                bool ehAlerta = e.ParentNode != null && nomeLocal(e.ParentNode) == "ListaMensagemAlertaRetorno";
                if (ehAlerta == alerta)
                    lista.Append(textoRetorno(e, "Codigo") + "|" + textoRetorno(e, "Mensagem") + "|" + textoRetorno(e, "Correcao") + "\r");
            }
            return lista.ToString();
        }
        #endregion

        /// <summary>
        /// Mensagens da resposta da v1: MensagemRetorno (ABRASF 1.0) como "Codigo|Mensagem|Correcao\r" e, nas
        /// respostas de São Paulo/Blumenau, Erro e Alerta como "Codigo|Descricao|\r".
        /// </summary>
        internal static string pegaListaMensagemRetorno(string xmlResposta)
        {
            List<XmlDocument> docs = docsRetorno(xmlResposta);
            string lista = listaMensagens(docs, false);
            foreach (string tag in new string[] { "Erro", "Alerta" })
            {
                foreach (XmlElement e in elementosRetorno(docs, tag))
                {
                    if (filhoRetorno(e, "Codigo") != null)
                        lista += textoRetorno(e, "Codigo") + "|" + textoRetorno(e, "Descricao") + "|\r";
                }
            }
            return lista;
        }

        /// <summary>
        /// ListaMensagemRetorno da v2 (ABRASF 2.x): "Codigo|Mensagem|Correcao\r" por mensagem.
        /// </summary>
        internal static string pegaListaMensagemRetorno_v2(string xmlResposta)
        {
            return listaMensagens(docsRetorno(xmlResposta), false);
        }

        /// <summary>
        /// ListaMensagemAlertaRetorno: "Codigo|Mensagem|Correcao\r" por alerta.
        /// </summary>
        internal static string pegaListaMensagemAlertaRetorno(string xmlResposta)
        {
            return listaMensagens(docsRetorno(xmlResposta), true);
        }

        /// <summary>
        /// ListaMensagemRetornoLote: "Codigo|Mensagem|NumeroRps|SerieRps|TipoRps\r" por mensagem.
        /// </summary>
        internal static string pegaListaMensagemRetornoLote(string xmlResposta)
        {
            StringBuilder lista = new StringBuilder();
            foreach (XmlElement e in elementosRetorno(docsRetorno(xmlResposta), "MensagemRetornoLote"))
            {
                XmlElement rps = filhoRetorno(e, "IdentificacaoRps");
                lista.Append(textoRetorno(e, "Codigo") + "|" + textoRetorno(e, "Mensagem") + "|" + textoRetorno(rps, "Numero") + "|"
                    + textoRetorno(rps, "Serie") + "|" + textoRetorno(rps, "Tipo") + "\r");
            }
            return lista.ToString();
        }

        /// <summary>
        /// NFS-e da resposta, uma linha por Nfse no formato de ExtraiNFSe: numero|dataEmissao|codigoVerificacao|
        /// numeroRps|serieRps|Nfse em base64|outrasInformacoes. A identificação do RPS é procurada em todo o
        /// InfNfse (ABRASF 1.0 e 2.x).
        /// </summary>
        internal static string ExtrairNFSe(string xmlResposta)
        {
            StringBuilder lista = new StringBuilder();
            foreach (XmlElement nfse in elementosRetorno(docsRetorno(xmlResposta), "Nfse"))
            {
                XmlElement inf = filhoRetorno(nfse, "InfNfse");
                if (inf == null)
                    continue;
                XmlElement rps = filhoRetorno(inf, "IdentificacaoRps");
                lista.AppendLine(string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}", textoRetorno(inf, "Numero"), textoRetorno(inf, "DataEmissao"),
                    textoRetorno(inf, "CodigoVerificacao"), textoRetorno(rps, "Numero"), textoRetorno(rps, "Serie"),
                    textToBase64(nfse.OuterXml), textoRetorno(inf, "OutrasInformacoes")));
            }
            return lista.ToString();
        }

        /// <summary>
        /// Situacao do lote (ConsultarLoteRpsResposta).
        /// </summary>
        internal static string pegaSituacao(string xmlResposta)
        {
            return primeiroTexto(xmlResposta, "Situacao");
        }

        /// <summary>
        /// ProximaPagina das consultas paginadas.
        /// </summary>
        internal static string pegaProximaPagina(string xmlResposta)
        {
            return primeiroTexto(xmlResposta, "ProximaPagina");
        }

        /// <summary>
        /// Data e hora do cancelamento: DataHora, DataHoraCancelamento ou dtCancelamento, nessa ordem.
        /// </summary>
        internal static string pegaDataHoraCancelamento(string xmlResposta)
        {
            List<XmlDocument> docs = docsRetorno(xmlResposta);
            foreach (string tag in new string[] { "DataHora", "DataHoraCancelamento", "dtCancelamento" })
            {
                List<XmlElement> lista = elementosRetorno(docs, tag);
                if (lista.Count > 0)
                    return lista[0].InnerText.Trim();
            }
            return "";
        }

        /// <summary>
        /// XML do NfseCancelamento da resposta do cancelamento, ou "".
        /// </summary>
        internal static string pegaNfseCancelamento(string xmlResposta)
        {
            List<XmlElement> lista = elementosRetorno(docsRetorno(xmlResposta), "NfseCancelamento");
            return (lista.Count == 0) ? "" : lista[0].OuterXml;
        }

        /// <summary>
        /// XML da NfseSubstituida da resposta da substituição, com número e código de verificação.
        /// </summary>
        internal static string pegaNfseSubstituida(string xmlResposta, out string numeroNfse, out string codigoVerificacao)
        {
            return pegaNfseSubstituicao(xmlResposta, "NfseSubstituida", out numeroNfse, out codigoVerificacao);
        }

        /// <summary>
        /// XML da NfseSubstituidora da resposta da substituição, com número e código de verificação.
        /// </summary>
        internal static string pegaNfseSubstituidora(string xmlResposta, out string numeroNfse, out string codigoVerificacao)
        {
            return pegaNfseSubstituicao(xmlResposta, "NfseSubstituidora", out numeroNfse, out codigoVerificacao);
        }

        // Só conta o elemento que contém uma NFS-e (InfNfse); dentro do InfNfse, NfseSubstituida é apenas um número.
        private static string pegaNfseSubstituicao(string xmlResposta, string tag, out string numeroNfse, out string codigoVerificacao)
        {
            numeroNfse = "";
            codigoVerificacao = "";
            foreach (XmlElement e in elementosRetorno(docsRetorno(xmlResposta), tag))
            {
                XmlElement inf = filhoRetorno(e, "InfNfse");
                if (inf == null)
                    continue;
                numeroNfse = textoRetorno(inf, "Numero");
                codigoVerificacao = textoRetorno(inf, "CodigoVerificacao");
                return e.OuterXml;
            }
            return "";
        }

        /// <summary>
        /// Separa o IMPrestador no formato "inscrição|token" (sem "|", tudo é a inscrição e o token fica vazio).
        /// </summary>
        internal static void separaIM_v2(string imPrestador, out string inscricaoMunicipal, out string token)
        {
            string[] partes = (imPrestador ?? "").Split(new char[] { '|' }, 2);
            inscricaoMunicipal = partes[0].Trim();
            token = (partes.Length > 1) ? partes[1].Trim() : "";
        }
    }
}
