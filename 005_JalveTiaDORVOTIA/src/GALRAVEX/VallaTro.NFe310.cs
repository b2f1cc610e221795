/*
 * Turns a processed electronic invoice (a PL_008d.TNfeProc) into the rows of a dsDanfe DataSet for
 * printing, and returns that DataSet. geraDanfeDataSet first switches the current thread to the
 * pt-BR culture, then fills one row each in DANFE_IDE, DANFE_DEST, DANFE_FAT, DANFE_DUP,
 * DANFE_ISSQN and DANFE_TRANSP, and one DANFE_PROD row per invoice item. Almost every value is
 * stored as display text that is already formatted: masked documents, grouped keys, N2 or N3
 * amounts and dd/MM/yyyy dates. The access key comes from GerarChaveNG and item quantities from
 * AjustarCasasDecimais, both members of the same partial class. Any exception on the way is
 * rethrown as QuaneVia.EvbeRen, so the caller never gets a DataSet that is only partly filled.
 */
using System;
using System.Data;
using EnotaNFe.Modelos.MSEFAZ.PL_008d;
using QuaneVia;
using PL_008d = EnotaNFe.Modelos.MSEFAZ.PL_008d;

namespace JalveTia.DORVOTIA.GALRAVEX
{
	public partial class VallaTro
	{
		/// <summary>
		/// Reads NFeProc and many of its nested nodes without null checks (emit, ide,
		/// total.ICMSTot, transp, dest.enderDest, det and each item's imposto.Items), so those must
		/// be present. logotipo and cliente are optional: the logo bytes are stored as given, and a
		/// null cliente only changes versaoAppSW.
		/// </summary>
		public static dsDanfe geraDanfeDataSet( PL_008d.TNfeProc NFeProc, byte[] logotipo, Modelos.TClienteWebR cliente)
		{
			// Every table is looked up by name in this DataSet (DANFE_IDE, DANFE_DEST and the
			// rest), so the dsDanfe schema must define these tables and every column written
			// below.
			dsDanfe retorno = new dsDanfe(); 

            try
            {
                // The culture change persists on the calling thread after the method returns,
                // because the previous culture is not restored. Later N2 formats depend on it:
                // 1234.5 becomes "1.234,50", and the ICMS-ST check on the items compares against
                // "0,00".
                if (System.Threading.Thread.CurrentThread.CurrentCulture.Name != "pt-BR")
                {
                    System.Globalization.CultureInfo pCultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR");
                    System.Threading.Thread.CurrentThread.CurrentCulture = pCultureInfo;
                    // The UI culture is set as well, so resources resolved later on this thread
                    // also use pt-BR.
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pt-BR");
                }

                // Header row. It is filled completely and only then added, at the end of the
                // header section.
                DataRow rowDANFE = retorno.Tables["DANFE_IDE"].NewRow();

                // emit.Item holds the emitter's document number, which is either a CNPJ or a CPF.
                string stTmp = NFeProc.NFe.infNFe.emit.Item;
                // The mask is chosen by length after trimming. Fourteen or more characters get the
                // CNPJ mask, and anything shorter, such as an 11-digit number, gets the CPF mask.
                // The same rule is used for the recipient and the carrier.
                rowDANFE["DANFE_emit_CNPJ"] = stTmp.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(stTmp) : QuaneVia.Conversao.StringToCPF(stTmp);
                rowDANFE["DANFE_emit_IE"] = NFeProc.NFe.infNFe.emit.IE;
                rowDANFE["DANFE_emit_IEST"] = NFeProc.NFe.infNFe.emit.IEST;
                rowDANFE["DANFE_emit_RazaoSocial"] = NFeProc.NFe.infNFe.emit.xNome;
                rowDANFE["DANFE_emit_Endereco"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // The street number is prefixed with ", " so that it can follow the street name
                // directly. A blank number gives "", so no dangling comma is printed. nro must not
                // be null here.
                rowDANFE["DANFE_emit_EnderecoNumero"] = NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "";
                rowDANFE["DANFE_emit_EnderecoComplemento"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                rowDANFE["DANFE_emit_EnderecoBairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                rowDANFE["DANFE_emit_EnderecoCidade"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                rowDANFE["DANFE_emit_EnderecoUF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.tpString);
                // A null or blank CEP gives "". Only a non-blank value goes through StringToCEP.
                rowDANFE["DANFE_emit_EnderecoCEP"] = NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? (NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "") : "";
                // The phone gets a "Fone: " label only when a non-blank number exists, so the
                // printed header has no empty label.
                rowDANFE["DANFE_emit_EnderecoTelefone"] = NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? (NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Fone: " + QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "") : "";
                // "DORVOTIA.GALRAVEXL.Wing" is chosen when cliente is not null and ListaAplicacoes
                // has a non-null entry for at least one of the three application keys. Otherwise,
                // including when cliente is null, the value is "SoftwareHouse".
                rowDANFE["versaoAppSW"] = cliente != null && (cliente.ListaAplicacoes["DORVOTIAPortalNFeNET"] != null || cliente.ListaAplicacoes["CNGNFeNET"] != null || cliente.ListaAplicacoes["DORVOTIAPortalNFeAPP"] != null) ? "DORVOTIA.GALRAVEXL.Wing" : "SoftwareHouse";
                rowDANFE["version"] = 1;
                // The invoice number is left-padded to nine digits and split into three groups of
                // three. For example, "1234" becomes "000001234" and then "000.001.234".
                stTmp = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                rowDANFE["DANFE_ide_nNF"] = stTmp.Substring(0, 3) + "." + stTmp.Substring(3, 3) + "." + stTmp.Substring(6, 3);
                // The series is left-padded to three digits, so "1" prints as "001".
                rowDANFE["DANFE_ide_serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                // tpNumero makes EnumToString return the numeric code of the enum value instead of
                // its name.
                rowDANFE["DANFE_ide_tpAmb"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.tpNumero);
                rowDANFE["DANFE_ide_tpEmis"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.tpNumero);
                rowDANFE["DANFE_ide_tpImp"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.tpNumero);
                // When there is no authorization protocol the field is empty. Otherwise it reads
                // "nProt - dd/MM/yyyy - HH:mm:ss", with dhRecbto parsed under the pt-BR culture
                // set above.
                rowDANFE["DANFE_infProt_nProt"] = NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " - " + DateTime.Parse(NFeProc.protNFe.infProt.dhRecbto).ToString("dd/MM/yyyy - HH:mm:ss");

                // The access key as text, built by GerarChaveNG from the NFe itself rather than
                // taken from infNFe.Id.
                string chave = GerarChaveNG(NFeProc.NFe);

                // Each Insert shifts the characters after it one place to the right, so a step of
                // five puts a space after every four characters. With a bound of 42, spaces go in
                // at 4, 9, … 39, eight in all.
                for (int cont = 4; cont < 42; cont += 5)
                    chave = chave.Insert(cont, @" ");

                rowDANFE["DANFE_infNFe_Id"] = chave;
                rowDANFE["DANFE_ide_natOp"] = NFeProc.NFe.infNFe.ide.natOp;
                // dhEmi must be parseable, because a blank or malformed value throws here. That
                // aborts the whole DataSet through the catch below.
                rowDANFE["DANFE_ide_dEmi"] = DateTime.Parse(NFeProc.NFe.infNFe.ide.dhEmi).ToString("dd/MM/yyyy - HH:mm:ss");
                // The optional departure/entry timestamp is split into a date column and a time
                // column (next line). A blank value leaves both empty.
                rowDANFE["DANFE_ide_dSaiEnt"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("dd/MM/yyyy");
                rowDANFE["DANFE_ide_hSaiEnt"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("HH:mm:ss");
                // Removes every "NFe" occurrence from Id, leaving the digits of the key.
                rowDANFE["DANFE_infNFe_Id2"] = NFeProc.NFe.infNFe.Id.Replace("NFe", "");

                // Same grouping as for the key above, but with ten insertions at 4, 9, … 49. A
                // 44-digit Id therefore prints as eleven groups of four.
                for (int cont = 4; cont < 50; cont += 5)
                    rowDANFE["DANFE_infNFe_Id2"] = rowDANFE["DANFE_infNFe_Id2"].ToString().Insert(cont, @" ");

                // ICMS totals are converted to double and formatted with N2 under pt-BR, so a
                // value of 1500 is stored as "1.500,00".
                rowDANFE["DANFE_Total_vBC"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                rowDANFE["DANFE_Total_vICMS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                rowDANFE["DANFE_Total_vBCST"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                rowDANFE["DANFE_Total_vST"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                rowDANFE["DANFE_Total_vProd"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                rowDANFE["DANFE_Total_vFrete"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                rowDANFE["DANFE_Total_vSeg"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                rowDANFE["DANFE_Total_vDesc"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                rowDANFE["DANFE_Total_vOutro"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                rowDANFE["DANFE_Total_vIPI"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                rowDANFE["DANFE_Total_vNF"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                // vTotTrib is optional. When it is blank the column stays "" instead of "0,00".
                rowDANFE["DANFE_Total_vTotTrib"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib) ? ""
                    : String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib));
                rowDANFE["DANFE_logotipo"] = logotipo;
                // Estimate of how many extra printed lines the additional-information text needs.
                // It decides below whether the text is also copied to info2.
                int linhasAdicionais = 0;
                // stTmp is reused from here on as the builder for the additional-information text.
                stTmp = "";

                // transp.Items and transp.ItemsElementName are parallel arrays: the element name
                // at index cont says what Items[cont] is, so only entries named reboque are cast
                // to TVeiculo.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    for (int cont = 0; cont < NFeProc.NFe.infNFe.transp.ItemsElementName.Length; cont++)
                    {
                        if (NFeProc.NFe.infNFe.transp.ItemsElementName[cont] == PL_008d.ItemsChoiceType5.reboque)
                        {
                            // Each trailer adds one line, "Placa <placa> RNTC <RNTC> - <UF>",
                            // ending with a newline.
                            stTmp += @"Placa ";
                            stTmp += ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[cont]).placa;
                            stTmp += @" RNTC ";
                            stTmp += ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[cont]).RNTC;
                            stTmp += @" - ";
                            stTmp += QuaneVia.Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[cont]).UF, Conversao.dropDownListTipoDado.tpString);
                            stTmp += "\n";
                        }
                    }
                }
                // The free-text complement follows the trailers and is skipped when infAdic or
                // infCpl is missing.
                stTmp += NFeProc.NFe.infNFe.infAdic != null
                && NFeProc.NFe.infNFe.infAdic.infCpl != null ? NFeProc.NFe.infNFe.infAdic.infCpl + "\n" : "";

                // A delivery address, when present, is added as one line "Local de Entrega
                // :street, number, complement - district - city - UF". Null parts simply print as
                // empty text between the separators.
                stTmp += NFeProc.NFe.infNFe.entrega != null ? "Local de Entrega :"
+ NFeProc.NFe.infNFe.entrega.xLgr + ", "
+ NFeProc.NFe.infNFe.entrega.nro + ", "
+ NFeProc.NFe.infNFe.entrega.xCpl + " - "
+ NFeProc.NFe.infNFe.entrega.xBairro + " - "
+ NFeProc.NFe.infNFe.entrega.xMun + " - "
+ QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.tpString)
+ "\n" : "";

                // A pickup address, when present, is added as one line in the same layout as the
                // delivery address.
                stTmp += NFeProc.NFe.infNFe.retirada != null ? "Local para retirada :"
+ NFeProc.NFe.infNFe.retirada.xLgr + ", "
+ NFeProc.NFe.infNFe.retirada.nro + ", "
+ NFeProc.NFe.infNFe.retirada.xCpl + " - "
+ NFeProc.NFe.infNFe.retirada.xBairro + " - "
+ NFeProc.NFe.infNFe.retirada.xMun + " - "
+ QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.tpString)
+ "\n" : "";

                // Information for the tax authority is added last, and only when both infAdic and
                // infAdFisco exist.
                stTmp += NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "Info do Fisco :" + NFeProc.NFe.infNFe.infAdic.infAdFisco + "\n" : "" : "";
                // Turns the two-character sequence backslash-n inside the XML text into real line
                // breaks. Literal "\n" markers in infCpl or infAdFisco therefore break lines like
                // the ones added above.
                stTmp = stTmp.Replace("\\n", "\n");
                // Info always receives the full text. info2 below gets a copy only when the text
                // is judged long.
                rowDANFE["Info"] = stTmp;

                // Splitting on newlines gives one more element than there are newlines, because
                // each section ends with "\n". So aux.Length - 1 counts the line breaks.
                string[] aux = stTmp.Split('\n');
                linhasAdicionais = aux.Length - 1;

                // A single line break, usually one section with its trailing newline, counts as no
                // extra lines.
                if (linhasAdicionais == 1)
                    linhasAdicionais = 0;

                // Every segment also adds one line for each full 120 characters it holds. A
                // 250-character segment adds 250 / 120 = 2 in integer division.
                foreach (string item in aux)
                {
                    int cont = (int)(item.Length / 120);

                    linhasAdicionais = linhasAdicionais + cont;
                }

                // Example: "A\nB\nC\n" with B 250 characters long gives 3 line breaks plus 2 for
                // the length, a total of 5. That is not above 6, so info2 stays unset. Only a
                // total of 7 or more copies the text into info2.
                if (linhasAdicionais > 6)
                    rowDANFE["info2"] = stTmp;

                retorno.Tables["DANFE_IDE"].Rows.Add(rowDANFE);

                #region Dados do Destinatario/Remetente
                // Recipient row. It reuses the emitter's column names (DANFE_emit_*) but holds the
                // data from dest.
                rowDANFE = retorno.Tables["DANFE_DEST"].NewRow();
                rowDANFE["version"] = 1;
                stTmp = NFeProc.NFe.infNFe.dest.Item;
                // dest.Item must be non-null, and the CNPJ/CPF choice follows the same length rule
                // as for the emitter.
                rowDANFE["DANFE_emit_CNPJ"] = stTmp.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(stTmp) : QuaneVia.Conversao.StringToCPF(stTmp);
                rowDANFE["DANFE_emit_RazaoSocial"] = NFeProc.NFe.infNFe.dest.xNome;
                // The address is assembled into one column as "street, number - complement". Each
                // part is dropped when null or blank, so "Rua A", "10" and a blank complement give
                // "Rua A, 10".
                stTmp = NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "";
                stTmp += NFeProc.NFe.infNFe.dest.enderDest.nro != null ? NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "" : "";
                stTmp += NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "" : "";

                rowDANFE["DANFE_emit_Endereco"] = stTmp;
                rowDANFE["DANFE_emit_EnderecoBairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                rowDANFE["DANFE_emit_EnderecoCidade"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                rowDANFE["DANFE_emit_EnderecoUF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.tpString);
                // CEP and phone go straight to the converters, with no blank check and no "Fone: "
                // prefix, unlike the emitter fields.
                rowDANFE["DANFE_emit_EnderecoCEP"] = QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                rowDANFE["DANFE_emit_EnderecoTelefone"] = QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                rowDANFE["DANFE_emit_IE"] = NFeProc.NFe.infNFe.dest.IE;

                retorno.Tables["DANFE_DEST"].Rows.Add(rowDANFE);
                #endregion
                #region Dados da fatura
                // Invoice (fatura) row. It is always added, even when the note has no billing
                // data.
                rowDANFE = retorno.Tables["DANFE_FAT"].NewRow();
                rowDANFE["version"] = 1;
                // Payment type is stored as a code with its label. A value outside the three cases
                // leaves dup_indPag unset.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case PL_008d.TNFeInfNFeIdeIndPag.Item0: rowDANFE["dup_indPag"] = "0 - Pagamento a Vista"; break;
                    case PL_008d.TNFeInfNFeIdeIndPag.Item1: rowDANFE["dup_indPag"] = "1 - Pagamento a Prazo"; break;
                    case PL_008d.TNFeInfNFeIdeIndPag.Item2: rowDANFE["dup_indPag"] = "2 - Outros"; break;
                }
                // Billing totals are filled only when both cobr and cobr.fat exist. The fatura
                // discount goes into this table's DANFE_Total_vDesc column, not into the header's.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        rowDANFE["DANFE_fat_nFat"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        rowDANFE["DANFE_fat_vOrig"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        rowDANFE["DANFE_Total_vDesc"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        rowDANFE["DANFE_fat_vLiq"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }

                retorno.Tables["DANFE_FAT"].Rows.Add(rowDANFE);
                #endregion
                #region Dados da duplicata
                // Installment (duplicata) row. The eight strings build newline-separated text
                // columns, one set for the left half of the block and one for the right.
                rowDANFE = retorno.Tables["DANFE_DUP"].NewRow();
                string dup_parcela_Left = "";
                string dup_nDup_Left = "";
                string dup_dVenc_Left = "";
                string dup_vDup_Left = "";
                string dup_parcela_Right = "";
                string dup_nDup_Right = "";
                string dup_dVenc_Right = "";
                string dup_vDup_Right = "";
                rowDANFE["version"] = 1;
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // pageBreak is the 1-based installment number and also the limit counter:
                        // installments after the 24th are not printed, although the "n/total"
                        // labels still use the full count.
                        int pageBreak = 1;
                        // The layout depends on tpImp. Item1 builds two side-by-side columns,
                        // Item2 builds a single running line, and any other value leaves the
                        // installment fields empty.
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case PL_008d.TNFeInfNFeIdeTpImp.Item1:
                                foreach (PL_008d.TNFeInfNFeCobrDup item in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (pageBreak <= 24)
                                    {
                                        // Odd numbers go to the left column and even numbers to
                                        // the right. With three installments, 1/3 and 3/3 are on
                                        // the left and 2/3 is on the right.
                                        if (pageBreak % 2 != 0)
                                        {
                                            // The post-increment writes the current number and
                                            // advances the counter in one step, which is why it
                                            // appears only in the label line of each branch.
                                            dup_parcela_Left += pageBreak++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            dup_nDup_Left += item.nDup + "\n";
                                            // A blank due date still adds "\n", so the four
                                            // strings of a column keep the same number of lines
                                            // and stay aligned row by row.
                                            dup_dVenc_Left += item.dVenc != "" ? Convert.ToDateTime(item.dVenc).ToString("dd/MM/yyyy") + "\n" : "\n";
                                            dup_vDup_Left += String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(item.vDup)) + "\n";
                                        }
                                        else
                                        {
                                            // Same four fields as the left branch, collected in
                                            // the right-side strings.
                                            dup_parcela_Right += pageBreak++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            dup_nDup_Right += item.nDup + "\n";
                                            dup_dVenc_Right += item.dVenc != "" ? Convert.ToDateTime(item.dVenc).ToString("dd/MM/yyyy") + "\n" : "\n";
                                            dup_vDup_Right += String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(item.vDup)) + "\n";
                                        }
                                    }
                                }
                                // Column mapping: the left installment labels go to dup_nDup_Left,
                                // and the left nDup, dVenc and vDup go to the columns without a
                                // side suffix. The right side uses its own *_Right columns.
                                rowDANFE["dup_nDup_Left"] = dup_parcela_Left;
                                rowDANFE["dup_nDup"] = dup_nDup_Left;
                                rowDANFE["dup_dVenc"] = dup_dVenc_Left;
                                rowDANFE["dup_vDup"] = dup_vDup_Left;
                                rowDANFE["dup_parcela_Right"] = dup_parcela_Right;
                                rowDANFE["dup_nDup_Right"] = dup_nDup_Right;
                                rowDANFE["dup_dVenc_Right"] = dup_dVenc_Right;
                                rowDANFE["dup_vDup_Right"] = dup_vDup_Right;
                                break;

                            // Single-line layout. Each installment becomes "n/total nDup dueDate
                            // value", and all of them are collected in dup_parcela_Left.
                            case PL_008d.TNFeInfNFeIdeTpImp.Item2:
                                foreach (PL_008d.TNFeInfNFeCobrDup item in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (pageBreak <= 24)
                                    {
                                        // Adds " - " before every entry except the first,
                                        // separating installments on the same line.
                                        if (dup_parcela_Left.Trim() != "")
                                        dup_parcela_Left += " - ";
                                        // The due date is left empty when dVenc is "", and the
                                        // value uses N2, so an entry reads like "1/2 001 <date>
                                        // 50,00".
                                        dup_parcela_Left += pageBreak++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " " + item.nDup + " " + (item.dVenc != "" ? Convert.ToDateTime(item.dVenc).ToString("dd/MM/yyyy") : "") + " " + String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(item.vDup));
                                    }
                                }
                                rowDANFE["dup_nDup_Left"] = dup_parcela_Left;
                                break;
                        }
                    }
                }

                // Added whether or not cobr.dup exists, so this table always holds exactly one
                // row.
                retorno.Tables["DANFE_DUP"].Rows.Add(rowDANFE);
                #endregion
                #region Dados ISSQN
                // Service tax (ISSQN) row. The municipal registration is always copied, and the
                // totals only when ISSQNtot exists.
                rowDANFE = retorno.Tables["DANFE_ISSQN"].NewRow();
                rowDANFE["version"] = 1;
                rowDANFE["DANFE_emit_IM"] = NFeProc.NFe.infNFe.emit.IM;

                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    rowDANFE["DANFE_V_TOTAL_SERV"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    rowDANFE["DANFE_Total_vBC"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    rowDANFE["DANFE_V_TOTAL_ISS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }

                retorno.Tables["DANFE_ISSQN"].Rows.Add(rowDANFE);
                #endregion
                #region Transportador
                // Carrier row. modfrete stays "" when modFrete matches none of the four cases.
                rowDANFE = retorno.Tables["DANFE_TRANSP"].NewRow();
                string modfrete = "";
                rowDANFE["version"] = 1;
                switch (NFeProc.NFe.infNFe.transp.modFrete)
                {
                    case PL_008d.TNFeInfNFeTranspModFrete.Item0: modfrete = "0 - Transporte Terceiro/CIF"; break;
                    case PL_008d.TNFeInfNFeTranspModFrete.Item1: modfrete = "1 - Transporte Terceiro/FOB"; break;
                    case PL_008d.TNFeInfNFeTranspModFrete.Item2: modfrete = "2 - Transporte Próprio/REMETENTE"; break;
                    case PL_008d.TNFeInfNFeTranspModFrete.Item9: modfrete = "9 - Sem Transporte"; break;
                }

                rowDANFE["DANFE_transp_modFrete"] = modfrete;

                // Carrier identity is optional. Without transporta, only the freight mode and the
                // vehicle and volume data can be filled.
                if (NFeProc.NFe.infNFe.transp.transporta != null)
                {
                    rowDANFE["DANFE_emit_RazaoSocial"] = NFeProc.NFe.infNFe.transp.transporta.xNome;

                    // The carrier's CNPJ/CPF is masked by the same length rule, and only when a
                    // document is present.
                    if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                    {
                        stTmp = NFeProc.NFe.infNFe.transp.transporta.Item;
                        rowDANFE["DANFE_emit_CNPJ"] = stTmp.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(stTmp) : QuaneVia.Conversao.StringToCPF(stTmp);
                    }

                    rowDANFE["DANFE_transporta_xEnder"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    rowDANFE["DANFE_emit_EnderecoCidade"] = NFeProc.NFe.infNFe.transp.transporta.xMun;

                    // UFSpecified is the serializer's presence flag for the optional UF element.
                    // Without it, UF holds only the enum default, so the column is left unset.
                    if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                        rowDANFE["DANFE_emit_EnderecoUF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.tpString);

                    rowDANFE["DANFE_emit_IE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }

                // Only the first transport item is checked. When it is a veicTransp, its plate,
                // RNTC and UF fill the vehicle columns. Trailers were already listed in the
                // header's Info text.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == PL_008d.ItemsChoiceType5.veicTransp)
                    {
                        rowDANFE["DANFE_veicTransp_placa"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                        rowDANFE["DANFE_veicTransp_RNTC"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                        rowDANFE["DANFE_veicTransp_UF"] = QuaneVia.Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF, Conversao.dropDownListTipoDado.tpString);
                    }
                }

                // One line per volume in each column, so every column has the same number of
                // lines. Weights use N3, so a gross weight of 12.5 prints as "12,500".
                if (NFeProc.NFe.infNFe.transp.vol != null)
                {
                    string vol_qVol = "";
                    string vol_esp = "";
                    string vol_marca = "";
                    string vol_nVol = "";
                    string vol_pesoB = "";
                    string vol_pesoL = "";

                    foreach (PL_008d.TNFeInfNFeTranspVol item in NFeProc.NFe.infNFe.transp.vol)
                    {
                        vol_qVol += item.qVol + "\n";
                        vol_esp += item.esp + "\n";
                        vol_marca += item.marca + "\n";
                        vol_nVol += item.nVol + "\n";
                        vol_pesoB += String.Format("{0:N3}", QuaneVia.Conversao.StringToDouble(item.pesoB)) + "\n";
                        vol_pesoL += String.Format("{0:N3}", QuaneVia.Conversao.StringToDouble(item.pesoL)) + "\n";
                    }
                    rowDANFE["DANFE_transp_vol_qVol"] = vol_qVol;
                    rowDANFE["DANFE_transp_vol_esp"] = vol_esp;
                    rowDANFE["DANFE_transp_vol_marca"] = vol_marca;
                    rowDANFE["DANFE_transp_vol_nVol"] = vol_nVol;
                    rowDANFE["DANFE_transp_vol_pesoB"] = vol_pesoB;
                    rowDANFE["DANFE_transp_vol_pesoL"] = vol_pesoL;
                }

                retorno.Tables["DANFE_TRANSP"].Rows.Add(rowDANFE);
                #endregion
                #region Dados dos Itens.
                // One DANFE_PROD row per item, added at the end of each pass. det must not be
                // null.
                foreach (PL_008d.TNFeInfNFeDet item in NFeProc.NFe.infNFe.det)
                {
                    rowDANFE = retorno.Tables["DANFE_PROD"].NewRow();
                    rowDANFE["version"] = 1;
                    rowDANFE["DANFE_prod_cProd"] = item.prod.cProd;

                    // stTmp starts as the product description and collects all the extra item
                    // information below. At the end of the item it is stored in DANFE_infProd.
                    stTmp = item.prod.xProd;

                    rowDANFE["DANFE_prod_NCM"] = item.prod.NCM;

                    // CFOP uses the single-argument EnumToString overload, unlike the calls above
                    // that pass a dropDownListTipoDado.
                    rowDANFE["DANFE_prod_CFOP"] = QuaneVia.Conversao.EnumToString(item.prod.CFOP);

                    rowDANFE["DANFE_prod_uCom"] = item.prod.uCom;
                    // Quantity and unit price go through AjustarCasasDecimais instead of a fixed
                    // N2, so their decimal places are decided there.
                    rowDANFE["DANFE_prod_qCom"] = AjustarCasasDecimais(item.prod.qCom);
                    rowDANFE["DANFE_prod_vUnCom"] = AjustarCasasDecimais(item.prod.vUnCom);
                    rowDANFE["DANFE_Total_vProd"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(item.prod.vProd));
                    // The item discount is copied as the raw XML string, without N2 formatting.
                    rowDANFE["DANFE_Total_vDesc"] = item.prod.vDesc;
                    rowDANFE["DANFE_Total_vTotTrib"] = string.IsNullOrWhiteSpace(item.imposto.vTotTrib) ? "" : String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(item.imposto.vTotTrib));

                    // Buscando CSO/CST dos impostos
                    string vICMSST = "";
                    // vICMSST and vBCST stay "" unless one of the ST-bearing ICMS groups below
                    // sets them. That keeps the "Base ST" text off items that have no ST.
                    string vBCST = "";

                    // imposto.Items[0] is expected to be the ICMS node. The checks compare exact
                    // runtime types, and each group sets only the columns that its type carries.
                    if (item.imposto.Items[0].GetType() == typeof(TNFeInfNFeDetImpostoICMS))
                    {
                        if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            // The CST column joins two numeric codes: origin, then CST. Origin 0
                            // with CST 00 gives "000".
                            rowDANFE["DANFE_prod_CST"] = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.tpNumero) + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.tpNumero);
                            rowDANFE["DANFE_Total_vBC"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            rowDANFE["DANFE_prod_pICMS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            rowDANFE["DANFE_Total_vICMS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                        {
                            // ICMS10 also carries ST values. The chained assignment stores them in
                            // the row and keeps them in the locals for the text appended later.
                            rowDANFE["DANFE_prod_CST"] = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.tpNumero) + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.tpNumero);
                            rowDANFE["DANFE_Total_vBC"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            rowDANFE["DANFE_prod_pICMS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            rowDANFE["DANFE_Total_vICMS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                            rowDANFE["DANFE_prod_vICMSST"] = vICMSST = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST));
                            rowDANFE["DANFE_Total_vBCST"] = vBCST = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                        {
                            rowDANFE["DANFE_prod_CST"] = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.tpNumero) + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.tpNumero);
                            rowDANFE["DANFE_Total_vBC"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            rowDANFE["DANFE_prod_pICMS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            rowDANFE["DANFE_Total_vICMS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                        {
                            rowDANFE["DANFE_prod_CST"] = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.tpNumero) + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.tpNumero);
                            rowDANFE["DANFE_prod_vICMSST"] = vICMSST = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST));
                            rowDANFE["DANFE_Total_vBCST"] = vBCST = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                        {
                            // ICMS40 has no base or rate here, so only the origin and CST code are
                            // shown.
                            rowDANFE["DANFE_prod_CST"] = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.tpNumero) + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.tpNumero);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                        {
                            rowDANFE["DANFE_prod_CST"] = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.tpNumero) + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.tpNumero);
                            rowDANFE["DANFE_Total_vBC"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            rowDANFE["DANFE_prod_pICMS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            rowDANFE["DANFE_Total_vICMS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                        {
                            // ICMS60 likewise sets only the origin and CST code.
                            rowDANFE["DANFE_prod_CST"] = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.tpNumero) + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.tpNumero);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                        {
                            rowDANFE["DANFE_prod_CST"] = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.tpNumero) + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.tpNumero);
                            rowDANFE["DANFE_Total_vBC"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            rowDANFE["DANFE_prod_pICMS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            rowDANFE["DANFE_Total_vICMS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                            rowDANFE["DANFE_prod_vICMSST"] = vICMSST = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST));
                            rowDANFE["DANFE_Total_vBCST"] = vBCST = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                        {
                            rowDANFE["DANFE_prod_CST"] = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.tpNumero) + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.tpNumero);
                            rowDANFE["DANFE_Total_vBC"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            rowDANFE["DANFE_prod_pICMS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            rowDANFE["DANFE_Total_vICMS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                            rowDANFE["DANFE_prod_vICMSST"] = vICMSST = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST));
                            rowDANFE["DANFE_Total_vBCST"] = vBCST = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSPart))
                        {
                            // ICMSPart fills the normal ICMS columns and also the ST columns and
                            // locals.
                            rowDANFE["DANFE_prod_CST"] = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.tpNumero) + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.tpNumero);
                            rowDANFE["DANFE_Total_vBC"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            rowDANFE["DANFE_prod_pICMS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            rowDANFE["DANFE_Total_vICMS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                            rowDANFE["DANFE_prod_vICMSST"] = vICMSST = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST));
                            rowDANFE["DANFE_Total_vBCST"] = vBCST = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSST))
                        {
                            // ICMSST sets only the origin and CST code. Its amounts are not
                            // copied.
                            rowDANFE["DANFE_prod_CST"] = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.tpNumero) + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.tpNumero);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN101))
                        {
                            // For the SN groups the second code is CSOSN instead of CST, so origin
                            // 0 with CSOSN 102 gives "0102".
                            rowDANFE["DANFE_prod_CST"] = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.tpNumero) + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.tpNumero);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN102))
                        {
                            rowDANFE["DANFE_prod_CST"] = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.tpNumero) + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.tpNumero);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN201))
                        {
                            // SN201 carries ST values, which go to the row and to the locals in
                            // the same way as ICMS10.
                            rowDANFE["DANFE_prod_CST"] = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.tpNumero) + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.tpNumero);
                            rowDANFE["DANFE_prod_vICMSST"] = vICMSST = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST));
                            rowDANFE["DANFE_Total_vBCST"] = vBCST = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN202))
                        {
                            rowDANFE["DANFE_prod_CST"] = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.tpNumero) + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.tpNumero);
                            rowDANFE["DANFE_prod_vICMSST"] = vICMSST = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST));
                            rowDANFE["DANFE_Total_vBCST"] = vBCST = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN500))
                        {
                            // SN500 shows only the origin and CSOSN.
                            rowDANFE["DANFE_prod_CST"] = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.tpNumero) + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.tpNumero);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN900))
                        {
                            // SN900 is the only SN group that fills base, rate and ICMS value as
                            // well as ST.
                            rowDANFE["DANFE_prod_CST"] = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.tpNumero) + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.tpNumero);
                            rowDANFE["DANFE_Total_vBC"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            rowDANFE["DANFE_prod_pICMS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            rowDANFE["DANFE_Total_vICMS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                            rowDANFE["DANFE_prod_vICMSST"] = vICMSST = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST));
                            rowDANFE["DANFE_Total_vBCST"] = vBCST = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST));
                        }
                    }

                    // IPI is looked for only at Items[1], and only when that node is a TIpi
                    // holding a taxed (IPITrib) group. Other cases leave the IPI columns empty.
                    if (item.imposto.Items.Length > 1)
                    {
                        if (item.imposto.Items[1].GetType() == typeof(TIpi))
                        {
                            if (((TIpi)item.imposto.Items[1]).Item.GetType() == typeof(TIpiIPITrib))
                            {
                                rowDANFE["DANFE_Total_vIPI"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TIpiIPITrib)((TIpi)item.imposto.Items[1]).Item).vIPI));

                                // In IPITrib, Items and ItemsElementName pair up. When the first
                                // element is vBC, the rate-based form applies and Items[1] is read
                                // as the rate.
                                if (((TIpiIPITrib)((TIpi)item.imposto.Items[1]).Item).ItemsElementName != null)
                                {
                                    if (((TIpiIPITrib)((TIpi)item.imposto.Items[1]).Item).ItemsElementName[0] == ItemsChoiceType.vBC)
                                    {//Aliquota do IPI
                                        rowDANFE["DANFE_prod_pIPI"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TIpiIPITrib)((TIpi)item.imposto.Items[1]).Item).Items[1]));
                                    }
                                }
                            }
                        }
                    }

                    // Incluir Impostos ICMSST
                    if (vICMSST != "" && vBCST != "")
                        if (vICMSST != "0,00" && vBCST != "0,00")
                            stTmp += @" Base ST: " + vBCST + @", Valor ST: " + vICMSST;

                    // The two unit values are compared as strings. Whenever the texts differ, a
                    // line with the taxable unit value (N4) and the taxable unit is added.
                    if (item.prod.vUnCom != item.prod.vUnTrib)
                        stTmp += @"<br />Valor unitário de tributação : " + String.Format("{0:N4}", QuaneVia.Conversao.StringToDouble(item.prod.vUnTrib)) + @", unidade tributável : " + item.prod.uTrib;

                    // Purchase order number, added only when present.
                    if (!string.IsNullOrWhiteSpace(item.prod.xPed))
                        stTmp += @"<br />Pedido de compra: " + item.prod.xPed;

                    // Without a purchase order line before it, the order item number starts on a
                    // new line instead of following "Pedido de compra".
                    if (!string.IsNullOrWhiteSpace(item.prod.nItemPed))
                    {
                        if (string.IsNullOrWhiteSpace(item.prod.xPed))
                            stTmp += "\n";

                        stTmp += @"; Item: " + item.prod.nItemPed;
                    }

                    // Extra product information is appended after a "<br />", with literal
                    // backslash-n sequences turned into real line breaks, as in the header text.
                    if (item.infAdProd != null)
                        if (item.infAdProd.Trim() != "")
                            stTmp += @"<br />" + item.infAdProd.Replace("\\n", "\n");

                    // Batch lines are added only when the first product detail element is a
                    // TNFeInfNFeDetProdMed. The loop then casts every element to that type and
                    // writes one line per batch, with N3 quantity and N2 price.
                    if (item.prod.Items != null)
                    {
                        if (item.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            foreach (EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdMed rastro in item.prod.Items)
                            {
                                stTmp += @"<br />Lote: " + rastro.nLote + " Qtde: " + String.Format("{0:N3}", QuaneVia.Conversao.StringToDouble(rastro.qLote)) + " Fab: " + Convert.ToDateTime(rastro.dFab).ToString("dd/MM/yyyy") + " Venc: " + Convert.ToDateTime(rastro.dVal).ToString("dd/MM/yyyy") + " PMC: " + String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(rastro.vPMC));
                            }
                        }
                    }

                    // Vehicle details are added when the first product detail element is a
                    // TNFeInfNFeDetProdVeicProd. Only that first element is read.
                    if (item.prod.Items != null)
                    {
                        if (item.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            TNFeInfNFeDetProdVeicProd veic = (TNFeInfNFeDetProdVeicProd)item.prod.Items[0];

                            string condVeic = "";
                            string tpOp = "";
                            string tpRest = "";

                            // Each coded vehicle field is turned into "code - label" text. A value
                            // outside the cases leaves its text "".
                            switch (veic.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item1: condVeic = @"1 - acabado"; break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item2: condVeic = @"2 - inacabado"; break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item3: condVeic = @"3 - semiacabado"; break;
                            }

                            switch (veic.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0: tpOp = @"0 - Venda concessionária"; break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1: tpOp = @"1 - Faturamento direto"; break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2: tpOp = @"2 - Venda direta"; break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3: tpOp = "2 - Outros"; break;
                            }

                            switch (veic.tpRest)
                            {
                                case TNFeInfNFeDetProdVeicProdTpRest.Item0: tpRest += "0 - Não há"; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item1: tpRest += "1 - Alienação Fiduciária"; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item2: tpRest += "2 - Arrendamento Mercantil"; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item3: tpRest += "3 - Reserva de Domínio"; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item4: tpRest += "4 - Penhor de Veículos"; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item5: tpRest += "5 - Outras"; break;
                            }
                            // Builds the vehicle block. Fields are separated by two spaces, and
                            // lines are broken both by "<br />" and by "\n", so the result
                            // contains both kinds of breaks.
                            stTmp += @"<br />Tipo: " + veic.tpVeic
                                + @"  Mod.: " + veic.cMod
                                + @"  Fabr.: " + veic.anoFab
                                + @"  Modelo: " + veic.anoMod
                                + @"  Chassi: " + veic.chassi
                                + @"  Motor: " + veic.nMotor
                                + @"  Serie: " + veic.nSerie
                                + @"<br />C.M.Trac.: " + veic.CMT
                                + @"  Pot.: " + veic.pot
                                + @"  Cil.: " + veic.cilin
                                + @"  " + "\n"
                                + @"Pes.Líq.: " + veic.pesoL
                                + @"  Pes.Bruto: " + veic.pesoB
                                + @"  Comb.: " + veic.tpComb
                                + @"  Dist.: " + veic.dist
                                + @"  " + "\n"
                                + @"Cod.Cor: " + veic.cCor
                                + @"  Descrição: " + veic.xCor
                                + @"  Cod.Cor DENATRAN: " + veic.cCorDENATRAN
                                + @"  " + "\n"
                                + @"Cond.Veic: " + condVeic
                                + @"  VIN: " + veic.VIN
                                + @"  Tipo/Pint: " + veic.tpPint
                                + @"  " + "\n"
                                + @"Esp.Veic: " + veic.espVeic
                                + @"  Tipo Op: " + tpOp
                                + @"  " + "\n"
                                + @"Lotação: " + veic.lota
                                + @"  Rest.: " + tpRest;
                        }
                    }

                    // DANFE_infProd receives the description together with everything appended for
                    // this item.
                    rowDANFE["DANFE_infProd"] = stTmp;

                    // The row is added only after all of its columns are set. Any exception while
                    // filling an item goes to the catch block.
                    retorno.Tables["DANFE_PROD"].Rows.Add(rowDANFE);
                }
                #endregion
            }
            catch (Exception e)
            {
                // Any failure is wrapped in EvbeRen with the original as the inner exception,
                // and the partly filled DataSet is discarded.
                throw new QuaneVia.EvbeRen("Erro ao gerar o DataSet necessário para geração do DANFE! ", e, "Erro origem: Component.VallaTro.geraDanfeDataSet", "Ajudar Software", "suporte@empresa.example");
            }

			// Reached only when every section finished without an exception, so the returned
			// DataSet holds all the rows built above.
			return retorno;
		}
    }
}
