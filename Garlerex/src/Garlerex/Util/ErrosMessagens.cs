/*
 * Holds the numeric status codes that the utilities return through their cStat outputs, such as
 * XML validation and certificate lookup failures.
 */
namespace Garlerex.Util
{
    class ErrosMessagens
    {
        #region EnumCodigoRetWebService
        /// <summary>
        /// Web service outcomes for an RPS: negative values mark the stage where it failed,
        /// positive values mark success.
        /// </summary>
        public enum CodigoRetWebService
        {
            RPSNaoRecebido = -1001,
            RPSNaoProcessado = -1002,
            RPSProcessadoComErro = -1003,

            RPSProcessadoComSucesso = 1000,
            RequisicaoProcessadaPeloWS = 1001
        }
        #endregion

        #region EnumCodigoErros
        /// <summary>
        /// Zero is success and every error is negative, with -9999 for anything unclassified.
        /// </summary>
        public enum CodigoErros
        {
            Sucesso = 0,
            ErroBucandoCertificadoDigital = -1,
            ErroSalvandoArquivo = -2,
            ErroCarregandoArqXML = -3,
            ErroValidandoXML = -4,
            ErroParametroInvalido = -5,
            ErroWebServiceNaoRespondeu = -6,
            ErroProcessandoSolicitacao = -7,
            ErroMunicipioNaoSuportado = -8,
            ErroArquivoNaoSalvo = -9,
            ErroCancelamento = -10,
            ErroTratarRetorno = -11,
            ErroVersaoNaoSuportada = -12,
            ErroDesconhecido = -9999
        }
        #endregion
    }
}
