using EnotaNFe.Modelos;
using System.Drawing.Imaging;

namespace JalveTia.DORVOTIA
{
    using System.Xml.Serialization;



}
