/*
 * Wraps single statements for the NFS-e proxies: reading the two service URLs from the default
 * Settings, getting and setting Url and UseDefaultCredentials, combining and removing event
 * delegates, starting SOAP calls, raising completion events, building their EventArgs, and
 * comparing strings or reading a Uri. Every call on a protected member goes through
 * Protegido.Chamar. The EventArgs factories take results, error, cancelled flag and user state in
 * the same order the four InvokeCompletedEventArgs readers return them, so a completion's fields
 * can be passed straight on. None of the helpers keeps state.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Web.Services.Protocols;
using GalmeVel.nfseEnotaSwConsulta;
using GalmeVel.nfseEnotaSwEmissao;

// Helpers the two NFS-e proxies (nfseEnotaSwConsulta, nfseEnotaSwEmissao) and the EventArgs files
// call in place of the generated statements: each does the one statement it stands for.
// Invoke, InvokeAsync, CancelAsync and RaiseExceptionIfNecessary are protected, so they are
// reached by reflection.
namespace Core
{
    /// <summary>Tipos de conteúdo que as bibliotecas reconhecem antes do envio.</summary>
    public enum ModeSwitch { NFE, proc_NFe, MDFeCompacto, MDFeExtenso, ArquivoLoteCTe, ArquivoCTe }

    /// <summary>
    /// Holds the one reflective path shared by SoapInvoker, SoapCallbackInvoker, AsyncCanceller and
    /// CompletionWaiter.
    /// </summary>
    internal static class Protegido
    {
        /// <summary>
        /// Returns what the found method returns, or null for a void method. The first non-public
        /// instance method of tipo with the given name and as many parameters as args wins, and
        /// parameter types are not checked. For example, InvokeAsync called with four arguments
        /// picks the four-parameter overload, not the three-parameter one.
        /// </summary>
        internal static object Chamar(Type tipo, object alvo, string metodo, params object[] args)
        {
            try
            {
                foreach (MethodInfo m in tipo.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic))
                    if (m.Name == metodo && m.GetParameters().Length == args.Length)
                        return m.Invoke(alvo, args);
                // Reached when no method matches both name and count. This is not a
                // TargetInvocationException, so it leaves Chamar without being unwrapped.
                throw new MissingMethodException(tipo.FullName, metodo);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the called method's own exception with its original stack trace, so the
                // caller sees, for example, a SoapException rather than the reflection wrapper.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                // Never reached; it only lets the compiler see that the catch block ends in a
                // throw.
                throw;
            }
        }
    }

    internal static class DefaultUrlSource { internal static GalmeVel.Properties.Settings hrt() { return GalmeVel.Properties.Settings.Default; } }
    internal static class ConsultaUrlSetting { internal static string dhz(GalmeVel.Properties.Settings s) { return s.GalmeVel_nfseEnotaSwConsulta_nfseEnotaSwConsulta; } }
    internal static class EmissaoUrlSetting { internal static string dsn(GalmeVel.Properties.Settings s) { return s.GalmeVel_nfseEnotaSwEmissao_nfseEnotaSwEmissao; } }
    internal static class Marker297 { internal static void gjn(nfseEnotaSwConsulta p, string url) { p.Url = url; } }
    internal static class Marker305 { internal static void gkh(nfseEnotaSwEmissao p, string url) { p.Url = url; } }
    internal static class Marker299 { internal static string gjt(nfseEnotaSwConsulta p) { return p.Url; } }
    internal static class Marker245 { internal static string gff(nfseEnotaSwEmissao p) { return p.Url; } }
    internal static class ConsultaCredentialsSetter { internal static void den(nfseEnotaSwConsulta p, bool v) { p.UseDefaultCredentials = v; } }
    internal static class EmissaoCredentialsSetter { internal static void doz(nfseEnotaSwEmissao p, bool v) { p.UseDefaultCredentials = v; } }
    internal static class ServiceUrlGetter { internal static string hrx(System.Web.Services.Protocols.WebClientProtocol p) { return p.Url; } }
    internal static class ServiceUrlSetter { internal static void hsb(System.Web.Services.Protocols.WebClientProtocol p, string v) { p.Url = v; } }
    internal static class CredentialsGetter { internal static bool hsj(System.Web.Services.Protocols.WebClientProtocol p) { return p.UseDefaultCredentials; } }
    internal static class CredentialsSetter { internal static void hsf(System.Web.Services.Protocols.WebClientProtocol p, bool v) { p.UseDefaultCredentials = v; } }
    /// <summary>
    /// Delegate.Combine returns the other argument when one is null, so adding the first handler to
    /// an empty event just stores that handler.
    /// </summary>
    internal static class DelegateCombiner { internal static Delegate efr(Delegate a, Delegate b) { return Delegate.Combine(a, b); } }
    /// <summary>
    /// Delegate.Remove takes the last occurrence of b's invocation list out of a. It returns null
    /// once nothing is left, which leaves the event empty again.
    /// </summary>
    internal static class DelegateRemover { internal static Delegate hsn(Delegate a, Delegate b) { return Delegate.Remove(a, b); } }
    /// <summary>
    /// metodo and parametros go as two arguments so they match Invoke(string, object[]). The
    /// returned object is cast back to the results array.
    /// </summary>
    internal static class SoapInvoker { internal static object[] hsr(SoapHttpClientProtocol p, string metodo, object[] parametros) { return (object[])Protegido.Chamar(typeof(SoapHttpClientProtocol), p, "Invoke", metodo, parametros); } }
    internal static class SoapCallbackInvoker { internal static void hsz(SoapHttpClientProtocol p, string metodo, object[] parametros, System.Threading.SendOrPostCallback retorno, object estado) { Protegido.Chamar(typeof(SoapHttpClientProtocol), p, "InvokeAsync", metodo, parametros, retorno, estado); } }
    internal static class AsyncCanceller { internal static void ctn(HttpWebClientProtocol p, object estado) { Protegido.Chamar(typeof(HttpWebClientProtocol), p, "CancelAsync", new object[] { estado }); } }
    /// <summary>
    /// RaiseExceptionIfNecessary throws a TargetInvocationException around Error when Error is set,
    /// or an InvalidOperationException when Cancelled is true. Chamar strips only the reflection
    /// wrapper, so that exception is what reaches the caller.
    /// </summary>
    internal static class CompletionWaiter { internal static void dkv(AsyncCompletedEventArgs e) { Protegido.Chamar(typeof(AsyncCompletedEventArgs), e, "RaiseExceptionIfNecessary"); } }
    internal static class ConsultaAntigoAsyncInvoker { internal static void dll(nfseEnotaSwConsulta p, string s, object estado) { p.ConsultarNFSeAntigoAsync(s, estado); } }
    internal static class ConsultaAsyncInvoker { internal static void heb(nfseEnotaSwConsulta p, string s, object estado) { p.ConsultarNFSeAsync(s, estado); } }
    internal static class EmissaoGenericoAsyncInvoker { internal static void dvz(nfseEnotaSwEmissao p, string s, object estado) { p.EmitirNFSeGenericoAsync(s, estado); } }
    internal static class EmissaoAsyncInvoker { internal static void egl(nfseEnotaSwEmissao p, string s, object estado) { p.EmitirNFSeAsync(s, estado); } }
    internal static class Marker331 { internal static void gmh(ConsultarNFSeAntigoCompletedEventHandler h, object o, ConsultarNFSeAntigoCompletedEventArgs e) { h(o, e); } }
    internal static class ConsultaCompletedRaiser { internal static void hmv(ConsultarNFSeCompletedEventHandler h, object o, ConsultarNFSeCompletedEventArgs e) { h(o, e); } }
    internal static class EmissaoGenericoCompletedRaiser { internal static void dzl(EmitirNFSeGenericoCompletedEventHandler h, object o, EmitirNFSeGenericoCompletedEventArgs e) { h(o, e); } }
    internal static class EmissaoCompletedRaiser { internal static void ejz(EmitirNFSeCompletedEventHandler h, object o, EmitirNFSeCompletedEventArgs e) { h(o, e); } }
    internal static class Marker440 { internal static ConsultarNFSeAntigoCompletedEventArgs gvb(object[] r, Exception e, bool c, object u) { return new ConsultarNFSeAntigoCompletedEventArgs(r, e, c, u); } }
    internal static class ConsultaEventArgsFactory { internal static ConsultarNFSeCompletedEventArgs hvl(object[] r, Exception e, bool c, object u) { return new ConsultarNFSeCompletedEventArgs(r, e, c, u); } }
    internal static class EmissaoGenericoEventArgsFactory { internal static EmitirNFSeGenericoCompletedEventArgs ecx(object[] r, Exception e, bool c, object u) { return new EmitirNFSeGenericoCompletedEventArgs(r, e, c, u); } }
    internal static class EmissaoEventArgsFactory { internal static EmitirNFSeCompletedEventArgs enl(object[] r, Exception e, bool c, object u) { return new EmitirNFSeCompletedEventArgs(r, e, c, u); } }
    internal static class Clover { internal static object[] cqb(InvokeCompletedEventArgs a) { return a.Results; } }
    internal static class Parcel { internal static Exception cmn(InvokeCompletedEventArgs a) { return a.Error; } }
    internal static class Marker253 { internal static bool gfx(InvokeCompletedEventArgs a) { return a.Cancelled; } }
    internal static class ResultGetter { internal static object htl(InvokeCompletedEventArgs a) { return a.UserState; } }
    /// <summary>
    /// String == is ordinal and case-sensitive, and two nulls compare equal.
    /// </summary>
    internal static class Zenith { internal static bool cnx(string a, string b) { return a == b; } }
    /// <summary>
    /// new Uri throws UriFormatException for a relative or malformed string and
    /// ArgumentNullException for null.
    /// </summary>
    internal static class UriFactory { internal static Uri dhj(string url) { return new Uri(url); } }
    internal static class UriPortGetter { internal static int ddx(Uri u) { return u.Port; } }
    internal static class UriHostGetter { internal static string dal(Uri u) { return u.Host; } }
    internal static class StringCompareHelper { internal static int cwz(string a, string b, StringComparison c) { return string.Compare(a, b, c); } }
}
