using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using Nlc;
using ObjectEntryDataType = lanbenia.pnds.model.enums.ObjectEntryDataType;

namespace lanbenia.pnds.service.tree
{
    /// <summary>
    /// One sampled scope value of a channel, tagged with its sampler iteration. The value is
    /// widened to 64 bit when the instance is built.
    /// </summary>
    public class SampledObjectDictionaryElement : ObjectDictionaryEntryMeasuredValue, ISampledObjectDictionaryElement
    {
        /// <summary>
        /// Constructor for an <see cref="SampledObjectDictionaryElement"/> instance.
        /// </summary>
        /// <param name="oscilloscopeChannel">Channel this value belongs to.</param>
        /// <param name="samplerIteration">Iteration of the sampling of this value.</param>
        /// <param name="sampledValue">Sampled value.</param>
        public SampledObjectDictionaryElement(OscilloscopeChannelDataEntry oscilloscopeChannel, ulong samplerIteration, SampledValue sampledValue) :
            base(sampledValue.collectTimeMsec, ExpandToLong(sampledValue.value, oscilloscopeChannel.ValueType))
        {
            OscilloscopeChannel = oscilloscopeChannel;
            SamplerIteration = samplerIteration;
        }

        /// <summary>
        /// Bearbeiteter Wert: bei negativen werten auf 64bit erweitern. Die Nanolib liefert bei negativen Vorzeichen nur 32Bit Integer zurück.
        /// 32bit:8b
        /// 32bit:16b
        /// 64bit:32b
        /// </summary>
        /// <param name="value">Sampled raw value.</param>
        /// <param name="dataType">Data type of the channel.</param>
        /// <returns>Sign-extended value.</returns>
        private static long ExpandToLong(long value, ObjectEntryDataType dataType)
        {
            // Zero means no widening, and the value is returned unchanged.
            ulong addOn = 0;
            switch (dataType)
            {
                case ObjectEntryDataType.I8:
                    // Only values above the type's positive maximum and within its unsigned range
                    // get high bits set. For I8, raw 128..255 are widened, while 127 and 256
                    // stay as they are.
                    if (value <= byte.MaxValue && (value > (byte.MaxValue >> 1)))
                    {
                        addOn = 18446744073709551360;
                    }
                    break;
                case ObjectEntryDataType.I16:
                    // The same rule applies to I16, covering raw 32768..65535.
                    if (value <= ushort.MaxValue && (value > (ushort.MaxValue >> 1)))
                    {
                        addOn = 18446744073709486080;
                    }
                    break;
                case ObjectEntryDataType.I32:
                    // I32 covers raw 2147483648..4294967295. Values that are already
                    // negative fail the lower bound and stay unchanged.
                    if (value <= uint.MaxValue && (value > (uint.MaxValue >> 1)))
                    {
                        addOn = 18446744069414584320;
                    }
                    break;
                // Any other type, the unsigned ones included, passes through unchanged.
                default:
                    break;
            }
            if (addOn != 0)
            {
                value |= (long)addOn;
            }
            return value;
        }

        /// <summary>
        /// Reference to this element's <see cref="OscilloscopeChannelDataEntry"/>.
        /// </summary>
        public OscilloscopeChannelDataEntry OscilloscopeChannel { get; }

        /// <summary>
        /// Property <see cref="ISampledObjectDictionaryElement.SamplerIteration"/>.
        /// Contains the iteration of the Sampler related to this value.
        /// </summary>
        public ulong SamplerIteration { get; }
    }
}
