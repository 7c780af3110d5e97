using lanbenia.pnds.model.device.errors;
using Serilog;
using lanbenia.techbase.general;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace lanbenia.pnds.service.device.errors
{
    public class DeviceErrorsService
    {
        private const string RESOURCE_NAME = "errors.json";

        private DeviceErrorsData ErrorDataRaw { get; set; }

        public Dictionary<uint, ErrorDescription> DescriptionMap { get; set; } = new Dictionary<uint, ErrorDescription>();

        public Dictionary<uint, string> ErrorCodeDescriptionMap { get; set; } = new Dictionary<uint, string>();

        public DeviceErrorsService()
        {
            LoadData();
        }

        public string GetErrorCodeDescription(uint code)
        {
            if (!ErrorCodeDescriptionMap.TryGetValue(code, out var desc))
            {
                // Throws rather than returning null so an unknown code cannot pass as empty text.
                throw new ArgumentException($"Error code 0x{code:X} is not defined");
            }

            return desc;
        }

        public string GetErrorDescriptionFull(uint number)
        {
            if (!DescriptionMap.TryGetValue(number, out var desc))
            {
                throw new ArgumentException($"Error number 0x{number:X} is not defined");
            }

            return desc.ToString();
        }

        public string GetErrorDescriptionOnly(uint number)
        {
            if (!DescriptionMap.TryGetValue(number, out var desc))
            {
                throw new ArgumentException($"Error number {number:X} is not defined");
            }

            // Returns only the fault text, not the class or code line.
            return desc.Number;
        }

        /// <summary>
        /// Runs once from the constructor; later edits to the maps are not reloaded.
        /// </summary>
        private void LoadData()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Matches by suffix because manifest names carry the namespace prefix; when several
            // match, the first is used.
            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith(RESOURCE_NAME));

            // If no resource matched, the name is null and loading fails here, so the constructor
            // throws.
            using var stream = new StreamReader(assembly.GetManifestResourceStream(resourceName), Encoding.UTF8);
            var json = stream.ReadToEnd();

            ErrorDataRaw = JsonSerializer.Deserialize<DeviceErrorsData>(json);

            GenerateDescriptionMap(ErrorDataRaw);
        }

        private void GenerateDescriptionMap(DeviceErrorsData errorDataRaw)
        {
            foreach (var errNumber in errorDataRaw.ErrorNumbers)
            {
                // Codes without a matching entry, or with an empty description, get the fallback
                // text rather than failing the load.
                string errCode = GetErrorCodeDescription(errorDataRaw.ErrorCodesDescriptions, errNumber.CiaCode);

                // A repeated number in the table overwrites the earlier entry, so the last one
                // wins.
                DescriptionMap[errNumber.Number] = new ErrorDescription
                {
                    Number = errNumber.Description,
                    Class = EnumHelper.GetDescription(errNumber.CiaGroup),
                    Code = errCode
                };
            }

            // Fills the code-to-text map from the same list, applying the same fallback for empty
            // descriptions.
            foreach (var errCode in errorDataRaw.ErrorCodesDescriptions.Select(errCode => errCode.Code))
            {
                ErrorCodeDescriptionMap[errCode] = GetErrorCodeDescription(errorDataRaw.ErrorCodesDescriptions, errCode);
            }
        }

        /// <summary>
        /// Parse OD1003 byte-buffer and return description
        /// </summary>
        /// <param name="bytes1003">4-bytes buffer</param>
        /// <remarks>
        /// byte 0 .. 1 = bytes1003[0] .. bytes1003[1]
        /// 	Error code should contain a diagnosis error number for the internal faults of the device
        /// 	Otherwise, it follows the CiA 301 manufacturer specific error code definition
        /// byte 2 = bytes1003[2]
        /// 	Error class is a complement to the standardized error classes according to CiA 305 (SDO Information)
        /// 	If value is not part of SDO infomation Possible values: 			
        /// 	0x00 	Deactivated (0x1003 non-existent)
        /// 	0x10 	There is no CiA error class available for the current error (manufacturer specific)
        /// 	0x10..0xff	reserved for manufacturer use
        /// 	Otherwise, it should represent the CiA error class parameterized according to Device description 
        /// byte 3 = bytes1003[3]
        /// 	Error number 
        /// </remarks>
        public string ParseOD1003ErrorBytes(byte[] bytes1003, bool fullText = true)
        {
            // The buffer must hold at least four bytes; a shorter array throws
            // IndexOutOfRangeException here.
            var errorNumber = bytes1003[3];
            var errorClass = bytes1003[2];
            // Bytes 0 and 1 are little-endian, low byte first: bytes {0x10, 0x32, ...} give code
            // 0x3210.
            var errorCode = (ushort)((bytes1003[1] << 8) | bytes1003[0]);

            // Validation only logs a warning on a mismatch; parsing goes on with whatever number
            // the device reported.
            ValidateError(errorNumber, errorClass, errorCode);

            // Checked first so an unknown number returns text instead of reaching the lookups
            // below, which throw for undefined numbers.
            if (!DescriptionMap.ContainsKey(errorNumber))
            {
                Log.Warning("Unknown device error number {ErrorNumber:X}, class {ErrorClass:X}, code {ErrorCode:X}", errorNumber, errorClass, errorCode);
                return $"Unknown error number 0x{errorNumber:X} (error code 0x{errorCode:X4})";
            }

            if (fullText == true)
            {
                return GetErrorDescriptionFull(errorNumber);
            }
            else
            {
                return GetErrorDescriptionOnly(errorNumber);
            }
        }

        // Some checks to validate the configuration in errors.json
        private void ValidateError(byte errorNumber, byte errorClass, ushort errorCode)
        {
            // Numbers missing from the table skip both checks silently; the unknown case is logged
            // by the caller.
            var error = ErrorDataRaw.ErrorNumbers.FirstOrDefault(x => x.Number == errorNumber);
            if (error != null)
            {
                // Every bit of the table's group must be set in the reported class; extra bits set
                // by the device are accepted, so 0x03 passes for an expected 0x01.
                if ((errorClass & (uint)error.CiaGroup) != (uint)error.CiaGroup)
                {
                    Log.Warning("Error class mismatch for error number {ErrorNumber:X}. Expected {CiaGroup:X}, got {ErrorClass:X}", errorNumber, (byte)error.CiaGroup, errorClass);
                }

                if (error.CiaCode != errorCode)
                {
                    Log.Warning("Error code mismatch for error number {ErrorNumber:X}. Expected {CiaCode:X}, got {ErrorCode:X}", errorNumber, error.CiaCode, errorCode);
                }
            }
        }

        private static string GetErrorCodeDescription(List<ErrorCodeDescription> errorCodesDescriptions, uint ciaCode)
        {
            var errCodeDescr = errorCodesDescriptions.FirstOrDefault(x => x.Code == ciaCode);

            string errCodeDescription = "Unkown error code";

            if (errCodeDescr != null && !string.IsNullOrEmpty(errCodeDescr.Description))
            {
                errCodeDescription = errCodeDescr.Description;
            }

            return errCodeDescription;
        }
    }
}
