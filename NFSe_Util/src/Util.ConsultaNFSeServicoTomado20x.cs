/*
 * Builds a paged query for NFS-e records of services taken, sends it to a municipal web service
 * and turns transport error texts into numeric result codes. The query method checks its inputs
 * and license, then gets the municipality's endpoint and message settings from SelURLv24. It loads
 * a certificate, builds the request XML in one of two layouts, may sign it, wraps it in a SOAP
 * envelope and posts it through chamaWSTLS. Status comes back in cResultado and msgResultado, and
 * the response is parsed into listaNFSe, proximaPagina and listaMensagemRetorno. Each early exit
 * returns an empty string with cResultado already set.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Xml.Schema;
using System.Net.NetworkInformation;
using System.EnterpriseServices;

namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        /// <summary>
        /// Certificate validation delegate that accepts a server certificate only when the TLS
        /// handshake reported no policy errors; a name mismatch, a chain problem or a missing
        /// certificate makes it return false.
        /// </summary>
        public RemoteCertificateValidationCallback ignoreCertCallback = (sender, cert, chain, sslError) =>
        {
            return sslError == SslPolicyErrors.None;
        };

        /// <summary>
        /// Steps run in a fixed order: validation, license, URL lookup, certificate, message build,
        /// optional signing, envelope, send, parse. A failing step sets a positive cResultado and
        /// returns "". Later steps rely on the out values (endpoint, soapmsg, enc, assinaxml,
        /// tipoNFSe) that SelURLv24 fills. The return value is the raw response from chamaWSTLS, or
        /// "" if that call threw.
        /// </summary>
        public string ConsultaNFSeServicoTomado20x(string cMunicipio,
                                              string nomeCertificado,
                                              int tipoAmbiente,
                                              string versao,
                                              out string msgDados,
                                              out int cResultado,
                                              out string msgResultado,
                                              string CNPJConsulente,
                                              string CPFConsulente,
                                              string IMConsulente,
                                              string CNPJPrestador,
                                              string CPFPrestador,
                                              string IMPrestador,
                                              string NumeroNfse,
                                              string DataInicialEmissao,
                                              string DataFinalEmissao,
                                              string DataInicialCompetencia,
                                              string DataFinalCompetencia,
                                              string CNPJTomador,
                                              string CPFTomador,
                                              string IMTomador,
                                              string CNPJIntermediario,
                                              string CPFIntermediario,
                                              string IMIntermediario,
                                              string pagina,
                                              out string listaNFSe,
                                              out string proximaPagina,
                                              out string listaMensagemRetorno,
                                              out string SoapMsgTx,
                                              out string SoapMsgRx,
                                              string proxy,
                                              string usuario,
                                              string senha,
                                              string licenca)
        {
            String tipoNFSe;
            String tipoMetodo;
            String soapAction;
            String versaoschema;
            String soapmsg;
            String endpoint;
            String cabecMsg;
            String parametroschemas;
            String parametrosnamespace;
            String versaoDadosParam;
            String xmlns;
            String raiz;
            String act;
            // SignAlgorithm, Reference1 and Reference2 come from SelURLv24 and are only passed on
            // to chamaWSTLS; note that SelURLv24 fills Reference2 before Reference1 in its
            // parameter order.
            String SignAlgorithm;
            String Reference1;
            String Reference2;
            // enc receives its value from SelURLv24; only the exact text "true" turns on the CDATA
            // wrapping below, and the same value is also handed to chamaWSTLS.
            String enc;
            String CNPJ;
            String retorno;
            // SelURLv24 overwrites this default through its out parameter, and only the exact
            // string "true" later enables signing.
            String assinaxml = "false";

            // Every out string starts empty so that each early return leaves them assigned, as C#
            // requires for out parameters before the method exits.
            msgResultado = "";                                      // Mensagem que retorno 
            cabecMsg = "";
            msgDados = "";
            proximaPagina = "";
            listaNFSe = "";
            listaMensagemRetorno = "";
            SoapMsgRx = "";
            SoapMsgTx = "";
            retorno = "";
            SignAlgorithm = "";
            Reference1 = "";
            Reference2 = "";
            enc = "";
            //***********************************************
            //validacoes principais
            if (string.IsNullOrEmpty(cMunicipio))
            {
                // Input failures use fixed codes 5601, 5605 and 5606, each paired with its own
                // message template; nothing is sent over the network in these cases.
                msgResultado = string.Format(M5601);
                cResultado = 5601;
                return "";
            }

            if (string.IsNullOrEmpty(CNPJPrestador))
            {
                msgResultado = string.Format(M5605);
                cResultado = 5605;
                return "";
            }
            // The trimmed copy is the value given to ValidaLicenca; the prestador CNPJ is
            // mandatory because the license is checked against it.
            CNPJ = CNPJPrestador.Trim();
            if (!ValidarCNPJ(CNPJPrestador))
            {
                msgResultado = string.Format(M5606, CNPJPrestador);
                cResultado = 5606;
                return "";
            }

            // ValidaLicenca returns 0 when the call may proceed; any positive code stops here,
            // with its text already placed in msgResultado.
            cResultado = ValidaLicenca(tipoAmbiente, CNPJ, licenca, out msgResultado, "ConsultaNFSeServicoTomado", true);
            if (cResultado > 0)
                return "";

            //***********************************************
            //primeira seleção
            cResultado = SelURLv24(cMunicipio,
                                     tipoAmbiente,
                                    "ConsultarNfseServicoTomado",
                                    out tipoMetodo,
                                    out msgResultado,
                                    out endpoint,                           // EndPoint
                                    out soapmsg,                            // Versão de SOAP do Webservice (1.1 ou 1.2)
                                    out versaoschema,
                                    out parametroschemas,
                                    out raiz,
                                    out soapAction,
                                    out parametrosnamespace,                // Texto Parâmetro SOAP: Attributes NameSpace
                                    out Reference2,
                                    out Reference1,
                                    out SignAlgorithm,
                                    out versaoDadosParam,
                                    out tipoNFSe,                           // Tipo da NFSe do Município
                                    out enc,
                                    out act,                                // Uso no SOAPAction
                                    out xmlns,                              // NameSpace padrão: principal tag de envio
                                    out assinaxml
            );                                            // Assinar os dados? true=sim

            // Past this point endpoint, soapmsg, enc, act, xmlns, tipoNFSe and assinaxml hold the
            // municipality's settings, and these drive every remaining step.
            if (cResultado > 0)
                return "";

            //***********************************************
            //busca certificado em caso de ser informado

            X509Certificate2 certificado = new X509Certificate2();
            // buscaCertNome receives nomeCertificado by reference, and that name is reused later
            // for signing. Codes 0 and 1 both let the call continue; only codes above 1 abort.
            cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref certificado);
            if (cResultado > 1)
                return "";

            //***********************************************
            //Monta cabeçalho
            cabecMsg = string.Format(MSGCABEC, xmlns, versao.Trim());

            // A tipoNFSe of "GISS" builds the request in GISS namespaces, with tipos:-prefixed
            // type elements. Every other value uses the ABRASF namespace with unprefixed elements.
            // Both branches apply the same selection rules, so a change in one usually needs the
            // same change in the other.
            if (tipoNFSe == "GISS")
            {
                //***********************************************
                //Monta o MSGDados
                msgDados = "<ConsultarNfseServicoTomadoEnvio xmlns=\"http://www.giss.com.br/consultar-nfse-servico-tomado-envio-v2_04.xsd\" xmlns:tipos=\"http://www.giss.com.br/tipos-v2_04.xsd\">";
                msgDados = msgDados + "<Consulente>";
                // The consulente is identified by CNPJ when one is given, otherwise by CPF;
                // CPFConsulente must be non-null whenever CNPJConsulente is empty, because Trim is
                // called on it.
                if (!string.IsNullOrEmpty(CNPJConsulente))
                {
                    msgDados = msgDados + "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJConsulente.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                }
                else
                {
                    msgDados = msgDados + "<tipos:CpfCnpj><tipos:Cpf>" + CPFConsulente.Trim() + "</tipos:Cpf></tipos:CpfCnpj>";
                }
                if (!string.IsNullOrEmpty(IMConsulente))
                {
                    msgDados = msgDados + "<tipos:InscricaoMunicipal>" + IMConsulente.Trim() + "</tipos:InscricaoMunicipal>";
                }
                msgDados = msgDados + "</Consulente>";
                // A NFSe number stands alone as the filter: when NumeroNfse is set, no period,
                // Prestador, Tomador or Intermediario element is written.
                if (!string.IsNullOrEmpty(NumeroNfse))
                {
                    msgDados = msgDados + "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                }
                else
                {
                    // The emission period wins over the competence period, and if both start dates
                    // are empty no period element is sent. The matching end date must be non-null
                    // whenever its start date is set, since it is trimmed without a check.
                    if (!string.IsNullOrEmpty(DataInicialEmissao))
                    {
                        msgDados = msgDados + "<PeriodoEmissao>";
                        msgDados = msgDados + "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
                        msgDados = msgDados + "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
                        msgDados = msgDados + "</PeriodoEmissao>";
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(DataInicialCompetencia))
                        {
                            msgDados = msgDados + "<PeriodoCompetencia>";
                            msgDados = msgDados + "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
                            msgDados = msgDados + "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
                            msgDados = msgDados + "</PeriodoCompetencia>";
                        }
                    }
                    // CNPJPrestador was already required and validated above, so within this
                    // branch the Prestador element is always written, with IMPrestador added only
                    // when present.
                    if (!string.IsNullOrEmpty(CNPJPrestador))
                    {
                        msgDados = msgDados + "<Prestador>";
                        msgDados = msgDados + "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJPrestador.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                        if (!string.IsNullOrEmpty(IMPrestador))
                        {
                            msgDados = msgDados + "<tipos:InscricaoMunicipal>" + IMPrestador.Trim() + "</tipos:InscricaoMunicipal>";
                        }
                        msgDados = msgDados + "</Prestador>";
                    }
                    // For Tomador a CPF takes priority over a CNPJ, the reverse of the consulente
                    // rule. IMTomador appears only inside whichever Tomador element is written;
                    // with neither identifier it is dropped.
                    if (!string.IsNullOrEmpty(CPFTomador))
                    {
                        msgDados = msgDados + "<Tomador>";
                        msgDados = msgDados + "<tipos:CpfCnpj><tipos:Cpf>" + CPFTomador.Trim() + "</tipos:Cpf></tipos:CpfCnpj>";
                        if (!string.IsNullOrEmpty(IMTomador))
                        {
                            msgDados = msgDados + "<tipos:InscricaoMunicipal>" + IMTomador.Trim() + "</tipos:InscricaoMunicipal>";
                        }
                        msgDados = msgDados + "</Tomador>";
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(CNPJTomador))
                        {
                            msgDados = msgDados + "<Tomador>";
                            msgDados = msgDados + "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJTomador.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                            if (!string.IsNullOrEmpty(IMTomador))
                            {
                                msgDados = msgDados + "<tipos:InscricaoMunicipal>" + IMTomador.Trim() + "</tipos:InscricaoMunicipal>";
                            }
                            msgDados = msgDados + "</Tomador>";
                        }
                    }
                    // Intermediario follows the same CPF-first rule as Tomador and is left out
                    // entirely when both of its identifiers are empty.
                    if (!string.IsNullOrEmpty(CPFIntermediario))
                    {
                        msgDados = msgDados + "<Intermediario>";
                        msgDados = msgDados + "<tipos:CpfCnpj><tipos:Cpf>" + CPFIntermediario.Trim() + "</tipos:Cpf></tipos:CpfCnpj>";
                        if (!string.IsNullOrEmpty(IMIntermediario))
                        {
                            msgDados = msgDados + "<tipos:InscricaoMunicipal>" + IMIntermediario.Trim() + "</tipos:InscricaoMunicipal>";
                        }
                        msgDados = msgDados + "</Intermediario>";
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(CNPJIntermediario))
                        {
                            msgDados = msgDados + "<Intermediario>";
                            msgDados = msgDados + "<tipos:CpfCnpj><tipos:Cnpj>" + CNPJIntermediario.Trim() + "</tipos:Cnpj></tipos:CpfCnpj>";
                            if (!string.IsNullOrEmpty(IMIntermediario))
                            {
                                msgDados = msgDados + "<tipos:InscricaoMunicipal>" + IMIntermediario.Trim() + "</tipos:InscricaoMunicipal>";
                            }
                            msgDados = msgDados + "</Intermediario>";
                        }
                    }
                }

                // Pagina is written in every request, whatever filters apply, so pagina must be
                // non-null.
                msgDados = msgDados + "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados = msgDados + "</ConsultarNfseServicoTomadoEnvio>";
            }
            else
            {
                //***********************************************
                //Monta o MSGDados
                msgDados = "<ConsultarNfseServicoTomadoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
                msgDados = msgDados + "<Consulente>";
                if (!string.IsNullOrEmpty(CNPJConsulente))
                {
                    msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJConsulente.Trim() + "</Cnpj></CpfCnpj>";
                }
                else
                {
                    msgDados = msgDados + "<CpfCnpj><Cpf>" + CPFConsulente.Trim() + "</Cpf></CpfCnpj>";
                }
                if (!string.IsNullOrEmpty(IMConsulente))
                {
                    msgDados = msgDados + "<InscricaoMunicipal>" + IMConsulente.Trim() + "</InscricaoMunicipal>";
                }
                msgDados = msgDados + "</Consulente>";
                // Same precedence as the GISS branch: a NFSe number excludes all other filters,
                // and emission dates win over competence dates.
                if (!string.IsNullOrEmpty(NumeroNfse))
                {
                    msgDados = msgDados + "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
                }
                else
                {
                    if (!string.IsNullOrEmpty(DataInicialEmissao))
                    {
                        msgDados = msgDados + "<PeriodoEmissao>";
                        msgDados = msgDados + "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
                        msgDados = msgDados + "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
                        msgDados = msgDados + "</PeriodoEmissao>";
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(DataInicialCompetencia))
                        {
                            msgDados = msgDados + "<PeriodoCompetencia>";
                            msgDados = msgDados + "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
                            msgDados = msgDados + "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
                            msgDados = msgDados + "</PeriodoCompetencia>";
                        }
                    }
                    // Prestador, Tomador and Intermediario follow the GISS rules here too, only
                    // without the tipos: prefix; Tomador and Intermediario still prefer CPF over
                    // CNPJ.
                    if (!string.IsNullOrEmpty(CNPJPrestador))
                    {
                        msgDados = msgDados + "<Prestador>";
                        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
                        if (!string.IsNullOrEmpty(IMPrestador))
                        {
                            msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
                        }
                        msgDados = msgDados + "</Prestador>";
                    }
                    if (!string.IsNullOrEmpty(CPFTomador))
                    {
                        msgDados = msgDados + "<Tomador>";
                        msgDados = msgDados + "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
                        if (!string.IsNullOrEmpty(IMTomador))
                        {
                            msgDados = msgDados + "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                        }
                        msgDados = msgDados + "</Tomador>";
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(CNPJTomador))
                        {
                            msgDados = msgDados + "<Tomador>";
                            msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
                            if (!string.IsNullOrEmpty(IMTomador))
                            {
                                msgDados = msgDados + "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
                            }
                            msgDados = msgDados + "</Tomador>";
                        }
                    }
                    if (!string.IsNullOrEmpty(CPFIntermediario))
                    {
                        msgDados = msgDados + "<Intermediario>";
                        msgDados = msgDados + "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
                        if (!string.IsNullOrEmpty(IMIntermediario))
                        {
                            msgDados = msgDados + "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
                        }
                        msgDados = msgDados + "</Intermediario>";
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(CNPJIntermediario))
                        {
                            msgDados = msgDados + "<Intermediario>";
                            msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
                            if (!string.IsNullOrEmpty(IMIntermediario))
                            {
                                msgDados = msgDados + "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
                            }
                            msgDados = msgDados + "</Intermediario>";
                        }
                    }
                }

                // Both branches end the same way, so the page number and the root closing tag are
                // the last elements of the body.
                msgDados = msgDados + "<Pagina>" + pagina.Trim() + "</Pagina>";
                msgDados = msgDados + "</ConsultarNfseServicoTomadoEnvio>";
            }

            //assinar
            if (assinaxml == "true")
            {
                // Assinar replaces msgDados with the signed XML and reports success as 5300. Any
                // other code aborts the call, leaving Assinar's message in msgResultado.
                msgDados = Assinar(msgDados, "", "", nomeCertificado, out cResultado, out msgResultado);
                if (cResultado != 5300)
                    return "";
            }

            //Monta o SOAP Message
            var enderWeb = "";
            // Working copies leave cabecMsg and msgDados as built, so the out value msgDados is
            // never CDATA-wrapped; only the envelope gets the escaped forms.
            var cabecMsgEsc = cabecMsg;                                // Cabeçalho
            var campoMsg = msgDados;
            // With enc set to "true" the header and body travel as text, not as nested XML; for
            // example a body "<A/>" becomes "<![CDATA[<A/>]]>".
            if (enc == "true")
            {
                cabecMsgEsc = "<![CDATA[" + cabecMsgEsc + "]]>";
                campoMsg = "<![CDATA[" + campoMsg + "]]>";
            }

            // A soapmsg of "1.1" selects the SOAP 1.1 template; any other value, including empty,
            // falls back to SOAP 1.2. Both templates receive the namespace attributes, act, header
            // and body in the same positional order.
            if (soapmsg == "1.1")
            {
                enderWeb = string.Format(ENVSOAP11, parametrosnamespace, act, cabecMsgEsc, campoMsg);
            }
            else
            {
                enderWeb = string.Format(ENVSOAP12, parametrosnamespace, act, cabecMsgEsc, campoMsg);
            }
            // SoapMsgTx exposes the exact envelope text handed to chamaWSTLS; SoapMsgRx is filled
            // by that call.
            SoapMsgTx = enderWeb;

            try
            {
                //envia a mensagem
                retorno = chamaWSTLS(endpoint,
                                     SoapMsgTx,
                                     tipoMetodo,
                                     soapAction,
                                     certificado,
                                     proxy,
                                     usuario,
                                     senha,
                                     out cResultado,
                                     out msgResultado,
                                     SignAlgorithm,
                                     Reference1,
                                     Reference2,
                                     enc,
                                     out SoapMsgRx
                                     );
            }
            catch (Exception ex)
            {
                // On an exception, code 4022 replaces any earlier status and retorno stays empty.
                // Execution then continues into the extraction below instead of returning.
                msgResultado = string.Format(M4022, ex.Message);
                cResultado = 4022;
            }

            // The three extractors all parse the same raw response; after a thrown send they
            // receive the empty retorno.
            listaNFSe = ExtrairNFSe(retorno);
            proximaPagina = pegaProximaPagina(retorno);
            listaMensagemRetorno = pegaListaMensagemRetorno_v2(retorno);

            // The raw response is returned whatever cResultado holds, so callers must read
            // cResultado and msgResultado to learn the outcome.
            return retorno;

        }

        /// <summary>
        /// Maps a transport error text to a code from 4001 to 4014 and returns the matching
        /// template filled with the original text. Tests run top to bottom and the first match
        /// wins. For example, "Remote server returned an error: (503) Server Unavailable" gives
        /// 4010, while a text holding both "404" and "SSL/TLS" gives 4002. Because of IndexOf &gt;
        /// 0, a keyword at position 0 does not count as a match.
        /// </summary>
        internal static String trataConectividade204(string mensagem, out int resultado)
        {

            if (mensagem.IndexOf("403") > 0)
            {
                resultado = 4001;
                return string.Format(M4001, mensagem);
            }
            else
                if (mensagem.IndexOf("SSL/TLS") > 0)
            {
                resultado = 4002;
                return string.Format(M4002, mensagem);
            }
            else
                if (mensagem.IndexOf("404") > 0)
            {
                resultado = 4003;
                return string.Format(M4003, mensagem);
            }
            else
                if (mensagem.IndexOf("405") > 0)
            {
                resultado = 4004;
                return string.Format(M4004, mensagem);
            }
            else
                if (mensagem.IndexOf("could not be") > 0)
            {
                resultado = 4005;
                return string.Format(M4005, mensagem);
            }
            else
                if (mensagem.IndexOf("408") > 0)
            {
                resultado = 4006;
                return string.Format(M4006, mensagem);
            }
            else
                if (mensagem.IndexOf("413") > 0)
            {
                resultado = 4007;
                return string.Format(M4007, mensagem);
            }
            else
                if (mensagem.IndexOf("500") > 0)
            {
                resultado = 4008;
                return string.Format(M4008, mensagem);
            }
            else
                if (mensagem.IndexOf("501") > 0)
            {
                resultado = 4009;
                return string.Format(M4009, mensagem);
            }
            else
                if (mensagem.IndexOf("503") > 0)
            {
                resultado = 4010;
                return string.Format(M4010, mensagem);
            }
            else
                if (mensagem.IndexOf("connect") > 0)
            {
                // "connect" is tested late, so a text that also contains an earlier keyword, such
                // as "could not be" or a status number, takes the earlier code.
                resultado = 4011;
                return string.Format(M4011, mensagem);
            }
            else
                if (mensagem.IndexOf("415") > 0)
            {
                resultado = 4012;
                return string.Format(M4012, mensagem);
            }
            else
                if (mensagem.IndexOf("object") > 0 || mensagem.IndexOf("objeto") > 0)
            {
                // Both the English "object" and the Portuguese "objeto" map to the same code 4013.
                resultado = 4013;
                return string.Format(M4013, mensagem);
            }
            else
            {
                // Any text matching none of the keywords, including an empty string, gets the
                // generic code 4014.
                resultado = 4014;
                return string.Format(M4014, mensagem);
            }

        }
    }
}
