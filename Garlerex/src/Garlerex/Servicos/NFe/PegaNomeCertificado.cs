/*
 * Clears the message, trims the certificate name and returns the status of
 * NFe_Util_2G.Util.PegaNomeCertificado; the name may come back filled through ref.
 */
using Garlerex.Util;

using System;

namespace Garlerex.Servicos.NFe
{
    internal class PegaNomeCertificado
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        internal Int32 PegarNomeCertificado(ref string nomeCertificado, out string msgResultado)
        {
            msgResultado = "";

            nomeCertificado = nomeCertificado.Trim();

            return nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
        }
    }
}
