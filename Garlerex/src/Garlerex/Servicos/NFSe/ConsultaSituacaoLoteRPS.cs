/*
 * Queries the processing state of an RPS lot and passes back the lot number, situation and return
 * messages. It clears all outputs, checks the environment and that the lot file exists, and finds
 * a certificate if none is named. Then it checks the licence and sends the file's contents through
 * NFSe_Util.Util. It returns true only when the final status is 5000; every early exit returns
 * false, with msgResultado and, where set, cStat explaining why.
 */
using System;
using System.IO;
using Garlerex.Util;
using NFSe_Util;

namespace Garlerex.Servicos.NFSe
{
    class ConsultaSituacaoLoteRPS
    {
        NFSe_Util.Util NFSe = new NFSe_Util.Util();

        internal bool ConsultarSituacaoLoteRPS(string cdMunicipio, string certificado, int tpAmbiente, string versao, out string xmlEnvio, string arquivoLote,
                                           out string xmlRetorno, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador,
                                           string protocolo, out string nrLote, out string situacao, out string listaMensagemRetorno,
                                           string proxy, string usuario, string senha, string licenca)
        {
            // Outputs are cleared first so every early return leaves them defined.
            xmlRetorno = "";
            msgResultado = "";
            listaMensagemRetorno = "";
            nrLote = "";
            situacao = "";
            xmlEnvio = "";
            cStat = 0;

            // Trim is called on these inputs, so none of them may be null.
            certificado = certificado.Trim();
            versao = versao.Trim();
            CNPJPrestador = TrataDados.RetornaApenasNumeros(CNPJPrestador);
            IMPrestador = IMPrestador.Trim();
            protocolo = protocolo.Trim();
            arquivoLote = arquivoLote.Trim();
            // vTipoAmbiente may be forced to production for the licence check, and sMunicipio may
            // be remapped for the request. tpAmbiente and cdMunicipio keep the caller's values.
            int vTipoAmbiente = tpAmbiente;
            string sMunicipio = cdMunicipio;

            if (ValidaConsultarSituacaoLoteRPS("NFSeConsultaSituacaoLoteRPS:", tpAmbiente, arquivoLote, ref msgResultado))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(certificado))
            {
                cStat = NFSe.PegaNomeCertificado(ref certificado, out msgResultado);
                if (cStat > 5402)
                {
                    return false;
                }
            }
            // For these two codes the licence is checked as production whatever tpAmbiente says;
            // the query below still receives tpAmbiente.
            if (cdMunicipio == "3102605" || cdMunicipio == "2222222") vTipoAmbiente = Status.PRODUCAO;

            if (!ValidaLicenca.ValidarLicenca(licenca, vTipoAmbiente, ValidaLicenca.Produto.NFSeLibrary, out msgResultado, out cStat, false, CNPJPrestador))
            {
                msgResultado = "NFSeConsultaSituacaoLoteRPS: " + msgResultado;
                return false;
            }

            xmlEnvio = System.IO.File.ReadAllText(arquivoLote);
            // Code 3102605 is sent to the service as 2222222, while the check above still compared
            // the caller's code.
            if (cdMunicipio == "3102605") sMunicipio = "2222222";
            // xmlEnvio goes by ref, so the caller gets back whatever this call leaves in it.
            xmlRetorno = NFSe.ConsultaSituacaoLoteRPS(sMunicipio, certificado, tpAmbiente, versao, ref xmlEnvio,
                                           out cStat, out msgResultado, CNPJPrestador, IMPrestador, protocolo, out nrLote,
                                           out situacao, out listaMensagemRetorno, proxy, usuario, senha, licenca);

            if (cStat != 5000)
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Returns true on the first failed check, with msgResultado set. The environment is
        /// checked first, then that the lot path is non-empty and names an existing file.
        /// </summary>
        private bool ValidaConsultarSituacaoLoteRPS(string NOME_FUNCAO, int tpAmbiente, string arquivoLote, ref string msgResultado)
        {
            if (tpAmbiente != Status.PRODUCAO && tpAmbiente != Status.HOMOLOGACAO)
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                return true;
            }
            if (string.IsNullOrEmpty(arquivoLote) || !File.Exists(arquivoLote))
            {
                msgResultado = NOME_FUNCAO + " Arquivo " + arquivoLote + " não localizado!";
                return true;
            }
            return false;
        }
    }
}
