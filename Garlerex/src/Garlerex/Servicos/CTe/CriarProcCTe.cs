/*
 * Builds a processed CT-e document from an XML file on disk. The source path is checked and read,
 * and its text is passed with the signing and proxy details to cte.CriaProcCTe. The returned
 * string is written to the destination path only when cStat comes back as 6201 or 6217. Both paths
 * are ref parameters, so the caller gets them back trimmed.
 */
using CTe_Util;
using System.IO;
using Util;

namespace Garlerex.Servicos.CTe
{
    class CriarProcCTe
    {
        /// <summary>
        /// Per-instance helper for certificate lookup and building the processed document.
        /// </summary>
        private CTe_Util.Util cte = new CTe_Util.Util();

        internal bool CriarProcCTeLocal(string siglaWS, ref string arquivoXMLPathOrigem, out string protocolo, out int cStat,
            string nomeCertificado, out string msgResultado, out string procCTe, ref string arquivoXMLPathDestino,
            string proxy, string usuario, string senha)
        {
            protocolo = "";
            cStat = 0;
            msgResultado = "";
            procCTe = "";

            siglaWS = siglaWS.Trim();
            arquivoXMLPathOrigem = arquivoXMLPathOrigem.Trim();
            arquivoXMLPathDestino = arquivoXMLPathDestino.Trim();
            nomeCertificado = nomeCertificado.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();

            if (ValidaParametros(arquivoXMLPathOrigem, ref msgResultado, siglaWS, arquivoXMLPathDestino))
                return false;

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                int ret;
                if ((ret = cte.PegaNomeCertificado(ref nomeCertificado, ref msgResultado)) > 1)
                    return false;
            }

            // The whole file is read into memory. Existence was already confirmed by
            // ValidaParametros, so this line is reached only for a path that existed at check
            // time.
            string strXml = File.ReadAllText(arquivoXMLPathOrigem);
            // chCTe starts as null and is only an in/out slot for CriaProcCTe. Its returned value
            // is not used further here.
            string chCTe = null;
            procCTe = cte.CriaProcCTe(siglaWS, ref strXml, ref protocolo, ref chCTe, ref cStat, nomeCertificado,
                ref msgResultado, proxy, usuario, senha);

            // Any other cStat returns false without writing a file. procCTe, protocolo and
            // msgResultado are still handed back to the caller as out values.
            if (cStat != 6201 && cStat != 6217)
                return false;

            if (!ManipulaArquivo.gravarArquivo(out string msgErro, procCTe, arquivoXMLPathDestino))
            {
                // Appends the write error to the service message with "|" between them; for
                // example "A" and "B" become "A|B".
                msgResultado = string.Join("|", msgResultado, msgErro);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The source file is checked first, then the sigla, then the destination. Returns true
        /// with a message on the first failure.
        /// </summary>
        private bool ValidaParametros(string arquivoXMLPathOrigem, ref string msgResultado, string siglaWS, string arquivoXMLPathDestino)
        {
            if (!File.Exists(arquivoXMLPathOrigem))
            {
                msgResultado = "CTeCriarProco arquivo XML '" + arquivoXMLPathOrigem + "' informado não foi localizado. Verifique se o caminho é válido!";
                return true;
            }

            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "CTeCriarProc: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }

            if (string.IsNullOrEmpty(arquivoXMLPathDestino))
            {
                msgResultado = "CTeCriarProc: local onde o arquivo XML será salvo não foi informado.";
                return true;
            }

            // Path.GetDirectoryName of a bare file name such as "proc.xml" is empty, and
            // Directory.Exists("") is false. A destination must therefore include an existing
            // folder.
            if (!Directory.Exists(Path.GetDirectoryName(arquivoXMLPathDestino)))
            {
                msgResultado = "CTeCriarProc: o diretório '" + Path.GetDirectoryName(arquivoXMLPathDestino) + "' informado não foi localizado.";
                return true;
            }

            return false;
        }
    }
}
