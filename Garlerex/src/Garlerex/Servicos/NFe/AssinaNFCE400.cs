/*
 * Signs an NFC-e XML file in place. AssinarNFCE400 trims its inputs and checks them with
 * ValidarAssinarNFCE400. It resolves a certificate name when none is given and hands the file's
 * text to the NFe_Util_2G signer. When the signer reports success, it overwrites the source file
 * with the signed XML, and cStat and msgResultado carry the status back.
 */
using Garlerex.Util;
using System;
using System.IO;

namespace Garlerex.Servicos.NFe
{
    internal class AssinaNFCE400
    {
        /// <summary>
        /// Returns false only when validation, certificate lookup or writing the signed file fails.
        /// Any other signer status still returns true, so callers must inspect cStat. A null string
        /// argument throws at its Trim call.
        /// </summary>
        internal bool AssinarNFCE400(string arquivoXMLPathOrigem, string NomeCertificado, string idToken, string CSC
            , string versaoQRCode, string URLConsulta, string urlChave, string indSinc
            , out string xmlAssinado, out int cStat, out string msgResultado, out string lote, out string urlNFCe)
        {
            NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

            xmlAssinado = "";
            cStat = 0;
            msgResultado = "";
            lote = "";
            urlNFCe = "";

            arquivoXMLPathOrigem = arquivoXMLPathOrigem.Trim();

            NomeCertificado = NomeCertificado.Trim();
            idToken = idToken.Trim();
            CSC = CSC.Trim();
            versaoQRCode = versaoQRCode.Trim();
            URLConsulta = URLConsulta.Trim();
            urlChave = urlChave.Trim();
            indSinc = indSinc.Trim();

            if (!ValidarAssinarNFCE400(ref msgResultado, arquivoXMLPathOrigem, idToken, versaoQRCode))
            {
                return false;
            }

            if (String.IsNullOrEmpty(NomeCertificado))
            {
                cStat = nfe.PegaNomeCertificado(ref NomeCertificado, ref msgResultado);
                if (cStat > 5402)  //Erro ao buscar certificado válido: 5403.
                {
                    return false;
                }
            }

            string xmlPedEntrada = File.ReadAllText(arquivoXMLPathOrigem);
            // Clears any status the certificate lookup left behind, so cStat afterwards reflects
            // only the signing call.
            cStat = 0;

            xmlAssinado = nfe.AssinarNFCe400(xmlPedEntrada, NomeCertificado, idToken, CSC
                , versaoQRCode, URLConsulta, urlChave, indSinc
                , ref cStat, ref msgResultado, ref lote, ref urlNFCe);

            if (cStat == 5300) //XML Assinado:5300.
            {
                string msgErrorGravar = "";
                // Writes back to arquivoXMLPathOrigem, so the unsigned original is replaced by the
                // signed XML; on failure the write error is appended after "|".
                bool retGravar = ManipulaArquivos.GravarArquivo(out msgErrorGravar, xmlAssinado, arquivoXMLPathOrigem);
                if (!retGravar)
                {
                    msgResultado = msgResultado + "|" + msgErrorGravar;
                    return false;
                }
            }

            return true;
        }

        private bool ValidarAssinarNFCE400(ref string msgResultado, string arquivoXMLPathOrigem, string idToken, string versaoQRCode)
        {
            if (!File.Exists(arquivoXMLPathOrigem))
            {
                msgResultado = "NFeAssinarNFCe: o arquivo XML '" + arquivoXMLPathOrigem + "' informado não foi localizado. Verifique se o caminho é válido!";
                return false;
            }

            // The six-character idToken rule applies only when versaoQRCode is exactly "100"; any
            // other version accepts a token of any length, including empty.
            if (versaoQRCode == "100" && !(idToken.Length == 6))
            {
                msgResultado = "NFeAssinarNFCe: parâmetro sIdToken inválido, (" + idToken + ").' sIdToken deve ter 6 dígitos.";
                return false;
            }

            return true;
        }
    }
}
