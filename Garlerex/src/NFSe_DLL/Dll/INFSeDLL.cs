/*
 * Declares the contract a COM client uses to call an NFSe library: build, sign, validate, send,
 * query and cancel RPS lots and NFSe, plus e-mail and tax lookups. Most methods take a
 * municipality code, a certificate name, an environment number, a layout version, file paths or
 * XML, optional proxy credentials and a license string. Each reports its outcome twice, through
 * its return value and through out parameters such as cStat or cdResultado and msgResultado. No
 * state is shared here, but the send methods' out protocolo is the value the lot-query methods
 * take as input.
 */
using System;
using System.Runtime.InteropServices;

namespace NFSe_DLL.Dll
{
    /// <summary>
    /// The Guid fixes the interface's COM identity, so changing it breaks clients registered or
    /// compiled against the current value.
    /// </summary>
    [Guid("3F24C219-0927-4DDF-B9BD-08B47084A446")]
    public interface INFSeDLL
    {
        #region NFSe_DLL

        /// <summary>
        /// Unlike most siblings, msgResultado is ref, so callers must pass an initialized variable
        /// and the value they pass can be read before it is overwritten.
        /// </summary>
        string EnviaLoteRPSAssinc(string cdMunicipio, string certificado, int tpAmbiente, string versao, string arquivoEntrada, string arquivoResposta, out int cdResultado, ref string msgResultado, string CNPJPrestador, out string nrLote, out string dtRecebimento, out string protocolo, out string listaMensagemRetorno, string proxy, string usuario, string senha, string licencaDll);

        /// <summary>
        /// Exposes both the SOAP envelope sent and the one received (soapMsgTx, soapMsgRx), plus
        /// separate lists for NFSe, return messages, alerts and lot-level messages. msgDados is
        /// ref, so the caller's value goes in and a new one can come back.
        /// </summary>
        string EnviaLoteRPSSincrono_v2(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, string arquivoEntrada, string arquivoResposta, ref string msgDados, out int cdResultado, out string msgResultado, string CNPJPrestador, out string nrLote, out string dtRecebimento, out string protocolo, out string listaNFSe, out string listaMensagemRetorno, out string listaMsgAlertaRetorno, out string listaMensagemRetornoLote, out string soapMsgTx, out string soapMsgRx, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// All inputs travel in one ref string, so the caller packs the parameters into XmlvParams
        /// and may get an altered value back. This DispId is written in hex, unlike the small
        /// decimal ones below.
        /// </summary>
        [DispId(0x60020002)]
        string ConsultarNFSeServicoTomado(ref string XmlvParams);

        /// <summary>
        /// The pagina argument selects which page of results to fetch, and the outcome comes back
        /// as separate NFe, alert and error strings next to cStat.
        /// </summary>
        bool ConsultarNFSeRecebidasSP(string versaoXml, string cnpjCpfRemetente, string cnpjCpfTomadorEmissor, string inscrMunicTomadorPrestador, string dtInicio, string dtFim, int pagina, string licenca, out int cStat, out string retNFes, out string retAlertas, out string retErros, out string retMsgResultado);

        string GerarNFSeEnvioV2(string cdMunic, string certificado, int tpAmb, string versao, string arquivoEntrada, string arquivoResposta, out int cStat, out string msgResultado, out string listaNFSe, out string listaMensagemAlertaRetorno, out string listaMensagemRetorno, out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// msgDados is out here, not ref as in EnviaLoteRPSSincrono_v2, so callers cannot supply a
        /// value through it.
        /// </summary>
        string CancelarNFSe(string cdMunicipio, string certificado, int tpAmbiente, string versao, out string msgDados, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador, string nrNFSe, string cdMunicipioDSF, string cdCancelamento, string motivoCancelamento, out string sucesso, out string dtHoraCancelamento, out string listaMensagemRetorno, string proxy, string usuario, string senha, string cdLicenca);

        /// <summary>
        /// Flags such as HTML and confirmacao are ints rather than bools, and tipoCriptografia
        /// selects the SMTP encryption mode by number.
        /// </summary>
        [DispId(23)]
        bool EnviarEmailV2(string emailRemetente, string nomeRemetente, string emailsDestinatario, string emailsBCC, string assunto, string mensagem, string anexo, string smtpCliente, int smtpPorta, string smtpUsuario, string smtpSenha, int tipoCriptografia, int HTML, int confirmacao, int timeOut, out int cStat, out string msgResultado, string senha, string licencaDll);

        /// <summary>
        /// Explicit DispIds from here on pin each member's late-binding identifier, so renumbering
        /// them breaks callers that dispatch by id. Signing reports twice: cStat covers the
        /// signature, and msgRetGravacao with statusGravacao covers writing arquivoXMLSaida. The
        /// signed XML also comes back in xmlRetornoAssinado.
        /// </summary>
        [DispId(1)]
        bool AssinarNFSe(string arquivoXMLEntrada, string arquivoXMLSaida, string tag, string atributo, string certificado, out int cStat, out string msgResultado, out string xmlRetornoAssinado, out string msgRetGravacao, out int statusGravacao);

        /// <summary>
        /// XMLEnvio is ref, so the request XML the caller passes can be replaced by the one
        /// actually sent. Protocolo is an input here.
        /// </summary>
        [DispId(2)]
        bool ConsultarLoteRPS(string cdMunicipio, string certificado, int tpAmbiente, string versao, ref string XMLEnvio, out string xmlRetorno, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador, string Protocolo, out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca);

        [DispId(3)]
        bool ConsultarNFSeRPS(string cdMunPrestador, string certificado, int tpAmbiente, string versao, ref string xmlEnvio, string arquivoLote, string arquivoSaida, out int cStat, out string msgResultado, out string xmlRetorno, string CNPJPrestador, string IMPrestador, string nrRPS, string serieRPS, string tpRPS, out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca);

        [DispId(4)]
        bool ConsultarSituacaoLoteRPS(string cdMunicipio, string certificado, int tpAmbiente, string versao, out string xmlEnvio, string arquivoLote, out string xmlRetorno, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador, string protocolo, out string nrLote, out string situacao, out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// certificado is ref in the GerarLoteRPS family, so the caller must pass a variable that
        /// the call may overwrite.
        /// </summary>
        [DispId(5)]
        bool GerarLoteRPSSP2(string cdMunicipio, ref string certificado, string loteRPSTXT, out string xmlRetorno, string nrLote, out int cStat, out string msgResultado, string CNPJPrestador, out string erros, string licenca);

        [DispId(6)]
        bool GerarLoteRPS(string cdMunicipio, ref string certificado, string loteRPSTXT, out string xmlRetorno, string nrLote, out int cStat, out string msgResultado, out string erros, string licenca);

        /// <summary>
        /// Same shape as GerarLoteRPS, with a trailing tipoLote argument. Since COM binds by
        /// position, new arguments belong at the end, as here.
        /// </summary>
        [DispId(7)]
        bool GerarLoteRPS_v2(string cdMunicipio, ref string certificado, string loteRPSTXT, out string xmlRetorno, string nrLote, out int cStat, out string msgResultado, out string erros, string licenca, string tipoLote);

        /// <summary>
        /// Takes the sender CNPJ and the provider's razaoSocialPrestador on top of the usual lot
        /// inputs, and certificado is passed by value, not ref.
        /// </summary>
        [DispId(8)]
        bool GerarLoteRPSDSF(string cdMunicipio, string certificado, string loteRPSTXT, out string xmlRetorno, string nrLote, string CNPJRemetente, string razaoSocialPrestador, out int cStat, out string msgResultado, out string erros, string licenca);

        /// <summary>
        /// Returns an int instead of the bool used by most members, and hands the chosen
        /// certificate name back through ref nomeCertificado.
        /// </summary>
        [DispId(9)]
        int PegarNomeCertificado(ref string nomeCertificado, out string msgResultado);

        /// <summary>
        /// Validation reports errors both as text in erros and as a count in qtdErros, so a caller
        /// can check qtdErros for zero without parsing erros.
        /// </summary>
        [DispId(10)]
        bool ValidarXML(string arquivoXML, string cdMunicipioPrest, out int cStat, out string msgResultado, out string erros, out int qtdErros);

        [DispId(11)]
        bool CancelarNFSe203(string cdMunicipio, string certificado, int tpAmbiente, out string msgDados, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador, string nrNFSe, string cdCancelamento, string versaoXML, out string xmlRetWs, out string dhCancelamento, out string listaMensagemRetorno, string proxy, string usuario, string senha, string cdLicenca);

        [DispId(12)]
        bool ConsultarLoteRPS203(string cdMunicipio, string certificado, int tpAmbiente, out string xmlEnviadoWs, out int cStat, out string msgResultado, string CNPJCPFPrestador, string IMPrestador, string protocolo, out string listaMensagemRetorno, out string situacaoRPS, out string nrNFSe, out string CodVerificacao, string versaoXML, out string xmlResposta, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// Adds msgResultGravacao and cStatGravacao so a failure writing arquivoResposta can be
        /// told apart from a failure of the send itself.
        /// </summary>
        [DispId(13)]
        string EnviarLoteRPSv203Assinc(string cdMunicipio, string certificado, int tpAmbiente, string versaoDados, string arquivoEntrada, string arquivoResposta, out int cdResultado, out string msgResultado, string CNPJPrestador, out string nrLote, out string dtRecebimento, out string protocolo, out string listaMensagemRetorno, out string msgResultGravacao, out int cStatGravacao, string proxy, string usuario, string senha, string licencaDll);

        [DispId(14)]
        bool GerarLoteRPSV203(string codMunicipio, string pathArquivoXMLRPS, string provedor, ref string nomeCertificado, string pathArquivoXML, string lote, out string retXMLgerado, out string msgResultado, out int cStat, out string msgResulGravacao, out int cStatGravacao, string versaoXml);

        /// <summary>
        /// pathRet comes last, after the license, unlike the sibling methods where output paths sit
        /// near the inputs, so positional callers must follow this exact order.
        /// </summary>
        [DispId(15)]
        bool EnviarLoteRPSv203Sincrono(string cdMunic, string certif, int amb, string versao, string pathEntr, out string msgDados, out int cdResult, out string msgResult, string CNPJPrest, out string nrNFSe, out string dtReceb, out string prot, out string lsNFSe, out string lsMsgRet, out string lsMsgAlertaRet, out string lsMsgRetLote, out string retSoapEnviada, out string retSoapReceb, out int cdGrav, string px, string usu, string pw, string licenc, string pathRet);

        /// <summary>
        /// nTentativa is optional with default 0. C# callers have the default compiled into their
        /// call sites, so changing it here does not affect callers already built.
        /// </summary>
        [DispId(16)]
        bool BuscarCargaTributariaIBPTServico(string token, string CNPJ, string NbsLc116, string uf, string descricao, string unidade, string valor, string licenca, out string retXml, out int cStat, out string msgResultado, int nTentativa = 0);

        /// <summary>
        /// The SigissWeb members take cdMunicipio as int rather than string and authenticate with
        /// cnpj and pw instead of a certificate name.
        /// </summary>
        [DispId(17)]
        bool EnviarRPSSigissWeb(int ambiente, string xml, int cdMunicipio, out string retMensagem, out int cStat, string cnpj, string pw, string proxy, string usuarioProxy, string senhaProxy, string cdLicenca);

        [DispId(19)]
        bool CancelarNFSeSigissWeb(int tpAmbiente, int notaFiscal, string serie, int cdMunicipio, string motivo, out string retMensagem, out int cStat, string CNPJCPFPrestador, string pw, string proxy, string usuarioProxy, string senhaProxy, string cdLicenca);

        /// <summary>
        /// Returns the XML as a string and can also save it to pathXML, reporting that write
        /// through msgResulGravacao and cStatGravacao.
        /// </summary>
        [DispId(20)]
        string BuscarXMLRPSSigissWeb(int tpAmbiente, int rps, string serie, int cdMunicipio, out string retMensagem, out int cStat, string pathXML, out string msgResulGravacao, out int cStatGravacao, string CNPJCPFPrestador, string pw, string proxy, string usuarioProxy, string senhaProxy, string cdLicenca);

        [DispId(21)]
        string BuscarXMLNFSeSigissWeb(int tpAmbiente, int notaFiscal, string serie, int cdMunicipio, out string retMensagem, out int cStat, string pathXML, out string msgResulGravacao, out int cStatGravacao, string CNPJCPFPrestador, string pw, string proxy, string usuarioProxy, string senhaProxy, string cdLicenca);

        [DispId(22)]
        bool EnviarNFSeTomadoPrestadorSigissWeb(int tpAmbiente, int notaFiscal, string serie, int cdMunicipio, string ccPrestador, out string retMensagem, out int cStat, string CNPJCPFPrestador, string pw, string proxy, string usuarioProxy, string senhaProxy, string cdLicenca);

        /// <summary>
        /// XML is ref, so the lot built from it comes back through the same argument, and salvouArq
        /// says whether sPathArquivoSaida was written.
        /// </summary>
        [DispId(24)]
        bool GerarLoteRPSSPSP(ref string XML, int cdMunicipio, string CNPJCPFPrestador, string nomeCertificado, string sPathArquivoSaida, out string msgRetLiteral, out int cStat, out bool salvouArq);

        /// <summary>
        /// Besides cdResultado, retSucesso gives a separate bool outcome, and alerts, errors and
        /// lot number come back in their own strings.
        /// </summary>
        [DispId(25)]
        string EnviarLoteRPSSP(string cdMunicipio, string certificado, int tpAmbiente, string versao, string arquivoEntrada, out int cdResultado, out string msgResultado, string CNPJPrestador, out string retChaveNFeRPS, out string retAlertas, out string retErros, out bool retSucesso, out string retNumLote, string proxy, string usuario, string senha, string licencaDll);

        /// <summary>
        /// Returns the access key and NFSe number as out strings, with cdResultado and msgResultado
        /// carrying the status.
        /// </summary>
        [DispId(26)]
        bool EnviarXMLNFB(string cdMunicipio, string certificado, int tpAmbiente, string versaoDados, string arquivoEntrada, out int cdResultado, out string msgResultado, string CNPJPrestador, out string chaveAcesso, out string nNFSe, string proxy, string usuario, string senha, string licencaDll);

        #endregion
    }
}
