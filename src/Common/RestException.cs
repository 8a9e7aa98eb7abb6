using System;

namespace EInvoiceTools.Common
{
    /// <summary>
    /// A failed call to the web service, with the message to show the user.
    /// </summary>
    public class RestException : Exception
    {
        public RestException(string message) : base(message)
        {
        }
    }
}
