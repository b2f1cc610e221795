/*
 * Builds a dsDanfe data set for printing a DANFE from a TNfeProc, a logo and an optional client
 * record, turning every value into the display string the report shows. The header, recipient,
 * invoice, installment, services and carrier tables each get one row, and the ITENS table gets one
 * row per det entry. The scratch string cpCnpj is reused in turn for the document number, the
 * invoice number, the recipient address and each item's description. Optional XML parts are
 * guarded by null checks or by their Specified flags. Any exception is caught and rethrown as
 * EvbeRen.
 */
using System;

using EnotaNFe.Modelos.MSEFAZ.PL_005a;
using System.Data;
using QuaneVia;

namespace JalveTia.DORVOTIA.GARNERIO
{
    public partial class VallaTro
    {
        /// <summary>
        /// Busca os dados da nota para impressão do danfe
        /// </summary>
        public static dsDanfe geraDanfeDataSet(EnotaNFe.Modelos.MSEFAZ.PL_005a.TNfeProc NFeProc, byte[] logotipo, Modelos.TClienteWebR cliente)
        {            
            // Everything runs inside this try, so any exception, including one from a Substring or
            // Insert on text that is too short, reaches the catch below.
            try
            {
                // This scratch string is reused: first for CPF/CNPJ digits, then the padded nNF,
                // the recipient address and, inside the item loop, each item's description. Its
                // value is overwritten each time, so moving code between sections can pick up
                // stale text.
                string cpCnpj;
                // Tables are looked up by name on the typed data set. Every row written here sets
                // NumItens to 1, and each table gets one row except ITENS, which gets one per
                // product.
                dsDanfe objDs = new dsDanfe();
                DataRow newRow;

                #region Tabela Cabecalho e Recibo

                newRow = objDs.Tables["Cabecalho_Recibo"].NewRow();                

                cpCnpj = NFeProc.NFe.infNFe.emit.Item;
                // The length check uses the trimmed value, but the untrimmed value is formatted.
                // Fewer than 14 characters counts as a CPF, so "12345678901" is formatted as a CPF
                // and a 14-digit value as a CNPJ.
                newRow["cCNPJ"] = cpCnpj.Trim().Length < 14 ? Conversao.StringToCPF(cpCnpj) : Conversao.StringToCNPJ(cpCnpj);

                newRow["cIE"] = NFeProc.NFe.infNFe.emit.IE;
                newRow["cIEST"] = (NFeProc.NFe.infNFe.emit.IEST);
                newRow["xNome"] = NFeProc.NFe.infNFe.emit.xNome;
                newRow["xEnder"] = (NFeProc.NFe.infNFe.emit.enderEmit.xLgr);
                // A blank or whitespace-only number leaves the column empty. Otherwise it is
                // prefixed, so "120" becomes "Nº 120".
                newRow["xNro"] = NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() == "" ? "" : "Nº "+NFeProc.NFe.infNFe.emit.enderEmit.nro;
                newRow["xCpl"] = (NFeProc.NFe.infNFe.emit.enderEmit.xCpl);
                newRow["xBairro"] = (NFeProc.NFe.infNFe.emit.enderEmit.xBairro);
                newRow["xMun"] = (NFeProc.NFe.infNFe.emit.enderEmit.xMun);
                newRow["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.sigla_2_caracteres);
                // CEP is optional: null or whitespace gives an empty string, and only a non-blank
                // value goes to the formatter.
                newRow["cCEP"] = NFeProc.NFe.infNFe.emit.enderEmit.CEP == null ? "" : NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() == "" ? "" : Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP);
                // The phone number follows the same null and blank guard as the CEP. When present,
                // it gets a "Fone: " prefix ahead of the formatted number.
                newRow["Telefone"] = NFeProc.NFe.infNFe.emit.enderEmit.fone == null ? "" : NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() == "" ? "" : "Fone: " + Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone);
                // With no client, the flag is "0". With a client, it is "0" only when none of the
                // three ListaAplicacoes entries is present; if any of them exists, it is the empty
                // string.
                newRow["PreDanfe"] = (cliente == null ? "0" : cliente.ListaAplicacoes["DTSPED"] == null && cliente.ListaAplicacoes["DTeSPED"] == null && cliente.ListaAplicacoes["DTeVSPED"] == null ? "0" : "");

                newRow["NumItens"] = 1;
                // The number is left-padded to nine digits and split into three groups of three,
                // so nNF "1234" becomes "000001234" and then "000.001.234". An nNF longer than
                // nine characters keeps only its first nine in the output.
                cpCnpj = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                newRow["nNF"] = cpCnpj.Substring(0, 3) + "." + cpCnpj.Substring(3, 3) + "." + cpCnpj.Substring(6, 3);
                newRow["Serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                // The three emission codes are written as their integer codes, not as labels;
                // tpEntSai is taken from tpNF.
                newRow["tpAmb"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.codigo_inteiro);
                newRow["tpEmis"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.codigo_inteiro);
                newRow["tpEntSai"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.codigo_inteiro);

                // Without a protocol block the receipt line is empty. With one, it reads protocol
                // number, " - ", then the receipt timestamp.
                newRow["RecibloPraCanhoto"] = NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " - " + NFeProc.protNFe.infProt.dhRecbto;

                #region Dados da NFe....
                string dadosNFe = GerarChave(NFeProc.NFe);

                // Spaces are inserted at 4, 9, 14, ..., 39. Each insert shifts the text by one, so
                // the first eight groups of four characters end up separated. The string must have
                // at least 32 characters, or the last Insert throws.
                for (int i = 4; i < 42; i += 5)
                    dadosNFe = dadosNFe.Insert(i, " ");

                newRow["DadosNFe"] = dadosNFe;
                #endregion

                #region Chave de Acesso....
                // Every "NFe" occurrence is removed from Id, which leaves the bare key digits.
                string chave = NFeProc.NFe.infNFe.Id.Replace("NFe", "");

                // Ten spaces are inserted at 4, 9, ..., 49, so a 44-character key prints as eleven
                // groups of four. The key must have at least 40 characters for the last insert.
                for (int i = 4; i < 50; i+=5)
                    chave = chave.Insert(i, " ");

                newRow["Numero"] = chave;
                #endregion
                
                newRow["Naturezaoperacao"] = (NFeProc.NFe.infNFe.ide.natOp);
                newRow["dEmissao"] = Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dEmi);
                // dSaiEnt is optional in the schema; its Specified flag decides whether a date is
                // printed or the field is left blank.
                newRow["dSaiEnt"] = NFeProc.NFe.infNFe.ide.dSaiEntSpecified ? Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dSaiEnt) : "";
                string obscont = "";
                // Scans the contributor observations for the one whose field name, lowercased and
                // trimmed, is "aut. saída - filial". If several match, the last one's text is
                // kept, because the loop does not stop at the first.
                if (NFeProc.NFe.infNFe.infAdic != null)
                    if (NFeProc.NFe.infNFe.infAdic.obsCont != null)
                        foreach (TNFeInfNFeInfAdicObsCont obs in NFeProc.NFe.infNFe.infAdic.obsCont)
                            if (obs.xCampo.ToLower().Trim() == "aut. saída - filial")
                                obscont = obs.xTexto;
                    
                newRow["obsCont"] = obscont;

                #region Totais
                // "{0:n}" formats with the current culture, using two decimals and group
                // separators. For example, "1234.5" parsed by StringToDouble prints as "1.234,50"
                // under a comma-decimal culture.
                newRow["ICMSvBCItem"] = String.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                newRow["valorICMS"] = String.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                newRow["ICMSvBCSTItem"] = String.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                newRow["vST"] = String.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                newRow["vProd"] = String.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                newRow["vFrete"] = String.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                newRow["vSeg"] = String.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                newRow["vDesc"] = String.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                newRow["vOutro"] = String.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                newRow["IPIvIPI"] = String.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                newRow["vNF"] = String.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                #endregion

                // The logo bytes are stored as they are in the header row for the report to
                // render.
                newRow["Logotipo"] = logotipo;

                #region Informacoes Adicionais
                // Builds the free-text block: the complement text first, then delivery and pickup
                // addresses, then the tax-authority note. Each added part starts with "\n", and
                // missing parts add nothing.
                string infAdicionais = NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl : "";
                infAdicionais += NFeProc.NFe.infNFe.entrega == null ? "" : "\nLocal de Entrega: " + NFeProc.NFe.infNFe.entrega.xLgr + ", " + NFeProc.NFe.infNFe.entrega.nro + ", " + NFeProc.NFe.infNFe.entrega.xCpl + " - Bairro: " + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.sigla_2_caracteres);
                infAdicionais += NFeProc.NFe.infNFe.retirada == null ? "" : "\nLocal de Retirada: " + NFeProc.NFe.infNFe.retirada.xLgr + ", " + NFeProc.NFe.infNFe.retirada.nro + ", " + NFeProc.NFe.infNFe.retirada.xCpl + " - Bairro: " + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.sigla_2_caracteres);
                infAdicionais += NFeProc.NFe.infNFe.infAdic == null ? "" : NFeProc.NFe.infNFe.infAdic.infAdFisco == null ? "" : "\nInf. Fisco: " + NFeProc.NFe.infNFe.infAdic.infAdFisco;
                // CRLF pairs are collapsed to "\n", so all line breaks in the block are uniform.
                newRow["InfAdicionais"] = infAdicionais.Replace("\r\n", "\n");
                #endregion

                objDs.Tables["Cabecalho_Recibo"].Rows.Add(newRow);
                #endregion

                #region Tabela Destinatario

                newRow = objDs.Tables["Destinatario"].NewRow();
                newRow["NumItens"] = 1;

                cpCnpj = NFeProc.NFe.infNFe.dest.Item;
                // Same CPF/CNPJ rule as the emitter, written the other way round: 14 or more
                // trimmed characters format as a CNPJ, fewer as a CPF.
                newRow["cCNPJ"] = cpCnpj.Trim().Length >= 14 ? Conversao.StringToCNPJ(cpCnpj) : Conversao.StringToCPF(cpCnpj);

                newRow["xNome"] = NFeProc.NFe.infNFe.dest.xNome;
                // The address joins the street, ", number" and " - complement", and skips null or
                // blank parts. For example, "Rua A", "10" and "Apto 2" give "Rua A, 10 - Apto 2".
                cpCnpj = NFeProc.NFe.infNFe.dest.enderDest.xLgr == null ? "" : NFeProc.NFe.infNFe.dest.enderDest.xLgr;
                cpCnpj += NFeProc.NFe.infNFe.dest.enderDest.nro == null ? "" : NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() == "" ? "" : ", " + NFeProc.NFe.infNFe.dest.enderDest.nro;
                cpCnpj += NFeProc.NFe.infNFe.dest.enderDest.xCpl == null ? "" : NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() == "" ? "" : " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl;
                newRow["xEnder"] = cpCnpj;
                newRow["xBairro"] = (NFeProc.NFe.infNFe.dest.enderDest.xBairro);
                newRow["xMun"] = (NFeProc.NFe.infNFe.dest.enderDest.xMun);
                newRow["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.sigla_2_caracteres);
                // Unlike the emitter fields, the recipient CEP and phone go to the formatters
                // without a null or blank check.
                newRow["cCEP"] = Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                newRow["Telefone"] = Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                newRow["cIE"] = (NFeProc.NFe.infNFe.dest.IE);
                
                objDs.Tables["Destinatario"].Rows.Add(newRow);
                #endregion

                #region Tabela Fatura e Duplicatas

                newRow = objDs.Tables["Fatura_Duplicatas"].NewRow();
                newRow["NumItens"] = 1;

                // Payment indicator 0, 1 and 2 map to the three labels. Any other value leaves
                // FormaPagamento unset in the row.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0:
                        newRow["FormaPagamento"] = "À Vista";
                        break;
                    case TNFeInfNFeIdeIndPag.Item1:
                        newRow["FormaPagamento"] = "A Prazo";
                        break;
                    case TNFeInfNFeIdeIndPag.Item2:
                        newRow["FormaPagamento"] = "Outros";
                        break;
                }

                // Invoice fields are filled only when both cobr and fat exist. Otherwise the row
                // carries only NumItens.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        newRow["numFat"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        newRow["vOrigFat"] = String.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        newRow["vDesc"] = String.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        newRow["vLiqFat"] = String.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }
                objDs.Tables["Fatura_Duplicatas"].Rows.Add(newRow);

                // The installments get a separate row. Its layout depends on the print orientation
                // in tpImp, and values other than portrait and landscape leave only NumItens set.
                newRow = objDs.Tables["Duplicatas"].NewRow();

                string dup = "";
                string dup1 = "";
                string dup2 = "";
                string dup3 = "";
                string dup4= "";
                string dup5 = "";
                string dup6 = "";
                string dup7 = "";

                // ct is the 1-based position of the next installment. It is shown over the total
                // count, as "2/5", and it is also the cap counter.
                int ct = 1;

                newRow["NumItens"] = 1;

                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case TNFeInfNFeIdeTpImp.Item1:
                                // Retrato
                                foreach (TNFeInfNFeCobrDup tiNd in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    // Only the first 20 installments are printed. ct stops
                                    // advancing at 21, so every later entry fails this test and is
                                    // skipped.
                                    if (ct <= 20)
                                    {
                                        // Portrait splits installments into two side-by-side
                                        // columns: odd positions fill dup..dup3 and even positions
                                        // fill dup4..dup7. With 3 installments, the left number
                                        // column is "1/3\n3/3\n" and the right is "2/3\n".
                                        if (ct % 2 != 0)
                                        {
                                            // ct++ uses the current position in the label and then
                                            // advances it. That advance is what moves the next
                                            // installment to the other column.
                                            dup += (ct++) + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            dup1 += tiNd.nDup + "\n";
                                            // Both branches end in "\n", so a missing due date
                                            // still adds an empty line and keeps the number, date
                                            // and value lines aligned row by row.
                                            dup2 += tiNd.dVencSpecified ? Conversao.DateTimeToString(tiNd.dVenc) + "\n" : "" + "\n";
                                            dup3 += String.Format("{0:n}", Conversao.StringToDouble(tiNd.vDup)) + "\n";
                                        }
                                        else
                                        {
                                            dup4 += (ct++) + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            dup5 += tiNd.nDup + "\n";
                                            dup6 += tiNd.dVencSpecified ? Conversao.DateTimeToString(tiNd.dVenc) + "\n" : "" + "\n";
                                            dup7 += String.Format("{0:n}", Conversao.StringToDouble(tiNd.vDup)) + "\n";
                                        }
                                    }
                                }
                                newRow["Completo"] = dup;
                                newRow["Parcela1Numero"] = dup1;

                                newRow["Parcela1Vencimento"] = dup2;
                                newRow["Parcela1Valor"] = dup3;
                                newRow["Parcela2Completo"] = dup4;

                                newRow["Parcela2Numero"] = dup5;
                                newRow["Parcela2Vencimento"] = dup6;
                                newRow["Parcela2Valor"] = dup7;
                                break;

                            case TNFeInfNFeIdeTpImp.Item2:
                                // Paisagem
                                foreach (TNFeInfNFeCobrDup tiNd in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (ct <= 20)
                                    {
                                        // Landscape puts every installment on one line separated
                                        // by " / ". The separator is added only once dup already
                                        // holds text.
                                        if (dup.Trim() != "")
                                            dup += " / ";
                                        // Each entry reads "k/total Nº number - " plus an optional
                                        // due-date phrase, then " - Valor R$ " and the formatted
                                        // value.
                                        dup += "" + (ct++) + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " Nº  " + tiNd.nDup + " - " + (tiNd.dVencSpecified ? "Data de Vencimento: " + Conversao.DateTimeToString(tiNd.dVenc) : "") + " - Valor R$ " + String.Format("{0:n}", Conversao.StringToDouble(tiNd.vDup));
                                    }
                                }
                                newRow["Completo"] = dup;
                                break;
                        }
                    }
                }
                objDs.Tables["Duplicatas"].Rows.Add(newRow);
                #endregion

                #region Tabela SERVICOS
                newRow = objDs.Tables["SERVICOS"].NewRow();
                newRow["NumItens"] = 1;

                // Service totals and the emitter's IM are written only when an ISSQN total block
                // exists.
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    newRow["IM"] = NFeProc.NFe.infNFe.emit.IM;
                    newRow["vTotServ"] = String.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    newRow["ICMSvBCItem"] = String.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    newRow["vISS"] = String.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }

                objDs.Tables["SERVICOS"].Rows.Add(newRow);
                #endregion

                #region Tabela Transportador/Volumes Transportados

                newRow = objDs.Tables["Transportador"].NewRow();

                newRow["NumItens"] = 1;                

                // With no transp block, the carrier row holds only NumItens.
                if (NFeProc.NFe.infNFe.transp != null)
                {
                    string ModFrete = "";
                    // Freight mode 0 prints "CIF" and 1 prints "FOB". Any other mode leaves
                    // ModFrete as the empty string.
                    switch (NFeProc.NFe.infNFe.transp.modFrete)
                    {
                        case TNFeInfNFeTranspModFrete.Item0:
                            ModFrete = "CIF";
                            break;

                        case TNFeInfNFeTranspModFrete.Item1:
                            ModFrete = "FOB";
                            break;
                    }
                    newRow["ModFrete"] = ModFrete;
                    if (NFeProc.NFe.infNFe.transp.transporta != null)
                    {
                        newRow["xNome"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                        // The carrier's CPF/CNPJ is optional. When present it is classified by the
                        // same 14-character rule as the emitter and recipient.
                        if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                        {
                            cpCnpj = NFeProc.NFe.infNFe.transp.transporta.Item;
                            newRow["cCNPJ"] = (cpCnpj.Trim().Length >= 14 ? Conversao.StringToCNPJ(cpCnpj) : Conversao.StringToCPF(cpCnpj));
                        }
                        newRow["xEnder"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                        newRow["xMun"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                        // The carrier UF is written only when its Specified flag is set, and is
                        // left unset otherwise.
                        if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                            newRow["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.sigla_2_caracteres);
                        
                        newRow["cIE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                    }
                    if (NFeProc.NFe.infNFe.transp.veicTransp != null)
                    {
                        newRow["Placa"] = NFeProc.NFe.infNFe.transp.veicTransp.placa;
                        newRow["reg_present_cod_ident_veic"] = NFeProc.NFe.infNFe.transp.veicTransp.RNTC;
                        newRow["UF_Placa"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.veicTransp.UF, Conversao.dropDownListTipoDado.sigla_2_caracteres);
                    }
                    // Only the first volume entry is shown; any further vol elements are not read.
                    if ((NFeProc.NFe.infNFe.transp.vol != null))
                    {
                        newRow["qVol"] = NFeProc.NFe.infNFe.transp.vol[0].qVol;
                        newRow["esp"] = NFeProc.NFe.infNFe.transp.vol[0].esp;
                        newRow["marca"] = NFeProc.NFe.infNFe.transp.vol[0].marca;
                        newRow["nVol"] = NFeProc.NFe.infNFe.transp.vol[0].nVol;
                        // Weights use three decimals, for example 12.5 becomes "12,500" under a
                        // comma-decimal culture.
                        newRow["PesoLiquido"] = String.Format("{0:n3}", Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoL));
                        newRow["PesoBruto"] = String.Format("{0:n3}", Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoB));
                    }
                }                
                objDs.Tables["Transportador"].Rows.Add(newRow);

                #endregion

                #region Tabela Itens
                // One ITENS row per det entry. cpCnpj starts as the product name and collects
                // every extra text for the item before it is written to Detalhe at the end.
                foreach (TNFeInfNFeDet det in NFeProc.NFe.infNFe.det)
                {
                    newRow = objDs.Tables["ITENS"].NewRow();
                    newRow["NumItens"] = 1;                    
                    newRow["CodProd"] = det.prod.cProd;
                    cpCnpj = det.prod.xProd;
                    newRow["NFeCodNCM"] = det.prod.NCM;
                    newRow["CFOPItem"] = det.prod.CFOP;
                    newRow["uCom"] = det.prod.uCom;
                    // Quantity and unit price use four decimals, while the line total uses two;
                    // the item discount is copied unformatted.
                    newRow["qCom"] = String.Format("{0:n4}", Conversao.StringToDouble(det.prod.qCom));
                    newRow["vUnCom"] = String.Format("{0:n4}", Conversao.StringToDouble(det.prod.vUnCom));
                    newRow["vProd"] = String.Format("{0:n}", Conversao.StringToDouble(det.prod.vProd));
                    newRow["vDesc"] = (det.prod.vDesc);

                    // These two locals are reset for each item. Only the ICMS variants with
                    // substitution values fill them, and the substitution note further down reads
                    // them.
                    string vBCST = ""; string vICMSST = ""; 

                    #region TRIBUTO - POSSIBILIDADES...
                    if (det.imposto.ICMS != null)
                    {
                        if (det.imposto.ICMS.Item != null)
                        {
                            // The branches compare exact runtime types, so each ICMS variant is
                            // handled only by its own branch. A variant not listed leaves all ICMS
                            // columns of the row unset.
                            if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                            {
                                string xOrig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.codigo_inteiro);
                                newRow["OrigecCST"] = xOrig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.codigo_inteiro);
                                newRow["ICMSvBCItem"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).vBC));
                                newRow["pICMSItem"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).pICMS));
                                newRow["valorICMS"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).vICMS));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                            {
                                string xOrig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.codigo_inteiro);
                                newRow["OrigecCST"] =  xOrig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.codigo_inteiro);
                                newRow["ICMSvBCItem"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vBC));
                                newRow["pICMSItem"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).pICMS));
                                newRow["valorICMS"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vICMS));
                                // The chained assignment writes the formatted value to the column
                                // and keeps the same text for the substitution note.
                                newRow["ICMSvlICMSSTItem"] = vICMSST = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vICMSST));
                                newRow["ICMSvBCSTItem"] = vBCST = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vBCST));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                            {
                                string xOrig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.codigo_inteiro);
                                newRow["OrigecCST"] = xOrig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).CST,Conversao.dropDownListTipoDado.codigo_inteiro);
                                newRow["ICMSvBCItem"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).vBC));
                                newRow["pICMSItem"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).pICMS));
                                newRow["valorICMS"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).vICMS));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                            {
                                string xOrig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.codigo_inteiro);
                                newRow["OrigecCST"] = xOrig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).CST,Conversao.dropDownListTipoDado.codigo_inteiro);
                                newRow["ICMSvlICMSSTItem"] = vICMSST = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).vICMSST));
                                newRow["ICMSvBCSTItem"] = vBCST = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).vBCST));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                            {
                                // This variant carries no base or amounts here, so only origin
                                // plus CST is shown, for example origin 0 and CST 40 give "040".
                                string xOrig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.codigo_inteiro);
                                newRow["OrigecCST"] = xOrig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)det.imposto.ICMS.Item).CST,Conversao.dropDownListTipoDado.codigo_inteiro);
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                            {
                                string xOrig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.codigo_inteiro);
                                newRow["OrigecCST"] = xOrig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).CST,Conversao.dropDownListTipoDado.codigo_inteiro);
                                newRow["ICMSvBCItem"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).vBC));
                                newRow["pICMSItem"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).pICMS));
                                newRow["valorICMS"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).vICMS));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                            {
                                string xOrig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.codigo_inteiro);
                                newRow["OrigecCST"] = xOrig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.codigo_inteiro);
                                newRow["ICMSvlICMSSTItem"] = vICMSST = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).vICMSST));
                                newRow["ICMSvBCSTItem"] = vBCST = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).vBCST));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                            {
                                string xOrig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.codigo_inteiro);
                                newRow["OrigecCST"] = xOrig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).CST,Conversao.dropDownListTipoDado.codigo_inteiro);
                                newRow["ICMSvBCItem"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vBC));
                                newRow["pICMSItem"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).pICMS));
                                newRow["valorICMS"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vICMS));
                                newRow["ICMSvlICMSSTItem"] = vICMSST = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vICMSST));
                                newRow["ICMSvBCSTItem"] = vBCST = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vBCST));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                            {
                                string xOrig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.codigo_inteiro);
                                newRow["OrigecCST"] = xOrig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).CST,Conversao.dropDownListTipoDado.codigo_inteiro);
                                newRow["ICMSvBCItem"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vBC));
                                newRow["pICMSItem"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).pICMS));
                                newRow["valorICMS"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vICMS));
                                newRow["ICMSvlICMSSTItem"] = vICMSST = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vICMSST));
                                newRow["ICMSvBCSTItem"] = vBCST = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vBCST));
                            }
                        }
                    }
                    #endregion

                    #region IPI - POSSIBILIDADES !!!
                    if (det.imposto.IPI != null)
                    {
                        if (det.imposto.IPI.Item != null)
                        {
                            // Only the taxed IPI variant fills IPI columns. The value is always
                            // shown when that variant is present.
                            if (det.imposto.IPI.Item.GetType() == typeof(TNFeInfNFeDetImpostoIPIIPITrib))
                            {
                                newRow["IPIvIPI"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).vIPI));
                                // The rate column is filled only when the second element name of
                                // the choice array is pIPI. Otherwise only the IPI value is shown.
                                if (((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).ItemsElementName != null)
                                    if (((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).ItemsElementName[1] == ItemsChoiceType.pIPI)
                                        newRow["pIPI"] = String.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).Items[1]));
                            }
                        }
                    }
                    #endregion

                    #region BC Subs. Trib. e Valor do Iscms Subs.
                    // The substitution note is added only when both values were captured and
                    // neither is the text "0,00". That zero test matches the formatted string, so
                    // it depends on a culture that writes a comma decimal.
                    if (vBCST != "" && vICMSST != "")
                        if (vBCST != "0,00" && vICMSST != "0,00")
                            cpCnpj += "\n"+"BC Sub Trib. " + vBCST + "  Valor ICMS Sub. " + vICMSST ;
                    #endregion

                    #region ItemPedido : valor unid e medida pelo pedido
                    // The unit prices are compared as raw strings. When the text differs, a line
                    // with the taxable unit price and taxable unit is appended, for example
                    // "(Valor/Unid: 2,5000 P/KG".
                    if (det.prod.vUnCom != det.prod.vUnTrib)
                        cpCnpj += "\n"+"(Valor/Unid: " + String.Format("{0:n4}", Conversao.StringToDouble(det.prod.vUnTrib)) +" P/" + det.prod.uTrib;
                    #endregion

                    #region Datos Adicionais do produto detalhado
                    // Non-blank item additional info is appended after a space, with CRLF
                    // collapsed to "\n".
                    if (det.infAdProd != null)
                        if (det.infAdProd.Trim() != "")
                            cpCnpj += " " + det.infAdProd.Replace("\r\n", "\n");
                    #endregion

                    #region Tipo dos Itens Remédios
                    if (det.prod.Items != null)
                    {
                        // The first product detail entry decides whether this is a medicine item.
                        // The loop then casts every entry to the medicine type, so it expects all
                        // entries to be medicine records.
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            string valorPMC = "";
                            string numeroLote = "";

                            // Each batch adds one line to the price and lot columns and appends a
                            // batch summary to the description. For two batches, the price column
                            // holds two newline-separated values.
                            foreach (TNFeInfNFeDetProdMed med in det.prod.Items)
                            {
                                valorPMC += String.Format("{0:n}", Conversao.StringToDouble(med.vPMC)) + "\n";
                                numeroLote += med.nLote + "\n";

                                cpCnpj += "   Lote: " + med.nLote + " Qtd. Lote " + String.Format("{0:n3}", Conversao.StringToDouble(med.qLote)) + " Fab. " + Conversao.DateTimeToString(med.dFab) + " Val. " + Conversao.DateTimeToString(med.dVal) + " PMC " + String.Format("{0:n}", Conversao.StringToDouble(med.vPMC));
                            }
                            newRow["vPrecoMaximo"] = valorPMC;
                            newRow["numeroLote"] = numeroLote;
                        }
                    }
                    #endregion

                    #region AUTOPEÇAS // Agrupa Dados Veiculos a Seq NFe Itens
                    if (det.prod.Items != null)
                    {
                        // Vehicle data is read only from the first product detail entry and
                        // appended as one long labelled run of text.
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            TNFeInfNFeDetProdVeicProd car = (TNFeInfNFeDetProdVeicProd)det.prod.Items[0];
                            string condVec = "";
                            string tpOper = "";

                            // Vehicle condition 1, 2 and 3 get labels. Other values leave condVec
                            // empty, so "Condicao:" prints with nothing after it.
                            switch (car.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item1:
                                    condVec = "Acabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item2:
                                    condVec = "Inacabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item3:
                                    condVec = "Semi-Acabado";
                                    break;
                            }

                            // Operation types 0 to 3 get labels. Any other value leaves tpOper
                            // empty.
                            switch (car.tpOp)
                            {

                                case TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                    tpOper = "Venda Concecionario";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                    tpOper = "Faturamento Direto a Consumidor";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                    tpOper = "Venda Direta";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                    tpOper = "Outros";
                                    break;
                            }

                            cpCnpj += "   Tipo Veiculo: " + car.tpVeic;
                            cpCnpj += " Modelo: " + car.cMod;
                            cpCnpj += " Ano Fabricacao: " + car.anoFab;
                            cpCnpj += " Ano Modelo: " + car.anoMod;
                            cpCnpj += " Chassi: " + car.chassi;
                            cpCnpj += " Motor: " + car.nMotor;
                            cpCnpj += " Serie: " + car.nSerie;
                            cpCnpj += " Cilindros: , " + car.CMKG;
                            cpCnpj += " Potencia: " + car.pot;
                            cpCnpj += " Capacidade: " + car.CM3;
                            cpCnpj += " Peso Liquido: " + car.pesoL;
                            cpCnpj += " PesoBruto: " + car.pesoB;
                            cpCnpj += " Tipo Combustivel: " + car.tpComb;
                            cpCnpj += " Distancia Eixos: " + car.dist;
                            cpCnpj += " Cor descricao: " + car.cCor;
                            cpCnpj += " Cor: " + car.xCor;
                            cpCnpj += " Condicao: " + condVec;
                            cpCnpj += " VinCodigo: " + car.VIN;
                            cpCnpj += "  Tipo: " + car.tpVeic;
                            cpCnpj += " Especie: " + car.espVeic;
                            cpCnpj += " Operacao: " + tpOper;
                            cpCnpj += " Renavam: " + car.RENAVAM;
                        }
                    }
                    #endregion

                    // Detalhe receives the full description: the product name, then in order the
                    // substitution note, unit note, additional info, batch data and vehicle data,
                    // as far as each applies.
                    newRow["Detalhe"] = cpCnpj;
                    objDs.Tables["ITENS"].Rows.Add(newRow);
                }
                #endregion

                // The data set is returned only once every table has been filled. Any failure
                // before this point goes to the catch instead.
                return objDs;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as EvbeRen carrying the message and the inner
                // message text, so the caller never receives a partly filled data set.
                EvbeRen objEx = new EvbeRen(ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
                // These three properties carry, in turn, where the failure happened, what went
                // wrong and what the user should do, for whoever shows the exception.
                objEx.InformacaoSuporte =        "DanFe ->  geraDanfeDataSet... ";
                objEx.OqueAconteceu = "Problema na busca dos dados e montagem do Danfe com base na NFe Recebida pelo portal.example";
                objEx.AcaoUsuario = "Procure o suporte e informe os campos acima";
                throw objEx;
            }
        }
    }
}
