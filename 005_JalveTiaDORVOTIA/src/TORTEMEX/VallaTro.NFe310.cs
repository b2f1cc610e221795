/*
 * Turns one deserialized invoice process object into rows of a typed report DataSet so that a
 * report layout can print it. One row each is created for header data, recipient, billing,
 * installments, service tax and transport, plus one product row per invoice item. Each row is
 * built with NewRow, filled, and only then added to its table. Number and date text is produced
 * under the thread culture, which is forced to pt-BR before any formatting is done. A single
 * string variable is reused throughout as a scratch buffer: it holds party identifiers, assembles
 * the free-text block, and builds each item's extra-information text.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading;

using EnotaNFe.Modelos.MSEFAZ.PL_008d;

using QuaneVia;

namespace JalveTia.DORVOTIA.TORTEMEX
{
    public partial class VallaTro
    {
        /// <summary>
        /// Builds a dsDanfe with one row each in DadosNota, Destinatario, Fatura, Duplicata, ISSQN
        /// and TRansporte, plus one Produtos row per invoice item. NFe.infNFe and its emit, dest,
        /// ide, total.ICMSTot, transp and det parts must be present. Any failure is rethrown
        /// wrapped in EvbeRen with the original as its inner exception, and nothing partial is
        /// returned.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, Byte[] logotipo, Modelos.TClienteWebR cliente)
        {
            try
            {
                dsDanfe ds = new dsDanfe();
                // Everything below formats with the thread culture, so the culture is switched
                // first. Under pt-BR, N2 renders 1234.5 as "1.234,50", and the later comparison
                // with "0,00" depends on that. The switch stays on the calling thread after this
                // method returns and is never restored here.
                if (Thread.CurrentThread.CurrentCulture.Name != "pt-BR")
                {
                    Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("pt-BR");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-BR");
                }
                // NewRow only creates a row that follows the table's schema. The row becomes part
                // of the table when Rows.Add runs after all header fields are set.
                DataRow drNota = ds.Tables["DadosNota"].NewRow();

                String strCNPJ_CPF;

                // emit.Item carries either a company or a personal taxpayer number. The length
                // test below chooses which formatter is applied.
                strCNPJ_CPF = NFeProc.NFe.infNFe.emit.Item;

                // The test uses the trimmed length, but the untrimmed value is passed to the
                // converter. A 14-digit value goes to StringToCNPJ and an 11-digit value goes to
                // StringToCPF.
                drNota["CNPJ_CPF"] = strCNPJ_CPF.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(strCNPJ_CPF) : QuaneVia.Conversao.StringToCPF(strCNPJ_CPF);

                drNota["IE"] = NFeProc.NFe.infNFe.emit.IE;
                drNota["IE_ST"] = NFeProc.NFe.infNFe.emit.IEST;
                drNota["Razao_Social"] = NFeProc.NFe.infNFe.emit.xNome;
                drNota["Endereco"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // The number is stored with a leading ", " so the layout can print it right after
                // the street. A blank number gives "". nro is trimmed without a null check, so it
                // must be present.
                drNota["NumEnd"] = (NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "") ? ", " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "";
                drNota["Compl"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                drNota["Bairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                drNota["Municipio"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                drNota["UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.Numerico);
                // A CEP that is null or blank yields "", and only a non-blank value reaches
                // StringToCEP.
                drNota["CEP"] = NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? (NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "") ? QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "" : "";

                // The phone follows the same null-or-blank rule as the CEP. A present value is
                // prefixed with "FONE: ".
                drNota["Fone"] = NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? (NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "") ? "FONE: " + QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "" : "";

                // The result is "Logo" only when a client is given and at least one of the three
                // application entries is non-null. A null client always gives "noLogo".
                drNota["Logo"] = (cliente != null && (cliente.ListaAplicacoes["Danfe"] != null || cliente.ListaAplicacoes["Sped_Fiscal"] != null || cliente.ListaAplicacoes["Interpretador"] != null)) ? "Logo" : "noLogo";
                // Each row built in this method, in every table, gets the same N value of 1.
                drNota["N"] = 1;
                // The invoice number is left-padded to nine digits and shown in groups of three.
                // For example, "1234" becomes "000001234" and then "000.001.234". PadLeft never
                // shortens a value, so any digits beyond the ninth are dropped by the Substring
                // calls.
                String strChaveAcesso = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                drNota["Titulo"] = strChaveAcesso.Substring(0, 3) + "." + strChaveAcesso.Substring(3, 3) + "." + strChaveAcesso.Substring(6, 3);
                // The series is padded to three characters, so "1" becomes "001".
                drNota["Serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                drNota["Amb"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, QuaneVia.Conversao.dropDownListTipoDado.Alfa);
                drNota["Tipo_Emissao"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, QuaneVia.Conversao.dropDownListTipoDado.Alfa);
                drNota["Tipo"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, QuaneVia.Conversao.dropDownListTipoDado.Alfa);
                // Without a protocol the field is "". Otherwise it reads "<nProt> - dd/MM/yyyy
                // HH:mm:ss". If dhRecbto carries a UTC offset, DateTime.Parse converts the time to
                // local time before it is formatted.
                drNota["NumProt"] = (NFeProc.protNFe != null) ? NFeProc.protNFe.infProt.nProt + " - " + DateTime.Parse(NFeProc.protNFe.infProt.dhRecbto).ToString("dd/MM/yyyy HH:mm:ss") : "";

                String strChaveFormatada = GerarChave(NFeProc.NFe);
                // Spaces go in at positions 4, 9, …, 39. That is eight spaces, one after each of
                // the first eight four-character groups. The step is 5 because every insert
                // lengthens the string by one.
                for (int i = 4; i < 42; i += 5)
                    strChaveFormatada = strChaveFormatada.Insert(i, " ");
                drNota["ChaveAcesso"] = strChaveFormatada;

                drNota["Natureza_Operacao"] = NFeProc.NFe.infNFe.ide.natOp;
                // dhEmi is required here. A missing or unparsable value makes DateTime.Parse
                // throw, and the catch block below wraps that exception.
                drNota["Emissao"] = DateTime.Parse(NFeProc.NFe.infNFe.ide.dhEmi).ToString("dd/MM/yyyy HH:mm:ss");
                // The exit date and time are optional. When present, the same timestamp is split
                // into a date column and a time column. When absent, both columns are "".
                drNota["Saida_Nota"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("dd/MM/yyyy");
                drNota["Hora_Saida_Nota"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("HH:mm:ss");

                // Removing the "NFe" prefix leaves the bare access key, normally 44 digits.
                String strChave = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                // Here the loop inserts ten spaces at positions 4 to 49, so a 44-digit key becomes
                // eleven groups of four. Before the last insert the string is 53 characters long,
                // so position 49 is still in range.
                for (int i = 4; i < 50; i += 5)
                    strChave = strChave.Insert(i, " ");

                drNota["RF"] = strChave;

                // Each total is converted with StringToDouble and printed with two decimals in
                // pt-BR form. A total of 1234.5 becomes "1.234,50".
                drNota["BC_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                drNota["VLR_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                drNota["BC_ICMS_ST"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                drNota["VLR_ICMS_ST"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                drNota["Total_Produto"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                drNota["Total_Frete"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                drNota["Total_Seguro"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                drNota["Total_Desconto"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                drNota["Vlr_Outro"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                drNota["VLR_IPI"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                drNota["Total_NF"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));

                // The approximate-tax total is optional. A blank value leaves the column as ""
                // instead of printing "0,00".
                drNota["Trib_Aprox"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib) ? "" : string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib));

                drNota["Logotipo"] = logotipo;

                // lin is first used below as an estimated count of printed lines for the free-text
                // block. It is reset later to number the installments.
                Int32 lin = 0;

                // strCNPJ_CPF no longer holds the emitter number from here on. It now collects the
                // complementary-information text in this order: trailers, infCpl, delivery place,
                // pickup place, then tax-authority notes.
                strCNPJ_CPF = "";

                // ItemsElementName and Items are parallel arrays, so an element name at index i
                // describes Items[i]. Only entries named reboque are added to the text.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    for (int i = 0; i < NFeProc.NFe.infNFe.transp.ItemsElementName.Length; i++)
                        if (NFeProc.NFe.infNFe.transp.ItemsElementName[i] == ItemsChoiceType5.reboque)
                        {
                            // Each matching entry is cast to TVeiculo. It contributes one line
                            // made of plate, RNTC and UF, and that line ends in CRLF.
                            strCNPJ_CPF += ("PLACA TRANSP.: " + ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).placa);
                            strCNPJ_CPF += (", RNTC: " + ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).RNTC);
                            strCNPJ_CPF += (", UF: " + QuaneVia.Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).UF, QuaneVia.Conversao.dropDownListTipoDado.Numerico) + "\r\n");
                        }
                }

                // infCpl is added only when both infAdic and infCpl exist, and it is followed by a
                // line break.
                strCNPJ_CPF += (NFeProc.NFe.infNFe.infAdic != null && NFeProc.NFe.infNFe.infAdic.infCpl != null) ? NFeProc.NFe.infNFe.infAdic.infCpl + "\r\n" : "";

                #region "LOCAL ENTREGA"
                // The delivery address is written as one line. Null parts concatenate as empty
                // text, so the separators still appear.
                strCNPJ_CPF += (NFeProc.NFe.infNFe.entrega != null) ? ("LOCAL DA ENTREGA: " +
                    NFeProc.NFe.infNFe.entrega.xLgr + ", " + NFeProc.NFe.infNFe.entrega.nro + ", " +
                    NFeProc.NFe.infNFe.entrega.xCpl + " - " + NFeProc.NFe.infNFe.entrega.xBairro + " - " +
                    NFeProc.NFe.infNFe.entrega.xMun + " - " +
                    QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.Numerico) + "\r\n") : "";
                #endregion

                #region "LOCAL RETIRADA"
                // The pickup place uses the same single-line format as the delivery place.
                strCNPJ_CPF += (NFeProc.NFe.infNFe.retirada != null) ? ("LOCAL DA RETIRADA: " +
                    NFeProc.NFe.infNFe.retirada.xLgr + ", " + NFeProc.NFe.infNFe.retirada.nro + ", " +
                    NFeProc.NFe.infNFe.retirada.xCpl + " - " + NFeProc.NFe.infNFe.retirada.xBairro + " - " +
                    NFeProc.NFe.infNFe.retirada.xMun + " - " +
                    QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.Numerico) + "\r\n") : "";
                #endregion

                // The tax-authority notes need both infAdic and infAdFisco to be present. They are
                // labelled and end with CRLF.
                strCNPJ_CPF += (NFeProc.NFe.infNFe.infAdic != null) ?
                    (NFeProc.NFe.infNFe.infAdic.infAdFisco != null) ? ("INFORMAÇÕES ADICIONAIS DE INTERESSE DO FISCO: " +
                    NFeProc.NFe.infNFe.infAdic.infAdFisco + "\r\n") : "" : "";

                // Line breaks that arrive as the escaped text "&#xD;&#xA;" are turned into real CR
                // LF. This must happen before the split below, or those breaks would not be
                // counted.
                strCNPJ_CPF = strCNPJ_CPF.Replace("&#xD;&#xA;", "\r\n");

                // The full text is always stored. Totalizador below receives a copy only when the
                // text is estimated to be long.
                drNota["Inf_Complementar"] = strCNPJ_CPF;

                // Splitting on '\n' leaves the '\r' of each CRLF at the end of its piece, and that
                // character counts toward the piece length.
                String[] strK = strCNPJ_CPF.Split('\n');

                // The starting count is the number of '\n' characters. For example, "A\r\nB\r\n"
                // splits into three pieces, so lin starts at 2.
                lin = strK.Length - 1;

                // A single line break is treated as zero extra lines. A text that is one line
                // ending in CRLF therefore starts from 0.
                if (lin == 1)
                    lin = 0;

                foreach (String str in strK)
                {
                    // Each piece adds one extra line per full 120 characters, using integer
                    // division. A 119-character piece adds 0, and a 250-character piece adds 2.
                    int linhasNec = str.Length / 120;
                    lin += linhasNec;
                }

                // Example: three lines of 250 characters, each ending in CRLF, give 4 pieces. The
                // count is 3 + 2 + 2 + 2 + 0 = 9. Since 9 is greater than 6, the text is also
                // copied into Totalizador.
                if (lin > 6)
                    drNota["Totalizador"] = strCNPJ_CPF;

                ds.Tables["DadosNota"].Rows.Add(drNota);

                #region "DESTINATÁRIO"
                DataRow drDest = ds.Tables["Destinatario"].NewRow();

                drDest["N"] = 1;

                // The recipient identifier uses the same length rule as the emitter: 14 or more
                // trimmed characters means CNPJ formatting, and anything shorter means CPF
                // formatting.
                strCNPJ_CPF = NFeProc.NFe.infNFe.dest.Item;

                drDest["CNPJ_CPF"] = strCNPJ_CPF.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(strCNPJ_CPF) : QuaneVia.Conversao.StringToCPF(strCNPJ_CPF);

                drDest["Razao_Social"] = NFeProc.NFe.infNFe.dest.xNome;
                // The recipient address is built as street, then ", number", then " - complement".
                // Each part is skipped when it is null, and the number and complement are also
                // skipped when blank. For example, "Rua A", "10" and "" give "Rua A, 10".
                strCNPJ_CPF = ((NFeProc.NFe.infNFe.dest.enderDest.xLgr != null) ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "");
                strCNPJ_CPF += ((NFeProc.NFe.infNFe.dest.enderDest.nro != null) ? ((NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "") ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "") : "");
                strCNPJ_CPF += ((NFeProc.NFe.infNFe.dest.enderDest.xCpl != null) ? ((NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "") ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "") : "");

                drDest["Endereco"] = strCNPJ_CPF;
                drDest["Bairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                drDest["Municipio"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                drDest["UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.Numerico);
                drDest["CEP"] = QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                drDest["Fone"] = QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                drDest["IE"] = NFeProc.NFe.infNFe.dest.IE;

                ds.Tables["Destinatario"].Rows.Add(drDest);

                #endregion

                #region "FATURA E DUPLICATAS"
                // A Fatura row is always added, even when there is no billing group, so the layout
                // finds a row either way.
                DataRow drFat = ds.Tables["Fatura"].NewRow();

                drFat["N"] = 1;

                // Only the three listed payment indicators set Forma. Any other value leaves that
                // column unassigned.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.a_Vista:
                        drFat["Forma"] = "A VISTA";
                        break;
                    case TNFeInfNFeIdeIndPag.Outros:
                        drFat["Forma"] = "OUTROS";
                        break;
                    case TNFeInfNFeIdeIndPag.A_Prazo:
                        drFat["Forma"] = "A PRAZO";
                        break;
                }

                // The invoice number and the original, discount and net amounts are filled only
                // when both cobr and cobr.fat exist.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        drFat["Fatura"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        drFat["VLR_Fat"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        drFat["Total_Desconto"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        drFat["Liquido"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }

                ds.Tables["Fatura"].Rows.Add(drFat);

                DataRow drDup = ds.Tables["Duplicata"].NewRow();

                // The eight strings form two columns of installments. Parcela1, Parcela2, Data1
                // and Valor1 hold the left column, and the variables ending in 3 or 4 hold the
                // right column.
                String Parcela1 = "";
                String Parcela2 = "";
                String Data1 = "";
                String Valor1 = "";
                String Parcela3 = "";
                String Parcela4 = "";
                String Data3 = "";
                String Valor4 = "";

                drDup["N"] = 1;

                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // lin becomes the running installment number starting at 1. It is also the
                        // printed "n/total" counter.
                        lin = 1;

                        // Portrait printing spreads installments over two columns, and the
                        // matrix-portrait type puts them on one comma-separated line. Any other
                        // print type leaves the installment fields of the Duplicata row empty.
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case TNFeInfNFeIdeTpImp.Retrato:
                                foreach (TNFeInfNFeCobrDup aDup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    // At most 24 installments are shown. After that lin stops
                                    // growing, so the remaining entries are skipped while the loop
                                    // runs to the end.
                                    if (lin <= 24)
                                    {
                                        // Odd numbers go to the left column and even numbers to
                                        // the right. With three installments, 1/3 and 3/3 go left
                                        // and 2/3 goes right.
                                        if (lin % 2 != 0)
                                        {
                                            // lin++ runs inside the format call, so the number is
                                            // printed first and then advanced. Every field ends in
                                            // CRLF so the four strings of a column stay
                                            // line-aligned.
                                            Parcela1 += String.Format("{0}/{1}", lin++, NFeProc.NFe.infNFe.cobr.dup.Length) + "\r\n";
                                            Parcela2 += (aDup.nDup) + "\r\n";
                                            // A missing due date still adds an empty line, which
                                            // keeps the date column aligned with the number and
                                            // value columns.
                                            Data1 += ((!string.IsNullOrEmpty(aDup.dVenc)) ? Convert.ToDateTime(aDup.dVenc).ToString("dd/MM/yyyy") : "") + "\r\n";
                                            Valor1 += String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(aDup.vDup)) + "\r\n";
                                        }
                                        else
                                        {
                                            Parcela3 += String.Format("{0}/{1}", lin++, NFeProc.NFe.infNFe.cobr.dup.Length) + "\r\n";
                                            Parcela4 += (aDup.nDup) + "\r\n";
                                            Data3 += ((!string.IsNullOrEmpty(aDup.dVenc)) ? Convert.ToDateTime(aDup.dVenc).ToString("dd/MM/yyyy") : "") + "\r\n";
                                            Valor4 += String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(aDup.vDup)) + "\r\n";
                                        }
                                    }
                                }
                                drDup["Parcela"] = Parcela1;
                                drDup["N_Parcela"] = Parcela2;
                                drDup["Vencimento"] = Data1;
                                drDup["Valor"] = Valor1;
                                drDup["Parcela2"] = Parcela3;
                                drDup["N_Parcela2"] = Parcela4;
                                drDup["Vencimento2"] = Data3;
                                drDup["Valor2"] = Valor4;

                                break;
                            case TNFeInfNFeIdeTpImp.DatMatricialRetrato:
                                foreach (TNFeInfNFeCobrDup aDup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (lin <= 24)
                                    {
                                        // A ", " separator goes before every entry except the
                                        // first, which gives a single line such as "1/2 001
                                        // dd/MM/yyyy 100,00, 2/2 …".
                                        if (Parcela1.Trim() != "")
                                        {
                                            Parcela1 += ", ";
                                        }
                                        // Here a due date is skipped only when it equals "".
                                        // Number, document, date and value are separated by single
                                        // spaces.
                                        Parcela1 += lin++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " " + aDup.nDup + " " + (aDup.dVenc != "" ? Convert.ToDateTime(aDup.dVenc).ToString("dd/MM/yyyy") : "") + " " + string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(aDup.vDup));
                                    }
                                }
                                drDup["Parcela"] = Parcela1;
                                break;
                        }
                    }
                }

                ds.Tables["Duplicata"].Rows.Add(drDup);
                #endregion

                #region "ISSQN"
                // The municipal registration is always copied. The service, base and tax totals
                // are filled only when ISSQNtot exists.
                DataRow drISSQN = ds.Tables["ISSQN"].NewRow();

                drISSQN["N"] = 1;

                drISSQN["Inscricao_Municipal"] = NFeProc.NFe.infNFe.emit.IM;

                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    drISSQN["Servicos"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    drISSQN["BC_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    drISSQN["Vlr_ISS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }

                ds.Tables["ISSQN"].Rows.Add(drISSQN);
                #endregion

                #region "TRANSPORTE"
                DataRow drTransp = ds.Tables["TRansporte"].NewRow();

                drTransp["N"] = 1;

                String sModFrete = "";

                // The freight mode is shown as its code with a label. A value outside the four
                // listed cases leaves Frete as "".
                switch (NFeProc.NFe.infNFe.transp.modFrete)
                {
                    case TNFeInfNFeTranspModFrete.Item0:
                        sModFrete = "0-EMITENTE";
                        break;
                    case TNFeInfNFeTranspModFrete.Item1:
                        sModFrete = "1-DEST/REM";
                        break;
                    case TNFeInfNFeTranspModFrete.Item2:
                        sModFrete = "2-TERCEIROS";
                        break;
                    case TNFeInfNFeTranspModFrete.Item9:
                        sModFrete = "9-SEM FRETE";
                        break;
                }

                drTransp["Frete"] = sModFrete;

                // All carrier fields depend on transporta being present. The carrier identifier
                // uses the same 14-character CNPJ/CPF rule as the other parties.
                if (NFeProc.NFe.infNFe.transp.transporta != null)
                {
                    drTransp["Razao_Social"] = NFeProc.NFe.infNFe.transp.transporta.xNome;

                    if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                    {
                        strCNPJ_CPF = NFeProc.NFe.infNFe.transp.transporta.Item;
                        drTransp["CNPJ_CPF"] = strCNPJ_CPF.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(strCNPJ_CPF) : QuaneVia.Conversao.StringToCPF(strCNPJ_CPF);
                    }

                    drTransp["Endereco"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    drTransp["Municipio"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                    // UFSpecified is the XmlSerializer flag that says the optional UF element was
                    // actually present. Without this check the enum's default value would be
                    // printed.
                    if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                        drTransp["UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.Numerico);
                    drTransp["IE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }

                // Only the first transport entry is checked. Vehicle plate, RNTC and UF are filled
                // when that entry is named veicTransp, while trailers were already written to the
                // free text above.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == ItemsChoiceType5.veicTransp)
                    {
                        drTransp["Placa"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                        drTransp["RNTC"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                        drTransp["UFTransporte"] = QuaneVia.Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF, Conversao.dropDownListTipoDado.Numerico);
                    }
                }

                // Each volume adds one CRLF-terminated line to every column, so column i of the
                // report lines up with volume i.
                if (NFeProc.NFe.infNFe.transp.vol != null)
                {
                    String sQuantidade = "";
                    String sEspecie = "";
                    String sMarca = "";
                    String sNumeracao = "";
                    String sPesoBruto = "";
                    String sPesoLiquido = "";

                    foreach (TNFeInfNFeTranspVol aVol in NFeProc.NFe.infNFe.transp.vol)
                    {
                        sQuantidade += (aVol.qVol) + "\r\n";
                        sEspecie += (aVol.esp) + "\r\n";
                        sMarca += (aVol.marca) + "\r\n";
                        sNumeracao += (aVol.nVol) + "\r\n";
                        // Weights use the general "{0}" format instead of N2, so 12.5 is printed
                        // as "12,5" and 3 as "3".
                        sPesoBruto += (string.Format("{0}", QuaneVia.Conversao.StringToDouble(aVol.pesoB)) + "\r\n");
                        sPesoLiquido += (string.Format("{0}", QuaneVia.Conversao.StringToDouble(aVol.pesoL)) + "\r\n");
                    }
                    drTransp["Quantidade"] = sQuantidade;
                    drTransp["Especie"] = sEspecie;
                    drTransp["Marca"] = sMarca;
                    drTransp["Numeracao"] = sNumeracao;
                    drTransp["PesoBruto"] = sPesoBruto;
                    drTransp["PesoLiquido"] = sPesoLiquido;
                }

                ds.Tables["TRansporte"].Rows.Add(drTransp);
                #endregion

                #region "PRODUTOS"
                // det must be non-null. Each item produces exactly one Produtos row.
                foreach (TNFeInfNFeDet Item in NFeProc.NFe.infNFe.det)
                {
                    DataRow drProd = ds.Tables["Produtos"].NewRow();

                    drProd["N"] = 1;

                    drProd["Codigo"] = Item.prod.cProd;

                    // The per-item text is reset to the product description. The substitution-tax
                    // summary, unit differences, order data, extra info and medicine or vehicle
                    // details are all appended to it, in that order.
                    strCNPJ_CPF = Item.prod.xProd;
                    
                    drProd["NCM"] = Item.prod.NCM;
                    drProd["CFOP"] = QuaneVia.Conversao.EnumToString(Item.prod.CFOP);
                    drProd["UN"] = Item.prod.uCom;
                    drProd["Qtde"] = FormatarNumero(Item.prod.qCom); 
                    drProd["Vlr_Unit"] = FormatarNumero(Item.prod.vUnCom); 
                    drProd["Total_Produto"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(Item.prod.vProd));
                    // The item discount is copied as its raw text, without the N2 formatting used
                    // for the other amounts.
                    drProd["Total_Desconto"] = Item.prod.vDesc;
                    
                    drProd["Trib_Aprox"] = string.IsNullOrWhiteSpace(Item.imposto.vTotTrib) ? "" : string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(Item.imposto.vTotTrib));

                    // These two values stay "" unless the item's ICMS group contains
                    // substitution-tax fields. The summary appended further down depends on them.
                    String vBCST = "";
                    String vICMSST = "";

                    // The code expects Items[0] to be the ICMS group. Types are compared by exact
                    // equality, so only one branch below can run. An unmatched group type leaves
                    // all ICMS columns unset, and Tributacao is then never written.
                    if (Item.imposto.Items[0].GetType() == typeof(TNFeInfNFeDetImpostoICMS))
                    {
                        if (((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            // In every branch, Tributacao is the origin text followed by CST, or
                            // by CSOSN in the SN groups. Groups 00, 20 and 51 fill only base, rate
                            // and ICMS value.
                            String strOrigem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Tributacao"] = strOrigem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Alfa);
                            drProd["BC_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vBC));
                            drProd["Aliq_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).pICMS));
                            drProd["VLR_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                        {
                            // Group 10 fills both the normal ICMS values and the substitution-tax
                            // pair. The chained assignment also keeps the formatted pair for the
                            // per-item summary.
                            String strOrigem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Tributacao"] = strOrigem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Alfa);
                            drProd["BC_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vBC));
                            drProd["Aliq_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).pICMS));
                            drProd["VLR_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vICMS));
                            drProd["Vlr_ICMS_ST"] = vICMSST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vICMSST)); 
                            drProd["BC_ICMS_ST"] = vBCST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vBCST)); 
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                        {
                            String strOrigem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Tributacao"] = strOrigem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Alfa);
                            drProd["BC_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vBC));
                            drProd["Aliq_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).pICMS));
                            drProd["VLR_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                        {
                            // Group 30 has no normal ICMS amounts here. Only the substitution-tax
                            // base and value are filled.
                            String strOrigem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Tributacao"] = strOrigem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Vlr_ICMS_ST"] = vICMSST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vICMSST)); 
                            drProd["BC_ICMS_ST"] = vBCST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vBCST)); 
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                        {
                            // Groups 40 and 60 fill Tributacao only.
                            String strOrigem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Tributacao"] = strOrigem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Alfa);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                        {
                            String strOrigem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Tributacao"] = strOrigem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Alfa);
                            drProd["BC_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vBC));
                            drProd["Aliq_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).pICMS));
                            drProd["VLR_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                        {
                            String strOrigem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Tributacao"] = strOrigem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Alfa);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                        {
                            // Groups 70 and 90 and the Part group fill the normal ICMS columns and
                            // the substitution-tax pair.
                            String strOrigem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Tributacao"] = strOrigem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Alfa);
                            drProd["BC_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vBC));
                            drProd["Aliq_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).pICMS));
                            drProd["VLR_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vICMS));
                            drProd["Vlr_ICMS_ST"] = vICMSST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vICMSST));
                            drProd["BC_ICMS_ST"] = vBCST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                        {
                            String strOrigem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Tributacao"] = strOrigem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Alfa);
                            drProd["BC_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vBC));
                            drProd["Aliq_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).pICMS));
                            drProd["VLR_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vICMS));
                            drProd["Vlr_ICMS_ST"] = vICMSST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vICMSST));
                            drProd["BC_ICMS_ST"] = vBCST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSPart))
                        {
                            String strOrigem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Tributacao"] = strOrigem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Alfa);
                            drProd["BC_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vBC));
                            drProd["Aliq_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).pICMS));
                            drProd["VLR_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vICMS));
                            drProd["Vlr_ICMS_ST"] = vICMSST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vICMSST));
                            drProd["BC_ICMS_ST"] = vBCST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSST))
                        {
                            // The ST group, like 40 and 60, only produces the Tributacao text.
                            String strOrigem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Tributacao"] = strOrigem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Alfa);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN101))
                        {
                            // SN101 and SN102 use CSOSN and fill Tributacao only.
                            String strOrigem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Tributacao"] = strOrigem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Alfa);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN102))
                        {
                            String strOrigem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Tributacao"] = strOrigem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Alfa);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN201))
                        {
                            // SN201 and SN202 fill the substitution-tax pair but no normal ICMS
                            // values.
                            String strOrigem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Tributacao"] = strOrigem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Vlr_ICMS_ST"] = vICMSST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vICMSST));
                            drProd["BC_ICMS_ST"] = vBCST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN202))
                        {
                            String strOrigem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Tributacao"] = strOrigem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Vlr_ICMS_ST"] = vICMSST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vICMSST));
                            drProd["BC_ICMS_ST"] = vBCST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN500))
                        {
                            // SN500 fills Tributacao only.
                            String strOrigem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Tributacao"] = strOrigem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Alfa);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN900))
                        {
                            // SN900 fills every ICMS column, both normal and substitution-tax,
                            // like group 90.
                            String strOrigem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Alfa);
                            drProd["Tributacao"] = strOrigem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Alfa);
                            drProd["BC_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vBC));
                            drProd["Aliq_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).pICMS));
                            drProd["VLR_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vICMS));
                            drProd["Vlr_ICMS_ST"] = vICMSST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vICMSST));
                            drProd["BC_ICMS_ST"] = vBCST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)Item.imposto.Items[0]).Item).vBCST));
                        }
                    }

                    // Items[1] is read as the IPI group only when a second tax entry exists. A
                    // value is shown only for the taxed variant, TIpiIPITrib.
                    if (Item.imposto.Items.Length > 1)
                    {
                        if (Item.imposto.Items[1].GetType() == typeof(TIpi))
                        {
                            if (((TIpi)Item.imposto.Items[1]).Item.GetType() == typeof(TIpiIPITrib))
                            {
                                drProd["VLR_IPI"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TIpiIPITrib)((TIpi)Item.imposto.Items[1]).Item).vIPI));

                                if (((TIpiIPITrib)((TIpi)Item.imposto.Items[1]).Item).ItemsElementName != null)
                                {
                                    // When the first choice element is vBC, the second entry,
                                    // Items[1], is the one shown as the IPI rate. Other choices
                                    // leave Aliq_IPI unset.
                                    if (((TIpiIPITrib)((TIpi)Item.imposto.Items[1]).Item).ItemsElementName[0] == ItemsChoiceType.vBC)
                                    {
                                        drProd["Aliq_IPI"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TIpiIPITrib)((TIpi)Item.imposto.Items[1]).Item).Items[1]));
                                    }

                                }
                            }
                        }
                    }

                    // The summary is added only when both values exist and neither equals "0,00".
                    // That comparison string depends on the pt-BR culture set at the top.
                    if (vBCST != "" && vICMSST != "")
                        if (vBCST != "0,00" && vICMSST != "0,00")
                            strCNPJ_CPF += "BC SUBST.: R$ " + vBCST + ", VLR. SUBST: R$ " + vICMSST;

                    // This is a plain text comparison. "10.00" and "10.0" count as different,
                    // which adds the taxable unit value and unit.
                    if (Item.prod.vUnCom != Item.prod.vUnTrib)
                    {
                        strCNPJ_CPF += "VALOR TRIB: R$ " + string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(Item.prod.vUnTrib)) + ", UN TRIB: " + Item.prod.uTrib;
                    }

                    #region Informações Adicionais
                    if (!string.IsNullOrWhiteSpace(Item.prod.xPed))
                    {
                        // The order number starts a new line.
                        strCNPJ_CPF += Environment.NewLine + "No. Pedido: " + Item.prod.xPed;
                    }

                    if (!string.IsNullOrWhiteSpace(Item.prod.nItemPed))
                    {
                        // A line break is added here only when there was no order number. When
                        // both are present, "Item Pedido" follows the order number directly on the
                        // same line.
                        if (string.IsNullOrWhiteSpace(Item.prod.xPed))
                            strCNPJ_CPF += "\r\n";
                        strCNPJ_CPF += "Item Pedido: " + Item.prod.nItemPed;
                    }


                    if (Item.infAdProd != null)
                        if (!String.IsNullOrWhiteSpace(Item.infAdProd))
                        {
                            // Escaped CRLF sequences inside the item's extra information are
                            // turned into real line breaks, as was done for the header text.
                            strCNPJ_CPF += ("Informações Adicionais: " + Item.infAdProd.Replace("&#xD;&#xA;", "\r\n"));
                        }

                    if (Item.prod.Items != null)
                    {
                        // The product's special group is identified by the type of its first
                        // element. In the medicine case every element is cast to
                        // TNFeInfNFeDetProdMed.
                        if (Item.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            foreach (TNFeInfNFeDetProdMed aMed in Item.prod.Items)
                            {
                                // Each batch adds its lot, quantity, manufacture and expiry dates
                                // and maximum price. dFab and dVal must be convertible by
                                // Convert.ToDateTime, or the whole build fails.
                                strCNPJ_CPF += ("Med: Lote " + aMed.nLote) +
                                    ", Qtd.:" + string.Format("{0}", QuaneVia.Conversao.StringToDouble(aMed.qLote)) +
                                    ", Fab:" + Convert.ToDateTime(aMed.dFab).ToString("dd/MM/yyyy") +
                                    ", Val:" + Convert.ToDateTime(aMed.dVal).ToString("dd/MM/yyyy") +
                                    ", PMC:" + string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(aMed.vPMC));
                            }
                        }
                    }

                    if (Item.prod.Items != null)
                    {
                        if (Item.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            // For vehicles, only the first element is read.
                            TNFeInfNFeDetProdVeicProd aVeic = (TNFeInfNFeDetProdVeicProd)Item.prod.Items[0];
                            String condVeic = "";
                            String sOp = "";
                            String sRest = "";

                            // The condition, operation type and restriction enums are turned into
                            // Portuguese labels. Values outside the listed cases leave the
                            // corresponding text "".
                            switch (aVeic.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.acabado:
                                    condVeic = "Veículo Acabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.inacabado:
                                    condVeic = "Veículo Inacabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.semiacabado:
                                    condVeic = "Veículo Semiacabado";
                                    break;
                            }


                            switch (aVeic.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                    sOp = "Faturamento Direto para Consumidor";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                    sOp = "Faturamento Direto para Veículos em Consignação";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                    sOp = "Faturamento Direto de Veículo já comercializado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Outros:
                                    sOp = "OUTROS";
                                    break;
                            }

                            switch (aVeic.tpRest)
                            {
                                case TNFeInfNFeDetProdVeicProdTpRest.Item0:
                                    sRest = "Não há";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Alienacao_Fiduciaria:
                                    sRest = "Alienação Fiduciária";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Arrendamento_Mercantil:
                                    sRest = "Arrendamento Mercantil";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Reserva_de_domínio:
                                    sRest = "Reserva de Domínio";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Penhor_Mercantil:
                                    sRest = "Penhor Mercantil";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Penhor_Civil:
                                    sRest = "Penhor Civil";
                                    break;
                            }


                            // The vehicle fields are appended as comma-separated "LABEL:value"
                            // pairs. Raw fields and enums without a mapping are written through
                            // their default string form.
                            strCNPJ_CPF += "TIPO:" + aVeic.tpVeic;
                            strCNPJ_CPF += ",MODELO:" + aVeic.cMod;
                            strCNPJ_CPF += ",FAB:" + aVeic.anoFab;
                            strCNPJ_CPF += ",MOD:" + aVeic.anoMod;
                            strCNPJ_CPF += ",CHASSI:" + aVeic.chassi;
                            strCNPJ_CPF += ",MOTOR:" + aVeic.nMotor;
                            strCNPJ_CPF += ",SERIE:" + aVeic.nSerie;
                            strCNPJ_CPF += ",CMT:" + aVeic.CMT;
                            strCNPJ_CPF += ",POT:" + aVeic.pot;
                            strCNPJ_CPF += ",CLIN:" + aVeic.cilin;
                            strCNPJ_CPF += ",PESOL:" + aVeic.pesoL;
                            strCNPJ_CPF += ",PESOB:" + aVeic.pesoB;
                            strCNPJ_CPF += ",COMB:" + aVeic.tpComb;
                            strCNPJ_CPF += ",DIST:" + aVeic.dist;
                            strCNPJ_CPF += ",CCOR:" + aVeic.cCor;
                            strCNPJ_CPF += ",XCOR:" + aVeic.xCor;
                            strCNPJ_CPF += ",CCORD:" + aVeic.cCorDENATRAN;
                            strCNPJ_CPF += ",COND:" + condVeic;
                            strCNPJ_CPF += ",VIN:" + aVeic.VIN;
                            strCNPJ_CPF += ",PINT:" + aVeic.tpPint;
                            strCNPJ_CPF += ",ESPV:" + aVeic.espVeic;
                            strCNPJ_CPF += ",OP:" + sOp;
                            strCNPJ_CPF += ",LOTA:" + aVeic.lota;
                            strCNPJ_CPF += ",REST" + sRest;
                        }
                    }
                    #endregion

                    // The text accumulated for this item becomes its extra-information column, and
                    // then the row is added.
                    drProd["Inf_Adicional"] = strCNPJ_CPF;

                    ds.Tables["Produtos"].Rows.Add(drProd);
                }
                #endregion

                // The DataSet is returned only after every table has its rows. The thread culture
                // stays set to pt-BR.
                return ds;
            }
            catch (Exception Ex)
            {
                // The exception is wrapped with empty strings for the other constructor arguments,
                // so the detail is only available through the inner exception.
                throw new EvbeRen("", Ex, "", "", "");
            }
        }
    }
}
