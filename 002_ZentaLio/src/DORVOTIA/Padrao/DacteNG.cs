using System;
using System.Data;
using System.Reflection;
using QuaneVia;

namespace ZentaLio.DORVOTIA.Padrao
{
    class DacteNG
    {
        /// <summary>
        /// Turns the ICMS group into printout text: simple-national, 00, 20, 90 and other-state
        /// groups give "Exibir impostos", group 45 gives its exempt, non-taxed or deferred label,
        /// and anything else or any failure gives an empty string.
        /// </summary>
        static string CST(object obj)
        {
            string x = "";
            try
            {
                dynamic icms = obj;
                if (icms.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_104c.TImpICMSSN) || icms.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_200a.TImpICMSSN))
                    x = "Exibir impostos";
                else
                {
                    // Reached only for non simple-national groups; an object without a CST member
                    // throws here and the outer catch returns the empty string.
                    dynamic cst = icms.CST;

                    if (cst.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_104c.TImpICMS00CST) || cst.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_200a.TImpICMS00CST))
                        x = "Exibir impostos";

                    if (cst.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_104c.TImpICMS20CST) || cst.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_200a.TImpICMS20CST))
                        x = "Exibir impostos";

                    if (cst.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_104c.TImpICMS45CST) || cst.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_200a.TImpICMS45CST))
                    {
                        try
                        {
                            // Comparing a dynamic value against the other layout's enum throws, so
                            // each check is tried first for the 104c layout and the catch retries
                            // with 200a.
                            if (cst == EnotaCTe.Modelos.MSEFAZ.PL_CTe_104c.TImpICMS45CST.Item40)
                                x = "40 - Isenta";
                        }
                        catch
                        {
                            if (cst == EnotaCTe.Modelos.MSEFAZ.PL_CTe_200a.TImpICMS45CST.Item40)
                                x = "40 - Isenta";
                        }
                        try
                        {
                            if (cst == EnotaCTe.Modelos.MSEFAZ.PL_CTe_104c.TImpICMS45CST.Item41)
                                x = "41 - Não tributada";
                        }
                        catch
                        {
                            if (cst == EnotaCTe.Modelos.MSEFAZ.PL_CTe_200a.TImpICMS45CST.Item41)
                                x = "41 - Não tributada";
                        }
                        try
                        {
                            if (cst == EnotaCTe.Modelos.MSEFAZ.PL_CTe_104c.TImpICMS45CST.Item51)
                                x = "51 - Diferido";
                        }
                        catch
                        {
                            if (cst == EnotaCTe.Modelos.MSEFAZ.PL_CTe_200a.TImpICMS45CST.Item51)
                                x = "51 - Diferido";
                        }
                    }

                    if (cst.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_104c.TImpICMS90CST) || cst.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_200a.TImpICMS90CST))
                        x = "Exibir impostos";

                    if (cst.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_104c.TImpICMSOutraUFCST) || cst.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_200a.TImpICMSOutraUFCST))
                        x = "Exibir impostos";
                }
            }
            catch (Exception)
            { }
            return x;
        }

        private static void atribui(dynamic obj, ref DataRow row, string field)
        {
            row["ValorFrete"] = "0,00";
            row["xNome"] = obj.xNome;

            // The complement and its separator are added only when non-empty, e.g. "Rua A, 10,
            // Sala 2 - Centro" or "Rua A, 10 - Centro"; a missing street or number still leaves
            // the commas.
            row["endereco"] = GetProperty(obj, field + ".xLgr") + ", " + GetProperty(obj, field + ".nro")
                + (!string.IsNullOrEmpty(GetProperty(obj, field + ".xCpl")) ? ", " + GetProperty(obj, field + ".xCpl") : string.Empty)
                + " - " + GetProperty(obj, field + ".xBairro");

            row["municipio"] = GetProperty(obj, field + ".xMun");
            row["uf"] = GetProperty(obj, field + ".UF");
            row["cep"] = Conversao.FormataCEP(GetProperty(obj, field + ".CEP"));

            // Fourteen or more characters are formatted as a company number, anything shorter as a
            // personal one; a null CNPJ throws here, since this line has no catch.
            row["cnpj"] = obj.CNPJ.ToString().Length >= 14 ? Conversao.FormataCNPJ(obj.CNPJ) : Conversao.FormataCPF(obj.CNPJ);

            row["IE"] = obj.IE;
            row["pais"] = GetProperty(obj, field + ".xPais");
            row["email"] = obj.email;
        }

        /// <summary>
        /// Reads exactly two levels, e.g. "enderToma.xMun"; deeper parts are ignored, and a missing
        /// property or null value at either level gives an empty string.
        /// </summary>
        private static string GetProperty(dynamic item, string atributo)
        {
            try
            {
                string[] atributos = atributo.Split('.');
                PropertyInfo propertyInfo = item.GetType().GetProperty(atributos[0]);
                var propriedade = propertyInfo.GetValue(item, null);
                PropertyInfo nextPropertyInfo = propriedade.GetType().GetProperty(atributos[1]);
                string resposta = nextPropertyInfo.GetValue(propriedade, null).ToString();
                return resposta;
            }
            catch
            {
                return String.Empty;
            }
        }
    }
}
