/*
 * Turns the project's current system, its device and the communication adapter into display values
 * for a status view, and raises PropertyChanged so bindings re-read them. Handlers on the project,
 * comm and UI control services, and handlers attached to the current system and its device, all
 * feed a few notifier methods. SystemChanged, AdapterChanged and InterfaceChanged all end in
 * DeviceChanged, which also calls DeviceErrorStatusChanged. Most getters compute their value on
 * every read from the cached currentSystem. That cache is refreshed only when the project service
 * reports a CurrentSystem change, so device values stay empty until that notification arrives.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.device.errors;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.ui;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.services.nanolib.service.iface;
using System;
using System.ComponentModel;
using System.Linq;

namespace lanbenia.pnds.viewmodel.modules.system
{
	public class DeviceSystemInfoViewModel : ObservableRecipient
	{
		/// <summary>
		/// Values rise with severity; DeviceErrorStatus returns Error whenever the error bit is
		/// set, even if the warning bit is set too.
		/// </summary>
		public enum ErrorSeverity
		{
			Success = 0,
			Warning = 1,
			Error = 2
		}

		/// <summary>
		/// PatternNotApplicable covers both a device that is not connected and an empty or blank
		/// compatibility filter.
		/// </summary>
		public enum PatternMatch
		{
			PatternNotApplicable = 0,
			PatternMismatch = 1,
			PatternMatching = 2,
		}

		private readonly IProjectService _projectService;
		private readonly ICommService _commService;
		private readonly UIControlService userInterfaceControlService;
		private readonly DeviceErrorsService _deviceErrorsService;

		/// <summary>
		/// These references are the objects this view model's PropertyChanged handlers are attached
		/// to, so they are kept to detach those handlers on the next system switch;
		/// currentSystemDevice is also compared by reference in
		/// ProjectService_ConnectionStateChanged.
		/// </summary>
		private PnDSystem currentSystem = null;
		private ISystemDevice currentSystemDevice = null;
		private bool _isConnected;
		/// <summary>
		/// Starts true, but the value is pushed to devices only when the StatusPollingActive setter
		/// runs.
		/// </summary>
		private bool _statusPollingActive = true;
		
		/// <summary>
		/// Nothing is attached to a system or device here: currentSystem stays null until the
		/// project service raises PropertyChanged for CurrentSystem.
		/// </summary>
		public DeviceSystemInfoViewModel(UIControlService uiControlService, ICommService commService, IProjectService projectService, DeviceErrorsService deviceErrorsService)
		{
			// According to MVVM Toolkit API reference: sets a value indicating whether this recipient is currently active. If this property is set to false, it will stop
			// receiving any messages until activated again, just like it happens when it's first instantiated.
			IsActive = true;

			_projectService = projectService;
			_projectService.PropertyChanged += OnProjectServicePropertyChanged;
			_projectService.ConnectionStateChanged -= ProjectService_ConnectionStateChanged;
			_projectService.ConnectionStateChanged += ProjectService_ConnectionStateChanged;
			_projectService.SystemChanged -= ProjectService_OnSystemChanged;
			_projectService.SystemChanged += ProjectService_OnSystemChanged;

			_commService = commService;
			_commService.PropertyChanged += OnCommServicePropertyChanged;
			_commService.SystemDeviceIsConnectedAnyUpdated += OnSystemDeviceIsConnectedAnyChanged;

			userInterfaceControlService = uiControlService;

			userInterfaceControlService.PropertyChanged += OnUIControlServicePropertyChanged;
			_deviceErrorsService = deviceErrorsService;
		}

		/// <summary>
		/// Uses the cached currentSystem, which only OnProjectServicePropertyChanged replaces, then
		/// re-raises every system and device property.
		/// </summary>
		private void ProjectService_OnSystemChanged(PnDSystem system)
		{
			IsConnected = IsCurrentSystemDeviceConnected();
			SystemChanged();
		}

		void ProjectService_ConnectionStateChanged(object sender, SystemConnectionChangedEventArgs e)
		{
			// Reference comparison: connection events for any other device are ignored, and
			// IsConnected takes the event's flag instead of recomputing it.
			if(e.Device == currentSystemDevice)
			{
				DeviceChanged();
				IsConnected = e.Connected;
			}
		}

		#region Properties
		public string AdapterName
		{
			get
			{
				// With no connected adapter the name is empty, even if an adapter object exists.
				if (_commService.IsAdapterConnected)
				{
					return _commService.Adapter.Name;
				}

				return String.Empty;
			}
		}

		public string InterfaceName
		{
			get
			{
				var busType = _commService.SelectedBusType;
                // UNKNOWN is shown as an empty string rather than its text form.
                if (busType != lanbenia.services.nanolib.service.iface.BusType.UNKNOWN)
                {
                    return busType.AsString();
                }

				return String.Empty;

			}
		}

		public string SystemName
		{
			get
			{
				// Reads the project service directly, not the cached currentSystem, so the name is
				// current even before the CurrentSystem notification is handled.
				var system = _projectService.CurrentSystem;

				if (system is not null)
				{
					return system.Name;
				}

				return String.Empty;
			}
		}

		public string DeviceName
        {
			get { return GetDeviceName(displayName: true); }
		}

		public PatternMatch DeviceNameMatch
		{
            get
            {
				var result = PatternMatch.PatternNotApplicable;

				// check if system or controller are present
				string deviceName = GetDeviceName(displayName: false);

				if (!string.IsNullOrEmpty(deviceName))
				{
					// check pattern - filter is helper because system selection is created but not updated due to ineffective binding
					string filter = currentSystem.CompatibleDevicesFilter.Trim();
					// A non-empty name implies a connected device, so currentSystem is non-null
					// here; e.g. name "ABC-12" with filter " ABC " trims to "ABC" and gives
					// PatternMatching, filter "XY" gives PatternMismatch, and filter "  " trims to
					// empty and stays PatternNotApplicable. Contains is case-sensitive.
					if (!string.IsNullOrEmpty(filter))
						result = deviceName.Contains(filter)
								? PatternMatch.PatternMatching
								: PatternMatch.PatternMismatch;
					// else PatternMatch.PatternNotApplicable
				}

				return result;
			}
        }

		public string FirmwareBuildId
		{
			get { return GetFirmwareBuildId(); }
		}

		public PatternMatch FirmwareBuildIdMatch
		{
			get
			{
				var result = PatternMatch.PatternNotApplicable;

				// check if system or controller are present
				string buildId = GetFirmwareBuildId();

				if (!string.IsNullOrEmpty(buildId))
				{
					// check pattern - filter is helper because system selection is created but not updated due to ineffective binding
					string filter = currentSystem.CompatibleFirmwaresFilter.Trim();
					// Same rule as DeviceNameMatch, applied to the firmware build ID and
					// CompatibleFirmwaresFilter.
					if (!string.IsNullOrEmpty(filter))
						result = buildId.Contains(filter)
								? PatternMatch.PatternMatching
								: PatternMatch.PatternMismatch;
					// else PatternMatch.PatternNotApplicable
				}

				return result;
			}
		}

		public ErrorSeverity DeviceErrorStatus
		{
			get
			{
				ErrorSeverity result = ErrorSeverity.Success;

				if (IsCurrentSystemDeviceConnected())
				{
					// Keeps only bits 0x0008 and 0x0080: 0x0218 masks to 0x0008 giving Error,
					// 0x00A0 masks to 0x0080 giving Warning, 0x0237 masks to 0 giving Success, and
					// 0x0088 gives Error because that bit is tested first.
					ushort StatusMask = (ushort)(currentSystem.SystemDevice.StatusWord & 0x0088);

					if ((StatusMask & 0x0008) != 0)
					{
						return ErrorSeverity.Error;
					}
					else if ((StatusMask & 0x0080) != 0)
					{
						return ErrorSeverity.Warning;
					}
				}

				return result;
			}
		}

		public string ControllerErrorDescription
		{
			get
			{
				if (IsCurrentSystemDeviceConnected())
				{
					ushort ErrorCode = currentSystem.SystemDevice.ActualErrorCode;
					// A non-zero code is described only while the status word flags an error or
					// warning; e.g. code 0x1234 shows "(0x1234) " followed by its description,
					// otherwise the no-error text is shown.
					if ((ErrorCode != 0x0000) && (DeviceErrorStatus != ErrorSeverity.Success))
						return string.Format("(0x{0:X4}) {1}", ErrorCode, _deviceErrorsService.GetErrorCodeDescription(ErrorCode));
					else
						return Resources.DeviceSystemInfoViewModel_ControllerErrorDescription_No_Error;
				}

				return string.Empty;
			}
		}

		public string NanoJStatusText
		{
			get
			{
				// -1 marks "not connected" and falls to the default branch, as does any status
				// other than 0, 1 or 4, giving an empty text.
				int status = IsCurrentSystemDeviceConnected() ? currentSystem.SystemDevice.NanoJStatus : -1;
				switch (status)
				{
					case 0:
						return Resources.DeviceSystemInfoViewModel_NanoJStatusText_OFF;
					case 1:
						return Resources.DeviceSystemInfoViewModel_NanoJStatusText_RUN;
					case 4:
						return lanbenia.pnds.core.Properties.Resources.common_Error;
					default:
						return String.Empty;
				}
			}
		}

		public bool IsConfigMode
		{
            get
            {
				// Configuration mode needs the Engineer user level and no commissioning mode;
				// either one changing raises both ConfigMode properties.
				return !userInterfaceControlService.IsCommisioningMode && 
					userInterfaceControlService.CurrentUserLevel == UserRoles.Engineer;
            }
		}

		public string ConfigMode
        {
			get
            {
				return IsConfigMode == false 
					? Resources.DeviceSystemInfoViewModel_ConfigMode_Inactive 
					: Resources.DeviceSystemInfoViewModel_ConfigMode_Active;
			}
        }
		#endregion

		#region Helper methods
		private bool IsCurrentSystemDeviceConnected()
		{
			// A null system or device counts as not connected; IsConnectedAny must be exactly
			// true.
			return currentSystem?.SystemDevice?.IsConnectedAny == true;
		}

		private string GetDeviceName(bool displayName)
        {
			// displayName true formats name and bus ID through a resource format string for
			// display; false returns the bare name for the pattern checks.
			if(IsCurrentSystemDeviceConnected())
            {
				ISystemDevice device = currentSystem.SystemDevice;

				if (displayName)
                {
					return string.Format(Resources.DeviceSystemInfoViewModel_GetDeviceName__0___ID___1__,
						device.DeviceName,
						device.Id.BusId);
				}
				else
					return device.DeviceName;
			}

			return string.Empty;
		}

		private string GetFirmwareBuildId()
        {
			if(IsCurrentSystemDeviceConnected())
            {
				return currentSystem.SystemDevice.FirmwareBuildId;
			}

			return string.Empty;
		}
		#endregion


		private void DeviceErrorStatusChanged()
        {
			// ControllerErrorDescription reads DeviceErrorStatus, so both are raised together
			// whenever the status word or error code changes.
			OnPropertyChanged(nameof(DeviceErrorStatus));
			OnPropertyChanged(nameof(ControllerErrorDescription));
		}

		private void DeviceChanged()
		{
			// Raises every device-derived property, including the error pair and NanoJ text, since
			// each reads the same connected device.
			OnPropertyChanged(nameof(DeviceName));
			OnPropertyChanged(nameof(DeviceNameMatch));
			OnPropertyChanged(nameof(FirmwareBuildId));
			OnPropertyChanged(nameof(FirmwareBuildIdMatch));
			DeviceErrorStatusChanged();
			OnPropertyChanged(nameof(NanoJStatusText));
		}

		private void SystemChanged()
		{

			OnPropertyChanged(nameof(SystemName));

			DeviceChanged();
		}

		private void AdapterChanged()
		{
			OnPropertyChanged(nameof(AdapterName));

			DeviceChanged();
		}

		private void InterfaceChanged()
		{
			OnPropertyChanged(nameof(InterfaceName));

			DeviceChanged();
		}

		private void OnProjectServicePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(_projectService.CurrentSystem):
					{
						// Handlers must come off the old system and device before the references
						// are replaced, or the old objects would keep raising notifications into
						// this view model.
						if (currentSystemDevice is not null)
                        {
							currentSystemDevice.PropertyChanged -= OnCurrentSystemDevicePropertyChanged;
						}

						if(currentSystem is not null)
                        {
							currentSystem.PropertyChanged -= OnCurrentSystemPropertyChanged;
						}

						currentSystem = _projectService.CurrentSystem;
						// The device is taken from the new system at this moment and its handler
						// is attached to that instance.
						currentSystemDevice = currentSystem?.SystemDevice;

						if (currentSystem is not null)
						{
							currentSystem.PropertyChanged += OnCurrentSystemPropertyChanged;
						}

						if (currentSystemDevice is not null)
						{
							currentSystemDevice.PropertyChanged += OnCurrentSystemDevicePropertyChanged;
						}

						// Properties are re-raised first, then IsConnected is recomputed from the
						// new cache.
						SystemChanged();
						IsConnected = IsCurrentSystemDeviceConnected();
						break;
					}
				case nameof(_projectService.Project):
					{
						// The cache is not refreshed here; the getters are re-read against the
						// current currentSystem.
						SystemChanged();
						break;
					}
				case nameof(_projectService.CurrentSystemErrorCode):
					{
						DeviceErrorStatusChanged();
						break;
					}
				case nameof(_projectService.CurrentSystemNanoJStatus):
					{
						OnPropertyChanged(nameof(NanoJStatusText));
						break;
					}
				default:
					{
						// Unknown property
						break;
					}
			}
		}

		private void OnCurrentSystemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// Each system property maps to the one view property that reads it; filter changes
				// affect only their Match property.
				case nameof(currentSystem.Name):
					{
						OnPropertyChanged(nameof(SystemName));
						break;
					}
				case nameof(currentSystem.CompatibleDevicesFilter):
					{
						OnPropertyChanged(nameof(DeviceNameMatch));
						break;
					}
				case nameof(currentSystem.CompatibleFirmwaresFilter):
					{
						OnPropertyChanged(nameof(FirmwareBuildIdMatch));
						break;
					}
				default:
					{
						// Unknown property
						break;
					}
			}
		}

		private void OnCurrentSystemDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(currentSystemDevice.ConnectionState):
					{
						// A connection change refreshes every device value but leaves IsConnected
						// to the other handlers.
						DeviceChanged();
						break;
					}
				case nameof(currentSystemDevice.NanoJStatus):
					{
						OnPropertyChanged(nameof(NanoJStatusText));
						break;
					}
				case nameof(currentSystemDevice.StatusWord):
					{
						DeviceErrorStatusChanged();
						break;
					}
				default:
					{
						// Unknown property
						break;
					}
			}
		}

		private void OnCommServicePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch(e.PropertyName)
            {
				// Both cases fall through to AdapterChanged, since AdapterName depends on both.
				case nameof(_commService.IsAdapterConnected):
				case nameof(_commService.Adapter):
					{
						AdapterChanged();
						break;
					}
				case nameof(_commService.SelectedBusType):
                    {
						InterfaceChanged();
						break;
					}

				default:
					{
						// Unknown property
						break;
					}
			}
		}

		private void OnSystemDeviceIsConnectedAnyChanged(object sender, bool isConnectedAny)
        {
			// IsConnected is recomputed from the cached current system, so whichever device raised
			// the event, it reflects only that system's device.
			DeviceChanged();
			IsConnected = IsCurrentSystemDeviceConnected();
        }

		private void OnUIControlServicePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch(e.PropertyName)
            {
				// Either input of IsConfigMode changing raises both config properties, as
				// ConfigMode is derived from IsConfigMode.
				case nameof(userInterfaceControlService.IsCommisioningMode):
				case nameof(userInterfaceControlService.CurrentUserLevel):
					{
						OnPropertyChanged(nameof(ConfigMode));
						OnPropertyChanged(nameof(IsConfigMode));

						break;
					}
				default:
					{
						// not monitored
						break;
					}
            }
		}

		#region Properties
		public bool IsConnected
		{
			get
			{
				return _isConnected;
			}
			set
			{
				// Every assignment raises PropertyChanged, even when the value is unchanged.
				_isConnected = value;
				OnPropertyChanged(nameof(IsConnected));
			}
		}


		public bool StatusPollingActive
		{
			get
			{
				return _statusPollingActive;
			}
			set
			{
				_statusPollingActive = value;

				// The Where skips null systems and systems without a device, so only systems that
				// have a device receive the new polling flag.
				foreach (var system in _projectService.Systems.Where(s => s?.SystemDevice is not null))
				{
					system.SystemDevice.StatusPollingActive = _statusPollingActive;
					OnPropertyChanged(nameof(StatusPollingActive));
				}
			}
		}
		#endregion

	}
}
