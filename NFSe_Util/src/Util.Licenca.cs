using System;
using System.Text.RegularExpressions;

namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        // Produto NFSeLibrary no serviço de controle de licenças.
        private const int PRODUTO_NFSE = 4;

        /// <summary>
        /// Valida a licença de uso. Homologação (tipoAmbiente 2) passa. Nos demais ambientes exige a chave e um
        /// CNPJ/CPF de 11 ou 14 dígitos e consulta o serviço de controle de licenças, que devolve a data de
        /// validade; sem resposta válida do serviço a chamada é recusada (consultaWS não dispensa a consulta).
        /// Devolve 0 quando a licença é válida, ou o código do erro com msgResultado.
        /// </summary>
        public int ValidaLicenca(int tipoAmbiente, string cnpj, string licenca, out string msgResultado, string servico, bool consultaWS)
        {
            msgResultado = "";
            if (tipoAmbiente == 2)
                return 0;

            string chave = (licenca ?? "").Replace(" ", "");
            string cnpjCpf = (cnpj ?? "").Replace(" ", "").Replace("/", "").Replace("-", "").Replace(".", "");
            string sufixo = String.IsNullOrEmpty(servico) ? "" : " [" + servico + "]";

            if (chave == "")
            {
                msgResultado = "5603 - Erro: a chave da licença não foi informada." + sufixo;
                return 5603;
            }
            if (cnpjCpf.Length != 11 && cnpjCpf.Length != 14)
            {
                msgResultado = "5604 - Erro: o CNPJ/CPF do licenciado não é válido ou não foi informado." + sufixo;
                return 5604;
            }

            string resultado;
            try
            {
                using (WSLicenca.ControleLicencasWS ws = new WSLicenca.ControleLicencasWS())
                {
                    resultado = ws.GetValidadeLicencaLibraries(chave, cnpjCpf, PRODUTO_NFSE);
                }
            }
            catch (Exception e)
            {
                msgResultado = "5608 - Erro ao consultar a licença. Não foi possível acessar o servidor. Possíveis causas são: "
                    + "problema na conexão com a internet, serviço indisponível no momento, configuração do proxy, antivírus. [" + e.Message + "]" + sufixo;
                return 5608;
            }

            DateTime validade;
            if (String.IsNullOrEmpty(resultado) || !DateTime.TryParse(resultado, out validade) || validade < DateTime.Now.Date)
            {
                msgResultado = "5609 - Erro: falha na validação da chave. A chave informada (" + chave
                    + ") está expirada ou não é válida para o CNPJ/CPF informado (" + cnpjCpf + ")." + sufixo;
                return 5609;
            }
            msgResultado = "Licença válida." + sufixo;
            return 0;
        }

        /// <summary>
        /// Mesma regra de ValidaLicenca (usada por EnviaLoteRPS).
        /// </summary>
        public int ValidaLicenca2(int tipoAmbiente, string cnpj, string licenca, out string msgResultado, string servico, bool consultaWS)
        {
            return ValidaLicenca(tipoAmbiente, cnpj, licenca, out msgResultado, servico, consultaWS);
        }

        /// <summary>
        /// true quando os 14 dígitos do CNPJ (demais caracteres ignorados) têm os dígitos verificadores corretos.
        /// </summary>
        public static bool ValidarCNPJ(string cnpj)
        {
            const string pesos = "6543298765432";
            try
            {
                string numeros = Regex.Replace(cnpj, @"[^\d]", "");
                int[] digitos = new int[14];
                int soma1 = 0, soma2 = 0;
                for (int i = 0; i < 14; i++)
                {
                    digitos[i] = int.Parse(numeros.Substring(i, 1));
                    if (i <= 11)
                        soma1 += digitos[i] * (pesos[i + 1] - '0');
                    if (i <= 12)
                        soma2 += digitos[i] * (pesos[i] - '0');
                }
                int resto1 = soma1 % 11, resto2 = soma2 % 11;
                bool ok1 = digitos[12] == ((resto1 < 2) ? 0 : 11 - resto1);
                bool ok2 = digitos[13] == ((resto2 < 2) ? 0 : 11 - resto2);
                return ok1 && ok2;
            }
            catch
            {
                return false;
            }
        }
    }
}
