/*
 * Fills a typed DANFE data set from a processed NF-e so that a report can print it. The single
 * static method reads the emitter, identification, totals, extra information, recipient, billing,
 * installments, ISSQN and transport sections in that order. It writes one row each into the Danfe,
 * DadosProdutosServicos, Fatura, Duplicata, DadosProdutosServicosISSQN and Transportador tables,
 * then one Produto row per det item. Every value is stored as display text: documents go through
 * the CNPJ/CPF formatters, money through {0:N}, and dates through dd/MM/yyyy. Access keys are
 * split into groups of four, and long item descriptions are built by appending segments.
 */
using System;
using System.Data;
using System.Linq;
using Modelos;
using CNP = EnotaNFe.Modelos.MSEFAZ;

namespace JalveTia.DORVOTIA.RALLABEX
{
    /// <summary>  
    /// <para>* CLASSE VALLATRO *</para>
    /// <para>Classe que gera o DataSet do DANFE</para>  
    /// </summary>  
    public partial class VallaTro
    {
        /// <summary>
        /// Builds a new dsDanfe on every call and returns it only when every table was filled
        /// without an exception. logotipo is stored unchanged in the Danfe row. cliente may be
        /// null, which only changes the Danfe column. NFeProc must carry NFe.infNFe with emit, ide,
        /// total.ICMSTot, transp, dest and det present. A missing required element raises an
        /// exception inside the try, and the caller receives EvbeRen instead.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(CNP::PL_008d.TNfeProc NFeProc, byte[] logotipo, TClienteWebR cliente)
        {
            // The try spans the whole fill, so a failure in any table discards all rows built so
            // far.
            try
            {
                // Tables are looked up by name, so renaming a table or column in dsDanfe turns
                // into a runtime exception here rather than a compile error.
                dsDanfe rdsDanfe = new dsDanfe();

                // The {0:N} formats, QuaneVia's StringToDouble and the date parsing below follow the
                // thread culture, so it is forced to pt-BR, where 1234.5 formats as "1.234,50". The
                // change is not undone on return. The UI culture is only set when the culture was
                // not already pt-BR.
                if (System.Threading.Thread.CurrentThread.CurrentCulture.Name != "pt-BR")
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pt-BR");
                }

                // First row of the report header: emitter data, note identification, access keys,
                // ICMS totals and extra information. It is filled completely before Rows.Add at
                // the end of this block.
                DataRow drDanfe = rdsDanfe.Tables["Danfe"].NewRow();
                string documento = NFeProc.NFe.infNFe.emit.Item;
                drDanfe["Documento"] = documento.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(documento) : QuaneVia.Conversao.StringToCPF(documento);
                drDanfe["IE"] = NFeProc.NFe.infNFe.emit.IE;
                drDanfe["IEST"] = NFeProc.NFe.infNFe.emit.IEST;
                drDanfe["Nome"] = NFeProc.NFe.infNFe.emit.xNome;
                drDanfe["Endereco"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // The number carries its own ", " prefix, so the report can print it right after
                // the street: "Rua A" followed by ", 120". A blank number gives "", which leaves
                // no dangling comma.
                drDanfe["Numero"] = NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "";
                drDanfe["Complemento"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                drDanfe["Bairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                drDanfe["Municipio"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                // The state enum is turned into text with the default value of
                // dropDownListTipoDado. The ide fields below pass SemNomeCampo instead.
                drDanfe["UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, default(QuaneVia.Conversao.dropDownListTipoDado));
                // Null and blank CEP values are screened first, so StringToCEP only receives
                // non-blank text. Both cases store "".
                drDanfe["CEP"] = NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "" : "";
                // Same screening as the CEP. The "Fone: " label is added only when a phone is
                // present, so an absent phone leaves the cell empty rather than a bare label.
                drDanfe["Telefone"] = NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Fone: " + QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "" : "";
                // Picks the first fixed address when cliente has any of the DANFE, RELATORIOS or
                // DANFSE entries in ListaAplicacoes. It falls back to the second address when none
                // is present or cliente is null.
                drDanfe["Danfe"] = cliente != null ? cliente.ListaAplicacoes["DANFE"] != null || cliente.ListaAplicacoes["RELATORIOS"] != null || cliente.ListaAplicacoes["DANFSE"] != null ? "http://www.portal.example" : "www.suporte.example" : "www.suporte.example";
                // Every row written by this method gets the constant 1 in Ambiente. The
                // environment read from the XML goes separately into TipoAmbiente.
                drDanfe["Ambiente"] = 1;
                // nNF is left-padded to nine digits and then cut into three dotted groups. For
                // example, "1234" becomes "000001234" and then "000.001.234".
                string nNF = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                drDanfe["nNF"] = nNF.Substring(0, 3) + "." + nNF.Substring(3, 3) + "." + nNF.Substring(6, 3);
                // Series is left-padded to three digits, so "1" prints as "001".
                drDanfe["Serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                drDanfe["TipoAmbiente"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                drDanfe["TipoEmissao"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                drDanfe["TipoNotaFiscal"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                // Without protNFe the note has no authorization protocol and the field stays "".
                // Otherwise it reads "nProt - dd/MM/yyyy HH:mm". DateTime.Parse converts a
                // timestamp that carries a UTC offset to the machine's local time before
                // formatting.
                drDanfe["Protocolo"] = NFeProc.protNFe == null ? "" : String.Concat(NFeProc.protNFe.infProt.nProt, " - ", DateTime.Parse(NFeProc.protNFe.infProt.dhRecbto).ToString("dd/MM/yyyy HH:mm"));
                // Access key with a space inserted every four characters. Each Insert lengthens
                // the string by one, so stepping i by 5 keeps the groups at four characters. i
                // takes 4, 9, …, 39, which inserts eight spaces. Insert throws when i exceeds the
                // current length, so this loop needs a key of at least 32 characters.
                string chaveDeAcesso = ConstruirChaveAcesso(NFeProc.NFe);
                for (int i = 4; i < 42; i += 5)
                {
                    chaveDeAcesso = chaveDeAcesso.Insert(i, " ");
                }
                drDanfe["ChaveDeAcesso"] = chaveDeAcesso;
                drDanfe["NaturezaOperacao"] = NFeProc.NFe.infNFe.ide.natOp;
                // dhEmi is required. A null or unparsable value throws and ends the whole fill
                // through the catch.
                drDanfe["EmissaoNF"] = DateTime.Parse(NFeProc.NFe.infNFe.ide.dhEmi).ToString("dd/MM/yyyy HH:mm");
                // dhSaiEnt is optional. When blank, both the date column and the time column (next
                // line) stay "", and the value is parsed only when present.
                drDanfe["DataEntradaSaida"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("dd/MM/yyyy");
                drDanfe["HoraEntradaSaida"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("HH:mm");
                // The Id attribute minus its "NFe" prefix gives the bare key. Here i runs 4, 9, …,
                // 49, giving ten spaces. A 44-digit key therefore becomes eleven groups of four,
                // 54 characters in all. Every insertion succeeds only when the key has at least 40
                // characters.
                string chaveNFe = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                for (int i = 4; i < 50; i += 5)
                {
                    chaveNFe = chaveNFe.Insert(i, " ");
                }
                drDanfe["ChaveNFe"] = chaveNFe;
                // Each ICMS total is parsed by StringToDouble into a double and formatted with
                // {0:N}. That format uses the culture's default of two decimals plus group
                // separators.
                drDanfe["BaseCalculoICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                drDanfe["ValorICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                drDanfe["BasseCalculoICMSSubstituicao"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                drDanfe["ValorICMSSubstituicao"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                drDanfe["ValorProduto"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                drDanfe["ValorFrete"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                drDanfe["ValorSeguro"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                drDanfe["ValorDesconto"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                drDanfe["OutrasDespesas"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                drDanfe["ValorIPI"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                drDanfe["ValorNotaFiscal"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                // vTotTrib is optional in the totals. A blank value leaves the cell empty instead
                // of printing a formatted zero, unlike the totals above, which are always
                // formatted.
                drDanfe["ValTotalTrib"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib) ? "" : string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib));
                drDanfe["Logotipo"] = logotipo;
                // Line estimate for the extra-information box. It decides below whether the text
                // is also copied to the second-page column.
                int contLinhas = 0;
                // Collects, in this order: trailer lines, the taxpayer note, delivery address,
                // pickup address and the tax authority note. Each piece ends with "\n".
                string strInfoAdicionais = "";
                // transp.Items and transp.ItemsElementName are parallel arrays. The name at index
                // i tells which kind of entry Items[i] is, so the loop bound from one array
                // indexes the other and both must line up.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    for (int i = 0; i < NFeProc.NFe.infNFe.transp.ItemsElementName.Length; i++)
                    {
                        // Only trailer entries are written here, and each becomes one line: "Placa
                        // Veíc: … - RNTRC: … - UF: …". The main vehicle, if it is the first entry,
                        // goes to the Transportador row further down.
                        if (NFeProc.NFe.infNFe.transp.ItemsElementName[i] == CNP::PL_008d.ItemsChoiceType5.reboque)
                        {
                            strInfoAdicionais += $"Placa Veíc: {((CNP::PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).placa}";
                            strInfoAdicionais += $" - RNTRC: {((CNP::PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).RNTC}";
                            strInfoAdicionais += $" - UF: {QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).UF, default(QuaneVia.Conversao.dropDownListTipoDado))}\n";
                        }
                    }
                }
                // The taxpayer note is appended only when both infAdic and infCpl exist. Otherwise
                // nothing is added, not even a newline.
                strInfoAdicionais += NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl != null ? NFeProc.NFe.infNFe.infAdic.infCpl + "\n" : "" : "";
                // The delivery block is a header line followed by "street, number, complement -
                // district - city - UF". Null parts concatenate as empty text, so an absent
                // complement leaves ", ,  - ".
                strInfoAdicionais += NFeProc.NFe.infNFe.entrega == null ? "" : "Local Entrega:\n" + NFeProc.NFe.infNFe.entrega.xLgr + ", " + NFeProc.NFe.infNFe.entrega.nro + ", " + NFeProc.NFe.infNFe.entrega.xCpl + " - " + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, default(QuaneVia.Conversao.dropDownListTipoDado)) + "\n";
                // Same layout as the delivery block, for the pickup location.
                strInfoAdicionais += NFeProc.NFe.infNFe.retirada == null ? "" : "Local Retirada:\n" + NFeProc.NFe.infNFe.retirada.xLgr + ", " + NFeProc.NFe.infNFe.retirada.nro + ", " + NFeProc.NFe.infNFe.retirada.xCpl + " - " + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, default(QuaneVia.Conversao.dropDownListTipoDado)) + "\n";
                // The tax authority note goes last and gets its own label.
                strInfoAdicionais += NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "Informações de Interesse do FISCO: " + NFeProc.NFe.infNFe.infAdic.infAdFisco + "\n" : "" : "";
                // Backspace characters ("\b") in the gathered text become real line breaks. This
                // happens before the split, so they count as lines in the estimate below.
                strInfoAdicionais = strInfoAdicionais.Replace("\b", "\n");
                drDanfe["Informacoes_Adicionais"] = strInfoAdicionais;
                // The text is split on newlines. The number of breaks is Length - 1, because a
                // trailing "\n" leaves an empty last piece.
                string[] infComplementares = strInfoAdicionais.Split('\n');
                contLinhas = infComplementares.Length - 1;
                // A single break counts as zero lines. For example, "abc\n" splits into two
                // pieces, giving 1, which is reset to 0.
                if (contLinhas == 1)
                {
                    contLinhas = 0;
                }
                // Each piece adds one extra line per full 120 characters, to allow for wrapping. A
                // 250-character piece adds 2, and a 119-character piece adds 0.
                foreach (string s in infComplementares)
                {
                    int i = s.Length / 120;
                    contLinhas += i;
                }
                // With more than six estimated lines the same text is also stored for the second
                // page. For example, five breaks plus one 300-character piece gives 5 + 2 = 7. The
                // first-page column keeps the full text as well.
                if (contLinhas > 6)
                {
                    drDanfe["Informacoes_Adicionais_Seg_Pagina"] = strInfoAdicionais;
                }
                rdsDanfe.Tables["Danfe"].Rows.Add(drDanfe);

                // Recipient row. It reuses drDanfe, documento and strInfoAdicionais from the
                // emitter section.
                drDanfe = rdsDanfe.Tables["DadosProdutosServicos"].NewRow();
                drDanfe["Ambiente"] = 1;
                documento = NFeProc.NFe.infNFe.dest.Item;
                // Same CNPJ/CPF choice by trimmed length as for the emitter.
                drDanfe["Documento"] = documento.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(documento) : QuaneVia.Conversao.StringToCPF(documento);
                drDanfe["Nome"] = NFeProc.NFe.infNFe.dest.xNome;
                // strInfoAdicionais serves here as scratch space for the address line, for example
                // "Rua A, 10 - Sala 2". Each part is skipped when null or blank, so no stray
                // separators appear.
                strInfoAdicionais = NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "";
                strInfoAdicionais += NFeProc.NFe.infNFe.dest.enderDest.nro != null ? NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "" : "";
                strInfoAdicionais += NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "" : "";
                drDanfe["Endereco"] = strInfoAdicionais;
                drDanfe["Bairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                drDanfe["Municipio"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                drDanfe["UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, default(QuaneVia.Conversao.dropDownListTipoDado));
                // Unlike the emitter, the recipient's CEP and phone go straight to the formatters
                // without the null or blank screening.
                drDanfe["CEP"] = QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                drDanfe["Telefone"] = QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                drDanfe["IE"] = NFeProc.NFe.infNFe.dest.IE;
                rdsDanfe.Tables["DadosProdutosServicos"].Rows.Add(drDanfe);

                // Billing row. The payment indicator text is written into the ModalidadeFrete
                // column of this table.
                drDanfe = rdsDanfe.Tables["Fatura"].NewRow();
                drDanfe["Ambiente"] = 1;
                // An indPag value not listed here leaves the column unset, so it holds DBNull in
                // the added row.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case CNP::PL_008d.TNFeInfNFeIdeIndPag.pagVista:
                        drDanfe["ModalidadeFrete"] = "À vista";
                        break;
                    case CNP::PL_008d.TNFeInfNFeIdeIndPag.pagPrazo:
                        drDanfe["ModalidadeFrete"] = "A prazo";
                        break;
                    case CNP::PL_008d.TNFeInfNFeIdeIndPag.pagOut:
                        drDanfe["ModalidadeFrete"] = "OUTROS";
                        break;
                }
                // Invoice details come from cobr.fat only when both cobr and fat exist. Otherwise
                // the row carries just Ambiente and the payment text.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        drDanfe["Fatura"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        drDanfe["ValOriginal"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        drDanfe["ValorDesconto"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        drDanfe["ValorValLiq"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }
                rdsDanfe.Tables["Fatura"].Rows.Add(drDanfe);

                // Installment row. Its layout depends on the print orientation in ide.tpImp.
                drDanfe = rdsDanfe.Tables["Duplicata"].NewRow();
                // The first four strings hold the first column in portrait mode, or the single
                // comma-joined list in landscape. The "Dois" strings hold the second portrait
                // column.
                string numDup = "";
                string numFat = "";
                string vencimento = "";
                string valorVenc = "";
                string numDupDois = "";
                string numFatDois = "";
                string vencimentoDois = "";
                string valorVencDois = "";
                drDanfe["Ambiente"] = 1;
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // 1-based installment position. It labels each entry as "position/total",
                        // and the 24 cap stops it growing, so every installment after the 24th is
                        // skipped.
                        int contDuplicata = 1;
                        // Portrait: installments alternate between two columns, with odd positions
                        // on the left and even positions on the right. Each column is four
                        // parallel strings with one line per installment.
                        if (NFeProc.NFe.infNFe.ide.tpImp == CNP::PL_008d.TNFeInfNFeIdeTpImp.retrato)
                        {
                            foreach (CNP::PL_008d.TNFeInfNFeCobrDup d in NFeProc.NFe.infNFe.cobr.dup)
                            {
                                if (contDuplicata <= 24)
                                {
                                    // Example with three installments: the left column gets
                                    // "1/3\n3/3\n" and the right gets "2/3\n". The total in the
                                    // label is the full dup count, even beyond 24.
                                    if (contDuplicata % 2 != 0)
                                    {
                                        // contDuplicata++ prints the current position and then
                                        // advances it. That keeps the odd/even test in step for
                                        // the next installment.
                                        numDup = $"{numDup}{contDuplicata++}/{NFeProc.NFe.infNFe.cobr.dup.Length}\n";
                                        numFat += d.nDup + "\n";
                                        // An empty due date still appends "\n". This keeps the
                                        // date lines aligned with the number and value lines of
                                        // the same installment.
                                        vencimento += d.dVenc != "" ? Convert.ToDateTime(d.dVenc).ToString("dd/MM/yyyy") + "\n" : "\n";
                                        valorVenc += string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(d.vDup)) + "\n";
                                    }
                                    else
                                    {
                                        numDupDois = $"{numDupDois}{contDuplicata++}/{NFeProc.NFe.infNFe.cobr.dup.Length}\n";
                                        numFatDois += d.nDup + "\n";
                                        vencimentoDois += d.dVenc != "" ? Convert.ToDateTime(d.dVenc).ToString("dd/MM/yyyy") + "\n" : "\n";
                                        valorVencDois += string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(d.vDup)) + "\n";
                                    }
                                }
                            }
                            // Each of the eight column strings gets its own cell. The report
                            // prints them side by side, so their line counts must match per
                            // column.
                            drDanfe["DuplicataTipoRetrato"] = numDup;
                            drDanfe["NumeroFatura"] = numFat;
                            drDanfe["Vencimento"] = vencimento;
                            drDanfe["ValorVencimento"] = valorVenc;
                            drDanfe["DuplicataTipoRetratoDois"] = numDupDois;
                            drDanfe["NumeroFaturaDois"] = numFatDois;
                            drDanfe["VencimentoDois"] = vencimentoDois;
                            drDanfe["ValorVencimentoDois"] = valorVencDois;
                        }
                        else if (NFeProc.NFe.infNFe.ide.tpImp == CNP::PL_008d.TNFeInfNFeIdeTpImp.paisagem)
                        {
                            foreach (CNP::PL_008d.TNFeInfNFeCobrDup d in NFeProc.NFe.infNFe.cobr.dup)
                            {
                                if (contDuplicata <= 24)
                                {
                                    // The comma goes in only once something is already present, so
                                    // the list has no leading separator.
                                    if (numDup.Trim() != "")
                                    {
                                        numDup += ", ";
                                    }
                                    numDup += contDuplicata++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " " + d.nDup + " " + (d.dVenc != "" ? Convert.ToDateTime(d.dVenc).ToString("dd/MM/yyyy") : "") + " " + string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(d.vDup));
                                }
                            }
                            // Only DuplicataTipoRetrato is filled in landscape. Any other tpImp
                            // value leaves all installment columns unset.
                            drDanfe["DuplicataTipoRetrato"] = numDup;
                        }
                    }
                }
                rdsDanfe.Tables["Duplicata"].Rows.Add(drDanfe);

                // ISSQN row. The municipal registration is always written. Service totals are
                // written only when ISSQNtot is present, and its ISS base goes into this table's
                // BaseCalculoICMS column.
                drDanfe = rdsDanfe.Tables["DadosProdutosServicosISSQN"].NewRow();
                drDanfe["Ambiente"] = 1;
                drDanfe["InscricaoMunicipal"] = NFeProc.NFe.infNFe.emit.IM;
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    drDanfe["ValorTotalServico"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    drDanfe["BaseCalculoICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    drDanfe["ValorTotalISSQN"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }
                rdsDanfe.Tables["DadosProdutosServicosISSQN"].Rows.Add(drDanfe);

                // Transport row. It gets the freight mode label, the carrier, the main vehicle and
                // the volumes.
                drDanfe = rdsDanfe.Tables["Transportador"].NewRow();
                drDanfe["Ambiente"] = 1;
                string tipoFrete = "";
                // Any modFrete value not listed here leaves tipoFrete at "".
                switch (NFeProc.NFe.infNFe.transp.modFrete)
                {
                    case CNP::PL_008d.TNFeInfNFeTranspModFrete.CIF:
                        tipoFrete = "CIF";
                        break;
                    case CNP::PL_008d.TNFeInfNFeTranspModFrete.FOB:
                        tipoFrete = "FOB";
                        break;
                    case CNP::PL_008d.TNFeInfNFeTranspModFrete.SemFrete:
                        tipoFrete = "Sem Frete";
                        break;
                    case CNP::PL_008d.TNFeInfNFeTranspModFrete.Terceiros:
                        tipoFrete = "Por conta de Terceiros";
                        break;
                }
                drDanfe["TipoFrete"] = tipoFrete;
                // The carrier block is optional. Without it, name, document, address, city, state
                // and IE stay unset.
                if (NFeProc.NFe.infNFe.transp.transporta != null)
                {
                    drDanfe["Nome"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                    // The document is formatted only when present. It uses the same CNPJ/CPF
                    // length rule as the emitter.
                    if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                    {
                        documento = NFeProc.NFe.infNFe.transp.transporta.Item;
                        drDanfe["Documento"] = documento.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(documento) : QuaneVia.Conversao.StringToCPF(documento);
                    }
                    drDanfe["Endereco"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    drDanfe["Municipio"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                    // Under the XmlSerializer pattern, UFSpecified tells whether the state was in
                    // the XML. Without the flag the enum field would hold its default value, which
                    // is not printed.
                    if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                    {
                        drDanfe["UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, default(QuaneVia.Conversao.dropDownListTipoDado));
                    }
                    drDanfe["IE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }
                // Only the first transport entry is examined, and its kind is read from
                // ItemsElementName[0]. Trailer entries were already written into the extra
                // information above.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == CNP::PL_008d.ItemsChoiceType5.veicTransp)
                    {
                        // The main vehicle's plate, RNTC and state fill PlacaVeiculo, RNTC and
                        // UF1.
                        drDanfe["PlacaVeiculo"] = ((CNP::PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                        drDanfe["RNTC"] = ((CNP::PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                        drDanfe["UF1"] = QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF, default(QuaneVia.Conversao.dropDownListTipoDado));
                    }
                }
                // Volumes become six parallel strings with one line per vol entry, so the report
                // lines up quantity, species, brand, numbering and weights.
                if (NFeProc.NFe.infNFe.transp.vol != null)
                {
                    String vQuantidade = "";
                    String vEspecie = "";
                    String vMarca = "";
                    String vNumeracao = "";
                    String vPesoBruto = "";
                    String vPesoLiquido = "";
                    foreach (CNP::PL_008d.TNFeInfNFeTranspVol v in NFeProc.NFe.infNFe.transp.vol)
                    {
                        // A null field interpolates as empty text but still gets its "\n". That
                        // keeps every column at the same line count.
                        vQuantidade += $"{v.qVol}\n";
                        vEspecie += $"{v.esp}\n";
                        vMarca += $"{v.marca}\n";
                        vNumeracao += $"{v.nVol}\n";
                        // Weights use three decimals. A weight of 12.5 prints as "12,500" under
                        // pt-BR.
                        vPesoBruto += $"{string.Format("{0:N3}", QuaneVia.Conversao.StringToDouble(v.pesoB))}\n";
                        vPesoLiquido += $"{string.Format("{0:N3}", QuaneVia.Conversao.StringToDouble(v.pesoL))}\n";
                    }
                    drDanfe["Quantidade"] = vQuantidade;
                    drDanfe["Especie"] = vEspecie;
                    drDanfe["Marca"] = vMarca;
                    drDanfe["Numeracao"] = vNumeracao;
                    drDanfe["PesoBruto"] = vPesoBruto;
                    drDanfe["PesoLiquido"] = vPesoLiquido;
                }
                rdsDanfe.Tables["Transportador"].Rows.Add(drDanfe);

                // One Produto row per det entry, in document order. A null det array throws and is
                // wrapped by the catch.
                foreach (CNP::PL_008d.TNFeInfNFeDet det in NFeProc.NFe.infNFe.det)
                {
                    drDanfe = rdsDanfe.Tables["Produto"].NewRow();
                    drDanfe["Ambiente"] = 1;
                    drDanfe["Codigo"] = det.prod.cProd;
                    // The description starts with xProd. ST values, taxation unit, order
                    // reference, extra item text, medicine lots and vehicle data are appended
                    // below before it is stored.
                    string descricao = det.prod.xProd;
                    drDanfe["NCM"] = det.prod.NCM;
                    // CFOP uses the one-argument EnumToString overload, unlike the fields that
                    // pass SemNomeCampo.
                    drDanfe["CFOP"] = QuaneVia.Conversao.EnumToString(det.prod.CFOP);
                    drDanfe["UN"] = det.prod.uCom;
                    // Quantity and unit price go through ObterQuantidadeCasasDecimaisEspecificada
                    // instead of the fixed {0:N} used for the money columns.
                    drDanfe["Qtde"] = ObterQuantidadeCasasDecimaisEspecificada(det.prod.qCom);
                    drDanfe["ValorUnitario"] = ObterQuantidadeCasasDecimaisEspecificada(det.prod.vUnCom);
                    drDanfe["ValorProduto"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(det.prod.vProd));
                    // The item discount is copied as the raw XML text, without parsing or
                    // formatting.
                    drDanfe["ValorDesconto"] = det.prod.vDesc;
                    drDanfe["ValTotalTrib"] = string.IsNullOrWhiteSpace(det.imposto.vTotTrib) ? "" : string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(det.imposto.vTotTrib));
                    // These two stay "" unless an ICMS branch with ST fields fills them. Their
                    // state decides whether the ST suffix is added to the description.
                    string vBCST = "";
                    string vICMSST = "";
                    // The ICMS group is expected in imposto.Items[0]. Exact GetType comparison is
                    // used, so if the first tax entry is some other group, the whole ICMS block is
                    // skipped.
                    if (det.imposto.Items[0].GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetImpostoICMS))
                    {
                        // A chain of exact type checks on the concrete ICMS situation. Each branch
                        // writes CST as the origin text immediately followed by the CST text, with
                        // no separator. Branches differ only in which base, rate and value columns
                        // they fill.
                        if (((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            // ICMS00 fills base, rate and ICMS value, and has no ST fields.
                            string strOrigem = QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["CST"] = strOrigem + QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["BaseCalculoICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            drDanfe["AliquotaICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            drDanfe["ValorICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS10))
                        {
                            // ICMS10 adds ST base and ST value to the normal ICMS columns.
                            string strOrigem = QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["CST"] = strOrigem + QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["BaseCalculoICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            drDanfe["AliquotaICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            drDanfe["ValorICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            // The chained assignment stores the same formatted text both in the
                            // row and in the local that drives the description suffix.
                            drDanfe["ValorICMSSubst"] = vICMSST = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            drDanfe["BasseCalculoICMSSubstituicao"] = vBCST = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS20))
                        {
                            // ICMS20 fills base, rate and ICMS value only.
                            string strOrigem = QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["CST"] = strOrigem + QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["BaseCalculoICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            drDanfe["AliquotaICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            drDanfe["ValorICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS30))
                        {
                            // ICMS30 has ST base and ST value but no normal ICMS columns.
                            string strOrigem = QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS30)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["CST"] = strOrigem + QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS30)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["ValorICMSSubst"] = vICMSST = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS30)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            drDanfe["BasseCalculoICMSSubstituicao"] = vBCST = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS30)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS40))
                        {
                            // ICMS40 prints only the origin and CST.
                            string strOrigem = QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS40)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["CST"] = strOrigem + QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS40)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                        }
                        else if (((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS51))
                        {
                            // ICMS51 fills base, rate and value. CNP. and CNP:: both resolve
                            // through the using alias to the same types.
                            string strOrigem = QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["CST"] = strOrigem + QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["BaseCalculoICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP.PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((CNP.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            drDanfe["AliquotaICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP.PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((CNP.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            drDanfe["ValorICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP.PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((CNP.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS60))
                        {
                            // ICMS60 prints only the origin and CST.
                            string strOrigem = QuaneVia.Conversao.EnumToString(((CNP.PL_008d.TNFeInfNFeDetImpostoICMSICMS60)((CNP.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["CST"] = strOrigem + QuaneVia.Conversao.EnumToString(((CNP.PL_008d.TNFeInfNFeDetImpostoICMSICMS60)((CNP.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                        }
                        else if (((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS70))
                        {
                            // ICMS70 fills the normal ICMS columns and the two ST columns.
                            string strOrigem = QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["CST"] = strOrigem + QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["BaseCalculoICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            drDanfe["AliquotaICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            drDanfe["ValorICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            drDanfe["ValorICMSSubst"] = vICMSST = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            drDanfe["BasseCalculoICMSSubstituicao"] = vBCST = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS90))
                        {
                            // ICMS90 fills the normal ICMS columns and the two ST columns.
                            string strOrigem = QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["CST"] = strOrigem + QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["BaseCalculoICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            drDanfe["AliquotaICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            drDanfe["ValorICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            drDanfe["ValorICMSSubst"] = vICMSST = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            drDanfe["BasseCalculoICMSSubstituicao"] = vBCST = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSPart))
                        {
                            // ICMSPart fills the normal ICMS columns and the two ST columns.
                            string strOrigem = QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["CST"] = strOrigem + QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["BaseCalculoICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            drDanfe["AliquotaICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            drDanfe["ValorICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            drDanfe["ValorICMSSubst"] = vICMSST = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            drDanfe["BasseCalculoICMSSubstituicao"] = vBCST = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSST))
                        {
                            // ICMSST prints only the origin and CST.
                            string strOrigem = QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSST)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["CST"] = strOrigem + QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSST)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                        }
                        else if (((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN101))
                        {
                            // The Simples Nacional groups print CSOSN instead of CST after the
                            // origin. 101 shows only the code.
                            string strOrigem = QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN101)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["CST"] = strOrigem + QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN101)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                        }
                        else if (((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN102))
                        {
                            // CSOSN 102 shows only the origin and code.
                            string strOrigem = QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN102)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["CST"] = strOrigem + QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN102)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                        }
                        else if (((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN201))
                        {
                            // CSOSN 201 adds ST base and ST value.
                            string strOrigem = QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN201)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["CST"] = strOrigem + QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN201)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["ValorICMSSubst"] = vICMSST = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN201)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            drDanfe["BasseCalculoICMSSubstituicao"] = vBCST = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN201)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN202))
                        {
                            // CSOSN 202 adds ST base and ST value.
                            string strOrigem = QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN202)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["CST"] = strOrigem + QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN202)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["ValorICMSSubst"] = vICMSST = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN202)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            drDanfe["BasseCalculoICMSSubstituicao"] = vBCST = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN202)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN500))
                        {
                            // CSOSN 500 shows only the origin and code.
                            string strOrigem = QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN500)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["CST"] = strOrigem + QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN500)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                        }
                        else if (((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900))
                        {
                            // CSOSN 900 is the only Simples Nacional group here that fills base,
                            // rate, ICMS value and both ST columns.
                            string strOrigem = QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["CST"] = strOrigem + QuaneVia.Conversao.EnumToString(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.SemNomeCampo);
                            drDanfe["BaseCalculoICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            drDanfe["AliquotaICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            drDanfe["ValorICMS"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            drDanfe["ValorICMSSubst"] = vICMSST = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            drDanfe["BasseCalculoICMSSubstituicao"] = vBCST = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((CNP::PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                    }
                    // IPI is read only from imposto.Items[1]. An item with a single tax group, or
                    // a different group in second place, gets no IPI columns.
                    if (det.imposto.Items.Length > 1)
                    {
                        if (det.imposto.Items[1].GetType() == typeof(CNP::PL_008d.TIpi))
                        {
                            // Only the taxed IPI form carries values. Other IPI forms leave
                            // ValorIPI and AliquotaIPI unset.
                            if (((CNP::PL_008d.TIpi)det.imposto.Items[1]).Item.GetType() == typeof(CNP::PL_008d.TIpiIPITrib))
                            {
                                drDanfe["ValorIPI"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TIpiIPITrib)((CNP::PL_008d.TIpi)det.imposto.Items[1]).Item).vIPI));
                                if (((CNP::PL_008d.TIpiIPITrib)((CNP::PL_008d.TIpi)det.imposto.Items[1]).Item).ItemsElementName != null)
                                {
                                    // In the taxed form, Items is either base plus rate or unit
                                    // quantity plus unit value. When the first name is vBC,
                                    // Items[1] is the percentage rate, which is formatted as the
                                    // IPI rate.
                                    if (((CNP::PL_008d.TIpiIPITrib)((CNP::PL_008d.TIpi)det.imposto.Items[1]).Item).ItemsElementName[0] == CNP::PL_008d.ItemsChoiceType.vBC)
                                    {
                                        drDanfe["AliquotaIPI"] = string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(((CNP::PL_008d.TIpiIPITrib)((CNP::PL_008d.TIpi)det.imposto.Items[1]).Item).Items[1]));
                                    }
                                }
                            }
                        }
                    }
                    
                    // The ST suffix is added only when an ICMS branch set both ST values and
                    // neither equals Convert.ToString(0).
                    if (vBCST != "")
                    {
                        if (vICMSST != "")
                        {
                            if (vBCST != Convert.ToString(0))
                            {
                                if (vICMSST != Convert.ToString(0))
                                {
                                    descricao = $"{descricao}; (BC ST: {vBCST};  Valor ST: {vICMSST}";
                                }
                            }
                        }
                    }
                    // The units are compared as text, so the taxation-unit suffix depends on the
                    // exact XML strings of vUnCom and vUnTrib. When added, it shows vUnTrib in N2
                    // and uTrib.
                    if (det.prod.vUnCom != det.prod.vUnTrib)
                    {
                        descricao = $"{descricao}; (Valor unitário de tributação: {string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(det.prod.vUnTrib))}; Unidade de Tributação: {det.prod.uTrib}";
                    }
                    // The purchase order number and the order item number are appended as separate
                    // segments.
                    if (!string.IsNullOrWhiteSpace(det.prod.xPed))
                    {
                        descricao += "; Pedido de compra: " + det.prod.xPed;
                    }
                    if (!string.IsNullOrWhiteSpace(det.prod.nItemPed))
                    {
                        // When only the item number exists, a newline goes in before its segment.
                        if (string.IsNullOrWhiteSpace(det.prod.xPed))
                        {
                            descricao += "\n";
                        }
                        descricao += "; Item do pedido: " + det.prod.nItemPed;
                    }
                    // Extra item text is appended after "; ", with backspace characters turned
                    // into line breaks as in the note-level text.
                    if (det.infAdProd != null)
                    {
                        if (det.infAdProd.Trim() != "")
                        {
                            descricao += "; " + det.infAdProd.Replace("\b", "\n");
                        }
                    }
                    if (det.prod.Items != null)
                    {
                        // Medicine data is recognized by the type of the first prod.Items entry.
                        // The foreach then casts every entry to the medicine type, so a mixed
                        // array would throw InvalidCastException.
                        if (det.prod.Items[0].GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetProdMed))
                        {
                            foreach (CNP::PL_008d.TNFeInfNFeDetProdMed m in det.prod.Items)
                            {
                                // Each lot adds "LOTE DE MEDICAMENTOS" with lot number, quantity
                                // in N3, manufacture and expiry dates, and the maximum price in N.
                                descricao += $"; (LOTE DE MEDICAMENTOS: {m.nLote}; QTDE: {string.Format("{0:N3}", QuaneVia.Conversao.StringToDouble(m.qLote))}; FABRICAÇÃO: {Convert.ToDateTime(m.dFab).ToString("dd/MM/yyyy")}; VALIDADE: {Convert.ToDateTime(m.dVal).ToString("dd/MM/yyyy")}; PREÇO MÁXIMO: {string.Format("{0:N}", QuaneVia.Conversao.StringToDouble(m.vPMC))}";
                            }
                        }
                    }
                    if (det.prod.Items != null)
                    {
                        // Vehicle data is read only from prod.Items[0]. Three enums are first
                        // mapped to fixed Portuguese labels, and any value not listed leaves its
                        // label "".
                        if (det.prod.Items[0].GetType() == typeof(CNP::PL_008d.TNFeInfNFeDetProdVeicProd))
                        {
                            CNP::PL_008d.TNFeInfNFeDetProdVeicProd veicProd = (CNP::PL_008d.TNFeInfNFeDetProdVeicProd)det.prod.Items[0];
                            string tpVeic = "";
                            string tpOp = "";
                            string tpRest = "";
                            switch (veicProd.condVeic)
                            {
                                case CNP::PL_008d.TNFeInfNFeDetProdVeicProdCondVeic.acabado:
                                    tpVeic = "Veículo Acabado";
                                    break;
                                case CNP::PL_008d.TNFeInfNFeDetProdVeicProdCondVeic.inacabado:
                                    tpVeic = "Veículo Inacabado";
                                    break;
                                case CNP::PL_008d.TNFeInfNFeDetProdVeicProdCondVeic.semiacabado:
                                    tpVeic = "Veículo Semi-Acabado";
                                    break;
                            }
                            switch (veicProd.tpOp)
                            {
                                case CNP::PL_008d.TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                    tpOp = "Concessionária";
                                    break;
                                case CNP::PL_008d.TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                    tpOp = "Faturamento direto para consumidor final";
                                    break;
                                case CNP::PL_008d.TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                    tpOp = "Faturamento direto para BNDES, FINAME e consórcios";
                                    break;
                                case CNP::PL_008d.TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                    tpOp = "OUTROS";
                                    break;
                            }
                            switch (veicProd.tpRest)
                            {
                                case CNP::PL_008d.TNFeInfNFeDetProdVeicProdTpRest.NaoInformado:
                                    tpRest = "NÃO INFORMADO";
                                    break;
                                case CNP::PL_008d.TNFeInfNFeDetProdVeicProdTpRest.RED:
                                    tpRest = "RED - PEDIDOS QUE FAZEM PARTE DE UMA REDISTRIBUIÇÃO";
                                    break;
                                case CNP::PL_008d.TNFeInfNFeDetProdVeicProdTpRest.REP:
                                    tpRest = "REP - PEDIDOS QUE FAZEM PARTE DE UM REPASSE AUTOMÁTICO";
                                    break;
                                case CNP::PL_008d.TNFeInfNFeDetProdVeicProdTpRest.REs:
                                    tpRest = "RES - PEDIDOS QUE FAZEM PARTE DE UMA RESERVA DE MERCADORIA";
                                    break;
                                case CNP::PL_008d.TNFeInfNFeDetProdVeicProdTpRest.VRE:
                                    tpRest = "VRE - PEDIDOS QUE FAZEM PARTE DE UM VEÍCULO DE REPOSIÇÃO EMITIDO POR CONCESSIONÁRIAS";
                                    break;
                                case CNP::PL_008d.TNFeInfNFeDetProdVeicProdTpRest.Normal:
                                    tpRest = "NORMAL - PARA AS DEMAIS VENDAS VIA VAREJO";
                                    break;
                            }
                            // The vehicle fields are appended one by one as "; Label: value". Raw
                            // fields are interpolated as they are. The condition label is printed
                            // under TipoOperacao, the operation label under Concessionária, and
                            // the restriction label under TipoRestricao.
                            descricao += $"; (TipoDoVeiculo: {veicProd.tpVeic}";
                            descricao += $"; ModeloDoVeiculo: {veicProd.cMod}";
                            descricao += $"; AnoFabricacao {veicProd.anoFab}";
                            descricao += $"; AnoModelo: {veicProd.anoMod}";
                            descricao += $"; Chassi: {veicProd.chassi}";
                            descricao += $"; NumeroMotor: {veicProd.nMotor}";
                            descricao += $"; NumeroSerie: {veicProd.nSerie}";
                            descricao += $"; ComprimentoDoVeiculo: {veicProd.CMT}";
                            descricao += $"; Potencia: {veicProd.pot}";
                            descricao += $"; Cilindradas: {veicProd.cilin}";
                            descricao += $"; PesoLotacao(kg): {veicProd.pesoL}";
                            descricao += $"; PesoBruto(kg): {veicProd.pesoB}";
                            descricao += $"; TipoDoCombustivel: {veicProd.tpComb}";
                            descricao += $"; DistanciaEixos: {veicProd.dist}";
                            descricao += $"; CodigoDaCor: {veicProd.cCor}";
                            descricao += $"; Cor: {veicProd.xCor}";
                            descricao += $"; CorDENATRAN: {veicProd.cCorDENATRAN}";
                            descricao += $"; TipoOperacao: {tpVeic}";
                            descricao += $"; VIN: {veicProd.VIN}";
                            descricao += $"; TipoPintura: {veicProd.tpPint}";
                            descricao += $"; Espécie do Veículo: {veicProd.espVeic}";
                            descricao += $"; Concessionária: {tpOp}";
                            descricao += $"; LotacaoMaxima: {veicProd.lota}";
                            descricao += $"; TipoRestricao: {tpRest}";
                        }
                    }
                    // The description is stored only after every segment has been appended, and
                    // the row is added before the next item starts a fresh row.
                    drDanfe["Descricao"] = descricao;
                    rdsDanfe.Tables["Produto"].Rows.Add(drDanfe);
                }
                // Six single-row tables plus one Produto row per item. The culture set at the
                // start stays on the thread after return.
                return rdsDanfe;
            }
            catch (Exception ex)
            {
                // Any failure while filling, such as a null element, a parse error or a bad cast,
                // is wrapped in EvbeRen with the original exception inside. The partly filled
                // data set is never returned.
                throw new QuaneVia.EvbeRen("Erro ao carregar campos do DANFE (Documento Auxiliar da Nota Fiscal Eletrinica.", ex, "Arquivo/XML conteúdo inválido.", "Versão do layout XML diferente do layout do aplicatico" +
                        "Tag não encontrada.", "Comparar o arquivo XML contra o arquivo XML do XSD.");
            }
        }
    }
}
