/*
 * Drives DacteIF.GeraDACTE with CT-e documents built from one template and checks the text drawn
 * into the returned PDF. Cte sets the version attributes and the ICMS group. Texto decodes the
 * Base64 result and gathers the drawn strings, so the assertions look for labelled, formatted
 * values. Further tests cover a document without infCte and DacteNG's private CST mapping, which
 * is reached by reflection and run for every ICMS group in two layouts.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Modelos;
using QuaneVia;
using Xunit;
using ZentaLio.CIF;

namespace Tests
{
    public class DacteTests
    {
        /// <summary>
        /// The 44-digit key also forms the Id "CTe" + key, and the report prints it as eleven
        /// groups of four digits.
        /// </summary>
        const string Chave = "41140512345678000195570010000001231000001235";

        /// <summary>
        /// versao is written into cteProc, infCte and protCTe alike, and icms becomes the content
        /// of the ICMS element, so each test picks the tax group, e.g. an ICMS00 with CST and
        /// values.
        /// </summary>
        static string Cte(string versao, string icms) =>
            "<cteProc xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\"" + versao + "\"><CTe><infCte versao=\"" + versao + "\" Id=\"CTe" + Chave + "\">" +
            "<ide><CFOP>6352</CFOP><natOp>FRETE</natOp><mod>57</mod><serie>1</serie><nCT>123</nCT><dhEmi>2014-05-10T10:20:30</dhEmi>" +
            "<xMunIni>CURITIBA</xMunIni><UFIni>PR</UFIni><xMunFim>SAO PAULO</xMunFim><UFFim>SP</UFFim><toma03><toma>0</toma></toma03></ide>" +
            "<emit><CNPJ>12345678000195</CNPJ><IE>1234567890</IE><xNome>TRANSPORTADORA</xNome><enderEmit><xLgr>AV A</xLgr><nro>1</nro><xBairro>JARDIM</xBairro><xMun>CURITIBA</xMun><CEP>81000000</CEP><UF>PR</UF></enderEmit></emit>" +
            "<rem><CPF>12345678909</CPF><xNome>MARIA</xNome><enderReme><xLgr>RUA DAS FLORES</xLgr><nro>10</nro><xCpl>SALA 2</xCpl><xBairro>CENTRO</xBairro><xMun>CURITIBA</xMun><CEP>80010000</CEP><UF>PR</UF><xPais>BRASIL</xPais></enderReme><email>maria@example.com</email></rem>" +
            "<dest><CNPJ>98765432000198</CNPJ><IE>111222</IE><xNome>DESTINO SA</xNome><enderDest><xLgr>AV PAULISTA</xLgr><nro>2000</nro><xBairro>BELA VISTA</xBairro><xMun>SAO PAULO</xMun><CEP>01310200</CEP><UF>SP</UF></enderDest></dest>" +
            "<vPrest><vTPrest>1500.00</vTPrest><vRec>1500.00</vRec></vPrest><imp><ICMS>" + icms + "</ICMS></imp>" +
            "<infCTeNorm><infCarga><vCarga>25000.50</vCarga><proPred>ELETRONICOS</proPred></infCarga></infCTeNorm></infCte></CTe>" +
            "<protCTe versao=\"" + versao + "\"><infProt><dhRecbto>2014-05-10T10:21:00</dhRecbto><nProt>141140000000123</nProt></infProt></protCTe></cteProc>";

        // The text lines the report stand-in wrote into the PDF, joined back together.
        internal static string Texto(string base64)
        {
            // Code page 28591 (ISO-8859-1) maps every byte to exactly one char, so any PDF bytes
            // survive as a string.
            string pdf = Encoding.GetEncoding(28591).GetString(Convert.FromBase64String(base64));
            // Captures the operand of each "(...) Tj" text operator. The greedy (.*) stays within
            // one line because . skips newlines, and the captures are concatenated with no
            // separator, so an assertion can span several drawn lines.
            return string.Concat(Regex.Matches(pdf, @"\((.*)\) Tj").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void GeraDACTE_200()
        {
            // Passes logo bytes {1, 2}, null as the third argument and a TClienteWeb client.
            string texto = Texto(new DacteIF().GeraDACTE(Cte("2.00", "<ICMS00><CST>00</CST><vBC>1500.00</vBC><pICMS>12.00</pICMS><vICMS>180.00</vICMS></ICMS00>"),
                new byte[] { 1, 2 }, null, new TClienteWeb()));
            // The 14-digit CNPJ 12345678000195 is masked as 12.345.678/0001-95.
            Assert.Contains("emit_cnpj: 12.345.678/0001-95", texto);
            Assert.Contains("chave: 4114 0512 3456 7800 0195 5700 1000 0001 2310 0000 1235; protocolo: 141140000000123 10/05/2014 10:21:00", texto);
            // Decimals come out in Brazilian format: 1500.00 becomes 1.500,00, and 25000.50
            // becomes 25.000,50.
            Assert.Contains("vTPrest: 1.500,00", texto);
            Assert.Contains("ICMS: Exibir impostos; vBC: 1.500,00; pICMS: 12,00; vICMS: 180,00; proPred: ELETRONICOS; vCarga: 25.000,50", texto);
            // The sender's 11-digit CPF is masked as 123.456.789-09 under the cnpj label. The
            // address joins street, number and complement with commas and adds the district after
            // " - ". CEP 80010000 becomes 80.010-000.
            Assert.Contains("tipo: Remetente; ValorFrete: 0,00; xNome: MARIA; endereco: RUA DAS FLORES, 10, SALA 2 - CENTRO; municipio: CURITIBA; uf: PR; cep: 80.010-000; cnpj: 123.456.789-09", texto);
            // The recipient has no xCpl, so the address goes straight from number to district.
            Assert.Contains("endereco: AV PAULISTA, 2000 - BELA VISTA; municipio: SAO PAULO; uf: SP; cep: 01.310-200; cnpj: 98.765.432/0001-98", texto);
        }

        [Fact]
        public void GeraDACTE_104()
        {
            // For layout 1.04, ICMS45 with CST 51 prints a descriptive label instead of tax
            // values.
            string texto = Texto(new DacteIF().GeraDACTE(Cte("1.04", "<ICMS45><CST>51</CST></ICMS45>"), null, null, new TClienteWebR()));
            Assert.Contains("numero: 123", texto);
            Assert.Contains("ICMS: 51 - Diferido", texto);
        }

        [Fact]
        public void GeraDACTE_SemInfCte()
        {
            // When CTe holds no infCte, the error's message is the code "101".
            var e = Assert.Throws<EvbeRen>(() => new DacteIF().GeraDACTE("<cteProc xmlns=\"http://www.portalfiscal.inf.br/cte\"><CTe/></cteProc>", null, null, new TClienteWebR()));
            Assert.Equal("101", e.Message);
        }

        [Theory]
        [InlineData("ICMS00", "Item00", "Exibir impostos")]
        [InlineData("ICMS20", "Item20", "Exibir impostos")]
        [InlineData("ICMS45", "Item40", "40 - Isenta")]
        [InlineData("ICMS45", "Item41", "41 - Não tributada")]
        [InlineData("ICMS45", "Item51", "51 - Diferido")]
        [InlineData("ICMS60", "Item60", "")]
        [InlineData("ICMS90", "Item90", "Exibir impostos")]
        [InlineData("ICMSOutraUF", "Item90", "Exibir impostos")]
        [InlineData("ICMSSN", null, "Exibir impostos")]
        public void CST(string grupo, string cst, string rotulo)
        {
            // CST is private and static on DacteNG, so both the type and the method are found by
            // name through reflection.
            MethodInfo metodo = typeof(DacteIF).Assembly.GetType("ZentaLio.DORVOTIA.Padrao.DacteNG").GetMethod("CST", BindingFlags.NonPublic | BindingFlags.Static);
            // Every row must give the same label in both layouts, so the two model sets have to
            // map each group identically.
            foreach (string layout in new[] { "PL_CTe_104c", "PL_CTe_200a" })
            {
                // For example, ICMS45 under PL_CTe_200a resolves to
                // EnotaCTe.Modelos.MSEFAZ.PL_CTe_200a.TImpICMS45.
                Type tipo = typeof(TClienteWeb).Assembly.GetType("EnotaCTe.Modelos.MSEFAZ." + layout + ".TImp" + grupo);
                object icms = Activator.CreateInstance(tipo);
                // ICMSSN passes null and leaves CST unset. Otherwise Enum.Parse turns "Item40"
                // into the member of the property's own enum type.
                if (cst != null)
                    tipo.GetProperty("CST").SetValue(icms, Enum.Parse(tipo.GetProperty("CST").PropertyType, cst));
                // Worked cases: ICMS45 with Item41 gives "41 - Não tributada", while ICMS60 gives
                // an empty string.
                Assert.Equal(rotulo, metodo.Invoke(null, new[] { icms }));
            }
        }
    }
}
