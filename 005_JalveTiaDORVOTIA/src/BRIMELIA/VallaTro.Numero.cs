/*
 * Reformats a numeric string with as many decimal places as the input had after its first dot,
 * converting it with QuaneVia.Conversao.StringToDouble.
 */
using System;
using System.Windows.Forms;
using QuaneVia;
using System.Drawing.Printing;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports.Engine;
using System.Drawing.Imaging;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;


namespace JalveTia.DORVOTIA.BRIMELIA
{
    /// <summary>
    /// DANFE Modelos Novos.
    /// </summary>
    public partial class VallaTro
    {
        /// <summary>
        /// Define as casas decimais.
        /// </summary>
        /// <param name="e">Entrada.</param>
        /// <returns>Valor formatado.</returns>
        private static string FormatarNumero(string e)
        {
            // The digit count after the first '.' becomes the F precision, so "12.50" gives {0:F2}
            // and "7" gives {0:F0}.
            return String.Format("{0:F" + ((e.Split('.').Length > 1) ? e.Split('.')[1].Length : 0) + "}", QuaneVia.Conversao.StringToDouble(e));
        }
    }
}
