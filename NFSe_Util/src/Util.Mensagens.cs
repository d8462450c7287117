/*
 * Keeps the library's result texts and XML/SOAP templates as members of the partial Util class, so
 * all of Util can use them without qualification. Messages are grouped by code range: 40xx and
 * 50xx for web-service traffic, 53xx for signing, 54xx for certificates and credentials, 55xx for
 * schema validation, 56xx for parameters, 58xx for RPS batch generation, 60xx for certificate
 * data, 71xx for e-mail, and 73xx–74xx for text and file tools. Most texts are const, but several
 * are readonly instance fields, which can only be read through a Util object. The two
 * validation-error fields are per-instance state filled while an XML is read. TabERRO gives names
 * to some of the same numeric codes.
 */
using System;

namespace NFSe_Util
{
    /// <summary>
    /// Códigos de resultado e textos das mensagens (msgResultado) da biblioteca. Cada Mnnnn é o
    /// texto do código nnnn, no formato "nnnn - texto", com um {n} para cada argumento que os
    /// chamadores passam ao String.Format.
    /// </summary>
    public partial class Util
    {
        #region Versão da DLL
        /// <summary>
        /// The name, version and build-date constants match MSGVERSAO's {0}, {1} and {2} in that
        /// order; _DLLVALIDADE has no slot in that template.
        /// </summary>
        internal const string _DLLNOME = "NFSe_Util";
        internal const string _DLLVERSAO = "1.0.0.0";
        internal const string _DLLDATA = "13/12/2026";
        /// <summary>
        /// Like _DLLDATA, this is plain text in day/month/year order, so anything that compares it
        /// with a DateTime must first parse it with a culture that reads that order.
        /// </summary>
        internal const string _DLLVALIDADE = "31/12/2099";
        // {0} nome, {1} versão, {2} data
        internal const string MSGVERSAO = "{0} - versão {1} de {2}";
        #endregion

        #region Modelos ABRASF 2.0x (util_20x.cs, Util.Envio20x.cs, Util.ConsultaNFSeServicoTomado20x.cs)
        // {0} namespace do cabeçalho, {1} versão dos dados
        internal const string MSGCABEC = "<cabecalho xmlns=\"{0}\" versao=\"{1}\"><versaoDados>{1}</versaoDados></cabecalho>";
        // {0} elemento da operação (ex.: RecepcionarLoteRpsRequest), {1} namespace do WS,
        // {2} cabeçalho (nfseCabecMsg), {3} dados (nfseDadosMsg). As duas versões mantêm as
        // mesmas posições.
        internal const string ENVSOAP11 = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"{1}\"><soapenv:Header/><soapenv:Body><nfse:{0}><nfseCabecMsg>{2}</nfseCabecMsg><nfseDadosMsg>{3}</nfseDadosMsg></nfse:{0}></soapenv:Body></soapenv:Envelope>";
        /// <summary>
        /// This differs from ENVSOAP11 only in the envelope prefix and namespace (SOAP 1.2 instead
        /// of 1.1), so one String.Format call with the same four arguments fits either. {0} appears
        /// twice, opening and closing the operation element. {2} and {3} are pasted in as raw
        /// markup, because String.Format escapes nothing. For example, a header built from MSGCABEC
        /// with version "2.04" carries versao="2.04" and
        /// &lt;versaoDados&gt;2.04&lt;/versaoDados&gt;, because {1} is used twice there.
        /// </summary>
        internal const string ENVSOAP12 = "<soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:nfse=\"{1}\"><soap:Header/><soap:Body><nfse:{0}><nfseCabecMsg>{2}</nfseCabecMsg><nfseDadosMsg>{3}</nfseDadosMsg></nfse:{0}></soap:Body></soap:Envelope>";
        #endregion

        #region Validação por schema (Util.ValidaXML.cs)
        // Erros acumulados pelo reader_ValidationEventHandler durante a leitura do XML.
        private string _errosValidacao = "";
        /// <summary>
        /// Because both error fields belong to the Util instance, their values stay on the object
        /// after a validation ends. Any calls running on the same object at the same time share
        /// them.
        /// </summary>
        private int _qtdeErrosValidacao = 0;
        #endregion

        /// <summary>
        /// Códigos de resultado usados por chamaWSHTTPS31 e ValidaLoteRPSTXT (Util.ValidaLoteRPSTXT.cs).
        /// </summary>
        public enum TabERRO
        {
            /// <summary>
            /// Each value uses the same number as a Mnnnn text. For example, erNFSeWSTimeout 5015
            /// goes with M5015 and erNFSeWSCorpoSOAP 5018 with M5018, so casting a member to int
            /// gives the code that begins the matching message.
            /// </summary>
            erNFSeOK = 5000,
            erNFSeWSTimeout = 5015,
            erNFSeWSSemRespostaSSL = 5016,
            erNFSeWSLimiteRetorno = 5017,
            /// <summary>
            /// This shares 5017 with erNFSeWSLimiteRetorno, so the two compare equal, Enum.ToString
            /// cannot tell them apart, and a switch on the value can list only one of them; both go
            /// with M5017.
            /// </summary>
            erNFSeWSRetornoXML = 5017,
            erNFSeWSCorpoSOAP = 5018,
            erNFSeWSNenhumResultado = 5105,
            /// <summary>
            /// 5806 and 5807 take their numbers from the 58xx batch texts M5806 and M5807, not from
            /// the 50xx web-service block.
            /// </summary>
            erNFSeRPSValidacao = 5806,
            erNFSeFalhaTratXMLRetWS = 5807
        }

        #region Conectividade ABRASF 2.0x (trataConectividade204)
        /// <summary>
        /// The 4001–4014 texts repeat M5001–M5014 word for word; only the code differs, so the
        /// caller chooses a block by the code range it has to report. Editing one wording leaves
        /// its twin in the other block unchanged.
        /// </summary>
        internal const string M4001 = "4001 - Erro: Acesso negado pelo WS (HTTP 403), verifique o certificado digital: [{0}]";
        internal const string M4002 = "4002 - Erro: Falha ao estabelecer o canal seguro SSL/TLS com o WS: [{0}]";
        internal const string M4003 = "4003 - Erro: Endereço do WS não encontrado (HTTP 404), verifique a URL: [{0}]";
        internal const string M4004 = "4004 - Erro: Método não permitido pelo WS (HTTP 405): [{0}]";
        internal const string M4005 = "4005 - Erro: O nome do servidor do WS não pôde ser resolvido, verifique a URL e a conexão: [{0}]";
        internal const string M4006 = "4006 - Erro: Tempo da requisição esgotado no WS (HTTP 408): [{0}]";
        internal const string M4007 = "4007 - Erro: Mensagem maior que o limite aceito pelo WS (HTTP 413): [{0}]";
        internal const string M4008 = "4008 - Erro: Erro interno no servidor do WS (HTTP 500): [{0}]";
        internal const string M4009 = "4009 - Erro: Operação não implementada pelo WS (HTTP 501): [{0}]";
        internal const string M4010 = "4010 - Erro: Serviço do WS indisponível (HTTP 503): [{0}]";
        internal const string M4011 = "4011 - Erro: Não foi possível conectar ao servidor do WS: [{0}]";
        internal const string M4012 = "4012 - Erro: Tipo de conteúdo não aceito pelo WS (HTTP 415), verifique a versão do SOAP: [{0}]";
        internal const string M4013 = "4013 - Erro: Falha interna ao tratar a comunicação com o WS (objeto não definido): [{0}]";
        internal const string M4014 = "4014 - Erro: Falha na comunicação com o WS: [{0}]";
        /// <summary>
        /// Unlike M5015, this text fixes the time-out at 300.000 ms (300 seconds, with a dot as the
        /// thousands separator), so {0} takes only the exception message.
        /// </summary>
        internal const string M4022 = "4022 - Erro: Falha na Comunicação com o WS, tempo limite de time-out alcançado (300.000ms): {0}";
        #endregion

        #region Web Service
        /// <summary>
        /// This has no placeholder; success here means only that a reply came back, and the text
        /// tells the caller to read that reply for the real outcome.
        /// </summary>
        internal const string M5000 = "5000 - Web Service consumido com sucesso, analise a mensagem de resposta do Web Service.";
        internal const string M5001 = "5001 - Erro: Acesso negado pelo WS (HTTP 403), verifique o certificado digital: [{0}]";
        internal const string M5002 = "5002 - Erro: Falha ao estabelecer o canal seguro SSL/TLS com o WS: [{0}]";
        internal const string M5003 = "5003 - Erro: Endereço do WS não encontrado (HTTP 404), verifique a URL: [{0}]";
        internal const string M5004 = "5004 - Erro: Método não permitido pelo WS (HTTP 405): [{0}]";
        internal const string M5005 = "5005 - Erro: O nome do servidor do WS não pôde ser resolvido, verifique a URL e a conexão: [{0}]";
        internal const string M5006 = "5006 - Erro: Tempo da requisição esgotado no WS (HTTP 408): [{0}]";
        internal const string M5007 = "5007 - Erro: Mensagem maior que o limite aceito pelo WS (HTTP 413): [{0}]";
        internal const string M5008 = "5008 - Erro: Erro interno no servidor do WS (HTTP 500): [{0}]";
        internal const string M5009 = "5009 - Erro: Operação não implementada pelo WS (HTTP 501): [{0}]";
        internal const string M5010 = "5010 - Erro: Serviço do WS indisponível (HTTP 503): [{0}]";
        internal const string M5011 = "5011 - Erro: Não foi possível conectar ao servidor do WS: [{0}]";
        internal const string M5012 = "5012 - Erro: Tipo de conteúdo não aceito pelo WS (HTTP 415), verifique a versão do SOAP: [{0}]";
        internal const string M5013 = "5013 - Erro: Falha interna ao tratar a comunicação com o WS (objeto não definido): [{0}]";
        internal const string M5014 = "5014 - Erro: Falha na comunicação com o WS: [{0}]";
        // {0} time-out em ms, {1} mensagem da exceção
        internal const string M5015 = "5015 - Erro: Falha na Comunicação com o WS, tempo limite de time-out alcançado ({0}ms): {1}";
        /// <summary>
        /// Each 50xx failure text puts the exception or server detail inside the brackets through
        /// {0}, so the code and fixed wording come first and the variable detail comes last.
        /// </summary>
        internal const string M5016 = "5016 - Erro: Falha na conexão: Falha da Biblioteca Criptografica:[{0}]";
        internal const string M5017 = "5017 - Erro: Falha ao tratar o XML de retorno do WS: MENSAGEM DE ERRO=[{0}]";
        internal const string M5018 = "5018 - Erro: a mensagem SOAP de entrada não é um XML válido: [{0}]";
        // {0} município, {1} serviço
        internal const string M5019 = "5019 - Erro: o serviço {1} não está disponível por Web Service para o município {0}.";
        /// <summary>
        /// M5020 and M5021 both report failed calls; M5021 also formats the call stack as a second
        /// argument, so it needs two values where M5020 needs one.
        /// </summary>
        internal const string M5020 = "5020 - Erro: Falha ao chamar o WS: [{0}]";
        // {0} mensagem da exceção, {1} pilha de chamadas
        internal const string M5021 = "5021 - Erro inesperado ao enviar o lote de RPS: [{0}] [{1}]";
        #endregion

        #region Assinatura
        internal const string M5300 = "5300 - XML assinado com sucesso.";
        /// <summary>
        /// M5302 and M5303 cover the two ways the lookup of the tag to sign can fail: no match, or
        /// more than one match. A single match is the case that neither of them reports.
        /// </summary>
        internal const string M5302 = "5302 - Erro: a tag [{0}] a ser assinada não foi encontrada no XML.";
        internal const string M5303 = "5303 - Erro: a tag [{0}] a ser assinada aparece mais de uma vez no XML.";
        // {0} atributo, {1} tag
        internal const string M5304 = "5304 - Erro: o atributo [{0}] não foi encontrado na tag [{1}] a ser assinada.";
        internal const string M5305 = "5305 - Erro: falha ao ler o XML a ser assinado: [{0}]";
        internal const string M5306 = "5306 - Erro: falha ao acessar o certificado digital: [{0}]";
        internal const string M5307 = "5307 - Erro: o nome do atributo de referência da assinatura não foi informado.";
        internal const string M5308 = "5308 - Erro: falha ao assinar o XML: [{0}]";
        #endregion

        #region Certificado digital e credenciais
        /// <summary>
        /// M5401 and M5402 are both success texts; M5402 also echoes the chosen certificate through
        /// {0}.
        /// </summary>
        internal const string M5401 = "5401 - Certificado digital localizado com sucesso.";
        internal const string M5402 = "5402 - Certificado digital selecionado: [{0}]";
        internal const string M5403 = "5403 - Erro: falha ao buscar o certificado digital: [{0}]";
        internal const string M5404 = "5404 - Erro: nenhum certificado digital foi selecionado.";
        internal const string M5405 = "5405 - Erro: certificado digital [{0}] não localizado no repositório.";
        internal const string M5406 = "5406 - Erro: o certificado digital ou a credencial de acesso não foi informado ou é inválido. {0}";
        /// <summary>
        /// A credential is a single string whose fields are separated by "|". M5409–M5413 give the
        /// expected layouts: CPF|usuário|senha and CNPJ|usuário|senha have three fields, the
        /// certificate form has four, and TOKEN|token has two.
        /// </summary>
        internal const string M5407 = "5407 - Erro: a credencial [{0}] está incompleta, informe todos os campos separados por \"|\".";
        internal const string M5408 = "5408 - Erro: falha ao carregar o certificado digital: {0}";
        internal const string M5409 = "5409 - Erro: a credencial [{0}] não é válida para este município, informe CPF|usuário|senha.";
        internal const string M5410 = "5410 - Erro: a credencial [{0}] não é válida para este município, informe CNPJ|usuário|senha.";
        internal const string M5411 = "5411 - Erro: a credencial [{0}] não é válida, informe CNPJ|usuário|senha|certificado digital.";
        /// <summary>
        /// Unlike the const texts around it, this is a readonly instance field, so it is read
        /// through a Util instance and cannot appear in constant expressions or static members.
        /// </summary>
        internal readonly string M5412 = "5412 - Erro: a credencial [{0}] não é válida para este município, informe SENHA|usuário|senha.";
        internal const string M5413 = "5413 - Erro: a credencial [{0}] não é válida para este município, informe TOKEN|token.";
        #endregion

        #region Validação do XML
        internal const string M5501 = "5501 - XML validado com sucesso.";
        internal const string M5502 = "5502 - Erro: não há schema de validação para o município [{0}].";
        internal const string M5503 = "5503 - Erro: falha ao validar o XML: [{0}]";
        // {0} arquivo de schema, {1} pasta
        internal const string M5504 = "5504 - Erro: o arquivo de schema [{0}] não foi localizado na pasta [{1}].";
        internal const string M5505 = "5505 - Erro: o XML não está de acordo com o schema, verifique a lista de erros.";
        /// <summary>
        /// This separates a schema failure caused only by the signature from the general failure in
        /// M5505, with the detail added at the end through {0}.
        /// </summary>
        internal const string M5506 = "5506 - Erro: o XML está de acordo com o schema, exceto pela assinatura digital: {0}";
        /// <summary>
        /// Each BOM text gives the mark's bytes in hex, and every one of them asks for UTF-8 with
        /// no BOM.
        /// </summary>
        internal const string M5507 = "5507 - Erro: o XML começa com a marca BOM do UTF-8 (EF BB BF), remova-a.";
        internal const string M5508 = "5508 - Erro: o XML começa com a marca BOM do UTF-16 big-endian (FE FF), use UTF-8 sem BOM.";
        internal const string M5509 = "5509 - Erro: o XML começa com a marca BOM do UTF-16 little-endian (FF FE), use UTF-8 sem BOM.";
        internal const string M5510 = "5510 - Erro: o XML começa com a marca BOM do UTF-32 big-endian (00 00 FE FF), use UTF-8 sem BOM.";
        /// <summary>
        /// The UTF-32 little-endian mark FF FE 00 00 starts with the same two bytes as the UTF-16
        /// little-endian mark FF FE. Code that chooses between 5509 and 5511 must test the
        /// four-byte mark first, or UTF-32 input would be reported as UTF-16.
        /// </summary>
        internal const string M5511 = "5511 - Erro: o XML começa com a marca BOM do UTF-32 little-endian (FF FE 00 00), use UTF-8 sem BOM.";
        internal const string M5512 = "5512 - Erro: o XML começa com a marca BOM do UTF-7 (+/), use UTF-8 sem BOM.";
        #endregion

        #region Parâmetros
        /// <summary>
        /// Codes 5603, 5604, 5608 and 5609 are not kept here; ValidaLicenca builds those messages
        /// as literal strings.
        /// </summary>
        internal const string M5601 = "5601 - Erro: o código do município não foi informado.";
        internal const string M5602 = "5602 - Erro: o município [{0}] não é atendido por esta função.";
        internal const string M5605 = "5605 - Erro: o CNPJ do prestador não foi informado.";
        /// <summary>
        /// M5605 and M5606 refer to the CNPJ passed as an argument. M5613 and M5614 refer to the
        /// one read from the data message at Prestador/CpfCnpj/Cnpj.
        /// </summary>
        internal const string M5606 = "5606 - Erro: o CNPJ do prestador [{0}] é inválido.";
        internal const string M5611 = "5611 - Erro: a mensagem de dados não é um XML válido: [{0}]";
        /// <summary>
        /// M5612 reports a missing Prestador element and M5613 a missing Cnpj inside it, so the two
        /// texts separate the two levels at which the lookup can stop.
        /// </summary>
        internal const string M5612 = "5612 - Erro: a tag Prestador não foi encontrada na mensagem de dados.";
        internal const string M5613 = "5613 - Erro: o CNPJ do prestador (Prestador/CpfCnpj/Cnpj) não foi encontrado na mensagem de dados.";
        internal const string M5614 = "5614 - Erro: o CNPJ do prestador [{0}] da mensagem de dados é inválido.";
        internal const string M5615 = "5615 - Erro: o número da NFS-e não foi informado.";
        internal const string M5616 = "5616 - Erro: o código do município da NFS-e não foi informado.";
        internal const string M5617 = "5617 - Erro: o RPS substituto não foi informado.";
        #endregion

        #region Geração do lote de RPS
        /// <summary>
        /// This block mixes readonly instance texts with the const M5806 and M5807, so only the
        /// readonly ones require a Util instance.
        /// </summary>
        internal readonly string M5800 = "5800 - Lote de RPS gerado com sucesso.";
        internal readonly string M5801 = "5801 - Erro: o lote de RPS em TXT não foi informado.";
        internal readonly string M5802 = "5802 - Erro: o número do lote [{0}] não foi informado ou não é numérico.";
        /// <summary>
        /// The upper limit has fifteen digits, and 999999999999999 is far above int.MaxValue
        /// (2147483647), so the batch number has to be held as a long or a string, not an int.
        /// </summary>
        internal readonly string M5803 = "5803 - Erro: o número do lote [{0}] deve estar entre 1 e 999999999999999.";
        internal readonly string M5804 = "5804 - Erro: o nome do certificado digital não foi informado.";
        internal readonly string M5805 = "5805 - Erro: falha ao gerar o lote de RPS: [{0}]";
        internal const string M5806 = "5806 - Erro: o lote de RPS em TXT tem erros de validação, verifique a lista de erros.";
        internal const string M5807 = "5807 - Erro: falha ao validar o lote de RPS em TXT: [{0}]";
        /// <summary>
        /// The allowed range is 1 to 100 inclusive: zero RPS and 101 RPS both produce this message,
        /// with the count found filled into {0}.
        /// </summary>
        internal readonly string M5808 = "5808 - Erro: o lote deve ter de 1 a 100 RPS, quantidade encontrada: [{0}].";
        internal readonly string M5810 = "5810 - Erro: o município [{0}] não é atendido pela geração do lote de RPS.";
        internal readonly string M5818 = "5818 - Erro: o tipo de lote [{0}] é inválido para o município.";
        /// <summary>
        /// M5819 narrows M5808 for batch types that accept exactly one RPS, so a batch with two RPS
        /// passes the 1–100 range but still fails here.
        /// </summary>
        internal readonly string M5819 = "5819 - Erro: o tipo de lote informado exige exatamente 1 RPS, quantidade encontrada: [{0}].";
        #endregion

        #region Dados do certificado digital (PegaDadosCertificado)
        /// <summary>
        /// M6001 reports a selected e-CNPJ, while M6002 and M6003 report a certificate located as
        /// e-CPF or e-CNPJ. M6004 is the case where neither document is present.
        /// </summary>
        internal const string M6001 = "6001 - Certificado digital e-CNPJ selecionado com sucesso.";
        internal const string M6002 = "6002 - Certificado digital e-CPF localizado com sucesso.";
        internal const string M6003 = "6003 - Certificado digital e-CNPJ localizado com sucesso.";
        internal const string M6004 = "6004 - Erro: o certificado digital não contém CNPJ ou CPF.";
        internal const string M6005 = "6005 - Erro: o certificado digital não possui chave privada.";
        internal const string M6006 = "6006 - Erro: falha ao ler os dados do certificado digital: [{0}]";
        /// <summary>
        /// M6007 and M6008 use the same wording as M5404 and M5405 under codes from the
        /// certificate-data range.
        /// </summary>
        internal const string M6007 = "6007 - Erro: nenhum certificado digital foi selecionado.";
        internal const string M6008 = "6008 - Erro: certificado digital [{0}] não localizado no repositório.";
        #endregion

        #region E-mail
        internal const string M7100 = "7100 - E-mail enviado com sucesso.";
        internal const string M7101 = "7101 - Erro: falha ao enviar o e-mail: [{0}]";
        internal const string M7102 = "7102 - Erro: o e-mail do remetente deve ser informado.";
        internal const string M7103 = "7103 - Erro: o e-mail do destinatário deve ser informado.";
        internal const string M7104 = "7104 - Erro: o assunto do e-mail deve ser informado.";
        internal const string M7105 = "7105 - Erro: a mensagem do e-mail deve ser informada.";
        internal const string M7106 = "7106 - Erro: falha ao anexar os arquivos: [{0}]";
        /// <summary>
        /// M7107–M7110 name the SMTP settings that must be filled in: host, port, user and
        /// password.
        /// </summary>
        internal const string M7107 = "7107 - Erro: o smtp cliente remetente deve ser informado.";
        internal const string M7108 = "7108 - Erro: a porta smtp deve ser informada.";
        internal const string M7109 = "7109 - Erro: o usuário do smtp deve ser informado.";
        internal const string M7110 = "7110 - Erro: a senha do smtp deve ser informada.";
        internal const string M7111 = "7111 - Erro: arquivo(s) anexo(s) não localizado(s): [{0}]";
        /// <summary>
        /// Each of these three indicators accepts only 0 or 1, and the rejected value is shown in
        /// the brackets.
        /// </summary>
        internal const string M7112 = "7112 - Erro: indicador de SSL do smtp [{0}] inválido, informe 0-sem SSL ou 1-com SSL.";
        internal const string M7113 = "7113 - Erro: indicador de mensagem HTML [{0}] inválido, informe 0-texto ou 1-HTML.";
        internal const string M7114 = "7114 - Erro: indicador de confirmação de leitura [{0}] inválido, informe 0-não ou 1-sim.";
        #endregion

        #region Utilitários de texto e arquivo
        internal const string M7300 = "7300 - Arquivo convertido para Base64 com sucesso.";
        internal const string M7301 = "7301 - Erro: falha ao converter o arquivo para Base64: [{0}]";
        /// <summary>
        /// Formatting and removing indentation each have a success and a failure code, following
        /// the same pattern as the rest of this block: x0 for success, x1 for failure.
        /// </summary>
        internal const string M7310 = "7310 - XML identado com sucesso.";
        internal const string M7311 = "7311 - Erro: falha ao identar o XML: [{0}]";
        internal const string M7320 = "7320 - Identação do XML eliminada com sucesso.";
        internal const string M7321 = "7321 - Erro: falha ao eliminar a identação do XML: [{0}]";
        internal const string M7330 = "7330 - Arquivo lido com sucesso.";
        internal const string M7331 = "7331 - Erro: falha ao ler o arquivo: [{0}]";
        internal const string M7340 = "7340 - Texto convertido para Base64 com sucesso.";
        internal const string M7341 = "7341 - Erro: falha ao converter o texto para Base64: [{0}]";
        internal const string M7350 = "7350 - Texto Base64 decodificado com sucesso.";
        internal const string M7351 = "7351 - Erro: falha ao decodificar o texto Base64: [{0}]";
        internal const string M7400 = "7400 - NFS-e extraída(s) do XML com sucesso.";
        internal const string M7401 = "7401 - Erro: falha ao extrair as NFS-e do XML: [{0}]";
        /// <summary>
        /// M7402 lists the three element kinds that count as a find, NFS-e, NF-e or ChaveNFeRPS,
        /// and echoes the searched XML through {0}.
        /// </summary>
        internal const string M7402 = "7402 - Erro: nenhuma NFS-e, NF-e ou ChaveNFeRPS encontrada no XML: [{0}]";
        #endregion
    }
}
