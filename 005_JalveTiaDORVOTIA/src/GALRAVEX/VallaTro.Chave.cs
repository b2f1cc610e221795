/*
 * Builds a key string from fields of a dynamically typed invoice object and appends a modulo-11
 * check digit. Errors while reading the fields are rethrown as EvbeRen with code "NCG", and errors
 * while computing the digit are rethrown with code "NCG_DV".
 */
using System;
using Modelos;
using QuaneVia;

namespace JalveTia.DORVOTIA.GALRAVEX
{
    public partial class VallaTro
    {
        private static string GerarChaveNG(dynamic nota)
        {
            string cUfNota = null;
            string CNF = null;
            string cnpjEmitente = null;
            string documento = null;
            string indicador1 = null;
            string indicador2 = null;
            string mesEmissao = null;

            try
            {
                cUfNota = string.Format("{0}", Conversao.EnumToString(nota.infNFe.ide.cUF, Conversao.dropDownListTipoDado.Numero));
                CNF = nota.infNFe.ide.cNF;
                cnpjEmitente = nota.infNFe.emit.CNPJ.PadLeft(14, '0');
                // Only the first obsCont entry is read. Its dots are removed and it is zero-padded
                // on the left to 14 characters. An empty obsCont array throws and surfaces as NCG.
                documento = nota.infNFe.infAdic.obsCont[0].xTexto.Replace(".", "").PadLeft(14, '0');
                // Each indicator is "2" only when its field exactly matches the test text, and "1"
                // otherwise.
                indicador1 = (nota.infNFe.infAdic.obsCont[0].xCampo == "Desenvolvimento Nacional do NF-e - Somente para Teste") ? "2" : "1";
                indicador2 = (nota.infNFe.infAdic.infCpl == "Desenvolvimento Nacional do NF-e - Somente para Teste") ? "2" : "1";
                try
                {
                    mesEmissao = Convert.ToDateTime(nota.infNFe.ide.dhEmi).Month.ToString().PadLeft(2, '0');
                }
                catch
                {
                    // Runs only if dhEmi is missing or cannot be converted. If dEmi also fails,
                    // the error becomes NCG.
                    mesEmissao = Convert.ToDateTime(nota.infNFe.ide.dEmi).Month.ToString().PadLeft(2, '0');
                }
            }
            catch (Exception ex)
            {
                EvbeRen exsw = new EvbeRen(ex.Message, ex, "NCG", "Danfe", "");
                throw exsw;
            }
            try
            {
                String ChaveNGe = cUfNota + CNF + cnpjEmitente + documento + indicador1 + indicador2 + mesEmissao;

                int[] pesos = new int[] { 2, 3, 4, 5, 6, 7, 8, 9 };
                int soma = 0;
                int pesoss = 0;

                // Weights run right to left from index 34 (2, then 3 up to 9, then 2 again). Only
                // the first 35 characters count. Each counts as its code minus 48, as in an
                // alphanumeric CNPJ. A shorter key throws and is reported as NCG_DV.
                int i = 34;
                while (i >= 0)
                {
                    soma = soma + ((ChaveNGe[i] - '0') * pesos[pesoss % 8]);
                    i--;
                    pesoss = 34 - i;
                }

                int resto = soma % 11;
                int dv;

                // Remainders 0 and 1 both give digit 0. For example, soma 100 gives resto 1 and dv
                // 0, while soma 101 gives resto 2 and dv 9.
                if (resto == 0 || resto == 1)
                {
                    dv = 0;
                }
                else
                {
                    dv = 11 - resto;
                }
                // The digit goes after the whole key, including any characters past index 34 that
                // were never weighted.
                return (ChaveNGe + dv);
            }
            catch (Exception ex)
            {
                EvbeRen exsw = new EvbeRen(ex.Message, ex, "NCG_DV", "Danfe", "");
                throw exsw;
            }
        }
    }
   
}
