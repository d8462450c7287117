using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using NFSe_Util;
using Garlerex.Util;

namespace Garlerex.Servicos.NFSe
{
    /// <summary>
    /// Builds the São Paulo (IBGE 3550308) lote for a single RPS. The RPS's own Assinatura is
    /// re-signed, wrapped in a header and then signed as a whole.
    /// </summary>
    public class GeraLoteRPSSPSP
    {
        /// <summary>
        /// Essa função recebe um XML e cria o lote da nota para envio. No caso da cidade de São Paulo é necessáriao ter a tag Assinatura no XML.
        /// </summary>
        /// <param name="XML">Dados do XML a ser gerado o lote</param>
        /// <param name="cdMunicipio">Codigo do munícipio do emissor da nota fiscal</param>
        /// <param name="CNPJCPFPrestador">CNPJ do prestador</param>
        /// <param name="nomeCertificado">Nome do certificado para gerar a assinatura</param>
        /// <param name="sPathArquivoSaida">Caminho completo com o nome de arquivo lote a ser salvo</param>
        /// <param name="msgRetLiteral">Viarável que retorna a mensagem de retorno</param>
        /// <param name="cStat">Código de status que a função retornou</param>
        /// <param name="salvouArq">retorna true quando conseguiu salvar o arquivo no caminho informado</param>
        /// <returns>Retorna "true" quando conseguiu realizar a geração do lote da NFSe</returns>
        public bool GerarLoteRPSSPSP(ref string XML, int cdMunicipio, string CNPJCPFPrestador, string nomeCertificado, string sPathArquivoSaida, out string msgRetLiteral, out int cStat, out bool salvouArq)
        {
            msgRetLiteral = String.Empty;
            cStat = 0;
            salvouArq = false;

            if (cdMunicipio != 3550308)
            {
                msgRetLiteral = "Erro, município " + cdMunicipio + "não é suportado por esta função.";
                cStat = -1;
                return false;
            }

            CNPJCPFPrestador = TrataDados.TratarCNPJCPF(CNPJCPFPrestador);

            X509Certificate2 x509 = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgRetLiteral, out cStat, ref nomeCertificado);


            // The lookup has already filled msgRetLiteral and cStat, so they are returned as they
            // are.
            if (x509 == null)
                return false; //O certificado está vencido ou não encontrado!

            // Clears the inherited default namespace so RPS stays unqualified once it is placed
            // inside the lote root, which declares the prefeitura namespace.
            XML = XML.Replace("<RPS>", "<RPS xmlns=\"\">");
            string assinatura = ManipulaXML.BuscaConteudoTag(XML, "Assinatura", "RPS");
            string assinaturaLote = Assinatura.cSha1SP(assinatura, x509);

            var qrtAssinat = XML.Replace("<Assinatura>" + assinatura  +"</Assinatura>", "<Assinatura>" + assinaturaLote + "</Assinatura>");

            StringBuilder loteXml = new StringBuilder("<PedidoEnvioLoteRPS xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.prefeitura.sp.gov.br/nfe\">");


            loteXml.Append("<Cabecalho Versao=\"2\" xmlns=\"\">");
            if (CNPJCPFPrestador.Length == 14)
                loteXml.Append("<CPFCNPJRemetente><CNPJ>" + CNPJCPFPrestador + "</CNPJ></CPFCNPJRemetente>");
            else loteXml.Append("<CPFCNPJRemetente><CPF>" + CNPJCPFPrestador + "</CPF></CPFCNPJRemetente>");

            loteXml.Append("<transacao>true</transacao>");
            // dtInicio and dtFim both take the first 10 characters of DataEmissao, for example
            // "2024-01-05T10:00:00" gives "2024-01-05". Substring throws if the value is shorter
            // than that.
            loteXml.Append("<dtInicio>" + ManipulaXML.BuscaConteudoTag(XML, "DataEmissao", "RPS").Substring(0, 10) + "</dtInicio>");
            loteXml.Append("<dtFim>" + ManipulaXML.BuscaConteudoTag(XML, "DataEmissao", "RPS").Substring(0, 10) + "</dtFim>");
            loteXml.Append("<QtdRPS>1</QtdRPS>");
            loteXml.Append("</Cabecalho>");

            StringBuilder AddLote = new StringBuilder(loteXml.ToString() + qrtAssinat);

            AddLote.Append("</PedidoEnvioLoteRPS>");

            NFSe_Util.Util lib = new NFSe_Util.Util();

            XML = lib.Assinar(AddLote.ToString(), "", "", nomeCertificado, out cStat, out msgRetLiteral);

            // 5300 is the success code of lib.Assinar; any other code makes the method return
            // false.
            if (cStat == 5300)
            {
                salvouArq = ManipulaArquivos.GravarArquivo(out msgRetLiteral, XML, sPathArquivoSaida);
                msgRetLiteral = "Lote gerado com sucesso";
                cStat = 0;
            }
            else
            {
                msgRetLiteral = "Erro ao gerar lote do RPS.";
                return false;

            }


            return true;


        }
    }
}
