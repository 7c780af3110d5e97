using lanbenia.techbase.interfaces;

namespace lanbenia.pnds.service.tree.interfaces
{
    /// <summary>
    /// Extends <see cref="IObjectDictionaryElement"/> with Ideas on how to process Bit values. 
    /// </summary>
    public interface IBitContainerDataEntry : IObjectDictionaryElement
    {
        /// <summary>
        /// Bit mask of the bits this entry covers, and the entry's value with that mask applied.
        /// </summary>
        uint GetBitMask { get; }
        int GetMaskedValue { get; }
        /// <summary>
        /// True when the two entries' masks share at least one bit.
        /// </summary>
        bool IsOverlap(IBitContainerDataEntry dataEntry);
    }
}
