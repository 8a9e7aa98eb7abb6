/*
 * A plain set of string properties with no logic; each one stays null until it is set.
 */
namespace EInvoiceTools.Models
{
    public class ParameterData
    {
        public string LoginKey { get; set; }
        public string CsrfToken { get; set; }
        public string ClientId { get; set; }
        public string Action { get; set; }
        public string InvoiceId { get; set; }
        public string AgreementId { get; set; }
        public string IdValue { get; set; }
        public string InvoiceReferenceNumber { get; set; }
    }
}
