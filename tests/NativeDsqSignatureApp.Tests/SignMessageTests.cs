/*
 * Sends command 1 with a raw JSON array as commandData: e-mail, content and signature type. The
 * happy path checks both outputs cryptographically, an XML signature whose ds:Object with Id "DSQ"
 * holds the content and a base64 PKCS#7 whose embedded content is the same UTF-8 text. The rules
 * test covers an unknown user (10), empty or missing fields (13) and an expired certificate (11).
 * It also checks that a non-matching "server" certificate in the store does not stop signing, and
 * that with two matching certificates the signer is the "alice-later" one. The first test puts a
 * certificate into the real CurrentUser store and looks it up by e-mail.
 */
using System;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Xunit;

namespace NativeDsqSignatureApp.Tests
{
    public class SignMessageTests
    {
        private static NativeMessageResponse Sign(IRequestProcessorService service, String commandData)
        {
            // commandData is spliced in as raw JSON, so callers pass an array literal and a
            // missing element stays missing rather than becoming empty.
            return RequestProcessorServiceTests.Process(service, "{\"commandCode\":1,\"commandData\":" + commandData + ",\"id\":\"s\"}");
        }

        [Fact]
        public void StoreCertificatesOutliveTheClosedStore()
        {
            // Building from RawData keeps only the DER bytes, so the store gets the public
            // certificate without its private key.
            X509Certificate2 certificate = new X509Certificate2(TestCryptographyWrapper.Load("inactive").RawData);
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            try
            {
                X509Certificate2 found = new X509CertificateService().FindUserCertificate("carol@example.org");

                Assert.NotNull(found);
                Assert.Equal(certificate.Thumbprint, found.Thumbprint);
            }
            finally
            {
                // Removal runs in finally so that a failed assertion does not leave the test
                // certificate in the user's real store.
                store.Remove(certificate);
                store.Close();
            }
        }

        [Fact]
        public void SignMessageGivesAnXmlAndAPkcs7SignatureOfTheContent()
        {
            // The JSON escape \\n reaches the program as a real newline, which the test expects
            // back intact in both signatures.
            NativeMessageResponse response = Sign(TestCryptographyWrapper.Processor(true, "alice"), "[\"alice@example.org\",\"héllo\\nworld\",\"DSQ\"]");

            Assert.Equal(0, response.errorCode);
            XmlDocument document = new XmlDocument();
            // Keeping whitespace makes the loaded document the same as the one that was digested,
            // so CheckSignature compares like with like.
            document.PreserveWhitespace = true;
            document.LoadXml(response.commandResultData[0]);
            SignedXml signedXml = new SignedXml(document);
            signedXml.LoadXml(document.DocumentElement);
            Assert.True(signedXml.CheckSignature());
            XmlNamespaceManager namespaces = new XmlNamespaceManager(document.NameTable);
            namespaces.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
            // Object sits in the XMLDSig namespace, so the XPath needs the "ds" prefix bound
            // above; an unprefixed name would match nothing.
            Assert.Equal("héllo\nworld", document.SelectSingleNode("//ds:Object[@Id='DSQ']", namespaces).InnerText);

            SignedCms signedCms = new SignedCms();
            signedCms.Decode(Convert.FromBase64String(response.commandResultData[1]));
            // Passing true verifies only the signature, not the certificate chain, so test
            // certificates without a trusted root still pass.
            signedCms.CheckSignature(true);
            // The content decodes from the CMS itself, so the PKCS#7 is attached rather than
            // detached.
            Assert.Equal("héllo\nworld", Encoding.UTF8.GetString(signedCms.ContentInfo.Content));
        }

        [Fact]
        public void SignMessageRules()
        {
            Assert.Equal(10, Sign(TestCryptographyWrapper.Processor(true, "alice"), "[\"nobody@example.org\",\"hello\",\"DSQ\"]").errorCode);
            Assert.Equal(13, Sign(TestCryptographyWrapper.Processor(true, "alice"), "[\"alice@example.org\",\"\",\"DSQ\"]").errorCode);
            Assert.Equal(13, Sign(TestCryptographyWrapper.Processor(true, "alice"), "[\"alice@example.org\",\"hello\"]").errorCode);
            Assert.Equal(11, Sign(TestCryptographyWrapper.Processor(true, "expired"), "[\"bob@example.org\",\"hello\",\"DSQ\"]").errorCode);
            Assert.Equal(0, Sign(TestCryptographyWrapper.Processor(true, "server", "alice"), "[\"alice@example.org\",\"hello\",\"DSQ\"]").errorCode);

            NativeMessageResponse latest = Sign(TestCryptographyWrapper.Processor(true, "alice-later", "alice"), "[\"alice@example.org\",\"hello\",\"DSQ\"]");
            SignedCms signedCms = new SignedCms();
            signedCms.Decode(Convert.FromBase64String(latest.commandResultData[1]));
            Assert.Equal(TestCryptographyWrapper.Load("alice-later").Thumbprint, signedCms.SignerInfos[0].Certificate.Thumbprint);
        }
    }
}
