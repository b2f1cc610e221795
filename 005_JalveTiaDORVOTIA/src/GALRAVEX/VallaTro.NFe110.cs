/*
 * Flattens a processed electronic invoice object (TNfeProc) into a dsDanfe DataSet so that a
 * report can print it. The single method walks the invoice tree in a fixed order: issuer and
 * invoice header, recipient, billing, installments, service tax totals, carrier, and then one row
 * per item. Values are copied as strings, numbers are reformatted through Conversao with a fixed
 * numeric pattern, and several free-text fields are built by concatenation. Optional branches are
 * mostly checked for null before use. Any exception raised along the way is caught and rethrown as
 * EvbeRen with fixed support texts.
 */
using System;
using System.Data;
using QuaneVia;
using Modelos;
using EnotaNFe.Modelos.MSEFAZ.PL_005a;

namespace JalveTia.DORVOTIA.GALRAVEX
{
    public partial class VallaTro
    {
        /// <summary>
        /// Builds and returns a new dsDanfe that belongs to the caller, and no state is kept
        /// between calls. Emitente, Destinatario, Fatura, Duplicatas, ISSQNTot and Transportador
        /// each get exactly one row, even when their source branch is absent. Produtos gets one row
        /// per det entry. NFeProc and its NFe, infNFe, emit, ide, dest, enderDest, total.ICMSTot
        /// and det are read without null checks, so a gap in any of them throws and leaves through
        /// the catch as EvbeRen. cliente may be null, and logotipo is stored as given.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, byte[] logotipo, TClienteWebR cliente)
        {
            // These locals are reused across sections. str first holds a CPF/CNPJ, then the padded
            // invoice number, then the recipient address, then the carrier document, and finally
            // the running product description. str11 and str12 act as scratch copies.
            string str;
            DataRow dataRow;
            dsDanfe DS;
            string str2;
            int num;
            string str3;
            string str4;
            int num2;
            string str5;
            string str6;
            string str7;
            string str8;
            string str9;
            string str10;
            string str11;
            string str12;
            string str13;
            int num3;
            try
            {
                // The table names used below must exist in the dsDanfe schema. With an unknown
                // name, Tables[...] returns null and the following NewRow call throws.
                DS = new dsDanfe();
                // Besides issuer data, the Emitente row carries the invoice identification, access
                // keys, tax totals, logo and the free-text block.
                dataRow = DS.Tables["Emitente"].NewRow();
                str = NFeProc.NFe.infNFe.emit.Item;
                // A document shorter than 14 characters after trimming is formatted as CPF, and
                // any longer one as CNPJ. For example, an 11-digit value goes to StringToCPF and a
                // 14-digit value to StringToCNPJ. The recipient and carrier use the same rule.
                dataRow["emit_cnpj"] = ((str.Trim().Length < 14) ? Conversao.StringToCPF(str) : Conversao.StringToCNPJ(str));
                dataRow["emit_IE"] = NFeProc.NFe.infNFe.emit.IE;
                dataRow["emit_IEST"] = NFeProc.NFe.infNFe.emit.IEST;
                dataRow["emit_xNome"] = NFeProc.NFe.infNFe.emit.xNome;
                dataRow["emit_xComp"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                dataRow["emit_xNro"] = ((NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "")
                    ? ("NĀº " + NFeProc.NFe.infNFe.emit.enderEmit.nro)
                    : "");
                dataRow["emit_xCpl"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                dataRow["emit_xBairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                dataRow["emit_xMun"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                dataRow["emit_UF"] = Conversao.EnumToString(
                    NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.UF);
                // CEP and phone are blanked when null or whitespace, so the converters receive
                // only non-empty text. A non-empty phone also gets a fixed prefix.
                dataRow["emit_Cep"] = ((NFeProc.NFe.infNFe.emit.enderEmit.CEP != null)
                    ? ((NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "")
                        ? Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP)
                        : "")
                    : "");
                dataRow["emit_fone"] = ((NFeProc.NFe.infNFe.emit.enderEmit.fone != null)
                    ? ((NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "")
                        ? "F: " + Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone)
                        : "")
                    : "");
                // A fixed text is printed when a client is given and any of three application keys
                // in its ListaAplicacoes yields a non-null entry. Otherwise the column is empty.
                dataRow["emit_SN"] = (((cliente != null)
                    && ((cliente.ListaAplicacoes["IMPRIMESIMPLESNACIONAL"] != null)
                        || ((cliente.ListaAplicacoes["IMPRIMESN"] != null)
                            || (cliente.ListaAplicacoes["INICIALSN"] != null))))
                    ? "Jardim Exemplo"
                    : "");
                // Opcao is set to 1 in the row of each table this method fills.
                dataRow["Opcao"] = 1;
                // The number is left-padded to nine digits and split into three groups of three.
                // For example, nNF "12345" becomes "000012345" and then "000.012.345". A number
                // longer than nine characters shows only its first nine in the output.
                str = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                dataRow["ide_NNF"] = (str.Substring(0, 3) + "." + str.Substring(3, 3) + "." + str.Substring(6, 3));
                // A serie of "1" becomes "001", and longer series are left unchanged.
                dataRow["ide_serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                dataRow["ide_tpAmb"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.tipoAmbiente);
                dataRow["ide_tpEmis"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.tipoAmbiente);
                dataRow["ide_tpNF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.tipoAmbiente);
                // Without a protocol block the field is empty. With one, it holds the protocol
                // number and the receipt timestamp joined by a space.
                dataRow["ide_protocolo"] = ((NFeProc.protNFe == null)
                    ? ""
                    : (NFeProc.protNFe.infProt.nProt + " " + NFeProc.protNFe.infProt.dhRecbto));
                // Dots are inserted at positions 4, 9, 14 and so on up to 39, eight in all. Each
                // insert shifts later text right by one, so the step of 5 puts a dot after every
                // four original characters: "12345678..." starts as "1234.5678.". The key needs at
                // least 32 characters, or the last Insert throws ArgumentOutOfRangeException.
                str2 = GerarChaveNG(NFeProc.NFe);
                for (num = 4; num < 42; num += 5)
                {
                    str2 = str2.Insert(num, ".");
                }
                dataRow["ide_chave"] = str2;
                dataRow["ide_NatOp"] = NFeProc.NFe.infNFe.ide.natOp;
                dataRow["ide_dEmi"] = Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dEmi);
                // dSaiEnt is printed only when its Specified flag is set. Otherwise the column is
                // empty.
                dataRow["ide_dHSaida"] = ((NFeProc.NFe.infNFe.ide.dSaiEntSpecified)
                    ? Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dSaiEnt)
                    : "");
                // Scans the observation entries for one whose field name, lowercased and trimmed,
                // equals a fixed label. When several entries match, the last one wins. With no
                // infAdic or no obsCont, the text stays empty.
                str3 = "";
                if (NFeProc.NFe.infNFe.infAdic != null)
                {
                    if (NFeProc.NFe.infNFe.infAdic.obsCont != null)
                    {
                        foreach (TNFeInfNFeInfAdicObsCont current in NFeProc.NFe.infNFe.infAdic.obsCont)
                        {
                            if (current.xCampo.ToLower().Trim() == "informaçÃµes complementares")
                            {
                                str3 = current.xTexto;
                            }
                        }
                    }
                }
                dataRow["INFCOMPLEMENTARES"] = str3;
                // Removes every "NFe" occurrence from the Id and dots the rest the same way as
                // ide_chave, with ten inserts at positions 4 through 49. The remaining string
                // needs at least 40 characters before the loop, or the final Insert throws.
                str4 = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                for (num2 = 4; num2 < 50; num2 += 5)
                {
                    str4 = str4.Insert(num2, ".");
                }
                dataRow["ide_chave1"] = str4;
                // The pattern "###00.00##" prints at least two integer digits and two to four
                // decimals, using the current culture's separator. For example, 5 prints as
                // "05.00", 1234.5 as "1234.50" and 0.12345 as "00.1235". Most money values below
                // use the same pattern.
                dataRow["ICMSTot_vBC"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                dataRow["ICMSTot_vICMS"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                dataRow["ICMSTot_vBCST"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                dataRow["ICMSTot_vST"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                dataRow["ICMSTot_vProd"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                dataRow["ICMSTot_vFrete"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                dataRow["ICMSTot_vSeg"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                dataRow["ICMSTot_vDesc"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                dataRow["ICMSTot_vOutro"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                dataRow["ICMSTot_vIPI"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                dataRow["ICMSTot_vNF"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                dataRow["Logotipo"] = logotipo;
                // Builds the free-text block in order: infCpl, then the delivery place, the pickup
                // place and the fiscal notes, each added only when its branch exists. No separator
                // is placed between infCpl and the delivery text. A null infCpl does no harm,
                // because C# concatenation treats null as empty, so str5 is a string by the end.
                str5 = ((NFeProc.NFe.infNFe.infAdic) != null) ? NFeProc.NFe.infNFe.infAdic.infCpl : "";
                // Address parts are joined with single spaces, so a missing part leaves a double
                // space. The state goes through the same UF conversion as the issuer's state.
                str5 += ((NFeProc.NFe.infNFe.entrega == null)
                    ? ""
                    : ("LOCAL DA ENTREGA : " + NFeProc.NFe.infNFe.entrega.xLgr + " "
                        + NFeProc.NFe.infNFe.entrega.nro + " "
                        + NFeProc.NFe.infNFe.entrega.xCpl + " BAIRRO : "
                        + NFeProc.NFe.infNFe.entrega.xBairro + " "
                        + NFeProc.NFe.infNFe.entrega.xMun + " "
                        + Conversao.EnumToString(
                            NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.UF)));
                str5 += ((NFeProc.NFe.infNFe.retirada == null)
                    ? ""
                    : ("LOCAL DA RETIRADA : " + NFeProc.NFe.infNFe.retirada.xLgr + " "
                        + NFeProc.NFe.infNFe.retirada.nro + " "
                        + NFeProc.NFe.infNFe.retirada.xCpl + " BAIRRO : "
                        + NFeProc.NFe.infNFe.retirada.xBairro + " "
                        + NFeProc.NFe.infNFe.retirada.xMun + " "
                        + Conversao.EnumToString(
                            NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.UF)));
                // The fiscal notes are meant to start on a new line, but the replacement that
                // follows turns that break into a space followed by a line feed.
                str5 += ((NFeProc.NFe.infNFe.infAdic != null)
                    ? ((NFeProc.NFe.infNFe.infAdic.infAdFisco != null)
                        ? ("\r\nInformaÃ§Ãµes Adicionais de Interesse do Fisco: " + NFeProc.NFe.infNFe.infAdic.infAdFisco)
                        : "")
                    : "");
                // Replacing each carriage return with a space turns every "\r\n" into " \n", so
                // line breaks survive as bare line feeds.
                dataRow["INFCOMPLEMENTARES"] = (str5).Replace("\r", " ");
                // NewRow alone does not attach a row to its table, so each row is added only after
                // its columns are set.
                DS.Tables["Emitente"].Rows.Add(dataRow);
                // Recipient data goes into the Destinatario table under the same emit_* column
                // names that the issuer uses.
                dataRow = DS.Tables["Destinatario"].NewRow();
                dataRow["Opcao"] = 1;
                str = NFeProc.NFe.infNFe.dest.Item;
                dataRow["emit_cnpj"] = ((str.Trim().Length < 14) ? Conversao.StringToCPF(str) : Conversao.StringToCNPJ(str));
                dataRow["emit_xNome"] = NFeProc.NFe.infNFe.dest.xNome;
                // The address line joins street, number and complement, skipping null or blank
                // parts. For example, "Rua A", "10" and a null complement give "Rua A 10".
                str = ((NFeProc.NFe.infNFe.dest.enderDest.xLgr != null) ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "");
                str += ((NFeProc.NFe.infNFe.dest.enderDest.nro != null)
                    ? ((NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "")
                        ? (" " + NFeProc.NFe.infNFe.dest.enderDest.nro) : "")
                    : "");
                str += ((NFeProc.NFe.infNFe.dest.enderDest.xCpl != null)
                    ? ((NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "")
                        ? (" " + NFeProc.NFe.infNFe.dest.enderDest.xCpl) : "")
                    : "");
                dataRow["emit_xComp"] = str;
                dataRow["emit_xBairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                dataRow["emit_xMun"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                dataRow["emit_UF"] = Conversao.EnumToString(
                    NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.UF);
                dataRow["emit_Cep"] = Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                dataRow["emit_fone"] = Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                dataRow["emit_IE"] = NFeProc.NFe.infNFe.dest.IE;
                DS.Tables["Destinatario"].Rows.Add(dataRow);
                dataRow = DS.Tables["Fatura"].NewRow();
                dataRow["Opcao"] = 1;
                // Payment indicators 0, 1 and 2 map to three fixed labels. Any other value leaves
                // fatura_indPag unset.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0:
                        dataRow["fatura_indPag"] = "Ã€ VISTA";
                        break;
                    case TNFeInfNFeIdeIndPag.Item1:
                        dataRow["fatura_indPag"] = "Ã€ PRAZO";
                        break;
                    case TNFeInfNFeIdeIndPag.Item2:
                        dataRow["fatura_indPag"] = "OUTROS";
                        break;
                }
                // Billing values are filled only when both cobr and fat exist. Otherwise the
                // Fatura row carries just Opcao.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        dataRow["fatura_nFat"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        dataRow["fatura_vOrig"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        dataRow["ICMSTot_vDesc"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        dataRow["fatura_vLiq"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }
                DS.Tables["Fatura"].Rows.Add(dataRow);
                // Installment texts are collected as space-separated strings. num3 numbers the
                // installments from 1, and only the first 20 are printed.
                dataRow = DS.Tables["Duplicatas"].NewRow();
                str6 = "";
                str7 = "";
                string str14 = "";
                string str15 = "";
                string str16 = "";
                string str17 = "";
                string str18 = "";
                string str19 = "";
                num3 = 1;
                dataRow["Opcao"] = 1;
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // The print layout decides the shape of the output. One layout splits
                        // installments into two column sets, another builds a single running line,
                        // and any other layout value leaves the row with only Opcao.
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case TNFeInfNFeIdeTpImp.Item1:
                                // Odd positions go to the first string set and even positions to
                                // the second. With three installments, str6 becomes "1/3 3/3 " and
                                // str17 becomes "2/3 ". num3 advances only inside the 20-item
                                // limit, so later installments are skipped rather than counted.
                                foreach (TNFeInfNFeCobrDup dup2 in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (num3 <= 20)
                                    {
                                        if ((num3 % 2) != 0)
                                        {
                                            object[] objArray1 = { str6, num3++, "/", NFeProc.NFe.infNFe.cobr.dup.Length, " " };
                                            str6 = string.Concat(objArray1);
                                            str7 += (dup2.nDup + " ");
                                            // When the Specified flag is not set, a due date still
                                            // contributes an empty entry followed by a space. This
                                            // keeps the parallel strings aligned by position.
                                            str14 += ((dup2.dVencSpecified ? Conversao.DateTimeToString(dup2.dVenc) : "") + " ");
                                            str15 += (string.Format("{0:###00.00##}", Conversao.StringToDouble(dup2.vDup)) + " ");
                                        }
                                        else
                                        {
                                            object[] objArray2 = { str17, num3++, "/", NFeProc.NFe.infNFe.cobr.dup.Length, " " };
                                            str17 = string.Concat(objArray2);
                                            str16 += (dup2.nDup + " ");
                                            str18 += ((dup2.dVencSpecified ? Conversao.DateTimeToString(dup2.dVenc) : "") + " ");
                                            str19 += (string.Format("{0:###00.00##}", Conversao.StringToDouble(dup2.vDup)) + " ");
                                        }
                                    }
                                }
                                dataRow["duplicatas"] = str6;
                                dataRow["duplicatas_nDup"] = str7;
                                dataRow["duplicatas_vExtenso"] = str14;
                                dataRow["duplicatas_dVenc"] = str15;
                                dataRow["duplicatas1"] = str17;
                                dataRow["duplicatas_nDup1"] = str16;
                                dataRow["duplicatas_vExtenso1"] = str18;
                                dataRow["duplicatas_dVenc1"] = str19;
                                break;
                            case TNFeInfNFeIdeTpImp.Item2:
                                {
                                    // Builds one line in which each entry holds "[", its position
                                    // over the total, the installment number, the optional due
                                    // date and the amount. Entries after the first are separated
                                    // by a space. Two installments give "[1/2 nDup: ... vDup:
                                    // 100.00 [2/2 nDup: ...".
                                    foreach (TNFeInfNFeCobrDup dup2 in NFeProc.NFe.infNFe.cobr.dup)
                                    {
                                        if (num3 <= 20)
                                        {
                                            if (str6.Trim() != "")
                                            {
                                                str6 += " ";
                                            }
                                            object[] objArray3 = { str6, "[", num3++, "/", NFeProc.NFe.infNFe.cobr.dup.Length, " nDup: ", dup2.nDup, " ", dup2.dVencSpecified ? (" dVenc: " + Conversao.DateTimeToString(dup2.dVenc)) : "", " vDup: ", string.Format("{0:###00.00##}", Conversao.StringToDouble(dup2.vDup)) };
                                            str6 = string.Concat(objArray3);
                                        }
                                    }
                                    dataRow["duplicatas"] = str6;
                                    break;
                                }
                        }
                    }
                }
                DS.Tables["Duplicatas"].Rows.Add(dataRow);
                // The ISSQNTot row is always added. The service values and the issuer's municipal
                // registration are filled only when ISSQNtot exists.
                dataRow = DS.Tables["ISSQNTot"].NewRow();
                dataRow["Opcao"] = 1;
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    dataRow["ISSQNTot_IM"] = NFeProc.NFe.infNFe.emit.IM;
                    dataRow["ISSQNTot_vServ"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    dataRow["ICMSTot_vBC"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    dataRow["ISSQNTot_vISS"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }
                DS.Tables["ISSQNTot"].Rows.Add(dataRow);
                // The carrier row is added even when transp is absent. Inside it, the carrier,
                // vehicle and volume parts are each filled only when present.
                dataRow = DS.Tables["Transportador"].NewRow();
                dataRow["Opcao"] = 1;
                if (NFeProc.NFe.infNFe.transp != null)
                {
                    str8 = "";
                    // Freight modes 0 and 1 get a label, and any other mode prints an empty
                    // string.
                    switch (NFeProc.NFe.infNFe.transp.modFrete)
                    {
                        case TNFeInfNFeTranspModFrete.Item0:
                            str8 = "Emitente";
                            break;
                        case TNFeInfNFeTranspModFrete.Item1:
                            str8 = "DestinatÃ¡rio";
                            break;
                    }
                    dataRow["transp_modFrete"] = str8;
                    if (NFeProc.NFe.infNFe.transp.transporta != null)
                    {
                        dataRow["emit_xNome"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                        // The carrier document is formatted only when present, using the same
                        // 14-character rule as the issuer.
                        if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                        {
                            str = NFeProc.NFe.infNFe.transp.transporta.Item;
                            dataRow["emit_cnpj"] = ((str.Trim().Length < 14) ? Conversao.StringToCPF(str) : Conversao.StringToCNPJ(str));
                        }
                        dataRow["transp_transporta_xEnder"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                        dataRow["emit_xMun"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                        // The carrier's state is set only when UFSpecified is true. Otherwise the
                        // column keeps its default.
                        if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                        {
                            dataRow["emit_UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.UF);
                        }
                        dataRow["emit_IE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                    }
                    if (NFeProc.NFe.infNFe.transp.veicTransp != null)
                    {
                        dataRow["transp_veicTransp_placa"] = NFeProc.NFe.infNFe.transp.veicTransp.placa;
                        dataRow["transp_veicTransp_RNTC"] = NFeProc.NFe.infNFe.transp.veicTransp.RNTC;
                        dataRow["transp_veicTransp_UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.veicTransp.UF, Conversao.dropDownListTipoDado.UF);
                    }
                    // Only the first volume entry is printed, and an empty vol array makes vol[0]
                    // throw into the catch. Weights use "###00.000#", so 2.5 prints as "02.500".
                    if (NFeProc.NFe.infNFe.transp.vol != null)
                    {
                        dataRow["transp_vol_qVol"] = NFeProc.NFe.infNFe.transp.vol[0].qVol;
                        dataRow["transp_vol_esp"] = NFeProc.NFe.infNFe.transp.vol[0].esp;
                        dataRow["transp_vol_marca"] = NFeProc.NFe.infNFe.transp.vol[0].marca;
                        dataRow["transp_vol_nVol"] = NFeProc.NFe.infNFe.transp.vol[0].nVol;
                        dataRow["transp_vol_pesoB"] = string.Format("{0:###00.000#}", Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoB));
                        dataRow["transp_vol_pesoL"] = string.Format("{0:###00.000#}", Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoL));
                    }
                }
                DS.Tables["Transportador"].Rows.Add(dataRow);
                // Creates one Produtos row per item. str starts as the product name and collects
                // the ST, unit, additional-info, medicine and vehicle details before it is written
                // to descricao.
                foreach (TNFeInfNFeDet det in NFeProc.NFe.infNFe.det)
                {
                    dataRow = DS.Tables["Produtos"].NewRow();
                    dataRow["Opcao"] = 1;
                    dataRow["codigo"] = det.prod.cProd;
                    str = det.prod.xProd;
                    dataRow["NCM"] = det.prod.NCM;
                    dataRow["CFOP"] = det.prod.CFOP;
                    dataRow["uCom"] = det.prod.uCom;
                    dataRow["qCom"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(det.prod.qCom));
                    dataRow["vUnCom"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(det.prod.vUnCom));
                    dataRow["ICMSTot_vProd"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(det.prod.vProd));
                    // vDesc is stored as its raw string, not through the numeric pattern that its
                    // neighbours use.
                    dataRow["ICMSTot_vDesc"] = det.prod.vDesc;
                    // str9 and str10 are reset for each item. They receive the ST base and ST
                    // value when the item's ICMS variant carries them, and together they decide
                    // whether the description gets an ST suffix.
                    str9 = "";
                    str10 = "";
                    if (det.imposto.ICMS != null)
                    {
                        if (det.imposto.ICMS.Item != null)
                        {
                            // The ICMS variant is matched by exact runtime type, so a derived type
                            // matches no branch. Each branch writes origin plus CST into
                            // ICMS_CSTB. Variants 00, 20 and 51 add base, rate and value; 10, 70
                            // and 90 add those plus the ST fields; 30 and 60 add only the ST
                            // fields; 40 adds nothing more. An unmatched type leaves the tax
                            // columns empty.
                            if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                            {
                                str11 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.tipoAmbiente);
                                dataRow["ICMS_CSTB"] = str11 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.tipoAmbiente);
                                dataRow["ICMSTot_vBC"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).vBC));
                                dataRow["ICMS_pICMS"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).pICMS));
                                dataRow["ICMSTot_vICMS"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).vICMS));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                            {
                                str12 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.tipoAmbiente);
                                dataRow["ICMS_CSTB"] = str12 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.tipoAmbiente);
                                dataRow["ICMSTot_vBC"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vBC));
                                dataRow["ICMS_pICMS"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).pICMS));
                                dataRow["ICMSTot_vICMS"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vICMS));
                                // This assignment stores the formatted value in the row and also
                                // keeps it in str10 for the description suffix. The next line does
                                // the same with str9.
                                dataRow["ICMSST_vICMSST"] = (str10 = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vICMSST)));
                                dataRow["ICMSTot_vBCST"] = (str9 = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vBCST)));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                            {
                                str13 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.tipoAmbiente);
                                dataRow["ICMS_CSTB"] = str13 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.tipoAmbiente);
                                dataRow["ICMSTot_vBC"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).vBC));
                                dataRow["ICMS_pICMS"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).pICMS));
                                dataRow["ICMSTot_vICMS"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).vICMS));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                            {
                                str12 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.tipoAmbiente);
                                dataRow["ICMS_CSTB"] = str12 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.tipoAmbiente);
                                dataRow["ICMSST_vICMSST"] = (str10 = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).vICMSST)));
                                dataRow["ICMSTot_vBCST"] = (str9 = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).vBCST)));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                            {
                                str12 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.tipoAmbiente);
                                dataRow["ICMS_CSTB"] = str12 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.tipoAmbiente);
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                            {
                                str12 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.tipoAmbiente);
                                dataRow["ICMS_CSTB"] = str12 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.tipoAmbiente);
                                dataRow["ICMSTot_vBC"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).vBC));
                                dataRow["ICMS_pICMS"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).pICMS));
                                dataRow["ICMSTot_vICMS"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).vICMS));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                            {
                                str12 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.tipoAmbiente);
                                dataRow["ICMS_CSTB"] = str12 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.tipoAmbiente);
                                dataRow["ICMSST_vICMSST"] = (str10 = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).vICMSST)));
                                dataRow["ICMSTot_vBCST"] = (str9 = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).vBCST)));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                            {
                                str12 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.tipoAmbiente);
                                dataRow["ICMS_CSTB"] = str12 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.tipoAmbiente);
                                dataRow["ICMSTot_vBC"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vBC));
                                dataRow["ICMS_pICMS"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).pICMS));
                                dataRow["ICMSTot_vICMS"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vICMS));
                                dataRow["ICMSST_vICMSST"] = (str10 = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vICMSST)));
                                dataRow["ICMSTot_vBCST"] = (str9 = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vBCST)));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                            {
                                str12 = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.tipoAmbiente);
                                dataRow["ICMS_CSTB"] = str12 + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.tipoAmbiente);
                                dataRow["ICMSTot_vBC"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vBC));
                                dataRow["ICMS_pICMS"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).pICMS));
                                dataRow["ICMSTot_vICMS"] = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vICMS));
                                dataRow["ICMSST_vICMSST"] = (str10 = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vICMSST)));
                                dataRow["ICMSTot_vBCST"] = (str9 = string.Format("{0:###00.00##}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vBCST)));
                            }
                        }
                    }
                    // IPI is read only for the taxed IPI variant. Its value is formatted like the
                    // other money fields.
                    if ((det.imposto.IPI != null)
                        && (det.imposto.IPI.Item != null)
                        && (det.imposto.IPI.Item.GetType() == typeof(TNFeInfNFeDetImpostoIPIIPITrib)))
                    {
                        dataRow["ICMSTot_vIPI"] = string.Format("{0:###00.00##}",
                            Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).vIPI));
                        if (((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).ItemsElementName != null)
                        {
                            // When ItemsElementName is present and its first entry is vBC,
                            // Items[1] is written to IPI_pIPI. An Items array shorter than two
                            // entries would throw.
                            if (((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).ItemsElementName[0] == ItemsChoiceType.vBC)
                            {
                                dataRow["IPI_pIPI"] = string.Format("{0:###00.00##}",
                                    Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).Items[1]));
                            }
                        }
                    }
                    // The ST suffix is appended only when both ST strings were set and neither
                    // equals "0.00".
                    if (str9 != "")
                    {
                        if (str10 != "")
                        {
                            if ((str9 != "0.00") && (str10 != "0.00"))
                            {
                                str11 = str;
                                str = str11 + " BASE CALC. ST R$ " + str9 + " VLR ST R$ " + str10;
                            }
                        }
                    }
                    // The two unit prices are compared as strings, so "10.00" and "10.0000" count
                    // as different and add the taxable unit price and unit.
                    if (det.prod.vUnCom != det.prod.vUnTrib)
                    {
                        str11 = str;
                        str = str11
                            + "  VLR UNIT TRIB "
                            + string.Format("{0:###00.00##}", Conversao.StringToDouble(det.prod.vUnTrib))
                            + " " + det.prod.uTrib;
                    }
                    // Additional product info starts on a new line, with its own carriage returns
                    // turned into spaces.
                    if (det.infAdProd != null)
                    {
                        if (det.infAdProd.Trim() != "")
                        {
                            str += "\r\nInformaÃ§Ãµes Adicionais do Produto: " + det.infAdProd.Replace("\r", " ");
                        }
                    }
                    // Medicine batches are detected from the type of Items[0] alone. Every entry
                    // is then cast to the medicine type, so a mixed array throws
                    // InvalidCastException, and an empty array throws on Items[0]. str18 and str19
                    // are reused here as accumulators, since their installment values were already
                    // written to the Duplicatas row.
                    if (det.prod.Items != null)
                    {
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            str18 = "";
                            str19 = "";
                            // Each batch adds its price to PrecoMaximo, its lot number to LoteID,
                            // and one description line holding lot, quantity, manufacturing date,
                            // expiry date and price.
                            foreach (TNFeInfNFeDetProdMed current1 in det.prod.Items)
                            {
                                str18 += (string.Format("{0:###00.00##}", Conversao.StringToDouble(current1.vPMC)) + " ");
                                str19 += (current1.nLote + " ");
                                str11 = str;
                                str = str11
                                     + "\r\nSEQ: "
                                     + current1.nLote
                                     + " QNTD: "
                                     + string.Format("{0:###00.000#}", Conversao.StringToDouble(current1.qLote))
                                     + " FAB: "
                                     + Conversao.DateTimeToString(current1.dFab)
                                     + " VCT: "
                                     + Conversao.DateTimeToString(current1.dVal)
                                     + " PR MAX CNSM: "
                                     + string.Format("{0:###00.00##}", Conversao.StringToDouble(current1.vPMC));
                            }
                            dataRow["PrecoMaximo"] = str18;
                            dataRow["LoteID"] = str19;
                        }
                    }
                    if ((det.prod.Items) != null)
                    {
                        // Only the first entry of Items is read as the vehicle, and an empty array
                        // throws here as well.
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            var veic = (TNFeInfNFeDetProdVeicProd)det.prod.Items[0];
                            var str20 = "";
                            var str21 = "";
                            // The condition and operation type are mapped to labels. An unmapped
                            // value leaves its label empty in the description.
                            switch (veic.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.acabado:
                                    str20 = "ACABADO";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.inacabado:
                                    str20 = "INACABADO";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.semimontado:
                                    str20 = "SEMI-MONTADO";
                                    break;
                            }
                            switch (veic.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                    str21 = "CONCESSIONÃRIA";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                    str21 = "FRETE POR CONTA REMETENTE";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                    str21 = "POR CONTA DESTINATÃRIO";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                    str21 = "OUTROS";
                                    break;
                            }
                            // The vehicle fields are appended in this fixed order, some on new
                            // lines and some inline. Each value is concatenated in its default
                            // string form, without Conversao formatting.
                            str11 = str;
                            str = str11
                                    + "\r\nTIPO VEÃCULO: "
                                    + veic.tpVeic
                                    + " MODELO: "
                                    + veic.cMod;
                            str11 = str;
                            str = str11
                                    + "\r\nANO FAB: "
                                    + veic.anoFab
                                    + " ANO MOD: "
                                    + veic.anoMod;
                            str11 = str;
                            str = str11
                                    + "\r\nCHASSI: "
                                    + veic.chassi
                                    + " MOTOR: "
                                    + veic.nMotor;
                            str11 = str;
                            str = str11
                                    + "\r\nSERIE SECA/SERIE MAQ: "
                                    + veic.nSerie
                                    + " KG/MK: "
                                    + veic.CMKG;
                            str11 = str;
                            str = str11
                                    + "\r\nCV/HP: "
                                    + veic.pot
                                    + " CMÂ³: "
                                    + veic.CM3;
                            str11 = str;
                            str = str11
                                    + " PESO LIQ: "
                                    + veic.pesoL
                                    + " PESO BRT: "
                                    + veic.pesoB;
                            str11 = str;
                            str = str11
                                    + "\r\nCOMBUSTIVEL: "
                                    + veic.tpComb
                                    + " DISTANCIA: "
                                    + veic.dist;
                            str11 = str;
                            str = str11
                                    + " COR: "
                                    + veic.cCor
                                    + " - "
                                    + veic.xCor;
                            str11 = str;
                            str = str11
                                    + "\r\nCONDIÃ‡ÃƒO: "
                                    + str20
                                    + " VIN: "
                                    + veic.VIN;
                            str11 = str;
                            str = str11
                                    + " TIPO VEÃCULO: "
                                    + veic.tpVeic
                                    + " ESP VEÃCULO: "
                                    + veic.espVeic;
                            str11 = str;
                            str = str11
                                    + " CONDIÃ‡ÃƒO DE FORMA DE ATENDIMENTO: "
                                    + str21
                                    + "RENAVAN: "
                                    + veic.RENAVAM;
                        }
                    }
                    // The description is written only after every suffix has been appended.
                    dataRow["descricao"] = str;
                    DS.Tables["Produtos"].Rows.Add(dataRow);
                }
                // The DataSet is returned only after every section has been filled without an
                // exception.
                return DS;
            }
            catch (Exception exception1)
            {
                // Any failure is rethrown as EvbeRen. Its message joins the outer and inner
                // messages with a dot, and with no inner exception the message simply ends in a
                // dot.
                var exception = exception1;
                var exception2 = new EvbeRen(exception.Message + "." + ((exception.InnerException != null) ? exception.InnerException.Message : ""))
                {
                    // The three support fields carry fixed texts, not data taken from the failing
                    // invoice.
                    InformacaoSuporte = "NULL",
                    OqueAconteceu = "Erro engine GeraDanfeDataSet",
                    AcaoUsuario = "Verifique o erro acontecido e entre em contato com o administrador do sistema para corrigir este erro"
                };
                throw exception2;
            }
        }
    }
}
