/*
 * Cleans and checks Brazilian tax IDs, e-mail addresses and coordinates. CNPJ and CPF validation
 * first reduce the input to digits and then recompute both check digits.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Garlerex.Util
{
    class TrataDados
    {
        internal static string RetornaApenasNumeros(string dados)
        {
            // Removes every non-digit, so '12.345.678/0001-95' becomes '12345678000195'.
            return Regex.Replace(dados, @"[^\d]", "");
        }

        /// <summary>
        /// Lê uma coordenada (latitude/longitude) com ponto decimal e, se não der, na cultura da
        /// máquina; nenhuma das duas aceita separador de milhar.
        /// </summary>
        internal static bool LerCoordenada(string valor, out double coordenada)
        {
            // The invariant culture goes first, so '-23.5' reads the same on any machine; the
            // current culture then accepts '-23,5' on comma-decimal systems.
            return double.TryParse(valor, NumberStyles.Float, CultureInfo.InvariantCulture, out coordenada)
                || double.TryParse(valor, NumberStyles.Float, CultureInfo.CurrentCulture, out coordenada);
        }

        internal static string TratarCNPJCPF(string dados)
        {
            // Strips only spaces, slashes, hyphens and dots; letters or other symbols stay in the
            // result.
            dados = dados.Replace(" ", "").Replace("/", "").Replace("-", "").Replace(".", "");
            return dados;
        }

        internal static bool ValidarCNPJ(string CNPJ)
        {
            string Cnpj = RetornaApenasNumeros(CNPJ);
            int[] digitos;
            int[] soma;
            int[] resultado;
            int nrDig;
            // Weight digits: the first check-digit sum reads them from index 1 (5,4,3,2,9,...,2
            // over 12 digits), the second from index 0 (6,5,...,2 over 13 digits).
            string ftmt = "6543298765432";
            digitos = new int[14];
            soma = new int[2];
            soma[0] = 0;
            soma[1] = 0;
            resultado = new int[2];
            resultado[0] = 0;
            resultado[1] = 0;
            bool[] cnpjOk = new bool[2];
            cnpjOk[0] = false;
            cnpjOk[1] = false;

            try
            {
                // Fewer than 14 digits makes Substring throw, which the catch turns into false;
                // digits after the fourteenth are not read.
                for (nrDig = 0; nrDig < 14; nrDig++)
                {
                    digitos[nrDig] = int.Parse(Cnpj.Substring(nrDig, 1));
                    if (nrDig <= 11)
                        soma[0] += (digitos[nrDig] * int.Parse(ftmt.Substring(nrDig + 1, 1)));
                    if (nrDig <= 12)
                        soma[1] += (digitos[nrDig] * int.Parse(ftmt.Substring(nrDig, 1)));
                }

                for (nrDig = 0; nrDig < 2; nrDig++)
                {
                    // A remainder of 0 or 1 requires check digit 0, otherwise 11 minus the
                    // remainder; e.g. a sum of 102 leaves 3, so the digit must be 8.
                    resultado[nrDig] = (soma[nrDig] % 11);
                    if ((resultado[nrDig] == 0) || (resultado[nrDig] == 1))
                        cnpjOk[nrDig] = (digitos[12 + nrDig] == 0);
                    else
                        cnpjOk[nrDig] = (digitos[12 + nrDig] == (11 - resultado[nrDig]));
                }
                return (cnpjOk[0] && cnpjOk[1]);
            }
            catch
            {
                return false;
            }
        }

        internal static bool ValidarCPF(string CPF)
        {
            string Cpf = RetornaApenasNumeros(CPF);

            if (Cpf.Length != 11)
                return false;
            int[] numeros = new int[11];

            for (int i = 0; i < 11; i++)
                numeros[i] = int.Parse(Cpf[i].ToString());

            int soma = 0;
            for (int i = 0; i < 9; i++)
                soma += (10 - i) * numeros[i];

            // Same rule as for CNPJ: a weighted sum of 295 leaves 9, so the tenth digit must be 2.
            int resultado = soma % 11;

            if (resultado == 1 || resultado == 0)
            {
                if (numeros[9] != 0)
                    return false;
            }
            else if (numeros[9] != 11 - resultado)
                return false;

            soma = 0;
            // The second pass weights the first ten digits, including the check digit just
            // verified, from 11 down to 2.
            for (int i = 0; i < 10; i++)
                soma += (11 - i) * numeros[i];

            resultado = soma % 11;

            if (resultado == 1 || resultado == 0)
            {
                if (numeros[10] != 0)
                    return false;
            }
            else if (numeros[10] != 11 - resultado)
                return false;

            return true;
        }

        internal static bool ValidaFormatoEmail(string email, out string mensagemErro)
        {
            try
            {
                mensagemErro = "";
                // Requires one '@' with non-blank text on each side and a dot after it. The 250 ms
                // limit bounds the match time; a null email throws from Trim, outside the caught
                // case.
                return Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                                    RegexOptions.IgnoreCase, System.TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                mensagemErro = "Excedido o tempo para validação! Operação cancelada.";
                return false;
            }
        }
    }
}
