/*
 * Sends a CC-e correction event for an NF-e through NFe_Util_2G.Util.EnviaCCe2G and saves the
 * returned XML to disk. EnviarCCe trims the string inputs, resets every output and runs
 * ValidarEnviarCCe. It then looks up a certificate name when none was given, calls the web
 * service, and writes the file only when cStat is 135. A false return means the request never
 * reached the service; true means it did, and the outcome must be read from cStat, msgResultado
 * and statusGravacao.
 */
using Garlerex.Util;
using System;
using System.IO;

namespace Garlerex.Servicos.NFe
{
    internal class EnviaCCe
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        internal bool EnviarCCe(string siglaWS, Int32 tipoAmbiente, string nomeCertificado, string versao,
                                out string msgDados, out string msgRetWS, out Int32 cStat, out string msgResultado, string chaveNFe,
                                string textoCorrecao, Int32 nSeqEvento, string dataCorrecao, out string nroProtocolo,
                                out string dhProtocolo, out string xmlRetornoAutorizado,
                                out string msgRetGravacao, out Int32 statusGravacao, string pathCompletoXMLAutorizado,
                                string proxy, string usuario, string senha, string licenca, Int32 textoAcentuado)
        {
            // Every string argument must be non-null, because Trim is called on each one here
            // before any check.
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            chaveNFe = chaveNFe.Trim();
            textoCorrecao = textoCorrecao.Trim();
            dataCorrecao = dataCorrecao.Trim();
            licenca = licenca.Trim();
            pathCompletoXMLAutorizado = pathCompletoXMLAutorizado.Trim();

            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            nroProtocolo = "";
            dhProtocolo = "";
            cStat = 0;
            msgRetGravacao = "";
            statusGravacao = 0;
            xmlRetornoAutorizado = "";

            // ValidarEnviarCCe returns true when a check fails, so a true result here ends the
            // call with msgResultado already set.
            if (ValidarEnviarCCe(ref msgResultado, siglaWS, versao, tipoAmbiente, pathCompletoXMLAutorizado, chaveNFe,
                            textoCorrecao, nSeqEvento, dataCorrecao, textoAcentuado))
                return false;

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                cStat = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);

                // A lookup status above 5402 stops the send; 5402 or lower lets it go on with the
                // name the lookup wrote back into nomeCertificado.
                if (cStat > 5402)
                    return false;
            }

            xmlRetornoAutorizado = nfe.EnviaCCe2G(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, 
                                                                 ref msgRetWS, ref cStat, ref msgResultado, chaveNFe, textoCorrecao, 
                                                                 textoAcentuado, nSeqEvento, dataCorrecao, ref nroProtocolo, 
                                                                 ref dhProtocolo, proxy, usuario, senha, licenca);

            // The file is written only for cStat 135 with a non-empty reply; a failed write sets
            // statusGravacao to -1 and leaves the reason in msgRetGravacao, but the method still
            // returns true.
            if ((cStat == 135) && (xmlRetornoAutorizado != ""))
            {
                bool bRetGrav = ManipulaArquivos.GravarArquivo(out msgRetGravacao, xmlRetornoAutorizado,
                                                               pathCompletoXMLAutorizado);
                if (!bRetGrav)
                    statusGravacao = -1;
            }

            return true;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure sets msgResultado and returns true;
        /// false means every input passed.
        /// </summary>
        private bool ValidarEnviarCCe(ref string msgResultado, string siglaWS, string versao, Int32 tipoAmbiente,
                                      string pathXMLAutorizado, string chaveNFe, string textoCorrecao, Int32 nSeqEvento,
                                      string dataCorrecao, Int32 textoAcentuado)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeEnviaCCe: " + "a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. " +
                                        "Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            else if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeEnviaCCe: " + "parâmetro 'versão' é obrigatório.";
                return true;
            }
            else if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = "NFeEnviaCCe: " + "o código de tipo de ambiente não é válida.";
                return true;
            }
            else if (!string.IsNullOrEmpty(pathXMLAutorizado) && !Directory.Exists(Path.GetDirectoryName(pathXMLAutorizado)))
            {
                // An empty path skips this check; otherwise the folder part must exist, so a bare
                // name such as 'ret.xml' fails because its directory part is the empty string.
                msgResultado = "NFeEnviaCCe: " + "o diretorio informado no parâmetro 'sArquivoRetorno' não é válido ou não foi informado.";
                return true;
            }
            else if (chaveNFe.Length != 44)
            {
                msgResultado = "NFeEnviaCCe: " + "a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }
            else if (textoCorrecao.Length < 15 || textoCorrecao.Length > 1000)
            {
                // Length is checked after trimming, with both ends inclusive: 15 and 1000
                // characters pass, 14 and 1001 fail.
                msgResultado = "NFeEnviaCCe:"  + "o texto da correção deve ter entre 15 e 1000 caracteres. O texto informado não está dentro desta faixa. " +
                                        "Note que se você usou caracteres especiais, eles podem ter sido substituídos por mais de um caractere. " +
                                        "Por exemplo 'º' vira '.o'.";
                return true;
            }
            else if (nSeqEvento < 1 || nSeqEvento > 20)
            {
                msgResultado = "NFeEnviaCCe: " + "o número da sequência da CC-e deve estar entre 1 e 20!";
                return true;
            }
            else if (dataCorrecao.Length != 25)
            {
                // Only the length is checked: 10 characters of date, 1 for T, 8 of time and 6 of
                // offset make 25; the content itself is not parsed.
                msgResultado = "NFeEnviaCCe: " + "a data da correção não está em um formato válido. O formato é AAAA-MM-DDThh:mm:ss-hh:mm! " +
                               "Para mais detalhes, consulte a documentação do campo dhEvento da NT2011.003!";
                return true;
            }
            else if (textoAcentuado < 0 || textoAcentuado > 1)
            {
                // textoAcentuado is passed on to EnviaCCe2G, so only 0 and 1 are let through.
                msgResultado = "NFeEnviaCCe: " + "o parâmetro iTextoAcentuado deve ser 0 (texto não acentuado) ou 1 (texto acentuado).";
                return true;
            }

            return false;
        }
    }
}
