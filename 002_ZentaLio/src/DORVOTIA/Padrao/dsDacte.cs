/*
 * Builds the DACTE's empty DataSet in its constructor: a Cabecalho table whose first column,
 * logotipo, holds image bytes and whose other columns are text, and a Participante table of text
 * columns. No rows are added, so the caller fills both tables.
 */
using System.Data;

namespace ZentaLio.DORVOTIA.Padrao
{
    /// <summary>
    /// The DACTE's DataSet: Cabecalho (one row, the document) and Participante (a row per party).
    /// </summary>
    public class dsDacte : DataSet
    {
        public dsDacte()
        {
            DataSetName = "dsDacte";
            // A name listed twice in either array would make Columns.Add throw
            // DuplicateNameException while the DataSet is built.
            DataTable cab = Tables.Add("Cabecalho");
            cab.Columns.Add("logotipo", typeof(byte[]));
            foreach (string c in new[] { "emit_nome", "emit_cnpj", "emit_ie", "emit_endereco", "emit_municipio", "emit_cep",
                "modelo", "serie", "numero", "dhEmi", "CFOP", "inicio", "termino", "chave", "protocolo",
                "vTPrest", "vRec", "ICMS", "vBC", "pICMS", "vICMS", "proPred", "vCarga", "quantidades" })
                cab.Columns.Add(c, typeof(string));

            DataTable parte = Tables.Add("Participante");
            foreach (string c in new[] { "tipo", "ValorFrete", "xNome", "endereco", "municipio", "uf", "cep", "cnpj", "IE", "pais", "email" })
                parte.Columns.Add(c, typeof(string));
        }
    }
}
