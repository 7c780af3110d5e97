namespace lanbenia.techbase.numeric
{
    /// <summary>
    /// This class is used as a utility for converting bits and bytes from one to another, sets and reset bits, change endianness ....
    /// </summary>
    public static class BinaryConvertor
    {
        /// <summary>
        /// Converts the source uint16 endianess.
        /// </summary>
        /// <param name="source">
        /// The source uint16.
        /// </param>
        /// <returns>
        /// A uint16 value with the bytes ordered the opposite direction.
        /// </returns>
		public static ushort ChangeEndian(ushort source)
		{
			// 0x1234 becomes 0x3412 on any host, since the same converter writes and reads.
			byte[] src = BitConverter.GetBytes(source);
			return BitConverter.ToUInt16(new byte[] { src[1], src[0] }, 0);
		}
        /// <summary>
		/// Converts the source uint32 endianess.
		/// </summary>
		/// <param name="source">
		/// The source uint32.
		/// </param>
		/// <returns>
		/// A uint32 value with the bytes ordered the opposite direction.
		/// </returns>
		public static uint ChangeEndian(ulong source)
        {
            // Only the low 32 bits of source are used. On little-endian hosts 0x12345678 becomes
            // 0x78563412.
            return BitConverter.ToUInt32(new byte[] { (byte)((source & 0xFF000000) >> 24),
                (byte)((source & 0x00FF0000) >> 16),
                (byte)((source & 0x0000FF00) >> 8 ),
                (byte)( source & 0x000000FF) }, 0);
        }

        public static ushort ToUInt16(byte[] data, int offset, bool changeEndian = false)
        {
            // Reads in host byte order at offset; offset + 2 must not exceed data.Length.
            ushort res = BitConverter.ToUInt16(data, offset);
            if (changeEndian)
                res = ChangeEndian(res);
            return res;
        }

        /// <summary>
		/// Sets a bit to 1.
		/// </summary>
		/// <param name="value">
		/// Input value.
		/// </param>
		/// <param name="bitIndex">
		/// The bit index.
		/// </param>
		/// <returns>
		/// The new result with the bit set.
		/// </returns>
		public static byte SetBit(byte value, int bitIndex)
        {
            if (bitIndex > 7)
                throw new ArgumentException("The bit index cannot exceed byte max index");
            return (byte)(value | (1 << bitIndex));
        }

		/// <summary>
		/// Sets a bit to 1.
		/// </summary>
		/// <param name="value">
		/// Input's value.
		/// </param>
		/// <param name="bitIndex">
		/// The bit index.
		/// </param>
		/// <returns>
		/// The new result with the bit set.
		/// </returns>
		public static ushort SetBit(ushort value, int bitIndex)
		{
			if (bitIndex > 15)
				throw new ArgumentException("The bit index cannot exceed UInt16 max index");
			return (ushort)(value | (1 << bitIndex));
		}

		/// <summary>
		/// Sets a bit to 1.
		/// </summary>
		/// <param name="value">
		/// Input's value.
		/// </param>
		/// <param name="bitIndex">
		/// The bit index.
		/// </param>
		/// <returns>
		/// The new result with the bit set.
		/// </returns>
		public static uint SetBit(uint value, int bitIndex)
        {
            if (bitIndex > 31)
                throw new ArgumentException("The bit index cannot exceed UInt32 max index");
            // At index 31 the int shift is negative. The uint cast keeps the low 32 bits, so bit
            // 31 is set correctly.
            return (uint)(value | (1 << bitIndex));
        }

		/// <summary>
		/// Clears a bit to 0.
		/// </summary>
		/// <param name="value">
		/// Input's value.
		/// </param>
		/// <param name="bitIndex">
		/// The bit index.
		/// </param>
		/// <returns>
		/// The new result with the bit cleared.
		/// </returns>
		public static byte ClearBit(byte value, int bitIndex)
        {
            if (bitIndex > 7)
                throw new ArgumentException("The bit index cannot exceed byte max index");
            // ClearBit(0xFF, 3) gives 0xF7.
            return (byte)(value & ~(1 << bitIndex));
        }

		/// <summary>
		/// Clears a bit to 0.
		/// </summary>
		/// <param name="value">
		/// Input's value.
		/// </param>
		/// <param name="bitIndex">
		/// The bit index.
		/// </param>
		/// <returns>
		/// The new result with the bit cleared.
		/// </returns>
		public static ushort ClearBit(ushort value, int bitIndex)
        {
            if (bitIndex > 15)
                throw new ArgumentException("The bit index cannot exceed UInt16 max index");
            return (ushort)(value & ~(1 << bitIndex));
        }

		/// <summary>
		/// Clears a bit to 0.
		/// </summary>
		/// <param name="value">
		/// Input's value.
		/// </param>
		/// <param name="bitIndex">
		/// The bit index.
		/// </param>
		/// <returns>
		/// The new result with the bit cleared.
		/// </returns>
		public static uint ClearBit(uint value, int bitIndex)
        {
            if (bitIndex > 31)
                throw new ArgumentException("The bit index cannot exceed UInt32 max index");
            // The inverted int mask is sign-extended in the wider operation; the cast keeps only
            // the low 32 bits.
            return (uint)(value & ~(1 << bitIndex));
        }

		/// <summary>
		/// Gets the bit.
		/// </summary>
		/// <returns>
		/// The the bit.
		/// </returns>
		/// <param name='value'>
		/// Input value.
		/// </param>
		/// <param name='bitIndex'>
		/// Bit index.
		/// </param>
		public static bool GetBit(byte value, byte bitIndex)
        {
            if (bitIndex > 7)
                throw new ArgumentException("The bit index cannot exceed byte max index");
            return (value & (1 << bitIndex)) != 0;
        }

		/// <summary>
		/// Gets the bit.
		/// </summary>
		/// <returns>
		/// The the bit.
		/// </returns>
		/// <param name='value'>
		/// Input value.
		/// </param>
		/// <param name='bitIndex'>
		/// Bit index.
		/// </param>
		public static bool GetBit(ushort value, byte bitIndex)
        {
            if (bitIndex > 15)
                throw new ArgumentException("The bit index cannot exceed UInt16 max index");
            return (value & (1 << bitIndex)) != 0;
        }

		/// <summary>
		/// Gets the bit.
		/// </summary>
		/// <returns>
		/// The the bit.
		/// </returns>
		/// <param name='value'>
		/// Input value.
		/// </param>
		/// <param name='bitIndex'>
		/// Bit index.
		/// </param>
		public static bool GetBit(uint value, byte bitIndex)
        {
            if (bitIndex > 31)
                throw new ArgumentException("The bit index cannot exceed UInt32 max index");
            return (value & (1 << bitIndex)) != 0;
        }

        /// <summary>
        /// bitMask is the unshifted field mask. These uint overloads do not mask valueToSet, so it
        /// must fit in bitMask. Input 0xFF, value 2, mask 0x3, shift 4 gives 0xEF.
        /// </summary>
        public static uint ModifyValueWithBitMask(uint inputValue, int valueToSet, int bitMask, int bitShift)
        {
            return (uint)((inputValue & ~(bitMask << bitShift)) | ((valueToSet) << bitShift));            
        }

        public static uint ModifyValueWithBitMask(uint inputValue, int valueToSet, uint bitMask, int bitShift)
        {
            return (uint)((inputValue & ~(bitMask << bitShift)) | ((valueToSet) << bitShift));
        }

        public static int ModifyValueWithBitMask(int inputValue, int valueToSet, int bitMask, int bitShift)
        {
            // Precedence gives (input & ~(mask << shift)) | ((value & mask) << shift), and here
            // the value is masked.
            return inputValue & ~(bitMask << bitShift) | (valueToSet & bitMask) << bitShift;
        }

        public static string ByteArrayToHexString(byte[] bytes)
        {
            char[] c = new char[bytes.Length * 2];
            int b;
            for (int i = 0; i < bytes.Length; i++)
            {
                b = bytes[i] >> 4;
                // For a nibble below 10, (b - 10) >> 31 is -1, which adds -7: 55 + b - 7 = '0' +
                // b. Otherwise 55 + b = 'A' + b - 10. 0xAF gives "AF"; an empty array gives "".
                c[i * 2] = (char)(55 + b + (((b - 10) >> 31) & -7));
                b = bytes[i] & 0xF;
                c[i * 2 + 1] = (char)(55 + b + (((b - 10) >> 31) & -7));
            }
            return new string(c);
        }
    }
}
