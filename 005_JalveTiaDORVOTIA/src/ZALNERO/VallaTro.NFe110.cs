/*
 * Turns an authorized NFe, with its optional protocol, into the typed dataset that a DANFE report
 * reads. The one static method walks the NFe object tree section by section: emitter,
 * identification, totals and extra text go into a single dtImprime row, then one row each goes to
 * dtDestinatario, dtFatura, dtDuplicata, dtISSQN and dtTransporte, and one dtProdutos row per det
 * item. Almost every value is turned into display text first, through Conversao helpers and
 * "###,##0.00"-style patterns, so the report gets ready-to-print strings rather than numbers. Any
 * exception raised along the way is wrapped in EvbeRen with support text and rethrown, so the
 * caller never gets a half-filled set.
 */
#region Uso do Namespace

using System;
using System.Data;
using QuaneVia;
using EnotaNFe.Modelos.MSEFAZ.PL_005a;

#endregion

namespace JalveTia.DORVOTIA.ZALNERO
{
    #region Classe JalveTia

    /// <summary>
    /// Esta Classe é responsável por Montar o DataSet do DANFE
    /// </summary>
    public partial class VallaTro
    {
        #region Método 'geraDanfeDataSet'

        /// <summary>
        /// Esta função é responsável por montar o DataSet do DANFE a partir da NFe processada
        /// </summary>
        /// <param name="NFeProc">NFe processada</param>
        /// <param name="logotipo">Logotipo da empresa emitente</param>
        /// <param name="cliente">Dados do cliente</param>
        /// <returns>DataSet do DANFE preenchido</returns>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, byte[] logotipo, Modelos.TClienteWebR cliente)
        {
            // The try spans the whole build, so a failure in any section ends the method through
            // the catch and no partially filled dsDanfe is returned.
            try
            {
                // Instanciação da Classe
                dsDanfe objDanfe = new dsDanfe();

                #region Tag: 'infNFe' e 'protNFe'

                // NewRow only creates a detached row with the dtImprime schema; it joins the table
                // at the Rows.Add further down, after emitter, identification, totals and
                // extra-text columns are all set. Every column name used on this row must exist in
                // the schema, or the indexer throws and the catch takes over.
                DataRow row = objDanfe.Tables["dtImprime"].NewRow();

                #region Tag: emit

                // emit.Item holds either a CNPJ or a CPF as a digit string, and the length test
                // below picks the formatter.
                string AUX = NFeProc.NFe.infNFe.emit.Item;
                // A trimmed length under 14 is treated as a CPF and anything else as a CNPJ, so an
                // 11-digit value goes to StringToCPF and a 14-digit one to StringToCNPJ. The
                // recipient and carrier blocks make the same split with the test written as ">=
                // 14".
                row["Emit_Cnpj_Cpf"] = AUX.Trim().Length < 14 ? Conversao.StringToCPF(AUX) : Conversao.StringToCNPJ(AUX); // CNPJ Emitente
                row["Emit_Ie"] = NFeProc.NFe.infNFe.emit.IE;
                row["Emit_Ie_ST"] = NFeProc.NFe.infNFe.emit.IEST;
                row["Emit_XNome"] = NFeProc.NFe.infNFe.emit.xNome;

                row["Emit_XLgr"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr; // Logradouro Emitente
                // The ", " prefix lets the report print the number right after the street name; a
                // blank number gives an empty string, so no stray comma appears.
                row["Emit_Nro"] = NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.emit.enderEmit.nro : ""; // Numero Habitecional Emitente
                row["Emit_XCpl"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl; // Complemento Endereço Emitente
                row["Emit_XBairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro; // Bairro Emitente
                row["Emit_XMun"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun; // Municipio Emitente
                // EnumToString with SiglaMaiusculo turns the UF enum into its upper-case state
                // abbreviation; the same call is used for every UF printed below.
                row["Emit_Uf"] = Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.SiglaMaiusculo); // Sigla do uf no formato Maiusculo Emitente
                // Nested ternary: a null or blank CEP gives "", and only a non-blank one goes
                // through StringToCEP.
                row["Emit_Cep"] = NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "" : ""; // CEP Emitente
                // The "FONE: " label is added only when a phone number is present, so an absent
                // phone leaves the column fully empty rather than a bare label.
                row["Emit_Fone"] = NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "FONE: " + Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "" : ""; // Telefone Emitente

                row["Emit_NomeSistema"] = cliente != null ? (cliente.ListaAplicacoes["CNPJ"] != null || cliente.ListaAplicacoes["CPF"] != null || cliente.ListaAplicacoes["Telefone"] != null) ? "Desenvolvido por: Sistemas Modelo Ltda 2011" : "Desenvolvido por: Sistemas Modelo Ltda 2011" : "Desenvolvido por: Sistemas Modelo Ltda 2011";
                // Copias is always 1 here.
                row["Copias"] = 1;

                #endregion

                #region Tag: ide

                // nNF is zero-padded to nine characters and split into three dotted groups, e.g.
                // "1234" becomes "000001234" and then "000.001.234". Only the first nine
                // characters are used, so anything past them is dropped.
                AUX = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                row["Ide_Nnf"] = AUX.Substring(0, 3) + "." + AUX.Substring(3, 3) + "." + AUX.Substring(6, 3); // Numero N/F
                // The series is zero-padded to three characters, e.g. "1" becomes "001"; longer
                // values are left as they are.
                row["Ide_Serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0'); // Serie da N/F
                // The Codigo form of EnumToString writes the enum's code, so the report can print
                // the environment, emission form and entry/exit type as single codes in their
                // boxes.
                row["Ide_BoxAmbiente"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.Codigo); // DropDownList que Idtifica o tipo de ambiente em que a N/F foi emitida
                row["Ide_BoxFormaEmissao"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.Codigo); // DropDownList que Idtifica a forma de emissao da N/F
                row["Ide_BoxTpNF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.Codigo); // DropDownList que informa se a N/F é de Saida ou de Entrada
                // When no protocol is attached the column is empty; otherwise it holds the
                // protocol number and the receipt time joined by " - ", with the time in
                // DateTime.ToString's current-culture format.
                row["Ide_DescProcEmi"] = NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " - " + NFeProc.protNFe.infProt.dhRecbto.ToString();// Descrição do processo de Emissão

                #region Códigos de Barras

                // GerarChaveNG builds the string for the barcode area from the NFe; only the
                // spacing below is done here.
                AUX = GerarChaveNG(NFeProc.NFe); // Recuperando Informações do Código de Barras da NFe

                // Eight spaces go in at positions 4, 9, ..., 39. Each insert shifts the rest
                // right, so the result is eight blocks of four characters and then the rest
                // unsplit. The string must be at least 32 characters long before the loop, or the
                // last Insert throws ArgumentOutOfRangeException.
                for (int i = 4; i < 42; i += 5)
                    AUX = AUX.Insert(i, " ");

                row["Ide_CodBarras"] = AUX;

                #endregion

                row["Ide_NaturezaOperacao"] = NFeProc.NFe.infNFe.ide.natOp; // Natureza da Operação
                // DateTimeToString formats the emission date; the exit/entry date below goes
                // through the same helper.
                row["Ide_DtEmissao"] = Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dEmi); // Data de Emissão da N/F
                // dSaiEntSpecified is the serializer flag for the optional date; when it is false,
                // dSaiEnt holds no real date, so the column stays empty.
                row["Ide_DtSaida"] = NFeProc.NFe.infNFe.ide.dSaiEntSpecified ? Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dSaiEnt) : "";// Data de Saida/Entrada da N/F.. Somente aparece quando é disponibilizado
                
                // AUX is reset because it now collects the "objetivo" text. The loop keeps
                // overwriting it, so when several obsCont entries match, the last one wins. The
                // key comparison ignores case and surrounding spaces, and with no match the column
                // gets "".
                AUX = ""; // Percorrendo a Lista dos Campos Adicionais de Interesse do Contribuinte para verificar se o objetivo da N/F ou PASSIVEL DE ICMS FOI DISPONIBILIZADO
                if (NFeProc.NFe.infNFe.infAdic != null)
                {
                    if (NFeProc.NFe.infNFe.infAdic.obsCont != null)
                    {
                        foreach (TNFeInfNFeInfAdicObsCont obsCont in NFeProc.NFe.infNFe.infAdic.obsCont)
                        {
                            if (obsCont.xCampo.ToLower().Trim() == "objetivo")
                                AUX = obsCont.xTexto;
                        }
                    }
                }

                // The column name contains a slash; it works with the string indexer, but it must
                // match the schema name exactly.
                row["Ide_ObjDaN/F"] = AUX; // Objetivo de N/F ou PASSIVEL DE ICMS

                // Id carries the "NFe" prefix before the 44-digit access key; removing it leaves
                // only the digits.
                AUX = NFeProc.NFe.infNFe.Id.Replace("NFe", ""); // Chave de acesso da nota fiscal
                // Ten spaces go in at 4, 9, ..., 49. A 44-digit key therefore comes out as eleven
                // blocks of four digits, e.g. "1234 5678 ... 4344".
                for (int i = 4; i < 50; i += 5)
                    AUX = AUX.Insert(i, " "); 
                row["Ide_ChaveAcesso"] = AUX;

                #endregion

                #region Tag: total

                // Each total goes from its XML string through StringToDouble and back to text with
                // the "###,##0.00" pattern. string.Format uses the current culture, so 1234.5
                // prints as "1.234,50" under pt-BR and as "1,234.50" under an English culture.
                row["Tot_VbcIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC)); // Valor total da base de dados do ICMS
                row["Tot_VIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS)); // Valor total do ICMS Normal            
                row["Tot_VbcIcmsSt"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST)); // Valor total da base de Dados do ICMS Substituiçãp
                row["Tot_VIcmsSt"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST)); // Valor total do ICMS Substituição

                row["Tot_VProd"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd)); // Valor total dos Produtos
                row["Tot_VFrete"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete)); // Valor Total do Frete
                row["Tot_VSeg"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg)); // Valor Total do Seguro
                row["Tot_VDesc"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc)); // Valor total do desconto
                row["Tot_VOutro"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro)); // Valor total de outras despesas acessorias
                row["Tot_VIpi"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI)); // Valor total do IPI
                row["Tot_VTotal"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF)); // Valor total da N/F

                #endregion

                // The logo bytes are stored as given; the report decides how to draw them.
                row["Logotipo"] = logotipo; // Logotipo da empresa emitente da N/F

                #region Tag: infAdic

                // infCpl starts with the taxpayer's additional text, or "" when infAdic is absent.
                // The delivery, pickup and fiscal texts are then appended to it in that order.
                string infCpl = NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl : "";

                #region Tag: entrega

                // The delivery address is appended right after the existing text with no
                // separator. Its parts are joined with ", " and " - ", so blank parts still leave
                // their separators.
                infCpl += NFeProc.NFe.infNFe.entrega != null ? "LOCAL ENTREGA: " + NFeProc.NFe.infNFe.entrega.xLgr + ", " + NFeProc.NFe.infNFe.entrega.nro + ", " + NFeProc.NFe.infNFe.entrega.xCpl + "- " + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.SiglaMaiusculo) : "";

                #endregion

                #region Tag: retirada

                // Same layout as the delivery block, with the "LOCAL RETIRADA: " label. It is
                // appended only when a pickup place exists.
                infCpl += NFeProc.NFe.infNFe.retirada != null ? "LOCAL RETIRADA: " + NFeProc.NFe.infNFe.retirada.xLgr + ", " + NFeProc.NFe.infNFe.retirada.nro + ", " + NFeProc.NFe.infNFe.retirada.xCpl + "- " + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.SiglaMaiusculo) : "";

                #endregion

                // The fiscal text starts on its own line and is added only when both infAdic and
                // infAdFisco are non-null.
                infCpl += NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infAdFisco  != null ? "\nInformações Complementares de Interesse do Fisco: " + NFeProc.NFe.infNFe.infAdic.infAdFisco : "" : ""; // Informações Complementares de Interesse do Fisco

                // Replace makes a single pass, so a run of three newlines becomes two rather than
                // one. The combined text ends up in Ide_InfComp.
                row["Ide_InfComp"] = infCpl.Replace("\n\n", "\n"); // Informação Complementar de Interesse do Contribuinte

                #endregion

                // Adding the row only now means the table never holds a half-filled header row.
                objDanfe.Tables["dtImprime"].Rows.Add(row);

                #endregion

                #region Tag: dest

                // The recipient table gets exactly one row, built the same way as the header row:
                // detached, filled, then added.
                row = objDanfe.Tables["dtDestinatario"].NewRow();

                // Set to 1 here, as in the invoice, ISSQN, transport and product rows below.
                row["Ide_CopiaN"] = 1; // Espaço por Conta da Imagem da Via do Destinatário

                AUX = NFeProc.NFe.infNFe.dest.Item;
                row["Dest_Cnpj_Cpf"] = AUX.Trim().Length >= 14 ? Conversao.StringToCNPJ(AUX) : Conversao.StringToCPF(AUX); // CNPJ/CPF Destinatário
                row["Dest_XNome"] = NFeProc.NFe.infNFe.dest.xNome; // Nome Destinatário
                // Builds one address line from street, ", number" and " - complement", skipping
                // any part that is null or blank; e.g. street "Rua A", number "10", no complement
                // gives "Rua A, 10". A null street becomes "".
                AUX = (NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "") + (NFeProc.NFe.infNFe.dest.enderDest.nro != null ? NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "" : "") + (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "" : "");
                row["Dest_XLgr"] = AUX; // Logradouro Destinatário
                row["Dest_XBairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro; // Bairro Destinatário
                row["Dest_XMun"] = NFeProc.NFe.infNFe.dest.enderDest.xMun; // Municipio Destinatário
                row["Dest_Uf"] = Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.SiglaMaiusculo); // Sigla do UF no Formato Maiusculo Destinatário                       
                // Unlike the emitter block, CEP and phone go to Conversao without a null or blank
                // check, so the output for empty values depends entirely on those helpers.
                row["Dest_Cep"] = Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP); // CEP Destinatário
                row["Dest_Fone"] = Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone); // Telefone Destinatário
                row["Dest_Ie"] = NFeProc.NFe.infNFe.dest.IE; // Inscrição Estadual

                objDanfe.Tables["dtDestinatario"].Rows.Add(row);

                #endregion

                #region Tag: cobr e pag

                #region Tag: cobr

                #region Tag: fat

                // dtFatura always gets one row, even when the NFe has no billing data, so the
                // report has one record for its billing area either way.
                row = objDanfe.Tables["dtFatura"].NewRow();

                row["Cob_CopiaN"] = 1;

                #region Tag: pag

                // indPag picks a fixed label for the payment box. A value not covered by these
                // three cases leaves Pag_BoxPagamento unset.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0: // À Vista
                        row["Pag_BoxPagamento"] = "O - A Vista";
                        break;
                    case TNFeInfNFeIdeIndPag.Item1: // À Prazo
                        row["Pag_BoxPagamento"] = "1 - A Prazo";
                        break;
                    case TNFeInfNFeIdeIndPag.Item2: // Outros
                        row["Pag_BoxPagamento"] = "2 - Outros";
                        break;
                }

                #endregion

                // The billing columns are filled only when both cobr and fat exist; otherwise the
                // row is still added with just Cob_CopiaN and the payment box.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        row["Cob_NFat"] = NFeProc.NFe.infNFe.cobr.fat.nFat; // Número da Fatura Comercial
                        row["Cob_VOrig"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig)); // Valor Original da Fatura
                        row["Cob_VDesc"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc)); // Valor do Desconto
                        row["Cob_VLiq"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq)); // Valor Liquido da N/F
                    }
                }

                objDanfe.Tables["dtFatura"].Rows.Add(row);

                #endregion

                #region Tag: dup

                // dtDuplicata also always gets exactly one row. All instalments are packed into
                // newline-separated text columns instead of one row each.
                row = objDanfe.Tables["dtDuplicata"].NewRow();

                // The "1" columns hold odd-numbered instalments and the "2" columns even-numbered
                // ones, giving two side-by-side lists. count numbers the instalments from 1.
                string fat1 = "", fat2 = "", nDup1 = "", nDup2 = "", dtVenc1 = "", dtVenc2 = "", vDup1 = "", vDup2 = "";
                int count = 1;
                row["Cob_CopiaN"] = 1;

                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // tpImp chooses the layout: Item0 gives the two-column split, Item1 gives
                        // one line per instalment in Dup_NFatura. Any other value sets no
                        // instalment columns.
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case TNFeInfNFeIdeTpImp.Item0:

                                foreach (TNFeInfNFeCobrDup dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    // Only the first 20 instalments are printed. count stops
                                    // rising once it passes 20, so the rest are skipped, yet the
                                    // "n/total" label still uses the full array length, e.g.
                                    // "20/25".
                                    if (count <= 20)
                                    {
                                        // Parity is checked before count++ runs inside the
                                        // concatenation. With three instalments the left list gets
                                        // "1/3" and "3/3" and the right list gets "2/3".
                                        if (count % 2 != 0)
                                        {
                                            fat1 += count++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            nDup1 = nDup1 + dup.nDup + "\n";
                                            // A newline is appended even when there is no due
                                            // date, so the four parallel columns stay line-aligned
                                            // with the instalment numbers.
                                            dtVenc1 = dtVenc1 + (dup.dVencSpecified ? Conversao.DateTimeToString(dup.dVenc) : "") + "\n";
                                            vDup1 = vDup1 + string.Format("{0:###,##0.00}", Conversao.StringToDouble(dup.vDup)) + "\n";
                                        }
                                        else
                                        {
                                            fat2 += count++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            nDup2 = nDup2 + dup.nDup + "\n";
                                            dtVenc2 = dtVenc2 + (dup.dVencSpecified ? Conversao.DateTimeToString(dup.dVenc) : "") + "\n";
                                            vDup2 = vDup2 + string.Format("{0:###,##0.00}", Conversao.StringToDouble(dup.vDup)) + "\n";
                                        }
                                    }

                                }

                                // The eight strings are assigned only after the loop, because each
                                // one is built by appending across all instalments.
                                row["Dup_NFatura"] = fat1;
                                row["Dup_NDuplicata"] = nDup1;
                                row["Dup_DtVenc"] = dtVenc1;
                                row["Dup_VDup"] = vDup1;
                                row["Dup_NFatura2"] = fat2;
                                row["Dup_NDuplicata2"] = nDup2;
                                row["Dup_DtVenc2"] = dtVenc2;
                                row["Dup_VDup2"] = vDup2;

                                break;
                            case TNFeInfNFeIdeTpImp.Item1:

                                foreach (TNFeInfNFeCobrDup dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (count <= 20)
                                    {
                                        // The newline goes in only between entries, so the text
                                        // has no leading or trailing blank line.
                                        if (fat1.Trim() != "")
                                            fat1 += "\n";

                                        // Each entry reads like "1/2 - 001 - VENC.: <date> -
                                        // 150,00". Without a due date the middle part is empty,
                                        // but its surrounding " - " separators remain.
                                        fat1 += count++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " - " + dup.nDup + " - " + (dup.dVencSpecified ? "VENC.: " + Conversao.DateTimeToString(dup.dVenc) : "") + " - " + string.Format("{0:###,##0.00}", Conversao.StringToDouble(dup.vDup));
                                    }
                                }

                                row["Dup_NFatura"] = fat1;

                                break;
                        }
                    }
                }

                objDanfe.Tables["dtDuplicata"].Rows.Add(row);

                #endregion

                #endregion

                #endregion

                #region Tag: issqnTot

                // dtISSQN always gets one row. The municipal registration and the service-tax
                // values are filled only when ISSQNtot is present, so for a goods-only NFe the row
                // carries only Ide_CopiaN.
                row = objDanfe.Tables["dtISSQN"].NewRow();
                row["Ide_CopiaN"] = 1;

                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    row["Emit_ImEmitente"] = NFeProc.NFe.infNFe.emit.IM; // Inscrição Municipal do Emitente
                    row["ISSQN_VServicos"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ)); // Valor Total dos Serviços
                    row["ISSQN_VBcIssqn"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC)); // Base de Cálculo do ISSQN
                    row["ISSQN_VIssqn"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS)); // Valor do ISSQN                    
                }

                objDanfe.Tables["dtISSQN"].Rows.Add(row);


                #endregion

                #region Tag: transp

                row = objDanfe.Tables["dtTransporte"].NewRow();
                row["Ide_CopiaN"] = 1;

                // Without a transp block, the transport row is added with only Ide_CopiaN set.
                if (NFeProc.NFe.infNFe.transp != null)
                {
                    string modF = "";

                    // Only the two listed freight modes get a label; any other value leaves modF
                    // as "", and the box prints empty.
                    switch (NFeProc.NFe.infNFe.transp.modFrete)
                    {
                        case TNFeInfNFeTranspModFrete.Item0: // Emitente
                            modF = "0 - Por conta do emitente";
                            break;
                        case TNFeInfNFeTranspModFrete.Item1: // Destinatário
                            modF = "1 - Por conta do destinatário";
                            break;
                    }

                    row["Transp_BoxFrete"] = modF; // Modalidade do Frete

                    if (NFeProc.NFe.infNFe.transp.transporta != null)
                    {
                        row["Transp_XnomeTransp"] = NFeProc.NFe.infNFe.transp.transporta.xNome; // Nome da Transportadora

                        // The CNPJ/CPF is formatted only when the carrier has one, using the same
                        // 14-character split as the emitter and recipient.
                        if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                        {
                            AUX = NFeProc.NFe.infNFe.transp.transporta.Item;
                            row["Transp_CnpjCpf"] = AUX.Trim().Length >= 14 ? Conversao.StringToCNPJ(AUX) : Conversao.StringToCPF(AUX); // CNPJ/CPF do Transportador
                        }
                        row["Transp_XEnder"] = NFeProc.NFe.infNFe.transp.transporta.xEnder; // Endereço do Transportador
                        row["Transp_XMunicipio"] = NFeProc.NFe.infNFe.transp.transporta.xMun; // Municipio do Transportador
                        // The UFSpecified flag guards the optional carrier state; without it, the
                        // enum's default value would print as a real state.
                        if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                            row["Transp_Uf"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.SiglaMaiusculo); // Sigla do uf no formato Maiusculo do Transportador
                        row["Transp_Ie"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                    }

                    if (NFeProc.NFe.infNFe.transp.veicTransp != null)
                    {
                        // Plate, RNTC and vehicle UF are copied only when veicTransp is present.
                        // The vehicle UF has no Specified check, unlike the carrier's.
                        row["Transp_Placa"] = NFeProc.NFe.infNFe.transp.veicTransp.placa; // Placa do Veículo do Transportador
                        row["Transp_RNTC"] = NFeProc.NFe.infNFe.transp.veicTransp.RNTC; // RNTC do Transportador
                        row["Transp_UfVeiculo"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.veicTransp.UF, Conversao.dropDownListTipoDado.SiglaMaiusculo); // Sigla do UF
                    }

                    if (NFeProc.NFe.infNFe.transp.vol != null)
                    {
                        // Only the first volume is printed. A non-null but empty array throws
                        // IndexOutOfRangeException here, and the catch turns it into EvbeRen.
                        row["Bvol_Qvol"] = NFeProc.NFe.infNFe.transp.vol[0].qVol; // Quantidade de Volumes
                        row["Bvol_Esp"] = NFeProc.NFe.infNFe.transp.vol[0].esp; // Especie de Volume
                        row["Bvol_Marca"] = NFeProc.NFe.infNFe.transp.vol[0].marca; // Marca do Volume de Tranporte
                        row["Bvol_Num"] = NFeProc.NFe.infNFe.transp.vol[0].nVol; // Numero do Volume
                        // Weights use three decimal places, while money values elsewhere use two.
                        row["Bvol_PesoB"] = string.Format("{0:###,##0.000}", Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoB)); // Peso Bruto do Volume
                        row["Bvol_PesoL"] = string.Format("{0:###,##0.000}", Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoL)); // Peso Liquido do Volume
                    }
                }

                objDanfe.Tables["dtTransporte"].Rows.Add(row);

                #endregion

                #region Tag: det

                // Each det item becomes its own dtProdutos row. A null det array makes the foreach
                // throw, which ends in the catch.
                foreach (TNFeInfNFeDet det in NFeProc.NFe.infNFe.det)
                {
                    row = objDanfe.Tables["dtProdutos"].NewRow();

                    row["Ide_CopiaN"] = 1;
                    row["Prod_Codigo"] = det.prod.cProd; // Codigo do Produto

                    // AUX starts as the product description and collects ST values, tributary unit
                    // data, additional info, lot data or vehicle data before it is written to
                    // Prod_Desc at the end of the loop body.
                    AUX = det.prod.xProd;
                    row["Prod_NCM"] = det.prod.NCM; // NCM do Produto
                    row["Prod_CFOP"] = det.prod.CFOP; // CFOP do Produto
                    row["Prod_UCom"] = det.prod.uCom; // Unidade Comercial do Produto
                    // Quantity and unit price use four decimal places; the line total below uses
                    // two.
                    row["Prod_QCom"] = string.Format("{0:###,##0.0000}", Conversao.StringToDouble(det.prod.qCom)); // Quantidade comercial do Produto
                    row["Prod_VUnCom"] = string.Format("{0:###,##0.0000}", Conversao.StringToDouble(det.prod.vUnCom)); // Valor Unitario Comercial do Produto
                    row["Prod_VTotal"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(det.prod.vProd)); // Valor Total do Produto
                    // The discount is stored as the raw XML string, without the StringToDouble and
                    // format step used by its neighbours.
                    row["Prod_VDesconto"] = det.prod.vDesc; // Valor do Desconto do Produto

                    #region Tag: Imposto

                    // These two stay "" unless an ICMS group that carries ST (10, 30, 60, 70 or
                    // 90) fills them. The extra-info block below reads them for this item only,
                    // which is why they are declared inside the loop.
                    string BC_ICMS_ST = "", ICMS_ST = "";

                    #region Tag: ICMS

                    string orig = "", CST = "";

                    #region Tag: DadosICMS

                    // Exactly one group type is matched with an exact GetType comparison, then
                    // Item is cast to it. Imp_CstIcms is the origin code followed by the CST code.
                    // Groups 00, 20 and 51 fill base, rate and value; 10, 70 and 90 also fill the
                    // ST base and value; 30 and 60 fill only ST; 40 fills only the CST. Any other
                    // group type leaves every ICMS column unset.
                    if (det.imposto.ICMS != null)
                    {
                        if (det.imposto.ICMS.Item != null)
                        {
                            if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                            {
                                orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.Codigo);
                                CST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.Codigo);
                                row["Imp_CstIcms"] = orig + CST;
                                row["Imp_VbcIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).vBC));
                                row["Imp_PIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).pICMS));
                                row["Imp_VIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)det.imposto.ICMS.Item).vICMS));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                            {
                                orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.Codigo);
                                CST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.Codigo);
                                row["Imp_CstIcms"] = orig + CST;
                                row["Imp_VbcIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vBC));
                                row["Imp_PIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).pICMS));
                                row["Imp_VIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vICMS));
                                // The chained assignment writes the same formatted string to the
                                // row and to the local, so the later "0,00" comparison sees
                                // exactly what was printed.
                                row["Imp_VIcmsSt"] = ICMS_ST = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vICMSST));
                                row["Imp_VbcIcmsSt"] = BC_ICMS_ST = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)det.imposto.ICMS.Item).vBCST));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                            {
                                orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.Codigo);
                                CST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.Codigo);
                                row["Imp_CstIcms"] = orig + CST;
                                row["Imp_VbcIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).vBC));
                                row["Imp_PIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).pICMS));
                                row["Imp_VIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)det.imposto.ICMS.Item).vICMS));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                            {
                                orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.Codigo);
                                CST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.Codigo);
                                row["Imp_CstIcms"] = orig + CST;
                                row["Imp_VIcmsSt"] = ICMS_ST = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).vICMSST));
                                row["Imp_VbcIcmsSt"] = BC_ICMS_ST = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)det.imposto.ICMS.Item).vBCST));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                            {
                                orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.Codigo);
                                CST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.Codigo);
                                row["Imp_CstIcms"] = orig + CST;
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                            {
                                orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.Codigo);
                                CST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.Codigo);
                                row["Imp_CstIcms"] = orig + CST;
                                row["Imp_VbcIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).vBC));
                                row["Imp_PIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).pICMS));
                                row["Imp_VIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)det.imposto.ICMS.Item).vICMS));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                            {
                                orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.Codigo);
                                CST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.Codigo);
                                row["Imp_CstIcms"] = orig + CST;
                                row["Imp_VIcmsSt"] = ICMS_ST = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).vICMSST));
                                row["Imp_VbcIcmsSt"] = BC_ICMS_ST = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)det.imposto.ICMS.Item).vBCST));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                            {
                                orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.Codigo);
                                CST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.Codigo);
                                row["Imp_CstIcms"] = orig + CST;
                                row["Imp_VbcIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vBC));
                                row["Imp_PIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).pICMS));
                                row["Imp_VIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vICMS));
                                row["Imp_VIcmsSt"] = ICMS_ST = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vICMSST));
                                row["Imp_VbcIcmsSt"] = BC_ICMS_ST = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)det.imposto.ICMS.Item).vBCST));
                            }
                            else if (det.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                            {
                                orig = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.Codigo);
                                CST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.Codigo);
                                row["Imp_CstIcms"] = orig + CST;
                                row["Imp_VbcIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vBC));
                                row["Imp_PIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).pICMS));
                                row["Imp_VIcms"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vICMS));
                                row["Imp_VIcmsSt"] = ICMS_ST = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vICMSST));
                                row["Imp_VbcIcmsSt"] = BC_ICMS_ST = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)det.imposto.ICMS.Item).vBCST));
                            }
                        }
                    }

                    #endregion

                    #endregion

                    #region Tag: ipi

                    // IPI columns are filled only for the IPITrib group. Any other IPI item type
                    // leaves them unset.
                    if (det.imposto.IPI != null)
                    {
                        if (det.imposto.IPI.Item != null)
                        {
                            if (det.imposto.IPI.Item.GetType() == typeof(TNFeInfNFeDetImpostoIPIIPITrib))
                            {
                                row["Imp_VIpi"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).vIPI));

                                // ItemsElementName runs parallel to Items and names the choice
                                // each entry holds. When the first name is vBC, Items[1] is
                                // printed as the IPI rate; other combinations leave
                                // Imp_Aliquota_Ipi unset.
                                if (((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).ItemsElementName != null)
                                {
                                    if (((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).ItemsElementName[0] == ItemsChoiceType.vBC)
                                    {
                                        row["Imp_Aliquota_Ipi"] = string.Format("{0:###,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)det.imposto.IPI.Item).Items[1]));
                                    }
                                }
                            }
                        }
                    }

                    #endregion

                    #endregion

                    #region Informações Adicionais do Produto

                    // The ST note is appended only when both values were set and neither is
                    // "0,00", e.g. base "100,00" and value "18,00" add " VBCST: 100,00; VST:
                    // 18,00". The "0,00" test matches only under a culture with a comma decimal
                    // separator.
                    if (BC_ICMS_ST != "")
                    {
                        if (ICMS_ST != "")
                        {
                            if (BC_ICMS_ST != "0,00")
                            {
                                if (ICMS_ST != "0,00")
                                {
                                    AUX = AUX + " VBCST: " + BC_ICMS_ST + "; VST: " + ICMS_ST;
                                }
                            }
                        }
                    }

                    // The comparison is between the raw XML strings, so "10.00" and "10.0" count
                    // as different and add the tributary price and unit, even though the amounts
                    // are equal.
                    if (det.prod.vUnCom != det.prod.vUnTrib)
                        AUX = AUX + "; VALOR UNIT TRIB: " + string.Format("{0:###,##0.0000}", Conversao.StringToDouble(det.prod.vUnTrib)) + " UNIDADE TRIBUTAVEL: " + det.prod.uTrib;

                    // Null or blank product info is skipped. When present, it starts on a new
                    // line, with its double newlines reduced in a single pass.
                    if (det.infAdProd != null)
                        if (det.infAdProd.Trim() != "")
                            AUX = AUX + "\nINFORMAÇÕES ADICIONAIS DO PRODUTO: " + det.infAdProd.Replace("\n\n", "\n");

                    #endregion

                    #region Tag: prod.med

                    // The first element's type decides the branch. The foreach then casts every
                    // element to the medicine type, so the whole array is handled as medicine
                    // lots, and an empty non-null Items array throws on Items[0].
                    if (det.prod.Items != null)
                    {
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            string aux_vPMC = "", aux_nLote = "";

                            foreach (TNFeInfNFeDetProdMed med in det.prod.Items)
                            {
                                // Prod_vPMC and Prod_nLote get one newline-terminated value per
                                // lot, in the same order as the lot lines appended to the
                                // description.
                                aux_vPMC = aux_vPMC + string.Format("{0:###,##0.00}", Conversao.StringToDouble(med.vPMC)) + "\n";
                                aux_nLote = aux_nLote + med.nLote + "\n";

                                AUX += "\n" +
                                    "Número de Lote: " + med.nLote +
                                    " - Qtde Lote: " + string.Format("{0:###,##0.000}", Conversao.StringToDouble(med.qLote)) +
                                    " - Fabricação: " + Conversao.DateTimeToString(med.dFab) +
                                    " - Validade: " + Conversao.DateTimeToString(med.dVal) +
                                    " - Preço Máx: " + string.Format("{0:###,##0.00}", Conversao.StringToDouble(med.vPMC));
                            }

                            row["Prod_vPMC"] = aux_vPMC;
                            row["Prod_nLote"] = aux_nLote;
                        }
                    }

                    #endregion

                    #region Tag: prod.veicProd

                    if (det.prod.Items != null)
                    {
                        // Only Items[0] is read for vehicle data; any further elements are
                        // ignored.
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            TNFeInfNFeDetProdVeicProd veiculo = (TNFeInfNFeDetProdVeicProd)det.prod.Items[0];

                            string condVeic = "", tpOp = "";

                            // Condition and operation codes not covered by these cases leave
                            // condVeic and tpOp as "", and their labels print with nothing after
                            // them.
                            switch (veiculo.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item1: // Acabado
                                    condVeic = "Veículo Acabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item2: // Inacabado
                                    condVeic = "Veículo Inacabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item3: // Semi-Acabado
                                    condVeic = "Veículo Semi-Acabado";
                                    break;
                            }

                            switch (veiculo.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0: // Venda Concessionária
                                    tpOp = "Venda Concessionária";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1: // Faturamento Direto
                                    tpOp = "Faturamento Direto";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2: // Venda Direta
                                    tpOp = "Venda Direta";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3: // Outros
                                    tpOp = "3 - Outros";
                                    break;
                            }

                            // The vehicle details are appended to the same description text, so
                            // the report shows them inside the product description cell rather
                            // than in separate columns.
                            AUX = AUX +
                                " - Tipo da Oper: " + veiculo.tpVeic +
                                " - Cod.Modelo: " + veiculo.cMod +
                                "\nNúmero de Serie VIN: " + veiculo.anoFab +
                                " - Ano-Modelo: " + veiculo.anoMod +
                                " - Chassi: " + veiculo.chassi +
                                " -Num Motor: " + veiculo.nMotor +
                                " - Num Serie: " + veiculo.nSerie +
                                " - CMKG: " + veiculo.CMKG +
                                " - Potência: " + veiculo.pot +
                                " - Cilindradas: " + veiculo.CM3 +
                                " - Peso Liquido: " + veiculo.pesoL +
                                " - Peso Bruto: " + veiculo.pesoB +
                                " - Tipo Combustível: " + veiculo.tpComb +
                                " - Distância entre Eixos: " + veiculo.dist +
                                " - Cod.Cor: " + veiculo.cCor +
                                " - Desc.Cor: " + veiculo.xCor +
                                " - Cond do Veiculo: " + condVeic +
                                " - VIN: " + veiculo.VIN +
                                " - Tipo Veículo: " + veiculo.tpVeic +
                                " - Espécie Veículo: " + veiculo.espVeic +
                                " - Tipo Operação: " + tpOp +
                                " - RENAVAM: " + veiculo.RENAVAM;
                        }
                    }

                    #endregion

                    // Prod_Desc gets the final AUX, which is the description plus whichever extras
                    // applied to this item.
                    row["Prod_Desc"] = AUX;

                    objDanfe.Tables["dtProdutos"].Rows.Add(row);
                }

                #endregion

                // The new dataset has exactly one row added to each of the six single-row tables
                // and one dtProdutos row per det item.
                return objDanfe;
            }
            catch (Exception ex)
            {
                // Any failure while filling the set reaches the caller as EvbeRen. It carries
                // the original message, plus the inner exception's message when there is one.
                EvbeRen exSW = new EvbeRen(ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
                // These properties go to support staff and the user: the function's name, a
                // description of the failure, and the steps to report it.
                exSW.InformacaoSuporte = "Função Utilizada: VallaTro.geraDanfeDataSet";
                exSW.OqueAconteceu = "Não foi possível preencher o DataTable do Dataset dsVallaTro.";

                exSW.AcaoUsuario =
                    "Favor Gerar um arquivo de Backup da NFe e entrar em contato com o setor de T.I." +
                    "o arquivo pode ser enviado por e-mail para atendimento@fornecedor.example. Caso o arquivo seja"
                    + "gerado pela janela de erro é necessário informar o endereço do arquivo e o nome do CD ou "
                    + "DVD onde foi salvo o Backup.";

                // The new exception replaces the original one. Only its message, and the inner
                // exception's message, travel on as text; the original exception object itself is
                // not attached.
                throw exSW;
            }
        }

        #endregion
    }

    #endregion

}
