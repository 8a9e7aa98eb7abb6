/*
 * Test harness shared by the test classes. Its static constructor starts one STA thread for every
 * Form1 run, copies the shipped data to a temp folder, and starts StubServer on a free loopback
 * port. It then points AppConfig.Instance.ApiBaseUri at that server and waits until the port
 * accepts connections. Run queues a form on that thread and blocks until it closes, and Load,
 * Stored and AssertSignedAt read back and verify the documents. The assembly attribute turns off
 * parallel tests, since all of them share the one server and data folder.
 */
using EInvoiceTools.Common;
using EInvoiceTools.Models;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EInvoiceTools.Tests
{
    /// <summary>
    /// Runs Form1 as Program.Main does, against the stand-in web service of stubs/ on a free
    /// loopback port, serving a copy of stubs/data.
    /// </summary>
    public static class Signing
    {
        /// <summary>
        /// The scheme "einvoicetools:" followed by "demo-key", the key the server is started with.
        /// </summary>
        public const string LoginKey = "einvoicetools:demo-key";
        // A self-signed certificate with its RSA key, made with openssl and loaded from PKCS#12.
        public static readonly X509Certificate2 Certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test-certificate.pfx"), "test");
        /// <summary>
        /// The Guid gives every test run its own folder.
        /// </summary>
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "einvoicetools-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string ShippedData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        // Mono's WinForms runs forms on one thread only, so every run goes to this one.
        static readonly BlockingCollection<Action> FormThreadWork = new BlockingCollection<Action>();

        static Signing()
        {
            var formThread = new Thread(() =>
            {
                foreach (var work in FormThreadWork.GetConsumingEnumerable())
                {
                    work();
                }
            }) { IsBackground = true };
            formThread.SetApartmentState(ApartmentState.STA);
            formThread.Start();

            // Port 0 lets the system choose a free port. The probe is stopped again so the server
            // can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            ResetData();
            var serverArgs = new[] { port.ToString(), "demo-key", DataFolder };
            // A background thread, because the server's Main loops forever and must not keep the
            // process alive.
            new Thread(() => StubServer.StubServer.Main(serverArgs)) { IsBackground = true }.Start();
            AppConfig.Instance.ApiBaseUri = $"http://127.0.0.1:{port}/rest/s1";
            // Up to 51 attempts, 100 ms apart. On the last failure the SocketException is not
            // caught, so the static constructor throws.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException) when (tries < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Gives the server a fresh copy of stubs/data.
        /// </summary>
        public static void ResetData()
        {
            // CreateDirectory does nothing when the folder exists. Deleting first also removes
            // files a test added, such as digital-signatures.txt or INV002.xml.
            Directory.CreateDirectory(DataFolder);
            foreach (var file in Directory.GetFiles(DataFolder))
            {
                File.Delete(file);
            }
            foreach (var file in Directory.GetFiles(ShippedData))
            {
                File.Copy(file, Path.Combine(DataFolder, Path.GetFileName(file)));
            }
        }

        /// <summary>
        /// Shows Form1 for the request until it closes itself, and returns its ResponseMessages.
        /// </summary>
        public static ErrorMessages Run(string actionType, string idValue, string loginKey = LoginKey)
        {
            // Created unstarted, so that RunSynchronously runs it on the form thread. Wait then
            // blocks the test for up to 60 seconds.
            var run = new Task<ErrorMessages>(() =>
            {
                var form = new Form1(Certificate, new SignatureRequestData { LoginKey = loginKey, CsrfToken = "csrf", ClientId = "client-1", ActionType = actionType, IdValue = idValue });
                form.ShowDialog();
                return form.ResponseMessages;
            });
            FormThreadWork.Add(run.RunSynchronously);
            Assert.True(run.Wait(TimeSpan.FromSeconds(60)), "the form did not close");
            return run.Result;
        }

        public static XmlDocument Load(byte[] data)
        {
            // PreserveWhitespace keeps the signed content as it was written; if whitespace were
            // dropped, the digests would no longer match.
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(new MemoryStream(data));
            return document;
        }

        public static XmlDocument Stored(string id)
        {
            return Load(File.ReadAllBytes(Path.Combine(DataFolder, id + ".xml")));
        }

        /// <summary>
        /// Each node holds a Signature by the test certificate that verifies.
        /// </summary>
        public static void AssertSignedAt(XmlDocument document, params string[] nodePaths)
        {
            foreach (var nodePath in nodePaths)
            {
                // local-name() matches the Signature element whatever its namespace prefix, but
                // only as a direct child of the node.
                var signature = (XmlElement)document.SelectSingleNode(nodePath + "/*[local-name()='Signature']");
                Assert.True(signature != null, $"no signature at {nodePath}");
                var signedXml = new SignedXml(document);
                signedXml.LoadXml(signature);
                // With true, only the signature value is checked against this certificate's key,
                // and the chain is not validated, so the self-signed certificate passes.
                Assert.True(signedXml.CheckSignature(Certificate, true), $"the signature at {nodePath} does not verify");
            }
        }
    }
}
