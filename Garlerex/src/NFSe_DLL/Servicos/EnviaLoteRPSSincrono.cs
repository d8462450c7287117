/*
 * Sends an RPS batch synchronously. After trimming inputs, resolving the certificate name,
 * checking the licence and validating the file paths, it reads the input XML into the caller's
 * msgDados. That text is passed by reference to nfse.EnviaLoteRPSSincrono_v2, which fills every
 * out value, including the sent and received SOAP texts. When that call reports 5000, the returned
 * string is written to arquivoResposta and returned; otherwise an empty string comes back.
 */
using System;
using System.IO;
using Garlerex.Util;

namespace NFSe_DLL.Servicos
{
    class EnviaLoteRPSSincrono
    {


        internal string EnviaLoteRPSSincrono_v2(string cdMunicipio, string certificado, int tipoAmbiente, string versao,
            string arquivoEntrada, string arquivoResposta, ref string msgDados, out int cdResultado, out string msgResultado, string CNPJPrestador,
            out string nrLote, out string dtRecebimento, out string protocolo, out string listaNFSe, out string listaMensagemRetorno,
            out string listaMsgAlertaRetorno, out string listaMensagemRetornoLote,
            out string soapMsgTx, out string soapMsgRx, string proxy, string usuario, string senha, string licencaDll)
        {
            cdResultado = 0;
            dtRecebimento = "";
            listaNFSe = "";
            listaMensagemRetorno = "";
            listaMsgAlertaRetorno = "";
            listaMensagemRetornoLote = "";
            msgResultado = "";
            nrLote = "";
            protocolo = "";
            soapMsgTx = "";
            soapMsgRx = "";

            // Every one of these string arguments is trimmed, so none of them may be null.
            arquivoEntrada = arquivoEntrada.Trim();
            arquivoResposta = arquivoResposta.Trim();
            certificado = certificado.Trim();
            licencaDll = licencaDll.Trim();
            proxy = proxy.Trim();
            senha = senha.Trim();
            usuario = usuario.Trim();
            versao = versao.Trim();

            // Pega nome certificado
            if (String.IsNullOrEmpty(certificado))
            {
                // An empty certificate name is looked up by nfse. Only status 5401 or 5402
                // continues; any other status returns with its message.
                int cstat = nfse.PegaNomeCertificado(ref certificado, out msgResultado);
                if (cstat < 5401 || cstat > 5402)
                {
                    return "";
                }
            }

            //valida licença
            if (!ValidaLicenca.ValidarLicenca(licencaDll, tipoAmbiente, ValidaLicenca.Produto.NFSeLibrary, out msgResultado, out cdResultado, true, CNPJPrestador))
            {
                msgResultado = "NFSeEnviaLoteRPSSincrono_V2: " + msgResultado;
                return "";
            }

            bool boErro = ValidaRPS("NFSeEnviaLoteRPSSincrono_V2:", arquivoEntrada, arquivoResposta, ref msgResultado);
            if (boErro)
            {
                return "";
            }

            // The caller sees the file text in msgDados, or whatever nfse leaves there after the
            // by-reference call.
            msgDados = System.IO.File.ReadAllText(arquivoEntrada);

            string str = nfse.EnviaLoteRPSSincrono_v2(cdMunicipio, certificado, tipoAmbiente, versao, ref msgDados, out cdResultado, out msgResultado, CNPJPrestador,
            out nrLote, out dtRecebimento, out protocolo, out listaNFSe, out listaMsgAlertaRetorno, out listaMensagemRetorno, out listaMensagemRetornoLote, out soapMsgTx, out soapMsgRx, proxy, usuario, senha, licencaDll);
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
        /// Returns true on the first failed check: input path given, input file exists, response
        /// folder exists, and input and response paths differ ignoring case.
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
        /// A shared Util instance serves both the certificate lookup and the send.
        /// </summary>
        NFSe_Util.Util nfse = new NFSe_Util.Util();

    }
}
