/*
 * Queries GNRE configuration for a UF and revenue code. ConsultarConfigGNRE checks the licence,
 * validates its inputs and resolves a certificate name when none is given. It then calls
 * ConsultaConfigGNRE on the NFe_Util_2G helper and, if a file name was supplied, saves the reply
 * there. Inputs are not trimmed before use.
 */
using Garlerex.Util;
using System;
using System.IO;

namespace Garlerex.Servicos.NFe
{
    internal class ConsultaConfigGNRE
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// Returns false on licence, validation or certificate failure, and true once the service
        /// was called, even if saving failed. A save error is appended to the trimmed msgResultado
        /// after "|". msgRetWS holds the helper's return value, which is both handed to the caller
        /// and written to the file.
        /// </summary>
        internal bool ConsultarConfigGNRE(int tipoAmbiente, string nomeCertificado, string versao, string licenca, out string msgDados, out string msgRetWS, string UF, string CodReceita, out int cStat, out string msgResultado, string proxy, string usuario, string senha, string nomeCompletoArqRetornoXML = "")
        {
            msgDados = "";
            msgResultado = "";
            msgRetWS = "";
            cStat = 0;

            // There is no CNPJ to check the licence against here (as in BuscaGNRE), so production
            // never passes.
            if (!ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, ValidaLicenca.Produto.NFeLibrary, out msgResultado, out cStat, true, ""))
            {
                return false;
            }

            // Runs after the licence check, so its messages appear only when the licence passes.
            if (!ValidarConsultarConfigGNRE(ref msgResultado, versao, tipoAmbiente, UF, CodReceita, nomeCompletoArqRetornoXML))
            {
                return false;
            }

            if (String.IsNullOrEmpty(nomeCertificado))
            {
                int cStatErrCert = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStatErrCert > 5402)  //Erro ao buscar certificado válido: 5403.
                {
                    return false;
                }
            }

            msgRetWS = nfe.ConsultaConfigGNRE(tipoAmbiente, nomeCertificado, versao, ref msgDados, UF, CodReceita, ref cStat, ref msgResultado, proxy, usuario, senha);

            if (nomeCompletoArqRetornoXML != "")
            {
                string msgError = "";
                bool grava = ManipulaArquivos.GravarArquivo(out msgError, msgRetWS, nomeCompletoArqRetornoXML);
                if (!grava)
                {
                    msgResultado = msgResultado.Trim() + "|" + msgError;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false when a check fails. CodReceita is not checked and reaches the service as
        /// given, even when empty. UF must be non-empty, but its content is not verified.
        /// </summary>
        private bool ValidarConsultarConfigGNRE(ref string msgResultado, string versao, int tipoAmbiente, string UF, string CodReceita, string nomeCompletoArqRetornoXML)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "ConsultarConfigGNRE: obrigatório informar a versão.";
                return false;
            }

            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = "ConsultarConfigGNRE: o tipo de ambiente informado não é válido! Os valores possíveis são:\n1-Produção ou 2-Homologação.";
                return false;
            }

            if (string.IsNullOrEmpty(UF))
            {
                msgResultado = "ConsultarConfigGNRE: obrigatório informar a UF.";
                return false;
            }

            // The output file is optional. When present it needs a ".xml" ending in any case and
            // an existing directory, so a bare file name with no folder part fails the directory
            // check.
            if (!String.IsNullOrEmpty(nomeCompletoArqRetornoXML))
            {
                if (!nomeCompletoArqRetornoXML.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase))
                {
                    msgResultado = ("BuscarGNRE: o nome do arquivo informado não é válido (" + nomeCompletoArqRetornoXML + ")! Deve se informado o caminho completo utilizando a terminação \".xml\".");
                    return false;
                }

                if (!Directory.Exists(Path.GetDirectoryName(nomeCompletoArqRetornoXML)))
                {
                    msgResultado = "BuscarGNRE: o diretório informado não é válido!";
                    return false;
                }
            }

            return true;
        }
    }
}
