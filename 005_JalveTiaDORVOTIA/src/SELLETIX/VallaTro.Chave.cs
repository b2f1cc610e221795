/*
 * Builds a numeric key from fields of a dynamically typed note object and appends a weighted
 * modulo-11 check digit. Field gathering and digit calculation run in separate try blocks, and
 * each rethrows any failure as QuaneVia.EvbeRen with its own code.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;
using QuaneVia;
using Modelos;
using A = Agente007;


namespace JalveTia.DORVOTIA.SELLETIX
{
    public partial class VallaTro
    {
        static string GerarChave(dynamic nota)
        {
            string uf = null;
            string tipoEmissao = null;
            string cnpj = null;
            string valorNota = null;
            string icmsProprio = null;
            string icmsSt = null;
            string dia = null;

            try
            {
                uf = string.Format(A.b.au(4855), Conversao.EnumToString(nota.infNFe.ide.cUF, Conversao.dropDownListTipoDado._8bytes));
                tipoEmissao = Conversao.EnumToString(nota.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado._8bytes);
                cnpj = nota.infNFe.emit.CNPJ.PadLeft(14, '0');
                valorNota = nota.infNFe.total.ICMSTot.vNF.Replace(A.b.au(1935), "").PadLeft(14, '0');

                // Each total maps to one of two fixed strings, depending only on whether it equals
                // A.b.au(4942).
                icmsProprio = nota.infNFe.total.ICMSTot.vICMS == A.b.au(4942) ? A.b.au(408) : A.b.au(459);
                icmsSt = nota.infNFe.total.ICMSTot.vST == A.b.au(4942) ? A.b.au(408) : A.b.au(459);

                // Any failure reading dEmi falls back to dhEmi.
                try
                {
                    dia = Convert.ToDateTime(nota.infNFe.ide.dEmi).Day.ToString().PadLeft(2, '0');
                }
                catch
                {
                    dia = Convert.ToDateTime(nota.infNFe.ide.dhEmi).Day.ToString().PadLeft(2, '0');
                }
            }
            catch (Exception ex)
            {
                QuaneVia.EvbeRen ge = new QuaneVia.EvbeRen(ex.Message, ex, A.b.au(5007), A.b.au(5088), "");
                throw ge;
            }
            try
            {
                string chave;
                int soma;
                int posicao;
                int indicePeso;
                int resto;
                int digito;
                // Indices 0 to 34 are read, so this string needs at least 35 characters, all
                // digits, or the conversion throws. Characters after index 34 are returned but not
                // weighted.
                chave = uf + tipoEmissao + cnpj + valorNota + icmsProprio + icmsSt + dia;
                int[] pesos = new int[] { 2, 3, 4, 5, 6, 7, 8, 9 };
                soma = 0;
                posicao = 34;
                indicePeso = 0;
                // Weights cycle 2 to 9 from index 34 leftward: index 34 gets 2, index 27 gets 9,
                // and index 26 gets 2 again.
                while (posicao >= 0)
                {
                    soma = soma + Convert.ToInt32(chave[posicao].ToString()) * pesos[indicePeso % 8];
                    posicao--;
                    indicePeso = 34 - posicao;
                }
                resto = soma % 11;
                // Remainders 0 and 1 would give 11 or 10, which are not single digits, so both map
                // to 0; a sum of 104 leaves 5, giving digit 6.
                if (resto == 0 || resto == 1)
                {
                    digito = 0;
                }
                else
                {
                    digito = 11 - resto;
                }

                return chave + digito.ToString();
            }
            catch (Exception ex)
            {
                QuaneVia.EvbeRen ge = new QuaneVia.EvbeRen(ex.Message, ex, A.b.au(5143), A.b.au(5088), "");
                throw ge;
            }
        }
    }
}
