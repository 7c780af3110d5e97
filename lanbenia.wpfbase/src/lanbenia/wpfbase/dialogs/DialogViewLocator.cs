using System;
using System.Linq;
using System.Windows;
using lanbenia.wpfbase.controls;
using lanbenia.wpfbase.ioc;
using Microsoft.Extensions.DependencyInjection;

namespace lanbenia.wpfbase.dialogs
{
    /// <summary>
    /// Finds the window for a view model by name: for XViewModel the window class XWindow, XDialog,
    /// X or XView. Without one, the view XView (or, without that, the view model itself through
    /// its data template) is hosted in a <see cref="DialogWindow"/>. Each call creates a new window.
    /// </summary>
    internal static class DialogViewLocator
    {
        public static Window CreateWindow(object viewModel)
        {
            Type viewModelType = viewModel.GetType();
            string stem = viewModelType.Name.EndsWith("ViewModel", StringComparison.Ordinal)
                ? viewModelType.Name[..^"ViewModel".Length]
                : viewModelType.Name;

            Window window;
            Type windowType = FindType(typeof(Window), stem + "Window", stem + "Dialog", stem, stem + "View");
            if (windowType != null)
            {
                window = (Window)Create(windowType);
            }
            else
            {
                Type viewType = FindType(typeof(FrameworkElement), stem + "View");
                window = new DialogWindow
                {
                    Content = viewType != null ? Create(viewType) : viewModel,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
            }
            window.DataContext = viewModel;
            return window;
        }

        private static Type FindType(Type baseType, params string[] names)
        {
            Type[] types = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => !assembly.IsDynamic)
                .SelectMany(assembly =>
                {
                    try { return assembly.GetExportedTypes(); }
                    catch (Exception) { return Type.EmptyTypes; }
                })
                .Where(type => !type.IsAbstract && baseType.IsAssignableFrom(type))
                .ToArray();
            return names.Select(name => types.FirstOrDefault(type => type.Name == name)).FirstOrDefault(type => type != null);
        }

        private static object Create(Type type)
        {
            IServiceProvider serviceProvider = IocHandler.Instance.ServiceProvider;
            return serviceProvider != null ? ActivatorUtilities.CreateInstance(serviceProvider, type) : Activator.CreateInstance(type);
        }
    }
}
