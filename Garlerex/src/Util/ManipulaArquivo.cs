/*
 * Writes and reads whole text files, reporting handled failures as a message and a bool instead of
 * throwing. gravarArquivo rejects a path that names an existing directory, then creates or
 * overwrites the file and sets a message for either outcome. LerArquivo returns the file text and
 * appends any error to the message the caller passed in.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace Util

{
    internal class ManipulaArquivo
    {
        internal static bool gravarArquivo(out string msgRetorno, string texto, string path)
        {
            // Directory.Exists is true only for an existing directory, so a path to an existing
            // file passes and that file is overwritten; a null path also passes and fails at
            // CreateText with ArgumentNullException.
            if (!Directory.Exists(path))
            {
                try
                {
                    // CreateText truncates any existing file and writes UTF-8; leaving the using
                    // block flushes and closes it before the success message is set.
                    using (StreamWriter sw = File.CreateText(path))
                    {
                        sw.Write(texto);
                    }
                }
                catch (UnauthorizedAccessException e)
                {
                    msgRetorno = e.Message;
                    return false;
                }
                catch (ArgumentNullException e)
                {
                    msgRetorno = e.Message;
                    return false;
                }
                catch (ArgumentException)
                {
                    msgRetorno = "O caminho do arquivo " + path + " é inválida.";
                    return false;
                }
                catch (PathTooLongException e)
                {
                    msgRetorno = e.Message;
                    return false;
                }
                catch (DirectoryNotFoundException e)
                {
                    msgRetorno = e.Message;
                    return false;
                }
                catch (NotSupportedException e)
                {
                    msgRetorno = e.Message;
                    return false;
                }
                catch (IOException e)
                {
                    msgRetorno = e.Message;
                    return false;
                }
            }
            else
            {
                msgRetorno = "Caminho informado não é válido (" + path + ").";
                return false;
            }

            msgRetorno = "Arquivo salvo com sucesso em " + path + ".";
            return true;
        }

        /// <summary>
        /// Messages accumulate through the ref parameter. For example, an incoming "A" and a
        /// missing file give "A|" plus the exception text, while a null or empty incoming message
        /// gets no leading separator.
        /// </summary>
        internal static bool LerArquivo(ref string msgRetorno, string pathNomeArquivo, out string conteudoArquivo)
        {
            bool fRetorno = true;
            // On failure the caller gets "" rather than null.
            conteudoArquivo = "";   //inicializa para liberar se ocorreu erro
            try
            {
                conteudoArquivo = File.ReadAllText(pathNomeArquivo);
            }
            catch (DirectoryNotFoundException pe)
            {
                if (!String.IsNullOrEmpty(msgRetorno))
                {
                    msgRetorno += "|";
                }
                msgRetorno += pe.Message;
                fRetorno = false;
            }
            catch (FileNotFoundException pe)
            {
                if (!String.IsNullOrEmpty(msgRetorno))
                {
                    msgRetorno += "|";
                }
                msgRetorno += pe.Message;
                fRetorno = false;
            }
            catch (ArgumentException ae)
            {
                if (!String.IsNullOrEmpty(msgRetorno))
                {
                    msgRetorno += "|";
                }
                msgRetorno += ae.Message;
                fRetorno = false;
            }
            catch (PathTooLongException pe)
            {
                if (!String.IsNullOrEmpty(msgRetorno))
                {
                    msgRetorno += "|";
                }
                msgRetorno += pe.Message;
                fRetorno = false;
            }
            catch (UnauthorizedAccessException ue)
            {
                if (!String.IsNullOrEmpty(msgRetorno))
                {
                    msgRetorno += "|";
                }
                msgRetorno += ue.Message;
                fRetorno = false;
            }   
            catch (IOException ioe)
            {
                if (!String.IsNullOrEmpty(msgRetorno))
                {
                    msgRetorno += "|";
                }
                msgRetorno += ioe.Message;
                fRetorno = false;
            } 
            
            return fRetorno;
        }

    }
}
