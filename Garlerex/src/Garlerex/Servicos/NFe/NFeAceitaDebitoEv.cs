/*
 * Sends an accept-or-reject answer for a debit tied to an NF-e key, and saves the reply XML to
 * disk. NFeAceitarDebitoEv trims its inputs and clears every output. It then runs
 * ValidaAceitarDebito, checks the licence, fills in a certificate name when none was given, calls
 * the Util event method and writes the reply to pathXMLRetEvento. Any failure stops the chain and
 * returns an empty string, with the reason in msgResult. tpAmbcStatGravacao goes in as the
 * environment code and comes out as the save status.
 */
namespace Garlerex.Servicos.NFe
{
    using Garlerex.Util;
    using NFe_Util_2G;
    using System;
    using System.IO;

    internal class NFeAceitaDebitoEv
    {
        /// <summary>
        /// Every call on this object goes through this one Util instance.
        /// </summary>
        private Util nfe = new Util();

        /// <summary>
        /// Returns the reply XML only when the service answered with a protocol number, and ""
        /// otherwise. A null in any of the trimmed string parameters throws NullReferenceException
        /// before any check runs.
        /// </summary>
        internal string NFeAceitarDebitoEv(string siglaWS, ref int tpAmbcStatGravacao, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string indAceitacao, string pathXMLRetEvento, out string msgResulGravacao, out string nProt, out string dProt, out string msgDados, out string msgRetWS, out int cStat, out string msgResult, string proxy, string usuario, string senha, string licenca)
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
            // Each out is set before the first return because C# requires an out to be assigned on
            // every path. msgResult must also be assigned before it can be passed by ref to the
            // validator.
            nProt = "";
            dProt = "";
            msgDados = "";
            msgRetWS = "";
            msgResult = "";
            msgResulGravacao = "";
            cStat = 0;
            string str = "";
            // The validator returns true when it rejects the input, so true means stop. Because it
            // runs first, bad input never reaches the licence step.
            if (this.ValidaAceitarDebito(ref msgResult, "NFeAceitarDebitoEv:", siglaWS, versao, chaveNFe, tpAmbcStatGravacao, pathXMLRetEvento, indAceitacao))
            {
                return "";
            }
            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbcStatGravacao, ValidaLicenca.Produto.NFeLibrary, out msgResult, out cStat, true, CNPJCPFAutor))
            {
                msgResult = "NFeAceitarDebitoEv: " + msgResult;
                return "";
            }
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // This runs only when no certificate name was given. A cStat of -1 from the lookup
                // ends the call; otherwise the found certificate's Subject becomes the name sent
                // to the service.
                var certificado = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResult, out cStat, nomeCertificado);
                if (cStat == -1)
                    return "";
                else
                    nomeCertificado = certificado.Subject;
            }
            // nProt, dProt, msgDados, msgRetWS, cStat and msgResult go by ref, so the Util method
            // can overwrite the values set above.
            str = this.nfe.ev211128_aceiteDebito(siglaWS, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, indAceitacao, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult, proxy, usuario, senha, licenca);
            // From here the variable holds the save status: 0 means saved or not attempted, and -1
            // means the write failed. It no longer holds the environment 1 or 2.
            tpAmbcStatGravacao = 0;
            // A reply without nProt counts as failure even if XML came back. dProt is cleared so
            // the caller never sees a date without its protocol.
            if ((str == "") || (nProt == ""))
            {
                dProt = "";
                return "";
            }
            if (pathXMLRetEvento != "")
            {
                // A failed write still returns the reply XML; only tpAmbcStatGravacao and
                // msgResulGravacao report the failure.
                if (!ManipulaArquivos.GravarArquivo(out msgResulGravacao, str, pathXMLRetEvento))
                {
                    tpAmbcStatGravacao = -1;
                }
            }
            return str;
        }

        /// <summary>
        /// Each check writes one message prefixed with NOME_FUNCAO and returns true at the first
        /// failure. False means every check passed.
        /// </summary>
        private bool ValidaAceitarDebito(ref string msgResultado, string NOME_FUNCAO, string siglaWS, string versao, string chaveNFe, int tipoAmbiente, string pathXMLRetEvento, string indAceitacao)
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
            // The length is taken after the caller's trim, so surrounding spaces do not count. A
            // 43- or 45-character key fails.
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

            // The extension test ignores case: "ret.xml" and "RET.XML" pass, while "ret.xml.bak"
            // fails.
            if (string.IsNullOrEmpty(pathXMLRetEvento) || !pathXMLRetEvento.ToUpper().EndsWith(".XML"))
            {
                msgResultado = $"{NOME_FUNCAO} local onde o arquivo XML será salvo não foi informado ou não é válido.";
                return true;
            }

            // A bare file name such as "ret.xml" gives an empty directory name, which
            // Directory.Exists reports as missing. The path therefore needs a folder part.
            if (!Directory.Exists(Path.GetDirectoryName(pathXMLRetEvento)))
            {
                msgResultado = $"{NOME_FUNCAO} o diretório '{Path.GetDirectoryName(pathXMLRetEvento)}' informado não foi localizado.";
                return true;
            }

            // Compared as text with no trim, so only exactly "0" or "1" passes; " 1" or "01" is
            // rejected.
            if ((indAceitacao != "0") && (indAceitacao != "1"))
            {
                msgResultado = $"{NOME_FUNCAO} o indicador de concordância não é válida. Informe 0-Não aceite ou 1-Aceite.";
                return true;
            }

            return false;
        }


    }
}
