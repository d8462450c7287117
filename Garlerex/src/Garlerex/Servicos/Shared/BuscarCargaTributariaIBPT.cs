/*
 * Queries the IBPT webservice for the tax burden of a product or a service. The search type is
 * chosen by tpPesquisa, which subclasses set before calling. The query trims and normalises its
 * inputs, checks the licence, and validates the required fields. It then sends one GET request
 * with the parameters in the query string, retrying on 5xx responses, and turns the HTTP outcome
 * into cStat, msgResultado and the XML body.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using static Garlerex.Util.ValidaLicenca;
using static Garlerex.Util.TrataDados;

namespace Garlerex.Servicos.Shared
{
    class BuscarCargaTributariaIBPT
    {
        /// <summary>
        /// Only 1 and 2 are accepted by ConsultaCargaTributaria; any other value returns 7121
        /// before anything else runs.
        /// </summary>
        public int tpPesquisa { get; set; } // tpPesquisa: 1 - produtos; 2 - serviços

        /// <summary>
        /// Returns true only for a 2xx response, with the body in retXml and cStat 0. nTentativa is
        /// the total number of attempts while the server keeps answering 5xx.
        /// </summary>
        protected bool ConsultaCargaTributaria(string token, string CNPJ, string NcmNbsLc116, string uf, string codExcecaoNCM, string descricao, string unidade, string valor, string gtin, string licenca, out string retXml, out int cStat, out string msgResultado, int nTentativa = 0)
        {
            string nomeFuncao = "";

            if (tpPesquisa == 1)
            {
                nomeFuncao = "NFeBuscarCargaTributariaIBPTProduto: ";
            }
            else if (tpPesquisa == 2)
            {
                nomeFuncao = "NFeBuscarCargaTributariaIBPTServico: ";
            }
            else
            {
                // nomeFuncao prefixes later messages, so it must be chosen before any validation
                // message is built.
                msgResultado = "Erro interno na chamada da função ao consultar impostos. Contate o suporte (suporte@fornecedor.example).";
                retXml = "";
                cStat = 7121;
                return false;
            }

            retXml = "";
            cStat = 0;
            msgResultado = "";

            // These calls run outside the try, so a null string argument throws out to the caller
            // instead of producing a status code.
            CNPJ = TratarCNPJCPF(CNPJ);
            descricao = descricao.Trim();
            NcmNbsLc116 = NcmNbsLc116.Trim();

            uf = uf.Trim();
            codExcecaoNCM = codExcecaoNCM.Trim();
            unidade = unidade.Trim();
            gtin = gtin.Trim();
            // valor is read in comma-decimal form: "1.234,56" first becomes "1234,56" and then
            // "1234.56".
            valor = valor.Replace(".", "").Replace(",", ".");

            // VALIDA
            if (!ValidarLicenca(licenca, 1, ((tpPesquisa == 1) ? Produto.NFeLibrary : Produto.NFSeLibrary), out msgResultado, out cStat, true, CNPJ))
            {
                // cStat keeps the code set by ValidarLicenca. The licence check uses the NFe or
                // NFSe product according to tpPesquisa.
                msgResultado = nomeFuncao + msgResultado;
                retXml = "";
                return false;
            }

            // The validator returns true when a field is missing or invalid, and its code and
            // message are passed back unchanged.
            if (validarConsultaCargaTributaria(nomeFuncao, token, CNPJ, NcmNbsLc116, uf, codExcecaoNCM, descricao, unidade, valor, gtin, out msgResultado, out cStat, tpPesquisa))
            {
                retXml = "";
                return false;
            }
            // VALIDA


            using (HttpClient client = new HttpClient())
            {
                // Every key is sent even when empty, so a service query carries blank ex and gtin
                // values.
                Dictionary<string, string> Dados = new Dictionary<string, string>
                        {
                            { "token", token },
                            { "cnpj", CNPJ },
                            { "codigo", NcmNbsLc116 },
                            { "uf", uf },
                            { "ex", codExcecaoNCM },
                            { "descricao", descricao },
                            { "unidadeMedida", unidade },
                            { "valor", (valor).ToString() },
                            { "gtin", gtin }
                        };

                // FormUrlEncodedContent is used only to produce the escaped query string appended
                // to the GET URL; no request body is sent.
                FormUrlEncodedContent conteudo = new FormUrlEncodedContent(Dados);
                string sConteudo = conteudo.ReadAsStringAsync().Result;

                string uriWebService = "";

                if (tpPesquisa == 1)
                    uriWebService = "https://apidoni.ibpt.org.br/api/v1/produtos?" + sConteudo;
                else if (tpPesquisa == 2)
                    uriWebService = "https://apidoni.ibpt.org.br/api/v1/servicos?" + sConteudo;


                HttpResponseMessage result = null;
                HttpRequestMessage requestMessage = null;

                try
                {
                    // i counts attempts. With the default nTentativa of 0, the loop stops after
                    // one try. With 3, it makes up to three tries, waiting 5 seconds before the
                    // second and third.
                    int i = 1;
                    do
                    {
                        if (i > 1) System.Threading.Thread.Sleep(5000);

                        requestMessage = new HttpRequestMessage(HttpMethod.Get, uriWebService);
                        requestMessage.Headers.Add("Accept", "application/xml");

                        result = client.SendAsync(requestMessage).Result;

                        cStat = (int)result.StatusCode;

                        // Only 5xx statuses lead to another try; any other status leaves the loop
                        // at once.
                        if (cStat >= 500 && cStat <= 599)
                            result.Dispose();

                        requestMessage.Dispose();

                        i++;

                    } while (cStat >= 500 && cStat <= 599 && i <= nTentativa);


                    // On the last attempt the response text is kept in retXml, and it is cleared
                    // again if the status is not a success.
                    Task<string> httpResponse = result.Content.ReadAsStringAsync();
                    string responseValue = httpResponse.Result;

                    retXml = httpResponse.Result;

                    if (result.IsSuccessStatusCode)
                    {
                        cStat = 0;
                        msgResultado = "Consulta realizada com sucesso.";
                    }
                    else //deu erro
                    {
                        msgResultado = "";

                        if ((int)result.StatusCode >= 200 && (int)result.StatusCode <= 299)
                        {
                            XmlDocument xmlDoc = new XmlDocument();

                            xmlDoc.PreserveWhitespace = true;
                            xmlDoc.LoadXml(retXml);

                            XmlNode NodeFirstChild = xmlDoc.FirstChild;
                            msgResultado = NodeFirstChild.InnerText + "!";
                        }

                        retXml = "";

                        if (string.IsNullOrEmpty(msgResultado))
                        {
                            // When no message was set, the status range decides the text: 3xx
                            // redirect, 4xx client error, 5xx server error, and a generic text
                            // otherwise. cStat stays the HTTP status.
                            if (cStat >= 300 && cStat <= 399)
                                msgResultado = nomeFuncao + "erro de redirecionamento - webservice não disponível no endereço informado. Para mais informações consulte o erro em https://www.w3schools.com/tags/ref_httpmessages.asp.";
                            else if (cStat >= 400 && cStat <= 499)
                                msgResultado = nomeFuncao + "erro no cliente ao tentar realizar a consulta no webservice. Para mais informações consulte o erro em https://www.w3schools.com/tags/ref_httpmessages.asp.";
                            else if (cStat >= 500 && cStat <= 599)
                                msgResultado = nomeFuncao + "erro no webservice ao tentar realizar a consulta. Para mais informações consulte o erro em https://www.w3schools.com/tags/ref_httpmessages.asp";
                            else
                                msgResultado = nomeFuncao + "erro ao realizar a consulta.";
                        }
                    }
                    result.Dispose();

                    // StatusCode is still readable after Dispose, and the 2xx check here matches
                    // the earlier IsSuccessStatusCode test.
                    return ((int)result.StatusCode >= 200 && (int)result.StatusCode <= 299);
                }
                catch (Exception ex)
                {
                    // Network errors surface wrapped by .Result, so the inner exception's message
                    // is preferred when there is one.
                    cStat = 999;
                    msgResultado = ex.InnerException?.Message ?? ex.Message;
                    return false;
                }
                finally
                {
                    requestMessage?.Dispose();
                    result?.Dispose();
                }
            }
        }


        /// <summary>
        /// Returns true on the first failing rule, in a fixed order: token 7114, 14-character CNPJ
        /// 7113, code 7116, UF 7117, NCM exception 7118, value 7119, GTIN 7120, description 7122,
        /// unit 7123. An 11-digit CPF fails the CNPJ rule.
        /// </summary>
        private bool validarConsultaCargaTributaria(string nomeFuncao, string token, string CNPJ, string NcmNbsLc116, string uf,
            string codExcecaoNCM, string descricao, string unidade, string valor, string gtin, out string msgResultado, out int cStat, int tpPesquisa)
        {
            msgResultado = "";
            cStat = 0;

            if (string.IsNullOrEmpty(token))
            {
                msgResultado = nomeFuncao + "o token não foi informado!";
                cStat = 7114;
                return true;
            }

            else if (string.IsNullOrEmpty(CNPJ) || CNPJ.Length != 14)
            {
                msgResultado = nomeFuncao + " CNPJ/CPF do licenciado não é válido ou não foi informado.";
                cStat = 7113;
                return true;
            }

            else if (string.IsNullOrEmpty(NcmNbsLc116))
            {
                // For any tpPesquisa other than 1 or 2, the message stays only the prefix, but the
                // code is still 7116.
                if (tpPesquisa == 1)
                {
                    msgResultado = nomeFuncao + "o NCM não foi informado!";
                }
                else if (tpPesquisa == 2)
                {
                    msgResultado = nomeFuncao + "o NBS/LC116 não foi informado!";
                }
                cStat = 7116;
                return true;
            }
            else if (string.IsNullOrEmpty(uf))
            {
                msgResultado = nomeFuncao + "a UF não foi informada!";
                cStat = 7117;
                return true;
            }
            else if (tpPesquisa != 2 && string.IsNullOrEmpty(codExcecaoNCM))
            {
                // Product searches need an exception code; "0" passes as a non-empty value.
                msgResultado = nomeFuncao + "o código de exceção do NCM não foi informado! Caso não tenha, informe 0 (zero).";
                cStat = 7118;
                return true;
            }
            else if (string.IsNullOrEmpty(valor))
            {
                msgResultado = nomeFuncao + "o valor do produto não foi informado!";
                cStat = 7119;
                return true;
            }
            else if (tpPesquisa != 2 && (string.IsNullOrEmpty(gtin) || gtin.Length < 8))
            {
                // Only the length is checked, so any string of 8 or more characters, such as
                // 00000000, passes.
                msgResultado = nomeFuncao + "o código GTIN não foi informado ou é inválido! O código GTIN deve ter ao menos 8 digitos. Caso não tenha, informe 00000000.";
                cStat = 7120;
                return true;
            }
            else if (string.IsNullOrEmpty(descricao))
            {
                msgResultado = nomeFuncao + "a descrição não foi informada!";
                cStat = 7122;
                return true;
            }
            else if (string.IsNullOrEmpty(unidade))
            {
                msgResultado = nomeFuncao + "a unidade não foi informada!";
                cStat = 7123;
                return true;
            }
            else
                return false;

        }



    }
}
