using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Garlerex.Util
{
    class PadronizaJSon
    {
        /// <summary>
        /// Este método tem o objetivo de Padronizar o JSon de volta para o vórmato original para ser convertido em classes c#.
        /// Algumas APIs como Pronim retornam o JSon com nomes de chaves convertidas para Underscore ( // padronizar para PascalCase // https://pt.wikipedia.org/wiki/PascalCase, em que as chaves ficam assim na conversão = NfseProcessada vira nfse_processada), neste caso o JSon volta diferente do que foi ferado como tipo prorprieddade, aí tenho que padronizar de volta.
        /// para padronizar eu faço sempre assim: Normalmente desserializo a string json para as classes NfseRetorno do no NfseRetornoObject do pacote do NFSeLibrary> DeserializeObject (strRetorno);
        /// primeiro eu converto a str para um Dictionary<string, object> chamando o método DeserializeDictionary(string)
        /// depois eu converto o Dictionary para Dictionary fazendo essa substituição de nomes PadronizeJsonKeys e depois Serializa DeserializeDictionary para Json
        /// chamo o método Deserialize que vai converter para as classes originais novamente NfseRetorno/NfseCabecalho/NfseRetornoDetalhe e tal :).
        /// </summary>
        /// <param name="DictOriginal">parâmetro que vai passar o Dictionary original para ser tratado</param>
        /// <returns>O Dictionary deve ser retornado tratado para se padronizar para numa segunda Desserialização (em vez de Desserializar a string NfseLibrary), isso vai fazer com os nomes da propriedade originais.</returns>
        internal Dictionary<string, object> PadronizaNomeNoJson(Dictionary<string, object> DictOriginal)
        {
            // Each level gets a new dictionary, but lists are rewritten in place, so the ArrayList
            // inside DictOriginal also ends up holding the converted dictionaries.
            var newDictionary = new Dictionary<string, object>();

            foreach (var item in DictOriginal)
            {
                // Two keys that convert to the same name do not throw; the later one overwrites
                // the earlier. For example, "nfse_numero" and "nfseNumero" both become
                // "sNfseNumero".
                string novokey = TrocaNomeKey(item.Key);
                object value = item.Value;

                if (value is Dictionary<string, object> values)
                {
                    newDictionary[novokey] = PadronizaNomeNoJson(values);
                }
                else if (value is ArrayList values1)
                {
                    // Every list element must be a Dictionary<string, object>; a list of strings
                    // or numbers throws InvalidCastException at the cast.
                    ArrayList vals = new ArrayList();
                    Dictionary<string, object> dicto = new Dictionary<string, object>();

                    for (int i = 0; i < values1.Count; i++)
                    {
                        dicto = (Dictionary<string, object>)values1[i];
                        dicto = PadronizaNomeNoJson(dicto);
                        values1[i] = dicto;
                    }

                    newDictionary[novokey] = values1;
                }
                else
                {
                    newDictionary[novokey] = value;
                }
            }

            return newDictionary;
        }

        /// <summary>
        /// Este método vai trocar o nome da chave passando o nome antigo como parâmetro (recebido no método de cima por recurssion) que vai de controle de Json para número infinito de arrays.
        /// </summary>
        /// <param name="keyAntiga">recebe o nome da chave antiga do JSon como parâmetro e váo retornar ela com um nome padronizado agora normalizado em PascalCasing</param>
        /// <returns>retorna a chave já tratado</returns>
        static string TrocaNomeKey(string keyAntiga)
        {
            // Splits on '_', upper-cases the first letter of each part and prefixes "s". So
            // "nfse_processada" becomes "sNfseProcessada" and "Numero" becomes "sNumero". An empty
            // part (from a leading, trailing or doubled underscore, or an empty key) makes
            // Substring throw ArgumentOutOfRangeException.
            StringBuilder a = new StringBuilder(keyAntiga);
            string[] a2 = a.ToString().Split('_');
            a.Clear();
            a.Append("s");
            foreach (string item in a2)
            {
                a.Append(item.Substring(0, 1).ToUpper());
                a.Append(item.Substring(1));
            }
            return a.ToString();
        }
    }
}
