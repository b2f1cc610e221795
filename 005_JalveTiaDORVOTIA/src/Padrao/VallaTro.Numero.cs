using QuaneVia;


namespace JalveTia.DORVOTIA.Padrao
{

    public partial class VallaTro
    {
        /// <summary>
        /// Formata o número mantendo a mesma quantidade de casas decimais informada
        /// </summary>
        private static string QuantidadeDecimais(string pNumero)
        {
            string[] decimais = pNumero.Split('.');

            int length = 0;

            // Without a '.', no decimal places are shown.
            if (decimais.Length > 1)
            {
                length = decimais[1].Length;
            }

            // "1234.50" keeps two decimals; separators follow the current culture.
            string teste = string.Format("{0:N" + length + "}", Conversao.StringToDouble(pNumero));

            return teste;
        }

    }
}
