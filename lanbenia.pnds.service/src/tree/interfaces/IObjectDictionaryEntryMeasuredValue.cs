namespace lanbenia.pnds.service.tree.interfaces
{
    /// <summary>
    /// A sample with a ulong timestamp and a signed long value.
    /// </summary>
    public interface IObjectDictionaryEntryMeasuredValue : IMeasuredValue<ulong, long>
    {
        /// <summary>
        /// Get a deep copy if the sample scaled with timeOffset
        /// </summary>
        /// <param name="timeOffset">Offset that changes Timestamp by timeOffset</param>
        /// <returns>New instance of <see cref="IObjectDictionaryEntryMeasuredValue"/></returns>
        IObjectDictionaryEntryMeasuredValue Clone(ulong timeOffset);
    }
}
