/*
 * Declares the COM-facing contract of the NFe_DLL library: one interface whose members each wrap a
 * whole operation behind a single call. Inputs go in as plain strings, ints, doubles and bools,
 * and results come back through out and ref parameters alongside a bool, string or int return
 * value. The interface declares no properties, so nothing in the contract carries state between
 * calls. Values that link operations, such as a nroRecibo handed out by one method and taken by
 * another, pass through the caller's own variables. Most operations report a numeric status in
 * cStat or a similarly named int, plus a text result. The Guid and DispId attributes fix
 * identities that COM clients bind to, so the shape of this interface is part of its binary
 * contract.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace NFe_DLL
{
    /// <summary>
    /// The Guid pins the interface identifier that COM clients query for. Clients built against it
    /// rely on the member order and signatures as declared. Changing a signature, or inserting or
    /// removing a member above another, changes the layout those clients expect while the
    /// identifier stays the same, so any such change needs the identifier treated as part of the
    /// edit.
    /// </summary>
    [Guid("20318D57-A63F-4095-AC1D-12D009C8CC07")]
    public interface INFeDLL
    {
        /// <summary>
        /// Returns a string and fills seven out values: the request and reply texts in msgDados and
        /// msgRetWS, cStat, msgResultado, and nroRecibo, dhRecbto and tMed. BuscarGNRE and
        /// NFeBuscarLoteV3 take a string input named nroRecibo, so a caller can pass this value on
        /// without conversion. assincrono is the only parameter with a default. A caller may omit
        /// it and gets false.
        /// </summary>
        string NFeEnviar(string siglaWS,
                  string arquivoXML,
                  string versao,
                  out string msgDados,
                  out string msgRetWS,
                  out int cStat,
                  out string msgResultado,
                  out string nroRecibo,
                  out string dhRecbto,
                  out string tMed,
                  string proxy,
                  string usuarioProxy,
                  string senha,
                  string licenca,
                  string arquivoAutorizado,
                  string nomeCertificado,
                  bool assincrono = false);

        #region NFEATORINTER_RET_TYPES
        /// <summary>
        /// All input travels in one string passed by ref. The caller must initialise it and should
        /// expect its contents may differ on return, while the bool reports the outcome. Each
        /// explicit DispId in this interface equals 1610743808 plus the member's zero-based
        /// position. This member is at position 1, and 1610743808 + 1 = 1610743809. The ids are
        /// pinned, so inserting a member earlier would not move them, but it would break that
        /// pattern.
        /// </summary>
        [DispId(1610743809)]
        bool NFeEnviarAtorInter(ref string XmlvParams);
        #endregion
        #region NFECENFE_RET_TYPES
        /// <summary>
        /// Uses the same single ref string form as NFeEnviarAtorInter but returns a string instead
        /// of a bool. At position 2 its id is 1610743808 + 2 = 1610743810. Any code that switches
        /// between the two must handle the different return type.
        /// </summary>
        [DispId(1610743810)]
        string NFeEnviarCENFE(ref string XmlvParams);
        #endregion

        /// <summary>
        /// Takes the document through pathNomeArquivoXML rather than as inline text, and selects
        /// the environment with the int tipoAmbiente. It returns a bool and fills cStat, the
        /// message outs, nroRecibo, dhRecibo and tEstProc. The proxy, usuario and senha inputs come
        /// after every out, so positional callers must supply all out variables before the proxy
        /// settings.
        /// </summary>
        bool EnviarGNRE(int tipoAmbiente,
                        string nomeCertificado,
                        string pathNomeArquivoXML,
                        string versao,
                        string licenca,
                        out string msgDados,
                        out string msgRetWS,
                        out string msgResultado,
                        out int cStat,
                        out string nroRecibo,
                        out string dhRecibo,
                        out string tEstProc,
                        string proxy,
                        string usuario,
                        string senha);

        /// <summary>
        /// Mixes inputs between outputs. nroRecibo is an input placed after three outs, and
        /// nomeCompletoArqRetornoXML is the last input. COM callers that pass arguments by position
        /// must follow this exact order. Besides msgRetWS it returns a second reply text,
        /// msgRetWSTxt.
        /// </summary>
        bool BuscarGNRE(int tipoAmbiente,
                        string nomeCertificado,
                        string versao,
                        string licenca,
                        out string msgDados,
                        out string msgRetWS,
                        out string msgRetWSTxt,
                        string nroRecibo,
                        out int cStat,
                        out string msgResultado,
                        string proxy,
                        string usuario,
                        string senha,
                        string nomeCompletoArqRetornoXML);

        /// <summary>
        /// Shares the trailing nomeCompletoArqRetornoXML input with BuscarGNRE and adds UF and
        /// codReceita as string inputs. Unlike EnviarGNRE and BuscarGNRE, it takes and returns no
        /// recibo. The only outputs are the two message texts, cStat and msgResultado.
        /// </summary>
        bool ConsultarConfigGNRE(int tipoAmbiente,
                                 string nomeCertificado,
                                 string versao,
                                 string licenca,
                                 out  string msgDados,
                                 out string msgRetWS,
                                 string UF,
                                 string codReceita,
                                 out int cStat,
                                 out string msgResultado,
                                 string proxy,
                                 string usuario,
                                 string senha,
                                 string nomeCompletoArqRetornoXML);

        /// <summary>
        /// NSU goes in as a string, and ultNSU, maxNSU and NSUXML come back as strings. Leading
        /// zeros and width therefore survive the call untouched. Because ultNSU has the same type
        /// as the NSU input, a caller can feed one call's result into the next without converting
        /// it. qtdeDocto is the only count returned as an int. consultarNSU is a plain bool switch
        /// passed in the middle of the list.
        /// </summary>
        string NFeDistribuirDFe(string siglaWS,
                                int tipoAmbiente,
                                string nomeCertificado,
                                string versao,
                                out string msgDados,
                                out string msgRetWS,
                                out int cStat,
                                out string msgResultado,
                                string CNPJ,
                                string cUF,
                                string NSU,
                                out string verAplic,
                                out string dhResp,
                                out string ultNSU,
                                out string maxNSU,
                                out string NSUXML,
                                out string schemaXML,
                                out int qtdeDocto,
                                bool consultarNSU,
                                string proxy,
                                string usuario,
                                string senha,
                                string licenca);

        /// <summary>
        /// Looks up by CNPJ and chaveNFe. It returns the same NSUXML and schemaXML pair as
        /// NFeDistribuirDFe plus verAplic, but it has no NSU input, no ultNSU or maxNSU, and no
        /// document count. The return value is a string, like NFeDistribuirDFe, rather than the
        /// bool used by the GNRE members.
        /// </summary>
        string NFeConsultarChNFe(string siglaWS,
                                 int tipoAmbiente,
                                 string nomeCertificado,
                                 string versao,
                                 out string msgDados,
                                 out string msgRetWS,
                                 out int cStat,
                                 out string msgResultado,
                                 string CNPJ,
                                 string chaveNFe,
                                 out string verAplic,
                                 out string NSUXML,
                                 out string schemaXML,
                                 string proxy,
                                 string usuario,
                                 string senha,
                                 string licenca);

        /// <summary>
        /// Takes the sequence nroCancCE as an int and nProtEvento as a string, and returns
        /// nroProtocolo and dhProtocolo as strings. dhEvento is plain text, so the contract fixes
        /// no date format; the caller and implementation must agree on it. pathArqXMLRetorno is the
        /// last input, after the proxy and license values.
        /// </summary>
        string NFeEnviarCancCENFe(string siglaWS,
                                  int tipoAmbiente,
                                  string nomeCertificado,
                                  string versao,
                                  out string msgDados,
                                  out string msgRetWS,
                                  out int cStat,
                                  out string msgResultado,
                                  string chaveNFe,
                                  string dhEvento,
                                  int nroCancCE,
                                  string verAplic,
                                  string nProtEvento,
                                  out string nroProtocolo,
                                  out string dhProtocolo,
                                  string proxy,
                                  string usuario,
                                  string senha,
                                  string licenca,
                                  string pathArqXMLRetorno);

        /// <summary>
        /// Unlike most send and query members, this one has no msgRetWS out. Its extra outputs are
        /// cMsg and xMsg, and the final input, sArquivoXML, follows the proxy credentials. Of this
        /// member and NFeEnviar, this one returns a string and takes a nroRecibo input.
        /// </summary>
        string NFeBuscarLoteV3(string siglaWS,
                               int tipoAmbiente,
                               string nomeCertificado,
                               string versao,
                               out string msgDados,
                               out int cStat,
                               out string msgResultado,
                               string nroRecibo,
                               out string cMsg,
                               out string xMsg,
                               string proxy,
                               string usuario,
                               string senha,
                               string sArquivoXML);

        /// <summary>
        /// Takes no environment, web-service, proxy or license arguments, only file, certificate
        /// and QR-related strings. indSinc and versaoQRCode are strings rather than bool or int, so
        /// their meaning is a text convention between caller and implementation. Outputs are the
        /// signed XML, cStat, msgResultado, lote and urlNFCe.
        /// </summary>
        bool AssinarNFCE400(string arquivoXMLPathOrigem,
                            string NomeCertificado,
                            string idToken,
                            string CSC,
                            string versaoQRCode,
                            string URLConsulta,
                            string urlChave,
                            string indSinc,
                            out string xmlAssinado,
                            out int cStat,
                            out string msgResultado,
                            out string lote,
                            out string urlNFCe);

        /// <summary>
        /// msgDados is ref here, while the other members declare it out. A caller must therefore
        /// initialise it before the call, and its value may be read and replaced. C# requires
        /// optional parameters last, so the out XMLRet comes before the three optional strings.
        /// Those strings default to empty, and callers may omit any trailing run of them.
        /// </summary>
        bool CancelarNFeEv(string siglaWS,
                           int tipoAmbiente,
                           string nomeCertificado,
                           string versao,
                           ref string msgDados,
                           out string msgRetWS,
                           out int cStat,
                           out string msgResultado,
                           string chaveNFe,
                           string nProtocolo,
                           string justificativa,
                           string dhEvento,
                           out string nProtocoloCanc,
                           out string dProtocoloCanc,
                           string proxy,
                           string usuario,
                           string senha,
                           string licenca,
                           out string XMLRet,
                           string pathXMLAutorizado = "",
                           string pathXMLPedido = "",
                           string DataHoraAutorizacao = "");

        /// <summary>
        /// Identifies the subject with an int tipoDocumento and a string documento. The status out
        /// cStat comes before the message outs here. Unlike the send operations, it takes no
        /// licenca.
        /// </summary>
        bool ConsultarCadastro(string siglaWS,
                               int tipoAmbiente,
                               int tipoDocumento,
                               string documento,
                               string nomeCertificado,
                               string versao,
                               out int cStat,
                               out string msgDados,
                               out string msgRetWS,
                               out string msgResultado,
                               string proxy,
                               string usuario,
                               string senha);

        /// <summary>
        /// Here cStat comes right after versao and before msgDados. In NFeEnviar it follows
        /// msgRetWS. Callers binding by position have to follow each member's own order, because
        /// outs of the same type in swapped places compile silently in the wrong slot.
        /// </summary>
        bool ConsultarNFe(string siglaWS,
                          int tipoAmbiente,
                          string nomeCertificado,
                          string versao,
                          out int cStat,
                          out string msgDados,
                          out string msgRetWS,
                          out string msgResultado,
                          string chaveNFe,
                          string proxy,
                          string usuario,
                          string senha);

        /// <summary>
        /// Takes both siglaWS and siglaUF but no document or key, only environment, certificate,
        /// version and proxy settings. Its outputs follow the same cStat-first order as
        /// ConsultarNFe, and it takes no licenca.
        /// </summary>
        bool ConsultarStatus(string siglaWS,
                             string siglaUF,
                             int tipoAmbiente,
                             string nomeCertificado,
                             string versao,
                             out int cStat,
                             out string msgDados,
                             out string msgRetWS,
                             out string msgResultado,
                             string proxy,
                             string usuario,
                             string senha);

        /// <summary>
        /// Returns two status channels: cStat with msgResultado, and statusGravacao with
        /// msgRetGravacao. xmlRetornoAutorizado comes back as a separate out. nSeqEvento and the
        /// trailing textoAcentuado are ints, and dataCorrecao is a string, so no date type crosses
        /// the interface. pathCompletoXMLAutorizado is an input placed between the outs and the
        /// proxy values.
        /// </summary>
        bool EnviarCCe(string siglaWS,
                       int tipoAmbiente,
                       string nomeCertificado,
                       string versao,
                       out string msgDados,
                       out string msgRetWS,
                       out int cStat,
                       out string msgResultado,
                       string chaveNFe,
                       string textoCorrecao,
                       int nSeqEvento,
                       string dataCorrecao,
                       out string nroProtocolo,
                       out string dhProtocolo,
                       out string xmlRetornoAutorizado,
                       out string msgRetGravacao,
                       out int statusGravacao,
                       string pathCompletoXMLAutorizado,
                       string proxy,
                       string usuario,
                       string senha,
                       string licenca,
                       int textoAcentuado);

        #region NFECANCPEDPRORROG_RET_TYPES
        /// <summary>
        /// Another member whose whole input and output share one ref string, returning bool. At
        /// position 16 its pinned id is 1610743808 + 16 = 1610743824.
        /// </summary>
        [DispId(1610743824)]
        bool EnviarCancPedProrrog(ref string XmlvParams);
        #endregion

        /// <summary>
        /// Every setting is a string, including portaSMTP, SSL, HTML, confirmacao and timeOut.
        /// EnviarEmailV2 takes the port, encryption, HTML, confirmation and timeout as ints
        /// instead. Recipient lists, BCC lists and attachments each arrive as one string, and the
        /// contract defines no separator within them. This version has no license or document
        /// inputs.
        /// </summary>
        bool EnviarEmail(string emailRemetente,
                         string nomeRemetente,
                         string emailsDestinatarios,
                         string emailBCCs,
                         string assunto,
                         string mensagem,
                         string anexos,
                         string SMTP,
                         string portaSMTP,
                         string SSL,
                         string SMTPUsuario,
                         string SMTPSenha,
                         string HTML,
                         string confirmacao,
                         string timeOut,
                         out int cStat,
                         out string msgResultado);

        /// <summary>
        /// Takes both an origin and a destination path plus dhEvento as text. It returns the EPEC
        /// XML, a protocol number and time, and listaChaveNFePendentes as a single string. Like
        /// EnviarCCe, it reports a write status through statusGravacao and msgRetGravacao
        /// separately from cStat.
        /// </summary>
        bool EnviarEPEC(string siglaWS,
                        int tipoAmbiente,
                        string nomeCertificado,
                        string versao,
                        string pathCompletoXMLOrigem,
                        string pathCompletoXMLDestino,
                        string dhEvento,
                        out string msgDados,
                        out string msgRetWS,
                        out string XMLEPEC,
                        out int cStat,
                        out string msgResultado,
                        out string nProtocoloEPEC,
                        out string dhProtocoloEPEC,
                        out string listaChaveNFePendentes,
                        out string msgRetGravacao,
                        out int statusGravacao,
                        string proxy,
                        string usuario,
                        string senha,
                        string licenca);

        /// <summary>
        /// Parameter names are abbreviated here, and versao sits after all the outs instead of
        /// fourth as in the sibling members. The protocol number and time share one out string,
        /// numProtDhProt. cStat is the last out, and seqEvent, an int, is the final input.
        /// </summary>
        bool EnviarManDest(string siglaWS,
                           int tpAmb,
                           string nmCertif,
                           out string msgDados,
                           out string msgRetWS,
                           out string msgResul,
                           string chNFe,
                           string CNPJAutor,
                           string dhEvent,
                           string tpEvent,
                           string justific,
                           out string numProtDhProt,
                           out string XMLRet,
                           out string msgRetGrav,
                           out int statusGrav,
                           out int cStat,
                           string versao,
                           string proxy,
                           string usu,
                           string pw,
                           string lic,
                           string arqXMLRet,
                           string arqXMLPed,
                           int seqEvent);

        #region NFEENVPEDPRORROG_RET_TYPES
        /// <summary>
        /// Single ref string in, bool out, like EnviarCancPedProrrog. At position 20 the pinned id
        /// is 1610743808 + 20 = 1610743828.
        /// </summary>
        [DispId(1610743828)]
        bool EnviarPedProrrog(ref string XmlvParams);

        /// <summary>
        /// Has no DispId. It takes numItem and qtdeItens as strings and returns a string, with no
        /// certificate, network or status parameters. Both values are text, so any numeric check is
        /// left to the implementation.
        /// </summary>
        string itemPedProrrog(string numItem,
                              string qtdeItens);
        #endregion

        #region NFEINUTILIZARNROSNFE_RET_TYPES
        /// <summary>
        /// Uses the same ref string form as the other single-parameter members but carries no
        /// DispId attribute, unlike NFeEnviarAtorInter, NFeEnviarCENFE, EnviarCancPedProrrog,
        /// EnviarPedProrrog and EnviarIENFe.
        /// </summary>
        bool InutilizarNroNF(ref string XmlvParams);
        #endregion

        /// <summary>
        /// nomeCertificado is ref, so the caller's value goes in and may come back replaced. The
        /// result comes back as an int return value rather than a bool or an out cStat, with text
        /// in msgResultado.
        /// </summary>
        int PegarNomeCertificado(ref string nomeCertificado,
                                  out string msgResultado);

        /// <summary>
        /// Shares the ref nomeCertificado and int return of PegarNomeCertificado and adds holder,
        /// CNPJ, serial number, issuer and both validity limits. The validity dates are strings, so
        /// any date parsing is the caller's job.
        /// </summary>
        int PegarDadosCertificado(ref string nomeCertificado,
                                  out string msgResultado,
                                  out string Titular,
                                  out string CNPJ,
                                  out string numSerie,
                                  out string nomeEmissor,
                                  out string iniValidade,
                                  out string fimValidade);

        /// <summary>
        /// Takes what to sign as tagAssinar and the file as pathCompletoXMLAssinar, the last
        /// parameter. It returns the signed XML text in xmlRetornoAssinado, with cStat and the
        /// statusGravacao and msgRetGravacao pair as separate status channels.
        /// </summary>
        bool Assinar(string tagAssinar,
                     string nomeCertificado,
                     out int cStat,
                     out string msgResultado,
                     out string xmlRetornoAssinado,
                     out string msgRetGravacao,
                     out int statusGravacao,
                     string pathCompletoXMLAssinar);

        /// <summary>
        /// Every option is a string: the emitter data, receipt, invoice, ISSQN and DPEC sections,
        /// the item separator and opcoesSaida. The contract therefore fixes no format for them.
        /// Only cStat and msgResultado come back; the generated PDF itself is not returned through
        /// a parameter.
        /// </summary>
        bool GerarPdfDANFE(      string arquivoXMLPathOrigem,
                                 string dadosEmissor,
                                 string quadroRecibo,
                                 string quadroFatura,
                                 string quadroISSQN,
                                 string DPEC,
                                 string separadorItem,
                                 string opcoesSaida,
                                 out int cStat,
                                 out string msgResultado);

        /// <summary>
        /// Has no cStat. Only the bool return and msgResultado report the outcome, and the result
        /// XML arrives in XMLGrupoInformacao. chaveNFes is a single string even though its name is
        /// plural, so any list inside it follows a text convention.
        /// </summary>
        bool GerarHashCSRT(string CNPJ,
                           string xContato,
                           string email,
                           string fone,
                           string IdCSRT,
                           string CSRT,
                           string chaveNFes,
                           out string msgResultado,
                           out string XMLGrupoInformacao);

        /// <summary>
        /// The out fields match those of PegarDadosCertificado (titular, CNPJ, serial, issuer and
        /// both validity dates). The input here is XML text rather than a certificate name, and
        /// cStat comes last with a bool return instead of an int.
        /// </summary>
        bool ValidarAssinatura(string XML,
                               out string msgResultado,
                               out string titular,
                               out string CNPJ,
                               out string nroSerie,
                               out string emissor,
                               out string inicioValidade,
                               out string fimValidade,
                               out int cStat);

        /// <summary>
        /// Types the port, encryption choice, HTML flag, confirmation and timeout as ints, where
        /// EnviarEmail takes all of them as strings. cnpjcpf and licenca follow the outs, so
        /// positional callers pass cStat and msgResultado variables before them.
        /// </summary>
        bool EnviarEmailV2(   string emailRemetente,
                                string nomeRemetente,
                                string emailsDestinatario,
                                string emailsBCC,
                                string assunto,
                                string mensagem,
                                string anexo,
                                string smtpCliente,
                                int smtpPorta,
                                string smtpUsuario,
                                string smtpSenha,
                                int tipoCriptografia,
                                int HTML,
                                int confirmacao,
                                int timeOut,
                                out int cStat,
                                out string msgResultado,
                                string cnpjcpf,
                                string licenca);
        
        /// <summary>
        /// Alternates inputs and outputs. pathXMLNFeAssinado comes first, then the protocol outputs
        /// and cStat, then nomeCertificado as an input. pathXMLNFeProcNFe and siglaWS are inputs
        /// near the end, and retXml is the last out. Status appears twice, through cStat with
        /// msgResultado and through statusGravacao with msgRetGravacao.
        /// </summary>
        bool CriarProcNFe(    string pathXMLNFeAssinado,
                                out string protocolo,
                                out string retCancNFe,
                                out int cStat,
                                string nomeCertificado,
                                out  string msgResultado,
                                out  string msgRetGravacao,
                                out int statusGravacao,
                                string proxy,
                                string usuario,
                                string senha,
                                string pathXMLNFeProcNFe,
                                string siglaWS,
                                out string retXml);

        /// <summary>
        /// An int tipoXML selects the kind of document checked at arquivoPath. Errors come back as
        /// one string, errosXML, with the int qtdeErros beside it, so a caller can test for zero
        /// errors without parsing the text.
        /// </summary>
        bool ValidarXML(     int tipoXML,
                                string arquivoPath,
                                out string msgResultado,
                                out int cStat,
                                out string errosXML,
                                out int qtdeErros);

        /// <summary>
        /// Takes no siglaWS or environment, only certificate, version, the GTIN and proxy values,
        /// and returns the product text plus NCM and three CEST outs. The final input is named
        /// cdLicenca, and the proxy password is pwProxy, where sibling members use licenca and
        /// senha. That difference only matters to callers using named arguments.
        /// </summary>
        bool ConsultarGTIN(  string nomeCertificado,
                             string versao,
                             string GTIN,
                             out string msgDados,
                             out string msgRetDadosWs,
                             out int cStat,
                             out  string msgRetLiteral,
                             out string dhResp,
                             out string xProduto,
                             out string NCM,
                             out string CEST,
                             out string CEST2,
                             out string CEST3,
                             string proxy,
                             string usuarioProxy,
                             string pwProxy,
                             string cdLicenca);

        /// <summary>
        /// nomeArq is ref, so it goes in and may be rewritten. The version and both dates come back
        /// as strings, and msgResultado carries the text result alongside the bool return.
        /// </summary>
        bool PegarInfoArquivo(ref string nomeArq,
                                    out string versaoArq,
                                    out string dataArquivo,
                                    out string dtUltAlteracao,
                                    out string msgResultado);

        #region NFEENVIOIENFE_RET_TYPES
        /// <summary>
        /// Single ref string with a bool return. At position 34 its pinned id is 1610743808 + 34 =
        /// 1610743842.
        /// </summary>
        [DispId(1610743842)]
        bool EnviarIENFe(ref string XmlvParams);
        #endregion

        #region NFECANCENVIOIENFE_RET_TYPES
        /// <summary>
        /// Although it is filed next to EnviarIENFe, this member takes a full parameter list
        /// instead of a ref string. nSeqCancIENFe is an int, and nrProtEventoIE and
        /// pathArqXMLRetorno are string inputs mixed among the outs. Its id, 1610743843, is the
        /// next value in the position pattern.
        /// </summary>
        [DispId(1610743843)]
        bool CancelarEnvioIENFe(string siglaWS,
                      int tpAmb,
                      string nmCertificado,
                      string versao,
                      out string retMsgDados,
                      out string retMsgRetWS,
                      out int cStat,
                      out string retMsgResultado,
                      string CNPJCPFAutor,
                      string chNFe,
                      string dhEvento,
                      int nSeqCancIENFe,
                      string verAplic,
                      string nrProtEventoIE,
                      out string retNroProtocolo,
                      out string dProtocolo,
                      string pathArqXMLRetorno,
                      out int retStatusGravacao,
                      out string retMsgRetGravacao,
                      out string retXMLProtocoloCancelamento,
                         string proxy,
                         string usuario,
                         string senha,
                         string licenca);
        #endregion

        #region NFEEVENTOECONF_RET_TYPES
        /// <summary>
        /// Takes the payment detail as the single string detPag and the sequence as the int
        /// nSeqECONF. Write status comes back in cStatGravacao and retMsgRetGravacao, separately
        /// from cStat, and retXML carries the returned XML.
        /// </summary>
        [DispId(1610743844)]
        bool EnviarECONF(string siglaWS,
                      int tpAmb,
                      string nmCertificado,
                      string versao,
                      out string retMsgDados,
                      out string retMsgRetWS,
                      out int cStat,
                      out string retMsgResultado,
                      string chNFe,
                      string detPag,
                      string dhEvento,
                      int nSeqECONF,
                      string verAplic,
                      out string nProtocolo,
                      out string dProtocolo,
                      string pathArqXMLRetorno,
                      out int cStatGravacao,
                      out string retMsgRetGravacao,
                      out string retXML,
                      string proxy,
                      string usuario,
                      string senha,
                      string licenca);
        #endregion

        #region NFECANCECONF_RET_TYPES
        /// <summary>
        /// nProtECONF is a string input of the same type as EnviarECONF's nProtocolo out, so one
        /// call's result can be passed to the other unchanged. siglaWS and tpAmb share a line. The
        /// rest of the list follows EnviarECONF's layout, with nSeqCancelaECONF as the int
        /// sequence.
        /// </summary>
        [DispId(1610743845)]
        bool CancelarECONFNFe(        string siglaWS, int tpAmb,
                                      string nmCertificado,
                                      string versao,
                                      out string retMsgDados,
                                      out string retMsgRetWS,
                                      out int cStat,
                                      out string retMsgResultado,
                                      string chNFe,
                                      string nProtECONF,
                                      string dhEvento,
                                      int nSeqCancelaECONF,
                                      string verAplic,
                                      out string nProtocolo,
                                      out string dProtocolo,
                                      string pathArqXMLRetorno,
                                      out int cStatGravacao,
                                      out string retMsgRetGravacao,
                                      out string retXML,
                                      string proxy,
                                      string usuario,
                                      string senha,
                                      string licenca);
        #endregion

        #region NFECONSULTATRIBUTOSPRODSERV_RET_TYPES
        /// <summary>
        /// Every product field, including valor, is a string, so decimal format is a text
        /// convention. token and licenca are separate inputs, and nTentativa, an int, is the final
        /// parameter. The result comes back as retXml with cStat and msgResultado.
        /// </summary>
        [DispId(1610743846)]
        bool BuscarCargaTributariaIBPTProduto(string token, string CNPJ, string Ncm, string uf, string codExcecaoNCM,
                            string descricao, string unidade, string valor, string gtin, string licenca, out string retXml,
                                                        out int cStat, out string msgResultado, int nTentativa);
        #endregion

        #region NFECONSULTADADOSCNPJ_RET_TYPES
        /// <summary>
        /// Reports status through an int named codRetorno and a text msgErro rather than cStat and
        /// msgResultado. The result arrives as one string, dadosEmpresa. It has three string inputs
        /// beyond the CNPJ: a token, a licensee CNPJ and a license key.
        /// </summary>
        [DispId(1610743847)]
        bool NFeConsultarDadosCNPJ(string CNPJ, out string dadosEmpresa, out string msgErro, out int codRetorno, string token, string CNPJLicenciado, string chLicenca);
        #endregion

        #region NFEEVENTOINFORMARPAGTO_RET_TYPES
        /// <summary>
        /// Returns a string and keeps two separate int outs, cStatGravacao and cStat, each with its
        /// own message. tpAutor is an int, and cOrgaoAutor is a string. pathXMLRetEvento is the
        /// last input before the outs begin.
        /// </summary>
        [DispId(1610743848)]
        string NFeInformarPagtoEv(string siglaWS, int tpAmb, string nomeCertificado, string versao, int tpAutor, string CNPJCPFAutor,
                               string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic, string pathXMLRetEvento,
                               out string msgResulGravacao, out int cStatGravacao, out string nProt, out string dProt, out string msgDados,
                               out string msgRetWS, out int cStat, out string msgResult, string proxy, string usuario, string senha, string licenca);
        #endregion
        #region NFEEVENTOSOLICITARAPROPCREDPTESUMIDO_RET_TYPES
        /// <summary>
        /// The environment value and the write status share one int passed by ref,
        /// tpAmbcStatGravacao. The caller must set it before the call and reads whatever value it
        /// holds afterwards, so it cannot keep the original input without a copy. The group data
        /// travels as the string gCredPres. Several event members below repeat this layout and
        /// differ mainly in that group string.
        /// </summary>
        [DispId(1610743849)]
        string NFeSolicitarApropCredPresumidoEv(string siglaWS, ref int tpAmbcStatGravacao,
                                                                        string nomeCertificado,
                                                                        string versao,
                                                                        int tpAutor,
                                                                        string CNPJCPFAutor,
                                                                        string cOrgaoAutor,
                                                                        string chaveNFe,
                                                                        string dhEvento,
                                                                        int nSeqEvento,
                                                                        string verAplic,
                                                                        string gCredPres,
                                                                        string pathXMLRetEvento,
                                                                        out string msgResulGravacao,
                                                                        out string nProt, out string dProt,
                                                                        out string msgDados,
                                                                        out string msgRetWS,
                                                                        out int cStat,
                                                                        out string msgResult,
                                                                        string proxy,
                                                                        string usuario,
                                                                        string senha,
                                                                        string licenca);
        #endregion
        #region NFEEVENTOGERARGCREDPTESUMIDO_RET_TYPES
        /// <summary>
        /// Takes an item number and amounts as doubles and returns a string. It has no certificate,
        /// proxy, license or status parameters. double is binary floating point, so an amount such
        /// as 0.1 reaches the implementation as its nearest binary value.
        /// </summary>
        [DispId(1610743850)]
        string NFeGerargCredPres(int nItem,
                                                     double      vBC,
                                                     string cCredPresgIBS,
                                                     double      pCredPresIBS,
                                                     double      vCredPresIBS,
                                                     string cCredPresgCBS,
                                                     double      pCredPresCBS,
                                                     double      vCredPresCBS);
        #endregion
        #region NFEEVENTODESTINARCONSUMOPESSOAL_RET_TYPES
        /// <summary>
        /// Same layout as NFeSolicitarApropCredPresumidoEv, with gConsumo as the group string and
        /// the shared ref int tpAmbcStatGravacao for environment in and write status out.
        /// </summary>
        [DispId(1610743851)]
        string NFeDestinarConsumoPessoalEv(string siglaWS, ref int tpAmbcStatGravacao,
                                                                       string nomeCertificado,
                                                                       string versao,
                                                                       int tpAutor,
                                                                       string CNPJCPFAutor,
                                                                       string cOrgaoAutor,
                                                                       string chaveNFe,
                                                                       string dhEvento,
                                                                       int nSeqEvento,
                                                                       string verAplic,
                                                                       string gConsumo,
                                                                       string pathXMLRetEvento,
                                                                       out string msgResulGravacao,
                                                                       out string nProt, out string dProt,
                                                                       out string msgDados,
                                                                       out string msgRetWS,
                                                                       out int cStat,
                                                                       out string msgResult,
                                                                       string proxy,
                                                                       string usuario,
                                                                       string senha,
                                                                       string licenca);
        /// <summary>
        /// Mixes value types: vIBS, vCBS and qConsumo are doubles, uConsumo and refNF are strings,
        /// and nItemRefNFe is an int, placed after refNF. Like the other generator members, it
        /// returns a string and takes no connection settings.
        /// </summary>
        [DispId(1610743852)]
        string NFeGerargConsumo(int nItem,
                                                     double      vIBS,
                                                     double      vCBS,
                                                     double      qConsumo,
                                                     string       uConsumo,
                                                     string       refNF,
                                                     int         nItemRefNFe);
        #endregion
        #region NFEEVENTOPERECIMENTOOUPERDAROUBOOUFURTOFOB_RET_TYPES
        /// <summary>
        /// Same event layout again, with gPerecimento as the group string. The shared ref int
        /// tpAmbcStatGravacao carries the environment in and the write status out, and cStat is a
        /// separate out.
        /// </summary>
        [DispId(1610743853)]
        string NFeInfPerecimentoPerdaRouboFurtoFOBEv(string siglaWS, ref int tpAmbcStatGravacao,
                                                                                    string nomeCertificado,
                                                                                    string versao,
                                                                                    int tpAutor,
                                                                                    string CNPJCPFAutor,
                                                                                    string cOrgaoAutor,
                                                                                    string chaveNFe,
                                                                                    string dhEvento,
                                                                                    int nSeqEvento,
                                                                                    string verAplic,
                                                                                    string gPerecimento,
                                                                                    string pathXMLRetEvento,
                                                                                    out string msgResulGravacao,
                                                                                    out string nProt, out string dProt,
                                                                                    out string msgDados,
                                                                                    out string msgRetWS,
                                                                                    out int cStat,
                                                                                    out string msgResult,
                                                                                    string proxy,
                                                                                    string usuario,
                                                                                    string senha,
                                                                                    string licenca);
        /// <summary>
        /// Takes one IBS and CBS amount pair plus a quantity and unit, with only the unit as a
        /// string. It returns a string.
        /// </summary>
        [DispId(1610743854)]
        string NFeGerargPerecimentoFOB(int nItem,
                                                          double vIBS,
                                                          double vCBS,
                                                          double qPerecimento,
                                                          string uPerecimento);
        /// <summary>
        /// Identical in parameter list to NFeInfPerecimentoPerdaRouboFurtoFOBEv; only the member
        /// name and id, 1610743855, differ. Any change to one list should be mirrored in the other
        /// if callers switch between them.
        /// </summary>
        [DispId(1610743855)]
        string NFeInfPerecimentoPerdaRouboFurtoCIFEv(string siglaWS, ref int tpAmbcStatGravacao,
                                                                                    string nomeCertificado,
                                                                                    string versao,
                                                                                    int tpAutor,
                                                                                    string CNPJCPFAutor,
                                                                                    string cOrgaoAutor,
                                                                                    string chaveNFe,
                                                                                    string dhEvento,
                                                                                    int nSeqEvento,
                                                                                    string verAplic,
                                                                                    string gPerecimento,
                                                                                    string pathXMLRetEvento,
                                                                                    out string msgResulGravacao,
                                                                                    out string nProt, out string dProt,
                                                                                    out string msgDados,
                                                                                    out string msgRetWS,
                                                                                    out int cStat,
                                                                                    out string msgResult,
                                                                                   string proxy,
                                                                                    string usuario,
                                                                                    string senha,
                                                                                    string licenca);
        /// <summary>
        /// Unlike the FOB generator, this takes two IBS and CBS pairs: vIBSgPerecimento and
        /// vCBSgPerecimento before the quantity and unit, then vIBS and vCBS last. Mixing them up
        /// is not caught by the compiler, since all four are doubles.
        /// </summary>
        [DispId(1610743856)]
        string NFeGerargPerecimentoCIF(int nItem,
                                                         double vIBSgPerecimento,
                                                         double vCBSgPerecimento,
                                                         double qPerecimento,
                                                         string uPerecimento,
                                                         double vIBS,
                                                         double vCBS);
        #endregion
        #region NFEEVENTOACEITARDEBITO_RET_TYPES
        /// <summary>
        /// Puts indAceitacao, a string, in the slot where the other event members take a group
        /// string. In every other respect it follows the ref int tpAmbcStatGravacao layout of its
        /// neighbours.
        /// </summary>
        [DispId(1610743857)]
        string NFeAceitarDebitoEv(string siglaWS, ref int tpAmbcStatGravacao,
                                                                        string nomeCertificado,
                                                                        string versao,
                                                                        int tpAutor,
                                                                        string CNPJCPFAutor,
                                                                        string cOrgaoAutor,
                                                                        string chaveNFe,
                                                                        string dhEvento,
                                                                        int nSeqEvento,
                                                                        string verAplic,
                                                                        string indAceitacao,
                                                                        string pathXMLRetEvento,
                                                                        out string msgResulGravacao,
                                                                        out string nProt, out string dProt,
                                                                        out string msgDados,
                                                                        out string msgRetWS,
                                                                        out int cStat,
                                                                        out string msgResult, string proxy,
                                                                        string usuario,
                                                                        string senha,
                                                                        string licenca);
        #endregion
        #region NFEEVENTOIMOBILIZARITEM_RET_TYPES
        /// <summary>
        /// Event layout with gImobilizacao as the group string and the shared ref environment and
        /// write-status int. Its id, 1610743858, keeps the position pattern.
        /// </summary>
        [DispId(1610743858)]
        string NFeImobilizarItemEv(string siglaWS, ref int tpAmbcStatGravacao,
                                                                        string nomeCertificado,
                                                                        string versao,
                                                                        int tpAutor,
                                                                        string CNPJCPFAutor,
                                                                        string cOrgaoAutor,
                                                                        string chaveNFe,
                                                                        string dhEvento,
                                                                        int nSeqEvento,
                                                                        string verAplic,
                                                                        string gImobilizacao,
                                                                        string pathXMLRetEvento,
                                                                        out string msgResulGravacao,
                                                                        out string nProt, out string dProt,
                                                                        out string msgDados,
                                                                        out string msgRetWS,
                                                                        out int cStat,
                                                                        out string msgResult, string proxy,
                                                                        string usuario,
                                                                        string senha,
                                                                        string licenca);
        /// <summary>
        /// Generator with vIBS, vCBS and qImobilizado as doubles and uImobilizado as a string. It
        /// returns a string.
        /// </summary>
        [DispId(1610743859)]
        string NFeGerargImobilizacao(int nItem,
                                     double     vIBS,
                                     double     vCBS,
                                     double     qImobilizado,
                                     string     uImobilizado);
        #endregion
        #region NFEEVENTOSOLICITARAPROPCREDCOMBUSTIVEL_RET_TYPES
        /// <summary>
        /// Same event layout, taking the group as gConsumoComb. The write status returns through
        /// the ref int, and cStat is returned separately.
        /// </summary>
        [DispId(1610743860)]
        string NFeSolicitarApropCredCombivelEv(string siglaWS, ref int tpAmbcStatGravacao,
                                                                        string nomeCertificado,
                                                                        string versao,
                                                                        int tpAutor,
                                                                        string CNPJCPFAutor,
                                                                        string cOrgaoAutor,
                                                                        string chaveNFe,
                                                                        string dhEvento,
                                                                        int nSeqEvento,
                                                                        string verAplic,
                                                                        string gConsumoComb,
                                                                        string pathXMLRetEvento,
                                                                        out string msgResulGravacao,
                                                                        out string nProt, out string dProt,
                                                                        out string msgDados,
                                                                        out string msgRetWS,
                                                                        out int cStat,
                                                                        out string msgResult, string proxy,
                                                                        string usuario,
                                                                        string senha,
                                                                        string licenca);
        /// <summary>
        /// Generator with vIBS, vCBS and qComb as doubles and uComb as a string. It returns a
        /// string with no status outs.
        /// </summary>
        [DispId(1610743861)]
        string NFeGerargConsumoComb(int nItem,
                                      double     vIBS,
                  double     vCBS,
                  double     qComb,
                  string     uComb);
        #endregion
        #region NFEEVENTOSOLICITARAPROPCREDTTEADQUIRENTE_RET_TYPES
        /// <summary>
        /// Event layout with gCredito as the group string. Its id, 1610743862, matches position 54
        /// in the pattern.
        /// </summary>
        [DispId(1610743862)]
        string NFeSolicitarApropCredBensServAdquirenteEv(string siglaWS, ref int tpAmbcStatGravacao,
                                                                        string nomeCertificado,
                                                                        string versao,
                                                                        int tpAutor,
                                                                        string CNPJCPFAutor,
                                                                        string cOrgaoAutor,
                                                                        string chaveNFe,
                                                                        string dhEvento,
                                                                        int nSeqEvento,
                                                                        string verAplic,
                                                                        string gCredito,
                                                                        string pathXMLRetEvento,
                                                                        out string msgResulGravacao,
                                                                        out string nProt, out string dProt,
                                                                        out string msgDados,
                                                                        out string msgRetWS,
                                                                        out int cStat,
                                                                        out string msgResult, string proxy,
                                                                        string usuario,
                                                                        string senha,
                                                                        string licenca);
        /// <summary>
        /// The smallest generator: an item number and two credit amounts, vCredIBS and vCredCBS,
        /// with no quantity or unit.
        /// </summary>
        [DispId(1610743863)]
        string NFeGerargCredito(int nItem, double vCredIBS,
                                                    double vCredCBS);
        #endregion
        #region NFEEVENTOMANIFESTARPEDDETRANSFCNPJDESTCRED_RET_TYPES
        /// <summary>
        /// Takes indAceitacao as the decision string, like NFeAceitarDebitoEv. The write-status
        /// message is named msgResultGravacao, where most siblings use msgResulGravacao. That only
        /// matters to callers using named arguments.
        /// </summary>
        [DispId(1610743864)]
        string NFeManifestarPedTransCredIBSEv(string siglaWS, ref int tpAmbcStatGravacao,
                                                                    string nomeCertificado,
                                                                    string versao,
                                                                    int tpAutor,
                                                                    string CNPJCPFAutor,
                                                                    string cOrgaoAutor,
                                                                    string chaveNFe,
                                                                    string dhEvento,
                                                                    int nSeqEvento,
                                                                    string verAplic,
                                                                    string indAceitacao,
                                                                    string pathXMLRetEvento,
                                                                    out string msgResultGravacao,
                                                                    out string nProt, out string dProt,
                                                                    out string msgDados,
                                                                    out string msgRetWS,
                                                                    out int cStat,
                                                                    out string msgResult,
                                                                    string proxy,
                                                                    string usuario,
                                                                    string senha,
                                                                    string licenca);
        /// <summary>
        /// Its parameter list is the same as NFeManifestarPedTransCredIBSEv's; only the member name
        /// and id, 1610743865, differ. A mismatch between the two would surface only in behaviour,
        /// not at compile time.
        /// </summary>
        [DispId(1610743865)]
        string NFeManifestarPedTransCredCBSEv(string siglaWS, ref int tpAmbcStatGravacao,
                                                                    string nomeCertificado,
                                                                    string versao,
                                                                    int tpAutor,
                                                                    string CNPJCPFAutor,
                                                                    string cOrgaoAutor,
                                                                    string chaveNFe,
                                                                    string dhEvento,
                                                                    int nSeqEvento,
                                                                    string verAplic,
                                                                    string indAceitacao,
                                                                    string pathXMLRetEvento,
                                                                    out string msgResultGravacao,
                                                                    out string nProt, out string dProt,
                                                                    out string msgDados,
                                                                    out string msgRetWS,
                                                                    out int cStat,
                                                                    out string msgResult,
                                                                    string proxy,
                                                                    string usuario,
                                                                    string senha,
                                                                    string licenca);
        #endregion
        #region NFEEVENTOINFORMARNAOOCORRENCIAFORNECEDORPGTOANTECIPADO_RET_TYPES
        /// <summary>
        /// Event layout with gItemNaoFornecido as the group string. The shared ref int carries the
        /// environment in and the write status out.
        /// </summary>
        [DispId(1610743866)]
        string NFeInformarNaoOcorrFornecPgtoAntecipadoEv(string siglaWS, ref int tpAmbcStatGravacao,
                                                                                    string nomeCertificado,
                                                                                    string versao,
                                                                                    int tpAutor,
                                                                                    string CNPJCPFAutor,
                                                                                    string cOrgaoAutor,
                                                                                    string chaveNFe,
                                                                                    string dhEvento,
                                                                                    int nSeqEvento,
                                                                                    string verAplic,
                                                                                    string gItemNaoFornecido,
                                                                                    string pathXMLRetEvento,
                                                                                    out string msgResulGravacao,
                                                                                    out string nProt, out string dProt,
                                                                                    out string msgDados,
                                                                                    out string msgRetWS,
                                                                                    out int cStat,
                                                                                    out string msgResult,
                                                                                    string proxy,
                                                                                    string usuario,
                                                                                    string senha,
                                                                                    string licenca);
        /// <summary>
        /// Generator taking vIBS, vCBS and qNaoFornecida as doubles and uNaoFornecida as a string.
        /// It returns a string.
        /// </summary>
        [DispId(1610743867)]
        string NFeGerargItemNaoFornecido(int nItem,
                                double vIBS,
                                double vCBS,
                                double qNaoFornecida,
                                string uNaoFornecida);
        #endregion
        #region NFEEVENTOIMPORTARALC_ZFMIMPORTADANAOCONVERTIDAISENCAO_RET_TYPES
        /// <summary>
        /// Event layout with gConsumoZFM as the group string. Its id, 1610743868, equals 1610743808
        /// + 60.
        /// </summary>
        [DispId(1610743868)]
        string NFeImportarALC_ZFMNaoConvertidaIsencaoEv(string siglaWS, ref int tpAmbcStatGravacao,
                                                                                    string nomeCertificado,
                                                                                    string versao,
                                                                                    int tpAutor,
                                                                                    string CNPJCPFAutor,
                                                                                    string cOrgaoAutor,
                                                                                    string chaveNFe,
                                                                                    string dhEvento,
                                                                                    int nSeqEvento,
                                                                                    string verAplic,
                                                                                    string gConsumoZFM,
                                                                                    string pathXMLRetEvento,
                                                                                    out string msgResulGravacao,
                                                                                    out string nProt, out string dProt,
                                                                                    out string msgDados,
                                                                                    out string msgRetWS,
                                                                                    out int cStat,
                                                                                    out string msgResult,
                                                                                    string proxy,
                                                                                    string usuario,
                                                                                    string senha,
                                                                                    string licenca);
        /// <summary>
        /// Generator whose quantity and unit are named qtde and unidade. Otherwise it has the same
        /// shape as the other single-pair generators.
        /// </summary>
        [DispId(1610743869)]
        string NFeGerargConsumoZFM(int nItem,
                                double     vIBS,
                                double     vCBS,
                                double     qtde,
                                string     unidade);
        #endregion
        #region NFEEVENTOCANCELAREVENTO_RET_TYPES
        /// <summary>
        /// Unlike the other event members, this one has no out int cStat. Its two int channels are
        /// ref parameters: tpAmbcStatGravacao carries the environment and write status, and
        /// tpAutorcStat carries the author type in and the status out. The caller must initialise
        /// both. tpEventoAut and nProtEventoCancelar name the event to cancel. At position 62 its
        /// id is 1610743808 + 62 = 1610743870.
        /// </summary>
        [DispId(1610743870)]
        string NFeCancelarEventoEv(string siglaWS, ref int tpAmbcStatGravacao,
                                                                                    string nomeCertificado,
                                                                                    string versao,
                                                                                    ref int tpAutorcStat,
                                                                                    string CNPJCPFAutor,
                                                                                    string cOrgaoAutor,
                                                                                    string chaveNFe,
                                                                                    string dhEvento,
                                                                                    int nSeqEvento,
                                                                                    string verAplic,
                                                                                    string tpEventoAut,
                                                                                    string nProtEventoCancelar,
                                                                                    string pathXMLRetEvento,
                                                                                    out string msgResultGravacao,
                                                                                    out string nProt, out string dProt,
                                                                                    out string msgDados,
                                                                                    out string msgRetWS,
                                                                                    out string msgResult,
                                                                                    string proxy,
                                                                                    string usuario,
                                                                                    string senha,
                                                                                    string licenca);
        #endregion
    }
}
