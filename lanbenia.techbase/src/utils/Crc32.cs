using System;

namespace lanbenia.techbase.utils
{
    /// <summary>
    /// MSB-first, table-driven CRC over polynomial 0x04C11DB7, starting at DefaultCrcInit, with no
    /// final inversion. Table starts all zero, so BuildTable must run before CalculateCrc32.
    /// </summary>
    public static class Crc32
    {
        // CRC-32 Polynomial
        private static readonly int CrcPolynomial = 0x04c11db7;

        // CRC Lookup table is always of 256 length.
        // There are 8 bits in a byte, hence a byte only has 256 values.
        private static readonly int CrcTableSize = 256;
        private static readonly int DefaultCrcInit = 0x12345678;

        // CRC Lookup table
        private static readonly int[] Table = new int[CrcTableSize];

        // We create the lookup table based on the polynomial principal
        public static void BuildTable()
        {
            for (int i = 0; i < CrcTableSize; i++)
            {
                // The byte is placed in the top 8 bits. Shifts in int drop bits past bit 31, and
                // the mask test still sees the sign bit.
                int crcValue = i << 24;

                for (int j = 0; j < 8; j++)
                {
                    if ((crcValue & 0x80000000) != 0)
                    {
                        crcValue = (crcValue << 1) ^ CrcPolynomial;
                    }
                    else
                    {
                        crcValue = crcValue << 1;
                    }
                }
                Table[i] = crcValue;
            }
        }

        // Calculate the actual CRC Value
        public static int CalculateCrc32(byte[] bytes, int startindex, int length)
        {
            int Crc = DefaultCrcInit;

            // Covers bytes[startindex] to bytes[startindex + length - 1]. A length of 0 returns
            // DefaultCrcInit unchanged.
            for (int i = startindex; i < (startindex+length); i++)
            {
                int nLookupIndex = (Crc >> 24) & 0xff;

                // The lookup uses the top byte of the running value; the input byte is then XORed
                // into the low 8 bits.
                Crc = (Crc << 8) ^ Table[nLookupIndex] ^ (0x000000ff & bytes[i]);
            }
            return Crc;
        }

    }

    /// <summary>
    /// This class implements crc32 algorithm with the mpeg2 polynom. <br/>
    /// The biggest difference from D&amp;AM crc32 class impl is that this impl can be reset to the init value. <br/>
    /// </summary>
    public static class Crc32Mpeg2
    {
        /// <summary>
        /// 79764919 equals 0x04C11DB7, the same polynomial as in Crc32.
        /// </summary>
        private static readonly uint polynom = 79764919;
        /// <summary>
        /// Shared static state: calls accumulate into Result until Reset, and concurrent users see
        /// each other's values.
        /// </summary>
        public static uint Result { get; set; } = 0xFFFFFFFF;

        /// <summary>
        /// Resets crc algorithm to init value.
        /// </summary>
        public static void Reset()
        {
            Result = 0xFFFFFFFF;
        }

        public static void CalculateChecksum(byte[] bytes, int off, int len)
        {
            byte[] data_to_crc = new byte[4];
            // Consumes four bytes per step. len must be a multiple of 4 and off + len must lie
            // within the array, or Array.Copy throws on the last step.
            for (int i = off; i < off + len; i += 4)
            {
                Array.Copy(bytes, i, data_to_crc, 0, 4);
                // BitConverter uses host byte order. On little-endian hosts the first of the four
                // bytes becomes the lowest byte of the word.
                Result = Crc32(Result, BitConverter.ToUInt32(data_to_crc, 0));
            }
        }

        private static uint Crc32(uint crc, uint Data)
        {
            // The whole 32-bit word is XORed in, then shifted bit by bit 32 times; no lookup table
            // is used.
            crc ^= Data;

            for (uint i = 0; i < 32; i++)
            {
                if ((crc & 0x80000000) != 0)
                {
                    crc = (crc << 1) ^ polynom;
                }
                else
                {
                    crc <<= 1;
                }
            }

            return crc;
        }
    }



}
