/*
 * Builds a RequestProcessorService whose certificate layer sees only chosen .pfx files from a
 * Certificates folder next to the test assembly. Processor wires RequestProcessorService to
 * RequestCommandService, then to X509CertificateService, then to this wrapper, with a real
 * AutoUpdaterWrapper alongside. Load is also used on its own by tests that compare thumbprints or
 * sign directly. Only the store listing and the selection dialog differ from production; expiry,
 * activity, container lookup and signing run the real code on the loaded certificates.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace NativeDsqSignatureApp.Tests
{
    /// <summary>
    /// The store is the test certificates and the dialog's choice is the first of them (or none);
    /// every other call goes to a real X509CryptographyWrapper.
    /// </summary>
    public class TestCryptographyWrapper: IX509CryptographyWrapper
    {
        private X509CryptographyWrapper real = new X509CryptographyWrapper();
        /// <summary>
        /// Filled once by the constructor, and the same instance is returned on every call, so a
        /// caller that changes it changes what later calls see.
        /// </summary>
        private X509Certificate2Collection store;
        private Boolean isChoosing;

        /// <summary>
        /// The names are loaded in the given order; for example, ("server", "alice") puts server at
        /// index 0.
        /// </summary>
        public TestCryptographyWrapper(Boolean isChoosing, params String[] certificateNames)
        {
            this.isChoosing = isChoosing;
            this.store = new X509Certificate2Collection();
            foreach (String name in certificateNames)
            {
                store.Add(Load(name));
            }
        }

        public static X509Certificate2 Load(String name)
        {
            // The path is built from the assembly's base directory rather than the working
            // directory; the password is empty and the key is marked exportable.
            return new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Certificates", name + ".pfx"), "", X509KeyStorageFlags.Exportable);
        }

        public static IRequestProcessorService Processor(Boolean isChoosing, params String[] certificateNames)
        {
            return new RequestProcessorService(new RequestCommandService(new AutoUpdaterWrapper(),
                new X509CertificateService(new TestCryptographyWrapper(isChoosing, certificateNames))));
        }

        public X509Certificate2Collection GetStoreCertificates()
        {
            return store;
        }

        public X509Certificate2Collection SelectSingleCertificateFromCollection(X509Certificate2Collection certificates, String language)
        {
            // The language is ignored, and the choice is index 0 of the collection passed in,
            // which may be a filtered subset rather than the whole store.
            return isChoosing ? new X509Certificate2Collection(certificates[0]) : new X509Certificate2Collection();
        }

        public String GetCertificateContainer(X509Certificate2 certificate2) { return real.GetCertificateContainer(certificate2); }
        public Boolean IsCertificateExpired(X509Certificate2 certificate2) { return real.IsCertificateExpired(certificate2); }
        public Boolean IsCertificateInactive(X509Certificate2 certificate2) { return real.IsCertificateInactive(certificate2); }
        public Boolean IsSmartCardConnected(String containerName) { return real.IsSmartCardConnected(containerName); }
        public String SignAsPKCS7Signature(String content, X509Certificate2 certificate2) { return real.SignAsPKCS7Signature(content, certificate2); }
        public String SignAsXMLSignature(String content, X509Certificate2 certificate2, String signatureType) { return real.SignAsXMLSignature(content, certificate2, signatureType); }
    }
}
