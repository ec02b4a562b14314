/*
 * Certificate logic above the platform wrapper: it picks a certificate by dialog or by username,
 * checks its validity dates, reads its subject, username and key container, and signs content.
 * Certificates come from the wrapper's read of the current user's store. Failures from the wrapper
 * are translated into NativeMessageException codes, with CryptographicException messages
 * containing "cancel" mapped to USER_CANCELED. RequestCommandService calls ValidateCertificate on
 * each found certificate before reading or signing with it.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;

namespace NativeDsqSignatureApp
{
	public class X509CertificateService: MarshalByRefObject, IX509CertificateService
    {
		/// <summary>
		/// Extension OID searched for the username; it is the X.509 subject alternative name
		/// extension.
		/// </summary>
		public static String USERNAME_OID = "2.5.29.17";
		/// <summary>
		/// Character index where the username starts within the decoded extension bytes.
		/// </summary>
		public static Int32 USERNAME_POSITION = 20;

        private IX509CryptographyWrapper x509CryptographyWrapper;

        public X509CertificateService()
        {
            this.x509CryptographyWrapper = new X509CryptographyWrapper();
        }

        public X509CertificateService(IX509CryptographyWrapper x509CryptographyWrapper)
        {
            this.x509CryptographyWrapper = x509CryptographyWrapper;
        }

        public String FindContainer(X509Certificate2 certificate2)
        {
			try
			{
				String certificateContainer = x509CryptographyWrapper.GetCertificateContainer(certificate2);
				// A certificate with no container name yields an empty string, not null.
				return (certificateContainer != null) ? certificateContainer : String.Empty;
			}
			catch (System.Security.Cryptography.CryptographicException e)
			{
				// The match is case-sensitive on the message text.
				if (e.Message.Contains("cancel"))
				{
					throw new NativeMessageException(NativeMessageErrorCode.USER_CANCELED);
				}

				throw new NativeMessageException(NativeMessageErrorCode.UNABLE_TO_READ_CONTAINER);
			}
			catch (Exception) 
			{
				// Any other failure, such as the InvalidCastException from a non-CryptoAPI key in
				// the wrapper, becomes UNABLE_TO_READ_CONTAINER.
				throw new NativeMessageException(NativeMessageErrorCode.UNABLE_TO_READ_CONTAINER);
			}
        }

        public String FindSubject(X509Certificate2 certificate2)
        {
            return certificate2.Subject;
        }

		public X509Certificate2 FindUserCertificate(String username)
        {
			X509Certificate2Collection certificates = new X509Certificate2Collection();
			X509Certificate2 retainingCertificate = null;
            X509Certificate2Enumerator certificatesEnumerator = x509CryptographyWrapper.GetStoreCertificates().GetEnumerator();
            
			while (certificatesEnumerator.MoveNext ())
			{
				X509Certificate2 certificate2 = certificatesEnumerator.Current;
				String certificate2Username = FindUsername(certificate2);

                // The comparison is exact and case-sensitive; certificates without the extension
                // have an empty username and never match a non-empty one.
                if (username.Equals(certificate2Username))
				{
					certificates.Add(certificate2);
				}
			}

			// No match leaves the result null.
			if (certificates.Count == 1)
            {
                retainingCertificate = certificates[0];
            }

			else if (certificates.Count > 1)
			{
				certificatesEnumerator = certificates.GetEnumerator();

				while (certificatesEnumerator.MoveNext ())
				{
					X509Certificate2 certificate = certificatesEnumerator.Current;

					// With several matches, the one with the latest NotAfter wins; on a tie the
					// first in store order is kept because the comparison is strict.
					if (retainingCertificate == null || certificate.NotAfter > retainingCertificate.NotAfter)
					{
						retainingCertificate = certificate;
					}
				}
			}

            return retainingCertificate;
        }

        public String FindUsername(X509Certificate2 certificate2)
        {
			String username = String.Empty;

			X509ExtensionEnumerator x509Extensions = certificate2.Extensions.GetEnumerator ();

            while (x509Extensions.MoveNext())
            {
				X509Extension x509Extension = x509Extensions.Current;

				if (x509Extension.Oid.Value.Equals (USERNAME_OID))
                {
                    // Raw extension bytes are decoded with the default code page and the text from
                    // index 20 on is the username; a 25-character decoding yields its last 5
                    // characters, and 20 or fewer yield an empty string.
                    String usernameTmp = Encoding.Default.GetString(x509Extension.RawData);
					username = (usernameTmp.Length > USERNAME_POSITION) ? usernameTmp.Substring (USERNAME_POSITION, usernameTmp.Length - USERNAME_POSITION) : String.Empty;
                    // Only the first matching extension is used.
                    break;
                }
            }

			return username;
        }

        public Boolean IsSmartCardConnected(String containerName)
        {
            try
            {
                return x509CryptographyWrapper.IsSmartCardConnected(containerName);
            }
            catch
            {
                // Errors that the wrapper does not treat as "no card" end up here.
                throw new NativeMessageException(NativeMessageErrorCode.UNABLE_TO_READ_CONNECTED_SMART_CARDS);
            }
        }

		public X509Certificate2 SelectCertificate(String language)
        {
            X509Certificate2 selectedCertificate = null;
            X509Certificate2Collection certificates = x509CryptographyWrapper.GetStoreCertificates();

            // An empty store fails with CERTIFICATE_NOT_FOUND before any dialog is shown.
            if (certificates.Count > 0)
            {
                X509Certificate2Collection selectedCertificates = x509CryptographyWrapper.SelectSingleCertificateFromCollection(certificates, language);
                if (selectedCertificates.Count > 0)
                {
                    selectedCertificate = selectedCertificates[0];
                }
                else
                {
                    // An empty selection, when the user closes the dialog without choosing, is
                    // reported as a cancel.
                    throw new NativeMessageException(NativeMessageErrorCode.USER_CANCELED);
                }
            }
            else
            {
                throw new NativeMessageException(NativeMessageErrorCode.CERTIFICATE_NOT_FOUND);
            }

            return selectedCertificate;
        }
        
        public String Sign(String content, 
                           X509Certificate2 certificate2,
						   String signatureType,
						   Boolean isLegacySignature = false)
        {
            String signedContent = String.Empty;

            try
            {
				// isLegacySignature picks PKCS#7; otherwise an XML signature tagged with
				// signatureType is made.
				signedContent = (isLegacySignature) ? x509CryptographyWrapper.SignAsPKCS7Signature(content, certificate2) : x509CryptographyWrapper.SignAsXMLSignature(content, certificate2, signatureType);
            }
			catch (System.Security.Cryptography.CryptographicException e)
			{
				if (e.Message.Contains("cancel")) 
				{
					throw new NativeMessageException (NativeMessageErrorCode.USER_CANCELED);
				}

				throw new NativeMessageException (NativeMessageErrorCode.UNABLE_TO_SIGN);
			}
            catch (Exception)
            {
                throw new NativeMessageException (NativeMessageErrorCode.UNABLE_TO_SIGN);
            }

            return signedContent;
        }

        public void ValidateCertificate(X509Certificate2 certificate2)
        {
			if (certificate2 == null)
            {
                throw new NativeMessageException (NativeMessageErrorCode.CERTIFICATE_NOT_FOUND);
            }

			// Checks run in this order, so a null certificate never reaches the date checks.
			if (x509CryptographyWrapper.IsCertificateInactive (certificate2))
            {
				throw new NativeMessageException (NativeMessageErrorCode.CERTIFICATE_INACTIVE);
            }

			if (x509CryptographyWrapper.IsCertificateExpired (certificate2))
            {
				throw new NativeMessageException (NativeMessageErrorCode.CERTIFICATE_EXPIRED);
            }
        }
    }
}
