using System.Net.NetworkInformation;

namespace EInvoiceTools.Common
{
    public static class NativeMethods
    {
        /// <summary>
        /// True when the machine has no network connection.
        /// </summary>
        public static bool InternetDisconnected()
        {
            return !NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
