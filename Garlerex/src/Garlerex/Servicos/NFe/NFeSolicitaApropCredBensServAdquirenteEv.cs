/*
 * Sends the NF-e event whose Util call is ev211150_credBensServicos, passing a gCredito XML
 * fragment with per-item credit values, and saves the reply.
 * NFeSolicitarApropCredBensServAdquirenteEv trims inputs, clears outputs and validates. It then
 * checks the licence, fills a missing certificate name, calls the service and writes the reply XML
 * once a protocol comes back. NFeGerargCredito produces the fragment text, which the event method
 * passes on without inspection. tpAmbcStatGravacao is the environment on entry and the save status
 * on exit.
 */
namespace Garlerex.Servicos.NFe
{
    using Garlerex.Util;
    using NFe_Util_2G;
    using System;
    using System.IO;
    using System.Xml.Linq;

    internal class NFeSolicitaApropCredBensServAdquirenteEv
    {
        /// <summary>
        /// One Util instance carries every service call made by this object.
        /// </summary>
        private Util nfe = new Util();

        /// <summary>
        /// Returns the reply XML on success and "" otherwise. Null string arguments throw at the
        /// trims.
        /// </summary>
        internal string NFeSolicitarApropCredBensServAdquirenteEv(string siglaWS, ref int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gCredito, string pathXMLRetEvento, out string msgResulGravacao, out string nProt, out string dProt, out string msgDados, out string msgRetWS, out int cStat, out string msgResult, string proxy, string usuario, string senha, string licenca)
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
            // Each out is set before any return, as C# requires. msgResult must be assigned before
            // the by-ref call below.
            cStat = 0;
            string str = "";
            // True from the validator is a rejection. It ends the call before the licence is
            // checked, with the message already in msgResult.
            if (this.ValidaNFeSolicitarApropCredBensServAdquirenteEv(ref msgResult, "NFeSolicitarApropCredBensServAdquirenteEv:", siglaWS, versao, chaveNFe, tpAmbcStatGravacao, pathXMLRetEvento))
            {
                return "";
            }
            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbcStatGravacao, ValidaLicenca.Produto.NFeLibrary, out msgResult, out cStat, true, CNPJCPFAutor))
            {
                msgResult = "NFeSolicitarApropCredBensServAdquirenteEv: " + msgResult;
                return "";
            }
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // Only an empty certificate name triggers this lookup. cStat -1 aborts; otherwise
                // the certificate's Subject becomes the name.
                var certificado = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResult, out cStat, nomeCertificado);
                if (cStat == -1)
                    return "";
                else
                    nomeCertificado = certificado.Subject;
            }
            // The status outputs are passed by ref and may be overwritten by the Util method.
            // gCredito goes through unchanged.
            str = this.nfe.ev211150_credBensServicos(siglaWS, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, gCredito, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult, proxy, usuario, senha, licenca);
            // The value now reports the save instead of the environment. For example, a caller
            // that sent 1 reads 0 after a normal run, or -1 if the write fails.
            tpAmbcStatGravacao = 0;
            // The reply counts only with a protocol number; otherwise dProt is cleared and ""
            // returned.
            if ((str == "") || (nProt == ""))
            {
                dProt = "";
                return "";
            }
            if (pathXMLRetEvento != "")
            {
                // The write result does not change the return value. Failure shows in
                // tpAmbcStatGravacao and msgResulGravacao only.
                if (!ManipulaArquivos.GravarArquivo(out msgResulGravacao, str, pathXMLRetEvento))
                {
                    tpAmbcStatGravacao = -1;
                }
            }
            return str;
        }

        /// <summary>
        /// Checks run in a fixed order, and only the first failure's message, prefixed with
        /// NOME_FUNCAO, is kept. True means rejected.
        /// </summary>
        private bool ValidaNFeSolicitarApropCredBensServAdquirenteEv(ref string msgResultado, string NOME_FUNCAO, string siglaWS, string versao, string chaveNFe, int tipoAmbiente, string pathXMLRetEvento)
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
            // The key length is checked after trimming; an empty key also fails this test.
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

            // ToUpper makes the extension test case-insensitive, so "Ret.xml" is accepted.
            if (string.IsNullOrEmpty(pathXMLRetEvento) || !pathXMLRetEvento.ToUpper().EndsWith(".XML"))
            {
                msgResultado = $"{NOME_FUNCAO} local onde o arquivo XML será salvo não foi informado ou não é válido.";
                return true;
            }

            // A name without a folder, such as "ret.xml", gives an empty directory, which
            // Directory.Exists treats as missing.
            if (!Directory.Exists(Path.GetDirectoryName(pathXMLRetEvento)))
            {
                msgResultado = $"{NOME_FUNCAO} o diretório '{Path.GetDirectoryName(pathXMLRetEvento)}' informado não foi localizado.";
                return true;
            }

            return false;
        }

        /// <summary>
        /// Produces formatted XML text for one item: gCredito with nItem, vCredIBS and vCredCBS,
        /// without a gControleEstoque block or a declaration. Doubles use invariant formatting with
        /// no fixed decimals, so 3 becomes "3" and 0.25 becomes "0.25".
        /// </summary>
        internal string NFeGerargCredito(int nItem, double vCredIBS, double vCredCBS)
        {
            XElement xelement = new XElement(new XElement("gCredito", new XElement("nItem", nItem), new XElement("vCredIBS", vCredIBS), new XElement("vCredCBS", vCredCBS)));
            return xelement.ToString();
        }

    }
}
