/*
 * Read-only collection of measured samples, tagged with a sampler iteration number.
 */
using lanbenia.pnds.service.tree.dataentries;
using System.Collections.Generic;

namespace lanbenia.pnds.service.tree.interfaces
{
    public interface ISampledValuesCollection : IReadOnlyCollection<IObjectDictionaryEntryMeasuredValue>
    {
        ulong SamplerIteration { get; }
    }
}
