using lanbenia.pnds.core;
using lanbenia.pnds.service.settings;
using lanbenia.pnds.service.translate;
using lanbenia.services.nanoj;
using lanbenia.wpfbase.dialogs;
using Microsoft.Extensions.DependencyInjection;

namespace lanbenia.pnds
{
    /// <summary>
    /// Every service and view model that the parts resolve through the IocHandler. Each part adds
    /// its own registrations here as it comes into the build.
    /// </summary>
    public static class ServiceRegistration
    {
        public static IServiceCollection AddPnds(this IServiceCollection services)
        {
            services.AddSingleton<IDialogMessage, DialogMessageService>();
            services.AddSingleton<IDialogService, DialogService>();
            services.AddSingleton<IModelessDialogService, ModelessDialogService>();
            services.AddSingleton<IFileDialogService, FileDialogService>();
            services.AddSingleton(_ =>
            {
                var builder = new NanoJBuilder();
                builder.Initialize(AppConfig.Paths.NanoJRootFolderPath);
                return builder;
            });
            // Service 010, section A: communication, object dictionary, operations, project services
            services.AddSingleton<SettingsService>();
            services.AddSingleton<INanolibTranslationService, NanolibTranslationService>();
            return services;
        }
    }
}
