/*
 * Lists printer kinds, each fixed to an explicit integer value.
 */
namespace DanfeNFCe.Modelos {
    
    
    public enum tipoImpressora {
        /// <summary>
        /// Zero makes this the default for any unassigned field.
        /// </summary>
        WindowsPadrao = 0,
        Bematech = 1,
        Daruma = 2,
        Epson = 3,
        Sweda = 4,
        Perto = 5,
    }
}
