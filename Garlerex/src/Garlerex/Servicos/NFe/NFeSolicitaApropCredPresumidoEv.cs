/*
 * Sends a presumed-credit event for an NF-e key through NFe_Util_2G's ev211110_credPresumido, then
 * optionally writes the returned XML to pathXMLRetEvento. NFeSolicitarApropCredPresumidoEv trims,
 * validates and checks the license. When no certificate name is given, it takes one from the
 * store. It then calls the library and saves the result. The ref integer tpAmbcStatGravacao brings
 * the environment in and takes the save outcome back. NFeGerargCredPres builds a gCredPres
 * fragment of the shape taken by the gCredPres argument, and adds its IBS and CBS groups only when
 * they hold data.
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
    class NFeSolicitaApropCredPresumidoEv
    {
        /// <summary>
        /// Reused by every call on this object.
        /// </summary>
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// Returns the event XML, or "" on any failure before or during the library call.
        /// tpAmbcStatGravacao must be 1 or 2 on entry. It is set to 0 after the library call and to
        /// -1 if writing the file fails. Early returns leave it unchanged.
        /// </summary>
        internal string NFeSolicitarApropCredPresumidoEv(string siglaWS, ref int tpAmbcStatGravacao,
            string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor,
            string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string gCredPres,
            string pathXMLRetEvento, out string msgResulGravacao, out string nProt, out string dProt, out string msgDados, out string msgRetWS, out int cStat, out string msgResult,
            string proxy = "", string usuario = "", string senha = "", string licenca = "")
        {
            // There is no catch in this method, so a null argument makes Trim throw to the caller.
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
            // Normalized once so the license check and the library see the same author document.
            CNPJCPFAutor = TrataDados.TratarCNPJCPF(CNPJCPFAutor);

            nProt = "";
            dProt = "";
            msgDados = "";
            msgRetWS = "";
            msgResult = "";
            msgResulGravacao = "";
            cStat = 0;
            string xmlEvSolCredPres = "";

            // A true result aborts, a bad save path included.
            if (ValidaSolicitarApropCredPresumidoEv(ref msgResult, "NFeSolicitarApropCredPresumidoEv:",
                siglaWS, versao, chaveNFe, tpAmbcStatGravacao, pathXMLRetEvento))
            {
                return "";
            }

            // On failure msgResult gets this method's name as prefix, and cStat holds the license
            // check's code.
            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbcStatGravacao, ValidaLicenca.Produto.NFeLibrary,
                out msgResult, out cStat, true, CNPJCPFAutor))
            {
                msgResult = "NFeSolicitarApropCredPresumidoEv: " + msgResult;
                return "";
            }

            // A store lookup happens only for an empty name, whose certificate Subject then
            // becomes the name; otherwise the given name goes through as-is.
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                X509Certificate2 certificado = PegaCertRepositorX509Store.PegarCertRepositorX509Store(
                    out msgResult, out cStat, nomeCertificado);
                // -1 is the store helper's failure code, with its reason in msgResult.
                if (cStat == -1)
                    return "";
                nomeCertificado = certificado.Subject;
            }

            // The library reports protocol, date, messages and status back through the ref
            // arguments.
            xmlEvSolCredPres = nfe.ev211110_credPresumido(siglaWS, tpAmbcStatGravacao,
                nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe,
                dhEvento, nSeqEvento, verAplic, gCredPres, 
                ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult, 
                proxy, usuario, senha, licenca);

            // From here 0 means no save error; the caller no longer gets its environment value
            // back.
            tpAmbcStatGravacao = 0;

            // An empty result or missing protocol counts as failure; dProt is cleared, while cStat
            // and msgResult keep the library's values.
            if (xmlEvSolCredPres == "" || nProt == "")
            {
                dProt = "";
                return "";
            }

            // The validator already rejected an empty path, so this always runs once reached.
            if (pathXMLRetEvento != "")
            {
                if (!ManipulaArquivos.GravarArquivo(out msgResulGravacao, xmlEvSolCredPres, pathXMLRetEvento))
                {
                    // The XML is returned even then; -1 and msgResulGravacao are the only signs of
                    // the failed write.
                    tpAmbcStatGravacao = -1;
                }
            }

            return xmlEvSolCredPres;
        }

        #region 1.Validar parametros de configuração para NFeSolicitarApropCredPresumidoEv
        /// <summary>
        /// Returns true to stop the call: the WS code, version, 44-character key, environment 1 or
        /// 2 and the save path are checked.
        /// </summary>
        private bool ValidaSolicitarApropCredPresumidoEv(ref string msgResultado, string NOME_FUNCAO,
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
        /// gCredPres always holds nItem and vBC. gIBS is added only if its code is not "" or either
        /// number is non-zero, and gCBS follows the same rule. For example, code "", 0 and 0 omits
        /// gIBS, while code "", 0 and 10.5 adds it with an empty cCredPres. A null code also counts
        /// as present, since only "" is compared.
        /// </summary>
        internal string NFeGerargCredPres(int nItem, double vBC, string cCredPresgIBS, double pCredPresIBS, double vCredPresIBS, 
            string cCredPresgCBS, double pCredPresCBS, double vCredPresCBS) 
        {
            // retorno is the copy made by the outer constructor, and the Adds below append to that
            // copy, after vBC.
            XElement retorno = new XElement(new XElement("gCredPres",
                                            new XElement("nItem", nItem),
                                            new XElement("vBC", vBC)));
            if (cCredPresgIBS != "" || pCredPresIBS != 0 || vCredPresIBS != 0)
            {
                retorno.Add(new XElement("gIBS",
                                        new XElement("cCredPres", cCredPresgIBS),
                                        new XElement("pCredPres", pCredPresIBS),
                                        new XElement("vCredPres", vCredPresIBS)));
            }

            if (cCredPresgCBS != "" || pCredPresCBS != 0 || vCredPresCBS != 0)
            {
                retorno.Add(new XElement("gCBS",
                                        new XElement("cCredPres", cCredPresgCBS),
                                        new XElement("pCredPres", pCredPresCBS),
                                        new XElement("vCredPres", vCredPresCBS)));
            }

            // Rendered indented and without an XML declaration; doubles appear with a decimal
            // point whatever the current culture.
            return retorno.ToString();
        }
    }
}
