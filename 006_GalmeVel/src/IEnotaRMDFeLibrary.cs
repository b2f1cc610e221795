/*
 * Declares the MDF-e library's COM contract. Late-bound callers reach each method by its DispId,
 * so changing a number breaks them. COM has no overloading, so the type library exporter gives the
 * second and third MDFeGerarDaMDFe suffixed names.
 */
using System.Runtime.InteropServices;

namespace GalmeVel
{
    /// <summary>
    /// COM interface of EnotaRMDFeLibrary (MDF-e): its public methods, dual, with fixed DispIds.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IEnotaRMDFeLibrary
    {

        [DispId(1)]
        string definirCertificadoUsuario(string thumb, bool UsarIp);

        [DispId(2)]
        string MDFeConsultar(string Conteudo, string Origem, bool UsarIp);

        [DispId(3)]
        string MDFeAprovar(string Conteudo, string Origem, bool UsarIp);

        [DispId(4)]
        string MDFeCancelar(string Conteudo, string Origem, bool UsarIp);

        [DispId(5)]
        string MDFeInutilizar(string Conteudo, string Origem, bool UsarIp);

        [DispId(6)]
        string consultaCadastro(string XMLConsCad, bool UsarIp);

        [DispId(7)]
        string consultaStatusServico(string XMLConsStat, bool UsarIp);

        /// <summary>
        /// DispIds 8 and 9 differ only in Logo, which is bytes in one and text in the other. COM
        /// callers may omit the trailing optional parameters and then get the defaults shown.
        /// </summary>
        [DispId(8)]
        string MDFeGerarDaMDFe(string XMLProcMDFe, string Path, bool PreImpresso, bool Imprimir, byte[] Logo, bool UsarIp, int NumCopias = 1, string PathAcrobat = "", bool logoInteiro = false, string printer = "");

        [DispId(9)]
        string MDFeGerarDaMDFe(string XMLProcMDFe, string Path, bool PreImpresso, bool Imprimir, string Logo, bool UsarIp, int NumCopias = 1, string PathAcrobat = "", bool logoInteiro = false, string printer = "");

        /// <summary>
        /// Takes no Path, Imprimir, NumCopias or printer, and returns byte[] instead of a string.
        /// </summary>
        [DispId(10)]
        byte[] MDFeGerarDaMDFe(string XMLProcMDFe, bool PreImpresso, byte[] Logo, bool UsarIp, bool logoInteiro = false);
    }
}
