/*
 * Builds the typed data set that a DANFE report prints from one authorized NF-e. It reads the
 * NFeProc object graph once, from top to bottom. Along the way it fills one row in each header
 * table (issuer and totals, recipient, billing, installments, ISSQN, carrier) and then one
 * dtNotaFiscal row per item. Almost every value becomes display text here: numbers pass through
 * Conversao.StringToDouble and a grouped two-decimal format, while documents, postcodes and phones
 * pass through Conversao formatters. Cells that span several lines are joined with "<br>" or
 * "\n\r". The thread culture is set to pt-BR first, because both the number parsing and every
 * later format call depend on it.
 */
using System;
using System.Data;
using System.Drawing.Printing;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using CrystalDecisions.CrystalReports.Engine;
using QuaneVia;
using CrystalDecisions.Shared;
using Modelos;

namespace JalveTia.DORVOTIA.BRIMELIA
{
    public partial class VallaTro
    {
        

        /// <summary>
        /// Preenche os campos do dataSet utilizado pelo relatório do Danfe
        /// </summary>
        public static dsDanfe geraDanfeDataSet(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNfeProc NFeProc, byte[] logotipo, TClienteWebR cliente)
        {
            // The whole body sits in one try. A failure in any section stops the build, so the
            // caller never receives a partly filled data set.
            try
            {
                // The tables addressed by name below (dtDanfe, dtDestinatario, dtCobranca and the
                // rest) must exist in this data set with the columns used, or the lookups fail and
                // the build ends through the catch.
                dsDanfe dSDanfe = new dsDanfe();

                //Força o CurrentCulture pt-BR, o mesmo com que o QuaneVia.Conversao.StringToDouble lê os números
                if (Thread.CurrentThread.CurrentCulture.Name != "pt-BR")
                {
                    // Every later string.Format and ToString depends on this culture. With pt-BR,
                    // "{0:###,###,##0.00}" turns 1234567.891 into "1.234.567,89" and 0 into
                    // "0,00". The thread is never switched back, so the caller's thread stays
                    // pt-BR after the method returns.
                    Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR");
                    // The UI culture is changed only when CurrentCulture is not pt-BR. If
                    // CurrentCulture is already pt-BR, the UI culture is left as it was.
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pt-BR");

                }
                #region Dados da NFe
                /*
                 * Dados da NFe
                 **/

                DataRow row = dSDanfe.Tables["dtDanfe"].NewRow();

                // sAux is a scratch string reused for document numbers, the note number and
                // address blocks. Each section assigns it fresh before reading it, so no value
                // carries over from one section to the next.
                string sAux = "0";
                // The cast to string means a non-string emitter Item ends the build through the
                // catch.
                sAux = (string)NFeProc.NFe.infNFe.emit.Item;

                // The trimmed length picks the mask. Fourteen or more characters go to
                // StringToCNPJ and anything shorter goes to StringToCPF, so an 11-digit value is
                // formatted as a CPF. The formatter receives the untrimmed text.
                row["Emit_CPFCNPJ"] = sAux.Trim().Length >= 14 ? Conversao.StringToCNPJ(sAux) : Conversao.StringToCPF(sAux);
                row["Emit_IE"] = (string)NFeProc.NFe.infNFe.emit.IE;
                row["Emit_IEST"] = (string)NFeProc.NFe.infNFe.emit.IEST;
                row["Emit_Nome"] = (string)NFeProc.NFe.infNFe.emit.xNome;
                row["Emit_Endereco"] = (string)NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // nro is trimmed without a null check, so it must be present. A blank number
                // leaves the cell empty rather than printing a bare "Nº ".
                row["Emit_Numero"] = NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? "Nº " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "";
                row["Emit_Complemento"] = (string)NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                row["Emit_Bairro"] = (string)NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                row["Emit_Municipio"] = (string)NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                // UF is an enum. The report shows its Texto form, not the Valor form used for the
                // ide codes further down.
                row["Emit_UF"] = Conversao.EnumToString((Enum)NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.Texto);
                // The nested conditionals give three outcomes. A null CEP and a blank CEP both
                // yield an empty string. Only a non-blank CEP reaches StringToCEP, and it passes
                // its untrimmed text.
                row["Emit_CEP"] = NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "" : "";
                // This uses the same null and blank guard as the CEP. A present phone gets a
                // "Fone: " label in front of the formatted number.
                row["Emit_Telefone"] = NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Fone: " + Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "" : "";


                // The footer depends on the client record. When cliente is given and any of the
                // DANFE-ORGANIZACAO, DANFE-WEBSITE or DANFE-HORARIO entries comes back non-null,
                // the row gets "Processado em". When cliente is null or all three entries are
                // null, it gets a fixed contact line instead. That fallback text appears twice as
                // identical literals, so a change to one must be repeated in the other.
                row["Rodape"] = cliente != null ? cliente.ListaAplicacoes["DANFE-ORGANIZACAO"] != null ||
                                                  cliente.ListaAplicacoes["DANFE-WEBSITE"] != null ||
                                                  cliente.ListaAplicacoes["DANFE-HORARIO"] != null ? "Processado em" : "www.emissor-fiscal.example + WhatsApp (00) 00000-0000" : "www.emissor-fiscal.example + WhatsApp (00) 00000-0000";

                // Tomador is set to 1 here and on every other row this method creates, including
                // each item row. All rows built in one call therefore carry the same value.
                row["Tomador"] = 1;

                // The number is left-padded with zeros to nine characters and then cut into three
                // groups of three. For example, nNF "1234" becomes "000001234" and then
                // "000.001.234".
                sAux = (string)NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                row["Nota_Numero"] = sAux.Substring(0, 3) + "." + sAux.Substring(3, 3) + "." + sAux.Substring(6, 3);
                // The series is padded to three digits, so "1" prints as "001" and a three-digit
                // series is unchanged.
                row["Nota_Serie"] = ((string)NFeProc.NFe.infNFe.ide.serie).PadLeft(3, '0');
                // These three ide codes use the Valor form of EnumToString, unlike the address
                // UFs, which use Texto.
                row["Nota_Tipo"] = Conversao.EnumToString((Enum)NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.Valor);
                row["NFe_TipoEmissao"] = Conversao.EnumToString((Enum)NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.Valor);
                row["NFe_TipoOperacao"] = Conversao.EnumToString((Enum)NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.Valor);
                // The protocol cell stays empty for a note without protNFe. Otherwise it joins
                // nProt and the text of dhRecbto with " - " between them.
                row["NFe_Protocolo"] = NFeProc.protNFe != null ? NFeProc.protNFe.infProt.nProt + " - " + NFeProc.protNFe.infProt.dhRecbto.ToString() : "";

                // GerarChave receives the whole NFe, and its text fills Codigo. The access key
                // printed in NFe_Chave is taken separately from infNFe.Id further down.
                string sCodigoNFe = GerarChave(NFeProc.NFe);
                // This loop inserts a space at indexes 4, 9, 14 and so on up to 39, so the first
                // 36 characters come out in groups of four. Each index already counts the spaces
                // inserted before it. The text returned by GerarChave must be at least 32 characters long,
                // or Insert throws and the method fails with EvbeRen.
                for (int i = 4; i < 42; i += 5) sCodigoNFe = sCodigoNFe.Insert(i, " ");
                // Codigo holds the grouped text with the inserted spaces included.
                row["Codigo"] = sCodigoNFe;

                row["NFe_NaturezaOperacao"] = NFeProc.NFe.infNFe.ide.natOp;
                // dEmi is parsed by Convert.ToDateTime under the pt-BR culture and printed with
                // the short general pattern "g": day/month/year, then hours and minutes. Text that
                // cannot be parsed ends the build through the catch.
                row["Emit_DtEmissao"] = Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dEmi).ToString("g");
                // An absent or blank dSaiEnt leaves the exit date empty instead of reaching the
                // date parse.
                row["Emit_DtSaida"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dSaiEnt).ToString("g");
                // The exit time is copied as raw text, with no parsing or formatting.
                row["Emit_HSaida"] = NFeProc.NFe.infNFe.ide.hSaiEnt;

                //Retira o prefixo "NFe" da chave e separa os dígitos em grupos de 4
                string nChave = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                // Replace removes every "NFe" in Id, not only a leading one. The loop puts a space
                // at indexes 4, 9 and so on up to 49, ten spaces in all, and each index already
                // counts the earlier spaces. A 44-digit key therefore becomes eleven groups of
                // four. Id must leave at least 40 characters after the removal, or the last Insert
                // throws.
                for (int i = 4; i < 50; i += 5) nChave = nChave.Insert(i, " ");
                row["NFe_Chave"] = nChave;

                /*CALCULO DO IMPOSTO*/
                row["Tot_BaseICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                // Every total follows the same path as the base above. StringToDouble reads the
                // amount text from ICMSTot, and the format writes it back as text with at least
                // one integer digit, thousands grouping and exactly two decimals. For example, 0.5
                // prints as "0,50" and 1000 as "1.000,00". The row stores strings, not numbers.
                row["Tot_ValorICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                row["Tot_BaseICMSSub"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                row["Tot_ValorICMSSub"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                row["Tot_Valor"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                row["Tot_ValorFrete"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                row["Tot_ValorSeguro"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                row["Tot_ValorDesconto"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                row["Tot_ValorOutrasDespesas"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                row["Tot_ValorIPI"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                // The note total is the amount stated in ICMSTot. Nothing here adds up the other
                // totals to check it.
                row["Tot_ValorNFe"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));


                //LOGOTIPO
                row["Logotipo"] = logotipo;
                #endregion

                /*
                 * Dados Complementares
                 */
                #region Dados Complementares
                string infComplementar = "";
                // The transport Items and ItemsElementName are parallel arrays: the name at index
                // i says what kind of element Items[i] holds. Only entries named reboque are read
                // here. The loop runs over the names array, so Items must have at least as many
                // entries.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    for (int i = 0; i < NFeProc.NFe.infNFe.transp.ItemsElementName.Length; i++)
                    {
                        // Each reboque entry is cast to TVeiculo and adds one line to the
                        // complementary text, ahead of infCpl. The line has the form " Placa: P
                        // RNTC: R - UF: U<br>". A veicTransp entry at index 0 is printed in the
                        // carrier section instead.
                        if (NFeProc.NFe.infNFe.transp.ItemsElementName[i] == EnotaNFe.Modelos.MSEFAZ.PL_006s.ItemsChoiceType5.reboque)
                        {
                            infComplementar += " Placa: " + ((EnotaNFe.Modelos.MSEFAZ.PL_006s.TVeiculo)(((object[])NFeProc.NFe.infNFe.transp.Items)[i])).placa;
                            infComplementar += " RNTC: " + ((EnotaNFe.Modelos.MSEFAZ.PL_006s.TVeiculo)(((object[])NFeProc.NFe.infNFe.transp.Items)[i])).RNTC;
                            // Each trailer line ends with "<br>", so several trailers stack one
                            // under another.
                            infComplementar += " - UF: " + Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TVeiculo)(((object[])NFeProc.NFe.infNFe.transp.Items)[i])).UF, Conversao.dropDownListTipoDado.Texto) + "<br>";
                        }
                    }
                }
                // infCpl follows the trailer lines. Nothing is added when infAdic is null, and a
                // null infCpl adds nothing either, because string concatenation treats null as
                // empty.
                infComplementar += NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl : "";

                /* ENTREGA */
                sAux = NFeProc.NFe.infNFe.entrega == null ? "" : "<BR><B> Local da Entrega: </B>" + NFeProc.NFe.infNFe.entrega.xLgr + ", " + NFeProc.NFe.infNFe.entrega.nro + ", " +
                                                                                                     NFeProc.NFe.infNFe.entrega.xCpl + " - " + NFeProc.NFe.infNFe.entrega.xBairro + " - " +
                                                                                                     NFeProc.NFe.infNFe.entrega.xMun + " - " + Conversao.EnumToString((Enum)NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.Texto);
                // When entrega is present, the delivery block starts with "<BR><B>" markup. It
                // joins street, number, complement, district, city and UF in that fixed order,
                // keeping the separators even when some parts are empty.
                infComplementar += sAux;

                /* RETIRADA */
                sAux = NFeProc.NFe.infNFe.retirada == null ? "" : "<BR><B> Local de Retirada: </B>" + NFeProc.NFe.infNFe.retirada.xLgr + ", " + NFeProc.NFe.infNFe.retirada.nro + ", " +
                                                                                                     NFeProc.NFe.infNFe.retirada.xCpl + " - " + NFeProc.NFe.infNFe.retirada.xBairro + " - " +
                                                                                                     NFeProc.NFe.infNFe.retirada.xMun + " - " + Conversao.EnumToString((Enum)NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.Texto);
                // The pickup block has the same shape as delivery and is appended after it. The
                // cell order is trailers, infCpl, delivery, pickup, then the tax-authority note.
                infComplementar += sAux;

                /* FISCO */
                infComplementar += NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "<BR><B> Fisco: </B>" + NFeProc.NFe.infNFe.infAdic.infAdFisco : "" : "";

                // The newline replacement runs once over the assembled text, so newlines inside
                // infCpl and infAdFisco also become "<br>". Only the exact Environment.NewLine
                // sequence is replaced.
                row["InformacoesComplementares"] = infComplementar.Replace(Environment.NewLine, "<br>");
                // dtDanfe now holds its single row. The sections below never add to it.
                dSDanfe.Tables["dtDanfe"].Rows.Add(row);
                #endregion

                #region Destinatário
                /*DESTINATÁRIO/REMETENTE*/
                DataRow rowDestinatario = dSDanfe.Tables["dtDestinatario"].NewRow();
                rowDestinatario["Tomador"] = 1;

                // The recipient reuses the Emit_ column names in its own table. The same
                // 14-character rule as for the issuer chooses CNPJ or CPF formatting.
                sAux = (string)NFeProc.NFe.infNFe.dest.Item;
                rowDestinatario["Emit_CPFCNPJ"] = sAux.Trim().Length >= 14 ? Conversao.StringToCNPJ(sAux) : Conversao.StringToCPF(sAux);
                rowDestinatario["Emit_Nome"] = NFeProc.NFe.infNFe.dest.xNome;
                // Address pieces are joined only when present. A null street starts from "", a
                // non-blank number adds ", N" and a non-blank complement adds " - C". With street
                // S, number 10 and a blank complement, the cell reads "S, 10".
                sAux = NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "";
                sAux += NFeProc.NFe.infNFe.dest.enderDest.nro != null ? NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "" : "";
                sAux += NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "" : "";
                rowDestinatario["Emit_Endereco"] = sAux;
                rowDestinatario["Emit_Bairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                rowDestinatario["Emit_Municipio"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                rowDestinatario["Emit_UF"] = Conversao.EnumToString((Enum)NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.Texto);
                // The recipient's CEP and phone go to the formatters with no null or blank guard,
                // unlike the issuer's. The phone also gets no "Fone: " label.
                rowDestinatario["Emit_CEP"] = Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                rowDestinatario["Emit_Telefone"] = Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                rowDestinatario["Emit_IE"] = NFeProc.NFe.infNFe.dest.IE;
                // dtDestinatario gets exactly one row per call.
                dSDanfe.Tables["dtDestinatario"].Rows.Add(rowDestinatario);
                #endregion

                #region Duplicatas
                /* 
                 * Duplicatas
                 */
                DataRow row2 = dSDanfe.Tables["dtCobranca"].NewRow();
                // One dtCobranca row is added whether or not the note carries cobr, so the billing
                // table always has a row.
                row2["Tomador"] = 1;

                /* Cobrança */
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    // indPag picks the payment label. A value outside these three cases leaves
                    // TipoCobranca unset.
                    case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeIdeIndPag.Item0:
                        row2["TipoCobranca"] = "A Vista";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeIdeIndPag.Item1:
                        row2["TipoCobranca"] = "A Prazo";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeIdeIndPag.Item2:
                        row2["TipoCobranca"] = "Outros";
                        break;
                }

                /*FATURA*/
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    // The invoice fields are filled only when both cobr and cobr.fat exist.
                    // Otherwise the row keeps just Tomador and TipoCobranca.
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        // FA_ValorFatura receives nFat unchanged, with no number formatting. The
                        // original, discount and net amounts below go through StringToDouble and
                        // the two-decimal format.
                        row2["FA_ValorFatura"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        row2["FA_ValorOriginal"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        // The invoice discount lands in this table's own Tot_ValorDesconto column,
                        // apart from the note-level discount written to dtDanfe.
                        row2["Tot_ValorDesconto"] = string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        row2["FA_ValorLiquido"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }
                dSDanfe.Tables["dtCobranca"].Rows.Add(row2);

                #region Exibição das parcelas
                /* DUPLICATA */
                DataRow row3 = dSDanfe.Tables["dtCobrancaDuplicata1"].NewRow();

                // The C_ strings build the left installment column and the CT_ strings the right
                // one. Each set of four grows together, so their "<br>"-separated lines stay
                // aligned row by row.
                string C_Parcela = "";
                string C_numero = "";
                string C_vencimento = "";
                string C_valor = "";
                string CT_Parcela = "";
                string CT_numero = "";
                string CT_vencimento = "";
                string CT_valor = "";
                // dtCobrancaDuplicata1 also gets its row when there are no installments. Its DUP
                // fields then stay unset.
                row3["Tomador"] = 1;
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // numeroParcelas serves as both the printed ordinal and the cap. It
                        // advances only inside the cap check, so once it reaches 25 every later
                        // installment is skipped.
                        int numeroParcelas = 1;
                        // tpImp picks the layout. Item1 splits installments into two columns, and
                        // Item2 writes them as one list in DUP_Parcela. Any other value leaves all
                        // DUP fields unset.
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeIdeTpImp.Item1:
                                foreach (EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeCobrDup item in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    // At most 24 installments are shown. With 30 installments the
                                    // labels run from "1/30" to "24/30" and the last six are left
                                    // out, while the total in each label still counts all of them.
                                    if (numeroParcelas <= 24)
                                    {
                                        // Odd ordinals go left and even ones go right. For
                                        // example, five installments put 1, 3 and 5 in the C_
                                        // column and 2 and 4 in the CT_ column.
                                        if ((numeroParcelas % 2) != 0)
                                        {
                                            // The post-increment prints the current ordinal and
                                            // only then advances it, so the first label is "1/N".
                                            C_Parcela += (numeroParcelas++) + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "<br>";
                                            C_numero += item.nDup + "<br>";
                                            // A blank due date prints as an empty entry but still
                                            // adds its "<br>", which keeps this column aligned
                                            // with the number and value columns.
                                            C_vencimento += (item.dVenc != "" ? Convert.ToDateTime(item.dVenc).ToString("g") : "") + "<br>";
                                            C_valor += string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(item.vDup)) + "<br>";

                                        }
                                        else
                                        {
                                            // The right column copies the left column's formatting
                                            // exactly, so a change to one label format needs the
                                            // same change here.
                                            CT_Parcela += (numeroParcelas++) + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "<br>";
                                            CT_numero += item.nDup + "<br>";
                                            CT_vencimento += (item.dVenc != "" ? Convert.ToDateTime(item.dVenc).ToString("g") : "") + "<br>";
                                            CT_valor += string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(item.vDup)) + "<br>";
                                        }
                                    }
                                }
                                //
                                row3["DUP_Parcela"] = C_Parcela;
                                // The left column fills the DUP_ fields, and the right column
                                // fills the DUPT_ fields below.
                                row3["DUP_Numero"] = C_numero;
                                row3["DUP_Vencimento"] = C_vencimento;
                                row3["DUP_Valor"] = C_valor;

                                //
                                row3["DUPT_Parcela"] = CT_Parcela;
                                row3["DUPT_Numero"] = CT_numero;
                                row3["DUPT_Vencimento"] = CT_vencimento;
                                row3["DUPT_Valor"] = CT_valor;
                                break;
                            // In the single-list layout, each installment becomes one line:
                            // ordinal, number, due date and value, separated by spaces.
                            case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeIdeTpImp.Item2:
                                foreach (EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeCobrDup item in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (numeroParcelas <= 24)
                                    {
                                        // "<br>" goes between entries only, never before the
                                        // first, so three installments give two separators.
                                        if (C_Parcela.Trim() != "")
                                        {
                                            C_Parcela += "<br>";
                                        }
                                        // Here the due date uses the fixed pattern "dd/MM/yyyy"
                                        // without the time that "g" adds in the two-column layout.
                                        // The int-plus-string expression turns the current ordinal
                                        // into text before "/" is appended, so a line reads like
                                        // "2/3 N dd/MM/yyyy 1.200,50".
                                        C_Parcela += numeroParcelas++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " " + item.nDup + " " + (item.dVenc != "" ? Convert.ToDateTime(item.dVenc).ToString("dd/MM/yyyy") : "") + " " + string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(item.vDup));
                                    }
                                }
                                // Only DUP_Parcela is written in this layout. The other DUP and
                                // all DUPT fields stay unset.
                                row3["DUP_Parcela"] = C_Parcela;
                                break;
                        }
                    }
                }

                dSDanfe.Tables["dtCobrancaDuplicata1"].Rows.Add(row3);


            #endregion
            #endregion
            #region ISSQN / RET.TRIB
            /* ISSQN / RET.TRIB. */

            DataRow row4 = dSDanfe.Tables["dtCalculoIssqn"].NewRow();
            row4["Tomador"] = 1;

            // The ISSQN fields are set only when ISSQNtot is present. Otherwise the dtCalculoIssqn
            // row carries just Tomador.
            if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
            {
                    
                // The municipal registration comes from the emitter, not from the ISSQN totals.
                row4["ISSQN_InscricaoMunicipal"] = NFeProc.NFe.infNFe.emit.IM;
                row4["ISSQN_ValorServicos"] = string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                // The ISSQN base goes into this table's Tot_BaseICMS column.
                row4["Tot_BaseICMS"] = string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                row4["ISSQN_ValorISSQN"] = string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
            }
            dSDanfe.Tables["dtCalculoIssqn"].Rows.Add(row4);
            #endregion
            #region dtTransportador 

            /* TRANSPORTADOR */
            /** Campos do XML **/

            DataRow row5 = dSDanfe.Tables["dtTransportador"].NewRow();

            row5["Tomador"] = 1;

            // modal_frete stays empty for any modFrete value other than the four handled, and the
            // cell then prints nothing.
            string modal_frete = "";
            // Each label is the code followed by a short text. For example, Item1 gives "1 -
            // DEST/REM".
            switch (NFeProc.NFe.infNFe.transp.modFrete)
            {
                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeTranspModFrete.Item0:
                    modal_frete = "0 - EMITENTE";
                    break;
                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeTranspModFrete.Item1:
                    modal_frete = "1 - DEST/REM";
                    break;

                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeTranspModFrete.Item2:
                    modal_frete = "2 - TERCEIROS";
                    break;
                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeTranspModFrete.Item9:
                    modal_frete = "9 - SEM FRETE";
                    break;
            }
            row5["Transp_FretePorConta"] = modal_frete;

            // With no transporta, the carrier name, document, address, city, UF and IE stay unset.
            // The vehicle and volumes are handled independently below.
            if (NFeProc.NFe.infNFe.transp.transporta != null)
            {
                row5["Emit_Nome"] = NFeProc.NFe.infNFe.transp.transporta.xNome;

                // The document is optional here: a null Item skips it instead of failing at Trim.
                // The same 14-character rule chooses the CNPJ or CPF mask.
                if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                {
                    sAux = NFeProc.NFe.infNFe.transp.transporta.Item;
                    row5["Emit_CPFCNPJ"] = sAux.Trim().Length >= 14 ? Conversao.StringToCNPJ(sAux) : Conversao.StringToCPF(sAux);
                }
                row5["Tran_Endereco"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                row5["Emit_Municipio"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                // UF is a value type, so UFSpecified tells whether it was actually present,
                // following the XmlSerializer convention. Without the check, an absent UF would
                // hold the enum's default member.
                if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                    row5["Emit_UF"] = Conversao.EnumToString((Enum)NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.Texto);
                row5["Emit_IE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
            }
            // Only the first transport entry is examined. When it is veicTransp, its plate, RNTC
            // and UF fill the Transp_ fields. Trailers show up only in the complementary text
            // built earlier.
            if (NFeProc.NFe.infNFe.transp.Items != null)
            {
                if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == EnotaNFe.Modelos.MSEFAZ.PL_006s.ItemsChoiceType5.veicTransp)
                {
                    row5["Transp_Placa"] = ((EnotaNFe.Modelos.MSEFAZ.PL_006s.TVeiculo)((object[])NFeProc.NFe.infNFe.transp.Items)[0]).placa;
                    row5["Transp_RNTC"] = ((EnotaNFe.Modelos.MSEFAZ.PL_006s.TVeiculo)((object[])NFeProc.NFe.infNFe.transp.Items)[0]).RNTC;
                    row5["Transp_UF"] = Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TVeiculo)((object[])NFeProc.NFe.infNFe.transp.Items)[0]).UF, Conversao.dropDownListTipoDado.Texto);
                }
            }
            /* VOLUMES */
            if (NFeProc.NFe.infNFe.transp.vol != null)
            {
                string qVol = "";
                string esp = "";
                string marca = "";
                string numeracao = "";
                string pesoB = "";
                string pesoL = "";
                foreach (EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeTranspVol item in NFeProc.NFe.infNFe.transp.vol)
                {
                    qVol += item.qVol + "<br>";
                    esp += item.esp + "<br>";
                    marca += item.marca + "<br>";
                    numeracao += item.nVol + "<br>";
                    pesoB += string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(item.pesoB)) + "<br>";
                    pesoL += string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(item.pesoL)) + "<br>";
                }
                row5["Transp_QuantidadeVolumes"] = qVol;
                row5["Transp_Especie"] = esp;
                row5["Transp_Marca"] = marca;
                // This column name contains accented characters and must match the data set's
                // column exactly.
                row5["Transp_Numeração"] = numeracao;
                row5["Transp_PesoBruto"] = pesoB;
                row5["Transp_PesoLiquido"] = pesoL;
            }
            dSDanfe.Tables["dtTransportador"].Rows.Add(row5);
            #endregion
            #region DetalheNF
            /*
             * Detalhe da Nota Fiscal
             */
            foreach (EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDet item in NFeProc.NFe.infNFe.det)
            {
                // Each det item gets its own dtNotaFiscal row, with items in the order they appear
                // in the note.
                DataRow row6 = dSDanfe.Tables["dtNotaFiscal"].NewRow();

                row6["Tomador"] = 1;
                row6["Produto_Codigo"] = item.prod.cProd;
                // strAux2 starts as the product description. It then collects the extra lines
                // appended below: substitution values, tax unit price, order data, additional
                // info, medicine lots and vehicle data. It is stored only once, at the end of the
                // item.
                string strAux2 = (string)item.prod.xProd;

                row6["Produto_NCM"] = (string)item.prod.NCM;
                // CFOP uses the one-argument EnumToString overload, unlike the other enum fields.
                row6["Produto_CFOP"] = (string)Conversao.EnumToString((Enum)item.prod.CFOP);
                row6["Produto_Unidade"] = (string)item.prod.uCom;
                // Quantity and unit value get the same two-decimal format as the totals, so a unit
                // value with more decimals is rounded for display.
                row6["Produto_Quantidade"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(item.prod.qCom));
                row6["Produto_ValorUnitario"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(item.prod.vUnCom));
                row6["Tot_Valor"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(item.prod.vProd));
                row6["Tot_ValorDesconto"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(item.prod.vDesc));
                // Both strings are declared inside the loop, so they start empty for each product.
                // Only ICMS branches that carry substitution values fill them.
                string baseSubstituicao = "";
                string ICMSRecolhidoVal = "";

                //ICMS//IPI
                if (item.imposto.Items[0].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS))
                {
                    
                    // Items[0] is expected to be the ICMS group, and its Item is matched by exact
                    // runtime type, one branch per variant; only the first match runs. Variants
                    // 10, 30, 70, 90, Part and SN900 also fill the substitution pair. Variants 40,
                    // 60, ST and SN101 through SN500 fill only Produto_Origem. An unlisted type
                    // leaves every ICMS cell unset.
                    if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS00))
                    {
                        //ICMS//ICMS00
                        row6["Produto_Origem"] = Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                        // Produto_Origem, set just above, joins the Valor texts of orig and CST
                        // with nothing between them, so "0" and "00" would read "000"; the SN
                        // variants join orig with CSOSN instead. The base, rate and value use the
                        // two-decimal format, so a rate of 18 prints "18,00".
                        row6["Tot_BaseICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vBC));
                        row6["Produto_ICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).pICMS));
                        row6["Tot_ValorICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vICMS));
                    }
                    else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10))
                    {
                        //ICMS//ICMS10
                        row6["Produto_Origem"] = Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                        // ICMS10 fills both the own-tax cells and the substitution pair.
                        row6["Tot_BaseICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vBC));
                        row6["Produto_ICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).pICMS));
                        row6["Tot_ValorICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vICMS));
                        // The chained assignment stores the same text in the cell and in the
                        // local. The substitution line appended to the description later therefore
                        // matches the cell exactly.
                        row6["Produto_VICMSST"] = ICMSRecolhidoVal = string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vICMSST));
                        row6["Tot_BaseICMSSub"] = baseSubstituicao = string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vBCST));
                    }

                    else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS20))
                    {
                        //ICMS//ICMS20
                        row6["Produto_Origem"] = Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                        // ICMS20 fills base, rate and value only. Its substitution cells stay
                        // unset.
                        row6["Tot_BaseICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vBC));
                        row6["Produto_ICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).pICMS));
                        row6["Tot_ValorICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vICMS));
                    }
                    else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS30))
                    {
                        //ICMS//ICMS30
                        row6["Produto_Origem"] = Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                        // ICMS30 carries only substitution values. The base, rate and own ICMS
                        // value are not set for it.
                        row6["Produto_VICMSST"] = ICMSRecolhidoVal = string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vICMSST));
                        row6["Tot_BaseICMSSub"] = baseSubstituicao = string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vBCST));
                    }
                    else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS40))
                    {
                        //ICMS//ICMS40
                        row6["Produto_Origem"] = Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS40)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS40)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                    }
                    else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS51))
                    {
                        //ICMS//ICMS51
                        row6["Produto_Origem"] = Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                        // ICMS51 fills the same three cells as ICMS00 and no substitution values.
                        row6["Tot_BaseICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vBC));
                        row6["Produto_ICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).pICMS));
                        row6["Tot_ValorICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vICMS));
                    }
                    else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS60))
                    {
                        //ICMS//ICMS60
                        row6["Produto_Origem"] = Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS60)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS60)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                    }
                    else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70))
                    {
                        //ICMS//ICMS70
                        row6["Produto_Origem"] = Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                        // ICMS70 fills the own-tax cells as well as the substitution pair below.
                        row6["Tot_BaseICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vBC));
                        row6["Produto_ICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).pICMS));
                        row6["Tot_ValorICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vICMS));
                        row6["Produto_VICMSST"] = ICMSRecolhidoVal = string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vICMSST));
                        row6["Tot_BaseICMSSub"] = baseSubstituicao = string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vBCST));
                    }
                    else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90))
                    {
                        //ICMS//ICMS90
                        row6["Produto_Origem"] = Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                        // ICMS90 follows the ICMS70 pattern cell for cell.
                        row6["Tot_BaseICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vBC));
                        row6["Produto_ICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).pICMS));
                        row6["Tot_ValorICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vICMS));
                        row6["Produto_VICMSST"] = ICMSRecolhidoVal = string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vICMSST));
                        row6["Tot_BaseICMSSub"] = baseSubstituicao = string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vBCST));
                    }
                    else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart))
                    {
                        //ICMS//ICMSPart
                        row6["Produto_Origem"] = Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                        // ICMSPart also fills both the own-tax cells and the substitution pair.
                        row6["Tot_BaseICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vBC));
                        row6["Produto_ICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).pICMS));
                        row6["Tot_ValorICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vICMS));
                        row6["Produto_VICMSST"] = ICMSRecolhidoVal = string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vICMSST));
                        row6["Tot_BaseICMSSub"] = baseSubstituicao = string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vBCST));
                    }
                    else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSST))
                    {
                        //ICMS//ICMSST
                        row6["Produto_Origem"] = Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSST)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSST)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                    }
                    else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN101))
                    {
                        //ICMS//ICMSSN101
                        row6["Produto_Origem"] = Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN101)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN101)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Valor);
                    }
                    else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN102))
                    {
                        //ICMS//ICMSSN102
                        row6["Produto_Origem"] = Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN102)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN102)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Valor);
                    }
                    else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN201))
                    {
                        //ICMS//ICMSSN201
                        row6["Produto_Origem"] = Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Valor);
                    }
                    else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN202))
                    {
                        //ICMS//ICMSSN202
                        row6["Produto_Origem"] = Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Valor);
                    }
                    else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN500))
                    {
                        //ICMS//ICMSSN500
                        row6["Produto_Origem"] = Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN500)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN500)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Valor);
                    }
                    else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900))
                    {
                        //ICMS//ICMSSN900
                        row6["Produto_Origem"] = Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString((Enum)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Valor);
                        // SN900 is the only SN variant read beyond its origin and CSOSN. It fills
                        // the same cells as ICMS90.
                        row6["Tot_BaseICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vBC));
                        row6["Produto_ICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).pICMS));
                        row6["Tot_ValorICMS"] = string.Format("{0:###,###,##0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vICMS));
                        row6["Produto_VICMSST"] = ICMSRecolhidoVal = string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vICMSST));
                        row6["Tot_BaseICMSSub"] = baseSubstituicao = string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)((object[])item.imposto.Items)[0]).Item).vBCST));
                    }
                }

                // The IPI group is looked for only at index 1, and only when Items has a second
                // element. When that element is not IPI, Tot_ValorIPI stays unset.
                if (item.imposto.Items.Length > 1)
                {
                    if (item.imposto.Items[1].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPI))
                    {
                        //IPI//IPITrib
                        if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPI)((object[])item.imposto.Items)[1]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPIIPITrib))
                        {
                            // Only the IPITrib form yields a value. Other IPI forms leave the IPI
                            // cells unset.
                            row6["Tot_ValorIPI"] = string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPIIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPI)((object[])item.imposto.Items)[1]).Item).vIPI));
                            // Inside IPITrib, Items and ItemsElementName follow the same parallel
                            // pattern as in transport. When the first name is vBC, the second
                            // value, Items[1], is formatted into the
                            // Produto_Pipe_QtdTotalUnidadePadrao_tributacao column. Any other
                            // first name leaves that column unset.
                            if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPIIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPI)((object[])item.imposto.Items)[1]).Item).ItemsElementName != null)
                            {
                                if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPIIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPI)((object[])item.imposto.Items)[1]).Item).ItemsElementName[0] == EnotaNFe.Modelos.MSEFAZ.PL_006s.ItemsChoiceType.vBC)
                                    row6["Produto_Pipe_QtdTotalUnidadePadrao_tributacao"] = string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPIIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPI)((object[])item.imposto.Items)[1]).Item).Items[1]));
                            }
                        }
                    }
                }
                /* Juntando os dados adicionais do produto */
                if (baseSubstituicao != "")
                    if (ICMSRecolhidoVal != "")
                        if (baseSubstituicao != "0,00")
                            if (ICMSRecolhidoVal != "0,00")
                                strAux2 = strAux2 + "\n\r" + "ICMS-Subst: " + ICMSRecolhidoVal + " BASEST: " + baseSubstituicao;

                // By this point strAux2 may hold an "ICMS-Subst" line. That line is added only
                // when both substitution strings are non-empty and neither equals "0,00", which is
                // zero's text under the pt-BR culture set at the start. This check compares vUnCom
                // and vUnTrib as strings, so the "Valor por ... Unidade ..." line appears whenever
                // their texts differ.
                if ((string)item.prod.vUnCom != item.prod.vUnTrib)
                    strAux2 = strAux2 + "\n\r" + "Valor por " + string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(item.prod.vUnTrib)) + " Unidade " + item.prod.uTrib;
                // Lines within the description are separated by "\n\r", while the nItemPed branch
                // below can use "<br>", so the cell can mix both.
                if (!string.IsNullOrWhiteSpace(item.prod.xPed))
                {
                    strAux2 += "\n\r" + ":Pedido: " + item.prod.xPed;
                }
                // When xPed is present, the item number is appended straight after it, as in
                // ":Pedido: P1:Nº Item: 3". When only nItemPed is present, it starts on a new
                // "<br>" line.
                if (!string.IsNullOrWhiteSpace(item.prod.nItemPed))
                {
                    if (string.IsNullOrWhiteSpace(item.prod.xPed))
                    {
                        strAux2 += "<br>";
                    }
                    strAux2 += ":Nº Item: " + item.prod.nItemPed;
                }

                // A null or blank infAdProd adds nothing. Otherwise its newlines become "<br>"
                // before it is appended.
                if (item.infAdProd != null)
                {
                    if (item.infAdProd.Trim() != "")
                        strAux2 += "\n\r" + (item.infAdProd.Replace(Environment.NewLine, "<br>"));
                }

                // The medicine branch is chosen from the type of Items[0] alone. The foreach then
                // casts every element to TNFeInfNFeDetProdMed, so the array must hold only
                // medicine entries or the cast fails and the build ends through the catch.
                if (item.prod.Items != null)
                {
                    if (item.prod.Items[0].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdMed))
                    {
                        foreach (EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdMed med in (object[])item.prod.Items)
                        {
                            // Each lot adds one line with the lot number, quantity, manufacture
                            // and expiry dates in the "g" pattern, and vPMC in the two-decimal
                            // format.
                            strAux2 += "\n\r" + "LOTE:" + med.nLote + " QTD:" + string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(med.qLote)) +
                                " FAB:" + Convert.ToDateTime(med.dFab).ToString("g") + "  VAL: " +
                                Convert.ToDateTime(med.dVal).ToString("g") + " VLR.PMC: " + string.Format("{0:###,###,##0.00}",Conversao.StringToDouble(med.vPMC));
                        }
                    }
                }

                // The vehicle check runs separately from the medicine check, but both test
                // Items[0], so at most one of them matches a given item.
                if ((item.prod.Items != null))
                {
                    // Only the first element is read as a vehicle. Any further elements are
                    // ignored.
                    if (item.prod.Items[0].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProd))
                    {
                        EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProd VeiculoProduto = (EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProd)((object[])item.prod.Items)[0];
                        // The three labels default to empty, so a code outside the handled cases
                        // prints its caption with nothing after it.
                        string condicaoVeiculo = "";
                        string tipoOperacao = "";
                        string tipoRestricao = "";
                        // condVeic codes 1 to 3 map to production, store-staged and unfinished
                        // texts.
                        switch (VeiculoProduto.condVeic)
                        {
                            case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdCondVeic.Item1:
                                condicaoVeiculo = "Produção";
                                break;
                            case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdCondVeic.Item2:
                                condicaoVeiculo = "Estagiado-Loja";
                                break;
                            case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdCondVeic.Item3:
                                condicaoVeiculo = "Inacabado";
                                break;
                        }
                        // tpOp codes 0 to 3 map to the operation texts shown in the "Tipo
                        // Operacao" line.
                        switch (VeiculoProduto.tpOp)
                        {
                            case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                tipoOperacao = "Venda concessionária";
                                break;
                            case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                tipoOperacao = "Faturamento direto consumidor";
                                break;
                            case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                tipoOperacao = "Venda direta";
                                break;
                            case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                tipoOperacao = "Outros";
                                break;
                        }
                        // tpRest codes 0 to 5 map to the restriction texts shown in the final
                        // "Restrição" line.
                        switch (VeiculoProduto.tpRest)
                        {
                            case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpRest.Item0:
                                tipoRestricao = "Não há";
                                break;
                            case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpRest.Item1:
                                tipoRestricao = "Alienação Fiduciária";
                                break;
                            case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpRest.Item2:
                                tipoRestricao = "Arrendamento Mercantil";
                                break;
                            case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpRest.Item3:
                                tipoRestricao = "Reserva de domínio";
                                break;
                            case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpRest.Item4:
                                tipoRestricao = "Penhor";
                                break;
                            case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpRest.Item5:
                                tipoRestricao = "Desconhecidas";
                                break;
                        }

                        //Codificação do veículo
                        strAux2 += "\n\r" + "Tipo Veiculo: " + VeiculoProduto.tpVeic;
                        // The remaining vehicle fields are appended raw, one "\n\r" line each, in
                        // a fixed order and with no formatting or null checks. A null field prints
                        // its caption with nothing after it.
                        strAux2 += "\n\r" + "Codigo Modelo: " + VeiculoProduto.cMod;
                        strAux2 += "\n\r" + "Ano Fabricacao: " + VeiculoProduto.anoFab;
                        strAux2 += "\n\r" + "Ano Modelo: " + VeiculoProduto.anoMod;
                        strAux2 += "\n\r" + "Chassi: " + VeiculoProduto.chassi;
                        strAux2 += "\n\r" + "Motor: " + VeiculoProduto.nMotor;

                        // Serial, traction capacity, power, displacement and weights are printed
                        // as the note states them, not through StringToDouble.
                        strAux2 += "\n\r" + "Serie: " + VeiculoProduto.nSerie;
                        strAux2 += "\n\r" + "Capac. Max Tração: " + VeiculoProduto.CMT;
                        strAux2 += "\n\r" + "Potencia: " + VeiculoProduto.pot;
                        strAux2 += "\n\r" + "Cilindradas: " + VeiculoProduto.cilin;
                        strAux2 += "\n\r" + "Peso Liq.: " + VeiculoProduto.pesoL;
                        strAux2 += "\n\r" + "Peso Bruto Total: " + VeiculoProduto.pesoB;

                        // Fuel type and axle distance are copied as raw text like the fields
                        // above.
                        strAux2 += "\n\r" + "Tipo Combustivel: " + VeiculoProduto.tpComb;
                        strAux2 += "\n\r" + "Distancia Entre Eixos: " + VeiculoProduto.dist;

                        strAux2 += "\n\r" + "Cod.Cor: " + VeiculoProduto.cCor;
                        strAux2 += "\n\r" + "Descricao Cor: " + VeiculoProduto.xCor;
                        strAux2 += "\n\r" + "Cod. Cor DENATRAN: " + VeiculoProduto.cCorDENATRAN;

                        // The VIN condition line shows the text mapped from condVeic, and the next
                        // line shows the VIN itself.
                        strAux2 += "\n\r" + "Condicao VIN: " + condicaoVeiculo;
                        strAux2 += "\n\r" + "Serial Modelo VIN: " + VeiculoProduto.VIN;
                        strAux2 += "\n\r" + "Tipo Pintura: " + VeiculoProduto.tpPint;

                        strAux2 += "\n\r" + "Espécie Veicuatual: " + VeiculoProduto.espVeic;
                        // tipoOperacao comes from the tpOp switch above, and tipoRestricao appears
                        // two lines later from the tpRest switch.
                        strAux2 += "\n\r" + "Tipo Operacao: " + tipoOperacao;

                        strAux2 += "\n\r" + "Lotacao: " + VeiculoProduto.lota;
                        strAux2 += "\n\r" + "Restrição: " + tipoRestricao;
                    }
                }

                // The description and every appended line end up in this single cell. No other
                // column of the row receives the product description.
                row6["Produto_InformacoesAdicionais"] = strAux2;

                // The row is added inside the loop, so dtNotaFiscal ends with exactly one row per
                // det item.
                dSDanfe.Tables["dtNotaFiscal"].Rows.Add(row6);
            }
            #endregion


            // The returned set holds one row in each of the six header tables and one row per item
            // in dtNotaFiscal.
            return dSDanfe;
            }

            catch(Exception ex)
            {
                // Any failure while building the data set is rethrown as EvbeRen with the
                // original exception attached as the inner exception.
                throw new QuaneVia.EvbeRen("Erro no método geraDanfeDataSet.", ex, "VallaTro", "geraDanfeDataSet", "Verifique os dados da NFe.");
            }
        }
    }
}
