/*
 * Fetches a certificate's details through CTe_Util.Util: every output starts as an empty string,
 * the certificate name is trimmed, and the status code from PegaDadosCertificado is returned
 * unchanged.
 */
using System;

namespace Garlerex.Servicos.CTe
{
    internal class PegarDadosCertificado
    {
        private CTe_Util.Util cte = new CTe_Util.Util();

        internal Int32 CTePegarDadosCertificado(ref string nomeCertificado, out string msgResultado, out string titular, out string CNPJ,
                                                out string nroSerie, out string emissor, out string dtInicioValidade, out string dtFimValidade)
        {
            msgResultado = "";
            titular = "";
            CNPJ = "";
            nroSerie = "";
            emissor = "";
            dtInicioValidade = "";
            dtFimValidade = "";

            // Because the name is a ref parameter, the caller gets back the trimmed text and
            // whatever the library call writes into it.
            nomeCertificado = nomeCertificado.Trim();

            return cte.PegaDadosCertificado(ref nomeCertificado, ref msgResultado, ref titular, ref CNPJ, ref nroSerie, ref emissor,
                                            ref dtInicioValidade, ref dtFimValidade);
        }
    }
}
