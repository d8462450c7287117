using System.Security;

namespace Garlerex.Servicos.NFSe.ABRASF2_03
{
    /// <summary>
    /// Envelopes SOAP 1.1 entregues a Requisicao.SendRequest. Padrão ABRASF 2.0x: corpo
    /// &lt;Operacao xmlns="http://nfse.abrasf.org.br"&gt; com nfseCabecMsg (cabecalho) e nfseDadosMsg (a mensagem),
    /// ambos como texto escapado. Serviço WCF (namespace http://tempuri.org/, Pronim 3550407): cabecalho no
    /// SOAP Header e a mensagem em xmlEnvio. O elemento do corpo tem o nome da operação; a resposta esperada é
    /// &lt;Operacao&gt;Response / &lt;Operacao&gt;Result, como os leitores de retorno procuram.
    /// </summary>
    class CriaEnvelopeSoap
    {
        private const string NS_ABRASF = "http://nfse.abrasf.org.br";
        private const string NS_WCF = "http://tempuri.org/";

        internal string CriarEnvelopeSoapCancelarNFSe(string xml, string versaoCabecalho, string versaoDados)
        {
            return Envelope(NS_ABRASF, "CancelarNfse", xml, versaoCabecalho, versaoDados);
        }

        /// <summary>Recepção assíncrona: só chamada para 3550407 (serviço WCF INFSEGeracao).</summary>
        internal string CriarEnvelopeSoapRecepciona(string xml, string versaoCabecalho, string versaoDados)
        {
            return Envelope(NS_WCF, "RecepcionarLoteRps", xml, versaoCabecalho, versaoDados);
        }

        internal string CriarEnvelopeSoapEnviarLoteRpsSincrono(string xml, string versaoCabecalho, string versaoDados)
        {
            return Envelope(NS_ABRASF, "RecepcionarLoteRpsSincrono", xml, versaoCabecalho, versaoDados);
        }

        /// <summary>
        /// Mogi Mirim (3530805/3522604): mesmo envelope ABRASF; o ambiente já está no endpoint escolhido
        /// pelo chamador e não muda o envelope.
        /// </summary>
        internal string CriarEnvelopeSoapEnviarLoteRpsSincrono(string xml, string versaoCabecalho, string versaoDados, int tpAmbiente)
        {
            return CriarEnvelopeSoapEnviarLoteRpsSincrono(xml, versaoCabecalho, versaoDados);
        }

        /// <summary>Bauru (3506003), serviço NotaFiscalNacional: DPS assinada na operação NotaFiscalNacionalGerar.</summary>
        internal string CriarEnvelopeSoapNotaFiscalNacionalSincrono(string xml, string versaoCabecalho, string versaoDados)
        {
            return Envelope(NS_ABRASF, "NotaFiscalNacionalGerar", xml, versaoCabecalho, versaoDados);
        }

        internal string CriarEnvelopeSoapConsulta(string xml, string versaoCabecalho, string versaoDados)
        {
            return Envelope(NS_ABRASF, "ConsultarLoteRps", xml, versaoCabecalho, versaoDados);
        }

        internal string CriarEnvelopeSoapConsultarNfseRpsEnvio(string xml, string versaoCabecalho, string versaoDados)
        {
            return Envelope(NS_ABRASF, "ConsultarNfsePorRps", xml, versaoCabecalho, versaoDados);
        }

        /// <summary>3550407: serviço WCF INFSEConsultas; 3506003 (Abrasf23): operação consultarNfseServicoPrestado.</summary>
        internal string CriarEnvelopeSoapConsultarNfseServicoPrestado(string xml, string cdMunicipio, string versaoCabecalho, string versaoDados)
        {
            if (cdMunicipio == "3550407")
                return Envelope(NS_WCF, "ConsultarNfseServicoPrestado", xml, versaoCabecalho, versaoDados);
            if (cdMunicipio == "3506003")
                return Envelope(NS_ABRASF, "consultarNfseServicoPrestado", xml, versaoCabecalho, versaoDados);
            return Envelope(NS_ABRASF, "ConsultarNfseServicoPrestado", xml, versaoCabecalho, versaoDados);
        }

        private static string Envelope(string ns, string operacao, string xml, string versaoCabecalho, string versaoDados)
        {
            string cabecalho = "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"" + versaoCabecalho + "\"><versaoDados>" + versaoDados + "</versaoDados></cabecalho>";
            string header = "", corpo;
            if (ns == NS_WCF)
            {
                header = "<soap:Header><cabecalho xmlns=\"" + ns + "\"><versao>" + versaoCabecalho + "</versao><versaoDados>" + versaoDados + "</versaoDados></cabecalho></soap:Header>";
                corpo = "<xmlEnvio>" + SecurityElement.Escape(xml) + "</xmlEnvio>";
            }
            else
                corpo = "<nfseCabecMsg>" + SecurityElement.Escape(cabecalho) + "</nfseCabecMsg><nfseDadosMsg>" + SecurityElement.Escape(xml) + "</nfseDadosMsg>";

            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">" + header +
                   "<soap:Body><" + operacao + " xmlns=\"" + ns + "\">" + corpo + "</" + operacao + "></soap:Body></soap:Envelope>";
        }
    }
}
