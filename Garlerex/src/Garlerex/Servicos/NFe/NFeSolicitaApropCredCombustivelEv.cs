/*
 * Sends the fuel-consumption credit event for an NF-e key and builds the gConsumoComb fragment
 * that carries the item's values. The fragment arrives as a string and reaches the Util event
 * method unchanged, with no parsing or checks. Every rejection returns an empty string with the
 * reason in msgResult, and the outputs start out cleared, so stale values never leak through.
 * tpAmbcStatGravacao is shared between the environment input and the save-status output, so its
 * meaning changes once the service has been called.
 */
namespace Garlerex.Servicos.NFe
{
    using Garlerex.Util;
    using NFe_Util_2G;
    using System;
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// Wraps the event that requests tax credit on fuel consumption. It validates, checks the
    /// licence, resolves the certificate, sends the event and saves the result.
    /// </summary>
    internal class NFeSolicitaApropCredCombustivelEv
    {
        /// <summary>
        /// The single Util instance through which this object's service calls go.
        /// </summary>
        private Util nfe = new Util();

        /// <summary>
        /// The reply XML is returned only when the service also supplied nProt. Null string
        /// arguments make the trims below throw.
        /// </summary>
        internal string NFeSolicitarApropCredCombustivelEv(string siglaWS, ref int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gConsumoComb, string pathXMLRetEvento, out string msgResulGravacao, out string nProt, out string dProt, out string msgDados, out string msgRetWS, out int cStat, out string msgResult, string proxy, string usuario, string senha, string licenca)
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
            // C# needs every out assigned before any return, and msgResult assigned before it can
            // be passed by ref.
            cStat = 0;
            string str = "";
            // The validator signals rejection with true, so invalid input stops here, before the
            // licence check.
            if (this.ValidaNFeSolicitarApropCredCombustivelEv(ref msgResult, "NFeSolicitarApropCredCombustivelEv:", siglaWS, versao, chaveNFe, tpAmbcStatGravacao, pathXMLRetEvento))
            {
                return "";
            }
            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbcStatGravacao, ValidaLicenca.Produto.NFeLibrary, out msgResult, out cStat, true, CNPJCPFAutor))
            {
                msgResult = "NFeSolicitarApropCredCombustivelEv: " + msgResult;
                return "";
            }
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // This runs only when the certificate name is empty. cStat -1 ends the call;
                // otherwise the found certificate's Subject is used.
                var certificado = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResult, out cStat, nomeCertificado);
                if (cStat == -1)
                    return "";
                else
                    nomeCertificado = certificado.Subject;
            }
            // The status outputs are passed by ref, so the Util method can replace the defaults
            // set above. gConsumoComb is passed as given.
            str = this.nfe.ev211140_credCombustivel(siglaWS, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, gConsumoComb, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult, proxy, usuario, senha, licenca);
            // From here, 0 means saved or no write, and -1 means the write failed. The environment
            // value passed in (1 or 2) is gone.
            tpAmbcStatGravacao = 0;
            // A missing nProt makes the whole result a failure, and dProt is cleared to match.
            if ((str == "") || (nProt == ""))
            {
                dProt = "";
                return "";
            }
            if (pathXMLRetEvento != "")
            {
                // A failed write still returns the reply; msgResulGravacao explains the failure.
                if (!ManipulaArquivos.GravarArquivo(out msgResulGravacao, str, pathXMLRetEvento))
                {
                    tpAmbcStatGravacao = -1;
                }
            }
            return str;
        }

        /// <summary>
        /// Returns true with a message prefixed by NOME_FUNCAO at the first failed rule, or false
        /// once every rule passes.
        /// </summary>
        private bool ValidaNFeSolicitarApropCredCombustivelEv(ref string msgResultado, string NOME_FUNCAO, string siglaWS, string versao, string chaveNFe, int tipoAmbiente, string pathXMLRetEvento)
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
            // The key must be 44 characters after trimming; an empty key fails too.
            if (chaveNFe.Length != 0x2c)
            {

                msgResultado = $"{NOME_FUNCAO} a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }
            // Only 1 and 2 are accepted; 0, 3 or negative values are rejected.
            if ((tipoAmbiente != 1) && (tipoAmbiente != 2))
            {

                msgResultado = $"{NOME_FUNCAO} o código de tipo de ambiente não é válida.";
                return true;
            }

            // The extension test ignores case, so "a.xml" and "A.XML" both pass.
            if (string.IsNullOrEmpty(pathXMLRetEvento) || !pathXMLRetEvento.ToUpper().EndsWith(".XML"))
            {
                msgResultado = $"{NOME_FUNCAO} local onde o arquivo XML será salvo não foi informado ou não é válido.";
                return true;
            }

            // A bare name such as "ret.xml" has an empty directory part, which Directory.Exists
            // rejects.
            if (!Directory.Exists(Path.GetDirectoryName(pathXMLRetEvento)))
            {

                msgResultado = $"{NOME_FUNCAO} o diretório '{Path.GetDirectoryName(pathXMLRetEvento)}' informado não foi localizado.";
                return true;
            }

            return false;
        }


        /// <summary>
        /// Builds gConsumoComb with nItem, vIBS and vCBS, plus qComb and uComb nested in
        /// gControleEstoque, and returns formatted XML text without a declaration. Doubles are
        /// written culture-independently with no fixed decimals: 40 becomes "40" and 12.75 becomes
        /// "12.75". A null uComb yields an empty element.
        /// </summary>
        internal string NFeGerargConsumoComb(int nItem, double vIBS, double vCBS, double qComb, string uComb)
        {

            XElement xelement = new XElement(new XElement("gConsumoComb", new XElement("nItem", nItem), new XElement("vIBS", vIBS), new XElement("vCBS", vCBS), new XElement("gControleEstoque", new XElement("qComb", qComb), new XElement("uComb", uComb))));
            return xelement.ToString();
        }


    }
}
