/*
 * Contract for locating, selecting and validating user certificates, reading their subject,
 * username and key container, checking smart card presence and signing text.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace NativeDsqSignatureApp
{
    public interface IX509CertificateService
    {
        String FindContainer(X509Certificate2 certificate2);
        String FindSubject(X509Certificate2 certificate2);
		X509Certificate2 FindUserCertificate(String username);
        String FindUsername(X509Certificate2 certificate2);
        Boolean IsSmartCardConnected(String containerName);
		X509Certificate2 SelectCertificate(String language);
		String Sign(String content, X509Certificate2 certificate2, String signatureType, Boolean isLegacySignature = false);
		void ValidateCertificate(X509Certificate2 certificate2);
    }
}
