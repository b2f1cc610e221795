/*
 * Tests the NFC-e receipt calls of DanfeNFCe.DanfeNFCe: getConfiguracao picks a printer
 * configuration, iniciarImpressora and fecharImpressora bracket the job, and imprimirNFCe prints
 * the receipt in data/nfce310.xml. For thermal printers the output is read back from the file each
 * library appends to, and only the part added by the calls under test is checked. The expected QR
 * URL is rebuilt here independently by QrUrl. The Windows printer path returns PDF bytes instead,
 * and is checked directly.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using DanfeNFCe.Modelos;
using QuaneVia;
using Xunit;

namespace Tests
{
    // The receipt jobs of 004_DanfeNFCe on the NFC-e 3.10 in data/nfce310.xml (two items, two payments,
    // consumer CPF); the thermal printers print into the stand-ins' files /tmp/<library>.txt.
    public class DanfeNFCeTests
    {
        const string Site = "https://nfce.example/consulta";
        /// <summary>
        /// NomeiaFormasDePagamento replaces this file's two pag elements by their exact text, so
        /// that text must stay unchanged in the data file.
        /// </summary>
        static readonly string Xml = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "nfce310.xml"));

        public DanfeNFCeTests()
        {
            // The expected amounts use a comma decimal separator, such as "42,30", so the thread
            // culture is set to match.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
        }

        static string Library(tipoImpressora tipo)
        {
            switch (tipo)
            {
                // Only Bematech's library name depends on process bitness; Sweda and any other
                // type fall to SI300.
                case tipoImpressora.Bematech: return Environment.Is64BitProcess ? "MP2064" : "MP2032";
                case tipoImpressora.Daruma: return "DarumaFrameWork";
                case tipoImpressora.Epson: return "InterfaceEpsonNF";
                default: return "SI300";
            }
        }

        // Runs the calls and returns what they appended to the printer's stand-in file.
        static string Printed(tipoImpressora tipo, Action calls)
        {
            string file = "/tmp/" + Library(tipo) + ".txt";
            // The file may already hold output from earlier tests, so its old length marks where
            // this run's output starts; a missing file counts as 0.
            long start = File.Exists(file) ? new FileInfo(file).Length : 0;
            calls();
            byte[] all = File.ReadAllBytes(file);
            // The offset is in bytes, so the bytes are sliced before UTF-8 decoding; if the calls
            // never create the file, ReadAllBytes throws.
            return Encoding.UTF8.GetString(all, (int)start, all.Length - (int)start);
        }

        // The receipt's QR URL: the data, then the SHA-1 of the data joined to the CSC.
        static string QrUrl()
        {
            // Each UTF-8 byte becomes two uppercase hex digits, e.g. "AB" gives "41-42" and then
            // "4142".
            Func<string, string> hex = s => BitConverter.ToString(Encoding.UTF8.GetBytes(s)).Replace("-", "");
            string dados = "chNFe=35261212345678000195650010000001231000001234&nVersao=100&tpAmb=2&cDest=12345678909&dhEmi=" + hex("2026-12-14T10:20:30-03:00")
                + "&vNF=42.30&vICMS=0.00&digVal=" + hex("q1w2e3r4t5y6u7i8o9p0a1s2d3f=") + "&cIdToken=000001";
            // The hash covers the ASCII bytes of the data followed by the CSC, written as 40
            // lowercase hex digits.
            string hash = BitConverter.ToString(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(dados + "CSCTESTE123"))).Replace("-", "").ToLower();
            return Site + "?" + dados + "&cHashQRCode=" + hash;
        }

        // qr: the printer's QR tag around the URL ({0}), which ends in the line break that getConfiguracao turns on.
        [Theory]
        [InlineData(tipoImpressora.Bematech, 48, 1, 1, null)]
        [InlineData(tipoImpressora.Daruma, 57, 1, 0, "\n<QrCodeRetorno modo=\"3\" Tamanho=\"3\" Code=\"{0}\r\n\" />")]
        [InlineData(tipoImpressora.Epson, 56, 1, 1, "<QR_CODE modo=\"3\" Tamanho=\"3\" Code=\"{0}\r\n\"></QR_CODE>")]
        [InlineData(tipoImpressora.Sweda, 56, 0, 0, null)]
        public void ImprimeCupomNaImpressoraTermica(tipoImpressora tipo, int largura, int abre, int fecha, string qr)
        {
            printerConfiguracao configuracao = DanfeNFCe.DanfeNFCe.getConfiguracao(tipo);
            Assert.Equal(largura, ((dynamic)configuracao.configuracao).printerCharPerLine);
            string texto = Printed(tipo, () =>
            {
                Assert.Equal(abre, DanfeNFCe.DanfeNFCe.iniciarImpressora(configuracao));
                // With the last argument true, the receipt goes to the printer and nothing is
                // returned.
                Assert.Null(DanfeNFCe.DanfeNFCe.imprimirNFCe(Xml, Site, "000001", "CSCTESTE123", null, configuracao, true));
                Assert.Equal(fecha, DanfeNFCe.DanfeNFCe.fecharImpressora(configuracao));
            });
            // The 44-digit access key is expected in 11 groups of four.
            foreach (string esperado in new[] { "MERCADO BOM PREÇO LTDA", "ARROZ TIPO 1 5KG", "FEIJÃO PRETO 1KG", "15,50", "VALOR TOTAL R$", "42,30",
                "Dinheiro", "20,00", "Cartao de Credito", "30,00", "3526 1212 3456 7800 0195 6500 1000 0001 2310 0000 1234", Site + "?chNFe=",
                "CONSUMIDOR CNPJ/CPF: 12345678909", "Protocolo de autorização: 135260000012345" })
                Assert.Contains(esperado, texto);
            // The change is 20,00 + 30,00 - 42,30 = 7,70; the regex allows any run of padding
            // spaces.
            Assert.Matches(@"TROCO R\$ +7,70", texto);
            // The QR markup is checked here only for Daruma and Epson; the Sweda QR is checked in
            // QRCodeLevaHashDosDadosComOCsc.
            if (qr != null) Assert.Contains(string.Format(qr, QrUrl()), texto);
        }

        [Fact]
        public void GeraPdfParaImpressoraWindows()
        {
            printerConfiguracao configuracao = DanfeNFCe.DanfeNFCe.getConfiguracao(tipoImpressora.WindowsPadrao);
            Assert.Equal(1, DanfeNFCe.DanfeNFCe.iniciarImpressora(configuracao));
            byte[] pdf = DanfeNFCe.DanfeNFCe.imprimirNFCe(Xml, Site, "000001", "CSCTESTE123", null, configuracao, false);
            // ISO-8859-1 maps every byte to one char, so the PDF header and accented text can be
            // searched as a string.
            string texto = Encoding.GetEncoding(28591).GetString(pdf);
            Assert.StartsWith("%PDF", texto);
            foreach (string esperado in new[] { "MERCADO BOM PREÇO LTDA", "ARROZ TIPO 1 5KG", "FEIJÃO PRETO 1KG", "42,30", "Cartao de Credito", "MARIA DA SILVA", "QRCode: " })
                Assert.Contains(esperado, texto);
            Assert.Matches(@"TROCO R\$ +7,70", texto);
            Assert.Equal(1, DanfeNFCe.DanfeNFCe.fecharImpressora(configuracao));
            // Perto has no configuration, so getConfiguracao returns null.
            Assert.Null(DanfeNFCe.DanfeNFCe.getConfiguracao(tipoImpressora.Perto));
        }

        [Fact]
        public void QRCodeLevaHashDosDadosComOCsc()
        {
            string texto = Printed(tipoImpressora.Sweda, () =>
                DanfeNFCe.DanfeNFCe.imprimirNFCe(Xml, Site, "000001", "CSCTESTE123", null, DanfeNFCe.DanfeNFCe.getConfiguracao(tipoImpressora.Sweda), true));
            Assert.Contains("<ad1><qrcode>" + QrUrl() + "</qrcode></ad1>", texto);
        }

        [Fact]
        public void NomeiaFormasDePagamento()
        {
            string pags = "";
            // Nine payments of 1,00 total 9,00, less than 42,30, so no change line should appear.
            foreach (string codigo in new[] { "02", "04", "05", "10", "11", "16", "17", "99", "15" }) pags += "<pag><tPag>" + codigo + "</tPag><vPag>1.00</vPag></pag>";
            // If this exact text is not found, Replace leaves the XML unchanged and the name
            // checks fail.
            string xml = Xml.Replace("<pag><tPag>01</tPag><vPag>20.00</vPag></pag><pag><tPag>03</tPag><vPag>30.00</vPag></pag>", pags);
            string texto = Printed(tipoImpressora.Daruma, () =>
                DanfeNFCe.DanfeNFCe.imprimirNFCe(xml, Site, "000001", "CSCTESTE123", null, DanfeNFCe.DanfeNFCe.getConfiguracao(tipoImpressora.Daruma), true));
            // Code 15 has no name in the list, so it is printed as the raw code.
            foreach (string nome in new[] { "Cheque", "Cartao de Debito", "Cartão da Loja", "Vale Alim.", "Vale Presente", "Dep. Bancario", "Una PIX Transf.", "Outros", "15" })
                Assert.Matches("\n" + Regex(nome) + " +1,00\r", texto);
            Assert.DoesNotContain("TROCO", texto);
        }

        /// <summary>
        /// Escaping keeps the dot in "Dep. Bancario" literal.
        /// </summary>
        static string Regex(string texto) { return System.Text.RegularExpressions.Regex.Escape(texto); }

        // Daruma markup: a formatting tag opens enabled and closes disabled; the cutter element is closed.
        [Fact]
        public void DarumaMarcacao()
        {
            // The Daruma class is found by name and its static methods are invoked with a null
            // target.
            Type daruma = typeof(DanfeNFCe.DanfeNFCe).Assembly.GetType("DanfeNFCe.Daruma.DarumaFrameWork");
            var configuracao = new printerConfiguracao { configuracao = new printerConfiguracaoDaruma { printerCharPerLine = 1 } };
            Assert.Equal("<enableEmphasized>A</disableEmphasized>", daruma.GetMethod("getTextoLayout").Invoke(null, new object[] { "A", configuracao }));
            Assert.Equal("<Guilhotina><Sangria Modo=\"1\" Comandos=\"00\" Quantidade=\"0\" /></Guilhotina>", daruma.GetMethod("getGuilhotina").Invoke(null, new object[] { 1 }));
        }

        [Fact]
        public void RecusaLarguraZeroEXmlVazio()
        {
            // printerCharPerLine is left at its default of 0, which imprimirNFCe rejects before
            // printing.
            var configuracao = new printerConfiguracao { printerTipoImpressora = tipoImpressora.Daruma, configuracao = new printerConfiguracaoDaruma() };
            EvbeRen erro = Assert.Throws<EvbeRen>(() => DanfeNFCe.DanfeNFCe.imprimirNFCe(Xml, Site, "000001", "CSCTESTE123", null, configuracao, true));
            Assert.Contains("printerCharPerLine da impressora deve ser maior que zero", erro.Message);
            // An empty XML string fails with its own message, which is compared in full.
            erro = Assert.Throws<EvbeRen>(() => DanfeNFCe.DanfeNFCe.imprimirNFCe("", Site, "000001", "CSCTESTE123", null, configuracao, true));
            Assert.Equal("DanfeNFCe.imprimirNFCe() - O conteúdo do XML não pode ser inválido!", erro.Message);
        }
    }
}
