using lanbenia.techbase.interfaces;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.od;
using System;

namespace lanbenia.pnds.service.tree.interfaces
{
    /// <summary>
    /// One object dictionary entry, addressed by a 16-bit index and an 8-bit subindex.
    /// </summary>
    public interface IObjectDictionaryElement : INamedUniqueData, IErrorReporter, IWarningReporter
    {
        bool IsSafeValue { get; set; }

        string ParentDataEntryName { get; set; }

        /// <summary>
        /// Index is a ushort and SubIndex a byte, so they run from 0 to 65535 and 0 to 255.
        /// </summary>
        ushort Index { get; set; }

        byte SubIndex { get; set; }

        string IndexAsHex { get; }

        string SubindexAsHex { get; }

        bool IsEditable { get; set; }

        ObjectAccess Access { get; set; }

        ObjectEntryDataType ValueType { get; set; }

        /// <summary>
        /// Fetches this entry's parameter.
        /// </summary>
        void GetParameter();
        IObjectDictionaryElement ToObjectDictionaryDataEntry();

        /// <summary>
        /// Copies the last read value from the device to the current value
        /// </summary>
        void LastReadToValue();

        /// <summary>
        /// Method smartly converts any datatype to int. Mainly used by NanoJ controls
        /// </summary>
        /// <returns></returns>
        int GetValueAsInt();

        /// <summary>
        /// The first overload uses the default format; the second lets the caller choose decimal or
        /// hexadecimal.
        /// </summary>
        string GetValueAsString();

        string GetValueAsString(ODFormatEnum dataFormat);
        /// <summary>
        /// Int versions of the last read value and the template value.
        /// </summary>
        int GetLastReadValueAsInt();
        int GetTemplateValueAsInt();

        /// <summary>
        /// Creates a copy of the current data entry and assigns the methods parameter as itemViewModel a new guid to it.
        /// </summary>
        ItemViewModel Clone(ItemViewModel itemViewModel = null, bool newID = true);

        void SetID(Guid newID);

        /// <summary>
        /// Checks whether to entity could be add to the OD or scans the entity for alarms
        /// </summary>
        /// <param name="objectDictionary"> The dictionary entry to check it against</param>
        void DataEntryToOdCheck(lanbenia.pnds.service.od.ObjectDictionary objectDictionary);

        /// <summary>
        /// Sets the value from the string representation based on the data entry type and the data format.
        /// </summary>
        /// <param name="value">String representation of the value.</param>
        /// <param name="dataFormat">Data format determines decimal or hexadecimal representation.</param>
        public void SetValueFromString(string value, ODFormatEnum dataFormat);
        /// <summary>
        /// Sets the LastReadValue
        /// </summary>
        /// <remarks>Should be internal. Use <see cref="ControllerObject.SetLastReadValue(long)"/> to set the value from outside.</remarks>
        public void SetLastReadValue(long value);
        /// <summary>
        /// Sets the LastReadValue from string
        /// </summary>
        public void SetLastReadValueFromString(string value);
    }
}
