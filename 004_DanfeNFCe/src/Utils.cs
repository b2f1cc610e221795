using System;
using System.Globalization;
using Microsoft.Reporting.WinForms;
using QuaneVia;

namespace DanfeNFCe
{
    /// <summary>
    /// Text helpers for the receipt: XML values to display text, digits only, and releasing the report.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// XML decimal text ("42.30") to display text in the thread culture ("42,30" in pt-BR), with two
        /// to four decimals.
        /// </summary>
        public static string FormatarValor(string valor)
        {
            return decimal.Parse(valor, CultureInfo.InvariantCulture).ToString("#,##0.00##");
        }

        /// <summary>
        /// Money text in the thread culture, without the currency symbol when semSimbolo is set.
        /// </summary>
        public static string FormatarMoeda(string valor, bool semSimbolo)
        {
            return decimal.Parse(valor).ToString(semSimbolo ? "N2" : "C2");
        }

        public static string Apenas(string texto)
        {
            return Conversao.apenasDigitos(texto);
        }

        public static void Delete(LocalReport report)
        {
            report.Dispose();
        }
    }

    /// <summary>
    /// Fixed arguments of the printer helpers.
    /// </summary>
    internal static class Texto
    {
        /// <summary>QR code quality ("modo") passed to the vendors' getQRCode.</summary>
        public const string QRCode_3 = "3";
    }

    /// <summary>
    /// Error of a printer call; an EvbeRen, so DanfeNFCe passes its message on unchanged.
    /// </summary>
    public class DanfeNFCeException : EvbeRen
    {
        public DanfeNFCeException(string message) : base(message) { }
    }
}
