/*
 * Builds the typed dsDanfe dataset that a DANFE print layout reads, taking all its data from one
 * NF-e process object (TNfeProc), a logo image and an optional client. It fills the tables
 * dtIdent, dtDestinatario, dtCobranca, dtDuplicatas, dtIssqnTotal and dtTransportaVolumes with one
 * row each, in that order, and then adds one dtItens row per product detail. Documents, dates,
 * enums and money values are turned into display text through QuaneVia.Conversao helpers and a
 * fixed "##,000.00" pattern. Optional XML parts are checked for null or for their Specified flag
 * before they are read. Any exception raised along the way is rethrown as an EvbeRen with support,
 * cause and user-action texts.
 */
using System;

using QuaneVia;
using EnotaNFe.Modelos.MSEFAZ.PL_005a;
using System.Data;
using Modelos;

namespace JalveTia.DORVOTIA.JALBEZA
{
    public partial class VallaTro
    {    
        /// <summary>
        /// Metodo nescessario para criar um dataSet para ser usado em impressoes Danfe!
        /// </summary>
        /// <param name="NFeProc">é o objeto com a nota a ser impressa</param>
        /// <param name="logotipo">é o arquivo da logo em bytes</param>
        /// <param name="cliente">o cliente com a lista de aplicações</param>
        /// <returns>retorna o objeto dsDanfe</returns>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, byte[] logotipo, TClienteWebR cliente)
        {
            // A single try covers the whole build, so a failure in any section (a null required
            // element, an out-of-range index, a bad cast) leaves no dataset behind and ends in the
            // catch block below.
            try
            {
                //Cria o dataSet onde sera adicionado itens
                dsDanfe ds = new dsDanfe();
                //Cria o objeto dataRow para poder adicionar na linha do dataSet
                DataRow drow = ds.Tables["dtIdent"].NewRow();

                //mascara o CNPJ/CPF
                String cnpjcpf;

                #region emitente
                // cnpjcpf is scratch text that the method reuses for the document number, the
                // access keys, the complementary text and each item description. Every section
                // assigns it a fresh value before it appends to it, so text never carries over
                // from one section to the next.
                cnpjcpf = NFeProc.NFe.infNFe.emit.Item;
                // The trimmed length picks the mask, and the untrimmed value is what gets
                // formatted. An 11-digit value (length < 14) goes to StringToCPF, and a 14-digit
                // value goes to StringToCNPJ.
                drow["emitCpfCnpj"] = (cnpjcpf.Trim().Length < 14 ? QuaneVia.Conversao.StringToCPF(cnpjcpf) : QuaneVia.Conversao.StringToCNPJ(cnpjcpf));  
                drow["emitIE"] = NFeProc.NFe.infNFe.emit.IE;
                drow["emitIEST"] = NFeProc.NFe.infNFe.emit.IEST;
                drow["emitNome"] = NFeProc.NFe.infNFe.emit.xNome;
                drow["emitLgr"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // The street number is shown only when it is not blank, with its ", nro. " prefix
                // so it can follow emitLgr directly. Trim is called without a null check, so nro
                // must be present.
                drow["emitNro"] = (NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? ", nro. " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "");
                drow["emitCpl"] = (NFeProc.NFe.infNFe.emit.enderEmit.xCpl);
                drow["emitBairro"] = (NFeProc.NFe.infNFe.emit.enderEmit.xBairro);
                drow["emitMunicipio"] = (NFeProc.NFe.infNFe.emit.enderEmit.xMun);
                drow["emitEstado"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.EnumNormalString);
                // A null or whitespace-only CEP prints as an empty string. Only a non-blank CEP is
                // passed to StringToCEP.
                drow["emitCep"] = ( NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim()!="" ?  QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "" : "" );
                // The phone is shown with a "Fone: " prefix only when it is non-null and
                // non-blank. Otherwise the column gets an empty string.
                drow["emitTelefone"] = (NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim()!="" ? "Fone: "+ QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "" : "" );
                // The e-mail column is left blank when a client is given and any one of the three
                // application lookups ("emitente", "emitente_para_transportadora",
                // "emitente_para_terceiro") returns non-null. A null client, or none of the three,
                // prints a fixed fallback contact text.
                drow["emitEmail"] = (((cliente != null) && ((cliente.ListaAplicacoes["emitente"] != null) || (cliente.ListaAplicacoes["emitente_para_transportadora"] != null) || (cliente.ListaAplicacoes["emitente_para_terceiro"] != null))) ? "" : "contato@danfe.example");
                #endregion

                #region identificacao
                // Every row this method creates, in every table, gets 1 in ideConfigImp.
                drow["ideConfigImp"] = 1;
                // The invoice number is left-padded to nine digits and split into three groups of
                // three. For example, "1234" becomes "000001234" and then "000.001.234". PadLeft
                // never truncates, so a longer number keeps only its first nine characters in the
                // Substring calls.
                cnpjcpf = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9,'0');
                drow["ideNumeroNota"] = cnpjcpf.Substring(0, 3) + "." + cnpjcpf.Substring(3, 3) + "." + cnpjcpf.Substring(6, 3);
                // The series is zero-padded to three characters, so "1" prints as "001".
                drow["ideSerie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                // Environment, emission form and operation type use the EnumNormalApenasNumero
                // style, while the UF fields use EnumNormalString.
                drow["ideTipoAmb"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                drow["ideFormEmissao"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, (Conversao.dropDownListTipoDado.EnumNormalApenasNumero));
                drow["ideOperacao"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                // With no protNFe (an unauthorized document), the protocol line is empty.
                // Otherwise it is the protocol number followed by " - " and the receipt timestamp.
                drow["ideNumeroProtocolo"] = NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " - " + NFeProc.protNFe.infProt.dhRecbto;              
                cnpjcpf = GerarChave(NFeProc.NFe);               
                // A space is inserted at indexes 4, 9, 14, ..., 39, eight in total. Each insertion
                // shifts the rest of the string, so a step of 5 yields groups of four. For a
                // 44-character string this gives eight groups of four followed by a final run of
                // twelve characters.
                for (int i = 4; i < 42; i = i + 5) cnpjcpf = cnpjcpf.Insert(i, " ");

                drow["ideChave"] = cnpjcpf;

                drow["ideNatOperacao"] = NFeProc.NFe.infNFe.ide.natOp;
                // dEmi is always printed. dSaiEnt is printed only when dSaiEntSpecified is true,
                // because an unset value-type date would otherwise print its default.
                drow["ideDataEntSai"] = QuaneVia.Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dEmi);
                drow["ideDataSaida"] = (NFeProc.NFe.infNFe.ide.dSaiEntSpecified ? QuaneVia.Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dSaiEnt) : "");

                //esse metodo retorna o campo de observacao de impressao!
                String obsImp = "";
                // The print observation comes from the obsCont entries. Each xCampo is compared
                // after lower-casing and trimming, so " ObsImp " also matches. If several entries
                // match, the last one wins. With no infAdic, no obsCont or no match, the column is
                // empty.
                if (NFeProc.NFe.infNFe.infAdic != null)
                {
                    if (NFeProc.NFe.infNFe.infAdic.obsCont != null)
                    {
                        foreach (TNFeInfNFeInfAdicObsCont item in NFeProc.NFe.infNFe.infAdic.obsCont)
                        {
                            if (item.xCampo.ToLower().Trim() == "obsimp") obsImp = item.xTexto;
                        }
                    }
                }
                drow["ideObsImpressao"] = obsImp;
                #endregion

                // This second key comes from the infNFe Id with "NFe" removed. Spaces go at
                // indexes 4 through 49, ten in total. For a 44-character key that makes eleven
                // groups of four, e.g. "1234 5678 ...". Insert throws if the string is shorter
                // than the next index, so the Id must be long enough.
                cnpjcpf = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                for (int i = 4; i < 50; i = i + 5) cnpjcpf = cnpjcpf.Insert(i, " ");
                drow["ideChave2"] = cnpjcpf;

                #region totais do imposto
                // Each total goes through StringToDouble and then the "##,000.00" pattern. The
                // zeros force at least three integer digits and two decimals, with group and
                // decimal separators taken from the current culture. Under pt-BR, 1234.5 prints as
                // "1.234,50" and 5 prints as "005,00".
                drow["totalBaseIcms"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                drow["totalIcms"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                drow["totalBaseIcmsSt"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                drow["totalIcmsSt"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                drow["totalProdutos"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                drow["totalFrete"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                drow["totalSeguro"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                drow["totalDesconto"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                drow["totalOutroDespesa"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                drow["totalIpi"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                drow["totalDocFiscal"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                #endregion

                // The logo bytes are stored as given, without conversion. A null array leaves the
                // cell with a null reference.
                drow["logotipo"] = logotipo;

                #region informacoes complementares
                // infComp is built by appending, in order, infCpl, the delivery address, the
                // pickup address and the fisco note. Concatenating onto a null infCpl in C# yields
                // the appended text, so a missing infCpl does not throw here.
                cnpjcpf = (NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl : "");
                // The delivery address is added only when an entrega element exists. It is laid
                // out as street, number, complement, district, city and the UF rendered as text.
                cnpjcpf += (NFeProc.NFe.infNFe.entrega != null
                            ? @" Endereço de entrega: Lgr: " + NFeProc.NFe.infNFe.entrega.xLgr + ", nro: " +
                              NFeProc.NFe.infNFe.entrega.nro + ", nro: " + NFeProc.NFe.infNFe.entrega.xCpl + " - " +
                              NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " +
                              QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF,
                                                               Conversao.dropDownListTipoDado.EnumNormalString)
                            : "");

                cnpjcpf += (NFeProc.NFe.infNFe.retirada != null
                            ? @" Endereço de retirada: Lgr: " + NFeProc.NFe.infNFe.retirada.xLgr + ", nro: " +
                              NFeProc.NFe.infNFe.retirada.nro + ", nro: " + NFeProc.NFe.infNFe.retirada.xCpl + " - " +
                              NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " +
                              QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF,
                                                               Conversao.dropDownListTipoDado.EnumNormalString)
                            : "");

                // The fisco note needs both infAdic and infAdFisco to be non-null. Otherwise
                // nothing is appended.
                cnpjcpf += (NFeProc.NFe.infNFe.infAdic != null ? (NFeProc.NFe.infNFe.infAdic.infAdFisco != null 
                ? @"Informações de interesse do Fisco : " + NFeProc.NFe.infNFe.infAdic.infAdFisco : "") : "");
                
                // Windows line breaks are reduced to "\n", so the report sees a single newline
                // convention.
                drow["infComp"] = cnpjcpf.Replace("\r\n", "\n");
                #endregion

                // The identification row is added to its table only after every column above has
                // been set, so a failure earlier leaves dtIdent empty.
                ds.Tables["dtIdent"].Rows.Add(drow);

                #region destinatario
                // dtDestinatario reuses the emit* column names for the recipient's data, so the
                // recipient fields are written under those names.
                drow = ds.Tables["dtDestinatario"].NewRow();

                drow["ideConfigImp"] = 1;
                
                cnpjcpf = NFeProc.NFe.infNFe.dest.Item;
                // This test is the mirror of the emitter's: a trimmed length of 14 or more gives
                // CNPJ formatting, and anything shorter gives CPF formatting.
                drow["emitCpfCnpj"] = (cnpjcpf.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(cnpjcpf) : QuaneVia.Conversao.StringToCPF(cnpjcpf));
                drow["emitNome"] = NFeProc.NFe.infNFe.dest.xNome;
                // Street, number and complement are merged into the single emitLgr column. A null
                // or blank number or complement is skipped. For example, street "Rua A", nro "10"
                // and complement "Sala 2" give "Rua A, nro: 10 - Sala 2".
                cnpjcpf = (NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "");
                cnpjcpf += (NFeProc.NFe.infNFe.dest.enderDest.nro != null ? (NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != ""
                    ? ", nro: " + NFeProc.NFe.infNFe.dest.enderDest.nro : "")
                    : "");
                cnpjcpf += (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? (NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != ""
                    ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "")
                    : "");
                drow["emitLgr"] = cnpjcpf;
                drow["emitBairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                drow["emitMunicipio"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                drow["emitEstado"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.EnumNormalString);
                // Unlike the emitter, the recipient's CEP and phone go to the formatters with no
                // null or blank check. No "Fone: " prefix is added here.
                drow["emitCep"] = QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                drow["emitTelefone"] = QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                drow["emitIE"] = NFeProc.NFe.infNFe.dest.IE;
                ds.Tables["dtDestinatario"].Rows.Add(drow);
                #endregion

                #region cobranca
                drow = ds.Tables["dtCobranca"].NewRow();
                drow["ideConfigImp"] = 1;
                //esse campo nao existe na nota mas é necessario para criar a danfe... já que danfe tem em sua composicao os dados de pagamento
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0:
                        drow["pagtMetodo"] = "À VISTA";
                        break;
                    case TNFeInfNFeIdeIndPag.Item1:
                        drow["pagtMetodo"] = "A PRAZO";
                        break;
                    case TNFeInfNFeIdeIndPag.Item2:
                        drow["pagtMetodo"] = "OUTROS";
                        break;
                }
                // The invoice number, original value, discount and net value are written only when
                // both cobr and fat exist. In dtCobranca the totalDesconto column holds the
                // invoice discount (fat.vDesc), not the ICMS total discount.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        drow["fatNumFatura"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        drow["fatValorOriginal"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        drow["totalDesconto"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        drow["fatValorLiquido"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }
                ds.Tables["dtCobranca"].Rows.Add(drow);
                #endregion

                #region duplicatas
                // The duplicate-list strings start empty, so a note without cobr or dup, or with a
                // tpImp other than Item0 or Item1, adds a row that carries only ideConfigImp.
                drow = ds.Tables["dtDuplicatas"].NewRow();
                String numeroFatura = "";
                String numeroDup = "";
                String vencimentoDup = "";
                String vlrDup = "";
                String numeroFatura2 = "";
                String numeroDup2 = "";
                String vencimentoDup2 = "";
                String vlrDup2 = "";
                // adu is the 1-based installment counter. It advances only while it is at most 20,
                // so at most twenty installments are printed and the rest are skipped.
                int adu=1;
                drow["ideConfigImp"] = 1;
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {                        
                        // tpImp decides the layout. Item0 splits the installments into two
                        // side-by-side column sets. Item1 writes them all as one comma-separated
                        // line into dupNumeroFatura.
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case TNFeInfNFeIdeTpImp.Item0: //se o tipo de impressao for somente danfe
                                foreach (TNFeInfNFeCobrDup dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (adu <= 20)
                                    {
                                        // Odd positions go to the first column set and even
                                        // positions to the second. For three duplicates,
                                        // numeroFatura is "1/3\n3/3\n" and numeroFatura2 is
                                        // "2/3\n". The denominator is always the full dup count,
                                        // so 25 duplicates show "1/25" through "20/25".
                                        if (adu % 2 != 0)
                                        {
                                            numeroFatura += adu++ + @"/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            numeroDup += @dup.nDup + "\n";
                                            // A due date that is not Specified leaves an empty
                                            // line, so the date column stays aligned with the
                                            // number and value columns.
                                            vencimentoDup += (dup.dVencSpecified ? QuaneVia.Conversao.DateTimeToString(dup.dVenc) : "") + "\n";
                                            vlrDup += String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(dup.vDup)) + "\n";
                                        }
                                        else
                                        {
                                            numeroFatura2 += adu++ + @"/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            numeroDup2 += @dup.nDup + "\n";
                                            vencimentoDup2 += (dup.dVencSpecified ? QuaneVia.Conversao.DateTimeToString(dup.dVenc) : "") + "\n";
                                            vlrDup2 += String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(dup.vDup)) + "\n";
                                        }
                                    }
                                }
                                drow["dupNumeroFatura"] = numeroFatura;
                                drow["dupNumeroDup"] = numeroDup;
                                drow["dupVencimentoDup"] = vencimentoDup;
                                drow["dupValor"] = vlrDup;
                                drow["dupNumeroFatura2"] = numeroFatura2;
                                drow["dupNumeroDup2"] = numeroDup2;
                                drow["dupVencimentoDup2"] = vencimentoDup2;
                                drow["dupValor2"] = vlrDup2;
                                break;
                            case TNFeInfNFeIdeTpImp.Item1://se o tipo for danfe + parcelas
                                foreach (TNFeInfNFeCobrDup dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (adu <= 20)
                                    {
                                        // A ", " separator is added before every entry except the
                                        // first, so the joined line has no leading comma.
                                        if (numeroFatura.Trim() != "") numeroFatura += @", ";
                                        // Each entry reads "Parc. n/total - number - Venc: date: -
                                        // value". The "Venc: " part is dropped when the due date
                                        // is not Specified.
                                        numeroFatura += @"Parc. " + adu++ + @"/" + NFeProc.NFe.infNFe.cobr.dup.Length + @" - " + dup.nDup + " - " + (dup.dVencSpecified ? @"Venc: " + QuaneVia.Conversao.DateTimeToString(dup.dVenc) : "") + @": - " + String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(dup.vDup));
                                    }
                                }
                                drow["dupNumeroFatura"] = numeroFatura;
                                break;
                        }
                    }
                }
                ds.Tables["dtDuplicatas"].Rows.Add(drow);
                #endregion

                #region issqn total
                drow = ds.Tables["dtIssqnTotal"].NewRow();
                drow["ideConfigImp"] = 1;
                // ISSQN values are filled only when ISSQNtot exists. The municipal registration
                // comes from the emitter's IM, and the ISS base goes into the totalBaseIcms column
                // of this table.
                if(NFeProc.NFe.infNFe.total.ISSQNtot!=null)
                {
                    drow["isstotalinscmunprest"] = NFeProc.NFe.infNFe.emit.IM;
                    drow["isstotalvalorservicos"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    drow["totalBaseIcms"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    drow["isstotalvalorissqn"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }
                ds.Tables["dtIssqnTotal"].Rows.Add(drow);
                #endregion

                #region transportador volume
                drow = ds.Tables["dtTransportaVolumes"].NewRow();

                drow["ideConfigImp"] = 1;
                
                    // All transport columns depend on transp being present. Without it, the row
                    // carries only ideConfigImp.
                    if (NFeProc.NFe.infNFe.transp != null)
                    {
                        String modFrete = "";
                        // Only modFrete Item0 and Item1 get a label. Any other value prints an
                        // empty string.
                        switch (NFeProc.NFe.infNFe.transp.modFrete)
                        {
                            case TNFeInfNFeTranspModFrete.Item0:
                                modFrete = "Por conta do emitente";
                                break;
                            case TNFeInfNFeTranspModFrete.Item1:
                                modFrete = "Por conta do remetente";
                                break;
                        }
                        drow["transporteFrete"] = modFrete;
                        if (NFeProc.NFe.infNFe.transp.transporta != null)
                        {
                            drow["emitNome"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                            // The carrier document is formatted with the same 14-character
                            // CNPJ/CPF rule as above, and only when it is present.
                            if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                            {
                                cnpjcpf = NFeProc.NFe.infNFe.transp.transporta.Item;
                                drow["emitCpfCnpj"] = (cnpjcpf.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(cnpjcpf) : QuaneVia.Conversao.StringToCPF(cnpjcpf));
                            }
                            drow["transporteEnderco"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                            drow["emitMunicipio"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                            // The carrier UF is written only when UFSpecified is set, because an
                            // unset enum would otherwise print its default member.
                            if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                            {
                                drow["emitEstado"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.EnumNormalString);
                            }
                            drow["emitIE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                        }
                        if (NFeProc.NFe.infNFe.transp.veicTransp != null)
                        {
                            drow["transporteVeicPlaca"] = NFeProc.NFe.infNFe.transp.veicTransp.placa;
                            drow["transporteVeicRnt"] = NFeProc.NFe.infNFe.transp.veicTransp.RNTC;
                            drow["transporteVeicUf"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.transp.veicTransp.UF, Conversao.dropDownListTipoDado.EnumNormalString);
                        }
                        // Only the first volume entry, vol[0], is printed, so a present vol array
                        // must hold at least one element. Gross and net weights are shown with the
                        // number pattern plus " kg".
                        if (NFeProc.NFe.infNFe.transp.vol != null)
                        {
                            drow["volumeQuantidade"] = NFeProc.NFe.infNFe.transp.vol[0].qVol;
                            drow["volumeEspecie"] = NFeProc.NFe.infNFe.transp.vol[0].esp;
                            drow["volumeMarca"] = NFeProc.NFe.infNFe.transp.vol[0].marca;
                            drow["volumeNumeracao"] = NFeProc.NFe.infNFe.transp.vol[0].nVol;
                            drow["volumePesoBruto"] = String.Format(@"{0:##,000.00} kg", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoB));
                            drow["volumePesoLiquido"] = String.Format(@"{0:##,000.00} kg", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoL));
                        }
                    }
                   
                ds.Tables["dtTransportaVolumes"].Rows.Add(drow);
                #endregion

                // One dtItens row is built and added for each det. Its itemXProd text starts as
                // the product description and has tax, unit, extra-info, medicine and vehicle
                // details appended in that order.
                foreach (TNFeInfNFeDet det in NFeProc.NFe.infNFe.det)
                {
                    drow = ds.Tables["dtItens"].NewRow();

                    drow["ideConfigImp"] = 1;
                    
                        drow["itemCProd"] = det.prod.cProd;
                        cnpjcpf = det.prod.xProd;
                        drow["itemNCM"] = det.prod.NCM;
                        drow["itemCFOP"] = det.prod.CFOP;
                        drow["itemUCom"] = det.prod.uCom;
                        drow["itemQCom"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(det.prod.qCom)); 
                        drow["itemVUnCom"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(det.prod.vUnCom)); 
                        drow["totalProdutos"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(det.prod.vProd));
                        // The item discount is copied as it appears in the XML, without the number
                        // pattern that the other item values get.
                        drow["totalDesconto"] = det.prod.vDesc; 

                        // vBCST and vICMSST start empty. Only the ICMS groups that carry ST values
                        // (10, 30, 60, 70, 90) fill them, and these strings later decide whether
                        // the ST note is appended to the description.
                        string vBCST = "";
                        string vICMSST = "";
                        if (det.imposto.ICMS!=null )
                        {
                            if (det.imposto.ICMS.Item!=null)
                            {
                                // The ICMS group is matched by exact runtime type with GetType()
                                // ==, so each branch handles one concrete class. An unmatched or
                                // null Item leaves the ICMS columns of the row unset.
                                if ((det.imposto.ICMS.Item).GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                                {
                                    String origCST = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                                    // itemCst joins the origin text and the CST text as
                                    // EnumToString returns them. If origin renders as "0" and CST
                                    // as "00", the column holds "000".
                                    drow["itemCst"] = origCST + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                                    drow["totalBaseIcms"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).vBC));
                                    drow["itemPICMS"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).pICMS)); 
                                    drow["totalIcms"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).vICMS));
                                }
                                else if ((det.imposto.ICMS.Item).GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                                {
                                    String origCST = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                                    drow["itemCst"] = origCST + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                                    drow["totalBaseIcms"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vBC));
                                    drow["itemPICMS"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).pICMS));
                                    drow["totalIcms"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vICMS));
                                    // In this branch itemVBCST receives the formatted ST ICMS
                                    // value, the same string kept in vICMSST, and totalBaseIcmsSt
                                    // receives the ST base kept in vBCST.
                                    drow["itemVBCST"] = vICMSST = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vICMSST)); 
                                    drow["totalBaseIcmsSt"] = vBCST = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vBCST));
                                }
                                else if ((det.imposto.ICMS.Item).GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                                {
                                    String origCST = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                                    drow["itemCst"] = origCST + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                                    drow["totalBaseIcms"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).vBC));
                                    drow["itemPICMS"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).pICMS));
                                    drow["totalIcms"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).vICMS));
                                }
                                else if ((det.imposto.ICMS.Item).GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                                {
                                    String origCST = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                                    drow["itemCst"] = origCST + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                                    drow["itemVBCST"] = vICMSST = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).vICMSST));
                                    drow["totalBaseIcmsSt"] = vBCST = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).vBCST)); 
                                }
                                else if ((det.imposto.ICMS.Item).GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                                {
                                    // Group 40 sets only itemCst. No base, rate or value columns
                                    // are written for it.
                                    String origCST = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                                    drow["itemCst"] = origCST + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                                }
                                else if ((det.imposto.ICMS.Item).GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                                {
                                    String origCST = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                                    drow["itemCst"] = origCST + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                                    drow["totalBaseIcms"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).vBC));
                                    drow["itemPICMS"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).pICMS));
                                    drow["totalIcms"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).vICMS));
                                }
                                else if ((det.imposto.ICMS.Item).GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                                {
                                    String origCST = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                                    drow["itemCst"] = origCST + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                                    drow["itemVBCST"] = vICMSST = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).vICMSST));
                                    drow["totalBaseIcmsSt"] = vBCST = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).vBCST));
                                }
                                else if ((det.imposto.ICMS.Item).GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                                {
                                    String origCST = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                                    drow["itemCst"] = origCST + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                                    drow["totalBaseIcms"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vBC));
                                    drow["itemPICMS"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).pICMS));
                                    drow["totalIcms"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vICMS));
                                    drow["itemVBCST"] = vICMSST = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vICMSST)); 
                                    drow["totalBaseIcmsSt"] = vBCST = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vBCST));
                                }
                                else if ((det.imposto.ICMS.Item).GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                                {
                                    String origCST = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                                    drow["itemCst"] = origCST + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.EnumNormalApenasNumero);
                                    drow["totalBaseIcms"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vBC));
                                    drow["itemPICMS"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).pICMS));
                                    drow["totalIcms"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vICMS));
                                    drow["itemVBCST"] = vICMSST = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vICMSST));
                                    drow["totalBaseIcmsSt"] = vBCST = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vBCST));
                                }
                            }
                        }
                                               
                        if(det.imposto.IPI!=null)
                        {
                            if(det.imposto.IPI.Item!=null)
                            {
                                // Only the taxed IPI group (IPITrib) fills the IPI columns. The
                                // rate is read from Items[1] only when ItemsElementName[1] marks
                                // it as pIPI, so both arrays must have at least two entries when
                                // present.
                                if ((det.imposto.IPI.Item).GetType() == typeof(TNFeInfNFeDetImpostoIPIIPITrib))
                                {
                                    drow["totalIpi"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).vIPI));
                                    if(((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).ItemsElementName!=null)
                                    {
                                        if(((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).ItemsElementName[1]==ItemsChoiceType.pIPI)
                                        {
                                    drow["itemPIpi"] = String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).Items[1]));
                                        }
                                    }
                                }
                            }
                        }

                        // The ST note is appended only when both ST strings were filled and
                        // neither equals "0,00". The note is built from the already formatted
                        // text, not from the numbers.
                        if (vBCST!="")
                        {
                            if(vICMSST!="")
                            {
                                if (vBCST!=@"0,00")
                                {
                                    if (vICMSST!=@"0,00")
                                    {
                                        cnpjcpf += @"  Base de Calculo do ICMS ST =R$ " + vBCST + @" Valor do ICMS ST =R$ " +
                                                   vICMSST;
                                    }
                                }
                            }
                        }

                        // The commercial and taxable unit prices are compared as raw strings, so
                        // "10.00" and "10.0" count as different. When they differ, the taxable
                        // unit price and the taxable unit are appended.
                        if (det.prod.vUnCom!=det.prod.vUnTrib)
                        {
                        cnpjcpf += @"  Valor Unitario Tributavel=R$ " + String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(det.prod.vUnTrib)) + @" unidade fiscal=" + det.prod.uTrib;
                        }

                        if (det.infAdProd!=null)
                        {
                            if(det.infAdProd.Trim() != "")
                            {
                                // Extra product information is appended only when it is not blank.
                                // Its line breaks are reduced to "\n" like infComp.
                                cnpjcpf += @"Informacoes Adicionais do produto : " + det.infAdProd.Replace("\r\n", "\n");
                            }
                        }

                        //este item da nota é opcional
                        if ((det.prod.Items!=null) )
                        {
                            // Only the first element's type is checked, but the foreach casts
                            // every element to TNFeInfNFeDetProdMed, so all entries must be
                            // medicine entries. itemVpmcMedicina collects the formatted maximum
                            // prices and itemNLoteMedicina collects the lot numbers, one per line.
                            if ((det.prod.Items[0].GetType()) == typeof(TNFeInfNFeDetProdMed))
                            {                                
                                    String nLote = "";
                                    String qLote = "";

                                    foreach (TNFeInfNFeDetProdMed med in det.prod.Items)
                                    {
                                        nLote += String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(med.vPMC)) + "\n";
                                        qLote += med.nLote + "\n";
                                        // Each lot also adds its own line to the description: lot,
                                        // quantity with " kg", manufacture and expiry dates, and
                                        // maximum price.
                                        cnpjcpf += @" lote " + med.nLote + " qtd " + String.Format(@"{0:##,000.00} kg", QuaneVia.Conversao.StringToDouble(med.qLote)) + " fab " + QuaneVia.Conversao.DateTimeToString(med.dFab) + " - " + QuaneVia.Conversao.DateTimeToString(med.dVal) + " preco maximo " + String.Format("{0:##,000.00}", QuaneVia.Conversao.StringToDouble(med.vPMC));
                                    }
                                    drow["itemVpmcMedicina"] = nLote;
                                    drow["itemNLoteMedicina"] = qLote;                         
                            }
                        }

                        //este item da nota é opcional
                        if ((det.prod.Items != null))
                        {
                            // The vehicle branch reads only Items[0]. It shares the null check
                            // pattern with the medicine branch, and the exact type test keeps the
                            // two branches from both running on the same item.
                            if ((det.prod.Items[0].GetType()) == typeof(TNFeInfNFeDetProdVeicProd))
                            {
                                
                                    TNFeInfNFeDetProdVeicProd car =
                                        (TNFeInfNFeDetProdVeicProd)det.prod.Items[0];
                                    String condVeic = "";
                                    String vinVeic = "";
                                    // condVeic and tpOp are turned into fixed labels. Enum values
                                    // not listed leave the label empty, but the rest of the
                                    // vehicle text is still appended.
                                    switch (car.condVeic)
                                    {
                                        case TNFeInfNFeDetProdVeicProdCondVeic.Item0:
                                            condVeic = "VEICULO NOVO";
                                            break;
                                        case TNFeInfNFeDetProdVeicProdCondVeic.Item1:
                                            condVeic = "VEICULO CONCLUIDO";
                                            break;
                                        case TNFeInfNFeDetProdVeicProdCondVeic.Item2:
                                            condVeic = "VEICULO INCOMPLETO";
                                            break;
                                    }
                                    switch (car.tpOp)
                                    {
                                        case TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                            vinVeic = "CODIGO DO FABRICANTE (NÃO PREENCHIDO NA CONSIGNAÇÃO)";
                                            break;
                                        case TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                            vinVeic = "CODIGO DO FABRICANTE (NÃO PREENCHIDO NA CONSIGNAÇÃO) SEPARADOR "+@"/"+" CÓDIGO DO GRUPO DE TELHAS";
                                            break;
                                        case TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                            vinVeic = "CODIGO DO FABRICANTE (NÃO PREENCHIDO NA CONSIGNAÇÃO) SEPARADOR "+@"/"+" CÓDIGO DO ADESIVO";
                                            break;
                                        case TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                            vinVeic = "OUTROS";
                                            break;
                                    }
                                
                                    // The vehicle fields are appended in a fixed order as
                                    // LABEL=value pairs. Raw values are concatenated as they are,
                                    // without formatting.
                                    cnpjcpf += @"TIPO DE VEICULO=" + car.tpVeic + @" CODIGO MARCA MODELO=" + car.cMod;
                                    cnpjcpf += @" ANO FABRICACAO=" + car.anoFab + @" ANO MODELO=" + car.anoMod;
                                    cnpjcpf += @" SERIAL CHASSI=" + car.chassi + @" NUMERO DO MOTOR=" + car.nMotor;
                                    cnpjcpf += @" NUMERO DE SERIE=" + car.nSerie + @" CILINDRADAS=" + car.CMKG;
                                    cnpjcpf += @" POTENCIA=" + car.pot + @" CM3=" + car.CM3;
                                    cnpjcpf += @" PESO BRUTO=" + car.pesoB + @" PESO LIQUIDO=" + car.pesoL;
                                    cnpjcpf += @" TIPO DE COMBUSTIVEL=" + car.tpComb + @" DISTANCIA ENTRE EIXOS=" + car.dist;
                                    cnpjcpf += @" COR=" + car.cCor + @" DESCRICAO DA COR=" + car.xCor;
                                    cnpjcpf += @" CONDICAO DO VEICULO=" + condVeic + @" VIN=" + car.VIN + @" TIPO DO VEICULO=" + car.tpVeic;
                                    cnpjcpf += @" ESPECIE DO VEICULO=" + car.espVeic + @" TIPO DE OPERACAO=" + vinVeic;
                                    cnpjcpf += @" RENAVAM=" + car.RENAVAM;
                            }
                        }

                        // The accumulated description is written last, after every branch above
                        // has had its chance to append.
                        drow["itemXProd"] = cnpjcpf;
                        ds.Tables["dtItens"].Rows.Add(drow);
                    

                }
                // The returned dataset holds exactly one row in each header table and one row per
                // det in dtItens.
                return ds;
            }
            catch (Exception ex)
            {
                // Only the message of the exception and of its immediate inner exception are
                // carried into the EvbeRen that is thrown.
                EvbeRen objRetorno = new EvbeRen(ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
                // The support text names this function and library. Together with the cause and
                // user-action texts set below, these are the fields a caller can read from the
                // EvbeRen it catches.
                objRetorno.InformacaoSuporte = @"
Dados para verificação!
Função : VallaTro.cs > geraDanfeDataSet
LibraryDrarirex : QuaneVia";
                objRetorno.OqueAconteceu = @"
Falha ao gerar o dataset! ";
                objRetorno.AcaoUsuario = @"
Verique os dados colocados para imprimir a nota fiscal!
";
                // The EvbeRen is thrown in place of the caught exception, so callers must catch
                // that type to see these texts.
                throw objRetorno;
            }
        }
    }
}
