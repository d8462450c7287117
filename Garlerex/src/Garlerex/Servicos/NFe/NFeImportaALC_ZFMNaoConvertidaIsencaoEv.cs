using Garlerex.Util;
using NFe_Util_2G;
using System;
using System.Xml.Linq;

namespace Garlerex.Servicos.NFe
{
    /// <summary>
    /// Sends the ALC/ZFM import event for goods not converted into exemption, then saves the
    /// returned XML to disk.
    /// </summary>
    class NFeImportaALC_ZFMNaoConvertidaIsencaoEv
    {
        /// <summary>
        /// Each instance owns its own library object, and every call goes through it.
        /// </summary>
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// 1.55 - Evento de Importação de NF-e de ALC-ZFM não convertida em isenção (item 30.5)
        /// </summary>
        /// <param name="siglaWS">(SP, SVRS, SCAN, SVAN, MS, GO, etc)</param>
        /// <param name="tpAmbcStatGravacao">1 = Produção / 2 = Homologação</param>
        /// <param name="nomeCertificado">Nome do Certificado (Exemplo: "Nome da Pessoa Física" ou Nome da Empresa Ltda, se for nulo o usuário será solicitado a escolher o certificado)</param>
        /// <param name="versao">Versão do layout 1.00</param>
        /// <param name="tpAutor">tpAutor</param>
        /// <param name="CNPJCPFAutor">Nr CNPJ/CPF do Autor do evento</param>
        /// <param name="cOrgaoAutor">Nr código do órgão de IBGE de quem gerou o evento</param>
        /// <param name="chaveNFe">Chave da NF-e Original</param>
        /// <param name="dhEvento">Data/Hora do evento formatado com o fuso horário no formato aaaa-MM-ddTHH:mm:ssTZD</param>
        /// <param name="nSeqEvento">Sequência do evento a aualizar</param>
        /// <param name="verAplic">Versão da aplicação que efetuou o evento</param>
        /// <param name="gConsumoZFM">Enviar no formato string, documentação no formato XML. Use os métodos internos da dll.</param>
        /// <param name="pathXMLRetEvento">Caminho onde o arquivo temporário de resposta do evento será salvo</param>
        /// <param name="msgResulGravacao">Caso tenha ocorrido erro na gravação do arquivo o erro será responsado aqui</param>
        /// <param name="nProt">Número do protocolo de envio, se em branco significa que aconteceu erro, veja a mensagem de erro no retorno msgResult</param>
        /// <param name="dProt">Data em que foi autorizado o uso da NFe. Quando a operação é concluida com erro, não tem protocolo de autorização e retornado "".</param>
        /// <param name="msgDados">Mensagem informativa enviada juntamente com o envio do FTP, se não for nulo"" foi enviado com sucesso</param>
        /// <param name="msgRetWS">XML string de retorno do WS sem alteração alguma, ideal para registro de LOG</param>
        /// <param name="cStat">código do status da operação realizada</param>
        /// <param name="msgResult">Dados da mensagem de erro</param>
        /// <param name="proxy">proxy - Campo texto com o endereço do proxy</param>
        /// <param name="usuario">usuario - Campo texto com usuário de acesso a rede</param>
        /// <param name="senha">senha - Campo texto com a senha de acesso ao proxy.</param>
        /// <param name="licenca">A senha de uso do produto</param>
        /// <returns>Retorna o XML enviado para a receita ou vazio se ocorrer erro</returns>
        internal string NFeImportarALC_ZFMNaoConvertidaIsencaoEv(string siglaWS,
                                                               ref int tpAmbcStatGravacao,
                                                               string nomeCertificado,
                                                               string versao,
                                                               int tpAutor,
                                                               string CNPJCPFAutor,
                                                               string cOrgaoAutor,
                                                               string chaveNFe,
                                                               string dhEvento,
                                                               int nSeqEvento,
                                                               string verAplic,
                                                               string gConsumoZFM,
                                                               string pathXMLRetEvento,
                                                               out string msgResulGravacao,
                                                               out string nProt,
                                                               out string dProt,
                                                               out string msgDados,
                                                               out string msgRetWS,
                                                               out int cStat,
                                                               out string msgResult,
                                                               string proxy,
                                                               string usuario,
                                                               string senha,
                                                               string licenca)
        {
            // Esta função tem por objetivo enviar o arquivo de evento em XML for texto, para a receita,
            // assinando-o e validando e recuperando o retorno do webservice

            // parâmetros Obrigatórios/opcionais:
            // siglaWS                 -> OBRIGATÓRIO: (SP, SVRS, SCAN, SVAN, MS, GO, etc)
            // versao                  -> OBRIGATÓRIO:
            // tpAmbcStatGravacao      -> Obrigatório: 1 = Produção / 2 = Homologação

            siglaWS = siglaWS.Trim();
            // Trim throws on null, so every string parameter here except nomeCertificado must be
            // non-null, even the optional ones.
            nomeCertificado = (nomeCertificado ?? "").Trim();
            versao = versao.Trim();
            verAplic = verAplic.Trim();
            chaveNFe = chaveNFe.Trim();
            dhEvento = dhEvento.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            licenca = licenca.Trim();


            // Normalises the author CNPJ/CPF before it is used both for the licence check and for
            // the event itself.
            CNPJCPFAutor = TrataDados.TratarCNPJCPF(CNPJCPFAutor);

            // Every output is reset first, so an early return leaves empty strings and cStat 0
            // unless a later step sets them.
            nProt = "";
            dProt = "";
            msgDados = "";
            msgRetWS = "";
            msgResult = "";
            msgResulGravacao = "";
            cStat = 0;
            string result = "";

            //validações
            if (ValidaImportarALC_ZFMNaoConvertidaIsencaoEv(ref msgResult,
                                                       "NFeImportarALC_ZFMNaoConvertidaIsencaoEv:",
                                                       siglaWS,
                                                       versao,
                                                       chaveNFe,
                                                       tpAmbcStatGravacao,
                                                       pathXMLRetEvento))
                return "";
            else if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbcStatGravacao, ValidaLicenca.Produto.NFeLibrary,
                                                   out msgResult, out cStat, true, CNPJCPFAutor))
            {
                // The licence message is prefixed with the method name so the caller can tell
                // which entry point failed.
                msgResult = "NFeImportarALC_ZFMNaoConvertidaIsencaoEv: " + msgResult;
                return "";
            }


            // Se o nome do certificado não for informado e só existir um certificado no repositório use este certificado
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // Falls back to a certificate from the store. A cStat of -1 aborts; otherwise the
                // certificate's Subject becomes the name used for signing.
                var certificado = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResult, out cStat, nomeCertificado);
                if (cStat == -1)
                    return "";
                else
                    nomeCertificado = certificado.Subject;
            }

            // The library signs and sends the event. It fills the protocol, date, raw reply,
            // status and message through the ref arguments.
            result = nfe.ev112120_ImpALCZFM(siglaWS,
                                            tpAmbcStatGravacao,
                                            nomeCertificado,
                                            versao,
                                            tpAutor,
                                            CNPJCPFAutor,
                                            cOrgaoAutor,
                                            chaveNFe,
                                            dhEvento,
                                            nSeqEvento,
                                            verAplic,
                                            gConsumoZFM,
                                            ref nProt,
                                            ref dProt,
                                            ref msgDados,
                                            ref msgRetWS,
                                            ref cStat,
                                            ref msgResult,
                                            proxy,
                                            usuario,
                                            senha,
                                            licenca);
            // tpAmbcStatGravacao is reused as an output. It is 0 after the send and -1 only when
            // saving the reply file fails.
            tpAmbcStatGravacao = 0;

            // Without a returned XML and a protocol number, the event is treated as not accepted.
            // dProt is cleared so no partial date is returned.
            if (result == "" || nProt == "")
            {
                dProt = "";
                return "";
            }
            else
            {
                // Gravar arquivo
                if (pathXMLRetEvento != "")
                    if (!ManipulaArquivos.GravarArquivo(out msgResulGravacao, result, pathXMLRetEvento))
                        tpAmbcStatGravacao = -1;

                // The XML is returned even when saving it failed; the caller must check
                // tpAmbcStatGravacao and msgResulGravacao for that case.
                return result;
            }
        }

        /// <summary>
        /// Returns true when the input is rejected, and the caller then stops. msgResultado holds
        /// the reason for each check.
        /// </summary>
        private bool ValidaImportarALC_ZFMNaoConvertidaIsencaoEv(ref string msgResultado,
                                                                string NOME_FUNCAO,
                                                                string siglaWS,
                                                                string versao,
                                                                string chaveNFe,
                                                                int tipoAmbiente,
                                                                string pathXMLRetEvento)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + " a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'versão' é obrigatório.";
                return true;
            }

            // The access key must be exactly 44 characters after trimming. An empty key fails here
            // as well.
            if (chaveNFe.Length != 44)
            {
                msgResultado = NOME_FUNCAO + " a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }

            // Only 1 (production) and 2 (homologation) are accepted as environments.
            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                return true;
            }

            if (string.IsNullOrEmpty(pathXMLRetEvento) || !pathXMLRetEvento.ToUpper().EndsWith(".XML"))
            {
                msgResultado = NOME_FUNCAO + " local onde o arquivo XML será salvo não foi informado ou não é válido.";
                return true;
            }
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathXMLRetEvento)))
            {
                msgResultado = NOME_FUNCAO + " o diretório '" + System.IO.Path.GetDirectoryName(pathXMLRetEvento) + "' informado não foi localizado.";
                return true;
            }
            return false;
        }

        #region "Auxiliares"

        /// <summary>
        /// Método para gerar o gConsumoZFM
        /// </summary>
        /// <param name="nItem">Valor obrigatório. Número sequencial, crescente e por NF-e, do item do respectivo grupo</param>
        /// <param name="vIBS">Valor opcional. Valor total do Imposto sobre Operações com Bens e Serviços</param>
        /// <param name="vCBS">Valor opcional. Valor total da Contribuição Social sobre Operações com Bens e Serviços</param>
        /// <param name="qtde">Valor obrigatório. Quantidade do produto para fins de estoque relativo ao item, conforme sua unidade de medida própria</param>
        /// <param name="unidade">Valor obrigatório. Unidade de medida utilizada para o controle do estoque</param>
        /// <returns>Retorna string XML no formato</returns>
        internal string NFeGerargConsumoZFM(int nItem,
                                            double vIBS,
                                            double vCBS,
                                            double qtde,
                                            string unidade)
        {
            // Builds one gConsumo block. XElement writes doubles in invariant form, so vIBS 12.5
            // becomes <vIBS>12.5</vIBS> whatever the regional settings are.
            XElement conteudo = 
                    new XElement(new XElement("gConsumo",
                                              new XElement("nItem", nItem),
                                              new XElement("vIBS", vIBS),
                                              new XElement("vCBS", vCBS),
                                              new XElement("gControleEstoque",
                                                           new XElement("qtde", qtde),
                                                           new XElement("unidade", unidade))));
            // ToString returns indented XML without an XML declaration, ready to pass as
            // gConsumoZFM.
            return conteudo.ToString();
        }
        #endregion
    }
}
