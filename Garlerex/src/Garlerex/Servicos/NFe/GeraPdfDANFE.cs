/*
 * Renders the DANFE PDF for an NF-e XML file through the library's geraPdfDANFE, after checking
 * the layout flags and that the file exists. GerarPdfDANFE trims its inputs, validates them with
 * ValidarGerarPdfDANFE and adds a default footer option when none is present. When the first
 * attempt returns 7908, it retries once with an ANSI read of the file. The result code and message
 * come back in cStat and msgResultado.
 */
using System;
using System.IO;

namespace Garlerex.Servicos.NFe
{
    internal class GeraPdfDANFE
    {
        #region Declaração de variáveis de escopo da classe

        /// <summary>
        /// Library object that reads files and generates the PDF.
        /// </summary>
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        #endregion

        #region Gera PDF DANFE

        /// <summary>
        /// Returns false only when validation fails, with the reason in msgResultado. Once
        /// validation passes it returns true, and the library's outcome is in cStat. All string
        /// arguments must be non-null, since each is trimmed.
        /// </summary>
        internal Boolean GerarPdfDANFE(
            String arquivoXMLPathOrigem,
            String dadosEmissor,
            String quadroRecibo,
            String quadroFatura,
            String quadroISSQN,
            String DPEC,
            String separadorItem,
            String opcoesSaida,
            out Int32 cStat, 
            out String msgResultado)
        {
            arquivoXMLPathOrigem = arquivoXMLPathOrigem.Trim();
            dadosEmissor = dadosEmissor.Trim();
            quadroRecibo = quadroRecibo.Trim();
            quadroFatura = quadroFatura.Trim();
            quadroISSQN = quadroISSQN.Trim();
            opcoesSaida = opcoesSaida.Trim();
            DPEC = DPEC.Trim();
            separadorItem = separadorItem.Trim();

            msgResultado = "";
            cStat = 0;

            /* ValidarGerarPdfDANFE
             * param  	     : out String msgResultado, // mensagem de retorno
             * param  	     : out String pathCompletoXMLAssinar, //path do arquivo XML
             * param  	     : out String quadroRecibo, // se usa o quadro recorte de entrega S=SIM, I=Imprimir anexo
             * param  	     : out String quadroFatura, // igual ao quadro de DFE
             * param  	     : out String quadroISSQN, // igual ao quadro de DFE
             * param  	     : out String separadorItem, // L=linha, T=tabulação, B=brancos, C=c'ontinuação
             * retorno      : true se não validou, false se validou
             * descrição    : validar a entrada de dados para a função geraPdfDANFE
             */
            if (!ValidarGerarPdfDANFE(ref msgResultado, arquivoXMLPathOrigem, quadroRecibo, quadroFatura, quadroISSQN, separadorItem))
            {
                // The first attempt reads the file with File.ReadAllText and its default encoding
                // detection.
                String strXMLNFe = File.ReadAllText(arquivoXMLPathOrigem);

                // The footer is added only when opcoesSaida contains no "[RODAPE", matched
                // case-sensitively. For an empty opcoesSaida the result is just the bracketed
                // footer with the current year.
                if (!opcoesSaida.Contains("[RODAPE"))
                    opcoesSaida += $"[RODAPE=DANFe gerado usando a NFeLibrary - Exemplo Sistemas - www.exemplo.example - (C) {DateTime.Now.Year}- Todos os direitos reservados.]";

                //Consumir a biblioteca
                cStat = nfe.geraPdfDANFE(strXMLNFe, dadosEmissor, quadroRecibo, quadroFatura, quadroISSQN, DPEC, separadorItem,
                    opcoesSaida, ref msgResultado);

                // On 7908 the file is reread with LeArquivoANSI and generation runs once more; the
                // code from that second attempt is final.
                if (cStat == 7908)
                {
                    strXMLNFe = nfe.LeArquivoANSI(arquivoXMLPathOrigem, ref cStat, ref msgResultado);

                    cStat = nfe.geraPdfDANFE(strXMLNFe, dadosEmissor, quadroRecibo, quadroFatura, quadroISSQN, DPEC, separadorItem,
                        opcoesSaida, ref msgResultado);
                }
                return true;
            }
            return false;
        }

        #region Validar Gerar PDF DANFE

        /// <summary>
        /// Returns true on the first failed check. Recibo must be S or I, fatura and ISSQN S or N,
        /// and separador L, T, B or C; all are compared in upper case, so lower-case letters pass.
        /// The XML path must name an existing file. DPEC, dadosEmissor and opcoesSaida are not
        /// checked.
        /// </summary>
        private Boolean ValidarGerarPdfDANFE(ref String msgResultado, String pathCompletoXMLAssinar, String quadroRecibo, String quadroFatura, String quadroISSQN, String separadorItem)
        {
            if (quadroRecibo.ToUpper() != "S" && quadroRecibo.ToUpper() != "I")
            {
                msgResultado = "NFeGeraDANFe: parâmetro sQuadroRecibo não foi informado ou é inválido. Deve ser informado 'S' ou 'I'.";
                return true;
            }
            else
            {
                if (quadroFatura.ToUpper() != "S" && quadroFatura.ToUpper() != "N")
                {
                    msgResultado = "NFeGeraDANFe: parâmetro sQuadroFatura não foi informado ou é inválido. Deve ser informado 'S' ou 'N'.";
                    return true;
                }
                else
                {
                    if (quadroISSQN.ToUpper() != "S" && quadroISSQN.ToUpper() != "N")
                    {
                        msgResultado = "NFeGeraDANFe: parâmetro sQuadroISSQN não foi informado ou é inválido. Deve ser informado 'S' ou 'N'.";
                        return true;
                    }
                    else
                    {
                        if (separadorItem.ToUpper() != "L" && separadorItem.ToUpper() != "T" && separadorItem.ToUpper() != "B" && separadorItem.ToUpper() != "C")
                        {
                            msgResultado = "NFeGeraDANFe: parâmetro sSeparadorItem não foi informado ou é inválido. Deve ser informado 'L', 'T', 'B' ou 'Z'.";
                            return true;
                        }
                        else
                        {
                            if (String.IsNullOrEmpty(pathCompletoXMLAssinar) || !File.Exists(pathCompletoXMLAssinar))
                            {
                                msgResultado = "NFeGeraDANFe: Arquivo " + pathCompletoXMLAssinar + " não localizado!";
                                return true;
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
