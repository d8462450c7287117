/*
 * Downloads the XML of an NFS-e, chosen by note number and series, from a SigissWeb REST service.
 * It cleans the provider CNPJ/CPF, validates the inputs and checks the licence. It then obtains a
 * bearer token through a base-class member, builds the endpoint, and calls it synchronously. On
 * HTTP 200 it saves the body to pathXML and returns it; otherwise it returns an empty string, with
 * retMensagem and cStat describing the failure. cStatGravacao and msgResulGravacao report the save
 * separately from the download.
 */
using System;
using System.Linq;
using System.IO;
using Garlerex.Util;

namespace Garlerex.Servicos.NFSe.SigissWeb
{
    class BuscaXMLNFSeSigissWeb : LoginSigissWeb
    {
        internal string BuscarXMLNFSeSigissWeb(int tpAmbiente, int notaFiscal, string serie, int cdMunicipio, out string retMensagem, out int cStat, String pathXML, out string msgResulGravacao, out int cStatGravacao,
                                               string CNPJCPFPrestador, string pw, string proxy, string usuarioProxy, string senhaProxy, string chLicenca)
        {
            cStat = 0;
            cStatGravacao = 0;
            retMensagem = string.Empty;
            msgResulGravacao = string.Empty;
            string endpoint = string.Empty;
            pathXML = pathXML.Trim();

            // Cleaned before validation, so the checks, the licence and the token request all see
            // the cleaned form; an empty result fails validation with 97.
            CNPJCPFPrestador = TrataDados.TratarCNPJCPF(CNPJCPFPrestador);

            // Every check but the municipality one stops the call; that one sets cStat and a
            // message but returns false, so processing continues and later steps overwrite both.
            if (ValidaEnviarBuscarXMLNFSeSigissWeb("NFSeBuscarXMLNFSeSigissWeb:", notaFiscal, serie, CNPJCPFPrestador, pw,
                                                   ref retMensagem, tpAmbiente, out cStat, pathXML, cdMunicipio))
            {
                return "";

            }

            if (!ValidaLicenca.ValidarLicenca(chLicenca, tpAmbiente, ValidaLicenca.Produto.NFSeLibrary, out retMensagem, out cStat, true, CNPJCPFPrestador))
            {
                retMensagem = "NFSeBuscarXMLNFSeSigissWeb: " + retMensagem;
                return "";
            }

            // An empty token ends the call, with retMensagem and cStat coming from the token
            // request.
            var token = PegarTokenBearer(tpAmbiente, CNPJCPFPrestador, pw, cdMunicipio, out retMensagem, out cStat,
                                         proxy, usuarioProxy, senhaProxy);
            if (token == "")
            {
                return "";

            }
 
            // In production only the listed municipality codes have a slug, and the slug is
            // formatted into the configured base URL. For example, code 3526704 with note 15 and
            // series A gives the base with leme followed by nfes/pegaxmlpelonumeronf/15/serienf/A.
            if (tpAmbiente == Status.PRODUCAO)
            {
                switch (cdMunicipio)
                {
                    case 3503307: //Araras
                        endpoint = "araras";
                        break;
                    case 3512209: //Conchal
                        endpoint = "conchal";
                        break;
                    case 3301504: //Cordeirópolis
                        endpoint = "cordeiro";
                        break;
                    case 3523602: //Itirapina
                        endpoint = "itirapina";
                        break;
                    case 3526704: //Leme
                        endpoint = "leme";
                        break;
                    case 3545803: //Santa Bárbara d'Oeste
                        endpoint = "santabarbara";
                        break;
                    case 3546702: //Santa Gertrudes
                        endpoint = "santagertrudes";
                        break;
                    case 3552403: //Sumaré
                        endpoint = "sumare";
                        break;
                    case 3556206: //Valinhos
                        endpoint = "valinhos";
                        break;
                    default:
                        endpoint = string.Empty;
                        break;
                }

                // An unsupported municipality ends the call here; cStat keeps the value left by
                // the token request.
                if (endpoint == "")
                {
                    retMensagem = string.Format("O município {0} não é suportado por esta função.", cdMunicipio);
                    return "";
                }
                endpoint = string.Format(Garlerex.Properties.Settings.Default.Garlerex_WSSigissWebProd_rest, endpoint) + string.Format("nfes/pegaxmlpelonumeronf/{0}/serienf/{1}",notaFiscal,serie);
            }
            else if (tpAmbiente == Status.HOMOLOGACAO)
            {
                // Homologation uses a single base URL whatever the municipality code.
                endpoint = Garlerex.Properties.Settings.Default.Garlerex_WSSigissWeb2_rest + string.Format("nfes/pegaxmlpelonumeronf/{0}/serienf/{1}", notaFiscal, serie);
            }
                                                
            // .Result blocks until the request finishes. On status 200, mensagem is both the saved
            // and the returned XML.
            var task = RequisitarWebServerAsync(endpoint, "", RequisicaoSigissWeb.verbo.Get, token, proxy, usuarioProxy, senhaProxy);
            retMensagem = task.Result.mensagem;
            cStat = task.Result.cStat;
            if (cStat == 200)
            {
                // A failed save sets cStatGravacao to -92 while the XML is still returned.
                if (pathXML != "")
                {
                    if (!ManipulaArquivos.GravarArquivo(out msgResulGravacao, task.Result.mensagem, pathXML))
                    {
                        cStatGravacao = -92;
                    }
                }
                retMensagem = "XML obtido com sucesso.";
                return task.Result.mensagem;
            }
            else
            {
                // An HTML error page is reduced to its title, which relies on a closing title tag
                // following the opening one. For example, a page whose title is HTTP Status 404 –
                // Not Found leaves 404 – Not Found.
                if (retMensagem.Contains("<title>"))
                {
                    retMensagem = retMensagem.Substring(retMensagem.IndexOf("<title>")+7,retMensagem.IndexOf("</title>")- retMensagem.IndexOf("<title>")- 7).Replace("HTTP Status","").Trim();
                }
                return "";
            }
        }

        /// <summary>
        /// Returns true to stop the call. Each check sets its own cStat, counting down from 99 to
        /// 89, and the first failure wins.
        /// </summary>
        private bool ValidaEnviarBuscarXMLNFSeSigissWeb(string nomeFuncao, int notaFiscal, string serie, string CNPJCPFPrestador,
                                                     string pw, ref string msgResultado, int tipoAmbiente, out int cStat, String pathXML, int cdMunicipio)
        {
            cStat = 0;
            if (notaFiscal <= 0)
            {
                msgResultado = nomeFuncao + " o número da NFS-e não foi informado ou não é válido.";
                cStat = 99;
                return true;
            }
            if (string.IsNullOrEmpty(serie))
            {
                msgResultado = nomeFuncao + " a série da NFS-e não foi informada ou não é válida.";
                cStat = 98;
                return true;
            }
            if (string.IsNullOrEmpty(CNPJCPFPrestador))
            {
                msgResultado = nomeFuncao + " CNPJ do prestador não foi informado ou não é válido.";
                cStat = 97;
                return true;
            }
            if (string.IsNullOrEmpty(pw))
            {
                msgResultado = nomeFuncao + " senha não foi informado.";
                cStat = 96;
                return true;
            }
            if (tipoAmbiente != Status.PRODUCAO && tipoAmbiente != Status.HOMOLOGACAO)
            {
                msgResultado = nomeFuncao + " o código de tipo de ambiente não é válida.";
                cStat = 95;
                return true;
            }
            // The path must end in .XML in any letter case; for example, nota.xml passes and
            // nota.txt fails.
            if (String.IsNullOrEmpty(pathXML) || !pathXML.ToUpper().EndsWith(".XML"))
            {
                msgResultado = nomeFuncao + " local onde o arquivo XML será salvo não foi informado ou não é válido.";
                cStat = 91;
                return true;
            }
            if (!Directory.Exists(Path.GetDirectoryName(pathXML)))
            {
                msgResultado = nomeFuncao + " o diretório '" + Path.GetDirectoryName(pathXML) +"' informado não foi localizado.";
                cStat = 90;
                return true;
            }
            // Counts the characters of the decimal form: 3503307 passes, and 350330 gives 6 and
            // fails.
            if (cdMunicipio.ToString().Length != 7)
            {
                msgResultado = nomeFuncao + " o código do município de ser informado no parâmetro icMunicipio com 7 dígitos!";
                cStat = 89;
                return false;
            }
            return false;
        }
    }
}
