/*
 * Carries an exception with three extra texts (what happened, what the user should do, and
 * information for support) and turns them into display strings. getErrorMessage and
 * getMensagemException give short flat messages. The two getMensagem...FromEvbeRen methods walk
 * the message and the inner-exception chain through the overloaded private getMensagemInner. That
 * method picks an overload by runtime type and tries to read each message as an XML error document
 * or an HTML page.
 */
using System;
using System.Xml;

namespace QuaneVia
{
    [Serializable]
    public partial class EvbeRen : Exception
    {
        /// <summary>
        /// These start as empty strings so getErrorMessage can read Length without a null check; a
        /// null passed to the five-argument constructor or a setter would make that call throw.
        /// </summary>
        private string sOqueAconteceu = "";
        private string sAcaoUsuario = "";
        private string sInformacaoSuporte = "";

        public EvbeRen()
        {
        }

        public EvbeRen(string message) : base(message)
        {
        }

        public EvbeRen(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Leaves the user action and support texts as empty strings rather than null.
        /// </summary>
        public EvbeRen(string message, Exception inner, string oqueAconteceu)
            : this(message, inner, oqueAconteceu, "", "")
        {
        }

        public EvbeRen(string message, Exception inner, string oqueAconteceu, 
            string acaoUsuario, string informacaoSuporte) : base(message, inner)
        {
            sOqueAconteceu = oqueAconteceu;
            sAcaoUsuario = acaoUsuario;
            sInformacaoSuporte = informacaoSuporte;
        }

        /// <summary>
        /// Puts the given text in InformacaoSuporte, with an empty Message and no inner exception;
        /// the string formatter uses it to wrap a whole HTML page, which then prints only under the
        /// support section.
        /// </summary>
        public static EvbeRen getEvbeRenMensagemStackTrace(string mensagem)
        {
            return new EvbeRen("", null, "", "", mensagem);
        }

        /// <summary>
        /// These three getters return OqueAconteceu, AcaoUsuario and InformacaoSuporte
        /// respectively, the same values as the properties below.
        /// </summary>
        public string getTypeExceptionError()
        {
            return this.sOqueAconteceu;
        }

        public string getTypeException()
        {
            return this.sAcaoUsuario;
        }

        public string getException()
        {
            return this.sInformacaoSuporte;
        }

        public string OqueAconteceu
        {
            get
            {
                return this.sOqueAconteceu;
            }
            set
            {
                this.sOqueAconteceu = value;
            }
        }

        public string AcaoUsuario
        {
            get
            {
                return this.sAcaoUsuario;
            }
            set
            {
                this.sAcaoUsuario = value;
            }
        }

        public string InformacaoSuporte
        {
            get
            {
                return this.sInformacaoSuporte;
            }
            set
            {
                this.sInformacaoSuporte = value;
            }
        }

        /* Função: getErrorMessage
                   Retorna a mensagem de erro para o cliente.
                   Exemplo:
                   try { ... } catch (EvbeRen ex) 
                    { errorLabel.Text = ex.getErrorMessage(); }

           Parâmetros de Entrada: nenhum
           Parâmetros de Saída: string       
           Utilização: public
        */
        public string getErrorMessage()
        {
            //Mensagem de Erro
            string sMsg = "";

            //Adiciona Mensagem da Exception
            if (this.Message.Length > 0)
                sMsg = this.Message + "\r\n\r\n";
            else
                sMsg = "";

            //Adiciona O que aconteceu mesmo?
            if (this.sOqueAconteceu.Length > 0)
                sMsg += this.sOqueAconteceu + "\r\n\r\n";
            else
                sMsg = sMsg ?? "";

            //Adiciona Acao Usuario
            if (this.sAcaoUsuario.Length > 0)
                sMsg += this.sAcaoUsuario + "\r\n\r\n";
            else
                sMsg = sMsg ?? "";

            //Adiciona Informação para o Suporte da Empresa
            if (this.sInformacaoSuporte.Length > 0)
                sMsg += this.sInformacaoSuporte + "\r\n\r\n";
            else
                sMsg = sMsg ?? "";


            // Each non-empty part is followed by a blank line, in the order Message,
            // OqueAconteceu, AcaoUsuario, InformacaoSuporte. With Message "Falha" and only
            // AcaoUsuario "Tente de novo" set, the result is "Falha\r\n\r\nTente de novo\r\n\r\n";
            // with all four empty it is an empty string.
            return sMsg;
        }

        public static string getMensagemException(EvbeRen exp)
        {
            return getMensagemException(exp, false);
        }
        /// <summary>
        /// Joins the three fields and falls back to Message only when that join is blank. It then
        /// appends every inner exception's message and, if mensagemSuporte is true, a closing
        /// phrase about contacting support; exp must not be null.
        /// </summary>
        public static string getMensagemException(EvbeRen exp, bool mensagemSuporte)
        {
            string sMsg = "";
            // Non-null fields add a trailing space even when empty, so three empty fields give
            // three spaces, which is why the next test trims.
            sMsg = (exp.sOqueAconteceu != null ? exp.sOqueAconteceu + " " : "") + (exp.sAcaoUsuario != null ? exp.sAcaoUsuario + " " : "") + (exp.sInformacaoSuporte != null ? exp.sInformacaoSuporte + " " : "");
            if (sMsg.Trim() == "")
                sMsg = (exp.Message != null ? exp.Message + " " : "");
            // With an inner chain A then B this adds " Detalhe: A  Detalhe: B ", outermost first,
            // recursing until InnerException is null.
            sMsg += getMensagemInner(exp.InnerException);
            if (mensagemSuporte)
                sMsg += " ou entrar em contato com o Suporte técnico.";
            return sMsg;
        }
        private static string getMensagemInner(System.Exception b)
        {
            if (b != null)
                return (b.Message != null ? " Detalhe: " + b.Message + " " : "") + getMensagemInner(b.InnerException);
            else
                return "";
        }
        public string getMensagemFormatadaFromEvbeRen()
        {
            try
            {
                // Casting to object sends Message through the runtime-type dispatcher, which
                // reaches the string overload and its XML and HTML handling.
                return (this.getMensagemInner("", (object)this.Message));
            }
            catch
            {
                return this != null ? this.Message : "";
            }
        }
        public string getMensagemDetalhesFormatadaFromEvbeRen()
        {
            try
            {
                // Passing this selects the EvbeRen branch, which adds the inner-exception chain
                // and the three extra sections after the message.
                return (this.getMensagemInner("", (object)this));
            }
            catch
            {
                return this != null ? this.Message : "";
            }
        }
        /// <summary>
        /// Dispatches on runtime type. EvbeRen is tested before Exception because an EvbeRen also
        /// passes the Exception test and would otherwise lose its three extra sections; null and
        /// other types leave b unchanged.
        /// </summary>
        private string getMensagemInner(string b, object a)
        {
            if (a != null)
            {
                if (a is EvbeRen)
                    b = this.getMensagemInner(b, ((EvbeRen)a));
                else if (a is System.Exception)
                    b = this.getMensagemInner(b, ((System.Exception)a));
                else if (a is string)
                    b = this.getMensagemInner(b, ((string)a));
            }
            return b;
        }
        /// <summary>
        /// Formats one message: first as an XML error document, then as an HTML page; otherwise the
        /// text is appended to b as it is.
        /// </summary>
        private string getMensagemInner(string b, string a)
        {
            try
            {
                try
                {
                    String msg = "";
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    // Plain text is not XML, so LoadXml throws here and the empty catch below
                    // moves on to the HTML test.
                    doc.LoadXml(a);
                    var nsmgr = new XmlNamespaceManager(doc.NameTable);
                    if (doc != null && doc.DocumentElement != null)
                        nsmgr.AddNamespace("ns", doc.DocumentElement.NamespaceURI);
                    if (doc != null && doc.HasChildNodes)
                    {
                        var nodesError = doc.SelectNodes("/ns:error/ns:detail", nsmgr);
                        if (nodesError != null)
                        {
                            var posicao = 1;
                            foreach (XmlNode nodeError in nodesError)
                            {
                                // For a first detail element holding <code>42</code>, this block
                                // yields a line "alerta 1 : ", a row of 15 dashes, then "CODE:
                                // 42". A text node directly inside detail makes the XmlElement
                                // cast throw, and the catch then drops to the HTML test.
                                msg = msg + "\r\n" + "alerta " + posicao + " : " + "\r\n";
                                foreach (XmlElement node in nodeError.ChildNodes)
                                {
                                    msg = msg + new String('-', 15) + "\r\n";
                                    msg = msg + node.Name.ToUpper() + ": ";
                                    msg = msg + node.InnerText + "\r\n";
                                }
                                msg = msg + "\r\n" + "\r\n";
                                posicao++;
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(msg))
                    {
                        // The formatted alerts come first and the raw XML follows, so the original
                        // document is still shown.
                        return msg + "\r\n" + "\r\n" + a;
                    }
                }
                catch
                { }

                // ToUpper makes the doctype test case-insensitive. The wrapper's Message is empty,
                // so formatting it does not re-enter this overload.
                if (a.ToUpper().StartsWith("<!DOCTYPE HTML"))
                {
                    EvbeRen c = getEvbeRenMensagemStackTrace(a);
                    return this.getMensagemInner(b, (EvbeRen)c);
                }
            }
            catch { }
            return b + a;
        }
        /// <summary>
        /// Writes the message, then a BEGIN INNER EXCEPTION marker and the inner exception
        /// formatted through the dispatcher, so an EvbeRen deeper in the chain still gets its extra
        /// sections.
        /// </summary>
        private string getMensagemInner(string b, System.Exception a)
        {
            try
            {
                if (a != null)
                {
                    if (!string.IsNullOrEmpty(a.Message))
                        b = this.getMensagemInner(b, (object)a.Message) + "\r\n";
                    if (a.InnerException != null)
                    {
                        b += "\r\n" +
                             "-->BEGIN INNER EXCEPTION<--" +
                             "\r\n" +
                             "<br />" +
                             "\r\n";
                        b = this.getMensagemInner(b, (object)a.InnerException) + "\r\n";
                    }
                }
            }
            catch { }
            return b;
        }
        /// <summary>
        /// Follows the same steps as the Exception overload, then adds each non-empty extra field
        /// under its own marker, in the order what happened, user action, support information.
        /// </summary>
        private string getMensagemInner(string b, EvbeRen a)
        {
            try
            {
                if (a != null)
                {
                    if (!string.IsNullOrEmpty(a.Message))
                        b = this.getMensagemInner(b, (object)a.Message) + "\r\n";
                    if (a.InnerException != null)
                    {
                        b += "\r\n" +
                             "-->BEGIN INNER EXCEPTION<--" +
                             "\r\n" +
                             "<br />" +
                             "\r\n";
                        b = this.getMensagemInner(b, (object)a.InnerException) + "\r\n";
                    }
                    if (!string.IsNullOrEmpty(a.sOqueAconteceu))
                    {
                        b += "\r\n" +
                             "-->BEGIN O QUE ACONTECEU!<--" +
                             "\r\n" +
                             "<br />" +
                             "\r\n";
                        b = b + a.sOqueAconteceu + "\r\n";
                    }
                    if (!string.IsNullOrEmpty(a.sAcaoUsuario))
                    {
                        b += "\r\n" +
                             "-->BEGIN AÇÃO DO USUÁRIO!<--" +
                             "\r\n" +
                             "<br />" +
                             "\r\n";
                        b = b + a.sAcaoUsuario + "\r\n";
                    }
                    if (!string.IsNullOrEmpty(a.sInformacaoSuporte))
                    {
                        b += "\r\n" +
                             "-->BEGIN INFORMAÇÃO SUPORTE<--" +
                             "\r\n" +
                             "<br />" +
                             "\r\n";
                        b = b + a.sInformacaoSuporte + "\r\n";
                    }
                }
            }
            catch { }
            return b;
        }
    }
}
