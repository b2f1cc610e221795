using System;
using System.IO;
using System.Reflection;
using System.Xml;
using CrystalDecisions.CrystalReports.Engine;
using EnotaMDFe.Modelos.MSEFAZ.PL_MDFe_100a;
using Modelos;
using QuaneVia;
using DamdfeSW.DORVOTIA.Padrao;

namespace DamdfeSW.CIF
{
    /// <summary>
    /// Renders the printable manifest document from signed manifest XML and returns the PDF as a
    /// Base64 string.
    /// </summary>
    public class DamdfeIF
    {

        public DamdfeIF() { }

        /// <summary>
        /// Overload for a TClienteWeb client; copies the applications and MDFe settings into a
        /// TClienteWebR and delegates, passing null for the parameters string.
        /// </summary>
        public string GeraDamdfe(string xmlNota, byte[] clienteLogotipo,
                string ParametrosDamdfe, TClienteWeb cliente)
        {
            try
            {
                TClienteWebR ClienteR = new TClienteWebR();
                ClienteR.ListaAplicacoes = cliente.ListaAplicacoes;

                ClienteR.MDFe = cliente.tcwMDFe();
                // Runs before delegation, so any failure here is wrapped as EvbeRen like other
                // errors.
                cliente.tcwWebService(cliente.tcwWebService());
                return GeraDamdfe(xmlNota, clienteLogotipo, null, ClienteR);
            }
            catch (EvbeRen e)
            {
                // EvbeRen passes through unwrapped so callers see one exception type;
                // rethrowing with "throw e" resets its stack trace.
                throw e;
            }
            catch (Exception e)
            {
                throw new EvbeRen(clsClass.cE_MEP_GEither, e, CanName.cNomeProjeto + CanName.cDll);
            }
        }

        /// <summary>
        /// Parses the XML, builds the dataset, exports the report to PDF and encodes it;
        /// ParametrosDamdfe is not read.
        /// </summary>
        public string GeraDamdfe(string xmlNota, byte[] clienteLogotipo,
            string ParametrosDamdfe, TClienteWebR cliente)
        {
            try
            {
                XmlDocument ArquivoNotaDocument = new XmlDocument();
                // LoadXml throws on malformed input before deserialization starts; the loaded
                // document is not used further.
                ArquivoNotaDocument.LoadXml(xmlNota);

                var MDFeProc = (EnotaMDFe.Modelos.MSEFAZ.PL_MDFe_100a.mdfeProc)SerializacaoXml.Deserializa(xmlNota, new EnotaMDFe.Modelos.MSEFAZ.PL_MDFe_100a.mdfeProc());

                //Obtm o assembly com a classe do relatório
                Assembly GeraNotaAssembly = Assembly.GetExecutingAssembly();

                //Obtm o tipo (classe) com o relatório da classe actual
                Type GeraReportType = GeraNotaAssembly.GetType(CanName.cNomeReportDocument + ".Reportt");
                // The report class is resolved by name at runtime, so a rename of the report type
                // surfaces here as a null type.
                ReportDocument relatorio = (ReportDocument)Activator.CreateInstance(GeraReportType);

                dsDamdfe ds = DamdfeNG.geraDamdfeDataSet(MDFeProc, clienteLogotipo, cliente);
                relatorio.SetDataSource(ds);

                relatorio.Refresh();

                // The cast assumes the export stream is a MemoryStream; another stream type throws
                // InvalidCastException.
                MemoryStream oStream = (MemoryStream)relatorio.ExportToStream(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat);

                ds.Dispose();
                relatorio.Dispose();
                relatorio.Close();

                // The stream is read after the report is disposed, so the PDF bytes must already
                // be held in memory.
                byte[] Bytes = oStream.ToArray();

                return Convert.ToBase64String(Bytes);
            }
            catch (EvbeRen e)
            {
                throw e;
            }
            catch (TargetInvocationException e)
            {
                // Errors raised inside reflected constructors arrive wrapped in
                // TargetInvocationException; the inner exception is rethrown.
                throw e.InnerException;
            }
            catch (Exception e)
            {
                throw new EvbeRen(clsClass.cE_MEP_GEither, e, CanName.cNomeProjeto + CanName.cDll);
            }
        }
    }
}
