using System.IO;

namespace Garlerex.Servicos.CTe
{
    internal class Buscar
    {
        private CTe_Util.Util cte = new CTe_Util.Util();

        /// <summary>
        /// Buscar CTe usando o WebService da UF ou do SEFAZ virtual.
        /// </summary>
        /// <param name="arquivoXML">Caminho completo do XML a ser verificado. Pode ser um arquivo de distribuição gerado após o envio, ou, apenas o retorno do recibo.</param>
        /// <param name="siglaWS">Sigla para acessar o WS correspondente para retorno o número do protocolo de autorização</param>
        /// <param name="tpAmbiente">Tipo de ambiente: 1-Produção; 2-Homologação</param>
        /// <param name="UF">Sigla do estado para acessar o WebService correspondente.</param>
        /// <param name="nrReciboEnvio">Número do protocolo retornado no momento do envio. Caso não seja informado, será pego do XML de distribuição informado no parâmetro 'arquivoXML'</param>
        /// <param name="nrProtAutorizacao">Caso o CT-e tenha sido autorizado, retornar com o valor do número do protocolo de autorização</param>
        /// <param name="dtAutorizacao">Caso o CT-e tenha sido autorizado, retornar a data e hora da autorização que será usado para gerar a pasta</param>
        /// <param name="nomeCertificado">Nome do certificado para buscar o protocolo</param>
        /// <param name="versaoXML">Versão do XML</param>
        /// <param name="msgDados">Parâmetro de retorno - Mensagem XML do WebService com a consulta da CTe</param>
        /// <param name="msgRetWS">Parâmetro de retorno - Mensagem XML do WebService de retorno da consulta</param>
        /// <param name="msgResultado">Parâmetro de retorno - Mensagem de erro caso o retorno para cStat seja '-1'</param>
        /// <param name="cStat">Retorna o código do status do WebService, número '100' caso seja autorizado, outro código para algum erro.</param>
        /// <param name="proxy">para fazer a autenticação no proxy quando necessário</param>
        /// <param name="usuario">usuario do proxy</param>
        /// <param name="senha">senha do proxy</param>
        /// <param name="licencaDLL">licença da DLL</param>
        /// <returns>Retornar 'true' caso o CT-e tenha sido autorizado, e 'false' caso esteja com algum problema. Consultar 'msgResultado' para saber o resultado</returns>
        internal bool CTeBuscar(string arquivoXML, string siglaWS, int tpAmbiente, string UF, string nrReciboEnvio, out string nrProtAutorizacao, out string dtAutorizacao, string nomeCertificado, string versaoXML, out string msgDados, out string msgRetWS, out string msgResultado, out int cStat, string proxy, string usuario, string senha, string licencaDLL)
        {
            string readXML = "";
            cStat = 0;
            dtAutorizacao = "";
            msgDados = "";
            msgResultado = "";
            msgRetWS = "";
            nrProtAutorizacao = "";

            licencaDLL = licencaDLL.Trim();
            nomeCertificado = nomeCertificado.Trim();
            nrReciboEnvio = nrReciboEnvio.Trim();
            proxy = proxy.Trim();
            senha = senha.Trim();
            siglaWS = siglaWS.Trim();
            UF = UF.Trim();
            usuario = usuario.Trim();

            bool dadosInvalidos = ValidaParametros("CTeBuscar:", arquivoXML, siglaWS, versaoXML, tpAmbiente, UF, ref msgResultado, ref cStat);

            if (dadosInvalidos)
            {
                return false;
            }

            //Ler o XML
            string strXML = File.ReadAllText(arquivoXML);

            //Procura nome do certificado, se não encontrar sai...
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                int resul = cte.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (resul > 1)
                {
                    return false;
                }
            }

            cStat = cte.BuscaCTe(siglaWS, tpAmbiente, UF, ref strXML, ref nrReciboEnvio, ref readXML, ref nrProtAutorizacao, ref dtAutorizacao, nomeCertificado, versaoXML, ref msgDados, ref msgRetWS, ref msgResultado, proxy, usuario, senha, licencaDLL);

            //verifica se foi autorizado!
            if (cStat == 100 || cStat >= 301 && cStat <= 306)
            {
                string erroSalvarArq;
                bool gravarXML = global::Util.ManipulaArquivo.gravarArquivo(out erroSalvarArq, readXML, arquivoXML);
                // string.Join leaves a trailing ". " when erroSalvarArq is empty.
                msgResultado = string.Join(". ", msgResultado, erroSalvarArq);
                return true;
            }
            return false;

        }//CTeBuscar

        /// <summary>
        /// Efetua toda as validações dos parâmetros informados.
        /// Retorna true caso algum parâmetro NÃO passou na validação   
        /// Retorna false caso esteja tudo validado   
        /// </summary>
        /// <param name="arquivoXML">Caminho completo do XML a ser verificado. Pode ser um arquivo de distribuição gerado após o envio, ou, apenas o retorno do recibo</param>
        /// <param name="siglaWS">Sigla para acessar o WS correspondente para retorno o número do protocolo de autorização</param>
        /// <param name="tpAmbiente">Tipo de ambiente: 1-Produção; 2-Homologação</param>
        /// <param name="UF">Sigla do estado para acessar o WebService correspondente.</param>
        /// <param name="msgResultado">Parâmetro de retorno - Mensagem de erro caso algum parâmetro não seja válido</param>
        /// <param name="cStat">Parâmetro de retorno - Código do erro de validação, quando houver</param>
        /// <returns>Retorna true caso algum parâmetro NÃO passou na validação. Retorna false caso esteja tudo validado</returns>
        private bool ValidaParametros(string NOME_FUNCAO, string arquivoXML, string siglaWS, string versaoXML, int tpAmbiente, string UF, ref string msgResultado, ref int cStat)
        {
            if (!File.Exists(arquivoXML))
            {
                msgResultado = NOME_FUNCAO + "o arquivo XML '" + arquivoXML + "' informado não foi localizado. Verifique se o caminho é válido!";
                cStat = -3;
                return true;
            }
            else if (string.IsNullOrEmpty(siglaWS))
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
                msgResultado = NOME_FUNCAO + " o parâmetro {sUF} é obrigatóri0.";
                return true;
            }
            return false;
        }
    }
}
