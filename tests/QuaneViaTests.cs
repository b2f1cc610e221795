/*
 * Checks the QuaneVia helpers: formatting of documents, numbers and dates; enum conversion driven
 * by XmlEnum and Description attributes; Brazilian document and registration checks; XSD
 * validation; XML and binary serialization; error messages built around EvbeRen; and Web Forms
 * helpers. Every test runs under pt-BR culture, so expected numbers use comma decimals and dot
 * thousands. TipoTeste and Pessoa are small sample types that the conversions and serializers work
 * on.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Serialization;
using QuaneVia;
using Xunit;

namespace Tests
{
    /// <summary>
    /// XmlEnum gives each member its Value text ("00", "01"). Description holds ';'-separated
    /// parts, the name at index 0 and a letter at index 1, which the index-based lookups read.
    /// </summary>
    public enum TipoTeste
    {
        [XmlEnum("00"), Description("Normal;N")] Normal,
        [XmlEnum("01"), Description("Contingencia;C")] Contingencia
    }

    /// <summary>
    /// Serializable so SerializacaoBinario can round-trip it. Its public fields let XmlSerializer
    /// write Nome and then Idade.
    /// </summary>
    [Serializable]
    public class Pessoa
    {
        public string Nome;
        public int Idade;
    }

    public class QuaneViaTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the culture is set on the running thread
        /// before each one.
        /// </summary>
        public QuaneViaTests()
        {
            // The code expects the ERP machines' culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
        }

        [Fact]
        public void FormataDocumentos()
        {
            Assert.Equal("12.345.678/0001-95", Conversao.StringToCNPJ("12345678000195"));
            Assert.Equal("123.456.789-09", Conversao.StringToCPF("12345678909"));
            Assert.Equal("01.310-100", Conversao.StringToCEP("01310100"));
            // Eleven digits get a five-digit prefix after the area code; ten digits get a
            // four-digit one.
            Assert.Equal("(11) 98765-4321", Conversao.StringToTelefone("11987654321"));
            Assert.Equal("(11) 3456-7890", Conversao.StringToTelefone("1134567890"));
            // Null input gives an empty string rather than throwing.
            Assert.Equal("", Conversao.StringToCNPJ(null));
            // Mended: the mask's dots came out as the culture's decimal comma.
            Assert.Equal("123.456.789-09", Conversao.FormatarCpfCnpj("12345678909"));
            Assert.Equal("12.345.678/0001-95", Conversao.FormatarCpfCnpj("12345678000195"));
        }

        [Fact]
        public void FormataNumerosEDatas()
        {
            // "1234.56" parses to 1234.56 even under pt-BR, and text that is not a number gives 0
            // rather than an exception.
            Assert.Equal(1234.56, Conversao.StringToDouble("1234.56"));
            Assert.Equal(0, Conversao.StringToDouble("abc"));
            Assert.Equal("1.234,5", Conversao.DecimalObjectToDecimalInterface("1234.5"));
            // The output follows pt-BR formatting, so 1.234,5678 rounded to 2 places gives
            // 1.234,57.
            Assert.Equal("1.234,57", Conversao.DecimalStringToRoundedDecimalString("1.234,5678", 2, 2));
            Assert.Equal("2024-03-05T14:07:09", Conversao.DateTimeToStringNFe(new DateTime(2024, 3, 5, 14, 7, 9)));
            Assert.Equal(new DateTime(2024, 3, 5), Conversao.StringToDateTime(Conversao.DateTimeToString(new DateTime(2024, 3, 5))));
            // FF in base 16 is 255, which in base 2 is 11111111.
            Assert.Equal("11111111", Conversao.ConverteBase(16, 2, "FF"));
            // Mended: message and parameter name were swapped.
            ArgumentException e = Assert.Throws<ArgumentException>(() => Conversao.ConverteBase(1, 2, "FF"));
            Assert.Equal("from base", e.ParamName);
            Assert.Equal("valor", Assert.Throws<ArgumentOutOfRangeException>(() => Conversao.ConverteBase(16, 2, "ff")).ParamName);
        }

        [Fact]
        public void ConverteEnums()
        {
            // Text gives the member name and Value gives the XmlEnum text. An enum without
            // XmlEnum, such as FileAccess, falls back to its number (Read is 1), and the default
            // kind is Value.
            Assert.Equal("Contingencia", Conversao.EnumToString(TipoTeste.Contingencia, Conversao.dropDownListTipoDado.Text));
            Assert.Equal("01", Conversao.EnumToString(TipoTeste.Contingencia, Conversao.dropDownListTipoDado.Value));
            Assert.Equal("1", Conversao.EnumToString(FileAccess.Read, Conversao.dropDownListTipoDado.Value));
            Assert.Equal("00", Conversao.EnumToString(TipoTeste.Normal));
            // Matching trims the input and ignores case, comparing against the Description text;
            // for FileAccess it compares against the member name.
            Assert.Equal(TipoTeste.Contingencia, Geral.getEnumByItemValue(TipoTeste.Normal, " contingencia;c "));
            Assert.Equal(FileAccess.Write, Geral.getEnumByItemValue(FileAccess.Read, "write"));
            Assert.Equal("C", Geral.getEnumDescription(TipoTeste.Contingencia, 1));
            Assert.Equal(TipoTeste.Contingencia, Geral.getEnumByDescription("c", 1, TipoTeste.Normal));
        }

        [Fact]
        public void ValidaDocumentos()
        {
            Assert.True(Validacao.isCpf("529.982.247-25"));
            // Changing only the last digit of a valid CPF or CNPJ makes it fail.
            Assert.False(Validacao.isCpf("529.982.247-24"));
            Assert.True(Validacao.isCnpj("11.222.333/0001-81"));
            Assert.False(Validacao.isCnpj("11.222.333/0001-82"));
            Assert.True(Validacao.isEmail("fulano@empresa.com.br"));
            Assert.False(Validacao.isEmail("fulano@"));
            Assert.True(Validacao.isNumero("a1"));
            Assert.True(Validacao.isDateTime("05/03/2024"));
            Assert.False(Validacao.isDateTime("04/03/2024", "05/03/2024"));
            // ISENTO is accepted for SP, and an unknown state code rejects the number.
            Assert.True(Validacao.isIE("ISENTO", "SP"));
            Assert.False(Validacao.isIE("240000048", "XX"));
        }

        [Fact]
        public void ValidaRegrasMendadas()
        {
            // Official example registrations; each failed before its slip was mended.
            string[,] ies = { { "0730000100109", "DF" }, { "159999995", "PA" }, { "200400401", "RN" }, { "29010227836", "TO" },
                { "240066281", "RR" }, { "2243658792", "RS" }, { "110042490114", "SP" }, { "1234567850", "PR" },
                { "012345679", "PI" }, { "101625213", "RO" }, { "271234563", "SE" }, { "032141840", "PE" }, { "240000048", "AL" } };
            for (int i = 0; i < ies.GetLength(0); i++)
            {
                // The state code is the assertion message, so a failure names the state.
                Assert.True(Validacao.isIE(ies[i, 0], ies[i, 1]), ies[i, 1]);
                // Replaces only the last digit, with '9', or with '0' when it already was '9'. For
                // example, 240000048 becomes 240000049, so every valid registration gets a failing
                // twin.
                string errado = ies[i, 0].Substring(0, ies[i, 0].Length - 1) + (ies[i, 0][ies[i, 0].Length - 1] == '9' ? "0" : "9");
                Assert.False(Validacao.isIE(errado, ies[i, 1]), ies[i, 1] + " " + errado);
            }
            // Both 8- and 13-digit codes are accepted. A wrong last digit or a letter makes the
            // check fail.
            Assert.True(Validacao.isEanGtin("96385074"));
            Assert.True(Validacao.isEanGtin("7891000315507"));
            Assert.False(Validacao.isEanGtin("7891000315508"));
            Assert.False(Validacao.isEanGtin("78910003155a7"));
            Assert.True(Validacao.isInteiroPositivo("123"));
            Assert.False(Validacao.isInteiroPositivo("abc"));
            // A negative number does not count as a positive integer.
            Assert.False(Validacao.isInteiroPositivo("-5"));
        }

        [Fact]
        public void ValidaXmlContraXsd()
        {
            string xsd = Path.GetTempFileName();
            File.WriteAllText(xsd, "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"Pessoa\"><xs:complexType><xs:sequence>"
                + "<xs:element name=\"Nome\" type=\"xs:string\"/><xs:element name=\"Idade\" type=\"xs:int\"/></xs:sequence></xs:complexType></xs:element></xs:schema>");
            // The finally block removes the temp schema even when an assertion fails.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml("<Pessoa><Nome>Ana</Nome><Idade>30</Idade></Pessoa>");
                ValidacaoXml.ValidarXml(doc, xsd);
                // With true, the overload returns null for a valid document. Once Idade is not an
                // int, both overloads throw EvbeRen with "Erro de validação" in the message.
                Assert.Null(ValidacaoXml.ValidarXml(doc, xsd, true));
                doc.LoadXml("<Pessoa><Nome>Ana</Nome><Idade>x</Idade></Pessoa>");
                Assert.Contains("Erro de validação", Assert.Throws<EvbeRen>(() => ValidacaoXml.ValidarXml(doc, xsd)).Message);
                Assert.Contains("Erro de validação", Assert.Throws<EvbeRen>(() => ValidacaoXml.ValidarXml(doc, xsd, true)).Message);
            }
            finally { File.Delete(xsd); }
        }

        [Fact]
        public void SerializaXmlEBinario()
        {
            Pessoa p = new Pessoa { Nome = "Ana", Idade = 30 };
            string xml = SerializacaoXml.Serializa(p);
            Assert.Contains("<Pessoa><Nome>Ana</Nome><Idade>30</Idade></Pessoa>", xml);
            // The output carries no xsi namespace declaration.
            Assert.DoesNotContain("xmlns:xsi", xml);
            Assert.Equal(30, ((Pessoa)SerializacaoXml.Deserializa(xml, new Pessoa())).Idade);
            // XML with another root element throws EvbeRen instead of returning an object.
            Assert.Throws<EvbeRen>(() => SerializacaoXml.Deserializa("<Outro/>", new Pessoa()));
            Assert.Equal("Ana", ((Pessoa)SerializacaoBinario.Deserializa(SerializacaoBinario.Serializa(p))).Nome);
        }

        [Fact]
        public void FormataMensagensDeErro()
        {
            EvbeRen ev = new EvbeRen("Falhou", new Exception("interna"), "O que", "Acao", "Suporte");
            // The message and the three detail parts are joined, each followed by a blank line
            // (\r\n\r\n).
            Assert.Equal("Falhou\r\n\r\nO que\r\n\r\nAcao\r\n\r\nSuporte\r\n\r\n", ev.getErrorMessage());
            // When detail parts are present the main message is left out, and each part is
            // followed by a space. When all parts are empty, only the message is used.
            Assert.Equal("O que Acao Suporte ", Geral.getMensagemException(ev));
            Assert.Equal("Falhou ", Geral.getMensagemException(new EvbeRen("Falhou", null, "", "", "")));
            // The static EvbeRen version also appends the inner exception's message after "
            // Detalhe: ".
            Assert.Equal("O que Acao Suporte  Detalhe: interna ", EvbeRen.getMensagemException(ev));
            string detalhes = Geral.getMensagemDetalhesFormatadaFromEvbeRen(ev);
            Assert.Contains("[InnerException]", detalhes);
            Assert.Contains("interna", detalhes);
            // The detail sections must appear in the order Source, Name, Err.
            Assert.True(detalhes.IndexOf("[Source]") < detalhes.IndexOf("[Name]") && detalhes.IndexOf("[Name]") < detalhes.IndexOf("[Err]"));
            Assert.Contains("Exception = Exception: Suporte; TypeExceptionError: O que; TypeException: Acao; Mensagem: Falhou", Geral.getMensagemEvbeRen(ev));
            // Error XML is parsed back: Dsc_mensagem becomes Message and Ide_execucao becomes
            // InformacaoSuporte.
            EvbeRen lido = Geral.getEvbeRenMensagem("<Erro><Ide_execucao>7</Ide_execucao><Dsc_erro>E1</Dsc_erro><Dsc_mensagem>M1</Dsc_mensagem></Erro>");
            Assert.Equal("M1", lido.Message);
            Assert.Equal("7", lido.InformacaoSuporte);
            // Text with the EvbeRen prefix that is not XML ends in getEvbeRenMensagemStackTrace.
            Assert.Contains("[Err]", Geral.getMensagemFormatadaFromException(new Exception("EvbeRen: {quebrado")));
            // A web server's error page as the message is formatted, not expanded again and again.
            Assert.Contains("Erro 500", new EvbeRen("<!DOCTYPE html><html><body>Erro 500<br></body></html>").getMensagemFormatadaFromEvbeRen());
        }

        [Fact]
        public void AjudantesWebForms()
        {
            PlaceHolder ph = new PlaceHolder();
            // An Alerta MessageBox renders the image from diretorioImagens and arquivoImagemAlerta
            // first, then the text.
            new MessageBox { tipo = "Alerta", mensagem = "Cuidado", diretorioImagens = "img", arquivoImagemAlerta = "a.png" }.montaPagina(ph);
            StringWriter sw = new StringWriter();
            ph.RenderControl(new HtmlTextWriter(sw));
            Assert.StartsWith("<img hspace=\"5\" src=\"img/a.png\"", sw.ToString());
            Assert.Contains("Cuidado", sw.ToString());

            DropDownList ddl = new DropDownList();
            ddl.Items.Add(new ListItem("Normal", "00"));
            ddl.Items.Add(new ListItem("Contingencia", "01"));
            // Index lookups by XmlEnum value and by item text both find index 1, and the item's
            // Value "01" converts to 1.
            Assert.Equal(1, Conversao.EnumToDropDownListIndex(TipoTeste.Contingencia, ddl, Conversao.dropDownListTipoDado.Value));
            Assert.Equal(1, Conversao.StringToDropDownListIndex("Contingencia", ddl, Conversao.dropDownListTipoDado.Text));
            Assert.Equal(1, Conversao.DropDownListToInteger(ddl.Items[1], Conversao.dropDownListTipoDado.Value));
            Assert.Equal("Normal", Conversao.DropDownListToString(ddl.Items[0], Conversao.dropDownListTipoDado.Text));
            // The ListItem overload of getEnumByItemValue resolves to the same member as the
            // string overload.
            Assert.Equal(TipoTeste.Contingencia, Geral.getEnumByItemValue(TipoTeste.Normal, new ListItem("Contingencia;C", "01")));
        }
    }
}
