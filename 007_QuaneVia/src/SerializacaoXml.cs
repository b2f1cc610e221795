/*
 * Converts objects to XML strings with XmlSerializer and back, wrapping any failure in an EvbeRen
 * whose OqueAconteceu names the type involved. The short Serializa overloads fix UTF-8 and pass on
 * to the full one. That overload serializes to a memory stream and reloads it into an XmlDocument.
 * It then optionally strips the xsi and xsd namespace declarations and rewrites type names using
 * the aTipo table.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;

namespace QuaneVia
{
    public class SerializacaoXml
    {
        /// <summary>
        /// Rows are (root element name, text to find, replacement). Serializa applies a row only
        /// when the root element name equals its first column, ignoring case, and then replaces
        /// every occurrence of the second column anywhere in the XML.
        /// </summary>
        private static string[,] aTipo = {
                                             {"System.String", "string", "xsd:string"},
                                             {"System.String[]", "string[]", "xsd:string"},
                                             {"System.String", "string", "xsd:string"},
                                             {"System.Decimal", "decimal", "xsd:decimal"},
                                             {"System.Decimal[]", "decimal[]", "xsd:decimal"},
                                             {"System.Decimal", "decimal", "xsd:decimal"},
                                             {"System.Double", "double", "xsd:double"},
                                             {"System.Double[]", "double[]", "xsd:double"},
                                             {"System.Double", "double", "xsd:double"},
                                             {"System.Int32", "int", "xsd:int"},
                                             {"System.Int32[]", "int[]", "xsd:int"},
                                             {"System.Int32", "int", "xsd:int"},
                                             {"System.Boolean", "boolean", "xsd:boolean"},
                                             {"System.Boolean[]", "boolean[]", "xsd:boolean"},
                                             {"System.Boolean", "boolean", "xsd:boolean"},
                                             {"System.DateTime", "dateTime", "xsd:dateTime"},
                                             {"System.DateTime", "dateTime", "wsdl"}
                                         };

        /// <summary>
        /// A call with only the object binds here rather than to the overload with an optional
        /// flag, and ends up with cleaning on and no extra types.
        /// </summary>
        public static string Serializa(System.Object objeto)
        {
            try
            {
                return SerializacaoXml.Serializa(objeto, System.Text.Encoding.UTF8);
            }
            catch (EvbeRen exp)
            {
                throw exp;
            }
        }
        public static string Serializa(System.Object objeto, bool limpaXML = true)
        {
            try
            {
                return SerializacaoXml.Serializa(objeto, System.Text.Encoding.UTF8, limpaXML);
            }
            catch (EvbeRen exp)
            {
                throw exp;
            }
        }
        /// <summary>
        /// tipos lists extra types for XmlSerializer, such as derived classes held in base-typed
        /// members. A null objeto throws at GetType and is reported with the type "não
        /// identificado".
        /// </summary>
        public static string Serializa(System.Object objeto, System.Text.Encoding encode, bool limpaXML = true, Type[] tipos = null)
        {
            try
            {
                System.Type tObjeto = objeto.GetType();

                System.Xml.Serialization.XmlSerializer s = null;
                if (tipos == null)
                {
                    s = new System.Xml.Serialization.XmlSerializer(tObjeto);
                }
                else
                {
                    s = new System.Xml.Serialization.XmlSerializer(tObjeto, tipos);
                }

                MemoryStream memory = new MemoryStream();
                StreamWriter w = new StreamWriter(memory, encode);
                s.Serialize(w, objeto);
                // Flush pushes the writer's buffered text into the stream and the seek rewinds it,
                // so Load reads the whole document from the start.
                w.Flush();
                long posicao = memory.Seek(0, SeekOrigin.Begin);

                XmlDocument doc = new XmlDocument();
                doc.Load(memory);
                memory.Close();
                w.Close();

                // With limpaXML false, the xsi and xsd namespace declarations on the root are
                // kept.
                string resposta = (limpaXML ? limpaSerializacao(doc.OuterXml) : doc.OuterXml);

                for (int i = 0; i < SerializacaoXml.aTipo.GetLength(0); i++)
                {
                    if (doc.DocumentElement.Name.Equals(
                        SerializacaoXml.aTipo[i, 0], StringComparison.CurrentCultureIgnoreCase))
                        resposta = resposta.Replace(
                            SerializacaoXml.aTipo[i, 1],
                            SerializacaoXml.aTipo[i, 2]);
                }

                return resposta;
            }
            catch (System.Exception exp)
            {
                var strTypeBase = "não identificado";
                if (objeto != null)
                    strTypeBase = objeto.GetType().ToString();
                // Message gets an "Erro:" prefix and the original exception becomes
                // InnerException, so EvbeRen formatters list it under the inner-exception section.
                throw new EvbeRen("Erro:" + exp.Message,
                                    exp,
                                    "Tentativa de serializar a classe [" + strTypeBase + "] para o formato XML conforme o Schema configurado no servidor.",
                                    "",
                                    "");
            }
        }
        /// <summary>
        /// Only the runtime type of objeto is used. The result is a new instance built from the
        /// XML, not the passed object filled in, so callers must use the return value and cast it.
        /// </summary>
        public static System.Object Deserializa(string strDoc, System.Object objeto)
        {
            try
            {
                // Cria o stream para a deserialização
                System.IO.StringReader reader = new System.IO.StringReader(strDoc);

                // Cria o serializador com o tipo do objeto
                System.Xml.Serialization.XmlSerializer s =
                    new System.Xml.Serialization.XmlSerializer(
                        objeto.GetType());

                // Deserializa e devolve o objeto
                objeto = s.Deserialize(reader);

                // Libera o recurso
                reader.Close();
                return objeto;
            }
            catch (System.Exception exp)
            {
                var strTypeBase = "não identificado";
                if (objeto != null)
                    strTypeBase = objeto.GetType().ToString();
                // The whole XML input goes into OqueAconteceu, so a large document makes this
                // message equally large.
                throw new EvbeRen("Erro:" + exp.Message,
                                    exp,
                                    "O método tentou deserializar em um objeto do tipo [" +
                                    strTypeBase +
                                    "] a string XML: " + "\r\n" + "\r\n" +
                                    strDoc +
                                    "\r\n" + "\r\n",
                                    "",
                                    "");
            }
        }
        /// <summary>
        /// Removes the two declarations only when they match exactly, with a leading space and
        /// double quotes; any other spelling is left in place.
        /// </summary>
        private static string limpaSerializacao(string doc)
        {
            string doc2 = doc.Replace(@" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""", @"");
            doc2 = doc2.Replace(@" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""", @"");
            return doc2;
        }
    }
}
