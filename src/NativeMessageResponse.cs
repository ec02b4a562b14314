/*
 * Response shape serialized to JSON, echoing the original request and the host's major assembly
 * version.
 */
using System;

namespace NativeDsqSignatureApp
{
    public class NativeMessageResponse
    {
        public String[] commandResultData { get; set; }
        public Int32 errorCode { get; set; }
        public NativeMessageRequest originalRequest { get; set; }
        public String version { get; set; }
    }
}
