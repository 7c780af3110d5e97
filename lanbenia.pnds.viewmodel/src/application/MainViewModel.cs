using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Nlc;
using lanbenia.pnds.core;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.enums.notification;
using lanbenia.pnds.model.files;
using lanbenia.pnds.model.od;
using lanbenia.pnds.service.about;
using lanbenia.pnds.service.modules.nanoj;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.project.messages;
using lanbenia.pnds.service.settings;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.pnds.viewmodel.application.areas.notification;
using lanbenia.pnds.viewmodel.application.areas.settings;
using lanbenia.pnds.viewmodel.application.settings;
using lanbenia.pnds.viewmodel.application.startup;
using lanbenia.pnds.viewmodel.application.startup.guided;
using lanbenia.pnds.viewmodel.application.usermanagement;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.wpfbase.messages.responces;
using lanbenia.pnds.viewmodel.modules;
using lanbenia.pnds.viewmodel.modules.attributes;
using lanbenia.pnds.viewmodel.modules.console;
using lanbenia.pnds.viewmodel.modules.documentviewer;
using lanbenia.pnds.viewmodel.modules.help;
using lanbenia.pnds.viewmodel.modules.monitoring;
using lanbenia.pnds.viewmodel.modules.nanoj;
using lanbenia.pnds.viewmodel.modules.tracelog;
using lanbenia.pnds.viewmodel.modules.about;
using lanbenia.pnds.viewmodel.modules.oscilloscope;
using lanbenia.pnds.viewmodel.parameters;
using lanbenia.pnds.viewmodel.parameters.single;
using lanbenia.pnds.viewmodel.parameters.complex.nanoj;
using lanbenia.techbase.general;
using lanbenia.techbase.translation;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages.galasoft;
using Serilog;
using lanbenia.wpfbase.messages;
using lanbenia.wpfbase.utils;
using lanbenia.services.nanolib.service.iface;
using lanbenia.pnds.view.style.Themes;
using System.Text.RegularExpressions;
using lanbenia.techbase.filesystem;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.services.nanoj.model.enums;
using System.Globalization;
using lanbenia.pnds.model;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using lanbenia.pnds.service.ui;
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.usermanagement;
using System.Threading.Tasks;
using lanbenia.pnds.service.comm.pdo;
using lanbenia.pnds.viewmodel.parameters.connection;
using lanbenia.techbase.utils;
using lanbenia.pnds.view.style;
using lanbenia.pnds.service.comm.objects;
using System.Text;
using System.Threading;
using lanbenia.pnds.service.project.dhcp;
using lanbenia.pnds.service.notification;
using Application = System.Windows.Application;

namespace lanbenia.pnds.viewmodel.application {
	/// <summary>
	/// Viewmodel responsible for the main window of the application
	/// </summary>
	public sealed partial class MainViewModel : BaseErrorWarningReporterViewModel, IControlsStateController,
		IRecipient<WindowStateMessage>,
		IRecipient<OpenGuidedStartupWindowMessage>,
		IRecipient<GuidedStartupNoticeMessage>,
		IRecipient<ChangePropertiesMessage>,
		IRecipient<LoadProjectInNanoJEditorMessage>,
		IRecipient<OpenNanoJPropertiesMessage>,
		IRecipient<SettingsOptionChangedMessage<string>>, IRecipient<OpenAreaMessage>,
		IRecipient<ProjectChangedMessage> {
		#region Defer

		/// <summary>
		/// Built lazily on first access. Receive submits guided-startup notices to it and OnLoaded
		/// calls MarkReady; the callback it is built with shows each notice it delivers as a
		/// warning dialog, using the notice's message and title.
		/// </summary>
		private DeferUntilReady<GuidedStartupNoticeMessage>? _guidedStartupNotices;
		private DeferUntilReady<GuidedStartupNoticeMessage> GuidedStartupNotices => _guidedStartupNotices ??= new DeferUntilReady<GuidedStartupNoticeMessage>(notice => {
			_dialogMessageService.ShowWarning(notice.Message, notice.Title);
		});

		#endregion

		#region Services

		/// <summary>
		/// These fields are resolved from the global IocHandler container in field initializers,
		/// which run before the constructor body, so the container must already be built when this
		/// view model is created.
		/// </summary>
		private readonly IOscilloscopeService _oscilloscopeService = IocHandler.Instance.ServiceProvider.GetRequiredService<IOscilloscopeService>();
		private readonly IDhcpServerService _DHCPServerService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDhcpServerService>();
		private readonly IDocumentViewerService _documentViewerService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDocumentViewerService>();
		private readonly IOdMonitorService _odMonitorService = IocHandler.Instance.ServiceProvider.GetRequiredService<IOdMonitorService>();
		private readonly ITraceLogService _traceLogService = IocHandler.Instance.ServiceProvider.GetRequiredService<ITraceLogService>();
		private readonly IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
		
		#endregion

		#region Variables

		/// <summary>
		/// Cleared together with _isClosing in OnClosed.
		/// </summary>
		private bool _isCloseCalledFromAnotherVM { get; set; }
		/// <summary>
		/// The splitter heights below are returned by the *SplitterHeight properties only while the
		/// matching panel is shown inline; otherwise those properties return 0.
		/// </summary>
		private readonly int _HorizontalSplitterHeight = 5;
		private readonly int _MonitoringHorizontalSplitterHeight = 5;
		private readonly int _NanoJHorizontalSplitterHeight = 5;
		/// <summary>
		/// Keys are the subindices that UpdateStoreRestoreCategories turns into store and restore
		/// checkbox items, and values are their labels. Keys 1 and 6 are also passed directly by
		/// StoreParameters and RestoreFactoryDefaults when no custom selection is used.
		/// </summary>
		private readonly Dictionary<byte, string> _allowedStoreRestoreCategories = new() {{1, "All"}, {2, "Communication"}, {3, "Application"}, {4, "Customer"}, {5, "Drive"}, {6, "Tuning"}, {7, "Miscellaneous"}, {10, "CANOpen"}, {11, "Modbus RTU"}, {12, "Ethernet"}};

		/// <summary>
		/// Lower bound applied by the OscilloscopeHeight getter; a stored height below it reads
		/// back as this value.
		/// </summary>
		private readonly int _OscilloscopeMinHeight = 525;
		private int _OscilloscopeHeight = 525;
		/// <summary>
		/// Stored heights for the inline monitoring and NanoJ panels; their getters return them
		/// only while the panel is shown inline.
		/// </summary>
		private int _MonitoringHeight = 500;
		private int _NanoJHeight = 500;
		/// <summary>
		/// Starts true; OpenProject clears it only while its file dialog is open, and clearing
		/// ApplicationBusy sets it back to true.
		/// </summary>
		private bool _isApplicationLoading = true;
		private string tabName = string.Empty;
		private string tabBusSettingsName;
		private string tabSystemSettingsName;
		private string tabAttributeName;
		private string windowTitle = string.Empty;
		private bool tabMonitoringIsChecked = true;
		private bool tabNanoJIsChecked = false;
		private bool _tabDocumentViewerIsChecked = true;
		private bool _tabDocumentViewerIsSeparateWindow;
		private bool tabBusSettingsIsVisible;
		private bool tabSystemSettingsIsVisible;
		private bool tabControlsIsSelected = false;
		private bool _tabPropertiesIsSelected;
		private bool _tabScriptingIsSelected;
		private bool tabOscilloscopeIsVisible = false;
		private bool tabOscilloscopeIsSeparateWindow = false;
		private bool tabMonitoringIsSeparateWindow = false;
		private bool tabNanoJIsSeparateWindow = false;
		// True while the program itself closes the NanoJ editor's own window.
		private bool _closingNanoJWindow;
		private bool tabHistoryIsSelected;
		private bool _tabDocumentViewerIsSelected;
		private bool tabOdMonitorIsSelected;

		private bool tabOdMonitorIsVisible;
		private bool tabMonitoringIsSelected = false;
		private bool tabMonitoringIsVisible = false;
		private bool tabConfigurationIsSelected;
		private bool tabNanoJIsVisible;
		private bool tabNanoJIsSelected = false;
		private bool tabHelpIsVisible;
		private bool tabHelpIsSelected = false;
		private bool tabControlsVisiblity;
		private bool tabAttributesIsVisible;
		private bool tabNanoJConsoleIsSelected;
		private bool startUpAssistantVisible = false;
		/// <summary>
		/// Set by UpdateStartUpAssistantWindowState when the program itself closes the startup
		/// assistant; the CloseMainWindowMessage handler consumes it once, so that closing does not
		/// also close a hidden main window.
		/// </summary>
		private bool _isStartUpAssistentClosedFromMainView = false;
		/// <summary>
		/// Written by OnRestartDeviceCommand (true after a confirmed restart, false when declined)
		/// and read by RemoveNanoJProgramm to decide whether to print its success message.
		/// </summary>
		private bool restartConfirmed = true;
		private bool isNewProjectEnabled;
		private bool isSaveProjectEnabled;
		private bool isCloseProjectEnabled;
		private bool isGetParamatersEnabled;
		private bool isStoreParamatersEnabled;
		private bool isRestoreFactoryDefaultEnabled;
		private bool _canGetDataFromDevice;
		private bool _isNanoJProgramRunning;
		private bool isNMTCommandEnabled;
		private bool isConsoleVisible;
		private bool isErrorListSelected = false;
		private bool isSystemInformationSelected = false;
		private System.Windows.Visibility debugModeVisibility = System.Windows.Visibility.Hidden;
		/// <summary>
		/// Chooses SaveAsProject over SaveProject in DetachProject. The constructor and
		/// NewProjectConfig set it; RealOpenProject and a successful SaveAsProject clear it.
		/// </summary>
		private bool createdNewProject = false;
		/// <summary>
		/// Set to 3 by the constructor and later from the StatusBrush of VersionValidatedColor
		/// notifications.
		/// </summary>
		private byte versionValidatedColor;
		private bool isUserLevelMenuEnabled;
		private bool isCurrentSystemConnected;
		/// <summary>
		/// Both z-indices start at -10. ModalDialogActive moves the modal one to 100 or -1 and
		/// IsBusy moves the busy one to 99 or -1, so an active modal background lies above the busy
		/// one.
		/// </summary>
		private int _ModalBackgroundZIndex = -10;
		private bool _ModalDialogActive = false;
		private int _BusyBackgroundZIndex = -10;
		private bool _ApplicationBusy = false;
		private bool _isVisible = true;
		private bool isSaveAsProjectEnabled;
		private int _helpwidth = 250;

		/// <summary>
		/// The CommunityToolkit source generator turns each [ObservableProperty] field into a
		/// public property (here SettingsButtonTooltip) that raises PropertyChanged and calls the
		/// matching partial On...Changed method when the value actually changes.
		/// </summary>
		[ObservableProperty]
		private string _settingsButtonTooltip = Properties.Resources.Settings_Button_Tooltip;

		/// <summary>
		/// True when the settings dialog is closed; changing it runs
		/// OnIsSettingsWindowClosedChanged, which closes the dialog when the value becomes true.
		/// </summary>
		[ObservableProperty]
		private bool _isSettingsWindowClosed = true;

		[ObservableProperty]
		private string _notificationsButtonTooltip = "Show notifications";

		[ObservableProperty]
		private bool _isNotificationsWindowClosed = true;

		/// <summary>
		/// Changing this to true runs OnIsGuidedStartupWindowClosedChanged, which closes the guided
		/// startup dialog.
		/// </summary>
		[ObservableProperty]
		private bool _isGuidedStartupWindowClosed = true;

		private IProjectService ProjectService { get; set; }

		private IPdoMappingService PdoMappingService { get; }

		/// <summary>
		/// Filled through the messenger by AccessModuleTreeViewModel and set to null when the
		/// project becomes null; OnAddControlGroupCommand forwards to it.
		/// </summary>
		private ModuleTreeViewModel ModuleViewModel { get; set; }

		/// <summary>
		/// Checkbox lists rebuilt by UpdateStoreRestoreCategories; the customized store and restore
		/// commands act only on items that are both Checked and Enabled.
		/// </summary>
		private IEnumerable<OdItemWithCheckbox>? _storeCategories;
		private IEnumerable<OdItemWithCheckbox>? _restoreCategories;

		private readonly NanoJDeviceCommandsService _nanoJService;
		private readonly NotificationService _notificationService;


		/// <summary>
		/// Time limit in milliseconds for one restore category. RestoreFactoryDefaults polls in 100
		/// ms steps, so it stops after 30 polls, about 3100 ms including the first 100 ms wait.
		/// </summary>
		private const uint MaxTimeForRestoreCategory = 3000;

		#endregion

		/// <summary>
		/// Wires the view model to its services. The order matters: services are stored first,
		/// event handlers are attached, the role is set to Expert, tab defaults are applied,
		/// messenger handlers are registered, and ExecuteStartup runs last, once everything it
		/// touches exists.
		/// </summary>
		public MainViewModel(IModelessDialogService modelessDialogService, IProjectService projectService, IPdoMappingService pdoMappingService,
			IPnDService pndService, IObjectDictionaryService objectDictionaryService, IApplicationInformationService appInfoService,
			ICommService commService, UIControlService uiControlService, ProjectBusSettingsViewModel projectBusSettingsViewModel,
			CanOpenConsoleViewModel consoleViewModel, HelpViewModel helpviewModel, AboutViewModel aboutViewModel,
			IUserLevelService userLevelService, IMonitoringService monitoringService, HelpViewerViewModel helpviewerviewmodel,
			NotificationService notificationService) {

			ProjectService = projectService;
			UIControlService = uiControlService;
			_modelessDialogService = modelessDialogService;
			PdoMappingService = pdoMappingService;
			_pndService = pndService;
			_monitoringService = monitoringService;
			_notificationService = notificationService;
			_objectDictionaryService = objectDictionaryService;
			// Needs only the fixed category table, so it can run before the remaining services are
			// stored; it runs again when CurrentSystem or BusType changes.
			UpdateStoreRestoreCategories();
			_projectBusSettingsViewModel = projectBusSettingsViewModel;
			_helpVM = helpviewModel;
			_aboutViewModel = aboutViewModel;
			_helpViewerViewModel = helpviewerviewmodel;
			_consoleViewModel = consoleViewModel;
			_userLevelService = userLevelService;
			_commService = commService;

			AddControlGroupCommand = new RelayCommand(OnAddControlGroupCommand, IsAddControlGroupEnabled);

			// Removing the handler before adding it keeps this instance's handler registered at
			// most once on the service event; the same pattern is used for the comm service and
			// the UI control service below.
			ProjectService.SystemConnectionStateChanged -= ProjectService_SystemConnectionStateChanged;
			ProjectService.SystemConnectionStateChanged += ProjectService_SystemConnectionStateChanged;
			((INotifyPropertyChanged) ProjectService).PropertyChanged += OnProjectServicePropertyChanged;
			ProjectService.NanoJStatusChanged += OnNanoJStatusChanged;

			_nanoJPrototypeService = IocHandler.Instance.ServiceProvider.GetRequiredService<INanoJPrototypeService>();
			_nanoJService = IocHandler.Instance.ServiceProvider.GetRequiredService<NanoJDeviceCommandsService>();
			_nanoJService.RaiseNanoJStarted += OnNanoJStarted;
			_nanoJService.RaiseNanoJStopped += OnNanoJStopped;
			_nanoJService.RaiseNanoJHasError += OnNanoJHasError;

			((INotifyPropertyChanged) _commService).PropertyChanged -= OnCommServicePropertyChanged;
			((INotifyPropertyChanged) _commService).PropertyChanged += OnCommServicePropertyChanged;
			_commService.SystemDeviceIsConnectedAnyUpdated -= OnSystemDeviceIsConnectedAnyChanged;
			_commService.SystemDeviceIsConnectedAnyUpdated += OnSystemDeviceIsConnectedAnyChanged;

			// The role is set to Expert before this instance subscribes to the user level service,
			// so this first change does not pass through OnUserLevelPropertyChanged.
			OnSetExpertLevelCommand();
			((INotifyPropertyChanged) _userLevelService).PropertyChanged += OnUserLevelPropertyChanged;

			// Any property change of UIControlService reruns EnableDisableControls through
			// SetEnableDisableControlsState.
			UIControlService.PropertyChanged -= SetEnableDisableControlsState;
			UIControlService.PropertyChanged += SetEnableDisableControlsState;

			// The setters called here already react: TabMonitoringIsVisible and TabNanoJIsVisible
			// run their Update*WindowState methods, so dialog-service calls happen during
			// construction.
			InitializeTabSettings();
			VersionValidatedColor = 3;
			InitMessenger();
			Theme.ThemeChangedEvent += Theme_ThemeChangedEvent;

			// Writes the field, not the property, so no notification and no UpdateNanoJWindowState
			// run; a Mechanic starts with the NanoJ panel unchecked.
			tabNanoJIsChecked = UIControlService.CurrentUserLevel != UserRoles.Mechanic;
			EnableDisableControls();
			createdNewProject = true;
			EnableDisableControls();
			// With no startup project configured, ExecuteStartup shows the startup assistant and
			// hides the main window; otherwise OnLoaded loads the project later.
			ExecuteStartup();

			// The target-change handler is attached only if a local or online base path is valid
			// at construction; if neither is, later path changes are not followed.
			if (IsAllowedDocumentViewer) {
				_documentViewerService.DocumentChangingTarget -= DocumentViewerService_ChangingTarget;
				_documentViewerService.DocumentChangingTarget += DocumentViewerService_ChangingTarget;
			}
		}

		#region Properties

		/// <summary>
		/// Run and Stop are mutually exclusive while the device can be used; both are false when
		/// CanGetDataFromDevice is false.
		/// </summary>
		public bool IsRunButtonEnabled
			=> CanGetDataFromDevice && !IsNanoJProgramRunning;

		public bool IsStopButtonEnabled
			=> CanGetDataFromDevice && IsNanoJProgramRunning;

		/// <summary>
		/// No equality check: every status event re-raises this property and both button properties
		/// derived from it.
		/// </summary>
		public bool IsNanoJProgramRunning {
			get => _isNanoJProgramRunning;
			set {
				_isNanoJProgramRunning = value;
				OnPropertyChanged(nameof(IsNanoJProgramRunning));
				OnPropertyChanged(nameof(IsRunButtonEnabled));
				OnPropertyChanged(nameof(IsStopButtonEnabled));
			}
		}

		/// <summary>
		/// Each of these properties asks the container on every read instead of caching the
		/// instance.
		/// </summary>
		public ActualValuesViewModel ActualValuesInstance => IocHandler.Instance.ServiceProvider.GetRequiredService<ActualValuesViewModel>();
		public static TraceLogViewModel TraceLogInstance => IocHandler.Instance.ServiceProvider.GetRequiredService<TraceLogViewModel>();
		public static DocumentViewerViewModel DocumentViewerInstance => IocHandler.Instance.ServiceProvider.GetRequiredService<DocumentViewerViewModel>();
		public ProjectAttributesViewModel ProjectAttributes => IocHandler.Instance.ServiceProvider.GetRequiredService<ProjectAttributesViewModel>();
		public SystemAttributesViewModel SystemAttributes => IocHandler.Instance.ServiceProvider.GetRequiredService<SystemAttributesViewModel>();
		public ModuleGroupAttributesViewModel ModuleGroupAttributes => IocHandler.Instance.ServiceProvider.GetRequiredService<ModuleGroupAttributesViewModel>();
		public ModuleAttributesViewModel ModuleAttributes => IocHandler.Instance.ServiceProvider.GetRequiredService<ModuleAttributesViewModel>();

		/// <summary>
		/// Also tells the help view model the application is busy. Turning it off sets the
		/// background index to -1, not the initial -10.
		/// </summary>
		public bool ModalDialogActive {
			get => _ModalDialogActive;
			set {
				_ModalDialogActive = value;
				ModalBackgroundZIndex = _ModalDialogActive ? 100 : -1;
				_helpVM.IsApplicationBusy = _ModalDialogActive;
				OnPropertyChanged(nameof(ModalDialogActive));
			}
		}

		/// <summary>
		/// BusyImageZIndex depends on both background indices, so either setter re-raises it.
		/// </summary>
		public int ModalBackgroundZIndex {
			get => _ModalBackgroundZIndex;
			set {
				_ModalBackgroundZIndex = value;
				OnPropertyChanged(nameof(ModalBackgroundZIndex));
				OnPropertyChanged(nameof(BusyImageZIndex));
			}
		}

		public int BusyBackgroundZIndex
		{
			get => _BusyBackgroundZIndex;
			set
			{
				_BusyBackgroundZIndex = value;
				OnPropertyChanged(nameof(BusyBackgroundZIndex));
				OnPropertyChanged(nameof(BusyImageZIndex));
			}
		}

		/// <summary>
		/// Keeps the busy image above whichever background is higher: modal 100 and busy 99 give
		/// 101; both at -1 give 0.
		/// </summary>
		public int BusyImageZIndex
		{
			get => Math.Max(_BusyBackgroundZIndex, _ModalBackgroundZIndex) + 1;
		}

		#region Can Do

		public bool IsNewProjectEnabled {
			get => isNewProjectEnabled;
			set {
				isNewProjectEnabled = value;
				OnPropertyChanged(nameof(IsNewProjectEnabled));
			}
		}

		public bool IsSaveProjectEnabled {
			get => isSaveProjectEnabled;
			set {
				isSaveProjectEnabled = value;
				OnPropertyChanged(nameof(IsSaveProjectEnabled));
			}
		}

		/// <summary>
		/// The theme editor command is offered only when AppConfig reports admin mode.
		/// </summary>
		public bool IsThemeEditorAvailable => AppConfig.IsAdminMode;

		public bool IsSaveAsProjectEnabled {
			get => isSaveAsProjectEnabled;
			set {
				isSaveAsProjectEnabled = value;
				OnPropertyChanged(nameof(IsSaveAsProjectEnabled));
			}
		}

		public bool IsApplicationLoading {
			get => _isApplicationLoading;
			set {
				_isApplicationLoading = value;
				OnPropertyChanged(nameof(IsApplicationLoading));
			}
		}

		/// <summary>
		/// Clearing the flag also sets IsApplicationLoading back to true. Raising IsBusy makes the
		/// view re-read it, which is where the busy overlay index is applied.
		/// </summary>
		public bool ApplicationBusy {
			get => _ApplicationBusy;
			set {
				_ApplicationBusy = value;
				if (!value) {
					IsApplicationLoading = true;
				}
				OnPropertyChanged(nameof(ApplicationBusy));
				OnPropertyChanged(nameof(IsBusy));
			}
		}

		/// <summary>
		/// Combines the UI service's busy flag with ApplicationBusy. Each read also sets
		/// BusyBackgroundZIndex to 99 or -1 and passes the flag to HelpViewModel, so the overlay
		/// changes only once something reads this property, for example after ApplicationBusy or
		/// EnableDisableControls raise it.
		/// </summary>
		public bool IsBusy {
			get {
				var helpvm = IocHandler.Instance.ServiceProvider.GetRequiredService<HelpViewModel>();
				var busy = UIControlService.IsBusy || ApplicationBusy;
				BusyBackgroundZIndex = busy ? 99 : -1;
				helpvm.IsApplicationBusy = busy;
				return busy;
			}
		}

		public bool IsCloseProjectEnabled {
			get => isCloseProjectEnabled;
			set {
				isCloseProjectEnabled = value;
				OnPropertyChanged(nameof(IsCloseProjectEnabled));
			}
		}

		public bool IsGetParamatersEnabled {
			get => isGetParamatersEnabled;
			set {
				isGetParamatersEnabled = value;
				OnPropertyChanged(nameof(IsGetParamatersEnabled));
			}
		}

		public bool IsSetStoreParamatersEnabled {
			get => isStoreParamatersEnabled;
			set {
				isStoreParamatersEnabled = value;
				OnPropertyChanged(nameof(IsSetStoreParamatersEnabled));
			}
		}

		public bool IsRestoreFactoryDefaultEnabled {
			get => isRestoreFactoryDefaultEnabled;
			set {
				isRestoreFactoryDefaultEnabled = value;
				OnPropertyChanged(nameof(IsRestoreFactoryDefaultEnabled));
			}
		}

		/// <summary>
		/// Run and Stop enablement derive from this flag, so both are re-raised with it.
		/// </summary>
		public bool CanGetDataFromDevice {
			get => _canGetDataFromDevice;
			set {
				_canGetDataFromDevice = value;
				OnPropertyChanged(nameof(CanGetDataFromDevice));
				OnPropertyChanged(nameof(IsRunButtonEnabled));
				OnPropertyChanged(nameof(IsStopButtonEnabled));
			}
		}

		/// <summary>
		/// The detach option for monitoring is offered only while the panel is both checked and
		/// visible.
		/// </summary>
		public bool IsMonitoringSeparatedWindowEnabled => TabMonitoringIsChecked && TabMonitoringIsVisible;

		public bool IsOscilloscopeSeparatedWindowEnabled => TabOscilloscopeIsVisible;

		/// <summary>
		/// NanoJ is hidden only for the Mechanic role; Expert and Engineer see it.
		/// </summary>
		public bool IsNanoJAvailable => !MechanicUserLevel;

		public bool IsNanoJSeparatedWindowEnabled => TabNanoJIsChecked && TabNanoJIsVisible;
		public bool IsNMTCommandEnabled {
			get => isNMTCommandEnabled;
			set {
				isNMTCommandEnabled = value;
				OnPropertyChanged(nameof(IsNMTCommandEnabled));
			}
		}


		public bool IsUserLevelMenuEnabled {
			get => isUserLevelMenuEnabled;

			set {
				isUserLevelMenuEnabled = value;
				OnPropertyChanged(nameof(IsUserLevelMenuEnabled));
			}
		}

		public System.Windows.Visibility DebugModeVisibility {
			get => debugModeVisibility;
			set {
				debugModeVisibility = value;
				OnPropertyChanged(nameof(DebugModeVisibility));
			}
		}

		public bool IsConsoleVisible {
			get => isConsoleVisible;
			set {
				isConsoleVisible = value;
				OnPropertyChanged(nameof(IsConsoleVisible));
			}
		}

		public bool IsErrorListSelected {
			get => isErrorListSelected;
			set {
				isErrorListSelected = value;
				OnPropertyChanged(nameof(IsErrorListSelected));
			}
		}

		public bool IsSystemInformationSelected {
			get => isSystemInformationSelected;
			set {
				isSystemInformationSelected = value;
				OnPropertyChanged(nameof(IsSystemInformationSelected));
			}
		}

		#endregion

		#region TabSettings

		public bool TabControlsVisible {
			get => tabControlsVisiblity;
			set {
				tabControlsVisiblity = value;
				OnPropertyChanged(nameof(TabControlsVisible));
			}
		}

		public bool TabAttributesIsVisible {
			get => tabAttributesIsVisible;
			set {
				tabAttributesIsVisible = value;
				OnPropertyChanged(nameof(TabAttributesIsVisible));
			}
		}

		public bool TabControlsIsSelected {
			get => tabControlsIsSelected;
			set {
				tabControlsIsSelected = value;
				OnPropertyChanged(nameof(TabControlsIsSelected));
			}
		}

		/// <summary>
		/// No equality check: each set to true asks the bus settings view model to refresh its
		/// links, even if the tab was already visible.
		/// </summary>
		public bool TabBusSettingsIsVisible {
			get => tabBusSettingsIsVisible;
			set {
				tabBusSettingsIsVisible = value;
				if (tabBusSettingsIsVisible) {
					_projectBusSettingsViewModel.RefreshLinks();
				}
				OnPropertyChanged(nameof(TabBusSettingsIsVisible));
			}
		}

		public bool TabSystemSettingsIsVisible {
			get => tabSystemSettingsIsVisible;
			set {
				tabSystemSettingsIsVisible = value;
				OnPropertyChanged(nameof(TabSystemSettingsIsVisible));
			}
		}

		public string TabBusSettingsName {
			get => tabBusSettingsName;
			set {
				tabBusSettingsName = value;
				OnPropertyChanged(nameof(TabBusSettingsName));
			}
		}

		public byte VersionValidatedColor {
			get => versionValidatedColor;
			set {
				versionValidatedColor = value;
				OnPropertyChanged(nameof(VersionValidatedColor));
			}
		}

		public string TabSystemSettingsName {
			get => tabSystemSettingsName;
			set {
				tabSystemSettingsName = value;
				OnPropertyChanged(nameof(TabSystemSettingsName));
			}
		}

		/// <summary>
		/// True only when the oscilloscope is visible and not detached into its own window.
		/// </summary>
		public bool TabOscilloscopeShownInline => tabOscilloscopeIsVisible && !tabOscilloscopeIsSeparateWindow;

		public bool TabPropertiesIsSelected {
			get => _tabPropertiesIsSelected;
			set {
				_tabPropertiesIsSelected = value;
				OnPropertyChanged(nameof(TabPropertiesIsSelected));
			}
		}

		public bool TabScriptingIsSelected {
			get => _tabScriptingIsSelected;
			set {
				_tabScriptingIsSelected = value;
				OnPropertyChanged(nameof(TabScriptingIsSelected));
			}
		}

		/// <summary>
		/// The equality guard stops repeated open and close calls; a real change re-raises every
		/// value derived from it and then opens or closes the separate oscilloscope window.
		/// </summary>
		public bool TabOscilloscopeIsVisible {
			get => tabOscilloscopeIsVisible;
			set {
				if (value == tabOscilloscopeIsVisible) {
					return;
				}
				tabOscilloscopeIsVisible = value;
				OnPropertyChanged(nameof(TabOscilloscopeIsSeparateWindow));
				OnPropertyChanged(nameof(TabOscilloscopeIsVisible));
				OnPropertyChanged(nameof(TabOscilloscopeShownInline));
				OnPropertyChanged(nameof(OscilloscopeHeight));
				OnPropertyChanged(nameof(HorizontalSplitterHeight));
				OnPropertyChanged(nameof(IsOscilloscopeSeparatedWindowEnabled));
				UpdateOscilloscopeWindowState();
			}
		}

		/// <summary>
		/// Same flow as TabOscilloscopeIsVisible. A separate window opens only while the
		/// oscilloscope is also visible.
		/// </summary>
		public bool TabOscilloscopeIsSeparateWindow {
			get => tabOscilloscopeIsSeparateWindow;
			set {
				if (value == tabOscilloscopeIsSeparateWindow) {
					return;
				}
				tabOscilloscopeIsSeparateWindow = value;
				OnPropertyChanged(nameof(TabOscilloscopeIsSeparateWindow));
				OnPropertyChanged(nameof(TabOscilloscopeIsVisible));
				OnPropertyChanged(nameof(TabOscilloscopeShownInline));
				OnPropertyChanged(nameof(OscilloscopeHeight));
				OnPropertyChanged(nameof(HorizontalSplitterHeight));
				UpdateOscilloscopeWindowState();
			}
		}

		/// <summary>
		/// The window update uses the dialog service, so a set from a non-UI thread is run
		/// synchronously on the dispatcher. The guard skips the update when the value does not
		/// change.
		/// </summary>
		public bool StartUpAssistantVisible {
			get => startUpAssistantVisible;
			set {
				if (value == startUpAssistantVisible) {
					return;
				}

				startUpAssistantVisible = value;
				OnPropertyChanged(nameof(StartUpAssistantVisible));
				if (Application.Current.CheckAccess()) {
					UpdateStartUpAssistantWindowState();
				} else {
					Application.Current.Dispatcher.Invoke(() => UpdateStartUpAssistantWindowState());
				}
			}
		}
		public bool IsVisible {
			get => _isVisible;
			set {
				_isVisible = value;
				OnPropertyChanged(nameof(IsVisible));
			}
		}

		/// <summary>
		/// Collapses the splitter to 0 whenever the oscilloscope is not inline; otherwise it is 5.
		/// </summary>
		public int HorizontalSplitterHeight => !TabOscilloscopeShownInline ? 0 : _HorizontalSplitterHeight;

		/// <summary>
		/// Getter: not inline gives 0; inline with a stored 400 gives 525 (the minimum); inline
		/// with 600 gives 600. The setter stores the raw value without clamping.
		/// </summary>
		public int OscilloscopeHeight {
			get => !TabOscilloscopeShownInline ? 0 : _OscilloscopeHeight < _OscilloscopeMinHeight ? _OscilloscopeMinHeight : _OscilloscopeHeight;
			set {
				_OscilloscopeHeight = value;
				OnPropertyChanged(nameof(OscilloscopeHeight));
			}
		}

		/// <summary>
		/// Each set to true broadcasts a RefreshVersionTabInfoMessage notification.
		/// </summary>
		public bool TabHistoryIsSelected {
			get => tabHistoryIsSelected;
			set {
				tabHistoryIsSelected = value;
				OnPropertyChanged(nameof(TabHistoryIsSelected));
				if (value)
					WeakReferenceMessenger.Default.Send(new NotificationMessage("RefreshVersionTabInfoMessage"));
			}
		}


		public bool TabOdMonitorIsSelected {
			get => tabOdMonitorIsSelected;
			set {
				tabOdMonitorIsSelected = value;
				OnPropertyChanged(nameof(TabOdMonitorIsSelected));
			}
		}

		public bool TabOdMonitorIsVisible {
			get => tabOdMonitorIsVisible;
			set {
				tabOdMonitorIsVisible = value;
				OnPropertyChanged(nameof(TabOdMonitorIsVisible));
			}
		}

		/// <summary>
		/// Evaluated on every read, so every document-viewer property depends on the service's path
		/// state at that moment.
		/// </summary>
		public bool IsAllowedDocumentViewer => _documentViewerService.IsValidLocalBasePath || _documentViewerService.IsValidOnlineBasePath;

		/// <summary>
		/// Reading this while the viewer is detached also clears the backing selection flag,
		/// without raising a notification.
		/// </summary>
		public bool IsAllowedDocumentViewerInlineTab {
			get {
				if (!IsAllowedDocumentViewer) {
					return false;
				}

				if (_tabDocumentViewerIsSeparateWindow) {
					_tabDocumentViewerIsSelected = false;
				}
				return _tabDocumentViewerIsChecked && !_tabDocumentViewerIsSeparateWindow;
			}
		}

		/// <summary>
		/// When the viewer is allowed, the value is stored, the related properties are re-raised
		/// and the service is told whether the viewer can be seen. When it is not allowed, all
		/// three backing flags are reset to false, whatever value was given.
		/// </summary>
		public bool TabDocumentViewerIsSelected {
			get => _tabDocumentViewerIsSelected;
			set {
				if (IsAllowedDocumentViewer) {
					_tabDocumentViewerIsSelected = value;
					OnPropertyChanged(nameof(IsAllowedDocumentViewerInlineTab));
					OnPropertyChanged(nameof(TabDocumentViewerIsSeparateWindow));
					OnPropertyChanged(nameof(TabDocumentViewerIsChecked));
					OnPropertyChanged(nameof(TabDocumentViewerIsSelected));
					RefreshDocumentViewer();
				} else {
					_tabDocumentViewerIsSeparateWindow = false;
					_tabDocumentViewerIsChecked = false;
					_tabDocumentViewerIsSelected = false;
					OnPropertyChanged(nameof(TabDocumentViewerIsSelected));
				}
			}
		}

		/// <summary>
		/// The guard compares with the backing field. An allowed change updates the separate window
		/// (which raises the properties); a disallowed one resets the viewer flags.
		/// </summary>
		public bool TabDocumentViewerIsChecked {
			get {
				if (!IsAllowedDocumentViewer) {
					return false;
				}

				return _tabDocumentViewerIsChecked;
			}
			set {
				if (value == _tabDocumentViewerIsChecked) {
					return;
				}
				if (IsAllowedDocumentViewer) {
					_tabDocumentViewerIsChecked = value;
					UpdateDocumentViewerWindowState();
					RefreshDocumentViewer();
				} else {
					_tabDocumentViewerIsSeparateWindow = false;
					_tabDocumentViewerIsSelected = false;
					_tabDocumentViewerIsChecked = false;
					OnPropertyChanged(nameof(TabDocumentViewerIsChecked));
				}
			}
		}

		/// <summary>
		/// Docking back (value false) re-selects the inline tab only if the viewer is checked;
		/// detaching leaves the selection to the IsAllowedDocumentViewerInlineTab getter.
		/// </summary>
		public bool TabDocumentViewerIsSeparateWindow {
			get {
				if (!IsAllowedDocumentViewer) {
					return false;
				}

				return _tabDocumentViewerIsSeparateWindow;
			}
			set {
				if (value == _tabDocumentViewerIsSeparateWindow) {
					return;
				}
				if (IsAllowedDocumentViewer) {
					_tabDocumentViewerIsSeparateWindow = value;
					if (!_tabDocumentViewerIsSeparateWindow) {
						_tabDocumentViewerIsSelected = TabDocumentViewerIsChecked;
					}
					UpdateDocumentViewerWindowState();
					RefreshDocumentViewer();
				} else {
					_tabDocumentViewerIsSelected = false;
					_tabDocumentViewerIsChecked = false;
					_tabDocumentViewerIsSeparateWindow = false;
					OnPropertyChanged(nameof(TabDocumentViewerIsSeparateWindow));
				}
			}
		}

		/// <summary>
		/// Unchecking hides the inline panel and closes any separate monitoring window through
		/// UpdateMonitoringWindowState.
		/// </summary>
		public bool TabMonitoringIsChecked {
			get => tabMonitoringIsChecked;
			set {
				if (value == tabMonitoringIsChecked) {
					return;
				}

				tabMonitoringIsChecked = value;
				OnPropertyChanged(nameof(TabMonitoringIsChecked));
				OnPropertyChanged(nameof(TabMonitoringIsSeparateWindow));
				OnPropertyChanged(nameof(TabMonitoringIsSelected));
				OnPropertyChanged(nameof(TabMonitoringIsVisible));
				OnPropertyChanged(nameof(TabMonitoringShownInline));
				OnPropertyChanged(nameof(MonitoringHeight));
				OnPropertyChanged(nameof(MonitoringHorizontalSplitterHeight));
				OnPropertyChanged(nameof(TabMonitoringIsChecked));
				OnPropertyChanged(nameof(IsMonitoringSeparatedWindowEnabled));
				UpdateMonitoringWindowState();
			}
		}

		/// <summary>
		/// Example: visible and checked but detached gives false; visible, checked and docked gives
		/// true.
		/// </summary>
		public bool TabMonitoringShownInline => TabMonitoringIsVisible && TabMonitoringIsChecked && !TabMonitoringIsSeparateWindow;

		/// <summary>
		/// No equality check: every set pushes the resulting active state to the monitoring
		/// service.
		/// </summary>
		public bool TabMonitoringIsSelected {
			get => tabMonitoringIsSelected;
			set {
				tabMonitoringIsSelected = value;
				OnPropertyChanged(nameof(TabMonitoringIsSelected));
				SendMonitoringState();
			}
		}

		public bool TabMonitoringIsVisible {
			get => tabMonitoringIsVisible;
			set {
				if (value == tabMonitoringIsVisible) {
					return;
				}
				tabMonitoringIsVisible = value;
				OnPropertyChanged(nameof(TabMonitoringIsSeparateWindow));
				OnPropertyChanged(nameof(TabMonitoringIsSelected));
				OnPropertyChanged(nameof(TabMonitoringIsVisible));
				OnPropertyChanged(nameof(TabMonitoringShownInline));
				OnPropertyChanged(nameof(MonitoringHeight));
				OnPropertyChanged(nameof(MonitoringHorizontalSplitterHeight));
				OnPropertyChanged(nameof(TabMonitoringIsChecked));
				OnPropertyChanged(nameof(IsMonitoringSeparatedWindowEnabled));
				UpdateMonitoringWindowState();
				SendMonitoringState();
			}
		}

		/// <summary>
		/// Docking back (true to false) first selects the monitoring tab;
		/// UpdateMonitoringWindowState then sets the selection again from TabMonitoringShownInline.
		/// </summary>
		public bool TabMonitoringIsSeparateWindow {
			get => tabMonitoringIsSeparateWindow;
			set {
				if (value == tabMonitoringIsSeparateWindow) {
					return;
				}
				if (tabMonitoringIsSeparateWindow == true && value == false) {
					TabMonitoringIsSelected = true;
				}
				tabMonitoringIsSeparateWindow = value;
				OnPropertyChanged(nameof(TabMonitoringIsSeparateWindow));
				OnPropertyChanged(nameof(TabMonitoringIsSelected));
				OnPropertyChanged(nameof(TabMonitoringIsVisible));
				OnPropertyChanged(nameof(TabMonitoringShownInline));
				OnPropertyChanged(nameof(MonitoringHeight));
				OnPropertyChanged(nameof(MonitoringHorizontalSplitterHeight));
				OnPropertyChanged(nameof(TabMonitoringIsChecked));
				UpdateMonitoringWindowState();
				SendMonitoringState();
			}
		}

		public int MonitoringHorizontalSplitterHeight => !TabMonitoringShownInline ? 0 : _MonitoringHorizontalSplitterHeight;

		/// <summary>
		/// The setter stores the height even while hidden, so the value returns when the panel is
		/// shown inline again.
		/// </summary>
		public int MonitoringHeight {
			get => !TabMonitoringShownInline ? 0 : _MonitoringHeight;

			set {
				_MonitoringHeight = value;
				OnPropertyChanged(nameof(MonitoringHeight));
			}
		}

		public bool IsOpenCustomStore {

			get => _isOpenCustomStore;

			set {
				_isOpenCustomStore = value;
				OnPropertyChanged(nameof(IsOpenCustomStore));
			}
		}
		public bool IsOpenCustomRestore {
			get => _isOpenCustomRestore;

			set {
				_isOpenCustomRestore = value;
				OnPropertyChanged(nameof(IsOpenCustomRestore));
			}
		}

		/// <summary>
		/// A null value does not clear the list. If items exist, it republishes them: the field is
		/// set to null and announced, then a copy is put back and announced again, so bindings
		/// rebuild from scratch. If the field is already null, nothing happens.
		/// </summary>
		public IEnumerable<OdItemWithCheckbox>? StoreCategories {
			get => _storeCategories;
			private set {
				if (value is null) {
					if (_storeCategories is not null) {
						var list = _storeCategories.ToList();
						_storeCategories = null;
						OnPropertyChanged(nameof(StoreCategories));
						_storeCategories = list.AsEnumerable();
						OnPropertyChanged(nameof(StoreCategories));
					}
				} else {
					_storeCategories = value;
					OnPropertyChanged(nameof(StoreCategories));
				}
			}
		}
		/// <summary>
		/// Same null handling as StoreCategories: null republishes a copy of the current restore
		/// items instead of clearing them.
		/// </summary>
		public IEnumerable<OdItemWithCheckbox>? RestoreCategories {
			get => _restoreCategories;
			private set {
				if (value is null) {
					if (_restoreCategories is not null) {
						var list = _restoreCategories.ToList();
						_restoreCategories = null;
						OnPropertyChanged(nameof(RestoreCategories));
						_restoreCategories = list.AsEnumerable();
						OnPropertyChanged(nameof(RestoreCategories));
					}
				} else {
					_restoreCategories = value;
					OnPropertyChanged(nameof(RestoreCategories));
				}
			}
		}


		#endregion

		public bool TabConfigurationIsSelected {
			get => tabConfigurationIsSelected;
			set {
				tabConfigurationIsSelected = value;
				OnPropertyChanged(nameof(TabConfigurationIsSelected));
			}
		}

		/// <summary>
		/// Same flow as TabMonitoringIsChecked, but through UpdateNanoJWindowState, which also
		/// saves and reloads editor files.
		/// </summary>
		public bool TabNanoJIsChecked {
			get => tabNanoJIsChecked;
			set {
				if(value == tabNanoJIsChecked) {
					return;
				}
				tabNanoJIsChecked = value;
				OnPropertyChanged(nameof(TabNanoJIsChecked));
				OnPropertyChanged(nameof(TabNanoJIsSeparateWindow));
				OnPropertyChanged(nameof(TabNanoJIsSelected));
				OnPropertyChanged(nameof(TabNanoJIsVisible));
				OnPropertyChanged(nameof(TabNanoJShownInline));
				OnPropertyChanged(nameof(NanoJHeight));
				OnPropertyChanged(nameof(NanoJHorizontalSplitterHeight));
				OnPropertyChanged(nameof(TabNanoJIsChecked));
				OnPropertyChanged(nameof(IsNanoJSeparatedWindowEnabled));
				UpdateNanoJWindowState();
			}
		}

		public bool TabNanoJShownInline => TabNanoJIsVisible && TabNanoJIsChecked && !TabNanoJIsSeparateWindow;

		public bool TabNanoJIsSelected {
			get => tabNanoJIsSelected;
			set {
				tabNanoJIsSelected = value;
				OnPropertyChanged(nameof(TabNanoJIsSelected));
			}
		}

		public bool TabNanoJIsVisible {
			get => tabNanoJIsVisible;
			set {
				if (value == tabNanoJIsVisible) {
					return;
				}
				tabNanoJIsVisible = value;
				OnPropertyChanged(nameof(TabNanoJIsSeparateWindow));
				OnPropertyChanged(nameof(TabNanoJIsSelected));
				OnPropertyChanged(nameof(TabNanoJIsVisible));
				OnPropertyChanged(nameof(TabNanoJShownInline));
				OnPropertyChanged(nameof(NanoJHeight));
				OnPropertyChanged(nameof(NanoJHorizontalSplitterHeight));
				OnPropertyChanged(nameof(TabNanoJIsChecked));
				OnPropertyChanged(nameof(IsNanoJSeparatedWindowEnabled));
				UpdateNanoJWindowState();
			}
		}

		/// <summary>
		/// Docking back selects the NanoJ tab first; UpdateNanoJWindowState then sets the selection
		/// again from TabNanoJShownInline.
		/// </summary>
		public bool TabNanoJIsSeparateWindow {
			get => tabNanoJIsSeparateWindow;
			set {
				if (value == tabNanoJIsSeparateWindow) {
					return;
				}
				if (tabNanoJIsSeparateWindow == true && value == false) {
					TabNanoJIsSelected = true;
				}
				tabNanoJIsSeparateWindow = value;
				OnPropertyChanged(nameof(TabNanoJIsSeparateWindow));
				OnPropertyChanged(nameof(TabNanoJIsSelected));
				OnPropertyChanged(nameof(TabNanoJIsVisible));
				OnPropertyChanged(nameof(TabNanoJShownInline));
				OnPropertyChanged(nameof(NanoJHeight));
				OnPropertyChanged(nameof(NanoJHorizontalSplitterHeight));
				OnPropertyChanged(nameof(TabNanoJIsChecked));
				UpdateNanoJWindowState();
			}
		}

		public int NanoJHorizontalSplitterHeight => !TabNanoJShownInline ? 0 : _NanoJHorizontalSplitterHeight;

		/// <summary>
		/// Returns 0 unless the editor is inline; the stored value is kept for when it is shown
		/// inline again.
		/// </summary>
		public int NanoJHeight {
			get => !TabNanoJShownInline ? 0 : _NanoJHeight;
			set {
				_NanoJHeight = value;
				OnPropertyChanged(nameof(NanoJHeight));
			}
		}

		public bool TabNanoJConsoleIsSelected {
			get => tabNanoJConsoleIsSelected;
			set {
				tabNanoJConsoleIsSelected = value;
				OnPropertyChanged(nameof(TabNanoJConsoleIsSelected));
			}
		}

		public bool TabHelpIsVisible {
			get => tabHelpIsVisible;
			set {
				tabHelpIsVisible = value;
				OnPropertyChanged(nameof(TabHelpIsVisible));
			}
		}

		public bool TabHelpIsSelected {
			get => tabHelpIsSelected;

			set {
				tabHelpIsSelected = value;
				OnPropertyChanged(nameof(TabHelpIsSelected));
			}
		}

		public bool IsCurrentSystemConnected {
			get => isCurrentSystemConnected;
			private set {
				isCurrentSystemConnected = value;
				OnPropertyChanged(nameof(IsCurrentSystemConnected));
			}
		}

		/// <summary>
		/// True as soon as any system of the loaded project has a device connected on any channel;
		/// false with no project. OnSystemDeviceIsConnectedAnyChanged re-raises it.
		/// </summary>
		public bool IsAnySystemConnected {
			get {
				if (ProjectService.Project is not null) {
					foreach (var system in ProjectService.Project.Systems) {
						if (system.SystemDevice.IsConnectedAny) {
							return true;
						}
					}
				}

				return false;
			}
		}

		public int HelpWidth {
			get => _helpwidth;

			set {
				_helpwidth = value;
				OnPropertyChanged(nameof(HelpWidth));
			}
		}

		/// <summary>
		/// A new command object is built on each read.
		/// </summary>
		public static RelayCommand CloseHelpCommand
			=> new RelayCommand(CloseHelp);

		public bool ExpertUserLevel
			=> _userLevelService.CurrentUserRole is UserRoles.Expert;

		public bool IsUserLevelConfigurationEnabled => ProjectService.HasProject && _userLevelService.CurrentUserRole is UserRoles.Expert;

		public bool MechanicUserLevel
			=> _userLevelService.CurrentUserRole is UserRoles.Mechanic;

		/// <summary>
		/// Exact tag comparison: a culture such as de-AT makes both language flags false.
		/// </summary>
		public bool LanguageGerman
			=> Thread.CurrentThread.CurrentUICulture.IetfLanguageTag == "de-DE";

		public bool LanguageEnglish
			=> Thread.CurrentThread.CurrentUICulture.IetfLanguageTag == "en-US";

		public bool EngineerUserLevel
			=> _userLevelService.CurrentUserRole is UserRoles.Engineer;

		/// <summary>
		/// False when there is no current system; true only when its device reports an error.
		/// </summary>
		public bool IsClearErrorVisible => ProjectService.CurrentSystem?.DeviceIsInError == true;

		/// <summary>
		/// Starts with the enum description and replaces it with the localized resource text for
		/// Expert, Engineer and Mechanic; any other role keeps its description.
		/// </summary>
		public string UserLevelText {
			get {
				var level = _userLevelService.CurrentUserRole;
				string UserLevelText = level.GetDescription();
				switch (level) {
					case UserRoles.Expert:
						UserLevelText = lanbenia.pnds.model.Properties.Resources.Expert;
						break;
					case UserRoles.Engineer:
						UserLevelText = lanbenia.pnds.model.Properties.Resources.Engineer;
						break;
					case UserRoles.Mechanic:
						UserLevelText = lanbenia.pnds.model.Properties.Resources.Mechanic;
						break;
				}
				return UserLevelText;
			}
		}

		public string TabName {
			get => tabName;
			set {
				tabName = value;
				OnPropertyChanged(nameof(TabName));
				OnPropertyChanged(nameof(HideDummyTabPage));
			}
		}

		/// <summary>
		/// The placeholder tab is hidden while TabName is empty; a change of the Project property
		/// clears TabName.
		/// </summary>
		public bool HideDummyTabPage => TabName == string.Empty;

		public string TabAttributeName {
			get => tabAttributeName;
			set {
				tabAttributeName = value;
				OnPropertyChanged(nameof(TabAttributeName));
			}
		}

		public ReadOnlyObservableCollection<IBusAdapter>? Adapters => _commService.Adapters;

		public IBusAdapter? Adapter => _commService.Adapter;

		public string WindowTitle {
			get => windowTitle;
			set {
				windowTitle = value;
				OnPropertyChanged(nameof(WindowTitle));
			}
		}

		/// <summary>
		/// Forwards the project service's flags; OnProjectServicePropertyChanged re-raises them
		/// together with the tooltip properties.
		/// </summary>
		public override bool HasErrors => ProjectService.HasErrors;

		public override bool HasWarnings => ProjectService.HasWarnings;

		/// <summary>
		/// Apart from AddControlGroupCommand and ShowDevToolsCommand, every command property from
		/// here down builds a new command each time it is read, so no command state is shared
		/// between reads.
		/// </summary>
		public RelayCommand NewProjectCommand
			=> new RelayCommand(NewProject);
		public RelayCommand OpenProjectCommand
			=> new RelayCommand(() => OpenProject(IsVisible));
		public RelayCommand SaveProjectCommand
			=> new RelayCommand(SaveProject);
		public RelayCommand SaveAsProjectCommand
			=> new RelayCommand(OnSaveAsProject);

		public RelayCommand GetParametersCommand
			=> new RelayCommand(OnGetParametersCommand);

		public RelayCommand SetParametersCommand
			=> new RelayCommand(OnSetParametersCommand);

		/// <summary>
		/// Here the async lambda becomes an async void Action: the command returns at the first
		/// await and does not track the task that follows.
		/// </summary>
		public RelayCommand SetAndStoreParametersCommand
			=> new RelayCommand(async () => await OnSetAndStoreParametersCommand());

		public RelayCommand StoreParametersCommand
			=> new RelayCommand(async () => await OnStoreParametersCommand());

		public RelayCommand StoreParametersCustomizedCommand
			=> new RelayCommand(async () => await OnStoreParametersCustomizedCommand());

		public RelayCommand RestoreFactoryDefaultsCommand
			=> new RelayCommand(async () => await OnRestoreFactoryDefaultsCommand());

		public RelayCommand RestoreFactoryDefaultsCustomizedCommand
			=> new RelayCommand(async () => await OnRestoreFactoryDefaultsCustomizedCommand());

		/// <summary>
		/// AsyncRelayCommand receives OnRestartDeviceCommand as a task-returning delegate and holds
		/// that task while it runs.
		/// </summary>
		public AsyncRelayCommand RestartDeviceCommand
			=> new AsyncRelayCommand(OnRestartDeviceCommand);

		public RelayCommand StopVmmProgrammCommand
			=> new RelayCommand(StopNanoJProgramm);

		public RelayCommand StartVmmProgrammCommand
			=> new RelayCommand(StartNanoJProgramm);

		public RelayCommand RemoveVmmCommand
			=> new RelayCommand(async () => await RemoveNanoJProgramm());

		public ICommand ClosingCommand
			=> new RelayCommand<System.ComponentModel.CancelEventArgs>(OnClosing);

		public RelayCommand LoadedCommand
			=> new RelayCommand(OnLoaded);

		public ICommand ClosedCommand
			=> new RelayCommand(OnClosed);

		public ICommand AboutCommand
			=> new RelayCommand(OnAboutCommand);

		public ICommand ViewHelpCommand
			=> new RelayCommand(OnViewHelpCommand);

		public ICommand TranslateToEnglishCommand
			=> new RelayCommand(OnTranslateToEnglish);

		public ICommand TranslateToGermanCommand
			=> new RelayCommand(OnTranslateToGerman);

		public RelayCommand StopCommand
			=> new RelayCommand(OnEmergencyStopCommand);

		public RelayCommand ClearErrorCommand
			=> new RelayCommand(OnClearErrorCommand);

		public RelayCommand SetExpertLevelCommand
			=> new RelayCommand(OnSetExpertLevelCommand);

		public RelayCommand SetEngineerLevelCommand
			=> new RelayCommand(OnSetEngineerLevelCommand);

		public RelayCommand SetMechanicLevelCommand
			=> new RelayCommand(OnSetMechanicCommand);

		public UIControlService UIControlService { get; set; }

		public RelayCommand AddMonitoringModuleCommand
			=> new RelayCommand(OnAddMonitoringModule, CanAddMonitoringModule);

		public RelayCommand IportMonitoringModuleCommand
			=> new RelayCommand(OnIportMonitoringModule, CanIportMonitoringModule);

		public RelayCommand RepairHelpIndexesCommand => new RelayCommand(RepairHelpIndexes);

		public RelayCommand ShowThemeEditorCommand => new RelayCommand(ShowThemeEditor);

		public RelayCommand ShowDevToolsCommand
			=> _showDevToolsCommand ??= new RelayCommand(ShowDevTools);

		public RelayCommand OpenUserLevelConfigurationCommand
			=> new RelayCommand(OpenUserLevelConfiguration);

		public RelayCommand AddControlGroupCommand { get; }
		public static RelayCommand ExpandAllControlsGroupsCommand
			=> new RelayCommand(OnExpandAllControlsGroupsCommand);

		public static RelayCommand CollapseAllControlsGroupsCommand
			=> new RelayCommand(OnCollapseAllControlsGroupsCommand);

		#endregion

		/// <summary>
		/// Examples: visible and detached gives active; visible, inline and selected gives active;
		/// inline but not selected, or not visible, gives inactive.
		/// </summary>
		private void SendMonitoringState()
		{
			_monitoringService.Active = TabMonitoringIsVisible && (TabMonitoringIsSeparateWindow || (TabMonitoringShownInline && TabMonitoringIsSelected));
		}

		#region Commands Region

		#region Button Commands
		/// <summary>
		/// [RelayCommand] makes the toolkit generate an OpenSettingsCommand property for this
		/// method; OpenAreaMessage calls the method directly.
		/// </summary>
		[RelayCommand]
		public void OpenSettings() => ShowSettings();

		/// <summary>
		/// Opens the settings dialog once; if it is already open, it is activated instead. The
		/// closed flag drives the tooltip and the later closing.
		/// </summary>
		private void ShowSettings() {

			var settingsVM = IocHandler.Instance.ServiceProvider.GetRequiredService<SettingsViewModel>();

			if (!_modelessDialogService.IsDialogOpen(typeof(SettingsViewModel))) {
				_modelessDialogService.Show(settingsVM, true, false, false);
				IsSettingsWindowClosed = false;
			} else {
				_modelessDialogService.ActivateWindows(typeof(SettingsViewModel));
			}
		}

		[RelayCommand]
		public void OpenNotifications() => ShowNotifications();

		private void ShowNotifications() {

			var notificationVM = IocHandler.Instance.ServiceProvider.GetRequiredService<NotificationsListViewModel>();

			if (!_modelessDialogService.IsDialogOpen(typeof(NotificationsListViewModel))) {
				_modelessDialogService.Show(notificationVM, true, false, false);
				IsNotificationsWindowClosed = false;
			} else {
				_modelessDialogService.ActivateWindows(typeof(NotificationsListViewModel));
			}
		}

		/// <summary>
		/// Same open-or-activate pattern as ShowSettings, for the guided startup dialog.
		/// </summary>
		private void ShowGuidedStartup() {
			var guidedVM = IocHandler.Instance.ServiceProvider.GetRequiredService<GuidedStartupViewModel>();

			if (!_modelessDialogService.IsDialogOpen(typeof(GuidedStartupViewModel))) {
				_modelessDialogService.Show(guidedVM, true, false, false);
				IsGuidedStartupWindowClosed = false;
			} else {
				_modelessDialogService.ActivateWindows(typeof(GuidedStartupViewModel));
			}
		}

		/// <summary>
		/// True (the window reported closing, or CloseAllSeparatedWindows reset it) restores the
		/// default tooltip and closes the dialog; false switches to the alternate tooltip.
		/// </summary>
		partial void OnIsSettingsWindowClosedChanged(bool value) {
			if (value) {
				SettingsButtonTooltip = Properties.Resources.Settings_Button_Tooltip;
				var settingsVM = IocHandler.Instance.ServiceProvider.GetRequiredService<SettingsViewModel>();
				_modelessDialogService.CloseModelessDialogs(settingsVM, null);
			} else {
				SettingsButtonTooltip = Properties.Resources.Settings_Button_Tooltip_Alt;
			}
		}

		partial void OnIsNotificationsWindowClosedChanged(bool value) {
			if (value) {
				SettingsButtonTooltip = Properties.Resources.Settings_Button_Tooltip;
				var notificationVM = IocHandler.Instance.ServiceProvider.GetRequiredService<NotificationsListViewModel>();
				_modelessDialogService.CloseModelessDialogs(notificationVM, null);
			} else {
				SettingsButtonTooltip = Properties.Resources.Settings_Button_Tooltip_Alt;
			}
		}

		partial void OnIsGuidedStartupWindowClosedChanged(bool value) {
			if (value) {
				var guidedVM = IocHandler.Instance.ServiceProvider.GetRequiredService<GuidedStartupViewModel>();
				_modelessDialogService.CloseModelessDialogs(guidedVM, null);
			}
		}
		#endregion
		/// <summary>
		/// Notices go through the deferral queue instead of straight to a dialog.
		/// </summary>
		public void Receive(GuidedStartupNoticeMessage message) => GuidedStartupNotices.Submit(message);
		/// <summary>
		/// Opening shows the guided dialog, hides the startup assistant and marks the application
		/// busy. Closing clears busy and shows the assistant again unless a project is being
		/// created or the guide came from the project tree. A tree-started guide sends
		/// GuidedStartupFromProjectTreeMessage in both cases.
		/// </summary>
		public void Receive(OpenGuidedStartupWindowMessage message) {
			if(message.IsOpened) {
				ShowGuidedStartup();
				StartUpAssistantVisible = false;
				ApplicationBusy = true;
			} else {
				ApplicationBusy = false;
				if (!message.IsCreating && !message.FromProjectTree)
					StartUpAssistantVisible = true;
			}
			if (message.FromProjectTree) {
				WeakReferenceMessenger.Default.Send(new GuidedStartupFromProjectTreeMessage());
			}
		}
		
		/// <summary>
		/// The bool notification is handled in InitMessenger, which sets TabHelpIsVisible to false;
		/// other recipients of that notification also get it.
		/// </summary>
		private static void CloseHelp() {

			WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(false, "TabHelpIsVisible"));
		}

		/// <summary>
		/// Runs only if DetachProject succeeds, that is, the adapter closed and any unsaved changes
		/// were handled; then the panels are docked and the startup assistant is shown.
		/// </summary>
		private void NewProject() {

			if (DetachProject()) {
				CloseAllSeparatedWindows();
				StartUpAssistantVisible = true;
			}
		}

		/// <summary>
		/// isMainVisible restores the previous state on cancel. Called from the startup assistant
		/// with false, a cancelled dialog keeps the main window hidden and shows the assistant
		/// again. OK loads the file, closing the current project first.
		/// </summary>
		private void OpenProject(bool isMainVisible) {
			
			if (DetachProject()) {
				CloseAllSeparatedWindows();
				IsApplicationLoading = false;
				ApplicationBusy = true;
				
				// Send returns the response filled in by the registered handler, which carries the
				// dialog result and the chosen file name.
				OpenFileDialogMessageResponse msg = WeakReferenceMessenger.Default.Send(new OpenFileDialogMessage(AppConfig.Paths.ProjectFolder, ProjectsFilter, false));
				
				IsApplicationLoading = true;

				if (msg.DialogResult == DialogResult.OK) {
					IsVisible = true;
					LoadProject(new NprjFile { FilePath = msg.FileName }, true,false);
				} else {
					IsVisible = isMainVisible;
					ApplicationBusy = false;
					StartUpAssistantVisible = !isMainVisible;
				}
			}
		}

		/// <summary>
		/// SaveAsProject appends this extension when the chosen name has a different one.
		/// </summary>
		const string ProjectFileExt = ".nprj";
		const string ProjectsFilter = "Lanbenia projects|*.nprj";

		const string strUnexpectedError = "Unexpected error";
		const string RegexProjectMatchStr = """^(0|[1-9]\d*)\.(0|[1-9]\d*)\.(0|[1-9]\d*)(?:\.(0|[1-9]\d*))?(?:-((?:0|[1-9]\d*|\d*[a-zA-Z-][0-9a-zA-Z-]*)(?:\.(?:0|[1-9]\d*|\d*[a-zA-Z-][0-9a-zA-Z-]*))*))?(?:\+([0-9a-zA-Z-]+(?:\.[0-9a-zA-Z-]+)*))?$""";

		private readonly ICommService _commService;
		private readonly IUserLevelService _userLevelService;
		private readonly IPnDService _pndService;
		private readonly IModelessDialogService _modelessDialogService;
		private readonly ProjectBusSettingsViewModel _projectBusSettingsViewModel;
		private readonly HelpViewModel _helpVM;
		private readonly AboutViewModel _aboutViewModel;
		private readonly HelpViewerViewModel _helpViewerViewModel;
		private readonly CanOpenConsoleViewModel _consoleViewModel;
		private readonly IObjectDictionaryService _objectDictionaryService;
		private readonly IMonitoringService _monitoringService;
		private readonly INanoJPrototypeService _nanoJPrototypeService;
		private RelayCommand? _showDevToolsCommand;
		private bool _isOpenCustomStore;
		private bool _isOpenCustomRestore;

		/// <summary>
		/// Copies the file to a .tmp backup before saving (a.nprj becomes a.nprj.tmp) and deletes
		/// the backup on success. On failure with a backup, the backup is restored and the user is
		/// asked whether to reload; yes reopens the restored file. Without a backup, only a warning
		/// is shown. No file name means Save As.
		/// </summary>
		private void SaveProject() {

			if (!string.IsNullOrEmpty(ProjectService.ProjectFileName)) {
				try {
					if (File.Exists(ProjectService.ProjectFileName))
						File.Copy(ProjectService.ProjectFileName, ProjectService.ProjectFileName + ".tmp", true);

					ProjectService.UpdateProjectCanBusSettings();
					ProjectService.SaveToFile(ProjectService.ProjectFileName);

					if (File.Exists(ProjectService.ProjectFileName + ".tmp"))
						File.Delete(ProjectService.ProjectFileName + ".tmp");
				}
				catch (Exception ex) {
					if (File.Exists(ProjectService.ProjectFileName + ".tmp")) {
						File.Copy(ProjectService.ProjectFileName + ".tmp", ProjectService.ProjectFileName, true);
						File.Delete(ProjectService.ProjectFileName + ".tmp");
						Log.Error(ex, Properties.Resources.MainViewModel_SaveProject_Save_project_problem);
						if(_dialogMessageService.ShowQuestion(String.Format(Properties.Resources.OdMonitorViewModel_OnDumpOdValuesCommand_Some_problem_occurred_when_trying_to_save_project___0_,ex.Message),Properties.Resources.MainViewModel_SaveProject_Save_process_error_occurred_))
							RealOpenProject(ProjectService.ProjectFileName);
					} else {
						Log.Error(ex, Properties.Resources.MainViewModel_SaveProject_Save_process_error_occurred_);
						_dialogMessageService.ShowWarning(
						String.Format(Properties.Resources.MainViewModel_SaveProject_Error_Message, ex.Message),
						Properties.Resources.MainViewModel_SaveProject_Save_process_error_occurred_);
					}
				}
			} else {
				SaveAsProject();
			}
		}

		/// <summary>
		/// Handles the Save As command.
		/// </summary>
		private void OnSaveAsProject() => SaveAsProject();

	
		/// <summary>
		/// Needs a device with firmware connection and the user's confirmation. Each item is read
		/// from the device by index and subindex, stored as its last read value, and GetParameter
		/// is called on it; then the PDO settings of IsSafeValue mapping entries without a
		/// SafeValues warning are read. Any exception stops the loop, so items read before it keep
		/// their new values.
		/// </summary>
		private void OnGetParametersCommand() {

			if (ProjectService?.CurrentSystem?.SystemDevice is not {IsConnectedFirmware: true} systemDevice)
				return;

			if (!_dialogMessageService.ShowQuestion(Properties.Resources.MainViewModel_PullParameters_Parameter_values_will_be_read_form_the_device_and_overwrites_the_current_values_in_the_project__Do_want_to_continue_, lanbenia.pnds.core.Properties.Resources.common_Get_Parameters))
				return;

			// Both lists are materialized before any device access, so the reads act on a fixed
			// set of items.
			List<IObjectDictionaryElement?> safeRead = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<lanbenia.pnds.service.comm.ISafeValuesService>(IocHandler.Instance.ServiceProvider).GetSafeValuesForReading(ProjectService.CurrentSystem).ToList();
			List<PdoMappingModuleEntry> safePdos = ProjectService.CurrentSystem.GetAllItems().OfType<PdoMappingModuleEntry>().Where(de => de.IsSafeValue && !de.HasLocalWarning(PnDWarningType.SafeValues)).ToList();
			IObjectDictionaryElement? reading = null;
			try {
				foreach (var item in safeRead) {
					reading = item;
					item!.SetLastReadValue(ProjectService.CurrentSystem.SystemDevice.ReadObject(item.Index, item.SubIndex));
					item.GetParameter();
				}

				reading = null;
				var service = IocHandler.Instance.ServiceProvider.GetRequiredService<IPdoMappingService>();
				foreach (var pdo in safePdos) {
					service.ReadPdoSettings(pdo);
				}
			}
			catch (Exception ex) {
				Serilog.Log.Logger.Error(String.Format(lanbenia.techbase.utils.StringFormat.String_Format_Message_0, ex.Message),
					String.Format(lanbenia.techbase.utils.StringFormat.String_Format_Stack_Trace_0, ex.StackTrace));
				_dialogMessageService.ShowError(
					String.Format(Properties.Resources.MainViewModel_CollectAndSendSafeValues_Unsuccessful_operation___0_, ex.Message),
					strUnexpectedError);

			}
		}

		/// <summary>
		/// Needs firmware connection and confirmation; the written values are not stored
		/// retentively, and CollectAndSendSafeValues reports its own failures.
		/// </summary>
		private void OnSetParametersCommand() {

			if (ProjectService?.CurrentSystem?.SystemDevice is not {IsConnectedFirmware: true} systemDevice)
				return;

			if (!_dialogMessageService.ShowQuestion(Properties.Resources.MainViewModel_PushParameters_Parameter_values_will_be_written_to_the_device__but_not_stored_retentively__Do_you_want_to_continue_, lanbenia.pnds.core.Properties.Resources.common_Set_Parameters))
				return;

			CollectAndSendSafeValues();
		}

		/// <summary>
		/// Runs on the thread pool: writes the values first, then stores category 1. This is why
		/// CollectAndSendSafeValues shows its dialog through Dispatcher.Invoke.
		/// </summary>
		private async Task OnSetAndStoreParametersCommand() {

			if (!_dialogMessageService.ShowQuestion(Properties.Resources.MainViewModel_StoreParameters_Parameter_values_are_written_to_the_device_and_stored_retentively__All_previously_set_parameters_are_overwritten__Do_you_want_to_continue_, lanbenia.pnds.core.Properties.Resources.common_Store_Parameters))
				return;

			await Task.Run(() => {
				StoreParameters(true, false);
			});
		}

		/// <summary>
		/// Stores category 1 without writing values first; it also runs on the thread pool.
		/// </summary>
		private async Task OnStoreParametersCommand() {

			if (!_dialogMessageService.ShowQuestion(Properties.Resources.MainViewModel_StoreParameters_Parameter_values_are_written_to_the_device_and_stored_retentively__All_previously_set_parameters_are_overwritten__Do_you_want_to_continue_, lanbenia.pnds.core.Properties.Resources.common_Store_Parameters))
				return;

			await Task.Run(() => {
				StoreParameters(false, false);
			});
		}

		/// <summary>
		/// Does nothing unless at least one category is checked; the selection popup is closed
		/// before the confirmation is shown.
		/// </summary>
		private async Task OnStoreParametersCustomizedCommand()
		{
			if (StoreCategories?.FirstOrDefault(obj => obj.Checked) is null)
				return;

			IsOpenCustomStore = false;

			if (!_dialogMessageService.ShowQuestion(Properties.Resources.MainViewModel_StoreParameters_Parameter_values_are_written_to_the_device_and_stored_retentively__All_previously_set_parameters_are_overwritten__Do_you_want_to_continue_, lanbenia.pnds.core.Properties.Resources.common_Store_Parameters))
				return;

			await Task.Run(() =>
			{
				StoreParameters(false, true);
			});
		}

		/// <summary>
		/// Without a custom selection, RestoreFactoryDefaults restores categories 1 and 6 and then
		/// restarts the controller.
		/// </summary>
		private async Task OnRestoreFactoryDefaultsCommand() {
			if (!_dialogMessageService.ShowQuestion(Properties.Resources.MainViewModel_RestoreFactoryDefaults_The_device_is_restored_to_factory_defaults__All_previously_set_parameters_get_lost__Do_you_want_to_continue_, Properties.Resources.MainViewModel_RestoreFactoryDefaults_Restore_factory_defaults))
				return;

			await RestoreFactoryDefaults(false);
		}

		/// <summary>
		/// Same check as the customized store: without a checked category nothing happens, and the
		/// popup closes before the question.
		/// </summary>
		private async Task OnRestoreFactoryDefaultsCustomizedCommand()
		{
			if (RestoreCategories?.FirstOrDefault(obj => obj.Checked) is null)
				return;

			IsOpenCustomRestore = false;

			if (!_dialogMessageService.ShowQuestion(Properties.Resources.MainViewModel_RestoreFactoryDefaults_The_device_is_restored_to_factory_defaults__All_previously_set_parameters_get_lost__Do_you_want_to_continue_, Properties.Resources.MainViewModel_RestoreFactoryDefaults_Restore_factory_defaults))
				return;

			await RestoreFactoryDefaults(true);
		}

		/// <summary>
		/// With ConfigureAwait(false), the code after the restart may continue on a pool thread.
		/// restartConfirmed becomes true after the restart and a one-second pause, or false when
		/// declined.
		/// </summary>
		private async Task OnRestartDeviceCommand() {

			if (_dialogMessageService.ShowQuestion(Properties.Resources.MainViewModel_RestartDevice_The_device_will_restart__All_unsaved_settings_will_be_lost__Do_want_to_continue_, lanbenia.pnds.core.Properties.Resources.common_Restart_Device)) {
				await OnRestartController().ConfigureAwait(false);
				await Task.Delay(1000).ConfigureAwait(false);
				restartConfirmed = true;
			} else {
				restartConfirmed = false;
			}
		}

		/// <summary>
		/// Brings the NanoJ tab forward (the handler ignores this for Mechanics) and asks the
		/// device to stop. The result arrives later through the NanoJ stopped or error events;
		/// exceptions here are only logged.
		/// </summary>
		private void StopNanoJProgramm() {

			try {
				WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(true, "TabNanoJIsSelected"));
				_nanoJPrototypeService.AddConsoleMessage(Properties.Resources.MainViewModel_StopVmmProgramm_Stopping_NanoJ_program___, NanoJConsoleMessageType.Info);
				_nanoJService.StopNanoJProgram(ProjectService.CurrentSystem.SystemDevice);
			} catch (Exception ex) {
				Serilog.Log.Error(ex, Properties.Resources.MainViewModel_StopVmmProgramm_Stopping_NanoJ_program_failed_);
			}
		}

		/// <summary>
		/// Like StopNanoJProgramm, but a failure also shows an error dialog; success is reported by
		/// OnNanoJStarted.
		/// </summary>
		private void StartNanoJProgramm() {

			try {
				WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(true, "TabNanoJIsSelected"));
				_nanoJService.RunNanoJProgram(ProjectService.CurrentSystem.SystemDevice);
			} catch (Exception ex) {
				Serilog.Log.Error(ex, Properties.Resources.MainViewModel_StartVmmProgramm_Start_NanoJ_program_fail);
				_dialogMessageService.ShowError(Properties.Resources.MainViewModel_StartVmmProgramm_NanoJ_program_start_fail__prelase_see_log_file_for_details_, "NanoJ");
			}
		}

		/// <summary>
		/// Removes the program and then restarts the controller directly, not through the Restart
		/// Device prompt. Any exception in either step prints the failure message on the NanoJ
		/// console.
		/// </summary>
		private async Task RemoveNanoJProgramm() {

			try {
				ProjectService.CurrentSystem.SystemDevice.RemoveProgramNanoJ();
				await OnRestartController();
				if (restartConfirmed) {
					_nanoJPrototypeService.AddConsoleMessage(Properties.Resources.MainViewModel_RemoveVmmProgramm_NanoJ_program_removed_, NanoJConsoleMessageType.Info);
				}
			}
			catch {
				_nanoJPrototypeService.AddConsoleMessage(Properties.Resources.MainViewModel_RemoveVmmProgramm_Remove_NanoJ_program_fail_, NanoJConsoleMessageType.Error);
			}
		}

		/// <summary>
		/// Loads the configured startup project without closing a current one. An ArgumentException
		/// (a missing file, or a null file as ArgumentNullException) hides the main window and
		/// shows the assistant; load errors inside the task are handled by LoadProject. Then the
		/// splash closes and the same notices as in ExecuteStartup are shown.
		/// </summary>
		private void OnLoaded() {

			if (AppConfig.StartupConfig != null && !string.IsNullOrEmpty(AppConfig.StartupConfig.StartupProject)) {
				try {
					LoadProject(new NprjFile { FilePath = AppConfig.StartupConfig.StartupProject },false,false);
				} catch (ArgumentException ex) {
					Log.Error(ex, "Startup project could not be loaded");
					ApplicationBusy = false;
					IsVisible = false;
					StartUpAssistantVisible = true;
				}
				_modelessDialogService.CloseWindow(typeof(SplashViewModel));
				var allMonitorState = ProjectService.CheckAllMonitors();

				if (!string.IsNullOrEmpty(allMonitorState)) {
					_dialogMessageService.ShowInfo(allMonitorState, Properties.Resources.MainViewModel_Disclaimer);
				}
				if (_documentViewerService.TriedToSetURL)
					_dialogMessageService.ShowInfo(Properties.Resources.MainViewModel_DocumentViewer_TriedToSetURL, Properties.Resources.MainViewModel_DocumentViewer_Title);
			}

			// A window title not set by a load falls back to the process application name.
			if (string.IsNullOrEmpty(WindowTitle)) {

				WindowTitle = FileSystemFunctions.GetProcessApplicationName();
			}
			
			// Released last, so guided-startup warnings appear only after the window and any
			// startup project are ready.
			GuidedStartupNotices.MarkReady();
		}

		/// <summary>
		/// Resets both closing flags once the window has closed.
		/// </summary>
		private void OnClosed() {
			_isClosing = false;
			_isCloseCalledFromAnotherVM = false;
		}

		private void OnAboutCommand() => _modelessDialogService.Show(_aboutViewModel, true, true, true);

		private void OnViewHelpCommand() => _modelessDialogService.Show(_helpViewerViewModel, true, true, true);

		/// <summary>
		/// Sets both cultures on the calling thread only, then lets TranslationSource update the
		/// bound texts and re-raises the language flags; the German variant below does the same.
		/// </summary>
		private void OnTranslateToEnglish() {

			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
			TranslationSource.Instance.UpdateCulture();

			OnPropertyChanged(nameof(LanguageGerman));
			OnPropertyChanged(nameof(LanguageEnglish));
		}

		private void OnTranslateToGerman() {

			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
			TranslationSource.Instance.UpdateCulture();

			OnPropertyChanged(nameof(LanguageGerman));
			OnPropertyChanged(nameof(LanguageEnglish));
		}

		/// <summary>
		/// Stops in this order: oscilloscope, OD monitor task, project (skipped when none), then
		/// the comm service.
		/// </summary>
		private void OnEmergencyStopCommand() {
			_oscilloscopeService.DeactivateOscilloscope();
			_odMonitorService.StopTaskInProgress();
			ProjectService.Project?.EmergencyStopActivated();
			((IEmergencyStoppable) _commService).EmergencyStopActivated();
		}

		/// <summary>
		/// A failure is only logged; the clear-error button is re-evaluated only after a successful
		/// clear.
		/// </summary>
		private void OnClearErrorCommand() {
			try {
				ProjectService.CurrentSystem.SystemDevice.ClearDeviceError();
				OnPropertyChanged(nameof(IsClearErrorVisible));
			}
			catch (Exception ex) {
				Log.Error(ex, string.Format(Properties.Resources.MainViewModel_OnClearErrorCommand_Fail_to_clear_the_error___0_, ex.Message));
			}
		}

		private void OnSetExpertLevelCommand() => _userLevelService.SetUserRole(UserRoles.Expert);

		private void OnSetEngineerLevelCommand() => _userLevelService.SetUserRole(UserRoles.Engineer);

		private void OnSetMechanicCommand() => _userLevelService.SetUserRole(UserRoles.Mechanic);

		/// <summary>
		/// Determines whether a module can be added.
		/// </summary>
		/// <returns><see langword="true"/> if a module can be added; otherwise, <see langword="false"/>.</returns>
		private bool CanAddMonitoringModule()
			=> ProjectService?.CurrentSystem is not null;

		/// <summary>
		/// Handles the event of a monitoring module being added.
		/// </summary>
		private void OnAddMonitoringModule() {

			// Marks the project changed first, then adds a monitor with the localized default name
			// to the current system.
			ProjectService.HasChanged = true;
			var system = ProjectService.CurrentSystem;
			var element = new PnDMonitoringModule();
			element.Name = Properties.Resources.MainViewModel_OnAddMonitoringModule_New_monitor;
			system.AddMonitoringModule(element);
		}

		private bool CanIportMonitoringModule()
			=> ProjectService?.CurrentSystem is not null;

		/// <summary>
		/// The file dialog starts in the ActualValuesModules subfolder of the startup path when it
		/// exists, otherwise in the startup path. The imported module gets new IDs before it is
		/// added and is then checked against the device dictionary.
		/// </summary>
		private void OnIportMonitoringModule() {

			var path = System.Windows.Forms.Application.StartupPath ?? "";
			if (Directory.Exists(path + "\\ActualValuesModules")) {
				path += "\\ActualValuesModules";
			}
			using (var openFileDialog = new OpenFileDialog {
				InitialDirectory = path,
				Filter = Properties.Resources.ActualModulesViewModel_OnExportActualValueModule_Actual_values_modules___avm
			}) {
				if (openFileDialog.ShowDialog() == DialogResult.OK) {
					var avm = ProjectService.OpenMonitoringModuleFromFile(openFileDialog.FileName);
					avm.ChangeAllIDs();
					ProjectService.CurrentSystem.AddMonitoringModule(avm);
					avm.DataEntriesToODCheck(ProjectService.CurrentSystem.SystemDevice.DeviceDictionary);
					ProjectService.HasChanged = true;
				}
			}
		}

		/// <summary>
		/// For each module entry that has a HelpIndex property, replaces its value with
		/// CreateHelpIndex(); RealOpenProject runs this after every load.
		/// </summary>
		private void RepairHelpIndexes() {

			int hit = 0;
			foreach (var me in _pndService.ProjectService.Project.ModuleEntries.ToList()
						 .Where(me => me.Properties.FirstOrDefault(p => p.Key == PropertiesType.HelpIndex.GetDescription()) is not null).ToList()) {
				var prop = me.Properties.ToList().Find(p => p.Key == PropertiesType.HelpIndex.GetDescription());
				if (prop is not null) {
					prop.Value = me.CreateHelpIndex();
					hit++;
				}
			}
		}

		private void ShowThemeEditor() => _modelessDialogService.Show(new ThemeEditorViewModel(),true, true, true);

		private static void ShowDevTools() { }

		private void OpenUserLevelConfiguration() {
			var viewModel = IocHandler.Instance.ServiceProvider.GetRequiredService<UserLevelConfigurationViewModel>();
			IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogService>().ShowDialog(viewModel);
		}

		/// <summary>
		/// Used as the CanExecute of AddControlGroupCommand, so adding a group is refused in
		/// commissioning mode.
		/// </summary>
		public bool IsAddControlGroupEnabled() => !UIControlService.IsCommisioningMode;

		/// <summary>
		/// Forwards to the module tree's command, passing this view model as the parameter.
		/// </summary>
		private void OnAddControlGroupCommand() {
			ModuleViewModel.AddControlGroupCommand.Execute(this);
		}

		private static void OnExpandAllControlsGroupsCommand() {
			WeakReferenceMessenger.Default.Send(new NotificationMessage("ExpandAllControlsGroups"));
		}

		private static void OnCollapseAllControlsGroupsCommand() {
			WeakReferenceMessenger.Default.Send(new NotificationMessage("CollapseAllControlsGroups"));
		}

		/// <summary>
		/// Builds ten store items on the index of OdAddress.StoreParameters_x1010_x00 and ten
		/// restore items on OdAddress.RestoreDefaultParameters_x1011_x00, one per table entry, with
		/// the key as subindex. For example {2, "Communication"} becomes a store item with subindex
		/// 2 labelled Store "Communication". Both lists are replaced through their setters, which
		/// raise the change.
		/// </summary>
		private void UpdateStoreRestoreCategories() {
			var storeItems = new List<OdItemWithCheckbox>();
			foreach (var category in _allowedStoreRestoreCategories) {
				var item = new OdItemWithCheckbox(
					OdAddress.StoreParameters_x1010_x00.Index,
					category.Key,
					$"Store \"{category.Value}\"");
				storeItems.Add(item);
			}

			var restoreItems = new List<OdItemWithCheckbox>();
			foreach (var category in _allowedStoreRestoreCategories) {
				var item = new OdItemWithCheckbox(
					OdAddress.RestoreDefaultParameters_x1011_x00.Index,
					category.Key,
					$"Restore \"{category.Value}\"");
				restoreItems.Add(item);
			}

				StoreCategories = storeItems.AsEnumerable();
				RestoreCategories = restoreItems.AsEnumerable();
			}

		#endregion
		#region Control Operations

		/// <summary>
		/// Clears the error list, gets the values to write and any errors from ISafeValuesService,
		/// and validates IsSafeValue PDO mappings. Any error stops it before writing: dialog,
		/// notification, error list, false. Otherwise each item is written and PDO settings follow;
		/// items that fail are reported as one conflict and marked. The rest are read back. It
		/// returns true only if nothing failed.
		/// </summary>
		private bool CollectAndSendSafeValues() {
			WeakReferenceMessenger.Default.Send(new ErrorMessage { Clear = true });
			List<IObjectDictionaryElement?> safeValues = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<lanbenia.pnds.service.comm.ISafeValuesService>(IocHandler.Instance.ServiceProvider).GetSafeValuesForWriting(ProjectService.CurrentSystem, out List<PnDError> errorList);

			foreach (PdoMappingModuleEntry module in ProjectService.CurrentSystem.ModuleEntries.OfType<PdoMappingModuleEntry>().Where(me => me.IsSafeValue)) {
				module.Validate();
				if (module.HasErrors) {
					errorList.Add(new PnDError {
						DataEntry = (DataEntryBase) module.DataEntry,
						ModuleEntry = module,
						Description = Properties.Resources.MainViewModel_CollectAndSendSafeValues_PDO_Mapping_has_errors
					});
				}
			}

			List<IObjectDictionaryElement?> listWithConflicts = new List<IObjectDictionaryElement?>();

			// With any error nothing is written: the dialog runs on the UI thread because callers
			// may be on a pool thread, then a notification, the error list and false.
			if (errorList.Count > 0) {
				Application.Current.Dispatcher.Invoke(() => {
					_dialogMessageService.ShowInfo(Properties.Resources.MainViewModel_CollectAndSendSafeValues__Marked_Parameter__Conflict_detected__Please_check_error_list_, "Collect safe values");
				});

				StringBuilder errorDetails = new StringBuilder();
				int errorCount = 1;

				// Numbers the details from 1: two errors give "Error 1- first" and "Error 2-
				// second".
				errorList.ForEach(e =>
				{
					errorDetails.AppendLine($"Error {errorCount}- {e.Description}");
					errorCount++;
				});

				_notificationService.AddMessage(new lanbenia.pnds.model.modules.notification.NotificationMessage
				{
					Title = "Device Errors",
					Content = "Device " + ProjectService.CurrentSystem.Name +
							  " has reported errors. <action>See more details</action>.",
					Action = NotificationMessageAction.NavigateToErrorList,
					Type = NotificationMessageType.Danger,
					Details = errorDetails.ToString()
				});

				WeakReferenceMessenger.Default.Send(new ErrorMessage { Errors = errorList });
				IsErrorListSelected = true;

				// add already detected conflicts to the conflict list
				foreach (PnDError error in errorList) {
					if (error is PnDConflict conflict) {
						listWithConflicts.AddRange(conflict.Errors.Select(e => e.DataEntry as IObjectDictionaryElement));
					} else {
						listWithConflicts.Add(error.DataEntry as IObjectDictionaryElement);
					}
				}

				return false;
			}

			bool retVal = true;

			// An item is a conflict if it has errors, has a local SafeValues error, or its write
			// returns false; only the rest are written through GetValueAsInt.
			try {
				foreach (var item in safeValues) {
					var errors = item!.GetErrors();
					if (errors.Count > 0) {
						listWithConflicts.Add(item);
					} else {
						int value = item.GetValueAsInt();
						if (item.HasLocalError(PnDErrorType.SafeValues) || !ProjectService.CurrentSystem.SystemDevice.WriteObjectDictionaryElement(item, value)) {
							listWithConflicts.Add(item);
						}
					}
				}

				ProjectService.CurrentSystem.ModuleEntries.OfType<PdoMappingModuleEntry>().Where(me => me.IsSafeValue).ToList()
				.ForEach(me => PdoMappingService.WritePdoSettings(me));

			if (listWithConflicts.Count > 0) {
					string message = string.Empty;
					listWithConflicts.ForEach(fe =>
					{
						message += fe.ToString() + Environment.NewLine; ;
					});

					List<PnDConflict> errors = new List<PnDConflict>();

					PnDConflict pnDConflict = new PnDConflict();
					StringBuilder errorDetails = new StringBuilder();

					foreach (var item in listWithConflicts)
					{
						// The location is taken from the first parent module entry found for the
						// item, or left empty when there is none.
						var moduleEntry = ProjectService.CurrentSystem.GetAllParents(item as DataEntryBase).ToList().Count > 0 ?
							ProjectService.CurrentSystem.GetAllParents(item as DataEntryBase).ToList()[0] :
							null;

						StringBuilder path = new StringBuilder();
						if (moduleEntry is not null)
						{
							// Walks the path backwards from the third-last element, so the last
							// two are left out. With five path elements, indices 2, 1 and 0 give
							// "n2 > n1 > n0".
							for (int i = moduleEntry.Path.Count - 3; i >= 0; i--)
							{
								var node = moduleEntry.Path[i];
								if (node is TreeDataStructute treeDataStructute)
								{
									path.Append(treeDataStructute.DataObject.Name);
								}
								else if (node is ModuleEntry moduleEntryDS)
								{
									path.Append(moduleEntryDS.DataEntry.Name);
								}

								if (i != 0)
								{
									path.Append(" > ");
								}
							}
						}
						string error = $"Marked value can't be written to {item.IndexAsHex}:{item.SubindexAsHex}. Location: {path.ToString()}";
						errorDetails.AppendLine(error);
						pnDConflict.Errors.Add(new PnDError
						{
							DataEntry = item as DataEntryBase,
							ModuleEntry = moduleEntry,
							Description = error
						});
						// Each failed item is marked with a ValidationError so that it shows as
						// failed in the project.
						item.SetError(PnDErrorType.ValidationError);
					}

					_notificationService.AddMessage(new lanbenia.pnds.model.modules.notification.NotificationMessage
					{
						Title = "Validation Confilcts",
						Content = "Device " + ProjectService.CurrentSystem.Name +
								  " has reported errors. <action>See more details</action>.",
						Action = NotificationMessageAction.NavigateToErrorList,
						Type = NotificationMessageType.Danger,
						Details = errorDetails.ToString()
					});

					IsErrorListSelected = true;

					errors.Add(pnDConflict);
					WeakReferenceMessenger.Default.Send(new ErrorMessage { Errors = [.. errors] });

					retVal = false;
				}

				// Only items written without conflict are read back; TempBitListDataEntry items
				// are skipped in the read-back.
				safeValues = safeValues.Except(listWithConflicts).ToList();
				foreach (var item in safeValues) {
					if (item is not TempBitListDataEntry) {
						item!.SetLastReadValue(ProjectService.CurrentSystem.SystemDevice.ReadObject(item.Index, item.SubIndex));
					}
				}
			}
			catch (Exception ex) {
				retVal = false;
				Serilog.Log.Logger.Error(
					String.Format(lanbenia.techbase.utils.StringFormat.String_Format_Message_0, ex.Message),
					String.Format(lanbenia.techbase.utils.StringFormat.String_Format_Stack_Trace_0, ex.StackTrace));
				_dialogMessageService.ShowError(
					String.Format(Properties.Resources.MainViewModel_CollectAndSendSafeValues_Unsuccessful_operation___0_, ex.Message),
					strUnexpectedError);
			}

			return retVal;
		}

		/// <summary>
		/// Needs firmware connection. Each category is restored, given 100 ms, then polled every
		/// 100 ms until finished or MaxTimeForRestoreCategory is reached; a timeout is logged and
		/// the next step runs. The result is the restart result only.
		/// </summary>
		private async Task<bool> RestoreFactoryDefaults(bool customized)
		{

			ISystemDevice? currentDevice = ProjectService?.CurrentSystem?.SystemDevice;

			if (currentDevice is not { IsConnectedFirmware: true })
				return false;

			UInt32 timeWaiting;

			if(customized)
			{
				// Only checked and enabled categories are restored, in list order; a category that
				// never finishes costs 100 + 30 × 100 = 3100 ms.
				var list = RestoreCategories!.Where(obj => obj.Checked && obj.Enabled);
				foreach (var category in list)
				{
					ProjectService.CurrentSystem.SystemDevice.RestoreParametersByCategory(category.SubIndex);
					await Task.Delay(100);

					timeWaiting = 0;
					while (!currentDevice.IsRestoreCommandFinished(category.SubIndex))
					{
						await Task.Delay(100);
						timeWaiting += 100;

						if (timeWaiting >= MaxTimeForRestoreCategory)
						{
							Log.Error("No signal that the restore process has been completed for category " + category.SubIndex);
							break;
						}
					}
				}	
			}
			else
			{
				// Without a custom selection, category 1 and then category 6 are restored, each
				// with the same polling and timeout.
				ProjectService.CurrentSystem.SystemDevice.RestoreParametersByCategory(1);
				await Task.Delay(100);

				timeWaiting = 0;
				while (!currentDevice.IsRestoreCommandFinished(1))
				{
					await Task.Delay(100);
					timeWaiting += 100;

					if (timeWaiting >= MaxTimeForRestoreCategory)
					{
						Log.Error("No signal that the restore process has been completed for category 0x01");
						break;
					}
				}

				ProjectService.CurrentSystem.SystemDevice.RestoreParametersByCategory(6);
				await Task.Delay(100);

				uint timeWaiting0x06 = 0;
				while (!currentDevice.IsRestoreCommandFinished(6))
				{
					await Task.Delay(100);
					timeWaiting0x06 += 100;

					if (timeWaiting0x06 >= MaxTimeForRestoreCategory)
					{
						Log.Error("No signal that the restore process has been completed for category 0x06");
						break;
					}
				}
			}

			// After the restores: a 300 ms pause, a controller restart, then a further second
			// before the result is returned.
			await Task.Delay(300);
			Serilog.Log.Information(Properties.Resources.MainViewModel_FactoryDefaults_Restarting_the_controller_____);
			
			
			var result = await OnRestartController();
			await Task.Delay(1000);
			return result;
		}

		/// <summary>
		/// Reboots on the UI dispatcher at Send priority; a failure shows an error and marks the
		/// result false, but reconnection is still tried. After 2 s the device reconnects, and the
		/// loop polls each second while the adapter is up. Past 20000 ms (about 21 polls) it marks
		/// failure, disconnects, waits 2 s, reconnects in a background task and stops polling.
		/// AutoConnect is set true in every case.
		/// </summary>
		private async Task<bool> OnRestartController() {
			bool successful = true;
			if (ProjectService?.CurrentSystem?.SystemDevice is not {} systemDevice) {
				Log.Error("No current system device is defined");
				return false;
			}
			
			await Application.Current.Dispatcher.InvokeAsync(() => {
				try {
					systemDevice.RebootAndDisconnect();
				}
				catch (Exception ex) {
					if (ex is ArgumentException) {
						_dialogMessageService.ShowError(Properties.Resources.MainViewModel_RestartController_Unable_to_restart_device, strUnexpectedError);
					} else {
						_dialogMessageService.ShowError(String.Format(Properties.Resources.MainViewModel_RestartController_Restart_device_fail___0_, ex.Message), strUnexpectedError);
					}
					successful = false;
				}
			},
			DispatcherPriority.Send);

			await Task.Delay(2000);

			try {
				var stopwatch = new Stopwatch();
				systemDevice.ConnectSync();
				// The stopwatch starts after ConnectSync returns, so the time ConnectSync takes is
				// not counted toward the 20 s limit.
				stopwatch.Restart();
				while (_commService.IsAdapterConnected && !systemDevice.IsConnectedAny) {
					await Task.Delay(1000);

					if (stopwatch.ElapsedMilliseconds > 20000) {
						successful = false;
						await Task.Run(async () => {
							systemDevice.Disconnect();
							await Task.Delay(2000);
							systemDevice.ConnectSync();
						});
						break;
					}
				}
			}
			catch (Exception ex) {
				_dialogMessageService.ShowError(String.Format(Properties.Resources.MainViewModel_RestartController_Restart_device_fail___0_, ex.Message), strUnexpectedError);
				successful = false;
			}
			Serilog.Log.Information(lanbenia.pnds.core.Properties.Resources.common_Restart_Finished);

			systemDevice.AutoConnect = true;
			
			return successful;
		}

		/// <summary>
		/// Stores the current parameters.
		/// </summary>
		private void StoreParameters(bool setBeforeStore, bool customized) {
			// Needs firmware connection. The UI service is busy for the whole run. When
			// setBeforeStore is true the values are written first, and failures there are handled
			// inside CollectAndSendSafeValues. Then either the checked and enabled categories or
			// category 1 are stored. A store exception shows an error, and the busy flag is
			// cleared in both cases.
			if (ProjectService?.CurrentSystem?.SystemDevice is not { IsConnectedFirmware: true } currentSystemDevice)
				return;

			UIControlService.IsBusy = true;

			if (setBeforeStore)
				CollectAndSendSafeValues();

			try {
				if(customized)
				{
					var list = StoreCategories!.Where(obj => obj.Checked && obj.Enabled);
					foreach (var category in list)
					{
						ProjectService.CurrentSystem.SystemDevice.StoreParametersByCategory(category.SubIndex);
					}
				}
				else
				{
					ProjectService.CurrentSystem.SystemDevice.StoreParametersByCategory(1);
				}
			} catch (Exception ex) {
				_dialogMessageService.ShowError(string.Format(Properties.Resources.MainViewModel_StoreParams_Safe_values_store_fail___0__, ex.Message), strUnexpectedError);
			}

			UIControlService.IsBusy = false;
		}

		#endregion

		/// <summary>
		/// Empty paths are ignored; any other target change refreshes the viewer's visibility
		/// state.
		/// </summary>
		private void DocumentViewerService_ChangingTarget(string filePath) {
			if (!string.IsNullOrEmpty(filePath))
				RefreshDocumentViewer();
		}

		/// <summary>
		/// The viewer counts as visible when its inline tab is selected or it is detached.
		/// </summary>
		private void RefreshDocumentViewer() {
			if (IsAllowedDocumentViewer) {
				_documentViewerService.NotifyVisibilityOfUC(_tabDocumentViewerIsSelected || _tabDocumentViewerIsSeparateWindow);
			}
		}

		/// <summary>
		/// Only status 1 counts as running; any other value counts as stopped.
		/// </summary>
		private void OnNanoJStatusChanged(NanoJStatusChangedEventArgs eventArgs) {
			IsNanoJProgramRunning = eventArgs.NanoJStatus == 1;
		}

		/// <summary>
		/// Every error marks the program stopped. Three statuses map to fixed console messages;
		/// IsInErrorState adds detail, and any other status prints nothing.
		/// </summary>
		private void OnNanoJHasError(object sender, NanoJProgramStatus e) {
			IsNanoJProgramRunning = false;
			
			switch (e) {
				case NanoJProgramStatus.NanoJProgramAlreadyRunning:
					_nanoJPrototypeService.AddConsoleMessage(Properties.Resources.MainViewModel_StartVmmProgramm_NanoJ_program_currently_runs__please_stop_it_and_then_start_again_, NanoJConsoleMessageType.Error);
					break;
				case NanoJProgramStatus.MultipleStart:
					_nanoJPrototypeService.AddConsoleMessage(Properties.Resources.MainViewModel_StartVmmProgramm_Starting_NanoJ_program_fails__please_try_again, NanoJConsoleMessageType.Error);
					break;
				case NanoJProgramStatus.UnableToStop:
					_nanoJPrototypeService.AddConsoleMessage(lanbenia.pnds.model.Properties.Resources.MainViewModel_OnNanoJHasError_Unable_to_stop_nanoJ_program__Please_try_again_, NanoJConsoleMessageType.Error);
					break;
				// A default connection state is reported as a disconnect. Otherwise the NanoJ
				// error code object is read and shown in uppercase hex with its explanation, so a
				// code of 26 prints "1Ah"; a read failure prints its message instead.
				case NanoJProgramStatus.IsInErrorState:
					// get more info about the error
					if (ProjectService.CurrentSystem.SystemDevice.ConnectionState == default(DeviceConnectionStateInfo)) {
						_nanoJPrototypeService.AddConsoleMessage("Device Error: Device Disconnected", NanoJConsoleMessageType.Error);
					} else {
						try {
							uint errorCode = (uint) ProjectService.CurrentSystem.SystemDevice.ReadObject(OdAddress.NanoJErrorCode_x2302_x00.Index, OdAddress.NanoJErrorCode_x2302_x00.SubIndex);
							var errMessage = ProjectService.CheckTheNanoJError(errorCode);
							_nanoJPrototypeService.AddConsoleMessage("Device Error: " + errorCode.ToString("X") + "h - " + errMessage, NanoJConsoleMessageType.Error);
						} catch (Exception ex) {
							_nanoJPrototypeService.AddConsoleMessage("Error when reading nanoJ error code: " + ex.Message, NanoJConsoleMessageType.Error);
						}
					}
					break;
			}
		}

		private void OnNanoJStopped(object sender, EventArgs e) {
			IsNanoJProgramRunning = false;
			_nanoJPrototypeService.AddConsoleMessage(lanbenia.pnds.model.Properties.Resources.MainViewModel_OnNanoJStopped_NanoJ_program_stopped_, NanoJConsoleMessageType.Info);
		}

		private void OnNanoJStarted(object sender, EventArgs e) {
			IsNanoJProgramRunning = true;
			_nanoJPrototypeService.AddConsoleMessage(Properties.Resources.MainViewModel_StartVmmProgramm_NanoJ_program_runs_successfully_, NanoJConsoleMessageType.Info);
		}

		#region Methods

		#region Event Handlers

		/// <summary>
		/// Walks every controls group of the properties holder and asks each UCBaseOdViewModel
		/// control to update its colors; with no groups it does nothing.
		/// </summary>
		private static void Theme_ThemeChangedEvent(object sender, EventArgs e) {

			var viewModel = IocHandler.Instance.ServiceProvider.GetRequiredService<PropertiesHolderViewModel>();
			if (viewModel.ControlsGroup == null) {
				return;
			}

			if (viewModel.ControlsGroup != null) {
				foreach (var propertiesGroupTreeViewModel in viewModel.ControlsGroup) {
					if (propertiesGroupTreeViewModel.ModuleTreeItems != null) {
						foreach (ModuleEntryTreeViewModel moduleEntryTreeViewModel in propertiesGroupTreeViewModel.ModuleTreeItems) {
							if (moduleEntryTreeViewModel.ModuleEntryControl is UCBaseOdViewModel baseOdViewModel) {
								baseOdViewModel.UpdateThemeColors();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Only changes raised by a UIControlService recompute the controls.
		/// </summary>
		public void SetEnableDisableControlsState(object sender, PropertyChangedEventArgs e) {
			if (sender is UIControlService) {
				EnableDisableControls();
			}
		}

		/// <summary>
		/// An adapter connection change is copied into the UI service. On disconnect, every complex
		/// module entry in all systems becomes non-editable and the project returns to NoActivity;
		/// on connect the project also returns to NoActivity. A change of either Adapters or
		/// Adapter re-raises Adapters.
		/// </summary>
		private void OnCommServicePropertyChanged(object sender, PropertyChangedEventArgs e) {

			switch (e.PropertyName) {
				case "IsAdapterConnected":
					UIControlService.AdapterConnected = _commService.IsAdapterConnected;
					if (!_commService.IsAdapterConnected) {
						if (ProjectService.Project is not null) {
							var systems = ProjectService.Project.Systems.AsEnumerable().ToList();
							systems.ForEach(s => { s.GetAllItems().OfType<ComplexModuleEntry>().ToList().ForEach(i => i.IsEditable = false); });
							ProjectService.Project.State = ProjectState.NoActivity;
						}
					} else {
						ProjectService.Project.State = ProjectState.NoActivity;
					}
					break;
				case "Adapters":
					OnPropertyChanged("Adapters");
					break;
				case "Adapter":
					OnPropertyChanged("Adapters");
					break;
			}
		}

		/// <summary>
		/// HasChanged adds or removes a trailing '*' on a non-empty title: "C:\p\a.nprj" becomes
		/// "C:\p\a.nprj*" and back. A project change clears TabName and drops the tree view model
		/// when no project is left. A new current system shows system settings, turns console
		/// IntelliSense off, refreshes the OD XML and rebuilds the categories.
		/// </summary>
		private void OnProjectServicePropertyChanged(object? sender, PropertyChangedEventArgs e) {

			switch (e.PropertyName) {
				case "HasChanged":
					if (!string.IsNullOrEmpty(WindowTitle)) {
						if (ProjectService.HasChanged) {
							if (WindowTitle.Last() != '*') {
								WindowTitle = $"{WindowTitle}*";
							}
						} else if (WindowTitle.Last() == '*') {
							WindowTitle = WindowTitle.Remove(WindowTitle.Length - 1);
						}
					}
					break;
				case "Project":
					TabName = string.Empty;
					if (ProjectService.Project == null) {
						ModuleViewModel = null;
					}
					break;
				case "HasErrors":
					OnPropertyChanged("HasErrors");
					OnPropertyChanged("ErrorToolTipMessage");
					break;
				case "HasWarnings":
					OnPropertyChanged("HasWarnings");
					OnPropertyChanged("WarningToolTipMessage");
					break;
				case "CurrentSystem":
					WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(ProjectService.CurrentSystem is not null, "TabSystemSettingsIsVisible"));
					if (ProjectService.CurrentSystem is not null) {
						if (_consoleViewModel.IsIntellisenseEnabled) {
							_consoleViewModel.ToggleIntellisenseCommand.Execute(null);
						}
						_objectDictionaryService.UpdateOdXml(ProjectService.CurrentSystem);
						UpdateStoreRestoreCategories();
					}
					break;
				case "BusType":
					UpdateStoreRestoreCategories();
					break;
			}
		}

		/// <summary>
		/// Ignores the event argument and reads the current system's device instead; only the
		/// current system updates IsCurrentSystemConnected, after which the monitoring list is
		/// asked to refresh.
		/// </summary>
		private void OnSystemDeviceIsConnectedAnyChanged(object sender, bool isConnectedAny) {

			var system = ProjectService.CurrentSystem;

			if (system is not null) {
				ISystemDevice systemDevice = system.SystemDevice;
				if (systemDevice is not null) {
					OnPropertyChanged(nameof(IsAnySystemConnected));
					IsCurrentSystemConnected = systemDevice.IsConnectedAny;
					WeakReferenceMessenger.Default.Send(new NotificationMessage("RefreshActualValuesListMessage"));

				}
			}
		}

		/// <summary>
		/// Any system connection state change recomputes the command flags.
		/// </summary>
		private void ProjectService_SystemConnectionStateChanged(PnDSystem? system, SystemState state) => EnableDisableControls();

		/// <summary>
		/// Checks in order. An open startup assistant with a visible main window only hides the
		/// window. Any system not in TestModus, Undefined, Disconnected or Stopped, a started
		/// oscilloscope or a busy OD monitor cancels with a warning. Unsaved changes are handled
		/// next, then CloseEverything runs and a still-connected adapter cancels. Every cancel
		/// shows the main window again.
		/// </summary>
		private void OnClosing(System.ComponentModel.CancelEventArgs args) {

			if (_modelessDialogService.IsDialogOpen(typeof(StartUpAssistantViewModel)) && IsVisible) {
				IsVisible = false;
				args.Cancel = true;
				return;
			}

			bool isTraceLogActive = false;
			if (ProjectService.Project is not null) {
				foreach (var system in ProjectService.Project.Systems) {
					if (system.State != SystemState.TestModus && system.State != SystemState.Undefined && system.State != SystemState.Disconnected
						&& system.State != SystemState.Stopped) {
						if (!IsVisible)
							IsVisible = true;
						args.Cancel = true;

						_dialogMessageService.ShowWarning(
							string.Format(Properties.Resources.MainViewModel_OnClosing_The_system__0__now_is_in__1__mode__Please_stop_the_process_and_then_exit, system.Name, system.State), "App closing");

						_isClosing = false;
						return;
					}
				}

				if (_oscilloscopeService.OscilloscopeState == OscilloscopeServiceState.Started) {
					if (!IsVisible)
						IsVisible = true;
					args.Cancel = true;
					_dialogMessageService.ShowWarning("Please stop the oscilloscope before closing the application", "App closing");
					_isClosing = false;
					return;
				}
				
				if (_odMonitorService.IsBusy) {
					if (!IsVisible)
						IsVisible = true;
					args.Cancel = true;
					_dialogMessageService.ShowWarning("Please wait the OD Monitor to finish the task", "App closing");
					_isClosing = false;
					return;
				}

				// Trace-log listening stops before the save prompt; only a Cancel answer to that
				// prompt turns it back on.
				isTraceLogActive = _traceLogService.IsListeningToNanolibLogMessages;
				if (isTraceLogActive) {
					_traceLogService.DisableNanolibListening();
				}
			}

			if (ProjectService.HasProject && ProjectService.HasChanged) {
				// With neither Save nor Save As available, only a plain exit confirmation is
				// asked; declining cancels, and both answers return here.
				if (!IsSaveProjectEnabled && !IsSaveAsProjectEnabled) {
					if (!_dialogMessageService.ShowQuestion(Properties.Resources.common_Are_You_sure_, lanbenia.pnds.core.Properties.Resources.common_Exit))
					{
						if (!IsVisible)
							IsVisible = true;
						args.Cancel = true;
					}
						
					return;
				}

				// The modal flag is raised around the Yes/No/Cancel question so the modal
				// background covers the window while it is open.
				WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(true, "ModalDialogActive"));
				var result = _dialogMessageService.ShowQuestionWithCancel(Properties.Resources.MainViewModel_OpenProject_Do_you_want_to_save_the_current_project_, Properties.Resources.MainViewModel_OpenProject_Save_before_exit);
				WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(false, "ModalDialogActive"));

				if (result == MessageBoxCustomResult.Cancel && isTraceLogActive) {
					_traceLogService.EnableNanolibListening();
				}
				switch (result) {
					case MessageBoxCustomResult.Yes:
						// Yes saves: a new project needs Save As, and a cancelled or failed Save
						// As stops the closing; an existing one is saved in place.
						if (ProjectService.IsNewProject) {
							if (!SaveAsProject()) {
								if (!IsVisible) {
									IsVisible = true;
								}
								args.Cancel = true;
								_isClosing = false;
								return;
							}
						} else {
							SaveProject();
						}
						break;
					case MessageBoxCustomResult.No:
						break;
					case MessageBoxCustomResult.Cancel:
					default:
						if (!IsVisible)
							IsVisible = true;
						args.Cancel = true;
						_isClosing = false;
						return;
				}
			}

			// Runs only once every check has passed; the adapter is checked again afterwards
			// because disconnecting can fail.
			CloseEverything();

			if (_commService.IsAdapterConnected) {
				_dialogMessageService.ShowWarning(Properties.Resources.MainViewModel_OnClosing_An_adaptor_is_still_connected_, Properties.Resources.MainViewModel_OnClosing_Window_cannot_close_);
				if (!IsVisible)
					IsVisible = true;
				args.Cancel = true;
				_isClosing = false;
			}
		}

		/// <summary>
		/// Copies the new role into the UI service, hides the NanoJ panel for Mechanics (shows it
		/// otherwise) through the messenger, and re-raises all role-derived properties.
		/// </summary>
		private void OnUserLevelPropertyChanged(object sender, PropertyChangedEventArgs e) {

			if (e.PropertyName == "CurrentUserRole") {
				
				UIControlService.CurrentUserLevel = _userLevelService.CurrentUserRole;
				if (MechanicUserLevel) {
					WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(false, "TabNanoJIsVisible"));
				} else {
					WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(true, "TabNanoJIsVisible"));
				}
				
				OnPropertyChanged(nameof(ExpertUserLevel));
				OnPropertyChanged(nameof(EngineerUserLevel));
				OnPropertyChanged(nameof(MechanicUserLevel));
				OnPropertyChanged(nameof(UserLevelText));
				OnPropertyChanged(nameof(IsNanoJAvailable));
				OnPropertyChanged(nameof(IsUserLevelConfigurationEnabled));
			}
		}

		#endregion

		private bool _isClosing { get; set; }

		/// <summary>
		/// Initializes the command messaging.
		/// </summary>
		private void InitMessenger() {
			// Tab captions arrive as string notifications keyed by the property name.
			WeakReferenceMessenger.Default.Register<NotificationMessage<string>>(this,(recipient, message) => {
				switch (message.Notification) {
					case "TabName":
						TabName = message.Content;
						break;
					case "TabAttributeName":
						TabAttributeName = message.Content;
						break;
					case "TabBusSettingsName":
						TabBusSettingsName = message.Content;
						break;
					case "TabSystemSettingsName":
						TabSystemSettingsName = message.Content;
						break;
				}
			});

			// Each bool notification name maps to the setter of the same name, so the other view
			// models drive the tabs. NanoJ selection is ignored for Mechanics, and NanoJ detach
			// and check messages are ignored while _closingNanoJWindow is set.
			WeakReferenceMessenger.Default.Register<NotificationMessage<bool>>(this,(recipient, message) => {

				switch (message.Notification) {
					case "ApplicationBusy":
						ApplicationBusy = message.Content;
						break;
					case "TabControlsVisible":
						TabControlsVisible = message.Content;
						break;
					case "TabControlsIsSelected":
						TabControlsIsSelected = message.Content;
						break;
					case "TabAttributesIsVisible":
						TabAttributesIsVisible = message.Content;
						break;
					case "TabBusSettingsIsVisible":
						TabBusSettingsIsVisible = message.Content;
						break;
					case "TabSystemSettingsIsVisible":
						TabSystemSettingsIsVisible = message.Content;
						break;
					case "TabOscilloscopeIsVisible":
						TabOscilloscopeIsVisible = message.Content;
						break;
					case "TabOscilloscopeIsSeparateWindow":
						TabOscilloscopeIsSeparateWindow = message.Content;
						break;
					case "TabDocumentViewerIsChecked":
						TabDocumentViewerIsChecked = message.Content;
						break;
					case "TabDocumentViewerIsSeparateWindow":
						TabDocumentViewerIsSeparateWindow = message.Content;
						break;
					case "TabConfigurationIsSelected":
						TabConfigurationIsSelected = message.Content;
						break;
					case "TabHistoryIsSelected":
						TabHistoryIsSelected = message.Content;
						break;
					case "TabNanoJIsSelected":
						if (_userLevelService.CurrentUserRole != UserRoles.Mechanic) {
							TabNanoJIsSelected = message.Content;
						}
						break;
					case "TabNanoJIsVisible":
						TabNanoJIsVisible = message.Content;
						break;
					case "TabNanoJIsSeparateWindow":
						if (!_closingNanoJWindow)
							TabNanoJIsSeparateWindow = message.Content;
						break;
					case "TabNanoJIsChecked":
						if (!_closingNanoJWindow)
							TabNanoJIsChecked = message.Content;
						break;
					case "TabPropertiesIsSelected":
						TabPropertiesIsSelected = message.Content;
						break;
					case "TabMonitoringIsVisible":
						TabMonitoringIsVisible = message.Content;
						break;
					case "TabMonitoringIsSeparateWindow":
						TabMonitoringIsSeparateWindow = message.Content;
						break;
					case "TabMonitoringIsChecked":
						TabMonitoringIsChecked = message.Content;
						break;
					case "TabNanoJConsoleIsSelected":
						TabNanoJConsoleIsSelected = message.Content;
						break;
					case "TabOdMonitorIsSelected":
						TabOdMonitorIsSelected = message.Content;
						break;
					case "TabOdMonitorIsVisible":
						TabOdMonitorIsVisible = message.Content;
						break;
					case "TabHelpIsVisible":
						TabHelpIsVisible = message.Content;
						break;
					case "TabHelpIsSelected":
						TabHelpIsSelected = message.Content;
						break;
					case "ModalDialogActive":
						ModalDialogActive = message.Content;
						break;
				}
			});

			// The status brush value of the OD XML status becomes VersionValidatedColor.
			WeakReferenceMessenger.Default.Register<NotificationMessage<OdXmlStatusMessage>>(this,(recipient, message) => {
				switch (message.Notification) {
					case "VersionValidatedColor":
						VersionValidatedColor = message.Content.StatusBrush;
						break;
				}
			});

			// CrashAndExit saves the project and then shows the log notice; EmergencyStop runs the
			// emergency stop and then shows its notice.
			WeakReferenceMessenger.Default.Register<NotificationMessage>(this, (recipient, message) => {
				switch (message.Notification) {
					case "CrashAndExit":
						SaveProject();
						_dialogMessageService.ShowInfo(Properties.Resources.SendLogs_CrashAndExit, "Emergency Stop");
						break;
					case "EmergencyStop":
						OnEmergencyStopCommand();
						_dialogMessageService.ShowInfo(Properties.Resources.SendLogs_EmergencyStop, "Emergency Stop");
						break;
				}
			});

			// Sends AccessModuleTreeViewModel as a callback so that a recipient can hand over its
			// ModuleTreeViewModel now; one sent later arrives through the registration below.
			WeakReferenceMessenger.Default.Send(new NotificationMessageAction<ModuleTreeViewModel>(string.Empty, AccessModuleTreeViewModel));

			WeakReferenceMessenger.Default.Register<NotificationMessage<ModuleTreeViewModel>>(this,
				(recipient, message) => AccessModuleTreeViewModel(message.Content));

			// Hides the assistant and creates the project; template creation can block for up to
			// about 10 s while waiting for the file, and any exception is shown as an error.
			WeakReferenceMessenger.Default.Register<CreateFromTemplateMessage>(this, (recipient, message) => {
				try {
					StartUpAssistantVisible = false;
					CreateProjectFromTemplateAndLoad(message.File, message.TemplatePath);
				} catch (Exception e) {
					_dialogMessageService.ShowError("Project could not be created.\n Error: " + e.Message + ".", strUnexpectedError);
				}
			});
			
			WeakReferenceMessenger.Default.Register<LoadProjectMessage>(this, (recipient, message) => {
				StartUpAssistantVisible = false;
				LoadProject(message.File);
			});

			WeakReferenceMessenger.Default.Register<OpenProjectMessage>(this, (recipient, message) => {
				StartUpAssistantVisible = false;
				OpenProject(false);
			});
				
			// The first message after the program closed the assistant is swallowed; otherwise the
			// main window is closed only while it is hidden.
			WeakReferenceMessenger.Default.Register<CloseMainWindowMessage>(this, (recipient, message) => {
				if (_isStartUpAssistentClosedFromMainView) {
					_isStartUpAssistentClosedFromMainView = false;
					return;
				}
				if (!IsVisible) {
					Application.Current.MainWindow!.Close();
				}
			});
		}

		/// <summary>
		/// Accesses the given ModuleTreeViewModel to register own event handlers.
		/// </summary>
		/// <param name="currentModuleTreeViewModel">The instance of the treeview.</param>
		private void AccessModuleTreeViewModel(ModuleTreeViewModel currentModuleTreeViewModel) => ModuleViewModel = currentModuleTreeViewModel;

		#region Receive Handling

		/// <summary>
		/// Each case matches the reporting window's view model type. A closed monitoring or NanoJ
		/// window unchecks its panel, a closed settings, notifications or guided window sets its
		/// closed flag, and the oscilloscope also handles Integrated.
		/// </summary>
		public void Receive(WindowStateMessage message) {
			switch (message.WindowType) {
				case Type when message.WindowType == typeof(OscilloscopeViewModel):
					if (message.State == WindowStateInformation.Closed)
						TabOscilloscopeIsVisible = false;
					// Its own window closed by the user (not hidden by the program) docks it back.
					else if (message.State == WindowStateInformation.Integrated && TabOscilloscopeIsVisible)
						TabOscilloscopeIsSeparateWindow = false;
					break;
				case Type when message.WindowType == typeof(ActualValuesViewModel):
					if (message.State == WindowStateInformation.Closed)
						TabMonitoringIsChecked = false;
					break;
				case Type when message.WindowType == typeof(PrototypeNanoJEditorViewModel):
					if (message.State == WindowStateInformation.Closed)
						TabNanoJIsChecked = false;
					break;
				case Type when message.WindowType == typeof(SettingsViewModel):
					if (message.State == WindowStateInformation.Closed)
						IsSettingsWindowClosed = true;
					break;
				case Type when message.WindowType == typeof(NotificationsListViewModel):
					if (message.State == WindowStateInformation.Closed)
						IsNotificationsWindowClosed = true;
					break;
				case Type when message.WindowType == typeof(GuidedStartupViewModel):
					if (message.State == WindowStateInformation.Closed)
						IsGuidedStartupWindowClosed = true;
					break;
			}
		}

		public void Receive(ChangePropertiesMessage message) {
			if(message.ShowSidebar)
				TabPropertiesIsSelected = true;
		}

		/// <summary>
		/// Sets the module for the editor and selects the inline NanoJ tab, unless the editor is
		/// detached; that check reads the field.
		/// </summary>
		public void Receive(LoadProjectInNanoJEditorMessage message) {
			if (message?.ModuleEntry == null) {
				return;
			}
			ProjectService.CurrentNanoJModuleEntry = message.ModuleEntry;
			if (!tabNanoJIsSeparateWindow) {
				TabNanoJIsSelected = true;
			}
		}

		/// <summary>
		/// Only sets the current NanoJ module entry; no tab changes.
		/// </summary>
		public void Receive(OpenNanoJPropertiesMessage message) {
			if (message?.ModuleEntry == null) {
				return;
			}
			ProjectService.CurrentNanoJModuleEntry = message.ModuleEntry;
		}

		/// <summary>
		/// Only the Theme setting is handled; it applies the named theme.
		/// </summary>
		public void Receive(SettingsOptionChangedMessage<string> message)
		{
			if (message.Key == SettingsOptionKeys.Theme)
			{
				Theme.ApplyTheme(message.Value);
			}
		}

		public void Receive(OpenAreaMessage message)
		{
			switch (message.Type)
			{
				case AreaType.ErrorList:
					IsErrorListSelected = true;
					break;
				case AreaType.Settings:
					OpenSettings();
					break;
				case AreaType.Notifications:
					OpenNotifications();
					break;
			}
		}

		/// <summary>
		/// A project change shows the main window and recomputes the command flags.
		/// </summary>
		public void Receive(ProjectChangedMessage message)
		{
			IsVisible = true;
			EnableDisableControls();
		}

		#endregion

		/// <summary>
		/// Project-level flags are set on every call. The device flags and the final notifications
		/// run only when a current system device exists; otherwise the previous device flags stay
		/// as they are.
		/// </summary>
		private void EnableDisableControls() {

			#region ProjectService

			IsNewProjectEnabled = UIControlService.CurrentUserLevel == UserRoles.Expert;
			IsSaveProjectEnabled = ProjectService.Project is not null && !string.IsNullOrEmpty(ProjectService.ProjectFileName);
			IsSaveAsProjectEnabled = ProjectService.IsNewProject || ProjectService.Project is not null;
			IsCloseProjectEnabled = !UIControlService.AdapterConnected && ProjectService.Project is not null;
			IsUserLevelMenuEnabled = ProjectService.Project is null || ProjectService.Project.State != ProjectState.Activity;

			if (ProjectService.CurrentSystem?.SystemDevice is not { } systemDevice)
				return;
		
			bool isConnected = systemDevice.IsConnectedFirmware;

			// Get needs firmware connection and a system neither Running nor SystemUpdating; store
			// and restore need TestModus; data access needs a defined state; NMT needs a connected
			// adapter on CAN_BUS.
			IsGetParamatersEnabled = isConnected && ProjectService.CurrentSystem.State != SystemState.Running && ProjectService.CurrentSystem.State != SystemState.SystemUpdating;
			IsSetStoreParamatersEnabled = isConnected && ProjectService.CurrentSystem.State == SystemState.TestModus;
			IsRestoreFactoryDefaultEnabled = IsSetStoreParamatersEnabled;
			CanGetDataFromDevice = isConnected && ProjectService.CurrentSystem.State != SystemState.Undefined;
			IsNMTCommandEnabled = UIControlService.AdapterConnected && _commService.SelectedBusType == BusType.CAN_BUS;
			IsConsoleVisible = ProjectService.HasProject;

			#endregion
			
			OnPropertyChanged(nameof(IsUserLevelConfigurationEnabled));
			// Raising IsBusy makes the view re-read it, which updates the busy overlay index and
			// the help view model.
			OnPropertyChanged(nameof(IsBusy));

			OnPropertyChanged(nameof(IsClearErrorVisible));
		}

		/// <summary>
		/// Disconnects first; an InvalidOperationException there aborts with false. Unsaved changes
		/// then prompt: Yes on a new project returns the Save As result (false if cancelled), Yes
		/// on an existing one saves and returns true, No returns true and Cancel false.
		/// </summary>
		private bool DetachProject() {

			if (!DisconnectAdapter()) {
				return false;
			}

			if (ProjectService.HasProject && ProjectService.HasChanged) {

				WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(true, "ModalDialogActive"));
				var result = _dialogMessageService.ShowQuestionWithCancel(Properties.Resources.MainViewModel_OpenProject_Do_you_want_to_save_the_current_project_, Properties.Resources.MainViewModel_OpenProject_Save_before_exit);
				WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(false, "ModalDialogActive"));

				switch (result) {
					case MessageBoxCustomResult.Yes:
						// if we have a new project, we must ask for the file name, and save it in the corresponding folder
						if (createdNewProject) {
							return SaveAsProject();
						}
						SaveProject();
						return true;
					case MessageBoxCustomResult.No:
						return true;
					case MessageBoxCustomResult.Cancel:
						return false;
					default:
						return true;
				}
			}

			return true;
		}

		/// <summary>
		/// Docks every panel and restores the defaults through the setters, so each one runs its
		/// Update*WindowState: separate windows closed, oscilloscope hidden, NanoJ and monitoring
		/// checked, monitoring selected, settings dialog closed.
		/// </summary>
		private void CloseAllSeparatedWindows() {
			if (IsAllowedDocumentViewer) {
				TabDocumentViewerIsSeparateWindow = false;
				TabDocumentViewerIsChecked = true;
			}
			TabOscilloscopeIsSeparateWindow = false;
			TabNanoJIsSeparateWindow = false;
			TabMonitoringIsSeparateWindow = false;
			TabOscilloscopeIsVisible = false;
			TabNanoJIsChecked = true;
			TabMonitoringIsChecked = true;
			TabMonitoringIsSelected = true;
			IsSettingsWindowClosed = true;
		}

		/// <summary>
		/// Also stops a running DHCP server, disposes the document viewer service, broadcasts
		/// CloseEverything and disconnects; the disconnect result is ignored here, and OnClosing
		/// then checks whether the adapter is still connected.
		/// </summary>
		private void CloseEverything() {
			CloseAllSeparatedWindows();

			if (_DHCPServerService.IsRunningDHCPServer) {
				_DHCPServerService.StopDHCPServer();
			}
			if (IsAllowedDocumentViewer) {
				_documentViewerService.Dispose();
			}
			WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(true, "CloseEverything"));
			DisconnectAdapter();
		}

		private bool DisconnectAdapter() {
			try {
				_pndService.CloseConnection();
				return true;
			}
			catch (InvalidOperationException ex) {
				_dialogMessageService.ShowError(ex.Message, strUnexpectedError);
				return false;
			}
		}

		/// <summary>
		/// Errors are collected only while the service reports any; otherwise an empty list is
		/// returned.
		/// </summary>
		protected override IEnumerable<PnDErrorType> GetProjectTreeErrors()
			=> ProjectService.HasErrors ? ProjectService.Project!.CollectTreeErrors() : new List<PnDErrorType>();

		protected override IEnumerable<PnDWarningType> GetProjectTreeWarnings()
			=> ProjectService.HasWarnings ? ProjectService.Project!.CollectTreeWarnings() : new List<PnDWarningType>();

		/// <summary>
		/// With no startup project configured, shows the assistant, hides the main window and shows
		/// the monitor check and document viewer notices that OnLoaded shows in the other case.
		/// </summary>
		private void ExecuteStartup() {
			if ((AppConfig.StartupConfig is null || string.IsNullOrEmpty(AppConfig.StartupConfig.StartupProject))) {
				StartUpAssistantVisible = true;
				IsVisible = false;
				var allMonitorState = ProjectService.CheckAllMonitors();

				if (!string.IsNullOrEmpty(allMonitorState)) {
					_dialogMessageService.ShowInfo(allMonitorState, Properties.Resources.MainViewModel_Disclaimer);
				}
				if (_documentViewerService.TriedToSetURL)
					_dialogMessageService.ShowInfo(Properties.Resources.MainViewModel_DocumentViewer_TriedToSetURL, Properties.Resources.MainViewModel_DocumentViewer_Title);
			}
		}

		/// <summary>
		/// Sets busy and visible before validating, so a null or missing file throws after those
		/// flags are set. After an optional close, the load runs on a pool task: a failure shows an
		/// error, brings back the assistant on the UI thread and hides the main window. Busy is
		/// cleared in both cases.
		/// </summary>
		private void LoadProject(NprjFile projectFile, bool close = true, bool newProject = false) {
			
			ApplicationBusy = true;
			IsVisible = true;

			if (projectFile is null)
				throw new ArgumentNullException(nameof(projectFile));

			if (!File.Exists(projectFile.FilePath))
				throw new ArgumentException($"FilePath does not Exist.");

			if (close) {
				CloseProject();
			}

			// RealOpenProject runs off the UI thread here; its warning dialog is marshalled
			// through WpfApplicationInvoker.
			var taskLoadProject = Task.Factory.StartNew(() => {
				try {
					RealOpenProject(projectFile.FilePath);
					IsVisible = true;
				}
				catch (Exception ex) {
					_dialogMessageService.ShowError("Project located in " + projectFile.FilePath + " could not be loaded - " + ex.Message, "Error During Load");
					Application.Current.Dispatcher.Invoke(() => {
						StartUpAssistantVisible = true;
					});
					
					IsVisible = false;
				}
				ApplicationBusy = false;
			});

			// this is called when the start up assistant is used to create a new project / parameter setting
			if (newProject) {
				// The continuation runs after success or failure alike, because the task catches
				// its own exceptions; new projects become unsaved, others are marked unchanged.
				taskLoadProject.ContinueWith(obj => NewProjectConfig(obj, projectFile));
			} else {
				taskLoadProject.ContinueWith(_ => { ProjectService.HasChanged = false; EnableDisableControls(); });
			}
		}

		/// <summary>
		/// Marks a template-loaded project as new and unsaved with no file name, so a later save
		/// goes through Save As; the name is written both to the project and to its "Project name"
		/// property.
		/// </summary>
		private void NewProjectConfig(Task obj, NprjFile file) {
			ProjectService.IsNewProject = true;
			ProjectService.ProjectFileName = string.Empty;
			ProjectService.HasChanged = true;
			ProjectService.Project.Name = file.ProjectName;
			ProjectService.Project.IsModified = true;
			foreach (var key in ProjectService.Project.Properties) {
				if (key.Key == "Project name") {
					key.Value = file.ProjectName;
				}
			}
			createdNewProject = true;
			EnableDisableControls();
		}

		/// <summary>
		/// Start layout: configuration and monitoring tabs selected, monitoring, OD monitor, NanoJ
		/// and help visible, oscilloscope hidden and docked, error list not selected.
		/// </summary>
		private void InitializeTabSettings() {
			TabConfigurationIsSelected = true;
			TabControlsIsSelected = false;
			TabAttributesIsVisible = false;
			TabBusSettingsIsVisible = false;
			TabSystemSettingsIsVisible = false;
			TabPropertiesIsSelected = false;
			TabOscilloscopeIsVisible = false;
			TabOscilloscopeIsSeparateWindow = false;
			TabMonitoringIsVisible = true;
			TabOdMonitorIsVisible = true;
			TabNanoJIsVisible = true;
			TabHelpIsVisible = true;
			TabMonitoringIsSelected = true;
			TabOdMonitorIsSelected = false;
			TabNanoJIsSelected = false;
			TabHelpIsSelected = false;
			IsErrorListSelected = false;
		}

		/// <summary>
		/// Polls up to ten times with one-second sleeps on the calling thread. A file that appears
		/// after 2.5 s ends the loop after three sleeps; after ten sleeps a still-missing file
		/// throws. The template path replaces file.FilePath before loading it as a new project.
		/// </summary>
		private void CreateProjectFromTemplateAndLoad(NprjFile file, string templatePath) {

			if (templatePath is null)
				throw new ArgumentNullException(nameof(templatePath));

			var path = templatePath;
			for (int i = 0; !File.Exists(path) && i < 10; i++) {
				Thread.Sleep(1000);
			}

			if (!File.Exists(path)) {
				throw new ArgumentException("templatePath does not Exist.");
			}

			file.FilePath = path;
			LoadProject(file, true, true);
		}

		private void CloseProject() {
			ProjectService.CloseProject();
			WeakReferenceMessenger.Default.Send(new NotificationMessage("ClearProjectTree"));
		}

		/// <summary>
		/// Loads the file, marks it as not new, sets the title to the full path and repairs help
		/// indexes. A project version that matches the pattern and, after ReduceVersion, is higher
		/// than the application version triggers a warning; the match has a 300 ms timeout. Then
		/// the migration notice.
		/// </summary>
		private void RealOpenProject(string fullProjectPath) {
			_pndService.LoadProject(fullProjectPath);
			createdNewProject = false;
			WindowTitle = fullProjectPath;
			RepairHelpIndexes();
			if (Regex.Match(ProjectService.Project.PnDVersion ?? string.Empty, RegexProjectMatchStr, RegexOptions.Compiled, TimeSpan.FromMilliseconds(300)).Success && 
				new System.Version(ProjectService.Project.PnDVersion.ReduceVersion()) > new System.Version(AppConfig.Version.ReduceVersion())) {
				WpfApplicationInvoker.Invoke(() => {
					_dialogMessageService.ShowWarning(string.Format(lanbenia.pnds.model.Properties.Resources.MainViewModel_RealOpenProject_This_project_was_created_by_newer_version_of_Plug___Drive_Studio____0___This_may_cause_incompatibility_issues_, ProjectService.Project.PnDVersion), lanbenia.pnds.model.Properties.Resources.MainViewModel_RealOpenProject_Project_incompatibility_warning);
				});
			}
			MigrationMessage();
		}

		/// <summary>
		/// Always shows the bus settings tab; for a migrated project it names the previous version,
		/// or a generic older-version text when none is stored.
		/// </summary>
		private void MigrationMessage() {
			WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(true, "TabBusSettingsIsVisible"));
			if (ProjectService.IsProjectMigrated) {
				string version = string.IsNullOrEmpty(ProjectService.Project.PnDVersion) ? Properties.Resources.MainViewModel_MigrationMessage_an_older_Plug___Drive_Studio_3_version : ProjectService.Project.PnDVersion;
				_dialogMessageService.ShowInfo(string.Format(Properties.Resources.MainViewModel_MigrationMessage_, AppConfig.Version, version, AppConfig.Version), "Project migration");
			}
		}

		/// <summary>
		/// Ensures DefaultProjectFolder, creating a Projects folder beside the executable if
		/// needed; the dialog itself starts in My Documents. A name such as "plant" is saved as
		/// "plant.nprj". On success the file name, folder, controls and title (project name, else
		/// file name) are updated and true is returned; cancel or failure returns false.
		/// </summary>
		private bool SaveAsProject() {
			if (string.IsNullOrEmpty(ProjectService.DefaultProjectFolder)) {
				string location = Path.GetDirectoryName(Environment.ProcessPath);
				string projectsFolder = Path.Combine(location, "Projects");
				ProjectService.DefaultProjectFolder = location;
				if (!Directory.Exists(projectsFolder)) {
					Directory.CreateDirectory(projectsFolder);
				}
				ProjectService.DefaultProjectFolder = projectsFolder;
			}

			using (var dialog = new SaveFileDialog()) {
				dialog.Filter = ProjectsFilter;
				dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
				dialog.FileName = ProjectService.ProjectNameAsFileName;
				dialog.CheckFileExists = false;
				// The modal background stays raised while the dialog and the save run, and is
				// lowered on every exit path.
				ModalDialogActive = true;
				if (dialog.ShowDialog() == DialogResult.OK) {
					try {
						if (Path.GetExtension(dialog.FileName) != ProjectFileExt) {
							dialog.FileName = $"{dialog.FileName}{ProjectFileExt}";
						}
						ProjectService.UpdateProjectCanBusSettings();
						ProjectService.SaveToFile(dialog.FileName);
						createdNewProject = false;
						ProjectService.ProjectFileName = dialog.FileName;
						ProjectService.DefaultProjectFolder = Path.GetDirectoryName(dialog.FileName);
						EnableDisableControls();
						WindowTitle = !string.IsNullOrEmpty(ProjectService.Project.Name)
									? ProjectService.Project.Name
									: ProjectService.ProjectFileName;
						ModalDialogActive = false;
						return true;
					} catch (IOException ex) {
						Log.Error(ex, Properties.Resources.MainViewModel_SaveProject_Fail_to_save_project);
						_dialogMessageService.ShowWarning(String.Format(Properties.Resources.OdMonitorViewModel_OnDumpOdValuesCommand_Fail_to_save_project___0_,ex.Message),"Project saving");

					} catch (Exception ex) {
						Log.Error(ex, Properties.Resources.MainViewModel_SaveProject_Save_project_problem);
						_dialogMessageService.ShowWarning(
						String.Format(Properties.Resources.MainViewModel_SaveProject_Error_Message, ex.Message),
						"Project saving");
					}
				}
				ModalDialogActive = false;
			}
			return false;
		}

		/// <summary>
		/// Opens the separate viewer window when it is checked and detached, closes it otherwise,
		/// and re-raises the four viewer properties; nothing happens when the viewer is not
		/// allowed.
		/// </summary>
		private void UpdateDocumentViewerWindowState() {
			if (IsAllowedDocumentViewer) {
				var viewModel = IocHandler.Instance.ServiceProvider.GetRequiredService<DocumentViewerViewModel>();
				if (TabDocumentViewerIsChecked && TabDocumentViewerIsSeparateWindow) {
					if (!_modelessDialogService.IsDialogOpen(typeof(DocumentViewerViewModel))) {
						_modelessDialogService.Show(viewModel, true, false, false);
					}
				} else {
					if (_modelessDialogService.IsDialogOpen(typeof(DocumentViewerViewModel))) {
						_modelessDialogService.CloseModelessDialogs(viewModel, null);
					}
				}
				OnPropertyChanged(nameof(IsAllowedDocumentViewerInlineTab));
				OnPropertyChanged(nameof(TabDocumentViewerIsSeparateWindow));
				OnPropertyChanged(nameof(TabDocumentViewerIsChecked));
				OnPropertyChanged(nameof(TabDocumentViewerIsSelected));
			}
		}

		/// <summary>
		/// The separate window is open exactly while the oscilloscope is visible and detached; the
		/// dialog service is called only when that state differs from the actual one.
		/// </summary>
		private void UpdateOscilloscopeWindowState() {
			var viewModel = IocHandler.Instance.ServiceProvider.GetRequiredService<OscilloscopeViewModel>();
			if (TabOscilloscopeIsVisible && TabOscilloscopeIsSeparateWindow) {
				if (!_modelessDialogService.IsDialogOpen(typeof(OscilloscopeViewModel))) {
					_modelessDialogService.Show(viewModel, true, false, false);
				}
			} else {
				if (_modelessDialogService.IsDialogOpen(typeof(OscilloscopeViewModel))) {
					_modelessDialogService.CloseModelessDialogs(viewModel, null);
				}
			}

		}

		/// <summary>
		/// Closes the splash first. When shown, the assistant's last Show argument depends on
		/// whether the main window is active. When hidden, it sets the flag that makes the
		/// CloseMainWindowMessage handler skip this closing.
		/// </summary>
		private void UpdateStartUpAssistantWindowState() {
			_modelessDialogService.CloseWindow(typeof(SplashViewModel));
			var viewModel = IocHandler.Instance.ServiceProvider.GetRequiredService<StartUpAssistantViewModel>();
			if (StartUpAssistantVisible == true) {

				if (!_modelessDialogService.IsDialogOpen(typeof(StartUpAssistantViewModel))) {
					if (System.Windows.Application.Current.MainWindow != null && System.Windows.Application.Current.MainWindow.IsActive) {
						_modelessDialogService.Show(viewModel, true, true, true);
					} else {
						_modelessDialogService.Show(viewModel, true, true, false);
					}
				}
			} else {
				if (_modelessDialogService.IsDialogOpen(typeof(StartUpAssistantViewModel))) {
					_isStartUpAssistentClosedFromMainView = true;
					_modelessDialogService.CloseModelessDialogs(viewModel, null);
				}
			}

		}

		/// <summary>
		/// The separate window is open only while the panel is visible, checked and detached. The
		/// selection follows: inline selects the monitoring tab, anything else selects the OD
		/// monitor tab.
		/// </summary>
		private void UpdateMonitoringWindowState() {
			var viewModel = IocHandler.Instance.ServiceProvider.GetRequiredService<ActualValuesViewModel>();
			if (TabMonitoringIsVisible && TabMonitoringIsChecked && TabMonitoringIsSeparateWindow) {
				if (!_modelessDialogService.IsDialogOpen(typeof(ActualValuesViewModel))) {
					_modelessDialogService.Show(viewModel, true, false, false);
				}
			} else {
				if (_modelessDialogService.IsDialogOpen(typeof(ActualValuesViewModel))) {
					_modelessDialogService.CloseModelessDialogs(viewModel, null);
				}
			}
			if (TabMonitoringShownInline) {
				TabMonitoringIsSelected = true;
				TabOdMonitorIsSelected = false;
			} else {
				TabMonitoringIsSelected = false;
				TabOdMonitorIsSelected = true;
			}

			OnPropertyChanged(nameof(TabMonitoringIsVisible));
			OnPropertyChanged(nameof(TabMonitoringIsSelected));
			OnPropertyChanged(nameof(TabOdMonitorIsSelected));
			OnPropertyChanged(nameof(TabMonitoringIsChecked));
			OnPropertyChanged(nameof(TabNanoJIsChecked));
		}

		/// <summary>
		/// Saves all editor files, queues the open file for reloading, and clears markers and tabs
		/// before the editor moves, then reopens the source file at the end. Between, the separate
		/// window follows visible, checked and detached, and the selection switches between the
		/// NanoJ and OD monitor tabs.
		/// </summary>
		private void UpdateNanoJWindowState() {

			WeakReferenceMessenger.Default.Send(new NanoJSaveAllFilesMessage());
			if(_nanoJPrototypeService.OpenedNanoJFile != null) {
				WeakReferenceMessenger.Default.Send(new LoadFileInCodeEditorMessage(_nanoJPrototypeService.OpenedNanoJFile));
			}
			_nanoJPrototypeService.ClearAllMarkers();
			_nanoJPrototypeService.CloseAllTabs();

			var viewModel = IocHandler.Instance.ServiceProvider.GetRequiredService<PrototypeNanoJEditorViewModel>();
			if (TabNanoJIsChecked) {
				OnPropertyChanged(nameof(TabNanoJIsSelected));
				OnPropertyChanged(nameof(TabOdMonitorIsSelected));
			}
			if (TabNanoJIsVisible && TabNanoJIsChecked && TabNanoJIsSeparateWindow) {
				if (!_modelessDialogService.IsDialogOpen(typeof(PrototypeNanoJEditorViewModel))) {
					_modelessDialogService.Show(viewModel, true, false, false);
				}
			} else {
				if (_modelessDialogService.IsDialogOpen(typeof(PrototypeNanoJEditorViewModel))) {
					// The editor's window reports its closing to dock back; closed here, it stays closed.
					_closingNanoJWindow = true;
					_modelessDialogService.CloseModelessDialogs(viewModel, null);
					_closingNanoJWindow = false;
				}
			}

			if (TabNanoJShownInline) {
				TabNanoJIsSelected = true;
				TabOdMonitorIsSelected = false;
			} else {
				TabNanoJIsSelected = false;
				TabOdMonitorIsSelected = true;
			}

			OnPropertyChanged(nameof(TabNanoJIsVisible));
			OnPropertyChanged(nameof(TabNanoJIsSelected));
			OnPropertyChanged(nameof(TabOdMonitorIsSelected));
			OnPropertyChanged(nameof(TabMonitoringIsChecked));
			OnPropertyChanged(nameof(TabNanoJIsChecked));

			if (_nanoJPrototypeService.OpenedNanoJFile != null) {
				_nanoJPrototypeService.OpenSourceFileInEditor(_nanoJPrototypeService.OpenedNanoJFile);
			}
		}
		#endregion
	}
}
