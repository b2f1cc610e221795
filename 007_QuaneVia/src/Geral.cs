/*
 * Static helpers that map strings or drop-down items to enum constants, read semicolon-separated
 * enum descriptions, turn EvbeRen exceptions into text and back, format exception chains for
 * display, list types by namespace and pick or install X.509 certificates. The enum lookups reach
 * constants through reflection on public fields. getEnumByDescriptionIndice relies on
 * getEnumDescription for the text it compares. The three public formatting entry points feed a set
 * of private getMensagemDetalhesFormatadaFromException overloads; the object overload dispatches
 * by runtime type, the Exception and EvbeRen overloads recurse through inner exceptions, and the
 * string overload may rebuild an EvbeRen through getEvbeRenMensagem and XmlStringToObject. The
 * only state shared between members is the separator constant.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace QuaneVia
{
    /// <summary>
    /// Holds only static members, so nothing here depends on an instance or on the order of calls.
    /// </summary>
    public class Geral
    {
        /// <summary>
        /// Lets one Description hold several parts chosen by index; for example Description "01;
        /// Nota" gives "01" for index 0 and "Nota" for index 1.
        /// </summary>
        private const char separador = ';';

        #region getEnumByItemValue

        /// <summary>
        /// itemEnum supplies both the enum type to search and the value returned when itemDropDown
        /// is null or blank or itemEnum is null. A field that has any custom attribute is matched
        /// only through a Description property against the item's text, so it is never matched by
        /// name. A field with no attributes is matched by name against the item's Value.
        /// </summary>
        public static Object getEnumByItemValue(Object itemEnum, ListItem itemDropDown)
        {
            if (itemDropDown != null && itemDropDown.ToString().Trim().Length > 0)
            {
                if (itemEnum != null && itemEnum.GetType() != null)
                {
                    foreach (System.Reflection.FieldInfo field in itemEnum.GetType().GetFields())
                    {
                        if (field.GetCustomAttributes(true).Length > 0)
                        {
                            foreach (object atributte in field.GetCustomAttributes(true))
                            {
                                // The property is looked up by name, so any attribute type that
                                // exposes a Description property is compared, not only
                                // DescriptionAttribute.
                                System.Reflection.PropertyInfo p = atributte.GetType().GetProperty("Description");
                                if (p != null)
                                {
                                    string descricao = p.GetValue(atributte, null).ToString();
                                    // Only the description side is trimmed here and the comparison
                                    // is case-sensitive, unlike the string overload below.
                                    if (descricao.Trim().Equals(itemDropDown.ToString()))
                                    {
                                        return field.GetValue(field);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Name matching uses the Value, not the text, and ignores case and
                            // surrounding spaces on both sides.
                            if (field.Name.ToUpper().Trim().Equals(itemDropDown.Value.ToString().ToUpper().Trim()))
                            {
                                return field.GetValue(field);
                            }
                        }
                    }
                    // Enum.Parse runs when no field matched. It is case-sensitive, throws
                    // ArgumentException for an unknown name, and also accepts a numeric string
                    // such as "2", which yields the value 2 even when no constant has it.
                    return Enum.Parse(itemEnum.GetType(), itemDropDown.ToString());
                }
            }
            return itemEnum;
        }

        /// <summary>
        /// Works like the ListItem overload, but both descriptions and names are compared with the
        /// same string, with case ignored and both sides trimmed.
        /// </summary>
        public static Object getEnumByItemValue(Object itemEnum, string item)
        {
            if (item != null && item.ToString().Trim().Length > 0)
            {
                if (itemEnum != null && itemEnum.GetType() != null)
                {
                    foreach (System.Reflection.FieldInfo field in itemEnum.GetType().GetFields())
                    {
                        if (field.GetCustomAttributes(true).Length > 0)
                        {
                            foreach (object atributte in field.GetCustomAttributes(true))
                            {
                                System.Reflection.PropertyInfo p = atributte.GetType().GetProperty("Description");
                                if (p != null)
                                {
                                    string descricao = p.GetValue(atributte, null).ToString();
                                    if (descricao.ToUpper().Trim().Equals(item.ToUpper().Trim()))
                                    {
                                        return field.GetValue(field);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (field.Name.ToUpper().Trim().Equals(item.ToUpper().Trim()))
                            {
                                return field.GetValue(field);
                            }
                        }
                    }
                    // item is passed to Enum.Parse untrimmed, so a name with surrounding spaces
                    // that failed the trimmed comparisons can still throw.
                    return Enum.Parse(itemEnum.GetType(), item);
                }
            }
            return itemEnum;
        }

        /// <summary>
        /// Uses index 0, so it compares against the first ';'-separated part of each description.
        /// </summary>
        public static Object getEnumByDescription(string item, Object objeto)
        {
            return getEnumByDescription(item, 0, objeto);
        }

        public static Object getEnumByDescription(string item, int indice, Object objeto)
        {
            return getEnumByDescriptionIndice(item, indice, objeto);
        }

        /// <summary>
        /// objeto gives the enum type and is the fallback result when item is null or blank or no
        /// constant matches. When item is not blank, objeto must not be null. Comparison is
        /// case-insensitive on trimmed text.
        /// </summary>
        private static Object getEnumByDescriptionIndice(string item, int indice, Object objeto)
        {
            if (item != null && item.ToString().Trim().Length > 0)
            {
                foreach (System.Reflection.FieldInfo field in objeto.GetType().GetFields())
                {
                    // Keeps only fields whose type is the enum itself, which excludes the instance
                    // field that holds the underlying integer.
                    if (field.FieldType == objeto.GetType())
                    {
                        // If any constant's description has fewer parts than indice + 1,
                        // getEnumDescription throws here and the search stops.
                        String descr = getEnumDescription((Enum)field.GetValue(field), indice);
                        if (descr.ToUpper().Trim().Equals(item.ToUpper().Trim()))
                        {
                            return field.GetValue(field);
                        }
                    }
                }
            }
            return objeto;
        }

        #endregion

        #region getEnumDescription

        /// <summary>
        /// Returns the first ';'-separated part of the description, or the constant's name when
        /// there is no DescriptionAttribute.
        /// </summary>
        public static string getEnumDescription(Enum valorEnum)
        {
            return getEnumDescription(valorEnum, 0);
        }

        /// <summary>
        /// The field is found by valorEnum.ToString(), so the value must be a single defined
        /// constant. The chosen part is trimmed, and an indice at or beyond the number of parts
        /// throws IndexOutOfRangeException. Example: with no attribute, a constant named Ativo
        /// gives "Ativo" for index 0.
        /// </summary>
        public static string getEnumDescription(Enum valorEnum, int indice)
        {
            //percorre os atributos do enum
            DescriptionAttribute[] atts = (DescriptionAttribute[])valorEnum.GetType().GetField(valorEnum.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

            //verifica se possui a anotação DescriptionAttribute
            string[] numeroArquivo = atts.Length > 0 ? ((DescriptionAttribute)atts[0]).Description.Split(separador) : valorEnum.ToString().Split(separador);

            //retorna a descrição do enum

            return numeroArquivo[indice].Trim();
        }

        #endregion

        #region Exception

        /// <summary>
        /// Same as the two-argument overload without the support sentence.
        /// </summary>
        public static string getMensagemException(EvbeRen exp)
        {
            return getMensagemException(exp, false);
        }

        /// <summary>
        /// Joins the three EvbeRen parts, each followed by a space; a part is left out when
        /// getDscErro(false) on it returns null. Message is used instead only when the joined text
        /// is blank.
        /// </summary>
        public static string getMensagemException(EvbeRen exp, bool mensagemSuporte)
        {
            string stMensagem = "";

            stMensagem = (exp.getTypeExceptionError().getDscErro(false) == null ? "" : exp.getTypeExceptionError() + " ")
                + (exp.getTypeException().getDscErro(false) == null ? "" : exp.getTypeException() + " ")
                + (exp.getException().getDscErro(false) == null ? "" : exp.getException() + " ");

            if (stMensagem.Trim().Equals(""))
            {
                stMensagem = exp.Message.getDscErro(false) == null ? "" : exp.Message + " ";
            }

            if (mensagemSuporte)
            {
                // The sentence is appended after whatever text was built, even when that text is
                // empty.
                stMensagem = stMensagem + " Caso o problema apresente-se recorrente, entrar em contato com o Suporte.";
            }

            return stMensagem;
        }

        /// <summary>
        /// "is dynamic" is true for any non-null object, so every non-null argument is probed for a
        /// Length member at runtime. Null, or a type without Length such as a List, gives 0 because
        /// the binder exception is swallowed. For example, "abc" gives 3 and a five-element array
        /// gives 5.
        /// </summary>
        public static int getLengthField(object obj)
        {
            int value = 0;
            dynamic values = obj is dynamic ? obj : default(dynamic);
            if (obj is dynamic)
            {
                try
                {
                    value = values.Length;
                }
                catch (Exception) { }
            }
            return value;
        }

        /// <summary>
        /// The prefix is the same label that getEvbeRenMensagem strips when reading text back.
        /// </summary>
        public static string getMensagemEvbeRen(EvbeRen expSw)
        {
            return "Grupo de Informações: " + getDescricaoEvbeRen(expSw);
        }

        /// <summary>
        /// The "StackTrace" label holds the formatted inner exception chain, not a stack trace. For
        /// example, exception "a" with inner "b" gives "Exception = Message: a; StackTrace:
        /// Exception = Message: b; StackTrace: ; ; ". A null exception gives "".
        /// </summary>
        private static string getDescricaoEvbeRen(Exception ex)
        {
            string atribute = " = ";

            if (ex != null)
            {
                return "Exception" + atribute +
                    "Message: " + ex.Message +
                    "; StackTrace: " + getDescricaoEvbeRen(ex.InnerException) + "; ";
            }
            else return "";
        }

        /// <summary>
        /// The recursive call passes InnerException, whose static type is Exception, so nested
        /// levels always use the Exception overload and show only Message, even when the inner
        /// object is an EvbeRen.
        /// </summary>
        private static string getDescricaoEvbeRen(EvbeRen ex)
        {
            string atribute = " = ";

            if (ex != null)
            {
                return "Exception" + atribute +
                    "Exception: " + ex.getException() +
                    "; TypeExceptionError: " + ex.getTypeExceptionError() +
                    "; TypeException: " + ex.getTypeException() +
                    "; Mensagem: " + ex.Message +
                    "; StackTrace: " + getDescricaoEvbeRen(ex.InnerException) + "; ";
            }
            else return "";
        }

        /// <summary>
        /// The label replacements apply anywhere in the text, not only at the start. A message made
        /// only of these labels is blank after stripping, and XmlStringToObject then returns null.
        /// </summary>
        public static EvbeRen getEvbeRenMensagem(string msg)
        {
            if (string.IsNullOrWhiteSpace(msg))
            {
                return new EvbeRen();
            }
            // Strips the labels written by the EvbeRen text format so that only the XML
            // remains for parsing. An empty or blank message gives an empty EvbeRen, not null.
            return XmlStringToObject(msg
                    .Replace("Grupo de Informações: ", "")
                    .Replace("[TypeEvbeRen] ", "")
                    .Replace("Cod = ", "")
                    .Replace("; IdeExecucao = ", "")
                    .Replace("; DataHoraOcorrencia = ", "")
                    .Replace("; Mensagem = ", "")
                    .Replace("; TypeExceptionError = ", "")
                    .Replace("; TypeException = ", "")
                    .Replace("; Exception = ", "")
                    .Replace("; stackTrace = ", ""));
        }

        /// <summary>
        /// Builds an EvbeRen from XML by reading five elements by tag name. A missing element
        /// becomes "" and does not fail the parse. The StackTrace text is parsed again by this same
        /// method to build the inner EvbeRen, so a blank StackTrace gives a null inner and a
        /// non-XML one gives the fallback result from the recursive call.
        /// </summary>
        private static EvbeRen XmlStringToObject(string msg)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(msg))
                {
                    return null;
                }
                EvbeRen item = new EvbeRen();

                XmlDocument xml = new XmlDocument();
                // Clearing the resolver stops LoadXml from fetching external DTDs or entities.
                xml.XmlResolver = null;
                xml.LoadXml(msg);

                string Ide_execucao;
                try
                {
                    // GetElementsByTagName finds the first element with that name in document
                    // order at any depth. When none exists, Item(0) is null and InnerText throws,
                    // which the catch turns into "".
                    Ide_execucao = xml.GetElementsByTagName("Ide_execucao").Item(0).InnerText;
                }
                catch
                {
                    Ide_execucao = "";
                }

                string Data_hora;
                try
                {
                    Data_hora = xml.GetElementsByTagName("Data_hora").Item(0).InnerText;
                }
                catch
                {
                    Data_hora = "";
                }

                string Dsc_erro;
                try
                {
                    Dsc_erro = xml.GetElementsByTagName("Dsc_erro").Item(0).InnerText;
                }
                catch
                {
                    Dsc_erro = "";
                }

                string Dsc_mensagem;
                try
                {
                    Dsc_mensagem = xml.GetElementsByTagName("Dsc_mensagem").Item(0).InnerText;
                }
                catch
                {
                    Dsc_mensagem = "";
                }

                string StackTrace;
                try
                {
                    StackTrace = xml.GetElementsByTagName("StackTrace").Item(0).InnerText;
                }
                catch
                {
                    StackTrace = "";
                }
                // The arguments are passed in this order: message, inner EvbeRen, date/time, error
                // description, execution id.
                item = new EvbeRen(Dsc_mensagem, XmlStringToObject(StackTrace), Data_hora, Dsc_erro, Ide_execucao);

                return item;
            }
            catch
            {
                // Any failure, including malformed XML, returns the result of
                // getEvbeRenMensagemStackTrace instead of throwing.
                return EvbeRen.getEvbeRenMensagemStackTrace(msg);
            }
        }

        #endregion

        #region Utilitarios

        /// <summary>
        /// Searches every assembly loaded in the current AppDomain at call time. The namespace must
        /// match exactly, including case, so sub-namespaces are not included. GetTypes can throw
        /// ReflectionTypeLoadException, and nothing catches it here.
        /// </summary>
        public static System.Type[] GetTypesInNamespace(string nameSpace)
        {
            var returnValue = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(t => t.GetTypes())
                .Where(t => nameSpace.Equals(t.Namespace));
            return returnValue.ToArray();
        }

        #endregion

        #region Exception.Imprimir

        /// <summary>
        /// Only the Message text is formatted, so XML messages get the InnerException listing, but
        /// the inner chain and type fields of the EvbeRen are not shown. A null evbeRen throws
        /// inside the try and gives "".
        /// </summary>
        public static string getMensagemFormatadaFromEvbeRen(EvbeRen evbeRen)
        {
            try
            {
                return getMensagemDetalhesFormatadaFromException("", (object)evbeRen.Message);
            }
            catch
            {
                return evbeRen == null ? "" : evbeRen.Message;
            }
        }

        /// <summary>
        /// Same as the EvbeRen version, for any Exception; a null argument gives "".
        /// </summary>
        public static string getMensagemFormatadaFromException(Exception exception)
        {
            try
            {
                return getMensagemDetalhesFormatadaFromException("", (object)exception.Message);
            }
            catch
            {
                return exception == null ? "" : exception.Message;
            }
        }

        /// <summary>
        /// Formats the whole EvbeRen, including its inner chain and its Source, Name and Err
        /// sections.
        /// </summary>
        public static string getMensagemDetalhesFormatadaFromEvbeRen(EvbeRen evbeRen)
        {
            try
            {
                return getMensagemDetalhesFormatadaFromException("", (object)evbeRen);
            }
            catch
            {
                return evbeRen == null ? "" : evbeRen.Message;
            }
        }

        /// <summary>
        /// Any other type, or null, returns mensagem unchanged.
        /// </summary>
        private static string getMensagemDetalhesFormatadaFromException(string mensagem, object obj)
        {
            if (obj != null)
            {
                // Derived types are matched too, so a subclass such as ArgumentException is
                // formatted through the Exception overload.
                if (obj is EvbeRen)
                {
                    mensagem = getMensagemDetalhesFormatadaFromException(mensagem, (EvbeRen)obj);
                }
                else if (obj is Exception)
                {
                    mensagem = getMensagemDetalhesFormatadaFromException(mensagem, (Exception)obj);
                }
                else if (obj.GetType().Equals(typeof(string)))
                {
                    mensagem = getMensagemDetalhesFormatadaFromException(mensagem, (string)obj);
                }
            }
            return mensagem;
        }

        /// <summary>
        /// Treats msg as XML and lists each descendant InnerException element with its child
        /// elements. For example, an InnerException element with one child Message "x" becomes
        /// "[Exception Level 1] at", a dashed line, then "Message" followed by ten spaces and "x".
        /// If parsing fails or finds nothing, the code falls through to the EvbeRen check and then
        /// to plain concatenation.
        /// </summary>
        private static string getMensagemDetalhesFormatadaFromException(string mensagem, string msg)
        {
            try
            {
                string innerExceptionFormatado;
                XmlDocument xml;
                XmlNamespaceManager ns;
                XmlNodeList innerExceptions;
                int i;
                try
                {
                    innerExceptionFormatado = "";

                    xml = new XmlDocument();
                    xml.XmlResolver = null;
                    xml.LoadXml(msg);

                    ns = new XmlNamespaceManager(xml.NameTable);
                    // The root element's namespace is bound to the prefix "ns", so the XPath below
                    // finds InnerException elements in that namespace.
                    if (xml != null && xml.DocumentElement != null && xml.DocumentElement.NamespaceURI != null)
                        ns.AddNamespace("ns", xml.DocumentElement.NamespaceURI);

                    if (xml != null && xml.HasChildNodes)
                    {
                        innerExceptions = xml.SelectNodes(@"descendant::ns:InnerException", ns);
                        if (innerExceptions != null)
                        {
                            i = 1;
                            foreach (XmlNode innerException in innerExceptions)
                            {
                                innerExceptionFormatado += "[Exception Level " + i + "] at " + Environment.NewLine;
                                // A child node that is not an element, such as text, makes this
                                // cast throw. The whole listing is then dropped and the inner
                                // catch moves on to the fallbacks below.
                                foreach (XmlElement innerExceptionElem in innerException.ChildNodes)
                                {
                                    innerExceptionFormatado += String.Empty.PadRight(15, '-') + Environment.NewLine;
                                    innerExceptionFormatado += innerExceptionElem.Name.Trim() + "          ";
                                    innerExceptionFormatado += innerExceptionElem.InnerText + Environment.NewLine;
                                }
                                innerExceptionFormatado += " " + Environment.NewLine;
                                i += 1;
                            }
                        }
                    }
                    if (!innerExceptionFormatado.IsEmpty())
                    {
                        // This branch returns the listing followed by the raw text and does not
                        // include mensagem.
                        return innerExceptionFormatado + Environment.NewLine + Environment.NewLine + msg;
                    }
                }
                catch { }
                // Reached when the text is not XML or has no InnerException nodes. Text starting
                // with this prefix is rebuilt as an EvbeRen and formatted through that
                // overload.
                if (msg.Trim().StartsWith("EvbeRen: {"))
                {
                    EvbeRen evbeRen = getEvbeRenMensagem(msg);
                    return getMensagemDetalhesFormatadaFromException(mensagem, evbeRen);
                }
            }
            catch { }

            // This is the fallback when the text is not XML with InnerException nodes and does not
            // use the EvbeRen prefix: the text is appended to what has been built so far.
            return mensagem + msg;
        }

        /// <summary>
        /// The message goes through the string overload, so an XML message is expanded. Each inner
        /// exception is then appended after an [InnerException] header, one header per level of the
        /// chain. Any exception thrown during formatting is swallowed, and the text built so far is
        /// returned.
        /// </summary>
        private static string getMensagemDetalhesFormatadaFromException(string mensagem, Exception exception)
        {
            try
            {
                if (exception != null)
                {
                    if (!exception.Message.IsEmpty())
                    {
                        mensagem = getMensagemDetalhesFormatadaFromException(mensagem, exception.Message) + Environment.NewLine;
                    }
                    if (exception.InnerException != null)
                    {
                        mensagem += Environment.NewLine + "[InnerException] " + Environment.NewLine + "---------------" + Environment.NewLine;
                        // The inner exception is dispatched by runtime type, so Exception,
                        // EvbeRen, their subclasses or string add text here.
                        mensagem = getMensagemDetalhesFormatadaFromException(mensagem, (object)exception.InnerException) + Environment.NewLine;
                    }
                }
            }
            catch { }
            return mensagem;
        }

        /// <summary>
        /// Adds the same message and inner-chain text as the Exception overload, then the Source,
        /// Name and Err sections. These sections come after the inner chain, so the inner
        /// exceptions' text comes before the outer exception's type details.
        /// </summary>
        private static string getMensagemDetalhesFormatadaFromException(string mensagem, EvbeRen exception)
        {
            try
            {
                if (exception != null)
                {
                    if (!exception.Message.IsEmpty())
                    {
                        mensagem = getMensagemDetalhesFormatadaFromException(mensagem, (object)exception.Message) + Environment.NewLine;
                    }
                    if (exception.InnerException != null)
                    {
                        mensagem += Environment.NewLine + "[InnerException] " + Environment.NewLine + "---------------" + Environment.NewLine;
                        mensagem = getMensagemDetalhesFormatadaFromException(mensagem, (object)exception.InnerException) + Environment.NewLine;
                    }
                    if (!exception.getTypeExceptionError().IsEmpty())
                    {
                        mensagem += Environment.NewLine + "[Source] " + Environment.NewLine + "---------------" + Environment.NewLine;
                        mensagem += exception.getTypeExceptionError() + Environment.NewLine;
                    }
                    if (!exception.getTypeException().IsEmpty())
                    {
                        mensagem += Environment.NewLine + "[Name] " + Environment.NewLine + "---------------" + Environment.NewLine;
                        mensagem += exception.getTypeException() + Environment.NewLine;
                    }
                    if (!exception.getException().IsEmpty())
                    {
                        mensagem += Environment.NewLine + "[Err] " + Environment.NewLine + "---------------" + Environment.NewLine;
                        mensagem += exception.getException() + Environment.NewLine;
                    }
                }
            }
            catch { }
            return mensagem;
        }

        #endregion

        #region Certificado

        /// <summary>
        /// The store is opened with OpenExistingOnly, so a store that does not exist throws instead
        /// of being created. With validarCertificados, only certificates whose validity period
        /// includes the current time are offered; validOnly is false, so no chain check is done.
        /// The method returns the selected certificate, or null if the dialog is cancelled. Any
        /// failure is wrapped in a new Exception.
        /// </summary>
        public static X509Certificate2 selecionaCertificadoUI(string storeName = "MY", StoreLocation storeLocation = StoreLocation.CurrentUser, bool validarCertificados = false)
        {
            try
            {
                X509Store store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection certificados = new X509Certificate2Collection();
                if (validarCertificados)
                {

                    X509Certificate2Collection validCertificates = store.Certificates;
                    X509Certificate2Collection validFilteredCertificates = validCertificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false);
                    certificados = X509Certificate2UI.SelectFromCollection(validFilteredCertificates, "Certificados válidos", "Selecione o seu certificado", X509SelectionFlag.SingleSelection);
                }
                else
                {
                    certificados = X509Certificate2UI.SelectFromCollection(store.Certificates, "Certificados válidos", "Selecione o seu certificado", X509SelectionFlag.SingleSelection);
                }
                return certificados.Count > 0 ? certificados[0] : null;
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter o certificado, detalhes: ", ex);
            }
        }

        /// <summary>
        /// Shows the whole store in the selection dialog and returns the selection as a collection,
        /// which is empty if the dialog is cancelled. Multi-selection is on by default.
        /// </summary>
        public static X509Certificate2Collection selecionaCertificadosUI(bool isMultiSelection = true, string storeName = "MY", StoreLocation storeLocation = StoreLocation.CurrentUser)
        {
            try
            {
                X509Certificate2 cert = new X509Certificate2();
                X509Store store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.OpenExistingOnly | OpenFlags.ReadOnly);
                X509Certificate2Collection collection = new X509Certificate2Collection();
                return X509Certificate2UI.SelectFromCollection((X509Certificate2Collection)store.Certificates, "Certificados válidos", "Selecione o seu certificado", isMultiSelection == true ? X509SelectionFlag.MultiSelection : X509SelectionFlag.SingleSelection);
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao obter o certificado, detalhes: ", ex);
            }
        }

        /// <summary>
        /// Adds the certificate to the store unless a copy with the same thumbprint is found. A
        /// null certificate throws "Certificado nulo".
        /// </summary>
        public static void instalarCertificado(X509Certificate2 certificado, StoreName storeName = StoreName.My, StoreLocation storeLocation = StoreLocation.CurrentUser)
        {
            try
            {
                if (certificado == null)
                {
                    throw new Exception("Certificado nulo");
                }

                X509Store X509Store = new X509Store(storeName, storeLocation);
                // Write access is needed for the Add below.
                X509Store.Open(OpenFlags.ReadWrite);
                // The search uses validOnly true, so only a stored copy that passes validation
                // counts as already installed.
                X509Certificate2Collection cerColl = X509Store.Certificates.Find(X509FindType.FindByThumbprint, certificado.Thumbprint, true);

                if (cerColl != null && cerColl.Count > 0)
                {
                    return;
                }

                X509Store.Add(certificado);
                X509Store.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

    }
}
