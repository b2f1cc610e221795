/*
 * Builds a dsDanfe data set from a TNfeProc invoice, turning its XML-bound fields into
 * ready-to-print strings. geraDanfeDataSet reads the invoice once from top to bottom. Header,
 * emitter and key data go into tbEmitente. Recipient, payment, instalment, service-tax and
 * transport data each get a single row in their own table, and every det item becomes a
 * tbItensProd row. Numbers are rewritten with fixed decimals, document numbers and keys are
 * regrouped with dots or spaces, and text from several sources is joined into single columns. Any
 * exception is re-thrown as EvbeRen carrying support texts.
 */
namespace JalveTia.DORVOTIA.RALLABEX
{
    using System;
    using System.Data;
    using EnotaNFe.Modelos;
    using EnotaNFe.Modelos.MSEFAZ.PL_005a;
    using QuaneVia;
    using Modelos;

    public partial class VallaTro 
    {
        /// <summary>
        /// Fills one row each in the emitter, recipient, billing, instalment, tax and transport
        /// tables, then one tbItensProd row per det entry. Any failure while reading leaves through
        /// the catch below as an EvbeRen.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, byte[] logotipo, TClienteWebR cliente)
        {
            // One try covers the whole build. A required section read without a null check, such
            // as emit, ide, total or det, makes the call end in the catch instead of returning a
            // partly filled data set.
            try
            {
                // instancia dataset
                dsDanfe Dados = new dsDanfe();

                // Each row comes from its own table's NewRow, so it carries that table's columns.
                // The row only becomes part of the table when Rows.Add runs at the end of its
                // block, and anything that throws before that point leaves it out.
                DataRow NewRow = Dados.Tables["tbEmitente"].NewRow();
                // Item holds either a CPF or a CNPJ. Trim is called on it directly, so a null Item
                // throws and ends in the catch.
                string Valor = NFeProc.NFe.infNFe.emit.Item; // CPF ou o CNPJ Cobrimos ambas situações
                // The trimmed length picks the format. An 11-character value is under 14 and goes
                // to StringToCPF, and a 14-character value goes to StringToCNPJ.
                NewRow["CPFCNPJEmitente"] = Valor.Trim().Length < 14 ? QuaneVia.Conversao.StringToCPF(Valor) : QuaneVia.Conversao.StringToCNPJ(Valor);
                NewRow["IE"] = NFeProc.NFe.infNFe.emit.IE;
                NewRow["IEST"] = NFeProc.NFe.infNFe.emit.IEST;
                NewRow["Razao"] = NFeProc.NFe.infNFe.emit.xNome;
                NewRow["Logradouro"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // A number of "123" becomes "nº 123", and a blank one becomes an empty string so
                // the layout shows no stray prefix.
                NewRow["Numero"] = NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? "nº " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "";
                NewRow["Complemento"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                NewRow["Bairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                NewRow["Cidade"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                NewRow["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF);
                // A null or blank CEP gives an empty string, and only a non-blank value is passed
                // to StringToCEP.
                NewRow["CEP"] = NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "" : "";
                // The same null-then-blank test as the CEP guards the phone. When a number is
                // present, the "Telefone: " prefix goes in front of the formatted value.
                NewRow["Telefone"] = NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Telefone: " + Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "" : "";
                // With no client, the second text is used. With a client, "SEM VALOR FISCAL" is
                // chosen as soon as the ListaAplicacoes indexer gives a non-null result for any
                // one of the three keys, and otherwise the second text is used.
                NewRow["SLogan"] = (cliente != null) ? (cliente.ListaAplicacoes["DFEACBR"] != null || cliente.ListaAplicacoes["DFENG"] != null || cliente.ListaAplicacoes["JALVETIA"] != null) ? "SEM VALOR FISCAL" : "SKYNET FACTURE" : "SKYNET FACTURE";
                // Every row built by this method, including each item row, gets Id 1.
                NewRow["Id"] = 1;

                // The invoice number is padded to nine digits and split into three groups, so
                // "1234" becomes "000001234" and then "000.001.234". Substring needs all nine
                // characters, which the padding guarantees for shorter input.
                Valor = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                NewRow["NFe"] = Valor.Substring(0, 3) + "." + Valor.Substring(3, 3) + "." + Valor.Substring(6, 3);
                // The series is padded to three digits, so "1" becomes "001".
                NewRow["Serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                NewRow["TipoAmbiente"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.Valor);
                NewRow["TipoEmissao"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.Valor);
                NewRow["TipoNota"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.Valor);
                // Without protNFe the column is empty. Otherwise it holds the protocol number, a
                // space and dhRecbto in its default ToString form.
                NewRow["Protocolo"] = NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " " + NFeProc.protNFe.infProt.dhRecbto.ToString();
                // Each Insert adds one character, so stepping the index by five splits the text
                // into groups of four. Indexes 4, 9 and so on through 39 add eight spaces, so the
                // first 36 characters come out grouped and any rest stays joined. A key too short
                // for an index makes Insert throw and end in the catch.
                Valor = ConstruirChaveAcesso(NFeProc.NFe);
                for (int i = 4; i < 42; i += 5)
                    Valor = Valor.Insert(i, " ");
                NewRow["Chave"] = Valor;
                NewRow["NatOp"] = NFeProc.NFe.infNFe.ide.natOp;
                NewRow["DataEmissao"] = Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dEmi);
                // DataSaida follows the XmlSerializer Specified pattern: it is filled only when
                // the optional dSaiEnt element was present, and is empty otherwise.
                NewRow["DataSaida"] = NFeProc.NFe.infNFe.ide.dSaiEntSpecified ? Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dSaiEnt) : "";
                // Valor is cleared here so that NumeroLoja comes out empty when no nloja entry
                // exists, rather than keeping the date text set above.
                Valor = "";
                if (NFeProc.NFe.infNFe.infAdic != null) // Evitar null reference
                {
                    if (NFeProc.NFe.infNFe.infAdic.obsCont != null) // Busca Loja
                    {
                        foreach (TNFeInfNFeInfAdicObsCont XI in NFeProc.NFe.infNFe.infAdic.obsCont)
                        {
                            // The field name is lowercased and trimmed before matching, so " NLoja
                            // " also matches. If several entries match, the last one wins. An
                            // entry whose xCampo is null throws and ends in the catch.
                            switch (XI.xCampo.ToLower().Trim())
                            {
                                case "nloja":
                                    Valor = XI.xTexto;
                                    break;
                            }
                        } // Final do for each
                    }
                } // Evitar null reference
                NewRow["NumeroLoja"] = Valor;
                // Every "NFe" in the Id is removed before grouping. Indexes 4 through 49 add ten
                // spaces, so a 44-digit key comes out as eleven groups of four digits.
                Valor = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                for (int i = 4; i < 50; i += 5)
                    Valor = Valor.Insert(i, " ");
                NewRow["ChaveValida"] = Valor;
                // Each total is parsed by StringToDouble and written with two decimals.
                // string.Format uses the current culture, so the decimal separator depends on the
                // machine running the code.
                NewRow["TotalBCICMS"] = string.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                NewRow["TotalICMS"] = string.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                NewRow["TotalBCST"] = string.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                NewRow["TotalICMSST"] = string.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                NewRow["TotalProdutos"] = string.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                NewRow["TotalFrete"] = string.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                NewRow["TotalSeguro"] = string.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                NewRow["TotalDespAcess"] = string.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                NewRow["TOTALOUTRO"] = string.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                NewRow["TOTALIPI"] = string.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                NewRow["TotalNota"] = string.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                NewRow["Logotipo"] = logotipo;
                // InfCpl is built in steps: first infCpl, then the delivery and pickup addresses
                // when present, then the tax authority note when infAdic and infAdFisco are both
                // present. Adding a null infCpl to a string just gives the other text.
                Valor = (NFeProc.NFe.infNFe.infAdic == null) ? "" : NFeProc.NFe.infNFe.infAdic.infCpl;
                Valor += (NFeProc.NFe.infNFe.entrega == null) ? "" : " -ENTREGA: " + NFeProc.NFe.infNFe.entrega.xLgr +
                            " N:" + NFeProc.NFe.infNFe.entrega.nro
                            + " N:" + NFeProc.NFe.infNFe.entrega.xCpl
                            + " B:" + NFeProc.NFe.infNFe.entrega.xBairro
                            + " " + NFeProc.NFe.infNFe.entrega.xMun
                            + " " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF);
                Valor += (NFeProc.NFe.infNFe.retirada == null) ? "" : " -RETIRADA: " + NFeProc.NFe.infNFe.retirada.xLgr +
                            " N:" + NFeProc.NFe.infNFe.retirada.nro +
                            " N:" + NFeProc.NFe.infNFe.retirada.xCpl +
                            " B:" + NFeProc.NFe.infNFe.retirada.xBairro +
                            " " + NFeProc.NFe.infNFe.retirada.xMun +
                            " " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF);

                Valor += (NFeProc.NFe.infNFe.infAdic == null) ? "" : ((NFeProc.NFe.infNFe.infAdic.infAdFisco == null) ? "" : " - Informações Fiscais do Contribuinte: " + NFeProc.NFe.infNFe.infAdic.infAdFisco);
                // Every " - " in the joined text becomes "|", including any inside infCpl. For
                // example, "A - B" turns into "A|B". The " -ENTREGA:" and " -RETIRADA:" markers
                // have no space after the dash, so they stay as they are.
                NewRow["InfCpl"] = Valor.Replace(" - ", "|");

                Dados.Tables["tbEmitente"].Rows.Add(NewRow);

                // DADOS DO DESTINATÁRIO
                NewRow = Dados.Tables["tbDestinatario"].NewRow();

                NewRow["Id"] = 1;
                Valor = NFeProc.NFe.infNFe.dest.Item; // CPF ou o CNPJ Cobrimos ambas situações
                // This is the same CPF/CNPJ choice as for the emitter, written with the test the
                // other way round: 14 or more trimmed characters means CNPJ.
                NewRow["CPFCNPJEmitente"] = (Valor.Trim().Length >= 14) ? QuaneVia.Conversao.StringToCNPJ(Valor) : QuaneVia.Conversao.StringToCPF(Valor);
                NewRow["Razao"] = NFeProc.NFe.infNFe.dest.xNome;
                // Street, number and complement are joined into one column. For example, "Rua A",
                // "10" and "Sala 2" give "Rua A N:10 Sala 2". Null or blank number and complement
                // parts are dropped, and a null street becomes an empty string.
                Valor = (NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "") +
                (NFeProc.NFe.infNFe.dest.enderDest.nro != null ? NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? " N:" + NFeProc.NFe.infNFe.dest.enderDest.nro : "" : "") +
                (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "" : "");
                NewRow["Logradouro"] = Valor;
                NewRow["Bairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                NewRow["Cidade"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                NewRow["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF);
                Valor = NFeProc.NFe.infNFe.dest.enderDest.CEP;
                NewRow["CEP"] = Conversao.StringToCEP(Valor);
                Valor = NFeProc.NFe.infNFe.dest.enderDest.fone;
                NewRow["Telefone"] = Conversao.StringToTelefone(Valor);
                NewRow["IE"] = NFeProc.NFe.infNFe.dest.IE;

                Dados.Tables["tbDestinatario"].Rows.Add(NewRow);

                // DADOS COBRANÇA
                NewRow = Dados.Tables["tbCobranca"].NewRow();
                NewRow["Id"] = 1;
                // Only the three listed payment codes produce text. Any other value leaves
                // Pagamento at the column's default.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0:
                        NewRow["Pagamento"] = "a vista";
                        break;
                    case TNFeInfNFeIdeIndPag.Item1:
                        NewRow["Pagamento"] = "a prazo";
                        break;
                    case TNFeInfNFeIdeIndPag.Item2:
                        NewRow["Pagamento"] = "outros";
                        break;
                    default:
                        break;
                }
                // Invoice values are filled only when both cobr and fat exist. Without them, the
                // tbCobranca row holds just Id and Pagamento.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        NewRow["NumeroFatura"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        NewRow["ValorFatura"] = string.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        NewRow["TotalDespAcess"] = string.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        NewRow["ValorARecebFatura"] = string.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }
                Dados.Tables["tbCobranca"].Rows.Add(NewRow);

                // DADOS PRODUTO
                NewRow = Dados.Tables["tbProduto"].NewRow();
                // Eight strings collect the instalments. The first four take the odd-numbered
                // entries and the second four take the even-numbered ones, and each piece ends
                // with "|".
                string duplicata = "", duplicataNum = "", duplicataVenc = "", duplicataValor = "", duplicata2 = "", duplicataNum2 = "", duplicataVenc2 = "", duplicataValor2 = "";
                // numero is the 1-based instalment counter. It advances only when an instalment is
                // written, and it drives both the odd/even split and the limit of 20.
                int numero = 1;
                NewRow["Id"] = 1;
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // tpImp picks how instalments are laid out. Item1 splits them over two
                        // column sets, and Item2 joins them into one line. Any other value writes
                        // no instalment columns.
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case TNFeInfNFeIdeTpImp.Item1:
                                foreach (TNFeInfNFeCobrDup pv in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    // Once numero passes 20, the loop keeps running but adds
                                    // nothing, so at most 20 instalments are shown, 10 in each
                                    // column set in the Item1 layout.
                                    if ((numero <= 20))
                                    {
                                        // With three instalments, numbers 1 and 3 go to the first
                                        // set and number 2 to the second. That gives Duplicata
                                        // "1/3|3/3|" and Duplicata2 "2/3|". The total after the
                                        // slash is the full dup count, even beyond 20.
                                        if (((numero % 2) != 0))
                                        {
                                            duplicata = duplicata + numero++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "|";
                                            duplicataNum = duplicataNum + pv.nDup + "|";
                                            duplicataVenc = duplicataVenc + (pv.dVencSpecified ?
                                                        QuaneVia.Conversao.DateTimeToString(pv.dVenc) :
                                                        "")
                                                        + "|";
                                            duplicataValor = duplicataValor
                                                        + String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(pv.vDup)) + "|";
                                        }
                                        else
                                        {
                                            duplicata2 = duplicata2 + numero++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "|";
                                            duplicataNum2 = duplicataNum2 + pv.nDup + "|";
                                            duplicataVenc2 = duplicataVenc2 + (pv.dVencSpecified ?
                                                        QuaneVia.Conversao.DateTimeToString(pv.dVenc) :
                                                        "")
                                                        + "|";
                                            duplicataValor2 = duplicataValor2 + String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(pv.vDup)) + "|";
                                        }
                                    }
                                }
                                NewRow["Duplicata"] = duplicata;
                                NewRow["DuplicataNum"] = duplicataNum;
                                NewRow["DuplicataVenc"] = duplicataVenc;
                                NewRow["DuplicataValor"] = duplicataValor;
                                NewRow["Duplicata2"] = duplicata2;
                                NewRow["DuplicataNum2"] = duplicataNum2;
                                NewRow["DuplicataVenc2"] = duplicataVenc2;
                                NewRow["DuplicataValor2"] = duplicataValor2;
                                break;
                            case TNFeInfNFeIdeTpImp.Item2:
                                foreach (TNFeInfNFeCobrDup pv in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if ((numero <= 20))
                                    {
                                        // Five spaces separate entries, and they are added only
                                        // once the line already has text, so the line never starts
                                        // with spaces.
                                        if ((duplicata.Trim() != ""))
                                        {
                                            duplicata = (duplicata + "     ");
                                        }
                                        // Each entry reads like "Parc 1/2 001 (date) 10.00":
                                        // instalment number over total, dup number, due date and
                                        // value with two decimals.
                                        duplicata = duplicata + "Parc " + numero++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " " + pv.nDup + " " +
                                            (pv.dVencSpecified ? "(" + QuaneVia.Conversao.DateTimeToString(pv.dVenc) : "") +
                                            ") " + String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(pv.vDup));
                                    }
                                }
                                NewRow["Duplicata"] = duplicata;
                                break;
                        } // Fim do select
                    }
                }
                // The tbProduto row is added even when there are no instalments, and then it holds
                // only Id.
                Dados.Tables["tbProduto"].Rows.Add(NewRow);

                // impostos
                NewRow = Dados.Tables["tbImposto"].NewRow();
                // BCST and VST carry the ICMS ST base and value from the tax blocks below into the
                // item description text.
                string BCST = "", VST = "";
                NewRow["Id"] = 1;
                // The service-tax columns are filled only when ISSQNtot is present. Otherwise the
                // tbImposto row holds only Id.
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    NewRow["InscMunicipal"] = NFeProc.NFe.infNFe.emit.IM;
                    NewRow["ValorTotalServicos"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    NewRow["TotalBCICMS"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    NewRow["ISSQNTotal"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }
                Dados.Tables["tbImposto"].Rows.Add(NewRow);

                // transporte
                NewRow = Dados.Tables["tbTransporte"].NewRow();
                NewRow["Id"] = 1;
                // Without transp, the transport row holds only Id.
                if (NFeProc.NFe.infNFe.transp != null)
                {
                    String ModalidadeFrete = "";
                    // Only codes 0 and 1 are turned into text here. Any other modFrete value
                    // leaves ModalidadeFrete empty.
                    switch (NFeProc.NFe.infNFe.transp.modFrete)
                    {
                        case TNFeInfNFeTranspModFrete.Item0:
                            ModalidadeFrete = "0-Emitente";
                            break;
                        case TNFeInfNFeTranspModFrete.Item1:
                            ModalidadeFrete = "1-Destinatário";
                            break;
                    }
                    NewRow["ModalidadeFrete"] = ModalidadeFrete; //0 - por conta do emitente; 1 - por conta do destinatário; 2 - por conta de terceiros; 9 - sem frete
                    if (NFeProc.NFe.infNFe.transp.transporta != null)
                    {
                        NewRow["Razao"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                        // The carrier's CPF/CNPJ is optional, so it is checked for null before the
                        // same length-based formatting used above.
                        if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                        {
                            Valor = NFeProc.NFe.infNFe.transp.transporta.Item;
                            NewRow["CPFCNPJEmitente"] = Valor.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(Valor) : QuaneVia.Conversao.StringToCPF(Valor);
                        }
                        NewRow["EnderecoTransp"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                        NewRow["Cidade"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                        // UF is written only when its Specified flag is set, because an enum field
                        // that is absent from the XML still holds a default value.
                        if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                        {
                            NewRow["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF);
                        }
                        NewRow["IE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                    }
                    if (NFeProc.NFe.infNFe.transp.veicTransp != null)
                    {
                        NewRow["PlacaVeiculo"] = NFeProc.NFe.infNFe.transp.veicTransp.placa;
                        NewRow["RNTC"] = NFeProc.NFe.infNFe.transp.veicTransp.RNTC;
                        NewRow["UFVeiculo"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.veicTransp.UF);
                    }
                    // Only the first volume is printed, and weights use three decimals. An empty
                    // vol array throws and surfaces as EvbeRen.
                    if (NFeProc.NFe.infNFe.transp.vol != null)
                    {
                        NewRow["QTD"] = NFeProc.NFe.infNFe.transp.vol[0].qVol;
                        NewRow["Especie"] = NFeProc.NFe.infNFe.transp.vol[0].esp;
                        NewRow["Marca"] = NFeProc.NFe.infNFe.transp.vol[0].marca;
                        NewRow["Numero"] = NFeProc.NFe.infNFe.transp.vol[0].nVol;
                        NewRow["PesoBruto"] = String.Format("{0:F3}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoB));
                        NewRow["PesoLiquido"] = String.Format("{0:F3}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoL));
                    }
                }
                Dados.Tables["tbTransporte"].Rows.Add(NewRow);

                string descricao = "";

                // Each det entry becomes one tbItensProd row. An empty det array adds no item
                // rows, and a null one throws and ends in the catch.
                foreach (TNFeInfNFeDet prod in NFeProc.NFe.infNFe.det)
                {
                    // Resetting these for each item stops one item's ICMS ST figures from showing
                    // up in the text of the next item, whose tax type may not set them.
                    BCST = ""; VST = "";
                    // Dados do produto
                    NewRow = Dados.Tables["tbItensProd"].NewRow();
                    NewRow["Id"] = 1;
                    NewRow["CodigoPro"] = prod.prod.cProd;
                    // The product name starts the text that is built up below and finally stored
                    // in ISSBaseVal.
                    descricao = prod.prod.xProd;

                    NewRow["NCM"] = prod.prod.NCM;
                    NewRow["CFOP"] = prod.prod.CFOP;
                    NewRow["UN"] = prod.prod.uCom;

                    // Quantity and unit price use four decimals, and the line total uses two.
                    NewRow["Quantidade"] = String.Format("{0:F4}", QuaneVia.Conversao.StringToDouble(prod.prod.qCom));
                    NewRow["ValUnitario"] = String.Format("{0:F4}", QuaneVia.Conversao.StringToDouble(prod.prod.vUnCom));
                    NewRow["TotalProdutos"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(prod.prod.vProd));
                    // The discount is copied as the raw XML string, without parsing or
                    // reformatting.
                    NewRow["TotalDespAcess"] = prod.prod.vDesc;

                    if (prod.imposto.ICMS != null)
                    {
                        if (prod.imposto.ICMS.Item != null)
                        {
                            // The checks compare the exact runtime type. An ICMS group not listed
                            // here leaves Cst and all ICMS columns unset for the item.
                            if (prod.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                            {
                                var ic = (TNFeInfNFeDetImpostoICMSICMS00)prod.imposto.ICMS.Item;
                                NewRow["Cst"] = Conversao.EnumToString(ic.orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString(ic.CST, Conversao.dropDownListTipoDado.Valor);
                                NewRow["TotalBCICMS"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vBC));
                                NewRow["IVRate"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.pICMS));
                                NewRow["TotalICMS"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vICMS));
                            }

                            else if (prod.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                            {
                                var ic = (TNFeInfNFeDetImpostoICMSICMS10)prod.imposto.ICMS.Item;
                                NewRow["Cst"] = Conversao.EnumToString(ic.orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString(ic.CST, Conversao.dropDownListTipoDado.Valor);
                                NewRow["TotalBCICMS"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vBC));
                                NewRow["IVRate"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.pICMS));
                                NewRow["TotalICMS"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vICMS));
                                // The ST value and base are written to the row and also kept in
                                // VST and BCST, so the description can mention them. Only the 10,
                                // 30, 60, 70 and 90 groups set these two.
                                NewRow["AliquotaIPI"] = VST = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vICMSST));
                                NewRow["TotalBCST"] = BCST = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vBCST));
                            }

                            else if (prod.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                            {
                                var ic = (TNFeInfNFeDetImpostoICMSICMS20)prod.imposto.ICMS.Item;
                                NewRow["Cst"] = Conversao.EnumToString(ic.orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString(ic.CST, Conversao.dropDownListTipoDado.Valor);
                                NewRow["TotalBCICMS"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vBC));
                                NewRow["IVRate"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.pICMS));
                                NewRow["TotalICMS"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vICMS));
                            }

                            else if (prod.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                            {
                                var ic = (TNFeInfNFeDetImpostoICMSICMS30)prod.imposto.ICMS.Item;
                                NewRow["Cst"] = Conversao.EnumToString(ic.orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString(ic.CST, Conversao.dropDownListTipoDado.Valor);
                                NewRow["AliquotaIPI"] = VST = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vICMSST));
                                NewRow["TotalBCST"] = BCST = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vBCST));
                            }

                            else if (prod.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                            {
                                var ic = (TNFeInfNFeDetImpostoICMSICMS40)prod.imposto.ICMS.Item;
                                NewRow["Cst"] = Conversao.EnumToString(ic.orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString(ic.CST, Conversao.dropDownListTipoDado.Valor);
                            }

                            else if (prod.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                            {
                                var ic = (TNFeInfNFeDetImpostoICMSICMS51)prod.imposto.ICMS.Item;
                                NewRow["Cst"] = Conversao.EnumToString(ic.orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString(ic.CST, Conversao.dropDownListTipoDado.Valor);
                                NewRow["TotalBCICMS"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vBC));
                                NewRow["IVRate"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.pICMS));
                                NewRow["TotalICMS"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vICMS));
                            }

                            else if (prod.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                            {
                                var ic = (TNFeInfNFeDetImpostoICMSICMS60)prod.imposto.ICMS.Item;
                                NewRow["Cst"] = Conversao.EnumToString(ic.orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString(ic.CST, Conversao.dropDownListTipoDado.Valor);
                                NewRow["AliquotaIPI"] = VST = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vICMSST));
                                NewRow["TotalBCST"] = BCST = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vBCST));
                            }

                            else if (prod.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                            {
                                var ic = (TNFeInfNFeDetImpostoICMSICMS70)prod.imposto.ICMS.Item;
                                NewRow["Cst"] = Conversao.EnumToString(ic.orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString(ic.CST, Conversao.dropDownListTipoDado.Valor);
                                NewRow["TotalBCICMS"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vBC));
                                NewRow["IVRate"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.pICMS));
                                NewRow["TotalICMS"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vICMS));
                                NewRow["AliquotaIPI"] = VST = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vICMSST));
                                NewRow["TotalBCST"] = BCST = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vBCST));
                            }

                            else if (prod.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                            {
                                var ic = (TNFeInfNFeDetImpostoICMSICMS90)prod.imposto.ICMS.Item;
                                NewRow["Cst"] = Conversao.EnumToString(ic.orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString(ic.CST, Conversao.dropDownListTipoDado.Valor);
                                NewRow["TotalBCICMS"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vBC));
                                NewRow["IVRate"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.pICMS));
                                NewRow["TotalICMS"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vICMS));
                                NewRow["AliquotaIPI"] = VST = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vICMSST));
                                NewRow["TotalBCST"] = BCST = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(ic.vBCST));
                            }
                        }
                    }
                    // IPI columns are filled only for the IPITrib group. Other IPI groups leave
                    // TOTALIPI and AliquotaIPIProd unset.
                    if (prod.imposto.IPI != null)
                    {
                        if (prod.imposto.IPI.Item != null)
                        {
                            if (prod.imposto.IPI.Item.GetType() == typeof(TNFeInfNFeDetImpostoIPIIPITrib))
                            {
                                var impTrib = (TNFeInfNFeDetImpostoIPIIPITrib)prod.imposto.IPI.Item;
                                NewRow["TOTALIPI"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(impTrib.vIPI));
                                if (impTrib.ItemsElementName != null)
                                {
                                    // When the first choice element name is vBC, the entry at
                                    // index 1 of Items is parsed and written to AliquotaIPIProd.
                                    if (impTrib.ItemsElementName[0] == ItemsChoiceType.vBC)
                                    {
                                        NewRow["AliquotaIPIProd"] = String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(impTrib.Items[1]));
                                    }
                                }
                            }
                        }
                    }
                    // vicmsst collects the item's full description text, starting from the product
                    // name, and adds the other parts in order.
                    string vicmsst = descricao;
                    // The ST line is added only when both figures exist and neither equals "0,00".
                    // Because the figures come from string.Format in the current culture, zero
                    // matches "0,00" only where the comma is the decimal separator. For example, a
                    // base of 100,00 and a value of 18,00 add "\n Base de Calc.Subst.Tribut. R$
                    // 100,00 Valor do ICMS Subst.= R$ 18,00".
                    if (BCST != "")
                    {
                        if (VST != "")
                        { if (BCST != "0,00") { if (VST != "0,00") { vicmsst = vicmsst + "\n Base de Calc.Subst.Tribut. R$ " + BCST + " Valor do ICMS Subst.= R$ " + VST; } } }
                    }

                    // This compares the raw strings, not the numbers, so "10.00" and "10.0" count
                    // as different. In that case the taxable unit price, with four decimals, and
                    // its unit are appended.
                    if (prod.prod.vUnCom != prod.prod.vUnTrib)
                    {
                        vicmsst = vicmsst + "\n (" + String.Format("{0:F4}", QuaneVia.Conversao.StringToDouble(prod.prod.vUnTrib)) + " em " + prod.prod.uTrib;
                    }
                    // Extra product info is appended after " - ", and any " - " inside it becomes
                    // "|". The separator added here stays as it is, because Replace runs only on
                    // infAdProd.
                    if (prod.infAdProd != null)
                    {
                        if (prod.infAdProd.Trim() != "")
                            vicmsst = vicmsst + " - " + prod.infAdProd.Replace(" - ", "|");
                    }
                    if (prod.prod.Items != null)
                    {
                        // The first element of Items decides the kind of item. If it is a medicine
                        // entry, the loop walks every element of Items as a medicine entry.
                        if (prod.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            String Lote = "", qLote = "";
                            foreach (TNFeInfNFeDetProdMed med in prod.prod.Items)
                            {
                                // Maximum consumer prices and batch numbers are each joined with
                                // "|" into their own column. Each batch also adds a sentence to
                                // the description with quantity, manufacture date, expiry date and
                                // price.
                                Lote = Lote + String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(med.vPMC)) + "|";
                                qLote = qLote + med.nLote + "|";
                                vicmsst = vicmsst + " Lote: " + med.nLote + " Qtde Lote: " + String.Format("{0:F3}", QuaneVia.Conversao.StringToDouble(med.qLote)) + " Fabricação: "
                                + QuaneVia.Conversao.DateTimeToString(med.dFab) + " Validade: " + QuaneVia.Conversao.DateTimeToString(med.dVal) + " Preço Máximo Consumidor R$ " +
                                String.Format("{0:F2}", QuaneVia.Conversao.StringToDouble(med.vPMC));
                            }
                            NewRow["vPMC"] = Lote;
                            NewRow["nLote"] = qLote;
                        }
                    }
                    if (prod.prod.Items != null)
                    {
                        // Vehicle data is taken only from the first element of Items. Its fields
                        // are appended to the description as labelled text.
                        if (prod.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            var veic = (TNFeInfNFeDetProdVeicProd)prod.prod.Items[0];
                            string condVeic = "", tpOp = "";
                            // Unlisted condition or operation codes leave the matching text empty
                            // rather than throwing.
                            switch (veic.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item1: condVeic = "Acabado"; break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item2: condVeic = "Inacabado"; break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item3: condVeic = "Semiacabado"; break;
                            }
                            switch (veic.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0: tpOp = "Venda concessionária"; break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1: tpOp = "Faturamento direto"; break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2: tpOp = "Venda direta"; break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3: tpOp = "outros"; break;
                            }
                            vicmsst = vicmsst + "\nTIPO DE VEÍCULO: " + veic.tpVeic + " FAB.: " + veic.cMod;
                            vicmsst = vicmsst + " ANO FABRICAÇÃO: " + veic.anoFab + " MÓDELO: " + veic.anoMod;
                            vicmsst = vicmsst + " Chassi: " + veic.chassi + " NUM. MOTOR: " + veic.nMotor;
                            vicmsst = vicmsst + " NUM. SÉRIE: " + veic.nSerie + " CMKG: " + veic.CMKG + " POTÊNCIA: " + veic.pot + " CM3: " + veic.CM3;
                            vicmsst = vicmsst + " PESO L.: " + veic.pesoL + " PESO B.: " + veic.pesoB;
                            vicmsst = vicmsst + " TIPO DE COMBUSTÍVEL: " + veic.tpComb + " DISTÂNCIA ENTRE EIXOS: " + veic.dist;
                            vicmsst = vicmsst + " CÓDIGO COR: " + veic.cCor + " COR EXTERIOR: " + veic.xCor;
                            vicmsst = vicmsst + " COR INTERIOR: " + condVeic + " VIN: " + veic.VIN + " TIPO DE VEÍCULO: " + veic.tpVeic;
                            vicmsst = vicmsst + " ESPÉCIE: " + veic.espVeic + " TIPO DE OPERAÇÃO: " + tpOp;
                            vicmsst = vicmsst + " RENAVAM: " + veic.RENAVAM;
                        }
                    }
                    // All the text built for the item, from the name through any ST, unit,
                    // extra-info, batch or vehicle parts, is stored in the single ISSBaseVal
                    // column.
                    NewRow["ISSBaseVal"] = vicmsst;
                    Dados.Tables["tbItensProd"].Rows.Add(NewRow);
                } // impressão de dados do produto

                // The data set now holds one row in each of the six header tables and one
                // tbItensProd row per item.
                return Dados;
            }
            catch (System.Exception e)
            {
                // e itself is not passed on. Only its message and its inner exception's message,
                // joined by a space, reach EvbeRen.
                EvbeRen ext = new EvbeRen(e.Message + " " + (e.InnerException != null ? e.InnerException.Message : ""));
                // Fixed guidance texts are attached to the exception so a caller can show what
                // happened and what to do next alongside the error message.
                ext.InformacaoSuporte = "1) Para exibir os dados do arquivo XML em um objeto válido, verifique se ele está no padrão\npermitido pela especificação do NFe;";
                ext.OqueAconteceu = "Ao ler o arquivo XML ocorreu um erro que não foi possível tratar, conforme descrição abaixo:";
                ext.AcaoUsuario = "Verifique a descrição do erro para tomar atitudes necessárias para efetuar o tratamento dos dados.\nSugestão: se for necessário procurar o suporte do Fornecedor Exemplo, informe o Código Documento e a mensagem após fechar esta\n" +
                    "caixa de dialogo utilizando o botão Copiar, em seguida, cole a mensagem no corpo do email para que nossa equipe tenha os dados necessários\n" +
                    "para orientar da melhor forma possível o auxilio a solucionar seu problema. Para isto, envie a mensagem (CTRL+V)\n" +
                    "com uma descrição detalhada do que estava tentando fazer, e se possível um print screen da mensagem para o email\n" +
                    "suporte@fornecedor.example ou auxilio@fornecedor.example";
                // Callers always receive EvbeRen, never the original exception type.
                throw ext;
            }


        }
    }
}
