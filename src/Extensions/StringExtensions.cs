/*
 * Extension wrappers for string.IsNullOrEmpty and WebUtility.UrlDecode; IsNullOrEmpty also works
 * on a null receiver, because an extension call is a static call.
 */
using System.Net;

namespace EInvoiceTools.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static string DecodeUrl(this string value)
        {
            return WebUtility.UrlDecode(value);
        }
    }
}
