using EInvoiceTools.Models;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace EInvoiceTools.Tests
{
    /// <summary>
    /// One test for each action of Form1 on a fresh copy of stubs/data, then the error paths.
    /// </summary>
    public class Form1Tests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so every test starts from a fresh copy of
        /// the data.
        /// </summary>
        public Form1Tests()
        {
            Signing.ResetData();
        }

        static void AssertResult(ErrorMessages result, string errorCode, string errors)
        {
            Assert.Equal(errorCode, result.ErrorCode);
            Assert.Equal(errors, result.Errors);
        }

        [Fact]
        public void SellerSignsInvoiceNamedOrByDefault()
        {
            // The empty action type must behave like seller signing. The data is reset inside the
            // loop so the second pass signs an unsigned invoice.
            foreach (var actionType in new[] { "invoiceSignedBySeller", "" })
            {
                Signing.ResetData();
                AssertResult(Signing.Run(actionType, "INV001"), "0", "Xác thực hóa đơn thành công");
                Signing.AssertSignedAt(Signing.Stored("INV001"), "/HDon/DSCKS/NBan");
            }
        }

        [Fact]
        public void AddsDigitalSignature()
        {
            // No idValue is needed here; the check reads the certificate record that the server
            // appended.
            AssertResult(Signing.Run("addDigitalSignature", null), "0", "Thêm chữ ký số thành công");

            // Single() also checks that exactly one record was written.
            var record = JObject.Parse(File.ReadAllLines(Path.Combine(Signing.DataFolder, "digital-signatures.txt")).Single());
            var certificate = Signing.Certificate;
            Assert.Equal(certificate.SerialNumber, (string)record["IdValue"]);
            Assert.Equal(certificate.GetNameInfo(X509NameType.SimpleName, true), (string)record["IssuedBy"]);
            // NotBefore and NotAfter are local times, formatted with milliseconds, for example
            // "2024-01-31 09:05:00.000".
            Assert.Equal(certificate.NotBefore.ToString("yyyy-MM-dd HH:mm:ss.fff"), (string)record["FromDate"]);
            Assert.Equal(certificate.NotAfter.ToString("yyyy-MM-dd HH:mm:ss.fff"), (string)record["ThruDate"]);
        }

        [Theory]
        [InlineData("toKhai100", "TK001", "Xác thực tờ khai thành công", "/TKhai/DSCKS/NNT")]
        [InlineData("message300", "TB001", "Xác thực thông báo sai sót thành công", "/TBao/DSCKS/NNT")]
        public void SignsRegistrationAndErrorNotice(string actionType, string id, string message, string nodePath)
        {
            AssertResult(Signing.Run(actionType, id), "0", message);
            Signing.AssertSignedAt(Signing.Stored(id), nodePath);
        }

        [Fact]
        public void BuyerSignsAfterSeller()
        {
            // The seller's signature comes first, so this test also checks that adding the buyer's
            // signature leaves the seller's one verifying.
            Signing.Run("invoiceSignedBySeller", "INV001");

            AssertResult(Signing.Run("invoiceSignedByBuyer", "INV001"), "0", "Xác thực hóa đơn thành công");
            Signing.AssertSignedAt(Signing.Stored("INV001"), "/HDon/DSCKS/NBan", "/HDon/DSCKS/NMua");
        }

        [Fact]
        public void OtherActionSignsOneDocumentOrABatch()
        {
            // A single id is answered as one XML document, while the comma-separated ids below are
            // answered as a JSON batch, and the stored message lists every id saved.
            AssertResult(Signing.Run("contractSigning", "HD001"), "0", "Đã lưu tài liệu đã ký: HD001");
            Signing.AssertSignedAt(Signing.Stored("HD001"), "/HDong/DSCKS/BenA");

            Signing.ResetData();
            AssertResult(Signing.Run("contractSigning", "HD001,HD002"), "0", "Đã lưu tài liệu đã ký: HD001, HD002");
            Signing.AssertSignedAt(Signing.Stored("HD001"), "/HDong/DSCKS/BenA");
            Signing.AssertSignedAt(Signing.Stored("HD002"), "/HDong/DSCKS/BenA");
        }

        [Fact]
        public void EmptyLoginKeyHasExpired()
        {
            // The login key is empty after the scheme; this must give code 401 and leave the
            // invoice byte for byte as shipped.
            AssertResult(Signing.Run("invoiceSignedBySeller", "INV001", "einvoicetools:"), "401", "Phiên đăng nhập hết hạn");
            Assert.Equal(File.ReadAllBytes(Path.Combine(Signing.ShippedData, "INV001.xml")), File.ReadAllBytes(Path.Combine(Signing.DataFolder, "INV001.xml")));
        }

        [Fact]
        public void ErrorPaths()
        {
            // A wrong, non-empty key gives -1 and a different message from the empty key above.
            AssertResult(Signing.Run("invoiceSignedBySeller", "INV001", "einvoicetools:wrong-key"), "-1", "Phiên đăng nhập hết hạn. Hãy đăng nhập và thử lại sau");
            AssertResult(Signing.Run("invoiceSignedBySeller", "INV404"), "-1", "Lỗi: Không tìm thấy tài liệu INV404 - Mã lỗi: NotFound");

            // This invoice has no DSCKS element, so it has no node to take the seller's signature.
            File.WriteAllText(Path.Combine(Signing.DataFolder, "INV002.xml"), "<HDon><DLHDon Id=\"INV002\" /></HDon>");
            AssertResult(Signing.Run("invoiceSignedBySeller", "INV002"), "400", "Xác thực lỗi");
        }
    }
}
