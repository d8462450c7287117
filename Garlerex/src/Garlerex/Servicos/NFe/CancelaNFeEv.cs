/*
 * Cancels an authorised NF-e through a cancellation event. CancelarNFeEv trims its inputs, runs
 * ValidaCancelarNFeEv, resolves a certificate name when none is given and calls CancelaNFEvento on
 * the NFe_Util_2G helper. When the event is accepted, it saves the request XML and the returned
 * XML under the note's key. Otherwise it tidies msgResultado and adds a hint for status 579.
 * Unlike the validators in the GNRE and signing classes, ValidaCancelarNFeEv returns true when a
 * check fails.
 */
using Garlerex.Util;
using System;
using System.IO;

namespace Garlerex.Servicos.NFe
{
    internal class CancelaNFeEv
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// Returns false only for validation or certificate failure; every web-service outcome,
        /// accepted or not, returns true, so cStat decides success. msgDados is ref: it goes in
        /// trimmed and comes back holding the request XML that is saved as the "-ped-can.xml" file.
        /// DataHoraAutorizacao is the one string not trimmed.
        /// </summary>
        internal bool CancelarNFeEv(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, out string msgRetWS, out int cStat, out string msgResultado, string chaveNFe, string nProtocolo, string justificativa, string dhEvento, out string nProtocoloCanc, out string dProtocoloCanc, string proxy, string usuario, string senha, string licenca, out string XMLRet, string pathXMLAutorizado, string pathXMLPedido, string DataHoraAutorizacao)
        {
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            msgDados = msgDados.Trim();
            chaveNFe = chaveNFe.Trim();
            nProtocolo = nProtocolo.Trim();
            justificativa = justificativa.Trim();
            dhEvento = dhEvento.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            licenca = licenca.Trim();
            pathXMLAutorizado = pathXMLAutorizado.Trim();
            pathXMLPedido = pathXMLPedido.Trim();

            msgRetWS = "";
            cStat = 0;
            msgResultado = "";
            nProtocoloCanc = "";
            dProtocoloCanc = "";
            XMLRet = "";

            // A true result here means a check failed and msgResultado already holds the reason.
            if (ValidaCancelarNFeEv(ref msgResultado, siglaWS, versao, chaveNFe, justificativa, pathXMLAutorizado, pathXMLPedido, DataHoraAutorizacao, nProtocolo, tipoAmbiente))
            {
                return false;
            }

            if (String.IsNullOrEmpty(nomeCertificado))
            {
                cStat = nfe.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStat > 5402)  //Erro ao buscar certificado válido: 5403.
                {
                    return false;
                }
            }

            XMLRet = nfe.CancelaNFEvento(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, chaveNFe, nProtocolo, justificativa, dhEvento, ref nProtocoloCanc, ref dProtocoloCanc, proxy, usuario, senha, licenca);
            if (cStat == 135 || cStat == 155) //Evento registrado e vinculado a NF-e / Cancelado fora do prazo: 135, 155.
            {
                if (pathXMLPedido != "")
                {
                    string msgErrorPedidoCancel = "";
                    // The folder path gets a trailing backslash so that, for example, "C:\xml\ped"
                    // becomes "C:\xml\ped\" followed by the key and "-ped-can.xml".
                    if (!pathXMLPedido.EndsWith(@"\"))
                    {
                        pathXMLPedido = pathXMLPedido + @"\";
                    }
                    bool retGravarPedidoCancel = ManipulaArquivos.GravarArquivo(out msgErrorPedidoCancel, msgDados, pathXMLPedido + chaveNFe + "-ped-can.xml");
                    // A failed save does not undo the accepted cancellation; its message is
                    // appended after "|" and processing continues.
                    if (!retGravarPedidoCancel)
                    {
                        msgResultado = msgResultado + "|" + msgErrorPedidoCancel;
                    }
                }

                if (pathXMLAutorizado != "")
                {
                    string msgErrorRetSefazCancel = "";
                    if (!pathXMLAutorizado.EndsWith(@"\"))
                    {
                        pathXMLAutorizado = pathXMLAutorizado + @"\";
                    }
                    // The XML returned by CancelaNFEvento is saved as the key plus "-can.xml" in
                    // the pathXMLAutorizado folder.
                    bool retGravarRetSefazCancel = ManipulaArquivos.GravarArquivo(out msgErrorRetSefazCancel, XMLRet, pathXMLAutorizado + chaveNFe + "-can.xml");
                    if (!retGravarRetSefazCancel)
                    {
                        msgResultado = msgResultado + "|" + msgErrorRetSefazCancel;
                    }
                }

                return true;
            }

            // Makes the rejection message end with a period before any hint is appended after "|".
            msgResultado = msgResultado.Trim();
            if (!msgResultado.EndsWith("."))
                msgResultado = msgResultado + ".";
            if (cStat == 579)
                msgResultado = msgResultado + "|Aguarde pelo menos 5 minutos entre a autorização e o cancelamento!";

            return true;
        }

        private bool ValidaCancelarNFeEv(ref string msgResultado, string siglaWS, string versao, string chaveNFe, string justificativa, string pathXMLAutorizado, string pathXMLPedido, string DataHoraAutorizacao, string nProtocolo, int tipoAmbiente)
        {
            // Only a parsable date triggers this check; an empty or unparsable value skips it.
            // TimeSpan.Days counts whole days, so authorisation 25 hours ago gives 1 and is
            // rejected. Authorisation 23 hours ago gives 0 and passes, and a future date gives a
            // negative value and also passes.
            if (!String.IsNullOrEmpty(DataHoraAutorizacao))
            {
                DateTime dhAutorizado = new DateTime();
                if (DateTime.TryParse(DataHoraAutorizacao, out dhAutorizado))
                {
                    DateTime dData = DateTime.Now;
                    if ((dData - dhAutorizado).Days > 0) //A nota pode ser cancelada em até 24 horas.
                    {
                        msgResultado = "NFeCancelar: a nota foi autorizada a mais de 24 horas e não pode ser cancelada.";
                        return true;
                    }
                }
            }

            // GetDirectoryName drops the last path segment. A folder given as "C:\xml\canc"
            // therefore checks that "C:\xml" exists, while "C:\xml\canc\" checks "C:\xml\canc"
            // itself.
            if (!String.IsNullOrEmpty(pathXMLAutorizado) && !Directory.Exists(Path.GetDirectoryName(pathXMLAutorizado)))
            {
                msgResultado = "NFeCancelar: o diretorio informado no parâmetro 'sDirNFeCancel' não é válido.";
                return true;
            }

            if (!String.IsNullOrEmpty(pathXMLPedido) && !Directory.Exists(Path.GetDirectoryName(pathXMLPedido)))
            {
                msgResultado = "NFeCancelar: o diretorio informado no parâmetro 'sDiretorioPedido' não é válido.";
                return true;
            }

            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeCancelar: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeCancelar: parâmetro 'versão' é obrigatório.";
                return true;
            }

            if (!(chaveNFe.Length == 44))
            {
                msgResultado = "NFeCancelar: a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }

            // The caller trims the justification first, so padding it with spaces cannot reach the
            // minimum of 15 characters.
            if (justificativa.Length < 15)
            {
                msgResultado = "NFeCancelar: a justificativa do cancelamento deve ter pelo menos 15 caracteres.";
                return true;
            }

            // Protocol numbers of either 15 or 17 characters are accepted; any other length,
            // including empty, fails.
            if (nProtocolo.Length != 15 && !(nProtocolo.Length == 17))
            {
                msgResultado = "NFeCancelar: o número do protocolo deve ter 15 OU 17 caracteres.";
                return true;
            }

            if (tipoAmbiente != 1 && !(tipoAmbiente == 2))
            {
                msgResultado = "NFeCancelar: o código de tipo de ambiente não é válida.";
                return true;
            }

            return false;
        }
    }
}
