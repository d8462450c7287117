// Stand-in program written for this project: starts the stand-in servers of stubs/Servidores (HTTP: NFS-e SOAP,
// GTIN, SigissWeb under /sigiss/; SMTP) on 127.0.0.1 for a manual run.
// Uso: Servidores.Programa.exe [portaHttp=8089] [portaSmtp=2525] [certificado.pfx senha]
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Servidores
{
    static class Programa
    {
        static void Main(string[] args)
        {
            int portaHttp = args.Length > 0 ? int.Parse(args[0]) : 8089, portaSmtp = args.Length > 1 ? int.Parse(args[1]) : 2525;
            X509Certificate2 certificado = args.Length > 2 ? new X509Certificate2(args[2], args.Length > 3 ? args[3] : "", X509KeyStorageFlags.Exportable) : null;
            using (var http = new ServidorHttp(portaHttp))
            using (var smtp = new ServidorSmtp(portaSmtp, certificado))
            {
                Console.WriteLine("NFS-e e GTIN (SOAP): " + http.Endereco + "<qualquer caminho fora de /sigiss/>");
                Console.WriteLine("SigissWeb (REST):    " + http.Endereco + "sigiss/rest/...");
                Console.WriteLine("SMTP:                127.0.0.1:" + portaSmtp + (certificado == null ? " (sem STARTTLS)" : " (STARTTLS)"));
                Console.WriteLine("Enter encerra.");
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
                Console.WriteLine(http.NFSe.Notas.Count + " NFS-e, " + http.SigissWeb.Notas.Count + " NFS-e SigissWeb, " + smtp.Mensagens.Count + " e-mails recebidos.");
            }
        }
    }
}
