/*
 * Builds a numeric key from an invoice object read dynamically: it collects fixed-width fields,
 * joins them and appends a modulus-11 check digit. Any failure in either stage is rethrown wrapped
 * in QuaneVia.EvbeRen, with a different location text for each stage.
 */
using System;
using System.Linq;

namespace JalveTia.DORVOTIA.GALVEVEX
{
    public partial class VallaTro
    {
        private static string GerarChave(dynamic e)
        {
            string cUF = null, tpEmis = null, cnpj = null, vNF = null, icmsProprio = null, icmsST = null, dia = null;
            QuaneVia.EvbeRen excecao;
            string chave;
            try
            {
                cUF = string.Format("{0:00}", QuaneVia.Conversao.EnumToString(e.infNFe.ide.cUF, QuaneVia.Conversao.dropDownListTipoDado.Inteiro));
                tpEmis = QuaneVia.Conversao.EnumToString(e.infNFe.ide.tpEmis, QuaneVia.Conversao.dropDownListTipoDado.Inteiro);
                cnpj = e.infNFe.emit.CNPJ.PadLeft(14, '0');
                // Removing the point turns "123.45" into "00000000012345".
                vNF = e.infNFe.total.ICMSTot.vNF.Replace(".", "").PadLeft(14, '0');
                // Compared as text, so only the exact string "0.00" gives 2; "0" or "0.0" gives 1.
                icmsProprio = e.infNFe.total.ICMSTot.vICMS == "0.00" ? "2" : "1";
                icmsST = e.infNFe.total.ICMSTot.vST == "0.00" ? "2" : "1";

                try
                {
                    // If dEmi is missing or cannot be parsed, the day is taken from dhEmi instead.
                    dia = Convert.ToDateTime(e.infNFe.ide.dEmi).Day.ToString().PadLeft(2, '0');
                }

                catch
                {
                    dia = Convert.ToDateTime(e.infNFe.ide.dhEmi).Day.ToString().PadLeft(2, '0');
                }
            }

            catch (Exception erro)
            {
                excecao = new QuaneVia.EvbeRen(erro.Message, erro, "Classe Danfe.cs | Função ChaveNF()", "VallaTro", "");
                throw excecao;
            }

            try
            {
                string dados = string.Concat(cUF, tpEmis, cnpj, vNF, icmsProprio, icmsST, dia);

                int[] fatmod = new int[] { 2, 3, 4, 5, 6, 7, 8, 9 };

                int soma = 0;
                int posicao = 34;
                int indice = 0;

                // Walks from index 34 down to 0, so dados needs at least 35 characters; any
                // characters past index 34 are left out of the sum but kept in the key.
                while (posicao >= 0)
                {
                    // Weights run from 2 to 9 starting at the rightmost digit, then wrap back to 2
                    // every eight positions.
                    soma = soma + ((dados[posicao] - '0') * fatmod[indice % 8]);
                    posicao = posicao - 1;
                    indice = indice + 1;
                }

                int resto = soma % 11;
                int DigVerificador;

                // Remainders 0 and 1 would give 11 or 10, so both map to 0; for example, remainder
                // 3 gives 8.
                if (resto == 0 || resto == 1)
                {
                    DigVerificador = 0;
                }

                else
                {
                    DigVerificador = 11 - resto;
                }

                chave = dados + DigVerificador.ToString();
            }

            catch (Exception erro)
            {
                excecao = new QuaneVia.EvbeRen(erro.Message, erro, "Classe Danfe.cs | Função ChaveNF() | Dígito verificador", "VallaTro", "");
                throw excecao;
            }

            return chave;
        }
    }
}
