using System.Data;
using System.IO;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using Modelos;

namespace ImpressaoRpsSW
{
    /// <summary>
    /// Impressão do RPS: os valores do XML do RPS num DataSet (uma tabela por grupo, e o logo na
    /// tabela Logo), exportados em PDF pelo relatório.
    /// </summary>
    public class ImpressaoRps
    {
        public byte[] GerarDANFSE(string xmlRps, byte[] logo, string parametros, TClienteWebR cliente)
        {
            DataSet ds = new DataSet("RPS");
            ds.ReadXml(new StringReader(xmlRps), XmlReadMode.InferSchema);
            if (logo != null)
            {
                DataTable tabelaLogo = ds.Tables.Add("Logo");
                tabelaLogo.Columns.Add("Imagem", typeof(byte[]));
                tabelaLogo.Rows.Add(logo);
            }
            using (ReportDocument relatorio = new ReportDocument())
            {
                relatorio.SetDataSource(ds);
                return ((MemoryStream)relatorio.ExportToStream(ExportFormatType.PortableDocFormat)).ToArray();
            }
        }
    }
}
