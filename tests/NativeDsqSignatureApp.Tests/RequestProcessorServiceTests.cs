/*
 * Checks RequestProcessorService directly, with no child process. Process sends one JSON string,
 * collects the reply through the ref argument and parses it; the other test classes also use it.
 * Malformed JSON gives error 14, and an unknown command code gives 18 with the request's id
 * echoed. Command 5 reports "True" or "False" depending on whether a named key container exists,
 * and gives 13 when the name is empty.
 */
using System;
using System.Security.Cryptography;
using Xunit;

namespace NativeDsqSignatureApp.Tests
{
    public class RequestProcessorServiceTests
    {
        public static NativeMessageResponse Process(IRequestProcessorService service, String request)
        {
            String response = null;
            service.Process(request, ref response);
            return JSON.Deserialize<NativeMessageResponse>(response);
        }

        [Fact]
        public void BadJsonAndUnknownCodeAreAnsweredWithTheirErrors()
        {
            RequestProcessorService service = new RequestProcessorService();

            Assert.Equal(14, Process(service, "not json").errorCode);
            NativeMessageResponse unknown = Process(service, "{\"commandCode\":9,\"id\":\"u\"}");
            Assert.Equal(18, unknown.errorCode);
            Assert.Equal("u", unknown.originalRequest.id);
        }

        [Fact]
        public void DetectSmartCardTellsWhetherTheKeyContainerExists()
        {
            // A GUID in the name keeps this container from matching one left by another run or
            // another program.
            String name = "NativeDsqSignatureAppTests-" + Guid.NewGuid();
            RSACryptoServiceProvider container = new RSACryptoServiceProvider(new CspParameters(1, null, name)) { PersistKeyInCsp = true };
            try
            {
                RequestProcessorService service = new RequestProcessorService();

                Assert.Equal(new[] { "True" }, Process(service, "{\"commandCode\":5,\"commandData\":[\"" + name + "\"]}").commandResultData);
                Assert.Equal(new[] { "False" }, Process(service, "{\"commandCode\":5,\"commandData\":[\"" + name + "-other\"]}").commandResultData);
                Assert.Equal(13, Process(service, "{\"commandCode\":5,\"commandData\":[\"\"]}").errorCode);
            }
            finally
            {
                // With PersistKeyInCsp false, Clear deletes the container from the provider
                // instead of only releasing the handle, so a failing test leaves nothing behind.
                container.PersistKeyInCsp = false;
                container.Clear();
            }
        }
    }
}
