// Stand-in written for this project, not the real GTIN registry service: answers consGTIN with retConsGTIN from
// a small table of fictitious products. Codes used: 9490 found, 9494 GTIN whose check digit (or form) is wrong,
// 9495 GTIN not in the table.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Servidores
{
    public class ServicoGTIN
    {
        /// <summary>GTIN -> { xProd, NCM, CEST... (0 a 3) }. O teste pode ler ou acrescentar produtos.</summary>
        public IDictionary<string, string[]> Produtos { get; } = new Dictionary<string, string[]>
        {
            { "7891000000014", new[] { "AGUA MINERAL SEM GAS 500ML", "22011000", "0300500" } },
            { "7891000000021", new[] { "REFRIGERANTE DE COLA 2L", "22021000", "0301000", "0301100" } },
            { "7891000000038", new[] { "ARROZ BRANCO TIPO 1 5KG", "10063021" } },
            { "12345670", new[] { "CANETA ESFEROGRAFICA AZUL", "96081000" } },
        };

        internal XElement Responder(XElement pedido)
        {
            if (pedido.Name.LocalName != "consGTIN")
                return null;
            XNamespace ns = pedido.Name.Namespace;
            string gtin = Xml.V(pedido, "GTIN");
            string[] produto = Produtos.Where(p => p.Key.PadLeft(14, '0') == gtin.PadLeft(14, '0')).Select(p => p.Value).FirstOrDefault();
            int cStat = !DigitoValido(gtin) ? 9494 : produto == null ? 9495 : 9490;
            string xMotivo = cStat == 9494 ? "Rejeição: GTIN inválido (dígito verificador não confere)"
                           : cStat == 9495 ? "Rejeição: GTIN não encontrado no cadastro" : "Consulta realizada com sucesso";
            var r = new XElement(ns + "retConsGTIN", new XAttribute("versao", (string)pedido.Attribute("versao") ?? "1.00"),
                new XElement(ns + "verAplic", "SERVIDORES-TESTE"), new XElement(ns + "cStat", cStat), new XElement(ns + "xMotivo", xMotivo),
                new XElement(ns + "dhResp", DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz")), new XElement(ns + "GTIN", gtin));
            if (cStat == 9490)
                r.Add(new XElement(ns + "tpGTIN", gtin.Length), new XElement(ns + "xProd", produto[0]), new XElement(ns + "NCM", produto[1]),
                      produto.Skip(2).Select(c => new XElement(ns + "CEST", c)));
            return r;
        }

        /// <summary>Dígito verificador GS1 (módulo 10, pesos 3 e 1 a partir da direita) de GTIN-8/12/13/14.</summary>
        static bool DigitoValido(string g)
        {
            if (!new[] { 8, 12, 13, 14 }.Contains(g.Length) || !g.All(char.IsDigit))
                return false;
            int soma = 0;
            for (int i = g.Length - 2, peso = 3; i >= 0; i--, peso = 4 - peso)
                soma += (g[i] - '0') * peso;
            return (10 - soma % 10) % 10 == g[g.Length - 1] - '0';
        }
    }
}
