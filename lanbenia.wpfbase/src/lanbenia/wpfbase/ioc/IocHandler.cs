using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace lanbenia.wpfbase.ioc
{
    /// <summary>
    /// Holds the application's service provider, which the start builds and hands over, and
    /// finds the view that belongs to a view model.
    /// </summary>
    public sealed class IocHandler
    {
        public static IocHandler Instance { get; } = new IocHandler();

        private IocHandler()
        {
        }

        public IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Gives the view for a view model type: the type named like it with "ViewModel" replaced
        /// by "View", from any loaded assembly; the registered instance where there is one.
        /// </summary>
        public object LoadView(Type viewModelType)
        {
            string viewName = viewModelType.Name.EndsWith("ViewModel", StringComparison.Ordinal)
                ? viewModelType.Name[..^"Model".Length]
                : viewModelType.Name + "View";
            Type viewType = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => !assembly.IsDynamic)
                .SelectMany(assembly =>
                {
                    try { return assembly.GetExportedTypes(); }
                    catch (Exception) { return Type.EmptyTypes; }
                })
                .FirstOrDefault(type => type.Name == viewName && !type.IsAbstract);
            if (viewType == null || ServiceProvider == null)
            {
                return null;
            }
            return ServiceProvider.GetService(viewType) ?? ActivatorUtilities.CreateInstance(ServiceProvider, viewType);
        }
    }
}
