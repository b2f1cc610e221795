/*
 * Static helpers that clean up text typed into form fields and check Brazilian identifiers and
 * other common formats. The three isTextBox variants handle blank input the same way and differ
 * only in which separators they remove or swap. isCpf, isCnpj, isIE and isEanGtin rebuild check
 * digits from the leading digits with weighted sums and compare them with the digits supplied. The
 * remaining methods test date text, small positive integers, e-mail shape and whether an object
 * has any readable property set. The class has no fields, so no call depends on an earlier one and
 * the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections;
using System.Reflection;

namespace QuaneVia
{
    /// <summary>
    /// All members are static and no fields are shared, so each call works only on its own
    /// arguments.
    /// </summary>
    public class Validacao
    {
        /// <summary>
        /// Normaliza o texto de uma textbox. 
        /// </summary>
        /// <param name="valor">texto a ser verificado</param>
        /// <param name="obrigatorio">true se for de preenchimento obrigatório ou false caso contrário</param>
        /// <returns>texto sem espaços nas extremidades; string vazia se estiver em branco e for obrigatório, null se estiver em branco e não for.</returns>
        public static string isTextBox(string valor, bool obrigatorio) {
            // Whitespace-only text counts as blank, so "   " gives the same result as an empty
            // string. Non-blank text keeps its inner spaces; only leading and trailing whitespace
            // is removed.
            return string.IsNullOrWhiteSpace(valor)
                ? (obrigatorio ? string.Empty : null)
                : valor.Trim();
        }

        /// <summary>
        /// Normaliza o texto de uma textbox decimal.
        /// </summary>
        /// <param name="valor">o valor que será verificado.</param>
        /// <param name="obrigatorio">true caso o campo seja obrigatorio ou false caso contrario.</param>
        /// <returns>valor normalizado; string vazia se estiver em branco e for obrigatório, null se estiver em branco e não for.</returns>
        public static string isTextBoxDecimal(string valor, bool obrigatorio)
        {
            // Dots are removed first and then the comma becomes a decimal point, so "1.234,56"
            // turns into "1234.56". The order matters: if the comma were replaced first, the next
            // step would delete the new decimal point. The method does not check that the result
            // is a number, so "abc" comes back unchanged.
            return string.IsNullOrWhiteSpace(valor)
                ? (obrigatorio ? string.Empty : null)
                : valor.Replace(".", "")
                       .Replace(",", ".")
                       .Trim();
        }

        /// <summary>
        /// Retira os separadores do texto de uma textbox de inscrição.
        /// </summary>
        /// <param name="valor">o valor que será verificado</param>
        /// <param name="obrigatorio">true caso o campo é obrigatorio, false caso contrario.</param>
        /// <returns>valor sem separadores; string vazia se estiver em branco e for obrigatório, null se estiver em branco e não for.</returns>
        public static string isTextBoxIE(string valor, bool obrigatorio) {
            // Dots, hyphens and slashes are removed wherever they appear, so "12.345.678/0001-90"
            // becomes "12345678000190". Other characters, such as spaces inside the text, stay.
            // Only outer whitespace is trimmed, after the removals.
            return string.IsNullOrWhiteSpace(valor)
                ? (obrigatorio ? string.Empty : null)
                : valor.Replace(".", "")
                       .Replace("-", "")
                       .Replace("/", "")
                       .Trim();
        }

        /// <summary>
        /// Verifica autenticidade do cpf
        /// </summary>
        /// <param name="Cpf">string com o Cpf</param>
        /// <returns>true ou false</returns>
        public static bool isCpf(string Cpf) {
            // Only hyphens and dots are removed. A null argument throws at this call. Any other
            // leftover character either changes the length or makes int.Parse throw
            // FormatException further down, because this method catches nothing.
            string cpf = Cpf.Replace("-", "");
            cpf = cpf.Replace(".", "");
            bool igual;
            int resto;
            
            /* Nº de caracteres inválido */
            if (cpf.Length != 11)
                return false;
            // igual stays true only while every digit matches the first one. The loop condition
            // stops the scan at the first digit that differs.
            igual = true;

            // Cpfs inválidos conhecidos:
            for (int i = 1; i < 11 && igual; i++)
                if (cpf[i] != cpf[0])
                    igual = false;
            // Eleven repeated digits are rejected explicitly, as is 12345678909, because these
            // strings satisfy the check-digit arithmetic below. For example, 11111111111 gives
            // sums of 54 and 65, both with remainder 10, so each check digit works out to 1.
            if (igual || cpf == "12345678909")
                return false;
          
            // Each character becomes its numeric value here. A non-digit that survived the length
            // test, such as a space, makes int.Parse throw.
            int[] numeros = new int[11];
            for (int i = 0; i < 11; i++)
                numeros[i] = int.Parse(cpf[i].ToString());

            // The first check digit uses the first nine digits with weights 10 down to 2. For
            // 12345678909, the sum is 1*10 + 2*9 + 3*8 + 4*7 + 5*6 + 6*5 + 7*4 + 8*3 + 9*2 = 210.
            int soma = 0;
            for (int i = 0; i < 9; i++)
                soma += (10 - i) * numeros[i];

            // A remainder of 0 or 1 requires the tenth digit to be 0. Any other remainder requires
            // 11 minus the remainder. With 210 % 11 = 1, the tenth digit must be 0.
            resto = soma % 11;
            if (resto == 1 || resto == 0)
            {
                if (numeros[9] != 0) return false;
            }
            else
            {
                if (numeros[9] != 11 - resto) return false;
            }

            // The second check digit uses the first ten digits, including the first check digit,
            // with weights 11 down to 2. The same remainder rule then applies to the eleventh
            // digit. For 12345678909, the sum is 255, and 255 % 11 = 2, so the last digit must be
            // 9.
            soma = 0;
            for (int i = 0; i < 10; i++)
                soma += (11 - i) * numeros[i];

            resto = soma % 11;
            if (resto == 1 || resto == 0)
            {
                if (numeros[10] != 0) return false;
            }
            else
            {
                if (numeros[10] != 11 - resto) return false;
            }

            // Reached only when both check digits match their recomputed values.
            return true;
        }

        /// <summary>
        /// Verifica a autenticidade do CNPJ
        /// </summary>
        /// <param name="Cnpj">string com o Cnpj</param>
        /// <returns>Retorna se o Cnpj é valido ou não</returns>
        public static bool isCnpj(string Cnpj)
        {
            // Hyphens, dots and slashes are removed. A null argument throws here, before the try
            // block. Inside the try, any short or non-numeric input ends as false instead of an
            // exception.
            string cnpj = Cnpj.Replace("-", "");
            cnpj = cnpj.Replace(".", "");
            cnpj = cnpj.Replace("/", "");

            // digitos holds the fourteen digits. nums holds the two weighted sums, multiplicandos
            // holds their remainders mod 11, and valido records whether each check digit matched.
            int[] digitos, nums, multiplicandos; 
            int resultado;
            // This weight string is read at two offsets. Reading from index 1 gives weights
            // 5,4,3,2,9,8,7,6,5,4,3,2 for the first twelve digits, which produce the first check
            // digit. Reading from index 0 gives 6,5,4,3,2,9,8,7,6,5,4,3,2 for the first thirteen
            // digits, which produce the second check digit.
            string numeros = "6543298765432"; 
            digitos = new int[14];
            nums = new int[2];
            nums[0] = 0;
            nums[1] = 0;
            multiplicandos = new int[2];
            multiplicandos[0] = 0;
            multiplicandos[1] = 0;
            bool[] valido = new bool[2];
            valido[0] = false;
            valido[1] = false;

            try                                                              
            {                                                               
                // One pass builds both sums. Positions 0–11 feed the first sum, and positions
                // 0–12, including the first check digit, feed the second. Position 13 is only
                // parsed and stored. Characters after the fourteenth are never read. Fewer than
                // fourteen characters makes Substring throw, and a non-digit makes int.Parse
                // throw; both cases land in the catch.
                for (resultado = 0; resultado < 14; resultado++)
                {                                                                               
                    digitos[resultado] = int.Parse(cnpj.Substring(resultado, 1));           

                    if (resultado <= 11)
                        nums[0] += (digitos[resultado] * int.Parse(numeros.Substring(resultado + 1, 1)));
                    if (resultado <= 12)
                        nums[1] += (digitos[resultado] * int.Parse(numeros.Substring(resultado, 1)));
                }

                // For each sum, a remainder of 0 or 1 means the check digit at index 12 or 13 must
                // be 0. Any other remainder means it must equal 11 minus the remainder. For
                // example, a remainder of 7 requires a check digit of 4.
                for (resultado = 0; resultado < 2; resultado++)
                {
                    multiplicandos[resultado] = (nums[resultado] % 11);
                    if (multiplicandos[resultado] == 0 || multiplicandos[resultado] == 1)

                        valido[resultado] = (digitos[12 + resultado] == 0);

                    else

                        valido[resultado] = (digitos[12 + resultado] == (11 - multiplicandos[resultado]));
                }

                // The number is valid only when both check digits matched.
                return (valido[0] && valido[1]);

            } catch
            {
                // Any exception from short or non-numeric input becomes false here instead of
                // reaching the caller.
                return false;
            }
       }

        /// <summary>
        /// Verifica se um objeto possui algum atributo legível com valor preenchido.
        /// </summary>
        /// <param name="objItem">Objeto a ser verificado</param>
        /// <returns>O próprio objeto caso algum atributo verificado possua valor, ou null caso contrário</returns>
        public static object isNullAtributosObjeto(Object objItem)
        {
            // A null argument goes straight to the null result without any reflection.
            if (objItem != null && objItem.GetType() != null)            
            {
                // Only public properties are inspected, in the order reflection returns them.
                PropertyInfo[] vetPropriedades = objItem.GetType().GetProperties();                
                foreach (PropertyInfo objPropriedade in vetPropriedades)                
                {
                    // Properties whose type name contains the generic ICollection interface name
                    // are skipped, so a non-null collection of that declared type does not count
                    // as a filled value. A property declared as a concrete collection type, such
                    // as List<T>, has a different full name and is still checked.
                    if (!(objPropriedade.PropertyType.FullName.Contains("System.Collections.Generic.ICollection")))
                    {
                        if (objPropriedade.CanRead)
                        {
                            // A value-type property always boxes to a non-null object. Any
                            // readable int, bool or DateTime property, even one holding its
                            // default value, therefore makes the object count as filled.
                            if (objPropriedade.GetValue(objItem, null) != null)
                            {
                                // The method returns at the first non-null value, and the
                                // remaining properties are not read.
                                return objItem;
                            }
                        }                        
                    }                    
                }
            }
            // Null means the argument was null or every inspected property read as null.
            return null;
        }

        /// <summary>
        /// Verificar se a inscrição estadual é válida
        /// </summary>
        /// <param name="strIE">Inscrição estadual</param>
        /// <param name="strUF">Estado da inscrição estadual</param>
        /// <returns>Valor lógico da verificação</returns>
		public static bool isIE(string strIE, string strUF)
        {
            // type selects the per-state rule in the second switch. It stays -1 for an
            // unrecognised UF, which matches no case and leaves the result false.
            int type = -1;
            // _isValid is the value returned. A case sets it only when the string it rebuilds
            // equals strIE exactly.
            bool _isValid = false;
            string _resultado = "";
            string _valido = "";
            string _numero = "";
            // intFatorB, intControleB and intFator are reused by every case in different roles:
            // weighted sum, weight, digit or check digit. Cases that read them before assigning
            // them depend on these zero starting values.
            int intFatorB = 0;
            int intControleB = 0;
            int intFator = 0;

            // "ISENTO" is accepted for any UF, in any letter case and with surrounding spaces,
            // before any digit checks.
            if (strIE.Trim().ToUpper().Equals("ISENTO")) return true;
            
            //VERIFICA SE O VALOR PASSADO POSSUI CARACTERES INVÁLIDOS
            foreach (char caracter in strIE)
            {
                // Any non-digit, including dots, hyphens, slashes or inner spaces, returns false
                // here. The input must therefore already be stripped of separators, for example by
                // isTextBoxIE.
                if (!char.IsDigit(caracter)) return false;
            }

            //RETIRA OS CARACTERES DA IE PASSADA
            for (int i = 1; i <= strIE.Trim().Length; i++)
            {
                // Only characters found in "1234567890" are copied into _numero. Other Unicode
                // digits that char.IsDigit accepted above are dropped here, so _numero can be
                // shorter than strIE.
                if ("1234567890".IndexOf(strIE.Substring(i - 1, 1), StringComparison.OrdinalIgnoreCase) + 1 > 0)
                    _numero = _numero + strIE.Substring(i - 1, 1);
            }


            // The UF is matched case-insensitively but not trimmed, so " sp" leaves type at -1. PE
            // and PI both map to rule 16, and SP maps to rule 25.
            switch (strUF.ToUpper())
            {
                case "AC":

                    type = 0;
                    break;

                case "AL":

                    type = 1;
                    break;

                case "AM":

                    type = 2;
                    break;

                case "AP":

                    type = 3;
                    break;

                case "BA":

                    type = 4;
                    break;

                case "CE":

                    type = 5;
                    break;

                case "DF":

                    type = 6;
                    break;

                case "ES":

                    type = 7;
                    break;

                case "GO":

                    type = 8;
                    break;

                case "MA":

                    type = 9;
                    break;

                case "MT":

                    type = 10;
                    break;

                case "MS":

                    type = 11;
                    break;

                case "MG":

                    type = 12;
                    break;

                case "PA":

                    type = 13;
                    break;

                case "PB":

                    type = 14;
                    break;

                case "PR":

                    type = 17;
                    break;

                case "PE":

                    type = 16;
                    break;

                case "PI":

                    type = 16;
                    break;

                case "RJ":

                    type = 18;
                    break;

                case "RN":

                    type = 19;
                    break;

                case "RS":

                    type = 22;
                    break;

                case "RO":

                    type = 20;
                    break;

                case "RR":

                    type = 21;
                    break;

                case "SC":

                    type = 23;
                    break;

                case "SP":

                    type = 25;
                    break;

                case "SE":

                    type = 24;
                    break;

                case "TO":

                    type = 26;
                    break;
                default:
                    break;
            }

            // Each case takes a fixed number of leading digits from _numero, rebuilds the number
            // with the check digits it computes, and compares the result with strIE. The rebuilt
            // string has a fixed length, so input with extra digits never matches. Input with too
            // few digits makes Substring throw ArgumentOutOfRangeException, which this method does
            // not catch.
            switch (type)
            {
                case 0:
                    // AC rule: nine digits. The number must start with 01 and its third and fourth
                    // digits must not be 00; otherwise the result stays false.
                    _resultado = _numero.Substring(0, 9);
                    if ((_resultado.Substring(0, 2).Equals("01")) && (!_resultado.Substring(2, 2).Equals("00")))
                    {
                        // The weights are 10 - i for i = 1..8, that is 9 down to 2 from the left.
                        // Most states below use this same sum.
                        for (int i = 1; i <= 8; i++)
                        {
                            intFator = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                            intFator = intFator * (10 - i);
                            intFatorB = intFatorB + intFator;
                        }

                        int ii = intFatorB % 11;

                        // A remainder of 0 or 1 gives check digit 0; any other remainder gives 11
                        // minus the remainder. For example, 01234567 weighted gives
                        // 8+14+18+20+20+18+14 = 112, and 112 % 11 = 2, so the check digit is 9 and
                        // 012345679 is accepted.
                        if (ii < 2)
                        {
                            intControleB = Convert.ToInt32("0");
                        }
                        else
                        {
                            intControleB = Convert.ToInt32(11 - ii);
                        }
                        
                        // The first eight input digits are kept and the ninth is replaced by the
                        // computed digit before the comparison.
                        _resultado = _resultado.Substring(0, 8) + Convert.ToString(intControleB);
                        _valido = _resultado;
                        if (_valido.Equals(strIE))
                        {
                            _isValid = true;
                        }
                    }
                    break;

                case 1:
                    // AL rule: nine digits starting with 24, with weights 9 down to 2.
                    _resultado = _numero.Substring(0, 9);
                    if ((_resultado.Substring(0, 2).Equals("24")))
                    {
                        for (int i = 1; i <= 8; i++)
                        {
                            intFator = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                            intFator = intFator * (10 - i);
                            intFatorB = intFatorB + intFator;
                        }

                        // The weighted sum is multiplied by 10 and then reduced mod 11. For
                        // example, 24000000 gives 2*9 + 4*8 = 50, then 500 % 11 = 5, so 240000005
                        // is accepted.
                        intFatorB = intFatorB * 10;

                        // The loop reduces only while the value is above 11, so a value of exactly
                        // 11 remains. The two tests that follow turn both 10 and 11 into check
                        // digit 0.
                        while (intFatorB > 11)
                        {
                            intFatorB = intFatorB % 11;
                        }

                        if (intFatorB == 10)
                        {
                            intFatorB = 0;
                        }

                        if (intFatorB == 11)
                        {
                            intFatorB = 0;
                        }

                        _resultado = _resultado.Substring(0, 8) + Convert.ToString(intFatorB);
                        _valido = _resultado;
                        if (_valido.Equals(strIE))
                        {
                            _isValid = true;
                        }
                    }
                    break;

                case 2:
                    // AM rule: nine digits with weights 9 down to 2 and no required prefix.
                    _resultado = _numero.Substring(0, 9);
                    for (int i = 1; i <= 8; i++)
                    {
                        intFator = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                        intFator = intFator * (10 - i);
                        intFatorB = intFatorB + intFator;
                    }

                    // A sum under 11 gives (11 - sum) % 10 directly. A sum of 5 gives 6, a sum of
                    // 1 gives 0, and a sum of 0 gives 1.
                    if (intFatorB < 11)
                    {
                        _numero = _resultado.Substring(0, 8) + Convert.ToString((11 - intFatorB) % 10);
                    }
                    else
                    {
                        // The loop stops at 11 itself. That value is not under 2, so it takes the
                        // 11 - intFatorB branch and yields 0, the same digit that remainders 0 and
                        // 1 give.
                        while (intFatorB > 11)
                        {
                            intFatorB = intFatorB % 11;
                        }
               
                        if (intFatorB < 2)
                        {
                            _numero = _resultado.Substring(0, 8) + "0";
                        }
                        else
                        {
                            _numero = _resultado.Substring(0, 8) + Convert.ToString(11 - intFatorB);
                        }

                    }

                    // This case builds its candidate in _numero rather than _resultado before the
                    // comparison.
                    _valido = _numero;
                    if (_valido.Equals(strIE))
                    {
                        _isValid = true;
                    }
                    break;

                case 3:
                    // AP rule: nine digits starting with 03. The value of the first eight digits
                    // selects a starting value added to the weighted sum and the check digit used
                    // when the result comes out as 11.
                    _resultado = _numero.Substring(0, 9);
                    intControleB = 0;
                    intFatorB = 0;

                    if ((_resultado.Substring(0, 2).Equals("03")))
                    {
                        // nAux is the first eight digits read as an integer, so 03017500 gives
                        // 3017500, which falls in the middle range. A value below 3000001 matches
                        // no branch and keeps both settings at 0.
                        int nAux = Convert.ToInt32(_resultado.Substring(0, 8));

                        if (nAux >= 3000001 && nAux <= 3017000)
                        {
                            intFatorB = 5;
                            intControleB = 0;
                        }
                        else if (nAux >= 3017001 && nAux <= 3019022)
                        {
                            intFatorB = 9;
                            intControleB = 1;
                        }
                        else if (nAux >= 3019023)
                        {
                            intFatorB = 0;
                            intControleB = 0;
                        }
                        
                        // The usual 9-down-to-2 weighted sum is added on top of the starting value
                        // chosen above, not to zero.
                        for (int i = 1; i <= 8; i++)
                        {
                            intFator = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                            intFator = intFator * (10 - i);
                            intFatorB = intFatorB + intFator;
                        }

                        // The check digit is 11 minus the remainder. A result of 10 becomes 0, and
                        // a result of 11 becomes the range-specific digit in intControleB. For
                        // example, 03000001 gives 5 + 24 + 2 = 31, and 31 % 11 = 9, so the digit
                        // is 2 and 030000012 is accepted.
                        int ii = intFatorB % 11;
                        intFator = 11 - ii;

                        if (intFator == 10)
                        {
                            intFator = 0;
                        }
                        else if (intFator == 11)
                        {
                            intFator = intControleB;
                        }

                        _resultado = _resultado.Substring(0, 8) + Convert.ToString(intFator);
                        _valido = _resultado;
                        if (_valido.Equals(strIE))
                        {
                            _isValid = true;
                        }
                    }
                    break;

                case 4:
                    // BA rule: eight digits whose last two are check digits, computed in reverse
                    // order. The eighth digit comes from the first six digits. The seventh comes
                    // from the first six digits followed by the eighth.
                    _resultado = _numero.Substring(0, 8);

                    // A first digit of 1, 2, 3 or 4 selects modulus 10. Any other first digit,
                    // including 0, selects the modulus 11 branch below.
                    if (("*1234*").IndexOf(_resultado.Substring(0, 1), StringComparison.OrdinalIgnoreCase) + 1 > 0)
                    {
                        // Weights 7 down to 2 on the first six digits produce the digit that ends
                        // up in position eight.
                        for (int i = 1; i <= 6; i++)
                        {
                            intFator = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                            intFator = intFator * (8 - i);
                            intFatorB = intFatorB + intFator;
                        }

                        int ii = (intFatorB % 10);

                        // With modulus 10, a remainder of 0 gives 0; any other remainder gives 10
                        // minus the remainder. For 123456, the sum is 7+12+15+16+15+12 = 77, and
                        // 77 % 10 = 7, so the digit is 3.
                        if (ii == 0)
                        {
                            intControleB = Convert.ToInt32("0");
                        }
                        else
                        {   
                            intControleB = Convert.ToInt32(10 - ii);
                        }

                        // The first computed digit is appended as a seventh character so that the
                        // second pass can weight it together with the first six digits.
                        _numero = _resultado.Substring(0, 6) + Convert.ToString(intControleB);
                        intFatorB = 0;

                        // Weights 8 down to 2 over these seven characters give the digit for
                        // position seven. Continuing the example, 1234563 sums to 104, and 104 %
                        // 10 = 4, so the digit is 6 and 12345663 is accepted.
                        for (int i = 1; i <= 7; i++)
                        {
                            intFator = Convert.ToInt32(_numero.Substring(i - 1, 1));
                            intFator = intFator * (9 - i);
                            intFatorB = intFatorB + intFator;
                        }

                        ii = intFatorB % 10;
                        
                        if (ii == 0)
                        {
                            intFator = Convert.ToInt32("0");
                        }
                        else
                        {
                            intFator = Convert.ToInt32(10 - ii);
                        }
                    }
                    else
                    {
                        // The modulus 11 branch makes the same two passes. Here a remainder of 0
                        // or 1 gives 0, and any other remainder gives 11 minus it.
                        for (int i = 1; i <= 6; i++)
                        {
                            intFator = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                            intFator = intFator * (8 - i);
                            intFatorB = intFatorB + intFator;
                        }

                        int ii = (intFatorB % 11);

                        if (ii < 2)
                        {
                            intControleB = Convert.ToInt32("0");
                        }
                        else
                        {
                            intControleB = Convert.ToInt32(11 - ii);
                        }

                        _numero = _resultado.Substring(0, 6) + Convert.ToString(intControleB);
                        intFatorB = 0;

                        for (int i = 1; i <= 7; i++)
                        {
                            intFator = Convert.ToInt32(_numero.Substring(i - 1, 1));
                            intFator = intFator * (9 - i);
                            intFatorB = intFatorB + intFator;
                        }

                        ii = intFatorB % 11;
          
                        if (ii < 2)
                        {
                            intFator = Convert.ToInt32("0");
                        }
                        else
                        {
                            intFator = Convert.ToInt32(11 - ii);
                        }

                    }

                    // The second computed digit goes in position seven and the first in position
                    // eight, in that order.
                    _numero = _resultado.Substring(0, 6) + Convert.ToString(intFator) + Convert.ToString(intControleB);
                    _valido = _numero;

                    if (_valido.Equals(strIE))
                    {
                        _isValid = true;
                    }
                    break;

                case 5:	

                    // CE rule: nine digits with weights 9 down to 2. The check digit is 11 minus
                    // the remainder, and 10 or 11 becomes 0.
                    _resultado = _numero.Substring(0, 9);

                    for (int i = 1; i <= 8; i++)
                    {
                        intFator = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                        intFator = intFator * (10 - i);
                        intFatorB = intFatorB + intFator;
                    }

                    int iii = intFatorB % 11;
                    intControleB = 11 - iii;

                    if (intControleB > 9)
                    {
                        intControleB = 0;
                    }

                    _numero = _resultado.Substring(0, 8) + Convert.ToString(intControleB);
                    _valido = _numero;

                    if (_valido.Equals(strIE))
                    {
                        _isValid = true;
                    }
                    break;

                case 6:	

                    // DF rule: thirteen digits starting with 07, with two check digits at the end.
                    _resultado = _numero.Substring(0, 13);

                    if ((_resultado.Substring(0, 2).Equals("07"))) 
                    {
                        int intCont = 2;

                        // The weights run 2 up to 9 starting from the eleventh digit and moving
                        // left, then wrap back to 2 after 9. A remainder of 0 or 1 gives 0; any
                        // other remainder gives 11 minus it.
                        for (int i = 11; i >= 1; i--)
                        {
                            intFator = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                            intFator = intFator * intCont;
                            intFatorB = intFatorB + intFator;
                            intCont++;

                            if (intCont > 9)
                            {
                                intCont = 2;
                            }

                        }              

                        iii = intFatorB % 11;
  
                        if (iii < 2)
                        {
                            intControleB = Convert.ToInt32("0");
                        }
                        else
                        {
                            intControleB = Convert.ToInt32(11 - iii);
                        }

                        // The first check digit is appended, and the same weighting runs again
                        // over those twelve characters to produce the second check digit.
                        _numero = _resultado.Substring(0, 11) + Convert.ToString(intControleB);
                        intFatorB = 0;
                        intCont = 2;

                        for (int i = 12; i >= 1; i--)
                        {
                            intFator = Convert.ToInt32(_numero.Substring(i - 1, 1));
                            intFator = intFator * intCont;
                            intFatorB = intFatorB + intFator;
                            intCont++;

                            if (intCont > 9)
                            {
                                intCont = 2;
                            }
                        }

                        iii = intFatorB % 11;

                        if (iii < 2)
                        {
                            intControleB = Convert.ToInt32("0");
                        }
                        else
                        {
                            intControleB = Convert.ToInt32(11 - iii);
                        }

                        // The second check digit completes the thirteen characters that are
                        // compared with the input.
                        _numero = _numero.Substring(0, 12) + Convert.ToString(intControleB);
                        _valido = _numero;

                        if (_valido.Equals(strIE))
                        {
                            _isValid = true;
                        }
                    }

                    break;

                case 7:

                    // ES rule: nine digits with weights 9 down to 2 and no required prefix. A
                    // remainder of 0 or 1 gives 0; any other remainder gives 11 minus it.
                    _resultado = _numero.Substring(0, 9);	
                    for (int i = 1; i <= 8; i++)
                    {
                        intFator = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                        intFator = intFator * (10 - i);
                        intFatorB = intFatorB + intFator;
                    }

                    iii = intFatorB % 11;

                    if (iii < 2)
                    {
                        intControleB = Convert.ToInt32("0");
                    }
                    else
                    {
                        intControleB = Convert.ToInt32(11 - iii);
                    }

                    _numero = _resultado.Substring(0, 8) + Convert.ToString(intControleB);
                    _valido = _numero;
                    
                    if (_valido.Equals(strIE))
                    {
                        _isValid = true;
                    }

                    break;

                case 8:

                    // GO rule: nine digits whose first two are 10, 11 or 15. No other pair of
                    // digits occurs inside "10,11,15".
                    _resultado = _numero.Substring(0, 9);

                    if (("10,11,15").IndexOf(_resultado.Substring(0, 2), StringComparison.OrdinalIgnoreCase) + 1 > 0)
                    {
                        for (int i = 1; i <= 8; i++)
                        {
                            intFator = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                            intFator = intFator * (10 - i);
                            intFatorB = intFatorB + intFator;
                        }

                        int ii = intFatorB % 11;

                        // A remainder of 0 gives 0. A remainder of 1 gives 1 only when the first
                        // eight digits lie between 10103105 and 10119997, and 0 otherwise. Any
                        // other remainder gives 11 minus it.
                        if (ii == 0)
                        {
                            intControleB = Convert.ToInt32("0");
                        }
                        else if (ii == 1)
                        {
                            int nAux = Convert.ToInt32(_resultado.Substring(0, 8));

                            if ((nAux >= 10103105) && (nAux <= 10119997))
                            {
                                intControleB = Convert.ToInt32("1");
                            }
                            else
                            {
                                intControleB = Convert.ToInt32("0");
                            }

                        }
                        else
                        {
                            intControleB = Convert.ToInt32(11 - ii);
                        }

                        _numero = _resultado.Substring(0, 8) + Convert.ToString(intControleB);
                        _valido = _numero;

                        if (_valido.Equals(strIE))
                        {
                            _isValid = true;
                        }
                    }
                    break;

                case 9:

                    // MA rule: nine digits starting with 12, with weights 9 down to 2. A remainder
                    // of 0 or 1 gives 0.
                    _resultado = _numero.Substring(0, 9);

                    if ((_resultado.Substring(0, 2).Equals("12")))
                    {
                        for (int i = 1; i <= 8; i++)
                        {
                            intFator = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                            intFator = intFator * (10 - i);
                            intFatorB = intFatorB + intFator;
                        }

                        int ii = intFatorB % 11;

                        if (ii < 2)
                        {
                            intControleB = Convert.ToInt32("0");
                        }
                        else
                        {
                            intControleB = Convert.ToInt32(11 - ii);
                        }

                        _numero = _resultado.Substring(0, 8) + Convert.ToString(intControleB);
                        _valido = _numero;

                        if (_valido.Equals(strIE))
                        {
                            _isValid = true;
                        }
                    }

                    break;

                case 10:

                    // MT rule: eleven digits, with the eleventh as the check digit. The first ten
                    // digits are weighted 2 up to 9 from the right, wrapping after 9. In this case
                    // intFator is the weight and intControleB the running sum.
                    _resultado = _numero.Substring(0, 10);
           
                    intFator = 2;
              
                    for (int i = 10; i >= 1; i--)
                    {
                        intFatorB = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                        intFatorB = intFatorB * intFator;
                        intControleB = intControleB + intFatorB;

                        if (intFator == 9)
                        {
                            intFator = 2;
                        }
                        else
                        {
                            intFator = intFator + 1;
                        }             
                    }
                    
                    intFatorB = intControleB % 11;

                    // A remainder of 0 or 1 gives 0; any other remainder gives 11 minus it. The
                    // digit is appended after the first ten digits.
                    if (intFatorB < 2)
                    {
                        intControleB = Convert.ToInt32("0");
                    }
                    else
                    {
                        intControleB = Convert.ToInt32(11 - intFatorB);
                    }

                    _numero = _resultado.Substring(0, 10) + Convert.ToString(intControleB);
                    _valido = _numero;

                    if (_valido.Equals(strIE))
                    {
                        _isValid = true;
                    }

                    break;

                case 11:
                    // MS rule: nine digits starting with 28, with weights 9 down to 2. A remainder
                    // of 0 or 1 gives 0.
                    _resultado = _numero.Substring(0, 9);

                    if ((_resultado.Substring(0, 2).Equals("28")))
                    {
                        for (int i = 1; i <= 8; i++)
                        {
                            intFator = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                            intFator = intFator * (10 - i);
                            intFatorB = intFatorB + intFator;
                        }
                        int ii = intFatorB % 11;

                        if (ii < 2)
                        {
                            intControleB = Convert.ToInt32("0");
                        }
                        else
                        {
                            intControleB = Convert.ToInt32(11 - ii);
                        }

                        _numero = _resultado.Substring(0, 8) + Convert.ToString(intControleB);
                        _valido = _numero;

                        if (_valido.Equals(strIE))
                        {
                            _isValid = true;
                        }
                    }
                    break;

                case 12: 

                    // MG rule: thirteen digits with two check digits at the end.
                    _resultado = _numero.Substring(0, 13);

                    // A 0 is inserted after the first three digits, and input digits 4 to 11
                    // follow it, making the twelve characters used for the first check digit. The
                    // last two input digits are left out of this step.
                    _numero = _resultado.Substring(0, 3) + "0" + _resultado.Substring(3, 8);
                    intFator = 2;

                    // The toggle runs before each multiplication and starts from 2, so the weights
                    // from the left are 1, 2, 1, 2 and so on.
                    for (int i = 1; i <= 12; i++)
                    {
                        intFatorB = Convert.ToInt32(_numero.Substring(i - 1, 1));

                        if (intFator == 2){
                            intFator = 1;
                        }
                        else{
                            intFator = 2;
                        }

                        intFatorB = intFatorB * intFator;

                        // A two-digit product is replaced by the sum of its digits, so 16 becomes
                        // 1 + 6 = 7 and the largest possible product, 18, becomes 9.
                        if (intFatorB > 9)
                        {
                            int tamanho = Convert.ToString(intFatorB).Length;
                            intFatorB = Convert.ToInt32(Convert.ToString(intFatorB).Substring(tamanho - 1)) + Convert.ToInt32(Convert.ToString(intFatorB).Substring(0, tamanho - 1));
                        }

                        intControleB = intControleB + intFatorB;
                    }

                    intFatorB = intControleB;
                    // The loop counts up from the sum to the next multiple of 10. For example, a
                    // sum of 47 stops at 50, and a sum already ending in 0 does not move.
                    while (Convert.ToInt32(intFatorB.ToString().Substring(intFatorB.ToString().Length - 1)) != 0)
                    {
                        intFatorB = intFatorB + 1;
                    }

                    intFator = Convert.ToInt32(Convert.ToString(intFatorB - intControleB).Length - 1);
                    // The difference, 3 in the example above, is at most 9, so its last character
                    // is the digit itself. That digit is appended after the first eleven input
                    // digits, forming twelve characters for the second pass.
                    _numero = _resultado.Substring(0, 11) + Convert.ToString(Convert.ToInt32(Convert.ToString(intFatorB - intControleB).Substring(intFator, 1)));
                    intControleB = 0;
                    intFatorB = 2;

                    // The second check digit uses weights 2 up to 11 from the right over twelve
                    // characters, wrapping to 2 after 11. A remainder of 0 or 1 gives 0; any other
                    // remainder gives 11 minus it.
                    for (int i = 12; i >= 1; i--)
                    {
                        intFator = Convert.ToInt32(_numero.Substring(i - 1, 1));
                        intControleB = intControleB + (intFator * intFatorB);
                        intFatorB = intFatorB + 1;

                        if (intFatorB > 11)
                        {
                            intFatorB = 2;
                        }
                    }

                    intControleB = intControleB % 11;

                    if (intControleB < 2)
                    {
                        intFator = 0;
                    }
                    else
                    {
                        intFator = 11 - intControleB;
                    }

                    _numero = _numero + Convert.ToString(intFator);
                    _valido = _numero;

                    if (_valido.Equals(strIE))
                    {
                        _isValid = true;
                    }

                    break;

                case 13:

                    // PA rule: nine digits starting with 15, with weights 9 down to 2. A remainder
                    // of 0 or 1 gives 0.
                    _resultado = _numero.Substring(0, 9);

                    if ((_resultado.Substring(0, 2).Equals("15")))
                    {
                        for (int i = 1; i <= 8; i++)
                        {
                            intFator = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                            intFator = intFator * (10 - i);
                            intFatorB = intFatorB + intFator;
                        }

                        int ii = intFatorB % 11;

                        if (ii < 2)
                        {
                            intControleB = Convert.ToInt32("0");
                        }
                        else
                        {
                            intControleB = Convert.ToInt32(11 - ii);
                        }

                        _numero = _resultado.Substring(0, 8) + Convert.ToString(intControleB);
                        _valido = _numero;

                        if (_valido.Equals(strIE))
                        {
                            _isValid = true;
                        }

                    }

                    break;

                case 14:

                     // PB rule: nine digits with weights 9 down to 2. The check digit is 11 minus
                     // the remainder, and 10 or 11 becomes 0.
                     _resultado = _numero.Substring(0, 9);

                    for (int i = 1; i <= 8; i++)
                    {
                        intFator = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                        intFator = intFator * (10 - i);
                        intFatorB = intFatorB + intFator;
                    }

                    int jjj = intFatorB % 11;
                    intControleB = 11 - jjj;

                    if (intControleB > 9)
                    {
                        intControleB = 0;
                    }

                    _numero = _resultado.Substring(0, 8) + Convert.ToString(intControleB);
                    _valido = _numero;

                    if (_valido.Equals(strIE))
                    {
                        _isValid = true;
                    }

                    break;

                case 15:
       
                    // Fourteen digits are read, and only the fourteenth is recomputed and
                    // compared.
                    _resultado = _numero.Substring(0, 14);

                    intFator = 2;

                    // PE (former 14-digit layout): the first 13 digits are weighted 2..9 from the right, cycling. A digit
                    // of 10 or 11 is reduced by 10, so 11 - 0 gives 1 and 11 - 1 gives 0.
                    for (int i = 13; i >= 1; i--)
                    {
                        intFatorB = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                        intFatorB = intFatorB * intFator;
                        intControleB = intControleB + intFatorB;
                        intFator = intFator + 1;

                        if (intFator > 9)
                        {
                            intFator = 2;
                        }               
                    }

                    intFatorB = intControleB % 11;
                    intControleB = 11 - intFatorB;

                    if (intControleB > 9)
                    {
                        intControleB = intControleB - 10;
                    }

                    _numero = _resultado.Substring(0, 13) + Convert.ToString(intControleB);
                    _valido = _numero;

                    if (_valido.Equals(strIE))
                    {
                        _isValid = true;
                    }
                    break;

                case 16:
                    // Rule 16, used for both PE and PI: nine digits with weights 9 down to 2. A
                    // remainder of 0 or 1 gives 0; any other remainder gives 11 minus it.
                    _resultado = _numero.Substring(0, 9);

                    for (int i = 1; i <= 8; i++)
                    {
                        intFator = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                        intFator = intFator * (10 - i);
                        intFatorB = intFatorB + intFator;
                    }

                    int kkk = intFatorB % 11;

                    if (kkk < 2)
                    {
                        intControleB = Convert.ToInt32("0");
                    }
                    else
                    {
                        intControleB = Convert.ToInt32(11 - kkk);
                    }

                    _numero = _resultado.Substring(0, 8) + Convert.ToString(intControleB);
                    _valido = _numero;

                    if (_valido.Equals(strIE))
                    {
                        _isValid = true;
                    }
                    break;

                case 17:

                    // PR rule: ten digits with two check digits. Both passes weight digits 2 up to
                    // 7 from the right and wrap back to 2 after 7.
                    _resultado = _numero.Substring(0, 10);
                    
                    intFator = 2;

                    //Calculo do primeiro digito
                    for (int i = 8; i >= 1; i--)
                    {
                        intFatorB = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                        intFatorB = intFatorB * intFator;
                        intControleB = intControleB + intFatorB;

                        if (intFator == 7)
                        {
                            intFator = 2;
                        }
                        else
                        {
                            intFator = intFator + 1;
                        }

                    }

                    intFatorB = intControleB % 11;
                    
                    // A remainder of 0 or 1 gives 0; any other remainder gives 11 minus it. The
                    // same mapping is used for the second digit.
                    if (intFatorB < 2)
                    {
                        intControleB = Convert.ToInt32("0");
                    }
                    else
                    {
                        intControleB = Convert.ToInt32(11 - intFatorB);
                    }

                    // The first check digit becomes the ninth character, so the second pass can
                    // weight nine characters.
                    _numero = _resultado.Substring(0, 8) + Convert.ToString(intControleB);

                    //Calculo do segundo digito
                    intFator = 2;
                    intControleB = 0;
                    intFatorB = 0;


                    for (int i = 9; i >= 1; i--)
                    {
                        intFatorB = Convert.ToInt32(_numero.Substring(i - 1, 1));
                        intFatorB = intFatorB * intFator;
                        intControleB = intControleB + intFatorB;

                        if (intFator == 7)
                        {
                            intFator = 2;
                        }
                        else
                        {
                            intFator = intFator + 1;
                        }
                    }

                    intFatorB = intControleB % 11;

                    if (intFatorB < 2)
                    {
                        intControleB = Convert.ToInt32("0");
                    }
                    else
                    {
                        intControleB = Convert.ToInt32(11 - intFatorB);
                    }

                    _numero = _numero.Substring(0, 9) + Convert.ToString(intControleB);
                    _valido = _numero;

                    if (_valido.Equals(strIE))
                    {
                        _isValid = true;
                    }
                    break;

                case 18:

                    // RJ rule: eight digits. The first seven are weighted 2 up to 7 from the right
                    // and wrap after 7, so the weights read 2,7,6,5,4,3,2 from the left.
                    _resultado = _numero.Substring(0, 8);
                    intFator = 2;
                   
                    for (int i = 7; i >= 1; i--)
                    {
                        intFatorB = Convert.ToInt32(_resultado.Substring(i - 1, 1));

                        intFatorB = intFatorB * intFator;
                        intControleB = intControleB + intFatorB;
                        if (intFator == 7)
                        {
                            intFator = 2;
                        }
                        else
                        {
                            intFator = intFator + 1;
                        }      
                    }

                    intFatorB = intControleB % 11;

                    // A remainder of 0 or 1 gives 0; any other remainder gives 11 minus it. The
                    // digit follows the first seven input digits.
                    if (intFatorB < 2)
                    {
                        intControleB = Convert.ToInt32("0");
                    }
                    else
                    {
                        intControleB = Convert.ToInt32(11 - intFatorB);
                    }

                    _numero = _resultado.Substring(0, 7) + Convert.ToString(intControleB);
                    _valido = _numero;

                    if (_valido.Equals(strIE))
                    {
                        _isValid = true;
                    }
                    break;

                case 19:

                    // RN rule: nine digits starting with 20.
                    _resultado = _numero.Substring(0, 9);
                   
                    if ((_resultado.Substring(0, 2).Equals("20")))
                    {
                        for (int i = 1; i <= 8; i++)
                        {
                            intFator = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                            intFator = intFator * (10 - i);
                            intFatorB = intFatorB + intFator;
                        }

                        // The 9-down-to-2 weighted sum is multiplied by 10 and taken mod 11, and a
                        // result of 10 becomes 0. For example, 20000000 gives 18, then 180 % 11 =
                        // 4, so 200000004 is accepted.
                        intFatorB = intFatorB * 10;
                        intControleB = intFatorB % 11;

                        if (intControleB > 9)
                        {
                            intControleB = Convert.ToInt32("0");
                        }

                        _numero = _resultado.Substring(0, 8) + Convert.ToString(intControleB); ;
                        _valido = _numero;

                        if (_valido.Equals(strIE))
                        {
                            _isValid = true;
                        }
                    }

                    break;

                case 20:

                    // RO rule: nine digits, with the ninth as the check digit.
                    _resultado = _numero.Substring(0, 9);
                    // RO: only digits 4 to 8 are weighted, 6 down to 2. The first three digits are
                    // not part of the sum.
                    _numero = _resultado.Substring(3, 5); 


                    for (int i = 1; i <= 5; i++)
                    {
                        intFatorB = Convert.ToInt32(_numero.Substring(i - 1, 1));
                        intFatorB = intFatorB * (7 - i);
                        intControleB = intControleB + intFatorB;
                    }

                    // The check digit is 11 minus the remainder. Results of 10 and 11 become 0 and
                    // 1 by subtracting 10.
                    intFatorB = intControleB % 11;
                    intControleB = 11 - intFatorB;

                    if (intControleB > 9)
                    {
                        intControleB = intControleB - 10;
                    }

                    // After the subtraction above the value is 0 to 9, so taking the last
                    // character of its text keeps it unchanged.
                    intFatorB = Convert.ToInt32(Convert.ToString(intControleB).Length - 1);
                    intControleB = Convert.ToInt32(Convert.ToString(intControleB).Substring(intFatorB, 1));

                    _numero = _resultado.Substring(0, 8) + Convert.ToString(intControleB);
                    _valido = _numero;

                    if (_valido.Equals(strIE))
                    {
                        _isValid = true;
                    }
                    break;

                case 21:

                    // RR rule: nine digits starting with 24.
                    _resultado = _numero.Substring(0, 9);

                    if ((_resultado.Substring(0, 2).Equals("24")))
                    {
                        // The weights rise from 1 to 8 from the left. For example, 24000000 gives
                        // 2*1 + 4*2 = 10, and 10 % 9 = 1, so 240000001 is accepted.
                        for (int i = 1; i <= 8; i++)
                        {
                            intFator = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                            intFator = intFator * i;
                            intFatorB = intFatorB + intFator;
                        }

                        // RR: weights 1..8 and modulus 9, so the check digit is the
                        // remainder itself, 0–8.
                        int ii = intFatorB % 9;
           
                        intControleB = Convert.ToInt32(ii.ToString().Length - 1);
                        intControleB = Convert.ToInt32(Convert.ToString(ii).Substring(intControleB, 1));

                        _numero = _resultado.Substring(0, 8) + Convert.ToString(intControleB);
                        _valido = _numero;
                        
                        if (_valido.Equals(strIE))
                        {
                            _isValid = true;
                        }

                    }

                    break;

                case 22:

                    // Ten digits are read. The first nine feed the sum and the tenth is the check
                    // digit. number holds the first three digits.
                    _resultado = _numero.Substring(0, 10);
                    int number = Convert.ToInt32(_resultado.Substring(0, 3));

                     // RS: the first three digits must form a number from 1 to 467. Otherwise the
                     // result stays false.
                     if (number > 0 && number < 468) 
                            {
                                intFator = 2;

                                // Nine digits, positions 9 down to 1, weighted 2..9 from the
                                // right, cycling back to 2 after 9.
                                for (int i = 9; i >= 1; i--)
                                {
                                    intFatorB = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                                    intFatorB = intFatorB * intFator;
                                    intControleB = intControleB + intFatorB;

                                    if (intFator == 9)
                                    {
                                        intFator = 2;
                                    }
                                    else
                                    {
                                        intFator = intFator + 1;
                                    }
                                }

                                // The check digit is 11 minus the remainder, and 10 or 11 becomes
                                // 0. For example, a remainder of 4 gives 7.
                                intFatorB = Convert.ToInt32(intControleB % 11);
                                intControleB = 11 - intFatorB;

                                if (intControleB > 9)
                                {
                                    intControleB = 0;
                                }

                                intFatorB = Convert.ToInt32(intControleB.ToString().Length - 1);
                                intControleB = Convert.ToInt32(Convert.ToString(intControleB).Substring(intFatorB, 1));

                                _numero = _resultado.Substring(0, 9) + Convert.ToString(intControleB);
                                _valido = _numero;

                                if (_valido.Equals(strIE))
                                {
                                    _isValid = true;
                                }

                            }

                    break;
                
                case 23:

                     // SC rule: nine digits with weights 9 down to 2. A remainder of 0 or 1 gives
                     // 0; any other remainder gives 11 minus it.
                     _resultado = _numero.Substring(0, 9);

                    for (int i = 1; i <= 8; i++)
                    {
                        intFator = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                        intFator = intFator * (10 - i);
                        intFatorB = intFatorB + intFator;
                    }

                    int lll = intFatorB % 11;

                    if (lll < 2)
                    {
                        intControleB = Convert.ToInt32("0");
                    }
                    else
                    {
                        intControleB = Convert.ToInt32(11 - lll);
                    }

                    _numero = _resultado.Substring(0, 8) + Convert.ToString(intControleB);
                    _valido = _numero;

                    if (_valido.Equals(strIE))
                    {
                        _isValid = true;
                    }

                    break;

                case 24:

                    // SE rule: nine digits with weights 9 down to 2 and no required prefix.
                    _resultado = _numero.Substring(0, 9);

                    for (int i = 1; i <= 8; i++)
                    {
                        intFator = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                        intFator = intFator * (10 - i);
                        intFatorB = intFatorB + intFator;
                    }

                    // SE: the same rule applies. A remainder of 0 or 1 yields 11 or 10, both
                    // mapped to 0.
                    intFatorB  = intFatorB % 11;
                    intControleB = 11 - intFatorB;

                    if (intControleB > 9)
                    {
                        intControleB = 0;
                    }

                    _numero = _resultado.Substring(0, 8) + Convert.ToString(intControleB);
                    _valido = _numero;

                    if (_valido.Equals(strIE))
                    {
                        _isValid = true;
                    }

                    break;

                case 25:

                    // Reached for UF "SP". A leading "P" (rural producer) in the raw input selects the
                    // layout: 13 digits with one check digit in position 9 followed by three more
                    // digits, or 12 digits with a check digit in position 9 and a second one at
                    // the end.
                    if (("P").IndexOf(strIE.Substring(0, 1), StringComparison.OrdinalIgnoreCase) + 1 > 0)
                    {
                        // Rural branch: the first eight digits get weights 1,3,4,5,6,7,8,10,
                        // because the increment skips 2 and 9.
                        _resultado = _numero.Substring(0, 13);
                        intFator = 1;

                        for (int i = 1; i <= 8; i++)
                        {
                            intFatorB = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                            intFatorB = intFatorB * intFator;
                            intControleB = intControleB + intFatorB;
                            intFator = intFator + 1;

                            if (intFator == 2)
                            {
                                intFator = 3;
                            }

                            if (intFator == 9)
                            {
                                intFator = 10;
                            }
                        }

                        // The check digit is the last character of the remainder mod 11, so a
                        // remainder of 10 gives 0. The rebuilt string keeps digits 1–8, puts the
                        // check digit in place of the ninth digit, drops the tenth digit and
                        // appends digits 11–13, giving twelve characters.
                        intFatorB = intControleB % 11;
                        intControleB = Convert.ToInt32(intFatorB.ToString().Length - 1);
                        intControleB = Convert.ToInt32(intFatorB.ToString().Substring(intControleB, 1));
                        _numero = _resultado.Substring(0, 8) + Convert.ToString(intControleB) + _resultado.Substring(10, 3);
                    }
                    else
                    {
                        // Standard branch: twelve digits. The first check digit, in position nine,
                        // uses the same skipping weights. For example, 11000000 gives 1*1 + 1*3 =
                        // 4, so position nine must be 4.
                        _resultado = _numero.Substring(0, 12);
                        intFator = 1;

                        for (int i = 1; i <= 8; i++)
                        {
                            intFatorB = Convert.ToInt32(_resultado.Substring(i - 1, 1));
                            intFatorB = intFatorB * intFator;
                            intControleB = intControleB + intFatorB;
                            intFator = intFator + 1;

                            if (intFator == 2)
                            {
                                intFator = 3;
                            }

                            if (intFator == 9)
                            {
                                intFator = 10;
                            }
                        }

                        intFatorB = intControleB % 11;
                        intControleB = Convert.ToInt32(intFatorB.ToString().Length - 1);
                        intControleB = Convert.ToInt32(intFatorB.ToString().Substring(intControleB, 1));
                        // Digits 10 and 11 follow the first check digit. The second check digit
                        // weights these eleven characters 2 up to 10 from the right, wrapping
                        // after 10, and again keeps the last character of the remainder.
                        _numero = _resultado.Substring(0, 8) + Convert.ToString(intControleB) + _resultado.Substring(9, 2);
                        intFatorB = 0;
                        intControleB = 0;
                        intFator = 2;

                        for (int i = 11; i >= 1; i--)
                        {
                            intFatorB = Convert.ToInt32(_numero.Substring(i - 1, 1));
                            intFatorB = intFatorB * intFator;
                            intControleB = intControleB + intFatorB;
                            intFator = intFator + 1;

                            if (intFator == 11)
                            {
                                intFator = 2;
                            }

                        }

                        intFatorB = intControleB % 11;
                        intControleB = Convert.ToInt32(intFatorB.ToString().Length - 1);
                        intControleB = Convert.ToInt32(intFatorB.ToString().Substring(intControleB, 1));
                        _numero = _numero + Convert.ToString(intControleB);
                    }

                    _valido = _numero;

                    if (_valido.Equals(strIE))
                    {
                        _isValid = true;
                    }

                    break;

                case 26:

                    // TO rule: eleven digits, with the check digit last.
                    _resultado = _numero.Substring(0, 11);
                    // TO: positions 3–4 must be 01, 02, 03 or 99. They are dropped before weighting, so the
                    // sum covers digits 1–2 and 5–10 with weights 9..2.
                    if (("01 02 03 99".Contains(_resultado.Substring(2, 2))))
                    {
                        _numero = _resultado.Substring(0, 2) + _resultado.Substring(4, 6);

                        intFator = 1;

                        for (int i = 1; i <= 8; i++)
                        {
                            intFatorB = Convert.ToInt32(_numero.Substring(i - 1, 1));
                            intFatorB = intFatorB * (10 - intFator);
                            intControleB = intControleB + intFatorB;
                            intFator = intFator + 1;
                           
                        }

                        intFatorB = intControleB % 11;

                        // A remainder of 0 or 1 gives 0; any other remainder gives 11 minus it.
                        // The digit is appended after the first ten input digits, which still
                        // include positions 3–4.
                        if (intFatorB < 2)
                        {
                            intControleB = Convert.ToInt32("0");
                        }
                        else
                        {
                            intControleB = Convert.ToInt32(11 - intFatorB);
                        }

                        _numero = _resultado.Substring(0, 10) + Convert.ToString(intControleB);
                        _valido = _numero;

                        if (_valido.Equals(strIE))
                        {
                            _isValid = true;
                        }
                    }

                    break;
			}
		
			// False for an unrecognised UF, a failed prefix or range test, or any mismatch between
			// the rebuilt string and the input.
			return _isValid;
		}

        /// <summary>
        /// Método para verificar se uma string pode ser convertida para um DateTime
        /// </summary>
        /// <param name="strData">data a ser verificada</param>
        /// <returns>Verdadeiro caso tenha conseguido converter a string para DateTime e Falso caso contrário.</returns>
        public static bool isDateTime(string strData)
        {
            try
            {
                // Convert.ToDateTime parses with the current culture, so whether day-first text is
                // accepted depends on the thread's culture settings. A null string converts to
                // DateTime.MinValue without throwing, so it returns true.
                DateTime data = Convert.ToDateTime(strData);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Método para verificar se a data passada está de acordo com o data minima passada
        /// </summary>
        /// <param name="strData">data a ser verificada</param>
        /// <param name="strDataMinima">data mínima aceita</param>
        /// <returns>Verdadeiro se a data estiver de acordo com a data mínima e Falso caso contrário</returns>
        public static bool isDateTime(string strData, string strDataMinima)
        {
            // Both strings go through isNullOuVazio before any conversion, and the method returns
            // false if either one matches.
            if (strData.isNullOuVazio() || strDataMinima.isNullOuVazio())
                return false;

            // Only a CompareTo result of exactly -1 rejects the date. A result of 0 or any
            // positive value passes.
            if (strData.toData().dataTotalMinuto().CompareTo(strDataMinima.toData().dataTotalMinuto()) == -1)
                return false;

            return true;
        }

        /// <summary>
        /// Valida numero inteiro positivo
        /// </summary>
        /// <param name="strValor">valor a ser verificado</param>
        /// <returns>Retorna true se válido</returns>
        public static bool isInteiroPositivo(string strValor)
        {
            // The pattern accepts one to nine ASCII digits, so the value fits in an int. "0" and
            // "007" pass; a sign, a space or a tenth digit fails. The $ anchor also matches before
            // a single trailing newline. A null argument makes IsMatch throw
            // ArgumentNullException.
            Regex reg = new Regex("^[0-9]{1,9}$");
            return reg.IsMatch(strValor) ? true : false;
        }

        /// <summary>
        /// Validar se o valor informado contém algum número
        /// </summary>
        /// <param name="strValor">valor a ser verificado</param>
        /// <returns>Retorna true caso contenha algum número</returns>
        public static bool isNumero(string strValor)
        {
            // Char.IsNumber accepts any Unicode numeric character, including superscripts and
            // fractions as well as 0–9. "abc1" returns true, and an empty string returns false.
            if(strValor.Where(w => Char.IsNumber(w)).Count() > 0)
                return true;
            
            return false;
        }

        /// <summary>
        /// Metodo para validar e-mail
        /// </summary>
        /// <param name="Email">e-mail a ser verificado</param>
        /// <returns>Retorna true se o e-mail for válido</returns>
        public static bool isEmail(string Email)
        {
            if (Email != null)
            {
                // The local part allows letters, digits, underscores, hyphens and dots. The domain
                // is either a bracketed dotted-number prefix or one or more dot-terminated labels.
                // It must end in 2–4 letters or 1–3 digits, optionally followed by a closing
                // bracket, so a six-letter ending fails.
                Regex reg = new Regex(@"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" + @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" + @".)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
                return reg.IsMatch(Email);
            }
            return false;
        }

        /// <summary>
        /// Valida codigo de barras EAN/GTIN
        /// </summary>
        /// <param name="code">código de barras</param>
        /// <returns>Retorna true se o dígito verificador for válido</returns>
        public static bool isEanGtin(string code)
        {
            // Any non-digit makes the stripped copy differ from the original, which returns false.
            // A null code throws.
            if (!code.Equals(Regex.Replace(code, "[^0-9]", "")))
            {
                return false;
            }
            // Lengths 8, 12 and 13 are left-padded with zeros to fourteen digits. Leading zeros
            // add nothing to the sum and the last digit stays last, so padding does not change the
            // check digit. Any other length returns false.
            switch (code.Length)
            {
                case 8:
                    code = "000000" + code;
                    break;
                case 12:
                    code = "00" + code;
                    break;
                case 13:
                    code = "0" + code;
                    break;
                case 14:
                    break;
                default:
                    return false;
            }
            // Weights alternate 3,1,3 and so on, starting with 3 at index 0. After padding, this
            // gives the last data digit, at index 12, a weight of 3.
            int[] mult = new int[13];
            mult[0] = int.Parse(code[0].ToString()) * 3;
            mult[1] = int.Parse(code[1].ToString());
            mult[2] = int.Parse(code[2].ToString()) * 3;
            mult[3] = int.Parse(code[3].ToString());
            mult[4] = int.Parse(code[4].ToString()) * 3;
            mult[5] = int.Parse(code[5].ToString());
            mult[6] = int.Parse(code[6].ToString()) * 3;
            mult[7] = int.Parse(code[7].ToString());
            mult[8] = int.Parse(code[8].ToString()) * 3;
            mult[9] = int.Parse(code[9].ToString());
            mult[10] = int.Parse(code[10].ToString()) * 3;
            mult[11] = int.Parse(code[11].ToString());
            mult[12] = int.Parse(code[12].ToString()) * 3;
            int total = mult[0] + mult[1] + mult[2] + mult[3] + mult[4] + mult[5] + mult[6] + mult[7] + mult[8] + mult[9] + mult[10] + mult[11] + mult[12];
            // The check digit raises the total to the next multiple of 10, and the outer % 10
            // turns a would-be 10 into 0. For example, 4006381333931 pads to 04006381333931, the
            // total is 89, and (10 - 9) % 10 = 1, which matches its last digit.
            int resto = (10 - total % 10) % 10;
            // After padding, index 13 always holds the supplied check digit.
            int digito = int.Parse(code[13].ToString());
            return (resto == digito);
        }
    }

}
