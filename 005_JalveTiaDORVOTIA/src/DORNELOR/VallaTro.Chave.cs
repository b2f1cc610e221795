/*
 * Builds a 36-digit string from invoice data held in a dynamic object: fixed-width fields are
 * concatenated, then a modulo-11 check digit is appended. Any failure while reading fields or
 * computing the digit is rethrown wrapped in EvbeRen.
 */
namespace JalveTia.DORVOTIA.DORNELOR
{
    using System;
    using Modelos = Modelos;
    using QuaneVia;
    using CrystalDecisions.CrystalReports.Engine;
    using CrystalDecisions.Shared;

    public partial class VallaTro
    {
        /// <summary>
        /// The input must expose infNFe with ide, emit and total.ICMSTot members. The concatenated
        /// fields must reach at least 35 characters, or the indexing below throws and is wrapped.
        /// </summary>
        private static string GerarDadosImpressao(dynamic dados)
        {
            string StrUF = null;
            string StrTipoEmissao = null;
            string StrCNPJ = null;
            string StrValorNota = null;
            string StrICMSProprio = null;
            string StrICMSSubstituicao = null;
            string StrDiaEmissao = null;
            string StrDados;
            int[] Pesos;
            int SomaPesos;
            int Posicao;
            int IndicePeso;
            int Resto;
            int DigitoVerificador;
            string GerarDadosImpressaocnpj;

            try
            {
                StrUF = string.Format("{0:00}", Conversao.EnumToString(dados.infNFe.ide.cUF, Conversao.dropDownListTipoDado.Valor));
                StrTipoEmissao = Conversao.EnumToString(dados.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.Valor);
                StrCNPJ = dados.infNFe.emit.CNPJ.PadLeft(14, '0');
                // Removing the dot turns "123.45" into "12345", then pads it to "00000000012345".
                StrValorNota = dados.infNFe.total.ICMSTot.vNF.Replace(".", "").PadLeft(14, '0');
                // The flag is "2" only when the text is exactly "0.00", so "0" or "0.0" gives "1".
                StrICMSProprio = (dados.infNFe.total.ICMSTot.vICMS == "0.00") ? "2" : "1";
                StrICMSSubstituicao = (dados.infNFe.total.ICMSTot.vST == "0.00") ? "2" : "1";
                try
                {
                    StrDiaEmissao = Convert.ToDateTime(dados.infNFe.ide.dEmi ?? dados.infNFe.ide.dhEmi).Day.ToString().PadLeft(2, '0');
                }
                catch
                {
                    // Runs if the first conversion throws, and retries with dhEmi alone.
                    StrDiaEmissao = Convert.ToDateTime(dados.infNFe.ide.dhEmi).Day.ToString().PadLeft(2, '0');
                }
            }
            catch (Exception Erro)
            {
                EvbeRen exception = new EvbeRen(Erro.Message, Erro, ("JalveTia"), ("ClsVallaTro"), "");
                throw exception;
            }

            try
            {
                StrDados = StrUF + StrTipoEmissao + StrCNPJ + StrValorNota + StrICMSProprio + StrICMSSubstituicao + StrDiaEmissao;
                Pesos = new int[] { 2, 3, 4, 5, 6, 7, 8, 9 };
                SomaPesos = 0;
                Posicao = 34;
                IndicePeso = 0;
                // Walks the first 35 characters from right to left, giving weights 2 to 9 and then
                // starting again at 2. Position 34 gets 2, position 33 gets 3, and position 26
                // gets 2 again.
                while (Posicao >= 0)
                {
                    SomaPesos += (StrDados[Posicao] - '0') * Pesos[IndicePeso % 8];
                    Posicao--;
                    IndicePeso = 34 - Posicao;
                }

                Resto = SomaPesos % 11;
                // A remainder of 0 or 1 gives digit 0. Otherwise, a sum of 105 leaves 6 and gives
                // digit 5.
                if (Resto == 0 || Resto == 1)
                {
                    DigitoVerificador = 0;
                }
                else
                {
                    DigitoVerificador = 11 - Resto;
                }

                GerarDadosImpressaocnpj = StrDados + DigitoVerificador.ToString();
            }
            catch (Exception Erro)
            {
                EvbeRen exception = new EvbeRen(Erro.Message, Erro, ("JalveTia"), ("ClsVallaTro"), "");
                throw exception;
            }

            return GerarDadosImpressaocnpj;
        }
    }
}
