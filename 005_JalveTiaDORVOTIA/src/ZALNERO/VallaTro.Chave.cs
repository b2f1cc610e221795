/*
 * Builds a numeric key from fields of a dynamic invoice object and appends a weighted modulo-11
 * check digit; any failure in either stage is rethrown as an EvbeRen tagged with this method's
 * name.
 */
using System;
using System.Drawing.Printing;
using QuaneVia;
using Microsoft.CSharp;

namespace JalveTia.DORVOTIA.ZALNERO
{
    public partial class VallaTro
    {
        private static string GerarChaveNG(dynamic NFe)
        {
            string cUF = null;
            string tpEmis = null;
            string CNPJ = null;
            string vNF = null;
            string destaqueICMS = null;
            string destaqueICMSST = null;
            string diaEmissao = null;
            try
            {

                cUF = string.Format("{0:00}", Conversao.EnumToString(NFe.infNFe.ide.cUF, Conversao.dropDownListTipoDado.Valor));

                tpEmis = Conversao.EnumToString(NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.Valor);

                CNPJ = NFe.infNFe.emit.CNPJ.PadLeft(14, '0');

                // Removing the point keeps the cents, so "150.75" becomes "15075", left-padded to
                // 14 digits.
                vNF = NFe.infNFe.total.ICMSTot.vNF.Replace(".", "").PadLeft(14, '0');

                // Only the exact text "0.00" yields "2"; any other formatting, such as "0", yields
                // "1".
                if (NFe.infNFe.total.ICMSTot.vICMS == "0.00") { destaqueICMS = "2"; } else { destaqueICMS = "1"; }

                if (NFe.infNFe.total.ICMSTot.vST == "0.00") { destaqueICMSST = "2"; } else { destaqueICMSST = "1"; }

                try
                {
                    // If dhEmi is missing or unparsable, any exception falls back to dEmi.
                    diaEmissao = Convert.ToDateTime(NFe.infNFe.ide.dhEmi).Day.ToString().PadLeft(2, '0');
                }
                catch
                {
                    diaEmissao = Convert.ToDateTime(NFe.infNFe.ide.dEmi).Day.ToString().PadLeft(2, '0');
                }

            }
            catch (Exception ex)
            {
                var yEx =  new EvbeRen(ex.Message, ex, "Funções VallaTro", "GerarChaveNG", "");
                throw yEx;
            }

            try
            {
                string gerada = cUF + tpEmis + CNPJ + vNF + destaqueICMS + destaqueICMSST + diaEmissao;
                int[] vetorDeMultiplicacao = { 2, 3, 4, 5, 6, 7, 8, 9 };
                int somaDeMultiplicacoes = 0;
                // Only positions 34 down to 0 are weighted, so the key needs at least 35
                // characters, and each must be a digit or Convert.ToInt32 throws.
                for (int i = 34, j = 0; i >= 0; i--)
                {
                    somaDeMultiplicacoes += (Convert.ToInt32(gerada[i].ToString()) * vetorDeMultiplicacao[j % 8]);
                    // After position i is read, j becomes the count of characters done, so weights
                    // run 2 to 9 from the rightmost character and repeat.
                    j = 34 - (i - 1);
                }
                int restoDivisao = somaDeMultiplicacoes % 11;
                int digitoVerificador;
                // Remainders 0 and 1 give digit 0; otherwise, remainder 3 gives 11 - 3 = 8.
                if (restoDivisao == 0 || restoDivisao == 1)
                {
                    digitoVerificador = 0;
                }
                else
                {
                    digitoVerificador = 11 - restoDivisao;
                }

                return gerada + digitoVerificador.ToString();

            }
            catch (Exception ex)
            {
                var yEx = new EvbeRen(ex.Message, ex, "Funções VallaTro", "GerarChaveNG", "");
                throw yEx;
            }
        }
    }
}
