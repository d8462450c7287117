/*
 * Cancels an issued NFS-e through NFSe_Util.Util.CancelaNFSe after normalising the inputs and
 * running three gates in order: certificate lookup in the store, licence validation for the
 * provider's CNPJ, then the environment and municipality check. A failed gate returns an empty
 * string with the reason in msgResultado. On success, the service's return string and out values
 * are passed straight back. Two municipality codes get special handling for the licence
 * environment and for the code sent to the service.
 */
namespace Garlerex.Servicos.NFSe
{
    using Garlerex.Util;

    internal class CancelaNFSe
    {      
        internal string CancelarNFSe(string cdMunicipio, string certificado, int tpAmbiente, string versao, out string msgDados, out int cStat, out string msgResultado, 
            string CNPJPrestador, string IMPrestador, string nrNFSe, string cdMunicipioDSF, string cdCancelamento, string motivoCancelamento, out string sucesso, out string dtHoraCancelamento, 
            out string listaMensagemRetorno, string proxy, string usuario, string senha, string cdLicenca)
        {
            cStat = 0;
            msgDados = "";
            msgResultado = "";
            sucesso = "";
            dtHoraCancelamento = "";
            listaMensagemRetorno = "";

            // trata dados de entrada            
            certificado = certificado.Trim();
            versao = versao.Trim();
            // Only the digits of the CNPJ are kept, so "12.345.678/0001-90" reaches licence
            // validation and the service as "12345678000190".
            CNPJPrestador = TrataDados.RetornaApenasNumeros(CNPJPrestador);
            IMPrestador = IMPrestador.Trim();
            nrNFSe = nrNFSe.Trim();
            cdMunicipioDSF = cdMunicipioDSF.Trim();
            cdCancelamento = cdCancelamento.Trim();
            motivoCancelamento = motivoCancelamento.Trim();            
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            cdLicenca = cdLicenca.Trim();
            cdMunicipio = cdMunicipio.Trim();            
            cdMunicipioDSF = cdMunicipioDSF.Trim();     
            string cdMunicipioAux = cdMunicipio; 
            // tpAmbienteAux feeds only the licence check; ValidaCancelarNFSe and the service call
            // still receive the caller's tpAmbiente.
            int tpAmbienteAux = tpAmbiente;


            if (string.IsNullOrEmpty(cdMunicipioDSF))
            {
                cdMunicipioDSF = cdMunicipio;
            }

            // The store lookup returns null on failure. The service call receives the name passed in
            // (ARQUIVO|... included), or the Subject of the certificate chosen when none was given.
            var cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cStat, ref certificado);
            if (cert == null)
            {
                msgResultado = "NFSeCancelarNFSe:" + msgResultado;
                return "";
            }

            //licença validada como ambiente 1 para estes municípios
            if (cdMunicipio == "3102605" || cdMunicipio == "2222222")
                tpAmbienteAux = 1;

            // The licence check runs before ValidaCancelarNFSe, so an invalid licence is reported
            // even when tpAmbiente or cdMunicipio is also wrong.
            if (!ValidaLicenca.ValidarLicenca(cdLicenca, tpAmbienteAux, ValidaLicenca.Produto.NFSeLibrary, out msgResultado, out cStat, false, CNPJPrestador))
            {
                msgResultado = "NFSeCancelarNFSe: " + msgResultado;
                return "";
            }
            else if (this.ValidaCancelarNFSe("NFSeCancelarNFSe:", tpAmbiente, cdMunicipio, ref msgResultado))
            {
                return "";
            }
            else
            {
                if (cdMunicipio == "3102605") //cancelamento feito pelo código 2222222
                    cdMunicipioAux = "2222222";

                NFSe_Util.Util nfse = new NFSe_Util.Util();
                // cdMunicipioAux goes first as the municipality the request is sent under, while
                // the caller's trimmed cdMunicipio fills the later municipality argument; msgDados
                // is passed by ref for the service to fill.
                return nfse.CancelaNFSe(cdMunicipioAux, certificado, tpAmbiente, versao, ref msgDados, out cStat, out msgResultado, 
                    CNPJPrestador, IMPrestador, nrNFSe, cdMunicipio, cdCancelamento, motivoCancelamento, out sucesso, out dtHoraCancelamento, out listaMensagemRetorno, proxy, usuario, senha, cdLicenca);
            }
        }

        /// <summary>
        /// Returns true when a check fails and writes the message with NOME_FUNCAO as prefix;
        /// tpAmbiente must be 1 or 2, and cdMunicipio must not be empty.
        /// </summary>
        private bool ValidaCancelarNFSe(string NOME_FUNCAO, int tpAmbiente, string cdMunicipio, ref string msgResultado)
        {
            if ((tpAmbiente != 1) && (tpAmbiente != 2))
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                return true;
            }
            else if (string.IsNullOrEmpty(cdMunicipio))
            {
                msgResultado = NOME_FUNCAO + " o código do município não foi informado.";
                return true;
            }
            else
            { return false; }
        }
    }


}
