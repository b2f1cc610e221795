/*
 * Holds one string, vTotTrib, with no checks; it stays null until set.
 */
namespace DanfeNFCe.Modelos
{
    class printTributo
    {
        string _totalTributo; 

        public string vTotTrib {
            get { return _totalTributo;}
            set { _totalTributo=value;}
        }
    }
}
