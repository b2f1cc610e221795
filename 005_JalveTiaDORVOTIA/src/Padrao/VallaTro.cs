/*
 * Declares the partial class VallaTro with a parameterless constructor that does nothing.
 */
using System.Data.Sql;
using System.Data.SqlClient;
using CrystalDecisions.CrystalReports.Engine;
using Microsoft.Win32;
using System.CodeDom;

namespace JalveTia.DORVOTIA.Padrao
{
    public partial class VallaTro
    {
        /// <summary>
        /// The body is empty, so constructing an instance does no work here.
        /// </summary>
        public VallaTro()
        {
        }
    }
}
