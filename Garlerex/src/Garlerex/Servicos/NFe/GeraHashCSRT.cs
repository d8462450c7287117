/*
 * Trims and normalizes responsible-technician contact data, checks that CNPJ, contact, email and
 * phone are present, and returns the XML group built by NFe_Util_2G.Util.infRespTec. IdCSRT, CSRT
 * and chaveNFes are trimmed but not checked.
 */
using Garlerex.Util;

using System;

namespace Garlerex.Servicos.NFe
{
    internal class GeraHashCSRT
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        internal bool GerarHashCSRT(string CNPJ, string xContato, string email, string fone, string IdCSRT, string CSRT, string chaveNFes,
                                          out string msgResultado, out string XMLGrupoInformacao)
        {
            // CNPJ and phone go through TrataDados helpers before validation, so the presence
            // checks see the normalized values, not the raw input.
            CNPJ = TrataDados.TratarCNPJCPF(CNPJ);
            xContato = xContato.Trim();
            email = email.Trim();
            fone = TrataDados.RetornaApenasNumeros(fone);
            IdCSRT = IdCSRT.Trim();
            chaveNFes = chaveNFes.Trim();
            CSRT = CSRT.Trim();

            msgResultado = "";
            XMLGrupoInformacao = "";

            // The validator returns true on a missing field, which ends the call with
            // XMLGrupoInformacao left empty.
            if (ValidarGerarHashCSRT(ref msgResultado, CNPJ, xContato, email, fone))
                return false;

            XMLGrupoInformacao = nfe.infRespTec(CNPJ, xContato, email, fone, IdCSRT, CSRT, chaveNFes);

            return true;
        }

        /// <summary>
        /// Fields are checked in the order CNPJ, contact, email, phone; only the first missing one
        /// is reported.
        /// </summary>
        private bool ValidarGerarHashCSRT(ref string msgResultado, string CNPJ, string xContato, string email, string fone)
        {
            if (string.IsNullOrEmpty(CNPJ))
            {
                msgResultado = "NFeGeraDANFe: parâmetro sCNPJ não foi informado!";
                return true;
            }
            else if (string.IsNullOrEmpty(xContato))
            {
                msgResultado = "NFeGeraDANFe: parâmetro sxContato não foi informado!";
                return true;
            }
            else if (string.IsNullOrEmpty(email))
            {
                msgResultado = "NFeGeraDANFe: parâmetro semail não foi informado!";
                return true;
            }
            else if (string.IsNullOrEmpty(fone))
            {
                msgResultado = "NFeGeraDANFe: parâmetro sfone não foi informado!";
                return true;
            }

            return false;
        }
    }
}
