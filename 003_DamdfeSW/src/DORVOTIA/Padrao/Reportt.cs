// Stand-in for the DAMDFE's Crystal report class (an .rpt compiled into this assembly, found by name
// in DamdfeIF): the layout itself is not rebuilt; the renderer stand-in in stubs/Reports prints the data.
namespace DamdfeSW.DORVOTIA.Padrao
{
    public class Reportt : CrystalDecisions.CrystalReports.Engine.ReportDocument
    {
    }
}
