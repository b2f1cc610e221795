/*
 * Reformats a numeric observation string with thousands grouping, keeping as many decimals as the
 * input had after its first dot.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using QuaneVia;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Xml.Schema;
using Modelos;
using System.Net.NetworkInformation;

namespace JalveTia.DORVOTIA.ZALNERO
{
    public partial class VallaTro
    {

        private static string FormatarObservacao(string Observacao)
        {
            string[] Casas = Observacao.Split(new char[] { '.' });
            int lCasas = 0;

            // With no dot, zero decimals are kept; any text after a second dot is ignored.
            if (Casas.Length > 1)
                lCasas = Casas[1].Length;

            // For "1234.50" the format is N2, so a value of 1234.5 prints as 1,234.50 in a culture
            // that groups with commas.
            return string.Format("{0:N" + lCasas + "}", QuaneVia.Conversao.StringToDouble(Observacao));
        }
    }
}
