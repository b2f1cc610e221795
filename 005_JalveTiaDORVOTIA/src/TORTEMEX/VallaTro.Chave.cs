/*
 * Builds a key by joining fields read dynamically from the document's infNFe node and appending a
 * modulo-11 check digit. Failures while reading the fields and failures while computing the digit
 * are wrapped in EvbeRen under separate codes.
 */
using System;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using QuaneVia;
using Modelos;

namespace JalveTia.DORVOTIA.TORTEMEX
{
    public partial class VallaTro
    {

        /// <summary>
        /// Returns the key digits plus one check digit. An unreadable field raises VallaTro_0607; a
        /// key under 35 characters raises VallaTro_0651 (a letter counts as its code minus 48).
        /// </summary>
        private static string GerarChave(dynamic e)
        {
            dynamic a = "";
            dynamic b = "";
            dynamic c = "";
            dynamic d = "";
            dynamic f = "";
            dynamic g = "";
            dynamic h = "";

            try
            {
                a = string.Format("{0}", Conversao.EnumToString(e.infNFe.ide.cUF, Conversao.dropDownListTipoDado.Value));
                b = (string)e.infNFe.ide.mod;
                // PadLeft only lengthens, so a number longer than 14 characters is kept whole and
                // shifts every field after it.
                c = (string)e.infNFe.ide.nNF.PadLeft(14, '0');
                d = (string)e.infNFe.emit.CNPJ.Replace(".", "").PadLeft(14, '0');
                // f and g are one character each, so c, d, f, g and h add up to 32 characters; a
                // and b must supply at least 3 more for the loop to reach index 0.
                f = (!string.IsNullOrEmpty(e.infNFe.emit.IE)) ? "1" : "0";
                g = (e.infNFe.emit.CRT == "1") ? "1" : "0";
                try
                {
                    h = (string)Convert.ToDateTime(e.infNFe.ide.dhEmi).Month.ToString().PadLeft(2, '0');
                }
                catch
                {
                    // Used only if the issue date fails to convert; if both fail, VallaTro_0607 is
                    // raised.
                    h = (string)Convert.ToDateTime(e.infNFe.ide.dEmi).Month.ToString().PadLeft(2, '0');
                }
            }
            catch (Exception Ex)
            {
                throw new EvbeRen(Ex.Message, Ex, "VallaTro_0607", "1.00.00", "");
            }

            string Formula = null;
            int[] TabelaEsperada = null;
            int i = 0;
            int j = 0;

            int k = 0;
            int DV = 0;
            string Chave = null;

            try
            {
                Formula = a + b + c + d + f + g + h;
                TabelaEsperada = new[] { 2, 3, 4, 5, 6, 7, 8, 9 };
                i = 0;
                // Only the first 35 characters are weighed, right to left; any characters past
                // index 34 still go into the key.
                for (j = 34; j >= 0; j += -1)
                {
                    // k is 0 on the first pass and then 35 - j, so the weights run 2 through 9 and
                    // repeat: index 34 weighs 2, index 27 weighs 9, index 26 weighs 2.
                    i = i + ((Formula[j] - '0') * TabelaEsperada[k % 8]);
                    k = 35 - j;
                }
                DV = i % 11;

                // Remainders 0 and 1 would give 11 or 10, so both become 0; a remainder of 4 gives
                // 11 - 4 = 7.
                if (DV == 0 || DV == 1)
                {
                    DV = 0;
                }
                else
                {
                    DV = 11 - DV;
                }

                Chave = Formula + DV.ToString();
            }
            catch (Exception Ex)
            {
                throw new EvbeRen(Ex.Message, Ex, "VallaTro_0651", "1.00.00", "");
            }

            return Chave;
        }

    }
}
