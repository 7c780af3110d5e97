using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Windows;
using lanbenia.pnds.core;
using lanbenia.techbase.translation;
using lanbenia.wpfbase.ioc;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace lanbenia.pnds
{
    /// <summary>
    /// The start: configures logging, builds the services every part resolves through
    /// <see cref="IocHandler"/>, and shows the main window.
    /// </summary>
    public partial class App : Application
    {
        public static string LogFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "lanbenia", "pnds", "logs");

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.File(Path.Combine(LogFolder, "pnds-.log"), rollingInterval: RollingInterval.Day, retainedFileCountLimit: 10)
                .CreateLogger();
            Log.Information("Starting");
            DispatcherUnhandledException += (_, args) => Log.Error(args.Exception, "Unhandled exception");

            // Texts looked up by key (column names, button texts) come from the service's and the
            // view model's resources.
            TranslationSource.Instance = new TranslationSource(new List<ResourceManager>
            {
                lanbenia.pnds.service.Properties.Resources.ResourceManager,
                lanbenia.pnds.viewmodel.Properties.Resources.ResourceManager,
            });

            // A project file given as the first argument is opened at once, without the start-up
            // assistant.
            AppConfig.StartupConfig = new StartupConfig { StartupProject = e.Args.Length > 0 ? e.Args[0] : string.Empty };

            // The view lookups (IocHandler.LoadView, the dialog services) search the loaded
            // assemblies, and MainViewModel opens the start-up assistant before the main window
            // loads any view: the views' assembly is loaded first.
            _ = typeof(lanbenia.pnds.view.modules.properties.PropertiesView).Assembly;

            ServiceCollection services = new ServiceCollection();
            services.AddPnds();
            services.AddSingleton<MainWindow>();
            IocHandler.Instance.ServiceProvider = services.BuildServiceProvider();

            // The errors area listens for ErrorMessage from the start, before its tab first shows.
            IocHandler.Instance.ServiceProvider.GetRequiredService<lanbenia.pnds.viewmodel.application.shared.ConflictsViewModel>();

            // The window's visibility follows MainViewModel.IsVisible: hidden while the start-up
            // assistant, which MainViewModel opens, stands alone; shown once a project is loaded.
            MainWindow = IocHandler.Instance.ServiceProvider.GetRequiredService<MainWindow>();
            if (MainWindow.Visibility == Visibility.Visible)
                MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Log.Information("Exiting");
            (IocHandler.Instance.ServiceProvider as IDisposable)?.Dispose();
            Log.CloseAndFlush();
            base.OnExit(e);
        }
    }
}
