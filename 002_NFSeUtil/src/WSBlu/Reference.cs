namespace NFSe_Util.WSBlu {
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void CancelamentoNFeCompletedEventHandler(object sender, CancelamentoNFeCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void ConsultaCNPJCompletedEventHandler(object sender, ConsultaCNPJCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void ConsultaInformacoesLoteCompletedEventHandler(object sender, ConsultaInformacoesLoteCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void ConsultaLoteCompletedEventHandler(object sender, ConsultaLoteCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void ConsultaNFeCompletedEventHandler(object sender, ConsultaNFeCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void ConsultaNFeEmitidasCompletedEventHandler(object sender, ConsultaNFeEmitidasCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void ConsultaNFeRecebidasCompletedEventHandler(object sender, ConsultaNFeRecebidasCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void EnvioLoteRPSCompletedEventHandler(object sender, EnvioLoteRPSCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void EnvioRPSCompletedEventHandler(object sender, EnvioRPSCompletedEventArgs e);

    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    public delegate void TesteEnvioLoteRPSCompletedEventHandler(object sender, TesteEnvioLoteRPSCompletedEventArgs e);
}
