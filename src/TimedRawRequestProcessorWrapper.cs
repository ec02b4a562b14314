/*
 * Runs one request on a worker thread and waits at most a fixed time for it. Results pass back
 * through captured locals, and processingDoneEvent is set in finally so the wait ends even when
 * processing throws.
 */
using System;
using System.Threading;

namespace NativeDsqSignatureApp
{
    public class TimedRawRequestProcessorWrapper: IRawRequestProcessorWrapper
    {
        private IRequestProcessorService requestProcessorService;
        private Int32 timeoutInMilliseconds;

        public TimedRawRequestProcessorWrapper(Int32 timeoutInMilliseconds)
        {
            this.requestProcessorService = new RequestProcessorService();
            this.timeoutInMilliseconds = timeoutInMilliseconds;
        }

        public Boolean ProcessRequest(String rawRequest, ref String rawResponse)
        {
            Boolean isContinueNativeApp = true;
            String jsonResponse = null;

            AutoResetEvent processingDoneEvent = new AutoResetEvent(false);

            Thread thread = new Thread(() =>
            {
                try
                {
                    isContinueNativeApp = requestProcessorService.Process(rawRequest, ref jsonResponse);
                }
                catch (Exception)
                {
                    // An exception from processing stops the host; jsonResponse stays null in that
                    // case.
                    isContinueNativeApp = false;
                }
                finally
                {
                    processingDoneEvent.Set();
                }
            });
            
            thread.Start();

            Boolean isProcessingDone = processingDoneEvent.WaitOne(timeoutInMilliseconds);

            if (!isProcessingDone)
            {
                // Thrown to the runner, which ends its loop; the worker thread is not stopped
                // here.
                throw new TimeoutException();
            }

            rawResponse = jsonResponse;

            return isContinueNativeApp;
        }

    }
}
