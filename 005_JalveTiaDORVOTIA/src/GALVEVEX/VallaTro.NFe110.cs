/*
 * Turns an authorized NFe, wrapped in TNfeProc, into the typed dsDanfe DataSet used to print the
 * DANFE, converting each XML-bound value into display text. The static method walks the document
 * once, top to bottom. It builds one row for each header table (danfe, destinatario, fatura,
 * danfe_duplicata, danfe_impostos, danfeTransporte) and then one danfe_produto row per det item.
 * One scratch string, WS, is reused by every section to assemble keys, notes and free text, so
 * each section assigns it fresh before appending. Amounts are formatted with String.Format
 * patterns that follow the current culture. Any exception inside the build is caught and rethrown
 * as EvbeRen carrying fixed support text.
 */
using System;
using System.Data;
using QuaneVia;
using EnotaNFe.Modelos.MSEFAZ.PL_005a;

namespace JalveTia.DORVOTIA.GALVEVEX
{
    public partial class VallaTro
    {
        #region planilha danfe codigo de barras
        /// <summary>Preenche planilha da Danfe com código de barras</summary>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, byte[] logotipo, Modelos.TClienteWebR cliente)
        {
            // The try covers the whole build, so a failure in any section discards the partly
            // filled DataSet. The caller gets either the complete set or an EvbeRen.
            try
            {
                // Scratch buffer shared by all sections. It holds, in turn, the issuer document,
                // the padded number, the grouped keys, the legend and the complementary text, and
                // then, per product, the description plus notes. Each use assigns it before
                // appending.
                String WS;
                int x;                //utilização do laço for

                // Tables are looked up by the string form of DTDanfeEnum members, so those member
                // names must match the table names in the dsDanfe schema.
                dsDanfe dsDanfe = new dsDanfe();
                DataRow objRow;

                #region planilha danfe
                // NewRow only builds a detached row with the table's columns. It becomes part of
                // the table when Rows.Add is called at the end of the section.
                objRow = dsDanfe.Tables[DTDanfeEnum.danfe.ToString()].NewRow();

                // emit.Item holds the issuer's CNPJ or CPF digits. Fewer than 14 characters after
                // trimming is treated as a CPF, 14 or more as a CNPJ. The untrimmed value is what
                // gets passed to the formatter.
                WS = NFeProc.NFe.infNFe.emit.Item;
                //validando se deve ser cnpj ou cpf
                objRow["CNPJDestinatario"] =
                    (WS.Trim().Length < 14 ? Conversao.StringToCPF(WS) : Conversao.StringToCNPJ(WS));

                objRow["InscricaoEstadualEmitente"] = NFeProc.NFe.infNFe.emit.IE;
                objRow["InscricaoEstadualSubTributaria"] = NFeProc.NFe.infNFe.emit.IEST;
                objRow["NomeEmitente"] = NFeProc.NFe.infNFe.emit.xNome;

                objRow["LogradouroEmitente"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // nro is trimmed directly, so it must be present. A blank number yields an empty
                // string, and a number such as 120 yields ", 120" to follow the street.
                objRow["LogradouroEmitenteNumero"] = (NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim()!="" ? ", " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "" );
                objRow["LogradouroEmitenteComplemento"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                objRow["LogradouroEmitenteBairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                objRow["LogradouroEmitenteCidade"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                objRow["LogradouroEmitenteUF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF);
                // CEP and fone are both optional here: null or blank gives an empty cell,
                // otherwise the formatted value. The phone is prefixed by "Fone: ".
                objRow["LogradouroEmitenteCEP"] = (NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? (NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim()!="" ? Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "" ) : "");
                objRow["LogradouroEmitenteTelefone"] = (NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? (NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim()!="" ? "Fone: " + Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "") : "");
                // The usage text is left null as soon as cliente is non-null and any one of the
                // three application entries in ListaAplicacoes is non-null. With a null cliente,
                // or none of those entries, the fixed text is written.
                objRow["LogradouroEmitenteLcTxt"] =
                    (cliente != null
                     && (cliente.ListaAplicacoes[Modelos.TAplicacao.danfeBasico.ToString()] != null
                       || cliente.ListaAplicacoes[Modelos.TAplicacao.danfeRetRural.ToString()] != null
                       || cliente.ListaAplicacoes[Modelos.TAplicacao.danfeEmitentePagaFrete.ToString()] != null)
                       ? null : "02. Pecas Impressao Ilimitada JalveTia v 1.00.00 -   Monitora  LC  Utilizacao");

                // Set to 1 unconditionally, whichever branch was taken for the text above.
                objRow["LogradouroEmitenteLc"] = 1;

                // nNF is left-padded to nine digits and split into three dotted groups: "1234"
                // becomes "000001234" and then "000.001.234". A number longer than nine characters
                // is not padded, and only its first nine characters are shown.
                WS = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                objRow["Numero"] = WS.Substring(0, 3) + "." + WS.Substring(3, 3) + "." + WS.Substring(6, 3);
                // The series is padded to three digits, so "1" prints as "001". A longer value is
                // kept whole.
                objRow["Serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');

                // tpEmis, tpAmb and tpNF are written in their numeric form through the Numerico
                // option, not as enum names.
                objRow["Emissao"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.Numerico);
                objRow["AmbienteNFe"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.Numerico);

                objRow["TipoNFe"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.Numerico);
                // With no protNFe the cell is empty. Otherwise it reads the protocol number, a
                // slash, then dhRecbto as it is held in infProt.
                objRow["ProtocolodeAutorizacaodeUso"] = (NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + "/" + NFeProc.protNFe.infProt.dhRecbto);

                // The grouped key goes to ChaveAcesso for display only. The barcode column below
                // is built from infNFe.Id, not from this result.
                WS = GerarChave(NFeProc.NFe);
                // Inserts at 4, 9 … 39 group only the first 32 characters of GerarChave's result into
                // eight blocks of four. Anything after that stays as one unbroken block. Fewer
                // than 32 characters makes Insert throw.
                for (x = 4; x < 42; x = x + 5) { WS = WS.Insert(x, " "); }
                objRow["ChaveAcesso"] = WS;

                objRow["NaturezaOperacao"] = NFeProc.NFe.infNFe.ide.natOp;
                // DatadaSaida is filled only when dSaiEntSpecified is true, so an unset exit date
                // prints as empty rather than as a default date.
                objRow["DatadeEmissao"] = Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dEmi);
                objRow["DatadaSaida"] = (NFeProc.NFe.infNFe.ide.dSaiEntSpecified
                                            ? Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dSaiEnt)
                                            : "");


                // Reset before scanning the observations, so the legend is empty when infAdic,
                // obsCont or a matching field is absent.
                WS = "";
                if (NFeProc.NFe.infNFe.infAdic != null)
                {
                    if (NFeProc.NFe.infNFe.infAdic.obsCont != null)
                    {
                        foreach (TNFeInfNFeInfAdicObsCont p in NFeProc.NFe.infNFe.infAdic.obsCont)
                        {
                            // The match is case-insensitive and ignores surrounding spaces, so "
                            // Contingencia " also counts. If several entries match, the last one
                            // in the array wins. Each xCampo must be non-null for the comparison.
                            if (p.xCampo.ToLower().Trim() == "contingencia")
                            {
                                WS = p.xTexto;
                            }
                        }
                    }
                }
                objRow["Legenda"] = WS;


                // Every occurrence of "NFe" is removed from Id. Inserts at 4, 9 … 49 add ten
                // spaces, so the first 40 characters become ten groups of four: "12345678…" starts
                // "1234 5678 …". The last insert needs at least 40 characters left after the
                // removal, otherwise Insert throws.
                WS = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                for (x = 4; x < 50; x = x + 5) { WS = WS.Insert(x, " "); }
                objRow["ChaveAcessoBarCode"] = WS;


                // Each ICMSTot amount is parsed by Conversao.StringToDouble and formatted with
                // grouping and two decimals. Under a culture with comma grouping and dot decimals,
                // 1234.5 prints as "1,234.50".
                objRow["BaseICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                objRow["ValorICMS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                objRow["BaseICMSST"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                objRow["ValorICMSST"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));

                objRow["ValorTotalProdutos"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                objRow["ValorFrete"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                objRow["ValorSeguro"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                objRow["DescontoValor"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                objRow["OutrasDespesasAcessorias"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                objRow["ValorIPI"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                objRow["ValorTotalNota"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));

                objRow["IMAGEM"] = logotipo;



                // The complementary text is built by plain concatenation in a fixed order: infCpl,
                // the delivery place, the pickup place, then the tax authority note. No separator
                // is put between these parts, so each starts right after the previous one.
                WS = (NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl : "" );

                // The delivery and pickup blocks label each address part (N.:, C.:, B.:, M.:,
                // UF.:). A null part adds just its label, since concatenating null gives an empty
                // string.
                WS += (NFeProc.NFe.infNFe.entrega == null
                             ? ""
                             : "Local de Entrega: " + NFeProc.NFe.infNFe.entrega.xLgr  +
                             " N.: " + NFeProc.NFe.infNFe.entrega.nro +
                             " C.: " + NFeProc.NFe.infNFe.entrega.xCpl +
                             " B.: " + NFeProc.NFe.infNFe.entrega.xBairro +
                             " M.: " + NFeProc.NFe.infNFe.entrega.xMun +
                             " UF.: " + Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF));


                WS += (NFeProc.NFe.infNFe.retirada == null
                             ? ""
                             : "Local de Retirada: " + NFeProc.NFe.infNFe.retirada.xLgr +
                             " N.: " + NFeProc.NFe.infNFe.retirada.nro +
                             " C.: " + NFeProc.NFe.infNFe.retirada.xCpl +
                             " B.: " + NFeProc.NFe.infNFe.retirada.xBairro +
                             " M.: " + NFeProc.NFe.infNFe.retirada.xMun +
                             " UF.: " + Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF));


                // The tax authority note is added only when both infAdic and infAdFisco are
                // present.
                WS += (NFeProc.NFe.infNFe.infAdic != null ? (NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "Informa貿es Adicionais da Fiscaliza絲o: " + NFeProc.NFe.infNFe.infAdic.infAdFisco : "" ) : "" );

                // Line breaks become spaces so the text fits one report field. Only \n is
                // replaced, so a \r from CRLF input stays in the text.
                objRow["CalculoImposto"] =
                    WS.Replace("\n", " ");


                // The main row is added only after every column above was set. An exception
                // earlier leaves the table without it.
                dsDanfe.Tables[DTDanfeEnum.danfe.ToString()].Rows.Add(objRow);
                #endregion planilha danfe

                #region planilha destinatario
                objRow = dsDanfe.Tables[DTDanfeEnum.destinatario.ToString()].NewRow();
                // Each header row, and every product row, gets Mapeamento 1: the same value in
                // every table.
                objRow["Mapeamento"] = 1;

                //Se for cnpj
                WS = NFeProc.NFe.infNFe.dest.Item;
                // The recipient's CNPJ or CPF is chosen by the same length rule as the issuer's,
                // 14 or more trimmed characters meaning CNPJ, and it is written to
                // NomeDestinatario. The recipient's name itself goes to RazaoSocialDestinatario.
                objRow["NomeDestinatario"] =
                    (WS.Trim().Length >= 14 ? Conversao.StringToCNPJ(WS) : Conversao.StringToCPF(WS));

                objRow["RazaoSocialDestinatario"] = NFeProc.NFe.infNFe.dest.xNome;

                // Street, number and complement are joined into one line, and null or blank parts
                // are skipped. The number follows ", " and the complement a space, so "Rua A",
                // "10" and "Sala 2" give "Rua A, 10 Sala 2".
                WS = (NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "" );

                WS += (NFeProc.NFe.infNFe.dest.enderDest.nro != null
                             ? (NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != ""
                                 ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro
                                : "")
                             : "");

                WS += (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null
                             ? (NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != ""
                                 ? " " + NFeProc.NFe.infNFe.dest.enderDest.xCpl
                                : "")
                             : "");

                objRow["EnderecoDestinatario"] = WS;
                objRow["EnderecoDestinatarioBairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                objRow["EnderecoDestinatarioMunicipio"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                objRow["EnderecoDestinatarioUF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF);
                // CEP and phone are passed to the formatters as they are. Whatever those return
                // for null or blank input ends up in the cell.
                objRow["EnderecoDestinatarioCEP"] = Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                objRow["EnderecoDestinatarioFone"] = Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                objRow["InscricaoEstadualDestinatario"] = NFeProc.NFe.infNFe.dest.IE;

                dsDanfe.Tables[DTDanfeEnum.destinatario.ToString()].Rows.Add(objRow);


                #endregion planilha destinatario

                #region planilha fatura
                // The invoice row is added even when there is no cobr block, so the table always
                // receives one row.
                objRow = dsDanfe.Tables[DTDanfeEnum.fatura.ToString()].NewRow();
                objRow["Mapeamento"] = 1;


                // indPag values other than the three listed leave TipoPagamento unassigned.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0:
                        objRow["TipoPagamento"] = "Pagamento a Vista";
                        break;
                    case TNFeInfNFeIdeIndPag.Item1:
                        objRow["TipoPagamento"] = "Pagamento a Prazo";
                        break;
                    case TNFeInfNFeIdeIndPag.Item2:
                        objRow["TipoPagamento"] = "Outros";
                        break;
                }

                // cobr and fat are both optional; without them the invoice number, original,
                // discount and net columns stay unset. DescontoValor here is the invoice discount,
                // separate from the total discount in the main row.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        objRow["Fatura"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        objRow["ValorOriginal"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        objRow["DescontoValor"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        objRow["ValorLiquido"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }

                dsDanfe.Tables[DTDanfeEnum.fatura.ToString()].Rows.Add(objRow);
                #endregion planilha fatura

                #region planilha duplicata
                /// Visite a P당ina https://msdn.microsoft.com/pt-br/library/system.data.datarow.setnull(v=vs.110).aspx
                /// Para sua informa巫o os valores que n伋 foram atribuidos ficam como DBNull.
                /// Entre no Codigo DataSetDanfe.Designer.cs da Library e verifique o metodo IsColunaNome, voce ira ver que ele faz verificacao de null e dbnull, isso porque ? tem caso que vem null, setado direto, por exemplo quando voce PadLeft em String null, por isso tem as duas verificacoes.
                /// Agora, quando voce nao seta nada, e so cria um novo DataRow, e faz mapeamento depois, ai ele ficar DBNull.
                objRow = dsDanfe.Tables[DTDanfeEnum.danfe_duplicata.ToString()].NewRow();

                // Accumulators for the two column sets of the first layout. Each gathers
                // pipe-terminated entries in step with the others, so the Nth entries of parcela,
                // numero, vencimento and valor belong to the same duplicate.
                String danfe_duplicatas_parcela = "";
                String danfe_duplicatas_numero = "";
                String danfe_duplicatas_datavencimento = "";
                String danfe_duplicatas_valor = "";
                String danfe2_duplicatas_parcela = "";
                String danfe2_duplicatas_numero = "";
                String danfe2_duplicatas_datavencimento = "";
                String danfe2_duplicatas_valor = "";
                // Running installment number shared by both layouts. It starts at 1 and is
                // incremented only when an entry is written.
                int Ordenacao = 1;
                objRow["Mapeamento"] = 1;

                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // tpImp selects how installments are laid out. Any other value writes no
                        // duplicate columns, but the row is still added below with only Mapeamento
                        // set.
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case TNFeInfNFeIdeTpImp.Item0:
                                foreach (TNFeInfNFeCobrDup p in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    // Entries alternate between the two column sets: odd numbers
                                    // go to the first, even to the second. With three duplicates
                                    // the first parcela column reads "1/3|3/3|" and the second
                                    // "2/3|". Writing stops after the twentieth entry, while the
                                    // denominator still shows the full dup.Length.
                                    if (Ordenacao <= 20)
                                    {
                                        if (Ordenacao % 2 != 0)
                                        {
                                            danfe_duplicatas_parcela += Ordenacao++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "|";
                                            danfe_duplicatas_numero += p.nDup + "|";
                                            // A duplicate without a due date still adds an empty
                                            // field and its pipe, which keeps the four lists
                                            // aligned.
                                            danfe_duplicatas_datavencimento += (p.dVencSpecified ? Conversao.DateTimeToString(p.dVenc) : "") + "|";
                                            danfe_duplicatas_valor += String.Format("{0:#,##0.00}", Conversao.StringToDouble(p.vDup)) + "|";
                                        }
                                        else
                                        {
                                            danfe2_duplicatas_parcela += Ordenacao++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "|";
                                            danfe2_duplicatas_numero += p.nDup + "|";
                                            danfe2_duplicatas_datavencimento += (p.dVencSpecified ? Conversao.DateTimeToString(p.dVenc) : "") + "|";
                                            danfe2_duplicatas_valor += String.Format("{0:#,##0.00}", Conversao.StringToDouble(p.vDup)) + "|";
                                        }
                                    }
                                
                                }
                                // The eight accumulated strings are written once after the loop.
                                // An empty dup array writes empty strings, not DBNull.
                                objRow["DuplicataNumero"] = danfe_duplicatas_parcela;
                                objRow["DuplicataDocumento"] = danfe_duplicatas_numero;
                                objRow["DuplicataVencimento"] = danfe_duplicatas_datavencimento;
                                objRow["DuplicataValor"] = danfe_duplicatas_valor;
                                objRow["Duplicata2Numero"] = danfe2_duplicatas_parcela;
                                objRow["Duplicata2Documento"] = danfe2_duplicatas_numero;
                                objRow["Duplicata2Vencimento"] = danfe2_duplicatas_datavencimento;
                                objRow["Duplicata2Valor"] = danfe2_duplicatas_valor; break;
                            case TNFeInfNFeIdeTpImp.Item1:
                                foreach (TNFeInfNFeCobrDup p in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (Ordenacao <= 20)
                                    {
                                        if (danfe_duplicatas_parcela.Trim() != "") { danfe_duplicatas_parcela += " "; }

                                        // The second layout writes one running line into
                                        // DuplicataNumero only, e.g. "| Dup.1/2 Nro.: 001 Vecto.:
                                        // … Valor: 100.00 | Dup.2/2 …". A space goes before each
                                        // entry after the first, and the Vecto part appears only
                                        // when dVencSpecified is true. The same cap of 20 entries
                                        // applies.
                                        danfe_duplicatas_parcela += "| Dup." + Ordenacao++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " Nro.: " + p.nDup + " " + (p.dVencSpecified ? "Vecto.: " + Conversao.DateTimeToString(p.dVenc) : "" ) + " Valor: " + String.Format("{0:#,##0.00}", Conversao.StringToDouble(p.vDup));
                                    }
                                }

                                objRow["DuplicataNumero"] = danfe_duplicatas_parcela;
                                break;
                        }
                    }
                }

                dsDanfe.Tables[DTDanfeEnum.danfe_duplicata.ToString()].Rows.Add(objRow);
                #endregion planilha duplicata

                #region planilha impostos
                objRow = dsDanfe.Tables[DTDanfeEnum.danfe_impostos.ToString()].NewRow();
                objRow["Mapeamento"] = 1;
                // The tax row is always added. Its ISS columns are filled only when ISSQNtot
                // exists, with InscricaoMunicipal taken from the issuer's IM and DescricaoServico
                // receiving the formatted vServ amount.
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    objRow["InscricaoMunicipal"] = NFeProc.NFe.infNFe.emit.IM;
                    objRow["DescricaoServico"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    objRow["BaseISS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    objRow["ValorISS"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }
                dsDanfe.Tables[DTDanfeEnum.danfe_impostos.ToString()].Rows.Add(objRow);
                #endregion planilha impostos

                #region planilha danfeTransporte

                objRow = dsDanfe.Tables[DTDanfeEnum.danfeTransporte.ToString()].NewRow();
                objRow["Mapeamento"] = 1;

                // Without transp, the transport row is added with only Mapeamento set.
                if (NFeProc.NFe.infNFe.transp != null)
                {
                    string frete = "";
                    // Only freight modes 0 and 1 get a label. Any other mode writes an empty
                    // string to the column rather than leaving it DBNull.
                    switch (NFeProc.NFe.infNFe.transp.modFrete)
                    {
                        case TNFeInfNFeTranspModFrete.Item0:
                            frete = "0-Por conta do Remetente - CIF";
                            break;
                        case TNFeInfNFeTranspModFrete.Item1:
                            frete = "1-Por conta do Destinatario - FOB";
                            break;
                    }
                    objRow["FretePorContaIdentificador"] = frete;

                    if (NFeProc.NFe.infNFe.transp.transporta != null)
                    {
                        objRow["TransportadorRazaoSocial"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                        // The carrier document is optional. When present it follows the same
                        // 14-character CNPJ/CPF rule; otherwise the column stays unset.
                        if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                        {
                            WS = NFeProc.NFe.infNFe.transp.transporta.Item;
                            objRow["TransportadorCNPJ"] = (WS.Trim().Length >= 14 ? Conversao.StringToCNPJ(WS) : Conversao.StringToCPF(WS));
                        }
                        objRow["TransportadorEndereco"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                        objRow["TransportadorMunicipio"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                        // UF is written only when UFSpecified is true, so the enum's default value
                        // is not printed for an absent state.
                        if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                        {
                            objRow["TransportadorUF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF);
                        }
                        objRow["TransportadorInscricaoEstadual"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                    }

                    if (NFeProc.NFe.infNFe.transp.veicTransp != null)
                    {
                        objRow["VeiculoPlacaUf"] = NFeProc.NFe.infNFe.transp.veicTransp.placa;
                        objRow["VeiculoANTT"] = NFeProc.NFe.infNFe.transp.veicTransp.RNTC;
                        objRow["VeiculoUF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.veicTransp.UF);


                    }

                    if (NFeProc.NFe.infNFe.transp.vol != null)
                    {
                        // Only the first volume entry is shown and further volumes are ignored; an
                        // empty array throws at index 0. Weights use three decimals, so 12.5
                        // prints as "12.500".
                        objRow["VolumeQuantidade"] = NFeProc.NFe.infNFe.transp.vol[0].qVol;
                        objRow["VolumeEspecie"] = NFeProc.NFe.infNFe.transp.vol[0].esp;
                        objRow["VolumeMarca"] = NFeProc.NFe.infNFe.transp.vol[0].marca;
                        objRow["VolumeNumeracao"] = NFeProc.NFe.infNFe.transp.vol[0].nVol;
                        objRow["PesoBruto"] = String.Format("{0:#,##0.000}", Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoB));
                        objRow["PesoLiquido"] = String.Format("{0:#,##0.000}", Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoL));
                    }
                    
                }
                dsDanfe.Tables[DTDanfeEnum.danfeTransporte.ToString()].Rows.Add(objRow);

                #endregion planilha danfeTransporte

                #region planilha produtos

                // One product row per det entry, in document order. det must be non-null for the
                // foreach.
                foreach (TNFeInfNFeDet p in NFeProc.NFe.infNFe.det)
                {
                    objRow = dsDanfe.Tables[DTDanfeEnum.danfe_produto.ToString()].NewRow();
                    objRow["Mapeamento"] = 1;

                    objRow["ProdutoCodigo"] = p.prod.cProd;

                    // WS restarts with the product description for each item and then collects
                    // notes, each prefixed by "| ". The whole string ends up in Informacoes, the
                    // only column here that carries the description.
                    WS = p.prod.xProd;

                    objRow["ProdutoNCM"] = p.prod.NCM;
                    objRow["ProdutoCFOP"] = p.prod.CFOP;
                    objRow["ProdutoUnidade"] = p.prod.uCom;
                    // Quantity and unit price show four or five decimals: 2.5 prints as "2.5000",
                    // and 1.234567 is rounded at the optional fifth place to "1.23457".
                    objRow["ProdutoQtde"] = String.Format("{0:#,##0.0000#}", Conversao.StringToDouble(p.prod.qCom));
                    objRow["ProdutoVrUnitario"] = String.Format("{0:#,##0.0000#}", Conversao.StringToDouble(p.prod.vUnCom));
                    objRow["ValorTotalProdutos"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(p.prod.vProd));
                    // vDesc is copied as the raw string, without the parsing and formatting
                    // applied to the other amounts.
                    objRow["DescontoValor"] = p.prod.vDesc;


                    // Reset for every product, so an ST note is built only from this item's ICMS
                    // group. Where a group carries ST, valorSTProd takes the formatted vICMSST and
                    // baseSTProd the formatted vBCST.
                    string baseSTProd = "";
                    string valorSTProd = "";

                    if (p.imposto.ICMS != null)
                    {
                        if (p.imposto.ICMS.Item != null)
                        {
                            // The ICMS group is identified by exact runtime type, one concrete
                            // class per branch. Each branch writes the numeric origin followed by
                            // the numeric CST as the situation. Groups 10, 70 and 90 fill both the
                            // own and the ST columns, 30 and 60 only the ST columns, 20 and 51
                            // only the own columns, and 40 only the situation. Any other type
                            // leaves all ICMS columns unset.
                            if (p.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                            {
                                string OrigemMercadoria = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)(p.imposto.ICMS.Item)).orig, Conversao.dropDownListTipoDado.Numerico);
                                string CST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)(p.imposto.ICMS.Item)).CST, Conversao.dropDownListTipoDado.Numerico);

                                objRow["ProdutoIcmsSituacaoTributariaOrigem"] = OrigemMercadoria + CST;

                                objRow["ProdutoIcmsBC"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)(p.imposto.ICMS.Item)).vBC));
                                objRow["ProdutoIcmsAliquota"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)(p.imposto.ICMS.Item)).pICMS));
                                objRow["ProdutoIcmsValor"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)(p.imposto.ICMS.Item)).vICMS));

                            }
                            else if (p.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                            {
                                string OrigemMercadoria = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)(p.imposto.ICMS.Item)).orig, Conversao.dropDownListTipoDado.Numerico);
                                string CST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)(p.imposto.ICMS.Item)).CST, Conversao.dropDownListTipoDado.Numerico);

                                objRow["ProdutoIcmsSituacaoTributariaOrigem"] = OrigemMercadoria + CST;

                                objRow["ProdutoIcmsBC"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)(p.imposto.ICMS.Item)).vBC));
                                objRow["ProdutoIcmsAliquota"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)(p.imposto.ICMS.Item)).pICMS));
                                objRow["ProdutoIcmsValor"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)(p.imposto.ICMS.Item)).vICMS));
                                objRow["ProdutoIcmsBCST"] = valorSTProd = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)(p.imposto.ICMS.Item)).vICMSST));
                                objRow["ProdutoIcmsValorST"] = baseSTProd = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)(p.imposto.ICMS.Item)).vBCST));
                            }
                            else if (p.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                            {
                                string OrigemMercadoria = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)(p.imposto.ICMS.Item)).orig, Conversao.dropDownListTipoDado.Numerico);
                                string CST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)(p.imposto.ICMS.Item)).CST, Conversao.dropDownListTipoDado.Numerico);

                                objRow["ProdutoIcmsSituacaoTributariaOrigem"] = OrigemMercadoria + CST;

                                objRow["ProdutoIcmsBC"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)(p.imposto.ICMS.Item)).vBC));
                                objRow["ProdutoIcmsAliquota"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)(p.imposto.ICMS.Item)).pICMS));
                                objRow["ProdutoIcmsValor"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)(p.imposto.ICMS.Item)).vICMS));
                            }
                            else if (p.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                            {
                                string OrigemMercadoria = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)(p.imposto.ICMS.Item)).orig, Conversao.dropDownListTipoDado.Numerico);
                                string CST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)(p.imposto.ICMS.Item)).CST, Conversao.dropDownListTipoDado.Numerico);

                                objRow["ProdutoIcmsSituacaoTributariaOrigem"] = OrigemMercadoria + CST;

                                objRow["ProdutoIcmsBCST"] = valorSTProd = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)(p.imposto.ICMS.Item)).vICMSST));
                                objRow["ProdutoIcmsValorST"] = baseSTProd = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)(p.imposto.ICMS.Item)).vBCST));
                            }
                            else if (p.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                            {
                                string OrigemMercadoria = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)(p.imposto.ICMS.Item)).orig, Conversao.dropDownListTipoDado.Numerico);
                                string CST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)(p.imposto.ICMS.Item)).CST, Conversao.dropDownListTipoDado.Numerico);

                                objRow["ProdutoIcmsSituacaoTributariaOrigem"] = OrigemMercadoria + CST;
                            }
                            else if (p.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                            {
                                string OrigemMercadoria = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)(p.imposto.ICMS.Item)).orig, Conversao.dropDownListTipoDado.Numerico);
                                string CST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)(p.imposto.ICMS.Item)).CST, Conversao.dropDownListTipoDado.Numerico);

                                objRow["ProdutoIcmsSituacaoTributariaOrigem"] = OrigemMercadoria + CST;

                                objRow["ProdutoIcmsBC"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)(p.imposto.ICMS.Item)).vBC));
                                objRow["ProdutoIcmsAliquota"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)(p.imposto.ICMS.Item)).pICMS));
                                objRow["ProdutoIcmsValor"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)(p.imposto.ICMS.Item)).vICMS));
                            }
                            else if (p.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                            {
                                string OrigemMercadoria = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)(p.imposto.ICMS.Item)).orig, Conversao.dropDownListTipoDado.Numerico);
                                string CST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)(p.imposto.ICMS.Item)).CST, Conversao.dropDownListTipoDado.Numerico);

                                objRow["ProdutoIcmsSituacaoTributariaOrigem"] = OrigemMercadoria + CST;

                                objRow["ProdutoIcmsBCST"] = valorSTProd = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)(p.imposto.ICMS.Item)).vICMSST));
                                objRow["ProdutoIcmsValorST"] = baseSTProd = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)(p.imposto.ICMS.Item)).vBCST));
                            }
                            else if (p.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                            {
                                string OrigemMercadoria = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)(p.imposto.ICMS.Item)).orig, Conversao.dropDownListTipoDado.Numerico);
                                string CST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)(p.imposto.ICMS.Item)).CST, Conversao.dropDownListTipoDado.Numerico);

                                objRow["ProdutoIcmsSituacaoTributariaOrigem"] = OrigemMercadoria + CST;

                                objRow["ProdutoIcmsBC"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)(p.imposto.ICMS.Item)).vBC));
                                objRow["ProdutoIcmsAliquota"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)(p.imposto.ICMS.Item)).pICMS));
                                objRow["ProdutoIcmsValor"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)(p.imposto.ICMS.Item)).vICMS));
                                objRow["ProdutoIcmsBCST"] = valorSTProd = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)(p.imposto.ICMS.Item)).vICMSST));
                                objRow["ProdutoIcmsValorST"] = baseSTProd = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)(p.imposto.ICMS.Item)).vBCST));
                            }
                            else if (p.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                            {
                                string OrigemMercadoria = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)(p.imposto.ICMS.Item)).orig, Conversao.dropDownListTipoDado.Numerico);
                                string CST = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)(p.imposto.ICMS.Item)).CST, Conversao.dropDownListTipoDado.Numerico);

                                objRow["ProdutoIcmsSituacaoTributariaOrigem"] = OrigemMercadoria + CST;

                                objRow["ProdutoIcmsBC"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)(p.imposto.ICMS.Item)).vBC));
                                objRow["ProdutoIcmsAliquota"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)(p.imposto.ICMS.Item)).pICMS));
                                objRow["ProdutoIcmsValor"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)(p.imposto.ICMS.Item)).vICMS));
                                objRow["ProdutoIcmsBCST"] = valorSTProd = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)(p.imposto.ICMS.Item)).vICMSST));
                                objRow["ProdutoIcmsValorST"] = baseSTProd = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)(p.imposto.ICMS.Item)).vBCST));
                            }
                        }
                    }

                    if (p.imposto.IPI != null)
                    {
                        if (p.imposto.IPI.Item != null)
                        {
                            // Only the taxed IPI group is handled, and vIPI goes to ValorIPI in
                            // every case. When its first choice element is vBC, the value at
                            // Items[1] is formatted into ProdutoVrTotalIpi.
                            if (p.imposto.IPI.Item.GetType() == typeof(TNFeInfNFeDetImpostoIPIIPITrib))
                            {
                                objRow["ValorIPI"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)(p.imposto.IPI.Item)).vIPI));

                                if (((TNFeInfNFeDetImpostoIPIIPITrib)(p.imposto.IPI.Item)).ItemsElementName != null)
                                {
                                    if (((TNFeInfNFeDetImpostoIPIIPITrib)(p.imposto.IPI.Item)).ItemsElementName[0] == ItemsChoiceType.vBC)
                                    {
                                        objRow["ProdutoVrTotalIpi"] = String.Format("{0:#,##0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)(p.imposto.IPI.Item)).Items[1]));
                                    }
                                }
                            }
                        }
                    }


                    // The ST note needs both strings non-empty and neither equal to the literal
                    // "0.00", which matches a zero only where the culture formats it with a dot.
                    // Base 100.00 with value 18.00 appends "| ICMS Por Substituicao Tributaria -
                    // Base Calculo: 100.00, Valor: 18.00".
                    if (baseSTProd != "")
                    {
                        if (valorSTProd != "")
                        {
                            if (baseSTProd != "0.00")
                            {
                                if (valorSTProd != "0.00")
                                {
                                    WS += "| ICMS Por Substituicao Tributaria - Base Calculo: " + baseSTProd + ", Valor: " + valorSTProd;
                                }
                            }
                        }
                    }

                    // Unit prices are compared as raw strings, so "10.00" and "10.0" count as
                    // different. In that case the taxable unit price and taxable unit are added to
                    // the notes.
                    if (p.prod.vUnCom != p.prod.vUnTrib)
                    {
                        WS += "| Valor Unit/trib " + String.Format("{0:#,##0.0000#}", Conversao.StringToDouble(p.prod.vUnTrib)) + " Unidade " + p.prod.uTrib;
                    }

                    // Additional product information is appended only when it is non-blank, with
                    // its \n characters replaced by spaces.
                    if (p.infAdProd != null)
                    {
                        if (p.infAdProd.Trim() != "")
                        {
                            WS += "| Inf.: " + p.infAdProd.Replace("\n", " ");
                        }
                    }
                    
                    // The type of Items[0] decides the branch, so a non-null Items must hold at
                    // least one element. In the medicine branch every element is cast to
                    // TNFeInfNFeDetProdMed.
                    if (p.prod.Items != null)
                    {
                        if (p.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            string vPMCMed = "";
                            string loteMed = "";
                            foreach (TNFeInfNFeDetProdMed med in p.prod.Items)
                            {
                                            // Each lot adds its consumer price and lot number to
                                            // pipe-terminated lists, e.g. "12.50|13.00|". It also
                                            // adds a readable line with quantity (three decimals)
                                            // and manufacture and expiry dates to the notes.
                                            vPMCMed+=String.Format("{0:#,##0.00}", Conversao.StringToDouble(med.vPMC))+"|";
                                loteMed+=med.nLote+"|";
                                WS += "| lote " + med.nLote +
                                                     " qtd " + String.Format("{0:#,##0.000}", Conversao.StringToDouble(med.qLote)) +
                                                         " fab " + Conversao.DateTimeToString(med.dFab) +
                                                         " val " + Conversao.DateTimeToString(med.dVal) +
                                                             " pmc " + String.Format("{0:#,##0.00}", Conversao.StringToDouble(med.vPMC));
                            }
                            objRow["ProdutoMedicamentoVrPmc"] = vPMCMed;
                            objRow["ProdutoMedicamentoLote"] = loteMed;
                        }
                    }

                     // The vehicle branch reads only Items[0], even when Items holds more
                     // elements.
                     if (p.prod.Items != null)
                     {
                        if (p.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                             TNFeInfNFeDetProdVeicProd veicprod = (TNFeInfNFeDetProdVeicProd)p.prod.Items[0];

                             string condicao = "";
                             // Condition codes 1 and 2 are labelled with their code, and code 3
                             // with text only. Any other value leaves the label empty.
                             switch (veicprod.condVeic)
                             {
                                 case TNFeInfNFeDetProdVeicProdCondVeic.Item1:
                                     condicao = "1-Elétrico";
                                     break;
                                 case TNFeInfNFeDetProdVeicProdCondVeic.Item2:
                                     condicao = "2-Inacabado";
                                     break;
                                 case TNFeInfNFeDetProdVeicProdCondVeic.Item3:
                                     condicao = "Encerrado";
                                     break;
                             }


                             string tipoOperacao = "";
                             // Operation types 0 to 2 get a code and a label, and type 3 gets the
                             // word Outros. Any other value gives an empty label.
                             switch (veicprod.tpOp)
                             {
                                 case TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                     tipoOperacao = "0 - Venda concessionária";
                                     break;
                                 case TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                     tipoOperacao = "1 - Faturamento direto";
                                     break;
                                 case TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                     tipoOperacao = "2 - Venda direta";
                                     break;
                                 case TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                     tipoOperacao = "Outros";
                                     break;
                             }


                             
                             
                                    // All vehicle fields go into one note in this fixed order. The
                                    // fields are concatenated as they are held, with no
                                    // formatting.
                                    WS += "| Tipo do Veículo " + veicprod.tpVeic +
                                        " Modelo do veículo " + veicprod.cMod +
                                       " Ano de fabricação " + veicprod.anoFab +
                                      " Ano do modelo " + veicprod.anoMod +
                                     " Número do Chassi " + veicprod.chassi +
                                        " Motor " + veicprod.nMotor +
                                       " Serie " + veicprod.nSerie +
                                      " Kg " + veicprod.CMKG +
                                     " Potencia Motor " + veicprod.pot +
                                        " Cilindradas " + veicprod.CM3 +
                                       " Peso Liquido " + veicprod.pesoL +
                                      " Peso Bruto " + veicprod.pesoB +
                                     " Tipo do Combustível " + veicprod.tpComb +
                                        " Distancia entre Eixos " + veicprod.dist +
                                       " Cor " + veicprod.cCor +
                                      " Descripcion Cor " + veicprod.xCor +
                                     " Condicion " + condicao +
                                        " Codigo VIN " + veicprod.VIN +
                                       " Tipo do Veículo " + veicprod.tpVeic +
                                      " Especie do Veículo " + veicprod.espVeic +
                                     " Tipo de Operacion " + tipoOperacao +
                                        " RENAVAM " + veicprod.RENAVAM;
                        }
                     }

                 
                    // Informacoes carries the description plus every note gathered for this
                    // product, in the order they were appended.
                    objRow["Informacoes"] = WS;

                    dsDanfe.Tables[DTDanfeEnum.danfe_produto.ToString()].Rows.Add(objRow);
                }
                #endregion planilha produtos
                // This call adds one row to each header table and one danfe_produto row for each
                // det entry.
                return dsDanfe;
            }

            catch (Exception d)
            {
              
                // Every failure is rethrown as EvbeRen. Only the message and the inner
                // exception's message are kept; the original exception object is not attached.
                EvbeRen error = new EvbeRen(d.Message + "\n" + (d.InnerException != null ? d.InnerException.Message : ""));
                // The support text names the dataset and the method, so the error can be traced to
                // this build.
                error.InformacaoSuporte = "\n" +
                                         "Em Geracao do Danfe.\n" +
                                         "DataSet dsDanfe\n" +
                                         "Metodo geraDanfeDataSet";
                // OqueAconteceu and AcaoUsuario are fixed texts, the same for every failure; only
                // the message reflects the actual cause.
                error.OqueAconteceu = "Deve-se ao fato de que a exceção detectada sinaliza\n" +
                                     "que o xml passado de parametro esta em um formato incorreto\n" +
                                     "em que o danfe nao consegue interpreta-lo\n" +
                                     "Nao esquecendo de verificar se os campos necessarios no arquivo do CrystalReports\n" +
                                     "estão em seu formato numérico nos arquivos padrões. Pois o campo DataSet.Designer.cs\n" +
                                     "interpreta da seguinte maneira: nunca inicia por uma letra\n" +
                                     "Ex.: 1,2xx1,xx2,250xx,xxx3,x4x,x5,4x,5\n" +
                                     "Ex2.: 9,85,120,700,17,700,0263,2642,2204\n" 
                                     ;
                error.AcaoUsuario = "1º Passo: Verifique se a Danfe foi gerada Fora do Ambiente da SEFAZ.\n" +
                                    "2º Passo se no XML não conter a tag SUBMITTER na raiz\n" +
                                    "indica que a danfe esta sendo emitida de dentro do ambiente da SEFAZ.\n" +
                                    "Que é o ambiente que fica a GERACAODANFE\n" +
                                    "3º Passo:  Como todo programa ele não é perfeito\n" +
                                    "estamos sempre se aperfeiçoando a fim de atender todas as possibilidades\n" +
                                    "desta forma caso não encontre a solução, pedimos que contate nossa equipe de sistema\n" +
                                    "atualmente não se é possivel visualizar o erro por meio das log que fica no servidor.";

                // Throwing the new exception starts its stack trace here, in this catch block.
                throw error;

            }

        }
        #endregion planilha danfe codigo de barras
    }
}
