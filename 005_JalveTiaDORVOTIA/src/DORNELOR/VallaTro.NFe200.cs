/*
 * Turns a processed electronic invoice (TNfeProc) into a filled dsDanfe data set for printing. A
 * single static method fills the dataset's tables by name in a fixed order: cabecalho,
 * destinatario, fatura, parcelas, rodape and transportador get one row each, then produtos gets
 * one row per det item. Values go through the Conversao helpers and the class's
 * GerarDadosImpressao and FormatarNumero. Amounts and dates are formatted under the pt-BR culture
 * that the method sets on the calling thread before anything else. A few local strings are reused
 * from section to section, so the section order and the points where those locals are cleared
 * matter. Any exception is wrapped in an EvbeRen, and the data set is returned only when every
 * section has been built.
 */
using System;

using System.Data;

using System.Threading;
using System.Globalization;

using CrystalDecisions.CrystalReports.Engine;

using System.Xml.Serialization;


using EnotaNFe.Modelos;
using EnotaNFe.Modelos.MSEFAZ.PL_006s;

using QuaneVia;
using Modelos;



namespace JalveTia.DORVOTIA.DORNELOR
{
    public partial class VallaTro
    {
        /// <summary>
        /// Builds the DANFE dataset from an authorized note. infNFe with emit, ide, total, transp,
        /// dest.enderDest and det must be present. protNFe, cobr, infAdic, entrega, retirada,
        /// ISSQNtot, transporta and vol may be null. cliente may be null, and logotipo is stored as
        /// it is.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, Byte[] logotipo, TClienteWebR cliente)
        {
            // The strings that are appended to with += start as "" so the first append does not
            // start from null. PlacaVeiculo, dt, chaveFormatada, dadosNFe and CondicaoVenda are
            // assigned before each read. CNPJCPF, xMarca, xNumeracao, xQtdVolume and xNatureza are
            // shared by several sections with different meanings, as the comments further down
            // explain.
            string CNPJCPF = "", PlacaVeiculo, dt, chaveFormatada, dadosNFe, CondicaoVenda,
                xMarca = "", xNumeracao = "", xQtdVolume = "", xNatureza = "", pesoBruto = "", pesoLiquido = "",
                dupVencimento = "", dupNumero = "", dupDocumento = "", dupValor = "";
            // Every table below is reached through dadosDanfe.Tables with a string name, so those
            // names must match the tables defined in the dsDanfe schema. A name that does not
            // match yields no table, the following NewRow call throws, and the catch block wraps
            // that error.
            dsDanfe dadosDanfe = new dsDanfe();
            // One variable holds the row being built for each table in turn. NewRow gives a
            // detached row with that table's columns, and the row only becomes part of the table
            // when Rows.Add is called at the end of its section.
            DataRow dr;
            // The whole build sits inside one try. Any failure in any section, such as a bad date,
            // a string that is too short or a wrong cast, leaves the method through the single
            // catch at the end.
            try
            {
                // The thread culture is switched to pt-BR before anything is formatted, and it is
                // not restored on return. Every "{0:#,##0.00}" below depends on it: 1234.5 becomes
                // "1.234,50". The "0,00" comparisons in the product loop also rely on the decimal
                // comma it gives, and Convert.ToDateTime parses the date fields under it.
                if (System.Threading.Thread.CurrentThread.CurrentCulture.Name != "pt-BR")
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR");
                    // The UI culture is switched together with the formatting culture. The UI
                    // culture governs resource lookups, while the number and date formatting below
                    // follows CurrentCulture.
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pt-BR");
                }
                // The header row takes the emitter's identity and address, the note number,
                // series, environment, protocol, the grouped print data and access key, the ICMS
                // totals, the logo and the combined remarks text.
                dr = dadosDanfe.Tables["cabecalho"].NewRow();
                {
                    // The document is formatted by its trimmed length: 14 or more characters as
                    // CNPJ, anything shorter as CPF.
                    dr["auxiliar_FisicaJuridica"] = NFeProc.NFe.infNFe.emit.Item.Trim().Length >= 14 ? Conversao.StringToCNPJ(NFeProc.NFe.infNFe.emit.Item) : Conversao.StringToCPF(NFeProc.NFe.infNFe.emit.Item);
                    // The emitter's state registrations, company name and street are copied as
                    // text with no formatting. Only the document, street number, state, CEP and
                    // phone are transformed.
                    dr["emitente_IncrEstadual"] = NFeProc.NFe.infNFe.emit.IE;
                    dr["emitente_IncrEstadualST"] = NFeProc.NFe.infNFe.emit.IEST;
                    dr["emitente_RazaoSocial"] = NFeProc.NFe.infNFe.emit.xNome;
                    dr["emitente_Endereco"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                    // The street number gets a leading space so it can follow the street on the
                    // same line. nro must not be null, because Trim is called on it.
                    dr["emitente_Numero"] = NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? " " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "";
                    dr["emitente_Complemento"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                    dr["emitente_Bairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                    dr["emitente_Cidade"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                    // The state enum is printed with EnumToString in SIGLA2 mode. The same call
                    // and mode are used for every UF printed in this method: recipient, delivery,
                    // pickup, carrier and vehicles.
                    dr["emitente_UnidadeFederativa"] = Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.SIGLA2);
                    // A missing or blank CEP gives an empty string. Only a non-blank value is
                    // formatted.
                    dr["emitente_CEP"] = NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "" : "";
                    // The "FONE/FAX:" label is added only when a phone number exists, so the label
                    // never prints on its own.
                    dr["emitente_Fone"] = NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "FONE/FAX:" + Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "" : "";
                    // "SAGI" is shown when the client has any of the NFE, NFC or CTE applications.
                    // Otherwise the field gets "." instead of being left empty.
                    dr["SistemaAplicativo"] = (cliente != null && (cliente.ListaAplicacoes["NFE"] != null || cliente.ListaAplicacoes["NFC"] != null || cliente.ListaAplicacoes["CTE"] != null)) ? "SAGI" : ".";
                    // The type marker is written as the integer 1 on every row this method
                    // creates, in every table.
                    dr["tipo"] = 1;
                    // CNPJCPF is reused here for the note number. It is padded to nine digits and
                    // split 3.3.3, so "1234" becomes "000001234" and then "000.001.234".
                    // Characters beyond the ninth are not shown.
                    CNPJCPF = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                    dr["numeroDocumento"] = CNPJCPF.Substring(0, 3) + "." + CNPJCPF.Substring(3, 3) + "." + CNPJCPF.Substring(6, 3);
                    // The series is padded to three digits, so "1" becomes "001".
                    dr["serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                    // The environment, emission type and operation type are printed with
                    // EnumToString in VALOR mode. That is the same mode used later for the CST,
                    // CSOSN and origin codes of each item.
                    dr["tipoAmbiente"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.VALOR);
                    dr["tipoEmissao"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.VALOR);
                    dr["operacao"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.VALOR);
                    // Notes without an authorization protocol still print, with an empty protocol
                    // field.
                    dr["protocolo"] = NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " - " + NFeProc.protNFe.infProt.dhRecbto.ToString();
                    // GerarDadosImpressao builds the print data string from the inner NFe, not
                    // from the processed wrapper. The loop below only adds spaces to that string
                    // and does not change its characters.
                    dadosNFe = GerarDadosImpressao(NFeProc.NFe);
                    // A space is inserted at 4, 9, 14 … 39. Each insert shifts the rest of the
                    // text, so the result is groups of four characters. Eight inserts need at
                    // least 32 characters; a shorter string throws, and the exception is wrapped
                    // below.
                    for (int i = 4; i < 42; i += 5)
                    {
                        dadosNFe = dadosNFe.Insert(i, " ");
                    }
                    dr["dadosNFe"] = dadosNFe;
                    dr["naturezaOperacao"] = NFeProc.NFe.infNFe.ide.natOp;
                    // The emission date is parsed with Convert.ToDateTime under the pt-BR culture
                    // set above and printed day first with a four-digit year. A value that cannot
                    // be parsed throws, and the catch block wraps it.
                    dr["dataEmissao"] = Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dEmi).ToString("dd/MM/yyyy");
                    // An exit date that is missing or blank prints empty. Any other value must be
                    // a date that can be parsed.
                    dr["dataSaidaEntrada"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dSaiEnt).ToString("dd/MM/yyyy");
                    // The exit time is copied as it arrives, with no parsing, unlike the exit date
                    // just before it.
                    dr["horaSaidaEntrada"] = NFeProc.NFe.infNFe.ide.hSaiEnt;
                    // Replace removes every occurrence of "NFe" in the Id, not only the leading
                    // one. For an Id made of that prefix followed by 44 digits, only the digits
                    // are left to be grouped.
                    chaveFormatada = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                    // The 44 characters left after removing "NFe" get a space at 4, 9 … 49. That
                    // gives ten spaces and eleven groups of four, for example "1234 5678 …". The
                    // last insert needs at least 49 characters, and 44 plus the nine earlier
                    // spaces gives 53.
                    for (int i = 4; i < 50; i += 5)
                    {
                        chaveFormatada = chaveFormatada.Insert(i, " ");
                    }
                    // The key column receives the grouped text. It does not receive the original
                    // Id, so the "NFe" prefix never appears on the printed key.
                    dr["chaveAcesso"] = chaveFormatada;
                    // The totals are read as numbers and printed with thousands grouping and two
                    // decimals. Under pt-BR, 1234.5 prints as "1.234,50".
                    dr["baseCalculoICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                    dr["valorICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                    dr["baseCalculoICMSST"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                    dr["valorICMSST"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                    dr["valorProtudos"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                    dr["valorFrete"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                    dr["valorSeguro"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                    dr["valorDesconto"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                    dr["valorDespesas"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                    dr["valorIPI"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                    // The note total goes through the same parse-and-format step as the other
                    // totals. Conversao.StringToDouble turns the XML text into a number and the
                    // pattern adds grouping and two decimals.
                    dr["valorNota"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                    dr["logotipo"] = logotipo;
                    // The plate text starts empty for each call. It only grows when the transport
                    // choice list contains trailer entries.
                    PlacaVeiculo = "";
                    // Items and ItemsElementName are parallel arrays from an XML choice element.
                    // The name at index i tells how to read Items[i]. Every trailer adds "PLACA …
                    // RNTC … UF …; " in document order.
                    if (NFeProc.NFe.infNFe.transp.Items != null)
                    {
                        // The loop is bounded by ItemsElementName while the guard checks Items.
                        // The code relies on the two arrays having the same length, which is how
                        // the XML choice pair is filled.
                        for (int i = 0; i < NFeProc.NFe.infNFe.transp.ItemsElementName.Length; i++)
                        {
                            // Only entries named reboque are taken here. A veicTransp entry in the
                            // same list is handled in the transport section instead, and only when
                            // it is the first entry.
                            if (NFeProc.NFe.infNFe.transp.ItemsElementName[i] == ItemsChoiceType5.reboque)
                            {
                                // Each trailer entry is cast to TVeiculo and read three times, for
                                // plate, RNTC and state. One trailer gives text of the form "PLACA
                                // <placa> RNTC <RNTC> UF <UF>; ", and two trailers give two such
                                // groups one after the other.
                                PlacaVeiculo = PlacaVeiculo + "PLACA " + ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).placa;
                                PlacaVeiculo = PlacaVeiculo + " RNTC " + ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).RNTC;
                                PlacaVeiculo = PlacaVeiculo + " UF " + Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).UF, Conversao.dropDownListTipoDado.SIGLA2) + "; ";
                            }
                        }
                    }
                    // The order of the remarks field is fixed: trailer plates, complementary info,
                    // delivery address, pickup address, then tax authority remarks. Each part is
                    // added only when its element is present and ends with "; ".
                    dr["remessa"] = PlacaVeiculo + (NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl != null ? NFeProc.NFe.infNFe.infAdic.infCpl + "; " : "" : "") + (NFeProc.NFe.infNFe.entrega != null ? "BASE DE CALCULO ENTREGA: " + NFeProc.NFe.infNFe.entrega.xLgr + ", " + NFeProc.NFe.infNFe.entrega.nro + ", " + NFeProc.NFe.infNFe.entrega.xCpl + "/" + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.SIGLA2) + "; " : "") + (NFeProc.NFe.infNFe.retirada != null ? "BASE DE CALCULO RETIRADA: " + NFeProc.NFe.infNFe.retirada.xLgr + ", " + NFeProc.NFe.infNFe.retirada.nro + ", " + NFeProc.NFe.infNFe.retirada.xCpl + "/" + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.SIGLA2) + "; " : "") + (NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? " OBSERVAÇÃO FISCO: " + NFeProc.NFe.infNFe.infAdic.infAdFisco + "; " : "" : "");
                    // Pipes anywhere in the combined text, including free text from the invoice,
                    // become "; " separators on the printed remarks.
                    dr["remessa"] = ((string)dr["remessa"]).Replace("|", "; ");
                }
                // Each section table always gets exactly one row, marked tipo 1, even when its
                // source elements are missing. The report can therefore rely on every section
                // being present.
                dadosDanfe.Tables["cabecalho"].Rows.Add(dr);
                // The recipient row reuses the emitter column names (emitente_RazaoSocial,
                // emitente_Endereco and so on) for the recipient's data. The table, not the column
                // name, tells the report which party a value belongs to.
                dr = dadosDanfe.Tables["destinatario"].NewRow();
                {
                    dr["tipo"] = 1;
                    // CNPJCPF is overwritten with the recipient's document. It must not be null,
                    // because Trim is called on it in the next line before the length test.
                    CNPJCPF = NFeProc.NFe.infNFe.dest.Item;
                    // The length rule matches the emitter's: a trimmed length of 14 or more is
                    // formatted as CNPJ, anything shorter as CPF.
                    dr["auxiliar_FisicaJuridica"] = CNPJCPF.Trim().Length >= 14 ? Conversao.StringToCNPJ(CNPJCPF) : Conversao.StringToCPF(CNPJCPF);
                    dr["emitente_RazaoSocial"] = NFeProc.NFe.infNFe.dest.xNome;
                    // The address line joins street, number and complement, and each part is
                    // skipped when it is null or blank. For example, street "RUA A", number "10"
                    // and a blank complement give "RUA A, 10", and adding complement "SALA 2"
                    // gives "RUA A, 10 - SALA 2".
                    dr["emitente_Endereco"] = (NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "") + (NFeProc.NFe.infNFe.dest.enderDest.nro != null ? NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "" : "") + (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "" : "");
                    dr["emitente_Bairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                    dr["emitente_Cidade"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                    dr["emitente_UnidadeFederativa"] = Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.SIGLA2);
                    // CEP and phone are handed directly to the converters, without the null and
                    // blank checks used for the emitter's CEP and phone. There is also no
                    // "FONE/FAX:" label here.
                    dr["emitente_CEP"] = Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                    dr["emitente_Fone"] = Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                    // The recipient's state registration is copied as text, like the emitter's.
                    dr["emitente_IncrEstadual"] = NFeProc.NFe.infNFe.dest.IE;
                }
                dadosDanfe.Tables["destinatario"].Rows.Add(dr);
                // The fatura row always gets the payment indicator text, and gets the invoice
                // number and values only when the invoice element exists.
                dr = dadosDanfe.Tables["fatura"].NewRow();
                {
                    dr["tipo"] = 1;
                    // indPag values not listed in the switch leave faturaIndicador unset.
                    TNFeInfNFeIdeIndPag indPag = NFeProc.NFe.infNFe.ide.indPag;
                    // Each indicator value maps to a fixed label that starts with its digit, so
                    // Item1 prints "1 - PAGAMENTO A PRAZO".
                    switch (indPag)
                    {
                        case TNFeInfNFeIdeIndPag.Item0:
                            dr["faturaIndicador"] = "0 - PAGAMENTO A VISTA";
                            break;
                        case TNFeInfNFeIdeIndPag.Item1:
                            dr["faturaIndicador"] = "1 - PAGAMENTO A PRAZO";
                            break;
                        case TNFeInfNFeIdeIndPag.Item2:
                            dr["faturaIndicador"] = "2 - OUTROS";
                            break;
                    }
                    /* Formas de Pagamento */                
				    if(NFeProc.NFe.infNFe.cobr != null)
				    {
				    	// The invoice fields are filled only when both cobr and fat are present.
				    	// The fatura row is added in every case.
				    	if(NFeProc.NFe.infNFe.cobr.fat != null)
					  	{
					  		
					  		// The invoice number is copied as text. The three amounts that follow
					  		// are parsed and printed with two decimals under pt-BR.
					  		dr["faturaNumero" ] = NFeProc.NFe.infNFe.cobr.fat.nFat;
			                dr["faturaValorOriginal"  ] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
			                // In this table the valorDesconto column holds the invoice-level
			                // discount from fat. In the header it is not written at all, and in
			                // each product row it holds that item's raw discount text.
			                dr["valorDesconto"  ] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
			                dr["faturaValorLiquido"   ] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
			 		  	}
			  		}
				}
                // The fatura row is added even when cobr is null, in which case it carries only
                // tipo and, when the switch matched, the indicator.
                dadosDanfe.Tables["fatura"].Rows.Add(dr);
                // The parcelas row gets the instalment text. When there is no cobr or no dup list,
                // only tipo is set.
                dr = dadosDanfe.Tables["parcelas"].NewRow();
                {

                    // The volume variables are reused here as the second column set for
                    // instalments. Clearing them keeps text from earlier sections out of the
                    // parcel columns.
                    dupNumero = "";
                    dupDocumento = "";
                    dupVencimento = "";
                    dupValor = "";
                    xMarca = "";
                    xNumeracao = "";
                    xQtdVolume = "";
                    xNatureza = "";

                    // tipo is set after the text variables are cleared. The order does not matter
                    // here, because the row and the variables do not depend on each other.
                    dr["tipo"] = 1;
                    // Instalment text is built only when cobr exists and has a dup list. Either
                    // one missing leaves every fatPar column unset.
                    if (NFeProc.NFe.infNFe.cobr != null)
                    {
                        if (NFeProc.NFe.infNFe.cobr.dup != null)
                        {
                            {

                                #region Com Parcela
                                // cont is both the printed position, starting at 1, and the
                                // counter for the 24-instalment limit. It is shared by the odd and
                                // even columns, so it counts across both.
                                int cont = 1;
                                // The layout depends on ide.tpImp. Item1 splits instalments over
                                // two sets of four columns, Item2 writes one line per instalment
                                // into a single column, and any other value leaves the columns
                                // empty.
                                switch (NFeProc.NFe.infNFe.ide.tpImp)
                                {
                                    case TNFeInfNFeIdeTpImp.Item1:
                                        foreach (TNFeInfNFeCobrDup Parcelas in NFeProc.NFe.infNFe.cobr.dup)
                                        {
                                            // Only the first 24 instalments are printed. cont
                                            // advances only inside this check, so once it passes
                                            // 24 the rest are skipped. Odd positions fill the
                                            // first column set and even positions the second. With
                                            // three duplicates, fatPar_123 gets "1/3; 3/3; " and
                                            // fatPar_1011 gets "2/3; ".
                                            if (cont <= 24)
                                            {
                                                if (cont % 2 != 0)
                                                {
                                                    // The position is printed against the full dup
                                                    // count, not the printed count. With 30 duplicates
                                                    // the columns show "1/30" through "24/30", and the
                                                    // other six are not shown.
                                                    dupNumero += cont++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "; ";
                                                    // The duplicate number is copied as text. Together
                                                    // with the date and value lines that follow, each
                                                    // odd-position instalment adds exactly one ";
                                                    // "-terminated entry to each of the four odd
                                                    // columns.
                                                    dupDocumento += Parcelas.nDup + "; ";
                                                    // An empty due date still writes "; ", so the date
                                                    // column keeps one slot per instalment and stays
                                                    // aligned with the number, document and value
                                                    // columns.
                                                    dupVencimento += (Parcelas.dVenc != "") ? Convert.ToDateTime(Parcelas.dVenc).ToString("dd/MM/yyyy") + "; " : "; ";
                                                    // Each value is parsed and printed with two decimals
                                                    // under pt-BR, so "150.5" becomes "150,50; " in the
                                                    // value column.
                                                    dupValor += String.Format("{0:#,##0.00}", Conversao.StringToDouble(Parcelas.vDup)) + "; ";
                                                }
                                                else
                                                {
                                                    // The even positions use the same four steps as the
                                                    // odd ones. The only difference is that the text
                                                    // goes into the borrowed volume variables instead of
                                                    // the dup variables.
                                                    xMarca += cont++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "; ";
                                                    xNumeracao += Parcelas.nDup + "; ";
                                                    xQtdVolume += (Parcelas.dVenc != "") ? Convert.ToDateTime(Parcelas.dVenc).ToString("dd/MM/yyyy") + "; " : "; ";
                                                    xNatureza += String.Format("{0:#,##0.00}", Conversao.StringToDouble(Parcelas.vDup)) + "; ";
                                                }
                                            }
                                        }
                                        // The odd positions go to fatPar_123 (numbers),
                                        // fatPar_Documento (documents), fatPar_456 (due dates) and
                                        // fatPar_789 (values). The next four columns take the even
                                        // positions in the same order.
                                        dr["fatPar_123"] = dupNumero;
                                        dr["fatPar_Documento"] = dupDocumento;
                                        dr["fatPar_456"] = dupVencimento;
                                        dr["fatPar_789"] = dupValor;
                                        dr["fatPar_1011"] = xMarca;
                                        dr["fatPar_1213"] = xNumeracao;
                                        dr["fatPar_1415"] = xQtdVolume;
                                        dr["fatPar_1617"] = xNatureza;
                                        break;
                                    // In this layout each instalment is one text line, "n/total
                                    // nDup date value", with the date left blank when dVenc is
                                    // empty. The same 24 limit applies.
                                    case TNFeInfNFeIdeTpImp.Item2:
                                        foreach (TNFeInfNFeCobrDup Parcelas in NFeProc.NFe.infNFe.cobr.dup)
                                        {
                                            if (cont <= 24)
                                            {
                                                // The "<br/>" separator is added only once dupNumero
                                                // already holds text, so two duplicates give "1/2
                                                // …<br/>2/2 …" with no leading break.
                                                if (dupNumero.Trim() != "")
                                                {
                                                    dupNumero += "<br/>";
                                                }
                                                dupNumero += cont++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " " + Parcelas.nDup + " " + (Parcelas.dVenc != "" ? Convert.ToDateTime(Parcelas.dVenc).ToString("dd/MM/yyyy") : "") + " " + string.Format("{0:#,##0.00}", Conversao.StringToDouble(Parcelas.vDup));
                                            }
                                        }
                                        // Only fatPar_123 is filled in this layout. The other
                                        // seven fatPar columns stay unset.
                                        dr["fatPar_123"] = dupNumero;
                                        break;
                                }
                                #endregion

                            }
                        }
                    }
                }
                // The parcelas row is added whatever the layout and whether or not any instalment
                // text was built.
                dadosDanfe.Tables["parcelas"].Rows.Add(dr);
                // The rodape row carries the service tax totals, and it is added even when they
                // are absent.
                dr = dadosDanfe.Tables["rodape"].NewRow();
                {
                    dr["tipo"] = 1;
                    // The service totals are filled only when ISSQNtot exists. The footer's
                    // baseCalculoICMS column carries the ISS base.
                    if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                    {
                        dr["nutIM"] = NFeProc.NFe.infNFe.emit.IM;
                        // The service total, ISS base and ISS value are parsed and printed with
                        // two decimals under pt-BR, like the header totals.
                        dr["nutValorTotalServicos"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                        dr["baseCalculoICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                        dr["nutValorISSQN"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                    }
                }
                // A note without ISSQNtot still adds a footer row that holds only tipo.
                dadosDanfe.Tables["rodape"].Rows.Add(dr);
                // The transportador row takes freight mode, carrier identity, the main vehicle and
                // the joined volume columns.
                dr = dadosDanfe.Tables["transportador"].NewRow();
                {
                    dr["tipo"] = 1;
                    // CondicaoVenda starts empty, so a freight mode not covered by the switch
                    // below prints an empty ModFrete.
                    CondicaoVenda = "";

                    /* Determina Responsavel pela Entrega */
                    
                    switch (NFeProc.NFe.infNFe.transp.modFrete)
                    {
                        // Each freight mode label is its digit followed by a dash and a text, and
                        // the four listed values are the only ones mapped.
                        case TNFeInfNFeTranspModFrete.Item0:
                            CondicaoVenda = "0-EMITENTE";
                            break;
                        case TNFeInfNFeTranspModFrete.Item1:
                            CondicaoVenda = "1-DESTINATÁRIO";
                            break;
                        case TNFeInfNFeTranspModFrete.Item2:
                            CondicaoVenda = "2-REMETENTE";
                            break;
                        case TNFeInfNFeTranspModFrete.Item9:
                            CondicaoVenda = "9-SEM FRETE";
                            break;
                    }
                    dr["ModFrete"] = CondicaoVenda;

                    // The carrier's name, document, address, city, state and registration are set
                    // only when transporta exists. Otherwise those columns stay unset.
                    if (NFeProc.NFe.infNFe.transp.transporta != null)
                    {
                        dr["emitente_RazaoSocial"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                        // If the carrier has no CNPJ/CPF, the document column stays empty instead
                        // of being formatted.
                        if (NFeProc.NFe.infNFe.transp.transporta.Item!= null)
                        {
                            // CNPJCPF is overwritten a third time, now with the carrier's
                            // document, and then formatted by the same 14-character length rule.
                            CNPJCPF =  NFeProc.NFe.infNFe.transp.transporta.Item;
                            dr["auxiliar_FisicaJuridica"] = CNPJCPF.Trim().Length >= 14 ? Conversao.StringToCNPJ(CNPJCPF) : Conversao.StringToCPF(CNPJCPF);
                        }
                        // The carrier's address is copied as a single text field, xEnder, unlike
                        // the recipient's address, which is assembled from parts.
                        dr["transp_endereco"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                        dr["emitente_Cidade"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                        // With XmlSerializer, UF has meaning only when UFSpecified is true.
                        // Otherwise the state column is left unset.
                        if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                        {
                            dr["emitente_UnidadeFederativa"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.SIGLA2);
                        }
                        // The carrier's registration is copied whether or not UF was specified.
                        dr["emitente_IncrEstadual"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                    }
                    // Only the first transport choice element is checked. The vehicle columns are
                    // filled only when it is veicTransp, and trailers are handled in the remarks
                    // block.
                    if (NFeProc.NFe.infNFe.transp.Items != null)
                    {
                        // The first element name is read whenever Items is not null. An empty
                        // array therefore throws at index 0, and that error is wrapped by the
                        // catch block like any other.
                        if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == ItemsChoiceType5.veicTransp)
                        {
                            // The entry is cast to TVeiculo, and its plate, RNTC and state go into
                            // separate columns. The trailers instead go into the remarks as one
                            // text.
                            dr["transp_placa"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                            dr["transp_rntc"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                            dr["transp_uf_veic"] = Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF, Conversao.dropDownListTipoDado.SIGLA2);
                        }
                    }
                    // xMarca, xNumeracao, xQtdVolume and xNatureza still hold instalment text from
                    // the parcelas section, so they must be cleared before volumes are joined.
                    // Each field is joined in the same order, so the n-th entry of every column
                    // describes the same volume.
                    if (NFeProc.NFe.infNFe.transp.vol != null)
                    {
                        xQtdVolume = "";
                        xNatureza = "";
                        xMarca = "";
                        xNumeracao = "";
                        pesoBruto = "";
                        pesoLiquido = "";
                        foreach(TNFeInfNFeTranspVol item in NFeProc.NFe.infNFe.transp.vol)
                        {
                            // Each volume adds one "; "-terminated entry per column, and null
                            // fields concatenate as empty text. Two volumes with qVol "1" and "2"
                            // give "1; 2; " in transp_quantidade.
                            xQtdVolume += item.qVol + "; ";
                            xNatureza += item.esp + "; ";
                            xMarca += item.marca + "; ";
                            xNumeracao += item.nVol + "; ";
                            // The gross and net weights are the only volume fields that are parsed
                            // and formatted. The other four are copied as text.
                            pesoBruto += String.Format("{0:#,##0.00}", Conversao.StringToDouble(item.pesoB)) + "; ";
                            pesoLiquido += String.Format("{0:#,##0.00}", Conversao.StringToDouble(item.pesoL)) + "; ";
                        }
                        // The volume columns are written only inside the vol check. Without
                        // volumes, these six columns stay unset.
                        dr["transp_marca"] = xMarca;
                        dr["transp_numero"] = xNumeracao;
                        dr["transp_quantidade"] = xQtdVolume;
                        dr["transp_natureza"] = xNatureza;
                        dr["transp_peso_bruto"] = pesoBruto;
                        dr["transp_peso_liquido"] = pesoLiquido;
                    }
                }
                // The transport row is added before the products loop begins.
                dadosDanfe.Tables["transportador"].Rows.Add(dr);
                // One produtos row is created for each det entry, in document order. det must not
                // be null.
                foreach (TNFeInfNFeDet item in NFeProc.NFe.infNFe.det)
                {
                    // A new row is created for each item, and Rows.Add runs only after the item's
                    // description text is complete. An empty det array gives a dataset with no
                    // product rows.
                    dr = dadosDanfe.Tables["produtos"].NewRow();
                    {
                        dr["tipo"] = 1;
                        dr["codigo"] = item.prod.cProd;
                        dr["infProd"] = item.prod.xProd;
                        // The CFOP is printed through the single-argument EnumToString overload,
                        // unlike the other enum fields, which pass a mode.
                        dr["cfop"] = Conversao.EnumToString(item.prod.CFOP);
                        dr["ncmProduto"] = item.prod.NCM;
                        dr["unidadeMedida"] = item.prod.uCom;
                        // Quantity and unit price go through FormatarNumero instead of the fixed
                        // two-decimal pattern used for the item total on the next line.
                        dr["quantidadeProduto"] = FormatarNumero(item.prod.qCom);
                        dr["valorUnitario"] = FormatarNumero(item.prod.vUnCom);
                        dr["valorProtudos"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(item.prod.vProd));
                        // The discount is copied as raw text, unlike the formatted monetary
                        // columns.
                        dr["valorDesconto"] = item.prod.vDesc;
                        // xMarca and dt are cleared for each item because they act as the flags
                        // for the ST note further down. dt is set only by the branches that assign
                        // valorICMSST. In those branches xMarca is overwritten with the formatted
                        // ST base, replacing the origin code put there first.
                        xMarca = "";
                        dt = "";
                        // Only Items[0] is checked for ICMS and only Items[1] for IPI. A different
                        // order in the tax items leaves those columns empty.
                        if (item.imposto.Items[0].GetType() == typeof(TNFeInfNFeDetImpostoICMS))
                        {
                            // Each ICMS group type is matched exactly with GetType(). A group type
                            // not listed here leaves cst and the ICMS columns unset for this item.
                            if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                            {
                                // In every ICMS branch the origin code is read first and kept in
                                // xMarca, then cst is that origin followed by the CST or CSOSN
                                // text. For example, an origin rendered as "0" and a CST rendered
                                // as "10" give "010".
                                xMarca = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.VALOR);
                                dr["cst"] = xMarca + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.VALOR);
                                dr["baseCalculoICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                                dr["aliqICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                                dr["valorICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                            }
                            else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                            {
                                // ICMS10 is the first branch that sets both ST values. The
                                // assignments inside the expressions put the same formatted text
                                // into the row and into dt and xMarca, which feed the ST note
                                // after the chain.
                                xMarca = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.VALOR);
                                dr["cst"] = xMarca + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.VALOR);
                                dr["baseCalculoICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                                dr["aliqICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                                dr["valorICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                                dr["valorICMSST"] = (dt = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST)));
                                dr["baseCalculoICMSST"] = (xMarca = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST)));
                            }
                            else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                            {
                                // ICMS20 fills base, rate and value, but not the ST columns. dt
                                // stays "" and the ST note is skipped for this item.
                                xMarca = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.VALOR);
                                dr["cst"] = xMarca + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.VALOR);
                                dr["baseCalculoICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                                dr["aliqICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                                dr["valorICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                            }
                            else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                            {
                                // ICMS30 sets only cst and the two ST columns. The item's own ICMS
                                // base, rate and value stay unset.
                                xMarca = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.VALOR);
                                dr["cst"] = xMarca + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.VALOR);
                                dr["valorICMSST"] = (dt = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST)));
                                dr["baseCalculoICMSST"] = (xMarca = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST)));
                            }
                            else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                            {
                                // ICMS40 sets only cst. All ICMS and ST value columns stay blank.
                                xMarca = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.VALOR);
                                dr["cst"] = xMarca + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.VALOR);
                            }
                            else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                            {
                                // ICMS51 fills base, rate and value, with no ST columns.
                                xMarca = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.VALOR);
                                dr["cst"] = xMarca + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.VALOR);
                                dr["baseCalculoICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                                dr["aliqICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                                dr["valorICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                            }
                            else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                            {
                                // ICMS60 sets only cst. No ICMS or ST amounts are printed for it
                                // here.
                                xMarca = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.VALOR);
                                dr["cst"] = xMarca + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.VALOR);
                            }
                            else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                            {
                                // ICMS70 fills the full set: own base, rate and value, plus the ST
                                // value and base that also feed the ST note.
                                xMarca = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.VALOR);
                                dr["cst"] = xMarca + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.VALOR);
                                dr["baseCalculoICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                                dr["aliqICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                                dr["valorICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                                dr["valorICMSST"] = (dt = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST)));
                                dr["baseCalculoICMSST"] = (xMarca = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST)));
                            }
                            else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                            {
                                // ICMS90 fills the same columns as ICMS70, through the same
                                // pattern.
                                xMarca = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.VALOR);
                                dr["cst"] = xMarca + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.VALOR);
                                dr["baseCalculoICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                                dr["aliqICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                                dr["valorICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                                dr["valorICMSST"] = (dt = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST)));
                                dr["baseCalculoICMSST"] = (xMarca = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST)));
                            }
                            else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSPart))
                            {
                                // ICMSPart fills the own ICMS columns and the ST pair in the same
                                // way as ICMS70 and ICMS90.
                                xMarca = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.VALOR);
                                dr["cst"] = xMarca + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.VALOR);
                                dr["baseCalculoICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
                                dr["aliqICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
                                dr["valorICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                                dr["valorICMSST"] = (dt = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST)));
                                dr["baseCalculoICMSST"] = (xMarca = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST)));

                            }
                            else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSST))
                            {
                                // ICMSST sets only cst, with no amounts.
                                xMarca = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.VALOR);
                                dr["cst"] = xMarca + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.VALOR);
                            }
                            else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN101))
                            {
                                // Simples Nacional groups carry CSOSN instead of CST. The printed
                                // code is still origin plus that code, in the same cst column.
                                xMarca = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.VALOR);
                                dr["cst"] = xMarca + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.VALOR);
                            }
                            else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN102))
                            {
                                // SN102 sets only cst, formed from origin and CSOSN.
                                xMarca = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.VALOR);
                                dr["cst"] = xMarca + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.VALOR);
                            }
                            else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN201))
                            {
                                // SN201 sets only cst here. No amounts are read from this group.
                                xMarca = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.VALOR);
                                dr["cst"] = xMarca + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.VALOR);
                            }
                            else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN202))
                            {
                                // SN202 sets only cst, formed from origin and CSOSN.
                                xMarca = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.VALOR);
                                dr["cst"] = xMarca + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.VALOR);
                            }
                            else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN500))
                            {
                                // SN500 sets only cst, formed from origin and CSOSN.
                                xMarca = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.VALOR);
                                dr["cst"] = xMarca + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.VALOR);
                            }
                            else if (((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN900))
                            {
                                // SN900 is the only Simples Nacional group that fills amounts: own
                                // base, rate and value, plus the ST pair.
                                xMarca = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.VALOR);
                                dr["cst"] = xMarca + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.VALOR);
                                dr["baseCalculoICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBC));
				                dr["aliqICMS"]        = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).pICMS));
				                dr["valorICMS"]       = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMS));
                                dr["valorICMSST"] = (dt = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vICMSST)));
                                dr["baseCalculoICMSST"] = (xMarca = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)item.imposto.Items[0]).Item).vBCST)));
                            }
                        }
                        // The length check keeps Items[1] from being read when the item carries
                        // only one tax group.
                        if (item.imposto.Items.Length > 1)
                        {
                            // IPI columns are filled only for the taxed IPI group. A non-taxed IPI
                            // group or a missing second item leaves them blank.
                            if (item.imposto.Items[1].GetType() == typeof(TNFeInfNFeDetImpostoIPI))
                            {
                                // The IPI group is matched exactly with GetType() against the
                                // taxed type, and only then are vIPI and the rate read.
                                if (((TNFeInfNFeDetImpostoIPI)item.imposto.Items[1]).Item.GetType() == typeof(TNFeInfNFeDetImpostoIPIIPITrib))
                                {
                                    dr["valorIPI"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)item.imposto.Items[1]).Item).vIPI));
                                    // The choice names are checked for null before index 0 is
                                    // read. A taxed IPI group without them prints vIPI and no
                                    // rate.
                                    if (((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)item.imposto.Items[1]).Item).ItemsElementName != null)
                                    {
                                        // The rate is printed from Items[1] only when the first
                                        // choice element is vBC. Other layouts leave aliqIPI
                                        // blank.
                                        if (((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)item.imposto.Items[1]).Item).ItemsElementName[0] == ItemsChoiceType.vBC)
                                        {
                                            // When the first choice is vBC, Items[1] is taken as
                                            // the rate, in a layout where the base comes first and
                                            // the rate second.
                                            dr["aliqIPI"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)item.imposto.Items[1]).Item).Items[1]));
                                        }
                                    }
                                }
                            }
                        }
                        // The ST note is added only when a branch set both ST values and neither
                        // formats to "0,00". For branches without ST, such as ICMS00, xMarca still
                        // holds the origin code but dt stays empty, so nothing is added. Example:
                        // base "150,00" and value "27,00" append "BC.ICMS.ST R$ 150,00 - VALOR
                        // ICMS ST R$ 27,00".
                        if (xMarca != "")
                        {
                            if (dt != "")
                            {
                                if (xMarca != "0,00")
                                {
                                    if (dt != "0,00")
                                    {
                                        // The ST note is appended directly after the current
                                        // description text, with no space or semicolon before
                                        // "BC.ICMS.ST".
                                        dr["infProd"] = dr["infProd"] + "BC.ICMS.ST R$ " + xMarca + " - VALOR ICMS ST R$ " + dt;
                                    }
                                }
                            }
                        }
                        // Unit prices are compared as text, not as numbers. Any difference in how
                        // the two values are written adds the taxable unit price and unit to the
                        // description.
                        if (item.prod.vUnCom != item.prod.vUnTrib)
                        {
                            // The comparison is textual, so "10.0000" and "10.00" count as
                            // different and add " V.UNIT: R$ 10,00 " followed by the taxable unit.
                            dr["infProd"] = dr["infProd"] + " V.UNIT: R$ " + String.Format("{0:#,##0.00}", Conversao.StringToDouble(item.prod.vUnTrib)) + " " + item.prod.uTrib;
                        }
                        if (!string.IsNullOrWhiteSpace(item.prod.xPed))
                        {
                            // The order number follows whatever the description already holds,
                            // with only a leading space.
                            dr["infProd"] = dr["infProd"] + " Pedido: " + item.prod.xPed;
                        }
                        // When the order item number appears without an order number, "; " is
                        // added first to separate it from the text before.
                        if (!string.IsNullOrWhiteSpace(item.prod.nItemPed))
                        {
                            if (string.IsNullOrWhiteSpace(item.prod.xPed))
                            {
                                // With nItemPed "3" and no xPed, the description gains "; " and
                                // then " Item Ped: 3". With an order number present, " Item Ped:
                                // 3" follows the order number directly.
                                dr["infProd"] = dr["infProd"] + "; ";
                            }
                            // The order item number is copied as text, after a leading space.
                            dr["infProd"] = dr["infProd"] + " Item Ped: " + item.prod.nItemPed;
                        }
                        if (item.infAdProd != null)
                        {
                            if (item.infAdProd.Trim() != "")
                            {
                                // Additional product info is added after "; ", with its pipes
                                // turned into "; ", the same way the header remarks are treated.
                                dr["infProd"] = dr["infProd"] + "; " + item.infAdProd.Replace("|", "; ");
                            }
                        }
                        // The first element decides how the whole array is read. The foreach casts
                        // every element to the medicine type, so an array mixing other types would
                        // throw an InvalidCastException.
                        if (item.prod.Items != null)
                        {
                            // The first element is compared exactly with GetType(). Only a
                            // medicine first element starts the loop.
                            if (item.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                            {
                                foreach (TNFeInfNFeDetProdMed itemProdMed in item.prod.Items)
                                {
                                    // The text for each lot depends on a comparison of the
                                    // emitter's document with a fixed literal. On a match only
                                    // lot, quantity and manufacture date are added. Otherwise
                                    // validity and the maximum price are added too.
                                    if (NFeProc.NFe.infNFe.emit.Item == "00000000000000")
                                    {
                                        // The manufacture date is parsed under pt-BR and printed
                                        // day first. A value that cannot be parsed throws, and the
                                        // catch block wraps it.
                                        dr["infProd"] = dr["infProd"] + " Lote: " + itemProdMed.nLote +
                                            " Quantidade: " + String.Format("{0:#,##0.00}", Conversao.StringToDouble(itemProdMed.qLote)) +
                                            " Fabricação: " + Convert.ToDateTime(itemProdMed.dFab).ToString("dd/MM/yyyy");
                                    }
                                    else
                                    {
                                        // Every lot in the array adds its own text in array order,
                                        // each segment starting with " Lote: ".
                                        dr["infProd"] = dr["infProd"] + " Lote: " + itemProdMed.nLote +
                                            " Quantidade: " + String.Format("{0:#,##0.00}", Conversao.StringToDouble(itemProdMed.qLote)) +
                                            " Fabricação: " + Convert.ToDateTime(itemProdMed.dFab).ToString("dd/MM/yyyy") +
                                            " Validade: " + Convert.ToDateTime(itemProdMed.dVal).ToString("dd/MM/yyyy") +
                                            " Preco Maximo Consumidor: " + String.Format("{0:#,##0.00}", Conversao.StringToDouble(itemProdMed.vPMC));
                                    }
                                }
                            }
                        }
                        // Vehicle details come only from the first element of prod.Items.
                        if (item.prod.Items != null)
                        {
                            if (item.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                            {
                                // Only the first element is cast to the vehicle type. A vehicle in
                                // a later position of prod.Items is not printed.
                                TNFeInfNFeDetProdVeicProd veicProd = (TNFeInfNFeDetProdVeicProd)item.prod.Items[0];
                                // The three texts start empty, so the switches below can leave
                                // them empty.
                                string tipoOperacao = "";
                                string restricao = "";
                                string condicaoVeiculo = "";
                                // The three switches have no default case. A value not listed
                                // leaves its text empty in the description.
                                switch (veicProd.condVeic)
                                {
                                    // The condition codes 1 to 3 map to finished, unfinished and
                                    // semi-finished labels.
                                    case TNFeInfNFeDetProdVeicProdCondVeic.Item1:
                                        condicaoVeiculo = "ACABADO";
                                        break;
                                    case TNFeInfNFeDetProdVeicProdCondVeic.Item2:
                                        condicaoVeiculo = "INACABADO";
                                        break;
                                    case TNFeInfNFeDetProdVeicProdCondVeic.Item3:
                                        condicaoVeiculo = "SEMI ACABADO";
                                        break;
                                }
                                switch (veicProd.tpOp)
                                {
                                    // The four operation codes each map to a fixed label. Any
                                    // other value leaves tipoOperacao empty.
                                    case TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                        tipoOperacao = "CONCESSIONÁRIA (VENDA DIRETA)";
                                        break;
                                    case TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                        tipoOperacao = "CONSORCIO OU CONSÓRCIO INTERNO DA CONCESSIONÁRIA DE VEÍCULOS";
                                        break;
                                    case TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                        tipoOperacao = "ENTRE CONCESSIONÁRIAS";
                                        break;
                                    case TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                        tipoOperacao = "2 - OUTROS";
                                        break;
                                }
                                switch (veicProd.tpRest)
                                {
                                    // The restriction codes 0 to 4 and 9 each map to a fixed
                                    // label. Any other value leaves restricao empty.
                                    case TNFeInfNFeDetProdVeicProdTpRest.Item0:
                                        restricao = "NÃO HÁ RESTRIÇÃO";
                                        break;
                                    case TNFeInfNFeDetProdVeicProdTpRest.Item1:
                                        restricao = "ALIENAÇÃO FIDUCIÁRIA";
                                        break;
                                    case TNFeInfNFeDetProdVeicProdTpRest.Item2:
                                        restricao = "ARRENDAMENTO MERCANTIL";
                                        break;
                                    case TNFeInfNFeDetProdVeicProdTpRest.Item3:
                                        restricao = "RESERVA DE DOMÍNIO";
                                        break;
                                    case TNFeInfNFeDetProdVeicProdTpRest.Item4:
                                        restricao = "PENHOR DE VEÍCULOS";
                                        break;
                                    case TNFeInfNFeDetProdVeicProdTpRest.Item9:
                                        restricao = "ALIENAÇÃO FIDUCIÁRIA/ARRENDAMENTO MERCANTIL";
                                        break;
                                }
                                // The vehicle block adds labelled raw field values piece by piece.
                                // Nothing here is parsed, formatted or checked for null, so a null
                                // field adds only its label.
                                dr["infProd"] = dr["infProd"] + " TP. VEIC.: " + veicProd.tpVeic + " Ano Modelo: " + veicProd.cMod;
                                dr["infProd"] = dr["infProd"] + " Ano Fabricação: " + veicProd.anoFab + " Ano Modelo: " + veicProd.anoMod;
                                dr["infProd"] = dr["infProd"] + " Chassi: " + veicProd.chassi + "; NÚMERO DO MOTOR: " + veicProd.nMotor;
                                dr["infProd"] = dr["infProd"] + " Serie: " + veicProd.nSerie + "; CAPAC. MAXIMO TRAÇÃO: " + veicProd.CMT +
                                    "; POTENCIA KW: " + veicProd.pot + "; CILINDRADAS CC: " + veicProd.cilin;
                                // The net and gross weights are copied as text here, unlike the
                                // volume weights in the transport section, which are formatted.
                                dr["infProd"] = dr["infProd"] + "; P.LIQ.: " + veicProd.pesoL + "; P.BRT: " + veicProd.pesoB;
                                dr["infProd"] = dr["infProd"] + "; COMBUSTÍVEL: " + veicProd.tpComb + " KM: " + veicProd.dist;
                                dr["infProd"] = dr["infProd"] + "; Código Cor: " + veicProd.cCor + " Cor: " + veicProd.xCor +
                                    "; Código Cor Denartrandarmarmitrandatran: " + veicProd.cCorDENATRAN;
                                // The condition text from the first switch goes in here. The other
                                // two switch results follow in the next two lines.
                                dr["infProd"] = dr["infProd"] + "; Condição do VEIC.: " + condicaoVeiculo + " Renavam: " + veicProd.VIN + " TP. PINTURA: " + veicProd.tpPint;
                                dr["infProd"] = dr["infProd"] + "; ESP. VEIC: " + veicProd.espVeic + " TP. OPERAÇÃO " + tipoOperacao;
                                dr["infProd"] = dr["infProd"] + "; LOTAÇÃO " + veicProd.lota + " RESTRIÇÃO " + restricao;
                            }
                        }
                    }
                    // The row is added only after all of the item's text has been appended. An
                    // exception in any earlier step leaves this item's row out, and the catch
                    // block wraps the error.
                    dadosDanfe.Tables["produtos"].Rows.Add(dr);
                }
            }
            catch (Exception Erro)
            {
                // Any failure is rethrown as an EvbeRen with the method name and a Portuguese
                // message. A partly filled dataset is never returned.
                throw new EvbeRen("VallaTro.geraDanfeDataSet(...)", Erro, "Erro ao gerar os dados do DANFE.", "VallaTro", "geraDanfeDataSet");
            }
            // The return is reached only when every section and every item finished without an
            // exception.
            return dadosDanfe;
        }
    }
}
