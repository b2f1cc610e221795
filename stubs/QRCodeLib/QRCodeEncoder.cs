// Stand-in for QRCodeLib.Codec.QRCodeEncoder, which no registry serves under that name: only the
// members the code calls, handing the encoding to the served package QRCoder.
using System.Drawing;
using System.Text;
using QRCoder;

namespace QRCodeLib.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE { BYTE }
        public enum ERROR_CORRECTION { L, M, Q, H }

        public ENCODE_MODE QRCodeEncodeMode { get; set; }
        public int QRCodeScale { get; set; }
        /// <summary>0 lets the encoder pick the smallest version that fits.</summary>
        public int QRCodeVersion { get; set; }
        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; }

        /// <summary>Encodes the content's bytes in the given encoding; each module is QRCodeScale pixels.</summary>
        public Image Encode(string content, Encoding encoding)
        {
            var level = (QRCodeGenerator.ECCLevel)System.Enum.Parse(typeof(QRCodeGenerator.ECCLevel), QRCodeErrorCorrect.ToString());
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(content, level, encoding.CodePage == 65001, false, QRCodeGenerator.EciMode.Default, QRCodeVersion > 0 ? QRCodeVersion : -1))
                return new QRCode(data).GetGraphic(QRCodeScale);
        }
    }
}
