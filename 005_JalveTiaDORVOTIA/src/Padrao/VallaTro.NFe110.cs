/*
 * Converts a deserialised NF-e processing record into the typed dsDanfe data set that a DANFE
 * report layout reads. The single static method fills the header tables first and then the
 * Produtos table, in that order. Each table is filled by the same steps: create a row, set columns
 * from the XML object graph, and add the row to its table. Numbers, dates, documents, postcodes
 * and enum values are turned into display text through the Conversao helpers. GerarChaveAcesso
 * supplies the access key. Any exception raised along the way is rethrown as an EvbeRen that
 * carries Portuguese support texts for the end user.
 */
using System;
using System.Data;
using EnotaNFe.Modelos.MSEFAZ.PL_005a;
using EnotaNFe.Modelos;
using QuaneVia;


namespace JalveTia.DORVOTIA.Padrao
{
    public partial class VallaTro
    {
        /// <summary>
        /// Builds the report data set from one authorised invoice. Each header table (issuer,
        /// recipient, invoice, instalments, service tax, carrier) always gets exactly one row, even
        /// when its source group is absent. Produtos gets one row per item. Either the filled set
        /// is returned or an EvbeRen is thrown. cliente may be null.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, Byte[] logotipo, Modelos.TClienteWebR cliente)
        {
            // The whole build runs inside one try block. A missing mandatory group, such as emit,
            // ide or total, raises an exception, and the catch at the end turns it into a
            // user-facing EvbeRen rather than returning a half-filled set.
            try
            {
                // Tables are looked up by name throughout. A name that the typed data set does not
                // define makes Tables[...] return null, so the following NewRow call throws and
                // the catch block handles it.
                dsDanfe oDs = new dsDanfe();

                string sCnpj;
                string sNfeChave;
                DataRow oDSRow;
                int i;
                // The variable s is reused as scratch text for several purposes: the issuer
                // document, the invoice number, the observation, the recipient and carrier
                // documents, and finally each product description.
                string s;

                // Every row written by this method, in every table, gets this same NUM_VIS value
                // of 1.
                const int num_visualizacao = 1;

                // The issuer row also carries the invoice-level fields: number, series, protocol,
                // access key, totals, logo and additional data. For that reason it is added to its
                // table only at the end of this block.
                oDSRow = oDs.Tables["IdentificacaoEmitente"].NewRow();
                s = NFeProc.NFe.infNFe.emit.Item;
                // A trimmed length below 14 is formatted as a CPF, and anything else as a CNPJ.
                // For example, an 11-digit document goes to StringToCPF and a 14-digit one goes to
                // StringToCNPJ.
                oDSRow["CNPJ_CPF"] = (s.Trim().Length < 14 ? Conversao.StringToCPF(s) : Conversao.StringToCNPJ(s));
                oDSRow["IE_RG"] = NFeProc.NFe.infNFe.emit.IE;
                oDSRow["IE_ST"] = NFeProc.NFe.infNFe.emit.IEST;
                oDSRow["RAZAO_SOCIAL"] = NFeProc.NFe.infNFe.emit.xNome;
                oDSRow["ENDERECO1"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // The street number is shown with a " Nº " prefix only when it is not blank.
                // Otherwise the column is an empty string, so the layout shows no stray label.
                oDSRow["ENDERECO2"] = (NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? " Nº " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "");
                oDSRow["ENDERECO3"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                oDSRow["BAIRRO"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                oDSRow["CIDADE"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                oDSRow["ESTADO"] = Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.StringSemQuebredeLinha);
                // Both the postcode and the phone become an empty string when they are null or
                // blank. Only real values are passed to the formatter, and the phone also gets a
                // "FONE: " prefix.
                oDSRow["CEP"] = (NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? (NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "") : "");
                oDSRow["TELEFONE"] = (NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? (NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "FONE: " + Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "") : "");
                // With no client, or with none of the three neutral-layout applications listed,
                // the origin is "VallaTroPadrao".
                oDSRow["ORIGEM"] = cliente != null && (cliente.ListaAplicacoes["DanfeNeutroPadrao"] != null || cliente.ListaAplicacoes["DanfeNeutroCabecalho"] != null || cliente.ListaAplicacoes["DanfeNeutroRodape"] != null) ? "DanfeNeutro" : "VallaTroPadrao";
                oDSRow["NUM_VIS"] = num_visualizacao;
                // The number is left-padded to nine digits and then split into three groups of
                // three. For example, "1234" becomes "000001234" and then "000.001.234". Only the
                // first nine characters are used, so a number longer than nine digits is cut off.
                s = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                oDSRow["NUM_NOTA"] = s.Substring(0, 3) + "." + s.Substring(3, 3) + "." + s.Substring(6, 3);
                // The series is left-padded to three characters. For example, "1" becomes "001".
                oDSRow["SERIE"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                oDSRow["AMBIENTE"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                oDSRow["TP_EMIS"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                oDSRow["TIPO_NF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                // Without a protNFe group the protocol column is empty. Otherwise it joins the
                // protocol number and the receipt timestamp with " - ", and the timestamp uses the
                // default ToString format.
                oDSRow["PROTOCOLO"] = (NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " - " + NFeProc.protNFe.infProt.dhRecbto.ToString());
                // The sCnpj variable is reused here to hold the access key returned by
                // GerarChaveAcesso for this invoice.
                sCnpj = GerarChaveAcesso(NFeProc.NFe);
                // Spaces are inserted at positions 4, 9, 14 and onward up to 39. Each insert
                // shifts the rest of the text, so every step lands after a further four
                // characters. For a 44-character key this gives eight inserts: eight groups of
                // four separated by spaces, followed by the last twelve characters together.
                for (i = 4; i < 42; i += 5)
                {
                    sCnpj = sCnpj.Insert(i, " ");
                }
                oDSRow["CHAVE_ACESSO"] = sCnpj;
                oDSRow["NATUREZA_OPERACAO"] = NFeProc.NFe.infNFe.ide.natOp;
                oDSRow["DT_EMIS"] = Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dEmi);
                // The exit date is shown only when the serializer marked dSaiEnt as present.
                // Otherwise the column is empty and no default date is printed.
                oDSRow["DT_SAI"] = (NFeProc.NFe.infNFe.ide.dSaiEntSpecified ? Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dSaiEnt) : "");

                //Obs
                s = "";
                // The observation stays an empty string when infAdic or obsCont is missing.
                if (NFeProc.NFe.infNFe.infAdic != null)
                {
                    if (NFeProc.NFe.infNFe.infAdic.obsCont != null)
                    {
                        foreach (TNFeInfNFeInfAdicObsCont o in NFeProc.NFe.infNFe.infAdic.obsCont)
                        {
                            // The field name is matched after ToLower and Trim, so " OBS.DANFE "
                            // matches. If several entries match, the loop keeps overwriting s, so
                            // the last one wins.
                            if (o.xCampo.ToLower().Trim() == "obs.danfe")
                            {
                                s = o.xTexto;
                            }
                        }
                    }
                }
                oDSRow["OBSERVACAO"] = s;

                //Numero de série da NF em código de barras
                sNfeChave = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                // This applies the same grouping as the access key to the Id with "NFe" removed,
                // but inserts continue up to position 49. A 44-digit Id therefore gets ten spaces,
                // giving eleven groups of four that the report can render as the barcode caption.
                for (i = 4; i < 50; i += 5)
                {
                    sNfeChave = sNfeChave.Insert(i, " ");
                }
                oDSRow["NSERIE_NF_CODIGO_BARRAS"] = sNfeChave;
                // Each total is parsed by Conversao.StringToDouble and printed with the "n2"
                // format. That gives two decimals and group separators taken from the current
                // thread culture.
                oDSRow["TOTAL_BASE_CALC"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                oDSRow["TOTAL_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                oDSRow["TOTAL_BASE_CALC_ICMS_ST"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                oDSRow["TOTAL_ICMS_ST"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                oDSRow["TOTAL_PRODUTOS"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                oDSRow["VALOR_FRETE"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                oDSRow["VALOR_SEGURO"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                oDSRow["DESCONTO"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                oDSRow["OUTRAS_DESP_ACES"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                oDSRow["TOTAL_IPI"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                oDSRow["TOTAL_NOTA"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                // The logo bytes are stored exactly as received, and the layout decides how to
                // render them.
                oDSRow["LOGOTIPO"] = logotipo;

                

                //Dados adicionais
                string xs;
                // Additional data is built from up to four parts. It starts with infCpl (empty
                // when infAdic is missing), then a "Local de Entrega" line when entrega exists,
                // then a "Local de Retirada" line when retirada exists. Each address line joins
                // street, number, complement, district, city and state.
                xs = (NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl : "") +
                    (NFeProc.NFe.infNFe.entrega == null ? "" : "\r\nLocal de Entrega: " + NFeProc.NFe.infNFe.entrega.xLgr + " " + NFeProc.NFe.infNFe.entrega.nro + " " + NFeProc.NFe.infNFe.entrega.xCpl +
                    " " + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.StringSemQuebredeLinha)) +
                    (NFeProc.NFe.infNFe.retirada == null ? "" : "\r\nLocal de Retirada: " + NFeProc.NFe.infNFe.retirada.xLgr + " " + NFeProc.NFe.infNFe.retirada.nro + " " + NFeProc.NFe.infNFe.retirada.xCpl +
                    " " + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.StringSemQuebredeLinha));
                
                // The portal notice and the fiscal information are appended only when both infAdic
                // and its infAdFisco field are present.
                xs +=
                (NFeProc.NFe.infNFe.infAdic != null ? (NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "\r\nCONSULTE AUTENTICIDADE NO PORTAL NACIONAL DA NF-e WWW.NFE.FAZENDA.GOV.BR/PORTAL OU NO SITE DA SEFAZ AUTORIZADORA\r\nInformações da NF-e: " + NFeProc.NFe.infNFe.infAdic.infAdFisco : "") : "");

                // The "$quebradelinha$" placeholder is replaced by CRLF across the whole combined
                // text. This covers the addresses and the fiscal information as well as infCpl.
                oDSRow["DADOS_ADICIONAIS"] = xs.Replace("$quebradelinha$", "\r\n");
           
                
                // The row is added only now, after every issuer and invoice-level column has been
                // set.
                oDs.Tables["IdentificacaoEmitente"].Rows.Add(oDSRow);

                //Identificação do destinatário
                oDSRow = oDs.Tables["IdentificacaoDestinatario"].NewRow();
                // The recipient block expects dest and enderDest to be present. It dereferences
                // them without checks, so their absence ends in the catch block.
                oDSRow["NUM_VIS"] = num_visualizacao;

                s = NFeProc.NFe.infNFe.dest.Item;
                // This uses the same split as the issuer document, written the other way round. A
                // trimmed length of 14 or more is formatted as a CNPJ, and shorter values as a
                // CPF.
                oDSRow["CNPJ_CPF"] = (s.Trim().Length >= 14 ? Conversao.StringToCNPJ(s) : Conversao.StringToCPF(s));
                oDSRow["RAZAO_SOCIAL"] = NFeProc.NFe.infNFe.dest.xNome;
                // The address is built from the street, then " Nº " plus the number if it is not
                // blank, then " - " plus the complement if it is not blank. Null parts are
                // skipped, so the result never contains "null" text.
                s = (NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "");
                s += (NFeProc.NFe.infNFe.dest.enderDest.nro != null ? (NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? " Nº " + NFeProc.NFe.infNFe.dest.enderDest.nro : "") : "");
                s += (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? (NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "") : "");
                oDSRow["ENDERECO"] = s;
                oDSRow["BAIRRO"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                oDSRow["CIDADE"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                oDSRow["ESTADO"] = Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.StringSemQuebredeLinha);
                // Unlike the issuer block, the recipient postcode and phone go straight to the
                // formatters without a blank check.
                oDSRow["CEP"] = Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                oDSRow["TELEFONE"] = Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                oDSRow["IE"] = NFeProc.NFe.infNFe.dest.IE;
                oDs.Tables["IdentificacaoDestinatario"].Rows.Add(oDSRow);

                //Fatura
                oDSRow = oDs.Tables["Fatura"].NewRow();
                oDSRow["NUM_VIS"] = num_visualizacao;
                // Only the three listed payment indicators get a text. Any other value leaves
                // FORMA_PAGAMENTO unassigned.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeIdeIndPag.Item0:
                        oDSRow["FORMA_PAGAMENTO"] = "0 - Pagamento à vista na apresentação da(s) Duplicata(s)";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeIdeIndPag.Item1:
                        oDSRow["FORMA_PAGAMENTO"] = "1 - Pagamento à vista e Entrada informada na(s) Duplicata(s)";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeIdeIndPag.Item2:
                        oDSRow["FORMA_PAGAMENTO"] = "2 - Pagamento à prazo sem uso de Faturas";
                        break;
                }

                // The invoice number and its original, discount and net values are filled only
                // when both cobr and fat exist. The Fatura row is still added either way.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        oDSRow["FATURA"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        oDSRow["VALOR_ORIG"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        oDSRow["DESCONTO"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        oDSRow["VALOR_LIQ"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }

                oDs.Tables["Fatura"].Rows.Add(oDSRow);
                // Instalments go into a single Duplicata row. Eight text columns each hold a
                // CRLF-separated list, so the report can print the instalments as stacked lines.
                oDSRow = oDs.Tables["Duplicata"].NewRow();
                string txtDuplicata1 = "";
                string txtDuplicata2 = "";
                string txtDuplicata3 = "";
                string txtDuplicata4 = "";
                string txtDuplicata5 = "";
                string txtDuplicata6 = "";
                string txtDuplicata7 = "";
                string txtDuplicata8 = "";
                int j;

                // Counter j starts at 1. It numbers the instalments in the "j/total" label and,
                // through its parity, chooses the column group. The post-increment inside each
                // concatenation writes the current value and then advances j.
                j = 1;
                oDSRow["NUM_VIS"] = num_visualizacao;

                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // The print-layout indicator tpImp chooses how instalments are laid out.
                        // Item0 gives two side-by-side column groups, Item1 gives one line per
                        // instalment in DUPLICATA1, and any other value leaves all eight columns
                        // unassigned.
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeIdeTpImp.Item0:
                                foreach (TNFeInfNFeCobrDup dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    // Only the first 20 instalments are written. The denominator
                                    // still uses the full array length, so the 20th of 25 reads
                                    // "20/25".
                                    if (j <= 20)
                                    {
                                        // Odd-numbered instalments go to columns 1 to 4 and
                                        // even-numbered ones to columns 5 to 8. For three
                                        // instalments, DUPLICATA1 becomes "1/3\r\n3/3\r\n" and
                                        // DUPLICATA5 becomes "2/3\r\n".
                                        if (j % 2 != 0)
                                        {
                                            txtDuplicata1 += j++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\r\n";
                                            txtDuplicata2 += dup.nDup + "\r\n";
                                            // The due date is written only when dVencSpecified is
                                            // set. Otherwise an empty line is still added, so the
                                            // four columns of a group stay aligned line by line.
                                            txtDuplicata3 += (dup.dVencSpecified ? Conversao.DateTimeToString(dup.dVenc) : "") + "\r\n";
                                            txtDuplicata4 += String.Format("{0:n2}", Conversao.StringToDouble(dup.vDup)) + "\r\n";
                                        }
                                        else
                                        {
                                            txtDuplicata5 += j++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\r\n";
                                            txtDuplicata6 += dup.nDup + "\r\n";
                                            txtDuplicata7 += (dup.dVencSpecified ? Conversao.DateTimeToString(dup.dVenc) : "") + "\r\n";
                                            txtDuplicata8 += String.Format("{0:n2}", Conversao.StringToDouble(dup.vDup)) + "\r\n";
                                        }
                                    }
                                }

                                oDSRow["DUPLICATA1"] = txtDuplicata1;
                                oDSRow["DUPLICATA2"] = txtDuplicata2;
                                oDSRow["DUPLICATA3"] = txtDuplicata3;
                                oDSRow["DUPLICATA4"] = txtDuplicata4;
                                oDSRow["DUPLICATA5"] = txtDuplicata5;
                                oDSRow["DUPLICATA6"] = txtDuplicata6;
                                oDSRow["DUPLICATA7"] = txtDuplicata7;
                                oDSRow["DUPLICATA8"] = txtDuplicata8;

                                break;

                            case EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeIdeTpImp.Item1:
                                foreach (TNFeInfNFeCobrDup dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (j <= 20)
                                    {
                                        // A CRLF is added before every entry except the first, so
                                        // the text has no leading or trailing blank line.
                                        if (txtDuplicata1.Trim() != "") txtDuplicata1 += "\r\n";

                                        // Each entry is one line holding the position, number, due
                                        // date and value. When no due date is marked as present,
                                        // the "Venc:" part is left out and only its surrounding
                                        // separators remain.
                                        txtDuplicata1 += "Duplicata: " + j++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " - Nº: " + dup.nDup + " - " + (dup.dVencSpecified ? "Venc: " + Conversao.DateTimeToString(dup.dVenc) : "") + " - Valor: " + String.Format("{0:n2}", Conversao.StringToDouble(dup.vDup));
                                    }
                                }


                                oDSRow["DUPLICATA1"] = txtDuplicata1;
                                break;
                            default:
                                break;

                        }

                    }
                }

                oDs.Tables["Duplicata"].Rows.Add(oDSRow);
                //ISSQN - BC
                oDSRow = oDs.Tables["BC_ISSQN"].NewRow();
                oDSRow["NUM_VIS"] = num_visualizacao;

                // The municipal registration and the service totals are filled only when an
                // ISSQNtot group exists. Otherwise the row holds only NUM_VIS.
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    oDSRow["INSCR_MUNI"] = NFeProc.NFe.infNFe.emit.IM;
                    oDSRow["TOTAL_SERV"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    oDSRow["TOTAL_BASE_CALC"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    oDSRow["TOTAL_ISS"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }

                oDs.Tables["BC_ISSQN"].Rows.Add(oDSRow);
                //Transportador
                oDSRow = oDs.Tables["Transportador_Volume"].NewRow();
                oDSRow["NUM_VIS"] = num_visualizacao;

                // With no transp group, the carrier row is added with just NUM_VIS set.
                if (NFeProc.NFe.infNFe.transp != null)
                {
                    string frete;
                    frete = "";
                    // Only the first two freight-mode values are mapped to text. Any other value
                    // leaves frete empty, and that empty string is still written to MODAL_FRETE.
                    switch (NFeProc.NFe.infNFe.transp.modFrete)
                    {
                        case TNFeInfNFeTranspModFrete.Item0:
                            frete = "0  - EMITENTE";
                            break;
                        case TNFeInfNFeTranspModFrete.Item1:
                            frete = "1 - DESTINATÁRIO";
                            break;
                    }

                    oDSRow["MODAL_FRETE"] = frete;
                    if (NFeProc.NFe.infNFe.transp.transporta != null)
                    {
                        oDSRow["RAZAO_SOCIAL"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                        // The carrier document is formatted by the same 14-character rule as the
                        // recipient, and only when it is present.
                        if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                        {
                            s = NFeProc.NFe.infNFe.transp.transporta.Item;
                            oDSRow["CNPJ_CPF"] = (s.Trim().Length >= 14 ? Conversao.StringToCNPJ(s) : Conversao.StringToCPF(s));
                        }

                        oDSRow["ENDERECO"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                        oDSRow["CIDADE"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                        // The carrier state is written only when the serializer marked UF as
                        // present. Otherwise the first enum value would be printed as if it had
                        // been given.
                        if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                        {
                            oDSRow["ESTADO"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.StringSemQuebredeLinha);
                        }
                        oDSRow["IE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                    }
                    if (NFeProc.NFe.infNFe.transp.veicTransp != null)
                    {
                        oDSRow["PLACA"] = NFeProc.NFe.infNFe.transp.veicTransp.placa;
                        oDSRow["ANTT"] = NFeProc.NFe.infNFe.transp.veicTransp.RNTC;
                        oDSRow["PLACA_UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.veicTransp.UF, Conversao.dropDownListTipoDado.StringSemQuebredeLinha);
                    }
                    // Only the first entry of the vol array is shown, even when several volumes
                    // are listed.
                    if (NFeProc.NFe.infNFe.transp.vol != null)
                    {
                        oDSRow["QUANTIDADE"] = NFeProc.NFe.infNFe.transp.vol[0].qVol;
                        oDSRow["ESPECIE"] = NFeProc.NFe.infNFe.transp.vol[0].esp;
                        oDSRow["MARCA"] = NFeProc.NFe.infNFe.transp.vol[0].marca;
                        oDSRow["NUMERACAO"] = NFeProc.NFe.infNFe.transp.vol[0].nVol;
                        // The gross and net weights use three decimals ("n3"). The monetary fields
                        // use two.
                        oDSRow["PESO_BRUTO"] = String.Format("{0:n3}", Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoB));
                        oDSRow["PESO_LIQ"] = String.Format("{0:n3}", Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoL));
                    }
                }

                oDs.Tables["Transportador_Volume"].Rows.Add(oDSRow);
                // Each item in det becomes one Produtos row. The row is added only after its
                // description text s has gathered every extra note built below.
                foreach (TNFeInfNFeDet det in NFeProc.NFe.infNFe.det)
                {
                    oDSRow = oDs.Tables["Produtos"].NewRow();
                    oDSRow["NUM_VIS"] = num_visualizacao;
                    oDSRow["CODIGO"] = det.prod.cProd;
                    // The description starts as xProd. The ST note, unit-of-taxation note,
                    // additional item info, medicine lots and vehicle data are each appended to it
                    // before it is stored in DESCRICAO.
                    s = det.prod.xProd;
                    oDSRow["NCM_SH"] = det.prod.NCM;
                    oDSRow["CFOP"] = det.prod.CFOP;
                    oDSRow["UNIDADE"] = det.prod.uCom;
                    // Quantity and unit price are shown with four decimals, and the item total
                    // with two.
                    oDSRow["QUANTIDADE"] = String.Format("{0:n4}", Conversao.StringToDouble(det.prod.qCom));
                    oDSRow["VALOR_UNIT"] = String.Format("{0:n4}", Conversao.StringToDouble(det.prod.vUnCom));
                    oDSRow["TOTAL"] = String.Format("{0:n2}", Conversao.StringToDouble(det.prod.vProd));
                    oDSRow["VALOR_DESC"] = det.prod.vDesc;
                    //Imposto
                    string vBCST = "";
                    // These two locals stay empty unless an ICMS branch with ST values sets them.
                    // Later code checks them to decide whether to add the ST note to the
                    // description.
                    string vICMSST = "";
                    if (det.imposto.ICMS != null)
                    {
                        if (det.imposto.ICMS.Item != null)
                        {
                            // The ICMS variant is matched by exact runtime type with GetType(). A
                            // type outside the listed ones leaves all the tax columns of this row
                            // unassigned.
                            if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                            {//00
                                xs = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                                // The ICMS column joins the origin text and the CST text, both
                                // converted with the line-break variant of EnumToString.
                                oDSRow["ICMS"] = xs + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                                oDSRow["BASE"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).vBC));
                                oDSRow["PERC_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).pICMS));
                                oDSRow["VALOR_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).vICMS));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                            {//10
                                xs = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                                oDSRow["ICMS"] = xs + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                                oDSRow["BASE"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vBC));
                                oDSRow["PERC_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).pICMS));
                                oDSRow["VALOR_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vICMS));
                                // The chained assignment stores the formatted ST value both in the
                                // row and in the local. This is repeated for the base and the
                                // value in every ST-bearing branch, so the description can use
                                // them later.
                                oDSRow["VALOR_ICMS_ST"] = vICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vICMSST));
                                oDSRow["BASE_ST"] = vBCST = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vBCST));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                            {//20
                                xs = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                                oDSRow["ICMS"] = xs + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                                oDSRow["BASE"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).vBC));
                                oDSRow["PERC_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).pICMS));
                                oDSRow["VALOR_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).vICMS));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                            {//30
                                xs = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                                oDSRow["ICMS"] = xs + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                                oDSRow["VALOR_ICMS_ST"] = vICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).vICMSST));
                                oDSRow["BASE_ST"] = vBCST = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).vBCST));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                            {//40 41
                                // This variant sets only the origin and CST text, and leaves the
                                // base, rate and value columns unassigned.
                                xs = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                                oDSRow["ICMS"] = xs + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                            {//51
                                xs = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                                oDSRow["ICMS"] = xs + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                                oDSRow["BASE"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).vBC));
                                oDSRow["PERC_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).pICMS));
                                oDSRow["VALOR_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).vICMS));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                            {//60
                                xs = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                                oDSRow["ICMS"] = xs + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                                oDSRow["VALOR_ICMS_ST"] = vICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).vICMSST));
                                oDSRow["BASE_ST"] = vBCST = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).vBCST));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                            { //70
                                xs = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                                oDSRow["ICMS"] = xs + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                                oDSRow["BASE"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vBC));
                                oDSRow["PERC_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).pICMS));
                                oDSRow["VALOR_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vICMS));
                                oDSRow["VALOR_ICMS_ST"] = vICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vICMSST));
                                oDSRow["BASE_ST"] = vBCST = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vBCST));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                            {
                                // This branch fills both the own-ICMS columns and the ST columns,
                                // like the 70 branch.
                                xs = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                                oDSRow["ICMS"] = xs + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.StringComQuebredeLinha);
                                oDSRow["BASE"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vBC));
                                oDSRow["PERC_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).pICMS));
                                oDSRow["VALOR_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vICMS));
                                oDSRow["VALOR_ICMS_ST"] = vICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vICMSST));
                                oDSRow["BASE_ST"] = vBCST = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vBCST));
                            }

                        }
                    }


                    // The IPI value and rate are filled only for the taxed variant, IPITrib. Any
                    // other IPI variant leaves both columns unassigned.
                    if (det.imposto.IPI != null)
                    {
                        if (det.imposto.IPI.Item != null)
                        {
                            if (det.imposto.IPI.Item.GetType() == typeof(TNFeInfNFeDetImpostoIPIIPITrib))
                            {
                                oDSRow["VALOR_IPI"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).vIPI));
                                if (((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).ItemsElementName != null)
                                {
                                    // When the first element name in the choice is vBC, the second
                                    // entry of Items is shown as the IPI rate. Otherwise PERC_IPI
                                    // stays unassigned.
                                    if (((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).ItemsElementName[0] == ItemsChoiceType.vBC)
                                    { oDSRow["PERC_IPI"] = String.Format("{0:n2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).Items[1])); }
                                }
                            }
                        }
                    }
                    //Alteração 12/06/2012
                    if (vBCST != "")
                    {
                        // The ST note is appended only when both locals were set by an ST-bearing
                        // branch and neither equals the formatted text "0,00". The check compares
                        // the text produced by the "n2" format, not a number.
                        if (vICMSST != "")
                        {
                            if (vBCST != "0,00")
                            {
                                if (vICMSST != "0,00")
                                {
                                    s = s + " | Base Calc.ST = " + vBCST + " | ICMS ST = " + vICMSST;
                                }
                            }
                        }
                    }
                    //END Alteração 12/06/2012
                    if (det.prod.vUnCom != det.prod.vUnTrib)
                    {
                        // Commercial and taxable unit prices are compared as raw strings, so the
                        // note is added whenever their texts differ. It shows the taxable unit
                        // price with four decimals, followed by the taxable unit.
                        s = s + " | (Unidade Trib.: " + String.Format("{0:n4}", Conversao.StringToDouble(det.prod.vUnTrib)) + " ) " + det.prod.uTrib;
                    }
                    if (det.infAdProd != null)
                    {//Tag adcionada em 25/05/2012 para aparecer a inf adicional do item
                        // Blank item information is skipped. Otherwise it is added on a new line,
                        // with "$quebradelinha$" turned into CRLF.
                        if (det.infAdProd.Trim() != "") { s = s + "\r\nInf. Adicional do Item: " + det.infAdProd.Replace("$quebradelinha$", "\r\n"); }
                        
                    }
                    if (det.prod.Items != null){                        
                        // The item is treated as a medicine only when the first element of Items
                        // is a TNFeInfNFeDetProdMed. Each element is then read as a medicine lot.
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            string txtPMC = "";
                            string txtLote = "";
                            foreach (TNFeInfNFeDetProdMed med in det.prod.Items)
                            {
                                // Each lot adds one line to the PMC and lot-number columns, and
                                // one detailed line to the description. For two lots, VALOR_PMC
                                // holds two CRLF-terminated values.
                                txtPMC += String.Format("{0:n2}", Conversao.StringToDouble(med.vPMC)) + "\r\n";
                                txtLote += med.nLote + "\r\n";
                                s = s + "\r\nN° Lote: " + med.nLote + " | Qtde: " + String.Format("{0:n3}", Conversao.StringToDouble(med.qLote));
                                s = s + " | Fab: " + Conversao.DateTimeToString(med.dFab) + " | Venc: " + Conversao.DateTimeToString(med.dVal);
                                s = s + " | vPMC: " + String.Format("{0:n2}", Conversao.StringToDouble(med.vPMC));
                            }
                            oDSRow["VALOR_PMC"] = txtPMC;
                            oDSRow["N_LOTE"] = txtLote;
                        }
                    }
                    //Montar String Veiculo
                    if (det.prod.Items != null)
                    {
                        // Vehicle data is read only from the first element of Items, when that
                        // element is a TNFeInfNFeDetProdVeicProd.
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            TNFeInfNFeDetProdVeicProd veic;
                            veic = (TNFeInfNFeDetProdVeicProd)det.prod.Items[0];
                            string txtCondicao;
                            string txtTpOper;
                            txtCondicao = "";
                            txtTpOper = "";

                            // Condition values outside the three listed cases leave txtCondicao
                            // empty. The same applies to txtTpOper for operation types outside the
                            // four listed cases.
                            switch (veic.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item0:
                                    txtCondicao = "Veículo Novo";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item1:
                                    txtCondicao = "Veículo Usado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item2:
                                    txtCondicao = "Condição não informada (v.2.00)";
                                    break;
                            }

                            switch (veic.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                    txtTpOper = "Venda concessionária";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                    txtTpOper = "Faturamento direto para consumidor final";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                    txtTpOper = "Venda direta para grandes consumidores (frotista, governo)";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                    txtTpOper = "Outros";
                                    break;
                            }
                            // The vehicle block adds several CRLF-separated lines to the
                            // description. Each line joins labelled fields with " - ".
                            s += "\r\nTipo Veículo:" + veic.tpVeic;
                            s += " - Modelo:" + veic.cMod;
                            s += " - Ano Fabricação:" + veic.anoFab;
                            s += " - Ano Modelo:" + veic.anoMod;
                            s += " - Chassi:" + veic.chassi;
                            s += " - Nº Motor:" + veic.nMotor;
                            s += "\r\nNº Série:" + veic.nSerie;
                            s += " - Capacidade Máxima de Tração (t) KG:" + veic.CMKG;
                            s += " - Potência:" + veic.pot;
                            s += " - CM3:" + veic.CM3;
                            s += "\r\nPeso Líquido:" + veic.pesoL;
                            s += " - Peso Bruto:" + veic.pesoB;
                            s += "\r\nTipo Combustível:" + veic.tpComb;
                            s += " - Distância entre eixos (mm):" + veic.dist;
                            s += "\r\nCódigo Cor:" + veic.cCor;
                            s += " - Descrição da Cor:" + veic.xCor;
                            s += "\r\n" + txtCondicao;
                            s += " - Motivo da impossibilidade do VIN:" + veic.VIN;
                            s += "\r\nTipo da operação:" + veic.tpVeic;
                            s += " - Espécie de VE:" + veic.espVeic;
                            s += " - " + txtTpOper;
                            s += "\r\nRenavam:" + veic.RENAVAM;
                        }
                    }
                    
                    // The description is written last, once every note has been appended to s.
                    oDSRow["DESCRICAO"] = s;
                    oDs.Tables["Produtos"].Rows.Add(oDSRow);
                }
                
                // The set is returned with one row in each header table and one Produtos row per
                // item.
                return oDs;
            }
            catch (Exception ex)
            {
                // Only the messages of the caught exception and its direct inner exception are
                // copied into the new EvbeRen, separated by a CRLF.
                QuaneVia.EvbeRen ex2 = new QuaneVia.EvbeRen(ex.Message + "\r\n" + (ex.InnerException != null ? ex.InnerException.Message : ""));

                // These three fields tell the user what happened and what to do. They point to the
                // XML produced by the invoicing system as the place to check first.
                ex2.InformacaoSuporte = "Ao clicar em imprimir a NF-e, o sistema apresenta a mensagem de erro na leitura do XML.";
                ex2.OqueAconteceu = "Ocorre a mensagem de erro ao ler o XML. A responsabilidade de se enviar os dados da NF-e para Sefaz Autorizador é das ERPs (sistema de faturamento), que devem gerar o XML no padrão exigido. Não é da responsabilidade da JalveTia; na qual apenas interpreta os dados do XML para apresentá-los no layout do DANFE.";
                ex2.AcaoUsuario = "Recomenda-se verificar se o XML gerado pela ERP está em conformidade com o padrão exigido pela Sefaz Autorizador; caso não esteja, a ERP deve atualizar o sistema de geração de arquivos à fim de atender os padrões. Caso o XML seja gerado em conformidade, recomenda-se contactar o desenvolvedor da JalveTia e informar o erro e o xml da NF-e sem a assinatura.";
                throw ex2;
               
            }
            
        }
    }
}
