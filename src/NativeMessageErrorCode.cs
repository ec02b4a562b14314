/*
 * Error codes sent back in the response errorCode; 0 means success, failures use 10 onwards, and
 * the code's name is also sent as result text.
 */
namespace NativeDsqSignatureApp
{
    public enum NativeMessageErrorCode
    {
        SUCCESS = 0,
        CERTIFICATE_NOT_FOUND = 10,
        CERTIFICATE_EXPIRED = 11,
        CERTIFICATE_INACTIVE = 12,
        INVALID_COMMAND_DATA = 13,
        INVALID_REQUEST = 14,
        UNABLE_TO_PROCESS_COMMAND = 15,
        UNABLE_TO_PRODUCE_RESPONSE = 16,
        UNABLE_TO_SIGN = 17,
        UNKNOWN_COMMAND_CODE = 18,
        USER_CANCELED = 19,
        UNABLE_TO_READ_CONNECTED_SMART_CARDS = 20,
        UNABLE_TO_READ_CONTAINER = 21
    }
}
