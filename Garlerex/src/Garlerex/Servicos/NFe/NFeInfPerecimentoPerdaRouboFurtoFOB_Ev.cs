/*
 * Sends a loss event for an NF-e key through NFe_Util_2G's ev211124_perdaFOB and optionally saves
 * the returned XML to a file. NFeInfPerecimentoPerdaRouboFurtoFOBEv follows a fixed order: trim,
 * validate, check the license, resolve a certificate subject when no name is given, call the
 * library, then write the file. A single ref integer, tpAmbcStatGravacao, carries the environment
 * code in and the save outcome out. NFeGerargPerecimentoFOB builds a gPerecimento fragment of the
 * shape taken by the gPerecimento argument.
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
    class NFeInfPerecimentoPerdaRouboFurtoFOB_Ev
    {
        /// <summary>
        /// Shared by every call on this object.
        /// </summary>
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// Gives back the event XML, or "" when validation, license, certificate or the library
        /// call fails. tpAmbcStatGravacao must be 1 or 2 on entry. After the library call it is
        /// reset to 0 and set to -1 if the write fails. Early returns leave it as passed.
        /// </summary>
        internal string NFeInfPerecimentoPerdaRouboFurtoFOBEv(string siglaWS, ref int tpAmbcStatGravacao,
            string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor,
            string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gPerecimento,
            string pathXMLRetEvento, out string msgResulGravacao, out string nProt, out string dProt, out string msgDados, out string msgRetWS, out int cStat, out string msgResult,
            string proxy = "", string usuario = "", string senha = "", string licenca = "")
        {
            // A null argument makes Trim throw to the caller, since nothing here catches it.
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
            // The normalized author document is used by both the license check and the library.
            CNPJCPFAutor = TrataDados.TratarCNPJCPF(CNPJCPFAutor);

            nProt = "";
            dProt = "";
            msgDados = "";
            msgRetWS = "";
            msgResult = "";
            msgResulGravacao = "";
            cStat = 0;
            string xmlEvPerdaFOB = "";

            // The validator returns true to abort, a bad save path included.
            if (ValidaInfPerecimentoPerdaRouboFurtoFOBEv(ref msgResult, "NFeInfPerecimentoPerdaRouboFurtoFOBEv:",
                siglaWS, versao, chaveNFe, tpAmbcStatGravacao, pathXMLRetEvento))
            {
                return "";
            }

            // On failure msgResult and cStat come from the license check, prefixed with this
            // method's name.
            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbcStatGravacao, ValidaLicenca.Produto.NFeLibrary,
                out msgResult, out cStat, true, CNPJCPFAutor))
            {
                msgResult = "NFeInfPerecimentoPerdaRouboFurtoFOBEv: " + msgResult;
                return "";
            }

            // Only an empty certificate name queries the store, whose certificate Subject is then
            // used as the name; a given name goes to the library unchanged.
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                X509Certificate2 certificado = PegaCertRepositorX509Store.PegarCertRepositorX509Store(
                    out msgResult, out cStat, nomeCertificado);
                // -1 is the store helper's failure code, with its reason left in msgResult.
                if (cStat == -1)
                    return "";
                nomeCertificado = certificado.Subject;
            }

            // Results arrive through the ref arguments, including the protocol number and date.
            xmlEvPerdaFOB = nfe.ev211124_perdaFOB(siglaWS, tpAmbcStatGravacao,
                nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe,
                dhEvento, nSeqEvento, verAplic, gPerecimento, 
                ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult, proxy,
                usuario, senha, licenca);

            // Reset so that, from here, 0 signals no save error.
            tpAmbcStatGravacao = 0;

            // Without XML or a protocol number the call counts as failed; dProt is blanked, while
            // cStat and msgResult keep what the library set.
            if (xmlEvPerdaFOB == "" || nProt == "")
            {
                dProt = "";
                return "";
            }

            // Validation already required a non-empty path, so this test always passes once
            // reached.
            if (pathXMLRetEvento != "")
            {
                if (!ManipulaArquivos.GravarArquivo(out msgResulGravacao, xmlEvPerdaFOB, pathXMLRetEvento))
                {
                    // The XML is returned regardless; a failed write shows only as -1 plus
                    // msgResulGravacao.
                    tpAmbcStatGravacao = -1;
                }
            }

            return xmlEvPerdaFOB;
        }

        #region 1.Validar parametros de configuração para NFeInfPerecimentoPerdaRouboFurtoFOB_Ev
        /// <summary>
        /// Checks run in order and the first failure sets msgResultado, prefixed by NOME_FUNCAO.
        /// The key is checked only for being 44 characters, and the environment must be 1 or 2. The
        /// path needs a case-insensitive .XML ending and an existing directory, so "C:\ret\ev.xml"
        /// passes when C:\ret exists, and a bare file name does not.
        /// </summary>
        private bool ValidaInfPerecimentoPerdaRouboFurtoFOBEv(ref string msgResultado, string NOME_FUNCAO,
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
        /// Produces gPerecimento with nItem, vIBS, vCBS and a gControleEstoque holding qPerecimento
        /// and uPerecimento. Doubles are written culture-independently, so 3.75 stays 3.75.
        /// </summary>
        internal string NFeGerargPerecimentoFOB(int nItem, double vIBS, double vCBS, double qPerecimento, string uPerecimento)
        {
            // The copy made by the outer constructor is what ToString renders, indented and
            // without a declaration.
            XElement retorno = new XElement(new XElement("gPerecimento",
                                            new XElement("nItem", nItem), 
                                            new XElement("vIBS", vIBS), 
                                            new XElement("vCBS", vCBS), 
                                            new XElement("gControleEstoque",
                                                new XElement("qPerecimento", qPerecimento),
                                                new XElement("uPerecimento", uPerecimento))));

            return retorno.ToString();
        }
    }
}
