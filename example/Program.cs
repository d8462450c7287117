using System;
using System.IO;
using CTe_DLL.DLL;
using NFe_DLL.Dll;
using NFSe_DLL.Dll;

// Exemplo do papel do programa cliente (ERP): cria as classes COM como um cliente COM faria e executa
// um serviço de cada uma que não precisa de servidor.
// Uso: Exemplo.exe "ARQUIVO|<pfx>|<senha>" <cte.xml> <nfse.xml> [tag atributo]
// (CTeAssinar grava o CT-e assinado sobre o próprio arquivo; a NFS-e assinada vai para <nfse>.assinado.xml.)
class Programa
{
    static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.WriteLine("uso: Exemplo.exe \"ARQUIVO|<pfx>|<senha>\" <cte.xml> <nfse.xml> [tag atributo]");
            return 1;
        }
        string certificado = args[0], arquivoCTe = args[1], arquivoNFSe = args[2];
        string tag = args.Length > 3 ? args[3] : "", atributo = args.Length > 4 ? args[4] : "";
        string msgResultado, xml;
        int cStat;

        NFeDLL nfe = new NFeDLL();
        bool ok = nfe.GerarHashCSRT("11222333000181", "Contato Teste", "contato@empresa.com.br", "(11) 3333-4444", "01",
                                    "G8063VRTNDMO886SFNK5LDUDEI24XJ22YIPO", "35240111222333000181550010000000011000000018",
                                    out msgResultado, out xml);
        Console.WriteLine("NFeDLL.GerarHashCSRT: " + ok + " " + msgResultado + Environment.NewLine + xml + Environment.NewLine);

        CTeDLL cte = new CTeDLL();
        ok = cte.CTeAssinar(arquivoCTe, out cStat, out msgResultado, out xml, certificado);
        Console.WriteLine("CTeDLL.CTeAssinar: " + ok + " cStat=" + cStat + " " + msgResultado + Environment.NewLine + xml + Environment.NewLine);

        NFSeDLL nfse = new NFSeDLL();
        string saida = Path.ChangeExtension(Path.GetFullPath(arquivoNFSe), ".assinado.xml");
        string msgGravacao;
        int statusGravacao;
        ok = nfse.AssinarNFSe(arquivoNFSe, saida, tag, atributo, certificado, out cStat, out msgResultado, out xml, out msgGravacao, out statusGravacao);
        Console.WriteLine("NFSeDLL.AssinarNFSe: " + ok + " cStat=" + cStat + " " + msgResultado + " | " + msgGravacao + " (" + saida + ")" + Environment.NewLine + xml);
        return 0;
    }
}
