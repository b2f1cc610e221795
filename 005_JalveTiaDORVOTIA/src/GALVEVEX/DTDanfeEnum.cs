namespace JalveTia.DORVOTIA.GALVEVEX
{
    /// <summary>Nomes das tabelas do dsDanfe que o leiaute da NF-e 1.10 preenche (Tables[membro.ToString()]).</summary>
    public enum DTDanfeEnum { danfe, destinatario, fatura, danfe_duplicata, danfe_impostos, danfeTransporte, danfe_produto }
}
