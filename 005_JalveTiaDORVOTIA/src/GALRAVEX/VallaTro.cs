/*
 * Declares part of a partial class whose parameterless constructor has an empty body.
 */
using CrystalDecisions.CrystalReports.Engine;

namespace JalveTia.DORVOTIA.GALRAVEX{
    public partial class VallaTro{
        public VallaTro()
        {
            
        }
        
    }
}
