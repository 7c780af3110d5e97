/*
 * Drives an oscilloscope panel by keeping a combo list in step with the loaded project's
 * oscilloscope collection and tracking which entry is selected and which one the oscilloscope
 * service is running. It listens to the project, oscilloscope and hardware-connection services and
 * to messenger notifications. From those it raises change notifications for the state LED, the
 * button enable flags and the per-entry commands. Most updates take a snapshot of the enable flags
 * first, change state, then raise notifications only for flags that changed. Start/stop, clearing,
 * import/export of settings and CSV data export are delegated to the oscilloscope and project
 * services. Detach unhooks every subscription and disposes the combo items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.files;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.helpers;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.view.style;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.techbase.filesystem;
using lanbenia.wpfbase.dialogs;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages;
using lanbenia.wpfbase.messages.galasoft;
using lanbenia.wpfbase.utils;

namespace lanbenia.pnds.viewmodel.modules.oscilloscope;

/// <summary>
/// Acts as a detachable panel view model and as an emergency-stop target, which deactivates the
/// oscilloscope.
/// </summary>
public class OscilloscopeViewModel : BaseDetachableViewModel, IEmergencyStoppable
{
	private readonly IOscilloscopeService _oscilloscopeService;

	private readonly IMonitoringService _monitoringService;

	private readonly IPnDService _pndService;

	private readonly IProjectService _projectService;

	/// <summary>
	/// Holds one combo item per entry of the project's Oscilloscopes collection, in the same order.
	/// FillOscilloscopeComboItems builds it and OnProjectOscilloscopesCollectionChanged patches it.
	/// </summary>
	private readonly ObservableCollection<OscilloscopeComboItem> _oscilloscopeComboItems;

	/// <summary>
	/// Read-only wrapper over the combo items, exposed to the view so that only this class changes
	/// the list.
	/// </summary>
	private readonly ReadOnlyObservableCollection<OscilloscopeComboItem> _oscilloscopeComboItemsReadOnly;

	private readonly AsyncRelayCommand _toggleOscilloscopeCommand;

	private readonly RelayCommand _clearOscilloscopeCommand;

	/// <summary>
	/// Ticks once per second while the service is Ready, making UpdateStateLED flip the LED on each
	/// tick.
	/// </summary>
	private readonly DispatcherTimer _blinkStateLEDTimer;

	private readonly IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();

	/// <summary>
	/// Whether the LED shows the highlight brush; in Ready state each UpdateStateLED call inverts
	/// it.
	/// </summary>
	private bool _stateLEDOn;

	/// <summary>
	/// Cached copy of the service's active entry, kept so its PropertyChanged handler can be
	/// removed after the service switches to another entry.
	/// </summary>
	private OscilloscopeSettingsDataEntry? _activeOscilloscope;

	private OscilloscopeComboItem? _oscilloscopeComboSelectedItem;

	private OscilloscopeSettingsViewModel _oscilloscopeSelectedViewModel;

	/// <summary>
	/// The project's oscilloscope collection whose CollectionChanged is hooked; null while no
	/// project is loaded.
	/// </summary>
	private ObservableCollection<OscilloscopeSettingsDataEntry>? _oscilloscopes;

	private bool _modalDialogActive;

	/// <summary>
	/// -1 while no modal dialog is shown and 100 while one is, so the view can raise a background
	/// layer above the panel.
	/// </summary>
	private int _modalBackgroundZIndex = -1;

	/// <summary>
	/// Set between the service's Stopping and Stopped events; while true the toggle button is
	/// disabled.
	/// </summary>
	private bool _isStopping;

	/// <summary>
	/// Set between the service's Starting and Started events; while true the toggle button is
	/// disabled.
	/// </summary>
	private bool _isStarting;

	public OscilloscopeViewModel()
	{
		// The toggle command is async because ToggleOscilloscope may block on a confirmation
		// dialog and runs on a task.
		_toggleOscilloscopeCommand = new AsyncRelayCommand(ToggleOscilloscope);
		_clearOscilloscopeCommand = new RelayCommand(ClearOscilloscope);
		_blinkStateLEDTimer = new DispatcherTimer();
		_blinkStateLEDTimer.Interval = new TimeSpan(0, 0, 1);
		// Removing the handler before adding it keeps exactly one subscription; the same pattern
		// is used for every event in this class.
		_blinkStateLEDTimer.Tick -= BlinkStateLEDTimer;
		_blinkStateLEDTimer.Tick += BlinkStateLEDTimer;
		_projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
		// The project service is resolved and hooked first because ProjectChanged below reads its
		// Project.
		AssignProjectServiceEvents();
		_oscilloscopeService = IocHandler.Instance.ServiceProvider.GetRequiredService<IOscilloscopeService>();
		_monitoringService = IocHandler.Instance.ServiceProvider.GetRequiredService<IMonitoringService>();
		AssignOscilloscopeEvents();
		_pndService = IocHandler.Instance.ServiceProvider.GetRequiredService<IPnDService>();
		_pndService.HardwareConnectionStateChanged -= PnDService_HardwareConnectionStateChanged;
		_pndService.HardwareConnectionStateChanged += PnDService_HardwareConnectionStateChanged;
		// The combo collections must exist before ProjectChanged fills them.
		_oscilloscopeComboItems = new ObservableCollection<OscilloscopeComboItem>();
		_oscilloscopeComboItemsReadOnly = new ReadOnlyObservableCollection<OscilloscopeComboItem>(_oscilloscopeComboItems);
		// A project already loaded at construction produces no "Project" change notification, so
		// the combo list is filled here.
		if (_projectService.Project != null)
		{
			ProjectChanged();
		}
		// Other parts of the application announce modal dialogs through this message, which drives
		// the modal background z-index.
		WeakReferenceMessenger.Default.Register<NotificationMessage<bool>>(this, delegate(object _, NotificationMessage<bool> message)
		{
			if (message.Notification == "ModalDialogActive")
			{
				ModalDialogActive = message.Content;
			}
		});
		WeakReferenceMessenger.Default.Register<NotificationMessage>(this, delegate(object _, NotificationMessage message)
		{
			if (message.Notification == "OscilloscopeSettingsViewModel.ChannelCollection")
			{
				// When the selected entry's channel collection is replaced, the channel handlers
				// are moved from the old channels to the new ones on the UI thread.
				WpfApplicationInvoker.Invoke((Action)delegate
				{
					UnsubscribeFromSelectedOscilloscopeChannels(_oscilloscopeComboSelectedItem);
					SubscribeToSelectedOscilloscopeChannels(_oscilloscopeComboSelectedItem);
					OnPropertyChanged("OscilloscopeToggleButtonEnabled");
				});
			}
		});
		// With no project nothing is selected yet; on an empty list FirstOrDefault leaves the
		// selection null.
		if (OscilloscopeComboSelectedItem == null)
		{
			OscilloscopeComboSelectedItem = OscilloscopeComboItems.FirstOrDefault();
		}
	}

	/// <summary>
	/// Unsubscribe-then-subscribe makes repeated calls harmless: each handler stays attached
	/// exactly once.
	/// </summary>
	private void AssignProjectServiceEvents()
	{
		_projectService.PropertyChanged -= OnProjectServicePropertyChanged;
		_projectService.ProjectClosing -= ProjectService_ProjectClosing;
		_projectService.SystemConnectionStateChanged -= ProjectService_SystemConnectionStateChanged;
		_projectService.PropertyChanged += OnProjectServicePropertyChanged;
		_projectService.ProjectClosing += ProjectService_ProjectClosing;
		_projectService.SystemConnectionStateChanged += ProjectService_SystemConnectionStateChanged;
	}

	private void UnassignProjectServiceEvents()
	{
		_projectService.PropertyChanged -= OnProjectServicePropertyChanged;
		_projectService.ProjectClosing -= ProjectService_ProjectClosing;
		_projectService.SystemConnectionStateChanged -= ProjectService_SystemConnectionStateChanged;
	}

	private void AssignOscilloscopeEvents()
	{
		_oscilloscopeService.PropertyChanged -= OscilloscopeService_PropertyChanged;
		_oscilloscopeService.OscilloscopeStopping -= OnOscilloscopeStopping;
		_oscilloscopeService.OscilloscopeStopped -= OnOscilloscopeStopped;
		_oscilloscopeService.OscilloscopeStarting -= _oscilloscopeService_OscilloscopeStarting;
		_oscilloscopeService.OscilloscopeStarted -= _oscilloscopeService_OscilloscopeStarted;
		_oscilloscopeService.PropertyChanged += OscilloscopeService_PropertyChanged;
		_oscilloscopeService.OscilloscopeStopping += OnOscilloscopeStopping;
		_oscilloscopeService.OscilloscopeStopped += OnOscilloscopeStopped;
		_oscilloscopeService.OscilloscopeStarting += _oscilloscopeService_OscilloscopeStarting;
		_oscilloscopeService.OscilloscopeStarted += _oscilloscopeService_OscilloscopeStarted;
	}

	private void UnassignOscilloscopeEvents()
	{
		_oscilloscopeService.PropertyChanged -= OscilloscopeService_PropertyChanged;
		_oscilloscopeService.OscilloscopeStopping -= OnOscilloscopeStopping;
		_oscilloscopeService.OscilloscopeStopped -= OnOscilloscopeStopped;
		_oscilloscopeService.OscilloscopeStarting -= _oscilloscopeService_OscilloscopeStarting;
		_oscilloscopeService.OscilloscopeStarted -= _oscilloscopeService_OscilloscopeStarted;
	}

	/// <summary>
	/// The four start/stop handlers keep _isStarting and _isStopping in step with the service:
	/// Starting sets one, Stopping sets the other, and Started or Stopped clears both. Each then
	/// refreshes the toggle and export flags.
	/// </summary>
	private void _oscilloscopeService_OscilloscopeStarted()
	{
		_isStarting = false;
		_isStopping = false;
		OnPropertyChanged("OscilloscopeToggleButtonEnabled");
		OnPropertyChanged("CanExportOscilloscopeData");
	}

	private void OnOscilloscopeStopped()
	{
		_isStarting = false;
		_isStopping = false;
		OnPropertyChanged("OscilloscopeToggleButtonEnabled");
		OnPropertyChanged("CanExportOscilloscopeData");
	}

	private void _oscilloscopeService_OscilloscopeStarting()
	{
		_isStarting = true;
		_isStopping = false;
		OnPropertyChanged("OscilloscopeToggleButtonEnabled");
		OnPropertyChanged("CanExportOscilloscopeData");
	}

	private void OnOscilloscopeStopping()
	{
		_isStarting = false;
		_isStopping = true;
		OnPropertyChanged("OscilloscopeToggleButtonEnabled");
		OnPropertyChanged("CanExportOscilloscopeData");
	}

	/// <summary>
	/// Reacts to two service properties: "OscilloscopeState" refreshes the LED and state-dependent
	/// flags, and "ActiveOscilloscope" moves the handler to the new active entry.
	/// </summary>
	private void OscilloscopeService_PropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		string propertyName = e.PropertyName;
		if (!(propertyName == "ActiveOscilloscope"))
		{
			if (propertyName == "OscilloscopeState")
			{
				UpdateStateLED();
				OnPropertyChanged("OscilloscopeClearButtonEnabled");
				OnPropertyChanged("CanRemoveOscilloscope");
				OnPropertyChanged("CanExportOscilloscopeData");
				OnPropertyChanged("CanImportOscilloscope");
				OnPropertyChanged("CanRenameOscilloscope");
				OnPropertyChanged("CanDuplicateOscilloscope");
			}
			return;
		}
		// The enable flags are snapshotted before the swap so EndUpdateOscilloscopeComboItems
		// raises notifications only for flags whose value changes.
		bool hadActiveOscilloscope = _activeOscilloscope != null;
		bool buttonToggleEnabled = false;
		bool buttonClearEnabled = false;
		bool comboItemsEnabled = false;
		BeginUpdateOscilloscopeComboItems(ref comboItemsEnabled, ref buttonToggleEnabled, ref buttonClearEnabled);
		// The old entry's handler is removed before the field is overwritten, otherwise it could
		// not be reached again.
		if (hadActiveOscilloscope)
		{
			_activeOscilloscope.PropertyChanged -= OnActiveOscilloscopePropertyChanged;
			_activeOscilloscope = null;
			UpdateStateLED();
		}
		_activeOscilloscope = _oscilloscopeService.ActiveOscilloscope;
		bool hasActiveOscilloscope = _activeOscilloscope != null;
		if (hasActiveOscilloscope)
		{
			_activeOscilloscope.PropertyChanged -= OnActiveOscilloscopePropertyChanged;
			_activeOscilloscope.PropertyChanged += OnActiveOscilloscopePropertyChanged;
			UpdateStateLED();
		}
		// These are raised only when the state moves between no active entry and some active
		// entry. Switching directly from one entry to another does not raise
		// EndlessOscilloscopeRunning.
		if (hadActiveOscilloscope != hasActiveOscilloscope)
		{
			OnPropertyChanged("ActiveOscilloscope");
			OnPropertyChanged("EndlessOscilloscopeRunning");
		}
		EndUpdateOscilloscopeComboItems(comboItemsEnabled, buttonToggleEnabled, buttonClearEnabled);
		OnPropertyChanged("ActiveOscilloscope");
		// Monitoring is paused exactly while an oscilloscope is active and resumes when none is.
		_monitoringService.Paused = ActiveOscilloscope;
	}

	public override void HandleWindowClosing()
	{
		// Closing the detached window tells the host that the oscilloscope tab is no longer a
		// separate window and is visible again.
		WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(false, "TabOscilloscopeIsSeparateWindow"));
		WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(true, "TabOscilloscopeIsVisible"));
	}

	/// <summary>
	/// A new command instance is created on each read.
	/// </summary>
	public RelayCommand WindowClosedCommand => new RelayCommand(OnWindowClosed);

	public bool ModalDialogActive
	{
		get
		{
			return _modalDialogActive;
		}
		set
		{
			// Setting this also moves the modal background: 100 brings it to the front, -1 sends
			// it behind.
			_modalDialogActive = value;
			if (_modalDialogActive)
			{
				ModalBackgroundZIndex = 100;
			}
			else
			{
				ModalBackgroundZIndex = -1;
			}
			OnPropertyChanged("ModalDialogActive");
		}
	}

	public int ModalBackgroundZIndex
	{
		get
		{
			return _modalBackgroundZIndex;
		}
		private set
		{
			_modalBackgroundZIndex = value;
			OnPropertyChanged("ModalBackgroundZIndex");
		}
	}

	/// <summary>
	/// Any system connection change can affect the connection check behind the toggle button, so
	/// all derived flags are refreshed.
	/// </summary>
	private void ProjectService_SystemConnectionStateChanged(PnDSystem? system, SystemState state)
	{
		UpdateControlsState();
	}

	/// <summary>
	/// True while the oscilloscope service reports an active entry; NoActiveOscilloscope returns
	/// the opposite.
	/// </summary>
	public bool ActiveOscilloscope
	{
		get
		{
			if (_projectService != null)
			{
				return _oscilloscopeService.ActiveOscilloscope != null;
			}
			return false;
		}
	}

	public bool NoActiveOscilloscope
	{
		get
		{
			if (_projectService != null)
			{
				return _oscilloscopeService.ActiveOscilloscope == null;
			}
			return true;
		}
	}

	public bool SelectedOscilloscope => _oscilloscopeComboSelectedItem != null;

	public bool NoSelectedOscilloscope => _oscilloscopeComboSelectedItem == null;

	/// <summary>
	/// Returns null when nothing is selected or when the selected combo item has no entry.
	/// </summary>
	public OscilloscopeSettingsDataEntry CurrentOscilloscopeDataEntry
	{
		get
		{
			if (_oscilloscopeComboSelectedItem == null || _oscilloscopeComboSelectedItem.Oscilloscope == null)
			{
				return null;
			}
			return _oscilloscopeComboSelectedItem.Oscilloscope;
		}
	}

	public OscilloscopeSettingsViewModel CurrentOscilloscope
	{
		get
		{
			return _oscilloscopeSelectedViewModel;
		}
		private set
		{
			// The previous settings view model is detached before it is replaced, so only the
			// newest one stays attached.
			if (_oscilloscopeSelectedViewModel != null)
			{
				_oscilloscopeSelectedViewModel.Detach();
			}
			_oscilloscopeSelectedViewModel = value;
			OnPropertyChanged("CurrentOscilloscope");
		}
	}

	/// <summary>
	/// True only when an entry is active and its StopOption is Manually, meaning it records until
	/// stopped by hand.
	/// </summary>
	public bool EndlessOscilloscopeRunning
	{
		get
		{
			OscilloscopeSettingsDataEntry oscilloscopeSettingsDataEntry = _activeOscilloscope;
			if (oscilloscopeSettingsDataEntry != null)
			{
				return oscilloscopeSettingsDataEntry.StopOption == OscilloscopeStopOption.Manually;
			}
			return false;
		}
	}

	public ReadOnlyObservableCollection<OscilloscopeComboItem> OscilloscopeComboItems => _oscilloscopeComboItemsReadOnly;

	public OscilloscopeComboItem? OscilloscopeComboSelectedItem
	{
		get
		{
			return _oscilloscopeComboSelectedItem;
		}
		set
		{
			bool buttonToggleEnabled = false;
			bool buttonClearEnabled = false;
			// The old selection's channel handlers are removed before the field changes, because
			// the unsubscribe step works on the item passed in.
			UnsubscribeFromSelectedOscilloscopeChannels(_oscilloscopeComboSelectedItem);
			BeginUpdateOscilloscopeComboSelection(ref buttonToggleEnabled, ref buttonClearEnabled);
			if (_oscilloscopeComboSelectedItem != null)
			{
				_oscilloscopeComboSelectedItem.PropertyChanged -= OscilloscopeComboItem_PropertyChanged;
			}
			// SetProperty returns false when the same item is assigned again. In that case the
			// index is not saved and no selection-change comparison is made.
			if (SetProperty(ref _oscilloscopeComboSelectedItem, value, "OscilloscopeComboSelectedItem"))
			{
				EndUpdateOscilloscopeComboSelection(buttonToggleEnabled, buttonClearEnabled);
				if (_oscilloscopeComboSelectedItem != null)
				{
					_oscilloscopeComboSelectedItem.PropertyChanged += OscilloscopeComboItem_PropertyChanged;
				}
				// The position is saved in the project as a byte so it can be restored later. For
				// example, selecting the third combo item stores 2. A null value gives -1 and is
				// not stored.
				int selectedIndex = OscilloscopeComboItems.IndexOf(value);
				if (selectedIndex >= 0 && selectedIndex < OscilloscopeComboItems.Count)
				{
					_projectService.Project.SelectedOscilloscope = (byte)selectedIndex;
				}
			}
			// These steps run even when the value did not change, so a new settings view model is
			// created on every assignment.
			UpdateControlsState();
			SubscribeToSelectedOscilloscopeChannels(_oscilloscopeComboSelectedItem);
			if (_oscilloscopeComboSelectedItem?.Oscilloscope != null)
			{
				CurrentOscilloscope = new OscilloscopeSettingsViewModel(_oscilloscopeComboSelectedItem.Oscilloscope);
			}
			else
			{
				CurrentOscilloscope = null;
			}
		}
	}

	/// <summary>
	/// Hooks each channel of the entry so a change of its selected system can re-evaluate the
	/// toggle button. It also hooks the entry itself for "Siblings" changes.
	/// </summary>
	private void SubscribeToSelectedOscilloscopeChannels(OscilloscopeComboItem? selectedOscilloscopeComboItem)
	{
		if (selectedOscilloscopeComboItem?.Oscilloscope?.AllChannels != null)
		{
			foreach (OscilloscopeChannelDataEntry channel in selectedOscilloscopeComboItem.Oscilloscope.AllChannels)
			{
				channel.PropertyChanged += OscilloscopeChannelDataEntry_PropertyChanged;
			}
		}
		if (selectedOscilloscopeComboItem != null)
		{
			selectedOscilloscopeComboItem.Oscilloscope.PropertyChanged += OscilloscopeSettingsDataEntry_PropertyChanged;
		}
	}

	/// <summary>
	/// Mirror of SubscribeToSelectedOscilloscopeChannels. It must be called with the same item,
	/// while that item's AllChannels still holds the hooked channels.
	/// </summary>
	private void UnsubscribeFromSelectedOscilloscopeChannels(OscilloscopeComboItem? selectedOscilloscopeComboItem)
	{
		if (selectedOscilloscopeComboItem?.Oscilloscope?.AllChannels != null)
		{
			foreach (OscilloscopeChannelDataEntry channel in selectedOscilloscopeComboItem.Oscilloscope.AllChannels)
			{
				channel.PropertyChanged -= OscilloscopeChannelDataEntry_PropertyChanged;
			}
		}
		if (selectedOscilloscopeComboItem != null)
		{
			selectedOscilloscopeComboItem.Oscilloscope.PropertyChanged -= OscilloscopeSettingsDataEntry_PropertyChanged;
		}
	}

	private void OscilloscopeChannelDataEntry_PropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		// A channel's selected system decides whether the service sees an established connection.
		// The command state is re-queried on the UI thread because the change may come from
		// another thread.
		if (e.PropertyName == "SelectedSystemID")
		{
			WpfApplicationInvoker.Invoke((Action)delegate
			{
				_toggleOscilloscopeCommand.NotifyCanExecuteChanged();
				OnPropertyChanged("OscilloscopeToggleButtonEnabled");
			});
		}
	}

	private void OscilloscopeSettingsDataEntry_PropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		// On a "Siblings" change the channel handlers are only removed here; resubscribing is left
		// to the channel-collection notifications.
		if (e.PropertyName == "Siblings")
		{
			UnsubscribeFromSelectedOscilloscopeChannels(_oscilloscopeComboSelectedItem);
		}
	}

	private void OscilloscopeComboItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		// Collected data enables export and clearing, and a replaced channel collection needs its
		// handlers moved to the new channels.
		if (e.PropertyName == "HaveCollectedData")
		{
			OnPropertyChanged("CanExportOscilloscopeData");
			OnPropertyChanged("OscilloscopeClearButtonEnabled");
		}
		else if (e.PropertyName == "ChannelCollections")
		{
			UnsubscribeFromSelectedOscilloscopeChannels(_oscilloscopeComboSelectedItem);
			SubscribeToSelectedOscilloscopeChannels(_oscilloscopeComboSelectedItem);
		}
	}

	private void PnDService_HardwareConnectionStateChanged(object? sender, EventArgs e)
	{
		// A hardware connection change can flip IsConnectionEstablished, so the command and button
		// state are refreshed on the UI thread.
		WpfApplicationInvoker.Invoke((Action)delegate
		{
			_toggleOscilloscopeCommand.NotifyCanExecuteChanged();
			OnPropertyChanged("OscilloscopeToggleButtonEnabled");
		});
	}

	/// <summary>
	/// Raises every derived property, so the view re-reads all flags at once after a selection or
	/// connection change.
	/// </summary>
	private void UpdateControlsState()
	{
		OnPropertyChanged("OscilloscopeComboSelectedItem");
		OnPropertyChanged("CurrentOscilloscope");
		OnPropertyChanged("CanCopyOscilloscope");
		OnPropertyChanged("CanExportOscilloscope");
		OnPropertyChanged("CanImportOscilloscope");
		OnPropertyChanged("CanRenameOscilloscope");
		OnPropertyChanged("CanDuplicateOscilloscope");
		OnPropertyChanged("CanPasteOscilloscope");
		OnPropertyChanged("CanRemoveOscilloscope");
		OnPropertyChanged("CanExportOscilloscopeData");
		OnPropertyChanged("IsCurrentSystem");
		OnPropertyChanged("ActiveOscilloscope");
		OnPropertyChanged("NoActiveOscilloscope");
		OnPropertyChanged("SelectedOscilloscope");
		OnPropertyChanged("NoSelectedOscilloscope");
		OnPropertyChanged("OscilloscopeToggleButtonEnabled");
	}

	/// <summary>
	/// The combo list is usable only when it has items and no oscilloscope is active, so the
	/// selection cannot change while one runs.
	/// </summary>
	public bool OscilloscopeComboItemsEnabled
	{
		get
		{
			if (IsOscilloscopes())
			{
				return _oscilloscopeService.ActiveOscilloscope == null;
			}
			return false;
		}
	}

	public bool OscilloscopeToggleButtonEnabled
	{
		get
		{
			// Enabled when an item is selected, the service reports a connection for its entry,
			// and no start or stop is in progress.
			if (OscilloscopeComboSelectedItem != null && _oscilloscopeService.IsConnectionEstablished(OscilloscopeComboSelectedItem.Oscilloscope) && !_isStopping)
			{
				return !_isStarting;
			}
			return false;
		}
	}

	public AsyncRelayCommand ToggleOscilloscopeCommand => _toggleOscilloscopeCommand;

	public bool OscilloscopeClearButtonEnabled
	{
		get
		{
			if (_oscilloscopeService.OscilloscopeState == OscilloscopeServiceState.Running)
			{
				OscilloscopeSettingsDataEntry? activeOscilloscope = _activeOscilloscope;
				// While running, clearing is allowed unless the active oscilloscope records
				// endlessly (StopOption Manually). When no active entry is known, clearing is
				// allowed.
				if ((activeOscilloscope == null || activeOscilloscope.StopOption != OscilloscopeStopOption.Manually) ? true : false)
				{
					return true;
				}
			}
			// When not running, clearing needs only a selection. For example, state Ready with an
			// item selected gives true, and state Running with a Manually-stopped active entry
			// gives false.
			if (_oscilloscopeService.OscilloscopeState != OscilloscopeServiceState.Running && OscilloscopeComboSelectedItem != null)
			{
				return true;
			}
			return false;
		}
	}

	public RelayCommand ClearOscilloscopeCommand => _clearOscilloscopeCommand;

	public Brush StateLEDFill
	{
		get
		{
			// Uses the highlight brush when the LED is on and a shade brush when it is off.
			if (_stateLEDOn)
			{
				return GenericResources.ReferenceHighlightBrush;
			}
			return GenericResources.ReferenceShadeBrush3;
		}
	}

	/// <summary>
	/// Maps the service state to a tooltip text; any state other than Running, Ready or Activating
	/// shows the inactive text.
	/// </summary>
	public string StateLEDToolTip
	{
		get
		{
			if (_oscilloscopeService.OscilloscopeState == OscilloscopeServiceState.Running)
			{
				return Resources.OscilloscopeStateLed_Running;
			}
			if (_oscilloscopeService.OscilloscopeState == OscilloscopeServiceState.Ready)
			{
				return Resources.OscilloscopeStateLed_Ready;
			}
			if (_oscilloscopeService.OscilloscopeState == OscilloscopeServiceState.Activating)
			{
				return Resources.OscilloscopeStateLed_Activating;
			}
			return Resources.OscilloscopeStateLed_Inactive;
		}
	}

	public override void Detach()
	{
		// The timer is stopped first so no tick calls UpdateStateLED while the handlers are being
		// removed.
		_blinkStateLEDTimer.IsEnabled = false;
		_blinkStateLEDTimer.Tick -= BlinkStateLEDTimer;
		_pndService.HardwareConnectionStateChanged -= PnDService_HardwareConnectionStateChanged;
		// Leaving the panel deactivates any running oscilloscope before the handlers are removed.
		_oscilloscopeService.DeactivateOscilloscope();
		UnsubscribeFromSelectedOscilloscopeChannels(_oscilloscopeComboSelectedItem);
		if (_activeOscilloscope != null)
		{
			_activeOscilloscope.PropertyChanged -= OnActiveOscilloscopePropertyChanged;
		}
		if (_oscilloscopes != null)
		{
			_oscilloscopes.CollectionChanged -= OnProjectOscilloscopesCollectionChanged;
		}
		UnassignOscilloscopeEvents();
		UnassignProjectServiceEvents();
		// Combo items are disposed here but stay in the collection.
		foreach (OscilloscopeComboItem oscilloscopeComboItem in _oscilloscopeComboItems)
		{
			oscilloscopeComboItem.Dispose();
		}
		base.Detach();
	}

	private bool IsOscilloscopes()
	{
		return _oscilloscopeComboItems.Any();
	}

	private bool IsSelectedOscilloscope()
	{
		return _oscilloscopeComboSelectedItem != null;
	}

	/// <summary>
	/// Snapshot half of a before/after pair. Callers keep the returned flags and pass them to the
	/// matching End method after changing state.
	/// </summary>
	private void BeginUpdateOscilloscopeComboSelection(ref bool buttonToggleEnabled, ref bool buttonClearEnabled)
	{
		bool oscilloscopeToggleButtonEnabled = OscilloscopeToggleButtonEnabled;
		bool oscilloscopeClearButtonEnabled = OscilloscopeClearButtonEnabled;
		buttonToggleEnabled = oscilloscopeToggleButtonEnabled;
		buttonClearEnabled = oscilloscopeClearButtonEnabled;
	}

	private void EndUpdateOscilloscopeComboSelection(bool buttonToggleEnabledInitially, bool buttonClearEnabledInitially)
	{
		// Compares the current flags against the snapshot and raises a notification only for flags
		// that changed, always on the UI thread.
		if (OscilloscopeToggleButtonEnabled != buttonToggleEnabledInitially)
		{
			WpfApplicationInvoker.Invoke((Action)delegate
			{
				_toggleOscilloscopeCommand.NotifyCanExecuteChanged();
				OnPropertyChanged("OscilloscopeToggleButtonEnabled");
			});
		}
		if (OscilloscopeClearButtonEnabled != buttonClearEnabledInitially)
		{
			if (!Application.Current.CheckAccess())
			{
				Application.Current.Dispatcher.Invoke((Action)delegate
				{
					OnPropertyChanged("OscilloscopeClearButtonEnabled");
				});
			}
			else
			{
				OnPropertyChanged("OscilloscopeClearButtonEnabled");
			}
		}
	}

	/// <summary>
	/// Extends the selection snapshot with the combo-enabled flag for changes that affect the item
	/// list or the active entry.
	/// </summary>
	private void BeginUpdateOscilloscopeComboItems(ref bool comboEnabled, ref bool buttonToggleEnabled, ref bool buttonClearEnabled)
	{
		bool oscilloscopeComboItemsEnabled = OscilloscopeComboItemsEnabled;
		BeginUpdateOscilloscopeComboSelection(ref buttonToggleEnabled, ref buttonClearEnabled);
		comboEnabled = oscilloscopeComboItemsEnabled;
	}

	private void EndUpdateOscilloscopeComboItems(bool comboEnabledInitially, bool buttonToggleEnabledInitially, bool buttonClearEnabledInitially)
	{
		if (OscilloscopeComboItemsEnabled != comboEnabledInitially)
		{
			OnPropertyChanged("OscilloscopeComboItemsEnabled");
		}
		EndUpdateOscilloscopeComboSelection(buttonToggleEnabledInitially, buttonClearEnabledInitially);
	}

	private void ClearOscilloscopeComboItems()
	{
		// Each item is disposed through a copied list, then the collection is cleared on the UI
		// thread, because WPF-bound collections must be changed on the dispatcher thread.
		_oscilloscopeComboItems.ToList().ForEach(delegate(OscilloscopeComboItem e)
		{
			e.Dispose();
		});
		if (!Application.Current.Dispatcher.CheckAccess())
		{
			Application.Current.Dispatcher.Invoke((Action)delegate
			{
				_oscilloscopeComboItems.Clear();
			});
		}
		else
		{
			_oscilloscopeComboItems.Clear();
		}
	}

	/// <summary>
	/// Adds one combo item per project entry on the UI thread. If nothing is selected, it then
	/// restores the index saved in the project.
	/// </summary>
	private void FillOscilloscopeComboItems()
	{
		if (!Application.Current.Dispatcher.CheckAccess())
		{
			Application.Current.Dispatcher.Invoke((Action)delegate
			{
				foreach (OscilloscopeSettingsDataEntry oscilloscope in _oscilloscopes)
				{
					_oscilloscopeComboItems.Add(new OscilloscopeComboItem(oscilloscope));
				}
			});
		}
		else
		{
			foreach (OscilloscopeSettingsDataEntry oscilloscope in _oscilloscopes)
			{
				_oscilloscopeComboItems.Add(new OscilloscopeComboItem(oscilloscope));
			}
		}
		if (OscilloscopeComboSelectedItem == null)
		{
			byte selectedOscilloscope = _projectService.Project.SelectedOscilloscope;
			// An out-of-range saved index falls back to the first item. For example, a saved index
			// 3 with two items selects item 0, and an empty list selects null.
			if (selectedOscilloscope >= 0 && selectedOscilloscope < OscilloscopeComboItems.Count)
			{
				OscilloscopeComboSelectedItem = OscilloscopeComboItems[selectedOscilloscope];
			}
			else
			{
				OscilloscopeComboSelectedItem = OscilloscopeComboItems.FirstOrDefault();
			}
		}
	}

	/// <summary>
	/// Tears down the hooks of the previous project, rebuilds the combo list from the current one,
	/// and re-reads the active entry.
	/// </summary>
	private void ProjectChanged()
	{
		bool buttonToggleEnabled = false;
		bool buttonClearEnabled = false;
		bool comboItemsEnabled = false;
		// The flags are snapshotted before anything is torn down so only real changes are raised
		// at the end.
		BeginUpdateOscilloscopeComboItems(ref comboItemsEnabled, ref buttonToggleEnabled, ref buttonClearEnabled);
		if (_activeOscilloscope != null)
		{
			_activeOscilloscope.PropertyChanged -= OnActiveOscilloscopePropertyChanged;
			_activeOscilloscope = null;
			UpdateStateLED();
		}
		if (_oscilloscopes != null)
		{
			_oscilloscopes.CollectionChanged -= OnProjectOscilloscopesCollectionChanged;
			_oscilloscopes = null;
		}
		ClearOscilloscopeComboItems();
		PnDProject project = _projectService.Project;
		if (project != null)
		{
			_oscilloscopes = project.Oscilloscopes;
			FillOscilloscopeComboItems();
			// The collection is hooked only after filling, so building the list does not trigger
			// the incremental handler.
			_oscilloscopes.CollectionChanged -= OnProjectOscilloscopesCollectionChanged;
			_oscilloscopes.CollectionChanged += OnProjectOscilloscopesCollectionChanged;
			_activeOscilloscope = _oscilloscopeService.ActiveOscilloscope;
			if (_activeOscilloscope != null)
			{
				UpdateStateLED();
			}
		}
		EndUpdateOscilloscopeComboItems(comboItemsEnabled, buttonToggleEnabled, buttonClearEnabled);
	}

	/// <summary>
	/// A closing project deactivates the oscilloscope before its entries go away.
	/// </summary>
	private void ProjectService_ProjectClosing()
	{
		_oscilloscopeService.DeactivateOscilloscope();
	}

	private void OnProjectServicePropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		string propertyName = e.PropertyName;
		// A project swap rebuilds everything; a change of the current system's connection only
		// re-evaluates the toggle and clear buttons.
		if (!(propertyName == "Project"))
		{
			if (propertyName == "IsCurrentSystemConnected")
			{
				OnPropertyChanged("OscilloscopeToggleButtonEnabled");
				OnPropertyChanged("OscilloscopeClearButtonEnabled");
			}
		}
		else
		{
			ProjectChanged();
		}
	}

	/// <summary>
	/// Keeps the combo list in step with the project collection. Reset clears it, Add inserts at
	/// the reported index, and Remove disposes the matching item. Other actions leave the combo
	/// list unchanged.
	/// </summary>
	private void OnProjectOscilloscopesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		bool buttonToggleEnabled = false;
		bool buttonClearEnabled = false;
		bool comboItemsEnabled = false;
		BeginUpdateOscilloscopeComboItems(ref comboItemsEnabled, ref buttonToggleEnabled, ref buttonClearEnabled);
		switch (e.Action)
		{
		case NotifyCollectionChangedAction.Reset:
			ClearOscilloscopeComboItems();
			break;
		case NotifyCollectionChangedAction.Add:
		{
			// Inserting at NewStartingIndex and counting up keeps the combo order equal to the
			// project order when several entries are added at once.
			int insertIndex = e.NewStartingIndex;
			foreach (object newItem in e.NewItems)
			{
				_oscilloscopeComboItems.Insert(insertIndex++, new OscilloscopeComboItem(newItem as OscilloscopeSettingsDataEntry));
			}
			break;
		}
		case NotifyCollectionChangedAction.Remove:
		{
			foreach (object oldItem in e.OldItems)
			{
				OscilloscopeSettingsDataEntry oscilloscope = oldItem as OscilloscopeSettingsDataEntry;
				// Matching is by reference to the entry. First throws if no combo item wraps the
				// removed entry.
				OscilloscopeComboItem hit = _oscilloscopeComboItems.First((OscilloscopeComboItem n) => n.Oscilloscope == oscilloscope);
				_oscilloscopeComboItems.Remove(hit);
				hit.Dispose();
			}
			break;
		}
		}
		// If the selection was lost, for example after a Reset, the first remaining item is
		// selected; on an empty list this stays null.
		if (OscilloscopeComboSelectedItem == null)
		{
			OscilloscopeComboSelectedItem = OscilloscopeComboItems.FirstOrDefault();
		}
		EndUpdateOscilloscopeComboItems(comboItemsEnabled, buttonToggleEnabled, buttonClearEnabled);
	}

	private void OnSystemNamesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		if (_oscilloscopeComboItems.Count >= 1)
		{
			switch (e.Action)
			{
			case NotifyCollectionChangedAction.Add:
			case NotifyCollectionChangedAction.Replace:
			{
				_ = e.NewItems;
				break;
			}
			case NotifyCollectionChangedAction.Remove:
			{
				_ = e.OldItems;
				break;
			}
			}
		}
	}

	/// <summary>
	/// Collected data on the running entry can change whether clearing is allowed.
	/// </summary>
	private void OnActiveOscilloscopePropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == "HaveCollectedData")
		{
			OnPropertyChanged("OscilloscopeClearButtonEnabled");
		}
	}

	private void OnWindowClosed()
	{
		// Tells the host to re-integrate this panel type into the main window.
		WeakReferenceMessenger.Default.Send(new WindowStateMessage
		{
			State = WindowStateInformation.Integrated,
			WindowType = GetType()
		});
	}

	private Task ToggleOscilloscope()
	{
		// Runs on a thread-pool task so the confirmation dialog and the service call do not block
		// the command's caller.
		return Task.Factory.StartNew(delegate
		{
			// Asked only before starting. A channel counts as unconnected only when its device
			// reports IsConnectedAny false; a channel with no system gives null, which is not
			// counted. Declining the question aborts the start.
			if (NoActiveOscilloscope && OscilloscopeComboSelectedItem.Oscilloscope.ChannelDataEntries.Any((OscilloscopeChannelDataEntry activeOscilloscopeChannelDataEntry) => activeOscilloscopeChannelDataEntry.System?.SystemDevice?.IsConnectedAny == false) && !_dialogMessageService.ShowQuestion("Not all channels have connected system. Do you want to start the oscilloscope anyway?", "Not all channels connected"))
			{
				return;
			}
			// The plot viewport is reset only when starting from Inactive, so toggling from other
			// states keeps the current view.
			if (_oscilloscopeService.OscilloscopeState == OscilloscopeServiceState.Inactive)
			{
				_oscilloscopeComboSelectedItem.ResetViewPort();
			}
			// The service decides whether this call starts or stops the given entry.
			_oscilloscopeService.ToggleOscilloscope(_oscilloscopeComboSelectedItem.Oscilloscope);
			OnPropertyChanged("OscilloscopeToggleButtonEnabled");
		});
	}

	private void ClearOscilloscope()
	{
		// The command executes regardless of the button, so the same enable rule is checked again
		// here.
		if (OscilloscopeClearButtonEnabled)
		{
			_oscilloscopeService.ClearOscilloscope(_oscilloscopeComboSelectedItem?.Oscilloscope);
			OnPropertyChanged("OscilloscopeClearButtonEnabled");
			OnPropertyChanged("CanExportOscilloscopeData");
			OnPropertyChanged("CanImportOscilloscope");
			OnPropertyChanged("CanRenameOscilloscope");
			OnPropertyChanged("CanDuplicateOscilloscope");
			_oscilloscopeComboSelectedItem?.ResetViewPort();
		}
	}

	private void UpdateStateLED()
	{
		// Running keeps the LED on steadily, Ready blinks it, and any other state turns it off and
		// stops the timer.
		bool ledOn = false;
		bool blinkTimerEnabled = false;
		OscilloscopeServiceState oscilloscopeState = _oscilloscopeService.OscilloscopeState;
		OnPropertyChanged("StateLEDToolTip");
		if (oscilloscopeState == OscilloscopeServiceState.Running)
		{
			ledOn = true;
		}
		else if (oscilloscopeState == OscilloscopeServiceState.Ready)
		{
			// Each call in Ready state inverts the LED. With one tick per second, the LED is on
			// for one second and off for the next.
			ledOn = !_stateLEDOn;
			blinkTimerEnabled = true;
		}
		// StateLEDFill is raised only when the LED value actually changes.
		if (_stateLEDOn != ledOn)
		{
			_stateLEDOn = ledOn;
			OnPropertyChanged("StateLEDFill");
		}
		if (_blinkStateLEDTimer.IsEnabled != blinkTimerEnabled)
		{
			_blinkStateLEDTimer.IsEnabled = blinkTimerEnabled;
		}
	}

	private void BlinkStateLEDTimer(object? sender, EventArgs e)
	{
		UpdateStateLED();
	}

	public void EmergencyStopActivated()
	{
		_oscilloscopeService.DeactivateOscilloscope();
	}

	/// <summary>
	/// Like the other command properties below, this creates a new RelayCommand on each read.
	/// </summary>
	public RelayCommand AddOscilloscopeCommand
	{
		get
		{
			return new RelayCommand(AddOscilloscope);
		}
	}

	public RelayCommand ImportOscilloscopeCommand
	{
		get
		{
			return new RelayCommand(ImportOscilloscope);
		}
	}

	public RelayCommand PasteOscilloscopeCommand
	{
		get
		{
			return new RelayCommand(PasteOscilloscope);
		}
	}

	public RelayCommand GroupPropertiesCommand
	{
		get
		{
			return new RelayCommand(OnGroupPropertiesCommand);
		}
	}

	public RelayCommand CopyOscilloscopeCommand
	{
		get
		{
			return new RelayCommand(CopyOscilloscope);
		}
	}

	public RelayCommand ExportOscilloscopeCommand
	{
		get
		{
			return new RelayCommand(ExportOscilloscope);
		}
	}

	public RelayCommand ExportOscilloscopeDataCommand
	{
		get
		{
			return new RelayCommand(ExportOscilloscopeData);
		}
	}

	public RelayCommand RemoveOscilloscopeCommand
	{
		get
		{
			return new RelayCommand(RemoveOscilloscope);
		}
	}

	public RelayCommand DuplicateOscilloscopeCommand
	{
		get
		{
			return new RelayCommand(OnDuplicateOscilloscope);
		}
	}

	private void AddOscilloscope()
	{
		_oscilloscopeService.AddOscilloscope();
		// Selects the last combo item, which matches the new entry only when the service appended
		// it at the end.
		OscilloscopeComboSelectedItem = OscilloscopeComboItems.LastOrDefault();
	}

	private void OnDuplicateOscilloscope()
	{
		// Duplicating goes through the service clipboard: the current entry is copied, then pasted
		// as a new entry.
		_oscilloscopeService.CopyOscilloscope(CurrentOscilloscopeDataEntry);
		_oscilloscopeService.PasteOscilloscope();
		OscilloscopeComboSelectedItem = OscilloscopeComboItems.LastOrDefault();
	}

	private void PasteOscilloscope()
	{
		_oscilloscopeService.PasteOscilloscope();
		OscilloscopeComboSelectedItem = OscilloscopeComboItems.LastOrDefault();
	}

	private void OnGroupPropertiesCommand()
	{
		// After the properties dialog, a name that clashes with another entry (different ID) gets
		// the lowest free number appended.
		CurrentOscilloscope.OscilloscopePropertiesCommand.Execute(null);
		if (_oscilloscopes != null && _oscilloscopes.Where((OscilloscopeSettingsDataEntry o) => o.ID != CurrentOscilloscope.DataEntry.ID).Select((OscilloscopeSettingsDataEntry o) => o.Name).Contains(CurrentOscilloscope.DataEntry.Name))
		{
			int suffix;
			// Counts up from 1 until a free name is found. For example, renaming to "Scope" when
			// "Scope" and "Scope 1" exist elsewhere gives "Scope 2".
			for (suffix = 1; _oscilloscopes.Where((OscilloscopeSettingsDataEntry o) => o.ID != CurrentOscilloscope.DataEntry.ID).Select((OscilloscopeSettingsDataEntry o) => o.Name).Contains(CurrentOscilloscope.DataEntry.Name + " " + suffix); suffix++)
			{
			}
			CurrentOscilloscope.DataEntry.Name += " " + suffix;
		}
	}

	private void ImportOscilloscope()
	{
		// Asks for an .osc file, using "Oscilloscopes" as the starting folder argument.
		string openFileName = _projectService.GetOpenFileName("Oscilloscopes", lanbenia.pnds.service.Properties.Resources.OscilloscopeSettingsDataEntry_OscilloscopesFileType_Oscilloscope_files, "osc");
		// On success the last item is selected; on failure an error dialog is shown.
		if (_oscilloscopeService.ImportOscilloscope(openFileName))
		{
			OscilloscopeComboSelectedItem = OscilloscopeComboItems.LastOrDefault();
		}
		else
		{
			_dialogMessageService.ShowError(lanbenia.pnds.viewmodel.Properties.Resources.OscilloscopeImportFailed, lanbenia.pnds.viewmodel.Properties.Resources.ImportFailed);
		}
	}

	private void CopyOscilloscope()
	{
		_oscilloscopeService.CopyOscilloscope(CurrentOscilloscopeDataEntry);
		// A copy fills the service clipboard, so paste availability may have changed.
		OnPropertyChanged("CanPasteOscilloscope");
	}

	private void ExportOscilloscope()
	{
		// The current entry's name is offered as the default file name.
		string saveFileName = _projectService.GetSaveFileName("Oscilloscopes", lanbenia.pnds.service.Properties.Resources.OscilloscopeSettingsDataEntry_OscilloscopesFileType_Oscilloscope_files, "osc", CurrentOscilloscopeDataEntry.Name);
		_oscilloscopeService.ExportOscilloscope(CurrentOscilloscopeDataEntry, saveFileName);
	}

	private void ExportOscilloscopeData()
	{
		// Data can be exported only from a selected entry that has collected data and is not
		// running.
		if (!CanExportOscilloscopeData)
		{
			_dialogMessageService.ShowInfo("Please collect data and then stop the oscilloscope.", "Data Export");
			return;
		}
		bool exportSucceeded;
		// With one plot a single CSV is written; an empty file name means the dialog was cancelled
		// and shows no error.
		if (_oscilloscopeComboSelectedItem.ChannelCollections.Count == 1)
		{
			string filename = AskForCsvFileName();
			List<IOscilloscopePlotData> plotData = ExtractPlotData(_oscilloscopeComboSelectedItem.ChannelCollections[0]);
			exportSucceeded = _oscilloscopeService.ExportOscilloscopeData(plotData, filename);
			if (!exportSucceeded && !string.IsNullOrEmpty(filename))
			{
				_dialogMessageService.ShowError("Data export failed.", "Data Export");
			}
		}
		else
		{
			// Zero plots cannot be exported, so the user is asked to enable a channel.
			if (_oscilloscopeComboSelectedItem.ChannelCollections.Count < 2)
			{
				_dialogMessageService.ShowInfo("Please enable oscilloscope channel.", "Data Export");
				return;
			}
			exportSucceeded = true;
			string fileExtension = "zip";
			string zipFileName = AskForCsvFileName(fileExtension);
			// A cancelled dialog returns an empty name, which fails this check and aborts without
			// a message.
			if (!zipFileName.EndsWith("." + fileExtension))
			{
				return;
			}
			// Removes the four characters of ".zip". For example, "run.zip" gives stem "run",
			// which yields run_plot1.csv, run_plot2.csv, a combined run.csv and the archive
			// run.zip.
			string fileStem = zipFileName.Substring(0, zipFileName.Length - 4);
			int plotNumber = 0;
			List<string> exportedFiles = new List<string>();
			List<IOscilloscopePlotData> allPlotData = new List<IOscilloscopePlotData>();
			foreach (ReadOnlyObservableCollection<IOscilloscopeChannelViewModel> channelCollection in _oscilloscopeComboSelectedItem.ChannelCollections)
			{
				plotNumber++;
				string plotFileName = $"{fileStem}_plot{plotNumber}.csv";
				List<IOscilloscopePlotData> plotData = ExtractPlotData(channelCollection);
				// Because of the short-circuit, once one export fails the later ones are skipped,
				// but their names are still added to the list.
				exportSucceeded = exportSucceeded && _oscilloscopeService.ExportOscilloscopeData(plotData, plotFileName);
				allPlotData.AddRange(plotData);
				exportedFiles.Add(plotFileName);
			}
			// The combined CSV holds the plot data of all plots in plot order.
			string combinedFileName = fileStem + ".csv";
			exportSucceeded = exportSucceeded && _oscilloscopeService.ExportOscilloscopeData(allPlotData, combinedFileName);
			exportedFiles.Add(combinedFileName);
			if (!exportSucceeded)
			{
				_dialogMessageService.ShowError("Data export failed.", "Data Export");
				return;
			}
			// Only after every write succeeded are the files and archive name passed to
			// DataCompressing.MoveFilesInArchive.
			DataCompressing.MoveFilesInArchive(exportedFiles, fileStem + ".zip");
		}
	}

	private string AskForCsvFileName(string fileExtension = "csv")
	{
		// Only "csv" and "zip" are accepted; any other extension returns an empty name without
		// showing a dialog.
		if (fileExtension != "csv" && fileExtension != "zip")
		{
			return string.Empty;
		}
		// The default folder is "Oscilloscopes", resolved against the current working directory. A
		// remembered folder is used instead only while it still exists.
		string fullPath = Path.GetFullPath("Oscilloscopes");
		string initialDirectory = fullPath;
		RecentProjectsManagementService recentProjectsService = IocHandler.Instance.ServiceProvider.GetRequiredService<RecentProjectsManagementService>();
		string oscilloscopeCsvPath = recentProjectsService.OscilloscopeCsvPath;
		if (!string.IsNullOrEmpty(oscilloscopeCsvPath) && Directory.Exists(oscilloscopeCsvPath))
		{
			initialDirectory = oscilloscopeCsvPath;
		}
		// The suggested name is the entry name plus an underscore and a minute-precision
		// timestamp.
		string fileName = _projectService.GetSaveFileName(initialDirectory, "Comma-separated values", fileExtension, CurrentOscilloscopeDataEntry.Name + "_" + DateTime.Now.ToString("yyyyMMddHHmm"));
		if (!string.IsNullOrEmpty(fileName))
		{
			string directoryName = Path.GetDirectoryName(fileName);
			// The chosen folder is remembered unless it is the default folder, in which case the
			// stored path is cleared so the default applies next time.
			if (directoryName != fullPath)
			{
				recentProjectsService.OscilloscopeCsvPath = directoryName;
			}
			else
			{
				recentProjectsService.OscilloscopeCsvPath = string.Empty;
			}
		}
		return fileName;
	}

	/// <summary>
	/// Builds one plot-data object per channel view model, in plot order, each paired with the
	/// current entry. The cast assumes the concrete OscilloscopeChannelViewModel type.
	/// </summary>
	private List<IOscilloscopePlotData> ExtractPlotData(ReadOnlyObservableCollection<IOscilloscopeChannelViewModel> plotInOscilloscope)
	{
		List<IOscilloscopePlotData> plotData = new List<IOscilloscopePlotData>();
		foreach (IOscilloscopeChannelViewModel item in plotInOscilloscope)
		{
			OscilloscopePlotData oscilloscopePlotData = new OscilloscopePlotData((item as OscilloscopeChannelViewModel).OscilloscopeChannel, CurrentOscilloscopeDataEntry);
			plotData.Add(oscilloscopePlotData);
		}
		return plotData;
	}

	private void RemoveOscilloscope()
	{
		// After a successful removal the last remaining item is selected, or null if none remain.
		if (_oscilloscopeService.RemoveOscilloscope(CurrentOscilloscopeDataEntry))
		{
			OscilloscopeComboSelectedItem = OscilloscopeComboItems.LastOrDefault();
		}
	}

	public bool CanPasteOscilloscope => _oscilloscopeService.IsClipboardAvailable();

	public bool CanCopyOscilloscope => CurrentOscilloscope != null;

	/// <summary>
	/// An entry cannot be removed while the oscilloscope runs.
	/// </summary>
	public bool CanRemoveOscilloscope
	{
		get
		{
			if (CurrentOscilloscope != null)
			{
				return _oscilloscopeService.OscilloscopeState != OscilloscopeServiceState.Running;
			}
			return false;
		}
	}

	public bool CanExportOscilloscope => CurrentOscilloscope != null;

	public bool CanRenameOscilloscope => CurrentOscilloscope != null;

	public bool CanDuplicateOscilloscope => CurrentOscilloscope != null;

	/// <summary>
	/// Importing is blocked while the oscilloscope runs.
	/// </summary>
	public bool CanImportOscilloscope
	{
		get
		{
			return _oscilloscopeService.OscilloscopeState != OscilloscopeServiceState.Running;
		}
	}

	public bool CanExportOscilloscopeData
	{
		get
		{
			// Requires a selection, a service state other than Running, and collected data on the
			// selected item.
			if (_oscilloscopeComboSelectedItem != null && _oscilloscopeService.OscilloscopeState != OscilloscopeServiceState.Running)
			{
				return _oscilloscopeComboSelectedItem.HaveCollectedData;
			}
			return false;
		}
	}

	public bool IsCurrentSystem => _projectService?.CurrentSystem != null;
}
