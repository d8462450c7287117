/*
 * Writes a string to a file as UTF-8 and reports the outcome as a boolean plus a message. The
 * expected file-system exceptions become failure text instead of escaping to the caller.
 */
using System;
using System.IO;
using System.Text;

namespace Garlerex.Util
{
    class ManipulaArquivos
    {
        /// <summary>
        /// A path that names an existing directory is refused up front; any other path is created
        /// or overwritten, never appended to.
        /// </summary>
        internal static bool GravarArquivo(out string mensagem, string ConteudoSeraSalvo, string path)
        {
            //Verifica se é um diretorio válido
            if (!Directory.Exists(path))
            {
                try
                {
                    // Encoding.UTF8 makes StreamWriter write a byte order mark before the content.
                    using (StreamWriter objStreamWrite = new StreamWriter(path, false, Encoding.UTF8))
                    {
                        objStreamWrite.Write(ConteudoSeraSalvo);
                    }
                }
                catch (UnauthorizedAccessException uex)
                {
                    mensagem = uex.Message + "(" + path + ")";
                    return false;
                }
                catch (ArgumentNullException aex)
                {
                    // This catch sits before ArgumentException because ArgumentNullException
                    // derives from it; in the reverse order the compiler rejects the later clause
                    // as unreachable.
                    mensagem = aex.Message;
                    return false;
                }
                catch (ArgumentException)
                {
                    mensagem = "O caminho do arquivo " + path + " é inválido.";
                    return false;
                }
                catch (PathTooLongException plex)
                {
                    // PathTooLongException and DirectoryNotFoundException derive from IOException,
                    // so they must stay above the IOException catch to keep their messages that
                    // include the path.
                    mensagem = plex.Message + "(" + path + ")";
                    return false;
                }
                catch (DirectoryNotFoundException dex)
                {
                    mensagem = dex.Message + "(" + path + ")";
                    return false;
                }
                catch (NotSupportedException nex)
                {
                    mensagem = nex.Message;
                    return false;
                }
                catch (IOException iex)
                {
                    mensagem = iex.Message;
                    return false;
                }
            }
            else
            {
                mensagem = "Caminho informado não é válido (" + path + ").";
                return false;
            }
            mensagem = "Arquivo salvo com sucesso.";
            return true;
        }
    }
}
