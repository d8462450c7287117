/*
 * Builds a ConsultarNfseServicoPrestadoEnvio query from the provider, an NFS-e number or a date
 * range, optional taker and intermediary filters and a page number, then sends it to the web
 * service that SelURL_v2 picks for the municipality and returns the reply XML. After the input,
 * license and URL checks, cMunicipio is looked up in a chain of municipality tables, and the first
 * table that matches runs a branch that builds its own header, payload and envelope and calls
 * either a generated service class or an HTTP helper. Branches that take a password packed into
 * nomeCertificado run before any certificate is loaded. Each branch that makes a call ends by
 * handing the reply to pegaListaMensagemRetorno_v2, ExtrairNFSe and pegaProximaPagina, whether or
 * not the call succeeded.
 */
using System;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Schema;
using System.Net;
using System.Net.Security;
using System.Threading;
using System.Windows.Forms;

namespace NFSe_Util {
	public partial class Util : NFSeLibrary_Interface
	{
		/// <summary>
		/// Returns the raw reply XML, or "" when a check fails before any call. cResultado carries
		/// the outcome: 5000 when a generated service class returned a non-empty reply, or the code
		/// set by a helper or an exception handler. msgDados returns the payload exactly as it was
		/// built, so a caller can inspect it. SoapMsgTx and SoapMsgRx are filled only by the
		/// branches that build their own envelope; branches that go through a generated class leave
		/// both empty.
		/// </summary>
		public string ConsultaNFSeServicoPrestado_v2(string cMunicipio, string nomeCertificado, int tipoAmbiente, string versao, out string msgDados, out int cResultado, out string msgResultado, string CNPJPrestador, string IMPrestador, string NumeroNfse, string DataInicialEmissao, string DataFinalEmissao, string DataInicialCompetencia, string DataFinalCompetencia, string CNPJTomador, string CPFTomador, string IMTomador, string CNPJIntermediario, string CPFIntermediario, string IMIntermediario, string pagina, out string listaNFSe, out string proximaPagina, out string listaMensagemRetorno, out string SoapMsgTx, out string SoapMsgRx, string proxy, string usuario, string senha, string licenca)
		{
			// Variáveis
			string cabecMsg = "";
			// Filled by SelURL_v2. timeout stays a string and is parsed with Int32.Parse only
			// inside the branches that configure a generated class; the HTTP helpers receive it
			// unparsed.
			string endpoint, timeout, infoURL, soapAction;
			// When false, ignoreCertCallback is attached to the process-wide ServicePointManager
			// callback for the length of one service call.
			bool validaCertServidor;
			// Trimmed copy of the provider CNPJ. Only the license check uses it; the payloads trim
			// CNPJPrestador themselves.
			string CNPJ;

			// Holds the reply after empty namespace attributes are removed and outputXML is
			// extracted. Only the SAATRI, WebISS_v2 and AVMB branches return this value instead of
			// sXML.
			string SoapMsgRx2 = "";
			// Starts as "" so that, when a service call throws before it returns, the parsing
			// helpers and the return statement get an empty string rather than null.
			string sXML = "";

			//Retorno
			msgResultado = "Funcionalidade em desenvolvimento";
			// Every out parameter is assigned here, before the first early return, because C#
			// requires each out parameter to be set on every exit path; callers therefore see
			// empty strings and 0 for anything a failed path does not touch.
			cResultado = 0;
			msgResultado = "";
			cabecMsg = "";
			msgDados = "";
			listaNFSe = "";
			listaMensagemRetorno = "";
			proximaPagina = "";
			SoapMsgRx = "";
			SoapMsgTx = "";
			// The municipality is the key for every table lookup below and for SelURL_v2, so
			// without it nothing can be routed; the method stops with 5601.
			if (string.IsNullOrEmpty(cMunicipio))
			{
				msgResultado = String.Format(M5601);
				cResultado = 5601;
				return "";
			}
			// This check also guarantees that the many CNPJPrestador.Trim() calls further down
			// never run on null.
			if (string.IsNullOrEmpty(CNPJPrestador))
			{
				msgResultado = String.Format(M5605);
				cResultado = 5605;
				return "";
			}
			CNPJ = CNPJPrestador.Trim();
			// ValidarCNPJ decides whether the provider CNPJ is acceptable; when it rejects the
			// value, the M5606 message is formatted with that value and the method stops with
			// 5606.
			if (!ValidarCNPJ(CNPJPrestador))
			{
				msgResultado = String.Format(M5606, CNPJPrestador);
				cResultado = 5606;
				return "";
			}
			// ValidaLicenca fills msgResultado itself. Any positive result aborts with that
			// message, while zero or a negative value lets execution continue. The operation name
			// string matches the one given to SelURL_v2 below.
			cResultado = ValidaLicenca(tipoAmbiente, CNPJ, licenca, out msgResultado, "ConsultaNfseServPrestado", true);
			if (cResultado > 0)
			{
				return "";
			}
			// SelURL_v2 uses the same convention as the license check: a positive return aborts
			// with its own message. On success it supplies the endpoint, SOAP action, timeout
			// string and the flag that decides server-certificate checking for this municipality,
			// environment and operation.
			cResultado = SelURL_v2(cMunicipio, tipoAmbiente, "ConsultaNfseServPrestado", out endpoint, out soapAction, out msgResultado, out timeout, out infoURL, out validaCertServidor);
			if (cResultado > 0)
			{
				return "";
			}
			// Declared here but only assigned just before the certificate lookup. C#
			// definite-assignment rules therefore stop the password-based branches above that
			// point from reading it.
			X509Certificate2 digCert;
			// =====================  WebService e Configuracao  ============================
			if (TabMunPortalFacil.IndexOf(cMunicipio) > 0)
			{
				// The header carries the version as both text and a fixed attribute. versao must
				// be non-null here, since Trim is called on it directly.
				cabecMsg = String.Format("<cabecalho xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\" versao=\"2.00\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());
				// The generated service class is created before the payload is built; nothing in
				// the payload depends on it, so the order of these steps is free.
				WSPortalFacil.NfseWSService objWSPortalFacil = new WSPortalFacil.NfseWSService();
				//-- Monta mensagem de Dados
				msgDados = "<ConsultarNfseServicoPrestadoEnvio xmlns=\"http://nfe.ipatinga.mg.gov.br/homologacao/schema/nfse_v01.xsd\">";
				// The Prestador block always holds the trimmed CNPJ. The municipal registration is
				// added only when IMPrestador is non-empty, so an empty value leaves the element
				// out rather than sending it blank.
				msgDados += "<Prestador>";
				msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
				if (!string.IsNullOrEmpty(IMPrestador))
					msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
				msgDados += "</Prestador>";
				// An NFS-e number outranks every other filter. When NumeroNfse is "123", the
				// payload holds only Prestador, NumeroNfse and Pagina, and the given dates, taker
				// and intermediary are all ignored.
				if (!string.IsNullOrEmpty(NumeroNfse))
				{
					msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
				}
				else
				{
					// The emission period takes precedence over the competence period, and the two
					// are never sent together. DataFinalEmissao is trimmed without a null check,
					// so it must be non-null whenever DataInicialEmissao is set; the same holds
					// for the competence pair.
					if (!string.IsNullOrEmpty(DataInicialEmissao))
					{
						msgDados += "<PeriodoEmissao>";
						msgDados += "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
						msgDados += "</PeriodoEmissao>";
					}
					else if (!string.IsNullOrEmpty(DataInicialCompetencia))
					{
						msgDados += "<PeriodoCompetencia>";
						msgDados += "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
						msgDados += "</PeriodoCompetencia>";
					}
					// A taker CPF takes precedence over a taker CNPJ. IMTomador is written only
					// inside one of these blocks, so a registration given without either document
					// is dropped from the request.
					if (!string.IsNullOrEmpty(CPFTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					else if (!string.IsNullOrEmpty(CNPJTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					// The intermediary follows the same rule as the taker: the CPF wins over the
					// CNPJ, and IMIntermediario appears only when one of the two documents is
					// present.
					if (!string.IsNullOrEmpty(CPFIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}
					else if (!string.IsNullOrEmpty(CNPJIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}
				}
				// Pagina is appended whichever filters were chosen, and pagina is trimmed without
				// a null check, so every caller must supply a non-null page value.
				msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
				msgDados += "</ConsultarNfseServicoPrestadoEnvio>";

				// ------------- Proxy -------------
				if (!string.IsNullOrEmpty(proxy))
				{
					// The second argument makes local addresses bypass the proxy. Credentials are
					// attached only when a user name is given; senha is then used as is, even if
					// empty.
					WebProxy oWebProxy = new WebProxy(proxy, true);
					if (!string.IsNullOrEmpty(usuario))
					{
						oWebProxy.Credentials = new NetworkCredential(usuario, senha);
					}
					objWSPortalFacil.Proxy = oWebProxy;
				}
				// The timeout string from SelURL_v2 must parse as an integer. Int32.Parse runs
				// before the try blocks, so a non-numeric value throws out of this method instead
				// of becoming a result code.
				objWSPortalFacil.Timeout = Int32.Parse(timeout);
				// The callback lives on ServicePointManager and so affects every connection in the
				// process. It is attached only for this call and detached in the finally block
				// below.
				if (!validaCertServidor)
					ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
				// This assignment overwrites the process-wide protocol setting and is not restored
				// afterwards, so the protocols chosen here stay in force for later requests from
				// the same process.
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
				try
				{
					objWSPortalFacil.Url = endpoint;
					try
					{
						// The generated class takes the header and the payload as two separate
						// string arguments, so neither one is wrapped in an envelope here.
						sXML = objWSPortalFacil.ConsultarNfseServicoPrestado(cabecMsg, msgDados);
					}
					finally
					{
						// Running the removal in finally keeps each += paired with a -=, even when
						// the call throws; otherwise every failed request would leave one more
						// subscription on the shared callback.
						if (!validaCertServidor)
							ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
					}
					// A null or empty reply gets code 5018. sXML is normalized to "" first, so the
					// M5018 message is formatted with an empty string and the parsing helpers
					// below never receive null.
					if (string.IsNullOrEmpty(sXML))
					{
						sXML = "";
						msgResultado = String.Format(M5018, sXML);
						cResultado = 5018;
					}
					else
					{
						// 5000 only says that the service returned something. Any rejection
						// messages inside that reply are left for pegaListaMensagemRetorno_v2 to
						// pull out into listaMensagemRetorno.
						msgResultado = String.Format(M5000);
						cResultado = 5000;
					}
				}
				catch (System.TimeoutException e)
				{
					// Only System.TimeoutException lands here; the configured timeout string and
					// the exception text both go into the M5015 message.
					msgResultado = String.Format(M5015, timeout.ToString(), e.Message);
					cResultado = 5015;
				}
				catch (CryptographicException e)
				{
					msgResultado = String.Format(M5016, e.Message);
					cResultado = 5016;
				}
				catch (Exception e)
				{
					// Any other exception is passed to trataConectividade with an "Erro: " prefix,
					// and that helper chooses both the message and the result code through its out
					// parameter.
					msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
				}
				// These helpers run on every path through the branch, including after an
				// exception, in which case they receive the initial empty sXML and each returns
				// whatever it yields for empty input.
				listaMensagemRetorno = pegaListaMensagemRetorno_v2(sXML);
				listaNFSe = ExtrairNFSe(sXML);
				proximaPagina = pegaProximaPagina(sXML);
				return sXML;
			}
			// The TabMunSEMFAZ branch builds the same payload shape as the branch above but under
			// a different schema namespace, and it calls a different generated class with the same
			// two-argument signature.
			if (TabMunSEMFAZ.IndexOf(cMunicipio) > 0)
			{
				cabecMsg = String.Format("<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.00\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());
				//-- Monta mensagem de Dados
				msgDados = "<ConsultarNfseServicoPrestadoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
				msgDados += "<Prestador>";
				msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
				if (!string.IsNullOrEmpty(IMPrestador))
					msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
				msgDados += "</Prestador>";
				if (!string.IsNullOrEmpty(NumeroNfse))
				{
					msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
				}
				else
				{
					if (!string.IsNullOrEmpty(DataInicialEmissao))
					{
						msgDados += "<PeriodoEmissao>";
						msgDados += "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
						msgDados += "</PeriodoEmissao>";
					}
					else if (!string.IsNullOrEmpty(DataInicialCompetencia))
					{
						msgDados += "<PeriodoCompetencia>";
						msgDados += "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
						msgDados += "</PeriodoCompetencia>";
					}
					if (!string.IsNullOrEmpty(CPFTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					else if (!string.IsNullOrEmpty(CNPJTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					if (!string.IsNullOrEmpty(CPFIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}
					else if (!string.IsNullOrEmpty(CNPJIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}
				}
				msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
				msgDados += "</ConsultarNfseServicoPrestadoEnvio>";
				// The WSPortoVelho class is created only after the payload is complete; proxy,
				// timeout, protocol and callback handling then match the TabMunPortalFacil branch.
				WSPortoVelho.NfseWSService objWSPortoVelho = new WSPortoVelho.NfseWSService();
				// ------------- Proxy -------------
				if (!string.IsNullOrEmpty(proxy))
				{
					WebProxy oWebProxy = new WebProxy(proxy, true);
					if (!string.IsNullOrEmpty(usuario))
					{
						oWebProxy.Credentials = new NetworkCredential(usuario, senha);
					}
					objWSPortoVelho.Proxy = oWebProxy;
				}
				objWSPortoVelho.Timeout = Int32.Parse(timeout);
				if (!validaCertServidor)				
					ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
				try
				{
					objWSPortoVelho.Url = endpoint;
					try
					{
						// The reply is read straight from the generated class's return value, so
						// SoapMsgTx and SoapMsgRx stay empty for this municipality.
						sXML = objWSPortoVelho.ConsultarNfseServicoPrestado(cabecMsg, msgDados);
					}
					finally
					{
						if (!validaCertServidor)
							ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
					}
					if (string.IsNullOrEmpty(sXML))
					{
						sXML = "";
						msgResultado = String.Format(M5018, sXML);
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
					msgResultado = String.Format(M5015, timeout.ToString(), e.Message);
					cResultado = 5015;
				}
				catch (CryptographicException e)
				{
					msgResultado = String.Format(M5016, e.Message);
					cResultado = 5016;
				}
				catch (Exception e)
				{
					msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
				}
				listaMensagemRetorno = pegaListaMensagemRetorno_v2(sXML);
				listaNFSe = ExtrairNFSe(sXML);
				proximaPagina = pegaProximaPagina(sXML);
				return sXML;
			}
			// The TabMunFiorilli branch authenticates with a user name and password carried in
			// nomeCertificado instead of a certificate, which is why it runs before the
			// certificate lookup.
			if (TabMunFiorilli.IndexOf(cMunicipio) > 0)
			{
				string Username = "", Password = "";
				// An empty nomeCertificado leaves no credentials to extract, so the method stops
				// with 5406 and an empty detail.
				if (string.IsNullOrEmpty(nomeCertificado))
				{
					msgResultado = String.Format(M5406, "");
					cResultado = 5406;
					return "";
				}
				nomeCertificado = nomeCertificado.Trim();
				string SoapEnv, cabStr, msgStr;
				// The expected form is "CNPJ|user|password". For "CNPJ|abc|xyz", Split gives
				// ["CNPJ","abc","xyz"], so Username is "abc" and Password is "xyz".
				if (nomeCertificado.StartsWith("CNPJ|"))
				{
					try
					{
						string[] aResult = nomeCertificado.Split('|');
						// Fewer than three parts, such as "CNPJ|abc", stop with 5407. Extra parts
						// are ignored: "CNPJ|a|b|c" still uses "a" and "b".
						if (aResult.Length < 3)
						{
							msgResultado = String.Format(M5407, nomeCertificado);
							cResultado = 5407;
							return "";
						}
						Username = aResult[1].Trim();
						Password = aResult[2].Trim();
					}
					catch (Exception e)
					{
						msgResultado = String.Format(M5406, "[NomeCertificado=" + nomeCertificado + "]" + "[Erro=" + e.Message + "]");
						cResultado = 5406;
						return "";
					}
				}
				else
				{
					// Any other prefix, including a plain certificate name, is rejected with 5410
					// for this municipality group.
					msgResultado = String.Format(M5410, nomeCertificado);
					cResultado = 5410;
					return "";
				}
				cabecMsg = String.Format("<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());
				// cabStr stays empty in this branch, so the SOAP Header element is sent with no
				// content.
				SoapEnv = "";
				cabStr = "";
				msgStr = "";
				//-- Monta mensagem de Dados
				msgDados = "<ConsultarNfseServicoPrestadoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
				msgDados += "<Prestador>";
				msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
				if (!string.IsNullOrEmpty(IMPrestador))
					msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
				msgDados += "</Prestador>";
				if (!string.IsNullOrEmpty(NumeroNfse))
				{
					msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
				}
				else
				{
					if (!string.IsNullOrEmpty(DataInicialEmissao))
					{
						msgDados += "<PeriodoEmissao>";
						msgDados += "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
						msgDados += "</PeriodoEmissao>";
					}
					else if (!string.IsNullOrEmpty(DataInicialCompetencia))
					{
						msgDados += "<PeriodoCompetencia>";
						msgDados += "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
						msgDados += "</PeriodoCompetencia>";
					}
					if (!string.IsNullOrEmpty(CPFTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					else if (!string.IsNullOrEmpty(CNPJTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					if (!string.IsNullOrEmpty(CPFIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}
					else if (!string.IsNullOrEmpty(CNPJIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}

				}
				msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
				msgDados += "</ConsultarNfseServicoPrestadoEnvio>";
				// The envelope is a format template with {0} for the header content and {1} for
				// the body; String.Format fills both on the SoapMsgTx line.
				SoapEnv = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
				SoapEnv += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ws=\"http://ws.issweb.fiorilli.com.br/\"  xmlns:xd=\"http://www.w3.org/2000/09/xmldsig#\">";
				SoapEnv += "<soapenv:Header>{0}</soapenv:Header>";
				SoapEnv += "<soapenv:Body>{1}</soapenv:Body></soapenv:Envelope>";
				// The body wraps the payload, after eliminaDecXML, together with username and
				// password elements inside a single consultarNfseServicoPrestado operation
				// element.
				msgStr = String.Format("<ws:consultarNfseServicoPrestado>{0}<username>{1}</username><password>{2}</password></ws:consultarNfseServicoPrestado>", eliminaDecXML(msgDados), Username, Password);
				SoapMsgTx = String.Format(SoapEnv, cabStr, msgStr);
				try
				{
					// chamaWSHTTP2 sets cResultado and msgResultado through its out parameters.
					// Code 5020 is used only when the helper throws, and SoapMsgRx then stays "".
					SoapMsgRx = chamaWSHTTP2(timeout, SoapMsgTx, endpoint, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
				}
				catch (Exception e)
				{
					msgResultado = String.Format(M5020, e.Message);
					cResultado = 5020;
				}
				// The reply is cut down to the ConsultarNfseServicoPrestadoResposta content with
				// extraiRespostaTXT2, and that extracted text is what gets parsed and returned.
				sXML = extraiRespostaTXT2(SoapMsgRx, "ConsultarNfseServicoPrestadoResposta");
				listaMensagemRetorno = pegaListaMensagemRetorno_v2(sXML);
				listaNFSe = ExtrairNFSe(sXML);
				proximaPagina = pegaProximaPagina(sXML);
				return sXML;
			}
			// The TabMunSAATRI branch also reads credentials from nomeCertificado, but it expects
			// the prefix "CPF|", for example "CPF|abc|xyz", giving Username "abc".
			if (TabMunSAATRI.IndexOf(cMunicipio) > 0)
			{
				string Username = "", Password = "";
				if (string.IsNullOrEmpty(nomeCertificado))
				{
					msgResultado = String.Format(M5406, "");
					cResultado = 5406;
					return "";
				}
				nomeCertificado = nomeCertificado.Trim();
				string SoapEnv, cabStr, msgStr;
				if (nomeCertificado.StartsWith("CPF|"))
				{
					try
					{
						string[] aResult = nomeCertificado.Split('|');
						if (aResult.Length < 3)
						{
							msgResultado = String.Format(M5407, nomeCertificado);
							cResultado = 5407;
							return "";
						}
						Username = aResult[1].Trim();
						Password = aResult[2].Trim();
					}
					catch (Exception e)
					{
						msgResultado = String.Format(M5406, "[NomeCertificado=" + nomeCertificado + "]" + "[Erro=" + e.Message + "]");
						cResultado = 5406;
						return "";
					}
				}
				else
				{
					// A prefix other than "CPF|" stops with 5409, a different code from the one
					// the TabMunFiorilli branch uses for the same mistake.
					msgResultado = String.Format(M5409, nomeCertificado);
					cResultado = 5409;
					return "";
				}
				cabecMsg = String.Format("<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>{0}</versaoDados></cabecalho>", versao.Trim());
				SoapEnv = "";
				cabStr = "";
				msgStr = "";
				//-- Monta mensagem de Dados
				msgDados = "<ConsultarNfseServicoPrestadoEnvio  xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
				msgDados += "<Prestador>";
				msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
				if (!string.IsNullOrEmpty(IMPrestador))
					msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
				msgDados += "</Prestador>";
				if (!string.IsNullOrEmpty(NumeroNfse))
				{
					msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
				}
				else
				{
					if (!string.IsNullOrEmpty(DataInicialEmissao))
					{
						msgDados += "<PeriodoEmissao>";
						msgDados += "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
						msgDados += "</PeriodoEmissao>";
					}
					else if (!string.IsNullOrEmpty(DataInicialCompetencia))
					{
						msgDados += "<PeriodoCompetencia>";
						msgDados += "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
						msgDados += "</PeriodoCompetencia>";
					}
					if (!string.IsNullOrEmpty(CPFTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					else if (!string.IsNullOrEmpty(CNPJTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					if (!string.IsNullOrEmpty(CPFIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}
					else if (!string.IsNullOrEmpty(CNPJIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}

				}
				msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
				msgDados += "</ConsultarNfseServicoPrestadoEnvio>";

				SoapEnv = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
				SoapEnv += "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
				SoapEnv += "<s:Header>{0}</s:Header>";
				SoapEnv += "<s:Body>{1}</s:Body></s:Envelope>";

				// The credentials travel in a WS-Security UsernameToken header with a plain-text
				// password type, and mustUnderstand="1" requires the server to process that
				// header.
				cabStr = "<wsse:Security s:mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\" xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\">";
				cabStr += "<wsse:UsernameToken wsu:Id=\"UsernameToken-18\">";
				cabStr += "<wsse:Username>" + Username.Trim() + "</wsse:Username>";
				cabStr += "<wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">" + Password.Trim() + "</wsse:Password>";
				cabStr += "</wsse:UsernameToken></wsse:Security>";
				// Header and payload are sent as CDATA text inside nfseCabecMsg and nfseDadosMsg.
				// The xmlns="" on those two elements clears the default namespace, so they are not
				// placed in the namespace of the request element.
				msgStr = "<nfse:ConsultarNfseServicoPrestadoRequest xmlns=\"http://nfse.abrasf.org.br\">";
				msgStr += "<nfseCabecMsg xmlns=\"\"><![CDATA[" + cabecMsg + "]]></nfseCabecMsg>";
				msgStr += "<nfseDadosMsg xmlns=\"\"><![CDATA[" + msgDados + "]]></nfseDadosMsg>";
				msgStr += "</nfse:ConsultarNfseServicoPrestadoRequest>";
				SoapMsgTx = String.Format(SoapEnv, cabStr, msgStr);
				try
				{
					SoapMsgRx = chamaWSHTTP2(timeout, SoapMsgTx, endpoint, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
				}
				catch (Exception e)
				{
					msgResultado = String.Format(M5020, e.Message);
					cResultado = 5020;
				}
				// Every ` xmlns=""` attribute is removed from the reply before the outputXML
				// content is extracted, so the text passed on to the parsers carries no empty
				// namespace declarations.
				SoapMsgRx2 = SoapMsgRx.Replace(" xmlns=\"\"", "");
				SoapMsgRx2 = extraiRespostaTXT(SoapMsgRx2, "outputXML");
				listaMensagemRetorno = pegaListaMensagemRetorno_v2(SoapMsgRx2);
				listaNFSe = ExtrairNFSe(SoapMsgRx2);
				proximaPagina = pegaProximaPagina(SoapMsgRx2);
				return SoapMsgRx2;
			}
			// The TabMunSuperNova branch expects nomeCertificado in the form "SENHA|first|second",
			// and the two values are later written into the Prestador block instead of being sent
			// as transport credentials.
			if (TabMunSuperNova.IndexOf(cMunicipio) > 0)
			{
				string Username = "", Password = "";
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
						string[] aResult = nomeCertificado.Split('|');
						if (aResult.Length < 3)
						{
							msgResultado = String.Format(M5407, nomeCertificado);
							cResultado = 5407;
							return "";
						}
						Username = aResult[1].Trim();
						Password = aResult[2].Trim();
					}
					catch (Exception e)
					{
						msgResultado = String.Format(M5406, "[NomeCertificado=" + nomeCertificado + "]" + "[Erro=" + e.Message + "]");
						cResultado = 5406;
						return "";
					}
				}
				else
				{
					// A missing "SENHA|" prefix stops with 5412.
					msgResultado = String.Format(M5412, nomeCertificado);
					cResultado = 5412;
					return "";
				}
				// This service takes only the payload, so the header is blanked, and the payload
				// itself starts with an XML declaration.
				cabecMsg = "";
				//-- Monta mensagem de Dados
				msgDados = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
				msgDados += "<ConsultarNfseServicoPrestadoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
				msgDados += "<Prestador>";
				msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
				if (!string.IsNullOrEmpty(IMPrestador))
					msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
				// The second part of nomeCertificado becomes Senha and the third becomes
				// FraseSecreta. For "SENHA|abc|xyz", that gives
				// <Senha>abc</Senha><FraseSecreta>xyz</FraseSecreta>.
				msgDados += "<Senha>" + Username + "</Senha>";
				msgDados += "<FraseSecreta>" + Password + "</FraseSecreta>";
				msgDados += "</Prestador>";
				if (!string.IsNullOrEmpty(NumeroNfse))
				{
					msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
				}
				else
				{
					if (!string.IsNullOrEmpty(DataInicialEmissao))
					{
						msgDados += "<PeriodoEmissao>";
						msgDados += "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
						msgDados += "</PeriodoEmissao>";
					}
					else if (!string.IsNullOrEmpty(DataInicialCompetencia))
					{
						msgDados += "<PeriodoCompetencia>";
						msgDados += "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
						msgDados += "</PeriodoCompetencia>";
					}
					if (!string.IsNullOrEmpty(CPFTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					else if (!string.IsNullOrEmpty(CNPJTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					if (!string.IsNullOrEmpty(CPFIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}
					else if (!string.IsNullOrEmpty(CNPJIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}

				}
				msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
				msgDados += "</ConsultarNfseServicoPrestadoEnvio>";
				NFSe_Util.WSSuperNova.IuWebServiceIssDigitalservice objWSSuperNova = new NFSe_Util.WSSuperNova.IuWebServiceIssDigitalservice();
				// Here the URL is set before the proxy and timeout, unlike the first two branches;
				// it is still set before the call, which is all that matters for the request.
				objWSSuperNova.Url = endpoint;

				// ------------- Proxy -------------
				if (!string.IsNullOrEmpty(proxy))
				{
					WebProxy oWebProxy = new WebProxy(proxy, true);
					if (!string.IsNullOrEmpty(usuario))
					{
						oWebProxy.Credentials = new NetworkCredential(usuario, senha);
					}
					objWSSuperNova.Proxy = oWebProxy;
				}
				objWSSuperNova.Timeout = Int32.Parse(timeout);
				if (!validaCertServidor)
					ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
				try
				{ 
					try
					{
						sXML = objWSSuperNova.ConsultarNfseServicoPrestado(msgDados);
					}
					finally
					{
						if (!validaCertServidor)
							ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
					}
					if (string.IsNullOrEmpty(sXML))
					{
						sXML = "";
						msgResultado = String.Format(M5018, sXML);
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
					msgResultado = String.Format(M5015, timeout.ToString(), e.Message);
					cResultado = 5015;
				}
				catch (CryptographicException e)
				{
					msgResultado = String.Format(M5016, e.Message);
					cResultado = 5016;
				}
				catch (Exception e)
				{
					msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
				}
				listaMensagemRetorno = pegaListaMensagemRetorno_v2(sXML);
				listaNFSe = ExtrairNFSe(sXML);
				proximaPagina = pegaProximaPagina(sXML);
				return sXML;
			}
			// TabMunAgili municipalities get the same 5602 result as a municipality that no branch
			// handles, and nothing is sent.
			if (TabMunAgili.IndexOf(cMunicipio) > 0)
			{
				msgResultado = String.Format(M5602, cMunicipio);
				cResultado = 5602;
				return "";
			}
			// Every branch below this point can use digCert. It starts as an empty certificate
			// object and stays that way when the caller passes the "[SEM_CERTIFICADO]" marker.
			digCert = new X509Certificate2();
			if (nomeCertificado != "[SEM_CERTIFICADO]")
			{
				// buscaCertNome may change both the name and the certificate through ref. Results
				// of 0 or 1 continue, and anything above 1 aborts with the message that
				// buscaCertNome set.
				cResultado = buscaCertNome(ref nomeCertificado, out msgResultado, ref digCert);
				if (cResultado > 1)
				{
					return "";
				}
			}
			// The TabMunCoplan header has no namespace, and the payload is sent as escaped text
			// inside the SOAP body rather than as CDATA.
			if (TabMunCoplan.IndexOf(cMunicipio) > 0)
			{
				cabecMsg = "<cabecalho versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";
				msgDados = "<ConsultarNfseServicoPrestadoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
				msgDados += "<Prestador>";
				msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
				if (!string.IsNullOrEmpty(IMPrestador))
					msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
				msgDados += "</Prestador>";
				if (!string.IsNullOrEmpty(NumeroNfse))
				{
					msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
				}
				else
				{
					if (!string.IsNullOrEmpty(DataInicialEmissao))
					{
						msgDados += "<PeriodoEmissao>";
						msgDados += "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
						msgDados += "</PeriodoEmissao>";
					}
					else if (!string.IsNullOrEmpty(DataInicialCompetencia))
					{
						msgDados += "<PeriodoCompetencia>";
						msgDados += "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
						msgDados += "</PeriodoCompetencia>";
					}
					if (!string.IsNullOrEmpty(CPFTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					else if (!string.IsNullOrEmpty(CNPJTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					if (!string.IsNullOrEmpty(CPFIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}
					else if (!string.IsNullOrEmpty(CNPJIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}

				}
				msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
				msgDados += "</ConsultarNfseServicoPrestadoEnvio>";

				// trataEscape is applied to both strings before they go into the template, so
				// their markup travels as element text and not as child elements.
				string SoapEnv2 = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\"><soapenv:Header/><soapenv:Body><nfse:ConsultarNfseServicoPrestadoRequest><nfseCabecMsg>{0}</nfseCabecMsg><nfseDadosMsg>{1}</nfseDadosMsg></nfse:ConsultarNfseServicoPrestadoRequest></soapenv:Body></soapenv:Envelope>";
				SoapMsgTx = String.Format(SoapEnv2, trataEscape(cabecMsg), trataEscape(msgDados));

				try
				{
					SoapMsgRx = chamaWSHTTP2(timeout, SoapMsgTx, endpoint, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
				}
				catch (Exception e)
				{
					msgResultado = String.Format(M5020, e.Message);
					cResultado = 5020;
				}
				// The useful reply sits in the outputXML element; extraiRespostaTXT takes it from
				// the raw SOAP response, and the helpers and the return value work on that
				// extract.
				sXML = extraiRespostaTXT(SoapMsgRx, "outputXML");
				listaMensagemRetorno = pegaListaMensagemRetorno_v2(sXML);
				listaNFSe = ExtrairNFSe(sXML);
				proximaPagina = pegaProximaPagina(sXML);
				return sXML;
			}
			else if (TabMunfintelISS.IndexOf(cMunicipio) > 0)
			{
				// The TabMunfintelISS branch uses a payload namespace of its own and sends header
				// and payload as escaped text in cabecalho and xml elements.
				cabecMsg = "<cabecalho versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";

				//-- Monta mensagem de Dados
				msgDados = "<ConsultarNfseServicoPrestadoEnvio xmlns=\"http://iss.pontagrossa.pr.gov.br/Arquivos/nfse.xsd\">";
				msgDados += "<Prestador>";
				msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
				if (!string.IsNullOrEmpty(IMPrestador))
					msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
				msgDados += "</Prestador>";
				if (!string.IsNullOrEmpty(NumeroNfse))
				{
					msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
				}
				else
				{
					if (!string.IsNullOrEmpty(DataInicialEmissao))
					{
						msgDados += "<PeriodoEmissao>";
						msgDados += "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
						msgDados += "</PeriodoEmissao>";
					}
					else if (!string.IsNullOrEmpty(DataInicialCompetencia))
					{
						msgDados += "<PeriodoCompetencia>";
						msgDados += "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
						msgDados += "</PeriodoCompetencia>";
					}
					if (!string.IsNullOrEmpty(CPFTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					else if (!string.IsNullOrEmpty(CNPJTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					if (!string.IsNullOrEmpty(CPFIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}
					else if (!string.IsNullOrEmpty(CNPJIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}

				}
				msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
				msgDados += "</ConsultarNfseServicoPrestadoEnvio>";

				// This envelope uses the SOAP 1.2 namespace, which is why the call below goes
				// through chamaWSSOAP12 instead of chamaWSHTTP2.
				string SoapEnv2 = "<soapenv:Envelope xmlns:soapenv=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:iss=\"https://iss.pontagrossa.pr.gov.br\"><soapenv:Header/><soapenv:Body><iss:ConsultarNfseServicoPrestado><iss:cabecalho>{0}</iss:cabecalho><iss:xml>{1}</iss:xml></iss:ConsultarNfseServicoPrestado></soapenv:Body></soapenv:Envelope>";
				SoapMsgTx = String.Format(SoapEnv2, trataEscape(cabecMsg), trataEscape(msgDados));
				try
				{
					// This helper receives the loaded certificate along with the proxy settings
					// and reports its outcome through cResultado and msgResultado.
					SoapMsgRx = chamaWSSOAP12(timeout, SoapMsgTx, endpoint, soapAction, digCert, proxy, usuario, senha, out cResultado, out msgResultado);
				}
				catch (Exception e)
				{
					msgResultado = String.Format(M5020, e.Message);
					cResultado = 5020;
				}
				// Here the reply content is taken from ConsultarNfseServicoPrestadoResult instead
				// of outputXML.
				sXML = extraiRespostaTXT(SoapMsgRx, "ConsultarNfseServicoPrestadoResult");
				listaMensagemRetorno = pegaListaMensagemRetorno_v2(sXML);
				listaNFSe = ExtrairNFSe(sXML);
				proximaPagina = pegaProximaPagina(sXML);
				return sXML;
			}
			else if (TabMunLINK3.IndexOf(cMunicipio) > 0)
			{
				//-- Monta mensagem de Dados
				msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarNfseServicoPrestadoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
				// The TabMunLINK3 branch builds no header; its payload starts with an XML
				// declaration and is the only argument sent.
				msgDados += "<Prestador>";
				msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
				if (!string.IsNullOrEmpty(IMPrestador))
					msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
				msgDados += "</Prestador>";
				if (!string.IsNullOrEmpty(NumeroNfse))
				{
					msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
				}
				else
				{
					if (!string.IsNullOrEmpty(DataInicialEmissao))
					{
						msgDados += "<PeriodoEmissao>";
						msgDados += "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
						msgDados += "</PeriodoEmissao>";
					}
					else if (!string.IsNullOrEmpty(DataInicialCompetencia))
					{
						msgDados += "<PeriodoCompetencia>";
						msgDados += "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
						msgDados += "</PeriodoCompetencia>";
					}
					if (!string.IsNullOrEmpty(CPFTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					else if (!string.IsNullOrEmpty(CNPJTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					if (!string.IsNullOrEmpty(CPFIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}
					else if (!string.IsNullOrEmpty(CNPJIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}

				}
				msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
				msgDados += "</ConsultarNfseServicoPrestadoEnvio>";

				// The whole payload, declaration included, goes inside CDATA in arg0, so it needs
				// no escaping.
				string SoapEnv2 = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:impl=\"http://impl.nfse.services.l3grp.link3.com.br/\"><soapenv:Header/><soapenv:Body><impl:consultarNfseServicoPrestado><arg0><![CDATA[{0}]]></arg0></impl:consultarNfseServicoPrestado></soapenv:Body></soapenv:Envelope>";
				SoapMsgTx = String.Format(SoapEnv2, msgDados);
				try
				{
					SoapMsgRx = chamaWSHTTP2(timeout, SoapMsgTx, endpoint, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
				}
				catch (Exception e)
				{
					msgResultado = String.Format(M5020, e.Message);
					cResultado = 5020;
				}
				// This service returns its content in a return element, and that content is what
				// the method returns.
				sXML = extraiRespostaTXT(SoapMsgRx, "return");
				listaMensagemRetorno = pegaListaMensagemRetorno_v2(sXML);
				listaNFSe = ExtrairNFSe(sXML);
				proximaPagina = pegaProximaPagina(sXML);
				return sXML;

			}
			if (TabMunDigiFred.IndexOf(cMunicipio) > 0)
			{
				// The header keeps its own XML declaration; since it is wrapped in CDATA, the
				// declaration travels as text and does not clash with the envelope.
				cabecMsg = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.00\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";
				string SoapEnv = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
				SoapEnv += "<soapenv:Header/>";
				SoapEnv += "<soapenv:Body>";
				SoapEnv += "<nfse:ConsultarNfseServicoPrestadoRequest>";
				SoapEnv += "<nfseCabecMsg><![CDATA[{0}]]></nfseCabecMsg>";
				SoapEnv += "<nfseDadosMsg><![CDATA[{1}]]></nfseDadosMsg>";
				SoapEnv += "</nfse:ConsultarNfseServicoPrestadoRequest>";
				SoapEnv += "</soapenv:Body>";
				SoapEnv += "</soapenv:Envelope>";
				//-- Monta mensagem de Dados
				msgDados = "<ConsultarNfseServicoPrestadoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
				msgDados += "<Prestador>";
				msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
				if (!string.IsNullOrEmpty(IMPrestador))
					msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
				msgDados += "</Prestador>";
				if (!string.IsNullOrEmpty(NumeroNfse))
				{
					msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
				}
				else
				{
					if (!string.IsNullOrEmpty(DataInicialEmissao))
					{
						msgDados += "<PeriodoEmissao>";
						msgDados += "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
						msgDados += "</PeriodoEmissao>";
					}
					else if (!string.IsNullOrEmpty(DataInicialCompetencia))
					{
						msgDados += "<PeriodoCompetencia>";
						msgDados += "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
						msgDados += "</PeriodoCompetencia>";
					}
					if (!string.IsNullOrEmpty(CPFTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					else if (!string.IsNullOrEmpty(CNPJTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					if (!string.IsNullOrEmpty(CPFIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}
					else if (!string.IsNullOrEmpty(CNPJIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}

				}
				msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
				msgDados += "</ConsultarNfseServicoPrestadoEnvio>";
				// The template contains only the {0} and {1} placeholders, so String.Format
				// inserts the header and payload verbatim into the CDATA sections.
				SoapMsgTx = String.Format(SoapEnv, cabecMsg, msgDados);
				try
				{
					SoapMsgRx = chamaWSHTTP2(timeout, SoapMsgTx, endpoint, soapAction, proxy, usuario, senha, out cResultado, out msgResultado);
				}
				catch (Exception e)
				{
					msgResultado = String.Format(M5020, e.Message);
					cResultado = 5020;
				}
				sXML = extraiRespostaTXT(SoapMsgRx, "outputXML");
				listaMensagemRetorno = pegaListaMensagemRetorno_v2(sXML);
				listaNFSe = ExtrairNFSe(sXML);
				proximaPagina = pegaProximaPagina(sXML);

				return sXML;
			}
			//ISSe
			if (TabMunISSe.IndexOf(cMunicipio) > 0)
			{
				// The TabMunISSe branch sends only the payload; no header string is built.
				msgDados = "<ConsultarNfseServicoPrestadoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
				msgDados += "<Prestador>";
				msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
				if (!string.IsNullOrEmpty(IMPrestador))
					msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
				msgDados += "</Prestador>";
				if (!string.IsNullOrEmpty(NumeroNfse))
				{
					msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
				}
				else
				{
					if (!string.IsNullOrEmpty(DataInicialEmissao))
					{
						msgDados += "<PeriodoEmissao>";
						msgDados += "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
						msgDados += "</PeriodoEmissao>";
					}
					else if (!string.IsNullOrEmpty(DataInicialCompetencia))
					{
						msgDados += "<PeriodoCompetencia>";
						msgDados += "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
						msgDados += "</PeriodoCompetencia>";
					}
					if (!string.IsNullOrEmpty(CPFTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					else if (!string.IsNullOrEmpty(CNPJTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					if (!string.IsNullOrEmpty(CPFIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}
					else if (!string.IsNullOrEmpty(CNPJIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}

				}
				msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
				msgDados += "</ConsultarNfseServicoPrestadoEnvio>";
				// Only tipoAmbiente 1 uses the WSMaringa class. Every other value, including 0 or
				// 2, goes to WSMaringaTeste. Both receive the endpoint from SelURL_v2 and the
				// loaded certificate.
				if (tipoAmbiente == 1)
				{
					WSMaringa.NfseServicesService objWSMaringa = new WSMaringa.NfseServicesService();
					objWSMaringa.Url = endpoint;
					objWSMaringa.ClientCertificates.Add(digCert);
					// ------------- Proxy -------------
					if (!string.IsNullOrEmpty(proxy))
					{
						WebProxy oWebProxy = new WebProxy(proxy, true);
						if (!string.IsNullOrEmpty(usuario))
						{
							oWebProxy.Credentials = new NetworkCredential(usuario, senha);
						}
						objWSMaringa.Proxy = oWebProxy;
					}
					objWSMaringa.Timeout = Int32.Parse(timeout);
					if (!validaCertServidor)
						ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
					// These two branches set the process-wide protocol to TLS 1.2 alone and turn
					// Expect100Continue on; neither setting is restored, so both carry over to
					// later requests.
					ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
					ServicePointManager.Expect100Continue = true;
					try
					{
						try
						{
							// This generated class takes only the payload string, matching the
							// absence of a header in this branch.
							sXML = objWSMaringa.ConsultarNfseServicoPrestado(msgDados);
						}
						finally
						{
							if (!validaCertServidor)
								ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
						}
						if (string.IsNullOrEmpty(sXML))
						{
							sXML = "";
							msgResultado = String.Format(M5018, sXML);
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
						msgResultado = String.Format(M5015, timeout.ToString(), e.Message);
						cResultado = 5015;
					}
					catch (CryptographicException e)
					{
						msgResultado = String.Format(M5016, e.Message);
						cResultado = 5016;
					}
					catch (Exception e)
					{
						msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
					}
				}
				else
				{
					// The test-environment class gets the same configuration, protocol settings
					// and error mapping as the production one, so a change to either path should
					// be mirrored in the other.
					WSMaringaTeste.NfseServicesService objWSMaringaTeste = new WSMaringaTeste.NfseServicesService();
					objWSMaringaTeste.Url = endpoint;
					objWSMaringaTeste.ClientCertificates.Add(digCert);
					// ------------- Proxy -------------
					if (!string.IsNullOrEmpty(proxy))
					{
						WebProxy oWebProxy = new WebProxy(proxy, true);
						if (!string.IsNullOrEmpty(usuario))
						{
							oWebProxy.Credentials = new NetworkCredential(usuario, senha);
						}
						objWSMaringaTeste.Proxy = oWebProxy;
					}
					objWSMaringaTeste.Timeout = Int32.Parse(timeout);
					if (!validaCertServidor)
						ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
					ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
					ServicePointManager.Expect100Continue = true;
					try
					{
						try
						{
							sXML = objWSMaringaTeste.ConsultarNfseServicoPrestado(msgDados);
						}
						finally
						{
							if (!validaCertServidor)
								ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
						}
						if (string.IsNullOrEmpty(sXML))
						{
							sXML = "";
							msgResultado = String.Format(M5018, sXML);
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
						msgResultado = String.Format(M5015, timeout.ToString(), e.Message);
						cResultado = 5015;
					}
					catch (CryptographicException e)
					{
						msgResultado = String.Format(M5016, e.Message);
						cResultado = 5016;
					}
					catch (Exception e)
					{
						msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
					}
				}
				listaMensagemRetorno = pegaListaMensagemRetorno_v2(sXML);
				listaNFSe = ExtrairNFSe(sXML);
				proximaPagina = pegaProximaPagina(sXML);
				return sXML;
			}
			// ================== GOVDIGITAL    WS/GOVDIGITAL/BRASILIA.DF ==============================
			if (TabGovDigital.IndexOf(cMunicipio) > 0)
			{
				//-- Monta mensagem de Dados
				msgDados = "<ConsultarNfseServicoPrestadoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
				// The TabGovDigital branch builds the standard payload, then attaches the
				// certificate to the generated class before setting its URL.
				msgDados += "<Prestador>";
				msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
				if (!string.IsNullOrEmpty(IMPrestador))
					msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
				msgDados += "</Prestador>";
				if (!string.IsNullOrEmpty(NumeroNfse))
				{
					msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
				}
				else
				{
					if (!string.IsNullOrEmpty(DataInicialEmissao))
					{
						msgDados += "<PeriodoEmissao>";
						msgDados += "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
						msgDados += "</PeriodoEmissao>";
					}
					else if (!string.IsNullOrEmpty(DataInicialCompetencia))
					{
						msgDados += "<PeriodoCompetencia>";
						msgDados += "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
						msgDados += "</PeriodoCompetencia>";
					}
					if (!string.IsNullOrEmpty(CPFTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					else if (!string.IsNullOrEmpty(CNPJTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					if (!string.IsNullOrEmpty(CPFIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}
					else if (!string.IsNullOrEmpty(CNPJIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}

				}
				msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
				msgDados += "</ConsultarNfseServicoPrestadoEnvio>";
				WSGovDigital.NfseServiceImplPocosService objWSGovDigital = new NFSe_Util.WSGovDigital.NfseServiceImplPocosService();
				objWSGovDigital.ClientCertificates.Add(digCert);
				objWSGovDigital.Url = endpoint;
				// ------------- Proxy -------------
				if (!string.IsNullOrEmpty(proxy))
				{
					WebProxy oWebProxy = new WebProxy(proxy, true);
					if (!string.IsNullOrEmpty(usuario))
					{
						oWebProxy.Credentials = new NetworkCredential(usuario, senha);
					}
					objWSGovDigital.Proxy = oWebProxy;
				}
				objWSGovDigital.Timeout = Int32.Parse(timeout);
				if (!validaCertServidor)
					ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
				try
				{
					// The header is built inside the try, after the callback is attached, and it
					// uses a fixed version attribute while versaoDados comes from versao.
					cabecMsg = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.01\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";
					try
					{
						sXML = objWSGovDigital.ConsultarNfseServicoPrestado(cabecMsg, msgDados);
					}
					finally
					{
						if (!validaCertServidor)
							ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
					}
					if (string.IsNullOrEmpty(sXML))
					{
						sXML = "";
						msgResultado = String.Format(M5018, sXML);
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
					msgResultado = String.Format(M5015, timeout.ToString(), e.Message);
					cResultado = 5015;
				}
				catch (CryptographicException e)
				{
					msgResultado = String.Format(M5016, e.Message);
					cResultado = 5016;
				}
				catch (Exception e)
				{
					msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
				}
				listaMensagemRetorno = pegaListaMensagemRetorno_v2(sXML);
				listaNFSe = ExtrairNFSe(sXML);
				proximaPagina = pegaProximaPagina(sXML);
				return sXML;
			}
			// The TabMunTECNOS header has both the version attribute and versaoDados fixed, so the
			// versao argument has no effect on it.
			if (TabMunTECNOS.IndexOf(cMunicipio) > 0)
			{
				cabecMsg = "<?xml version=\"1.0\" encoding=\"utf-8\"?><cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" versao=\"2.01\" xmlns=\"http://www.nfse-tecnos.com.br/nfse.xsd\"><versaoDados>2.01</versaoDados></cabecalho>";
				//-- Monta mensagem de Dados
				msgDados = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
				msgDados += "<ConsultarNfseServicoPrestadoEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.nfse-tecnos.com.br/nfse.xsd\">";
				msgDados += "<Prestador>";
				msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
				if (!string.IsNullOrEmpty(IMPrestador))
					msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
				msgDados += "</Prestador>";
				if (!string.IsNullOrEmpty(NumeroNfse))
				{
					msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
				}
				else
				{
					if (!string.IsNullOrEmpty(DataInicialEmissao))
					{
						msgDados += "<PeriodoEmissao>";
						msgDados += "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
						msgDados += "</PeriodoEmissao>";
					}
					else if (!string.IsNullOrEmpty(DataInicialCompetencia))
					{
						msgDados += "<PeriodoCompetencia>";
						msgDados += "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
						msgDados += "</PeriodoCompetencia>";
					}
					if (!string.IsNullOrEmpty(CPFTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					else if (!string.IsNullOrEmpty(CNPJTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					if (!string.IsNullOrEmpty(CPFIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}
					else if (!string.IsNullOrEmpty(CNPJIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}

				}
				msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
				msgDados += "</ConsultarNfseServicoPrestadoEnvio>";

				WSTecnosConsultaNfsePrestados.ConsultaNFSeServicosPrestados objWSTecnosConsultaNfsePrestados = new WSTecnosConsultaNfsePrestados.ConsultaNFSeServicosPrestados();
				objWSTecnosConsultaNfsePrestados.Url = endpoint;
				// Only this branch checks for the "[SEM_CERTIFICADO]" marker before attaching the
				// certificate, so without a certificate name the request goes out with no client
				// certificate.
				if (nomeCertificado != "[SEM_CERTIFICADO]")
				{
					objWSTecnosConsultaNfsePrestados.ClientCertificates.Add(digCert);
				}				
				// ------------- Proxy -------------
				if (!string.IsNullOrEmpty(proxy))
				{
					WebProxy oWebProxy = new WebProxy(proxy, true);
					if (!string.IsNullOrEmpty(usuario))
					{
						oWebProxy.Credentials = new NetworkCredential(usuario, senha);
					}
					objWSTecnosConsultaNfsePrestados.Proxy = oWebProxy;
				}
				objWSTecnosConsultaNfsePrestados.Timeout = Int32.Parse(timeout);
				if (!validaCertServidor)
					ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
				try
				{
					try
					{
						// This generated method takes the payload first and the header second, the
						// reverse of the other generated classes; swapping the arguments would
						// send each string in the wrong slot.
						sXML = objWSTecnosConsultaNfsePrestados.mConsultaNFSeServicosPrestados(msgDados, cabecMsg);
					}
					finally
					{
						if (!validaCertServidor)
							ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
					}
					if (string.IsNullOrEmpty(sXML))
					{
						sXML = "";
						msgResultado = String.Format(M5018, sXML);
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
					msgResultado = String.Format(M5015, timeout.ToString(), e.Message);
					cResultado = 5015;
				}
				catch (CryptographicException e)
				{
					msgResultado = String.Format(M5016, e.Message);
					cResultado = 5016;
				}
				catch (Exception e)
				{
					msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
				}
				listaMensagemRetorno = pegaListaMensagemRetorno_v2(sXML);
				listaNFSe = ExtrairNFSe(sXML);
				proximaPagina = pegaProximaPagina(sXML);
				return sXML;
			}
			//================ JPESSOA
			if (TabMunJP.IndexOf(cMunicipio) > 0)
			{
				// The TabMunJP header carries an XML declaration and a fixed version attribute,
				// with versaoDados taken from versao.
				cabecMsg = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";
				msgDados = "<ConsultarNfseServicoPrestadoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
				msgDados += "<Prestador>";
				msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
				if (!string.IsNullOrEmpty(IMPrestador))
					msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
				msgDados += "</Prestador>";
				if (!string.IsNullOrEmpty(NumeroNfse))
				{
					msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
				}
				else
				{
					if (!string.IsNullOrEmpty(DataInicialEmissao))
					{
						msgDados += "<PeriodoEmissao>";
						msgDados += "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
						msgDados += "</PeriodoEmissao>";
					}
					else if (!string.IsNullOrEmpty(DataInicialCompetencia))
					{
						msgDados += "<PeriodoCompetencia>";
						msgDados += "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
						msgDados += "</PeriodoCompetencia>";
					}
					if (!string.IsNullOrEmpty(CPFTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					else if (!string.IsNullOrEmpty(CNPJTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					if (!string.IsNullOrEmpty(CPFIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}
					else if (!string.IsNullOrEmpty(CNPJIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}

				}
				msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
				msgDados += "</ConsultarNfseServicoPrestadoEnvio>";
				WSJPessoa.NfseWSService objWSJPessoa = new NFSe_Util.WSJPessoa.NfseWSService();
				objWSJPessoa.Url = endpoint;
				// The loaded certificate is attached as the client certificate before the proxy
				// and timeout are configured.
				objWSJPessoa.ClientCertificates.Add(digCert);
				// ------------- Proxy -------------
				if (!string.IsNullOrEmpty(proxy))
				{
					WebProxy oWebProxy = new WebProxy(proxy, true);
					if (!string.IsNullOrEmpty(usuario))
					{
						oWebProxy.Credentials = new NetworkCredential(usuario, senha);
					}
					objWSJPessoa.Proxy = oWebProxy;
				}
				objWSJPessoa.Timeout = Int32.Parse(timeout);
				if (!validaCertServidor)
					ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
				try
				{
					try
					{
						sXML = objWSJPessoa.ConsultarNfseServicoPrestado(cabecMsg, msgDados);
					}
					finally
					{
						if (!validaCertServidor)
							ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
					}
					if (string.IsNullOrEmpty(sXML))
					{
						sXML = "";
						msgResultado = String.Format(M5018, sXML);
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
					msgResultado = String.Format(M5015, timeout.ToString(), e.Message);
					cResultado = 5015;
				}
				catch (CryptographicException e)
				{
					msgResultado = String.Format(M5016, e.Message);
					cResultado = 5016;
				}
				catch (Exception e)
				{
					msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
				}
				listaMensagemRetorno = pegaListaMensagemRetorno_v2(sXML);
				listaNFSe = ExtrairNFSe(sXML);
				proximaPagina = pegaProximaPagina(sXML);
				return sXML;
			}
			if (TabMunWebISS_v2.IndexOf(cMunicipio) > 0)
			{
				// The TabMunWebISS_v2 header carries a fixed version attribute and no XML
				// declaration.
				cabecMsg = "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";
				msgDados = "<ConsultarNfseServicoPrestadoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
				msgDados += "<Prestador>";
				msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
				if (!string.IsNullOrEmpty(IMPrestador))
					msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
				msgDados += "</Prestador>";
				if (!string.IsNullOrEmpty(NumeroNfse))
				{
					msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
				}
				else
				{
					if (!string.IsNullOrEmpty(DataInicialEmissao))
					{
						msgDados += "<PeriodoEmissao>";
						msgDados += "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
						msgDados += "</PeriodoEmissao>";
					}
					else if (!string.IsNullOrEmpty(DataInicialCompetencia))
					{
						msgDados += "<PeriodoCompetencia>";
						msgDados += "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
						msgDados += "</PeriodoCompetencia>";
					}
					if (!string.IsNullOrEmpty(CPFTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					else if (!string.IsNullOrEmpty(CNPJTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					if (!string.IsNullOrEmpty(CPFIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}
					else if (!string.IsNullOrEmpty(CNPJIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}

				}
				msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
				msgDados += "</ConsultarNfseServicoPrestadoEnvio>";
				// This envelope is built by concatenation instead of String.Format, so braces in
				// the header or payload cannot disturb it; both strings go into CDATA.
				string SoapEnv = "";
				SoapEnv += "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\">";
				SoapEnv += "<soapenv:Header/>";
				SoapEnv += "<soapenv:Body>";
				SoapEnv += "<nfse:ConsultarNfseServicoPrestadoRequest>";
				SoapEnv += "<nfseCabecMsg><![CDATA[" + cabecMsg + "]]></nfseCabecMsg>";
				SoapEnv += "<nfseDadosMsg><![CDATA[" + msgDados + "]]></nfseDadosMsg>";
				SoapEnv += "</nfse:ConsultarNfseServicoPrestadoRequest>";
				SoapEnv += "</soapenv:Body>";
				SoapEnv += "</soapenv:Envelope>";
				SoapMsgTx = SoapEnv;
				try
				{
					// chamaWSHTTPS2 receives the certificate, and its out parameters set the
					// outcome unless it throws, in which case the code is 5020.
					SoapMsgRx = chamaWSHTTPS2(timeout, SoapMsgTx, endpoint, soapAction, digCert, proxy, usuario, senha, out cResultado, out msgResultado);
				}
				catch (Exception e)
				{
					msgResultado = String.Format(M5020, e.Message);
					cResultado = 5020;
				}
				SoapMsgRx2 = SoapMsgRx.Replace(" xmlns=\"\"", "");
				SoapMsgRx2 = extraiRespostaTXT(SoapMsgRx2, "outputXML");
				listaMensagemRetorno = pegaListaMensagemRetorno_v2(SoapMsgRx2);
				listaNFSe = ExtrairNFSe(SoapMsgRx2);
				proximaPagina = pegaProximaPagina(SoapMsgRx2);

				return SoapMsgRx2;
			}
			if (TabMunAVMB.IndexOf(cMunicipio) > 0)
			{
				// The TabMunAVMB header takes versao for both its attribute and versaoDados, so
				// versao must be non-null here.
				cabecMsg = "<cabecalho versao=\"" + versao.Trim() + "\" xmlns:dsig=\"http://www.w3.org/2000/09/xmldsig#\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";
				msgDados = "<ConsultarNfseServicoPrestadoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
				msgDados += "<Prestador>";
				msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
				if (!string.IsNullOrEmpty(IMPrestador))
				{
					string Token = "";
					string InscrMunic = "";
					// IMPrestador holds the municipal registration and a token together;
					// separaIM_v2 splits them, and both are written only when IMPrestador is
					// non-empty.
					separaIM_v2(IMPrestador, out InscrMunic, out Token);
					msgDados += "<InscricaoMunicipal>" + InscrMunic + "</InscricaoMunicipal>";
					msgDados += "<Token>" + Token + "</Token>";
				}
				msgDados += "</Prestador>";
				if (!string.IsNullOrEmpty(NumeroNfse))
				{
					msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
				}
				else
				{
					if (!string.IsNullOrEmpty(DataInicialEmissao))
					{
						msgDados += "<PeriodoEmissao>";
						msgDados += "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
						msgDados += "</PeriodoEmissao>";
					}
					else if (!string.IsNullOrEmpty(DataInicialCompetencia))
					{
						msgDados += "<PeriodoCompetencia>";
						msgDados += "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
						msgDados += "</PeriodoCompetencia>";
					}
					if (!string.IsNullOrEmpty(CPFTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					else if (!string.IsNullOrEmpty(CNPJTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					if (!string.IsNullOrEmpty(CPFIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}
					else if (!string.IsNullOrEmpty(CNPJIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}

				}
				msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
				msgDados += "</ConsultarNfseServicoPrestadoEnvio>";

				string soap01 = "";
				soap01 = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns=\"http://nfse.abrasf.org.br\">";
				soap01 += "<soapenv:Header/>";
				soap01 += "<soapenv:Body>";
				soap01 += "<ConsultarNfseServicoPrestado>";
				soap01 += "<parameters>";
				// Header and payload are inserted as raw markup, neither escaped nor in CDATA, so
				// they become child elements of nfseCabecMsg and nfseDadosMsg inside parameters.
				soap01 += "<nfseCabecMsg>" + cabecMsg + "</nfseCabecMsg>";
				soap01 += "<nfseDadosMsg>" + msgDados + "</nfseDadosMsg>";
				soap01 += "</parameters>";
				soap01 += "</ConsultarNfseServicoPrestado>";
				soap01 += "</soapenv:Body>";
				soap01 += "</soapenv:Envelope>";
				SoapMsgTx = soap01;
				try
				{
					// chamaWSHTTPS3 carries the certificate for this group; afterwards the reply
					// is cleaned of empty namespace attributes and cut down to outputXML, as in
					// the TabMunWebISS_v2 branch.
					SoapMsgRx = chamaWSHTTPS3(timeout, SoapMsgTx, endpoint, soapAction, digCert, proxy, usuario, senha, out cResultado, out msgResultado);
				}
				catch (Exception e)
				{
					msgResultado = String.Format(M5020, e.Message);
					cResultado = 5020;
				}
				SoapMsgRx2 = SoapMsgRx.Replace(" xmlns=\"\"", "");
				SoapMsgRx2 = extraiRespostaTXT(SoapMsgRx2, "outputXML");
				listaMensagemRetorno = pegaListaMensagemRetorno_v2(SoapMsgRx2);
				listaNFSe = ExtrairNFSe(SoapMsgRx2);
				proximaPagina = pegaProximaPagina(SoapMsgRx2);

				return SoapMsgRx2;
			}
			if (TabMunTiplan_v2.IndexOf(cMunicipio) > 0)
			{
				// The TabMunTiplan_v2 header uses versao for both the attribute and versaoDados,
				// and it starts with an XML declaration.
				cabecMsg = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
						  + "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\""
						  + " versao=\"" + versao.Trim() + "\">"
						  + "<versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";
				//-- Monta mensagem de Dados
				msgDados = "<ConsultarNfseServicoPrestadoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">";
				msgDados += "<Prestador>";
				msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
				if (!string.IsNullOrEmpty(IMPrestador))
					msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
				msgDados += "</Prestador>";
				if (!string.IsNullOrEmpty(NumeroNfse))
				{
					msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
				}
				else
				{
					if (!string.IsNullOrEmpty(DataInicialEmissao))
					{
						msgDados += "<PeriodoEmissao>";
						msgDados += "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
						msgDados += "</PeriodoEmissao>";
					}
					else if (!string.IsNullOrEmpty(DataInicialCompetencia))
					{
						msgDados += "<PeriodoCompetencia>";
						msgDados += "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
						msgDados += "</PeriodoCompetencia>";
					}
					if (!string.IsNullOrEmpty(CPFTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					else if (!string.IsNullOrEmpty(CNPJTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					if (!string.IsNullOrEmpty(CPFIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}
					else if (!string.IsNullOrEmpty(CNPJIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}

				}
				msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
				msgDados += "</ConsultarNfseServicoPrestadoEnvio>";

				// The certificate is attached to the generated class, and the header and payload
				// are passed as two separate arguments.
				WSTiplanv2.NfseWSService objWSTiplanv2 = new NFSe_Util.WSTiplanv2.NfseWSService();
				objWSTiplanv2.ClientCertificates.Add(digCert);
				// ------------- Proxy -------------
				if (!string.IsNullOrEmpty(proxy))
				{
					WebProxy oWebProxy = new WebProxy(proxy, true);
					if (!string.IsNullOrEmpty(usuario))
					{
						oWebProxy.Credentials = new NetworkCredential(usuario, senha);
					}
					objWSTiplanv2.Proxy = oWebProxy;
				}
				objWSTiplanv2.Timeout = Int32.Parse(timeout);
				if (!validaCertServidor)
					ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
				try
				{  
					try
					{
						sXML = objWSTiplanv2.ConsultarNfseServicoPrestado(cabecMsg, msgDados);
					}
					finally
					{
						if (!validaCertServidor)
							ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
					}
					if (string.IsNullOrEmpty(sXML))
					{
						sXML = "";
						msgResultado = String.Format(M5018, sXML);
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
					msgResultado = String.Format(M5015, timeout.ToString(), e.Message);
					cResultado = 5015;
				}
				catch (CryptographicException e)
				{
					msgResultado = String.Format(M5016, e.Message);
					cResultado = 5016;
				}
				catch (Exception e)
				{
					msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
				}
				listaMensagemRetorno = pegaListaMensagemRetorno_v2(sXML);
				listaNFSe = ExtrairNFSe(sXML);
				proximaPagina = pegaProximaPagina(sXML);
				return sXML;
			}
			// This municipality group has no table field; the list is an inline string of
			// bracketed entries, searched with the same IndexOf test as the tables.
			if ("[3202405-Guarapari/ES][3118601-Contagem/MG][3113404-Caratinga/MG][3511102-Catanduva/SP][3525201-Jarinu/SP][3504008-Assis/SP][3305505-Saquarema/RJ][4313375-Nova Santa Rita/RS][4201307-Araquari/SC][4310207-Ijui/RS][4205902-Gaspar/SC][4118501-Pato Branco/PR][4309407-Guapore/RS][3541505-Presidente Venceslau/SP][3530300-Mirassol/SP]".IndexOf(cMunicipio) > 0)
			{
				cabecMsg = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
						  + "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\""
						  + " versao=\"" + versao.Trim() + "\">"
						  + "<versaoDados>" + versao.Trim() + "</versaoDados></cabecalho>";
				// This service receives its header as a Cabecalho object set on the generated
				// class, with versao filling both the version and versaoDados.
				WSPronin203.Cabecalho objCabecalho = new WSPronin203.Cabecalho();
				objCabecalho.versao = versao.Trim();
				objCabecalho.versaoDados = versao.Trim();
				//-- Monta mensagem de Dados
				msgDados = "<ConsultarNfseServicoPrestadoEnvio>";
				// The root element of this payload carries no namespace declaration, unlike the
				// other branches.
				msgDados += "<Prestador>";
				msgDados += "<CpfCnpj><Cnpj>" + CNPJPrestador.Trim() + "</Cnpj></CpfCnpj>";
				if (!string.IsNullOrEmpty(IMPrestador))
					msgDados += "<InscricaoMunicipal>" + IMPrestador.Trim() + "</InscricaoMunicipal>";
				msgDados += "</Prestador>";
				if (!string.IsNullOrEmpty(NumeroNfse))
				{
					msgDados += "<NumeroNfse>" + NumeroNfse.Trim() + "</NumeroNfse>";
				}
				else
				{
					if (!string.IsNullOrEmpty(DataInicialEmissao))
					{
						msgDados += "<PeriodoEmissao>";
						msgDados += "<DataInicial>" + DataInicialEmissao.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalEmissao.Trim() + "</DataFinal>";
						msgDados += "</PeriodoEmissao>";
					}
					else if (!string.IsNullOrEmpty(DataInicialCompetencia))
					{
						msgDados += "<PeriodoCompetencia>";
						msgDados += "<DataInicial>" + DataInicialCompetencia.Trim() + "</DataInicial>";
						msgDados += "<DataFinal>" + DataFinalCompetencia.Trim() + "</DataFinal>";
						msgDados += "</PeriodoCompetencia>";
					}
					if (!string.IsNullOrEmpty(CPFTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cpf>" + CPFTomador.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					else if (!string.IsNullOrEmpty(CNPJTomador))
					{
						msgDados += "<Tomador>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJTomador.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMTomador))
							msgDados += "<InscricaoMunicipal>" + IMTomador.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Tomador>";
					}
					if (!string.IsNullOrEmpty(CPFIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cpf>" + CPFIntermediario.Trim() + "</Cpf></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}
					else if (!string.IsNullOrEmpty(CNPJIntermediario))
					{
						msgDados += "<Intermediario>";
						msgDados += "<CpfCnpj><Cnpj>" + CNPJIntermediario.Trim() + "</Cnpj></CpfCnpj>";
						if (!string.IsNullOrEmpty(IMIntermediario))
							msgDados += "<InscricaoMunicipal>" + IMIntermediario.Trim() + "</InscricaoMunicipal>";
						msgDados += "</Intermediario>";
					}

				}
				msgDados += "<Pagina>" + pagina.Trim() + "</Pagina>";
				msgDados += "</ConsultarNfseServicoPrestadoEnvio>";
				WSPronin203.BasicHttpBinding_INFSEConsultas proninService = new WSPronin203.BasicHttpBinding_INFSEConsultas();
				// The header object is attached before the URL and certificate, so the generated
				// class sends it with the call; the call itself takes only the payload.
				proninService.cabecalho = objCabecalho;
				proninService.Url = endpoint;
				proninService.ClientCertificates.Add(digCert);
				// ------------- Proxy -------------
				if (!string.IsNullOrEmpty(proxy))
				{
					WebProxy oWebProxy = new WebProxy(proxy, true);
					if (!string.IsNullOrEmpty(usuario))
					{
						oWebProxy.Credentials = new NetworkCredential(usuario, senha);
					}
					proninService.Proxy = oWebProxy;
				}
				proninService.Timeout = Int32.Parse(timeout);
				if (!validaCertServidor)
					ServicePointManager.ServerCertificateValidationCallback += ignoreCertCallback;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
				try
				{
					try
					{
						// The reply from this one-argument call goes through the same empty-reply
						// check and exception mapping as the other generated classes.
						sXML = proninService.ConsultarNfseServicoPrestado(msgDados);
					}
					finally
					{
						if (!validaCertServidor)
							ServicePointManager.ServerCertificateValidationCallback -= ignoreCertCallback;
					}
					if (string.IsNullOrEmpty(sXML))
					{
						sXML = "";
						msgResultado = String.Format(M5018, sXML);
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
					msgResultado = String.Format(M5015, timeout.ToString(), e.Message);
					cResultado = 5015;
				}
				catch (CryptographicException e)
				{
					msgResultado = String.Format(M5016, e.Message);
					cResultado = 5016;
				}
				catch (Exception e)
				{
					msgResultado = trataConectividade("Erro: " + e.Message, out cResultado);
				}
				listaMensagemRetorno = pegaListaMensagemRetorno_v2(sXML);
				listaNFSe = ExtrairNFSe(sXML);
				proximaPagina = pegaProximaPagina(sXML);
				return sXML;
			}
			// When no table or inline list matched, the municipality is reported with 5602 and
			// nothing is sent.
			msgResultado = String.Format(M5602, cMunicipio);
			cResultado = 5602;
			return "";
		}
	}
}
