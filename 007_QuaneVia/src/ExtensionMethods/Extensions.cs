/*
 * Extends Exception with GetAllMessages, which walks only the inner-exception chain and puts each
 * non-empty message on its own line. It ends with the innermost exception's full ToString text; an
 * exception with no inner one yields an empty string.
 */
using System;

namespace QuaneVia.ExtensionMethods
{
    public static class Extensions
    {
        public static string GetAllMessages(this Exception exp)
        {
            string msgTxt = string.Empty;
            Exception exCurrent = exp.InnerException;
            if (exCurrent != null)
            {
                do
                {
                    if (!string.IsNullOrEmpty(exCurrent.Message))
                    {
                        msgTxt += System.Environment.NewLine + exCurrent.Message;
                    }
                    if (exCurrent.InnerException == null)
                    {
                        msgTxt += System.Environment.NewLine + exCurrent.ToString();
                    }
                    exCurrent = exCurrent.InnerException;
                } while (exCurrent != null);
            }
            return msgTxt.Trim();
        }
    }
}
