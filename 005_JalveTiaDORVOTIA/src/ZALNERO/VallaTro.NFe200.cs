/*
 * Turns a TNfeProc, an NF-e with an optional protocol, into a filled dsDanfe DataSet whose tables
 * feed the DANFE print. The static method geraDanfeDataSet walks the note in a fixed order: one
 * NFECab header row, then one row each for NFEDest, NFECobr, NFECobrDup, NFEEmit_ISSQN and
 * NFETransp, and finally one NFEItens row per det item. Every row it writes has NFECab_IdentTipo =
 * 1. Values become display text through the Conversao helpers, GerarChaveNG and
 * FormatarObservacao, and numbers are formatted after the calling thread's culture is switched to
 * pt-BR, which stays set after the method returns. The locals dr, cnpjcpf and compl are reused
 * from section to section, so each section must store its value before the next one overwrites it.
 */
using System;
using System.Data;
using System.Threading;
using System.Net.Mail;
using System.Xml.Serialization;

using EnotaNFe;
using QuaneVia;
using Modelos;

namespace JalveTia.DORVOTIA.ZALNERO
{
    /// <summary>
    /// Classe que fornece o método para emissão do DANFE
    /// </summary>
    public partial class VallaTro
    {
        /// <summary>
        /// Função responsável por gerar o DataSet que será utilizado para emissão do DANFE da NF-e.       
        /// </summary>
        /// <param name="NFeProc">TNfeProc que será gerado o DataSet</param>
        /// <param name="logotipo">Array de bytes com o logotipo</param>
        /// <param name="cliente">Cliente cujas aplicações definem a versão exibida no DANFE.</param>
        /// <returns>DataSet para emissão do DANFE</returns>
        public static dsDanfe geraDanfeDataSet(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNfeProc NFeProc, byte[] logotipo, TClienteWebR cliente)
        {
            // Reused for four values in turn: the emitter's CNPJ/CPF, the spaced access key, the
            // recipient's CNPJ/CPF and the carrier's CNPJ/CPF. Each use overwrites the previous
            // value before it reads anything back.
            string cnpjcpf;
            // Holds the row being built. Each section calls NewRow on its own table, fills columns
            // by name and adds the row before dr moves to the next table's new row, so a row that
            // was not added would be dropped when dr is reassigned.
            DataRow dr;
            // Declared outside the try so the return after the catch can use it. It is definitely
            // assigned at that point because the catch block always throws.
            dsDanfe danfeDS;
            // Any failure while filling any table is rethrown as EvbeRen with the original
            // exception as inner. A partly filled DataSet is never returned.
            try
            {
                // dsDanfe is a typed DataSet, but every table and column below is looked up by
                // string name. A misspelt name therefore fails only at run time, inside the try,
                // and reaches the caller as the wrapped exception.
                danfeDS = new dsDanfe();

                #region Garantir formato de exibição de valores em Português/Brasil
                // Every "{0:0.00}" format, every ToString("dd/MM/yyyy") and every
                // Convert.ToDateTime below uses the current culture. Under pt-BR a value of 1234.5
                // prints as "1234,50", and the later ST test against "0,00" matches only because
                // of this. The culture is set on the calling thread and is not restored, so the
                // caller keeps pt-BR afterwards.
                if (Thread.CurrentThread.CurrentCulture.Name != "pt-BR")
                {
                    // CurrentCulture drives the formatting and parsing of numbers and dates, and
                    // CurrentUICulture drives resource lookup. Both are switched together so the
                    // thread uses one culture for both.
                    Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR");
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pt-BR");
                } 
                #endregion

                #region Cabeçalho
                // The header row collects the emitter, identification, totals, logo and
                // observation columns. It is added to NFECab only after the observation text has
                // been measured.
                dr = danfeDS.Tables["NFECab"].NewRow();

                #region Emitente
                // emit.Item holds whichever of CNPJ or CPF the XML carried. A value of 14 or more
                // characters after trimming gets the CNPJ mask, and anything shorter, such as an
                // 11-digit CPF, gets the CPF mask. A null Item throws, and the catch wraps the
                // exception.
                cnpjcpf = NFeProc.NFe.infNFe.emit.Item;
                dr["NFECab_EmitCNPJCPF"] = cnpjcpf.Trim().Length >= 14 ? Conversao.StringToCNPJ(cnpjcpf) : Conversao.StringToCPF(cnpjcpf);
                dr["NFECab_EmitIE"] = NFeProc.NFe.infNFe.emit.IE;
                // There are three outcomes: a null phone gives "", a blank phone gives "", and any
                // other phone gives "Fone: " followed by the Conversao telephone mask.
                dr["NFECab_EmitFone"] = NFeProc.NFe.infNFe.emit.enderEmit.fone != null ? NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Fone: " + Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "" : ""; 
                dr["NFECab_EmitIEST"] = NFeProc.NFe.infNFe.emit.IEST;
                dr["NFECab_EmitNome"] = NFeProc.NFe.infNFe.emit.xNome;
                dr["NFECab_EmitEndereco1"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                // The number is stored with its ",  " separator already attached, and a blank
                // number gives "" so no stray comma appears. nro is trimmed without a null test,
                // so a null number raises an exception that the catch wraps.
                dr["NFECab_EmitEndereco2"] = NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? ",  " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "";
                dr["NFECab_EmitEndereco3"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                dr["NFECab_EmitMunicipio"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                dr["NFECab_EmitBairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro; 
                // UF is an enum in the model. EnumToString without a mode argument turns it into
                // the text stored for display.
                dr["NFECab_EmitUF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF);
                // Unlike the recipient's CEP further down, the emitter's CEP is tested for null
                // and blank first. Either case gives "" instead of calling the mask.
                dr["NFECab_EmitCEP"] = NFeProc.NFe.infNFe.emit.enderEmit.CEP == null ? "" : NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() == "" ? "" : Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP);
                #endregion

                // The version label depends on the client. If cliente lists any of DanfeDORVOTIA,
                // DanfeRJ or NFCeRJ, the label is "Danfe vs 4.10". No client, or a client without
                // those entries, gets the other fixed label.
                if(cliente != null)
                {
                    // ListaAplicacoes is indexed by name, and a null result means that entry is
                    // absent. The three lookups are joined with OR, so any one of them is enough.
                    if (((cliente.ListaAplicacoes["DanfeDORVOTIA"] != null) || (cliente.ListaAplicacoes["DanfeRJ"] != null) || (cliente.ListaAplicacoes["NFCeRJ"] != null)))
                        dr["NFECab_DANFEVersao"] = "Danfe vs 4.10";
                    else
                        dr["NFECab_DANFEVersao"] = "DANFE-Net em Delphi - www.danfe-net.com.br";
                }
                else
                    dr["NFECab_DANFEVersao"] = "DANFE-Net em Delphi - www.danfe-net.com.br";

                #region Identificação NFe
                // Each row this method writes, in each of its seven tables, gets NFECab_IdentTipo
                // = 1, so all rows share the same value in that column.
                dr["NFECab_IdentTipo"] = 1;

                // nNF is left-padded with zeros to nine characters and split into three groups of
                // three, so "1234" becomes "000001234" and then "000-001-234". A number longer
                // than nine characters is not padded, and only its first nine characters are
                // shown. A null nNF throws.
                string NumNota = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                dr["NFECab_NumeroNota"] = NumNota.Substring(0, 3) + "-" + NumNota.Substring(3, 3) + "-" + NumNota.Substring(6, 3);

                // The series is padded to three digits, so "1" prints as "001". Longer values are
                // kept whole.
                dr["NFECab_Serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                // tpAmb is converted with the AmbienteInt mode of EnumToString. The same mode is
                // used below for tpEmis, tpNF and the ICMS origin and CST codes.
                dr["NFECab_Ambiente"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.AmbienteInt);
                dr["NFECab_TipoEmissao"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.AmbienteInt);
                // When a protocol is present, the column reads "nProt - dhRecbto", with both
                // values as received in the XML. Without protNFe the column is empty.
                dr["NFECab_DataHoraProtocolo"] = NFeProc.protNFe == null ? "" : (NFeProc.protNFe.infProt.nProt + " - " + NFeProc.protNFe.infProt.dhRecbto);

                // tpNF is converted with the same mode and stored in the Finalidade column.
                Conversao.dropDownListTipoDado dom = Conversao.dropDownListTipoDado.AmbienteInt;
                String doml = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, dom);
                dr["NFECab_Finalidade"] = doml;

                // GerarChaveNG builds a text from the whole NFe object. The loop below then breaks
                // that text up with "&#32;" inserts.
                string dadosNFe = GerarChaveNG(NFeProc.NFe);
                // Insert indexes count the already-lengthened string, and each inserted "&#32;" is
                // five characters. i takes the values 4, 9, …, 39, so there are eight inserts.
                // Insert never throws here as long as the string from it has at least four
                // characters. A shorter value raises ArgumentOutOfRangeException, which the catch
                // below wraps.
                for (int i = 4; i < 42; i += 5)
                    dadosNFe = dadosNFe.Insert(i, "&#32;");
                dr["NFECab_DadosNFe"] = dadosNFe;

                dr["NFECab_NaturezaOperacao"] = NFeProc.NFe.infNFe.ide.natOp;
                // dEmi is parsed under pt-BR and printed again in day/month/year order, so a
                // year-month-day value comes out reordered. An empty or unparsable dEmi raises
                // FormatException, which the catch wraps.
                dr["NFECab_DataEmissao"] = Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dEmi).ToString("dd/MM/yyyy");
                // The exit/entry date is optional. A blank or whitespace value gives "", and any
                // other value is parsed and printed again in the same way as the emission date.
                dr["NFECab_DataEntrada"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.ide.dSaiEnt) ? "" : Convert.ToDateTime(NFeProc.NFe.infNFe.ide.dSaiEnt).ToString("dd/MM/yyyy");
                // The exit/entry time is copied as received, without parsing.
                dr["NFECab_HoraSaisEnt"] = NFeProc.NFe.infNFe.ide.hSaiEnt;
                // Id carries the key with an "NFe" prefix. Replace removes every occurrence of
                // that text, leaving the bare key for the insert loop below.
                cnpjcpf = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                // This uses the same insertion scheme as the loop above, but i runs 4, 9, …, 49,
                // so there are ten inserts. The key needs at least four characters, or Insert
                // throws.
                for (int i = 4; i < 50; i += 5)
                    cnpjcpf = cnpjcpf.Insert(i, "&#32;");
                dr["NFECab_ChaveDeAcesso"] = cnpjcpf;
                #endregion

                #region Totais
                // Each total is parsed by Conversao.StringToDouble and printed with exactly two
                // decimals and no thousands separator. A parsed 1500.5 prints as "1500,50" under
                // the pt-BR culture set above.
                dr["NFECab_ICMSBase"] = String.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
                dr["NFECab_ICMSValor"] = String.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
                dr["NFECab_ICMSBaseST"] = String.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST)); ;
                dr["NFECab_ICMSValorST"] = String.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                dr["NFECab_ProdutosValorTotal"] = String.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                dr["NFECab_FreteValor"] = String.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                dr["NFECab_SeguroValor"] = String.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                dr["NFECab_DescontoValor"] = String.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                dr["NFECab_DespesasAcessorias"] = String.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                dr["NFECab_IPIValor"] = String.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                dr["NFECab_ProdutosTotalNota"] = String.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
                // vTotTrib is optional. A blank value gives "" instead of "0,00", so an absent
                // total is shown empty, not as zero.
                dr["NFECab_vTotTrib"] = string.IsNullOrWhiteSpace(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib) ? "" : String.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vTotTrib));
                #endregion

                #region Logotipo
                // The logo bytes are placed in the row as given, with no resizing or validation.
                dr["LogotipoByteArray"] = logotipo;
                #endregion 

                #region Dados Adicionais
                // nLinhas becomes an estimate of how many printed lines compl needs. compl gathers
                // the header observation text in a fixed order: trailers, infCpl, delivery
                // address, pick-up address, then fiscal information.
                Int32 nLinhas = 0;
                String compl = "";
                // transp.Items and transp.ItemsElementName are the parallel arrays of an XML
                // choice, where name n says what entry n of Items is. Each entry named reboque
                // adds "Placa: …&#32; RENTC: …&#32; UF: …; ", so two trailers give two such
                // segments back to back.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    // The loop length comes from ItemsElementName, so Items must be at least that
                    // long, or indexing it throws inside the try.
                    for (int iTransp = 0; iTransp < NFeProc.NFe.infNFe.transp.ItemsElementName.Length; iTransp++)
                    {
                        if (NFeProc.NFe.infNFe.transp.ItemsElementName[iTransp] == EnotaNFe.Modelos.MSEFAZ.PL_006s.ItemsChoiceType5.reboque)
                        {
                            // The three reads cast the same Items entry to TVeiculo. An entry of
                            // another type under the reboque name throws InvalidCastException,
                            // which the catch wraps.
                            compl += "Placa: " + ((EnotaNFe.Modelos.MSEFAZ.PL_006s.TVeiculo)NFeProc.NFe.infNFe.transp.Items[iTransp]).placa;
                            compl += "&#32; RENTC: " + ((EnotaNFe.Modelos.MSEFAZ.PL_006s.TVeiculo)NFeProc.NFe.infNFe.transp.Items[iTransp]).RNTC;
                            compl += "&#32; UF: " + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TVeiculo)NFeProc.NFe.infNFe.transp.Items[iTransp]).UF) + "; ";
                        }
                    }
                }
                // Whenever infAdic exists, its infCpl is appended followed by "; ". If infCpl is
                // null, only the "; " is added.
                compl += NFeProc.NFe.infNFe.infAdic == null ? "" : NFeProc.NFe.infNFe.infAdic.infCpl + "; ";
                // The delivery address forms one segment. Street, number and complement are
                // followed by "&#32;, ", "&#32;, " and " - ", then come district, city and UF, and
                // the segment ends in "; ". Null parts leave their separators in place.
                compl += NFeProc.NFe.infNFe.entrega == null ? "" : ("Endereço de Entrega: " +
                                                            NFeProc.NFe.infNFe.entrega.xLgr + "&#32;, " +
	                                                        NFeProc.NFe.infNFe.entrega.nro + "&#32;, " +
		                                                    NFeProc.NFe.infNFe.entrega.xCpl + " - " +
		                                                    NFeProc.NFe.infNFe.entrega.xBairro + " - " +
		                                                    NFeProc.NFe.infNFe.entrega.xMun + " - " +
		                                                    Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF) + "; "
                                                            );
                // Built in the same way as the delivery segment, under the "Endereço de Retirada:
                // " label.
                compl += NFeProc.NFe.infNFe.retirada == null ? "" : ("Endereço de Retirada: " +
                                                            NFeProc.NFe.infNFe.retirada.xLgr + "&#32;, " +
                                                            NFeProc.NFe.infNFe.retirada.nro + "&#32;, " +
                                                            NFeProc.NFe.infNFe.retirada.xCpl + " - " +
                                                            NFeProc.NFe.infNFe.retirada.xBairro + " - " +
                                                            NFeProc.NFe.infNFe.retirada.xMun + " - " +
                                                            Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF) + "; "
                                                            );
                // The fiscal information segment needs both infAdic and its infAdFisco to be
                // present. If either is missing, nothing is added.
                compl += NFeProc.NFe.infNFe.infAdic == null ? "" :
                         NFeProc.NFe.infNFe.infAdic.infAdFisco == null ? "" : "Informações Adicionais Fisco: " + NFeProc.NFe.infNFe.infAdic.infAdFisco + "; ";
                // Each "<br>" becomes "; " before the text is stored. Newline characters are left
                // alone, and the line estimate below splits on them.
                compl = compl.Replace("<br>", "; ");
                // The full text always goes to NFECab_ObservaCorpo2. NFECab_Observacao is filled
                // only when the estimate below is large.
                dr["NFECab_ObservaCorpo2"] = compl;

                String[] bodyCompl = compl.Split('\n');
                // The estimate starts at the number of newlines, which is the piece count minus
                // one. A count of exactly one is reset to zero. Each piece then adds its length
                // divided by 120, using integer division. Three pieces of 50, 130 and 260
                // characters give 2 + 0 + 1 + 2 = 5, and 250 characters with no newline give 0 + 2
                // = 2.
                nLinhas = (bodyCompl.Length - 1);
                if (nLinhas == 1) nLinhas = 0;
                foreach (String linhaCompl in bodyCompl) //percorrer todas as linhas para contar
                {
                    int nLin = linhaCompl.Length / 120;
                    nLinhas += nLin;
                }
                // Only an estimate above six copies the text into NFECab_Observacao. For example,
                // 840 characters without a newline give 7 and set the column, while 800 give 6 and
                // leave it unset.
                if (nLinhas > 6)
                    dr["NFECab_Observacao"] = compl;
                #endregion

                //Finaliza o cabeçalho
                danfeDS.Tables["NFECab"].Rows.Add(dr);
                #endregion

                #region Destinatário
                // The recipient gets a single row in NFEDest.
                dr = danfeDS.Tables["NFEDest"].NewRow();
                dr["NFECab_IdentTipo"] = 1;

                cnpjcpf = NFeProc.NFe.infNFe.dest.Item;
                // Same CNPJ/CPF rule as for the emitter: 14 or more characters after trimming take
                // the CNPJ mask, and shorter values take the CPF mask.
                dr["NFEDest_CNPJCPF"] = cnpjcpf.Trim().Length >= 14 ? Conversao.StringToCNPJ(cnpjcpf) : Conversao.StringToCPF(cnpjcpf);

                // The recipient's phone goes straight to the telephone mask, with no null or blank
                // test and no "Fone: " prefix.
                dr["NFEDest_Fone"] = Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                dr["NFEDest_IE"] = NFeProc.NFe.infNFe.dest.IE;
                dr["NFEDest_Nome"] = NFeProc.NFe.infNFe.dest.xNome;
                // compl is overwritten here, since the header text was already stored. The street
                // line is built in parts: the street, then ", number" only for a non-blank number,
                // then " - complement" only for a non-blank complement. Null parts are skipped, so
                // "Rua A", "10" and "Sala 2" give "Rua A, 10 - Sala 2".
                compl = NFeProc.NFe.infNFe.dest.enderDest.xLgr == null ? "" : NFeProc.NFe.infNFe.dest.enderDest.xLgr;
                compl += NFeProc.NFe.infNFe.dest.enderDest.nro == null ? "" : NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "";
                compl += NFeProc.NFe.infNFe.dest.enderDest.xCpl == null ? "" : NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "";
                dr["NFEDest_Endereco"] = compl;
                dr["NFEDest_Bairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                dr["NFEDest_Municipio"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                dr["NFEDest_UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF);
                // The recipient's CEP is passed to the mask without a null or blank test.
                dr["NFEDest_CEP"] = Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                danfeDS.Tables["NFEDest"].Rows.Add(dr);
                #endregion

                #region Fatura (quando existir)
                // A single NFECobr row is always added, even when the note has no billing data.
                // FormaPagto comes from indPag, and any value without a case leaves that column
                // unset.
                dr = danfeDS.Tables["NFECobr"].NewRow();
                dr["NFECab_IdentTipo"] = 1;
                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeIdeIndPag.Item0:
                        dr["NFECobr_FormaPagto"] = "À vista";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeIdeIndPag.Item1:
                        dr["NFECobr_FormaPagto"] = "À prazo";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeIdeIndPag.Item2:
                        dr["NFECobr_FormaPagto"] = "Outros";
                        break;
                    default:
                        break;
                }
                // The invoice number and the three amounts are filled only when both cobr and
                // cobr.fat are present. Each amount is shown with two decimals.
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        dr["NFECobr_FaturaNumero"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        dr["NFECobr_FaturaValorOrigem"] = String.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        dr["NFECobr_FaturaValorDesconto"] = String.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        dr["NFECobr_FaturaValorLiquido"] = String.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }
                }
                danfeDS.Tables["NFECobr"].Rows.Add(dr);
                #endregion

                #region Duplicatas
                // A single NFECobrDup row is always added. When there are instalments, tpImp Item1
                // sets all eight duplicate columns, Item2 sets only NFECobrDup_NDup01, and any
                // other case leaves only NFECab_IdentTipo filled.
                dr = danfeDS.Tables["NFECobrDup"].NewRow();
                // Each column has four fields: position text, instalment number, due date and
                // amount. The variables ending in 1 build the first column, and those ending in 2
                // build the second.
                var vDup1 = "";
                var nDup1 = "";
                var dVenc1 = "";
                var dDup1 = "";
                //segunda coluna
                var vDup2 = "";
                var nDup2 = "";
                var dVenc2 = "";
                var dDup2 = "";

                dr["NFECab_IdentTipo"] = 1;
                if (NFeProc.NFe.infNFe.cobr != null)
                {
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                    {
                        // daLinha is the position of the current instalment and starts at 1. In
                        // both layouts, instalments after the 24th are not written.
                        short daLinha = 1;
                        // tpImp decides the layout. Item1 spreads the instalments over two columns
                        // of parallel fields, Item2 writes them all into one running text, and any
                        // other value writes no instalment columns.
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeIdeTpImp.Item1:
                                foreach (EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeCobrDup parc in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (daLinha <= 24)
                                    {
                                        // Odd positions fill column 1 and even positions fill
                                        // column 2, so the instalments read across the two
                                        // columns. Each entry is "position/total#  ", where total
                                        // is the full count, including skipped ones. With 3
                                        // instalments, column 1 gets "1/3#  3/3#  " and column 2
                                        // gets "2/3#  ". The other three fields in a column get
                                        // one value per entry in the same order, each followed by
                                        // "&#32;".
                                        if ((daLinha % 2) != 0)//se numero ímpar
                                        {
                                            // daLinha++ prints the current position and then
                                            // advances it, so the parity test sees the next
                                            // position on the next instalment.
                                            dDup1 += (daLinha++) + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "#  ";
                                            nDup1 += parc.nDup + "&#32;";
                                            // An empty due date gives "" but still gets its
                                            // "&#32;", so the n-th entry of each field stays
                                            // aligned with the others.
                                            dVenc1 += (parc.dVenc != "" ? Convert.ToDateTime(parc.dVenc).ToString("dd/MM/yyyy") : "") + "&#32;";
                                            vDup1 += String.Format("{0:0.00}", Conversao.StringToDouble(parc.vDup)) + "&#32;";
                                        }
                                        else
                                        {
                                            dDup2 += (daLinha++) + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + "#  ";
                                            nDup2 += parc.nDup + "&#32;";
                                            dVenc2 += (parc.dVenc != "" ? Convert.ToDateTime(parc.dVenc).ToString("dd/MM/yyyy") : "") + "&#32;";
                                            vDup2 += String.Format("{0:0.00}", Conversao.StringToDouble(parc.vDup)) + "&#32;";
                                        }
                                    }
                                }
                                // The eight columns are written once, after the loop. With a
                                // single instalment, the second-column fields stay "".
                                dr["NFECobrDup_NDup01"] = dDup1;
                                dr["NFECobrDup_Dup01"] = nDup1;
                                dr["NFECobrDup_DVenc01"] = dVenc1;
                                dr["NFECobrDup_VDup01"] = vDup1;
                                dr["NFECobrDup_NDup02"] = dDup2;
                                dr["NFECobrDup_Dup02"] = nDup2;
                                dr["NFECobrDup_DVenc02"] = dVenc2;
                                dr["NFECobrDup_VDup02"] = vDup2;
                                break;
                            case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeIdeTpImp.Item2:
                                foreach (EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeCobrDup parc in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (daLinha <= 24)
                                    {
                                        // A ";   " separator goes before every entry except the
                                        // first. Two instalments 001 and 002 of 50 each read "1/2
                                        // 001 <due date> 50,00;   2/2 002 <due date> 50,00".
                                        if (dDup1.Trim() != "")
                                        {
                                            dDup1 += ";   ";
                                        }
                                        dDup1 += daLinha++ + "/" + NFeProc.NFe.infNFe.cobr.dup.Length + " " + parc.nDup + " " + (parc.dVenc != "" ? Convert.ToDateTime(parc.dVenc).ToString("dd/MM/yyyy") : "") + " " + string.Format("{0:0.00}", Conversao.StringToDouble(parc.vDup));
                                    }
                                }
                                // This layout uses only the first position column, and the other
                                // seven columns stay unset.
                                dr["NFECobrDup_NDup01"] = dDup1;
                                break;
                            default:
                                break;
                        }
                    }
                }
                danfeDS.Tables["NFECobrDup"].Rows.Add(dr);
                #endregion 

                #region Emitente ISSQN
                // NFEEmit_ISSQN always gets a single row with the municipal registration IM. The
                // three service amounts are added only when ISSQNtot exists.
                dr = danfeDS.Tables["NFEEmit_ISSQN"].NewRow();
                dr["NFECab_IdentTipo"] = 1;
                dr["NFECab_EmitInscMunicipal"] = NFeProc.NFe.infNFe.emit.IM;
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    dr["NFECab_ServicoValorTotal"] = String.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    dr["NFECab_ServicoBaseCalculo"] = String.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    dr["NFECab_ServicoValorTotalISSQN"] = String.Format("{0:0.00}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }
                danfeDS.Tables["NFEEmit_ISSQN"].Rows.Add(dr);
                #endregion

                #region Transportador
                // A single NFETransp row is always added. The freight, carrier, vehicle and volume
                // columns are filled only when their parts are present.
                dr = danfeDS.Tables["NFETransp"].NewRow();
                dr["NFECab_IdentTipo"] = 1;
                String modFrete = "";
                // Four freight modes map to fixed texts. Any other value leaves modFrete as "", so
                // the column is still written but empty.
                switch (NFeProc.NFe.infNFe.transp.modFrete)
                {
                    case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeTranspModFrete.Item0:
                        modFrete = "Por conta do emitente";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeTranspModFrete.Item1:
                        modFrete = "Por conta do destinatário";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeTranspModFrete.Item2:
                        modFrete = "Por conta de terceiros";
                        break;
                    case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeTranspModFrete.Item9:
                        modFrete = "Sem frete";
                        break;
                }
                dr["NFETransp_frete"] = modFrete;
                // The carrier fields need transporta. Inside it, the CNPJ/CPF follows the same
                // 14-character rule and is skipped when Item is null.
                if (NFeProc.NFe.infNFe.transp.transporta != null)
                {
                    dr["NFETransp_Nome"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                    if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                    {
                        cnpjcpf = NFeProc.NFe.infNFe.transp.transporta.Item;
                        dr["NFETransp_CNPJCPF"] = cnpjcpf.Trim().Length >= 14 ? Conversao.StringToCNPJ(cnpjcpf) : Conversao.StringToCPF(cnpjcpf);
                    }
                    dr["NFETransp_Endereco"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                    dr["NFETransp_Municipio"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                    // UFSpecified is the XmlSerializer flag that marks an optional value as
                    // present. When it is false, the carrier's UF column is not written.
                    if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                        dr["NFETransp_UF"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF);
                    dr["NFETransp_IE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                }
                // Only the first entry of the transport choice is examined. If it is named
                // veicTransp, its plate, RNTC and UF fill the vehicle columns. With any other
                // first name those columns stay empty, and trailers appear only in the header
                // observations.
                if (NFeProc.NFe.infNFe.transp.Items != null)
                {
                    if (NFeProc.NFe.infNFe.transp.ItemsElementName[0] == EnotaNFe.Modelos.MSEFAZ.PL_006s.ItemsChoiceType5.veicTransp)
                    {
                        dr["NFETransp_VeicPlaca"] = ((EnotaNFe.Modelos.MSEFAZ.PL_006s.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).placa;
                        dr["NFETransp_VeicRNTC"] = ((EnotaNFe.Modelos.MSEFAZ.PL_006s.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).RNTC;
                        dr["NFETransp_VeicUF"] = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TVeiculo)NFeProc.NFe.infNFe.transp.Items[0]).UF);
                    }
                }
                // Each volume adds its value to every field, each followed by "&#32;", so position
                // n of each field belongs to the n-th volume. Weights use three decimals: 12.5
                // prints as "12,500".
                if (NFeProc.NFe.infNFe.transp.vol != null)
                {
                    String Quant = "";
                    String Espec = "";
                    String Marca = "";
                    String Numer = "";
                    String PesoB = "";
                    String PesoL = "";
                    foreach (EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeTranspVol volu in NFeProc.NFe.infNFe.transp.vol)
                    {
                        Quant += volu.qVol + "&#32;";
                        Espec += volu.esp + "&#32;";
                        Marca += volu.marca + "&#32;";
                        Numer += volu.nVol + "&#32;";
                        // Gross and net weights go through the same parse as the totals but with
                        // three decimals.
                        PesoB += String.Format("{0:0.000}", Conversao.StringToDouble(volu.pesoB)) + "&#32;";
                        PesoL += String.Format("{0:0.000}", Conversao.StringToDouble(volu.pesoL)) + "&#32;";
                    }
                    dr["NFETransp_VolQtde"] = Quant;
                    dr["NFETransp_VolEspecie"] = Espec;
                    dr["NFETransp_VolMarca"] = Marca;
                    dr["NFETransp_VolNumero"] = Numer;
                    dr["NFETransp_VolPesoBruto"] = PesoB;
                    dr["NFETransp_VolPesoLiquido"] = PesoL;
                }

                danfeDS.Tables["NFETransp"].Rows.Add(dr);
                #endregion

                #region Produtos
                // Each det element becomes one NFEItens row, added in array order. A null det
                // array throws when the foreach starts, and the catch wraps the exception.
                foreach (EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDet det in NFeProc.NFe.infNFe.det)
                {
                    dr = danfeDS.Tables["NFEItens"].NewRow();
                    dr["NFECab_IdentTipo"] = 1;
                    dr["NFEItem_ProdCod"] = det.prod.cProd;

                    // compl is reset to the product description for each item and then extended
                    // with optional notes separated by "; ". Its final value goes to
                    // NFEItem_iteminfo.
                    compl = det.prod.xProd;

                    dr["NFEItem_ProdNCM"] = det.prod.NCM;
                    dr["NFEItem_ProdCFOP"] = Conversao.EnumToString(det.prod.CFOP);
                    dr["NFEItem_ProdUN"] = det.prod.uCom;
                    // Quantity and unit price go through FormatarObservacao, not the fixed
                    // two-decimal format used for vProd, so their formatting is left to that
                    // method.
                    dr["NFEItem_ProdQtde"] = FormatarObservacao(det.prod.qCom);
                    dr["NFEItem_ProdValUnit"] = FormatarObservacao(det.prod.vUnCom);
                    dr["NFEItem_ProdValTotal"] = String.Format("{0:0.00}", Conversao.StringToDouble(det.prod.vProd));
                    // The discount is stored as the raw XML string, without parsing or
                    // reformatting.
                    dr["NFEItem_ProdValDesc"] = det.prod.vDesc;
                    // Same blank rule as the header total: an absent value shows "", not "0,00".
                    dr["NFEItem_vTotTrib"] = string.IsNullOrWhiteSpace(det.imposto.vTotTrib) ? "" : String.Format("{0:0.00}", Conversao.StringToDouble(det.imposto.vTotTrib));

                    #region ICMS
                    // Both start empty for every item and receive text only from the ICMS groups
                    // that carry ST amounts. The ST note further down reads them.
                    var vBCST = "";
                    var vICMSST = "";
                    // The ICMS group is expected at imposto.Items[0]. GetType() == typeof(...)
                    // matches only the exact runtime type. If Items[0] is not an ICMS object, no
                    // ICMS columns are written, and a null or empty Items array throws.
                    if (det.imposto.Items[0].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS))
                    {
                        // Each branch sets NFEItem_ProdCSTICMS to the orig text followed by the
                        // CST or CSOSN text. Base, rate and value are written for 00, 10, 20, 51,
                        // 70, 90, Part and SN900. ST base and value are written for 10, 30, 70,
                        // 90, Part, SN201, SN202 and SN900. The other groups write only the code,
                        // and a class matching no branch leaves all these columns unset.
                        if ((((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS00))
                        {
                            //ICMS00
                            dr["NFEItem_ProdCSTICMS"] = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.AmbienteInt)
                                                         + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.AmbienteInt);
                            // Every amount is parsed and printed with two decimals, so a rate of
                            // 18 prints as "18,00".
                            dr["NFEItem_ProdBaseICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["NFEItem_ProdAliqICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["NFEItem_ProdValICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS00)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if ((((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10))
                        {
                            //ICMS10
                            dr["NFEItem_ProdCSTICMS"] = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.AmbienteInt)
                                                         + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.AmbienteInt);
                            // ICMS10 writes the three own-operation columns and, below, the ST
                            // pair as well.
                            dr["NFEItem_ProdBaseICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["NFEItem_ProdAliqICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["NFEItem_ProdValICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            // The chained assignment writes the same text to the column and to the
                            // local, so the ST note can test it without reading the row back.
                            dr["NFEItem_ProdValST"] = vICMSST = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            dr["NFEItem_ProdBaseST"] = vBCST = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS10)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if ((((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS20))
                        {
                            //ICMS20
                            dr["NFEItem_ProdCSTICMS"] = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.AmbienteInt)
                                                         + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.AmbienteInt);
                            // This group has its own base, rate and value but no ST fields, so
                            // vBCST and vICMSST stay empty.
                            dr["NFEItem_ProdBaseICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["NFEItem_ProdAliqICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["NFEItem_ProdValICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS20)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if ((((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS30))
                        {
                            //ICMS30
                            dr["NFEItem_ProdCSTICMS"] = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.AmbienteInt)
                                                         + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.AmbienteInt);
                            // Only the code and the ST pair are written here, so the own-operation
                            // base, rate and value columns stay unset.
                            dr["NFEItem_ProdValST"] = vICMSST = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            dr["NFEItem_ProdBaseST"] = vBCST = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS30)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if ((((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS40))
                        {
                            //ICMS40
                            dr["NFEItem_ProdCSTICMS"] = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS40)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.AmbienteInt)
                                                         + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS40)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.AmbienteInt);
                        }
                        else if ((((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS51))
                        {
                            //ICMS51
                            dr["NFEItem_ProdCSTICMS"] = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.AmbienteInt)
                                                         + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.AmbienteInt);
                            // ICMS51 writes the same three own-operation columns as ICMS00 and
                            // leaves the ST pair empty.
                            dr["NFEItem_ProdBaseICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["NFEItem_ProdAliqICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["NFEItem_ProdValICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS51)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                        }
                        else if ((((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS60))
                        {
                            //ICMS60
                            dr["NFEItem_ProdCSTICMS"] = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS60)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.AmbienteInt)
                                                         + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS60)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.AmbienteInt);
                        }
                        else if ((((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70))
                        {
                            //ICMS70
                            dr["NFEItem_ProdCSTICMS"] = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.AmbienteInt)
                                                         + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.AmbienteInt);
                            // ICMS70 writes all five amount columns, as ICMS10 does.
                            dr["NFEItem_ProdBaseICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["NFEItem_ProdAliqICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["NFEItem_ProdValICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            dr["NFEItem_ProdValST"] = vICMSST = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            dr["NFEItem_ProdBaseST"] = vBCST = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS70)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if ((((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90))
                        {
                            //ICMS90
                            dr["NFEItem_ProdCSTICMS"] = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.AmbienteInt)
                                                         + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.AmbienteInt);
                            // ICMS90 writes the same five amount columns as ICMS70.
                            dr["NFEItem_ProdBaseICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["NFEItem_ProdAliqICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["NFEItem_ProdValICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            dr["NFEItem_ProdValST"] = vICMSST = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            dr["NFEItem_ProdBaseST"] = vBCST = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMS90)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if ((((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart))
                        {
                            //ICMSPart 
                            dr["NFEItem_ProdCSTICMS"] = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.AmbienteInt)
                                                         + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.AmbienteInt);
                            // ICMSPart fills the same five columns as ICMS70 and ICMS90.
                            dr["NFEItem_ProdBaseICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["NFEItem_ProdAliqICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["NFEItem_ProdValICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            dr["NFEItem_ProdValST"] = vICMSST = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            dr["NFEItem_ProdBaseST"] = vBCST = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSPart)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        else if ((((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSST))
                        {
                            //ICMSST
                            dr["NFEItem_ProdCSTICMS"] = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSST)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.AmbienteInt)
                                                         + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSST)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CST, Conversao.dropDownListTipoDado.AmbienteInt);
                        }
                        //ICMS101
                        else if ((((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN101))
                        {
                            // The SN groups carry CSOSN instead of CST, and it is appended to orig
                            // in the same way. SN101 writes only this code.
                            dr["NFEItem_ProdCSTICMS"] = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN101)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.AmbienteInt)
                                                         + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN101)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.AmbienteInt);
                        }
                        //ICMS102
                        else if ((((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN102))
                        {
                            // SN102 also writes only the code.
                            dr["NFEItem_ProdCSTICMS"] = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN102)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.AmbienteInt)
                                                         + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN102)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.AmbienteInt);
                        }
                        //ICMS201
                        else if ((((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN201))
                        {
                            // SN201 writes the code, and below it the ST pair, but no
                            // own-operation amounts.
                            dr["NFEItem_ProdCSTICMS"] = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.AmbienteInt)
                                                         + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.AmbienteInt);
                            dr["NFEItem_ProdValST"] = vICMSST = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            dr["NFEItem_ProdBaseST"] = vBCST = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN201)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        //ICMS202
                        else if ((((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN202))
                        {
                            // SN202 follows the same pattern as SN201: the code plus ST base and
                            // value.
                            dr["NFEItem_ProdCSTICMS"] = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.AmbienteInt)
                                                         + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.AmbienteInt);
                            dr["NFEItem_ProdValST"] = vICMSST = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            dr["NFEItem_ProdBaseST"] = vBCST = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN202)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                        //ICMS500
                        else if ((((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN500))
                        {
                            // SN500 writes only the code.
                            dr["NFEItem_ProdCSTICMS"] = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN500)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.AmbienteInt)
                                                         + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN500)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.AmbienteInt);
                        }
                        //ICMS900
                        else if ((((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900))
                        {
                            // SN900 is the only SN group that writes all five amount columns.
                            dr["NFEItem_ProdCSTICMS"] = Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).orig, Conversao.dropDownListTipoDado.AmbienteInt)
                                                         + Conversao.EnumToString(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).CSOSN, Conversao.dropDownListTipoDado.AmbienteInt);
                            dr["NFEItem_ProdBaseICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBC));
                            dr["NFEItem_ProdAliqICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).pICMS));
                            dr["NFEItem_ProdValICMS"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMS));
                            dr["NFEItem_ProdValST"] = vICMSST = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vICMSST));
                            dr["NFEItem_ProdBaseST"] = vBCST = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMSICMSSN900)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoICMS)det.imposto.Items[0]).Item).vBCST));
                        }
                    }
                    #endregion

                    #region IPI
                    // IPI is expected as the second imposto entry. An Items array of length one
                    // skips this block. An entry of another type, or an IPI group that is not
                    // IPITrib, leaves the IPI columns unset.
                    if (det.imposto.Items.Length > 1)
                    {
                        if (det.imposto.Items[1].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPI))
                        {
                            if ((((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item).GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPIIPITrib))
                            {
                                // For a taxed IPI group the IPI value is always shown, with two
                                // decimals.
                                dr["NFEItem_ProdValIPI"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPIIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item).vIPI));
                                // The IPITrib group has its own parallel Items and
                                // ItemsElementName pair. Only when the first name is vBC is the
                                // group's second Items entry printed as the IPI rate. A null name
                                // array, or a different first name, leaves the rate unset.
                                if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPIIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item).ItemsElementName != null)
                                {
                                    if (((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPIIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item).ItemsElementName[0] == EnotaNFe.Modelos.MSEFAZ.PL_006s.ItemsChoiceType.vBC)
                                    {
                                        dr["NFEItem_ProdAliqIPI"] = String.Format("{0:0.00}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPIIPITrib)((EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetImpostoIPI)det.imposto.Items[1]).Item).Items[1]));
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region Iten
                    // The ST note needs both values to have been written by an ST-carrying ICMS
                    // group, and both to differ from the pt-BR zero text "0,00". Base 100 with
                    // value 18 gives "; Base ST: 100,00, ICMS ST: 18,00", while a value of 0 adds
                    // nothing.
                    if ((vBCST != "") && (vICMSST != ""))
                    {
                        if ((vBCST != "0,00") && (vICMSST != "0,00"))
                            compl += "; Base ST: " + vBCST + ", ICMS ST: " + vICMSST;
                    }

                    // vUnCom and vUnTrib are compared as strings, so "10.00" and "10.0000" count
                    // as different. When they differ, a note such as "; UN Trib: 10,00/KG" is
                    // added.
                    if (det.prod.vUnCom != det.prod.vUnTrib)
                    {
                        compl += "; UN Trib: " + (String.Format("{0:0.00}", Conversao.StringToDouble(det.prod.vUnTrib))) + "/" + det.prod.uTrib;
                    }

                    // The xPed reference is appended under the "Ped. Comp.: " label only when it
                    // is non-blank.
                    if (!string.IsNullOrWhiteSpace(det.prod.xPed))
                    {
                        compl +=  $"; Ped. Comp.: {det.prod.xPed}";

                    }
		
                    // The order item number is added only when non-blank. Its leading "; " is
                    // written only when xPed is blank.
                    if (! string.IsNullOrWhiteSpace(det.prod.nItemPed))
                    {   
					    if(string.IsNullOrWhiteSpace(det.prod.xPed)) compl += "; ";
					    compl += $"Item do Pedido: {det.prod.nItemPed}";

                    }

                    // Additional product detail is appended when non-blank, with each newline
                    // turned into "; " so it stays on one line of item text.
                    if (det.infAdProd != null)
                    {
                        if (det.infAdProd.Trim() != "")
                        {
                            compl += ";  Detalhamento: " + det.infAdProd.Replace("\n", "; ");
                        }
                    }

                    //Indicação de Lote de medicamentos ANVISA
                    if (det.prod.Items != null)
                    {
                        // prod.Items is an object array, and the type of element 0 decides how it
                        // is read. For a medicine entry, every element is cast to
                        // TNFeInfNFeDetProdMed, so a mixed array throws InvalidCastException and
                        // an empty one throws at index 0. Each lot appends its number, quantity
                        // with three decimals, manufacture and expiry dates, and maximum price
                        // with two decimals.
                        if (((object[])det.prod.Items)[0].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdMed))
                        {
                            foreach (EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdMed med in (object[])det.prod.Items)
                            {
                                compl += ";  Nro. Lote: " + med.nLote + " Qtde.Lote: " + (String.Format("{0:0.000}", Conversao.StringToDouble(med.qLote))) +
                                                                 " Data Fabr.: " + Convert.ToDateTime(med.dFab).ToString("dd/MM/yyyy") + " Data Valid.: " + Convert.ToDateTime(med.dVal).ToString("dd/MM/yyyy") +
                                                                 " Pr.Máx.Cons.: " + String.Format("{0:0.00}", Conversao.StringToDouble(med.vPMC));
                            }
                        }
                    }

                    //Veículos novos - Obrigatório a concessionárias
                    if (det.prod.Items != null)
                    {
                        // Only element 0 is used for a new-vehicle entry, even if the array holds
                        // more.
                        if (((object[])det.prod.Items)[0].GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProd))
                        {
                            EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProd veicNov = (EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProd)((object[])det.prod.Items)[0];
                            String strCondVeic = "";
                            String strTpOp = "";
                            String Direcao = "";
                            // condVeic, tpOp and tpRest map to fixed texts. A value without a case
                            // leaves its text as "", but its label is still printed.
                            switch (veicNov.condVeic)
                            {
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdCondVeic.Item1:
                                    strCondVeic = "Acabado";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdCondVeic.Item2:
                                    strCondVeic = "Inacabado";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdCondVeic.Item3:
                                    strCondVeic = "Semi-acabado";
                                    break;
                                default:
                                    break;
                            }

                            switch (veicNov.tpOp)
                            {
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                    strTpOp = "Venda concessionária";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                    strTpOp = "Faturamento direto para consumidor final";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                    strTpOp = "Venda direta para grandes consumidores (frotistas, governo, …)";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                    strTpOp = "Outros";
                                    break;
                                default:
                                    break;
                            }
                            // tpRest values map to the text printed after the "Restrição: " label.
                            switch (veicNov.tpRest)
                            {
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpRest.Item0:
                                    Direcao = "Blindado";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpRest.Item1:
                                    Direcao = "Elétrica";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpRest.Item2:
                                    Direcao = "Hidráulica";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpRest.Item3:
                                    Direcao = "Mecânica";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpRest.Item4:
                                    Direcao = "Não aplicável";
                                    break;
                                case EnotaNFe.Modelos.MSEFAZ.PL_006s.TNFeInfNFeDetProdVeicProdTpRest.Item5:
                                    Direcao = "Normal";
                                    break;
                                default:
                                    break;
                            }

                            // All 23 vehicle parts are appended in one fixed order, each after its
                            // own "; label: " prefix. A null string field adds nothing after its
                            // label.
                            compl += "; Tp.Veic: " + veicNov.tpVeic +
                                             "; Mod: " + veicNov.cMod +
                                             "; A.Fabr: " + veicNov.anoFab +
                                             "; A.Mod: " + veicNov.anoMod +
                                             "; Chassi: " + veicNov.chassi +
                                             "; NºMotor: " + veicNov.nMotor +
                                             "; NºSerie: " + veicNov.nSerie +
                                             "; CMT: " + veicNov.CMT +
                                             "; PotMot: " + veicNov.pot +
                                             "; Cilin: " + veicNov.cilin +
                                             "; PesoL: " + veicNov.pesoL +
                                             "; PesoB: " + veicNov.pesoB +
                                             "; Comb: " + veicNov.tpComb +
                                             "; Dist: " + veicNov.dist +
                                             "; CodCor: " + veicNov.cCor + " " + veicNov.xCor +
                                             "; DENATRAN Cor: " + veicNov.cCorDENATRAN +
                                             "; Cond: " + strCondVeic +
                                             "; VIN: " + veicNov.VIN +
                                             "; Pint: " + veicNov.tpPint +
                                             "; Esp.V: " + veicNov.espVeic +
                                             "; Operação: " + strTpOp +
                                             "; Lotação: " + veicNov.lota +
                                             "; Restrição: " + Direcao;
                        }
                    }
                    // The item text holds the description plus every optional note gathered above,
                    // all in this single column.
                    dr["NFEItem_iteminfo"] = compl; 
                    #endregion

                    danfeDS.Tables["NFEItens"].Rows.Add(dr);
                } 
                #endregion
            }
            catch (Exception ex)
            {
                // The message places ex.Message after a fixed prefix, and the three remaining
                // arguments are fixed texts. The culture switch made earlier is not undone on this
                // path either, so the thread stays in pt-BR.
                throw new EvbeRen("Ocorreu um erro ao criar o Danfe!/nErro: " + ex.Message, ex,
                    "Solução: a execução será encerrada.", "Métodos e Valores atribuídos:", "sem parâmetros");
            }
            // Reached only when every table was filled. The DataSet then holds one row in each of
            // the six single-row tables, plus one NFEItens row per item.
            return danfeDS;
        }
    }
}
