/*
 * Holds a 16-bit Index, an 8-bit SubIndex, an access flag, a length and a Description that starts
 * null.
 */
using System;

namespace lanbenia.pnds.model.persistance.shared;

[Serializable]
public class CanAddressDataItem
{
    public ushort Index { get; set; }
    public byte SubIndex { get; set; }
    public bool Accessable { get; set; }
    public int ObjectLength { get; set; }
    public string Description { get; set; }
}
