/*
 * Builds a digit string from an NF-e object's state code, emission type, issuer CNPJ, invoice
 * total, ICMS and ICMS-ST flags and emission day, then appends a modulo-11 check digit. The first
 * try block gathers and pads the fields; the second computes the digit. Any failure in either
 * block is rethrown as EvbeRen.
 */
namespace JalveTia.DORVOTIA.BRIMELIA
{
    #region REFERÊNCIAS
    using System;
    using QuaneVia;
    #endregion

    /// <summary>Classe de Impressão de DANFE (Documentos Auxiliares de NF-e)</summary>   
    public partial class VallaTro
    {

        /// <summary>
        /// Because e is dynamic, members are resolved at run time, so a missing member throws and
        /// is rewrapped.
        /// </summary>
        private static string GerarChave(dynamic e)
        {
            string sDigitoVerificadorDom = null;
            string sUFDom = null;
            string sTipoEmissaoDom = null;
            string sCNPJDom = null;
            string sValorNFDom = null;
            string sICMSProprioDom = null;
            string sICMSSTDom = null;
            string sDiaEmissaoDom = null;
            try
            {
                sUFDom = string.Format("{0:00}", Conversao.EnumToString(e.infNFe.ide.cUF, Conversao.dropDownListTipoDado.str_D2));

                sTipoEmissaoDom = Conversao.EnumToString(e.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.str_D2);

                sCNPJDom = e.infNFe.emit.CNPJ.PadLeft(14, '0');

                // Removing the dot turns "1234.56" into "123456", which is then padded to
                // "00000000123456".
                sValorNFDom = e.infNFe.total.ICMSTot.vNF.Replace(".", "").PadLeft(14, '0');

                // Gives "2" only when the text is exactly "0.00"; any other text, such as "0",
                // gives "1".
                sICMSProprioDom = e.infNFe.total.ICMSTot.vICMS == "0.00" ? "2" : "1";

                sICMSSTDom = e.infNFe.total.ICMSTot.vST == "0.00" ? "2" : "1";

                try
                {
                    // If dEmi is missing or cannot be parsed, dhEmi is used instead. Day 5 becomes
                    // "05".
                    sDiaEmissaoDom = Convert.ToDateTime(e.infNFe.ide.dEmi).Day.ToString().PadLeft(2, '0');
                }
                catch
                {
                    sDiaEmissaoDom = Convert.ToDateTime(e.infNFe.ide.dhEmi).Day.ToString().PadLeft(2, '0');
                }
            }
            catch (Exception Ex)
            {
                throw new EvbeRen(Ex.Message, Ex, "Danfe.cs.cs", "VallaTro", "");
            }


            try
            {
                string sData = sUFDom + sTipoEmissaoDom + sCNPJDom + sValorNFDom + sICMSProprioDom + sICMSSTDom + sDiaEmissaoDom;
                int[] iMultiplicadores = { 2, 3, 4, 5, 6, 7, 8, 9 };
                int iSoma = 0;
                int iDigito = 0;
                int iPosicao = 34;
                int iQtdMultiplicadores = 8;
                string sResultado = null;

                // Weights cycle through 2 to 9 moving left from index 34. Index 34 gets 2, index
                // 27 gets 9, and index 26 starts again at 2.
                for (int iIndice = iPosicao; iIndice >= 0; iIndice--)
                {
                    iSoma += (sData[iIndice] - '0') *
                    iMultiplicadores[(((iPosicao - iIndice) % iQtdMultiplicadores))];
                }
                iDigito = (iSoma % 11);

                // Remainders 0 and 1 both give "0" so the digit stays a single character. A sum of
                // 100 leaves 1 and gives "0"; a sum of 101 leaves 2 and gives "9".
                if ((iDigito == 0) || (iDigito == 1))
                {
                    sDigitoVerificadorDom = "0";
                }
                else
                {
                    sDigitoVerificadorDom = Convert.ToString(11 - iDigito);
                }
                sResultado = sData + sDigitoVerificadorDom;
                return sResultado;
            }
            catch (Exception Ex)
            {
                throw new EvbeRen(Ex.Message, Ex, "Danfe.cs.cs", "VallaTro", "");
            }

        }
    }
}
