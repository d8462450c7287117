/*
 * Gives NF-e callers the inherited company-data lookup by CNPJ, forwarding every argument to
 * ConsultarDadosCNPJ and adding the NFeLibrary product from ValidaLicenca.
 */
using System.Security.Policy;
using Newtonsoft.Json;
using static Garlerex.Util.ErrosMessagens;
using System.Net.Http;
using Garlerex.Util;

namespace Garlerex.Servicos.NFe
{
    /// <summary>
    /// Consulta dados de empresa
    /// </summary>
    internal class NFeConsultaDadosCNPJ : Shared.ConsultaDadosCNPJ
    {
        public bool NFeConsultarDadosCNPJ(string CNPJ, out string dadosEmpresa, out string msgErro, out int codRetorno, string token, string CNPJLicenciado, string chLicenca)
        {
            return ConsultarDadosCNPJ(CNPJ, out dadosEmpresa, out msgErro, out codRetorno, token, CNPJLicenciado, chLicenca, ValidaLicenca.Produto.NFeLibrary);
        }
    }
}
