/*
 * Builds a versioned RPS batch whose layout is chosen by tipoLote, through NFSe_Util. It resolves
 * a certificate name when none is given and reports success only on status 5800.
 */
using System;
using NFSe_Util;

namespace Garlerex.Servicos.NFSe
{
    class GeraLoteRPS_v2
    {
        internal bool GerarLoteRPS_v2(string cdMunicipio, ref string certificado, string loteRPSTXT, out string xmlRetorno, string nrLote, out int cStat, out string msgResultado, out string erros, string licenca, string tipoLote)
        {
            // A new library instance is created on each call rather than held in a field as in the
            // sibling builders.
            NFSe_Util.Util NFSe = new NFSe_Util.Util();

            xmlRetorno = "";
            erros = "";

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

            // tipoLote is passed through unchanged as the first argument; cdMunicipio arrives
            // trimmed.
            xmlRetorno = NFSe.geraLoteRPS_v2(tipoLote, loteRPSTXT, nrLote, certificado, cdMunicipio, out cStat, out msgResultado, out erros, licenca);

            if (cStat != 5800) //só comtinua se o retorno for OK!
            {
                return false;
            }

            else return true;
        }
    }
}
