/*
 * Collects the measured values of one sampler iteration and wraps each sampled element in an
 * ObjectDictionaryEntryMeasuredValue as it is added.
 */
using System.Collections.ObjectModel;
using lanbenia.pnds.service.tree.interfaces;

namespace lanbenia.pnds.service.tree
{
    public class ObservableSampledValuesCollection : ObservableCollection<IObjectDictionaryEntryMeasuredValue>, IObservableSampledValuesCollection
    {
        public ObservableSampledValuesCollection(ulong samplerIteration)
        {
            SamplerIteration = samplerIteration;
        }

        public ulong SamplerIteration { get; }

        /// <summary>
        /// Callers pass the raw sampled element, but the collection stores a new wrapper built from
        /// it, so the stored item is not the object that was passed.
        /// </summary>
        public new void Add(ISampledObjectDictionaryElement sampledValue)
        {
            base.Add(new ObjectDictionaryEntryMeasuredValue(sampledValue));
        }
    }
}
