using DanfeNFCe.Modelos;

namespace DanfeNFCe.Epson
{
    /// <summary>
    /// The receipt's calls on InterfaceEpsonNF under the names DanfeNFCePrinter uses; the text carries
    /// Epson tags, so it goes out through ImprimeTextoTag.
    /// </summary>
    class EpsonDelegate
    {
        public static string limpaTexto(string texto, printerConfiguracao configuracao) { return InterfaceEpsonNF.getTextoLayout(texto, configuracao); }
        public static int imprimirTexto(string texto) { return InterfaceEpsonNF.ImprimeTextoTag(texto); }
        public static string verificarQRCode(string qrcode, string qualidade, int modulo) { return InterfaceEpsonNF.getQRCode(qrcode, qualidade, modulo); }
        public static int cortaPapel(int tipoCorte) { return InterfaceEpsonNF.AcionaGuilhotina(tipoCorte); }
        public static int AdicionarLogotipo(string arquivo, int x, int y, int angulo) { return InterfaceEpsonNF.ImprimeBmpEspecial(arquivo, x, y, angulo); }
        public static int fechara() { return InterfaceEpsonNF.FechaPorta(); }
    }
}
