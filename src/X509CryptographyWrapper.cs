/*
 * Platform calls behind the certificate service. It reads the current user's personal store,
 * checks validity dates against the current UTC time, reads an RSA key's container name and probes
 * a smart card key container without prompting. It also shows the Windows certificate picker in
 * English or French, and signs text either as a Base64 PKCS#7 SignedCms or as an enveloping XML
 * signature.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace NativeDsqSignatureApp
{
    public class X509CryptographyWrapper: IX509CryptographyWrapper
    {
        private static string DIALOG_MESSAGE_ENGLISH = "Please select a certificate";
        private static string DIALOG_MESSAGE_FRENCH = "Veuillez choisir un certificat";
        private static string DIALOG_TITLE_ENGLISH = "Certificate Selection";
        private static string DIALOG_TITLE_FRENCH = "Sélection d'un certificat";
        /// <summary>
        /// Provider name passed to CspParameters when probing for a smart card container.
        /// </summary>
        private static string PROVIDER_NAME = "Microsoft Base Smart Card Crypto Provider";

        public String GetCertificateContainer(X509Certificate2 certificate2)
        {
            String containerName = null;

			if (certificate2.HasPrivateKey)
			{
				// The cast assumes a CryptoAPI RSA key; any other key type throws
				// InvalidCastException here.
				RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)certificate2.PrivateKey;
				if (rsa.CspKeyContainerInfo != null)
				{
					// UniqueKeyContainerName is what SelectCertificate returns as its third
					// result.
					containerName = rsa.CspKeyContainerInfo.UniqueKeyContainerName;
				}
			}

            return containerName;
        }

        public Boolean IsSmartCardConnected(String containerName)
        {
            Boolean isSmartCardConnected = false;

            try
            {
                CspParameters csp = new CspParameters(1, // PROV_RSA_FULL
                                                      PROVIDER_NAME,
                                                      containerName);
                // UseExistingKey makes the constructor fail instead of creating a new container,
                // and NoPrompt keeps the provider from showing any dialog.
                csp.Flags = CspProviderFlags.UseExistingKey | CspProviderFlags.NoPrompt;

                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(csp))
                {
                    // Getting here means the existing container opened, so the card is treated as
                    // connected.
                    isSmartCardConnected = true;
                }
            }
            catch(CryptographicException exception)
            {
                // A missing key set or no reader, recognised by HResult or by lowercased message
                // text, means no card rather than an error.
                if(exception.HResult == unchecked((Int32)0x80090016) || // NTE_BAD_KEYSET
                    exception.HResult == unchecked((Int32)0x8010002E) || // SCARD_E_NO_READERS_AVAILABLE
                    exception.Message.ToLower().Contains("keyset does not exist") || 
                    exception.Message.ToLower().Contains("cannot find a smart card reader"))
                {
                    isSmartCardConnected = false;
                }
                else
                {
                    // Any other cryptographic error propagates, and the service turns it into
                    // UNABLE_TO_READ_CONNECTED_SMART_CARDS.
                    throw exception;
                }
            }

            return isSmartCardConnected;
        }

        public X509Certificate2Collection GetStoreCertificates()
        {
            // Get the user's store and open it
            X509Store my = new X509Store (StoreName.My, StoreLocation.CurrentUser);
            X509Certificate2Collection certificates = null;
            
			try
			{
				my.Open (OpenFlags.ReadOnly);
				// The certificates are gathered into a new collection before the store is closed
				// in finally.
				certificates = new X509Certificate2Collection(my.Certificates);
			}
            catch (Exception)
            {
				// Any failure opening or reading the store gives an empty collection, which
				// SelectCertificate reports as CERTIFICATE_NOT_FOUND.
				certificates = new X509Certificate2Collection();
            }
            finally
            {
                if (my != null)
                {
                    my.Close();
                }
            }

            return certificates;
        }

        public Boolean IsCertificateExpired(X509Certificate2 certificate2)
        {
            // Strict comparison: a certificate still counts as valid at the exact NotAfter
            // instant.
            return DateTime.Now.ToUniversalTime() > certificate2.NotAfter.ToUniversalTime();
        }

        public Boolean IsCertificateInactive(X509Certificate2 certificate2)
        {
            // Likewise, it counts as valid from the exact NotBefore instant.
            return DateTime.Now.ToUniversalTime() < certificate2.NotBefore.ToUniversalTime();
        }

		public X509Certificate2Collection SelectSingleCertificateFromCollection(X509Certificate2Collection certificates, String language)
        {
			// Only "en" chooses English; any other value shows French.
			String DialogTitle = (language.Equals ("en")) ? DIALOG_TITLE_ENGLISH : DIALOG_TITLE_FRENCH;
			String DialogMessage = (language.Equals ("en")) ? DIALOG_MESSAGE_ENGLISH : DIALOG_MESSAGE_FRENCH;

			// A modal dialog limited to a single choice; the returned collection holds the picked
			// certificate or nothing.
			return X509Certificate2UI.SelectFromCollection(
                certificates,
				DialogTitle, 
				DialogMessage, 
                X509SelectionFlag.SingleSelection
            );
        }

        public String SignAsPKCS7Signature(String content, X509Certificate2 certificate2)
        {
            // Content is UTF-8 encoded and embedded in the SignedCms, since the constructor
            // without a detached flag produces an attached signature.
            ContentInfo contentInfo = new ContentInfo(Encoding.UTF8.GetBytes(content));
            CmsSigner cmsSigner = new CmsSigner(certificate2);
            SignedCms signedCms = new SignedCms(contentInfo);

            // We only include the DER encoded end certificate to ensure that the
            // encoded data length is less than 2048 bytes. This 2048 bytes limit
            // is imposed on all native messaging application on Windows.
            cmsSigner.IncludeOption = X509IncludeOption.EndCertOnly;

            signedCms.ComputeSignature(cmsSigner);
            
            // The output is the DER encoding in Base64.
            return Convert.ToBase64String(signedCms.Encode());
        }
        
        public String SignAsXMLSignature(String content, 
                                         X509Certificate2 certificate2,
                                         String signatureType)
        {
            DataObject dataObject = null;
            KeyInfo keyInfo = new KeyInfo();
            KeyInfoX509Data keyInfoData = new KeyInfoX509Data(certificate2,
                                                              X509IncludeOption.EndCertOnly); 
            Reference reference = new Reference();
            SignedXml signedXml = new SignedXml();
            XmlDocument documentToSign = new XmlDocument ();
            // The element is named Signature and holds the content as text, so markup in the
            // content is escaped rather than parsed.
            XmlElement signatureElement = documentToSign.CreateElement ("Signature");

            // Signature content element    
            signatureElement.InnerText = content;
            documentToSign.AppendChild(signatureElement);

            // Create data object to attach on certificate element
            dataObject = new DataObject (signatureType, 
                                         "", 
                                         "", 
                                         documentToSign.DocumentElement);

            // Create key info
            keyInfoData.AddSubjectName(certificate2.SubjectName.Name);
            // KeyInfo carries the end certificate and its subject name, so the public key travels
            // inside the signature.
            keyInfo.AddClause(keyInfoData);

            // Create reference
            reference.AddTransform (new XmlDsigExcC14NTransform ());
            // SHA-1 digest for the reference; the signature below uses RSA-SHA1.
            reference.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
            // Points at the data object whose Id is signatureType; for "doc" the object gets
            // Id="doc" and the reference "#doc", which makes this an enveloping signature.
            reference.Uri = "#" + signatureType;
            
            // Create signed xml
            signedXml.KeyInfo = keyInfo;
            signedXml.Signature.SignedInfo.CanonicalizationMethod = "http://www.w3.org/2001/10/xml-exc-c14n#";
            signedXml.Signature.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
            signedXml.SigningKey = certificate2.PrivateKey;
            // The object is added before ComputeSignature so the "#" reference can resolve within
            // the signature itself.
            signedXml.AddObject (dataObject);
            signedXml.AddReference (reference);
            
            // Compute signature
            signedXml.ComputeSignature();
            
            // Get signature element
            XmlElement signedXmlElement = signedXml.GetXml();
            
            // Serialize signature element
            string document = signedXmlElement.OuterXml;
            
            // Returns the whole ds:Signature element, with the signed object inside it, as a
            // string.
            return document;
        }
    }
}
