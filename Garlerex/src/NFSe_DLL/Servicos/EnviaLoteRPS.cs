/*
 * Sends an RPS batch file through the shared nfse Util instance. Before sending, it resolves the
 * certificate name, checks the licence and validates both file paths. The input XML text is read
 * and handed by reference to nfse.EnviaLoteRPS. Only when that call reports 5000 is the returned
 * string written to arquivoResposta and returned. Every other outcome returns an empty string,
 * with the reason in msgResultado.
 */
using System;
using System.IO;
using Garlerex.Util;

namespace NFSe_DLL.Servicos
{
    class EnviaLoteRPS
    {


        internal string EnviaLoteRPSAssinc(string cdMunicipio, string certificado, int tpAmbiente, string versao,
            string arquivoEntrada, string arquivoResposta, out int cdResultado, out string msgResultado, string CNPJPrestador, out string nrLote, out string dtRecebimento,
            out string protocolo, out string listaMensagemRetorno, string proxy, string usuario, string senha, string licencaDll)
        {
            // Out values are cleared first, so an early return hands back empty strings unless the
            // failing step already set them.
            cdResultado = 0;
            dtRecebimento = "";
            listaMensagemRetorno = "";
            msgResultado = "";
            nrLote = "";
            protocolo = "";


            int iTpAmbiente = tpAmbiente;
            // Trim is called on these arguments, so none of them may be null.
            arquivoEntrada = arquivoEntrada.Trim();
            licencaDll = licencaDll.Trim();
            certificado = certificado.Trim();

            // Pega nome certificado
            if (String.IsNullOrEmpty(certificado))
            {
                // An empty certificate name is filled in by nfse. Only a status of 5401 or 5402
                // lets the send continue; anything else returns with that step's message.
                int cstat = nfse.PegaNomeCertificado(ref certificado, out msgResultado);
                if (cstat < 5401 || cstat > 5402)
                {
                    return "";
                }
            }

            // For the listed municipality codes only the licence check sees ambient 1; the send
            // below still passes the caller's tpAmbiente.
            if ((cdMunicipio == "3102605") || (cdMunicipio == "3522604") || (cdMunicipio == "3530706") || (cdMunicipio == "2222222")) //Governador Valadares Parecis CONOESTE(3530706) pelo LabNFSe
                iTpAmbiente = 1;

            //valida licença
            if (!ValidaLicenca.ValidarLicenca(licencaDll, iTpAmbiente, ValidaLicenca.Produto.NFSeLibrary, out msgResultado, out cdResultado, true, CNPJPrestador))
            {
                msgResultado = "NFSeEnviaLoteRPS:  " + msgResultado;
                return "";
            }

            // ValidaRPS returns true on error and has already written msgResultado, so the method
            // only has to return.
            bool boErro = ValidaRPS("NFSeEnviaLoteRPS: ", arquivoEntrada, arquivoResposta, ref msgResultado);
            if (boErro)
            {
                return "";
            }

            string msgDados = System.IO.File.ReadAllText(arquivoEntrada);

            // msgDados is passed by reference, so nfse may replace the text read from the file.
            string str = nfse.EnviaLoteRPS(cdMunicipio, certificado, tpAmbiente, versao, ref msgDados, out cdResultado, out msgResultado, CNPJPrestador,
            out nrLote, out dtRecebimento, out protocolo, out listaMensagemRetorno, proxy, usuario, senha, licencaDll);

            if (cdResultado != 5000)
            {
                return "";
            }
            else
            {
                System.IO.File.WriteAllText(arquivoResposta, str);
                return str;
            }
        }

        /// <summary>
        /// Checks run in order and the first failure wins: input path given, input file exists,
        /// response path given, response folder exists, and the two paths differ ignoring case. For
        /// example, "C:\Lote.xml" and "c:\lote.XML" count as the same file and are rejected.
        /// </summary>
        private bool ValidaRPS(string NOME_FUNCAO, string arquivoEntrada, string arquivoResposta, ref string msgResultado)
        {
            if (String.IsNullOrEmpty(arquivoEntrada))
            {
                msgResultado = "Erro: o caminho do arquivo de entrada é obrigatório. Verifique a chamada da função.";
                return (true);
            }
            if (!System.IO.File.Exists(arquivoEntrada))
            {
                msgResultado = "Erro: o arquivo de entrada, " + arquivoEntrada + ", não foi localizado. Verifique se o caminho é válido!";
                return (true);
            }

            if (String.IsNullOrEmpty(arquivoResposta))
            {
                msgResultado = "Erro: é obrigatório informar o caminho do arquivo de resposta.";
                return (true);
            }

            if (!Directory.Exists(Path.GetDirectoryName(arquivoResposta)))
            {
                msgResultado = "Erro: o caminho, " + arquivoResposta + ", informado é inválido. Verifique o caminho informado!";
                return (true);
            }

            if (Object.Equals(arquivoEntrada.ToLower(), arquivoResposta.ToLower()))
            {
                msgResultado = "Erro: o caminho do arquivo de entreda não pode ser o mesmo do arquivo de resposta. Verifique a chamada da função.";
                return (true);
            }

            return (false);
        }


        /// <summary>
        /// One Util instance per object serves both the certificate lookup and the send.
        /// </summary>
        NFSe_Util.Util nfse = new NFSe_Util.Util();

    }
}
