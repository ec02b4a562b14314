/*
 * Contract over the platform cryptography calls: reading the user certificate store, checking
 * validity dates, key containers and smart card presence, showing a selection dialog, and
 * producing PKCS#7 or XML signatures.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace NativeDsqSignatureApp
{
    public interface IX509CryptographyWrapper
    {
        X509Certificate2Collection GetStoreCertificates();
        String GetCertificateContainer(X509Certificate2 certificate2);
        Boolean IsCertificateExpired(X509Certificate2 certificate2);
        Boolean IsCertificateInactive(X509Certificate2 certificate2);
        Boolean IsSmartCardConnected(String containerName);
		X509Certificate2Collection SelectSingleCertificateFromCollection(X509Certificate2Collection certificates, String language);
		String SignAsPKCS7Signature(String content, X509Certificate2 certificate2);
		String SignAsXMLSignature(string content, X509Certificate2 certificate2, string signatureType);
    }
}
