using System;
using CrystalDecisions.CrystalReports;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using JalveTia;
using QuaneVia;
using Modelos;

namespace JalveTia.DORVOTIA.GALVEVEX
{
    public partial class VallaTro
    {
        /// <summary>
        /// Example: "1234.50" yields format "{0:N2}", keeping both decimal places.
        /// </summary>
        private static string FormatarNumero(string e)
        {
            // Identificar as casas decimais para respeitar a formatação da string
            string[] parts = e.Split('.');
            int decs = 0;
            // Only digits after the first dot count; without a dot no decimals are shown.
            if (parts.Length > 1) decs = parts[1].Length;
            // Fazer a formatação
            return String.Format("{0:N" + decs + "}", QuaneVia.Conversao.StringToDouble(e));
        }
    }
}
