/*
 * Routes NFS-e operations (cancellation, batch reception, synchronous batch sending, service
 * queries, batch lookups and lookup by RPS) to per-municipality SOAP endpoints. Each method
 * switches on the municipality code to pick a SOAPAction and an endpoint from application
 * settings, where tpAmbiente 2 and 1 generally select two different entries. It then forces TLS
 * 1.2 process-wide, wraps the caller's XML with CriaEnvelopeSoap, loads the certificate through
 * PegaCertRepositorX509Store and posts with Requisicao.SendRequest. Status codes: -1 missing
 * certificate, -5 invalid tpAmbiente, -7 no endpoint for that environment, -8 unsupported
 * municipality, -6 communication failure, and 1001 when the service answers with a success status.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Garlerex.Util;
using System.Net.Http;

namespace Garlerex.Servicos.NFSe.ABRASF2_03
{
    /// <summary>
    /// realiza a interatividade com o webservice da secretaria de fazenda
    /// </summary>
    class Servicos
    {
        /// <summary>
        /// Envia requisição de cancelamento de nfse
        /// </summary>
        /// <param name="msgResultado">mensagem que webservice retornou</param>
        /// <param name="cStat">codigo de retorno</param>
        /// <returns>objeto respostawebservice</returns>
        internal string NFSeCancelaNFSe(string cdMunicipio, string XML, out string msgResultado, out int cStat, string certificado, string versaoDados, int tpAmbiente, string proxy, string usuario, string senha, string licencaDll)
        {
            // An empty certificado is rejected with -1 before the municipality is looked at.
            cStat = -9999;
            msgResultado = "";
            string retorno = "";
            if (string.IsNullOrEmpty(certificado))
            {
                cStat = -1;
                msgResultado = "Obrigatório informar o certificado digital.";
                return "";
            }
            string nomeMetodo = "";
            string endpoint = "";
            string envelopeSoap = "";
            int cod = 0;

            CriaEnvelopeSoap enia = null;
            Requisicao Req = null;
            X509Certificate2 cert = null;
            // Only codes 3550407 and 3533403 are handled. The two branches differ only in
            // SOAPAction and settings entries, and any other code yields -8 with an empty result.
            switch (cdMunicipio)
            {
                case "3550407":
                    nomeMetodo = "http://tempuri.org/INFSEGeracao/CancelarNfse";
                    endpoint = "";
                    // Any tpAmbiente other than 2 or 1 returns -5 before any TLS, envelope or
                    // certificate work is done.
                    if (tpAmbiente == 2)
                    {
                        endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSPronim203_NFSeIntegracao;
                    }
                    else if (tpAmbiente == 1)
                        endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSPronim203Prod_NFSeIntegracao;
                    else
                    {
                        cStat = -5;
                        msgResultado = "parâmetro iTpAmbiente inválido.";
                        return "";
                    }
                    // This global setting also replaces the TLS 1.2/1.3 pair set by
                    // SendRequestRestSinc for every later request in the process.
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    msgResultado = "";
                    enia = new CriaEnvelopeSoap();
                    // versaoDados is passed for both version arguments of the envelope builder.
                    envelopeSoap = enia.CriarEnvelopeSoapCancelarNFSe(XML, versaoDados, versaoDados);
                    Req = new Requisicao();
                    cod = 0;
                    // The lookup receives certificado by ref and may rewrite it. Its message is
                    // then replaced by SendRequest's, and cStat ends as 1001 or -6.
                    cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cod, ref certificado);
                    retorno = Req.SendRequest(endpoint, nomeMetodo, cert, envelopeSoap, out msgResultado, out cStat, proxy, usuario, senha);
                    break;
                case "3533403":
                    nomeMetodo = "http://nfse.abrasf.org.br/CancelarNfse";
                    endpoint = "";
                    if (tpAmbiente == 2)
                    {
                        endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSSmarapdNovaOdessa_nfseSOAP;
                    }
                    else if (tpAmbiente == 1)
                        endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSSmarapdNovaOdessaProd_nfseSOAP;
                    else
                    {
                        cStat = -5;
                        msgResultado = "parâmetro iTpAmbiente inválido.";
                        return "";
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    msgResultado = "";
                    enia = new CriaEnvelopeSoap();
                    envelopeSoap = enia.CriarEnvelopeSoapCancelarNFSe(XML, versaoDados, versaoDados);
                    Req = new Requisicao();
                    cod = 0;
                    cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cod, ref certificado);
                    retorno = Req.SendRequest(endpoint, nomeMetodo, cert, envelopeSoap, out msgResultado, out cStat, proxy, usuario, senha);
                    break;
                default:
                    msgResultado = "Munícípio (" + cdMunicipio + ") não é suportado.";
                    // retorno stays empty here, so an unsupported code returns "" with -8.
                    cStat = -8;
                    break;
            }

            return retorno;
        }
        /// <summary>
        /// Batch reception through RecepcionarLoteRps supports only code 3550407. Its status starts
        /// at 0 instead of -9999, and an unsupported code still ends at -8 from the default branch.
        /// </summary>
        internal string NFSerecepcaoRps(string cdMunicipio, string XML, out string msgResultado, out int cStat, string certificado, string versaoDados, int tpAmbiente, string proxy, string usuario, string senha, string licencaDll)
        {
            cStat = 0;
            msgResultado = "";
            string retorno = "";
            if (string.IsNullOrEmpty(certificado))
            {
                cStat = -1;
                msgResultado = "Obrigatório informar o certificado digital.";
                return "";
            }
            try
            {
                string action = "";
                string endpoint = "";
                switch (cdMunicipio)
                {
                    case "3550407":
                        action = "http://tempuri.org/INFSEGeracao/RecepcionarLoteRps";
                        endpoint = "";
                        if (tpAmbiente == 2)
                        {
                            endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSPronim203_NFSeIntegracao;
                        }
                        else if (tpAmbiente == 1)
                            endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSPronim203Prod_NFSeIntegracao;
                        else
                        {
                            cStat = -5;
                            msgResultado = "parâmetro iTpAmbiente inválido.";
                            return "";
                        }
                        System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        msgResultado = "";
                        CriaEnvelopeSoap enia = new CriaEnvelopeSoap();
                        string envelopeSoap = enia.CriarEnvelopeSoapRecepciona(XML, versaoDados, versaoDados);
                        Requisicao Req = new Requisicao();
                        int cod = 0;
                        X509Certificate2 cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cod, ref certificado);
                        retorno = Req.SendRequest(endpoint, action, cert, envelopeSoap, out msgResultado, out cStat, proxy, usuario, senha);
                        break;
                    default:
                        msgResultado = "Munícípio (" + cdMunicipio + ") não é suportado.";
                        cStat = -8;
                        break;
                }
                return retorno;
            }
            catch (WebException e)
            {
                // Only WebException is caught here; it yields -6 with the service-did-not-respond
                // suffix and an empty result. Any other exception propagates to the caller.
                msgResultado = e.Message + ". Webservice não respondeu.";
                cStat = -6;
            }

            return retorno;
        }
        /// <summary>
        /// Returns through retSoapEnviadaWs the exact envelope that was posted, so callers can
        /// record what was sent. Unlike cancellation, it does not reject an empty certificado, and
        /// it loads the certificate before the municipality is checked, so the lookup runs even for
        /// unsupported codes.
        /// </summary>
        internal string NFSerecepcaoRpsSincrono(string cdMunicipio, string XML, out string msgResultado, out int cStat, out string retSoapEnviadaWs, string versao, int tpAmbiente, string proxy, string usuario, string senha, string certificado)
        {
            retSoapEnviadaWs = "";
            msgResultado = "Erro não inesperado.";
            cStat = -9999;
            string retorno = "";
            string action = "";
            string endpoint = "";
            int cod = 0;

            CriaEnvelopeSoap enia = null;
            string envelopeSoap = "";
            Requisicao Req = null;
            X509Certificate2 cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cod, ref certificado);
            switch (cdMunicipio)
            {
                case "3550407":
                    action = "http://tempuri.org/INFSEGeracao/EnviarLoteRpsSincrono";
                    if (tpAmbiente == 2)
                    {
                        endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSPronim203_NFSeIntegracao;
                    }
                    else if (tpAmbiente == 1)
                        endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSPronim203Prod_NFSeIntegracao;
                    else
                    {
                        cStat = -5;
                        msgResultado = "parâmetro iTpAmbiente inválido.";
                        return "";
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    msgResultado = "";
                    enia = new CriaEnvelopeSoap();
                    // The envelope is built straight into retSoapEnviadaWs, and that same string
                    // becomes the request body.
                    retSoapEnviadaWs = enia.CriarEnvelopeSoapEnviarLoteRpsSincrono(XML, versao, versao);
                    Req = new Requisicao();
                    retorno = Req.SendRequest(endpoint, action, cert, retSoapEnviadaWs, out msgResultado, out cStat, proxy, usuario, senha);
                    break;
                case "3533403":
                    action = "http://nfse.abrasf.org.br/RecepcionarLoteRpsSincrono";
                    if (tpAmbiente == 2)
                    {
                        endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSSmarapdNovaOdessa_nfseSOAP;
                    }
                    else if (tpAmbiente == 1)
                        endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSSmarapdNovaOdessaProd_nfseSOAP;
                    else
                    {
                        cStat = -5;
                        msgResultado = "parâmetro iTpAmbiente inválido.";
                        return "";
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    msgResultado = "";
                    enia = new CriaEnvelopeSoap();
                    retSoapEnviadaWs = enia.CriarEnvelopeSoapEnviarLoteRpsSincrono(XML, versao, versao);
                    Req = new Requisicao();
                    retorno = Req.SendRequest(endpoint, action, cert, retSoapEnviadaWs, out msgResultado, out cStat, proxy, usuario, senha);
                    break;
                // For 3525904, tpAmbiente 2 leaves the endpoint blank, so it passes the range
                // check but ends at -7 below; only tpAmbiente 1 reaches the service.
                case "3525904":
                    action = "http://nfse.abrasf.org.br/RecepcionarLoteRpsSincrono";
                    if (tpAmbiente == 2)
                    {
                        endpoint = "";
                    }
                    else if (tpAmbiente == 1)
                        endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSGissJundiaiProd_NfseImplService;
                    else
                    {
                        cStat = -5;
                        msgResultado = "parâmetro iTpAmbiente inválido.";
                        return "";
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // The blank check follows the range check, so a tpAmbiente outside 1 and 2
                    // still gets -5. For the other municipalities the same check yields -7 only if
                    // a settings entry is blank.
                    if (endpoint == "")
                    {
                        cStat = -7;
                        msgResultado = "Munícípio (" + cdMunicipio + ") não possui ambiente informado (" + tpAmbiente + ").";
                        return "";
                    }
                    msgResultado = "";
                    enia = new CriaEnvelopeSoap();
                    // This municipality ignores versao and always builds the envelope with 2.04
                    // for both versions.
                    retSoapEnviadaWs = enia.CriarEnvelopeSoapEnviarLoteRpsSincrono(XML, "2.04", "2.04");
                    Req = new Requisicao();
                    retorno = Req.SendRequest(endpoint, action, cert, retSoapEnviadaWs, out msgResultado, out cStat, proxy, usuario, senha);
                    break;
                case "3506003":
                    action = "NotaFiscalNacionalGerar";
                    if (tpAmbiente == 2)
                    {
                        endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSBauruSP_NotaFiscalNacional;
                    }
                    else if (tpAmbiente == 1)
                    {
                        endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSBauruSPProd_NotaFiscalNacional;
                    }
                    else
                    {
                        cStat = -5;
                        msgResultado = "parâmetro iTpAmbiente inválido.";
                        return "";
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    if (endpoint == "")
                    {
                        cStat = -7;
                        msgResultado = "Munícípio (" + cdMunicipio + ") não possui ambiente informado (" + tpAmbiente + ").";
                        return "";
                    }
                    msgResultado = "";
                    enia = new CriaEnvelopeSoap();
                    // Code 3506003 uses a bare action name and the NotaFiscalNacional envelope
                    // builder with version 1.00 fixed, not the RPS batch envelope.
                    retSoapEnviadaWs = enia.CriarEnvelopeSoapNotaFiscalNacionalSincrono(XML, "1.00", "1.00");
                    Req = new Requisicao();
                    retorno = Req.SendRequest(endpoint, action, cert, retSoapEnviadaWs, out msgResultado, out cStat, proxy, usuario, senha);
                    break;
                case "3530805":
                    action = "RecepcionarLoteRpsSincrono";
                    if (tpAmbiente == 2)
                    {
                        endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSMogiMirim_nfs;
                    }
                    else if (tpAmbiente == 1)
                    {
                        endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSMogiMirimProd_nfs;
                    }
                    else
                    {
                        cStat = -5;
                        msgResultado = "parâmetro iTpAmbiente inválido.";
                        return "";
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    if (endpoint == "")
                    {
                        cStat = -7;
                        msgResultado = "Munícípio (" + cdMunicipio + ") não possui ambiente informado (" + tpAmbiente + ").";
                        return "";
                    }
                    msgResultado = "";
                    enia = new CriaEnvelopeSoap();
                    // Codes 3530805 and 3522604 share the same settings entries and the bare
                    // action name. Both fix the versions at 2.04 and use the builder overload that
                    // also receives tpAmbiente.
                    retSoapEnviadaWs = enia.CriarEnvelopeSoapEnviarLoteRpsSincrono(XML, "2.04", "2.04", tpAmbiente);
                    Req = new Requisicao();
                    retorno = Req.SendRequest(endpoint, action, cert, retSoapEnviadaWs, out msgResultado, out cStat, proxy, usuario, senha);
                    break;
                case "3522604":
                    action = "RecepcionarLoteRpsSincrono";
                    if (tpAmbiente == 2)
                    {
                        endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSMogiMirim_nfs;
                    }
                    else if (tpAmbiente == 1)
                    {
                        endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSMogiMirimProd_nfs;
                    }
                    else
                    {
                        cStat = -5;
                        msgResultado = "parâmetro iTpAmbiente inválido.";
                        return "";
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    if (endpoint == "")
                    {
                        cStat = -7;
                        msgResultado = "Munícípio (" + cdMunicipio + ") não possui ambiente informado (" + tpAmbiente + ").";
                        return "";
                    }
                    msgResultado = "";
                    enia = new CriaEnvelopeSoap();
                    retSoapEnviadaWs = enia.CriarEnvelopeSoapEnviarLoteRpsSincrono(XML, "2.04", "2.04", tpAmbiente);
                    Req = new Requisicao();
                    retorno = Req.SendRequest(endpoint, action, cert, retSoapEnviadaWs, out msgResultado, out cStat, proxy, usuario, senha);
                    break;
                default:
                    msgResultado = "Munícípio (" + cdMunicipio + ") não é suportado.";
                    cStat = -8;
                    break;
            }

            // -9999 is the preset from the top of the method. If no branch has replaced it, the
            // result is blanked.
            if (cStat == -9999)
                return "";
            return retorno;
        }
        /// <summary>
        /// consulta informações de uma nfse
        /// </summary>
        internal string ConsultarNfseServicoPrestado(string cdMunicipio, string certificado, int tpAmbiente, string XMLConsulta, string versaoDados, out int cStat, out string msgResultado, string proxy, string usuario, string senha, string licenca)
        {
            // The switch only chooses action and endpoint, and a shared tail then builds the
            // envelope, loads the certificate and sends. The whole body sits inside a catch-all,
            // so any exception, including an AggregateException from SendRequest's .Result,
            // becomes -6 with that exception's message and an empty result.
            msgResultado = "Erro não inesperado.";
            cStat = -9999;
            string retorno = "";
            try
            {
                string action = null;
                string endpoint = null;
                switch (cdMunicipio) {
                    case "3550407":
                        action = "http://tempuri.org/INFSEConsultas/ConsultarNfseServicoPrestado";
                        if (tpAmbiente == 2)
                        {
                            endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSPronim203_NFSeIntegracao;
                        }
                        else if (tpAmbiente == 1)
                            endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSPronim203Prod_NFSeIntegracao;
                        else
                        {
                            cStat = -5;
                            msgResultado = "parâmetro iTpAmbiente inválido.";
                            return retorno;
                        }
                        break;
                    case "3506003":
                        action = "http://nfse.abrasf.org.br/Abrasf23/consultarNfseServicoPrestado";
                        if (tpAmbiente == 2)
                        {
                            endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSBauruSPHomolog_Abrasf23;
                        }
                        else if (tpAmbiente == 1)
                            endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSBauruSPProd_Abrasf23;
                        else
                        {
                            cStat = -5;
                            msgResultado = "parâmetro iTpAmbiente inválido.";
                            return retorno;
                        }
                        break;
                    default:
                        msgResultado = "Munícípio (" + cdMunicipio + ") não é suportado.";
                        cStat = -8;
                        return retorno;
                }
                // Only branches that set both action and endpoint reach this shared tail; every
                // other path has already returned.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                msgResultado = "";
                CriaEnvelopeSoap enia = new CriaEnvelopeSoap();
                // This builder is the only one here that also receives cdMunicipio.
                string envelopeSoap = enia.CriarEnvelopeSoapConsultarNfseServicoPrestado(XMLConsulta, cdMunicipio, versaoDados, versaoDados);
                // The certificate lookup writes straight into cStat here, but that value lasts
                // only until SendRequest replaces it on the next line.
                X509Certificate2 cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cStat, ref certificado);
                Requisicao Req = new Requisicao();
                retorno = Req.SendRequest(endpoint, action, cert, envelopeSoap, out msgResultado, out cStat, proxy, usuario, senha);
            }
            catch (Exception e)
            {
                cStat = -6;
                msgResultado = e.Message;
            }
            return retorno;
        }

        /// <summary>
        /// Batch lookups through ConsultarLoteRps support codes 3550407, 3533403 and 3530805. Each
        /// branch only picks action and endpoint, and 3530805 sends the action name without a
        /// namespace.
        /// </summary>
        internal string ConsultarRPS(string cdMunicipio, string certificado, int tpAmbiente, string XMLConsulta, string versaoDados, out int cStat, out string msgResultado, string proxy, string usuario, string senha, string licenca)
        {
            msgResultado = "Erro não inesperado.";
            cStat = -9999;
            string retorno = "";
            try
            {
                string action = string.Empty;
                string endpoint = string.Empty;
                switch (cdMunicipio) {
                    case "3550407":
                        action = "http://tempuri.org/INFSEConsultas/ConsultarLoteRps";
                        endpoint = "";
                        if (tpAmbiente == 2)
                        {
                            endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSPronim203_NFSeIntegracao;
                        }
                        else if (tpAmbiente == 1)
                            endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSPronim203Prod_NFSeIntegracao;
                        else
                        {
                            cStat = -5;
                            msgResultado = "parâmetro iTpAmbiente inválido.";
                            return retorno;
                        }
                        break;
                    case "3533403":
                        action = "http://nfse.abrasf.org.br/ConsultarLoteRps";
                        if (tpAmbiente == 2)
                            endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSSmarapdNovaOdessa_nfseSOAP;
                        else if (tpAmbiente == 1)
                            endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSSmarapdNovaOdessaProd_nfseSOAP;
                        else
                        {
                            cStat = -5;
                            msgResultado = "parâmetro iTpAmbiente inválido.";
                            return "";
                        }
                        break;
                    case "3530805":
                        action = "ConsultarLoteRps";
                        if (tpAmbiente == 2)
                            endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSMogiMirim_nfs;
                        else if (tpAmbiente == 1)
                            endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSMogiMirimProd_nfs;
                        else
                        {
                            cStat = -5;
                            msgResultado = "parâmetro iTpAmbiente inválido.";
                            return "";
                        }
                        break;
                    default:
                        msgResultado = "Munícípio (" + cdMunicipio + ") não é suportado.";
                        cStat = -8;
                        return retorno;
                }
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                msgResultado = "";
                CriaEnvelopeSoap enia = new CriaEnvelopeSoap();
                // All three municipalities share the generic CriarEnvelopeSoapConsulta builder,
                // with versaoDados for both versions.
                string envelopeSoap = enia.CriarEnvelopeSoapConsulta(XMLConsulta, versaoDados, versaoDados);
                X509Certificate2 cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cStat, ref certificado);
                Requisicao Req = new Requisicao();
                retorno = Req.SendRequest(endpoint, action, cert, envelopeSoap, out msgResultado, out cStat, proxy, usuario, senha);
            }
            catch (Exception e)
            {
                // Any exception, including one raised inside SendRequest, ends here as -6 with its
                // message and an empty result.
                cStat = -6;
                msgResultado = e.Message;
            }
            return retorno;
        }


        /// <summary>
        /// Looks up an NFS-e by its RPS for code 3533403 only and returns the posted envelope
        /// through retSoapEnviadaWs. Like the synchronous batch method, it loads the certificate
        /// before the municipality check and does not reject an empty certificado.
        /// </summary>
        internal string ConsultarNfseRpsEnvio(string cdMunicipio, string XML, out string msgResultado, out int cStat, out string retSoapEnviadaWs, string versao, int tpAmbiente, string proxy, string usuario, string senha, string certificado)
        {
            retSoapEnviadaWs = "";
            msgResultado = "Erro não inesperado.";
            cStat = -9999;
            string retorno = "";
            string action = "";
            string endpoint = "";
            int cod = 0;

            CriaEnvelopeSoap enia = null;
            Requisicao Req = null;
            X509Certificate2 cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cod, ref certificado);
            switch (cdMunicipio)
            {
                case "3533403":
                    action = "http://nfse.abrasf.org.br/ConsultarNfsePorRps";
                    if (tpAmbiente == 2)
                    {
                        endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSSmarapdNovaOdessa_nfseSOAP;
                    }
                    else if (tpAmbiente == 1)
                        endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSSmarapdNovaOdessaProd_nfseSOAP;
                    else
                    {
                        cStat = -5;
                        msgResultado = "parâmetro iTpAmbiente inválido.";
                        return "";
                    }
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    msgResultado = "";
                    enia = new CriaEnvelopeSoap();
                    retSoapEnviadaWs = enia.CriarEnvelopeSoapConsultarNfseRpsEnvio(XML, versao, versao);
                    Req = new Requisicao();
                    retorno = Req.SendRequest(endpoint, action, cert, retSoapEnviadaWs, out msgResultado, out cStat, proxy, usuario, senha);
                    break;
                default:
                    msgResultado = "Munícípio (" + cdMunicipio + ") não é suportado.";
                    cStat = -8;
                    break;
            }

            // Same -9999 guard as in the synchronous batch method: a status never set by any
            // branch yields an empty result.
            if (cStat == -9999)
                return "";
            return retorno;
        }
    }
}
