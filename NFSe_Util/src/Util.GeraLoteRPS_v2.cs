/*
 * Builds the XML for an RPS lot in the ABRASF 2.x layouts from a text payload that holds one RPS
 * per line, for a set of municipal providers. It checks the inputs, lets ValidaLoteRPSTXTv2 read
 * the CNPJ, municipal registration and RPS count from the text, then calls geraRPSv2 once per
 * non-blank line and joins the fragments. The municipality code then picks a provider branch, and
 * the lot type letter picks the envelope: the bare RPS, a GerarNfseEnvio, or a synchronous or
 * asynchronous LoteRps envelope. Some branches sign the envelope with Assinar before returning it.
 * Each outcome is reported through resultado and msgResultado, with 5800 meaning success and an
 * empty string returned on most failures.
 */
using System;
using System.Xml.Schema;
using System.Xml.XPath;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;



namespace NFSe_Util
{
    public partial class Util : NFSeLibrary_Interface
    {
        /// <summary>
        /// Returns the finished XML with resultado 5800, or an empty string with resultado set to
        /// the failing code and msgResultado to its formatted message. tipoLote is one letter, and
        /// its case also chooses the status version. nroLote must parse as a long within the range
        /// checked below. nomeCertificado is passed to geraRPSv2 and Assinar, or carries
        /// SENHA|login|senha for SuperNova municipalities. cMunicipio selects the provider table.
        /// </summary>
        public string geraLoteRPS_v2(String tipoLote, String LoteRPSTXT, string nroLote, string nomeCertificado, string cMunicipio, out int resultado, out string msgResultado, out string erros, string licenca)
        {
			// Holds each RPS XML returned by geraRPSv2 during the loop, then is reused for the
			// finished envelope that the method returns.
			String RPS = "";
			// Joins all per-line RPS fragments in input order, with their XML declarations
			// removed. Every envelope below embeds this text verbatim.
			string loteRPSS = "";
			// cnpj, inscricaoMunicipal and qtdRPS are filled by ValidaLoteRPSTXTv2, and these are
			// the values written into the LoteRps header.
			string cnpj = "";
			string inscricaoMunicipal = "";
			string inscricaoMunicipalRPS = "";
			int qtdRPS = 0;
			long nLote;
			// Attribute text for the LoteRps start tag. Each geraRPSv2 call overwrites it, so the
			// envelope uses the value from the last RPS line. It is inserted raw into the tag,
			// before or after the version attribute depending on the branch.
			string loteAttr = "";
			// Both stay empty unless the municipality is in TabMunSuperNova and nomeCertificado
			// has the SENHA form. They are passed to geraRPSv2 for every line.
			string login="";
			string senha="";
			// This default is always replaced once tipoLote is known, because an empty tipoLote
			// returns before that point.
			string loteVersao = "2";

			// Out parameters get values first, so every early return leaves defined results. Only
			// ValidaLoteRPSTXTv2 sets erros.
			msgResultado = "";
			resultado = 0;
			erros = "";

			// A null or empty payload stops with code 5801 before any parsing.
			if (string.IsNullOrEmpty(LoteRPSTXT))
			{
				msgResultado = String.Format(this.M5801);
				resultado = 5801;
				return "";
			}

			if (string.IsNullOrEmpty(nroLote))
			{
				// An empty lot number is formatted into M5802 with an empty argument. This is the
				// same code used when parsing fails below.
				msgResultado = String.Format(this.M5802, "");
				resultado = 5802;
				return "";
			}

			try
			{
				// long.Parse accepts an optional sign and surrounding white space. Any other text,
				// or a value beyond the long range, throws and lands in the catch as 5802.
				// Example: "00123" parses to 123, which is what NumeroLote later shows, while
				// geraRPSv2 receives the original string "00123".
				nLote = long.Parse(nroLote);
			}
			catch
			{
				msgResultado = String.Format(this.M5802, nroLote);
				resultado = 5802;
				return "";
			}

			// Zero and anything above 999999999999999, the largest 15-digit number, are rejected
			// with 5803. For example, "1000000000000000" parses but fails here.
			if (nLote == 0 || nLote > 999999999999999)
			{
				msgResultado = String.Format(this.M5803, nroLote);
				resultado = 5803;
				return "";
			}

			// A certificate name is required for every municipality, including SuperNova ones,
			// where the value carries the login instead.
			if (string.IsNullOrEmpty(nomeCertificado))
			{
				msgResultado = String.Format(this.M5804);
				resultado = 5804;
				return "";
			}

            //Checa se é município que depende de login senha
            #region Login e Senha
            if (TabMunSuperNova.IndexOf(cMunicipio) > 0) 
            {
                if (string.IsNullOrEmpty(nomeCertificado))
                {
                    msgResultado = String.Format(M5406, "");
                    resultado = 5406;
                    return "";
                }

                // Trimming happens before the prefix test, so spaces before SENHA| do not send the
                // value to the 5412 branch. The trimmed value is also what geraRPSv2 later
                // receives.
                nomeCertificado = nomeCertificado.Trim();

                // The prefix test is case-sensitive, so a value starting with "senha|" falls to
                // the 5412 branch.
                if (nomeCertificado.StartsWith("SENHA|"))
                {
                    //É usuário e senha
                    try
                    {
                        // Example: "SENHA| a | b " splits into "SENHA", " a ", " b ", which gives
                        // login "a" and senha "b" after trimming. Any further |-separated fields
                        // are ignored.
                        string[] campos = nomeCertificado.Split(new char[] { '|' });
                        // A value such as "SENHA|a" has only two fields and is rejected with 5407,
                        // with the raw value echoed in the message.
                        if (campos.Length < 3)
                        {
                            msgResultado = String.Format(M5407, nomeCertificado);
                            resultado = 5407;
                            return "";
                        }
                        login = (campos[1].Trim());
                        senha = (campos[2].Trim());
                    }
                    catch (Exception ee)
                    {
                        // Builds 5406 from the certificate text and the exception message.
                        msgResultado = String.Format(M5406, "[NomeCertificado=" + nomeCertificado + "][Erro=" + ee.Message + "]");
                        resultado = 5406;
                        return "";
                    }
                }
                else
                {
                    // SuperNova municipalities accept only the SENHA form, so a plain certificate
                    // name is rejected with 5412.
                    msgResultado = String.Format(this.M5412, nomeCertificado);
                    resultado = 5412;
                    return "";
                }
            }
            #endregion

			if (string.IsNullOrEmpty(tipoLote))
			{
				// An empty tipoLote returns 5818. This is the same code used later when the letter
				// matches no envelope for the provider.
				msgResultado = String.Format(this.M5818, tipoLote);
				resultado = 5818;
				return "";
			}

            // The case of tipoLote chooses the status version passed to geraRPSv2: "E" gives "1"
            // and "e" gives "2". A value with no letters equals its upper case, so it also gives
            // "1". The blocks below then compare the upper-case letter.
            if (tipoLote == tipoLote.ToUpper())
            {
                loteVersao = "1"; //em maiusculo usa status abrasf 1
            }
            else
            {
                loteVersao = "2"; //em minusculo usa status abrasf 2
            }
            // Upper-casing after the version is chosen lets "s" and "S" both reach the "S"
            // branches below, while each keeps its own loteVersao.
            tipoLote = tipoLote.ToUpper();

			// ValidaLoteRPSTXTv2 reads the CNPJ, the municipal registration and the RPS count from
			// the text. Any positive result is its own error code, and it is returned as is, with
			// the msgResultado and erros that call set.
			resultado = ValidaLoteRPSTXTv2(LoteRPSTXT, cMunicipio, out cnpj, out inscricaoMunicipal, out qtdRPS, out msgResultado, out erros);

			if (resultado > 0)
			{
				return "";
			}

			// The count must be from 1 to 100. Both limits report 5808 with the count, so a count
			// of 101 formats M5808 with 101.
			if (qtdRPS < 1)
			{
				msgResultado = String.Format(this.M5808, qtdRPS);
				resultado = 5808;
				return "";
			}
			if (qtdRPS > 100)
			{
				msgResultado = String.Format(this.M5808, qtdRPS);
				resultado = 5808;
				return "";
			}
			//Cada RPS
			RPS = "";
            // The payload is read again, line by line, after validation, and each non-blank line
            // becomes one RPS.
            StringReader sr = new StringReader(LoteRPSTXT);
            string lineRPS = null;

			try
			{
                while ((lineRPS = sr.ReadLine()) != null)
                {
					// Blank or white-space-only lines are skipped and add nothing to loteRPSS.
					// Non-blank lines are passed on untrimmed.
					if (lineRPS.Trim() != "")
					{
						// geraRPSv2 returns one RPS XML plus the attribute text for the LoteRps
						// tag. It receives the raw nroLote string, the login/senha pair and
						// loteVersao.
						resultado = geraRPSv2(cMunicipio, lineRPS, nomeCertificado, nroLote, login, senha, loteVersao, out RPS, out inscricaoMunicipalRPS, out loteAttr, out msgResultado);
						// 5300 is geraRPSv2's success code. Any other code aborts the whole lot
						// with geraRPSv2's resultado and msgResultado, and the fragments built
						// from earlier lines are dropped.
						if (resultado != 5300)
						{
							return "";
						}
						// Only this exact declaration, with UTF-8 in upper case and double quotes,
						// is removed, so the fragments can sit inside one envelope. A declaration
						// written any other way stays in the fragment.
						RPS = RPS.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "");
						// Fragments are appended with no separator, in the order their lines
						// appear in the payload.
						loteRPSS += RPS;
					}
				}
                sr.Close();

                // Provider branches are tested in this order, and the first table containing
                // cMunicipio wins, so a code listed in two tables uses the earlier branch. IndexOf
                // > 0 counts a match only past the first character. An empty cMunicipio is found
                // at 0, matches no table and ends in 5810.
                if (TabMunCoplan.IndexOf(cMunicipio) > 0) {
                    #region Coplan
                    // R needs exactly one RPS, or it returns 5819. It returns that fragment with
                    // no envelope, no XML declaration and no signing.
                    if (tipoLote == "R") {
                        if (qtdRPS != 1) {
                            msgResultado = String.Format(this.M5819, qtdRPS);
                            resultado = 5819;
                            return "";
                        }
                        // With one RPS, loteRPSS is exactly that single fragment, so it is
                        // returned directly with code 5800.
                        RPS = loteRPSS;
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					}
					else if (tipoLote == "G") {
                        // G also needs exactly one RPS. This check runs only after every line has
                        // already gone through geraRPSv2.
                        if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
						// The single fragment is wrapped in GerarNfseEnvio with a declaration and
						// returned unsigned.
						RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
							+ "<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ loteRPSS
							+ "</GerarNfseEnvio>";
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					}
					else if (tipoLote == "S") {
						// S builds the synchronous envelope. Its header takes nLote as a plain
						// number, the trimmed CNPJ and registration, and the validated count, and
						// ListaRps holds all fragments. Example: nroLote "0042" with 3 RPS gives
						// NumeroLote 42 and QuantidadeRps 3.
						RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
							+ "<EnviarLoteRpsSincronoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps "
							+ loteAttr
							+ " versao=\"2.00\">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsSincronoEnvio>";
					}
					else if (tipoLote == "E") {
						// E differs from S only in the root element, EnviarLoteRpsEnvio. Both
						// accept from 1 to 100 RPS.
						RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
							+ "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps "
							+ loteAttr
							+ " versao=\"2.00\">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" +  qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsEnvio>";
					}
					else {
						// Any other letter returns 5818, but only after all RPS were generated.
						msgResultado = String.Format(this.M5818, tipoLote);
						resultado = 5818;
						return "";
					}

					// Assinar signs the element named LoteRps, with Id passed as the attribute
					// name, using the certificate named in nomeCertificado. Its resultado and
					// msgResultado become this method's own.
					RPS = this.Assinar(RPS, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);
					
					// Only Assinar's 5300 is mapped to the lot's success code 5800. Any other code
					// is returned as Assinar gave it, along with whatever string Assinar returned.
					if (resultado == 5300)
					{
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
					}

					// S and E always leave through here in this branch, signed or carrying
					// Assinar's error.
					return RPS;
					#endregion

                } else if (TabMunfintelISS.IndexOf(cMunicipio) > 0) {
                    #region Fintel
					// Same R/G/S/E rules as the Coplan branch. Each envelope here uses the
					// provider's own schema namespace instead of the abrasf one.
					if (tipoLote == "R") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
						RPS = loteRPSS;
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					}
                    else if (tipoLote == "G") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
                        // G keeps the XML declaration but uses this branch's namespace on
                        // GerarNfseEnvio.
                        RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                            + "<GerarNfseEnvio xmlns=\"http://iss.pontagrossa.pr.gov.br/Arquivos/nfse.xsd\">"
                            + loteRPSS
                            + "</GerarNfseEnvio>";
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					}
                    else if (tipoLote == "S") {
                        // The version is written here as Versao="2.0", with a capital V, after
                        // loteAttr, unlike versao="2.00" in the other branches.
                        RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                            + "<EnviarLoteRpsSincronoEnvio xmlns=\"http://iss.pontagrossa.pr.gov.br/Arquivos/nfse.xsd\">"
                            + "<LoteRps "
                            + loteAttr
                            + " Versao=\"2.0\">"
                            + "<NumeroLote>" + nLote + "</NumeroLote>"
                            + "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
                            + "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
                            + "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
                            + "<ListaRps>" + loteRPSS + "</ListaRps>"
                            + "</LoteRps>"
                            + "</EnviarLoteRpsSincronoEnvio>";
					}
                    else if (tipoLote == "E") {
                        RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                            + "<EnviarLoteRpsEnvio xmlns=\"http://iss.pontagrossa.pr.gov.br/Arquivos/nfse.xsd\">"
                            + "<LoteRps "
                            + loteAttr
                            + " Versao=\"2.0\">"
                            + "<NumeroLote>" + nLote + "</NumeroLote>"
                            + "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
                            + "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
                            + "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
                            + "<ListaRps>" + loteRPSS + "</ListaRps>"
                            + "</LoteRps>"
                            + "</EnviarLoteRpsEnvio>";
					}
					else {
						msgResultado = String.Format(this.M5818, tipoLote);
						resultado = 5818;
						return "";
					}

					// Signed the same way as Coplan, on LoteRps with Id, and 5300 is mapped to
					// 5800.
					RPS = this.Assinar(RPS, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);

					if (resultado == 5300) {
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
					}

					return RPS;
					#endregion
                } else if (TabMunLINK3.IndexOf(cMunicipio) > 0) {
                    #region LINK3
                    // LINK3 repeats the Coplan layout: the abrasf namespace, loteAttr before
                    // versao="2.00", and signed S and E envelopes.
                    if (tipoLote == "R") {
                        if (qtdRPS != 1) {
                            msgResultado = String.Format(this.M5819, qtdRPS);
                            resultado = 5819;
                            return "";
                        }
                        RPS = loteRPSS;
                        msgResultado = String.Format(this.M5800);
                        resultado = 5800;
                        return RPS;
                    }
                    else if (tipoLote == "G") {
                        if (qtdRPS != 1) {
                            msgResultado = String.Format(this.M5819, qtdRPS);
                            resultado = 5819;
                            return "";
                        }
                        RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                            + "<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                            + loteRPSS
                            + "</GerarNfseEnvio>";
                        msgResultado = String.Format(this.M5800);
                        resultado = 5800;
                        return RPS;
                    }
                    else if (tipoLote == "S") {
                        RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                            + "<EnviarLoteRpsSincronoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                            + "<LoteRps "
                            + loteAttr
                            + " versao=\"2.00\">"
                            + "<NumeroLote>" + nLote + "</NumeroLote>"
                            + "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
                            + "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
                            + "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
                            + "<ListaRps>" + loteRPSS + "</ListaRps>"
                            + "</LoteRps>"
                            + "</EnviarLoteRpsSincronoEnvio>";
                    }
                    else if (tipoLote == "E") {
                        RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                            + "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                            + "<LoteRps "
                            + loteAttr
                            + " versao=\"2.00\">"
                            + "<NumeroLote>" + nLote + "</NumeroLote>"
                            + "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
                            + "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
                            + "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
                            + "<ListaRps>" + loteRPSS + "</ListaRps>"
                            + "</LoteRps>"
                            + "</EnviarLoteRpsEnvio>";
                    }
                    else {
                        msgResultado = String.Format(this.M5818, tipoLote);
                        resultado = 5818;
                        return "";
                    }

                    RPS = this.Assinar(RPS, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);

                    if (resultado == 5300) {
                        msgResultado = String.Format(this.M5800);
                        resultado = 5800;
                    }

                    return RPS;
                    #endregion                    

                } else if (TabMunAMTEC.IndexOf(cMunicipio) > 0) {
                    #region AMTEC
					// AMTEC accepts only G: one RPS wrapped in GerarNfseEnvio with this provider's
					// namespace, unsigned.
					if (tipoLote == "G") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
                        RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                            + "<GerarNfseEnvio xmlns=\"http://nfse.goiania.go.gov.br/xsd/nfse_gyn_v02.xsd\">"
							+ loteRPSS
							+ "</GerarNfseEnvio>";
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					}
					// Every other tipoLote, R included, ends here with 5818.
					msgResultado = String.Format(this.M5818, tipoLote);
					resultado = 5818;
					return "";
                    #endregion

                } else if (TabMunDigiFred.IndexOf(cMunicipio) > 0) {
                    #region Digifred
					if (tipoLote == "R") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
						RPS = loteRPSS;
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "G") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
                        RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                            + "<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                            + loteRPSS
                            + "</GerarNfseEnvio>";
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "S") {
						// Same as the Coplan layout, except that versao="2.00" comes before
						// loteAttr in the LoteRps tag. S and E are signed below.
						RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
							+ "<EnviarLoteRpsSincronoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps versao=\"2.00\" "
							+ loteAttr
							+ ">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsSincronoEnvio>";
					} else if (tipoLote == "E") {
						RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
							+ "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps versao=\"2.00\" "
							+ loteAttr
							+ ">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsEnvio>";
					} else {
						msgResultado = String.Format(this.M5818, tipoLote);
						resultado = 5818;
						return "";
					}

					RPS = this.Assinar(RPS, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);

					if (resultado == 5300) {
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
					}

					return RPS;
                    #endregion

                } else if (TabMunISSe.IndexOf(cMunicipio) > 0 || TabMunFiorilli.IndexOf(cMunicipio) > 0 || 
                    TabGovDigital.IndexOf(cMunicipio) > 0 || TabMunJP.IndexOf(cMunicipio) > 0) {
                    #region ISSe Fiorilli GovDigital JP
					// Four tables share this branch, so ISSe, Fiorilli, GovDigital and JP
					// municipalities get identical XML.
					if (tipoLote == "R") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
						RPS = loteRPSS;
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "G") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
                        RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                            + "<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                            + loteRPSS
                            + "</GerarNfseEnvio>";
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "S") {
						// Uses versao="2.01", placed before loteAttr. S and E are signed below.
						RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
							+ "<EnviarLoteRpsSincronoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps versao=\"2.01\" "
							+ loteAttr
							+ ">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsSincronoEnvio>";
					} else if (tipoLote == "E") {
						RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
							+ "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps versao=\"2.01\" "
							+ loteAttr
							+ ">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsEnvio>";
					} else {
						msgResultado = String.Format(this.M5818, tipoLote);
						resultado = 5818;
						return "";
					}

					RPS = this.Assinar(RPS, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);

					if (resultado == 5300) {
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
					}

					return RPS;
                    #endregion

                } else if (TabMunSAATRI.IndexOf(cMunicipio) > 0) {
                    #region SAATRI
					if (tipoLote == "R") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
						RPS = loteRPSS;
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "G") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
                        // SAATRI envelopes carry no XML declaration and declare the xsi and xsd
                        // prefixes next to the default abrasf namespace.
                        RPS = "<GerarNfseEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" "
                            + "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                            + loteRPSS
                            + "</GerarNfseEnvio>";
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "S") {
						RPS = "<EnviarLoteRpsSincronoEnvio "
							+ "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" "
							+ "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" "
							+ "xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps versao=\"2.00\" "
							+ loteAttr
							+ ">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsSincronoEnvio>";
					} else if (tipoLote == "E") {
						RPS = "<EnviarLoteRpsEnvio "
							+ "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" "
							+ "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" "
							+ "xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps versao=\"2.00\" "
							+ loteAttr
							+ ">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsEnvio>";
					} else {
						msgResultado = String.Format(this.M5818, tipoLote);
						resultado = 5818;
						return "";
					}
					// S and E are returned unsigned, with 5800 set directly and Assinar not
					// called.
					msgResultado = String.Format(this.M5800);
					resultado = 5800;
					return RPS;
                    #endregion

                } else if (TabMunSistemas4R.IndexOf(cMunicipio) > 0) {
                    #region Sistemas4R
					if (tipoLote == "R") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
						RPS = loteRPSS;
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "G") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
                        // The declaration and root share one literal. Otherwise the layout matches
                        // Coplan, with loteAttr before versao="2.00".
                        RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                            + loteRPSS
                            + "</GerarNfseEnvio>";
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "S") {
						RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
							+ "<EnviarLoteRpsSincronoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps " + loteAttr + " versao=\"2.00\">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsSincronoEnvio>";
					} else if (tipoLote == "E") {
						RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
							+ "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps " + loteAttr + " versao=\"2.00\">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsEnvio>";
					} else {
						msgResultado = String.Format(this.M5818, tipoLote);
						resultado = 5818;
						return "";
					}

					// Signed on LoteRps with Id. Only a 5300 from Assinar becomes 5800.
					RPS = this.Assinar(RPS, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);

					if (resultado == 5300) {
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
					}

					return RPS;
                #endregion

                } else if (TabMunTECNOS.IndexOf(cMunicipio) > 0) {
                    #region TECNOS
					if (tipoLote == "R") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
						RPS = loteRPSS;
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "G") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
                        // TECNOS writes the declaration with lower-case utf-8.
                        RPS = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                            + "<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                            + loteRPSS
                                + "</GerarNfseEnvio>";
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "S") {
						// The version attribute is the literal "20.01", placed before loteAttr.
						RPS = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
							+ "<EnviarLoteRpsSincronoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps versao=\"20.01\" "
							+ loteAttr
							+ ">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsSincronoEnvio>";
					} else if (tipoLote == "E") {
						RPS = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
							+ "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps versao=\"20.01\" "
							+ loteAttr
							+ ">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsEnvio>";
					} else {
						msgResultado = String.Format(this.M5818, tipoLote);
						resultado = 5818;
						return "";
					}
					// TECNOS lots are returned unsigned, with 5800 set directly.
					msgResultado = String.Format(this.M5800);
					resultado = 5800;
					return RPS;
                    #endregion

                } else if (TabMunSuperNova.IndexOf(cMunicipio) > 0) {
                    #region SUPERNOVA
					// This branch is reached only when cMunicipio is in none of the earlier
					// tables. These are the municipalities whose login and senha were parsed at
					// the start and passed to geraRPSv2.
					if (tipoLote == "R") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
						RPS = loteRPSS;
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "G") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
                        RPS = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                            + "<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                            + loteRPSS
                            + "</GerarNfseEnvio>";
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "S") {
						// loteAttr comes before versao="20.01" here, the reverse of the TECNOS
						// order.
						RPS = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
							+ "<EnviarLoteRpsSincronoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps " + loteAttr + " versao=\"20.01\">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsSincronoEnvio>";
					} else if (tipoLote == "E") {
						RPS = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
							+ "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps " + loteAttr + " versao=\"20.01\">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsEnvio>";
					} else {
						msgResultado = String.Format(this.M5818, tipoLote);
						resultado = 5818;
						return "";
					}
					// SuperNova lots are returned unsigned, since this branch has no certificate
					// for Assinar.
					msgResultado = String.Format(this.M5800);
					resultado = 5800;
					return RPS;
                    #endregion

                } else if (TabMunAgili.IndexOf(cMunicipio) > 0) {
                    #region AGILI
					if (tipoLote == "R") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
						RPS = loteRPSS;
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "G") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
						// AGILI envelopes, G included, have no XML declaration.
						RPS = "<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ loteRPSS
							+ "</GerarNfseEnvio>";
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "S") {
						// Uses versao="2.01" before loteAttr. S and E are returned unsigned below.
						RPS = "<EnviarLoteRpsSincronoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps versao=\"2.01\" "
							+ loteAttr
							+ ">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsSincronoEnvio>";
					} else if (tipoLote == "E") {
						RPS = "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps versao=\"2.01\" "
							+ loteAttr
							+ ">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsEnvio>";
					} else {
						msgResultado = String.Format(this.M5818, tipoLote);
						resultado = 5818;
						return "";
					}
					// Returned without signing, with 5800 set directly.
					msgResultado = String.Format(this.M5800);
					resultado = 5800;
					return RPS;
                    #endregion

                } else if (TabMunSEMFAZ.IndexOf(cMunicipio) > 0) {
                    #region SEMFAZ
					if (tipoLote == "R") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
						RPS = loteRPSS;
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "G") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
                        RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                            + "<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                            + loteRPSS
                            + "</GerarNfseEnvio>";
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "S") {
						// SEMFAZ keeps the declaration and places versao="2.00" before loteAttr.
						RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
							+ "<EnviarLoteRpsSincronoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps versao=\"2.00\" "
							+ loteAttr
							+ ">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsSincronoEnvio>";
					} else if (tipoLote == "E") {
						RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
							+ "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps versao=\"2.00\" "
							+ loteAttr
							+ ">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsEnvio>";
					} else {
						msgResultado = String.Format(this.M5818, tipoLote);
						resultado = 5818;
						return "";
					}
					// SEMFAZ lots are returned unsigned.
					msgResultado = String.Format(this.M5800);
					resultado = 5800;
					return RPS;
                    #endregion

                } else if (TabMuneReceita.IndexOf(cMunicipio) > 0) {
                    #region e-Receita
					if (tipoLote == "R") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
						RPS = loteRPSS;
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "G") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
                        RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                            + "<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                            + loteRPSS
                            + "</GerarNfseEnvio>";
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "S") {
						// e-Receita places loteAttr before versao="2.02".
						RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
							+ "<EnviarLoteRpsSincronoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps " + loteAttr + " versao=\"2.02\">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsSincronoEnvio>";
					} else if (tipoLote == "E") {
						RPS = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
							+ "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps " + loteAttr + " versao=\"2.02\">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsEnvio>";
					} else {
						msgResultado = String.Format(this.M5818, tipoLote);
						resultado = 5818;
						return "";
					}

					// Signed like Coplan, and 5300 is mapped to 5800.
					RPS = this.Assinar(RPS, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);

					if (resultado == 5300) {
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
					}

					return RPS;
                    #endregion

                } else if (TabMunWebISS_v2.IndexOf(cMunicipio) > 0) {
                    #region WebISS
					if (tipoLote == "R") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
						RPS = loteRPSS;
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "G") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
						// WebISS envelopes have no XML declaration.
						RPS = "<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ loteRPSS
							+ "</GerarNfseEnvio>";
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "S") {
						// Uses versao="2.02" before loteAttr. The envelope is signed below.
						RPS = "<EnviarLoteRpsSincronoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps versao=\"2.02\" "
							+ loteAttr
							+ ">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsSincronoEnvio>";
					} else if (tipoLote == "E") {
						RPS = "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps versao=\"2.02\" "
							+ loteAttr
							+ ">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsEnvio>";
					} else {
						msgResultado = String.Format(this.M5818, tipoLote);
						resultado = 5818;
						return "";
					}

					// Signed on LoteRps with Id. Only a 5300 from Assinar becomes 5800.
					RPS = this.Assinar(RPS, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);

					if (resultado == 5300)
					{
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
					}

					return RPS;
                    #endregion

                } else if (TabMunTiplan_v2.IndexOf(cMunicipio) > 0) {
                    #region Tiplan
					if (tipoLote == "R") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
						RPS = loteRPSS;
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "G") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
						RPS = "<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ loteRPSS
							+ "</GerarNfseEnvio>";
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "S") {
						// Tiplan uses versao="2.03" before loteAttr, with no declaration.
						RPS = "<EnviarLoteRpsSincronoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps versao=\"2.03\" "
							+ loteAttr
							+ ">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsSincronoEnvio>";
					} else if (tipoLote == "E") {
						RPS = "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps versao=\"2.03\" "
							+ loteAttr
							+ ">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsEnvio>";
					} else {
						msgResultado = String.Format(this.M5818, tipoLote);
						resultado = 5818;
						return "";
					}

					// Signed the same way as the other signed branches.
					RPS = this.Assinar(RPS, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);

					if (resultado == 5300)
					{
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
					}

					return RPS;
                    #endregion

                } else if (TabMunAVMB.IndexOf(cMunicipio) > 0) {
                    #region AVMB
					if (tipoLote == "R") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
						RPS = loteRPSS;
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "G") {
						if (qtdRPS != 1) {
							msgResultado = String.Format(this.M5819, qtdRPS);
							resultado = 5819;
							return "";
						}
						RPS = "<GerarNfseEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ loteRPSS
							+ "</GerarNfseEnvio>";
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
						return RPS;
					} else if (tipoLote == "S") {
						// AVMB uses versao="2.02" before loteAttr, with no declaration.
						RPS = "<EnviarLoteRpsSincronoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps versao=\"2.02\" "
							+ loteAttr
							+ ">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsSincronoEnvio>";
					} else if (tipoLote == "E") {
						RPS = "<EnviarLoteRpsEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
							+ "<LoteRps versao=\"2.02\" "
							+ loteAttr
							+ ">"
							+ "<NumeroLote>" + nLote + "</NumeroLote>"
							+ "<CpfCnpj><Cnpj>" + cnpj.Trim() + "</Cnpj></CpfCnpj>"
							+ "<InscricaoMunicipal>" + inscricaoMunicipal.Trim() + "</InscricaoMunicipal>"
							+ "<QuantidadeRps>" + qtdRPS + "</QuantidadeRps>"
							+ "<ListaRps>" + loteRPSS + "</ListaRps>"
							+ "</LoteRps>"
							+ "</EnviarLoteRpsEnvio>";
					} else {
						msgResultado = String.Format(this.M5818, tipoLote);
						resultado = 5818;
						return "";
					}

					// Signed, and a 5300 from Assinar is mapped to 5800.
					RPS = this.Assinar(RPS, "LoteRps", "Id", nomeCertificado, out resultado, out msgResultado);

					if (resultado == 5300)
					{
						msgResultado = String.Format(this.M5800);
						resultado = 5800;
					}

					return RPS;
                    #endregion

               } else {
                    // No provider table contains cMunicipio. 5810 is set only after all RPS lines
                    // were generated, and control falls to the final empty return.
                    msgResultado = String.Format(this.M5810, cMunicipio);
                    resultado = 5810;
               }

			}
			catch (Exception ex)
			{
				// Any exception thrown while reading lines, generating RPS, building the envelope
				// or signing becomes 5805 with the exception message, replacing any earlier
				// msgResultado.
				msgResultado = String.Format(this.M5805, ex.Message);
				resultado = 5805;
			}

			// Reached only after the 5810 or 5805 paths, since every other path returns earlier.
			return "";
        }

    }

}
