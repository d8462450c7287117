/*
 * Produces the DACTe PDF for a CT-e XML file. CTeGerarDACTe trims its text options, checks that
 * the file exists, reads it and encodes most of its options into one bracketed string. It passes
 * that string, the XML and the remaining arguments to cte.geraPdfDACTE. It returns -1 when the
 * file is missing and otherwise whatever geraPdfDACTE returns, with any message in
 * retMsgResultado.
 */
using System;

namespace Garlerex.Servicos.CTe
{
    internal class GerarDACTe
    {
        private CTe_Util.Util cte = new CTe_Util.Util();

        #region Métodos internos
        internal int CTeGerarDACTe(
                                  string arquivoXMLCTe,
                                  string dadosEmissor,
                                  string quadroRecibo,
                                  string visualizar,
                                  string nomeArquivoPDF,
                                  string pastaPDF,
                                  string rodape,
                                  int copias,
                                  bool comFatura,
                                  string textoMensagem,
                                  bool semQuadroEmitente,
                                  bool sumatraPDF,
                                  string mensagemRecibo,
                                  string marcaDaguaXML,
                                  int altQuadroRecibo,
                                  string dadosEmissorXML,
                                  bool obsContribuinte,
                                  bool obsFisco,
                                  bool mostrarDadosToma,
                                  string EPEC,
                                  string caractereCRLF,
                                  out string retMsgResultado
                                  )
        {
            retMsgResultado = "";

            arquivoXMLCTe = arquivoXMLCTe.Trim();
            dadosEmissor = dadosEmissor.Trim();
            quadroRecibo = quadroRecibo.Trim();
            nomeArquivoPDF = nomeArquivoPDF.Trim();
            pastaPDF = pastaPDF.Trim();
            rodape = rodape.Trim();
            textoMensagem = textoMensagem.Trim();
            mensagemRecibo = mensagemRecibo.Trim();
            marcaDaguaXML = marcaDaguaXML.Trim();
            dadosEmissorXML = dadosEmissorXML.Trim();
            EPEC = EPEC.Trim();
            caractereCRLF = caractereCRLF.Trim();

            // Each enabled option adds one bracketed tag, while options that are empty, false or
            // out of range add nothing. For example, nomeArquivoPDF "a.pdf", rodape "x", copias 2
            // and everything else off give "[ARQUIVO= a.pdf][RODAPE=x][IMPRIMIR=2]".
            string outros1;

            // The validation message goes straight into retMsgResultado.
            bool dadosInvalidos = ValidaGerarDACTe("CTeGeraDACTe:", arquivoXMLCTe, out retMsgResultado);
            if (dadosInvalidos) return -1;

            string strXMLCTe = System.IO.File.ReadAllText(arquivoXMLCTe);

            // Without a file name the tag [CTeId.PDF] is sent instead of an ARQUIVO tag.
            if (!string.IsNullOrEmpty(nomeArquivoPDF)) outros1 = "[ARQUIVO= " + nomeArquivoPDF + "]"; else outros1 = "[CTeId.PDF]";
            if (!string.IsNullOrEmpty(pastaPDF)) outros1 += "[PASTA=" + pastaPDF + "]";
            // An empty rodape is replaced by a fixed footer text that includes the current date.
            if (string.IsNullOrEmpty(rodape)) outros1 += string.Format("[RODAPE=DACTe gerado usando a CTeLibrary - Garlerex Gestao da Informacao - www.emissor-dfe.example - (C) {0} - Todos os direitos reservados.]", DateTime.Now.Date); else outros1 += "[RODAPE=" + rodape + "]";
            // Copies are passed only for 1 to 5, so 0 or 6 leave the tag out.
            if (copias > 0 && copias < 6) outros1 += string.Format("[IMPRIMIR={0}]", copias);
            if (comFatura) outros1 += "[COM FATURA]";
            if (!string.IsNullOrEmpty(textoMensagem)) outros1 += "[MENSAGEM=" + textoMensagem + "]";
            if (semQuadroEmitente) outros1 += "[SEM QUADRO EMITENTE]";
            if (sumatraPDF) outros1 += "[SumatraPDF]";
            if (!string.IsNullOrEmpty(mensagemRecibo)) outros1 += "[MENSAGEMRECIBO=" + mensagemRecibo + "]";
            if (!string.IsNullOrEmpty(marcaDaguaXML)) outros1 += "[MarcaDagua=" + marcaDaguaXML + "]";
            // The receipt box height is passed only for 18 to 40.
            if (altQuadroRecibo > 17 && altQuadroRecibo < 41) outros1 += string.Format("[AltQuadroRECIBO={0}]", altQuadroRecibo);
            if (!string.IsNullOrEmpty(dadosEmissorXML)) outros1 += "[DadosEmissor=" + dadosEmissorXML + "]";
            if (obsContribuinte) outros1 += "[OBSCONTRIBUINTE]";
            if (obsFisco) outros1 += "[OBSFISCO]";
            if (mostrarDadosToma) outros1 += "[MOSTRADADOSTOMADOR]";
            if (!string.IsNullOrEmpty(EPEC)) outros1 += "[EPEC=" + EPEC + "]";
            if (!string.IsNullOrEmpty(caractereCRLF)) outros1 += "[SALTALINHA=" + caractereCRLF + "]";

            // visualizar is passed as received, without trimming.
            int pResul = cte.geraPdfDACTE(strXMLCTe, dadosEmissor, quadroRecibo, visualizar, outros1, ref retMsgResultado);

            return pResul;
        }
        /// <summary>
        /// Returns true when the path is empty or no file exists there; msgResultado is cleared
        /// first because it is an out parameter.
        /// </summary>
        private bool ValidaGerarDACTe(string NOME_FUNCAO, string arquivoXMLCTe, out string msgResultado)
        {
            msgResultado = "";
            if (String.IsNullOrEmpty(arquivoXMLCTe) || !System.IO.File.Exists(arquivoXMLCTe))
            {
                msgResultado = NOME_FUNCAO + " O arquivo '" + arquivoXMLCTe + "' não foi encontrado. Verifique se o caminho é válido!";
                return true;
            }
            return false;
        }
        #endregion

    }
}
