/*
 * Queries the processing status of a submitted RPS batch by its protocol, through the
 * NFSe_Util.Util instance held in the NFSe field. It fills in a blank certificate name, validates
 * the licence and checks the environment code before calling ConsultaLoteRPS. It returns true only
 * when the service reports status 5000. The response XML, the messages and the request XML (by
 * ref) come back through the parameters.
 */
namespace Garlerex.Servicos.NFSe
{
    using Garlerex.Util;

    internal class ConsultaLoteRPS
    {
        internal bool ConsultarLoteRPS(string cdMunicipio, string certificado, int tpAmbiente, string versao, ref string XMLEnvio, out string xmlRetorno, out int cStat, out string msgResultado,
            string CNPJPrestador, string IMPrestador, string Protocolo, out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca)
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
            Protocolo = Protocolo.Trim();

            licenca = licenca.Trim();
            int tpAmbienteAux = tpAmbiente;
            string cdMunicipioAux = cdMunicipio;

            // A blank or whitespace-only name is replaced by one from PegaNomeCertificado; a
            // status above 5402 from that call stops the query, keeping that status and message.
            if (string.IsNullOrWhiteSpace(certificado))
            {
                cStat = this.NFSe.PegaNomeCertificado(ref certificado, out msgResultado);
                if (cStat > 5402)
                { return false; }
            }

            //licença validada como ambiente 1 para estes municípios
            if (cdMunicipio == "3102605" || cdMunicipio == "2222222")
                tpAmbienteAux = 1;

            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbienteAux, ValidaLicenca.Produto.NFSeLibrary, out msgResultado, out cStat, false, CNPJPrestador))
            {
                msgResultado = "NFSeConsultaLoteRPS: " + msgResultado;
                return false;
            }
            else if (this.ValidaConsultarLoteRPS("NFSeConsultaLoteRPS:", tpAmbiente, ref msgResultado))
            {
                return false;
            }
            else
            {
                if (cdMunicipio == "3102605") //consulta feita pelo código 2222222
                    cdMunicipioAux = "2222222";

                listaMensagemRetorno = "";
                xmlRetorno = this.NFSe.ConsultaLoteRPS(cdMunicipioAux, certificado, tpAmbiente, versao, ref XMLEnvio, out cStat, out msgResultado,
                    CNPJPrestador, IMPrestador, Protocolo, out listaMensagemRetorno, proxy, usuario, senha, licenca);

                if (cStat != 5000)
                { return false; }
                else
                { return true; }
            }
        }

        private bool ValidaConsultarLoteRPS(string NOME_FUNCAO, int tpAmbiente, ref string msgResultado)
        {
            if ((tpAmbiente != 1) && (tpAmbiente != 2))
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                return true;
            }
            else
            { return false; }
        }

        /// <summary>
        /// One Util instance per ConsultaLoteRPS object, shared by the certificate-name lookup and
        /// the service call.
        /// </summary>
        private NFSe_Util.Util NFSe = new NFSe_Util.Util();
    }
}
