/*
 * Clears the message, trims the certificate name and returns the status from
 * CTe_Util.Util.PegaNomeCertificado, which may write a name back through the ref parameter.
 */
using System;

namespace Garlerex.Servicos.CTe
{
    internal class PegarNomeCertificado
    {
        private CTe_Util.Util cte = new CTe_Util.Util();

        internal Int32 CTePegarNomeCertificado(ref string nomeCertificado, out string mensagem)
        {
            mensagem = "";

            nomeCertificado = nomeCertificado.Trim();

            return cte.PegaNomeCertificado(ref nomeCertificado, ref mensagem);
        }
    }
}
