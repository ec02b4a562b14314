/*
 * Exception carrying a NativeMessageErrorCode; its message is the code's name, and
 * RequestProcessorService turns it into the response errorCode.
 */
using System;

namespace NativeDsqSignatureApp
{
    public class NativeMessageException: Exception
    {
        public NativeMessageException(NativeMessageErrorCode nativeMessageErrorCode):
            base(nativeMessageErrorCode.ToString())
        {
            NativeMessageErrorCode = nativeMessageErrorCode;
        }

        public NativeMessageErrorCode NativeMessageErrorCode { get; set; }

    }
}
