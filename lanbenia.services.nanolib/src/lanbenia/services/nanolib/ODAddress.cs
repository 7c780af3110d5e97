/*
 * Represents an address as a 16-bit Index and an 8-bit SubIndex. It can be parsed from hex text,
 * formatted back to text through a resource format string, and converted to an Nlc OdIndex.
 * Ordering, equality and hashing all use Index first and then SubIndex, so these three agree with
 * each other.
 */
using System;
using Nlc;
using lanbenia.services.nanolib.Properties;
using System.Xml.Serialization;

namespace lanbenia.services.nanolib
{
    [Serializable]
    public class ODAddress : IComparable, IEquatable<ODAddress>
    {
        /// <summary>
        /// Parses a string containing a hex number into an ODAddress object
        /// </summary>
        /// <param name="address">The string to parse</param>
        public static ODAddress FromString(string address)
        {
            // The prefix comes from resources and is removed only when a part starts with it.
            string hexPrefix = Resources.ODAddress_FromString__0x;
            var ret = new ODAddress();
            try
            {
                // Accepts "index" or "index:subindex". A second colon makes three parts, and that
                // input is rejected.
                string[] hexParts = address.Split(':');
                int partCount = hexParts.Length;
                if (partCount < 1 || partCount > 2) throw new ArgumentException();

                string hexPart = hexParts[0].Trim();
                if (hexPart.StartsWith(hexPrefix)) hexPart = hexPart.Substring(hexPrefix.Length);
                // For example, "1A00:01" gives Index 0x1A00 and SubIndex 1. Input that is not hex,
                // is empty, or is above FFFF throws here, and the catch below turns it into the
                // resource message.
                ret.Index = Convert.ToUInt16(hexPart, 16);

                if (partCount == 2)
                {
                    hexPart = hexParts[1].Trim();
                    if (hexPart.StartsWith(hexPrefix)) hexPart = hexPart.Substring(hexPrefix.Length);
                    // A trailing colon with nothing after it, as in "1A00:", leaves SubIndex at 0.
                    if (!string.IsNullOrEmpty(hexPart)) ret.SubIndex = Convert.ToByte(hexPart, 16);
                }
            }
            catch
            {
                throw new ArgumentException(Resources.ODAddress_FromString_Invalid_OD_address_);
            }
            return ret;
        }

        public ODAddress()
        {
            Index = 0;
            SubIndex = 0;
        }
        public ODAddress(ushort index, byte subIndex = 0)
        {
            Index = index;
            SubIndex = subIndex;
        }

        [XmlElement]
        public ushort Index { get; set; }

        [XmlElement]
        public byte SubIndex { get; set; }

        /// <summary>
        /// True only for 0:0. That is also the value the parameterless constructor produces.
        /// </summary>
        [XmlIgnore]
        public bool Empty => Index == 0 && SubIndex == 0;

        public OdIndex AsIndex()
        {
            return new OdIndex(Index, SubIndex);
        }

        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (this == obj) return 0;
            if (obj is ODAddress other)
            {
                // Both differences fit in an int, so they cannot overflow. For example, 1000:05
                // compared with 1000:02 returns 3.
                var compare = Index - other.Index;
                if (compare == 0) compare = SubIndex - other.SubIndex;
                return compare;
            }

            // Any object that is not an ODAddress throws, rather than being ordered.
            throw new ArgumentException();
        }

        public bool Equals(ODAddress other)
        {
            if (other == null) return false;
            // Reference check skips field comparison for the same instance. GetHashCode is
            // overridden to match.
            if (this != other)
            {
                if (Index != other.Index) return false;
                if (SubIndex != other.SubIndex) return false;
            }
            return true;
        }

        public override bool Equals(object obj) => Equals(obj as ODAddress);

        /// <summary>
        /// Index fills bits 8 to 23 and SubIndex fills the low byte, so distinct addresses never
        /// collide. For example, 1A00:01 gives 0x1A0001.
        /// </summary>
        public override int GetHashCode() => (Index << 8) | SubIndex;

        public override string ToString() => string.Format(Resources.ODAddress_ToString__0_X4___1_X2_, Index, SubIndex);
    }
}
