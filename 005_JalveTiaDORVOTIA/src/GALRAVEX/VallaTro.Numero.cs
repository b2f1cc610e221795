using System;
using QuaneVia;
using CrystalDecisions.CrystalReports;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

namespace JalveTia.DORVOTIA.GALRAVEX
{
    public partial class VallaTro
    {
        /// <summary>
        /// Ajusta as casas decimais de um campo de acordo com as casas decimais do número informado
        /// </summary>
        /// <param name="Numero">Número</param>
        /// <returns>Texto formatado</returns>
        static private string AjustarCasasDecimais(string Numero)
        {
            // Source text must use '.' as decimal point; "12.50" yields two decimals, so the
            // trailing zero survives formatting.
            string[] _Numero = Numero.Split('.');
            int _decimais = 0;

            // With no point, N0 prints no decimals.
            if (_Numero.Length > 1) {
                _decimais = _Numero[1].Length;
            }
                      

            return String.Format("{0:N" + _decimais + "}", QuaneVia.Conversao.StringToDouble(Numero));

        }
    }
}
