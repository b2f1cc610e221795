/*
 * Turns an invoice processing record (TNfeProc) into a dsDanfe dataset, filling one table per
 * printed section. The single static method walks the invoice tree section by section: header and
 * emitter, recipient, invoice, installments, ISSQN, carrier, then the product lines. For each
 * section it takes a detached row from the named table, fills its columns with formatted strings,
 * and adds the row back. Each section table gets one row. The item table gets one row per product
 * line. Numbers arrive as strings; they are parsed to double and reformatted with the
 * QuaneVia.Conversao helpers. Any failure aborts the whole build, and the caller never receives a
 * half-filled dataset.
 */
using System;
using System.Data;
using EnotaNFe.Modelos.MSEFAZ.PL_006s;
using System.Xml.Serialization;
using Modelos;

namespace JalveTia.DORVOTIA.JALBEZA
{
    public partial class VallaTro
    {
        /// <summary>
        /// Builds a dsDanfe with a single row each for header, recipient, invoice, installments,
        /// ISSQN and carrier, plus one item row per product line. The client may be null. Any
        /// exception is rethrown as EvbeRen with the original as its inner exception.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, Byte[] logotipo, TClienteWebR cliente)
        {
            // Everything below runs inside one try. A failure in any section is handled by the
            // catch at the end, whether it is a null sub-object, an unparsable date or an index
            // past the end of a string.
            try
            {

            // A new dsDanfe is created on each call, so no state is shared between invocations and
            // the caller owns the returned instance.
            dsDanfe danfe = new dsDanfe();

            #region Cabecalho
            // NewRow only creates a detached row with the table's columns. The row becomes part of
            // the table only at Rows.Add. Every column name used with the indexer must exist in
            // the dataset schema, or the indexer throws.
            DataRow row = danfe.Tables["dtsDados_Cabecalho"].NewRow();
            // aux is a scratch string reused in turn for the emitter document, number, keys,
            // additional info, recipient address and product name. Each use assigns it before
            // appending.
            String aux;

            #region Emitente
            aux = NFeProc.NFe.infNFe.emit.Item;
            // A CPF has 11 digits and a CNPJ 14. Any identifier shorter than 14 characters after
            // trimming is formatted as a CPF, and anything longer as a CNPJ, so "12345678000190"
            // takes the CNPJ branch.
            row["C_D_EMIT"] = aux.Trim().Length < 14 ? QuaneVia.Conversao.StringToCPF(aux) : QuaneVia.Conversao.StringToCNPJ(aux);
            row["I_I_EMIT"] = NFeProc.NFe.infNFe.emit.IE;
            row["S_IEST_EMIT"] = NFeProc.NFe.infNFe.emit.IEST;
            row["N_A_EMIT"] = NFeProc.NFe.infNFe.emit.xNome;

            row["R_A_EMIT"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
            // The "N " prefix is added only when the number is non-blank, so a blank number leaves
            // the column empty. Trim is called on nro directly, so this line expects nro to be
            // present.
            row["N_R_EMIT"] = NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? "N " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "";
            row["C_A_EMIT"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
            row["B_A_EMIT"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
            row["M_A_EMIT"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
            // State fields throughout this method use the Texto mode of EnumToString. Code fields
            // such as environment, emission type, operation type and tax origin use Valor.
            row["U_F_EMIT"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, QuaneVia.Conversao.dropDownListTipoDado.Texto);
            // The nested conditional yields an empty string when CEP is null and also when it is
            // only whitespace. Only a non-blank CEP reaches StringToCEP.
            row["C_P_EMIT"] = NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "" : "";
            // The phone has the same null-or-blank guard as the CEP, and only a non-blank phone
            // gets the "Telefone: " label and formatting. The "?" suffix is appended in every
            // case, so this column is never empty.
            row["T_L_EMIT"] = (NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Telefone: " + QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "": "") + "?";
            #endregion
            // URL is blank when a client is given and at least one of its application entries
            // "CL", "NG" or "PG" is non-null. With no client, or with all three entries null, it
            // is "visualizacao".
            row["URL"] = cliente != null ? cliente.ListaAplicacoes["CL"] != null || cliente.ListaAplicacoes["NG"] != null || cliente.ListaAplicacoes["PG"] != null ? "" : "visualizacao" : "visualizacao";
            // I_TIPOEMISSAO is set to 1 in the row of every table this method fills, including
            // each item row.
            row["I_TIPOEMISSAO"] = 1;
            
            // The document number is zero-padded to nine characters and split into three groups of
            // three, so "1234" becomes "000001234" and then "000.001.234". PadLeft never shortens
            // a longer value, and only its first nine characters are used.
            aux = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
            row["N_F_NOTAFISCAL"] = aux.Substring(0, 3) + "." + aux.Substring(3, 3) + "." + aux.Substring(6, 3);
            // The series is zero-padded to three characters, so "1" prints as "001".
            row["S_S_SERIE"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
            row["T_T_AMBIENTE"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, QuaneVia.Conversao.dropDownListTipoDado.Valor);
            row["T_T_EMISSAO"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, QuaneVia.Conversao.dropDownListTipoDado.Valor);
            row["T_R_NF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, QuaneVia.Conversao.dropDownListTipoDado.Valor);
            // Without an authorization protocol the field is empty. Otherwise it holds the
            // protocol number and the receipt timestamp joined by " - ".
            row["P_A_TRANSACAO"] = NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " - " + NFeProc.protNFe.infProt.dhRecbto;

            // The key from GerarChave gets a space inserted at 4, 9, 14 and so on up to 39. The
            // step is 5 because each insert shifts the rest of the string right by one. Eight
            // spaces are added, which separates the first eight groups of four characters.
            aux = GerarChave(NFeProc.NFe);
            for (int i = 4; i < 42; i += 5)
                aux = aux.Insert(i, " ");
            row["C_B_NF"] = aux;
            row["N_T_FISCAL"] = NFeProc.NFe.infNFe.ide.natOp;
            // Convert.ToDateTime parses with the current culture, and the result is reprinted as
            // day/month/year. An unparsable date throws and ends the build through the catch.
            row["D_E_NF"] = Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dEmi).ToString("dd/MM/yyyy");
            // A missing or whitespace exit date leaves the column empty instead of failing the
            // parse. The exit time is copied as given, without formatting.
            row["D_S_NF"] = String.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dSaiEnt).ToString("dd/MM/yyyy");
            row["H_S_NF"] = NFeProc.NFe.infNFe.ide.hSaiEnt;
            // Replace removes every "NFe" from the Id. The remaining text then gets ten spaces at
            // 4, 9, up to 49, so a 44-digit access key comes out as eleven groups of four. Insert
            // throws if the text has fewer than 40 characters.
            aux = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
            for (int i = 4; i < 50; i += 5)
                aux = aux.Insert(i, " ");
            row["C_A_NF"] = aux;

            #region ValoresDoTotal
            // Each total is parsed to double and formatted with a thousands separator and two
            // decimals. String.Format uses the current culture, so 1234.5 prints as "1,234.50"
            // with an English-style culture and as "1.234,50" under pt-BR.
            row["I_B_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
            row["I_I_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
            row["I_B_NFS"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
            row["I_B_NFE"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
            row["T_P_OD_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
            row["I_F_NE"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
            row["T_S_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
            row["D_D_PRODUTO"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
            row["T_I_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
            row["I_I_NFI"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
            row["T_N_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
            #endregion
            // The logo bytes go into the header row as given, with no resizing or conversion here.
            row["LOGOTIPO"] = logotipo;

            #region InformacoesAdicionais
            // Additional information is built in a fixed order: the complementary text, then the
            // delivery address, then the pickup address, then the tax authority note. Each address
            // starts on a new line with its label. The note is appended after " FISCO: " with no
            // line break. When infAdic is null the text starts empty.
            aux = NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl : "";
            // Address parts are joined with " , " and " - " without blank checks, so an absent
            // complement still leaves its separator. For example: "Rua A , 10 ,  , Centro - Cidade
            // - SP".
            aux += NFeProc.NFe.infNFe.entrega != null ? "\r\nLOCAL DE ENTREGA: " + NFeProc.NFe.infNFe.entrega.xLgr + " , " + NFeProc.NFe.infNFe.entrega.nro + " , " + NFeProc.NFe.infNFe.entrega.xCpl + " , " + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, QuaneVia.Conversao.dropDownListTipoDado.Texto) : "";
            aux += NFeProc.NFe.infNFe.retirada != null ? "\r\nLOCAL DE RETIRADA: " + NFeProc.NFe.infNFe.retirada.xLgr + " , " + NFeProc.NFe.infNFe.retirada.nro + " , " + NFeProc.NFe.infNFe.retirada.xCpl + " , " + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, QuaneVia.Conversao.dropDownListTipoDado.Texto) : "";
            aux += NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? " FISCO: " + NFeProc.NFe.infNFe.infAdic.infAdFisco : "" : "";

            // This replacement collapses a bare "\n" followed by an appended "\r\n" into a single
            // line break. For example, "obs\n" followed by "\r\nLOCAL DE ENTREGA: ..." becomes
            // "obs\r\nLOCAL DE ENTREGA: ...".
            row["I_A_C"] = aux.Replace("\n\r\n", "\r\n");
            #endregion
            // The header row is attached only after all of its columns are set. Columns never
            // assigned keep their column default.
            danfe.Tables["dtsDados_Cabecalho"].Rows.Add(row);
            #endregion

            #region Destinatario
            // The recipient table uses the same column names as the emitter part of the header
            // (C_D_EMIT, N_A_EMIT and so on), but in its own row.
            row = danfe.Tables["dtsDados_Destinatarios"].NewRow();
            row["I_TIPOEMISSAO"] = 1;
            aux = NFeProc.NFe.infNFe.dest.Item;
            // This is the same CPF/CNPJ choice as for the emitter, written as >= 14 instead of <
            // 14.
            row["C_D_EMIT"] = aux.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(aux) : QuaneVia.Conversao.StringToCPF(aux);
            row["N_A_EMIT"] = NFeProc.NFe.infNFe.dest.xNome;
            // Street, number and complement are merged into one column. The number is added after
            // " , " and the complement after " - ", each only when non-null and non-blank. So "Rua
            // A", "10" and "Sala 2" give "Rua A , 10 - Sala 2", and a blank number gives "Rua A -
            // Sala 2".
            aux = NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "";
            aux += NFeProc.NFe.infNFe.dest.enderDest.nro != null ? NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? " , " + NFeProc.NFe.infNFe.dest.enderDest.nro : "" : "";
            aux += NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "" : "";
            row["R_A_EMIT"] = aux;
            row["B_A_EMIT"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
            row["M_A_EMIT"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
            row["U_F_EMIT"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, QuaneVia.Conversao.dropDownListTipoDado.Texto);
            row["C_P_EMIT"] = QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
            row["T_L_EMIT"] = QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
            row["I_I_EMIT"] = NFeProc.NFe.infNFe.dest.IE;
            danfe.Tables["dtsDados_Destinatarios"].Rows.Add(row);
            #endregion

            #region Fatura
            row = danfe.Tables["dtsDados_Fatura"].NewRow();
            row["I_TIPOEMISSAO"] = 1;
            // Each payment indicator maps to a fixed label. Any other value leaves I_P_FATURA
            // unset in the row.
            switch (NFeProc.NFe.infNFe.ide.indPag)
            {
                case TNFeInfNFeIdeIndPag.Item0: { row["I_P_FATURA"] = "PAGAMENTO À VISTA"; break; }
                case TNFeInfNFeIdeIndPag.Item1: { row["I_P_FATURA"] = "PAGAMENTO A PRAZO"; break; }
                case TNFeInfNFeIdeIndPag.Item2: { row["I_P_FATURA"] = "OUTROS"; break; }
            }
            // The invoice number and values are filled only when both the charge group and its
            // invoice subgroup exist. Otherwise the row carries just the payment label.
            if (NFeProc.NFe.infNFe.cobr != null)
            {
                if (NFeProc.NFe.infNFe.cobr.fat != null)
                {
                    row["N_F_FATURA"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                    row["V_O_FATURA"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                    // The invoice discount goes into a column named D_D_PRODUTO. The header and
                    // item rows use the same name for their own discounts, but each sits in its
                    // own table.
                    row["D_D_PRODUTO"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                    row["V_L_FATURA"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                }
            }
            // The invoice row is added whether or not cobr exists, so this table always ends with
            // exactly one row.
            danfe.Tables["dtsDados_Fatura"].Rows.Add(row);
            #endregion

            #region Duplicatas
            // Installments are laid out according to the print format tpImp. The row is added even
            // when there is no charge group, no installment list or another tpImp value; in those
            // cases it holds only I_TIPOEMISSAO.
            row = danfe.Tables["dtsDados_Duplicatas"].NewRow();
            // The plain variables collect the odd-numbered installments and the _1 variables the
            // even-numbered ones. Each entry ends with "\r\n" so the number, date and value
            // columns line up line by line.
            String parcela = "", numeroDuplicata = "", vencimento = "", valorDuplicata = "", parcela_1 = "", numeroDuplicata_1 = "", vencimento_1 = "", valorDuplicata_1 = "";
            // numeroParcela is the 1-based position of the next installment to print. It is also
            // the counter checked against the limit of 20.
            int numeroParcela = 1;
            row["I_TIPOEMISSAO"] = 1;
            if (NFeProc.NFe.infNFe.cobr != null)
            {
                if (NFeProc.NFe.infNFe.cobr.dup != null)
                {
                    switch (NFeProc.NFe.infNFe.ide.tpImp)
                    {
                        // In this format installments alternate between two column sets. With
                        // three installments, numbers 1 and 3 go to the first set and number 2 to
                        // the second. Only the number, due date and value columns of each set are
                        // written to the row.
                        case TNFeInfNFeIdeTpImp.Item1:
                            foreach (TNFeInfNFeCobrDup duplicata in NFeProc.NFe.infNFe.cobr.dup)
                            {
                                // numeroParcela advances only inside this branch. Once it passes
                                // 20 the loop still runs over the remaining installments but adds
                                // nothing.
                                if (numeroParcela <= 20) //quantidade maxima de Parcelas que cabem na DANFE modelo NFE
                                {
                                    if (numeroParcela % 2 != 0) //Impar
                                    {
                                        // The post-increment labels this installment, for example
                                        // "3 de 5" with five installments in the list. It also
                                        // moves the counter on, which decides the odd/even branch
                                        // for the next pass. The total is the full list length,
                                        // even when it exceeds 20.
                                        parcela += (numeroParcela++) + " de " + NFeProc.NFe.infNFe.cobr.dup.Length + "\r\n";
                                        numeroDuplicata += duplicata.nDup + "\r\n";
                                        // An empty due date still adds a line break, so the date
                                        // column stays aligned with the number and value columns.
                                        vencimento += duplicata.dVenc != "" ? Convert.ToDateTime(duplicata.dVenc).ToString("dd/MM/yyyy") + "\r\n" : "\r\n";
                                        valorDuplicata += String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(duplicata.vDup)) + "\r\n";
                                    }
                                    else //Par
                                    {
                                        parcela_1 += (numeroParcela++) + " de " + NFeProc.NFe.infNFe.cobr.dup.Length + "\r\n";
                                        numeroDuplicata_1 += duplicata.nDup + "\r\n";
                                        vencimento_1 += duplicata.dVenc != "" ? Convert.ToDateTime(duplicata.dVenc).ToString("dd/MM/yyyy") + "\r\n" : "\r\n";
                                        valorDuplicata_1 += String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(duplicata.vDup)) + "\r\n";
                                    }
                                }
                            }
                            row["N_D_FATURA"] = numeroDuplicata;
                            row["V_V_FATURA"] = vencimento;
                            row["T_V_FATURA"] = valorDuplicata;
                            row["N_D_FATURA_1"] = numeroDuplicata_1;
                            row["V_V_FATURA_1"] = vencimento_1;
                            row["T_V_FATURA_1"] = valorDuplicata_1;
                            break;
                        // In this format all installments go into one text column. Each entry is
                        // the number, due date and value joined by " - ", for example "001 -
                        // dd/MM/yyyy - 150.00".
                        case TNFeInfNFeIdeTpImp.Item2:
                            foreach (TNFeInfNFeCobrDup duplicata in NFeProc.NFe.infNFe.cobr.dup)
                            {
                                if (numeroParcela <= 20) //quantidade maxima de Parcelas que cabem na DANFE modelo NFE
                                {
                                    // Five spaces separate entries and are added only once the
                                    // text already holds an entry, so the line never starts with
                                    // the separator.
                                    if (parcela.Trim() != "") parcela += "     ";
                                    // When the due date is an empty string, its part and one " - "
                                    // are omitted, giving "001 - 150.00".
                                    parcela += duplicata.nDup + " - " + (duplicata.dVenc != "" ? Convert.ToDateTime(duplicata.dVenc).ToString("dd/MM/yyyy") + " - " : "") + String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(duplicata.vDup));
                                    numeroParcela++;
                                }
                            }
                            row["N_D_RETRATO"] = parcela;
                            break;
                    }
                }
            }
            danfe.Tables["dtsDados_Duplicatas"].Rows.Add(row);
            #endregion

            #region ISSQN
            row = danfe.Tables["dtsDados_ISSQN"].NewRow();
            row["I_TIPOEMISSAO"] = 1;
            // ISSQN values are filled only when the service tax total exists, and the municipal
            // registration comes from the emitter. The row is added either way.
            if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
            {
                row["I_M_EMIT"] = NFeProc.NFe.infNFe.emit.IM;
                row["V_S_EMIT"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                row["I_B_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                row["V_I_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
            }
            danfe.Tables["dtsDados_ISSQN"].Rows.Add(row);
            #endregion

            #region Transportadora
            row = danfe.Tables["dtsDados_Transportadora"].NewRow();
            row["I_TIPOEMISSAO"] = 1;
            // aaa is a second scratch string. Here it holds the carrier's document; later it holds
            // each product's tax origin.
            String modFrete, aaa;

            modFrete = "";
            // Each freight mode maps to a fixed label. A value outside the four listed leaves
            // modFrete as an empty string, which is still written to the row.
            switch (NFeProc.NFe.infNFe.transp.modFrete)
            {
                case TNFeInfNFeTranspModFrete.Item0: { modFrete = "EMITENTE"; break; }
                case TNFeInfNFeTranspModFrete.Item1: { modFrete = "DESTINATÁRIO"; break; }
                case TNFeInfNFeTranspModFrete.Item2: { modFrete = "REMETENTE"; break; }
                case TNFeInfNFeTranspModFrete.Item3: { modFrete = "TRANSPORTADOR"; break; }
            }
            
            row["F_F_FRETE"] = modFrete;
            // Carrier columns are written only when the carrier group exists. Inside it, the
            // document is formatted only when present, using the same 14-character CPF/CNPJ rule.
            if (NFeProc.NFe.infNFe.transp.transporta != null)
            {
                row["N_A_EMIT"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                {
                    aaa = NFeProc.NFe.infNFe.transp.transporta.Item;
                    row["C_D_EMIT"] = aaa.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(aaa) : QuaneVia.Conversao.StringToCPF(aaa);
                }
                row["E_A_EMIT"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                row["M_A_EMIT"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                // UFSpecified follows the XmlSerializer convention for optional value-type
                // elements. When it is false, UF holds only the enum's default and the column is
                // left unset.
                if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                    row["U_F_EMIT"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, QuaneVia.Conversao.dropDownListTipoDado.Texto);
                row["I_I_EMIT"] = NFeProc.NFe.infNFe.transp.transporta.IE;
            }
            // Only the first transport choice is inspected, with ItemsElementName[0] naming what
            // Items[0] holds. The vehicle columns are filled only when that first element is a
            // veicTransp, which is why Items[0] is cast to TVeiculo.
            if (NFeProc.NFe.infNFe.transp.Items != null)
            {
                if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == ItemsChoiceType5.veicTransp)
                {
                    row["P_T_C"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                    row["V_A_C"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                    row["U_F_VEICULO"] = QuaneVia.Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF, QuaneVia.Conversao.dropDownListTipoDado.Texto);
                }
            }
            // Only the first volume entry is printed; further volumes are not read. Weights keep
            // four decimals, so 12.5 prints as "12.5000" with a dot decimal separator.
            if (NFeProc.NFe.infNFe.transp.vol != null)
            {
                row["Q_V_NF"] = NFeProc.NFe.infNFe.transp.vol[0].qVol;
                row["E_V_NF"] = NFeProc.NFe.infNFe.transp.vol[0].esp;
                row["M_V_NF"] = NFeProc.NFe.infNFe.transp.vol[0].marca;
                row["N_V_NF"] = NFeProc.NFe.infNFe.transp.vol[0].nVol;
                row["P_B_V_NF"] = String.Format("{0:#,##0.0000}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoB));
                row["P_L_V_NF"] = String.Format("{0:#,##0.0000}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoL));
            }
            danfe.Tables["dtsDados_Transportadora"].Rows.Add(row);
            #endregion

            #region Produtos
            // Each product line becomes its own row, and det is iterated in order, so item rows
            // follow the invoice's line order.
            foreach (TNFeInfNFeDet item in NFeProc.NFe.infNFe.det)
            {
                row = danfe.Tables["dtsDados_Itens"].NewRow();
                row["I_TIPOEMISSAO"] = 1;
                row["C_CODIGO"] = item.prod.cProd;
                // aux holds the product description until the end of the loop body, where it is
                // written to CODIGO after all tax columns.
                aux = item.prod.xProd;
                if (item.prod.Items != null)
                {
                    // Medicine data is read only when the first element of prod.Items is a
                    // medicine entry. The loop then casts every element, so it relies on the list
                    // holding only medicine entries.
                    if (item.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                    {
                        String vPMC, lote;
                        vPMC = lote = "";
                        // Each medicine adds one line to the price column and one to the batch
                        // column, both ending in "\r\n", so the two stay paired line by line.
                        foreach (TNFeInfNFeDetProdMed med in item.prod.Items)
                        {
                            vPMC += QuaneVia.Conversao.DecimalToString(med.vPMC) + "\r\n";
                            lote += med.nLote + "\r\n";
                        }
                        row["T_V_G_PRODUTO"] = vPMC;
                        row["L_L_PRODUTO"] = lote;
                    }
                }
                row["C_S_T"] = item.prod.NCM;
                // CFOP uses the single-argument EnumToString overload, unlike the other enum
                // fields in this method.
                row["C_F_O_P"] = QuaneVia.Conversao.EnumToString(item.prod.CFOP);
                row["UN_UNIDADE"] = item.prod.uCom;
                // Quantity and unit value keep four decimals and the product value two. The
                // discount on the next lines is stored as the raw string, without parsing or
                // formatting.
                row["QTDE_QTDE"] = String.Format("{0:#,##0.0000}", QuaneVia.Conversao.StringToDouble(item.prod.qCom));
                row["VU_VALOR"] = String.Format("{0:#,##0.0000}", QuaneVia.Conversao.StringToDouble(item.prod.vUnCom));
                row["T_P_OD_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(item.prod.vProd));
                row["D_D_PRODUTO"] = item.prod.vDesc;
                // ICMS columns are filled only when the first tax element is an ICMS group. Its
                // Item is then matched by exact runtime type against seventeen concrete variants.
                // A variant not listed, or a subclass of one, fills none of the ICMS columns.
                if (item.imposto.Items[0].GetType() == typeof(TNFeInfNFeDetImpostoICMS))
                {
                    if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))//00
                    {
                        // The tax code column is the origin value followed by the CST value, so
                        // origin "0" and CST "00" give "000". The SN variants further down append
                        // CSOSN instead of CST.
                        aaa = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["C_S_O_C_P_P"] = aaa + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        // Base, rate and ICMS value are each parsed and formatted to two decimals,
                        // so a rate of "18.0000" prints as 18.00.
                        row["I_B_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                        row["A_I_PRODUTO"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                        row["I_I_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                    }
                    else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))//10
                    {
                        aaa = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["C_S_O_C_P_P"] = aaa + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["I_B_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                        row["A_I_PRODUTO"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                        row["I_I_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                        // The per-unit ST amount divides this variant's vICMSST by the taxable
                        // quantity qTrib. The quotient goes to DoubleToString with 2, and that
                        // result to DecimalToString. For example, vICMSST 10.00 over qTrib 4 gives
                        // 2.5 per unit.
                        row["V_V_U_P"] = QuaneVia.Conversao.DecimalToString(QuaneVia.Conversao.DoubleToString(QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST) / QuaneVia.Conversao.StringToDouble(item.prod.qTrib), 2));
                    }
                    else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))//20
                    {
                        aaa = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["C_S_O_C_P_P"] = aaa + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["I_B_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                        row["A_I_PRODUTO"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                        row["I_I_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                    }
                    else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))//30
                    {
                        aaa = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["C_S_O_C_P_P"] = aaa + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        // For this variant only the code and the per-unit ST amount are filled.
                        // Base, rate and ICMS value stay unset in the row.
                        row["V_V_U_P"] = QuaneVia.Conversao.DecimalToString(QuaneVia.Conversao.DoubleToString(QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST) / QuaneVia.Conversao.StringToDouble(item.prod.qTrib), 2));
                    }
                    else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))//40
                    {
                        // Only the code column is written for this variant.
                        aaa = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["C_S_O_C_P_P"] = aaa + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                    }
                    else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))//51
                    {
                        aaa = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["C_S_O_C_P_P"] = aaa + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["I_B_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                        row["A_I_PRODUTO"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                        row["I_I_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                    }
                    else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))//60
                    {
                        aaa = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["C_S_O_C_P_P"] = aaa + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        // This variant divides the retained amount vICMSSTRet, not vICMSST, by
                        // qTrib.
                        row["V_V_U_P"] = QuaneVia.Conversao.DecimalToString(QuaneVia.Conversao.DoubleToString(QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSSTRet) / QuaneVia.Conversao.StringToDouble(item.prod.qTrib), 2));
                    }
                    else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))//70
                    {
                        aaa = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["C_S_O_C_P_P"] = aaa + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["I_B_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                        row["A_I_PRODUTO"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                        row["I_I_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                        row["V_V_U_P"] = QuaneVia.Conversao.DecimalToString(QuaneVia.Conversao.DoubleToString(QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST) / QuaneVia.Conversao.StringToDouble(item.prod.qTrib), 2));
                    }
                    else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))//90
                    {
                        aaa = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["C_S_O_C_P_P"] = aaa + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["I_B_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                        row["A_I_PRODUTO"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                        row["I_I_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                        row["V_V_U_P"] = QuaneVia.Conversao.DecimalToString(QuaneVia.Conversao.DoubleToString(QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST) / QuaneVia.Conversao.StringToDouble(item.prod.qTrib), 2));
                    }
                    else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSPart))//Part
                    {
                        aaa = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["C_S_O_C_P_P"] = aaa + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["I_B_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                        row["A_I_PRODUTO"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                        row["I_I_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                        row["V_V_U_P"] = QuaneVia.Conversao.DecimalToString(QuaneVia.Conversao.DoubleToString(QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST) / QuaneVia.Conversao.StringToDouble(item.prod.qTrib), 2));
                    }
                    else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSST))//ST 
                    {
                        // Only the code column is written for this variant.
                        aaa = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["C_S_O_C_P_P"] = aaa + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                    }
                    else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN101))//SN101
                    {
                        // SN101 and SN102 write only the origin plus CSOSN code.
                        aaa = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["C_S_O_C_P_P"] = aaa + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                    }
                    else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN102))//SN102
                    {
                        aaa = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["C_S_O_C_P_P"] = aaa + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                    }
                    else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN201))//SN201
                    {
                        aaa = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        // Here the per-unit ST amount is written before the code. The order has no
                        // effect because they are separate columns.
                        row["V_V_U_P"] = QuaneVia.Conversao.DecimalToString(QuaneVia.Conversao.DoubleToString(QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST) / QuaneVia.Conversao.StringToDouble(item.prod.qTrib), 2));
                        row["C_S_O_C_P_P"] = aaa + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                    }
                    else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN202))//SN202
                    {
                        aaa = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["V_V_U_P"] = QuaneVia.Conversao.DecimalToString(QuaneVia.Conversao.DoubleToString(QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST) / QuaneVia.Conversao.StringToDouble(item.prod.qTrib), 2));
                        row["C_S_O_C_P_P"] = aaa + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                    }
                    else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN500))//SN500
                    {
                        // Only the origin plus CSOSN code is written for SN500.
                        aaa = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["C_S_O_C_P_P"] = aaa + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                    }
                    else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN900))//SN900
                    {
                        // SN900 is the one SN variant that fills every ICMS column: code, base,
                        // rate, value and per-unit ST amount.
                        aaa = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["C_S_O_C_P_P"] = aaa + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Valor);
                        row["I_B_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                        row["A_I_PRODUTO"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                        row["I_I_NF"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                        row["V_V_U_P"] = QuaneVia.Conversao.DecimalToString(QuaneVia.Conversao.DoubleToString(QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST) / QuaneVia.Conversao.StringToDouble(item.prod.qTrib), 2));
                    }
                }
                // IPI is looked for only as the second tax element. A line whose tax list has one
                // element, or whose second element is another group, gets no IPI columns.
                if (item.imposto.Items.Length > 1)
                {
                    if (item.imposto.Items[1].GetType() == typeof(TNFeInfNFeDetImpostoIPI)) // IPI
                    {
                        // Only the IPITrib variant supplies values. Any other IPI variant leaves
                        // the IPI columns unset.
                        if (((TNFeInfNFeDetImpostoIPI)item.imposto.Items[1]).Item.GetType() == typeof(TNFeInfNFeDetImpostoIPIIPITrib))
                        {
                            row["I_I_NFI"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)item.imposto.Items[1]).Item).vIPI));
                            // ItemsElementName names what each entry in Items holds. When the
                            // first entry is the base value vBC, Items[1] is taken as the next
                            // calculation value and printed to two decimals in A_I_IPI.
                            if (((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)item.imposto.Items[1]).Item).ItemsElementName != null)
                            {
                                if (((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)item.imposto.Items[1]).Item).ItemsElementName[0] == ItemsChoiceType.vBC)
                                    row["A_I_IPI"] = String.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)item.imposto.Items[1]).Item).Items[1]));
                            }
                        }
                    }
                }
                // The description is written last, under CODIGO, while the product code went to
                // C_CODIGO at the start of the row.
                row["CODIGO"] = aux;
                // A fresh row is created on each pass, so item rows share no column values with
                // one another.
                danfe.Tables["dtsDados_Itens"].Rows.Add(row);
            }
            #endregion
            // This is reached only when every section succeeded. The dataset then holds the
            // header, recipient, invoice, installment, ISSQN and carrier rows, plus one row per
            // product line.
            return danfe;
            }
            catch (Exception ex)
            {
                // The wrapping exception carries a fixed message and the method, class and project
                // names as context. The original exception is passed along as its inner exception.
                String mensagem, metodo, classe, projeto;
                metodo = "geraDanfeDataSet";
                classe = "DORVOTIA.JALBEZA.VallaTro";
                projeto = "JalveTia";
                mensagem = "Erro na geração do danfe";
                throw new QuaneVia.EvbeRen(mensagem, ex, classe, metodo, projeto);
            }
        }
    }
}
