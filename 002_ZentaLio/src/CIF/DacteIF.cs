/*
 * Turns CT-e XML into a base64-encoded PDF built with Crystal Reports. The TClienteWeb overload
 * copies client data into a TClienteWebR and delegates to the second overload. That overload
 * parses the XML and picks a schema version from the infCte versao attribute. It then deserializes
 * the XML into a CTeConsultasSW object and finds the report type and the DataSet builder by name
 * through reflection. It binds the built DataSet to the report and exports it to PDF. EvbeRen
 * errors pass through unchanged and other failures become EvbeRen with code 101;
 * getEnumByItemValue is a separate helper that turns text into an enum value.
 */
using System;
using QuaneVia;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports.Engine;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Data;
using EnotaCTe.Modelos.MSW;
using EnotaNFe;
using Modelos;
using System.ComponentModel;

namespace ZentaLio.CIF
{
    public class DacteIF
    {
        public DacteIF() { }

        public string GeraDACTE(string xmlNota, byte[] clienteLogotipo, string ParametrosDacte, TClienteWeb cliente)
        {
            try
            {
                TClienteWebR clienteR = new TClienteWebR();
                // Only ListaAplicacoes, CTe and Empresa are copied; other members of cliente do
                // not reach the report.
                clienteR.ListaAplicacoes = cliente.ListaAplicacoes;
                clienteR.CTe = cliente.CTe;
                clienteR.Empresa = cliente.Empresa;

                return GeraDACTE(xmlNota, clienteLogotipo, null, clienteR);
            }
            catch (EvbeRen ex)
            {
                throw ex;
            }
            catch (Exception error)
            {
                throw new EvbeRen("101", error, "GeraDACTE(string xmlNota, byte[] clienteLogotipo, string ParametrosDacte, TClienteWeb cliente)", "SWConfig", "Erro ao montar relatório");
            }
        }

        public string GeraDACTE(string xmlNota, byte[] clienteLogotipo, string ParametrosDacte, TClienteWebR cliente)
        {
            try
            {
                XmlDocument document = new XmlDocument();

                document.LoadXml(xmlNota);

                string schemaVersion;
                // If versao equals the literal "versao_schema", the alternative version string is
                // used; any other value, such as "3.00", gives the default.
                if (getVersaoSchemaXML(document) != "versao_schema")
                {
                    schemaVersion = "versao_padrao";
                }
                else
                {
                    schemaVersion = "versao_schema_alternativa";
                }
                CTeConsultasSW config = new CTeConsultasSW(schemaVersion, TipoEvento.Nenhum);
                // The deserialized object replaces config.Objeto and is the data later handed to
                // the builder's monta method.
                config.Objeto = SerializacaoXml.Deserializa(xmlNota, config.Objeto);

                Assembly a = Assembly.GetExecutingAssembly();
                Type t = null;
                Type tipoDacteNG = null;

                string local = "";
                // Because local is empty, the lookup is for the exact name "SWRelatorio" in this
                // assembly. If that type is missing, t is null and CreateInstance throws, which
                // surfaces as error 101.
                t = a.GetType("SWRelatorio" + local);
                tipoDacteNG = a.GetType("ZentaLio.DORVOTIA.Padrao.DacteNG");
                Type tipo = a.GetType("SWConfig.ParametrosRelatorioSW");

                ReportDocument report_document = (ReportDocument)Activator.CreateInstance(t);
                // monta is called as a static method, because the target is null, with the CT-e
                // object, logo bytes and client. Exceptions raised inside it arrive wrapped in
                // TargetInvocationException.
                DataSet ds = (DataSet)tipoDacteNG.InvokeMember("monta", BindingFlags.InvokeMethod, null, null, new object[] { config.Objeto, clienteLogotipo, cliente });
                // The data source must be set before Refresh and the export, or the PDF would
                // carry no CT-e data.
                report_document.SetDataSource(ds);
                report_document.Refresh();

                MemoryStream stream = (MemoryStream)report_document.ExportToStream(ExportFormatType.PortableDocFormat);

                ds.Dispose();
                report_document.Dispose();
                report_document.Close();
                string arquivo = Convert.ToBase64String(stream.ToArray());

                return arquivo;
            }
            catch (EvbeRen ex)
            {
                throw ex;
            }
            catch (TargetInvocationException error)
            {
                // Unwrapping lets callers see the exception monta itself threw rather than the
                // reflection wrapper.
                throw error.InnerException;
            }
            catch (Exception error)
            {
                throw new EvbeRen("101", error, "GeraDACTE(string xmlNota, byte[] clienteLogotipo, string ParametrosDacte, TClienteWeb cliente)", "SWConfig", "Erro ao montar relatório");
            }
        }


        public string getVersaoSchemaXML(XmlDocument xml)
        {
            // Reads the first infCte element only; a document without it, or without a versao
            // attribute, throws, and the caller wraps that as error 101.
            return xml.GetElementsByTagName("infCte")[0].Attributes["versao"].Value;
        }

        /// <summary>
        /// Compares trimmed, lower-cased text against each public field of the value's type. A
        /// field with custom attributes matches only through an attribute's Description property; a
        /// field with no attributes matches by its name. For example, " Ativo " matches a field
        /// whose Description is "ativo".
        /// </summary>
        public static Object getEnumByItemValue(dynamic itemEnum, System.String item)
        {
            if (item != null && item.Trim().Length > 0)
            {
                if (itemEnum != null && itemEnum.GetType() != null)
                {
                    FieldInfo[] tiposEvento;
                    tiposEvento = itemEnum.GetType().GetFields();

                    foreach (FieldInfo tipoEvento in tiposEvento)
                    {
                        PropertyInfo desc;

                        if (tipoEvento.GetCustomAttributes(true).Length > 0)
                        {
                            foreach (Object attribut in tipoEvento.GetCustomAttributes(true))
                            {
                                desc = attribut.GetType().GetProperty("Description");

                                if (desc != null)
                                {
                                    System.String str = "" + desc.GetValue(attribut, null);

                                    if (str.ToLower().Trim().Equals(item.ToLower().Trim()))
                                    {

                                        return tipoEvento.GetValue(tipoEvento);
                                    }
                                }

                            }
                        }
                        else
                        {
                            if (tipoEvento.Name.ToLower().Trim().Equals(item.ToLower().Trim()))
                            {
                                return tipoEvento.GetValue(tipoEvento);
                            }
                        }
                    }

                    // Reached when no field matched. Enum.Parse accepts exact names and numeric
                    // strings and throws for anything else.
                    return Enum.Parse(itemEnum.GetType(), item);
                }
            }
            // A null or blank item, or a null itemEnum, returns itemEnum unchanged.
            return itemEnum;
        }
    }
}
