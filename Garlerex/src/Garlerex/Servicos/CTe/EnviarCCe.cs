/*
 * Sends a CT-e correction letter (CC-e) event. CTeEnviarCCe first trims its text inputs and checks
 * them with ValidaEnviarCCe. When no certificate name is given, it looks one up through the
 * class's CTe_Util.Util instance, then hands everything to cte.EnviaCCe. Results come back through
 * out parameters: cStat and the message texts from the service call, plus cStatSalvarArq and
 * msgResultadoSalvarArq for writing the returned XML to retArqXMLPathCompleto, which happens only
 * when cStat is 135. The method returns false only before the service is called; after the call it
 * returns true, so callers must read cStat for the outcome.
 */
using System;

namespace Garlerex.Servicos.CTe
{
    internal class EnviarCCe
    {
        /// <summary>
        /// One helper instance per EnviarCCe object, used for both the certificate lookup and the
        /// send.
        /// </summary>
        private CTe_Util.Util cte = new CTe_Util.Util();

        #region Métodos internos
        internal bool CTeEnviarCCe(string siglaWS,
                                  int tipoAmbiente,
                                  string nomeCertificado,
                                  string versao,
                                  out string msgDados,
                                  out string msgRetWS,
                                  out int cStat,
                                  out string msgResultado,
                                  out int cStatSalvarArq,
                                  out string msgResultadoSalvarArq,
                                  string chaveCTe,
                                  string XMLCorrecao,
                                  int textoAcentuado,
                                  int nroCorrecao,
                                  string dataCorrecao,
                                  out string nroProtocolo,
                                  out string dhProtocolo,
                                  out string XMLRetorno,
                                  string retArqXMLPathCompleto,
                                  string proxy,
                                  string usuario,
                                  string senha,
                                  string licenca)
        {
            // Every out parameter gets a value first, because the validation and certificate paths
            // return early.
            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            msgResultadoSalvarArq = "";
            nroProtocolo = "";
            dhProtocolo = "";
            XMLRetorno = "";
            cStat = 0;
            cStatSalvarArq = 0;

            // Trimming happens before validation, so a value made only of spaces counts as empty;
            // a null argument throws NullReferenceException here.
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            XMLCorrecao = XMLCorrecao.Trim();
            dataCorrecao = dataCorrecao.Trim();
            licenca = licenca.Trim();
            retArqXMLPathCompleto = retArqXMLPathCompleto.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();

            // Validation stops at the first failed rule and leaves that rule's text in
            // msgResultado, with the caller's name prefix in front.
            bool dadosInvalidos = ValidaEnviarCCe(retArqXMLPathCompleto, tipoAmbiente, ref msgResultado, siglaWS, versao, "CTeEnviaCCe:", chaveCTe, XMLCorrecao, nroCorrecao, dataCorrecao);

            if (dadosInvalidos)
            {
                // Every validation failure maps to cStat -1; ValidaEnviarCCe itself sets no code.
                cStat = -1;
                return false;
            }
            //Procura nome do certificado, se não encontrar sai...
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // Reached only when no certificate name was supplied. PegaNomeCertificado fills
                // nomeCertificado and msgResultado, and a result above 1 ends the call with false
                // while cStat stays 0.
                int resul = cte.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (resul > 1)
                {
                    return false;
                }
            }

            // EnviaCCe sets cStat, the message texts and the protocol number and time through ref,
            // and returns the XML that is saved below.
            XMLRetorno = cte.EnviaCCe(siglaWS, tipoAmbiente, nomeCertificado, versao,
                                      ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, chaveCTe, XMLCorrecao,
                                      textoAcentuado, nroCorrecao, dataCorrecao, ref nroProtocolo, ref dhProtocolo, proxy,
                                      usuario, senha, licenca);

            // Only status 135 writes the file; for any other status cStatSalvarArq stays 0 and
            // msgResultadoSalvarArq stays empty.
            if (cStat == 135)
            {
                bool valida = global::Util.ManipulaArquivo.gravarArquivo(out msgResultadoSalvarArq, XMLRetorno, retArqXMLPathCompleto);
                // 1 when gravarArquivo returned true, 0 when it returned false, with its text in
                // msgResultadoSalvarArq.
                cStatSalvarArq = (valida) ? 1 : 0;
            }

            return true;
        }

        /// <summary>
        /// Returns true when a rule fails and false when all pass.
        /// </summary>
        private bool ValidaEnviarCCe(string retArqXMLPathCompleto, int tipoAmbiente, ref string msgResultado, string siglaWS, string versao, string NOME_FUNCAO, string chaveCTe, string XMLCorrecao, int nroCorrecao, string dataCorrecao)
        {
            // The path checks come first. A bare file name such as "ret.xml" has an empty
            // directory part, which Directory.Exists rejects. A path ending in a backslash passes
            // the directory check and is caught by the rule after it.
            if (string.IsNullOrEmpty(retArqXMLPathCompleto))
            {
                msgResultado = NOME_FUNCAO + "Não foi informado o caminho do arquivo de retorno.";
                return true;
            }
            else if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(retArqXMLPathCompleto)))
            {
                msgResultado = NOME_FUNCAO + "o caminho informado no parâmetro '" + retArqXMLPathCompleto + "' não é válido.";
                return true;
            }
            else if (retArqXMLPathCompleto.EndsWith("\\"))
            {
                msgResultado = NOME_FUNCAO + " nome do arquivo " + retArqXMLPathCompleto + " não é válido.";
                return true;
            }
            else if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = NOME_FUNCAO + "O parâmetro iAmbiente deve ser 1 (Produção) ou 2 (Homologação).";
                return true;
            }
            else if (String.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + "a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            else if (String.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + "parâmetro 'sVersão' é obrigatório.";
                return true;
            }
            else if (string.IsNullOrEmpty(chaveCTe) || !(chaveCTe.Length == 44))
            {
                msgResultado = NOME_FUNCAO + "A chave da CTe não é válida. A chave deve ter exatamente 44 dígitos.";
                return true;
            }
            else if (string.IsNullOrEmpty(XMLCorrecao))
            {
                msgResultado = NOME_FUNCAO + "É obrigatório informar pelo menos um grupo, campo e valor alterado.";
                return true;
            }
            else if (nroCorrecao < 1 || nroCorrecao > 20)
            {
                // The sequence number must lie in 1 to 20, so 0 and 21 both fail here.
                msgResultado = NOME_FUNCAO + "O número da sequência da CC-e deve estar entre 1 e 20!";
                return true;
            }
            else if (string.IsNullOrEmpty(dataCorrecao) || !(dataCorrecao.Length == 25))
            {
                // Only the length is checked: the pattern AAAA-MM-DDThh:mm:ss-hh:mm has 25
                // characters, and any other 25-character text also passes.
                msgResultado = NOME_FUNCAO + "A data da correção não está em um formato válido. O formato é AAAA-MM-DDThh:mm:ss-hh:mm!";
                return true;
            }
            return false;
        }
        #endregion

    }
}
