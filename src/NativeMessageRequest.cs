/*
 * Request shape deserialized from incoming JSON; property names match the JSON keys.
 */
using System;

namespace NativeDsqSignatureApp
{
	public class NativeMessageRequest
    {
        public Int32 commandCode { get; set; }
        public String[] commandData { get; set; }
        public String id { get; set; }
    }
}
