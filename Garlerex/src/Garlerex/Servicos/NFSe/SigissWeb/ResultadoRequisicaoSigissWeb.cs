/*
 * Carries the numeric HTTP status (cStat) and body text (mensagem) of one SigissWeb request.
 */
namespace Garlerex.Servicos.NFSe.SigissWeb
{
    internal class ResultadoRequisicaoSigissWeb
    {
        public string mensagem { get; set; }

        public int cStat { get; set; }

        public string resposta { get; set; }
    }
}
