/*
 * Builds an access key for a note held in a dynamic object. Values from its ide, emit and dest
 * parts are joined into one string, and a mod-11 check digit over the first 35 characters is
 * appended. Any failure while reading fields or computing the digit is rethrown as EvbeRen, which
 * carries the original exception.
 */
using System;
using QuaneVia;
using Modelos;

namespace JalveTia.DORVOTIA.RALLABEX
{
    public partial class VallaTro
    {
        private static string ConstruirChaveAcesso(dynamic R)
        {
            string Campo8 = null;
            string Campo1 = null;
            string Campo2 = null;
            string Campo3 = null;
            string Campo4 = null;
            string Campo5 = null;
            string Campo6 = null;
            string ChaveAcesso = null;
            try
            {
                Campo8 = String.Format("{0:00}", Conversao.EnumToString(R.infNFe.ide.cUF, Conversao.dropDownListTipoDado.Inteiro));
                Campo1 = R.infNFe.ide.serie;
                Campo2 = R.infNFe.emit.CNPJ.PadLeft(14, '0');
                // Dots are removed before padding; PadLeft only lengthens, so a value longer than
                // 14 characters stays whole.
                Campo3 = R.infNFe.dest.Item.Replace(@".", "").PadLeft(14, '0');
                // An exit note (tpNF 1) yields "1", an entry note "2".
                Campo4 = Conversao.EnumToString(R.infNFe.ide.tpNF) == "1" ? "1" : "2";
                Campo5 = !string.IsNullOrEmpty(R.infNFe.dest.IE) ? "1" : "2";
                try
                {
                    // Only the day of the month is kept, as two digits (day 5 gives "05"). If
                    // dhEmi can't be converted, dEmi is tried, and a second failure goes to the
                    // outer catch.
                    Campo6 = Convert.ToDateTime(R.infNFe.ide.dhEmi).Day.ToString().PadLeft(2, '0');
                }
                catch
                {
                    Campo6 = Convert.ToDateTime(R.infNFe.ide.dEmi).Day.ToString().PadLeft(2, '0');
                }
            }
            catch (Exception ex)
            {
                EvbeRen ESW = new EvbeRen(ex.Message, ex, "JalveTia", "RALLABEX", "");
                throw ESW;
            }

            try
            {
                String Object = Campo8 + Campo1 + Campo2 + Campo3 + Campo4 + Campo5 + Campo6;
                int[] weights = new int[] { 2, 3, 4, 5, 6, 7, 8, 9 };
                int Resultado = 0;
                int j = 0;
                // Walks indices 34 down to 0 with weights 2 to 9 repeating, so index 34 and index
                // 26 both get 2. A string shorter than 35 characters throws here and is wrapped
                // below. Characters past index 34 get no weight but still end up in the key.
                for (int i = 34; i >= 0; --i)
                {
                    // Each character counts as its code minus 48, as in an alphanumeric CNPJ.
                    Resultado += ((Object[i] - '0') * weights[j % 8]);
                    ++j;
                }

                int resto = Resultado % 11;
                int DigitoEncontrado;
                // Remainders 0 and 1 give digit 0 because 11 minus them would need two digits; for
                // example, a remainder of 3 gives 8.
                if (resto == 0 || resto == 1)
                {
                    DigitoEncontrado = 0;
                }
                else
                {
                    DigitoEncontrado = 11 - resto;
                }

                ChaveAcesso = Object + DigitoEncontrado.ToString();
            }
            catch (Exception ex)
            {
                EvbeRen ESW = new EvbeRen(ex.Message, ex, "JalveTia", "RALLABEX", "");
                throw ESW;
            }

            return ChaveAcesso;
        }
    }
}
