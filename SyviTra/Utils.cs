/*
 * String helpers that treat whitespace-only text as empty: each one checks for null, trims, and
 * then tests for emptiness. For example, "  " counts as empty. NullIfEmpty turns blank text into
 * null but returns non-blank text untrimmed.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace SyviTra
{
    public static class Utils
    {
        public static bool IsNullOrEmpty(this string text)
        {
            if (text == null)
                return true;

            return string.IsNullOrEmpty(text.Trim());
        }

        public static bool IsNotNullOrEmpty(this string text)
        {
            if (text == null)
                return false;
            
            return !string.IsNullOrEmpty(text.Trim());
        }

        public static string NullIfEmpty(this string text)
        {
            if (text != null && !String.IsNullOrEmpty(text.Trim()))
                return text;

            return null;
        }
    }
}
