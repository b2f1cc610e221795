/*
 * Groups error formatting, web service calls and small conversions for the MDF-e library into
 * classes, each with a static Novo factory. The service wrappers pass the XML to a proxy the
 * caller has configured and return its answer unchanged.
 */
using System;
using System.Drawing;
using System.IO;
using GalmeVel;
using QuaneVia;

namespace SWEnotaClasses
{
    /// <summary>Textos de erro da biblioteca do MDF-e: o EvbeRen como resposta de erro padrão.</summary>
    public class Erro
    {
        public static Erro Novo() { return new Erro(); }

        public string ApresentarRetornoERRO(EvbeRen erro) { return RespostaPadraoErro.obterXmlErroSW(erro); }
        /// <summary>
        /// The string overloads only build an EvbeRen and hand it to the first overload, so the
        /// error XML format lives in one place.
        /// </summary>
        public string ApresentarRetornoERRO(string mensagem) { return ApresentarRetornoERRO(new EvbeRen(mensagem)); }
        public string ApresentarRetornoERRO(string mensagem, Exception erro) { return ApresentarRetornoERRO(new EvbeRen(mensagem, erro)); }
        public string ApresentarRetornoERRO(string mensagem, Exception erro, string oqueAconteceu, string acaoUsuario, string informacaoSuporte)
        {
            return ApresentarRetornoERRO(new EvbeRen(mensagem, erro, oqueAconteceu, acaoUsuario, informacaoSuporte));
        }
    }

    /// <summary>Resposta do serviço Geral (dados do cliente, ou o erro que ele dá).</summary>
    public class Texto
    {
        public static Texto Novo() { return new Texto(); }

        public string RetornoComFalhasAlertas(GalmeVel.nfeObrarixSwGeral.nfeObrarixSwGeral servico) { return servico.obterClienteWeb(); }
    }

    /// <summary>Chamadas aos serviços do MDF-e e aos de cadastro e status.</summary>
    public class Sefaz
    {
        public static Sefaz Novo() { return new Sefaz(); }

        public string LoteEnviar(GalmeVel.mdfeEnotaSwEmissao.mdfeEnotaSwEmissao servico, string xml) { return servico.LoteEnviar(xml); }
        public string CancelarMdfe(GalmeVel.mdfeEnotaSwCancelamento.mdfeEnotaSwCancelamento servico, string xml) { return servico.CancelarMdfe(xml); }
        public string ConsultaCadastro(GalmeVel.nfeObrarixSwConsultaCadastro.nfeObrarixSwConsultaCadastro servico, string xml) { return servico.consultaCadastro(xml); }
        public string StatusServico(GalmeVel.nfeObrarixSwConsultaStatus.nfeObrarixSwConsultaStatus servico, string xml) { return servico.consultaStatusServico(xml); }
    }

    /// <summary>
    /// UltimasDuasCasasDecimais keeps the sign and drops any third decimal: 1.479 gives 0.479 × 100
    /// = 47.9, cast to 47, and -1.47 gives -47.
    /// </summary>
    public class Funcoes
    {
        public static Funcoes Novo() { return new Funcoes(); }

        /// <summary>As duas casas decimais do valor, como inteiro (1,47 dá 47).</summary>
        public int UltimasDuasCasasDecimais(decimal valor) { return (int)((valor - decimal.Truncate(valor)) * 100); }

        /// <summary>
        /// Invalid Base64 throws FormatException, and the MemoryStream stays open because
        /// Image.FromStream needs its stream for as long as the image lives.
        /// </summary>
        public Image ConverterStringBase64ParaImageByte(string base64) { return Image.FromStream(new MemoryStream(Convert.FromBase64String(base64))); }
    }

    public class Tipos
    {
        public static Tipos Novo() { return new Tipos(); }

        /// <summary>
        /// Enum.Parse is case-sensitive here. It throws ArgumentException for an unknown name or
        /// for a T that is not an enum, and it also accepts numeric text.
        /// </summary>
        public T ConverterStringParaEnum<T>(string valor) { return (T)Enum.Parse(typeof(T), valor); }
    }
}
