/*
 * Data holders for a request result: batch-level fields sit in ResultadoRequisicao, whose lote
 * list holds one RetornoEvento per item, each with its own erros list of Mgs code and description
 * pairs.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NFSe_DLL.Servicos.NFSe
{
    /// <summary>
    /// Only this class carries an explicit ComVisible(true).
    /// </summary>
    [ComVisible(true)]
    public class ResultadoRequisicao
    {
        public List<RetornoEvento> lote { get; set; }
        public string tpAmbiente { get; set; }
        public string versaoAplicativo { get; set; }
        public string dataHoraProcessamento { get; set; }
        public string protocolo { get; set; }
        public string processado { get; set; }
    }

    public class RetornoEvento
    {
        public string id { get; set; }
        public string chaveAcesso { get; set; }
        public string statusProcessamento { get; set; }
        public string xmlGZipB64 { get; set; }
        public string codAutenticidade { get; set; }
        public List<Mgs> erros { get; set; }
    }

    public class Mgs
    {
        public string codigo { get; set; }
        public string descricao { get; set; }
    }   
}
