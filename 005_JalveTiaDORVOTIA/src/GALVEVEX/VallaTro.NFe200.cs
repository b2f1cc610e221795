/*
 * Flattens one NF-e processing envelope (TNfeProc) into a dsDanfe dataset that a printed invoice
 * report reads. The single method, geraDanfeDataSet, reuses one DataRow variable: it creates a row
 * from a named table, fills it from one branch of the NFe tree, then adds it before moving to the
 * next table. The header, recipient, billing, instalment, service-tax and transport tables each
 * get exactly one row, even when their source element is absent. Each det item then gets one
 * PRODUTOINFO row, and its INFORMACAO text is built up from the item's tax, medicine and vehicle
 * data. Every exception raised while reading the tree or formatting a value is wrapped in an
 * EvbeRen.
 */
using System;
using QuaneVia;
using EnotaNFe.Modelos.MSEFAZ.PL_006s;
using System.Data;
using CrystalDecisions.CrystalReports.Engine;

namespace JalveTia.DORVOTIA.GALVEVEX
{
    public partial class VallaTro
    {
        /// <summary>
        /// Builds the dsDanfe that feeds the printed invoice. It adds one row each to CABECALH,
        /// DESTINAT, FATURA, DUPLICATA, CALCULOIS and TRANSPORT, plus one PRODUTOINFO row per item.
        /// logotipo is stored in the header row as given, and cliente may be null. The NFe must
        /// carry emit, dest, ide, total, transp and det, because these are dereferenced without
        /// checks. Any failure leaves the method as an EvbeRen.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, byte[] logotipo, Modelos.TClienteWebR cliente)
        {
            // The whole build sits in one try block, so a null element, a too-short string passed
            // to Insert or Substring, a bad date or a failed cast anywhere below ends in the
            // catch. No partially filled dataset is ever returned.
            try
            {
                // The loop counter is shared by the two key-spacing loops in the header section,
                // and each loop starts it again at 4.
                Int32 i;
                // Each table name used below must exist in the dsDanfe schema. Indexing Tables
                // with an unknown name gives null, and the NewRow call on it then throws.
                dsDanfe dataSet = new dsDanfe();
                DataRow drCabecalh;
                // NewRow only creates a row with the table's schema; the row does not belong to
                // the table until Rows.Add is called after all its columns are set.
                drCabecalh = dataSet.Tables["CABECALH"].NewRow();
                // The emitter's identifier is read from the single Item member, which holds either
                // a CPF or a CNPJ. If it is null, the Trim on the next line throws.
                string strCNPJ_CPF = NFeProc.NFe.infNFe.emit.Item;
                // The formatter is chosen by trimmed length: fewer than 14 characters goes through
                // StringToCPF, and 14 or more goes through StringToCNPJ. For example, an 11-digit
                // value is formatted as a CPF.
                drCabecalh["CNPJ"] = (strCNPJ_CPF.Trim().Length < 14 ? Conversao.StringToCPF(strCNPJ_CPF) : Conversao.StringToCNPJ(strCNPJ_CPF));
                drCabecalh["INSCRICAO"] = NFeProc.NFe.infNFe.emit.IE;
                drCabecalh["ST"] = NFeProc.NFe.infNFe.emit.IEST;
                drCabecalh["RAZAOSOCIAL"] = NFeProc.NFe.infNFe.emit.xNome;
                drCabecalh["ENDERECO"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // The number is prefixed with ", " so that it can sit right after the street on
                // the report; a blank number gives an empty cell. A null nro throws here, because
                // it is trimmed without a null check.
                drCabecalh["NUMERO"] = (NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "");
                drCabecalh["COMPLEMENTO"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                drCabecalh["BAIRRO"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                drCabecalh["CIDADE"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                // The state enum is turned into text in its Descricao form, while the ambiente,
                // emission type and NF type below use the Codigo form.
                drCabecalh["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.Descricao);
                // CEP and phone are only passed to the Conversao formatters when they have
                // non-whitespace content; otherwise the cell is set to an empty string. The phone
                // also gets a "TELEFONE: " label.
                drCabecalh["CEP"] = (!string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.emit.enderEmit.CEP) ? Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "");
                drCabecalh["TELEFONE"] = (!string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.emit.enderEmit.fone) ? "TELEFONE: " + Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "");
                // The notice stays blank only when a cliente is given and at least one of the
                // three ListaAplicacoes entries is not null. With a null cliente, or with all
                // three entries null, the fixed DANFE NFC-e text is printed.
                drCabecalh["AVISO"] = (cliente != null && (cliente.ListaAplicacoes["VallaTrow"] != null || cliente.ListaAplicacoes["DanfeNFCe"] != null || cliente.ListaAplicacoes["DanfeSatCFe"] != null) ? "" : "DANFE Formato DANFE NFC-e");
                // Every table row built here is marked as one copy (VIAS = 1).
                drCabecalh["VIAS"] = 1;
                // The NF number is left-padded with zeros to nine characters and then cut into
                // three groups of three. For example, "1234" becomes "000001234" and then
                // "000.001.234". A number longer than nine characters keeps only its first nine in
                // the printed value.
                string nNF = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                drCabecalh["NOTAFISCAL"] = nNF.Substring(0, 3) + "." + nNF.Substring(3, 3) + "." + nNF.Substring(6, 3);
                // The series is padded to three characters, so "1" prints as "001".
                drCabecalh["SERIE"] = (NFeProc.NFe.infNFe.ide.serie).PadLeft(3, '0');
                drCabecalh["AMBIENTE"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.Codigo);
                drCabecalh["TIPOEMISSAO"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.Codigo);
                drCabecalh["TIPONF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.Codigo);
                // The authorization cell combines the protocol number and its receipt timestamp,
                // and it is left empty when the envelope has no protNFe.
                drCabecalh["AUT"] = (NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " - " + NFeProc.protNFe.infProt.dhRecbto.ToString());
                // GerarChave builds a key string from the NFe. The loop then inserts spaces into
                // that string for display.
                string Codigo = GerarChave(NFeProc.NFe);
                // Spaces go in at indices 4, 9, 14 and so on up to 39, which is eight insertions.
                // Each insertion shifts the text by one, so the step of 5 lands after every fourth
                // original character. The key must be at least 32 characters long, or the last
                // Insert throws.
                for (i = 4; i < 42; i += 5) Codigo = Codigo.Insert(i, " ");
                drCabecalh["CODIGOBARRA"] = Codigo;
                drCabecalh["NATUREZAOP"] = NFeProc.NFe.infNFe.ide.natOp;
                // The emission date string goes through Convert.ToDateTime and is printed as
                // day/month/year. This parse depends on the current culture, and an unparsable
                // value throws and is wrapped.
                drCabecalh["DATAEMISSAO"] = Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dEmi).ToString("dd/MM/yyyy");
                // A blank departure date prints as empty. The departure time on the next line is
                // copied as raw text.
                drCabecalh["DATASAIDA"] = (string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dSaiEnt).ToString("dd/MM/yyyy"));
                drCabecalh["HORASAIDA"] = NFeProc.NFe.infNFe.ide.hSaiEnt;
                // Replace removes every "NFe" occurrence in the Id, not only a leading one. The
                // result is the digit string that is spaced below.
                string Codigo2 = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                // This loop inserts at indices 4 through 49, ten insertions in all. With a
                // 44-character Id remainder, it gives eleven groups of four separated by single
                // spaces. The remainder must be at least 40 characters long, or the tenth Insert
                // throws.
                for (i = 4; i < 50; i += 5) Codigo2 = Codigo2.Insert(i, " ");
                drCabecalh["CODIGOBARRA1"] = Codigo2;
                // Every money total is parsed with StringToDouble and formatted with "n", which
                // uses the current culture's group separator and default decimal count.
                drCabecalh["BASEICMS"] = string.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                drCabecalh["VALORICMS"] = string.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                drCabecalh["BASEICMSST"] = string.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                drCabecalh["VALORICMSST"] = string.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                drCabecalh["VALORPRODUTO"] = string.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                drCabecalh["VALORFRETE"] = string.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                drCabecalh["VALORSEGURO"] = string.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                drCabecalh["VALORDESCONTO"] = string.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                drCabecalh["VALORDESPESA"] = string.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                drCabecalh["VALORIPI"] = string.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                drCabecalh["VALORNOTA"] = string.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                // The logo bytes are stored unchanged; a null logotipo leaves a null in the cell.
                drCabecalh["LOGO"] = logotipo;
                // The free-text block starts from infCpl, or from an empty string when infAdic is
                // absent.
                string GeraInfoCompl = (NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl : "");
                // Delivery and pickup addresses are appended directly after the previous text,
                // with no separator before their labels. Their parts are joined with " - ", and
                // the state is given in its Descricao form.
                GeraInfoCompl = GeraInfoCompl + (NFeProc.NFe.infNFe.entrega == null ? "" : "LOCAL DE ENTREGA: " + NFeProc.NFe.infNFe.entrega.xLgr + " - " + NFeProc.NFe.infNFe.entrega.nro + " - " + NFeProc.NFe.infNFe.entrega.xCpl + " - " + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.Descricao));
                GeraInfoCompl = GeraInfoCompl + (NFeProc.NFe.infNFe.retirada == null ? "" : "LOCAL DE RETIRADA: " + NFeProc.NFe.infNFe.retirada.xLgr + " - " + NFeProc.NFe.infNFe.retirada.nro + " - " + NFeProc.NFe.infNFe.retirada.xCpl + " - " + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.Descricao));
                // The tax authority's note is added only when both infAdic and its infAdFisco are
                // present.
                GeraInfoCompl = GeraInfoCompl + (NFeProc.NFe.infNFe.infAdic != null ?
                                                    (NFeProc.NFe.infNFe.infAdic.infAdFisco != null ?
                                                                        "OBSERVAÇÃO DO FISCO: " + NFeProc.NFe.infNFe.infAdic.infAdFisco :
                                                                        "") : "");
                // Pipe characters in the assembled text are replaced by "; ", so a "|" in infCpl
                // shows as a separator on the report.
                drCabecalh["INFOCOMPLEMENTAR"] = GeraInfoCompl.Replace("|", "; ");
                dataSet.Tables["CABECALH"].Rows.Add(drCabecalh);
                // The same row variable is reused for the recipient table, and it no longer refers
                // to the header row, which is already added.
                drCabecalh = dataSet.Tables["DESTINAT"].NewRow();
                drCabecalh["VIAS"] = 1;
                strCNPJ_CPF = NFeProc.NFe.infNFe.dest.Item;
                // This uses the same length split as the emitter, written the other way round: 14
                // or more trimmed characters means CNPJ, and anything shorter means CPF. A null
                // dest.Item throws on Trim.
                drCabecalh["CNPJ"] = (strCNPJ_CPF.Trim().Length >= 14 ? Conversao.StringToCNPJ(strCNPJ_CPF) : Conversao.StringToCPF(strCNPJ_CPF));
                drCabecalh["RAZAOSOCIAL"] = NFeProc.NFe.infNFe.dest.xNome;
                // Unlike the emitter, the recipient address joins street, number and complement
                // into one cell. Null or blank parts are skipped and the others are joined with
                // single spaces, so street "RUA A", number "10" and a blank complement give "RUA A
                // 10".
                string Endereco = (NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "");
                Endereco = Endereco + (NFeProc.NFe.infNFe.dest.enderDest.nro != null ? (NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? " " + NFeProc.NFe.infNFe.dest.enderDest.nro : "") : "");
                Endereco = Endereco + (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? (NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "") : "");
                drCabecalh["ENDERECO"] = Endereco;
                drCabecalh["BAIRRO"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                drCabecalh["CIDADE"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                drCabecalh["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.Descricao);
                // CEP and phone are passed to the formatters without the blank check used for the
                // emitter, so the formatters receive null or empty values as they are.
                drCabecalh["CEP"] = Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                drCabecalh["TELEFONE"] = Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                drCabecalh["INSCRICAO"] = NFeProc.NFe.infNFe.dest.IE;
                dataSet.Tables["DESTINAT"].Rows.Add(drCabecalh);
                // The billing row is always added, even without cobr, so the report always finds
                // one FATURA row.
                drCabecalh = dataSet.Tables["FATURA"].NewRow();
                drCabecalh["VIAS"] = 1;
                // Only the three known payment indicators fill FORMAPAGAMENTO, and any other value
                // leaves the column unset.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0: drCabecalh["FORMAPAGAMENTO"] = "PAGAMENTO À VISTA"; break;
                    case TNFeInfNFeIdeIndPag.Item1: drCabecalh["FORMAPAGAMENTO"] = "PAGAMENTO A PRAZO"; break;
                    case TNFeInfNFeIdeIndPag.Item2: drCabecalh["FORMAPAGAMENTO"] = "OUTROS"; break;
                }
                // The invoice number and its original, discount and net amounts are filled only
                // when both cobr and its fat element exist.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        drCabecalh["NUMERO"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        drCabecalh["VALOR"] = string.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        drCabecalh["DESCONTO"] = string.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        drCabecalh["LIQUIDO"] = string.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }
                dataSet.Tables["FATURA"].Rows.Add(drCabecalh);
                // One DUPLICATA row carries all instalments as joined text rather than one row per
                // instalment.
                drCabecalh = dataSet.Tables["DUPLICATA"].NewRow();
                string Parcela = "";
                string Numero = "";
                string Data = "";
                string Valor = "";
                // The counter starts at 1 and is only incremented inside the cap check. Once the
                // cap is passed, the rest of the loop does nothing, and later instalments are
                // skipped but still counted in dup.Length.
                Int32 cont = 1;
                drCabecalh["VIAS"] = 1;
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if ((NFeProc.NFe.infNFe.cobr.dup != null))
                    {
                        // The print-layout indicator tpImp chooses how the instalments are laid
                        // out. Any value other than Item0 or Item1 leaves the instalment columns
                        // empty.
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            // In layout Item0, instalment data goes into four parallel columns
                            // whose entries are each followed by two spaces, so the report can
                            // line them up by position. At most ten instalments are listed.
                            case TNFeInfNFeIdeTpImp.Item0:
                                foreach (TNFeInfNFeCobrDup a in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (cont <= 10)
                                    {
                                        // The instalment label is the position over the total
                                        // count. With 12 duplicates, the labels run "1 / 12"
                                        // through "10 / 12", and the last two instalments are
                                        // skipped.
                                        Parcela += cont++ + " / " + NFeProc.NFe.infNFe.cobr.dup.Length + "  ";
                                        Numero += a.nDup + "  ";
                                        // An empty due date leaves a blank entry but still adds
                                        // the two-space separator, so the columns stay aligned.
                                        Data += (a.dVenc != "" ? Convert.ToDateTime(a.dVenc).ToString("dd/MM/yyyy") : "") + "  ";
                                        Valor += string.Format("{0:n}", Conversao.StringToDouble(a.vDup)) + "  ";
                                    }
                                }
                                drCabecalh["TITULO"] = Parcela;
                                drCabecalh["NUMERO"] = Numero;
                                drCabecalh["DATA"] = Data;
                                drCabecalh["VALOR"] = Valor;
                                break;
                            // In layout Item1, each instalment becomes one run of "position/total
                            // number date value", written to TITULO only. Up to twenty runs are
                            // separated by two spaces, and no separator is put before the first
                            // one.
                            case TNFeInfNFeIdeTpImp.Item1:
                                foreach (TNFeInfNFeCobrDup a in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (cont <= 20)
                                    {
                                        if (Parcela.Trim() != "") Parcela += "  ";
                                        Parcela += cont++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " " + a.nDup + " " + (a.dVenc != "" ? Convert.ToDateTime(a.dVenc).ToString("dd/MM/yyyy") : "") + " " + string.Format("{0:n}", Conversao.StringToDouble(a.vDup));
                                    }
                                }
                                drCabecalh["TITULO"] = Parcela;
                                break;
                        }
                    }
                }
                // The instalment row is added whether or not cobr or dup exist.
                dataSet.Tables["DUPLICATA"].Rows.Add(drCabecalh);
                drCabecalh = dataSet.Tables["CALCULOIS"].NewRow();
                drCabecalh["VIAS"] = 1;
                // The service-tax fields and the emitter's municipal registration are filled only
                // when the totals carry ISSQNtot. Otherwise the row holds just VIAS.
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    drCabecalh["INSCRICAOMUNICIPAL"] = NFeProc.NFe.infNFe.emit.IM;
                    drCabecalh["VALORSERVICO"] = string.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    drCabecalh["BASEISSQN"] = string.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    drCabecalh["VALORISSQN"] = string.Format("{0:n}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }
                dataSet.Tables["CALCULOIS"].Rows.Add(drCabecalh);
                drCabecalh = dataSet.Tables["TRANSPORT"].NewRow();
                drCabecalh["VIAS"] = 1;
                string sModalidade = "";
                // Four freight modes map to labelled text, and any other value leaves the column
                // as an empty string.
                switch (NFeProc.NFe.infNFe.transp.modFrete)
                {
                    case TNFeInfNFeTranspModFrete.Item0: sModalidade = "0 - POR CONTA DO EMITENTE"; break;
                    case TNFeInfNFeTranspModFrete.Item1: sModalidade = "1 - POR CONTA DO DESTINATÁRIO/REMETENTE"; break;
                    case TNFeInfNFeTranspModFrete.Item2: sModalidade = "2 - POR CONTA DE TERCEIROS"; break;
                    case TNFeInfNFeTranspModFrete.Item9: sModalidade = "9 - SEM FRETE"; break;
                }
                drCabecalh["MODALIDADEFRETE"] = sModalidade;
                // Carrier details are filled only when transporta exists. Inside that block, the
                // identifier and state are each checked again before use.
                if (NFeProc.NFe.infNFe.transp.transporta != null)
                {
                    drCabecalh["RAZAOSOCIAL"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                    if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                    {
                        strCNPJ_CPF = NFeProc.NFe.infNFe.transp.transporta.Item;
                        // The carrier identifier uses the same 14-character split between CNPJ and
                        // CPF as the other parties.
                        drCabecalh["CNPJ"] = (strCNPJ_CPF.Trim().Length >= 14 ? Conversao.StringToCNPJ(strCNPJ_CPF) : Conversao.StringToCPF(strCNPJ_CPF));
                    }
                    drCabecalh["ENDERECO"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    drCabecalh["CIDADE"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                    // The state is written only when UFSpecified is set, because the enum's
                    // default value would otherwise look like a real state.
                    if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                    {
                        drCabecalh["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.Descricao);
                    }
                    drCabecalh["INSCRICAO"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }
                // Only the first transport choice element is examined. When its name is
                // veicTransp, Items[0] is cast to TVeiculo for plate, RNTC and plate state.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    // This assumes ItemsElementName is not null and runs parallel to Items. If it
                    // is null or empty, an exception is thrown and wrapped.
                    if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == ItemsChoiceType5.veicTransp)
                    {
                        drCabecalh["PLACA"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                        drCabecalh["RNTC"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                        drCabecalh["UFPLACA"] = Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF, Conversao.dropDownListTipoDado.Descricao);
                    }
                }
                // Only the first volume is printed. An empty vol array throws on vol[0] and is
                // wrapped.
                if (NFeProc.NFe.infNFe.transp.vol != null)
                {
                    drCabecalh["QUANTIDADE"] = NFeProc.NFe.infNFe.transp.vol[0].qVol;
                    drCabecalh["ESPECIE"] = NFeProc.NFe.infNFe.transp.vol[0].esp;
                    drCabecalh["MARCA"] = NFeProc.NFe.infNFe.transp.vol[0].marca;
                    drCabecalh["NUMERO"] = NFeProc.NFe.infNFe.transp.vol[0].nVol;
                    // Weights are formatted with three decimals, unlike the two used for money.
                    drCabecalh["PESOBRUTO"] = string.Format("{0:n3}", Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoB));
                    drCabecalh["PESOTLIQUIDO"] = string.Format("{0:n3}", Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoL));
                }
                dataSet.Tables["TRANSPORT"].Rows.Add(drCabecalh);
                // Every det item produces one PRODUTOINFO row. A null det throws at the foreach
                // and is wrapped.
                foreach (TNFeInfNFeDet NFeProdutos in NFeProc.NFe.infNFe.det)
                {
                    drCabecalh = dataSet.Tables["PRODUTOINFO"].NewRow();
                    drCabecalh["VIAS"] = 1;
                    drCabecalh["CODIGO"] = NFeProdutos.prod.cProd;
                    // The address variable is reused here as the product description buffer. It
                    // starts from the product name, collects tax, unit, extra-info, medicine and
                    // vehicle notes below, and is written to INFORMACAO at the end.
                    Endereco = NFeProdutos.prod.xProd;
                    drCabecalh["NCM"] = NFeProdutos.prod.NCM;
                    drCabecalh["CFOP"] = Conversao.EnumToString(NFeProdutos.prod.CFOP);
                    drCabecalh["UNIDADE"] = NFeProdutos.prod.uCom;
                    // Quantity and unit price use four decimals, and the line total uses the
                    // default. The string "{0:n" + 4 + "}" evaluates to "{0:n4}".
                    drCabecalh["QUANTIDADE"] = string.Format("{0:n4}", Conversao.StringToDouble(NFeProdutos.prod.qCom));
                    drCabecalh["PRECOUNITARIO"] = string.Format("{0:n" + 4 + "}", Conversao.StringToDouble(NFeProdutos.prod.vUnCom));
                    drCabecalh["VALORPRODUTO"] = string.Format("{0:n}", Conversao.StringToDouble(NFeProdutos.prod.vProd));
                    // The item discount is copied as raw text, without parsing or formatting.
                    drCabecalh["DESCONTO"] = NFeProdutos.prod.vDesc;
                    // These two strings stay empty unless the SN900 branch below fills them, and
                    // the reduction note after the tax section depends on them.
                    String sValorOper, sBaseOper;
                    sValorOper = "";
                    sBaseOper = "";
                    // The first tax item is assumed to be ICMS, and it is matched by exact type.
                    // An empty Items array throws, and a non-ICMS first item skips the whole ICMS
                    // chain.
                    if (NFeProdutos.imposto.Items[0].GetType() == typeof(TNFeInfNFeDetImpostoICMS))
                    {
                        // The ICMS group is found by exact runtime type in a chain of comparisons.
                        // The first match wins, and a group type not listed leaves all tax columns
                        // unset.
                        if (((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            TNFeInfNFeDetImpostoICMSICMS00 Imposto;
                            Imposto = (TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item;
                            String Origem = Conversao.EnumToString(Imposto.orig, Conversao.dropDownListTipoDado.Codigo);
                            // The CST cell is the origin code directly followed by the CST code,
                            // with no separator, each taken in its Codigo form.
                            drCabecalh["CST"] = Origem + Conversao.EnumToString(Imposto.CST, Conversao.dropDownListTipoDado.Codigo);
                            drCabecalh["BASEICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.vBC));
                            drCabecalh["ALIQUOTAICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.pICMS));
                            drCabecalh["VALORICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.vICMS));
                        }
                        else
                            if (((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                            {
                                TNFeInfNFeDetImpostoICMSICMS10 Imposto;
                                Imposto = (TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item;

                                String Origem = Conversao.EnumToString(Imposto.orig, Conversao.dropDownListTipoDado.Codigo);
                                drCabecalh["CST"] = Origem + Conversao.EnumToString(Imposto.CST, Conversao.dropDownListTipoDado.Codigo);
                                drCabecalh["BASEICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.vBC));
                                drCabecalh["ALIQUOTAICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.pICMS));
                                drCabecalh["VALORICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.vICMS));
                            }
                        else
                                if (((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                                {
                                    TNFeInfNFeDetImpostoICMSICMS20 Imposto;
                                    Imposto = (TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item;
                                    String Origem = Conversao.EnumToString(Imposto.orig, Conversao.dropDownListTipoDado.Codigo);
                                    drCabecalh["CST"] = Origem + Conversao.EnumToString(Imposto.CST, Conversao.dropDownListTipoDado.Codigo);
                                    drCabecalh["BASEICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.vBC));
                                    drCabecalh["ALIQUOTAICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.pICMS));
                                    drCabecalh["VALORICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.vICMS));
                                }
                                else
                                    if (((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                                    {
                                        TNFeInfNFeDetImpostoICMSICMS30 Imposto;
                                        Imposto = (TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item;
                                        String Origem = Conversao.EnumToString(Imposto.orig, Conversao.dropDownListTipoDado.Codigo);
                                        // For this group, only the CST is printed; base, rate and
                                        // value stay unset. The same holds for groups 40, 60, ST,
                                        // SN101, SN102, SN201, SN202 and SN500.
                                        drCabecalh["CST"] = Origem + Conversao.EnumToString(Imposto.CST, Conversao.dropDownListTipoDado.Codigo);
                                    }
                                    else
                                        if (((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                                        {
                                            TNFeInfNFeDetImpostoICMSICMS40 Imposto;
                                            Imposto = (TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item;
                                            String Origem = Conversao.EnumToString(Imposto.orig, Conversao.dropDownListTipoDado.Codigo);
                                            drCabecalh["CST"] = Origem + Conversao.EnumToString(Imposto.CST, Conversao.dropDownListTipoDado.Codigo);
                                        }
                                        else
                                            if (((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                                            {
                                                TNFeInfNFeDetImpostoICMSICMS51 Imposto;
                                                Imposto = (TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item;
                                                String Origem = Conversao.EnumToString(Imposto.orig, Conversao.dropDownListTipoDado.Codigo);
                                                drCabecalh["CST"] = Origem + Conversao.EnumToString(Imposto.CST, Conversao.dropDownListTipoDado.Codigo);
                                                drCabecalh["BASEICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.vBC));
                                                drCabecalh["ALIQUOTAICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.pICMS));
                                                drCabecalh["VALORICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.vICMS));
                                            }
                                            else
                                                if (((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                                                {
                                                    TNFeInfNFeDetImpostoICMSICMS60 Imposto;
                                                    Imposto = (TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item;
                                                    String Origem = Conversao.EnumToString(Imposto.orig, Conversao.dropDownListTipoDado.Codigo);
                                                    drCabecalh["CST"] = Origem + Conversao.EnumToString(Imposto.CST, Conversao.dropDownListTipoDado.Codigo);
                                                }
                                                else
                                                    if (((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                                                    {
                                                        TNFeInfNFeDetImpostoICMSICMS70 Imposto;
                                                        Imposto = (TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item;
                                                        String Origem = Conversao.EnumToString(Imposto.orig, Conversao.dropDownListTipoDado.Codigo);
                                                        drCabecalh["CST"] = Origem + Conversao.EnumToString(Imposto.CST, Conversao.dropDownListTipoDado.Codigo);
                                                        drCabecalh["BASEICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.vBC));
                                                        drCabecalh["ALIQUOTAICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.pICMS));
                                                        drCabecalh["VALORICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.vICMS));
                                                    }
                                                    else
                                                        if (((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                                                        {
                                                            TNFeInfNFeDetImpostoICMSICMS90 Imposto;
                                                            Imposto = (TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item;
                                                            String Origem = Conversao.EnumToString(Imposto.orig, Conversao.dropDownListTipoDado.Codigo);
                                                            drCabecalh["CST"] = Origem + Conversao.EnumToString(Imposto.CST, Conversao.dropDownListTipoDado.Codigo);
                                                            drCabecalh["BASEICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.vBC));
                                                            drCabecalh["ALIQUOTAICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.pICMS));
                                                            drCabecalh["VALORICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.vICMS));
                                                        }
                                                        else
                                                            if (((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSPart))
                                                            {
                                                                TNFeInfNFeDetImpostoICMSICMSPart Imposto;
                                                                Imposto = (TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item;
                                                                String Origem = Conversao.EnumToString(Imposto.orig, Conversao.dropDownListTipoDado.Codigo);
                                                                drCabecalh["CST"] = Origem + Conversao.EnumToString(Imposto.CST, Conversao.dropDownListTipoDado.Codigo);
                                                                drCabecalh["BASEICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.vBC));
                                                                drCabecalh["ALIQUOTAICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.pICMS));
                                                                drCabecalh["VALORICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.vICMS));
                                                            }
                                                            else
                                                                if (((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSST))
                                                                {
                                                                    TNFeInfNFeDetImpostoICMSICMSST Imposto;
                                                                    Imposto = (TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item;
                                                                    String Origem = Conversao.EnumToString(Imposto.orig, Conversao.dropDownListTipoDado.Codigo);
                                                                    drCabecalh["CST"] = Origem + Conversao.EnumToString(Imposto.CST, Conversao.dropDownListTipoDado.Codigo);
                                                                }
                                                                else
                                                                    if (((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN101))
                                                                    {
                                                                        TNFeInfNFeDetImpostoICMSICMSSN101 Imposto;
                                                                        Imposto = (TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item;
                                                                        String Origem = Conversao.EnumToString(Imposto.orig, Conversao.dropDownListTipoDado.Codigo);
                                                                        // For the SN groups, the CSOSN code takes the place
                                                                        // of the CST after the origin, in the same CST
                                                                        // column.
                                                                        drCabecalh["CST"] = Origem + Conversao.EnumToString(Imposto.CSOSN, Conversao.dropDownListTipoDado.Codigo);
                                                                    }
                                                                    else
                                                                        if (((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN102))
                                                                        {
                                                                            TNFeInfNFeDetImpostoICMSICMSSN102 Imposto;
                                                                            Imposto = (TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item;
                                                                            String Origem = Conversao.EnumToString(Imposto.orig, Conversao.dropDownListTipoDado.Codigo);
                                                                            drCabecalh["CST"] = Origem + Conversao.EnumToString(Imposto.CSOSN, Conversao.dropDownListTipoDado.Codigo);
                                                                        }
                                                                        else
                                                                            if (((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN201))
                                                                            {
                                                                                TNFeInfNFeDetImpostoICMSICMSSN201 Imposto;
                                                                                Imposto = (TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item;
                                                                                String Origem = Conversao.EnumToString(Imposto.orig, Conversao.dropDownListTipoDado.Codigo);
                                                                                drCabecalh["CST"] = Origem + Conversao.EnumToString(Imposto.CSOSN, Conversao.dropDownListTipoDado.Codigo);
                                                                            }
                                                                            else
                                                                                if (((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN202))
                                                                                {
                                                                                    TNFeInfNFeDetImpostoICMSICMSSN202 Imposto;
                                                                                    Imposto = (TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item;
                                                                                    String Origem = Conversao.EnumToString(Imposto.orig, Conversao.dropDownListTipoDado.Codigo);
                                                                                    drCabecalh["CST"] = Origem + Conversao.EnumToString(Imposto.CSOSN, Conversao.dropDownListTipoDado.Codigo);
                                                                                }
                                                                                else
                                                                                    if (((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN500))
                                                                                    {
                                                                                        TNFeInfNFeDetImpostoICMSICMSSN500 Imposto;
                                                                                        Imposto = (TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item;
                                                                                        String Origem = Conversao.EnumToString(Imposto.orig, Conversao.dropDownListTipoDado.Codigo);
                                                                                        drCabecalh["CST"] = Origem + Conversao.EnumToString(Imposto.CSOSN, Conversao.dropDownListTipoDado.Codigo);
                                                                                    }
                                                                                    else
                                                                                        if (((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN900))
                                                                                        {
                                                                                            // SN900 is the only branch that also fills the
                                                                                            // BASECSONICMS and VALORCSONICMS columns. The
                                                                                            // assignment expressions copy the same formatted
                                                                                            // text into sBaseOper and sValorOper for the note
                                                                                            // below.
                                                                                            TNFeInfNFeDetImpostoICMSICMSSN900 Imposto;
                                                                                            Imposto = (TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)NFeProdutos.imposto.Items[0]).Item;
                                                                                            String Origem = Conversao.EnumToString(Imposto.orig, Conversao.dropDownListTipoDado.Codigo);
                                                                                            drCabecalh["CST"] = Origem + Conversao.EnumToString(Imposto.CSOSN, Conversao.dropDownListTipoDado.Codigo);
                                                                                            drCabecalh["BASEICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.vBC));
                                                                                            drCabecalh["ALIQUOTAICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.pICMS));
                                                                                            drCabecalh["VALORICMS"] = string.Format("{0:n}", Conversao.StringToDouble(Imposto.vICMS));
                                                                                            drCabecalh["BASECSONICMS"] = (sBaseOper = string.Format("{0:n}", Conversao.StringToDouble(Imposto.vBCST)));
                                                                                            drCabecalh["VALORCSONICMS"] = (sValorOper = string.Format("{0:n}", Conversao.StringToDouble(Imposto.vICMSST)));
                                                                                        }
                    }
                    // IPI is looked for only at position 1 of the tax items. It is read only when
                    // that item is exactly TNFeInfNFeDetImpostoIPI and its inner item is exactly
                    // IPITrib.
                    if (NFeProdutos.imposto.Items.Length > 1)
                    {
                        if (NFeProdutos.imposto.Items[1].GetType() == typeof(TNFeInfNFeDetImpostoIPI))
                        {
                            if (((TNFeInfNFeDetImpostoIPI)NFeProdutos.imposto.Items[1]).Item.GetType() == typeof(TNFeInfNFeDetImpostoIPIIPITrib))
                            {
                                drCabecalh["VALORIPI"] = string.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)NFeProdutos.imposto.Items[1]).Item).vIPI));
                                // The rate is taken from the second element of the IPITrib choice
                                // arrays, and only when that element is named pIPI. If
                                // ItemsElementName has fewer than two entries, an exception is
                                // thrown and wrapped.
                                if (((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)NFeProdutos.imposto.Items[1]).Item).ItemsElementName != null)
                                {
                                    if (((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)NFeProdutos.imposto.Items[1]).Item).ItemsElementName[1] == ItemsChoiceType.pIPI)
                                    {
                                        drCabecalh["ALIQUOTAIPI"] = string.Format("{0:n}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)NFeProdutos.imposto.Items[1]).Item).Items[1]));
                                    }
                                }
                            }
                        }
                    }
                    // The reduction note is appended only when both captured strings are non-empty
                    // and differ from the literal "0.00". These strings come from a
                    // culture-formatted value, and the note is added right after the existing text
                    // with no separator.
                    if (sValorOper != "")
                        if (sBaseOper != "")
                            if (sValorOper != "0.00" && sBaseOper != "0.00") Endereco = Endereco + "REDUÇÃO ICMS NA OPERAÇÃO BC: " + sBaseOper + " ALIQ:" + sValorOper;
                    // Commercial and taxable unit prices are compared as raw strings, so "10.00"
                    // and "10.0" count as different. Whenever they differ, the taxable unit price
                    // and unit are appended.
                    if (NFeProdutos.prod.vUnCom != NFeProdutos.prod.vUnTrib)
                    {
                        Endereco = Endereco + "VL.UNITARIO: " + string.Format("{0:n" + 4 + "}", Conversao.StringToDouble(NFeProdutos.prod.vUnTrib)) + " POR " + NFeProdutos.prod.uTrib;
                    }
                    if (NFeProdutos.infAdProd != null)
                    {
                        if (NFeProdutos.infAdProd.Trim() != "")
                        {
                            // Extra product info is added after a "|" marker. Only the pipes
                            // inside the info text are replaced by "; ", so the leading marker
                            // stays in the text.
                            Endereco = Endereco + "|INFORMACAO ADICIONAL DO PRODUTO: " + NFeProdutos.infAdProd.Replace("|", "; ");
                        }
                    }
                    if (NFeProdutos.prod.Items != null)
                    {
                        // The type of the first prod item decides the medicine path. The foreach
                        // then casts every element to TNFeInfNFeDetProdMed, so a mixed array
                        // throws InvalidCast, which is wrapped.
                        if (NFeProdutos.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            String QuantidadeSPP = "";
                            String NumeroLoteSPP = "";
                            foreach (TNFeInfNFeDetProdMed Teste in NFeProdutos.prod.Items)
                            {
                                // Consumer prices and lot numbers are collected into
                                // two-space-separated lists for their own columns. Each lot's full
                                // details are appended to the description as well.
                                QuantidadeSPP = QuantidadeSPP + string.Format("{0:n}", Conversao.StringToDouble(Teste.vPMC)) + "  ";
                                NumeroLoteSPP = NumeroLoteSPP + Teste.nLote + "  ";
                                // Manufacturing and expiry dates pass through Convert.ToDateTime,
                                // so an unparsable date on any lot fails the whole build.
                                Endereco = Endereco + "NRLOTE: " + Teste.nLote
                                            + " QTLOTE: " + string.Format("{0:n3}", Conversao.StringToDouble(Teste.qLote))
                                            + " FABRIC: " + Convert.ToDateTime(Teste.dFab).ToString("dd/MM/yyyy")
                                            + " VALIDADE: " + Convert.ToDateTime(Teste.dVal).ToString("dd/MM/yyyy")
                                            + " PMC: " + string.Format("{0:n}", Conversao.StringToDouble(Teste.vPMC));
                            }
                            drCabecalh["PRECOCONSUMIDOR"] = QuantidadeSPP;
                            drCabecalh["LOTE"] = NumeroLoteSPP;
                        }
                    }
                    // This check is separate from the medicine check, but only one of the two can
                    // match, because both test the same Items[0].
                    if (NFeProdutos.prod.Items != null)
                    {
                        if (NFeProdutos.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            TNFeInfNFeDetProdVeicProd Adicional;
                            Adicional = (TNFeInfNFeDetProdVeicProd)NFeProdutos.prod.Items[0];
                            String CondicaoVeiculo, Operacao, Restricao;
                            CondicaoVeiculo = "";
                            Operacao = "";
                            Restricao = "";
                            // Each of the three vehicle switches leaves its label empty when the
                            // value has no matching case.
                            switch (Adicional.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item1: CondicaoVeiculo = "1 - Acabado"; break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item2: CondicaoVeiculo = "2 – Inacabado "; break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item3: CondicaoVeiculo = "3 – Semi-Acabado"; break;
                            }
                            switch (Adicional.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0: Operacao = "0 – Venda Concessionária"; break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1: Operacao = "1 - Faturamento direto para Consumidor Final"; break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2: Operacao = "2 – Venda Direta"; break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3: Operacao = "3 – Outros"; break;
                            }
                            switch (Adicional.tpRest)
                            {
                                case TNFeInfNFeDetProdVeicProdTpRest.Item0: Restricao = "0 – não há"; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item1: Restricao = "1 – Alienação Fiduciária"; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item2: Restricao = "2 – Arrendamento Mercantil"; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item3: Restricao = "3 – Reserva de Domínio"; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item4: Restricao = "4 – Penhor de Veículos"; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item5: Restricao = "5 – Penhor Mercantil"; break;
                            }
                            // The vehicle details are appended as one long run of labelled fields,
                            // with values copied as raw text. They are placed directly after the
                            // description built so far.
                            Endereco = Endereco + "VEICULO NOVO - TIPO DE PINTURA:" + Adicional.tpVeic
                                                + " ANO DE MODELO: " + Adicional.cMod
                                                + " ANO DE FABRICAÇÃO: " + Adicional.anoFab
                                                + " ANO DE MODELO: " + Adicional.anoMod
                                                + " CHASSI: " + Adicional.chassi
                                                + " Nº DE SÉRIE: " + Adicional.nMotor
                                                + " Nº DE SÉRIE: " + Adicional.nSerie
                                                + " CAP.MAX.TRAÇÃO:" + Adicional.CMT
                                                + " POTÊNCIA: " + Adicional.pot
                                                + " CILINDRADAS:" + Adicional.cilin
                                                + " PESO LIQUIDO: " + Adicional.pesoL
                                                + " PESO BRUTO:" + Adicional.pesoB
                                                + " TIPO DE COMBUSTIVEL: " + Adicional.tpComb
                                                + " DISTANCIA ENTRE EIXOS: " + Adicional.dist
                                                + " COD.COR: " + Adicional.cCor
                                                + " NOME DA COR: " + Adicional.xCor
                                                + " COR DE REFERENCIA DENATRAN: " + Adicional.cCorDENATRAN
                                                + " CONDICAO DO VEICULO: " + CondicaoVeiculo
                                                + " NR. VIN: " + Adicional.VIN
                                                + " TIPO DE PINTURA: " + Adicional.tpPint
                                                + " ESPECIE DE VEICULO: " + Adicional.espVeic
                                                + " CONDICAO DO VEICULO: " + Operacao
                                                + " LOCALIZAÇÃO DO VEICULO: " + Adicional.lota
                                                + " RESTRIÇÕES: " + Restricao;
                        }
                    }
                    // The accumulated description becomes the item's information cell, and the row
                    // joins PRODUTOINFO in det order.
                    drCabecalh["INFORMACAO"] = Endereco;
                    dataSet.Tables["PRODUTOINFO"].Rows.Add(drCabecalh);
                }
                // The dataset is returned only after every table row and every item row has been
                // added.
                return dataSet;
            }
            catch (Exception caught)
            {
                // Any exception is wrapped with fixed texts and the original is kept as the inner
                // exception, so callers see a single exception type.
                throw new EvbeRen("Falha no Windows Printing!", caught,
                    "Erro gerado fora da Library.", "Entre em contato com o suporte.", "");
            }
        }
    }
}
