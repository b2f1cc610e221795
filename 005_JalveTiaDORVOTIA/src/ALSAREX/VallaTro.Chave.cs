/*
 * Builds a key string by reading nested members of an input object through reflection, joining
 * seven text fields and appending a modulo-11 check digit. GeraChave does all the work and reaches
 * the input only through the three reflection helpers below it, with every member and method name
 * taken from an A.b.au call. Failures while reading the fields or while computing the digit are
 * wrapped in EvbeRen and rethrown.
 */
using System;
using System.Linq;
using System.Text;
using System.Security;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using A = Agente007;

using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Configuration.Assemblies;
using System.Runtime.Versioning;
using System.Runtime;
using System.Reflection;
using System.Runtime.CompilerServices;

using QuaneVia;
using Modelos;

namespace JalveTia.DORVOTIA.ALSAREX
{
    public partial class VallaTro
    {
        /// <summary>
        /// Returns the concatenated fields followed by one check digit, so the result is one
        /// character longer than the joined fields.
        /// </summary>
        private static String GeraChave(object e)
        {
            String campo1 = null;
            String campo2 = null;
            String campo3 = null;
            String campo4 = null;
            String campo5 = null;
            String campo6 = null;
            String campo7 = null;
            String chave;
            int[] pesos;
            int soma;
            int resto;
            int digito;
            String retorno;

            try
            {
                // The value is converted by QuaneVia.Conversao with type option 1, and the result
                // is passed to a static string method.
                campo1 = (String)ChamaEstatico(typeof(string), A.b.au(4842), A.b.au(4855), ChamaEstatico(typeof(QuaneVia.Conversao), A.b.au(350), LeMembro(LeMembro(LeMembro(e, A.b.au(395)), A.b.au(388)), A.b.au(4870)), (QuaneVia.Conversao.dropDownListTipoDado)1));
                campo2 = (String)ChamaEstatico(typeof(QuaneVia.Conversao), A.b.au(350), LeMembro(LeMembro(LeMembro(e, A.b.au(395)), A.b.au(388)), A.b.au(375)), (QuaneVia.Conversao.dropDownListTipoDado)1);
                // This uses the same method name and arguments as the last step of campo4, with
                // width-like argument 14 and '0'; campo7 uses that name with 2 instead.
                campo3 = (String)ChamaMetodo(LeMembro(LeMembro(LeMembro(e, A.b.au(395)), A.b.au(4892)), A.b.au(1218)), A.b.au(4877), 14, '0');
                campo4 = (String)ChamaMetodo(ChamaMetodo(LeMembro(LeMembro(LeMembro(LeMembro(e, A.b.au(395)), A.b.au(4931)), A.b.au(4916)), A.b.au(2253)), A.b.au(4901), A.b.au(1935), ""), A.b.au(4877), 14, '0');
                // campo5 and campo6 each yield one of two fixed values, depending on whether their
                // member equals the same comparison value.
                campo5 = ((String)LeMembro(LeMembro(LeMembro(LeMembro(e, A.b.au(395)), A.b.au(4931)), A.b.au(4916)), A.b.au(2158)) == A.b.au(4942)) ? A.b.au(408) : A.b.au(459);
                campo6 = ((String)LeMembro(LeMembro(LeMembro(LeMembro(e, A.b.au(395)), A.b.au(4931)), A.b.au(4916)), A.b.au(2180)) == A.b.au(4942)) ? A.b.au(408) : A.b.au(459);

                // If the first member path or its conversion throws, a second member name is
                // tried. If that also fails, the outer catch wraps the error.
                try
                {
                    campo7 = (String)ChamaMetodo(ChamaMetodo(LeMembro(ChamaEstatico(typeof(System.Convert), A.b.au(4975), LeMembro(LeMembro(LeMembro(e, A.b.au(395)), A.b.au(388)), A.b.au(2015))), A.b.au(4968)), A.b.au(4951)), A.b.au(4877), 2, '0');
                }
                catch
                {
                    campo7 = (String)ChamaMetodo(ChamaMetodo(LeMembro(ChamaEstatico(typeof(System.Convert), A.b.au(4975), LeMembro(LeMembro(LeMembro(e, A.b.au(395)), A.b.au(388)), A.b.au(4996))), A.b.au(4968)), A.b.au(4951)), A.b.au(4877), 2, '0');
                }
            }
            catch (Exception exc)
            {
                // The third argument differs from the one in the second catch, so the two stages
                // raise distinguishable errors that keep the original exception as inner.
                EvbeRen _EvbeRen = new EvbeRen(exc.Message, exc, A.b.au(5007), A.b.au(5088), "");
                throw _EvbeRen;
            }

            try
            {
                chave = String.Concat(new String[] { campo1, campo2, campo3, campo4, campo5, campo6, campo7 });
                pesos = new int[] { 2, 3, 4, 5, 6, 7, 8, 9 };
                soma = 0;

                /* Modulo 11 sobre as posicoes 34 a 0 */
                for (int posicao = 34, indicePeso = 0; posicao >= 0; posicao--, indicePeso++)
                {
                    // Weights cycle 2 to 9 starting at index 34 and moving left, so index 34 gets
                    // 2, index 27 gets 9 and index 26 gets 2 again. The key needs at least 35
                    // characters or the index throws. A non-digit character makes Convert.ToInt32
                    // throw. Either failure is rethrown as EvbeRen.
                    soma += Convert.ToInt32(chave[posicao].ToString()) * pesos[indicePeso % 8];
                }

                // For example, soma 57 gives resto 2 and digito 9, while resto 0 or 1 gives 0. The
                // digit therefore always stays between 0 and 9 and adds exactly one character.
                resto = soma % 11;
                if (resto == 0 || resto == 1)
                {
                    digito = 0;
                }
                else
                {
                    digito = 11 - resto;
                }

                // Characters after index 34 stay in the key but do not affect the digit.
                retorno = chave + digito.ToString();
            }
            catch (Exception exc)
            {
                EvbeRen _EvbeRen = new EvbeRen(exc.Message, exc, A.b.au(5143), A.b.au(5088), "");
                throw _EvbeRen;
            }

            return retorno;
        }

        /// <summary>
        /// Reads a public instance property or field by name. A null alvo fails at GetType before
        /// any lookup.
        /// </summary>
        private static object LeMembro(object alvo, String nome)
        {
            return alvo.GetType().InvokeMember(nome, BindingFlags.GetProperty | BindingFlags.GetField | BindingFlags.Public | BindingFlags.Instance, null, alvo, new object[0x0]);
        }

        /// <summary>
        /// Calls a public instance method. The default binder picks the overload from the runtime
        /// types of the arguments.
        /// </summary>
        private static object ChamaMetodo(object alvo, String nome, params object[] argumentos)
        {
            return alvo.GetType().InvokeMember(nome, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, alvo, argumentos);
        }

        private static object ChamaEstatico(Type tipo, String nome, params object[] argumentos)
        {
            // Passes a null target because the member is static.
            return tipo.InvokeMember(nome, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, null, argumentos);
        }
    }
}
