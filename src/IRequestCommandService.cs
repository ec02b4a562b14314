/*
 * Contract for the command handlers; each takes the request's command data, sets the result array
 * through ref, and returns whether the host should keep running.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace NativeDsqSignatureApp
{
    public interface IRequestCommandService
    {
        Boolean DetectSmartCard(String[] commandData, ref String[] commandResultData);
        Boolean KillNativeApp(String[] commandData, ref String[] commandResultData);
        Boolean SelectCertificate(String[] commandData, ref String[] commandResultData);
        Boolean SignMessage(String[] commandData, ref String[] commandResultData);
        Boolean UpdateApp(String[] commandData, ref String[] commandResultData);
    }
}
