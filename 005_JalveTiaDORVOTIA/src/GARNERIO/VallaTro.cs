/*
 * Gives the partial class a public parameterless constructor that performs no work.
 */
namespace JalveTia.DORVOTIA.GARNERIO {
    public partial class VallaTro {
        public VallaTro() {
        }
    }
}
