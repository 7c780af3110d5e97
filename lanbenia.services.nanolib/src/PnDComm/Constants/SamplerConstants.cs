/*
 * Buffer sizes for sampler channel data.
 */
namespace PnDComm.Constants
{
    public static class SamplerConstants
    {
        public static readonly uint SingleChannelDataBufferSize = 254;
        public static readonly uint TotalNumberOfChannelDataBuffers = Nlc.SamplerConfiguration.MAX_TRACKED_ADDRESSES;
        /// <summary>
        /// Static initializers run in text order, so this line must stay below the two values it
        /// multiplies.
        /// </summary>
        public static readonly uint TotalChannelsDataBuffersSize = SingleChannelDataBufferSize * TotalNumberOfChannelDataBuffers;
    }
}
