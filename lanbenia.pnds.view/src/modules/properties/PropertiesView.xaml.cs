/*
 * Code-behind for the properties view. It attaches a BubbleScrollEvent to the main scroll viewer
 * while the NanoJ variables panel is hidden and detaches it while that panel is visible. It passes
 * committed grid cell edits to the parameter view model, and moves focus back to the property grid
 * when Enter is pressed in a text box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using lanbenia.wpfbase.behaviours;
using lanbenia.pnds.viewmodel.modules.properites;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.modules.properties
{
    public partial class PropertiesView : InjectedUserControl
    {
        /// <summary>
        /// The same instance is attached in the constructor and then detached or attached again by
        /// the visibility handler.
        /// </summary>
        private readonly BubbleScrollEvent propertiesScrollEvent = new BubbleScrollEvent();

        public PropertiesView()
        {
            InitializeComponent();

            propertiesScrollEvent.Attach(this.mainScrollViewer);
        }

        private void NanoJVariablesStackPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any new value other than true, including a non-bool value, attaches the event to the
            // main scroll viewer again.
            if (e.NewValue is bool isVisible && isVisible)
            {
                propertiesScrollEvent.Detach();
            }
            else
            {
                propertiesScrollEvent.Attach(this.mainScrollViewer);
            }
        }

        /// <summary>
        /// The edited pair goes to the shown item's OnCurrentCellChanged once the edit has reached
        /// it, which is after this event.
        /// </summary>
        private void dGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Cancelled edits are ignored. The edit is also dropped unless the data context is a
            // PropertiesViewModel with a non-null ParameterViewModel.
            if (e.EditAction == DataGridEditAction.Commit && DataContext is PropertiesViewModel { ParameterViewModel: { } parameter })
            {
                // The row item is captured now, because the deferred call runs after this handler
                // has returned.
                object pair = e.Row.Item;
                Dispatcher.BeginInvoke(() => parameter.OnCurrentCellChanged(pair));
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key is Key.Enter or Key.Return)
            {
                this.propertyDataGrid.Focus();
            }
        }
    }
}
