/*
 * Sends the fixed-asset item event for an NF-e key and builds the XML fragment that carries the
 * item data. The gImobilizacao text is handed to the service exactly as the caller gives it;
 * nothing here parses or checks it. A rejected check, licence or certificate returns an empty
 * string and leaves the reason in msgResult. tpAmbcStatGravacao is read as the environment and
 * then overwritten with the save result, so callers must reset it before reusing it for another
 * call.
 */
namespace Garlerex.Servicos.NFe
{
    using Garlerex.Util;
    using NFe_Util_2G;
    using System;
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// Wraps the event that registers an item as a fixed asset. The order is validation, licence,
    /// certificate, service call, then the save.
    /// </summary>
    internal class NFeImobilizaItemEv
    {
        /// <summary>
        /// One Util instance serves every call made on this object.
        /// </summary>
        private Util nfe = new Util();

        /// <summary>
        /// The reply XML comes back only when the service also returned nProt, and "" otherwise.
        /// Null string arguments throw at the trims below.
        /// </summary>
        internal string NFeImobilizarItemEv(string siglaWS, ref int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gImobilizacao, string pathXMLRetEvento, out string msgResulGravacao, out string nProt, out string dProt, out string msgDados, out string msgRetWS, out int cStat, out string msgResult, string proxy, string usuario, string senha, string licenca)
        {
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            verAplic = verAplic.Trim();
            chaveNFe = chaveNFe.Trim();
            dhEvento = dhEvento.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            licenca = licenca.Trim();
            CNPJCPFAutor = TrataDados.TratarCNPJCPF(CNPJCPFAutor);
            nProt = "";
            dProt = "";
            msgDados = "";
            msgRetWS = "";
            msgResult = "";
            msgResulGravacao = "";
            // Every out gets a value before any return, as C# requires. msgResult must hold a
            // value here before it is passed by ref to the validator.
            cStat = 0;
            string str = "";
            // A true result is a rejection, with the message already in msgResult, so the call
            // ends before the licence is checked.
            if (this.ValidaNFeImobilizarItem(ref msgResult, "NFeImobilizarItemEv:", siglaWS, versao, chaveNFe, tpAmbcStatGravacao, pathXMLRetEvento))
            {
                return "";
            }
            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbcStatGravacao, ValidaLicenca.Produto.NFeLibrary, out msgResult, out cStat, true, CNPJCPFAutor))
            {
                msgResult = "NFeImobilizarItemEv: " + msgResult;
                return "";
            }
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // This lookup runs only for an empty certificate name. cStat -1 aborts; otherwise
                // the found certificate's Subject is used as the name.
                var certificado = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResult, out cStat, nomeCertificado);
                if (cStat == -1)
                    return "";
                else
                    nomeCertificado = certificado.Subject;
            }
            // The status outputs go by ref so the Util method can replace the empty values set
            // above. The item fragment is passed straight through.
            str = this.nfe.ev211130_imobilizaItem(siglaWS, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, gImobilizacao, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult, proxy, usuario, senha, licenca);
            // Example: a caller passing 2 gets back 0 after a saved or skipped write, or -1 when
            // the write fails.
            tpAmbcStatGravacao = 0;
            // An empty reply or a missing nProt is a failure. dProt is blanked so no date is
            // reported without a protocol.
            if ((str == "") || (nProt == ""))
            {
                dProt = "";
                return "";
            }
            if (pathXMLRetEvento != "")
            {
                // A failed write does not discard the reply; the XML is still returned, and
                // msgResulGravacao holds the reason.
                if (!ManipulaArquivos.GravarArquivo(out msgResulGravacao, str, pathXMLRetEvento))
                {
                    tpAmbcStatGravacao = -1;
                }
            }
            return str;
        }

        /// <summary>
        /// Stops at the first failed rule, writes one message prefixed with NOME_FUNCAO and returns
        /// true. False means the input passed every rule.
        /// </summary>
        private bool ValidaNFeImobilizarItem(ref string msgResultado, string NOME_FUNCAO, string siglaWS, string versao, string chaveNFe, int tipoAmbiente, string pathXMLRetEvento)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {

                msgResultado = $"{NOME_FUNCAO} a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            if (string.IsNullOrEmpty(versao))
            {

                msgResultado = $"{NOME_FUNCAO} parâmetro 'versão' é obrigatório.";
                return true;
            }
            // The trimmed key must be exactly 44 characters; an empty key fails here too.
            if (chaveNFe.Length != 0x2c)
            {

                msgResultado = $"{NOME_FUNCAO} a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }
            if ((tipoAmbiente != 1) && (tipoAmbiente != 2))
            {

                msgResultado = $"{NOME_FUNCAO} o código de tipo de ambiente não é válida.";
                return true;
            }

            // The ".XML" test is case-insensitive, so "evento.Xml" passes but "evento.txt" does
            // not.
            if (string.IsNullOrEmpty(pathXMLRetEvento) || !pathXMLRetEvento.ToUpper().EndsWith(".XML"))
            {
                msgResultado = $"{NOME_FUNCAO} local onde o arquivo XML será salvo não foi informado ou não é válido.";
                return true;
            }

            // A path with no folder, such as "ret.xml", yields an empty directory name that
            // Directory.Exists rejects.
            if (!Directory.Exists(Path.GetDirectoryName(pathXMLRetEvento)))
            {

                msgResultado = $"{NOME_FUNCAO} o diretório '{Path.GetDirectoryName(pathXMLRetEvento)}' informado não foi localizado.";
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns formatted XML text with no declaration: nItem, vIBS and vCBS, then qImobilizado
        /// and uImobilizado nested in gControleEstoque. Doubles are written in invariant form with
        /// no fixed decimals, so 10 becomes "10" and 1.5 becomes "1.5" whatever the culture. A null
        /// uImobilizado gives an empty element.
        /// </summary>
        internal string NFeGerargImobilizacao(int nItem, double vIBS, double vCBS, double qImobilizado, string uImobilizado)
        {
            XElement xelement = new XElement(new XElement("gImobilizacao", new XElement("nItem", nItem), new XElement("vIBS", vIBS), new XElement("vCBS", vCBS), new XElement("gControleEstoque", new XElement("qImobilizado", qImobilizado), new XElement("uImobilizado", uImobilizado))));
            return xelement.ToString();
        }

    }
}
