// Stand-in for the DACTE's Crystal report class (an .rpt compiled into this assembly, found by name
// in DacteIF): the layout itself is not rebuilt; the renderer stand-in in stubs/Reports prints the data.
public class SWRelatorio : CrystalDecisions.CrystalReports.Engine.ReportDocument
{
}
