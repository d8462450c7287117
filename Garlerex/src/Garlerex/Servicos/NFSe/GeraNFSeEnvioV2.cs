/*
 * Issues NFS-e from an XML file. It trims the inputs, picks a certificate from the store if none
 * is named, and checks the input and response paths. It then reads the input file and submits it
 * through NFSe_Util.Util. When the status comes back as 5000, the returned XML is also written to
 * the response path. Early exits return an empty string with cStat and msgResultado set; once the
 * call is made, its XML is returned whatever the status.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Garlerex.Util;
using NFSe_Util;

namespace Garlerex.Servicos.NFSe
{
    class GeraNFSeEnvioV2
    {
        internal string GerarNFSeEnvioV2(string cdMunic, string certificado, int tpAmb, string versao, string arquivoEntrada,
                                      string arquivoResposta, out int cStat, out string msgResultado, out string listaNFSe,
                                      out string listaMensagemAlertaRetorno, out string listaMensagemRetorno,
                                      out string SoapMsgTx, out string SoapMsgRx,
                                      string proxy, string usuario, string senha, string licenca)
        {
            cStat = 0;
            msgResultado = "";
            listaNFSe = "";
            listaMensagemAlertaRetorno = "";
            listaMensagemRetorno = "";
            SoapMsgRx = "";
            SoapMsgTx = "";

            // Trim is called on these, so none of them may be null.
            cdMunic = cdMunic.Trim();
            certificado = certificado.Trim();
            versao = versao.Trim();
            arquivoEntrada = arquivoEntrada.Trim();
            arquivoResposta = arquivoResposta.Trim();

            if (string.IsNullOrEmpty(certificado))
            {
                    // The certificate lookup runs before the path checks, so a store failure is
                    // reported even when the paths are also wrong.
                    X509Certificate2 x509Cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store( out msgResultado, out cStat, ref certificado);

                // A status of -1 ends the call; otherwise the certificate's subject becomes the
                // identifier passed on.
                if (cStat == -1) return "";

                certificado = x509Cert.Subject;
            }
            bool vErroEntrada = ValidaGerarNFSeEnvioV2(arquivoEntrada, arquivoResposta, ref msgResultado, "NFSeGeraNFSe_V2: ");
            if (vErroEntrada)
            {
                cStat = Status.EXCEPTION_VALIDACAO;
                return "";
            }
            string xmlEnvio = File.ReadAllText(arquivoEntrada);
            
            NFSe_Util.Util NFSe = new NFSe_Util.Util();
            string xmlRetorno = NFSe.GerarNFSeEnvio_v2(cdMunic, certificado, tpAmb, versao, ref xmlEnvio, out cStat, out msgResultado,
                                                       out listaNFSe, out listaMensagemRetorno, out listaMensagemAlertaRetorno,
                                                       out SoapMsgTx, out SoapMsgRx,
                                                       proxy, usuario, senha, licenca);
            if (cStat == 5000)
            {
                // A failed write replaces msgResultado with the write message but leaves cStat at
                // 5000, and the XML is still returned.
                bool gravouOK = ManipulaArquivos.GravarArquivo(out string msgGravacao, xmlRetorno, arquivoResposta);
                if (!gravouOK)
                {
                    msgResultado = msgGravacao;
                }
            }

            return xmlRetorno;
        }

        /// <summary>
        /// Returns true on the first failed check, with msgResultado set; the order is input path,
        /// its existence, response path, response directory, then distinct paths.
        /// </summary>
        private bool ValidaGerarNFSeEnvioV2(string arquivoEntrada, string arquivoResposta, ref string msgResultado, string nomeFunção)
        {
            if (string.IsNullOrEmpty(arquivoEntrada))
            {
                msgResultado = nomeFunção + "Erro: o caminho do arquivo de entrada é obrigatório. Verifique a chamada da função.";
                return true;
            }
            if (!File.Exists(arquivoEntrada))
            {
                msgResultado = nomeFunção + "Erro: o arquivo de entrada, " + arquivoEntrada + ", não foi localizado. Verifique se o caminho é válido!";
                return true;
            }
            if (string.IsNullOrEmpty(arquivoResposta))
            {
                msgResultado = nomeFunção + "Erro: é obrigatório informar o caminho do arquivo de resposta.";
                return true;
            }
            // A bare file name gives an empty directory, which Directory.Exists rejects, so the
            // response path must include a directory.
            string dirRetorno = Path.GetDirectoryName(arquivoResposta);
            if (!Directory.Exists(dirRetorno))
            {
                msgResultado = "Erro: o caminho, " + arquivoResposta + ", informado é inválido. Verifique o caminho informado!";
                return true;
            }
            // The path strings are compared ignoring case; for example, nota.xml and NOTA.XML
            // count as the same.
            if (object.Equals(arquivoEntrada.ToLower(), arquivoResposta.ToLower()))
            {
                msgResultado = nomeFunção + "Erro: o caminho do arquivo de entreda não pode ser o mesmo do arquivo de resposta. Verifique a chamada da função.";
                return true;
            }
            return false;
        }
    }
}
