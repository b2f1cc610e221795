/*
 * Turns a deserialized, processed NF-e (TNfeProc) into the rows of a typed dsDanfe dataset that a
 * report can bind to. The single static method walks the invoice tree in a fixed order: header,
 * recipient, payment, installments, ISSQN, transport, then one Detalhe_NFE row per item. It
 * converts every value to display text on the way. Every row after the header carries NF_E = 1. A
 * few scratch variables are reused from one section to the next, so the order of sections matters
 * when any of them is changed. Any exception raised during the walk, including casts and indexing,
 * ends in the single catch.
 */
using System;
using System.Data;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using EnotaNFe.Modelos.MSEFAZ.PL_006s;

namespace JalveTia.DORVOTIA.RALLABEX
{
    public partial class VallaTro
    {
        
        /// <summary>
        /// Builds one dsDanfe for a processed invoice. It adds one row each to Cabecalho, Dest,
        /// Pag, Cobr, ISSQN and Transp, plus one Detalhe_NFE row per det. logotipo goes into the
        /// header as given, and cliente may be null. Any failure is rethrown as EvbeRen.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, byte[] logotipo, Modelos.TClienteWebR cliente)
        {
            // Scratch text reused in turn for the emitter tax id, the padded document number, the
            // recipient tax id and address, the transporter tax id, and, per item, the
            // additional-information text that ends up in Imposto_Informacoes_adicionais.
            string s;
            DataRow dr;
            dsDanfe ds;
            string chave;
            int i;
            string codBarra;
            int j;
            // cobr is reused as well: first for the installment text, then for the freight-mode
            // label, then per item for the ICMS origin text and the vehicle restriction label.
            string cobr_dups_nDup, cobr_dups_dVenc, cobr_dups_vDup, cobr;
            int item;
            // CMenosV holds only the vehicle condition label inside the vehicle block.
            string CMenosV;
            // OBS_contr first gathers the header observations. After the header row is added, it
            // is reused for the vehicle operation-type label, which cannot alter the value already
            // stored in the header.
            string OBS_contr;
            // retIcms2 and retIcms3 carry the SN900 ST value and base into the item note. For
            // medicine items they are cleared and reused as the PMC and lot lists.
            string retIcms2, retIcms3;

            try
            {
                ds = new dsDanfe();
                // Columns are addressed by name, so a name missing from dsDanfe makes the DataRow
                // indexer throw ArgumentException, which ends in the catch.
                dr = ds.Tables["Cabecalho"].NewRow();
                s = NFeProc.NFe.infNFe.emit.Item;
                // A trimmed length of 14 or more selects CNPJ formatting and anything shorter
                // selects CPF, so an 11-digit id takes the CPF branch. The untrimmed s is what
                // gets formatted.
                dr["Emitente_CNPJ"] = (s.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(s) : QuaneVia.Conversao.StringToCPF(s));
                dr["Emitente_IE"] = NFeProc.NFe.infNFe.emit.IE;
                dr["Emitente_IEST"] = NFeProc.NFe.infNFe.emit.IEST;
                dr["Emitente_Razao"] = NFeProc.NFe.infNFe.emit.xNome;
                dr["Emitente_Endereco"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // nro is trimmed without a null check, so it must be present. A non-blank number
                // gets the "n. " prefix and a blank one yields an empty column.
                dr["Emitente_Numero"] = (NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? "n. " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "");
                dr["Emitente_Complemento"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                dr["Emitente_Bairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                dr["Emitente_Cidade"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                dr["Emitente_UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, QuaneVia.Conversao.dropDownListTipoDado.Normal);
                // CEP and phone are optional here: null and blank both give an empty string. Only
                // a non-blank phone receives the "Fone/Fax: " prefix.
                dr["Emitente_CEP"] = (NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? (NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "") : "");
                dr["Emitente_Telefone"] = (NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? (NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Fone/Fax: " + QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "") : "");
                // The credit text appears only with a non-null cliente whose ListaAplicacoes
                // indexer returns non-null for at least one of the three keys. A null cliente
                // short-circuits before the indexer is touched.
                dr["Produtor"] = (cliente != null && (cliente.ListaAplicacoes["JalveTia_405_Middleware"] != null || cliente.ListaAplicacoes["JalveTia_405"] != null || cliente.ListaAplicacoes["JalveTia_405_Multi"] != null) ? "JalveTia por" : "");

                // The model column is always the constant 1, whatever the invoice holds.
                dr["NF_Modelo"] = 1;
                // nNF is left-padded with zeros to nine characters and split into three groups of
                // three: "1234" becomes "000001234" and then "000.001.234". PadLeft never
                // truncates, so for a longer number only the first nine characters are shown.
                s = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                dr["NF_E"] = s.Substring(0, 3) + "." + s.Substring(3, 3) + "." + s.Substring(6, 3);
                // The series is padded to three characters, so "1" is shown as "001".
                dr["NF_Serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                // These three enums go through the Caixa_Baixa mode of EnumToString, while the UF
                // columns use Normal.
                dr["NF_TipoAmbiente"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                dr["NF_TipoEmissao"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                dr["NF_TipoEntrada_Saida"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                // With no protocol attached the column is empty. Otherwise it joins the protocol
                // number and the receipt timestamp with a hyphen, leaving the timestamp
                // unformatted.
                dr["Autorizacao_Uso"] = (NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + "-" + NFeProc.protNFe.infProt.dhRecbto);

                // gera a chave de acesso
                chave = ConstruirChaveAcesso(NFeProc.NFe);
                // Each Insert shifts the later characters by one, so stepping by 5 puts a space
                // after every four original characters. For a 44-character key the spaces go in at
                // 4, 9, …, 39: the first 32 characters form eight groups of four and the last 12
                // stay together. A key too short for the last index makes Insert throw.
                for (i = 4; i < 42; i += 5)
                {
                    chave = chave.Insert(i, " ");
                }
                dr["ChaveAcesso"] = chave;

                dr["Natureza_Operacao"] = NFeProc.NFe.infNFe.ide.natOp;
                // Dates are parsed with Convert.ToDateTime under the current culture and shown as
                // dd/MM/yyyy. dEmi has no blank check, so it must parse.
                dr["Data_Emissao"] = Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dEmi).ToString("dd/MM/yyyy");
                // A null, empty or whitespace dSaiEnt yields an empty column instead of a parse
                // failure. The hour is copied as given.
                dr["Data_Entrada_Saida"] = (String.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dSaiEnt).ToString("dd/MM/yyyy"));
                dr["Hora_Entrada_Saida"] = NFeProc.NFe.infNFe.ide.hSaiEnt;
                // Replace removes every "NFe" in Id, not only a leading one. The loop then inserts
                // ten spaces at 4, 9, …, 49, so a 44-character key becomes eleven groups of four.
                codBarra = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                for (j = 4; j < 50; j += 5)
                {
                    codBarra = codBarra.Insert(j, " ");
                }
                dr["CodigoBarras"] = codBarra;
                // Each total goes through StringToDouble and then N2, which gives two decimals
                // with the current culture's separators. Under a comma-decimal culture 1234.5 is
                // shown as "1.234,50".
                dr["Imposto_BaseCalculo_ICMS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                dr["Imposto_Valor_ICMS"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                dr["Imposto_BaseCalculo_ICMS_ST"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                dr["Imposto_Valor_ICMS_ST"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                dr["Imposto_Valor_Produtos"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                dr["Imposto_Valor_Frete"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                dr["Imposto_Valor_Seguro"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                dr["Imposto_Desconto"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                dr["Imposto_Outras_Despesas"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                dr["Imposto_Valor_IPI"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                dr["Imposto_Valor_Total"] = String.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                // The logo bytes go into the header row as passed in.
                dr["LogoTipo"] = logotipo;
                // Observations start from infCpl, or from an empty string when infAdic is absent.
                // A null infCpl still concatenates as empty. The delivery and pickup addresses,
                // when present, follow with their labels, and infAdFisco comes last after "; ".
                OBS_contr = (NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl : "");
                OBS_contr += (NFeProc.NFe.infNFe.entrega == null ? "" : @" - Local de Entrega: " + NFeProc.NFe.infNFe.entrega.xLgr + @", " + NFeProc.NFe.infNFe.entrega.nro + @", " + NFeProc.NFe.infNFe.entrega.xCpl + @", " + NFeProc.NFe.infNFe.entrega.xBairro + @" - " + NFeProc.NFe.infNFe.entrega.xMun + @" - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, QuaneVia.Conversao.dropDownListTipoDado.Normal));
                OBS_contr += (NFeProc.NFe.infNFe.retirada == null ? "" : @" - Local de Retirada: " + NFeProc.NFe.infNFe.retirada.xLgr + @", " + NFeProc.NFe.infNFe.retirada.nro + @", " + NFeProc.NFe.infNFe.retirada.xCpl + @", " + NFeProc.NFe.infNFe.retirada.xBairro + @" - " + NFeProc.NFe.infNFe.retirada.xMun + @" - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, QuaneVia.Conversao.dropDownListTipoDado.Normal));
                OBS_contr += (NFeProc.NFe.infNFe.infAdic != null ? (NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "; " + NFeProc.NFe.infNFe.infAdic.infAdFisco : "") : "");
                // Carriage returns become line feeds, so a CRLF pair turns into two line feeds:
                // "a\r\nb" becomes "a\n\nb".
                dr["OBS_Contr"] = OBS_contr.Replace((char)13, (char)10);

                // The header row is complete here and no later section touches it, which is why
                // its scratch variables can be reused below.
                ds.Tables["Cabecalho"].Rows.Add(dr);

                // Dados do destinatário
                dr = ds.Tables["Dest"].NewRow();
                // Every non-header row uses the same constant NF_E value of 1, since the dataset
                // holds one invoice.
                dr["NF_E"] = 1;
                s = NFeProc.NFe.infNFe.dest.Item;
                dr["Dest_Rem_CNPJ_CPF"] = (s.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(s) : QuaneVia.Conversao.StringToCPF(s));
                dr["Dest_Rem_Nome"] = NFeProc.NFe.infNFe.dest.xNome;
                // The address joins the street, then ", number", then " - complement", skipping
                // any null or blank part: "Rua A", "10" and "" give "Rua A, 10". The street itself
                // is only null-checked.
                s = (NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "");
                s += (NFeProc.NFe.infNFe.dest.enderDest.nro != null ? NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "" : "");
                s += (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? (NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "") : "");
                dr["Dest_Rem_Endereco"] = s;
                dr["Dest_Rem_Bairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                dr["Dest_Rem_Cidade"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                dr["Dest_Rem_UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, QuaneVia.Conversao.dropDownListTipoDado.Normal);
                // Unlike the emitter's, the recipient's CEP and phone go straight to the
                // converters with no null or blank check.
                dr["Dest_Rem_CEP"] = QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                dr["Dest_Rem_Fone_Fax"] = QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                dr["Dest_Rem_InscricaoEstadual"] = NFeProc.NFe.infNFe.dest.IE;
                ds.Tables["Dest"].Rows.Add(dr);

                // Dados de pagamento
                dr = ds.Tables["Pag"].NewRow();
                dr["NF_E"] = 1;

                // Only the three listed indPag values set a label. Any other value leaves
                // Cobr_Indic_Pgto unassigned.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0:
                        dr["Cobr_Indic_Pgto"] = "pagamento à vista";
                        break;
                    case TNFeInfNFeIdeIndPag.Item1:
                        dr["Cobr_Indic_Pgto"] = "pagamento à prazo";
                        break;
                    case TNFeInfNFeIdeIndPag.Item2:
                        dr["Cobr_Indic_Pgto"] = "outros";
                        break;
                }

                // The Pag row is added even without cobr or fat, and then it carries only NF_E and
                // the payment indicator.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        dr["Cobr_Fat_Numero"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        dr["Cobr_Fat_ValorOriginal"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        dr["Cobr_Fat_ValorDesconto"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        dr["Cobr_Fat_ValorLiquido"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }
                ds.Tables["Pag"].Rows.Add(dr);



                
                    // Dados de Cobrança da NF-e
                    dr = ds.Tables["Cobr"].NewRow();
                    // The accumulators start empty and the counter starts at 1, so installment
                    // labels begin with 1.
                    cobr = "";
                    cobr_dups_nDup = "";
                    cobr_dups_dVenc = "";
                    cobr_dups_vDup = "";
                    item = 1;
                    dr["NF_E"] = 1;
                    
                    if (NFeProc.NFe.infNFe.cobr != null)
                    {
                        if (NFeProc.NFe.infNFe.cobr.dup != null)
                        {
                            // tpImp picks the layout. Item1 builds four parallel columns with one
                            // line per installment, capped at ten. Item2 builds a single line
                            // capped at twenty. With any other tpImp, or a missing cobr or dup,
                            // the Cobr columns stay empty, yet the row is still added.
                            switch (NFeProc.NFe.infNFe.ide.tpImp)
                            {
                                case TNFeInfNFeIdeTpImp.Item1:
                                    foreach (TNFeInfNFeCobrDup infDup in NFeProc.NFe.infNFe.cobr.dup)
                                    {
                                        // item grows only inside the guard, so after the tenth
                                        // installment the loop keeps iterating but adds nothing.
                                        // With three installments cobr becomes "1-3\r2-3\r3-3\r",
                                        // each entry ending in a carriage return.
                                        if (item <= 10)
                                        {
                                            cobr = cobr + item++ + "-" + NFeProc.NFe.infNFe.cobr.dup.Length + "\r";
                                            cobr_dups_nDup = cobr_dups_nDup + infDup.nDup + "\r";
                                            // An empty dVenc still adds its terminator, so the
                                            // four columns keep the same number of lines.
                                            cobr_dups_dVenc = cobr_dups_dVenc + (infDup.dVenc != "" ? Convert.ToDateTime(infDup.dVenc).ToString("dd/MM/yyyy") : "") + "\r";
                                            cobr_dups_vDup = cobr_dups_vDup + string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(infDup.vDup)) + "\r";
                                        }
                                    }
                                    dr["Cobr"] = cobr;
                                    dr["Cobr_Dups_nDup"] = cobr_dups_nDup;
                                    dr["Cobr_Dups_dVenc"] = cobr_dups_dVenc;
                                    dr["Cobr_Dups_vDup"] = cobr_dups_vDup;
                                    break;
                                case TNFeInfNFeIdeTpImp.Item2:
                                    foreach (TNFeInfNFeCobrDup infDup in NFeProc.NFe.infNFe.cobr.dup)
                                    {
                                        // nota em paisagem
                                        if (item <= 20)
                                        {
                                            // Entries after the first are separated by " - ". Two
                                            // installments A and B give "1/2 A date value - 2/2 B
                                            // date value".
                                            if(cobr.Trim() != "")
                                            {
                                                cobr = cobr + " - ";
                                            }
                                            cobr += item++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " " + infDup.nDup + " " + (infDup.dVenc != "" ? Convert.ToDateTime(infDup.dVenc).ToString("dd/MM/yyyy") : "") + " " + string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(infDup.vDup));
                                        }
                                    }
                                    dr["Cobr"] = cobr;
                                    break;
                            }
                        }
                    }

                    ds.Tables["Cobr"].Rows.Add(dr);
              



                    // ISSQN
                    dr = ds.Tables["ISSQN"].NewRow();
                    // The ISSQN row is always added. Its values, including the emitter's IM, are
                    // filled only when ISSQNtot exists.
                    dr["NF_E"] = 1;
                    if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                    {
                        dr["ISSQN_IM"] = NFeProc.NFe.infNFe.emit.IM;
                        dr["ISSQN_valor_total_dos_servicos"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                        dr["ISSQN_base_calculo_do_ISSQN"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                        dr["ISSQN_valor_do_ISSQN"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                    }
                    ds.Tables["ISSQN"].Rows.Add(dr);
               

                // Transportador da NF-e
                dr = ds.Tables["Transp"].NewRow();
                dr["NF_E"] = 1;
                // cobr is cleared here so that an unmapped modFrete yields an empty
                // Frete_Por_Conta instead of leftover installment text.
                cobr = "";
                switch (NFeProc.NFe.infNFe.transp.modFrete)
                {
                    case TNFeInfNFeTranspModFrete.Item0:
                        cobr = "contratação do frete por conta do remetente (CIF)";
                        break;
                    case TNFeInfNFeTranspModFrete.Item1:
                        cobr = "contratação do frete por conta do destinatário (FOB)";
                        break;
                    case TNFeInfNFeTranspModFrete.Item2:
                        cobr = "contratação do frete por conta de terceiros";
                        break;
                    case TNFeInfNFeTranspModFrete.Item9:
                        cobr = "transporte sem ônus";
                        break;
                }
                dr["Frete_Por_Conta"] = cobr;
                // Without transporta, the name, id, address, city, state and registration columns
                // all stay unassigned.
                if (NFeProc.NFe.infNFe.transp.transporta != null)
                {
                    dr["Razao_Social"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                    // A null transporter id leaves CNPJ_CPF unassigned. Otherwise the same
                    // 14-character CNPJ/CPF rule as for the emitter applies.
                    if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                    {
                        s = NFeProc.NFe.infNFe.transp.transporta.Item;
                        dr["CNPJ_CPF"] = (s.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(s) : QuaneVia.Conversao.StringToCPF(s));
                    }
                    dr["Endereco"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    dr["Municipio"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                    // An enum field always holds some value, so the Specified flag is what tells
                    // whether UF was supplied. Without it, the UF column stays unassigned.
                    if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                    {
                        dr["UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, QuaneVia.Conversao.dropDownListTipoDado.Normal);
                    }
                    dr["Insc_Estadual"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    // Only the first choice is inspected. Vehicle data is read when
                    // ItemsElementName[0] is veicTransp, and Items[0] is then cast to TVeiculo.
                    // Any other leading element leaves Placa, ANTT and UF_Placa unset.
                    if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == ItemsChoiceType5.veicTransp)
                    {
                        dr["Placa"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                        dr["ANTT"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                        dr["UF_Placa"] = QuaneVia.Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF, QuaneVia.Conversao.dropDownListTipoDado.Normal);
                    }
                }
                // Only vol[0] is shown and any further volumes are ignored. The weights use N3,
                // giving three decimals.
                if (NFeProc.NFe.infNFe.transp.vol != null)
                {
                    dr["Volume"] = NFeProc.NFe.infNFe.transp.vol[0].qVol;
                    dr["Especie"] = NFeProc.NFe.infNFe.transp.vol[0].esp;
                    dr["Marca"] = NFeProc.NFe.infNFe.transp.vol[0].marca;
                    dr["Numeracao"] = NFeProc.NFe.infNFe.transp.vol[0].nVol;
                    dr["Peso_Bruto"] = string.Format("{0:N3}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoB));
                    dr["Peso_Liquido"] = string.Format("{0:N3}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoL));
                }
                ds.Tables["Transp"].Rows.Add(dr);

                // Detalhes NF-e
                foreach (TNFeInfNFeDet det in NFeProc.NFe.infNFe.det)
                {
                    dr = ds.Tables["Detalhe_NFE"].NewRow();
                    dr["NF_E"] = 1;
                    dr["Imposto_Valor_Item"] = det.prod.cProd;
                    s = det.prod.xProd;
                    dr["Imposto_Classificacao_Fiscal"] = det.prod.NCM;
                    dr["Imposto_CFOP"] = QuaneVia.Conversao.EnumToString(det.prod.CFOP);
                    dr["Unidade_Comercial"] = det.prod.uCom;
                    // Quantity and unit price use N4 and the item total uses N2. The item discount
                    // is copied raw, without formatting.
                    dr["Quantidade"] = string.Format("{0:N4}", QuaneVia.Conversao.StringToDouble(det.prod.qCom));
                    dr["Imposto_Valor_Unitario"] = string.Format("{0:N4}", QuaneVia.Conversao.StringToDouble(det.prod.vUnCom));
                    dr["Imposto_Valor_Total"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(det.prod.vProd));
                    dr["Imposto_Desconto_Item"] = det.prod.vDesc;

                    // These are cleared per item so that an SN900 ST note from one item cannot
                    // carry over into the next.
                    retIcms2 = "";
                    retIcms3 = "";
                    // The ICMS group is expected at Items[0]. Classes are compared by exact
                    // GetType equality, so each branch matches only that concrete class. Every
                    // branch writes Imposto_Regime_Tributario as the origin text followed by CST,
                    // or by CSOSN for the SN classes: if orig renders as "0" and CST as "00", the
                    // column reads "000". An unmatched class writes nothing.
                    if (det.imposto.Items[0].GetType() == typeof(TNFeInfNFeDetImpostoICMS)) {
                        // 00, 10, 20, 51, 70, 90, Part and SN900 also fill base, rate and ICMS
                        // value. 30, 40, 60, ST and the other SN classes fill only the regime
                        // column.
                        if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            cobr = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Regime_Tributario"] = cobr + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Base_Calculo"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["Imposto_Percentual_Icms"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["Imposto_Valor_Icms"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                        {
                            cobr = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Regime_Tributario"] = cobr + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Base_Calculo"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["Imposto_Percentual_Icms"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["Imposto_Valor_Icms"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                        {
                            cobr = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Regime_Tributario"] = cobr + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Base_Calculo"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["Imposto_Percentual_Icms"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["Imposto_Valor_Icms"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                        {
                            // For this class base, rate and ICMS value stay unassigned; only the
                            // regime text is set.
                            cobr = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Regime_Tributario"] = cobr + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                        {
                            cobr = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Regime_Tributario"] = cobr + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                        {
                            cobr = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Regime_Tributario"] = cobr + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Base_Calculo"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["Imposto_Percentual_Icms"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["Imposto_Valor_Icms"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                        {
                            cobr = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Regime_Tributario"] = cobr + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                        {
                            cobr = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Regime_Tributario"] = cobr + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Base_Calculo"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["Imposto_Percentual_Icms"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["Imposto_Valor_Icms"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                        {
                            cobr = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Regime_Tributario"] = cobr + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Base_Calculo"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["Imposto_Percentual_Icms"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["Imposto_Valor_Icms"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSPart))
                        {
                            cobr = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Regime_Tributario"] = cobr + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Base_Calculo"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["Imposto_Percentual_Icms"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["Imposto_Valor_Icms"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSST))
                        {
                            // Like 30, 40 and 60, this class fills only the regime column.
                            cobr = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Regime_Tributario"] = cobr + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN101))
                        {
                            // The SN classes append CSOSN instead of CST after the origin text.
                            cobr = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Regime_Tributario"] = cobr + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN102))
                        {
                            cobr = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Regime_Tributario"] = cobr + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN201))
                        {
                            cobr = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Regime_Tributario"] = cobr + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN202))
                        {
                            cobr = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Regime_Tributario"] = cobr + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN500))
                        {
                            cobr = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Regime_Tributario"] = cobr + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN900))
                        {
                            // SN900 is the only class that fills the ST base and value columns. It
                            // also keeps them in retIcms3 (base) and retIcms2 (value) for the item
                            // note further down.
                            cobr = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Regime_Tributario"] = cobr + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Caixa_Baixa);
                            dr["Imposto_Base_Calculo"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["Imposto_Percentual_Icms"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["Imposto_Valor_Icms"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            retIcms2 = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            retIcms3 = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                            dr["Imposto_Base_Calculo_ICMS_ST"] = retIcms3;
                            dr["Imposto_Valor_Icms_ST"] = retIcms2;
                        }
                    }

                    // IPI is looked for only at Items[1], and only when the array has a second
                    // element, so an IPI group in any other position is not shown. Only the
                    // IPITrib variant fills the value.
                    if (det.imposto.Items.Length > 1)
                    {
                        if (det.imposto.Items[1].GetType() == typeof(TNFeInfNFeDetImpostoIPI))
                        {
                            if (((TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item.GetType() == typeof(TNFeInfNFeDetImpostoIPIIPITrib))
                            {
                                dr["Imposto_Valor_IPI"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item).vIPI));
                                // The rate comes from the second choice: when ItemsElementName[1]
                                // is pIPI, Items[1] holds the rate text. ItemsElementName needs at
                                // least two entries here or the index throws.
                                if (((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item).ItemsElementName != null)
                                {
                                    if (((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item).ItemsElementName[1] == ItemsChoiceType.pIPI)
                                    {
                                        dr["Imposto_IPI_Aliq"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item).Items[1]));
                                    }
                                }
                            }
                        }
                    }

                    // Dados adicionais do item
                    if (retIcms2 != "")
                    {
                        // The note needs both SN900 strings non-empty and neither equal to "0,00".
                        // That literal matches the N2 output of zero only under a comma-decimal
                        // culture. The note is appended directly after the description, with no
                        // separator.
                        if (retIcms3 != "")
                        {
                            if (retIcms2 != "0,00")
                            {
                                if (retIcms3 != "0,00")
                                {
                                    s = s + "Ret. ICMS, Base = " + retIcms3 + ", Valor = " + retIcms2;
                                }
                            }
                        }
                    }

                    // The prices are compared as strings, so "10.00" and "10.0000" count as
                    // different and add the note even though the numbers match. The note shows the
                    // taxable unit price in N4, followed by the taxable unit after a slash.
                    if (det.prod.vUnCom != det.prod.vUnTrib)
                    {
                        s = s + "Base UTrib " + string.Format("{0:N4}", QuaneVia.Conversao.StringToDouble(det.prod.vUnTrib)) + "/" + det.prod.uTrib;
                    }

                    if (det.infAdProd != null)
                    {
                        if (det.infAdProd.Trim() != "")
                        {
                            // A non-blank infAdProd is appended after "; ", with its carriage
                            // returns turned into line feeds.
                            s = s + "; " + det.infAdProd.Replace((char)13, (char)10);
                        }
                    }

                    // padrão para medicamentos
                    if (det.prod.Items != null)
                    {
                        // Only Items[0] decides the medicine case, but the foreach casts every
                        // element to TNFeInfNFeDetProdMed, so a mixed array throws and ends in the
                        // catch. retIcms2 and retIcms3 become pipe-terminated lists: lots "L1" and
                        // "L2" give "L1|L2|".
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            retIcms2 = "";
                            retIcms3 = "";
                            foreach (EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdMed med in det.prod.Items)
                            {
                                retIcms2 = retIcms2 + string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(med.vPMC)) + "|";
                                retIcms3 = retIcms3 + med.nLote + "|";
                                // Each lot is appended straight onto s with no leading separator.
                                // The quantity is shown in N3 and both dates in dd/MM/yyyy.
                                s = s + "Lote: " + med.nLote + "-Qtd: " +
                                                            string.Format("{0:N3}", QuaneVia.Conversao.StringToDouble(med.qLote))
                                                            + "-Fabr: " + Convert.ToDateTime(med.dFab).ToString("dd/MM/yyyy") + "-Vlid: "
                                                            + Convert.ToDateTime(med.dVal).ToString("dd/MM/yyyy") + "-ValorPMC: "
                                                            + string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(med.vPMC));
                            }
                            dr["Imposto_PMC"] = retIcms2;
                            dr["Num_Lote"] = retIcms3;
                        }
                    }

                    // padrão para veículos
                    if (det.prod.Items != null)
                    {
                        // The vehicle block reads Items[0] only. Each switch maps a code to a
                        // label, and an unmapped code leaves its label empty because all three
                        // labels are cleared just before.
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProd veic = (EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProd)det.prod.Items[0];
                            CMenosV = "";
                            OBS_contr = "";
                            cobr = "";
                            switch (veic.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item1:
                                    CMenosV = "Acabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item2:
                                    CMenosV = "Inacabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item3:
                                    CMenosV = "Semi-acabado";
                                    break;
                            }
                            switch (veic.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                    OBS_contr = "Venda concessionária";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                    OBS_contr = "Faturamento direto para consumidor final";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                    OBS_contr = "Venda direta";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                    OBS_contr = "Outros";
                                    break;
                            }
                            switch (veic.tpRest)
                            {
                                case TNFeInfNFeDetProdVeicProdTpRest.Item0:
                                    cobr = "Nada Consta";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item1:
                                    cobr = "Alienação Fiduciária";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item2:
                                    cobr = "Arrendamento Mercantil";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item3:
                                    cobr = "Reserva de Domínio";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item4:
                                    cobr = "Penhor";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item5:
                                    cobr = "Penhor-Dpvat-Seguro-Receita Federal";
                                    break;
                            }

                            // Apart from the three mapped labels, the vehicle fields are appended
                            // as raw values. The tpOp label from OBS_contr follows the first
                            // "-Restrição=" and the tpRest label from cobr follows the second.
                            s = s + "-Tipo Véiculo=" + veic.tpVeic;
                            s = s + "-Código Marca/Modelo=" + veic.cMod;
                            s = s + "-Ano Fabric./Ano Modelo=" + veic.anoFab + "/" + veic.anoMod;
                            s = s + "-Chassi=" + veic.chassi;
                            s = s + "-Num. Motor=" + veic.nMotor;
                            s = s + "-Num. Série=" + veic.nSerie + ";Capac.Máx. Tração=" + veic.CMT + ";Potência Motor=" + veic.pot + ";Cilindradas=" + veic.cilin;
                            s = s + "-Peso Líquido=" + veic.pesoL + "-Peso Bruto=" + veic.pesoB;
                            s = s + "-Combustível=" + veic.tpComb + "-Distância Eixos=" + veic.dist;
                            s = s + "-Cor=" + veic.cCor + "-Denominação=" + veic.xCor + "CódigoDENATRAN=" + veic.cCorDENATRAN;
                            s = s + "-Condição Veículo=" + CMenosV + "-VIN=" + veic.VIN + "-Tp.Pintura=" + veic.tpPint;
                            s = s + "-Espécie Veículo=" + veic.espVeic + "-Restrição=" + OBS_contr;
                            s = s + "-Lotação=" + veic.lota + "-Restrição=" + cobr;

                        }
                    }

                    // By now s holds the description plus any notes added above, in this order:
                    // ST, taxable unit, infAdProd, medicine, vehicle.
                    dr["Imposto_Informacoes_adicionais"] = s;

                    // The row is added only after all of its columns are set.
                    ds.Tables["Detalhe_NFE"].Rows.Add(dr);

                }
                // Every row was added with Rows.Add and no AcceptChanges call is made, so the rows
                // are returned in the Added state.
                return ds;

            }

            catch (Exception e)
            {
                // Any exception is replaced by one EvbeRen carrying the method name, the caught
                // exception, a fixed message and a hint to check the invoice XML. The caller never
                // receives a partly filled dataset.
                throw new QuaneVia.EvbeRen("VallaTro.geraDanfeDataSet", e,
                    "Mensagem: erro ao gerar os dados do DANFE.",
                    "Verifique o XML da nota fiscal eletrônica.",
                    "");
            }

        }
    }
}
