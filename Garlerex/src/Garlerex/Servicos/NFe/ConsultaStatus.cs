/*
 * Asks the web service for its operating status. ConsultarStatus trims its inputs, checks them
 * with ValidarConsultarStatus and resolves a certificate name when none is given. It returns the
 * ConsultaStatus2G result through cStat.
 */
using Garlerex.Util;
using System;

namespace Garlerex.Servicos.NFe
{
    internal class ConsultaStatus
    {
        private NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();

        /// <summary>
        /// Both siglaWS and siglaUF are required and are passed separately, because the WS code
        /// need not match the UF. Returns false only for validation or certificate failure;
        /// otherwise true, with the service outcome in cStat and the message outputs.
        /// </summary>
        internal bool ConsultarStatus(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado, string versao, out int cStat, out string msgDados, out string msgRetWS, out string msgResultado, string proxy, string usuario, string senha)
        {
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            siglaUF = siglaUF.Trim();

            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            cStat = 0;

            if (ValidarConsultarStatus(ref msgResultado, siglaWS, versao, tipoAmbiente, siglaUF))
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

            cStat = nfe.ConsultaStatus2G(siglaWS, siglaUF, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref msgResultado, proxy, usuario, senha);

            return true;
        }

        /// <summary>
        /// Returns true when a check fails and stops at the first one, so msgResultado carries a
        /// single reason. The checks run in this order: WS code, version, environment 1 or 2, then
        /// UF.
        /// </summary>
        private bool ValidarConsultarStatus(ref string msgResultado, string siglaWS, string versao, int tipoAmbiente, string siglaUF)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeConsultaStatus: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeConsultaStatus: parâmetro 'versão' é obrigatório.";
                return true;
            }

            if (tipoAmbiente != 1 && !(tipoAmbiente == 2))
            {
                msgResultado = "NFeConsultaStatus: o código de tipo de ambiente não é válida.";
                return true;
            }

            if (string.IsNullOrEmpty(siglaUF))
            {
                msgResultado = "NFeConsultaStatus: a sigla da UF é obrigatória.";
                return true;
            }

            return false;
        }
    }
}
