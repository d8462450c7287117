using System.IO;
using System;

namespace Garlerex.Servicos.CTe
{
    internal class Cancelar
    {
        private CTe_Util.Util cte = new CTe_Util.Util();

        /// <summary>
        /// Efetua o cancelamento da CTe autorizada
        /// </summary>
        /// <param name="siglaWS">Sigla para geração da CTe (opcional)</param>
        /// <param name="UF">Sigla do estado do emitente</param>
        /// <param name="tpAmbiente">Código do tipo de ambiente: 1-Produção; 2-Homologação</param>
        /// <param name="nomeCertificado">Nome do certificado para assinara o XML (opcional)</param>
        /// <param name="versaoXML">Versão do XML</param>
        /// <param name="msgDados">Parâmetro de retorno - Mensagem XML do WebService do cancelamento da CTe</param>
        /// <param name="msgRetWS">Parâmetro de retorno - Mensagem XML do WS do SEFAZ/SEFAZ Virtual de retorno para o cancelamento do CTe</param>
        /// <param name="chaveCTe">chave completa do CTe caso ja tenha sido autorizado com os 44 digitos</param>
        /// <param name="nrProtAutorizacao">Número do protocolo de autorização fornecida pelo SEFAZ/SEFAZ Virtual</param>
        /// <param name="justificativa">Justificado do cancelamento. Campo obrigatório</param>
        /// <param name="dhEvento">Data e hora evento</param>
        /// <param name="dhProtCancelamento">Parâmetro de retorno - Data e hora do protocolo de autorização</param>
        /// <param name="nrProtCancelamento">Parâmetro de retorno - Número do protocolo de cancelamento autorizado pelo SEFAZ ou SEFAZ VIrtual</param>
        /// <param name="XMLCancelamento">Parâmetro de retorno - XML do CTe de cancelamento.</param>
        /// <param name="msgResultado">Parâmetro de retorno - Mensagem de erro caso o retorno para cStat seja '-1'</param>
        /// <param name="diretorio">para salvar arquivo de cancelamento</param>
        /// <param name="cStat">Parâmetro de retorno - Código de status do WebService ou código do erro de validação</param>
        /// <param name="proxy">para fazer a autenticação no proxy quando necessário</param>
        /// <param name="usuario">usuario do proxy</param>
        /// <param name="senha">senha do proxy</param>
        /// <param name="licenca">licença da dll</param>
        /// <returns>Retorna false caso os parâmetros sejam inválidos, o certificado não seja encontrado ou o cStat retornado seja 15 ou 27. Retorna true nos demais casos</returns>
        internal bool CTeCancelar(string siglaWS, string UF, int tpAmbiente, string nomeCertificado, string versaoXML, out string msgDados, out string msgRetWS, string chaveCTe, string nrProtAutorizacao, string justificativa, ref string diretorio, string dhEvento, out string dhProtCancelamento, out string nrProtCancelamento, out string XMLCancelamento, out string msgResultado, out int cStat, string proxy, string usuario, string senha, string licenca)
        {

            cStat = 0;
            dhProtCancelamento = "";
            msgDados = "";
            msgResultado = "";
            msgRetWS = "";
            nrProtCancelamento = "";
            XMLCancelamento = "";
            chaveCTe = chaveCTe.Trim();
            dhEvento = dhEvento.Trim();
            // diretorio is ref, so the caller gets back the trimmed value.
            diretorio = diretorio.Trim();
            justificativa = justificativa.Trim();
            licenca = licenca.Trim();
            nomeCertificado = nomeCertificado.Trim();
            nrProtAutorizacao = nrProtAutorizacao.Trim();
            proxy = proxy.Trim();
            senha = senha.Trim();
            siglaWS = siglaWS.Trim();
            UF = UF.Trim();
            usuario = usuario.Trim();

            //valida paramêtros
            bool dadosInvalidos = ValidaParametros("CTeCancelar:", siglaWS, versaoXML, tpAmbiente, UF, chaveCTe, nrProtAutorizacao, justificativa, diretorio, ref msgResultado, ref cStat);

            if (dadosInvalidos)
            {
                return false;
            }

            //Procura nome do certificado, se não encontrar sai...
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                int resul = cte.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (resul > 1)
                {
                    return false;
                }
            }

            XMLCancelamento = cte.CancelaCTEvento(siglaWS, tpAmbiente, nomeCertificado, versaoXML, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, chaveCTe, nrProtAutorizacao, justificativa, dhEvento, ref nrProtCancelamento, ref dhProtCancelamento, proxy, usuario, senha, licenca);

            if (cStat == 27 || cStat == 15)
            {
                return false;
            }
            // The file is saved only when the event status is 135 and XML came back. It goes in
            // diretorio as <chave>-can.xml, and a backslash is added only when diretorio lacks
            // one. An empty diretorio writes to the relative path "\<chave>-can.xml".
            if (cStat == 135 && !string.IsNullOrEmpty(XMLCancelamento))
            {
                string erroSalvarArq;
                string caminhoArq = diretorio + (diretorio.EndsWith("\\") ? "" : "\\") + chaveCTe + "-can.xml";
                bool gravarXML = global::Util.ManipulaArquivo.gravarArquivo(out erroSalvarArq, XMLCancelamento, caminhoArq);
                msgResultado = string.Join(". ", msgResultado, erroSalvarArq);
            }
            return true;
        }//CTeCancelar

        /// <summary>
        /// Efetua todas as validações dos parâmetros infoamdos
        /// </summary>
        /// <returns>Retorna true caso seja encontrado algum erro na validação</returns>
        private bool ValidaParametros(string NOME_FUNCAO, string siglaWS, string versaoXML, int tpAmbiente, string UF, string chaveCTe, string nrProtAutorizacao, string justificativa, string diretorio, ref string msgResultado, ref int cStat)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + "a sigla do WS é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exmeplo a sigla pode ser 'RS', 'SVAN' ou 'SVRS'!";
                cStat = -4;
                return true;
            }
            else if (string.IsNullOrEmpty(versaoXML))
            {
                msgResultado = NOME_FUNCAO + " erro ao informar a versão do XML. Entre em contato com o administrador do sistema.";
                return true;
            }
            else if (tpAmbiente != 1 && tpAmbiente != 2)
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válido.";
                return true;
            }
            else if (string.IsNullOrEmpty(UF))
            {
                msgResultado = NOME_FUNCAO + " a UF do emitente do CT-e a ser cancelado não foi informada.";
                cStat = -8;
                return true;
            }
            else if (string.IsNullOrEmpty(chaveCTe) || chaveCTe.Length != 44)
            {
                msgResultado = NOME_FUNCAO + " a chave do CT-e a ser cancelada não foi informada ou não é válida.";
                cStat = -6;
                return true;
            }
            else if (string.IsNullOrEmpty(nrProtAutorizacao))
            {
                msgResultado = NOME_FUNCAO + " número de aprovação do CT-e a ser cancelado não foi informado.";
                cStat = -7;
                return true;
            }
            else if (justificativa.Length < 15)
            {
                msgResultado = NOME_FUNCAO + " a justificativa do cancelamento deve ter pelo menos 15 caracteres.";
                cStat = -1;
                return true;
            }
            else if (!string.IsNullOrEmpty(diretorio) && !Directory.Exists(diretorio))
            {
                msgResultado = NOME_FUNCAO + " impossível criar arquivo. Verifique se o caminho é válido e/ou se tem permissão de gravação!";
                cStat = -3;
                return true;
            }
            return false;
        }
    }
}
