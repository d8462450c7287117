/*
 * Looks up an NFS-e from its RPS identification (number, series, type) and the provider's CNPJ,
 * across many municipal web-service providers. The method first checks the municipality code, the
 * CNPJ and the licence, and then asks SelURL_v2 for the endpoint, SOAP action, timeout and
 * certificate-error policy. It then tests cMunicipio against a series of provider tables and runs
 * the first branch that matches. Branches that log in with a user, password or token carried in
 * nomeCertificado run before the certificate is loaded, and the rest run after buscaCertNome. Each
 * branch builds ConsultarNfseRpsEnvio XML, sends it through a generated proxy class or a
 * hand-built SOAP envelope, and turns the reply into result codes, messages and NFS-e lists.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using NFSe_Util.WSeReceita;
using NFSe_Util.WSPortoVelho;
using NFSe_Util.WSPortalFacil;
using NFSe_Util.WSRecife;
using NFSe_Util.WSMaringa;
using NFSe_Util.WSMaringaTeste;
using NFSe_Util.WSSuperNova;
using NFSe_Util.WSAgili;
using NFSe_Util.WSGovDigital;
using NFSe_Util.WS4RConsultarNfsePorRPS;
using NFSe_Util.WSTecnosConsultaNFSeRPS;
using NFSe_Util.WSJPessoa;
using NFSe_Util.WSTiplanv2;
using NFSe_Util.WSPronin203;

namespace NFSe_Util
{
  /// <summary>
  /// Classe do NFSeLibrary, Objeto exposto para acesso aos serviços do
  /// WebService da NFSe.
  /// </summary>
  public partial class Util : NFSeLibrary_Interface
  {
    /// <summary>
    /// Returns the provider's reply XML, or an empty string when a check stops the call. cResultado
    /// and msgResultado carry the status. msgDados holds the request body that was built, and
    /// listaNFSe and listaMensagemRetorno hold what was parsed from the reply. SoapMsgTx and
    /// SoapMsgRx are filled only by branches that build the SOAP envelope by hand; proxy-class
    /// branches leave them empty. Proxy-class branches set 5000 themselves on a non-empty reply,
    /// while hand-built branches take their code from the HTTP helper they call.
    /// </summary>
    public String ConsultaNFSeRPS_v2(
        string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao,
        out string msgDados, out int cResultado, out string msgResultado,
        string CNPJPrestador, string IMPrestador, string numeroRPS, string serieRPS, string tipoRPS,
        out string listaNFSe, out string listaMensagemRetorno, out string SoapMsgTx, out string SoapMsgRx,
        string proxy, string usuario, string senha, string licenca
      )
    {
      // Holds the header document. It stays empty in branches that never build one, such as LINK3,
      // ISSe and 4R Sistemas, and the NFSwebWSXX branch clears it on purpose.
      string xmlCabec = "";
      string xmlRetornoDados;
      string URLWS;
      string WSAction;
      string WSTimeOut;
      string WSOperation;
      bool ignoreCertErro;
      string tempCMunicipio;
      // Every out parameter except cResultado is set to empty before the first early return,
      // because C# requires all of them to be assigned on every path. cResultado is assigned on
      // each path below.
      msgResultado = "";
      xmlRetornoDados = "";
      msgDados = ""; listaNFSe = ""; listaMensagemRetorno = "";
      SoapMsgRx = ""; SoapMsgTx = "";

      #region Provedores sem certificado

      // The checks run in a fixed order: municipality, CNPJ present, CNPJ valid, licence, then
      // endpoint lookup. The first failure returns an empty string with its code, so later steps
      // never see input that an earlier step rejected.
      if (string.IsNullOrEmpty(cMunicipio))
      {
        msgResultado = String.Format(M5601);
        cResultado = 5601;
        return "";
      }

      #region validações iniciais (Código Interno e CPNJ)
      // An empty or null CNPJ is rejected here, before ValidarCNPJ is called and before the Trim
      // below, which would throw on null.
      if (string.IsNullOrEmpty(CNPJPrestador))
      {
        msgResultado = String.Format(M5605);
        cResultado = 5605;
        return "";
      }

      // The trimmed CNPJ, not cMunicipio, is what ValidaLicenca receives. ValidarCNPJ on the next
      // line checks the value as given, without trimming.
      tempCMunicipio = CNPJPrestador.Trim();

      if (!ValidarCNPJ(CNPJPrestador))
      {
        // The rejected CNPJ is placed in the message template so the caller can see which value
        // failed.
        msgResultado = String.Format(M5606, CNPJPrestador);
        cResultado = 5606;
        return "";
      }
      #endregion

      #region Licença e URL
      #region validacoes iniciais (tipoambiente + licenca)
      // ValidaLicenca returns 0 when the licence is accepted. Any positive value is a failure
      // whose text it has already placed in msgResultado, so this method only has to return.
      cResultado = ValidaLicenca(tipoAmbiente, tempCMunicipio, licenca, out msgResultado, "ConsultaNfseRPS", true);
      if (cResultado > 0)
      {
        return "";
      }
      #endregion validacoes iniciais

      // SelURL_v2 resolves, for this municipality, environment and the ConsultaNfseRps operation,
      // the endpoint URL, SOAP action, timeout text, operation name and whether server certificate
      // errors are ignored. Every branch below depends on these outputs, so a positive code ends
      // the call here.
      cResultado = SelURL_v2(cMunicipio, tipoAmbiente, "ConsultaNfseRPS", out URLWS, out WSAction, out msgResultado, out WSTimeOut, out WSOperation, out ignoreCertErro);
      if (cResultado > 0)
      {
        return "";
      }
      #endregion

      #region e-Receita
      // Each provider table is searched with string IndexOf, so any occurrence of cMunicipio
      // inside the table text counts as a match. The test is > 0, not >= 0, so an occurrence at
      // the very first character does not count. Every branch ends with a return, so only the
      // first matching table is used.
      if (TabMuneReceita.IndexOf(cMunicipio) > 0)
      {
        // The e-Receita header has an XML declaration, a fixed 2.02 in the version attribute, and
        // the caller's trimmed versao inside versaoDados. For example, versao " 2.02 " becomes
        // <versaoDados>2.02</versaoDados>.
        xmlCabec = string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                      "<cabecalho versao=\"2.02\" " +
                                          "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                                          "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" " +
                                          "xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                                          "<versaoDados>{0}</versaoDados>" +
                                      "</cabecalho>", versao.Trim());

        // Most branches share this request shape: IdentificacaoRps, then Prestador. numeroRPS,
        // serieRPS and tipoRPS are trimmed with no null check, so all three must be non-null.
        // Their text is joined in as-is, with no XML escaping.
        msgDados = "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        // InscricaoMunicipal is optional. A null or empty IMPrestador leaves the element out
        // instead of sending it empty.
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        // A new proxy instance is created for each call, so the proxy, timeout and URL set on it
        // apply only to this request. The ServicePointManager settings below are different: they
        // affect the whole process.
        NFSe_Util.WSeReceita.NfseWebService objNFSe_eReceita = new NFSe_Util.WSeReceita.NfseWebService();
        if (!(string.IsNullOrEmpty(proxy)))
        {
          // The proxy address is used with bypass for local addresses turned on. Credentials are
          // attached only when usuario is given, and senha is ignored otherwise.
          WebProxy objWebProxy1 = new System.Net.WebProxy(proxy, true);
          if (!(string.IsNullOrEmpty(usuario)))
          {
            objWebProxy1.Credentials = new System.Net.NetworkCredential(usuario, senha);
          }
          objNFSe_eReceita.Proxy = objWebProxy1;
        }
        // WSTimeOut comes from SelURL_v2 as text and is parsed here, outside the try block, so it
        // must hold a valid integer.
        objNFSe_eReceita.Timeout = int.Parse(WSTimeOut);
        // The certificate-validation callback is process-wide. Removing ignoreCertCallback first,
        // then adding it back only when ignoreCertErro is set, stops repeated calls from stacking
        // copies. It also clears the callback when this municipality does not want certificate
        // errors ignored. Removing a delegate that is not attached does nothing.
        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
        if (ignoreCertErro)
        {
          ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
        }
        // TLS 1.2 is forced for the whole process, not only for this client, before the request
        // goes out.
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        try
        {
          objNFSe_eReceita.Url = URLWS;
          // This proxy takes the header and the body as two separate strings and returns the
          // provider's reply XML as text.
          xmlRetornoDados = objNFSe_eReceita.ConsultarNfsePorRps(xmlCabec, msgDados);
          // A null or empty reply becomes "" and is reported as 5018. Together with the initial
          // "", this means the parsing calls after the try always receive a non-null string.
          if (string.IsNullOrEmpty(xmlRetornoDados))
          {
            xmlRetornoDados = "";
            msgResultado = String.Format(M5018, xmlRetornoDados);
            cResultado = 5018;
          }
          else
          {
            msgResultado = String.Format(M5000);
            cResultado = 5000;
          }
        }
        catch (System.TimeoutException e)
        {
          // A timeout reports 5015 with the configured timeout and the exception text. A
          // cryptographic failure reports 5016. Any other exception goes to trataConectividade,
          // which returns the message and also sets cResultado.
          msgResultado = String.Format(M5015, WSTimeOut.ToString(), e.Message);
          cResultado = 5015;
        }
        catch (System.Security.Cryptography.CryptographicException e)
        {
          msgResultado = String.Format(M5016, e.Message);
          cResultado = 5016;
        }
        catch (System.Exception e)
        {
          msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
        }
        // Parsing runs on every outcome, including errors; in that case it receives the empty
        // string. The reply is returned unchanged, and the parsed lists go out alongside it.
        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);
        return xmlRetornoDados;
      }
      #endregion

      #region Nova Serrana 
      // Nova Serrana follows the e-Receita flow, but uses the PortalFacil proxy class. Its header
      // and body use the provider's own schema namespace, the header's version attribute is 2.00,
      // and there is no XML declaration.
      if (TabMunPortalFacil.IndexOf(cMunicipio) > 0)
      {
        xmlCabec = string.Format("<cabecalho " +
                                      "xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\" " +
                                      "versao=\"2.00\">" +
                                          "<versaoDados>{0}</versaoDados>" +
                                      "</cabecalho>", versao.Trim());

        NFSe_Util.WSPortalFacil.NfseWSService objNFSe_PortalFacil = new NFSe_Util.WSPortalFacil.NfseWSService();

        // The body uses the same namespace as the header, not the ABRASF one used by most other
        // branches.
        msgDados = "<ConsultarNfseRpsEnvio xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        if (!(string.IsNullOrEmpty(proxy)))
        {
          WebProxy objWebProxy1 = new System.Net.WebProxy(proxy, true);
          if (!(string.IsNullOrEmpty(usuario)))
          {
            objWebProxy1.Credentials = new System.Net.NetworkCredential(usuario, senha);
          }
          objNFSe_PortalFacil.Proxy = objWebProxy1;
        }
        objNFSe_PortalFacil.Timeout = int.Parse(WSTimeOut);
        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
        if (ignoreCertErro)
        {
          ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
        }
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        try
        {
          objNFSe_PortalFacil.Url = URLWS;
          // The reply handling and the three catch clauses below work exactly as in the e-Receita
          // branch, so the result codes mean the same thing across these proxy branches.
          xmlRetornoDados = objNFSe_PortalFacil.ConsultarNfsePorRps(xmlCabec, msgDados);
          if (string.IsNullOrEmpty(xmlRetornoDados))
          {
            xmlRetornoDados = "";
            msgResultado = String.Format(M5018, xmlRetornoDados);
            cResultado = 5018;
          }
          else
          {
            msgResultado = String.Format(M5000);
            cResultado = 5000;
          }
        }
        catch (System.TimeoutException e)
        {
          msgResultado = String.Format(M5015, WSTimeOut.ToString(), e.Message);
          cResultado = 5015;
        }
        catch (System.Security.Cryptography.CryptographicException e)
        {
          msgResultado = String.Format(M5016, e.Message);
          cResultado = 5016;
        }
        catch (System.Exception e)
        {
          msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
        }
        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);
        return xmlRetornoDados;
      }
      #endregion

      #region SEMFAZ
      // SEMFAZ municipalities send an ABRASF-namespace header with version 2.00 and no XML
      // declaration. They are served by the WSPortoVelho proxy class.
      if (TabMunSEMFAZ.IndexOf(cMunicipio) > 0)
      {
        xmlCabec = string.Format("<cabecalho " +
                                      "xmlns=\"http://www.abrasf.org.br/nfse.xsd\" " +
                                      "versao=\"2.00\">" +
                                          "<versaoDados>{0}</versaoDados>" +
                                      "</cabecalho>", versao.Trim());

        msgDados = "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        // The SEMFAZ table is served by this proxy class; only the URL from SelURL_v2 tells one
        // municipality's endpoint from another's.
        NFSe_Util.WSPortoVelho.NfseWSService objNFSe_norte = new NFSe_Util.WSPortoVelho.NfseWSService();

        if (!(string.IsNullOrEmpty(proxy)))
        {
          WebProxy objWebProxy1 = new System.Net.WebProxy(proxy, true);
          if (!(string.IsNullOrEmpty(usuario)))
          {
            objWebProxy1.Credentials = new System.Net.NetworkCredential(usuario, senha);
          }
          objNFSe_norte.Proxy = objWebProxy1;
        }
        objNFSe_norte.Timeout = int.Parse(WSTimeOut);
        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
        if (ignoreCertErro)
        {
          ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
        }
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        try
        {
          objNFSe_norte.Url = URLWS;
          xmlRetornoDados = objNFSe_norte.ConsultarNfsePorRps(xmlCabec, msgDados);
          if (string.IsNullOrEmpty(xmlRetornoDados))
          {
            xmlRetornoDados = "";
            msgResultado = String.Format(M5018, xmlRetornoDados);
            cResultado = 5018;
          }
          else
          {
            msgResultado = String.Format(M5000);
            cResultado = 5000;
          }
        }
        catch (System.TimeoutException e)
        {
          msgResultado = String.Format(M5015, WSTimeOut.ToString(), e.Message);
          cResultado = 5015;
        }
        catch (System.Security.Cryptography.CryptographicException e)
        {
          msgResultado = String.Format(M5016, e.Message);
          cResultado = 5016;
        }
        catch (System.Exception e)
        {
          msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
        }
        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);
        return xmlRetornoDados;
      }
      #endregion

      #region fiorilli
      // Fiorilli, SAATRI, NFSwebWSXX and AGILI log in with credentials rather than a certificate.
      // For them, nomeCertificado carries those credentials as a pipe-separated string and must be
      // present. These branches run before any certificate lookup, so no certificate needs to
      // exist in the store.
      if (TabMunFiorilli.IndexOf(cMunicipio) > 0)
      {
        string usuarioFiorilli = "";
        string passwordFiorilli = "";

        if (string.IsNullOrEmpty(nomeCertificado))
        {
          msgResultado = String.Format(M5406, "");
          cResultado = 5406;
          return "";
        }
        // The whole string is trimmed before the prefix test, so leading spaces do not stop
        // "CNPJ|" from matching. Matching is case-sensitive.
        nomeCertificado = nomeCertificado.Trim();

        // The expected form is CNPJ|user|password. For example, "CNPJ|u1|p1" splits into
        // ["CNPJ","u1","p1"], giving user u1 and password p1, each trimmed. Only the first three
        // fields are read. Fewer than three gives 5407, and a different prefix gives 5410.
        if (nomeCertificado.StartsWith("CNPJ|"))
        {
          try
          {
            //CNPJ | USUARIO | SENHA
            string[] partes = nomeCertificado.Split(new char[] { '|' });
            if (partes.Length < 3)
            {
              msgResultado = String.Format(M5407, nomeCertificado);
              cResultado = 5407;
              return "";
            }
            usuarioFiorilli = partes[1].Trim();
            passwordFiorilli = partes[2].Trim();
          }
          catch (System.Exception e)
          {
            // This catch guards the split and the indexing. Any exception there becomes 5406, with
            // the credential string and the error text in the message.
            msgResultado = String.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + e.Message + "]");
            cResultado = 5406;
            return "";
          }
        }
        else
        {
          msgResultado = String.Format(M5410, nomeCertificado);
          cResultado = 5410;
          return "";
        }


        xmlCabec = string.Format("<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\">" +
                                          "<versaoDados>{0}</versaoDados>" +
                                      "</cabecalho>", versao.Trim());

        String soapHeader, soapEnvelope, SOAPBody;

        msgDados = "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        // The Fiorilli envelope has an empty SOAP header. Its body places the request XML
        // directly, neither escaped nor in CDATA, followed by username and password elements, all
        // inside ws:consultarNfsePorRps.
        soapHeader = "";
        soapEnvelope  = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
        soapEnvelope += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ws=\"http://ws.issweb.fiorilli.com.br/\"  xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\">";
        soapEnvelope += "<soapenv:Header>{0}</soapenv:Header>";
        soapEnvelope += "<soapenv:Body>{1}</soapenv:Body></soapenv:Envelope>";

        SOAPBody = string.Format("<ws:consultarNfsePorRps>{0}<username>{1}</username><password>{2}</password></ws:consultarNfsePorRps>", msgDados, usuarioFiorilli, passwordFiorilli);

        // The envelope template is a composite format string: {0} takes the header and {1} the
        // body. The template itself must contain no other braces.
        SoapMsgTx = string.Format(soapEnvelope, soapHeader, SOAPBody);

        try
        {
          // chamaWSHTTP2 posts the envelope without a client certificate and sets cResultado and
          // msgResultado itself. Only an exception that escapes it is mapped here to 5020, which
          // leaves SoapMsgRx as the empty string it started as.
          SoapMsgRx = chamaWSHTTP2(WSTimeOut, SoapMsgTx, URLWS, WSAction, proxy, usuario, senha, out cResultado, out msgResultado);
        }
        catch (System.Exception ex)
        {
          msgResultado = string.Format(M5020, ex.Message);
          cResultado = 5020;
        }

        // extraiRespostaTXT2 takes the ConsultarNfseRpsResposta content out of the raw reply.
        // After a failed call it works on the empty string.
        xmlRetornoDados = extraiRespostaTXT2(SoapMsgRx, "ConsultarNfseRpsResposta");
        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);

        return xmlRetornoDados;
      }
      #endregion

      #region SAATRI
      // SAATRI follows the same credential pattern with the form CPF|user|password. A wrong prefix
      // gives 5409, and fewer than three fields gives 5407.
      if (TabMunSAATRI.IndexOf(cMunicipio) > 0)
      {
        string usuarioSAATRI = "";
        string passwordSAATRI = "";

        if (string.IsNullOrEmpty(nomeCertificado))
        {
          msgResultado = String.Format(M5406, "");
          cResultado = 5406;
          return "";
        }
        nomeCertificado = nomeCertificado.Trim();

        if (nomeCertificado.StartsWith("CPF|"))
        {
          try
          {
            //CPF | USUARIO | SENHA
            string[] partes = nomeCertificado.Split(new char[] { '|' });
            if (partes.Length < 3)
            {
              msgResultado = String.Format(M5407, nomeCertificado);
              cResultado = 5407;
              return "";
            }
            usuarioSAATRI = partes[1].Trim();
            passwordSAATRI = partes[2].Trim();
          }
          catch (System.Exception e)
          {
            msgResultado = String.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + e.Message + "]");
            cResultado = 5406;
            return "";
          }
        }
        else
        {
          msgResultado = String.Format(M5409, nomeCertificado);
          cResultado = 5409;
          return "";
        }

        xmlCabec = string.Format("<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\">" +
                                          "<versaoDados>{0}</versaoDados>" +
                                      "</cabecalho>", versao.Trim());
        String soapHeader, soapEnvelope, SOAPBody;

        // The SAATRI body also declares the xsi and xsd namespaces on the root element, alongside
        // the ABRASF default namespace.
        msgDados = "<ConsultarNfseRpsEnvio  xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        soapEnvelope  = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
        soapEnvelope += "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
        soapEnvelope += "<s:Header>{0}</s:Header>";
        soapEnvelope += "<s:Body>{1}</s:Body></s:Envelope>";

        // The credentials go into a WS-Security UsernameToken header, marked mustUnderstand, with
        // the password type PasswordText and a fixed token Id. Both values are trimmed again here
        // but not XML-escaped.
        soapHeader = "<wsse:Security s:mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\" xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">";
        soapHeader += "<wsse:UsernameToken wsu:Id=\"UsernameToken-18\">";
        soapHeader = soapHeader + "<wsse:Username>" + usuarioSAATRI.Trim() + "</wsse:Username>";
        soapHeader = soapHeader + "<wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">" + passwordSAATRI.Trim() + "</wsse:Password>";
        soapHeader += "</wsse:UsernameToken></wsse:Security>";

        // The body carries the header and the request as CDATA inside nfseCabecMsg and
        // nfseDadosMsg. Each of these sets xmlns="" so it does not inherit the nfse default
        // namespace declared on the request element.
        SOAPBody = "<nfse:ConsultarNfsePorRpsRequest xmlns=\"http://nfse.abrasf.org.br\">";
        SOAPBody = SOAPBody + "<nfseCabecMsg xmlns=\"\"><![CDATA[" + xmlCabec + "]]></nfseCabecMsg>";
        SOAPBody = SOAPBody + "<nfseDadosMsg xmlns=\"\"><![CDATA[" + msgDados + "]]></nfseDadosMsg>";
        SOAPBody += "</nfse:ConsultarNfsePorRpsRequest>";

        SoapMsgTx = string.Format(soapEnvelope, soapHeader, SOAPBody);

        try
        {
          SoapMsgRx = chamaWSHTTP2(WSTimeOut, SoapMsgTx, URLWS, WSAction, proxy, usuario, senha, out cResultado, out msgResultado);
        }
        catch (System.Exception ex)
        {
          msgResultado = string.Format(M5020, ex.Message);
          cResultado = 5020;
        }

        // Every ' xmlns=""' attribute is removed from the reply before the outputXML content is
        // taken out of it.
        xmlRetornoDados = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"",""), "outputXML");
        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);

        return xmlRetornoDados;
      }
      #endregion

      #region NFSwebWSXX
      // NFSwebWSXX expects SENHA|first|second, and a different prefix gives 5412. No header
      // document is sent: this proxy takes only the body, which starts with an XML declaration.
      if (TabMunSuperNova.IndexOf(cMunicipio) > 0)
      {
        string usuarioSuperNova = "";
        string passwordSuperNova = "";

        if (string.IsNullOrEmpty(nomeCertificado))
        {
          msgResultado = String.Format(M5406, "");
          cResultado = 5406;
          return "";
        }
        nomeCertificado = nomeCertificado.Trim();

        if (nomeCertificado.StartsWith("SENHA|"))
        {
          try
          {
            //SENHA | USUARIO | SENHA
            string[] partes = nomeCertificado.Split(new char[] { '|' });
            if (partes.Length < 3)
            {
              msgResultado = String.Format(M5407, nomeCertificado);
              cResultado = 5407;
              return "";
            }
            usuarioSuperNova = partes[1].Trim();
            passwordSuperNova = partes[2].Trim();
          }
          catch (System.Exception e)
          {
            msgResultado = String.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + e.Message + "]");
            cResultado = 5406;
            return "";
          }
        }
        else
        {
          msgResultado = String.Format(M5412, nomeCertificado);
          cResultado = 5412;
          return "";
        }


        xmlCabec = "";

        msgDados = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
        msgDados = msgDados + "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        // Unlike in other branches, the two credential parts travel inside Prestador. The field
        // after the first pipe fills Senha and the field after the second pipe fills FraseSecreta,
        // with no XML escaping.
        msgDados = msgDados + "<Senha>" + usuarioSuperNova + "</Senha>";
        msgDados = msgDados + "<FraseSecreta>" + passwordSuperNova + "</FraseSecreta>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        NFSe_Util.WSSuperNova.IuWebServiceIssDigitalservice objNFSe_SuperNova = new NFSe_Util.WSSuperNova.IuWebServiceIssDigitalservice();
        objNFSe_SuperNova.Url = URLWS;

        if (!(string.IsNullOrEmpty(proxy)))
        {
          WebProxy objWebProxy1 = new System.Net.WebProxy(proxy, true);
          if (!(string.IsNullOrEmpty(usuario)))
          {
            objWebProxy1.Credentials = new System.Net.NetworkCredential(usuario, senha);
          }
          objNFSe_SuperNova.Proxy = objWebProxy1;
        }
        objNFSe_SuperNova.Timeout = int.Parse(WSTimeOut);
        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
        if (ignoreCertErro)
        {
          ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
        }
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        try
        {
          // The single-argument call sends only the body, so the empty xmlCabec is never
          // transmitted.
          xmlRetornoDados = objNFSe_SuperNova.ConsultarNfsePorRps(msgDados);

          if (string.IsNullOrEmpty(xmlRetornoDados))
          {
            xmlRetornoDados = "";
            msgResultado = String.Format(M5018, xmlRetornoDados);
            cResultado = 5018;
          }
          else
          {
            msgResultado = String.Format(M5000);
            cResultado = 5000;
          }
        }
        catch (System.TimeoutException e)
        {
          msgResultado = String.Format(M5015, WSTimeOut.ToString(), e.Message);
          cResultado = 5015;
        }
        catch (System.Security.Cryptography.CryptographicException e)
        {
          msgResultado = String.Format(M5016, e.Message);
          cResultado = 5016;
        }
        catch (System.Exception e)
        {
          msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
        }
        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);
        return xmlRetornoDados;
      }
      #endregion

      #region AGILI
      // AGILI expects TOKEN|value. One field after the prefix is enough, and anything after a
      // second pipe is ignored. A different prefix gives 5413.
      if (TabMunAgili.IndexOf(cMunicipio) > 0)
      {
        string tokenAgili = "";

        if (string.IsNullOrEmpty(nomeCertificado))
        {
          msgResultado = String.Format(M5406, "");
          cResultado = 5406;
          return "";
        }
        nomeCertificado = nomeCertificado.Trim();

        if (nomeCertificado.StartsWith("TOKEN|"))
        {
          try
          {
            //TOKEN | TOKEN 
            string[] partes = nomeCertificado.Split(new char[] { '|' });
            // Because the prefix test passed, Split returns at least two parts here, even for
            // "TOKEN|", whose token is then the empty string.
            if (partes.Length < 2)
            {
              msgResultado = String.Format(M5407, nomeCertificado);
              cResultado = 5407;
              return "";
            }
            tokenAgili = partes[1].Trim();
          }
          catch (System.Exception e)
          {
            msgResultado = String.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + e.Message + "]");
            cResultado = 5406;
            return "";
          }
        }
        else
        {
          msgResultado = String.Format(M5413, nomeCertificado);
          cResultado = 5413;
          return "";
        }

        xmlCabec = string.Format("<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\">" +
                                          "<versaoDados>{0}</versaoDados>" +
                                      "</cabecalho>", versao.Trim());
        msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
        msgDados = msgDados + "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        NFSe_Util.WSAgili.ServicoNFSe objNFSe_Agile = new NFSe_Util.WSAgili.ServicoNFSe();
        // The token travels in the proxy's TokenValue object, through its Chave field, rather than
        // inside the request XML. It must be set before the call.
        NFSe_Util.WSAgili.Token obj_Token = new NFSe_Util.WSAgili.Token();
        obj_Token.Chave = tokenAgili;
        objNFSe_Agile.TokenValue = obj_Token;

        if (!(string.IsNullOrEmpty(proxy)))
        {
          WebProxy objWebProxy1 = new System.Net.WebProxy(proxy, true);
          if (!(string.IsNullOrEmpty(usuario)))
          {
            objWebProxy1.Credentials = new System.Net.NetworkCredential(usuario, senha);
          }
          objNFSe_Agile.Proxy = objWebProxy1;
        }
        objNFSe_Agile.Timeout = int.Parse(WSTimeOut);
        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
        if (ignoreCertErro)
        {
          ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
        }
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        try
        {
          objNFSe_Agile.Url = URLWS;
          xmlRetornoDados = objNFSe_Agile.ConsultarNfsePorRps(xmlCabec, msgDados);
          if (string.IsNullOrEmpty(xmlRetornoDados))
          {
            xmlRetornoDados = "";
            msgResultado = String.Format(M5018, xmlRetornoDados);
            cResultado = 5018;
          }
          else
          {
            msgResultado = String.Format(M5000);
            cResultado = 5000;
          }
        }
        catch (System.TimeoutException e)
        {
          msgResultado = String.Format(M5015, WSTimeOut.ToString(), e.Message);
          cResultado = 5015;
        }
        catch (System.Security.Cryptography.CryptographicException e)
        {
          msgResultado = String.Format(M5016, e.Message);
          cResultado = 5016;
        }
        catch (System.Exception e)
        {
          msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
        }
        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);
        return xmlRetornoDados;
      }
      #endregion
      #endregion

      // From here on, branches authenticate with a client certificate. The object starts as an
      // empty X509Certificate2. buscaCertNome fills it unless nomeCertificado is the literal
      // [SEM_CERTIFICADO]; in that case the empty object is what later branches receive.
      X509Certificate2 objX509Certificate2 = new X509Certificate2();
      if (nomeCertificado != "[SEM_CERTIFICADO]")
      {
        // buscaCertNome may rewrite nomeCertificado through ref and fills the certificate. Results
        // 0 and 1 both let the call continue; only values above 1 stop it, with msgResultado
        // already set by the lookup.
        cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref objX509Certificate2);
        if (cResultado > 1)
        {
          return "";
        }
      }

      #region Coplan
      // Coplan sends a header without a namespace and a body in the ABRASF namespace, using a
      // hand-built envelope.
      if (TabMunCoplan.IndexOf(cMunicipio) > 0)
      {
        xmlCabec = "<cabecalho versao=\"2.00\">" + 
                      "<versaoDados>" + versao.Trim() + "</versaoDados>" + 
                   "</cabecalho>";

        msgDados = "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        String SOAPBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\"><soapenv:Header/><soapenv:Body><nfse:ConsultarNfsePorRpsRequest><nfseCabecMsg>{0}</nfseCabecMsg><nfseDadosMsg>{1}</nfseDadosMsg></nfse:ConsultarNfsePorRpsRequest></soapenv:Body></soapenv:Envelope>";
        // Both documents pass through trataEscape before being placed in nfseCabecMsg and
        // nfseDadosMsg, so they travel as escaped text rather than CDATA.
        SoapMsgTx = String.Format(SOAPBody, trataEscape(xmlCabec), trataEscape(msgDados));

        try
        {
          // Coplan posts through chamaWSHTTP2, which is not given the certificate loaded above.
          SoapMsgRx = chamaWSHTTP2(WSTimeOut, SoapMsgTx, URLWS, WSAction, proxy, usuario, senha, out cResultado, out msgResultado);
        }
        catch (System.Exception ex)
        {
          msgResultado = string.Format(M5020, ex.Message);
          cResultado = 5020;
        }

        // The reply is read from the outputXML element, as in the other ABRASF-style hand-built
        // branches.
        xmlRetornoDados = extraiRespostaTXT(SoapMsgRx, "outputXML");
        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);
        return xmlRetornoDados;
      };
      #endregion

      #region Fintel ISS - PontaGrossa
      // Ponta Grossa's Fintel ISS uses its own schema namespace in the body and a SOAP 1.2
      // envelope (the 2003/05 namespace), with the header and body escaped into iss:cabecalho and
      // iss:xml.
      if (TabMunfintelISS.IndexOf(cMunicipio) > 0)
      {
        xmlCabec = "<cabecalho versao=\"2.00\">" +
                      "<versaoDados>" + versao.Trim() + "</versaoDados>" +
                   "</cabecalho>";

        msgDados = "<ConsultarNfseRpsEnvio xmlns=\"http://iss.pontagrossa.pr.gov.br/Arquivos/nfse.xsd\">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        String SOAPBody = "<soapenv:Envelope xmlns:soapenv=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:iss=\"https://iss.pontagrossa.pr.gov.br\"><soapenv:Header/><soapenv:Body><iss:ConsultarNfsePorRps><iss:cabecalho>{0}</iss:cabecalho><iss:xml>{1}</iss:xml></iss:ConsultarNfsePorRps></soapenv:Body></soapenv:Envelope>";
        SoapMsgTx = String.Format(SOAPBody, trataEscape(xmlCabec), trataEscape(msgDados));

        try
        {
          // chamaWSSOAP12 posts the SOAP 1.2 envelope and, unlike chamaWSHTTP2, also receives the
          // client certificate.
          SoapMsgRx = chamaWSSOAP12(WSTimeOut, SoapMsgTx, URLWS, WSAction, objX509Certificate2, proxy, usuario, senha, out cResultado, out msgResultado);
        }
        catch (System.Exception ex)
        {
          msgResultado = string.Format(M5020, ex.Message);
          cResultado = 5020;
        }

        // This provider returns its content inside ConsultarNfsePorRpsResult.
        xmlRetornoDados = extraiRespostaTXT(SoapMsgRx, "ConsultarNfsePorRpsResult");
        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);
        return xmlRetornoDados;
      }
      #endregion

      #region LINK3
      // LINK3 sends only the request body, with its own XML declaration, inside CDATA in a single
      // arg0 element. No header document is built.
      if (TabMunLINK3.IndexOf(cMunicipio) > 0)
      {
        msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        String SOAPBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:impl=\"http://impl.nfse.services.l3grp.link3.com.br/\"><soapenv:Header/><soapenv:Body><impl:consultarNfsePorRps><arg0><![CDATA[{0}]]></arg0></impl:consultarNfsePorRps></soapenv:Body></soapenv:Envelope>";
        // msgDados is a format argument, not part of the format text, so braces inside it are
        // passed through unchanged.
        SoapMsgTx = String.Format(SOAPBody, msgDados);

        try
        {
          SoapMsgRx = chamaWSHTTP2(WSTimeOut, SoapMsgTx, URLWS, WSAction, proxy, usuario, senha, out cResultado, out msgResultado);
        }
        catch (System.Exception ex)
        {
          msgResultado = string.Format(M5020, ex.Message);
          cResultado = 5020;
        }

        // LINK3 returns its content in the return element.
        xmlRetornoDados = extraiRespostaTXT(SoapMsgRx, "return");
        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);
        return xmlRetornoDados;
      }
      #endregion

      #region AMTEC
      // AMTEC uses the Goiânia schema namespace for the request body and posts only that body,
      // escaped, inside ArquivoXML.
      if (TabMunAMTEC.IndexOf(cMunicipio) > 0)
      {
        xmlCabec = "<cabecalho versao=\"2.00\">" +
                      "<versaoDados>" + versao.Trim() + "</versaoDados>" +
                   "</cabecalho>";

        msgDados = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
        msgDados = msgDados + "<ConsultarNfseRpsEnvio xmlns=\"http://nfse.goiania.go.gov.br/xsd/nfse_gyn_v02.xsd\">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        String SOAPBody = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><ConsultarNfseRps xmlns=\"http://nfse.goiania.go.gov.br/ws/\"><ArquivoXML>{0}</ArquivoXML></ConsultarNfseRps></soap:Body></soap:Envelope>";
        SoapMsgTx = String.Format(SOAPBody, trataEscape(msgDados));

        try
        {
          // AMTEC is posted through chamaWSHTTPS2 with the client certificate, and the reply is
          // read from ConsultarNfseRpsResult.
          SoapMsgRx = chamaWSHTTPS2(WSTimeOut, SoapMsgTx, URLWS, WSAction, objX509Certificate2, proxy, usuario, senha, out cResultado, out msgResultado);
        }
        catch (System.Exception ex)
        {
          msgResultado = string.Format(M5020, ex.Message);
          cResultado = 5020;
        }

        xmlRetornoDados = extraiRespostaTXT(SoapMsgRx, "ConsultarNfseRpsResult");
        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);
        return xmlRetornoDados;
      }
      #endregion

      #region DigiFred
      // DigiFred puts both documents in CDATA, and the header keeps its own XML declaration inside
      // it.
      if (TabMunDigiFred.IndexOf(cMunicipio) > 0)
      {
        xmlCabec = string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.00\">" +
                              "<versaoDados>{0}</versaoDados>" +
                              "</cabecalho>", versao.Trim());

        String SOAPBody = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\"><soapenv:Header/><soapenv:Body><nfse:ConsultarNfsePorRpsRequest><nfseCabecMsg><![CDATA[{0}]]></nfseCabecMsg><nfseDadosMsg><![CDATA[{1}]]></nfseDadosMsg></nfse:ConsultarNfsePorRpsRequest></soapenv:Body></soapenv:Envelope>";

        msgDados = "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        SoapMsgTx = String.Format(SOAPBody, xmlCabec, msgDados);

        try
        {
          // DigiFred is posted without a certificate through chamaWSHTTP2, and the reply is read
          // from outputXML.
          SoapMsgRx = chamaWSHTTP2(WSTimeOut, SoapMsgTx, URLWS, WSAction, proxy, usuario, senha, out cResultado, out msgResultado);
        }
        catch (System.Exception ex)
        {
          msgResultado = string.Format(M5020, ex.Message);
          cResultado = 5020;
        }

        xmlRetornoDados = extraiRespostaTXT(SoapMsgRx, "outputXML");
        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);
        return xmlRetornoDados;
      }
      #endregion

      #region ISSe
      // The ISSe body declares the xmldsig and xsi namespaces and a schemaLocation pointing at the
      // 2.01 schema. No header document is sent.
      if (TabMunISSe.IndexOf(cMunicipio) > 0)
      {
        msgDados = "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\" xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.abrasf.org.br/nfse.xsd nfse_v2.01.xsd \">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        // tipoAmbiente selects the proxy class: exactly 1 uses WSMaringa, and any other value,
        // including unexpected ones, uses WSMaringaTeste. Both paths send the body with the client
        // certificate and apply the same status handling.
        if(tipoAmbiente == 1){
          //PRODUCAO
          NFSe_Util.WSMaringa.NfseServicesService objNFSe_ISSe = new NFSe_Util.WSMaringa.NfseServicesService();
          objNFSe_ISSe.Url = URLWS;

          // The certificate is added even when nomeCertificado was [SEM_CERTIFICADO], in which
          // case the object added is the empty one created above.
          objNFSe_ISSe.ClientCertificates.Add(objX509Certificate2);

          if (!(string.IsNullOrEmpty(proxy)))
          {
            WebProxy objWebProxy1 = new System.Net.WebProxy(proxy, true);
            if (!(string.IsNullOrEmpty(usuario)))
            {
              objWebProxy1.Credentials = new System.Net.NetworkCredential(usuario, senha);
            }
            objNFSe_ISSe.Proxy = objWebProxy1;
          }
          objNFSe_ISSe.Timeout = int.Parse(WSTimeOut);
          ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
          if (ignoreCertErro)
          {
            ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
          }
          ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
          // Besides forcing TLS 1.2, both ISSe paths switch on Expect100Continue for the whole
          // process. Nothing here switches it off, so later requests from any branch inherit it.
          ServicePointManager.Expect100Continue = true;

          try
          {
            xmlRetornoDados = objNFSe_ISSe.ConsultarNfseRps(msgDados);

            if (string.IsNullOrEmpty(xmlRetornoDados))
            {
              xmlRetornoDados = "";
              msgResultado = String.Format(M5018, xmlRetornoDados);
              cResultado = 5018;
            }
            else
            {
              msgResultado = String.Format(M5000);
              cResultado = 5000;
            }

          }
          catch (System.TimeoutException e)
          {
            msgResultado = String.Format(M5015, WSTimeOut.ToString(), e.Message);
            cResultado = 5015;
          }
          catch (System.Security.Cryptography.CryptographicException e)
          {
            msgResultado = String.Format(M5016, e.Message);
            cResultado = 5016;
          }
          catch (System.Exception e)
          {
            msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
          }
        }
        else{
        //HOMOLOGACAO
        NFSe_Util.WSMaringaTeste.NfseServicesService objNFSe_ISSe = new NFSe_Util.WSMaringaTeste.NfseServicesService();
        // The test-environment path mirrors the production path, using the WSMaringaTeste proxy
        // class.
        objNFSe_ISSe.Url = URLWS;

        objNFSe_ISSe.ClientCertificates.Add(objX509Certificate2);
        if (!(string.IsNullOrEmpty(proxy)))
        {
          WebProxy objWebProxy1 = new System.Net.WebProxy(proxy, true);
          if (!(string.IsNullOrEmpty(usuario)))
          {
            objWebProxy1.Credentials = new System.Net.NetworkCredential(usuario, senha);
          }
          objNFSe_ISSe.Proxy = objWebProxy1;
        }
        objNFSe_ISSe.Timeout = int.Parse(WSTimeOut);
        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
        if (ignoreCertErro)
        {
          ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
        }
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        ServicePointManager.Expect100Continue = true;

        try
        {
          xmlRetornoDados = objNFSe_ISSe.ConsultarNfseRps(msgDados);

          if (string.IsNullOrEmpty(xmlRetornoDados))
          {
            xmlRetornoDados = "";
            msgResultado = String.Format(M5018, xmlRetornoDados);
            cResultado = 5018;
          }
          else
          {
            msgResultado = String.Format(M5000);
            cResultado = 5000;
          }
        }
        catch (System.TimeoutException e)
        {
          msgResultado = String.Format(M5015, WSTimeOut.ToString(), e.Message);
          cResultado = 5015;
        }
        catch (System.Security.Cryptography.CryptographicException e)
        {
          msgResultado = String.Format(M5016, e.Message);
          cResultado = 5016;
        }
        catch (System.Exception e)
        {
          msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
        }

        }

        // Both environment paths join here for the shared parsing and the return.
        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);

        return xmlRetornoDados;
      }
      #endregion

      #region eGov Digital
      // eGov Digital attaches the certificate before setting the URL.
      if (TabGovDigital.IndexOf(cMunicipio) > 0)
      {
        msgDados = "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        NFSe_Util.WSGovDigital.NfseServiceImplPocosService objNFSe_GovDigital = new NFSe_Util.WSGovDigital.NfseServiceImplPocosService();
        objNFSe_GovDigital.ClientCertificates.Add(objX509Certificate2);
        objNFSe_GovDigital.Url = URLWS;

        if (!(string.IsNullOrEmpty(proxy)))
        {
          WebProxy objWebProxy1 = new System.Net.WebProxy(proxy, true);
          if (!(string.IsNullOrEmpty(usuario)))
          {
            objWebProxy1.Credentials = new System.Net.NetworkCredential(usuario, senha);
          }
          objNFSe_GovDigital.Proxy = objWebProxy1;
        }
        objNFSe_GovDigital.Timeout = int.Parse(WSTimeOut);
        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
        if (ignoreCertErro)
        {
          ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
        }
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        try
        {
          // The 2.01 header is built inside the try block, just before ConsultarNfsePorRps
          // receives the header and body separately.
          xmlCabec = string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\">" +
                                                "<versaoDados>{0}</versaoDados>" +
                                              "</cabecalho>", versao.Trim());

          xmlRetornoDados = objNFSe_GovDigital.ConsultarNfsePorRps(xmlCabec, msgDados);
          if (string.IsNullOrEmpty(xmlRetornoDados))
          {
            xmlRetornoDados = "";
            msgResultado = String.Format(M5018, xmlRetornoDados);
            cResultado = 5018;
          }
          else
          {
            msgResultado = String.Format(M5000);
            cResultado = 5000;
          }
        }
        catch (System.TimeoutException e)
        {
          msgResultado = String.Format(M5015, WSTimeOut.ToString(), e.Message);
          cResultado = 5015;
        }
        catch (System.Security.Cryptography.CryptographicException e)
        {
          msgResultado = String.Format(M5016, e.Message);
          cResultado = 5016;
        }
        catch (System.Exception e)
        {
          msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
        }
        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);

        return xmlRetornoDados;
      }
      #endregion

      #region 4R Sistemas
      if (TabMunSistemas4R.IndexOf(cMunicipio) > 0)
      {
        msgDados = "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        // 4R Sistemas uses a proxy whose Execute method takes only the body, so no header document
        // is sent.
        NFSe_Util.WS4RConsultarNfsePorRPS.ConsultarNfsePorRps objWS4R = new NFSe_Util.WS4RConsultarNfsePorRPS.ConsultarNfsePorRps();
        objWS4R.Url = URLWS;
        // The certificate is added without checking for [SEM_CERTIFICADO].
        objWS4R.ClientCertificates.Add(objX509Certificate2);

        if (!(string.IsNullOrEmpty(proxy)))
        {
          WebProxy objWebProxy1 = new System.Net.WebProxy(proxy, true);
          if (!(string.IsNullOrEmpty(usuario)))
          {
            objWebProxy1.Credentials = new System.Net.NetworkCredential(usuario, senha);
          }
          objWS4R.Proxy = objWebProxy1;
        }
        objWS4R.Timeout = int.Parse(WSTimeOut);
        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
        if (ignoreCertErro)
        {
          ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
        }
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        try
        {
          xmlRetornoDados = objWS4R.Execute(msgDados);
          if (string.IsNullOrEmpty(xmlRetornoDados))
          {
            xmlRetornoDados = "";
            msgResultado = String.Format(M5018, xmlRetornoDados);
            cResultado = 5018;
          }
          else
          {
            msgResultado = String.Format(M5000);
            cResultado = 5000;
          }
        }
        catch (System.TimeoutException e)
        {
          msgResultado = String.Format(M5015, WSTimeOut.ToString(), e.Message);
          cResultado = 5015;
        }
        catch (System.Security.Cryptography.CryptographicException e)
        {
          msgResultado = String.Format(M5016, e.Message);
          cResultado = 5016;
        }
        catch (System.Exception e)
        {
          msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
        }
        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);
        return xmlRetornoDados;
      }
      #endregion

      #region Tecnos
      // Tecnos uses a fixed header in its own namespace, with versaoDados hard-coded to 2.01
      // regardless of versao.
      if (TabMunTECNOS.IndexOf(cMunicipio) > 0)
      {
        xmlCabec = "<?xml version=\"1.0\" encoding=\"utf-8\"?><cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" versao=\"2.01\" xmlns=\"http://www.nfse-tecnos.com.br/nfse.xsd\"><versaoDados>2.01</versaoDados></cabecalho>";

        msgDados = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
        // The Tecnos body carries an XML declaration and the ABRASF namespace with the 2.01
        // schemaLocation.
        msgDados = msgDados + "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\" xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.abrasf.org.br/nfse.xsd nfse_v2.01.xsd \">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        NFSe_Util.WSTecnosConsultaNFSeRPS.ConsultaNFSePorRPS objTecnos_ConsultaNFSeRPS = new NFSe_Util.WSTecnosConsultaNFSeRPS.ConsultaNFSePorRPS();
        objTecnos_ConsultaNFSeRPS.Url = URLWS;
        // Tecnos is the only proxy branch that skips the certificate when nomeCertificado is
        // [SEM_CERTIFICADO]. The other proxy branches add whatever object is held.
        if (nomeCertificado != "[SEM_CERTIFICADO]")
        {
          objTecnos_ConsultaNFSeRPS.ClientCertificates.Add(objX509Certificate2);
        }

        if (!(string.IsNullOrEmpty(proxy)))
        {
          WebProxy objWebProxy1 = new System.Net.WebProxy(proxy, true);
          if (!(string.IsNullOrEmpty(usuario)))
          {
            objWebProxy1.Credentials = new System.Net.NetworkCredential(usuario, senha);
          }
          objTecnos_ConsultaNFSeRPS.Proxy = objWebProxy1;
        }
        objTecnos_ConsultaNFSeRPS.Timeout = int.Parse(WSTimeOut);
        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
        if (ignoreCertErro)
        {
          ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
        }
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        try
        {
          // mConsultaNFSePorRPS takes the body first and the header second, the reverse of the
          // header-then-body order used by the ABRASF-style proxies above.
          xmlRetornoDados = objTecnos_ConsultaNFSeRPS.mConsultaNFSePorRPS(msgDados, xmlCabec);
          if (string.IsNullOrEmpty(xmlRetornoDados))
          {
            xmlRetornoDados = "";
            msgResultado = String.Format(M5018, xmlRetornoDados);
            cResultado = 5018;
          }
          else
          {
            msgResultado = String.Format(M5000);
            cResultado = 5000;
          }
        }
        catch (System.TimeoutException e)
        {
          msgResultado = String.Format(M5015, WSTimeOut.ToString(), e.Message);
          cResultado = 5015;
        }
        catch (System.Security.Cryptography.CryptographicException e)
        {
          msgResultado = String.Format(M5016, e.Message);
          cResultado = 5016;
        }
        catch (System.Exception e)
        {
          msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
        }
        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);
        return xmlRetornoDados;
      }
      #endregion

      #region JPessoa
      // JPessoa sends a 2.02 header with an XML declaration and a plain ABRASF body through its
      // proxy class with the certificate, passing the header and body separately.
      if (TabMunJP.IndexOf(cMunicipio) > 0)
      {
        xmlCabec = string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\">" +
                              "<versaoDados>{0}</versaoDados>" +
                              "</cabecalho>", versao.Trim());

        msgDados = "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        NFSe_Util.WSJPessoa.NfseWSService objJP = new NFSe_Util.WSJPessoa.NfseWSService();
        objJP.Url = URLWS;
        objJP.ClientCertificates.Add(objX509Certificate2);

        if (!(string.IsNullOrEmpty(proxy)))
        {
          WebProxy objWebProxy1 = new System.Net.WebProxy(proxy, true);
          if (!(string.IsNullOrEmpty(usuario)))
          {
            objWebProxy1.Credentials = new System.Net.NetworkCredential(usuario, senha);
          }
          objJP.Proxy = objWebProxy1;
        }
        objJP.Timeout = int.Parse(WSTimeOut);
        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
        if (ignoreCertErro)
        {
          ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
        }
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        try
        {
          xmlRetornoDados = objJP.ConsultarNfsePorRps(xmlCabec, msgDados);

          if (string.IsNullOrEmpty(xmlRetornoDados))
          {
            xmlRetornoDados = "";
            msgResultado = String.Format(M5018, xmlRetornoDados);
            cResultado = 5018;
          }
          else
          {
            msgResultado = String.Format(M5000);
            cResultado = 5000;
          }
        }
        catch (System.TimeoutException e)
        {
          msgResultado = String.Format(M5015, WSTimeOut.ToString(), e.Message);
          cResultado = 5015;
        }
        catch (System.Security.Cryptography.CryptographicException e)
        {
          msgResultado = String.Format(M5016, e.Message);
          cResultado = 5016;
        }
        catch (System.Exception e)
        {
          msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
        }

        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);

        return xmlRetornoDados;
      }
      #endregion

      #region webISS 2.02
      if (TabMunWebISS_v2.IndexOf(cMunicipio) > 0)
      {
        // webISS 2.02 uses a header with no XML declaration and puts the caller's versao in
        // versaoDados while the version attribute stays 2.02.
        xmlCabec = "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\">" +
                      "<versaoDados>" + versao.Trim() + "</versaoDados>" +
                   "</cabecalho>";

        msgDados = "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        // This envelope is built by concatenation rather than String.Format, with both documents
        // in CDATA inside ConsultarNfsePorRpsRequest.
        string soapEnvelope = "";
        soapEnvelope += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
        soapEnvelope += "<soapenv:Header/>";
        soapEnvelope += "<soapenv:Body>";
        soapEnvelope += "<nfse:ConsultarNfsePorRpsRequest>";
        soapEnvelope = soapEnvelope + "<nfseCabecMsg><![CDATA[" + xmlCabec + "]]></nfseCabecMsg>";
        soapEnvelope = soapEnvelope + "<nfseDadosMsg><![CDATA[" + msgDados + "]]></nfseDadosMsg>";
        soapEnvelope += "</nfse:ConsultarNfsePorRpsRequest>";
        soapEnvelope += "</soapenv:Body>";
        soapEnvelope += "</soapenv:Envelope>";
        SoapMsgTx = soapEnvelope;

        try
        {
          // webISS is posted through chamaWSHTTPS2 with the certificate. Empty namespace
          // attributes are removed from the reply before outputXML is taken out of it.
          SoapMsgRx = chamaWSHTTPS2(WSTimeOut, SoapMsgTx, URLWS, WSAction, objX509Certificate2, proxy, usuario, senha, out cResultado, out msgResultado);
        }
        catch (System.Exception ex)
        {
          msgResultado = string.Format(M5020, ex.Message);
          cResultado = 5020;
        }

        xmlRetornoDados = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"", ""), "outputXML");
        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);
        return xmlRetornoDados;
      }
      #endregion

      #region AVMB 2.02
      if (TabMunAVMB.IndexOf(cMunicipio) > 0)
      {
        // AVMB puts the caller's versao into both the version attribute and versaoDados, and also
        // declares the xmldsig namespace on the header.
        xmlCabec = "<cabecalho versao=\"" + versao.Trim() + "\" xmlns:dsig=\"http://www.w3.org/2000/09/xmldsig#\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                      "<versaoDados>" + versao.Trim() + "</versaoDados>" + 
                   "</cabecalho>";

        msgDados = "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        // For AVMB, IMPrestador holds a combined value that separaIM_v2 splits: its first out
        // value becomes InscricaoMunicipal and its second becomes Token. When IMPrestador is
        // empty, neither element is sent.
        if (!(string.IsNullOrEmpty(IMPrestador)))
        {
          string asenha;
          string atoken;
          asenha = "";
          atoken = "";
          separaIM_v2(IMPrestador, out (atoken), out (asenha));
          msgDados = msgDados + "<InscricaoMunicipal>" + atoken + "</InscricaoMunicipal>";
          msgDados = msgDados + "<Token>" + asenha + "</Token>";
        }
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        // The AVMB envelope nests the header and body, unescaped and without CDATA, inside
        // parameters within ConsultarNfsePorRps, under the nfse default namespace.
        string soapEnvelope = "";
        soapEnvelope += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns=\"http://nfse.abrasf.org.br\">";
        soapEnvelope += "<soapenv:Header/>";
        soapEnvelope += "<soapenv:Body>";
        soapEnvelope += "<ConsultarNfsePorRps>";
        soapEnvelope += "<parameters>";
        soapEnvelope = soapEnvelope + "<nfseCabecMsg>" + xmlCabec + "</nfseCabecMsg>";
        soapEnvelope = soapEnvelope + "<nfseDadosMsg>" + msgDados + "</nfseDadosMsg>";
        soapEnvelope += "</parameters>";
        soapEnvelope += "</ConsultarNfsePorRps>";
        soapEnvelope += "</soapenv:Body>";
        soapEnvelope += "</soapenv:Envelope>";
        SoapMsgTx = soapEnvelope;
        try
        {
          // AVMB is posted through chamaWSHTTPS3 with the certificate. The reply is handled as in
          // webISS: empty namespace attributes are removed, then outputXML is taken out.
          SoapMsgRx = chamaWSHTTPS3(WSTimeOut, SoapMsgTx, URLWS, WSAction, objX509Certificate2, proxy, usuario, senha, out cResultado, out msgResultado);
        }
        catch (System.Exception ex)
        {
          msgResultado = string.Format(M5020, ex.Message);
          cResultado = 5020;
        }

        xmlRetornoDados = extraiRespostaTXT(SoapMsgRx.Replace(" xmlns=\"\"",""), "outputXML");
        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);
        return xmlRetornoDados;
      }
      #endregion

      #region TIPLAN 
      if (TabMunTiplan_v2.IndexOf(cMunicipio) > 0)
      {
        // TIPLAN puts versao in both the version attribute and versaoDados. For example, versao
        // "2.03" gives versao="2.03" and <versaoDados>2.03</versaoDados>.
        xmlCabec = string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                          "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"{0}\">" +
                                            "<versaoDados>{1}</versaoDados>" +
                                          "</cabecalho>",
                                          versao.Trim(), versao.Trim());

        msgDados = "<ConsultarNfseRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        NFSe_Util.WSTiplanv2.NfseWSService objTiplanv2 = new NFSe_Util.WSTiplanv2.NfseWSService();
        // The WSTiplanv2 proxy gets the URL and the certificate, then receives the header and body
        // as separate strings.
        objTiplanv2.Url = URLWS;
        objTiplanv2.ClientCertificates.Add(objX509Certificate2);

        if (!(string.IsNullOrEmpty(proxy)))
        {
          WebProxy objWebProxy1 = new System.Net.WebProxy(proxy, true);
          if (!(string.IsNullOrEmpty(usuario)))
          {
            objWebProxy1.Credentials = new System.Net.NetworkCredential(usuario, senha);
          }
          objTiplanv2.Proxy = objWebProxy1;
        }
        objTiplanv2.Timeout = int.Parse(WSTimeOut);
        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
        if (ignoreCertErro)
        {
          ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
        }
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        try
        {
          xmlRetornoDados = objTiplanv2.ConsultarNfsePorRps(xmlCabec, msgDados);

          if (string.IsNullOrEmpty(xmlRetornoDados))
          {
            xmlRetornoDados = "";
            msgResultado = String.Format(M5018, xmlRetornoDados);
            cResultado = 5018;
          }
          else
          {
            msgResultado = String.Format(M5000);
            cResultado = 5000;
          }
        }
        catch (System.TimeoutException e)
        {
          msgResultado = String.Format(M5015, WSTimeOut.ToString(), e.Message);
          cResultado = 5015;
        }
        catch (System.Security.Cryptography.CryptographicException e)
        {
          msgResultado = String.Format(M5016, e.Message);
          cResultado = 5016;
        }
        catch (System.Exception e)
        {
          msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
        }

        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);

        return xmlRetornoDados;
      }
      #endregion

      #region 203
      // This branch's municipality list is written inline, with each entry as [code-name/UF]. The
      // code 3202405 is found at index 1, just after the opening bracket, so it passes the > 0
      // test. Any code that follows a bracket likewise lands at a positive index.
      if ("[3202405-Guarapari/ES][3118601-Contagem/MG][3113404-Caratinga/MG][3511102-Catanduva/SP][3525201-Jarinu/SP][3504008-Assis/SP][3305505-Saquarema/RJ][4313375-Nova Santa Rita/RS][4201307-Araquari/SC][4310207-Ijui/RS][4205902-Gaspar/SC][4118501-Pato Branco/PR][4309407-Guapore/RS][3541505-Presidente Venceslau/SP][3530300-Mirassol/SP]".IndexOf(cMunicipio) > 0)
      {
        xmlCabec = string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                          "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"{0}\">" +
                                            "<versaoDados>{1}</versaoDados>" +
                                          "</cabecalho>",
                                          versao.Trim(), versao.Trim());

        // The Pronin 2.03 service receives its header as a Cabecalho object, with the trimmed
        // versao in both fields. That object is assigned to the proxy's cabecalho member before
        // the call.
        NFSe_Util.WSPronin203.Cabecalho objWSPronin203 = new NFSe_Util.WSPronin203.Cabecalho();
        objWSPronin203.versao = versao.Trim();
        objWSPronin203.versaoDados = versao.Trim();

        // Unlike the other branches, this body root carries no namespace declaration, and it is
        // the only argument to ConsultarNfsePorRps.
        msgDados = "<ConsultarNfseRpsEnvio>";
        msgDados = msgDados + "<IdentificacaoRps>";
        msgDados = msgDados + "<Numero>" + numeroRPS.Trim() + "</Numero>";
        msgDados = msgDados + "<Serie>" + serieRPS.Trim() + "</Serie>";
        msgDados = msgDados + "<Tipo>" + tipoRPS.Trim() + "</Tipo>";
        msgDados = msgDados + "</IdentificacaoRps>";
        msgDados = msgDados + "<Prestador>";
        msgDados = msgDados + "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
        if (!(string.IsNullOrEmpty(IMPrestador)))
          msgDados = msgDados + "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
        msgDados = msgDados + "</Prestador>";
        msgDados = msgDados + "</ConsultarNfseRpsEnvio>";

        NFSe_Util.WSPronin203.BasicHttpBinding_INFSEConsultas objWSPronin020 = new NFSe_Util.WSPronin203.BasicHttpBinding_INFSEConsultas();
        objWSPronin020.cabecalho = objWSPronin203;
        objWSPronin020.Url = URLWS;
        // The certificate is attached here unconditionally, as in the other certificate-based
        // proxy branches except Tecnos.
        objWSPronin020.ClientCertificates.Add(objX509Certificate2);

        if (!(string.IsNullOrEmpty(proxy)))
        {
          WebProxy objWebProxy1 = new System.Net.WebProxy(proxy, true);
          if (!(string.IsNullOrEmpty(usuario)))
          {
            objWebProxy1.Credentials = new System.Net.NetworkCredential(usuario, senha);
          }
          objWSPronin020.Proxy = objWebProxy1;
        }
        objWSPronin020.Timeout = int.Parse(WSTimeOut);
        ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
        if (ignoreCertErro)
        {
          ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
        }
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        try
        {
          xmlRetornoDados = objWSPronin020.ConsultarNfsePorRps(msgDados);

          if (string.IsNullOrEmpty(xmlRetornoDados))
          {
            xmlRetornoDados = "";
            msgResultado = String.Format(M5018, xmlRetornoDados);
            cResultado = 5018;
          }
          else
          {
            msgResultado = String.Format(M5000);
            cResultado = 5000;
          }
        }
        catch (System.TimeoutException e)
        {
          msgResultado = String.Format(M5015, WSTimeOut.ToString(), e.Message);
          cResultado = 5015;
        }
        catch (System.Security.Cryptography.CryptographicException e)
        {
          msgResultado = String.Format(M5016, e.Message);
          cResultado = 5016;
        }
        catch (System.Exception e)
        {
          msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
        }

        // As in every branch, the parsed lists are filled even when the call failed, from an empty
        // reply.
        listaMensagemRetorno = pegaListaMensagemRetorno_v2(xmlRetornoDados);
        listaNFSe = ExtrairNFSe(xmlRetornoDados);

        return xmlRetornoDados;
      }
      #endregion


      // This is reached only when no provider table matched. It reports 5602 with the municipality
      // code in the message, returns an empty string, and leaves msgDados and both lists empty.
      msgResultado = String.Format(M5602, cMunicipio);
      cResultado = 5602;

      return "";
    }
  }
}
