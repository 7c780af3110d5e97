/*
 * Wraps a failed Nlc Result as an exception, keeping the result's error code and extended error
 * code beside its error text, which becomes the message.
 */
using System;
using System.Runtime.Serialization;
using Nlc;


namespace lanbenia.services.nanolib.service.iface
{
    /// <summary>
    /// Communication Exception occuring during Dictionary Access
    /// </summary>
    [Serializable]
    public class PnDCommException : Exception {

        private readonly NlcErrorCode errorCode;
        private readonly uint exErrorCode;

        public PnDCommException(Result result)
            : base(result.getError()) {
            errorCode = result.getErrorCode();
            exErrorCode = result.getExErrorCode();
        }

        /// <summary>
        /// Sets the same state as the Result constructor, but from values the caller has already
        /// taken apart.
        /// </summary>
        public PnDCommException(NlcErrorCode errorCode, uint exErrorCode, string errorString)
            : base(errorString) {
            this.errorCode = errorCode;
            this.exErrorCode = exErrorCode;
        }

        /// <summary>
        /// The string-only, inner-exception and parameterless constructors leave errorCode at the
        /// enum default and exErrorCode at zero.
        /// </summary>
        public PnDCommException(string message) : base(message) { }

        public PnDCommException(string message, Exception innerException) : base(message, innerException) { }

        public PnDCommException() { }

        /// <summary>
        /// Restores only the base Exception data, so after deserialization both code fields are at
        /// their defaults.
        /// </summary>
        protected PnDCommException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext) { }

        /// <summary>
        /// Get the error code
        /// </summary>
        public NlcErrorCode ErrorCode {
            get {
                return errorCode;
            }
        }

        /// <summary>
        /// Get the extended error code
        /// </summary>
        public uint ExErrorCode {
            get {
                return exErrorCode;
            }
        }
    }
}
