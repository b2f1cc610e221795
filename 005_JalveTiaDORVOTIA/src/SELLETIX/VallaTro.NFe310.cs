/*
 * Turns one processed NF-e document (TNfeProc), a logo and an optional client record into a filled
 * dsDanfe data set for printing. The single static method reads the invoice tree from top to
 * bottom. It writes one row each into the header, recipient, billing title, installment, service
 * tax and carrier tables, then one row per product line into the items table. Numbers and dates
 * become display strings under the pt-BR culture, which the method forces on the calling thread
 * first. Multi-line text such as observations, installment columns and product descriptions is
 * built by joining lines with \n. Any exception is wrapped in EvbeRen, and no partial result is
 * returned.
 */
using System;
using EnotaNFe.Modelos.MSEFAZ.PL_008d;
using QuaneVia;
using Modelos;
using System.Data;
using System.Threading;
using System.Globalization;

namespace JalveTia.DORVOTIA.SELLETIX
{
    public partial class VallaTro
    {

        /// <summary>
        /// Returns a new dsDanfe for NFeProc. The logotipo bytes go into the header row's Logotipo
        /// column, and cliente only affects the NotaConjugada text. NFeProc.NFe.infNFe and its
        /// emit, ide, total, transp, dest and det parts are read without null checks, so all of
        /// them must be present. Every row written here sets NotaModeloN to 1.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, byte[] logotipo, Modelos.TClienteWebR cliente)
        {
            // Everything, including the culture switch, sits inside this try, so any failure
            // leaves through the single catch at the end.
            try
            {
          
                // A fresh data set is made on each call. Tables and columns are looked up by name,
                // so the dsDanfe schema must define every table and column name used below or
                // those lookups fail.
                dsDanfe dsDanfe_000 = new dsDanfe();                               

                // The formats used below (#,##0.00, dd/MM/yyyy) and the later test against "0,00"
                // depend on the current culture, so the thread is switched to pt-BR, where 1234.5
                // prints as 1.234,50. The switch is not undone before returning, so the calling
                // thread stays in pt-BR afterwards.
                if (Thread.CurrentThread.CurrentCulture.Name != "pt-BR")
                {
                    Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("pt-BR");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-BR");
                }

                // NewRow only creates a detached row with the table's schema. The row joins the
                // table at Rows.Add further down, after every header column is filled.
                DataRow drDados = dsDanfe_000.Tables["tbCabecalho"].NewRow();

                // emit.Item holds the emitter's CNPJ or CPF as a single string, and its trimmed
                // length picks the mask.
                string sDado = NFeProc.NFe.infNFe.emit.Item;

                // A trimmed length of 14 or more counts as a CNPJ and anything shorter as a CPF,
                // so an 11-digit value goes to StringToCPF. The untrimmed string is what gets
                // passed on.
                drDados["infEmitCNPJ/CPF"] = (sDado.Trim().Length >= 14) ? Conversao.StringToCNPJ(sDado) : Conversao.StringToCPF(sDado);
                drDados["infEmitIE"] = NFeProc.NFe.infNFe.emit.IE;
                drDados["infEmitIEST"] = NFeProc.NFe.infNFe.emit.IEST;
                drDados["infEmitNOME"] = NFeProc.NFe.infNFe.emit.xNome;
                drDados["infEmitLGR"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // A non-blank number gets a ", " prefix so the report can print it right after the
                // street: "Rua A" and "10" show as "Rua A, 10". nro is trimmed without a null
                // check, so a missing number ends in the catch.
                drDados["infEmitNRO"] = (NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "") ? ", " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "";
                drDados["infEmitCPL"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                drDados["infEmitBAIRRO"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                drDados["infEmitMUN"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                drDados["infEmitUF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.UF);
                // A null or blank CEP becomes an empty string, so only non-blank values reach
                // StringToCEP.
                drDados["infEmitCEP"] = (NFeProc.NFe.infNFe.emit.enderEmit.CEP == null) ? "" : ((NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() == "") ? "" : Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP));
                // Uses the same null and blank guard as the CEP, and adds the "FONE: " label only
                // when a number exists.
                drDados["infEmitFONE"] = (NFeProc.NFe.infNFe.emit.enderEmit.fone == null) ? "" : ((NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() == "") ? "" : "FONE: " + Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone)); ; //TELEFONE EMITENTE
                // Shows "SEM TRANSPORTE" when there is no client, or when the client's
                // ListaAplicacoes gives null for all three of NfeTransp, CteOs and Cte. Any one
                // non-null entry leaves the field empty.
                drDados["NotaConjugada"] = (cliente == null) ? "SEM TRANSPORTE" : ((cliente.ListaAplicacoes["NfeTransp"] != null || cliente.ListaAplicacoes["CteOs"] != null || cliente.ListaAplicacoes["Cte"] != null) ? "" : "SEM TRANSPORTE");
                drDados["NotaModeloN"] = 1;

                // Left-pads the invoice number to nine digits and groups it in threes, so nNF
                // "1234" becomes "000001234" and then "000.001.234". PadLeft does not cut a number
                // longer than nine characters, and the three Substring calls keep only its first
                // nine.
                sDado = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                drDados["NotaNro"] = sDado.Substring(0, 3) + "." + sDado.Substring(3, 3) + "." + sDado.Substring(6, 3);
                // The series is padded to three characters, so "1" shows as "001".
                drDados["NotaSerie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                // Environment, emission type and operation type use the same EnumToString mode,
                // CodigoNum, that is used later for the ICMS origin and CST codes.
                drDados["NotaTpAmb"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.CodigoNum);
                drDados["NotaTpEmis"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.CodigoNum);
                drDados["NotaTpNF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.CodigoNum);
                // Without a protocol block the field stays empty. Otherwise it reads the protocol
                // number, " - " and the receipt time. DateTime.Parse uses the pt-BR culture set
                // above, and a dhRecbto that carries a UTC offset is converted to the machine's
                // local time before formatting.
                drDados["NotaProtocolo"] = (NFeProc.protNFe == null) ? "" : NFeProc.protNFe.infProt.nProt + " - " + System.DateTime.Parse(NFeProc.protNFe.infProt.dhRecbto).ToString("dd/MM/yyyy HH:mm:ss");

                // The text for autenticacao comes from GerarChave on the NFe object, not from
                // infNFe.Id, which is the source of the access key further down.
                string sAutent = GerarChave(NFeProc.NFe);
                // Puts a space before every fourth character. There are eight inserts, at 4, 9,
                // ..., 39, and each index counts the spaces already added. If GerarChave returns fewer
                // than 32 characters, Insert throws and the catch below wraps it.
                for (int i = 4; i < 42; i += 5)
                {
                    sAutent = sAutent.Insert(i, " ");
                }
                drDados["autenticacao"] = sAutent;
                drDados["NotaNatOp"] = NFeProc.NFe.infNFe.ide.natOp;
                // dhEmi is required here: a null or unparsable value makes DateTime.Parse throw,
                // and the catch wraps that. The emission time keeps date and time in one field,
                // while exit/entry is split into two.
                drDados["NotaDataEmi"] = System.DateTime.Parse(NFeProc.NFe.infNFe.ide.dhEmi).ToString("dd/MM/yyyy HH:mm:ss");
                // dhSaiEnt is optional. When it is blank, both the date and the time columns are
                // empty. Convert.ToDateTime parses with the current culture, which is pt-BR.
                drDados["NotaDataES"] = (string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt)) ? "" : System.Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("dd/MM/yyyy");
                drDados["NotaHoraES"] = (string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt)) ? "" : System.Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("HH:mm:ss");
                // Removes "NFe" from Id to leave the digits, then inserts a space at 4, 9, ...,
                // 49. Each of the ten inserts shifts the rest right by one, so a 44-digit key
                // prints as eleven groups of four. The key must be at least 40 characters long, or
                // the last Insert throws.
                sDado = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                for (int i = 4; i < 50; i += 5)
                {
                    sDado = sDado.Insert(i, " ");
                }
                drDados["tbCabecalhoChaveAcesso"] = sDado;
                // Each ICMS total goes through StringToDouble and then the #,##0.00 pattern, which
                // gives thousands separators and exactly two decimals under pt-BR: 1234.5 prints
                // as 1.234,50.
                drDados["TOTvBC"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                drDados["TOTvICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                drDados["TOTvBCST"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                drDados["TOTvST"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                drDados["TOTvPROD"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                drDados["TOTvFrete"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                drDados["TOTvSeg"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                drDados["TOTvDesc"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                // The column named for accessory expenses takes the vOutro total.
                drDados["TOTvDespAcess"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                drDados["TOTvIPI"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                drDados["TOTvNF"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                // vTotTrib is optional, so blank input leaves the column empty instead of showing
                // 0,00.
                drDados["TOTvTotTrib"] = (string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib)) ? "" : String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib));
                // The logo bytes are stored in the row without being read or checked here.
                drDados["Logotipo"] = logotipo;


                // obs1 gathers the observation block in a fixed order: trailer vehicles, infCpl,
                // delivery address, pickup address and the tax authority note. Each part ends in
                // \n.
                string obs1 = "";

                // Items and ItemsElementName are parallel arrays from the transport choice. Only
                // entries tagged reboque are listed here; a veicTransp entry goes to the carrier
                // table below. The loop runs over ItemsElementName's length and indexes Items with
                // the same i.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    for (int i = 0; i < NFeProc.NFe.infNFe.transp.ItemsElementName.Length; i++)
                    {
                        if (NFeProc.NFe.infNFe.transp.ItemsElementName[i] == ItemsChoiceType5.reboque)
                        {
                            // Each trailer gets one line with its plate, RNTC and UF. The cast to
                            // TVeiculo needs every reboque entry to hold that type.
                            obs1 += "Veículo: " + ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).placa;
                            obs1 += " RNTC: " + ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).RNTC;
                            obs1 += " UF: " + Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).UF, Conversao.dropDownListTipoDado.UF) + "\n";
                        }
                    }
                }

                // infCpl and a newline are added only when both infAdic and infCpl are non-null.
                obs1 += (NFeProc.NFe.infNFe.infAdic != null) ? ((NFeProc.NFe.infNFe.infAdic.infCpl != null) ? (NFeProc.NFe.infNFe.infAdic.infCpl + "\n") : "") : "";

                #region ENTREGA ENDEREÇO
                // The delivery address is joined on one line with ", " and " - " separators. Parts
                // such as xCpl are concatenated even when null, and a null prints as nothing.
                obs1 += (NFeProc.NFe.infNFe.entrega == null) ? "" : "ENTREGA: " + NFeProc.NFe.infNFe.entrega.xLgr + ", " +  NFeProc.NFe.infNFe.entrega.nro + ", " + NFeProc.NFe.infNFe.entrega.xCpl + " - " + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.UF) + "\n";
                #endregion

                #region RETIRADA ENDEREÇO
                // The pickup address uses the same layout as the delivery address above, under the
                // RETIRADA label.
                obs1 += (NFeProc.NFe.infNFe.retirada == null) ? "" : "RETIRADA: " + NFeProc.NFe.infNFe.retirada.xLgr + ", " + NFeProc.NFe.infNFe.retirada.nro + ", " + NFeProc.NFe.infNFe.retirada.xCpl + " - " + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.UF) + "\n";
                #endregion

                // The tax authority note comes last, labelled "FISCO: ", and only when infAdic and
                // infAdFisco both exist.
                obs1 += (NFeProc.NFe.infNFe.infAdic != null) ? ((NFeProc.NFe.infNFe.infAdic.infAdFisco != null) ? "FISCO: " + NFeProc.NFe.infNFe.infAdic.infAdFisco + "\n" : "") : "";

                // Collapses double newlines in one pass, so "a\n\nb" becomes "a\nb", while three
                // newlines in a row leave two.
                obs1 = obs1.Replace("\n\n", "\n");
                
                // The whole block always goes to Observacoes. The estimate below decides whether
                // it is also copied to ObservacoesComp.
                drDados["Observacoes"] = obs1;

                // Estimates how many printed lines the block needs: one for each newline, plus one
                // more for every full 120 characters in any line.
                string[] obscontar = obs1.Split('\n');
                int adicinal_count = obscontar.Length - 1;
                // With exactly one newline the base count drops to 0, so a single line ending in
                // \n counts only for its length.
                if (adicinal_count == 1)
                {
                    adicinal_count = 0;
                }
                foreach (string sDados in obscontar)
                {
                    // This is integer division: a 300-character line adds 2, and a 119-character
                    // line adds 0.
                    int adicional = sDados.Length / 120;
                    adicinal_count = adicinal_count + adicional;
                }

                // Above 6, the text is also copied to ObservacoesComp. With 4 newlines and one
                // 300-character line the count is 4 + 2 = 6, which stays under the limit, while a
                // fifth newline makes it 7.
                if (adicinal_count > 6)
                {
                    drDados["ObservacoesComp"] = obs1;
                }

                // The header row is added only now, after all of its columns are set.
                dsDanfe_000.Tables["tbCabecalho"].Rows.Add(drDados);

                //TABELA 2 DESTINATARIO
                drDados = dsDanfe_000.Tables["tbDestinatario"].NewRow();

                // The recipient row reuses the emitter column names (infEmit...) but fills them
                // with the recipient's values.
                drDados["NotaModeloN"] = 1;

                //CPF CNPJ
                sDado = NFeProc.NFe.infNFe.dest.Item;
                // The same 14-character rule used for the emitter picks CNPJ or CPF here.
                drDados["infEmitCNPJ/CPF"] = (sDado.Trim().Length >= 14) ? Conversao.StringToCNPJ(sDado) : Conversao.StringToCPF(sDado);
                drDados["infEmitNOME"] = NFeProc.NFe.infNFe.dest.xNome; //NOME DESTINATARIO

                // Street, number and complement form one string, and null or blank parts are
                // skipped. "Rua A", "10" and "Sala 2" give "Rua A, 10 - Sala 2", while "Rua A"
                // with no number or complement stays "Rua A".
                sDado = (NFeProc.NFe.infNFe.dest.enderDest.xLgr != null) ? NFeProc.NFe.infNFe.dest.enderDest.xLgr :  "";
                sDado += (NFeProc.NFe.infNFe.dest.enderDest.nro != null) ? ((NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "") ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "") : "";
                sDado += (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null) ? ((NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "") ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "") : "";

                //ENDERECO
                drDados["infEmitLGR"] = sDado;
                drDados["infEmitBAIRRO"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro; //BAIRRO
                drDados["infEmitMUN"] = NFeProc.NFe.infNFe.dest.enderDest.xMun; //MUNICIPIO
                drDados["infEmitUF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.UF); //UF
                // Unlike in the emitter row, CEP and phone go to the converters without a null or
                // blank check, so Conversao decides how missing values are handled.
                drDados["infEmitCEP"] = Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP); //CEP DO DESTINATARIO
                drDados["infEmitFONE"] = Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone); // FONE
                drDados["infEmitIE"] = NFeProc.NFe.infNFe.dest.IE; //INSCRICAO ESTADUAL DESTINATARIO

                dsDanfe_000.Tables["tbDestinatario"].Rows.Add(drDados);

                // tbFaturaTitulo holds the payment indicator and, when present, the bill totals.
                drDados = dsDanfe_000.Tables["tbFaturaTitulo"].NewRow();

                drDados["NotaModeloN"] = 1;

                // An indPag value other than the three listed leaves TIPOINDPAG unset.
                switch (NFeProc.NFe.infNFe.ide.indPag)
	            {
                    case TNFeInfNFeIdeIndPag.Item0:
                        drDados["TIPOINDPAG"] = "0 - À vista";
                    break;
                    case TNFeInfNFeIdeIndPag.Item1:
                        drDados["TIPOINDPAG"] = "1 - A prazo";
                    break;
                    case TNFeInfNFeIdeIndPag.Item2:
                        drDados["TIPOINDPAG"] = "2 - Outros";
                    break;
	            }

                // Bill data needs both cobr and cobr.fat. Otherwise the row is added with only
                // NotaModeloN and the payment indicator.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        drDados["fatnFat"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        drDados["fatvOrig"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        // The bill discount goes to the column named TOTvDesc in this table.
                        drDados["TOTvDesc"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        drDados["fatvLiq"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }

                dsDanfe_000.Tables["tbFaturaTitulo"].Rows.Add(drDados);

                // tbFaturaDuplicata shows installments as up to eight multi-line strings, one line
                // per installment, split across two column sets.
                drDados = dsDanfe_000.Tables["tbFaturaDuplicata"].NewRow();

                //VFATURA DUPLICATA
                string nDup1, nroDup1, venc1, vDup1;
                string nDup2, nroDup2, venc2, vDup2;
                // All eight strings start empty, so the row shows blanks when there are no
                // installments or the layout is not portrait.
                nDup1 = ""; nroDup1 = ""; venc1 = ""; vDup1 = "";
                nDup2 = ""; nroDup2 = ""; venc2 = ""; vDup2 = "";


                drDados["NotaModeloN"] = 1;

                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // numparc is the 1-based installment counter, and it rises only for
                        // installments that are written.
                        int numparc = 1;
                        // The layout depends on tpImp: Item1, marked portrait, fills both column
                        // sets, and Item2, marked landscape, writes only dupl1.
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case TNFeInfNFeIdeTpImp.Item1: //RETRATO

                                foreach (TNFeInfNFeCobrDup dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    // At most 24 installments are shown. Once numparc passes 24
                                    // the rest are skipped, but each label still shows the full
                                    // total.
                                    if (numparc <= 24)
                                    {
                                        
                                        // Odd counters go to set 1 and even ones to set 2, which
                                        // gives two side-by-side columns. With three installments,
                                        // set 1 gets "1/3" and "3/3" and set 2 gets "2/3".
                                        if (numparc % 2 != 0)
                                        {
                                            // The label is counter/total, where total is
                                            // dup.Length. The post-increment writes the old value
                                            // and then moves on to the next installment.
                                            nDup1 = nDup1 + (numparc++) + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            nroDup1 = nroDup1 + dup.nDup + "\n";
                                            // An empty dVenc still adds a blank line, so the due
                                            // dates stay aligned with the other columns.
                                            venc1 = venc1 + ((dup.dVenc != "") ? System.Convert.ToDateTime(dup.dVenc).ToString("dd/MM/yyyy") : "") + "\n";
                                            vDup1 = vDup1 + String.Format("{0:#,##0.00}", Conversao.StringToDouble(dup.vDup)) + "\n";
                                        }
                                        else
                                        {
                                            // Even installments repeat the block above, but write
                                            // into the second column set.
                                            nDup2 = nDup2 + (numparc++) + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            nroDup2 = nroDup2 + dup.nDup + "\n";                                            
                                            venc2 = venc2 + ((dup.dVenc != "") ? System.Convert.ToDateTime(dup.dVenc).ToString("dd/MM/yyyy") : "") + "\n";
                                            vDup2 = vDup2 + String.Format("{0:#,##0.00}", Conversao.StringToDouble(dup.vDup)) + "\n";
                                        }
                                        
                                    }
                                }

                                // The columns are written once, after the loop, and each holds all
                                // of its lines joined by \n.
                                drDados["dupl1"] = nDup1;
                                drDados["nroDup1"] = nroDup1;
                                drDados["venc1"] = venc1;
                                drDados["vDup1"] = vDup1;
                                drDados["dupl2"] = nDup2;
                                drDados["nroDup2"] = nroDup2;
                                drDados["venc2"] = venc2;
                                drDados["vDup2"] = vDup2;

                                break;

                            case TNFeInfNFeIdeTpImp.Item2: //PAISAGEM
                                foreach (TNFeInfNFeCobrDup dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (numparc <= 24)
                                    {
                                        if (nDup1.Trim() != "")
                                        {
                                            nDup1 += " - ";
                                        }
                                    
                                    }
                                }

                                drDados["dupl1"] = nDup1;

                                break;
                            // Any other tpImp value leaves the installment columns unset.
                            default:
                                break;
                        }

                    }
                }

                // The installment row is added even when the invoice has no cobr.
                dsDanfe_000.Tables["tbFaturaDuplicata"].Rows.Add(drDados);

                //IMPOSTOS
                drDados = dsDanfe_000.Tables["tbFaturaImposto"].NewRow();

                drDados["NotaModeloN"] = 1;
                // The emitter's IM fills ISSQIM whether or not there are ISSQN totals.
                drDados["ISSQIM"] = NFeProc.NFe.infNFe.emit.IM;

                // Service tax values are written only when the ISSQNtot group exists. Here the
                // TOTvBC column holds the ISSQN base, not the ICMS one.
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
	                drDados["TOTvServ"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    drDados["TOTvBC"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    drDados["TOTvISS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }
                
                dsDanfe_000.Tables["tbFaturaImposto"].Rows.Add(drDados);

                ////TRANSPORTE
                drDados = dsDanfe_000.Tables["tbCabecalho3transportador"].NewRow();
                drDados["NotaModeloN"] = 1;

                // sTipoFrete stays empty for any modFrete value not listed below.
                string sTipoFrete = "";

                switch (NFeProc.NFe.infNFe.transp.modFrete)
                {
                    case TNFeInfNFeTranspModFrete.Item0:
                        sTipoFrete = "0-Por conta do emitente";
                        break;
                    case TNFeInfNFeTranspModFrete.Item1:
                        sTipoFrete = "1-Por conta do destinatário";
                        break;
                    case TNFeInfNFeTranspModFrete.Item2:
                        sTipoFrete = "2-Por conta de terceiros";
                        break;
                    case TNFeInfNFeTranspModFrete.Item9:
                        sTipoFrete = "9-Sem Frete";
                        break;
                }

                drDados["feteMOD"] = sTipoFrete;

                // Carrier fields need transporta. Without it, the row keeps only the freight mode,
                // vehicle and volume data.
                if (NFeProc.NFe.infNFe.transp.transporta != null)
                {
                    drDados["infEmitNOME"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                    
                    // The carrier's CNPJ or CPF is optional. When given, the same 14-character
                    // rule picks the mask.
                    if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                    {
                        sDado = NFeProc.NFe.infNFe.transp.transporta.Item;
                        drDados["infEmitCNPJ/CPF"] = (sDado.Trim().Length >= 14) ? Conversao.StringToCNPJ(sDado) : Conversao.StringToCPF(sDado);    
                    }
                    drDados["infEmitLGR"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    drDados["infEmitMUN"] = NFeProc.NFe.infNFe.transp.transporta.xMun;

                    // UFSpecified tells whether the UF element was present in the XML, because the
                    // enum field always holds some value. When it is false, infEmitUF stays unset.
                    if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                    {
                        drDados["infEmitUF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.UF);
                    }
                        
                    
                    drDados["infEmitIE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }

                // Only the first transport choice entry is checked here. If it is veicTransp, its
                // plate, RNTC and UF fill the Veic columns. Reboque entries were already listed in
                // the observations.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == ItemsChoiceType5.veicTransp)
                    {
                        drDados["VeicPlaca"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                        drDados["VeicRNTC"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                        drDados["VeicUF"] = Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF, Conversao.dropDownListTipoDado.UF);
                    }
                }


                // Each volume adds one line to each of six strings, so the columns line up row by
                // row in the report. Weights use three decimals, so 12.5 prints as 12,500.
                if (NFeProc.NFe.infNFe.transp.vol != null)
                {
                    string volQvol,volEsp,volMarca, volNvol, volpesoB, volpesoL;
                    volQvol = "";volEsp = "";volMarca = "";volNvol = "";volpesoB = "";volpesoL = "";


                    foreach (TNFeInfNFeTranspVol vol in NFeProc.NFe.infNFe.transp.vol)
                    {
                        volQvol = volQvol + vol.qVol + "\n";
                        volEsp = volEsp + vol.esp + "\n";
                        volMarca = volMarca + vol.marca + "\n";
                        volNvol = volNvol + vol.nVol + "\n";
                        volpesoB = volpesoB + String.Format("{0:#,##0.000}", Conversao.StringToDouble(vol.pesoB)) + "\n";
                        volpesoL = volpesoL + String.Format("{0:#,##0.000}", Conversao.StringToDouble(vol.pesoL))  + "\n";
                    }

                    drDados["volQvol"] = volQvol;
                    drDados["volEsp"] = volEsp;
                    drDados["volMarca"] = volMarca;
                    drDados["volNvol"] = volNvol;
                    drDados["volpesoB"] = volpesoB;
                    drDados["volpesoL"] = volpesoL;
                }

                // The carrier row is added after the freight, carrier, vehicle and volume data are
                // set.
                dsDanfe_000.Tables["tbCabecalho3transportador"].Rows.Add(drDados);
                

                // Adds one tbItensProdutosServ row for each det entry. sDado collects the
                // description: xProd first, then optional lines in order for ICMS ST, taxable unit
                // price, purchase order, extra info, medicine batches and vehicle details.
                foreach (TNFeInfNFeDet item in NFeProc.NFe.infNFe.det)
                {
                    drDados = dsDanfe_000.Tables["tbItensProdutosServ"].NewRow();
                    drDados["NotaModeloN"] = 1;
                    drDados["ItemCodigo"] = item.prod.cProd;
                    sDado = item.prod.xProd; //DESCRICAO DO PRODUTO

                    //ADICAO DA CLASSIFICAO FISCAL - NCM
                    drDados["ItemNCMSH"] = item.prod.NCM;
                    //ADICAO DA CFOP
                    drDados["ItemCFOP"] = Conversao.EnumToString(item.prod.CFOP);

                    drDados["ItemUn"] = item.prod.uCom;
                    // Quantity and unit price go through FormatarNumero, while the line total uses
                    // the fixed two-decimal pattern.
                    drDados["ItemQtde"] = FormatarNumero(item.prod.qCom);
                    drDados["ItemValUnitario"] = FormatarNumero(item.prod.vUnCom);
                    drDados["TOTvPROD"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(item.prod.vProd));
                    // The item discount is stored as the raw XML string, not reformatted.
                    drDados["TOTvDesc"] = item.prod.vDesc;
                    // A blank vTotTrib leaves the column empty.
                    drDados["TOTvTotTrib"] = (string.IsNullOrWhiteSpace(item.imposto.vTotTrib)) ? "" : String.Format("{0:#,##0.00}", Conversao.StringToDouble(item.imposto.vTotTrib));

                    // vBCST and vICMSST keep the formatted ST values of the matched ICMS group so
                    // the description can mention them below. They stay empty for groups that have
                    // no ST fields.
                    string vBCST = "";
                    string vICMSST = "";
                    string orig;                    

                    // Only the first entry of imposto.Items is checked for the ICMS group. Each
                    // branch compares the exact runtime type of the inner Item, so a derived type
                    // would match no branch, and the first match wins.
                    if (item.imposto.Items[0].GetType() == typeof(TNFeInfNFeDetImpostoICMS))
                    {
                        if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.CodigoNum);
                            // The origin code and the CST are joined into one column: if orig
                            // gives "0" and CST gives "00", the column reads "000".
                            drDados["ItemOrigemProduto"] = orig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["TOTvBC"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            drDados["ItemPICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            drDados["TOTvICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                        {
                            // ICMS10 fills the normal ICMS columns and the ST ones.
                            orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["ItemOrigemProduto"] = orig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["TOTvBC"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            drDados["ItemPICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            drDados["TOTvICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                            // ItemBCICMSST receives the ST tax value vICMSST, and TOTvBCST
                            // receives the ST base vBCST. Both values are also kept in the locals
                            // for the description.
                            drDados["ItemBCICMSST"] = vICMSST = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST));
                            drDados["TOTvBCST"] = vBCST = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                        {
                            // ICMS20 fills the base, rate and value, but no ST fields.
                            orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.CodigoNum);                            
                            drDados["ItemOrigemProduto"] = orig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["TOTvBC"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            drDados["ItemPICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            drDados["TOTvICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));                            
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                        {
                            // ICMS30 sets only the ST fields, with no normal base, rate or value.
                            orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["ItemOrigemProduto"] = orig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["ItemBCICMSST"] = vICMSST = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST));
                            drDados["TOTvBCST"] = vBCST = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST));
                            
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                        {
                            // ICMS40, and the other groups that set only ItemOrigemProduto, leave
                            // the base, rate and value columns unset.
                            orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["ItemOrigemProduto"] = orig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.CodigoNum);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                        {
                            orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["ItemOrigemProduto"] = orig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["TOTvBC"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            drDados["ItemPICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            drDados["TOTvICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                        {
                            orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["ItemOrigemProduto"] = orig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.CodigoNum);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                        {
                            orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["ItemOrigemProduto"] = orig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["TOTvBC"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            drDados["ItemPICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            drDados["TOTvICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                            drDados["ItemBCICMSST"] = vICMSST = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST));
                            drDados["TOTvBCST"] = vBCST = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST));                            
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                        {
                            orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["ItemOrigemProduto"] = orig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["TOTvBC"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            drDados["ItemPICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            drDados["TOTvICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                            drDados["ItemBCICMSST"] = vICMSST = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST));
                            drDados["TOTvBCST"] = vBCST = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSPart))
                        {
                            orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["ItemOrigemProduto"] = orig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["TOTvBC"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            drDados["ItemPICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            drDados["TOTvICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                            drDados["ItemBCICMSST"] = vICMSST = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST));
                            drDados["TOTvBCST"] = vBCST = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST));                            
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSST))
                        {
                            orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["ItemOrigemProduto"] = orig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.CodigoNum);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN101))
                        {
                            // The SN groups join CSOSN, not CST, after the origin code.
                            orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["ItemOrigemProduto"] = orig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.CodigoNum);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN102))
                        {
                            orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["ItemOrigemProduto"] = orig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.CodigoNum);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN201))
                        {
                            // SN201 and SN202 carry only ST fields beyond the code.
                            orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["ItemOrigemProduto"] = orig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["ItemBCICMSST"] = vICMSST = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST));
                            drDados["TOTvBCST"] = vBCST = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST));                            
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN202))
                        {
                            orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["ItemOrigemProduto"] = orig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["ItemBCICMSST"] = vICMSST = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST));
                            drDados["TOTvBCST"] = vBCST = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST));                            
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN500))
                        {
                            orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["ItemOrigemProduto"] = orig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.CodigoNum);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN900))
                        {
                            // SN900 fills every column, both normal and ST.
                            orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["ItemOrigemProduto"] = orig + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.CodigoNum);
                            drDados["TOTvBC"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                            drDados["ItemPICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                            drDados["TOTvICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                            drDados["ItemBCICMSST"] = vICMSST = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST));
                            drDados["TOTvBCST"] = vBCST = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST));
                        }
                        
                    }

                    // IPI is read only from the second imposto entry, and only when that entry is
                    // a TIpi whose Item is a TIpiIPITrib.
                    if (item.imposto.Items.Length > 1)
                    {
                        if (item.imposto.Items[1].GetType() == typeof(TIpi))
                        {
                            if (((TIpi)item.imposto.Items[1]).Item.GetType() == typeof(TIpiIPITrib))
                            {
                                drDados["TOTvIPI"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TIpiIPITrib)((TIpi)item.imposto.Items[1]).Item).vIPI));
                                // ItemsElementName and Items run in parallel. When the first name
                                // is vBC, ItemVlrIPI takes the second value, Items[1].
                                if (((TIpiIPITrib)((TIpi)item.imposto.Items[1]).Item).ItemsElementName != null)
                                {
                                    if (((TIpiIPITrib)((TIpi)item.imposto.Items[1]).Item).ItemsElementName[0] == ItemsChoiceType.vBC)
                                    {
                                        drDados["ItemVlrIPI"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TIpiIPITrib)((TIpi)item.imposto.Items[1]).Item).Items[1]));
                                    }
                                }            
                            }
                        }
                    }

                    // The ST line is added only when both values were set and neither is "0,00",
                    // the pt-BR zero from the format above. A base of 100,00 and a tax of 18,00
                    // give "BC ICMS S.T.  R$ 100,00 - ICMS S.T.  R$ 18,00".
                    if (vBCST != "" && vICMSST != "")
                    {
                        if (vBCST != "0,00" && vICMSST != "0,00")
                        {
                            sDado = sDado + "\n BC ICMS S.T.  R$ " + vBCST + " - ICMS S.T.  R$ " + vICMSST;
                        }                        
                    }

                    

                    // The commercial and taxable unit prices are compared as raw strings, so
                    // "10.00" and "10.0" count as different and the line is added.
                    if (item.prod.vUnCom != item.prod.vUnTrib)
                    {
                        sDado = sDado + "\n (Desc/Valor Unit. " + String.Format("{0:#,##0.00}", Conversao.StringToDouble(item.prod.vUnTrib)) + " POR "+ item.prod.uTrib;
                    }

                    // Purchase order and order item share one line when both exist. An order item
                    // on its own starts a new line.
                    if (!string.IsNullOrWhiteSpace(item.prod.xPed))
                    {
                        sDado = sDado + "\n" + " Ped.Compra: " + item.prod.xPed;
                    }

                    if (!string.IsNullOrWhiteSpace(item.prod.nItemPed))
                    {
                        if (string.IsNullOrWhiteSpace(item.prod.xPed))
                        {
                            sDado += "\n";
                        }
                        sDado = sDado + " Item: " + item.prod.nItemPed;
                    }

                    // Extra product info gets its label on a new line, and double newlines inside
                    // it are collapsed in one pass.
                    if (item.infAdProd != null)
                    {
                        if (item.infAdProd.Trim() != "")
                        {
                            sDado = sDado + "\n" + @"INFORMAÇÕES ADICIONAIS:" + item.infAdProd.Replace("\n\n", "\n");
                        }
                    }

                    //MEDICAMENTOS
                    if (item.prod.Items != null)
                    {
                        // The type of Items[0] decides the group. The foreach then casts each
                        // element, so all entries must be TNFeInfNFeDetProdMed or the cast throws.
                        // Each batch adds one line with lot, quantity, manufacture and expiry
                        // dates, and vPMC.
                        if (item.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            foreach (TNFeInfNFeDetProdMed med in item.prod.Items)
                            {
                                sDado = sDado + "\n Nº Lote: " + med.nLote + " Qtd.: " + String.Format("{0:#,##0.000}", Conversao.StringToDouble(med.qLote));
                                sDado = sDado + " Fab.: " + System.Convert.ToDateTime(med.dFab).ToString("dd/MM/yyyy");
                                sDado = sDado + " Val.: " + System.Convert.ToDateTime(med.dVal).ToString("dd/MM/yyyy");
                                sDado = sDado + " Valor Max. Cons.: " + String.Format("{0:#,##0.00}", Conversao.StringToDouble(med.vPMC));
                            }
                        }
                    }

                    //VEICULOS
                    if (item.prod.Items != null)
                    {
                        // Vehicle details come from Items[0] only.
                        if (item.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            TNFeInfNFeDetProdVeicProd veic = (TNFeInfNFeDetProdVeicProd) item.prod.Items[0];

                            string VeicCondicao, VeicTipoOp, VeicRestChassi;
                            VeicCondicao = ""; VeicTipoOp = ""; VeicRestChassi = "";

                            // Each switch maps a code to its label, and an unlisted value leaves
                            // the label empty.
                            switch (veic.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item1:
                                    VeicCondicao = "1-Acabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item2:
                                    VeicCondicao = "2-Inacabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item3:
                                    VeicCondicao = "3-Semi-acabado";
                                    break;
                            }

                            switch (veic.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                    VeicTipoOp = "0-Venda c/concessionária";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                    VeicTipoOp = "1-Faturamento direto";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                    VeicTipoOp = "2-Venda direta";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                    VeicTipoOp = "3-Outros";
                                    break;                                
                            }

                            switch (veic.tpRest)
                            {
                                case TNFeInfNFeDetProdVeicProdTpRest.Item0:
                                    VeicRestChassi = "Não há";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item1:
                                    VeicRestChassi = "Alienação Fiduciária";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item2:
                                    VeicRestChassi = "Arrendamento Mercantil";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item3:
                                    VeicRestChassi = "Reserva de Dômino";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item4:
                                    VeicRestChassi = "Penhor";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item9:
                                    VeicRestChassi = "Penhor";
                                    break;                               
                            }

                            // Vehicle fields are printed raw, a few to a line, in the order below.
                            sDado = sDado + "\n" + " Tipo: " + veic.tpVeic;
                            sDado = sDado + " Modelo: " + veic.cMod;                     
                            sDado = sDado + "\n" + " Ano Fab.: " + veic.anoFab; 
                            sDado = sDado + " Ano Mod.: " + veic.anoMod;
                            sDado = sDado + "\n" + " Chassi: " + veic.chassi;
                            sDado = sDado + " Nº. Motor: " + veic.nMotor;    
                            sDado = sDado + "\n" + " Série: " + veic.nSerie;
                            sDado = sDado + " CMT: " + veic.CMT;
                            sDado = sDado + " Pot: " + veic.pot;
                            sDado = sDado + " Cilind.: " + veic.cilin;
                            sDado = sDado + "\n" + " Peso Líquido: " + veic.pesoL;
                            sDado = sDado + " Peso Bruto: " + veic.pesoB;
                            sDado = sDado + "\n" + " Tipo Comb.: " + veic.tpComb;
                            sDado = sDado + " Distância Eixos: " + veic.dist;
                            sDado = sDado + "\n" + " Cor: " + veic.cCor;
                            sDado = sDado + " Descr. Cor: " + veic.xCor;
                            sDado = sDado + " Cod. Cor DENATRAN: " + veic.cCorDENATRAN;
                            sDado = sDado + "\n" + " Condição: " + VeicCondicao;
                            sDado = sDado + " VIN Condição NF: " + veic.VIN;
                            sDado = sDado + " Tipo Pintura: " + veic.tpPint;
                            sDado = sDado + "\n" + " Espécie: " + veic.espVeic;
                            sDado = sDado + " Tipo Op.: " + VeicTipoOp;
                            sDado = sDado + "\n" + " Lotação: " + veic.lota;
                            sDado = sDado + " Restrição: " + VeicRestChassi;
                            
                        }
                    }

                    // The finished description is stored and the row is added. The next item
                    // starts a new row and a new sDado from its own xProd.
                    drDados["Descricao"] = sDado;
                    dsDanfe_000.Tables["tbItensProdutosServ"].Rows.Add(drDados);
                }

                // Reached only when every section has succeeded.
                return dsDanfe_000;

            }
            catch (System.Exception excpt)
            {
                // Any failure, including a null in a required part of the invoice, is rethrown as
                // EvbeRen with the original as the inner exception. No partial data set is
                // returned.
                throw new EvbeRen("Erro na geração do DataSet para Crystal Report.", excpt, "NFeRetorno", "VallaTro", "geraDanfeDataSet");
            }
        }

    }
}
