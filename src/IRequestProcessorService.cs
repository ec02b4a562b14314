/*
 * Contract for processing one JSON request into a JSON response, returning whether to keep
 * running.
 */
using System;

namespace NativeDsqSignatureApp
{
    public interface IRequestProcessorService
    {
        Boolean Process(String jsonRequest, ref String jsonResponse);
    }
}
