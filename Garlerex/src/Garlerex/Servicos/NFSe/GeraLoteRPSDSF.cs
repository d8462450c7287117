/*
 * Builds an RPS batch in the DSF layout. It normalises the inputs, looks up a certificate name
 * when none is given, and then hands the batch to NFSe_Util. The result is a bool plus the status
 * code and message returned by the library.
 */
using NFSe_Util;
using static Garlerex.Util.TrataDados;

namespace Garlerex.Servicos.NFSe
{
    class GeraLoteRPSDSF
    {
        NFSe_Util.Util NFSe = new NFSe_Util.Util();

        internal bool GerarLoteRPSDSF(string cdMunicipio, string certificado, string loteRPSTXT, out string xmlRetorno, string nrLote, string CNPJRemetente, string razaoSocialPrestador, out int cStat, out string msgResultado, out string erros, string licenca)
        {
            xmlRetorno = "";
            erros = "";

            certificado = certificado.Trim();
            cdMunicipio = cdMunicipio.Trim();
            // The sender CNPJ is normalised by TratarCNPJCPF before it reaches the library.
            CNPJRemetente = TratarCNPJCPF(CNPJRemetente);

            // A blank certificate name makes the library fill one in. Status codes up to 5402 let
            // the call continue, and anything higher stops it here.
            if (string.IsNullOrWhiteSpace(certificado))
            {
                cStat = NFSe.PegaNomeCertificado(ref certificado, out msgResultado);
                if (cStat > 5402)
                {
                    return false; //Erro ao pegar nome do certificado!

                }
            }

            // cStat and msgResultado are overwritten here, so the lookup status only matters when
            // it ended the call early.
            xmlRetorno = NFSe.geraLoteRPSDSF(loteRPSTXT, nrLote, CNPJRemetente, razaoSocialPrestador, certificado, cdMunicipio, out cStat, out msgResultado, out erros, licenca);

            if (cStat != 5800) //só comtinua se o retorno for OK!
            {
                return false;
            }

            else return true;
        }
    }
}
