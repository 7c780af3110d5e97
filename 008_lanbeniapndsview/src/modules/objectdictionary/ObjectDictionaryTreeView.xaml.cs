using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.modules.objectdictionary;

/// <summary>
/// The object dictionary tree: the device's objects by group, filtered by text.
/// </summary>
public partial class ObjectDictionaryTreeView : InjectedUserControl
{
    public ObjectDictionaryTreeView()
    {
        InitializeComponent();
    }
}
