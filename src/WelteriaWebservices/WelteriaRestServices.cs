/*
 * Wraps the server's REST endpoints used around digital signing: downloading invoice and agreement
 * XML to sign, fetching signing metadata, and uploading signed XML or signature details. Each
 * public method first checks NativeMethods.InternetDisconnected, then fills one of the URI
 * template fields with ApiBaseUri and usually an id, creates a fresh RestClient for that full URL,
 * and awaits a single request. Most requests carry the constructor's key and token as the api_key
 * and X-CSRF-Token headers. All methods share one error path: 401 becomes its own RestException,
 * any other non-200 status becomes a RestException built from the server's JSON error body, and
 * only 200 OK reaches the code that returns bytes, a parsed dictionary or 0.
 */
using EInvoiceTools.Common;
using EInvoiceTools.Models;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Threading.Tasks;

namespace EInvoiceTools.WelteriaWebservices
{
    /// <summary>
    /// Keeps no state between calls besides the two credentials and the URI templates. Nothing is
    /// cached or pooled, and each call builds its own client and request, so one instance can serve
    /// many calls.
    /// </summary>
    public class WelteriaRestServices
    {
        private string _apiKey;
        private string _moquiSessionToken;
        /// <summary>
        /// Read from AppConfig.Instance when this object is constructed, so a later change to the
        /// configured base URI does not reach an instance that already exists.
        /// </summary>
        private string ApiBaseUri = AppConfig.Instance.ApiBaseUri;
        /// <summary>
        /// In these templates {0} is the base URI and {1} is the document id or reference. With
        /// base "B" and id "42", InvoiceUri becomes "B/welteria-invoice/invoices/42/seller-signing".
        /// </summary>
        private string SignedNodeUri = "{0}/welteria-common/signed-node-path";
        private string InvoiceUri = "{0}/welteria-invoice/invoices/{1}/seller-signing";
        private string InvoiceXmlUri = "{0}/welteria-entry/invoices/{1}/xml";
        private string InvoiceHeaderUri = "{0}/welteria-entry/invoices/{1}/header-info";
        private string AgrtUsingRegUri = "{0}/welteria-invoice/using-register/{1}/seller-signing";
        private string AgrtMessage300Uri = "{0}/welteria-invoice/errors-announcement/{1}/seller-signing";
        private string SendInvoiceXmlUri = "{0}/welteria-invoice/invoices/{1}/complete-signing-seller";
        private string SendInvoiceBuyerXmlUri = "{0}/welteria-entry/invoices/{1}/complete-signing-buyer";
        private string SendAgreementXmlUri = "{0}/welteria-invoice/using-register/{1}/complete-signing-seller";
        private string SendAgrtMessage300XmlUri = "{0}/welteria-invoice/errors-announcement/{1}/complete-signing-seller";
        /// <summary>
        /// SignedNodeUri, SendDigitalSignatureUri, PullXmlUri and PushXmlUri have only the {0}
        /// slot. Their callers format them with the base URI alone and pass any id inside the
        /// request instead.
        /// </summary>
        private string SendDigitalSignatureUri = "{0}/welteria-party/digital-signatures";
        private string PullXmlUri = "{0}/welteria-common/signing";
        private string PushXmlUri = "{0}/welteria-common/complete-signing";

        /// <summary>
        /// Credentials are stored as given, with no checks. Every method except
        /// GetInvoiceHeaderByReference and SendSignedXmlAnonymous sends them as the api_key and
        /// X-CSRF-Token headers.
        /// </summary>
        public WelteriaRestServices(string apiKey, string moquiSessionToken)
        {
            _apiKey = apiKey;
            _moquiSessionToken = moquiSessionToken;
        }

        /// <summary>
        /// Fetches using-register agreement XML for signing by PUT on AgrtUsingRegUri. For example,
        /// base B and id 7 give B/welteria-invoice/using-register/7/seller-signing. Returns the raw
        /// response bytes from DownloadXmlSigned.
        /// </summary>
        public async Task<byte[]> DownloadAgreement100Xml(string agreementId)
        {
            // Checked before any URI is built, so an offline machine fails with a RestException
            // and no request is attempted.
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException("Máy tính của bạn không kết nối internet. Hãy kiểm tra và thử lại sau");
            }

            string uri = string.Format(AgrtUsingRegUri, ApiBaseUri, agreementId);
            return await DownloadXmlSigned(uri, Method.PUT);
        }

        /// <summary>
        /// Generic signing download. It PUTs idValue and actionType to PullXmlUri and returns
        /// either the unwrapped Data of a JSON reply or the raw bytes of any other reply, so
        /// callers must test the returned object's type.
        /// </summary>
        public async Task<object> PullXmlData(string idValue, string actionType)
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException("Máy tính của bạn không kết nối internet. Hãy kiểm tra và thử lại sau");
            }

            string uri = string.Format(PullXmlUri, ApiBaseUri);

            RestClient client = new RestClient(uri);
            // The callback accepts the server certificate only when SslPolicyErrors is None,
            // meaning the standard chain and name checks reported no problem. Every client in this
            // class sets the same callback.
            client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            RestRequest request = new RestRequest(Method.PUT);
            request.AddHeader("Content-Type", "application/xml");
            request.AddHeader("api_key", _apiKey);
            request.AddHeader("X-CSRF-Token", _moquiSessionToken);
            // The anonymous object serializes to JSON with the property names idValue and
            // actionType, taken from the local variable names.
            request.AddJsonBody(new { idValue, actionType });

            // RestSharp reports HTTP error statuses in the returned response rather than throwing,
            // so the status checks below decide success.
            var response = await client.ExecuteTaskAsync(request);

            // Determine response type from header
            var responseHeaders = response.Headers;
            var responseType = "xml-file";
            if (responseHeaders != null)
            {
                foreach (var headerParam in responseHeaders)
                {
                    if (headerParam.Name == "responseType")
                    {
                        responseType = headerParam.Value.ToString();
                    }
                }
            }

            var contentType = response.ContentType;

            // 401 is tested before the generic non-200 check, so an expired session gets its own
            // message instead of having its body parsed as ErrorMessages. Every method in this
            // class repeats this order.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new RestException("Phiên đăng nhập hết hạn. Hãy đăng nhập và thử lại sau");
            }

            // Only 200 counts as success, so 201 or 204 also land here. Json.NET returns null for
            // an empty body, which the next line replaces with "Fatal error". The status is
            // interpolated by enum name, so 404 shows as NotFound.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                var errorMessages = JsonConvert.DeserializeObject<ErrorMessages>(response.Content);
                if (errorMessages == null) errorMessages = new ErrorMessages { Errors = "Fatal error" };

                throw new RestException($"Lỗi: {errorMessages.Errors} - Mã lỗi: {response.StatusCode}");
            }

            object data = null;
            // A JSON reply comes wrapped, and only its Data member is returned. Any other content
            // type is returned untouched as RawBytes.
            if (contentType.Contains("application/json"))
            {
                var responseData = JsonConvert.DeserializeObject<myinvoiceSign.Models.CommonResponseData>(response.Content);
                data = responseData.Data;
            }
            else
            {
                data = response.RawBytes;
            }

            return data;
        }

        /// <summary>
        /// PUT on the errors-announcement path. Otherwise it follows the same flow as
        /// DownloadAgreement100Xml.
        /// </summary>
        public async Task<byte[]> DownloadAgrtMessage300XmlAsync(string agreementId)
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException("Máy tính của bạn không kết nối internet. Hãy kiểm tra và thử lại sau");
            }

            string uri = string.Format(AgrtMessage300Uri, ApiBaseUri, agreementId);
            return await DownloadXmlSigned(uri, Method.PUT);
        }

        /// <summary>
        /// Downloads an invoice for seller signing by PUT on InvoiceUri. For example, id 42 gives
        /// .../welteria-invoice/invoices/42/seller-signing.
        /// </summary>
        public async Task<byte[]> DownloadInvoiceXmlAsync(string invoiceId)
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException("Máy tính của bạn không kết nối internet. Hãy kiểm tra và thử lại sau");
            }

            string uri = string.Format(InvoiceUri, ApiBaseUri, invoiceId);
            return await DownloadXmlSigned(uri, Method.PUT);
        }

        /// <summary>
        /// Looks up invoice XML by reference number, using GET on the welteria-entry path instead
        /// of PUT on an invoice id.
        /// </summary>
        public async Task<byte[]> DownloadInvoiceXmlByReference(string referenceNumber)
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException("Máy tính của bạn không kết nối internet. Hãy kiểm tra và thử lại sau");
            }

            string uri = string.Format(InvoiceXmlUri, ApiBaseUri, referenceNumber);
            return await DownloadXmlSigned(uri, Method.GET);
        }

        /// <summary>
        /// Shared download used by the four Download methods. It sends the credential headers with
        /// no body, using the GET or PUT given by the caller, and returns RawBytes of a 200
        /// response.
        /// </summary>
        private async Task<byte[]> DownloadXmlSigned(string uri, Method method)
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException("Máy tính của bạn không kết nối internet. Hãy kiểm tra và thử lại sau");
            }

            RestClient client = new RestClient(uri);
            client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            RestRequest request = new RestRequest(method);
            request.AddHeader("Content-Type", "application/xml");
            request.AddHeader("api_key", _apiKey);
            request.AddHeader("X-CSRF-Token", _moquiSessionToken);

            var response = await client.ExecuteTaskAsync(request);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new RestException("Phiên đăng nhập hết hạn. Hãy đăng nhập và thử lại sau");
            }

            if (response.StatusCode != HttpStatusCode.OK)
            {
                var errorMessages = JsonConvert.DeserializeObject<ErrorMessages>(response.Content);
                if (errorMessages == null) errorMessages = new ErrorMessages { Errors = "Fatal error" };

                throw new RestException($"Lỗi: {errorMessages.Errors} - Mã lỗi: {response.StatusCode}");
            }

            return response.RawBytes;
        }

        /// <summary>
        /// Asks the server which node to sign for a signing type. Returns the signingNodePath value
        /// from a JSON object parsed into a string dictionary.
        /// </summary>
        public async Task<string> GetSignedNodeByType(string type)
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException("Máy tính của bạn không kết nối internet. Hãy kiểm tra và thử lại sau");
            }

            // SignedNodeUri has no id slot, so only the base URI is formatted in.
            string uri = string.Format(SignedNodeUri, ApiBaseUri);

            RestClient client = new RestClient(uri);
            client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            RestRequest request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "application/xml");
            request.AddHeader("api_key", _apiKey);
            request.AddHeader("X-CSRF-Token", _moquiSessionToken);
            // On a GET request RestSharp sends this parameter in the query string, as
            // ?signingType=X for type X.
            request.AddParameter("signingType", type);

            var response = await client.ExecuteTaskAsync(request);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new RestException("Phiên đăng nhập hết hạn. Hãy đăng nhập và thử lại sau");
            }

            if (response.StatusCode != HttpStatusCode.OK)
            {
                var errorMessages = JsonConvert.DeserializeObject<ErrorMessages>(response.Content);
                if (errorMessages == null) errorMessages = new ErrorMessages { Errors = "Fatal error" };

                throw new RestException($"Lỗi: {errorMessages.Errors} - Mã lỗi: {response.StatusCode}");
            }

            // The indexer throws KeyNotFoundException if the reply has no signingNodePath entry.
            var respData = JsonConvert.DeserializeObject<Dictionary<string, string>>(response.Content);
            return respData["signingNodePath"];
        }

        /// <summary>
        /// Reads invoice header fields by reference number and returns whatever key/value pairs the
        /// server sends. Unlike most calls here, it adds no api_key or X-CSRF-Token header.
        /// </summary>
        public async Task<Dictionary<string, string>> GetInvoiceHeaderByReference(string referenceNumber)
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException("Máy tính của bạn không kết nối internet. Hãy kiểm tra và thử lại sau");
            }

            string uri = string.Format(InvoiceHeaderUri, ApiBaseUri, referenceNumber);

            RestClient client = new RestClient(uri);
            client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            RestRequest request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "application/xml");

            var response = await client.ExecuteTaskAsync(request);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new RestException("Phiên đăng nhập hết hạn. Hãy đăng nhập và thử lại sau");
            }

            if (response.StatusCode != HttpStatusCode.OK)
            {
                var errorMessages = JsonConvert.DeserializeObject<ErrorMessages>(response.Content);
                if (errorMessages == null) errorMessages = new ErrorMessages { Errors = "Fatal error" };

                throw new RestException($"Lỗi: {errorMessages.Errors} - Mã lỗi: {response.StatusCode}");
            }

            return JsonConvert.DeserializeObject<Dictionary<string, string>>(response.Content);
        }

        /// <summary>
        /// Uploads a seller-signed invoice. For example, id 42 gives
        /// .../invoices/42/complete-signing-seller and the file name invoice_42.xml. The
        /// connectivity check happens inside SendSignedXmlAsync.
        /// </summary>
        public async Task<int> SendSignedInvoiceXml(byte[] signedXml, string invoiceId, string signedBy)
        {
            string uri = string.Format(SendInvoiceXmlUri, ApiBaseUri, invoiceId);
            string fileName = $"invoice_{invoiceId}.xml";

            return await SendSignedXmlAsync(signedXml, uri, fileName, signedBy);
        }

        /// <summary>
        /// The buyer-side upload goes through SendSignedXmlAnonymous, identifying the caller by
        /// clientId rather than by the stored credentials.
        /// </summary>
        public async Task<int> SendSignedInvoiceBuyerXml(byte[] signedXml, string referenceNumber, string clientId)
        {
            string uri = string.Format(SendInvoiceBuyerXmlUri, ApiBaseUri, referenceNumber);
            string fileName = $"invoice_{referenceNumber}.xml";

            return await SendSignedXmlAnonymous(signedXml, uri, fileName, clientId);
        }

        /// <summary>
        /// Same flow as SendSignedInvoiceXml, on SendAgreementXmlUri and with the file name
        /// agreement_{id}.xml.
        /// </summary>
        public async Task<int> SendSignedAgreementXml(byte[] signedXml, string agreementId, string signedBy)
        {
            string uri = string.Format(SendAgreementXmlUri, ApiBaseUri, agreementId);
            string fileName = $"agreement_{agreementId}.xml";

            return await SendSignedXmlAsync(signedXml, uri, fileName, signedBy);
        }

        /// <summary>
        /// Posts structured data rather than a file to PushXmlUri. The JSON body carries
        /// requestData serialized as it is, actionType under the name signingType, signedBy and
        /// idValue. The reply is parsed into a string dictionary.
        /// </summary>
        public async Task<Dictionary<string, string>> PushData(object requestData, string idValue, string signedBy, string actionType)
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException("Máy tính của bạn không kết nối internet. Hãy kiểm tra và thử lại sau");
            }

            string uri = string.Format(PushXmlUri, ApiBaseUri);

            RestClient client = new RestClient(uri);
            client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "multipart/form-data");
            request.AddHeader("api_key", _apiKey);
            request.AddHeader("X-CSRF-Token", _moquiSessionToken);
            request.AddJsonBody(new { requestData, signingType = actionType, signedBy, idValue });

            var response = await client.ExecuteTaskAsync(request);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new RestException("Phiên đăng nhập hết hạn. Hãy đăng nhập và thử lại sau");
            }

            if (response.StatusCode != HttpStatusCode.OK)
            {
                var errorMessages = JsonConvert.DeserializeObject<ErrorMessages>(response.Content);
                if (errorMessages == null) errorMessages = new ErrorMessages { Errors = "Fatal error" };

                throw new RestException($"Lỗi: {errorMessages.Errors} - Mã lỗi: {response.StatusCode}");
            }

            // Json.NET returns null for an empty body, so a 200 with no content gives callers null
            // rather than an empty dictionary.
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(response.Content);
        }

        /// <summary>
        /// File-based counterpart of PushData on the same endpoint. signedBy, idValue and
        /// signingType go as form fields, and the XML, if given, goes as the contentFile part.
        /// </summary>
        public async Task<Dictionary<string, string>> PushXmlData(byte[] signedXml, string idValue, string signedBy, string actionType)
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException("Máy tính của bạn không kết nối internet. Hãy kiểm tra và thử lại sau");
            }

            string uri = string.Format(PushXmlUri, ApiBaseUri);
            string fileName = $"agreement_{idValue}.xml";

            RestClient client = new RestClient(uri);
            client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "multipart/form-data");
            request.AddHeader("api_key", _apiKey);
            request.AddHeader("X-CSRF-Token", _moquiSessionToken);
            request.AddParameter("signedBy", signedBy);
            request.AddParameter("idValue", idValue);
            request.AddParameter("signingType", actionType);

            // A null signedXml still posts the form fields, just without a file part.
            if (signedXml != null)
            {
                request.AddFileBytes("contentFile", signedXml, fileName, "text/xml");
            }

            var response = await client.ExecuteTaskAsync(request);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new RestException("Phiên đăng nhập hết hạn. Hãy đăng nhập và thử lại sau");
            }

            if (response.StatusCode != HttpStatusCode.OK)
            {
                var errorMessages = JsonConvert.DeserializeObject<ErrorMessages>(response.Content);
                if (errorMessages == null) errorMessages = new ErrorMessages { Errors = "Fatal error" };

                throw new RestException($"Lỗi: {errorMessages.Errors} - Mã lỗi: {response.StatusCode}");
            }

            return JsonConvert.DeserializeObject<Dictionary<string, string>>(response.Content);
        }

        /// <summary>
        /// Uploads a signed errors-announcement message through SendSignedXmlAsync, using the file
        /// name pattern agreement_{id}.xml.
        /// </summary>
        public async Task<int> SendSignedAgreementMessage300Xml(byte[] signedXml, string agreementId, string signedBy)
        {
            string uri = string.Format(SendAgrtMessage300XmlUri, ApiBaseUri, agreementId);
            string fileName = $"agreement_{agreementId}.xml";

            return await SendSignedXmlAsync(signedXml, uri, fileName, signedBy);
        }

        /// <summary>
        /// Multipart POST that sends clientId and the optional file, but none of the stored
        /// credential headers. The uri and fileName are used exactly as passed.
        /// </summary>
        public async Task<int> SendSignedXmlAnonymous(byte[] signedXml, string uri, string fileName, string clientId)
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException("Máy tính của bạn không kết nối internet. Hãy kiểm tra và thử lại sau");
            }

            RestClient client = new RestClient(uri);
            client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "multipart/form-data");
            request.AddParameter("clientId", clientId);

            // As in the other uploads, a null signedXml sends the request without a contentFile
            // part.
            if (signedXml != null)
            {
                request.AddFileBytes("contentFile", signedXml, fileName, "text/xml");
            }

            var response = await client.ExecuteTaskAsync(request);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new RestException("Phiên đăng nhập hết hạn. Hãy đăng nhập và thử lại sau");
            }

            if (response.StatusCode != HttpStatusCode.OK)
            {
                var errorMessages = JsonConvert.DeserializeObject<ErrorMessages>(response.Content);
                if (errorMessages == null) errorMessages = new ErrorMessages { Errors = "Fatal error" };

                throw new RestException($"Lỗi: {errorMessages.Errors} - Mã lỗi: {response.StatusCode}");
            }

            // A successful upload always returns 0. Every failure is reported by exception, never
            // by the return value.
            return 0;
        }

        /// <summary>
        /// Authenticated multipart upload used by the seller and errors-announcement senders. It
        /// adds signedBy and the optional file, returns 0 on a 200 reply and throws otherwise.
        /// </summary>
        public async Task<int> SendSignedXmlAsync(byte[] signedXml, string uri, string fileName, string signedBy)
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException("Máy tính của bạn không kết nối internet. Hãy kiểm tra và thử lại sau");
            }

            RestClient client = new RestClient(uri);
            client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "multipart/form-data");
            request.AddHeader("api_key", _apiKey);
            request.AddHeader("X-CSRF-Token", _moquiSessionToken);
            request.AddParameter("signedBy", signedBy, ParameterType.RequestBody);

            if (signedXml != null)
            {
                request.AddFileBytes("contentFile", signedXml, fileName, "text/xml");
            }

            var response = await client.ExecuteTaskAsync(request);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new RestException("Phiên đăng nhập hết hạn. Hãy đăng nhập và thử lại sau");
            }

            if (response.StatusCode != HttpStatusCode.OK)
            {
                var errorMessages = JsonConvert.DeserializeObject<ErrorMessages>(response.Content);
                if (errorMessages == null) errorMessages = new ErrorMessages { Errors = "Fatal error" };

                throw new RestException($"Lỗi: {errorMessages.Errors} - Mã lỗi: {response.StatusCode}");
            }

            return 0;
        }

        /// <summary>
        /// Posts signature details as JSON to SendDigitalSignatureUri and returns 0 on a 200 reply.
        /// </summary>
        public async Task<int> SendDigitalSignature(RequestData requestData)
        {
            if (NativeMethods.InternetDisconnected())
            {
                throw new RestException("Máy tính của bạn không kết nối internet. Hãy kiểm tra và thử lại sau");
            }

            string uri = string.Format(SendDigitalSignatureUri, ApiBaseUri);

            RestClient client = new RestClient(uri);
            client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            RestRequest request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("api_key", _apiKey);
            request.AddHeader("X-CSRF-Token", _moquiSessionToken);

            // The anonymous type takes its JSON property names from the member names, so only
            // IdValue, IssuedBy, FromDate and ThruDate are sent. A null requestData throws
            // NullReferenceException here, after the connectivity check.
            request.AddJsonBody(new { requestData.IdValue, requestData.IssuedBy, requestData.FromDate, requestData.ThruDate });

            var response = await client.ExecuteTaskAsync(request);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new RestException("Phiên đăng nhập hết hạn. Hãy đăng nhập và thử lại sau");
            }

            if (response.StatusCode != HttpStatusCode.OK)
            {
                var errorMessages = JsonConvert.DeserializeObject<ErrorMessages>(response.Content);
                if (errorMessages == null) errorMessages = new ErrorMessages { Errors = "Fatal error" };

                throw new RestException($"Lỗi: {errorMessages.Errors} - Mã lỗi: {response.StatusCode}");
            }

            return 0;
        }
    }
}
