/*
 * Numeric command codes that requests carry in commandCode and that RequestProcessorService
 * dispatches on.
 */
namespace NativeDsqSignatureApp
{
    public enum NativeMessageCommandCode
    {
        SELECT_CERTIFICATE = 0,
        SIGN_MESSAGE = 1,
        KILL_NATIVE_APP = 2,
        NO_OP = 3,
        UPDATE_APP = 4,
        DETECTED_SMART_CARD = 5
    }
}
