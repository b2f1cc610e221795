/*
 * Turns an object graph into a byte array with BinaryFormatter and back again. Serializa writes
 * the object into an in-memory stream and returns its bytes. Deserializa reads such bytes,
 * optionally through a caller-supplied binder. Any failure in either direction is rethrown as
 * EvbeRen, with the original exception attached.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace QuaneVia
{
    public class SerializacaoBinario
    {
        public static byte[] Serializa(System.Object obj)
        {
            try
            {
                BinaryFormatter bf = new BinaryFormatter();
                MemoryStream msklit = new MemoryStream();
                bf.Serialize(msklit, obj);
                // ToArray returns the whole buffer regardless of the stream position, so no rewind
                // is needed after Serialize.
                return msklit.ToArray();
            }
            catch (System.Exception exp)
            {
                throw new EvbeRen("Erro:" + exp.Message,
                                    exp,
                                    "Tentativa da classe da classe ["  + "" + "] para serializar um objeto para binario.",
                                    "",
                                    "");
            }
        }
        public static System.Object Deserializa(byte[] b, System.Runtime.Serialization.SerializationBinder binder = null)
        {
            try
            {
                if (b != null)
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    // With the default null binder, the formatter falls back to its normal type
                    // lookup.
                    bf.Binder = binder;
                    System.Object rst = bf.Deserialize(new MemoryStream(b));
                    return rst;
                }
                else
                {
                    // A null array yields null rather than an exception.
                    return null;
                }
            }
            catch (System.Exception exp)
            {
                throw new EvbeRen("Erro:" + exp.Message,
                                    exp,
                                    "Tentativa da classe ["  + "" + "] para deserializar um objeto para binario.",
                                    "",
                                    "");
            }
        }
    }
}
