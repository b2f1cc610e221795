/*
 * Maps each supported database to a fixed integer code, and a Description attribute on each value
 * holds a provider namespace string.
 */
using System.ComponentModel;

namespace App.Buffers
{
	internal enum DatabaseProvider : int
	{
		[Description("System.Data.SqlClient")]
		SqlServer = 0,
		[Description("FirebirdSql.Data.FirebirdClient")]
		Firebird = 1,
		[Description("Oracle.DataAccess.Client")]
		Oracle = 2,
		[Description("MySql.Data.MySqlClient")]
		MySql = 3,
		[Description("PostgreSql.Data.Client")]
		PostgreSql = 4,
	}
}
