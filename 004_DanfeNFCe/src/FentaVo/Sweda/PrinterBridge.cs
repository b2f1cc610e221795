/*
 * Declares static bindings to functions exported by SI300.dll and helpers that build markup-tagged
 * text strings. getTextoLayout wraps text in tags chosen by numeric flags on a
 * printerConfiguracaoSweda, getQRCode wraps a QR payload in nested tags, and AnalisaRetorno and
 * AnalisaErro turn integer return codes into Portuguese messages. The helpers do not call the
 * native functions; they only build or interpret strings and ints.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using DanfeNFCe.Modelos;
using QRCodeLib;

namespace FentaVo.Sweda
{
    /// <summary>
    /// All members are static, so the class holds no state of its own.
    /// </summary>
    public class PrinterBridge
    {
        #region Metodos

        #region "Métodos do SI300.DLL"

        /// <summary>
        /// Each import declares Cdecl, meaning the caller cleans the stack; a declaration that did
        /// not match the native export would unbalance the stack on every call.
        /// </summary>
        [DllImport("SI300.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SI300_eBuscarPortaVelocidade();

        /// <summary>
        /// LPStr passes both inputs as null-terminated ANSI strings; ret is passed by reference, so
        /// the native side can hand a string back through it.
        /// </summary>
        [DllImport("SI300.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SI300_rConsultaStatusImpressora([MarshalAs(UnmanagedType.LPStr)] string indice, [MarshalAs(UnmanagedType.LPStr)] string retorno, ref String ret);

        [DllImport("SI300.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SI300_rStatusGuilhotina();

        [DllImport("SI300.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SI300_rStatusDocumento();

        [DllImport("SI300.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SI300_fecharPorta();

        [DllImport("SI300.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SI300_regEnterFinal(String valor);

        [DllImport("SI300.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SI300_regTabulacao(String tab);

        /// <summary>
        /// A StringBuilder is marshaled as a writable buffer whose size is set by the builder's
        /// capacity, so native code can write the port into it.
        /// </summary>
        [DllImport("SI300.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SI300_regPortaComunicacao(StringBuilder porta);

        [DllImport("SI300.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SI300_regCodePageAutomatico(String value);

        [DllImport("SI300.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SI300_regModoGaveta(string status);

        [DllImport("SI300.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SI300_iAcionarGaveta();

        /// <summary>
        /// The text is passed together with an explicit Int32 length.
        /// </summary>
        [DllImport("SI300.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SI300_iImprimirTexto(String texto, Int32 tamanho);

        [DllImport("SI300.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SI300_iImprimirImagem(String arq);

        #endregion

        #region Metodos Auxiliares

        /// <summary>
        /// Função para Configurar o layout para nao imprimir a area7 que sao os recibos, e sim a DANFE.
        /// </summary>
        public static string getTextoLayout(string texto, printerConfiguracao configuracao) {
            string result = texto;

            // Throws unless configuracao.configuracao is a printerConfiguracaoSweda. Value
            // 1 wraps the text in <ce></ce>, value 2 puts the closing tag first, and any other
            // value leaves it as it is.
            if (((printerConfiguracaoSweda)(dynamic)configuracao.configuracao).imprimir_cabecalho == 1)
                result = "<ce>" + result + "</ce>";
            else if (((printerConfiguracaoSweda)(dynamic)configuracao.configuracao).imprimir_cabecalho == 2)
                result = "</ce>" + result + "<ce>";

            // Each of these three flags equal to 1 adds another <e></e> layer outside the previous
            // result. For example, "X" with imprimir_cabecalho 1 and exibir_consumidor 1 becomes
            // "<e><ce>X</ce></e>", and all three set gives three nested layers.
            if (((printerConfiguracaoSweda)(dynamic)configuracao.configuracao).exibir_consumidor == 1)
                result = "<e>" + result + "</e>";

            if (((printerConfiguracaoSweda)(dynamic)configuracao.configuracao).exibir_forma_pagamento == 1)
                result = "<e>" + result + "</e>";
            
            if (((printerConfiguracaoSweda)(dynamic)configuracao.configuracao).exibir_troco == 1)
                result = "<e>" + result + "</e>";

            return result;
        }

        /// <summary>
        /// Função de mensagem formatada de erros do metodo iImprimirTexto.
        /// </summary>
        public static string AnalisaRetorno(int retorno)
        {
            string mensagem = string.Empty;

            // Only 0, 1 and -99 have their own text; any other code, such as -8, yields "Erro".
            switch (retorno) {
                case 0: mensagem = "Sem erro"; break;
                case 1: mensagem = "Erro de CRC"; break;
                case -99: mensagem = "Erro Geral"; break;
                default: mensagem = "Erro"; break;
            }

            return mensagem;
        }

        /// <summary>
        /// Função de mensagem formatada de erros do metodo consultarStatusImpressora.
        /// </summary>
        public static string AnalisaErro(int retorno)
        {
            string mensagem = string.Empty;

            // This table differs from AnalisaRetorno: -8 gets its own message, while 1 falls
            // through to "Erro".
            switch (retorno)
            {
                case -99: mensagem = "Erro Geral"; break;
                case -8: mensagem = "Erro Impressora"; break;
                case 0: mensagem = "Sem erro"; break;
                default: mensagem = "Erro"; break;
            }

            return mensagem;
        }

        #endregion

        #endregion
        
        #region qrcode

        public static string getQRCode(string qrcode, string qualidade, int largura) {
            string s = string.Empty;
            // The qrcode tag goes inside and ad1 outside, so "abc" becomes
            // "<ad1><qrcode>abc</qrcode></ad1>".
            s += "<qrcode>" + qrcode + "</qrcode>";
            s = "<ad1>" + s + "</ad1>";

            return s;
        }

        #endregion
    }
}
