/*
 * Looks up company data for a CNPJ on the ReceitaWS public API and returns it as XML. Inputs are
 * normalised and validated, then the licence is checked. A GET request follows, and the JSON reply
 * is standardised, converted to XML and given a digits-only CNPJ. HTTP and exception outcomes are
 * mapped to codRetorno.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using Garlerex.Util;
using System.Net;
using static Garlerex.Util.ValidaLicenca;
using static Garlerex.Util.TrataDados;

namespace Garlerex.Servicos.Shared
{
    class ConsultaDadosCNPJ
    {
        /// <summary>
        /// One HttpClient is created per instance and reused for every lookup on that instance.
        /// </summary>
        private readonly HttpClient _client;

        public ConsultaDadosCNPJ()
        {
            _client = new HttpClient();
        }

        /// <summary>
        /// Returns true with dadosEmpresa and codRetorno 0 on success. Otherwise it returns false
        /// with a validation code, a licence code, the HTTP status, -1 for send errors or -2 for
        /// other exceptions.
        /// </summary>
        internal bool ConsultarDadosCNPJ(string CNPJ, out string dadosEmpresa, out string msgRetorno, out int codRetorno, string token, string CNPJLicenciado, string chLicenca, Produto library)
        {
            msgRetorno = string.Empty;
            dadosEmpresa = string.Empty;
            codRetorno = 0;
            // These normalisations run before the try, so a null argument throws to the caller.
            CNPJ = TratarCNPJCPF(CNPJ);
            CNPJLicenciado = TratarCNPJCPF(CNPJLicenciado);
            chLicenca = chLicenca.Trim();

            // Field validation runs first and the licence check only if it passes, each returning
            // false with its own code.
            if (validarConsultaDadosCNPJ(CNPJ, CNPJLicenciado, chLicenca, out msgRetorno, out codRetorno))
            
                return false;
            
            else if (!ValidarLicenca(chLicenca, 1, library, out msgRetorno, out codRetorno, true, CNPJLicenciado))

                return false;

            else
            {
                var url = $"https://receitaws.com.br/v1/cnpj/{CNPJ}";
                 
                HttpRequestMessage request = null;
                HttpResponseMessage responseMessage = null;

                try
                {
                    request = new HttpRequestMessage(HttpMethod.Get, url); 
                    request.Headers.Add("Accept", "application/json");
                    // This sets the protocol for the whole process, not just this request.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; //Obrigado pelo TLS 1.2 ReceitaWS

                    using (responseMessage = _client.SendAsync(request).Result)
                    {
                        if (responseMessage.IsSuccessStatusCode)
                        {
                            codRetorno = (int)responseMessage.StatusCode;

                            // A success status is always 2xx, so codRetorno becomes 0 on this
                            // path.
                            if (codRetorno >= 200 && codRetorno <= 299)
                            {
                                codRetorno = 0;
                            }

                            string json = responseMessage.Content.ReadAsStringAsync().Result;

                            // Turning every null into an empty string keeps the dictionary values
                            // as strings before PadronizaNomeNoJson and the XML conversion.
                            json = json.Replace(@"null", "\"\""); //remover dados para evitar qualquer tipo de erro ao passar no deserialize!

                            // Serializar Json para retornar no padrão Xml
                            JavaScriptSerializer oJS = new JavaScriptSerializer();
                            var objText = oJS.Deserialize<Dictionary<string, object>>(json);

                            PadronizaJSon padronizaJSon = new PadronizaJSon();
                            objText = padronizaJSon.PadronizaNomeNoJson(objText);

                            json = oJS.Serialize(objText);

                            ConverteJsonParaXml converteJsonParaXml = new ConverteJsonParaXml();
                            dadosEmpresa = ConverteJsonParaXml.ConverterJsonParaXml(json);

                            // remover mascara do CNPJ
                            int tIni = dadosEmpresa.IndexOf("<sCnpj>");
                            int tFim = dadosEmpresa.IndexOf("</sCnpj>");
                            // 7 is the length of "<sCnpj>". If the tag is missing, both indexes
                            // are -1 and Substring throws, which ends in the generic catch with
                            // -2.
                            string valorTag = dadosEmpresa.Substring(tIni + 7, tFim - tIni - 7);
                            string novoValorTag = RetornaApenasNumeros(valorTag);
                            // The masked CNPJ, with its dots, slash and dash, is swapped for its
                            // digits-only form.
                            dadosEmpresa = dadosEmpresa.Replace(valorTag, novoValorTag);

                            msgRetorno = "Consultar realizada com sucesso.";

                            return true;
                        }
                        else
                        {
                            // Non-success responses return the numeric status, with custom
                            // messages only for 429 and 504.
                            codRetorno = (int)responseMessage.StatusCode;
                            msgRetorno = string.Format("Erro: {0}", responseMessage.StatusCode);
                            //429 - Too_many_requests!
                            if (codRetorno == 429)
                            {
                                msgRetorno = "Quantidade de consultas permitidas foi excedida!";
                            }
                            else if (codRetorno == 504)
                            {
                                msgRetorno = "Tempo de consulta excedido!";
                            }

                            return false;
                        }

                    }
                }
                catch (AggregateException)
                {
                    // Blocking on SendAsync with .Result wraps request failures in
                    // AggregateException, which lands here as -1.
                    msgRetorno = "Ocorreu um erro ao tentar enviar a solicitação. Verifique sua conexão de internet.";
                    codRetorno = -1;
                    return false;
                }
                catch (Exception ex)
                {
                    msgRetorno = "Erro inesperado ao tentar consultar o web service. " + ex.Message;
                    codRetorno = -2;
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true when input is invalid, always with code -1: empty CNPJ, empty licensee
        /// CNPJ, or a licence key whose length is not exactly 128.
        /// </summary>
        private bool validarConsultaDadosCNPJ(string CNPJ, string CNPJLicenciado, string chLicenca, out string msgErro, out int codRetorno)
        {
            msgErro = string.Empty;
            codRetorno = 0;


            if (CNPJ.Trim() == "")
            {
                codRetorno = -1;
                msgErro = "CNPJ não foi informado ou não é válido.";
                return true;
            }
            else if (CNPJLicenciado.Trim() == "")
            {
                codRetorno = -1;
                msgErro = "CNPJ do licenciado não foi informado ou não é válido.";
                return true;
            }
            else if (chLicenca.Length != 128)
            {
                // The key was already trimmed by the caller, so only its length is checked here.
                codRetorno = -1;
                msgErro = "Chave da licença informada não é válida.";
                return true;
            }
            else return false;
        }
    }
}
