/*
 * Converts a processed electronic invoice object (TNfeProc) into a dsDanfe data set that a DANFE
 * report can print. It works one section at a time. geraDanfeDataSet fills one row each in
 * infCabecalho, infDestinatario, infImposto, infCobranca, infISSQN and infTransporte, then adds
 * one infProdutos row per item. Money values become text through the "0,0.#0" pattern after the
 * thread culture is forced to pt-BR, so the separators follow that culture. The locals valor and
 * chave are reused across sections as scratch text. Any exception inside is wrapped in EvbeRen, so
 * a caller gets either a fully built data set or an exception, never a partial one.
 */
using System;
using System.Data;
using QuaneVia;
using EnotaNFe.Modelos;
using EnotaNFe.Modelos.MSEFAZ.PL_006s;

namespace JalveTia.DORVOTIA.Padrao
{
    public partial class VallaTro
    {

        ///<summary>
        ///Monta o DataSet do DANFE a partir do XML processado da nota fiscal eletronica.
        ///</summary>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, Byte[] logotipo, Modelos.TClienteWebR cliente)
        {
            // Scratch text reused throughout: the emitter document, the additional-information
            // block, the recipient address, the transporter document and finally each product's
            // description plus details. Each section assigns it before reading it, so a stale
            // value never carries over.
            String valor;
            // Row under construction. It is replaced by NewRow for each table and only becomes
            // part of the data set when Rows.Add is called on it.
            DataRow drow;
            dsDanfe dsDanfe;
            // Holds first the zero-padded invoice number and later the access key with spaces
            // inserted.
            string chave;
            // Serves first as the position counter for spacing the access key, then as the running
            // duplicate number that caps the billing listing at 24.
            int contador;
            // A second spaced copy of the key, built from infNFe.Id rather than from
            // GerarChaveAcesso.
            string in_str;
            // linhas is the estimated line count of the additional-information text and decides
            // whether that text is also copied to infcompexterna.
            int i, linhas;
            string[] linhasmensagem;
            int contadorlinha;

            // Every step runs inside this try, so any failure ends in the single EvbeRen raised by
            // the catch. Examples are a missing element dereferenced as null, an unparsable date,
            // a bad cast or a string too short for Insert.
            try
            {
                // Typed data set whose tables are looked up by name below. Each table's row is
                // filled completely before Rows.Add attaches it.
                dsDanfe = new dsDanfe();

                // Pegando o atributo CultureInfo que contem informações de em qual região esta o sistema
                if (System.Threading.Thread.CurrentThread.CurrentCulture.Name != "pt-BR")
                {
                    // The switch happens only when the thread is not already pt-BR, and nothing
                    // here restores the old culture, so the caller's thread keeps pt-BR
                    // afterwards. The formatting below depends on it: under pt-BR, "{0:0,0.#0}"
                    // renders 1234.5 as "1.234,50", and Convert.ToDateTime parses with this
                    // culture.
                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR");
                    // The UI culture is switched as well, so resources looked up on this thread
                    // afterwards also resolve for pt-BR.
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pt-BR");
                }
                // ADICIONANDO ATRIBUTOS À TABELA DSDANFE
                // INFORMACOES DO CABECALHO (DADOS CADASTRAS)
                drow = dsDanfe.Tables["infCabecalho"].NewRow();
                // emit.Item carries the emitter's document number. Its trimmed length chooses the
                // mask on the next line.
                valor = (NFeProc.NFe.infNFe.emit.Item);

                // A value of 14 or more trimmed characters is masked as CNPJ and anything shorter
                // as CPF. The untrimmed value is what gets passed to the converter.
                drow["cnpjempresa"] = (valor.Trim().Length >= 14 ? Conversao.StringToCNPJ(valor) : Conversao.StringToCPF(valor));
                drow["ienotafiscal"] = NFeProc.NFe.infNFe.emit.IE;
                drow["ienotafiscalST"] = NFeProc.NFe.infNFe.emit.IEST;
                drow["nomeempresa"] = NFeProc.NFe.infNFe.emit.xNome;
                drow["ruaempresa"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // The "Nº " prefix is added only when the number is non-blank, so a blank number
                // leaves the column empty instead of showing a bare label.
                drow["numeroempresa"] = (NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? "Nº " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "");
                drow["complementoempresa"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                drow["bairroempresa"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                drow["cidadeempresa"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                drow["ufempresa"] = Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.Texto);
                // A null or whitespace CEP becomes "", so StringToCEP only receives non-blank
                // input. The phone on the next line follows the same pattern and gets a
                // "FONE/FAX:" prefix.
                drow["cepempresa"] = (NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "" : "");
                drow["foneempresa"] = (NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "FONE/FAX:" + Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "" : "");
                // With no client, the title is the prior-consultation one. With a client, the
                // auxiliary-document title is used as soon as any one of the keys "JalveTia",
                // "VallaTro" or "DanfeSCAN" yields a non-null entry from ListaAplicacoes.
                // Otherwise the prior-consultation title is kept.
                drow["tipodocumento"] = (cliente != null ? (cliente.ListaAplicacoes["JalveTia"] != null || cliente.ListaAplicacoes["VallaTro"] != null || cliente.ListaAplicacoes["DanfeSCAN"] != null ? "DANFE DOCUMENTO AUXILIAR DA NOTA FISCAL ELETRÔNICA" : "DANFE - CONSULTA PRÉVIA DA NOTA FISCAL ELETRÔNICA") : "DANFE - CONSULTA PRÉVIA DA NOTA FISCAL ELETRÔNICA");
                // tipoentrada is set to 1 on the row of every table built in this method, products
                // included.
                drow["tipoentrada"] = 1;
                // Padding gives the nine characters the next line slices. For example, "1234"
                // becomes "000001234" and then "000.001.234". A number longer than nine characters
                // keeps only its first nine, because the last Substring stops at index 8.
                chave = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                drow["numeronotafiscal"] = chave.Substring(0, 3) + "." + chave.Substring(3, 3) + "." + chave.Substring(6, 3);
                // "1" becomes "001". PadLeft never shortens, so a longer series is kept whole.
                drow["serienotafiscal"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                // The environment, emission type and entry/exit fields use the Valor form of
                // EnumToString, while the UF fields elsewhere use Texto.
                drow["ambiente"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.Valor);
                drow["tipoemissao"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.Valor);
                drow["entradasaida"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.Valor);
                // With no protocol element the column is empty. Otherwise it reads "number -
                // receipt time", and the time text comes from dhRecbto.ToString() under the
                // current culture.
                drow["protocolonfe"] = (NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " - " + NFeProc.protNFe.infProt.dhRecbto.ToString());
                // chave is reused here for the access key computed by GerarChaveAcesso from the
                // NFe object.
                chave = GerarChaveAcesso(NFeProc.NFe);
                // Spaces go in at 4, 9, 14 and so on up to 39, eight in total. Each insertion
                // shifts the rest right by one, so a step of 5 produces groups of four. For a
                // 44-character key the result is nine groups of four followed by one group of
                // eight. A key too short for the last insertion point makes Insert throw.
                for (contador = 4; contador < 42; contador = contador + 5)
                {
                    chave = chave.Insert(contador, " ");
                }
                drow["chaveacesso"] = chave;
                drow["naturezaoperacao"] = NFeProc.NFe.infNFe.ide.natOp;
                // The emission date is parsed and reprinted as dd/MM/yyyy. A missing or unparsable
                // value throws and ends in the catch.
                drow["dataemissao"] = Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dEmi).ToString("dd/MM/yyyy");
                // The exit/entry date is optional. A blank value gives "" instead of a parse
                // attempt.
                drow["dataentrada"] = (String.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dSaiEnt).ToString("dd/MM/yyyy"));
                // The hour is copied as it comes, with no parsing or formatting.
                drow["horaentrada"] = NFeProc.NFe.infNFe.ide.hSaiEnt;
                // Every "NFe" occurrence is removed from Id. The following loop inserts ten
                // spaces, at 4 through 49. For a 44-character value this gives eleven groups of
                // four, unlike chaveacesso, which leaves its last eight characters together.
                in_str = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                for (i = 4; i < 50; i = i + 5)
                {
                    in_str = in_str.Insert(i, " ");
                }
                drow["chaveacesso1"] = in_str;
                
                // Encontrando impostos no xml
                drow["bcicmstotal"] = String.Format("{0:0,0.#0}",Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                drow["valoricmstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                drow["bcicmsstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                drow["valoricmsstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                drow["valoraltos"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                drow["valortotalfrete"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                drow["valortotalseguro"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                drow["valortotaldesconto"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                drow["valortotaloutrasdespesas"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                drow["valortotalipi"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                drow["valortotalnota"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                // The approximate tax total is optional. When it is blank the column gets ""
                // rather than a formatted number.
                drow["valorimpostotrib"] = (String.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib)?"":String.Format("{0:0,0.#0}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib)));
                drow["logo_marca"] = logotipo;
                // Both accumulators are reset here, because valor still holds the emitter document
                // text from above.
                linhas = 0;
                valor = "";
                // Trailer lines are built by walking ItemsElementName in parallel with Items. Each
                // reboque entry's object at the same index is cast to TVeiculo and adds one
                // "PLACA: ... RNTC: ... UF: ..." line. The loop bound comes from ItemsElementName,
                // so both arrays must be at least that long.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    for (int c = 0; c < NFeProc.NFe.infNFe.transp.ItemsElementName.Length; c++)
                    {
                        if (NFeProc.NFe.infNFe.transp.ItemsElementName[c] == ItemsChoiceType5.reboque)
                        {
                            valor += "PLACA: " + ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[c]).placa;
                            valor += "   RNTC: " + ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[c]).RNTC;
                            valor += "   UF: " + Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[c]).UF, Conversao.dropDownListTipoDado.Texto) + "\n";
                        }
                    }
                }
                // The additional-information block is assembled in this order: trailers, infCpl,
                // delivery address, pickup address, fiscal note. Each part ends with "\n", and a
                // part whose source element is null contributes nothing.
                valor = valor + (NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl != null ? NFeProc.NFe.infNFe.infAdic.infCpl + "\n" : "" : "");
                // The delivery line reads "ENTREGA: street number complement - district - city -
                // UF". Null parts concatenate as empty text, leaving only their separators.
                valor = valor + (NFeProc.NFe.infNFe.entrega != null ? "ENTREGA: " + NFeProc.NFe.infNFe.entrega.xLgr + " " + NFeProc.NFe.infNFe.entrega.nro + " " + NFeProc.NFe.infNFe.entrega.xCpl + " - " + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.Texto) + "\n" : "");
                valor = valor + (NFeProc.NFe.infNFe.retirada != null ? "RETIRADA: " + NFeProc.NFe.infNFe.retirada.xLgr + " " + NFeProc.NFe.infNFe.retirada.nro + " " + NFeProc.NFe.infNFe.retirada.xCpl + " - " + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.Texto) + "\n" : "");
                valor += (NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "AUTORIZAÇÃO DE USO FISCO: " + NFeProc.NFe.infNFe.infAdic.infAdFisco + "\n" : "" : "");
                // Every CR becomes LF, so a CRLF pair turns into two LFs. That adds an extra
                // piece, and so an extra counted line, in the estimate below.
                valor = valor.Replace(((char)0x0D).ToString(), ((char)0x0A).ToString());
                // infcompl always receives the whole block. The line estimate only decides whether
                // infcompexterna is filled too.
                drow["infcompl"] = valor;
                // Determinando o número de linhas que a mensagem ocupa
                linhasmensagem = valor.Split((char)0x0A);
                // The starting estimate is the number of LF separators, i.e. the piece count minus
                // one.
                linhas = linhasmensagem.Length - 1;
                // Exactly one separator counts as zero lines. For example, "ABC\n" splits into
                // "ABC" and "", which gives 1, reset to 0.
                if (linhas == 1)
                {
                    linhas = 0;
                }
                foreach (string info in linhasmensagem)
                {
                    // Each piece adds its length divided by 120, using integer division. For
                    // example, three separators plus one 250-character piece give 3 + 2 = 5.
                    contadorlinha = info.Length / 120;
                    linhas = linhas + contadorlinha;
                }
                // Only an estimate above 6 copies the text into infcompexterna as well. With the
                // example total of 5 that column stays unset.
                if (linhas > 6)
                {
                    drow["infcompexterna"] = valor;
                }
                // Adicionando a tabela infCabecalho ao DataSet
                dsDanfe.Tables["infCabecalho"].Rows.Add(drow);



                // -----------------------------
                // INFORMAÇÕES DO DESTINATÁRIO
                drow = dsDanfe.Tables["infDestinatario"].NewRow();

                // ADICIONANDO ATRIBUTOS À TABELA DSDANFE
                drow["tipoentrada"] = 1;
                // The recipient document uses the same mask rule as the emitter: the trimmed
                // length decides CNPJ or CPF, and the untrimmed value is formatted.
                valor = (NFeProc.NFe.infNFe.dest.Item.Trim().Length >= 14 ? Conversao.StringToCNPJ(NFeProc.NFe.infNFe.dest.Item) : Conversao.StringToCPF(NFeProc.NFe.infNFe.dest.Item));
                drow["cnpjempresa"] = valor;
                drow["nomeempresa"] = NFeProc.NFe.infNFe.dest.xNome;
                // The address is built as "street number - complement". For example, "Rua A", "10"
                // and "Sala 2" give "Rua A 10 - Sala 2". A null or blank number or complement is
                // dropped together with its separator, and a null street starts the text as "".
                valor = (NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "");
                valor += (NFeProc.NFe.infNFe.dest.enderDest.nro != null ? NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? " " + NFeProc.NFe.infNFe.dest.enderDest.nro : "" : "");
                valor += (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "" : "");
                drow["ruaempresa"] = valor;
                drow["bairroempresa"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                drow["cidadeempresa"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                drow["ufempresa"] = Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.Texto);
                // Unlike the emitter section, the recipient CEP and phone go straight to the
                // converters with no null or blank check.
                drow["cepempresa"] = Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                drow["foneempresa"] = Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                drow["ienotafiscal"] = NFeProc.NFe.infNFe.dest.IE;

                // Adicionando a tabela infDestinatario ao DataSet
                dsDanfe.Tables["infDestinatario"].Rows.Add(drow);

                // -----------------------------
                // CÁLCULO DO IMPOSTO
                drow = dsDanfe.Tables["infImposto"].NewRow();

                // ADICIONANDO ATRIBUTOS À TABELA DSDANFE
                drow["tipoentrada"] = 1;
                // Three indPag values are mapped to text. Any other value leaves formapagamento
                // unset in this row.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0:
                        drow["formapagamento"] = "PAGAMENTO A VISTA";
                        break;
                    case TNFeInfNFeIdeIndPag.Item1:
                        drow["formapagamento"] = "PAGAMENTO A PRAZO";
                        break;
                    case TNFeInfNFeIdeIndPag.Item2:
                        drow["formapagamento"] = "OUTROS";
                        break;
                }
                // Invoice figures are filled only when both cobr and fat exist. The discount here
                // comes from the invoice itself, not from the ICMS totals used in the header.
                if (NFeProc.NFe.infNFe.cobr != null) 
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null) {
                        drow["numerofatura"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        drow["valororiginalfatura"] = String.Format("{0:0,0.#0}",Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        drow["valortotaldesconto"] = String.Format("{0:0,0.#0}",Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        drow["valorliquidofatura"] = String.Format("{0:0,0.#0}",Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }
                // Adicionando a tabela infImposto ao DataSet
                dsDanfe.Tables["infImposto"].Rows.Add(drow);
                
                // -----------------------------
                // VENCIMENTO DO IMPOSTO -> DUPLICADOS
                
                drow = dsDanfe.Tables["infCobranca"].NewRow();
                // There are two parallel sets of four newline-separated strings: installment
                // label, number, due date and amount. The first set takes odd positions and the
                // second takes even positions, so installments alternate between two printed
                // columns.
                string pdup = "", ndup = "", dDup = "", vDup = "";
                string pdup1 = "", ndup1 = "", dDup1 = "", vDup1 = "";

                // ADICIONANDO ATRIBUTOS À TABELA DSDANFE
                drow["tipoentrada"] = 1;
                // Without cobr or dup, the infCobranca row is still added, carrying only
                // tipoentrada.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // The counter starts at 1 and rises only for duplicates actually listed,
                        // which lets the 24-entry cap below work.
                        contador = 1;
                        // The print layout flag chooses the billing format. A value matching
                        // neither case adds the row with only tipoentrada.
                        switch (NFeProc.NFe.infNFe.ide.tpImp)                        
                        {                                                        
                            // Alternating column layout. For three duplicates, pdup becomes
                            // "1/3\n3/3\n" and pdup1 becomes "2/3\n", and the other strings line
                            // up the same way.
                            case TNFeInfNFeIdeTpImp.Item0:
                                for (int c = 0; c < NFeProc.NFe.infNFe.cobr.dup.Length; c++)
                                {                                                                        
                                    // Duplicates past the 24th are skipped, so each column shows
                                    // at most 12. The "n/total" label still uses the full array
                                    // length as its total.
                                    if (contador <= 24)
                                    {
                                        if (contador % 2 != 0)
                                        {     
                                            // The post-increment prints the current position and
                                            // then advances it, which is what sends the next
                                            // duplicate to the other column set.
                                            pdup = pdup + (contador++) + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            ndup = ndup + NFeProc.NFe.infNFe.cobr.dup[c].nDup + "\n";
                                            // An empty due date still appends "\n", so line k of
                                            // every string in the set refers to the same
                                            // duplicate. Any other text must parse as a date or
                                            // the method fails.
                                            dDup = dDup + (NFeProc.NFe.infNFe.cobr.dup[c].dVenc == "" ?"\n": Convert.ToDateTime(NFeProc.NFe.infNFe.cobr.dup[c].dVenc).ToString("dd/MM/yyyy") +"\n");
                                            vDup = vDup + String.Format("{0:0,0.#0}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.dup[c].vDup)) + "\n";     
                                        }
                                        else
                                        {   
                                            pdup1 = pdup1 + (contador++) + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            ndup1 = ndup1 + NFeProc.NFe.infNFe.cobr.dup[c].nDup + "\n";
                                            dDup1 = dDup1 + (NFeProc.NFe.infNFe.cobr.dup[c].dVenc == "" ? "\n" : Convert.ToDateTime(NFeProc.NFe.infNFe.cobr.dup[c].dVenc).ToString("dd/MM/yyyy") + "\n");
                                            vDup1 = vDup1 + String.Format("{0:0,0.#0}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.dup[c].vDup)) + "\n";                                                                                
                                        }
                                    }                                                                        
                                }
                                    
                                // The first set fills the first four columns and the second set
                                // fills the next four, each in the order label, number, date,
                                // amount.
                                drow["numeroindupl"] = pdup;
                                drow["numeroindupl1"] = ndup;
                                drow["vencimentoindupl"] = dDup;
                                drow["valorindupl"] = vDup;
                                drow["vencimentoindupl1"] = pdup1;
                                drow["valorindupl1"] = ndup1;
                                drow["vencimentoindupl2"] = dDup1;
                                drow["valorindupl2"] = vDup1;                                    
                                break;
                            // Single-line layout. Each duplicate contributes "number date amount",
                            // joined by ", ", with at most 24 entries. A blank due date leaves two
                            // spaces between number and amount.
                            case TNFeInfNFeIdeTpImp.Item1:
                                foreach (TNFeInfNFeCobrDup dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (contador <= 24) 
                                    {
                                        // The separator goes in only once pdup already holds text,
                                        // so there is no leading ", ".
                                        if (pdup.Trim() != "")
                                        {
                                            pdup = pdup + ", ";
                                        }
                                        pdup = pdup + dup.nDup + " " + (dup.dVenc == "" ? "" : Convert.ToDateTime(dup.dVenc).ToString("dd/MM/yyyy")) + " " + String.Format("{0:0,0.#0}", Conversao.StringToDouble(dup.vDup));
                                        contador++;
                                    }
                                }
                                drow["numeroindupl"] = pdup;
                                
                                break;
                        }
                    }
                
                }
                // Adicionando a tabela infCobranca ao DataSet
                dsDanfe.Tables["infCobranca"].Rows.Add(drow);
                // -----------------------------
                // CÁLCULO DO IMPOSTO
                drow = dsDanfe.Tables["infISSQN"].NewRow();

                // ADICIONANDO ATRIBUTOS À TABELA DSDANFE
                drow["tipoentrada"] = 1;
                // The municipal registration is always copied. The service totals are added only
                // when ISSQNtot exists, and the bcicmstotal column of this table then holds the
                // ISSQN base.
                drow["inscricaomuinicipal"] = NFeProc.NFe.infNFe.emit.IM;
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    drow["valorservico"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    drow["bcicmstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    drow["valorissqntotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }

                // Adicionando a tabela infIssqn ao DataSet
                dsDanfe.Tables["infISSQN"].Rows.Add(drow);
                // -----------------------------
                // DADOS DO TRANSPORTE

                drow = dsDanfe.Tables["infTransporte"].NewRow();

                // ADICIONANDO ATRIBUTOS À TABELA DSDANFE
                drow["tipoentrada"] = 1;
                string text = "";

                // Four freight modes are mapped to text. Any other value leaves text as "", and
                // modfrete is printed blank.
                switch (NFeProc.NFe.infNFe.transp.modFrete)
                {
                    case TNFeInfNFeTranspModFrete.Item0:
                        text = "EMITENTE";
                        break;
                    case TNFeInfNFeTranspModFrete.Item1:
                        text = "DEMAIS";
                        break;
                    case TNFeInfNFeTranspModFrete.Item2:
                        text = "3.ÁGUA";
                        break;
                    case TNFeInfNFeTranspModFrete.Item3:
                        text = "SEM FRETE";
                        break;
                }

                drow["modfrete"] = text;
                // Carrier data is optional. Inside it, the document is masked only when Item is
                // non-null, using the same 14-character rule.
                if (NFeProc.NFe.infNFe.transp.transporta != null)
                {
                    drow["nomeempresa"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                    if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                    {
                        valor = (NFeProc.NFe.infNFe.transp.transporta.Item);
                        drow["cnpjempresa"] = (valor.Trim().Length >= 14 ? Conversao.StringToCNPJ(valor) : Conversao.StringToCPF(valor));
                    }
                    drow["enderecofrete"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    drow["cidadeempresa"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                    // UFSpecified false means the UF element was absent, so the enum's default
                    // value would be printed if it were read anyway.
                    if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                        drow["ufempresa"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.Texto);
                    drow["ienotafiscal"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }

                
                // Only the first transport element is examined, so the vehicle columns are filled
                // only when it is veicTransp. This requires ItemsElementName to have an entry
                // whenever Items is non-null.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == ItemsChoiceType5.veicTransp)
                    {
                        drow["placa"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                        drow["rntc"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                        drow["ufveiculo"] = Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF, Conversao.dropDownListTipoDado.Texto);
                    }
                }

                // Each volume adds exactly one line to each of the six accumulators, so line k of
                // every column refers to volume k. Weights are formatted as numbers and the other
                // fields are copied raw.
                if (NFeProc.NFe.infNFe.transp.vol != null)
                {
                    String vols = "", qVols = "", esps = "", marcas = "", pesosB = "", pesosLs = "";
                    foreach (TNFeInfNFeTranspVol transp in NFeProc.NFe.infNFe.transp.vol)
                    {
                        vols = vols + transp.qVol + "\n";
                        qVols = qVols + transp.esp + "\n";
                        esps = esps + transp.marca + "\n";
                        marcas = marcas + transp.nVol + "\n";
                        pesosB = pesosB + String.Format("{0:0,0.#0}", Conversao.StringToDouble(transp.pesoB)) + "\n";
                        pesosLs = pesosLs + String.Format("{0:0,0.#0}", Conversao.StringToDouble(transp.pesoL)) + "\n";
                    }
                    drow["vol"] = vols;
                    drow["qvol"] = qVols;
                    drow["especievol"] = esps;
                    drow["marcavol"] = marcas;
                    drow["numerovol"] = pesosB;
                    drow["pesolvol"] = pesosLs;
                }

                // The transport row is added before the item loop, so all single-row tables are
                // complete before any product row exists.
                dsDanfe.Tables["infTransporte"].Rows.Add(drow);
                // One infProdutos row is added per item. A failure on any single item discards the
                // whole result through the catch.
                foreach (TNFeInfNFeDet det in NFeProc.NFe.infNFe.det)
                {
                    drow = dsDanfe.Tables["infProdutos"].NewRow();
                    drow["tipoentrada"] = 1;
                    drow["codigoprod"] = det.prod.cProd;
                    // valor starts as the product description, and all detail text below is
                    // appended to it. It reaches the row only through infcompl.
                    valor = det.prod.xProd;
                    drow["ncmsh"] = det.prod.NCM;
                    drow["cfop"] = Conversao.EnumToString(det.prod.CFOP);
                    drow["unidadecomercial"] = det.prod.uCom;
                    // Quantity and unit price go through QuantidadeDecimais rather than the fixed
                    // two-decimal pattern. vProd uses the pattern, and the discount on the next
                    // lines is copied raw.
                    drow["quantidadecomercial"] = QuantidadeDecimais(det.prod.qCom);
                    drow["valorunitariocomercial"] = QuantidadeDecimais(det.prod.vUnCom);
                    drow["valoraltos"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(det.prod.vProd));
                    drow["valortotaldesconto"] = det.prod.vDesc;
                    drow["valorimpostotrib"] = (String.IsNullOrWhiteSpace(det.imposto.vTotTrib) ? "" : String.Format("{0:0,0.#0}", Conversao.StringToDouble(det.imposto.vTotTrib)));
                    // These two locals are reset for each item. Only the branches that carry ICMS
                    // ST values fill them, and they are read again in the check after the tax
                    // block.
                    string bc = "";
                    string valoricms = "";

                    // Only the first tax entry is inspected, and types are compared exactly with
                    // GetType, so a derived type would not match. When no branch matches, the ICMS
                    // columns of this row stay unset.
                    if(det.imposto.Items[0].GetType() == typeof(TNFeInfNFeDetImpostoICMS))
                    {
                        // ICMS00 shows the code as origin text followed by CST text, for example
                        // "0" and "00" giving "000", along with base, rate and value.
                        if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            string impostoorigem = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            drow["icmscst"] = impostoorigem +Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                            drow["bcicmstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            drow["aliqicms"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            drow["valoricmstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                        {
                            // ICMS10 fills the same three values plus ST. The chained assignment
                            // stores vICMSST both in the redbc column and in valoricms, and vBCST
                            // both in bcicmsstotal and in bc.
                            string impostoorigem = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            drow["icmscst"] = impostoorigem + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                            drow["bcicmstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            drow["aliqicms"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            drow["valoricmstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            drow["redbc"] = valoricms = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            drow["bcicmsstotal"] = bc = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                        {
                            // ICMS20 fills the code, base, rate and value, like ICMS00.
                            string impostoorigem = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            drow["icmscst"] = impostoorigem + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                            drow["bcicmstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            drow["aliqicms"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            drow["valoricmstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                        {
                            // ICMS30 fills only the code and the ST pair. It sets no own base,
                            // rate or value.
                            string impostoorigem = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            drow["icmscst"] = impostoorigem + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                            drow["redbc"] = valoricms = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            drow["bcicmsstotal"] = bc = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                        {
                            // ICMS40 sets only the code column.
                            string impostoorigem = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            drow["icmscst"] = impostoorigem + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                        {
                            // ICMS51 fills the code, base, rate and value.
                            string impostoorigem = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            drow["icmscst"] = impostoorigem + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                            drow["bcicmstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            drow["aliqicms"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            drow["valoricmstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                        {
                            // ICMS60 sets only the code column.
                            string impostoorigem = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            drow["icmscst"] = impostoorigem + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                        {
                            // ICMS70 fills the code, base, rate and value plus the ST pair, all
                            // stored through the same chained assignments.
                            string impostoorigem = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            drow["icmscst"] = impostoorigem + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                            drow["bcicmstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            drow["aliqicms"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            drow["valoricmstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            drow["redbc"] = valoricms = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            drow["bcicmsstotal"] = bc = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));                            
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                        {
                            // ICMS90 follows the same pattern as ICMS70.
                            string impostoorigem = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            drow["icmscst"] = impostoorigem + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                            drow["bcicmstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            drow["aliqicms"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            drow["valoricmstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            drow["redbc"] = valoricms = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            drow["bcicmsstotal"] = bc = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSPart))
                        {
                            // ICMSPart follows the same pattern as ICMS70, including the ST pair.
                            string impostoorigem = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            drow["icmscst"] = impostoorigem + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                            drow["bcicmstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            drow["aliqicms"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            drow["valoricmstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            drow["redbc"] = valoricms = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            drow["bcicmsstotal"] = bc = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSST))
                        {
                            // ICMSST sets only the code column.
                            string impostoorigem = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            drow["icmscst"] = impostoorigem + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN101))
                        {
                            // Simple Nacional types build the code from the origin plus CSOSN
                            // instead of CST. SN101 sets nothing else.
                            string impostoorigem = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            drow["icmscst"] = impostoorigem + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Valor);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN102))
                        {
                            // SN102 sets only the code column.
                            string impostoorigem = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            drow["icmscst"] = impostoorigem + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Valor);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN201))
                        {
                            // SN201 fills the code and the ST pair.
                            string impostoorigem = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            drow["icmscst"] = impostoorigem + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Valor);
                            drow["redbc"] = valoricms = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            drow["bcicmsstotal"] = bc = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));

                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN202))
                        {
                            // SN202 fills the code and the ST pair, like SN201.
                            string impostoorigem = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            drow["icmscst"] = impostoorigem + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Valor);
                            drow["redbc"] = valoricms = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            drow["bcicmsstotal"] = bc = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN500))
                        {
                            // SN500 sets only the code column.
                            string impostoorigem = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            drow["icmscst"] = impostoorigem + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Valor);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN900))
                        {
                            // SN900 fills the code, base, rate and value plus the ST pair.
                            string impostoorigem = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            drow["icmscst"] = impostoorigem + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Valor);
                            drow["bcicmstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            drow["aliqicms"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            drow["valoricmstotal"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            drow["redbc"] = valoricms = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            drow["bcicmsstotal"] = bc = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                    }
                    // IPI is looked for only at index 1, and only when the item has more than one
                    // tax entry.
                    if (det.imposto.Items.Length > 1)
                    {
                        if (det.imposto.Items[1].GetType() == typeof(TNFeInfNFeDetImpostoIPI))
                        {
                            // Only the taxed IPI form yields values. Other IPI forms leave
                            // valortotalipi and aliqipi unset.
                            if (((TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item.GetType() == typeof(TNFeInfNFeDetImpostoIPIIPITrib))
                            {
                                drow["valortotalipi"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item).vIPI));
                                // The rate is read only when element names exist and the first one
                                // is vBC. In that case the second entry of Items is formatted as
                                // the rate.
                                if (((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item).ItemsElementName != null) {
                                    if (((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item).ItemsElementName[0] == ItemsChoiceType.vBC)
                                        drow["aliqipi"] = String.Format("{0:0,0.#0}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item).Items[1]));
                                }
                            }
                        }

                    }
                    // ST text is appended only when both strings are non-empty and neither equals
                    // "0,00". It is appended directly to the text so far, with no separator in
                    // front.
                    if (bc != "")
                    {
                        if (valoricms != "")
                        {
                            if (bc != "0,00")
                            {
                                if (valoricms != "0,00")
                                {
                                    valor = valor + "BC ST: " + bc + " Valor ICMS ST: " + valoricms;
                                }
                            }
                        }
                    }
                    // Commercial and tributary unit prices are compared as raw strings, so any
                    // textual difference triggers the extra price and unit text.
                    if (det.prod.vUnCom != det.prod.vUnTrib)
                    {
                        valor = valor + " Valor Unitário: " + String.Format("{0:0,0.#0}", Conversao.StringToDouble(det.prod.vUnTrib)) + "  Unidade Trib.: " + det.prod.uTrib;
                    }
                    // The purchase order number starts on a new line.
                    if (!String.IsNullOrWhiteSpace(det.prod.xPed))
                    {
                        valor = valor + "\n" + "Num. Ped.: " + det.prod.xPed;
                    }
                    // The order item number follows the order number on the same line. Without an
                    // order number, it gets a new line of its own.
                    if (!String.IsNullOrWhiteSpace(det.prod.nItemPed))
                    {
                        if (String.IsNullOrWhiteSpace(det.prod.xPed))
                        {
                            valor = valor + "\n";
                        }
                        valor = valor + "Item do Pedido: " + det.prod.nItemPed;
                    }
                    if (det.infAdProd != null)
                    {
                        if (det.infAdProd.Trim() != "")
                        {
                            // CRs in the item's extra information become LFs, matching the header
                            // block's handling.
                            valor = valor + "\n" + "Inf. Complementar: " + det.infAdProd.Replace(((char)0x0D).ToString(), ((char)0x0A).ToString());
                        }
                    }
                    // DADOS DO MEDICAMENTO
                    if (det.prod.Items != null)
                    {
                        // Whether the item carries medicine data is decided by the type of the
                        // first entry alone. Each batch then adds one line with lot, quantity,
                        // manufacture date, expiry date and maximum price. Both dates must parse.
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            foreach (TNFeInfNFeDetProdMed med in (object[])det.prod.Items)
                            {
                                valor = valor + "\n" +
                                    "LOTE: " + med.nLote + " QLOTE: " +
                                    string.Format("{0:0,0.#0}", Conversao.StringToDouble(med.qLote)) + " DATA FAB: " +
                                    Convert.ToDateTime(med.dFab).ToString("dd/MM/yyyy") + "  DATA VALIDADE: " +
                                    Convert.ToDateTime(med.dVal).ToString("dd/MM/yyyy") + " PMC: " +
                                    String.Format("{0:0,0.#0}", Conversao.StringToDouble(med.vPMC));
                            }
                        }
                    }
                    // FIM DADOS DO MEDICAMENTO
                    // DADOS DO VEÍCULO
                    if (det.prod.Items != null)
                    {
                        // Vehicle data is read from the first product entry and appended as
                        // several labelled lines.
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            TNFeInfNFeDetProdVeicProd veic = (TNFeInfNFeDetProdVeicProd)det.prod.Items[0];
                            string cond = "", tip = "", rest = "";
                            // The three switches turn enum codes into text. An unmatched value
                            // leaves its label empty.
                            switch (veic.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item0:
                                    cond = "NOVO";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item1:
                                    cond = "USADO";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item2:
                                    cond = "CONSÓRCIO";
                                    break;
                            }
                            // The last two operation types both print "OUTROS".
                            switch (veic.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                    tip = "CONCESSIONÁRIA";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                    tip = "ENT. DIRETA (FÁBRICA)";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                    tip = "OUTROS";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                    tip = "OUTROS";
                                    break;
                            }
                            switch (veic.tpRest)
                            {
                                case TNFeInfNFeDetProdVeicProdTpRest.Item0:
                                    rest = "NÃO HÁ";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item1:
                                    rest = "ALIENAÇÃO";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item2:
                                    rest = "ALIENAÇÃO FIDUCIÁRIA";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item3:
                                    rest = "ARRENDAMENTO COM OPÇÃO DE COMPRA";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item4:
                                    rest = "RESERVA DE DOMÍNIO";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item5:
                                    rest = "PENHOR";
                                    break;
                            }
                            // Only condition, operation type and restriction use the mapped text.
                            // Every other vehicle field is concatenated raw after its label.
                            valor = valor +
                                "\n" + "CODIGO DA COR TINTA DENATRAN:" + veic.tpVeic +
                                "  CMODELO DENATRAN:" + veic.cMod +
                                "\n" + "ANO FAB.:" + veic.anoFab +
                                "  ANO MOD.:" + veic.anoMod +
                                "\n" + "CHASSI:" + veic.chassi +
                                "  NUM. MOTOR:" + veic.nMotor +
                                "\n" + "NUM. SERIE:" + veic.nSerie +
                                "  CMT:" + veic.CMT +
                                "  POT. MOTOR:" + veic.pot +
                                "  CILINDRADAS(CC):" + veic.cilin +
                                "\n" + "PESO LIQUIDO:" + veic.pesoL +
                                "  PESO BRUTO:" + veic.pesoB +
                                "\n" + "TIPO COMBUSTÍVEL:" + veic.tpComb +
                                "  DISTÂNCIA ENTRE EIXOS:" + veic.dist +
                                "\n" + "CODIGO DA COR:" + veic.cCor +
                                "  DESCRIÇÃO DA COR:" + veic.xCor +
                                "  COR DENATRAN:" + veic.cCorDENATRAN +
                                "\n" + "CONDIÇÃO DO VEÍCULO:" + cond +
                                "  VIN:" + veic.VIN +
                                "  TIPO DE PINTURA:" + veic.tpPint +
                                "\n" + "ELESPÉCIE DO VEÍCULO:" + veic.espVeic +
                                "  TIPO DE OPERAÇÃO:" + tip +
                                "\n" + "N. DE CAPACIDADE DE PASSAGEIROS:" + veic.lota +
                                "  RESTRIÇÃO:" + rest;
                        }
                    }
                    // infcompl receives the description together with every detail appended for
                    // this item.
                    drow["infcompl"] = valor;
                    dsDanfe.Tables["infProdutos"].Rows.Add(drow);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a parse or cast error on a single item, discards the
                // whole data set. The caller receives EvbeRen with the original error as its
                // inner exception.
                throw new EvbeRen("Erro ao criar DataSet do DANFE.", ex, "MontarDataSetDanfeNFe3", "VallaTro", "JalveTia.DORVOTIA.Packages.Padrao");
            }
            // This point is reached only when every table has received its rows, because any
            // earlier exception leaves through the catch.
            return dsDanfe;
        }
    }
}
