namespace QuaneVia.Enums
{
    /// <summary>Textos fixos que os leiautes do DANFE imprimem (005 ALSAREX: campo CopiasDanfe).</summary>
    public static class String
    {
        public const string DanfeGuide = "DanfeGuide";
        public const string VallaTro = "VallaTro";
    }
}
