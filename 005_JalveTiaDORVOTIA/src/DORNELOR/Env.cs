namespace JalveTia.DORVOTIA.DORNELOR
{
    /// <summary>Endereços de consulta da NF-e impressos no DANFE (campo url).</summary>
    public static class Env
    {
        /// <summary>Portal nacional da NF-e, onde qualquer um consulta a nota pela chave.</summary>
        public const string WS_NFE_PUBLICO = "www.nfe.fazenda.gov.br/portal";

        /// <summary>Consulta do próprio serviço, para clientes com as aplicações NT2011_595 ou R7_8; o endereço
        /// dele não está no código, então fica o do portal.</summary>
        public const string WS_NFE_SW = WS_NFE_PUBLICO;
    }
}
