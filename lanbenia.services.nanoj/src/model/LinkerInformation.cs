/*
 * Describes the flash and RAM layout for linking and derives the region bounds from it. The ROM
 * region sits after a header, and the three I/O blocks are stacked down from the end of RAM.
 */
using lanbenia.services.nanoj.model.enums;

namespace lanbenia.services.nanoj.model;

public class LinkerInformation
{
    public enums.Version Version { get; set; } = enums.Version.Legacy;
    public uint FlashStart { get; set; } = 0x08008000;
    public uint FlashEnd { get; set; } = 0x0800C000;
    public uint RamStart { get; set; } = 0x20000000;
    public uint RamEnd { get; set; } = 0x20000EC0;
    public uint HeaderSize { get; set; } = 512;
    public uint InputLength { get; set; } = 64;
    public uint OutputLength { get; set; } = 64;
    public uint InoutputLength { get; set; } = 64;

    /// <summary>
    /// With the defaults, ROM starts at 0x08008200 and spans 0x3E00 bytes.
    /// </summary>
    public uint RomOrigin => FlashStart + HeaderSize;
    public uint RomLength => FlashEnd - FlashStart - HeaderSize;
    /// <summary>
    /// With the defaults, inoutputs start at 0x20000E80, outputs at 0x20000E40 and inputs at
    /// 0x20000E00. RamLength is 0xE00, so general RAM ends exactly where the inputs begin.
    /// </summary>
    public uint InoutputOrigin => RamEnd - InoutputLength;
    public uint OutputOrigin => InoutputOrigin - OutputLength;
    public uint InputOrigin => OutputOrigin - InputLength;
    public uint RamOrigin => RamStart;
    public uint RamLength => RamEnd - RamStart - InputLength - OutputLength - InoutputLength;
}
