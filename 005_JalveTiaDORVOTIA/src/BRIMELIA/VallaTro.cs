/*
 * Gives the partial class VallaTro a public constructor that does nothing.
 */
using JalveTia.DORVOTIA.BRIMELIA;

namespace JalveTia.DORVOTIA.BRIMELIA
{
    public partial class VallaTro
    {
        public VallaTro()
        {
        }
    }
}
