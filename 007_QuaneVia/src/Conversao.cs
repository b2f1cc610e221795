using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.Xml.Serialization;

namespace QuaneVia
{
    /// <summary>
    /// Classe: Conversar
    /// Descrição: Nesta Classe estão agrupados métodos para converter diversos tipos de dados.
    /// Criada em: 01/11/2010  
    /// </summary>
    public class Conversao
    {
        #region - Métodos Públicos -

        ///// - String -

        /// <summary>
        /// Retorna o decimal no formato decimal. 
        /// </summary>
        /// <param name="valor">O conteúdo do decimal.</param>
        public static decimal StringToDecimal(string valor)
        {
            try
            {
                if (valor != null && valor.ToString().Trim() != "")
                {
                    // The dot is turned into a comma before parsing with the current culture, so
                    // "12.5" and "12,5" both give 12.5 under a comma-decimal culture. Blank, null
                    // or unparsable input gives 0.00 and never an exception.
                    return Convert.ToDecimal(valor.Replace(".", ","));
                }
            }
            catch (Exception objException)
            {
            }

            return 0.00m;
        }

        /// <summary>
        /// Converte o decimal no formato de decimal do tipo inteiro.
        /// </summary>
        /// <param name="valor">O valor.</param>
        public static string DecimalToString(string valor)
        {
            if (valor != null)
            {
                // Only the dot is swapped, so "1234.56" becomes "1234,56". Null gives an empty
                // string.
                return valor.Replace(".", ",");
            }

            return "";
        }

        /// <summary>
        /// Converte o decimal no formato objeto para o decimal do tipo digitado na interface.
        /// </summary>
        /// <param name="valor">O conteúdo do decimal.</param>
        public static string DecimalObjectToDecimalInterface(string valor)
        {
            try
            {
                if (valor != null && valor.ToString().Trim() != "")
                {
                    // The format keeps as many decimal places as the input had after its dot. For
                    // "1234.5" this is 1, so the format is "#,##0.0".
                    int intTamDec = valor.ToString().IndexOf(".") < 0 ? 0 : Convert.ToInt32(valor.ToString().Substring(valor.ToString().IndexOf(".") + 1).Length);
                    // Parsing runs on the comma form because the current culture is expected to
                    // use a comma decimal. Under that culture, "1234.5" with the format above
                    // gives "1.234,5".
                    decimal decValor = Convert.ToDecimal(valor.ToString() != "" ? valor.ToString().Replace(".", ",") : "0,00");
                    return decValor.ToString("#,##0" + (intTamDec > 0 ? "." + new string('0', intTamDec) : ""));
                }
            }
            catch (Exception objException)
            {
            }

            // Null, blank or unparsable input gives an empty string.
            return "";
        }

        /// <summary>
        /// Converte o decimal no formato de interface para o decimal do tipo objeto.
        /// </summary>
        /// <param name="valor">O conteúdo do decimal.</param>
        public static string DecimalInterfaceToDecimalObject(string valor)
        {
            if (valor != null)
            {
                // Group dots must go before the comma becomes a dot, or the new decimal point
                // would be removed too. For example, "1.234,56" gives "1234.56".
                return valor.Replace(".", "").Replace(",", ".");
            }

            return "";
        }

        /// <summary>
        /// Efetua o arredondamento de casas decimais de um decimal "string" no formato de interface.
        /// </summary>
        /// <param name="valor">O conteúdo do decimal.</param>
        /// <param name="TamMinDec">A quantidade mínima de decimais.</param>
        /// <param name="TamMaxDec">A quantidade máxima de decimais.</param>
        public static string DecimalStringToRoundedDecimalString(string valor, int TamMinDec, int TamMaxDec)
        {
            try
            {
                if (valor != null)
                {
                    // Group dots are dropped first, so the only separator left is the decimal
                    // comma. The decimal count below depends on that.
                    valor = valor.Replace(".", "");
                    // This counts the digits after the comma. For "1.234,5678" it is 4.
                    int intTamDec = valor.IndexOf(",") < 0 ? 0 : Convert.ToInt32(valor.Substring(valor.IndexOf(",") + 1).Length);

                    decimal decValor;
                    try
                    {
                        // An empty string is read as zero. Unparsable text also becomes zero, not
                        // an exception.
                        decValor = Convert.ToDecimal(valor.ToString() != "" ? valor.ToString() : "0,00");
                    }
                    catch
                    {
                        decValor = 0.00m;
                    }

                    int intTamDecNovo = 0;
                    if (intTamDec > TamMaxDec)
                    {
                        // With too many decimals, the value is rounded to TamMaxDec using
                        // Math.Round's default, which rounds midpoints to even. For example,
                        // "1.234,5678" with max 2 gives 1234.57.
                        intTamDecNovo = TamMaxDec;
                        decValor = Math.Round(decValor, intTamDecNovo);
                    }
                    else
                    {
                        if (intTamDec < TamMinDec)
                        {
                            // With too few decimals, the value is padded with zeros to TamMinDec.
                            // For example, "10,5" with min 2 gives "10,50".
                            intTamDecNovo = TamMinDec;
                        }
                        else
                        {
                            intTamDecNovo = intTamDec;
                        }
                    }
                    string strFormat = "#,##0" + (intTamDecNovo > 0 ? "." + new string('0', intTamDecNovo) : "");
                    return decValor.ToString(strFormat);
                }

                // Null input is returned as received.
                return valor;
            }
            catch (Exception objException)
            {
                // On any failure the input is returned, after its group dots have been removed.
                return valor;
            }
        }

        /// <summary>
        /// Retorna a data e a hora no formato DateTime. 
        /// </summary>
        /// <param name="valor">O conteúdo da data e a hora.</param>
        public static DateTime StringToDateTime(string valor)
        {
            try
            {
                if (valor != null && valor.ToString().Trim() != "")
                {
                    try
                    {
                        // This parses with the current culture, so the day/month order follows the
                        // server culture.
                        return Convert.ToDateTime(valor);
                    }
                    catch (Exception objException) { }
                }
            }
            catch (Exception objException)
            {
            }

            // DateTime.MinValue stands for "no date". DateTimeToString and DateTimeToField treat
            // it the same way.
            return DateTime.MinValue; //-- Erro: Valor nulo.
        }

        /// <summary>
        /// Converte a data e a hora no formato dd/mm/yyyy (string).
        /// </summary>
        /// <param name="valor">O valor.</param>
        public static string DateTimeToString(DateTime valor)
        {
            try
            {
                // MinValue gives an empty string, which matches StringToDateTime's "no date"
                // result.
                if (valor != DateTime.MinValue)
                {
                    return valor.ToString("dd/MM/yyyy");
                }
            }
            catch (Exception objException)
            {
            }

            return "";
        }

        /// <summary>
        /// Converte a data e a hora no formato: AAAA-MM-DDThh:mm:ss (padrão NFe3.0).
        /// </summary>
        /// <param name="valor">O valor.</param>
        public static string DateTimeToStringNFe(DateTime valor)
        {
            try
            {
                if (valor != DateTime.MinValue)
                {
                    // The "T" is a literal separator between date and time. No time-zone offset is
                    // written.
                    return valor.ToString("yyyy-MM-ddTHH:mm:ss");
                }
            }
            catch (Exception objException)
            {
            }

            return "";
        }

        /// <summary>
        /// Converte a data e a hora no formato: AAAA-MM-DDThh:mm:ssTZD (padrão NFe4.0).
        /// </summary>
        /// <param name="valor">O valor.</param>
        public static string DateTimeToStringNFeUTC(DateTime valor)
        {
            // This check sits outside any try, unlike the other date formatters.
            if (valor != DateTime.MinValue)
                return valor.ToString("yyyy-MM-ddTHH:mm:sszzz");

            return ""; //-- Erro: Valor inválido.
        }

        /// <summary>
        /// Retorna a número no formato inteiro. 
        /// </summary>
        /// <param name="valor">O conteúdo do número.</param>
        public static int StringToInteger(string valor)
        {
            try
            {
                if (valor != null && valor.ToString().Trim() != "")
                {
                    // Decimal points or thousand separators make Convert.ToInt32 fail, and that
                    // failure gives 0.
                    return Convert.ToInt32(valor);
                }
            }
            catch (Exception objException)
            {
            }

            return 0;
        }

        /// <summary>
        /// Retorna a número no formato inteiro 64 bits. 
        /// </summary>
        /// <param name="valor">O conteúdo do número.</param>
        public static long StringToLongInteger(string valor)
        {
            try
            {
                if (valor != null && valor.ToString().Trim() != "")
                {
                    // Values outside the long range, or non-integer text, give 0.
                    return Convert.ToInt64(valor);
                }
            }
            catch (Exception objException)
            {
            }

            return 0;
        }

        /// <summary>
        /// Retorna a número no formato double. 
        /// </summary>
        /// <param name="valor">O conteúdo do número.</param>
        public static double StringToDouble(string valor)
        {
            double doubleNumero = 0;
            try
            {
                if (valor != null && valor.ToString().Trim() != "")
                {
                    // The same dot-to-comma swap as StringToDecimal is done here. Blank or bad
                    // input gives 0.
                    doubleNumero = Convert.ToDouble(valor.Replace(".", ","));
                }
            }
            catch (Exception objException)
            {
            }

            return doubleNumero;
        }

        /// <summary>
        /// Converte double para uma string numérica com casas decimais específicas.
        /// </summary>
        /// <param name="valor">O conteúdo do número.</param>
        /// <param name="casasDecimais">A quantidade decimais após a vírgula.</param>
        public static string DoubleToString(Double valor, int casasDecimais)
        {
            string strDecimal = "0";
            // "F" with casasDecimais rounds to that many decimals. Any comma is then turned into a
            // dot, so the cut below can find the point.
            strDecimal = valor.ToString("F" + casasDecimais).Replace(",", ".");

            // Zeros are added so the cut below never runs past the end of the string.
            for (int i = 0; i < casasDecimais; i++)
                strDecimal += "0";

            // This keeps the integer part, the point and exactly casasDecimais characters. For
            // example, 3.14159 with 3 gives "3.142" + "000", which is cut to "3.142". With zero
            // places there is no point and nothing is cut.
            if (casasDecimais > 0)
                strDecimal = strDecimal.Substring(0, strDecimal.IndexOf(".") + casasDecimais + 1);
            return strDecimal;
        }

        /// <summary>
        /// Converte a string no formato CNPJ.
        /// </summary>
        /// <param name="valor">O valor.</param>
        public static string StringToCNPJ(string valor)
        {
            try
            {
                if (valor != null && valor.ToString().Trim() != "")
                {
                    // Separators are stripped first, so formatted and raw input give the same
                    // result.
                    valor = valor.ToString().Trim().Replace(".", "").Replace("/", "").Replace("-", "");
                    // Short input is left-padded. For example, "123" becomes "00000000000123",
                    // which is formatted as "00.000.000/0001-23".
                    valor = valor.PadLeft(14, '0');
                    // Reversing, taking 14 characters and reversing again keeps the last 14
                    // characters. Longer input loses its leading characters.
                    valor = InverterString(InverterString(valor).Substring(0, 14));

                    return valor.Substring(0, 2) + "." +
                           valor.Substring(2, 3) + "." +
                           valor.Substring(5, 3) + "/" +
                           valor.Substring(8, 4) + "-" +
                           valor.Substring(12, 2);
                }
            }
            catch (Exception objException)
            {
            }

            return "";
        }

        /// <summary>
        /// Converte a string no formato CPF.
        /// </summary>
        /// <param name="valor">O valor.</param>
        public static string StringToCPF(string valor)
        {
            try
            {
                if (valor != null && valor.ToString().Trim() != "")
                {
                    // Separators are not stripped here, unlike StringToCNPJ, so the input must
                    // already be digits only.
                    valor = valor.PadLeft(11, '0');
                    // This keeps the last 11 characters. For example, "123" gives
                    // "000.000.001-23".
                    valor = InverterString(InverterString(valor).Substring(0, 11));

                    return valor.Substring(0, 3) + "." +
                           valor.Substring(3, 3) + "." +
                           valor.Substring(6, 3) + "-" +
                           valor.Substring(9, 2);
                }
            }
            catch (Exception objException)
            {
            }

            return "";
        }

        /// <summary>
        /// Converte a string.
        /// </summary>
        /// <param name="valor">O valor.</param>
        public static string StringToInterfaceString(string valor)
        {
            if (valor != null) return valor;
            else return String.Empty;
        }

        /// <summary>
        /// Converte a string no formato string interface tratada para valores nulos.
        /// </summary>
        /// <param name="valor">O valor.</param>
        /// <param name="obrigatorio">Se preenchimento obrigatório.</param>
        public static string StringToInterfaceString(string valor, bool obrigatorio)
        {
            // IsNull is an extension whose code is not shown. The empty string versus null result
            // depends on obrigatorio.
            if (valor.IsNull())
            {
                if (obrigatorio)
                    return String.Empty;
                else
                    return null;
            }
            return valor;
        }

        /// <summary>
        /// Converte a string em array de bytes.
        /// </summary>
        /// <param name="valor">O valor.</param>
        public static byte[] StringToByteArray(string valor)
        {
            ASCIIEncoding enc = new ASCIIEncoding();
            // Characters outside ASCII are encoded as '?'.
            return enc.GetBytes(valor);
        }

        /// <summary>
        /// Converte a string em array de bytes, atraves de um tipo de codificação definido pelo método.
        /// </summary>
        /// <param name="valor">O valor.</param>
        /// <param name="tipoCodificacao">O tipo de codificação.</param>
        public static byte[] StringToByteArray(string valor, EncodingType tipoCodificacao)
        {
            // For a value not in EncodingType, enc stays null.
            Encoding enc = null;

            switch (tipoCodificacao)
            {
                case EncodingType.ASCII:
                    enc = Encoding.ASCII;
                    break;
                case EncodingType.Unicode:
                    enc = Encoding.Unicode;
                    break;
                case EncodingType.UTF7:
                    enc = Encoding.UTF7;
                    break;
                case EncodingType.UTF8:
                    enc = Encoding.UTF8;
                    break;
                case EncodingType.UTF32:
                    enc = Encoding.UTF32;
                    break;
            }

            return enc.GetBytes(valor);
        }

        /// <summary>
        /// Converte array de bytes em uma string.
        /// </summary>
        /// <param name="valor">O valor.</param>
        public static string ByteArrayToString(byte[] valor)
        {
            // Bytes above 127 decode as '?'.
            ASCIIEncoding enc = new ASCIIEncoding();
            return enc.GetString(valor);
        }

        /// <summary>
        /// Converte array de bytes em uma string.
        /// </summary>
        /// <param name="valor">O valor.</param>
        /// <param name="tipoCodificacao">O tipo de codificação.</param>
        public static string ByteArrayToString(byte[] valor, EncodingType tipoCodificacao)
        {
            Encoding enc = null;

            switch (tipoCodificacao)
            {
                case EncodingType.ASCII:
                    enc = Encoding.ASCII;
                    break;
                case EncodingType.Unicode:
                    enc = Encoding.Unicode;
                    break;
                case EncodingType.UTF7:
                    enc = Encoding.UTF7;
                    break;
                case EncodingType.UTF8:
                    enc = Encoding.UTF8;
                    break;
                case EncodingType.UTF32:
                    enc = Encoding.UTF32;
                    break;
            }

            return enc.GetString(valor);
        }

        /// <summary>
        /// Converte a string no formato MM/AAAA.
        /// </summary>
        /// <param name="valor">O valor.</param>
        public static string StringToMesAno(string valor)
        {
            try
            {
                if (valor != null && valor.ToString().Trim() != "")
                {
                    // The first four characters are split into two pairs and the pairs are
                    // swapped. For example, "2311" gives "11/23". Short input is left-padded, so
                    // "5" gives "05/00".
                    valor = valor.PadLeft(4, '0');
                    valor = valor.Substring(0, 4);
                    return valor.Substring(2, 2) + "/" + valor.Substring(0, 2);
                }
            }
            catch (Exception objException)
            {
            }

            return "";
        }

        /// <summary>
        /// Converte a string no formato Telefone (DDD) e telefone.
        /// </summary>
        /// <param name="valor">O valor.</param>
        public static string StringToTelefone(string valor)
        {
            try
            {
                if (valor != null && valor.ToString().Trim() != "")
                {
                    // More than 10 characters is treated as an 11-digit number with a 5-digit
                    // prefix after the area code.
                    if (valor.Length > 10)
                    {
                        // This keeps the first 11 characters. The reverse pair after it changes
                        // nothing for an 11-character string.
                        valor = valor.Substring(0, 11);
                        valor = InverterString(InverterString(valor).Substring(0, 11));
                        // For example, "11987654321" gives "(11) 98765-4321".
                        return "(" + valor.Substring(0, 2) + ") " + valor.Substring(2, 5) + "-" + valor.Substring(7, 4);
                    }
                    else
                    {
                        // Shorter input is left-padded to 10. For example, "1134567890" gives
                        // "(11) 3456-7890".
                        valor = valor.PadLeft(10, '0');
                        valor = InverterString(InverterString(valor).Substring(0, 10));
                        return "(" + valor.Substring(0, 2) + ") " + valor.Substring(2, 4) + "-" + valor.Substring(6, 4);
                    }
                }
            }
            catch (Exception objException)
            {
            }

            return "";
        }

        /// <summary>
        /// Converte a string no formato de CEP.
        /// </summary>
        /// <param name="valor">O valor.</param>
        public static string StringToCEP(string valor)
        {
            try
            {
                if (valor != null && valor.ToString().Trim() != "")
                {
                    // This keeps the last 8 characters after left-padding. For example, "1234567"
                    // gives "01.234-567".
                    valor = valor.PadLeft(8, '0');
                    valor = InverterString(InverterString(valor).Substring(0, 8));
                    return valor.Substring(0, 2) + "." + valor.Substring(2, 3) + "-" + valor.Substring(5, 3);
                }
            }
            catch (Exception objException)
            {
            }

            return "";
        }

        /// <summary>
        /// Converte array de bytes em uma string na base 64.
        /// </summary>
        /// <param name="valor">O valor.</param>
        public static string ByteArrayToStringBase64(byte[] valor)
        {
            try
            {
                if (valor != null)
                {
                    return Convert.ToBase64String(valor);
                }
            }
            catch (Exception objException)
            {
            }

            // Null input gives null, not an empty string.
            return null;
        }

        ///// - DropDownList -

        /// <summary>
        /// Converte a dropDownList em um inteiro.
        /// </summary>
        /// <param name="itemDropDown">O item selecionado da dropDownList.</param>
        /// <param name="tipoDadoRetorno">O retorno pode ser em String do tipo Text ou do tipo Value.</param>
        public static int DropDownListToInteger(ListItem itemDropDown, dropDownListTipoDado tipoDadoRetorno)
        {
            try
            {
                // The text returned is null when both Text and Value are blank. That case gives 0
                // here.
                string strValor = Conversao.DropDownListToString(itemDropDown, tipoDadoRetorno);
                if (strValor != null)
                {
                    // Non-numeric text makes the conversion fail, and that failure also gives 0.
                    if (strValor.ToString().Trim() != "") return Convert.ToInt32(strValor);
                    else return 0;
                }
            }
            catch (Exception objException)
            {
            }

            return 0;
        }

        /// <summary>
        /// Converte a dropDownList em uma string.
        /// </summary>
        /// <param name="itemDropDown">O item selecionado da dropDownList.</param>
        /// <param name="tipoDadoRetorno">O retorno pode ser em String do tipo Text ou do tipo Value.</param>
        public static string DropDownListToString(ListItem itemDropDown, dropDownListTipoDado tipoDadoRetorno)
        {
            if (itemDropDown != null)
            {
                // An item whose Text and Value are both blank is treated as no selection.
                if (itemDropDown.Text.ToString().Trim() != "" || itemDropDown.Value.ToString().Trim() != "")
                {
                    switch (tipoDadoRetorno)
                    {
                        case dropDownListTipoDado.Text:
                            return itemDropDown.Text;

                        case dropDownListTipoDado.Value:
                            return itemDropDown.Value;

                        default:
                            // This branch runs only for values outside dropDownListTipoDado. It
                            // returns Text when it is not blank, otherwise null.
                            if (itemDropDown.Text.ToString().Trim().Length > 0) return itemDropDown.Text;
                            break;
                    }
                }
            }

            return null; //-- Erro: Valor nulo.
        }

        /// <summary>
        /// Converte Dado Enum em uma posição de Dado DropDownList.
        /// </summary>
        /// <param name="itemEnum">O valor do Dado Enum.</param>
        /// <param name="objDropDown">O objeto da DropDownList.</param>
        /// <param name="tipoDado">A busca da posição pode ser em String do tipo DESCRIÇÃO ou do tipo VALOR.</param>
        public static int EnumToDropDownListIndex(dynamic itemEnum, DropDownList objDropDown, dropDownListTipoDado tipoDado)
        {
            // The result stays 0, the first item, when itemEnum is null. When nothing matches,
            // IndexOf(null) gives -1.
            int index = 0;
            string strDescricao;

            switch (tipoDado)
            {
                case dropDownListTipoDado.Text:
                    if (itemEnum != null)
                    {
                        // The Text mode matches the list text against the enum member's name.
                        strDescricao = itemEnum.GetType().GetField(itemEnum.ToString()).Name;
                        index = objDropDown.Items.IndexOf(objDropDown.Items.FindByText(strDescricao));
                    }
                    break;

                case dropDownListTipoDado.Value:
                    if (itemEnum != null && itemEnum.GetType().GetField(itemEnum.ToString()) != null)
                    {
                        // The Value mode matches the list value against the member's XmlEnum name
                        // if it has one, otherwise against its integer value.
                        if (itemEnum.GetType().GetField(itemEnum.ToString()).GetCustomAttributes(typeof(XmlEnumAttribute), false).Length > 0)
                            strDescricao = ((XmlEnumAttribute)itemEnum.GetType().GetField(itemEnum.ToString()).GetCustomAttributes(typeof(XmlEnumAttribute), false)[0]).Name.ToString();
                        else
                            strDescricao = Convert.ToInt32(itemEnum).ToString();

                        index = objDropDown.Items.IndexOf(objDropDown.Items.FindByValue(strDescricao.ToString()));
                    }
                    break;
            }

            return index; //-- Erro: Índice inválido.
        }

        /// <summary>
        /// Retorna qual é a posição do Dado String na DropDownList.
        /// </summary>
        /// <param name="itemValor">O valor do Dado String.</param>
        /// <param name="objDropDown">O objeto da DropDownList.</param>
        /// <param name="tipoDado">A busca da posição pode ser em String do tipo DESCRIÇÃO ou do tipo VALOR.</param>
        public static int StringToDropDownListIndex(string itemValor, DropDownList objDropDown, dropDownListTipoDado tipoDado)
        {
            // Null itemValor gives 0, the first item. A value with no match gives -1, and an empty
            // list also gives -1.
            int index = 0;
            if (objDropDown.Items.Count > 0)
            {
                switch (tipoDado)
                {
                    case dropDownListTipoDado.Text: //-- Retorna a posição, comparando a Descrição!
                        if (itemValor != null)
                        {
                            index = objDropDown.Items.IndexOf(objDropDown.Items.FindByText(itemValor));
                        }
                        break;

                    case dropDownListTipoDado.Value: //-- Retorna a posição, comparando o Valor!
                        if (itemValor != null)
                        {
                            index = objDropDown.Items.IndexOf(objDropDown.Items.FindByValue(itemValor));
                        }
                        break;
                }
            }
            else
            {
                index = -1;
            }

            return index;
        }

        /// <summary>
        /// Retorna o string a partir de um Dado Enum.
        /// </summary>
        /// <param name="itemEnum">O valor do Dado Enum.</param>
        /// <param name="tipoDado">O retorno pode ser em String do tipo DESCRIÇÃO ou do tipo VALOR.</param>
        public static string EnumToString(Enum itemEnum, dropDownListTipoDado tipoDado)
        {
            // This follows the same Text and Value rules as EnumToDropDownListIndex, and returns
            // null for null input.
            string strTexto = null;
            switch (tipoDado)
            {
                case dropDownListTipoDado.Text:
                    if (itemEnum != null)
                    {
                        strTexto = itemEnum.GetType().GetField(itemEnum.ToString()).Name;
                    }
                    break;

                case dropDownListTipoDado.Value:
                    if (itemEnum != null)
                    {
                        // A value that is not a defined member has no field, so its integer value
                        // is used.
                        if (itemEnum.GetType().GetField(itemEnum.ToString()) != null)
                        {
                            if (itemEnum.GetType().GetField(itemEnum.ToString()).GetCustomAttributes(typeof(XmlEnumAttribute), false).Length > 0)
                                strTexto = ((XmlEnumAttribute)itemEnum.GetType().GetField(itemEnum.ToString()).GetCustomAttributes(typeof(XmlEnumAttribute), false)[0]).Name.ToString();
                            else
                                strTexto = Convert.ToString(Convert.ToInt32(itemEnum));
                        }
                        else strTexto = Convert.ToString(Convert.ToInt32(itemEnum));
                    }
                    break;
            }

            return strTexto; //-- Erro: Valor nulo.
        }

        /// <summary>
        /// Retorna o string a partir de um Dado Enum.
        /// </summary>
        /// <param name="itemEnum">O valor do Dado Enum.</param>
        public static string EnumToString(Enum itemEnum)
        {
            // This follows the same rules as the Value mode of the method above.
            string strTexto = null;

            if (itemEnum != null)
            {
                if (itemEnum.GetType().GetField(itemEnum.ToString()) != null)
                {
                    if (itemEnum.GetType().GetField(itemEnum.ToString()).GetCustomAttributes(typeof(XmlEnumAttribute), false).Length > 0)
                        strTexto = ((XmlEnumAttribute)itemEnum.GetType().GetField(itemEnum.ToString()).GetCustomAttributes(typeof(XmlEnumAttribute), false)[0]).Name.ToString();
                    else
                        strTexto = Convert.ToString(Convert.ToInt32(itemEnum));
                }
                else strTexto = Convert.ToString(Convert.ToInt32(itemEnum));
            }

            return strTexto;
        }

        ///// - Outros -

        /// <summary>
        /// Retorna um Array a partir de um ArrayList ou de uma lista de objetos.
        /// </summary>
        /// <param name="valor">O conteúdo da colection a ser convertida para array.</param>
        public static object ArrayListToArrayObject(dynamic valor)
        {
            if (valor != null)
            {
                if (valor.GetType() == typeof(ArrayList))
                {
                    if (valor.Count > 0)
                    {
                        bool blnConfig = true;
                        Type blnTp = null;
                        // This checks whether every element has the same runtime type. Elements
                        // must be non-null because GetType is called on each.
                        for (int i = 0; i < valor.Count; i++)
                        {
                            if (blnTp != null)
                            {
                                if (blnTp != valor[i].GetType())
                                {
                                    blnConfig = false;
                                    break;
                                }
                            }

                            blnTp = valor[i].GetType();
                        }

                        if (blnConfig == true)
                        {
                            blnTp = valor[0].GetType();
                        }
                        else
                        {
                            blnTp = typeof(System.Object);
                        }

                        // The result is a typed array when all elements share one type, such as
                        // string[]. Mixed types give object[].
                        return valor.ToArray(blnTp);
                    }
                }
                else
                {
                    if (valor.GetType() == typeof(List<Object>))
                    {
                        if (valor.Count > 0)
                        {
                            bool blnConfig = true;
                            Type blnTp = null;
                            for (int i = 0; i < valor.Count; i++)
                            {
                                if (blnTp != null)
                                {
                                    if (blnTp != valor[i].GetType())
                                    {
                                        blnConfig = false;
                                        break;
                                    }
                                }

                                blnTp = valor[i].GetType();
                            }

                            if (blnConfig == true)
                            {
                                blnTp = valor[0].GetType();
                            }
                            else
                            {
                                blnTp = typeof(System.Object);
                            }

                            // The List<object> path always returns object[]. The type found above
                            // is not used here.
                            return valor.ToArray();
                        }
                    }
                }
            }

            return null; 
        }

        /// <summary>
        /// Retorna um ArrayList a partir de um Array.
        /// </summary>
        /// <param name="valor">O conteúdo do array que deseja ser convertido para lista.</param>
        public static ArrayList ArrayObjectToArrayList(dynamic[] valor)
        {
            if (valor != null)
            {
                // The result is a new ArrayList holding the same references, in order.
                ArrayList retornoArray = new ArrayList();
                for (int i = 0; i < valor.Length; i++)
                {
                    dynamic retorno = valor[i];
                    retornoArray.Add(retorno);
                }

                return retornoArray;
            }

            return null; //-- Erro: Valor nulo.
        }

        /// <summary>
        /// Formata o cpf ou cnpj.
        /// </summary>
        /// <param name="strCpfCnpj">O conteúdo do cpf ou cnpj sem formatação.</param>
        public static string FormatarCpfCnpj(string strCpfCnpj)
        {
            // Up to 11 characters is treated as a CPF. Because exactly 11 are taken, shorter input
            // fails in Substring. CNPJ input needs at least 14 characters.
            if (strCpfCnpj.Length <= 11)
            {

                MaskedTextProvider strCpfCnpjFinal = new MaskedTextProvider("000\\.000\\.000-00");
                // MaskedTextProvider fills the mask positions in order. Set reports false when
                // characters do not fit the mask.
                bool blnRetorno = strCpfCnpjFinal.Set(strCpfCnpj.Substring(0, 11));
                return strCpfCnpjFinal.ToString();

            }
            else
            {

                MaskedTextProvider strCpfCnpjFinal = new MaskedTextProvider("00\\.000\\.000/0000-00");
                bool blnRetorno = strCpfCnpjFinal.Set(strCpfCnpj.Substring(0, 14));
                return strCpfCnpjFinal.ToString();

            }
        }

        /// <summary>
        /// Preenche a string com zeros a esquerda.
        /// </summary>
        /// <param name="strString">O conteúdo ser completado.</param>
        /// <param name="intTamanho">O tamanho total da string.</param>
        public static string ZerosEsquerda(string strString, int intTamanho)
        {
            string strZeros = "";
            // Strings already at or beyond intTamanho come back unchanged. They are never cut.
            for (int i = 1; i <= intTamanho - strString.Length; i++)
            {
                strZeros += "0";
            }

            return strZeros + strString;
        }

        /// <summary>
        /// Retira os caracteres da String.
        /// </summary>
        /// <param name="valor">A string que for tratada.</param>
        public static string retirarCaracteres(string valor)
        {
            try
            {
                if (valor != null)
                {
                    if (valor.ToString().Trim() != "")
                    {
                        // This removes the separators used in CPF, CNPJ, CEP and phone formats,
                        // plus spaces. Null or blank input gives an empty string.
                        valor = valor.Replace(".", "");
                        valor = valor.Replace("-", "");
                        valor = valor.Replace("/", "");
                        valor = valor.Replace(" ", "");
                        valor = valor.Replace("(", "");
                        valor = valor.Replace(")", "");

                        return valor;
                    }
                }
            }
            catch { }

            return "";
        }

        /// <summary>
        /// Retira os caracteres específicos da String.
        /// </summary>
        /// <param name="valor">A string que for tratada.</param>
        public static string retirarCaracteresEspeciais(string valor)
        {
            try
            {
                if (valor != null)
                {
                    if (valor.ToString().Trim() != "")
                    {
                        // This removes only the listed characters. Null or blank input gives an
                        // empty string.
                        valor = valor.Replace("|", "");
                        valor = valor.Replace("'", "");
                        valor = valor.Replace(@"""", "");
                        valor = valor.Replace("%", "");
                        valor = valor.Replace("&", "");

                        return valor;
                    }
                }
            }
            catch { }

            return "";
        }

        /// <summary>
        /// Converte a primeira letra da palavra para maiúscula.
        /// </summary>
        /// <param name="valor">A string que for tratada.</param>
        public static string primeiraMaiuscula(string valor)
        {
            try
            {
                if (valor != null)
                {
                    if (valor.ToString().Trim() != "")
                    {
                        // Words are split on single spaces only. Each word gets an upper first
                        // letter and a lower rest.
                        string[] strSplit = valor.Split(' ');
                        string sTemp = "";
                        string sEnd = "";

                        for (int i = 0; i < strSplit.Length; i++)
                        {
                            // An empty word, from a double or trailing space, makes Substring
                            // throw. The input is then returned unchanged, because valor is
                            // reassigned only after the join.
                            sTemp = Convert.ToString(strSplit[i].Substring(0, 1)).ToUpper();
                            sEnd = Convert.ToString(strSplit[i].Substring(1, strSplit[i].Length - 1)).ToLower();
                            strSplit[i] = sTemp + sEnd;
                        }

                        valor = String.Join(" ", strSplit);
                    }
                }
            }
            catch { }

            return valor;
        }

        /// <summary>
        /// Efetua a remoção de acentos e caracteres especiais da String mas não remove caracteres numéricos.
        /// </summary>
        /// <param name="texto">A string que for tratada.</param>
        public static string retirarAcentos(string texto)
        {
            string textoNormalizado = "";
            if (texto != null)
            {
                for (int i = 0; i < texto.Length; i++)
                {
                    // Upper and lower accented vowels, ç and ñ all map to lower-case ASCII
                    // letters. Unlisted characters, digits and the case of plain letters pass
                    // through unchanged.
                    if ("á".Equals(texto[i].ToString()))
                        textoNormalizado += "a";
                    else if ("Á".Equals(texto[i].ToString()))
                        textoNormalizado += "a";
                    else if ("à".Equals(texto[i].ToString()))
                        textoNormalizado += "a";
                    else if ("À".Equals(texto[i].ToString()))
                        textoNormalizado += "a";
                    else if ("ã".Equals(texto[i].ToString()))
                        textoNormalizado += "a";
                    else if ("Ã".Equals(texto[i].ToString()))
                        textoNormalizado += "a";
                    else if ("â".Equals(texto[i].ToString()))
                        textoNormalizado += "a";
                    else if ("Â".Equals(texto[i].ToString()))
                        textoNormalizado += "a";
                    else if ("ä".Equals(texto[i].ToString()))
                        textoNormalizado += "a";
                    else if ("Ä".Equals(texto[i].ToString()))
                        textoNormalizado += "a";
                    else if ("é".Equals(texto[i].ToString()))
                        textoNormalizado += "e";
                    else if ("É".Equals(texto[i].ToString()))
                        textoNormalizado += "e";
                    else if ("ê".Equals(texto[i].ToString()))
                        textoNormalizado += "e";
                    else if ("Ê".Equals(texto[i].ToString()))
                        textoNormalizado += "e";
                    else if ("ë".Equals(texto[i].ToString()))
                        textoNormalizado += "e";
                    else if ("Ë".Equals(texto[i].ToString()))
                        textoNormalizado += "e";
                    else if ("í".Equals(texto[i].ToString()))
                        textoNormalizado += "i";
                    else if ("Í".Equals(texto[i].ToString()))
                        textoNormalizado += "i";
                    else if ("î".Equals(texto[i].ToString()))
                        textoNormalizado += "i";
                    else if ("Î".Equals(texto[i].ToString()))
                        textoNormalizado += "i";
                    else if ("ï".Equals(texto[i].ToString()))
                        textoNormalizado += "i";
                    else if ("Ï".Equals(texto[i].ToString()))
                        textoNormalizado += "i";
                    else if ("ó".Equals(texto[i].ToString()))
                        textoNormalizado += "o";
                    else if ("Ó".Equals(texto[i].ToString()))
                        textoNormalizado += "o";
                    else if ("õ".Equals(texto[i].ToString()))
                        textoNormalizado += "o";
                    else if ("Õ".Equals(texto[i].ToString()))
                        textoNormalizado += "o";
                    else if ("ò".Equals(texto[i].ToString()))
                        textoNormalizado += "o";
                    else if ("Ò".Equals(texto[i].ToString()))
                        textoNormalizado += "o";
                    else if ("ô".Equals(texto[i].ToString()))
                        textoNormalizado += "o";
                    else if ("Ô".Equals(texto[i].ToString()))
                        textoNormalizado += "o";
                    else if ("ö".Equals(texto[i].ToString()))
                        textoNormalizado += "o";
                    else if ("Ö".Equals(texto[i].ToString()))
                        textoNormalizado += "o";
                    else if ("ú".Equals(texto[i].ToString()))
                        textoNormalizado += "u";
                    else if ("Ú".Equals(texto[i].ToString()))
                        textoNormalizado += "u";
                    else if ("ù".Equals(texto[i].ToString()))
                        textoNormalizado += "u";
                    else if ("Ù".Equals(texto[i].ToString()))
                        textoNormalizado += "u";
                    else if ("û".Equals(texto[i].ToString()))
                        textoNormalizado += "u";
                    else if ("Û".Equals(texto[i].ToString()))
                        textoNormalizado += "u";
                    else if ("ü".Equals(texto[i].ToString()))
                        textoNormalizado += "u";
                    else if ("Ü".Equals(texto[i].ToString()))
                        textoNormalizado += "u";
                    else if ("ç".Equals(texto[i].ToString()))
                        textoNormalizado += "c";
                    else if ("Ç".Equals(texto[i].ToString()))
                        textoNormalizado += "c";
                    else if ("ñ".Equals(texto[i].ToString()))
                        textoNormalizado += "n";
                    else if ("Ñ".Equals(texto[i].ToString()))
                        textoNormalizado += "n";
                    else if ("º".Equals(texto[i].ToString()))
                        textoNormalizado = textoNormalizado + string.Empty;
                    else if ("&".Equals(texto[i].ToString()))
                        textoNormalizado = textoNormalizado + string.Empty;
                    else if ("*".Equals(texto[i].ToString()))
                        textoNormalizado = textoNormalizado + string.Empty;
                    else if ("ª".Equals(texto[i].ToString()))
                        textoNormalizado = textoNormalizado + string.Empty;
                    else if ("\"".Equals(texto[i].ToString()))
                        textoNormalizado = textoNormalizado + string.Empty;
                    else if ("'".Equals(texto[i].ToString()))
                        textoNormalizado = textoNormalizado + string.Empty;
                    else if (",".Equals(texto[i].ToString()))
                        textoNormalizado = textoNormalizado + string.Empty;
                    else if ("é".Equals(texto[i].ToString()))
                        textoNormalizado = textoNormalizado + string.Empty;
                    else
                        textoNormalizado += texto[i];
                }
            }

            // Null input gives an empty string.
            return textoNormalizado;
        }
        #endregion

        #region - Métodos Privados -

        /// <summary>
        /// Inverte a ordem dos caracteres de uma string.
        /// </summary>
        /// <param name="texto">O conteúdo da string.</param>
        private static string InverterString(string texto)
        {
            // Null or empty input gives null, not an empty string.
            string strInvertida = null;
            if (texto != null)
            {
                for (int i = 1; i <= texto.Length; i++)
                {
                    // Characters are appended from the last to the first. For example, "abc" gives
                    // "cba".
                    strInvertida += texto.Substring(texto.Length - i, 1);
                }
            }

            return strInvertida;
        }

        /// <summary>
        /// Arredonda casa decimal.
        /// </summary>
        /// <param name="valor">O valor que deverá ser arredondado.</param>
        public static decimal Arredonda(decimal valor)
        {
            // Midpoints round away from zero, so 2.345 gives 2.35. Math.Round without this option
            // would give 2.34.
            return Math.Round(valor, 2, MidpointRounding.AwayFromZero);
        }

        // Converter Field para a interface.

        /// <summary>
        /// Converte campo field para string.
        /// </summary>
        public static string FieldToString(object valor)
        {
            string strRetorno = String.Empty;
            // Only DBNull is mapped to the default. Any other value is converted directly.
            if (valor != DBNull.Value) strRetorno = valor.ToString();
            return strRetorno;
        }

        /// <summary>
        /// Converte campo field para int.
        /// </summary>
        public static int FieldToInteger(object valor)
        {
            int intRetorno = 0;
            if (valor != DBNull.Value) intRetorno = Convert.ToInt32(valor);
            return intRetorno;
        }

        /// <summary>
        /// Converte campo field para long.
        /// </summary>
        public static long FieldToLongInteger(object valor)
        {
            long longRetorno = 0;
            if (valor != DBNull.Value) longRetorno = Convert.ToInt64(valor);
            return longRetorno;
        }

        /// <summary>
        /// Converte campo field para DateTime.
        /// </summary>
        public static DateTime FieldToDateTime(object valor)
        {
            // A new DateTime equals DateTime.MinValue, so a DBNull read round-trips through
            // DateTimeToField back to DBNull.
            DateTime dateRetorno = new DateTime();
            if (valor != DBNull.Value) dateRetorno = Convert.ToDateTime(valor);
            return dateRetorno;
        }

        /// <summary>
        /// Converte campo field para Boolean.
        /// </summary>
        public static bool FieldToBoolean(object valor)
        {
            bool blnRetorno = false;
            if (valor != DBNull.Value) blnRetorno = Convert.ToBoolean(valor);
            return blnRetorno;
        }

        /// <summary>
        /// Converte campo field para float.
        /// </summary>
        public static float FieldToFloat(object valor)
        {
            float floatRetorno = (float)0.0;
            // Parsing goes through ToString with the current culture, so the text form must match
            // that culture.
            if (valor != DBNull.Value) floatRetorno = float.Parse(valor.ToString());
            return floatRetorno;
        }

        /// <summary>
        /// Converte campo field para double.
        /// </summary>
        public static double FieldToDouble(object valor)
        {
            double doubleRetorno = 0.0;
            if (valor != DBNull.Value) doubleRetorno = double.Parse(valor.ToString());
            return doubleRetorno;
        }

        /// <summary>
        /// Converte campo field para Decimal.
        /// </summary>
        public static decimal FieldToDecimal(object valor)
        {
            decimal decimalRetorno = Convert.ToDecimal(0.00);
            // Parsing goes through ToString with the current culture.
            if (valor != DBNull.Value) decimalRetorno = Convert.ToDecimal(valor.ToString());
            return decimalRetorno;
        }

        /// <summary>
        /// Converte campo field para ByteArray.
        /// </summary>
        public static byte[] FieldToByteArray(object valor)
        {
            byte[] bytearrayRetorno = null;
            // The value must already be a byte[], or the cast throws.
            if (valor != DBNull.Value) bytearrayRetorno = (byte[])valor;
            return bytearrayRetorno;
        }

        // Converter da interface para Field

        /// <summary>
        /// Converte para o campo Field o Tipo data.
        /// </summary>
        public static object DateTimeToField(DateTime valor)
        {
            object campoRetorno = DBNull.Value;
            // MinValue is stored as DBNull, matching the "no date" rule used elsewhere.
            if (valor != DateTime.MinValue) campoRetorno = valor;
            return campoRetorno;
        }

        /// <summary>
        /// Converte para o campo Field o Tipo string.
        /// </summary>
        public static object StringToField(object valor)
        {
            object campoRetorno = DBNull.Value;
            if (valor != null)
            {
                // Null, empty or whitespace-only values are stored as DBNull.
                if (valor.ToString().Trim() != "") campoRetorno = valor;
            }
            return campoRetorno;
        }

        /// <summary>
        /// Converte para o campo Field o Tipo inteiro.
        /// </summary>
        public static object IntegerToField(object valor)
        {
            object campoRetorno = DBNull.Value;
            if (valor != null)
            {
                // The same rules as StringToField apply. Zero is stored as zero, not DBNull.
                if (valor.ToString().Trim() != "") campoRetorno = valor;
            }
            return campoRetorno;
        }

        /// <summary>
        /// Converte para o campo Field o Tipo byte[].
        /// </summary>
        public static object ByteArrayToField(object valor)
        {
            object campoRetorno = DBNull.Value;
            if (valor != null) campoRetorno = valor;
            return campoRetorno;
        }

        /// <summary>
        /// Efetua a remoção de caracteres especificos nãonuméricos.
        /// </summary>
        /// <param name="texto">A string que for tratada.</param>
        public static string apenasDigitos(string texto)
        {
            String textoApenasDigitos = "";
            // Any character Char.IsDigit accepts is kept, including non-ASCII digits. For example,
            // "(11) 3456-7890" gives "1134567890".
            for (int i = 0; i < texto.Length; i++)
            {
                char c = texto[i];
                if (Char.IsDigit(c))
                    textoApenasDigitos += c;
            }

            return textoApenasDigitos;
        }

        /// <summary>
        /// Converte uma string xml para xmlnode (SomenteLeitura).
        /// </summary>
        /// <param name="xmlContent">O conteúdo no formato string xml.</param>
        public static System.Xml.XmlNode XmlToXmlNode(string xmlContent)
        {
            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
            System.Xml.XmlReader xRead = System.Xml.XmlReader.Create(new System.IO.StringReader(xmlContent));

            // MoveToContent skips the declaration, comments and whitespace, so ReadNode starts at
            // the root element.
            System.Xml.XmlNodeType xNodeType = xRead.MoveToContent();

            // The node belongs to xDoc but is not appended to it. The reader is not closed.
            return xDoc.ReadNode(xRead);
        }

        /// <summary>
        /// Permite passar valores automáticamente de uma classe abstrata para um objeto.
        /// Obs: Necessário que as propriedades tenham o mesmo nome, do abstrato para o objeto.
        /// </summary>
        /// <param name="objOrigem">O objeto abstrato de origem.</param>
        /// <param name="objDestino">O objeto de destino.</param>
        public static object AbstractToObject(object objOrigem, object objDestino)
        {
            Type classOrigem = objOrigem.GetType();
            Type classDestino = objDestino.GetType();

            string codPropriedadeDestino, codPropriedadeOrigem;
            object valorInsert = null;
            object[] valorArrayInsert = null;
            PropertyInfo pi = null;

            PropertyInfo[] pisOrigem = classOrigem.GetProperties();
            PropertyInfo[] pisDestino = classDestino.GetProperties();
            for (int i = 0; i < pisDestino.Length; i++)
            {
                pi = pisOrigem.FirstOrDefault(p => p.Name == pisDestino[i].Name);
                codPropriedadeDestino = pisDestino[i].PropertyType.FullName.Trim().ToLower();
                codPropriedadeOrigem = "";

                // This holds the lowercased name of the destination property type's base type. It
                // is compared below with the tax record names.
                if (pisDestino[i].PropertyType.BaseType != null) codPropriedadeOrigem = pisDestino[i].PropertyType.BaseType.FullName.Trim().ToLower();

                if (pi != null)
                {
                    // Properties whose type name is in this list are copied directly, or rebuilt
                    // element by element for arrays. Value types and strings are also copied
                    // directly. All other properties are converted recursively.
                    if (codPropriedadeDestino == "quanevia.ge.taxrecord" || codPropriedadeDestino == "quanevia.ge.taxrecordcollection" || codPropriedadeDestino == "quanevia.ge.taxrecordcollections"
                        || codPropriedadeDestino == "quanevia.ge.taxrecordcollections[]" || codPropriedadeOrigem == "quanevia.ge.taxrecord[]" || codPropriedadeOrigem == "quanevia.ge.taxrecordcollection[]" || codPropriedadeDestino == "quanevia.ge.taxrecordcollection[]" || pisDestino[i].PropertyType.IsValueType || pisDestino[i].PropertyType == typeof(string))
                    {
                        if (!pisDestino[i].PropertyType.IsArray)
                        {
                            // The value is read through the base type of the source class. A
                            // property missing there makes GetProperty return null.
                            pisDestino[i].SetValue(objDestino, pi.ReflectedType.BaseType.GetProperty(pisDestino[i].Name).GetValue(objOrigem, null), null);
                        }
                        else
                        {
                            if (pi.GetValue(objOrigem, null) != null)
                            {
                                // When the array types differ, a new destination array is built
                                // and each element is converted with ObjectToAbstract. When the
                                // source array is null, or has the same type, the destination is
                                // set to null.
                                if (pisDestino[i].PropertyType != pi.PropertyType)
                                {
                                    int indexArray = (pi.GetValue(objOrigem, null) as Array).Length;
                                    valorArrayInsert = (object[])Activator.CreateInstance(pisDestino[i].PropertyType, new object[] { indexArray });
                                    for (int indexItem = 0; indexItem < indexArray; indexItem++)
                                    {
                                        object objDestinoArray = Activator.CreateInstance(pisDestino[i].PropertyType.GetElementType());
                                        valorInsert = Conversao.ObjectToAbstract((pi.GetValue(objOrigem, null) as Array).GetValue(indexItem), objDestinoArray);

                                        valorArrayInsert[indexItem] = valorInsert;
                                    }
                                }
                            }

                            pisDestino[i].SetValue(objDestino, valorArrayInsert, null);
                            valorArrayInsert = null;
                        }
                    }
                    else
                    {
                        // The destination type needs a public parameterless constructor for
                        // Activator.CreateInstance.
                        if (pi.ReflectedType.BaseType.GetProperty(pisDestino[i].Name).GetValue(objOrigem, null) != null)
                        {
                            valorInsert = Activator.CreateInstance(pisDestino[i].PropertyType);
                            pisDestino[i].SetValue(objDestino, Conversao.AbstractToObject(pi.ReflectedType.BaseType.GetProperty(pisDestino[i].Name).GetValue(objOrigem, null), valorInsert), null);
                        }
                    }

                    pi = null;
                    codPropriedadeDestino = "";
                    codPropriedadeOrigem = "";
                    valorInsert = null;
                }
            }

            return objDestino;
        }

        /// <summary>
        /// Permite passar valores automáticamente de uma classe para um tipo abstrato.
        /// Obs: Necessário que as propriedades tenham o mesmo nome, do abstrato para o objeto.
        /// </summary>
        /// <param name="objOrigem">O objeto de origem.</param>
        /// <param name="objDestino">O objeto abstrato de destino.</param>
        public static object ObjectToAbstract(object objOrigem, object objDestino)
        {
            Type classOrigem = objOrigem.GetType();
            Type classDestino = objDestino.GetType();

            string codPropriedadeOrigem, codPropriedadeDestino;
            object valorInsert = null;
            object[] valorArrayInsert = null;
            PropertyInfo pi = null;

            PropertyInfo[] pisOrigem = classOrigem.GetProperties();
            PropertyInfo[] pisDestino = classDestino.GetProperties();
            for (int i = 0; i < pisDestino.Length; i++)
            {
                pi = pisOrigem.FirstOrDefault(p => p.Name == pisDestino[i].Name);
                codPropriedadeDestino = pisDestino[i].PropertyType.FullName.Trim().ToLower();
                codPropriedadeOrigem = "";

                if (pisDestino[i].PropertyType.BaseType != null) codPropriedadeOrigem = pisDestino[i].PropertyType.BaseType.FullName.Trim().ToLower();

                if (pi != null)
                {
                    if (codPropriedadeDestino == "quanevia.ge.taxrecord" || codPropriedadeDestino == "quanevia.ge.taxrecordcollection" || codPropriedadeDestino == "quanevia.ge.taxrecordcollections"
                        || codPropriedadeDestino == "quanevia.ge.taxrecordcollections[]" || codPropriedadeOrigem == "quanevia.ge.taxrecord[]" || codPropriedadeOrigem == "quanevia.ge.taxrecordcollection[]" || codPropriedadeDestino == "quanevia.ge.taxrecordcollection[]" || pisDestino[i].PropertyType.IsValueType || pisDestino[i].PropertyType == typeof(string))
                    {
                        if (!pisDestino[i].PropertyType.IsArray)
                        {
                            pisDestino[i].SetValue(objDestino, pi.GetValue(objOrigem, null), null);
                        }
                        else
                        {
                            if (pi.GetValue(objOrigem, null) != null)
                            {
                                if (pisDestino[i].PropertyType != pi.PropertyType)
                                {
                                    int indexArray = (pi.GetValue(objOrigem, null) as Array).Length;
                                    valorArrayInsert = (object[])Activator.CreateInstance(pisDestino[i].PropertyType, new object[] { indexArray });
                                    for (int indexItem = 0; indexItem < indexArray; indexItem++)
                                    {
                                        object valorInsertArray = (pi.GetValue(objOrigem, null) as Array).GetValue(indexItem);
                                        valorInsertArray = Conversao.ObjectToAbstract(valorInsertArray, Activator.CreateInstance(pisDestino[i].PropertyType.GetElementType()));
                                        valorArrayInsert[indexItem] = valorInsertArray;
                                    }
                                }
                            }

                            pisDestino[i].SetValue(objDestino, valorArrayInsert, null);
                            valorArrayInsert = null;
                        }
                    }
                    else
                    {
                        // Null source values are skipped, so the destination keeps its current
                        // value for these properties.
                        if (pi.GetValue(objOrigem, null) != null)
                        {
                            // This needs a parameterless constructor on the destination property
                            // type. The recursion descends into nested objects.
                            valorInsert = Activator.CreateInstance(pisDestino[i].PropertyType);
                            pisDestino[i].SetValue(objDestino, Conversao.ObjectToAbstract(pi.GetValue(objOrigem, null), valorInsert), null);
                        }
                    }

                    pi = null;
                    codPropriedadeOrigem = "";
                    codPropriedadeDestino = "";
                    valorInsert = null;
                }
            }

            return objDestino;
        }

        /// <summary>
        /// Converter uma determina base para outra base, efetuando o calulo da base atual para base setada.
        /// </summary>
        /// <param name="BaseOrigem">O conteúdo da base atual.</param>
        /// <param name="BaseDestino">O conteúdo da base setada.</param>
        /// <param name="value">O conteúdo da informação no tipo string.</param>
        public static String ConverteBase(int BaseOrigem, int BaseDestino, String value)
        {
            // Null or empty input is rejected before any base check.
            if (string.IsNullOrEmpty(value))
                throw new ArgumentNullException("value");

            // The limit of 36 matches the 36 symbols 0-9 and A-Z in the digit table.
            if (BaseOrigem < 2 || BaseOrigem > 36)
                throw new ArgumentException("O valor deve ser entre 2 -36", "from base");
            if (BaseDestino < 2 || BaseDestino > 36)
                throw new ArgumentException("O valor deve ser entre 2 -36", "to base");

            // Only upper-case digits are recognised, so "ff" in base 16 is rejected. For example,
            // "FF" from 16 to 2 gives 255, then "11111111".
            string digits = ObterCaracteresBase(NumberingSchemes.ZeroToZ);

            string Resultado = ObterCaracteresBase(NumberingSchemes.ZeroToZ);
            // Passing the source base as the limit makes BaseParaDecimal reject digits that do not
            // belong to that base, such as "8" in base 8.
            int maxBase = BaseOrigem;

            long VarTemp = BaseParaDecimal(value, BaseOrigem, digits, maxBase);

            // Base 10 skips the table and uses long.ToString. Other bases go through
            // DecimalParaBase, where zero gives an empty string.
            if (BaseDestino == 10)
                return VarTemp.ToString();
            else
                return DecimalParaBase(VarTemp, BaseDestino, Resultado);
        }

        /// <summary>
        /// Retorna a String a partir de um Dado Enum.
        /// </summary>
        /// <param name="esquema">O tipo do Dado Enum.</param>
        private static string ObterCaracteresBase(NumberingSchemes esquema)
        {
            string caracteres;
            switch (esquema)
            {
                case NumberingSchemes.AToZ:
                    caracteres = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                    break;
                case NumberingSchemes.ZeroToZ:
                    caracteres = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                    break;
                case NumberingSchemes.AToNine:
                    // This scheme lists the digits in descending order and has 35 symbols.
                    caracteres = "987654321ZYXWVUTSRQPONMLKJIHGFEDCBA";
                    break;
                default:
                    throw new ArgumentException("scheme");
            }
            return caracteres;
        }

        /// <summary>
        /// Calcula o valor de uma determinada String para a base informada, com os caracteres e restrições permitidas.
        /// </summary>
        /// <param name="valor">O valor a ser convertido.</param>
        /// <param name="baseNumerica">A base a ser utilizada no calculo.</param>
        /// <param name="caracteres">Os caracteres permitidos.</param>
        /// <param name="limite">A restrição de caracteres da base digitada na tela.</param>
        private static long BaseParaDecimal(string valor, int baseNumerica, string caracteres, int limite)
        {

            StringBuilder sbValor = new StringBuilder(valor);
            int expoente = 0;
            long resultado = 0;
            // Characters are read from the right, with the exponent growing from 0. For example,
            // "1A" in base 16 gives 10×1 + 1×16 = 26.
            while (sbValor.Length > 0)
            {
                // The search is case-sensitive against the table.
                int posicao = Array.IndexOf(caracteres.ToCharArray(), sbValor[sbValor.Length - 1]);
                if (posicao < 0)
                    throw new ArgumentOutOfRangeException("valor", "O caracter não esta correto.");
                if (posicao >= limite)
                    throw new ArgumentOutOfRangeException("valor", "O caracter não esta correto para base ínformada.");

                // The power is computed as a double and then cast, so very large exponents lose
                // precision before the overflow check.
                resultado += posicao * (long)Math.Pow(baseNumerica, expoente);

                // A sum that wraps past long.MaxValue turns negative, and that is reported as an
                // overflow.
                if (resultado < 0)
                    throw new OverflowException();

                sbValor.Remove(sbValor.Length - 1, 1);
                expoente++;
            }
            return resultado;
        }

        /// <summary>
        /// Retorna a String de um valor calculado para a base informada e os caracteres permitidos.
        /// </summary>
        /// <param name="numero">O valor em long da conversão da String informada.</param>
        /// <param name="baseNumerica">A base setada na interface.</param>
        /// <param name="caracteres">Os caracteres que serão retornados.</param>
        private static string DecimalParaBase(long numero, int baseNumerica, string caracteres)
        {
            StringBuilder sbResultado = new StringBuilder();

            // Digits are produced lowest first and inserted at the front. For example, 26 in base
            // 16 gives "1A". Zero or negative numbers give an empty string.
            while (numero > 0)
            {
                int index = (int)(numero % baseNumerica);
                StringBuilder sbInserido = sbResultado.Insert(0, caracteres[index]);
                numero = numero / baseNumerica;
            }

            return sbResultado.ToString();
        }

        #endregion

        /// <summary>
        /// Tipos de codificação.
        /// </summary>
        public enum EncodingType
        {
            ASCII = 0,
            Unicode = 1,
            UTF7 = 2,
            UTF8 = 3,
            UTF32 = 4,
        }

        /// <summary>
        /// Esquemas de numeração para conversão de bases.
        /// </summary>
        public enum NumberingSchemes
        {
            AToZ = 0,
            ZeroToZ = 1,
            AToNine = 2,
        }

        /// <summary>
        /// Tipo de dado de retorno da DropDownList.
        /// </summary>
        public enum dropDownListTipoDado
        {
            Text = 0,
            Value = 1,
            // Other names the DANFE layouts (005) give these two: the UF name (Text) and the code (Value).
            Acronimo = Text, Descricao = Text, ESTADO_MAIUSCULA_POR_SIGLA = Text, EnumNormalString = Text,
            Normal = Text, SIGLA2 = Text, SiglaMaiusculo = Text, String = Text, StringSemQuebredeLinha = Text,
            Texto = Text, TipoTexto = Text, UF = Text, UFBrasil = Text, ZeroPrimeiroCaracter = Text,
            sigla = Text, sigla_2_caracteres = Text, tpString = Text,
            Alfa = Value, AmbienteInt = Value, Caixa_Baixa = Value, Codigo = Value, CodigoNum = Value,
            EnumNormalApenasNumero = Value, Inteiro = Value, NFe_01 = Value, NumStirng = Value,
            Numerico = Value, Numero = Value, SemNomeCampo = Value, Somenteid = Value,
            StringCaixaBaixa = Value, StringComQuebredeLinha = Value, TEXTO_MAIUSCULA = Value,
            TipoDadoNfe = Value, TipoNumerico = Value, TipoNumero = Value, VALOR = Value, Valor = Value,
            _8bytes = Value, codigo_inteiro = Value, doubleTagsNFe = Value, iSString = Value,
            numeroString = Value, numeroTexto = Value, str_D2 = Value, texto = Value, tipoAmbiente = Value,
            tpNumero = Value, valor = Value,
        }
    }
}
