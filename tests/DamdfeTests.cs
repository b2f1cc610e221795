/*
 * Tests DAMDFE generation from an MDF-e process document. Mdfe fills a fixed template with the
 * modal code, modal content, cargo unit and additional information. GeraDamdfe goes through
 * DamdfeIF and reads the PDF text with DacteTests.Texto. GeraDamdfeDataSet_Ramos deserializes the
 * document with SerializacaoXml and inspects the rows that DamdfeNG.geraDamdfeDataSet fills. The
 * error test checks EvbeRen's messages for a wrong root and for malformed XML.
 */
using System.Data;
using DamdfeSW.CIF;
using DamdfeSW.DORVOTIA.Padrao;
using EnotaMDFe.Modelos.MSEFAZ.PL_MDFe_100a;
using Modelos;
using QuaneVia;
using Xunit;

namespace Tests
{
    public class DamdfeTests
    {
        /// <summary>
        /// Road content with two drivers and one toll-voucher entry, so several report fields carry
        /// lists.
        /// </summary>
        const string Rodo = "<rodo><RNTRC>12345678</RNTRC><CIOT>123456789012</CIOT><veicTracao><placa>ABC1234</placa><tara>8000</tara>" +
            "<condutor><xNome>JOAO</xNome><CPF>12345678909</CPF></condutor><condutor><xNome>JOSE</xNome><CPF>98765432100</CPF></condutor></veicTracao>" +
            "<valePed><disp><CNPJForn>11222333000181</CNPJForn><CNPJPg>12345678000195</CNPJPg><nCompra>778899</nCompra></disp></valePed></rodo>";
        /// <summary>
        /// Both additional-information fields; the report joins them after their captions into
        /// CodigoBarraRodape.
        /// </summary>
        const string InfAdic = "<infAdic><infAdFisco>FISCO</infAdFisco><infCpl>COMPLEMENTO</infCpl></infAdic>";

        /// <summary>
        /// The assertions show cUnid "01" rendered as KG and "02" as TON, and infAdic may be empty
        /// to omit the group.
        /// </summary>
        static string Mdfe(string modal, string infModal, string cUnid, string infAdic) =>
            "<mdfeProc xmlns=\"http://www.portalfiscal.inf.br/mdfe\" versao=\"1.00\"><MDFe><infMDFe versao=\"1.00\" Id=\"MDFe41140512345678000195580010000000451000000457\">" +
            "<ide><tpAmb>2</tpAmb><mod>58</mod><serie>1</serie><nMDF>45</nMDF><modal>" + modal + "</modal><dhEmi>2014-05-10T10:20:30</dhEmi><procEmi>0</procEmi></ide>" +
            "<emit><CNPJ>12345678000195</CNPJ><IE>1234567890</IE><xNome>TRANSPORTADORA</xNome><enderEmit><xLgr>AV A</xLgr><nro>1</nro><xBairro>JARDIM</xBairro><xMun>CURITIBA</xMun><UF>PR</UF></enderEmit></emit>" +
            "<infModal versaoModal=\"1.00\">" + infModal + "</infModal><tot><qCTe>1</qCTe><vCarga>1234.50</vCarga><cUnid>" + cUnid + "</cUnid><qCarga>1200</qCarga></tot>" + infAdic +
            "</infMDFe></MDFe><protMDFe versao=\"1.00\"><infProt><dhRecbto>2014-05-10T10:21:00</dhRecbto><nProt>941140000000045</nProt></infProt></protMDFe></mdfeProc>";

        [Fact]
        public void GeraDamdfe()
        {
            string texto = DacteTests.Texto(new DamdfeIF().GeraDamdfe(Mdfe("1", Rodo, "01", InfAdic), null, null, new TClienteWeb()));
            Assert.Contains("emit_nome: TRANSPORTADORA; emit_cnpj: 12.345.678/0001-95", texto);
            Assert.Contains("mdfModelo: 58; mdfSerie: 1; mdfNumero: 45; dhEmi: 10/05/2014 10:20:30", texto);
            Assert.Contains("CodigoBarraRodape: Informações adicionais de interesse do Fisco: FISCOInformações complementares de interesse do contribuinte: COMPLEMENTO", texto);
            Assert.Contains("mdfCodBarra: 4114 0512 3456 7800 0195 5800 1000 0000 4510 0000 0457; mdfProtocolo: 941140000000045 10/05/2014 10:21:00", texto);
            // As asserted, EmitenteNomeFantasia carries the modal code 1, and
            // EmitenteEnderecoCompleto carries the fixed "NÃO INFORMADO".
            Assert.Contains("EmitenteNomeFantasia: 1; EmitenteEnderecoCompleto: NÃO INFORMADO", texto);
            // EmitenteEnderecoCEP holds vCarga 1234.50 formatted as 1.234,50, and
            // EmitenteEnderecoUF holds the unit for cUnid 01, KG.
            Assert.Contains("EmitenteEnderecoCEP: 1.234,50; EmitenteEnderecoUF: KG", texto);
            // List values end with " | " after each entry. One disp entry gives the supplier CNPJ
            // "11.222.333/0001-81 | ", the payer CNPJ and the purchase number 778899 in the next
            // columns.
            Assert.Contains("RodoPlaca: ABC1234; RodoVeicTracaoPlaca: 11.222.333/0001-81 | ; RodoVeicTracaoRenavam: 12.345.678/0001-95 | ; RodoVeicTracaoTara: 778899 | ", texto);
            // Two drivers give "JOAO | JOSE | ", and each CPF is masked in the same order.
            Assert.Contains("emit_nome: JOAO | JOSE | ; RodoCondutorCPF: 123.456.789-09 | 987.654.321-00 | ", texto);
        }

        [Fact]
        public void GeraDamdfeDataSet_Ramos()
        {
            // Not road: no dadosModal row; tonnes; no infAdic.
            var proc = (mdfeProc)SerializacaoXml.Deserializa(Mdfe("2", "<aereo><nac>1</nac></aereo>", "02", ""), new mdfeProc());
            // For modal 2 (air), the dadosModal table exists but has no rows, cUnid 02 maps to
            // TON, and the empty infAdic leaves CodigoBarraRodape as DBNull.
            DataSet ds = DamdfeNG.geraDamdfeDataSet(proc, null, new TClienteWebR());
            Assert.Equal(0, ds.Tables["dadosModal"].Rows.Count);
            Assert.Equal("TON", ds.Tables["dadosEmitente"].Rows[0]["EmitenteEnderecoUF"]);
            Assert.True(ds.Tables["IdentificacaoMDFe"].Rows[0].IsNull("CodigoBarraRodape"));

            // An owner's RNTRC takes the CIOT column.
            proc = (mdfeProc)SerializacaoXml.Deserializa(Mdfe("1", Rodo.Replace("<condutor>", "<prop><RNTRC>87654321</RNTRC></prop><condutor>"), "01", ""), new mdfeProc());
            // That RNTRC, 87654321, lands in RodoCIOT in place of the CIOT, and a null client is
            // accepted here.
            Assert.Equal("87654321", DamdfeNG.geraDamdfeDataSet(proc, null, null).Tables["dadosModal"].Rows[0]["RodoCIOT"]);
        }

        [Fact]
        public void GeraDamdfe_Erros()
        {
            // A well-formed document with a cteProc root fails with a message beginning "Erro:".
            var e = Assert.Throws<EvbeRen>(() => new DamdfeIF().GeraDamdfe("<cteProc xmlns=\"http://www.portalfiscal.inf.br/cte\"/>", null, null, new TClienteWebR()));
            Assert.StartsWith("Erro:", e.Message);
            // Unterminated XML gives the fixed message "Erro ao gerar o DAMDFE", with
            // OqueAconteceu naming DamdfeSW.dll.
            e = Assert.Throws<EvbeRen>(() => new DamdfeIF().GeraDamdfe("<mdfeProc", null, null, new TClienteWebR()));
            Assert.Equal("Erro ao gerar o DAMDFE", e.Message);
            Assert.Equal("DamdfeSW.dll", e.OqueAconteceu);
        }
    }
}
