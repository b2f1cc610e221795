/*
 * Exposes the NFS-e library to COM clients as a dual interface, bindable early through the vtable
 * or late through IDispatch by the fixed DispIds. Each operation takes text and a UsarIp flag and
 * returns a string.
 */
using System.Runtime.InteropServices;

namespace GalmeVel
{
    /// <summary>
    /// COM interface of ObrarixRSLibrary (NFS-e): its public methods, dual, with fixed DispIds.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IObrarixRSLibrary
    {

        [DispId(1)]
        string definirCertificadoUsuario(string thumb, bool UsarIp);

        [DispId(2)]
        string nfseConsultar(string Conteudo, string Origem, bool UsarIp);

        [DispId(3)]
        string nfseAprovar(string Conteudo, string Origem, bool UsarIp);

        [DispId(4)]
        string nfseCancelar(string Conteudo, string Origem, bool UsarIp);

        [DispId(5)]
        string consultaCadastro(string XMLConsCad, bool UsarIp);

        [DispId(6)]
        string consultaStatusServico(string XMLConsStat, bool UsarIp);

        [DispId(7)]
        string imprimeRPS(string xmlRPS, string Path, bool Imprimir, bool UsarIp, string pathLogo = null, int NumCopias = 1, string PathAcrobat = "", string cwSer = "", string printer = "");

        /// <summary>
        /// Same name as DispId 7, but the logo comes as raw bytes instead of a path, so each
        /// overload keeps its own DispId.
        /// </summary>
        [DispId(8)]
        string imprimeRPS(string xmlRPS, string Path, bool Imprimir, bool UsarIp, byte[] logo, int NumCopias = 1, string PathAcrobat = "", string cwSer = "", string printer = "");
    }
}
