/*
 * Signing error whose message is a resource format string filled with the given arguments via
 * String.Format; the second constructor also keeps the inner exception.
 */
using System;
using PELDARIX.Resources.Client;

namespace SyviTra;

public class PDFSignerException : ApplicationException
{
    public PDFSignerException(String message, params object[] msgParams) : base(String.Format(message, msgParams)) { }
    public PDFSignerException(Exception innerException, String message, params object[] msgParams) : base(String.Format(message, msgParams), innerException) { }
}
