using System.Collections.Specialized;
using System.ComponentModel;

namespace lanbenia.pnds.service.tree.interfaces
{
    /// <summary>
    /// The samples of the sampler run in progress; it reports each sample added.
    /// </summary>
    public interface IObservableSampledValuesCollection : ISampledValuesCollection, INotifyCollectionChanged, INotifyPropertyChanged
    {
    }
}
