/*
 * Declares P/Invoke entry points into two native printer libraries, each split into a setup class
 * and a second class for the other calls. The 2032 and 2064 pairs bind the same entry-point names.
 * None of the classes hold managed state, so any state between calls lives inside the loaded DLL.
 * Each DLL is found and loaded on the first call made through it, and if it is missing, that call
 * throws DllNotFoundException.
 */
using System.Runtime.InteropServices;

namespace DanfeNFCe.Bematech
{
    /// <summary>
    /// Bematech's 32-bit library MP2032.dll: model, port and formatted text. Return 1 on success.
    /// </summary>
    class MP2032
    {
        [DllImport("MP2032.dll", EntryPoint = "ConfiguraModeloImpressora")]
        public static extern int configurarModelo(int modelo);

        /// <summary>
        /// Strings marshal with C#'s default Ansi character set, so characters outside the system
        /// code page may not reach the library intact.
        /// </summary>
        [DllImport("MP2032.dll", EntryPoint = "IniciaPorta")]
        public static extern int iniciarPorta(string porta);

        /// <summary>
        /// The style options are plain ints passed through unchanged, and no conversion from bool
        /// happens here.
        /// </summary>
        [DllImport("MP2032.dll", EntryPoint = "FormataTX")]
        public static extern int imprimirFormatado(string texto, int tipoLetra, int italico, int sublinhado, int expandido, int enfatizado);
    }

    /// <summary>
    /// MP2032.dll's bar code, QR code, cutter, bitmap and close calls.
    /// </summary>
    class MP2032Delegate
    {
        [DllImport("MP2032.dll", EntryPoint = "ConfiguraCodigoBarras")]
        public static extern int configurarCodigoBarras(int altura, int largura, int hri, int fonte, int margem);

        [DllImport("MP2032.dll", EntryPoint = "ImprimeCodigoQRCODE")]
        public static extern int imprimirQRCode(int restauracao, int modulo, int tipo, int versao, int modo, string codigo);

        [DllImport("MP2032.dll", EntryPoint = "AcionaGuilhotina")]
        public static extern int cortarGuilhotina(int tipoCorte);

        [DllImport("MP2032.dll", EntryPoint = "ImprimeBmpEspecial")]
        public static extern int imprimirBitmap(string arquivo, int x, int y, int angulo);

        /// <summary>
        /// Takes no port argument, so which port it closes is decided inside the DLL.
        /// </summary>
        [DllImport("MP2032.dll", EntryPoint = "FechaPorta")]
        public static extern int fecharimpressora();
    }

    /// <summary>
    /// Bematech's 64-bit library MP2064.dll, same calls as MP2032.
    /// </summary>
    class MP2064
    {
        [DllImport("MP2064.dll", EntryPoint = "ConfiguraModeloImpressora")]
        public static extern int configurarModelo(int modelo);

        [DllImport("MP2064.dll", EntryPoint = "IniciaPorta")]
        public static extern int iniciarPorta(string porta);

        [DllImport("MP2064.dll", EntryPoint = "FormataTX")]
        public static extern int imprimirFormatado(string texto, int tipoLetra, int italico, int sublinhado, int expandido, int enfatizado);
    }

    /// <summary>
    /// MP2064.dll's bar code, QR code, cutter, bitmap and close calls; the bitmap is loaded into the
    /// printer's memory first, then printed from there.
    /// </summary>
    class MP2064Delegate
    {
        [DllImport("MP2064.dll", EntryPoint = "ConfiguraCodigoBarras")]
        public static extern int configurarCodigoBarras(int altura, int largura, int hri, int fonte, int margem);

        [DllImport("MP2064.dll", EntryPoint = "ImprimeCodigoQRCODE")]
        public static extern int imprimirQRCode(int restauracao, int modulo, int tipo, int versao, int modo, string codigo);

        [DllImport("MP2064.dll", EntryPoint = "AcionaGuilhotina")]
        public static extern int cortarGuilhotina(int tipoCorte);

        [DllImport("MP2064.dll", EntryPoint = "CarregaBmpMemoria")]
        public static extern int configuraBitmapMemoria(string arquivo);

        /// <summary>
        /// Shares its managed name with MP2032Delegate.imprimirBitmap but not its parameters, so
        /// switching between the two classes needs the bitmap calls rewritten, not just the class
        /// name changed.
        /// </summary>
        [DllImport("MP2064.dll", EntryPoint = "ImprimeBmpMemoria")]
        public static extern int imprimirBitmap(int posicao, string alinhamento);

        [DllImport("MP2064.dll", EntryPoint = "FechaPorta")]
        public static extern int fecharimpressora();
    }
}
