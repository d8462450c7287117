using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;
using Servidores;
using Xunit;

namespace Garlerex.Tests
{
    /// <summary>O que os testes compartilham: o certificado de teste, pastas de trabalho, os dados de entrada e a tabela de URLs.</summary>
    static class Comum
    {
        public static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string ArquivoPfx = Path.Combine(Base, "Dados", "certificado.pfx");
        public static readonly string Certificado = "ARQUIVO|" + ArquivoPfx + "|1234";
        /// <summary>Portas dos servidores substitutos; as mesmas de Dados/WSNFSE.xml e do App.config.</summary>
        public const int PortaHttp = 18089, PortaSmtp = 18025;

        /// <summary>
        /// As bibliotecas procuram NFSE_Util\ na pasta Path.GetDirectoryName(BaseDirectory), a pasta do programa
        /// cliente; no host de testes ela pode ser a pasta acima da saída. A tabela de URLs dos testes (127.0.0.1)
        /// substitui a que vem com o código.
        /// </summary>
        static Comum()
        {
            string programa = Path.GetDirectoryName(Base);
            foreach (string pasta in new[] { "NFSE_Util", "NFSe_Util" })
            {
                string origem = Path.Combine(Base, pasta);
                if (!Directory.Exists(origem)) continue;
                foreach (string arquivo in Directory.GetFiles(origem, "*", SearchOption.AllDirectories))
                {
                    string alvo = Path.Combine(programa, pasta) + arquivo.Substring(origem.Length);
                    Directory.CreateDirectory(Path.GetDirectoryName(alvo));
                    File.Copy(arquivo, alvo, true);
                }
            }
            // o Garlerex lê a mesma tabela como wsNFSE.xml/.xsd, que num disco que distingue maiúsculas são outros nomes
            string url = Path.Combine(programa, "NFSE_Util", "NFSE_URL");
            foreach (string nome in new[] { "WSNFSE.xml", "wsNFSE.xml" })
                File.Copy(Path.Combine(Base, "Dados", "WSNFSE.xml"), Path.Combine(url, nome), true);
            File.Copy(Path.Combine(url, "WSNFSE.xsd"), Path.Combine(url, "wsNFSE.xsd"), true);

            // O Settings do Mono lê o .config do assembly de entrada, que o host de testes não tem: os endereços do
            // App.config (applicationSettings) são passados a cada Properties.Settings como um programa cliente os teria.
            XDocument config = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            foreach (XElement secao in config.Root.Element("applicationSettings").Elements())
            {
                string classe = secao.Name.LocalName;
                Type tipo = Type.GetType(classe + ", " + classe.Substring(0, classe.IndexOf('.')), true);
                var settings = (ApplicationSettingsBase)tipo.GetProperty("Default").GetValue(null);
                foreach (XElement e in secao.Elements("setting"))
                    settings[(string)e.Attribute("name")] = e.Element("value").Value;
            }
        }

        public static string Dado(string nome) => File.ReadAllText(Path.Combine(Base, "Dados", nome));

        public static string NovaPasta()
        {
            string pasta = Path.Combine(Path.GetTempPath(), "garlerex-testes", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            return pasta;
        }

        /// <summary>Lote TXT de exemplo com o município da prestação trocado (posição 2315, 7 caracteres).</summary>
        public static string LoteTXT(string arquivo, string cMunicipio)
        {
            string[] linhas = Dado(arquivo).Replace("\r", "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < linhas.Length; i++)
                linhas[i] = linhas[i].Substring(0, 2314) + cMunicipio + linhas[i].Substring(2321);
            return string.Join("\r\n", linhas);
        }

        /// <summary>Confere a primeira assinatura XML-DSig do documento (ou a de referência URI informada).</summary>
        public static bool AssinaturaConfere(string xml, string uri = null)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            foreach (XmlElement sig in doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl))
            {
                SignedXml signed = new SignedXml(doc);
                signed.LoadXml(sig);
                if (uri != null && ((Reference)signed.SignedInfo.References[0]).Uri != uri) continue;
                return signed.CheckSignature();
            }
            return false;
        }
    }

    /// <summary>Os servidores substitutos (stubs/Servidores) em 127.0.0.1, um par por execução dos testes.</summary>
    public sealed class ServidoresFixture : IDisposable
    {
        public readonly ServidorHttp Http = new ServidorHttp(Comum.PortaHttp);
        public readonly ServidorSmtp Smtp;
        readonly X509Certificate2 certificado = new X509Certificate2(Comum.ArquivoPfx, "1234");

        public ServidoresFixture()
        {
            Smtp = new ServidorSmtp(Comum.PortaSmtp, certificado);
            // o SMTP substituto usa o certificado de teste, autoassinado: só ele é aceito além dos válidos
            ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, erros) =>
                erros == System.Net.Security.SslPolicyErrors.None || c.GetCertHashString() == certificado.Thumbprint;
        }

        public void Dispose()
        {
            Http.Dispose();
            Smtp.Dispose();
        }
    }

    [CollectionDefinition("Servidores")]
    public class ServidoresColecao : ICollectionFixture<ServidoresFixture> { }
}
