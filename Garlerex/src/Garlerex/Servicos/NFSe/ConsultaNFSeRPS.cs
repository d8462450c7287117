/*
 * Looks up an NFS-e by its RPS number, series and type, takes the request XML from a batch file
 * and saves the service response to an output file. Inputs are normalised and a certificate name
 * is filled in when blank. The licence is validated except for one municipality. The environment,
 * the input file and the output directory are then checked before the file is read and
 * NFSe_Util.Util.ConsultaNFSeRPS is called. Only a 5000 status writes the response and returns
 * true.
 */
namespace Garlerex.Servicos.NFSe
{
    using System;
    using System.IO;
    using Util;

    internal class ConsultaNFSeRPS
    {
        private NFSe_Util.Util NFSe = new NFSe_Util.Util();

        internal bool ConsultarNFSeRPS(string cdMunPrestador, string certificado, int tpAmbiente, string versao, ref string xmlEnvio, string arquivoLote, string arquivoSaida, out int cStat, out string msgResultado, out string xmlRetorno, string CNPJPrestador, string IMPrestador, string nrRPS, string serieRPS, string tpRPS, out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca)
        {
            xmlRetorno = "";
            msgResultado = "";
            listaMensagemRetorno = "";
            cStat = 0;

            // trata dados de entrada            
            certificado = certificado.Trim();
            versao = versao.Trim();
            CNPJPrestador = TrataDados.RetornaApenasNumeros(CNPJPrestador);
            IMPrestador = IMPrestador.Trim();
            cdMunPrestador = cdMunPrestador.Trim();            
            arquivoLote = arquivoLote.Trim();
            arquivoSaida = arquivoSaida.Trim();            
            int tpAmbienteAux = tpAmbiente;
            string cdMunPrestadorAux = cdMunPrestador;  


            // A status above 5402 from PegaNomeCertificado ends the call with that status and
            // message.
            if (string.IsNullOrWhiteSpace(certificado))
            {
                cStat = this.NFSe.PegaNomeCertificado(ref certificado, out msgResultado);
                if (cStat > 5402)
                { return false; }
            }

            //licença validada como ambiente 1 para estes municípios
            if (cdMunPrestador == "3102605" || cdMunPrestador == "2222222")
                tpAmbienteAux = 1;

            //município dispensado da validação de licença
            if (cdMunPrestador != "3522604")
            {
                if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbienteAux, ValidaLicenca.Produto.NFSeLibrary, out msgResultado, out cStat, false, CNPJPrestador))
                {
                    msgResultado = "NFSeConsultaNFSeRPS: " + msgResultado;
                    return false;
                }
            }

            // ValidaConsultarLoteRPS returns true on failure; its checks run in the order
            // environment, input file, output directory, so only the first problem is reported.
            if (this.ValidaConsultarLoteRPS("NFSeConsultaNFSeRPS:", tpAmbiente, arquivoLote, arquivoSaida, ref msgResultado))
            {
                return false;
            }
            else
            {
                // The caller's xmlEnvio is replaced by the file content before the call, and the
                // service can change it again through ref.
                xmlEnvio = File.ReadAllText(arquivoLote);

                if (cdMunPrestador == "3102605") //consulta feita pelo código 2222222
                    cdMunPrestadorAux = "2222222";

                xmlRetorno = NFSe.ConsultaNFSeRPS(cdMunPrestadorAux, certificado, tpAmbiente, versao, ref xmlEnvio, out cStat, out msgResultado, CNPJPrestador, IMPrestador, nrRPS,
                    serieRPS, tpRPS, out listaMensagemRetorno, proxy, usuario, senha, licenca);

                // On failure the service message gets the "Falha na consulta: " prefix and nothing
                // is written; on 5000 File.WriteAllText creates or overwrites arquivoSaida.
                if (cStat != 5000)
                {
                    msgResultado = "Falha na consulta: " + msgResultado;
                    return false;
                }
                else
                { File.WriteAllText(arquivoSaida, xmlRetorno); return true; }
            }
        }

        private bool ValidaConsultarLoteRPS(string NOME_FUNCAO, int tpAmbiente, string arquivoLote, string arquivoSaida, ref string msgResultado)
        {
            if ((tpAmbiente != 1) && (tpAmbiente != 2))
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                return true;
            }
            else if (String.IsNullOrEmpty(arquivoLote) || !File.Exists(arquivoLote))
            {
                msgResultado = NOME_FUNCAO + " Arquivo " + arquivoLote + " não localizado!";
                return true;
            }
            else if (String.IsNullOrEmpty(arquivoSaida) || !Directory.Exists(Path.GetDirectoryName(arquivoSaida)))
            {
                msgResultado = NOME_FUNCAO + " Diretório informado no camínho " + arquivoSaida + " não foi localizado!";
                return true;
            }
            else
            { return false; }
        }
    }
}
