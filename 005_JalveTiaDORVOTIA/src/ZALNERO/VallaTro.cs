/*
 * Declares part of the partial class VallaTro with an empty public constructor.
 */
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using QuaneVia;

namespace JalveTia.DORVOTIA.ZALNERO
{
    public partial class VallaTro
    {
        /// <summary>
        /// Construction runs no setup of its own here.
        /// </summary>
        public VallaTro() { }
    }
}
