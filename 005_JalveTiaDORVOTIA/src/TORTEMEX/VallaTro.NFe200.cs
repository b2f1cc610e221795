/*
 * Turns an authorized NFe process document into a typed dsDanfe DataSet that a report can render
 * as a DANFE. geraDanfeDataSet reads the NFe tree once, from top to bottom. It adds one row each
 * to cabecalho, cabecalho2, cabecalho3, duplicatas, cabecalho4 and cabecalho5, then one
 * duplicatasporitem row per det item, and every row gets qual_danfe = 1. Money strings pass
 * through Conversao.StringToDouble and the "{0:n}" pattern, and dates pass through
 * Convert.ToDateTime, so the pt-BR culture the method sets on the thread first shapes every
 * formatted value. Free text from transport, delivery, pickup, tax and product data is gathered
 * into long strings, and the additional-information line count is estimated to choose an extra
 * column.
 */
using System;
using System.Data;
using System.Threading;
using System.Globalization;
using QuaneVia;
using System.Xml.Serialization;
using EnotaNFe;
using EnotaNFe.Modelos;
using EnotaNFe.Modelos.MSEFAZ.PL_006s;

namespace JalveTia.DORVOTIA.TORTEMEX
{
    public partial class VallaTro
    {
        /// <summary>
        /// Expects NFeProc.NFe.infNFe with non-null emit, ide, total.ICMSTot, transp, dest and det,
        /// and emit.enderEmit.nro set, because these are dereferenced without checks. protNFe,
        /// cobr, infAdic, entrega, retirada and ISSQNtot are optional. logotipo is stored as is,
        /// and cliente may be null, which selects the default site string.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, Byte[] logotipo, Modelos.TClienteWebR cliente)
        {
            try
            {
                dsDanfe ds = new dsDanfe();
                // The culture is set only when the thread is not already pt-BR, and it is not
                // restored afterwards, so the caller's thread keeps pt-BR after this returns.
                // Under pt-BR, "{0:n}" prints 1500.5 as "1.500,50", and the later "0,00"
                // comparisons depend on that output.
                if (Thread.CurrentThread.CurrentCulture.Name != "pt-BR")
                {
                    Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("pt-BR");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-BR");
                }
                // Each section builds a detached row with NewRow and attaches it with Rows.Add
                // only after it is filled. An exception partway through a section therefore never
                // leaves a half-filled row in that table.
                DataRow dr = ds.Tables["cabecalho"].NewRow();

                string doc;
                string texto;

                // emit.Item holds the emitter's document number. A trimmed length of 14 or more is
                // formatted as a CNPJ and anything shorter as a CPF, so 14 digits give a CNPJ and
                // 11 give a CPF.
                doc = NFeProc.NFe.infNFe.emit.Item;
                dr["cnpj"] = doc.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(doc) : QuaneVia.Conversao.StringToCPF(doc);
                dr["ie"] = NFeProc.NFe.infNFe.emit.IE;
                dr["ie_subst"] = NFeProc.NFe.infNFe.emit.IEST;
                dr["razao"] = NFeProc.NFe.infNFe.emit.xNome;
                dr["rua"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // The ", " prefix lets the report place the number right after the street. A blank
                // number gives an empty string instead of a dangling comma.
                dr["numero"] = (NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "");
                dr["complemento"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                dr["bairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                dr["cidade"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                dr["uf"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.ESTADO_MAIUSCULA_POR_SIGLA);
                // CEP and phone are optional here: null or blank gives an empty column, and only a
                // non-blank phone gets the "Fone: " label in front.
                dr["cep"] = (NFeProc.NFe.infNFe.emit.enderEmit.CEP == null ? "" : (NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : ""));
                dr["fone"] = (NFeProc.NFe.infNFe.emit.enderEmit.fone == null ? "" : (NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Fone: " + QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : ""));
                // The first site string is chosen only when cliente exists and its ListaAplicacoes
                // has a non-null entry for NFCE, NFE or CTE. A null cliente, or one with none of
                // the three, gets the second string.
                dr["siteSISTEMA"] = (cliente != null ? ((cliente.ListaAplicacoes["NFCE"] != null || cliente.ListaAplicacoes["NFE"] != null || cliente.ListaAplicacoes["CTE"] != null) ? "www.emissor-nfe.example" : "www.sistema.example") : "www.sistema.example");
                dr["qual_danfe"] = 1;
                // The note number is left-padded to nine digits and split into three groups of
                // three, so "1234" becomes "000001234" and then "000.001.234". PadLeft never
                // shortens, so a longer number keeps only its first nine characters in the output.
                texto = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                dr["nnota"] = texto.Substring(0, 3) + "." + texto.Substring(3, 3) + "." + texto.Substring(6, 3);
                // The series is padded to three digits, so "1" prints as "001".
                dr["serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                dr["ambiente"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA);
                dr["tp_emis"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA);
                dr["entrada_saida"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA);
                // The protocol number and receipt timestamp appear only when the process carries a
                // protNFe; otherwise the column is an empty string.
                dr["numeroCarimboDePublicacao"] = NFeProc.protNFe != null ? NFeProc.protNFe.infProt.nProt + " - " + NFeProc.protNFe.infProt.dhRecbto.ToString() : "";
                // GerarChave rebuilds the access key from the NFe. The loop inserts spaces at 4,
                // 9, …, 39, eight insertions in all, so the first 32 characters become eight
                // groups of four and the rest stays as one block (twelve characters for a
                // 44-character key). The key must be at least 39 characters long, or Insert
                // throws.
                doc = GerarChave(NFeProc.NFe);
                for (int i = 4; i < 42; i = i + 5)
                    doc = doc.Insert(i, " ");
                dr["serie_chave"] = doc;
                dr["natop"] = NFeProc.NFe.infNFe.ide.natOp;
                // dEmi is parsed under the pt-BR culture set above and reprinted as dd/MM/yyyy. A
                // blank dSaiEnt gives an empty exit date rather than a parse error.
                dr["dtEmissao"] = Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dEmi).ToString("dd/MM/yyyy");
                dr["dtEntradaSaida"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dSaiEnt).ToString("dd/MM/yyyy");
                dr["hrEntradaSaida"] = NFeProc.NFe.infNFe.ide.hSaiEnt;
                // The key is taken a second time from infNFe.Id with every "NFe" occurrence
                // removed. Here i runs 4, 9, …, 49, ten insertions, so a 44-character key prints
                // as eleven groups of four.
                doc = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                for (int i = 4; i < 50; i = i + 5)
                    doc = doc.Insert(i, " ");
                dr["codigoBarras"] = doc;
                // Every ICMSTot total follows the same path: string to double via StringToDouble,
                // then "{0:n}" with two decimals and pt-BR separators.
                dr["bcIcms"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                dr["valIcms"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                dr["bcIcmsSt"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                dr["valIcmsSt"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                dr["valProdutos"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                dr["valFrete"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                dr["valSeguro"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                dr["valDesconto"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                dr["despesasAcessorias"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                dr["vipi"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                dr["valTotal"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                // vTotTrib is optional, so a blank value leaves an empty column instead of a
                // formatted zero.
                dr["valAproximado"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib) ? ""
                    : string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib));
                dr["figura"] = logotipo;
                // ##CALCULA A QUANTIDADE DE LINHAS DE INFORMAÇÕES DO TRANSPORTADOR E DE INFORMAÇÕES ADICIONAIS
                Int32 numeroLinhasInfoTransportador = 0;
                // texto is reused from the note number above and is reset here. It now collects
                // the additional-information block: trailer plates, infCpl, delivery, pickup and
                // fiscal notes, in that order.
                texto = "";
                // Items and ItemsElementName are parallel arrays in which the name at index i
                // tells what Items[i] holds. The loop runs over the names, and only entries tagged
                // reboque are cast to TVeiculo and written, one line each ending in "\n".
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    for (Int32 i = 0; i < NFeProc.NFe.infNFe.transp.ItemsElementName.Length; i++)
                    {
                        if(NFeProc.NFe.infNFe.transp.ItemsElementName[i] == ItemsChoiceType5.reboque)
                        {
                            texto += "Placa: " + ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).placa;
                            texto += " - RNTC: " + ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).RNTC;
                            texto += " - UF: " + QuaneVia.Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).UF, Conversao.dropDownListTipoDado.ESTADO_MAIUSCULA_POR_SIGLA) + "\n";
                        }
                    }
                }
                // infCpl is added only when both infAdic and infCpl exist, followed by a newline
                // so the next block starts on its own line.
                texto += (NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl != null ? NFeProc.NFe.infNFe.infAdic.infCpl + "\n" : "" : "");
                // The delivery address starts with "\n", which leaves a blank line before it. Null
                // parts such as xCpl become empty in the string concatenation, so the separators
                // still appear around them.
                texto += (NFeProc.NFe.infNFe.entrega != null ? "\n Local de Entrega: " + NFeProc.NFe.infNFe.entrega.xLgr + ", " + NFeProc.NFe.infNFe.entrega.nro + ", "
                    + NFeProc.NFe.infNFe.entrega.xCpl + " - " + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - "
                        + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.ESTADO_MAIUSCULA_POR_SIGLA) + "\n" : "");
                // The pickup address is built exactly like the delivery one and follows it when
                // both are present.
                texto += (NFeProc.NFe.infNFe.retirada != null ? "\n Local de Retirada: " + NFeProc.NFe.infNFe.retirada.xLgr + ", " + NFeProc.NFe.infNFe.retirada.nro + ", "
                    + NFeProc.NFe.infNFe.retirada.xCpl + " - " + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - "
                        + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.ESTADO_MAIUSCULA_POR_SIGLA) + "\n" : "");
                // Fiscal information from infAdFisco closes the block and also starts with a blank
                // line.
                texto += (NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "\n Informações fiscais: " + NFeProc.NFe.infNFe.infAdic.infAdFisco + "\n" : "" : "");

                // Carriage returns become newlines so the Split below counts every break. A "\r\n"
                // pair becomes two newlines and so counts as two lines.
                texto = texto.Replace("\r", "\n");
                dr["txtinfosadicionais"] = texto;
                // The line estimate starts as the number of newlines, which is the number of parts
                // minus one, and a single newline is treated as zero. For example, "abc\n" splits
                // into two parts, giving 1, which is reset to 0.
                string[] txtparts = texto.Split('\n');
                numeroLinhasInfoTransportador = txtparts.Length - 1;
                if (numeroLinhasInfoTransportador == 1)
                    numeroLinhasInfoTransportador = 0;
                // Each part adds one extra line for every full 120 characters. Three newlines plus
                // one part of 250 characters give 3 + 2 = 5.
                foreach (string part in txtparts)
                {
                    int m = part.Length / 120;
                    numeroLinhasInfoTransportador += m;
                }
                // Only when the estimate exceeds nine lines is the same text also copied to
                // txtinfosadicionaisulpagina; otherwise that column stays unset.
                if (numeroLinhasInfoTransportador > 9)
                    dr["txtinfosadicionaisulpagina"] = texto;
                ds.Tables["cabecalho"].Rows.Add(dr);


                // ## CABEÇALHO2
                dr = ds.Tables["cabecalho2"].NewRow();
                // cabecalho2 holds the recipient block, with one row only.
                dr["qual_danfe"] = 1;
                // The recipient document follows the same 14-character CNPJ/CPF rule as the
                // emitter.
                doc = NFeProc.NFe.infNFe.dest.Item;
                dr["cnpj"] = doc.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(doc) : QuaneVia.Conversao.StringToCPF(doc);
                dr["razao"] = NFeProc.NFe.infNFe.dest.xNome;
                // The street line joins xLgr, then ", nro" if the number is non-blank, then " -
                // xCpl" if the complement is non-blank, with null parts treated as empty. "Rua A",
                // "10" and "" give "Rua A, 10".
                doc = (NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "") +
                    (NFeProc.NFe.infNFe.dest.enderDest.nro != null ? (NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "") : "") +
                    (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? (NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "") : "");
                dr["rua"] = doc;
                dr["bairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                dr["cidade"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                dr["uf"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.ESTADO_MAIUSCULA_POR_SIGLA);
                // Unlike the emitter block, the recipient CEP and phone go straight to the
                // conversion helpers without null or blank checks.
                dr["cep"] = QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                dr["fone"] = QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                dr["ie"] = NFeProc.NFe.infNFe.dest.IE;
                ds.Tables["cabecalho2"].Rows.Add(dr);

                // ## CABEÇALHO3
                dr = ds.Tables["cabecalho3"].NewRow();

                // cabecalho3 holds the payment indicator and the invoice totals from cobr.fat.
                dr["qual_danfe"] = 1;
                // Only the three listed indPag values get a label. Any other value leaves
                // forma_pagamento unset.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0: dr["forma_pagamento"] = "À VISTA"; break;
                    case TNFeInfNFeIdeIndPag.Item1: dr["forma_pagamento"] = "A PRAZO"; break;
                    case TNFeInfNFeIdeIndPag.Item2: dr["forma_pagamento"] = "OUTROS"; break;
                }
                // Invoice columns are filled only when both cobr and cobr.fat exist; otherwise the
                // row carries only qual_danfe and the payment label.
                if (NFeProc.NFe.infNFe.cobr != null && NFeProc.NFe.infNFe.cobr.fat != null)
                {
                    dr["numero_fatura"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                    dr["valor_original"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                    dr["valDesconto"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                    dr["valor_liquido"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                }
                ds.Tables["cabecalho3"].Rows.Add(dr);

                // ## DUPLICATAS
                dr = ds.Tables["duplicatas"].NewRow();
                // Two sets of four accumulators feed a two-column installment layout. The
                // unsuffixed set takes odd-numbered installments and the "2" set takes
                // even-numbered ones.
                String duplicataNumPrimeiraColuna = "";
                String duplicataNumSegundaColuna = "";
                String duplicataVenPrimeiraColuna = "";
                String duplicataValPrimeiraColuna = "";
                String duplicataNumPrimeiraColuna2 = "";
                String duplicataNumSegundaColuna2 = "";
                String duplicataVenPrimeiraColuna2 = "";
                String duplicataValPrimeiraColuna2 = "";

                // The duplicatas row is added even when there are no installments, carrying only
                // qual_danfe.
                dr["qual_danfe"] = 1;
                if (NFeProc.NFe.infNFe.cobr != null && NFeProc.NFe.infNFe.cobr.dup != null)
                {
                    int numeroDaDuplicata = 1;
                    // tpImp picks the layout. Item1 fills the two-column fields, Item2 builds one
                    // comma-separated line in duplicatanumprimeiracoluna, and any other value
                    // leaves all eight columns unset.
                    switch (NFeProc.NFe.infNFe.ide.tpImp)
                    {
                        case TNFeInfNFeIdeTpImp.Item1:
                            foreach (TNFeInfNFeCobrDup duplicata in NFeProc.NFe.infNFe.cobr.dup)
                            {
                                // numeroDaDuplicata grows only inside this check, so once 24
                                // installments are written the remaining ones are skipped while
                                // the loop keeps running. The total in each label is still
                                // dup.Length, so 30 installments print "1/30" to "24/30".
                                if (numeroDaDuplicata <= 24)
                                {
                                    // Odd counters go to the first column set and even ones to the
                                    // second: installments 1, 3, 5 on the left and 2, 4, 6 on the
                                    // right. The post-increment inside the label moves the counter
                                    // to the next installment.
                                    if (numeroDaDuplicata % 2 != 0)
                                    {
                                        duplicataNumPrimeiraColuna += (numeroDaDuplicata++) + "/" + (NFeProc.NFe.infNFe.cobr.dup.Length) + "\n";
                                        duplicataNumSegundaColuna += duplicata.nDup + "\n";
                                        // Every field adds exactly one "\n"-terminated line, and
                                        // an empty due date still adds a bare "\n", so the number,
                                        // id, date and value lines stay aligned row by row.
                                        duplicataVenPrimeiraColuna += (duplicata.dVenc != "" ? Convert.ToDateTime(duplicata.dVenc).ToString("dd/MM/yyyy") + "\n" : "\n");
                                        duplicataValPrimeiraColuna += string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(duplicata.vDup)) + "\n";
                                    }
                                    else
                                    {
                                        duplicataNumPrimeiraColuna2 += (numeroDaDuplicata++) + "/" + (NFeProc.NFe.infNFe.cobr.dup.Length) + "\n";
                                        duplicataNumSegundaColuna2 += duplicata.nDup + "\n";
                                        duplicataVenPrimeiraColuna2 += (duplicata.dVenc != "" ? Convert.ToDateTime(duplicata.dVenc).ToString("dd/MM/yyyy") + "\n" : "\n");
                                        duplicataValPrimeiraColuna2 += string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(duplicata.vDup)) + "\n";
                                    }
                                }
                            }
                            // All eight columns are written even when the second set stays empty,
                            // for example with a single installment.
                            dr["duplicatanumprimeiracoluna"] = duplicataNumPrimeiraColuna;
                            dr["duplicatanumsegundacoluna"] = duplicataNumSegundaColuna;
                            dr["duplicatavenprimeiracoluna"] = duplicataVenPrimeiraColuna;
                            dr["duplicatavalorprimeiracoluna"] = duplicataValPrimeiraColuna;
                            dr["duplicatanumprimeiracoluna2"] = duplicataNumPrimeiraColuna2;
                            dr["duplicatanumsegundacoluna2"] = duplicataNumSegundaColuna2;
                            dr["duplicatavenprimeiracoluna2"] = duplicataVenPrimeiraColuna2;
                            dr["duplicatavalorprimeiracoluna2"] = duplicataValPrimeiraColuna2;
                            break;
                        // The single-line layout keeps the same 24-entry cap and the same
                        // "n/total" numbering.
                        case TNFeInfNFeIdeTpImp.Item2:
                            foreach (TNFeInfNFeCobrDup duplicata in NFeProc.NFe.infNFe.cobr.dup)
                            {
                                if (numeroDaDuplicata <= 24)
                                {
                                    // A comma separator goes in front of every entry except the
                                    // first, so entries read "1/3 …, 2/3 …, 3/3 …".
                                    if (duplicataNumPrimeiraColuna.Trim() != "")
                                        duplicataNumPrimeiraColuna += ", ";
                                    // Each entry is the counter over the total, nDup, the due date
                                    // as dd/MM/yyyy (empty when dVenc is ""), and the value in
                                    // "{0:n}" format, separated by spaces.
                                    duplicataNumPrimeiraColuna += numeroDaDuplicata++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " " + duplicata.nDup + " " + (duplicata.dVenc != "" ? Convert.ToDateTime(duplicata.dVenc).ToString("dd/MM/yyyy") : "") + " " + string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(duplicata.vDup));
                                }
                            }
                            dr["duplicatanumprimeiracoluna"] = duplicataNumPrimeiraColuna;
                            break;
                    }
                }
                ds.Tables["duplicatas"].Rows.Add(dr);


                // ## CABEÇALHO 4
                dr = ds.Tables["cabecalho4"].NewRow();

                // cabecalho4 holds the municipal registration and the ISSQN totals.
                dr["qual_danfe"] = 1;
                dr["insc_municipal"] = NFeProc.NFe.infNFe.emit.IM;
                // The service totals are written only when ISSQNtot exists. Note that the ISSQN
                // base goes into this table's bcIcms column.
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    dr["servicos"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    dr["bcIcms"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    dr["vissqn"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }
                ds.Tables["cabecalho4"].Rows.Add(dr);

                // ## CABEÇALHO 5
                dr = ds.Tables["cabecalho5"].NewRow();

                dr["qual_danfe"] = 1;
                string modFrete;
                // The four known freight modes get fixed labels, and any other value gives an
                // empty string.
                switch (NFeProc.NFe.infNFe.transp.modFrete)
                {
                    case TNFeInfNFeTranspModFrete.Item0: modFrete = "0 – POR CONTA DO EMITENTE"; break;
                    case TNFeInfNFeTranspModFrete.Item1: modFrete = "1 – POR CONTA DO DESTINATÁRIO/REMETENTE"; break;
                    case TNFeInfNFeTranspModFrete.Item2: modFrete = "2 – POR CONTA DE TERCEIROS"; break;
                    case TNFeInfNFeTranspModFrete.Item9: modFrete = "9 – SEM FRETE"; break;
                    default: modFrete = ""; break;
                }
                dr["modalidade_frete"] = modFrete;
                // The carrier block is optional. Inside it, the carrier document is formatted only
                // when Item is non-null, using the same 14-character CNPJ/CPF rule.
                if (NFeProc.NFe.infNFe.transp.transporta != null)
                {
                    dr["razao"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                    if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                    {
                        doc = NFeProc.NFe.infNFe.transp.transporta.Item;
                        dr["cnpj"] = doc.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(doc) : QuaneVia.Conversao.StringToCPF(doc);
                    }
                    dr["endereco"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    dr["cidade"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                    // UF is written only when UFSpecified is set, because an enum field is never
                    // null, so the Specified flag is what tells whether the value was present in
                    // the XML.
                    if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                    {
                        dr["uf"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.ESTADO_MAIUSCULA_POR_SIGLA);
                    }
                    dr["ie"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }
                // Only the first transport entry is checked here, and only a veicTransp there
                // fills plate, RNTC and vehicle UF. Trailer entries were already written into the
                // additional-information text. ItemsElementName must have at least one element
                // whenever Items is non-null.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == ItemsChoiceType5.veicTransp)
                    {
                        dr["placa_voo"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                        dr["antt"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                        dr["uf_veiculo"] = QuaneVia.Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF, Conversao.dropDownListTipoDado.ESTADO_MAIUSCULA_POR_SIGLA);
                    }
                }
                // Each volume adds one "\n"-terminated line to all six columns, so quantity,
                // species, brand, numbering and both weights line up by volume. Missing text
                // fields still add an empty line.
                if (NFeProc.NFe.infNFe.transp.vol != null)
                {
                    string quantidade = "";
                    string especie = "";
                    string marca = "";
                    string numeracao = "";
                    string liquido = "";
                    string bruto = "";
                    foreach (TNFeInfNFeTranspVol volume in NFeProc.NFe.infNFe.transp.vol)
                    {
                        quantidade += volume.qVol + "\n";
                        especie += volume.esp + "\n";
                        marca += volume.marca + "\n";
                        numeracao += volume.nVol + "\n";
                        liquido += string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(volume.pesoL)) + "\n";
                        bruto += string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(volume.pesoB)) + "\n";
                    }
                    dr["quantidade"] = quantidade;
                    dr["especie"] = especie;
                    dr["marca"] = marca;
                    dr["numeracao"] = numeracao;
                    dr["liquido"] = liquido;
                    dr["bruto"] = bruto;
                }
                ds.Tables["cabecalho5"].Rows.Add(dr);

                // One duplicatasporitem row is added per det entry. texto restarts from xProd and
                // collects the ST, unit, order, batch and vehicle notes that end up in descricao.
                foreach (TNFeInfNFeDet det in NFeProc.NFe.infNFe.det)
                {
                    dr = ds.Tables["duplicatasporitem"].NewRow();
                    dr["qual_danfe"] = 1;
                    dr["codigo"] = det.prod.cProd;
                    texto = det.prod.xProd;
                    dr["ncm"] = det.prod.NCM;
                    dr["cfop"] = QuaneVia.Conversao.EnumToString(det.prod.CFOP);
                    dr["un"] = det.prod.uCom;
                    // Quantity and unit price go through FormatarNumero, not the fixed "{0:n}"
                    // pattern used for vProd.
                    dr["qt"] = FormatarNumero(det.prod.qCom);
                    dr["vr_cafe"] = FormatarNumero(det.prod.vUnCom);
                    dr["valProdutos"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(det.prod.vProd));
                    // vDesc is copied as the raw string, without numeric formatting.
                    dr["valDesconto"] = det.prod.vDesc;
                    dr["valAproximado"] = string.IsNullOrWhiteSpace(det.imposto.vTotTrib) ? ""
                        : string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(det.imposto.vTotTrib));
                    // These stay empty unless the ICMS branch below has ST fields. The "Base ST"
                    // note further down relies on that.
                    string vbcst = "";
                    string vicmsst = "";
                    // Items is cast to object[], and its first element is taken as the ICMS group.
                    // GetType() == typeof is an exact type match, so a derived type would match no
                    // branch.
                    if (((object[])det.imposto.Items)[0].GetType() == typeof(TNFeInfNFeDetImpostoICMS))
                    {
                        // The chain tests the concrete ICMS group type one by one. Each branch
                        // builds cst from orig followed by CST and fills only the fields that
                        // group carries. A group type not listed here leaves cst and the tax
                        // columns unset.
                        if (((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            dr["cst"] = (QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA));
                            dr["bcIcms"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vBC));
                            dr["aliquota"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).pICMS));
                            dr["valIcms"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                        {
                            dr["cst"] = (QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA));
                            dr["bcIcms"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vBC));
                            dr["aliquota"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).pICMS));
                            dr["valIcms"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vICMS));
                            // The chained assignment writes the formatted value to the row and
                            // keeps it in vicmsst for the ST note. The same pattern appears in
                            // every branch that has ST fields.
                            dr["icmsst"] = vicmsst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vICMSST));
                            dr["bcIcmsSt"] = vbcst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                        {
                            dr["cst"] = (QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA));
                            dr["bcIcms"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vBC));
                            dr["aliquota"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).pICMS));
                            dr["valIcms"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                        {
                            dr["cst"] = (QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA));
                            // ICMS30 carries ST values only, so bcIcms, aliquota and valIcms stay
                            // unset for it.
                            dr["icmsst"] = (vicmsst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vICMSST)));
                            dr["bcIcmsSt"] = (vbcst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vBCST)));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                        {
                            // ICMS40 and ICMS60 set only the code, with no base or tax values.
                            dr["cst"] = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                        {
                            dr["cst"] = (QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA));
                            dr["bcIcms"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vBC));
                            dr["aliquota"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).pICMS));
                            dr["valIcms"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vICMS));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                        {
                            dr["cst"] = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA);
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                        {
                            dr["cst"] = (QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA));
                            dr["bcIcms"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vBC));
                            dr["aliquota"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).pICMS));
                            dr["valIcms"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vICMS));
                            dr["icmsst"] = vicmsst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vICMSST));
                            dr["bcIcmsSt"] = vbcst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                        {
                            dr["cst"] = (QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA));
                            dr["bcIcms"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vBC));
                            dr["aliquota"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).pICMS));
                            dr["valIcms"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vICMS));
                            dr["icmsst"] = vicmsst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vICMSST));
                            dr["bcIcmsSt"] = vbcst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSPart))
                        {
                            dr["cst"] = (QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA));
                            dr["bcIcms"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vBC));
                            dr["aliquota"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).pICMS));
                            dr["valIcms"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vICMS));
                            dr["icmsst"] = vicmsst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vICMSST));
                            dr["bcIcmsSt"] = vbcst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSST))
                        {
                            dr["cst"] = (QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).CST, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN101))
                        {
                            // The Simples Nacional groups (the SN types) join orig with CSOSN
                            // instead of CST. SN101, SN102 and SN500 write nothing else.
                            dr["cst"] = (QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).CSOSN, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN102))
                        {
                            dr["cst"] = (QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).CSOSN, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN201))
                        {
                            dr["cst"] = (QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).CSOSN, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA));
                            // SN201 and SN202 fill only the ST pair, not the own-ICMS columns.
                            dr["icmsst"] = vicmsst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vICMSST));
                            dr["bcIcmsSt"] = vbcst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN202))
                        {
                            dr["cst"] = (QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).CSOSN, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA));
                            dr["icmsst"] = vicmsst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vICMSST));
                            dr["bcIcmsSt"] = vbcst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vBCST));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN500))
                        {
                            dr["cst"] = (QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).CSOSN, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA));
                        }
                        else if (((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN900))
                        {
                            dr["cst"] = (QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).orig, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA) + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).CSOSN, Conversao.dropDownListTipoDado.TEXTO_MAIUSCULA));
                            // SN900 is the only Simples Nacional group here that fills both the
                            // own-ICMS and the ST columns.
                            dr["bcIcms"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vBC));
                            dr["aliquota"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).pICMS));
                            dr["valIcms"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vICMS));
                            dr["icmsst"] = vicmsst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vICMSST));
                            dr["bcIcmsSt"] = vbcst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)((object[])det.imposto.Items)[0]).Item).vBCST));
                        }
                    }
                    // IPI is read only from the second element, and only when that element is a
                    // TNFeInfNFeDetImpostoIPI whose Item is an IPITrib. Other IPI forms leave vipi
                    // and aliqipi unset.
                    if (((object[])det.imposto.Items).Length > 1)
                    {
                        if (((object[])det.imposto.Items)[1].GetType() == typeof(TNFeInfNFeDetImpostoIPI))
                        {
                            if (((TNFeInfNFeDetImpostoIPI)((object[])det.imposto.Items)[1]).Item.GetType() == typeof(TNFeInfNFeDetImpostoIPIIPITrib))
                            {
                                dr["vipi"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)((object[])det.imposto.Items)[1]).Item).vIPI));
                                if (((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)((object[])det.imposto.Items)[1]).Item).ItemsElementName != null)
                                {
                                    // Inside IPITrib, Items again runs in parallel with
                                    // ItemsElementName. When the first name is vBC, Items[1] goes
                                    // into aliqipi.
                                    if (((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)((object[])det.imposto.Items)[1]).Item).ItemsElementName[0] == ItemsChoiceType.vBC)
                                    {
                                        dr["aliqipi"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)((TNFeInfNFeDetImpostoIPI)((object[])det.imposto.Items)[1]).Item).Items[1]));
                                    }
                                }
                            }
                        }
                    }

                    // The ST note is added only when both values were set and neither is "0,00".
                    // That string is how zero prints under the pt-BR culture set at the top.
                    if (vbcst != "" && vicmsst != "")
                        if (vbcst != "0,00" && vicmsst != "0,00")
                            texto += "Base ST: " + vbcst + " - Valor ST: " + vicmsst;

                    // The two unit prices are compared as strings, so "10.00" and "10.0000" count
                    // as different and add the taxable-unit note.
                    if (det.prod.vUnCom != det.prod.vUnTrib)
                    {
                        texto += "(Un cofins Pis: " + string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(det.prod.vUnTrib)) + " - " + det.prod.uTrib;
                    }
                    // The customer order goes on a new line. The order item follows it on the same
                    // line, or starts a new line of its own when there is no order number.
                    if (!string.IsNullOrWhiteSpace(det.prod.xPed))
                        texto += "\nPedido do Cliente: " + det.prod.xPed;
                    if (!string.IsNullOrWhiteSpace(det.prod.nItemPed))
                    {
                        if (string.IsNullOrWhiteSpace(det.prod.xPed))
                            texto += "\n";
                        texto += " - Item Pedido: " + det.prod.nItemPed;
                    }
                    // Product notes are added after " - " only when non-blank, with carriage
                    // returns turned into newlines like the header text.
                    if (det.infAdProd != null)
                    {
                        if (det.infAdProd.Trim() != "")
                            texto += " - " + det.infAdProd.Replace("\r", "\n");
                    }
                    // Only the first element decides the medicine case, but the foreach then casts
                    // every element to TNFeInfNFeDetProdMed. All elements must therefore be of
                    // that type.
                    if (det.prod.Items != null)
                    {
                        if (((object[])det.prod.Items)[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            foreach (TNFeInfNFeDetProdMed item in (object[])det.prod.Items)
                            {
                                // Each batch adds its number, quantity, manufacture and expiry
                                // dates as dd/MM/yyyy, and the maximum price to the same line.
                                texto += " *** Lote: " + item.nLote + ", " + string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(item.qLote)) + ", FAB: " + Convert.ToDateTime(item.dFab).ToString("dd/MM/yyyy");
                                texto += " - VAL: " + Convert.ToDateTime(item.dVal).ToString("dd/MM/yyyy") + ", Preço Máx: " + string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(item.vPMC));
                            }
                        }
                    }
                    // The vehicle block reads only the first element of prod.Items.
                    if (det.prod.Items != null)
                    {
                        if (((object[])det.prod.Items)[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            TNFeInfNFeDetProdVeicProd prodveic = (TNFeInfNFeDetProdVeicProd)((object[])det.prod.Items)[0];
                            string condVeic = "";
                            string tipoOp = "";
                            string restricao = "";
                            // The three switches turn the vehicle's condition, operation type and
                            // restriction into labels. A value with no case leaves its label as an
                            // empty string.
                            switch (prodveic.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item1: condVeic = "1-Acabado"; break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item2: condVeic = "2-Inacabado"; break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item3: condVeic = "3-Semi-acabado"; break;
                            }
                            switch (prodveic.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0: tipoOp = "0-Venda concessionária"; break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1: tipoOp = "1-Faturamento direto para consumidor final"; break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2: tipoOp = "2-Venda direta para grandes clientes\n(frotistas, governo...)"; break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3: tipoOp = "OUTROS"; break;
                            }
                            switch (prodveic.tpRest)
                            {
                                case TNFeInfNFeDetProdVeicProdTpRest.Item0: restricao = "0 - Nenhuma, "; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item1: restricao = "1 - Alienação Fiduciária, "; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item2: restricao = "2 - Arrendamento Mercantil, "; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item3: restricao = "3 - Reserva de Domínio, "; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item4: restricao = "4 - Penhor, "; break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item9: restricao = "9 - Outras, "; break;
                            }
                            // The vehicle details start after a blank line and are printed raw,
                            // without numeric formatting, except for the three labels built above.
                            texto += "\n\nTipo de Veículo:" + prodveic.tpVeic + ", Modelo: " + prodveic.cMod;
                            texto += ", Ano de Fabricação: " + prodveic.anoFab + ", Ano do Modelo: " + prodveic.anoMod;
                            texto += "\nChassi: " + prodveic.chassi + ", Motor: " + prodveic.nMotor;
                            texto += ", Série: " + prodveic.nSerie + ", Capacidade de Tracao: " + prodveic.CMT + ", Poder: " + prodveic.pot + ", Cilindradas: " + prodveic.cilin;
                            texto += ", Peso Líquido: " + prodveic.pesoL + ", Peso Bruto: " + prodveic.pesoB;
                            texto += ", Tipo de Combustível: " + prodveic.tpComb + ", Disitancia: " + prodveic.dist;
                            texto += ", Código Cor: " + prodveic.cCor + ", Cor: " + prodveic.xCor + ", CorDENATRAN: " + prodveic.cCorDENATRAN;
                            texto += ", Cond.Veículo: " + condVeic + ", VIN: " + prodveic.VIN + ", Tipo de Pintura: " + prodveic.tpPint;
                            texto += ", Esp.Veículo: " + prodveic.espVeic + ", Tipo de Operação: " + tipoOp;
                            texto += ", Lotação: " + prodveic.lota + ", Restrição: " + restricao;
                        }
                    }
                    // descricao holds xProd followed by every note appended above for this item.
                    dr["descricao"] = texto;
                    ds.Tables["duplicatasporitem"].Rows.Add(dr);
                }
                // The data set is returned only after every section has added its rows. Any
                // exception on the way is wrapped by the catch below.
                return ds;
            }

            catch (Exception ex)
            {
                // Any failure is wrapped in EvbeRen with the original as inner exception, so
                // no partly filled data set ever reaches the caller.
                throw new QuaneVia.EvbeRen("Danfe.geraDanfe", ex, "O método de gerar DANFE no Report Viewer encontrou um problema e não conseguiu terminar.",
                "Verifique a exception interna e os dados da NFe e entre em contato conosco.", "Erro ao gerar o DANFE.");
            }
        }
    }
}
