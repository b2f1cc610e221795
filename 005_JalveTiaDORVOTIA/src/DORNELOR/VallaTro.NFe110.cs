/*
 * Turns one processed invoice object (TNfeProc) into a filled dsDanfe DataSet that serves as the
 * data source for the printed document. The method fills one row each for the header, recipient,
 * billing, installment, ISSQN and transport tables, and one row per invoice item in the product
 * table. Every row sets cTipoRelatorio to 1. Amounts pass through Conversao.StringToDouble and are
 * then formatted as culture-dependent text. Documents, postal codes and phones go through the
 * Conversao formatters. Optional XML parts are tested for null or for their *Specified flag before
 * use. Fields that are left untouched stay DBNull in the row.
 */
using EnotaNFe.Modelos.MSEFAZ.PL_005a;
using System;
using QuaneVia;
using Modelos;

namespace JalveTia.DORVOTIA.DORNELOR
{
    public partial class VallaTro
    {
        /// <summary>        
        /// Description: Gera um DataSet a partir de uma classe TNfeProc. O DataSet gerado servira de fonte para criação do Danfe
        /// Version: 04.00.00
        ///
        /// </summary>
        /// 
        /// <param name="NFeProc">Obrigatorio: Classe NFe com dados da Nota</param>        
        /// <param name="logotipo">Obrigatorio: Imagem do logotipo da empresa emissora da Nota</param>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, byte[] logotipo, TClienteWebR cliente)
        {

            // Any failure below, including a null required field, becomes one EvbeRen with
            // support text, so a partly filled DataSet is never returned.
            try
            {
                // Tables are looked up by name on every access. DataSet.Tables[name] returns null
                // for an unknown name, so a misspelled table name makes NewRow fail and ends in
                // the catch below.
                dsDanfe dsDanfe = new dsDanfe();
                // The header row gathers emitter data, invoice identity, the access key, totals,
                // the logo and the additional information. It is added to its table only after
                // every field has been set.
                System.Data.DataRow RowCabec = dsDanfe.Tables["dtbCabec"].NewRow();

                // nDoc is reused later for the invoice number and for the recipient and carrier
                // documents. Under 14 characters after trimming, the value is formatted as a CPF,
                // otherwise as a CNPJ. For example, 11 digits gives a CPF and 14 digits gives a
                // CNPJ.
                string nDoc = NFeProc.NFe.infNFe.emit.Item;
                RowCabec["cnpj"] = (nDoc.Trim().Length < 14 ? QuaneVia.Conversao.StringToCPF(nDoc) : QuaneVia.Conversao.StringToCNPJ(nDoc));
                RowCabec["ie"] = NFeProc.NFe.infNFe.emit.IE;
                RowCabec["ie_st"] = NFeProc.NFe.infNFe.emit.IEST;
                RowCabec["xnome"] = NFeProc.NFe.infNFe.emit.xNome;
                RowCabec["xlgr"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // The comma is built into the value so the number can follow the street directly.
                // A blank number yields "" and leaves no dangling comma. Unlike CEP and fone
                // below, nro is trimmed without a null test, so a null number ends in the catch.
                RowCabec["nro"] = (NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "");
                RowCabec["xcpl"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                RowCabec["xbairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                RowCabec["xmun"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                RowCabec["uf"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, QuaneVia.Conversao.dropDownListTipoDado.TipoTexto);
                // A null or blank CEP becomes an empty string. Only a non-blank value reaches
                // StringToCEP.
                RowCabec["CEP"] = (NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? (NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "") : "");
                // The "Fone: " label is added only when a phone is present, so an absent phone
                // leaves the field fully empty.
                RowCabec["xTelefone"] = (NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? (NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Fone: " + QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "") : "");
                // The URL depends on the client's application list. With a client whose
                // ListaAplicacoes has an entry for one of the keys tested here, WS_NFE_SW is used.
                // A null client, or one with none of those entries, gets WS_NFE_PUBLICO.
                RowCabec["url"] = (cliente != null ? (cliente.ListaAplicacoes[EnotaNFe.TAplicacao.NT2011_595.GetStringValue()] != null || cliente.ListaAplicacoes[EnotaNFe.TAplicacao.R7_8.GetStringValue()] != null || cliente.ListaAplicacoes[EnotaNFe.TAplicacao.NT2011_595.GetStringValue()] != null ? Env.WS_NFE_SW : Env.WS_NFE_PUBLICO) : Env.WS_NFE_PUBLICO);
                // The same constant 1 is written to cTipoRelatorio on every row this method adds.
                RowCabec["cTipoRelatorio"] = 1;

                // Padding to nine characters makes the three Substring calls below always in
                // range. Example: "1234" becomes "000001234", which is shown as "000.001.234".
                nDoc = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                RowCabec["nNF"] = (nDoc.Substring(0, 3) + "." + nDoc.Substring(3, 3) + "." + nDoc.Substring(6, 3));
                // The series is left-padded to three characters, so "1" is shown as "001".
                RowCabec["serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                // These enums are converted with TipoNumero, unlike the UF fields in this method,
                // which use TipoTexto.
                RowCabec["TpAmb"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                RowCabec["tpEmis"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                RowCabec["tpNF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                // Without a protocol the field is empty. Otherwise it holds the protocol number
                // and the receipt timestamp joined by " - ".
                RowCabec["infProt"] = (NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " - " + NFeProc.protNFe.infProt.dhRecbto);

                // The loop inserts a space at positions 4, 9, … 39, eight times in all. Each
                // earlier insertion shifts the text by one, so the first 32 characters end up in
                // groups of four. The key must be at least 32 characters long, or Insert throws
                // and the catch takes over.
                string chaveAcesso = GerarDadosImpressao(NFeProc.NFe);
                for (int i = 4; i < 42; i = i + 5)
                    chaveAcesso = chaveAcesso.Insert(i, " ");
                RowCabec["chnfe"] = chaveAcesso;


                RowCabec["natOp"] = NFeProc.NFe.infNFe.ide.natOp;
                // The exit/entry date is printed only when its Specified flag is set. Otherwise
                // the field is an empty string.
                RowCabec["dataEmiss"] = QuaneVia.Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dEmi);
                RowCabec["dataEntSaida"] = NFeProc.NFe.infNFe.ide.dSaiEntSpecified ? QuaneVia.Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dSaiEnt) : "";

                // Stays empty unless an observation with the matching field name is found below.
                string protocolNfe = "";

                // The field name is compared after lowercasing and trimming. When several
                // observations match, the last one wins because each match overwrites protocolNfe.
                if (NFeProc.NFe.infNFe.infAdic != null)
                    if (NFeProc.NFe.infNFe.infAdic.obsCont != null)
                        foreach (TNFeInfNFeInfAdicObsCont obsCont in NFeProc.NFe.infNFe.infAdic.obsCont)
                            if (obsCont.xCampo.ToLower().Trim() == "observacaoprotocolo")
                                protocolNfe = obsCont.xTexto;

                RowCabec["obsProtocolo"] = protocolNfe;

                // Every "NFe" occurrence is removed, then spaces go in at 4, 9, … 49, ten
                // insertions in all. A 44-digit key comes out as eleven groups of four. Keys
                // shorter than 40 characters make Insert throw.
                string id = NFeProc.NFe.infNFe.Id.Replace("NFe", "");

                for (int i = 4; i < 50; i = i + 5)
                    id = id.Insert(i, " ");

                RowCabec["chavePNFE"] = id;
                // Each total is parsed to double and formatted with "n", which uses the current
                // culture's separators and two decimals. For example, 1234.5 prints as "1.234,50"
                // under a comma-decimal culture.
                RowCabec["vBC"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                RowCabec["vICMS"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                RowCabec["vBCST"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                RowCabec["vST"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                RowCabec["vProd"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                RowCabec["vFrete"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                RowCabec["vSeguro"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                RowCabec["vDesconto"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                RowCabec["vOutro"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                RowCabec["vIPI"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                RowCabec["vTotalNota"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));

                // The logo bytes are stored in the row as given, for the report's image field.
                RowCabec["imgLogoEmitente"] = logotipo;

                // The additional-information text starts from infCpl. Delivery and pickup
                // addresses are appended to it without a line break, with their parts separated by
                // " - ".
                string xInf = NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl : "";

                xInf = xInf
                    + (NFeProc.NFe.infNFe.entrega == null ? "" : "END.ENTREGA: " + NFeProc.NFe.infNFe.entrega.xLgr + " - " + NFeProc.NFe.infNFe.entrega.nro + " - " + NFeProc.NFe.infNFe.entrega.xCpl + " - " + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, QuaneVia.Conversao.dropDownListTipoDado.TipoTexto))
                    + (NFeProc.NFe.infNFe.retirada == null ? "" : "END.RETIRADA: " + NFeProc.NFe.infNFe.retirada.xLgr + " - " + NFeProc.NFe.infNFe.retirada.nro + " - " + NFeProc.NFe.infNFe.retirada.xCpl + " - " + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, QuaneVia.Conversao.dropDownListTipoDado.TipoTexto));

                // Fiscal data is appended under its own heading only when both infAdic and
                // infAdFisco exist.
                xInf += (NFeProc.NFe.infNFe.infAdic != null ? (NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "\r\n DADOS ADICIONAIS DO FISCO:\r\n" + NFeProc.NFe.infNFe.infAdic.infAdFisco : "") : "");
                // Each carriage return becomes "<br/>" and line feeds are kept, so "\r\n" is
                // stored as "<br/>\n".
                RowCabec["infAdic"] = xInf.Replace("\r", "<br/>");
                dsDanfe.Tables["dtbCabec"].Rows.Add(RowCabec);

                // DESTINATARIO //
                System.Data.DataRow RowDest = dsDanfe.Tables["dtbDest"].NewRow();
                // The recipient row uses the same 14-character CNPJ/CPF rule as the emitter.
                RowDest["cTipoRelatorio"] = 1;
                nDoc = NFeProc.NFe.infNFe.dest.Item;
                RowDest["cnpj"] = (nDoc.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(nDoc) : QuaneVia.Conversao.StringToCPF(nDoc));
                RowDest["xnome"] = NFeProc.NFe.infNFe.dest.xNome;
                // The address is built from the street, then ", nro", then " - xCpl", skipping
                // null or blank parts. Example: "Rua A", "10" and an empty complement give "Rua A,
                // 10".
                string endereco = (NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "");
                endereco = endereco + (NFeProc.NFe.infNFe.dest.enderDest.nro != null ? (NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "") : "");
                endereco = endereco + (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? (NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "") : "");
                RowDest["xlgr"] = endereco;
                RowDest["xbairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                RowDest["xmun"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                RowDest["uf"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, QuaneVia.Conversao.dropDownListTipoDado.TipoTexto);
                // CEP and fone go to the formatters without the null and blank tests used for the
                // emitter.
                RowDest["CEP"] = QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                RowDest["xTelefone"] = QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                RowDest["ie"] = NFeProc.NFe.infNFe.dest.IE;
                dsDanfe.Tables["dtbDest"].Rows.Add(RowDest);

                // DUPLICATAS //
                System.Data.DataRow RowDup = dsDanfe.Tables["dtbDup"].NewRow();
                RowDup["cTipoRelatorio"] = 1;

                // Only the three listed payment indicators get a label. Any other value leaves
                // tipoPag as DBNull.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0: RowDup["tipoPag"] = "0 - VISTA"; break;
                    case TNFeInfNFeIdeIndPag.Item1: RowDup["tipoPag"] = "1 - PRAZO"; break;
                    case TNFeInfNFeIdeIndPag.Item2: RowDup["tipoPag"] = "2 - OUTROS"; break;
                }

                // Invoice fields are filled only when both cobr and fat exist. The row is added
                // either way, so dtbDup always receives exactly one row.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        RowDup["fatura"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        RowDup["vOrig"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        RowDup["vDesconto"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        RowDup["vLiquido"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }
                dsDanfe.Tables["dtbDup"].Rows.Add(RowDup);


                // ITENS DE DUPLICATAS //
                System.Data.DataRow RowItensDup = dsDanfe.Tables["dtbItensDup"].NewRow();
                // Installments are split across two parallel column sets. Each set holds one line
                // per installment, with the lines ending in "\r\n".
                string nDup = "";
                string nDup2 = "";
                string vencimentoDup = "";
                string valorDup = "";

                string nDup_2 = "";
                string nDup2_2 = "";
                string vencimentoDup2 = "";
                string valorDup2 = "";
                // counterDup is the 1-based position of the next installment taken. It rises only
                // when an installment is used, which is how the limit of 20 works.
                int counterDup = 1;
                RowItensDup["cTipoRelatorio"] = 1;
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // tpImp selects the layout. Item0 fills both column sets, Item1 builds a
                        // single text in nDup, and other values leave the installment fields
                        // unset.
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case TNFeInfNFeIdeTpImp.Item0:
                                foreach (TNFeInfNFeCobrDup duplicata in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    // Installments beyond the twentieth are skipped, but the
                                    // labels still use the full count. With 25 installments the
                                    // labels run "1/25" to "20/25", and the last five are not
                                    // shown.
                                    if (counterDup <= 20)
                                    {
                                        // Odd positions go to the first set and even positions to
                                        // the second. With 5 installments, 1, 3 and 5 land in
                                        // nDup… while 2 and 4 land in nDup_2….
                                        if (counterDup % 2 != 0)
                                        {
                                            // The post-increment puts the current position into
                                            // the label and only then advances the counter for the
                                            // next installment.
                                            nDup = nDup + (counterDup++) + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\r\n";
                                            nDup2 = nDup2 + duplicata.nDup + "\r\n";
                                            // A due date without its Specified flag still adds a
                                            // line ("\r\n"), so lines stay aligned across the four
                                            // columns of a set.
                                            vencimentoDup = vencimentoDup + (duplicata.dVencSpecified ? QuaneVia.Conversao.DateTimeToString(duplicata.dVenc) : "") + "\r\n";
                                            valorDup = valorDup + String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(duplicata.vDup)) + "\r\n";
                                        }
                                        else
                                        {
                                            nDup_2 = nDup_2 + (counterDup++) + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\r\n";
                                            nDup2_2 = nDup2_2 + duplicata.nDup + "\r\n";
                                            vencimentoDup2 = vencimentoDup2 + (duplicata.dVencSpecified ? QuaneVia.Conversao.DateTimeToString(duplicata.dVenc) : "") + "\r\n";
                                            valorDup2 = valorDup2 + String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(duplicata.vDup)) + "\r\n";
                                        }
                                    }
                                }

                                RowItensDup["nDup"] = nDup;
                                RowItensDup["nDup2"] = nDup2;
                                RowItensDup["vencimentoDup"] = vencimentoDup;
                                RowItensDup["valorDup"] = valorDup;

                                RowItensDup["nDup_2"] = nDup_2;
                                RowItensDup["nDup2_2"] = nDup2_2;
                                RowItensDup["vencimentoDup_2"] = vencimentoDup2;
                                RowItensDup["valorDup_2"] = valorDup2;
                                break;
                            case TNFeInfNFeIdeTpImp.Item1:
                                foreach (TNFeInfNFeCobrDup duplicata in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (counterDup <= 20)
                                    {
                                        // " ; " is added before every entry except the first,
                                        // because nDup is empty only before the first installment.
                                        if (nDup.Trim() != "")
                                            nDup = nDup + " ; ";

                                        nDup = nDup + "\r " + (counterDup++) + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + ": " + duplicata.nDup 
                                            + " - " + (duplicata.dVencSpecified ? " - " + QuaneVia.Conversao.DateTimeToString(duplicata.dVenc) : "") 
                                            + " - " + String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(duplicata.vDup));
                                    }
                                }
                                RowItensDup["nDup"] = nDup;
                                break;
                        }
                    }
                }


                dsDanfe.Tables["dtbItensDup"].Rows.Add(RowItensDup);


                // ISSQN //
                System.Data.DataRow RowIssqn = dsDanfe.Tables["dtbissqn"].NewRow();

                // The ISSQN row is always added. The registration and service totals are filled
                // only when ISSQNtot exists, and the registration comes from the emitter's IM.
                RowIssqn["cTipoRelatorio"] = (int)1;

                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    RowIssqn["inscmunicipal"] = NFeProc.NFe.infNFe.emit.IM;
                    RowIssqn["totalServicos"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    RowIssqn["vBC"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    RowIssqn["valorIssqn"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }
                dsDanfe.Tables["dtbissqn"].Rows.Add(RowIssqn);

                // TRANSPORTADOR //
                System.Data.DataRow RowTransp = dsDanfe.Tables["dtbTransporte"].NewRow();

                RowTransp["cTipoRelatorio"] = (int)1;

                // Without transp the transport row is still added, holding only cTipoRelatorio.
                if (NFeProc.NFe.infNFe.transp != null)
                {
                    string frete = "";
                    // Only the first two freight modes are labelled. Any other mode stores an
                    // empty string.
                    switch (NFeProc.NFe.infNFe.transp.modFrete)
                    {
                        case TNFeInfNFeTranspModFrete.Item0: frete = "0 - Frete por conta do emitente"; break;
                        case TNFeInfNFeTranspModFrete.Item1: frete = "1 - Frete por conta do destinatário"; break;
                    }
                    RowTransp["modFrete"] = frete;


                    if (NFeProc.NFe.infNFe.transp.transporta != null)
                    {
                        RowTransp["xnome"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                        // The carrier document is formatted with the same 14-character rule, and
                        // only when it is present.
                        if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                        {
                            nDoc = NFeProc.NFe.infNFe.transp.transporta.Item;
                            RowTransp["cnpj"] = (nDoc.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(nDoc) : QuaneVia.Conversao.StringToCPF(nDoc));
                        }
                        RowTransp["endereco"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                        RowTransp["cidade"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                        // The carrier UF is converted only when its Specified flag is set, so an
                        // unset UF stays DBNull.
                        if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                            RowTransp["uf"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, QuaneVia.Conversao.dropDownListTipoDado.TipoTexto);

                        RowTransp["ie"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                    }

                    if (NFeProc.NFe.infNFe.transp.veicTransp != null)
                    {
                        RowTransp["placa"] = NFeProc.NFe.infNFe.transp.veicTransp.placa;
                        RowTransp["antt"] = NFeProc.NFe.infNFe.transp.veicTransp.RNTC;
                        RowTransp["uf_veiculo"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.transp.veicTransp.UF, QuaneVia.Conversao.dropDownListTipoDado.TipoTexto);
                    }

                    // Only the first volume entry is shown. Weights use "n3", so 12.5 prints with
                    // three decimals, for example "12,500". A non-null but empty vol array throws
                    // and ends in the catch.
                    if (NFeProc.NFe.infNFe.transp.vol != null)
                    {
                        RowTransp["quantidade"] = NFeProc.NFe.infNFe.transp.vol[0].qVol;
                        RowTransp["especie"] = NFeProc.NFe.infNFe.transp.vol[0].esp;
                        RowTransp["marca"] = NFeProc.NFe.infNFe.transp.vol[0].marca;
                        RowTransp["numeracao"] = NFeProc.NFe.infNFe.transp.vol[0].nVol;
                        RowTransp["pesoBruto"] = String.Format("{0:n3}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoB));
                        RowTransp["pesoLiq"] = String.Format("{0:n3}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoL));
                    }
                }
                dsDanfe.Tables["dtbTransporte"].Rows.Add(RowTransp);

                // PRODUTOS //
                foreach (TNFeInfNFeDet produto in NFeProc.NFe.infNFe.det)
                {
                    System.Data.DataRow RowProd = dsDanfe.Tables["dtbProdutos"].NewRow();;
                    RowProd["cTipoRelatorio"] = (int)1;
                    RowProd["cProd"] = produto.prod.cProd;

                    string xProd = produto.prod.xProd;
                    RowProd["CST"] = produto.prod.NCM;
                    RowProd["cFOP"] = produto.prod.CFOP;
                    RowProd["uCom"] = produto.prod.uCom;
                    RowProd["qtde"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(produto.prod.qCom));
                    RowProd["vUnitario"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(produto.prod.vUnCom));
                    RowProd["vTotal"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(produto.prod.vProd));
                    // The discount is copied as the raw XML text, without the parsing and "n"
                    // formatting used for the other amounts.
                    RowProd["vDesconto"] = produto.prod.vDesc;

                    // These are reset for each item. Only the ICMS10, 30, 60, 70 and 90 branches
                    // set them, and they decide whether the ST line is appended below.
                    string vicmsSt = "";
                    string vbcSt = "";
                    if (produto.imposto.ICMS != null)
                    {
                        if (produto.imposto.ICMS.Item != null)
                        {
                            // The concrete ICMS group is matched by exact type. A group type not
                            // listed here leaves all ICMS columns empty. CST_ICMS joins origin and
                            // CST as text, for example origin "0" and CST "00" give "000".
                            if (produto.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                            {
                                string ICMSSituTrib = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)produto.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                                RowProd["CST_ICMS"] = ICMSSituTrib + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)produto.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                                RowProd["vBCOperacaoPropria"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)produto.imposto.ICMS.Item).vBC));
                                RowProd["aliquotaICM"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)produto.imposto.ICMS.Item).pICMS));
                                RowProd["vICMS"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)produto.imposto.ICMS.Item).vICMS));
                            }
                            else if (produto.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                            {
                                string ICMSSituTrib = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)produto.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                                RowProd["CST_ICMS"] = ICMSSituTrib + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)produto.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                                RowProd["vBCOperacaoPropria"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)produto.imposto.ICMS.Item).vBC));
                                RowProd["aliquotaICM"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)produto.imposto.ICMS.Item).pICMS));
                                RowProd["vICMS"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)produto.imposto.ICMS.Item).vICMS));
                                RowProd["vBCST"] = vbcSt = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)produto.imposto.ICMS.Item).vBCST));
                                RowProd["vICMSST"] = vicmsSt = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)produto.imposto.ICMS.Item).vICMSST));
                            }
                            else if (produto.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                            {
                                string ICMSSituTrib = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)produto.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                                RowProd["CST_ICMS"] = ICMSSituTrib + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)produto.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                                RowProd["vBCOperacaoPropria"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)produto.imposto.ICMS.Item).vBC));
                                RowProd["aliquotaICM"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)produto.imposto.ICMS.Item).pICMS));
                                RowProd["vICMS"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)produto.imposto.ICMS.Item).vICMS));
                            }
                            else if (produto.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                            {
                                string ICMSSituTrib = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)produto.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                                RowProd["CST_ICMS"] = ICMSSituTrib + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)produto.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                                RowProd["vICMSST"] = vicmsSt = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)produto.imposto.ICMS.Item).vICMSST));
                                RowProd["vBCST"] = vbcSt = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)produto.imposto.ICMS.Item).vBCST));
                            }
                            else if (produto.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                            {
                                string ICMSSituTrib = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)produto.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                                RowProd["CST_ICMS"] = ICMSSituTrib + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)produto.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                            }
                            else if (produto.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                            {
                                string ICMSSituTrib = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)produto.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                                RowProd["CST_ICMS"] = ICMSSituTrib + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)produto.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                                RowProd["vBCOperacaoPropria"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)produto.imposto.ICMS.Item).vBC));
                                RowProd["aliquotaICM"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)produto.imposto.ICMS.Item).pICMS));
                                RowProd["vICMS"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)produto.imposto.ICMS.Item).vICMS));
                            }
                            else if (produto.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                            {
                                string ICMSSituTrib = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)produto.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                                RowProd["CST_ICMS"] = ICMSSituTrib + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)produto.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                                RowProd["vICMSST"] = vicmsSt = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)produto.imposto.ICMS.Item).vICMSST));
                                RowProd["vBCST"] = vbcSt = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)produto.imposto.ICMS.Item).vBCST));
                            }
                            else if (produto.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                            {
                                string ICMSSituTrib = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)produto.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                                RowProd["CST_ICMS"] = ICMSSituTrib + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)produto.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                                RowProd["vBCOperacaoPropria"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)produto.imposto.ICMS.Item).vBC));
                                RowProd["aliquotaICM"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)produto.imposto.ICMS.Item).pICMS));
                                RowProd["vICMS"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)produto.imposto.ICMS.Item).vICMS));
                                RowProd["vICMSST"] = vicmsSt = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)produto.imposto.ICMS.Item).vICMSST));
                                RowProd["vBCST"] = vbcSt = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)produto.imposto.ICMS.Item).vBCST));
                            }
                            else if (produto.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                            {
                                string ICMSSituTrib = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)produto.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                                RowProd["CST_ICMS"] = ICMSSituTrib + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)produto.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.TipoNumero);
                                RowProd["vBCOperacaoPropria"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)produto.imposto.ICMS.Item).vBC));
                                RowProd["aliquotaICM"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)produto.imposto.ICMS.Item).pICMS));
                                RowProd["vICMS"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)produto.imposto.ICMS.Item).vICMS));
                                RowProd["vICMSST"] = vicmsSt = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)produto.imposto.ICMS.Item).vICMSST));
                                RowProd["vBCST"] = vbcSt = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)produto.imposto.ICMS.Item).vBCST));
                            }
                        }
                    }
                    if (produto.imposto.IPI != null)
                    {
                        if (produto.imposto.IPI.Item != null)
                        {
                            // Only the taxed IPI group fills vIPI. The rate is taken when the
                            // choice array marks position 1 as pIPI, which needs at least two
                            // entries in ItemsElementName.
                            if (produto.imposto.IPI.Item.GetType() == typeof(TNFeInfNFeDetImpostoIPIIPITrib))
                            {
                                RowProd["vIPI"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)produto.imposto.IPI.Item).vIPI));
                                if (((TNFeInfNFeDetImpostoIPIIPITrib)produto.imposto.IPI.Item).ItemsElementName != null)
                                    if (((TNFeInfNFeDetImpostoIPIIPITrib)produto.imposto.IPI.Item).ItemsElementName[1] == ItemsChoiceType.pIPI)
                                        RowProd["pIPI"] = String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)produto.imposto.IPI.Item).Items[1]));
                            }
                        }
                    }
                    // The ST line is added only when both values were set and neither is zero. The
                    // zero tests compare against "0,00", so they match only when the culture
                    // prints zero with a comma decimal.
                    if (vicmsSt != "")
                        if (vbcSt != "")
                            if (vicmsSt != "0,00")
                                if (vbcSt != "0,00")
                                    xProd = xProd + "\r\n Base ICMS ST: " + vbcSt + " - Valor ICMS ST: " + vicmsSt;

                    // The prices are compared as text, so "10.00" and "10.0" count as different.
                    // In that case the tax unit price and unit are appended.
                    if (produto.prod.vUnCom != produto.prod.vUnTrib)
                        xProd = xProd + "\r\n Unit Trib: " + String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(produto.prod.vUnTrib)) + " - " + produto.prod.uTrib;

                    // Additional product information is appended only when non-blank, with its
                    // carriage returns turned into "<br/>".
                    if (produto.infAdProd != null)
                        if (produto.infAdProd.Trim() != "")
                            xProd = xProd + "\r\n Inf. Adicionais do Produto: " + produto.infAdProd.Replace("\r", "<br/>");

                    if (produto.prod.Items != null)
                    {
                        // The first entry of Items decides the branch. The loop then casts every
                        // entry to the medicine type, so all entries must be of that type. Each
                        // batch adds one line to vPmc and numLote and one block to xProd.
                        if (produto.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            string vPmc = "";
                            string numLote = "";

                            foreach (TNFeInfNFeDetProdMed med in produto.prod.Items)
                            {
                                vPmc = vPmc + String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(med.vPMC)) + "\r\n";
                                numLote = numLote + med.nLote + "\r\n";
                                xProd = xProd + "\r\n Rastro: Lote " + med.nLote
                                    + "\r\n       Qtde Lote " + string.Format("{0:n3}", QuaneVia.Conversao.StringToDouble(med.qLote))
                                    + "\r\n       Fabricação " + QuaneVia.Conversao.DateTimeToString(med.dFab)
                                    + "\r\n       Validação " + QuaneVia.Conversao.DateTimeToString(med.dVal)
                                    + "\r\n       Preço Máximo " + String.Format("{0:n}", QuaneVia.Conversao.StringToDouble(med.vPMC));
                            }

                            RowProd["vPmc"] = vPmc;
                            RowProd["numLote"] = numLote;
                        }
                    }

                    if (produto.prod.Items != null)
                    {
                        // Only the first entry of Items is read as vehicle data. The two switches
                        // label the known codes and leave unknown ones as empty strings.
                        if (produto.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            TNFeInfNFeDetProdVeicProd veicProd = (TNFeInfNFeDetProdVeicProd)produto.prod.Items[0];
                            string condVeic = "";
                            string tpOp = "";
                            switch (veicProd.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item0:
                                    condVeic = "0 - Acabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item1:
                                    condVeic = "1 - Inacabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item2:
                                    condVeic = "2 - Semiacabado";
                                    break;
                            }

                            switch (veicProd.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                    tpOp = "0 - Venda concessionaria";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                    tpOp = "1 - Faturamento direto consumidor";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                    tpOp = "2 - Venda direta";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                    tpOp = "3 - Outros";
                                    break;
                            }

                            xProd = xProd + "\r\n Veiculo Novo: Tipo de Veiculo " + veicProd.tpVeic
                                + "\r\n                    Modelo " + veicProd.cMod
                                + "\r\n                    Ano de Fabricação " + veicProd.anoFab
                                + "\r\n                    Ano de Modelo " + veicProd.anoMod
                                + "\r\n                    Chassi " + veicProd.chassi
                                + "\r\n                    Nº de Motor " + veicProd.nMotor
                                + "\r\n                    Nº de Serie " + veicProd.nSerie
                                + "\r\n                    Cilindradas " + veicProd.CMKG
                                + "\r\n                    Potencia " + veicProd.pot
                                + "\r\n                    Cm3 " + veicProd.CM3
                                + "\r\n                    Peso liquido " + veicProd.pesoL
                                + "\r\n                    Peso Bruto " + veicProd.pesoB
                                + "\r\n                    Combustivel " + veicProd.tpComb
                                + "\r\n                    Distancia entre Eixos " + veicProd.dist
                                + "\r\n                    Cod. Cor " + veicProd.cCor
                                + "\r\n                    Des. Cor " + veicProd.xCor
                                + "\r\n                    Cond. ve1culo " + condVeic
                                + "\r\n                    VIN " + veicProd.VIN
                                + "\r\n                    Tp. Operação " + veicProd.tpVeic
                                + "\r\n                    Esp. Veiculo " + veicProd.espVeic
                                + "\r\n                    Tp Operação " + tpOp
                                + "\r\n                    Cod.Renavan " + veicProd.RENAVAM;
                        }
                    }
                    // The description and every appended extra line are stored together in one
                    // field.
                    RowProd["prodNFe"] = xProd;
                    dsDanfe.Tables["dtbProdutos"].Rows.Add(RowProd);
                }

                // Reached only when every table has received its rows. Any exception before this
                // point leaves through the catch instead.
                return dsDanfe;
            }
            catch (Exception ex)
            {
                // Only the outer message and one level of inner message are carried into
                // EvbeRen.
                QuaneVia.EvbeRen exSW = new QuaneVia.EvbeRen(ex.Message + "\r\n" + (ex.InnerException != null ? ex.InnerException.Message : ""));
                // Fixed support, explanation and user-action texts are attached to the exception
                // so the caller can show them alongside the message.
                exSW.InformacaoSuporte = "Erro ao gerar o objeto dsDanfe através do Objeto XML :\r\n"+
                                         "\r\n E-mail: suporte@fornecedor.example" +
                                         "\r\n www.ajuda-nfe.example" + 
                                         "\r\n www.fornecedor.example";

                exSW.OqueAconteceu = "Ocorreu erro na geração do parametro de entrada do Objeto Danfe." +
                                     "\r\n Esse erro ocorre na preparação do xml enviado ao Danfe." +
                                     "\r\n Possivelmente o valor do TNfeProc esta nulo ou no tamanho incorreto." +
                                     "\r\n Tente ler o TNfeProc com a API da NFe para validar a leitura do XML ";

                exSW.AcaoUsuario = "Identifique qual o campo no TNfeProc esta causando o erro." +
                                    "\r\n Verifique se as tags e atributos estão preenchidos corretamente.";

                // The new exception is thrown in place of the original, so callers receive EvbeRen
                // rather than the underlying exception type.
                throw exSW;
            }
        }
    }
}
