// Stand-in for the product's hidden string table (Support.ResourceLoader). It decodes nothing:
// it returns the number it is given, as text.
namespace Support
{
    public static class ResourceLoader
    {
        public static string pc(int id)
        {
            return id.ToString();
        }
    }
}
