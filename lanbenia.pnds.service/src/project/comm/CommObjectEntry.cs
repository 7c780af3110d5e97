/*
 * Holds one typed object-dictionary value, identified by index and subindex, for a read or write
 * request, and converts it to and from long, int and string forms. Every conversion branches on
 * the runtime type code of the stored value and casts this instance to the matching closed generic
 * type. Only byte, ushort, uint, sbyte, short, int, float and string are handled; other types
 * throw NotImplementedException. Reads and writes of Value lock on the owning collection's
 * SyncRoot, so they are serialized with operations on that collection.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree.interfaces;

namespace lanbenia.pnds.service.project.comm
{
    public class CommObjectEntry<T> : CommObjectEntryBase
    {
        public CommObjectEntry(ushort index, byte subIndex, ObjectEntryDataType dataType, CommObjectEntryCollection parent, IObjectDictionaryElement linkedOdElement)
            : base(index, subIndex, dataType, parent, linkedOdElement)
        {
        }

        /// <summary>
        /// Guarded by the parent collection's lock rather than a per-entry lock, so a parent must
        /// be set before any access.
        /// </summary>
        public T? Value
        {
            get
            {
                lock (parent.SyncRoot)
                {
                    return vvalue;
                }
            }
            set
            {
                lock (parent.SyncRoot) 
                {
                    vvalue = value;
                }
            }
        }

        /// <summary>
        /// Widens to long and reuses the same type-code dispatch, so the narrowing rules of
        /// SetValueFromLong apply here too.
        /// </summary>
        public override void SetValueFromInt(int value)
        {
            SetValueFromLong(value);
        }

        /// <summary>
        /// Stores only when the current value is a string; for every other type the call has no
        /// effect.
        /// </summary>
        public override void SetValueFromString(string value)
        {
            if (Type.GetTypeCode(Value.GetType()) == TypeCode.String)
            {
                (this as CommObjectEntry<string>).Value = value;
            }
        }

        /// <summary>
        /// Any exception from GetValueAsLong, such as NotImplementedException for a null value or
        /// an unsupported type, is turned into -1, which cannot be told apart from a stored -1. In
        /// an unchecked context the cast keeps the low 32 bits, so a uint of 4294967295 also comes
        /// back as -1.
        /// </summary>
        public override int GetValueAsInt()
        {
            try
            {
                return (int)GetValueAsLong();
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the empty string for a null value and for any non-string value; numbers are not
        /// formatted.
        /// </summary>
        public override string GetValueAsString()
        {
            if (Value != null)
            {
                if (Type.GetTypeCode(Value.GetType()) == TypeCode.String)
                {
                    return (this as CommObjectEntry<string>).Value;
                }
            }

            return string.Empty;
        }

        /// <summary>Gets the lenght of the byte value of the underlying datatype.</summary>
        public override uint GetLengthInBytes()
        {
            // String length is counted in characters of the stored string; numeric sizes follow
            // the CLR sizes of the types.
            var typecode = Type.GetTypeCode(Value.GetType());
            switch (typecode)
            {
                case TypeCode.Byte:
                    return 1;
                case TypeCode.UInt16:
                    return 2;
                case TypeCode.UInt32:
                    return 4; //which is equivalent to uint
                case TypeCode.SByte:
                    return 1;
                case TypeCode.Int16:
                    return 2;
                case TypeCode.Int32:
                    return 4; //which is equivalent to int
                case TypeCode.Single:
                    return 4; //which is equivalent to float
                default:
                    if (Value.GetType() == typeof(string))
                    {
                        return (uint) (this as CommObjectEntry<string>).Value.Length;
                    }
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// In an unchecked context, integer targets keep only the low-order bits of the long, so
        /// 300 stored into a byte becomes 44.
        /// </summary>
        public override void SetValueFromLong(long value)
        {
            TypeCode typecode = Type.GetTypeCode(Value.GetType());
            switch (typecode)
            {
                case TypeCode.Byte:
                    (this as CommObjectEntry<byte>).Value = (byte)value;
                    break;
                case TypeCode.UInt16:
                    (this as CommObjectEntry<ushort>).Value = (ushort)value;
                    break;
                case TypeCode.UInt32:
                    (this as CommObjectEntry<uint>).Value = (uint)value;
                    break;
                case TypeCode.SByte:
                    (this as CommObjectEntry<sbyte>).Value = (sbyte)value;
                    break;
                case TypeCode.Int16:
                    (this as CommObjectEntry<short>).Value = (short)value;
                    break;
                case TypeCode.Int32:
                    (this as CommObjectEntry<int>).Value = (int)value;
                    break;
                // The long is treated as raw bits, not as a number: on a little-endian machine its
                // low four bytes are reinterpreted as an IEEE single, so 1065353216 (0x3F800000)
                // stores 1.0f.
                case TypeCode.Single:
                    (this as CommObjectEntry<float>).Value = BitConverter.ToSingle(BitConverter.GetBytes(value), 0);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// A null value or an unsupported type falls through to NotImplementedException; the
        /// integer types widen to long without loss.
        /// </summary>
        public override long GetValueAsLong()
        {
            if (Value != null)
            {
                switch (Type.GetTypeCode(Value.GetType()))
                {
                    case TypeCode.Byte:
                        return (this as CommObjectEntry<byte>).Value;
                    case TypeCode.UInt16:
                        return (this as CommObjectEntry<ushort>).Value;
                    case TypeCode.UInt32:
                        return (long)(this as CommObjectEntry<uint>).Value;
                    case TypeCode.SByte:
                        return (this as CommObjectEntry<sbyte>).Value;
                    case TypeCode.Int16:
                        return (this as CommObjectEntry<short>).Value;
                    case TypeCode.Int32:
                        return (this as CommObjectEntry<int>).Value;
                    case TypeCode.Single:
                        // This reverses the float write: the float's four bytes are read back as
                        // an Int32 bit pattern, so 1.0f returns 1065353216 and negative floats
                        // give negative longs.
                        return BitConverter.ToInt32(BitConverter.GetBytes((this as CommObjectEntry<float>).Value), 0);
                }
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Backing store for Value; it is only accessed under the parent's lock.
        /// </summary>
        private T vvalue;
    }
}
