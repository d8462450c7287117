namespace Garlerex.Util
{
    /// <summary>
    /// Constantes de ambiente (tpAmb) e o código de retorno das validações de parâmetros.
    /// </summary>
    static class Status
    {
        internal const int PRODUCAO = 1;
        internal const int HOMOLOGACAO = 2;
        internal const int EXCEPTION_VALIDACAO = (int)ErrosMessagens.CodigoErros.ErroParametroInvalido;
    }
}
