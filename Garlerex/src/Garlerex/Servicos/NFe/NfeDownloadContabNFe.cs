/*
 * Declares an internal class whose one member is a field holding a new NFe_Util_2G.Util.
 */
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using Util;

namespace Garlerex.Servicos.NFe
{
    internal class NfeDownloadContabNFe
    {
        NFe_Util_2G.Util nfe = new NFe_Util_2G.Util();        
    }
}
