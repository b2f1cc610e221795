/*
 * Formats a numeric string with digit grouping, keeping as many decimal places as the text has
 * after its first dot.
 */
using System;
using System.Windows.Forms;

using Modelos;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

namespace JalveTia.DORVOTIA.SELLETIX
{
    public partial class VallaTro
    {
        private static string FormatarNumero(string valor)
        {
            string[] partes;
            int casasDecimais=0;
            partes=valor.Split('.');
            if(partes.Length>1)
            {
                // For "12.345" this gives 3. With no dot it stays 0, so no decimals are shown.
                casasDecimais=partes[1].Length;
            }
            return string.Format("{0:N" + casasDecimais + "}", QuaneVia.Conversao.StringToDouble(valor));
        }
    }
}
