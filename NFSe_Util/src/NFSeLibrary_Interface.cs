/*
 * Declares the COM dispatch contract of the library: the Guid identifies the interface, and each
 * member carries a fixed DispId that late-bound callers resolve its name to. Members are grouped
 * in numbered blocks: version info, certificate lookup, XML validation, text-to-lot generation,
 * signing, hashing, e-mail and encoding helpers, and then three families of web-service calls in
 * the 300s, the 500s (suffix _v2) and the 600s (suffix 20x). A method has only one return value,
 * so outputs come back mainly through out and ref parameters. Many members report a numeric status
 * in cResultado or resultado and matching text in msgResultado.
 */
using System;
using System.Runtime.InteropServices;

namespace NFSe_Util
{
    /// <summary>
    /// This Guid is the COM interface identifier. Changing it turns the interface into a different
    /// type for COM clients built against the current one.
    /// </summary>
    [Guid("2eba320e-9f18-486e-830c-3af1c240bfcc")]
    public interface NFSeLibrary_Interface
    {
        /// <summary>
        /// Late-bound callers reach members by these DispId numbers. A client that cached a number
        /// keeps working only while the number stays attached to the same member.
        /// </summary>
        [DispId(1)]
        string Versao();

        /// <summary>
        /// All six out strings are assigned by the implementation and never read from the caller. A
        /// COM caller still has to pass a variable for each of them.
        /// </summary>
        [DispId(2)]
        string Versao2G(out string DLL_nome, out string DLL_versao, out string DLL_data, out string DLL_dataValidade, out string URL_versao, out string URL_data);

        /// <summary>
        /// Nome is ref, so the caller's value reaches the implementation and may come back
        /// replaced. The int return carries the status, and the text goes to MsgResultado.
        /// </summary>
        [DispId(100)]
        int PegaNomeCertificado(ref string Nome, out string MsgResultado);

        /// <summary>
        /// Takes the same ref Nome plus six detail outputs. The validity dates arrive as strings,
        /// so any date arithmetic is left to the caller.
        /// </summary>
        [DispId(101)]
        int PegaDadosCertificado(ref string Nome, out string MsgResultado, out string Titular, out string CNPJ, out string NroSerie,
                                 out string Emissor, out string InicioValidade, out string FimValidade);

        /// <summary>
        /// The error count comes back as an int in qtdeErros, separate from the erroXML text. A
        /// caller can test the count without parsing the text.
        /// </summary>
        [DispId(110)]
        int ValidaXML(string XML, string cMunicipio, out string msgResultado, out int qtdeErros, out string erroXML);

        /// <summary>
        /// Takes the lot as text in LoteRPSTXT and returns a string. Status goes to resultado
        /// rather than cResultado, and erros is a separate output from msgResultado. licenca comes
        /// last, as in every generation and web-service member.
        /// </summary>
        [DispId(120)]
        string geraLoteRPS(string LoteRPSTXT, string nroLote, string nomeCertificado, string cMunicipio, out int resultado, out string msgResultado, out string erros, string licenca);

        /// <summary>
        /// Same output shape as geraLoteRPS, with CNPJRemetente and RazaoSocialRemetente inserted
        /// before nomeCertificado. Positional callers must shift their later arguments by two.
        /// </summary>
        [DispId(121)]
        string geraLoteRPSDSF(string LoteRPSTXT, string nroLote, string CNPJRemetente, string RazaoSocialRemetente, string nomeCertificado, string cMunicipio, out int resultado, out string msgResultado, out string erros, string licenca);

        /// <summary>
        /// Adds only CNPJRemetente before nomeCertificado. geraLoteRPSSP2 (DispId 511) declares
        /// exactly the same parameter list.
        /// </summary>
        [DispId(122)]
        string geraLoteRPSSP(string LoteRPSTXT, string nroLote, string CNPJRemetente, string nomeCertificado, string cMunicipio, out int resultado, out string msgResultado, out string erros, string licenca);

        /// <summary>
        /// tag and atributo are plain strings that name what to sign. The out Int32 is the same
        /// type as the out int used by the other members. AssinarURI (DispId 450) takes a single
        /// URI string in their place.
        /// </summary>
        [DispId(130)]
        string Assinar(string XMLString, string tag, string atributo, string NomeCertificado, out Int32 cResultado, out string msgResultado);

        /// <summary>
        /// One string in and one string out, with no status outputs. Any failure can only surface
        /// through the return value or an exception.
        /// </summary>
        [DispId(131)]
        string CalcSHA1(string Txt);

        /// <summary>
        /// Like CalcSHA1 but also takes a certificate name. It likewise has no status outputs.
        /// </summary>
        [DispId(132)]
        string CalcRSASP(string Txt, string nomeCertificado);

        /// <summary>
        /// Every SMTP setting, including port and SSL flag, is passed as a string, and all
        /// attachments share the single arquivos string. The int return is the status, with text in
        /// msgResultado.
        /// </summary>
        [DispId(133)]
        int EnvEmail(string emailRemetente, string nomeRemetente, string emailDestinatario, string emailBcc, string assunto, string mensagem,
                     string arquivos, string smtpCliente, string smtpPorta, string smtpSSL, string smtpUsuario, string smtpSenha, out string msgResultado);

        /// <summary>
        /// IdentaXML and EliminaIdentacaoXML (DispId 135) share one signature: the XML text in, the
        /// transformed text returned, and status in cResultado and msgResultado.
        /// </summary>
        [DispId(134)]
        string IdentaXML(string txtXML, out int cResultado, out string msgResultado);

        [DispId(135)]
        string EliminaIdentacaoXML(string txtXML, out int cResultado, out string msgResultado);

        /// <summary>
        /// Takes a file name rather than content and returns the file's text, reporting status the
        /// same way as the XML helpers.
        /// </summary>
        [DispId(136)]
        string LeArquivoANSI(string nomeArquivo, out int cResultado, out string msgResultado);

        /// <summary>
        /// encodeBase64 and decodeBase64 report status. txt2Base64 and Base642txt (DispIds 142 and
        /// 143) take the same kind of input but have no status outputs.
        /// </summary>
        [DispId(137)]
        string encodeBase64(string txtANSI, out int cResultado, out string msgResultado);

        [DispId(138)]
        string decodeBase64(string txtBase64, out int cResultado, out string msgResultado);

        /// <summary>
        /// Takes a file name. The Base64 text is the return value, with status in cResultado.
        /// </summary>
        [DispId(139)]
        string ConverteArquivoBase64(string nomeArquivo, out int cResultado, out string msgResultado);

        /// <summary>
        /// qtdeNFSe is an int count returned next to the extracted text. The caller does not have
        /// to count entries in the string.
        /// </summary>
        [DispId(140)]
        string ExtraiNFSe(string XML, out int cResultado, out int qtdeNFSe, out string msgResultado);

        /// <summary>
        /// Same parameters as EnvEmail, with HTML and confirmacao inserted just before
        /// msgResultado. Callers switching from EnvEmail must insert both arguments in that
        /// position.
        /// </summary>
        [DispId(141)]
        int EnvEmail2(string emailRemetente, string nomeRemetente, string emailDestinatario, string emailBcc, string assunto, string mensagem,
                        string arquivos, string smtpCliente, string smtpPorta, string smtpSSL, string smtpUsuario, string smtpSenha, string HTML,
                        string confirmacao, out string msgResultado);

        [DispId(142)]
        string txt2Base64(string txt);

        [DispId(143)]
        string Base642txt(string Base64);

        /// <summary>
        /// Sets the layout of the 300 block. First come cMunicipio, nomeCertificado, an int
        /// tipoAmbiente, versao and msgDados; then cResultado and msgResultado; then the
        /// operation's own fields; and last proxy, usuario, senha and licenca. Here msgDados is
        /// ref, so its incoming value is visible to the method.
        /// </summary>
        [DispId(301)]
        string EnviaLoteRPS(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados,
                            out int cResultado, out string msgResultado, string CNPJPrestador, out string numeroLote,
                            out string dataRecebimento, out string protocolo, out string listaMensagemRetorno,
                            string proxy, string usuario, string senha, string licenca);
                                                                                     
        /// <summary>
        /// Takes protocolo as an input, and EnviaLoteRPS returns a value by that name. It yields
        /// numeroLote and situacao as strings.
        /// </summary>
        [DispId(302)]                                                                
        string ConsultaSituacaoLoteRPS(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados,
                                       out int cResultado, out string msgResultado, string CNPJPrestador,      string IMPrestador,
                                       string protocolo,         out string numeroLote,  out string situacao, out string listaMensagemRetorno,
                                       string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// Identifies the note by three separate string inputs, numeroRPS, serieRPS and tipoRPS,
        /// rather than by a protocol.
        /// </summary>
        [DispId(303)]
        string ConsultaNFSeRPS(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados,
                               out int cResultado, out string msgResultado, string CNPJPrestador,  string IMPrestador,
                               string numeroRPS, string serieRPS, string tipoRPS,     out string listaMensagemRetorno,
                               string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// Queries by protocolo like ConsultaSituacaoLoteRPS, but returns only listaMensagemRetorno
        /// beside the string result.
        /// </summary>
        [DispId(304)]
        string ConsultaLoteRPS(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados,
                               out int cResultado, out string msgResultado, string CNPJPrestador,  string IMPrestador,
                               string protocolo, out string listaMensagemRetorno,
                               string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// Has the widest filter set of the 300 block, covering prestador, tomador and
        /// intermediario identifiers. Every filter, the dates included, is a string.
        /// </summary>
        [DispId(305)]
        string ConsultaNFSe(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados,
                            out int cResultado, out string msgResultado, string CNPJPrestador, string IMPrestador,
                            string NumeroNfse, string DataInicial, string DataFinal,
                            string CNPJTomador, string CPFTomador, string IMTomador,
                            string RSIntermediario, string CNPJIntermediario, string CPFIntermediario, string IMIntermediario,
                            out string listaMensagemRetorno,
                            string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// Besides the usual outputs, returns sucesso and dataHoraCancelamento, both as strings.
        /// </summary>
        [DispId(306)]
        string CancelaNFSe(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados,
                           out int cResultado, out string msgResultado, string CNPJPrestador, string IMPrestador,
                           string numeroNFSe, string codigoMunicipio, string codigoCancelamento, string motivoCancelamento,
                           out string sucesso, out string dataHoraCancelamento, out string listaMensagemRetorno,
                           string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// Breaks the 300 layout: the status is the int return, msgCabec and msgRetWS are extra
        /// outputs, and there is neither versao nor cResultado.
        /// </summary>
        [DispId(401)]
        int GerarNFSe(string cMunicipio, string nomeCertificado, int tipoAmbiente, out string msgCabec, ref string msgDados,
                                      out string msgRetWS, out string msgResultado,
                                      string proxy, string usuario, string senha, string licenca);

        [DispId(450)]
        string AssinarURI(string XMLString, string URI, string NomeCertificado, out Int32 cResultado, out string msgResultado);

        /// <summary>
        /// Same as geraLoteRPS with tipoLote added as the first parameter. geraLoteRPSAVMB_v2
        /// extends this list further.
        /// </summary>
        [DispId(500)]
        string geraLoteRPS_v2(string tipoLote, string LoteRPSTXT, string nroLote, string nomeCertificado, string cMunicipio, out int resultado, out string msgResultado, out string erros, string licenca);

        /// <summary>
        /// Same parameters as EnviaLoteRPS plus SoapMsgTx and SoapMsgRx, which are placed just
        /// before proxy. Those two outputs appear on every member of the 500 and 600 blocks except
        /// the lot generators.
        /// </summary>
        [DispId(501)]
        string EnviaLoteRPS_v2(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados,
                               out int cResultado, out string msgResultado, string CNPJPrestador, out string numeroLote,
                               out string dataRecebimento, out string protocolo, out string listaMensagemRetorno,
                               out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// The synchronous variant adds listaNFSe, listaMensagemAlertaRetorno and
        /// listaMensagemRetornoLote around listaMensagemRetorno. All of them are strings.
        /// </summary>
        [DispId(502)]
        string EnviaLoteRPSSincrono_v2(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados,
                                       out int cResultado, out string msgResultado, string CNPJPrestador, out string numeroLote,
                                       out string dataRecebimento, out string protocolo, out string listaNFSe, out string listaMensagemAlertaRetorno, out string listaMensagemRetorno, out string listaMensagemRetornoLote, 
                                       out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// listaMensagemRetorno comes before listaMensagemAlertaRetorno here, the reverse of
        /// EnviaLoteRPSSincrono_v2. Positional callers must not copy the order from that member.
        /// </summary>
        [DispId(503)]
        string GerarNFSeEnvio_v2(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados,
                                 out int cResultado, out string msgResultado, out string listaNFSe, out string listaMensagemRetorno, out string listaMensagemAlertaRetorno,
                                 out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// msgDados is out here, unlike the ref in EnviaLoteRPS_v2, so anything the caller places
        /// in it is never read. A cancellation reason is also absent, unlike CancelaNFSe.
        /// </summary>
        [DispId(504)]
        string CancelaNFSe_v2(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, out string msgDados, out int cResultado, out string msgResultado,
                              string CNPJPrestador, string IMPrestador,
                              string numeroNFSe, string codigoMunicipio, string codigoCancelamento, out string nfseCancelamento, out string dataHoraCancelamento, out string listaMensagemRetorno,
                              out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// Combines the cancellation inputs with novoRPS. It returns both the substituting note
        /// (with its number and verification code) and the substituted one.
        /// </summary>
        [DispId(505)]
        string SubstituirNFSe_v2(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, out string msgDados, out int cResultado, out string msgResultado,
                         string CNPJPrestador, string IMPrestador,
                         string numeroNfse, string codigoMunicipio, string codigoCancelamento, string novoRPS, out string NfseSubstituidora, out string numeroNfseSubstituidora, out string codigoVerificacao, out string nfseSubstituida,
                         out string listaMensagemAlertaRetorno, out string listaMensagemRetorno, out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// Takes protocolo and returns situacao together with the same three message lists as the
        /// synchronous send. msgDados is out-only.
        /// </summary>
        [DispId(506)]
        string ConsultaLoteRPS_v2(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, out string msgDados,
                       out int cResultado, out string msgResultado, string CNPJPrestador, string IMPrestador,
                       string protocolo, out string situacao, out string listaNFSe, out string listaMensagemAlertaRetorno, out string listaMensagemRetorno, out string listaMensagemRetornoLote,
                       out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// Mirrors ConsultaNFSeRPS in its inputs, but msgDados is out and listaNFSe is added before
        /// the message list.
        /// </summary>
        [DispId(507)]
        string ConsultaNFSeRPS_v2(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, out string msgDados,
                       out int cResultado, out string msgResultado, string CNPJPrestador, string IMPrestador,
                       string numeroRPS, string serieRPS, string tipoRPS,  out string listaNFSe, out string listaMensagemRetorno,
                       out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// Page control is string based: pagina goes in and proximaPagina comes out, beside
        /// listaNFSe. Emission and competence periods each take a start and an end string.
        /// </summary>
        [DispId(508)]
        string ConsultaNFSeServicoPrestado_v2(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, out string msgDados,
           out int cResultado, out string msgResultado, string CNPJPrestador, string IMPrestador,
           string NumeroNfse, string DataInicialEmissao, string DataFinalEmissao,
           string DataInicialCompetencia, string DataFinalCompetencia, string CNPJTomador,
           string CPFTomador, string IMTomador, string CNPJIntermediario, string CPFIntermediario,
           string IMIntermediario, string pagina, out string listaNFSe, out string proximaPagina, out string listaMensagemRetorno,
           out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);

         /// <summary>
         /// Extends the prestado query with CNPJConsulente, CPFConsulente and IMConsulente, plus
         /// CPFPrestador, all placed before the prestador fields.
         /// </summary>
         [DispId(509)]
         string ConsultaNFSeServicoTomado_v2(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, out string msgDados,
           out int cResultado, out string msgResultado, string CNPJConsulente, string CPFConsulente, string IMConsulente, string CNPJPrestador, string CPFPrestador, string IMPrestador,
           string NumeroNfse, string DataInicialEmissao, string DataFinalEmissao,
           string DataInicialCompetencia, string DataFinalCompetencia, string CNPJTomador,
           string CPFTomador, string IMTomador, string CNPJIntermediario, string CPFIntermediario,
           string IMIntermediario, string pagina, out string listaNFSe, out string proximaPagina, out string listaMensagemRetorno,
           out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// Selects notes by NumeroNfseInicial and NumeroNfseFinal, both strings, and uses the same
        /// pagina and proximaPagina pair as the other paged queries.
        /// </summary>
        [DispId(510)]
        string ConsultaNFSeFaixa_v2(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, out string msgDados,
                      out int cResultado, out string msgResultado, string CNPJPrestador, string IMPrestador,
                      string NumeroNfseInicial, string NumeroNfseFinal, string pagina,
                      out string listaNFSe, out string proximaPagina, out string listaMensagemRetorno,
                      out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);

        [DispId(511)]
        string geraLoteRPSSP2(string LoteRPSTXT, string nroLote, string CNPJRemetente, string nomeCertificado, string cMunicipio, out int resultado, out string msgResultado, out string erros, string licenca);

        /// <summary>
        /// Same as geraLoteRPS_v2 with token inserted after cMunicipio. Later positional arguments
        /// shift by one.
        /// </summary>
        [DispId(512)]
        string geraLoteRPSAVMB_v2(string tipoLote, string LoteRPSTXT, string nroLote, string nomeCertificado, string cMunicipio, string token, out int resultado, out string msgResultado, out string erros, string licenca);

        /// <summary>
        /// In the 600 block, each member has the same parameter list as the 500 member with the
        /// same last two digits; for example 601 matches 501 and 604 matches 504.
        /// </summary>
        [DispId(601)]
        string EnviaLoteRPS20x(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados,
                               out int cResultado, out string msgResultado, string CNPJPrestador, out string numeroLote,
                               out string dataRecebimento, out string protocolo, out string listaMensagemRetorno,
                               out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);

        [DispId(602)]
        string EnviaLoteRPSSincrono20x(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados,
                                       out int cResultado, out string msgResultado, string CNPJPrestador, out string numeroLote,
                                       out string dataRecebimento, out string protocolo, out string listaNFSe, out string listaMensagemAlertaRetorno, out string listaMensagemRetorno, out string listaMensagemRetornoLote,
                                       out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);

        [DispId(603)]
        string GerarNFSeEnvio20x(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, ref string msgDados,
                                 out int cResultado, out string msgResultado, out string listaNFSe, out string listaMensagemRetorno, out string listaMensagemAlertaRetorno,
                                 out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// msgDados is out-only here, exactly as in CancelaNFSe_v2.
        /// </summary>
        [DispId(604)]
        string CancelaNFSe20x(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, out string msgDados, out int cResultado, out string msgResultado,
                        string CNPJPrestador, string IMPrestador,
                        string numeroNFSe, string codigoMunicipio, string codigoCancelamento, out string nfseCancelamento, out string dataHoraCancelamento, out string listaMensagemRetorno,
                        out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);
                        
        [DispId(606)]
        string ConsultaLoteRPS20x(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, out string msgDados,
                        out int cResultado, out string msgResultado, string CNPJPrestador, string IMPrestador,
                        string protocolo, out string situacao, out string listaNFSe, out string listaMensagemAlertaRetorno, out string listaMensagemRetorno, out string listaMensagemRetornoLote,
                        out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);

        [DispId(607)]
        string ConsultaNFSeRPS20x(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, out string msgDados,
                        out int cResultado, out string msgResultado, string CNPJPrestador, string IMPrestador,
                        string numeroRPS, string serieRPS, string tipoRPS, out string listaNFSe, out string listaMensagemRetorno,
                        out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);

        /// <summary>
        /// Uses the same string paging pair as ConsultaNFSeServicoPrestado_v2.
        /// </summary>
        [DispId(608)]
        string ConsultaNFSeServicoPrestado20x(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, out string msgDados,
                        out int cResultado, out string msgResultado, string CNPJPrestador, string IMPrestador,
                        string NumeroNfse, string DataInicialEmissao, string DataFinalEmissao,
                        string DataInicialCompetencia, string DataFinalCompetencia, string CNPJTomador,
                        string CPFTomador, string IMTomador, string CNPJIntermediario, string CPFIntermediario,
                        string IMIntermediario, string pagina, out string listaNFSe, out string proximaPagina, out string listaMensagemRetorno,
                        out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);

        [DispId(609)]
        string ConsultaNFSeServicoTomado20x(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, out string msgDados,
                        out int cResultado, out string msgResultado, string CNPJConsulente, string CPFConsulente, string IMConsulente, string CNPJPrestador, string CPFPrestador, string IMPrestador,
                        string NumeroNfse, string DataInicialEmissao, string DataFinalEmissao,
                        string DataInicialCompetencia, string DataFinalCompetencia, string CNPJTomador,
                        string CPFTomador, string IMTomador, string CNPJIntermediario, string CPFIntermediario,
                        string IMIntermediario, string pagina, out string listaNFSe, out string proximaPagina, out string listaMensagemRetorno,
                        out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);

        [DispId(610)]
        string ConsultaNFSeFaixa20x(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, out string msgDados,
                        out int cResultado, out string msgResultado, string CNPJPrestador, string IMPrestador,
                        string NumeroNfseInicial, string NumeroNfseFinal, string pagina,
                        out string listaNFSe, out string proximaPagina, out string listaMensagemRetorno,
                        out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca);
    }
}
