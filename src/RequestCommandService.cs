/*
 * Implements each command by checking the shape of commandData, calling the certificate service or
 * the updater, and writing string results. Invalid input throws NativeMessageException with
 * INVALID_COMMAND_DATA, which the caller turns into an error response. The Boolean returned tells
 * the caller whether the host should keep running: true for most commands, false for the kill
 * command and after an update has been copied into place.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace NativeDsqSignatureApp
{
    public class RequestCommandService: IRequestCommandService
    {
        public IAutoUpdaterWrapper autoUpdaterWrapper;
        public IX509CertificateService x509CertificateService;

        public RequestCommandService()
        {
            this.autoUpdaterWrapper = new AutoUpdaterWrapper();
            this.x509CertificateService = new X509CertificateService();
        }
        
        public RequestCommandService(IAutoUpdaterWrapper autoUpdaterWrapper,
            IX509CertificateService x509CertificateService)
        {
            this.autoUpdaterWrapper = autoUpdaterWrapper;
            this.x509CertificateService = x509CertificateService;
        }

        public Boolean DetectSmartCard(String[] commandData, ref String[] commandResultData)
        {
            commandResultData = new String[] { };

            // Exactly one non-empty container name is required.
            if (commandData == null || commandData.Length != 1 || String.IsNullOrEmpty(commandData[0]))
            {
                throw new NativeMessageException(NativeMessageErrorCode.INVALID_COMMAND_DATA);
            }

            String containerName = commandData[0];

            Boolean isSmartCardConnected = x509CertificateService.IsSmartCardConnected(containerName);

            // The result is "True" or "False" from Boolean.ToString.
            commandResultData = new String[] { isSmartCardConnected.ToString() };
            
            return true;
        }

        public Boolean KillNativeApp(String[] commandData, ref String[] commandResultData)
        {
            // Returning false makes the runner write this response and then leave its loop.
            return false;
        }

        public Boolean SelectCertificate(String[] commandData, ref String[] commandResultData)
        {
            X509Certificate2 selectedCertificate = null;
            commandResultData = new String[] { "", "", "" };

            // The language must be exactly "en" or "fr", compared case-sensitively.
            if (commandData == null || commandData.Length != 1 || !(commandData[0].Equals("en") || commandData[0].Equals("fr")))
            {
                throw new NativeMessageException(NativeMessageErrorCode.INVALID_COMMAND_DATA);
            }

            selectedCertificate = x509CertificateService.SelectCertificate(commandData[0]);
            // Validation throws for a missing, not-yet-valid or expired certificate, so the fields
            // below are only read from a usable one.
            x509CertificateService.ValidateCertificate(selectedCertificate);

            // Results are, in order, subject, username and key container name.
            commandResultData[0] = x509CertificateService.FindSubject(selectedCertificate);
            commandResultData[1] = x509CertificateService.FindUsername(selectedCertificate);
            commandResultData[2] = x509CertificateService.FindContainer(selectedCertificate);

            return true;
        }

        public Boolean SignMessage(String[] commandData, ref String[] commandResultData)
        {
            X509Certificate2 selectedCertificate = null;
            commandResultData = new String[] { "", ""};

            // Three non-empty values are required: username, content and signature type.
            if (commandData == null || commandData.Length != 3 || 
				String.IsNullOrEmpty(commandData[0]) || 
                String.IsNullOrEmpty(commandData[1]) || 
                String.IsNullOrEmpty(commandData[2]))
            {
                throw new NativeMessageException(NativeMessageErrorCode.INVALID_COMMAND_DATA);
            }

			String username = commandData[0];
			String content = commandData[1];
			String signatureType = commandData[2];

            // FindUserCertificate returns null when no certificate matches, which
            // ValidateCertificate reports as CERTIFICATE_NOT_FOUND.
            selectedCertificate = x509CertificateService.FindUserCertificate(username);
            x509CertificateService.ValidateCertificate(selectedCertificate);
			// Two signatures of the same content are returned: the XML signature first, then the
			// PKCS#7 one in the second slot.
			commandResultData[0] = x509CertificateService.Sign(content, selectedCertificate, signatureType, false);
			commandResultData[1] = x509CertificateService.Sign(content, selectedCertificate, signatureType, true);

            return true;
        }

        public Boolean UpdateApp(String[] commandData, ref String[] commandResultData)
        {
            Boolean isProcessingComplete = false;
            String applicationManifestUrl = null;
            commandResultData = new String[] { };

            if (commandData == null || commandData.Length != 1 || String.IsNullOrEmpty(commandData[0]))
            {
                throw new NativeMessageException(NativeMessageErrorCode.INVALID_COMMAND_DATA);
            }
            
            applicationManifestUrl = commandData[0] + "garretor/static/nativeapp/configs/version-manifest.xml";
            isProcessingComplete = autoUpdaterWrapper.UpdateApp(applicationManifestUrl);

            // The result is "True" when an update was downloaded and copied into place.
            commandResultData = new String[] { isProcessingComplete.ToString() };
            
            // Inverted so that after an update the host stops, and keeps running when it is
            // already up to date.
            return !isProcessingComplete;
        }
    }
}
