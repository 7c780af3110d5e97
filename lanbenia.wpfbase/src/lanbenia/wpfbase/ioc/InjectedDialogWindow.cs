using System.Windows;
using lanbenia.wpfbase.controls;
using lanbenia.wpfbase.dialogs;

namespace lanbenia.wpfbase.ioc
{
    /// <summary>
    /// A dialog window that, once loaded without a DataContext, takes its view model from the
    /// service provider. The dialog services set the DataContext before showing it.
    /// </summary>
    public class InjectedDialogWindow : DialogWindow, IDialog
    {
        public InjectedDialogWindow()
        {
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModelInjection.Inject(this);
        }
    }
}
