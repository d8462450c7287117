/*
 * Queries an ABRASF 2.03 web service for the services rendered by a provider, narrowed to one note
 * number, and returns the note XML, any cancellation date-time and the service messages.
 * ConsultarNfseServicoPrestado203 resolves the certificate, checks the licence and its arguments,
 * and builds a ConsultarNfseServicoPrestadoEnvio request for page 1. It validates that request
 * against the local 2.03 schema and sends it through Servicos.ConsultarNfseServicoPrestado.
 * TrataRetornoConsultarNfseServicoPrestado203 then extracts the CompNfse contents, the
 * confirmation date-time and the message lists. It signals a parse failure, on which the caller
 * sets cStat to -11.
 */
namespace Garlerex.Servicos.NFSe.ABRASF2_03
{
  using Garlerex.Util;
  using NFSe_Util;
  using System;
  using System.IO;
  using System.Linq;
  using System.Security.Cryptography.X509Certificates;
  using System.Text;
  using System.Xml;
  using System.Xml.XPath;

  internal class ConsultaNfseServicoPrestado203
  {
    /// <summary>
    /// Returns false when it stops before sending (certificate, licence, argument or schema
    /// failure) and true after sending; the cStat from the service call stands unless parsing the
    /// reply fails, which turns it into -11.
    /// </summary>
    internal Boolean ConsultarNfseServicoPrestado203(string cdMunicipio, string certificado, int tpAmbiente,
                                        out string xmlEnviadoWs, out int cStat, out string msgResultado, string CNPJCPFPrestador,
                                        string IMPrestador,
                                        out string listaMensagemRetorno,
                                        out string sNFSeXML,
                                        out string dhCancelamento,
                                        string nrNFSe,
                                        out string CodVerificacao,
                                        string versaoXML,
                                        out string xmlResposta,
                                        string proxy,
                                        string usuario,
                                        string senha,
                                        string licenca)
    {
      xmlEnviadoWs = "";
      msgResultado = "";
      CodVerificacao = "";
      listaMensagemRetorno = "";
      cStat = 0;
      dhCancelamento = "";
      xmlResposta = "";
      sNFSeXML = "";
      // Trim is called on these arguments, so they must not be null; the CNPJ/CPF is normalized by
      // TrataDados before its length is checked.
      certificado = certificado.Trim();
      CNPJCPFPrestador = TrataDados.TratarCNPJCPF(CNPJCPFPrestador);
      IMPrestador = IMPrestador.Trim();
      licenca = licenca.Trim();



      /* ************************************************ 
        Recuperar certificados do repositório
      ************************************************* */
      if (string.IsNullOrEmpty(certificado))
      {
        // An empty certificate argument is filled from the store; cStat -1 aborts, otherwise the
        // subject name identifies the certificate for the service call.
        X509Certificate2 retCert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cStat, ref certificado);
        if (cStat == -1) { return false; }

        certificado = retCert.Subject;
      }


      /* ************************************************ 
        Validar Licença
      ************************************************* */
      if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbiente, ValidaLicenca.Produto.NFSeLibrary, out msgResultado, out cStat, true, CNPJCPFPrestador))
      {
        // The licence check sets cStat; the message gets the prefix.
        msgResultado = "NFSeConsultaLoteRPS_V2: " + msgResultado;
        return false;
      }



      /* ************************************************ 
        Validar chamada da função
      ************************************************* */

      if (ValidaConsultarNfseServicoPrestado203("NFSeConsultaLoteRPS_V2:", tpAmbiente, CNPJCPFPrestador,
        ref msgResultado,
        ref cStat,
        versaoXML,
        nrNFSe))
      {
        // The validator returns true on failure, with cStat -5 and the message already set.
        return false;
      }



      System.Text.StringBuilder xml = new StringBuilder();

      /* ************************************************ 
      *  Gerar xml de envio do lote
      * ************************************************* */
      #region GeraXML
      xml.Append("<ConsultarNfseServicoPrestadoEnvio>");
      xml.Append("<Prestador><CpfCnpj>");
      // Validation allows only 11 or 14 characters, so exactly one of Cnpj or Cpf is written
      // inside CpfCnpj.
      if (CNPJCPFPrestador.Length == 14)
        xml.Append("<Cnpj>" + CNPJCPFPrestador + "</Cnpj>");
      else if (CNPJCPFPrestador.Length == 11)
        xml.Append("<Cpf>" + CNPJCPFPrestador + "</Cpf>");

      xml.Append("</CpfCnpj>");
      if (!String.IsNullOrEmpty(IMPrestador))
        xml.Append("<InscricaoMunicipal>" + IMPrestador + "</InscricaoMunicipal>");

      xml.Append("</Prestador>");
      // Validation rejects an empty nrNFSe, so this element is always present once this line is
      // reached.
      if (!string.IsNullOrEmpty(nrNFSe))
        xml.Append("<NumeroNfse>" + nrNFSe + "</NumeroNfse>");
      // Only the first page of results is requested.
      xml.Append("<Pagina>1</Pagina>");


      xml.Append("</ConsultarNfseServicoPrestadoEnvio>");
      #endregion GeraXML

      // The request text is stored before validation, so the caller sees what was validated and
      // sent even when the schema check fails.
      xmlEnviadoWs = xml.ToString();
      // GetDirectoryName on a base directory ending in a separator returns that directory without
      // the separator, e.g. "C:\app\" gives "C:\app", to which the schema's relative path is
      // appended.
      string dirApp = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory).ToString();
      string localSchema = dirApp + @"\NFSe_Util\NFSe_Schemas\2.03\nfse_v2-03-2016.xsd";

      // A schema failure returns false with cStat and message from ValidaXMLSchema before anything
      // is sent.
      if (!ManipulaXML.ValidaXMLSchema(localSchema, "http://www.abrasf.org.br/nfse.xsd", xmlEnviadoWs, out msgResultado, out cStat))
        return false;
      /* ************************************************ 
      *  Enviar xml para o WS
      * ************************************************* */
      Servicos servicos = new Servicos();

      xmlResposta = servicos.ConsultarNfseServicoPrestado(cdMunicipio, certificado, tpAmbiente, xmlEnviadoWs, versaoXML, out cStat, out msgResultado, proxy, usuario, senha, licenca);

      // sNFSeXML receives the pipe-joined CompNfse contents; erroTrataRetorno is true when parsing
      // threw.
      Boolean erroTrataRetorno = TrataRetornoConsultarNfseServicoPrestado203(xmlResposta, out sNFSeXML, out listaMensagemRetorno, out dhCancelamento);


      if (erroTrataRetorno)
      {
        msgResultado = "Erro ao tratar retonor do webservice";
        cStat = -11;
      }

      return true;
    }

    /// <summary>
    /// Returns true with cStat -5 at the first failed check, in the order environment, CNPJ/CPF
    /// length, version, note number; an empty CNPJ/CPF fails the length check, and the municipal
    /// inscription is not checked.
    /// </summary>
    private Boolean ValidaConsultarNfseServicoPrestado203(string NOME_FUNCAO, int tpAmbiente, string CNPJCPFPrestador, ref string msgResultado, ref int cStat, string versaoXML, string nrNFSe)
    {


      if (!(tpAmbiente == 1) && !(tpAmbiente == 2))
      {
        cStat = -5;
        msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida (" + tpAmbiente.ToString() + ").";
        return true;
      }


      if (CNPJCPFPrestador.Length != 14 && CNPJCPFPrestador.Length != 11)
      {
        cStat = -5;
        msgResultado = NOME_FUNCAO + " CNPJ/CPF do prestador não é válido (" + CNPJCPFPrestador + ").";
        return true;
      }


      if (string.IsNullOrEmpty(versaoXML))
      {
        cStat = -5;
        msgResultado = NOME_FUNCAO + "parâmetro 'sVersao' não foi informado.";
        return true;
      }


      if (string.IsNullOrEmpty(nrNFSe))
      {
        cStat = -5;
        msgResultado = NOME_FUNCAO + "parâmetro 'sNrNota' não foi informado.";
        return true;
      }

      return false;
    }

    /// <summary>
    /// Returns true when parsing fails and false when it succeeds. Unlike the other two parsers, a
    /// reply without "Envelope" is parsed as is; a SOAP reply is unwrapped at ConsultarNfseResult.
    /// </summary>
    private Boolean TrataRetornoConsultarNfseServicoPrestado203(string XMLret, out string listaNFSe, out string listaMensagemRetorno, out string dhCancelamento)
    {
      listaNFSe = "";
      listaMensagemRetorno = "";

      if (XMLret.IndexOf("Envelope") > -1)
      {
        XMLret = ManipulaXML.RemoveEnvelope(XMLret, "ConsultarNfseResult");
      }

      StringBuilder concatena = new StringBuilder();

      // Read outside the try, from DataHora inside Confirmacao, so dhCancelamento is set even when
      // the later parsing fails.
      dhCancelamento = ManipulaXML.BuscaConteudoTag(XMLret, "DataHora", "Confirmacao");

      try
      {
        XmlDocument xml = new XmlDocument();
        // Any exception from loading or searching the document, such as a reply that is not XML,
        // ends in the catch and returns true; outputs already filled keep their values.
        xml.LoadXml(XMLret);

        //buscar lista de nfse - CompNfse
        XmlNodeList xmlnode = xml.GetElementsByTagName("CompNfse");
        concatena.Clear();
        // With more than one CompNfse, a pipe follows every entry, the last included; e.g. notes A
        // and B give "A|B|", while a single note gives "A".
        foreach (XmlElement node in xmlnode)
        {
          concatena.Append(node.InnerXml);
          if (xmlnode.Count > 1)
            concatena.Append("|");
        }
        if (xmlnode.Count > 0)
          listaNFSe = concatena.ToString();
        xmlnode = null;


        //buscar lista de mensagens ListaMensagemAlertaRetorno
        xmlnode = xml.GetElementsByTagName("ListaMensagemAlertaRetorno");
        concatena.Clear();
        foreach (XmlElement node in xmlnode)
        {
          // Each node yields "Codigo|Mensagem" from its MensagemRetorno; groups are added in the
          // order alert, ListaMensagemRetorno, ListaMensagemRetornoLote, joined by a pipe only
          // when text already exists.
          concatena.Append(ManipulaXML.BuscaConteudoTag(node.OuterXml, "Codigo", "MensagemRetorno") + "|" + ManipulaXML.BuscaConteudoTag(node.OuterXml, "Mensagem", "MensagemRetorno"));
          if (xmlnode.Count > 1)
            concatena.Append("|");
        }
        if (xmlnode.Count > 0)
        {
          if (listaMensagemRetorno.Length > 0)
          {
            listaMensagemRetorno = listaMensagemRetorno + "|" + concatena.ToString();
          }
          else
          {
            listaMensagemRetorno = concatena.ToString();
          }
        }

        //buscar lista de mensagens ListaMensagemRetorno
        xmlnode = null;
        xmlnode = xml.GetElementsByTagName("ListaMensagemRetorno");
        concatena.Clear();
        foreach (XmlElement node in xmlnode)
        {
          concatena.Append(ManipulaXML.BuscaConteudoTag(node.OuterXml, "Codigo", "MensagemRetorno") + "|" + ManipulaXML.BuscaConteudoTag(node.OuterXml, "Mensagem", "MensagemRetorno"));
          if (xmlnode.Count > 1)
            concatena.Append("|");
        }
        if (xmlnode.Count > 0)
        {
          if (listaMensagemRetorno.Length > 0)
          {
            listaMensagemRetorno = listaMensagemRetorno + "|" + concatena.ToString();
          }
          else
          {
            listaMensagemRetorno = concatena.ToString();
          }
        }

        //buscar lista de mensagens ListaMensagemRetornoLote
        xmlnode = null;
        xmlnode = xml.GetElementsByTagName("ListaMensagemRetornoLote");
        concatena.Clear();
        foreach (XmlElement node in xmlnode)
        {
          concatena.Append(ManipulaXML.BuscaConteudoTag(node.OuterXml, "Codigo", "MensagemRetorno") + "|" + ManipulaXML.BuscaConteudoTag(node.OuterXml, "Mensagem", "MensagemRetorno"));
          if (xmlnode.Count > 1)
            concatena.Append("|");
        }
        if (xmlnode.Count > 0)
        {
          if (listaMensagemRetorno.Length > 0)
          {
            listaMensagemRetorno = listaMensagemRetorno + "|" + concatena.ToString();
          }
          else
          {
            listaMensagemRetorno = concatena.ToString();
          }
        }
        // false tells the caller the reply was parsed without an exception.
        return false;
      }
      catch (Exception)
      {
        return true;
      }

    }


  }
}
