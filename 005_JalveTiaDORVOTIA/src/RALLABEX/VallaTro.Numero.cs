/*
 * Reformats a numeric string with the n format, keeping as many decimal places as the text had
 * after its first dot.
 */
using System;
using System.Data.Sql;
using CrystalDecisions.CrystalReports.Engine;
using QuaneVia;
using Modelos;

namespace JalveTia.DORVOTIA.RALLABEX {
	public partial class VallaTro {

		private static String ObterQuantidadeCasasDecimaisEspecificada(String valor) {

			String @i_Valor = valor;

			String[] @f_Partes = @i_Valor.Split( '.' );

			Int32 @i_Casas = 0;
			// With no dot, zero decimals are used; any text after a second dot is not counted.
			if ( @f_Partes.Length > 1 ) {
				@i_Casas = @f_Partes[1].Length;
			}

			// For "1234.50" the format string built here is "{0:n2}".
			return ( String.Format( "{0:n" + @i_Casas + "}", ( QuaneVia.Conversao.StringToDouble( valor ) ) ) );
		} //ObterQuantidadeCasasDecimaisEspecificada()
	} // class VallaTro
} // namespace
