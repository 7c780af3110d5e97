/*
 * Fills a dependency-injection service collection for the whole program: AddPnds adds the services
 * first and then the view models, and each method returns the same collection so calls can be
 * chained. Most entries are singletons, so one provider hands out one shared instance of each;
 * transient entries give a new instance on every resolve. Factory registrations run only when
 * their type is first resolved, not when they are added. The factories build a NanoJ builder from
 * a configured folder and give each cloud client its own HTTP client with its own timeout and
 * response size limit. Two concrete services are registered under their interfaces by forwarding,
 * so both names reach one instance.
 */
using lanbenia.pnds.core;
using lanbenia.pnds.service.about;
using lanbenia.pnds.service.autosetup;
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.comm.pdo;
using lanbenia.pnds.service.device.errors;
using lanbenia.pnds.service.notification;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.od.units;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.project.dhcp;
using lanbenia.pnds.service.settings;
using lanbenia.pnds.service.translate;
using lanbenia.pnds.service.tuning;
using lanbenia.pnds.service.epim;
using lanbenia.pnds.service.files;
using lanbenia.pnds.service.usermanagement;
using lanbenia.services.nanoj;
using lanbenia.wpfbase.dialogs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;

namespace lanbenia.pnds
{
    /// <summary>
    /// Every service and view model that the parts resolve through the IocHandler. Each part adds
    /// its own registrations here as it comes into the build.
    /// </summary>
    public static class ServiceRegistration
    {
        /// <summary>
        /// Both halves write into the one collection passed in, so a caller that needs only the
        /// services, such as a test, can call AddPndsServices alone and build a provider from that.
        /// </summary>
        public static IServiceCollection AddPnds(this IServiceCollection services)
        {
            services.AddPndsServices();
            // The view models are added second; they are resolved later from the built provider,
            // so their constructors can take any service added above whatever the order of
            // registration.
            return services.AddPndsViewModels();
        }

        /// <summary>
        /// The services of the parts: these load no WPF type, so a test composes them as the
        /// program does.
        /// </summary>
        public static IServiceCollection AddPndsServices(this IServiceCollection services)
        {
            // The dialog services are singletons, so every view model that takes one shares the
            // same instance for the life of the provider.
            services.AddSingleton<IDialogMessage, DialogMessageService>();
            services.AddSingleton<IDialogService, DialogService>();
            services.AddSingleton<IModelessDialogService, ModelessDialogService>();
            services.AddSingleton<IFileDialogService, FileDialogService>();
            // The lambda runs on the first resolve of NanoJBuilder, not here, so
            // AppConfig.Paths.NanoJRootFolderPath is read at that moment; the builder it
            // initializes is then kept and shared by every later consumer.
            services.AddSingleton(_ =>
            {
                var builder = new NanoJBuilder();
                builder.Initialize(AppConfig.Paths.NanoJRootFolderPath);
                return builder;
            });
            // Service 010, section A: communication, object dictionary, operations, project services
            services.AddSingleton<SettingsService>();
            services.AddSingleton<INanolibTranslationService, NanolibTranslationService>();
            services.AddSingleton<IUserLevelService, UserLevelService>();
            services.AddSingleton<NotificationService>();
            services.AddSingleton<DeviceErrorsService>();
            services.AddSingleton<ITraceLogService, TraceLogService>();
            services.AddSingleton<IDhcpServerService, DhcpServerService>();
            services.AddSingleton<IAutosetupTimingLogger, AutosetupTimingLogger>();
            services.AddSingleton<IApplicationInformationService, ApplicationInformationService>();
            services.AddSingleton<IMonitoringService, MonitoringService>();
            services.AddSingleton<ICommService, CommService>();
            services.AddSingleton<IPersistenceService, JsonFilePersistenceService>();
            services.AddSingleton<IObjectDictionaryService, ObjectDictionaryService>();
            services.AddSingleton<IProjectService, ProjectService>();
            services.AddSingleton<IOscilloscopeService, OscilloscopeService>();
            services.AddSingleton<IPdoMappingService, PdoMappingService>();
            services.AddSingleton<IPnDService, PnDService>();
            services.AddSingleton<IOdMonitorService, OdMonitorService>();
            services.AddSingleton<ISafeValuesService, SafeValuesService>();
            services.AddSingleton<IClipboardService, ClipboardService>();
            services.AddSingleton<IDocumentViewerService, DocumentViewerService>();
            services.AddSingleton<IUnitService, UnitService>();
            services.AddSingleton<IOdCommandExecutor, OdCommandExecutor>();
            services.AddSingleton<IScriptExecution, ScriptExecution>();
            services.AddSingleton<ITuningService, TuningService>();

            // Service 010, section B: the project tree
            services.AddSingleton<lanbenia.pnds.service.ui.UIControlService>();
            services.AddSingleton<lanbenia.pnds.service.tree.shared.IUCPropertiesTypeService, lanbenia.pnds.service.tree.shared.UCPropertiesTypeService>();

            // Service section C: files, templates, cloud, help, NanoJ
            services.AddLogging(logging => logging.AddSerilog());
            string dataStoreAddress = CloudApiConstants.DataStoreUrl + "/";
            // The logger is resolved when the factory runs, by which time the AddLogging call
            // above has registered ILogger of T with Serilog as its provider.
            services.AddSingleton<ISystemTemplatesCloudService>(sp => new SystemTemplatesCloudClient(
                sp.GetRequiredService<ILogger<SystemTemplatesCloudClient>>(),
                CloudApiConstants.CreateHttpClient(dataStoreAddress, SystemTemplatesCloudClient.RequestTimeout, SystemTemplatesCloudClient.MaxResponseBytes)));
            services.AddSingleton<IEpimAssetService>(sp => new EpimAssetServiceClient(
                sp.GetRequiredService<ILogger<EpimAssetServiceClient>>(),
                CloudApiConstants.CreateHttpClient(dataStoreAddress, EpimAssetServiceClient.RequestTimeout, EpimAssetServiceClient.MaxResponseBytes)));
            // The data store service reuses the asset client's timeout and response size limit but
            // gets a separate HTTP client instance from its own CreateHttpClient call.
            services.AddSingleton<IDataStoreService>(_ => new DataStoreService(
                CloudApiConstants.CreateHttpClient(dataStoreAddress, EpimAssetServiceClient.RequestTimeout, EpimAssetServiceClient.MaxResponseBytes)));
            services.AddSingleton<EpimDeviceQueryService>();
            // This client waits up to 100 seconds per request and takes the template client's
            // response size limit.
            services.AddSingleton<ICloudAssetService>(_ => new CloudAssetService(
                CloudApiConstants.CreateHttpClient(dataStoreAddress, TimeSpan.FromSeconds(100), SystemTemplatesCloudClient.MaxResponseBytes)));
            services.AddSingleton<SystemTemplatesService>();
            services.AddSingleton<SystemTemplateOverrideService>();
            // The concrete type is registered first so the interface line below can forward to it.
            services.AddSingleton<RecentProjectsManagementService>();
            // Resolving the interface returns the same instance as resolving the concrete type;
            // mapping the interface straight to the class would make the container build a second,
            // separate singleton.
            services.AddSingleton<IRecentProjectsManagementService>(sp => sp.GetRequiredService<RecentProjectsManagementService>());
            services.AddSingleton<lanbenia.pnds.service.modules.nanoj.SystemService>();
            services.AddSingleton<TemplateManagementService>();
            services.AddSingleton<lanbenia.pnds.service.help.IHelpService, lanbenia.pnds.service.help.HelpServiceAdvanced>();
            // Transient: each resolve builds a new parser, and a singleton that takes one in its
            // constructor keeps the one it got for as long as it lives.
            services.AddTransient<lanbenia.pnds.service.help.IHelpBitParser, lanbenia.pnds.service.help.HelpBitParser>();
            services.AddSingleton<lanbenia.pnds.service.modules.nanoj.INanoJPrototypeService, lanbenia.pnds.service.modules.nanoj.NanoJPrototypeService>();
            services.AddSingleton<lanbenia.pnds.service.modules.nanoj.NanoJDeviceCommandsService>();
            // Same forwarding as for the recent projects service: the interface and the class name
            // one shared instance.
            services.AddSingleton<lanbenia.pnds.service.modules.nanoj.INanoJDeviceCommandsService>(sp => sp.GetRequiredService<lanbenia.pnds.service.modules.nanoj.NanoJDeviceCommandsService>());
            // The collection is returned so AddPnds and callers can chain further registrations.
            return services;
        }

        /// <summary>
        /// The view models, which the views show and the parts resolve through the IocHandler.
        /// </summary>
        public static IServiceCollection AddPndsViewModels(this IServiceCollection services)
        {
            // View model 009, section A: application, start-up and base classes
            services.AddTransient<lanbenia.pnds.viewmodel.application.shared.ParametersWizardViewModel>();
            // Singleton view models keep their state for the whole run; every view or view model
            // that takes one of these sees the same instance.
            services.AddSingleton<lanbenia.pnds.viewmodel.application.settings.SettingsViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.application.areas.notification.NotificationsListViewModel>();
            // MainWindow takes this instance for its recent projects menu and runs its open
            // command with the file of the clicked item.
            services.AddSingleton<lanbenia.pnds.viewmodel.files.project.RecentFilesViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.files.project.NewsViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.files.project.ReleaseInformationViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.application.startup.guided.SystemTemplateSelectionViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.application.startup.guided.AutoscanViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.application.startup.guided.DeviceSearchViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.application.startup.guided.MotorSelectionViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.application.startup.guided.GuidedStartupViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.files.project.CreateFromTemplateViewModel>();
            // Registered as a singleton, so the start-up assistant that MainViewModel opens is the
            // same instance any other consumer resolves.
            services.AddSingleton<lanbenia.pnds.viewmodel.application.startup.StartUpAssistantViewModel>();
            services.AddTransient<lanbenia.pnds.viewmodel.application.usermanagement.UserLevelConfigurationViewModel>();
            // MainWindow is itself a singleton taking this view model, so the window and every
            // other consumer share one main view model.
            services.AddSingleton<lanbenia.pnds.viewmodel.application.MainViewModel>();
            // The project tree in MainWindow binds to this one instance.
            services.AddSingleton<lanbenia.pnds.viewmodel.application.areas.navigation.ProjectsTreeViewModel>();
            // As a singleton, the instance App resolves right after building the provider, so that
            // it listens for error messages from the start, is the same one its tab later shows.
            services.AddSingleton<lanbenia.pnds.viewmodel.application.shared.ConflictsViewModel>();
            // View model 009, section B: modules (and the code editor view model BellaDex resolves)
            services.AddSingleton<BellaDex.ViewModel.CodeEditorViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.about.AboutViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.attributes.ProjectAttributesViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.attributes.SystemAttributesViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.attributes.ModuleGroupAttributesViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.attributes.ModuleAttributesViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.documentviewer.DocumentViewerViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.help.HelpViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.help.HelpViewerViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.odmonitor.OdMonitorViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.system.DeviceSystemInfoViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.system.ParameterValueTransferViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.tracelog.TraceLogViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.version.VersionViewModel>();
            // Transient: each resolve gives a new view model, so no selection or state carries
            // over from one resolve to the next.
            services.AddTransient<lanbenia.pnds.viewmodel.modules.nanoj.cloudexamples.NanoJCloudExamplesDialogViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.objectdictionary.ObjectDictionaryTreeViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.console.CanOpenConsoleViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.oscilloscope.OscilloscopeViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.nanoj.PrototypeNanoJEditorViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.nanoj.codeeditor.MonacoEditorViewModel>();
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.monitoring.ActualValuesViewModel>();
            // View model 009, section C: parameters (a visualization window and a definition editor
            // each time one is opened; the bus settings once for the main view model and once for
            // each system settings panel, which keeps its own)
            services.AddTransient<lanbenia.pnds.viewmodel.parameters.complex.scripting.ScriptExecutionVisualizationViewModel>();
            // Transient, like the visualization above it: each resolve starts a new definition
            // editor.
            services.AddTransient<lanbenia.pnds.viewmodel.parameters.complex.scripting.definition.ScriptDefinitionEditorViewModel>();
            // MainWindow sets this shared instance as the data context of its module controls
            // area.
            services.AddSingleton<lanbenia.pnds.viewmodel.parameters.PropertiesHolderViewModel>();
            // Singleton, so every consumer that takes it shares one NanoJ control view model.
            services.AddSingleton<lanbenia.pnds.viewmodel.parameters.complex.nanoj.UcNanoJViewModel>();
            // MainWindow holds the instance it got in its constructor and refreshes that one when
            // the bus settings tab shows; any other resolve gets a different instance that this
            // refresh does not reach.
            services.AddTransient<lanbenia.pnds.viewmodel.parameters.connection.ProjectBusSettingsViewModel>();
            // Transient, so each resolve builds a panel view model with its own bus settings
            // rather than sharing one.
            services.AddTransient<lanbenia.pnds.viewmodel.parameters.connection.SystemSettingsViewModel>();
            // View model 009, message joins: the properties area, which shows what a
            // ChangePropertiesMessage names
            services.AddSingleton<lanbenia.pnds.viewmodel.modules.properites.PropertiesViewModel>();
            // The same collection comes back, so AddPnds can return it directly.
            return services;
        }
    }
}
