using System;

namespace EnotaNFe.Modelos.MSW
{
    /// <summary>Escolhe o modelo da NF-e pelo nome do schema (PL_005a, PL_006s ou PL_008d).</summary>
    internal static class ModeloSchema
    {
        internal static object Cria(string schema, string tipo)
        {
            return Activator.CreateInstance(typeof(ModeloSchema).Assembly.GetType("EnotaNFe.Modelos.MSEFAZ." + schema + "." + tipo, true));
        }
    }

    /// <summary>Consulta: o nfeProc (NF-e com protocolo) no modelo do schema.</summary>
    public class ConsultasSW
    {
        public ConsultasSW(string schema, TipoEvento tipoEvento)
        {
            NfeProc = ModeloSchema.Cria(schema, "TNfeProc");
        }

        public dynamic NfeProc { get; set; }
    }

    /// <summary>A NF-e no modelo do schema.</summary>
    public class NFeSW
    {
        public NFeSW(string schema)
        {
            NFe = ModeloSchema.Cria(schema, "TNFe");
        }

        public dynamic NFe { get; set; }
    }
}
