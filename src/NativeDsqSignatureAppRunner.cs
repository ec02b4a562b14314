/*
 * Drives the host: it repeatedly reads a message from standard input, processes it under a time
 * limit, and writes the response. The default constructor wires the timed processor and the stdio
 * service; the second constructor accepts substitutes.
 */
using System;
using System.Diagnostics;

namespace NativeDsqSignatureApp
{
    public class NativeDsqSignatureAppRunner
    {
        /// <summary>
        /// Upper bound for processing one request, passed to TimedRawRequestProcessorWrapper.
        /// </summary>
        public static Int32 PROCESSING_TIMEOUT = 60000; // 1 minute 
        /// <summary>
        /// Wait for the next incoming message; a longer silence raises a timeout that ends the
        /// loop.
        /// </summary>
        public static Int32 READING_TIMEOUT = 3000000; // 50 minutes

        public Boolean AutoKillProcess { get; set; } = true;
        private IRawRequestProcessorWrapper rawRequestProcessorWrapper;
        private IStdioService stdioService;

        public NativeDsqSignatureAppRunner()
        {
            this.rawRequestProcessorWrapper = new TimedRawRequestProcessorWrapper(PROCESSING_TIMEOUT);
            this.stdioService = new StdioService();
        }

        public NativeDsqSignatureAppRunner(
            IRawRequestProcessorWrapper rawRequestProcessorWrapper,
            IStdioService stdioService)
        {
            this.rawRequestProcessorWrapper = rawRequestProcessorWrapper;
            this.stdioService = stdioService;
        }

        public void Run() 
        {
            Boolean isContinueNativeApp = true;
            while(isContinueNativeApp)
            {
                try
                {
                    String rawRequest = stdioService.ReadInputMessage(READING_TIMEOUT);
                    String rawResponse = null;

                    // A false result still lets this response be written before the loop ends.
                    isContinueNativeApp = rawRequestProcessorWrapper.ProcessRequest(rawRequest, ref rawResponse);

                    stdioService.WriteOutputMessage(rawResponse);
                }
                catch (Exception)
                {
                    // Any failure, including a read or processing timeout, stops the loop without
                    // writing a response.
                    isContinueNativeApp = false;
                }
            }

            if (AutoKillProcess)
            {
                // Killing the current process ends it at once instead of returning from Main.
                Process.GetCurrentProcess().Kill();
            }
        }
    }
}
