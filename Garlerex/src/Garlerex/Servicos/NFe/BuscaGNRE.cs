/*
 * Queries a GNRE result by receipt number. BuscarGNRE checks the licence, validates its inputs and
 * finds a certificate name when none is supplied. It then calls BuscaGNRE on the NFe_Util_2G
 * helper and can save the raw web-service reply to a file. The helper is created once per instance
 * and reused across calls, and nothing is trimmed here, so inputs reach it as given.
 */
using Garlerex.Util;
using System;
using System.IO;

namespace Garlerex.Servicos.NFe
{
    internal class BuscaGNRE
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// Returns false on licence, validation or certificate failure. After the web call it
        /// returns true even if saving the reply fails; the save error is then appended to the
        /// trimmed msgResultado after a "|". msgRetWSTxt receives the helper's return value, while
        /// msgRetWS holds the reply that gets saved.
        /// </summary>
        internal bool BuscarGNRE(int tipoAmbiente, string nomeCertificado, string versao, string licenca,  out string msgDados, out string msgRetWS, out string msgRetWSTxt, string nroRecibo, out int cStat, out string msgResultado, string proxy, string usuario, string senha, string nomeCompletoArqRetornoXML = "")
        {
            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            cStat = 0;
            msgRetWSTxt = "";

            // The licence check runs before any input validation, so a bad licence is reported
            // even when other arguments are also invalid.
            if (!ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, ValidaLicenca.Produto.NFeLibrary, out msgResultado, out cStat, true, ""))
            {
                return false;
            }

            if (!ValidarBuscarGNRE(ref msgResultado, versao, tipoAmbiente, nroRecibo, nomeCompletoArqRetornoXML))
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

            msgRetWSTxt = nfe.BuscaGNRE(tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, nroRecibo, ref cStat, ref msgResultado, proxy, usuario, senha);

            // Saving happens whatever status the service returned; an empty file name skips it.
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

        private bool ValidarBuscarGNRE(ref string msgResultado, string versao, int tipoAmbiente, string nroRecibo, string nomeCompletoArqRetornoXML)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "BuscarGNRE: obrigatório informar a versão.";
                return false;
            }

            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = "BuscarGNRE: o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }

            if (string.IsNullOrEmpty(nroRecibo))
            {
                msgResultado = "BuscarGNRE: obrigatório informar o número do recibo do GNRE.";
                return false;
            }

            // The output file is optional. When given, it must end in ".xml" in any letter case
            // and sit in an existing directory. A bare name such as "ret.xml" has an empty
            // directory part, which Directory.Exists rejects.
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
