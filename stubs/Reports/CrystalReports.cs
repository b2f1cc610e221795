// Stand-in for the Crystal Reports renderer (CrystalDecisions.*), which no registry serves: only the
// members the code calls. ExportToStream returns a small real PDF whose text lists the parameters set
// and each table's rows, so a run shows what the code computed.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ReportStandIn;

namespace CrystalDecisions.Shared
{
    public enum ExportFormatType { PortableDocFormat = 5 }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument : IDisposable
    {
        DataSet dataSource;
        readonly List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();

        public void SetDataSource(DataSet dataSet)
        {
            dataSource = dataSet;
        }

        public void SetParameterValue(string name, object value)
        {
            parameters.RemoveAll(p => p.Key == name);
            parameters.Add(new KeyValuePair<string, object>(name, value));
        }

        public void Refresh() { }

        public Stream ExportToStream(CrystalDecisions.Shared.ExportFormatType formatType)
        {
            var text = new List<string> { GetType().FullName };
            text.AddRange(parameters.Select(p => "Parameter " + p.Key + ": " + p.Value));
            text.AddRange(PdfText.Tables(dataSource));
            return new MemoryStream(PdfText.Write(text));
        }

        public void Close()
        {
            dataSource = null;
        }

        public void Dispose()
        {
            dataSource = null;
        }
    }
}
