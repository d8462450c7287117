/*
 * Queries the São Paulo NFS-e web service for notes received in a date period and splits the reply
 * into notes, alerts and errors. ConsultarNFSeRecebidasSP normalises the inputs, takes a
 * certificate from the store and validates the licence and the required values.
 * GerarXmlPedidoConsulta then builds a PedidoConsultaNFePeriodo request, which is signed with the
 * certificate's Subject and sent through the LoteNFe client. TrataRetorno reads the reply, and its
 * Cabecalho flag becomes the method's return value. Each early exit returns false with the reason
 * in retMsgResultado.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;
using Garlerex.br.gov.sp.prefeitura.nfe;
using Garlerex.Util;

namespace Garlerex.Servicos.NFSe
{
    /// <summary>
    /// Rotina para consumir o Web Service de Consulta de (NFeRecebidas).
    /// </summary>
    internal class ConsultaNFSeRecebidasSaoPaulo
    {
        /// <summary>
        /// One Util instance per object, used here only for signing.
        /// </summary>
        private NFSe_Util.Util nfse = new NFSe_Util.Util();

        internal bool ConsultarNFSeRecebidasSP(string versaoXml, string cnpjCpfRemetente, string cnpjCpfTomadorEmissor, string inscrMunicTomadorPrestador, string dtInicio, string dtFim, int pagina, string licenca,
            out int cStat, out string retNFes, out string retAlertas, out string retErros, out string retMsgResultado)
        {
            // The store lookup starts from an empty name, so the caller cannot choose the
            // certificate; signing below uses cert.Subject, not this variable.
            string certificado = "";

            retNFes = "";
            retAlertas = "";
            retErros = "";
            cStat = 0;
            retMsgResultado = "";

            versaoXml = versaoXml.Trim();
            // Both documents keep only their digits, so punctuation in a formatted CPF or CNPJ
            // never reaches validation or the XML.
            cnpjCpfRemetente = TrataDados.RetornaApenasNumeros(cnpjCpfRemetente);
            cnpjCpfTomadorEmissor = TrataDados.RetornaApenasNumeros(cnpjCpfTomadorEmissor);
            inscrMunicTomadorPrestador = inscrMunicTomadorPrestador.Trim();
            dtInicio = dtInicio.Trim();
            // DateTime.TryParse uses the current culture; unparseable text leaves the date empty. Dates
            // are then normalised to yyyy-MM-dd, so "05/03/2024" becomes "2024-03-05" under a
            // day-first culture.
            DateTime dataAux;
            dtInicio = DateTime.TryParse(dtInicio, out dataAux) ? string.Format("{0:yyyy-MM-dd}", dataAux) : "";
            dtFim = dtFim.Trim();
            dtFim = DateTime.TryParse(dtFim, out dataAux) ? string.Format("{0:yyyy-MM-dd}", dataAux) : "";
            licenca = licenca.Trim();

            var cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out retMsgResultado, out cStat, ref certificado);
            if (cert == null)
            {
                retMsgResultado = "ConsultarNFSeRecebidasSP: " + retMsgResultado;
                return false;
            }

            // The licence is always checked as environment 1 and against the tomador/emissor
            // document, before any required-value check, so a bad licence is reported even when a
            // parameter is also missing.
            if (!ValidaLicenca.ValidarLicenca(licenca, 1, ValidaLicenca.Produto.NFSeLibrary, out retMsgResultado, out cStat, true, cnpjCpfTomadorEmissor))
            {
                retMsgResultado = "ConsultarNFSeRecebidasSP:  " + retMsgResultado;
                return false;
            }

            // Pages start at 1; a page of 0 or -3 is sent as 1.
            if (pagina < 1)
                pagina = 1;

            if (this.ValidarConsultarNFSeRecebidasSP(ref retMsgResultado, versaoXml, cnpjCpfRemetente, cnpjCpfTomadorEmissor, dtInicio, dtFim, "ConsultarNFSeRecebidasSP: "))
            {
                return false;
            }
            else
            {
                // The inscricao is optional and not validated; whether it is empty decides which
                // request shape GerarXmlPedidoConsulta builds.
                XDocument PedidoConsultaNFeRecebidasUnidade = GerarXmlPedidoConsulta(versaoXml, cnpjCpfRemetente, cnpjCpfTomadorEmissor, inscrMunicTomadorPrestador, dtInicio, dtFim, pagina);
                // Empty tag and attribute go to Assinar; any status other than 5300 returns false
                // with Assinar's cStat and message.
                string XMLAssinado = this.nfse.Assinar(PedidoConsultaNFeRecebidasUnidade.ToString(), "", "", cert.Subject, out cStat, out retMsgResultado);
                if (cStat != 5300)
                { return false; }

                LoteNFe loteNFe = new LoteNFe();
                // The store certificate that signed the XML is also attached as the SOAP client's
                // certificate for the connection.
                loteNFe.ClientCertificates.Add(cert);

                //Alteração realiza para o Tlc 1.2
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                String strRet = loteNFe.ConsultaNFeRecebidas(1, XMLAssinado.ToString());


                bool retTrataret = TrataRetorno(strRet, out retNFes, out retAlertas, out retErros);

                if (retTrataret)
                {
                    // cStat is -1 on both branches, so the return value and retMsgResultado are
                    // what tell success from failure.
                    cStat = -1;
                    retMsgResultado = "Consulta realizada com sucesso.";
                }
                else
                {
                    cStat = -1;
                    retMsgResultado = "Falha ao realizar a consulta.";
                }

                return retTrataret;
            }
        }

        /// <summary>
        /// Método para gerar o XML de consulta de NFe onde os dados - retornados são todos do mesmo prestador.
        /// </summary>
        XDocument GerarXmlPedidoConsulta(string versaoXml, string cnpjCpfRemetente, string cnpjCpfTomadorEmissor, string inscrMunicTomadorPrestador, string dtInicio, string dtFim, int pagina)
        {
            XNamespace aw = "http://www.prefeitura.sp.gov.br/nfe";
            // cebecalho is built on every call but attached only in the else branch below.
            XElement cebecalho = new XElement("Cabecalho",
                                         new XAttribute("Versao", versaoXml),
                                         new XElement("CPFCNPJRemetente",
                                         new XElement("CNPJ", cnpjCpfRemetente)),
                                         new XElement("CPFCNPJ",
                                         new XElement("CNPJ", cnpjCpfTomadorEmissor)),
                                         new XElement("Inscricao", inscrMunicTomadorPrestador),
                                         new XElement("dtInicio", dtInicio),
                                         new XElement("dtFim", dtFim),
                                         new XElement("NumeroPagina", pagina)
                                    );

            XDocument PedidoConsultaNFeRecebidasUnidade = null;

            // With an empty inscricao the header carries only CPFCNPJRemetente, CPFCNPJ, dtInicio,
            // dtFim and NumeroPagina; the other branch adds Inscricao between CPFCNPJ and
            // dtInicio.
            if (string.IsNullOrEmpty(inscrMunicTomadorPrestador))
            {
                PedidoConsultaNFeRecebidasUnidade = new XDocument(
                        new XElement(aw + "PedidoConsultaNFePeriodo",
                            new XAttribute(XNamespace.Xmlns + "xsi", "http://www.prefeitura.sp.gov.br/nfe"),
                            new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema-instance"),
                            new XAttribute("xmlns", "http://www.prefeitura.sp.gov.br/nfe"),
                            new XElement("Cabecalho",
                                new XAttribute("Versao", versaoXml),
                                new XElement("CPFCNPJRemetente",
                                new XElement("CNPJ", cnpjCpfRemetente)),
                                new XElement("CPFCNPJ",
                                new XElement("CNPJ", cnpjCpfTomadorEmissor)),
                                new XElement("dtInicio", dtInicio),
                                new XElement("dtFim", dtFim),
                                new XElement("NumeroPagina", pagina)
                            )
                        )
                    );
            }
            else
            {
                PedidoConsultaNFeRecebidasUnidade = new XDocument(
                        new XElement(aw + "PedidoConsultaNFePeriodo",
                            new XAttribute(XNamespace.Xmlns + "xsi", "http://www.prefeitura.sp.gov.br/nfe"),
                            new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema-instance"),
                            new XAttribute("xmlns", "http://www.prefeitura.sp.gov.br/nfe"),
                            cebecalho
                        )
                    );
            }

            return PedidoConsultaNFeRecebidasUnidade;
        }

        /// <summary>
        /// Função para tratar o XML retornado do Web Service.
        /// </summary>
        bool TrataRetorno(String xmlret, out String retNFes, out string retAlertas, out string retErros)
        {
            // Only the root's direct children are read; retorno stays false when no Cabecalho
            // element is present.
            retNFes = "";
            retAlertas = "";
            retErros = "";
            bool retorno = false;

            XmlDocument oDoc = new XmlDocument();
            // LoadXml throws on text that is not well-formed XML, and nothing on this path catches
            // it, so the exception leaves ConsultarNFSeRecebidasSP.
            oDoc.LoadXml(xmlret);

            XmlElement oDocElem = oDoc.DocumentElement;
            XmlNodeList noLista = oDocElem.ChildNodes;

            // Repeated elements accumulate: two NFe children give retNFes as both OuterXml
            // fragments joined with no separator or wrapper, and the same holds for Erro and
            // Alerta; other element names are ignored.
            foreach (XmlElement no in noLista)
            {
                if (no.Name == "Cabecalho")
                {
                    // InnerText joins all text under Cabecalho, and Boolean.Parse accepts only
                    // "true" or "false" (any case, surrounding whitespace allowed); any other text
                    // throws FormatException.
                    retorno = Boolean.Parse(no.InnerText);
                }
                else if (no.Name == "NFe")
                {
                    retNFes += no.OuterXml;
                }
                else if (no.Name == "Erro")
                {
                    retErros += no.OuterXml;
                }
                else if (no.Name == "Alerta")
                {
                    retAlertas += no.OuterXml;
                }
            }

            return retorno;
        }

        /// <summary>
        /// Returns true when a required value is empty. dtInicio and dtFim were already
        /// reformatted, and are empty here when they could not be parsed.
        /// </summary>
        private bool ValidarConsultarNFSeRecebidasSP(ref string msgResultado, string versaoXml, string cnpjCpfRemetente, string cnpjCpfTomadorEmissor, string dtInicio, string dtFim, string NOME_FUNCAO)
        {
            // Checks run in parameter order and stop at the first empty value, so only one missing
            // parameter is reported per call.
            if (string.IsNullOrEmpty(versaoXml))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'sVersao' é obrigatório.";
                return true;
            }
            else if (string.IsNullOrEmpty(cnpjCpfRemetente))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'sCnpjCpfRemetente' é obrigatório.";
                return true;
            }
            else if (string.IsNullOrEmpty(cnpjCpfTomadorEmissor))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'sCnpjCpfTomadorEmissor' é obrigatório.";
                return true;
            }
            else if (string.IsNullOrEmpty(dtInicio))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'sDtInicio' é obrigatório.";
                return true;
            }
            else if (string.IsNullOrEmpty(dtFim))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'dDtFim' é obrigatório.";
                return true;
            }
            else
            { return false; }
        }
    }
}
