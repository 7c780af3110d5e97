/*
 * Exposes a replaceable observable collection of key-value properties and a handler for
 * current-cell changes.
 */
using lanbenia.pnds.service.tree.shared;
using System.Collections.ObjectModel;

namespace lanbenia.pnds.viewmodel.parameters.single
{
    public interface IPropertiesParameter
    {
        ObservableCollection<PnDKeyValuePair> Properties { get; set; }

        void OnCurrentCellChanged(object sender);
    }
}
