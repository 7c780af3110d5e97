using lanbenia.techbase.exceptions.ExceptionsHandling;
using lanbenia.services.nanolib.service.iface;

namespace lanbenia.pnds.service.translate
{
    /// <summary>
    /// Turns nanolib exceptions and error codes into readable text.
    /// </summary>
    public interface INanolibTranslationService
    {
        /// <summary>
        /// Extract errorcode from nanolib exception.
        /// If MinSomethingCheck Errors are raised, the errorcode is in the exceptionMessage (float - to hex).
        /// </summary>
        /// <param name="exceptionData">The exception data</param>
        /// <returns>The converted errorcode</returns>
        uint ExtractErrorCode(ExceptionData exceptionData);

        /// <summary>
        /// Translate given hardware exception to text. (And add errorcode in self instead)
        /// </summary>
        /// <param name="hardwareException">The PnD hardware communication exception</param>
        /// <returns>The translated text</returns>
        string TranslateHardwareError(PnDCommException hardwareException);

        /// <summary>
        /// Translate exceptionErrorCode. If exceptionErrorCode is a valid deviceErrorCode, this errorcode is translated.
        /// If not, it is translated as IEEE error code, if not found there, the errorcode is send to the device to read out the errorcode.
        /// </summary>
        /// <param name="exceptionErrorCode">The exception errorcode</param>
        /// <returns>The translated errorcode</returns>
        string TranslateErrorCode(uint exceptionErrorCode);
    }
}
