// Stand-in (substituto) da biblioteca CT-e CTe_Util do fabricante, escrito para este projeto.
// NÃO é a biblioteca real: tem só os membros que o Garlerex chama (mais EnviaCTeOS e ValidaXML,
// pedidos pelas classes EnviarOS e ValidarSchemaXML). O trabalho local (certificado, assinatura,
// hash, base64, cteProc, DACTE) é feito de verdade; os serviços da SEFAZ são respondidos pela
// autoridade simulada em processo (Autoridade.cs), a partir das mensagens montadas aqui.
// Códigos próprios: 15 = falha antes do envio (certificado, assinatura, montagem da mensagem);
// 27 = falha no acesso ao web service (sigla sem web service ou erro na troca).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using static CTe_Util.Comum;

namespace CTe_Util
{
    public partial class Util
    {
        private const string SiglasProprias = "|AN|SVRS|SVSP|";

        #region Certificado e assinatura

        /// <summary>0 = certificado informado encontrado; 1 = nome vazio, escolhido o primeiro válido do repositório; 2 = não encontrado; 3 = erro.</summary>
        public int PegaNomeCertificado(ref string nomeCertificado, ref string msgResultado)
        {
            int cod;
            Certificado(ref nomeCertificado, out cod, ref msgResultado);
            return cod;
        }

        public int PegaDadosCertificado(ref string nomeCertificado, ref string msgResultado, ref string titular, ref string CNPJ, ref string nroSerie, ref string emissor, ref string dtInicioValidade, ref string dtFimValidade)
        {
            int cod;
            X509Certificate2 cert = Certificado(ref nomeCertificado, out cod, ref msgResultado);
            if (cert == null) return cod;
            // ICP-Brasil: CN = "RAZÃO SOCIAL:CNPJ"
            string cn = cert.GetNameInfo(X509NameType.SimpleName, false);
            titular = cn.Split(':')[0];
            CNPJ = cn.Contains(":") ? cn.Substring(cn.LastIndexOf(':') + 1) : "";
            nroSerie = cert.SerialNumber;
            emissor = cert.Issuer;
            dtInicioValidade = cert.NotBefore.ToString("dd/MM/yyyy HH:mm:ss");
            dtFimValidade = cert.NotAfter.ToString("dd/MM/yyyy HH:mm:ss");
            return cod;
        }

        /// <summary>Certificado pelo nome (DN do titular, no repositório MY do usuário) ou "ARQUIVO|pfx|senha".</summary>
        private static X509Certificate2 Certificado(ref string nome, out int cod, ref string msg)
        {
            nome = (nome ?? "").Trim();
            try
            {
                if (nome.StartsWith("ARQUIVO|", StringComparison.Ordinal))
                {
                    string[] p = nome.Split(new[] { '|' }, 3);
                    var arq = new X509Certificate2(p[1], p.Length > 2 ? p[2] : "");
                    cod = 0;
                    msg = "Certificado digital carregado do arquivo: " + arq.Subject;
                    return arq;
                }
                var repositorio = new X509Store("MY", StoreLocation.CurrentUser);
                repositorio.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                X509Certificate2Collection lista = repositorio.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false)
                    .Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);
                if (nome != "") lista = lista.Find(X509FindType.FindBySubjectDistinguishedName, nome, false);
                repositorio.Close();
                if (lista.Count == 0)
                {
                    cod = 2;
                    msg = "Nenhum certificado digital válido encontrado" + (nome != "" ? " com o nome '" + nome + "'." : ".");
                    return null;
                }
                cod = nome == "" ? 1 : 0;
                if (nome == "") nome = lista[0].Subject;
                msg = "Certificado digital localizado: " + lista[0].Subject;
                return lista[0];
            }
            catch (Exception ex)
            {
                cod = 3;
                msg = "Erro ao acessar o certificado digital: " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Assina o elemento tagAssinar (atributo Id) como pede o manual do CT-e: XML-DSig envelopada,
        /// C14N, RSA-SHA1, Reference ao Id, KeyInfo/X509Data. 0 = assinado; 2/3 = certificado; 4 = erro.
        /// </summary>
        public int Assinar(string xml, string tagAssinar, string nomeCertificado, ref string XMLAssinado, ref string msgResultado)
        {
            int cod;
            X509Certificate2 cert = Certificado(ref nomeCertificado, out cod, ref msgResultado);
            if (cert == null) return cod;
            try
            {
                XMLAssinado = AssinarXml(xml, tagAssinar, cert);
                msgResultado = "XML assinado com sucesso.";
                return 0;
            }
            catch (Exception ex)
            {
                msgResultado = "Erro ao assinar o XML: " + ex.Message;
                return 4;
            }
        }

        private static string AssinarXml(string xml, string tag, X509Certificate2 cert)
        {
            var doc = new XmlDocument();
            doc.LoadXml(SemDeclaracao(xml));
            XmlElement alvo = doc.GetElementsByTagName(tag).OfType<XmlElement>().FirstOrDefault();
            if (alvo == null || alvo.GetAttribute("Id") == "")
                throw new ArgumentException("a tag '" + tag + "' (com atributo Id) não foi encontrada no XML.");
            RSA chave = cert.GetRSAPrivateKey();
            if (chave == null) throw new ArgumentException("o certificado não tem chave privada RSA.");
            XmlNode pai = alvo.ParentNode;
            foreach (XmlElement s in pai.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "Signature").ToList())
                pai.RemoveChild(s);
            var sx = new SignedXml(doc) { SigningKey = chave };
            sx.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
            sx.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
            var referencia = new Reference("#" + alvo.GetAttribute("Id")) { DigestMethod = SignedXml.XmlDsigSHA1Url };
            referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            referencia.AddTransform(new XmlDsigC14NTransform());
            sx.AddReference(referencia);
            sx.KeyInfo = new KeyInfo();
            sx.KeyInfo.AddClause(new KeyInfoX509Data(cert));
            sx.ComputeSignature();
            pai.AppendChild(doc.ImportNode(sx.GetXml(), true));
            return doc.OuterXml;
        }

        /// <summary>Assina para envio; null (cStat 15) se o certificado ou a assinatura falharem.</summary>
        private static string Assinado(string xml, string tag, string nomeCertificado, ref int cStat, ref string msgResultado)
        {
            var util = new Util();
            string assinado = "", msg = "";
            int cod = util.Assinar(xml, tag, nomeCertificado, ref assinado, ref msg);
            if (cod == 0) return assinado;
            cStat = 15;
            msgResultado = msg;
            return null;
        }

        #endregion

        #region Troca com o web service

        /// <summary>
        /// Envia a mensagem ao serviço da sigla (aqui, à autoridade simulada) e lê cStat/xMotivo da resposta.
        /// false com cStat 15 (certificado) ou 27 (sigla sem web service, falha na troca).
        /// </summary>
        private static bool Trocar(string siglaWS, string nomeCertificado, string servico, string msg, ref string msgRetWS, ref int cStat, ref string msgResultado)
        {
            siglaWS = (siglaWS ?? "").Trim().ToUpper();
            int cod;
            string msgCert = "";
            if (CodigoUF(siglaWS) == "" && !SiglasProprias.Contains("|" + siglaWS + "|"))
            {
                cStat = 27;
                msgResultado = "Não há web service de CT-e para a sigla '" + siglaWS + "'.";
                return false;
            }
            if (Certificado(ref nomeCertificado, out cod, ref msgCert) == null)
            {
                cStat = 15;
                msgResultado = msgCert;
                return false;
            }
            try
            {
                msgRetWS = Autoridade.Atender(servico, msg);
                XElement ret = Ler(msgRetWS);
                cStat = int.Parse(Valor(ret, "cStat"));
                msgResultado = cStat + " - " + Valor(ret, "xMotivo");
                return true;
            }
            catch (Exception ex)
            {
                cStat = 27;
                msgResultado = "Erro no acesso ao web service " + servico + " (" + siglaWS + "): " + ex.Message;
                return false;
            }
        }

        private static string ConsSit(string versao, int tpAmb, string chave)
        {
            return Texto(new XElement(NS + "consSitCTe", new XAttribute("versao", versao ?? ""), E("tpAmb", tpAmb),
                E("xServ", "CONSULTAR"), E("chCTe", chave)));
        }

        public int ConsultaStatus(string siglaWS, string UF, int tpAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref string msgResultado, string proxy, string usuario, string senha)
        {
            int cStat = 0;
            msgDados = Texto(new XElement(NS + "consStatServCTe", new XAttribute("versao", versao ?? ""), E("tpAmb", tpAmbiente),
                E("cUF", CodigoUF(UF)), E("xServ", "STATUS")));
            // proxy, usuario and senha name the proxy login for the web-service connection, but
            // this stub opens no connection, so they have no effect in any method here.
            Trocar(siglaWS, nomeCertificado, "CTeStatusServicoV4", msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            return cStat;
        }

        public int ConsultaCT(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref string msgResultado, string chaveCTe, string proxy, string usuario, string senha)
        {
            int cStat = 0;
            msgDados = ConsSit(versao, tipoAmbiente, chaveCTe);
            Trocar(siglaWS, nomeCertificado, "CTeConsultaV4", msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            return cStat;
        }

        #endregion

        #region Envio do CT-e, CT-e OS e GTV-e

        /// <summary>Envio síncrono (CTeRecepcaoSinc, leiaute 4.00). 3 = não há envio síncrono para a versão: use EnviaCTe.</summary>
        public string EnviaCTeSinc(string siglaWS, string versao, string nomeCertificado, string xmlCTe, ref string msgDados, ref string msgRetWS, ref int cdRetorno, ref string msgResultado, ref string xmlCTeAssinado, ref string nrReciboEnvio, ref string retDhProtocolo, string proxy, string usuario, string senha, string licencaDLL)
        {
            if (!(versao ?? "").Trim().StartsWith("4"))
            {
                cdRetorno = 3;
                msgResultado = "O envio síncrono do CT-e existe a partir do leiaute 4.00 (versão informada: " + versao + "); use o envio assíncrono.";
                return "";
            }
            // licencaDLL is not checked anywhere in this stub, so every call runs whatever licence
            // value is passed.
            return Autorizar("CTeRecepcaoSincV4", siglaWS, nomeCertificado, xmlCTe, ref msgDados, ref msgRetWS, ref cdRetorno, ref msgResultado, ref xmlCTeAssinado, ref nrReciboEnvio, ref retDhProtocolo);
        }

        /// <summary>Envio síncrono do CT-e OS (modelo 67, CTeRecepcaoOS). Mesmos parâmetros de EnviaCTeSinc.</summary>
        public string EnviaCTeOS(string siglaWS, string versao, string nomeCertificado, string xmlCTe, ref string msgDados, ref string msgRetWS, ref int cdRetorno, ref string msgResultado, ref string xmlCTeAssinado, ref string nrReciboEnvio, ref string retDhProtocolo, string proxy, string usuario, string senha, string licencaDLL)
        {
            return Autorizar("CTeRecepcaoOSV4", siglaWS, nomeCertificado, xmlCTe, ref msgDados, ref msgRetWS, ref cdRetorno, ref msgResultado, ref xmlCTeAssinado, ref nrReciboEnvio, ref retDhProtocolo);
        }

        public string EnviaGTVe(string siglaWS, string versao, string nomeCertificado, string xmlGTVe, ref string retMsgDados, ref string retMsgRetWS, ref int cStat, ref string retMsgResultado, ref string retGTVeAssinadoXML, ref string retNProtocolo, ref string retDProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            return Autorizar("CTeRecepcaoGTVeV4", siglaWS, nomeCertificado, xmlGTVe, ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado, ref retGTVeAssinadoXML, ref retNProtocolo, ref retDProtocolo);
        }

        /// <summary>
        /// Assina (infCte), envia compactado ao serviço síncrono e, se autorizado (100), devolve o proc
        /// (cteProc / cteOSProc / GTVeProc); senão "". msgDados = documento assinado; nProt e dhRecbto do protCTe.
        /// </summary>
        private static string Autorizar(string servico, string siglaWS, string nomeCertificado, string xml, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, ref string assinado, ref string nProt, ref string dhRecbto)
        {
            string doc = Assinado(xml, "infCte", nomeCertificado, ref cStat, ref msgResultado);
            if (doc == null) return "";
            assinado = msgDados = doc;
            if (!Trocar(siglaWS, nomeCertificado, servico, Compactar(doc), ref msgRetWS, ref cStat, ref msgResultado)) return "";
            XElement prot = Elem(Ler(msgRetWS), "protCTe");
            if (prot == null) return "";
            nProt = Valor(prot, "nProt");
            dhRecbto = Valor(prot, "dhRecbto");
            return Proc(doc, Texto(prot));
        }

        /// <summary>Envio assíncrono (enviCTe): 103 = lote recebido, recibo em nrReciboEnvio; o resultado vem por BuscaCTe.</summary>
        public int EnviaCTe(string siglaWS, ref string xmlCTe, ref string nrReciboEnvio, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref string msgResultado, ref string xmlCTeAssinado, string proxy, string usuario, string senha, string licencaDLL)
        {
            int cStat = 0;
            string doc = Assinado(xmlCTe, "infCte", nomeCertificado, ref cStat, ref msgResultado);
            if (doc == null) return cStat;
            xmlCTeAssinado = doc;
            msgDados = "<enviCTe versao=\"" + versao + "\" xmlns=\"" + NS + "\"><idLote>" + DateTime.Now.ToString("yyMMddHHmmssfff")
                + "</idLote>" + SemDeclaracao(doc) + "</enviCTe>";
            if (Trocar(siglaWS, nomeCertificado, "CTeRecepcao", msgDados, ref msgRetWS, ref cStat, ref msgResultado))
                nrReciboEnvio = Valor(Ler(msgRetWS), "nRec");
            return cStat;
        }

        /// <summary>
        /// Resultado do envio: pelo recibo (consReciCTe; se vazio, o nRec do XML) ou, sem recibo, pela
        /// chave (consSitCTe). Devolve o cStat do protCTe; com protocolo, xmlAutorizado = cteProc.
        /// </summary>
        public int BuscaCTe(string siglaWS, int tpAmbiente, string UF, ref string xmlCTe, ref string nrReciboEnvio, ref string xmlAutorizado, ref string nrProtAutorizacao, ref string dtAutorizacao, string nomeCertificado, string versaoXML, ref string msgDados, ref string msgRetWS, ref string msgResultado, string proxy, string usuario, string senha, string licencaDLL)
        {
            int cStat = 0;
            XElement doc;
            try { doc = Ler(xmlCTe); }
            catch (Exception ex)
            {
                msgResultado = "XML informado inválido: " + ex.Message;
                return 15;
            }
            XElement cte = doc.DescendantsAndSelf().FirstOrDefault(e => e.Element(NS + "infCte") != null);
            string chave = cte != null ? (cte.Element(NS + "infCte").Attribute("Id")?.Value ?? "").Replace("CTe", "") : Valor(doc, "chCTe");
            if (string.IsNullOrEmpty(nrReciboEnvio)) nrReciboEnvio = Valor(doc, "nRec");
            bool porRecibo = nrReciboEnvio != "";
            msgDados = porRecibo
                ? Texto(new XElement(NS + "consReciCTe", new XAttribute("versao", versaoXML), E("tpAmb", tpAmbiente), E("nRec", nrReciboEnvio)))
                : ConsSit(versaoXML, tpAmbiente, chave);
            if (!Trocar(siglaWS, nomeCertificado, porRecibo ? "CTeRetRecepcao" : "CTeConsultaV4", msgDados, ref msgRetWS, ref cStat, ref msgResultado))
                return cStat;
            XElement prot = Ler(msgRetWS).Descendants(NS + "protCTe").FirstOrDefault(p => chave == "" || Valor(p, "chCTe") == chave);
            if (prot == null) return cStat;
            cStat = int.Parse(Valor(prot, "cStat"));
            msgResultado = cStat + " - " + Valor(prot, "xMotivo");
            nrProtAutorizacao = Valor(prot, "nProt");
            dtAutorizacao = Valor(prot, "dhRecbto");
            if (nrProtAutorizacao != "")
                xmlAutorizado = cte != null ? Proc(Texto(cte), Texto(prot)) : Texto(prot);
            return cStat;
        }

        /// <summary>
        /// cteProc do CT-e assinado com o protocolo consultado na SEFAZ pela chave. 6201 = gerado;
        /// 6217 = o XML já trazia o protocolo (proc refeito); 6202 = sem autorização; 6203 = XML inválido;
        /// 6204 = CT-e não assinado; 6205 = digVal do protocolo difere da assinatura; 15/27 = falha na consulta.
        /// </summary>
        public string CriaProcCTe(string siglaWS, ref string xmlCTe, ref string protocolo, ref string chCTe, ref int cStat, string nomeCertificado, ref string msgResultado, string proxy, string usuario, string senha)
        {
            XElement doc, cte;
            try
            {
                doc = Ler(xmlCTe);
                cte = doc.DescendantsAndSelf().First(e => e.Element(NS + "infCte") != null);
            }
            catch (Exception ex)
            {
                cStat = 6203;
                msgResultado = "XML do CT-e inválido: " + ex.Message;
                return "";
            }
            XElement inf = cte.Element(NS + "infCte");
            chCTe = (inf.Attribute("Id")?.Value ?? "").Replace("CTe", "");
            XElement prot = Elem(doc, "protCTe");
            if (prot != null && Valor(prot, "chCTe") == chCTe && Valor(prot, "nProt") != "")
            {
                protocolo = Valor(prot, "nProt");
                cStat = 6217;
                msgResultado = "O XML já contém o protocolo de autorização " + protocolo + ".";
                return Proc(Texto(cte), Texto(prot));
            }
            string digest = Valor(cte.Element(XName.Get("Signature", SignedXml.XmlDsigNamespaceUrl)), "DigestValue");
            if (digest == "")
            {
                cStat = 6204;
                msgResultado = "O CT-e não está assinado.";
                return "";
            }
            string dados = ConsSit(inf.Attribute("versao")?.Value, int.Parse("0" + Valor(inf, "tpAmb")), chCTe), ret = "";
            if (!Trocar(siglaWS, nomeCertificado, "CTeConsultaV4", dados, ref ret, ref cStat, ref msgResultado)) return "";
            prot = Elem(Ler(ret), "protCTe");
            if (prot == null || Valor(prot, "nProt") == "")
            {
                cStat = 6202;
                msgResultado = "CT-e sem protocolo de autorização na SEFAZ: " + msgResultado;
                return "";
            }
            if (Valor(prot, "digVal") != digest)
            {
                cStat = 6205;
                msgResultado = "O digVal do protocolo difere do DigestValue da assinatura do CT-e informado.";
                return "";
            }
            protocolo = Valor(prot, "nProt");
            cStat = 6201;
            msgResultado = "cteProc gerado com o protocolo " + protocolo + ".";
            return Proc(Texto(cte), Texto(prot));
        }

        #endregion

        #region Eventos

        /// <summary>
        /// Rotina única dos eventos: monta o eventoCTe (Id = "ID" + tpEvento + chave + nSeqEvento com 3
        /// dígitos), assina infEvento, envia ao CTeRecepcaoEvento e, se 135, devolve o procEventoCTe; senão "".
        /// </summary>
        private static string Evento(string siglaWS, int tpAmb, string nomeCertificado, string versao, string chave, string autor, string tpEvento, int nSeq, string dhEvento, Func<XElement> detalhe,
            ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, ref string nProt, ref string dhProt)
        {
            chave = (chave ?? "").Trim();
            autor = new string((autor ?? "").Where(char.IsDigit).ToArray());
            string evento;
            try
            {
                evento = Texto(new XElement(NS + "eventoCTe", new XAttribute("versao", versao),
                    new XElement(NS + "infEvento", new XAttribute("Id", "ID" + tpEvento + chave + nSeq.ToString("000")),
                        E("cOrgao", chave.Length >= 2 ? chave.Substring(0, 2) : ""), E("tpAmb", tpAmb), E(autor.Length == 11 ? "CPF" : "CNPJ", autor),
                        E("chCTe", chave), E("dhEvento", string.IsNullOrEmpty(dhEvento) ? Agora() : dhEvento), E("tpEvento", tpEvento),
                        E("nSeqEvento", nSeq), new XElement(NS + "detEvento", new XAttribute("versaoEvento", versao), detalhe()))));
            }
            catch (Exception ex)
            {
                cStat = 15;
                msgResultado = "Erro ao montar o evento " + tpEvento + ": " + ex.Message;
                return "";
            }
            string assinado = Assinado(evento, "infEvento", nomeCertificado, ref cStat, ref msgResultado);
            if (assinado == null) return "";
            msgDados = assinado;
            if (!Trocar(siglaWS, nomeCertificado, "CTeRecepcaoEventoV4", msgDados, ref msgRetWS, ref cStat, ref msgResultado) || cStat != 135)
                return "";
            XElement ret = Ler(msgRetWS);
            nProt = Valor(ret, "nProt");
            dhProt = Valor(ret, "dhRegEvento");
            return ProcEvento(msgDados, msgRetWS);
        }

        private static string Autor(string chave)
        {
            return chave != null && chave.Length == 44 ? chave.Substring(6, 14) : "";
        }

        private static XElement Opcional(string nome, string valor)
        {
            return string.IsNullOrEmpty(valor) ? null : E(nome, valor);
        }

        private static XElement[] Coordenadas(double latitude, double longitude)
        {
            if (latitude == 0 && longitude == 0) return null;
            return new[] { E("latitude", latitude.ToString("0.000000", CultureInfo.InvariantCulture)), E("longitude", longitude.ToString("0.000000", CultureInfo.InvariantCulture)) };
        }

        /// <summary>Grupos informados como texto XML (infCorrecao, infEntrega, infGTV), trazidos para o namespace do CT-e.</summary>
        private static List<XElement> Grupos(string texto)
        {
            XElement r = XElement.Parse("<r>" + SemDeclaracao(texto) + "</r>");
            foreach (XElement e in r.Descendants())
            {
                e.Name = NS + e.Name.LocalName;
                e.Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
            }
            return r.Elements().ToList();
        }

        public string CancelaCTEvento(string siglaWS, int tpAmbiente, string nomeCertificado, string versaoXML, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveCTe, string nrProtAutorizacao, string justificativa, string dhEvento, ref string nrProtCancelamento, ref string dhProtCancelamento, string proxy, string usuario, string senha, string licenca)
        {
            return Evento(siglaWS, tpAmbiente, nomeCertificado, versaoXML, chaveCTe, Autor(chaveCTe), "110111", 1, dhEvento,
                () => new XElement(NS + "evCancCTe", E("descEvento", "Cancelamento"), E("nProt", nrProtAutorizacao), E("xJust", justificativa)),
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nrProtCancelamento, ref dhProtCancelamento);
        }

        /// <summary>Carta de correção: XMLCorrecao = grupos infCorrecao; textoAcentuado 0 = tira os acentos.</summary>
        public string EnviaCCe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveCTe, string XMLCorrecao, int textoAcentuado, int nroCorrecao, string dataCorrecao, ref string nroProtocolo, ref string dhProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            if (textoAcentuado == 0)
                XMLCorrecao = new string(XMLCorrecao.Normalize(NormalizationForm.FormD).Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark).ToArray());
            return Evento(siglaWS, tipoAmbiente, nomeCertificado, versao, chaveCTe, Autor(chaveCTe), "110110", nroCorrecao, dataCorrecao,
                () => new XElement(NS + "evCCeCTe", E("descEvento", "Carta de Correcao"), Grupos(XMLCorrecao), E("xCondUso",
                    "A Carta de Correção é disciplinada pelo Art. 58-B do CONVÊNIO/SINIEF 06/89: Fica permitida a utilização de carta de correção, para regularização de erro ocorrido na emissão de documentos fiscais relativos à prestação de serviço de transporte, desde que o erro não esteja relacionado com: I - as variáveis que determinam o valor do imposto tais como: base de cálculo, alíquota, diferença de preço, quantidade, valor da prestação;II - a correção de dados cadastrais que implique mudança do emitente, tomador, remetente ou do destinatário;III - a data de emissão ou de saída.")),
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nroProtocolo, ref dhProtocolo);
        }

        public string EnviaCECTE(string siglaWS, int tpAmb, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, int nroCECTe, string chCTe, string nProtCTe, string dhEntrega, string nDocRecebeu, string xNome, double latitude, double longitude, string hashEntrega, string dhHashEntrega, string infEntrega, string dhEvento, ref string nroProtocoloCE, ref string dhProtocoloCE, string proxy, string usuario, string senha, string licenca)
        {
            return Evento(siglaWS, tpAmb, nomeCertificado, versao, chCTe, Autor(chCTe), "110180", nroCECTe, dhEvento,
                () => new XElement(NS + "evCECTe", E("descEvento", "Comprovante de Entrega do CT-e"), E("nProt", nProtCTe), E("dhEntrega", dhEntrega),
                    E("nDoc", nDocRecebeu), E("xNome", xNome), Coordenadas(latitude, longitude), E("hashEntrega", hashEntrega),
                    E("dhHashEntrega", dhHashEntrega), Grupos(infEntrega)),
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nroProtocoloCE, ref dhProtocoloCE);
        }

        public string EnviaCancCE(string siglaWS, int tpAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, int nroCancCE, string chaveCTe, string nProtCTe, string nProtCE, string dhEvento, ref string nProtocolo, ref string dhProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            return Evento(siglaWS, tpAmbiente, nomeCertificado, versao, chaveCTe, Autor(chaveCTe), "110181", nroCancCE, dhEvento,
                () => new XElement(NS + "evCancCECTe", E("descEvento", "Cancelamento do Comprovante de Entrega do CT-e"), E("nProt", nProtCTe), E("nProtCE", nProtCE)),
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nProtocolo, ref dhProtocolo);
        }

        public string EnviaIECTe(string siglaWS, int tipoAmbiente, string NomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, int nroSeqIECTe, string chCTe, string nProtCTe, string dhTentativaEntrega, int nroTentativaEntrega, int tpMotivo, string xJustMotivo, double latitude, double longitude, string pHash, string dhHashTentativaEntrega, string resultGrupo, string dhEvento, ref string nProtocolo, ref string dtProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            return Evento(siglaWS, tipoAmbiente, NomeCertificado, versao, chCTe, Autor(chCTe), "110190", nroSeqIECTe, dhEvento,
                () => new XElement(NS + "evIECTe", E("descEvento", "Insucesso na Entrega do CT-e"), E("nProt", nProtCTe),
                    E("dhTentativaEntrega", dhTentativaEntrega), nroTentativaEntrega > 0 ? E("nTentativa", nroTentativaEntrega) : null,
                    E("tpMotivo", tpMotivo), Opcional("xJustMotivo", xJustMotivo), Coordenadas(latitude, longitude),
                    Opcional("hashTentativaEntrega", pHash), Opcional("dhHashTentativaEntrega", dhHashTentativaEntrega), Grupos(resultGrupo)),
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nProtocolo, ref dtProtocolo);
        }

        public string EnviaCancIECTe(string siglaWS, int tipoAmbiente, string NomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, int nroSeqCancIECTe, string chCTe, string nProtCTe, string nProtIE, string dhEvento, ref string nProtocolo, ref string dtProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            return Evento(siglaWS, tipoAmbiente, NomeCertificado, versao, chCTe, Autor(chCTe), "110191", nroSeqCancIECTe, dhEvento,
                () => new XElement(NS + "evCancIECTe", E("descEvento", "Cancelamento do Insucesso de Entrega do CT-e"), E("nProt", nProtCTe), E("nProtIE", nProtIE)),
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nProtocolo, ref dtProtocolo);
        }

        /// <summary>Prestação do serviço em desacordo: o autor do evento é o tomador (CNPJTomador).</summary>
        public string EnviaPrestDesacordo(string siglaWS, int ambiente, string nomeCertificado, string versao, ref string msgDadosXml, ref string msgRetWSXml, ref int cStat, ref string msgResultado, string chaveCTe, string CNPJTomador, string xObs, string dhEvento, ref string nProtocolo, ref string retDhProtocolo, string proxy, string usuario, string senha, string licencaDLL)
        {
            return Evento(siglaWS, ambiente, nomeCertificado, versao, chaveCTe, CNPJTomador, "610110", 1, dhEvento,
                () => new XElement(NS + "evPrestDesacordo", E("descEvento", "Prestacao do Servico em Desacordo"), E("indDesacordoOper", 1), E("xObs", xObs)),
                ref msgDadosXml, ref msgRetWSXml, ref cStat, ref msgResultado, ref nProtocolo, ref retDhProtocolo);
        }

        /// <summary>Informações da GTV (CT-e OS): arquivoXMLInfGTV = grupos infGTV, em texto ou no arquivo com esse caminho.</summary>
        public string EnviaInfGTV(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string retMsgDados, ref string retMsgRetWS, ref int cStat, ref string retMsgResultado, string chaveCTe, int nroInfGTV, string arquivoXMLInfGTV, string dhEvento, ref string retNProtocolo, ref string retDProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            string grupos = File.Exists(arquivoXMLInfGTV ?? "") ? File.ReadAllText(arquivoXMLInfGTV) : arquivoXMLInfGTV;
            return Evento(siglaWS, tipoAmbiente, nomeCertificado, versao, chaveCTe, Autor(chaveCTe), "110170", nroInfGTV, dhEvento,
                () => new XElement(NS + "evGTV", E("descEvento", "Informacoes da GTV"), Grupos(grupos)),
                ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado, ref retNProtocolo, ref retDProtocolo);
        }

        #endregion

        #region Distribuição DF-e

        /// <summary>distDFeInt ao Ambiente Nacional; devolve a resposta lida (null se a troca falhou).</summary>
        private static XElement Distribuir(string siglaWS, int tpAmb, string nomeCertificado, string versao, string CNPJ, string UF, XElement pedido,
            ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, ref string verAplic, ref string dhResp, ref string ultNSU, ref string maxNSU)
        {
            string doc = new string((CNPJ ?? "").Where(char.IsDigit).ToArray());
            msgDados = Texto(new XElement(NS + "distDFeInt", new XAttribute("versao", versao ?? ""), E("tpAmb", tpAmb), E("cUFAutor", CodigoUF(UF)),
                E(doc.Length == 11 ? "CPF" : "CNPJ", doc), pedido));
            if (!Trocar(siglaWS, nomeCertificado, "CTeDistribuicaoDFe", msgDados, ref msgRetWS, ref cStat, ref msgResultado)) return null;
            XElement ret = Ler(msgRetWS);
            verAplic = Valor(ret, "verAplic");
            dhResp = Valor(ret, "dhResp");
            ultNSU = Valor(ret, "ultNSU");
            maxNSU = Valor(ret, "maxNSU");
            return ret;
        }

        private static string NSU15(string nsu)
        {
            return (nsu ?? "").Trim().PadLeft(15, '0');
        }

        /// <summary>consNSU: devolve o documento (descompactado) do NSU pedido; NSUXML e schemaXML dele.</summary>
        public string consNSU(string siglaWS, int tpAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string CNPJ, string UF, string NSU, ref string verAplic, ref string dhResp, ref string ultNSU, ref string maxNSU, ref string NSUXML, ref string schemaXML, string proxy, string usuario, string senha, string licencaDLL)
        {
            XElement ret = Distribuir(siglaWS, tpAmbiente, nomeCertificado, versao, CNPJ, UF, E("consNSU", E("NSU", NSU15(NSU))),
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref verAplic, ref dhResp, ref ultNSU, ref maxNSU);
            XElement doc = ret?.Descendants(NS + "docZip").FirstOrDefault();
            if (doc == null) return "";
            NSUXML = doc.Attribute("NSU").Value;
            schemaXML = doc.Attribute("schema").Value;
            return Descompactar(doc.Value);
        }

        /// <summary>distNSU: devolve o retDistDFeInt com cada docZip já descompactado; qtdeDocto = quantidade.</summary>
        public string distNSU(string siglaWS, int tpAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string CNPJ, string UF, string ultNSURecebido, ref string verAplic, ref string dhResp, ref string ultNSU, ref string maxNSU, ref int qtdeDocto, string proxy, string usuario, string senha, string licencaDLL)
        {
            XElement ret = Distribuir(siglaWS, tpAmbiente, nomeCertificado, versao, CNPJ, UF, E("distNSU", E("ultNSU", NSU15(ultNSURecebido))),
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref verAplic, ref dhResp, ref ultNSU, ref maxNSU);
            if (ret == null) return "";
            List<XElement> docs = ret.Descendants(NS + "docZip").ToList();
            foreach (XElement d in docs)
                d.ReplaceNodes(Ler(Descompactar(d.Value)));
            qtdeDocto = docs.Count;
            return Texto(ret);
        }

        #endregion

        #region Hash e base64

        /// <summary>SHA-1 do texto (UTF-8) em Base64, como pedem hashEntrega / hashTentativaEntrega.</summary>
        public string calcSha1(string texto)
        {
            using (SHA1 sha = SHA1.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(texto ?? "")));
        }

        /// <summary>Base64 do conteúdo do arquivo. 7340 = sucesso; 7341 = arquivo não encontrado; 7342 = erro de leitura.</summary>
        public string encodeBase64(string pathArquivo, ref int cStat, ref string msgResultado)
        {
            if (string.IsNullOrEmpty(pathArquivo) || !File.Exists(pathArquivo))
            {
                cStat = 7341;
                msgResultado = "Arquivo '" + pathArquivo + "' não encontrado.";
                return "";
            }
            try
            {
                string b64 = Convert.ToBase64String(File.ReadAllBytes(pathArquivo));
                cStat = 7340;
                msgResultado = "Arquivo convertido para Base64.";
                return b64;
            }
            catch (Exception ex)
            {
                cStat = 7342;
                msgResultado = "Erro ao ler o arquivo '" + pathArquivo + "': " + ex.Message;
                return "";
            }
        }

        #endregion
    }
}
