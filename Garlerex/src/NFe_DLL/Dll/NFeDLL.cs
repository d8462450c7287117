using System;
using System.IO;
using System.Runtime.InteropServices;

using Garlerex.Util;
using Garlerex.Servicos.Shared;
using NFe_Util_2G;

namespace NFe_DLL.Dll
{
    /// <summary>
    /// COM class exposed through INFeDLL with no class interface generated, so callers must bind
    /// through INFeDLL. Every member builds a fresh service object per call, so no state is kept
    /// between calls.
    /// </summary>
    [Guid("57297C88-BF12-4328-BDF4-A35F36E5E9D8")]
    // Use ClassInterfaceType.AutoDual to debug in Visual Studio Com Visible DLL
    [ClassInterface(ClassInterfaceType.None)]
    public class NFeDLL : INFeDLL
    {
        #region INFeDLL Members

        /// <summary>
        /// Sends an NF-e or NFC-e. The order is: validate the parameters, resolve the certificate,
        /// read the XML, validate the licence, then send. On a validation, certificate or licence
        /// failure it returns "Erro". When writing a result file fails it returns an empty string,
        /// with the reason in msgResultado. Otherwise it returns whatever the last send call
        /// returned.
        /// </summary>
        public string NFeEnviar(
                                    string siglaWS, //WS que será consultado
                                    string arquivoXML, //Arquivo contendo o XML a ser enviado
                                    string versao, //Versão do layout XML que está sendo passado para DLL
                                    out string msgDados, //XML de dados que foi passado para WS
                                    out string msgRetWS, //XML de retorno do WS
                                    out Int32 cStat, //Status da resposta da consulta ao webservice (100 - Autorizado; 102 - Sem Autorização SEFAZ; etc.)
                                    out string msgResultado, //Resultado da execução da função
                                    out string nroRecibo, //nro do recibo (não será usado no modelo 2.0)
                                    out string dhRecbto, //Data/Hora da autorização da NFe
                                    out string tMed, // Tempo médio de resposta SEFAZ
                                    string proxy, //Nome do Proxy
                                    string usuarioProxy, //Usuário
                                    string senha, //Senha do Usuário
                                    string licenca, //licença para uso do componente
                                    string arquivoAutorizado, //Nome com caminho completo do arquivo de retorno autorizado
                                    string nomeCertificado, //Nome do certificado digital que será utilizado para assinar o XML a ser transmitido para SEFAZ.
                                    bool assincrono = false //Envio de NFE via assincrono
                                    )
        {
            // This Util instance is used here only to find a certificate name. The send helpers
            // create their own instances.
            NFe_Util_2G.Util util = new NFe_Util_2G.Util();

            // Out parameters are set up front because several early returns leave before any send
            // call would assign them. msgResultado is assigned first by nfeValidaEnviar.
            cStat = 0;
            dhRecbto = "";
            msgDados = "";
            msgRetWS = "";
            nroRecibo = "";
            tMed = "";

            //---------------------------------------------------------------------
            // Valida se foram passados os parâmetros obrigatórios
            //---------------------------------------------------------------------
            string nomeMetodo = "NFeEnviar:";

            // nfeValidaEnviar returns true on error, the opposite of the public bool methods in
            // this class.
            bool erro;
            // Starts empty. If neither send branch runs, an empty string is returned.
            string resultado = "";
            // Keeps the input path. arquivoXML is reassigned below to the file's contents, and
            // later writes go back to this path.
            string sPathArquivoEnviado = arquivoXML;
            // nfeValidaEnviar is an instance method. A separate instance is used to call it, and
            // it touches no fields.
            NFeDLL nfe = new NFeDLL();
            // A true result means validation failed, and msgResultado already holds the reason
            // prefixed with nomeMetodo.
            erro = nfe.nfeValidaEnviar(nomeMetodo, sPathArquivoEnviado, arquivoAutorizado, out msgResultado, siglaWS, versao);
            if (erro)
                return "Erro";

            //-----------------------------
            //  Localizando Certificado
            //-----------------------------
            string chaveCertificado = null;
            // Return code of PegaNomeCertificado. Only 5401 and 5402 are treated as success.
            int ret;
            // Reused for each file write below. A false value makes the method return an empty
            // string at once.
            bool gravou;
            // An empty name makes the code look up a certificate through Util. A null name is not
            // handled here, and Equals on it would throw.
            if (nomeCertificado.Equals(""))
            {
                // Both arguments are passed by ref. nomeCertificado is filled in with the found
                // name and is then used for every send below.
                ret = util.PegaNomeCertificado(ref nomeCertificado, ref chaveCertificado);
                // Any return code other than 5401 or 5402 ends the call with "Erro" before the XML
                // is read.
                if (ret != 5401 && ret != 5402) { msgResultado = "Certificado não informado."; return "Erro"; }
            }

            //---------------------------------------------------------------------
            // Valida a licença de uso - Licenca
            //--------------------------------------------------------------------- 

            arquivoXML = File.ReadAllText(sPathArquivoEnviado);
            // The licence is tied to the issuer's document. The CNPJ under emit is read first.
            string cnpjFaturar = ManipulaXML.BuscaConteudoTag(arquivoXML, "CNPJ", "emit");
            // An issuer without a CNPJ is looked up by CPF under emit. If both are empty, the
            // empty value goes to the licence check.
            if (string.IsNullOrEmpty(cnpjFaturar))
                cnpjFaturar = ManipulaXML.BuscaConteudoTag(arquivoXML, "CPF", "emit");
            // tpAmb under ide must parse as an int. The licence check needs the environment, so a
            // missing or non-numeric value stops the call here.
            if (!int.TryParse(ManipulaXML.BuscaConteudoTag(arquivoXML, "tpAmb", "ide"), out int amb))
            {
                // This message is set explicitly because msgResultado still holds the empty text
                // from validation.
                msgResultado = "NFeEnviar: Erro, não foi possível obter o ambiente do webService. Verifique o XML.";
                return "Erro";
            }
            // The licence is checked against the environment read from the XML and the issuer
            // document. It is not checked against any parameter. On failure, msgResultado and
            // cStat come back from ValidarLicenca.
            if (!ValidaLicenca.ValidarLicenca(licenca, amb, ValidaLicenca.Produto.NFeLibrary, out msgResultado, out cStat, true, cnpjFaturar))
            {
                // Prefixes the licence message so the caller can tell which entry point failed.
                msgResultado = "NFeEnviar: " + msgResultado;
                return "Erro";
            }

            // The synchronous path is the default. Its cStat also decides below whether the
            // asynchronous path runs as a fallback.
            if (!assincrono)
            {
                //Tenta enviar o XML para WS - Modo Sincrono
                resultado = this.EnviaNFSincrono(siglaWS, arquivoXML, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado,
                            out nroRecibo, out dhRecbto, out tMed, proxy, usuarioProxy, senha, licenca);


                // An empty result means nothing is written. Control then moves to the cStat checks
                // and the asynchronous condition.
                if (!resultado.Equals(""))
                {
                    //Grava arquivo de retorno da consulta de autorizado
                    gravou = ManipulaArquivos.GravarArquivo(out string erroRet, resultado, arquivoAutorizado);

                    // On a write failure the method returns an empty string, not "Erro", so
                    // callers must check msgResultado too.
                    if (!gravou)
                    {
                        // Carries the write error text out to the caller.
                        msgResultado = erroRet;
                        return "";
                    }

                    // tMed is filled from EnviaNFSincrono's NFAssinada output, so this writes the
                    // signed XML back over the input file path.
                    gravou = ManipulaArquivos.GravarArquivo(out erroRet, tMed, sPathArquivoEnviado);
                    // Same rule as the first write: a failure returns an empty string with the
                    // write error in msgResultado.
                    if (!gravou)
                    {
                        msgResultado = erroRet;
                        return "";
                    }


                }



                // Authorised (100, 150), denied (110, 301, 302): the nfeProc goes to arquivoAutorizado
                // and the signed XML over the input file.
                if (!tMed.Equals("") && (
                    cStat == 100 || cStat == 150 || cStat == 110 || cStat == 301 || cStat == 302))
                {
                    //Grava arquivo de retorno da consulta de autorizado
                    gravou = ManipulaArquivos.GravarArquivo(out string erroRet, resultado, arquivoAutorizado);

                    // A failure here returns an empty string, like the other write errors.
                    if (!gravou)
                    {
                        msgResultado = erroRet;
                        return "";
                    }

                    // Overwrites the input file with the signed XML, as after the first write.
                    gravou = ManipulaArquivos.GravarArquivo(out erroRet, tMed, sPathArquivoEnviado);
                    if (!gravou)
                    {
                        msgResultado = erroRet;
                        return "";
                    }
                }




            }


            //Tenta enviar o XML para WS - Modo assincrono
            if (assincrono || cStat == 776)
            {
                // Runs when assincrono is true, or when the synchronous send returned cStat 776.
                // In the second case all out values from the synchronous call are replaced by this
                // call's values.
                resultado = this.EnviaNFAssincrono(siglaWS, arquivoXML, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado,
                out nroRecibo, out dhRecbto, out tMed, proxy, usuarioProxy, senha, licenca);


                // The input file is overwritten only when a result exists and cStat is 103. Other
                // statuses leave the file as it was.
                if (!resultado.Equals("") && cStat.Equals(103))
                {
                    //Grava arquivo de retorno da consulta de autorizado
                    gravou = ManipulaArquivos.GravarArquivo(out string erroRet, resultado, sPathArquivoEnviado);

                    // A failure returns an empty string, matching the synchronous branch.
                    if (!gravou)
                    {
                        msgResultado = erroRet;
                        return "";
                    }
                }
            }


            // Returns the result of the last send that ran. The synchronous result is returned
            // only if the asynchronous path was skipped.
            return resultado;
        }

        /// <summary>
        /// A thin pass-through to Util.EnviaNFSincrono. Its out NFAssinada feeds NFeEnviar's tMed,
        /// which is why tMed holds XML rather than a time.
        /// </summary>
        private string EnviaNFSincrono(
                                    string siglaWS, //WS que será consultado
                                    string arquivoXML, //Arquivo contendo o XML a ser enviado
                                    string nomeCertificado, //Nome do certificado digital que será utilizado para assinar o XML a ser transmitido para SEFAZ.
                                    string versao, //Versão do layout XML que está sendo passado para DLL
                                    out string msgDados, //XML de dados que foi passado para WS
                                    out string msgRetWS, //XML de retorno do WS
                                    out Int32 cStat, //Status da resposta da consulta ao webservice (100 - Autorizado; 102 - Sem Autorização SEFAZ; etc.)
                                    out string msgResultado, //Resultado da execução da função
                                    out string nroRecibo, //nro do recibo (não será usado no modelo 2.0)
                                    out string dhProtocolo, //Data/Hora da autorização da NFe
                                    out string NFAssinada, //NF assinada
                                    string proxy, //Nome do Proxy
                                    string usuarioProxy, //Usuário
                                    string senha, //Senha do Usuário
                                    string licenca //licença para uso do componente 
                                    )
        {

            // A new Util per call, so no connection or state is shared with NFeEnviar's instance.
            NFe_Util_2G.Util util = new NFe_Util_2G.Util();

            // All out values come straight from Util. Nothing here changes or checks them.
            string ret = util.EnviaNFSincrono(siglaWS, arquivoXML, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado,
                                           out nroRecibo, out dhProtocolo, out NFAssinada, proxy, usuarioProxy, senha, licenca);

            // The raw Util result. NFeEnviar treats an empty string as "nothing to write".
            return ret;



        }

        /// <summary>
        /// Asynchronous send through Util.EnviaNFe2G, which takes ref parameters, so every output
        /// is set before the call.
        /// </summary>
        private string EnviaNFAssincrono(
                                           string siglaWS, //WS que será consultado
                                           string arquivoXML, //Arquivo contendo o XML a ser enviado
                                           string nomeCertificado, //Nome do certificado digital que será utilizado para assinar o XML a ser transmitido para SEFAZ.
                                           string versao, //Versão do layout XML que está sendo passado para DLL
                                           out string msgDados, //XML de dados que foi passado para WS
                                           out string msgRetWS, //XML de retorno do WS
                                           out Int32 cStat, //Status da resposta da consulta ao webservice (100 - Autorizado; 102 - Sem Autorização SEFAZ; etc.)
                                           out string msgResultado, //Resultado da execução da função
                                           out string nroRecibo, //nro do recibo (não será usado no modelo 2.0)
                                           out string dhRecbto, //Data/Hora do recebimento da NFe pela SEFAZ
                                           out string NFAssinada, //NF assinada
                                           string proxy, //Nome do Proxy
                                           string usuario, //Usuario
                                           string senha, //Senha do Usuário
                                           string licenca //licença para uso do componente
                                           )
        {

            // A fresh Util per call, as in the synchronous helper.
            NFe_Util_2G.Util util = new NFe_Util_2G.Util();

            // Each value must be assigned before it can be passed by ref. These defaults remain if
            // EnviaNFe2G leaves a value untouched.
            msgDados = "";
            msgRetWS = "";
            cStat = 0;
            msgResultado = "";
            nroRecibo = "";
            dhRecbto = "";
            // Defaults to empty. NFeEnviar receives it as tMed.
            NFAssinada = "";

            // arquivoXML is passed by ref, but the updated content is not returned from this
            // helper.
            string ret = util.EnviaNFe2G(siglaWS, ref arquivoXML, nomeCertificado, versao, ref msgDados,
                     ref msgRetWS, ref cStat, ref msgResultado, ref nroRecibo, ref dhRecbto, ref NFAssinada, proxy, usuario, senha, licenca);


            // Returned as is. NFeEnviar writes it to the input file only when cStat is 103.
            return ret;
        }

        /// <summary>
        /// Checks the parameters before any file or network work. It returns true when a check
        /// fails, and stops at the first failure.
        /// </summary>
        private bool nfeValidaEnviar(string NOME_FUNCAO, string sPathArquivoEnviado, string arquivoAutorizado, out string msgResultado, string siglaWS, string versao)
        {
            // Set empty so the success path leaves a defined message.
            msgResultado = "";
            // Input and output must differ, because the send path writes results over both files.
            // The comparison is ordinal string equality, so a different spelling of the same path
            // is not caught.
            if (sPathArquivoEnviado == arquivoAutorizado)
            {
                msgResultado = NOME_FUNCAO + " o arquivo informado no parâmetro 'sArquivoXML' não pode ser o mesmo arquivo informado.";
                return true;
            }

            // The input must exist, because NFeEnviar reads it right after the certificate step.
            if (!File.Exists(sPathArquivoEnviado))
            {
                msgResultado = NOME_FUNCAO + " arquivo '" + sPathArquivoEnviado + "' não localizado!";
                return true;
            }


            // Only the folder of the output file must exist; the file itself is created by the
            // later write. Path.GetDirectoryName throws on an invalid path, and returns null for a
            // root path, which makes Directory.Exists false.
            if (!(Directory.Exists(Path.GetDirectoryName(arquivoAutorizado))))
            {
                msgResultado = NOME_FUNCAO + " o caminho informado no parâmetro 'sArquivoAutorizado' não é válido! (" + arquivoAutorizado + ")";
                return true;
            }

            // The web service code is required. No other check on its value is made here.
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + " a sigla do WS é obrigatório.";
                return true;
            }

            // False means every check passed.
            return false;
        }

        /// <summary>
        /// Parameters travel inside an XML string passed by ref, which the service can rewrite with
        /// results.
        /// </summary>
        public bool NFeEnviarAtorInter(ref String XmlvParams)
        {
            Garlerex.Servicos.NFe.NFeEnviaAtorInter ATI = new Garlerex.Servicos.NFe.NFeEnviaAtorInter();
            return ATI.NFeEnviarAtorInter(ref XmlvParams);
        }

        /// <summary>
        /// Same XML-by-ref protocol as NFeEnviarAtorInter, but the result comes back as a string.
        /// </summary>
        public string NFeEnviarCENFE(ref string XmlvParams)
        {
            Garlerex.Servicos.NFe.NFeEnviaCENFe nfeEnvCENFe = new Garlerex.Servicos.NFe.NFeEnviaCENFe();
            return nfeEnvCENFe.NFeEnviarCENFE(ref XmlvParams);
        }

        /// <summary>
        /// GNRE guide submission, passed through unchanged to EnviaGNRE. nroRecibo from here is the
        /// input expected by BuscarGNRE.
        /// </summary>
        public bool EnviarGNRE(
                                int tipoAmbiente, //Tipo de ambiente (Produção ou Homologação)
                                string nomeCertificado, //Nome do certificado digital que será utilizado para assinar o XML a ser transmitido para SEFAZ.
                                string pathNomeArquivoXML, //Nome do arquivo contendo o XML a ser enviado ao WS
                                string versao, //Versão do layout do XML
                                string licenca,
                                out string msgDados, //Resultado da execução da função
                                out string msgRetWS, //XML de retorno do webService
                                out string msgResultado, //Resultado da execução da função
                                out Int32 cStat, //Status da resposta da consulta ao webservice (100 - Autorizado; 102 - Sem Autorização SEFAZ; etc.)
                                out string nroRecibo, //Nro Recibo do lote enviado para o webservice
                                out string dhRecibo, //Data e hora da resposta do recibo
                                out string tEstProc, //Tempo Estimado de Processamento
                                string proxy, //Nome do Proxy
                                string usuario, //Usuario para autenticação no Proxy
                                string senha //Senha para autenticação no Proxy
                                   )
        {

            // A new service object per call.
            Garlerex.Servicos.NFe.EnviaGNRE env = new Garlerex.Servicos.NFe.EnviaGNRE();
            return env.EnviarGNRE(tipoAmbiente, nomeCertificado, pathNomeArquivoXML, versao, licenca, out msgDados, out msgRetWS, out msgResultado, out cStat, out nroRecibo, out dhRecibo, out tEstProc, proxy, usuario, senha);



        }

        /// <summary>
        /// Fetches a GNRE batch result by receipt number. The optional file name defaults to empty.
        /// </summary>
        public bool BuscarGNRE(
                            int tipoAmbiente, //Tipo de ambiente (Produção ou Homologação)
                            string nomeCertificado, //Nome do certificado digital que será utilizado para assinar o XML a ser transmitido para SEFAZ.
                            string versao, //Versão do layout do XML que está sendo passado para DLL
                            string licenca, // Licença do compomente
                            out string msgDados, //Resultado da execução da função
                            out string msgRetWS, //XML de retorno do webService
                            out string msgRetWSTxt, //Valor em TXT para ser usado na hora de Asseverar o resultado do processamento
                            string nroRecibo, //nro do recibo do lote que ser consultado
                            out Int32 cStat, //Status da resposta da consulta ao webservice (100 - Autorizado; 102 - Sem Autorização SEFAZ; etc.)
                            out string msgResultado, //Resultado da execução da função
                            string proxy, //Nome do Proxy
                            string usuario, //Usuario para autenticação no Proxy
                            string senha, //Senha para autenticação no Proxy
                            string nomeCompletoArqRetornoXML = "" //Nome do arquivo completo que deve ser gravado o retorno este processamento
                                )
        {

            // A new service object per call. All outputs come from the service.
            Garlerex.Servicos.NFe.BuscaGNRE busca = new Garlerex.Servicos.NFe.BuscaGNRE();
            return busca.BuscarGNRE(tipoAmbiente, nomeCertificado, versao, licenca, out msgDados, out msgRetWS, out msgRetWSTxt, nroRecibo, out cStat,
                                    out msgResultado, proxy, usuario, senha, nomeCompletoArqRetornoXML);
        }

        /// <summary>
        /// Queries the GNRE configuration for a UF and revenue code. The optional return file name
        /// defaults to empty.
        /// </summary>
        public bool ConsultarConfigGNRE(
                                    int tipoAmbiente, string nomeCertificado, string versao, string licenca,
                                    out string msgDados, out string msgRetWS, string UF, string codReceita,
                                    out Int32 cStat, out string msgResultado, string proxy, string usuario, string senha,
                                    string nomeCompletoArqRetornoXML = ""
                                )
        {

            // A new service object per call.
            Garlerex.Servicos.NFe.ConsultaConfigGNRE config = new Garlerex.Servicos.NFe.ConsultaConfigGNRE();
            return config.ConsultarConfigGNRE(tipoAmbiente, nomeCertificado, versao, licenca, out msgDados, out msgRetWS, UF, codReceita, out cStat,
                                              out msgResultado, proxy, usuario, senha, nomeCompletoArqRetornoXML);
        }

        /// <summary>
        /// Document distribution query. consultarNSU selects between an NSU query and a key query,
        /// and NSU is the last value the caller received.
        /// </summary>
        public string NFeDistribuirDFe(
                                     string siglaWS, //WS que será onsultado
                                     int tipoAmbiente,//Tipo de ambiente 
                                     string nomeCertificado, //Nome do Certificado
                                     string versao, //Versão do layout XML que está sendo passado para DLL
                                     out string msgDados, //XML de dados que foi passado para WS
                                     out string msgRetWS, //XML de retorno do WS
                                     out Int32 cStat, //Status da resposta da consulta ao webservice (100 - Autorizado; 102 - Sem Autorização SEFAZ; etc.)
                                     out string msgResultado,  //Resultado da execução da função
                                     string CNPJ, //CNPJ fo autor do evento ou pessoa interessada
                                     string cUF, //Código da UF do autor do evento
                                     string NSU, //Último NSU recebido pelo ator
                                     out string verAplic, //Versão do aplicativo do Ator 
                                     out string dhResp,//Data /h[ora resposta da SEFAZ
                                     out string ultNSU,//Último NSU obtido na Consulta
                                     out string maxNSU,//Maior NSU de todos os documentos
                                     out string NSUXML, //XML do NSU obtido na consulta
                                     out string schemaXML, //Schema do documento
                                     out int qtdeDocto,//Quantidade de documento retornado na Consulta NSU
                                     bool consultarNSU,//Informa qual consulta será enviada True - NSU True - ChNFe Obrigatório se o membro chNFe for preenchido
                                     string proxy,
                                     string usuario,
                                     string senha,
                                     string licenca
                                   )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeDistribuicaoDFe distribuicao = new Garlerex.Servicos.NFe.NFeDistribuicaoDFe();

            // Argument order follows the service signature, which differs from this method's order
            // in no position.
            return distribuicao.DistribuirDFe(siglaWS, tipoAmbiente, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado, CNPJ, cUF,
                                            NSU, out verAplic, out dhResp, out ultNSU, out maxNSU, out NSUXML, out schemaXML, out qtdeDocto, consultarNSU, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Distribution query by access key instead of NSU.
        /// </summary>
        public string NFeConsultarChNFe(
                                    string siglaWS, //WS que será consultado
                                    int tipoAmbiente, //Tipo de ambiente (Produção ou Homologação)
                                    string nomeCertificado, //Nome do certificado digital que será utilizado para assinar o XML a ser transmitido para SEFAZ.
                                    string versao, //Versão do layout XML que está sendo passado para DLL
                                    out string msgDados, //Resultado da execução da função
                                    out string msgRetWS, //Mesagem de retorno do WS
                                    out Int32 cStat, //Status da resposta da consulta ao webservice
                                    out string msgResultado, //Resultado da execução da função
                                    string CNPJ, //CNPJ do autor do evento ou da pessoa interessada
                                    string chaveNFe, //Chave da NF-e
                                    out string verAplic, //Versão da aplicação que processou a consulta
                                    out string NSUXML, //XML do NSU obtido na consulta
                                    out string schemaXML, //Schema vigente do documento
                                    string proxy, //Nome do Proxy
                                    string usuario, //Usuario para autenticação no Proxy
                                    string senha, //Senha do Usuário
                                    string licenca
                                    )
        {
            // The braces after this line only scope the return and add no logic.
            Garlerex.Servicos.NFe.NFeConsultaChNFe chNFe = new Garlerex.Servicos.NFe.NFeConsultaChNFe();
            {
                return chNFe.ConsultarChNFe(siglaWS, tipoAmbiente, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado,
                                            CNPJ, chaveNFe, out verAplic, out NSUXML, out schemaXML, proxy, usuario, senha, licenca);
            }
        }

        /// <summary>
        /// Cancels a correction letter event by its protocol number. pathArqXMLRetorno may be
        /// empty.
        /// </summary>
        public string NFeEnviarCancCENFe(
                                   string siglaWS, //WS que será consultado
                                   int tipoAmbiente, //Tipo do ambiente do WS que será consultado.
                                   string nomeCertificado, //Nome do certificado digital que será utilizado para assinar o XML a ser transmitido para SEFAZ.                                 
                                   string versao, //Versão do layout do XML que está sendo passado para DLL
                                   out string msgDados, //Mensagem de dados que foi passado para o webService                                
                                   out string msgRetWS, //Mensagem de dados de retorno do webService                                  
                                   out Int32 cStat, //Status da resposta da consulta ao webservice (100 - Autorizado; 102 - Sem Autorização SEFAZ; etc.)                                  
                                   out string msgResultado, //Resultado da execução da função                                  
                                   string chaveNFe, //Chave da NF, que foi enviado para o SEFAZ para ser autorizada pela SEFAZ                                
                                   string dhEvento, //Data e hora do evento                               
                                   int nroCENFe, //Número sequencial do evento
                                   string verAplic, //Versão do aplicativo da UF que registrou a Carta de Correção 
                                   string nProtEvento, //Número de Protocolo do Evento
                                   out string nroProtocolo, //Número do protocolo do evento         
                                   out string dhProtocolo, //Data e hora do protocolo      
                                   string proxy, string usuario, string senha, //Identificação e senha do usuário com acesso ao proxy
                                   string licenca, //Licença para uso do componente
                                   string pathArqXMLRetorno //Caso seja informado vai retorna o XML que retornou da SEFAZ e vai gravar neste arquivo o retorno.
                                   )
        {

            // A new service object per call.
            Garlerex.Servicos.NFe.NFeEnviaCancCENFe canc = new Garlerex.Servicos.NFe.NFeEnviaCancCENFe();
            return canc.NFeEnviarCancCENFE(siglaWS, tipoAmbiente, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado,
                                         chaveNFe, dhEvento, nroCENFe, verAplic, nProtEvento, out nroProtocolo, out dhProtocolo, proxy, usuario, senha, licenca, pathArqXMLRetorno);



        }

        /// <summary>
        /// Fetches a batch by receipt. There is no licence parameter, unlike most other sends.
        /// </summary>
        public string NFeBuscarLoteV3(
                                     string siglaWS, //Sigla do WS que será consultado
                                     int tipoAmbiente, //Tipo de ambiente do WS (Produção ou Homologação)
                                     string nomeCertificado, //Nome do certificado digital que será utilizado para assinar o XML a ser transmitido para SEFAZ.
                                     string versao, //Versão do layout do XML que está sendo passado para DLL
                                     out string msgDados, //Resultado da execução da função
                                     out Int32 cStat, //Status da resposta da consulta ao webservice (100 - Autorizado; 102 - Sem Autorização SEFAZ; etc.)
                                     out string msgResultado, //Resultado da execução da função
                                     string nroRecibo, //nro do recibo do lote que ser consultado
                                     out string cMsg, //Código de mensagem do Web Service
                                     out string xMsg, //Literal de Mensagem do Web Service
                                     string proxy, //Nome do Proxy
                                     string usuario, //Usuário
                                     string senha, //Senha do Usuário
                                     string sArquivoXML
                                     )
        {

            // A new service object per call.
            Garlerex.Servicos.NFe.BuscaLoteV3 busca = new Garlerex.Servicos.NFe.BuscaLoteV3();
            return busca.BuscarLoteV3(siglaWS, tipoAmbiente, nomeCertificado, versao, out msgDados, out cStat,
                                      out msgResultado, nroRecibo, out cMsg, out xMsg, proxy, usuario, senha, sArquivoXML);


        }


        /// <summary>
        /// Signs an NFC-e and builds its QR code data. indSinc "0" means the batch is built
        /// asynchronous and "1" means synchronous, per the parameter note.
        /// </summary>
        public Boolean AssinarNFCE400(
                                       string arquivoXMLPathOrigem, //Nome com caminho completo do arquivo que contém o conteúdo do XML que será alterado e assinado
                                       string NomeCertificado, //Nome do Certificado que será usado para assinar o arquivo. O Certificado será obtido do repositório do Windows
                                       string idToken, //Id do token
                                       string CSC, //Código do CSC
                                       string versaoQRCode, //Versão do QR Code
                                       string URLConsulta, //URL da consulta
                                       string urlChave, //URL da consulta NFCe pela chave
                                       string indSinc, //Se 0 lote gerado será Assíncrono se 1 lote gerado será Sincrono
                                       out string xmlAssinado, //Retorna o XML assinado para ser enviado via parametros para os sistemas que não possuiem tratamento de arquvivo
                                       out Int32 cStat, //Código de Retorno da Operação
                                       out string msgResultado, //Retorna a mensagem referente ao código de Retorno da Operação
                                       out string lote, //Lote de envio da NFCe
                                       out string urlNFCe

                                       )
        {
            // A new service object per call. The lot and URL outputs come from the service.
            Garlerex.Servicos.NFe.AssinaNFCE400 assinaNF = new Garlerex.Servicos.NFe.AssinaNFCE400();
            return assinaNF.AssinarNFCE400(arquivoXMLPathOrigem, NomeCertificado, idToken, CSC, versaoQRCode, URLConsulta, urlChave, indSinc, out xmlAssinado,
                                                    out cStat, out msgResultado, out lote, out urlNFCe);
        }

        /// <summary>
        /// Cancels an NF-e by event. msgDados is ref, so the caller can pass data in and receive
        /// the sent XML back.
        /// </summary>
        public bool CancelarNFeEv(
                     string siglaWS, //WS que será consultado
                     int tipoAmbiente, //Tipo do ambiente do WS que será consultado.
                     string nomeCertificado, //Nome do certificado digital que será utilizado para assinar o XML a ser transmitido para SEFAZ.                                 
                     string versao, //Versão do layout do XML que está sendo passado para DLL
                     ref string msgDados, //Mensagem de dados que foi passado para o webService                                
                     out string msgRetWS, //Mensagem de dados de retorno do webService                                  
                     out Int32 cStat, //Status da resposta da consulta ao webservice (100 - Autorizado; 102 - Sem Autorização SEFAZ; etc.)                               
                     out string msgResultado, //Resultado da execução da função                                  
                     string chaveNFe, //Chave da NFe
                     string nProtocolo, //Protocolo da NFe
                     string justificativa, //Justificativa do cancelamento, com no mínimo 15 e máximo de 255 caracteres                            
                     string dhEvento, //Data e hora do evento                                
                     out string nProtocoloCanc, //Número do protocolo do cancelamento
                     out string dProtocoloCanc, //Data e hora do protocolo de cancelamento
                     string proxy, string usuario, string senha, //Identificação e senha do usuário com acesso ao proxy
                     string licenca, //Licença para uso do componente
                     out string XMLRet, //XML da resposta da SEFAZ
                     string pathXMLAutorizado = "",//Caminho do XML onde constam o XML do cancelamento e da NFe, todos os dados serão retirados deste parâmetro, exceto a data e 
                     string pathXMLPedido = "",
                                  // hora do evento informado no parâmetro dhEvento.
                     string DataHoraAutorizacao = "")
        {
            // Optional path and date parameters are forwarded even when empty.
            Garlerex.Servicos.NFe.CancelaNFeEv nFeEv = new Garlerex.Servicos.NFe.CancelaNFeEv();
            return nFeEv.CancelarNFeEv(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, out msgRetWS, out cStat, out msgResultado,
                                      chaveNFe, nProtocolo, justificativa, dhEvento, out nProtocoloCanc, out dProtocoloCanc, proxy,
                                      usuario, senha, licenca, out XMLRet, pathXMLAutorizado, pathXMLPedido, DataHoraAutorizacao);

        }

        /// <summary>
        /// Taxpayer registry query.
        /// </summary>
        public bool ConsultarCadastro(
                             string siglaWS, //WS que será consultado
                             int tipoAmbiente, //Tipo do ambiente do WS que será consultado.
                             int tipoDocumento, //Tipo do documento autor da consulta
                             string documento, //Documento do emitente
                             string nomeCertificado, //Nome do certificado do cliente que será usado para transmissão do XML para SEFAZ.
                             string versao, //Versão do layout do XML que está sendo passado para DLL
                             out Int32 cStat, //Status da resposta da operação (100 - Autorizado; 111 - Cancelado; etc.)
                             out string msgDados, //XML de dados que foi passado para WS
                             out string msgRetWS, //XML de retorno do WS
                             out string msgResultado, //Resultado da execução da função
                             string proxy, //Nome do Proxy
                             string usuario, //Identificação do usuário para acesso ao proxy
                             string senha) //Senha para acesso ao proxy
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.ConsultaCadastro consultaCadastro = new Garlerex.Servicos.NFe.ConsultaCadastro();
            return consultaCadastro.ConsultarCadastro(siglaWS, tipoAmbiente, tipoDocumento, documento, nomeCertificado,
                                                      versao, out cStat, out msgDados, out msgRetWS, out msgResultado, proxy, usuario, senha);


        }

        /// <summary>
        /// NF-e status query by access key.
        /// </summary>
        public bool ConsultarNFe(
                         string siglaWS, //WS que será consultado
                         int tipoAmbiente, //Tipo do ambiente do WS que será consultado.
                         string nomeCertificado, //Nome do certificado do cliente que será usado para transmissão do XML para SEFAZ.
                         string versao, //Versão do layout do XML que está sendo passado para DLL
                         out Int32 cStat, //Status da resposta da operação (100 - Autorizado; 110 - Denegado; 101 - Cancelado; etc.)
                         out string msgDados, //XML de dados que foi passado para WS
                         out string msgRetWS, //XML de retorno do WS
                         out string msgResultado, //Resultado da execução da função
                         string chaveNFe, //Chave da NFe que deseja consultar a situação
                         string proxy, //Nome do Proxy
                         string usuario, //Identificação do usuário para acesso ao proxy
                         string senha) //Senha para acesso ao proxy
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.ConsultaNFe nFe = new Garlerex.Servicos.NFe.ConsultaNFe();
            return nFe.ConsultarNFe(siglaWS, tipoAmbiente, nomeCertificado, versao, out cStat, out msgDados, out msgRetWS, out msgResultado,
                                    chaveNFe, proxy, usuario, senha);
        }

        /// <summary>
        /// Web service status query for a UF.
        /// </summary>
        public bool ConsultarStatus(
                         string siglaWS, //WS que será consultado
                         string siglaUF, //Sigla do estado onde será feito a consulta
                         int tipoAmbiente, //Tipo do ambiente do WS que será consultado.
                         string nomeCertificado, //Nome do certificado do cliente que será usado para transmissão do XML para SEFAZ.
                         string versao, //Versão do layout do XML que está sendo passado para DLL
                         out Int32 cStat, //Status da resposta da consulta ao webservice (107 - Serviço em Operação; etc.)
                         out string msgDados, //XML de dados que foi passado para WS
                         out string msgRetWS, //XML de retorno do WS
                         out string msgResultado, //Resultado da execução da consulta
                         string proxy, //Nome do Proxy
                         string usuario, //Identificação do usuário para acesso ao proxy
                         string senha) //Senha para acesso ao proxy
        {

            // A new service object per call.
            Garlerex.Servicos.NFe.ConsultaStatus status = new Garlerex.Servicos.NFe.ConsultaStatus();
            return status.ConsultarStatus(siglaWS, siglaUF, tipoAmbiente, nomeCertificado, versao, out cStat, out msgDados, out msgRetWS, out msgResultado,
                                            proxy, usuario, senha);


        }

        /// <summary>
        /// Sends a correction letter. textoAcentuado greater than 0 declares accented text.
        /// </summary>
        public bool EnviarCCe(
                             string siglaWS, //WS que será consultado
                             int tipoAmbiente, //Tipo do ambiente do WS que será consultado.
                             string nomeCertificado, //Nome do certificado digital que será utilizado para assinar o XML a ser transmitido para SEFAZ.                                 
                             string versao, //Versão do layout do XML que está sendo passado para DLL
                             out string msgDados, //Mensagem de dados que foi passado para o webService                                
                             out string msgRetWS, //Mensagem de dados de retorno do webService                                  
                             out Int32 cStat, //Status da resposta da consulta ao webservice (100 - Autorizado; 102 - Sem Autorização SEFAZ; etc.)                                  
                             out string msgResultado, //Resultado da execução da função                                  
                             string chaveNFe, //Chave da NF, que foi enviado para o SEFAZ para ser autorizada pela SEFAZ                                
                             string textoCorrecao, //Texto com a correção que deve ser feita na NF                                  
                             int nSeqEvento, //Número sequencial do evento (iniciar em 1)                            
                             string dataCorrecao, //Data e Hora da correção 
                             out string nroProtocolo, //Número do protocolo da Carta de Correção
                             out string dhProtocolo, //Data e Hora do Protocolo da Carta de Correção
                                                     // *** parâmetros para armazenamento do XML autorizado ***
                             out string xmlRetornoAutorizado, //Conteúdo do XML retornado pelo WebService
                             out string msgRetGravacao, //Resultado da gravação do arquivo de retorno autorizado na pasta do cliente
                             out int statusGravacao, //Status da gravação do arquivo na pasta do cliente
                             string pathCompletoXMLAutorizado, //Path completo do XML retorno-autorizado que será gravado na pasta do cliente
                                                               // FIM parâmetro XML autorizado                           

                             string proxy, //Nome do Proxy
                             string usuario, //Usuario
                             string senha, //Senha do Usuário
                             string licenca, //Licença para uso do componente
                             int textoAcentuado //Caso envie texto com acento informar valor maior que 0 se não use valor 0
                                )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.EnviaCCe ecc = new Garlerex.Servicos.NFe.EnviaCCe();
            return ecc.EnviarCCe(siglaWS, tipoAmbiente, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado, chaveNFe, textoCorrecao,
                                 nSeqEvento, dataCorrecao, out nroProtocolo, out dhProtocolo, out xmlRetornoAutorizado, out msgRetGravacao, out statusGravacao,
                                 pathCompletoXMLAutorizado, proxy, usuario, senha, licenca, textoAcentuado);
        }

        /// <summary>
        /// Cancels an extension request through the XML-by-ref protocol.
        /// </summary>
        public bool EnviarCancPedProrrog(ref String XmlvParams)
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.EnviaCancPedProrrog cp = new Garlerex.Servicos.NFe.EnviaCancPedProrrog();
            return cp.EnviarCancPedProrrog(ref XmlvParams);
        }

        /// <summary>
        /// First e-mail version. The port, SSL, HTML and timeout values are all strings, parsed by
        /// the service.
        /// </summary>
        public bool EnviarEmail(
                          string emailRemetente, //E-Mail do remetente                                  
                          string nomeRemetente, //Nome do remetente                                                  
                          string emailsDestinatarios, //E-Mails dos destinatários dos e-mails, deve ser informado mais de um email separando os mesmos com ';'                                 
                          string emailBCCs, //Email em cópia com BCC - Senha Oculta, não será visível para nenhum dos destinatarios alem do remententes                               
                          string assunto, //Assunto do e-mail                                  
                          string mensagem, //Texto do e-mail, pode ser em HTML se chaveHTML for true                                  
                          string anexos, //Lista de anexos que devem sair no e-mail separando um do outro com ';'                                 
                        // *** parâmetros para configurar o Servidor SMTP   ***
                          string SMTP, //Endereço do servidor SMTP                              
                          string portaSMTP, //Porta do Servidor SMTP                                  
                          string SSL, //False = Desativa ou True = Ativa, o SSL no protocolo SMTP                                  
                          string SMTPUsuario, //Usuário para autenticação no servidor SMTP                                  
                          string SMTPSenha, //Senha para autenticação no servidor SMTP                                  
                                            // FIM parâmetro configuração do Servidor SMTP
                          string HTML, //Informa True se o conteúdo do e-mail será em HTML formatado ou False para não formatar                                  
                          string confirmacao, //Caso defina True será solicitado a confirmação de recebemento do e-mail do(s) destinatario(s)                                  
                          string timeOut, //Indica em segundos o tempo que a DLL irá aguardar para desistir do envio do e-mail                                 
                          out Int32 cStat, //Status da resposta da consulta ao webservice (100 - Autorizado; 102 - Sem Autorização SEFAZ; etc)                                  
                          out string msgResultado)//Resultado da execução da função       
        {

            // A new service object per call.
            Garlerex.Servicos.NFe.EnviaEmail mail = new Garlerex.Servicos.NFe.EnviaEmail();
            return mail.EnviarEmail(emailRemetente, nomeRemetente, emailsDestinatarios, emailBCCs, assunto, mensagem, anexos, SMTP, portaSMTP,
                                    SSL, SMTPUsuario, SMTPSenha, HTML, confirmacao, timeOut, out cStat, out msgResultado);

        }

        /// <summary>
        /// EPEC send. dhEvento must be in the date-time and time zone format described on the
        /// parameter.
        /// </summary>
        public bool EnviarEPEC(                                   
                                      string siglaWS, //WS que será consultado
                                      int tipoAmbiente, //Tipo do ambiente do WS que será consultado.
                                      string nomeCertificado, //Nome do certificado digital que será utilizado para assinar o XML a ser transmitido para SEFAZ.                                 
                                      string versao, //Versão do layout do XML que está sendo passado para DLL
                                      string pathCompletoXMLOrigem, //Nome completo do arquivo XML origem
                                      string pathCompletoXMLDestino, //Nome completo do arquivo XML destino (PreInserção)
                                      string dhEvento, //Data e hora do evento informado na chave O formato da informação do tpEvt 110140
                                                       // AAAAA - Ano
                                                       // MM - Mês
                                                       // DD - Dia
                                                       // T  - Literal separador da hora
                                                       // hh - Hora
                                                       // mm - Minutos
                                                       // ss - Segundos
                                                       // sTZD - Sinal + para UFs a Leste de Greenwich e - Para UFs a Oeste de Greenwich
                                      out string msgDados,//Resultado da execução da função
                                      out string msgRetWS,//Mesagem de retorno do WS
                                      out string XMLEPEC, //Retorna a PreInserção
                                      out Int32 cStat, //Status da resposta da consulta ao webservice
                                      out string msgResultado,//Resultado da execução da função
                                      out string nProtocoloEPEC, //Protocolo PreInserção,
                                      out string dhProtocoloEPEC, //Data e hora da PreInserção
                                      out string listaChaveNFePendentes, //Listagem das chaves de acesso que estão pendentes, fora da FOCO                                      
                                      // *** parâmetros PreInserção *** 
                                      out string msgRetGravacao, //Resultado da gravação do XML retornado da SEFAZ
                                      out int statusGravacao, //Status da gravação do XML retornado da SEFAZ.
                                                              // ***
                                      string proxy, //Proxy de conexão com a SEFAZ
                                      string usuario, //Usuário com acesso ao proxy
                                      string senha,//Senha do usuário do proxy
                                      string licenca//licença para uso do componente
                                  )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.EnviaEPEC epec = new Garlerex.Servicos.NFe.EnviaEPEC();
            return epec.EnviarEPEC(siglaWS, tipoAmbiente, nomeCertificado, versao, pathCompletoXMLOrigem, pathCompletoXMLDestino, dhEvento,
                                    out msgDados, out msgRetWS, out XMLEPEC, out cStat, out msgResultado, out nProtocoloEPEC, out dhProtocoloEPEC, out listaChaveNFePendentes,
                                    out msgRetGravacao, out statusGravacao, proxy, usuario, senha, licenca);

        }

        /// <summary>
        /// Recipient manifest event. Note that this parameter order differs from the other event
        /// methods: cStat comes before versao.
        /// </summary>
        public bool EnviarManDest(     
            //Entradas
            string siglaWS, //WS que será consultado
            int tpAmb, //Tipo do ambiente do WS
            string nmCertif, //Nome do certificado digital
            //Saídas
            out string msgDados, //XML de dados
            out string msgRetWS, //XML de retorno do WS
            out string msgResul, //Resultado da função
            string chNFe, //Chave de acesso da NFe
            string CNPJAutor, //CNPJ do autor do evento (ou CPF em caso de PF)
            string dhEvent, //data e hora do evento como UTC
            string tpEvent, //ciencia, desconhecida, nao realizada, confirmada
            string justific, //Justificativa a ser informada de autor do evento for nao realizada
            out string numProtDhProt, //Nro do protocolo+DataHora=NProtTime
            out string XMLRet, //Conteúdo do XML de retorno do WS
            out string msgRetGrav, //mesagem de retorno de gravação do arquivo XML de retorno
            out Int32 statusGrav, //status de retorno da gravação do XML de retorno
                                  //Outras entradas
            out Int32 cStat, //Status da resposta da operação (135 - ok, etc.)                                
            string versao, //Versão do layout do xml que está sendo passado para DLL
            string proxy, //Nome do Proxy
            string usu,  //Identificação do usuário para acesso ao proxy
            string pw, //Senha do proxy
            string lic, //Licença
            string arqXMLRet, //Nome, com caminho completo, para gravação do arquivo de retorno do WS
            string arqXMLPed, //Nome, com caminho completo, para pesquisar arquivo de pedido para autorizar evento
            Int32 seqEvent) //Sequencia do evento
        {

            // A new service object per call.
            Garlerex.Servicos.NFe.EnviaManDest mandest = new Garlerex.Servicos.NFe.EnviaManDest();
            return mandest.EnviarManDest(siglaWS, tpAmb, nmCertif, out msgDados, out msgRetWS, out msgResul, chNFe, CNPJAutor, dhEvent, tpEvent, justific,
                                        out numProtDhProt, out XMLRet, out msgRetGrav, out statusGrav, out cStat, versao, proxy, usu, pw, lic, arqXMLRet, arqXMLPed, seqEvent);

        }




        /// <summary>
        /// Extension request through the XML-by-ref protocol.
        /// </summary>
        public bool EnviarPedProrrog(ref String XmlvParams)
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.EnviaPedProrrog E = new Garlerex.Servicos.NFe.EnviaPedProrrog();
            return E.EnviarPedProrrog(ref XmlvParams);
        }

        /// <summary>
        /// Builds one item fragment for the extension request XML.
        /// </summary>
        public string itemPedProrrog(string numItem, string qtdeItens)
        {
            // A separate instance from EnviarPedProrrog, so the item text returned is the only
            // link between the calls.
            Garlerex.Servicos.NFe.EnviaPedProrrog E = new Garlerex.Servicos.NFe.EnviaPedProrrog();
            return E.itemPedido(numItem, qtdeItens);
        }

        /// <summary>
        /// Number invalidation through the XML-by-ref protocol.
        /// </summary>
        public bool InutilizarNroNF(ref String XmlvParams)
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.InutilizaNroNF inutiliza = new Garlerex.Servicos.NFe.InutilizaNroNF();
            return inutiliza.InutilizarNroNF(ref XmlvParams);
        }

        /// <summary>
        /// Picks a certificate name. nomeCertificado is ref and receives the chosen name.
        /// </summary>
        public Int32 PegarNomeCertificado(ref string nomeCertificado, out string msgResultado)
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.PegaNomeCertificado cert = new Garlerex.Servicos.NFe.PegaNomeCertificado();
            return cert.PegarNomeCertificado(ref nomeCertificado, out msgResultado);
        }

        /// <summary>
        /// Reads the holder, document, serial number, issuer and validity of a certificate.
        /// </summary>
        public Int32 PegarDadosCertificado(ref string nomeCertificado, out string msgResultado, out string Titular, out string CNPJ, out string numSerie,
                                            out string nomeEmissor, out string iniValidade, out string fimValidade)
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.PegaDadosCertificado cert = new Garlerex.Servicos.NFe.PegaDadosCertificado();
            return cert.PegarDadosCertificado(ref nomeCertificado, out msgResultado, out Titular, out CNPJ, out numSerie, out nomeEmissor, out iniValidade,
                                            out fimValidade);
        }

        /// <summary>
        /// Signs the given tag in the XML at pathCompletoXMLAssinar.
        /// </summary>
        public bool Assinar(
                    string tagAssinar, //Tag que deseja assinar o XML.                                  
                    string nomeCertificado, //Nome do certificado para assinar
                    out Int32 cStat, //Status da resposta da consulta ao webservice (100 - Autorizado; 102 - Sem Autorização SEFAZ; etc.)
                    out string msgResultado, // Resultado da execução da función
                    // *** parâmetros para armazenamento do XML autorizado ***
                    out string xmlRetornoAssinado, // Conteúdo do XML retornado pelo WebSevice
                    out string msgRetGravacao, // Resultado da gravação do arquivo de retorno autorizado na pasta do cliente
                    out int statusGravacao, // Status da gravação do arquivo na pasta do cliente
                    string pathCompletoXMLAssinar // Path completo do XML retorno-autorizado que será gravado na pasta do cliente
                                // FIM parâmetro XML autorizado
                    )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.Assina ass = new Garlerex.Servicos.NFe.Assina();
            return ass.Assinar(tagAssinar, nomeCertificado, out cStat, out msgResultado, out xmlRetornoAssinado, out msgRetGravacao, out statusGravacao, pathCompletoXMLAssinar);


        }

        /// <summary>
        /// Builds the DANFE PDF from an authorised XML. Blank options fall back to the defaults
        /// described on each parameter.
        /// </summary>
        public bool GerarPdfDANFE(
                                  string arquivoXMLPathOrigem, //Nome com caminho completo do arquivo que contém o conteúdo do XML autorizado                                 
                                  string dadosEmissor, //Dados específicos do emissor(*) (Se estiver em branco a DLL vai tentar gerar os dados do emissor pelo XML passado)                                 
                                  string quadroRecibo, //Exibir quadro de recibo: 1-sim 0-não (*) (Se estiver em branco a DLL vai setar o valor como 1)                                 
                                  string quadroFatura, //Exibir quadros da fatura: 1-sim 0-não (*) (Se estiver em branco a DLL vai setar o valor como 1)                               
                                  string quadroISSQN, //Exibir quadro de cálculo do ISS: 1-sim 0-não (*) (Se estiver em branco a DLL vai setar o valor como 1)                                
                                  string DPEC, //Número do Protocolo do DPEC (solicitar na aba EPEC) (*) (Se estiver em branco a DLL vai tentar pegar do próprio XML)                                 
                                  string separadorItem, //Separador dos itens da NF-e - 749-Separador (*) (Se estiver em branco a DLL vai setar o item como 0)                           
                                                        //Veja a tabela de códigos da impressão: NFE do Emitente:
                                                        // ***Opções por Emitente***
                                                        //Se a string estiver TODA EM branco o valor padrão de todas estas opções que serão marcadas como padrão será setada como SIM.
                                  string opcoesSaida,
                                  out Int32 cStat, //Status da resposta da consulta ao webservice (100 - Autorizado; 102 - Sem Autorização SEFAZ; etc.)
                                  out string msgResultado) //Resultado da execução da função
        {

            // A new service object per call.
            Garlerex.Servicos.NFe.GeraPdfDANFE geraPdf = new Garlerex.Servicos.NFe.GeraPdfDANFE();
            return geraPdf.GerarPdfDANFE(arquivoXMLPathOrigem, dadosEmissor, quadroRecibo, quadroFatura, quadroISSQN, DPEC, separadorItem, opcoesSaida,
                                          out cStat, out msgResultado);
        }

        /// <summary>
        /// Builds the CSRT information group XML.
        /// </summary>
        public bool GerarHashCSRT(
                                string CNPJ, //CNPJ do emitente
                                string xContato, //Nome do Contato no Emitente
                                string email, //e-mail para contato do Emitente.(Sera tornado publico)
                                string fone, //Telefone para contato do Emitente (Será tornado público)
                                string IdCSRT, //Identificador do CSRT que está sendo gerado
                                string CSRT, //Conteúdo do token gerado pela SEFAZ da UF do emitente
                                string chaveNFes, //Chave das NFes que deseja “Emitir Postados”
                                out string msgResultado, //Resultado de execução da função
                                out string XMLGrupoInformacao //XML resultado da função
                                )
        {

            // A new service object per call.
            Garlerex.Servicos.NFe.GeraHashCSRT hash = new Garlerex.Servicos.NFe.GeraHashCSRT();
            return hash.GerarHashCSRT(CNPJ, xContato, email, fone, IdCSRT, CSRT, chaveNFes, out msgResultado, out XMLGrupoInformacao);

        }

        /// <summary>
        /// Validates the signature of an XML string and returns the certificate details.
        /// </summary>
        public bool ValidarAssinatura(
                                   string XML, //XML assinado
                                   out string msgResultado, //Mensagem com o resultado da execução da validação. Esta Msg você deve informar para o cliente caso a validação da assinatura falhe.
                                   out string titular, //Nome do Titular do Certificado
                                   out string CNPJ, //CNPJ do titular
                                   out string nroSerie, //Número de Série do Certificado
                                   out string emissor, //Emissor do Certificado
                                   out string inicioValidade, //Data do Início da Validade do Certificado
                                   out string fimValidade, //Data Final da Validade do Certificado
                                   out int cStat //Status da operação (206 - UF não é SU; 826 - Certificado vencido; etc.)
                                   )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.ValidaAssinatura validaAssinatura = new Garlerex.Servicos.NFe.ValidaAssinatura();
            return validaAssinatura.ValidarAssinatura(XML, out msgResultado, out titular, out CNPJ, out nroSerie, out emissor, out inicioValidade, out fimValidade, out cStat);
        }

        /// <summary>
        /// Second e-mail version, with numeric settings and licence checks. tipoCriptografia is 0
        /// for none, 1 for STARTTLS and 2 for SSL/TLS.
        /// </summary>
        public bool EnviarEmailV2(
                                    string emailRemetente, //E-Mail do remetente
                                    string nomeRemetente, //Nome do remetente
                                    string emailsDestinatario, //E-Mails dos destinatários dos e-mails, deve ser informado mais de um email separando os mesmos com ';'
                                    string emailsBCC, //Email em cópia com BCC - Senha Oculta, não será visível para nenhum dos destinatarios alem do remententes
                                    string assunto, //Assunto do e-mail
                                    string mensagem, //Texto do e-mail, pode ser em HTML se chaveHTML for true
                                    string anexo, //Lista de anexos que devem sair no e-mail separando um do outro com ';'
                                                //   *** parâmetros para configurar o Servidor SMTP ***
                                    string smtpCliente, //Endereço do servidor SMTP
                                    int smtpPorta, //Porta do Servidor SMTP
                                    string smtpUsuario, //Usuário para autenticação no servidor SMTP
                                    string smtpSenha, //Senha para autenticação no servidor SMTP
                                                      // FIM parâmetro configuração do Servidor SMTP
                                    int tipoCriptografia, //0=Sem Criptografia,1=STARTTLS,2=SSL/TLS
                                    int HTML, //Informa se o conteúdo do e-mail será em HTML formatado ou False para não formatar
                                    int confirmacao, //Caso defina True será solicitado a confirmação de recebemento do e-mail do(s) destinatario(s)
                                    int timeOut, //Indica em segundos o tempo que a DLL irá aguardar para desistir do envio do e-mail
                                    out int cStat, //Status da resposta da consulta ao webservice (100 - Autorizado; 102 - Sem Autorização SEFAZ; etc)
                                    out string msgResultado, //Resultado da execução da função
                                    string cnpjcpf, //CNPJ ou CPF do emitente
                                    string licenca  //licença para uso do componente
                               )
        {

            // A new service object per call.
            Garlerex.Servicos.NFe.EnviaEmailV2 enviar = new Garlerex.Servicos.NFe.EnviaEmailV2();
            return enviar.EnviarEmailV2(emailRemetente, nomeRemetente, emailsDestinatario, emailsBCC, assunto, mensagem, anexo, smtpCliente, smtpPorta,
                                        smtpUsuario, smtpSenha, tipoCriptografia, HTML, confirmacao, timeOut, out cStat, out msgResultado, cnpjcpf, licenca);
        }

        /// <summary>
        /// Joins the signed NF-e with its protocol into nfeProc. It can consult siglaWS if no
        /// protocol is at hand.
        /// </summary>
        public bool CriarProcNFe(
                               string pathXMLNFeAssinado, //Nome com caminho completo do arquivo que contém o conteúdo do XML assinado da Nota Fiscal                                
                               out string protocolo, //Resultado da execução da função                                
                               out string retCancNFe, //Caso a NF-e ainda não tenha sido autorizado a DLL deverá agir de acordo com o cStat que será explicado mais abaixo                                  
                               out Int32 cStat, //Status da resposta da consulta ao webservice (100 - Autorizado; 102 - Sem Autorização SEFAZ; etc.)                                  
                               string nomeCertificado, //Nome do certificado digital que será utilizado para assinar o XML a ser transmitido para SEFAZ.                                 
                               out string msgResultado, //Resultado da execução da função                                  
                                                        // *** parâmetros para armazenamento do XML autorizado ***
                               out string msgRetGravacao, //Mensagem de erro da gravação do arquivo resultante de todos os dados juntos
                               out int statusGravacao, //Status da gravação do arquivo resultante
                                                       // *** parâmetros para Consulta de situação (Útil caso a NF-e que leu do arquivo xml ainda não tenha sido consultado pelo cliente ***
                               string proxy, string usuario, string senha, //Identificação e senha do usuário com acesso ao proxy                               
                               string pathXMLNFeProcNFe, //Caso este parâmetro seja passado e o arquivo não exista a DLL irá gravar ao final do processo a nfeProc no no diretório especificado neste parâmetro.                             
                               string siglaWS, //Sigla do WS para consulta de autorizado caso não exista a  procNFe (Para salvar o xml completo e autorizado) -  (Para versao 2.0)                               
                               out string retXml) //Retorna o XML completo para manipulação.
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.CriaProcNFe cr = new Garlerex.Servicos.NFe.CriaProcNFe();
            return cr.CriarProcNFe(pathXMLNFeAssinado, out protocolo, out retCancNFe, out cStat, nomeCertificado, out msgResultado,
                                   out msgRetGravacao, out statusGravacao, proxy, usuario, senha, pathXMLNFeProcNFe, siglaWS, out retXml);
        }

        /// <summary>
        /// Validates an XML file against the schema selected by tipoXML. The number of errors is
        /// returned in qtdeErros.
        /// </summary>
        public bool ValidarXML(int tipoXML, string arquivoPath, out string msgResultado, out int cStat, out string errosXML, out int qtdeErros)
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.ValidaXML validaXML = new Garlerex.Servicos.NFe.ValidaXML();
            return validaXML.ValidarXML(tipoXML, arquivoPath, out msgResultado, out cStat, out errosXML, out qtdeErros);
        }

        /// <summary>
        /// GTIN lookup. The product fields are optional in the reply and may come back empty.
        /// </summary>
        public bool ConsultarGTIN(                
                                  string nomeCertificado, //Nome do certificado a ser usado na consulta
                                  string versao, //Versão do WebService
                                  string GTIN, //Informar o EAN/UPC do produto a ser consultado ateção se é TAG GTIN e não cEAN
                                  out string msgDados, //XML de Dados de envio
                                  out string msgRetDadosWs, //XML de retorno do WebService
                                  out int cStat, //Status da Resposta  na consulta do serviço
                                  out string msgRetLiteral, //Mensagem de Retorno ou Erro da Consulta – Literal
                                  out string dhResp, //AAAA-MM-DDTHH:MM:SSTZD
                                  out string xProduto, //Descrição do Produto(opcional)
                                  out string NCM, //NCM do Produto(opcional)
                                  out string CEST, //CEST do Produto(opcional)
                                  out string CEST2, //CEST do Produto(opcional)
                                  out string CEST3, //CEST do Produto(opcional)
                                  string proxy, //Proxy
                                  string usuarioProxy, //Usuario Proxy
                                  string pwProxy, //Senha Proxy
                                  string cdLicenca        )
        {

            // A new service object per call.
            Garlerex.Servicos.NFe.ConsultaGTIN con = new Garlerex.Servicos.NFe.ConsultaGTIN();
            return con.ConsultarGTIN(nomeCertificado, versao, GTIN, out msgDados, out msgRetDadosWs, out cStat, out msgRetLiteral, out dhResp, out xProduto,
                                     out NCM, out CEST, out CEST2, out CEST3, proxy, usuarioProxy, pwProxy, cdLicenca);
        }

        /// <summary>
        /// Reads file version and date information. nomeArq is ref and may be rewritten.
        /// </summary>
        public bool PegarInfoArquivo(ref string nomeArq, out string versaoArq, out string dataArquivo, out string dtUltAlteracao, out string msgResultado)
        {
            // A new service object per call.
            Garlerex.Util.PegaInfoArquivo pgInfoArquivo = new Garlerex.Util.PegaInfoArquivo();
            return pgInfoArquivo.PegarInfoArquivo(ref nomeArq, out versaoArq, out dataArquivo, out dtUltAlteracao, out msgResultado);
        }

        /// <summary>
        /// IENFe send through the XML-by-ref protocol.
        /// </summary>
        public bool EnviarIENFe(ref string XmlvParams)
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.EnviaIENFe ieNFe = new Garlerex.Servicos.NFe.EnviaIENFe();

            return ieNFe.EnviarIENFe(ref XmlvParams);

        }

        /// <summary>
        /// Cancels an IENFe send using its protocol number.
        /// </summary>
        public bool CancelarEnvioIENFe(
                                    string siglaWS, //WS que será consultado
                                    int tpAmb, //Tipo do ambiente do WS
                                    string nmCertificado, //Nome do certificado digital
                                    string versao, //Versão do layout XML que está sendo passado para DLL
                                    out string retMsgDados, //Retorna os dados que foram passado para o WebService
                                    out string retMsgRetWS, //Retorna a mensagem de retorna do WebService
                                    out Int32 cStat, //Status da resposta da consulta ao webservice (100 - Autorizado; 102 - Sem Autorização SEFAZ; etc.)                                 
                                    out string retMsgResultado, //Mensagem de retorno ou erro
                                    string CNPJCPFAutor, //CNPJ/CPF do autor do evento
                                    string chNFe,//Chave da Nf-e
                                    string dhEvento,//Data/hora do evento
                                    Int32 nSeqCancIENFe, //Número sequencial do evento de cancelamento de envio de Ferramenta do ICMS do Estado de Origem
                                    string verAplic, //Versão do aplicativo do SEFAZ que gerou o protocolo do envio do IENFe
                                    string nrProtEventoIE, //Número do Protocolo de Envio do IENFe
                                    out string retNroProtocolo, //Número do protocolo do evento de cancelamento
                                    out string dProtocolo, //Data/Hora do protocolo do evento
                                    string pathArqXMLRetorno, //Caminho e nome do arquivo de gravação do XML do retorno autorizado
                                    out int retStatusGravacao, //Mensagem retorno dentro da DLL ex: Grava arquivo - erro ao gravar o arquivo
                                    out string retMsgRetGravacao, //Status do erro de armazenar o retorno no diretório informado na variável acima.
                                    out string retXMLProtocoloCancelamento, //Caso seja solicitado a DLL retornar o arquivo cancelado será retorno em formato xml 
                                    string proxy, //Proxy
                                    string usuario, //Usuario
                                    string senha, //Senha
                                    string licenca//Licença       
                                  )
        {

            // A new service object per call.
            Garlerex.Servicos.NFe.CancelaEnvioIENFe ce = new Garlerex.Servicos.NFe.CancelaEnvioIENFe();
            return ce.CancelarEnvioIENFe(siglaWS, tpAmb, nmCertificado, versao, out retMsgDados, out retMsgRetWS, out cStat, out retMsgResultado,
                                              CNPJCPFAutor, chNFe, dhEvento, nSeqCancIENFe, verAplic, nrProtEventoIE, out retNroProtocolo, out dProtocolo,
                                             pathArqXMLRetorno, out retStatusGravacao, out retMsgRetGravacao, out retXMLProtocoloCancelamento,
                                             proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// ECONF event send. nSeqECONF counts ECONF events for the same NF-e.
        /// </summary>
        public bool EnviarECONF(
                                string siglaWS, //WS que será consultado
                                int tpAmb, //Tipo do ambiente do WS
                                string nmCertificado, //Nome do certificado digital
                                string versao, //Versão do layout XML que está sendo passado para DLL
                                out string retMsgDados, //XML de dados que foi passado para WS
                                out string retMsgRetWS, //XML de retorno do WS  
                                out Int32 cStat, //Status da resposta da consulta ao webservice (100 - Autorizado; 102 - Sem Autorização SEFAZ; etc.)
                                out string retMsgResultado, //Mensagem de retorno ou erro                                
                                string chNFe, //Chave NFe
                                string detPag, //Informações de Pagamento (Forma e valor)
                                string dhEvento, //Data e hora do evento ex. 2019-06-24T14:07:11-03:00
                                Int32 nSeqECONF, //Número sequencial do evento de ECONF para a mesma NF-e
                                string verAplic, //Versão do aplicativo da UF que registrou o Evento
                                out string nProtocolo, //Número do protocolo do evento registrado de uso da ferramenta de ICMS
                                out string dProtocolo, //Data e hora do protocolo do evento de uso da ferramenta de ICMS
                                string pathArqXMLRetorno, //Caminho e nome do arquivo de gravação do XML do retorno autorizado
                                out int cStatGravacao, //Status da gravação do XML do retorno autorizado
                                out string retMsgRetGravacao, //Mensagem de gravação do XML de retorno de autorizado
                                out string retXML, //Caso seja solicitado a DLL retornar o arquivo autorizado será retorno em formato xml 
                                string proxy, //Proxy 
                                string usuario, //Usuario
                                string senha, //Senha
                                string licenca //Licença
                                )
        {

            // A new service object per call.
            Garlerex.Servicos.NFe.EnviaECONFNFe ecf = new Garlerex.Servicos.NFe.EnviaECONFNFe();
            return ecf.EnviarECONFNFe(siglaWS, tpAmb, nmCertificado, versao, out retMsgDados, out retMsgRetWS, out cStat, out retMsgResultado,
                                        chNFe, detPag, dhEvento, nSeqECONF, verAplic, out nProtocolo, out dProtocolo, pathArqXMLRetorno, out cStatGravacao,
                                        out retMsgRetGravacao, out retXML, proxy, usuario, senha, licenca);
        }


        /// <summary>
        /// Cancels an ECONF event by its protocol.
        /// </summary>
        public bool CancelarECONFNFe(string siglaWS, //WS que será consultado
                                    int tpAmb, //Tipo do ambiente do WS
                                    string nmCertificado, //Nome do certificado digital
                                    string versao, //Versão do layout XML que está sendo passado para DLL
                                    out string retMsgDados, //XML de dados que foi passado para WS
                                    out string retMsgRetWS,  //XML de retorno do WS  
                                    out Int32 cStat, //Status da resposta da consulta ao webservice (100 - Autorizado; 102 - Sem Autorização SEFAZ; etc.)                                           
                                    out string retMsgResultado, //Mensagem de retorno ou erro        
                                    string chNFe, //Chave da NFe
                                    string nProtECONF, //Protocolo do evento ECONF.
                                    string dhEvento, //Data/hora do evento
                                    Int32 nSeqCancelaECONF, //Sequencia do evento de cancelamento
                                    string verAplic, //Versão do aplicativo da UF que registrou o Evento
                                    out string nProtocolo, //Número do protocolo do evento registrado de uso da ferramenta de ICMS
                                    out string dProtocolo, //Data e hora do protocolo do evento de uso da ferramenta de ICMS                                     
                                    string pathArqXMLRetorno, //Caminho e nome do arquivo de gravação do XML do retorno autorizado
                                    out int cStatGravacao, //Status da gravação do XML de retorno autorizado
                                    out string retMsgRetGravacao, //Mensagem de retorno da gravação do XML de retorno do autorizado
                                    out string retXML, //Caso seja solicitado a DLL retornar o arquivo autorizado será retorno em formato xml 
                                    string proxy, //Proxy 
                                    string usuario, //Usuario
                                    string senha, //Senha
                                    string licenca //Licença
                                    )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.CancelaECONFNFe canc = new Garlerex.Servicos.NFe.CancelaECONFNFe();
            return canc.CancelarECONFNFe(siglaWS, tpAmb, nmCertificado, versao, out retMsgDados, out retMsgRetWS,
                                              out cStat, out retMsgResultado, chNFe, nProtECONF, dhEvento, nSeqCancelaECONF,
                                              verAplic, out nProtocolo, out dProtocolo, pathArqXMLRetorno, out cStatGravacao,
                                              out retMsgRetGravacao, out retXML, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// IBPT tax burden lookup. nTentativa limits the retries, and valor uses a dot as the
        /// decimal separator.
        /// </summary>
        public bool BuscarCargaTributariaIBPTProduto(
                                        string token, //Token do IBPT
                                        string CNPJ, //Informar o CNPJ da empresa que está solicitando a pesquisa da carga tributária
                                        string Ncm, //Informar o código NCM
                                        string uf, //Estado que usaráuma alíquota diferenciada
                                        string codExcecaoNCM, //Código de exceção do NCM, válido quando usado exceções conforme Notas Técnicas publicadas
                                        string descricao, //Descrição do Produto (Obrigatório)
                                        string unidade, //Unidade do Produto (Obrigatório)
                                        string valor, //Valor do Produto (Obrigatório) Ponto(.) separador de decimais
                                        string gtin, //Neste campo você deverá informar o código GTIN válido para uso no Brasil conforme padrão GS1
                                        string licenca, //Informar a licença EST para uso com sucesso desta DLL
                                        out string retXml, //Retorna o XML de resposta provindo do site do IBPT
                                        out Int32 cStat, //Variável para identificar a situação da operação – Eis os valores possíveis: 0 – Operação concluída e retorno encontrado. 103 – Operação concluída - Solicitação realizada, processando retorno/lançamento das alíquotas está sendo preparado. 104 – Operação concluída – Processo de retorno de Alíquota aguardando validação. 105 – Operação concluídas – Processo de retorno de Alíquotas não validado. Para em caso de dúvidas ligar para o número da licença. 205 – Operação concluída – Processo de retorno de Alíquotas não lançado. 500 – Erro interno do servidor. Favor entrar em contato com a IBPT.
                                        out string msgResultado, //Mensagem de retorno da operação resultado desta DLL
                                        int nTentativa) //Informe o número de tentativas que você deseja que DLL tente buscar no site da IBPT. Após ser efetivado o número de tentativas e não concluído a solicitação a DLL irá retorna cStat de concluído sem o conteúdo do XML retornado pelo site IBPT.
        {

            // The service is built with the argument 1. Its meaning is defined by that class.
            Garlerex.Servicos.NFe.BuscarCargaTributariaIBPTProduto TraIBPT = new Garlerex.Servicos.NFe.BuscarCargaTributariaIBPTProduto(1);
            // Results, including retries, are handled by ConsultaCargaTributaria.
            return  TraIBPT.ConsultaCargaTributaria(token, CNPJ, Ncm, uf, codExcecaoNCM, descricao, unidade, valor, gtin, licenca,
                                                         out retXml, out cStat, out msgResultado, nTentativa);
        }
        #endregion

        /// <summary>
        /// CNPJ data lookup, licensed under the NFeLibrary product. This member sits outside the
        /// INFeDLL region.
        /// </summary>
        public Boolean NFeConsultarDadosCNPJ(
                                        string CNPJ, //CNPJ que deseja Consultar os dados
                                        out string dadosEmpresa, //XML com os dados da empresa
                                        out string msgErro, //Retorno da consulta - quando erro ou sucesso
                                        out Int32 codRetorno, //0 em caso de Sucesso ou numero do erro da Receita;-1 em caso de CNPJ não encontrado; 500 em caso de problemas não mapeados; 888 CNPJ não tem situação cadastral regular; 999 Erro não mapeado;                                    
                                        string token, //Token liberado para uso da função com consulta da receita federal                                
                                        string CNPJLicenciado, //CNPJ Licenciado no servidor
                                        string chLicenca //Chave de licença
                                        )
        {
            // A new service object per call. The product is fixed here, not taken from the caller.
            ConsultaDadosCNPJ consulta = new ConsultaDadosCNPJ();
            return consulta.ConsultarDadosCNPJ(CNPJ, out dadosEmpresa, out msgErro, out codRetorno,
                                                        token, CNPJLicenciado, chLicenca, ValidaLicenca.Produto.NFeLibrary);
        }

        /// <summary>
        /// Payment information event. Several parameters are fixed per their notes: tpAutor 1,
        /// cOrgaoAutor 91 and nSeqEvento 1.
        /// </summary>
        public string NFeInformarPagtoEv(
                                            string siglaWS, //WS que será consultado
                                            int tpAmb, //Tipo do ambiente do WS
                                            string nomeCertificado, //Nome do certificado digital
                                            string versao, //Versão do layout XML que está sendo passado para DLL
                                            int tpAutor, //1 - empresa emitente; 2 - empresa destinatária  FIXO 1
                                            string CNPJCPFAutor, //CNPJ da empresa autora do evento ou CPF de PF
                                            string cOrgaoAutor, //Código do Órgão Autor do evento (Estado) (91 – Ambiente Nacional) FIXO 91
                                           string chaveNFe, //Chave da NF-e
                                           string dhEvento, //Data e Hora do Evento
                                           int nSeqEvento, //Número sequencial do evento – FIXO 1
                                           string verAplic, //Versão da aplicação que registrou o Evento Pagto FIXO 1.00.00
                                           string pathXMLRetEvento, //Caminho e nome da gravação do arquivo de retorno do evento
                                           out string msgResulGravacao, //Resultado da gravação do arquivo que chegou retornado pela SEFAZ
                                           out int cStatGravacao, //Status da função que executa a gravação
                                           out string nProt, //String para tratar possível retorno
                                           out string dProt, //String para tratar possível retorno
                                           out string msgDados, //Pagto de dados configurado em string para enviar par WebService
                                           out string msgRetWS, //Enviar para o webservice
                                           out int cStat, //Status da resposta
                                           out string msgResult, //Resultado da execução do evento
                                           string proxy, //Proxy 
                                           string usuario, //Usuario
                                           string senha, //Senha
                                           string licenca //Licença
                                     )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeInformaPagtoEv inf = new Garlerex.Servicos.NFe.NFeInformaPagtoEv();
            return inf.NFeInformarPagtoEv(siglaWS, tpAmb, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento,
                                          verAplic, pathXMLRetEvento, out msgResulGravacao, out cStatGravacao, out nProt, out dProt, out msgDados, out msgRetWS,
                                          out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Presumed credit appropriation event. tpAmbcStatGravacao is ref: it carries the
        /// environment in and a save status out.
        /// </summary>
        public string NFeSolicitarApropCredPresumidoEv(
                                         string siglaWS, //WS que será consultado
                                         ref int tpAmbcStatGravacao, //Tipo do ambiente do WS
                                         string nomeCertificado, //Nome do certificado digital
                                         string versao, //Versão do layout XML que está sendo passado para DLL
                                         int tpAutor, //1 - empresa emitente; 2 - empresa destinatária
                                         string CNPJCPFAutor, //CNPJ da empresa autora do evento ou CPF de PF (Pessoa Física) que é conciliador financeiro ou administradora de cartão de crédito/débito 
                                         string cOrgaoAutor, //Código do Órgão Autor do evento (Estado) (91 – Ambiente Nacional)
                                        string chaveNFe, //Chave da NF-e
                                        string dhEvento, //Data e Hora do Evento
                                        int nSeqEvento, //Número sequencial do evento – 1, 2  Na prorrogação 
                                        string verAplic, //Versão da aplicação que registrou o Evento Cancelado
                                        string gCredPres, //Estrutura que contém informações do grupo gCredPres para substituir item a item na NF-e registrado no evento original (Manifestação do Destinatario)
                                        string pathXMLRetEvento, //Caminho e nome da gravação do arquivo de retorno do evento
                                        out string msgResulGravacao, //Resultado da gravação do arquivo que chegou retornado pela SEFAZ
                                        out string nProt, //String para tratar possível retorno
                                        out string  dProt, //String para tratar possível retorno
                                        out string  msgDados, //Cancelamento de dados configurado em string para enviar par WebService
                                        out string msgRetWS, //Enviar para o webservice
                                        out int cStat, //Status da resposta
                                        out string msgResult, //Resultado da execução do evento
                                        string proxy, //Proxy 
                                        string usuario, //Usuario
                                        string senha, //Senha
                                        string licenca //Licença /Senha
            )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeSolicitaApropCredPresumidoEv canc = new Garlerex.Servicos.NFe.NFeSolicitaApropCredPresumidoEv();
            return canc.NFeSolicitarApropCredPresumidoEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor,
                                                         chaveNFe, dhEvento, nSeqEvento, verAplic, gCredPres, pathXMLRetEvento, out msgResulGravacao,
                                                         out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult,proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Builds one gCredPres item, which the caller joins into the gCredPres argument of the
        /// event above.
        /// </summary>
        public String NFeGerargCredPres(
                                 int nItem,
                                 double vBC,
                                 string cCredPresgIBS,
                                 double pCredPresIBS,
                                 double vCredPresIBS,
                                 string cCredPresgCBS,
                                 double pCredPresCBS,
                                 double vCredPresCBS               
                               )
        {
            // A separate instance from the event call, so only the returned text links them.
            Garlerex.Servicos.NFe.NFeSolicitaApropCredPresumidoEv canc = new Garlerex.Servicos.NFe.NFeSolicitaApropCredPresumidoEv();
            return canc.NFeGerargCredPres(nItem, vBC, cCredPresgIBS, pCredPresIBS, vCredPresIBS, cCredPresgCBS, pCredPresCBS, vCredPresCBS);
        }

        /// <summary>
        /// Personal consumption event. It shares the ref environment and status parameter pattern.
        /// </summary>
        public String NFeDestinarConsumoPessoalEv(
                                        string siglaWS, //WS que será consultado
                                        ref int tpAmbcStatGravacao, //Tipo do ambiente do WS
                                        string nomeCertificado, //Nome do certificado digital
                                        string versao, //Versão do layout XML que está sendo passado para DLL
                                        int tpAutor, //1 - empresa emitente; 2 - empresa destinatária
                                        string CNPJCPFAutor, //CNPJ da empresa autora do evento ou CPF de PF (Pessoa Física) que é conciliador financeiro ou administradora de cartão de crédito/débito 
                                        string cOrgaoAutor, //Código do Órgão Autor do evento (Estado) (91 – Ambiente Nacional)
                                       string chaveNFe, //Chave da NF-e
                                       string dhEvento, //Data e Hora do Evento
                                       int nSeqEvento, //Número sequencial do evento – 1, 2  Na prorrogação 
                                       string verAplic, //Versão da aplicação que registrou o Evento Cancelado
                                       string gConsumo, //Estrutura que contém informações do grupo gConsumo para substituir item a item na NF-e registrado no evento original (Manifestação do Destinatario)
                                       string pathXMLRetEvento, //Caminho e nome da gravação do arquivo de retorno do evento
                                       out string msgResulGravacao, //Resultado da gravação do arquivo que chegou retornado pela SEFAZ
                                       out string nProt, //String para tratar possível retorno
                                       out string dProt, //String para tratar possível retorno
                                       out string msgDados, //Cancelamento de dados configurado em string para enviar par WebService
                                       out string msgRetWS, //Enviar para o webservice
                                       out int cStat, //Status da resposta
                                       out string msgResult, //Resultado da execução do evento
                                       string proxy, //Proxy 
                                       string usuario, //Usuario
                                       string senha, //Senha
                                       string licenca //Licença /Senha
                                       )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeDestinaConsumoPessoalEv canc = new Garlerex.Servicos.NFe.NFeDestinaConsumoPessoalEv();
            return canc.NFeDestinarConsumoPessoalEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor,
                                                    chaveNFe, dhEvento, nSeqEvento, verAplic, gConsumo, pathXMLRetEvento, out msgResulGravacao,
                                                    out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult,proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Builds one gConsumo item for the event above.
        /// </summary>
        public String NFeGerargConsumo(
                                        int nItem,
                                        double vIBS,
                                        double vCBS,
                                        double qConsumo,
                                        string uConsumo,
                                        string refNF,
                                        int nItemRefNFe
            )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeDestinaConsumoPessoalEv canc = new Garlerex.Servicos.NFe.NFeDestinaConsumoPessoalEv();
            return canc.NFeGerargConsumo(nItem, vIBS, vCBS, qConsumo, uConsumo, refNF, nItemRefNFe);
        }

        /// <summary>
        /// Loss, theft or perishing event for FOB.
        /// </summary>
        public String NFeInfPerecimentoPerdaRouboFurtoFOBEv(
                                string siglaWS, //WS que será consultado
                                ref int tpAmbcStatGravacao, //Tipo do ambiente do WS
                                string nomeCertificado, //Nome do certificado digital
                                string versao, //Versão do layout XML que está sendo passado para DLL
                                int tpAutor, //1 - empresa emitente; 2 - empresa destinatária 
                                string CNPJCPFAutor, //CNPJ da empresa autora do evento ou CPF de PF (Pessoa Física) 
                                string cOrgaoAutor, //Código do Órgão Autor do evento (Estado) (91 – Ambiente Nacional)
                                string chaveNFe, //Chave da NF-e
                                string dhEvento, //Data e Hora do Evento
                                int nSeqEvento, //Número sequencial do evento – 1, 2  Na prorrogação 
                                string verAplic, //Versão da aplicação que registrou o evento
                                string gPerecimento,
                                string pathXMLRetEvento, //Caminho e nome da gravação do arquivo de retorno do evento
                                out string msgResulGravacao, //Resultado da gravação do arquivo que chegou retornado pela SEFAZ
                                out string nProt, //String para tratar possível retorno
                                out string dProt, //String para tratar possível retorno
                                out string msgDados, //Cancelamento de dados configurado em string para enviar par WebService
                                out string msgRetWS, //Enviar para o webservice
                                out int cStat, //Status da resposta
                                out string msgResult, //Resultado da execução do evento
                                string proxy, //Proxy 
                                string usuario, //Usuario
                                string senha, //Senha
                                string licenca //Licença 
                                )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeInfPerecimentoPerdaRouboFurtoFOB_Ev canc = new Garlerex.Servicos.NFe.NFeInfPerecimentoPerdaRouboFurtoFOB_Ev();
            return canc.NFeInfPerecimentoPerdaRouboFurtoFOBEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor,
                                                    chaveNFe, dhEvento, nSeqEvento, verAplic, gPerecimento, pathXMLRetEvento, out msgResulGravacao,
                                                    out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Builds one gPerecimento item for the FOB event.
        /// </summary>
        public String NFeGerargPerecimentoFOB(
                                    int nItem,
                                    double vIBS,
                                    double vCBS,
                                    double qPerecimento,
                                    string uPerecimento
            )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeInfPerecimentoPerdaRouboFurtoFOB_Ev canc = new Garlerex.Servicos.NFe.NFeInfPerecimentoPerdaRouboFurtoFOB_Ev();
            return canc.NFeGerargPerecimentoFOB(nItem, vIBS, vCBS, qPerecimento, uPerecimento);
        }

        /// <summary>
        /// Loss, theft or perishing event for CIF. Its item builder takes extra vIBS and vCBS
        /// values.
        /// </summary>
        public String NFeInfPerecimentoPerdaRouboFurtoCIFEv(
                                string siglaWS, //WS que será consultado
                                ref int tpAmbcStatGravacao, //Tipo do ambiente do WS
                                string nomeCertificado, //Nome do certificado digital
                                string versao, //Versão do layout XML que está sendo passado para DLL
                                int tpAutor, //1 - empresa emitente; 2 - empresa destinatária 
                                string CNPJCPFAutor, //CNPJ da empresa autora do evento ou CPF de PF (Pessoa Física) que é conciliador financeiro ou administradora de cartão de crédito/débito 
                                string cOrgaoAutor, //Código do Órgão Autor do evento (Estado) (91 – Ambiente Nacional)
                               string chaveNFe, //Chave da NF-e
                               string dhEvento, //Data e Hora do Evento
                               int nSeqEvento, //Número sequencial do evento – 1, 2  Na prorrogação 
                               string verAplic, //Versão da aplicação que registrou o Evento Cancelado
                               string gPerecimento,
                               string pathXMLRetEvento, //Caminho e nome da gravação do arquivo de retorno do evento
                               out string msgResulGravacao, //Resultado da gravação do arquivo que chegou retornado pela SEFAZ
                               out string nProt, //String para tratar possível retorno
                               out string dProt, //String para tratar possível retorno
                               out string msgDados, //Cancelamento de dados configurado em string para enviar par WebService
                               out string msgRetWS, //Enviar para o webservice
                               out int cStat, //Status da resposta
                               out string msgResult, //Resultado da execução do evento
                               string proxy, //Proxy 
                               string usuario, //Usuario
                               string senha, //Senha
                               string licenca //Licença /Senha
                               )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeInfPerecimentoPerdaRouboFurtoCIF_Ev canc = new Garlerex.Servicos.NFe.NFeInfPerecimentoPerdaRouboFurtoCIF_Ev();
            return canc.NFeInfPerecimentoPerdaRouboFurtoCIFEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor, 
                                                    chaveNFe, dhEvento, nSeqEvento, verAplic, gPerecimento, pathXMLRetEvento, out msgResulGravacao, 
                                                    out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Builds one gPerecimento item for the CIF event, with both group and item tax values.
        /// </summary>
        public String NFeGerargPerecimentoCIF(
                                        int nItem,
                                        double vIBSgPerecimento,
                                        double vCBSgPerecimento,
                                        double qPerecimento,
                                        string uPerecimento,
                                        double vIBS,
                                        double vCBS
            )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeInfPerecimentoPerdaRouboFurtoCIF_Ev canc = new Garlerex.Servicos.NFe.NFeInfPerecimentoPerdaRouboFurtoCIF_Ev();
            return canc.NFeGerargPerecimentoCIF(nItem, vIBSgPerecimento, vCBSgPerecimento, qPerecimento, uPerecimento, vIBS, vCBS);
        }

        /// <summary>
        /// Debit acceptance event. indAceitacao is "1" to accept and "2" to refuse.
        /// </summary>
        public String NFeAceitarDebitoEv(
                                string siglaWS, //WS que será consultado
                                ref int tpAmbcStatGravacao, //Tipo do ambiente do WS
                                         string nomeCertificado, //Nome do certificado digital
                                         string versao, //Versão do layout XML que está sendo passado para DLL
                                         int tpAutor, //1 - empresa emitente; 2 - empresa destinatária  
                                         string CNPJCPFAutor, //CNPJ da empresa autora do evento ou CPF de PF
                                         string cOrgaoAutor, //Código do Órgão Autor do evento (Estado) (91 – Ambiente Nacional)
                                        string chaveNFe, //Chave da NF-e
                                        string dhEvento, //Data e Hora do Evento
                                        int nSeqEvento, //Número sequencial do evento – FIXO 1
                                        string verAplic, //Versão da aplicação que registrou o Evento de Insucesso na Entrega – FIXO 1.00.00
                                        string indAceitacao, //Indicador de Aceitacao(1 - Aceita o débito; 2 - Não aceita o débito)
                                        string pathXMLRetEvento, //Caminho e nome da gravação do arquivo de retorno do evento
                                        out string msgResulGravacao, //Resultado da gravação do arquivo que chegou retornado pela SEFAZ
                                        out string nProt, //String para tratar possível retorno
                                        out string dProt, //String para tratar possível retorno
                                        out string msgDados, //Cancelamento de dados configurado em string para enviar par WebService
                                        out string msgRetWS, //Enviar para o webservice
                                        out int cStat, //Status da resposta
                                        out string msgResult, //Resultado da execução do evento
                                        string proxy, //Proxy 
                                        string usuario, //Usuario
                                        string senha, //Senha
                                        string licenca //Licença
            )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeAceitaDebitoEv canc = new Garlerex.Servicos.NFe.NFeAceitaDebitoEv();
            return canc.NFeAceitarDebitoEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor,
                                                    chaveNFe, dhEvento, nSeqEvento, verAplic, indAceitacao, pathXMLRetEvento, out msgResulGravacao,
                                                    out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Item immobilisation event.
        /// </summary>
        public String NFeImobilizarItemEv(
                                        string siglaWS, //WS que será consultado
                                        ref int tpAmbcStatGravacao, //Tipo do ambiente do WS
                                        string nomeCertificado, //Nome do certificado digital
                                        string versao, //Versão do layout XML que está sendo passado para DLL
                                        int tpAutor, //1 - empresa emitente; 2 - empresa destinatária 
                                        string CNPJCPFAutor, //CNPJ da empresa autora do evento ou CPF de PF (Pessoa Física) que é conciliador financeiro ou administradora de cartão de crédito/débito 
                                        string cOrgaoAutor, //Código do Órgão Autor do evento (Estado) (91 – Ambiente Nacional)
                                       string chaveNFe, //Chave da NF-e
                                       string dhEvento, //Data e Hora do Evento
                                       int nSeqEvento, //Número sequencial do evento – 1, 2  Na prorrogação 
                                       string verAplic, //Versão da aplicação que registrou o Evento Cancelado
                                       string gImobilizacao,
                                       string pathXMLRetEvento, //Caminho e nome da gravação do arquivo de retorno do evento
                                        out string msgResulGravacao, //Resultado da gravação do arquivo que chegou retornado pela SEFAZ
                                        out string nProt, //String para tratar possível retorno
                                        out string dProt, //String para tratar possível retorno
                                        out string msgDados, //Cancelamento de dados configurado em string para enviar par WebService
                                        out string msgRetWS, //Enviar para o webservice
                                        out int cStat, //Status da resposta
                                        out string msgResult, //Resultado da execução do evento
                                        string proxy, //Proxy 
                                        string usuario, //Usuario
                                        string senha, //Senha
                                        string licenca //Licença
                                       )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeImobilizaItemEv canc = new Garlerex.Servicos.NFe.NFeImobilizaItemEv();
            return canc.NFeImobilizarItemEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor,
                                                    chaveNFe, dhEvento, nSeqEvento, verAplic, gImobilizacao, pathXMLRetEvento, out msgResulGravacao,
                                                    out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Builds one gImobilizacao item.
        /// </summary>
        public String NFeGerargImobilizacao(
                                            int nItem,
                                            double vIBS,
                                            double vCBS,
                                            double qImobilizado,
                                            string uImobilizado
                                           )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeImobilizaItemEv canc = new Garlerex.Servicos.NFe.NFeImobilizaItemEv();
            return canc.NFeGerargImobilizacao(nItem, vIBS, vCBS, qImobilizado, uImobilizado);
        }

        /// <summary>
        /// Fuel credit appropriation event. The public name and the service method name are spelled
        /// differently.
        /// </summary>
        public String NFeSolicitarApropCredCombivelEv(
                                string siglaWS, //WS que será consultado
                                ref int tpAmbcStatGravacao, //Tipo do ambiente do WS
                                string nomeCertificado, //Nome do certificado digital
                                string versao, //Versão do layout XML que está sendo passado para DLL
                                int tpAutor, //1 - empresa emitente; 2 - empresa destinatária 
                                string CNPJCPFAutor, //CNPJ da empresa autora do evento ou CPF de PF (Pessoa Física) que é conciliador financeiro ou administradora de cartão de crédito/débito 
                                string cOrgaoAutor, //Código do Órgão Autor do evento (Estado) (91 – Ambiente Nacional)
                               string chaveNFe, //Chave da NF-e
                               string dhEvento, //Data e Hora do Evento
                               int nSeqEvento, //Número sequencial do evento – 1, 2  Na prorrogação 
                               string verAplic, //Versão da aplicação que registrou o Evento Cancelado
                               string gConsumoComb,
                               string pathXMLRetEvento, //Caminho e nome da gravação do arquivo de retorno do evento
                               out string msgResulGravacao, //Resultado da gravação do arquivo que chegou retornado pela SEFAZ
                               out string nProt, //String para tratar possível retorno
                               out string dProt, //String para tratar possível retorno
                               out string msgDados, //Cancelamento de dados configurado em string para enviar par WebService
                               out string msgRetWS, //Enviar para o webservice
                               out int cStat, //Status da resposta
                               out string msgResult, //Resultado da execução do evento
                               string proxy, //Proxy 
                               string usuario, //Usuario
                               string senha, //Senha
                               string licenca //Licença 
                               )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeSolicitaApropCredCombustivelEv canc = new Garlerex.Servicos.NFe.NFeSolicitaApropCredCombustivelEv();
            return canc.NFeSolicitarApropCredCombustivelEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor,
                                                    chaveNFe, dhEvento, nSeqEvento, verAplic, gConsumoComb, pathXMLRetEvento, out msgResulGravacao,
                                                    out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Builds one gConsumoComb item.
        /// </summary>
        public String NFeGerargConsumoComb(
                                        int nItem,
                                        double vIBS,
                                        double vCBS,
                                        double qComb,
                                        string uComb
            )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeSolicitaApropCredCombustivelEv canc = new Garlerex.Servicos.NFe.NFeSolicitaApropCredCombustivelEv();
            return canc.NFeGerargConsumoComb(nItem, vIBS, vCBS, qComb, uComb);
        }

        /// <summary>
        /// Acquirer goods and services credit appropriation event.
        /// </summary>
        public String NFeSolicitarApropCredBensServAdquirenteEv(
                                       string siglaWS, //WS que será consultado
                                       ref int tpAmbcStatGravacao, //Tipo do ambiente do WS
                                       string nomeCertificado, //Nome do certificado digital
                                       string versao, //Versão do layout XML que está sendo passado para DLL
                                       int tpAutor, //1 - empresa emitente; 2 - empresa destinatária 
                                       string CNPJCPFAutor, //CNPJ da empresa autora do evento ou CPF de PF (Pessoa Física) que é conciliador financeiro ou administradora de cartão de crédito/débito 
                                       string cOrgaoAutor, //Código do Órgão Autor do evento (Estado) (91 – Ambiente Nacional)
                                      string chaveNFe, //Chave da NF-e
                                      string dhEvento, //Data e Hora do Evento
                                       int nSeqEvento, //Número sequencial do evento – 1, 2  Na prorrogação 
                                       string verAplic, //Versão da aplicação que registrou o Evento Cancelado
                                       string gCredito,
                                       string pathXMLRetEvento, //Caminho e nome da gravação do arquivo de retorno do evento
                                       out string msgResulGravacao, //Resultado da gravação do arquivo que chegou retornado pela SEFAZ
                                       out string nProt, //String para tratar possível retorno
                                       out string dProt, //String para tratar possível retorno
                                       out string msgDados, //Cancelamento de dados configurado em string para enviar par WebService
                                       out string msgRetWS, //Enviar para o webservice
                                       out int cStat, //Status da resposta
                                       out string msgResult, //Resultado da execução do evento
                                       string proxy, //Proxy 
                                       string usuario, //Usuario
                                       string senha, //Senha
                                       string licenca //Licença 
                                      )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeSolicitaApropCredBensServAdquirenteEv canc = new Garlerex.Servicos.NFe.NFeSolicitaApropCredBensServAdquirenteEv();
            return canc.NFeSolicitarApropCredBensServAdquirenteEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor,
                                                                  chaveNFe, dhEvento, nSeqEvento, verAplic, gCredito, pathXMLRetEvento, out msgResulGravacao,
                                                                  out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Builds one gCredito item from the IBS and CBS credit values.
        /// </summary>
        public String NFeGerargCredito(
                                        int nItem,
                                        double vCredIBS,
                                        double vCredCBS
                                        )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeSolicitaApropCredBensServAdquirenteEv canc = new Garlerex.Servicos.NFe.NFeSolicitaApropCredBensServAdquirenteEv();
            return canc.NFeGerargCredito(nItem, vCredIBS, vCredCBS);
        }

        /// <summary>
        /// IBS credit transfer manifest event, driven by indAceitacao.
        /// </summary>
        public String NFeManifestarPedTransCredIBSEv(
                                       string siglaWS, //WS que será consultado
                                       ref int tpAmbcStatGravacao, //Tipo do ambiente do WS
                                       string nomeCertificado, //Nome do certificado digital
                                       string versao, //Versão do layout XML que está sendo passado para DLL
                                       int tpAutor, //1 - empresa emitente; 2 - empresa destinatária 
                                       string CNPJCPFAutor, //CNPJ da empresa autora do evento ou CPF de PF (Pessoa Física) que é conciliador financeiro ou administradora de cartão de crédito/débito 
                                       string cOrgaoAutor, //Código do Órgão Autor do evento (Estado) (91 – Ambiente Nacional)
                                      string chaveNFe, //Chave da NF-e
                                      string dhEvento, //Data e Hora do Evento
                                       int nSeqEvento, //Número sequencial do evento – 1, 2  Na prorrogação 
                                       string verAplic, //Versão da aplicação que registrou o Evento Cancelado
                                       string indAceitacao, 
                                       string pathXMLRetEvento, //Caminho e nome da gravação do arquivo de retorno do evento
                                       out string msgResultGravacao, //Resultado da gravação do arquivo que chegou retornado pela SEFAZ
                                       out string nProt, //String para tratar possível retorno
                                       out string dProt, //String para tratar possível retorno
                                       out string msgDados, //Cancelamento de dados configurado em string para enviar par WebService
                                       out string msgRetWS, //Enviar para o webservice
                                       out int cStat, //Status da resposta
                                       out string msgResult, //Resultado da execução do evento
                                       string proxy, //Proxy 
                                       string usuario, //Usuario
                                       string senha, //Senha
                                       string licenca //Licença 
                                      )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeManifestaPedTransCredIBSEv canc = new Garlerex.Servicos.NFe.NFeManifestaPedTransCredIBSEv();
            return canc.NFeManifestarPedTransCredIBSEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor,
                                                       chaveNFe, dhEvento, nSeqEvento, verAplic, indAceitacao, pathXMLRetEvento, out msgResultGravacao,
                                                       out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// CBS credit transfer manifest event, the CBS counterpart of the IBS method above.
        /// </summary>
        public String NFeManifestarPedTransCredCBSEv(
                                       string siglaWS, //WS que será consultado
                                       ref int tpAmbcStatGravacao, //Tipo do ambiente do WS
                                       string nomeCertificado, //Nome do certificado digital
                                       string versao, //Versão do layout XML que está sendo passado para DLL
                                       int tpAutor, //1 - empresa emitente; 2 - empresa destinatária 
                                       string CNPJCPFAutor, //CNPJ da empresa autora do evento ou CPF de PF (Pessoa Física) que é conciliador financeiro ou administradora de cartão de crédito/débito 
                                       string cOrgaoAutor, //Código do Órgão Autor do evento (Estado) (91 – Ambiente Nacional)
                                      string chaveNFe, //Chave da NF-e
                                      string dhEvento, //Data e Hora do Evento
                                       int nSeqEvento, //Número sequencial do evento – 1, 2  Na prorrogação 
                                       string verAplic, //Versão da aplicação que registrou o Evento Cancelado
                                       string indAceitacao, 
                                       string pathXMLRetEvento, //Caminho e nome da gravação do arquivo de retorno do evento
                                       out string msgResultGravacao, //Resultado da gravação do arquivo que chegou retornado pela SEFAZ
                                       out string nProt, //String para tratar possível retorno
                                       out string dProt, //String para tratar possível retorno
                                       out string msgDados, //Cancelamento de dados configurado em string para enviar par WebService
                                       out string msgRetWS, //Enviar para o webservice
                                       out int cStat, //Status da resposta
                                       out string msgResult, //Resultado da execução do evento
                                       string proxy, //Proxy 
                                       string usuario, //Usuario
                                       string senha, //Senha
                                       string licenca //Licença 
                                      )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeManifestaPedTransCredCBSEv canc = new Garlerex.Servicos.NFe.NFeManifestaPedTransCredCBSEv();
            return canc.NFeManifestarPedTransCredCBSEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor,
                                                       chaveNFe, dhEvento, nSeqEvento, verAplic, indAceitacao, pathXMLRetEvento, out msgResultGravacao,
                                                       out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Event reporting that advance-paid goods were not supplied.
        /// </summary>
        public String NFeInformarNaoOcorrFornecPgtoAntecipadoEv(
                                       string siglaWS, //WS que será consultado
                                       ref int tpAmbcStatGravacao, //Tipo do ambiente do WS
                                       string nomeCertificado, //Nome do certificado digital
                                       string versao, //Versão do layout XML que está sendo passado para DLL
                                       int tpAutor, //1 - empresa emitente; 2 - empresa destinatária 
                                       string CNPJCPFAutor, //CNPJ da empresa autora do evento ou CPF de PF (Pessoa Física) que é conciliador financeiro ou administradora de cartão de crédito/débito 
                                       string cOrgaoAutor, //Código do Órgão Autor do evento (Estado) (91 – Ambiente Nacional)
                                      string chaveNFe, //Chave da NF-e
                                      string dhEvento, //Data e Hora do Evento
                                       int nSeqEvento, //Número sequencial do evento – 1, 2  Na prorrogação 
                                       string verAplic, //Versão da aplicação que registrou o Evento Cancelado
                                       string gItemNaoFornecido,
                                       string pathXMLRetEvento, //Caminho e nome da gravação do arquivo de retorno do evento
                                       out string msgResulGravacao, //Resultado da gravação do arquivo que chegou retornado pela SEFAZ
                                       out string nProt, //String para tratar possível retorno
                                       out string dProt, //String para tratar possível retorno
                                       out string msgDados, //Cancelamento de dados configurado em string para enviar par WebService
                                       out string msgRetWS, //Enviar para o webservice
                                       out int cStat, //Status da resposta
                                       out string msgResult, //Resultado da execução do evento
                                       string proxy, //Proxy 
                                       string usuario, //Usuario
                                       string senha, //Senha
                                       string licenca //Licença 
                                      )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeInformaNaoOcorrFornecPgtoAntecipadoEv canc = new Garlerex.Servicos.NFe.NFeInformaNaoOcorrFornecPgtoAntecipadoEv();
            return canc.NFeInformarNaoOcorrFornecPgtoAntecipadoEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor,
                                                       chaveNFe, dhEvento, nSeqEvento, verAplic, gItemNaoFornecido, pathXMLRetEvento, out msgResulGravacao,
                                                       out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Builds one gItemNaoFornecido item.
        /// </summary>
        public String NFeGerargItemNaoFornecido(
                                            int nItem,
                                            double vIBS,
                                            double vCBS,
                                            double qNaoFornecida,
                                            string uNaoFornecida
                                            )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeInformaNaoOcorrFornecPgtoAntecipadoEv canc = new Garlerex.Servicos.NFe.NFeInformaNaoOcorrFornecPgtoAntecipadoEv();
            return canc.NFeGerargItemNaoFornecido(nItem, vIBS, vCBS, qNaoFornecida, uNaoFornecida);
        }

        /// <summary>
        /// ALC/ZFM import event for items not converted to exemption.
        /// </summary>
        public String NFeImportarALC_ZFMNaoConvertidaIsencaoEv(
                                       string siglaWS, //WS que será consultado
                                       ref int tpAmbcStatGravacao, //Tipo do ambiente do WS
                                       string nomeCertificado, //Nome do certificado digital
                                       string versao, //Versão do layout XML que está sendo passado para DLL
                                       int tpAutor, //1 - empresa emitente; 2 - empresa destinatária 
                                       string CNPJCPFAutor, //CNPJ da empresa autora do evento ou CPF de PF (Pessoa Física) que é conciliador financeiro ou administradora de cartão de crédito/débito 
                                       string cOrgaoAutor, //Código do Órgão Autor do evento (Estado) (91 – Ambiente Nacional)
                                      string chaveNFe, //Chave da NF-e
                                      string dhEvento, //Data e Hora do Evento
                                       int nSeqEvento, //Número sequencial do evento – 1, 2  Na prorrogação 
                                       string verAplic, //Versão da aplicação que registrou o Evento Cancelado
                                       string gConsumoZFM,
                                       string pathXMLRetEvento, //Caminho e nome da gravação do arquivo de retorno do evento
                                       out string msgResulGravacao, //Resultado da gravação do arquivo que chegou retornado pela SEFAZ
                                       out string nProt, //String para tratar possível retorno
                                       out string dProt, //String para tratar possível retorno
                                       out string msgDados, //Cancelamento de dados configurado em string para enviar par WebService
                                       out string msgRetWS, //Enviar para o webservice
                                       out int cStat, //Status da resposta
                                       out string msgResult, //Resultado da execução do evento
                                       string proxy, //Proxy 
                                       string usuario, //Usuario
                                       string senha, //Senha
                                       string licenca //Licença 
                                      )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeImportaALC_ZFMNaoConvertidaIsencaoEv canc = new Garlerex.Servicos.NFe.NFeImportaALC_ZFMNaoConvertidaIsencaoEv();
            return canc.NFeImportarALC_ZFMNaoConvertidaIsencaoEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, tpAutor, CNPJCPFAutor, cOrgaoAutor,
                                                       chaveNFe, dhEvento, nSeqEvento, verAplic, gConsumoZFM, pathXMLRetEvento, out msgResulGravacao,
                                                       out nProt, out dProt, out msgDados, out msgRetWS, out cStat, out msgResult, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Builds one gConsumoZFM item.
        /// </summary>
        public String NFeGerargConsumoZFM(
                                           int nItem,
                                           double vIBS,
                                           double vCBS,
                                           double qtde,
                                           string unidade
        )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeImportaALC_ZFMNaoConvertidaIsencaoEv canc = new Garlerex.Servicos.NFe.NFeImportaALC_ZFMNaoConvertidaIsencaoEv();
            return canc.NFeGerargConsumoZFM(nItem, vIBS, vCBS,qtde,unidade);
        }

        /// <summary>
        /// Cancels an earlier event. tpAutorcStat is ref, so it carries the author type in and a
        /// status out. There is no separate cStat out parameter.
        /// </summary>
        public String NFeCancelarEventoEv(
                        string siglaWS, //WS que será consultado
                        ref int tpAmbcStatGravacao, //Tipo do ambiente do WS
                        string nomeCertificado, //Nome do certificado digital
                        string versao, //Versão do layout XML que está sendo passado para DLL
                        ref int tpAutorcStat, //0 - EMI - Empregador; 1 - ENT - Tomador 
                        string CNPJCPFAutor, //CNPJ da empresa autora do evento ou CPF de PF (Pessoa Física) que é conciliador financeiro ou administradora de cartão de crédito/débito 
                        string cOrgaoAutor, //Código do Órgão Autor do evento (Estado) (91 – Ambiente Nacional)
                        string chaveNFe, //Chave da NF-e
                        string dhEvento, //Data e Hora do Evento
                        int nSeqEvento, //Número sequencial do evento – 1, 2  Na prorrogação 
                        string verAplic, //Versão da aplicação que registrou o Evento Cancelado
                        string tpEventoAut,
                        string nProtEventoCancelar,
                        string pathXMLRetEvento, //Caminho e nome da gravação do arquivo de retorno do evento
                        out string msgResultGravacao, //Resultado da gravação do arquivo que chegou retornado pela SEFAZ
                        out string nProt, //String para tratar possível retorno
                        out string dProt, //String para tratar possível retorno
                        out string msgDados, //Cancelamento de dados configurado em string para enviar par WebService
                        out string msgRetWS, //Enviar para o webservice
                        out string msgResult, //Resultado da execução do evento
                        string proxy, //Proxy 
                        string usuario, //Usuario
                        string senha, //Senha
                        string licenca //Licença /Senha
                        )
        {
            // A new service object per call.
            Garlerex.Servicos.NFe.NFeCancelaEventoEv canc = new Garlerex.Servicos.NFe.NFeCancelaEventoEv();
            return canc.NFeCancelarEventoEv(siglaWS, ref tpAmbcStatGravacao, nomeCertificado, versao, ref tpAutorcStat, CNPJCPFAutor, cOrgaoAutor, chaveNFe,
                                            dhEvento, nSeqEvento, verAplic, tpEventoAut, nProtEventoCancelar, pathXMLRetEvento, out msgResultGravacao, 
                                            out nProt, out dProt, out msgDados, out msgRetWS, out msgResult, proxy, usuario, senha, licenca);
        }

    }
}
