/*
 * Exposes the CTe operations to COM clients through a single class. Each method creates a new
 * worker object from Garlerex.Servicos.CTe, passes its own arguments through unchanged and in the
 * same order, and returns that worker's result. Whatever the worker writes into the out and ref
 * parameters also goes back to the caller. The class keeps no fields, so calls share no instance
 * state and need no particular order, and each worker object lives for one call only. The only
 * logic of its own is in CTeOsEnviarGTV, which supplies a default version when none is given. Most
 * methods return bool; a few return an int or a string straight from their worker.
 */
using Garlerex.Servicos.CTe;
using System;
using System.Runtime.InteropServices;


namespace CTe_DLL.DLL
{
    /// <summary>
    /// This GUID is the CLSID under which COM registers the class, so clients that create it by
    /// this value stop finding it if the value changes. ClassInterfaceType.None means no class
    /// interface is generated, so COM callers reach these methods only through ICTeDLL. A public
    /// method added here but not to that interface is invisible to them.
    /// </summary>
    [Guid("0DA6B48B-9C70-42DC-A728-7C31AA891F1F")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CTeDLL : ICTeDLL
    {
        /// <summary>
        /// Forwards to Enviar.EnviarCTe, passing assincrono and arquivoAutorizado as given.
        /// nrReciboEnvio, cdRetorno, retDhProtocolo, msgResultado, msgDados and msgRetWS are
        /// whatever that call assigns.
        /// </summary>
        public bool CTeEnviar(string arquivoXMLPath, string siglaWS, out string nrReciboEnvio, string nomeCertificado, string proxy, string usuario, string senha, string licencaDLL, out string msgResultado, out int cdRetorno, out string retDhProtocolo, string versao, out string msgDados, bool assincrono, string arquivoAutorizado, out string msgRetWS)
        {
            // A new Enviar is created on every call, so no instance is reused between submissions.
            Enviar objCTe = new Enviar();

            bool vRetorno = objCTe.EnviarCTe(arquivoXMLPath, siglaWS, out nrReciboEnvio, nomeCertificado, proxy, usuario, senha, licencaDLL, out msgResultado, out cdRetorno, out retDhProtocolo, versao, out msgDados, assincrono, arquivoAutorizado, out msgRetWS);

            return vRetorno;
        }

        /// <summary>
        /// Forwards to EnviarOS.EnviarCTeOS, which takes the XML to send and the authorized-XML
        /// path as its first two arguments. retXMLAssinado, retNumProtocolo and retDataProtocolo
        /// come back from that call.
        /// </summary>
        public bool CTeOSEnviar(string ArquivoXMLEnvio, string ArquivoXMLAutorizado, string siglaWS, string versao, string nomeCertificado, out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado, out string retXMLAssinado, out string retNumProtocolo, out string retDataProtocolo, string proxy, string usuario, string senha, string licencaDLL)
        {
            EnviarOS objCTeOS = new EnviarOS();

            bool vRetorno = objCTeOS.EnviarCTeOS(ArquivoXMLEnvio, ArquivoXMLAutorizado, siglaWS, versao, nomeCertificado, out retMsgDados, out retMsgRetWS, out cStat, out retMsgResultado, out retXMLAssinado, out retNumProtocolo, out retDataProtocolo, proxy, usuario, senha, licencaDLL);

            return vRetorno;
        }

        /// <summary>
        /// Unlike CTeOSEnviar, the origin and destination paths are the last two arguments here.
        /// Because the two paths and several other arguments are strings, a swapped pair would
        /// still compile, so the order must match EnviarGTVe.EnviarCTeGTVe exactly.
        /// </summary>
        public bool CTeGTVeEnviar(string siglaWS, string versao, string nomeCertificado, out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado, out string retGTVeAssinado, out string retNProtocolo, out string retDProtocolo, string proxy, string usuario, string senha, string licenca, string arquivoXMLPathOrigem,string arquivoXMLPathDestino)
        {
            EnviarGTVe objCTeGTVe = new EnviarGTVe();

            bool vRetorno = objCTeGTVe.EnviarCTeGTVe(siglaWS, versao, nomeCertificado, out retMsgDados, out retMsgRetWS, out cStat, out retMsgResultado, out retGTVeAssinado, out retNProtocolo, out retDProtocolo, proxy, usuario, senha, licenca, arquivoXMLPathOrigem, arquivoXMLPathDestino);

            return vRetorno;
        }        

        /// <summary>
        /// RetXMLProtocolo is the first parameter and an out value, so callers must pass a
        /// receiving variable in that position before siglaWS.
        /// </summary>
        public bool CTeOsEnviarGTV(out string RetXMLProtocolo, string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado, string chaveCTe, int nroInfGTV, string dhEvento, out string retNProtocolo, out string retDProtocolo, string proxy, string usuario, string senha, string licenca, string arquivoXMLInfGTV, string arquivoXMLPath)
        {
            // A null and an empty version both take the default. For example, versao = "" or null
            // becomes "3.00" before EnviarOSGTV is called, while versao = "4.00" passes through
            // unchanged.
            if ( string.IsNullOrEmpty(versao) == true )
            {
                versao = "3.00";
            }

            EnviarOSGTV objEnviarOSGTV = new EnviarOSGTV();

            bool vRetorno = objEnviarOSGTV.EnviarOsCTeGTV(out RetXMLProtocolo, siglaWS, tipoAmbiente, nomeCertificado, versao, out retMsgDados, out retMsgRetWS, out cStat, out retMsgResultado, chaveCTe, nroInfGTV, dhEvento, out retNProtocolo, out retDProtocolo, proxy, usuario, senha, licenca, arquivoXMLInfGTV, arquivoXMLPath);

            return vRetorno;
        }


        /// <summary>
        /// Returns a string rather than a bool: the value produced by
        /// EnviarPrestDesacordo.EnviarPrestDesacordoCTe is passed back as is, alongside cStat,
        /// nProtocolo and retDhProtocolo.
        /// </summary>
        public string CTeEnviarPrestDesacordo(string siglaWS, int ambiente, string nomeCertificado, string versao, string arquivoDestino, out string msgDadosXml, out string msgRetWSXml, out int cStat, out string msgResultado, string chaveCTe, string CNPJTomador, string xObs, string dhEvento, out string nProtocolo, out string retDhProtocolo, string proxy, string usuario, string senha, string licencaDLL)
        {
            EnviarPrestDesacordo objEnviarPrestDesacordo = new EnviarPrestDesacordo();

            string vRetorno = objEnviarPrestDesacordo.EnviarPrestDesacordoCTe(siglaWS, ambiente, nomeCertificado, versao, arquivoDestino, out msgDadosXml, out msgRetWSXml, out cStat, out msgResultado, chaveCTe, CNPJTomador, xObs, dhEvento, out nProtocolo, out retDhProtocolo, proxy, usuario, senha, licencaDLL);

            return vRetorno;
        }

        /// <summary>
        /// Both file paths are ref, so any path CriarProcCTe.CriarProcCTeLocal assigns replaces the
        /// caller's value on return. protocolo, cStat and procCTe also come from that call, and
        /// unlike the sending methods this one takes no licence argument.
        /// </summary>
        public bool CTeCriarProc(string siglaWS, ref string arquivoXMLPathOrigem, out string protocolo, out int cStat, string nomeCertificado, out string msgResultado, out string procCTe, ref string arquivoXMLPathDestino, string proxy, string usuario, string senha)
        {
            CriarProcCTe objCriarProc = new CriarProcCTe();

            bool vRetorno = objCriarProc.CriarProcCTeLocal(siglaWS, ref arquivoXMLPathOrigem,  out protocolo, out cStat, nomeCertificado, out msgResultado, out procCTe, ref arquivoXMLPathDestino, proxy, usuario, senha);

            return vRetorno;
        }
        /// <summary>
        /// The signed XML reaches the caller through XMLAssinado, with cStat and msgResultado set
        /// by Assinar.CTeAssinar.
        /// </summary>
        public bool CTeAssinar(string arquivoXMLPathOrigem, out int cStat, out string msgResultado, out string XMLAssinado, string nomeCertificado)
        {
            Assinar objCTeAssinar = new Assinar();
            return objCTeAssinar.CTeAssinar(arquivoXMLPathOrigem, out cStat, out msgResultado, out XMLAssinado, nomeCertificado);
        }
        /// <summary>
        /// Takes no web-service, certificate or proxy arguments. tipoXML goes unchanged to
        /// ValidarSchemaXML, and the error count and error text come back in qtdeErros and
        /// txtMsgErros.
        /// </summary>
        public bool CTeValidarSchemaXML(string arquivoXMLPathOrigem, int tipoXML, out string msgResultado, out int qtdeErros, out string txtMsgErros, out int codigoRetorno)
        {
            ValidarSchemaXML objCTeValidarSchemaXML = new ValidarSchemaXML();
            bool retorno = objCTeValidarSchemaXML.CTeValidarSchemaXML(arquivoXMLPathOrigem, tipoXML,out msgResultado, out qtdeErros, out txtMsgErros, out codigoRetorno);
            return retorno;
        }
        /// <summary>
        /// Returns the int produced by ConsultarCTe.ConsultaCTe instead of a bool. There is no
        /// cStat output here, so callers read the outcome from that return value and the message
        /// outputs.
        /// </summary>
        public int CTeConsultarCTe(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out string msgResultado, string chaveCTe, string proxy, string usuario, string senha)
        {
            ConsultarCTe objCTeConsultarCTe = new ConsultarCTe();
            int retorno = objCTeConsultarCTe.ConsultaCTe(siglaWS, siglaUF, tipoAmbiente, nomeCertificado, versao, out msgDados, out msgRetWS, out msgResultado, chaveCTe, proxy, usuario, senha);
            return retorno;
        }
        /// <summary>
        /// Passes nrReciboEnvio with the other arguments to Buscar.CTeBuscar. The authorization
        /// protocol number and date come back through nrProtAutorizacao and dtAutorizacao, next to
        /// cStat.
        /// </summary>
        public bool CTeBuscar(string arquivoXML, string siglaWS, int tpAmbiente, string UF, string nrReciboEnvio, out string nrProtAutorizacao, out string dtAutorizacao, string nomeCertificado, string versaoXML, out string msgDados, out string msgRetWS, out string msgResultado, out int cStat, string proxy, string usuario, string senha, string licencaDLL)
        {
            Buscar objCTeBuscar = new Buscar();
            bool retorno = objCTeBuscar.CTeBuscar(arquivoXML, siglaWS, tpAmbiente, UF, nrReciboEnvio, out nrProtAutorizacao, out dtAutorizacao, nomeCertificado, versaoXML, out msgDados, out msgRetWS, out msgResultado, out cStat, proxy, usuario, senha, licencaDLL);
            return retorno;
        }
        /// <summary>
        /// diretorio is ref, so a value assigned by the Cancelar worker replaces the caller's.
        /// dhProtCancelamento, nrProtCancelamento and XMLCancelamento come back as outputs.
        /// </summary>
        public bool CTeCancelar(string siglaWS, string UF, int tpAmbiente, string nomeCertificado, string versaoXML, out string msgDados, out string msgRetWS, string chaveCTe, string nrProtAutorizacao, string justificativa, ref string diretorio, string dhEvento, out string dhProtCancelamento, out string nrProtCancelamento, out string XMLCancelamento, out string msgResultado, out int cStat, string proxy, string usuario, string senha, string licenca)
        {
            Cancelar objCTeCancela = new Cancelar();
            bool retorno = objCTeCancela.CTeCancelar(siglaWS, UF, tpAmbiente, nomeCertificado, versaoXML, out msgDados, out msgRetWS, chaveCTe, nrProtAutorizacao, justificativa, ref diretorio, dhEvento, out dhProtCancelamento, out nrProtCancelamento, out XMLCancelamento, out msgResultado, out cStat, proxy, usuario, senha, licenca);
            return retorno;
        }
        /// <summary>
        /// Passes UF and tpAmbiente to ConsultarStatus.CTeConsultarStatus and takes no licence
        /// argument. cStat is whatever that call assigns.
        /// </summary>
        public bool CTeConsultarStatus(string siglaWS, string UF, int tpAmbiente, string nomeCertificado, string versao, out int cStat, out string msgDados, out string msgRetWS, out string msgResultado, string proxy, string usuario, string senha)
        {
            ConsultarStatus objCTeConsultaStatus = new ConsultarStatus();
            bool retorno = objCTeConsultaStatus.CTeConsultarStatus(siglaWS, UF, tpAmbiente, nomeCertificado, versao, out cStat, out msgDados, out msgRetWS, out msgResultado, proxy, usuario, senha);
            return retorno;
        }
        /// <summary>
        /// Passes NSU and CNPJ to DistribuirDFe.CTeDistribuirDFe. It returns ultNSU and maxNSU
        /// along with NSUXML, schemaXML and XMLRet.
        /// </summary>
        public bool CTeDistribuirDFe(string siglaWS, string UF, string NSU, int tpAmbiente, string nomeCertificado, string versao, string CNPJ, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, out string verAplic, out string dhResp, out string ultNSU, out string maxNSU, out string NSUXML, out string schemaXML, out string XMLRet, string proxy, string usuario, string senha, string licencaDLL)
        {
            DistribuirDFe objCTeDistribuirDFe = new DistribuirDFe();
            bool retorno = objCTeDistribuirDFe.CTeDistribuirDFe(siglaWS, UF, NSU, tpAmbiente, nomeCertificado, versao, CNPJ, out msgDados, out msgRetWS, out cStat, out msgResultado, out verAplic, out dhResp, out ultNSU, out maxNSU, out NSUXML, out schemaXML, out XMLRet, proxy, usuario, senha, licencaDLL);
            return retorno;
        }
        /// <summary>
        /// Differs from CTeDistribuirDFe in taking ultNSURecebido instead of NSU. It also returns
        /// qtdeDocto and has no NSUXML or schemaXML outputs.
        /// </summary>
        public bool CTeDistribuirNSUDFe(string siglaWS, string UF, string ultNSURecebido, int tpAmbiente, string nomeCertificado, string versao, string CNPJ, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, out string verAplic, out string dhResp, out string ultNSU, out string maxNSU, out string XMLRet, out int qtdeDocto, string proxy, string usuario, string senha, string licencaDLL)
        {
            DistribuirNSUDFe objCTeDistribuirNSUDFe = new DistribuirNSUDFe();
            bool retorno = objCTeDistribuirNSUDFe.CTeDistribuirNSUDFe(siglaWS, UF, ultNSURecebido, tpAmbiente, nomeCertificado, versao, CNPJ, out msgDados, out msgRetWS, out cStat, out msgResultado, out verAplic, out dhResp, out ultNSU, out maxNSU, out XMLRet, out qtdeDocto, proxy, usuario, senha, licencaDLL);
            return retorno;
        }
        /// <summary>
        /// nroCancCE, chaveCTe, nProtCTe and nProtCE go into EnviarCancCE.CTeEnviarCancCE, and
        /// nProtocolo, dhProtocolo and retXML come out.
        /// </summary>
        public bool CTeEnviarCancCE(string siglaWS, int tpAmbiente, string nomeCertificado, string versao, string arqRetorno, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, int nroCancCE, string chaveCTe, string nProtCTe, string nProtCE, string dhEvento, out string nProtocolo, out string dhProtocolo, out string retXML, string proxy, string usuario, string senha, string licenca)
        {
            EnviarCancCE objCTeEnviarCancCE = new EnviarCancCE();
            bool retorno = objCTeEnviarCancCE.CTeEnviarCancCE(siglaWS, tpAmbiente, nomeCertificado, versao, arqRetorno, out msgDados, out msgRetWS, out cStat, out msgResultado, nroCancCE, chaveCTe, nProtCTe, nProtCE, dhEvento, out nProtocolo, out dhProtocolo, out retXML, proxy, usuario, senha, licenca);
            return retorno;
        }
        /// <summary>
        /// All input arrives in one ref string, and any value EnviarIE.CTeEnviarIE assigns to
        /// XmlvParams replaces the caller's string on return.
        /// </summary>
        public bool CTeEnviarIE(ref string XmlvParams)
        {
            EnviarIE objCTeEnviarIE = new EnviarIE();
            bool retorno = objCTeEnviarIE.CTeEnviarIE(ref XmlvParams);
            return retorno;
        }
        /// <summary>
        /// Reports two status pairs, cStat with msgResultado and cStatSalvaArq with
        /// msgResultSalvaArq, both assigned by EnviarCancIE.CTeEnviarCancIE.
        /// </summary>
        public bool CTeEnviarCancIE(string siglaWS, int tipoAmbiente,  string NomeCertificado, string versao, string arquivoDestino, out string msgDados, out string msgRetWS, out int cStat, out int cStatSalvaArq, out string msgResultado, out string msgResultSalvaArq, int nroSeqCancIECTe, string chCTe, string nProtCTe, string nProtIE, string dhEvento, out string nProtocolo, out string dtProtocolo, out string retornoXML, string proxy, string usuario, string senha, string licenca)
        {
            EnviarCancIE objCTeEnviarCancIE = new EnviarCancIE();
            bool retorno = objCTeEnviarCancIE.CTeEnviarCancIE(siglaWS, tipoAmbiente, NomeCertificado, versao, arquivoDestino, out msgDados, out msgRetWS, out cStat, out cStatSalvaArq, out msgResultado, out msgResultSalvaArq, nroSeqCancIECTe, chCTe, nProtCTe, nProtIE, dhEvento, out nProtocolo, out dtProtocolo, out retornoXML, proxy, usuario, senha, licenca);
            return retorno;
        }
        /// <summary>
        /// Like CTeEnviarCancIE, this reports a second status pair, cStatSalvarArq and
        /// msgResultadoSalvarArq, next to cStat and msgResultado. textoAcentuado is an int passed
        /// unchanged to EnviarCCe.CTeEnviarCCe.
        /// </summary>
        public bool CTeEnviarCCe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, out int cStatSalvarArq, out string msgResultadoSalvarArq, string chaveCTe, string XMLCorrecao, int textoAcentuado, int nroCorrecao, string dataCorrecao, out string nroProtocolo, out string dhProtocolo, out string XMLRetorno, string retArqXMLPathCompleto, string proxy, string usuario, string senha, string licenca)
        {
            EnviarCCe objCTeEnviarCCe = new EnviarCCe();
            bool retorno = objCTeEnviarCCe.CTeEnviarCCe(siglaWS, tipoAmbiente, nomeCertificado, versao, out msgDados, out msgRetWS, out cStat, out msgResultado, out cStatSalvarArq, out msgResultadoSalvarArq, chaveCTe, XMLCorrecao, textoAcentuado, nroCorrecao, dataCorrecao, out nroProtocolo, out dhProtocolo, out XMLRetorno, retArqXMLPathCompleto, proxy, usuario, senha, licenca);
            return retorno;
        }
        /// <summary>
        /// Has the same single ref string shape as CTeEnviarIE, forwarded to EnviarCE.CTeEnviarCE.
        /// </summary>
        public bool CTeEnviarCE(ref string XmlvParams)
        {
            EnviarCE objCTeEnviarCE = new EnviarCE();
            bool retorno = objCTeEnviarCE.CTeEnviarCE(ref XmlvParams);
            return retorno;
        }
        /// <summary>
        /// Forwards every print option to GerarDACTe.CTeGerarDACTe in declared order and returns
        /// its int. Runs of adjacent bool and string parameters mean a reordered argument would
        /// still compile, so the worker's parameter order must be kept exactly.
        /// </summary>
        public int CTeGerarDACTe(string arquivoXMLCTe, string dadosEmissor, string quadroRecibo, string visualizar, string nomeArquivoPDF, string pastaPDF, string rodape, int copias, bool comFatura, string textoMensagem, bool semQuadroEmitente, bool sumatraPDF, string mensagemRecibo, string marcaDaguaXML, int altQuadroRecibo, string dadosEmissorXML, bool obsContribuinte, bool obsFisco, bool mostrarDadosToma, string EPEC, string caractereCRLF,out string retMsgResultado)
        {
            GerarDACTe objCTeGerarDACTe = new GerarDACTe();
            int retorno = objCTeGerarDACTe.CTeGerarDACTe(arquivoXMLCTe, dadosEmissor, quadroRecibo, visualizar, nomeArquivoPDF, pastaPDF, rodape, copias, comFatura, textoMensagem, semQuadroEmitente, sumatraPDF, mensagemRecibo, marcaDaguaXML, altQuadroRecibo, dadosEmissorXML, obsContribuinte, obsFisco, mostrarDadosToma,EPEC,caractereCRLF,out retMsgResultado );
            return retorno;
        }
        /// <summary>
        /// nomeCertificado is ref, so a name assigned by PegarNomeCertificado replaces the caller's
        /// value. The int result and mensagem are what that call returns.
        /// </summary>
        public int CTePegarNomeCertificado(ref string nomeCertificado, out string mensagem)
        {
            PegarNomeCertificado objCTePegarNomeCertificado = new PegarNomeCertificado();
            int retorno = objCTePegarNomeCertificado.CTePegarNomeCertificado(ref nomeCertificado, out mensagem);
            return retorno;
        }
        /// <summary>
        /// nomeCertificado is ref here too. titular, CNPJ, nroSerie, emissor and both validity
        /// dates are returned as strings from PegarDadosCertificado.
        /// </summary>
        public int CTePegarDadosCertificado(ref string nomeCertificado, out string msgResultado, out string titular, out string CNPJ, out string nroSerie, out string emissor, out string dtInicioValidade, out string dtFimValidade)
        {
            PegarDadosCertificado objCTePegarDadosCertificado = new PegarDadosCertificado();
            int retorno = objCTePegarDadosCertificado.CTePegarDadosCertificado(ref nomeCertificado, out msgResultado, out titular, out CNPJ, out nroSerie, out emissor, out dtInicioValidade, out dtFimValidade);
            return retorno;
        }
        
    }
}
