/*
 * Derives a view model type name from the view's class name and looks it up among the exported
 * types of every loaded non-dynamic assembly. It then asks the service provider for that type, and
 * the view's DataContext is set only when an instance comes back.
 */
using System;
using System.Linq;
using System.Windows;

namespace lanbenia.wpfbase.ioc
{
    /// <summary>
    /// Gives a view without a DataContext its view model from the service provider: for the view X,
    /// XView, XWindow or UserControlX the view model XViewModel, where one is registered.
    /// </summary>
    internal static class ViewModelInjection
    {
        public static void Inject(FrameworkElement view)
        {
            IServiceProvider serviceProvider = IocHandler.Instance.ServiceProvider;
            // A DataContext that is already set, whether by a dialog service or inherited from a
            // parent, is kept; without a provider nothing can be resolved.
            if (view.DataContext != null || serviceProvider == null)
            {
                return;
            }

            string stem = view.GetType().Name;
            // The length check keeps a class named exactly UserControl from becoming empty;
            // UserControlOrders becomes Orders.
            if (stem.StartsWith("UserControl", StringComparison.Ordinal) && stem.Length > "UserControl".Length)
            {
                stem = stem["UserControl".Length..];
            }
            // Only the first matching suffix is removed: OrdersView becomes Orders, and
            // OrdersWindowView becomes OrdersWindow.
            foreach (string suffix in new[] { "View", "Window" })
            {
                if (stem.EndsWith(suffix, StringComparison.Ordinal) && stem.Length > suffix.Length)
                {
                    stem = stem[..^suffix.Length];
                    break;
                }
            }

            string viewModelName = stem + "ViewModel";
            Type viewModelType = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => !assembly.IsDynamic)
                .SelectMany(assembly =>
                {
                    // Assemblies whose types cannot be listed are skipped instead of failing the
                    // lookup.
                    try { return assembly.GetExportedTypes(); }
                    catch (Exception) { return Type.EmptyTypes; }
                })
                .FirstOrDefault(type => type.Name == viewModelName);
            // GetService gives null for an unregistered type, which leaves the DataContext unset.
            object viewModel = viewModelType != null ? serviceProvider.GetService(viewModelType) : null;
            if (viewModel != null)
            {
                view.DataContext = viewModel;
            }
        }
    }
}
