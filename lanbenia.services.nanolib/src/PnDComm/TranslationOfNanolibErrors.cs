/*
 * Turns numeric device error codes into English messages through a lookup table. The constructor
 * fills the table with a built-in set of codes. A subclass can swap in its own table through
 * PrepareTranslation or restore the built-in one with DefaultTranslation. TranslateErrorCode reads
 * whichever table is current and falls back to a fixed message for any code the table does not
 * hold.
 */
using System;
using System.Collections.Generic;

namespace PnDComm
{
    public class TranslationOfNanolibErrors
    {
        /// <summary>
        /// The current code-to-message table; each replacement swaps the whole reference, and
        /// entries are never merged.
        /// </summary>
        Dictionary<uint, string> dictionaryIntToString;

        public TranslationOfNanolibErrors()
        {
            DefaultTranslation();
        }

        /// <summary>
        /// Adopts the caller's dictionary itself, not a copy, so later edits to it change the
        /// translations. Null or empty input throws before the current table is replaced.
        /// </summary>
        protected void PrepareTranslation(Dictionary<uint, string> keyValuePairs)
        {
            if (null == keyValuePairs)
            {
                throw new NullReferenceException();
            }

            if (keyValuePairs.Count == 0)
            {
                throw new ArgumentException();
            }

            dictionaryIntToString = keyValuePairs;
        }

        /// <summary>
        /// Fallback message returned for any code not in the table.
        /// </summary>
        protected const string unknownErrorStr = "An unknown error occurred.";

        public string TranslateErrorCode(uint exceptionErrorCode)
        {
            string translatedCodeAsString = unknownErrorStr;
            // Only the empty check can fire in practice, and only if the table was emptied after
            // being set, for instance when a dictionary passed to PrepareTranslation is later
            // cleared.
            if (null == dictionaryIntToString)
            {
                throw new NullReferenceException();
            }

            if (dictionaryIntToString.Count == 0)
            {
                throw new ArgumentException();
            }

            // Example: 0x06020000 yields the missing-object message, while 0x06020001, which is
            // absent from the table, keeps unknownErrorStr.
            if (dictionaryIntToString.ContainsKey(exceptionErrorCode))
            {
                translatedCodeAsString = dictionaryIntToString[exceptionErrorCode];
            }

            return translatedCodeAsString;
        }

        /// <summary>
        /// Replaces the current table with a fresh built-in one. Keys are 32-bit codes and lookup
        /// needs an exact match, so a code that differs in any bit gets the unknown message.
        /// </summary>
        protected void DefaultTranslation()
        {
            dictionaryIntToString = new Dictionary<uint, string>()
                    {
                        {0x05030000, "Toggle bit not altered."},
                        {0x05040000, "SDO protocol timed out."},
                        {0x05040001, "Client/server command specifier not valid or unknown."},
                        {0x05040002, "Invalid block size (block mode only)."},
                        {0x05040003, "Invalid block sequence number (block mode only)."},
                        {0x05040004, "Invalid block CRC value (block mode only)."},
                        {0x05040005, "Out of memory."},
                        {0x06010000, "Unsupported access to an object."},
                        {0x06010001, "Attempt to read a write only object."},
                        {0x06010002, "Attempt to write a read only object."},
                        {0x06020000, "Object does not exist in the object dictionary."},
                        {0x06040041, "Object cannot be mapped to the PDO."},
                        {0x06040042, "The number and length of the objects to be mapped would exceed PDO length."},
                        {0x06040043, "General parameter incompatibility reason."},
                        {0x06040047, "General internal incompatibility in the device."},
                        {0x06060000, "Access failed due to an hardware error."},
                        {0x06070010, "Data type does not match, length of service parameter does not match."},
                        {0x06070012, "Data type does not match, length of service parameter too high."},
                        {0x06070013, "Data type does not match, length of service parameter too low."},
                        {0x06090011, "Sub-index does not exist."},
                        {0x06090030, "Invalid value for parameter (download only)."},
                        {0x06090031, "Value of parameter written too high (download only)."},
                        {0x06090032, "Value of parameter written too low (download only)."},
                        {0x06090036, "Maximum value is less than minimum value."},
                        {0x060A0023, "Resource not available: SDO connection."},
                        {0x08000000, "General error."},
                        {0x08000020, "Data cannot be transferred or stored to the application."},
                        {0x08000021, "Data cannot be transferred or stored to the application because of local control."},
                        {0x08000022, "Data cannot be transferred or stored to the application because of the present device state."},
                        {0x08000023, "Object dictionary dynamic generation fails or no object dictionary is present (e.g. object dictionary is generated from file and generation fails because of an file error)."},
                        {0x08000024, "No data available."}
                    };
        }
    }
}
