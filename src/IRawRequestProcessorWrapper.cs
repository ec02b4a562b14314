/*
 * Contract for turning one raw request into a raw response plus a keep-running flag.
 */
using System;

namespace NativeDsqSignatureApp
{
    public interface IRawRequestProcessorWrapper
    {
        Boolean ProcessRequest(String rawRequest, ref String rawResponse);
    }
}
