using System;
using QuaneVia;
using Xunit;

namespace Tests
{
    public class QuaneViaTests
    {
        [Fact]
        public void FormataDocumentos()
        {
            Assert.Equal("12.345.678/0001-95", Conversao.StringToCNPJ("12345678000195"));
        }
    }
}
