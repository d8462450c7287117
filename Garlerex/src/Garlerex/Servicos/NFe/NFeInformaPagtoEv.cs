/*
 * Sends a payment-information event for an NF-e key through NFe_Util_2G's ev112110_informaPagto,
 * then optionally saves the returned XML. NFeInformarPagtoEv trims the inputs, validates them, and
 * checks the license. When no certificate name is given, it takes one from the store. It then
 * calls the library and writes the result to pathXMLRetEvento. The environment comes in as a plain
 * tpAmb, and the save outcome goes out through its own cStatGravacao.
 */
using Garlerex.Util;
using NFe_Util_2G;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using static Garlerex.Util.ValidaLicenca;

namespace Garlerex.Servicos.NFe
{
    class NFeInformaPagtoEv
    {
        /// <summary>
        /// One library instance, reused by every call on this object.
        /// </summary>
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// Returns the event XML on success, or "" when validation, license, certificate lookup or
        /// the library call fails. cStatGravacao is 0 unless the file write fails, when it becomes
        /// -1.
        /// </summary>
        internal string NFeInformarPagtoEv(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor,
            string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic,
            string pathXMLRetEvento, out string msgResulGravacao, out int cStatGravacao, out string nProt, out string dProt, out string msgDados, 
            out string msgRetWS, out int cStat, out string msgResult, string proxy = "", string usuario = "", string senha = "", string licenca = "")
        {
            // Nothing here catches exceptions, so a null argument makes Trim throw to the caller.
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
            // Both the license check and the library receive this normalized author document.
            CNPJCPFAutor = TrataDados.TratarCNPJCPF(CNPJCPFAutor);

            nProt = "";
            dProt = "";
            msgDados = "";
            msgRetWS = "";
            msgResult = "";
            msgResulGravacao = "";
            cStat = 0;
            cStatGravacao = 0;
            string xmlEvInformarPagt = "";

            // A true result aborts, a bad save path included.
            if (ValidaInformarPagtoEv(ref msgResult, "NFeInformarPagtoEv:", siglaWS,
                    versao, chaveNFe, tpAmb, pathXMLRetEvento))
            {
                return "";
            }

            // A license failure leaves the check's msgResult, prefixed with this method's name,
            // and its cStat.
            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmb, ValidaLicenca.Produto.NFeLibrary,
                out msgResult, out cStat, true, CNPJCPFAutor))
            {
                msgResult = "NFeInformarPagtoEv: " + msgResult;
                return "";
            }

            // The store is consulted only when no name is given; the found certificate's Subject
            // becomes the name passed on.
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                X509Certificate2 certificado = PegaCertRepositorX509Store.PegarCertRepositorX509Store(
                    out msgResult, out cStat, nomeCertificado);
                // The store helper's -1 marks failure, with the reason in msgResult.
                if (cStat == -1)
                    return "";
                nomeCertificado = certificado.Subject;
            }

            // Unlike the other event calls, this one takes no group XML argument; protocol, date,
            // messages and status come back through ref.
            xmlEvInformarPagt = nfe.ev112110_informaPagto(siglaWS, tpAmb, nomeCertificado, versao, tpAutor,
                CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic,
                ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult, 
                proxy, usuario, senha, licenca);

            // No XML or no protocol number means failure; dProt is cleared, while cStat and
            // msgResult keep the library's values.
            if (xmlEvInformarPagt == "" || nProt == "")
            {
                dProt = "";
                return "";
            }

            // Validation already demanded a non-empty path, so this block always runs once
            // reached.
            if (pathXMLRetEvento != "")
            {
                if (!ManipulaArquivos.GravarArquivo(out msgResulGravacao, xmlEvInformarPagt, pathXMLRetEvento))
                {
                    // The XML is still returned; the write failure is reported only here and in
                    // msgResulGravacao.
                    cStatGravacao = -1;
                }
            }

            return xmlEvInformarPagt;
        }

        #region 1.Validar parametros de configuração para NFeInformarPagtoEv
        /// <summary>
        /// Returns true on the first failing check, with NOME_FUNCAO prefixed to msgResultado. The
        /// key is checked by length only, and the environment must be 1 or 2. The path must end in
        /// .XML in any case and name an existing directory, which rules out a bare file name.
        /// </summary>
        private bool ValidaInformarPagtoEv(ref string msgResultado, string NOME_FUNCAO,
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
    }
}
