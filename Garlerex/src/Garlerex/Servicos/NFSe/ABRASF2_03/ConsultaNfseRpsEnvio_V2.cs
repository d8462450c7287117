/*
 * Queries an ABRASF 2.03 web service for the note generated from one RPS, identified by number,
 * series and type, and returns a mapped status with the note number and verification code.
 * ConsultarNfseRpsEnvio_V2 resolves the certificate, checks the licence and its arguments, and
 * builds the ConsultarNfseRpsEnvio body for municipality code 3533403. It passes the body and the
 * certificate to Servicos.ConsultarNfseRpsEnvio, which returns both the reply and the XML actually
 * sent. The cStat from that call is mapped onto RPS situation messages.
 * TrataRetornoConsultarNfseRpsEnvio_V2 then fills the message list and situation from the reply.
 */
namespace Garlerex.Servicos.NFSe.ABRASF2_03
{
  using Garlerex.Util;
  using NFSe_Util;
  using System;
  using System.Security.Cryptography.X509Certificates;
  using System.Text;
  using System.Xml;

  public class ConsultaNfseRpsEnvio_V2
  {
    /// <summary>
    /// Returns false only for failures before the web service call; after the call it returns true,
    /// and the outcome is in cStat, which is 5000 for a processed RPS. The RPS number, series and
    /// type go into IdentificacaoRps.
    /// </summary>
    public Boolean ConsultarNfseRpsEnvio_V2(string cdMunicipio, string certificado, int tpAmbiente,
                                        out string xmlEnviadoWs, out int cStat, out string msgResultado, string CNPJCPFPrestador,
                                        string IMPrestador,
                                        int mumeroRPS,
                                        string serie,
                                        int tipo,
                                        out string listaMensagemRetorno,
                                        out string situacaoRPS,
                                        out string nrNFSe,
                                        out string CodVerificacao,
                                        string versaoXML,
                                        out string xmlResposta,
                                        string proxy,
                                        string usuario,
                                        string senha,
                                        string licenca)
    {
      string listaNFSe = "";
      xmlEnviadoWs = "";
      msgResultado = "";
      CodVerificacao = "";
      listaMensagemRetorno = "";
      nrNFSe = "";
      cStat = 0;
      situacaoRPS = "";
      xmlResposta = "";

      // Trim means these arguments must not be null; the CNPJ/CPF is normalized by TrataDados
      // before validation and XML generation.
      certificado = certificado.Trim();
      CNPJCPFPrestador = TrataDados.TratarCNPJCPF(CNPJCPFPrestador);
      IMPrestador = IMPrestador.Trim();
      licenca = licenca.Trim();

      /* ************************************************ 
        Recuperar certificados do repositório
      ************************************************* */

      if (string.IsNullOrEmpty(certificado))
      {
        // With no certificate given, one is taken from the store; cStat -1 aborts, otherwise its
        // subject name becomes the certificate argument passed on to the service.
        X509Certificate2 retCert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cStat, ref certificado);
        if (cStat == -1) { return false; }

        certificado = retCert.Subject;
      }


      /* ************************************************ 
        Validar Licença
      ************************************************* */
      if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbiente, ValidaLicenca.Produto.NFSeLibrary, out msgResultado, out cStat, true, CNPJCPFPrestador))
      {
        // The licence check sets cStat; only the message is prefixed with the function name.
        msgResultado = "NFSeConsultarNfseRps_V2: " + msgResultado;
        return false;
      }



      /* ************************************************ 
        Validar chamada da função
      ************************************************* */

      if (ValidaConsultarNfseRpsEnvio_V2("NFSeConsultarNfseRps_V2:", tpAmbiente, CNPJCPFPrestador, IMPrestador,
        mumeroRPS,
        serie,
        tipo,
        ref msgResultado,
        ref cStat,
        versaoXML))
      {
        // A true result from the validator means failure, with cStat -5 and the message already
        // set.
        return false;
      }

      // Stays empty unless a layout below matches cdMunicipio; whatever it holds is what the
      // service receives.
      StringBuilder xml = new StringBuilder();

      /* ************************************************ 
      *  Gerar xml de envio do lote
      * ************************************************* */

      #region GeraXML 

      if (cdMunicipio == "3533403")//PANORAMA
      {
        xml.Append("<ConsultarNfseRpsEnvio xmlns = \"http://www.abrasf.org.br/nfse.xsd\">");
        xml.Append("<Prestador><CpfCnpj>");
        // The CpfCnpj wrapper is always written; validation guarantees 11 or 14 characters, so 14
        // gives Cnpj and 11 gives Cpf.
        xml.Append((CNPJCPFPrestador.Length == 14) ? "<Cnpj>" + CNPJCPFPrestador + "</Cnpj></CpfCnpj>" : "<Cpf>" + CNPJCPFPrestador + "</Cpf></CpfCnpj>");
        xml.Append((IMPrestador == "") ? "" : "<InscricaoMunicipal>" + IMPrestador + "</InscricaoMunicipal>");
        xml.Append("</Prestador>");

        xml.Append("<IdentificacaoRps>");
        // Number and type are written as integer text; e.g. RPS 15, series A, type 1 gives
        // <Numero>15</Numero><Serie>A</Serie><Tipo>1</Tipo>.
        xml.Append("<Numero>" + mumeroRPS.ToString() + "</Numero>");
        xml.Append("<Serie>" + serie + "</Serie>");
        xml.Append("<Tipo>" + tipo.ToString() + "</Tipo>");
        xml.Append("</IdentificacaoRps>");

        xml.Append("</ConsultarNfseRpsEnvio>");
      }


      #endregion GeraXML


      /* ************************************************ 
      *  Enviar xml para o WS
      * ************************************************* */
      Servicos servicos = new Servicos();

      // Unlike the lot query, xmlEnviadoWs comes back from the service call instead of being built
      // here, and the certificate is passed to that call rather than used in this method.
      xmlResposta = servicos.ConsultarNfseRpsEnvio(cdMunicipio, xml.ToString(), out msgResultado, out cStat, out xmlEnviadoWs, versaoXML, tpAmbiente, proxy, usuario, senha, certificado);

      // The switch reads the service's cStat directly: values 1 to 4 become the RPS situation
      // codes and messages, and any other value keeps its cStat while the message is replaced.
      switch (cStat)
      {
        case 1:
          cStat = -1001;
          msgResultado = "RPS Não Recebido.";
          break;
        case 2:
          cStat = -1002;
          msgResultado = "RPS Não Processado.";
          break;
        case 3:
          cStat = -1003;
          msgResultado = "RPS Processado com Erro.";
          break;
        case 4:
          cStat = 5000;
          msgResultado = "RPS Processado com Sucesso.";
          // On 4 the verification code and note number are read from the InfNfse block of the raw
          // reply.
          CodVerificacao = ManipulaXML.BuscaConteudoTag(xmlResposta, "CodigoVerificacao", "InfNfse");
          nrNFSe = ManipulaXML.BuscaConteudoTag(xmlResposta, "Numero", "InfNfse");
          break;
        default:
          msgResultado = "Erro desconhecido.";
          break;
      }

      // Runs after the mapping, so its results never change cStat or msgResultado; the message
      // list and situation it produces go to the caller.
      TrataRetornoConsultarNfseRpsEnvio_V2(xmlResposta, out listaNFSe, out listaMensagemRetorno, out situacaoRPS);


      return true;
    }


    /// <summary>
    /// Returns true with cStat -5 at the first failed check; false means all checks passed. An
    /// empty CNPJ/CPF passes the first check when an inscription is given but then fails the length
    /// check, so an 11- or 14-character CNPJ/CPF is required in practice.
    /// </summary>
    private Boolean ValidaConsultarNfseRpsEnvio_V2(string NOME_FUNCAO, int tpAmbiente, string CNPJCPFPrestador,
                                               string IMPrestador,
                                               int numeroRPS,
                                               string serie,
                                               int tipo,
                                               ref string msgResultado,
                                               ref int cStat,
                                               string versaoXML)
    {



      if (!(tpAmbiente == 1) && !(tpAmbiente == 2))
      {
        cStat = -5;
        msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida (" + tpAmbiente.ToString() + ").";
        return true;
      }

      if (string.IsNullOrEmpty(CNPJCPFPrestador) && string.IsNullOrEmpty(IMPrestador))
      {
        cStat = -5;
        msgResultado = NOME_FUNCAO + " é obrigatório informar o CNPJ/CPF do prestado ou a inscrição municipal.";
        return true;
      }

      if (CNPJCPFPrestador.Length != 14 && CNPJCPFPrestador.Length != 11)
      {
        cStat = -5;
        msgResultado = NOME_FUNCAO + " CNPJ/CPF do prestador não é válido (" + CNPJCPFPrestador + ").";
        return true;
      }

      if (string.IsNullOrEmpty(serie))
      {
        cStat = -5;
        msgResultado = NOME_FUNCAO + " é obrigatório informar a série do RPS.";
        return true;
      }

      // Only zero is treated as a missing RPS number.
      if (numeroRPS == 0)
      {
        cStat = -5;
        msgResultado = NOME_FUNCAO + " é obrigatório informar o número do RPS.";
        return true;
      }

      // Accepts types 1, 2 and 3, the three listed in the message.
      if (tipo <= 0 || tipo > 3)
      {
        cStat = -5;
        msgResultado = NOME_FUNCAO + " o tipo informado não é válido. Informe 1–RPS ou 2–Nota Fiscal Conjugada(Mista) ou 3–Cupom.";
        return true;
      }


      if (string.IsNullOrEmpty(versaoXML))
      {
        cStat = -5;
        msgResultado = NOME_FUNCAO + "parâmetro 'sVersao' não foi informado.";
        return true;
      }



      return false;
    }


    /// <summary>
    /// Parses the reply as the lot query does, except that a SOAP reply is unwrapped only at
    /// ConsultarNfsePorRpsResponse and the situation is read from SituacaoLoteRps inside
    /// ConsultarLoteRpsResposta.
    /// </summary>
    private void TrataRetornoConsultarNfseRpsEnvio_V2(string XMLret, out string listaNFSe, out string listaMensagemRetorno, out string situacaoRPS)
    {
      listaNFSe = "";
      listaMensagemRetorno = "";
      situacaoRPS = String.Empty;



      string XMLret_Rm = String.Empty;
      if (XMLret.IndexOf("Envelope") > -1)
      {
        XMLret_Rm = ManipulaXML.RemoveEnvelope(XMLret, "ConsultarNfsePorRpsResponse");

      }

      XMLret = XMLret_Rm;


      StringBuilder concatena = new StringBuilder();

      //buscar situação  
      try
      {
        situacaoRPS = ManipulaXML.BuscaConteudoTag(XMLret, "SituacaoLoteRps", "ConsultarLoteRpsResposta");
      }
      catch
      {
        // If the situation lookup throws, the text plus a trailing pipe becomes the message list,
        // situacaoRPS stays empty and the method returns without building the other lists.
        listaMensagemRetorno = XMLret + "|";
        return;
      }
      XmlDocument xml = new XmlDocument();
      xml.LoadXml(XMLret);

      //buscar lista de nfse - CompNfse
      XmlNodeList xmlnode = xml.GetElementsByTagName("CompNfse");
      concatena.Clear();
      // With more than one CompNfse, a pipe follows every entry, the last included; e.g. two notes
      // A and B give "A|B|", and one note gives "A".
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
        // Each node yields "Codigo|Mensagem" from its MensagemRetorno; groups are appended in the
        // order alert, ListaMensagemRetorno, ListaMensagemRetornoLote, joined by a pipe only when
        // text is already present.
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

    }
  }
}
