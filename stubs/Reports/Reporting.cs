// Stand-in for Microsoft.Reporting.WinForms (ReportViewer / LocalReport), a renderer no registry serves:
// only the members the code calls, and no WinForms control, so it runs without a display. Render("PDF")
// returns a small real PDF (written by PdfText.cs) listing each data source's rows; the report
// definition file is not read and no subreport or RenderingComplete event is raised.
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using ReportStandIn;

namespace Microsoft.Reporting.WinForms
{
    public class ReportDataSource
    {
        public ReportDataSource() { }
        public ReportDataSource(string name, object dataSourceValue) { Name = name; Value = dataSourceValue; }
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
        public ReportDataSource this[string name] { get { return this.FirstOrDefault(s => s.Name == name); } }
    }

    public class SubreportProcessingEventArgs : EventArgs
    {
        public string ReportPath { get; set; }
        public ReportDataSourceCollection DataSources { get; } = new ReportDataSourceCollection();
    }

    public delegate void SubreportProcessingEventHandler(object sender, SubreportProcessingEventArgs e);

    public class RenderingCompleteEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
    }

    public delegate void RenderingCompleteEventHandler(object sender, RenderingCompleteEventArgs e);

    public class LocalReport : IDisposable
    {
        public ReportDataSourceCollection DataSources { get; } = new ReportDataSourceCollection();
        public string ReportPath { get; set; }
        public bool EnableExternalImages { get; set; }
        public event SubreportProcessingEventHandler SubreportProcessing;

        public byte[] Render(string format)
        {
            var ds = new DataSet();
            foreach (ReportDataSource source in DataSources)
            {
                var table = ((DataTable)source.Value).Copy();
                table.TableName = source.Name;
                ds.Tables.Add(table);
            }
            return PdfText.Write(new[] { GetType().FullName + " " + ReportPath }.Concat(PdfText.Tables(ds)));
        }

        public void Dispose()
        {
            DataSources.Clear();
        }
    }

    public class ReportViewer
    {
        public LocalReport LocalReport { get; } = new LocalReport();
        public event RenderingCompleteEventHandler RenderingComplete;
        public void RefreshReport() { }
        public void PrintDialog() { }
    }
}
