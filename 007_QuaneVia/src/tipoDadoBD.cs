using System;

namespace QuaneVia
{
	/// <summary>
	/// Classe de tipo de dado, utilizado nos procedimento de manipulacao dos campos do banco de dados
	/// </summary>
	public enum tipoDadoBD
	{
		/// <summary>
		/// Values follow declaration order from zero; reordering changes each member's number.
		/// </summary>
		VarChar,	
		Numeric,
		Integer,
		Boolean,
		Binary,
		DateTime,
	}
}
