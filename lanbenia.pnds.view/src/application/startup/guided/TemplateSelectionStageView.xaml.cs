/*
 * Code-behind for the template selection stage; it loads its XAML and passes each list selection
 * change to the view model's SelectedTemplateChangedCommand.
 */
using System.Windows;
using System.Windows.Controls;
using lanbenia.pnds.view.Properties;
using lanbenia.pnds.viewmodel.application.startup.guided;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.application.startup.guided
{
    public partial class TemplateSelectionStageView : InjectedUserControl
    {
        public TemplateSelectionStageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The chosen template is stored for the selected device.
        /// </summary>
        private void TemplateList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Does nothing unless the data context is a SystemTemplateSelectionViewModel and the
            // sender is a ListBox; a cleared selection passes null to the command.
            if (DataContext is SystemTemplateSelectionViewModel viewModel && sender is ListBox list)
            {
                viewModel.SelectedTemplateChangedCommand.Execute(list.SelectedItem);
            }
        }
    }
}
