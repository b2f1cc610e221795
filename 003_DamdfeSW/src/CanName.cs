namespace DamdfeSW
{
    /// <summary>Names of this library: the project, its file and the namespace of its report class.</summary>
    public static class CanName
    {
        public const string cNomeProjeto = "DamdfeSW";
        public const string cDll = ".dll";
        public const string cNomeReportDocument = "DamdfeSW.DORVOTIA.Padrao";
    }

    /// <summary>Error messages of this library.</summary>
    public static class clsClass
    {
        public const string cE_MEP_GEither = "Erro ao gerar o DAMDFE";
    }
}
