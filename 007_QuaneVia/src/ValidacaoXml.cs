/*
 * Validates an in-memory XmlDocument against a schema loaded from a URI, with two ValidarXml
 * overloads. The first uses XmlDocument.Validate with ValidationCallback. The second streams the
 * document through a validating XmlReader with ValidateSchemaReader. Both callbacks throw EvbeRen,
 * so validation stops at the first reported event. The static ValorSignatureVal field is set by
 * the second overload and read by ValidateSchemaReader, which can then let one
 * missing-SchemaLocation error on signature elements pass.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Schema;

namespace QuaneVia
{
	/// <summary>
	/// Validates XML against a schema and turns every validation event into an EvbeRen, so
	/// warnings fail validation just as errors do.
	/// </summary>
	public class ValidacaoXml
	{
	    /// <summary>
	    /// Starts true, so signature elements get no exemption until the second overload stores a
	    /// false value; being static, the last stored value holds for all later calls.
	    /// </summary>
	    static bool ValorSignatureVal = true;

		public ValidacaoXml()
		{
		}

	    public static void ValidarXml(XmlDocument xmlDoc, string schemaUri)
        {
            try
            {
                XmlSchema schema;
                // A null namespace takes the target namespace from the schema itself; a schema
                // that cannot be loaded throws here and is wrapped below.
                schema = xmlDoc.Schemas.Add(null, schemaUri);

                ValidationEventHandler eventHandler = new
                ValidationEventHandler(ValidationCallback);
                xmlDoc.Validate(eventHandler);
                bool Teste = xmlDoc.Schemas.Contains(schema);
            }
            catch (Exception ex)
            {
                // The method name is joined to the message with no separator, e.g.
                // "ValidacaoXml.ValidarXmlErro de validação: ..." when ValidationCallback's
                // EvbeRen lands here.
                EvbeRen exSW = new EvbeRen("ValidacaoXml.ValidarXml" + ex.Message, ex, "", "", "");
                throw exSW;
            }
        }

		private static void ValidationCallback(object sender, ValidationEventArgs args) 
		{ 
			// XmlSeverityType has only Warning and Error, so one of the two prefixes is always
			// chosen.
			string strMsgValidacao = null;
			
			if(args.Severity == XmlSeverityType.Warning)
			{
				strMsgValidacao = "Erro de validação aviso: ";
			}
			else
			{
				if(args.Severity == XmlSeverityType.Error)
				{
					strMsgValidacao = "Erro de validação: ";
				}
			}

			EvbeRen ex = new EvbeRen(strMsgValidacao + args.Message, args.Exception);

			// Throwing from the handler aborts validation, so only the first problem is ever
			// reported.
			throw ex;
		}

        /// <summary>
        /// Returns null on success; any failure is thrown as EvbeRen, so no message array is
        /// ever returned.
        /// </summary>
        public static string[] ValidarXml(XmlDocument xmlDoc, string schemaUri, bool validaSignature)
        {
            // The static reader callback has no other way to see this flag, so it must be stored
            // before reading starts.
            ValorSignatureVal = validaSignature;

            ArrayList MsgRetorno = null;

            try
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.IgnoreComments = true;
                // With a handler attached, validation events reach ValidateSchemaReader instead of
                // being thrown by the reader itself.
                readerSettings.ValidationEventHandler += new
                ValidationEventHandler(ValidateSchemaReader);
                readerSettings.ValidationType = ValidationType.Schema;

                XmlSchema schema;
                schema = readerSettings.Schemas.Add(null, schemaUri);

                // ReportValidationWarnings sends warnings to the handler too, where they throw
                // just like errors.
                readerSettings.ValidationFlags =
                    XmlSchemaValidationFlags.ProcessInlineSchema |
                    XmlSchemaValidationFlags.ProcessSchemaLocation |
                    XmlSchemaValidationFlags.ReportValidationWarnings |
                    XmlSchemaValidationFlags.ProcessIdentityConstraints;

                XmlNodeReader nodeReader = new XmlNodeReader(xmlDoc);
                XmlReader validationReader = XmlReader.Create(nodeReader, readerSettings);

                try
                {
                    // Reading to the end is what drives validation; the loop body needs nothing.
                    while (validationReader.Read())
                    {
                    }
                }
                catch (EvbeRen ex)
                {
                    // The handler throws on its first event, so this list never holds more than
                    // one message.
                    if (MsgRetorno == null)
                        MsgRetorno = new ArrayList();

                    MsgRetorno.Add(ex.Message);
                }
                finally
                {
                    if (validationReader != null) validationReader.Close();
                }
            }
            catch (Exception ex)
            {
                // Exceptions other than EvbeRen, such as an unreadable schema, are wrapped
                // here with the method name prefixed.
                EvbeRen exSW = new EvbeRen("ValidacaoXml.ValidarXml" + ex.Message, ex, "", "", "");
                throw exSW;
            }

            if (MsgRetorno != null)
            {
                // Only the message is kept; the original EvbeRen is not passed on as an inner
                // exception.
                EvbeRen exSW = new EvbeRen("ValidacaoXml.ValidarXml" + ((string)MsgRetorno[0]));
                throw exSW;
            }
            else
            {
                return null;
            }
        }

        private static void ValidateSchemaReader(object sender, 
            ValidationEventArgs args)
        {

            // Every event throws unless the signature exemption below clears this.
            bool ErroCapturado = true;
            string strMsgValidacao = null;

            if (args.Severity == XmlSeverityType.Warning)
            {
                strMsgValidacao = "Erro de validação aviso: ";
            }
            else
            {
                if (args.Severity == XmlSeverityType.Error)
                {
                    strMsgValidacao = "Erro de validação: ";
                }
            }

            if (!ValorSignatureVal)
            {
                if (sender != null)
                {
                    if (typeof(XmlReader).IsInstanceOfType(sender))
                    {
                        // The negated chain is true only when the current node's name is one of
                        // the nine listed names; Name is the qualified name, so a prefixed name
                        // such as "ds:Signature" does not match.
                        if (!(((XmlReader)sender).Name != "SignedInfo" &&
                            ((XmlReader)sender).Name != "Signature" &&
                            ((XmlReader)sender).Name != "CanonicalizationMethod" &&
                            ((XmlReader)sender).Name != "SignatureMethod" &&
                            ((XmlReader)sender).Name != "Reference" &&
                            ((XmlReader)sender).Name != "Transforms" &&
                            ((XmlReader)sender).Name != "DigestMethod" &&
                            ((XmlReader)sender).Name != "DigestValue" &&
                            ((XmlReader)sender).Name != "X509Certificate"))
                        {
                            // Matching is on this exact message text, so any other error on these
                            // elements still throws.
                            if (args.Exception.Message != null && 
                                args.Exception.Message.Contains("The " +
                                "required attribute 'SchemaLocation' is missing."))
                            {
                                ErroCapturado = false;
                            }
                        }
                    }
                }
            }

            if (ErroCapturado)
            {
                EvbeRen ex = new EvbeRen(strMsgValidacao + 
                    args.Exception.Message, args.Exception);
                throw ex;
            }
        }
	}
}
