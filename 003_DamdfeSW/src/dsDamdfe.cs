/*
 * Builds the DAMDFE's empty DataSet in its constructor by adding three tables in turn, each with
 * its columns in array order. No rows are added, so every table starts empty for the caller to
 * fill.
 */
using System.Data;

namespace DamdfeSW
{
    /// <summary>
    /// The DAMDFE's DataSet, with the tables and columns DamdfeNG fills: IdentificacaoMDFe,
    /// dadosEmitente (the totals) and dadosModal (the road modal); all text except logotipo.
    /// </summary>
    public class dsDamdfe : DataSet
    {
        public dsDamdfe()
        {
            DataSetName = "dsDamdfe";
            // logotipo is added before the loop, so it is the first column of IdentificacaoMDFe
            // and stays its one byte[] column.
            DataTable ide = Tables.Add("IdentificacaoMDFe");
            ide.Columns.Add("logotipo", typeof(byte[]));
            foreach (string c in new[] { "INCONDMDF", "emit_nome", "emit_cnpj", "emit_ie", "emit_xLgr", "emit_nro", "emit_xBairro",
                "emit_UF", "emit_xMun", "mdfModelo", "mdfSerie", "mdfNumero", "dhEmi", "procEmi", "TPAMBHOMOLOGACAO",
                "CodigoBarraRodape", "mdfCodBarra", "mdfProtocolo" })
                ide.Columns.Add(c, typeof(string));

            // Each of the three tables opens with an INCONDMDF column. A name repeated within one
            // table would make Columns.Add throw DuplicateNameException.
            DataTable emitente = Tables.Add("dadosEmitente");
            foreach (string c in new[] { "INCONDMDF", "EmitenteNomeFantasia", "EmitenteEnderecoCompleto", "EmitenteEnderecoBairro",
                "EmitenteEnderecoMunicipio", "EmitenteEnderecoCEP", "EmitenteEnderecoUF" })
                emitente.Columns.Add(c, typeof(string));

            DataTable modal = Tables.Add("dadosModal");
            foreach (string c in new[] { "INCONDMDF", "RodoRNTRC", "RodoCIOT", "RodoPlaca", "RodoVeicTracaoPlaca", "RodoVeicTracaoRenavam",
                "RodoVeicTracaoTara", "emit_nome", "RodoCondutorCPF" })
                modal.Columns.Add(c, typeof(string));
        }
    }
}
