/*
 * Queries an ABRASF 2.03 web service for the status of an RPS lot identified by its protocol, and
 * turns the reply into a status code and a message, plus the note number and verification code on
 * success. ConsultarLoteRPS203 resolves the certificate, checks the licence and its arguments, and
 * builds the ConsultarLoteRpsEnvio request, which is signed for most municipality codes. It sends
 * the request through Servicos.ConsultarRPS and passes the raw reply to
 * TrataRetornoConsultarLoteRPS203. The parser reduces the reply to a situation value and
 * pipe-joined note and message lists, and the caller maps that situation onto cStat and
 * msgResultado.
 */
namespace Garlerex.Servicos.NFSe.ABRASF2_03
{
  using Garlerex.Util;
  using NFSe_Util;
  using System;
  using System.Linq;
  using System.Security.Cryptography.X509Certificates;
  using System.Text;
  using System.Xml;

  public class ConsultaLoteRPS203
  {
    /// <summary>
    /// Helper whose Assinar method signs the request; it is created per instance and used only for
    /// that call.
    /// </summary>
    private Util NFSe = new Util();

    /// <summary>
    /// Returns false when it stops before contacting the web service (certificate lookup, licence
    /// or argument failure), with the reason in cStat and msgResultado. Returns true once a request
    /// has been sent, whatever the outcome, so callers must read cStat to tell success (5000) from
    /// a pending or failed lot. Every out parameter is cleared first, so any early return leaves
    /// them empty.
    /// </summary>
    public Boolean ConsultarLoteRPS203(string cdMunicipio, string certificado, int tpAmbiente,
                                        out string xmlEnviadoWs, out int cStat, out string msgResultado, string CNPJCPFPrestador,
                                        string IMPrestador,
                                        string protocolo,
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



      // Trim is called on these arguments, so none of them may be null; the CNPJ/CPF normalized by
      // TrataDados is the value the later length checks and the XML use.
      certificado = certificado.Trim();
      CNPJCPFPrestador = TrataDados.TratarCNPJCPF(CNPJCPFPrestador);
      IMPrestador = IMPrestador.Trim();
      protocolo = protocolo.Trim();
      licenca = licenca.Trim();



      /* ************************************************ 
        Recuperar certificados do repositório
      ************************************************* */
      if (string.IsNullOrEmpty(certificado))
      {
        // With no certificate given, one is picked from the certificate store; cStat -1 from the
        // lookup aborts, otherwise the chosen certificate's subject name replaces the empty
        // argument for signing and sending.
        X509Certificate2 retCert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cStat, ref certificado);
        if (cStat == -1) { return false; }

        certificado = retCert.Subject;
      }


      /* ************************************************ 
        Validar Licença
      ************************************************* */
      if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbiente, ValidaLicenca.Produto.NFSeLibrary, out msgResultado, out cStat, true, CNPJCPFPrestador))
      {
        // The licence check sets cStat itself; only the message gets the function-name prefix.
        msgResultado = "NFSeConsultaLoteRPS_V2: " + msgResultado;
        return false;
      }


      /* ************************************************ 
        Validar chamada da função
      ************************************************* */

      if (ValidaConsultarLoteRPS203("NFSeConsultaLoteRPS_V2:", tpAmbiente, CNPJCPFPrestador, IMPrestador, protocolo, ref msgResultado, ref cStat, versaoXML))
      {
        // The validator returns true on failure, having already set cStat to -5 and the message.
        return false;
      }


      /* ************************************************ 
        Gerar xml de envio do lote
      ************************************************* */
      if (cdMunicipio == "3550407")
      {
        // Municipality code 3550407 gets a request without the ABRASF namespace and without the
        // CpfCnpj wrapper, always tagging the document as Cnpj, and the request is not signed. An
        // empty CNPJ/CPF or inscription omits that element; e.g. CNPJ 12345678000199 with no
        // inscription gives <Prestador><Cnpj>12345678000199</Cnpj></Prestador>.
        xmlEnviadoWs = "<ConsultarLoteRpsEnvio><Prestador>" + ((CNPJCPFPrestador == "") ? "" : "<Cnpj>" + CNPJCPFPrestador + "</Cnpj>") + ((IMPrestador == "") ? "" : "<InscricaoMunicipal>" + IMPrestador + "</InscricaoMunicipal>") + "</Prestador><Protocolo>" + protocolo + "</Protocolo></ConsultarLoteRpsEnvio>";

      }
      else
      {
        // Other codes use the namespaced layout, choosing Cnpj for 14 characters and Cpf
        // otherwise; validation has limited a non-empty value to 11 or 14 characters, so an
        // 11-character value becomes <CpfCnpj><Cpf>…</Cpf></CpfCnpj>.
        xmlEnviadoWs = "<ConsultarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Prestador>" + ((CNPJCPFPrestador == "") ? "" : "<CpfCnpj>" + ((CNPJCPFPrestador.Length == 14) ? "<Cnpj>" + CNPJCPFPrestador + "</Cnpj>" : "<Cpf>" + CNPJCPFPrestador + "</Cpf>") + "</CpfCnpj>") + ((IMPrestador == "") ? "" : "<InscricaoMunicipal>" + IMPrestador + "</InscricaoMunicipal>") + "</Prestador><Protocolo>" + protocolo + "</Protocolo></ConsultarLoteRpsEnvio>";

        // Code 3530805 sends the namespaced request unsigned; every other code that reaches this
        // branch is signed with the resolved certificate.
        if (cdMunicipio != "3530805")
        {
          xmlEnviadoWs = NFSe.Assinar(xmlEnviadoWs, "", "", certificado, out cStat, out msgResultado);

          // Assinar reports success with cStat 5300; any other value returns false with its
          // message before anything is sent.
          if (cStat != 5300)
          {
            return false;
          }
        }

      }


      /* ************************************************ 
      *  Enviar xml para o WS
      * ************************************************* */
      Servicos servicos = new Servicos();

      // The service call sets cStat and msgResultado for the transport step; both are overwritten
      // below for the four known situations.
      xmlResposta = servicos.ConsultarRPS(cdMunicipio, certificado, tpAmbiente, xmlEnviadoWs, versaoXML, out cStat, out msgResultado, proxy, usuario, senha, licenca);

      // listaNFSe stays local; only the verification code and note number taken from it reach the
      // caller.
      TrataRetornoConsultarLoteRPS203(xmlResposta, out listaNFSe, out listaMensagemRetorno, out situacaoRPS);

      // cStat é o da requisição (1001/-6); o resultado vem da situação do lote na resposta.
      switch (situacaoRPS)
      {
        case "1":
          cStat = -1001;
          msgResultado = "RPS Não Recebido.";
          break;
        case "2":
          cStat = -1002;
          msgResultado = "RPS Não Processado.";
          break;
        case "3":
          cStat = -1003;
          msgResultado = "RPS Processado com Erro.";
          break;
        case "4":
          cStat = 5000;
          msgResultado = "RPS Processado com Sucesso.";
          // On success both values are read from the InfNfse block inside the joined CompNfse
          // contents.
          CodVerificacao = ManipulaXML.BuscaConteudoTag(listaNFSe, "CodigoVerificacao", "InfNfse");
          nrNFSe = ManipulaXML.BuscaConteudoTag(listaNFSe, "Numero", "InfNfse");
          break;
        // An empty or unrecognised situation, including the case where the parser could not read
        // it, keeps the cStat from the service call and replaces only the message.
        default:
          msgResultado = "Erro desconhecido.";
          break;
      }


      // Reached for every outcome after sending, including errors reported by the web service.
      return true;

    }


    /// <summary>
    /// Checks arguments in a fixed order and stops at the first failure, returning true with cStat
    /// -5 and a message prefixed by NOME_FUNCAO; false means every check passed. The CNPJ/CPF may
    /// be empty when an inscription is given, but a non-empty one must have 11 or 14 characters.
    /// </summary>
    private Boolean ValidaConsultarLoteRPS203(string NOME_FUNCAO, int tpAmbiente, string CNPJCPFPrestador, string IMPrestador, string Protocolo, ref string msgResultado, ref int cStat, string versaoXML)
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

      if (!string.IsNullOrEmpty(CNPJCPFPrestador) && CNPJCPFPrestador.Length != 14 && CNPJCPFPrestador.Length != 11)
      {
        cStat = -5;
        msgResultado = NOME_FUNCAO + " CNPJ/CPF do prestador não é válido (" + CNPJCPFPrestador + ").";
        return true;
      }

      if (string.IsNullOrEmpty(Protocolo))
      {
        cStat = -5;
        msgResultado = NOME_FUNCAO + " parâmetro 'sProtocolo' não foi informado.";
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
    /// Parses the web service reply into the lot situation, the CompNfse contents and a single
    /// message list. A SOAP reply is first unwrapped at ConsultarLoteRpsResult, falling back to
    /// ConsultarLoteRpsResponse when the first attempt yields an empty string.
    /// </summary>
    private void TrataRetornoConsultarLoteRPS203(string XMLret, out string listaNFSe, out string listaMensagemRetorno, out string situacaoRPS)
    {
      listaNFSe = "";
      listaMensagemRetorno = "";
      situacaoRPS = String.Empty;



      string XMLret_Rm = String.Empty;
      if (XMLret.IndexOf("Envelope") > -1)
      {
        XMLret_Rm = ManipulaXML.RemoveEnvelope(XMLret, "ConsultarLoteRpsResult");
        if (XMLret_Rm == string.Empty)
          XMLret_Rm = ManipulaXML.RemoveEnvelope(XMLret, "ConsultarLoteRpsResponse");

      }

      XMLret = XMLret_Rm;


      StringBuilder concatena = new StringBuilder();

      //buscar situação  
      try
      {
        situacaoRPS = ManipulaXML.BuscaConteudoTag(XMLret, "Situacao", "ConsultarLoteRpsResposta");
      }
      catch
      {
        // When the situation lookup throws, the text is returned as the message list followed by a
        // pipe; situacaoRPS stays empty, which the caller maps to "Erro desconhecido."
        listaMensagemRetorno = XMLret + "|";
        return;
      }
      XmlDocument xml = new XmlDocument();
      xml.LoadXml(XMLret);

      //buscar lista de nfse - CompNfse
      XmlNodeList xmlnode = xml.GetElementsByTagName("CompNfse");
      concatena.Clear();
      // Each CompNfse contributes its inner XML; with several, a pipe follows each one, the last
      // included, so notes A and B give "A|B|" while a single note gives just "A".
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
      // Each node becomes "Codigo|Mensagem" taken from its MensagemRetorno; alert messages come
      // first, then ListaMensagemRetorno, then ListaMensagemRetornoLote, each group joined to the
      // text already collected with a pipe.
      foreach (XmlElement node in xmlnode)
      {
        concatena.Append(ManipulaXML.BuscaConteudoTag(node.OuterXml, "Codigo", "MensagemRetorno") + "|" + ManipulaXML.BuscaConteudoTag(node.OuterXml, "Mensagem", "MensagemRetorno"));
        if (xmlnode.Count > 1)
          concatena.Append("|");
      }
      if (xmlnode.Count > 0)
      {
        // A pipe is added only when text already exists, so the list never starts with a
        // separator.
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
