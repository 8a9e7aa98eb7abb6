using System.Configuration;

namespace EInvoiceTools.Common
{
    /// <summary>
    /// The program's settings, read from App.config's appSettings. They can be changed at run
    /// time; a WelteriaRestServices created afterwards uses the new ApiBaseUri.
    /// </summary>
    public class AppConfig
    {
        public static AppConfig Instance { get; } = new AppConfig();

        public string ApiBaseUri { get; set; } = ConfigurationManager.AppSettings["ApiBaseUri"];
        public string UrlSchemas { get; set; } = ConfigurationManager.AppSettings["UrlSchemas"];
    }
}
