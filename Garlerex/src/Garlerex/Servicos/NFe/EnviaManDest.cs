/*
 * Sends a recipient manifestation event for one NF-e key. On codes 135 or 136 it writes the
 * returned XML and the request XML to files, when their paths are given. EnviarManDest trims its
 * inputs and runs ValidarEnviarManDest. It then picks a certificate when none was named, checks
 * the license against the author's CNPJ/CPF and calls EnviaManDest2 on the shared library object.
 * The protocol number and its date/time come back joined in one string. File-write failures are
 * reported through statusGrav and msgRetGrav rather than through the bool result.
 */
using System;
using System.IO;
using Garlerex.Util;

namespace Garlerex.Servicos.NFe
{
    internal class EnviaManDest
    {
        #region Declaração de variáveis de escopo da classe

        /// <summary>
        /// Library object used for the certificate lookup and the EnviaManDest2 web call.
        /// </summary>
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        #endregion

        #region Envia Manifestação de destinatário

        /// <summary>
        /// Returns false when validation, certificate lookup or the license check fails. Once
        /// EnviaManDest2 has run it returns true on every path, including failed file writes. All
        /// string arguments must be non-null, as each is trimmed or passed through TratarCNPJCPF
        /// before use.
        /// </summary>
        internal Boolean EnviarManDest(
            String siglaWS,
            Int32 tpAmb,
            String nmCertif,
            out String msgDados,
            out String msgRetWS,
            out String msgResul,
            String chNFe,
            String CNPJAutor,
            String dhEvent,
            String tpEvent,
            String justific,
            out String numProtDhProt,
            out String XMLRet,
            out String msgRetGrav,
            out Int32 statusGrav,
            out Int32 cStat,
            String versao,
            String proxy,
            String usu,
            String pw,
            String lic,
            String arqXMLRet,
            String arqXMLPed,
            Int32 seqEvent
            )
        {
            siglaWS = siglaWS.Trim();
            nmCertif = nmCertif.Trim();
            versao = versao.Trim();
            chNFe = chNFe.Trim();
            arqXMLRet = arqXMLRet.Trim();
            arqXMLPed = arqXMLPed.Trim();
            // The author's number goes through TratarCNPJCPF, and that result is what validation,
            // the license check and the web call all receive.
            CNPJAutor = TrataDados.TratarCNPJCPF(CNPJAutor);
            dhEvent = dhEvent.Trim();
            tpEvent = tpEvent.Trim();
            justific = justific.Trim();
            proxy = proxy.Trim();
            usu = usu.Trim();
            pw = pw.Trim();
            lic = lic.Trim();

            cStat = 0;
            msgDados = "";
            msgRetWS = "";
            msgResul = "";
            msgRetGrav = "";
            statusGrav = 0;
            XMLRet = "";
            numProtDhProt = "";
            // Local holders for the library's separate protocol number and timestamp, joined into
            // numProtDhProt after the call.
            String nProt = "";
            String dhProt = "";

            /* ValidarEnviarManDest
             * param  	     : out String msgResultado, // mensagem de retorno
             * param  	     : out String NOME_FUNCAO, //Nome da da função que está sendo chamada
             * param  	     : out String sSiglaWS, // Sigla WS
             * param  	     : out String sVersao, //Versão do XML de Configuração do WS
             * param  	     : out int iTipoAmbiente, // Tipo de ambiente
             * param  	     : out String sChaveNFe, // chave da NFe
             * param  	     : out String sCNPJAutor, // CNPJ de quem está solicitando
             * param  	     : out String sTpEvento, // 0 - Ciencia da Operação, 1 - Confirmação da Operação, 2 - Desconhecimento da Operação, 3 - Operação não Realizada
             * param　　　　　　　: out String sJustificativa, // Descrição da justificativa
             * param  	     : out String sArquivoXML, // path do arquivo XML de resposta
             * param  	     : out String sArquivoXMLPedido, // path do arquivo XML de requisição
             * param  	     : out int cStat, // código do status do processamento.
             * param  	     : out int nSeqEvento // nSequência do evento
             * retorno      : true se não validou, false se validou
             * descrição    : validar a entrada de dados para a função EnviaManDest
             */
            if (ValidarEnviarManDest("NFeEnviaManDest:", ref msgResul, siglaWS, versao, tpAmb, chNFe, CNPJAutor, tpEvent,
                justific, arqXMLRet, arqXMLPed, out cStat, seqEvent))
            {
                return false;
            }

            // A code above 5402 from PegaNomeCertificado stops here, leaving that code in cStat
            // and the library's text in msgResul.
            if (String.IsNullOrEmpty(nmCertif))
            {
                //verifica o nome do certificado 
                cStat = nfe.PegaNomeCertificado(ref nmCertif, ref msgResul);
                if (cStat > 5402)
                {
                    return false;
                }
            }

            // On a failed license check, ValidarLicenca's message is prefixed with the function
            // name and its cStat is returned as is.
            if (!ValidaLicenca.ValidarLicenca(lic, tpAmb, ValidaLicenca.Produto.NFeLibrary, out msgResul, out cStat, true,
                CNPJAutor))
            {
                // objeto para atribuir uma nuova mensagem.
                msgResul = "NFeEnviaManDest: " + msgResul;
                return false;
            }

            // int.Parse cannot fail here, because validation has already limited tpEvent to "0"
            // through "3".
            XMLRet = nfe.EnviaManDest2(siglaWS, tpAmb, nmCertif, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResul,
                chNFe, CNPJAutor, dhEvent, int.Parse(tpEvent), seqEvent, justific, ref nProt, ref dhProt, proxy, usu, pw, lic);

            // For example, protocol "ABC" and timestamp "XYZ" give "ABC|XYZ"; when the library
            // fills neither, the result is just "|".
            numProtDhProt = nProt + "|" + dhProt;

            // Files are written only for codes 135 and 136, and an empty arqXMLRet or arqXMLPed
            // skips that file.
            if ((cStat == 135)
                || (cStat == 136))
            {
                if (arqXMLRet != "")
                {
                    // A failed write of the returned XML sets statusGrav to -12. It replaces the
                    // write message with a fixed text and returns before the request file is
                    // attempted.
                    Boolean Grava = Util.ManipulaArquivos.GravarArquivo(out msgRetGrav, XMLRet, arqXMLRet);
                    if (!Grava)
                    {
                        statusGrav = -12;
                        msgRetGrav = "Erro ao carregar dados do retorno.";
                        return true;
                    }
                }

                //grava o XML com os dados da solicitação
                if (arqXMLPed != "")
                {
                    // The request XML saved here is msgDados as filled by EnviaManDest2; a failed
                    // write sets statusGrav to -14 with a fixed message.
                    Boolean grava = Util.ManipulaArquivos.GravarArquivo(out msgRetGrav, msgDados, arqXMLPed);
                    if (!grava)
                    {
                        statusGrav = -14;
                        msgRetGrav = "Erro ao gravar XML com os dados da solicitação.";
                        return true;
                    }
                }
            }
            return true;
        }

        #region Valida Enviar Manifestação de destinatário

        /// <summary>
        /// Returns true on the first failed check, with msgResultado prefixed by NOME_FUNCAO. The
        /// cStat codes are: -3 for a missing sigla, 0 for a missing versao, -4 for a bad ambiente
        /// and -5 for a key that is not 44 characters. They are -6 for an empty author number, -8
        /// for an event type outside "0" to "3" and -9 for a short justification. The code is 0 for
        /// a bad return-file directory, a bad request-file directory or a sequence number other
        /// than 1 or 2.
        /// </summary>
        private Boolean ValidarEnviarManDest(String NOME_FUNCAO, ref String msgResultado, String siglaWS, String versao, Int32 tipoAmbiente, String chaveNFe,
            String CNPJjAutor, String tpEvento, String justificativa, String arquivoXMLRet, String arquivoXMLPedido, out Int32 cStat, Int32 seqEvento)
        {
            cStat = 0;
            if (String.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO
                    + " a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                cStat = -3;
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
                        cStat = -4;
                        return true;
                    }
                    else
                    {
                        // Only the length is checked, so any 44-character string passes, digits or
                        // not.
                        if (chaveNFe.Length != 44)
                        {
                            msgResultado = NOME_FUNCAO + " a chave da NF-e está em branco, ou não possui 44 caracteres.";
                            cStat = -5;
                            return true;
                        }
                        else
                        {
                            if (String.IsNullOrEmpty(CNPJjAutor))
                            {
                                msgResultado = NOME_FUNCAO + " o CNPJ/CPF é inválido, ou está em branco.";
                                cStat = -6;
                                return true;
                            }
                            else
                            {
                                if (tpEvento != "0" && tpEvento != "1" && tpEvento != "2" && tpEvento != "3")
                                {
                                    msgResultado = NOME_FUNCAO + " o tipo do evento deve ser 0, 1, 2 ou 3.";
                                    cStat = -8;
                                    return true;
                                }
                                else
                                {
                                    // A justification of at least 15 characters is required only
                                    // for event type "3"; for the other types it is not checked.
                                    // For example, type "3" with a 14-character text fails with
                                    // -9.
                                    if ((tpEvento == "3") && (justificativa.Length < 15))
                                    {
                                        msgResultado = NOME_FUNCAO + " a justific está em branco, ou não possui ao menos 15 caracteres.";
                                        cStat = -9;
                                        return true;
                                    }
                                    else
                                    {
                                        // Both output paths are optional: an empty path passes,
                                        // and a given path only needs an existing directory.
                                        if (!String.IsNullOrEmpty(arquivoXMLRet) && !Directory.Exists(Path.GetDirectoryName(arquivoXMLRet)))
                                        {
                                            msgResultado = NOME_FUNCAO + " local informado no parâmetro sArquivoXML não é válido.";
                                            cStat = 0;
                                            return true;
                                        }
                                        else
                                        {
                                            if (!String.IsNullOrEmpty(arquivoXMLPedido)
                                                && !Directory.Exists(Path.GetDirectoryName(arquivoXMLPedido)))
                                            {
                                                msgResultado = NOME_FUNCAO + " local informado no parâmetro sArquivoXMLPedido não é válido.";
                                                cStat = 0;
                                                return true;
                                            }
                                            else
                                            {
                                                // Only sequence numbers 1 and 2 are accepted.
                                                if (seqEvento != 1 && seqEvento != 2)
                                                {
                                                    msgResultado = NOME_FUNCAO + " a sequencia do evento é inválida.";
                                                    cStat = 0;
                                                    return true;
                                                }
                                            }
                                        }
                                    }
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
