using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using Nlc;
using System.Collections.Generic;

namespace lanbenia.pnds.service.tree
{
    /// <summary>
    /// List for a set of <see cref="ObjectDictionaryEntryMeasuredValue"/> instances.
    /// </summary>
    public class SampledObjectDictionaryElementsList : ISampledObjectDictionaryElementsList
    {
        /// <summary>
        /// This is the list. It can contain maximum as much entries as data channels are defined in the project.
        /// </summary>
        private readonly List<SampledObjectDictionaryElement> _list;

        /// <summary>
        /// Property <see cref="ISampledObjectDictionaryElementsList.SamplerIteration"/>.
        /// </summary>
        public ulong SamplerIteration { get; }

        /// <summary>
        /// Number of entries.
        /// </summary>
        public int Count => _list.Count;

        /// <summary>
        /// <see cref="IReadOnlyList{T}"/> access to entries.
        /// </summary>
        /// <param name="index">Index for referenced entry.</param>
        /// <returns>The <see cref="ISampledObjectDictionaryElement"/> referenced by 'index'.</returns>
        public ISampledObjectDictionaryElement this[int index] => _list[index];

        /// <summary>
        /// ctor for an <see cref="SampledObjectDictionaryElementsList"/> instance.
        /// </summary>
        /// <param name="samplerIteration">Iteration of the sampling of these values.</param>
        public SampledObjectDictionaryElementsList(ulong samplerIteration)
        {
            // The iteration is fixed at construction and shared by every element created later.
            SamplerIteration = samplerIteration;
            _list = new List<SampledObjectDictionaryElement>();
        }

        /// <summary>
        /// Each element receives the list's iteration number, so all values added here belong to
        /// one sampling pass. Channels are not checked for duplicates.
        /// </summary>
        public void CreateElement(OscilloscopeChannelDataEntry oscilloscopeChannel, SampledValue sampledValue)
        {
            SampledObjectDictionaryElement element = new SampledObjectDictionaryElement(oscilloscopeChannel, SamplerIteration, sampledValue);
            _list.Add(element);
        }
    }
}
