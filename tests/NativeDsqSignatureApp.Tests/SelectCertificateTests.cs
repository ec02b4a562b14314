/*
 * Sends command 0 with a language code and a TestCryptographyWrapper that controls what the store
 * holds and what the dialog returns. With "fr" and a choice made, the reply holds subject, e-mail
 * username and a non-empty container name. Language "de" gives 13, an empty store gives 10, a
 * dialog that returns nothing gives 19, and the "inactive" certificate gives 12. The second test
 * checks that FindContainer on the real service leaves the key usable, because a later Sign still
 * produces an XML signature.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace NativeDsqSignatureApp.Tests
{
    public class SelectCertificateTests
    {
        private static NativeMessageResponse Select(IRequestProcessorService service, String language)
        {
            return RequestProcessorServiceTests.Process(service, "{\"commandCode\":0,\"commandData\":[\"" + language + "\"],\"id\":\"c\"}");
        }

        [Fact]
        public void SelectCertificateGivesTheChosenSubjectUsernameAndContainer()
        {
            NativeMessageResponse response = Select(TestCryptographyWrapper.Processor(true, "alice", "expired"), "fr");

            Assert.Equal(0, response.errorCode);
            Assert.Equal("O=Tests, CN=Alice Tester", response.commandResultData[0]);
            Assert.Equal("alice@example.org", response.commandResultData[1]);
            Assert.NotEmpty(response.commandResultData[2]);
        }

        [Fact]
        public void ReadingTheContainerLeavesTheKeyUsableForSigning()
        {
            X509CertificateService service = new X509CertificateService();
            X509Certificate2 certificate = TestCryptographyWrapper.Load("alice");

            Assert.NotEmpty(service.FindContainer(certificate));
            Assert.StartsWith("<Signature", service.Sign("hello", certificate, "DSQ"));
        }

        [Fact]
        public void SelectCertificateRules()
        {
            Assert.Equal(13, Select(TestCryptographyWrapper.Processor(true, "alice"), "de").errorCode);
            Assert.Equal(10, Select(TestCryptographyWrapper.Processor(true), "en").errorCode);
            Assert.Equal(19, Select(TestCryptographyWrapper.Processor(false, "alice"), "en").errorCode);
            Assert.Equal(12, Select(TestCryptographyWrapper.Processor(true, "inactive"), "en").errorCode);
        }
    }
}
