/*
 * Finds the X509 certificate used for signing, either by loading a PFX file named in a
 * pipe-delimited string or by filtering the current user's personal store. The string overload
 * forwards to the ref overload, whose ref parameter carries back the trimmed name and, after a
 * dialog pick, the chosen subject. An empty store result returns null with
 * ErroBucandoCertificadoDigital, while a failing file load throws.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Garlerex.Util
{
    class PegaCertRepositorX509Store
    {
        internal static X509Certificate2 PegarCertRepositorX509Store(out string msgRet, out int cStat, string certificaNome) => PegarCertRepositorX509Store(out msgRet, out cStat, ref certificaNome);
        internal static X509Certificate2 PegarCertRepositorX509Store(out string msgRet, out int cStat, ref string certificaNome)
        {
            X509Store repositorioCertificados;
            cStat = (int)ErrosMessagens.CodigoErros.Sucesso;
            msgRet = "";
            // Trim throws NullReferenceException on a null name, so callers must pass at least an
            // empty string.
            certificaNome = certificaNome.Trim();

            //Utiliza o certificado digital passado no caminho para o arquivo 
            if (certificaNome.StartsWith("ARQUIVO|", StringComparison.Ordinal))
            {
                // Local copy: the caller's name stays "ARQUIVO|pfx|senha", which the signers reuse.
                string arquivoSenha = certificaNome.Replace("ARQUIVO|", "");

                // Only the first '|' splits the path from the password, so a password may itself
                // contain '|'. With no separator, Substring(0, -1) throws.
                int posSeparador = arquivoSenha.IndexOf('|');
                string certDigitalCaminho = arquivoSenha.Substring(0, posSeparador);
                string certDigitalSenha = arquivoSenha.Substring(posSeparador + 1);

                var certificado = new X509Certificate2(certDigitalCaminho, certDigitalSenha);

                return certificado;
            }
            else
            {
                X509Certificate2 certificadoX509 = new X509Certificate2();

                repositorioCertificados = new X509Store("MY", StoreLocation.CurrentUser);

                repositorioCertificados.Open(OpenFlags.OpenExistingOnly);

                X509Certificate2Collection cers1;
                cers1 = repositorioCertificados.Certificates;
                X509Certificate2Collection cers2;
                // Keeps certificates valid now whose chains validate (validOnly true), then
                // narrows them to those with the DigitalSignature key usage.
                cers2 = cers1.Find(X509FindType.FindByTimeValid, System.DateTime.Now, true);

                X509Certificate2Collection cers3 = cers2.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, true);

                X509Certificate2Collection cers4 = null;

                //Só exibe a tela para escolha do certificado se não for passado o nome do certificado
                if (!string.IsNullOrEmpty(certificaNome))
                {
                    // The name must equal the whole subject distinguished name; a partial name
                    // finds nothing and ends in the empty-result error.
                    cers4 = cers3.Find(X509FindType.FindBySubjectDistinguishedName, certificaNome, true);
                }
                else
                    //Método de pegar o certificado original
                    cers4 = X509Certificate2UI.SelectFromCollection
                    (
                        cers3, "Certificado(s) Digital(is) diponível(is)",
                        "Selecione o Certificado Digital para uso no aplicatiovo",
                        X509SelectionFlag.SingleSelection
                    );

                // Reached when no certificate matches the name or the dialog is cancelled.
                if (cers4.Count == 0)
                {
                    cStat = (int)ErrosMessagens.CodigoErros.ErroBucandoCertificadoDigital;
                    msgRet = "Erro nenhum certificado digital foi selecionado.";
                    return null;
                }

                // Writes the chosen subject back through the ref parameter so that later calls can
                // skip the dialog.
                if (certificaNome == "")
                    certificaNome = cers4[0].Subject;

                msgRet = "Certificado digital foi selecionado.";
                return cers4[0];
            }
        }
    }
}
