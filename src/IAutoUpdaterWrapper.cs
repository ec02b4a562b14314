/*
 * Contract for checking a manifest URL and installing a newer version.
 */
using System;

namespace NativeDsqSignatureApp
{
    public interface IAutoUpdaterWrapper
    {
        Boolean UpdateApp(String applicationManifestUrl);
    }
}
