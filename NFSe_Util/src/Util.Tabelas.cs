using System;

namespace NFSe_Util
{
    /// <summary>
    /// Tabelas de municípios (código IBGE) por provedor de NFS-e. Os chamadores testam
    /// TabX.IndexOf(cMunicipio) > 0, por isso cada código vem depois de um "[", no mesmo formato
    /// "[código-Município/UF]" das listas literais do código. Um município atendido por mais de
    /// um provedor fica só na tabela do provedor que o código e os comentários indicam, porque o
    /// primeiro ramo que o encontra decide o envio. Tabela vazia: o código não nomeia nenhum
    /// município desse provedor.
    /// </summary>
    public partial class Util
    {
        #region Padrão ABRASF 1.0 e provedores próprios (v1)
        internal const string TabMunISSWeb = "[4314407-Pelotas/RS][3205002-Serra/ES][3551702-Sertãozinho/SP]";
        internal const string TabMunSimplISS = "[2600054-Abreu e Lima/PE][3303906-Petrópolis/RJ]";
        internal const string TabMunSIGISS = "[4113700-Londrina/PR]";
        internal const string TabMunpBH = "[3106200-Belo Horizonte/MG]";
        internal const string TabMunISSNET = "[4204608-Criciúma/SC]";
        internal const string TabMunGINFES_SJC = "[3549904-São José dos Campos/SP][4309209-Gravataí/RS]";
        internal const string TabMunGINFES = "";
        internal const string TabMunTiplan = "";
        internal const string TabMunWebISS = "[4209102-Joinville/SC][3302403-Macaé/RJ][2304400-Fortaleza/CE]";
        internal const string TabMunDFS = "[1501402-Belém/PA][2211001-Teresina/PI][3509502-Campinas/SP][5002704-Campo Grande/MS][3170206-Uberlândia/MG][3303500-Nova Iguaçu/RJ][2111300-São Luís/MA][3552205-Sorocaba/SP][2800308-Aracaju/SE]";
        internal const string TabMunDSF = "[5003207-Corumbá/MS][4104808-Cascavel/PR][1721000-Palmas/TO]";
        internal const string TabMunAbaco = "[1302603-Manaus/AM][2905701-Camaçari/BA]";
        internal const string TabMunBetha = "";
        internal const string TabMunISSIntel = "[4305108-Caxias do Sul/RS][1508100-Tucuruí/PA]";
        internal const string TabMunEquiplano = "";
        internal const string TabMunFISSLex = "[5102504-Cáceres/MT]";
        internal const string TabMunSistemas4R = "[4203006-Caçador/SC][2933307-Vitória da Conquista/BA]";
        internal const string TabMunLexom = "";
        internal const string TabMunThema = "[3509007-Caieiras/SP]";
        internal const string TabMunPublica = "[2607901-Jaboatão dos Guararapes/PE]";
        internal const string TabMunDirecta = "[2408102-Natal/RN]";
        internal const string TabMunSJPinhais = "[4125506-São José dos Pinhais/PR]";
        internal const string TabMunPortalFacil = "[3131307-Ipatinga/MG]";
        #endregion

        #region Padrão ABRASF 2.0x (v2)
        internal const string TabMuneReceita = "";
        internal const string TabMunSEMFAZ = "[1100205-Porto Velho/RO]";
        internal const string TabMunFiorilli = "";
        internal const string TabMunSAATRI = "[3138500-Liberdade/MG]";
        internal const string TabMunSuperNova = "";
        internal const string TabMunAgili = "";
        internal const string TabMunCoplan = "";
        internal const string TabMunfintelISS = "[2802908-Itabaiana/SE][4119905-Ponta Grossa/PR]";
        internal const string TabMunLINK3 = "";
        internal const string TabMunAMTEC = "[5208707-Goiânia/GO]";
        internal const string TabMunDigiFred = "";
        internal const string TabMunISSe = "[4115200-Maringá/PR]";
        internal const string TabGovDigital = "[3151800-Poços de Caldas/MG]";
        internal const string TabMunTECNOS = "";
        internal const string TabMunJP = "[2507507-João Pessoa/PB]";
        internal const string TabMunWebISS_v2 = "";
        internal const string TabMunAVMB = "";
        internal const string TabMunTiplan_v2 = "";
        #endregion
    }
}
