/*
 * Sends the NF-e event whose Util call is ev112130_perdaCIF, passing a gPerecimento XML fragment
 * with item data, and saves the reply. NFeInfPerecimentoPerdaRouboFurtoCIFEv trims inputs, clears
 * outputs, validates, checks the licence and fills a missing certificate name before calling the
 * service. It writes the reply to pathXMLRetEvento only after a protocol number comes back.
 * NFeGerargPerecimentoCIF builds the fragment text; the event method does not inspect it.
 * tpAmbcStatGravacao carries the environment in and the save status out.
 */
namespace Garlerex.Servicos.NFe
{
    using Garlerex.Util;
    using NFe_Util_2G;
    using System;
    using System.IO;
    using System.Xml.Linq;

    internal class NFeInfPerecimentoPerdaRouboFurtoCIF_Ev
    {
        /// <summary>
        /// Every call on this object goes through this single Util instance.
        /// </summary>
        private Util nfe = new Util();

        /// <summary>
        /// Returns "" on any failure and the reply XML on success. Each string parameter that is
        /// trimmed must be non-null, or Trim throws.
        /// </summary>
        internal string NFeInfPerecimentoPerdaRouboFurtoCIFEv(string siglaWS, ref int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gPerecimento, string pathXMLRetEvento, out string msgResulGravacao, out string nProt, out string dProt, out string msgDados, out string msgRetWS, out int cStat, out string msgResult, string proxy, string usuario, string senha, string licenca)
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
            // The outs are assigned before the first return to satisfy C#. msgResult needs a value
            // before it can be passed by ref to the validator.
            cStat = 0;
            string str = "";
            // The validator runs before the licence check and returns true on rejection, leaving
            // its message in msgResult.
            if (this.ValidaInfPerecimentoPerdaRouboFurtoCIFEv(ref msgResult, "NFeInfPerecimentoPerdaRouboFurtoCIFEv:", siglaWS, versao, chaveNFe, tpAmbcStatGravacao, pathXMLRetEvento))
            {
                return "";
            }
            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbcStatGravacao, ValidaLicenca.Produto.NFeLibrary, out msgResult, out cStat, true, CNPJCPFAutor))
            {
                msgResult = "NFeInfPerecimentoPerdaRouboFurtoCIFEv: " + msgResult;
                return "";
            }
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // This runs only for an empty certificate name. The lookup's cStat of -1 ends the
                // call; otherwise its Subject is used.
                var certificado = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResult, out cStat, nomeCertificado);
                if (cStat == -1)
                    return "";
                else
                    nomeCertificado = certificado.Subject;
            }
            // The status values go by ref, so the Util method may overwrite any of the defaults
            // set above. gPerecimento is passed unchanged.
            str = this.nfe.ev112130_perdaCIF(siglaWS, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, gPerecimento, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult, proxy, usuario, senha, licenca);
            // The environment value has been used and is replaced by the save status: 0 for saved
            // or skipped, and -1 for a failed write.
            tpAmbcStatGravacao = 0;
            // Without nProt the reply is treated as a failure and dProt is cleared, even if XML
            // was returned.
            if ((str == "") || (nProt == ""))
            {
                dProt = "";
                return "";
            }
            if (pathXMLRetEvento != "")
            {
                // On a write failure the reply is still returned, and the cause is in
                // msgResulGravacao.
                if (!ManipulaArquivos.GravarArquivo(out msgResulGravacao, str, pathXMLRetEvento))
                {
                    tpAmbcStatGravacao = -1;
                }
            }
            return str;
        }

        /// <summary>
        /// Returns true at the first broken rule, with a message prefixed by NOME_FUNCAO. Returns
        /// false only when all rules hold.
        /// </summary>
        private bool ValidaInfPerecimentoPerdaRouboFurtoCIFEv(ref string msgResultado, string NOME_FUNCAO, string siglaWS, string versao, string chaveNFe, int tipoAmbiente, string pathXMLRetEvento)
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
            // The key is measured after trimming; anything other than 44 characters, empty
            // included, is rejected.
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

            // Case is ignored, so "ret.XML" passes and "ret.json" fails.
            if (string.IsNullOrEmpty(pathXMLRetEvento) || !pathXMLRetEvento.ToUpper().EndsWith(".XML"))
            {
                msgResultado = $"{NOME_FUNCAO} local onde o arquivo XML será salvo não foi informado ou não é válido.";
                return true;
            }

            // "ret.xml" alone gives an empty directory name, which Directory.Exists treats as
            // missing.
            if (!Directory.Exists(Path.GetDirectoryName(pathXMLRetEvento)))
            {

                msgResultado = $"{NOME_FUNCAO} o diretório '{Path.GetDirectoryName(pathXMLRetEvento)}' informado não foi localizado.";
                return true;
            }

            return false;
        }

        /// <summary>
        /// The output holds vIBS and vCBS twice. The first pair comes from vIBSgPerecimento and
        /// vCBSgPerecimento, before gControleEstoque; the second comes from vIBS and vCBS, after
        /// it. Doubles are written culture-independently with no fixed decimals, so 2.5 becomes
        /// "2.5". The text is formatted and has no XML declaration.
        /// </summary>
        internal string NFeGerargPerecimentoCIF(int nItem, double vIBSgPerecimento, double vCBSgPerecimento, double qPerecimento, string uPerecimento, double vIBS, double vCBS)
        {
            XElement xelement = new XElement(new XElement("gPerecimento", new XElement("nItem", nItem), new XElement("vIBS", vIBSgPerecimento), new XElement("vCBS", vCBSgPerecimento), new XElement("gControleEstoque", new XElement("qPerecimento", qPerecimento), new XElement("uPerecimento", uPerecimento)), new XElement("vIBS", vIBS), new XElement("vCBS", vCBS)));
            return xelement.ToString();
        }

    }
}
