/*
 * Turns a cteProc object of either schema layout into the dsDacte DataSet used to print a CT-e.
 * monta fills one Cabecalho row, then calls parte once for each of five parties, and parte adds a
 * Participante row through atribui. Everything is read through dynamic, so the same code serves
 * both the PL_CTe_104c and PL_CTe_200a model classes. Optional nested values go through
 * GetProperty, which turns any missing step into an empty string, while valor formats decimal
 * strings and CST reduces the ICMS item to a label.
 */
using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using QuaneVia;
using Modelos;

namespace ZentaLio.DORVOTIA.Padrao
{
    class DacteNG
    {
        /// <summary>
        /// Fills dsDacte from a cteProc of either layout: the header row (issuer, numbering, key,
        /// protocol, service value, ICMS and cargo) and a row per party present.
        /// </summary>
        public static DataSet monta(object objeto, byte[] logotipo, TClienteWebR cliente)
        {
            dsDacte ds = new dsDacte();
            dynamic cteProc = objeto;
            // Members read directly through dynamic, such as emit.xNome or ide.nCT, are bound at
            // runtime, so one absent from the object's type throws instead of yielding an empty
            // value.
            dynamic infCte = cteProc.CTe.infCte;

            DataRow drCab = ds.Tables["Cabecalho"].NewRow();
            drCab["logotipo"] = logotipo;
            drCab["emit_nome"] = infCte.emit.xNome;
            drCab["emit_cnpj"] = Conversao.StringToCNPJ(infCte.emit.CNPJ);
            drCab["emit_ie"] = infCte.emit.IE;
            // The address parts go through GetProperty, so a missing enderEmit gives ", - "
            // instead of an exception.
            drCab["emit_endereco"] = GetProperty(infCte.emit, "enderEmit.xLgr") + ", " + GetProperty(infCte.emit, "enderEmit.nro") + " - " + GetProperty(infCte.emit, "enderEmit.xBairro");
            drCab["emit_municipio"] = GetProperty(infCte.emit, "enderEmit.xMun") + " - " + GetProperty(infCte.emit, "enderEmit.UF");
            drCab["emit_cep"] = Conversao.StringToCEP(GetProperty(infCte.emit, "enderEmit.CEP"));
            drCab["modelo"] = infCte.ide.mod;
            drCab["serie"] = infCte.ide.serie;
            drCab["numero"] = infCte.ide.nCT;
            drCab["dhEmi"] = Convert.ToDateTime(infCte.ide.dhEmi).ToString("dd/MM/yyyy HH:mm:ss");
            drCab["CFOP"] = infCte.ide.CFOP + " - " + infCte.ide.natOp;
            drCab["inicio"] = infCte.ide.xMunIni + " - " + infCte.ide.UFIni;
            drCab["termino"] = infCte.ide.xMunFim + " - " + infCte.ide.UFFim;

            // The key without "CTe", in groups of four: "3514 0512 ...".
            string chave = infCte.Id.Replace("CTe", "");
            // Each insert lengthens the string, so the step is 5 and the bound is rechecked every
            // pass; for a 44-digit key spaces go in at 4, 9, …, 49, giving 11 groups with no
            // trailing space.
            for (int i = 4; i < chave.Length; i = i + 5)
                chave = chave.Insert(i, " ");
            drCab["chave"] = chave;
            // Protocol number followed by its receipt time.
            drCab["protocolo"] = cteProc.protCTe.infProt.nProt + " " + Convert.ToDateTime(cteProc.protCTe.infProt.dhRecbto).ToString("dd/MM/yyyy HH:mm:ss");

            drCab["vTPrest"] = valor(infCte.vPrest.vTPrest);
            drCab["vRec"] = valor(infCte.vPrest.vRec);
            // The ICMS Item has a different type per tax situation, and the types without vBC,
            // pICMS or vICMS make GetProperty return "", which valor leaves blank.
            drCab["ICMS"] = CST(infCte.imp.ICMS.Item);
            drCab["vBC"] = valor(GetProperty(infCte.imp.ICMS, "Item.vBC"));
            drCab["pICMS"] = valor(GetProperty(infCte.imp.ICMS, "Item.pICMS"));
            drCab["vICMS"] = valor(GetProperty(infCte.imp.ICMS, "Item.vICMS"));

            if (infCte.infCTeNorm != null && infCte.infCTeNorm.infCarga != null)
            {
                drCab["proPred"] = infCte.infCTeNorm.infCarga.proPred;
                drCab["vCarga"] = valor(infCte.infCTeNorm.infCarga.vCarga);
                // Each measure is appended as "tpMed: qCarga | ", so the text always ends with a
                // separator.
                if (infCte.infCTeNorm.infCarga.infQ != null)
                    foreach (dynamic infQ in infCte.infCTeNorm.infCarga.infQ)
                        drCab["quantidades"] = drCab["quantidades"] + infQ.tpMed + ": " + infQ.qCarga + " | ";
            }
            ds.Tables["Cabecalho"].Rows.Add(drCab);

            parte(ds, "Remetente", infCte.rem, "enderReme");
            parte(ds, "Destinatário", infCte.dest, "enderDest");
            parte(ds, "Expedidor", infCte.exped, "enderExped");
            parte(ds, "Recebedor", infCte.receb, "enderReceb");
            // The Tomador is read from ide.toma4; when that is null, no Tomador row is added.
            parte(ds, "Tomador", infCte.ide.toma4, "enderToma");

            return ds;
        }

        // One Participante row for a party present in the CT-e.
        private static void parte(DataSet ds, string tipo, object obj, string field)
        {
            // A party absent from the CT-e adds no row at all.
            if (obj == null)
                return;
            DataRow row = ds.Tables["Participante"].NewRow();
            row["tipo"] = tipo;
            atribui(obj, ref row, field);
            ds.Tables["Participante"].Rows.Add(row);
        }

        // XML decimals use '.', so they are parsed invariant and shown as "1.234,50".
        private static string valor(string xml)
        {
            // Null or empty gives ""; "1234.5" parses to 1234.5 and is printed with two decimals
            // in the current culture.
            return string.IsNullOrEmpty(xml) ? "" : string.Format("{0:N2}", Convert.ToDecimal(xml, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns "Exibir impostos" for the simple-national type and for CST 00, 20, 90 and
        /// other-state ICMS, a text label for CST 40, 41 or 51, and "" for anything else.
        /// </summary>
        static string CST(object obj)
        {
            string x = "";
            try
            {
                dynamic icms = obj;
                // The simple-national ICMS has no CST member, so it is checked before icms.CST is
                // read.
                if (icms.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_104c.TImpICMSSN) || icms.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_200a.TImpICMSSN))
                    x = "Exibir impostos";
                else
                {
                    dynamic cst = icms.CST;

                    if (cst.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_104c.TImpICMS00CST) || cst.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_200a.TImpICMS00CST))
                        x = "Exibir impostos";

                    if (cst.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_104c.TImpICMS20CST) || cst.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_200a.TImpICMS20CST))
                        x = "Exibir impostos";

                    if (cst.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_104c.TImpICMS45CST) || cst.GetType() == typeof(EnotaCTe.Modelos.MSEFAZ.PL_CTe_200a.TImpICMS45CST))
                    {
                        try
                        {
                            // Comparing a 200a enum value with the 104c enum fails at runtime
                            // binding because the enum types differ, so the catch repeats the test
                            // against the 200a enum.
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
            // Any failure while inspecting the object, or a type matching no branch, leaves the
            // result as "".
            return x;
        }

        private static void atribui(dynamic obj, ref DataRow row, string field)
        {
            // The freight value is always written as "0,00" for every party.
            row["ValorFrete"] = "0,00";
            row["xNome"] = obj.xNome;

            // The complement is added only when present, so "Rua A, 10, Sala 2 - Centro" becomes
            // "Rua A, 10 - Centro" without xCpl.
            row["endereco"] = GetProperty(obj, field + ".xLgr") + ", " + GetProperty(obj, field + ".nro")
                + (!string.IsNullOrEmpty(GetProperty(obj, field + ".xCpl")) ? ", " + GetProperty(obj, field + ".xCpl") : string.Empty)
                + " - " + GetProperty(obj, field + ".xBairro");

            row["municipio"] = GetProperty(obj, field + ".xMun");
            row["uf"] = GetProperty(obj, field + ".UF");
            row["cep"] = Conversao.StringToCEP(GetProperty(obj, field + ".CEP"));

            // A value of 14 or more characters is formatted as CNPJ, a shorter one such as an
            // 11-digit number as CPF; unlike the address parts, a null value here throws.
            row["cnpj"] = obj.CNPJ.ToString().Length >= 14 ? Conversao.StringToCNPJ(obj.CNPJ) : Conversao.StringToCPF(obj.CNPJ);

            row["IE"] = obj.IE;
            row["pais"] = GetProperty(obj, field + ".xPais");
            row["email"] = obj.email;
        }

        /// <summary>
        /// Reads a two-step path such as "enderEmit.CEP" by reflection, first the property on item
        /// and then the one on its value; a missing property or a null at either step is caught and
        /// returns "".
        /// </summary>
        private static string GetProperty(dynamic item, string atributo)
        {
            try
            {
                string[] atributos = atributo.Split('.');
                PropertyInfo propertyInfo = item.GetType().GetProperty(atributos[0]);
                var propriedade = propertyInfo.GetValue(item, null);
                // Only the first two segments of the path are used; any further ones are ignored.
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
