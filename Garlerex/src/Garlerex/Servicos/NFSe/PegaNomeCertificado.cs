/*
 * Trims a certificate name and lets NFSe_Util resolve or check it, returning the library's status
 * code.
 */
using NFSe_Util;

namespace Garlerex.Servicos.NFSe
{
    class PegaNomeCertificado
    {
        NFSe_Util.Util NFSe = new NFSe_Util.Util();

        internal int PegarNomeCertificado(ref string nomeCertificado, out string msgResultado)
        {
            nomeCertificado = nomeCertificado.Trim();
            return NFSe.PegaNomeCertificado(ref nomeCertificado, out msgResultado); 
        }
    }
}
