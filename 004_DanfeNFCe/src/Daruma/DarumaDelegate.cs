/*
 * Maps the receipt printer steps one to one onto DarumaFrameWork calls. Each static method passes
 * its arguments on and returns the vendor's result unchanged, either an int status or a string.
 */
using DanfeNFCe.Modelos;

namespace DanfeNFCe.Daruma
{
    /// <summary>
    /// The receipt's calls on DarumaFrameWork under the names DanfeNFCePrinter uses.
    /// </summary>
    class DarumaDelegate
    {
        public static int iniciarImpressora() { return DarumaFrameWork.eBuscarPortaVelocidade_DUAL_DarumaFramework(); }
        /// <summary>
        /// The second argument of iConfigurarGuilhotina is always "0"; only the first comes from
        /// the caller.
        /// </summary>
        public static int configurarGuilhotina(string habilitar) { return DarumaFrameWork.iConfigurarGuilhotina_DUAL_DarumaFramework(habilitar, "0"); }
        public static int configurarGaveta(string modo) { return DarumaFrameWork.regModoGaveta_DUAL_DarumaFramework(modo); }
        public static int configurarAvanco(string linhas) { return DarumaFrameWork.regLinhasGuilhotina_DUAL_DarumaFramework(linhas); }
        public static string limpaTexto(string texto, printerConfiguracao configuracao) { return DarumaFrameWork.getTextoLayout(texto, configuracao); }
        public static int imprimirTexto(string texto, int tamanho) { return DarumaFrameWork.iImprimirTexto_DUAL_DarumaFramework(texto, tamanho); }
        public static string verificarQRCode(string qrcode, string qualidade, int modulo) { return DarumaFrameWork.getQRCode(qrcode, qualidade, modulo); }
        public static string definirModo(int tipoAcionamento) { return DarumaFrameWork.getGuilhotina(tipoAcionamento); }
        /// <summary>
        /// arquivo goes to iEnviarBMP exactly as given, with no check here that the file exists.
        /// </summary>
        public static int enviarBitmapLogo(string arquivo) { return DarumaFrameWork.iEnviarBMP_DUAL_DarumaFramework(arquivo); }
    }
}
