/*
 * Builds an RPS batch in the SP2 layout through NFSe_Util. It strips the provider CNPJ down to
 * digits and resolves a certificate name when none is given, and the result is a bool.
 */
using System;
using NFSe_Util;
using static Garlerex.Util.TrataDados;

namespace Garlerex.Servicos.NFSe
{
    class GeraLoteRPSSP2
    {
        NFSe_Util.Util NFSe = new NFSe_Util.Util();

        internal bool GerarLoteRPSSP2(string cdMunicipio, ref string certificado, string loteRPSTXT, out string xmlRetorno, string nrLote, out int cStat, out string msgResultado, string CNPJPrestador, out string erros, string licenca)
        {
            xmlRetorno = "";
            erros = "";

            certificado = certificado.Trim();
            cdMunicipio = cdMunicipio.Trim();
            // RetornaApenasNumeros keeps only the digits, so a masked CNPJ reaches the library
            // unmasked.
            CNPJPrestador = RetornaApenasNumeros(CNPJPrestador);

            if (string.IsNullOrWhiteSpace(certificado))
            {
                // The certificate name is returned to the caller through the ref parameter. Codes
                // above 5402 end the call with false.
                cStat = NFSe.PegaNomeCertificado(ref certificado, out msgResultado);
                if (cStat > 5402)
                {
                    return false; //Erro ao pegar nome do certificado!
                }
            }

            xmlRetorno = NFSe.geraLoteRPSSP2(loteRPSTXT, nrLote, CNPJPrestador, certificado, cdMunicipio, out cStat, out msgResultado, out erros, licenca);

            if (cStat != 5800) //só comtinua se o retorno for OK!
                return false;
            else return true;
        }
    }
}
