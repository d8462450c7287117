/*
 * Looks up a taxpayer registration through the NFe_Util_2G helper. ConsultarCadastro trims its
 * inputs and lets ValidarConsultarCadastro check them and normalise the document number. It
 * resolves a certificate name if none is given, then calls ConsultaCad2G, whose return value
 * becomes cStat. The validator returns true when a check fails.
 */
using Garlerex.Util;

namespace Garlerex.Servicos.NFe
{
    internal class ConsultaCadastro
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// Returns false only for validation or certificate failure. Once the service is called it
        /// returns true, and the outcome is in cStat and the message outputs.
        /// </summary>
        internal bool ConsultarCadastro(string siglaWS, int tipoAmbiente, int tipoDocumento, string documento, string nomeCertificado, string versao, out int cStat, out string msgDados, out string msgRetWS, out string msgResultado, string proxy, string usuario, string senha)
        {
            siglaWS = siglaWS.Trim();
            documento = documento.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();

            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            cStat = 0;

            // documento is passed by ref so the normalised number produced during validation is
            // what reaches the service.
            if (ValidarConsultarCadastro(ref msgResultado, siglaWS, versao, tipoAmbiente, tipoDocumento, ref documento))
            {
                return false;
            }

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                cStat = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStat > 5402)  //Erro ao buscar certificado válido: 5403.
                {
                    return false;
                }
            }

            // The document type is sent as its decimal text; for example, 1 becomes "1".
            string xTipoDoc = tipoDocumento.ToString();
            cStat = nfe.ConsultaCad2G(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref msgResultado, xTipoDoc, documento, proxy, usuario, senha);

            return true;
        }

        private bool ValidarConsultarCadastro(ref string msgResultado, string siglaWS, string versao, int tipoAmbiente, int tipoDocumento, ref string documento)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeConsultaCadastro: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeConsultaCadastro: parâmetro 'versão' é obrigatório.";
                return true;
            }

            if (tipoAmbiente != 1 && !(tipoAmbiente == 2))
            {
                msgResultado = "NFeConsultaCadastro: o código de tipo de ambiente não é válida.";
                return true;
            }

            if (string.IsNullOrEmpty(documento))
            {
                msgResultado = "NFeConsultaCadastro: o número do documento não foi informado.";
                return true;
            }

            // Values above 2 are rejected. Negative values pass this check and match neither
            // branch below, so documento stays as trimmed.
            if (tipoDocumento > 2)
            {
                msgResultado = "NFeConsultaCadastro: o tipo do documento não é válida.";
                return true;
            }

            // Type 0 keeps the result of RetornaApenasNumeros cut to at most 14 characters; a
            // 16-character result keeps its first 14.
            if (tipoDocumento == 0)
            {
                documento = TrataDados.RetornaApenasNumeros(documento);
                if (documento.Length > 14)
                    documento = documento.Substring(0, 14);
            }
            else if (tipoDocumento == 1 || tipoDocumento == 2) //CNPJ/CPF
            {
                // Types 1 and 2 share one path; an empty string back from TratarCNPJCPF is taken
                // as an invalid number.
                documento = TrataDados.TratarCNPJCPF(documento);
                if (documento == "")
                {
                    msgResultado = "NFeConsultaCadastro: CNPJ/CPF informádo não é válido.";
                    return true;
                }
            }

            return false;
        }
    }
}
