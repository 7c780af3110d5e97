/*
 * Holds one typed value of a data entry and converts it to and from int and text according to an
 * ODFormatEnum and the entry's ObjectEntryDataType. All writes go through the Value setter, which
 * detects a change, sets IsModified (which the base class passes on to Owner) and raises the
 * property-changed event. Text output for the REAL32, EXP, DEC and HEX formats reads the value
 * through GetValueAsInt. Floats and REAL32 data travel as their IEEE bit pattern in both
 * directions, so SetValueFromInt and GetValueAsInt undo each other. The getters and
 * SetValueFromInt log failures and fall back to a value, while SetValueFromString lets its
 * exceptions reach the caller.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.Properties;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.techbase.numeric;
using lanbenia.techbase.utils;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree.dataentries
{
    /// <summary>
    /// Generic data entry whose T is the runtime type of the value. The code handles string, float,
    /// byte[], uint and the other IConvertible numeric types separately.
    /// </summary>
    [Serializable]
    public class DataEntry<T> : DataEntryBase
    {
        /// <summary>
        /// Prefix for every hex string produced here. Convert.ToInt32 and Convert.ToInt64 with base
        /// 16 accept a leading "0x", so hex text produced here can be parsed back.
        /// </summary>
        private const string PrepaddedHexString = "0x{0}";
        private T _value;

        public DataEntry()
            : base()
        {
        }

        /// <summary>
        /// Copies the descriptive and positional properties of any DataEntryBase. Value starts at
        /// default(T), because the base type carries no value.
        /// </summary>
        public DataEntry(DataEntryBase item)
            : this()
        {
            Access = item.Access;
            Unit = item.Unit;
            ValueType = item.ValueType;
            DataEntryType = item.DataEntryType;
            ID = item.ID;
            OwnerID = item.OwnerID;
            Name = item.Name;
            PositionNo = item.PositionNo;
            IsEditable = item.IsEditable;
            IsVisible = item.IsVisible;
            Accessibility = item.Accessibility;
            Editability = item.Editability;
            ObjectVersion = item.ObjectVersion;
        }

        /// <summary>
        /// Wert im Datenbereich des Datenlisteneintrages
        /// </summary>
        [XmlElement]
        public T Value
        {
            get { return _value; }
            set
            {
                // A null value is not IComparable, so it is always assigned. Non-comparable types
                // such as byte[] are also always assigned, so every set of them flags IsModified
                // and raises a notification even when the content is equal.
                Comparer<T> comparer = Comparer<T>.Default;
                if (!((object)value is System.IComparable) || comparer.Compare(_value, value) != 0)
                {
                    // The field is stored before IsModified and the notification, so handlers
                    // already read the new value.
                    _value = value;
                    IsModified = true;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        /// <summary>
        /// Returns the value of an entry as a <see cref="System.String" />.
        /// </summary>
        [XmlIgnore]
        public virtual string ValueAsString
        {
            get
            {
                T value = Value;
                // A null value gives null here, not an empty string.
                return (value == null) ? null : value.ToString();
            }
            set
            {
                // Text that does not convert to T is logged and leaves the value as it is.
                try
                {
                    Value = (T)Convert.ChangeType(value, typeof(T));
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Can't cast \"{Value}\" to type {Type}", value, typeof(T));
                }
            }
        }

        #region Methods
        /// <summary>
        /// The base Clone copies ID handling and the DataEntryBase fields. Value is then assigned
        /// through the setter, so a reference-type value such as byte[] is shared between the
        /// original and the clone, not copied.
        /// </summary>
        public override ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = true)
        {
            // Create clone
            DataEntry<T> clone = (DataEntry<T>)itemViewModel ?? new DataEntry<T>();

            // Add fields from parent class
            clone = (DataEntry<T>)base.Clone(clone, newID);

            // Add more fields from this class
            clone.Value = Value;

            return clone;
        }

        public override void SetValueFromInt(int value)
        {
            try
            {
                // Convert.ChangeType is checked and throws on overflow; for example 300 into byte
                // fails. The error is logged and the old Value is kept. A float takes the int as
                // its IEEE bits, the reverse of GetValueAsInt.
                if (typeof(T) == typeof(float))
                {
                    // Example: 1065353216 (0x3F800000) becomes 1.0f.
                    Value = (T)(object)BitConverter.ToSingle(BitConverter.GetBytes(value), 0);
                    return;
                }
                Value = (T)Convert.ChangeType(value, typeof(T));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Can't cast \"{Value}\" to type {Type}. Exception {Exception}", value, typeof(T));
            }
        }

        /// <summary>
        /// The VS and REAL32 value types are decided by ValueType before the format is considered.
        /// Any other type is rendered from GetValueAsInt according to dataFormat. A failed
        /// conversion is logged and ends at the final fallback.
        /// </summary>
        public string GetValueAsString(ODFormatEnum dataFormat)
        {
            // Uses the default ToString of T, so the result follows the current culture and
            // ignores dataFormat.
            if (this.ValueType == ObjectEntryDataType.REAL32)
            {
                if (this.Value != null)
                {
                    return this.Value.ToString();
                }
                return string.Empty;
            }
            else if (this.ValueType == ObjectEntryDataType.VS)
            {
                if (this.Value != null)
                {
                    // Only a DataEntry<byte[]> can render VS data. Any other T gives an empty
                    // string.
                    DataEntry<byte[]> dataEntry = this as DataEntry<byte[]>;
                    if (dataEntry != null)
                    {
                        try
                        {
                            switch (dataFormat)
                            {
                                case ODFormatEnum.HEX_32:
                                case ODFormatEnum.HEX_8:
                                case ODFormatEnum.HEX_16:
                                    // All three hex formats give the same full-array hex text. Any
                                    // other format decodes the bytes as ASCII.
                                    return BinaryConvertor.ByteArrayToHexString(dataEntry.Value);
                                default:
                                    return Encoding.ASCII.GetString(dataEntry.Value);
                            }
                        }
                        catch
                        {
                            return string.Empty;
                        }
                    }

                    return string.Empty;
                }
                else
                {
                    return string.Empty;
                }

            }

            // The int is treated as IEEE bits. For example, an int entry holding 1065353216
            // renders as the float 1.
            if (dataFormat == ODFormatEnum.REAL32 || dataFormat == ODFormatEnum.EXP)
            {
                try
                {
                    int bits = GetValueAsInt();
                    // A zero bit pattern returns "0" directly, without using the format string.
                    if (bits != 0)
                    {
                        CultureInfo currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                        float floatValue = BitConverter.ToSingle(BitConverter.GetBytes(bits), 0);

                        // REAL32 and EXP each pick their own format string from the resources.
                        // Both are applied with the current thread culture.
                        string s = dataFormat == ODFormatEnum.REAL32 ?
                            Resources.DataEntry_GetValueAsString_G9 :
                            Resources.DataEntry_GetValueAsString__0__________E_00;

                        return floatValue.ToString(s, currentCulture);
                    }
                    return 0.ToString();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "REAL32 String");
                }
            }
            else
            {
                try
                {
                    int intValue = GetValueAsInt();
                    switch (dataFormat)
                    {
                        case ODFormatEnum.DEC:
                            // U32 entries are shown unsigned. Example: bits -1 give "4294967295",
                            // not "-1".
                            if (this.ValueType == ObjectEntryDataType.U32)
                            {
                                return ((uint)intValue).ToString();
                            }
                            return intValue.ToString();
                        case ODFormatEnum.DEC_8:
                            if (this.ValueType == ObjectEntryDataType.U32)
                            {
                                // PadLeft only sets a minimum width. 5 gives "05", and 123 stays
                                // "123".
                                return ((uint)intValue).ToString().PadLeft(2, '0');
                            }
                            return intValue.ToString().PadLeft(2, '0');
                        case ODFormatEnum.DEC_16:
                            if (this.ValueType == ObjectEntryDataType.U32)
                            {
                                return ((uint)intValue).ToString().PadLeft(4, '0');
                            }
                            return intValue.ToString().PadLeft(4, '0');
                        case ODFormatEnum.HEX_32:
                            if (this.ValueType == ObjectEntryDataType.U32)
                            {
                                // HEX_32 pads to 8 digits. Example: 255 gives "0x000000FF" if
                                // String_Format_X yields uppercase digits.
                                return string.Format(PrepaddedHexString, ((uint)intValue).ToString(StringFormat.String_Format_X).PadLeft(8, '0'));
                            }
                            return string.Format(PrepaddedHexString, intValue.ToString(StringFormat.String_Format_X).PadLeft(8, '0'));
                        case ODFormatEnum.HEX_8:
                            // Only the low byte is kept. Example: 0x1234 becomes 0x34 and is
                            // printed with 2 digits. After the mask the value is never negative,
                            // so both branches give the same text.
                            intValue &= 255;
                            if (this.ValueType == ObjectEntryDataType.U32)
                            {
                                return string.Format(PrepaddedHexString, ((uint)intValue).ToString(StringFormat.String_Format_X).PadLeft(2, '0'));
                            }
                            return string.Format(PrepaddedHexString, intValue.ToString(StringFormat.String_Format_X).PadLeft(2, '0'));
                        case ODFormatEnum.HEX_16:
                            intValue &= 65535;
                            if (this.ValueType == ObjectEntryDataType.U32)
                            {
                                return string.Format(PrepaddedHexString, ((uint)intValue).ToString(StringFormat.String_Format_X).PadLeft(4, '0'));
                            }
                            return string.Format(PrepaddedHexString, intValue.ToString(StringFormat.String_Format_X).PadLeft(4, '0'));
                        default:
                            // This throw is caught below and logged, so an unsupported format
                            // falls through to the plain ToString result.
                            throw new ArgumentException("Not supported string format");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "HEX/DEC String");
                }
            }

            // Final fallback, reached after a logged failure. Both branches end in ToString or
            // null.
            return (Value != null) ? Value.ToString() : ValueAsString;
        }

        /// <summary>
        /// Parses text by the runtime type T first and by dataFormat second. Unlike
        /// SetValueFromInt, parse and range errors are thrown to the caller.
        /// </summary>
        public override void SetValueFromString(string valueStr, ODFormatEnum dataFormat)
        {
            if (valueStr == null)
            {
                throw new ArgumentException("Target value is null");
            }
            if (typeof(T) == typeof(string))
            {
                Value = (T)Convert.ChangeType(valueStr, typeof(T));
            }
            else if (typeof(T) == typeof(float))
            {
                // Float text is read as an integer bit pattern and not as a decimal number.
                // Example: HEX "3F800000" or DEC "1065353216" both set 1.0f through
                // SetValueFromInt.
                if (dataFormat == ODFormatEnum.HEX_32 || dataFormat == ODFormatEnum.HEX_8 || dataFormat == ODFormatEnum.HEX_16)
                {
                    SetValueFromInt(Convert.ToInt32(valueStr, 16));
                }
                else
                {
                    SetValueFromInt(Convert.ToInt32(valueStr, 10));
                }
            }
            else if (typeof(T) == typeof(byte[]))
            {
                // Hex text must have an even number of digits, and each pair becomes one byte.
                // Example: "0A1F" gives {0x0A, 0x1F}. Odd-length text makes Substring throw.
                // Non-hex formats store the ASCII bytes of the text.
                if (dataFormat == ODFormatEnum.HEX_32 || dataFormat == ODFormatEnum.HEX_8 || dataFormat == ODFormatEnum.HEX_16)
                {
                    ((DataEntry<byte[]>)(object)this).Value = (from x in Enumerable.Range(0, valueStr.Length)
                                                       where x % 2 == 0
                                                       select Convert.ToByte(valueStr.Substring(x, 2), 16)).ToArray();
                }
                else
                {
                    ((DataEntry<byte[]>)(object)this).Value = Encoding.ASCII.GetBytes(valueStr);
                }
            }
            else
            {
                try
                {
                    switch (dataFormat)
                    {
                        case ODFormatEnum.DEC:
                        case ODFormatEnum.DEC_8:
                        case ODFormatEnum.DEC_16:
                            {
                                // The text is parsed as a 64-bit value first. Convert.ChangeType
                                // then checks the range of T, so "300" for a byte entry throws
                                // OverflowException.
                                long parsedValue = Convert.ToInt64(valueStr, 10);
                                Value = (T)Convert.ChangeType(parsedValue, typeof(T));
                                break;
                            }
                        case ODFormatEnum.HEX_32:
                        case ODFormatEnum.HEX_8:
                        case ODFormatEnum.HEX_16:
                            {
                                long parsedValue = Convert.ToInt64(valueStr, 16);
                                // The hex digits are read as a two's-complement pattern of the
                                // entry's width. Example: for I8, "FF" parses to 255 and the sbyte
                                // cast makes it -1. For I16, "FFFF" gives -1.
                                switch (ValueType)
                                {
                                    case ObjectEntryDataType.I8:
                                        parsedValue = (sbyte)parsedValue;
                                        break;
                                    case ObjectEntryDataType.I16:
                                        parsedValue = (short)parsedValue;
                                        break;
                                    case ObjectEntryDataType.I32:
                                        parsedValue = (int)parsedValue;
                                        break;
                                    default:
                                        // Every other value type keeps the low 32 bits as
                                        // unsigned. Example: "FFFFFFFF" gives 4294967295.
                                        parsedValue = (uint)parsedValue;
                                        break;
                                }

                                Value = (T)Convert.ChangeType(parsedValue, typeof(T));
                                break;
                            }
                        case ODFormatEnum.REAL32:
                        case ODFormatEnum.EXP:
                            {
                                // Only int and uint values can hold float bits. For other types
                                // the text is ignored and Value is left unchanged.
                                if (Type.GetTypeCode(Value.GetType()) != TypeCode.Int32 && Type.GetTypeCode(Value.GetType()) != TypeCode.UInt32)
                                {
                                    break;
                                }
                                // A parse failure throws a FormatException. The parse uses
                                // the current culture's decimal separator.
                                if (!float.TryParse(valueStr, out var floatValue))
                                {
                                    throw new FormatException("Value is not a valid float");
                                }
                                // The float's IEEE bits are stored in the integer. Example: "1.0"
                                // gives 1065353216, which the REAL32 branch of GetValueAsString
                                // turns back into 1.
                                byte[] bytes = BitConverter.GetBytes(floatValue);
                                if (Type.GetTypeCode(Value.GetType()) == TypeCode.UInt32)
                                {
                                    ((DataEntry<uint>)(object)this).Value = BitConverter.ToUInt32(bytes, 0);
                                }
                                else
                                {
                                    ((DataEntry<int>)(object)this).Value = BitConverter.ToInt32(bytes, 0);
                                }

                                break;
                            }
                        default:
                            throw new ArgumentException("Not supported string format");
                    }
                }
                catch (Exception)
                {
                    // Rethrows as is, so callers see the original exception and stack trace.
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the value as an int for formatting and transfer. Every failure is logged and
        /// returns 0, so callers cannot tell a failure from a stored 0.
        /// </summary>
        public override int GetValueAsInt()
        {
            if (Value == null)
            {
                // A null value is logged with the entry's index and subindex and counts as 0.
                IObjectDictionaryElement objectDictionaryElement = this as IObjectDictionaryElement;
                Log.Error($"Value is null in data entry of type {typeof(T).Name} [{objectDictionaryElement.IndexAsHex}:{objectDictionaryElement.SubindexAsHex}]");
                return 0;
            }
            if (typeof(T) == typeof(string))
            {
                // String entries have no numeric form and always return 0.
                return 0;
            }
            try
            {
                if (typeof(T) == typeof(float))
                {
                    // A float returns its raw IEEE bits. Example: 1.0f gives 1065353216.
                    return BitConverter.ToInt32(BitConverter.GetBytes(((DataEntry<float>)(object)this).Value), 0);
                }
                if (typeof(T) == typeof(uint))
                {
                    DataEntry<uint> dataEntry = this as DataEntry<uint>;
                    // A uint is reinterpreted as a signed int. Example: 4294967295 gives -1. The
                    // U32 branches of GetValueAsString undo this with a cast back to uint.
                    return (int)dataEntry.Value;
                }
                else
                {
                    try
                    {
                        // Convert.ChangeType is range-checked, so a long such as 3000000000
                        // throws. The exception is logged here, rethrown, logged again by the
                        // outer catch, and the method returns 0.
                        return (int)Convert.ChangeType(Value, typeof(int));
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Can't cast \"{Value}\" of type {Type} to int. Exception {Exception}", Value, typeof(T));
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Can't get value as int: {ex}");
                return 0;
            }
        }

        /// <summary>
        /// Converts text without touching Value. Text that cannot be converted gives default(T),
        /// for example 0 or null.
        /// </summary>
        public virtual T ConvertValueFromString(string value)
        {
            try
            {
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch
            {
                return default(T);
            }
        }

        #region Persistance
        /// <summary>
        /// base.ToDataItem copies the shared properties into a persistence item. This item is
        /// passed to the DataEntryItem&lt;T&gt; constructor, and Value is assigned directly on the
        /// result.
        /// </summary>
        public override DataEntryBaseItem ToDataItem()
        {
            DataEntryBaseItem item = new DataEntryItem<T>(base.ToDataItem())
            {
                Value = this.Value
            };
            return item;
        }
        #endregion
        #endregion

    }
}
