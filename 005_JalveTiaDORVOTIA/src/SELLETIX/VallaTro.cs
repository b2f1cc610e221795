/*
 * Declares one part of a partial class, holding an empty constructor.
 */
namespace JalveTia.DORVOTIA.SELLETIX
{
    public partial class VallaTro
    {
        /// <summary>
        /// Runs no setup when an instance is created.
        /// </summary>
        public VallaTro()
        {
        }
    }
}
