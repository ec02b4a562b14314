/*
 * Turns one JSON request into one JSON response. Process deserializes the request, dispatches on
 * commandCode to the command service, and records either the results with SUCCESS or an error
 * code, so errors still yield a serialized response. The Boolean it returns comes from the command
 * handler, so it stays true when parsing fails or a handler throws. If serialization itself fails,
 * GetDefaultErrorResponse builds the JSON by hand.
 */
using System;

namespace NativeDsqSignatureApp
{
    public class RequestProcessorService: IRequestProcessorService
    {
        public IRequestCommandService requestCommandService;

        public RequestProcessorService()
        {
            this.requestCommandService = new RequestCommandService();
        }

        public RequestProcessorService(IRequestCommandService requestCommandService)
        {
            this.requestCommandService = requestCommandService;
        }

        public Boolean Process(String jsonRequest, ref String jsonResponse)
        {
            String[] commandResultData = null;
            Boolean isContinueProcess = true;
            NativeMessageResponse nativeMessageResponse = new NativeMessageResponse();
            nativeMessageResponse.version = typeof(RequestProcessorService).Assembly.GetName().Version.Major.ToString();

            try
            {
                NativeMessageRequest nativeMessageRequest = null;               
                
                try
                {
                    if (!String.IsNullOrEmpty(jsonRequest))
                    {
                        nativeMessageRequest = JSON.Deserialize<NativeMessageRequest>(jsonRequest);
                    }
                    else
                    {
                        throw new NativeMessageException(NativeMessageErrorCode.INVALID_REQUEST);
                    }
                }
                catch (Exception)
                {
					// Any parse failure, and the empty-input exception thrown just above, come out
					// as INVALID_REQUEST.
					throw new NativeMessageException(NativeMessageErrorCode.INVALID_REQUEST);
                }

                // Echoed so the caller can match the response to its request, including its id.
                nativeMessageResponse.originalRequest = nativeMessageRequest;

				if (nativeMessageRequest.commandCode.Equals(((Int32) NativeMessageCommandCode.SELECT_CERTIFICATE)))
				{
					isContinueProcess = requestCommandService.SelectCertificate(nativeMessageRequest.commandData, ref commandResultData);
				}

				 else if (nativeMessageRequest.commandCode.Equals(((Int32) NativeMessageCommandCode.SIGN_MESSAGE)))
				{
                    isContinueProcess = requestCommandService.SignMessage(nativeMessageRequest.commandData, ref commandResultData);
				}

				else if (nativeMessageRequest.commandCode.Equals(((Int32) NativeMessageCommandCode.KILL_NATIVE_APP)))
				{
					isContinueProcess = requestCommandService.KillNativeApp(nativeMessageRequest.commandData, ref commandResultData);
				}

				else if (nativeMessageRequest.commandCode.Equals(((Int32) NativeMessageCommandCode.NO_OP)))
				{
					// NO_OP leaves commandResultData null, so a successful response carries a null
					// result list.
					isContinueProcess = true;
				}

				else if (nativeMessageRequest.commandCode.Equals(((Int32) NativeMessageCommandCode.UPDATE_APP)))
				{
                    isContinueProcess = requestCommandService.UpdateApp(nativeMessageRequest.commandData, ref commandResultData);
				}

				else if (nativeMessageRequest.commandCode.Equals(((Int32) NativeMessageCommandCode.DETECTED_SMART_CARD)))
				{
                    isContinueProcess = requestCommandService.DetectSmartCard(nativeMessageRequest.commandData, ref commandResultData);
				}

				else
				{
					// Unknown codes get UNKNOWN_COMMAND_CODE; the flag stays true so the host
					// keeps running.
					throw new NativeMessageException(NativeMessageErrorCode.UNKNOWN_COMMAND_CODE);
				}

                nativeMessageResponse.commandResultData = commandResultData;
                nativeMessageResponse.errorCode = (Int32) NativeMessageErrorCode.SUCCESS;
            }
            catch (NativeMessageException e)
            {
                // Known errors send the code's name as the only result and its number as
                // errorCode, for example CERTIFICATE_EXPIRED with 11.
                nativeMessageResponse.commandResultData = new String[] { e.NativeMessageErrorCode.ToString() };
                nativeMessageResponse.errorCode = (Int32)e.NativeMessageErrorCode;  
            }
            catch (Exception e)
            {
                // Any other failure sends the exception message with UNABLE_TO_PROCESS_COMMAND.
                nativeMessageResponse.commandResultData = new String[] { e.Message };
                nativeMessageResponse.errorCode = (Int32) NativeMessageErrorCode.UNABLE_TO_PROCESS_COMMAND;               
            }

            try
            {
                jsonResponse = JSON.Serialize(nativeMessageResponse);
            }
            catch (Exception)
            {
                jsonResponse = GetDefaultErrorResponse(jsonRequest);
            }

            // An exception from a handler skips the assignment, so the value set before the
            // handler ran, true, is returned.
            return isContinueProcess;
        }

        private String GetDefaultErrorResponse(String jsonRequest)
        {
            // The raw request text is inserted as-is as the originalRequest value rather than
            // re-encoded.
            return "{\"commandResultData\":[\"" + 
                    NativeMessageErrorCode.UNABLE_TO_PRODUCE_RESPONSE.ToString() +
                    "\"],\"errorCode\":" + 
                    ((Int32) NativeMessageErrorCode.UNABLE_TO_PRODUCE_RESPONSE) + 
                    ",\"originalRequest\":" + 
                    jsonRequest +  
                    ",\"version\":\"" +
                    typeof(RequestProcessorService).Assembly.GetName().Version.Major.ToString() +
                    "\"}";
        }
    }
}
