/*
 * Checks whether a product licence key is valid for a CNPJ/CPF, caching the expiry date in the
 * current user's registry. The licence web service is asked only when no cached date exists or the
 * cached date is in the past. ValidarLicenca is the entry point; ConsultarValidadeLicenca reads
 * the cache through LerRegistroWindows, calls the service when needed and stores a new date
 * through AddLicencaNoRegWindows. Cache entries are Base64 value names and data that both carry
 * the marker constant.
 */
using System;
using System.Text;
using Microsoft.Win32;

namespace Garlerex.Util
{
    class ValidaLicenca
    {
        #region HASH REGISTRO WINDOWS
        //HASH do registro windows
        //LICENCA - HashRegWin - Grava a chave no registro do Windows e adiciona esse hash
        //Se é LICENCA necessita de conexão com a internet, do contrário somente abrindo o Aplicativo 1 x e gravado no registro do Windows.
        private const string hashRegistroWindows = "*Aj#82";
        #endregion

        /// <summary>
        /// The numeric values are sent to the licence service as the product code, and the names
        /// become registry key names.
        /// </summary>
        internal enum Produto
        {
            NFeLibrary = 3,
            NFSeLibrary = 4,
            CTeLibrary = 1
        }
        internal static bool ValidarLicenca(string licenca, int tipoAmbiente, Produto libraryOrigem, out string msgRetLiteral, out int cStat, bool consultaWS = true, string cnpjCpf = "")
        {
            msgRetLiteral = "";
            cStat = 0;
            // Homologation (tipoAmbiente 2) skips every check; any other value goes on to
            // validation.
            if (tipoAmbiente == 2)//Serviço de homologação
                return true;
            // Spaces inside the key are removed too, so 'AB CD' and 'ABCD' count as the same key.
            licenca = licenca.Replace(" ", "");

            // Formatting characters are stripped so that the cache lookup and the service call
            // both use bare digits.
            if (cnpjCpf != "")
                cnpjCpf = TrataDados.TratarCNPJCPF(cnpjCpf);

            // With consultaWS false the licence is accepted without reading the cache or calling
            // the service.
            if (consultaWS)
                return ConsultarValidadeLicenca(cnpjCpf, libraryOrigem, licenca, out msgRetLiteral, out cStat);
            else
                return true;
        }

        private static bool ConsultarValidadeLicenca(string cnpjCpf, Produto libraryOrigem, string codLicenca, out string msgRetLiteral, out int cStat)
        {
            if (string.IsNullOrEmpty(codLicenca))
            {
                msgRetLiteral = "a chave da licença não foi informada.";
                cStat = -99;
                return false;
            }
            // Length is the only check here, 11 for CPF and 14 for CNPJ; check digits are not
            // verified.
            if (string.IsNullOrEmpty(cnpjCpf) || (cnpjCpf.Length != 11 && cnpjCpf.Length != 14))
            {
                msgRetLiteral = "o CNPJ/CPF do licenciado não é válido ou não foi informado.";
                cStat = -99;
                return false;
            }
            //verifica no registro, evitar ir para a internet a toda hora
            DateTime validadeReg = LerRegistroWindows(libraryOrigem, codLicenca, cnpjCpf);
            // MinValue means no readable cache entry; a cached date equal to today still counts as
            // valid.
            if (validadeReg == DateTime.MinValue || validadeReg < DateTime.Now.Date)
            {
                string resultado = "";
                //IMPORTANTE!!! NÃO É NECESSÁRIO O CLIENTE TER O ARQUIVO .CONFIG, ENDEREÇO VEM FIXO NA CLASSE DO WS
                var wsCertWebRequest = new Garlerex.br.com.garlerex.Licenca.ControleLicencasWS();
                try
                {
                    // The service returns the expiry date as text, or an empty string when the key
                    // is not valid for this CNPJ/CPF. Any exception becomes the generic
                    // connectivity error.
                    resultado = wsCertWebRequest.GetValidadeLicencaLibraries(codLicenca, cnpjCpf, (int)libraryOrigem);
                }
                catch (Exception)
                {
                    msgRetLiteral = "Erro ao consultar a licença.\n" +
                        "Não foi possível acessar o servidor. Possíveis causas são:\n" +
                        "-Problema na conexão com a internet.\n" +
                        "-Serviço indisponível no momento.\n" +
                        "-Configuração do proxy.\n" +
                        "-Antivírus.";
                    cStat = -99;
                    return false;
                }
                if (string.IsNullOrEmpty(resultado))
                {
                    // The formatting is only for the message, e.g. 12345678000195 becomes
                    // 12.345.678/0001-95; ToUInt64 drops leading zeros and the zero-padded mask
                    // restores them.
                    if (cnpjCpf.Length == 14)
                        cnpjCpf = Convert.ToUInt64(cnpjCpf).ToString(@"00\.000\.000\/0000\-00");
                    else if (cnpjCpf.Length == 11)
                        cnpjCpf = Convert.ToUInt64(cnpjCpf).ToString(@"000\.000\.000\-00");

                    msgRetLiteral = "falha na validação da chave.\n" +
"Detalhe: A chave informada (" + codLicenca + ") está expirada ou não é válida para o CNPJ/CPF informado (" + cnpjCpf + ")."
 + " Contate o suporte@licencas.example informando esta mensagem de erro completa.";
                    cStat = -99;
                    return false;
                }
                // Parsed with the current culture; an unparsable reply throws out of this method.
                validadeReg = DateTime.Parse(resultado);

                if (validadeReg == DateTime.MinValue || validadeReg < DateTime.Now.Date)
                {
                    if (cnpjCpf.Length == 14)
                        cnpjCpf = Convert.ToUInt64(cnpjCpf).ToString(@"00\.000\.000\/0000\-00");
                    else if (cnpjCpf.Length == 11)
                        cnpjCpf = Convert.ToUInt64(cnpjCpf).ToString(@"000\.000\.000\-00");

                    msgRetLiteral = "falha na validação da chave.\n" +
"Detalhe: A chave informada (" + codLicenca + ") está expirada ou não é válida para o CNPJ/CPF informado (" + cnpjCpf + ")."
 + " Contate o suporte@licencas.example informando esta mensagem de erro completa.";
                    cStat = -99;
                    return false;
                }
                // An expiry of exactly today is accepted but not cached, so the next call asks the
                // service again.
                if (validadeReg > DateTime.Now.Date)
                {
                    // Caps the cached date at three months from now: a key valid for a year is
                    // stored as now plus three months, which forces a service check once that date
                    // passes.
                    if (DateTime.Now.AddMonths(3) < validadeReg)
                    {
                        validadeReg = DateTime.Now.AddMonths(3);
                    }
                    AddLicencaNoRegWindows(cnpjCpf, libraryOrigem, validadeReg, codLicenca);
                }
            }
            msgRetLiteral = libraryOrigem.ToString() + ": Licença válida.";
            cStat = 0;
            return true;
        }

        /// <summary>
        /// Busca a licença no registro do Windows usando como referência para localização o cnpj ou CPF 
        /// </summary>
        /// <returns>datime.minvalue caso tenha dado problema na leitura do registro do Windows</returns>
        private static DateTime LerRegistroWindows(Produto libraryOrigem, string codLicenca, string cnpjCpf)
        {
            // Walks HKCU\Software\Garlerex\<product name>; a missing level leaves chave null and
            // the method returns MinValue.
            RegistryKey chave = Registry.CurrentUser;
            string RegValueDecoded = "";
            string[] camposRegistroDecoded = null;
            try
            {
                chave = chave.OpenSubKey("Software");
                if (chave != null) chave = chave.OpenSubKey("Garlerex");
                if (chave != null) chave = chave.OpenSubKey(libraryOrigem.ToString());
            }
            catch (Exception)
            {
                //não foi possível acessar o registro do windows
            }

            #region: verifica no registro
            if (chave != null)
            {
                bool regWinUsaHash;
                // Every subkey is scanned, including the Licenca key that AddLicencaNoRegWindows
                // writes to, and the first matching value wins.
                foreach (var keyName in chave.GetSubKeyNames())
                {
                    var subRegistry = chave.OpenSubKey(keyName);
                    try
                    {
                        foreach (var valueName in subRegistry.GetValueNames())
                        {
                            // Any entry that fails to decode, split or parse is skipped by the
                            // empty catch, so a bad value does not stop the scan.
                            try
                            {
                                //pega a licença do registro do Windows/
                                RegValueDecoded = Encoding.Default.GetString(Convert.FromBase64String(valueName));
                                // The value name decodes to the CNPJ/CPF and the key joined by '|'
                                // with the marker appended; the marker is stripped before
                                // splitting.
                                regWinUsaHash = RegValueDecoded.Contains(hashRegistroWindows);
                                if (regWinUsaHash)
                                {
                                    RegValueDecoded = RegValueDecoded.Replace(hashRegistroWindows, "");
                                    camposRegistroDecoded = RegValueDecoded.Split('|');
                                }
                                //Compara Códigos de Licença CNPJ/CPF/CodigoLicenca se igual testa a validade da licença
                                if (camposRegistroDecoded[0] == cnpjCpf
                                        && camposRegistroDecoded[1] == codLicenca)
                                {
                                    // The value data decodes to the expiry date text plus the
                                    // marker. Encoding.Default and DateTime.Parse follow the
                                    // machine's settings, in the same way AddLicencaNoRegWindows
                                    // wrote the entry.
                                    string validadeReg = Encoding.Default.GetString(Convert.FromBase64String(subRegistry.GetValue(valueName).ToString()));
                                    if (regWinUsaHash)//está usando hash pa comparar
                                        regWinUsaHash = validadeReg.Contains(hashRegistroWindows);
                                    if (regWinUsaHash)
                                        validadeReg = validadeReg.Replace(hashRegistroWindows, "");

                                    return DateTime.Parse(validadeReg);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    finally
                    {
                        // Each subkey handle is released even when a match returns from inside the
                        // loop.
                        if (subRegistry != null)
                            subRegistry.Dispose();
                    }
                }
                chave.Close();
                return DateTime.MinValue;
            }
            else return DateTime.MinValue;
            #endregion
        }

        /// <summary>
        /// Grava a validade da licença emitida pelo Sistema de Controle de Licenças no Registro do Windows.
        /// </summary>
        private static void AddLicencaNoRegWindows(string cnpjCpf, Produto libraryOrigem, DateTime validade, string codLicenca)
        {
            //encripta para dificultar adivinharem o que é o registro
            var Content = Convert.ToBase64String(Encoding.Default.GetBytes(cnpjCpf + "|" + codLicenca + hashRegistroWindows));
            // The name is Base64 of 'cnpjCpf|codLicenca' plus the marker, and the data is Base64
            // of the date text plus the marker, the layout LerRegistroWindows splits and parses.
            // The same CNPJ/CPF and key always give the same name, so a new date overwrites the
            // old one.
            var RegValue = Convert.ToBase64String(Encoding.Default.GetBytes(validade.ToString() + hashRegistroWindows));
            RegistryKey chave = Registry.CurrentUser;
            // Registry failures are ignored, so a failed cache write leaves the licence validated
            // but uncached.
            try
            {
                // Software is opened writable; CreateSubKey opens each following level, or creates
                // it when missing.
                chave = chave.OpenSubKey("Software", true);
                chave = chave.CreateSubKey("Garlerex");
                chave = chave.CreateSubKey(libraryOrigem.ToString());
                chave = chave.CreateSubKey("Licenca");
                chave.SetValue(Content, RegValue);
            }
            catch (Exception)
            {
            }
            chave.Close();
        }
    }
}
