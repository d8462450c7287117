using Garlerex.Util;
using CTe_Util;
using System.IO;
using Util;

namespace Garlerex.Servicos.CTe
{
    class EnviarCancIE
    {
        private CTe_Util.Util cte = new CTe_Util.Util(); 

        /// <summary>
        /// Unlike the other calls, parameters are not trimmed here, so surrounding spaces make a
        /// 44-character key fail the length check.
        /// </summary>
        internal bool CTeEnviarCancIE(string siglaWS, int tipoAmbiente, string NomeCertificado, string versao, 
            string arquivoDestino, out string msgDados, out string msgRetWS, out int cStat, out int cStatSalvaArq, out string msgResultado, 
            out string msgResultSalvaArq, int nroSeqCancIECTe, string chCTe, string nProtCTe, string nProtIE,
            string dhEvento, out string nProtocolo, out string dtProtocolo, out string retornoXML, string proxy, 
            string usuario, string senha, string licenca)
        {
            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            msgResultSalvaArq = "";
            cStat = 0;
            cStatSalvaArq = 0;
            nProtocolo = "";
            dtProtocolo = "";
            retornoXML = "";
            
            // ValidaParametros uses out parameters, so it resets msgResultado and cStat to ""/0 on
            // entry.
            if (ValidaParametros("CTeEnviarCancIE:", arquivoDestino, siglaWS, versao, tipoAmbiente, chCTe, out msgResultado, nProtCTe,
                out cStat))
                return false;

            if (string.IsNullOrEmpty(NomeCertificado))
            {
                int ret;
                if ((ret = cte.PegaNomeCertificado(ref NomeCertificado, ref msgResultado)) > 1)
                    return false;
            }

            // This relies on the 44-character check above. It takes characters 6 to 19 of the key
            // (14 characters) as the CNPJ the licence is checked against.
            string CNPJCertificado = chCTe.Substring(6, 14);

            if (!ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, ValidaLicenca.Produto.CTeLibrary, out msgResultado, out cStat, true, CNPJCertificado))
                return false;

            retornoXML = cte.EnviaCancIECTe(siglaWS, tipoAmbiente, NomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat,
                ref msgResultado, nroSeqCancIECTe, chCTe, nProtCTe, nProtIE, dhEvento, ref nProtocolo, ref dtProtocolo, proxy, 
                usuario, senha, licenca);

            if (cStat == 27 || cStat == 15)
                return false;

            // The save outcome is reported apart from the service result in cStatSalvaArq (-999 on
            // failure) and msgResultSalvaArq, so cStat keeps 135.
            if (cStat == 135)
            {
                cStatSalvaArq = 0;
                // Unlike CTeEnviarCancCE, an empty retornoXML is still written when cStat is 135.
                if (!ManipulaArquivo.gravarArquivo(out msgResultSalvaArq, retornoXML, arquivoDestino))
                {
                    cStatSalvaArq = -999;
                }
            }
            return true;
        }

        private bool ValidaParametros(string NOME_FUNCAO, string arqRetorno, string siglaWS, string versao, int tpAmbiente, string chaveCTe,
                                      out string msgResultado, string nProtCTe, out int cStat)
        {
            msgResultado = "";
            cStat = 0;

            string pasta = "";
            if (!string.IsNullOrEmpty(arqRetorno))
                pasta = Path.GetDirectoryName(arqRetorno);

            if (!string.IsNullOrEmpty(arqRetorno) && !Directory.Exists(pasta))
            {
                msgResultado = NOME_FUNCAO + " impossível criar o arquivo " + arqRetorno + ". Verifique se o caminho é válido e/ou se tem permissão de gravação!";
                cStat = -3; // sCStat = Nome do arquivo de retorno com erro! Esse arquivo rebecerá o XML de retorno, CTe-ret.
                return true;
            }

            if (arqRetorno == null || arqRetorno.EndsWith("\\"))
            {
                msgResultado = NOME_FUNCAO + " nome do arquivo " + arqRetorno + " não é válido.";
                cStat = -3; // sCStat = Nome do arquivo de retorno com erro! Esse arquivo rebecerá o XML de retorno, CTe-ret.
                return true;
            }

            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO +
                    "a sigla do WS é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exmeplo a sigla pode ser 'RS', 'SVAN' ou 'SVRS'!";
                cStat = -4; // sSiglaWS = sSigla da SEFAZ. Se a UF não tiver, por exmeplo a sigla pode ser 'RS', 'SVAN' ou 'SVRS'!
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " erro ao informar a versão do XML. Esta função está disponível a partir da versão 4.00 do CT-e.";
                cStat = -5; // sCStat = Erro na passagem dos parâmetros! Esta função está disponível a partir do layout 4.00 do CT-e.
                return true;
            }

            if (!(tpAmbiente == 1 || tpAmbiente == 2))
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válido.";
                cStat = -7; // sCStat = Ambiente inválido! Os ambientes possíveis são: 1 (Produção) e 2 (Homologação).
                return true;
            }

            if (string.IsNullOrEmpty(chaveCTe) || chaveCTe.Length != 44)
            {
                msgResultado = NOME_FUNCAO + " a chave do CTe não é válida ou não foi informada. A chave deve ter exatos 44 dígitos.";
                cStat = -6; // sCStat = Chave do CT-e a ser cancelado é inválida! Esse campo deve ser preenchido com a chave do CT-e a ser Cancelado!
                return true;
            }

            // Only presence is checked; the protocol's format is left to the service.
            if (string.IsNullOrEmpty(nProtCTe))
            {
                msgResultado = NOME_FUNCAO + " o protocolo de autorização do CT-e não foi informado.";
                cStat = -11;
                return true;
            }
            return false;
        }
    }
}
