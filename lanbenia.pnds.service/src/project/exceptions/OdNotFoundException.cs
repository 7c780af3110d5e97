using lanbenia.pnds.service.Properties;
using System;

namespace lanbenia.pnds.service.project.exceptions
{
    /// <summary>
    /// The controller has no object at this index and sub-index.
    /// </summary>
    public class OdNotFoundException : Exception
    {
        public OdNotFoundException(ushort index, byte subIndex)
            : base($"{Resources.FormatStr_OdNotFoundException}: 0x{index:X4}:0x{subIndex:X2}")
        {
            Index = index;
            SubIndex = subIndex;
        }

        public ushort Index { get; }

        public byte SubIndex { get; }
    }
}
