/*
 * Sends a consumption event for an NF-e key through the NFe_Util_2G library's
 * ev211120_destConsumo, then optionally writes the returned XML to a file.
 * NFeDestinarConsumoPessoalEv trims the inputs, validates them, and checks the license. When no
 * certificate name is given, it takes one from the store. It then calls the library and saves the
 * result to pathXMLRetEvento. The ref parameter tpAmbcStatGravacao carries the environment in and
 * the save status out. NFeGerargConsumo separately builds a gConsumo XML fragment of the shape the
 * event method takes as its gConsumo string.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Garlerex.Util;
using NFe_Util_2G;
using static Garlerex.Util.ValidaLicenca;

namespace Garlerex.Servicos.NFe
{
    class NFeDestinaConsumoPessoalEv
    {
        /// <summary>
        /// A single library instance per object, reused by every call on it.
        /// </summary>
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// Returns the library's XML on success and "" on any failure. tpAmbcStatGravacao goes in
        /// as environment 1 or 2. It comes back 0 after the library call, or -1 if the file could
        /// not be written. For example, passing 2 with an unwritable file yields -1. On early
        /// returns it keeps the value passed in.
        /// </summary>
        internal string NFeDestinarConsumoPessoalEv(string siglaWS, ref int tpAmbcStatGravacao,
            string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor,
            string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gConsumo,
            string pathXMLRetEvento, out string msgResulGravacao, out string nProt, out string dProt, out string msgDados, out string msgRetWS, out int cStat, out string msgResult,
            string proxy = "", string usuario = "", string senha = "", string licenca = "")
        {
            // There is no try here, so a null argument makes Trim throw straight to the caller.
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
            // The normalized author document is what both the license check and the library call
            // receive.
            CNPJCPFAutor = TrataDados.TratarCNPJCPF(CNPJCPFAutor);

            nProt = "";
            dProt = "";
            msgDados = "";
            msgRetWS = "";
            msgResult = "";
            msgResulGravacao = "";
            cStat = 0;
            string xmlEvDestConsumo = "";

            // A true result aborts, a bad save path included.
            if (ValidaDestinarConsumoPessoalEv(ref msgResult, "NFeDestinarConsumoPessoalEv:", siglaWS,
                    versao, chaveNFe, tpAmbcStatGravacao, pathXMLRetEvento))
            {
                return "";
            }

            // The environment and the author document are handed to the license check; on failure
            // msgResult and cStat come from the check, with this method's name prefixed.
            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbcStatGravacao, ValidaLicenca.Produto.NFeLibrary,
                out msgResult, out cStat, true, CNPJCPFAutor))
            {
                msgResult = "NFeDestinarConsumoPessoalEv: " + msgResult;
                return "";
            }

            // Only an empty name triggers a store lookup. The returned certificate's Subject then
            // becomes the name given to the library, while a non-empty name is passed through
            // unchanged.
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                X509Certificate2 certificado = PegaCertRepositorX509Store.PegarCertRepositorX509Store(
                    out msgResult, out cStat, nomeCertificado);
                // cStat -1 from the store helper marks failure, with the reason already in
                // msgResult.
                if (cStat == -1)
                    return "";
                nomeCertificado = certificado.Subject;
            }

            // The library fills nProt, dProt, msgDados, msgRetWS, cStat and msgResult through ref;
            // the license code is passed along as well.
            xmlEvDestConsumo = nfe.ev211120_destConsumo(siglaWS, tpAmbcStatGravacao,
                nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe,
                dhEvento, nSeqEvento, verAplic, gConsumo, 
                ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult, proxy,
                usuario, senha, licenca);

            // From here on 0 means the event went through and nothing failed to save; the caller
            // can no longer read back the environment it passed.
            tpAmbcStatGravacao = 0;

            // Missing XML or a missing protocol number both count as failure. dProt is cleared so
            // no date is reported without a protocol, while cStat and msgResult keep the library's
            // values.
            if (xmlEvDestConsumo == "" || nProt == "")
            {
                dProt = "";
                return "";
            }

            // The validator already rejects an empty path, so this branch runs whenever the call
            // gets this far.
            if (pathXMLRetEvento != "")
            {
                if (!ManipulaArquivos.GravarArquivo(out msgResulGravacao, xmlEvDestConsumo, pathXMLRetEvento))
                {
                    // The XML is still returned when saving fails; only -1 here and
                    // msgResulGravacao report it.
                    tpAmbcStatGravacao = -1;
                }
            }

            return xmlEvDestConsumo;
        }

        #region 1.Validar parametros de configuração para NFeDestinarConsumoPessoalEv
        /// <summary>
        /// Returns true to stop, with NOME_FUNCAO prefixed to the message, and reports only the
        /// first failing check. The key is checked for length alone. The path must end in .XML in
        /// any letter case, and its directory must exist, so a bare "ev.xml" fails because its
        /// directory name is empty.
        /// </summary>
        private bool ValidaDestinarConsumoPessoalEv(ref string msgResultado, string NOME_FUNCAO,
            string siglaWS, string versao, string chaveNFe, int tipoAmbiente, string pathXMLRetEvento)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + " a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'versão' é obrigatório.";
                return true;
            }
            if (chaveNFe.Length != 44)
            {
                msgResultado = NOME_FUNCAO + " a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }
            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                return true;
            }
            if (string.IsNullOrEmpty(pathXMLRetEvento) || !pathXMLRetEvento.ToUpper().EndsWith(".XML"))
            {
                msgResultado = NOME_FUNCAO + " local onde o arquivo XML será salvo não foi informado ou não é válido.";
                return true;
            }
            if (!Directory.Exists(Path.GetDirectoryName(pathXMLRetEvento)))
            {
                msgResultado = NOME_FUNCAO + " o diretório '" + Path.GetDirectoryName(pathXMLRetEvento) +
                                              "' informado não foi localizado.";
                return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Children come out in a fixed order: nItem, vIBS, vCBS, gControleEstoque with qConsumo
        /// and uConsumo, then refNF and nItemRefNFe. Doubles are written culture-independently with
        /// a decimal point, so 12.5 becomes 12.5 even on a comma-decimal system.
        /// </summary>
        internal string NFeGerargConsumo(int nItem, double vIBS, double vCBS, double qConsumo, string uConsumo, 
            string refNF, int nItemRefNFe) 
        {
            // The outer constructor copies the inner element; ToString returns it indented,
            // without an XML declaration.
            XElement retorno = new XElement(new XElement("gConsumo",
                                            new XElement("nItem", nItem), 
                                            new XElement("vIBS", vIBS), 
                                            new XElement("vCBS", vCBS), 
                                            new XElement("gControleEstoque",
                                                new XElement("qConsumo", qConsumo),
                                                new XElement("uConsumo", uConsumo)),
                                            new XElement("refNF", refNF),
                                            new XElement("nItemRefNFe", nItemRefNFe)));

            return retorno.ToString();
        }
    }
}
