/*
 * Flattens one processed NFe document (TNfeProc) into the tables of a dsDanfe DataSet. It adds one
 * row each to Emitente, Destinatario, Fatura, Duplicata, ISSQNtot and Transportador, and one
 * Produtos row per det item. Values are stored as display text already shaped for Brazilian
 * Portuguese: masked CNPJ/CPF, CEP and phone, dd/MM/yyyy dates, N2 amounts and dotted access keys.
 * The method first forces the thread culture to pt-BR, and later steps depend on that, since zero
 * amounts are recognised by their "0,00" text. Free-text columns are built by appending fragments
 * to one reused string s, and any exception ends in a single catch that wraps it.
 */
using System;
using System.Data;
using EnotaNFe.Modelos.MSEFAZ.PL_006s;
using System.Resources;
using QuaneVia;
using Modelos;

namespace JalveTia.DORVOTIA.ALSAREX
{
    public partial class VallaTro
    {

        /// <summary>
        /// Builds and returns a new dsDanfe on each call; the only state left behind is the thread
        /// culture, which stays pt-BR after return. NFeProc.NFe.infNFe and its emit, ide, dest,
        /// total and transp groups are read without null tests, so the note must contain them.
        /// Optional parts such as protNFe, cobr, infAdic, entrega, retirada, ISSQNtot, transporta
        /// and vol are tested before use. logotipo is stored unchanged, and cliente may be null.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, byte[] logotipo, TClienteWebR cliente)
        {
            //Retorna os dados como DataSet para serem usados no Relatorio do Crystal           

            string s;
            // The whole build runs in one try block. The caller gets either a complete DataSet or
            // the wrapping exception, never a partially filled one.
            try
            {
                // Tables and columns are addressed by name from here on. A name absent from the
                // dsDanfe schema fails at that statement and ends in the catch block.
                dsDanfe ds = new dsDanfe();

                #region Aplica a cultura padrão quando não foi ela definida corretamente




                // Only the culture name is compared. When it differs, both the formatting culture
                // and the UI culture of the current thread are replaced and are not restored
                // later. Everything below relies on this: N2 renders 1234.5 as "1.234,50",
                // Convert.ToDateTime parses with this culture, and the "0,00" tests in the product
                // section match only pt-BR output.
                if (System.Threading.Thread.CurrentThread.CurrentCulture.Name != "pt-BR")
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pt-BR");
                }

                #endregion


                #region Dados da Emitente
                // The Emitente row also carries the note number, protocol, both keys, the ICMS
                // totals, the logo and the additional-information text. It is filled through this
                // region and the next, and added to its table only at the end of the second.
                DataRow rowEmitente = ds.Tables["Emitente"].NewRow();

                s = NFeProc.NFe.infNFe.emit.Item;
                // The mask is chosen by trimmed length: 14 or more characters are formatted as a
                // CNPJ, and anything shorter, such as an 11-character value, as a CPF. The
                // recipient and the carrier repeat the same rule.
                rowEmitente["CNPJ"] = s.Trim().Length >= 14 ? Conversao.StringToCNPJ(s) : Conversao.StringToCPF(s);
                rowEmitente["IE"] = NFeProc.NFe.infNFe.emit.IE;
                rowEmitente["IEST"] = NFeProc.NFe.infNFe.emit.IEST;
                rowEmitente["xNome"] = NFeProc.NFe.infNFe.emit.xNome;
                rowEmitente["xLgr"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // A non-blank number is stored with a leading comma so the report can print it
                // straight after the street, giving ",10" for number 10. A blank number leaves the
                // column empty.
                rowEmitente["nro"] = NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? "," + NFeProc.NFe.infNFe.emit.enderEmit.nro : "";
                rowEmitente["xCpl"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                rowEmitente["xBairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                rowEmitente["xMun"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                // UF is converted with the String option of EnumToString, while the ide codes in
                // the next region use NumStirng.
                rowEmitente["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.String);
                // CEP and phone are checked for null and then for blank before formatting, and
                // both cases store an empty string. A present phone also gets the "Fone: " prefix
                // in front of the formatted number.
                rowEmitente["CEP"] = NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "" : "";
                rowEmitente["Fone"] = NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Fone: " + Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "" : "";

                // The column gets "DORVOTIA3" when cliente is null or all three entries
                // "DanfeWeb", "Classeweb" and "Site" are null. Any one of them present leaves it
                // empty.
                rowEmitente["IMAGEM_LOGOTIPO"] = !(cliente != null && (cliente.ListaAplicacoes["DanfeWeb"] != null || cliente.ListaAplicacoes["Classeweb"] != null || cliente.ListaAplicacoes["Site"] != null)) ? "DORVOTIA3" : string.Empty;


                // Every row created in this method gets the constant 1 in IdUsuario.
                rowEmitente["IdUsuario"] = 1;
                #endregion

                #region Dados Emissao NFe

                // The number is left-padded to nine characters and split into three groups of
                // three. For example nNF "1234" becomes "000001234" and then "000.001.234". A
                // value longer than nine characters shows only its first nine in the groups.
                s = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                rowEmitente["NNF"] = s.Substring(0, 3) + "." + s.Substring(3, 3) + "." + s.Substring(6, 3);

                // serie is padded to three characters, so "1" prints as "001"; longer values are
                // kept as they are.
                rowEmitente["serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                rowEmitente["tpAmb"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.NumStirng);
                rowEmitente["tpEmis"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.NumStirng);
                rowEmitente["tpNF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.NumStirng);
                // With a protocol, the column holds its number and the ToString text of the
                // receipt time joined by " - ". Without protNFe it is empty.
                rowEmitente["cStatRetorno"] = NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " - " + NFeProc.protNFe.infProt.dhRecbto.ToString();
                // The key comes from GeraChave, and a dot is then inserted at index 4, 9, 14 and
                // so on up to 39, eight dots in all. The first 32 characters end up in groups of
                // four and the rest stays unbroken, which for a 44-character key leaves a
                // 12-character tail. A key shorter than 32 characters makes Insert throw.
                s = GeraChave(NFeProc.NFe);
                for (int i = 4; i < 42; i = i + 5)
                    s = s.Insert(i, ".");
                rowEmitente["chNFe"] = s;
                rowEmitente["natOp"] = NFeProc.NFe.infNFe.ide.natOp;
                // dEmi is parsed by Convert.ToDateTime under the pt-BR culture and reprinted day
                // first as dd/MM/yyyy. A yyyy-MM-dd value is reordered this way, and the time part
                // is dropped.
                rowEmitente["dhEmi"] = Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dEmi).ToString("dd/MM/yyyy");
                // The entry/exit date is optional: null, empty or whitespace leaves the column
                // empty instead of being parsed. hSaiEnt is copied as text, unformatted.
                rowEmitente["dhSaiEnt"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dSaiEnt).ToString("dd/MM/yyyy");
                rowEmitente["hSaiEnt"] = NFeProc.NFe.infNFe.ide.hSaiEnt;
                // The Id attribute loses every "NFe" occurrence, then dots go in at 4, 9 and so on
                // up to 49, ten dots in all. A 44-character key comes out as eleven groups of
                // four. The result is stored in the infAdFisco column, while the
                // infAdic.infAdFisco remarks are appended to infCpl further down.
                s = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                for (int i = 4; i < 50; i = i + 5)
                    s = s.Insert(i, ".");
                rowEmitente["infAdFisco"] = s;

                // Totais do ICMS
                rowEmitente["vBC"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                // Each total goes through Conversao.StringToDouble and is reprinted with N2, which
                // means two decimals with pt-BR grouping. A total of 1234.5 displays as
                // "1.234,50", and every amount column in this method follows the same pattern.
                rowEmitente["vICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                rowEmitente["vBCST"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                rowEmitente["vST"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                rowEmitente["vProd"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                rowEmitente["vFrete"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                rowEmitente["vSeg"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                rowEmitente["vDesc"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                rowEmitente["vOutro"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                rowEmitente["vIPI"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                rowEmitente["vNF"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));

                // The logo bytes go into the row exactly as passed. Nothing here resizes or
                // inspects them.
                rowEmitente["Logotipo"] = logotipo;

                // s is cleared here to start the infCpl text. From this point on, fragments are
                // only appended to it.
                s = "";
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    // ItemsElementName is walked in parallel with Items by index. Each reboque
                    // entry appends its plate, RNTC and UF, followed by ", ". veicTransp entries
                    // are skipped here and are handled in the carrier section.
                    for (int i = 0; i < NFeProc.NFe.infNFe.transp.ItemsElementName.Length; i++)
                    {
                        if (NFeProc.NFe.infNFe.transp.ItemsElementName[i] == ItemsChoiceType5.reboque)
                        {
                            s = s + "Cons.patente " + ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).placa;
                            s = s + " Certif.aprovação " + ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).RNTC;
                            s = s + " Local " + Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).UF, Conversao.dropDownListTipoDado.String) + ", ";
                        }
                    }
                }

                //Informação Adicional do Contribuinte
                s += (NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl : "");

                //Informação do Local de Entrega
                s += (NFeProc.NFe.infNFe.entrega == null ? "" : " Local de entrega :" + NFeProc.NFe.infNFe.entrega.xLgr + ", NO " + NFeProc.NFe.infNFe.entrega.nro + ", NO " + NFeProc.NFe.infNFe.entrega.xCpl + " BAIRRO " + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.String));

                //Informação do Local de Retirada
                s += (NFeProc.NFe.infNFe.retirada == null ? "" : " Local de retirada :" + NFeProc.NFe.infNFe.retirada.xLgr + ", NO " + NFeProc.NFe.infNFe.retirada.nro + ", NO " + NFeProc.NFe.infNFe.retirada.xCpl + " BAIRRO " + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.String));


                //Informação Adicional do Fisco
                s += (NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "\n\r\n\rInformações adicionais ao fisco: " + NFeProc.NFe.infNFe.infAdic.infAdFisco : "" : "");


                // The fiscal remarks were prefixed with two "\n\r" pairs, and this replace turns
                // every "\n\r" in the whole text, including any inside infCpl, into ", ". For
                // example, infCpl "A" with fiscal remark "B" gives "A, , Informações adicionais ao
                // fisco: B". Delivery and pickup places, each with its own label, sit between the
                // two when present.
                rowEmitente["infCpl"] = s.Replace("\n\r", ", ");
                // The row is added only now, after every Emitente column is set, so the table ends
                // with exactly one row.
                ds.Tables["Emitente"].Rows.Add(rowEmitente);

                #endregion

                #region Dados Destinatario
                // One Destinatario row is built. dest.Item follows the same 14-character CNPJ/CPF
                // rule as the emitter.
                DataRow rowEnderDest = ds.Tables["Destinatario"].NewRow();
                rowEnderDest["IdUsuario"] = 1;
                s = NFeProc.NFe.infNFe.dest.Item;
                rowEnderDest["CNPJ"] = s.Trim().Length >= 14 ? Conversao.StringToCNPJ(s) : Conversao.StringToCPF(s);
                rowEnderDest["xNome"] = NFeProc.NFe.infNFe.dest.xNome;


                // 20/02/2015 - Correção para aplicar o complemento do endereço
                s = NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "";
                // Street, number and complement are joined into the single xLgr column, and a null
                // or blank number or complement is left out. xLgr "Rua A", nro "10" and xCpl
                // "Fundos" give "Rua A, NO 10 - Fundos"; without a complement the result is "Rua
                // A, NO 10". A null street starts the text empty.
                s += NFeProc.NFe.infNFe.dest.enderDest.nro != null ? (NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", NO " + NFeProc.NFe.infNFe.dest.enderDest.nro : "") : "";
                s += NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? (NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "") : "";
                rowEnderDest["xLgr"] = s;

                rowEnderDest["xBairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                rowEnderDest["xMun"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                rowEnderDest["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.String);
                // CEP and phone go to the formatters directly, without the null and blank checks
                // used for the emitter.
                rowEnderDest["CEP"] = Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                rowEnderDest["Fone"] = Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                rowEnderDest["IE"] = NFeProc.NFe.infNFe.dest.IE;

                ds.Tables["Destinatario"].Rows.Add(rowEnderDest);
                #endregion

                #region Dados Fatura
                // One Fatura row is always added. indPag maps to fixed labels padded with trailing
                // spaces, and any other value leaves the indPag column unset, so it stays DBNull.
                DataRow rowFatura = ds.Tables["Fatura"].NewRow();
                rowFatura["IdUsuario"] = 1;
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0:
                        rowFatura["indPag"] = "Pagamento à vista      ";
                        break;
                    case TNFeInfNFeIdeIndPag.Item1:
                        rowFatura["indPag"] = "Pagamento à prazo      ";
                        break;
                    case TNFeInfNFeIdeIndPag.Item2:
                        rowFatura["indPag"] = "Outras                 ";
                        break;
                }

                // Invoice number and amounts are filled only when both cobr and cobr.fat exist.
                // Otherwise the row carries just IdUsuario and indPag.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        rowFatura["nFat"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        rowFatura["vOrig"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        rowFatura["vDesc"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        rowFatura["vLiq"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }
                ds.Tables["Fatura"].Rows.Add(rowFatura);
                #endregion

                #region Dados Duplicata
                DataRow rowDup = ds.Tables["Duplicata"].NewRow();
                // These eight strings collect installments into two column sets, d1 and d2. Each
                // set holds number, code, due date and amount as lists separated by ", ".
                string rowD1N = "", rowD1C = "", rowD1V = "", rowD1VL = "", rowD2N = "", rowD2C = "", rowD2V = "", rowD2VL = "";

                rowDup["IdUsuario"] = 1;
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // i numbers installments from 1 and is advanced only inside the i <= 24
                        // branch, so once it reaches 25 every remaining duplicate is skipped. The
                        // denominator is always the full dup.Length. Only tpImp Item1 and Item2
                        // have cases; any other print type leaves every duplicate column unset.
                        int i = 1;
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case TNFeInfNFeIdeTpImp.Item1:
                                foreach (TNFeInfNFeCobrDup dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (i <= 24)
                                    {
                                        // In the Item1 layout, odd positions go to d1 and even
                                        // ones to d2, so three installments give d1N "1/3, 3/3, "
                                        // and d2N "2/3, ". The i++ inside the expression prints
                                        // the current value and then increments. An empty dVenc
                                        // still adds an empty date slot, which keeps the four
                                        // lists aligned.
                                        if (i % 2 != 0)
                                        {
                                            rowD1N += i++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + ", ";
                                            rowD1C += dup.nDup + ", ";
                                            rowD1V += (dup.dVenc != "" ? (Convert.ToDateTime(dup.dVenc)).ToString("dd/MM/yyyy") : "") + ", ";
                                            rowD1VL += string.Format("{0:N2}", Conversao.StringToDouble(dup.vDup)) + ", ";
                                        }
                                        else
                                        {
                                            rowD2N += i++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + ", ";
                                            rowD2C += dup.nDup + ", ";
                                            rowD2V += (dup.dVenc != "" ? (Convert.ToDateTime(dup.dVenc)).ToString("dd/MM/yyyy") : "") + ", ";
                                            rowD2VL += string.Format("{0:N2}", Conversao.StringToDouble(dup.vDup)) + ", ";
                                        }
                                    }
                                }
                                // All eight columns are written even when empty; a single
                                // installment leaves the d2 columns as empty strings.
                                rowDup["d1N"] = rowD1N;
                                rowDup["d1C"] = rowD1C;
                                rowDup["d1V"] = rowD1V;
                                rowDup["d1VL"] = rowD1VL;
                                rowDup["d2N"] = rowD2N;
                                rowDup["d2C"] = rowD2C;
                                rowDup["d2V"] = rowD2V;
                                rowDup["d2VL"] = rowD2VL;
                                break;

                            case TNFeInfNFeIdeTpImp.Item2:
                                // In the Item2 layout, each installment becomes one line of d1N,
                                // "i/n nDup date amount". "\n\r" is placed between lines but not
                                // after the last one, so two installments give two lines joined by
                                // one break. This text is not passed through the ", " replacement
                                // used for infCpl.
                                foreach (TNFeInfNFeCobrDup dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (i <= 24)
                                    {
                                        if (rowD1N.Trim() != "")
                                        {
                                            rowD1N = rowD1N + "\n\r";
                                        }
                                        rowD1N += i++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " " + dup.nDup + " " + (dup.dVenc != "" ? Convert.ToDateTime(dup.dVenc).ToString("dd/MM/yyyy") : "") + " " + string.Format("{0:N2}", Conversao.StringToDouble(dup.vDup));
                                    }
                                }

                                // Only d1N is written in this layout, and the other seven
                                // duplicate columns remain unset.
                                rowDup["d1N"] = rowD1N;
                                break;
                        }
                    }
                }
                ds.Tables["Duplicata"].Rows.Add(rowDup);
                #endregion

                #region Dados ISSQNtot
                // ISSQNtot always gets one row. The municipal registration and the service totals
                // are filled only when the note has ISSQNtot, so IM is read from the emitter only
                // in that case.
                DataRow rowIsqsqn = ds.Tables["ISSQNtot"].NewRow();

                rowIsqsqn["IdUsuario"] = 1;
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    rowIsqsqn["IM"] = NFeProc.NFe.infNFe.emit.IM;
                    rowIsqsqn["vServ"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    rowIsqsqn["vBC"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    rowIsqsqn["vISS"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }
                ds.Tables["ISSQNtot"].Rows.Add(rowIsqsqn);
                #endregion

                #region Dados Transportador


                DataRow rowTransportador = ds.Tables["Transportador"].NewRow();
                rowTransportador["IdUsuario"] = 1;

                // s1 starts empty, so a modFrete value outside 0, 1, 2 and 9 stores an empty
                // string rather than DBNull. s1 is reused later for the volume species list.
                string s1 = "";

                switch (NFeProc.NFe.infNFe.transp.modFrete)
                {
                    case TNFeInfNFeTranspModFrete.Item0:
                        s1 = "0 Por conta do emitente";
                        break;
                    case TNFeInfNFeTranspModFrete.Item1:
                        s1 = "1 Por conta do destinatário";
                        break;
                    case TNFeInfNFeTranspModFrete.Item2:
                        s1 = "2 Por conta de terceiros";
                        break;
                    case TNFeInfNFeTranspModFrete.Item9:
                        s1 = "9 Sem transporte";
                        break;
                }

                rowTransportador["modFrete"] = s1;



                // Carrier data is optional. Its document goes through the 14-character CNPJ/CPF
                // rule only when Item is set, and UF is written only when UFSpecified says the
                // element was present.
                if (NFeProc.NFe.infNFe.transp.transporta != null)
                {
                    rowTransportador["xNome"] = NFeProc.NFe.infNFe.transp.transporta.xNome;  //2014-11-01 Correção para impressão correta do nome do transporte no Danfe conforme manual

                    if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                    {
                        s = NFeProc.NFe.infNFe.transp.transporta.Item;
                        rowTransportador["CNPJ"] = s.Trim().Length >= 14 ? Conversao.StringToCNPJ(s) : Conversao.StringToCPF(s);
                    }
                    rowTransportador["xEnder"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    rowTransportador["xMun"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                    if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                    {
                        rowTransportador["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.String);
                    }
                    rowTransportador["IE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }


                // Only the first Items entry is examined here; if it is a veicTransp, its plate,
                // RNTC and UF fill the vehicle columns. Trailer entries were already written into
                // infCpl above.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == ItemsChoiceType5.veicTransp)
                    {
                        rowTransportador["placa"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                        rowTransportador["RNTC"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                        rowTransportador["UFV"] = Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF, Conversao.dropDownListTipoDado.String);
                    }
                }

                // For each volume, the six fields are appended to parallel lists, each entry
                // followed by ", ". Two volumes with quantities 3 and 5 give qVol "3, 5, ". Gross
                // and net weights pass through StringToDouble and N2.
                if (NFeProc.NFe.infNFe.transp.vol != null)
                {
                    s = "";
                    s1 = "";
                    string s2 = "";
                    string s3 = "";
                    string s4 = "";
                    string s5 = "";
                    foreach (TNFeInfNFeTranspVol vol in NFeProc.NFe.infNFe.transp.vol)
                    {
                        s = s + vol.qVol + ", ";
                        s1 = s1 + vol.esp + ", ";
                        s2 = s2 + vol.marca + ", ";
                        s3 = s3 + vol.nVol + ", ";
                        s4 = s4 + String.Format("{0:N2}", Conversao.StringToDouble(vol.pesoB)) + ", ";
                        s5 = s5 + String.Format("{0:N2}", Conversao.StringToDouble(vol.pesoL)) + ", ";
                    }
                    rowTransportador["qVol"] = s;
                    rowTransportador["esp"] = s1;
                    rowTransportador["marca"] = s2;
                    rowTransportador["nVol"] = s3;
                    rowTransportador["pesoB"] = s4;
                    rowTransportador["pesoL"] = s5;
                }
                ds.Tables["Transportador"].Rows.Add(rowTransportador);
                #endregion

                #region Dados dos Produtos
                // Each det item gets one Produtos row, in document order. s starts as the product
                // description xProd and collects every extra fragment below. The whole text is
                // stored in infAdProd at the end, so xProd has no column of its own here.
                foreach (TNFeInfNFeDet nfeInfNFeDet in NFeProc.NFe.infNFe.det)
                {
                    DataRow rowProdutos = ds.Tables["Produtos"].NewRow();
                    rowProdutos["IdUsuario"] = 1;
                    rowProdutos["cProd"] = nfeInfNFeDet.prod.cProd;
                    s = nfeInfNFeDet.prod.xProd;
                    rowProdutos["NCM"] = nfeInfNFeDet.prod.NCM;
                    rowProdutos["CFOP"] = Conversao.EnumToString(nfeInfNFeDet.prod.CFOP);
                    rowProdutos["uCom"] = nfeInfNFeDet.prod.uCom;
                    rowProdutos["qCom"] = String.Format("{0:N2}", Conversao.StringToDouble(nfeInfNFeDet.prod.qCom));
                    rowProdutos["vUnCom"] = String.Format("{0:N2}", Conversao.StringToDouble(nfeInfNFeDet.prod.vUnCom));
                    rowProdutos["vProd"] = String.Format("{0:N2}", Conversao.StringToDouble(nfeInfNFeDet.prod.vProd));
                    rowProdutos["vDesc"] = String.Format("{0:N2}", Conversao.StringToDouble(nfeInfNFeDet.prod.vDesc));
                    // vBCST and vICMSST are reset for each item and are set only by ICMS groups
                    // that report substitution values; they feed the substitution note further
                    // down. s2 holds the origin code that prefixes CST.
                    string vBCST = "";
                    string vICMSST = "";
                    string s2;
                    // The ICMS group is expected at imposto.Items[0] and is matched by exact
                    // runtime type, one branch per group. Every branch writes CST as origin
                    // followed by CST, or by CSOSN for the Simples Nacional groups. Groups 00, 20
                    // and 51 add base, rate and ICMS; 10, 70, 90, Part and SN900 also add the
                    // substitution base and value. Group 30 gives only the substitution pair, and
                    // 40, 60, ST, SN101, SN102, SN201, SN202 and SN500 give only CST. An unmatched
                    // group leaves all these columns unset.
                    if (nfeInfNFeDet.imposto.Items[0].GetType() == typeof(TNFeInfNFeDetImpostoICMS))
                    {
                        if (((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            s2 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).orig, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["CST"] = s2 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).CST, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["vBC"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vBC));
                            rowProdutos["pICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).pICMS));
                            rowProdutos["vICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vICMS));
                        }
                        else
                        if (((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                        {
                            s2 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).orig, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["CST"] = s2 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).CST, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["vBC"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vBC));
                            rowProdutos["pICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).pICMS));
                            rowProdutos["vICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vICMS));
                            rowProdutos["vICMSST"] = vICMSST = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vICMSST));
                            rowProdutos["vBCST"] = vBCST = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vBCST));
                        }
                        else
                        if (((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                        {
                            s2 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).orig, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["CST"] = s2 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).CST, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["vBC"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vBC));
                            rowProdutos["pICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).pICMS));
                            rowProdutos["vICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vICMS));
                        }
                        else
                        if (((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                        {
                            // Group 30 writes no own-operation base, rate or ICMS, so those
                            // columns stay unset for the item; only the substitution pair is
                            // filled, which can trigger the note below.
                            s2 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).orig, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["CST"] = s2 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).CST, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["vICMSST"] = vICMSST = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vICMSST));
                            rowProdutos["vBCST"] = vBCST = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vBCST));
                        }
                        else
                        if (((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                        {
                            s2 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).orig, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["CST"] = s2 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).CST, Conversao.dropDownListTipoDado.NumStirng);
                        }
                        else
                        if (((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                        {
                            s2 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).orig, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["CST"] = s2 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).CST, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["vBC"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vBC));
                            rowProdutos["pICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).pICMS));
                            rowProdutos["vICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vICMS));
                        }
                        else
                        if (((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                        {
                            s2 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).orig, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["CST"] = s2 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).CST, Conversao.dropDownListTipoDado.NumStirng);
                        }
                        else
                        if (((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                        {
                            s2 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).orig, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["CST"] = s2 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).CST, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["vBC"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vBC));
                            rowProdutos["pICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).pICMS));
                            rowProdutos["vICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vICMS));
                            rowProdutos["vICMSST"] = vICMSST = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vICMSST));
                            rowProdutos["vBCST"] = vBCST = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vBCST));
                        }
                        else
                        if (((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                        {
                            s2 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).orig, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["CST"] = s2 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).CST, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["vBC"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vBC));
                            rowProdutos["pICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).pICMS));
                            rowProdutos["vICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vICMS));
                            rowProdutos["vICMSST"] = vICMSST = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vICMSST));
                            rowProdutos["vBCST"] = vBCST = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vBCST));
                        }
                        else
                        if (((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSPart))
                        {
                            s2 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).orig, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["CST"] = s2 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).CST, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["vBC"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vBC));
                            rowProdutos["pICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).pICMS));
                            rowProdutos["vICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vICMS));
                            rowProdutos["vICMSST"] = vICMSST = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vICMSST));
                            rowProdutos["vBCST"] = vBCST = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vBCST));
                        }
                        else
                        if (((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSST))
                        {
                            s2 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).orig, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["CST"] = s2 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).CST, Conversao.dropDownListTipoDado.NumStirng);
                        }
                        else
                        if (((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN101))
                        {
                            s2 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).orig, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["CST"] = s2 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).CSOSN, Conversao.dropDownListTipoDado.NumStirng);

                        }
                        else
                        if (((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN102))
                        {
                            s2 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).orig, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["CST"] = s2 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).CSOSN, Conversao.dropDownListTipoDado.NumStirng);
                        }
                        else
                        if (((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN201))
                        {
                            s2 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).orig, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["CST"] = s2 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).CSOSN, Conversao.dropDownListTipoDado.NumStirng);
                        }
                        else
                        if (((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN202))
                        {
                            s2 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).orig, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["CST"] = s2 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).CSOSN, Conversao.dropDownListTipoDado.NumStirng);
                        }
                        else
                        if (((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN500))
                        {
                            s2 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).orig, Conversao.dropDownListTipoDado.NumStirng);
                            rowProdutos["CST"] = s2 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).CSOSN, Conversao.dropDownListTipoDado.NumStirng);
                        }
                        else
                        if (((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN900))
                        {
                            s2 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).orig, Conversao.dropDownListTipoDado.NumStirng);

                            rowProdutos["CST"] = s2 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).CSOSN, Conversao.dropDownListTipoDado.NumStirng);
                            // SN900 is the only Simples Nacional group here that fills value
                            // columns, both its own ICMS and the substitution pair.
                            rowProdutos["vBC"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vBC));
                            rowProdutos["pICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).pICMS));
                            rowProdutos["vICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vICMS));
                            rowProdutos["vICMSST"] = vICMSST = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vICMSST));
                            rowProdutos["vBCST"] = vBCST = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)(((TNFeInfNFeDetImpostoICMS)nfeInfNFeDet.imposto.Items[0]).Item)).vBCST));
                        }
                    }
                    // IPI is read only from imposto.Items[1], when the item has a second entry of
                    // type IPI with an IPITrib body, and vIPI is always written in that case. pIPI
                    // is taken from the second element of IPITrib's choice items when its first
                    // element name is vBC. Any other first element leaves pIPI unset.
                    if (nfeInfNFeDet.imposto.Items.Length > 1)
                    {
                        if (nfeInfNFeDet.imposto.Items[1].GetType() == typeof(TNFeInfNFeDetImpostoIPI))
                        {
                            if (((TNFeInfNFeDetImpostoIPI)nfeInfNFeDet.imposto.Items[1]).Item.GetType() == typeof(TNFeInfNFeDetImpostoIPIIPITrib))
                            {
                                rowProdutos["vIPI"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)nfeInfNFeDet.imposto.Items[1]).Item).vIPI));
                                if (((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)nfeInfNFeDet.imposto.Items[1]).Item).ItemsElementName != null)
                                {
                                    if (((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)nfeInfNFeDet.imposto.Items[1]).Item).ItemsElementName[0] == ItemsChoiceType.vBC)
                                    {
                                        rowProdutos["pIPI"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)nfeInfNFeDet.imposto.Items[1]).Item).Items[1]));
                                    }
                                }
                            }
                        }
                    }
                    // The substitution note is appended only when both values were set by an ICMS
                    // branch and neither equals the pt-BR zero text "0,00". A base of 100 and a
                    // value of 18 add " * BASE ICMS 100,00 VALOR ICMS SUBSTITUIÇÃO 18,00".
                    if (vBCST != "")
                    {
                        if (vICMSST != "")
                        {
                            if (vBCST != "0,00")
                            {
                                if (vICMSST != "0,00")
                                {
                                    s = s + " * BASE ICMS " + vBCST + " VALOR ICMS SUBSTITUIÇÃO " + vICMSST;
                                }
                            }
                        }
                    }



                    // vUnCom and vUnTrib are compared as strings, so "10.00" against "10.0" counts
                    // as different. That appends the taxable unit value and its unit, for example
                    // " Valor do produto para o cálculo do ICMS e IPI 10,00 por: UN".
                    if (nfeInfNFeDet.prod.vUnCom != nfeInfNFeDet.prod.vUnTrib)
                    {
                        s = s + " Valor do produto para o cálculo do ICMS e IPI " + String.Format("{0:N2}", Conversao.StringToDouble(nfeInfNFeDet.prod.vUnTrib)) + " por: " + nfeInfNFeDet.prod.uTrib;
                    }

                    // The order reference is appended as " - Pedido X" when xPed is set, followed
                    // by " Item N" for nItemPed. Without xPed, the item number is preceded by ",
                    // ". For example, xPed "P1" with item "2" gives " - Pedido P1 Item 2", and the
                    // item alone gives ",  Item 2".
                    if (!string.IsNullOrWhiteSpace(nfeInfNFeDet.prod.xPed))
                    {
                        s = s + " - Pedido " + nfeInfNFeDet.prod.xPed;
                    }
                    if (!string.IsNullOrWhiteSpace(nfeInfNFeDet.prod.nItemPed))
                    {
                        if (string.IsNullOrWhiteSpace(nfeInfNFeDet.prod.xPed))
                        {
                            s += ", ";
                        }
                        s = s + " Item " + nfeInfNFeDet.prod.nItemPed;
                    }

                    // Additional product information is appended after " - ", with its "\n\r"
                    // pairs turned into ", ". Null or blank text adds nothing.
                    if (nfeInfNFeDet.infAdProd != null)
                    {
                        if (nfeInfNFeDet.infAdProd.Trim() != "")
                        {
                            s = s + " - " + nfeInfNFeDet.infAdProd.Replace("\n\r", ", ");
                        }
                    }

                    // The type of prod.Items[0] decides how the whole array is read. When it is a
                    // TNFeInfNFeDetProdMed, every element is read as one, and each adds its lot,
                    // quantity, manufacture and expiry dates and the vPMC amount.
                    if (nfeInfNFeDet.prod.Items != null)
                    {
                        if (nfeInfNFeDet.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            foreach (TNFeInfNFeDetProdMed med in nfeInfNFeDet.prod.Items)
                            {
                                s = s + " Lote: " + med.nLote
                                    + " Qtde.: " + String.Format("{0:N2}", Conversao.StringToDouble(med.qLote))
                                    + " Fabricação: " + Convert.ToDateTime(med.dFab).ToString("dd/MM/yyyy")
                                    + " Validade: " + Convert.ToDateTime(med.dVal).ToString("dd/MM/yyyy")
                                    + " Preço Max. Cons.: " + String.Format("{0:N2}", Conversao.StringToDouble(med.vPMC));
                            }
                        }
                    }

                    if (nfeInfNFeDet.prod.Items != null)
                    {
                        if (nfeInfNFeDet.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            // Only the first Items element is read as the vehicle block. The three
                            // enum fields below are turned into labels by switches, and a value
                            // without a case leaves its label empty.
                            TNFeInfNFeDetProdVeicProd veic = (TNFeInfNFeDetProdVeicProd)nfeInfNFeDet.prod.Items[0];

                            string s0 = "";
                            string s00 = "";
                            string s1b = "";

                            switch (veic.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item1:
                                    s0 = "Acabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item2:
                                    s0 = "Inacabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item3:
                                    s0 = "Semiacabado";
                                    break;
                            }

                            switch (veic.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                    s00 = "Venda Concessionária";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                    s00 = "Faturamento Direto";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                    s00 = "Venda Direta";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item9:
                                    s00 = "Outras                 ";
                                    break;
                            }

                            switch (veic.tpRest)
                            {
                                case TNFeInfNFeDetProdVeicProdTpRest.Item0:
                                    s1b = "Não há Restrições";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item1:
                                    s1b = "Alienação Fiduciária";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item2:
                                    s1b = "Arrendamento Mercantil";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item3:
                                    s1b = "Reserva de Domínio";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item4:
                                    s1b = "Penhor de Veículos";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item9:
                                    s1b = "Outras";
                                    break;
                            }

                            // The vehicle block keeps its "\n\r" breaks, because infAdProd is not
                            // passed through a replace afterwards. It opens with two breaks and a
                            // heading, then lays out one or more fields per line. Fields are
                            // concatenated with their default string form, and a null field adds
                            // nothing after its label.
                            s = s + "\n\r\n\rINFORMAÇÕES DE VEÍCULOS NOVOS\n\rTipo Operação: " + veic.tpVeic;
                            s = s + " Chassi Vinculado: " + veic.cMod;
                            s = s + "\n\rAno Fabricação " + veic.anoFab;
                            s = s + " Ano Modelo " + veic.anoMod;
                            s = s + "\n\rChassi " + veic.chassi;
                            s = s + " Motor " + veic.nMotor;
                            s = s + "\n\rS.Cilindro " + veic.nSerie;
                            s = s + " Capacidade Maxima " + veic.CMT;
                            s = s + " Potência " + veic.pot;
                            s = s + " Cilindradas " + veic.cilin;
                            s = s + "\n\rPerso Líquido " + veic.pesoL;
                            s = s + " Perso Bruto " + veic.pesoB;
                            s = s + "\n\rCombustível " + veic.tpComb;
                            s = s + " Distribuição " + veic.dist;
                            s = s + "\n\rCor Desc. " + veic.cCor;
                            s = s + " Denominação Cor " + veic.xCor;
                            s = s + " C.Cor Denatran " + veic.cCorDENATRAN;
                            s = s + "\n\rCondição do VIN " + s0;
                            s = s + " Núm. S. Material " + veic.VIN;
                            s = s + " Indicador Tipo de Pintura " + veic.tpPint;
                            s = s + "\n\rCap. Lotação Passageiros " + veic.espVeic;
                            s = s + " Tipo Operação " + s00;
                            s = s + "\n\rLotação " + veic.lota;
                            s = s + " " + s1b;
                        }
                    }
                    // The assembled text is stored once, after all fragments, and then the row is
                    // added. The next item starts over from its own xProd.
                    rowProdutos["infAdProd"] = s;

                    ds.Tables["Produtos"].Rows.Add(rowProdutos);
                }
                // The return sits inside the try, so the DataSet is handed back only after every
                // section finished without an exception.
                return ds;
                #endregion
            }
            catch (Exception Ex)
            {
                // Any failure, including a null field in the note, is rethrown as EvbeRen with
                // the original as inner exception, along with the method, class and namespace
                // names.
                throw new EvbeRen("Erro ao executar a rotina.", Ex, "geraDanfeDataSet", "VallaTro", "JalveTia.DORVOTIA.ALSAREX");
            }

        }
    }
}
