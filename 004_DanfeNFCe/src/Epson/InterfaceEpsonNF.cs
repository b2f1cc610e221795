/*
 * Declares the native entry points of InterfaceEpsonNF.dll, plus two helpers that turn print
 * settings and QR data into Epson tag markup strings. Each extern method is bound by name to that
 * library, and the library is looked up on the first call of each one, so a missing DLL shows up
 * only when a call is made. getTextoLayout and getQRCode call none of the externs: they only build
 * strings, and sending those strings to the printer is left to the caller. Every member is static,
 * so the class keeps no state of its own.
 */
using System;
using System.Runtime.InteropServices;
using DanfeNFCe.Modelos;

namespace DanfeNFCe.Epson
{
    class InterfaceEpsonNF
    {
        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int ConfiguraTaxaSerial(int dwTaxa);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int IniciaPorta(string pszPorta);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int FechaPorta();

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int ImprimeTexto(string pszTexto);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int ImprimeTextoTag(string pszTexto);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int FormataTX(string pszTexto, int dwTipoLetra,
            int dwItalico, int dwSublinhado, int dwExpandido, int dwEnfatizado);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int AcionaGuilhotina(int dwTipoCorte);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int ComandoTX(string pszComando, int dwTamanho);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int Le_Status();

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int Le_Status_Gaveta();

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int ConfiguraCodigoBarras(int dwAltura, int dwLargura, int dwHRI, int dwFonte, int dwMargem);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int ImprimeCodigoBarrasCODABAR(string pszCodigo);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int ImprimeCodigoBarrasCODE128(string pszCodigo);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int ImprimeCodigoBarrasCODE39(string pszCodigo);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int ImprimeCodigoBarrasCODE93(string pszCodigo);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int ImprimeCodigoBarrasEAN13(string pszCodigo);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int ImprimeCodigoBarrasEAN8(string pszCodigo);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int ImprimeCodigoBarrasITF(string pszCodigo);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int ImprimeCodigoBarrasUPCA(string pszCodigo);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int ImprimeCodigoBarrasUPCE(string pszCodigo);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int ImprimeCodigoBarrasPDF417(int dwCorrecao, int dwAltura,
            int dwLargura, int dwColunas, string pszCodigo);

        /// <summary>
        /// Prints a QR code directly through the library, while getQRCode below only builds markup
        /// text. The two routes take size and content through different parameters.
        /// </summary>
        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int ImprimeCodigoQRCODE(int dwRestauracao, int dwModulo,
            int dwTipo, int dwVersao, int dwModo, string pszCodigo);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int GerarQRCodeArquivo(string pszFileName, string pszDados);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int ImprimeBmpEspecial(string pszFileName, int dwX, int dwY, int dwAngulo);

        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int Habilita_Log(int dwEstado, string pszCaminho);

        //Função de impressão de cheque, utilizada somente em impressoras
        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int ImprimeCheque(string szIndice, string szValor, string szData, string szPara, string szCidade, string szAdicional);

        /// <summary>
        /// VBByRefStr marshals the string as a writable buffer of its current length and copies the
        /// native result back into pszCodigo. The string passed in must therefore already be long
        /// enough to hold the code that is read.
        /// </summary>
        [DllImport("InterfaceEpsonNF.dll")]
        public static extern int LeMICR([MarshalAs(UnmanagedType.VBByRefStr)] ref String pszCodigo);

        /// <summary>
        /// Wraps texto in Epson formatting tags. configuracao.configuracao must hold a
        /// printerConfiguracaoEpson, and that cast is checked only at run time. Unlike the Daruma
        /// version, this one has no bold check, and printerCharPerLine only acts for the values 1 and 2.
        /// </summary>
        public static string getTextoLayout(string texto, printerConfiguracao configuracao)
        {
            // result starts as texto unchanged, so a configuration where no value equals 1 returns
            // the input exactly as given.
            String result = texto;

            // Each step wraps the current result, so later tags end up outermost:
            // printerCharPerLine 2 with italico 1 turns "x" into
            // <ITALIC><DOUBLE_HEIGTH>x</DOUBLE_HEIGTH></ITALIC>. Every check repeats the dynamic
            // cast, so the runtime binder runs once per property read.
            if (((printerConfiguracaoEpson)(dynamic)configuracao.configuracao).printerCharPerLine == 1)
                result = "<EMPHASIZED>" + result + "</EMPHASIZED>";
            else if (((printerConfiguracaoEpson)(dynamic)configuracao.configuracao).printerCharPerLine == 2)
                result = "<DOUBLE_HEIGTH>" + result + "</DOUBLE_HEIGTH>";

            if (((printerConfiguracaoEpson)(dynamic)configuracao.configuracao).italico == 1)
                result = "<ITALIC>" + result + "</ITALIC>";

            if (((printerConfiguracaoEpson)(dynamic)configuracao.configuracao).sublinhado == 1)
                result = "<UNDERLINE>" + result + "</UNDERLINE>";

            // Only the exact value 1 switches a flag on; 0, 2 or negative values leave the text
            // unwrapped.
            if (((printerConfiguracaoEpson)(dynamic)configuracao.configuracao).expandido == 1)
                result = "<EXPANDED>" + result + "</EXPANDED>";

            return result;
        }

        /// <summary>
        /// QR-code markup for the Epson tag printer: &lt;QR_CODE modo="qualidade" Tamanho="modulo"
        /// Code="qrcode"&gt;&lt;/QR_CODE&gt;. The modulo value is written as decimal text.
        /// </summary>
        public static string getQRCode(string qrcode, string qualidade, int modulo)
        {
            string result = "";

            // qualidade and qrcode are inserted as given. For example, getQRCode("abc", "M", 4)
            // yields <QR_CODE modo="M" Tamanho="4" Code="abc"></QR_CODE>, with no leading line
            // break, unlike the Daruma form.
            result = "<QR_CODE modo=\"" + qualidade + "\"";
            result = result + " Tamanho=\"" + Convert.ToString(modulo) + "\"";
            result = result + " Code=\"" + qrcode + "\"";
            result = result + "></QR_CODE>";

            return result;
        }
    }
}
