/*
 * Indexed read-only list of sampled elements, tagged with one sampler iteration number.
 */
namespace lanbenia.pnds.service.tree.interfaces
{
    public interface ISampledObjectDictionaryElementsList
    {
        ulong SamplerIteration { get; }

        int Count { get; }

        ISampledObjectDictionaryElement this[int index] { get; }
    }
}
