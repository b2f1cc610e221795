/*
 * Turns one authorized NF-e process object into a dsDanfe DataSet for printing a DANFE. The single
 * static method fills one row each for the emitter/header block, the recipient, the invoice, the
 * duplicates, the ISSQN totals and the transport. It then adds one product row per det item. The
 * string variable emit is reused as scratch space throughout, and each block overwrites it before
 * use. Every value comes from the NFeProc tree or the two extra arguments. Any failure along the
 * way, such as a null branch in that tree, ends in the single catch, so no partly filled DataSet
 * is ever returned.
 */
using System;
using System.Data;
using QuaneVia;
using Modelos;
using EnotaNFe.Modelos.MSEFAZ.PL_005a;
using JalveTia;

namespace JalveTia.DORVOTIA.TORTEMEX
{
	public partial class VallaTro
	{
		/// <summary>
		/// Builds a dsDanfe with one row each in identificacaoNFe, identificacaoDestinatario,
		/// FaturaDuplicata, faturaso, totalISSQN and transporte, plus one produtoServico row per
		/// item. Any exception becomes an EvbeRen that carries only the message text and the
		/// inner message.
		/// </summary>
		public static dsDanfe geraDanfeDataSet(EnotaNFe.Modelos.MSEFAZ.PL_005a.TNfeProc NFeProc, byte[] logotipo, Modelos.TClienteWebR cliente)
		{

			try
			{
				// Tables and columns are looked up by name strings, so a renamed table or column
				// in dsDanfe only shows up at run time, as an exception that the catch below turns
				// into an EvbeRen.
				dsDanfe objDanfeDataSet = new dsDanfe();
				DataRow drv;



				#region Tabela de identificação da NF-e

				// Each block follows the same pattern: NewRow, fill columns, then Rows.Add. The
				// row is not part of the table until Add, so columns that are never assigned
				// simply keep the DataSet's default for that column.
				drv = objDanfeDataSet.Tables["identificacaoNFe"].NewRow();
				string emit = NFeProc.NFe.infNFe.emit.Item;
				// A trimmed document shorter than 14 characters is formatted as a CPF, otherwise
				// as a CNPJ; for example, 11 digits go to StringToCPF and 14 digits go to
				// StringToCNPJ.
				drv["cnpjCpf"] = emit.Trim().Length < 14 ? Conversao.StringToCPF(emit) : Conversao.StringToCNPJ(emit);
				drv["incricaoEstadual"] = NFeProc.NFe.infNFe.emit.IE;
				drv["inscricaoEstadualSubstituto"] = NFeProc.NFe.infNFe.emit.IEST;
				drv["nome"] = NFeProc.NFe.infNFe.emit.xNome;
				drv["endereco"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
				// nro is trimmed without a null check, so a null number throws here; a blank
				// number gives an empty cell instead of a bare "N°: " label.
				drv["numero"] = (NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? "N°: " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "");
				drv["complemento"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
				drv["bairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
				drv["municipio"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
				drv["uf"] = Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF, Conversao.dropDownListTipoDado.sigla);
				// The CEP goes through three cases: null gives "", whitespace gives "", and
				// anything else is formatted by StringToCEP. The phone on the next line follows
				// the same pattern and adds a "Fone. " prefix.
				drv["cep"] = NFeProc.NFe.infNFe.emit.enderEmit.CEP == null ? "" : NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "" ? Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "";
				drv["telefone"] = NFeProc.NFe.infNFe.emit.enderEmit.fone == null ? "" : NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "" ? "Fone. " + Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "";
				// The value is "2" when a client is given and any one of the ListaAplicacoes
				// entries "CAS", "GA2" or "GAA" is non-null, and "1" otherwise, including when
				// cliente is null.
				drv["outras"] = (cliente == null ? false : (cliente.ListaAplicacoes["CAS"] != null || cliente.ListaAplicacoes["GA2"] != null || cliente.ListaAplicacoes["GAA"] != null)) ? "2" : "1";
				drv["area03"] = 1;

				//Montar o grupo código barras chave de acesso
				emit = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
				// nNF is left-padded to nine characters and split into three dotted groups, so
				// "1234" becomes "000001234" and then "000.001.234". If nNF is longer than nine
				// characters, only its first nine are shown.
				drv["cChaveAcesso"] = emit.Substring(0, 3) + "." +
										emit.Substring(3, 3) + "." +
										emit.Substring(6, 3);
				drv["serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
				drv["tipoAmbiente"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, Conversao.dropDownListTipoDado.valor);
				drv["tipoEmissao"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, Conversao.dropDownListTipoDado.valor);
				drv["tipoDocumento"] = Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, Conversao.dropDownListTipoDado.valor);
				// The protocol text is "nProt - dhRecbto" and stays empty when the process carries
				// no protNFe.
				drv["prot"] = NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " - " + NFeProc.protNFe.infProt.dhRecbto;
				// The loop inserts eight spaces at indexes 4, 9, …, 39. Each insert shifts the
				// text, so the first 36 characters come out as nine groups of four, such as
				// "ABCDEFGH…" becoming "ABCD EFGH …", and the rest follows the last space. The
				// generated key must be at least 39 characters long, or Insert throws.
				emit = GerarChave(NFeProc.NFe as object);
				for (int i = 04; i < 42; i = i + 5)
					emit = emit.Insert(i, " ");
				drv["codigoBarras"] = emit;

				//Montar grupo natureza e data emissão/saida/entrada
				drv["natureza"] = NFeProc.NFe.infNFe.ide.natOp;
				drv["dataEmissao"] = Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dEmi);
				drv["dataEntradaSaida"] = NFeProc.NFe.infNFe.ide.dSaiEntSpecified ? Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dSaiEnt) : "";

				//Montar grupo complemento e chave para contingência
				string contigenceInfAdic = "";
				// When several obsCont entries are labeled "contingência" (compared after
				// lower-casing and trimming), the last one wins, because each match overwrites
				// contigenceInfAdic. An entry with a null xCampo throws.
				if (NFeProc.NFe.infNFe.infAdic != null)
				{
					if (NFeProc.NFe.infNFe.infAdic.obsCont != null)
					{
						foreach (EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeInfAdicObsCont item in NFeProc.NFe.infNFe.infAdic.obsCont)
							if (item.xCampo.ToLower().Trim() == "contingência")
								contigenceInfAdic = item.xTexto;
					}
				}
				drv["infCont"] = contigenceInfAdic;

				//Montar grupo chave DPEC
				emit = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
				// The "NFe" prefix is stripped from Id, and ten spaces are inserted at indexes 4
				// through 49. The result is groups of four for the first 40 characters, and the
				// key text must be at least 49 characters long for the final Insert to succeed.
				for (int i = 04; i < 50; i = i + 5)
					emit = emit.Insert(i, " ");
				drv["chaveDPEC"] = emit;

				//Montar grupo totalizadores do ICMS
				drv["vBC"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC));
				drv["vICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS));
				drv["vICMSSubstituicao"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
				drv["vTotalST"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
				drv["vProd"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
				drv["vFrete"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
				drv["vSeguro"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
				drv["vDesconto"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
				drv["vDespesa"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
				drv["vIpi"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
				drv["vTotalNFe"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));
				drv["logo"] = logotipo;

				//Montar grupo informações adicionais tipo2
				emit = NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl : "";
				// The delivery and pickup addresses are appended as lines shaped "xLgr, nro, xCpl
				// - xBairro - xMun - UF". Each line is added only when its group exists, and the
				// fisco text is added only when infAdic and infAdFisco are both non-null.
				emit += NFeProc.NFe.infNFe.entrega == null ? "" : "\nENTREGAR EM: " + NFeProc.NFe.infNFe.entrega.xLgr + ", " + NFeProc.NFe.infNFe.entrega.nro + ", " + NFeProc.NFe.infNFe.entrega.xCpl + " - " + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF, Conversao.dropDownListTipoDado.sigla);
				emit += NFeProc.NFe.infNFe.retirada == null ? "" : "\nRETIRAR EM: " + NFeProc.NFe.infNFe.retirada.xLgr + ", " + NFeProc.NFe.infNFe.retirada.nro + ", " + NFeProc.NFe.infNFe.retirada.xCpl + " - " + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF, Conversao.dropDownListTipoDado.sigla);
				emit += NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "\nInformação de Interesse do Fisco: " + NFeProc.NFe.infNFe.infAdic.infAdFisco : "" : "";
				// Every "|" in the combined text, including any in the delivery or pickup parts,
				// becomes a line break for the report.
				drv["informacaoComplementar"] = emit.Replace("|", "\n");

				// Only this first row carries the logo, the barcode text and the totals, and the
				// other tables each get their own row further down.
				objDanfeDataSet.Tables["identificacaoNFe"].Rows.Add(drv);
				#endregion

				#region Tabela de identificação do destinatario

				drv = objDanfeDataSet.Tables["identificacaoDestinatario"].NewRow();
				drv["area03"] = 1;
				emit = NFeProc.NFe.infNFe.dest.Item;
				// The same length rule as the emitter applies: 14 or more trimmed characters are
				// formatted as a CNPJ, fewer as a CPF.
				drv["cnpjCpf"] = emit.Trim().Length >= 14 ? Conversao.StringToCNPJ(emit) : Conversao.StringToCPF(emit);
				drv["nome"] = NFeProc.NFe.infNFe.dest.xNome;
				// The address is assembled as "xLgr, nro - xCpl" and skips null or blank parts;
				// for example, xLgr "Rua A", nro "10" and a blank xCpl give "Rua A, 10".
				emit = NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "";
				emit += NFeProc.NFe.infNFe.dest.enderDest.nro != null ? NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "" : "";
				emit += NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "" : "";
				drv["endereco"] = emit;
				drv["bairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
				drv["municipio"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
				drv["uf"] = Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF, Conversao.dropDownListTipoDado.sigla);
				drv["cep"] = Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
				drv["telefone"] = Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
				drv["incricaoEstadual"] = NFeProc.NFe.infNFe.dest.IE;
				objDanfeDataSet.Tables["identificacaoDestinatario"].Rows.Add(drv);
				#endregion

				#region Tabela cálculo de impostos Nota Fiscal

				drv = objDanfeDataSet.Tables["FaturaDuplicata"].NewRow();
				drv["area03"] = 1;
				// Only the three listed indPag values set formaPagto, so any other value leaves
				// the column unassigned.
				switch (NFeProc.NFe.infNFe.ide.indPag)
				{
					case EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeIdeIndPag.Item0:
						drv["formaPagto"] = "0 - Pagamento à vista";
						break;
					case EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeIdeIndPag.Item1:
						drv["formaPagto"] = "1 - Pagamento a prazo";
						break;
					case EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeIdeIndPag.Item2:
						drv["formaPagto"] = "2 - Outros";
						break;
				}
				// The invoice number and values are filled only when both cobr and cobr.fat exist.
				// Otherwise the row still gets added, with only area03 and formaPagto set.
				if (NFeProc.NFe.infNFe.cobr != null)
				{
					if (NFeProc.NFe.infNFe.cobr.fat != null)
					{
						drv["area01"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
						drv["vFat1"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
						drv["vDesconto"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
						drv["vLiq1"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
					}
				}
				objDanfeDataSet.Tables["FaturaDuplicata"].Rows.Add(drv);

				#region Tabela Fatura Duplicata
				// The four string pairs collect the duplicate lines for up to two print columns,
				// one entry per line. Each pair is joined with "\n" so that the report can stack
				// the entries vertically.
				drv = objDanfeDataSet.Tables["faturaso"].NewRow();
				string conbranca1 = "";
				string ndVenc = "";
				string dataVenc = "";
				string valores = "";
				string conbranca2 = "";
				string ndVenc2 = "";
				string dataVenc2 = "";
				string valores2 = "";
				// ndup is the 1-based position of the next duplicate to place; it rises only while
				// 20 or fewer have been placed.
				Int32 ndup = 1;
				drv["area03"] = 1;
				if (NFeProc.NFe.infNFe.cobr != null)
				{
					if (NFeProc.NFe.infNFe.cobr.dup != null)
					{
						// Portrait (Item0) splits the duplicates into two columns, while landscape
						// (Item1) writes one running line. Any other tpImp leaves all duplicate
						// columns empty.
						switch (NFeProc.NFe.infNFe.ide.tpImp)
						{
							case EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeIdeTpImp.Item0:
								#region danfe Retrato
								//REFERENTE A FATURA

								foreach (EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeCobrDup item in NFeProc.NFe.infNFe.cobr.dup)
								{
									// Only the first 20 duplicates are shown, but the "x de N"
									// label always uses the full array length; the 21st entry of
									// 25 is skipped, and the shown ones read "1 de 25" through "20
									// de 25".
									if ((ndup <= 20))
									{
										// Odd positions go to the first column and even positions
										// to the second; with three duplicates, entries 1 and 3
										// land in column one ("1 de 3", "3 de 3") and entry 2
										// lands in column two.
										if (ndup % 2 != 0)
										{
											conbranca1 += ndup + " de " + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
											ndup = ndup + 1;
											ndVenc += item.nDup + "\n";
											dataVenc += (item.dVencSpecified ? Conversao.DateTimeToString(item.dVenc) : "") + "\n";
											valores += (String.Format("{0:N2}", Conversao.StringToDouble(item.vDup))) + "\n";
										}
										else
										{
											conbranca2 += ndup + " de " + NFeProc.NFe.infNFe.cobr.dup.Length + "\n";
											ndup = ndup + 1;
											ndVenc2 += item.nDup + "\n";
											dataVenc2 += (item.dVencSpecified ? Conversao.DateTimeToString(item.dVenc) : "") + "\n";
											valores2 += (String.Format("{0:N2}", Conversao.StringToDouble(item.vDup))) + "\n";
										}
									}
								}

								// The position labels are stored in ndVenc, the duplicate numbers
								// in nDup, the due dates in dVenc and the amounts in Valores, with
								// the same layout for the second column. Any report binding must
								// follow these column names as written.
								drv["ndVenc"] = conbranca1;
								drv["nDup"] = ndVenc;
								drv["dVenc"] = dataVenc;
								drv["Valores"] = valores;
								drv["conbranca2"] = conbranca2;
								drv["nDup2"] = ndVenc2;
								drv["dVenc2"] = dataVenc2;
								drv["Valores2"] = valores2;
								#endregion
								break;
							case EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeIdeTpImp.Item1:

								#region danfe Paisagem
								// REFERENTE A FATURA

								foreach (EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeCobrDup item in NFeProc.NFe.infNFe.cobr.dup)
								{
									// Landscape uses the same 20-entry cap. All text goes into the
									// single ndVenc column.
									if ((ndup <= 20))
									{
										// A " - " separator is added before every entry after the
										// first, so the result reads as "Parcelas: 1 de 2 Dup: … -
										// Parcelas: 2 de 2 …".
										if (conbranca1.Trim() != "")
											conbranca1 += " - ";
										// The post-increment ndup++ reads the current position for
										// the label and then advances the counter for the next
										// entry.
										conbranca1 += "Parcelas:  " + (ndup++) + " de " + NFeProc.NFe.infNFe.cobr.dup.Length + "  Dup: " + item.nDup + " - " + (item.dVencSpecified ? " Venc: " + Conversao.DateTimeToString(item.dVenc) : "") + " Valor: " + (String.Format("{0:N2}", Conversao.StringToDouble(item.vDup)));
									}
								}

								drv["ndVenc"] = conbranca1;
								#endregion

								break;
						}
					}
				}
				objDanfeDataSet.Tables["faturaso"].Rows.Add(drv);
				#endregion

				#region Tabela calculo do ISSQN
				drv = objDanfeDataSet.Tables["totalISSQN"].NewRow();
				drv["area03"] = 1;
				// The municipal registration and ISSQN values are filled only when ISSQNtot is
				// present; otherwise this row holds only area03.
				if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
				{
					drv["inscricaoMunicipal"] = NFeProc.NFe.infNFe.emit.IM;
					drv["valorTotalServicos"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
					drv["vBC"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
					drv["valorISSQN"] = String.Format("{0:N2}", Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
				}
				objDanfeDataSet.Tables["totalISSQN"].Rows.Add(drv);
				#endregion

				#region Tabela de transporte
				drv = objDanfeDataSet.Tables["transporte"].NewRow();
				drv["area03"] = 1;
				if (NFeProc.NFe.infNFe.transp != null)
				{
					string modeloFrete = "";
					// Only Item0 and Item1 map to text, so any other freight mode leaves
					// modalidadeFrete as an empty string.
					switch (NFeProc.NFe.infNFe.transp.modFrete)
					{
						case EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeTranspModFrete.Item0:
							modeloFrete = "Emitente";
							break;
						case EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeTranspModFrete.Item1:
							modeloFrete = "Destinatariodo/Remetente";
							break;
					}
					drv["modalidadeFrete"] = modeloFrete;

					if (NFeProc.NFe.infNFe.transp.transporta != null)
					{
						drv["nome"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
						// The carrier's document reuses the same CPF/CNPJ length rule, and it is
						// skipped when no document is given.
						if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
						{
							//Distinguir entre CPF ou CNPJ
							emit = NFeProc.NFe.infNFe.transp.transporta.Item;
							drv["cnpjCpf"] = emit.Trim().Length >= 14 ? Conversao.StringToCNPJ(emit) : Conversao.StringToCPF(emit);
						}
						drv["enderecoCompleto"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
						drv["municipio"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
						if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
						{
							drv["uf"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF, Conversao.dropDownListTipoDado.sigla);
						}
						drv["incricaoEstadual"] = NFeProc.NFe.infNFe.transp.transporta.IE;
					}

					if (NFeProc.NFe.infNFe.transp.veicTransp != null)
					{
						drv["placa"] = NFeProc.NFe.infNFe.transp.veicTransp.placa;
						drv["RNTC"] = NFeProc.NFe.infNFe.transp.veicTransp.RNTC;
						drv["UFveiculo"] = Conversao.EnumToString(NFeProc.NFe.infNFe.transp.veicTransp.UF, Conversao.dropDownListTipoDado.sigla);
					}

					// Only the first volume entry is printed, and further volumes are ignored. An
					// empty vol array throws on vol[0]. The weights use {0:N3} for three decimals.
					if (NFeProc.NFe.infNFe.transp.vol != null)
					{
						drv["quantidade"] = NFeProc.NFe.infNFe.transp.vol[0].qVol;
						drv["especie"] = NFeProc.NFe.infNFe.transp.vol[0].esp;
						drv["marca"] = NFeProc.NFe.infNFe.transp.vol[0].marca;
						drv["NVol"] = NFeProc.NFe.infNFe.transp.vol[0].nVol;
						drv["pesoBruto"] = string.Format("{0:N3}", Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoB));
						drv["pesoLiquido"] = string.Format("{0:N3}", Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoL));
					}
				}
				objDanfeDataSet.Tables["transporte"].Rows.Add(drv);
				#endregion

				#region Tabela Produto/Serviço
				// Each det item gets its own row. The emit variable starts as the product
				// description and gathers every extra line that ends up in informacaoAdicional.
				foreach (EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeDet itemDet in NFeProc.NFe.infNFe.det)
				{
					drv = objDanfeDataSet.Tables["produtoServico"].NewRow();
					drv["area03"] = 1;
					drv["codigoProduto"] = itemDet.prod.cProd;
					emit = itemDet.prod.xProd;
					drv["NCM"] = itemDet.prod.NCM;
					drv["CFOP"] = itemDet.prod.CFOP;
					drv["unidade"] = itemDet.prod.uCom;
					drv["quantidade"] = string.Format("{0:N4}", Conversao.StringToDouble(itemDet.prod.qCom));
					drv["valorUnitario"] = string.Format("{0:N4}", Conversao.StringToDouble(itemDet.prod.vUnCom));
					drv["vProd"] = String.Format("{0:N2}", Conversao.StringToDouble(itemDet.prod.vProd));
					// vDesc is copied as raw text, without the parsing and N2 formatting applied
					// to the other amounts.
					drv["vDesconto"] = itemDet.prod.vDesc;

					// These two values stay empty unless the ICMS group is one of the types that
					// carry ST amounts (10, 30, 60, 70 or 90). The extra ICMS text below depends
					// on them.
					string vlTotBCS = "";
					string vlTotIcmsOper = "";
					if (itemDet.imposto.ICMS != null)
					{
						if (itemDet.imposto.ICMS.Item != null)
						{
							// Dispatch uses exact GetType equality, so a derived type, or any ICMS
							// group not listed here, matches no branch and leaves CST and the ICMS
							// columns unassigned. CST is the text of orig followed by the text of
							// CST; for example, "0" and "00" give "000".
							if (itemDet.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
							{
								string sTipo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)itemDet.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.valor);
								drv["CST"] = sTipo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)itemDet.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.valor);
								drv["vBC"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)itemDet.imposto.ICMS.Item).vBC));
								drv["aliquotaICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)itemDet.imposto.ICMS.Item).pICMS));
								drv["vICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)itemDet.imposto.ICMS.Item).vICMS));
							}
							else if (itemDet.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
							{
								string sTipo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)itemDet.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.valor);
								drv["CST"] = sTipo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)itemDet.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.valor);
								drv["vBC"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)itemDet.imposto.ICMS.Item).vBC));
								drv["aliquotaICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)itemDet.imposto.ICMS.Item).pICMS));
								drv["vICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)itemDet.imposto.ICMS.Item).vICMS));
								// The chained assignment both fills the cell and keeps the
								// formatted text for the per-item ICMS line built after this
								// chain.
								drv["baseICMSST"] = vlTotIcmsOper = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)itemDet.imposto.ICMS.Item).vICMSST));
								drv["vICMSSubstituicao"] = vlTotBCS = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)itemDet.imposto.ICMS.Item).vBCST));
							}

							else if (itemDet.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
							{
								string sTipo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)itemDet.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.valor);
								drv["CST"] = sTipo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)itemDet.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.valor);
								drv["vBC"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)itemDet.imposto.ICMS.Item).vBC));
								drv["aliquotaICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)itemDet.imposto.ICMS.Item).pICMS));
								drv["vICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)itemDet.imposto.ICMS.Item).vICMS));
							}
							else if (itemDet.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
							{
								string sTipo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)itemDet.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.valor);
								drv["CST"] = sTipo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)itemDet.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.valor);
								drv["baseICMSST"] = vlTotIcmsOper = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)itemDet.imposto.ICMS.Item).vICMSST));
								drv["vICMSSubstituicao"] = vlTotBCS = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)itemDet.imposto.ICMS.Item).vBCST));
							}
							else if (itemDet.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
							{
								string sTipo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)itemDet.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.valor);
								drv["CST"] = sTipo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)itemDet.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.valor);
							}
							else if (itemDet.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
							{
								string sTipo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)itemDet.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.valor);
								drv["CST"] = sTipo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)itemDet.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.valor);
								drv["vBC"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)itemDet.imposto.ICMS.Item).vBC));
								drv["aliquotaICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)itemDet.imposto.ICMS.Item).pICMS));
								drv["vICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)itemDet.imposto.ICMS.Item).vICMS));
							}
							else if (itemDet.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
							{
								string sTipo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)itemDet.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.valor);
								drv["CST"] = sTipo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)itemDet.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.valor);
								drv["baseICMSST"] = vlTotIcmsOper = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)itemDet.imposto.ICMS.Item).vICMSST));
								drv["vICMSSubstituicao"] = vlTotBCS = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)itemDet.imposto.ICMS.Item).vBCST));
							}

							else if (itemDet.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
							{
								string sTipo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)itemDet.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.valor);
								drv["CST"] = sTipo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)itemDet.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.valor);
								drv["vBC"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)itemDet.imposto.ICMS.Item).vBC));
								drv["aliquotaICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)itemDet.imposto.ICMS.Item).pICMS));
								drv["vICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)itemDet.imposto.ICMS.Item).vICMS));
								drv["baseICMSST"] = vlTotIcmsOper = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)itemDet.imposto.ICMS.Item).vICMSST));
								drv["vICMSSubstituicao"] = vlTotBCS = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)itemDet.imposto.ICMS.Item).vBCST));
							}

							else if (itemDet.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
							{
								string sTipo = Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)itemDet.imposto.ICMS.Item).orig, Conversao.dropDownListTipoDado.valor);
								drv["CST"] = sTipo + Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)itemDet.imposto.ICMS.Item).CST, Conversao.dropDownListTipoDado.valor);
								drv["vBC"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)itemDet.imposto.ICMS.Item).vBC));
								drv["aliquotaICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)itemDet.imposto.ICMS.Item).pICMS));
								drv["vICMS"] = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)itemDet.imposto.ICMS.Item).vICMS));
								drv["baseICMSST"] = vlTotIcmsOper = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)itemDet.imposto.ICMS.Item).vICMSST));
								drv["vICMSSubstituicao"] = vlTotBCS = String.Format("{0:N2}", Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)itemDet.imposto.ICMS.Item).vBCST));
							}
						}
					}

					if (itemDet.imposto.IPI != null)
					{
						if (itemDet.imposto.IPI.Item != null)
						{
							// vIPI is read only from the IPITrib choice, so any other IPI item
							// leaves vIpi unassigned.
							if (itemDet.imposto.IPI.Item.GetType() == typeof(EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeDetImpostoIPIIPITrib))
							{
								drv["vIpi"] = String.Format("{0:N2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeDetImpostoIPIIPITrib)itemDet.imposto.IPI.Item).vIPI));
								if (((EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeDetImpostoIPIIPITrib)itemDet.imposto.IPI.Item).ItemsElementName != null)
								{
									// The rate is read from Items[1] only when the first choice
									// name is vBC, so Items must then hold at least two entries.
									// Otherwise aliquotaIpiAdvaloren stays unset.
									if (((EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeDetImpostoIPIIPITrib)itemDet.imposto.IPI.Item).ItemsElementName[0] == EnotaNFe.Modelos.MSEFAZ.PL_005a.ItemsChoiceType.vBC)
									{
										drv["aliquotaIpiAdvaloren"] = String.Format("{0:N2}", Conversao.StringToDouble(((EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeDetImpostoIPIIPITrib)itemDet.imposto.IPI.Item).Items[1]));
									}
								}
							}
						}
					}

					// The ICMS line is appended only when both values are non-empty and neither
					// equals the literal "0,00". That literal matches the N2 text only under a
					// culture that uses a comma as its decimal separator.
					if (vlTotBCS != "")
						if (vlTotIcmsOper != "")
							if (vlTotBCS != "0,00")
								if (vlTotIcmsOper != "0,00")
									emit = emit + "\nICMS OP. PROPRIA: R$ " + vlTotBCS + " ICMS. OP. ST: R$ " + vlTotIcmsOper;

					// The unit values are compared as raw strings, so texts that differ only in
					// formatting, like "10.00" and "10.0", still add the taxation line.
					if (itemDet.prod.vUnCom != itemDet.prod.vUnTrib)
						emit = emit + "\nVALOR UNITÁRIO TRIBUTAÇÃO: " + (String.Format("{0:N4}", Conversao.StringToDouble(itemDet.prod.vUnTrib))) + ", UNIDADE TRIBUTAÇÃO: " + itemDet.prod.uTrib;

					// A blank or null infAdProd adds nothing, and any "|" inside it becomes a line
					// break.
					if (itemDet.infAdProd != null)
					{
						if (itemDet.infAdProd.Trim() != "")
							emit = emit + "\nInformações adicionais: " + itemDet.infAdProd.Replace("|", "\n");
					}

					// The first element decides the kind. An empty Items array throws on Items[0],
					// and the foreach below casts every element to TNFeInfNFeDetProdMed, so a
					// mixed array throws.
					if (itemDet.prod.Items != null)
					{
						if (itemDet.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
						{
							string xLote = "";
							string xQLote = "";
							// Each batch adds its lot, quantity, dates and maximum price to the
							// description, while the two side strings collect one line per batch.
							foreach (TNFeInfNFeDetProdMed item in itemDet.prod.Items)
							{
								xLote += (String.Format("{0:N2}", Conversao.StringToDouble(item.vPMC))) + "\n";
								xQLote += item.nLote + "\n";
								emit = emit + "\nNúmero do lote: " + item.nLote + "\nQuantidade de produtos no Lote: " + String.Format("{0:N3}", Conversao.StringToDouble(item.qLote)) + "\nData de Fabricação: " + Conversao.DateTimeToString(item.dFab) + "\nData de Validade: " + Conversao.DateTimeToString(item.dVal) + "\nPreço máx. consumidor: " + (String.Format("{0:N2}", Conversao.StringToDouble(item.vPMC)));
							}
							// precoUnitario receives the per-batch vPMC lines, and quantidade is
							// overwritten with the lot numbers, replacing the formatted quantity
							// set earlier for this row.
							drv["precoUnitario"] = xLote;
							drv["quantidade"] = xQLote;
						}
					}

					// Only the first element is printed as vehicle data, and any later elements
					// are ignored.
					if (itemDet.prod.Items != null)
					{
						if (itemDet.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
						{
							// The switches only map the listed enum values, so an unmapped
							// condVeic or tpOp leaves its text empty in the description.
							TNFeInfNFeDetProdVeicProd veicProd = (TNFeInfNFeDetProdVeicProd)itemDet.prod.Items[0];
							string cCondVeiculo = "";
							string cTipoOper = "";
							switch (veicProd.condVeic)
							{
								case EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeDetProdVeicProdCondVeic.Item0:
									cCondVeiculo = "0 - Acabado";
									break;
								case EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeDetProdVeicProdCondVeic.Item1:
									cCondVeiculo = "1 - Inacabado";
									break;
								case EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeDetProdVeicProdCondVeic.Item2:
									cCondVeiculo = "2 - Semiacabado";
									break;
							}

							switch (veicProd.tpOp)
							{
								case EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeDetProdVeicProdTpOp.Item0:
									cTipoOper = "0 - Venda concessionário";
									break;
								case EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeDetProdVeicProdTpOp.Item1:
									cTipoOper = "1 - Faturamento direto";
									break;
								case EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeDetProdVeicProdTpOp.Item2:
									cTipoOper = "2 - Venda direta";
									break;
								case EnotaNFe.Modelos.MSEFAZ.PL_005a.TNFeInfNFeDetProdVeicProdTpOp.Item3:
									cTipoOper = "2 - Outros";
									break;
							}

							emit = emit + "\nCódigo Tipo do Veículo: " + veicProd.tpVeic;
							emit = emit + "\nCódigo Marca Modelo: " + veicProd.cMod;
							emit = emit + "\nAno de Fabricação: " + veicProd.anoFab + "\nAno do Modelo de Fabricação: " + veicProd.anoMod;
							emit = emit + "\nChassi: " + veicProd.chassi + "\nNúmero do Motor: " + veicProd.nMotor;
							emit = emit + "\nNúmero de Série: " + veicProd.nSerie + "\nKg MÁX TR / CV / STCM / PM KG: " + veicProd.CMKG + "\nPotência: " + veicProd.pot + "\nNum. Série VIN: " + veicProd.CM3;
							emit = emit + "\nPeso Líquido: " + veicProd.pesoL + "\nPeso Bruto: " + veicProd.pesoB;
							emit = emit + "\nTipo de Combustível: " + veicProd.tpComb + "\nDistancia entre eixos: " + veicProd.dist;
							emit = emit + "\nCor: " + veicProd.cCor + "\nDescrição da cor: " + veicProd.xCor;
							emit = emit + "\n" + cCondVeiculo + "\nVIN: " + veicProd.VIN + "\n" + veicProd.tpVeic;
							emit = emit + "\n" + veicProd.espVeic + "\n" + cTipoOper;
							emit = emit + "\nTrio Tracionado" + veicProd.RENAVAM;
						}
					}
					// The row's additional info is the description plus every line appended above
					// for ICMS, taxation unit, extra info, medicine batches or vehicle data.
					drv["informacaoAdicional"] = emit;
					objDanfeDataSet.Tables["produtoServico"].Rows.Add(drv);
				}


				#endregion
				#endregion

				return objDanfeDataSet;

			}
			catch (Exception ex)
			{
				// Every exception in the block, null references from missing XML groups included,
				// is wrapped here. The three support texts explain to the user what failed and
				// what to correct.
				EvbeRen evbeRen = new EvbeRen(ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
				evbeRen.InformacaoSuporte = @"Não foi possível gerar o DATASET/Value da Nota Fiscal Eletrônica" +
												"\r\nPara encontrar a localização da falha, pesquise a linha por número no código fonte indicado" +
												"\r\nPesquisar por: lbtnCriarDataSet_Click" +
												"\r\nEntrar em contato com a equipe de suporte do Software Livre CAS ou o desenvolvedor do mesmo";
				evbeRen.OqueAconteceu =   @"Não foi possível gerar a Nota Fiscal Eletrônica, nem mesmo tentar enviar para o SEFAZ" +
											  @"\r\nDevido as informações estarem incorretas ou nao terem sido encontradas junto ao programa" +
											  @"\r\nPara conseguir gerar a Nota Fiscal Eletrônica" +
											  @"\r\n* Corrigir as informações incorretas que consta na descrição da exceção" +
											  @"\r\nOu inserir as informações que não foram encontradas na tabela conforme consta na descrição da exceção";
				evbeRen.AcaoUsuario =     @"Para não ocorrer mais problema com 'NOME DO PROGRAMA'" +
											  @"\r\nO usuário deverá estar atento nos avisos em tela para não ocorrer erros ou conterminações erradas";
				// The caller always receives an EvbeRen, never the original exception type.
				throw evbeRen; 
			}
		}
	}
}
