/*
 * Sets the IBPT search type at construction and forwards service lookups to the shared tax-burden
 * query in the base class.
 */
using Garlerex.Servicos.Shared;

namespace Garlerex.Servicos.NFSe
{
    class BuscarCargaTributariaIBPTServico : BuscarCargaTributariaIBPT
    {
        internal BuscarCargaTributariaIBPTServico(int tpPesquisa)
        {
            this.tpPesquisa = tpPesquisa;
        }

        internal bool ConsultaCargaTributaria(string token, string CNPJ, string NbsLc116, string uf, string descricao, string unidade, string valor, string licenca, out string retXml, out int cStat, out string msgResultado, int nTentativa = 0)
        {
            // Passes empty strings for the NCM exception code and the GTIN; the base validator
            // skips those two fields only when tpPesquisa is 2.
            return ConsultaCargaTributaria(token, CNPJ, NbsLc116, uf, "", descricao, unidade, valor, "", licenca, out retXml, out cStat, out msgResultado, nTentativa);
        }
    }
}
