/*
 * Sends an e-mail directly over SMTP with MailKit and MimeKit, after validating the inputs and
 * checking a license. EnviarEmailV2 trims the text arguments, normalizes the CNPJ/CPF and splits
 * the recipient, BCC and attachment lists on semicolons and commas. ValidarEnviarEmailV2 then
 * checks everything in a fixed order. Once validation and the license pass, it builds a
 * MimeMessage, connects with the chosen socket option, authenticates when credentials are present,
 * and sends. The boolean is false only for a validation or license failure; after that it is
 * always true, and cStat separates success (7100) from any caught send error (7115).
 */
using System;
using Garlerex.Util;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using System.Threading;

namespace Garlerex.Servicos.NFe
{
    internal class EnviaEmailV2
    {
        internal bool EnviarEmailV2(string emailRemetente, string nomeRemetente, string emailsDestinatario, string emailsBCC, string assunto,
                                                            string mensagem, string anexo, string smtpCliente, int smtpPorta, string smtpUsuario, string smtpSenha,
                                                            int tipoCriptografia, int HTML, int confirmacao, int timeOut, out int cStat, out string msgResultado, string cnpjcpf, string licenca)
        {

            // Only the string arguments are trimmed, and each of them must be non-null.
            emailRemetente = emailRemetente.Trim();
            nomeRemetente = nomeRemetente.Trim();
            emailsDestinatario = emailsDestinatario.Trim();
            emailsBCC = emailsBCC.Trim();
            assunto = assunto.Trim();
            mensagem = mensagem.Trim();
            anexo = anexo.Trim();
            smtpCliente = smtpCliente.Trim();
            smtpUsuario = smtpUsuario.Trim();
            smtpSenha = smtpSenha.Trim();

            // A zero timeout becomes 180000, which MailKit reads as milliseconds, so the default
            // is three minutes.
            if (timeOut == 0)
                timeOut = 180000;

            cnpjcpf = TrataDados.TratarCNPJCPF(cnpjcpf);

            msgResultado = "";

            // Entries are not trimmed after splitting, so a list written as x; y keeps a leading
            // space on the second entry, while empty entries from doubled separators are dropped.
            char[] delimiterChars = { ';', ',' }; //foi usado aqui também pois os usuários estavam informado emails separados por ; ao inves de ,
            string[] txtAnexo = anexo.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
            string[] txtEmailDestinatario = emailsDestinatario.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
            string[] txtEmailBCC = emailsBCC.Trim().Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

            // On failure the validator has already set both cStat and msgResultado.
            if (ValidarEnviarEmailV2(ref msgResultado, emailRemetente, txtEmailDestinatario, txtEmailBCC, assunto, mensagem,
                                                                                    txtAnexo, smtpCliente, smtpPorta, smtpUsuario, smtpSenha, tipoCriptografia, out cStat, cnpjcpf))
            { return false; }
            else
            {
                if (!string.IsNullOrEmpty(nomeRemetente))
                {
                    // Produces the Name<address> form, which MailboxAddress.Parse later reads as a
                    // display name plus an address; the validator checked the bare address before
                    // this change.
                    emailRemetente = nomeRemetente + "<" + emailRemetente + ">";
                }

                // When the first license check fails it runs once more with msgResultado cleared;
                // only a second failure stops the send, returning false with the cStat set by
                // ValidarLicenca.
                if (!ValidaLicenca.ValidarLicenca(licenca, 1, ValidaLicenca.Produto.NFeLibrary, out msgResultado, out cStat, true, cnpjcpf))
                {
                    msgResultado = "";
                    if (!ValidaLicenca.ValidarLicenca(licenca, 1, ValidaLicenca.Produto.NFeLibrary, out msgResultado, out cStat, true, cnpjcpf))
                    {
                        msgResultado = "NFSEnviarEmailV2: " + msgResultado;
                        return false;
                    }
                }

                SmtpClient emailCliente = new SmtpClient();
                try
                {
                    // The success values are set before any SMTP work, and each catch block below
                    // replaces them with 7115 and its own message.
                    cStat = 7100;
                    msgResultado = "NFeEnviaEmailv2: " + "Email enviado";

                    MimeMessage mensagemEmail = new MimeMessage();
                    mensagemEmail.From.Add(MailboxAddress.Parse(emailRemetente));
                    // With confirmacao 1 the read-receipt header names the sender, including any
                    // display name added above.
                    if (confirmacao == 1)
                        mensagemEmail.Headers.Add("Disposition-Notification-to", emailRemetente);
                    foreach (string emailTo in txtEmailDestinatario)
                    {
                        mensagemEmail.To.Add(MailboxAddress.Parse(emailTo));
                    }

                    foreach (string emailBccTo in txtEmailBCC)
                    {
                        mensagemEmail.Bcc.Add(MailboxAddress.Parse(emailBccTo));
                    }

                    mensagemEmail.Subject = assunto;

                    //crio o corpo da mensagem
                    var corpo = new BodyBuilder();
                    // The validator does not check HTML; a value other than 0 or 1 sets neither
                    // body.
                    if (HTML == 0)
                        corpo.TextBody = mensagem;
                    else if (HTML == 1)
                        corpo.HtmlBody = mensagem;

                    foreach (string item in txtAnexo)
                    {
                        // Attachments.Add with a path reads the file from disk at this point; the
                        // validator only confirmed that each path existed.
                        corpo.Attachments.Add(item);
                    }

                    //atribuo o corpo da mensagem para a mensagem de e-mail
                    mensagemEmail.Body = corpo.ToMessageBody();

                    //configurações de time out
                    emailCliente.Timeout = timeOut;
                    // The validator rejects values above 3, and 0 to 3 map to no encryption, SSL
                    // on connect, STARTTLS and automatic choice.
                    switch (tipoCriptografia)
                    {
                        case 0:
                            emailCliente.Connect(smtpCliente, smtpPorta, SecureSocketOptions.None);
                            break;
                        case 1:
                            emailCliente.Connect(smtpCliente, smtpPorta, SecureSocketOptions.SslOnConnect);
                            break;
                        case 2:
                            emailCliente.Connect(smtpCliente, smtpPorta, SecureSocketOptions.StartTls);
                            break;
                        case 3:
                            emailCliente.Connect(smtpCliente, smtpPorta, SecureSocketOptions.Auto);
                            break;
                    }

                    // Authentication runs unless both credentials are empty, which validation only
                    // allows when tipoCriptografia is 0.
                    if (!string.IsNullOrEmpty(smtpUsuario) || !string.IsNullOrEmpty(smtpSenha))
                        emailCliente.Authenticate(smtpUsuario, smtpSenha);

                    emailCliente.Send(mensagemEmail);

                }
                catch (NotSupportedException e)
                {
                    msgResultado = "NFeEnviaEmailv2: " + e.Message;
                    cStat = 7115;
                }
                catch (AuthenticationException)
                {
                    // A login the server refuses ends up here, with a fixed message in place of
                    // the exception text.
                    msgResultado = "NFeEnviaEmailv2: Erro na autenticação! Verifique o usuário e a senha.";
                    cStat = 7115;
                }
                catch (OperationCanceledException e)
                {
                    msgResultado = "NFeEnviaEmailv2: " + e.Message;
                    cStat = 7115;
                }
                catch (MailKit.Security.SslHandshakeException e)
                {
                    msgResultado = "NFeEnviaEmailv2: " + e.Message;
                    cStat = 7115;
                }
                catch (System.IO.IOException e)
                {
                    msgResultado = "NFeEnviaEmailv2: " + e.Message;
                    cStat = 7115;
                }
                catch (SmtpCommandException)
                {
                    // Every SmtpCommandException gets this one fixed message, whichever command
                    // the server rejected.
                    msgResultado = "NFeEnviaEmailv2: Erro na configuração do SMTP! Verifique se o nome do remetente é válido.";
                    cStat = 7115;
                }
                catch (SmtpProtocolException e)
                {
                    msgResultado = "NFeEnviaEmailv2: " + e.Message;
                    cStat = 7115;
                }
                catch (ArgumentNullException e)
                {
                    // ArgumentNullException and ArgumentOutOfRangeException derive from
                    // ArgumentException, so they must be caught before it; all three are handled
                    // the same way.
                    msgResultado = "NFeEnviaEmailv2: " + e.Message;
                    cStat = 7115;
                }
                catch (ArgumentOutOfRangeException e)
                {
                    msgResultado = "NFeEnviaEmailv2: " + e.Message;
                    cStat = 7115;
                }
                catch (ArgumentException e)
                {
                    msgResultado = "NFeEnviaEmailv2: " + e.Message;
                    cStat = 7115;
                }
                catch (TimeoutException e)
                {
                    // Only the timeout case adds hints to the exception text.
                    msgResultado = "NFeEnviaEmailv2: " + e.Message + " Possíveis causas são: problema na internet ou porta SMTP invalida.";
                    cStat = 7115;
                }
                catch (Exception)
                {
                    // Any other exception lands here, and, as with AuthenticationException and
                    // SmtpCommandException, its own message is dropped.
                    msgResultado = "NFeEnviaEmailv2: Falha ao enviar o e-mail! Verifique se o usuário SMTP é válido.";
                    cStat = 7115;
                }
                finally
                {
                    // Runs after success and after every caught error; passing true sends QUIT
                    // before the connection closes.
                    emailCliente.Disconnect(true);
                }
                // Reached both after a sent message and after a caught send error, so callers must
                // read cStat to tell them apart.
                return true;
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, each with its own cStat:
        /// sender 7102, recipients 7103 when none or 7102 when malformed, BCC 7102, subject 7104,
        /// message 7105, attachments 7111, SMTP host 7107, port 7108, user or password 7109,
        /// encryption type 7112, CNPJ/CPF 7113. When all pass, cStat is 0.
        /// </summary>
        private bool ValidarEnviarEmailV2(ref string msgResultado, string emailRemetente, string[] emailsDestinatarios, string[] emailsBCCs, string assunto,
                                                            string mensagem, string[] anexos, string smtpCliente, int smtpPorta, string smtpUsuario, string smtpSenha, int tipoCriptografia, out int cStat, string cnpjcpf)
        {
            if (string.IsNullOrEmpty(emailRemetente))
            {
                msgResultado = "NFeEnviaEmailv2: o e-mail do remetente deve ser informado.";
                cStat = 7102;
                return true;
            }
            else
            {
                // ValidaFormatoEmail writes msgResultado on every call, so the fallback text is
                // used only when it reports failure without a message.
                bool result = TrataDados.ValidaFormatoEmail(emailRemetente, out msgResultado);
                if (!result)
                {
                    if (string.IsNullOrEmpty(msgResultado))
                    {
                        msgResultado = " O e-mail '" + emailRemetente + "' informado como sendo do remetente é inválido!";
                    }
                    cStat = 7102;
                    return true;
                }
                else
                {
                    // Input made only of separators, such as ;, splits to no entries and ends
                    // here.
                    if (emailsDestinatarios.Length == 0)
                    {
                        msgResultado = "NFeEnviaEmailv2: o e-mail do destinatário deve ser informado.";
                        cStat = 7103;
                        return true;
                    }
                    else
                    {
                        foreach (string emailTo in emailsDestinatarios)
                        {
                            result = TrataDados.ValidaFormatoEmail(emailTo, out msgResultado);
                            if (!result)
                            {
                                if (string.IsNullOrEmpty(msgResultado))
                                {
                                    msgResultado = "O e-mail '" + emailTo + "' informado como sendo do destinatário é inválido!";
                                }
                                cStat = 7102;
                                return true;
                            }
                        }
                        // An empty BCC list is allowed and skips this loop.
                        foreach (string emailTo in emailsBCCs)
                        {
                            result = TrataDados.ValidaFormatoEmail(emailTo, out msgResultado);
                            if (!result)
                            {
                                if (string.IsNullOrEmpty(msgResultado))
                                {
                                    msgResultado = "O e-mail '" + emailTo + "' informado como sendo cópia oculta é inválido!";
                                }
                                cStat = 7102;
                                return true;
                            }
                        }
                        if (string.IsNullOrEmpty(assunto))
                        {
                            msgResultado = "NFeEnviaEmailv2: o assunto do e-mail deve ser informado.";
                            cStat = 7104;
                            return true;
                        }
                        else if (string.IsNullOrEmpty(mensagem))
                        {
                            msgResultado = "NFeEnviaEmailv2: a mensagem do e-mail deve ser informada.";
                            cStat = 7105;
                            return true;
                        }
                        else
                        {
                            // A single missing file fails the whole call, and the message gives
                            // the number of attachments supplied rather than the missing path.
                            if (anexos.Length != 0)
                            {
                                foreach (string anexoToTest in anexos)
                                {
                                    if (!System.IO.File.Exists(anexoToTest))
                                    {
                                        msgResultado = "NFeEnviaEmailv2: falha ao anexar os arquivos: " + anexos.Length;
                                        cStat = 7111;
                                        return true;
                                    }
                                }
                            }
                            if (string.IsNullOrEmpty(smtpCliente))
                            {
                                msgResultado = "NFeEnviaEmailv2: o smtp cliente remetente deve ser informado.";
                                cStat = 7107;
                                return true;
                            }
                            else if (smtpPorta == 0)
                            {
                                msgResultado = "NFeEnviaEmailv2: a porta smtp deve ser informada.";
                                cStat = 7108;
                                return true;
                            }
                            else if (string.IsNullOrEmpty(smtpUsuario) && tipoCriptografia != 0)
                            {
                                msgResultado = "NFeEnviaEmailv2: o usuário do smtp deve ser informado.";
                                cStat = 7109;
                                return true;
                            }
                            else if (string.IsNullOrEmpty(smtpSenha) && tipoCriptografia != 0)
                            {
                                msgResultado = "NFeEnviaEmailv2: a senha do smtp deve ser informado.";
                                cStat = 7109;
                                return true;
                            }
                            else if (tipoCriptografia > 3)
                            {
                                msgResultado = "NFeEnviaEmailv2: tipo de criptografia informada não é válida. Informe 0-sem criptografia, 1-SSL, 2-STARTTLS ou 3-AUTO.";
                                cStat = 7112;
                                return true;
                            }
                            else if (string.IsNullOrEmpty(cnpjcpf) || (cnpjcpf.Length != 11 && cnpjcpf.Length != 14))
                            {
                                msgResultado = "NFeEnviaEmailv2: CNPJ/CPF do licenciado não é válido ou não foi informado.";
                                cStat = 7113;
                                return true;
                            }

                            cStat = 0;
                            return false;
                        }
                    }
                }
            }
        }
    }
}
