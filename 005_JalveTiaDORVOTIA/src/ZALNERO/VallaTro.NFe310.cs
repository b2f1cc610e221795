/*
 * Builds and returns a filled report data set from one authorised invoice object tree, ready for
 * printing. It first switches the current thread to the pt-BR culture, because every later date
 * format, N2/N3 number format and the "0,00" check on substitution-tax values depends on that
 * culture. Then it fills one row each in the tables "Identificação", "IdentificacaoDetinatario",
 * "Fatura", "Duplicata", "ISSQN" and "TransporteVolume", and one "ItensNota" row per product
 * detail, each row stamped with VIA = 1. Multi-value data such as instalments, volumes and notes
 * are packed into newline-separated strings so that each report field holds a whole column. Any
 * exception is wrapped in EvbeRen, so callers never get a partly filled data set.
 */
using System;

namespace JalveTia.DORVOTIA.ZALNERO
{
    public partial class VallaTro
    {
        /// <summary>
        /// Takes the processed invoice, the logo bytes (stored as they are in the LOGOTIPO column)
        /// and an optional client whose application list decides the licence text. The method reads
        /// the invoice tree directly, without null checks on emit, ide, total, transp or det, so
        /// those parts must be present. Otherwise a NullReferenceException is raised and rethrown
        /// as EvbeRen.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNfeProc NFeProc, byte[] logotipo, Modelos.TClienteWebR cliente)
        {
            try
            {
                // Every table in the data set is looked up by its literal name.
                // DataTableCollection returns null for an unknown name, so a renamed table shows
                // up as a failure at the NewRow call that follows and is reported through the
                // catch block.
                dsDanfe dsDanfe = new dsDanfe();

                // The culture is set before any formatting, because later steps depend on it. With
                // pt-BR, string.Format("{0:N2}", 1234.5) gives "1.234,50", and the
                // substitution-tax check further down compares against the literal "0,00". The
                // change is made on the calling thread and is not undone when the method returns.
                if (System.Threading.Thread.CurrentThread.CurrentCulture.Name != "pt-BR")
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture =
                        System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR");
                    System.Threading.Thread.CurrentThread.CurrentUICulture =
                        new System.Globalization.CultureInfo("pt-BR");
                }

                // The emitter, header, totals and free-text block all go into this single
                // identification row. It is added to its table only after the
                // complementary-information layout check below has run.
                System.Data.DataRow dr = dsDanfe.Tables["Identificação"].NewRow();

                String CNPJ_IE_CPF = NFeProc.NFe.infNFe.emit.Item;
                dr["CNPJ_IE_CPF"] = (CNPJ_IE_CPF.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(CNPJ_IE_CPF) : QuaneVia.Conversao.StringToCPF(CNPJ_IE_CPF));

                dr["IE"] = NFeProc.NFe.infNFe.emit.IE;
                dr["IEST"] = NFeProc.NFe.infNFe.emit.IEST;
                dr["RAZ_SOCIAL_NOME"] = NFeProc.NFe.infNFe.emit.xNome;

                dr["LOGRADOURO"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // The street number is prefixed with ", " so that the report can print it straight
                // after the street name. A blank number yields an empty string and no stray comma.
                // The value must not be null, because Trim is called on it without a check.
                dr["NUMERO"] = (NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "");
                dr["COMPLEMENTO"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                dr["BAIRRO"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                dr["CIDADE"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                dr["UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, QuaneVia.Conversao.dropDownListTipoDado.texto);
                // A null CEP and a blank CEP both give an empty string. Only a non-blank value is
                // passed to StringToCEP, so the formatter never sees empty input here.
                dr["CEP"] = (NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "" : "");
                // As with the CEP, a null or blank phone becomes empty. A present one is formatted
                // and given the "Fone: " prefix, so the label disappears together with the number.
                dr["TELEFONE"] = (NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Fone: " + QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "" : "");
                // The authorised text is chosen only when cliente is not null and the
                // ListaAplicacoes indexer gives a non-null result for at least one of the three
                // listed keys. A null client, or three null results, gives the "NÃO autorizada"
                // text.
                dr["LICENCA_USO"] = (cliente != null ? (cliente.ListaAplicacoes["4310301"] != null || cliente.ListaAplicacoes["43102102"] != null || cliente.ListaAplicacoes["043110501"] != null ? "Empresa autorizada a emitir NFC-e" : "Empresa NÃO autorizada a emitir NFC-e") : "Empresa NÃO autorizada a emitir NFC-e");
                dr["VIA"] = 1;
                // The invoice number is padded to nine digits and split into three dotted groups.
                // For example, "1234" becomes "000001234" and then "000.001.234". A number longer
                // than nine characters is not padded, and only its first nine characters are
                // shown.
                String nNF = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                dr["NUMERO_NF"] = nNF.Substring(0, 3) + "." + nNF.Substring(3, 3) + "." + nNF.Substring(6, 3);
                // The series is left-padded to three characters, so "1" prints as "001" and "12"
                // as "012".
                dr["SERIE"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                dr["TPAMB"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                dr["TPEMIS"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                dr["TPNF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                // With no protocol element the field stays empty. Otherwise it reads "number -
                // dd/MM/yyyy HH:mm:ss". DateTime.Parse turns a receipt timestamp carrying a UTC
                // offset into the server's local time, so the printed hour follows the machine's
                // time zone.
                dr["PROTOCOLO"] = (NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " - " + System.DateTime.Parse(NFeProc.protNFe.infProt.dhRecbto).ToString("dd/MM/yyyy HH:mm:ss"));

                // The key comes from GerarChaveNG and is spaced in place. Because each Insert
                // shifts the following text by one, stepping i by 5 puts a space after every 4
                // characters. The loop runs for i = 4, 9, …, 39, which is eight spaces. For a
                // 44-character key that gives eight groups of four followed by one run of twelve
                // characters.
                String Chave = GerarChaveNG(NFeProc.NFe);
                for (int i = 4; i < 42; i += 5)
                {
                    Chave = Chave.Insert(i, " ");
                }
                dr["CHAVE_ACESSO"] = Chave;
                dr["NATUREZA_OP"] = NFeProc.NFe.infNFe.ide.natOp;
                // The emission timestamp is parsed with DateTime.Parse under pt-BR and printed
                // with seconds. Unlike the exit date, it is not checked for blank first, so a
                // missing dhEmi fails the whole method.
                dr["DATA_EMISSAO"] = System.DateTime.Parse(NFeProc.NFe.infNFe.ide.dhEmi).ToString("dd/MM/yyyy HH:mm:ss");
                // The exit/entry timestamp is split into a date field and an "HH:mm" time field. A
                // blank or missing value leaves both fields empty instead of failing.
                dr["DATA_SAIDA"] = (string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt) ? "" : System.Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("dd/MM/yyyy"));
                dr["DATA_SAIDAHORA"] = (string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt) ? "" : System.Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("HH:mm"));
                // The key is rebuilt from the Id attribute with "NFe" removed, and spaced the same
                // way as above. Here the loop runs for i = 4, 9, …, 49, which is ten spaces, so a
                // 44-character key prints as eleven groups of four. The last Insert needs the text
                // to be at least 49 characters long at that point, which means at least 40
                // characters of key.
                String id = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                for (int i = 4; i < 50; i += 5)
                {
                    id = id.Insert(i, " ");
                }
                dr["CHAVEACESSO1"] = id;
                // Each ICMS total is converted with StringToDouble and printed with two decimals
                // in the pt-BR style, for example "1500.5" becomes "1.500,50".
                dr["VBC"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                dr["VICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                dr["VBCST"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                dr["VST"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                dr["VPROD"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                dr["VFRETE"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                dr["VSEG"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                dr["VDESC"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                dr["VOUTRO"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                dr["VIPI"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                dr["VTOTAL"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                // The approximate-tax total is optional. A blank or missing value leaves the field
                // empty rather than printing "0,00".
                dr["VTOTTRIB"] = (string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib) ? "" : string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib)));

                dr["LOGOTIPO"] = logotipo;

                // cont is overwritten by the line count below before it is ever read. a collects
                // the free-text block, line by line.
                int cont = 0;
                String a = "";
                // The loop reads the transport choice list in parallel: ItemsElementName[i] names
                // the kind of Items[i]. Only entries marked as reboque are added here, each as
                // "Veículo: plate RNTC: x UF: y" on its own line. The first vehicle entry goes
                // into the transport row further down.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    for (int i = 0; i < NFeProc.NFe.infNFe.transp.ItemsElementName.Length; i++)
                    {
                        if (NFeProc.NFe.infNFe.transp.ItemsElementName[i] == EnotaNFe.Modelos.MSEFAZ.PL_008d.ItemsChoiceType5.reboque)
                        {
                            a = a + "Veículo: " + ((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).placa;
                            a = a + " RNTC: " + ((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).RNTC;
                            a = a + " UF: " + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).UF, QuaneVia.Conversao.dropDownListTipoDado.texto) + "\n";
                        }
                    }
                }
                // The block is built in a fixed order: trailers, free complementary text, delivery
                // address, pickup address, then tax-authority notes. Each part ends in "\n" and is
                // skipped entirely when its element is null.
                a = a + (NFeProc.NFe.infNFe.infAdic == null ? "" : (NFeProc.NFe.infNFe.infAdic.infCpl == null ? "" : NFeProc.NFe.infNFe.infAdic.infCpl + "\n"));
                // The delivery address is joined as "street, number, complement - district - city
                // - UF". Empty parts still keep their separators, for example "Rua A, 10,  -
                // Centro - …".
                a = a + (NFeProc.NFe.infNFe.entrega == null ? "" : "LOCAL DE ENTREGA: " + NFeProc.NFe.infNFe.entrega.xLgr + ", " + NFeProc.NFe.infNFe.entrega.nro + ", " + NFeProc.NFe.infNFe.entrega.xCpl + " - " + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, QuaneVia.Conversao.dropDownListTipoDado.texto) + "\n");
                a = a + (NFeProc.NFe.infNFe.retirada == null ? "" : "LOCAL DE RETIRADA: " + NFeProc.NFe.infNFe.retirada.xLgr + ", " + NFeProc.NFe.infNFe.retirada.nro + ", " + NFeProc.NFe.infNFe.retirada.xCpl + " - " + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, QuaneVia.Conversao.dropDownListTipoDado.texto) + "\n");
                a = a + (NFeProc.NFe.infNFe.infAdic == null ? "" : (NFeProc.NFe.infNFe.infAdic.infAdFisco == null ? "" : "Informações Adicionais de Interesse do Fisco: " + NFeProc.NFe.infNFe.infAdic.infAdFisco + "\n"));
                // The literal two-character sequence backslash-n that may appear in the XML text
                // is turned into a real line break. This happens before the line count below, so
                // those breaks are counted too.
                a = a.Replace("\\n", "\n");
                dr["INFORMACOES_COMPLEMENTARES"] = a;

                // cont estimates how many printed lines the block needs. It starts as the number
                // of "\n" characters, that is, pieces minus one. A count of exactly one is reset
                // to zero.
                string[] b = a.Split('\n');
                cont = b.Length - 1;
                if (cont == 1)
                {
                    cont = 0;
                }
                foreach (string element in b)
                {
                    // Each piece adds one extra line for every full 120 characters. For example, a
                    // block of three terminated lines plus one line of 250 characters: the split
                    // gives 4 pieces, so cont = 3, plus 250/120 = 2, giving 5.
                    int divisor = element.Length / 120;
                    cont = cont + divisor;
                }
                // Only when the estimate exceeds 6 lines is the same text also copied into
                // FORMA_DESCENTRALIZADA. INFORMACOES_COMPLEMENTARES always receives it.
                if (cont > 6)
                {
                    dr["FORMA_DESCENTRALIZADA"] = a;
                }

                // NewRow only creates a detached row, so without Rows.Add none of the fields set
                // above would reach the data set.
                dsDanfe.Tables["Identificação"].Rows.Add(dr);

                // The recipient row reuses the CNPJ_IE_CPF variable and the same length rule: 14
                // or more trimmed characters are a CNPJ, otherwise a CPF.
                dr = dsDanfe.Tables["IdentificacaoDetinatario"].NewRow();
                dr["VIA"] = 1;
                CNPJ_IE_CPF = NFeProc.NFe.infNFe.dest.Item;
                dr["CNPJ_IE_CPF"] = (CNPJ_IE_CPF.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(CNPJ_IE_CPF) : QuaneVia.Conversao.StringToCPF(CNPJ_IE_CPF));
                dr["RAZ_SOCIAL_NOME"] = NFeProc.NFe.infNFe.dest.xNome;
                // The street line is built from up to three optional parts. A null or blank number
                // or complement is left out, along with its separator. For example, "Rua A", "10",
                // "Sala 2" gives "Rua A 10 - Sala 2", and "Rua A" with no number and no complement
                // stays "Rua A".
                a = (NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "");
                a = a + (NFeProc.NFe.infNFe.dest.enderDest.nro != null ? (NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? " " + NFeProc.NFe.infNFe.dest.enderDest.nro : "") : "");
                a = a + (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? (NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "") : "");
                dr["LOGRADOURO"] = a;
                dr["BAIRRO"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                dr["CIDADE"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                dr["UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, QuaneVia.Conversao.dropDownListTipoDado.texto);
                // Unlike the emitter's, the recipient's CEP and phone go straight to the
                // formatters with no null or blank check and no "Fone: " prefix.
                dr["CEP"] = QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                dr["TELEFONE"] = QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                dr["IE"] = NFeProc.NFe.infNFe.dest.IE;
                dsDanfe.Tables["IdentificacaoDetinatario"].Rows.Add(dr);
                dr = dsDanfe.Tables["Fatura"].NewRow();
                dr["VIA"] = 1;
                // The payment indicator is mapped to a fixed label. Any value outside the three
                // cases leaves FORMAPAGTO unset in the row.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeIdeIndPag.Item0:
                        dr["FORMAPAGTO"] = "0 - A VISTA";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeIdeIndPag.Item1:
                        dr["FORMAPAGTO"] = "1 - A PRAZO";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeIdeIndPag.Item2:
                        dr["FORMAPAGTO"] = "2 - OUTROS";
                        break;
                }
                // The invoice summary fields are filled only when both cobr and cobr.fat exist.
                // Otherwise the Fatura row is still added with just VIA and the payment label.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        dr["FATURANUMERO"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        dr["FATURAVALORORIGINAL"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        dr["VDESC"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        dr["FATURAVALORLIQUIDO"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }
                dsDanfe.Tables["Fatura"].Rows.Add(dr);
                // Instalments are written into one Duplicata row. The print layout in tpImp
                // decides whether they are split into two columns of parallel newline lists or
                // joined into one line.
                dr = dsDanfe.Tables["Duplicata"].NewRow();
                string duplicataLabel, duplicataNumero, duplicataVencimento, duplicataValor;
                duplicataLabel = "";
                duplicataNumero = "";
                duplicataVencimento = "";
                duplicataValor = "";
                string duplicataLabelCol2, duplicataNumeroCol2, duplicataVencimentoCol2, duplicataValorCol2;
                duplicataLabelCol2 = "";
                duplicataNumeroCol2 = "";
                duplicataVencimentoCol2 = "";
                duplicataValorCol2 = "";
                dr["VIA"] = 1;
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // i is both the 1-based instalment number and the cap. It is only
                        // incremented inside the i <= 24 branch, so after the 24th instalment it
                        // stays at 25 and every later instalment is skipped.
                        int i = 1;
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeIdeTpImp.Item1:
                                foreach (EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeCobrDup xml_dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (i <= 24)
                                    {
                                        // In this layout odd instalments go to the first column
                                        // and even ones to the second. For 3 instalments the first
                                        // column label reads "1/3\n3/3\n" and the second "2/3\n".
                                        // The denominator is always the full dup count, even past
                                        // 24.
                                        if (i % 2 != 0)
                                        {
                                            duplicataLabel = duplicataLabel + i++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            duplicataNumero = duplicataNumero + xml_dup.nDup + "\n";
                                            // A due date that is exactly empty still adds a "\n",
                                            // so the number, date and value lists of a column keep
                                            // one line per instalment and stay aligned.
                                            duplicataVencimento = duplicataVencimento + (xml_dup.dVenc == "" ? "\n" : System.Convert.ToDateTime(xml_dup.dVenc).ToString("dd/MM/yyyy") + "\n");
                                            duplicataValor = duplicataValor + string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(xml_dup.vDup)) + "\n";
                                        }
                                        else
                                        {
                                            duplicataLabelCol2 = duplicataLabelCol2 + i++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            duplicataNumeroCol2 = duplicataNumeroCol2 + xml_dup.nDup + "\n";
                                            duplicataVencimentoCol2 = duplicataVencimentoCol2 + (xml_dup.dVenc == "" ? "\n" : System.Convert.ToDateTime(xml_dup.dVenc).ToString("dd/MM/yyyy") + "\n");
                                            duplicataValorCol2 = duplicataValorCol2 + string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(xml_dup.vDup)) + "\n";
                                        }
                                    }
                                }
                                // The four lists of each column are written only in this layout.
                                // The _COL2 fields stay unset in the other one.
                                dr["NUMERO_FATURADUPLICATA"] = duplicataLabel;
                                dr["NUMERO_DUPLICATA"] = duplicataNumero;
                                dr["VENCIMENTO_DUPLICATA"] = duplicataVencimento;
                                dr["VALOR_DUPLICATA"] = duplicataValor;
                                dr["NUMERO_FATURADUPLICATA_COL2"] = duplicataLabelCol2;
                                dr["NUMERO_DUPLICATA_COL2"] = duplicataNumeroCol2;
                                dr["VENCIMENTO_DUPLICATA_COL2"] = duplicataVencimentoCol2;
                                dr["VALOR_DUPLICATA_COL2"] = duplicataValorCol2;
                                break;
                            case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeIdeTpImp.Item2:
                                foreach (EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeCobrDup xml_dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (i <= 24)
                                    {
                                        // In the other layout each instalment becomes "n/total
                                        // number date value", and instalments are joined with " /
                                        // ". The separator is added only once the text already
                                        // holds one entry. An empty due date leaves an empty slot
                                        // between two spaces.
                                        if (duplicataLabel.Trim() != "")
                                        {
                                            duplicataLabel += " / ";
                                        }
                                        // For example, two instalments give "1/2 001 10/01/2024
                                        // 100,00 / 2/2 002 10/02/2024 100,00". Only
                                        // NUMERO_FATURADUPLICATA is filled in this case.
                                        duplicataLabel += i++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " " + xml_dup.nDup + " " + (xml_dup.dVenc != "" ? System.Convert.ToDateTime(xml_dup.dVenc).ToString("dd/MM/yyyy") : "") + " " + string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(xml_dup.vDup));
                                    }
                                }
                                dr["NUMERO_FATURADUPLICATA"] = duplicataLabel;
                                break;
                        }
                    }
                }
                // The Duplicata row is added even when there is no cobr, no dup, or a print layout
                // matching neither case. It then carries only VIA.
                dsDanfe.Tables["Duplicata"].Rows.Add(dr);
                dr = dsDanfe.Tables["ISSQN"].NewRow();
                dr["VIA"] = 1;
                // The municipal registration is always copied. The service value, tax base and
                // ISSQN value are filled only when the ISSQN totals group exists.
                dr["INSCRICAO_MUN"] = NFeProc.NFe.infNFe.emit.IM;
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    dr["VALOR_SERVICOS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    dr["VBC"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    dr["VALOR_ISSQN"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }
                dsDanfe.Tables["ISSQN"].Rows.Add(dr);
                dr = dsDanfe.Tables["TransporteVolume"].NewRow();
                dr["VIA"] = 1;
                string auxTransp = "";
                // The freight mode is mapped to a fixed label. An unlisted value leaves FRETE_TIPO
                // as an empty string, not unset.
                switch (NFeProc.NFe.infNFe.transp.modFrete)
                {
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeTranspModFrete.Item0:
                        auxTransp = "0 - EMITENTE";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeTranspModFrete.Item1:
                        auxTransp = "1 - DESTINATÁRIO";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeTranspModFrete.Item2:
                        auxTransp = "2 - TERCEIROS";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeTranspModFrete.Item3:
                        auxTransp = "3 - PRÓPRIO POR CONTA DO REMETENTE";
                        break;
                }
                dr["FRETE_TIPO"] = auxTransp;
                // Carrier data is filled only when a carrier element exists. Inside it, the
                // document number is formatted only when present, and the UF only when UFSpecified
                // is true. That flag tells whether the optional enum was actually in the XML,
                // because the enum itself always has a default value.
                if (NFeProc.NFe.infNFe.transp.transporta != null)
                {
                    dr["RAZ_SOCIAL_NOME"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                    if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                    {
                        CNPJ_IE_CPF = NFeProc.NFe.infNFe.transp.transporta.Item;
                        dr["CNPJ_IE_CPF"] = (CNPJ_IE_CPF.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(CNPJ_IE_CPF) : QuaneVia.Conversao.StringToCPF(CNPJ_IE_CPF));
                    }
                    dr["ENDERECO_COMPLETO"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    dr["CIDADE"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                    if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                    {
                        dr["UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, QuaneVia.Conversao.dropDownListTipoDado.texto);
                    }
                    dr["IE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }
                // Only the first transport choice entry is checked here. When it is a veicTransp,
                // its plate, RNTC and UF fill the vehicle columns. Trailer entries were already
                // written into the complementary information.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == EnotaNFe.Modelos.MSEFAZ.PL_008d.ItemsChoiceType5.veicTransp)
                    {
                        dr["PLACA_VEICULO"] = ((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                        dr["RNTC"] = ((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                        dr["UFPLACA"] = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF, QuaneVia.Conversao.dropDownListTipoDado.texto);
                    }
                }
                // The six volume columns are built as parallel newline-separated lists, one line
                // per volume, so row k of each column belongs to the same volume. The a variable
                // is reused here after its earlier value was stored.
                if (NFeProc.NFe.infNFe.transp.vol != null)
                {
                    a = "";
                    string b1 = "";
                    string c = "";
                    string d = "";
                    string e = "";
                    string f = "";
                    foreach (EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeTranspVol xml_volume in NFeProc.NFe.infNFe.transp.vol)
                    {
                        a = a + xml_volume.qVol + "\n";
                        b1 = b1 + xml_volume.esp + "\n";
                        c = c + xml_volume.marca + "\n";
                        d = d + xml_volume.nVol + "\n";
                        // Weights use three decimals under pt-BR, so "12.5" prints as "12,500".
                        e = e + string.Format("{0:N3}", QuaneVia.Conversao.StringToDouble(xml_volume.pesoB)) + "\n";
                        f = f + string.Format("{0:N3}", QuaneVia.Conversao.StringToDouble(xml_volume.pesoL)) + "\n";
                    }
                    dr["QUANTIDADE_VOLUME"] = a;
                    dr["ESPECIE"] = b1;
                    dr["MARCA"] = c;
                    dr["NUMERO_VOLUMES"] = d;
                    dr["PESO_BRUTO"] = e;
                    dr["PESO_LIQUIDO"] = f;
                }

                dsDanfe.Tables["TransporteVolume"].Rows.Add(dr);

                // Each product detail becomes one ItensNota row. The product description in xProd
                // grows through the steps below and is stored as INFORMACOES_ADICIONAIS at the end
                // of the loop body.
                foreach (EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDet xml_detalhe in NFeProc.NFe.infNFe.det)
                {
                    dr = dsDanfe.Tables["ItensNota"].NewRow();
                    dr["VIA"] = 1;
                    dr["CODIGO_PRODUTO"] = xml_detalhe.prod.cProd;
                    String xProd = xml_detalhe.prod.xProd;
                    dr["NCM"] = xml_detalhe.prod.NCM;
                    dr["CFOP"] = QuaneVia.Conversao.EnumToString(xml_detalhe.prod.CFOP);
                    dr["UN"] = xml_detalhe.prod.uCom;
                    // Quantity and unit price go through FormatarObservacao, while the line value
                    // uses N2. The discount is copied as the raw XML string, with no number
                    // formatting.
                    dr["QNT"] = FormatarObservacao(xml_detalhe.prod.qCom);
                    dr["PRECO_UNI"] = FormatarObservacao(xml_detalhe.prod.vUnCom);
                    dr["VPROD"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(xml_detalhe.prod.vProd));
                    dr["VDESC"] = xml_detalhe.prod.vDesc;
                    // An item's approximate tax is optional. A blank value leaves the column
                    // empty.
                    dr["VTOTTRIB"] = (string.IsNullOrWhiteSpace(xml_detalhe.imposto.vTotTrib) ? "" : string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(xml_detalhe.imposto.vTotTrib)));
                    // bcst and vst start empty and are set only by the ICMS groups that carry
                    // substitution-tax fields. Their final text decides whether the ST note is
                    // added to the description.
                    String bcst = "";
                    String vst = "";

                    // Only the first tax entry is looked at for ICMS, and the inner group is
                    // matched by exact runtime type. A group that matches no branch leaves the
                    // ICMS columns, ORIGEM_CST, bcst and vst unset.
                    if (xml_detalhe.imposto.Items[0].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS))
                    {
                        if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            // ORIGEM_CST is the origin code joined to the CST code, both taken in
                            // numeroString form. For example, origin "0" with CST "00" gives
                            // "000".
                            String orig = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["ORIGEM_CST"] = orig + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["VBC"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vBC));
                            dr["ALIQUOTA_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).pICMS));
                            dr["VICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10))
                        {
                            String orig = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["ORIGEM_CST"] = orig + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["VBC"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vBC));
                            dr["ALIQUOTA_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).pICMS));
                            dr["VICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vICMS));
                            // The chained assignment stores the formatted ST value both in the
                            // column and in vst. Both it and bcst are always two-decimal pt-BR
                            // text here, so a zero shows as "0,00".
                            dr["DESPESAS_ACESSORIAS"] = vst = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vICMSST));
                            dr["VBCST"] = bcst = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS20))
                        {
                            String orig = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["ORIGEM_CST"] = orig + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["VBC"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vBC));
                            dr["ALIQUOTA_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).pICMS));
                            dr["VICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS30))
                        {
                            String orig = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["ORIGEM_CST"] = orig + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["DESPESAS_ACESSORIAS"] = vst = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vICMSST));
                            dr["VBCST"] = bcst = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS40))
                        {
                            // For this group, and likewise for the ICMS60 and ICMSST branches,
                            // only the origin/CST code is filled. Base, rate and values stay
                            // unset.
                            String orig = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS40)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["ORIGEM_CST"] = orig + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS40)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS51))
                        {
                            String orig = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["ORIGEM_CST"] = orig + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["VBC"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vBC));
                            dr["ALIQUOTA_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).pICMS));
                            dr["VICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS60))
                        {
                            String orig = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS60)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["ORIGEM_CST"] = orig + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS60)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70))
                        {
                            String orig = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["ORIGEM_CST"] = orig + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["VBC"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vBC));
                            dr["ALIQUOTA_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).pICMS));
                            dr["VICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vICMS));
                            dr["DESPESAS_ACESSORIAS"] = vst = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vICMSST));
                            dr["VBCST"] = bcst = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90))
                        {
                            String orig = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["ORIGEM_CST"] = orig + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["VBC"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vBC));
                            dr["ALIQUOTA_ICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).pICMS));
                            dr["VICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vICMS));
                            dr["DESPESAS_ACESSORIAS"] = vst = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vICMSST));
                            dr["VBCST"] = bcst = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart))
                        {
                            // This branch fills the same five value fields as ICMS10/70/90: base,
                            // rate, ICMS, ST value and ST base, all N2-formatted.
                            String orig = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).orig,
                                QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["ORIGEM_CST"] = orig + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).CST,
                                QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["VBC"] = string.Format("{0:N2}",
                                QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vBC));
                            dr["ALIQUOTA_ICMS"] = string.Format("{0:N2}",
                                QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).pICMS));
                            dr["VICMS"] = string.Format("{0:N2}",
                                QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vICMS));
                            dr["DESPESAS_ACESSORIAS"] = vst = string.Format("{0:N2}",
                                QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vICMSST));
                            dr["VBCST"] = bcst = string.Format("{0:N2}",
                                QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSST))
                        {
                            String orig = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSST)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).orig,
                                QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["ORIGEM_CST"] = orig + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSST)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).CST,
                                QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN101))
                        {
                            // The simplified-regime groups (SN101, SN102, SN201, SN202, SN500,
                            // SN900) build ORIGEM_CST from CSOSN instead of CST. Of these, SN201
                            // and SN202 also fill the ST fields, and SN900 fills all five value
                            // fields.
                            String orig = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN101)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).orig,
                                QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["ORIGEM_CST"] = orig + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN101)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).CSOSN,
                                QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN102))
                        {
                            String orig = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN102)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).orig,
                                QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["ORIGEM_CST"] = orig + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN102)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).CSOSN,
                                QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN201))
                        {
                            String orig = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).orig,
                                QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["ORIGEM_CST"] = orig + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).CSOSN,
                                QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["DESPESAS_ACESSORIAS"] = vst = string.Format("{0:N2}",
                                QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vICMSST));
                            dr["VBCST"] = bcst = string.Format("{0:N2}",
                                QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN202))
                        {
                            String orig = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).orig,
                                QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["ORIGEM_CST"] = orig + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).CSOSN,
                                QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["DESPESAS_ACESSORIAS"] = vst = string.Format("{0:N2}",
                                QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vICMSST));
                            dr["VBCST"] = bcst = string.Format("{0:N2}",
                                QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN500))
                        {
                            String orig = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN500)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).orig,
                                QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["ORIGEM_CST"] = orig + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN500)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).CSOSN,
                                QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900))
                        {
                            String orig = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).orig,
                                QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["ORIGEM_CST"] = orig + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).CSOSN,
                                QuaneVia.Conversao.dropDownListTipoDado.numeroString);
                            dr["VBC"] = string.Format("{0:N2}",
                                QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vBC));
                            dr["ALIQUOTA_ICMS"] = string.Format("{0:N2}",
                                QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).pICMS));
                            dr["VICMS"] = string.Format("{0:N2}",
                                QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vICMS));
                            dr["DESPESAS_ACESSORIAS"] = vst = string.Format("{0:N2}",
                                QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vICMSST));
                            dr["VBCST"] = bcst = string.Format("{0:N2}",
                                QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)xml_detalhe.imposto.Items[0]).Item).vBCST));
                        }
                    }
                    // IPI is looked for only at index 1 of the tax entries, and only when that
                    // entry's runtime type is exactly TIpi holding a taxed IPI group.
                    if (xml_detalhe.imposto.Items.Length > 1)
                    {
                        if (xml_detalhe.imposto.Items[1].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpi))
                        {
                            if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpi)xml_detalhe.imposto.Items[1]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpiIPITrib))
                            {
                                dr["VIPI"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpiIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpi)xml_detalhe.imposto.Items[1]).Item).vIPI));
                                // When the taxed group's choice list starts with vBC,
                                // QUANTIDADE_UND gets Items[1] of that group formatted with two
                                // decimals. Any other first choice leaves it unset.
                                if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpiIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpi)xml_detalhe.imposto.Items[1]).Item).ItemsElementName != null)
                                {
                                    if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpiIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpi)xml_detalhe.imposto.Items[1]).Item).ItemsElementName[0] ==
                                        EnotaNFe.Modelos.MSEFAZ.PL_008d.ItemsChoiceType.vBC)
                                    {
                                        dr["QUANTIDADE_UND"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpiIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpi)xml_detalhe.imposto.Items[1]).Item).Items[1]));
                                    }
                                }
                            }
                        }
                    }
                    // The ST note is added only when both values were set and neither is "0,00".
                    // This is a text comparison, so it depends on the pt-BR formatting above. For
                    // example, base "1.000,00" with value "180,00" adds two lines to the
                    // description.
                    if (bcst != "")
                    {
                        if (vst != "")
                        {
                            if (bcst != "0,00" & vst != "0,00")
                            {
                                xProd = xProd + "\nBase Cálc Subst Trib: " + bcst + "\nVal Subst Tributaria: " + vst;
                            }
                        }
                    }
                    // The unit prices are compared as raw strings, so "10.00" and "10.0" count as
                    // different and add the tax unit price line. The line uses four decimals, so
                    // 1234.5 prints as "1.234,5000".
                    if (xml_detalhe.prod.vUnCom != xml_detalhe.prod.vUnTrib)
                    {
                        xProd = xProd + "\nPreço Unitario: " + string.Format("{0:#,##0.0000}", QuaneVia.Conversao.StringToDouble(xml_detalhe.prod.vUnTrib)) + " Unidade: " + xml_detalhe.prod.uTrib;
                    }
                    // The purchase-order number goes on the same line as the text before it, after
                    // a space. The order item number follows directly after it. It starts a new
                    // line only when no order number was printed.
                    if (!string.IsNullOrWhiteSpace(xml_detalhe.prod.xPed))
                    {
                        xProd = xProd + " Pedido Compra: " + xml_detalhe.prod.xPed;
                    }
                    if (!string.IsNullOrWhiteSpace(xml_detalhe.prod.nItemPed))
                    {
                        if (string.IsNullOrWhiteSpace(xml_detalhe.prod.xPed))
                        {
                            xProd += "\n";
                        }
                        xProd = xProd + "Item Ped Compra: " + xml_detalhe.prod.nItemPed;
                    }
                    // Item-level extra text is added only when it is not blank. Its literal
                    // backslash-n sequences are turned into line breaks, as with the invoice-level
                    // text.
                    if (xml_detalhe.infAdProd != null)
                    {
                        if (xml_detalhe.infAdProd.Trim() != "")
                        {
                            xProd = xProd + "\nInf Ad: " + xml_detalhe.infAdProd.Replace("\\n", "\n");
                        }
                    }
                    //Dados Específicos de Med
                    if (xml_detalhe.prod.Items != null)
                    {
                        // Only the type of the first product choice entry is checked. When it is a
                        // medicine entry, the foreach casts every entry to that type, so a list
                        // mixing medicine with another kind would throw and end the method through
                        // the catch block.
                        if (xml_detalhe.prod.Items[0].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdMed))
                        {
                            foreach (EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdMed medicamento in xml_detalhe.prod.Items)
                            {
                                // Each lot adds three lines: lot and quantity with three decimals,
                                // manufacture and expiry dates, and the maximum consumer price
                                // with two decimals. Both dates go through Convert.ToDateTime, so
                                // an unparsable date fails the whole method.
                                xProd = xProd + "\nLote: " + medicamento.nLote + " Qtd: " + string.Format("{0:N3}", QuaneVia.Conversao.StringToDouble(medicamento.qLote)) +
                                    "\nFabricação: " + System.Convert.ToDateTime(medicamento.dFab).ToString("dd/MM/yyyy") + " Validade: " + System.Convert.ToDateTime(medicamento.dVal).ToString("dd/MM/yyyy") +
                                    "\nPreço Max Consumidor: " + string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(medicamento.vPMC));
                            }
                        }
                    }
                    //Dados Específicos de VEÍCULOS NOVOS
                    if (xml_detalhe.prod.Items != null)
                    {
                        // A new-vehicle entry is read only from the first product choice entry.
                        // The three switches turn its enum codes into labelled text. A code
                        // outside the listed cases leaves the matching label empty.
                        if (xml_detalhe.prod.Items[0].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProd))
                        {
                            EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProd xml_veiculo = (EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProd)xml_detalhe.prod.Items[0];
                            String auxVeic = "";
                            String auxOp = "";
                            String auxRest = "";

                            switch (xml_veiculo.condVeic)
                            {
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdCondVeic.Item1:
                                    auxVeic = "1 - Acabado";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdCondVeic.Item2:
                                    auxVeic = "2 - Inacabado";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdCondVeic.Item3:
                                    auxVeic = "3 - Semi-Acabado";
                                    break;
                            }
                            switch (xml_veiculo.tpOp)
                            {
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                    auxOp = "0 - Venda Concessionária";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                    auxOp = "1 - Faturamento Direto para Consumidor";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                    auxOp = "2 - Venda Direta para Grande Porte";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                    auxOp = "3 - Outros";
                                    break;
                            }
                            switch (xml_veiculo.tpRest)
                            {
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpRest.Item0:
                                    auxRest = "0 - Não há Registrada";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpRest.Item1:
                                    auxRest = "1 - Alienação Fiduciária";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpRest.Item2:
                                    auxRest = "2 - Arrendamento Mercantil";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpRest.Item3:
                                    auxRest = "3 - Reserva de Domínio";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpRest.Item4:
                                    auxRest = "4 - Penhor de Veículos";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpRest.Item5:
                                    auxRest = "5 - Penhor em Garantia";
                                    break;
                            }
                            // All vehicle attributes are added as one labelled line each, in a
                            // fixed order. Raw codes such as type, model and fuel are printed as
                            // stored, while condition, operation type and restriction use the
                            // labels chosen above.
                            xProd = xProd + "\nTipo Veic: " + xml_veiculo.tpVeic + "\nModelo: " + xml_veiculo.cMod +
                                "\nAno Fabricação: " + xml_veiculo.anoFab + "\nAno Modelo: " + xml_veiculo.anoMod +
                                "\nChassi: " + xml_veiculo.chassi + "\nMotor: " + xml_veiculo.nMotor +
                                "\nSerie: " + xml_veiculo.nSerie +
                                "\nCapacidade Max Tração: " + xml_veiculo.CMT +
                                "\nPotência: " + xml_veiculo.pot +
                                "\nCilindradas: " + xml_veiculo.cilin +
                                "\nPeso Liquido: " + xml_veiculo.pesoL +
                                "\nPeso Bruto: " + xml_veiculo.pesoB +
                                "\nTipo Combustível: " + xml_veiculo.tpComb +
                                "\nDistância entre Eixos: " + xml_veiculo.dist +
                                "\nCódigo da Cor: " + xml_veiculo.cCor +
                                "\nDescrição da Cor: " + xml_veiculo.xCor +
                                "\nCódigo da Cor DENATRAN: " + xml_veiculo.cCorDENATRAN +
                                "\nCondição Veiculo: " + auxVeic +
                                "\nVIN (vehicle identification number): " + xml_veiculo.VIN +
                                "\nTipo Pintura: " + xml_veiculo.tpPint +
                                "\nEspécie: " + xml_veiculo.espVeic +
                                "\nTipo Operação: " + auxOp +
                                "\nLotação: " + xml_veiculo.lota +
                                "\nRestrição: " + auxRest;
                        }
                    }

                    // The description, after all the additions above, is written once per item,
                    // and the row is then added. Skipping Rows.Add would silently drop the item.
                    dr["INFORMACOES_ADICIONAIS"] = xProd;
                    dsDanfe.Tables["ItensNota"].Rows.Add(dr);
                }

                // The data set is returned only after every table has been filled. No partial
                // result leaves the try block.
                return dsDanfe;
            }
            catch (System.Exception ex)
            {
                // Any failure, including date parsing, the Insert calls and casts, is rethrown as
                // EvbeRen with the original as the inner exception. No partly filled data set
                // is returned.
                throw new QuaneVia.EvbeRen("Ocorreu um erro ao criar o Dataset para montar Danfe.", ex, "ProjetoDANFE", "VallaTro", "Geravsdwbdqeac5qvFJiVSho2hDxIDanfe");
            }
        }
    }
}
