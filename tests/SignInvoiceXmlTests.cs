/*
 * Calls ExecSignData directly on the shipped INV001 invoice with the test certificate. Signing at
 * two nodes in turn must leave both signatures verifying, and a node path the document lacks must
 * give null.
 */
using EInvoiceTools.Business;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace EInvoiceTools.Tests
{
    public class SignInvoiceXmlTests
    {
        static readonly byte[] Invoice = File.ReadAllBytes(Path.Combine(Signing.ShippedData, "INV001.xml"));
        /// <summary>
        /// The private key of Certificate, so AssertSignedAt can verify the signatures against that
        /// certificate.
        /// </summary>
        static readonly RSA Rsa = Signing.Certificate.GetRSAPrivateKey();

        [Fact]
        public void SignatureAtTheNodeVerifiesAndASecondOneLeavesItValid()
        {
            var sellerSigned = SignInvoiceXml.ExecSignData(Invoice, "INV001", "/HDon/DSCKS/NBan", Rsa, Signing.Certificate);
            Signing.AssertSignedAt(Signing.Load(sellerSigned), "/HDon/DSCKS/NBan");

            var bothSigned = SignInvoiceXml.ExecSignData(sellerSigned, "INV001", "/HDon/DSCKS/NMua", Rsa, Signing.Certificate);
            Signing.AssertSignedAt(Signing.Load(bothSigned), "/HDon/DSCKS/NBan", "/HDon/DSCKS/NMua");
        }

        [Fact]
        public void NullWhenTheDocumentHasNoSuchNode()
        {
            Assert.Null(SignInvoiceXml.ExecSignData(Invoice, "INV001", "/TKhai/DSCKS/NNT", Rsa, Signing.Certificate));
        }
    }
}
