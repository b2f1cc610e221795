/*
 * Declares the NF-e and NFC-e library's COM contract, with each method bound to a fixed DispId
 * that late-bound callers use, so the numbers must not be changed or reused. Most operations take
 * Conteudo, Origem and UsarIp, return a string, and come in NF-e and NFC-e versions side by side.
 * The DANFE methods are overloaded, which COM exposes under suffixed names.
 */
using System.Runtime.InteropServices;

namespace GalmeVel
{
    /// <summary>
    /// COM interface of GalmeVel (NF-e and NFC-e): its public methods, dual, with fixed DispIds.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IGalmeVel
    {

        /// <summary>
        /// Here the certificate is chosen by Subject, while the MDF-e interface's method at the
        /// same DispId takes thumb.
        /// </summary>
        [DispId(1)]
        string definirCertificadoUsuario(string Subject, bool UsarIp);

        [DispId(2)]
        string nfeAprovar(string Conteudo, string Origem, bool UsarIp);

        [DispId(3)]
        string nfceAprovar(string Conteudo, string Origem, bool UsarIp);

        [DispId(4)]
        string nfeCancelar(string Conteudo, string Origem, bool UsarIp);

        [DispId(5)]
        string nfeInutilizar(string Conteudo, string Origem, bool UsarIp);

        [DispId(6)]
        string nfceCancelar(string Conteudo, string Origem, bool UsarIp);

        [DispId(7)]
        string nfceInutilizar(string Conteudo, string Origem, bool UsarIp);

        [DispId(8)]
        string nfeCC(string Conteudo, string Origem, bool UsarIp);

        [DispId(9)]
        string nfeMD(string Conteudo, string Origem, bool UsarIp);

        [DispId(10)]
        string nfeConsultaDest(string Conteudo, string Origem, bool UsarIp);

        [DispId(11)]
        string nfeDownloadNFe(string Conteudo, string Origem, bool UsarIp);

        [DispId(12)]
        string nfceCC(string Conteudo, string Origem, bool UsarIp);

        [DispId(13)]
        string nfceMD(string Conteudo, string Origem, bool UsarIp);

        [DispId(14)]
        string nfceConsultaDest(string Conteudo, string Origem, bool UsarIp);

        [DispId(15)]
        string nfceDownloadNFCe(string Conteudo, string Origem, bool UsarIp);

        [DispId(16)]
        string consultaCadastro(string XMLConsCad, bool UsarIp);

        [DispId(17)]
        string consultaStatusServico(string XMLConsStat, bool UsarIp);

        [DispId(18)]
        string consultaSituacao(string Conteudo, string Origem, bool UsarIp);

        /// <summary>
        /// DispIds 19 and 20 differ only in Logo, which is bytes in one and text in the other. COM
        /// callers may omit the trailing optional parameters and then get the defaults shown.
        /// </summary>
        [DispId(19)]
        string nfeGerarDanfe(string XMLProcNFe, string Path, bool PreImpresso, bool Imprimir, bool UsarIp, byte[] Logo, int NumCopias = 1, string PathAcrobat = "", bool logoInteiro = false, string printer = "");

        [DispId(20)]
        string nfeGerarDanfe(string XMLProcNFe, string Path, bool PreImpresso, bool Imprimir, bool UsarIp, string Logo, int NumCopias = 1, string PathAcrobat = "", bool logoInteiro = false, string printer = "");

        /// <summary>
        /// This is the one NF-e DANFE form without Path, Imprimir, NumCopias or printer, and it
        /// returns byte[].
        /// </summary>
        [DispId(21)]
        byte[] nfeGerarDanfe(string XMLProcNFe, bool PreImpresso, byte[] Logo, bool UsarIp, bool logoInteiro = false);

        /// <summary>
        /// Unlike the NF-e forms, the NFC-e DANFE takes the logo only as text and adds siteSefaz
        /// and the emitter's token id and token. The byte[] form at DispId 23 drops Path, Imprimir,
        /// NumCopias, printer and PathAcrobat.
        /// </summary>
        [DispId(22)]
        string nfceGerarDanfe(string XMLProcNFe, string Path, bool Imprimir, string Logo, string siteSefaz, string idTokenEmitente, string TokenEmitente, int NumCopias = 1, string printer = "", string PathAcrobat = "", bool quebraLinha = true, bool imprimirInfCpl = false);

        [DispId(23)]
        byte[] nfceGerarDanfe(string XMLProcNFe, string Logo, string siteSefaz, string idTokenEmitente, string TokenEmitente, bool quebraLinha = true, bool imprimirInfCpl = false);

        [DispId(24)]
        string buscaThumbByCD(string _subjectCertificate);

        [DispId(25)]
        string iniciaImpressora(string nomePrinter);
    }
}
