using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace EInvoiceTools.Business
{
    public static class SignInvoiceXml
    {
        /// <summary>
        /// Signs the element whose Id is signDataId (RSA-SHA256, SHA-256 digest, the certificate in
        /// KeyInfo) and appends the Signature to the node at nodePath. Returns the whole document
        /// as UTF-8 bytes, or null when the document has no node at nodePath.
        /// </summary>
        public static byte[] ExecSignData(byte[] data, string signDataId, string nodePath, RSA rsa, X509Certificate2 x509)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            using (var stream = new MemoryStream(data))
            {
                document.Load(stream);
            }

            var signNode = document.SelectSingleNode(nodePath);
            if (signNode == null)
            {
                return null;
            }

            var signedXml = new SignedXml(document) { SigningKey = rsa };
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
            signedXml.AddReference(new Reference("#" + signDataId) { DigestMethod = SignedXml.XmlDsigSHA256Url });
            signedXml.KeyInfo = new KeyInfo();
            signedXml.KeyInfo.AddClause(new KeyInfoX509Data(x509));
            signedXml.ComputeSignature();
            signNode.AppendChild(document.ImportNode(signedXml.GetXml(), true));

            using (var output = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(output, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    document.Save(writer);
                }
                return output.ToArray();
            }
        }
    }
}
