using System.Windows;
using System.Windows.Controls;

namespace lanbenia.wpfbase.ioc
{
    /// <summary>
    /// A user control that, once loaded without a DataContext of its own or from its parent, takes
    /// its view model from the service provider.
    /// </summary>
    public class InjectedUserControl : UserControl
    {
        public InjectedUserControl()
        {
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModelInjection.Inject(this);
        }
    }
}
