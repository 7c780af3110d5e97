/*
 * One process-data mapping: a direction, a name, a data type and an object index and subindex.
 */
namespace lanbenia.services.nanoj.model;

public class Mapping
{
    private const int SHIFT_ONE_BYTE = 8;
    private const int SHIFT_TWO_BYTE = 16;

    public Mapping(InOutType type, string name, InOutDataType inOutDataType, UInt16 index, Byte subindex)
    {
        Type = type;
        Name = name;
        InOutDataType = inOutDataType;
        Index = index;
        Subindex = subindex;
    }

    public InOutType Type { get; }
    public string Name { get; }
    public InOutDataType InOutDataType { get; }
    public ushort Index { get; }
    public byte Subindex { get; }

    /// <summary>
    /// Packs index, subindex and bit width into one value; Index 0x2400, Subindex 1 and U32 give
    /// 0x24000000 | 0x100 | 0x20 = 0x24000120.
    /// </summary>
    public long GetMemoryAddress()
    {
        return (Index << SHIFT_TWO_BYTE) | (Subindex << SHIFT_ONE_BYTE) | InOutDataType.Offset;
    }
}
