/*
 * Formats a numeric string with digit grouping, keeping as many decimal places as it had after its
 * first dot.
 */
using System;
using QuaneVia;

namespace JalveTia.DORVOTIA.DORNELOR
{
    public partial class VallaTro
    {
		private static string FormatarNumero(string valor) {
			string[] partes= valor.Split('.');
			// Example: "12.50" gives two places; a value without a dot gives zero.
			int casasDecimais= 0; if(partes.Length>1){ casasDecimais= partes[1].Length; }
			return string.Format("{0:n"+casasDecimais+"}",Conversao.StringToDouble(valor));
		}
    }
}
