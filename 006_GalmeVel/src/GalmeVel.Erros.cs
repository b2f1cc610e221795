/*
 * Provides error and parsing helpers for the GalmeVel partial class. Exceptions become the
 * standard error XML through RespostaPadraoErro, a layout version string becomes a
 * versaoSchemaSEFAZ member, the printer configuration becomes XML, and the digits of an access key
 * get their check digit.
 */
using System;
using QuaneVia;

namespace GalmeVel
{
    public partial class GalmeVel
    {
        private enum versaoSchemaSEFAZ { v200, v201, v202, v300, v310, v400, v401 }

        private string retornoErro(EvbeRen ex)
        {
            return RespostaPadraoErro.obterXmlErroSW(ex);
        }

        /// <summary>
        /// Only ex's message and inner exception go into the new EvbeRen, not ex itself. An EvbeRen
        /// argument binds to the more specific overload above instead.
        /// </summary>
        private string retornoErro(Exception ex)
        {
            return RespostaPadraoErro.obterXmlErroSW(new EvbeRen(ex.Message, ex.InnerException));
        }

        private EvbeRen adicionarInfoException(string info, Exception ex)
        {
            return new EvbeRen(info, ex);
        }

        private string tratarExeption(Exception ex)
        {
            return EvbeRen.obterMsgExceptions(ex);
        }

        /// <summary>Versão do leiaute ("4.00" dá v400); outra versão não é tratada.</summary>
        private versaoSchemaSEFAZ verificarVersaoSchemaSEFAZ(string cabecalho)
        {
            versaoSchemaSEFAZ versao;
            // "4.00" becomes "v400" and parses to v400. "4.0" gives "v40" and null gives "v"; both
            // fail to parse and throw. IsDefined rejects any parsed value outside the seven
            // members.
            if (!Enum.TryParse("v" + (cabecalho ?? "").Replace(".", ""), out versao) || !Enum.IsDefined(typeof(versaoSchemaSEFAZ), versao))
                throw new EvbeRen("Versão não tratada: " + cabecalho + "; Contate o suporte");
            return versao;
        }

        /// <summary>A configuração da impressora iniciada, em XML (com os dados da marca, cujo xsi:type pede o xmlns:xsi).</summary>
        private static string setDanfeConfigImpressao(DanfeNFCe.Modelos.printerConfiguracao config)
        {
            return SerializacaoXml.Serializa(config, System.Text.Encoding.UTF8, false, new Type[] { config.configuracao.GetType() });
        }

        /// <summary>Dígito verificador (módulo 11, pesos 2 a 9) dos 43 dígitos da chave de acesso.</summary>
        private int calcularDigitoVerificador(string chave)
        {
            int soma = 0, peso = 2;
            for (int i = chave.Length - 1; i >= 0; i--)
            {
                // Example "261": 1×2 + 6×3 + 2×4 = 28, 28 % 11 = 6, so the digit is 11 − 6 = 5. A
                // remainder of 0 or 1 gives 0.
                soma += (chave[i] - '0') * peso;
                peso = peso == 9 ? 2 : peso + 1;
            }
            int resto = soma % 11;
            return resto < 2 ? 0 : 11 - resto;
        }
    }

    internal static class Alinhamento
    {
        public static string pulaLinha()
        {
            return Environment.NewLine;
        }
    }

    internal static class Util
    {
        public static System.Xml.XmlDocument getNewXmlDocument()
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // With no resolver, loading never fetches external DTDs or entities that the XML
            // refers to.
            doc.XmlResolver = null;
            return doc;
        }

        public static bool StrVazia(string valor)
        {
            return string.IsNullOrWhiteSpace(valor);
        }
    }

    internal static class Strings
    {
        public static bool Igual(string valor, string outro)
        {
            return string.Equals(valor, outro);
        }
    }

    internal static class Excecoes
    {
        public static string AvaliarExcecao(EvbeRen ex)
        {
            return RespostaPadraoErro.obterXmlErroSW(ex);
        }
    }
}
