/*
 * Turns a processed NF-e, a deserialized TNfeProc object tree, into a dsDanfe DataSet that a DANFE
 * layout can print. The single static method walks the invoice in a fixed order. It fills one row
 * each in the emitter, recipient, payment, installment, ISSQN and carrier tables, then adds one
 * row per invoice item to TDanfeItens. Values come from the object tree as strings and are
 * reshaped with QuaneVia.Conversao helpers and pt-BR number and date formats. The method also
 * calls GerarChave and FormatarNumero of the same class. Any exception along the way is wrapped
 * and rethrown, so a caller never receives a partly filled DataSet.
 */
using System;
using System.Data;
using System.Xml.Schema;
using System.IO.Compression;
using System.Xml.Serialization;
using System.Globalization;
using System.Threading;
using EnotaNFe.Modelos.MSEFAZ.PL_008d;
using QuaneVia;

namespace JalveTia.DORVOTIA.BRIMELIA
{
    public partial class VallaTro
    {
        /// <summary>
        /// Builds and returns a new dsDanfe for one authorized invoice. NFeProc must carry
        /// NFe.infNFe with emit, ide, total.ICMSTot, transp, dest and det populated, because those
        /// are dereferenced without null checks; protNFe, cobr, infAdic, entrega, retirada and
        /// ISSQNtot are optional. logotipo is stored unchanged in the emitter row. cliente may be
        /// null and only decides which emitter label is printed. Each table gets rows in the order
        /// they are filled, with every row's TDANFE_TIPO_NOTA set to 1.
        /// </summary>
        public static dsDanfe geraDanfeDataSet(TNfeProc NFeProc, byte[] logotipo, Modelos.TClienteWebR cliente)
        {
            // A single DataRow variable is reused for every table. Each section first replaces it
            // with NewRow from its own table and then adds it to that table before the next
            // section starts.
            DataRow linha;
            dsDanfe ds = new dsDanfe();
            // articulacao is scratch text reused in several sections: the emitter's
            // additional-information block, the recipient address line, each item's tax-origin
            // code, and the vehicle description.
            String articulacao = "";
            String xProduto;
            try
            {
                // Switches the current thread to pt-BR and never switches it back. Every "{0:n2}"
                // and "{0:n4}" below depends on this culture for a comma decimal separator and dot
                // grouping, so 1234.5 prints as "1.234,50". The "0,00" comparison near the end of
                // the item loop also relies on it. The thread keeps pt-BR after the method returns
                // or throws.
                if (System.Threading.Thread.CurrentThread.CurrentCulture.Name != "pt-BR")
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pt-BR");
                }

                // Emitter section. Column names ending in _EMIT are reused by the recipient and
                // carrier tables for their own parties' data.
                linha = ds.Tables["TDanfeEmitente"].NewRow();
                String CpfCnpj = NFeProc.NFe.infNFe.emit.Item;
                // The document string picks its mask by trimmed length. With 14 or more characters
                // it is formatted as a CNPJ, otherwise as a CPF, so an 11-digit value takes the
                // CPF mask. The same rule is repeated for the recipient and the carrier.
                linha["TDANFE_CPF_CNPJ"] = CpfCnpj.Trim().Length >= 14 ? Conversao.StringToCNPJ(CpfCnpj) : Conversao.StringToCPF(CpfCnpj);
                linha["TDANFE_IE_EMIT"] = NFeProc.NFe.infNFe.emit.IE;
                linha["TDANFE_IE_ST"] = NFeProc.NFe.infNFe.emit.IEST;
                linha["TDANFE_RAZAO_SOCIAL_EMIT"] = NFeProc.NFe.infNFe.emit.xNome;
                linha["TDANFE_LOGRADOURO_EMIT"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // The street number gets an "N. " prefix only when it is not blank, so "120"
                // becomes "N. 120" and "  " becomes an empty string.
                linha["TDANFE_NUMERO_EMIT"] = NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? "N. " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "";
                linha["TDANFE_COMPLEMENTO_EMIT"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                linha["TDANFE_BAIRRO_EMIT"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                linha["TDANFE_MUNICIPIO_EMIT"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                // State enums are written with their Descricao text, while ide codes further down
                // use Codigo. The dropDownListTipoDado argument picks which of the two
                // EnumToString returns.
                linha["TDANFE_UF_EMIT"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.Descricao);
                // A null or blank CEP yields an empty string, so StringToCEP only ever receives
                // text with content here. The phone on the next line follows the same pattern and
                // adds a "Fone: " prefix.
                linha["TDANFE_CEP_EMIT"] = NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? (NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "") : "";
                linha["TDANFE_FONE_EMIT"] = NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? (NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Fone: " + QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "") : "";
                // The header label depends on the caller. A null cliente gets the second label.
                // Otherwise the first label is used when ListaAplicacoes returns a non-null entry
                // for any of NEGOCIO, ADMIN or SEFAZ, and the second label when all three are
                // null.
                linha["TDANFE_EMITENTE"] = cliente != null
                                        ? cliente.ListaAplicacoes["NEGOCIO"] != null || cliente.ListaAplicacoes["ADMIN"] != null || cliente.ListaAplicacoes["SEFAZ"] != null
                                        ? "SERVIÇO DE DOWNLOAD"
                                        : "BRASIL EMPRESAS"
                                        : "BRASIL EMPRESAS";
                linha["TDANFE_TIPO_NOTA"] = 1;
                String nota = NFeProc.NFe.infNFe.ide.nNF;
                // nNF is left-padded to nine digits and printed in groups of three. For example
                // "4521" becomes "000004521" and then "000.004.521". Substring reads only the
                // first nine characters, so the padding must come first, or a shorter number would
                // throw.
                nota = nota.PadLeft(9, '0');
                linha["TDANFE_NOTAFISCAL"] = nota.Substring(0, 3) + "." + nota.Substring(3, 3) + "." + nota.Substring(6, 3);
                // The series is zero-padded to three characters, so "1" prints as "001".
                linha["TDANFE_NF_SERIE"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                linha["TDANFE_AMBIENTE"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.Codigo);
                linha["TDANFE_TIPO_EMISSAO"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.Codigo);
                linha["TDANFE_TIPO_OPERACAO"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.Codigo);
                // Without protNFe the protocol field is empty. Otherwise it shows the protocol
                // number, " - ", and the receipt timestamp. The timestamp is parsed with
                // DateTime.Parse under the pt-BR culture set above and reprinted as dd/MM/yyyy
                // HH:mm:ss.
                linha["TDANFE_PROTOCOLO"] = NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " - " + DateTime.Parse(NFeProc.protNFe.infProt.dhRecbto).ToString("dd/MM/yyyy HH:mm:ss");

                // Each inserted space shifts the following characters right by one, so the index
                // steps by five to split the text into runs of four. For a 44-character key the
                // loop stops after inserting at 39. That gives eight groups of four followed by
                // the remaining twelve characters with no spaces.
                String chave = GerarChave(NFeProc.NFe);
                for (int ind = 4; ind < 42; ind += 5)
                {
                    chave = chave.Insert(ind, " ");
                }
                linha["TDANFE_CHAVE_ACESSO"] = chave;
                linha["TDANFE_NATUREZA_OPERACAO"] = NFeProc.NFe.infNFe.ide.natOp;
                // Emission date and time are reparsed and reprinted in dd/MM/yyyy HH:mm:ss. The
                // exit date and time on the next two lines come from the same optional dhSaiEnt
                // and stay empty when it is blank.
                linha["TDANFE_DATA_HORA_EMISSAO"] = DateTime.Parse(NFeProc.NFe.infNFe.ide.dhEmi).ToString("dd/MM/yyyy HH:mm:ss");
                linha["TDANFE_DATA_SAIDA"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("dd/MM/yyyy");
                linha["TDANFE_HORA_SAIDA"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("HH:mm:ss");

                // This second key is taken from infNFe.Id with "NFe" removed rather than from
                // GerarChave. Here the loop runs until 49. For a 44-digit key that inserts ten
                // spaces, giving eleven groups of four.
                String chaveAcesso = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                for (int ind = 4; ind < 50; ind += 5)
                {
                    chaveAcesso = chaveAcesso.Insert(ind, " ");
                }
                linha["TDANFE_CHAVE_ACESSO_CODIGO_DE_BARRAS"] = chaveAcesso;

                // Monetary totals go from string to double and back to text with two decimals in
                // pt-BR form. A vBC of "1500.5" is shown as "1.500,50".
                linha["TDANFE_VALOR_BC_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                linha["TDANFE_VALOR_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                linha["TDANFE_VALOR_BC_ST"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                linha["TDANFE_VALOR_TOTAL_ICMS_ST"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                linha["TDANFE_VALOR_TOTAL_PRODUTOS"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                linha["TDANFE_VALOR_TOTAL_FRETE"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                linha["TDANFE_VALOR_TOTAL_SEGURO"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                linha["TDANFE_VALOR_TOTAL_DESCONTO"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                linha["TDANFE_VALOR_TOTAL_DESPESAS_ACESSORIAS"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                linha["TDANFE_VALOR_TOTAL_IPI"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                linha["TDANFE_VALOR_TOTAL_NOTA"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                // The approximate-tax total is optional. A blank vTotTrib leaves the cell empty
                // instead of showing "0,00".
                linha["TDANFE_VALOR_APROX_TRIBUTOS"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib) ? "" : String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib));

                linha["TDANFE_LOGOTIPO"] = logotipo;
                articulacao = "";
                // transp.Items and transp.ItemsElementName are parallel arrays: position i of the
                // name array says which element Items[i] is. Only entries tagged reboque are read
                // here. Each one becomes a line "Placa: ... - RNTC: ... - UF: ...". The first
                // entry, if it is veicTransp, is handled in the carrier section.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    for (int i = 0; i < NFeProc.NFe.infNFe.transp.ItemsElementName.Length; i++)
                    {
                        if (NFeProc.NFe.infNFe.transp.ItemsElementName[i] == ItemsChoiceType5.reboque)
                        {
                            articulacao += "Placa: " + ((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).placa;
                            articulacao += " - RNTC: " + ((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).RNTC;
                            articulacao += " - UF: " + QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).UF, Conversao.dropDownListTipoDado.Descricao) + "\n";
                        }
                    }
                }
                //Inf. Complementares
                articulacao += NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl != null ? NFeProc.NFe.infNFe.infAdic.infCpl + "\n" : "" : "";
                // A delivery address becomes one line made of street, number, complement,
                // district, city and state. Parts that are null are still joined with their
                // separators, so they leave visible ", " or " - " gaps. The pickup address below
                // is built the same way with a "Retirada: " prefix.
                articulacao += NFeProc.NFe.infNFe.entrega != null ? "Local Entrega: " + NFeProc.NFe.infNFe.entrega.xLgr + ", " + NFeProc.NFe.infNFe.entrega.nro
                                        + ", " + NFeProc.NFe.infNFe.entrega.xCpl + " - " + NFeProc.NFe.infNFe.entrega.xBairro
                                        + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.Descricao) + "\n" : "";
                //Retirada ......................................
                articulacao += NFeProc.NFe.infNFe.retirada != null ? "Retirada: " + NFeProc.NFe.infNFe.retirada.xLgr + ", " + NFeProc.NFe.infNFe.retirada.nro
                                        + ", " + NFeProc.NFe.infNFe.retirada.xCpl + " - " + NFeProc.NFe.infNFe.retirada.xBairro
                                        + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.Descricao) + "\n" : "";

                //Inf. Ao fisco....
                articulacao += NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "RESERVADO AO FISCO: " + NFeProc.NFe.infNFe.infAdic.infAdFisco + "\n" : "" : "";
                // Carriage returns become line feeds, so a CRLF pair turns into two consecutive
                // "\n". The line estimate below then counts that pair as two breaks.
                articulacao = articulacao.Replace("\x0D", "\n");

                linha["TDANFE_ARTICULACAO"] = articulacao;
                // Estimates how many printed lines the block needs. It starts from the number of
                // "\n" separators. A count of exactly one is reset to zero. Each segment then adds
                // its length divided by 120, using integer division, as extra wrapped lines. For
                // example, a single 850-character paragraph ending in "\n" gives 2 segments, so 1,
                // reset to 0. It then adds 850/120 = 7, which exceeds 6.
                Int32 numLinhas = 0;
                string[] readText = articulacao.Split('\n');
                numLinhas = readText.Length - 1;
                if (numLinhas == 1) numLinhas = 0;
                foreach (string s in readText)
                {
                    var aux = s.Length / 120;
                    numLinhas = numLinhas + aux;
                }
                // Only when the estimate passes six lines is the same text also copied to
                // TDANFE_ARTICULACAO_LB. Short blocks leave that column empty, which lets the
                // layout tell the two cases apart.
                if (numLinhas > 6)
                    linha["TDANFE_ARTICULACAO_LB"] = articulacao;

                ds.Tables["TDanfeEmitente"].Rows.Add(linha);
                //----------------------------------------------------------------DESTINATARIO-REMETENTE--------------------------------------------------------------
                //Dados Cliente
                linha = ds.Tables["TDanfeDestinatario"].NewRow();
                // Recipient row. It reuses the emitter-named columns, so TDANFE_RAZAO_SOCIAL_EMIT
                // and the address columns here hold the recipient's data.
                linha["TDANFE_TIPO_NOTA"] = 1;
                String cpfCnpjCli = NFeProc.NFe.infNFe.dest.Item;
                linha["TDANFE_CPF_CNPJ"] = cpfCnpjCli.Trim().Length >= 14 ? Conversao.StringToCNPJ(cpfCnpjCli) : Conversao.StringToCPF(cpfCnpjCli);
                linha["TDANFE_RAZAO_SOCIAL_EMIT"] = NFeProc.NFe.infNFe.dest.xNome;

                // The street line joins street, ", number" and " - complement", skipping any part
                // that is null or blank. Street "Rua A", number "10" and an empty complement give
                // "Rua A, 10".
                articulacao = NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "";
                articulacao += NFeProc.NFe.infNFe.dest.enderDest.nro != null ? NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "" : "";
                articulacao += NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "" : "";
                linha["TDANFE_LOGRADOURO_EMIT"] = articulacao;

                linha["TDANFE_BAIRRO_EMIT"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                linha["TDANFE_MUNICIPIO_EMIT"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                linha["TDANFE_UF_EMIT"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.Descricao);
                // CEP and phone are passed to the Conversao helpers directly. They do not get the
                // null and blank checks used for the emitter's CEP and phone.
                linha["TDANFE_CEP_EMIT"] = QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                linha["TDANFE_FONE_EMIT"] = QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                linha["TDANFE_IE_EMIT"] = NFeProc.NFe.infNFe.dest.IE;
                ds.Tables["TDanfeDestinatario"].Rows.Add(linha);
                //----------------------------------------------FIM-DESTINATARIO-REMETENTE----------------------------------------------------------------------------
                //Condição de pagamento e Desconto
                linha = ds.Tables["TDanfeVariaveis"].NewRow();
                linha["TDANFE_TIPO_NOTA"] = 1;

                // Payment indicator text. An indPag value outside the three listed cases sets
                // nothing, and the column keeps its default.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0: linha["TDANFE_DESC_CONDICAO_PAGTO"] = "Pagamento a vista"; break;
                    case TNFeInfNFeIdeIndPag.Item1: linha["TDANFE_DESC_CONDICAO_PAGTO"] = "Pagamento a prazo"; break;
                    case TNFeInfNFeIdeIndPag.Item2: linha["TDANFE_DESC_CONDICAO_PAGTO"] = "Outros"; break;
                }

                // Invoice summary columns are filled only when both cobr and cobr.fat exist.
                // Otherwise the row is added with just TDANFE_TIPO_NOTA set.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        linha["TDANFE_FAT_NUMERO"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        linha["TDANFE_FAT_OR_VALOR"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        linha["TDANFE_VALOR_TOTAL_DESCONTO"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        linha["TDANFE_FAT_LIQ_VALOR"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }

                ds.Tables["TDanfeVariaveis"].Rows.Add(linha);
                //----------------------------------------------FIM-Condição de pagamento e Desconto--------------------------------------------------------------------
                //Fatura
                linha = ds.Tables["TDanfeDuplicatas"].NewRow();

                // Two parallel sets of four text columns, suffixed 5 and 10, hold the
                // installments. Each set keeps number, code, due date and value as
                // newline-separated lines that line up row by row.
                String numDupl5 = "";
                String codDupl5 = "";
                String venDupl5 = "";
                String vlDupl5 = "";
                //
                String numDupl10 = "";
                String codDupl10 = "";
                String venDupl10 = "";
                String vlDupl10 = "";
                Int32 idxDup;

                linha["TDANFE_TIPO_NOTA"] = 1;
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // idxDup is the 1-based running number printed as "k-N", where N is the
                        // total count of duplicates. It is only advanced when an installment is
                        // written.
                        idxDup = 1;
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            // For tpImp Item1, installments alternate between the two sets: odd
                            // positions go to set 5 and even positions to set 10. With three
                            // duplicates, set 5 gets "1-3" and "3-3", and set 10 gets "2-3". After
                            // the 24th, idxDup stops growing and further installments are skipped.
                            case TNFeInfNFeIdeTpImp.Item1:
                                foreach (var item in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (idxDup <= 24)
                                    {
                                        if (idxDup % 2 != 0)
                                        {
                                            numDupl5 = numDupl5 + idxDup++ + "-" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            codDupl5 = codDupl5 + item.nDup + "\n";
                                            // An empty due date still appends a line break, so the
                                            // date column keeps the same number of lines as the
                                            // number, code and value columns beside it.
                                            venDupl5 = venDupl5 + (item.dVenc != "" ? Convert.ToDateTime(item.dVenc).ToString("dd/MM/yyyy") : "") + "\n";
                                            vlDupl5 = vlDupl5 + String.Format("{0:n2}", Conversao.StringToDouble(item.vDup)) + "\n";
                                        }
                                        else
                                        {
                                            numDupl10 = numDupl10 + idxDup++ + "-" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            codDupl10 = codDupl10 + item.nDup + "\n";
                                            venDupl10 = venDupl10 + (item.dVenc != "" ? Convert.ToDateTime(item.dVenc).ToString("dd/MM/yyyy") : "") + "\n";
                                            vlDupl10 = vlDupl10 + String.Format("{0:n2}", Conversao.StringToDouble(item.vDup)) + "\n";
                                        }
                                    }
                                }
                                linha["TDANFE_NUMERO_CELULA5"] = numDupl5;
                                linha["TDANFE_CODIGO_CELULA5"] = codDupl5;
                                linha["TDANFE_VENCIMENTO_CELULA5"] = venDupl5;
                                linha["TDANFE_VALOR_CELULA5"] = vlDupl5;
                                linha["TDANFE_NUMERO_CELULA10"] = numDupl10;
                                linha["TDANFE_CODIGO_CELULA10"] = codDupl10;
                                linha["TDANFE_VENCIMENTO_CELULA10"] = venDupl10;
                                linha["TDANFE_VALOR_CELULA10"] = vlDupl10;
                                break;
                            // For tpImp Item2, only the duplicate codes are listed,
                            // comma-separated, in the set-5 number column. idxDup is never
                            // incremented in this branch, so the 24 limit never cuts the list. Any
                            // other tpImp value leaves every installment column empty.
                            case TNFeInfNFeIdeTpImp.Item2:
                                foreach (var item in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (idxDup <= 24)
                                    {
                                        if (numDupl5.Trim() != "")
                                            numDupl5 = numDupl5 + ", ";
                                        numDupl5 = numDupl5 + item.nDup;
                                    }
                                }
                                linha["TDANFE_NUMERO_CELULA5"] = numDupl5;
                                break;
                        }
                    }
                }
                ds.Tables["TDanfeDuplicatas"].Rows.Add(linha);
                //Fim de fatura
                //Calculos ISSQN
                linha = ds.Tables["TDanfeCalculoISSQN"].NewRow();
                linha["TDANFE_TIPO_NOTA"] = 1;
                // The municipal registration is always copied. The service totals follow only when
                // ISSQNtot is present. The ISSQN base lands in a column named TDANFE_VALOR_BC_ICMS
                // within this table.
                linha["TDANFE_ISSQN_INSC_MUNICIPAL"] = NFeProc.NFe.infNFe.emit.IM;
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    linha["TDANFE_ISSQN_VALOR_SERVICOS"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    linha["TDANFE_VALOR_BC_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    linha["TDANFE_ISSQN_VALOR_ISSQN"] = String.Format("{0:n2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }
                ds.Tables["TDanfeCalculoISSQN"].Rows.Add(linha);
                //Fim cálculos ISSQN
                //Transportador/Volumes transportados
                linha = ds.Tables["TDanfeTransportador"].NewRow();
                linha["TDANFE_TIPO_NOTA"] = 1;
                // The freight mode enum is mapped to its single-digit code: 0, 1, 2 or 9. Any
                // other value leaves md2 as an empty string.
                TNFeInfNFeTranspModFrete md = NFeProc.NFe.infNFe.transp.modFrete;
                String md2 = "";
                switch (md)
                {
                    case TNFeInfNFeTranspModFrete.Item0: md2 = "0"; break;
                    case TNFeInfNFeTranspModFrete.Item1: md2 = "1"; break;
                    case TNFeInfNFeTranspModFrete.Item2: md2 = "2"; break;
                    case TNFeInfNFeTranspModFrete.Item9: md2 = "9"; break;
                }
                linha["TDANFE_FRETE_POR_CONTA"] = md2;
                if (NFeProc.NFe.infNFe.transp.transporta != null)
                {
                    linha["TDANFE_RAZAO_SOCIAL_EMIT"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                    // The carrier's CPF or CNPJ is formatted with the same 14-character rule as
                    // the emitter. It is skipped entirely when Item is null.
                    if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                    {
                        String cNPJ_CPF = NFeProc.NFe.infNFe.transp.transporta.Item;
                        linha["TDANFE_CPF_CNPJ"] = cNPJ_CPF.Trim().Length >= 14 ? Conversao.StringToCNPJ(cNPJ_CPF) : Conversao.StringToCPF(cNPJ_CPF);
                    }
                    linha["TDANFE_LOGRADOURO_EMIT"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    linha["TDANFE_MUNICIPIO_EMIT"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                    // The carrier state is written only when UFSpecified is true. When the flag is
                    // false, the enum holds a default value that was not present in the XML.
                    if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                    {
                        linha["TDANFE_UF_EMIT"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.Descricao);
                    }
                    linha["TDANFE_IE_EMIT"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    // Only the first transport choice entry is checked. When it is veicTransp, its
                    // plate, RNTC and state go into the ANTT columns. Trailers further along the
                    // array were already written into the emitter's additional-information text.
                    if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == ItemsChoiceType5.veicTransp)
                    {
                        linha["TDANFE_ANTT"] = ((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                        linha["TDANFE_ANTT_RNTC"] = ((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                        linha["TDANFE_ANTT_UF"] = QuaneVia.Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF, Conversao.dropDownListTipoDado.Descricao);
                    }
                }

                if (NFeProc.NFe.infNFe.transp.vol != null)
                {
                    String quant, especie, marca, numero, pesoB, pesoL;
                    quant = ""; especie = ""; marca = ""; numero = ""; pesoB = ""; pesoL = "";

                    // Each volume adds one line to each of six columns, so line k of every column
                    // describes volume k. Weights use four decimals, and a gross weight of 12.5
                    // prints as "12,5000".
                    foreach (var vol in NFeProc.NFe.infNFe.transp.vol)
                    {
                        quant = quant + vol.qVol + "\n";
                        especie = especie + vol.esp + "\n";
                        marca = marca + vol.marca + "\n";
                        numero = numero + vol.nVol + "\n";
                        pesoB = pesoB + String.Format("{0:n4}", Conversao.StringToDouble(vol.pesoB)) + "\n";
                        pesoL = pesoL + String.Format("{0:n4}", Conversao.StringToDouble(vol.pesoL)) + "\n";
                    }
                    linha["TDANFE_QUANTIDADE"] = quant;
                    linha["TDANFE_ESPECIE"] = especie;
                    linha["TDANFE_MARCA"] = marca;
                    linha["TDANFE_NUMERO"] = numero;
                    linha["TDANFE_PESO_B"] = pesoB;
                    linha["TDANFE_PESO_L"] = pesoL;
                }

                ds.Tables["TDanfeTransportador"].Rows.Add(linha);
                //Fim transportador/volume transportado

                //Itens DANFE
                foreach (TNFeInfNFeDet det in NFeProc.NFe.infNFe.det)
                {
                    // One TDanfeItens row per det entry, added in document order.
                    linha = ds.Tables["TDanfeItens"].NewRow();
                    linha["TDANFE_TIPO_NOTA"] = 1;
                    linha["TDANFE_PRODUTO_CODIGO"] = det.prod.cProd;

                    xProduto = det.prod.xProd;
                    // The product description seeds TDANFE_COMPLEMENTO_PROD. The sections below
                    // append tax, unit, order, batch and vehicle notes to it with +=, which
                    // concatenates text onto the cell's current value.
                    linha["TDANFE_COMPLEMENTO_PROD"] = xProduto;
                    linha["TDANFE_PRODUTO_NCM"] = det.prod.NCM;
                    linha["TDANFE_PRODUTO_CFOP"] = Conversao.EnumToString(det.prod.CFOP);
                    linha["TDANFE_PRODUTO_EMBALAGEM"] = det.prod.uCom;
                    linha["TDANFE_PRODUTO_QUANT"] = FormatarNumero(det.prod.qCom);
                    linha["TDANFE_PRODUTO_VL_UNIT"] = FormatarNumero(det.prod.vUnCom);
                    linha["TDANFE_VALOR_TOTAL_PRODUTOS"] = String.Format("{0:n2}", Conversao.StringToDouble(det.prod.vProd));
                    linha["TDANFE_VALOR_TOTAL_DESCONTO"] = det.prod.vDesc;
                    linha["TDANFE_VALOR_APROX_TRIBUTOS"] = string.IsNullOrWhiteSpace(det.imposto.vTotTrib) ? "" : String.Format("{0:n2}", Conversao.StringToDouble(det.imposto.vTotTrib));
                    // Both strings start empty for each item and are filled only by the ICMS
                    // branches that carry ST fields. Despite its name, aliquotaICMSST receives the
                    // formatted vBCST base. The two values decide the ST note appended after the
                    // tax branches.
                    String aliquotaICMSST = "", valorICMSST = "";
                    // imposto.Items[0] is taken as the ICMS group, and the exact runtime type of
                    // its Item selects one branch. Each branch writes origin code plus CST, or
                    // CSOSN for the SN types, into TDANFE_PRODUTO_TRIBUTACAO, so origin "0" with
                    // CST "00" gives "000". A type matched by no branch leaves all tax columns
                    // unset.
                    if (det.imposto.Items[0].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS))
                    {
                        if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            // The CST 00 branch fills base, rate and ICMS value. The 20, 51, 70,
                            // 90, Part and SN900 branches fill the same three columns.
                            articulacao = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_TRIBUTACAO"] = articulacao + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_VALOR_BC_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            linha["TDANFE_PRODUTO_ALIQ_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            linha["TDANFE_VALOR_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10))
                        {
                            articulacao = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_TRIBUTACAO"] = articulacao + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_VALOR_BC_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            linha["TDANFE_PRODUTO_ALIQ_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            linha["TDANFE_VALOR_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            // The chained assignment stores the formatted text in the cell and in
                            // the local at once. The local is what the ST note check reads later.
                            // The branches for 30, 70, 90, Part, SN201, SN202 and SN900 do the
                            // same.
                            linha["TDANFE_PRODUTO_VALOR_ICMS_ST"] = valorICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            linha["TDANFE_VALOR_BC_ST"] = aliquotaICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS20))
                        {
                            articulacao = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_TRIBUTACAO"] = articulacao + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_VALOR_BC_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            linha["TDANFE_PRODUTO_ALIQ_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            linha["TDANFE_VALOR_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS30))
                        {
                            articulacao = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_TRIBUTACAO"] = articulacao + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_VALOR_ICMS_ST"] = valorICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            linha["TDANFE_VALOR_BC_ST"] = aliquotaICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS40))
                        {
                            // CST 40 gets only the origin and CST code. The 60, ICMSST, SN101,
                            // SN102 and SN500 branches also stop there, so their rows have no
                            // base, rate or ST value.
                            articulacao = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS40)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_TRIBUTACAO"] = articulacao + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS40)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Codigo);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS51))
                        {
                            articulacao = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_TRIBUTACAO"] = articulacao + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_VALOR_BC_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            linha["TDANFE_PRODUTO_ALIQ_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            linha["TDANFE_VALOR_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS60))
                        {
                            articulacao = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS60)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_TRIBUTACAO"] = articulacao + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS60)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Codigo);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70))
                        {
                            articulacao = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_TRIBUTACAO"] = articulacao + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_VALOR_BC_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            linha["TDANFE_PRODUTO_ALIQ_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            linha["TDANFE_VALOR_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            linha["TDANFE_PRODUTO_VALOR_ICMS_ST"] = valorICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            linha["TDANFE_VALOR_BC_ST"] = aliquotaICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90))
                        {
                            articulacao = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_TRIBUTACAO"] = articulacao + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_VALOR_BC_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            linha["TDANFE_PRODUTO_ALIQ_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            linha["TDANFE_VALOR_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            linha["TDANFE_PRODUTO_VALOR_ICMS_ST"] = valorICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            linha["TDANFE_VALOR_BC_ST"] = aliquotaICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart))
                        {
                            articulacao = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_TRIBUTACAO"] = articulacao + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_VALOR_BC_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            linha["TDANFE_PRODUTO_ALIQ_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            linha["TDANFE_VALOR_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            linha["TDANFE_PRODUTO_VALOR_ICMS_ST"] = valorICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            linha["TDANFE_VALOR_BC_ST"] = aliquotaICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSST))
                        {
                            articulacao = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSST)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_TRIBUTACAO"] = articulacao + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSST)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.Codigo);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN101))
                        {
                            articulacao = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN101)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_TRIBUTACAO"] = articulacao + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN101)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Codigo);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN102))
                        {
                            articulacao = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN102)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_TRIBUTACAO"] = articulacao + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN102)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Codigo);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN201))
                        {
                            articulacao = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_TRIBUTACAO"] = articulacao + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_VALOR_ICMS_ST"] = valorICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            linha["TDANFE_VALOR_BC_ST"] = aliquotaICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN202))
                        {
                            articulacao = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_TRIBUTACAO"] = articulacao + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_VALOR_ICMS_ST"] = valorICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            linha["TDANFE_VALOR_BC_ST"] = aliquotaICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN500))
                        {
                            articulacao = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN500)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_TRIBUTACAO"] = articulacao + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN500)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Codigo);
                        }
                        else if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900))
                        {
                            articulacao = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_PRODUTO_TRIBUTACAO"] = articulacao + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.Codigo);
                            linha["TDANFE_VALOR_BC_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            linha["TDANFE_PRODUTO_ALIQ_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            linha["TDANFE_VALOR_ICMS"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            linha["TDANFE_PRODUTO_VALOR_ICMS_ST"] = valorICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            linha["TDANFE_VALOR_BC_ST"] = aliquotaICMSST = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                    }
                    // The IPI block runs only when a second tax item exists and it is a TIpi whose
                    // Item is TIpiIPITrib. It writes the item's IPI value into
                    // TDANFE_VALOR_TOTAL_IPI.
                    if (det.imposto.Items.Length > 1)
                    {
                        if (det.imposto.Items[1].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpi))
                        {
                            if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpi)det.imposto.Items[1]).Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpiIPITrib))
                            {
                                linha["TDANFE_VALOR_TOTAL_IPI"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpiIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpi)det.imposto.Items[1]).Item).vIPI));
                                if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpiIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpi)det.imposto.Items[1]).Item).ItemsElementName != null)
                                {
                                    // When the first element name of the IPITrib choice is vBC,
                                    // the value at Items[1] of that choice array is formatted into
                                    // the TDANFE_PRODUTO_ALIQ_ICMS_ST column.
                                    if (((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpiIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpi)det.imposto.Items[1]).Item).ItemsElementName[0] == EnotaNFe.Modelos.MSEFAZ.PL_008d.ItemsChoiceType.vBC)
                                    {
                                        linha["TDANFE_PRODUTO_ALIQ_ICMS_ST"] = String.Format("{0:n2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpiIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_008d.TIpi)det.imposto.Items[1]).Item).Items[1]));
                                    }
                                }
                            }
                        }
                    }
                    // The ST note is appended only when both ST strings are non-empty and not
                    // "0,00". The zero test matches text formatted under pt-BR. Under another
                    // culture a zero would print differently and the note would appear.
                    if (aliquotaICMSST != "" && valorICMSST != "" && aliquotaICMSST != "0,00" && valorICMSST != "0,00")
                    {
                        linha["TDANFE_COMPLEMENTO_PROD"] += "\n" + "PRODUTO SUJEITO À SUBSTITUIÇÃO TRIBUTÁRIA: " + aliquotaICMSST + ", Valor: " + valorICMSST;
                    }
                    // Commercial and taxable unit prices are compared as text, so "10.00" and
                    // "10.0000" count as different. In that case a note is appended with vUnTrib
                    // in three decimals and the taxable unit.
                    if (det.prod.vUnCom != det.prod.vUnTrib)
                    {
                        linha["TDANFE_COMPLEMENTO_PROD"] += "\n" + "NÚMERO DE UNIDADES TRIB: " + String.Format("{0:n3}", Conversao.StringToDouble(det.prod.vUnTrib)) + " " + det.prod.uTrib;
                    }
                    // The purchase order text is appended without a leading line break. When
                    // nItemPed is also present, no separator follows, and the text reads like
                    // "Ped. de Compra: 123Item: 4". The line break before "Item: " is added only
                    // when xPed is blank.
                    if (!string.IsNullOrWhiteSpace(det.prod.xPed))
                    {
                        linha["TDANFE_COMPLEMENTO_PROD"] += "Ped. de Compra: " + det.prod.xPed;
                    }
                    if (!string.IsNullOrWhiteSpace(det.prod.nItemPed))
                    {
                        if (string.IsNullOrWhiteSpace(det.prod.xPed))
                        {
                            linha["TDANFE_COMPLEMENTO_PROD"] += "\n";
                        }
                        linha["TDANFE_COMPLEMENTO_PROD"] += "Item: " + det.prod.nItemPed;
                    }
                    if (det.infAdProd != null)
                    {
                        if (det.infAdProd.Trim() != "")
                        {
                            // Carriage returns in the item's additional information become line
                            // feeds, so the layout sees only "\n" breaks.
                            linha["TDANFE_COMPLEMENTO_PROD"] += "\n" + det.infAdProd.Replace("\r", "\n");
                        }
                    }
                    if (det.prod.Items != null)
                    {
                        // The type of the first product detail decides the path. If it is a
                        // medicine entry, every element of det.prod.Items is cast to that type and
                        // adds one line with batch, quantity, manufacture and expiry dates, and
                        // maximum consumer price.
                        if (det.prod.Items[0].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdMed))
                        {
                            foreach (EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdMed item in det.prod.Items)
                            {
                                linha["TDANFE_COMPLEMENTO_PROD"] += "\n" + "Lote: " + item.nLote + ", Quantidade: " + String.Format("{0:n4}", Conversao.StringToDouble(item.qLote))
                                                                 + ", Fabricacao: " + Convert.ToDateTime(item.dFab).ToString("dd/MM/yyyy") + ", Validade: " + Convert.ToDateTime(item.dVal).ToString("dd/MM/yyyy")
                                                                 + ", P.M Maximo ao consumidor: " + String.Format("{0:n2}", Conversao.StringToDouble(item.vPMC));
                            }
                        }
                    }

                    if (det.prod.Items != null)
                    {

                        // A vehicle entry is read only from Items[0]. The text appended from here
                        // has no leading line break, so "TIPO DE VEICULO" follows the previous
                        // text directly.
                        if (det.prod.Items[0].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProd))
                        {
                            EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProd erva = (EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProd)det.prod.Items[0];


                            String tpCondicaoVeiculo = "";
                            String tpIndicadorOpVeiculo = "";
                            String restricaoVeiculo = "";

                            // Enum values outside the listed cases leave the condition, operation
                            // and restriction texts empty, and the lines built below then end
                            // right after their labels.
                            switch (erva.condVeic)
                            {
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdCondVeic.Item1: tpCondicaoVeiculo = "   Automovel"; break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdCondVeic.Item2: tpCondicaoVeiculo = "   Motonetas, Ciclomotor e Motoneta"; break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdCondVeic.Item3: tpCondicaoVeiculo = "   Demais Tipos, Caminhao e CNH"; break;
                            }

                            switch (erva.tpOp)
                            {
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpOp.Item0: tpIndicadorOpVeiculo = "   Venda Concessionaria"; break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpOp.Item1: tpIndicadorOpVeiculo = "   Faturamento Direto Consumidor"; break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpOp.Item2: tpIndicadorOpVeiculo = "   Venda entre Concessionarias"; break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpOp.Item3: tpIndicadorOpVeiculo = "Outros"; break;
                            }

                            switch (erva.tpRest)
                            {
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpRest.Item0: restricaoVeiculo = "   Não há restrição"; break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpRest.Item1: restricaoVeiculo = "   Alienação Fiduciária"; break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpRest.Item2: restricaoVeiculo = "   Arrendamento Mercantil"; break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpRest.Item3: restricaoVeiculo = "   Reserva de Domínio"; break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpRest.Item4: restricaoVeiculo = "   Penhor de Veiculo"; break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_008d.TNFeInfNFeDetProdVeicProdTpRest.Item9: restricaoVeiculo = "   Outras"; break;
                            }

                            // Informações Adicionais do Veiculo Novo
                            linha["TDANFE_COMPLEMENTO_PROD"] += "TIPO DE VEICULO: " + erva.tpVeic;
                            linha["TDANFE_COMPLEMENTO_PROD"] += ", COD MODELO: " + erva.cMod;
                            linha["TDANFE_COMPLEMENTO_PROD"] += "\n" + ", ANO FABRICAÇÃO: " + erva.anoFab;
                            linha["TDANFE_COMPLEMENTO_PROD"] += ", ANO MODELO: " + erva.anoMod;
                            linha["TDANFE_COMPLEMENTO_PROD"] += "\n" + ", NUMERO DO CHASSI: " + erva.chassi;
                            linha["TDANFE_COMPLEMENTO_PROD"] += ", NUMERO DO MOTOR: " + erva.nMotor;
                            linha["TDANFE_COMPLEMENTO_PROD"] += "\n" + ", NUMERO DE SERIE: " + erva.nSerie;
                            linha["TDANFE_COMPLEMENTO_PROD"] += "\n" + ", CODIGO DA CMT: " + erva.CMT;
                            linha["TDANFE_COMPLEMENTO_PROD"] += ", POTENCIA DO MOTOR (KW): " + erva.pot;
                            linha["TDANFE_COMPLEMENTO_PROD"] += "\n" + ", CILINDRADAS DO MOTOR: " + erva.cilin;
                            linha["TDANFE_COMPLEMENTO_PROD"] += "\n" + ", PESO LIQUIDO: " + erva.pesoL;
                            linha["TDANFE_COMPLEMENTO_PROD"] += ", PESO BRUTO TOTAL:  " + erva.pesoB;
                            linha["TDANFE_COMPLEMENTO_PROD"] += "\n" + ", TIPO DE COMBUSTIVEL: " + erva.tpComb;
                            linha["TDANFE_COMPLEMENTO_PROD"] += "\n" + ", DISTANCIA ENTRE EIXOS: " + erva.dist;
                            linha["TDANFE_COMPLEMENTO_PROD"] += "\n" + ", CODIGO COR DENATRAN: " + erva.cCor;
                            linha["TDANFE_COMPLEMENTO_PROD"] += ", DESCRICAO DA COR: " + erva.xCor;
                            linha["TDANFE_COMPLEMENTO_PROD"] += "\n" + ", CORES DENATRAN: " + erva.cCorDENATRAN;
                            // The last part is built in articulacao from the current cell text
                            // plus condition, VIN, paint, species, operation, capacity and
                            // restriction. It is then written back in a single assignment.
                            articulacao = linha["TDANFE_COMPLEMENTO_PROD"] +
                                        "\n" + ", CONDICAO DO VEICULO: " + tpCondicaoVeiculo +
                                        "\n" + ", NUMERO DE VIN: " + erva.VIN +
                                        "\n" + "COMBUSTIVEL: " + erva.tpPint +
                                        "\n" + "ESPECIE DE VEICULO: " + erva.espVeic +
                                        "\n" + "TIPO DE OPERAÇÃO: " + tpIndicadorOpVeiculo +
                                        "\n" + ", CAPACIDADE MAX. DE LOTACAO: " + erva.lota +
                                        "\n" + "RESTRICAO: " + restricaoVeiculo;

                            linha["TDANFE_COMPLEMENTO_PROD"] = articulacao;

                        }


                    }

                    // The row is added only after all its notes are appended. An exception in any
                    // earlier step of this item leaves the row out and aborts the whole method.
                    ds.Tables["TDanfeItens"].Rows.Add(linha);
                }
                //Fim itens DANFE
            }

            catch (Exception e)
            {
                // Every exception from any section is rethrown as EvbeRen with a fixed message,
                // and the original exception is passed along. The partly filled DataSet is not
                // returned.
                throw new QuaneVia.EvbeRen("Erro na geração do DANFE:", e, "Cod: ", " Código Interno", "");
            }
            // Reached only when every section and item finished, so the caller always gets all
            // tables populated together.
            return ds;
        }
    }
}
