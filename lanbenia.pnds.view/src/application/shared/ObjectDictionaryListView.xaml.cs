using System;
using System.Windows;

using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.application.shared
{
  /// <summary>Interaction logic for ObjectDictionaryListView.xaml</summary>
  public partial class ObjectDictionaryListView : InjectedUserControl
  {
    #region Constructors

    public ObjectDictionaryListView()
    {
      InitializeComponent();
    }
    #endregion

    #region RoutedEvent
    /// <summary>
    /// MouseDoubleClick event from sub-component <see cref="DataGridTreeControl"/> has to be propagated.
    /// Just raise an own event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    public void TreeItemMouseDoubleClick(object sender, EventArgs args)
    {
      // The original sender and args are dropped; the new event bubbles up from this control with
      // it as the source.
      RaiseEvent(new RoutedEventArgs(ItemDoubleClickedEvent));
    }

    /// <summary>
    /// Event definition and its add/remove handlers
    /// </summary>
    public static readonly RoutedEvent ItemDoubleClickedEvent =
      EventManager.RegisterRoutedEvent("ItemDoubleClicked", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventArgs>), typeof(ObjectDictionaryListView));
    /// <summary>
    /// This wrapper stores handlers on the routed event, so parents can also attach them through
    /// the bubbling route.
    /// </summary>
    public event RoutedEventHandler ItemDoubleClicked
    {
      add => AddHandler(ItemDoubleClickedEvent, value);
      remove => RemoveHandler(ItemDoubleClickedEvent, value);
    }
    #endregion
  }
}
