/*
 * Maps the receipt printer steps one to one onto the Sweda SI300 calls of PrinterBridge, passing
 * the arguments through and returning the bridge's int status or string unchanged.
 */
using DanfeNFCe.Modelos;
using FentaVo.Sweda;

namespace DanfeNFCe.Sweda
{
    /// <summary>
    /// The receipt's calls on the Sweda SI300 bridge under the names DanfeNFCePrinter uses.
    /// </summary>
    class SwedaDelegate
    {
        public static int iniciarImpressora() { return PrinterBridge.SI300_eBuscarPortaVelocidade(); }
        public static string limpaTexto(string texto, printerConfiguracao configuracao) { return PrinterBridge.getTextoLayout(texto, configuracao); }
        public static int imprimirTexto(string texto, int tamanho) { return PrinterBridge.SI300_iImprimirTexto(texto, tamanho); }
        /// <summary>
        /// largura fills the same third slot of getQRCode that the Daruma and Epson delegates fill
        /// with modulo.
        /// </summary>
        public static string verificarQRCode(string qrcode, string qualidade, int largura) { return PrinterBridge.getQRCode(qrcode, qualidade, largura); }
        public static int imprimirBitmap(string arquivo) { return PrinterBridge.SI300_iImprimirImagem(arquivo); }
        public static int fecharPorta() { return PrinterBridge.SI300_fecharPorta(); }
    }
}
