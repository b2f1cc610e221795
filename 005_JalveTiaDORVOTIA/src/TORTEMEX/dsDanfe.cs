namespace JalveTia.DORVOTIA.TORTEMEX
{
    /// <summary>
    /// DataSet do DANFE deste leiaute: as tabelas e colunas vêm de dsDanfe.xsd (ao lado deste arquivo,
    /// embutido no assembly).
    /// </summary>
    public class dsDanfe : System.Data.DataSet
    {
        public dsDanfe()
        {
            using (System.IO.Stream xsd = typeof(dsDanfe).Assembly.GetManifestResourceStream(typeof(dsDanfe).FullName + ".xsd"))
            {
                ReadXmlSchema(xsd);
            }
        }
    }
}
