// STAND-IN for the e-invoicing web service, which can't be had on this machine. It serves the
// calls that src/WelteriaWebservices/WelteriaRestServices.cs makes, on 127.0.0.1, and does their
// work on the documents of its data folder (<id>.xml).
// Usage: mono StubServer.exe <port> <login key> <data folder>
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace StubServer
{
    public class StubServer
    {
        static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        string _apiKey;
        string _dataFolder;

        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
            listener.Start();
            Console.WriteLine($"Stand-in web service on http://127.0.0.1:{args[0]}/, data in {args[2]}");
            var server = new StubServer { _apiKey = args[1], _dataFolder = args[2] };
            while (true)
            {
                server.Handle(listener.GetContext());
            }
        }

        class Reply : Exception
        {
            public HttpStatusCode Status;
            public Reply(HttpStatusCode status, string message) : base(message) { Status = status; }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                byte[] body;
                using (var stream = new MemoryStream())
                {
                    request.InputStream.CopyTo(stream);
                    body = stream.ToArray();
                }
                var path = request.Url.AbsolutePath;
                var route = path.Substring(Math.Max(0, path.IndexOf("/welteria-")));
                var reply = Route(request, route, body, out var contentType);
                Send(response, HttpStatusCode.OK, contentType, reply);
            }
            catch (Reply ex)
            {
                Send(response, ex.Status, "application/json", JsonConvert.SerializeObject(new { errors = ex.Message }));
            }
            catch (Exception ex)
            {
                Send(response, HttpStatusCode.BadRequest, "application/json", JsonConvert.SerializeObject(new { errors = ex.Message }));
            }
            Console.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} -> {response.StatusCode}");
        }

        static void Send(HttpListenerResponse response, HttpStatusCode status, string contentType, object reply)
        {
            var bytes = reply as byte[] ?? Encoding.UTF8.GetBytes((string)reply);
            response.StatusCode = (int)status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        object Route(HttpListenerRequest request, string route, byte[] body, out string contentType)
        {
            contentType = "application/json";
            var document = Regex.Match(route, @"^/welteria-(invoice/(invoices|using-register|errors-announcement)|entry/invoices)/([^/]+)/([a-z-]+)$");
            var action = document.Success ? document.Groups[4].Value : route;

            if (action != "header-info" && action != "complete-signing-buyer" && request.Headers["api_key"] != _apiKey)
            {
                throw new Reply(HttpStatusCode.Unauthorized, "Phiên đăng nhập hết hạn");
            }

            var id = document.Groups[3].Value;
            switch (action)
            {
                case "seller-signing":
                case "xml":
                    contentType = "application/xml";
                    return ReadDocument(id);
                case "header-info":
                    var dataElement = (XmlElement)Load(ReadDocument(id)).SelectSingleNode("//*[@Id]");
                    return JsonConvert.SerializeObject(new { invoiceId = dataElement?.GetAttribute("Id") });
                case "complete-signing-seller":
                case "complete-signing-buyer":
                    var form = ReadMultipart(request.ContentType, body);
                    if (action == "complete-signing-buyer" && (!form.ContainsKey("clientId") || form["clientId"].Length == 0))
                    {
                        throw new Reply(HttpStatusCode.BadRequest, "Thiếu clientId");
                    }
                    if (form.ContainsKey("contentFile"))
                    {
                        if (action == "complete-signing-seller" && (!form.ContainsKey("signedBy") || form["signedBy"].Length == 0))
                        {
                            throw new Reply(HttpStatusCode.BadRequest, "Thiếu signedBy");
                        }
                        if (!SignaturesValid(form["contentFile"]))
                        {
                            throw new Reply(HttpStatusCode.BadRequest, "Chữ ký không hợp lệ");
                        }
                        File.WriteAllBytes(DocumentPath(id), form["contentFile"]);
                    }
                    return "{}";
                case "/welteria-common/signed-node-path":
                    var signingType = request.QueryString["signingType"] ?? "";
                    var nodePaths = JObject.Parse(File.ReadAllText(Path.Combine(_dataFolder, "signing-nodes.json")));
                    if (nodePaths[signingType] == null)
                    {
                        throw new Reply(HttpStatusCode.BadRequest, $"Không có chỗ ký cho loại {signingType}");
                    }
                    return JsonConvert.SerializeObject(new { signingNodePath = (string)nodePaths[signingType] });
                case "/welteria-common/signing":
                    var ids = ((string)JObject.Parse(Encoding.UTF8.GetString(body))["idValue"] ?? "").Split(',');
                    if (ids.Length == 1)
                    {
                        contentType = "application/xml";
                        return ReadDocument(ids[0]);
                    }
                    return JsonConvert.SerializeObject(new { data = ids.Select(item => new { id = item, data = ReadDocument(item) }) });
                case "/welteria-common/complete-signing":
                    return CompleteSigning(request.ContentType, body);
                case "/welteria-party/digital-signatures":
                    var record = JObject.Parse(Encoding.UTF8.GetString(body));
                    if (string.IsNullOrEmpty((string)record["IdValue"]))
                    {
                        throw new Reply(HttpStatusCode.BadRequest, "Thiếu IdValue");
                    }
                    File.AppendAllText(Path.Combine(_dataFolder, "digital-signatures.txt"), record.ToString(Newtonsoft.Json.Formatting.None) + "\n");
                    return "{}";
            }
            throw new Reply(HttpStatusCode.NotFound, $"Không có {route}");
        }

        /// <summary>
        /// A batch comes as JSON (sent as multipart/form-data without a boundary), one document
        /// as multipart. Stores every document whose signatures are valid; "N" when nothing arrived
        /// or a signature fails.
        /// </summary>
        string CompleteSigning(string contentType, byte[] body)
        {
            var documents = new Dictionary<string, byte[]>();
            if (body.Length > 0 && body[0] == '{')
            {
                foreach (var item in JObject.Parse(Encoding.UTF8.GetString(body))["requestData"] ?? new JArray())
                {
                    documents[(string)item["Id"]] = Encoding.UTF8.GetBytes((string)item["Content"] ?? "");
                }
            }
            else
            {
                var form = ReadMultipart(contentType, body);
                if (form.ContainsKey("contentFile"))
                {
                    documents[Encoding.UTF8.GetString(form["idValue"])] = form["contentFile"];
                }
            }

            if (documents.Count == 0)
            {
                return JsonConvert.SerializeObject(new { isSuccess = "N", message = "Không nhận được tài liệu đã ký" });
            }
            var stored = documents.Keys.Where(key => SignaturesValid(documents[key])).ToList();
            foreach (var key in stored)
            {
                File.WriteAllBytes(DocumentPath(key), documents[key]);
            }
            var invalid = documents.Keys.Except(stored).ToList();
            var message = $"Đã lưu tài liệu đã ký: {string.Join(", ", stored)}" + (invalid.Count > 0 ? $"; chữ ký không hợp lệ: {string.Join(", ", invalid)}" : "");
            return JsonConvert.SerializeObject(new { isSuccess = invalid.Count == 0 ? "Y" : "N", message });
        }

        string DocumentPath(string id)
        {
            return Path.Combine(_dataFolder, id + ".xml");
        }

        byte[] ReadDocument(string id)
        {
            var path = DocumentPath(id);
            if (!File.Exists(path))
            {
                throw new Reply(HttpStatusCode.NotFound, $"Không tìm thấy tài liệu {id}");
            }
            return File.ReadAllBytes(path);
        }

        static XmlDocument Load(byte[] data)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            using (var stream = new MemoryStream(data))
            {
                document.Load(stream);
            }
            return document;
        }

        /// <summary>
        /// True when the document has at least one Signature and every one of them verifies.
        /// </summary>
        static bool SignaturesValid(byte[] data)
        {
            var document = Load(data);
            var signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).Cast<XmlElement>().ToList();
            return signatures.Count > 0 && signatures.All(signature =>
            {
                var signedXml = new SignedXml(document);
                signedXml.LoadXml(signature);
                return signedXml.CheckSignature();
            });
        }

        /// <summary>
        /// The parts of a multipart/form-data body by name, each as bytes.
        /// </summary>
        static Dictionary<string, byte[]> ReadMultipart(string contentType, byte[] body)
        {
            var parts = new Dictionary<string, byte[]>();
            var boundary = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
            if (boundary == "")
            {
                return parts;
            }
            var text = Latin1.GetString(body);
            foreach (var part in text.Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                var headerEnd = part.IndexOf("\r\n\r\n");
                var name = Regex.Match(part, "name=\"?([^\";\r\n]+)");
                if (headerEnd < 0 || !name.Success || name.Index > headerEnd)
                {
                    continue;
                }
                var content = part.Substring(headerEnd + 4);
                parts[name.Groups[1].Value] = Latin1.GetBytes(content.EndsWith("\r\n") ? content.Substring(0, content.Length - 2) : content);
            }
            return parts;
        }
    }
}
