/*
 * Builds a numeric key string from fields of a dynamic invoice-like object and appends a modulo-11
 * check digit. The fields are state code, number, issuer CNPJ, total value, ST and IPI flags, and
 * emission month. Field reading and digit calculation are wrapped in separate try blocks. Each
 * rethrows failures as EvbeRen, tagged with a different location string.
 */
using System;
using QuaneVia;

namespace JalveTia.DORVOTIA.JALBEZA
{
    public partial class VallaTro
    {

        #region MetodoNG

        static string GerarChave(dynamic e)
        {
            #region VarsNG

            string uf = null;
            string numero = null;
            string cnpj = null;
            string valor = null;
            string st = null;
            string ipi = null;
            string mes = null;

            string d;
            int[] j;
            int i, j2, r, t, u;

            #endregion

            #region Try/catch

            try
            {
                uf = string.Format("{0:00}", QuaneVia.Conversao.EnumToString(e.infNFe.ide.cUF, QuaneVia.Conversao.dropDownListTipoDado.Inteiro));
                numero = e.infNFe.ide.cNF;
                cnpj = e.infNFe.emit.CNPJ.PadLeft(14, '0');
                // Drops the dot and left-pads to 14, so "1234.56" becomes "00000000123456".
                valor = e.infNFe.total.ICMSTot.vNF.Replace(".", "").PadLeft(14, '0');
                // The flag is "0" only when the string is exactly "0.00"; any other text,
                // including "0", gives "1".
                st = e.infNFe.total.ICMSTot.vST == "0.00" ? "0" : "1";
                ipi = e.infNFe.total.ICMSTot.vIPI == "0.00" ? "0" : "1";

                try
                {
                    // dhEmi is tried first; if reading or converting it throws, the month comes
                    // from dEmi instead.
                    mes = Convert.ToDateTime(e.infNFe.ide.dhEmi).Month.ToString().PadLeft(2, '0');
                }
                catch
                {
                    mes = Convert.ToDateTime(e.infNFe.ide.dEmi).Month.ToString().PadLeft(2, '0');
                }
            }
            catch (Exception ex)
            {
                // Tagged "Ambiente", which separates field-reading failures from calculation
                // failures.
                var excecaoSW = new EvbeRen(ex.Message, ex, "JalveTia.DORVOTIA", "Danfe_Module/Ambiente", "");
                throw excecaoSW;
            }

            #endregion



            try
            {

                #region CalculoDV

                d = uf + numero + cnpj + valor + st + ipi + mes;
                j = new[] { 2, 3, 4, 5, 6, 7, 8, 9 };
                i = 0;

                // Weights run from index 34 down to 0, so only the first 35 characters count and
                // anything after them is left unweighted. A shorter string throws and is re-raised
                // as EvbeRen. Weights 2 to 9 repeat, with 2 on index 34.
                j2 = 34;
                r = 0;
                while (j2 >= 0)
                {
                    // Every weighted character must be a digit, otherwise the conversion throws.
                    i += System.Convert.ToInt32(d[j2].ToString()) * j[r % 8];
                    j2--;
                    r = 34 - j2;
                }

                t = i % 11;

                #region Teste

                // Example: i = 57 gives t = 2 and u = 9; remainders 0 and 1 both give 0.
                if (t == 0 || t == 1)
                {
                    u = 0;
                }
                else
                {
                    u = 11 - t;
                }

                #endregion


                #endregion

                // The result is the assembled string plus that single check digit.
                return d + u.ToString();

            }
            catch (Exception ex)
            {
                var excecaoSW = new EvbeRen(ex.Message, ex, "JalveTia.DORVOTIA", "Danfe_Module/CalculoDV", "");
                throw excecaoSW;
            }

        }

        #endregion

    }
}
