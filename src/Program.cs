/*
 * Entry point: it splits the launch URL in args[0] into a login key and a query, and builds a
 * SignatureRequestData from them. It then picks a certificate that has a private key from the
 * current user's personal store, runs Form1 with both, and reports the form's result once it
 * closes.
 */
using EInvoiceTools.Models;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Windows.Forms;

namespace EInvoiceTools
{
    static class Program
    {
        /// <summary>
        /// The web page opens "&lt;UrlSchemas&gt;&lt;login key&gt;?csrfToken=…&amp;clientId=…&amp;actionType=…&amp;idValue=…",
        /// which the system hands over as args[0].
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // A count of 2 keeps any later '?' inside the query part. With no argument the login
            // key is "" and every query value is null. For example, "einvoicetools:k?csrfToken=a"
            // gives LoginKey "einvoicetools:k" and CsrfToken "a".
            var request = args.Length > 0 ? args[0].Split(new[] { '?' }, 2) : new[] { "" };
            // ParseQueryString URL-decodes the values, and a key that is absent gives null.
            var query = HttpUtility.ParseQueryString(request.Length > 1 ? request[1] : "");
            var reqData = new SignatureRequestData
            {
                LoginKey = request[0],
                CsrfToken = query["csrfToken"],
                ClientId = query["clientId"],
                ActionType = query["actionType"],
                IdValue = query["idValue"],
            };

            // The signing token's certificate sits in the current user's personal store.
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // The first certificate with a private key is used, in the order the store lists them.
            var x509 = store.Certificates.Cast<X509Certificate2>().FirstOrDefault(c => c.HasPrivateKey);
            store.Close();
            if (x509 == null)
            {
                MessageBox.Show("Không tìm thấy chứng thư số", "EInvoiceTools");
                return;
            }

            var form = new Form1(x509, reqData);
            Application.Run(form);
            // Runs only after Application.Run returns, which happens when the form has closed.
            MessageBox.Show($"{form.ResponseMessages.Errors} ({form.ResponseMessages.ErrorCode})", "EInvoiceTools");
        }
    }
}
