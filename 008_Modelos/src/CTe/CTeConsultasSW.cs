using System;
using EnotaNFe;

namespace EnotaCTe.Modelos.MSW
{
    /// <summary>
    /// Holds a fresh CT-e model for the schema version chosen ("versao_schema_alternativa" is
    /// layout 1.04, anything else the default 2.00), ready to be deserialized into.
    /// </summary>
    public class CTeConsultasSW
    {
        public object Objeto { get; set; }

        public CTeConsultasSW(string schemaVersion, TipoEvento evento)
        {
            if (schemaVersion == "versao_schema_alternativa")
                Objeto = new EnotaCTe.Modelos.MSEFAZ.PL_CTe_104c.cteProc();
            else
                Objeto = new EnotaCTe.Modelos.MSEFAZ.PL_CTe_200a.cteProc();
        }
    }
}
