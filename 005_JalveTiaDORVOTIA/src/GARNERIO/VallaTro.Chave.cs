/*
 * Builds a contingency key by joining fields read from a dynamic document (state code, emission
 * type, CNPJ, total value digits, ICMS and ST flags, issue day) and then appending a modulo-11
 * check digit; a failure in either stage is rethrown as an EvbeRen that carries the original
 * exception.
 */
using QuaneVia;
using System;

namespace JalveTia.DORVOTIA.GARNERIO
{
    public partial class VallaTro
    {
        /// <summary>
        /// Método da chave de Contingência
        /// </summary>
        private static string GerarChave(dynamic e)
        {
            string o1 = null, o2 = null, o3 = null, o4 = null, o5 = null, o6 = null, o7 = null;
            try
            {
                // Formats the state code to two digits, so 5 becomes "05".
                o1 = string.Format("{0:00}", Conversao.EnumToString(e.infNFe.ide.cUF, Conversao.dropDownListTipoDado.Inteiro));
                o2 = Conversao.EnumToString(e.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.Inteiro);
                o3 = e.infNFe.emit.CNPJ.PadLeft(14, '0');
                // Removing the decimal point keeps the cents as digits, so "1234.56" becomes
                // "00000000123456".
                o4 = e.infNFe.total.ICMSTot.vNF.Replace(".", "").PadLeft(14, '0');
                // The flag is "2" only when the text is exactly "0.00", and "1" for any other
                // text.
                o5 = (e.infNFe.total.ICMSTot.vICMS == "0.00") ? "2" : "1";
                o6 = (e.infNFe.total.ICMSTot.vST == "0.00") ? "2" : "1";
                try
                {
                    o7 = Convert.ToDateTime(e.infNFe.ide.dEmi).Day.ToString().PadLeft(2, '0');
                }
                catch
                {
                    // Reached when dEmi is missing or cannot be parsed as a date, so dhEmi
                    // supplies the day instead.
                    o7 = Convert.ToDateTime(e.infNFe.ide.dhEmi).Day.ToString().PadLeft(2, '0');
                }
            }
            catch (Exception exc) { EvbeRen exs = new EvbeRen(exc.Message, exc, "VallaTro.cs/lm(e)", "Área de autenticação corrompida, entre em contato com o Setor de suporte.", ""); throw exs; }
            try
            {
                string h = (o1 + o2 + o3 + o4 + o5 + o6 + o7);
                int[] i = { 2, 3, 4, 5, 6, 7, 8, 9 };
                int sum = 0;
                // Weights 2 to 9 repeat from the rightmost digit leftward, so h must hold at least
                // 35 characters: 2+1+14+14+1+1+2. Each counts as its code minus 48, as in an
                // alphanumeric CNPJ.
                for (int j = 34, z = 0; j >= 0; j--, z = 34 - j)
                {
                    sum += (h[j] - '0') * i[z % 8];
                }
                // Remainders 0 and 1 both give digit 0; any other remainder gives 11 minus it, so
                // remainder 7 gives 4.
                int res = sum % 11;
                int k = 0;
                if (res == 0) { k = 0; }
                else if (res == 1) { k = 0; }
                else { k = 11 - (res); }
                // The digit is appended to the whole of h, even when h is longer than the 35
                // weighted characters.
                string chaveAut = (h + k);
                return chaveAut;
            }
            catch (Exception exc) { EvbeRen exs = new EvbeRen(exc.Message, exc, "VallaTro.cs/lm(e)", "Área de autenticação corrompida, entre em contato com o Setor de suporte.", ""); throw exs; }
        }
    }
}
