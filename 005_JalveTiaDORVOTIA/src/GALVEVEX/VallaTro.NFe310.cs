/*
 * Flattens a processed NF-e, meaning the invoice plus its optional authorization protocol, into a
 * dsDanfe data set whose string columns feed a DANFE report. The thread culture is first forced to
 * pt-BR, because every later N2/N3 format, every date parse and the "0,00" comparisons depend on
 * it. One row is then added to each of Default (issuer, header, totals, additional data),
 * Destinatario, Fatura, NFDuplicata, NFServico and NFTransporte, in that order, and one row per
 * item to NFProdutos. The locals dr and texto are reused as scratch across all sections. Any
 * exception is rethrown wrapped, so callers get either a complete data set or none.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading;

using EnotaNFe.Modelos.MSEFAZ.PL_008d;

using QuaneVia;

namespace JalveTia.DORVOTIA.GALVEVEX
{
    public partial class VallaTro
    {
        /// <summary>
        /// Reads NFeProc section by section and stores logotipo unchanged in the Default row.
        /// cliente only decides the LinksWeb flag, and a null cliente yields "NÃO". Every row added
        /// in any table gets CopiasPDF = 1. Nested members such as emit, ide, total, transp and det
        /// are dereferenced without null checks, so a missing one raises an exception, which the
        /// catch block wraps.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, byte[] logotipo, Modelos.TClienteWebR cliente)
        {
            // Holds the row currently being filled. It is reassigned to a fresh NewRow of the next
            // table only after the previous row has been added, so no row object is shared between
            // tables.
            DataRow dr;
            String texto; //Texto auxiliar para montar o texto do endereço do emitente
            dsDanfe dsDanfeEmitente;

            try
            {
                // The typed data set must define the seven tables used below with the column names
                // written here. A misspelled table or column name fails only at run time, and that
                // failure is also wrapped by the catch block.
                dsDanfeEmitente = new dsDanfe();

                //Garantir que a apresentação dos valores numéricos não será afetada por problemas regionais.
                if (Thread.CurrentThread.CurrentCulture.Name != "pt-BR")
                {
                    // With this culture, N2 produces "1.234,56", and DateTime.Parse and
                    // Convert.ToDateTime interpret non-ISO dates by pt-BR rules. The vBC/vICMSST
                    // test against "0,00" further down relies on this comma decimal. The culture
                    // is not restored, so it stays pt-BR on this thread after the method returns.
                    Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("pt-BR");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-BR");
                }
                
                //Definir a informação do Emitente
                //---------------------------------------
                dr = dsDanfeEmitente.Tables["Default"].NewRow();
                // emit.Item carries the issuer's document number as one string whether it is a
                // CNPJ or a CPF, so the next line tells the two apart by length.
                texto = NFeProc.NFe.infNFe.emit.Item;
                // Only the trimmed length decides the mask. Fourteen or more characters go to
                // StringToCNPJ, and anything shorter, such as an 11-digit CPF or an empty string,
                // goes to StringToCPF. The untrimmed value is what gets passed to the formatter.
                dr["CNPJCPF"] = (texto.Trim().Length >= 14 ? Conversao.StringToCNPJ(texto) : Conversao.StringToCPF(texto));
                dr["IE"] = NFeProc.NFe.infNFe.emit.IE;
                dr["IEST"] = NFeProc.NFe.infNFe.emit.IEST;
                dr["RazaoSocial"] = NFeProc.NFe.infNFe.emit.xNome;
                dr["Endereco"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // The number is stored already prefixed with ", " so the report can place it
                // straight after the street, and a blank number gives an empty string with no
                // stray comma. Example: nro "10" is stored as ", 10", printed after "RUA A" as
                // "RUA A, 10".
                dr["Numero"] = (NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "");
                dr["Complemento"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                dr["Bairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                dr["Cidade"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                dr["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.String);
                // CEP is optional here: null and blank both give an empty string, and only a
                // non-blank value is passed to StringToCEP.
                dr["CEP"] = (NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? ((NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "") ? Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "") : "");
                // The phone is optional in the same way. When present it is masked by
                // StringToTelefone and prefixed with "Fone: ", otherwise the column is an empty
                // string.
                dr["Fone"] = (NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? ((NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "") ? "Fone: " + Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "") : "");
                // Yields "SIM" when cliente is given and any of the three NFePDF entries in its
                // ListaAplicacoes is non-null, and "NÃO" otherwise. The null test on cliente comes
                // first, so the indexer is never reached for a null client.
                dr["LinksWeb"] = (cliente != null && (cliente.ListaAplicacoes["NFePDFUsrCopy"] != null || cliente.ListaAplicacoes["NFePDFMultUsr"] != null || cliente.ListaAplicacoes["NFePDFUsrName"] != null) ? "SIM" : "NÃO");
                dr["CopiasPDF"] = 1;

                // nNF is left-padded with zeros to nine characters and then cut into three groups
                // of three. Example: "1234" becomes "000001234" and prints as "000.001.234".
                // PadLeft never shortens, so a longer value shows only its first nine characters.
                texto = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                dr["NumeroNota"] = texto.Substring(0, 3) + "." + texto.Substring(3, 3) + "." + texto.Substring(6, 3);
                // The series is padded to three digits, so "1" prints as "001".
                dr["Serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                // Environment, emission form and entry/exit type go through EnumToString in its
                // iSString mode, the same mode used later for the CST codes of each item.
                dr["TipoAmbiente"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.iSString);
                dr["FormaEmissao"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.iSString);
                dr["Entrada"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.iSString);
                // Empty when no authorization protocol is attached. Otherwise the value is nProt,
                // then " - ", then dhRecbto reformatted as dd/MM/yyyy HH:mm:ss. An unparsable
                // dhRecbto throws and is wrapped by the catch block.
                dr["Protocolo"] = (NFeProc.protNFe != null ? NFeProc.protNFe.infProt.nProt + " - " + DateTime.Parse(NFeProc.protNFe.infProt.dhRecbto).ToString("dd/MM/yyyy HH:mm:ss") : "");

                texto = GerarChave(NFeProc.NFe);
                // Inserts a space at indexes 4, 9, 14 and so on up to 39, eight spaces in all.
                // Each index already counts the spaces inserted before it, so the first 32
                // characters come out in groups of four and whatever follows them stays together.
                for (int i = 4; i < 42; i = i + 5)
                    texto = texto.Insert(i, " ");
                dr["ChaveAcesso"] = texto;
                
                dr["NatOp"] = NFeProc.NFe.infNFe.ide.natOp;
                // DateTime.Parse converts a value with a UTC offset to local time before
                // formatting. The two columns below are left as empty strings when dhSaiEnt is
                // blank, rather than passing a blank to Convert.ToDateTime.
                dr["DataEmissao"] = DateTime.Parse(NFeProc.NFe.infNFe.ide.dhEmi).ToString("dd/MM/yyyy HH:mm:ss");
                dr["DataSaidaEntrada"] = (string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("dd/MM/yyyy"));
                dr["DataEmissaoPHP"] = (string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("d/M/yyyy H:mm:ss"));
                
                //Chave de acesso da Nota Fiscal Eletrônica
                //--------------------------------------------------
                texto = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                // The "NFe" prefix is stripped and ten spaces are inserted at 4, 9 and so on up to
                // 49, so a 44-digit key prints as eleven groups of four. Insert throws when its
                // index passes the end, so an Id shorter than 40 characters after stripping makes
                // this loop fail, and the catch block wraps the error.
                for (int i = 4; i < 50; i = i + 5)
                    texto = texto.Insert(i, " ");
                dr["infNFeId"] = texto;

                //Definir Totais da Nota Fiscal Eletrônica
                //---------------------------------------------
                dr["BCICMS"] = string.Format("{0:N2}",QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));                
                // Each total goes through StringToDouble and is reformatted as N2 under pt-BR, so
                // a parsed value of 1234.5 prints as "1.234,50".
                dr["vlICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                dr["vBCST"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                dr["ValorIcmsST"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                dr["ValorTotalProdutos"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                dr["ValorTotalFrete"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                dr["ValorTotalSeguro"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                dr["Desconto"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                dr["OutrasDespesas"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                dr["ValorIpi"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                dr["ValorTotalNota"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                // vTotTrib is treated as optional: a blank value leaves an empty string instead of
                // being passed to StringToDouble.
                dr["vTotTrib"] = (string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib) ? "" : string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib)));

                //Imagem do logotipo
                //--------------------------------------------------
                dr["Logotipo"] = logotipo;
                
                //Definir os dados adicionais
                //--------------------------------------------------
                int qtLinhasVazias = 0;
                // texto is reused from here as the accumulator for the additional-data block, and
                // its earlier contents, the spaced key, are discarded.
                texto = "";

                // transp.Items and transp.ItemsElementName are parallel arrays, where the name at
                // index i says what the object at index i is. Every entry named reboque is cast to
                // TVeiculo and adds one line with plate, RNTC and UF, ending in \r\n.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                    for (int i = 0; i < NFeProc.NFe.infNFe.transp.ItemsElementName.Length; i++)
                        if (NFeProc.NFe.infNFe.transp.ItemsElementName[i] == ItemsChoiceType5.reboque)
                        {
                            texto += " PLACA = " + ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).placa;
                            texto += " RNTC = " + ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).RNTC;
                            texto += " UF VEICULO = " + Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).UF, Conversao.dropDownListTipoDado.String) + "\r\n";
                        }
                    
                // The remaining parts follow in a fixed order: complementary info, delivery
                // address, pickup address, then the tax-authority note. Each one appears only when
                // its element is non-null and ends with \r\n.
                texto += (NFeProc.NFe.infNFe.infAdic != null ? (NFeProc.NFe.infNFe.infAdic.infCpl != null ? NFeProc.NFe.infNFe.infAdic.infCpl + "\r\n" : "") : "");
                // Delivery and pickup fields are joined without blank tests, so an empty
                // complement still leaves its ", " and " - " separators in the address line.
                texto += (NFeProc.NFe.infNFe.entrega != null ? "END. ENTREGA: " + NFeProc.NFe.infNFe.entrega.xLgr + ", " + NFeProc.NFe.infNFe.entrega.nro + ", " + NFeProc.NFe.infNFe.entrega.xCpl + " - " + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.String) + "\r\n" : "");
                texto += (NFeProc.NFe.infNFe.retirada != null ? "END. RETIRADA: " + NFeProc.NFe.infNFe.retirada.xLgr + ", " + NFeProc.NFe.infNFe.retirada.nro + ", " + NFeProc.NFe.infNFe.retirada.xCpl + " - " + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.String) + "\r\n" : "");
                texto += (NFeProc.NFe.infNFe.infAdic != null ? (NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "INF. FISCO: " + NFeProc.NFe.infNFe.infAdic.infAdFisco + "\r\n" : "") : "");
                
                // Every lone \r gains a \n, while an existing "\r\n" is kept as it is. The
                // Split('\n') below therefore counts one break for every line appended this way.
                texto = texto.Replace("\r\n", "\r").Replace("\r", "\r\n");

                // The column receives the text after line-break normalization, so the line
                // counting below works on exactly the value that is printed.
                dr["DadosAdicionais"] = texto;
                
                //Calcula o número de linhas do campo DadosAdicionais
                string[] linhas = texto.Split('\n');
                // Splitting on \n gives one more piece than there are breaks, so this starts as
                // the break count. Example: "A\r\nB\r\n" splits into "A\r", "B\r" and "", giving
                // 2.
                qtLinhasVazias = linhas.Length - 1;

                // A text with exactly one break, such as a single line ending in \r\n, is counted
                // as zero extra lines.
                if (qtLinhasVazias == 1)
                    qtLinhasVazias = 0;

                // Each piece adds an estimate of its wrapped lines. After the loop, a total above
                // 6 also copies the full text to DadosAdicionaisSubRelatorio, and that column is
                // left unset otherwise, while DadosAdicionais keeps the text either way. Example:
                // 5 breaks plus one 300-character piece adding 2 gives 7, so the copy is made.
                foreach (string linha in linhas)
                {
                    // Integer division adds one line per full 120 characters: a 250-character
                    // piece adds 2 and a 119-character piece adds nothing. The trailing \r left on
                    // each piece by the split counts toward its length.
                    int qt = (linha.Length / 120); //O campo textbox de DadosAdicionais pode conter até 10 linhas, e cada linha por poder ter 120 caracteres
                    qtLinhasVazias += qt;
                }

                //Se conter 7 linhas ou mais, incluir os dados completos em uma variável que será passado em parâmetro para o subRelatório será impresso à parte do danfe
                if (qtLinhasVazias > 6)
                    dr["DadosAdicionaisSubRelatorio"] = texto;
                
                //Adicionar os dados do emitente
                dsDanfeEmitente.Tables["Default"].Rows.Add(dr);
                
                //Definir o Destinatário da Nota Fiscal Eletrônica
                //---------------------------------------
                dr = dsDanfeEmitente.Tables["Destinatario"].NewRow();
                dr["CopiasPDF"] = 1;
                // The same CNPJ/CPF length rule as for the issuer applies: 14 or more trimmed
                // characters select the CNPJ mask. dest and enderDest are read without null
                // checks, so a note without them fails here and goes to the catch block.
                texto = NFeProc.NFe.infNFe.dest.Item;
                dr["CNPJCPF"] = (texto.Trim().Length >= 14 ? Conversao.StringToCNPJ(texto) : Conversao.StringToCPF(texto));
                dr["RazaoSocial"] = NFeProc.NFe.infNFe.dest.xNome;

                // Street, number and complement are merged into one Endereco value, skipping null
                // or blank parts. Example: "RUA A", "10", "SALA 2" give "RUA A, 10 - SALA 2", and
                // with a blank number the result is "RUA A - SALA 2".
                texto = (NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "");
                texto += (NFeProc.NFe.infNFe.dest.enderDest.nro != null ? (NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "") : "");
                texto += (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? (NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "") : "");

                dr["Endereco"] = texto;
                dr["Bairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                dr["Cidade"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                dr["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.String);
                dr["CEP"] = Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                // Here the formatted phone is stored with no "Fone: " prefix, unlike the issuer
                // row, and CEP and phone are passed to their formatters without a blank test.
                dr["Fone"] = Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                dr["IE"] = NFeProc.NFe.infNFe.dest.IE;
                
                //Adicionar os dados do Destinatário
                dsDanfeEmitente.Tables["Destinatario"].Rows.Add(dr);
                
                //Definir a Fatura da Nota Fiscal Eletrônica
                //-------------------------------------------
                dr = dsDanfeEmitente.Tables["Fatura"].NewRow();
                dr["CopiasPDF"] = 1;

                // Maps the payment indicator to a caption. A value outside Item0 to Item2 leaves
                // the Fatura column unset.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0: dr["Fatura"] = "PAGAMENTO À VISTA"; break;
                    case TNFeInfNFeIdeIndPag.Item1: dr["Fatura"] = "PAGAMENTO A PRAZO"; break;
                    case TNFeInfNFeIdeIndPag.Item2: dr["Fatura"] = "OUTROS"; break;
                }

                // Invoice number and amounts are filled only when both cobr and cobr.fat exist.
                // The row is added regardless, so the Fatura table always gets one row.
                if (NFeProc.NFe.infNFe.cobr != null)
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        dr["NumeroFatura"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        // The invoice amounts use the same N2 pattern. Desconto in this table
                        // holds the invoice discount from cobr.fat, separate from the total
                        // discount in the Default row.
                        dr["ValorOriginal"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        dr["Desconto"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        dr["ValorLiquido"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                //Adicionar os dados das faturas
                dsDanfeEmitente.Tables["Fatura"].Rows.Add(dr);

                //Definir as duplicatas da Nota Fiscal Eletrônica
                //-----------------------------------------------
                dr = dsDanfeEmitente.Tables["NFDuplicata"].NewRow();

                // These eight strings build two side-by-side sets of columns as multi-line text,
                // one \r\n-terminated line per duplicate, so line n of each string in a set
                // belongs to the same duplicate.
                string dupNum1 = "";
                string dupNum1Data = "";
                string dupNum1Venc = "";
                string dupNum1Valor = "";
                string dupNum2 = "";
                string dupNum2Data = "";
                string dupNum2Venc = "";
                string dupNum2Valor = "";

                dr["CopiasPDF"] = 1;
                // iDup is the 1-based position of the duplicate being placed. It only advances
                // while it is 24 or less, so at most 24 duplicates are shown and any later ones
                // are skipped.
                int iDup = 1;
                if (NFeProc.NFe.infNFe.cobr != null)
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // The print-layout value selects the format. Item1 fills the two column
                        // sets and Item2 builds a single joined list. Any other value leaves the
                        // duplicate columns unset while the row is still added.
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case TNFeInfNFeIdeTpImp.Item1 :
                                foreach (TNFeInfNFeCobrDup dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (iDup <= 24)
                                    {
                                        // Odd positions go to the first set and even positions to
                                        // the second. Example with three duplicates: the first set
                                        // gets "1 de 3" and "3 de 3", and the second gets "2 de
                                        // 3". The total after "de" is the full array length, even
                                        // when it exceeds 24.
                                        if ((iDup % 2) != 0)
                                        {
                                            // The post-increment writes the current position and
                                            // then advances it, so the next duplicate lands in the
                                            // other set.
                                            dupNum1 += iDup++ + " de " + NFeProc.NFe.infNFe.cobr.dup.Length + "\r\n";
                                            dupNum1Data += dup.nDup + "\r\n";
                                            // A missing due date still appends \r\n, which keeps
                                            // this column's lines aligned with the number and
                                            // value columns of the same set.
                                            dupNum1Venc += (!string.IsNullOrEmpty(dup.dVenc) ? Convert.ToDateTime(dup.dVenc).ToString("dd/MM/yyyy") + "\r\n" : "\r\n");
                                            dupNum1Valor += string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(dup.vDup)) + "\r\n";
                                        }
                                        else
                                        {
                                            dupNum2 += iDup++ + " de " + NFeProc.NFe.infNFe.cobr.dup.Length + "\r\n";
                                            dupNum2Data += dup.nDup + "\r\n";
                                            dupNum2Venc += (!string.IsNullOrEmpty(dup.dVenc) ? Convert.ToDateTime(dup.dVenc).ToString("dd/MM/yyyy") + "\r\n" : "\r\n");
                                            dupNum2Valor += string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(dup.vDup)) + "\r\n";
                                        }
                                    }
                                }

                                dr["NumeroDup"] = dupNum1;
                                dr["VencimentoDup"] = dupNum1Data;
                                dr["DataDup"] = dupNum1Venc;
                                dr["ValorDup"] = dupNum1Valor;
                                dr["NumeroDup2"] = dupNum2;
                                dr["VencimentoDup2"] = dupNum2Data;
                                dr["DataDup2"] = dupNum2Venc;
                                dr["ValorDup2"] = dupNum2Valor;
                                break;

                            case TNFeInfNFeIdeTpImp.Item2 :
                                foreach (TNFeInfNFeCobrDup dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (iDup <= 24)
                                    {
                                        // Numbers are joined with " - ", and the separator is
                                        // added only once something is already in the list.
                                        // Example: "001", "002", "003" give "001 - 002 - 003".
                                        if (dupNum1.Trim() != "") dupNum1 += " - ";
                                        dupNum1 += dup.nDup;
                                        iDup++;
                                    }
                                }
                                dr["NumeroDup"] = dupNum1;
                                break;
                        }
                    }
                
                //Adicionar os dados das duplicatas
                dsDanfeEmitente.Tables["NFDuplicata"].Rows.Add(dr);

                //Definir os Serviços da Nota Fiscal Eletrônica
                //---------------------------------------------
                dr = dsDanfeEmitente.Tables["NFServico"].NewRow();
                dr["CopiasPDF"] = 1;
                // IM is copied whether or not ISSQN totals exist. The three service amounts are
                // filled only when ISSQNtot is present, and the row is added in both cases.
                dr["IM"] = NFeProc.NFe.infNFe.emit.IM;
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    dr["ValorTotalServico"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    dr["BCICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    dr["ValorTotalISSQN"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }

                //Adicionar os dados dos serviços
                dsDanfeEmitente.Tables["NFServico"].Rows.Add(dr);

                //Definir o Transportador e o frete da Nota Fiscal Eletrônica
                //-----------------------------------------------------------
                dr = dsDanfeEmitente.Tables["NFTransporte"].NewRow();
                dr["CopiasPDF"] = 1;
                string modalidadeFrete = "";
                // modFrete becomes a "code - caption" text. A value not listed here leaves
                // ModalidadeFrete as an empty string.
                switch (NFeProc.NFe.infNFe.transp.modFrete)
                {
                    case TNFeInfNFeTranspModFrete.Item0 :
                        modalidadeFrete = "0 - TRANSPORTADOR"; 
                        break;
                    case TNFeInfNFeTranspModFrete.Item1 :
                        modalidadeFrete = "1 - REMETENTE (CIF)"; 
                        break;
                    case TNFeInfNFeTranspModFrete.Item2 :
                        modalidadeFrete = "2 - DESTINATÁRIO/REMETENTE"; 
                        break;
                    case TNFeInfNFeTranspModFrete.Item9 :
                        modalidadeFrete = "9 - SEM COBRANÇA DE FRETE"; 
                        break;
                }
                dr["ModalidadeFrete"] = modalidadeFrete;

                // Carrier fields are filled only when transporta exists. Its document number is
                // masked only when present, using the same 14-character rule as the issuer and
                // recipient.
                if (NFeProc.NFe.infNFe.transp.transporta != null)
                {
                    dr["RazaoSocial"] = NFeProc.NFe.infNFe.transp.transporta.xNome;

                    if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                    {
                        texto = NFeProc.NFe.infNFe.transp.transporta.Item;
                        dr["CNPJCPF"] = (texto.Trim().Length >= 14 ? Conversao.StringToCNPJ(texto) : Conversao.StringToCPF(texto));
                    }
                    dr["Endereco"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    dr["Cidade"] = NFeProc.NFe.infNFe.transp.transporta.xMun;

                    // UFSpecified guards the UF because a non-nullable enum always holds some
                    // value, even when the element was absent from the document.
                    if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified == true)
                        dr["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.String);
                    dr["IE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }

                // Only the first transport item is checked. When its name is veicTransp, that
                // entry is read as the carrier's vehicle, while trailers were already written into
                // the additional data above.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                    if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == ItemsChoiceType5.veicTransp)
                    {
                        dr["placa"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                        dr["Rntc"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                        dr["UFVeiculo"] = Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF, Conversao.dropDownListTipoDado.String);
                    }
                
                // Each volume adds one \r\n-terminated line to each of the six columns, so line n
                // of every column describes volume n.
                if (NFeProc.NFe.infNFe.transp.vol != null)
                {
                    string qVol = "";
                    string esp = "";
                    string marca = "";
                    string nVol = "";
                    string pesoB = "";
                    string pesoL = "";

                    foreach (TNFeInfNFeTranspVol Tp in NFeProc.NFe.infNFe.transp.vol)
                    {
                        qVol += Tp.qVol + "\r\n";
                        esp += Tp.esp + "\r\n";
                        marca += Tp.marca + "\r\n";
                        nVol += Tp.nVol + "\r\n";
                        // Weights use three decimals under pt-BR, so a parsed 12.5 prints as
                        // "12,500".
                        pesoB += string.Format("{0:N3}", QuaneVia.Conversao.StringToDouble(Tp.pesoB)) + "\r\n";
                        pesoL += string.Format("{0:N3}", QuaneVia.Conversao.StringToDouble(Tp.pesoL)) + "\r\n";
                    }

                    dr["qVol"] = qVol;
                    dr["esp"] = esp;
                    dr["marca"] = marca;
                    dr["nVol"] = nVol;
                    dr["pesoB"] = pesoB;
                    dr["pesoL"] = pesoL;
                }

                //Adicionar os dados do transportador
                dsDanfeEmitente.Tables["NFTransporte"].Rows.Add(dr);

                //Definir os produtos da Nota Fiscal Eletrônica
                //---------------------------------------------
                foreach (TNFeInfNFeDet Det in NFeProc.NFe.infNFe.det)
                {
                    // One NFProdutos row is added per det item, in document order. texto is
                    // rebuilt for each item, starting from its description and collecting every
                    // note printed under it.
                    dr = dsDanfeEmitente.Tables["NFProdutos"].NewRow();
                    dr["CopiasPDF"] = 1;

                    dr["Codigo"] = Det.prod.cProd;

                    texto = Det.prod.xProd;

                    dr["NCM"] = Det.prod.NCM;
                    dr["CFOP"] = Conversao.EnumToString(Det.prod.CFOP);
                    dr["UN"] = Det.prod.uCom;
                    dr["QTde"] = FormatarNumero(Det.prod.qCom);
                    dr["ValorUnitario"] = FormatarNumero(Det.prod.vUnCom);
                    // The item total uses N2, while quantity and unit price are passed to
                    // FormatarNumero.
                    dr["ValorTotalProdutos"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(Det.prod.vProd));
                    dr["Desconto"] = Det.prod.vDesc;
                    // The item-level vTotTrib gets the same optional handling as the vTotTrib
                    // total: a blank value gives an empty string.
                    dr["vTotTrib"] = (string.IsNullOrWhiteSpace(Det.imposto.vTotTrib) ? "" : string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(Det.imposto.vTotTrib)));

                    // vBC and vICMSST start empty. vICMSST is first set to the origin code by
                    // every ICMS branch, and only the branches that carry ST amounts overwrite it
                    // and also set vBC. The ST note further down is appended only when vBC and
                    // vICMSST are both non-empty and neither is "0,00", so the origin code is
                    // never printed as an amount. Example: "1.000,00" and "180,00" append "BC ICMS
                    // ST 1.000,00 ICMS ST 180,00".
                    string vBC, vICMSST;
                    vBC = "";
                    vICMSST = "";

                    #region IMPOSTO ICMS
                    
                    // ICMS is read only from Items[0], and only when that entry is a
                    // TNFeInfNFeDetImpostoICMS. Its Item is compared with each group type by exact
                    // type equality, so at most one of the branches below runs per item.
                    if (Det.imposto.Items[0].GetType() == typeof(TNFeInfNFeDetImpostoICMS))
                    {
                        if (((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            // CST is the origin code text followed by the CST code text, both
                            // produced by EnumToString in iSString mode.
                            vICMSST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.iSString);
                            dr["CST"] = vICMSST + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.iSString);
                            dr["BCICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vBC));
                            dr["vPICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).pICMS));
                            dr["vlICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vICMS));
                        }

                        // The groups with substitution amounts (ICMS10, ICMS30, ICMS70, ICMS90,
                        // ICMSPart, SN201, SN202 and SN900) also fill vICMSST and vBCST, and
                        // through them the locals used for the ST note.
                        if (((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                        {
                            vICMSST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.iSString);
                            dr["CST"] = vICMSST + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.iSString);
                            dr["BCICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vBC));
                            dr["vPICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).pICMS));
                            dr["vlICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vICMS));
                            // The chained assignment stores the ST amount both in the column and
                            // in the local vICMSST, replacing the origin code it held, and vBC
                            // receives the ST base the same way.
                            dr["vICMSST"] = vICMSST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vICMSST));
                            dr["vBCST"] = vBC = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vBCST));
                        }

                        if (((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                        {
                            vICMSST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.iSString);
                            dr["CST"] = vICMSST + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.iSString);
                            dr["BCICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vBC));
                            dr["vPICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).pICMS));
                            dr["vlICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vICMS));
                        }

                        if (((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                        {
                            vICMSST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.iSString);
                            dr["CST"] = vICMSST + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.iSString);
                            dr["vICMSST"] = vICMSST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vICMSST));
                            dr["vBCST"] = vBC = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vBCST));
                        }

                        // ICMS40, ICMS60, ICMSST, SN101, SN102 and SN500 set only CST, and their
                        // amount columns stay unset.
                        if (((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                        {
                            vICMSST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.iSString);
                            dr["CST"] = vICMSST + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.iSString);
                        }

                        if (((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                        {
                            vICMSST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.iSString);
                            dr["CST"] = vICMSST + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.iSString);
                            dr["BCICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vBC));
                            dr["vPICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).pICMS));
                            dr["vlICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vICMS));
                        }

                        if (((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                        {
                            vICMSST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.iSString);
                            dr["CST"] = vICMSST + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.iSString);
                        }

                        if (((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                        {
                            vICMSST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.iSString);
                            dr["CST"] = vICMSST + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.iSString);
                            dr["BCICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vBC));
                            dr["vPICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).pICMS));
                            dr["vlICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vICMS));
                            dr["vICMSST"] = vICMSST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vICMSST));
                            dr["vBCST"] = vBC = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vBCST));
                        }
                        
                        if (((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                        {
                            vICMSST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.iSString);
                            dr["CST"] = vICMSST + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.iSString);
                            dr["BCICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vBC));
                            dr["vPICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).pICMS));
                            dr["vlICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vICMS));
                            dr["vICMSST"] = vICMSST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vICMSST));
                            dr["vBCST"] = vBC = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vBCST));
                        }

                        if (((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSPart))
                        {
                            vICMSST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.iSString);
                            dr["CST"] = vICMSST + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.iSString);
                            dr["BCICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vBC));
                            dr["vPICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).pICMS));
                            dr["vlICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vICMS));
                            dr["vICMSST"] = vICMSST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vICMSST));
                            dr["vBCST"] = vBC = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vBCST));
                        }

                        if (((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSST))
                        {
                            vICMSST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.iSString);
                            dr["CST"] = vICMSST + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.iSString);
                        }

                        // The Simples Nacional groups supply CSOSN where the others supply CST, so
                        // for them the CST column holds the origin code plus the CSOSN.
                        if (((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN101))
                        {
                            vICMSST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.iSString);
                            dr["CST"] = vICMSST + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.iSString);
                        }

                        if (((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN102))
                        {
                            vICMSST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.iSString);
                            dr["CST"] = vICMSST + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.iSString);
                        }

                        if (((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN201))
                        {
                            vICMSST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.iSString);
                            dr["CST"] = vICMSST + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.iSString);
                            dr["vICMSST"] = vICMSST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vICMSST));
                            dr["vBCST"] = vBC = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vBCST));
                        }

                        if (((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN202))
                        {
                            vICMSST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.iSString);
                            dr["CST"] = vICMSST + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.iSString);
                            dr["vICMSST"] = vICMSST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vICMSST));
                            dr["vBCST"] = vBC = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vBCST));
                        }

                        if (((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN500))
                        {
                            vICMSST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.iSString);
                            dr["CST"] = vICMSST + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.iSString);
                        }

                        if (((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN900))
                        {
                            vICMSST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.iSString);
                            dr["CST"] = vICMSST + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.iSString);
                            dr["BCICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vBC));
                            dr["vPICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).pICMS));
                            dr["vlICMS"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vICMS));
                            dr["vICMSST"] = vICMSST = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vICMSST));
                            dr["vBCST"] = vBC = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)Det.imposto.Items[0]).Item).vBCST));
                        }
                    }

                    // IPI is read only from Items[1], and only for the TIpiIPITrib group. Any
                    // other IPI group leaves ValorIpi unset.
                    if (Det.imposto.Items.Length > 1)
                    {
                        if (Det.imposto.Items[1].GetType() == typeof(TIpi))
                        {
                            if (((TIpi)Det.imposto.Items[1]).Item.GetType() == typeof(TIpiIPITrib))
                            {
                                dr["ValorIpi"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TIpiIPITrib)((TIpi)Det.imposto.Items[1]).Item).vIPI));

                                // When the first choice name is vBC, the second choice value,
                                // Items[1], is formatted and written to vIPI.
                                if (((TIpiIPITrib)((TIpi)Det.imposto.Items[1]).Item).ItemsElementName != null)
                                    if (((TIpiIPITrib)((TIpi)Det.imposto.Items[1]).Item).ItemsElementName[0] == ItemsChoiceType.vBC)
                                        dr["vIPI"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TIpiIPITrib)((TIpi)Det.imposto.Items[1]).Item).Items[1]));
                            }
                        }
                    }

                    #endregion

                    //Valor ICMS ST == 0.00 e Base de Calculo ICM ST == 0.00 então NÃO será inserido
                    if (vBC != "")
                        if (vICMSST != "")
                            if (vBC != "0,00" & vICMSST != "0,00")
                                texto += "\r\n" + "BC ICMS ST " + vBC + " ICMS ST " + vICMSST;

                    //Verificar divergencia entre o vUnCom (Valor Unitario de Comercialização) e vUnTrib (Valor Unitario de Tributação)
                    //É necessário imprimir o valor Unitário da unidade de tributação e a unidade
                    if (Det.prod.vUnCom != Det.prod.vUnTrib)
                    {
                        // This line is reached when the commercial and taxable unit prices differ
                        // as raw strings, so "10.00" and "10.0000" count as different. The taxable
                        // unit price is then printed with its own unit, e.g. a parsed 10 with unit
                        // "KG" gives "VALOR UNITARIO 10,00 UN.KG".
                        texto += "\r\n" + "VALOR UNITARIO " + string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(Det.prod.vUnTrib)) + " UN." + Det.prod.uTrib;
                    }

                    // The order reference and the item number share one line: "PEDIDO:" starts a
                    // new line, and NR.ITEM is appended to it. Example: xPed "A1" and nItemPed "3"
                    // add "\r\nPEDIDO:A1 NR.ITEM:3".
                    if (!string.IsNullOrWhiteSpace(Det.prod.xPed))
                        texto += "\r\n" + "PEDIDO:" + Det.prod.xPed;

                    if (!string.IsNullOrWhiteSpace(Det.prod.nItemPed))
                    {
                        // Without an order number, nothing has opened a line for this item number,
                        // so it starts its own line.
                        if (string.IsNullOrWhiteSpace(Det.prod.xPed))
                            texto += "\r\n";
                        texto += " NR.ITEM:" + Det.prod.nItemPed;
                    }

                    // A null note and an all-blank note are both skipped.
                    if (Det.infAdProd != null)
                    {
                        // Every \r in the note is replaced by \r\n before the note is appended
                        // after "INF ADC:".
                        if (Det.infAdProd.Trim() != "")
                            texto += "\r\n" + "INF ADC:" + Det.infAdProd.Replace("\r", "\r\n");
                    }

                    // Only the type of the first product-specific item is tested. For medicines,
                    // every entry is cast to TNFeInfNFeDetProdMed and adds one line with batch,
                    // quantity to three decimals, manufacturing and expiry dates and maximum
                    // consumer price.
                    if (Det.prod.Items != null)
                    {
                        //MEDICAMENTOS
                        if (Det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                            foreach (TNFeInfNFeDetProdMed Tp in Det.prod.Items)
                                texto += "\r\n" + "   LOTE " + Tp.nLote + " QTD  " + string.Format("{0:N3}", QuaneVia.Conversao.StringToDouble(Tp.qLote)) + " FAB " + Convert.ToDateTime(Tp.dFab).ToString("dd/MM/yyyy") + " Val " + Convert.ToDateTime(Tp.dVal).ToString("dd/MM/yyyy") + " P.MAX. CONS " + string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(Tp.vPMC));
                    }

                    if (Det.prod.Items != null)
                    {
                        //AUTOMÓVEIS
                        if (Det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            // Vehicle details come only from Items[0]. Three enum fields are first
                            // mapped to captions, and an unlisted value leaves its caption empty.
                            TNFeInfNFeDetProdVeicProd Tp = (TNFeInfNFeDetProdVeicProd)Det.prod.Items[0];
                            string Condicao = "";
                            string Operacao = "";
                            string Restricao = "";

                            switch (Tp.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item1: Condicao = "CONDIÇÃO DO VEICULO : ACABADO"; break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item2: Condicao = "CONDIÇÃO DO VEICULO : INACABADO"; break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item3: Condicao = "CONDIÇÃO DO VEICULO : SEMI-ACABADO"; break;
                            }

                            switch (Tp.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0: Operacao = "TIPO DA OPERACAO : Venda concessionária"; break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1: Operacao = "TIPO DA OPERACAO : Faturamento Direto (venda concessionário)"; break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2: Operacao = "TIPO DA OPERACAO : Venda Direta"; break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3: Operacao = "OUTROS"; break;
                            }

                            switch (Tp.tpRest)
                            {
                                case TNFeInfNFeDetProdVeicProdTpRest.Item0: Restricao = "RESTRIÇÃO : Não há"; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item1: Restricao = "RESTRIÇÃO : Alienação Fiduciária"; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item2: Restricao = "RESTRIÇÃO : Arrendamento Mercantil"; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item3: Restricao = "RESTRIÇÃO : Reserva de Dominio"; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item4: Restricao = "RESTRIÇÃO : Penhor"; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item9: Restricao = "RESTRIÇÃO : Consignação"; break;
                            }


                            // The vehicle block adds nine lines, each starting with \r\n, and the
                            // fields other than the three captions are concatenated without
                            // formatting.
                            texto += "\r\n INFORMAÇÕES VEICULO TIPO = " + Tp.tpVeic;
                            texto += " MODELO = " + Tp.cMod;
                            texto += "\r\n ANO FAB = " + Tp.anoFab;
                            texto += " ANO MOD = " + Tp.anoMod;
                            texto += "\r\n CHASSI = " + Tp.chassi;
                            texto += " NR. DO MOTOR = " + Tp.nMotor;
                            texto += "\r\n NR SERIE = " + Tp.nSerie;
                            texto += " CM3 = " + Tp.CMT;
                            texto += " POTENCIA = " + Tp.pot;
                            texto += " CILINDRADAS = " + Tp.cilin;
                            texto += "\r\n PESO LIQUIDO = " + Tp.pesoL;
                            texto += " PESO BRUTO = " + Tp.pesoB;
                            texto += "\r\n TIPO COMBUSTIVEL = " + Tp.tpComb;
                            texto += " DISTANCIA ENTRE EIXOS = " + Tp.dist;
                            texto += "\r\n COR = " + Tp.cCor;
                            texto += " COR DESCRIÇÃO = " + Tp.xCor;
                            texto += " COR DENATRAN = " + Tp.cCorDENATRAN;
                            texto += "\r\n CONDIÇÃO VEICULO = " + Condicao;
                            texto += " NR. DE SERIE CHASSI REMARCADO OU SUBSTITUIDO = " + Tp.VIN;
                            texto += " TIPO PINTURA = " + Tp.tpPint;
                            texto += "\r\n ESPOCIE DO VEICULO = " + Tp.espVeic;
                            texto += " TIPO DA OPERAÇÃO = " + Operacao;
                            texto += " NR. COMPETENCIA = " + Tp.lota;
                            texto += " RESTRIÇÃO DO VEICULO = " + Restricao;
                        }
                    }
                    // Produto receives the description plus every note gathered for this item, and
                    // this is the only place the item text reaches the row.
                    dr["Produto"] = texto;
                    dsDanfeEmitente.Tables["NFProdutos"].Rows.Add(dr);
                }

                // Reached only when every section succeeded. The data set then holds one row in
                // each of the six header tables and one NFProdutos row per det item.
                return dsDanfeEmitente;
            }
            catch (Exception e)
            {
                // Any failure is rethrown wrapped in EvbeRen with the original exception
                // inside, so no partial data set is returned.
                throw new QuaneVia.EvbeRen("@Erro ao gerar a Danfe! SRP(geraDanfeDataSet)", e, "Erro inesperado ao Gerar o DanfeSRP", "Tente reiniciar a Aplicação.", "Caso ocorra novamente entre em contato com a Ecológica Software");
            }
        }
    }
}
