using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using EnotaNFe;
using EnotaNFe.Modelos.MSW;
using JalveTia.CIF;
using Modelos;
using QuaneVia;
using Xunit;

namespace Tests
{
    public class DanfeTests
    {
        static readonly string Proc310 = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "nfeProc310.xml"));

        // A note of layout 3.10, 2.00 or 1.10 made from data/nfeProc310.xml: the bare NFe, or the whole
        // nfeProc (which carries a cancellation event) when proc is set.
        internal static string Nota(string versao, string cnpj = "12345678000195", string tpNF = "1", string tpEmis = "1", bool proc = false, string tpEvento = "110111")
        {
            string x = Proc310.Replace("versao=\"3.10\"", "versao=\"" + versao + "\"")
                .Replace("<CNPJ>12345678000195</CNPJ><xNome>", "<CNPJ>" + cnpj + "</CNPJ><xNome>")
                .Replace("<tpNF>1</tpNF>", "<tpNF>" + tpNF + "</tpNF>").Replace("<tpEmis>1</tpEmis>", "<tpEmis>" + tpEmis + "</tpEmis>")
                .Replace("<tpEvento>110111</tpEvento>", "<tpEvento>" + tpEvento + "</tpEvento>");
            if (versao != "3.10")
                x = x.Replace("<dhEmi>2026-12-14T10:00:00-03:00</dhEmi>", "<dEmi>2026-12-14</dEmi>");
            if (proc)
                return x;
            int i = x.IndexOf("<NFe>"), j = x.IndexOf("</NFe>") + 6;
            return x.Substring(i, j - i).Replace("<NFe>", "<NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
        }

        static string Danfe(string xml)
        {
            return DacteTests.Texto(new DanfeIF().GeraDANFE(xml, new byte[] { 1, 2, 3 }, true, new TClienteWebR()));
        }

        [Fact]
        public void GeraDANFE_NfeProc310()
        {
            string texto = Danfe(Nota("3.10", proc: true));
            Assert.StartsWith("JalveTia.DORVOTIA.Padrao.DanfeParameter LogoInteiro: True[IdentificacaoNFe] 1 row", texto);
            Assert.Contains("Empresa_CNPJ: 12.345.678/0001-95; Empresa_IE: 111222333444; Empresa_Nome: EMITENTE EXEMPLO LTDA", texto);
            Assert.Contains("IdentificacaoNFe_Id: 3526 1212 3456 7800 0195 5500 1000 0012 3410 0001 2345", texto);
            Assert.Contains("CalculoICMS_ValorICMS: 336,93", texto);
            Assert.Contains("CalculoICMS_ValorTotalNota: 2.057,04", texto);
            Assert.Contains("Produto_Codigo: P001; Produto_NCM: 73181500; Produto_CFOP: 5102; Produto_Unidade: UN; Produto_Quantidade: 1.234,567; Produto_vUn: 1,50", texto);
            Assert.Contains("Produto_ValorICMS: 333,33; Produto_VIPI: 185,19", texto);
            Assert.Contains("Produto_Codigo: P002", texto);
        }

        [Fact]
        public void GeraDANFE_TClienteWeb()
        {
            var cliente = new TClienteWeb { NFe = new TProjetoNFe { Schema = new TSchema { NomeSchema = "PL_006s" } } };
            string texto = DacteTests.Texto(new DanfeIF().GeraDANFE(Nota("2.00"), null, false, cliente));
            Assert.Contains("Parameter LogoInteiro: False", texto);
            Assert.Contains("[infCabecalho] 1 row", texto);
            Assert.Contains("nomeempresa: EMITENTE EXEMPLO LTDA", texto);
        }

        // infNFe@versao picks the model, and so the overload of geraDanfeDataSet that fills its tables.
        [Theory]
        [InlineData("3.10", "[IdentificacaoNFe] 1 row")]
        [InlineData("2.00", "[infCabecalho] 1 row")]
        [InlineData("1.10", "[IdentificacaoEmitente] 1 row")]
        public void GeraDANFE_VersaoEscolheModelo(string versao, string tabela)
        {
            string texto = Danfe(Nota(versao));
            Assert.Contains(tabela, texto);
            Assert.Contains("EMITENTE EXEMPLO LTDA", texto);
            Assert.Contains("PARAFUSO SEXTAVADO", texto);
        }

        // An issuer root that names no layout folder gets the default pair, for exit and entry notes.
        [Theory]
        [InlineData("1")]
        [InlineData("0")]
        public void GeraDANFE_ParPadrao(string tpNF)
        {
            Assert.StartsWith("JalveTia.DORVOTIA.Padrao.Danfe", Danfe(Nota("3.10", tpNF: tpNF)));
        }

        // The print mode that lists the instalments on one line: landscape for 3.10, portrait for 2.00.
        [Theory]
        [InlineData("3.10", "2", "Cobranca_VencimentoColuna1: 1/1 1234-1 14/01/2027 2.057,04")]
        [InlineData("2.00", "1", "numeroindupl: 1234-1 14/01/2027 2.057,04")]
        public void GeraDANFE_ParcelasNumaLinha(string versao, string tpImp, string esperado)
        {
            Assert.Contains(esperado, Danfe(Nota(versao).Replace("<tpImp>1</tpImp>", "<tpImp>" + tpImp + "</tpImp>")));
        }

        // Only an entry note (tpNF 0) has its tpEmis set to VALIDA_TPNF (normal emission).
        [Theory]
        [InlineData("0", "IdentificacaoNFe_FormaEmissao: 1;")]
        [InlineData("1", "IdentificacaoNFe_FormaEmissao: 2;")]
        public void GeraDANFE_NotaDeEntradaTpEmis(string tpNF, string esperado)
        {
            Assert.Contains(esperado, Danfe(Nota("3.10", tpNF: tpNF, tpEmis: "2")));
        }

        [Fact]
        public void GeraDANFE_Erros()
        {
            var naoNota = Assert.Throws<EvbeRen>(() => Danfe("<cteProc><infNFe versao=\"3.10\"/></cteProc>"));
            Assert.Equal(DireitosAutorais.COD_ERRO_TIPO_XML, naoNota.Message);
            var naoCancelamento = Assert.Throws<EvbeRen>(() => Danfe(Nota("3.10", proc: true, tpEvento: "110110")));
            Assert.Equal(DireitosAutorais.COD_ERRO_EVENTO, naoCancelamento.Message);
            var cnpjCurto = Assert.Throws<EvbeRen>(() => Danfe(Nota("3.10", cnpj: "1234567")));
            Assert.Equal(DireitosAutorais.CodProce, cnpjCurto.Message);
            Assert.IsType<ArgumentOutOfRangeException>(cnpjCurto.InnerException);
        }
        // A customer layout's geraDanfeDataSet, called as DanfeIF calls it, on a note of each version;
        // every value it wrote, as text.
        static string[] Leiaute(string pasta, string versao, string schema)
        {
            object nfeProc = SerializacaoXml.Deserializa(Nota(versao, proc: true), new ConsultasSW(schema, TipoEvento.PadraoRetorno).NfeProc);
            var ds = (DataSet)typeof(DanfeIF).Assembly.GetType("JalveTia.DORVOTIA." + pasta + ".VallaTro")
                .InvokeMember("geraDanfeDataSet", BindingFlags.InvokeMethod, null, null, new object[] { nfeProc, new byte[] { 1 }, new TClienteWebR() });
            return ds.Tables.Cast<DataTable>().SelectMany(t => t.Rows.Cast<DataRow>()).SelectMany(r => r.ItemArray).Select(Convert.ToString).ToArray();
        }

        // Each folder fills its own dsDanfe from the note, for 3.10, 2.00 and 1.10: the issuer, the
        // first item's ICMS (PL_008d's own tax types), its quantity through the folder's number
        // formatter, and the key builder does not throw. ALSAREX and SELLETIX stop at the hidden
        // string table (README).
        [Theory]
        [InlineData("BRIMELIA")]
        [InlineData("DORNELOR")]
        [InlineData("GALRAVEX")]
        [InlineData("GALVEVEX")]
        [InlineData("GARNERIO")]
        [InlineData("JALBEZA")]
        [InlineData("RALLABEX")]
        [InlineData("TORTEMEX")]
        [InlineData("ZALNERO")]
        public void Leiaute_PreencheDataSet(string pasta)
        {
            foreach (var v in new[] { new[] { "3.10", "PL_008d" }, new[] { "2.00", "PL_006s" }, new[] { "1.10", "PL_005a" } })
            {
                string[] valores = Leiaute(pasta, v[0], v[1]);
                Assert.Contains(valores, x => x.Contains("EMITENTE EXEMPLO LTDA"));
                Assert.Contains("333,33", valores);
                Assert.Contains(valores, x => x.Contains("234,5"));
            }
        }

        // The contingency data flags own ICMS (1) and ST (2) from the totals, whatever the layout.
        [Fact]
        public void Leiaute_ChaveDeContingencia()
        {
            Assert.Contains(Leiaute("BRIMELIA", "1.10", "PL_005a"), x => x.Replace(" ", "").StartsWith("351123456780001950000000020570412"));
        }

        // An issuer whose CNPJ root is an 8-letter folder name gets that folder's report and layout;
        // any other root, letters or not, gets Padrao's.
        [Theory]
        [InlineData("BRIMELIA000195", "BRIMELIA")]
        [InlineData("DORNELOR000195", "DORNELOR")]
        [InlineData("GALRAVEX000195", "GALRAVEX")]
        [InlineData("GALVEVEX000195", "GALVEVEX")]
        [InlineData("GARNERIO000195", "GARNERIO")]
        [InlineData("RALLABEX000195", "RALLABEX")]
        [InlineData("TORTEMEX000195", "TORTEMEX")]
        [InlineData("AB12CD34000195", "Padrao")]
        public void GeraDANFE_RaizDoCnpjEscolheLeiaute(string cnpj, string pasta)
        {
            string texto = Danfe(Nota("3.10", cnpj: cnpj));
            Assert.StartsWith("JalveTia.DORVOTIA." + pasta + ".DanfeParameter LogoInteiro: True", texto);
            Assert.Contains("PARAFUSO SEXTAVADO", texto);
        }
    }
}
