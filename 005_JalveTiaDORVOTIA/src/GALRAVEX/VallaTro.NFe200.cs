/*
 * Builds the dsDanfe DataSet that a DANFE printout is filled from, using one processed NFe
 * (TNfeProc). geraDanfeDataSet first switches the thread culture to pt-BR. It then walks the NFe
 * tree section by section and fills one new row in each of dadosNFe, dadosDestinatario,
 * dadosPagamentos, dadosDuplicatas, dadosRetorno and dadosTransporte, plus one dadosProdutos row
 * per det item. Most values are copied as they are or passed through Conversao helpers, and money
 * amounts become text with two decimals. Free-form notes for the header and for each product are
 * built by string concatenation into infAdic columns, and any error aborts the whole build.
 */
using System;
using System.Data;
using QuaneVia;
using EnotaNFe.Modelos.MSEFAZ.PL_006s;
using System.Globalization;
using System.Threading;
using System.Xml.Serialization;
using Modelos;

namespace JalveTia.DORVOTIA.GALRAVEX
{
    public partial class VallaTro
    {
        #region Gera DataSet da NFe
        /// <summary>
        /// Retorna o DataSet populado com os dados da NFe 
        /// </summary>
        /// <param name="NFeProc">XML de NFe processada</param>
        /// <param name="logotipo">Logotipo</param>
        /// <param name="cliente">Objeto para armazenar o resultado da consulta das dependências do cliente.</param>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, byte[] logotipo, TClienteWebR cliente)
        {
            // aux is a scratch string reused in turn for document numbers, the spaced keys, the
            // header note, the carrier document and the ICMS origin. Each use assigns it before
            // reading it, so earlier content never carries over into a later field.
            string aux;
            // rowDANFE is reused the same way and points at the row being filled. Each table's row
            // has to be added with Rows.Add before rowDANFE is pointed at the next NewRow,
            // otherwise the values written to it are lost.
            DataRow rowDANFE;
            // The typed DataSet is created first so that the tables named below (dadosNFe,
            // dadosProdutos and the rest) already exist. It reaches the caller only if every step
            // succeeds.
            dsDanfe resultado = new dsDanfe();
            try
            {
                // Sets CurrentCulture and CurrentUICulture on the calling thread when the culture
                // name differs from pt-BR, and the method does not restore them. Every later
                // Convert.ToDateTime and string.Format("{0:0.00}") runs under this culture, so
                // amounts get a comma decimal separator: 1234.5 is written "1234,50", with no
                // thousands grouping because the pattern is "0.00".
                if (Thread.CurrentThread.CurrentCulture.Name != "pt-BR")
                {
                    Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("pt-BR");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-BR");
                }
                // Header row for dadosNFe: emitter identity and address, invoice identification,
                // both spaced keys, dates, totals, logo and a combined note.
                rowDANFE = resultado.Tables["dadosNFe"].NewRow();
                aux = NFeProc.NFe.infNFe.emit.Item;
                // The document number in emit.Item is formatted as a CNPJ when its trimmed length
                // is 14 or more, and as a CPF otherwise, so an 11-digit value goes to StringToCPF.
                // A null Item throws on Trim and ends in the catch below.
                rowDANFE["Cnpj"] = aux.Trim().Length >= 14 ? Conversao.StringToCNPJ(aux) : Conversao.StringToCPF(aux);
                rowDANFE["IE"] = NFeProc.NFe.infNFe.emit.IE;
                rowDANFE["IEST"] = NFeProc.NFe.infNFe.emit.IEST;
                rowDANFE["Nome"] = NFeProc.NFe.infNFe.emit.xNome;
                rowDANFE["Endereco"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // A non-blank street number gets a ", " prefix so the report can print it right
                // after the street, and a blank one gives "". nro is trimmed without a null check,
                // so a missing number throws.
                rowDANFE["Numero"] = NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "";
                rowDANFE["Complemento"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                rowDANFE["Bairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                rowDANFE["Municipio"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                // UF uses the Texto mode of Conversao.EnumToString, while tpAmb, tpEmis and tpNF
                // below use Valor mode.
                rowDANFE["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.Texto);
                // CEP and phone accept both null and blank input and give "" in either case. Only
                // a non-blank value reaches the Conversao formatter, and the phone also gets a
                // "Fone: " prefix.
                rowDANFE["Cep"] = (NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "" : "");
                rowDANFE["Telefone"] = (NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Fone: " + Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "" : "");
                // versaoAplicativo is "sistema" only when cliente is not null and ListaAplicacoes
                // gives a non-null result for at least one of the three listed keys. A null
                // cliente, or no match, gives "autorização". The checks compare the indexer result
                // with null, so an absent key is expected to come back as null.
                rowDANFE["versaoAplicativo"] = (cliente != null ? (cliente.ListaAplicacoes["7838"] != null ||
                                                cliente.ListaAplicacoes["7871"] != null ||
                                                cliente.ListaAplicacoes["8026"] != null) ? "sistema" :
                                                "autorização" : "autorização");
                // Emitente is set to 1 in the row of every table filled here, so all rows from one
                // call carry the same value in that column.
                rowDANFE["Emitente"] = 1;
                // nNF is left-padded with zeros to nine characters and then cut into three groups
                // of three: "1234" becomes "000001234" and then "000.001.234". PadLeft never
                // shortens a string, so for a number longer than nine characters only the first
                // nine appear.
                aux = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                rowDANFE["nNF"] = aux.Substring(0, 3) + "." + aux.Substring(3, 3) + "." + aux.Substring(6, 3);
                // serie is padded to three characters, so "1" is shown as "001".
                rowDANFE["serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                // These three identification fields are stored in the Valor form of their enums
                // rather than as captions.
                rowDANFE["tpAmb"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.Valor);
                rowDANFE["tpEmis"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.Valor);
                rowDANFE["tpNF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.Valor);
                // When a protocol is present the field holds the protocol number, " - " and the
                // receipt time as text. An NFe without protNFe gets an empty string.
                rowDANFE["protocoloNFe"] = (NFeProc.protNFe != null ? NFeProc.protNFe.infProt.nProt + " - " + NFeProc.protNFe.infProt.dhRecbto.ToString() : "");
                // The key from GerarChaveNG is spaced for reading. Spaces are inserted at indices
                // 4, 9, ..., 39, eight in all, and each index already allows for the spaces added
                // before it. A 44-character key therefore shows as eight groups of four followed
                // by its last twelve characters together. The key needs at least 32 characters, or
                // Insert throws.
                aux = GerarChaveNG(NFeProc.NFe);
                for (int i = 4; i < 42; i += 5)
                    aux = aux.Insert(i, " ");
                rowDANFE["chave"] = aux;
                rowDANFE["natOperacao"] = NFeProc.NFe.infNFe.ide.natOp;
                // The emission date is parsed with Convert.ToDateTime under pt-BR and printed as
                // day, month and two-digit year. An empty dEmi is not guarded and throws.
                rowDANFE["dataEmissao"] = Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dEmi).ToString("dd/MM/yy");
                // The exit date is optional: null, empty or whitespace gives "", and anything else
                // gets the same dd/MM/yy conversion. horaSaida on the next line is copied without
                // any conversion.
                rowDANFE["dataSaida"] = (string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dSaiEnt).ToString("dd/MM/yy"));
                rowDANFE["horaSaida"] = NFeProc.NFe.infNFe.ide.hSaiEnt;
                // The second spaced key is built from Id. Every "NFe" substring is removed, then
                // ten spaces are inserted at 4, 9, ..., 49. A 44-digit key gives eleven groups of
                // four. At least 40 characters must remain after the removal, otherwise Insert
                // throws.
                aux = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                for (int i = 4; i < 50; i += 5)
                    aux = aux.Insert(i, " ");
                rowDANFE["chaveInd"] = aux;
                // All ICMSTot totals follow one pattern: StringToDouble turns the schema string
                // into a number, and "{0:0.00}" renders it with exactly two decimals under pt-BR.
                // If StringToDouble reads "150.5" as 150.5, the column gets "150,50".
                rowDANFE["baseICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                rowDANFE["ValorICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                rowDANFE["baseICMSST"] = string.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                rowDANFE["ValorICMSST"] = string.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                rowDANFE["TotalProdutos"] = string.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                rowDANFE["TotalFrete"] = string.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                rowDANFE["TotalSeguro"] = string.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                rowDANFE["TotalDesconto"] = string.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                rowDANFE["TotalDespAcess"] = string.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                rowDANFE["TotalIPI"] = string.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                rowDANFE["TotalNota"] = string.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                // The logo bytes go into the header row as given, for the report to draw.
                rowDANFE["logotipo"] = logotipo;
                // aux is reset because the header note is built by appending, in this order:
                // trailer lines, infCpl, delivery place, pickup place and the fiscal note.
                aux = "";
                // Only entries whose ItemsElementName is reboque are listed. Items and
                // ItemsElementName are read with the same index, so the two arrays must line up
                // entry by entry.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                    for (int i = 0; i < NFeProc.NFe.infNFe.transp.ItemsElementName.Length; i++)
                        if (NFeProc.NFe.infNFe.transp.ItemsElementName[i] == ItemsChoiceType5.reboque)
                        {
                            // Each trailer becomes one CRLF-ended line "Placa. ... - RNTC. ... -
                            // UF. ...", so two trailers give two lines ahead of the rest of the
                            // note.
                            aux += "Placa. " + ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).placa;
                            aux += " - RNTC. " + ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).RNTC;
                            aux += " - UF. " + Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).UF, Conversao.dropDownListTipoDado.Texto) + "\r\n";
                        }
                // infCpl follows any trailer lines directly with no separator. A missing infAdic
                // adds nothing.
                aux += (NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl : "");
                // The delivery place starts on a new line with its label, followed by street,
                // number, complement, district, city and state in a fixed order. Fields are
                // concatenated as they are, so a null complement still leaves its ", " separator
                // in place.
                aux += (NFeProc.NFe.infNFe.entrega != null ? " \r\n Local de Entrega: " + NFeProc.NFe.infNFe.entrega.xLgr +
                                                             ", " + NFeProc.NFe.infNFe.entrega.nro +
                                                             ", " + NFeProc.NFe.infNFe.entrega.xCpl +
                                                             " - " + NFeProc.NFe.infNFe.entrega.xBairro +
                                                             " - " + NFeProc.NFe.infNFe.entrega.xMun +
                                                             " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.Texto) : "");
                // The pickup place uses the same layout under its own label and comes after the
                // delivery place when both exist.
                aux += (NFeProc.NFe.infNFe.retirada != null ? " \r\n Local de Retirada: " + NFeProc.NFe.infNFe.retirada.xLgr +
                                                              ", " + NFeProc.NFe.infNFe.retirada.nro +
                                                              ", " + NFeProc.NFe.infNFe.retirada.xCpl +
                                                              " - " + NFeProc.NFe.infNFe.retirada.xBairro +
                                                              " - " + NFeProc.NFe.infNFe.retirada.xMun +
                                                              " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.Texto) : "");
                // The fiscal note is appended last, after a blank line and its heading, and only
                // when both infAdic and infAdFisco are present.
                aux += (NFeProc.NFe.infNFe.infAdic != null ? (NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "\r\n \r\n Informações Adicionais: " + NFeProc.NFe.infNFe.infAdic.infAdFisco : "") : "");
                rowDANFE["infAdic"] = aux.Replace("\r\n", "\r\n");
                // Adding the row completes dadosNFe, which gets a single row per call.
                resultado.Tables["dadosNFe"].Rows.Add(rowDANFE);

                // Recipient row for dadosDestinatario. The CNPJ/CPF choice uses the same
                // 14-character rule as the emitter.
                rowDANFE = resultado.Tables["dadosDestinatario"].NewRow();
                rowDANFE["Emitente"] = 1;
                aux = NFeProc.NFe.infNFe.dest.Item;
                rowDANFE["Cnpj"] = aux.Trim().Length >= 14 ? Conversao.StringToCNPJ(aux) : Conversao.StringToCPF(aux);
                rowDANFE["Nome"] = NFeProc.NFe.infNFe.dest.xNome;
                // Street, number and complement are merged into one Endereco string: street, then
                // ", number" when non-blank, then " - complement" when non-blank. For street S,
                // number 10 and no complement the result is "S, 10". Each part accepts null.
                aux = (NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "");
                aux += (NFeProc.NFe.infNFe.dest.enderDest.nro != null ? NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "" : "");
                aux += (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "" : "");
                rowDANFE["Endereco"] = aux;
                rowDANFE["Bairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                rowDANFE["Municipio"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                rowDANFE["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.Texto);
                // CEP and phone go straight to the Conversao formatters, without the null or blank
                // handling used for the emitter, and the phone gets no "Fone: " prefix.
                rowDANFE["Cep"] = Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                rowDANFE["Telefone"] = Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                rowDANFE["IE"] = NFeProc.NFe.infNFe.dest.IE;
                resultado.Tables["dadosDestinatario"].Rows.Add(rowDANFE);

                // Payment row: the indicator text comes from indPag. A value outside Item0, Item1
                // and Item2 matches no case and leaves indicador unset.
                rowDANFE = resultado.Tables["dadosPagamentos"].NewRow();
                rowDANFE["Emitente"] = 1;
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0:
                        rowDANFE["indicador"] = "À vista";
                        break;
                    case TNFeInfNFeIdeIndPag.Item1:
                        rowDANFE["indicador"] = "À prazo";
                        break;
                    case TNFeInfNFeIdeIndPag.Item2:
                        rowDANFE["indicador"] = "Outros";
                        break;
                }

                // Invoice fields are filled only when both cobr and cobr.fat exist; otherwise the
                // row is still added with only Emitente and indicador. TotalDesconto in this table
                // holds the invoice discount fat.vDesc, not the ICMSTot discount shown in the
                // header.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        rowDANFE["fatNumero"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        rowDANFE["fatOriginal"] = string.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        rowDANFE["TotalDesconto"] = string.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        rowDANFE["fatLiquido"] = string.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }
                resultado.Tables["dadosPagamentos"].Rows.Add(rowDANFE);

                // The installment row gets its text columns from cobr.dup, laid out according to
                // the print orientation tpImp. The accumulators start empty, so a missing cobr or
                // dup still adds a row that carries only Emitente.
                rowDANFE = resultado.Tables["dadosDuplicatas"].NewRow();
                string numDups = "";
                string numFats = "";
                string DatasVenc = "";
                string vencimentos = "";
                string numDups1 = "";
                string numFats1 = "";
                string DatasVenc1 = "";
                string vencimentos1 = "";
                rowDANFE["Emitente"] = 1;
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // n numbers the installments from 1 and goes up only when an installment
                        // is written, so at most 24 are shown. Later installments are still
                        // visited but skipped. Each label reads "n de total", where total is the
                        // full dup count, so with 30 installments the last one printed reads "24
                        // de 30".
                        int n = 1;
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            // Portrait splits installments between two column sets: odd n goes to
                            // the plain columns and even n to the columns ending in 1. With five
                            // installments the first set lists 1, 3 and 5 and the second lists 2
                            // and 4. The four strings of a set each grow by one CRLF-ended line
                            // per installment, so line k of each column refers to the same
                            // installment.
                            case TNFeInfNFeIdeTpImp.Item1: // Retrato
                                foreach (TNFeInfNFeCobrDup d in NFeProc.NFe.infNFe.cobr.dup)
                                    if (n <= 24)
                                        if (n % 2 != 0)
                                        {
                                            numDups += n++ + " de " + NFeProc.NFe.infNFe.cobr.dup.Length + "\r\n";
                                            numFats += d.nDup + "\r\n";
                                            // An empty dVenc prints no date but still adds its
                                            // line break, which keeps the date column aligned with
                                            // the number, invoice and value columns.
                                            DatasVenc += (d.dVenc != "" ? Convert.ToDateTime(d.dVenc).ToString("dd/MM/yy") : "") + "\r\n";
                                            vencimentos += string.Format("{0:0.00}", Conversao.StringToDouble(d.vDup)) + "\r\n";
                                        }
                                        else
                                        {
                                            numDups1 += n++ + " de " + NFeProc.NFe.infNFe.cobr.dup.Length + "\r\n";
                                            numFats1 += d.nDup + "\r\n";
                                            DatasVenc1 += (d.dVenc != "" ? Convert.ToDateTime(d.dVenc).ToString("dd/MM/yy") : "") + "\r\n";
                                            vencimentos1 += string.Format("{0:0.00}", Conversao.StringToDouble(d.vDup)) + "\r\n";
                                        }
                                rowDANFE["DuplicataNumero"] = numDups;
                                rowDANFE["DuplicataFatura"] = numFats;
                                rowDANFE["DuplicataData"] = DatasVenc;
                                rowDANFE["DuplicataValor"] = vencimentos;
                                rowDANFE["DuplicataNumero1"] = numDups1;
                                rowDANFE["DuplicataFatura1"] = numFats1;
                                rowDANFE["DuplicataData1"] = DatasVenc1;
                                rowDANFE["DuplicataValor1"] = vencimentos1;
                                break;
                            // Landscape puts every installment into DuplicataNumero only, each as
                            // "n de total - nDup - date - value", joined by " \r\n ". The
                            // separator goes before every entry but the first, which is detected
                            // by numDups still being blank. Any other tpImp value leaves all
                            // Duplicata columns unset.
                            case TNFeInfNFeIdeTpImp.Item2: // Paisagem
                                foreach (TNFeInfNFeCobrDup d in NFeProc.NFe.infNFe.cobr.dup)
                                    if (n <= 24)
                                    {
                                        if (numDups.Trim() != "")
                                            numDups += " \r\n ";
                                        numDups += n++ + " de " + NFeProc.NFe.infNFe.cobr.dup.Length + " - " + d.nDup +
                                                   " - " + (d.dVenc != "" ? Convert.ToDateTime(d.dVenc).ToString("dd/MM/yy") : "") +
                                                   " - " + string.Format("{0:0.00}", Conversao.StringToDouble(d.vDup));
                                    }
                                rowDANFE["DuplicataNumero"] = numDups;
                                break;
                        }
                    }
                }
                resultado.Tables["dadosDuplicatas"].Rows.Add(rowDANFE);

                // dadosRetorno holds the ISSQN totals and is filled only when ISSQNtot exists. Its
                // baseICMS column receives the ISSQN base vBC, and InscrMunTom takes the emitter's
                // IM.
                rowDANFE = resultado.Tables["dadosRetorno"].NewRow();
                rowDANFE["Emitente"] = 1;
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    rowDANFE["InscrMunTom"] = NFeProc.NFe.infNFe.emit.IM;
                    rowDANFE["TotalServ"] = string.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    rowDANFE["baseICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    rowDANFE["vISS"] = string.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }
                resultado.Tables["dadosRetorno"].Rows.Add(rowDANFE);

                // Transport row: freight mode caption, carrier, vehicle and volumes.
                rowDANFE = resultado.Tables["dadosTransporte"].NewRow();
                rowDANFE["Emitente"] = 1;
                string aux2 = "";
                // modFrete is mapped to a fixed caption that starts with its code. A value outside
                // Item0, Item1, Item2 and Item9 leaves Frete as "".
                switch (NFeProc.NFe.infNFe.transp.modFrete)
                {
                    case TNFeInfNFeTranspModFrete.Item0:
                        aux2 = "0 - Contratação do Frete por conta do Remetente (CIF)";
                        break;
                    case TNFeInfNFeTranspModFrete.Item1:
                        aux2 = "1 - Contratação do Frete por conta do Destinatário (FOB)";
                        break;
                    case TNFeInfNFeTranspModFrete.Item2:
                        aux2 = "2 - Contratação do Frete por conta de Terceiros";
                        break;
                    case TNFeInfNFeTranspModFrete.Item9:
                        aux2 = "9 - Sem Ocorrência de Transporte";
                        break;
                }
                rowDANFE["Frete"] = aux2;
                // Carrier data is written only when transporta exists, and its document number
                // uses the same 14-character CNPJ/CPF rule. UF is written only when UFSpecified is
                // true, because in the XmlSerializer Specified pattern the enum field holds its
                // default value when the element is absent.
                if (NFeProc.NFe.infNFe.transp.transporta != null)
                {
                    rowDANFE["Nome"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                    if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                    {
                        aux = NFeProc.NFe.infNFe.transp.transporta.Item;
                        rowDANFE["Cnpj"] = aux.Trim().Length >= 14 ? Conversao.StringToCNPJ(aux) : Conversao.StringToCPF(aux);
                    } rowDANFE["Endereco"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    rowDANFE["Municipio"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                    if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                        rowDANFE["UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.Texto);
                    rowDANFE["IE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }
                // Vehicle columns come only from the first transport item, and only when its
                // element name is veicTransp. Trailers listed in the header note are not repeated
                // here.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                    if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == ItemsChoiceType5.veicTransp)
                    {
                        rowDANFE["Placa"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                        rowDANFE["RNTC"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                        rowDANFE["UFVeiculo"] = Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF, Conversao.dropDownListTipoDado.Texto);
                    }
                // Each volume adds one CRLF-ended line to each of the six columns, so line k of
                // Qtde, Especie, Marca, Numeracao, PesoBruto and PesoLiquido describes the same
                // volume. Weights get two decimals.
                if (NFeProc.NFe.infNFe.transp.vol != null)
                {
                    string qVol = "";
                    string esp = "";
                    string marca = "";
                    string nVol = "";
                    string pesoB = "";
                    string pesoL = "";

                    foreach (TNFeInfNFeTranspVol v in NFeProc.NFe.infNFe.transp.vol)
                    {
                        qVol += v.qVol + "\r\n";
                        esp += v.esp + "\r\n";
                        marca += v.marca + "\r\n";
                        nVol += v.nVol + "\r\n";
                        pesoB += string.Format("{0:0.00}", Conversao.StringToDouble(v.pesoB)) + "\r\n";
                        pesoL += string.Format("{0:0.00}", Conversao.StringToDouble(v.pesoL)) + "\r\n";
                    }
                    rowDANFE["Qtde"] = qVol;
                    rowDANFE["Especie"] = esp;
                    rowDANFE["Marca"] = marca;
                    rowDANFE["Numeracao"] = nVol;
                    rowDANFE["PesoBruto"] = pesoB;
                    rowDANFE["PesoLiquido"] = pesoL;
                }
                resultado.Tables["dadosTransporte"].Rows.Add(rowDANFE);

                // One dadosProdutos row per det item, in document order. descricao starts as the
                // product name, collects the extra notes below and ends up in the row's infAdic
                // column.
                foreach (TNFeInfNFeDet det in NFeProc.NFe.infNFe.det)
                {
                    rowDANFE = resultado.Tables["dadosProdutos"].NewRow();
                    rowDANFE["Emitente"] = 1;
                    rowDANFE["ProdutoCodigo"] = det.prod.cProd; // código do produto na empresa do emitente
                    string descricao = det.prod.xProd; // descrição do produto
                    rowDANFE["ProdutoNCM"] = det.prod.NCM; // código a Tabela NCM
                    // CFOP uses the single-argument EnumToString overload, unlike the other enum
                    // fields here, which pass a mode.
                    rowDANFE["ProdutoCFOP"] = Conversao.EnumToString(det.prod.CFOP);// Código Fiscal de Operação e Prestações (CFOP)
                    rowDANFE["ProdutoUnidade"] = det.prod.uCom;  // unidade comercial do produto
                    // Quantity and unit price get two decimals like the money columns, so a
                    // quantity of 2.5 shows as "2,50" and 0.3333 shows as "0,33".
                    rowDANFE["ProdutoQuantidade"] = string.Format("{0:0.00}", Conversao.StringToDouble(det.prod.qCom)); // quantidade comercial do produto
                    rowDANFE["ProdutoValorUnitario"] = string.Format("{0:0.00}", Conversao.StringToDouble(det.prod.vUnCom)); // Valor unitário de comercialização
                    rowDANFE["TotalProdutos"] = string.Format("{0:0.00}", Conversao.StringToDouble(det.prod.vProd)); // valor total bruto dos produtos ou serviços
                    rowDANFE["TotalDesconto"] = string.Format("{0:0.00}", Conversao.StringToDouble(det.prod.vDesc)); // valor do desconto
                    // baseSTi and STVi stay "" unless the matched ICMS group carries substitution
                    // values. Together they decide later whether the ST note is added to the
                    // description.
                    string baseSTi = "";
                    string STVi = "";
                    // ICMS is read only from Items[0], and only when that entry has exactly the
                    // ICMS type. The chain then compares the exact runtime type of the inner
                    // group, one branch per group, and a group matching no branch leaves every
                    // ICMS column unset.
                    if (det.imposto.Items[0].GetType() == typeof(TNFeInfNFeDetImpostoICMS))
                    {
                        // In every branch ProdutoCST is the origin value followed by the CST
                        // (CSOSN in the SN groups), both in Valor mode: if orig gives "0" and CST
                        // gives "10", ProdutoCST is "010". Only the fields a group carries are
                        // written, and all other columns stay unset.
                        if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            aux = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["ProdutoCST"] = aux + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["baseICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            rowDANFE["ProdutoAliquotaICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            rowDANFE["ValorICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                        {
                            // This group, like 70, 90, Part and SN900 below, also carries ST
                            // values. Each ST value is written to its column and, through the
                            // chained assignment, kept in STVi or baseSTi for the description
                            // note.
                            aux = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["ProdutoCST"] = aux + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["baseICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            rowDANFE["ProdutoAliquotaICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            rowDANFE["ValorICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            rowDANFE["ProdutoValorICMSST"] = STVi = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            rowDANFE["baseICMSST"] = baseSTi = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                        {
                            // Groups 00, 20 and 51 write their own base, rate and value but no ST
                            // figures, so STVi and baseSTi stay empty for their items.
                            aux = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["ProdutoCST"] = aux + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["baseICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            rowDANFE["ProdutoAliquotaICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            rowDANFE["ValorICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                        {
                            // This group has only ST values and no base, rate or amount of its
                            // own, so only the CST and the ST columns are filled.
                            aux = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["ProdutoCST"] = aux + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["ProdutoValorICMSST"] = STVi = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            rowDANFE["baseICMSST"] = baseSTi = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                        {
                            // Only the CST is written for this group, and its base, rate and value
                            // columns stay empty. Groups 60, ST, SN101, SN102, SN201, SN202 and
                            // SN500 below are handled the same way.
                            aux = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["ProdutoCST"] = aux + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                        {
                            aux = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["ProdutoCST"] = aux + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["baseICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            rowDANFE["ProdutoAliquotaICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            rowDANFE["ValorICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                        {
                            aux = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["ProdutoCST"] = aux + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                        {
                            aux = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["ProdutoCST"] = aux + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["baseICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            rowDANFE["ProdutoAliquotaICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            rowDANFE["ValorICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            rowDANFE["ProdutoValorICMSST"] = STVi = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            rowDANFE["baseICMSST"] = baseSTi = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                        {
                            aux = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["ProdutoCST"] = aux + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["baseICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            rowDANFE["ProdutoAliquotaICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            rowDANFE["ValorICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            rowDANFE["ProdutoValorICMSST"] = STVi = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            rowDANFE["baseICMSST"] = baseSTi = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSPart))
                        {
                            // Part carries both its own ICMS and ST values and fills the same
                            // columns as group 90.
                            aux = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["ProdutoCST"] = aux + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["baseICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            rowDANFE["ProdutoAliquotaICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            rowDANFE["ValorICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            rowDANFE["ProdutoValorICMSST"] = STVi = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            rowDANFE["baseICMSST"] = baseSTi = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSST))
                        {
                            aux = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["ProdutoCST"] = aux + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Valor);
                        }

                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN101))
                        {
                            aux = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["ProdutoCST"] = aux + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Valor);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN102))
                        {
                            aux = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["ProdutoCST"] = aux + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Valor);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN201))
                        {
                            aux = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["ProdutoCST"] = aux + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Valor);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN202))
                        {
                            aux = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["ProdutoCST"] = aux + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Valor);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN500))
                        {
                            aux = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["ProdutoCST"] = aux + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Valor);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN900))
                        {
                            // SN900 is the only SN group here whose base, rate, value and ST
                            // figures are printed.
                            aux = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["ProdutoCST"] = aux + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Valor);
                            rowDANFE["baseICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            rowDANFE["ProdutoAliquotaICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            rowDANFE["ValorICMS"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            rowDANFE["ProdutoValorICMSST"] = STVi = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            rowDANFE["baseICMSST"] = baseSTi = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                    }
                    // IPI is read from Items[1] only when there is more than one tax entry, that
                    // entry is the IPI type and its inner group is IPITrib. Other IPI groups leave
                    // TotalIPI and ProdutoAliquotaIPI unset.
                    if (det.imposto.Items.Length > 1)
                        if (det.imposto.Items[1].GetType() == typeof(TNFeInfNFeDetImpostoIPI))
                            if (((TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item.GetType() == typeof(TNFeInfNFeDetImpostoIPIIPITrib))
                            {
                                rowDANFE["TotalIPI"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item).vIPI));
                                // The rate is taken only when the first element name of the
                                // IPITrib group is vBC, and it is then read from Items[1] of that
                                // group, the entry after the base.
                                if (((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item).ItemsElementName != null)
                                    if (((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item).ItemsElementName[0] == ItemsChoiceType.vBC)
                                        rowDANFE["ProdutoAliquotaIPI"] = string.Format("{0:0.00}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item).Items[1]));
                            }
                    // The ST note is added only when both strings are non-empty and neither equals
                    // "0.00". It is placed directly after the product name with no leading
                    // separator.
                    if (STVi != "")
                        if (baseSTi != "")
                            if (STVi != "0.00")
                                if (baseSTi != "0.00")
                                    descricao += "Base Cálc. ST: " + baseSTi + "\r\nVlr. ST: " + STVi;
                    // vUnCom and vUnTrib are compared as text. When the text differs, the taxable
                    // unit price with two decimals and uTrib are appended, so vUnTrib "5.00" adds
                    // " Vlr.Unit.Trib: 5,00" followed by the unit.
                    if (det.prod.vUnCom != det.prod.vUnTrib)
                        descricao += " Vlr.Unit.Trib: " + string.Format("{0:0.00}", Conversao.StringToDouble(det.prod.vUnTrib)) + " " + det.prod.uTrib;
                    if (!string.IsNullOrWhiteSpace(det.prod.xPed))
                        descricao += " Item Pedido de Compra: " + det.prod.xPed;
                    // nItemPed goes on its own line when there is no xPed, and on the same line
                    // after the purchase order text when there is one.
                    if (!string.IsNullOrWhiteSpace(det.prod.nItemPed))
                    {
                        if (string.IsNullOrWhiteSpace(det.prod.xPed))
                            descricao += "\r\n";
                        descricao += " nItemPed: " + det.prod.nItemPed;
                    }
                    // The product complement starts on a new line with the Inf.Complem. label. A
                    // null or blank infAdProd adds nothing.
                    if (det.infAdProd != null)
                        if (det.infAdProd.Trim() != "")
                            descricao += " \r\n  Inf.Complem.: " + det.infAdProd.Replace("\r\n", "\r\n");
                    // When the first entry of prod.Items is a medicine record, every entry is read
                    // as one and adds a line with lot, quantity, manufacturing and expiry dates
                    // (dd/MM/yy) and maximum consumer price. The loop casts each entry, so all
                    // entries are expected to be medicine records.
                    if (det.prod.Items != null)
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                            foreach (TNFeInfNFeDetProdMed m in det.prod.Items)
                                descricao += " \r\n" +
                                     " Medicamento: Lote: " + m.nLote + " Qtde: " + string.Format("{0:0.00}", Conversao.StringToDouble(m.qLote)) +
                                     " Fab.: " + Convert.ToDateTime(m.dFab).ToString("dd/MM/yy") +
                                     " Val.: " + Convert.ToDateTime(m.dVal).ToString("dd/MM/yy") +
                                     " Preço Máx. Cons.: " + string.Format("{0:0.00}", Conversao.StringToDouble(m.vPMC));
                    // A vehicle record is read only from the first entry of prod.Items. The three
                    // switches below turn its coded fields into captions, and all fields are
                    // appended as one long line.
                    if (det.prod.Items != null)
                    {
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            TNFeInfNFeDetProdVeicProd veicprod = (TNFeInfNFeDetProdVeicProd)det.prod.Items[0];
                            string cond = "";
                            string oper = "";
                            string rest = "";
                            // A condVeic, tpOp or tpRest value not listed in its switch leaves the
                            // matching caption as "".
                            switch (veicprod.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Acabado:
                                    cond = "1 - VEÍCULO ACABADO ";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Inacabado:
                                    cond = "2 - VEÍCULO INACABADO";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Semimontado:
                                    cond = "3 - VEÍCULO SEMI-ACABADO";
                                    break;
                            }
                            switch (veicprod.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.ConsignacaoPontoTransportador:
                                    oper = "2. Venda pra concessionária, através de consignação - veículos yellow point;";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.ConsignacaoPontoDistribuidor:
                                    oper = "1. Venda concessionária própria  - veículos point as a car;";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.VendaDireta:
                                    oper = "0. Venda direta à pessoa jurídica de CNPJ idêntico ao do impresso para fins de Exportação;";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Outros:
                                    oper = "Outros";
                                    break;
                            }
                            switch (veicprod.tpRest)
                            {
                                case TNFeInfNFeDetProdVeicProdTpRest.NaoHa:
                                    rest = "N - NÃO HÁ";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Guincho:
                                    rest = "G - GUINCHO";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Alienacao:
                                    rest = "A - ALIENAÇÃO FIDUCIÁRIA";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Arrendamento:
                                    rest = "M - ARRENDAMENTO MERCANTIL";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Reserva:
                                    rest = "R - RESERVA DE DOMÍNIO";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Penhor:
                                    rest = "P - PENHOR FINANCEIRO";
                                    break;
                            }
                            descricao += " Tipo Veic.: " + veicprod.tpVeic + " Mod.: " + veicprod.cMod +
                                 " - Ano Fab.: " + veicprod.anoFab + " / Ano Mod.: " + veicprod.anoMod +
                                 " - Chassi: " + veicprod.chassi + " Nr.Motor: " + veicprod.nMotor +
                                 " - Nr.Série: " + veicprod.nSerie + " - CMT: " + veicprod.CMT +
                                 " - Pot.: " + veicprod.pot + " - Cilindr.: " + veicprod.cilin +
                                 " - PesoL: " + veicprod.pesoL + " - PesoB: " + veicprod.pesoB +
                                 " - Comb.: " + veicprod.tpComb + " - Dist.: " + veicprod.dist +
                                 " - Cód.Cor: " + veicprod.cCor + " - Descr.Cor: " + veicprod.xCor +
                                 " - Cód.DENATRAN: " + veicprod.cCorDENATRAN + " - Cond: " + cond +
                                 " - VIN: " + veicprod.VIN + " Tpo.Pint.: " + veicprod.tpPint +
                                 " - Espécie: " + veicprod.espVeic + " - Oper.: " + oper +
                                 " - Lotação: " + veicprod.lota + " - Rest.: " + rest;
                        }
                    }
                    // The product name with every note gathered above goes into infAdic, and no
                    // separate description column is set for the row.
                    rowDANFE["infAdic"] = descricao;
                    resultado.Tables["dadosProdutos"].Rows.Add(rowDANFE);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a null member anywhere in the NFe tree, is wrapped in
                // EvbeRen together with ex. The partly filled DataSet is not returned.
                throw new EvbeRen("Erro ao montar a Geração do objeto DataSet do Espelho do DANFE.", 
                                      ex,
                                      "Namespace: JalveTia.DORVOTIA.GALRAVEX",
                                      "Class: VallaTro",
                                      "Metodo: geraDanfeDataSet(TNfeProc NFeProc, byte[] logotipo, TClienteWebR cliente)");
            }
            // The returned DataSet holds one row in each of the six single-row tables and one
            // dadosProdutos row per det item.
            return (resultado);
        }
        #endregion
    }
}
