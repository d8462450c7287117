/*
 * Validates a fixed-width text batch of RPS records, posts SOAP envelopes over HTTPS with a client
 * certificate, and builds XML element strings from fixed-width field values. chamaWSHTTPS31
 * returns the raw response text and reports its outcome through cResultado and msgErro.
 * ValidaLoteRPSTXT walks the batch one line at a time and collects every problem in a
 * StringBuilder instead of stopping at the first one. It uses notNum for numeric fields, and
 * membership of cMunicipio in the TabMun* tables picks the record layout, the field offsets and
 * the accepted codes. The tag* helpers turn field text into "<prefix+name>" elements, and each one
 * either omits a blank or zero value or emits a placeholder, depending on _requerida.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Net;
using System.EnterpriseServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;

namespace NFSe_Util
{
    #region documento

    /// <summary>
    /// NFSe_Util.Util
    /// </summary>
    public partial class Util : NFSeLibrary_Interface
    {
        #region Funções de uso interno

        #region HTTPS 3.1
        /// <summary>
        /// Returns the response body as text, or "" when no body was read. The SOAP text is parsed
        /// before any network work, so malformed input ends in the outer catch with code 5018. That
        /// outer catch also receives a non-numeric timeOut from int.Parse and reports it under the
        /// same code.
        /// </summary>
        internal static string chamaWSHTTPS31(string timeOut, string mensagemSOAP, string url, string SoapAction, X509Certificate2 certificado, string proxy, string usuario, string senha, out int cResultado, out string msgErro)
        {
            string retorno = "";
            try
            {
                XmlDocument docSOAP = new XmlDocument();
                // With whitespace not preserved, the body sent at the later OuterXml call is the
                // re-serialized document, not the caller's original string, so insignificant
                // whitespace between elements is dropped.
                docSOAP.PreserveWhitespace = false;
                docSOAP.LoadXml(mensagemSOAP);
                //solicitar o pedido
                HttpWebRequest _HttpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                _HttpWebRequest.Headers.Add("SOAPAction", SoapAction);
                _HttpWebRequest.ContentType = "text/xml;charset=UTF-8";
                _HttpWebRequest.Accept = "text/xml";
                _HttpWebRequest.Method = "POST";
                // The certificate is offered during the TLS handshake as client authentication.
                _HttpWebRequest.ClientCertificates.Add(certificado);
                // A proxy is set only when an address is given. The second WebProxy argument
                // bypasses it for local addresses, and credentials are attached only when a user
                // name is present.
                if (!string.IsNullOrEmpty(proxy))
                {
                    WebProxy _proxy = new System.Net.WebProxy(proxy, true);
                    if (!string.IsNullOrEmpty(usuario))
                    {
                        _proxy.Credentials = new NetworkCredential(usuario, senha);
                    }
                    _HttpWebRequest.Proxy = _proxy;
                }

                _HttpWebRequest.Timeout = int.Parse(timeOut);

                // ServicePointManager settings are process-wide, so these values also apply to
                // every other request made later in the same process. Only TLS 1.2 is enabled.
                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.DefaultConnectionLimit = 9999;
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                //https://stackoverflow.com/questions/2859790/the-request-was-aborted-could-not-create-ssl-tls-secure-channel
                System.Net.ServicePointManager.CheckCertificateRevocationList = false;

                // The handler is added on each call and removed after both try blocks. Removal
                // works because delegates to the same static method compare equal. Concurrent
                // calls share the global callback list while they run.
                System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(ValidateRemoteCertificate3);

                try
                {
                    // ContentLength must be the UTF-8 byte count, not the character count, because
                    // accented characters take two bytes.
                    byte[] docSOAPDataStream = System.Text.Encoding.UTF8.GetBytes(docSOAP.OuterXml);
                    _HttpWebRequest.ContentLength = docSOAPDataStream.Length;
                    Stream _Stream = _HttpWebRequest.GetRequestStream();
                    _Stream.Write(docSOAPDataStream, 0, docSOAPDataStream.Length);
                    _Stream.Close();
                    HttpWebResponse objHttpWebResponse = null;
                    Stream oStreamRes = null;
                    XmlDocument docSOAPReturn = new XmlDocument();
                    // Default outcome reported until a response has actually been examined.
                    cResultado = Convert.ToInt32(TabERRO.erNFSeWSNenhumResultado);
                    msgErro = "5105 - Erro: O WS não devolveu nenhum resultado";
                    try
                    {
                        // HTTP error statuses, such as a SOAP fault returned with status 500,
                        // raise a WebException that still carries the response, so the fault body
                        // is read like a normal reply. When the exception has no response, as with
                        // a connection failure, the null check below reports 5105.
                        objHttpWebResponse = (HttpWebResponse)_HttpWebRequest.GetResponse();
                    }
                    catch (WebException _execao)
                    {
                        objHttpWebResponse = (HttpWebResponse)_execao.Response;
                    }
                    if (objHttpWebResponse != null)
                    {
                        oStreamRes = objHttpWebResponse.GetResponseStream();
                        //************************************ por memoria
                        int i = 0;
                        byte[] RetMSG = null;
                        System.Collections.ArrayList auxByte = new System.Collections.ArrayList();
                        // Reads one byte at a time into an ArrayList and stops at 10,240,000 bytes
                        // (1024000 * 10), even if the stream has more data.
                        int retByte = oStreamRes.ReadByte();
                        while ((retByte != -1) && (i < 1024000 * 10))
                        {
                            auxByte.Add((byte)retByte);
                            i++;
                            retByte = oStreamRes.ReadByte();
                        }
                        oStreamRes.Close();
                        // Pega um string do buffer que está em formato array byte
                        RetMSG = (byte[])auxByte.ToArray(typeof(byte));
                        // Reaching the cap is treated as oversize, even when the body is exactly
                        // 10,240,000 bytes. In that case retorno stays "".
                        if (i >= 1024000 * 10)
                        {
                            cResultado = Convert.ToInt32(TabERRO.erNFSeWSLimiteRetorno);
                            msgErro = "5017 - Erro: Falha ao tratar o XML de retorno do WS [tamanho do retorno maior que 10MB]";
                        }
                        else
                        {
                            cResultado = Convert.ToInt32(TabERRO.erNFSeOK);
                            msgErro = String.Format(M5000);

                            // The bytes are decoded with both the system default encoding and
                            // UTF-8, and the shorter result is kept. For example, "ç" sent as two
                            // UTF-8 bytes becomes two characters under a single-byte default code
                            // page but one under UTF-8, so the UTF-8 text wins. Pure ASCII gives
                            // equal lengths and keeps the default decoding.
                            string retornoIN = Encoding.Default.GetString(RetMSG, 0, i);

                            string retornoUTF8 = Encoding.UTF8.GetString(RetMSG, 0, i);
                            if (retornoIN.Length <= retornoUTF8.Length)
                            {
                                retorno = retornoIN;
                            }
                            else
                            {
                                retorno = retornoUTF8;
                            }
                            try
                            {
                                // Parsing here only checks that the text is well-formed. On
                                // failure the raw text is still returned, and the error code
                                // carries the parser message together with the full body.
                                docSOAPReturn.LoadXml(retorno);
                            }
                            catch (Exception e)
                            {
                                cResultado = Convert.ToInt32(TabERRO.erNFSeWSRetornoXML);
                                msgErro = "5017 - Erro: Falha ao tratar o XML de retorno do WS: MENSAGEM DE ERRO=[" + e.Message + "], RETORNO WS=[" + retorno + "]";
                            }
                        }
                    }
                    else
                    {
                        cResultado = Convert.ToInt32(TabERRO.erNFSeWSNenhumResultado);
                        msgErro = "5105 - Erro: O WS não devolveu nenhum resultado";
                    }
                }
                catch (TimeoutException e)
                {
                    cResultado = Convert.ToInt32(TabERRO.erNFSeWSTimeout);
                    msgErro = "5015 - Erro: Falha na Comunicação com o WS, tempo limite de time-out alcançado (300.000ms): " + e.Message;
                }
                catch (CryptographicException e)
                {
                    cResultado = Convert.ToInt32(TabERRO.erNFSeWSSemRespostaSSL);
                    msgErro = "5016 - Erro: Falha na conexão: Falha da Biblioteca Criptografica:[" + e.Message + "]";
                }
                catch (Exception e)
                {
                    // Any other failure during send or receive is mapped by its message text
                    // through trataConectividade, which supplies both the code and the message.
                    msgErro = trataConectividade(e.Message, out cResultado);
                }
                
            }
            catch (Exception e)
            {
                cResultado = Convert.ToInt32(TabERRO.erNFSeWSCorpoSOAP);
                msgErro = "5018 - Erro: a mensagem SOAP de entrada não é um XML válido: [" + e.Message + "]";
            }

            // Runs on every path that reaches the return, because all exceptions above are caught.
            System.Net.ServicePointManager.ServerCertificateValidationCallback -= new System.Net.Security.RemoteCertificateValidationCallback(ValidateRemoteCertificate3);

            return retorno;
        }

        #endregion HTTPS

        /// <summary>
        /// Returns true when the text is not an integer. This inverted sense is why callers write
        /// "if (notNum(...))" to log an error. Int64.Parse accepts surrounding blanks and a sign,
        /// so "   12" passes, while "12.5", "" or all blanks fail. On failure valor is 0. The line
        /// number is zero-padded, so 7 prints as "00007".
        /// </summary>
        internal static bool notNum(int _linha, string _campo, string _str, out string _msg, out long valor)
        {
            valor = 0;
            _msg = "";
            try
            {
                valor = Int64.Parse(_str);
                return (false);
            }
            catch
            {
                _msg = String.Format("Erro: Registro {0:00000} - campo {1} => [{2}] não é número", _linha, _campo, _str);
                return (true);
            }
        }

        /// <summary>
        /// Like notNum but parsed as Double under the current culture, so a decimal value passes.
        /// The out valor is returned as 0 on both paths.
        /// </summary>
        internal static bool notNum2(int _linha, string _campo, string _str, out string _msg, out long valor)
        {
            valor = 0;
            _msg = "";
            try
            {
                Double.Parse(_str);
                return (false);
            }
            catch
            {
                _msg = String.Format("Erro: Registro {0:00000} - campo {1} => [{2}] não é número", _linha, _campo, _str);
                return (true);
            }
        }

        internal static int ValidaLoteRPSTXT(string _LoteRPS, string cMunicipio, out string _CNPJ, out string _IM, out int _qRPS, out string msgResultado, out string _msgErro)
        {
            int retorno = 0;
            _msgErro = "";
            string linha = null;
            _CNPJ = "";
            _IM = "";
            _qRPS = 0;
            string _msgErroTemp;
            long _numero;
            StringBuilder sbAux = new StringBuilder();
            // ReadLine splits on \r, \n or \r\n, and a trailing line break does not yield an extra
            // empty record. An empty batch reads no lines and returns 0 with _qRPS = 0.
            StringReader objStreamReader = new StringReader(_LoteRPS);
            int tmPlus;
            int Qregistros;
            string _sRefNFSeOri, _vtDocumentosOri;
            int plusPointer;
        
            try
            {
                while ((linha = objStreamReader.ReadLine()) != null)
                {
                    // retorno is the 1-based record number used in every message. After the loop
                    // it also becomes the record count.
                    retorno++;
                    // tmPlus counts the characters added by the optional variable-length blocks.
                    // Every GINFES field placed after them is shifted right by this amount.
                    tmPlus = 0;
                    if (TabMunGINFES.IndexOf(cMunicipio) != -1)
                    {
                        _vtDocumentosOri = "";
                        _sRefNFSeOri = "";
                        plusPointer = 0;
                        // The block is taken from between the two 13-character markers. The 14 +
                        // 12 added to tmPlus equals the 26 marker characters, so a 100-character
                        // block gives tmPlus = 126. If the start marker is present without the end
                        // marker, the Substring length is negative, which throws and ends the
                        // whole validation in the outer catch.
                        if (linha.IndexOf("#sRefNFSeIni#") != -1)
                        {
                            _sRefNFSeOri = linha.Substring(linha.IndexOf("#sRefNFSeIni#") + 13, linha.IndexOf("#sRefNFSeFim#") - (linha.IndexOf("#sRefNFSeIni#") + 13));
                            tmPlus += _sRefNFSeOri.Length + 14 + 12;
                            // The gRefNFSe content must be a whole number of 50-character entries:
                            // 100 passes and 120 is reported.
                            if ((_sRefNFSeOri.Length % 50) != 0)
                            {
                                sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o tamanho do nó \"gRefNFSe\" é inválido => tamanho : " + _sRefNFSeOri.Length.ToString() + ". Seu tamanho deve ser multiplo de 50.");
                            }
                            plusPointer += 26;
                        }
                        // Same scheme with two 17-character markers (16 + 18 = 34). The content
                        // length must be a multiple of 1736.
                        if (linha.IndexOf("#vtDocumentosIni#") != -1)
                        {
                            _vtDocumentosOri = linha.Substring(linha.IndexOf("#vtDocumentosIni#") + 17, linha.IndexOf("#vtDocumentosFim#") - (linha.IndexOf("#vtDocumentosIni#") + 17));
                            tmPlus += _vtDocumentosOri.Length + 16 + 18;
                            if ((_vtDocumentosOri.Length % 1736) != 0)
                            {
                                sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o tamanho do nó \"documnetos\" é inválido => tamanho : " + _vtDocumentosOri.Length.ToString() + ". Seu tamanho deve ser multiplo de 1738.");
                            }
                            plusPointer += 34;
                        }
                        // With both blocks and their markers removed, a GINFES line must be
                        // exactly 3623 characters. For example, a 3749-character line with a
                        // 100-character gRefNFSe block gives 3749 - 100 - 26 = 3623 and passes.
                        if ((linha.Length - _sRefNFSeOri.Length - _vtDocumentosOri.Length - plusPointer) != 3623)
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " com tamanho inválido <> 3623 (desconsiderando os nós gRefNFSe e documnetos) => tamanho : " + (linha.Length - _sRefNFSeOri.Length - _vtDocumentosOri.Length).ToString());
                        }
                    }
                    // Qregistros is the number of complete 130-character item blocks after the
                    // 3053-character base record. A 3313-character line gives (3313 - 3053) / 130
                    // = 2, and a 3100-character line gives 47 / 130 = 0.
                    Qregistros = linha.Length - 3053;
                    if (Qregistros > 0)
                    {
                        Qregistros = Qregistros / 130;
                    }
                    else
                    {
                        Qregistros = 0;
                    }

                    // Only the first matching length branch reports, and the field checks in the
                    // final else run only when none of them matched. The GINFES length error above
                    // does not block this chain, so those lines still get field checks.
                    if (linha.Length < 3053)
                    {
                        if (TabMunSimplISS.IndexOf(cMunicipio) == -1)
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " com tamanho inválido <> 3053 => tamanho : " + linha.Length.ToString());
                        }
                        else
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " com tamanho inválido <> 3183 => tamanho : " + linha.Length.ToString());
                        }
                    }
                    else
                        if ((linha.Length > 3053) && (TabMunSimplISS.IndexOf(cMunicipio) == -1) && (TabMunGINFES.IndexOf(cMunicipio) == -1))
                    {
                        sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " com tamanho inválido <> 3053 => tamanho : " + linha.Length.ToString());
                    }
                    else
                            if ((TabMunSimplISS.IndexOf(cMunicipio) > 0) && (Qregistros == 0))
                    {
                        sbAux.AppendLine("Erro: Registro " + retorno.ToString() + String.Format(" com tamanho inválido <> {0} para cidades usuárias do SimplISS => tamanho deve ser maior que 3053 em multiplos de 130 ", (Qregistros * 130) + 3053));
                    }
                    else
                    {
                        if (retorno == 1)
                        {
                            if (TabMunGINFES.IndexOf(cMunicipio) > -1)
                            {    
                                _CNPJ = linha.Substring(2501 + tmPlus, 14).Trim();
                                _IM = linha.Substring(2515 + tmPlus, 15).Trim();
                            }
                            else
                            {
                                _CNPJ = linha.Substring(2321, 14).Trim();
                                _IM = linha.Substring(2335, 15).Trim();
                            }
                        }
                        else
                        {
                            int deslocPrestador = (TabMunGINFES.IndexOf(cMunicipio) > -1) ? (2501 - 2321) + tmPlus : 0;
                            if (_CNPJ != linha.Substring(2321 + deslocPrestador, 14).Trim())
                            {
                                sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o CNPJ Prestador (" + (2322 + deslocPrestador).ToString() + ",14) [" + linha.Substring(2321 + deslocPrestador, 14).Trim() + "] diverge do CNPJ do 1º Registro : " + _CNPJ);
                            }
                            if (_IM != linha.Substring(2335 + deslocPrestador, 15).Trim())
                            {
                                sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " a Inscrição Municipal do Prestador (" + (2336 + deslocPrestador).ToString() + ",15) [" + linha.Substring(2335 + deslocPrestador, 15).Trim() + "] <> diverge da Inscrição Municipal do 1º Registro : " + _IM);
                            }
                        }
                        // Field labels give 1-based (start,length) pairs, while Substring takes
                        // 0-based starts. So "(1,15)" reads Substring(0, 15).
                        if (notNum(retorno, "Numero do RPS (1,15)", linha.Substring(0, 15), out _msgErroTemp, out _numero))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }

                        // The series is checked only when cMunicipio is found past the first
                        // character of TabMunpBH.
                        if (TabMunpBH.IndexOf(cMunicipio) > 0)
                        {
                            if (notNum(retorno, "Serie do RPS (16,5)", linha.Substring(15, 5), out _msgErroTemp, out _numero))
                            {
                                sbAux.AppendLine(_msgErroTemp);
                            }
                        }
                        // The tested text is a single character, so this is a membership test for
                        // the codes 1, 2 and 3.
                        if ("123".IndexOf(linha.Substring(20, 1)) == -1)
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o tipo do RPS (21,1) [" + linha.Substring(20, 1).Trim() + "] é inválido !");
                        }
                        long _anoEmissao;
                        if (notNum(retorno, "Ano de Emissão (22,4)", linha.Substring(21, 4), out _msgErroTemp, out _anoEmissao))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }

                        // A non-numeric year leaves _anoEmissao at 0, so it also fails this check
                        // and produces two messages for one field.
                        if (_anoEmissao < 2009)
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o Ano de Emissão (22,4) [" + linha.Substring(21, 4).Trim() + "] < 2009.");
                        }
                        // Expected layout from 1-based position 22 is YYYY-MM-DDTHH:MM:SS, with
                        // the separators checked one by one.
                        if ((linha.Substring(25, 1) != "-"))
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o primeiro caracter de separação do data (26,1) [" + linha.Substring(25, 1).Trim() + "] é inválido !");
                        }

                        long _MesEmissao;
                        if (notNum(retorno, "Mês de Emissão (27,2) ", linha.Substring(26, 2), out _msgErroTemp, out _MesEmissao))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }

                        if ((_MesEmissao < 1) || (_MesEmissao > 12))
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o Mês de emissão (27,2) [" + linha.Substring(26, 2).Trim() + "] < 1 ou > 12.");
                        }
                        if ((linha.Substring(28, 1) != "-"))
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o segundo caracter de separação do data (29,1) [" + linha.Substring(28, 1).Trim() + "] é inválido !");
                        }

                        long _DiaEmissao;
                        if (notNum(retorno, "Dia de Emissão (30,2) ", linha.Substring(29, 2), out _msgErroTemp, out _DiaEmissao))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }

                        if ((_DiaEmissao < 0) || (_DiaEmissao > 31))
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o dia de emissão (30,2) [" + linha.Substring(29, 2).Trim() + "] inválido! ");
                        }

                        // Padding with spaces makes only whole tokens match: month 4 finds " 4 ",
                        // while month 1 finds no " 1 " inside " 11 ". Day 31 in April, June,
                        // September or November is reported.
                        if ((" 4 6 9 11 ".IndexOf(" " + _MesEmissao.ToString() + " ") > -1) && (_DiaEmissao > 30))
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o dia de emissão (30,2) [" + linha.Substring(29, 2).Trim() + "] inválido! ");
                        }
                        // Rejects February days from 30 upward in years not divisible by 4. For
                        // example, 2023-02-30 is reported.
                        if ((_MesEmissao == 2) && (_DiaEmissao > 28) && ((_anoEmissao % 4) > 0) && (_DiaEmissao != 29))
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o dia de emissão (30,2) [" + linha.Substring(29, 2).Trim() + "] inválido! ");
                        }
                        if (linha.Substring(31, 1) != "T")
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o caracter de separação do data da hora (32,1) [" + linha.Substring(31, 1).Trim() + "] é inválido !");
                        }
                        // From here _DiaEmissao holds the hour, _MesEmissao the minutes and
                        // _anoEmissao the seconds. Any new check that needs the date must be
                        // placed before this reuse.
                        if (notNum(retorno, "Hora de Emissão (33,2) ", linha.Substring(32, 2), out _msgErroTemp, out _DiaEmissao))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }
                        if (_DiaEmissao > 23)
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " a hora da emissão (33,2) [" + linha.Substring(32, 2).Trim() + "] inválida! ");
                        }

                        if (linha.Substring(34, 1) != ":")
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o primeiro caracter de separação da hora (35,1) [" + linha.Substring(34, 1).Trim() + "] é inválido !");
                        }
                        if (notNum(retorno, "Minutos de Emissão (36,2) ", linha.Substring(35, 2), out _msgErroTemp, out _MesEmissao))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }
                        if (_MesEmissao > 59)
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " os minutos da hora da emissão (36,2) [" + linha.Substring(35, 2).Trim() + "] inválida! ");
                        }

                        if (linha.Substring(37, 1) != ":")
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o segundo caracter de separação da hora (38,1) [" + linha.Substring(37, 1).Trim() + "] é inválido !");
                        }
                        if (notNum(retorno, "Segundos de Emissão (39,2) ", linha.Substring(38, 2), out _msgErroTemp, out _anoEmissao))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }
                        if (_anoEmissao > 59)
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " os segundos da hora de emissão (39,2) [" + linha.Substring(38, 2).Trim() + "] inválida! ");
                        }

                        // The accepted Natureza da Operação codes depend on the first table that
                        // contains cMunicipio, in this order: Publica, Thema, Betha, then the
                        // default set 1 to 6.
                        if (TabMunPublica.IndexOf(cMunicipio) > -1)
                        {
                            if ("123456789Aabcdefghijk".IndexOf(linha.Substring(40, 1)) == -1)
                            {
                                sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " a código da Natureza da Operação (41,1) [" + linha.Substring(40, 1).Trim() + "] é inválida !");
                            }
                        }
                        else
                        if (TabMunThema.IndexOf(cMunicipio) > 0)
                        {
                            if ("123456789ABCDEFG".IndexOf(linha.Substring(40, 1)) == -1)
                            {
                                sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " a código da Natureza da Operação (41,1) [" + linha.Substring(40, 1).Trim() + "] é inválida !");
                            }
                        }
                        else
                            if (TabMunBetha.IndexOf(cMunicipio) > 0)
                        {
                            if ("12345678".IndexOf(linha.Substring(40, 1)) == -1)
                            {
                                sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " a código da Natureza da Operação (41,1) [" + linha.Substring(40, 1).Trim() + "] é inválida !");
                            }
                        }
                        else
                            if ("123456".IndexOf(linha.Substring(40, 1)) == -1)
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " a código da Natureza da Operação (41,1) [" + linha.Substring(40, 1).Trim() + "] é inválida !");
                        }

                        if ("".IndexOf(cMunicipio) > -1)
                        {
                            if ("123456789".IndexOf(linha.Substring(41, 1)) == -1)
                            {
                                sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o código do Regime Especial de Tributação (42,1) [" + linha.Substring(3140, 1).Trim() + "] é inválido !");
                            }
                        }
                        else
                        {
                            // The set includes a space, so a blank Regime Especial de Tributação
                            // character passes.
                            if (" 0123456".IndexOf(linha.Substring(41, 1)) == -1)
                            {
                                sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o código do Regime Especial de Tributação (42,1) [" + linha.Substring(41, 1).Trim() + "] é inválido !");
                            }
                        }
                        if ("12".IndexOf(linha.Substring(42, 1)) == -1)
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o indicador de Optante Simples Nacional (43,1) [" + linha.Substring(42, 1).Trim() + "] é inválido !");
                        }
                        if ("12".IndexOf(linha.Substring(43, 1)) == -1)
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o indicador de Incentivador Cultural (44,1) [" + linha.Substring(43, 1).Trim() + "] é inválido !");
                        }
                        if ("12".IndexOf(linha.Substring(44, 1)) == -1)
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o Status do RPS (45,1) [" + linha.Substring(44, 1).Trim() + "] é inválido !");
                        }

                        // The substituted-RPS fields (1-based 46 to 66) are validated only when
                        // that 21-character span is not all blank.
                        if (linha.Substring(45, 21).Trim() != "")
                        {

                            if (notNum(retorno, "Numero do RPS Substituído (46,15) ", linha.Substring(45, 15), out _msgErroTemp, out _numero))
                            {
                                sbAux.AppendLine(_msgErroTemp);
                            }
                            if (TabMunpBH.IndexOf(cMunicipio) > 0)
                            {
                                if (notNum(retorno, "Serie do RPS (61,5)", linha.Substring(60, 5), out _msgErroTemp, out _numero))
                                {
                                    sbAux.AppendLine(_msgErroTemp);
                                }
                            }
                            if ("123".IndexOf(linha.Substring(65, 1)) == -1)
                            {
                                sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o tipo do RPS (66,1) [" + linha.Substring(65, 1).Trim() + " é inválido !");
                            }
                        }

                        // The money fields must be whole numbers, because notNum uses Int64.Parse.
                        // A decimal point or comma in any 15-character amount is reported.
                        if (notNum(retorno, "Valor do Serviço (67,15) ", linha.Substring(66, 15), out _msgErroTemp, out _numero))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }

                        if (notNum(retorno, "Valor das Deduções (82,15) ", linha.Substring(81, 15), out _msgErroTemp, out _numero))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }

                        if (notNum(retorno, "Valor do PIS (97,15) ", linha.Substring(96, 15), out _msgErroTemp, out _numero))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }

                        if (notNum(retorno, "Valor do COFINS (112,15) ", linha.Substring(111, 15), out _msgErroTemp, out _numero))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }

                        if (notNum(retorno, "Valor do INSS (127,15) ", linha.Substring(126, 15), out _msgErroTemp, out _numero))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }

                        if (notNum(retorno, "Valor do IR (142,15) ", linha.Substring(141, 15), out _msgErroTemp, out _numero))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }

                        if (notNum(retorno, "Valor do CSLL (157,15) ", linha.Substring(156, 15), out _msgErroTemp, out _numero))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }

                        // Betha municipalities also accept 3 as the ISS Retido indicator. All
                        // others accept only 1 or 2.
                        if (TabMunBetha.IndexOf(cMunicipio) > 0)
                        {
                            if ("123".IndexOf(linha.Substring(171, 1)) == -1)
                            {
                                sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o indicador de ISS Retido (172,1) [" + linha.Substring(171, 1).Trim() + "] é inválido !");
                            }
                        }
                        else 
                            if ("12".IndexOf(linha.Substring(171, 1)) == -1)
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o indicador de ISS Retido (172,1) [" + linha.Substring(171, 1).Trim() + "] é inválido !");
                        }

                        if (notNum(retorno, "Valor do ISS Retido (173,15) ", linha.Substring(172, 15), out _msgErroTemp, out _numero))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }

                        if (notNum(retorno, "Valor do ISS Retido (188,15) ", linha.Substring(187, 15), out _msgErroTemp, out _numero))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }

                        if (notNum(retorno, "Valor das Outras Retenções (203,15) ", linha.Substring(202, 15), out _msgErroTemp, out _numero))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }
                        if (notNum(retorno, "Valor da Base de Cálculo (218,15) ", linha.Substring(217, 15), out _msgErroTemp, out _numero))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }

                        if (notNum(retorno, "Valor da Alíquota (233,5) ", linha.Substring(232, 5), out _msgErroTemp, out _numero))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }

                        if (notNum(retorno, "Valor Líquido NFSE (238,15) ", linha.Substring(237, 15), out _msgErroTemp, out _numero))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }
                        if (notNum(retorno, "Valor do desconto incondicionado (253,15) ", linha.Substring(252, 15), out _msgErroTemp, out _numero))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }
                        if (notNum(retorno, "Valor do desconto condicionado (268,15) ", linha.Substring(267, 15), out _msgErroTemp, out _numero))
                        {
                            sbAux.AppendLine(_msgErroTemp);
                        }
                        // ISSNET uses a 4-character service item plus an 8-digit CNAE, and the
                        // other layouts use 5 plus 7. Both splits end at the same 1-based
                        // position, 294.
                        if (TabMunISSNET.IndexOf(cMunicipio) > 0)
                        {
                            if (linha.Substring(282, 4).Trim() == "")
                            {
                                sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o código do Item da Lista de Serviço (283,4) [" + linha.Substring(282, 4).Trim() + "] é inválido !");
                            }
                            if (notNum(retorno, "Código do CNAE (287,8)", linha.Substring(286, 8), out _msgErroTemp, out _numero))
                            {
                                sbAux.AppendLine(_msgErroTemp);
                            }

                        }
                        else
                        {
                            if (linha.Substring(282, 5).Trim() == "")
                            {
                                sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " o código do Item da Lista de Serviço (283,5) [" + linha.Substring(282, 5).Trim() + "] é inválido !");
                            }
                            if (notNum(retorno, "Código do CNAE (288,7)", linha.Substring(287, 7), out _msgErroTemp, out _numero))
                            {
                                sbAux.AppendLine(_msgErroTemp);
                            }
                        }
                        // The service description spans 2000 characters from 0-based 314 and must
                        // contain at least one non-blank character.
                        if (linha.Substring(314, 2000).Trim() == "")
                        {
                            sbAux.AppendLine("Erro: Registro " + retorno.ToString() + " a Discriminação do Serviço (315,200) [" + linha.Substring(314, 2000).Trim() + "] é inválido !");
                        }

                        if (TabMunGINFES.IndexOf(cMunicipio) > -1)
                        {
                            if (notNum(retorno, "Código do Município (" + (2435+ tmPlus).ToString() + ",7) ", linha.Substring(2435 + tmPlus, 7), out _msgErroTemp, out _numero))
                            {
                                sbAux.AppendLine(_msgErroTemp);
                            }
                        }
                        else
                        {
                            if (notNum(retorno, "Código do Município (2315,7) ", linha.Substring(2314, 7), out _msgErroTemp, out _numero))
                            {
                                sbAux.AppendLine(_msgErroTemp);
                            }
                        }
                        // The customer municipality code is optional and is validated only when
                        // its 7 characters are not blank. The GINFES layout reads it shifted by
                        // tmPlus.
                        if ((TabMunGINFES.IndexOf(cMunicipio) == -1) && (linha.Substring(2760, 7).Trim() != ""))
                        {
                            if (notNum(retorno, "Código do Município do Tomador (2760,7) ", linha.Substring(2760, 7), out _msgErroTemp, out _numero))
                            {
                                sbAux.AppendLine(_msgErroTemp);
                            }
                        }
                        else
                            if ((TabMunGINFES.IndexOf(cMunicipio) > -1) && (linha.Substring(2931+ tmPlus, 7).Trim() != ""))
                        {
                            if (notNum(retorno, "Código do Município do Tomador (" + (2932+ tmPlus).ToString() + ", 7) ", linha.Substring(2931 + tmPlus, 7), out _msgErroTemp, out _numero))
                            {
                                sbAux.AppendLine(_msgErroTemp);
                            }
                        }
                        // Each 130-character item block is split into a 100-character description,
                        // a 15-character quantity and a 15-character unit value. For item i = 1
                        // they start at 3183, 3283 and 3298.
                        if (TabMunGINFES.IndexOf(cMunicipio) == -1)
                        {
                            for (int i = 0; i < Qregistros; i++)
                            {
                                if (linha.Substring(3053 + i * 130, 100).Trim() == "")
                                {
                                    sbAux.AppendFormat("Erro: Registro {0} a Descrição ({1},100) [{2}] é inválido !", retorno, 3053 + i * 130, linha.Substring(3053 + i * 130, 100));
                                }
                                if (linha.Substring(3153 + i * 130, 15).Trim() == "")
                                {
                                    sbAux.AppendFormat("Erro: Registro {0} a Quantidade ({1},15) [{2}] é inválido !", retorno, 3153 + i * 130, linha.Substring(3153 + i * 130, 15));
                                }
                                if (notNum(retorno, String.Format("Valor Unitario ({0},15) ", 3168 + i * 130), linha.Substring(3168 + i * 130, 15), out _msgErroTemp, out _numero))
                                {
                                    sbAux.AppendLine(_msgErroTemp);
                                }
                            }
                        }
                    }
                }
                objStreamReader.Close();
                _qRPS = retorno;
                // An empty builder means no check failed, so "loteRPS OK!" and 0 are returned even
                // for a batch with no lines.
                if (sbAux.Length == 0)
                {
                    msgResultado = "loteRPS OK!";
                    return 0;
                }
                else
                {
                    _msgErro = sbAux.ToString();
                    msgResultado = String.Format(M5806);
                    return Convert.ToInt32(TabERRO.erNFSeRPSValidacao);
                }

            }
            catch (Exception e)
            {
                msgResultado = String.Format(M5807, e.Message);
                return Convert.ToInt32(TabERRO.erNFSeFalhaTratXMLRetWS);
            }
        }

        #endregion Funções de uso interno

        /// <summary>
        /// Decoding the four entities first and then re-encoding stops already escaped text from
        /// being escaped twice. For example, "a &amp;amp; b" becomes "a &amp; b" and then "a
        /// &amp;amp; b" again, the same as plain "a &amp; b". Apostrophes are left as they are.
        /// Null or blank input is returned unchanged.
        /// </summary>
        internal static string trataEscape(string _string)
        {
            string auxStr;
            if (String.IsNullOrEmpty(_string) || (_string.Trim().Length == 0))
            {
                return (_string);
            }
            auxStr = _string.Replace("&amp;", "&");
            auxStr = auxStr.Replace("&lt;", "<");
            auxStr = auxStr.Replace("&gt;", ">");
            auxStr = auxStr.Replace("&quot;", "\"");
            return (auxStr.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;"));
        }

        /// <summary>
        /// Blank content gives a self-closing element when the tag is required and "" otherwise.
        /// Non-blank content is trimmed before escaping.
        /// </summary>
        internal static string tagTexto(bool _requerida, string _nome, string _conteudo, string _prefix)
        {
            if (String.IsNullOrEmpty(_conteudo) || (_conteudo.Trim().Length == 0))
            {
                if (_requerida)
                {
                    return "<" + _prefix + _nome + "/>";
                }
                return "";
            }
            return "<" + _prefix + _nome + ">" + trataEscape(_conteudo.Trim()) + "</" + _prefix + _nome + ">";
        }

        /// <summary>
        /// Blank content is tested before Int64.Parse, so blank input is not parsed. Non-blank,
        /// non-numeric content throws to the caller. Parsing drops leading zeros ("000123" becomes
        /// 123), and a zero value is handled like an absent one.
        /// </summary>
        internal static string tagNumero(bool _requerida, string _nome, string _conteudo, string _prefix)
        {
            if (String.IsNullOrEmpty(_conteudo) || (_conteudo.Trim().Length == 0) || (Int64.Parse(_conteudo) == 0))
            {
                if (_requerida)
                {
                    return "<" + _prefix + _nome + "/>";
                }
                return "";
            }
            string tValor = Int64.Parse(_conteudo).ToString();
            return "<" + _prefix + _nome + ">" + tValor + "</" + _prefix + _nome + ">";
        }

        /// <summary>
        /// Differs from tagNumero only when the tag is required and the value is blank or zero: it
        /// writes an element holding 0 instead of a self-closing element.
        /// </summary>
        internal static string tagNumeroDSF(bool _requerida, string _nome, string _conteudo, string _prefix)
        {
            if (String.IsNullOrEmpty(_conteudo) || (_conteudo.Trim().Length == 0) || (Int64.Parse(_conteudo) == 0))
            {
                if (_requerida)
                {
                    return "<" + _prefix + _nome + ">0</" + _prefix + _nome + ">";
                }
                return "";
            }
            string tValor = Int64.Parse(_conteudo).ToString();
            return "<" + _prefix + _nome + ">" + tValor + "</" + _prefix + _nome + ">";
        }

        /// <summary>
        /// The integer text is taken as hundredths and always written with a dot, whatever the
        /// machine culture. For example, "000000000012345" becomes 123.45. A zero amount on an
        /// optional tag yields "". Double.Parse uses the current culture and throws on blank or
        /// null input.
        /// </summary>
        internal static string tagValor(bool _requerida, string _nome, string _conteudo, string _prefix)
        {
            System.Globalization.NumberFormatInfo formatInfo = new System.Globalization.CultureInfo("en-US", false).NumberFormat;
            formatInfo.NumberDecimalSeparator = ".";
            string tValor = String.Format(formatInfo, "{0:0.00}", ((Double.Parse(_conteudo)) / 100));
            if (tValor == "0.00" && !_requerida)
                return ("");
            return "<" + _prefix + _nome + ">" + tValor + "</" + _prefix + _nome + ">";
        }

        /// <summary>
        /// Same formatting as tagValor, but the caller passes the number directly, so nothing is
        /// parsed here.
        /// </summary>
        internal static string tagValorD(bool _requerida, string _nome, Double _conteudo, string _prefix)
        {
            System.Globalization.NumberFormatInfo formatInfo = new System.Globalization.CultureInfo("en-US", false).NumberFormat;
            formatInfo.NumberDecimalSeparator = ".";
            string tValor = String.Format(formatInfo, "{0:0.00}", ((_conteudo) / 100));
            if (tValor == "0.00" && !_requerida)
                return ("");
            return "<" + _prefix + _nome + ">" + tValor + "</" + _prefix + _nome + ">";
        }

        /// <summary>
        /// Any parse failure, null included, returns 0, so "0" and invalid text cannot be told
        /// apart from the result.
        /// </summary>
        internal static Double pegaValor(string _conteudo)
        {
            try
            {
                return (Double.Parse(_conteudo));
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Takes the text as ten-thousandths with exactly four decimals: "500" becomes 0.0500. An
        /// optional tag with a zero rate is omitted.
        /// </summary>
        internal static string tagAliquota(bool _requerida, string _nome, string _conteudo, string _prefix)
        {
            System.Globalization.NumberFormatInfo formatInfo = new System.Globalization.CultureInfo("en-US", false).NumberFormat;
            formatInfo.NumberDecimalSeparator = ".";
            string tValor = String.Format(formatInfo, "{0:0.0000}", ((Double.Parse(_conteudo)) / 10000));
            if (tValor == "0.0000" && !_requerida)
                return ("");
            return "<" + _prefix + _nome + ">" + tValor + "</" + _prefix + _nome + ">";
        }
        /// <summary>
        /// Writes at least two and at most four decimals: 500 becomes 0.05, 1234 becomes 0.1234 and
        /// 12345 becomes 1.2345. A zero value prints as "0.00", which is the string used to omit an
        /// optional tag.
        /// </summary>
        internal static string tagAliquota52(bool _requerida, string _nome, string _conteudo, string _prefix)
        {
            System.Globalization.NumberFormatInfo formatInfo = new System.Globalization.CultureInfo("en-US", false).NumberFormat;
            formatInfo.NumberDecimalSeparator = ".";
            string tValor = String.Format(formatInfo, "{0:0.00##}", ((Double.Parse(_conteudo)) / 10000));
            if (tValor == "0.00" && !_requerida)
                return ("");
            return "<" + _prefix + _nome + ">" + tValor + "</" + _prefix + _nome + ">";
        }
        /// <summary>
        /// Trailing zeros and the decimal point are dropped: 500 becomes 0.05, 10000 becomes 1, and
        /// zero prints as "0", which is the string that marks the value as absent.
        /// </summary>
        internal static string tagAliquotaISSNET(bool _requerida, string _nome, string _conteudo, string _prefix)
        {
            System.Globalization.NumberFormatInfo formatInfo = new System.Globalization.CultureInfo("en-US", false).NumberFormat;
            formatInfo.NumberDecimalSeparator = ".";
            string tValor = String.Format(formatInfo, "{0:0.####}", ((Double.Parse(_conteudo)) / 10000));
            if (tValor == "0" && !_requerida)
                return ("");
            return "<" + _prefix + _nome + ">" + tValor + "</" + _prefix + _nome + ">";
        }

        /// <summary>
        /// Keeps the digits exactly as given apart from trimming, so "000123" keeps its leading
        /// zeros. Int64.Parse is still used to treat a zero value as absent.
        /// </summary>
        internal static string tagNumeroFixo(bool _requerida, string _nome, string _conteudo, string _prefix)
        {
            if (String.IsNullOrEmpty(_conteudo) || (_conteudo.Trim().Length == 0) || (Int64.Parse(_conteudo) == 0))
            {
                if (_requerida)
                {
                    return "<" + _prefix + _nome + "/>";
                }
                return "";
            }
            string tValor = _conteudo.Trim();

            return "<" + _prefix + _nome + ">" + tValor + "</" + _prefix + _nome + ">";
        }
    }
}
#endregion Documento
