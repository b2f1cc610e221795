/*
 * Flattens a processed NF-e object into the string fields of a dsDanfe dataset, ready for display.
 * The order is fixed: issuer, identification, totals and additional text first, then recipient,
 * payment and installments, ISSQN totals, transport, and finally one row per product line. A
 * single DataRow variable and a single string variable St are reused from section to section; each
 * row is added to its table before the next NewRow call. Numbers, documents, dates and enums are
 * turned into text through QuaneVia.Conversao helpers. Any exception along the way is rethrown as
 * a QuaneVia.EvbeRen.
 */
using System;
using EnotaNFe.Modelos.MSEFAZ.PL_005a;
using Modelos;

namespace JalveTia.DORVOTIA.ALSAREX
{
    public partial class VallaTro
    {
        /// <summary>
        /// Builds a dsDanfe with one row each in dsIde, dsDest, dsFat, dsDup, dsCalculo and
        /// dsTransporte, plus one dsNFeItens row per item. The logo bytes go into the row as given,
        /// and cliente may be null. Any exception inside becomes the EvbeRen described in the
        /// catch.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, byte[] logotipo, TClienteWebR cliente)
        {
            // Everything sits in one try block, so a null section that is read without a check, a
            // missing table name, or a conversion failure stops the whole build and no partial
            // dataset is returned.
            try
            {
                dsDanfe ds = new dsDanfe();
                // Linha is reassigned for each table. Filling it only between NewRow and Rows.Add
                // keeps the values of one section from leaking into the next row.
                System.Data.DataRow Linha = ds.Tables["dsIde"].NewRow();
                // St serves as scratch text for each section in turn. A later section must reset
                // or overwrite it before use, as the installment block and the item loop do.
                string St = null;

                St = NFeProc.NFe.infNFe.emit.Item;

                // Trimmed identifiers shorter than 14 characters are formatted as CPF and the rest
                // as CNPJ. For example, an 11-digit value takes the CPF path and a 14-digit value
                // takes the CNPJ path. The recipient and carrier use the same split written as ">=
                // 14".
                Linha["CNPJEmitente"] = St.Trim().Length < 14 ? QuaneVia.Conversao.StringToCPF(St) : QuaneVia.Conversao.StringToCNPJ(St);
                Linha["InscEstEmitente"] = NFeProc.NFe.infNFe.emit.IE;
                Linha["InscEstEmitenteST"] = NFeProc.NFe.infNFe.emit.IEST;
                Linha["NomeEmitente"] = NFeProc.NFe.infNFe.emit.xNome;
                Linha["LogradouroEmitente"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // A blank street number gives an empty field. Any other value is kept untrimmed
                // and prefixed with two spaces, so "120" becomes "  120".
                Linha["NumeroEmitente"] = NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() == "" ? "" : "  " + NFeProc.NFe.infNFe.emit.enderEmit.nro;
                Linha["ComplementoEmitente"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                Linha["BairroEmitente"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                Linha["MunicipioEmitente"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                Linha["UFEmitente"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, QuaneVia.Conversao.dropDownListTipoDado.ZeroPrimeiroCaracter);
                // A null or blank CEP yields an empty string rather than a call to the formatter.
                // The phone below follows the same pattern and also gets the "Fone: " label.
                Linha["CEPEmitente"] = NFeProc.NFe.infNFe.emit.enderEmit.CEP == null ? "" : NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() == "" ? "" : QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP);
                Linha["FoneEmitente"] = NFeProc.NFe.infNFe.emit.enderEmit.fone == null ? "" : NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() == "" ? "" : "Fone: " + QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone);
                // A null cliente, or one with none of the three listed applications, gets the
                // VallaTro text. Having any one of them selects DanfeGuide.
                Linha["CopiasDanfe"] = (cliente != null && (cliente.ListaAplicacoes["DANFeGuide"] != null || cliente.ListaAplicacoes["Guide"] != null || cliente.ListaAplicacoes["VallaTro"] != null)) ? QuaneVia.Enums.String.DanfeGuide :  QuaneVia.Enums.String.VallaTro;
                // Every row this method adds, in every table, has Sistema set to 1.
                Linha["Sistema"] = 1;
                // nNF is left-padded to nine characters and cut into three dotted groups. "1234"
                // becomes "000001234", then "000.001.234". PadLeft never truncates, so with a
                // longer number the Substring calls show only the first nine characters.
                St = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                Linha["ChaveAcesso1"] = St.Substring(0, 3) + "." + St.Substring(3, 3) + "." + St.Substring(6, 3);
                Linha["Serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                Linha["TpAmb"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                Linha["TipoEmissao"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                Linha["TipoOpcao"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                // Without a protocol the field is empty. Otherwise it holds nProt and dhRecbto
                // joined by two spaces.
                Linha["NumeroAutorizacao"] = NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + "  " + NFeProc.protNFe.infProt.dhRecbto;
                St = GeraChave(NFeProc.NFe);
                // The loop inserts "  " at offsets 4, 9, 14 … 39, which is eight insertions. Each
                // offset is counted in the already-widened string, so the first group keeps four
                // characters and each later gap falls three original characters after the previous
                // one. "ABCDEFGHIJ…" becomes "ABCD  EFG  HIJ  …", and everything after the eighth
                // gap stays as one tail. Insert throws if the string is shorter than an offset.
                for (int i = 4; i < 42; i += 5)
                    St = St.Insert(i, "  ");
                Linha["ChaveAcesso"] = St;
                Linha["NaturezaOperacao"] = NFeProc.NFe.infNFe.ide.natOp;
                Linha["DataEmissao"] = QuaneVia.Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dEmi);
                // The exit/entry date is shown only when its Specified flag is set. An unset flag
                // gives an empty string, whatever the date field holds.
                Linha["DataSaidaEntrada"] = NFeProc.NFe.infNFe.ide.dSaiEntSpecified ? QuaneVia.Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dSaiEnt) : "";
                St = "";
                // St is emptied first so the history field is blank when there is no infAdic, no
                // obsCont, or no matching entry.
                if (NFeProc.NFe.infNFe.infAdic != null)
                    if (NFeProc.NFe.infNFe.infAdic.obsCont != null)
                        foreach (TNFeInfNFeInfAdicObsCont itemOC in NFeProc.NFe.infNFe.infAdic.obsCont)
                        {
                            // The field name is matched after lower-casing and trimming, so
                            // "Historico " also matches. If several entries match, the last one
                            // wins because the loop does not stop.
                            if (itemOC.xCampo.ToLower().Trim() == "historico")
                                St = itemOC.xTexto;
                        }
                Linha["HistoricoChave"] = St;
                // Every occurrence of "NFe" in the Id is removed, not just a leading one. The same
                // offset-based insertion as above then runs ten times (offsets 4 to 49). That
                // leaves a four-character first group, nine three-character groups, and one tail.
                St = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                for (int i = 4; i < 50; i += 5)
                    St = St.Insert(i, "  ");
                Linha["ChaveAcesso2"] = St;
                // The "0,0.00" pattern uses the current culture's group and decimal separators,
                // keeps two decimals, and forces at least two integer digits. Under a
                // comma-grouping, dot-decimal culture, 1234.5 gives "1,234.50" and 5 gives
                // "05.00". Every total below is formatted the same way.
                Linha["BaseCalculoICMS"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                Linha["ValorICMS"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                Linha["BaseCalculoST"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                Linha["ValorST"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                Linha["ValorDosProdutos"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                Linha["ValorDoFrete"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                Linha["ValorDoSeguro"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                Linha["ValorDosDescontos"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                Linha["ValorDasDespesasAcessorias"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                Linha["ValorDoIPI"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                Linha["ValorTotalDaNota"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                // The logo bytes are stored exactly as passed, null included.
                Linha["Logotipo"] = logotipo;
                // Complementary info, delivery place, pickup place and fiscal info are
                // concatenated with no separator between the pieces. Each piece is empty when its
                // section is null; the fiscal piece is also empty when infAdFisco alone is null.
                St = NFeProc.NFe.infNFe.infAdic == null ? "" : NFeProc.NFe.infNFe.infAdic.infCpl;
                St += NFeProc.NFe.infNFe.entrega == null ? "" : "Local de Entrega: " + NFeProc.NFe.infNFe.entrega.xLgr + " - " + NFeProc.NFe.infNFe.entrega.nro + " - " + NFeProc.NFe.infNFe.entrega.xCpl + " - " + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, QuaneVia.Conversao.dropDownListTipoDado.ZeroPrimeiroCaracter);
                St += NFeProc.NFe.infNFe.retirada == null ? "" : "Local de Retirada: " + NFeProc.NFe.infNFe.retirada.xLgr + " - " + NFeProc.NFe.infNFe.retirada.nro + " - " + NFeProc.NFe.infNFe.retirada.xCpl + " - " + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, QuaneVia.Conversao.dropDownListTipoDado.ZeroPrimeiroCaracter);
                St += NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "Informações Adicionais de Interesse do Fisco: " + NFeProc.NFe.infNFe.infAdic.infAdFisco : "" : "";
                // Single quotes are doubled in the final text.
                Linha["DadosAdicionais"] = St.Replace("'","''");
                ds.Tables["dsIde"].Rows.Add(Linha);
                Linha = ds.Tables["dsDest"].NewRow();
                Linha["Sistema"] = 1;
                St = NFeProc.NFe.infNFe.dest.Item;
                // Unlike the issuer's CEP and phone, the recipient's CEP and phone are passed to
                // the formatters without a null or blank check.
                Linha["CNPjCpf"] = St.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(St) : QuaneVia.Conversao.StringToCPF(St);
                Linha["Nome"] = NFeProc.NFe.infNFe.dest.xNome;
                St = NFeProc.NFe.infNFe.dest.enderDest.xLgr == null ? "" : NFeProc.NFe.infNFe.dest.enderDest.xLgr;
                // The address is built as street, then ", number", then " - complement". Null or
                // blank number and complement parts are skipped, so "Rua A" with number "10" and
                // no complement gives "Rua A, 10".
                St += NFeProc.NFe.infNFe.dest.enderDest.nro == null ? "" : NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() == "" ? "" : ", " + NFeProc.NFe.infNFe.dest.enderDest.nro;
                St += NFeProc.NFe.infNFe.dest.enderDest.xCpl == null ? "" : NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() == "" ? "" : " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl;
                Linha["Endereco"] = St;
                Linha["Bairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                Linha["Municipio"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                Linha["UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, QuaneVia.Conversao.dropDownListTipoDado.ZeroPrimeiroCaracter);
                Linha["CEP"] = QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                Linha["Fone"] = QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                Linha["InscEst"] = NFeProc.NFe.infNFe.dest.IE;
                ds.Tables["dsDest"].Rows.Add(Linha);
                #region dsFat e dsDup
                Linha = ds.Tables["dsFat"].NewRow();
                Linha["Sistema"] = 1;
                // Payment indicators 0, 1 and 2 map to labels. Any other value leaves FormaPGTO
                // unset in the row.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0://0
                        Linha["FormaPGTO"] = "À Vista";
                        break;
                    case TNFeInfNFeIdeIndPag.Item1://1
                        Linha["FormaPGTO"] = "À Prazo";
                        break;
                    case TNFeInfNFeIdeIndPag.Item2://2
                        Linha["FormaPGTO"] = "Outros";
                        break;
                    default:
                        break;
                }
                // Invoice number and values are filled only when both cobr and cobr.fat exist. The
                // dsFat row is still added with just Sistema and the payment form.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        Linha["NumeroFatura"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        Linha["Original"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        Linha["Desconto"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        Linha["Liquido"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }
                ds.Tables["dsFat"].Rows.Add(Linha);
                Linha = ds.Tables["dsDup"].NewRow();
                // St is reset here and from now on collects the installment numbers of the first
                // column, which become Numero1.
                String Conta1 = St = "";
                String Vencimento1 = "";
                String Valor1 = "";
                String Conta2 = "";
                String Numero2 = "";
                String Vencimento2 = "";
                String Valor2 = "";
                // Contador is the 1-based position of the next installment. It drives the column
                // choice, the "n/total" text and the 20-item cap.
                int Contador = 1;
                Linha["Sistema"] = 1;
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // The print layout chooses the installment layout. Layout 0 splits
                        // installments into two newline-separated columns, layout 1 writes one
                        // running line into Conta1, and any other value leaves the installment
                        // fields unset.
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case TNFeInfNFeIdeTpImp.Item0://0
                                {
                                    foreach (TNFeInfNFeCobrDup Dup in NFeProc.NFe.infNFe.cobr.dup)
                                    {
                                        // Installments beyond the twentieth are skipped, but the
                                        // loop still walks the whole array. The total in "n/total"
                                        // is always dup.Length, so 25 installments print "1/25"
                                        // through "20/25".
                                        if (Contador > 20) continue;
                                        // Odd positions go to column 1 and even positions to
                                        // column 2. Contador++ reads the position before advancing
                                        // it. With three installments, Conta1 is "1/3\n3/3\n" and
                                        // Conta2 is "2/3\n".
                                        if (Contador % 2 != 0)
                                        {
                                            Conta1 = Conta1 + Contador++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            St = St + Dup.nDup + "\n";
                                            // A missing due date still appends a newline, so each
                                            // column's four strings stay line-aligned with each
                                            // other.
                                            Vencimento1 = Vencimento1 + (Dup.dVencSpecified ? QuaneVia.Conversao.DateTimeToString(Dup.dVenc) : "") + "\n";
                                            Valor1 = Valor1 + String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(Dup.vDup)) + "\n";
                                        }
                                        else
                                        {
                                            Conta2 = Conta2 + Contador++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            Numero2 = Numero2 + Dup.nDup + "\n";
                                            Vencimento2 = Vencimento2 + (Dup.dVencSpecified ? QuaneVia.Conversao.DateTimeToString(Dup.dVenc) : "") + "\n";
                                            Valor2 = Valor2 + String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(Dup.vDup)) + "\n";
                                        }
                                    }
                                    Linha["Conta1"] = Conta1;
                                    Linha["Numero1"] = St;
                                    Linha["DataVencimento1"] = Vencimento1;
                                    Linha["Valor1"] = Valor1;
                                    Linha["Conta2"] = Conta2;
                                    Linha["Numero2"] = Numero2;
                                    Linha["DataVencimento2"] = Vencimento2;
                                    Linha["Valor2"] = Valor2;
                                    break;
                                }
                            case TNFeInfNFeIdeTpImp.Item1://1
                                {
                                    foreach (TNFeInfNFeCobrDup Dup in NFeProc.NFe.infNFe.cobr.dup)
                                    {
                                        if (Contador > 20) continue;
                                        // Two spaces are placed only between entries, never before
                                        // the first. An entry reads "Parcela: 1/2 - 001 - Venc:
                                        // <date>: R$ <value>"; the "Venc: " part is dropped when
                                        // no date is specified.
                                        if (Conta1.Trim() != "")
                                            Conta1 += "  ";
                                        Conta1 += "Parcela: " + Contador++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " - " + Dup.nDup + " - " + (Dup.dVencSpecified ? "Venc: " + QuaneVia.Conversao.DateTimeToString(Dup.dVenc) : "") + ": R$ " + String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(Dup.vDup));

                                    }
                                    Linha["Conta1"] = Conta1;
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                }
                // The dsDup row is added even without billing data, holding only Sistema.
                ds.Tables["dsDup"].Rows.Add(Linha);
                #endregion
                #region dsCalculo
                Linha = ds.Tables["dsCalculo"].NewRow();
                Linha["Sistema"] = 1;
                // The municipal registration and the ISSQN totals are filled only when ISSQNtot is
                // present. The dsCalculo row is added either way.
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    Linha["InscrMunicipalPrestador"] = NFeProc.NFe.infNFe.emit.IM;
                    Linha["ValorTotalServicos"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    Linha["BaseCalculoISSQN"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    Linha["ValorISSQN"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }
                ds.Tables["dsCalculo"].Rows.Add(Linha);
                #endregion
                #region dsTransporte
                Linha = ds.Tables["dsTransporte"].NewRow();
                Linha["Sistema"] = 1;
                if (NFeProc.NFe.infNFe.transp != null)
                {
                    String modalidade = "";
                    // Freight modes 0 and 1 get labels, and any other mode leaves the column as an
                    // empty string. This column is only written when transp exists.
                    switch (NFeProc.NFe.infNFe.transp.modFrete)
                    {
                        case TNFeInfNFeTranspModFrete.Item0://0
                            modalidade = "0 - Por Conta do Emitente";
                            break;
                        case TNFeInfNFeTranspModFrete.Item1://1
                            modalidade = "1 - Por Conta do Destinatario";
                            break;
                        default:
                            break;
                    }
                    Linha["ModalidadeFrete"] = modalidade;
                    if (NFeProc.NFe.infNFe.transp.transporta != null)
                    {
                        Linha["Nome"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                        // The carrier's document gets the same CPF/CNPJ split as the issuer and
                        // recipient, but only when Item is not null.
                        if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                        {
                            St = NFeProc.NFe.infNFe.transp.transporta.Item;
                            Linha["CNPJCPF"] = St.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(St) : QuaneVia.Conversao.StringToCPF(St);
                        }
                        Linha["Endereco"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                        Linha["Municipio"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                        // The carrier UF is written only when UFSpecified is true. The vehicle UF
                        // below is converted without such a flag check.
                        if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                            Linha["UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, QuaneVia.Conversao.dropDownListTipoDado.ZeroPrimeiroCaracter);
                        Linha["InscEstadual"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                    }
                    if (NFeProc.NFe.infNFe.transp.veicTransp != null)
                    {
                        Linha["Placa"] = NFeProc.NFe.infNFe.transp.veicTransp.placa;
                        Linha["RNTC"] = NFeProc.NFe.infNFe.transp.veicTransp.RNTC;
                        Linha["UF1"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.transp.veicTransp.UF, QuaneVia.Conversao.dropDownListTipoDado.ZeroPrimeiroCaracter);
                    }
                    // Only the first volume entry is shown, and later entries are ignored. An
                    // empty vol array throws here, which ends in the catch. Weights use four
                    // decimals, so 12.5 gives "12.5000".
                    if (NFeProc.NFe.infNFe.transp.vol != null)
                    {
                        Linha["Quantidade"] = NFeProc.NFe.infNFe.transp.vol[0].qVol;
                        Linha["Especie"] = NFeProc.NFe.infNFe.transp.vol[0].esp;
                        Linha["Marca"] = NFeProc.NFe.infNFe.transp.vol[0].marca;
                        Linha["Numeracao"] = NFeProc.NFe.infNFe.transp.vol[0].nVol;
                        Linha["PesoBruto"] = String.Format("{0:0,0.0000}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoB));
                        Linha["PesoLiquido"] = String.Format("{0:0,0.0000}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoL));
                    }
                }
                ds.Tables["dsTransporte"].Rows.Add(Linha);
                #endregion
                // Each product line gets its own dsNFeItens row. St starts as the product name and
                // collects extra lines, and the result becomes Descricao.
                foreach (TNFeInfNFeDet det in NFeProc.NFe.infNFe.det)
                {
                    Linha = ds.Tables["dsNFeItens"].NewRow();
                    Linha["Sistema"] = 1;
                    Linha["Codigo"] = det.prod.cProd;
                    St = det.prod.xProd;
                    Linha["CodigoNCM"] = det.prod.NCM;
                    Linha["CFOP"] = det.prod.CFOP;
                    Linha["UN"] = det.prod.uCom;
                    // Quantity is shown with four decimals and unit value with eight. The line
                    // value uses two decimals, while Desconto is stored as the raw string.
                    Linha["Quantidade"] = String.Format("{0:0,0.0000}", QuaneVia.Conversao.StringToDouble(det.prod.qCom));
                    Linha["ValorUnitario"] = String.Format("{0:0,0.00000000}", QuaneVia.Conversao.StringToDouble(det.prod.vUnCom));
                    Linha["ValorComDesconto"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(det.prod.vProd));
                    Linha["Desconto"] = det.prod.vDesc;
                    // These two strings hold the formatted ICMS-ST base and value for the current
                    // item. They are filled only by the ICMS10, 30, 60, 70 and 90 branches, and
                    // decide below whether an ST line is added to the description.
                    string St_VBCST = "";
                    string St_VICMSST = "";
                    if (det.imposto.ICMS != null)
                    {
                        if (det.imposto.ICMS.Item != null)
                        {
                            // The branches compare the exact runtime type. An ICMS group not
                            // listed here, or a subtype of a listed one, leaves all tax columns of
                            // the row unset.
                            if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                            {
                                string orig = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                                // SituacaoTributaria is the origin text directly followed by the
                                // CST text, with no separator.
                                Linha["SituacaoTributaria"] = orig + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                                Linha["BaseCalculo"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).vBC));
                                Linha["Aliquota"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).pICMS));
                                Linha["Valor"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).vICMS));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                            {
                                string orig = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                                Linha["SituacaoTributaria"] = orig + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                                Linha["BaseCalculo"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vBC));
                                Linha["Aliquota"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).pICMS));
                                Linha["Valor"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vICMS));
                                Linha["ValorST"] = St_VICMSST = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vICMSST));
                                Linha["BaseST"] = St_VBCST = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vBCST));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                            {
                                string orig = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                                Linha["SituacaoTributaria"] = orig + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                                Linha["BaseCalculo"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).vBC));
                                Linha["Aliquota"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).pICMS));
                                Linha["Valor"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).vICMS));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                            {
                                string orig = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                                Linha["SituacaoTributaria"] = orig + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                                Linha["ValorST"] = St_VICMSST = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).vICMSST));
                                Linha["BaseST"] = St_VBCST = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).vBCST));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                            {
                                // For this group only the tax situation is filled. Base, rate and
                                // value columns stay unset.
                                string orig = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)det.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                                Linha["SituacaoTributaria"] = orig + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)det.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                            {
                                string orig = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                                Linha["SituacaoTributaria"] = orig + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                                Linha["BaseCalculo"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).vBC));
                                Linha["Aliquota"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).pICMS));
                                Linha["Valor"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).vICMS));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                            {
                                string orig = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                                Linha["SituacaoTributaria"] = orig + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                                Linha["ValorST"] = St_VICMSST = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).vICMSST));
                                Linha["BaseST"] = St_VBCST = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).vBCST));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                            {
                                string orig = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                                Linha["SituacaoTributaria"] = orig + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                                Linha["BaseCalculo"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vBC));
                                Linha["Aliquota"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).pICMS));
                                Linha["Valor"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vICMS));
                                Linha["ValorST"] = St_VICMSST = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vICMSST));
                                Linha["BaseST"] = St_VBCST = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vBCST));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                            {
                                string orig = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                                Linha["SituacaoTributaria"] = orig + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.StringCaixaBaixa);
                                Linha["BaseCalculo"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vBC));
                                Linha["Aliquota"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).pICMS));
                                Linha["Valor"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vICMS));
                                Linha["ValorST"] = St_VICMSST = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vICMSST));
                                Linha["BaseST"] = St_VBCST = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vBCST));
                            }
                        }
                    }
                    if (det.imposto.IPI != null)
                    {
                        if (det.imposto.IPI.Item != null)
                        {
                            // Only the IPITrib form fills the IPI columns. Other IPI item types
                            // leave ValorIPI and IPIAliquota unset.
                            if (det.imposto.IPI.Item.GetType() == typeof(TNFeInfNFeDetImpostoIPIIPITrib))
                            {
                                Linha["ValorIPI"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).vIPI));
                                // The IPI rate is filled only when the second element name is pIPI,
                                // and it is then read from Items[1].
                                if (((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).ItemsElementName != null)
                                {
                                    if (((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).ItemsElementName[1] == ItemsChoiceType.pIPI)
                                    {
                                        Linha["IPIAliquota"] = String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).Items[1]));
                                    }
                                }
                            }
                        }
                    }
                    // The ST line is added only when both ST strings were set by one of the
                    // ST-bearing branches and neither equals the literal "0.00". It is appended
                    // under the product name as "BC ICMS ST: <base>,  Valor ICMS ST: <value>".
                    if (St_VBCST != "")
                        if (St_VICMSST != "")
                            if (St_VBCST != "0.00")
                                if (St_VICMSST != "0.00")
                                    St = St + "\r\n" + "BC ICMS ST: " + St_VBCST + ",  " + "Valor ICMS ST: " + St_VICMSST;
                    // The commercial and taxable unit values are compared as raw strings, not as
                    // numbers. So "10.00" and "10.0" count as different and add the taxable unit
                    // line.
                    if (det.prod.vUnCom != det.prod.vUnTrib)
                        St = St + "\r\n" + "V.Unitário Trib: " + String.Format("{0:0,0.00000000}", QuaneVia.Conversao.StringToDouble(det.prod.vUnTrib)) + " UN Trib: " + det.prod.uTrib;
                    // Null or blank additional product info adds nothing. Otherwise it is appended
                    // with single quotes doubled, like the invoice-level additional data.
                    if (det.infAdProd != null)
                        if (det.infAdProd.Trim() != "")
                            St = St + "\r\n" + "Informações Adicionais: " + det.infAdProd.Replace("'","''");
                    // The type of the first element alone decides the medicine path, and the loop
                    // then casts every element to the medicine type. A different element type
                    // later in the array throws, and an empty array throws at Items[0]; both end
                    // in the catch.
                    if (det.prod.Items != null)
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            String Valor = "";
                            String Lote = "";
                            foreach (TNFeInfNFeDetProdMed Lotes in det.prod.Items)
                            {
                                // The maximum prices and lot numbers are built as
                                // newline-separated lists in the same order. Each lot also adds a
                                // full text line to the description.
                                Valor = Valor + String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(Lotes.vPMC)) + "\n";
                                Lote = Lote + Lotes.nLote + "\n";
                                St = St + "\r\n" + "Lote: " + Lotes.nLote + ", Qtde: " + String.Format("{0:0,0.0000}", QuaneVia.Conversao.StringToDouble(Lotes.qLote)) + ", Fabric: " + QuaneVia.Conversao.DateTimeToString(Lotes.dFab) + ", Validade: " + QuaneVia.Conversao.DateTimeToString(Lotes.dVal) + ", Vlr.Maximo: " + String.Format("{0:0,0.00}", QuaneVia.Conversao.StringToDouble(Lotes.vPMC));
                            }
                            Linha["ValorMaxVenda"] = Valor;
                            Linha["NumeroLote"] = Lote;
                        }
                    // The vehicle block reads only Items[0]. Any further elements of the array are
                    // ignored.
                    if (det.prod.Items != null)
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            TNFeInfNFeDetProdVeicProd Veiculo = (TNFeInfNFeDetProdVeicProd)det.prod.Items[0];
                            string Operacao = "";
                            string Tipo = "";
                            // Condition and operation codes get numbered labels. Values with no
                            // case leave the label empty, and the remaining lines are still
                            // written.
                            switch (Veiculo.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item0://0
                                    Operacao = "0 - Acabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item1://1
                                    Operacao = "1 - Inacabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item2://2
                                    Operacao = "2 - Semi-Acabado";
                                    break;
                                default:
                                    break;
                            }
                            switch (Veiculo.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0://0
                                    Tipo = "0 - Venda Concessionaria";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1://1
                                    Tipo = "1 - Faturamento Direto";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2://2
                                    Tipo = "2 - Venda Direta";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3://3
                                    Tipo = "3 - Outros";
                                    break;
                                default:
                                    break;
                            }
                            // Each vehicle field is appended as its own "\r\n"-separated labelled
                            // line, using the raw string values of the vehicle fields.
                            St = St + "\r\n" + "Tipo Veículo: " + Veiculo.tpVeic + " Modelo: " + Veiculo.cMod;
                            St = St + "\r\n" + "Ano Fabricação: " + Veiculo.anoFab + " Ano Modelo: " + Veiculo.anoMod;
                            St = St + "\r\n" + "Chassi: " + Veiculo.chassi + " Motor: " + Veiculo.nMotor;
                            St = St + "\r\n" + "Série: " + Veiculo.nSerie + " Cilindradas: " + Veiculo.CMKG + " Potência: " + Veiculo.pot + " Combustivel: " + Veiculo.CM3;
                            St = St + "\r\n" + "Peso Liquido: " + Veiculo.pesoL + " Peso Bruto: " + Veiculo.pesoB;
                            St = St + "\r\n" + "Combustivel: " + Veiculo.tpComb + " Distância Entre Eixos: " + Veiculo.dist;
                            St = St + "\r\n" + "Código Cor: " + Veiculo.cCor + " Descrição Cor: " + Veiculo.xCor;
                            St = St + "\r\n" + "Modalidade Frete: " + Operacao + " Verificador Chassis: " + Veiculo.VIN + " Situação Veiculo: " + Veiculo.tpVeic;
                            St = St + "\r\n" + "Espécie: " + Veiculo.espVeic + " Tp.Operação: " + Tipo;
                            St = St + "\r\n" + "RENAVAM: " + Veiculo.RENAVAM;
                        }
                    // Descricao receives the product name plus every line appended above. The row
                    // is added only after all branches for this item have run.
                    Linha["Descricao"] = St;
                    ds.Tables["dsNFeItens"].Rows.Add(Linha);
                }
                // The caller always gets the six single-row tables, even when their source
                // sections were absent. Some rows may hold little more than Sistema. Items can
                // only add rows to dsNFeItens.
                return ds;
            }
            catch (Exception ex)
            {
                // Any failure in the method, whatever its cause, is rethrown as this EvbeRen
                // with the same fixed support texts. Only the message carries the original text
                // and its inner exception's message, and the original exception object is not
                // attached.
                QuaneVia.EvbeRen LibEx = new QuaneVia.EvbeRen(ex.Message + "\n" + (ex.InnerException != null ? ex.InnerException.Message : ""));
                // The support code, the description of what happened and the user actions are the
                // same fixed texts for every failure. A caller cannot tell the cause from these
                // fields; only the message, built from ex and its inner exception, differs.
                LibEx.InformacaoSuporte = "Mensagem 5 do Usuário";
                LibEx.OqueAconteceu = "Falta de informações obrigatorias no xml." +
                    "\r\n" + "Valor da Aliquota: pICMS";
                LibEx.AcaoUsuario = "Responsável pela Geração do XML." +
                    "\r\n" + "Verificar se todos os campos obrigatorios foram informados." +
                    "\r\n" + "Responsável pelo Envio do XML para o SEFAZ." +
                    "\r\n" + "Verificar se os dados da mensagem 5 esta sendo respeitado no envio dos dados." +
                    "\r\n" + "Verificar se o tipos de dados preenchidos e o tamanho respeita o manual de configuração do aplicativo do sefaz.";
                throw LibEx;
            }
        }

    }
}
