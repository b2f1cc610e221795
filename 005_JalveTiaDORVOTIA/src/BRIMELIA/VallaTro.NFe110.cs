#define Simplificado

using System;
using System.Data;
using CrystalDecisions.CrystalReports.Engine;
using QuaneVia;
using CrystalDecisions.Shared;
using Modelos;
using EnotaNFe.Modelos.MSEFAZ.PL_005a;

namespace JalveTia.DORVOTIA.BRIMELIA
{
    public partial class VallaTro
    {
        public static dsDanfe geraDanfeDataSet(EnotaNFe.Modelos.MSEFAZ.PL_005a.TNfeProc NFeProc, byte[] logotipo, TClienteWebR cliente)
        {
            string s;
            string s0;
            int i;
            string s1;
            int i0;
            string s2;
            DataRow drGeralEmitente;
            dsDanfe NFe;

            try
            {
                NFe = new dsDanfe();
                drGeralEmitente = NFe.Tables["Geral"].NewRow();

                //Dados do Emitente

                s = NFeProc.NFe.infNFe.emit.Item;
                drGeralEmitente["emitCnpjCpf"] = s.Trim().Length >= 14
                    ? QuaneVia.Conversao.StringToCNPJ(s)
                    : QuaneVia.Conversao.StringToCPF(s);
                drGeralEmitente["emitInscEst"] = NFeProc.NFe.infNFe.emit.IE;
                drGeralEmitente["emitInscEstST"] = NFeProc.NFe.infNFe.emit.IEST;
                drGeralEmitente["emitRazaoSocial"] = NFeProc.NFe.infNFe.emit.xNome;
                drGeralEmitente["emitEndr"] = NFeProc.NFe.infNFe.emit.enderEmit.xLgr;
                drGeralEmitente["emitEndrNro"] = NFeProc.NFe.infNFe.emit.enderEmit.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.emit.enderEmit.nro : "";
                drGeralEmitente["emitEndrCpl"] = NFeProc.NFe.infNFe.emit.enderEmit.xCpl;
                drGeralEmitente["emitEndrBairro"] = NFeProc.NFe.infNFe.emit.enderEmit.xBairro;
                drGeralEmitente["emitEndrMun"] = NFeProc.NFe.infNFe.emit.enderEmit.xMun;
                drGeralEmitente["emitEndrUF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.emit.enderEmit.UF);
                drGeralEmitente["emitEndrCEP"] = (NFeProc.NFe.infNFe.emit.enderEmit.CEP != null && NFeProc.NFe.infNFe.emit.enderEmit.CEP.Trim() != "") ? QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.emit.enderEmit.CEP) : "";
                drGeralEmitente["emitEndrFone"] = (NFeProc.NFe.infNFe.emit.enderEmit.fone != null && NFeProc.NFe.infNFe.emit.enderEmit.fone.Trim() != "") ? "Fone/Fax: " + QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.emit.enderEmit.fone) : "";

                drGeralEmitente["MensagemTeste"] = cliente != null && (cliente.ListaAplicacoes["ImpDanfeWc"] != null
                        || cliente.ListaAplicacoes["MonStore"] != null
                        || cliente.ListaAplicacoes["NFE"] != null) ? "" : "HOMOLOGAÇÃO - SEM VALOR TRIBUTÁVEL";

                drGeralEmitente["SerieNF"] = 1;

                s = NFeProc.NFe.infNFe.ide.nNF.PadLeft(9, '0');
                drGeralEmitente["nNF"] = s.Substring(0, 3) + "." + s.Substring(3, 3) + "." + s.Substring(6, 3);
                drGeralEmitente["serie"] = NFeProc.NFe.infNFe.ide.serie.PadLeft(3, '0');
                drGeralEmitente["tpAmb"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpAmb, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                drGeralEmitente["contingencia"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpEmis, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                drGeralEmitente["tpNF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.ide.tpNF, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                drGeralEmitente["dhRecbto"] = NFeProc.protNFe == null ? "" : NFeProc.protNFe.infProt.nProt + " - " + NFeProc.protNFe.infProt.dhRecbto;

                s0 = GerarChave(NFeProc.NFe);
                for (i = 4; i < 42; i += 5) s0 = s0.Insert(i, " ");
                drGeralEmitente["ChaveAcesso"] = s0;

                drGeralEmitente["NatOper"] = NFeProc.NFe.infNFe.ide.natOp;
                drGeralEmitente["dhEmi"] = QuaneVia.Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dEmi);
                drGeralEmitente["dhSaiEnt"] = NFeProc.NFe.infNFe.ide.dSaiEntSpecified ? QuaneVia.Conversao.DateTimeToString(NFeProc.NFe.infNFe.ide.dSaiEnt) : "";

                s1 = "";
#if Simplificado
                if (NFeProc.NFe.infNFe.infAdic != null)
                    if (NFeProc.NFe.infNFe.infAdic.obsCont != null)
                        foreach (TNFeInfNFeInfAdicObsCont OBSCont in NFeProc.NFe.infNFe.infAdic.obsCont)
                            if (OBSCont.xCampo.ToLower().Trim() == "consumidor")
                                s1 = OBSCont.xTexto;
#endif
                drGeralEmitente["InfAdFisco"] = s1;

                s2 = NFeProc.NFe.infNFe.Id.Replace("NFe", "");
                for (i0 = 4; i0 < 50; i0 += 5) s2 = s2.Insert(i0, " ");

                drGeralEmitente["ChaveAcessoC128"] = s2;


                drGeralEmitente["ISSQNtotBC"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBC)); ;
                drGeralEmitente["ISSQNtotVlrAliq"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vICMS)); ;
                drGeralEmitente["ISSQNtotVlrTotServ"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vBCST));
                drGeralEmitente["vST"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vST));
                drGeralEmitente["ISSQNtotPISFatCOFINSFat"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vProd));
                drGeralEmitente["vFrete"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vFrete));
                drGeralEmitente["vSeg"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vSeg));
                drGeralEmitente["vDesc"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vDesc));
                drGeralEmitente["vOutro"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vOutro));
                drGeralEmitente["vIPI"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vIPI));
                drGeralEmitente["vProdutos"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ICMSTot.vNF));

                drGeralEmitente["logoTipo"] = logotipo;

                //Comentarios

                s = NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infCpl : "";
                s += NFeProc.NFe.infNFe.entrega != null ? "\r\nEntrega:" + NFeProc.NFe.infNFe.entrega.xLgr + ", " + NFeProc.NFe.infNFe.entrega.nro + ", " + NFeProc.NFe.infNFe.entrega.xCpl + " " + NFeProc.NFe.infNFe.entrega.xBairro + " - " + NFeProc.NFe.infNFe.entrega.xMun + " - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.entrega.UF) : "";
                s += NFeProc.NFe.infNFe.retirada != null ? "\r\nRetirada:" + NFeProc.NFe.infNFe.retirada.xLgr + ", " + NFeProc.NFe.infNFe.retirada.nro + ", " + NFeProc.NFe.infNFe.retirada.xCpl + " " + NFeProc.NFe.infNFe.retirada.xBairro + " - " + NFeProc.NFe.infNFe.retirada.xMun + " - " + QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.retirada.UF) : "";
                s += NFeProc.NFe.infNFe.infAdic != null ? NFeProc.NFe.infNFe.infAdic.infAdFisco != null ? "\r\nAgência de Promoção:" + NFeProc.NFe.infNFe.infAdic.infAdFisco : "" : "";

                drGeralEmitente["Comentarios"] = s.Replace("\r", " ");

                NFe.Tables["Geral"].Rows.Add(drGeralEmitente);

                //Dados do Destinatario / Remetente

                drGeralEmitente = NFe.Tables["DestRem"].NewRow();
                drGeralEmitente["SerieNF"] = 1;

                s = NFeProc.NFe.infNFe.dest.Item;
                drGeralEmitente["destCnpjCpf"] = s.Trim().Length >= 14
                    ? QuaneVia.Conversao.StringToCNPJ(s)
                    : QuaneVia.Conversao.StringToCPF(s);

                drGeralEmitente["destNome"] = NFeProc.NFe.infNFe.dest.xNome;

                drGeralEmitente["destEnder"] = (NFeProc.NFe.infNFe.dest.enderDest.xLgr != null ? NFeProc.NFe.infNFe.dest.enderDest.xLgr : "") +
                                               (NFeProc.NFe.infNFe.dest.enderDest.nro != null ? NFeProc.NFe.infNFe.dest.enderDest.nro.Trim() != "" ? ", " + NFeProc.NFe.infNFe.dest.enderDest.nro : "" : "") +
                                               (NFeProc.NFe.infNFe.dest.enderDest.xCpl != null ? NFeProc.NFe.infNFe.dest.enderDest.xCpl.Trim() != "" ? " - " + NFeProc.NFe.infNFe.dest.enderDest.xCpl : "" : "");
                drGeralEmitente["destBairro"] = NFeProc.NFe.infNFe.dest.enderDest.xBairro;
                drGeralEmitente["destCidade"] = NFeProc.NFe.infNFe.dest.enderDest.xMun;
                drGeralEmitente["destUF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.dest.enderDest.UF);
                drGeralEmitente["destCEP"] = QuaneVia.Conversao.StringToCEP(NFeProc.NFe.infNFe.dest.enderDest.CEP);
                drGeralEmitente["destFone"] = QuaneVia.Conversao.StringToTelefone(NFeProc.NFe.infNFe.dest.enderDest.fone);
                drGeralEmitente["destIE"] = NFeProc.NFe.infNFe.dest.IE;

                NFe.Tables["DestRem"].Rows.Add(drGeralEmitente);

                //Dados da Fatura

                drGeralEmitente = NFe.Tables["FAT"].NewRow();
                drGeralEmitente["SerieNF"] = 1;

                switch (NFeProc.NFe.infNFe.ide.indPag)
                {
                    case TNFeInfNFeIdeIndPag.Item0:
                        drGeralEmitente["Pagamento"] = "Pagamento à Vista";
                        break;
                    case TNFeInfNFeIdeIndPag.Item1:
                        drGeralEmitente["Pagamento"] = "Pagamento à Prazo";
                        break;
                    case TNFeInfNFeIdeIndPag.Item2:
                        drGeralEmitente["Pagamento"] = "Outros";
                        break;
                }

                if (NFeProc.NFe.infNFe.cobr != null)
                    if (NFeProc.NFe.infNFe.cobr.fat != null)
                    {
                        drGeralEmitente["nFAT"] = NFeProc.NFe.infNFe.cobr.fat.nFat;
                        drGeralEmitente["vFATOriginal"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vOrig));
                        drGeralEmitente["vDesconto"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vDesc));
                        drGeralEmitente["vLiquido"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.cobr.fat.vLiq));
                    }

                NFe.Tables["FAT"].Rows.Add(drGeralEmitente);
                drGeralEmitente = NFe.Tables["Parc"].NewRow();
                s = "";
                s0 = "";
                s1 = "";
                s2 = "";
                string s3 = "";
                string s4 = "";
                string s5 = "";
                string s6 = "";

                i0 = 1;

                drGeralEmitente["SerieNF"] = 1;

                if (NFeProc.NFe.infNFe.cobr != null)
                    if (NFeProc.NFe.infNFe.cobr.dup != null)
                        switch (NFeProc.NFe.infNFe.ide.tpImp)
                        {
                            case TNFeInfNFeIdeTpImp.Item1:
                                foreach (TNFeInfNFeCobrDup DupNFe in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (i0 <= 20)
                                        if (i0 % 2 != 0)
                                        {
                                            s += string.Format("{0}/{1} ", i0++, NFeProc.NFe.infNFe.cobr.dup.Length);
                                            s0 += DupNFe.nDup + " ";
                                            s1 += (DupNFe.dVencSpecified ? QuaneVia.Conversao.DateTimeToString(DupNFe.dVenc) : "") + " ";
                                            s2 += string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(DupNFe.vDup)) + " ";
                                        }
                                        else
                                        {
                                            s3 += string.Format("{0}/{1} ", i0++, NFeProc.NFe.infNFe.cobr.dup.Length);
                                            s4 += DupNFe.nDup + " ";
                                            s5 += (DupNFe.dVencSpecified ? QuaneVia.Conversao.DateTimeToString(DupNFe.dVenc) : "") + " ";
                                            s6 += string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(DupNFe.vDup)) + " ";
                                        }
                                }
                                drGeralEmitente["Parc1Num"] = s;
                                drGeralEmitente["Parc1Doc"] = s0;
                                drGeralEmitente["Parc1Venc"] = s1;
                                drGeralEmitente["Parc1Valor"] = s2;
                                drGeralEmitente["Parc2Num"] = s3;
                                drGeralEmitente["Parc2Doc"] = s4;
                                drGeralEmitente["Parc2Venc"] = s5;
                                drGeralEmitente["Parc2Valor"] = s6;
                                break;
                            case TNFeInfNFeIdeTpImp.Item2:
                                foreach (TNFeInfNFeCobrDup DupNFe in NFeProc.NFe.infNFe.cobr.dup)
                                {
                                    if (i0 <= 20)
                                    {
                                        if (s.Trim() != "")
                                            s += " - ";

                                        s += string.Format("{0}/{1} {2} - {3} R$ {4:N2}", i0++, NFeProc.NFe.infNFe.cobr.dup.Length, DupNFe.nDup, DupNFe.dVencSpecified ? "Venc: " + QuaneVia.Conversao.DateTimeToString(DupNFe.dVenc) : "", QuaneVia.Conversao.StringToDouble(DupNFe.vDup));
                                    }
                                }

                                drGeralEmitente["Parc1Num"] = s;

                                break;

                        }

                NFe.Tables["Parc"].Rows.Add(drGeralEmitente);

                //Calculo Imposto

                drGeralEmitente = NFe.Tables["ISSQN"].NewRow();
                drGeralEmitente["SerieNF"] = 1;
                if (NFeProc.NFe.infNFe.total.ISSQNtot != null)
                {
                    drGeralEmitente["ISSQNtotIM"] = NFeProc.NFe.infNFe.emit.IM;
                    drGeralEmitente["ISSQNtotVlrTotServ"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vServ));
                    drGeralEmitente["ISSQNtotBC"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vBC));
                    drGeralEmitente["ISSQNtotVlrAliq"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.total.ISSQNtot.vISS));
                }
                NFe.Tables["ISSQN"].Rows.Add(drGeralEmitente);

                //Dados do Transportador

                drGeralEmitente = NFe.Tables["Transpor"].NewRow();
                drGeralEmitente["SerieNF"] = 1;
                if (NFeProc.NFe.infNFe.transp != null)
                {
                    s = "";
                    switch (NFeProc.NFe.infNFe.transp.modFrete)
                    {
                        case TNFeInfNFeTranspModFrete.Item0:
                            s = "0=Emitente";
                            break;
                        case TNFeInfNFeTranspModFrete.Item1:

                            s = "1=Destinatário";
                            break;
                    }
                    drGeralEmitente["tpFrete"] = s;

                    if (NFeProc.NFe.infNFe.transp.transporta != null)
                    {
                        drGeralEmitente["transRazaoSocial"] = NFeProc.NFe.infNFe.transp.transporta.xNome;
                        if (NFeProc.NFe.infNFe.transp.transporta.Item != null)
                        {
                            s = NFeProc.NFe.infNFe.transp.transporta.Item;

                            drGeralEmitente["transCnpjCpf"] = (s.Trim().Length >= 14 ? QuaneVia.Conversao.StringToCNPJ(s) : QuaneVia.Conversao.StringToCPF(s));
                        }

                        drGeralEmitente["transEndr"] = NFeProc.NFe.infNFe.transp.transporta.xEnder;
                        drGeralEmitente["transCidade"] = NFeProc.NFe.infNFe.transp.transporta.xMun;
                        if (NFeProc.NFe.infNFe.transp.transporta.UFSpecified)
                            drGeralEmitente["transUF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.transp.transporta.UF);
                        drGeralEmitente["transIE"] = NFeProc.NFe.infNFe.transp.transporta.IE;
                    }

                    if (NFeProc.NFe.infNFe.transp.veicTransp != null)
                    {
                        drGeralEmitente["veicPlaca"] = NFeProc.NFe.infNFe.transp.veicTransp.placa;
                        drGeralEmitente["veicANTT"] = NFeProc.NFe.infNFe.transp.veicTransp.RNTC;
                        drGeralEmitente["veicUF"] = QuaneVia.Conversao.EnumToString(NFeProc.NFe.infNFe.transp.veicTransp.UF);
                    }
                    if (NFeProc.NFe.infNFe.transp.vol != null)
                    {
                        drGeralEmitente["transQtd"] = NFeProc.NFe.infNFe.transp.vol[0].qVol;
                        drGeralEmitente["transEspecie"] = NFeProc.NFe.infNFe.transp.vol[0].esp;
                        drGeralEmitente["transMarca"] = NFeProc.NFe.infNFe.transp.vol[0].marca;
                        drGeralEmitente["transNumero"] = NFeProc.NFe.infNFe.transp.vol[0].nVol;
                        drGeralEmitente["transPesoBruto"] = string.Format("{0:N3}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoB));
                        drGeralEmitente["transPesoLiquido"] = string.Format("{0:N3}", QuaneVia.Conversao.StringToDouble(NFeProc.NFe.infNFe.transp.vol[0].pesoL));
                    }
                }

                NFe.Tables["Transpor"].Rows.Add(drGeralEmitente);

                foreach (TNFeInfNFeDet ItensNFe in NFeProc.NFe.infNFe.det)
                {
                    drGeralEmitente = NFe.Tables["Item"].NewRow();
                    drGeralEmitente["SerieNF"] = 1;
                    drGeralEmitente["prodCod"] = ItensNFe.prod.cProd;
                    s = ItensNFe.prod.xProd;

                    drGeralEmitente["prodNCM"] = ItensNFe.prod.NCM;
                    drGeralEmitente["prodCFOP"] = ItensNFe.prod.CFOP;
                    drGeralEmitente["prodUnidade"] = ItensNFe.prod.uCom;
                    drGeralEmitente["prodQtd"] = string.Format("{0:N4}", QuaneVia.Conversao.StringToDouble(ItensNFe.prod.qCom));
                    drGeralEmitente["prodVlrUnitario"] = string.Format("{0:N4}", QuaneVia.Conversao.StringToDouble(ItensNFe.prod.vUnCom));
                    drGeralEmitente["prodVlrTotal"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(ItensNFe.prod.vProd));
                    drGeralEmitente["prodVlrDesconto"] = ItensNFe.prod.vDesc;
                    s0 = "";
                    s1 = "";
                    if (ItensNFe.imposto.ICMS != null)
                    {
                        if (ItensNFe.imposto.ICMS.Item != null)
                        {
                            if (ItensNFe.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS00))
                            {
                                s2 = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)ItensNFe.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                                drGeralEmitente["prodICMSCod"] = s2 + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS00)ItensNFe.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                                drGeralEmitente["prodICMSBC"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)ItensNFe.imposto.ICMS.Item).vBC));
                                drGeralEmitente["prodICMSVlrAliq"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)ItensNFe.imposto.ICMS.Item).pICMS));
                                drGeralEmitente["prodICMSVlr"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS00)ItensNFe.imposto.ICMS.Item).vICMS));
                            }
                            else if (ItensNFe.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS10))
                            {
                                s2 = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)ItensNFe.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                                drGeralEmitente["prodICMSCod"] = s2 + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS10)ItensNFe.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                                drGeralEmitente["prodICMSBC"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)ItensNFe.imposto.ICMS.Item).vBC));
                                drGeralEmitente["prodICMSVlrAliq"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)ItensNFe.imposto.ICMS.Item).pICMS));
                                drGeralEmitente["prodICMSVlr"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)ItensNFe.imposto.ICMS.Item).vICMS));
                                drGeralEmitente["prodIcmsVIVA"] = s1 = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)ItensNFe.imposto.ICMS.Item).vICMSST));
                                drGeralEmitente["prodIcmsBCVIVA"] = s0 = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS10)ItensNFe.imposto.ICMS.Item).vBCST));
                            }
                            else if (ItensNFe.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS20))
                            {
                                s2 = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)ItensNFe.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                                drGeralEmitente["prodICMSCod"] = s2 + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS20)ItensNFe.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                                drGeralEmitente["prodICMSBC"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)ItensNFe.imposto.ICMS.Item).vBC));
                                drGeralEmitente["prodICMSVlrAliq"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)ItensNFe.imposto.ICMS.Item).pICMS));
                                drGeralEmitente["prodICMSVlr"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS20)ItensNFe.imposto.ICMS.Item).vICMS));
                            }
                            else if (ItensNFe.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS30))
                            {
                                s2 = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)ItensNFe.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                                drGeralEmitente["prodICMSCod"] = s2 + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS30)ItensNFe.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                                drGeralEmitente["prodIcmsVIVA"] = s1 = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)ItensNFe.imposto.ICMS.Item).vICMSST));
                                drGeralEmitente["prodIcmsBCVIVA"] = s0 = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS30)ItensNFe.imposto.ICMS.Item).vBCST));
                            }
                            else if (ItensNFe.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS40))
                            {
                                s2 = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)ItensNFe.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                                drGeralEmitente["prodICMSCod"] = s2 + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS40)ItensNFe.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                            }
                            else if (ItensNFe.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS51))
                            {
                                s2 = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)ItensNFe.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                                drGeralEmitente["prodICMSCod"] = s2 + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS51)ItensNFe.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                                drGeralEmitente["prodICMSBC"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)ItensNFe.imposto.ICMS.Item).vBC));
                                drGeralEmitente["prodICMSVlrAliq"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)ItensNFe.imposto.ICMS.Item).pICMS));
                                drGeralEmitente["prodICMSVlr"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS51)ItensNFe.imposto.ICMS.Item).vICMS));
                            }
                            else if (ItensNFe.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS60))
                            {
                                s2 = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)ItensNFe.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                                drGeralEmitente["prodICMSCod"] = s2 + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS60)ItensNFe.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                                drGeralEmitente["prodIcmsVIVA"] = s1 = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)ItensNFe.imposto.ICMS.Item).vICMSST));
                                drGeralEmitente["prodIcmsBCVIVA"] = s0 = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS60)ItensNFe.imposto.ICMS.Item).vBCST));
                            }
                            else if (ItensNFe.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS70))
                            {
                                s2 = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)ItensNFe.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                                drGeralEmitente["prodICMSCod"] = s2 + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS70)ItensNFe.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                                drGeralEmitente["prodICMSBC"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)ItensNFe.imposto.ICMS.Item).vBC));
                                drGeralEmitente["prodICMSVlrAliq"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)ItensNFe.imposto.ICMS.Item).pICMS));
                                drGeralEmitente["prodICMSVlr"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)ItensNFe.imposto.ICMS.Item).vICMS));
                                drGeralEmitente["prodIcmsVIVA"] = s1 = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)ItensNFe.imposto.ICMS.Item).vICMSST));
                                drGeralEmitente["prodIcmsBCVIVA"] = s0 = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS70)ItensNFe.imposto.ICMS.Item).vBCST));
                            }
                            else if (ItensNFe.imposto.ICMS.Item.GetType() == typeof(TNFeInfNFeDetImpostoICMSICMS90))
                            {
                                s2 = QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)ItensNFe.imposto.ICMS.Item).orig, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                                drGeralEmitente["prodICMSCod"] = s2 + QuaneVia.Conversao.EnumToString(((TNFeInfNFeDetImpostoICMSICMS90)ItensNFe.imposto.ICMS.Item).CST, QuaneVia.Conversao.dropDownListTipoDado.TipoNumerico);
                                drGeralEmitente["prodICMSBC"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)ItensNFe.imposto.ICMS.Item).vBC));
                                drGeralEmitente["prodICMSVlrAliq"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)ItensNFe.imposto.ICMS.Item).pICMS));
                                drGeralEmitente["prodICMSVlr"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)ItensNFe.imposto.ICMS.Item).vICMS));
                                drGeralEmitente["prodIcmsVIVA"] = s1 = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)ItensNFe.imposto.ICMS.Item).vICMSST));
                                drGeralEmitente["prodIcmsBCVIVA"] = s0 = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoICMSICMS90)ItensNFe.imposto.ICMS.Item).vBCST));
                            }
                        }
                    }

                    if (ItensNFe.imposto.IPI != null && ItensNFe.imposto.IPI.Item != null && ItensNFe.imposto.IPI.Item.GetType() == typeof(TNFeInfNFeDetImpostoIPIIPITrib))
                    {
                        drGeralEmitente["prodIPIVlr"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)ItensNFe.imposto.IPI.Item).vIPI));
                        if (((TNFeInfNFeDetImpostoIPIIPITrib)ItensNFe.imposto.IPI.Item).ItemsElementName != null)
                        {
                            if (((TNFeInfNFeDetImpostoIPIIPITrib)ItensNFe.imposto.IPI.Item).ItemsElementName[0] == ItemsChoiceType.vBC)
                                drGeralEmitente["prodIPIBC"] = string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(((TNFeInfNFeDetImpostoIPIIPITrib)ItensNFe.imposto.IPI.Item).Items[0]));
                        }
                    }

                    if (s0 != "" && s1 != "")
                        if (s0 != "0,00" && s1 != "0,00")
                            s += " MVA: " + s0 + " NCM: " + s1;

                    if (ItensNFe.prod.vUnCom != ItensNFe.prod.vUnTrib)
                        s += " / Trib: " + string.Format("{0:N4}", QuaneVia.Conversao.StringToDouble(ItensNFe.prod.vUnTrib)) + "/" + ItensNFe.prod.uTrib;

                    if (ItensNFe.infAdProd != null)
                        if (ItensNFe.infAdProd.Trim() != "")
                            s += "  Inf. Ad. Prod.: " + ItensNFe.infAdProd.Replace("\r", " ");

                    if (ItensNFe.prod.Items != null)
                        if (ItensNFe.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdMed))
                        {
                            s6 = "";
                            string s7 = "";

                            foreach (TNFeInfNFeDetProdMed Medicamento in ItensNFe.prod.Items)
                            {
                                s6 += string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(Medicamento.vPMC)) + " ";
                                s7 += Medicamento.nLote + " ";
                                s += " Lote Medicamento: " + Medicamento.nLote + " / Quantidade: " + string.Format("{0:N3}", QuaneVia.Conversao.StringToDouble(Medicamento.qLote)) + " / Fabricação: " + QuaneVia.Conversao.DateTimeToString(Medicamento.dFab) + " / Validade: " + QuaneVia.Conversao.DateTimeToString(Medicamento.dVal) + " / PMC " + string.Format("{0:N2}", QuaneVia.Conversao.StringToDouble(Medicamento.vPMC));
                            }

                            drGeralEmitente["MedPMC"] = s6;
                            drGeralEmitente["MedLote"] = s7;
                        }

                    if (ItensNFe.prod.Items != null)
                        if (ItensNFe.prod.Items[0].GetType() == typeof(TNFeInfNFeDetProdVeicProd))
                        {
                            TNFeInfNFeDetProdVeicProd auto = (TNFeInfNFeDetProdVeicProd)ItensNFe.prod.Items[0];

                            string s8 = "";
                            string s9 = "";
                            switch (auto.condVeic)
                            {
                                case TNFeInfNFeDetProdVeicProdCondVeic.Acabado:
                                    s8 = "Acabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Inacabado:
                                    s8 = "Inacabado";
                                    break;
                                case TNFeInfNFeDetProdVeicProdCondVeic.Semiacabado:
                                    s8 = "Semiacabado";
                                    break;
                            }

                            switch (auto.tpOp)
                            {
                                case TNFeInfNFeDetProdVeicProdTpOp.Item0:
                                    s9 = "Concessionária";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item1:
                                    s9 = "Faturamento direto para consumidor final";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item2:
                                    s9 = "Faturamento direto para Grandes Consumidores";
                                    break;
                                case TNFeInfNFeDetProdVeicProdTpOp.Item3:
                                    s9 = "Outros";
                                    break;
                            }

                            s += " / Tipo de veículo: " + auto.tpVeic + " / Modelo: " + auto.cMod;
                            s += " / Ano Fab.: " + auto.anoFab + " / Ano Mod.: " + auto.anoMod;
                            s += " / Chassi: " + auto.chassi + " / Nº Motor: " + auto.nMotor;
                            s += " / Nº Série: " + auto.nSerie + " / " + auto.CMKG + "kg / Pot.: " + auto.pot + " / " + auto.CM3;
                            s += "c3 / Peso L.: " + auto.pesoL + " / Peso B.: " + auto.pesoB;
                            s += " / Comb.: " + auto.tpComb + " / Dist. E.: " + auto.dist;
                            s += " / Cod.: " + auto.cCor + " / " + auto.xCor;
                            s += " / Cond.: " + s8 + " / VIN: " + auto.VIN + " / Veículo: " + auto.tpVeic;
                            s += " / Esp.: " + auto.espVeic + " / Conc.: " + s9;
                            s += " / RENAVAM: " + auto.RENAVAM;
                        }

                    drGeralEmitente["prodObs"] = s;

                    NFe.Tables["Item"].Rows.Add(drGeralEmitente);
                }
            }
            catch (Exception ex)
            {
                QuaneVia.EvbeRen exSW = new QuaneVia.EvbeRen(ex.Message + " " + (ex.InnerException != null ? ex.InnerException.Message : ""));
                exSW.InformacaoSuporte = "Função: DacteNG.geraCTeDataSet() <br>";
                exSW.OqueAconteceu = "Não foi possível abrir os dados da NFe para impressão";
                exSW.AcaoUsuario = "Salve a nota e o evento e entre em contato com o suporte técnico";

                throw exSW;
            }

            return NFe;
        }
    }
}
