using System;
using QuaneVia;
using Modelos;
using System.Drawing.Printing;
using CrystalDecisions.CrystalReports.Engine;
  
namespace JalveTia.DORVOTIA.GARNERIO
{
    public partial class VallaTro
    {
        //Recebe qtde * v.unit com ponto decimal e retorna formatado conforme a quantidade de casas decimais recebida
        static string FormatarDecimais(string valor)
        {
            // Only a '.' counts as the separator, so input without one keeps zero decimals.
            string[] encontraSeparador = valor.Split('.');
            int qtdeDecimais = 0;
            // Digits after the first '.' give the count, e.g. "12.345" gives 3.
            if (encontraSeparador.Length >1)
                qtdeDecimais= encontraSeparador[1].Length;

            return string.Format("{0:N" + qtdeDecimais + "}", Conversao.StringToDouble(valor));
        }
    }
}
