/*
 * Reads and writes object dictionary entries on a system's device, addressed by hexadecimal index
 * and subindex strings, with each device call run on a thread-pool task. Each call parses the
 * indices and then builds a ControllerObject. That object comes from the device dictionary when
 * the entry exists there, or is synthesized from the data type the controller reports, and it
 * supplies the width, type and access used. Reads format the raw long through
 * OdCommandExecutorHelper. Writes narrow the input text to the entry's type, pack it through
 * ValueConverter and call WriteObject. Communication errors carrying either of two specific codes
 * become OdNotFoundException, and all others are rethrown.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.project.exceptions;
using lanbenia.pnds.service.tree;
using lanbenia.services.nanolib.service.iface;
using Serilog;

namespace lanbenia.pnds.service.operations;

public class OdCommandExecutor : IOdCommandExecutor
{
    public async Task<string> ReadOd(PnDSystem system,string index,string subindex,ScriptingFormat format)
    {
        return await Task.Run(() =>
        {
            (ushort indexhex,byte subindexhex) = ParseHexIndices(index,subindex);
            ControllerObject controllerObject = CreateControllerObject(system,indexhex,subindexhex);

            try
            {
                long valueAsInteger = system.SystemDevice.ReadObject(indexhex,subindexhex);
                controllerObject.SetValueFromLong(valueAsInteger);
                // The raw long is narrowed to the entry's type before it is rendered, so an I16
                // entry that reads 65535 is shown as "-1".
                return OdCommandExecutorHelper.GetReadOdValueAsString(valueAsInteger,format,controllerObject.DataType);
            }
            catch (PnDCommException exception)
            {
                Log.Warning(exception,"OdCommandExecutor.ReadOd");
                // HandlePnDCommException always throws, so the caller receives either
                // OdNotFoundException or the original communication exception.
                HandlePnDCommException(exception,indexhex,subindexhex);
                throw;
            }
        });
    }

    public Task<ObjectEntryDataType> GetDataType(PnDSystem system,string index,string subindex)
    {
        return Task.Run(() =>
        {
            (ushort indexhex,byte subindexhex) = ParseHexIndices(index,subindex);
            ControllerObject controllerObject = CreateControllerObject(system,indexhex,subindexhex);
            // I32 is the fallback whenever no controller object can be built, which happens only
            // when the system or its device is null.
            return controllerObject?.DataType ?? ObjectEntryDataType.I32;
        });
    }

    public async Task<string> WriteOd(PnDSystem system,string index,string subindex,string value,
        ScriptingFormat format)
    {
        return await Task.Run(() =>
        {
            (ushort indexhex,byte subindexhex) = ParseHexIndices(index,subindex);

            ControllerObject controllerObject = CreateControllerObject(system,indexhex,subindexhex);

            // This stays null unless the input had to be narrowed to fit the type and the write
            // then succeeded. In that case the result reads like "300 to U8".
            string? castWarning = null;

            try
            {
                // This check and the read-only check throw InvalidOperationException, which no
                // catch below handles, so it reaches the caller unchanged.
                if (string.IsNullOrEmpty(value))
                {
                    throw new InvalidOperationException("Value is empty");
                }

                // Synthesized entries are always ReadWrite, so this only rejects entries known to
                // the device dictionary.
                if (controllerObject != null
                    && controllerObject.Access == ObjectAccess.ReadOnly)
                {
                    throw new InvalidOperationException(
                        $"Object Dictionary entry {index}:{subindex} is not writable (Access={controllerObject.Access}).");
                }

                bool isSuccess;

                // Parse, conversion or write failures other than communication errors are logged
                // and turned into isSuccess = false. PnDCommException skips this handler and
                // reaches the outer one.
                try
                {
                    ObjectEntryDataType dataType = controllerObject?.DataType ?? ObjectEntryDataType.I32;
                    string resolvedValue = OdCommandExecutorHelper.GetOdValueToWriteAsString(
                        value,format,dataType,out bool wasCast);

                    isSuccess = WriteIntValue(system,indexhex,subindexhex,resolvedValue,dataType);

                    if (wasCast && isSuccess)
                    {
                        castWarning = $"{value} to {dataType}";
                    }
                }
                catch (Exception castException) when (castException is not PnDCommException)
                {
                    Log.Warning(castException,"OdCommandExecutor.WriteOd failed for {Index}:{Subindex}",
                        indexhex,subindexhex);
                    isSuccess = false;
                }

                if (!isSuccess)
                {
                    // WriteErrorException is not a PnDCommException, so it leaves the task without
                    // passing through the outer handler.
                    throw new WriteErrorException(controllerObject,value);
                }
            }
            catch (PnDCommException exception)
            {
                Log.Warning(exception,"OdCommandExecutor.WriteOd");
                HandlePnDCommException(exception,indexhex,subindexhex);
            }

            return castWarning;
        });
    }

    private static (ushort indexhex,byte subindexhex) ParseHexIndices(string index,string subindex)
    {
        // Base-16 conversion throws FormatException for non-hex text and OverflowException when
        // the value is too wide, for example "10000" as an index. This runs outside the try
        // blocks, so these exceptions propagate directly.
        ushort indexhex = Convert.ToUInt16(index,16);
        byte subindexhex = Convert.ToByte(subindex,16);
        return (indexhex,subindexhex);
    }

    private static void HandlePnDCommException(PnDCommException nanolibError,ushort indexhex,byte subindexhex)
    {
        // Only these two exact codes are reported as a missing entry. Throwing nanolibError again
        // rethrows the same exception object.
        if (nanolibError.ExErrorCode == 0x06020000 || nanolibError.ExErrorCode == 0x06090011)
        {
            throw new OdNotFoundException(indexhex,subindexhex);
        }

        throw nanolibError;
    }

    private static bool WriteIntValue(PnDSystem system,ushort indexhex,
        byte subindexhex,string value,ObjectEntryDataType dataType)
    {
        // Each converter reads the leading bytes of the ValueConverter buffer as the typed value,
        // which is then widened to long, so I8 and I16 values can become negative longs while U32
        // values stay non-negative. Types not listed, including I32, are read as Int32.
        Func<byte[],long> converter = dataType switch
        {
            ObjectEntryDataType.I8 => bytes => (sbyte)bytes[0],
            ObjectEntryDataType.U8 or ObjectEntryDataType.BOOLEAN => bytes => bytes[0],
            ObjectEntryDataType.I16 => bytes => BitConverter.ToInt16(bytes,0),
            ObjectEntryDataType.U16 =>
                bytes => BitConverter.ToUInt16(bytes,0),
            ObjectEntryDataType.U32 => bytes => BitConverter.ToUInt32(bytes,0),
            _ => bytes => BitConverter.ToInt32(bytes,0)
        };
        return TryWriteAsDataType(system,indexhex,subindexhex,value,dataType,converter);
    }

    private static bool TryWriteAsDataType<T>(PnDSystem system,ushort indexhex,byte subindexhex,
        string value,ObjectEntryDataType dataType,Func<byte[],T> converter) where T : struct
    {
        // Radix 10 matches the helper's output: integer input comes back as narrowed decimal, and
        // REAL32 input as the decimal form of its bit pattern. Text the helper could not parse is
        // passed on as typed.
        byte[] buffer = ValueConverter.ConvertStringToLongByteArray(value,10,dataType);
        T convertedValue = converter(buffer);
        return system.SystemDevice.WriteObject(indexhex,subindexhex,Convert.ToInt64(convertedValue));
    }

    private static ControllerObject CreateControllerObject(PnDSystem pndSystem,ushort index,byte subIndex)
    {
        // Null is returned only when the system or its device is missing, and callers then fall
        // back to I32.
        if (pndSystem?.SystemDevice == null)
        {
            return null;
        }

        if (pndSystem.SystemDevice.DeviceDictionary.IsObjectExist(index,subIndex))
        {
            return new ControllerObject(pndSystem.SystemDevice.DeviceDictionary.GetObject(index,subIndex));
        }

        // When the entry is not in the dictionary, the data type is taken from the controller. The
        // resulting entry has ReadWrite access and an empty name and unit, so a write to it is
        // never blocked by the access check.
        ObjectEntryDataType readDataType = pndSystem.SystemDevice.ReadDataType(index,false);
        byte bitLength = ValueConverter.GetDataTypeLength(readDataType);

        // Object is not in the device dictionary: build a minimal object using the data type
        // reported by the controller.
        ObjectEntry dummyObjectEntry = new(null!,index,"",false,"",1,"","",null);

        ObjectSubEntryBaseInfo baseInfo = new()
        {
            Parent = dummyObjectEntry,
            SubIndex = subIndex,
            DataType = readDataType,
            BitLength = bitLength,
            PdoMapping = ObjectPdoMapping.NOTMAPPABLE,
            Access = ObjectAccess.ReadWrite,
            Name = string.Empty,
            Unit = string.Empty
        };

        return new ControllerObject(new ObjectSubEntry<uint>(0,baseInfo));
    }
}
