/*
 * One-line static wrappers over string comparison, layout-version text, garbage collection, image
 * saving, readers and streams. None of them keeps state, so callers own every reader, stream and
 * image they get back and must dispose of it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace QuaneVia.Extensoes
{
    public static class Extensoes
    {
        /// <summary>
        /// Ordinal, case-sensitive comparison: two nulls compare equal, but null against "" does
        /// not.
        /// </summary>
        public static bool Comparar(string valor, string outro)
        {
            return string.Equals(valor, outro);
        }

        /// <summary>Versão do leiaute como se escreve: "1" dá "1.0".</summary>
        public static string converterVersaoLayout(string versao)
        {
            // Any dot leaves the text unchanged, so "2.00" stays "2.00", and null or "" comes back
            // as given.
            if (string.IsNullOrEmpty(versao) || versao.Contains("."))
                return versao;
            return versao + ".0";
        }
    }
}

namespace QuaneVia.Extensoes.InternoSW
{
    public static class FinalizadorProcessoExecutado
    {
        public static void finalizar()
        {
            // Forces a full, blocking collection of all generations.
            GC.Collect();
        }
    }

    public static class ImagemUtilitarios
    {
        /// <summary>
        /// Each Save writes the encoded image at the stream's current position and leaves Position
        /// at the end, so rewind the stream before reading it or use ToArray.
        /// </summary>
        public static void criarImagemImageFormatJpeg(Image imagem, MemoryStream ms) { imagem.Save(ms, ImageFormat.Jpeg); }
        public static void criarImagemImageFormatGif(Image imagem, MemoryStream ms) { imagem.Save(ms, ImageFormat.Gif); }
        public static void criarImagemImageFormatPng(Image imagem, MemoryStream ms) { imagem.Save(ms, ImageFormat.Png); }
        public static void criarImagemImageFormatTiff(Image imagem, MemoryStream ms) { imagem.Save(ms, ImageFormat.Tiff); }
    }
}

namespace QuaneVia.Extensoes.ExtensoesSW.Utilidades
{
    public static class Streaming
    {
        public static StreamReader criarStreamReader(string arquivo) { return new StreamReader(arquivo); }
        /// <summary>Lê o arquivo inteiro.</summary>
        public static string fazerLeituraLinha(StreamReader leitor) { return leitor.ReadToEnd(); }
        public static void desalocarRefDisposeStreamReader(StreamReader leitor) { leitor.Dispose(); }
        public static StringReader drtParaStringReader(string conteudo) { return new StringReader(conteudo); }
        /// <summary>
        /// Returns only the next line, or null once the text is exhausted.
        /// </summary>
        public static string fazerLeituraLinhaEDoStringReader(StringReader leitor) { return leitor.ReadLine(); }
        public static void fecharDisposeStringReader(StringReader leitor) { leitor.Close(); }
        public static void desalocarRefStringReader(StringReader leitor) { leitor.Dispose(); }
        public static MemoryStream criarMemoryStream() { return new MemoryStream(); }
        /// <summary>
        /// Copies the whole buffer whatever Position is.
        /// </summary>
        public static byte[] converterMsParaBuffer(MemoryStream ms) { return ms.ToArray(); }
        public static void fecharDisposeStream(Stream stream) { stream.Close(); }
    }

    public static class Imagem
    {
        /// <summary>
        /// The file stays locked until the returned Image is disposed.
        /// </summary>
        public static Image obterImageByPath(string caminho) { return Image.FromFile(caminho); }
    }
}
