/*
 * Reads the file version, creation time and last write time of a file, defaulting to the library
 * DLL beside the running executable. Any failure becomes false with the exception text.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Garlerex.Util
{
    class PegaInfoArquivo
    {
        internal bool PegarInfoArquivo(ref string nomeArq, out string versaoArq, out string dataArquivo, out string dtUltAlteracao, out string msgResultado)
        {
            versaoArq = "";
            dataArquivo = "";
            dtUltAlteracao = "";
            msgResultado = "";
            try
            {
                if(string.IsNullOrEmpty(nomeArq))//não foi fornecido o nome do arq exibe infor da library de interação
                {
                    // The first command-line argument is the executable path; everything up to its
                    // last backslash plus the DLL name is written back through nomeArq.
                    string[] args = Environment.GetCommandLineArgs();
                    nomeArq = args[0].Substring(0, args[0].LastIndexOf(@"\") + 1) + @"Garlerex.dll";//pega info da library
                }
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(nomeArq);
                FileInfo fi = new FileInfo(nomeArq);

                versaoArq = myFileVersionInfo.FileVersion;
                // Both dates use DateTime.ToString, so their format follows the current culture.
                dataArquivo = fi.CreationTime.ToString();
                dtUltAlteracao = fi.LastWriteTime.ToString();
            }
            catch (Exception ex)
            {
                msgResultado = "Arquivo não localizado. (" + ex.Message + ")";
                return false;
            }
            msgResultado = "Consulta realizada com sucesso.";
            return true;
        }
    }
}
