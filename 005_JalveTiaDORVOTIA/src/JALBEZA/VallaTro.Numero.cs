/*
 * Formats a numeric string with group separators, keeping as many decimals as the text has after
 * its first dot.
 */
#pragma warning disable CS0108, CS0169, CS0436, CS1591, CS0109


namespace JalveTia.DORVOTIA.JALBEZA
{
    public partial class VallaTro
	{
		private static string FormatarNumero(string valor)
		{

			{
				string val = valor;
				string[] array = val.Split(new char[] { '.' });
				int num = 0;
				bool flag = array.Length > 1;
				if (flag)
				{
					num = array[1].Length;
				}
				// For "12.345", num is 3, so the pattern becomes {0:N3}.
				return string.Format("{0:N" + num + "}", QuaneVia.Conversao.StringToDouble(valor));
			}
		}
	}
}
