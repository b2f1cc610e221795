/*
 * Builds an access-key string from an invoice object that is read dynamically. It joins
 * fixed-width fields for state, environment, issuer CNPJ, recipient document, emission type, model
 * and emission month, then appends a modulo-11 check digit. Failures in either stage are rethrown
 * wrapped in QuaneVia.EvbeRen.
 */
using System;
using Modelos;

namespace JalveTia.DORVOTIA.Padrao
{
    public partial class VallaTro
    {
        private static string GerarChaveAcesso(dynamic e)
        {
            string cUF = null, tpAmb = null, CNPJ = null, CPF = null, tpEmis = null, mod = null, mes = null, cDV = null, Codchave1 = null;

            try
            {
                cUF = string.Format("{0:00}", QuaneVia.Conversao.EnumToString(e.infNFe.ide.cUF, QuaneVia.Conversao.dropDownListTipoDado.doubleTagsNFe));
                tpAmb = QuaneVia.Conversao.EnumToString(e.infNFe.ide.tpAmb, QuaneVia.Conversao.dropDownListTipoDado.doubleTagsNFe);
                CNPJ = e.infNFe.emit.CNPJ.PadLeft(14, '0');
                // Only dots are stripped, and the result is left-padded with zeros to 14
                // characters.
                CPF = e.infNFe.dest.Item.Replace(".", "").PadLeft(14, '0');
                // Only an emission type of "2" yields "02", and every other value maps to "01".
                tpEmis = QuaneVia.Conversao.EnumToString(e.infNFe.ide.tpEmis) == "2" ? "02" : "01";
                mod = e.infNFe.ide.mod == "2" ? "02" : "01";
                // If dhEmi is absent or cannot be converted to a date, the month is taken from
                // dEmi instead. A failure there reaches the outer catch.
                try
                {
                    mes = Convert.ToDateTime(e.infNFe.ide.dhEmi).Month.ToString().PadLeft(2, '0');
                }
                catch
                {
                    mes = Convert.ToDateTime(e.infNFe.ide.dEmi).Month.ToString().PadLeft(2, '0');
                }
            }
            catch (Exception f)
            {
                // Wraps the failure with the declaring type's full name and the method name, and
                // keeps the original exception as inner.
                QuaneVia.EvbeRen er = new QuaneVia.EvbeRen(f.Message, f, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name, "");
                throw er;
            }

            try
            {
                Codchave1 = cUF + tpAmb + CNPJ + CPF + tpEmis + mod + mes;

                string chaveCompleta; int peso = 0, j = 0, resto; int[] rank = { 2, 3, 4, 5, 6, 7, 8, 9 };
                chaveCompleta = Codchave1;
                // Weights run 2 to 9 and repeat, starting with 2 at index 34 and moving left, so
                // only the first 35 characters count; each counts as its code minus 48, as in an
                // alphanumeric CNPJ. A key shorter than 35 throws, and the error is wrapped below.
                for (int i = 34; i >= 0; i--)
                {
                    peso += (chaveCompleta[i] - '0') * rank[j % 8];
                    j = 35 - i;
                }
                resto = peso % 11;

                // Remainders 0 and 1 would give 11 or 10, which are two digits, so both map to
                // "0". For example, a peso of 102 gives a resto of 3 and a digit of 8.
                if ((resto == 0) || (resto == 1))
                {
                    cDV = "0";
                }
                else
                {
                    cDV = (11 - resto).ToString();
                }
            }
            catch (Exception f)
            {
                QuaneVia.EvbeRen er = new QuaneVia.EvbeRen(f.Message, f, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodInfo.GetCurrentMethod().Name, "");
                throw er;
            }
            // The check digit goes after the whole concatenation, including any characters past
            // index 34.
            return Codchave1 + cDV;
        }
    }
}
