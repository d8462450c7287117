/*
 * Turns fixed-width text RPS records into municipality-specific XML and, where the provider
 * requires it, signs them with a named certificate. geraRPS picks a layout from the municipality
 * code: it sets the root namespaces, a lot Id attribute and an InfRps Id built from fixed columns
 * of the record, then calls one of the criaRPS builders and usually Assinar. geraLoteRPSAVMB_v2
 * validates its arguments and the whole text, passes each non-blank line to geraRPSv2, joins the
 * results and wraps them in the envelope chosen by tipoLote, with an optional lot-level signature.
 * Both report status as a numeric code plus a message built from the M58xx templates, where 5300
 * marks a successful step.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace NFSe_Util {
    public partial class Util : NFSeLibrary_Interface {
        /// <summary>
        /// Returns a status code and fills the out values. Every branch assigns _namespaces, _Id
        /// and RPSAssinado, and cInfRps is used only inside its branch. Branches that call Assinar
        /// take resultado and msgResultado from it. Branches that only build XML set 5300
        /// themselves. Unsupported municipalities get 5810 with an empty RPS.
        /// </summary>
        int geraRPS(string cMunicipio, string _input, string nomeCertificado, string lote, out string RPSAssinado, out string _namespaces, out string _Id, out string msgResultado) {
            string cInfRps = "";
            RPSAssinado = "";
            msgResultado = "";
            int resultado = 0;
            // Table lookups use IndexOf(...) > 0, so a code counts only when it is found after the
            // first character of the table string. The first matching test wins, so a code listed
            // in several tables is handled by the earliest branch.
            if (TabMunpBH.IndexOf(cMunicipio) > 0 || TabMunFISSLex.IndexOf(cMunicipio) > 0) {
                _namespaces = " xmlns=\"http://www.abrasf.org.br/nfse.xsd\" ";
                _Id = "Id=\"lote\"";
                // The Id joins the trimmed first 15 columns with the trimmed next 5. For example,
                // "12345" padded to 15 columns and "A1" padded to 5 give Id="rps_12345A1". A line
                // shorter than 20 characters makes Substring throw, and geraRPS does not catch it.
                cInfRps = "Id=\"rps_" + _input.Substring(0, 15).Trim() + _input.Substring(15, 5).Trim() + "\"";
                string _xml = criaRPS(_input, _namespaces, cInfRps, cMunicipio);
                // Assinar receives the built XML with the element name InfRps and the attribute
                // name Id, and its out parameters become this method's result.
                RPSAssinado = Assinar(_xml, "InfRps", "Id", nomeCertificado, out resultado, out msgResultado);
            } else if (TabMunISSNET.IndexOf(cMunicipio) > 0) {
                _namespaces = " xmlns=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/servico_enviar_lote_rps_envio.xsd\" xmlns:tc=\"http://www.issnetonline.com.br/webserviceabrasf/vsd/tipos_complexos.xsd\" ";
                _Id = "";
                cInfRps = "";
                // ISSNET não é ABRASF, e por isso não tem estrutura xml igual a criaRPS
                RPSAssinado = criaRPS_ISSNT(_input, "tc:");
                resultado = 5300;
            } else if (cMunicipio == "2927408") { //SALVADOR
                _namespaces = " xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\" ";
                // Salvador uses a lower-case id attribute, and the attribute name passed to
                // Assinar matches that spelling.
                _Id = "id=\"Lote" + lote.Trim() + "\"";
                cInfRps = "id=\"Rps" + _input.Substring(0, 15).Trim() + "\"";
                string _xml = criaRPS2(_input, _namespaces, cInfRps, cMunicipio); // PACOTE 2
                RPSAssinado = Assinar(_xml, "InfRps", "id", nomeCertificado, out resultado, out msgResultado);
            } else if (cMunicipio == "3304557") {
                _namespaces = " xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\" ";
                _Id = "Id=\"L" + lote.Trim() + "\"";
                cInfRps = "Id=\"R" + _input.Substring(0, 15).Trim() + "\"";
                string _xml = criaRPS(_input, _namespaces, cInfRps, cMunicipio);
                RPSAssinado = Assinar(_xml, "InfRps", "Id", nomeCertificado, out resultado, out msgResultado);
            } else if (TabMunGINFES.IndexOf(cMunicipio) > 0) {
                _namespaces = " xmlns:tipos=\"http://www.ginfes.com.br/tipos_v03.xsd\" " +
                                "xmlns=\"http://www.ginfes.com.br/servico_enviar_lote_rps_envio_v03.xsd\" ";
                _Id = "Id=\"L" + lote.Trim() + "\"";
                // GINFES RPS are built with the tipos: prefix and returned unsigned. cInfRps stays
                // empty in this branch.
                RPSAssinado = criaRPS3Aliquota(_input, "", "", "tipos:", cMunicipio);
                resultado = 5300;
            } else if (TabMunGINFES_SJC.IndexOf(cMunicipio) > 0) {
                _namespaces = " xmlns=\"http:/www.abrasf.org.br/nfse.xsd\" ";
                _Id = "Id=\"L" + lote.Trim() + "\"";
                cInfRps = "Id=\"R" + _input.Substring(0, 15).Trim() + "\"";
                RPSAssinado = criaRPS3AliquotaSJC(_input, "", cInfRps, "", cMunicipio);
                resultado = 5300;
            } else if (cMunicipio == "4106902") {
                _namespaces = " xmlns=\"http://isscuritiba.curitiba.pr.gov.br/iss/nfse.xsd\" ";
                _Id = "id=\"L" + lote.Trim() + "\"";
                cInfRps = "id=\"R" + _input.Substring(0, 15).Trim() + "\"";
                string _xml = criaRPS2(_input, _namespaces, cInfRps, cMunicipio);
                RPSAssinado = Assinar(_xml, "InfRps", "id", nomeCertificado, out resultado, out msgResultado);
            } else if (cMunicipio == "3550308" || cMunicipio == "4202404") {//SAO PAULO E BLUMENAU
                _namespaces = "";
                _Id = "";
                cInfRps = "";
                RPSAssinado = "";
                // São Paulo and Blumenau are rejected with 5810 and an empty RPS.
                msgResultado = String.Format(M5810, cMunicipio);
                resultado = 5810;
            } else if (TabMunTiplan.IndexOf(cMunicipio) > 0 || cMunicipio == "2611606" || TabMunDirecta.IndexOf(cMunicipio) > 0) {
                _namespaces = " xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\" ";
                _Id = "Id=\"L" + lote.Trim() + "\"";
                cInfRps = "Id=\"R" + _input.Substring(0, 15).Trim() + "\"";
                string _xml = criaRPS(_input, _namespaces, cInfRps, cMunicipio); //PACOTE 2
                RPSAssinado = Assinar(_xml, "InfRps", "Id", nomeCertificado, out resultado, out msgResultado);
            } else if (TabMunWebISS.IndexOf(cMunicipio) > 0) {
                _namespaces = " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                            "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" " +
                            "xmlns=\"http://www.abrasf.org.br/nfse\" ";
                _Id = "Id=\"Lote" + lote.Trim() + "\"";
                // WebISS takes the Id from columns 2321-2334 and 2335-2349, so the record must be
                // at least 2350 characters long or Substring throws.
                cInfRps = "Id=\"Rps" + _input.Substring(2321, 14).Trim() + _input.Substring(2335, 15).Trim() + "\"";
                string _xml = criaRPS(_input, _namespaces, cInfRps, cMunicipio);      //PACOTE 2
                RPSAssinado = Assinar(_xml, "InfRps", "Id", nomeCertificado, out resultado, out msgResultado);
            } else if (TabMunDFS.IndexOf(cMunicipio) > 0 || TabMunDSF.IndexOf(cMunicipio) > 0) {
                _namespaces = "";
                _Id = "";
                cInfRps = "";
                RPSAssinado = "";
                msgResultado = String.Format(M5810, cMunicipio);
                resultado = 5810;
            } else if (TabMunAbaco.IndexOf(cMunicipio) > 0) {
                if (cMunicipio == "1302603") { //MANAUS
                    _namespaces = "";
                    _Id = "";
                    // Manaus is the only Abaco case that gets signed. The RPS Id joins the 15- and
                    // 5-column keys with prefix R.
                    cInfRps = "id=\"R" + _input.Substring(0, 15).Trim() + _input.Substring(15, 5).Trim() + "\"";
                    _Id = "id=\"L" + lote.Trim() + "\"";
                    RPSAssinado = criaRPS2(_input, _namespaces, cInfRps, cMunicipio);
                    RPSAssinado = Assinar(RPSAssinado, "InfRps", "id", nomeCertificado, out resultado, out msgResultado);
                } else {
                    // Other Abaco municipalities are built under the e-nfs namespace and returned
                    // unsigned with 5300.
                    _namespaces = " xmlns=\"http://www.e-nfs.com.br\" ";
                    _Id = "";
                    cInfRps = "";
                    _Id = "id=\"L" + lote.Trim() + "\"";
                    RPSAssinado = criaRPS2(_input, _namespaces, cInfRps, cMunicipio);
                    resultado = 5300;
                }
            } else if (TabMunBetha.IndexOf(cMunicipio) > 0) {
                _namespaces = "";
                cInfRps = "Id=\"R" + _input.Substring(0, 15).Trim() + "\"";
                _Id = "Id=\"L" + string.Format("{0:000000000}", lote) + "\"";
                string _xml = criaRPS2(_input, _namespaces, cInfRps, cMunicipio); // PACOTE 2
                RPSAssinado = Assinar(_xml, "InfRps", "Id", nomeCertificado, out resultado, out msgResultado);
            } else if (TabMunISSIntel.IndexOf(cMunicipio) > 0) {
                _namespaces = "";
                _Id = "Id=\"Lote\"";
                cInfRps = "Id=\"rps_" + _input.Substring(0, 15).Trim() + _input.Substring(15, 5).Trim() + "\"";
                string _xml = criaRPSISSIntel(_input, _namespaces, cInfRps);
                RPSAssinado = _xml;
                resultado = 5300;
            } else if ("[3202405-Guarapari/ES][3118601-Contagem/MG][3113404-Caratinga/MG][3511102-Catanduva/SP][3525201-Jarinu/SP][3504008-Assis/SP][3305505-Saquarema/RJ][4313375-Nova Santa Rita/RS][4201307-Araquari/SC][4310207-Ijui/RS][4205902-Gaspar/SC][4118501-Pato Branco/PR][4309407-Guapore/RS][3541505-Presidente Venceslau/SP][3530300-Mirassol/SP]".IndexOf(cMunicipio) > 0) {
                _namespaces = "";
                _Id = "";
                cInfRps = "";
                string _xml = criaRPS(_input, _namespaces, cInfRps, cMunicipio);
                RPSAssinado = Assinar(_xml, "", "", nomeCertificado, out resultado, out msgResultado);
            } else if (TabMunSimplISS.IndexOf(cMunicipio) > 0) {
                _namespaces = " xmlns:nfse=\"http://www.sistema.com.br/Nfse/arquivos/nfse_3.xsd\" ";
                _Id = "Id=\"lote\"";
                cInfRps = "Id=\"rps_" + _input.Substring(0, 15).Trim() + _input.Substring(15, 5).Trim() + "\"";
                // SimplISS builds with the nfse: prefix, so the element name given to Assinar
                // carries the prefix as well.
                string _xml = criaRPS3(_input, _namespaces, cInfRps, "nfse:", cMunicipio);       //PACOTE 3
                RPSAssinado = Assinar(_xml, "nfse:InfRps", "Id", nomeCertificado, out resultado, out msgResultado);
            } else if (TabMunLexom.IndexOf(cMunicipio) > 0) {
                _namespaces = " xmlns=\"http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd\" ";
                // Lexom puts fixed text prefixes before the lot number and the 15-column key,
                // using a lower-case id attribute.
                _Id = "id=\"ENVIAR_LOTE_RPS_" + lote.Trim() + "\"";
                cInfRps = "id=\"ENVIO_RPS" + _input.Substring(0, 15).Trim() + "\"";
                string _xml = criaRPS(_input, _namespaces, cInfRps, cMunicipio);
                RPSAssinado = Assinar(_xml, "InfRps", "id", nomeCertificado, out resultado, out msgResultado);
            } else if (TabMunThema.IndexOf(cMunicipio) > 0) {
                _namespaces = "";
                _Id = "";
                cInfRps = "";
                // Thema RPS are returned unsigned, with no namespaces or Id.
                resultado = 5300;
                RPSAssinado = criaRPS2(_input, _namespaces, cInfRps, cMunicipio);
            } else if (TabMunPublica.IndexOf(cMunicipio) > 0) {
                // This namespace string also carries a schemaLocation attribute. The RPS Id is
                // "assinar" followed by the 15- and 5-column keys.
                _namespaces = " xmlns=\"http://www.publica.inf.br\" " +
                    "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                    "xsi:schemaLocation=\"http://www.publica.inf.br " +
                    "schema_nfse_v02.xsd\"";
                _Id = "";
                cInfRps = "id=\"assinar" + _input.Substring(0, 15).Trim()
                    + _input.Substring(15, 5).Trim() + "\"";
                string _xml = criaRPS(_input, _namespaces, cInfRps, cMunicipio);
                RPSAssinado = Assinar(_xml, "InfRps", "id", nomeCertificado, out resultado, out msgResultado);
            } else if ("".IndexOf(cMunicipio) > 0) {
                _namespaces = " xmlns=\"http://betim.rps.com.br/sgm/zend/default/xsd/nfse?format=xml\" ";
                _Id = "Id=\"lote\"";
                cInfRps = "Id=\"rps_" + _input.Substring(0, 15).Trim() + _input.Substring(15, 5).Trim() + "\"";
                string _xml = criaRPSZero(_input, _namespaces, cInfRps, cMunicipio);
                RPSAssinado = Assinar(_xml, "InfRps", "Id", nomeCertificado, out resultado, out msgResultado);
            } else if (TabMunPortalFacil.IndexOf(cMunicipio) > 0) {
                _namespaces = " xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\" ";
                _Id = "Id=\"" + lote.Trim() + "\"";
                cInfRps = "Id=\"" + _input.Substring(0, 15).Trim() + "\"";
                string _xml = criaRPS(_input, _namespaces, cInfRps, cMunicipio);
                RPSAssinado = Assinar(_xml, "InfRps", "Id", nomeCertificado, out resultado, out msgResultado);
            } else if (TabMunSJPinhais.IndexOf(cMunicipio) > 0) {
                _namespaces = " xmlns:tipos=\"http://nfe.sjp.pr.gov.br/tipos_v03.xsd\" " +
                                "xmlns=\"http://nfe.sjp.pr.gov.br/servico_enviar_lote_rps_envio_v03.xsd\" ";
                // Here the lot Id is built from the record's key columns rather than from lote,
                // and the RPS is returned unsigned.
                _Id = "Id=\"R" + _input.Substring(0, 15).Trim() + _input.Substring(15, 5).Trim() + "\"";
                RPSAssinado = criaRPS3Aliquota(_input, "", "", "tipos:", cMunicipio);
                resultado = 5300;
            } else {
                _namespaces = "";
                _Id = "";
                cInfRps = "";
                RPSAssinado = "";
                msgResultado = String.Format(M5810, cMunicipio);
                resultado = 5810;
            }
            return resultado;
        }

        /// <summary>
        /// Builds a complete AVMB lot from multi-line text. On success it returns the XML with
        /// resultado 5800. On failure it returns an empty string, with resultado and msgResultado
        /// describing the first failure and erros filled by the text validation.
        /// </summary>
        public string geraLoteRPSAVMB_v2(string tipoLote, string LoteRPSTXT,
            string nroLote, string nomeCertificado, string cMunicipio,
            string token, out int resultado, out string msgResultado, out string erros, string licenca) {
              string _LoteRPSAssinado = "", RPSAssinado = "", _Id = "", _namespaces = "", inscMunicipal = "";
              string cnpjPrestador = "", _xml_lote = "", _token = "";
              string _Signature = "";
              // _loteNro_id is handed to geraRPSv2. It is replaced according to the case of
              // tipoLote before any use.
              string _loteNro_id = "2";
              msgResultado = "";
              resultado = 0;
              erros = "";
              // Checks run in a fixed order and stop at the first failure: empty text gives 5801,
              // an empty or non-numeric lot number gives 5802, and a number that is zero or above
              // 999999999999999 gives 5803.
              if (string.IsNullOrEmpty(LoteRPSTXT)) {
                  msgResultado = String.Format(M5801); resultado = 5801;
                  return "";
              }
              if (string.IsNullOrEmpty(nroLote)) {
                  msgResultado = String.Format(M5802, ""); resultado = 5802;
                  return "";
              }
              // long.Parse rejects text such as "12a", which is reported as 5802 with the given
              // value.
              long nroLote_lng = 0; try { nroLote_lng = long.Parse(nroLote); } catch { msgResultado = String.Format(M5802, nroLote); resultado = 5802; return ""; }
              if (nroLote_lng == 0 || nroLote_lng > 999999999999999) {
                  msgResultado = String.Format(M5803, nroLote); resultado = 5803;
                  return "";
              }
              // A missing certificate name gives 5804, and an empty lot type gives 5818.
              if (string.IsNullOrEmpty(nomeCertificado)) { msgResultado = String.Format(M5804); resultado = 5804; return ""; }
              if (string.IsNullOrEmpty(tipoLote)) { msgResultado = String.Format(M5818, tipoLote); resultado = 5818; return ""; }
              // The case of tipoLote carries information. A value equal to its upper-case form,
              // such as "E", selects "1", while "e" selects "2". Only afterwards is the type
              // upper-cased for the comparisons below.
              if (tipoLote == tipoLote.ToUpper()) { _loteNro_id = "1"; } else { _loteNro_id = "2"; }
              tipoLote = tipoLote.ToUpper();
              // ValidaLoteRPSTXTv2 checks the text for this municipality and returns the provider
              // CNPJ, municipal registration and record count used in the lot header. Any positive
              // code aborts with its message and erros.
              resultado = ValidaLoteRPSTXTv2(LoteRPSTXT, cMunicipio, out cnpjPrestador, out inscMunicipal, out int qtd_regs, out msgResultado, out erros);
              if (resultado > 0) { return ""; }
              // A lot holds between 1 and 100 records. For example, a count of 101 gives 5808.
              if (qtd_regs < 1 || qtd_regs > 100) { msgResultado = String.Format(M5808, qtd_regs); resultado = 5808; return ""; }
              _LoteRPSAssinado = "";
              RPSAssinado = "";
              // Only type G passes the AVMBG marker and the trimmed token to geraRPSv2. Other
              // types pass empty strings.
              if (tipoLote == "G") { _namespaces = "AVMBG"; _token = token.Trim(); }
              StringReader reader = new StringReader(LoteRPSTXT);
              string line = null;
              try {
                  // Blank lines are skipped, and each other line becomes one RPS. The first line
                  // not reported as 5300 aborts the whole lot with geraRPSv2's message.
                  while ((line = reader.ReadLine()) != null) {
                      if (line.Trim() != "") {
                          resultado = geraRPSv2(cMunicipio, line, nomeCertificado, nroLote,
                          _token, _namespaces, _loteNro_id, out RPSAssinado, out _Signature, out _Id, out msgResultado);
                          if (resultado != 5300) { return ""; }
                          // The XML declaration is removed so the RPS fragments can sit inside one
                          // enclosing element.
                          _xml_lote = _xml_lote + RPSAssinado.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "");
                      }
                  }
                  reader.Close();
                  // The municipality is checked against TabMunAVMB only after all lines have been
                  // built. Codes outside that table end with 5810.
                  if (TabMunAVMB.IndexOf(cMunicipio) > 0) {
                      // Type R allows exactly one record and returns that RPS as built, with no
                      // envelope or lot signature.
                      if (tipoLote == "R") {
                          if (qtd_regs != 1) { msgResultado = String.Format(M5819, qtd_regs); resultado = 5819; return ""; }
                          msgResultado = String.Format(M5800); resultado = 5800;
                          return _xml_lote;
                      } else if (tipoLote == "G") {
                          // Type G also allows a single record. It wraps the record in
                          // GerarNfseEnvio without a lot-level signature.
                          if (qtd_regs != 1) { msgResultado = String.Format(M5819, qtd_regs); resultado = 5819; return ""; }
                          _xml_lote = "<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + _xml_lote + "</GerarNfseEnvio>";
                          msgResultado = String.Format(M5800); resultado = 5800;
                          return _xml_lote;
                      } else if (tipoLote == "S") {
                          // Types S and E build the same LoteRps header and differ only in the
                          // root element. _Id is the value set by the last geraRPSv2 call, and the
                          // count is the validated qtd_regs.
                          _xml_lote = "<EnviarLoteRpsSincronoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
    "<LoteRps versao=\"2.02\" " + _Id + ">" +
    "<NumeroLote>" + nroLote_lng.ToString() + "</NumeroLote>" +
    "<CpfCnpj><Cnpj>" + cnpjPrestador.Trim() + "</Cnpj></CpfCnpj>" +
    "<InscricaoMunicipal>" + inscMunicipal.Trim() + "</InscricaoMunicipal>" +
    "<Token>" + token.Trim() + "</Token>" +
    "<QuantidadeRps>" + qtd_regs.ToString() + "</QuantidadeRps>" +
    "<ListaRps>" + _xml_lote + "</ListaRps>" +
    "</LoteRps></EnviarLoteRpsSincronoEnvio>";
                      } else if (tipoLote == "E") {
                          _xml_lote = "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                              "<LoteRps versao=\"2.02\" " + _Id + ">" +
                              "<NumeroLote>" + nroLote_lng.ToString() + "</NumeroLote>" +
                              "<CpfCnpj><Cnpj>" + cnpjPrestador.Trim() + "</Cnpj></CpfCnpj>" +
                              "<InscricaoMunicipal>" + inscMunicipal.Trim() + "</InscricaoMunicipal>" +
                              "<Token>" + token.Trim() + "</Token>" +
                              "<QuantidadeRps>" + qtd_regs.ToString() + "</QuantidadeRps>" +
                              "<ListaRps>" + _xml_lote + "</ListaRps>" +
                              "</LoteRps></EnviarLoteRpsEnvio>";
                      } else { msgResultado = String.Format(M5818, tipoLote); resultado = 5818; return ""; }
                      // The whole lot is signed at LoteRps by its Id attribute. A 5300 from
                      // Assinar becomes 5800, while any other code and message from Assinar are
                      // passed through together with whatever it returned.
                      _LoteRPSAssinado = Assinar(_xml_lote, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);
                      if (resultado == 5300) { msgResultado = String.Format(M5800); resultado = 5800; }
                      return _LoteRPSAssinado;
                  } else { msgResultado = String.Format(M5810, cMunicipio); resultado = 5810; }
              } catch (System.Exception ex) { msgResultado = String.Format(M5805, ex.Message); resultado = 5805; }
              return "";
        }
    }
}
