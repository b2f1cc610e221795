/*
 * Turns a parsed, authorised NF-e process object into a typed DANFE dataset whose columns hold
 * display-ready strings rather than raw values. The single method walks the invoice in a fixed
 * order: issuer header and notes, recipient, billing, installments, service tax, carrier, and then
 * one row per product line. Numbers and dates are formatted only after the thread culture is
 * forced to pt-BR, so decimal commas and day-first dates depend on that first step. A few locals,
 * chiefly the row variable, the notes buffer and a counter, are shared from section to section, so
 * a section that reuses one sets it afresh before reading it.
 */
using System;
using EnotaNFe.Modelos.MSEFAZ.PL_008d;
using System.Data;
using QuaneVia;
using System.Threading;
using System.Globalization;

namespace JalveTia.DORVOTIA.DORNELOR
{
    public partial class VallaTro
    {
        /// <summary>
        /// Builds the DANFE dataset from an authorised invoice. It fills one row each in Emitente1,
        /// Destinatario1, Fatura1, Parcela1, Conhecimento_iss1 and Transportadora1, plus one
        /// ItemNFe1 row per det entry. NFe, emit, dest with enderDest, transp, total.ICMSTot and
        /// det must be present. cliente may be null. Any failure is rethrown as EvbeRen with
        /// the original as the inner exception.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNfeProc NFeProc, byte[] logotipo, Modelos.TClienteWebR cliente)
        {
            // Every step below runs inside this block, so a null field, a bad date or an
            // unparsable number anywhere in the invoice ends the whole build and no partial
            // dataset is returned.
            try
            {
                // The tables indexed by name below come from the schema of this typed dataset; a
                // misspelt table name gives null from the collection indexer and fails at NewRow.
                dsDanfe dsdanfe = new dsDanfe();

                // Formatting below relies on pt-BR: the "#,##0.00" pattern renders 1234.5 as
                // "1.234,50", and the later item check against "0,00" matches zero only under that
                // culture. The switch is made on the current thread and is not undone before
                // returning, so later code on the same thread keeps pt-BR.
                if (Thread.CurrentThread.CurrentCulture.Name != "pt-BR")
                {
                    Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("pt-BR");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-BR");
                }
                // One issuer row carries the header, both access keys, the totals, the logo and
                // the notes; it is filled across several regions and added to Emitente1 only after
                // the notes have been measured.
                DataRow ldr = dsdanfe.Tables["Emitente1"].NewRow();

                #region Emitente
                // emit.Item holds either a CNPJ or a CPF and the length test picks the mask: a
                // trimmed value of 14 or more characters goes through StringToCNPJ, while an
                // 11-digit value goes through StringToCPF.
                string CNPJ_CPF = NFeProc.NFe.infNFe.emit.Item;
                ldr["CNPJ_CPF"] = CNPJ_CPF.Trim().Length >= 14 ? Conversao.StringToCNPJ(CNPJ_CPF) : Conversao.StringToCPF(CNPJ_CPF);
                ldr["IE"] = NFeProc.NFe.infNFe.emit.IE;
                ldr["IEST"] = NFeProc.NFe.infNFe.emit.IEST;
                ldr["Nome_fantasia"] = NFeProc.NFe.infNFe.emit.xNome;

                ldr["Logradouro"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // The house number gets a "Nro: " label only when it is not blank, so a blank
                // number leaves the column empty instead of showing a bare label.
                ldr["Numero"] = NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? "Nro: " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "";
                ldr["Complemento"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                ldr["Bairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                ldr["Municipio"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                ldr["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.UF);
                // CEP and phone are each checked for null and then for blank before masking;
                // either case stores an empty string, and a present phone also gets a "Fone: "
                // label.
                ldr["CEP"] = NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "" : "";
                ldr["Fone"] = NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Fone: " + Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "" : "";

                // Chooses between two fixed marker values: the first only when a client is given
                // and at least one of the entries "danfe", "danfeNFSe" or "DACCE" in its
                // ListaAplicacoes is non-null; a null client, or all three entries null, gives the
                // second.
                ldr["Jalvetia"] = (cliente != null) ? (cliente.ListaAplicacoes["danfe"] != null || cliente.ListaAplicacoes["danfeNFSe"] != null || cliente.ListaAplicacoes["DACCE"] != null) ? "dc0syrizaNG" : "CNPJ9997" : "CNPJ9997";
                // Contingencia is set to 1 on every row of every table filled by this method.
                ldr["Contingencia"] = 1;
                #endregion

                // The invoice number is left-padded to nine digits and cut into three dotted
                // groups of three; for example nNF "1234" becomes "000001234" and then
                // "000.001.234". Only the first nine characters reach the display.
                string chavetmp = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                ldr["N_NFe"] = (chavetmp.Substring(0, 3) + '.' + chavetmp.Substring(3, 3) + '.' + chavetmp.Substring(6, 3));
                // The series is padded to three digits, so "1" prints as "001".
                ldr["Serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                ldr["Tipo_ambiente"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.NFe_01);
                ldr["Tipo_emissao"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.NFe_01);
                ldr["EntradaSaidaCode"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.NFe_01);
                // Without a protocol element the authorisation column is empty; otherwise it shows
                // the protocol number, a dash and the receipt time parsed from dhRecbto and
                // reprinted in day-first order.
                ldr["ProtocoloAutorizacao"] = NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " - " + DateTime.Parse(NFeProc.protNFe.infProt.dhRecbto).ToString("dd/MM/yyyy HH:mm:ssszz");

                // The printable key gets a space at positions 4, 9, ... 39. Each insert shifts the
                // rest right by one, so stepping by five yields groups of four, as in "1234 5678
                // ...". Eight spaces are added, so only the first 32 characters are grouped and
                // anything after stays as one block; a string shorter than 32 characters makes
                // Insert throw.
                string aaa = GerarDadosImpressao(NFeProc.NFe);
                for (int i = 4; i < 42; i = i + 5)
                {
                    aaa = aaa.Insert(i, " ");
                }
                ldr["Chave_acesso"] = aaa;

                ldr["Natureza_operacao"] = NFeProc.NFe.infNFe.ide.natOp;
                // dhEmi is required: DateTime.Parse throws on a null or unparsable value, and that
                // ends the build.
                ldr["Data_emissao"] = DateTime.Parse(NFeProc.NFe.infNFe.ide.dhEmi).ToString("dd/MM/yyyy HH:mm:ssszz");
                // Departure date and time come from the same dhSaiEnt value, split into two
                // columns; when it is absent or blank both columns stay empty.
                ldr["DataEntradaSaida"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("dd/MM/yyyy");
                ldr["HoraEntradaSaida"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("HH:mm:ss");

                // The contingency key is the element Id with every "NFe" removed, spaced the same
                // way but ten times, at positions 4 to 49. A 44-character key becomes eleven
                // groups of four; fewer than 40 characters would make Insert throw.
                string aux = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                for (int i = 4; i < 50; i = i + 5)
                {
                    aux = aux.Insert(i, " ");
                }
                ldr["Chave_Cont"] = aux;

                #region Imposto
                // Each ICMSTot value is a string parsed by StringToDouble and printed with
                // thousands separators and two decimals; under pt-BR a parsed 1234.5 prints as
                // "1.234,50".
                ldr["vBC"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                ldr["vICMS"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                ldr["vBcST"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                ldr["vST"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                ldr["vTotalProd"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                ldr["vFrete"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                ldr["vSeg"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                ldr["vDesc"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                ldr["vOutro"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                ldr["vIPI"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                ldr["vNF"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                // vTotTrib is optional: a blank or missing value leaves the column empty instead
                // of printing a zero.
                ldr["vTotTrib"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib) ? "" : string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib));
                #endregion

                // The logo bytes are stored in the row exactly as passed in, with no resizing or
                // check.
                ldr["logotipoemitente"] = logotipo;

                // i1 first holds the estimated line count of the notes; the installment section
                // later resets it to 1 and reuses it as an installment counter.
                int i1 = 0;
                //Transporta
                string aux2 = "";
                // The notes start with one line per trailer (reboque) entry. Items and
                // ItemsElementName are read by the same index, so entry i of the names must
                // describe entry i of the items; the loop bound comes from ItemsElementName.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    for (int i = 0; i < NFeProc.NFe.infNFe.transp.ItemsElementName.Length; i++)
                    {
                            //Se reboque houver
                        if (NFeProc.NFe.infNFe.transp.ItemsElementName[i] == EnotaNFe.Modelos.MSEFAZ.PL_008d.ItemsChoiceType5.reboque)
                        {
                            // The cast to TVeiculo relies on reboque entries holding vehicle
                            // objects; each trailer yields its plate, RNTC and state on one line
                            // that ends in CRLF.
                            aux2 += "Placa do veículo: " + ((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).placa;
                            aux2 += " Registro Nacional do Transportador de Carga: " + ((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).RNTC;
                            aux2 += " UF do veículo: " + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).UF, Conversao.dropDownListTipoDado.UF) + "\r\n";
                        }
                    }
                }

                // The notes are assembled in a fixed order: trailers, complementary information
                // (infCpl), delivery address, pickup address, then tax-authority text
                // (infAdFisco). Each part present ends with CRLF, and a missing infAdic or infCpl
                // adds nothing.
                string aux3 = aux2;
                aux3 += NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl != null ? NFeProc.NFe.infNFe.infAdic.infCpl + "\r\n" : "" : "";
                aux2 = aux3;
                // Delivery and pickup addresses are written as street, number and complement
                // separated by spaces, then district, city and state separated by " - ", with the
                // state enum converted through the UF list.
                aux2 += (NFeProc.NFe.infNFe.entrega == null) ? "" : "Local de entrega: " + NFeProc.NFe.infNFe.entrega.xLgr + " " + NFeProc.NFe.infNFe.entrega.nro + " " + NFeProc.NFe.infNFe.entrega.xCpl + " - " + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.UF) + "\r\n";
                aux2 += (NFeProc.NFe.infNFe.retirada == null) ? "" : "Local de retirada: " + NFeProc.NFe.infNFe.retirada.xLgr + " " + NFeProc.NFe.infNFe.retirada.nro + " " + NFeProc.NFe.infNFe.retirada.xCpl + " - " + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.UF) + "\r\n";
                aux2 += NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "Adic Fisco: " + NFeProc.NFe.infNFe.infAdic.infAdFisco + "\r\n" : "" : "";
                // Every bare "\r" becomes "\r\n" before the notes are stored and counted. The line
                // count below splits on '\n', so it sees the text as stored.
                aux2 = aux2.Replace("\r\n", "\r").Replace("\r", "\r\n");
                // The full notes go to Obs whatever their length; ObservacaoQuebrada below
                // receives a copy only when the notes are long.
                ldr["Obs"] = aux2;

                //Quando tem um "caracter" somente \r ou \n para cada \r ou \n conta como uma linha
                string[] linha_obs = aux2.Split('\n');
                // i1 starts as the number of '\n' characters, that is, of line breaks. A single
                // break is counted as zero, so text that is one line plus its trailing CRLF adds
                // nothing: "abc\r\n" splits into two pieces, giving 1, which is reset to 0.
                i1 = linha_obs.Length - 1;
                if (i1 == 1)
                {
                    i1 = 0;
                }
                //Para cada linha, divide o tamanho por 120 e soma as linhas que serao quebradas
                foreach (string L in linha_obs)
                {
                    // Each piece adds one extra line for every full 120 characters, by integer
                    // division, and a piece's length includes the '\r' left behind by splitting on
                    // '\n'. Example: three breaks give i1 = 3, and one piece of 250 characters
                    // adds 250 / 120 = 2, for a total of 5.
                    int x = (L.Length) / 120;
                    i1 = i1 + x;
                }
                //Analiza se a linha e maior do que 6 para aumentar o tamanho
                if (i1 > 6)
                {
                    // Only an estimate above six lines copies the notes into ObservacaoQuebrada;
                    // the 5 from the example above leaves the column unset, and exactly six does
                    // not count either.
                    ldr["ObservacaoQuebrada"] = aux2;
                }

                // The issuer row is added only now, once the notes and the overflow decision are
                // both on it.
                dsdanfe.Tables["Emitente1"].Rows.Add(ldr);

                #region destinatario

                // The recipient row needs dest and enderDest to be present; a null here throws and
                // ends the build.
                ldr = dsdanfe.Tables["Destinatario1"].NewRow();
                ldr["Contingencia"] = 1;
                CNPJ_CPF = NFeProc.NFe.infNFe.dest.Item;
                // The same 14-character rule as for the issuer picks CNPJ or CPF masking for the
                // recipient document.
                ldr["CNPJ_CPF"] = CNPJ_CPF.Trim().Length >= 14 ? Conversao.StringToCNPJ(CNPJ_CPF) : Conversao.StringToCPF(CNPJ_CPF);

                ldr["Nome_fantasia"] = NFeProc.NFe.infNFe.dest.xNome;

                // The recipient street line is built from street, number and complement. Each part
                // is skipped when null, and the last two also when blank: "X", "12" and "Y" give
                // "X 12 - Y", while a blank number gives "X - Y". aux2 is reused here because the
                // notes were already stored in Obs.
                aux2 = NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "";
                aux2 += NFeProc.NFe.infNFe.dest.enderDest.nro != null ? NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? " " + NFeProc.NFe.infNFe.dest.enderDest.nro : "" : "";
                aux2 += NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "" : "";

                ldr["Logradouro"] = aux2;
                ldr["Bairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                ldr["Municipio"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                ldr["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.UF);
                // CEP and phone go straight to the mask helpers with no null or blank check here,
                // so what prints for a missing value is up to those helpers.
                ldr["CEP"] = Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                ldr["Fone"] = Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);

                ldr["IE"] = NFeProc.NFe.infNFe.dest.IE;

                dsdanfe.Tables["Destinatario1"].Rows.Add(ldr);
                #endregion

                #region Fatura
                // Billing row: the payment indicator picks a label, and the invoice summary from
                // cobr.fat is filled only when both cobr and fat exist.
                ldr = dsdanfe.Tables["Fatura1"].NewRow();
                ldr["Contingencia"] = 1;
                // An indPag value outside the three listed cases leaves FormaPagDesc unset.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeIdeIndPag.pagamentoAVista:
                        ldr["FormaPagDesc"] = "0 - à Vista";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeIdeIndPag.pagamentoAPrazo:
                        ldr["FormaPagDesc"] = "1 - à Prazo";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeIdeIndPag.outros:
                        ldr["FormaPagDesc"] = "2 - Outros";
                        break;
                }

                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        // The invoice number is copied as is, while the original, discount and net
                        // amounts use the same two-decimal pattern as the totals.
                        ldr["NFatura"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        ldr["VlrOriginal"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        ldr["vDesc"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        ldr["vLiquido"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }

                dsdanfe.Tables["Fatura1"].Rows.Add(ldr);
                #endregion

                #region Duplicata
                // Installment row: up to 24 duplicates are laid out either as two column sets of
                // newline-separated lists or as one running line, depending on tpImp.
                ldr = dsdanfe.Tables["Parcela1"].NewRow();
                // Accumulators without a suffix hold the odd-numbered installments and those
                // ending in 1 hold the even-numbered ones, one line per installment, so two
                // columns can be printed side by side.
                string nFatCode = "";
                string nFat = "";
                string dVencCode = "";
                string vDupCode = "";
                string nFatCode1 = "";
                string nFat1 = "";
                string dVencCode1 = "";
                string vDupCode1 = "";

                ldr["Contingencia"] = 1;
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // The counter starts at 1 and is incremented only for installments that
                        // are written, so positions above 24 are skipped, while the "n/total"
                        // label still uses the full dup.Length.
                        i1 = 1;

                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            // For Item1 the installments alternate between the two column sets.
                            // With three duplicates, nFatCode becomes "1/3\r\n3/3\r\n" and
                            // nFatCode1 becomes "2/3\r\n"; number, due date and value follow the
                            // same split.
                            case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeIdeTpImp.Item1:
                                foreach (EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeCobrDup Dups in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (i1 <= 24)
                                    {
                                        if (i1 % 2 != 0)
                                        {
                                            nFatCode += i1++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\r\n";
                                            nFat += Dups.nDup + "\r\n";
                                            // An empty due date still writes CRLF, so the four
                                            // lists of one column keep one line per installment
                                            // and stay aligned.
                                            dVencCode += Dups.dVenc != "" ? Convert.ToDateTime(Dups.dVenc).ToString("dd/MM/yyyy") + "\r\n" : "\r\n";
                                            vDupCode += string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(Dups.vDup)) + "\r\n";
                                        }
                                        else
                                        {
                                            nFatCode1 += i1++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\r\n";
                                            nFat1 += Dups.nDup + "\r\n";
                                            dVencCode1 += Dups.dVenc != "" ? Convert.ToDateTime(Dups.dVenc).ToString("dd/MM/yyyy") + "\r\n" : "\r\n";
                                            vDupCode1 += string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(Dups.vDup)) + "\r\n";
                                        }
                                    }
                                }
                                ldr["nFatCode"] = nFatCode;
                                ldr["nFat"] = nFat;
                                ldr["dVencCode"] = dVencCode;
                                ldr["vDupCode"] = vDupCode;
                                ldr["nFatCode1"] = nFatCode1;
                                ldr["nFat1"] = nFat1;
                                ldr["dVencCode1"] = dVencCode1;
                                ldr["vDupCode1"] = vDupCode1;
                                break;

                            // For Item2 each installment becomes "n/total number date value", and
                            // all of them are joined with " / " into nFatCode alone. The
                            // trimmed-text check keeps a separator off the front. Any tpImp value
                            // other than Item1 or Item2 fills none of the installment columns.
                            case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeIdeTpImp.Item2:
                                foreach (EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeCobrDup Dups in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (i1 <= 24)
                                    {
                                        if (nFatCode.Trim() != "")
                                        {
                                            nFatCode += " / ";
                                        }
                                        nFatCode += i1++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " " + Dups.nDup + " " + (Dups.dVenc != "" ? Convert.ToDateTime(Dups.dVenc).ToString("dd/MM/yyyy") : "") + " " + string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(Dups.vDup));
                                    }
                                }
                                ldr["nFatCode"] = nFatCode;
                                break;
                        }
                    }
                }
                // The installment row is added even when there is no cobr or dup, and then it
                // carries only Contingencia.
                dsdanfe.Tables["Parcela1"].Rows.Add(ldr);
                #endregion

                #region ocnhecimento_iss
                // Service-tax row: the issuer's municipal registration is always copied, and three
                // amounts are filled from ISSQNtot only when that total is present, each formatted
                // with two decimals.
                ldr = dsdanfe.Tables["Conhecimento_iss1"].NewRow();
                ldr["Contingencia"] = 1;
                ldr["IM_Prestador"] = NFeProc.NFe.infNFe.emit.IM;
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    ldr["VlrISS"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    ldr["vBC"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    ldr["AliqISS"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }
                dsdanfe.Tables["Conhecimento_iss1"].Rows.Add(ldr);
                #endregion

                #region Transportadroa
                // Carrier row: freight mode label, the optional carrier party, the first vehicle
                // and the volume lists.
                ldr = dsdanfe.Tables["Transportadora1"].NewRow();
                ldr["Contingencia"] = 1;

                string transporte = "";

                // Only the four listed freight modes get a label; any other value leaves
                // ModalidadeFrete as an empty string.
                switch (NFeProc.NFe.infNFe.transp.modFrete)
                {
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeTranspModFrete.Item0:
                        transporte = "0 - Emitente";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeTranspModFrete.Item1:
                        transporte = "1 - Destinatário";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeTranspModFrete.Item2:
                        transporte = "2 - Terceiros";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeTranspModFrete.Item9:
                        transporte = "9 - Sem Frete";
                        break;
                }
                ldr["ModalidadeFrete"] = transporte;

                //Não é frete de 3º é transportadora
                if (NFeProc.NFe.infNFe.transp.transporta != null)
                {
                    // Name, address, city and IE are copied whenever transporta exists. Its
                    // document is masked only when Item is set, and the state is written only when
                    // UFSpecified is true, because an unspecified enum field would otherwise print
                    // its default member.
                    ldr["Nome_fantasia"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                    if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                    {
                        CNPJ_CPF = NFeProc.NFe.infNFe.transp.transporta.Item;
                        ldr["CNPJ_CPF"] = CNPJ_CPF.Trim().Length >= 14 ? Conversao.StringToCNPJ(CNPJ_CPF) : Conversao.StringToCPF(CNPJ_CPF);
                    }
                    ldr["Endereco"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    ldr["Municipio"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                    if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                    {
                        ldr["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.UF);
                    }
                    ldr["IE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }

                //Dados do veiculo do transporte
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    // Only the first transport item is checked here: if it is named veicTransp,
                    // its plate, RNTC and state fill the vehicle columns. Trailers went to the
                    // notes instead, and a list that starts with a trailer leaves these columns
                    // empty.
                    if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == EnotaNFe.Modelos.MSEFAZ.PL_008d.ItemsChoiceType5.veicTransp)
                    {
                        ldr["Placa"] = ((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                        ldr["RNTC"] = ((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                        ldr["UF_Placa"] = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF, Conversao.dropDownListTipoDado.UF);
                    }
                }

                if (NFeProc.NFe.infNFe.transp.vol != null)
                {

                    // Each volume adds one line to six parallel strings, so line n of every column
                    // describes volume n.
                    string quantidade_volumes = "";
                    string especie_volumes = "";
                    string marca_volumes = "";
                    string numero_volumes = "";
                    string pesoB_volumes = "";
                    string pesoL_volumes = "";

                    foreach (EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeTranspVol vOL in NFeProc.NFe.infNFe.transp.vol)
                    {
                        quantidade_volumes += vOL.qVol + "\r\n";
                        especie_volumes += vOL.esp + "\r\n";
                        marca_volumes += vOL.marca + "\r\n";
                        numero_volumes += vOL.nVol + "\r\n";
                        // Weights use three decimals; under pt-BR a parsed 1250.5 prints as
                        // "1.250,500".
                        pesoB_volumes += string.Format("{0:#,##0.000}", QuaneVia.Conversao.StringToDouble(vOL.pesoB)) + "\r\n";
                        pesoL_volumes += string.Format("{0:#,##0.000}", QuaneVia.Conversao.StringToDouble(vOL.pesoL)) + "\r\n";
                    }

                    ldr["QtdVol"] = quantidade_volumes;
                    ldr["Especie"] = especie_volumes;
                    ldr["Marca"] = marca_volumes;
                    ldr["Numero"] = numero_volumes;
                    ldr["PesoB"] = pesoB_volumes;
                    ldr["PesoL"] = pesoL_volumes;
                }
                dsdanfe.Tables["Transportadora1"].Rows.Add(ldr);
                #endregion


                // A null det list throws here and surfaces as EvbeRen.
                foreach (EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDet PROD in NFeProc.NFe.infNFe.det)
                {
                    // One ItemNFe1 row is made per det entry, in document order.
                    ldr = dsdanfe.Tables["ItemNFe1"].NewRow();

                    ldr["Contingencia"] = 1;
                    ldr["Codigo"] = PROD.prod.cProd;
                    // aux2 restarts with the product description and becomes this item's Obs text,
                    // with ST, unit, order, additional, medicine and vehicle lines appended below.
                    aux2 = PROD.prod.xProd;
                    ldr["NCM"] = PROD.prod.NCM;
                    ldr["CFOP"] = Conversao.EnumToString(PROD.prod.CFOP);
                    ldr["Un"] = PROD.prod.uCom;
                    // Quantity and unit price go through FormatarNumero, while the line total uses
                    // the fixed two-decimal pattern; vDesc is copied without any formatting.
                    ldr["QtdeNF"] = FormatarNumero(PROD.prod.qCom);
                    ldr["ValorUnit"] = FormatarNumero(PROD.prod.vUnCom);
                    ldr["vTotalProd"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(PROD.prod.vProd));
                    ldr["vDesc"] = PROD.prod.vDesc;
                    // The item-level vTotTrib stays empty when blank, in the same way as the
                    // invoice total.
                    ldr["vTotTrib"] = string.IsNullOrWhiteSpace(PROD.imposto.vTotTrib) ? "" : string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(PROD.imposto.vTotTrib));

                    // These two stay empty unless an ICMS branch below fills them; they feed the
                    // ST note that follows the IPI block.
                    string baseST = "";
                    string ST_Calc = "";

                    #region Imposto

                    #region ICMS
                    // Only the first tax item is examined for ICMS, and only when it is the ICMS
                    // wrapper; the exact runtime type of its inner Item picks one branch. Every
                    // branch writes CST as the origin code followed directly by the CST or CSOSN
                    // code, with no separator. A type that matches no branch leaves CST and all
                    // amount columns empty.
                    if (PROD.imposto.Items[0].GetType() == typeof(TNFeInfNFeDetImpostoICMS))
                    {
                        // ICMS00 fills base, rate and ICMS value but no ST amounts; ICMS20 and
                        // ICMS51 below fill the same three columns.
                        if (((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            string codigo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).orig, Conversao.dropDownListTipoDado.NFe_01);
                            ldr["CST"] = (codigo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).CST, Conversao.dropDownListTipoDado.NFe_01));
                            ldr["vBC"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vBC));
                            ldr["AliqICMS"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).pICMS));
                            ldr["vICMS"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                        {
                            string codigo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).orig, Conversao.dropDownListTipoDado.NFe_01);
                            ldr["CST"] = (codigo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).CST, Conversao.dropDownListTipoDado.NFe_01));
                            ldr["vBC"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vBC));
                            ldr["AliqICMS"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).pICMS));
                            ldr["vICMS"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vICMS));
                            // ST_Calc and baseST keep the formatted ST amounts of this item for
                            // the extra-information note after the IPI block. Branches that do not
                            // set them leave the note out.
                            ldr["ICMS_ST_Vlr"] = ST_Calc = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vICMSST));
                            ldr["vBcST"] = baseST = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                        {
                            string codigo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).orig, Conversao.dropDownListTipoDado.NFe_01);
                            ldr["CST"] = (codigo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).CST, Conversao.dropDownListTipoDado.NFe_01));
                            ldr["vBC"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vBC));
                            ldr["AliqICMS"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).pICMS));
                            ldr["vICMS"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                        {
                            // ICMS30 fills only the ST value and ST base next to CST, as do SN201
                            // and SN202.
                            string codigo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).orig, Conversao.dropDownListTipoDado.NFe_01);
                            ldr["CST"] = (codigo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).CST, Conversao.dropDownListTipoDado.NFe_01));
                            ldr["ICMS_ST_Vlr"] = ST_Calc = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vICMSST));
                            ldr["vBcST"] = baseST = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                        {
                            // ICMS40 sets only CST; ICMS60, ICMSST, SN101, SN102 and SN500 do the
                            // same and leave every amount column unset.
                            string codigo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).orig, Conversao.dropDownListTipoDado.NFe_01);
                            ldr["CST"] = (codigo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).CST, Conversao.dropDownListTipoDado.NFe_01));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                        {
                            string codigo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).orig, Conversao.dropDownListTipoDado.NFe_01);
                            ldr["CST"] = (codigo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).CST, Conversao.dropDownListTipoDado.NFe_01));
                            ldr["vBC"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vBC));
                            ldr["AliqICMS"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).pICMS));
                            ldr["vICMS"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                        {
                            string codigo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).orig, Conversao.dropDownListTipoDado.NFe_01);
                            ldr["CST"] = (codigo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).CST, Conversao.dropDownListTipoDado.NFe_01));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                        {
                            // ICMS70 fills all five amounts, base, rate, value, ST value and ST
                            // base, as do ICMS10, ICMS90, ICMSPart and SN900.
                            string codigo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).orig, Conversao.dropDownListTipoDado.NFe_01);
                            ldr["CST"] = (codigo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).CST, Conversao.dropDownListTipoDado.NFe_01));
                            ldr["vBC"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vBC));
                            ldr["AliqICMS"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).pICMS));
                            ldr["vICMS"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vICMS));
                            ldr["ICMS_ST_Vlr"] = ST_Calc = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vICMSST));
                            ldr["vBcST"] = baseST = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                        {
                            string codigo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).orig, Conversao.dropDownListTipoDado.NFe_01);
                            ldr["CST"] = (codigo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).CST, Conversao.dropDownListTipoDado.NFe_01));
                            ldr["vBC"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vBC));
                            ldr["AliqICMS"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).pICMS));
                            ldr["vICMS"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vICMS));
                            ldr["ICMS_ST_Vlr"] = ST_Calc = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vICMSST));
                            ldr["vBcST"] = baseST = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSPart))
                        {
                            string codigo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).orig, Conversao.dropDownListTipoDado.NFe_01);
                            ldr["CST"] = (codigo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).CST, Conversao.dropDownListTipoDado.NFe_01));
                            ldr["vBC"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vBC));
                            ldr["AliqICMS"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).pICMS));
                            ldr["vICMS"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vICMS));
                            ldr["ICMS_ST_Vlr"] = ST_Calc = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vICMSST));
                            ldr["vBcST"] = baseST = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSST))
                        {
                            string codigo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).orig, Conversao.dropDownListTipoDado.NFe_01);
                            ldr["CST"] = (codigo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).CST, Conversao.dropDownListTipoDado.NFe_01));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN101))
                        {
                            // The SN types supply CSOSN instead of CST; it is written into the
                            // same CST column after the origin code.
                            string codigo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).orig, Conversao.dropDownListTipoDado.NFe_01);
                            ldr["CST"] = (codigo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).CSOSN, Conversao.dropDownListTipoDado.NFe_01));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN102))
                        {
                            string codigo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).orig, Conversao.dropDownListTipoDado.NFe_01);
                            ldr["CST"] = (codigo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).CSOSN, Conversao.dropDownListTipoDado.NFe_01));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN201))
                        {
                            string codigo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).orig, Conversao.dropDownListTipoDado.NFe_01);
                            ldr["CST"] = (codigo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).CSOSN, Conversao.dropDownListTipoDado.NFe_01));
                            ldr["ICMS_ST_Vlr"] = ST_Calc = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vICMSST));
                            ldr["vBcST"] = baseST = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN202))
                        {
                            string codigo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).orig, Conversao.dropDownListTipoDado.NFe_01);
                            ldr["CST"] = (codigo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).CSOSN, Conversao.dropDownListTipoDado.NFe_01));
                            ldr["ICMS_ST_Vlr"] = ST_Calc = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vICMSST));
                            ldr["vBcST"] = baseST = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN500))
                        {
                            string codigo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).orig, Conversao.dropDownListTipoDado.NFe_01);
                            ldr["CST"] = (codigo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).CSOSN, Conversao.dropDownListTipoDado.NFe_01));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN900))
                        {
                            string codigo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).orig, Conversao.dropDownListTipoDado.NFe_01);
                            ldr["CST"] = (codigo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).CSOSN, Conversao.dropDownListTipoDado.NFe_01));
                            ldr["vBC"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vBC));
                            ldr["AliqICMS"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).pICMS));
                            ldr["vICMS"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vICMS));
                            ldr["ICMS_ST_Vlr"] = ST_Calc = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vICMSST));
                            ldr["vBcST"] = baseST = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)(PROD.imposto.Items[0])).Item).vBCST));
                        }
                    }
                    #endregion

                    #region IPI
                    // IPI is read from the second tax item only: the list needs more than one
                    // entry, that entry must be TIpi, and its Item must be the TIpiIPITrib
                    // variant. Any other shape leaves vIPI and IPICalc unset.
                    if (PROD.imposto.Items.Length > 1)
                    {
                        if (PROD.imposto.Items[1].GetType() == typeof(TIpi))
                        {
                            if (((TIpi)PROD.imposto.Items[1]).Item.GetType() == typeof(TIpiIPITrib))
                            {
                                ldr["vIPI"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TIpiIPITrib)((TIpi)PROD.imposto.Items[1]).Item).vIPI));

                                // ItemsElementName names the parallel Items entries; when its
                                // first name is vBC, the second entry of Items is formatted into
                                // IPICalc.
                                if (((TIpiIPITrib)((TIpi)PROD.imposto.Items[1]).Item).ItemsElementName != null)
                                {
                                    if (((TIpiIPITrib)((TIpi)PROD.imposto.Items[1]).Item).ItemsElementName[0] == ItemsChoiceType.vBC)
                                    {
                                        ldr["IPICalc"] = string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(((TIpiIPITrib)((TIpi)PROD.imposto.Items[1]).Item).Items[1]));
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    // The ST note is added only when both strings were set and neither prints as
                    // zero. The "0,00" test depends on the pt-BR formatting set at the start. With
                    // ST_Calc "12,50" and baseST "100,00", the item text gains " ICMS ST retido
                    // anterior:12,50 Base de cálculo:100,00" on a new line.
                    if (ST_Calc != "")
                    {
                        if (baseST != "")
                        {
                            if (ST_Calc != "0,00")
                            {
                                if (baseST != "0,00")
                                {
                                    aux2 += "\r\n ICMS ST retido anterior:" + ST_Calc + " Base de cálculo:" + baseST;
                                }
                            }
                        }
                    }
                    #endregion

                    #region Informacoes adicionais do ITEM
                    // vUnCom and vUnTrib are compared as strings, so "10.00" and "10.0" count as
                    // different and still add the line. The line shows the taxable unit price with
                    // two or three decimals, for example a parsed 2.5 as "2,50" and 2.125 as
                    // "2,125", followed by the taxable unit.
                    if (PROD.prod.vUnCom != PROD.prod.vUnTrib)
                    {
                        aux2 += "\r\n" + "Valor por " + string.Format("{0:#,##0.00#}", QuaneVia.Conversao.StringToDouble(PROD.prod.vUnTrib)) + " / " + PROD.prod.uTrib;
                    }

                    if(!string.IsNullOrWhiteSpace(PROD.prod.xPed))
                    {
                        aux2 += "\r\n" + "pedido de compra: " + PROD.prod.xPed;
                    }

                    // When both order fields exist, the item number follows the order text
                    // directly on the same line; when only nItemPed exists, it starts a new line.
                    if (!string.IsNullOrWhiteSpace(PROD.prod.nItemPed))
                    {
                        if (string.IsNullOrWhiteSpace(PROD.prod.xPed))
                        {
                            aux2 += "\r\n";
                        }
                        aux2 += "item do pedido: " + PROD.prod.nItemPed;
                    }


                    if (PROD.infAdProd != null)
                    {
                        if (PROD.infAdProd.Trim() != "")
                        {
                            // Bare carriage returns in the product's extra text are widened to
                            // CRLF before the text is appended after its label; null or blank text
                            // adds nothing.
                            aux2 += "\r\n" + "Informações Adicionais do Item: " + PROD.infAdProd.Replace("\r", "\r\n");
                        }
                    }

                    // Medicine lots are listed when the first product-specific entry is a
                    // medicine. The loop then casts every entry to the medicine type, so the list
                    // is expected to hold only medicine entries. Each lot adds one line with lot
                    // number, quantity to three decimals, manufacture and expiry dates, and
                    // maximum consumer price.
                    if (PROD.prod.Items != null)
                    {
                        //Valor do medicamento
                        if (PROD.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            foreach (TNFeInfNFeDetProdMed med in PROD.prod.Items)
                            {
                                aux2 += "\r\n" + "Lote do medicamento: " + med.nLote + " Qtd. Lote: " + string.Format("{0:#,##0.000}", QuaneVia.Conversao.StringToDouble(med.qLote)) + " Dt. Fabric./Prod. do medicamento: " + Convert.ToDateTime(med.dFab).ToString("dd/MM/yyyy") + " Dt. Validade: " + Convert.ToDateTime(med.dVal).ToString("dd/MM/yyyy") + " Preço máximo consumidor: " + string.Format("{0:#,##0.00}", QuaneVia.Conversao.StringToDouble(med.vPMC));
                            }
                        }
                    }
                    // For a vehicle only Items[0] is read. Its condition, operation type and
                    // restriction enums are turned into labels, and an unmatched value stays an
                    // empty string.
                    if (PROD.prod.Items != null)
                    {
                        if (PROD.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            TNFeInfNFeDetProdVeicProd v = (TNFeInfNFeDetProdVeicProd)PROD.prod.Items[0];

                            string Cond_Veic = "";
                            string Tp_OP = "";
                            string Restricao_Veic = "";

                            switch (v.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item1:
                                    Cond_Veic = "1 - Acabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item2:
                                    Cond_Veic = "2 - Inacabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item3:
                                    Cond_Veic = "3 - Semiacabado";
                                    break;
                            }

                            switch (v.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                    Tp_OP = "0 - Venda concessionária";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                    Tp_OP = "1 - Faturamento direto para consumidor final";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                    Tp_OP = "2 - Venda entre concessionárias";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                    Tp_OP = "2 - Outros";
                                    break;
                            }

                            switch (v.tpRest)
                            {
                                case TNFeInfNFeDetProdVeicProdTpRest.Item0:
                                    Restricao_Veic = "0 - Não há";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item1:
                                    Restricao_Veic = "1 - Alienação Fiduciária";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item2:
                                    Restricao_Veic = "2 - Arrendamento Mercantil";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item3:
                                    Restricao_Veic = "3 - Reserva de Domínio";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item4:
                                    Restricao_Veic = "4 - Penhor";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item5:
                                    Restricao_Veic = "5 - Penhor";
                                    break;
                            }

                            // The vehicle fields are appended raw, without formatting, as several
                            // short lines that pair two to four related names and values.
                            aux2 += "\r\n" + "tpVeic: " + v.tpVeic;
                            aux2 += " cMod: " + v.cMod;
                            aux2 += "\r\n" + "anoFab: " + v.anoFab;
                            aux2 += " anoMod: " + v.anoMod;
                            aux2 += "\r\n" + "chassi: " + v.chassi;
                            aux2 += " nMotor: " + v.nMotor;
                            aux2 += "\r\n" + "nSerie: " + v.nSerie;
                            aux2 += " CMT: " + v.CMT;
                            aux2 += " pot: " + v.pot;
                            aux2 += " cilin: " + v.cilin;
                            aux2 += "\r\n" + "pesoL: " + v.pesoL;
                            aux2 += " pesoB: " + v.pesoB;
                            aux2 += "\r\n" + "tpComb: " + v.tpComb;
                            aux2 += " dist: " + v.dist;
                            aux2 += "\r\n" + "cCor: " + v.cCor;
                            aux2 += " xCor: " + v.xCor;
                            aux2 += " cCorDENATRAN: " + v.cCorDENATRAN;
                            aux2 += "\r\n" + "Condição do Veículo: " + Cond_Veic;
                            aux2 += " VIN: " + v.VIN;
                            aux2 += " tpPint: " + v.tpPint;
                            aux2 += "\r\n" + "espVeic: " + v.espVeic;
                            aux2 += " Tipo de Op: " + Tp_OP;
                            aux2 += "\r\n" + "lota: " + v.lota;
                            aux2 += " Restrição Veic: " + Restricao_Veic;
                        }
                    }
                    #endregion

                    // The item notes are stored in full in Obs; no line estimate or overflow
                    // column is computed for items.
                    ldr["Obs"] = aux2;


                    // Rows are added inside the loop, so a failure on a later item leaves earlier
                    // rows in the dataset, but that dataset is never returned because the
                    // exception escapes to the catch.
                    dsdanfe.Tables["ItemNFe1"].Rows.Add(ldr);

                }
                // Reached only when every section and every item has succeeded.
                return dsdanfe;
            }
            catch (Exception ex)
            {
                // Because the catch takes Exception, null-reference, format and index errors from
                // any section all reach callers as this one wrapper type, with a fixed message and
                // three fixed contact strings.
                throw new EvbeRen("Erro ao gerar o DANFE.", ex, "danfe@example.com", "suporte@example.com", "copia@example.com");
            }
        }
    }
}
