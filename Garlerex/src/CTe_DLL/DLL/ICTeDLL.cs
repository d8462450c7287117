/*
 * Declares the COM contract that CTeDLL implements, with every CTe operation and its parameters in
 * the order callers must supply them. CTeDLL generates no class interface, so this is the only
 * surface COM clients see, and a new operation must appear here to be callable. The GUID fixes the
 * interface ID, and the last seven members carry explicit dispatch IDs for late-bound callers.
 */
using System;
using System.Runtime.InteropServices;

namespace CTe_DLL.DLL
{
    /// <summary>
    /// This GUID is the interface ID and must stay stable for registered clients. With no
    /// InterfaceType attribute the interface is dual by default, so vtable and IDispatch callers
    /// can both bind. Reordering members shifts vtable slots for early-bound clients. The members
    /// before CTeEnviarIE get automatically assigned dispatch IDs, while the later ones use 30016
    /// to 30022. CTeCriarProc names its first ref parameter chaveCTe here but arquivoXMLPathOrigem
    /// in CTeDLL; C# matches by position, so the call still binds.
    /// </summary>
    [Guid("B4113318-9F80-4C99-A023-46D994678CA2")]
    public interface ICTeDLL
    {        
        //Enviar
        bool CTeEnviar(string arquivoXML, string siglaWS, out string nrReciboEnvio, string nomeCertificado , string proxy, string usuario, string senha, string licencaDLL, out string msgResultado, out int cdRetorno, out string retDhProtocolo, string versao, out string msgDados, bool assincrono, string arquivoAutorizado, out string msgRetWS);

        //Enviar OS
        bool CTeOSEnviar(string ArquivoXMLEnvio, string ArquivoXMLAutorizado, string siglaWS, string versao, string nomeCertificado, out string retMsgDados, out string retMsgRetWS, out int cStat, out string retMsgResultado, out string retXMLAssinado, out string retNumProtocolo, out string retDataProtocolo, string proxy, string usuario, string senha, string licencaDLL);

        //Enviar OS GTV
        bool CTeOsEnviarGTV(out string RetXMLProtocolo, string siglaWS, int tipoAmbiente,  string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, string chaveCTe, int nroInfGTV, string dhEvento, out string nProtocolo, out string dProtocolo, string proxy, string usuario, string senha, string licenca,string arquivoXMLInfGTV, string arquivoXMLPathlocalSalvaArquivoXML);

        //Enviar GTVe
        bool CTeGTVeEnviar(string siglaWS, string versao, string nomeCertificado, out string retMsgDados,
                          out string retMsgRetWS, out int cStat, out string retMsgResultado, out string retGTVeAssinado,
                          out string retNProtocolo, out string retDProtocolo, string proxy, string usuario,
                          string senha, string licenca, string arquivoXMLPathOrigem, string arquivoXMLPathDestino);

        //Enviar PresDesacordo
        string CTeEnviarPrestDesacordo(string siglaWS, int ambiente, string nomeCertificado, string versao, string arquivoDestino, out string msgDadosXml, out string msgRetWSXml, out int cStat, out string msgResultado, string chaveCTe, string CNPJTomador, string xObs, string dhEvento, out string nProtocolo, out string retDhProtocolo, string proxy, string usuario, string senha, string licencaDLL);

        //Criar Proc
        bool CTeCriarProc(string siglaWS, ref string chaveCTe, out string protocolo, out int cStat, string nomeCertificado, out string msgResultado, out string procCTe, ref string arquivoXMLPathDestino, string proxy, string usuario, string senha);

        //Assinar
        bool CTeAssinar(string arquivoXMLPathOrigem, out int cStat, out string msgResultado, out string XMLAssinado, string nomeCertificado);

        //Validar
        bool CTeValidarSchemaXML(string arquivoXMLPathOrigem, int tipoXML, out string msgResultado, out int qtdeErros, out string txtMsgErros, out int codigoRetorno);

        //Consultar Cte
        int CTeConsultarCTe(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out string msgResultado, string chaveCTe, string proxy, string usuario, string senha);

        //Buscar
        bool CTeBuscar(string arquivoXML, string siglaWS, int tpAmbiente, string UF, string nrReciboEnvio, out string nrProtAutorizacao, out string dtAutorizacao, string nomeCertificado, string versaoXML, out string msgDados, out string msgRetWS, out string msgResultado, out int cStat, string proxy, string usuario, string senha, string licencaDLL);

        //Cancelar
        bool CTeCancelar(string siglaWS, string UF, int tpAmbiente, string nomeCertificado, string versaoXML, out string msgDados, out string msgRetWS, string chaveCTe, string nrProtAutorizacao, string justificativa, ref string diretorio, string dhEvento, out string dhProtCancelamento, out string nrProtCancelamento, out string XMLCancelamento, out string msgResultado, out int cStat, string proxy, string usuario, string senha, string licenca);

        //Consultar Status
        bool CTeConsultarStatus(string siglaWS, string UF, int tpAmbiente, string nomeCertificado, string versao, out int cStat, out string msgDados, out string msgRetWS, out string msgResultado, string proxy, string usuario, string senha);

        //Distribuir DFe
        bool CTeDistribuirDFe(string siglaWS, string UF, string NSU, int tpAmbiente, string nomeCertificado, string versao, string CNPJ, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, out string verAplic, out string dhResp, out string ultNSU, out string maxNSU, out string NSUXML, out string schemaXML, out string XMLRet, string proxy, string usuario, string senha, string licencaDLL);

        //Distribuir NSU DFe
        bool CTeDistribuirNSUDFe(string siglaWS, string UF, string ultNSURecebido, int tpAmbiente, string nomeCertificado, string versao, string CNPJ, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, out string verAplic, out string dhResp, out string ultNSU, out string maxNSU, out string XMLRet, out int qtdeDocto, string proxy, string usuario, string senha, string licencaDLL);

        //Enviar Cancelamento CE
        bool CTeEnviarCancCE(string siglaWS, int tpAmbiente, string nomeCertificado, string versao, string arqRetorno, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, int nroCancCE, string chaveCTe, string nProtCTe, string nProtCE, string dhEvento, out string nProtocolo, out string dhProtocolo, out string retXML, string proxy, string usuario, string senha, string licenca);

        //IE
        [DispId(30016)]
        bool CTeEnviarIE(ref string XmlvParams);

        //Cancelar IE
        [DispId(30017)]
        bool CTeEnviarCancIE(string siglaWS, int tipoAmbiente, string NomeCertificado, string versao, string arquivoDestino, out string msgDados, out string msgRetWS, out int cStat, out int cStatSalvaArq, out string msgResultado, out string msgResultSalvaArq, int nroSeqCancIECTe, string chCTe, string nProtCTe, string nProtIE, string dhEvento, out string nProtocolo, out string dtProtocolo, out string retornoXML, string proxy, string usuario, string senha, string licenca);

        //CC-e
        [DispId(30018)]
        bool CTeEnviarCCe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, out int cStatSalvarArq, out string msgResultadoSalvarArq, string chaveCTe, string XMLCorrecao, int textoAcentuado, int nroCorrecao, string dataCorrecao, out string nroProtocolo, out string dhProtocolo, out string XMLRetorno, string retArqXMLPathCompleto, string proxy, string usuario, string senha, string licenca);

        //CE
        [DispId(30019)]
        bool CTeEnviarCE(ref string XmlvParams);

        //Gerar DACTe
        [DispId(30020)]
        int CTeGerarDACTe(string arquivoXMLCTe, string dadosEmissor, string quadroRecibo, string visualizar, string nomeArquivoPDF, string pastaPDF, string rodape, int copias, bool comFatura, string textoMensagem, bool semQuadroEmitente, bool sumatraPDF, string mensagemRecibo, string marcaDaguaXML, int altQuadroRecibo, string dadosEmissorXML, bool obsContribuinte, bool obsFisco, bool mostrarDadosToma, string EPEC, string caractereCRLF, out string retMsgResultado);

        //Pegar Nome Certificado
        [DispId(30021)]
        int CTePegarNomeCertificado(ref string nomeCertificado, out string mensagem);

        //Pegar Dados Certificado
        [DispId(30022)]
        int CTePegarDadosCertificado(ref string nomeCertificado, out string msgResultado, out string titular, out string CNPJ, out string nroSerie, out string emissor, out string dtInicioValidade, out string dtFimValidade);
    }
}
