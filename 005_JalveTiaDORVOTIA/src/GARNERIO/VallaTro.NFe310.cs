/*
 * Builds the data set behind a DANFE report from one processed NF-e (a TNfeProc) by filling the
 * tables of a dsDanfe in a fixed order. Tabela1 gets the header, key, totals and free-text
 * observations. Tabela2 gets the recipient, Tabela3 the payment and invoice data, Tabela4 the
 * installment columns, Tabela5 the ISSQN totals and Tabela6 the carrier and volumes, each with one
 * row. Tabela7 gets one row per product line. The thread culture is switched to pt-BR first, so
 * every N2 amount and date string below uses Brazilian separators. The locals dr and sValor are
 * reused from section to section, and any exception is rethrown wrapped in EvbeRen.
 */
using System;
using System.Data;
using System.Globalization;
using Modelos;
using EnotaNFe.Modelos.MSEFAZ.PL_008d;
using QuaneVia;
using TNfeProc = EnotaNFe.Modelos.MSEFAZ.PL_008d.TNfeProc;
using TNFeInfNFeDet = EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDet;
using TNFeInfNFeCobrDup = EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeCobrDup;
using TNFeInfNFeTranspVol = EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeTranspVol;
using ItemsChoiceType5 = EnotaNFe.Modelos.MSEFAZ.PL_008d.ItemsChoiceType5;
using TNFeInfNFeIdeIndPag = EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeIdeIndPag;
using TNFeInfNFeIdeTpImp = EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeIdeTpImp;
using TNFeInfNFeTranspModFrete = EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeTranspModFrete;

namespace JalveTia.DORVOTIA.GARNERIO
{
    /// <summary>
    /// Classe para geração de relatórios DANFE de notas fiscais eletrônicas
    /// </summary>
    public partial class VallaTro
    {
        /// <summary>
        /// Returns a new dsDanfe. Tabela1 to Tabela6 each receive one row and Tabela7 one row per
        /// det entry. logotipo is stored in the header row as given. cliente may be null, which
        /// only selects the plain canhoto label.
        /// </summary>
        public static dsDanfe geraDanfeDataSet( TNfeProc NFeProc, byte[] logotipo, TClienteWebR cliente )
        {
            // objDataSet is created inside the try but returned after it; the catch always throws,
            // so the return is reached only on success.
            dsDanfe objDataSet;                
            // dr points at the row being filled; each section replaces it with a fresh NewRow of
            // its own table before use.
            DataRow dr;
            // sValor is scratch text for several sections in turn; after the transport block it
            // still holds the observation text until the recipient section overwrites it.
            string sValor;

            try
            {
                
                string documento;
                int ctrl;
                string tmpId;
                // ctrlId ends up as an estimate of how many printed lines the observation text
                // needs, compared against 6 further down.
                int ctrlId;
                // ctrlQuebra numbers the installments, from 1, and picks the left or right column
                // by parity.
                int ctrlQuebra;
                string[] linhas;
                int fator;


                objDataSet = new dsDanfe();
                #region Configuração do CurrentCulture
                // The culture is replaced only when its name differs from pt-BR, and the change
                // stays on the calling thread after this method returns. The "0,00" comparison for
                // product lines relies on this culture.
                if ( System.Threading.Thread.CurrentThread.CurrentCulture.Name != "pt-BR" )
                {
                    // The formatting culture comes from CreateSpecificCulture; the UI culture is
                    // set separately, so both report pt-BR afterwards.
                    System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture( "pt-BR" );
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo( "pt-BR" );
                }
                #endregion
                //
                // Sessão de montagem Header do DANFE
                //
                dr = objDataSet.Tables[ "Tabela1" ].NewRow();
                // emit.Item holds either a CNPJ or a CPF. A trimmed length of 14 or more picks
                // CNPJ formatting and anything shorter picks CPF, so an 11-digit value goes to
                // StringToCPF. The untrimmed value is passed on.
                sValor = NFeProc.NFe.infNFe.emit.Item;
                dr[ "txbEmitCNPJ" ] = ( sValor.Trim().Length >= 14 ? Conversao.StringToCNPJ( sValor ) : Conversao.StringToCPF( sValor ) );
                dr[ "lblEmitIE" ] = NFeProc.NFe.infNFe.emit.IE;
                dr[ "lblEmitIEST" ] = NFeProc.NFe.infNFe.emit.IEST;
                dr[ "txbEmitNome" ] = NFeProc.NFe.infNFe.emit.xNome;
                dr[ "txbEndEmit" ] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // The street number gets a leading ", " only when it is not blank, so an empty
                // number adds nothing after the street name.
                dr[ "txbEndEmit2" ] = ( NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "" );
                dr[ "txbEndEmit3" ] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                dr[ "txbEndEmit4" ] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                dr[ "txbEndEmit5" ] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                dr[ "txbEndEmit6" ] = Conversao.EnumToString( NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.Acronimo );
                // A null CEP and a blank CEP both give an empty cell; only a non-blank value is
                // formatted.
                dr[ "txbEndEmit7" ] = ( NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? ( NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? Conversao.StringToCEP( NFeProc.NFe.infNFe.emit.enderEmit.CEP ) : "" ) : "" );
                // The phone gets the "Fone/Fax: " prefix only when present and non-blank;
                // otherwise the cell is empty.
                dr[ "txbEndEmit8" ] = ( NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? ( NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Fone/Fax: " + Conversao.StringToTelefone( NFeProc.NFe.infNFe.emit.enderEmit.fone ) : "" ) : "" );
                // The SVC wording is used only when cliente is not null and at least one of the
                // three ListaAplicacoes lookups is non-null; every other case, including a null
                // cliente, gets the plain label.
                dr[ "txbLabelCanhoto" ] = ( ( cliente != null ) && ( cliente.ListaAplicacoes[ "SVCAN" ] != null || cliente.ListaAplicacoes[ "SVCRS" ] != null || cliente.ListaAplicacoes[ "SVRS" ] != null ) ? "DOCUMENTO AUXILIAR INDICATIVO DE VALORES TOTAIS - SVC" : "DOCUMENTO AUXILIAR INDICATIVO DE VALORES TOTAIS" );
                // Every table row built here sets ctrl to 1.
                dr[ "ctrl" ] = 1;
                // nNF is left-padded with zeros to nine digits before it is split into three
                // groups. For example "1234" becomes "000001234" and then "000.001.234". A value
                // longer than nine characters keeps only its first nine in the label.
                tmpId = NFeProc.NFe.infNFe.ide.nNF.PadLeft( 9, '0' );
                dr[ "cNF_LabelCanhoto" ] = ( tmpId.Substring( 0, 3 ) + "." + tmpId.Substring( 3, 3 ) + "." + tmpId.Substring( 6, 3 ) );
                // The series is padded to three digits, so "1" is shown as "001".
                dr[ "serieNF" ] = NFeProc.NFe.infNFe.ide.serie.PadLeft( 3, '0' );
                dr[ "txbTpAmbiente" ] = Conversao.EnumToString( NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.Somenteid );
                dr[ "txbTpNFe" ] = Conversao.EnumToString( NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.Somenteid );
                dr[ "tpNF" ] = Conversao.EnumToString( NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.Somenteid );
                // The protocol cell stays empty when there is no protNFe. Otherwise it is the
                // protocol number, a dash, and dhRecbto reformatted as day/month/year with time.
                // DateTime.Parse converts a timestamp that carries an offset to the machine's
                // local time.
                dr[ "txbProtocolo" ] = NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " - " + DateTime.Parse( NFeProc.protNFe.infProt.dhRecbto ).ToString( "dd/MM/yyyy HH:mm:ss" );
                // The string from GerarChave is spaced by inserting a blank at 4, 9, 14 … 39. Each
                // step is offset by five, the four characters plus the blank inserted just before.
                // A 44-character value gets eight blanks: eight groups of four, then its last
                // twelve characters in one run. Any value shorter than 39 characters makes Insert
                // throw, which ends in the catch block.
                documento = GerarChave( NFeProc.NFe );
                for ( ctrl = 4; ctrl < 42; ctrl += 5 )
                {
                    documento = documento.Insert( ctrl, " " );
                }
                dr[ "txbCampoBarraCabe" ] = documento;
                dr[ "txbNatOp" ] = NFeProc.NFe.infNFe.ide.natOp;
                dr[ "txbEmissao" ] = DateTime.Parse( NFeProc.NFe.infNFe.ide.dhEmi ).ToString( "dd/MM/yyyy HH:mm:ss" );
                dr[ "txbEntrada" ] = String.IsNullOrWhiteSpace( NFeProc.NFe.infNFe.ide.dhSaiEnt ) ? "" : Convert.ToDateTime( NFeProc.NFe.infNFe.ide.dhSaiEnt ).ToString( "dd/MM/yyyy" );
                dr[ "txbEntradaHora" ] = String.IsNullOrWhiteSpace( NFeProc.NFe.infNFe.ide.dhSaiEnt ) ? "" : Convert.ToDateTime( NFeProc.NFe.infNFe.ide.dhSaiEnt ).ToString( "HH:mm:ss" );
                // Every "NFe" in Id is removed before grouping. Blanks go in at 4, 9 … 49, ten in
                // all, so 44 digits print as eleven groups of four.
                documento = ( NFeProc.NFe.infNFe.Id ).Replace( "NFe", "" );
                for ( ctrl = 4; ctrl < 50; ctrl += 5 )
                {
                    documento = documento.Insert( ctrl, " " );
                }
                dr[ "txbChaveAcesso" ] = documento;
                // Each total is converted by StringToDouble and then formatted with N2 under
                // pt-BR. A value that converts to 1234.5 prints as "1.234,50".
                dr[ "txbBaseCalc" ] = $"{Conversao.StringToDouble( NFeProc.NFe.infNFe.total.ICMSTot.vBC ):N2}";
                dr[ "txbICMS" ] = $"{Conversao.StringToDouble( NFeProc.NFe.infNFe.total.ICMSTot.vICMS ):N2}";
                dr[ "txb_bcSt" ] = $"{Conversao.StringToDouble( NFeProc.NFe.infNFe.total.ICMSTot.vBCST ):N2}";
                dr[ "txb_st" ] = $"{Conversao.StringToDouble( NFeProc.NFe.infNFe.total.ICMSTot.vST ):N2}";
                dr[ "txbVlrTotalProdutos" ] = $"{Conversao.StringToDouble( NFeProc.NFe.infNFe.total.ICMSTot.vProd ):N2}";
                dr[ "txbVlrFrete" ] = $"{Conversao.StringToDouble( NFeProc.NFe.infNFe.total.ICMSTot.vFrete ):N2}";
                dr[ "txbVlrSeguro" ] = $"{Conversao.StringToDouble( NFeProc.NFe.infNFe.total.ICMSTot.vSeg ):N2}";
                dr[ "txbDesconto" ] = $"{Conversao.StringToDouble( NFeProc.NFe.infNFe.total.ICMSTot.vDesc ):N2}";
                dr[ "txb_outros" ] = $"{Conversao.StringToDouble( NFeProc.NFe.infNFe.total.ICMSTot.vOutro ):N2}";
                dr[ "txbVlrIPI" ] = $"{Conversao.StringToDouble( NFeProc.NFe.infNFe.total.ICMSTot.vIPI ):N2}";
                dr[ "txbTotalNota" ] = $"{Conversao.StringToDouble( NFeProc.NFe.infNFe.total.ICMSTot.vNF ):N2}";
                // vTotTrib is optional; when it is null or blank the cell stays empty instead of
                // showing 0,00.
                dr[ "txbTotalTrib" ] = ( string.IsNullOrWhiteSpace( NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib ) ? "" : $"{Conversao.StringToDouble( NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib ):N2}" );
                dr[ "imgLogoMarca" ] = logotipo;

                // ctrlId is reset here and then set outright from the line count of the
                // observation text.
                ctrlId = 0;

                //
                // Sessão Dados Transporte
                //
                {
                    // sValor starts empty and collects, in order, the trailer lines, infCpl, the
                    // delivery and pickup addresses and the fiscal observations.
                    sValor = "";

                    // Items and ItemsElementName are parallel arrays: the element name at an index
                    // tells which choice Items holds at that same index. The loop is bounded by
                    // ItemsElementName and assumes Items is at least as long.
                    if ( NFeProc.NFe.infNFe.transp.Items != null )
                    {
                        for ( ctrl = 0; ctrl < NFeProc.NFe.infNFe.transp.ItemsElementName.Length; ctrl++ )
                        {
                            // Only entries tagged reboque are listed here, one line each with
                            // plate, RNTC and state; the veicTransp entry is shown in the carrier
                            // table instead.
                            if ( NFeProc.NFe.infNFe.transp.ItemsElementName[ ctrl ] == ItemsChoiceType5.reboque )
                            {
                                sValor += "Místico placa: " + ( (TVeiculo) ( (object[]) NFeProc.NFe.infNFe.transp.Items )[ ctrl ] ).placa;
                                sValor += " RNTC: " + ( (TVeiculo) ( (object[]) NFeProc.NFe.infNFe.transp.Items )[ ctrl ] ).RNTC;
                                sValor += " UF: " + Conversao.EnumToString( ( (TVeiculo) ( (object[]) NFeProc.NFe.infNFe.transp.Items )[ ctrl ] ).UF, Conversao.dropDownListTipoDado.Acronimo ) + "\n";
                            }
                        }
                    }

                    sValor += ( NFeProc.NFe.infNFe.infAdic != null ? ( NFeProc.NFe.infNFe.infAdic.infCpl != null ? NFeProc.NFe.infNFe.infAdic.infCpl + "\n" : "" ) : "" );
                    // Delivery and pickup addresses use the "<BR>" marker after their heading; it
                    // becomes a line break at the Replace below.
                    sValor += ( NFeProc.NFe.infNFe.entrega != null ? ( "LOCAL DE ENTREGA<BR>" + NFeProc.NFe.infNFe.entrega.xLgr + ", " + NFeProc.NFe.infNFe.entrega.nro + ", " + NFeProc.NFe.infNFe.entrega.xCpl + " - " + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + Conversao.EnumToString( NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.Acronimo ) + "\n" ) : "" );
                    sValor += ( NFeProc.NFe.infNFe.retirada != null ? ( "LOCAL DE RETIRADA<BR>" + NFeProc.NFe.infNFe.retirada.xLgr + ", " + NFeProc.NFe.infNFe.retirada.nro + ", " + NFeProc.NFe.infNFe.retirada.xCpl + " - " + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + Conversao.EnumToString( NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.Acronimo ) + "\n" ) : "" );
                    // The fiscal observation is appended only when both infAdic and infAdFisco are
                    // present, directly after its heading with no separator.
                    sValor += NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "OBSERVAÇÕES FISCO" + NFeProc.NFe.infNFe.infAdic.infAdFisco + "\n" : "" : "";

                    // This Replace has to run after every append above and before the Split.
                    // Otherwise the "<BR>" markers would not count as lines and would be stored in
                    // txbInfAdic as literal text.
                    sValor = sValor.Replace( "<BR>", "\n" );

                    dr[ "txbInfAdic" ] = sValor;

                    linhas = sValor.Split( '\n' );

                    // The starting estimate is the number of line breaks, one less than the pieces
                    // from Split, and a count of exactly one is treated as zero.
                    ctrlId = linhas.Length - 1;

                    if ( ctrlId == 1 )
                    {
                        ctrlId = 0;
                    }

                    // Each piece then adds one more line for every full 120 characters. Take three
                    // lines ending in a newline, one of them 250 characters long. Split gives 4
                    // pieces, a base of 3, plus 250 / 120 = 2, so the estimate is 5 and does not
                    // pass 6.
                    foreach ( string linha in linhas )
                    {
                        fator = ( linha.Length / 120 );
                        ctrlId += fator;
                    }

                    // When the estimate exceeds 6, the same text is also copied to txbInfAdic2;
                    // otherwise that column is left unset in the row.
                    if ( ctrlId > 6 )
                    {
                        dr[ "txbInfAdic2" ] = sValor;
                    }
                }
                // The header row is added only after the observation columns are filled, so
                // Tabela1 always ends with exactly one row.
                objDataSet.Tables[ "Tabela1" ].Rows.Add( dr );

                //
                // Sessão Destinatário
                //
                dr = objDataSet.Tables[ "Tabela2" ].NewRow();
                dr[ "ctrl" ] = 1;
                // The assignment inside the condition stores dest.Item in sValor, overwriting the
                // observation text; the CNPJ or CPF choice follows the same 14-character rule as
                // the issuer.
                dr[ "txbEmitCNPJ" ] = ( ( sValor = NFeProc.NFe.infNFe.dest.Item ).Trim().Length >= 14 ? Conversao.StringToCNPJ( sValor ) : Conversao.StringToCPF( sValor ) );
                dr[ "txbEmitNome" ] = NFeProc.NFe.infNFe.dest.xNome;
                // The recipient address is built into one cell: the street, then ", number" and "
                // - complement" only when those are non-null and non-blank.
                sValor = ( NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "" );
                sValor += ( NFeProc.NFe.infNFe.dest.enderDest.nro != null ? ( NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "" ) : "" );
                sValor += ( NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? ( NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "" ) : "" );
                dr[ "txbEndEmit" ] = sValor;
                dr[ "txbEndEmit4" ] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                dr[ "txbEndEmit5" ] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                dr[ "txbEndEmit6" ] = Conversao.EnumToString( NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.Acronimo );
                // Unlike the issuer's CEP and phone, these are passed straight to Conversao
                // without a null or blank check, so the cell shows whatever those calls return for
                // such input.
                dr[ "txbEndEmit7" ] = Conversao.StringToCEP( NFeProc.NFe.infNFe.dest.enderDest.CEP );
                dr[ "txbEndEmit8" ] = Conversao.StringToTelefone( NFeProc.NFe.infNFe.dest.enderDest.fone );
                dr[ "lblEmitIE" ] = NFeProc.NFe.infNFe.dest.IE;
                objDataSet.Tables[ "Tabela2" ].Rows.Add( dr );

                //
                // Sessão Duplicatas
                //
                dr = objDataSet.Tables[ "Tabela3" ].NewRow();
                dr[ "ctrl" ] = 1;
                // An indPag value outside the three cases leaves the indPag column unset.
                switch ( NFeProc.NFe.infNFe.ide.indPag )
                {
                    case TNFeInfNFeIdeIndPag.Item0:
                        dr[ "indPag" ] = "PAGAMENTO À VISTA";
                        break;

                    case TNFeInfNFeIdeIndPag.Item1:
                        dr[ "indPag" ] = "PAGAMENTO A PRAZO";
                        break;

                    case TNFeInfNFeIdeIndPag.Item2:
                        dr[ "indPag" ] = "OUTROS";
                        break;
                }

                // The invoice number and its three amounts are filled only when both cobr and
                // cobr.fat exist; otherwise Tabela3 carries only ctrl and indPag.
                if ( NFeProc.NFe.infNFe.cobr != null )
                {
                    if ( NFeProc.NFe.infNFe.cobr.fat != null )
                    {
                        dr[ "txbFatNr" ] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        dr[ "txbFatVlrOriginal" ] = $"{Conversao.StringToDouble( NFeProc.NFe.infNFe.cobr.fat.vOrig ):N2}";
                        dr[ "txbDesconto" ] = $"{Conversao.StringToDouble( NFeProc.NFe.infNFe.cobr.fat.vDesc ):N2}";
                        dr[ "txbFatVlrLiquido" ] = $"{Conversao.StringToDouble( NFeProc.NFe.infNFe.cobr.fat.vLiq ):N2}";
                    }
                }
                objDataSet.Tables[ "Tabela3" ].Rows.Add( dr );

                //
                // Sessão Duplicata
                //
                dr = objDataSet.Tables[ "Tabela4" ].NewRow();
                // Installments are split between two column sets: odd positions go to Nr1, Nr2,
                // Venc1 and Valor1, even ones to Nr3, Nr4, Venc2 and Valor2. Every entry ends with
                // a newline, so the four strings of a set stay aligned line by line.
                string strDupNr1 = "";
                string strDupNr2 = "";
                string strDupVenc1 = "";
                string strDupValor1 = "";
                string strDupNr3 = "";
                string strDupNr4 = "";
                string strDupVenc2 = "";
                string strDupValor2 = "";


                dr[ "ctrl" ] = 1;
                sValor = "";

                // The installment columns are filled according to tpImp; a value matching neither
                // case leaves the Tabela4 row with only ctrl set.
                switch ( NFeProc.NFe.infNFe.ide.tpImp )
                {
                    case TNFeInfNFeIdeTpImp.Item1:
                        if ( NFeProc.NFe.infNFe.cobr != null && NFeProc.NFe.infNFe.cobr.dup != null )
                        {
                            // ctrlQuebra is both the label shown and the parity switch, and it is
                            // incremented only inside the branch limited to 24. The loop still
                            // visits every installment, but only the first 24 are printed. With
                            // five installments the left columns read 1/5, 3/5 and 5/5, the right
                            // ones 2/5 and 4/5.
                            ctrlQuebra = 1;

                            foreach ( TNFeInfNFeCobrDup item in NFeProc.NFe.infNFe.cobr.dup )
                            {
                                if ( ctrlQuebra <= 24 )
                                {
                                    if ( ( ctrlQuebra % 2 ) != 0 )
                                    {
                                        // The post-increment prints the current position and then
                                        // advances it; the divisor is the full dup count, so with
                                        // 30 installments the labels run from 1/30 to 24/30.
                                        strDupNr1 += ctrlQuebra++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                        strDupNr2 += item.nDup + "\n";
                                        // An empty dVenc yields an empty line so the columns stay
                                        // aligned. A null dVenc is not equal to "" and reaches
                                        // Convert.ToDateTime, which returns DateTime.MinValue for
                                        // null and prints 01/01/0001.
                                        strDupVenc1 += ( item.dVenc != "" ? Convert.ToDateTime( item.dVenc ).ToString( "dd/MM/yyyy" ) + "\n" : "\n" );
                                        strDupValor1 += $"{Conversao.StringToDouble( item.vDup ):N2}" + "\n";
                                    }
                                    else
                                    {
                                        strDupNr3 += ctrlQuebra++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                        strDupNr4 += item.nDup + "\n";
                                        strDupVenc2 += ( item.dVenc != "" ? Convert.ToDateTime( item.dVenc ).ToString( "dd/MM/yyyy" ) + "\n" : "\n" );
                                        strDupValor2 += $"{Conversao.StringToDouble( item.vDup ):N2}" + "\n";
                                    }
                                }
                            }


                            // All eight columns are written even when a side stayed empty; with a
                            // single installment the right-hand columns hold empty strings.
                            dr[ "txbDupNr1" ] = strDupNr1;
                            dr[ "txbDupNr2" ] = strDupNr2;
                            dr[ "txbDupVenc" ] = strDupVenc1;
                            dr[ "txbDupValor" ] = strDupValor1;
                            dr[ "txbDupNr3" ] = strDupNr3;
                            dr[ "txbDupNr4" ] = strDupNr4;
                            dr[ "txbDupVenc2" ] = strDupVenc2;
                            dr[ "txbDupValor2" ] = strDupValor2;
                        }
                        break;

                    case TNFeInfNFeIdeTpImp.Item2:
                        if ( NFeProc.NFe.infNFe.cobr != null && NFeProc.NFe.infNFe.cobr.dup != null )
                        {
                            ctrlQuebra = 1;
                            foreach ( TNFeInfNFeCobrDup item in NFeProc.NFe.infNFe.cobr.dup )
                            {
                                if ( ctrlQuebra <= 24 )
                                {
                                    if ( strDupNr1.Trim() != "" )
                                    {
                                        strDupNr1 += "\n";
                                    }
                                }
                            }
                            dr[ "txbDupNr1" ] = strDupNr1;
                        }
                        break;
                }

                objDataSet.Tables[ "Tabela4" ].Rows.Add( dr );

                //
                // Sessão Impostos
                //
                dr = objDataSet.Tables[ "Tabela5" ].NewRow();
                dr[ "ctrl" ] = 1;
                // The municipal registration is always copied; the three ISSQN amounts are set
                // only when ISSQNtot exists.
                dr[ "txbISSQNInscMunicipal" ] = NFeProc.NFe.infNFe.emit.IM;
                if ( NFeProc.NFe.infNFe.total.ISSQNtot != null )
                {
                    dr[ "txbISSQNTotalSvcPrest" ] = $"{Conversao.StringToDouble( NFeProc.NFe.infNFe.total.ISSQNtot.vServ ):N2}";
                    dr[ "txbBaseCalc" ] = $"{Conversao.StringToDouble( NFeProc.NFe.infNFe.total.ISSQNtot.vBC ):N2}";
                    dr[ "txbISSQNValor" ] = $"{Conversao.StringToDouble( NFeProc.NFe.infNFe.total.ISSQNtot.vISS ):N2}";
                }
                objDataSet.Tables[ "Tabela5" ].Rows.Add( dr );

                //
                // Sessão Transportadora
                //
                dr = objDataSet.Tables[ "Tabela6" ].NewRow();
                dr[ "ctrl" ] = 1;
                // sValor is cleared first, so a modFrete value outside the four cases leaves
                // fretePorConta as an empty string.
                sValor = "";

                switch ( NFeProc.NFe.infNFe.transp.modFrete )
                {
                    case TNFeInfNFeTranspModFrete.Item0:
                        sValor = "(0) CONTRATAÇÃO DO FRETE POR CONTA DO REMETENTE (CIF)";
                        break;

                    case TNFeInfNFeTranspModFrete.Item1:
                        sValor = "(1) CONTRATAÇÃO DO FRETE POR CONTA DO DESTINATÁRIO (FOB)";
                        break;

                    case TNFeInfNFeTranspModFrete.Item2:
                        sValor = "(2) CONTRATAÇÃO DO FRETE POR CONTA DE TERCEIROS";
                        break;

                    case TNFeInfNFeTranspModFrete.Item3:
                        sValor = "(2) TRANSPORTE PRÓPRIO POR CONTA DO REMETENTE";
                        break;
                }
                dr[ "fretePorConta" ] = sValor;

                // Carrier name, document, address, city and IE are filled only when transporta
                // exists; the document uses the same 14-character CNPJ or CPF rule as above.
                if ( NFeProc.NFe.infNFe.transp.transporta != null )
                {
                    dr[ "txbEmitNome" ] = NFeProc.NFe.infNFe.transp.transporta.xNome;

                    if ( NFeProc.NFe.infNFe.transp.transporta.Item != null )
                    {
                        sValor = NFeProc.NFe.infNFe.transp.transporta.Item;
                        dr[ "txbEmitCNPJ" ] = ( sValor.Trim().Length >= 14 ? Conversao.StringToCNPJ( sValor ) : Conversao.StringToCPF( sValor ) );
                    }
                    dr[ "transpEndereco" ] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    dr[ "txbEndEmit5" ] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                    // UF is an optional serialized enum, so UFSpecified tells whether it was
                    // present; without this test the enum's default would be printed for a carrier
                    // with no state.
                    if ( NFeProc.NFe.infNFe.transp.transporta.UFSpecified )
                    {
                        dr[ "txbEndEmit6" ] = Conversao.EnumToString( NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.Acronimo );
                    }
                    dr[ "lblEmitIE" ] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }

                // Only the first choice element is examined. The vehicle plate, RNTC and state are
                // filled only when that first entry is veicTransp, and trailers at later indexes
                // appear in the observation text instead.
                if ( NFeProc.NFe.infNFe.transp.Items != null )
                {
                    if ( NFeProc.NFe.infNFe.transp.ItemsElementName[ 0 ] == ItemsChoiceType5.veicTransp )
                    {
                        dr[ "transpPlaca" ] = ( (TVeiculo) ( (object[]) NFeProc.NFe.infNFe.transp.Items )[ 0 ] ).placa;
                        dr[ "transpAntt" ] = ( (TVeiculo) ( (object[]) NFeProc.NFe.infNFe.transp.Items )[ 0 ] ).RNTC;
                        dr[ "transpUFVeiculo" ] = Conversao.EnumToString( ( (TVeiculo) ( (object[]) NFeProc.NFe.infNFe.transp.Items )[ 0 ] ).UF, Conversao.dropDownListTipoDado.Acronimo );
                    }
                }


                // Each volume adds one newline-terminated line to all six strings, so the
                // quantity, species, brand, number and both weights of one volume share a line
                // across the columns. Weights are N2-formatted like the totals.
                if ( NFeProc.NFe.infNFe.transp.vol != null )
                {
                    string strQtd = "";
                    string strEsp = "";
                    string strMarca = "";
                    string strNroVol = "";
                    string strPesoBruto = "";
                    string strPesoLiquido = "";

                    foreach ( TNFeInfNFeTranspVol item in NFeProc.NFe.infNFe.transp.vol )
                    {
                        strQtd += item.qVol + "\n";
                        strEsp += item.esp + "\n";
                        strMarca += item.marca + "\n";
                        strNroVol += item.nVol + "\n";
                        strPesoBruto += $"{Conversao.StringToDouble( item.pesoB ):N2}" + "\n";
                        strPesoLiquido += $"{Conversao.StringToDouble( item.pesoL ):N2}" + "\n";
                    }

                    dr[ "transpQtdVols" ] = strQtd;
                    dr[ "transpEspeciesVol" ] = strEsp;
                    dr[ "transpMarcaVol" ] = strMarca;
                    dr[ "transpNrVol" ] = strNroVol;
                    dr[ "transpPesoBruto" ] = strPesoBruto;
                    dr[ "transpPesoLiquido" ] = strPesoLiquido;
                }

                objDataSet.Tables[ "Tabela6" ].Rows.Add( dr );

                //
                // Sessão Produtos e Serviços
                //
                foreach ( TNFeInfNFeDet item in NFeProc.NFe.infNFe.det )
                {
                    // A new Tabela7 row is created per det entry and added at the end of the
                    // iteration, so the report lists items in document order.
                    dr = objDataSet.Tables[ "Tabela7" ].NewRow();
                    dr[ "ctrl" ] = 1;
                    dr[ "txbCodigo" ] = item.prod.cProd;
                    // strDescricao starts as the product name and gathers the ICMS note, tax-unit
                    // note, order reference, item remarks, medicine batches and vehicle data, in
                    // that order, before it is written to txbInfoCompl.
                    string strDescricao = item.prod.xProd;
                    dr[ "txbPrdNCM" ] = item.prod.NCM;
                    dr[ "txbPrdCFOP" ] = Conversao.EnumToString( item.prod.CFOP );
                    dr[ "txbUnd" ] = item.prod.uCom;
                    dr[ "txbQuantidade" ] = FormatarDecimais( item.prod.qCom );
                    dr[ "txbValorUnitario" ] = FormatarDecimais( item.prod.vUnCom );
                    dr[ "txbVlrTotalProdutos" ] = $"{Conversao.StringToDouble( item.prod.vProd ):N2}";
                    // The discount is copied as the raw string, without the N2 formatting used for
                    // the other amounts in this row.
                    dr[ "txbDesconto" ] = item.prod.vDesc;
                    dr[ "txbTotalTrib" ] = ( string.IsNullOrWhiteSpace( item.imposto.vTotTrib ) ? "" : $"{Conversao.StringToDouble( item.imposto.vTotTrib ):N2}" );

                    // Both strings are reset for each item. strPrdBaseCalc first holds the origin
                    // id used as the CST prefix, and branches with ST values then overwrite it
                    // with the formatted vBCST. strValorICMS is set only by branches that carry
                    // vICMSST.
                    string strPrdBaseCalc = "";
                    string strValorICMS = "";
                    // The first tax entry is treated as the ICMS group only when its runtime type
                    // is exactly TNFeInfNFeDetImpostoICMS; any other first entry leaves all ICMS
                    // columns of the row unset.
                    if ( ( (object[]) item.imposto.Items )[ 0 ].GetType() == typeof( TNFeInfNFeDetImpostoICMS ) )
                    {
                        // The concrete ICMS variant is chosen by exact type comparison, one branch
                        // per class. Each branch writes txbPrdCST as the origin id followed by the
                        // CST id; the Simples Nacional branches use CSOSN instead of CST.
                        if ( ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item.GetType() == typeof( TNFeInfNFeDetImpostoICMSICMS00 ) )
                        {
                            // The origin id goes into strPrdBaseCalc only as a temporary to build
                            // the CST text.
                            strPrdBaseCalc = Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMS00) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).orig, Conversao.dropDownListTipoDado.Somenteid );
                            dr[ "txbPrdCST" ] = ( strPrdBaseCalc + Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMS00) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).CST, Conversao.dropDownListTipoDado.Somenteid ) );
                            dr[ "txbBaseCalc" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS00) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vBC ):N2}";
                            dr[ "txbPrdAliqICMS" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS00) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).pICMS ):N2}";
                            dr[ "txbICMS" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS00) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vICMS ):N2}";
                        }
                        else if ( ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item.GetType() == typeof( TNFeInfNFeDetImpostoICMSICMS10 ) )
                        {
                            // This variant also carries ST values: txbPrdValorICMSST and txb_bcSt
                            // are filled, and the formatted vBCST replaces the origin id in
                            // strPrdBaseCalc, so the description note can be added further down.
                            strPrdBaseCalc = Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMS10) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).orig, Conversao.dropDownListTipoDado.Somenteid );
                            dr[ "txbPrdCST" ] = ( strPrdBaseCalc + Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMS10) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).CST, Conversao.dropDownListTipoDado.Somenteid ) );
                            dr[ "txbBaseCalc" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS10) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vBC ):N2}";
                            dr[ "txbPrdAliqICMS" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS10) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).pICMS ):N2}";
                            dr[ "txbICMS" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS10) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vICMS ):N2}";
                            dr[ "txbPrdValorICMSST" ] = strValorICMS = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS10) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vICMSST ):N2}";
                            dr[ "txb_bcSt" ] = strPrdBaseCalc = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS10) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vBCST ):N2}";
                        }
                        else if ( ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item.GetType() == typeof( TNFeInfNFeDetImpostoICMSICMS20 ) )
                        {
                            strPrdBaseCalc = Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMS20) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).orig, Conversao.dropDownListTipoDado.Somenteid );
                            dr[ "txbPrdCST" ] = ( strPrdBaseCalc + Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMS20) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).CST, Conversao.dropDownListTipoDado.Somenteid ) );
                            dr[ "txbBaseCalc" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS20) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vBC ):N2}";
                            dr[ "txbPrdAliqICMS" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS20) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).pICMS ):N2}";
                            dr[ "txbICMS" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS20) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vICMS ):N2}";
                        }
                        else if ( ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item.GetType() == typeof( TNFeInfNFeDetImpostoICMSICMS30 ) )
                        {
                            // This variant has no own base, rate or ICMS value; only the CST and
                            // the ST base and value are written.
                            strPrdBaseCalc = Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMS30) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).orig, Conversao.dropDownListTipoDado.Somenteid );
                            dr[ "txbPrdCST" ] = ( strPrdBaseCalc + Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMS30) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).CST, Conversao.dropDownListTipoDado.Somenteid ) );
                            dr[ "txbPrdValorICMSST" ] = strValorICMS = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS30) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vICMSST ):N2}";
                            dr[ "txb_bcSt" ] = strPrdBaseCalc = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS30) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vBCST ):N2}";
                        }
                        else if ( ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item.GetType() == typeof( TNFeInfNFeDetImpostoICMSICMS40 ) )
                        {
                            // For this variant only the CST text is written. strValorICMS stays
                            // empty, so no ICMS note is added to the description.
                            strPrdBaseCalc = Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMS40) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).orig, Conversao.dropDownListTipoDado.Somenteid );
                            dr[ "txbPrdCST" ] = ( strPrdBaseCalc + Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMS40) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).CST, Conversao.dropDownListTipoDado.Somenteid ) );
                        }
                        else if ( ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item.GetType() == typeof( TNFeInfNFeDetImpostoICMSICMS51 ) )
                        {
                            // Here the own base, rate and ICMS value are written, but no ST
                            // values, so no ICMS note is added to the description.
                            strPrdBaseCalc = Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMS51) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).orig, Conversao.dropDownListTipoDado.Somenteid );
                            dr[ "txbPrdCST" ] = ( strPrdBaseCalc + Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMS51) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).CST, Conversao.dropDownListTipoDado.Somenteid ) );
                            dr[ "txbBaseCalc" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS51) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vBC ):N2}";
                            dr[ "txbPrdAliqICMS" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS51) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).pICMS ):N2}";
                            dr[ "txbICMS" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS51) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vICMS ):N2}";
                        }
                        else if ( ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item.GetType() == typeof( TNFeInfNFeDetImpostoICMSICMS60 ) )
                        {
                            // Only the CST text is written, so the ICMS columns of this row stay
                            // unset.
                            strPrdBaseCalc = Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMS60) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).orig, Conversao.dropDownListTipoDado.Somenteid );
                            dr[ "txbPrdCST" ] = ( strPrdBaseCalc + Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMS60) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).CST, Conversao.dropDownListTipoDado.Somenteid ) );
                        }
                        else if ( ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item.GetType() == typeof( TNFeInfNFeDetImpostoICMSICMS70 ) )
                        {
                            strPrdBaseCalc = Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMS70) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).orig, Conversao.dropDownListTipoDado.Somenteid );
                            dr[ "txbPrdCST" ] = ( strPrdBaseCalc + Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMS70) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).CST, Conversao.dropDownListTipoDado.Somenteid ) );
                            dr[ "txbBaseCalc" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS70) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vBC ):N2}";
                            dr[ "txbPrdAliqICMS" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS70) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).pICMS ):N2}";
                            dr[ "txbICMS" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS70) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vICMS ):N2}";
                            dr[ "txbPrdValorICMSST" ] = strValorICMS = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS70) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vICMSST ):N2}";
                            dr[ "txb_bcSt" ] = strPrdBaseCalc = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS70) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vBCST ):N2}";
                        }
                        else if ( ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item.GetType() == typeof( TNFeInfNFeDetImpostoICMSICMS90 ) )
                        {
                            strPrdBaseCalc = Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMS90) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).orig, Conversao.dropDownListTipoDado.Somenteid );
                            dr[ "txbPrdCST" ] = ( strPrdBaseCalc + Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMS90) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).CST, Conversao.dropDownListTipoDado.Somenteid ) );
                            dr[ "txbBaseCalc" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS90) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vBC ):N2}";
                            dr[ "txbPrdAliqICMS" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS90) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).pICMS ):N2}";
                            dr[ "txbICMS" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS90) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vICMS ):N2}";
                            dr[ "txbPrdValorICMSST" ] = strValorICMS = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS90) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vICMSST ):N2}";
                            dr[ "txb_bcSt" ] = strPrdBaseCalc = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMS90) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vBCST ):N2}";
                        }
                        else if ( ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item.GetType() == typeof( TNFeInfNFeDetImpostoICMSICMSPart ) )
                        {
                            // This variant fills every ICMS column, both the item's own values and
                            // the ST base and value.
                            strPrdBaseCalc = Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMSPart) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).orig, Conversao.dropDownListTipoDado.Somenteid );
                            dr[ "txbPrdCST" ] = ( strPrdBaseCalc + Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMSPart) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).CST, Conversao.dropDownListTipoDado.Somenteid ) );
                            dr[ "txbBaseCalc" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMSPart) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vBC ):N2}";
                            dr[ "txbPrdAliqICMS" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMSPart) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).pICMS ):N2}";
                            dr[ "txbICMS" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMSPart) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vICMS ):N2}";
                            dr[ "txbPrdValorICMSST" ] = strValorICMS = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMSPart) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vICMSST ):N2}";
                            dr[ "txb_bcSt" ] = strPrdBaseCalc = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMSPart) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vBCST ):N2}";
                        }
                        else if ( ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item.GetType() == typeof( TNFeInfNFeDetImpostoICMSICMSST ) )
                        {
                            // Only the CST text is written for this variant.
                            strPrdBaseCalc = Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMSST) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).orig, Conversao.dropDownListTipoDado.Somenteid );
                            dr[ "txbPrdCST" ] = ( strPrdBaseCalc + Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMSST) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).CST, Conversao.dropDownListTipoDado.Somenteid ) );
                        }
                        else if ( ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item.GetType() == typeof( TNFeInfNFeDetImpostoICMSICMSSN101 ) )
                        {
                            // From here on the variants use CSOSN for the second part of
                            // txbPrdCST.
                            strPrdBaseCalc = Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMSSN101) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).orig, Conversao.dropDownListTipoDado.Somenteid );
                            dr[ "txbPrdCST" ] = ( strPrdBaseCalc + Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMSSN101) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).CSOSN, Conversao.dropDownListTipoDado.Somenteid ) );
                        }
                        else if ( ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item.GetType() == typeof( TNFeInfNFeDetImpostoICMSICMSSN102 ) )
                        {
                            strPrdBaseCalc = Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMSSN102) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).orig, Conversao.dropDownListTipoDado.Somenteid );
                            dr[ "txbPrdCST" ] = ( strPrdBaseCalc + Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMSSN102) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).CSOSN, Conversao.dropDownListTipoDado.Somenteid ) );
                        }
                        else if ( ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item.GetType() == typeof( TNFeInfNFeDetImpostoICMSICMSSN201 ) )
                        {
                            strPrdBaseCalc = Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMSSN201) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).orig, Conversao.dropDownListTipoDado.Somenteid );
                            dr[ "txbPrdCST" ] = ( strPrdBaseCalc + Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMSSN201) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).CSOSN, Conversao.dropDownListTipoDado.Somenteid ) );
                            // Only the ST values are written for this CSOSN variant, which makes
                            // the description note possible.
                            dr[ "txbPrdValorICMSST" ] = strValorICMS = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMSSN201) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vICMSST ):N2}";
                            dr[ "txb_bcSt" ] = strPrdBaseCalc = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMSSN201) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vBCST ):N2}";
                        }
                        else if ( ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item.GetType() == typeof( TNFeInfNFeDetImpostoICMSICMSSN202 ) )
                        {
                            strPrdBaseCalc = Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMSSN202) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).orig, Conversao.dropDownListTipoDado.Somenteid );
                            dr[ "txbPrdCST" ] = ( strPrdBaseCalc + Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMSSN202) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).CSOSN, Conversao.dropDownListTipoDado.Somenteid ) );
                            dr[ "txbPrdValorICMSST" ] = strValorICMS = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMSSN202) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vICMSST ):N2}";
                            dr[ "txb_bcSt" ] = strPrdBaseCalc = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMSSN202) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vBCST ):N2}";
                        }
                        else if ( ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item.GetType() == typeof( TNFeInfNFeDetImpostoICMSICMSSN500 ) )
                        {
                            strPrdBaseCalc = Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMSSN500) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).orig, Conversao.dropDownListTipoDado.Somenteid );
                            dr[ "txbPrdCST" ] = ( strPrdBaseCalc + Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMSSN500) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).CSOSN, Conversao.dropDownListTipoDado.Somenteid ) );
                        }
                        else if ( ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item.GetType() == typeof( TNFeInfNFeDetImpostoICMSICMSSN900 ) )
                        {
                            // This variant fills every ICMS column: own base, rate and value plus
                            // the ST base and value.
                            strPrdBaseCalc = Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMSSN900) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).orig, Conversao.dropDownListTipoDado.Somenteid );
                            dr[ "txbPrdCST" ] = ( strPrdBaseCalc + Conversao.EnumToString( ( (TNFeInfNFeDetImpostoICMSICMSSN900) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).CSOSN, Conversao.dropDownListTipoDado.Somenteid ) );
                            dr[ "txbBaseCalc" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMSSN900) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vBC ):N2}";
                            dr[ "txbPrdAliqICMS" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMSSN900) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).pICMS ):N2}";
                            dr[ "txbICMS" ] = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMSSN900) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vICMS ):N2}";
                            dr[ "txbPrdValorICMSST" ] = strValorICMS = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMSSN900) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vICMSST ):N2}";
                            dr[ "txb_bcSt" ] = strPrdBaseCalc = $"{Conversao.StringToDouble( ( (TNFeInfNFeDetImpostoICMSICMSSN900) ( (TNFeInfNFeDetImpostoICMS) ( (object[]) item.imposto.Items )[ 0 ] ).Item ).vBCST ):N2}";
                        }
                    }


                    // IPI is read only from the second tax entry, and only when it is exactly
                    // TIpi; the Length test avoids an index error on items with a single tax
                    // entry.
                    if ( item.imposto.Items.Length > 1 )
                    {
                        if ( ( (object[]) item.imposto.Items )[ 1 ].GetType() == typeof( TIpi ) )
                        {
                            // The IPI value is shown only for the TIpiIPITrib variant; other IPI
                            // variants leave txbVlrIPI unset.
                            if ( ( (TIpi) ( (object[]) item.imposto.Items )[ 1 ] ).Item.GetType() == typeof( TIpiIPITrib ) )
                            {
                                dr[ "txbVlrIPI" ] = $"{Conversao.StringToDouble( ( (TIpiIPITrib) ( (TIpi) ( (object[]) item.imposto.Items )[ 1 ] ).Item ).vIPI ):N2}";
                                if ( ( (TIpiIPITrib) ( (TIpi) ( (object[]) item.imposto.Items )[ 1 ] ).Item ).ItemsElementName != null )
                                {
                                    // When the first element name is vBC, Items[1] of the same
                                    // parallel arrays is formatted into the IPI rate column.
                                    if ( ( (TIpiIPITrib) ( (TIpi) ( (object[]) item.imposto.Items )[ 1 ] ).Item ).ItemsElementName[ 0 ] == ItemsChoiceType.vBC )
                                    {
                                        dr[ "txbPrdAliqIPI" ] = $"{Conversao.StringToDouble( ( (TIpiIPITrib) ( (TIpi) ( (object[]) item.imposto.Items )[ 1 ] ).Item ).Items[ 1 ] ):N2}";
                                    }
                                }
                            }
                        }
                    }


                    // The ST note is added only when both strings are non-empty and neither is
                    // "0,00". That literal is pt-BR N2 for zero, so the test depends on the
                    // culture set at the start. For example, 100 and 18 append " VBC ICMS= R$
                    // 100,00 VLR ICMS= R$ 18,00".
                    if ( strPrdBaseCalc != "" )
                        if ( strValorICMS != "" )
                            if ( ( strPrdBaseCalc != "0,00" ) && ( strValorICMS != "0,00" ) )
                            {
                                strDescricao += " VBC ICMS= R$ " + strPrdBaseCalc + " VLR ICMS= R$ " + strValorICMS;
                            }

                    // This is a plain string comparison, so values such as "10.00" and "10.0000"
                    // count as different and add the tax-unit line even when they are numerically
                    // equal.
                    if ( item.prod.vUnCom != item.prod.vUnTrib )
                    {
                        strDescricao += "<BR>Valor Unitário Tributário = " + $"{Conversao.StringToDouble( item.prod.vUnTrib ):N2}" + " Unidade Tributável = " + item.prod.uTrib;
                    }

                    if ( !string.IsNullOrWhiteSpace( item.prod.xPed ) )
                    {
                        strDescricao += "<BR/>Pedido de Compra: " + item.prod.xPed;
                    }
                    // When there is an item number but no order text, a newline goes before "
                    // Item:" so the item number starts its own line.
                    if ( !string.IsNullOrWhiteSpace( item.prod.nItemPed ) )
                    {
                        if ( string.IsNullOrWhiteSpace( item.prod.xPed ) )
                        {
                            strDescricao += "\n";
                        }
                        strDescricao += " Item: " + item.prod.nItemPed;
                    }

                    // Remarks are appended only when non-null and non-blank; "<BR>" inside them
                    // becomes a newline, while the "<BR>" and "<BR/>" markers appended by this
                    // loop are written to txbInfoCompl unchanged.
                    if ( item.infAdProd != null )
                    {
                        if ( item.infAdProd.Trim() != "" )
                        {
                            strDescricao += "<BR/>" + item.infAdProd.Replace( "<BR>", "\n" );
                        }
                    }

                    if ( item.prod.Items != null )
                    {
                        // Batches are listed only when the first element is a medicine entry, and
                        // the foreach then casts every element to that type. Each batch adds one
                        // line with its number, quantity, both dates and maximum consumer price.
                        if ( ( (object[]) item.prod.Items )[ 0 ].GetType() == typeof( TNFeInfNFeDetProdMed ) )
                        {
                            foreach ( TNFeInfNFeDetProdMed med in ( (object[]) item.prod.Items ) )
                            {
                                strDescricao += "<BR>Lote: " + med.nLote + " Qtd: " + $"{Conversao.StringToDouble( med.qLote ):N2}" + " Fab: " + Convert.ToDateTime( med.dFab ).ToString( "dd/MM/yyyy" ) + " Val: " + Convert.ToDateTime( med.dVal ).ToString( "dd/MM/yyyy" ) + " Preço Max. Cons.: " + $"{Conversao.StringToDouble( med.vPMC ):N2}";
                            }
                        }
                    }

                    if ( item.prod.Items != null )
                    {
                        // Vehicle details are read only from the first element, and only when it
                        // is exactly TNFeInfNFeDetProdVeicProd.
                        if ( ( (object[]) item.prod.Items )[ 0 ].GetType() == typeof( TNFeInfNFeDetProdVeicProd ) )
                        {
                            TNFeInfNFeDetProdVeicProd veic = (TNFeInfNFeDetProdVeicProd) ( (object[]) item.prod.Items )[ 0 ];

                            // The three labels start empty, so an enum value that none of the
                            // switches below matches leaves its line without text.
                            string vTpVeic = "";
                            string vTpOp = "";
                            string vTpRest = "";
                            switch ( veic.condVeic )
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item1:
                                    vTpVeic = "Acabado";
                                    break;

                                case TNFeInfNFeDetProdVeicProdCondVeic.Item2:
                                    vTpVeic = "Inacabado";
                                    break;

                                case TNFeInfNFeDetProdVeicProdCondVeic.Item3:
                                    vTpVeic = "Semi-Acabado";
                                    break;
                            }

                            switch ( veic.tpOp )
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                    vTpOp = "Venda Concessionária";
                                    break;

                                case TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                    vTpOp = "Faturamento direto para Consumidor/Entrega Futura";
                                    break;

                                case TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                    vTpOp = "Venda Direta";
                                    break;

                                case TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                    vTpOp = "OUTROS";
                                    break;
                            }

                            switch ( veic.tpRest )
                            {
                                case TNFeInfNFeDetProdVeicProdTpRest.Item0:
                                    vTpRest = "0 - Não há";
                                    break;

                                case TNFeInfNFeDetProdVeicProdTpRest.Item1:
                                    vTpRest = "1 – Alienação Fiduciária";
                                    break;

                                case TNFeInfNFeDetProdVeicProdTpRest.Item2:
                                    vTpRest = "2 – Arrendamento Mercantil";
                                    break;

                                case TNFeInfNFeDetProdVeicProdTpRest.Item3:
                                    vTpRest = "3 – Reserva de Domínio";
                                    break;

                                case TNFeInfNFeDetProdVeicProdTpRest.Item4:
                                    vTpRest = "4 – Penhor de Veículos";
                                    break;

                                case TNFeInfNFeDetProdVeicProdTpRest.Item5:
                                    vTpRest = "5 – Penhor Cedular";
                                    break;
                            }

                            // The vehicle fields are appended as labelled pairs, each group
                            // starting with a "<BR>" marker; fields without a label switch are
                            // printed as they come from the object.
                            strDescricao += "<BR>Tipo do Veículo: " + veic.tpVeic + " Marca Modelo: " + veic.cMod;
                            strDescricao += "<BR>Ano Fabricação: " + veic.anoFab + " Ano Modelo: " + veic.anoMod;
                            strDescricao += "<BR>Chassi: " + veic.chassi + " Número do Motor: " + veic.nMotor;
                            strDescricao += "<BR>Número de Série: " + veic.nSerie + " CMT: " + veic.CMT + " Potência: " + veic.pot + " Cilindradas: " + veic.cilin;
                            strDescricao += "<BR>Peso Líquido: " + veic.pesoL + " Peso Bruto: " + veic.pesoB;
                            strDescricao += "<BR>Combustível: " + veic.tpComb + " Distância entre Eixos: " + veic.dist;
                            strDescricao += "<BR>Código Interno da Cor do Veículo: " + veic.cCor + "<BR>Nome da Cor do Veículo: " + veic.xCor + "<BR>Código da Cor DENATRAN: " + veic.cCorDENATRAN;
                            strDescricao += "<BR>Cor do Veículo: " + vTpVeic + "<BR>VIN: " + veic.VIN + "<BR>Tipo Pintura: " + veic.tpPint;
                            strDescricao += "<BR>Especie do Veículo: " + veic.espVeic + "<BR>Tipo de Operação: " + vTpOp;
                            strDescricao += "<BR>LOTAção: " + veic.lota + "<BR>Tipo de Restrição: " + vTpRest;
                        }
                    }

                    // The description is stored only after every append above, and the row is then
                    // added to Tabela7.
                    dr[ "txbInfoCompl" ] = strDescricao;
                    objDataSet.Tables[ "Tabela7" ].Rows.Add( dr );
                }
            }
            catch ( Exception e )
            {
                // Any failure is wrapped in EvbeRen, with the original as the inner exception.
                // The caller never receives a half-filled data set.
                throw new EvbeRen( "Erro de Geração do DataSet do relatório DANFE", e, "Erro na geração dos dados de Danfe em DataSet.",
                                       "Chamados Logs Suporte.",
                                       "http://suporte.example/wiki/doku.php?id=chamado:chamado_logs" );
            }
            // Reached only when every section has completed, so the caller gets all seven tables
            // filled.
            return objDataSet;
        }
    }
}
