using System.Windows;
using System.Windows.Input;
using lanbenia.pnds.service.od;
using lanbenia.pnds.viewmodel.modules.objectdictionary;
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

    /// <summary>
    /// The tree's selection is the view model's selection, which the wizards ask for.
    /// </summary>
    private void OdTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        if (DataContext is ObjectDictionaryTreeViewModel viewModel)
        {
            viewModel.SelectedItems.Clear();
            if (e.NewValue is OdItem item)
            {
                viewModel.SelectedItems.Add(item);
            }
        }
    }

    private void OdTree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (e.OriginalSource is FrameworkElement { DataContext: OdElement })
        {
            ObjectDictionaryTreeViewModel.ItemDoubleClickedCommand.Execute(null);
        }
    }
}
