/*
 * Formats a numeric string with digit grouping, keeping as many decimals as the text has after its
 * first dot.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace JalveTia.DORVOTIA.TORTEMEX
{
    public partial class VallaTro
    {
        static string FormatarNumero(string valor)
        {
            string[] s = valor.Split('.');
            // With no dot, a stays 0 and "n0" shows no decimals; "12.50" gives a = 2.
            int a = 0;
            if (s.Length > 1)
                a = s[1].Length;

            return String.Format("{0:n" + a + "}", QuaneVia.Conversao.StringToDouble(valor));
        }
    }
}
