// Stand-in helper for the report renderer stand-ins: writes lines of text as a small real PDF
// (Courier 8pt, A4 pages), so a rendered report shows the values the code computed.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace ReportStandIn
{
    public static class PdfText
    {
        const int Width = 110, LinesPerPage = 80;

        /// <summary>Lines for each table of the DataSet: the table's name, then each row as "column: value; ...".</summary>
        public static IEnumerable<string> Tables(DataSet ds)
        {
            if (ds == null) yield break;
            foreach (DataTable table in ds.Tables)
            {
                yield return "[" + table.TableName + "] " + table.Rows.Count + " row(s)";
                foreach (DataRow row in table.Rows)
                    yield return string.Join("; ", table.Columns.Cast<DataColumn>()
                        .Where(c => !row.IsNull(c))
                        .Select(c => c.ColumnName + ": " + (row[c] is byte[] ? ((byte[])row[c]).Length + " bytes" : Convert.ToString(row[c]))));
            }
        }

        public static byte[] Write(IEnumerable<string> text)
        {
            var lines = new List<string>();
            foreach (string line in text.SelectMany(t => (t ?? "").Replace("\r", "").Split('\n')))
                for (int i = 0; i == 0 || i < line.Length; i += Width)
                    lines.Add(line.Length > i ? line.Substring(i, Math.Min(Width, line.Length - i)) : "");
            var pages = new List<string>();
            for (int p = 0; p == 0 || p * LinesPerPage < lines.Count; p++)
            {
                var sb = new StringBuilder("BT /F1 8 Tf 10 TL 30 812 Td\n");
                foreach (string l in lines.Skip(p * LinesPerPage).Take(LinesPerPage))
                    sb.Append("(").Append(Escape(l)).Append(") Tj T*\n");
                pages.Add(sb.Append("ET").ToString());
            }
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null,
                "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>" };
            var kids = new List<string>();
            foreach (string content in pages)
            {
                objects.Add("<< /Length " + Encoding.GetEncoding(28591).GetByteCount(content) + " >>\nstream\n" + content + "\nendstream");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + objects.Count + " 0 R >>");
                kids.Add(objects.Count + " 0 R");
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids) + "] /Count " + kids.Count + " >>";
            var pdf = new MemoryStream();
            var offsets = new List<long>();
            Action<string> put = s => { byte[] b = Encoding.GetEncoding(28591).GetBytes(s); pdf.Write(b, 0, b.Length); };
            put("%PDF-1.4\n");
            for (int i = 0; i < objects.Count; i++) { offsets.Add(pdf.Position); put((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n"); }
            long xref = pdf.Position;
            put("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (long o in offsets) put(o.ToString("0000000000") + " 00000 n \n");
            put("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return pdf.ToArray();
        }

        static string Escape(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c == '(' || c == ')' || c == '\\') sb.Append('\\').Append(c);
                else if (c < 32) sb.Append(' ');
                else if (c > 255) sb.Append('?');
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
