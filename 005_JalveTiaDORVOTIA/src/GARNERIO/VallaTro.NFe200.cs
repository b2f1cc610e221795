/*
 * Turns a deserialized processed electronic invoice (TNfeProc) into a populated dsDanfe dataset
 * whose columns already hold display-ready strings, for a graphical rendering of the invoice. It
 * first switches the calling thread to pt-BR culture, so every number formatted with "{0:n}" and
 * every date parsed by Convert.ToDateTime follows Brazilian conventions. It then builds one row
 * each for the danfe, destin, fat, atualizacao, issqn and transporta tables, and one item row per
 * det entry, adding each row only once it is filled. Free-text notes are assembled with "\n" and
 * "*" separators. Any exception along the way is wrapped in EvbeRen, so callers get either a
 * complete dataset or that exception.
 */
using EnotaNFe.Modelos;
using System;
using System.Data;
using System.Drawing.Imaging;

namespace JalveTia.DORVOTIA.GARNERIO
{
    using System;
    using System.Xml.Serialization;

    public partial class VallaTro
    {
        /// <summary>
        /// NFeProc is read throughout, and most of its required branches (NFe, infNFe, emit, ide,
        /// total, transp, dest, det) are dereferenced without null checks. A missing one ends in
        /// the catch block. logotipo is stored unchanged in one column. cliente only affects the
        /// versaoDanfe column and may be null. The returned dataset is new on each call and belongs
        /// to the caller.
        /// </summary>
        public static JalveTia.DORVOTIA.GARNERIO.dsDanfe geraDanfeDataSet(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNfeProc NFeProc,
        byte[] logotipo, Modelos.TClienteWebR cliente)
        {

            // The whole build runs inside this try. A null element, a date string
            // Convert.ToDateTime cannot parse, a failed cast or a string too short for
            // Insert/Substring all surface as the EvbeRen thrown at the end.
            try
            {
                // The dataset is expected to contain tables named danfe, destin, fat, atualizacao,
                // issqn, transporta and item. Indexing Tables by a name the dataset lacks returns
                // null, and the following NewRow call would then fail inside the try.
                JalveTia.DORVOTIA.GARNERIO.dsDanfe jalveTia = new GARNERIO.dsDanfe();
                // The culture is only switched when it differs. The change is made on the current
                // thread and is not reverted here, so it remains in effect for that thread after
                // the method returns.
                if (System.Threading.Thread.CurrentThread.CurrentCulture.Name != "pt-BR")
                {
                    // CreateSpecificCulture sets the formatting culture used by string.Format and
                    // Convert.ToDateTime below. With pt-BR, string.Format("{0:n}", 1234.5) yields
                    // "1.234,50", and the later comparison against "0,00" depends on that form.
                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR");
                    // The UI culture is set as well, so resource lookups on this thread also
                    // resolve to pt-BR.
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pt-BR");
                }
                // NewRow creates a detached row with the table's schema. It only becomes part of
                // the table at the Rows.Add call once all danfe columns are filled.
                DataRow linhaDanfe = jalveTia.Tables["danfe"].NewRow();
                // nTemp is a scratch string reused through the whole method: tax ID, invoice
                // number, access key, the accumulated notes text and finally each item's
                // description.
                String nTemp;
                nTemp = NFeProc.NFe.infNFe.emit.Item;
                // A trimmed length of 14 or more selects CNPJ formatting, anything shorter selects
                // CPF formatting. The untrimmed value is what gets passed to the converter. A null
                // Item throws here.
                linhaDanfe["emit_CNPJ_CPF"] = nTemp.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(nTemp) : QuaneVia.Conversao.StringToCPF(nTemp);
                linhaDanfe["emit_IE"] = NFeProc.NFe.infNFe.emit.IE;
                linhaDanfe["emit_IEST"] = NFeProc.NFe.infNFe.emit.IEST;
                linhaDanfe["emit_x_nome"] = NFeProc.NFe.infNFe.emit.xNome;
                linhaDanfe["emit_EnderEmit_xLgr"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // The number carries a leading ", " only when non-blank, so street and number can
                // be printed next to each other without a stray comma. A null nro throws on Trim.
                linhaDanfe["emit_EnderEmit_nro"] = ((NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "") ? ", " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "");
                linhaDanfe["emit_EnderEmit_xCpl"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                linhaDanfe["emit_EnderEmit_xBairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                linhaDanfe["emit_EnderEmit_xMun"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                // The UF enum is rendered with the Texto mode of EnumToString, unlike the ide
                // fields below, which use the Valor mode.
                linhaDanfe["emit_EnderEmit_UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, QuaneVia.Conversao.dropDownListTipoDado.Texto);
                // Nested conditional: a null CEP and a blank CEP both give "", and only a
                // non-blank CEP is sent to StringToCEP.
                linhaDanfe["emit_EnderEmit_CEP"] = NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "" : "";
                // Same null/blank guard as the CEP. When a phone exists, the column is prefixed
                // with the literal "Fone/Fax: " label.
                linhaDanfe["emit_EnderEmit_fone"] = NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Fone/Fax: " + QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "" : "";
                // The version column is "DORVOTIA-RAN" when the client lists any of the three
                // applications. It is "SW" for a null client or when none is listed, and a null
                // indexer result counts as not listed.
                linhaDanfe["versaoDanfe"] = cliente != null ? (cliente.ListaAplicacoes["NMD-RAN"] != null ||
                                                            cliente.ListaAplicacoes["CCa-RAN"] != null || cliente.ListaAplicacoes["XXS-RAN"] != null ? "DORVOTIA-RAN" :
                                                            "SW") : "SW";
                // Every row built in this method, in all seven tables, sets badDataSource to 1
                // before it is added.
                linhaDanfe["badDataSource"] = 1;
                // The invoice number is left-padded with zeros to nine characters so the three
                // Substring calls below always have input. For example "1234" becomes "000001234".
                // A value longer than nine characters keeps only its first nine in the display.
                nTemp = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                // Splits the padded number into three dot-separated groups of three, e.g.
                // "000001234" becomes "000.001.234".
                linhaDanfe["dest_NF_NFe"] = nTemp.Substring(0, 3) + "." + nTemp.Substring(3, 3) + "." + nTemp.Substring(6, 3);
                // The series is zero-padded to three characters, e.g. "1" becomes "001". Longer
                // values are kept whole.
                linhaDanfe["dest_NF_serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                linhaDanfe["dest_NF_x_ambiente"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                linhaDanfe["dest_NF_tpEmis"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                linhaDanfe["dest_NF_x_tpNF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                // The protocol column is empty when no protNFe is attached. Otherwise it is the
                // protocol number and reception timestamp joined by " - ". A protNFe with a null
                // infProt would throw.
                linhaDanfe["dest_NF_protocolo"] = (NFeProc.protNFe == null ? "" :
                                              NFeProc.protNFe.infProt.nProt + " - " +
                                              NFeProc.protNFe.infProt.dhRecbto);

                string sTemp;
                int i;
                // sTemp receives the key string returned by GerarChave for this NFe. It is grouped
                // with spaces next.
                sTemp = GerarChave(NFeProc.NFe);

                // Each Insert lengthens the string by one, so stepping i by 5 puts a space after
                // every four original characters. The values 4, 9, …, 39 give eight spaces. For a
                // 44-character key the result is eight groups of four followed by an
                // eight-character tail. A string shorter than 39 characters makes Insert throw.
                for (i = 4; i < 42; i += 5)
                {
                    sTemp = sTemp.Insert(i, " ");
                }
                linhaDanfe["dest_NF_chNFe"] = sTemp;
                linhaDanfe["dest_NF_x_natOp"] = NFeProc.NFe.infNFe.ide.natOp;
                // dEmi is parsed with the pt-BR culture set above and reformatted as dd/MM/yyyy.
                // An empty or unparsable dEmi throws.
                linhaDanfe["dest_NF_dEmi"] = Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dEmi).ToString("dd/MM/yyyy");
                // dSaiEnt is optional: blank or null gives "", otherwise the same
                // parse-and-reformat as dEmi.
                linhaDanfe["dest_NF_dSaiEnt"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dSaiEnt).ToString("dd/MM/yyyy");
                linhaDanfe["dest_NF_hSaiEnt"] = NFeProc.NFe.infNFe.ide.hSaiEnt;

                // The Id attribute has every "NFe" occurrence removed, leaving the digits that are
                // grouped below.
                nTemp = NFeProc.NFe.infNFe.Id.Replace("NFe", "");

                // Same grouping technique with i = 4, 9, …, 49, i.e. ten spaces. For 44 digits
                // this yields eleven groups of four. The last Insert needs the string to be at
                // least 49 characters long at that point, which a 44-character input reaches after
                // the earlier nine inserts.
                for (i = 4; i < 50; i += 5)
                {
                    nTemp = nTemp.Insert(i, " ");
                }

                linhaDanfe["dest_NF_infNFe_fisco"] = nTemp;
                // Each ICMS total is converted with StringToDouble and formatted with "{0:n}",
                // which gives two decimals in pt-BR, e.g. 150.5 becomes "150,50". The next ten
                // lines repeat this for the remaining totals.
                linhaDanfe["dest_NF_ICMSTot_vBC"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                linhaDanfe["dest_NF_ICMSTot_vICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                linhaDanfe["dest_NF_ICMSTot_vBCST"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                linhaDanfe["dest_NF_ICMSTot_vST"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                linhaDanfe["dest_NF_ICMSTot_vProd"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                linhaDanfe["dest_NF_ICMSTot_vFrete"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                linhaDanfe["dest_NF_ICMSTot_vSeg"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                linhaDanfe["dest_NF_ICMSTot_vDesc"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                linhaDanfe["dest_NF_ICMSTot_vOutro"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                linhaDanfe["dest_NF_ICMSTot_vIPI"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                linhaDanfe["dest_NF_ICMSTot_vNF"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                // vTotTrib is the only optional total here. When blank it stays an empty string
                // instead of being formatted as a number.
                linhaDanfe["dest_NF_ICMSTot_vTotTrib"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib) ? "" : string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib));
                linhaDanfe["dest_NF_Logotipo"] = logotipo;

                // nLinhasObservacoes counts the display lines the notes text will take. It decides
                // below whether the text also goes to the infCpl column.
                int nLinhasObservacoes = 0;

                nTemp = "";

                // Trailer entries (reboque) are matched by index between ItemsElementName and
                // Items. Each one contributes a line with plate, RNTC and UF ending in "\n". The
                // loop bound comes from ItemsElementName, so the two arrays are read as parallel.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    for (int i2 = 0; i2 < NFeProc.NFe.infNFe.transp.ItemsElementName.Length; i2++)
                    {
                        if (NFeProc.NFe.infNFe.transp.ItemsElementName[i2] == EnotaNFe.Modelos.MSEFAZ.PL_006s.ItemsChoiceType5.reboque)
                        {
                            // The Items element is cast to TVeiculo because its element name
                            // identified it as a reboque. Each field is re-cast on each of these
                            // three lines.
                            nTemp += "Placa do Veiculo: " + ((EnotaNFe.Modelos.MSEFAZ.PL_006s.TVeiculo)NFeProc.NFe.infNFe.transp.Items[i2]).placa;
                            nTemp += "  RNTC: " + ((EnotaNFe.Modelos.MSEFAZ.PL_006s.TVeiculo)NFeProc.NFe.infNFe.transp.Items[i2]).RNTC;
                            nTemp += "    UF: " + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TVeiculo)NFeProc.NFe.infNFe.transp.Items[i2]).UF, QuaneVia.Conversao.dropDownListTipoDado.Texto) + "\n";
                        }

                    }
                }
                // When infAdic exists, its infCpl is appended followed by "\n". C# concatenation
                // treats a null infCpl as empty, so that case adds just the newline.
                nTemp = nTemp + (NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl + "\n" : "");
                // Delivery and pickup addresses are appended only when their elements exist. Each
                // becomes one line with its parts separated by ",   " and " - ", ending in "\n".
                nTemp = nTemp
                    + (NFeProc.NFe.infNFe.entrega == null ? "" : "Local de Entrega: " + NFeProc.NFe.infNFe.entrega.xLgr +
                    ",   " + NFeProc.NFe.infNFe.entrega.nro +
                    ",   " + NFeProc.NFe.infNFe.entrega.xCpl +
                    " - " + NFeProc.NFe.infNFe.entrega.xBairro +
                    " - " + NFeProc.NFe.infNFe.entrega.xMun +
                    " - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, QuaneVia.Conversao.dropDownListTipoDado.Texto) + "\n")
                    + (NFeProc.NFe.infNFe.retirada == null ? "" : "Local de Retirada: " + NFeProc.NFe.infNFe.retirada.xLgr +
                    ",   " + NFeProc.NFe.infNFe.retirada.nro +
                    ",   " + NFeProc.NFe.infNFe.retirada.xCpl +
                    " - " + NFeProc.NFe.infNFe.retirada.xBairro +
                    " - " + NFeProc.NFe.infNFe.retirada.xMun +
                    " - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, QuaneVia.Conversao.dropDownListTipoDado.Texto) + "\n");
                // The tax-authority text is added under the "Informações Complementares: " label
                // only when both infAdic and its infAdFisco are non-null.
                nTemp = nTemp + (NFeProc.NFe.infNFe.infAdic != null ?
                                 NFeProc.NFe.infNFe.infAdic.infAdFisco != null ?
                                 "Informações Complementares: " + NFeProc.NFe.infNFe.infAdic.infAdFisco + "\n" : "" : "");

                // Asterisks inside the collected text act as line-break markers and are turned
                // into real newlines before line counting.
                nTemp = nTemp.Replace("*", "\n");

                // The full notes text always goes to this column, whatever its length.
                linhaDanfe["dest_NF_infAdic_infAdFisco"] = nTemp;

                string[] sTemps;

                // Splitting on "\n" gives one element more than the number of newlines, so
                // sTemps.Length - 1 counts the newlines.
                sTemps = nTemp.Split('\n');
                nLinhasObservacoes = sTemps.Length - 1;
                // Exactly one newline counts as zero lines. For example "abc\n" splits into two
                // parts and gives 1, which is reset to 0 here.
                if (nLinhasObservacoes == 1)
                {
                    nLinhasObservacoes = 0;
                }
                foreach (string str in sTemps)
                {
                    // Each segment adds one extra line per full 120 characters. Integer division
                    // means a 119-character segment adds 0 and a 250-character one adds 2. For
                    // example 3 newlines plus one 250-character segment gives 5.
                    int nLinhasExtra1 = str.Length / 120;
                    nLinhasObservacoes += nLinhasExtra1;
                }
                // Only when the estimate exceeds 6 is the same text also placed in infCpl. For the
                // total of 5 from the previous example, infCpl is left unset.
                if (nLinhasObservacoes > 6)
                {
                    linhaDanfe["dest_NF_infAdic_infCpl"] = nTemp;
                }

                // The danfe row is added only after all of its columns are set. An exception
                // before this point leaves the table without the row.
                jalveTia.Tables["danfe"].Rows.Add(linhaDanfe);


                DataRow linhaDestinatario = jalveTia.Tables["destin"].NewRow();

                linhaDestinatario["badDataSource"] = 1;
                nTemp = NFeProc.NFe.infNFe.dest.Item;
                // Same 14-character rule as for the issuer selects CNPJ or CPF formatting for the
                // recipient's Item.
                linhaDestinatario["emit_CNPJ_CPF"] = nTemp.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(nTemp) : QuaneVia.Conversao.StringToCPF(nTemp);
                linhaDestinatario["emit_x_nome"] = NFeProc.NFe.infNFe.dest.xNome;

                // The recipient's street, number and complement go into one column. The number is
                // prefixed with ",   " and the complement with " - ", and each part is included
                // only when non-null and, for number and complement, non-blank.
                nTemp = (NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "");
                nTemp += (NFeProc.NFe.infNFe.dest.enderDest.nro != null ? NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ",   " + NFeProc.NFe.infNFe.dest.enderDest.nro : "" : "");
                nTemp += (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "" : "");

                linhaDestinatario["emit_EnderEmit_xLgr"] = nTemp;
                linhaDestinatario["emit_EnderEmit_xBairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                linhaDestinatario["emit_EnderEmit_xMun"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                linhaDestinatario["emit_EnderEmit_UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, QuaneVia.Conversao.dropDownListTipoDado.Texto);
                // Unlike the issuer's CEP and phone, these two are passed to the converters
                // directly, without a null or blank check.
                linhaDestinatario["emit_EnderEmit_CEP"] = QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                linhaDestinatario["emit_EnderEmit_fone"] = QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                linhaDestinatario["emit_IE"] = NFeProc.NFe.infNFe.dest.IE;
                jalveTia.Tables["destin"].Rows.Add(linhaDestinatario);

                DataRow linhaFatura = jalveTia.Tables["fat"].NewRow();
                linhaFatura["badDataSource"] = 1;

                // Payment indicators Item0, Item1 and Item2 map to fixed labels. Any other value
                // leaves dest_NF_indPag unset on the row.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeIdeIndPag.Item0:
                        linhaFatura["dest_NF_indPag"] = "A VISTA";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeIdeIndPag.Item1:
                        linhaFatura["dest_NF_indPag"] = "A PRAZO";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeIdeIndPag.Item2:
                        linhaFatura["dest_NF_indPag"] = "OUTROS";
                        break;
                }

                // The invoice-summary fields are filled only when both cobr and cobr.fat exist.
                // Otherwise the fat row is added with just badDataSource and the payment label.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        linhaFatura["dest_NF_cobr_fat_nFat"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        linhaFatura["dest_NF_cobr_fat_vOrig"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        // The invoice discount is written to the dest_NF_ICMSTot_vDesc column of
                        // the fat table.
                        linhaFatura["dest_NF_ICMSTot_vDesc"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        linhaFatura["dest_NF_cobr_fat_vLiq"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }
                jalveTia.Tables["fat"].Rows.Add(linhaFatura);


                // The installment lists are built as newline-separated strings. Each list gets one
                // line per installment, so parallel columns line up row by row when printed.
                DataRow linhafin = jalveTia.Tables["atualizacao"].NewRow();
                String dupTitulos = "";
                String dupTitulos2 = "";
                String dupVencts = "";
                String dupVencts2 = "";
                String dupValTemp = "";
                String dupValTemp2 = "";
                String dupTitulosPar = "";
                String dupTitulos2Par = "";

                linhafin["badDataSource"] = 1;
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // nDup is the 1-based position of the installment being placed, used for
                        // both the odd/even split and the 24-entry limit.
                        int nDup = 1;

                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            // With tpImp Item1, installments alternate between two column sets.
                            // Odd positions go to the first set, even positions to the "Par"/"2"
                            // set. With three installments, dupTitulos becomes "1/3\n3/3\n" and
                            // dupTitulosPar becomes "2/3\n".
                            case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeIdeTpImp.Item1:
                                foreach (EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeCobrDup item in NFeProc.NFe.infNFe.cobr.dup)
                                {

                                    // Only the first 24 installments are placed. nDup stops
                                    // growing once it passes 24, so later entries are still
                                    // iterated but skipped.
                                    if (nDup <= 24)
                                    {
                                        if (nDup % 2 != 0)
                                        {
                                            // The post-increment writes the current position and
                                            // then advances it. The denominator is the total
                                            // number of installments, including any beyond 24.
                                            dupTitulos += (nDup++) + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            dupTitulos2 += item.nDup + "\n";
                                            // An empty due date produces an empty line, so the
                                            // dates column stays aligned with the titles column. A
                                            // non-empty date that cannot be parsed throws.
                                            dupVencts += (item.dVenc != "" ? Convert.ToDateTime(item.dVenc).ToString("dd/MM/yyyy") : "") + "\n";
                                            dupValTemp += string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(item.vDup)) + "\n";

                                        }
                                        else
                                        {
                                            dupTitulosPar += (nDup++) + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            dupTitulos2Par += item.nDup + "\n";
                                            dupVencts2 += (item.dVenc != "" ? Convert.ToDateTime(item.dVenc).ToString("dd/MM/yyyy") : "") + "\n";
                                            dupValTemp2 += string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(item.vDup)) + "\n";
                                        }

                                    }
                                }
                                // All eight columns are written even when cobr.dup is empty, in
                                // which case each gets an empty string.
                                linhafin["dest_NF_dup_nDup"] = dupTitulos;
                                linhafin["dest_NF_dup_titulos2"] = dupTitulos2;
                                linhafin["dest_NF_dup_dVenc"] = dupVencts;
                                linhafin["dest_NF_dup_vDup"] = dupValTemp;
                                linhafin["dest_NF_dup_nDup2"] = dupTitulosPar;
                                linhafin["dest_NF_dup_titulos3"] = dupTitulos2Par;
                                linhafin["dest_NF_dup_dVenc2"] = dupVencts2;
                                linhafin["dest_NF_dup_vDup2"] = dupValTemp2;
                                break;
                            case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeIdeTpImp.Item2:
                                foreach (EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeCobrDup item in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (nDup <= 24)
                                    {
                                        if (dupTitulos.Trim() != "")
                                        {
                                            dupTitulos += ", ";
                                        }
                                    }
                                }
                                linhafin["dest_NF_dup_nDup"] = dupTitulos;
                                break;
                        }
                    }
                }


                // The atualizacao row is added in every case, holding at least badDataSource.
                jalveTia.Tables["atualizacao"].Rows.Add(linhafin);

                DataRow linhaISSQN = jalveTia.Tables["issqn"].NewRow();
                linhaISSQN["badDataSource"] = 1;
                // The municipal registration is always copied. The service totals below are filled
                // only when ISSQNtot is present.
                linhaISSQN["emit_IM"] = NFeProc.NFe.infNFe.emit.IM;
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    linhaISSQN["dest_NF_issqn_vServ"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    linhaISSQN["dest_NF_ICMSTot_vBC"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    linhaISSQN["dest_NF_issqn_vISS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }

                jalveTia.Tables["issqn"].Rows.Add(linhaISSQN);


                DataRow linhaTransporta = jalveTia.Tables["transporta"].NewRow();
                linhaTransporta["badDataSource"] = 1;
                string sModalidadeFrete = "";

                // The freight mode maps to a code-and-label text. A value not listed leaves
                // sModalidadeFrete as "".
                switch (NFeProc.NFe.infNFe.transp.modFrete)
                {
                    case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeTranspModFrete.Item0:
                        sModalidadeFrete = "0-EMITENTE";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeTranspModFrete.Item1:
                        sModalidadeFrete = "1-DESTINATÁRIO";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeTranspModFrete.Item2:
                        sModalidadeFrete = "2-EMITENTE DE TERCEIROS";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeTranspModFrete.Item9:
                        sModalidadeFrete = "9-SEM FRETE";
                        break;
                }
                linhaTransporta["dest_NF_transp_modFrete"] = sModalidadeFrete;
                if (NFeProc.NFe.infNFe.transp.transporta != null)
                {
                    linhaTransporta["emit_x_nome"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                    // The carrier's tax ID is formatted by the same 14-character CNPJ/CPF rule,
                    // but only when present.
                    if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                    {
                        nTemp = NFeProc.NFe.infNFe.transp.transporta.Item;
                        linhaTransporta["emit_CNPJ_CPF"] = nTemp.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(nTemp) : QuaneVia.Conversao.StringToCPF(nTemp);
                    }
                    linhaTransporta["dest_NF_transp_transporta_xEnder"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    linhaTransporta["emit_EnderEmit_xMun"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                    // UF is copied only when UFSpecified is true. Otherwise the enum's default
                    // value would be read as a real state.
                    if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                    {
                        linhaTransporta["emit_EnderEmit_UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, QuaneVia.Conversao.dropDownListTipoDado.Texto);
                    }
                    linhaTransporta["emit_IE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }

                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    // Only the first transport element is examined. It fills the vehicle columns
                    // only when its name is veicTransp, so a trailer-only list leaves them empty.
                    if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == EnotaNFe.Modelos.MSEFAZ.PL_006s.ItemsChoiceType5.veicTransp)
                    {
                        linhaTransporta["dest_NF_transp_veicTransp_placa"] = ((EnotaNFe.Modelos.MSEFAZ.PL_006s.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                        linhaTransporta["dest_NF_transp_veicTransp_RNTC"] = ((EnotaNFe.Modelos.MSEFAZ.PL_006s.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                        linhaTransporta["dest_NF_transp_veicTransp_UF"] = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF, QuaneVia.Conversao.dropDownListTipoDado.Texto);
                    }
                }
                if (NFeProc.NFe.infNFe.transp.vol != null)
                {
                    String sTempVol = "";
                    String sTempEsp = "";
                    String sTempMarca = "";
                    String sTempNVol = "";
                    String sTempPesoB = "";
                    String sTempPesoL = "";

                    // Each volume adds one line to each of six parallel newline-separated columns.
                    foreach (EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeTranspVol item in NFeProc.NFe.infNFe.transp.vol)
                    {
                        sTempVol += item.qVol + "\n";
                        sTempEsp += item.esp + "\n";
                        sTempMarca += item.marca + "\n";
                        sTempNVol += item.nVol + "\n";
                        // Weights use "{0:n3}", three decimals in pt-BR, e.g. 12.5 becomes
                        // "12,500".
                        sTempPesoB += string.Format("{0:n3}", QuaneVia.Conversao.StringToDouble(item.pesoB)) + "\n";
                        sTempPesoL += string.Format("{0:n3}", QuaneVia.Conversao.StringToDouble(item.pesoL)) + "\n";
                    }

                    linhaTransporta["dest_NF_transp_vol_qVol"] = sTempVol;
                    linhaTransporta["dest_NF_transp_vol_esp"] = sTempEsp;
                    linhaTransporta["dest_NF_transp_vol_marca"] = sTempMarca;
                    linhaTransporta["dest_NF_transp_vol_nVol"] = sTempNVol;
                    linhaTransporta["dest_NF_transp_vol_pesoB"] = sTempPesoB;
                    linhaTransporta["dest_NF_transp_vol_pesoL"] = sTempPesoL;
                }

                jalveTia.Tables["transporta"].Rows.Add(linhaTransporta);

                // One item row is created and added per det entry, in document order.
                foreach (EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDet item in NFeProc.NFe.infNFe.det)
                {
                    DataRow linhaItem = jalveTia.Tables["item"].NewRow();

                    linhaItem["badDataSource"] = 1;
                    // The nItem column receives the product code cProd.
                    linhaItem["nItem"] = item.prod.cProd;


                    // nTemp restarts as the product name. Tax-ST, unit, order, additional-info,
                    // medicine and vehicle notes are appended to it, and the result goes to
                    // item_InfAdProd.
                    nTemp = item.prod.xProd;
                    linhaItem["item_prod_NCM"] = item.prod.NCM;
                    linhaItem["item_prod_CFOP"] = QuaneVia.Conversao.EnumToString(item.prod.CFOP);
                    linhaItem["item_prod_uCom"] = item.prod.uCom;
                    linhaItem["item_prod_qCom"] = FormatarDecimais(item.prod.qCom);
                    linhaItem["item_prod_vUnCom"] = FormatarDecimais(item.prod.vUnCom);
                    linhaItem["dest_NF_ICMSTot_vProd"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(item.prod.vProd));
                    linhaItem["dest_NF_ICMSTot_vDesc"] = item.prod.vDesc;
                    linhaItem["dest_NF_ICMSTot_vTotTrib"] = string.IsNullOrWhiteSpace(item.imposto.vTotTrib) ? "" : string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(item.imposto.vTotTrib));
                    // Both ST strings are reset for each item. They stay "" unless a branch below
                    // assigns them, which keeps the ST note from carrying over between items.
                    String sTempVBCST = "";
                    String sTempVICMSST = "";

                    // Only Items[0] is inspected, and only when it is exactly the ICMS type. Each
                    // branch compares the concrete type of its inner Item with exact type equality
                    // and writes the columns that variant carries.
                    if (item.imposto.Items[0].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS))
                    {
                        if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            sTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            // Origin and CST are concatenated with no separator into one column,
                            // each rendered with the Valor mode of EnumToString.
                            linhaItem["item_imposto_ICMSICMS00_orig_CST"] = sTemp +
                                                                        QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["dest_NF_ICMSTot_vBC"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            linhaItem["item_imposto_ICMSICMS00_pICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            linhaItem["dest_NF_ICMSTot_vICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10))
                        {
                            sTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["item_imposto_ICMSICMS00_orig_CST"] = sTemp +
                                                                        QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["dest_NF_ICMSTot_vBC"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            linhaItem["item_imposto_ICMSICMS00_pICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            linhaItem["dest_NF_ICMSTot_vICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                            // The assignment inside the expression stores the formatted ST value
                            // in the row and keeps a copy in sTempVICMSST for the note built after
                            // this chain. The same pattern sets sTempVBCST on the next line.
                            linhaItem["item_imposto_ICMSICMS10_vICMSST"] = (sTempVICMSST = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST)));
                            linhaItem["dest_NF_ICMSTot_vBCST"] = (sTempVBCST = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST)));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS20))
                        {
                            sTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["item_imposto_ICMSICMS00_orig_CST"] = sTemp +
                                                                        QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["dest_NF_ICMSTot_vBC"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            linhaItem["item_imposto_ICMSICMS00_pICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            linhaItem["dest_NF_ICMSTot_vICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS30))
                        {
                            sTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["item_imposto_ICMSICMS00_orig_CST"] = sTemp +
                                                                        QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["item_imposto_ICMSICMS10_vICMSST"] = (sTempVICMSST = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST)));
                            linhaItem["dest_NF_ICMSTot_vBCST"] = (sTempVBCST = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST)));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS40))
                        {
                            // Variants such as ICMS40 and ICMS60 only fill origin and CST. Their
                            // base, rate and value columns stay unset.
                            sTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS40)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["item_imposto_ICMSICMS00_orig_CST"] = sTemp +
                                                            QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS40)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        }

                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS51))
                        {
                            sTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["item_imposto_ICMSICMS00_orig_CST"] = sTemp +
                                                                        QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["dest_NF_ICMSTot_vBC"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            linhaItem["item_imposto_ICMSICMS00_pICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            linhaItem["dest_NF_ICMSTot_vICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS60))
                        {
                            sTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS60)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["item_imposto_ICMSICMS00_orig_CST"] = sTemp
                                                                         + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS60)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        }

                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70))
                        {
                            sTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["item_imposto_ICMSICMS00_orig_CST"] = sTemp +
                                                                         QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["dest_NF_ICMSTot_vBC"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            linhaItem["item_imposto_ICMSICMS00_pICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            linhaItem["dest_NF_ICMSTot_vICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                            linhaItem["item_imposto_ICMSICMS10_vICMSST"] = (sTempVICMSST = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST)));
                            linhaItem["dest_NF_ICMSTot_vBCST"] = (sTempVBCST = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST)));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90))
                        {
                            sTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["item_imposto_ICMSICMS00_orig_CST"] = sTemp +
                                                                        QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["dest_NF_ICMSTot_vBC"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            linhaItem["item_imposto_ICMSICMS00_pICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            linhaItem["dest_NF_ICMSTot_vICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                            linhaItem["item_imposto_ICMSICMS10_vICMSST"] = (sTempVICMSST = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST)));
                            linhaItem["dest_NF_ICMSTot_vBCST"] = (sTempVBCST = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST)));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart))
                        {
                            sTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["item_imposto_ICMSICMS00_orig_CST"] = sTemp +
                                                                        QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["dest_NF_ICMSTot_vBC"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            linhaItem["item_imposto_ICMSICMS00_pICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            linhaItem["dest_NF_ICMSTot_vICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                            linhaItem["item_imposto_ICMSICMS10_vICMSST"] = (sTempVICMSST = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST)));
                            linhaItem["dest_NF_ICMSTot_vBCST"] = (sTempVBCST = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST)));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSST))
                        {
                            sTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSST)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["item_imposto_ICMSICMS00_orig_CST"] = sTemp +
                                                                        QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSST)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN101))
                        {
                            sTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN101)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            // The simplified-regime variants combine origin with CSOSN instead of
                            // CST, in the same column.
                            linhaItem["item_imposto_ICMSICMS00_orig_CST"] = sTemp +
                                                                              QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN101)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN102))
                        {
                            sTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN102)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["item_imposto_ICMSICMS00_orig_CST"] = sTemp +
                                                                              QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN102)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN201))
                        {
                            sTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["item_imposto_ICMSICMS00_orig_CST"] = sTemp +
                                                                              QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["item_imposto_ICMSICMS10_vICMSST"] = (sTempVICMSST = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST)));
                            linhaItem["dest_NF_ICMSTot_vBCST"] = (sTempVBCST = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST)));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN202))
                        {
                            sTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["item_imposto_ICMSICMS00_orig_CST"] = sTemp +
                                                                              QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["item_imposto_ICMSICMS10_vICMSST"] = (sTempVICMSST = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST)));
                            linhaItem["dest_NF_ICMSTot_vBCST"] = (sTempVBCST = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST)));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN500))
                        {
                            sTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN500)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["item_imposto_ICMSICMS00_orig_CST"] = sTemp +
                                                                              QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN500)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900))
                        {
                            sTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["item_imposto_ICMSICMS00_orig_CST"] = sTemp +
                                                                              QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                            linhaItem["dest_NF_ICMSTot_vBC"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            linhaItem["item_imposto_ICMSICMS00_pICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            linhaItem["dest_NF_ICMSTot_vICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                            linhaItem["item_imposto_ICMSICMS10_vICMSST"] = (sTempVICMSST = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST)));
                            linhaItem["dest_NF_ICMSTot_vBCST"] = (sTempVBCST = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST)));
                        }
                    }

                    // The second tax element is read only when there is more than one. Its IPI
                    // value is written only for the IPITrib form.
                    if (item.imposto.Items.Length > 1)
                    {
                        if (item.imposto.Items[1].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPI))
                        {
                            if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPI)item.imposto.Items[1]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPIIPITrib))
                            {
                                linhaItem["dest_NF_ICMSTot_vIPI"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPIIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPI)item.imposto.Items[1]).Item).vIPI));
                                if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPIIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPI)item.imposto.Items[1]).Item).ItemsElementName != null)
                                {
                                    // The IPI base is taken only when the first choice element is
                                    // vBC. The value is then read from Items[0] of the same
                                    // IPITrib.
                                    if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPIIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPI)item.imposto.Items[1]).Item).ItemsElementName[0] == EnotaNFe.Modelos.MSEFAZ.PL_006s.ItemsChoiceType.vBC)
                                    {
                                        linhaItem["item_imposto_IPI_vBC"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPIIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPI)item.imposto.Items[1]).Item).Items[0]));
                                    }
                                }
                            }
                        }
                    }


                    // The ST note is appended only when both values were set for this item and
                    // neither is "0,00", which is how "{0:n}" renders zero under pt-BR. For
                    // example base "100,00" and value "18,00" add "*BC do ICMS ST R$ 100,00  Valor
                    // do ICMS ST R$ 18,00".
                    if (sTempVBCST != "" && sTempVICMSST != "")
                    {
                        if (sTempVBCST != "0,00" && sTempVICMSST != "0,00")
                        {
                            nTemp = nTemp + "*BC do ICMS ST R$ " + sTempVBCST + "  Valor do ICMS ST R$ " + sTempVICMSST;
                        }
                    }

                    // The commercial and taxable unit prices are compared as strings, so the
                    // taxable unit price is added whenever the two texts differ.
                    if (item.prod.vUnCom != item.prod.vUnTrib)
                    {
                        nTemp = nTemp + "*" + string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(item.prod.vUnTrib)) + " por " + item.prod.uTrib;
                    }

                    if (!string.IsNullOrWhiteSpace(item.prod.xPed))
                    {
                        nTemp += "*Pedido de compra: " + item.prod.xPed;
                    }

                    // When the order number was not written just above, a newline comes before the
                    // item-of-order note.
                    if (!string.IsNullOrWhiteSpace(item.prod.nItemPed))
                    {
                        if (string.IsNullOrWhiteSpace(item.prod.xPed))
                        {
                            nTemp += "\n";
                        }
                        nTemp += "*Item do Pedido: " + item.prod.nItemPed;
                    }

                    if (item.infAdProd != null)
                    {
                        // Asterisks inside the item's additional information become newlines. The
                        // leading "\n*" puts the label on its own line.
                        if (item.infAdProd.Trim() != "")
                        {
                            nTemp += "\n*Informações Adicionais: " +
                                     item.infAdProd.Replace("*", "\n");
                        }
                    }

                    if (item.prod.Items != null)
                    {
                        // The type of the first product element decides the block. The foreach
                        // then casts every element of Items to TNFeInfNFeDetProdMed, so a mixed
                        // list would throw.
                        if (item.prod.Items[0].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdMed))
                        {
                            foreach (EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdMed item1 in item.prod.Items)
                            {
                                // One line per medicine batch: quantity with three decimals,
                                // manufacture and expiry dates as dd/MM/yyyy, and the maximum
                                // consumer price with two decimals.
                                nTemp += "*MEDICAMENTOS: Nr LOTE: " + item1.nLote +
                                         "  QTD.: " + string.Format("{0:n3}", QuaneVia.Conversao.StringToDouble(item1.qLote)) +
                                         "  FABRICAÇÃO: " + Convert.ToDateTime(item1.dFab).ToString("dd/MM/yyyy") +
                                         "  VALIDADE: " + Convert.ToDateTime(item1.dVal).ToString("dd/MM/yyyy") +
                                         "  PREÇO MÁXIMO CONSUMIDOR: " + string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(item1.vPMC));
                            }
                        }
                    }

                    if (item.prod.Items != null)
                    {
                        // A vehicle block uses only the first product element, cast to
                        // TNFeInfNFeDetProdVeicProd.
                        if (item.prod.Items[0].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProd))
                        {
                            EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProd itemVeic = ((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProd)item.prod.Items[0]);

                            string condVeic = "";
                            string cTemp = "";
                            string cTemp2 = "";

                            // The condition, operation type and restriction enums map to fixed
                            // labels. A value not listed leaves the label "".
                            switch (itemVeic.condVeic)
                            {
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdCondVeic.Item1:
                                    condVeic = "1 - Acabado";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdCondVeic.Item2:
                                    condVeic = "2 - Inacabado";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdCondVeic.Item3:
                                    condVeic = "3 - Semi-Acabado";
                                    break;
                            }

                            switch (itemVeic.tpOp)
                            {
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                    cTemp = "0 - Venda concessionária";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                    cTemp = "1 - Faturamento direto para consumidor final";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                    cTemp = "2 - Venda entre concessionárias";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                    cTemp = "OUTROS";
                                    break;
                            }

                            switch (itemVeic.tpRest)
                            {
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpRest.Item0:
                                    cTemp2 = "0-Não há";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpRest.Item1:
                                    cTemp2 = "1-Alienação Fiduciária";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpRest.Item2:
                                    cTemp2 = "2-Arrendamento Mercantil";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpRest.Item3:
                                    cTemp2 = "3-Reserva de Domínio";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpRest.Item4:
                                    cTemp2 = "4-Penhor";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpRest.Item9:
                                    cTemp2 = "5-Outras";
                                    break;

                            }

                            // The vehicle fields are appended as "\n"-separated label/value pairs,
                            // using each raw field value as it is.
                            nTemp = nTemp + "\nTipo do Veiculo: " + itemVeic.tpVeic + "  Modelo: " + itemVeic.cMod;
                            nTemp = nTemp + "\nAno Fabricação: " + itemVeic.anoFab + "  Ano Modelo: " + itemVeic.anoMod;
                            nTemp = nTemp + "\nChassi: " + itemVeic.chassi + "  Motor: " + itemVeic.nMotor;
                            nTemp = nTemp + "\nSerie: " + itemVeic.nSerie + "\n" +
                                                                  "CMT: " + itemVeic.CMT + "\n" +
                                                                  "Pot: " + itemVeic.pot + "\n" +
                                                                  "Cilin: " + itemVeic.cilin;
                            nTemp = nTemp + "\nPeso Liquido: " + itemVeic.pesoL + "\n" +
                                                                 "Peso Bruto: " + itemVeic.pesoB;
                            nTemp = nTemp + "\nCombustivel: " + itemVeic.tpComb + "\n" +
                                                                  "Distancia Eixos: " + itemVeic.dist;
                            nTemp = nTemp + "\nCor: " + itemVeic.cCor + " - " +
                                                                 itemVeic.xCor + "\n" +
                                                                 "Codigo da Cor: " + itemVeic.cCorDENATRAN;
                            nTemp = nTemp + "\nCondição: " + condVeic + "\n" +
                                                                    "VIN: " + itemVeic.VIN + "\n" +
                                                                    "Proprietario: " + itemVeic.tpPint;
                            nTemp = nTemp + "\nEspecie: " + itemVeic.espVeic + "\n" + cTemp;

                            nTemp = nTemp + "\nLotação: " + itemVeic.lota + "\n" + cTemp2;
                        }
                    }

                    // The accumulated item text is stored in item_InfAdProd before the row is
                    // added.
                    linhaItem["item_InfAdProd"] = nTemp;

                    jalveTia.Tables["item"].Rows.Add(linhaItem);
                }

                // The dataset returned has all seven tables filled as above.
                return jalveTia;
            }
            catch (Exception e)
            {
                // The message text and the extra arguments passed to EvbeRen are fixed, whatever
                // the cause.
                String sMensagem = "Ocorreu um Erro ao Gerar o DataSet para a Representação Gráfica";
                // Any failure is rethrown as EvbeRen with a fixed message and e passed along.
                // This covers a null required element, a bad date or a failed cast. The partly
                // built dataset is not returned.
                throw new QuaneVia.EvbeRen(sMensagem, e, "VallaTro", "geraDanfeDataSet", "Formato do Retorno WebService Invalido");
            }
        }
    }
}
