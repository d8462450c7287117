/*
 * Sends an e-mail through the NFe_Util_2G library after checking three flag parameters.
 * EnviarEmail trims every argument and sets a default timeout. It returns false only when a flag
 * is not exactly "0" or "1"; otherwise it returns true and passes back the library's status in
 * cStat.
 */
using System;
using Garlerex.Util;

namespace Garlerex.Servicos.NFe
{
    internal class EnviaEmail
    {
        internal bool EnviarEmail(string emailRemetente, string nomeRemetente, string emailsDestinatarios, string emailBCCs, string assunto,
                                                            string mensagem, string anexos, string SMTP, string portaSMTP, string SSL, string SMTPUsuario, string SMTPSenha,
                                                            string HTML, string confirmacao, string timeOut, out int cStat, out string msgResultado)
        {

            // Trim dereferences every string argument, so none of them may be null.
            emailRemetente = emailRemetente.Trim();
            nomeRemetente = nomeRemetente.Trim();
            emailsDestinatarios = emailsDestinatarios.Trim();
            emailBCCs = emailBCCs.Trim();
            assunto = assunto.Trim();
            mensagem = mensagem.Trim();
            anexos = anexos.Trim();
            SMTP = SMTP.Trim();
            portaSMTP = portaSMTP.Trim();
            SSL = SSL.Trim();
            SMTPUsuario = SMTPUsuario.Trim();
            SMTPSenha = SMTPSenha.Trim();
            HTML = HTML.Trim();
            confirmacao = confirmacao.Trim();
            timeOut = timeOut.Trim();

            // Both an empty value and "0" become 180000, so this method never passes a zero
            // timeout to the library.
            if (timeOut == "0" || string.IsNullOrEmpty(timeOut))
                timeOut = "180000";

            cStat = 0;
            msgResultado = "";

            if (ValidarEnviarEmail(ref msgResultado, SSL, HTML, confirmacao))
            { return false; }
            else
            {
                // Apart from the flags, no address, server or attachment is checked here; that is
                // left to EnvEmail2, whose return value becomes cStat.
                cStat = nfe.EnvEmail2(emailRemetente, nomeRemetente, emailsDestinatarios, emailBCCs, assunto, mensagem, anexos, SMTP, portaSMTP, SSL, SMTPUsuario, SMTPSenha, HTML, confirmacao, ref msgResultado, timeOut);
                return true;
            }
        }
        private bool ValidarEnviarEmail(ref string msgResultado, string SSL, string HTML, string confirmacao)
        {
            // The comparisons are exact, so values such as "true" or "01" are rejected; the first
            // failing flag sets msgResultado.
            if (!SSL.Equals("0") && !SSL.Equals("1"))
            {
                msgResultado = "NFeEnviaEmail: o parâmetro iSSL deve ser 0 (não) ou 1 (sim).";
                return true;
            }
            else if (!HTML.Equals("0") && !HTML.Equals("1"))
            {
                msgResultado = "NFeEnviaEmail: o parâmetro bHTML não foi informado ou é inválido.";
                return true;
            }
            else if (!confirmacao.Equals("0") && !confirmacao.Equals("1"))
            {
                msgResultado = "NFeEnviaEmail: o parâmetro bConfirmacaoLeitura não foi informado ou é inválido.";
                return true;
            }

            return false;
        }
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();
    }
}
