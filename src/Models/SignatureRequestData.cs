namespace EInvoiceTools.Models
{
    /// <summary>
    /// The request the web page hands to the program.
    /// </summary>
    public class SignatureRequestData
    {
        public string LoginKey { get; set; }
        public string CsrfToken { get; set; }
        public string ClientId { get; set; }
        public string ActionType { get; set; }
        public string IdValue { get; set; }
    }
}
