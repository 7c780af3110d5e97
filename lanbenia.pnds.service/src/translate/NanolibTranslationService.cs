using lanbenia.pnds.service.Properties;
using lanbenia.services.nanolib.service.iface;
using lanbenia.techbase.exceptions.ExceptionsHandling;

namespace lanbenia.pnds.service.translate
{
    /// <summary>
    /// Turns the device library's extended error codes into the texts of the service's resources
    /// (ErrorNanolib_0x########_).
    /// </summary>
    public class NanolibTranslationService : INanolibTranslationService
    {
        /// <summary>
        /// The extended error code of a device library exception, else 0.
        /// </summary>
        public uint ExtractErrorCode(ExceptionData exceptionData) =>
            exceptionData?.Exception is PnDCommException commException ? commException.ExErrorCode : 0u;

        public string TranslateHardwareError(PnDCommException hardwareException) =>
            TranslateErrorCode(hardwareException.ExErrorCode) ?? hardwareException.Message;

        /// <summary>
        /// The text for the code, or null when the resources hold none.
        /// </summary>
        public string TranslateErrorCode(uint exceptionErrorCode) =>
            Resources.ResourceManager.GetString($"ErrorNanolib_0x{exceptionErrorCode:X8}_", Resources.Culture);
    }
}
