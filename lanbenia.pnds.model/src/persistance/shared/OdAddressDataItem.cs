/*
 * Bare 16-bit Index and 8-bit SubIndex pair with no other data.
 */
using System;

namespace lanbenia.pnds.model.persistance.shared;

[Serializable]
public class OdAddressDataItem
{
    public ushort Index { get; set; }
    public byte SubIndex { get; set; }
}
