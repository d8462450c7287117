/*
 * Builds infEntrega XML fragments for a list of NF-e keys separated by '|', one element per key,
 * and reports success or failure through cStat and msgResultado.
 */
using System;
using System.Xml.Linq;
namespace Garlerex.Servicos.CTe
{
    internal class GrupoInfEntrega
    {
        /// <summary>
        /// Gera o grupo infEntrega
        /// </summary>
        public string InfEntrega(string NOME_FUNCAO, string chavesNFe, out string msgResultado, out int cStat)
        {
            string infEntrega = "";
            string[] nChave = chavesNFe.Split('|');

            for (int n = 0; n < nChave.Length; n++)
            {
                // Each key must be exactly 44 characters. An empty list or a trailing '|' yields
                // an empty piece that fails here, giving cStat -99 and an empty result.
                if (nChave[n].Length != 44)
                {
                    cStat = -99;
                    msgResultado = NOME_FUNCAO + " a chave NF-e " + nChave[n] + " informada não é válida!";
                    return "";
                }
                var infEntrega1 =
                    new XElement("infEntrega",
                        new XElement("chNFe", nChave[n])
                    );
                // Fragments are concatenated with no root, so two keys give two sibling infEntrega
                // elements.
                infEntrega += infEntrega1.ToString();
            }
            cStat = 0;
            msgResultado = NOME_FUNCAO + "Grupo infEntrega gerado com sucesso.";

            return infEntrega;
        }
    }
}
