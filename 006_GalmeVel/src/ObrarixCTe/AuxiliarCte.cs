using System;
using QuaneVia;

namespace ObrarixCTe.Modelos.MSW
{
    /// <summary>Versões do leiaute do CT-e para o envio em lote.</summary>
    public enum versaoCTeSefazSchema { v104, v200 }
}

namespace ObrarixCTe.Auxiliares
{
    public static class AuxiliarCte
    {
        /// <summary>Serviço do cancelamento no leiaute antigo (cancCTe).</summary>
        public static GalmeVel.cteObrarixSwCancelamento.cteObrarixSwCancelamento criarRequisicaoCteCancelar()
        {
            return new GalmeVel.cteObrarixSwCancelamento.cteObrarixSwCancelamento();
        }

        /// <summary>Serviço do cancelamento por evento (eventoCTe 110111).</summary>
        public static GalmeVel.cteObrarixSwEventoCancelamento.cteObrarixSwEventoCancelamento criarRequisicaoCancelEventoCte()
        {
            return new GalmeVel.cteObrarixSwEventoCancelamento.cteObrarixSwEventoCancelamento();
        }

        /// <summary>Versão do leiaute do conteúdo compactado; "1" não é uma delas.</summary>
        public static ObrarixCTe.Modelos.MSW.versaoCTeSefazSchema selecionarVersaoWebServer(string versao)
        {
            ObrarixCTe.Modelos.MSW.versaoCTeSefazSchema v;
            if (!Enum.TryParse("v" + (versao ?? "").Replace(".", ""), out v) || !Enum.IsDefined(typeof(ObrarixCTe.Modelos.MSW.versaoCTeSefazSchema), v))
                throw EvbeRen.criarExceptionC("Versão do webService do Conteúdo selecionado é inválida :" + QuaneVia.Extensoes.Extensoes.converterVersaoLayout(versao) + ". Por favor selecione uma versão válida (ex.: 1.0, 1.1, 2.0, 3.0, 3.2).");
            return v;
        }
    }
}

namespace system.dados
{
    /// <summary>Marcas do conteúdo enviado ao CT-e, comparadas com o texto em minúsculas ou na primeira linha.</summary>
    public static class cteEnvio
    {
        public const string TagC = "<canccte";
        public const string TagRaizEnvioDistLote = "<envioDistLote";
        public const string TagRaizEnvioDistLoteMinusculo = "<enviodistlote";
    }
}
