// Stand-in (substituto) da biblioteca CT-e CTe_Util do fabricante, escrito para este projeto.
// NÃO é a biblioteca real: a validação aqui não usa os schemas XSD; confere o XML bem formado,
// a raiz e o namespace, os grupos/campos obrigatórios do leiaute 4.00 para o tipo de documento,
// o Id (chave com DV) e o modelo.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using static CTe_Util.Comum;

namespace CTe_Util
{
    public partial class Util
    {
        // tipoXML -> raiz, modelo, regras "caminho/item item|alternativa ..." (itens obrigatórios dentro do caminho).
        private static readonly string[][] Leiautes =
        {
            null,
            new[] { "CTe", "57", "infCte/ide/cUF cCT CFOP natOp mod serie nCT dhEmi tpImp tpEmis cDV tpAmb tpCTe procEmi verProc cMunEnv xMunEnv UFEnv modal tpServ cMunIni xMunIni UFIni cMunFim xMunFim UFFim retira indIEToma toma3|toma4",
                "infCte/emit/CNPJ|CPF IE xNome enderEmit CRT", "infCte/vPrest/vTPrest vRec", "infCte/imp/ICMS", "infCte/infCTeNorm|infCteComp" },
            new[] { "CTeOS", "67", "infCte/ide/cUF cCT CFOP natOp mod serie nCT dhEmi tpImp tpEmis cDV tpAmb tpCTe procEmi verProc cMunEnv xMunEnv UFEnv modal tpServ indIEToma",
                "infCte/emit/CNPJ IE xNome enderEmit CRT", "infCte/toma/CNPJ|CPF xNome", "infCte/vPrest/vTPrest vRec", "infCte/imp/ICMS", "infCte/infCTeNorm|infCteComp" },
            new[] { "GTVe", "64", "infCte/ide/cUF cCT mod serie nCT dhEmi tpImp tpEmis cDV tpAmb tpCTe verProc",
                "infCte/emit/CNPJ IE xNome enderEmit", "infCte/rem/CNPJ|CPF xNome", "infCte/dest/CNPJ|CPF xNome", "infCte/detGTV" },
            new[] { "eventoCTe", "", "infEvento/cOrgao tpAmb CNPJ|CPF chCTe dhEvento tpEvento nSeqEvento detEvento" },
        };

        /// <summary>
        /// Valida o XML (texto) pelo tipo: 1 = CT-e, 2 = CT-e OS, 3 = GTV-e, 4 = evento do CT-e.
        /// 0 = válido; 1 = com erros (qtdeErros, erros: um por linha); 2 = XML mal formado; 3 = tipo desconhecido.
        /// </summary>
        public int ValidaXML(string xml, int tipoXML, ref string msg, ref int qtdeErros, ref string erros)
        {
            qtdeErros = 0;
            erros = "";
            if (tipoXML < 1 || tipoXML >= Leiautes.Length)
            {
                msg = "Tipo de XML " + tipoXML + " desconhecido (1 = CT-e, 2 = CT-e OS, 3 = GTV-e, 4 = evento).";
                return 3;
            }
            string[] leiaute = Leiautes[tipoXML];
            XElement x;
            try { x = Ler(xml); }
            catch (System.Exception ex)
            {
                msg = "XML mal formado.";
                qtdeErros = 1;
                erros = ex.Message;
                return 2;
            }
            var lista = new List<string>();
            if (x.Name != NS + leiaute[0])
                lista.Add("Raiz esperada: " + leiaute[0] + " no namespace " + NS + " (encontrada: " + x.Name + ").");
            foreach (string regra in leiaute.Skip(2))
            {
                int barra = regra.LastIndexOf('/');
                XElement grupo = regra.Substring(0, barra).Split('/').Aggregate(x, (e, n) => e?.Elements().FirstOrDefault(f => f.Name.LocalName == n));
                if (grupo == null)
                {
                    lista.Add("Grupo obrigatório ausente: " + regra.Substring(0, barra));
                    continue;
                }
                foreach (string item in regra.Substring(barra + 1).Split(' '))
                    if (!item.Split('|').Any(n => grupo.Elements().Any(f => f.Name.LocalName == n)))
                        lista.Add("Campo/grupo obrigatório ausente: " + regra.Substring(0, barra) + "/" + item);
            }
            XElement inf = x.Elements().FirstOrDefault();
            string chave = leiaute[1] == "" ? Valor(inf, "chCTe") : (inf?.Attribute("Id")?.Value ?? "").Replace("CTe", "");
            if (!ChaveValida(chave))
                lista.Add("Chave de acesso inválida (44 dígitos com DV módulo 11" + (leiaute[1] == "" ? "" : ", Id = \"CTe\" + chave") + "): " + chave);
            if (leiaute[1] != "" && Valor(inf?.Element(NS + "ide"), "mod") != leiaute[1])
                lista.Add("Modelo (ide/mod) deve ser " + leiaute[1] + ".");
            qtdeErros = lista.Count;
            erros = string.Join("\r\n", lista);
            msg = qtdeErros == 0 ? "XML válido." : "XML com " + qtdeErros + " erro(s) de leiaute.";
            return qtdeErros == 0 ? 0 : 1;
        }
    }
}
