/*
 * Builds a dsDanfe dataset from a TNfeProc so a DANFE can be printed from it. It adds one row each
 * to IdentificacaoNFe, InformacoesDaNFe, Cobranca, InformacoesCobranca, informacoesISSQN and
 * InformacoesTransporte, then one DadosProduto row per invoice item. Every value is stored as
 * display text built through the QuaneVia.Conversao helpers and this class's GerarChaveAcesso and
 * QuantidadeDecimais. The current thread is switched to pt-BR first, because number and date
 * formatting and a later text check on "0,00" depend on that culture. The scratch string valor and
 * the row variable dr1 are reused from block to block, so each block must set or reset them in
 * order.
 */
using System;
using System.Data;
using System.Threading;
using System.Globalization;

using QuaneVia;
using Modelos;

using EnotaNFe.Modelos.MSEFAZ.PL_008d;

namespace JalveTia.DORVOTIA.Padrao
{
    public partial class VallaTro
    {
       
        /// <summary>
        /// Função de geração da DANFE
        /// </summary>
        public static JalveTia.DORVOTIA.Padrao.dsDanfe geraDanfeDataSet(EnotaNFe.Modelos.MSEFAZ.PL_008d.TNfeProc NFeProc, byte[] logotipo, TClienteWebR cliente)
        {
            // Scratch text reused by every block: party document number, padded invoice number,
            // access key, the additional-information text, the freight label and finally each
            // item's extra text. Each block sets or resets it before use, so moving a block can
            // leak text from the previous one.
            string valor;
            // One row variable is shared by all tables. Each block takes NewRow from its table,
            // fills columns by name and must call Rows.Add before dr1 is reassigned, or that row
            // is silently dropped.
            DataRow dr1;
            JalveTia.DORVOTIA.Padrao.dsDanfe dsDanfe;
            try
            {
                // Tables are looked up by name. An unknown name makes the Tables indexer return
                // null, so the following NewRow throws and control passes to the catch block.
                dsDanfe = new JalveTia.DORVOTIA.Padrao.dsDanfe();

                // Only switches when the thread is not already pt-BR. The new culture is not
                // restored afterwards, so it stays in effect on the calling thread after this
                // method returns.
                if (System.Threading.Thread.CurrentThread.CurrentCulture.Name != "pt-BR")
                {
                       
                    // Under pt-BR, "{0:n}" prints 1234.5 as "1.234,50", and DateTime.Parse and
                    // Convert.ToDateTime read dates in that culture. The "0,00" comparison for the
                    // ST note on each item relies on this.
                    Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("pt-BR");
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-BR");
                }

                //preenche os dados do emitente e dados da NFe
                //primeira linha dos primeiros dados da NFe

                dr1 = dsDanfe.Tables["IdentificacaoNFe"].NewRow();
                // Holds the emitter's document number; its trimmed length on the next line picks
                // the mask.
                valor = NFeProc.NFe.infNFe.emit.Item;
                // A trimmed length of 14 or more goes to StringToCNPJ, anything shorter to
                // StringToCPF. For example, an 11-character value is masked as a CPF. The
                // untrimmed value is what the helper receives.
                dr1["Empresa_CNPJ"] = (valor.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(valor) : QuaneVia.Conversao.StringToCPF(valor));
                dr1["Empresa_IE"] = NFeProc.NFe.infNFe.emit.IE;
                dr1["Empresa_IEST"] = NFeProc.NFe.infNFe.emit.IEST;
                dr1["Empresa_Nome"] = NFeProc.NFe.infNFe.emit.xNome;
                dr1["Empresa_Endereco"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // Adds the "Nro.:" prefix only when the trimmed number is non-blank; otherwise the
                // column gets an empty string.
                dr1["Empresa_Numero"] = (NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? "Nro.:" + NFeProc.NFe.infNFe.emit.enderEmit.nro : "");
                dr1["Empresa_Complemento"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                dr1["Empresa_Bairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                dr1["Empresa_Cidade"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                dr1["Empresa_UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF);
                // Nested conditional: a null or blank CEP yields "", and only a non-blank one is
                // passed to StringToCEP.
                dr1["Empresa_CEP"] = (NFeProc.NFe.infNFe.emit.enderEmit.CEP != null ? NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "" : "");
                // Same guard as the CEP. A non-blank phone is masked and prefixed with
                // "Fone/Fax:", and a null or blank one gives "".
                dr1["Empresa_Fones"] = (NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Fone/Fax:" + QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "" : "");
                // Chooses between two fixed labels. With no cliente it is the second label. With a
                // cliente it is the first when any of the "NFe", "CTe" or "NSU" entries of
                // ListaAplicacoes is non-null, and otherwise the second.
                dr1["IdentificacaoNFe_MensagemPreImpresso"] = (cliente != null) ? (cliente.ListaAplicacoes["NFe"] != null || cliente.ListaAplicacoes["CTe"] != null || cliente.ListaAplicacoes["NSU"] != null) ? "NSU: 131520" : "NSU: 141571" : "NSU: 141571";
                // Every row this method adds, in every table, sets IdentificacaoNFe_NumeroVias to
                // 1.
                dr1["IdentificacaoNFe_NumeroVias"] = 1;
                // Pads to nine characters so the next line can cut three groups of three.
                valor = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');

                // Example: nNF "1234" becomes "000001234" and then "000.001.234". PadLeft
                // guarantees at least nine characters, so all three Substring calls are in range.
                dr1["IdentificacaoNFe_NumeroNF"] = valor.Substring(0, 3) + "." + valor.Substring(3, 3) + "." + valor.Substring(6, 3);
                // The series is padded to three digits, so "1" becomes "001"; longer values pass
                // through unchanged.
                dr1["IdentificacaoNFe_Serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                // Ambiente, forma de emissão and tipo are converted with the numeroTexto mode of
                // EnumToString.
                dr1["IdentificacaoNFe_Ambiente"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, QuaneVia.Conversao.dropDownListTipoDado.numeroTexto);
                dr1["IdentificacaoNFe_FormaEmissao"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, QuaneVia.Conversao.dropDownListTipoDado.numeroTexto);
                dr1["IdentificacaoNFe_TipoNF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, QuaneVia.Conversao.dropDownListTipoDado.numeroTexto);
                // Left empty when there is no protNFe. Otherwise it is nProt, a hyphen and
                // dhRecbto reparsed under the current culture and rewritten as dd/MM/yyyy
                // HH:mm:ss.
                dr1["IdentificacaoNFe_Protocolo"] = (NFeProc.protNFe != null ? NFeProc.protNFe.infProt.nProt + "-" + System.DateTime.Parse(NFeProc.protNFe.infProt.dhRecbto).ToString("dd/MM/yyyy HH:mm:ss") : "");

                // The access key comes from GerarChaveAcesso, and the loop below splits it into
                // groups for reading.
                valor = GerarChaveAcesso(NFeProc.NFe);
                // Each Insert shifts the rest of the text by one, so a step of 5 puts a space
                // after every four characters. Indices 4, 9, …, 39 give eight spaces. For a
                // 44-character key, the first 32 characters form eight groups of four and the last
                // 12 stay together. A key shorter than 32 characters makes Insert throw.
                for (int i = 4; i < 42; i += 5)
                    valor = valor.Insert(i, " ");
                dr1["IdentificacaoNFe_Chave"] = valor;

                dr1["IdentificacaoNFe_NaturezaOperacao"] = NFeProc.NFe.infNFe.ide.natOp;
                // dhEmi is parsed and only its date part is kept.
                dr1["IdentificacaoNFe_DataEmissao"] = System.DateTime.Parse(NFeProc.NFe.infNFe.ide.dhEmi).ToString("dd/MM/yyyy");
                // A blank dhSaiEnt leaves both the date and the time columns empty. Otherwise each
                // of the two lines parses the value separately, one keeping the date and the other
                // HH:mm.
                dr1["IdentificacaoNFe_DataSaidaEntrada"] = (string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("dd/MM/yyyy"));
                dr1["IdentificacaoNFe_HoraSaidaEntrada"] = (string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dhSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dhSaiEnt).ToString("HH:mm"));

                // Replace removes every "NFe" occurrence from Id, not only a leading one.
                valor = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                // Indices 4, 9, …, 49 give ten spaces. A 44-digit Id becomes eleven groups of
                // four, 54 characters in all. The last Insert needs at least 40 characters before
                // spacing.
                for (int i = 4; i < 50; i += 5)
                    valor = valor.Insert(i, " ");
                dr1["IdentificacaoNFe_Id"] = valor;
                
                //Calcula BC ICMS
                dr1["CalculoICMS_BaseICMS"] =  string.Format("{0:n}",QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                //Calcula valor ICMS
                dr1["CalculoICMS_ValorICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                //Calcula Base ICMS Sub
                dr1["CalculoICMS_BaseICMSSubs"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                //Calcula Valor ICMS Sub
                dr1["CalculoICMS_ValorICMSSubs"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                //Calcula Valor produto
                dr1["CalculoICMS_ValorProdutos"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                //Calcula Valor do Frete
                dr1["CalculoICMS_ValorFrete"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                                //Calcula Valor Seguro
                dr1["CalculoICMS_ValorSeguro"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                //Calcula Desconto
                dr1["CalculoICMS_Desconto"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                //Calcula Outras Desp.
                dr1["CalculoICMS_OutrasDespesas"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                //Calcula Valor IPI
                dr1["CalculoICMS_ValorIPI"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                //Calcula valor total
                dr1["CalculoICMS_ValorTotalNota"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                // Unlike the other totals, a blank vTotTrib is stored as "" and is not passed
                // through StringToDouble and formatted.
                dr1["CalculoICMS_ValorAproxTributos"] =  string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib) ? "" : string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib));

                //Logotipo                   
                dr1["IdentificacaoNFe_Logotipo"] = logotipo;

                //Dados adicionais
                int nLinhas = 0;
                // Starts the complementary-information text. Trailers, infCpl, delivery place,
                // pickup place and fisco notes are appended in that order, each ending in "\n".
                valor = "";
                // Items and ItemsElementName are read with the same index, so they are treated as
                // parallel arrays; the loop is bounded by ItemsElementName.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    for (int i = 0; i < NFeProc.NFe.infNFe.transp.ItemsElementName.Length; i++)
                    {
                        // Only entries tagged reboque are appended here, each as " PLACA:… RNTC:…
                        // UF\n". A veicTransp entry at position 0 goes to the transport table
                        // instead.
                        if (NFeProc.NFe.infNFe.transp.ItemsElementName[i] == ItemsChoiceType5.reboque)
                        {
                            // The entry is cast to TVeiculo three times. The tag on the parallel
                            // array is what guarantees the cast holds.
                            valor += " PLACA:" + ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).placa;
                            valor += " RNTC:" + ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).RNTC;
                            valor += " " + QuaneVia.Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[i]).UF) + "\n";
                        }
                    }
                }
                // infCpl and its newline are added only when both infAdic and infCpl are non-null.
                valor = valor + (NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl != null  ? NFeProc.NFe.infNFe.infAdic.infCpl  + "\n": "" : "");
                // The delivery address is joined with commas in fixed field order. A null field
                // becomes empty in string concatenation, leaving adjacent commas such as "Rua
                // A,10,,Centro,…".
                valor = valor + (NFeProc.NFe.infNFe.entrega != null ? "LOCAL ENTREGA: " + NFeProc.NFe.infNFe.entrega.xLgr + "," + NFeProc.NFe.infNFe.entrega.nro + "," + NFeProc.NFe.infNFe.entrega.xCpl + "," + NFeProc.NFe.infNFe.entrega.xBairro + "," + NFeProc.NFe.infNFe.entrega.xMun + "," + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF) + "\n" : "");
                // The pickup place is built the same way as the delivery place, with the "LOCAL
                // RETIRADA: " prefix.
                valor = valor + (NFeProc.NFe.infNFe.retirada != null ? "LOCAL RETIRADA: " + NFeProc.NFe.infNFe.retirada.xLgr + "," + NFeProc.NFe.infNFe.retirada.nro + "," + NFeProc.NFe.infNFe.retirada.xCpl + "," + NFeProc.NFe.infNFe.retirada.xBairro + "," + NFeProc.NFe.infNFe.retirada.xMun + "," + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF) + "\n" : "");
                // infAdFisco gets a "Fisco: " prefix and a newline, and only when infAdic and the
                // field are both non-null.
                valor = valor + (NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "Fisco: " + NFeProc.NFe.infNFe.infAdic.infAdFisco + "\n" : "" : "");
                //adicionado para não dar erro quando pular uma linha de texto
                valor = valor.Replace("\n\n", "\n");
                // The full text is always stored here. The line estimate below decides whether it
                // is also copied into the Linha column.
                dr1["DadosAdicionais_InformacoesComplementares"] = valor;
                //Contagem da quantidade de caracteres
                string[] textoString = valor.Split('\n');
                // Rough count of printed lines. It starts at the number of newlines, which is the
                // number of split pieces minus one. A count of exactly 1 is then reset to 0.
                nLinhas = textoString.Length - 1;
                //correção do número de caracteres
                if (nLinhas == 1)
                    nLinhas = 0;

                // Each piece adds one line per full 120 characters, using integer division.
                // Example: "A\n" plus 250 characters plus "\n" splits into 3 pieces, giving 2.
                // 250/120 adds 2 more, so the total is 4.
                foreach (string textoLinha in textoString)
                {
                    int comprimento = textoLinha.Length / 120;
                    nLinhas += comprimento;
                }

                // Only an estimate above 6 also fills
                // DadosAdicionais_InformacoesComplementaresLinha; otherwise that column stays
                // unset.
                if (nLinhas > 6)
                    dr1["DadosAdicionais_InformacoesComplementaresLinha"] = valor;

                // The identification row must be added before dr1 is reused for the recipient
                // table.
                dsDanfe.Tables["IdentificacaoNFe"].Rows.Add(dr1);

                //preenche o destinatario e a cobrança   
                dr1 = dsDanfe.Tables["InformacoesDaNFe"].NewRow();
                // The recipient table has one row holding the recipient's document, name, address,
                // CEP, phones and IE.
                dr1["IdentificacaoNFe_NumeroVias"] = 1;
                // The recipient document uses the same 14-character rule as the emitter: CNPJ mask
                // at 14 or more trimmed characters, CPF mask below.
                valor = NFeProc.NFe.infNFe.dest.Item;
                dr1["Destinatario_CNPJ"] = (valor.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(valor) : QuaneVia.Conversao.StringToCPF(valor));
                dr1["Destinatario_Nome"] = NFeProc.NFe.infNFe.dest.xNome;
                // The street, number and complement join into one line. Example: "Rua A", "10" and
                // "Sala 2" become "Rua A, 10 Sala 2". A null or blank number or complement adds
                // nothing.
                valor = (NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "");
                valor = valor + (NFeProc.NFe.infNFe.dest.enderDest.nro != null ? NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "" : "");
                valor = valor + (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "" : "");
                dr1["Destinatario_Endereco"] = valor;
                dr1["Destinatario_Bairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                dr1["Destinatario_Cidade"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                dr1["Destinatario_UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF);
                // Unlike the emitter's, the recipient CEP and phone are passed straight to the
                // helpers without a null or blank check.
                dr1["Destinatario_CEP"] = QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                dr1["Destinatario_Fones"] = QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                dr1["Destinatario_IE"] = NFeProc.NFe.infNFe.dest.IE;
                // Recipient row added; dr1 is free for the billing table.
                dsDanfe.Tables["InformacoesDaNFe"].Rows.Add(dr1);

                //COBRANÇA

                dr1 = dsDanfe.Tables["Cobranca"].NewRow();
                // The billing row holds the payment-type label and, when present, the invoice
                // (fatura) numbers.
                dr1["IdentificacaoNFe_NumeroVias"] = 1;

                // Three indPag values get labels. Any other value leaves Cobranca_Pagamento unset.
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0:
                        dr1["Cobranca_Pagamento"] = "0 - Pagamento a vista";
                        break;
                    case TNFeInfNFeIdeIndPag.Item1:
                        dr1["Cobranca_Pagamento"] = "1 - Pagamento a prazo";
                        break;
                    case TNFeInfNFeIdeIndPag.Item2:
                        dr1["Cobranca_Pagamento"] = "2 - Outros";
                        break;
                }
                // The invoice number and amounts are filled only when both cobr and fat exist. The
                // row is added either way.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {

                        dr1["Cobranca_Numero"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        dr1["Cobranca_Origem"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        dr1["Cobranca_Desconto"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        dr1["Cobranca_Liquido"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }
                // The billing row is added even when no fatura data was present.
                dsDanfe.Tables["Cobranca"].Rows.Add(dr1);


                //informaçãoCobrança
                dr1 = dsDanfe.Tables["InformacoesCobranca"].NewRow();
                // Eight accumulators, each holding one line per installment. vencimento, fatura,
                // campo1 and campo2 form column 1 (installment "k/n", nDup, due date, amount).
                // campo3 to campo6 form column 2 with the same fields. The landscape layout uses
                // only vencimento.
                string vencimento= "";
                string fatura= "";
                string campo1= "";
                string campo2= "";
                string campo3= "";
                string campo4= "";
                string campo5= "";
                string campo6= "";
                // This row is added even when there are no duplicates; its Cobranca columns then
                // stay unset.
                dr1["IdentificacaoNFe_NumeroVias"] = 1;
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // One-based installment counter. It advances only when an installment is
                        // printed, so it also serves as the cap of 24.
                        int k = 1;

                        // tpImp picks the layout. Values other than Item1 and Item2 fill no
                        // columns, but the row is still added.
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case TNFeInfNFeIdeTpImp.Item1: //DANFE Retrato
                                // Installments alternate between columns: odd k on the left, even
                                // k on the right. With 3 duplicates, column 1 gets "1/3\n3/3\n"
                                // and column 2 gets "2/3\n".
                                foreach (TNFeInfNFeCobrDup dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    // Installments after the 24th are skipped. Once k passes 24 it
                                    // is never incremented again, so every later one fails this
                                    // test too.
                                    if (k <= 24)
                                    {
                                        if ((k % 2) != 0)
                                        {
                                            // k++ is postfix, so the current number is printed and
                                            // then advanced. The increment lives here and on the
                                            // even branch, not at the end of the loop, so both
                                            // branches must keep it.
                                            vencimento += k++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            fatura += dup.nDup + "\n";
                                            // A blank dVenc still adds a newline, which keeps the
                                            // four strings of a column on the same line count.
                                            campo1 += (dup.dVenc != "" ? Convert.ToDateTime(dup.dVenc).ToString("dd/MM/yyyy") : "") + "\n";
                                            campo2 += string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(dup.vDup)) + "\n";
                                        }
                                        else
                                        {
                                            campo3 += k++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
                                            campo4 += dup.nDup + "\n";
                                            campo5 += (dup.dVenc != "" ? Convert.ToDateTime(dup.dVenc).ToString("dd/MM/yyyy") : "") + "\n";
                                            campo6 += string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(dup.vDup)) + "\n";
                                        }
                                    }
                                }
                                // Each column's four strings go to their own fields; a report can
                                // line them up because they share line counts.
                                dr1["Cobranca_VencimentoColuna1"] = vencimento;
                                dr1["Cobranca_FaturaColuna1"] = fatura;
                                dr1["Cobranca_DatasColuna1"] = campo1;
                                dr1["Cobranca_ValoresColuna1"] = campo2;
                                dr1["Cobranca_VencimentoColuna2"] = campo3;
                                dr1["Cobranca_FaturaColuna2"] = campo4;
                                dr1["Cobranca_DatasColuna2"] = campo5;
                                dr1["Cobranca_ValoresColuna2"] = campo6;
                                break;

                            // Landscape layout puts every installment on one line in
                            // Cobranca_VencimentoColuna1, also capped at 24.
                            case TNFeInfNFeIdeTpImp.Item2: //DANFE em papel A4 Paisagem
                                foreach (TNFeInfNFeCobrDup dup in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (k <= 24)
                                    {
                                        // The ": " separator goes only between entries, giving
                                        // "1/2 nDup date amount: 2/2 nDup date amount".
                                        if (vencimento.Trim() != "")
                                            vencimento += ": ";
                                        vencimento += k++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " " + dup.nDup + " " + (dup.dVenc != "" ? Convert.ToDateTime(dup.dVenc).ToString("dd/MM/yyyy") : "") + " " + string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(dup.vDup));
                                    }
                                }
                                dr1["Cobranca_VencimentoColuna1"] = vencimento;
                                break;
                           }
                    }
 
                }
                // The duplicates row is added here, whether or not any duplicates were present.
                dsDanfe.Tables["InformacoesCobranca"].Rows.Add(dr1);

                //informação ISSQN
                dr1 = dsDanfe.Tables["informacoesISSQN"].NewRow();
                dr1["IdentificacaoNFe_NumeroVias"] = 1;
                // The emitter's IM is written even when there are no ISSQN totals.
                dr1["ISSQN_InscricaoMunicipal"] = NFeProc.NFe.infNFe.emit.IM;

                // Service value, base and ISS amount are filled only when ISSQNtot is present.
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    dr1["ISSQN_ValorServico"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    dr1["ISSQN_BaseCalculo"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    dr1["ISSQN_ValorISSQN"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }

                // The ISSQN row is added even when ISSQNtot is absent.
                dsDanfe.Tables["informacoesISSQN"].Rows.Add(dr1);


                //informação do frete
                dr1 = dsDanfe.Tables["InformacoesTransporte"].NewRow();
                dr1["IdentificacaoNFe_NumeroVias"] = 1;
                // valor is reset so a modFrete value outside the switch stores "" instead of
                // leftover text.
                valor = "";
                // Four modFrete values are mapped to labels; any other value leaves the label
                // empty.
                switch (NFeProc.NFe.infNFe.transp.modFrete)
                {
                    case TNFeInfNFeTranspModFrete.Item0:
                        valor = "0 - Por conta do emitente";
                        break;
                    case TNFeInfNFeTranspModFrete.Item1:
                        valor = "1- Por conta do destinatário";
                        break;
                    case TNFeInfNFeTranspModFrete.Item2:
                        valor = "2- Por conta de terceiro";
                        break;
                    case TNFeInfNFeTranspModFrete.Item9:
                        valor = "9 -Sem frete";
                        break;
                }
                dr1["Transportador_Frete"] = valor;
                // When there is no transporta element, the carrier name, document, address, city,
                // UF and IE columns stay unset.
                if (NFeProc.NFe.infNFe.transp.transporta != null)
                {
                    dr1["Transportador_Nome"] = NFeProc.NFe.infNFe.transp.transporta.xNome;

                    // A null Item leaves Transportador_CNPJ unset. Otherwise the same 14-character
                    // CNPJ/CPF rule applies.
                    if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                    {
                        valor = NFeProc.NFe.infNFe.transp.transporta.Item;
                        dr1["Transportador_CNPJ"] = (valor.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(valor) : QuaneVia.Conversao.StringToCPF(valor));
                    }
                    dr1["Transportador_Endereco"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    dr1["Transportador_Cidade"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                    // UFSpecified tells whether UF was present, because the enum field alone
                    // cannot distinguish an absent value from its first member. UF is written only
                    // when the flag is set.
                    if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                        dr1["Transportador_UF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF);
                    dr1["Transportador_IE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }
                // Only entry 0 is checked, and only when it is tagged veicTransp. Trailer entries
                // were already written into the complementary-information text.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == ItemsChoiceType5.veicTransp)
                    {

                        // The cast relies on the veicTransp tag on ItemsElementName[0].
                        dr1["VeiculoRetTransporte_Placa"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                        dr1["VeiculoRetTransporte_RNTC"] = ((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                        dr1["VeiculoRetTransporte_UF"] = QuaneVia.Conversao.EnumToString(((TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF);

                    }

                }
                // Each volume adds one line to each of the six strings, so the columns stay
                // aligned volume by volume.
                if (NFeProc.NFe.infNFe.transp.vol != null)
                {
                    string r_quantidade = "";
                    string r_especie = "";
                    string r_marca = "";
                    string r_numero = "";
                    string r_pesoBruto = "";
                    string r_pesoLiquido = "";
                    foreach (TNFeInfNFeTranspVol v in NFeProc.NFe.infNFe.transp.vol)
                    {
                        r_quantidade += v.qVol + "\n";
                        r_especie += v.esp + "\n";
                        r_marca += v.marca + "\n";
                        r_numero += v.nVol + "\n";
                        // Only the weights are formatted with "{0:n}". Quantity, species, brand
                        // and numbering are copied as raw text.
                        r_pesoBruto += string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(v.pesoB)) + "\n";
                        r_pesoLiquido += string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(v.pesoL)) + "\n";
                    }
                    dr1["Transportador_Quantidade"] = r_quantidade;
                    dr1["Transportador_Especie"] = r_especie;
                    dr1["Transportador_Marca"] = r_marca;
                    dr1["Transportador_Numeracao"] = r_numero;
                    dr1["Transportador_PesoBruto"] = r_pesoBruto;
                    dr1["Transportador_PesoLiquido"] = r_pesoLiquido;
                }
                // The transport row is added last among the single-row tables, before the per-item
                // loop.
                dsDanfe.Tables["InformacoesTransporte"].Rows.Add(dr1);

                //dados do Produto
                foreach (TNFeInfNFeDet det in NFeProc.NFe.infNFe.det)
                {
                    dr1 = dsDanfe.Tables["DadosProduto"].NewRow();
                    dr1["IdentificacaoNFe_NumeroVias"] = 1;
                    dr1["Produto_Codigo"] = det.prod.cProd;
                    // xProd goes into no column directly. It starts valor, which collects the
                    // item's extra text and ends up in Produto_InfAdicional.
                    valor = det.prod.xProd;
                    dr1["Produto_NCM"] = det.prod.NCM;
                    dr1["Produto_CFOP"] = QuaneVia.Conversao.EnumToString(det.prod.CFOP);
                    dr1["Produto_Unidade"] = det.prod.uCom;
                    // Quantity and unit value go through QuantidadeDecimais rather than "{0:n}",
                    // unlike the item total below.
                    dr1["Produto_Quantidade"] = QuantidadeDecimais(det.prod.qCom);
                    dr1["Produto_vUn"] = QuantidadeDecimais(det.prod.vUnCom);
                    dr1["Produto_ValorTotal"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(det.prod.vProd));
                    // The discount is stored as the raw XML string, not reformatted.
                    dr1["Produto_Desconto"] = det.prod.vDesc;
                    // A blank vTotTrib gives "", as for the invoice-level total.
                    dr1["Produto_ValorAproxTributos"] = string.IsNullOrWhiteSpace(det.imposto.vTotTrib) ? "" : string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(det.imposto.vTotTrib));

                    // Reset for each item. Only the ICMS branches that carry ST values set them,
                    // and the ST note check below reads them.
                    string vbcst="";
                    string vicmsst="";
                    // Items[0] is expected to be the ICMS group. Each branch below compares the
                    // exact runtime type of its Item and casts to it. A type not listed leaves the
                    // CST and tax columns unset.
                    if (det.imposto.Items[0].GetType() == typeof(TNFeInfNFeDetImpostoICMS))
                    {
                        
                        if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            // Produto_CST is the origin text followed directly by the CST text.
                            // The ICMS00 branch also fills base, rate and ICMS value.
                            string origem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.texto);
                            dr1["Produto_CST"] = origem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.texto);
                            dr1["Produto_BC"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr1["Produto_AliquotaICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr1["Produto_ValorICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else
                            if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                            {
                                // ICMS10 fills the same three columns plus ST. The chained
                                // assignment stores each ST value in the column and in the local
                                // used for the ST note.
                                string origem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                dr1["Produto_CST"] = origem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                dr1["Produto_BC"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                                dr1["Produto_AliquotaICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                                dr1["Produto_ValorICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                                dr1["Produto_ValorICMSSubs"] = vicmsst = string.Format("{0:n}",QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                                dr1["Produto_BCSubsTrib"] = vbcst =  string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                            }
                            else

                                 if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                                {
                                    // ICMS20 fills CST, base, rate and ICMS value, with no ST
                                    // columns.
                                    string origem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                    dr1["Produto_CST"] = origem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                    dr1["Produto_BC"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                                    dr1["Produto_AliquotaICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                                    dr1["Produto_ValorICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));

                                }
                                else
                                    if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                                    {
                                        // ICMS30 fills only CST and the two ST values, with no own
                                        // base, rate or ICMS value.
                                        string origem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                        dr1["Produto_CST"] = origem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                        dr1["Produto_ValorICMSSubs"] = vicmsst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                                        dr1["Produto_BCSubsTrib"] = vbcst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                                    }
                                    else
                                        if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                                        {
                                            // ICMS40 fills only the CST column.
                                            string origem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                            dr1["Produto_CST"] = origem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.texto);


                                        }
                                        else
                                            if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                                            {
                                                // ICMS51 fills CST, base, rate and ICMS value, like
                                                // ICMS00.
                                                string origem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                                dr1["Produto_CST"] = origem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                                dr1["Produto_BC"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                                                dr1["Produto_AliquotaICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                                                dr1["Produto_ValorICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                                            }
                                            else
                                                if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                                                {
                                                    // ICMS60 fills only the CST column.
                                                    string origem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                                    dr1["Produto_CST"] = origem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.texto);

                                                }
                                                else
                                                    if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                                                    {
                                                        // ICMS70 fills all five value columns and sets both
                                                        // ST locals.
                                                        string origem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                                        dr1["Produto_CST"] = origem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                                        dr1["Produto_BC"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                                                        dr1["Produto_AliquotaICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                                                        dr1["Produto_ValorICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                                                        dr1["Produto_ValorICMSSubs"] = vicmsst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                                                        dr1["Produto_BCSubsTrib"] = vbcst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                                                    }
                                                    else
                                                        if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                                                        {
                                                            // ICMS90 fills all five value columns and sets both
                                                            // ST locals.
                                                            string origem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                                            dr1["Produto_CST"] = origem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                                            dr1["Produto_BC"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                                                            dr1["Produto_AliquotaICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                                                            dr1["Produto_ValorICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                                                            dr1["Produto_ValorICMSSubs"] =vicmsst =string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                                                            dr1["Produto_BCSubsTrib"] = vbcst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                                                        }
                                                        else
                                                            if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSPart))
                                                            {
                                                                // ICMSPart fills all five value columns and sets
                                                                // both ST locals.
                                                                string origem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                                                dr1["Produto_CST"] = origem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                                                dr1["Produto_BC"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                                                                dr1["Produto_AliquotaICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                                                                dr1["Produto_ValorICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                                                                dr1["Produto_ValorICMSSubs"] = vicmsst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                                                                dr1["Produto_BCSubsTrib"] = vbcst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSPart)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                                                            }
                                                            else
                                                                if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSST))
                                                                {
                                                                    // ICMSST fills only the CST column.
                                                                    string origem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                                                    dr1["Produto_CST"] = origem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSST)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, QuaneVia.Conversao.dropDownListTipoDado.texto);

                                                                }
                                                                else
                                                                    if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN101))
                                                                    {
                                                                        // The Simples Nacional branches put CSOSN instead of
                                                                        // CST into the same Produto_CST column. SN101 fills
                                                                        // only that code.
                                                                        string origem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                                                        dr1["Produto_CST"] = origem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN101)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.texto);

                                                                    }
                                                                    else
                                                                        if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN102))
                                                                        {
                                                                            // SN102 fills only the origin plus CSOSN code.
                                                                            string origem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                                                            dr1["Produto_CST"] = origem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN102)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.texto);

                                                                        }
                                                                        else
                                                                            if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN201))
                                                                            {
                                                                                // SN201 fills the code and both ST values.
                                                                                string origem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                                                                dr1["Produto_CST"] = origem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                                                                dr1["Produto_ValorICMSSubs"] = vicmsst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                                                                                dr1["Produto_BCSubsTrib"] = vbcst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN201)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));

                                                                            }
                                                                            else
                                                                                if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN202))
                                                                                {
                                                                                    // SN202 fills the code and both ST values, like
                                                                                    // SN201.
                                                                                    string origem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                                                                    dr1["Produto_CST"] = origem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                                                                    dr1["Produto_ValorICMSSubs"] = vicmsst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                                                                                    dr1["Produto_BCSubsTrib"] = vbcst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN202)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));

                                                                                }
                                                                                else
                                                                                    if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN500))
                                                                                    {
                                                                                        // SN500 fills only the code.
                                                                                        string origem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                                                                        dr1["Produto_CST"] = origem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN500)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.texto);

                                                                                    }
                                                                                    else
                                                                                        if (((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMSSN900))
                                                                                        {
                                                                                            // SN900 fills the code, base, rate, ICMS value and
                                                                                            // both ST values.
                                                                                            string origem = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                                                                            dr1["Produto_CST"] = origem + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, QuaneVia.Conversao.dropDownListTipoDado.texto);
                                                                                            dr1["Produto_BC"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                                                                                            dr1["Produto_AliquotaICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                                                                                            dr1["Produto_ValorICMS"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                                                                                            dr1["Produto_ValorICMSSubs"] = vicmsst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                                                                                            dr1["Produto_BCSubsTrib"] = vbcst = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMSSN900)((TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));

                                                                                        }
                    }


                    // IPI is read from Items[1] only. Kinds other than IPITrib leave Produto_VIPI
                    // and Produto_SelloIPI unset.
                    if (det.imposto.Items.Length > 1)
                    {
                        if (det.imposto.Items[1].GetType() == typeof(TIpi))
                        {
                            if (((TIpi)det.imposto.Items[1]).Item.GetType() == typeof(TIpiIPITrib))
                            {
                                dr1["Produto_VIPI"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TIpiIPITrib)((TIpi)det.imposto.Items[1]).Item).vIPI));

                                // A null ItemsElementName skips this step. When its first name is
                                // vBC, Items[1] of the IPITrib choice arrays is formatted into
                                // Produto_SelloIPI.
                                if (((TIpiIPITrib)((TIpi)det.imposto.Items[1]).Item).ItemsElementName != null)
                                {
                                    if (((TIpiIPITrib)((TIpi)det.imposto.Items[1]).Item).ItemsElementName[0] == ItemsChoiceType.vBC)

                                        dr1["Produto_SelloIPI"] = string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(((TIpiIPITrib)((TIpi)det.imposto.Items[1]).Item).Items[1]));
                                }
                            }

                        }



                    }
                    

                    // The ST note needs both ST values set by an ICMS branch and neither of them
                    // equal to "0,00".
                    if (vbcst != "" && vicmsst != "")
                    {
                        // "0,00" is how zero prints with "{0:n}" under pt-BR, which ties this
                        // check to the culture switch at the top. The note is appended with no
                        // separator after the text already in valor.
                        if ((vbcst.ToString() != "0,00") && (vicmsst.ToString() != "0,00"))
                        {
                            valor += "BC ICMS ST: " + vbcst + " ICMS ST: " + vicmsst;
                        }
                    }
                    // vUnCom and vUnTrib are compared as strings, so "10.00" and "10.0000" count
                    // as different and add "V.Unt.Trib(10,00)" followed by uTrib.
                    if (det.prod.vUnCom != det.prod.vUnTrib)
                    {
                        valor += "V.Unt.Trib(" + string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(det.prod.vUnTrib)) + ")" + det.prod.uTrib;
                    }
                    // The purchase-order text is appended directly after whatever precedes it.
                    if (!string.IsNullOrWhiteSpace(det.prod.xPed))
                    {
                        valor = valor + "Pedido de compra: " + det.prod.xPed;
                    }
                    // A newline comes before the item number only when there is no xPed. With both
                    // present, "Item do pedido:" follows the order number directly.
                    if (!string.IsNullOrWhiteSpace(det.prod.nItemPed))
                    {
                        if (string.IsNullOrWhiteSpace(det.prod.xPed))
                        {
                            valor = valor + "\n";
                        }
                        valor = valor + "Item do pedido:" + det.prod.nItemPed;
                    }
                    // infAdProd is added on a new line, only when it is non-null and non-blank.
                    if(det.infAdProd != null)
                    {
                        if(det.infAdProd.Trim() != "")
                        {
                            // Doubled newlines are collapsed once here, as in the invoice-level
                            // text; three in a row become two.
                            valor = valor + "\n"+ det.infAdProd.Replace("\n\n", "\n") ;
                        }
                    }



                    #region rastros de controle medicamento
                    // The medicine block is chosen by the type of the first prod.Items entry.
                    if (det.prod.Items != null)
                    {
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            // A foreach with an explicit element type casts every entry, so every
                            // element must be a medicine lot or an InvalidCastException ends the
                            // method.
                            foreach (TNFeInfNFeDetProdMed med in (object[])det.prod.Items)
                            {
                                // Each lot is appended with no separator before it. dFab and dVal
                                // are parsed under the current culture.
                                valor = valor + "Lote:" + med.nLote +
                                                    "Quantidade Lote:" + string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(med.qLote)) +
                                                    " Fabricação:" + Convert.ToDateTime(med.dFab).ToString("dd/MM/yyyy") +
                                                    " Validade:" + Convert.ToDateTime(med.dVal).ToString("dd/MM/yyyy") +
                                                    " Preço máximo consumidor:" + string.Format("{0:n}", QuaneVia.Conversao.StringToDouble(med.vPMC));
                            }
                        }
                    }
                    #endregion

                    #region veiculos novos
                    // Vehicle details are taken only from Items[0], and only when that entry is a
                    // veicProd.
                    if (det.prod.Items != null)
                    {
                        if (det.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            TNFeInfNFeDetProdVeicProd veic = (TNFeInfNFeDetProdVeicProd)det.prod.Items[0];
                            string r_condVeic = "";
                            string r_tpOp = "";
                            string r_restricao = "";

                            // condVeic members Item1, Item2 and Item3 get labels numbered from 0.
                            // An unmatched value leaves the label empty.
                            switch (veic.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item1:
                                    //0-Veículo novo;
                                    r_condVeic = "0-Veículo novo";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item2:
                                    //1-Veículo em utilização (uso comercial, etc);
                                    r_condVeic = "1-Veículo em utilização";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Item3:
                                    //2-Veículo parado a mais de 120 dias
                                    r_condVeic = "2-Veículo parado a mais de 120 dias";
                                    break;
                            }
                            // Four tpOp values are mapped to labels; any other value leaves r_tpOp
                            // empty.
                            switch (veic.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                    //0- Venda concessionária
                                    r_tpOp = "0-Venda concessionária";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                    //1- Faturamento direto para consumidor final
                                    r_tpOp = "1-Faturamento direto";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                    //2- Venda direta para grandes consumidores(frotista governo)
                                    r_tpOp = "2-Venda direta";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                    //3- Outros
                                    r_tpOp = "3-Outros";
                                    break;

                            }
                            // Six tpRest values are mapped to labels; any other value leaves
                            // r_restricao empty.
                            switch (veic.tpRest)
                            {
                                case TNFeInfNFeDetProdVeicProdTpRest.Item0:
                                    //0-Não há;
                                    r_restricao = "0-Não h.";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item1:
                                    //1-Alienação Fiduciária;
                                    r_restricao = "1-Alienação Fiduciária";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item2:
                                    //2-Arrendamento Mercantil;
                                    r_restricao = "2-Arrendamento Mercantil";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item3:
                                    //3-Reserva de Dominio;
                                    r_restricao = "3-Reserva de Dominio";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item4:
                                    //4-Penhor de Veículos;
                                    r_restricao = "4-Penhor de Veículos";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpRest.Item9:
                                    //9-Outras.
                                    r_restricao = "5-Outras.";
                                    break;
                            }

                            // The first vehicle line joins directly onto the preceding text. Every
                            // later line starts with "\n". Fields other than the three mapped
                            // codes are printed as they are.
                            valor = valor + "Tipo autoveículo:" + veic.tpVeic +
                                            " Modelo:" + veic.cMod;
                            valor = valor + "\nAno Fabricação:" + veic.anoFab +
                                            " Ano Modelo:" + veic.anoMod;
                            valor = valor + "\nNº Chassi ou motor:" + veic.chassi +
                                              " nMotor:" + veic.nMotor;
                            valor = valor + "\nNº Série:" + veic.nSerie +
                                            " Código pintura:" + veic.CMT +
                                            " Potência:" + veic.pot+ " Cilindradas:" + veic.cilin ;
                            valor = valor + "\nPeso Líquido:" + veic.pesoL +
                                            " Peso Bruto:" + veic.pesoB;
                            valor = valor + "\nTipo combustível:" + veic.tpComb +
                                            " Distância entre eixos:" + veic.dist;
                            valor = valor + "\nCódigo cor:" + veic.cCor +
                                            " Designação cor:" + veic.xCor + " Col.DENATRAN:" + veic.cCorDENATRAN;
                            valor = valor + "\nCondição:" + r_condVeic +
                                              " VIN:" + veic.VIN + " Carroceria:" + veic.tpPint;
                            valor = valor + "\nEspécie veículo:" + veic.espVeic +
                                              " Tipo op.:" + r_tpOp;
                            valor = valor + "\nLotação:" + veic.lota +
                                              " Restrição:" + r_restricao;
                        }
                    }
                    #endregion
                    
                    // Holds the whole accumulated item text: description, ST note, tributary unit
                    // price, order data, infAdProd, lots and vehicle data.
                    dr1["Produto_InfAdicional"] = valor;
                    // The item row must be added inside the loop, since the next det replaces dr1
                    // with a new row.
                    dsDanfe.Tables["DadosProduto"].Rows.Add(dr1);
                }

                // The dataset is returned only after every table has received its rows.
                return dsDanfe;
            }
            catch (Exception erro)
            {
                // Any failure, including a missing mandatory part of the invoice, is rethrown as
                // EvbeRen with the method name and the caught exception. The partly filled
                // dataset is not returned.
                throw new QuaneVia.EvbeRen("VallaTro.geraDanfeDataSet", erro, "geraDanfeDataSet: ", 
                                                "Função de geração da DANFE",
                                                "Objeto : NFeProc");
            }
        }
    }
}
