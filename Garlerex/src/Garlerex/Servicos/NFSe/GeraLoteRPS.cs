/*
 * Builds an NFS-e RPS batch: it trims the inputs, looks up a certificate name when none is given,
 * swaps a few municipality codes for the code sent as the environment, then calls the library's
 * geraLoteRPS and reports success from the returned status.
 */
using NFSe_Util;
using System;

namespace Garlerex.Servicos.NFSe
{
    class GeraLoteRPS
    {
        NFSe_Util.Util NFSe = new NFSe_Util.Util();

        internal bool GerarLoteRPS(string cdMunicipio, ref string certificado, string loteRPSTXT,
                                   out string xmlRetorno, string nrLote, out int cStat, out string msgResultado,
                                   out string erros, string licenca)
        {

            xmlRetorno = "";
            erros = "";
            // ambiente is copied before trimming, so an unmapped municipality code reaches
            // geraLoteRPS with any surrounding spaces intact.
            string ambiente = cdMunicipio;

            // certificado is passed by ref, so the trimmed name, or the looked-up one, flows back
            // to the caller.
            certificado = certificado.Trim();
            cdMunicipio = cdMunicipio.Trim();

            //Se o nome do certificado não for informado pega o primeiro certificado do repositório
            if (string.IsNullOrWhiteSpace(certificado))
            {
                cStat = NFSe.PegaNomeCertificado(ref certificado, out msgResultado);
                // A status above 5402 stops the batch, and msgResultado keeps the lookup's
                // message.
                if (cStat > 5402)
                {
                    return false;
                }
            }

            if (cdMunicipio == "3102605")
                ambiente = "2222222";
            else if (cdMunicipio == "3522604" || cdMunicipio == "3530706")
                ambiente = "3506003";


            // Criar EnviarLoteRPS
            xmlRetorno = NFSe.geraLoteRPS(loteRPSTXT, nrLote, certificado, ambiente, out cStat, out msgResultado,
                                          out erros, licenca);

            // Only status 5800 counts as success; on failure, xmlRetorno, erros and msgResultado
            // still carry the library output.
            if (cStat != 5800)
                return false;
            return true;

        }
    }
}
