namespace EnotaNFe
{
    public enum TipoEvento { PadraoRetorno, Nenhum }

    /// <summary>Tipo da NF (ide/tpNF) pelo código: o DanfeIF compara TpNF.Entrada.ToString() com o código lido ("0").</summary>
    public static class TpNF { public const int Entrada = 0; public const int Saida = 1; }

    /// <summary>Aplicações (chaves de ListaAplicacoes) das notas técnicas.</summary>
    public enum TAplicacao { NT2011_595, R7_8 }

    /// <summary>Constantes do DANFE (JalveTia.CIF.DanfeIF).</summary>
    public static class DireitosAutorais
    {
        // Mensagens de erro (EvbeRen)
        public const string CodProce = "015";
        public const string COD_PROGRAMA_015_16 = "Erro no programa 015.16 (geração do DANFE).";
        public const string INFORME_SUPORTE_TECNICO = "Informe o suporte técnico.";
        public const string COD_ERRO_EVENTO = "016";
        public const string DESC_ERRO_EVENTO = "O evento não é um cancelamento de NF-e.";
        public const string COD_ERRO_TIPO_XML = "017";
        public const string DESC_ERRO_TIPO_XML = "O XML não é uma NF-e nem um evento de cancelamento.";
        public const string INFORME_SUPORTE_XML = "Verifique o XML enviado.";

        // Versão do leiaute (infNFe/@versao) e o modelo de cada uma
        public const string ATTR_VERSAO = "versao";
        public const string VERSAO_SCHEMA = "3.10";
        public const string VERSAO_SCHEMA_NT = "2.00";
        public const string SCHEMA_ATUAL = "PL_008d";
        public const string SCHEMA_NT = "PL_006s";
        public const string VERSAO_SCHEMA_BASE = "PL_005a";

        // Documentos aceitos
        public const string TEV_ENVENTO = "nfeProc";
        public const string TP_EVENTO_CANCELAMENTO = "110111";
        public const string VALIDA_TPNF = "Item1";
        public const string ARRT_DESC = "Description";

        // Relatório e leiaute: do cliente (raiz do CNPJ = nome da pasta) ou o padrão
        public const string DIR_DLL_CLIENTE = "JalveTia.DORVOTIA.";
        public const string SUFIXO_DANFE = ".Danfe";
        public const string DIR_VIEWER_CLIENTE = "JalveTia.DORVOTIA.";
        public const string SUFIXO_VIEWER = ".VallaTro";
        public const string DIR_DLL = "JalveTia.DORVOTIA.Padrao.Danfe";
        public const string SUFIXO_SAIDA = "";
        public const string LEIAUTE_PADRAO = "JalveTia.DORVOTIA.Padrao.VallaTro";
        public const string CARREGA_LOGOTIPO = "geraDanfeDataSet";
        public const string PARAM_LOGO_INTEIRO = "LogoInteiro";
    }
}
