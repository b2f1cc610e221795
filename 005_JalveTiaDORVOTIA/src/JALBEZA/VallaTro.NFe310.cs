/*
 * Builds the dataset behind the printed invoice layout from a deserialized authorized-invoice
 * object of the PL_008d schema classes, all within one static method of the partial VallaTro
 * class. The method walks the emitter, recipient, billing, instalment, service-tax, transport and
 * item nodes in that order and copies them, already formatted as display text, into named tables
 * of a new dsDanfe. Formatting of document numbers, postal codes, phones, enum codes and numbers
 * is handed to QuaneVia.Conversao, and the barcode caption comes from the unqualified GerarChave
 * call. Every section follows the same NewRow, fill, Rows.Add pattern on one reused DataRow
 * variable and the scratch strings tTemp and sTemp, so each section has to add its row before the
 * variable is reassigned. Any exception thrown along the way leaves the method as a single wrapped
 * error type.
 */
using System;
using System.Data;

namespace JalveTia.DORVOTIA.JALBEZA
{
    public partial class VallaTro
    {
        /// <summary>
        /// Returns a new dsDanfe filled from NFeProc. DadosEmitente, DadosDestinatario,
        /// DadosCobranca, DadosDuplicatas, DadosISSQN and DadosTransportadora each get exactly one
        /// row, and DadosProdutoServico gets one row per det entry, in document order. logotipo is
        /// stored in the emitter row, and cliente only decides the title label. Nodes such as emit,
        /// dest, ide, total, transp and det are read without null checks, so the NFe must be
        /// complete; a missing node surfaces through the catch block below.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(
                                       EnotaNFe.Modelos.MSEFAZ.PL_008d.TNfeProc NFeProc,
                                       byte[] logotipo,
                                       Modelos.TClienteWebR cliente)
        {
            // Any failure while building the set is rethrown as EvbeRen with code
            // ELSWGERDANFE001, with the original exception kept as the inner exception.
            try
            {
                // The typed set is created fresh on every call, so nothing is shared between
                // invoices. Tables and columns are looked up by name strings, so renaming one in
                // dsDanfe breaks this method at run time rather than at compile time.
                dsDanfe ds111 = new dsDanfe();
                // NewRow only creates a detached row with the table's schema; it joins the table
                // at Rows.Add at the end of the section. Columns never assigned keep their column
                // default, which is DBNull unless the schema sets another.
                DataRow dr = ds111.Tables["DadosEmitente"].NewRow();

                string tTemp = NFeProc.NFe.infNFe.emit.Item;
                dr["CNPJ"] = tTemp.Trim().Length < 14 ?
                                QuaneVia.Conversao.StringToCPF(tTemp) :
                                QuaneVia.Conversao.StringToCNPJ(tTemp);
                dr["InscEstadual"] = NFeProc.NFe.infNFe.emit.IE;
                dr["InscEstadSubstTrib"] = NFeProc.NFe.infNFe.emit.IEST;
                dr["RazSocial"] = NFeProc.NFe.infNFe.emit.xNome;
                dr["Endereco"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // The number is stored with a leading ", " so the layout can print it straight
                // after the street, as in a street name followed by ", 120"; a blank number
                // becomes "". nro is trimmed without a null check, so it must be present.
                dr["xNro"] = NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "";
                dr["xCpl"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                dr["Bairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                dr["Cidade"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                // Descricao asks EnumToString for the descriptive text of the state enum rather
                // than its code, which is the Codigo form used further down.
                dr["UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, QuaneVia.Conversao.dropDownListTipoDado.Descricao);
                // Nested ternary: a null CEP and a blank CEP both give "". Only a non-blank value
                // reaches StringToCEP, so the formatter never receives null from this line.
                dr["CEP"] = NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "" : "";
                // Uses the same null/blank guard as CEP. The "Tel.: " caption is added only when a
                // number exists, so an emitter without a phone leaves no stray caption.
                dr["Telefone"] = NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Tel.: " + QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "" : "";
                // The title is "DANFE SIMPLIFICADO" when cliente is given and any of the three
                // ListaAplicacoes lookups returns non-null. A null cliente short-circuits to
                // "DANFE" before the collection is touched. The keys are used as opaque literals.
                dr["DANFELabelTituloTipo"] = cliente != null && ( 
                        cliente.ListaAplicacoes["2G9OA1IV3ET12R"] != null ||
                        cliente.ListaAplicacoes["2G7XLJ8DVX"] != null ||
                        cliente.ListaAplicacoes["2GD9S9JOHA921D4A07"] != null
                    ) ? "DANFE SIMPLIFICADO" : "DANFE";
                dr["TipoDocFiscal"] = 1;
                string sTemp = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                // The invoice number is left-padded to nine characters and cut into three groups
                // of three. For example, nNF "1234" becomes "000001234" and then "000.001.234".
                // PadLeft never shortens the string, so only its first nine characters reach the
                // output.
                dr["NumNota"] = sTemp.Substring(0, 3) + "." + sTemp.Substring(3, 3) + "." + sTemp.Substring(6, 3);
                // The series is padded to three characters, so "1" becomes "001"; a longer value
                // is kept whole.
                dr["Serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');

                // Codigo selects the code form of the enum, and that code is what is stored for
                // the environment and emission type.
                dr["TipoAmbiente"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb,QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                dr["TipoEmissDoc"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                // The emitter row keeps this tpNF code for TipoDocFiscal, replacing the constant
                // assigned a few statements earlier.
                dr["TipoDocFiscal"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                // The authorization text is the protocol number, a space and the reception time in
                // its default ToString form. An NFeProc without protNFe gets an empty string
                // instead of an exception.
                dr["Prot_AutorizacaoUso"] = NFeProc.protNFe != null ? NFeProc.protNFe.infProt.nProt + " " + NFeProc.protNFe.infProt.dhRecbto.ToString() : "";
                
                // The key from GerarChave is spaced into groups for the barcode caption. Each
                // Insert shifts the rest of the string right by one, so the index steps by 5: four
                // original characters plus the space just added. The loop runs for i = 4, 9, …,
                // 39, giving eight inserts. The first 32 characters therefore come out as eight
                // groups of four, and the remainder stays as one block. Insert throws if the key
                // is shorter than 32 characters.
                sTemp = GerarChave(NFeProc.NFe);
                for (int i = 4; i < 42; i += 5)
                    sTemp = sTemp.Insert(i, " ");
                dr["CodBarraChaveAcesso"] = sTemp;

                dr["NaturezaOperacao"] = NFeProc.NFe.infNFe.ide.natOp;
                // DateTime.Parse reads dhEmi with the current culture. Quoting the slashes in the
                // format keeps a literal "/" whatever the culture's date separator is. When dhEmi
                // carries a UTC offset, Parse converts it to the machine's local time, so the
                // printed day is the local calendar day.
                dr["data_Emissao"] = DateTime.Parse(NFeProc.NFe.infNFe.ide.dhEmi).ToString("dd'/'MM'/'yyyy");
                // The exit/entry moment is optional. A null or whitespace value leaves both
                // columns empty; otherwise the same value is split into a dd/MM/yyyy date here and
                // a 24-hour HH:mm:ss time on the next line, both parsed with the current culture.
                dr["Saida_Data"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("dd'/'MM'/'yyyy");
                dr["Saida_Hora"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("HH:mm:ss"); ;

                // Removing "NFe" from the Id attribute leaves the access key, which is then shown
                // in readable groups. Replace removes every occurrence of the text, not only the
                // prefix. With i = 4, 9, …, 49 the loop inserts ten spaces, one after every fourth
                // original character, so a 44-digit key becomes eleven groups of four. The key
                // must have at least 40 characters or Insert throws.
                sTemp = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                for (int i = 4; i < 50; i += 5)
                    sTemp = sTemp.Insert(i, " ");
                dr["NumeroChaveAcesso"] = sTemp;

                // Totals pass through StringToDouble and then the "N" format, which uses the
                // current culture's group separator and default decimal count. With two decimals,
                // 1234.5 prints as "1,234.50" under the invariant culture or "1.234,50" under
                // pt-BR. All these columns hold text, not numbers.
                dr["ValorBaseCalcICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                dr["ValorICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                dr["ValorBaseCalcICMSSubst"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                dr["ValorICMSSubst"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                dr["ValorTotProduto"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                dr["ValorTotFrete"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                dr["ValorTotSeguro"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                dr["ValorDesconto"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                dr["ValorOutrasDespesasAcessor"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                dr["ValorTotIPI"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                dr["ValorTotalNota"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                
                // The logo bytes go only into the emitter row, so the layout has to read the image
                // from that table.
                dr["ImgLogotipo"] = logotipo;

                // The free-text block starts with infCpl when infAdic exists, and with an empty
                // string otherwise.
                string tTexto = NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl : "";
                // When a delivery address exists, it is appended on its own line after a CRLF. It
                // joins street, number, complement, district, city and the state description with
                // fixed separators, so an empty complement still leaves its ", " and " - " in
                // place.
                tTexto += NFeProc.NFe.infNFe.entrega != null ? "\r\nLocal de Entrega: " + NFeProc.NFe.infNFe.entrega.xLgr + ", " + NFeProc.NFe.infNFe.entrega.nro + ", " + NFeProc.NFe.infNFe.entrega.xCpl + " - " + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, QuaneVia.Conversao.dropDownListTipoDado.Descricao) : "";
                // The pickup address uses the same pattern, and it always comes after the delivery
                // line when both exist.
                tTexto += NFeProc.NFe.infNFe.retirada != null ? "\r\nLocal de Retirada: " + NFeProc.NFe.infNFe.retirada.xLgr + ", " + NFeProc.NFe.infNFe.retirada.nro + ", " + NFeProc.NFe.infNFe.retirada.xCpl + " - " + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, QuaneVia.Conversao.dropDownListTipoDado.Descricao) : "";
                // infAdFisco is appended last, on a new line, and only when both infAdic and
                // infAdFisco are non-null.
                tTexto += NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "\r\n" + NFeProc.NFe.infNFe.infAdic.infAdFisco : "" : "";
                dr["CampoTexto3"] = tTexto.Replace("\r\n", "\r\n");
                // Adding the row attaches it to the table. dr is reassigned immediately afterward,
                // so this call must come first or the emitter data would never reach the set.
                ds111.Tables["DadosEmitente"].Rows.Add(dr);
                


                // Recipient row. The CNPJ/CPF choice uses the same rule as for the emitter,
                // written with the comparison reversed: 14 or more trimmed characters is a CNPJ,
                // fewer is a CPF.
                dr = ds111.Tables["DadosDestinatario"].NewRow();
                dr["TipoDocFiscal"] = 1;
                tTemp = NFeProc.NFe.infNFe.dest.Item;
                dr["CNPJ"] = tTemp.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(tTemp) : QuaneVia.Conversao.StringToCPF(tTemp);
                dr["RazSocial"] = NFeProc.NFe.infNFe.dest.xNome;
                // The address becomes one Endereco string: street, then ", " and number, then a
                // space and the complement. Each part is skipped when null, and number and
                // complement are also skipped when blank. For example, street "Av. A", number "10"
                // and an empty complement give "Av. A, 10".
                tTemp = (NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "");
                tTemp += (NFeProc.NFe.infNFe.dest.enderDest.nro != null ? NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "" : "");
                tTemp += (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "" : "");
                dr["Endereco"] = tTemp;
                dr["Bairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                dr["Cidade"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                dr["UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, QuaneVia.Conversao.dropDownListTipoDado.Descricao);
                // Unlike the emitter section, CEP and phone go to the formatters without a null or
                // blank guard, so the helpers' own handling of empty input decides what is
                // printed.
                dr["CEP"] = QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                dr["Telefone"] = QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                dr["InscricaoEstadual"] = NFeProc.NFe.infNFe.dest.IE;

                ds111.Tables["DadosDestinatario"].Rows.Add(dr);




                // Billing row. indPag maps to one of three payment labels; a value outside those
                // cases leaves ParcelamentoPagamento unset.
                dr = ds111.Tables["DadosCobranca"].NewRow();
                dr["TipoDocFiscal"] = 1;
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeIdeIndPag.Item0:
                        dr["ParcelamentoPagamento"] = "A Vista";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeIdeIndPag.Item1:
                        dr["ParcelamentoPagamento"] = "A Prazo";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeIdeIndPag.Item2:
                        dr["ParcelamentoPagamento"] = "Outros";
                        break;
                }

                // The invoice summary values are written only when both cobr and cobr.fat exist.
                // Otherwise the row is still added with just the payment label and TipoDocFiscal,
                // so the table always gets its single row.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        dr["Fat_Fatura"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        dr["Fat_ValorOriginal"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        dr["Fat_ValorDesconto"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        dr["Fat_ValorLiquido"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }

                ds111.Tables["DadosCobranca"].Rows.Add(dr);




                // Instalments are laid out in two side-by-side column sets. The unsuffixed strings
                // take positions 1, 3, 5 and so on, and the B strings take positions 2, 4, 6 and
                // so on. nDup is the 1-based position of the next instalment and only advances
                // inside the nDup <= 20 guard, so it stops at 21 and every instalment after the
                // twentieth is skipped.
                dr = ds111.Tables["DadosDuplicatas"].NewRow();
                string xParcela = "";
                string xnDup = "";
                string xDVenc = "";
                string xvDup = "";
                string xParcelaB = "";
                string xnDupB = "";
                string xDVencB = "";
                string xvDupB = "";
                int nDup = 1;
                dr["TipoDocFiscal"] = 1;
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // Instalment numbers, due dates and values are written only for tpImp
                        // Item1. When cobr or dup is missing, the row is still added with only
                        // TipoDocFiscal.
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeIdeTpImp.Item1:
                                foreach (var dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    // Every appended value ends with CRLF, so line n of the
                                    // number, due-date and value strings describes the same
                                    // instalment. With three dups, the unsuffixed columns hold the
                                    // 1st and 3rd and the B columns hold the 2nd.
                                    if (nDup <= 20)
                                    {
                                        if (nDup % 2 != 0)
                                        {
                                            xParcela += nDup++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\r\n";
                                            xnDup += dup.nDup + "\r\n";
                                            // An empty dVenc still contributes an empty line,
                                            // which keeps the columns aligned. A null dVenc passes
                                            // the != "" test, and Convert.ToDateTime(null) returns
                                            // DateTime.MinValue, which prints as 01/01/0001.
                                            xDVenc += (dup.dVenc != "" ? Convert.ToDateTime(dup.dVenc).ToString("dd'/'MM'/'yyyy") : "") + "\r\n";
                                            xvDup += string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(dup.vDup)) + "\r\n";
                                        }
                                        else
                                        {
                                            // Even positions are formatted the same way into the B
                                            // strings.
                                            xParcelaB += nDup++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\r\n";
                                            xnDupB += dup.nDup + "\r\n";
                                            xDVencB += (dup.dVenc != "" ? Convert.ToDateTime(dup.dVenc).ToString("dd'/'MM'/'yyyy") : "") + "\r\n";
                                            xvDupB += string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(dup.vDup)) + "\r\n";
                                        }
                                    }
                                }

                                // Both column sets are written after the loop. With a single
                                // instalment, the B columns receive empty strings rather than
                                // staying unset.
                                dr["DuplicataNumero"] = xnDup;
                                dr["DuplicataDupVenc"] = xDVenc;
                                dr["DuplicataValor"] = xvDup;
                                dr["DuplicataNumeroB"] = xnDupB;
                                dr["DuplicataDupVencB"] = xDVencB;
                                dr["DuplicataValorB"] = xvDupB;
                                break;
                            case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeIdeTpImp.Item2:

                                foreach (var dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (nDup <= 20)
                                    {
                                        if (xParcela.Trim() != "")
                                            xParcela += "   ";
                                    }
                                }
                                dr["DuplicataNumero"] = xParcela;
                                break;
                        }
                    }
                }
                // The row is added whichever branch ran, keeping one row in DadosDuplicatas.
                ds111.Tables["DadosDuplicatas"].Rows.Add(dr);





                // ISSQN row. Its values are written only when total.ISSQNtot exists, and IM is
                // read from emit rather than from the totals node.
                dr = ds111.Tables["DadosISSQN"].NewRow();
                dr["TipoDocFiscal"] = 1;
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    dr["numInscMunic"] = NFeProc.NFe.infNFe.emit.IM;
                    dr["ISSQN_ValorTotalSevicos"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    dr["ValorBaseCalcISSQN"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    dr["ValorISSQN"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }

                ds111.Tables["DadosISSQN"].Rows.Add(dr);




                dr = ds111.Tables["DadosTransportadora"].NewRow();
                dr["TipoDocFiscal"] = 1;
                string modoFrete = "";
                // modFrete becomes a label made of the code plus text, such as "9 - Sem Frete". A
                // value not listed leaves the label empty, and it is still written to ModFrete.
                switch (NFeProc.NFe.infNFe.transp.modFrete)
                {
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeTranspModFrete.Item0:
                        modoFrete = "0 - Por conta do Emitente";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeTranspModFrete.Item1:
                        modoFrete = "1 - Por conta do Destinatário/Remetente";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeTranspModFrete.Item2:
                        modoFrete = "2 - Por conta de Terceiros";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeTranspModFrete.Item9:
                        modoFrete = "9 - Sem Frete";
                        break;
                }
                dr["ModFrete"] = modoFrete;

                // Carrier details require transp.transporta. Its Item holds CNPJ or CPF digits and
                // uses the same 14-character rule as the other parties, and it is skipped when
                // null.
                if (NFeProc.NFe.infNFe.transp.transporta != null)
                {
                    dr["RazSocial"] = NFeProc.NFe.infNFe.transp.transporta.xNome;

                    if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                    {
                        tTemp = NFeProc.NFe.infNFe.transp.transporta.Item;
                        dr["CNPJ"] = tTemp.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(tTemp) : QuaneVia.Conversao.StringToCPF(tTemp);
                    }

                    dr["Endereco"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    dr["Cidade"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                    // UFSpecified is the XmlSerializer flag for an optional value-type element.
                    // Checking it keeps the enum's default value from being printed when no state
                    // was sent.
                    if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                        dr["UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, QuaneVia.Conversao.dropDownListTipoDado.Descricao);
                    dr["InscricaoEstadua"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }
                // Items and ItemsElementName are parallel arrays for a schema choice, where the
                // name at index 0 tells what object sits at Items[0]. Only the first entry is
                // inspected, and vehicle data is read only when that entry is veicTransp, which is
                // why the cast to TVeiculo is valid.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == EnotaNFe.Modelos.MSEFAZ.PL_008d.ItemsChoiceType5.veicTransp)
                    {
                        dr["Veiculo_Placa"] = ((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                        dr["Veiculo_RegNacionalTransportadorCarga"] = ((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                        dr["Veiculo_UF"] = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF, QuaneVia.Conversao.dropDownListTipoDado.Descricao);
                    }
                }
                // Only the first volume entry is printed. Weights use "N3" plus " Kg.", so 12.5
                // prints as "12.500 Kg." under the invariant culture.
                if (NFeProc.NFe.infNFe.transp.vol != null)
                {
                    dr["Volume_Quantidade"] = NFeProc.NFe.infNFe.transp.vol[0].qVol;
                    dr["Volume_Especie"] = NFeProc.NFe.infNFe.transp.vol[0].esp;
                    dr["Volume_Marca"] = NFeProc.NFe.infNFe.transp.vol[0].marca;
                    dr["Volume_Numeracao"] = NFeProc.NFe.infNFe.transp.vol[0].nVol;
                    dr["Volume_PesoBruto"] = string.Format("{0:N3} Kg.", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoB));
                    dr["Volume_PesoLiquido"] = string.Format("{0:N3} Kg.", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoL));
                }
                ds111.Tables["DadosTransportadora"].Rows.Add(dr);




                // Each det becomes its own DadosProdutoServico row, added at the end of the
                // iteration. The same dr, sTemp and tTemp variables are reused for every item.
                foreach (var det in NFeProc.NFe.infNFe.det)
                {


                    dr = ds111.Tables["DadosProdutoServico"].NewRow();
                    dr["TipoDocFiscal"] = 1;
                    dr["Codigo"] = det.prod.cProd;
                    // sTemp holds the product description until the end of the loop body, where it
                    // is written to TipoLinha, so nothing in between may reuse sTemp.
                    sTemp = det.prod.xProd;

                    if (det.prod.Items != null)
                    {
                        // Medicine data is detected from the type of the first prod.Items entry.
                        // When it matches, every entry is cast to that type, and its vPMC and
                        // nLote are appended one per line, so PrecoMax and Lote line up entry by
                        // entry.
                        if (det.prod.Items[0].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdMed))
                        {
                            string pmcs = "";
                            string lots = "";
                            foreach (EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdMed item in det.prod.Items)
                            {
                                pmcs += QuaneVia.Conversao.DecimalToString(item.vPMC) + "\r\n";
                                lots += item.nLote + "\r\n";
                            }
                            dr["PrecoMax"] = pmcs;
                            dr["Lote"] = lots;
                        }
                    }

                    dr["ClassifFiscal"] = det.prod.NCM;
                    dr["CFOP"] = QuaneVia.Conversao.EnumToString(det.prod.CFOP);
                    dr["UnidadeMedida"] = det.prod.uCom;
                    // Quantity and unit price use four decimals ("N4"), so 2 prints as "2.0000",
                    // while the line total uses the default "N". Desconto keeps the raw XML
                    // string.
                    dr["Quantidade"] = string.Format("{0:N4}", QuaneVia.Conversao.StringToDouble(det.prod.qCom));
                    dr["ValorUnitario"] = string.Format("{0:N4}", QuaneVia.Conversao.StringToDouble(det.prod.vUnCom));
                    dr["ValorTotal"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(det.prod.vProd));
                    dr["Desconto"] = det.prod.vDesc;
                    // The first imposto item is expected to be the ICMS group. Its Item is then
                    // compared by exact runtime type with each ICMS situation class in turn;
                    // GetType() == typeof(...) does not match subclasses. Each matched branch
                    // writes CSOSN as orig's code followed by the CST or CSOSN code, and an
                    // unmatched type leaves all the ICMS columns unset.
                    if (det.imposto.Items[0].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS))
                    {
                        // ICMS00 fills the base, rate and ICMS value from vBC, pICMS and vICMS,
                        // each formatted with "N".
                        if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            tTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["CSOSN"] = tTemp + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["BaseCalcICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["AliqICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["ValorICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10))
                        {
                            tTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["CSOSN"] = tTemp + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["BaseCalcICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["AliqICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["ValorICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            // ValorICMSST is a per-unit figure: vICMSST divided by the taxable
                            // quantity qTrib, with 2 passed to DoubleToString. For example,
                            // vICMSST 10.00 over qTrib 4 gives 2.5 before it is shaped to two
                            // places.
                            dr["ValorICMSST"] = QuaneVia.Conversao.DecimalToString(
                                QuaneVia.Conversao.DoubleToString(QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST) / QuaneVia.Conversao.StringToDouble(det.prod.qTrib), 2));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS20))
                        {
                            // ICMS20 fills the base, rate and value but no ST amount.
                            tTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["CSOSN"] = tTemp + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["BaseCalcICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["AliqICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["ValorICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS30))
                        {
                            // ICMS30 sets no base, rate or ICMS value, only the code and the
                            // per-unit ST amount.
                            tTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["CSOSN"] = tTemp + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["ValorICMSST"] = QuaneVia.Conversao.DecimalToString(
                                QuaneVia.Conversao.DoubleToString(QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST) / QuaneVia.Conversao.StringToDouble(det.prod.qTrib), 2));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS40))
                        {
                            // ICMS40 writes only the code; the base and value columns stay unset.
                            tTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS40)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["CSOSN"] = tTemp + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS40)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS51))
                        {
                            tTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["CSOSN"] = tTemp + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["BaseCalcICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["AliqICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["ValorICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS60))
                        {
                            // ICMS60 takes the per-unit figure from vICMSSTRet rather than
                            // vICMSST, still divided by qTrib.
                            tTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS60)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["CSOSN"] = tTemp + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS60)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["ValorICMSST"] = QuaneVia.Conversao.DecimalToString(
                                QuaneVia.Conversao.DoubleToString(QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS60)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSSTRet) / QuaneVia.Conversao.StringToDouble(det.prod.qTrib), 2));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70))
                        {
                            // ICMS70, like ICMS10, fills both the plain ICMS values and the
                            // per-unit ST amount.
                            tTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["CSOSN"] = tTemp + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["BaseCalcICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["AliqICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["ValorICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            dr["ValorICMSST"] = QuaneVia.Conversao.DecimalToString(
                                QuaneVia.Conversao.DoubleToString(QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST) / QuaneVia.Conversao.StringToDouble(det.prod.qTrib), 2));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90))
                        {
                            tTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["CSOSN"] = tTemp + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["BaseCalcICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["AliqICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["ValorICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            dr["ValorICMSST"] = QuaneVia.Conversao.DecimalToString(
                                QuaneVia.Conversao.DoubleToString(QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST) / QuaneVia.Conversao.StringToDouble(det.prod.qTrib), 2));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart))
                        {
                            // ICMSPart is handled field for field like ICMS90.
                            tTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["CSOSN"] = tTemp + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["BaseCalcICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["AliqICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["ValorICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            dr["ValorICMSST"] = QuaneVia.Conversao.DecimalToString(
                                QuaneVia.Conversao.DoubleToString(QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST) / QuaneVia.Conversao.StringToDouble(det.prod.qTrib), 2));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSST))
                        {
                            // ICMSST writes only the code.
                            tTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSST)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["CSOSN"] = tTemp + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSST)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN101))
                        {
                            // The SN classes supply CSOSN instead of CST as the second part of the
                            // code. SN101 and SN102 write nothing else.
                            tTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN101)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["CSOSN"] = tTemp + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN101)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN102))
                        {
                            tTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN102)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["CSOSN"] = tTemp + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN102)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN201))
                        {
                            tTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            // SN201 and SN202 also fill the per-unit ST amount. The two
                            // assignments touch different columns, so their order does not matter.
                            dr["ValorICMSST"] = QuaneVia.Conversao.DecimalToString(QuaneVia.Conversao.DoubleToString(QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST) / QuaneVia.Conversao.StringToDouble(det.prod.qTrib), 2));
                            dr["CSOSN"] = tTemp + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN202))
                        {

                            tTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["ValorICMSST"] = QuaneVia.Conversao.DecimalToString(QuaneVia.Conversao.DoubleToString(QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST) / QuaneVia.Conversao.StringToDouble(det.prod.qTrib), 2));
                            dr["CSOSN"] = tTemp + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN500))
                        {
                            // SN500 writes only the code.
                            tTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN500)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["CSOSN"] = tTemp + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN500)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900))
                        {
                            // SN900 fills the code, base, rate, value and per-unit ST amount, the
                            // widest set among the SN classes.
                            tTemp = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["CSOSN"] = tTemp + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.Codigo);
                            dr["BaseCalcICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["AliqICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["ValorICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            dr["ValorICMSST"] = QuaneVia.Conversao.DecimalToString(QuaneVia.Conversao.DoubleToString(QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST) / QuaneVia.Conversao.StringToDouble(det.prod.qTrib), 2));
                        }
                    }


                    // IPI is looked for only at index 1 of imposto.Items, and only when more than
                    // one entry exists. Any other type at that index leaves the IPI columns unset.
                    if (det.imposto.Items.Length > 1)
                    {
                        if (det.imposto.Items[1].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpi))
                        {
                            // Only the IPITrib variant carries values. ValorTotIPI here is this
                            // item's vIPI, not the invoice total written to the emitter row.
                            if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpi)det.imposto.Items[1]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpiIPITrib))
                            {
                                dr["ValorTotIPI"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpiIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpi)det.imposto.Items[1]).Item).vIPI));
                                // IPITrib has its own choice arrays. When the first element name
                                // is qUnid, the second entry of its Items is formatted into
                                // IPI_ValorUnidTributavel.
                                if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpiIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpi)det.imposto.Items[1]).Item).ItemsElementName != null)
                                {
                                    if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpiIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpi)det.imposto.Items[1]).Item).ItemsElementName[0] == EnotaNFe.Modelos.MSEFAZ.PL_008d.ItemsChoiceType.qUnid)
                                    {
                                        dr["IPI_ValorUnidTributavel"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpiIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpi)det.imposto.Items[1]).Item).Items[1]));
                                    }
                                }
                            }
                        }
                    }


                    // TipoLinha receives the description held in sTemp since the start of the
                    // iteration, and Rows.Add then attaches this item's row.
                    dr["TipoLinha"] = sTemp;
                    ds111.Tables["DadosProdutoServico"].Rows.Add(dr);
                }
                // Every section has added its rows by this point, so the caller receives a fully
                // populated set.
                return ds111;
            }
            catch (Exception ex)
            {
                // Besides the message, the wrapper receives a description of the parameters and a
                // suggestion to validate the data passed in. Every failure above, from a null node
                // to an unparsable date, reaches the caller in this one shape.
                throw new QuaneVia.EvbeRen("ELSWGERDANFE001 - Problemas ao gerar o DANFE sem definição de layout",
                    ex, "Parâmetro enviados: PL_008d.TNfeProc NFeProc, byte[] logotipo", "Realizar a validação dos campos e dados repassados é o melhor caminho.", "Joao Exemplo");
            }
        }
    }
}
