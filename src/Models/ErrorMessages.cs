namespace EInvoiceTools.Models
{
    /// <summary>
    /// The result of a run, and the error body of the web service.
    /// </summary>
    public class ErrorMessages
    {
        public string ErrorCode { get; set; }
        public string Errors { get; set; }
    }
}
