using System;
using System.Xml.Linq;

namespace QuaneVia
{
    /// <summary>
    /// Resposta de erro padrão das bibliotecas: o EvbeRen escrito no XML que
    /// Geral.getEvbeRenMensagem lê de volta (Dsc_mensagem, Data_hora, Dsc_erro, Ide_execucao e,
    /// em StackTrace, a exceção interna no mesmo formato).
    /// </summary>
    public static class RespostaPadraoErro
    {
        public static string obterXmlErroSW(EvbeRen erro)
        {
            return montarXmlErro(erro).ToString(SaveOptions.DisableFormatting);
        }

        public static EvbeRen criarRspErroSWPorMsg(string mensagem, Exception erro)
        {
            return new EvbeRen(mensagem, erro);
        }

        private static XElement montarXmlErro(Exception erro)
        {
            EvbeRen sw = erro as EvbeRen;
            return new XElement("Erro",
                new XElement("Ide_execucao", sw == null ? "" : sw.InformacaoSuporte),
                new XElement("Data_hora", sw == null ? "" : sw.OqueAconteceu),
                new XElement("Dsc_erro", sw == null ? "" : sw.AcaoUsuario),
                new XElement("Dsc_mensagem", erro.Message),
                new XElement("StackTrace", erro.InnerException == null ? "" : montarXmlErro(erro.InnerException).ToString(SaveOptions.DisableFormatting)));
        }
    }

    public partial class EvbeRen
    {
        public static EvbeRen criarExceptionC(string mensagem)
        {
            return new EvbeRen(mensagem);
        }

        public static EvbeRen montarRspErroSWComInnerExceptions(string mensagem, Exception inner, string oqueAconteceu, string acaoUsuario, string informacaoSuporte)
        {
            return new EvbeRen(mensagem, inner, oqueAconteceu, acaoUsuario, informacaoSuporte);
        }

        public static EvbeRen criarExceptionPorXmlErro(string xmlErro)
        {
            return Geral.getEvbeRenMensagem(xmlErro);
        }

        /// <summary>As mensagens da exceção e das internas, uma após a outra.</summary>
        public static string obterMsgExceptions(Exception erro)
        {
            string mensagem = "";
            for (Exception e = erro; e != null; e = e.InnerException)
                mensagem += (mensagem.Length > 0 ? " " : "") + e.Message;
            return mensagem;
        }
    }
}
