/*
 * Describes a flash and RAM layout with editable bounds and computes regions from them. Code
 * starts after the header in flash, and the inout, output and input blocks are stacked downward
 * from RamEnd.
 */
using lanbenia.services.nanoj.model.enums;

namespace lanbenia.services.nanoj.model {
    public class LinkerInformation {
        public enums.Version Version { get; set; } = enums.Version.Legacy;
        public uint FlashStart { get; set; } = 0x0800_8000;
        public uint FlashEnd { get; set; } = 0x0800_C000;
        public uint RamStart { get; set; } = 0x2000_0000;
        public uint RamEnd { get; set; } = 0x2000_0EC0;
        public uint HeaderSize { get; set; } = 0x0200;
        public uint InputLength { get; set; } = 0x40;
        public uint OutputLength { get; set; } = 0x40;
        public uint InoutputLength { get; set; } = 0x40;

        /// <summary>
        /// With the defaults, RomOrigin is 0x0800_8200 and RomLength is 0x3E00. Inoutput starts at
        /// 0x2000_0E80, output at 0x2000_0E40 and input at 0x2000_0E00, and RamLength 0xE00 ends
        /// general RAM exactly at InputOrigin. The sums are unsigned, so each size must fit its
        /// span.
        /// </summary>
        public uint RomOrigin => FlashStart + HeaderSize;
        public uint RomLength => FlashEnd - FlashStart - HeaderSize;

        public uint InoutputOrigin => RamEnd - InoutputLength;
        public uint OutputOrigin => InoutputOrigin - OutputLength;
        public uint InputOrigin => OutputOrigin - InputLength;
        public uint RamOrigin => RamStart;
        public uint RamLength => RamEnd - RamStart - InputLength - OutputLength - InoutputLength;
    }
}
