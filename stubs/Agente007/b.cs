// Stand-in for the product's hidden string table (Agente007.b.au), used by the ALSAREX and SELLETIX
// DANFE layouts. It decodes nothing: it returns the number it is given, as text.
namespace Agente007
{
    public static class b
    {
        public static string au(int id)
        {
            return id.ToString();
        }
    }
}
