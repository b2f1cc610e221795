/*
 * Flattens one electronic invoice object model (TNfeProc) into the tables of a typed dsDanfe
 * DataSet, so that a report can print the invoice summary from plain text columns.
 * geraDanfeDataSet walks the model from top to bottom: emitter and header fields first, then the
 * recipient, payment, installments, ISSQN and carrier, and finally one row for each product item.
 * Amounts and quantities are parsed through Conversao.StringToDouble and written back as strings
 * formatted with the current culture, so the DataSet holds display text rather than numbers.
 * Optional blocks are null-checked. When such a block is absent, its columns stay at their
 * defaults, but its row is still added. Any failure is repackaged as an EvbeRen that carries
 * support texts.
 */
using System;

//INCLUSÃO DA LIB E REFS DO NFe=============================================
using QuaneVia;
using EnotaNFe.Modelos.MSEFAZ.PL_005a;
using Modelos;
//===========================================================================

//INCLUSÃO DA REF DO BANCO DE DADOS=========================================
using System.Data;
//===========================================================================



namespace JalveTia.DORVOTIA.SELLETIX
{
    public partial class VallaTro
    {
        /// <summary>
        /// Builds one row each in Cabecalho, Destinatario, Cobranca, Fatura, ISSQN and
        /// Transportador, plus one Detalhe row per det item. NFeProc, its NFe, infNFe, emit, dest,
        /// ide, total and det must be present. cliente may be null. Any exception leaves as an
        /// EvbeRen.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, byte[] logotipo, TClienteWebR cliente)
        {
            // Every failure in the body is caught below and rethrown as EvbeRen, so callers
            // never see the original exception type.
            try
            {
                //SUPORTE A CNPJ SE PASSADO EM CPF
                String Item;


                //INICIO DO DMLDANFE===========================================
                dsDanfe Ds = new dsDanfe();

                //======================DMLCABECALHO========================
                DataRow dmlCabecalho = Ds.Tables["Cabecalho"].NewRow();

                //item
                Item = NFeProc.NFe.infNFe.emit.Item;
                // The length of the trimmed document string picks the mask. Under 14 characters it
                // is formatted as a CPF (for example an 11-character value), otherwise as a CNPJ.
                // Item must not be null, because Trim is called on it directly.
                dmlCabecalho["CPF_CNPJ_Emitente"] = Item.Trim().Length < 14 ? Conversao.StringToCPF(Item) : Conversao.StringToCNPJ(Item);


                // These emitter fields are copied verbatim, with no masking or trimming.
                dmlCabecalho["IE_Emitente"] = NFeProc.NFe.infNFe.emit.IE;
                dmlCabecalho["IEST_Emitente"] = NFeProc.NFe.infNFe.emit.IEST;
                dmlCabecalho["Nome_Emitente"] = NFeProc.NFe.infNFe.emit.xNome;
                dmlCabecalho["Endereco"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;

                //nro
                dmlCabecalho["EnderecoNro"] = NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "";

                dmlCabecalho["Complemento"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;


                dmlCabecalho["Bairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                dmlCabecalho["Cidade"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                // The UF enum is rendered through Conversao in its Texto mode. The tpAmb, tpEmis
                // and tpNF lines below use Valor mode instead.
                dmlCabecalho["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.Texto);

                //cep Emitente

                dmlCabecalho["CEP_Emitente"] = NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? (NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "") : "";


                //fone Emitente
                dmlCabecalho["Fone_Emitente"] = NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? (NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Fone: " + Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "") : "";
                
                // The label depends on the client. When cliente is non-null and its
                // ListaAplicacoes returns an entry for one of the listed keys, the header says
                // "DANFE SIMPLIFICADO". A null cliente, or one without those entries, gives
                // "DESENVOLVIMENTO".
                dmlCabecalho["ImpressaoDANFE"] = cliente != null && (cliente.ListaAplicacoes["200780"] != null || cliente.ListaAplicacoes["200781"] != null || cliente.ListaAplicacoes["200780"] != null) ? "DANFE SIMPLIFICADO" : "DESENVOLVIMENTO";

                // Every row built in this method sets QuantidadeNFs to 1, since the DataSet always
                // describes exactly one invoice.
                dmlCabecalho["QuantidadeNFs"] = 1;

                // nNF is left-padded with zeros to nine characters and split into three dotted
                // groups. For example "1234" becomes "000001234" and then "000.001.234". Only the
                // first nine characters are read.
                dmlCabecalho["NFe_sNumero"] = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0').Substring(0, 3) + "." + NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0').Substring(3, 3) + "." + NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0').Substring(6, 3);

                // The series is left-padded to three digits, so "1" becomes "001".
                dmlCabecalho["Serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                dmlCabecalho["TipoAmbiente"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.Valor);
                dmlCabecalho["TipoEmissao"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.Valor);
                dmlCabecalho["TipoNF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.Valor);
                // Without a protocol block the column is empty. Otherwise it holds the protocol
                // number, " - ", and the receipt timestamp rendered by DateTime.ToString in the
                // current culture.
                dmlCabecalho["paraInutilizar1"] = NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " - " + NFeProc.protNFe.infProt.dhRecbto.ToString();

                //Obs de Fisco Complementar
                String obsFiscoCompl = "";
                // This scans the contributor observations for an xCampo equal to "obsfisco",
                // ignoring case and surrounding spaces. If several entries match, the last one
                // wins. An entry with a null xCampo would throw here.
                if (NFeProc.NFe.infNFe.infAdic != null)
                    if (NFeProc.NFe.infNFe.infAdic.obsCont != null)
                        foreach (TNFeInfNFeInfAdicObsCont obsContribuinte in NFeProc.NFe.infNFe.infAdic.obsCont)
                            if (obsContribuinte.xCampo.ToLower().Trim() == "obsfisco")
                                obsFiscoCompl = obsContribuinte.xTexto;
                dmlCabecalho["ObsFiscoCompl"] = obsFiscoCompl;

                // The text from GerarChave is grouped in fours by inserting a space at positions
                // 4, 9, 14 … 39. Each insert shifts the remaining text, which keeps the groups
                // aligned, and the eight inserts give nine groups of four followed by whatever
                // remains. The string must have at least 32 characters, or the last Insert throws.
                String dfe_sNatOp = GerarChave(NFeProc.NFe);
                for (int i = 4; i < 42; i = i + 5)
                    dfe_sNatOp = dfe_sNatOp.Insert(i, " ");
                dmlCabecalho["Digitos_Natureza_Operacao"] = dfe_sNatOp;


                // natOp is stored as free text next to the grouped digits above.
                dmlCabecalho["Natureza_Operacao"] = NFeProc.NFe.infNFe.ide.natOp;

                // dSaiEnt is printed only when its Specified flag is set. Otherwise the date of
                // exit/entry column is left empty instead of showing a default date.
                dmlCabecalho["DEmi"] = Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dEmi);
                dmlCabecalho["DEmi2"] = (NFeProc.NFe.infNFe.ide.dSaiEntSpecified ? Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dSaiEnt) : "");

                //[tag infAdic/infCpl]/[tag obsCont id='OBSCONT']
                String Obs_Cont = "";
                // Same scan as for ObsFiscoCompl, but it matches xCampo "obscont". Its text goes
                // to Chave_Acesso1, and again the last matching entry wins.
                if (NFeProc.NFe.infNFe.infAdic != null)
                    if (NFeProc.NFe.infNFe.infAdic.obsCont != null)
                        foreach (TNFeInfNFeInfAdicObsCont obsContribuinte in NFeProc.NFe.infNFe.infAdic.obsCont)
                            if (obsContribuinte.xCampo.ToLower().Trim() == "obscont")
                                Obs_Cont = obsContribuinte.xTexto;

                dmlCabecalho["Chave_Acesso1"] = Obs_Cont;

                // Replace removes every "NFe" in the Id, not only the prefix. Spaces are then
                // inserted at 4, 9 … 49, ten in all, so a 44-character key comes out as eleven
                // groups of four. The stripped key must have at least 40 characters, or an Insert
                // throws.
                String Id_Acesso = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                for (int i = 4; i < 50; i = i + 5)
                    Id_Acesso = Id_Acesso.Insert(i, " ");
                dmlCabecalho["Chave_Acesso"] = Id_Acesso;

                //totais agrupados
                dmlCabecalho["QBCICMS"] = String.Format("{0:C}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                dmlCabecalho["VICMS"] = String.Format("{0:C}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                dmlCabecalho["QBCST"] = String.Format("{0:C}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                dmlCabecalho["VST"] = String.Format("{0:C}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                dmlCabecalho["VProd"] = String.Format("{0:C}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                dmlCabecalho["VFrete"] = String.Format("{0:C}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                dmlCabecalho["VSeg"] = String.Format("{0:C}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                dmlCabecalho["VDesc"] = String.Format("{0:C}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                dmlCabecalho["VOutro"] = String.Format("{0:C}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                dmlCabecalho["VIPI"] = String.Format("{0:C}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                dmlCabecalho["VNF"] = String.Format("{0:C}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));

                // The logo bytes are placed in the row as given. The method does not inspect or
                // resize them.
                dmlCabecalho["logo1"] = logotipo;






                //============parte complementar
                String compPorExtenso = (NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl : "");



                // The delivery address parts are joined with single spaces and " - " before the
                // municipality and UF. Null parts concatenate as empty text, so a missing
                // complement only leaves an extra space.
                compPorExtenso += NFeProc.NFe.infNFe.entrega == null ? "" : ("\n\n" +
                  "Local De Entrega: " + NFeProc.NFe.infNFe.entrega.xLgr + " " + NFeProc.NFe.infNFe.entrega.nro + " " +
                  NFeProc.NFe.infNFe.entrega.xCpl + " " + NFeProc.NFe.infNFe.entrega.xBairro + " - "
                  + NFeProc.NFe.infNFe.entrega.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.Texto));

                // The pickup address follows the same layout as the delivery address, with its own
                // label.
                compPorExtenso += NFeProc.NFe.infNFe.retirada == null ? "" : ("\n\n" +
                  "Local De Retirada: " + NFeProc.NFe.infNFe.retirada.xLgr + " " + NFeProc.NFe.infNFe.retirada.nro + " " +
                  NFeProc.NFe.infNFe.retirada.xCpl + " " + NFeProc.NFe.infNFe.retirada.xBairro + " - "
                  + NFeProc.NFe.infNFe.retirada.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.Texto));


                //fisco inf
                compPorExtenso += NFeProc.NFe.infNFe.infAdic == null ? "" : (NFeProc.NFe.infNFe.infAdic.infAdFisco == null ? "" : ("\n\n" + NFeProc.NFe.infNFe.infAdic.infAdFisco));



                // All line breaks become spaces, so each "\n\n" separator added above ends up as
                // two spaces. The report receives the whole block as a single line of text.
                dmlCabecalho["compPorExtenso1"] = compPorExtenso.Replace("\n", " ");




                // The header row is added only after all its columns are filled. Nothing is added
                // to Cabecalho if any step above throws.
                Ds.Tables["Cabecalho"].Rows.Add(dmlCabecalho);
                //======================DMLCABECALHO========================





                //=====================destinatario=========================
                DataRow dmlDestinatario = Ds.Tables["Destinatario"].NewRow();
                dmlDestinatario["QuantidadeNFs"] = 1;
                //item
                Item = NFeProc.NFe.infNFe.dest.Item;
                // This is the same CPF/CNPJ choice as for the emitter, written as >= 14 for CNPJ.
                // The recipient's Item must likewise be non-null.
                dmlDestinatario["CNPJ_CPF"] = Item.Trim().Length >= 14 ? Conversao.StringToCNPJ(Item) : Conversao.StringToCPF(Item);
                dmlDestinatario["Nome"] = NFeProc.NFe.infNFe.dest.xNome;


                //endereco completo
                String nroEnder = NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "";
                nroEnder += NFeProc.NFe.infNFe.dest.enderDest.nro != null ? NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "" : "";
                nroEnder += NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "" : "";

                dmlDestinatario["Endereco"] = nroEnder;
                dmlDestinatario["Bairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;

                dmlDestinatario["Municipio"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                dmlDestinatario["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.Texto);

                // The recipient CEP and phone go straight to Conversao without the null/blank
                // guard used for the emitter. The "Fone: " prefix is not added here either.
                dmlDestinatario["CEP"] = Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                dmlDestinatario["Fone"] = Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                dmlDestinatario["IE"] = NFeProc.NFe.infNFe.dest.IE;

                Ds.Tables["Destinatario"].Rows.Add(dmlDestinatario);
                //=====================destinatario=========================

                //COBRANCA-------------------------------------------
                DataRow dmlCobranca = Ds.Tables["Cobranca"].NewRow();
                dmlCobranca["QuantidadeNFs"] = 1;
                // Only the three indPag values listed are mapped to text. Any other value leaves
                // PagamentoMeio at its column default.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0:
                        dmlCobranca["PagamentoMeio"] = "A VISTA";
                        break;
                    case TNFeInfNFeIdeIndPag.Item1:
                        dmlCobranca["PagamentoMeio"] = "A PRAZO";
                        break;
                    case TNFeInfNFeIdeIndPag.Item2:
                        dmlCobranca["PagamentoMeio"] = "OUTROS";
                        break;
                }

                //se tiver o 'fat'
                if (NFeProc.NFe.infNFe.cobr != null)
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        dmlCobranca["FaturaNum"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        // Original, discount and net values are each parsed and formatted as
                        // culture currency, as with the totals.
                        dmlCobranca["FaturaVValorOriginal"] = String.Format("{0:C}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        dmlCobranca["FaturaVDesconto"] = String.Format("{0:C}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        dmlCobranca["FaturaVValorLiquido"] = String.Format("{0:C}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }

                Ds.Tables["Cobranca"].Rows.Add(dmlCobranca);
                //COBRANCA-------------------------------------------

                //FATURA---------------------------------------------
                DataRow dmlFatura = Ds.Tables["Fatura"].NewRow();
                // The four left-column strings and four right-column strings collect installments
                // as newline-separated lines. In the landscape layout only Parcela is used.
                String Parcela = "";
                String Duplicata = "";
                String Vencimento = "";
                String Valor = "";
                String ParcelaDireita = "";
                String DuplicataDireita = "";
                String VencimentoDireita = "";
                String ValorDireita = "";

                // CountParcelas is 1-based. It is both the printed installment number and the cap
                // counter, and it only advances when an installment is written.
                Int32 CountParcelas = 1; // cria o contador
                dmlFatura["QuantidadeNFs"] = 1;

                // Installment columns are filled only when duplicates exist. Which layout is used
                // depends on tpImp; any value other than the two handled leaves every installment
                // column empty.
                if (NFeProc.NFe.infNFe.cobr != null)
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case TNFeInfNFeIdeTpImp.Item1://retrato
                                // Portrait layout puts odd counters in the left columns and even
                                // counters in the right columns. With three duplicates, 1/3 and
                                // 3/3 go left and 2/3 goes right, so the two halves print side by
                                // side.
                                foreach (TNFeInfNFeCobrDup dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    // Duplicates after the twentieth are skipped. The denominator
                                    // still uses the full array length, so with 25 duplicates the
                                    // last one shown reads "20/25".
                                    if (CountParcelas <= 20)// so aceita escrever ate 20 parcelas 
                                    {
                                        if ((CountParcelas % 2) != 0)// pega as parcelas impares
                                        {
                                            // The post-increment prints the current number and
                                            // then advances it. This flips the next duplicate to
                                            // the other column.
                                            Parcela = Parcela + CountParcelas++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            Duplicata = Duplicata + dup.nDup + "\n";
                                            // A duplicate without a due date contributes an empty
                                            // line. That keeps the four left columns line-aligned
                                            // with each other.
                                            Vencimento = Vencimento + (dup.dVencSpecified ? Conversao.DateTimeToString(dup.dVenc) : "") + "\n";
                                            Valor = Valor + String.Format("{0:C}", Conversao.StringToDouble(dup.vDup)) + "\n";
                                        }//pega as parcelas impares
                                        else
                                        {
                                            // This mirrors the left-column block for even
                                            // counters, again adding one line to each right column
                                            // so they stay aligned.
                                            ParcelaDireita = ParcelaDireita + CountParcelas++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            DuplicataDireita = DuplicataDireita + dup.nDup + "\n";
                                            VencimentoDireita = VencimentoDireita + (dup.dVencSpecified ? Conversao.DateTimeToString(dup.dVenc) : "") + "\n";
                                            ValorDireita = ValorDireita + String.Format("{0:C}", Conversao.StringToDouble(dup.vDup)) + "\n";
                                        }
                                    }
                                }

                                // The columns are written only after the loop, once all twenty or
                                // fewer lines are accumulated.
                                dmlFatura["Parcela"] = Parcela;
                                dmlFatura["Duplicata"] = Duplicata;
                                dmlFatura["Vencimento"] = Vencimento;
                                dmlFatura["Valor"] = Valor;
                                dmlFatura["ParcelaDireita"] = ParcelaDireita;
                                dmlFatura["DuplicataDireita"] = DuplicataDireita;
                                dmlFatura["VencimentoDireita"] = VencimentoDireita;
                                dmlFatura["ValorDireita"] = ValorDireita;
                                break;

                            case TNFeInfNFeIdeTpImp.Item2: // paisagem
                                // The landscape layout writes one line per duplicate into Parcela,
                                // as "Parc. n/total  -  nDup - Venc. date  -  value". The "Venc."
                                // part is omitted when there is no due date.
                                foreach (TNFeInfNFeCobrDup dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (CountParcelas <= 20)// so aceita escrever ate 20 parcelas 
                                    {
                                        // A newline is inserted before every entry except the
                                        // first, so the text has no leading or trailing break.
                                        if (Parcela.Trim() != "")
                                            Parcela = Parcela + "\n";

                                        Parcela = Parcela + "Parc. " + CountParcelas++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "  -  " + dup.nDup + " - " +
                                        (dup.dVencSpecified ? "Venc. " + Conversao.DateTimeToString(dup.dVenc) : "") + "  -  " + String.Format("{0:C}", Conversao.StringToDouble(dup.vDup));

                                    }

                                }

                                dmlFatura["Parcela"] = Parcela;
                                break;
                        }


                // The Fatura row is added whether or not any installment was written.
                Ds.Tables["Fatura"].Rows.Add(dmlFatura);
                //FATURA--------------------------------------------

                //ISSQN---------------------------------------------
                DataRow dmlIssqn = Ds.Tables["ISSQN"].NewRow();
                dmlIssqn["QuantidadeNFs"] = 1;
                // Municipal registration and service totals are filled only when ISSQNtot exists.
                // An empty ISSQN row is still added so the table always has one row.
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    // The municipal registration comes from the emitter, not from the ISSQN totals
                    // block.
                    dmlIssqn["InscricaoMunicipal"] = NFeProc.NFe.infNFe.emit.IM;
                    dmlIssqn["VServicos"] = String.Format("{0:C}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    dmlIssqn["BaseCalculo"] = String.Format("{0:C}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    dmlIssqn["VISS"] = String.Format("{0:C}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }
                Ds.Tables["ISSQN"].Rows.Add(dmlIssqn);
                //ISSQN---------------------------------------------

                //Transportador--------------------------------------
                DataRow dmlTransportador = Ds.Tables["Transportador"].NewRow();

                dmlTransportador["QuantidadeNFs"] = 1;

                // Without a transport block the Transportador row holds only QuantidadeNFs.
                if (NFeProc.NFe.infNFe.transp != null) 
                {
                    String modFrete = "";
                    // Only the two modFrete values handled here get text. Any other value produces
                    // an empty ModalidadeFrete.
                    switch (NFeProc.NFe.infNFe.transp.modFrete)
                    {
                        case TNFeInfNFeTranspModFrete.Item0:
                            modFrete = "EMITENTE";
                            break;
                        case TNFeInfNFeTranspModFrete.Item1:
                            modFrete = "DESTINATÁRIO";
                            break;

                    }
                    dmlTransportador["ModalidadeFrete"] = modFrete;
                    if (NFeProc.NFe.infNFe.transp.transporta != null)
                    {

                        dmlTransportador["Nome"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                        // The carrier's CPF/CNPJ column is set only when its document is present,
                        // using the same length rule as the recipient.
                        if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                        {
                            Item = NFeProc.NFe.infNFe.transp.transporta.Item;
                            dmlTransportador["CNPJ_CPF"] = Item.Trim().Length >= 14 ? Conversao.StringToCNPJ(Item) : Conversao.StringToCPF(Item);

                        } 
                        dmlTransportador["Endereco"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                        dmlTransportador["Municipio"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                        // UF is an optional enum, and its Specified flag guards against printing a
                        // default value for a carrier without a state.
                        if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                        { 
                            dmlTransportador["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.Texto);
                        }

                        dmlTransportador["IE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                    }

                    // The vehicle UF is converted without checking a Specified flag, unlike the
                    // carrier UF.
                    if (NFeProc.NFe.infNFe.transp.veicTransp != null)
                    {

                        dmlTransportador["Placa"] = NFeProc.NFe.infNFe.transp.veicTransp.placa;
                        dmlTransportador["RNTC"] = NFeProc.NFe.infNFe.transp.veicTransp.RNTC;
                        dmlTransportador["UFPlaca"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.veicTransp.UF, Conversao.dropDownListTipoDado.Texto);
                    }
                    // Only the first volume entry is printed. A non-null but empty vol array would
                    // throw on index 0, and the exception would surface as EvbeRen.
                    if (NFeProc.NFe.infNFe.transp.vol != null)
                    {
                        dmlTransportador["qVol"] = NFeProc.NFe.infNFe.transp.vol[0].qVol;
                        dmlTransportador["esp"] = NFeProc.NFe.infNFe.transp.vol[0].esp;
                        dmlTransportador["marca"] = NFeProc.NFe.infNFe.transp.vol[0].marca;
                        dmlTransportador["nVol"] = NFeProc.NFe.infNFe.transp.vol[0].nVol;
                        // Gross and net weights are printed with exactly three decimals, using the
                        // culture's decimal separator.
                        dmlTransportador["pesoB"] = String.Format("{0:0.000}", Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoB));
                        dmlTransportador["pesoL"] = String.Format("{0:0.000}", Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoL));
                    }
                }
                Ds.Tables["Transportador"].Rows.Add(dmlTransportador);
                //Transportador--------------------------------------

                //==============================DETALHE=============================================

                foreach (TNFeInfNFeDet det in NFeProc.NFe.infNFe.det)
                {

                    DataRow dmlDetalhe = Ds.Tables["Detalhe"].NewRow();
                    dmlDetalhe["QuantidadeNFs"] = 1;
                    dmlDetalhe["ProdutoCodigo1"] = det.prod.cProd;
                    // The product description is accumulated in a local variable. ST notes,
                    // conversion factor, additional info, medicine lots and vehicle data are
                    // appended before it is stored in Produto.
                    String ProdutoDescricao = det.prod.xProd;

                    dmlDetalhe["NCM_ST"] = det.prod.NCM;
                    dmlDetalhe["CFOP"] = det.prod.CFOP;
                    dmlDetalhe["UN"] = det.prod.uCom;
                    // Quantity and unit price use four decimals. The total value uses culture
                    // currency.
                    dmlDetalhe["Quantidade"] = String.Format("{0:0.0000}", Conversao.StringToDouble(det.prod.qCom));

                    dmlDetalhe["UnitarioComercial"] = String.Format("{0:0.0000}", Conversao.StringToDouble(det.prod.vUnCom));
                    dmlDetalhe["Valor"] = String.Format("{0:C}", Conversao.StringToDouble(det.prod.vProd));
                    // The discount is stored as the raw string from the model, without parsing or
                    // formatting.
                    dmlDetalhe["Desconto"] = det.prod.vDesc;


                    // These two stay empty unless an ICMS branch that carries ST values fills
                    // them. They decide below whether the ST note is appended to the description.
                    string vBCST = "";
                    string vlrIcmsST = "";
                    // ICMS.Item is matched by exact runtime type, so only the listed ICMS groups
                    // are recognised. Any other group leaves every ICMS column of the row empty.
                    if (det.imposto.ICMS != null)
                    {
                        if (det.imposto.ICMS.Item != null)
                        {
                            if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                            {
                                // OrigemTributacao joins the origin and CST enum values with no
                                // separator. Base, rate and amount follow, the rate printed with
                                // two decimals rather than as currency.
                                dmlDetalhe["OrigemTributacao"] = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.Valor);
                                dmlDetalhe["BaseCalculoICMS"] = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).vBC));
                                dmlDetalhe["AliquotaICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).pICMS));
                                dmlDetalhe["ValorICMS"] = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).vICMS));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                            {
                                // This branch fills both the own-ICMS columns and the ST columns,
                                // and it also stores the ST texts for the description note.
                                dmlDetalhe["OrigemTributacao"] = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.Valor);
                                dmlDetalhe["BaseCalculoICMS"] = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vBC));
                                dmlDetalhe["AliquotaICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).pICMS));
                                dmlDetalhe["ValorICMS"] = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vICMS));

                                vlrIcmsST = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vICMSST));
                                dmlDetalhe["ValorICMSST"] = vlrIcmsST;
                                vBCST = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vBCST));
                                dmlDetalhe["BaseCalculoICMSST"] = vBCST;
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                            {
                                // This branch sets origin/CST and own ICMS only, with no ST
                                // values.
                                dmlDetalhe["OrigemTributacao"] = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.Valor);
                                dmlDetalhe["BaseCalculoICMS"] = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).vBC));
                                dmlDetalhe["AliquotaICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).pICMS));
                                dmlDetalhe["ValorICMS"] = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).vICMS));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                            {
                                // This branch fills ST base and value but no own-ICMS columns.
                                dmlDetalhe["OrigemTributacao"] = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.Valor);
                                vlrIcmsST = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).vICMSST));
                                dmlDetalhe["ValorICMSST"] = vlrIcmsST;
                                vBCST = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).vBCST));
                                dmlDetalhe["BaseCalculoICMSST"] = vBCST;
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                            {
                                // Only origin/CST is available for this group, so all value
                                // columns stay empty.
                                dmlDetalhe["OrigemTributacao"] = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.Valor);
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                            {
                                // Origin/CST and own ICMS are set here, as in the ICMS00 branch.
                                dmlDetalhe["OrigemTributacao"] = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.Valor);
                                dmlDetalhe["BaseCalculoICMS"] = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).vBC));
                                dmlDetalhe["AliquotaICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).pICMS));
                                dmlDetalhe["ValorICMS"] = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).vICMS));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                            {
                                // ST base and value are read here as in ICMS30; own-ICMS columns
                                // stay empty.
                                dmlDetalhe["OrigemTributacao"] = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.Valor);
                                vlrIcmsST = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).vICMSST));
                                dmlDetalhe["ValorICMSST"] = vlrIcmsST;
                                vBCST = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).vBCST));
                                dmlDetalhe["BaseCalculoICMSST"] = vBCST;
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                            {
                                // Both own ICMS and ST are filled, as in ICMS10.
                                dmlDetalhe["OrigemTributacao"] = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.Valor);
                                dmlDetalhe["BaseCalculoICMS"] = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vBC));
                                dmlDetalhe["AliquotaICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).pICMS));
                                dmlDetalhe["ValorICMS"] = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vICMS));
                                vlrIcmsST = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vICMSST));
                                dmlDetalhe["ValorICMSST"] = vlrIcmsST;
                                vBCST = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vBCST));
                                dmlDetalhe["BaseCalculoICMSST"] = vBCST;
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                            {
                                // This is the catch-all group in this chain. It fills every ICMS
                                // column, own and ST, like ICMS70.
                                dmlDetalhe["OrigemTributacao"] = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.Valor) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.Valor);
                                dmlDetalhe["BaseCalculoICMS"] = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vBC));
                                dmlDetalhe["AliquotaICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).pICMS));
                                dmlDetalhe["ValorICMS"] = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vICMS));
                                vlrIcmsST = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vICMSST));
                                dmlDetalhe["ValorICMSST"] = vlrIcmsST;
                                vBCST = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vBCST));
                                dmlDetalhe["BaseCalculoICMSST"] = vBCST;
                            }
                        }
                    }

                    // IPI values are shown only for the taxed variant, again matched by exact
                    // type.
                    if (det.imposto.IPI != null)
                    {
                        if (det.imposto.IPI.Item != null)
                        {
                            if (det.imposto.IPI.Item.GetType() == typeof(TNFeInfNFeDetImpostoIPIIPITrib))
                            {
                                dmlDetalhe["ValorIPI"] = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).vIPI));
                                // When the first choice element is vBC, Items[1] is taken as the
                                // rate and printed with the currency format. Other choice layouts
                                // leave AliquotaIPI empty.
                                if (((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).ItemsElementName != null)
                                    if (((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).ItemsElementName[0] == ItemsChoiceType.vBC)
                                        dmlDetalhe["AliquotaIPI"] = String.Format("{0:C}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).Items[1]));
                            }
                        }
                    }

                    // Only rows whose ICMS branch set both ST strings get the extra line "BC
                    // ICMSST ( base ) VLR ICMSST: value". The texts appended are the already
                    // formatted currency strings.
                    if (vlrIcmsST != "") //tem imposto ICMS-ST
                        if (vBCST != "") //tem imposto ICMS-ST
                            if (vlrIcmsST != "0")
                                if (vBCST != "0")
                                    ProdutoDescricao += "\n" + " BC ICMSST ( " + vBCST + " ) VLR ICMSST: " + vlrIcmsST;

                    //adiciona fator de conversão

                    if (det.prod.vUnCom != det.prod.vUnTrib)//quantidade tributável diferente de qtde comercial (tem que ter fator de conversao)
                        ProdutoDescricao += "\n" + "1 = " + String.Format("{0:0.00}", Conversao.StringToDouble(det.prod.vUnTrib)) + " " + det.prod.uTrib;

                    //adiciona infAdProd
                    if (det.infAdProd != null)
                    {
                        // Blank additional info is ignored. Otherwise its line breaks become
                        // spaces and it is appended after " **" on the same line.
                        if (det.infAdProd.Trim() != "")
                            ProdutoDescricao += " **" + det.infAdProd.Replace("\n", " ");
                    }


                    //medicamento
                    if (det.prod.Items != null)
                    {

                        // The medicine branch is chosen from the type of Items[0] alone. The loop
                        // then casts every element, so all items are expected to be medicine
                        // entries, and an empty Items array would throw on index 0.
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            string Valor_Maximo_Consumidor = "", Lote_Produto = "";
                            // For each lot, the maximum consumer price and lot number are stacked
                            // line by line into their own columns. A one-line lot summary is also
                            // appended to the description.
                            foreach (TNFeInfNFeDetProdMed objMed in det.prod.Items)
                            {
                                Valor_Maximo_Consumidor = Valor_Maximo_Consumidor + String.Format("{0:C}", Conversao.StringToDouble(objMed.vPMC)) + "\n";

                                Lote_Produto = Lote_Produto + objMed.nLote + "\n";
                                // The lot quantity is formatted with the currency specifier, like
                                // the price. Manufacturing and expiry dates go through
                                // Conversao.DateTimeToString.
                                ProdutoDescricao += " " + "Nº Lote: " + objMed.nLote + " Quantidade: " + String.Format("{0:C}", Conversao.StringToDouble(objMed.qLote)) + " Fabricação: " + Conversao.DateTimeToString(objMed.dFab) + " Validade: " + Conversao.DateTimeToString(objMed.dVal) + " Valor ML: " + String.Format("{0:C}", Conversao.StringToDouble(objMed.vPMC));
                            }
                                
                            // Both columns end with a trailing newline after the last lot.
                            dmlDetalhe["Valor_Maximo_Consumidor"] = Valor_Maximo_Consumidor;
                            dmlDetalhe["Lote_Produto"] = Lote_Produto;
                        }
                    }


                    // The vehicle branch also reads only Items[0] and ignores any further items.
                    if (det.prod.Items != null)
                    {
                        //veic
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            TNFeInfNFeDetProdVeicProd veic = (TNFeInfNFeDetProdVeicProd)det.prod.Items[0];

                            String condVeic = "";
                            String tpOp = "";
                            // Condition codes outside the three mapped cases leave condVeic empty
                            // in the description.
                            switch (veic.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item1: condVeic = "ACABADO"; break;//   Veículo acabado
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item2: condVeic = "INACABADO"; break;//   Veículo inacabado
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item3: condVeic = "SEMI-ELABORADO"; break;//   Veículo semi-elaborado
                            }


                            // The four operation types map to fixed labels. Any other value prints
                            // "Tipo Operação: " with nothing after it.
                            switch (veic.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1://			“1”- Venda concessionária
                                    tpOp = "VENDA CONCESSIONÁRIA"; break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2://			“2”- Faturamento direto montadora
                                    
                                    tpOp = "FATUR. DIRETO MONTADORA"; 

                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3://			“3”- Venda direta (frotista/governo)
                                    tpOp = "VENDA DIRETA (FROTISTA/GOVERNO"; break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                    tpOp = "OUTROS"; break;
                            }
                            
                            // The vehicle data is appended as pairs of fields per line. Each odd
                            // step starts a new line with "\n" and each even step continues it
                            // after a space.
                            ProdutoDescricao += "\n" + "Tipo: " + veic.tpVeic;
                            ProdutoDescricao += " Modelo: " + veic.cMod;
                            ProdutoDescricao += "\n" + "Ano de Fabricação: " + veic.anoFab;
                            ProdutoDescricao += " Ano Modelo: " + veic.anoMod;
                            ProdutoDescricao += "\n" + "Nº Chássi: " + veic.chassi;
                            ProdutoDescricao += " Nº Motor: " + veic.nMotor;
                            ProdutoDescricao += "\n" + "Nº Série: " + veic.nSerie;
                            ProdutoDescricao += " Cilindradas/KG: " + veic.CMKG;
                            ProdutoDescricao += "\n" + "Potênica: " + veic.pot;
                            ProdutoDescricao += " Cilindradas/CM3: " + veic.CM3;
                            ProdutoDescricao += "\n" + "Peso Bruto: " + veic.pesoB;
                            ProdutoDescricao += " Peso Liquido: " + veic.pesoL;
                            ProdutoDescricao += "\n" + "Tipo Combustivel: " + veic.tpComb;
                            ProdutoDescricao += " Distância entre eixo: " + veic.dist;
                            ProdutoDescricao += "\n" + "Cód. cor DENATRAN: " + veic.cCor;
                            ProdutoDescricao += " Nom. Cor: " + veic.xCor;
                            ProdutoDescricao += "\n" + "Cond. do Veículo: " + condVeic;
                            ProdutoDescricao += " Nº sequencial individualizador: " + veic.VIN;
                            ProdutoDescricao += "\n" + "Tipo: " + veic.tpVeic;
                            ProdutoDescricao += " Espécie Veículo: " + veic.espVeic;
                            ProdutoDescricao += "\n" + "Tipo Operação: " + tpOp;
                            ProdutoDescricao += " Nº RENAVAM: " + veic.RENAVAM;
                        }
                    }

                    // The description is stored only after every append above, so its final text
                    // depends on the order of those steps.
                    dmlDetalhe["Produto"] = ProdutoDescricao;

                    // Rows are added to Detalhe in the same order as the det array.
                    Ds.Tables["Detalhe"].Rows.Add(dmlDetalhe);
                }

               
                // The returned set holds exactly one row in each of the six header-level tables
                // and one Detalhe row per item.
                return Ds;
            }
            catch (Exception ex)
            {
                // Only the message of ex and of its first inner exception are passed on as text.
                // The exception objects themselves are not handed to EvbeRen.
                EvbeRen excecao = new EvbeRen(ex.Message + "\n" + (ex.InnerException != null ? ex.InnerException.Message : ""));
                // These three texts give the support hint, what happened and the suggested user
                // action. They are fixed and do not depend on which step failed.
                excecao.InformacaoSuporte = "Verifique o XML, caminhos das DLL em 'components' e o 'Ambiente' (Não 'Homologacao' em produção)";
                excecao.OqueAconteceu = "Houve uma falha interna na S&W Danfe LIB: LIB 'JalveTia+*.dll' (SOFTWARE)";
                excecao.AcaoUsuario = "Verifique no suporte da S&W se existe alguma atualização para esta versão da DLL";
                // A new exception is thrown, so the original stack trace does not travel with
                // EvbeRen.
                throw excecao;
            }
        }
    }
}
