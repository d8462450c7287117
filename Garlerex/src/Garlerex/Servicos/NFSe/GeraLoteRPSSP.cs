/*
 * Builds a generic RPS batch through NFSe_Util. It normalises the inputs and resolves a
 * certificate name when none is given. Before the call it maps a few municipality codes to the
 * code whose webservice they share. Afterwards it adjusts the Signature tag for one municipality.
 */
using System;
using NFSe_Util;

namespace Garlerex.Servicos.NFSe
{
    class GeraLoteRPSSP
    {
        NFSe_Util.Util NFSe = new NFSe_Util.Util();

        /// <summary>
        /// certificado is passed by ref, so the caller receives the trimmed or looked-up name.
        /// </summary>
        internal bool GerarLoteRPS(string cdMunicipio, ref string certificado, string loteRPSTXT, out string xmlRetorno, string nrLote, out int cStat, out string msgResultado, out string erros, string licenca)
        {
            xmlRetorno = "";
            erros = "";

            // This copy is taken before trimming. When no mapping below applies, the library
            // receives the code exactly as the caller passed it, untrimmed.
            string cdMunReal = cdMunicipio;
            certificado = certificado.Trim();
            cdMunicipio = cdMunicipio.Trim();

            if (string.IsNullOrWhiteSpace(certificado))
            {
                cStat = NFSe.PegaNomeCertificado(ref certificado, out msgResultado);
                if (cStat > 5402)
                {
                    return false; //Erro ao pegar nome do certificado!                    
                }
            }

            // The comparisons use the trimmed code, so surrounding spaces do not stop a mapping
            // from matching.
            if (cdMunicipio == "3102605")
                cdMunReal = "2222222";
            else if (cdMunicipio == "3522604" || cdMunicipio == "3530706") //algumas têm apenas NFSe e outras NFe e NFSe no mesmo webservice, abaixo estamos pegandos os comuns!
                cdMunReal = "3506003";

            xmlRetorno = NFSe.geraLoteRPS(loteRPSTXT, nrLote, certificado, cdMunReal, out cStat, out msgResultado, out erros, licenca);


            // This replacement runs before the status check, so it also applies when cStat is not
            // 5800.
            if (cdMunicipio == "3102605")
            {
                xmlRetorno = xmlRetorno.Replace("<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\">", "<Signature>");
            }

            if (cStat != 5800) //só comtinua se o retorno for OK!
            {
                return false;
            }

            else return true;
        }
    }
}
