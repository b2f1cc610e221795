namespace JalveTia.DORVOTIA.Padrao
{
    /// <summary>Relatório do DANFE deste leiaute (o DanfeIF o acha pelo nome).</summary>
    public class Danfe : CrystalDecisions.CrystalReports.Engine.ReportDocument
    {
    }
}
