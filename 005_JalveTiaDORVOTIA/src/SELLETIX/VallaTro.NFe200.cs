/*
 * Turns a processed NF-e object tree into the rows of a dsDanfe DataSet that a DANFE print layout
 * reads. The single method walks the document in a fixed order: emitter and header, recipient,
 * payment and invoice, installments, ISSQN totals, carrier, and last one row per product item.
 * Each table's row is added as soon as it is filled. Values are stored as display strings: numbers
 * are parsed by Conversao.StringToDouble and reformatted with a grouping pattern of two to four
 * decimals, and dates are parsed and printed with the current culture. Optional sections are
 * mostly null-checked before use, and any exception from any step ends in the single catch at the
 * bottom.
 */
using System;
using System.Data;

using QuaneVia;

using EnotaNFe.Modelos.MSEFAZ.PL_006s;

using Modelos;

using Convert = QuaneVia.Conversao;
// ReSharper disable CheckNamespace
namespace JalveTia.DORVOTIA.SELLETIX
// ReSharper restore CheckNamespace
{
    public partial class VallaTro
    {
        /// <summary>
        /// Builds one dsDanfe from a processed NF-e. The Danfe, Destinatario, Titulo, Duplicata,
        /// ISSQN and Transportador tables always get exactly one row each, even when the source
        /// section is absent, and NotaFiscal gets one row per item. Every row sets vTipoDanfe to 1.
        /// logotipo is stored as given, and cliente may be null. In this file Convert means
        /// QuaneVia.Conversao, while date parsing uses System.Convert by its full name.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, byte[] logotipo, TClienteWebR cliente)
        {
            // The try covers the whole build, so a failure at any step discards the partly filled
            // DataSet. The caller gets either a complete ds or the wrapped exception, never half a
            // result.
            try
            {
                // cnpjCpf is reused for the emitter, the recipient and the carrier document
                // numbers. Each use assigns it before reading it, so nothing carries over between
                // sections.
                String cnpjCpf;

                // Cria o DataSet do Danfe NF-e
                var ds = new dsDanfe();

                // One DataRow variable serves every table in turn. Each row must be passed to
                // Rows.Add before the next NewRow call replaces the reference, or that row is
                // silently lost.
                DataRow drDanfe;

                // NewRow gives a detached row with the Danfe table's columns. It becomes part of
                // the table only when Rows.Add runs, after every Danfe column below has been set.
                drDanfe = ds.Tables["Danfe"].NewRow();

                // Verifica se o emitente é CPF/CNPJ
                cnpjCpf = NFeProc.NFe.infNFe.emit.Item;
                // The trimmed length picks the mask: fewer than 14 characters is formatted as a
                // CPF, 14 or more as a CNPJ. For example, an 11-digit value goes to StringToCPF
                // and a 14-digit value goes to StringToCNPJ. Item is trimmed with no null check,
                // so it must be present.
                drDanfe["vCnpjCpfEmit"] = cnpjCpf.Trim().Length < 14 ? Convert.StringToCPF(cnpjCpf) : Convert.StringToCNPJ(cnpjCpf);

                // State registration numbers and the emitter name are copied exactly as they
                // appear in the document, with no mask applied.
                drDanfe["vIe"] = NFeProc.NFe.infNFe.emit.IE;
                drDanfe["vIest"] = NFeProc.NFe.infNFe.emit.IEST;
                drDanfe["vNomeEmitente"] = NFeProc.NFe.infNFe.emit.xNome;

                drDanfe["vLogradouroEmitente"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // The number gets a leading ", " only when it is not blank, so the layout can
                // print street and number side by side, for example "Rua A" and ", 120". Trim runs
                // without a null check, so nro must not be null.
                drDanfe["vNumeroEmitente"] = (NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "") ? ", " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "";
                drDanfe["vComplementoEmitente"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                drDanfe["vBairroEmitente"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                drDanfe["vCidadeEmitente"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                // The UF enum becomes text through EnumToString with the UFBrasil list. The
                // recipient, delivery, pickup, carrier and vehicle UFs are converted the same way.
                drDanfe["vUFEmitente"] = Convert.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, Convert.dropDownListTipoDado.UFBrasil);
                // The nested conditional gives "" for both a null and a blank CEP and runs
                // StringToCEP only on real text. The recipient CEP further down is formatted
                // without this guard.
                drDanfe["vCEPEmitente"] = NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? Convert.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "" : "";
                // The "Fone: " prefix is added only when a non-blank phone exists. Otherwise the
                // column is "", so the label never appears on its own.
                drDanfe["vTelefoneEmitente"] = NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Fone: " + Convert.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "" : "";
                // The longer label is chosen only when cliente is not null and ListaAplicacoes
                // returns a non-null entry for at least one of the three keys. A null cliente
                // short-circuits to the short label before ListaAplicacoes is ever read.
                drDanfe["vDescription"] =
                    cliente != null && (cliente.ListaAplicacoes["GernNFeElet"] != null ||
                                        cliente.ListaAplicacoes["ProtNFeElet"] != null ||
                                        cliente.ListaAplicacoes["ConsNFeElet"] != null)
                        ? "Receitanet BBS - 203.0.113.18/203.0.113.251 - 624"
                        : "Receitanet BBS";
                // Every row this method adds, in every table, carries vTipoDanfe = 1.
                drDanfe["vTipoDanfe"] = 1;
                // Formata o número da nota para complementar com zeros "(1,6,9)"
                var SNota = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');

                // Worked example: nNF "1234" is padded to "000001234" and cut into three slices of
                // three, giving "000.001.234". PadLeft never shortens a string, so a number longer
                // than nine characters keeps only its first nine in the slices.
                drDanfe["vNotaNumero"] = SNota.Substring(0, 3) + "." +
                                            SNota.Substring(3, 3) + "." +
                                            SNota.Substring(6, 3);

                // Formata a série da nota para complementar com zeros "(1,2,3)"
                drDanfe["vSerieNota"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                // Environment, emission type and operation type are enums. Each is turned into
                // text with the TipoDadoNfe list before it is stored.
                drDanfe["vAmbiente"] = Convert.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Convert.dropDownListTipoDado.TipoDadoNfe);
                drDanfe["vTipoEmissao"] = Convert.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Convert.dropDownListTipoDado.TipoDadoNfe);
                drDanfe["vOperacao"] = Convert.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Convert.dropDownListTipoDado.TipoDadoNfe);
                // When a protocol is attached, the column reads the protocol number, " - ", then
                // the receipt timestamp exactly as held in infProt. Without protNFe the column is
                // "".
                drDanfe["vTituloCalculo"] = NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " - " + NFeProc.protNFe.infProt.dhRecbto;

                // Pesquisa nas obs. do Fisco pela nova identificação da danfe campo
                var sEntrada = "";

                // infAdic and obsCont are both optional. Either being null leaves sEntrada at "",
                // so vEntradaSaida is stored empty.
                if (NFeProc.NFe.infNFe.infAdic != null)
                {
                    if (NFeProc.NFe.infNFe.infAdic.obsCont != null)
                    {
                        foreach (TNFeInfNFeInfAdicObsCont obsCont in NFeProc.NFe.infNFe.infAdic.obsCont)
                        {
                            // xCampo is lowercased and trimmed before the comparison, so
                            // "EntrSaida " matches too. The loop does not break, so when several
                            // entries match, the last one's xTexto wins. xCampo must not be null
                            // here.
                            if (obsCont.xCampo.ToLower().Trim() == "entrsaida")
                                sEntrada = obsCont.xTexto;
                        }
                    }
                }
                // The value comes from the contributor observations rather than from an ide field.
                drDanfe["vEntradaSaida"] = sEntrada;

                // Formata o campo chave de acesso para aparecer no padrão do Danfe
                string NFeID = GerarChave(NFeProc.NFe);

                // The loop puts a space at indexes 4, 9, 14, 19, 24, 29, 34 and 39, eight spaces
                // in all. Each space shifts the rest of the text right by one, which is why the
                // step is 5 and not 4. The result is eight groups of four characters followed by
                // everything after the 32nd character, left ungrouped. String.Insert throws if its
                // index is past the end, so the text from GerarChave must be at least 32 characters long.
                for (int i = 4; i < 42; i += 5)
                {
                    // Each Insert returns a new, longer string, which is assigned back so the next
                    // index counts the spaces already added.
                    NFeID = NFeID.Insert(i, " ");
                }
                // This column keeps the grouped text built from GerarChave, while vChave below is
                // built from infNFe.Id instead.
                drDanfe["vChaveAcessoFormatado"] = NFeID;

                drDanfe["vNaturezaOperacao"] = NFeProc.NFe.infNFe.ide.natOp;
                // dEmi is parsed by System.Convert.ToDateTime using the current culture and
                // printed with the culture's long date pattern "D". Text that cannot be parsed
                // throws and ends in the catch.
                drDanfe["vDataEmissao"] = System.Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dEmi).ToString("D");
                // The exit/entry date is optional. A null, empty or whitespace value gives ""
                // instead of being parsed.
                drDanfe["vDataEntradaSaida"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dSaiEnt) ? "" : System.Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dSaiEnt).ToString("D");
                // The exit/entry time is copied unformatted.
                drDanfe["vHoraEntradaSaida"] = NFeProc.NFe.infNFe.ide.hSaiEnt;

                // Replace removes every "NFe" in the Id, not just a leading one. For example,
                // "NFe" followed by 44 digits leaves the 44 digits.
                string Auxiliar = NFeProc.NFe.infNFe.Id.Replace("NFe", "");

                // Spaces go in at 4, 9, ..., 49: ten in all, each shifting the rest right by one.
                // The last insert needs the string to be at least 49 characters long after nine
                // spaces, so the stripped Id must be at least 40 characters. A 44-character key
                // comes out as eleven groups of four.
                for (int i = 4; i < 50; i += 5)
                {
                    // Assigning the result back is needed because strings are immutable, and the
                    // step of 5 already accounts for the space just added.
                    Auxiliar = Auxiliar.Insert(i, " ");
                }
                drDanfe["vChave"] = Auxiliar;

                // The pattern prints at least one integer digit, groups thousands, and shows two
                // to four decimals. Separators come from the current culture. For example, 2.5
                // gives "2.50" and 1234567.891 gives "1,234,567.891" where the culture uses comma
                // grouping and a point for decimals. Every money total below uses the same
                // pattern.
                drDanfe["vTotalBaseCIcms"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                drDanfe["vTotalValorIcms"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                drDanfe["vTotalBaseCIcmsST"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                drDanfe["vTotalIcmsST"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                drDanfe["vTotalValorProduto"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                drDanfe["vTotalFrete"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                drDanfe["vOutrasDespesas"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                drDanfe["vTotalDesconto"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                drDanfe["vTotalSeguro"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                drDanfe["vTotalIpi"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                drDanfe["vTotalNota"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));

                // The logo bytes go into the row exactly as passed in.
                drDanfe["vLogotipo"] = logotipo;

                // The text starts from the complementary information when infAdic exists. String
                // concatenation treats a null infCpl as empty, so it needs no separate null check.
                var Auxiliar2 = NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl : "";

                // The delivery address is appended only when entrega exists. Its parts are joined
                // with fixed separators whether or not each part has text, so an empty complement
                // leaves the separators next to each other.
                Auxiliar2 = Auxiliar2 + (NFeProc.NFe.infNFe.entrega != null
                                            ? " Local de Entrega: " + NFeProc.NFe.infNFe.entrega.xLgr + ", " +
                                              NFeProc.NFe.infNFe.entrega.nro + ", " + NFeProc.NFe.infNFe.entrega.xCpl +
                                              " - " + NFeProc.NFe.infNFe.entrega.xBairro + " - " +
                                              NFeProc.NFe.infNFe.entrega.xMun + " - " +
                                              Convert.EnumToString(NFeProc.NFe.infNFe.entrega.UF, Convert.dropDownListTipoDado.UFBrasil)
                                            : "");
                // The pickup address is built the same way from retirada and appended after any
                // delivery text.
                Auxiliar2 = Auxiliar2 + (NFeProc.NFe.infNFe.retirada != null
                                            ? " Local de Retirada: " + NFeProc.NFe.infNFe.retirada.xLgr + ", " +
                                              NFeProc.NFe.infNFe.retirada.nro + ", " + NFeProc.NFe.infNFe.retirada.xCpl +
                                              " - " + NFeProc.NFe.infNFe.retirada.xBairro + " - " +
                                              NFeProc.NFe.infNFe.retirada.xMun + " - " +
                                              Convert.EnumToString(NFeProc.NFe.infNFe.retirada.UF, Convert.dropDownListTipoDado.UFBrasil)
                                            : "");
                // The tax-authority text, with its heading, is appended only when both infAdic and
                // infAdFisco are non-null. Otherwise nothing is added.
                Auxiliar2 = Auxiliar2 + (NFeProc.NFe.infNFe.infAdic != null
                                            ? NFeProc.NFe.infNFe.infAdic.infAdFisco != null
                                              ? "  INFORMAÇÕES ADICIONAIS DO FISCO: " +
                                                NFeProc.NFe.infNFe.infAdic.infAdFisco
                                              : ""
                                            : "");
                // Line feeds are stripped so the block prints as one flowing paragraph. Carriage
                // returns, if any, are left as they are.
                drDanfe["vInfomacoesAdicionais"] = Auxiliar2.Replace("\n", "");

                // The Danfe row is complete only at this point. Every column read by the layout's
                // header must have been set above.
                ds.Tables["Danfe"].Rows.Add(drDanfe);

                // Carrega Dados do Destinatario
                drDanfe = ds.Tables["Destinatario"].NewRow();
            
                //Verifica se o destinatario é CPF/CNPJ
                drDanfe["vTipoDanfe"] = 1;
                // cnpjCpf now takes the recipient's document number, overwriting the emitter's.
                cnpjCpf = NFeProc.NFe.infNFe.dest.Item;

                // This is written as >= 14 for CNPJ, where the emitter test was < 14 for CPF. Both
                // tests pick the same formatter for any given length. Trim needs Item to be
                // non-null.
                drDanfe["vCnpjCpfDest"] = cnpjCpf.Trim().Length >= 14 ? Convert.StringToCNPJ(cnpjCpf) : Convert.StringToCPF(cnpjCpf);

                // The recipient name is copied as is.
                drDanfe["vNomeDestinatario"] = NFeProc.NFe.infNFe.dest.xNome;
                // sEntrada is reused to build one address line. It starts from xLgr or "", adds ",
                // nro" when the number is not blank, then " - xCpl" when the complement is not
                // blank. Example: "Rua A", "10", "Sala 2" gives "Rua A, 10 - Sala 2". With a blank
                // complement the result is "Rua A, 10".
                sEntrada = NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "";
                sEntrada = sEntrada + (NFeProc.NFe.infNFe.dest.enderDest.nro != null ? NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "" : "");
                sEntrada = sEntrada + (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "" : "");
                drDanfe["vEnderecoDestinatario"] = sEntrada;
                drDanfe["vBairroDestinatario"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                drDanfe["vCidadeDestinatario"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                drDanfe["vUFDestinatario"] = Convert.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, Convert.dropDownListTipoDado.UFBrasil);
                // The CEP and phone go straight to their formatters, without the null or blank
                // checks used for the emitter.
                drDanfe["vCEPDestinatario"] = Convert.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                drDanfe["vTelefoneDestinatario"] = Convert.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                // The recipient IE is copied unformatted.
                drDanfe["vIeDest"] = NFeProc.NFe.infNFe.dest.IE;

                // The recipient table always gets this single row.
                ds.Tables["Destinatario"].Rows.Add(drDanfe);

                // ----------------------------------------------------------------------------
                // Carrega Dados dos Titulos
                drDanfe = ds.Tables["Titulo"].NewRow();

                // The Titulo row is created even when the note has no billing data, so the layout
                // always has one row to bind.
                drDanfe["vTipoDanfe"] = 1;

                // Only indPag values 0, 1 and 2 have labels. Any other value leaves vCondPagamento
                // unset in the row.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0:
                        drDanfe["vCondPagamento"] = "Pagamento a Vista";
                        break;
                    case TNFeInfNFeIdeIndPag.Item1:
                        drDanfe["vCondPagamento"] = "Pagamento a Prazo";
                        break;
                    case TNFeInfNFeIdeIndPag.Item2:
                        drDanfe["vCondPagamento"] = "Outros";
                        break;
                    default:
                        break;
                }

                // Faturas
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    // cobr and fat are both optional. When either is missing, the invoice columns
                    // stay unset but the row is still added.
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        drDanfe["vFatNumero"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        drDanfe["vFatValorOriginal"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        // This vTotalDesconto belongs to the Titulo table and holds the invoice
                        // discount. It is separate from the Danfe total discount.
                        drDanfe["vTotalDesconto"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        drDanfe["vFatValorLiquido"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }
                // The row is added whether or not the invoice block filled it.
                ds.Tables["Titulo"].Rows.Add(drDanfe);

                // ----------------------------------------------------------------------------
                // Carrega Duplicatas
                drDanfe = ds.Tables["Duplicata"].NewRow();

                // Monta os Campos de duplicatas
                String sDup, sVctoLinha1, sVctoLinha2, sValorLinha1;
                // iDup numbers the installments written so far. It starts at 1 and becomes the
                // left side of each "n/total" label.
                int iDup;

                sDup = "";
                sVctoLinha1 = "";
                sVctoLinha2 = "";
                sValorLinha1 = "";
                iDup = 1;

                // Every Duplicata column stays empty when there is no cobr or dup, except this
                // marker.
                drDanfe["vTipoDanfe"] = 1;

                // Installments are laid out only when both cobr and dup exist. The layout depends
                // on tpImp: Item1 writes four parallel strings and Item2 writes one combined
                // string.
                if (NFeProc.NFe.infNFe.cobr != null)
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            // -------------------- RETRATO ---------------------------------------------------
                            case TNFeInfNFeIdeTpImp.Item1:
                                // In portrait mode at most ten installments are written, into four
                                // strings that each get three spaces after every entry so the
                                // columns line up by position. Example with three installments:
                                // vDup becomes "1/3   2/3   3/3   ". The total is dup.Length, so
                                // with twelve installments the labels run "1/12" to "10/12" and
                                // the last two are left out.
                                foreach (TNFeInfNFeCobrDup fat in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    // iDup is incremented only inside the guard. After ten entries
                                    // it stays at 11 and the rest of the loop passes without
                                    // writing anything.
                                    if (iDup <= 10)
                                    {
                                        sDup = sDup + iDup++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "   ";
                                        sVctoLinha1 = sVctoLinha1 + fat.nDup + "   ";
                                        // An empty dVenc prints a blank. Any other value is parsed
                                        // with the current culture and printed as a short date
                                        // ("d").
                                        sVctoLinha2 = sVctoLinha2 + (fat.dVenc != "" ? System.Convert.ToDateTime(fat.dVenc).ToString("d") : "") + "   ";
                                        sValorLinha1 = sValorLinha1 + string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(fat.vDup)) + "   ";
                                    }
                                }
                                // The four strings go to separate columns, matching the number,
                                // due-date and value lines of the portrait layout.
                                drDanfe["vDup"] = sDup;
                                drDanfe["vFatNumero"] = sVctoLinha1;
                                drDanfe["vFatVenc"] = sVctoLinha2;
                                drDanfe["vFatValor"] = sValorLinha1;
                                break;
                            // -------------------- PAISAGEM ---------------------------------------------------
                            case TNFeInfNFeIdeTpImp.Item2:
                                // In landscape mode up to twenty installments go into the one vDup
                                // string. Each entry is "n/total", the installment number, the due
                                // date and the value, separated by single spaces.
                                foreach (TNFeInfNFeCobrDup fat in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (iDup <= 20)
                                    {
                                        // The separator is added only when something is already
                                        // written, so the text never starts with " | ". Two
                                        // entries read "entry1 | entry2".
                                        if (sDup.Trim() != "")
                                        {
                                            sDup = sDup + " | ";
                                        }
                                        // The counter is again incremented only for written
                                        // entries, so the twenty-first and later installments are
                                        // skipped.
                                        sDup += iDup++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " " + fat.nDup + " " + (fat.dVenc != "" ? System.Convert.ToDateTime(fat.dVenc).ToString("d") : "") + " " + string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(fat.vDup));
                                    }
                                }
                                drDanfe["vDup"] = sDup;
                                break;
                            // For any other tpImp value nothing is written, and the row carries
                            // only vTipoDanfe.
                            default: // Retrato Simplificado
                                break;
                        }
                // The Duplicata table always receives exactly this one row.
                ds.Tables["Duplicata"].Rows.Add(drDanfe);

                // ----------------------------------------------------------------------------
                // Carrega Dados do ISSQN
                drDanfe = ds.Tables["ISSQN"].NewRow();
                drDanfe["vTipoDanfe"] = 1;

                // ISSQNtot is optional. The municipal registration and the service totals are
                // filled only when it exists, so a note without services leaves those columns
                // empty.
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null) // Cheque se existe ISSQN
                {
                    drDanfe["vIMEmitente"] = NFeProc.NFe.infNFe.emit.IM;
                    drDanfe["vTotalServico"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    drDanfe["vBcISSQN"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    drDanfe["vTotalISSQN"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }
                // The ISSQN row is added whether filled or not.
                ds.Tables["ISSQN"].Rows.Add(drDanfe);

                // ----------------------------------------------------------------------------

                // Carrega Dados do Transportador
                drDanfe = ds.Tables["Transportador"].NewRow();

                drDanfe["vTipoDanfe"] = 1;
                
                // Despite its name, cnpjCpf2 holds the freight-responsibility label here, not a
                // document number. It stays "" for any modFrete value not listed below.
                var cnpjCpf2 = "";

                switch (NFeProc.NFe.infNFe.transp.modFrete)
                {
                    case TNFeInfNFeTranspModFrete.Item0:
                        cnpjCpf2 = "Por conta do Emitente";
                        break;
                    case TNFeInfNFeTranspModFrete.Item1:
                        cnpjCpf2 = "Por conta do Destinatária/Remetente";
                        break;
                    case TNFeInfNFeTranspModFrete.Item2:
                        cnpjCpf2 = "Por conta de Terceiros";
                        break;
                    case TNFeInfNFeTranspModFrete.Item9:
                        cnpjCpf2 = "Sem Frete";
                        break;
                    default:
                        break;
                }

                // The label is stored even when it is "".
                drDanfe["vFretePorConta"] = cnpjCpf2;

                // The carrier block is optional. Without it, only the freight label and any
                // vehicle or volume data below fill this row.
                if (NFeProc.NFe.infNFe.transp.transporta != null)  // Verifica se o transportador existe
                {
                    drDanfe["vNomeTransportador"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                    // The carrier's CNPJ/CPF is optional inside the block. When present, it
                    // follows the same length rule as the emitter and the recipient.
                    if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                    {
                        cnpjCpf = NFeProc.NFe.infNFe.transp.transporta.Item;
                        drDanfe["vCnpjCpfTransportador"] = cnpjCpf.Trim().Length >= 14 ? Convert.StringToCNPJ(cnpjCpf) : Convert.StringToCPF(cnpjCpf);
                    }
                    drDanfe["vLogradouroTransportador"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    drDanfe["vCidadeTransportador"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                    // UF is a value-type enum and always holds some value, so the
                    // XmlSerializer-style UFSpecified flag is what tells whether the element was
                    // actually present. The carrier UF is written only when the flag is set.
                    if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                        drDanfe["vUFTransportador"] = Convert.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Convert.dropDownListTipoDado.UFBrasil);
                    // The carrier IE is copied as is.
                    drDanfe["vIeTransportador"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }

                // Verifica se existe a placa do veículo
                if (NFeProc.NFe.infNFe.transp.Items != null)
                    if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == ItemsChoiceType5.veicTransp)
                    {
                        // Only the first choice element is examined. When ItemsElementName[0] says
                        // veicTransp, Items[0] is cast to TVeiculo for the plate, RNTC and UF. Any
                        // later vehicle or trailer entries are ignored.
                        drDanfe["vPlacaVeiculo"] = ((TVeiculo)(NFeProc.NFe.infNFe.transp.Items[0])).placa;
                        drDanfe["vRegistroNacionalTransportadorVeiculo"] = ((TVeiculo)(NFeProc.NFe.infNFe.transp.Items[0])).RNTC;
                        drDanfe["vUFVeiculo"] = Convert.EnumToString(((TVeiculo)(NFeProc.NFe.infNFe.transp.Items[0])).UF, Convert.dropDownListTipoDado.UFBrasil);
                    }
                // Verifica se existe Volumes Transportados
                if (NFeProc.NFe.infNFe.transp.vol != null)
                {
                    // Only the first volume, vol[0], is shown. Additional volumes in the array are
                    // ignored.
                    drDanfe["vQtdeVolumeTransportados"] = NFeProc.NFe.infNFe.transp.vol[0].qVol;
                    drDanfe["vEspecieTransportados"] = NFeProc.NFe.infNFe.transp.vol[0].esp;
                    drDanfe["vVolMarca"] = NFeProc.NFe.infNFe.transp.vol[0].marca;
                    drDanfe["vVolNumeracao"] = NFeProc.NFe.infNFe.transp.vol[0].nVol;
                    // Weights use a pattern with three to five decimals, so 12.5 becomes "12.500".
                    drDanfe["vVolPesoBruto"] = string.Format("{0:###,###,###,##0.000##}", Convert.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoB));
                    drDanfe["vVolPesoLiquido"] = string.Format("{0:###,###,###,##0.000##}", Convert.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoL));
                }
                // The Transportador table always receives exactly this one row.
                ds.Tables["Transportador"].Rows.Add(drDanfe);

                // ----------------------------------------------- ------------
                // P R O D U T O S
                // ----------------------------------------------------------------------------
                // Carrega Itens da Nota

                string B12ICMSST, V12ICMSST;
                // B17ICMSST holds the origin text of the current item's ICMS group. It is written
                // as the prefix of the CST or CSOSN code.
                string B17ICMSST;

                // Each det entry produces one NotaFiscal row. foreach throws on a null det, which
                // the catch then wraps.
                foreach (TNFeInfNFeDet itemNota in NFeProc.NFe.infNFe.det)
                {
                    // A fresh row for each item. It is added at the end of this loop body, after
                    // the additional-information text is assembled.
                    drDanfe = ds.Tables["NotaFiscal"].NewRow();
                    drDanfe["vTipoDanfe"] = 1;
                    drDanfe["vCodigoPosto"] = itemNota.prod.cProd;
                    // sEntrada is reused for the product description. It later becomes the start
                    // of the item's vAdicionais text rather than getting its own column.
                    sEntrada = itemNota.prod.xProd;
                    drDanfe["vCodigoNCM"] = itemNota.prod.NCM;
                    // CFOP is converted with EnumToString without a list argument, unlike the
                    // other enum conversions in this method.
                    drDanfe["vCodigoCFOP"] = Convert.EnumToString(itemNota.prod.CFOP);
                    drDanfe["vSiglaProduto"] = itemNota.prod.uCom;
                    drDanfe["vTotalQtdeProduto"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(itemNota.prod.qCom));
                    drDanfe["vValorProdUnit"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(itemNota.prod.vUnCom));
                    drDanfe["vValorProd"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(itemNota.prod.vProd));
                    // The item discount is copied as raw text. Unlike the other money values in
                    // this row, it is not reformatted.
                    drDanfe["vTotalDesconto"] = itemNota.prod.vDesc;

                    // Both ST strings are reset for every item so a previous item's values cannot
                    // carry over. Only the SN900 branch below sets them.
                    B12ICMSST = "";
                    V12ICMSST = "";

                    // Items[0] is expected to be the ICMS group, and the test is an exact GetType
                    // comparison. If the first element is anything else, no ICMS column is filled
                    // for the item.
                    if ((itemNota.imposto.Items[0].GetType()) == typeof(TNFeInfNFeDetImpostoICMS))
                    {
                        // A chain of independent ifs tests the exact runtime type of the inner
                        // Item, so at most one branch runs. Groups 00, 10, 20, 51, 70, 90, Part
                        // and SN900 also fill the base, rate and value. Groups 30, 40, 60, ST and
                        // the other Simples Nacional codes set only the code.
                        if ((((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item.GetType()) == (typeof(TNFeInfNFeDetImpostoICMSICMS00)))
                        {
                            // vCstCsosn is the origin text followed directly by the CST text, with
                            // no separator between them.
                            B17ICMSST = Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).orig, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vCstCsosn"] = B17ICMSST + Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).CST, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vTotalBaseCIcms"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMS00)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .vBC));
                            // The rate uses the same money pattern, so a rate of 18 is shown as
                            // "18.00".
                            drDanfe["vTotalAliqICMS"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMS00)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .pICMS));
                            drDanfe["vTotalValorIcms"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMS00)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .vICMS));
                        }

                        // Group 10 fills the same three columns as 00. Its ST fields are not read
                        // here.
                        if ((((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item.GetType()) == (typeof(TNFeInfNFeDetImpostoICMSICMS10)))
                        {
                            B17ICMSST = Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).orig, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vCstCsosn"] = B17ICMSST + Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).CST, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vTotalBaseCIcms"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMS10)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .vBC));
                            drDanfe["vTotalAliqICMS"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMS10)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .pICMS));
                            drDanfe["vTotalValorIcms"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMS10)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .vICMS));
                        }

                        // Group 20 fills base, rate and value just like 00.
                        if ((((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item.GetType()) == (typeof(TNFeInfNFeDetImpostoICMSICMS20)))
                        {
                            B17ICMSST = Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).orig, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vCstCsosn"] = B17ICMSST + Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).CST, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vTotalBaseCIcms"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMS20)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .vBC));
                            drDanfe["vTotalAliqICMS"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMS20)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .pICMS));
                            drDanfe["vTotalValorIcms"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMS20)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .vICMS));
                        }

                        // Group 30 writes only the origin and CST code. The base, rate and value
                        // columns stay empty for this item.
                        if ((((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item.GetType()) == (typeof(TNFeInfNFeDetImpostoICMSICMS30)))
                        {
                            B17ICMSST = Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).orig, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vCstCsosn"] = B17ICMSST + Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).CST, Convert.dropDownListTipoDado.TipoDadoNfe);
                        }

                        // Group 40 writes only the code, with no base, rate or value.
                        if ((((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item.GetType()) == (typeof(TNFeInfNFeDetImpostoICMSICMS40)))
                        {
                            B17ICMSST = Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).orig, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vCstCsosn"] = B17ICMSST + Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).CST, Convert.dropDownListTipoDado.TipoDadoNfe);
                        }

                        // Group 51 fills base, rate and value.
                        if ((((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item.GetType()) == (typeof(TNFeInfNFeDetImpostoICMSICMS51)))
                        {
                            B17ICMSST = Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).orig, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vCstCsosn"] = B17ICMSST + Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).CST, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vTotalBaseCIcms"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMS51)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .vBC));
                            drDanfe["vTotalAliqICMS"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMS51)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .pICMS));
                            drDanfe["vTotalValorIcms"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMS51)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .vICMS));
                        }

                        // Group 60 writes only the code.
                        if ((((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item.GetType()) == (typeof(TNFeInfNFeDetImpostoICMSICMS60)))
                        {
                            B17ICMSST = Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).orig, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vCstCsosn"] = B17ICMSST + Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).CST, Convert.dropDownListTipoDado.TipoDadoNfe);
                        }

                        // Group 70 fills base, rate and value. Its ST fields are not read here.
                        if ((((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item.GetType()) == (typeof(TNFeInfNFeDetImpostoICMSICMS70)))
                        {
                            B17ICMSST = Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).orig, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vCstCsosn"] = B17ICMSST + Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).CST, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vTotalBaseCIcms"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMS70)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .vBC));
                            drDanfe["vTotalAliqICMS"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMS70)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .pICMS));
                            drDanfe["vTotalValorIcms"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMS70)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .vICMS));
                        }

                        // Group 90 fills base, rate and value.
                        if ((((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item.GetType()) == (typeof(TNFeInfNFeDetImpostoICMSICMS90)))
                        {
                            B17ICMSST = Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).orig, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vCstCsosn"] = B17ICMSST + Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).CST, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vTotalBaseCIcms"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMS90)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .vBC));
                            drDanfe["vTotalAliqICMS"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMS90)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .pICMS));
                            drDanfe["vTotalValorIcms"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMS90)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .vICMS));
                        }

                        // The Part group fills base, rate and value the same way as the numbered
                        // groups.
                        if ((((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item.GetType()) == (typeof(TNFeInfNFeDetImpostoICMSICMSPart)))
                        {
                            B17ICMSST = Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).orig, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vCstCsosn"] = B17ICMSST + Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).CST, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vTotalBaseCIcms"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMSPart)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .vBC));
                            drDanfe["vTotalAliqICMS"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMSPart)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .pICMS));
                            drDanfe["vTotalValorIcms"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMSPart)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .vICMS));
                        }

                        // The ST group writes only the origin and CST code.
                        if ((((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item.GetType()) == (typeof(TNFeInfNFeDetImpostoICMSICMSST)))
                        {
                            B17ICMSST = Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).orig, Convert.dropDownListTipoDado.TipoDadoNfe);

                            drDanfe["vCstCsosn"] = B17ICMSST + Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).CST, Convert.dropDownListTipoDado.TipoDadoNfe);
                        }
                        #region Simples Nacional

                        // Simples Nacional groups put the CSOSN in place of the CST after the
                        // origin text, in the same vCstCsosn column.
                        if ((((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item.GetType()) == (typeof(TNFeInfNFeDetImpostoICMSICMSSN101)))
                        {
                            B17ICMSST = Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).orig, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vCstCsosn"] = B17ICMSST +
                                                   Convert.EnumToString(
                                                       ((TNFeInfNFeDetImpostoICMSICMSSN101)
                                                        (((TNFeInfNFeDetImpostoICMS)
                                                          (itemNota.imposto.Items[0])).Item)).CSOSN, Convert.dropDownListTipoDado.TipoDadoNfe);
                        }

                        // SN102 writes only the code.
                        if ((((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item.GetType()) == (typeof(TNFeInfNFeDetImpostoICMSICMSSN102)))
                        {
                            B17ICMSST = Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).orig, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vCstCsosn"] = B17ICMSST + Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).CSOSN, Convert.dropDownListTipoDado.TipoDadoNfe);
                        }


                        // SN201 writes only the code. Its ST fields are not read.
                        if ((((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item.GetType()) == (typeof(TNFeInfNFeDetImpostoICMSICMSSN201)))
                        {
                            B17ICMSST = Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).orig, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vCstCsosn"] = B17ICMSST + Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).CSOSN, Convert.dropDownListTipoDado.TipoDadoNfe);
                        }


                        // SN202 writes only the code.
                        if ((((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item.GetType()) == (typeof(TNFeInfNFeDetImpostoICMSICMSSN202)))
                        {
                            B17ICMSST = Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).orig, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vCstCsosn"] = B17ICMSST + Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).CSOSN, Convert.dropDownListTipoDado.TipoDadoNfe);
                        }

                        // SN500 writes only the code.
                        if ((((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item.GetType()) == (typeof(TNFeInfNFeDetImpostoICMSICMSSN500)))
                        {
                            B17ICMSST = Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).orig, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vCstCsosn"] = B17ICMSST + Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).CSOSN, Convert.dropDownListTipoDado.TipoDadoNfe);
                        }

                        // SN900 is the only group that fills the ICMS columns and also the ST base
                        // and value.
                        if ((((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item.GetType()) == (typeof(TNFeInfNFeDetImpostoICMSICMSSN900)))
                        {
                            B17ICMSST = Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).orig, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vCstCsosn"] = B17ICMSST + Convert.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)(((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item)).CSOSN, Convert.dropDownListTipoDado.TipoDadoNfe);
                            drDanfe["vTotalBaseCIcms"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMSSN900)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .vBC));
                            drDanfe["vTotalAliqICMS"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMSSN900)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .pICMS));
                            drDanfe["vTotalValorIcms"] =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMSSN900)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .vICMS));
                            // The chained assignment stores the formatted ST value both in the row
                            // and in V12ICMSST, which the ST note for the additional text checks.
                            drDanfe["vValorIcmsSt"] = V12ICMSST = string.Format("{0:###,###,###,##0.00##}",
                                                      Convert.StringToDouble(
                                                          ((TNFeInfNFeDetImpostoICMSICMSSN900)
                                                           (((TNFeInfNFeDetImpostoICMS)
                                                             (itemNota.imposto.Items[0])).Item)).vICMSST));
                            // The ST base is stored the same way, in the row and in B12ICMSST.
                            drDanfe["vBcIcmsSt"] = B12ICMSST =
                                string.Format("{0:###,###,###,##0.00##}",
                                              Convert.StringToDouble(
                                                  ((TNFeInfNFeDetImpostoICMSICMSSN900)
                                                   (((TNFeInfNFeDetImpostoICMS)(itemNota.imposto.Items[0])).Item))
                                                      .vBCST));
                        }

                        #endregion
                    }

                    // The IPI group is looked for only at position 1 of imposto.Items, and only
                    // when more than one element exists.
                    if (itemNota.imposto.Items.Length > 1)
                    {
                        if ((itemNota.imposto.Items[1].GetType()) == typeof(TNFeInfNFeDetImpostoIPI))
                        {
                            // Only the taxed IPI variant supplies values. Any other IPI variant
                            // leaves the IPI columns empty.
                            if ((((TNFeInfNFeDetImpostoIPI)(itemNota.imposto.Items[1])).Item.GetType()) == (typeof(TNFeInfNFeDetImpostoIPIIPITrib)))
                            {
                                // The formatted vIPI value is written to the vTotalAliqIpi column.
                                drDanfe["vTotalAliqIpi"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)(((TNFeInfNFeDetImpostoIPI)(itemNota.imposto.Items[1])).Item)).vIPI));

                                // ItemsElementName describes which choice each entry of Items
                                // holds. A null array means no base was read.
                                if (((TNFeInfNFeDetImpostoIPIIPITrib)(((TNFeInfNFeDetImpostoIPI)(itemNota.imposto.Items[1])).Item)).ItemsElementName != null)
                                {
                                    // Items[0] is formatted as the IPI base only when its element
                                    // name is vBC.
                                    if (((TNFeInfNFeDetImpostoIPIIPITrib)(((TNFeInfNFeDetImpostoIPI)(itemNota.imposto.Items[1])).Item)).ItemsElementName[0] == ItemsChoiceType.vBC)
                                    {
                                        drDanfe["vBaseCalculoIpi"] = string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)(((TNFeInfNFeDetImpostoIPI)(itemNota.imposto.Items[1])).Item)).Items[0]));
                                    }
                                }
                            }
                        }
                    }
                    // sValorSt collects the item's additional text: the description, then the ST
                    // note, the taxable unit, infAdProd, medicine lots and vehicle data, in that
                    // order.
                    string sValorSt;

                    // Se houver ICMS ST, exibe nas Informações Adicionais
                    sValorSt = sEntrada;

                    // The ST note is appended only when both strings are non-empty and neither
                    // equals the text "0.00". The comparison is made on the formatted strings, not
                    // on numbers.
                    if (B12ICMSST != "")
                    {
                        if (V12ICMSST != "")
                        {
                            if (B12ICMSST != "0.00")
                            {
                                if (V12ICMSST != "0.00")
                                {
                                    sValorSt = sValorSt + " Base Calc. ST Este not(B16):  " + B12ICMSST + "    " + "ICMS ST: " + V12ICMSST;
                                }
                            }
                        }
                    }

                    // The commercial and taxable unit prices are compared as strings, so "10.00"
                    // and "10.0000" count as different. When they differ, the taxable unit price
                    // and unit are appended.
                    if (itemNota.prod.vUnCom != itemNota.prod.vUnTrib)
                    {
                        sValorSt = sValorSt + " Valor Unit.: " + string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(itemNota.prod.vUnTrib)) + "   " + "Uni.Trib.: " + itemNota.prod.uTrib;
                    }

                    // infAdProd is appended after a "// " marker with its line feeds removed. Null
                    // and blank values are skipped.
                    if (itemNota.infAdProd != null)
                    {
                        if (itemNota.infAdProd.Trim() != "")
                        {
                            sValorSt = sValorSt + "// " + itemNota.infAdProd.Replace("\n", "");
                        }
                    }

                    //Verifica se existe medicamentos
                    if (itemNota.prod.Items != null)
                    {
                        // Only the type of the first prod.Items element is checked. The foreach
                        // below casts every element to TNFeInfNFeDetProdMed, so all of them must
                        // be of that type.
                        if ((itemNota.prod.Items[0].GetType()) == typeof(TNFeInfNFeDetProdMed))
                        {
                            String vNrLote;
                            String vVlrPreco;

                            vNrLote = "";
                            vVlrPreco = "";

                            foreach (TNFeInfNFeDetProdMed itemMed in itemNota.prod.Items)
                            {
                                // Maximum consumer prices and lot numbers are collected two spaces
                                // apart into their own columns. Each lot is also written out in
                                // full into the additional text.
                                vVlrPreco = vVlrPreco + string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(itemMed.vPMC)) + "  ";
                                vNrLote = vNrLote + itemMed.nLote + "  ";

                                // The lot quantity uses a fixed three-decimal pattern, and the
                                // manufacturing and expiry dates are parsed with the current
                                // culture and printed as short dates.
                                sValorSt = sValorSt + "LOTE DE FABRICAÇÃO:  " + itemMed.nLote + "   " + "QUANT:" + string.Format("{0:###,###,##0.000}", Convert.StringToDouble(itemMed.qLote)) + "  " + "FABRICAÇÃO: " + System.Convert.ToDateTime(itemMed.dFab).ToString("d") + "  " + "VALIDADE: " + System.Convert.ToDateTime(itemMed.dVal).ToString("d") + "  " + "PMC: " + string.Format("{0:###,###,###,##0.00##}", Convert.StringToDouble(itemMed.vPMC));
                            }
                            drDanfe["vPrecoMaximoConsumidor"] = vVlrPreco;
                            drDanfe["vNumeroLOTE"] = vNrLote;
                        }
                    }

                   //Verifica se existe veículos

                    if (itemNota.prod.Items != null)
                    {
                        // The vehicle check is separate from the medicine check and also looks
                        // only at the first element of prod.Items.
                        if ((itemNota.prod.Items[0].GetType()) == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            TNFeInfNFeDetProdVeicProd veicProd = (TNFeInfNFeDetProdVeicProd)itemNota.prod.Items[0];
                            
                            string vCondVeic = "";
                            string vTpOp = "";
                            string vRestricao = "";

                            // Only the listed condition values get a label. Any other value leaves
                            // vCondVeic at "".
                            switch (veicProd.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item1:
                                    vCondVeic = "1-Acabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item2:
                                    vCondVeic = "2-Inacabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item3:
                                    vCondVeic = "3-Semi-acabado";
                                    break;
                                default:
                                    break;
                            }

                            // Operation types 0 to 3 get labels. Anything else leaves vTpOp empty.
                            switch (veicProd.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                    vTpOp = "0-Venda Concessionária";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                    vTpOp = "1-Faturamento Direto para Consumidor Final";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                    vTpOp = "2-Faturamento Direto para Concessionária";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                    vTpOp = "3-Outros";
                                    break;
                                default:
                                    break;
                            }
                            // Restriction codes 0 to 4 and 9 get labels. Other values leave
                            // vRestricao empty.
                            switch (veicProd.tpRest)
                            {
                                case TNFeInfNFeDetProdVeicProdTpRest.Item0:
                                    vRestricao = "Em Branco";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item1:
                                    vRestricao = "Alienação Fiduciária";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item2:
                                    vRestricao = "Arrendamento Mercantil";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item3:
                                    vRestricao = "Reserva de Domínio";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item4:
                                    vRestricao = "Penhor de Veículos";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item9:
                                    vRestricao = "Outras";
                                    break;
                                default:
                                    break;
                            }

                            //Escrever campos im XML
                            sValorSt = sValorSt + "C-TIPO VEÍCULO: " + veicProd.tpVeic;
                            // The fields are appended in a fixed order, each introduced by its own
                            // label and separator, and form one continuous line.
                            sValorSt = sValorSt + " / D-COD.MARCA MODELO: " + veicProd.cMod;
                            sValorSt = sValorSt + "  / E-ANO FAB.: " + veicProd.anoFab;
                            sValorSt = sValorSt + "  / F-ANO MODELO: " + veicProd.anoMod;
                            sValorSt = sValorSt + "  / G-CHASSI:  " + veicProd.chassi;
                            sValorSt = sValorSt + "  / J-MOTOR: " + veicProd.nMotor;
                            sValorSt = sValorSt + "  / K-SERIAL: " + veicProd.nSerie;
                            sValorSt = sValorSt + "  / L-CORD.TRABALHO: " + veicProd.CMT;
                            sValorSt = sValorSt + "  / M-POTÊNCIA: " + veicProd.pot;
                            sValorSt = sValorSt + "  / O-CILINDRADAS:  " + veicProd.cilin;
                            sValorSt = sValorSt + "  / R-PESO LIQUIDO:  " + veicProd.pesoL;
                            sValorSt = sValorSt + "  / S-PESO BRUTO:  " + veicProd.pesoB;
                            sValorSt = sValorSt + "  / T-CILINDRAMENTO: " + veicProd.tpComb;
                            sValorSt = sValorSt + "  / U-DISTANCIA ENTRE EIXOS: " + veicProd.dist;
                            sValorSt = sValorSt + "  / NÃO IMPLEMENTADO-OBS: " + veicProd.cCor;
                            sValorSt = sValorSt + "  / H-DESCRIÇÃO COR: " + veicProd.xCor;
                            sValorSt = sValorSt + "  / NÃO IMPLEMENTADO-TIPO PINTURA" + veicProd.cCorDENATRAN;
                            sValorSt = sValorSt + "  / V-CONDIÇÃO VEÍCULO:  " + vCondVeic;
                            sValorSt = sValorSt + " / I-VIN:  " + veicProd.VIN;
                            sValorSt = sValorSt + " / NÃO IMPLEMENTADO-TIPO PADRÃO" + veicProd.tpPint;
                            sValorSt = sValorSt + " / w-ESPÉCIE VEÍCULO: " + veicProd.espVeic;
                            sValorSt = sValorSt + " / Y-TP.OPERAÇÃO:  " + vTpOp;
                            sValorSt = sValorSt + " / NÃO IMPLEMENTADO-COD.COR DENATRAN: " + veicProd.lota;
                            // The restriction label goes last in the vehicle text.
                            sValorSt = sValorSt + "/ X-RESTRIÇÃO: " + vRestricao;
                            
                        }
                    }

                    // The accumulated text is stored even when it holds only the product
                    // description.
                    drDanfe["vAdicionais"] = sValorSt;
                    // Each item row is added inside the loop, so the NotaFiscal row count equals
                    // the number of det entries.
                    ds.Tables["NotaFiscal"].Rows.Add(drDanfe);
                }
                // All seven tables have been filled by this point.
                return ds;
            }
            catch (Exception ex)
            {
                // Every failure, including a null section read without a check, is rethrown as
                // EvbeRen with the original exception attached, so a caller sees one exception
                // type.
                throw new EvbeRen("Erro na geração do Danfe", ex, "geraDSDanfeNfe", "SELLETIX.VallaTro", "VallaTro");
            }
        }
    }
}
