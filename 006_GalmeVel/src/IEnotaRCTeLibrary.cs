/*
 * Declares a dual COM interface of eleven operations; every one takes a UsarIp flag, and all
 * return a string except the last overload, which returns a byte array.
 */
using System.Runtime.InteropServices;

namespace GalmeVel
{
    /// <summary>
    /// Dual exposes members through both the vtable and IDispatch, and late-bound callers bind to
    /// the DispId values, so renumbering breaks them.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IEnotaRCTeLibrary
    {

        [DispId(1)]
        string definirCertificadoUsuario(string thumb, bool UsarIp);

        [DispId(2)]
        string cteAprovar(string Conteudo, string Origem, bool UsarIp);

        [DispId(3)]
        string cteCancelar(string Conteudo, string Origem, bool UsarIp);

        [DispId(4)]
        string cteInutilizar(string Conteudo, string Origem, bool UsarIp);

        [DispId(5)]
        string consultaCadastro(string XMLConsCad, bool UsarIp);

        [DispId(6)]
        string consultaStatusServico(string XMLConsStat, bool UsarIp);

        [DispId(7)]
        string cteCC(string Conteudo, string Origem, bool UsarIp);

        [DispId(8)]
        string cteConsultar(string Conteudo, string Origem, bool UsarIp);

        [DispId(9)]
        string cteGerarDacte(string XMLProcCTe, string Path, bool PreImpresso, bool Imprimir, string Logo, bool UsarIp, int NumCopias = 1, string PathAcrobat = "", bool logoInteiro = false, string printer = "");

        /// <summary>
        /// COM cannot overload by name, so each cteGerarDacte overload is told apart by its own
        /// DispId.
        /// </summary>
        [DispId(10)]
        string cteGerarDacte(string XMLProcCTe, string Path, bool PreImpresso, bool Imprimir, byte[] Logo, bool UsarIp, int NumCopias = 1, string PathAcrobat = "", bool logoInteiro = false, string printer = "");

        /// <summary>
        /// This overload has no Path, Imprimir, copies or printer arguments and returns the bytes
        /// instead of a string.
        /// </summary>
        [DispId(11)]
        byte[] cteGerarDacte(string XMLProcCTe, bool PreImpresso, byte[] Logo, bool UsarIp, bool logoInteiro = false);
    }
}
