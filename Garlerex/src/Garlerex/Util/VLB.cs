namespace Garlerex.Util
{
    class VLB
    {
        /// <summary>
        /// Tipo de ambiente (tpAmb) dos serviços da SEFAZ.
        /// </summary>
        internal enum TipoAmbiente
        {
            VLB_TPAMB_PRODUCAO = 1,
            VLB_TPAMB_HOMOLOGACAO = 2
        }
    }
}
