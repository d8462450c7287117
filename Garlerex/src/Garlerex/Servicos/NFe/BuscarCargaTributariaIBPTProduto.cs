using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Net.Http;
using static Garlerex.Util.ErrosMessagens;

namespace Garlerex.Servicos.NFe
{
    class BuscarCargaTributariaIBPTProduto: Shared.BuscarCargaTributariaIBPT
    {
        internal BuscarCargaTributariaIBPTProduto(int tpPesquisa)
        {
            this.tpPesquisa = tpPesquisa;
        }

        /// <param name="CNPJ">CNPJ do contribuinte (aceito pontuado ou não)</param>
        /// <param name="Ncm">NCM na base de dados do IBPT (consulte a Tabela IBPT) sem pontuação</param>
        /// <param name="uf">UF (2 Dígitos) do estabelecimento do contribuinte</param>
        /// <param name="codExcecaoNCM">Código da Excecao da tipi do NCM, utilize o código "99", caso o NCM não contém exceção</param>
        /// <param name="descricao">Descricao do produto ou serviço junto ao contribuinte</param>
        /// <param name="unidade">Unidade de medida the venda do produto ou serviço junto ao contribuinte</param>
        /// <param name="valor">Valor the venda do produto or serviço junto ao contribuinte (informe the Ponto para decimais, Ex: R$ 1,00 = 1.00)</param>
        /// <param name="gtin">Código de Barras (Preencher Zerado caso não tenha)</param>
        internal bool ConsultaCargaTributaria(string token, string CNPJ, string Ncm, string uf, string codExcecaoNCM, string descricao, string unidade, string valor, string gtin, string licenca, out string retXml, out int cStat, out string msgResultado, int nTentativa)
        {
            return base.ConsultaCargaTributaria(token, CNPJ, Ncm, uf, codExcecaoNCM, descricao, unidade, valor, gtin, licenca, out retXml, out cStat, out msgResultado, nTentativa);
        }
    }
}
