using System.Security.Cryptography;

namespace NFSe_DLL.Dll
{
    /// <summary>
    /// Fixed GUID and ClassInterfaceType.None expose this class to COM only through INFSeDLL, so
    /// the GUID must stay stable or registered clients lose the class.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("2065B6F9-75B9-4EA8-9082-0B1237E91283")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]

    public class NFSeDLL : INFSeDLL
    {
        /// <summary>
        /// Retorna o XML de resposta da NFSe e TXT de retorno
        /// </summary>
        /// <param name="cdMunicipio"></param>
        /// <param name="certificado"></param>
        /// <param name="tpAmbiente"></param>
        /// <param name="versao"></param>
        /// <param name="arquivoEntrada"></param>
        /// <param name="cdResultado"></param>
        /// <param name="msgResultado"></param>
        /// <param name="CNPJPrestador"></param>
        /// <param name="nrLote"></param>
        /// <param name="dtRecebimento"></param>
        /// <param name="protocolo"></param>
        /// <param name="ListaMensagemRetorno"></param>
        /// <param name="proxy"></param>
        /// <param name="usuario"></param>
        /// <param name="senha"></param>
        /// <param name="licencaDll"></param>
        /// <returns></returns>
        public string EnviaLoteRPSAssinc(string cdMunicipio, string certificado, int tpAmbiente, string versao, 
            string arquivoEntrada, string arquivoResposta, out int cdResultado, ref string msgResultado,
            string CNPJPrestador, out string nrLote, out string dtRecebimento, out string protocolo, 
            out string listaMensagemRetorno ,string proxy, string usuario, string senha, string licencaDll)
        {
            // Outs are reset here and then passed as out again to the service, which must assign
            // them itself, so these values are only what the caller sees if that call throws.
            cdResultado = 0;
            dtRecebimento = "";
            listaMensagemRetorno = "";
            // msgResultado is ref on this public signature but out on the inner call, so whatever
            // the caller passed in is discarded, never read.
            msgResultado = "";
            nrLote = "";
            protocolo = "";

            NFSe_DLL.Servicos.EnviaLoteRPS enviaLoteRPS = new NFSe_DLL.Servicos.EnviaLoteRPS();
            // Every public method builds a new service instance per call; no state is shared
            // between calls through this facade.
            return enviaLoteRPS.EnviaLoteRPSAssinc(cdMunicipio, certificado, tpAmbiente, versao,
             arquivoEntrada, arquivoResposta, out cdResultado, out msgResultado,
            CNPJPrestador, out nrLote, out dtRecebimento, out protocolo, out listaMensagemRetorno, proxy, usuario, senha, licencaDll);
        }
        
        /// <summary>
        /// Retorna o XML de resposta da NFSe e TXT de retorno 
        /// </summary>
        /// <param name="cdMunicipio"></param>
        /// <param name="certificado"></param>
        /// <param name="tipoAmbiente"></param>
        /// <param name="versao"></param>
        /// <param name="arquivoEntrada"></param>
        /// <param name="cdResultado"></param>
        /// <param name="msgResultado"></param>
        /// <param name="CNPJPrestador"></param>
        /// <param name="nrLote"></param>
        /// <param name="dtRecebimento"></param>
        /// <param name="protocolo"></param>
        /// <param name="listaNFSe"></param>
        /// <param name="listaMensagemRetorno"></param>
        /// <param name="listaMsgAlertaRetorno"></param>
        /// <param name="listaMensagemRetornoLote"></param>
        /// <param name="soapMsgTx"></param>
        /// <param name="soapMsgRx"></param>
        /// <param name="proxy"></param>
        /// <param name="usuario"></param>
        /// <param name="senha"></param>
        /// <param name="licencaDll"></param>
        /// <returns></returns>
        public string EnviaLoteRPSSincrono_v2(string cdMunicipio, string certificado, int tipoAmbiente,
            string versao, string arquivoEntrada, string arquivoResposta, ref string msgDados, out int cdResultado,
            out string msgResultado, string CNPJPrestador, out string nrLote, out string dtRecebimento, out string protocolo,
            out string listaNFSe, out string listaMensagemRetorno, out string listaMsgAlertaRetorno, out string listaMensagemRetornoLote,
            out string soapMsgTx, out string soapMsgRx, string proxy, string usuario, string senha, string licencaDll)
        {
            // Same reset pattern as the asynchronous send: defaults only survive if the inner call
            // throws before assigning.
            cdResultado = 0;
            dtRecebimento = "";
            listaNFSe = "";
            listaMensagemRetorno = "";
            listaMsgAlertaRetorno = "";
            listaMensagemRetornoLote = "";
            msgResultado = "";
            nrLote = "";
            protocolo = "";
            soapMsgTx = "";
            soapMsgRx = "";
            NFSe_DLL.Servicos.EnviaLoteRPSSincrono enviaLoteRPSSincrono = new NFSe_DLL.Servicos.EnviaLoteRPSSincrono();
            // msgDados stays ref through to the service, so the caller's input value is visible to
            // it and may be replaced on return.
            return enviaLoteRPSSincrono.EnviaLoteRPSSincrono_v2(cdMunicipio, certificado, tipoAmbiente,
             versao, arquivoEntrada, arquivoResposta, ref msgDados, out cdResultado, out msgResultado, CNPJPrestador,
            out nrLote, out dtRecebimento, out protocolo, out listaNFSe, out listaMensagemRetorno, out listaMsgAlertaRetorno, out listaMensagemRetornoLote,
            out soapMsgTx, out soapMsgRx, proxy, usuario, senha, licencaDll);
        }

        /// <summary>
        /// Metodo que retorna os dados de uma NFSe Tomada e também grava uma arquivo XML de resposta 
        /// </summary>
        /// <param name="XmlvParams"></param>
        /// <returns></returns>
        public string ConsultarNFSeServicoTomado(ref string XmlvParams)
        {
            Garlerex.Servicos.NFSe.ConsultaNFSeServicoTomado ConsultaNFSeServTomado = new Garlerex.Servicos.NFSe.ConsultaNFSeServicoTomado();
            // XmlvParams carries both the request parameters in and the result back out through
            // the same ref string.
            return ConsultaNFSeServTomado.ConsultarNFSeServicoTomado(ref XmlvParams);
        }

        /// <summary>
        /// Retorna o XML de resposta da NFSe
        /// </summary>
        /// <param name="versaoXml"></param>
        /// <param name="cnpjCpfRemetente"></param>
        /// <param name="cnpjCpfTomadorEmissor"></param>
        /// <param name="inscrMunicTomadorPrestador"></param>
        /// <param name="dtInicio"></param>
        /// <param name="dtFim"></param>
        /// <param name="pagina"></param>
        /// <param name="licenca"></param>
        /// <param name="cStat"></param>
        /// <param name="retNFes"></param>
        /// <param name="retAlertas"></param>
        /// <param name="retErros"></param>
        /// <param name="retMsgResultado"></param>
        /// <returns></returns>
        public bool ConsultarNFSeRecebidasSP(string versaoXml, string cnpjCpfRemetente, string cnpjCpfTomadorEmissor, string inscrMunicTomadorPrestador, string dtInicio, string dtFim, int pagina, string licenca, out int cStat, out string retNFes, out string retAlertas, out string retErros, out string retMsgResultado)
        {
            Garlerex.Servicos.NFSe.ConsultaNFSeRecebidasSaoPaulo ConsultaNFSeRecebidasSaoPaulo = new Garlerex.Servicos.NFSe.ConsultaNFSeRecebidasSaoPaulo();
            // Unlike most methods here, no certificate, proxy or environment argument is passed;
            // the service receives only request data and the licence.
            return ConsultaNFSeRecebidasSaoPaulo.ConsultarNFSeRecebidasSP(versaoXml, cnpjCpfRemetente, cnpjCpfTomadorEmissor, inscrMunicTomadorPrestador, dtInicio, dtFim, pagina, licenca, out cStat, out retNFes, out retAlertas, out retErros, out retMsgResultado);
        }

        /// <summary>
        /// Metodo que retorna os dados de uma NFSe que foi gerada e também grava uma arquivo XML de resposta 
        /// </summary>
        /// <returns></returns>
        public string GerarNFSeEnvioV2(string cdMunic, string certificado, int tpAmb, string versao, string arquivoEntrada, string arquivoResposta, out int cStat, out string msgResultado, out string listaNFSe, out string listaMensagemAlertaRetorno, out string listaMensagemRetorno, out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca)
        {
            Garlerex.Servicos.NFSe.GeraNFSeEnvioV2 GeraNFSeEnvioV2 = new Garlerex.Servicos.NFSe.GeraNFSeEnvioV2();

            // The outputs carry both the parsed lists and the raw SOAP sent and received, so a
            // caller can log the exchange even on failure.
            return GeraNFSeEnvioV2.GerarNFSeEnvioV2(cdMunic, certificado, tpAmb, versao, arquivoEntrada, arquivoResposta, out cStat, out msgResultado, out listaNFSe, out listaMensagemAlertaRetorno, out listaMensagemRetorno, out SoapMsgTx, out SoapMsgRx, proxy, usuario, senha, licenca);
        }

        public string CancelarNFSe(string cdMunicipio, string certificado, int tpAmbiente, string versao, out string msgDados, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador, string nrNFSe, string cdMunicipioDSF, string cdCancelamento, string motivoCancelamento, out string sucesso, out string dtHoraCancelamento, out string listaMensagemRetorno, string proxy, string usuario, string senha, string cdLicenca)
        {
            Garlerex.Servicos.NFSe.CancelaNFSe CancelaNFSe = new Garlerex.Servicos.NFSe.CancelaNFSe();
            // cdMunicipioDSF travels alongside cdMunicipio, so callers for that provider must fill
            // both; its meaning is decided by the service.
            return CancelaNFSe.CancelarNFSe(cdMunicipio, certificado, tpAmbiente, versao, out msgDados, out cStat, out msgResultado, CNPJPrestador, IMPrestador, nrNFSe, cdMunicipioDSF, cdCancelamento, motivoCancelamento, out sucesso, out dtHoraCancelamento, out listaMensagemRetorno, proxy, usuario, senha, cdLicenca);
        }

        /// <summary>
        /// Envia email
        /// </summary>
        /// <param name="emailRemetente"></param>
        /// <param name="nomeRemetente"></param>
        /// <param name="emailsDestinatario"></param>
        /// <param name="emailsBCC"></param>
        /// <param name="assunto"></param>
        /// <param name="mensagem"></param>
        /// <param name="anexo"></param>
        /// <param name="smtpCliente"></param>
        /// <param name="smtpPorta"></param>
        /// <param name="smtpUsuario"></param>
        /// <param name="smtpSenha"></param>
        /// <param name="tipoCriptografia"></param>
        /// <param name="HTML"></param>  
        /// <param name="confirmacao"></param>
        /// <param name="timeOut">Valor em milissegundos 60000 =1 minuto</param>
        /// <param name="cStat"></param>
        /// <param name="msgResultado"></param>
        /// <returns></returns>
        public bool EnviarEmailV2(string emailRemetente, string nomeRemetente, string emailsDestinatario, string emailsBCC, string assunto, string mensagem, string anexo, string smtpCliente, int smtpPorta, string smtpUsuario, string smtpSenha, int tipoCriptografia, int HTML, int confirmacao, int timeOut, out int cStat, out string msgResultado, string cnpjcpf, string licenca)
        {
            Garlerex.Servicos.NFe.EnviaEmailV2 enviaEmail = new Garlerex.Servicos.NFe.EnviaEmailV2();

            // timeOut is in milliseconds per the parameter note, e.g. 60000 waits one minute; HTML
            // and confirmacao are int flags for COM callers, not bool.
            return enviaEmail.EnviarEmailV2(emailRemetente, nomeRemetente, emailsDestinatario, emailsBCC, assunto, mensagem, anexo, smtpCliente, smtpPorta, smtpUsuario, smtpSenha, tipoCriptografia, HTML, confirmacao, timeOut, out cStat, out msgResultado, cnpjcpf, licenca);
        }

        public bool AssinarNFSe(string arquivoXMLEntrada, string arquivoXMLSaida, string tag, string atributo, string certificado, out int cStat, out string msgResultado, out string xmlRetornoAssinado, out string msgRetGravacao, out int statusGravacao)
        {
            Garlerex.Servicos.NFSe.AssinaNFSe assinaNFSe = new Garlerex.Servicos.NFSe.AssinaNFSe();
            // Besides the signing result, a second pair (msgRetGravacao, statusGravacao) reports
            // saving the signed XML separately, so signing can succeed while saving fails.
            return assinaNFSe.AssinarNFSe(arquivoXMLEntrada, arquivoXMLSaida, tag, atributo, certificado, out cStat, out msgResultado, out xmlRetornoAssinado, out msgRetGravacao, out statusGravacao);
        }

        public bool ConsultarLoteRPS(string cdMunicipio, string certificado, int tpAmbiente, string versao, ref string XMLEnvio, out string xmlRetorno, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador, string Protocolo, out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca)
        {
            Garlerex.Servicos.NFSe.ConsultaLoteRPS consultaLoteRPS = new Garlerex.Servicos.NFSe.ConsultaLoteRPS();
            // XMLEnvio is ref, so the request XML built by the service replaces the caller's value
            // on return.
            return consultaLoteRPS.ConsultarLoteRPS(cdMunicipio, certificado, tpAmbiente, versao, ref XMLEnvio, out xmlRetorno, out cStat, out msgResultado, 
                CNPJPrestador, IMPrestador, Protocolo, out listaMensagemRetorno, proxy, usuario, senha, licenca);
        }

        public bool ConsultarNFSeRPS(string cdMunPrestador, string certificado, int tpAmbiente, string versao, ref string xmlEnvio, string arquivoLote, string arquivoSaida, out int cStat, out string msgResultado, out string xmlRetorno, string CNPJPrestador, string IMPrestador,
                        string nrRPS, string serieRPS, string tpRPS, out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca)
        {
            Garlerex.Servicos.NFSe.ConsultaNFSeRPS consultaNFSeRPS = new Garlerex.Servicos.NFSe.ConsultaNFSeRPS();
            // arquivoLote and arquivoSaida are passed as given; they are not checked for null or
            // existence here.
            return consultaNFSeRPS.ConsultarNFSeRPS(cdMunPrestador, certificado, tpAmbiente, versao, ref xmlEnvio, arquivoLote ,  arquivoSaida, out cStat, out msgResultado, out xmlRetorno,
                CNPJPrestador, IMPrestador, nrRPS, serieRPS, tpRPS, out listaMensagemRetorno, proxy, usuario, senha, licenca);
        }

        public bool ConsultarSituacaoLoteRPS(string cdMunicipio, string certificado, int tpAmbiente, string versao, out string xmlEnvio,
            string arquivoLote, out string xmlRetorno, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador, string protocolo,
            out string nrLote, out string situacao, out string listaMensagemRetorno, string proxy, string usuario, string senha, string licenca)
        {
            Garlerex.Servicos.NFSe.ConsultaSituacaoLoteRPS consultaSituacaoLoteRPS = new Garlerex.Servicos.NFSe.ConsultaSituacaoLoteRPS();
            // xmlEnvio is out here, unlike the ref used by the other queries, so any caller input
            // is ignored.
            return consultaSituacaoLoteRPS.ConsultarSituacaoLoteRPS(cdMunicipio, certificado, tpAmbiente, versao, out xmlEnvio, arquivoLote,
                out xmlRetorno, out cStat, out msgResultado, CNPJPrestador, IMPrestador, protocolo, out nrLote, out situacao,
                out listaMensagemRetorno, proxy, usuario, senha, licenca);
        }

        public bool GerarLoteRPSSP2(string cdMunicipio, ref string certificado, string loteRPSTXT, out string xmlRetorno, string nrLote, out int cStat, out string msgResultado, string CNPJPrestador, out string erros, string licenca)
        {
            Garlerex.Servicos.NFSe.GeraLoteRPSSP2 geraLoteRPSSP2 = new Garlerex.Servicos.NFSe.GeraLoteRPSSP2();
            // certificado is ref in the lot generators, so the service can replace the value
            // passed in, e.g. returning the certificate name.
            return geraLoteRPSSP2.GerarLoteRPSSP2(cdMunicipio, ref certificado, loteRPSTXT, out xmlRetorno, nrLote, out cStat, out msgResultado, CNPJPrestador, out erros, licenca);
        }

        public bool GerarLoteRPS(string cdMunicipio, ref string certificado, string loteRPSTXT, out string xmlRetorno, string nrLote, out int cStat, out string msgResultado, out string erros, string licenca)
        {
            Garlerex.Servicos.NFSe.GeraLoteRPSSP geraLoteRPSSP = new Garlerex.Servicos.NFSe.GeraLoteRPSSP();
            // Same generator contract as GerarLoteRPSSP2 but without CNPJPrestador; the two map to
            // different service classes.
            return geraLoteRPSSP.GerarLoteRPS(cdMunicipio, ref certificado, loteRPSTXT, out xmlRetorno, nrLote, out cStat, out msgResultado, out erros, licenca);

        }

        public bool GerarLoteRPS_v2(string cdMunicipio, ref string certificado, string loteRPSTXT, out string xmlRetorno, string nrLote, out int cStat, out string msgResultado, out string erros, string licenca, string tipoLote)
        {
            Garlerex.Servicos.NFSe.GeraLoteRPS_v2 geraLoteRPSSP = new Garlerex.Servicos.NFSe.GeraLoteRPS_v2();
            // tipoLote is the only extra input over GerarLoteRPS and selects the lot variant
            // inside the service.
            return geraLoteRPSSP.GerarLoteRPS_v2(cdMunicipio, ref certificado, loteRPSTXT, out xmlRetorno, nrLote, out cStat, out msgResultado, out erros, licenca, tipoLote);
        }

        public bool GerarLoteRPSDSF(string cdMunicipio, string certificado, string loteRPSTXT, out string xmlRetorno, string nrLote, string CNPJRemetente, string razaoSocialPrestador, out int cStat, out string msgResultado, out string erros, string licenca)
        {
            Garlerex.Servicos.NFSe.GeraLoteRPSDSF geraLoteRPSDSF = new Garlerex.Servicos.NFSe.GeraLoteRPSDSF();
            // certificado is passed by value here, so unlike the other generators this one cannot
            // hand a certificate name back.
            return geraLoteRPSDSF.GerarLoteRPSDSF(cdMunicipio, certificado, loteRPSTXT, out xmlRetorno, nrLote, CNPJRemetente, razaoSocialPrestador, out cStat, out msgResultado, out erros, licenca);
        }

       

        public int PegarNomeCertificado(ref string nomeCertificado, out string msgResultado)
        {
            Garlerex.Servicos.NFSe.PegaNomeCertificado pegaNomeCertificado = new Garlerex.Servicos.NFSe.PegaNomeCertificado();
            // Returns an int status rather than bool; nomeCertificado is ref, so the input may be
            // overwritten with the resolved name.
            return pegaNomeCertificado.PegarNomeCertificado(ref nomeCertificado, out msgResultado);
        }

        public bool ValidarXML(string arquivoXML, string cdMunicipioPrest, out int cStat, out string msgResultado, out string erros, out int qtdErros)
        {
            Garlerex.Servicos.NFSe.ValidaXML validaXML = new Garlerex.Servicos.NFSe.ValidaXML();
            // qtdErros gives the error count apart from the erros text, so callers can test for
            // zero without parsing it.
            return validaXML.ValidarXML(arquivoXML, cdMunicipioPrest, out cStat, out msgResultado, out erros, out qtdErros);
        }

        public bool GerarLoteRPSSPSP(ref string XML, int cdMunicipio, string CNPJCPFPrestador, string nomeCertificado, string sPathArquivoSaida, out string msgRetLiteral, out int cStat, out bool salvouArq)
        {
            Garlerex.Servicos.NFSe.GeraLoteRPSSPSP geraLoteRPSSPSP = new Garlerex.Servicos.NFSe.GeraLoteRPSSPSP();

            // cdMunicipio is an int here while most methods take it as string; salvouArq tells
            // whether the output file at sPathArquivoSaida was written.
            return geraLoteRPSSPSP.GerarLoteRPSSPSP(ref XML,cdMunicipio,CNPJCPFPrestador, nomeCertificado, sPathArquivoSaida, out msgRetLiteral, out cStat, out salvouArq);
        }

        public string EnviarLoteRPSSP(string cdMunicipio, string certificado, int tpAmbiente, string versao,
            string arquivoEntrada, out int cdResultado, out string msgResultado, string CNPJPrestador,
            out string retChaveNFeRPS, out string retAlertas, out string retErros,
            out bool retSucesso, out string retNumLote, string proxy, string usuario, string senha, string licencaDll)
        {
            NFSe_DLL.Servicos.EnviaLoteRPSSP enviaLoteRPSSP = new NFSe_DLL.Servicos.EnviaLoteRPSSP();
            // retSucesso reports the service's own success flag, separate from cdResultado and
            // from the returned string.
            return enviaLoteRPSSP.EnviarLoteRPSSP(cdMunicipio, certificado, tpAmbiente, versao,arquivoEntrada, out cdResultado,
                out msgResultado,CNPJPrestador, out retChaveNFeRPS, out retAlertas, out retErros,
                out retSucesso, out retNumLote, proxy, usuario, senha, licencaDll);
        }

        /// <summary>
        /// Função para cancelar NFSe, conforme XML de requisição (v2.03)
        /// </summary>
        /// <param name="cdMunicipio"></param>
        /// <param name="certificado"></param>
        /// <param name="tpAmbiente"></param>
        /// <param name="msgDados"></param>
        /// <param name="cStat"></param>
        /// <param name="msgResultado"></param>
        /// <param name="CNPJPrestador"></param>
        /// <param name="IMPrestador"></param>
        /// <param name="nrNFSe"></param>
        /// <param name="cdCancelamento"></param>
        /// <param name="versaoXML"></param>
        /// <param name="xmlRetWs">XML de retorno da WS de NFSe (SP)</param>
        /// <param name="dhCancelamento">Data e hora do cancelamento da NFSe</param>
        /// <param name="listaMensagemRetorno">Mensagem de retorno do XML de retorno do webservice</param>
        /// <param name="proxy"></param>
        /// <param name="usuario"></param>
        /// <param name="senha"></param>
        /// <param name="cdLicenca"></param>
        /// <returns></returns>
        public bool CancelarNFSe203(string cdMunicipio, string certificado, int tpAmbiente, out string msgDados, out int cStat, out string msgResultado, string CNPJPrestador, string IMPrestador, string nrNFSe, string cdCancelamento, string versaoXML, out string xmlRetWs, out string dhCancelamento, out string listaMensagemRetorno, string proxy, string usuario, string senha, string cdLicenca)
        {
            NFSe_DLL.Servicos.NFSe.ABRASF2_03.CancelaNFSe203 cancelaNFSe = new NFSe_DLL.Servicos.NFSe.ABRASF2_03.CancelaNFSe203();
            // versaoXML selects the layout version sent to the service; no value is checked here.
            return cancelaNFSe.CancelarNFSe203(cdMunicipio, certificado, tpAmbiente, out msgDados, out cStat, out msgResultado, CNPJPrestador, IMPrestador, nrNFSe, cdCancelamento, versaoXML, out xmlRetWs, out dhCancelamento, out listaMensagemRetorno, proxy, usuario, senha, cdLicenca);
        }

        /// <summary>
        /// Consultar lote (v2.03)
        /// </summary>
        /// <param name="cdMunicipio"></param>
        /// <param name="certificado"></param>
        /// <param name="tpAmbiente"></param>
        /// <param name="xmlEnviadoWs"></param>
        /// <param name="cStat"></param>
        /// <param name="msgResultado"></param>
        /// <param name="CNPJCPFPrestador"></param>
        /// <param name="IMPrestador"></param>
        /// <param name="protocolo"></param>
        /// <param name="listaMensagemRetorno"></param>
        /// <param name="versaoXML"></param>
        /// <param name="xmlResposta"></param>
        /// <param name="proxy"></param>
        /// <param name="usuario"></param>
        /// <param name="senha"></param>
        /// <param name="licenca"></param>
        /// <returns></returns>
        public bool ConsultarLoteRPS203(string cdMunicipio, string certificado, int tpAmbiente, out string xmlEnviadoWs,out int cStat, out string msgResultado, string CNPJCPFPrestador, string IMPrestador, string protocolo, out string listaMensagemRetorno, out string situacaoRPS, out string nrNFSe, out string CodVerificacao, string versaoXML, out string xmlResposta, string proxy, string usuario, string senha, string licenca)
        {
            Garlerex.Servicos.NFSe.ABRASF2_03.ConsultaLoteRPS203 consultaLoteRPS203 = new Garlerex.Servicos.NFSe.ABRASF2_03.ConsultaLoteRPS203();
            // situacaoRPS, nrNFSe and CodVerificacao are filled from the lot answer; they may be
            // empty while the lot is still processing, depending on the service.
            return consultaLoteRPS203.ConsultarLoteRPS203(cdMunicipio, certificado, tpAmbiente, out xmlEnviadoWs, out cStat, out msgResultado, CNPJCPFPrestador, IMPrestador, protocolo, out listaMensagemRetorno, out situacaoRPS, out nrNFSe,out CodVerificacao, versaoXML, out xmlResposta, proxy, usuario, senha, licenca);
        }

        /// <summary>
        /// Retorna o XML de resposta da NFSe e TXT de retorno
        /// </summary>
        /// <param name="cdMunicipio"></param>
        /// <param name="certificado"></param>
        /// <param name="tpAmbiente"></param>
        /// <param name="versao"></param>
        /// <param name="arquivoEntrada"></param>
        /// <param name="cdResultado"></param>
        /// <param name="msgResultado"></param>
        /// <param name="CNPJPrestador"></param>
        /// <param name="nrLote"></param>
        /// <param name="dtRecebimento"></param>
        /// <param name="protocolo"></param>
        /// <param name="listaMensagemRetorno"></param>
        /// <param name="msgResultGravacao"></param>
        /// <param name="cStatGravacao"></param>
        /// <param name="proxy"></param>
        /// <param name="usuario"></param>
        /// <param name="senha"></param>
        /// <param name="licencaDll"></param>
        /// <returns></returns>
        public string EnviarLoteRPSv203Assinc(string cdMunicipio, string certificado, int tpAmbiente,string versaoDados,
            string arquivoEntrada, string arquivoResposta, out int cdResultado,out string msgResultado,
            string CNPJPrestador, out string nrLote, out string dtRecebimento, out string protocolo, 
            out string listaMensagemRetorno, out string msgResultGravacao, out int cStatGravacao, string proxy, string usuario, string senha, string licencaDll)
        {
            NFSe_DLL.Servicos.NFSe.ABRASF2_03.EnviaLoteRPSv203 enviaLoteRPS = new NFSe_DLL.Servicos.NFSe.ABRASF2_03.EnviaLoteRPSv203();
            // Adds msgResultGravacao and cStatGravacao so a send can succeed while saving the
            // answer file fails.
            return enviaLoteRPS.EnviarLoteRPSv203Assinc(cdMunicipio, certificado, tpAmbiente, versaoDados,
             arquivoEntrada, arquivoResposta, out cdResultado, out msgResultado,
            CNPJPrestador, out nrLote, out dtRecebimento, out protocolo, out listaMensagemRetorno,out msgResultGravacao, out cStatGravacao, proxy, usuario, senha, licencaDll);
        }

        /// <summary>
        /// Função para gerar arquivo XML do lote RPS (Versão 2.03).
        /// </summary>
        /// <param name="codMunicipio">Código IBGE do município da prefeitura que receberá o XML do lote RPS</param>
        /// <param name="pathArquivoXMLRPS">Caminho do arquivo .txt do RPS</param>
        /// <param name="provedor">
        ///            Null - Nenhum provedor específico, XML padrão ABRASF 2.02 | 
        ///            "Padrao" - XML padrão ABRASF 2.02 | 
        ///            "Sigiss" - XML prefeitura de Sorocaba | 
        ///            "Nfsbrasil" - XML municípios com provedor Nfsbrasil | 
        ///            "Ginfes" - XML municípios com provedor Ginfes | 
        ///            "SimplISS" - XML prefeitura de Belo Horizonte | 
        ///            "Paulistana" - XML prefeitura de São Paulo | 
        ///            "IPM" - XML prefeitura de Cuiabá | 
        ///            "CONAM" - XML prefeitura de Piraí
        ///</param>
        /// <param name="nomeCertificado">Para App Web, parâmetro de entrada é o caminho, nome e extensão (pfx) do certificado digital.
        /// Para QZ, parâmetro de entrada é o Ticket usado para acesso ao certificado digital.
        /// Parâmetro de retorno do método da dll é o Nome do Certificado</param>
        /// <param name="pathArquivoXML">Caminho do arquivo de saída (XML)</param>
        /// <param name="lote">Número do lote RPS</param>
        /// <param name="retXMLgerado">Arquivo XMl do lote RPS gerado</param>
        /// <param name="msgResultado">Mensagem de retorno com descrição da função executada</param>
        /// <param name="cStat">Código de retorno da função executada: -1 -> Erro, 0 -> Correto</param>
        /// <param name="msgResulGravacao">Mensagem de retorno com descrição da gravação/leitura do arquivo</param>
        /// <param name="cStatGravacao">Código de retorno da gravação/leitura do arquivo</param>
        /// <param name="versaoXml">Versão do XML gerado (2.02 ou 2.03)</param>
        /// <returns></returns>
        public bool GerarLoteRPSV203(string codMunicipio, string pathArquivoXMLRPS, string provedor, ref string nomeCertificado, string pathArquivoXML, string lote, out string retXMLgerado, out string msgResultado, out int cStat, out string msgResulGravacao, out int cStatGravacao, string versaoXml)
        {
            Garlerex.Servicos.NFSe.ABRASF2_03.GeraLoteRPSV203 geraLoteRPSV2_03 = new Garlerex.Servicos.NFSe.ABRASF2_03.GeraLoteRPSV203();
            // Per the parameter notes, nomeCertificado is a pfx path or a ticket on input and
            // returns the certificate name, and a null provedor means plain ABRASF 2.02 output.
            return geraLoteRPSV2_03.GerarLoteRPSV203(codMunicipio, pathArquivoXMLRPS, provedor, ref  nomeCertificado, pathArquivoXML, lote, out retXMLgerado, out msgResultado, out cStat, out msgResulGravacao, out cStatGravacao, versaoXml);
        }

        /// <summary>
        /// Retorna o XML de resposta da NFSe e TXT de retorno 
        /// </summary>
        /// <param name="cdMunic"></param>
        /// <param name="certif"></param>
        /// <param name="amb"></param>
        /// <param name="versao"></param>
        /// <param name="pathEntr"></param>
        /// <param name="cdResult"></param>
        /// <param name="msgResult"></param>
        /// <param name="CNPJPrest"></param>
        /// <param name="nrNFSe"></param>
        /// <param name="dtReceb"></param>
        /// <param name="prot"></param>
        /// <param name="lsNFSe"></param>
        /// <param name="lsMsgRet"></param>
        /// <param name="lsMsgAlertaRet"></param>
        /// <param name="lsMsgRetLote"></param>
        /// <param name="retSoapEnviada"></param>
        /// <param name="retSoapReceb"></param>
        /// <param name="cdGrav"></param>
        /// <param name="px"></param>
        /// <param name="usu"></param>
        /// <param name="pw"></param>
        /// <param name="licenc"></param>
        /// <param name="pathRet"></param>
        /// <returns></returns>
        public bool EnviarLoteRPSv203Sincrono(string cdMunic, string certif, int amb, string versao,
            string pathEntr, out string msgDados, out int cdResult, out string msgResult, string CNPJPrest, out string nrNFSe, 
            out string dtReceb, out string prot, out string lsNFSe, out string lsMsgRet, out string lsMsgAlertaRet,
            out string lsMsgRetLote, out string retSoapEnviada, out string retSoapReceb,out int cdGrav, string px, string usu, string pw, string licenc,
            string pathRet)
        {
            NFSe_DLL.Servicos.NFSe.ABRASF2_03.EnviaLoteRPSv203Sincrono enviaLoteRPSSincrono = new NFSe_DLL.Servicos.NFSe.ABRASF2_03.EnviaLoteRPSv203Sincrono();
            // pathRet is the last argument and receives the answer file; cdGrav reports that write
            // apart from cdResult.
            return enviaLoteRPSSincrono.EnviarLoteRPSv203Sincrono(cdMunic, certif, amb, versao,pathEntr, out msgDados, out cdResult, out msgResult, CNPJPrest,
            out nrNFSe, out dtReceb, out prot, out lsNFSe, out lsMsgRet, out lsMsgAlertaRet, out lsMsgRetLote,
            out retSoapEnviada, out retSoapReceb, out cdGrav, px, usu, pw, licenc, pathRet);
        }

        /// <summary>
        /// Função que busca as cargas tributárias de serviços no IBPT.
        /// </summary>
        /// <param name="token">Token do cliente válido, fornecido pelo IBPT</param>
        /// <param name="CNPJ">CNPJ da empresa que está consultando, caso não for passado venha com 0</param>
        /// <param name="NbsLc116">Somente números e "." sem os traços, exemplo: 1.03.05</param>
        /// <param name="uf">Para estados com mais de uma alíquota pode-se procurar pela UF</param>
        /// <param name="descricao">A ser consultado, pode-se utilizar "" caso for muito específico, passar maior parte dos caracteres.</param>
        /// <param name="unidade">Unidade que esta sendo vendido</param>
        /// <param name="valor">Somente em reais, preço da NCM, NbsLc116.</param>
        /// <param name="licenca">Chave da licença</param>
        /// <param name="retXml">XML da resposta do webservice.</param>
        /// <param name="cStat">Código de retorno da função: -1 "erro" e 0 "ok"</param>
        /// <param name="msgResultado">Retorna a mensagem de erro, caso ocorra</param>
        /// <param name="nTentativa">Número de filtragens de erros retornados, valor máximo de 5</param>
        /// <returns></returns>
        public bool BuscarCargaTributariaIBPTServico(string token, string CNPJ, string NbsLc116, string uf, string descricao, string unidade, string valor, string licenca, out string retXml, out int cStat, out string msgResultado, int nTentativa = 0)
        {
            // The constructor argument 2 is passed as given to the service; nTentativa defaults to
            // 0 and is documented as capped at 5.
            Garlerex.Servicos.NFSe.BuscarCargaTributariaIBPTServico cargaTributaria = new Garlerex.Servicos.NFSe.BuscarCargaTributariaIBPTServico(2);

            // CNPJ should be "0" when none applies and NbsLc116 digits with dots only, e.g.
            // "1.03.05", as the parameter notes state.
            return cargaTributaria.ConsultaCargaTributaria(token, CNPJ, NbsLc116, uf, descricao, unidade, valor, licenca, out retXml, out cStat, out msgResultado, nTentativa);


        }

        /// <summary>
        /// Envia o XML validado e arquivo xsd para gravar no webservice NFB
        /// Cidade de Aparecida de Goiânia-GO
        /// </summary>
        /// <param name="cdMunicipio"></param>
        /// <param name="certificado"></param>
        /// <param name="tpAmbiente"></param>
        /// <param name="versaoDados"></param>
        /// <param name="arquivoEntrada"></param>
        /// <param name="cdResultado"></param>
        /// <param name="msgResultado"></param>
        /// <param name="CNPJPrestador"></param>
        /// <param name="chaveAcesso"></param>
        /// <param name="nNFSe"></param>
        /// <param name="proxy"></param>
        /// <param name="usuario"></param>
        /// <param name="senha"></param>
        /// <param name="licencaDll"></param>
        /// <returns></returns>
        public bool EnviarXMLNFB(string cdMunicipio, string certificado, int tpAmbiente, string versaoDados, string arquivoEntrada, out int cdResultado, out string msgResultado, string CNPJPrestador, out string chaveAcesso, out string nNFSe, string proxy, string usuario, string senha, string licencaDll)
        {

            NFSe_DLL.Servicos.NFSe.NFB.EnviaXMLNFB enviaNFSeV10_03_NFB = new NFSe_DLL.Servicos.NFSe.NFB.EnviaXMLNFB();
            // Outputs chaveAcesso and nNFSe come from the NFB service answer; they are not
            // validated here.
            return enviaNFSeV10_03_NFB.EnviarXMLNFB(cdMunicipio, certificado, tpAmbiente, versaoDados,
             arquivoEntrada, out cdResultado, out msgResultado,
            CNPJPrestador, out chaveAcesso, out nNFSe, proxy, usuario, senha, licencaDll);
        }

        public bool EnviarRPSSigissWeb(int ambiente, string xml, int cdMunicipio, out string retMensagem, out int cStat, string cnpj, string pw, string proxy, string usuarioProxy, string senhaProxy, string chLicenca)
        {
            Garlerex.Servicos.NFSe.SigissWeb.EnviaRPSSigissWeb listaNFSe = new Garlerex.Servicos.NFSe.SigissWeb.EnviaRPSSigissWeb();
            // The int cdMunicipio and plain xml string differ from the file-path based sends
            // above; pw is the provider password, separate from the proxy credentials.
            return listaNFSe.EnviarRPSSigissWeb(ambiente, xml, cdMunicipio, out retMensagem, out cStat, cnpj, pw, proxy, usuarioProxy, senhaProxy, chLicenca);
        }

        public bool CancelarNFSeSigissWeb(int tpAmbiente, int notaFiscal, string serie, int cdMunicipio, string motivo, out string retMensagem, out int cStat, string CNPJCPFPrestador, string pw, string proxy, string usuarioProxy, string senhaProxy, string chLicenca)
        {
            Garlerex.Servicos.NFSe.SigissWeb.CancelaNFSeSigissWeb CancelaNfse = new Garlerex.Servicos.NFSe.SigissWeb.CancelaNFSeSigissWeb();
            // notaFiscal is an int, so invoice numbers above int.MaxValue cannot be passed through
            // this entry point.
            return CancelaNfse.CancelarNFSeSigissWeb(tpAmbiente, notaFiscal, serie, cdMunicipio, motivo, out retMensagem, out cStat, CNPJCPFPrestador, pw, proxy, usuarioProxy, senhaProxy, chLicenca);
        }

        public string BuscarXMLRPSSigissWeb(int tpAmbiente, int rps, string serie, int cdMunicipio, out string retMensagem, out int cStat, string pathXML, out string msgResulGravacao, out int cStatGravacao, string CNPJCPFPrestador, string pw, string proxy, string usuarioProxy, string senhaProxy, string chLicenca)
        {
            Garlerex.Servicos.NFSe.SigissWeb.BuscaXMLRPSSigissWeb BuscaXml = new Garlerex.Servicos.NFSe.SigissWeb.BuscaXMLRPSSigissWeb();
            // Returns the fetched XML and also writes it to pathXML, reporting the write through
            // msgResulGravacao and cStatGravacao.
            return BuscaXml.BuscarXMLRPSSigissWeb(tpAmbiente, rps, serie, cdMunicipio, out retMensagem, out cStat, pathXML, out msgResulGravacao, out cStatGravacao, CNPJCPFPrestador, pw, proxy, usuarioProxy, senhaProxy, chLicenca);
        }
        public string BuscarXMLNFSeSigissWeb(int tpAmbiente, int notaFiscal, string serie, int cdMunicipio, out string retMensagem, out int cStat, string pathXML, out string msgResulGravacao, out int cStatGravacao, string CNPJCPFPrestador, string pw, string proxy, string usuarioProxy, string senhaProxy, string chLicenca)
        {
            Garlerex.Servicos.NFSe.SigissWeb.BuscaXMLNFSeSigissWeb BuscaXml = new Garlerex.Servicos.NFSe.SigissWeb.BuscaXMLNFSeSigissWeb();
            return BuscaXml.BuscarXMLNFSeSigissWeb(tpAmbiente, notaFiscal, serie, cdMunicipio, out retMensagem, out cStat, pathXML, out msgResulGravacao, out cStatGravacao, CNPJCPFPrestador, pw, proxy, usuarioProxy, senhaProxy, chLicenca);
        }

        public bool EnviarNFSeTomadoPrestadorSigissWeb(int tpAmbiente, int notaFiscal, string serie, int cdMunicipio, string ccPrestador, out string retMensagem, out int cStat, string CNPJCPFPrestador, string pw, string proxy, string usuarioProxy, string senhaProxy, string chLicenca)
        {
            Garlerex.Servicos.NFSe.SigissWeb.EnviaNFSeTomadoPrestadorSigissWeb Envinfsetomadoprestador = new Garlerex.Servicos.NFSe.SigissWeb.EnviaNFSeTomadoPrestadorSigissWeb();
            // ccPrestador is passed straight to the service; its format is defined there.
            return Envinfsetomadoprestador.EnviarNFSeTomadoPrestadorSigissWeb(tpAmbiente, notaFiscal, serie, cdMunicipio, ccPrestador, out retMensagem, out cStat, CNPJCPFPrestador, pw, proxy, usuarioProxy, senhaProxy, chLicenca);
        }


    }
}
