using NFSe_Util;
using Xunit;

namespace Garlerex.Tests
{
    /// <summary>NFSe_Util.Util, criada como o programa cliente a cria: assinatura por URI, lotes DSF e São Paulo, licença.</summary>
    public class NFSeUtilLoteTests
    {
        readonly NFSeLibrary_Interface nfse = new NFSe_Util.Util();

        [Fact]
        public void AssinarURI_assina_o_elemento_da_referencia()
        {
            string xml = "<Rps xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><InfDeclaracaoPrestacaoServico Id=\"rps1A\"><Competencia>2024-05-10</Competencia></InfDeclaracaoPrestacaoServico></Rps>";
            string assinado = nfse.AssinarURI(xml, "rps1A", Comum.Certificado, out int cResultado, out string msg);

            Assert.Equal(5300, cResultado);
            Assert.True(Comum.AssinaturaConfere(assinado, "#rps1A"), msg);
        }

        [Fact]
        public void GeraLoteRPSDSF_gera_o_lote_assinado_com_o_codigo_da_cidade()
        {
            string lote = nfse.geraLoteRPSDSF(Comum.LoteTXT("lote_v1.txt", "3509502"), "45", "11222333000181", "EMPRESA TESTE LTDA",
                Comum.Certificado, "3509502", out int resultado, out string msg, out string erros, "");

            Assert.True(resultado == 5800, msg + erros);
            Assert.Contains("<CodCidade>6291</CodCidade>", lote);
            Assert.True(Comum.AssinaturaConfere(lote), "assinatura do lote");
        }

        [Fact]
        public void GeraLoteRPSSP_assina_cada_RPS_e_o_pedido()
        {
            string lote = nfse.geraLoteRPSSP(Comum.LoteTXT("lote_v1.txt", "3550308"), "7", "11222333000181", Comum.Certificado, "3550308",
                out int resultado, out string msg, out string erros, "");

            Assert.True(resultado == 5800, msg + erros);
            Assert.Contains("<Cabecalho Versao=\"1\"", lote);
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(lote, "<Assinatura>").Count);
            Assert.True(Comum.AssinaturaConfere(lote));
        }

        [Fact]
        public void GeraLoteRPSSP2_le_o_leiaute_v2_e_recusa_o_v1()
        {
            string lote = nfse.geraLoteRPSSP2(Comum.LoteTXT("lote_v2.txt", "3550308"), "8", "11222333000181", Comum.Certificado, "3550308",
                out int resultado, out string msg, out string erros, "");
            Assert.True(resultado == 5800, msg + erros);
            Assert.Contains("<Cabecalho Versao=\"2\"", lote);
            Assert.True(Comum.AssinaturaConfere(lote));

            nfse.geraLoteRPSSP2(Comum.LoteTXT("lote_v1.txt", "3550308"), "8", "11222333000181", Comum.Certificado, "3550308",
                out resultado, out msg, out erros, "");
            Assert.Equal(5806, resultado);
        }

        [Fact]
        public void Erros_de_entrada_dos_geradores_e_da_assinatura()
        {
            // município que não é da família DSF
            nfse.geraLoteRPSDSF(Comum.LoteTXT("lote_v1.txt", "3106200"), "45", "11222333000181", "EMPRESA", Comum.Certificado, "3106200",
                out int resultado, out string msg, out string erros, "");
            Assert.Equal(5810, resultado);

            // a referência não existe no XML
            nfse.AssinarURI("<Rps><Inf Id=\"a\"/></Rps>", "b", Comum.Certificado, out resultado, out msg);
            Assert.Equal(5308, resultado);
        }

        [Fact]
        public void Licenca_homologacao_passa_e_producao_sem_chave_e_recusada()
        {
            string msgDados = "";
            // produção sem chave: para na licença, antes de procurar o endereço
            nfse.ConsultaSituacaoLoteRPS("3106200", Comum.Certificado, 1, "1.00", ref msgDados, out int cResultado, out string msg,
                "11222333000181", "12345", "123", out _, out _, out _, "", "", "", "");
            Assert.Equal(5603, cResultado);

            // homologação: passa a licença e chega à tabela de endereços (sem endereço para este município)
            nfse.ConsultaSituacaoLoteRPS("3106200", Comum.Certificado, 2, "1.00", ref msgDados, out cResultado, out msg,
                "11222333000181", "12345", "123", out _, out _, out _, "", "", "", "");
            Assert.Equal(5203, cResultado);
        }
    }
}
