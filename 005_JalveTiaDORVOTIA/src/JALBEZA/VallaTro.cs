/*
 * Declares a partial class with an empty public parameterless constructor.
 */
namespace JalveTia.DORVOTIA.JALBEZA
{
    using CrystalDecisions.Shared;
    using CrystalDecisions.CrystalReports.Engine;
    using Modelos;

    public partial class VallaTro
    {
        public VallaTro()
        {
        }
    }
}
