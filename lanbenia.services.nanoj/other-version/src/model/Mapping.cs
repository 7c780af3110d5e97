/*
 * Describes one mapped variable: its direction, name, data type, object index and subindex. It
 * packs the last three into one address.
 */
namespace lanbenia.services.nanoj.model {
    public class Mapping {
        private const int SHIFT_ONE_BYTE = 8;
        private const int SHIFT_TWO_BYTE = 16;

        public Mapping(InOutType type, string name, InOutDataType inOutDataType, ushort index, byte subindex) {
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
        /// Index fills bits 16 and up, Subindex bits 8 to 15 and the bit width bits 0 to 7, so
        /// index 0x6040, subindex 0x01 and U16 give 0x6040_0110.
        /// </summary>
        public long GetMemoryAddress() {
            return Index << SHIFT_TWO_BYTE | (Subindex << SHIFT_ONE_BYTE) | InOutDataType.Offset;
        }
    }
}
