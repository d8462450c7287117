/*
 * Sends an EPEC event for an NF-e read from disk and, when the library returns code 136, saves the
 * returned XML to a destination file. EnviarEPEC trims the inputs and clears every out value. It
 * then runs ValidarEnviarEPEC, fills in a certificate name if none was given, reads the source XML
 * and checks the license against the emitter's CNPJ or CPF. Finally it hands everything to the
 * shared NFe_Util_2G.Util instance. The bool result only says whether the web call was reached;
 * the outcome of the call itself is in cStat and the other out values.
 */
using System;
using System.IO;
using Garlerex.Util;

namespace Garlerex.Servicos.NFe
{
    internal class EnviaEPEC
    {
        #region Declaração de variáveis de escopo da classe
        
        /// <summary>
        /// Library object that does the certificate lookup and the EPEC web call; each EnviaEPEC
        /// object has its own instance.
        /// </summary>
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        #endregion

        #region Envia EPEC

        /// <summary>
        /// Returns false when validation, certificate lookup, reading the source file or the
        /// license check fails, with the reason in msgResultado. Returns true as soon as
        /// nfe.EnviaEPEC has run, whatever cStat it produced.
        /// </summary>
        internal bool EnviarEPEC(
            String siglaWS,
            Int32 tipoAmbiente,
            String nomeCertificado,
            String versao,
            String pathCompletoXMLOrigem,
            String pathCompletoXMLDestino,
            String dhEvento,
            out String msgDados,
            out String msgRetWS,
            out String XMLEPEC,
            out Int32 cStat,
            out String msgResultado,
            out String nProtocoloEPEC,
            out String dhProtocoloEPEC,
            out String listaChaveNFePendentes,
            out String msgRetGravacao,
            out Int32 statusGravacao,
            String proxy,
            String usuario,
            String senha,
            String licenca
            )
        {

            // Every string argument must be non-null, since each is trimmed before any check.
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            pathCompletoXMLOrigem = pathCompletoXMLOrigem.Trim();
            pathCompletoXMLDestino = pathCompletoXMLDestino.Trim();
            dhEvento = dhEvento.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            licenca = licenca.Trim();

            // Out values start empty so the caller sees defined values on every early return;
            // cStat is first set by the validator.
            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            nProtocoloEPEC = "";
            dhProtocoloEPEC = "";
            listaChaveNFePendentes = "";
            msgRetGravacao = "";
            statusGravacao = 0;
            XMLEPEC = "";

            /* ValidarEnviarEPEC
             * param  	     : ref msgResultado, string siglaWS, string versao, int iTipoAmbiente, string pathCompletoXMLDestino, string pathCompletoXMLOrigem, out int cStat, String NOME_FUNCAO
             * retorno      : true se não validou, false se validou
             * descrição    : validar a entrada de dados para a função EnviarEPEC
                              msgRetorno = mensagem de erro decorrente da validação (caso exista). Se não existir retorna string vazia.
                              NOME_FUNCAO = string com o nome da função que chamou o método (esta string será utilizada para concatenar com o msgRetorno)
             */
            if (!ValidarEnviarEPEC(ref msgResultado, siglaWS, versao, tipoAmbiente, pathCompletoXMLDestino, pathCompletoXMLOrigem, out cStat, "NFeEnviaEPEC:"))
            {
                // An empty certificate name is replaced by the one PegaNomeCertificado returns. A
                // code above 5402 from it aborts with cStat forced to -9, while msgResultado keeps
                // the library's text.
                if (String.IsNullOrEmpty(nomeCertificado))
                {
                    //verifica o nome do certificado 
                    cStat = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                    if (cStat > 5402)
                    {
                        cStat = -9;
                        return false;
                    }
                }

                // This is a different class from the Util.ManipulaArquivos used for writing below,
                // so it is reached through global:: to avoid the Garlerex.Util namespace.
                if (!global::Util.ManipulaArquivo.LerArquivo(ref msgResultado, pathCompletoXMLOrigem, out string sConteudo))
                {
                    return false;
                }

                // The emitter's number is taken from the source XML, first as CNPJ and, if that
                // comes back empty, as CPF, and is then passed to the license check.
                String strEmit = Util.ManipulaXML.BuscaConteudoTag(sConteudo, "CNPJ", "emit");
                if (String.IsNullOrEmpty(strEmit)) strEmit = Util.ManipulaXML.BuscaConteudoTag(sConteudo, "CPF", "emit");

                // ValidarLicenca overwrites msgResultado and cStat; on failure the message gets
                // the same function-name prefix the validator uses.
                if (!ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, ValidaLicenca.Produto.NFeLibrary, out msgResultado, out cStat, true, strEmit))
                {
                    // objeto para atribuir uma nuova mensagem.
                    msgResultado = "NFeEnviaEPEC: " + msgResultado;
                    return false;
                }

                // The whole source XML text goes to the library, which fills the out values by ref
                // and returns the XML that may be saved below.
                XMLEPEC = nfe.EnviaEPEC(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, sConteudo, dhEvento, ref nProtocoloEPEC, ref dhProtocoloEPEC, ref listaChaveNFePendentes, proxy, usuario, senha, licenca);

                // Only cStat 136 triggers the save; any other code leaves the destination file
                // untouched and statusGravacao at 0. A failed save sets statusGravacao to -10,
                // with the reason in msgRetGravacao, and the method still returns true.
                if (cStat == 136)
                {
                    //grava o retorno em arquivo XML
                    Boolean Grava = Util.ManipulaArquivos.GravarArquivo(out msgRetGravacao, XMLEPEC, pathCompletoXMLDestino);
                    if (!Grava)
                    {
                        statusGravacao = -10;
                    }
                }

                return true;
            }
            return false;
        }

        #region Valida Enviar EPEC

        /// <summary>
        /// Checks run in a fixed order and the first failure wins, setting msgResultado with
        /// NOME_FUNCAO as its prefix. cStat stays 0 for a missing sigla or versao. It is -1 for an
        /// ambiente other than production or homologation, -2 for a missing source path or source
        /// directory, -3 for an empty destination path and -4 for a missing destination directory.
        /// Only directories are checked here; a missing source file shows up later, when LerArquivo
        /// fails.
        /// </summary>
        private Boolean ValidarEnviarEPEC(ref String msgResultado, String siglaWS, String versao, Int32 tipoAmbiente, String pathCompletoXMLDestino, String pathCompletoXMLOrigem, out Int32 cStat, String NOME_FUNCAO)
        {
            cStat = 0;
            if (String.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO
                    + " a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            else
            {
                if (String.IsNullOrEmpty(versao))
                {
                    msgResultado = NOME_FUNCAO
                        + " parâmetro 'versão' é obrigatório.";
                    return true;
                }
                else
                {
                    if (tipoAmbiente != (int)VLB.TipoAmbiente.VLB_TPAMB_PRODUCAO && tipoAmbiente != (int)VLB.TipoAmbiente.VLB_TPAMB_HOMOLOGACAO)
                    {
                        msgResultado = NOME_FUNCAO
                        + " o código de tipo de ambiente não é válida.";
                        cStat = -1;
                        return true;
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(pathCompletoXMLOrigem) || !Directory.Exists(Path.GetDirectoryName(pathCompletoXMLOrigem)))
                        {
                            msgResultado = NOME_FUNCAO
                                + " local informado no parâmetro sCaminhoXMLEPEC não é válido ou não foi informado.";
                            cStat = -2;
                            return true;
                        }
                        else
                        {
                            if (String.IsNullOrEmpty(pathCompletoXMLDestino))
                            {
                                msgResultado = NOME_FUNCAO + " não foi informado o caminho do arquivo de retorno.";
                                cStat = -3;
                                return true;
                            }
                            else
                            {
                                if (!Directory.Exists(Path.GetDirectoryName(pathCompletoXMLDestino)))
                                {
                                    msgResultado = NOME_FUNCAO + " não foi possível criar o arquivo '" + pathCompletoXMLDestino
                                        + "'. Verifique se o caminho é válido!";
                                    cStat = -4;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        #endregion

        #endregion
    }
}
