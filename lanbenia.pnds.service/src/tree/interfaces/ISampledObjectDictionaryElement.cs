/*
 * Sampled measurement with a ulong time and a long value, plus its oscilloscope channel and a
 * sampler iteration number.
 */
using lanbenia.pnds.service.tree.dataentries;

namespace lanbenia.pnds.service.tree.interfaces
{
    public interface ISampledObjectDictionaryElement : IObjectDictionaryEntryMeasuredValue, IMeasuredValue<ulong, long>
    {
        OscilloscopeChannelDataEntry OscilloscopeChannel { get; }
        ulong SamplerIteration { get; }
    }
}
