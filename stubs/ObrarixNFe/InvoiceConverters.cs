// Stand-in for the NF-e TXT-to-XML converters (ObrarixNFe.Modelos.InvoiceRecord for layouts 2.00 to
// 3.10, InvoiceState for 4.00) that GalmeVel.tratarXML(string, string) calls. The converters
// are not in the first commit and are not rebuilt here: each refuses the conversion.
using System;

namespace ObrarixNFe.Modelos
{
    public class InvoiceRecord
    {
        public string tratarXML(string txt)
        {
            throw new NotSupportedException("Conversão de NF-e em TXT (leiaute 2.00 a 3.10) para XML não disponível.");
        }
    }

    public class InvoiceState
    {
        public string tratarXML(string txt)
        {
            throw new NotSupportedException("Conversão de NF-e em TXT (leiaute 4.00) para XML não disponível.");
        }
    }
}
