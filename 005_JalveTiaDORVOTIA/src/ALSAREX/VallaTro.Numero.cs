/*
 * Reformats a numeric string with culture-specific digit grouping, keeping as many decimal places
 * as the input shows after its first dot.
 */
using System;
using Modelos;
using QuaneVia;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;


namespace JalveTia.DORVOTIA.ALSAREX
{
    public partial class VallaTro
    {
        private static string FormatarNumero(string e)
        {
            string texto = e;
            string[] partes;
            int casasDecimais;
            char[] separador = new char[1];
            separador[0] = '.';
            partes = texto.Split(separador);
            casasDecimais = 0;
            if (partes.Length > 1)
            {
                casasDecimais = partes[1].Length;
            }
            // For example, "1234.50" yields the format "{0:N2}" with two decimals, while input
            // without a dot yields "{0:N0}" with none.
            return string.Format("{0:N" + casasDecimais + "}", QuaneVia.Conversao.StringToDouble(e));
        }
    }
}
