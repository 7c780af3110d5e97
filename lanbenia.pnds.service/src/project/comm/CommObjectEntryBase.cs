using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree.interfaces;

namespace lanbenia.pnds.service.project.comm
{
    /// <summary>
    /// Untyped base so one collection can hold entries of any value type. Values are read and
    /// written through the int, long and string conversions.
    /// </summary>
    public abstract class CommObjectEntryBase
    {
        protected CommObjectEntryBase(ushort index, byte subIndex, ObjectEntryDataType dataType, CommObjectEntryCollection parent, IObjectDictionaryElement linkedOdElement)
        {
            Index = index;
            SubIndex = subIndex;
            DataType = dataType;
            this.parent = parent;
            LinkedOdElement = linkedOdElement;
        }

        /// <summary>Gets the index.</summary>
        public ushort Index { get; }
        /// <summary>Gets or sets the sub index.</summary>
        public byte SubIndex { get; set; }
        /// <summary>Gets the data type.</summary>
        public ObjectEntryDataType DataType { get; }
        /// <summary>Gets or sets a timestamp associated with the CommObject.</summary>
        public long Timestamp { get; set; }

        /// <summary>Sets the value from an int argument.</summary>
        /// <param name="value">The value.</param>
        public abstract void SetValueFromInt(int value);

        /// <summary>
        /// Narrows to the entry's own type. Float entries take the long as raw bits.
        /// </summary>
        public abstract void SetValueFromLong(long value);

        /// <summary>Sets the value from a string argument.</summary>
        /// <param name="value">The value.</param>
        public abstract void SetValueFromString(string value);

        /// <summary>Gets the value as an int.</summary>
        public abstract int GetValueAsInt();
        /// <summary>
        /// Integer values widen. Float entries return their raw bit pattern.
        /// </summary>
        public abstract long GetValueAsLong();

        /// <summary>Gets the value as a string.</summary>
        public abstract string GetValueAsString();

        /// <summary>Gets the lenght of the byte value of the underlying datatype.</summary>
        public abstract uint GetLengthInBytes();

        public CommObjectEntryCollection Parent => parent;
        public IObjectDictionaryElement LinkedOdElement { get; }
        /// <summary>
        /// The owning collection. Its SyncRoot guards the entry value.
        /// </summary>
        protected CommObjectEntryCollection parent;
    }
}
