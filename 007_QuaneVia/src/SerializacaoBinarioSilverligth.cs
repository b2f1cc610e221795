/*
 * Offers a static Serialize and Deserialize pair between an object and a byte array; both return
 * null.
 */
using System;

namespace QuaneVia
{
    public class SerializacaoBinarioSilverligth
    {
        public static byte[] Serialize(System.Object Object)
        {
            return null;
        }

        public static System.Object Deserialize(byte[] ByteArray)
        {
            return null;
        }
    }
}
