/*
 * Checks that one sample nfeProc XML, written at layout versions 1.10, 2.00 and 3.10, deserializes
 * into the model type picked from a schema name, and that a value outside the layout is rejected.
 * Nota builds the XML and varies only the version attribute, the issue/exit date elements and the
 * emitter UF. Deserializa deserializes it into a dynamic model and asserts the fields whose access
 * path is the same in all three versions. Each version test then assigns the result to its own
 * TNfeProc and checks the shapes that differ, such as choice Items arrays, enum members and date
 * types.
 */
using System;
using EnotaNFe;
using EnotaNFe.Modelos.MSW;
using QuaneVia;
using Xunit;
using V1 = EnotaNFe.Modelos.MSEFAZ.PL_005a;
using V2 = EnotaNFe.Modelos.MSEFAZ.PL_006s;
using V3 = EnotaNFe.Modelos.MSEFAZ.PL_008d;

namespace Tests
{
    public class NFeModelosTests
    {
        // nfeProc de teste: dois itens (ICMS00 com IPI e veículo; ICMS40), uma duplicata, veículo de transporte.
        static string Nota(string versao, string datas, string ufEmit = "SP") =>
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?><nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + versao + "\"><NFe>" +
            "<infNFe versao=\"" + versao + "\" Id=\"NFe35140112345678000195550010000001231000001234\"><ide><cUF>35</cUF><cNF>00000123</cNF>" +
            "<natOp>VENDA</natOp><indPag>1</indPag><mod>55</mod><serie>1</serie><nNF>123</nNF>" + datas + "<tpNF>1</tpNF><tpImp>1</tpImp>" +
            "<tpEmis>1</tpEmis><tpAmb>2</tpAmb></ide><emit><CNPJ>12345678000195</CNPJ><xNome>EMITENTE LTDA</xNome><enderEmit><xLgr>RUA A</xLgr>" +
            "<nro>10</nro><xMun>SAO PAULO</xMun><UF>" + ufEmit + "</UF></enderEmit><IE>111</IE></emit><dest><CPF>12345678909</CPF><xNome>DEST</xNome>" +
            "<enderDest><xLgr>RUA B</xLgr><UF>RJ</UF></enderDest></dest>" +
            "<det nItem=\"1\"><prod><cProd>1</cProd><xProd>CARRO</xProd><CFOP>5102</CFOP><qCom>1.0000</qCom><vProd>100.00</vProd>" +
            "<veicProd><tpOp>1</tpOp><chassi>9BWZZZ377VT004251</chassi><VIN>N</VIN><condVeic>1</condVeic></veicProd></prod>" +
            "<imposto><ICMS><ICMS00><orig>0</orig><CST>00</CST><vBC>100.00</vBC><pICMS>18.00</pICMS><vICMS>18.00</vICMS></ICMS00></ICMS>" +
            "<IPI><cEnq>999</cEnq><IPITrib><CST>50</CST><vBC>100.00</vBC><pIPI>10.00</pIPI><vIPI>10.00</vIPI></IPITrib></IPI></imposto></det>" +
            "<det nItem=\"2\"><prod><cProd>2</cProd><xProd>PECA</xProd><CFOP>6403</CFOP><qCom>2.0000</qCom><vProd>20.00</vProd></prod>" +
            "<imposto><ICMS><ICMS40><orig>2</orig><CST>41</CST></ICMS40></ICMS></imposto></det>" +
            "<total><ICMSTot><vBC>100.00</vBC><vICMS>18.00</vICMS><vProd>120.00</vProd><vIPI>10.00</vIPI><vNF>130.00</vNF></ICMSTot></total>" +
            "<transp><modFrete>1</modFrete><veicTransp><placa>ABC1234</placa><UF>SP</UF></veicTransp></transp>" +
            "<cobr><dup><nDup>123-1</nDup><dVenc>2014-02-15</dVenc><vDup>130.00</vDup></dup></cobr></infNFe></NFe>" +
            "<protNFe versao=\"" + versao + "\"><infProt><dhRecbto>2014-01-15T10:05:00</dhRecbto><nProt>135140000000001</nProt></infProt></protNFe></nfeProc>";

        /// <summary>
        /// Date elements for layout 2.00, which adds the separate exit time hSaiEnt that the 1.10
        /// call leaves out, while 3.10 uses a single dhEmi with an offset instead.
        /// </summary>
        const string Datas2 = "<dEmi>2014-01-15</dEmi><dSaiEnt>2014-01-16</dSaiEnt><hSaiEnt>10:00:00</hSaiEnt>";

        // Como o DanfeIF: o modelo vem do nome do schema e é lido por dynamic.
        static dynamic Deserializa(string schema, string xml)
        {
            // The target type comes from the NfeProc of a ConsultasSW built for the schema name,
            // and the result is dynamic so the same member accesses bind at runtime on whichever
            // versioned type was produced.
            dynamic proc = SerializacaoXml.Deserializa(xml, new ConsultasSW(schema, TipoEvento.PadraoRetorno).NfeProc);
            dynamic inf = proc.NFe.infNFe;
            Assert.Equal("12345678", ((string)inf.emit.CNPJ).Substring(0, 8));
            Assert.Equal("35", Conversao.EnumToString(inf.ide.cUF));
            // The XML has tpImp 1 and tpNF 1, yet tpImp reads as 0 while tpNF is nonzero, so these
            // assertions pass only when tpImp's enum begins at the member for "1" and tpNF's enum
            // has a member before it.
            Assert.Equal(0, (int)inf.ide.tpImp);
            Assert.NotEqual(0, (int)inf.ide.tpNF);
            Assert.Equal("SP", Conversao.EnumToString(inf.emit.enderEmit.UF));
            // The recipient's CPF arrives in the choice property Item as a plain string rather
            // than in a CPF member.
            Assert.Equal("12345678909", inf.dest.Item);
            Assert.Equal(2, inf.det.Length);
            Assert.Equal("130.00", inf.total.ICMSTot.vNF);
            Assert.Equal("123-1", inf.cobr.dup[0].nDup);
            Assert.Equal("135140000000001", proc.protNFe.infProt.nProt);
            return proc;
        }

        [Fact]
        public void NFe110()
        {
            // Assigning the dynamic result to V1.TNfeProc converts it at runtime, so a model of
            // another version fails here instead of at a later field check.
            V1.TNfeProc p = Deserializa(DireitosAutorais.VERSAO_SCHEMA_BASE, Nota("1.10", "<dEmi>2014-01-15</dEmi><dSaiEnt>2014-01-16</dSaiEnt>"));
            var i = p.NFe.infNFe;
            Assert.True(i.ide.dSaiEntSpecified);
            // In this model the duplicate due date is a DateTime, whereas layout 2.00 keeps dEmi
            // as the raw string, as the next test shows.
            Assert.Equal(new DateTime(2014, 2, 15), i.cobr.dup[0].dVenc);
            Assert.Equal("18.00", ((V1.TNFeInfNFeDetImpostoICMSICMS00)i.det[0].imposto.ICMS.Item).vICMS);
            Assert.Equal(V1.TNFeInfNFeDetImpostoICMSICMS40CST.Item41, ((V1.TNFeInfNFeDetImpostoICMSICMS40)i.det[1].imposto.ICMS.Item).CST);
            var ipi = (V1.TNFeInfNFeDetImpostoIPIIPITrib)i.det[0].imposto.IPI.Item;
            // IPITrib holds its values as parallel Items and ItemsElementName arrays in document
            // order, so vBC sits at index 0 and pIPI at index 1.
            Assert.Equal(V1.ItemsChoiceType.pIPI, ipi.ItemsElementName[1]);
            Assert.Equal("10.00", ipi.Items[1]);
            Assert.Equal(V1.TNFeInfNFeDetProdVeicProdCondVeic.Acabado, ((V1.TNFeInfNFeDetProdVeicProd)i.det[0].prod.Items[0]).condVeic);
            Assert.Equal("ABC1234", i.transp.veicTransp.placa);
        }

        [Fact]
        public void NFe200()
        {
            // Under 2.00, ICMS and IPI are no longer named members of imposto but entries of its
            // Items array in element order, index 0 for ICMS and index 1 for IPI.
            V2.TNfeProc p = Deserializa(DireitosAutorais.SCHEMA_NT, Nota("2.00", Datas2));
            var i = p.NFe.infNFe;
            Assert.Equal("2014-01-15", i.ide.dEmi);
            // CFOP is an enum whose numeric value equals the code, so casting it to int yields
            // 6403.
            Assert.Equal(6403, (int)i.det[1].prod.CFOP);
            Assert.Equal("18.00", ((V2.TNFeInfNFeDetImpostoICMSICMS00)((V2.TNFeInfNFeDetImpostoICMS)i.det[0].imposto.Items[0]).Item).vICMS);
            Assert.Equal("2", Conversao.EnumToString(((V2.TNFeInfNFeDetImpostoICMSICMS40)((V2.TNFeInfNFeDetImpostoICMS)i.det[1].imposto.Items[0]).Item).orig));
            Assert.Equal("10.00", ((V2.TNFeInfNFeDetImpostoIPIIPITrib)((V2.TNFeInfNFeDetImpostoIPI)i.det[0].imposto.Items[1]).Item).vIPI);
            Assert.Equal(V2.TNFeInfNFeDetProdVeicProdTpOp.ConsignacaoPontoDistribuidor, ((V2.TNFeInfNFeDetProdVeicProd)i.det[0].prod.Items[0]).tpOp);
            // modFrete is not part of the transp choice, so veicTransp is the first entry at index
            // 0.
            Assert.Equal(V2.ItemsChoiceType5.veicTransp, i.transp.ItemsElementName[0]);
            Assert.Equal("ABC1234", ((V2.TVeiculo)i.transp.Items[0]).placa);
        }

        [Fact]
        public void NFe310()
        {
            // The 3.10 emission date keeps its UTC offset because dhEmi is read as text.
            V3.TNfeProc p = Deserializa(DireitosAutorais.SCHEMA_ATUAL, Nota("3.10", "<dhEmi>2015-01-15T10:00:00-02:00</dhEmi>"));
            var i = p.NFe.infNFe;
            Assert.Equal("2015-01-15T10:00:00-02:00", i.ide.dhEmi);
            // Value 1 maps to pagamentoAPrazo for indPag and to FOB for modFrete.
            Assert.Equal(V3.TNFeInfNFeIdeIndPag.pagamentoAPrazo, i.ide.indPag);
            Assert.Equal(V3.TNFeInfNFeTranspModFrete.FOB, i.transp.modFrete);
            Assert.IsType<V3.TNFeInfNFeDetImpostoICMSICMS40>(((V3.TNFeInfNFeDetImpostoICMS)i.det[1].imposto.Items[0]).Item);
            var ipi = (V3.TIpiIPITrib)((V3.TIpi)i.det[0].imposto.Items[1]).Item;
            Assert.Equal(V3.ItemsChoiceType.vBC, ipi.ItemsElementName[0]);
            Assert.Equal("9BWZZZ377VT004251", ((V3.TNFeInfNFeDetProdVeicProd)i.det[0].prod.Items[0]).chassi);
            Assert.Equal("ABC1234", ((V3.TVeiculo)i.transp.Items[0]).placa);
        }

        [Fact]
        public void ValorForaDoLeiauteRecusado()
        {
            // Raiz NFe (sem protocolo), como o DanfeIF a deserializa no modelo de NFeSW.
            string nota = Nota("2.00", Datas2, "XX");
            // fim is the position just past the 6 characters of "</NFe>", so the substring
            // starting at ini + 5 skips "<NFe>" and keeps the content through the closing tag.
            int ini = nota.IndexOf("<NFe>"), fim = nota.IndexOf("</NFe>") + 6;
            // The namespace was declared on nfeProc and inherited, so the new NFe root must
            // declare it itself.
            string nfe = "<NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\">" + nota.Substring(ini + 5, fim - ini - 5);
            // With the emitter UF set to "XX", a value the UF enum lacks, deserializing must throw
            // EvbeRen with the offending text in its output.
            var e = Assert.Throws<EvbeRen>(() => SerializacaoXml.Deserializa(nfe, new NFeSW("PL_006s").NFe));
            Assert.Contains("XX", e.ToString());
        }
    }
}
