// Stand-in for the product's hidden string table (Core.EmbeddedResourceLoader), which the
// two NFS-e proxies (nfseEnotaSwConsulta, nfseEnotaSwEmissao) read their operation names from.
// It decodes nothing: it returns the number it is given, as text.
namespace Core
{
    public static class EmbeddedResourceLoader
    {
        public static string cbx(int id)
        {
            return id.ToString();
        }
    }
}
