/*
 * Runs one certificate-based signing job behind a small progress window. The constructor copies
 * the request into ParameterData. InitProcess then creates the progress reporter and the REST
 * client, starts the timer and starts one async void handler chosen by the action name. Each
 * handler either downloads XML, signs it with the certificate's RSA key through ExecuteSign and
 * uploads the result, or (for addDigitalSignature) sends certificate details; it ends in
 * ProcessDone, which stores ResponseMessages and closes the form. Between the fixed percentages
 * the handlers report, timer ticks advance the bar by progressBar1.Step, and
 * changeProgressbarValue and ProcessDone push it to 100 on caught failures and on completion.
 */
using EInvoiceTools.Business;
using EInvoiceTools.Common;
using EInvoiceTools.Extensions;
using EInvoiceTools.WelteriaWebservices;
using EInvoiceTools.Models;
using solneVo.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EInvoiceTools
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Assigned in InitProcess only after the login key check passes; the handlers read the RSA
        /// private key, serial number, validity dates and names from it.
        /// </summary>
        private X509Certificate2 _x509;
        /// <summary>
        /// Filled by GetParameter before InitProcess runs; handlers read their id from different
        /// fields that all hold the same request IdValue.
        /// </summary>
        private ParameterData _parameterData;
        /// <summary>
        /// Built from the decoded login key and CSRF token in InitProcess; it stays null on the
        /// missing-login-key path, where no handler runs.
        /// </summary>
        private WelteriaRestServices _webservices;
        /// <summary>
        /// Set just before the form closes, by ProcessDone or, for a missing login key, by
        /// InitProcess. ErrorCode "0" means success, "400" no signed data or a server-reported
        /// failure, "-1" an exception and "401" a missing login key.
        /// </summary>
        public ErrorMessages ResponseMessages { get; set; }

        //Lock progressbar
        private readonly object progressValueLock = new object();

        /// <summary>
        /// Created in InitProcess; Progress&lt;int&gt; captures the synchronization context current
        /// at construction and posts each Report to it. Every progress change, timer ticks
        /// included, goes through this reporter.
        /// </summary>
        IProgress<int> progress = null;

        /// <summary>
        /// InitializeComponent must come first because InitProcess uses the timer and progress bar,
        /// and GetParameter must precede InitProcess, which reads _parameterData. The chosen
        /// handler starts inside this constructor and runs up to its first await before the
        /// constructor returns.
        /// </summary>
        public Form1(X509Certificate2 x509, SignatureRequestData reqData)
        {
            InitializeComponent();
            this.GetParameter(reqData);
            this.InitProcess(x509);
        }

        private void GetParameter(SignatureRequestData reqData)
        {
            _parameterData = new ParameterData();
            // Every occurrence of the UrlSchemas text is removed before URL-decoding, so a key
            // passed with that prefix arrives bare.
            _parameterData.LoginKey = reqData.LoginKey.Replace(AppConfig.Instance.UrlSchemas, "").DecodeUrl();
            _parameterData.CsrfToken = reqData.CsrfToken;
            _parameterData.ClientId = reqData.ClientId;
            _parameterData.Action = reqData.ActionType;
            // One request id fills four fields; each handler reads the field named for its action,
            // so all of them hold the same value.
            _parameterData.InvoiceId = reqData.IdValue;
            _parameterData.AgreementId = reqData.IdValue;
            _parameterData.IdValue = reqData.IdValue;
            _parameterData.InvoiceReferenceNumber = reqData.IdValue;

            // Action was copied above while possibly empty, so it is assigned again after
            // defaulting; the default also rewrites the caller's reqData.ActionType.
            if (reqData.ActionType.IsNullOrEmpty())
            {
                reqData.ActionType = "invoiceSignedBySeller";
                _parameterData.Action = reqData.ActionType;
            }
        }

        /// <summary>
        /// Executes Signing RSA
        /// </summary>
        /// <param name="x509"></param>
        private void InitProcess(X509Certificate2 x509)
        {
            // Invalid Login Key
            if (_parameterData.LoginKey.IsNullOrEmpty())
            {
                // Returns before progress and the web client exist, and the timer is never
                // started, so nothing else may run on this path. The form has no window yet, and
                // Close would dispose it before the caller shows it, so it closes once shown.
                this.ResponseMessages = new ErrorMessages { ErrorCode = "401", Errors = "Phiên đăng nhập hết hạn" };
                this.Shown += (sender, e) => this.Close();
                return;
            }
            // The callback runs on the captured context, so it may touch the controls. A value at
            // or above Maximum (100, the ProgressBar default, since the designer sets none) stops
            // the timer, and this is how the final Report(100) ends the ticking.
            progress = new Progress<int>(value =>
            {
                // Values reported in this form top out at 100, the bar's Maximum; a larger value
                // would make this assignment throw ArgumentOutOfRangeException.
                progressBar1.Value = value;
                // Add a small delay to demonstrate progressbar completion
                System.Threading.Thread.Sleep(100);
                // Log progress state
                percentLabel.Text = string.Format("{0}% Completed", value);
                if (value >= progressBar1.Maximum)
                {
                    timer1.Stop();
                }
            });

            // Both are assigned only after the login check, so the early-return path leaves them
            // null.
            this._x509 = x509;
            this._webservices = new WelteriaRestServices(_parameterData.LoginKey, _parameterData.CsrfToken);
            // The timer starts before the handler, so the bar moves while the first download is
            // awaited, and it keeps running until the callback sees a value at Maximum.
            timer1.Start();

            /// Handle Sign Data
            if (_parameterData.Action == "invoiceSignedBySeller")
            {
                // Each handler is async void: it runs synchronously until its first await and then
                // returns here, so InitProcess finishes while the work continues. The handlers
                // catch failures around their web calls and report them through ProcessDone.
                SignXmlInvoice();
            }
            else if (_parameterData.Action == "addDigitalSignature")
            {
                this.AddDigitalSignature();
            }
            else if (_parameterData.Action == "toKhai100")
            {
                this.SignXmlToKhai100();
            }
            else if (_parameterData.Action == "message300")
            {
                this.SignXmlToMessage300();
            }
            else if (_parameterData.Action == "invoiceSignedByBuyer")
            {
                this.SignXmlInvoiceByBuyer();
            }
            else
            {
                // Handle sign for other ActionType
                SignXml();
            }
        }

        /// <summary>
        /// AddSignature
        /// </summary>
        private async void AddDigitalSignature()
        {
            // Registers the certificate with the server instead of signing XML. There is no
            // download and no Task.Delay, so this runs synchronously up to the
            // SendDigitalSignature await.
            try
            {
                //ENABLE TLS 1.1 and TLS 1.2
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                                                                | System.Net.SecurityProtocolType.Tls11
                                                                | System.Net.SecurityProtocolType.Tls12;

                var serialNumber = this._x509.SerialNumber;
                // Passing forIssuer as true makes GetTokenPartyName return the issuer's simple
                // name rather than the subject's.
                var issuedBy = this.GetTokenPartyName(this._x509, true);
                var fromDate = this._x509.NotBefore;
                var thruDate = this._x509.NotAfter;

                // NotBefore and NotAfter are local times, sent as text in the yyyy-MM-dd
                // HH:mm:ss.fff format with millisecond precision.
                RequestData requestData = new RequestData()
                {
                    IdValue = serialNumber,
                    IssuedBy = issuedBy,
                    FromDate = fromDate.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    ThruDate = thruDate.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                };

                // 45 and 100 are the only fixed steps here; the timer fills in between while the
                // send is awaited.
                progress.Report(45);
                await _webservices.SendDigitalSignature(requestData);
                progress.Report(100);
                this.ProcessDone("0", "Thêm chữ ký số thành công");
            }
            catch (RestException apiEx)
            {
                // Raises the bar to 100 only if it is still below 100. ProcessDone then reports
                // 100 again, which also stops the timer.
                this.changeProgressbarValue(null, 100);
                // RestException messages are passed on unchanged; other exceptions are wrapped in
                // a contextual message below.
                this.ProcessDone("-1", apiEx.Message);
            }
            catch (Exception ex)
            {
                this.changeProgressbarValue(null, 100);
                this.ProcessDone("-1", $"Xảy ra lỗi: {ex.Message} thêm chữ ký số. Hãy thử lại sau");
            }
        }

        /// <summary>
        /// Sign Xml To Khai 100
        /// </summary>
        private async void SignXmlToKhai100()
        {
            // Stays null if signing throws or returns null, and the outcome check after the upload
            // relies on that.
            Byte[] signedXml = null;
            //ENABLE TLS 1.1 and TLS 1.2
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                                                            | System.Net.SecurityProtocolType.Tls11
                                                            | System.Net.SecurityProtocolType.Tls12;
            // Reads the certificate's RSA private key, whichever provider holds it (CryptoAPI or
            // CNG), outside the try blocks.
            RSA rsa = _x509.GetRSAPrivateKey();
            // Assigned only inside the first try; each catch there returns, so it is definitely
            // set when signing starts.
            byte[] agreementData;
            // The awaited delay hands control back, so the constructor returns before the download
            // begins.
            try
            {
                //Wait after opened form
                await Task.Delay(5);

                /// Step 1: Pull Agreement Data xml
                agreementData = await _webservices.DownloadAgreement100Xml(_parameterData.AgreementId);
                // 55 marks the download as done; the timer advances the bar from here while
                // signing runs.
                progress.Report(55);
            }
            catch (RestException apiEx)
            {
                this.changeProgressbarValue(null, 100);
                this.ProcessDone("-1", apiEx.Message);
                return;
            }
            catch (Exception ex)
            {
                this.changeProgressbarValue(null, 100);
                this.ProcessDone("-1", $"Xảy ra lỗi: {ex.Message} khi thực hiện xác thực tờ khai. Hãy thử lại sau");
                return;
            }

            // Any signing exception is swallowed here, leaving signedXml null. The upload below
            // still runs, and the result becomes code 400 unless the upload itself throws.
            try
            {
                /// Step 2: Sign agreementData xml and save signed data
                signedXml = this.ExecuteSign(agreementData, _parameterData.AgreementId, "/TKhai/DSCKS/NNT", rsa);
                // Reported only when signing did not throw.
                progress.Report(88);
            }
            catch { }

            try
            {
                // Captured before the upload, so an upload that succeeds without signed data still
                // ends as code 400.
                var isSuccess = signedXml != null;
                // The signer is recorded as the certificate subject's simple name.
                var signedBy = this.GetTokenPartyName(this._x509);
                /// Step 3: Send Signed data
                await _webservices.SendSignedAgreementXml(signedXml, _parameterData.AgreementId, signedBy);
                progress.Report(100);

                if (isSuccess)
                {
                    this.ProcessDone("0", "Xác thực tờ khai thành công");
                }
                else
                {
                    this.ProcessDone("400", "Xác thực tờ khai lỗi");
                }
            }
            catch (RestException apiEx)
            {
                this.changeProgressbarValue(null, 100);
                this.ProcessDone("-1", apiEx.Message);
            }
            catch (Exception ex)
            {
                this.changeProgressbarValue(null, 100);
                this.ProcessDone("-1", $"Xảy ra lỗi: {ex.Message} khi thực hiện cập nhật trạng thái tờ khai. Hãy thử lại sau");
            }
        }

        /// <summary>
        /// Sign data to xml format
        /// </summary>
        private async void SignXml()
        {
            Byte[] signedXml = null;
            //ENABLE TLS 1.1 and TLS 1.2
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                                                            | System.Net.SecurityProtocolType.Tls11
                                                            | System.Net.SecurityProtocolType.Tls12;
            // Only "N" and "Y" are assigned below.
            string batchSigning = "N"; //Y: all(yet), N: single, AN: all(not yet), SN: single (not yet)
            // Collects the batch results; items whose signing returns null are left out.
            List<ItemData> signedDataList = new List<ItemData>();
            RSA rsa = _x509.GetRSAPrivateKey();
            // Holds either a byte[] for one document or an IEnumerable<ItemData> for a batch, and
            // its runtime type picks the mode.
            object pullData = null;
            string signedNode = null;
            try
            {
                //Wait after opened form
                await Task.Delay(5);

                /// Step 1: Pull Invoice Data xml
                pullData = await _webservices.PullXmlData(_parameterData.IdValue, _parameterData.Action);
                // Type.Name of a byte array is "Byte[]", which lowers to "byte[]", so one document
                // selects N. Any other type is treated as a batch and must be castable to
                // IEnumerable<ItemData> later.
                var dataType = pullData.GetType().Name;
                if (dataType.ToLower().Equals("byte[]"))
                {
                    batchSigning = "N";
                }
                else
                {
                    // Batch mode slows the timer from 300 ms to 1200 ms per tick. With Step 2 the
                    // bar then gains about 1.7 percent per second instead of about 6.7.
                    timer1.Interval = 1200;
                    batchSigning = "Y";
                }

                /// Get sign node
                signedNode = await _webservices.GetSignedNodeByType(_parameterData.Action);
                // The node path comes from the server for each action; without one there is
                // nowhere to place the signature, so the job ends here with code -1.
                if (signedNode == null)
                {
                    throw new Exception("Không tìm thấy chỗ ký hợp lệ");
                }

                progress.Report(45);
            }
            catch (RestException apiEx)
            {
                // There is no bar jump before ProcessDone here; ProcessDone's own Report(100)
                // fills the bar.
                this.ProcessDone("-1", apiEx.Message);
                return;
            }
            catch (Exception ex)
            {
                this.ProcessDone("-1", $"Xảy ra lỗi: {ex.Message} khi thực hiện ký hợp đồng. Hãy thử lại sau");
                return;
            }

            try
            {
                // The percent after signing is 88 for one document and 66 for a batch.
                int completePercentAfterSign = 88;
                if (signedNode != null)
                {
                    if (batchSigning.Equals("N"))
                    {
                        //Step 2: Sign invoiceData xml and save signed data
                        byte[] xmlData = (Byte[])pullData;
                        // The cast relies on the mode chosen above from the runtime type.
                        signedXml = this.ExecuteSign(xmlData, _parameterData.IdValue, signedNode, rsa);
                    }
                    else
                    {
                        // A failed cast or a throwing ExecSignData aborts the rest of the batch
                        // into the empty catch below, and items signed so far stay in
                        // signedDataList.
                        var items = (IEnumerable<ItemData>)pullData;

                        foreach (ItemData item in items)
                        {
                            var signedData = this.ExecuteSign(item.Data, item.Id, signedNode, rsa);
                            if (signedData != null)
                            {
                                // Signed bytes are decoded as UTF-8 into Content, and only the Id
                                // is carried over from the source item.
                                signedDataList.Add(new ItemData { Id = item.Id, Content = Encoding.UTF8.GetString(signedData, 0, signedData.Length) });
                            }
                        }

                        completePercentAfterSign = 66;
                    }
                }
                progress.Report(completePercentAfterSign);
            }
            catch { }

            try
            {
                /// Check Sign Status
                var isSuccess = false;
                if (batchSigning.Equals("Y"))
                    isSuccess = signedDataList.Count > 0;
                else
                    isSuccess = signedXml != null;

                var signedBy = this.GetTokenPartyName(this._x509);
                var responseMsg = String.Empty;
                // Defaults to "Y", so a response without an isSuccess entry counts as success.
                var success = "Y";

                ///Step 3: Send Signed data
                Dictionary<string, string> respData;
                // A batch goes through PushData as ItemData with string content; a single document
                // goes through PushXmlData as bytes.
                if (batchSigning.Equals("Y"))
                {
                    respData = await _webservices.PushData(signedDataList, this._parameterData.IdValue, signedBy, _parameterData.Action);
                }
                else
                {
                    respData = await _webservices.PushXmlData(signedXml, _parameterData.IdValue, signedBy, _parameterData.Action);
                }

                // If the message key is absent, responseMsg stays empty and becomes the Errors
                // text.
                if (respData.ContainsKey("message"))
                {
                    responseMsg = respData["message"];
                }

                if (respData.ContainsKey("isSuccess"))
                {
                    success = respData["isSuccess"];
                }

                
                progress.Report(100);
                
                // The outcome follows the server's isSuccess value compared exactly with "Y"; any
                // other value gives code 400.
                if (success.Equals("Y"))
                {
                    this.ProcessDone("0", responseMsg);
                }
                else
                {
                    this.ProcessDone("400", responseMsg);
                }

            }
            catch (RestException apiEx)
            {
                this.changeProgressbarValue(null, 100);
                this.ProcessDone("-1", apiEx.Message);
            }
            catch (Exception ex)
            {
                this.changeProgressbarValue(null, 100);
                this.ProcessDone("-1", $"Xảy ra lỗi: {ex.Message} khi thực hiện ký. Hãy thử lại sau");
            }
        }


        /// <summary>
        /// Sign Xml To Message 300
        /// </summary>
        private async void SignXmlToMessage300()
        {
            // Follows the same three-step shape as SignXmlToKhai100, but with the message-300
            // download and upload calls, the /TBao/DSCKS/NNT node and 78 reported after signing.
            Byte[] signedXml = null;
            //ENABLE TLS 1.1 and TLS 1.2
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                                                            | System.Net.SecurityProtocolType.Tls11
                                                            | System.Net.SecurityProtocolType.Tls12;
            RSA rsa = _x509.GetRSAPrivateKey();
            byte[] agreementData;
            try
            {
                //Wait after opened form
                await Task.Delay(5);

                /// Step 1: Pull Agreement Data xml
                agreementData = await _webservices.DownloadAgrtMessage300XmlAsync(_parameterData.AgreementId);
                progress.Report(55);
            }
            catch (RestException apiEx)
            {
                this.changeProgressbarValue(null, 100);
                this.ProcessDone("-1", apiEx.Message);
                return;
            }
            catch (Exception ex)
            {
                this.changeProgressbarValue(null, 100);
                this.ProcessDone("-1", $"Xảy ra lỗi: {ex.Message} khi thực hiện xác thực thông báo sai sót. Hãy thử lại sau");
                return;
            }

            // Signing failures are swallowed as in the other handlers, and they end as code 400
            // after the upload.
            try
            {
                /// Step 2: Sign agreementData xml and save signed data
                signedXml = this.ExecuteSign(agreementData, _parameterData.AgreementId, "/TBao/DSCKS/NNT", rsa);
                progress.Report(78);
            }
            catch { }

            try
            {
                var isSuccess = signedXml != null;
                var signedBy = this.GetTokenPartyName(this._x509);

                /// Step 3: Send Signed data
                await _webservices.SendSignedAgreementMessage300Xml(
                    signedXml,
                    _parameterData.AgreementId,
                    signedBy);

                progress.Report(100);
                if (isSuccess)
                {
                    this.ProcessDone("0", "Xác thực thông báo sai sót thành công");
                }
                else
                {
                    this.ProcessDone("400", "Xảy ra lỗi xác thực thông báo sai sót");
                }
            }
            catch (RestException apiEx)
            {
                this.changeProgressbarValue(null, 100);
                this.ProcessDone("-1", apiEx.Message);
            }
            catch (Exception ex)
            {
                this.changeProgressbarValue(null, 100);
                this.ProcessDone("-1", $"Xảy ra lỗi: {ex.Message} khi thực hiện cập nhật trạng thái tờ khai. Hãy thử lại sau");
            }
        }

        /// <summary>
        /// Sign Invoice By Buyer
        /// </summary>
        private async void SignXmlInvoiceByBuyer()
        {
            Byte[] signedXml = null;
            //ENABLE TLS 1.1 and TLS 1.2
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                                                            | System.Net.SecurityProtocolType.Tls11
                                                            | System.Net.SecurityProtocolType.Tls12;
            RSA rsa = _x509.GetRSAPrivateKey();
            byte[] invoiceData;
            // Header fields are fetched by reference; its invoiceId entry, not the reference
            // number, is the id passed to signing.
            Dictionary<string, string> invoiceHeaderData;
            try
            {
                //Wait after opened form
                await Task.Delay(5);

                /// Step 1: Pull Invoice Data xml
                invoiceData = await _webservices.DownloadInvoiceXmlByReference(_parameterData.InvoiceReferenceNumber);
                // Runs after the XML download; a failure in either call takes the catch paths
                // below.
                invoiceHeaderData = await _webservices.GetInvoiceHeaderByReference(_parameterData.InvoiceReferenceNumber);
                progress.Report(55);
            }
            catch (RestException apiEx)
            {
                this.changeProgressbarValue(null, 100);
                this.ProcessDone("-1", apiEx.Message);
                return;
            }
            catch (Exception ex)
            {
                this.changeProgressbarValue(null, 100);
                // Passes the raw exception message, with no added context.
                this.ProcessDone("-1", ex.Message);
                return;
            }

            // A missing invoiceId key throws KeyNotFoundException here, which is swallowed like a
            // signing failure and leaves signedXml null.
            try
            {
                /// Step 2: Sign invoiceData xml and save signed data
                signedXml = this.ExecuteSign(invoiceData, invoiceHeaderData["invoiceId"], "/HDon/DSCKS/NMua", rsa);
                progress.Report(78);
            }
            catch { }

            try
            {
                // As in the other handlers, success means signing produced data. The upload below
                // identifies the invoice by reference number and the request's ClientId.
                var isSuccess = signedXml != null;
                var signedBy = this.GetTokenPartyName(this._x509);

                /// Step 3: Send Signed data
                await _webservices.SendSignedInvoiceBuyerXml(
                    signedXml,
                    _parameterData.InvoiceReferenceNumber,
                    _parameterData.ClientId);

                progress.Report(100);
                if (isSuccess)
                {
                    this.ProcessDone("0", "Xác thực hóa đơn thành công");
                }
                else
                {
                    this.ProcessDone("400", "Xác thực lỗi");
                }
            }
            catch (RestException apiEx)
            {
                this.changeProgressbarValue(null, 100);
                this.ProcessDone("-1", apiEx.Message);
            }
            catch (Exception ex)
            {
                this.changeProgressbarValue(null, 100);
                this.ProcessDone("-1", ex.Message);
            }
        }

        /// <summary>
        /// Sign invoice Xml
        /// </summary>
        private async void SignXmlInvoice()
        {
            // This is the handler for an empty action: the invoice downloaded by InvoiceId is
            // signed into node /HDon/DSCKS/NBan in the same download, sign and upload sequence.
            Byte[] signedXml = null;
            //ENABLE TLS 1.1 and TLS 1.2
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                                                            | System.Net.SecurityProtocolType.Tls11
                                                            | System.Net.SecurityProtocolType.Tls12;
            RSA rsa = _x509.GetRSAPrivateKey();
            byte[] invoiceData;

            try
            {
                //Wait after opened form
                await Task.Delay(5);

                /// Step 1: Pull Invoice Data xml
                invoiceData = await _webservices.DownloadInvoiceXmlAsync(_parameterData.InvoiceId);
                progress.Report(55);
            }
            catch (RestException apiEx)
            {
                this.changeProgressbarValue(null, 100);
                this.ProcessDone("-1", apiEx.Message);
                return;
            }
            catch (Exception ex)
            {
                this.changeProgressbarValue(null, 100);
                this.ProcessDone("-1", $"Xảy ra lỗi: {ex.Message} khi thực hiện xác nhận chữ ký. Hãy thử lại sau");
                return;
            }

            try
            {
                /// Step 2: Sign invoiceData xml and save signed data
                signedXml = this.ExecuteSign(invoiceData, _parameterData.InvoiceId, "/HDon/DSCKS/NBan", rsa);
                progress.Report(78);
            }
            catch { }

            try
            {
                var isSuccess = signedXml != null;
                var signedBy = this.GetTokenPartyName(this._x509);

                /// Step 3: Send Signed data
                await _webservices.SendSignedInvoiceXml(signedXml, _parameterData.InvoiceId, signedBy);

                progress.Report(100);
                if (isSuccess)
                {
                    this.ProcessDone("0", "Xác thực hóa đơn thành công");
                }
                else
                {
                    this.ProcessDone("400", "Xác thực lỗi");
                }
            }
            catch (RestException apiEx)
            {
                this.changeProgressbarValue(null, 100);
                this.ProcessDone("-1", apiEx.Message);
            }
            catch (Exception ex)
            {
                this.changeProgressbarValue(null, 100);
                this.ProcessDone("-1", $"Xảy ra lỗi: {ex.Message} khi thực hiện xác nhận chữ ký. Hãy thử lại sau");
            }
        }

        /// <summary>
        /// Sets Step to 0 so timer ticks add nothing while the blocking sign runs, then restores
        /// the step (2 by default, the designer value). If ExecSignData throws, the restore is
        /// skipped and Step stays 0, so ticks stop moving the bar until an explicit Report does.
        /// </summary>
        private byte[] ExecuteSign(byte[] data, string signDataId, string nodePath, RSA rsa, int progressStepAfterSign = 2)
        {
            this.progressBar1.Step = 0;

            /// Execute Signing        
            byte[] signedXml = SignInvoiceXml.ExecSignData(data, signDataId, nodePath, rsa, this._x509);

            this.progressBar1.Step = progressStepAfterSign;

            return signedXml;
        }

        /// <summary>
        /// GetNameInfo with SimpleName returns the subject's simple name, or the issuer's when
        /// forIssuer is true.
        /// </summary>
        private string GetTokenPartyName(X509Certificate2 certificate, bool forIssuer = false)
        {
            return certificate.GetNameInfo(X509NameType.SimpleName, forIssuer);
        }

        /// <summary>
        /// Intercept Timer
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Example with Step 2 and Maximum 100: value 96 is below 98, so it moves to 98, and at
            // 98 ticks stop changing it, leaving the last two percent to an explicit Report.
            // During signing Step is 0, so each tick reports the same value.
            var step = progressBar1.Step;
            if (progressBar1.Value < (progressBar1.Maximum - step))
            {
                this.changeProgressbarValue(step, null);
            }
        }

        //Change progressbar work
        private void changeProgressbarValue(int? incrementValue, int? minValue)
        {
            // Serialises the read-then-report step. Report only posts to the UI context, so the
            // Value read here can lag reports still pending. Examples: value 40 with (2, null)
            // reports 42, and value 40 with (null, 100) reports 100. A full bar reports nothing,
            // and so do both arguments null or both set.
            lock (progressValueLock)
            {
                var value = progressBar1.Value;
                // A full bar is final; this return keeps later calls from moving it.
                if (progressBar1.Value >= progressBar1.Maximum)
                {
                    return;
                }
                if (incrementValue == null && minValue == null)
                {
                    return;
                }

                if (minValue == null)
                {
                    progress.Report(value + incrementValue.Value);
                }
                else if (incrementValue == null && value < minValue)
                {
                    progress.Report(minValue.Value);
                }
            }
        }

        /// <summary>
        /// Processing Xml is Done
        /// </summary>
        private async void ProcessDone(string code, string message)
        {
            // Reports 100 first, which stops the timer through the progress callback, then waits
            // 150 ms so the full bar is visible before closing. Callers don't await this method;
            // they return right after calling it.
            progress.Report(100);
            await Task.Delay(150);
            // ResponseMessages is set before Close, so it is in place once the form has closed.
            this.ResponseMessages = new ErrorMessages { ErrorCode = code, Errors = message };
            this.Close();
        }
    }
}
