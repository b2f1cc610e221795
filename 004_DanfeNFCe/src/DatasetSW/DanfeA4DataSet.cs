using System.Data;

namespace EnotaNFCe.Modelos.MSW.DatasetSW
{
    /// <summary>
    /// The receipt report's data: one header row (DanfeA4_Result), one row per item
    /// (DanfeA4_elm_Result) and the payments table (DanfeA4_pag_Result).
    /// </summary>
    public class DanfeA4DataSet : DataSet
    {
        public DanfeA4DataSet()
        {
            DataSetName = "DanfeA4DataSet";
            DataTable cabecalho = Tables.Add("DanfeA4_Result");
            cabecalho.Columns.Add("xNome");
            cabecalho.Columns.Add("Ordem", typeof(int));
            cabecalho.Columns.Add("Logo", typeof(byte[]));
            cabecalho.Columns.Add("QRCode", typeof(byte[]));
            foreach (string coluna in new[] { "nNF", "vTotTrib", "Protocolo", "Consumidor", "xMun", "Rodape" }) cabecalho.Columns.Add(coluna);
            DataTable itens = Tables.Add("DanfeA4_elm_Result");
            itens.Columns.Add("Ordem", typeof(int));
            itens.Columns.Add("xProd");
            Tables.Add("DanfeA4_pag_Result");
        }
    }
}
