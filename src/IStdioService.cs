/*
 * Contract for reading one framed message with a timeout and writing one back.
 */
using System;

namespace NativeDsqSignatureApp
{
    public interface IStdioService
    {
        String ReadInputMessage(Int32 timeoutInMilliseconds);
        void WriteOutputMessage(String outputMessage);
    }
}
