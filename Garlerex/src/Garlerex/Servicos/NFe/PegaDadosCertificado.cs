/*
 * Reads a certificate's details through NFe_Util_2G.Util.PegaDadosCertificado after clearing every
 * output and trimming the name, and returns the library's status code.
 */
using Garlerex.Util;

using System;

namespace Garlerex.Servicos.NFe
{
    internal class PegaDadosCertificado
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        internal Int32 PegarDadosCertificado(ref string nomeCertificado, out string msgResultado, out string Titular, out string CNPJ, out string numSerie, 
                                              out string nomeEmissor, out string iniValidade, out string fimValidade)
        {
            msgResultado = "";
            Titular = "";
            CNPJ = "";
            numSerie = "";
            nomeEmissor = "";
            iniValidade = "";
            fimValidade = "";

            // The name is a ref parameter, so the caller sees the trimmed text and anything the
            // library writes back.
            nomeCertificado = nomeCertificado.Trim();

            return nfe.PegaDadosCertificado(ref nomeCertificado, ref msgResultado, ref Titular, ref CNPJ, ref numSerie, ref nomeEmissor,
                                            ref iniValidade, ref fimValidade);
        }
    }
}
