/*
 * Wraps one device sampler for a set of oscilloscope channels. Configure checks the channels'
 * system and device and builds a SamplerConfiguration from the first channel's oscilloscope
 * settings. Activate then registers a static notification callback and starts the sampler, and
 * Deactivate or Dispose release it. Each sampler notification updates LastKnownState, Running and
 * Error, and its flat sample vectors are split into per-iteration lists that are handed to each
 * channel. Property changes are raised on the WPF dispatcher, or, while notifications are
 * disabled, recorded and replayed when they are enabled again. Configure must run before Activate,
 * because Activate uses the sampler stored by Configure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.Properties;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using Nlc;
using PnDComm.Constants;
using Serilog;

namespace lanbenia.pnds.service.tree
{
	public class SystemSamplingContext : ISystemSamplingContext
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Guards the system, device and sampler references that Configure, Activate and
		/// FreeSampler set and clear.
		/// </summary>
		private readonly object _lock = new object();
		/// <summary>
		/// Read by OnPropertyChanged without a lock; while it is false, changes are only recorded
		/// in _postponedPropertiesChanged.
		/// </summary>
		private bool _notifyPropertyChangedEnabled = true;
		private readonly object _lastKnownStateLock = new object();
		private readonly object _errorLock = new object();
		private readonly object _sampledDataLock = new object();
		/// <summary>
		/// Serializes ProcessSampledData, which PushSampledData runs on a separate task while it
		/// holds _sampledDataLock.
		/// </summary>
		private readonly object _sampledDataProcessLock = new object();

		private readonly ulong _samplingSession;
		private SamplerState _lastKnownState = SamplerState.Unconfigured;
		/// <summary>
		/// Makes sure Running is raised only once, on the first Ready or Running notification after
		/// Activate resets it.
		/// </summary>
		private bool _activationNotify = false;

		/// <summary>
		/// Holds one flag per notifiable property name, set when a change was suppressed and
		/// cleared once it is actually raised.
		/// </summary>
		private readonly Dictionary<string, bool> _postponedPropertiesChanged;

		private List<OscilloscopeChannelDataEntry> _oscilloscopeChannels = null;
		private PnDSystem _system = null;
		private ISystemDevice _device = null;
		private lanbenia.services.nanolib.service.iface.IDeviceSampler _sampler = null;

		private string _error = null;

		public ulong SamplingSession => _samplingSession;

		public IEnumerable<OscilloscopeChannelDataEntry> Channels => _oscilloscopeChannels;

		public bool NotifyPropertyChangedEnabled
		{
			get => _notifyPropertyChangedEnabled;
			// Re-enabling replays each suppressed change in a fixed order: LastKnownState, Error,
			// then Running. The flags are cleared inside OnPropertyChanged, so a flag whose replay
			// raises nothing stays set for the next replay.
			set
			{
				if (_notifyPropertyChangedEnabled != value)
				{
					_notifyPropertyChangedEnabled = value;

					if (value)
					{
						if (_postponedPropertiesChanged["LastKnownState"])
						{
							OnPropertyChanged(nameof(LastKnownState));
						}

						if (_postponedPropertiesChanged["Error"])
						{
							OnPropertyChanged(nameof(Error));
						}

						if (_postponedPropertiesChanged["Running"])
						{
							OnPropertyChanged(nameof(Running));
						}
					}
				}
			}
		}

		public SamplerState LastKnownState
		{
			get
			{
				lock (_lastKnownStateLock)
				{
					return _lastKnownState;
				}
			}
		}

		public bool Running
		{
			get
			{
				lock (_lock)
				{
					return IsSamplerRunningLocked();
				}
			}
		}

		public string Error
		{
			get
			{
				lock (_errorLock)
				{
					return _error;
				}
			}

			// Only a change from empty to non-empty stores the value and notifies. For example,
			// setting "A" and then "B" keeps "A". Setting null or empty clears the error silently,
			// so a later error can be stored again.
			private set
			{
				lock (_errorLock)
				{
					if (string.IsNullOrEmpty(_error))
					{
						if (!string.IsNullOrEmpty(value))
						{
							_error = value;
							OnPropertyChanged();
						}
					}
					else if (string.IsNullOrEmpty(value))
					{
						_error = null;
					}
				}
			}
		}

		public SystemSamplingContext(ulong samplingSession)
		{
			_samplingSession = samplingSession;
			_postponedPropertiesChanged = new Dictionary<string, bool> {
				{nameof(LastKnownState), false},
				{nameof(Error), false},
				{nameof(Running), false}
			};
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Frees any previous sampler without notifying and clears the error and postponed flags.
		/// It then uses the first channel's system, device and oscilloscope settings for the whole
		/// list. The fields are stored only after all checks and the device configuration succeed,
		/// so a thrown exception leaves them null.
		/// </summary>
		public void Configure(IEnumerable<OscilloscopeChannelDataEntry> oscilloscopeChannels)
		{
			lock (_lock)
			{
				FreeSampler(false);

				Error = null;

				_postponedPropertiesChanged[nameof(LastKnownState)] = false;
				_postponedPropertiesChanged[nameof(Error)] = false;

				_oscilloscopeChannels = oscilloscopeChannels.ToList();

				// An empty channel list throws ArgumentOutOfRangeException here, because the first
				// element is indexed directly.
				var system = _oscilloscopeChannels[0].ChannelSystem;
				var device = system.SystemDevice;
				var oscilloscope = _oscilloscopeChannels[0].Oscilloscope;
				var sampler = device.Sampler;

				InitialConfigurationCheck(system, device, oscilloscope);
				ConfigureOscilloscope(system, device, oscilloscope);

				_system = system;
				_device = device;
				_sampler = sampler;
				// Registers this context on the system, so FreeSampler can detach it later, but
				// only while the system still points to this instance.
				_system.SamplingContext = this;
			}
		}

		/// <summary>
		/// The checks run in order: a device exists, it is connected (with a separate message for
		/// bootloader mode), real-time non-continuous sampling has firmware support, a sampler
		/// exists, and the sampler is not already running.
		/// </summary>
		private void InitialConfigurationCheck(PnDSystem system, ISystemDevice device, OscilloscopeSettingsDataEntry oscilloscope)
		{
			Log.Information("Configure oscillcope - Initial checks...");
			if (device == null)
			{
				throw new ArgumentException(string.Format(Resources.SystemSamplingContext_Configure_There_is_no_device_associated_with_the__0__system_, system.Name));
			}

			var state = device.ConnectionState;
			if (state != DeviceConnectionStateInfo.Connected)
			{
				var systemName = system.Name;
				if (state == DeviceConnectionStateInfo.ConnectedBootloader)
				{
					throw new InvalidOperationException(string.Format(global::lanbenia.pnds.core.Properties.Resources.common_The_device_associated_with_the__0__system_is_not_in_firmware_mode_, systemName));
				}

				throw new InvalidOperationException(string.Format(global::lanbenia.pnds.core.Properties.Resources.common_The_device_associated_with_the__0__system_is_not_connected_, systemName));
			}

			if (!oscilloscope.Continuous && oscilloscope.Realtime && !device.FirmwareSamplerSupported)
			{
				throw new ArgumentException(string.Format(Resources.SystemSamplingContext_Configure_The_device_associated_with_the__0__system_does_not_support_real_time_oscilloscope_, system.Name));
			}

			if (device.Sampler == null)
			{
				throw new ArgumentException(string.Format(Resources.SystemSamplingContext_Configure_Failed_to_create_a_sampling_interface_for_the_device_associated_with_the__0__system_, system.Name));
			}

			if (device.Sampler.Running)
			{
				throw new InvalidOperationException(string.Format(Resources.SystemSamplingContext_Configure_The_sampler_for_the_device_associated_with_the__0__system_is_already_active_, system.Name));
			}

			Log.Information("Configure oscillcope - Initial checks done");
		}

		private void ConfigureOscilloscope(PnDSystem system, ISystemDevice device, OscilloscopeSettingsDataEntry oscilloscope)
		{
			Log.Information("Set constant sampler configurations");
			var samplerConfiguration = new SamplerConfiguration
			{
				periodMilliseconds = oscilloscope.Interval
			};

			if (oscilloscope.UsingStartTrigger)
			{
				samplerConfiguration.startTrigger.condition = (SamplerTriggerCondition)oscilloscope.StartTriggerCondition;
				samplerConfiguration.startTrigger.address = oscilloscope.StartTriggerAddress.AsIndex();

				uint value = (uint)oscilloscope.StartTriggerValue;
				// With the FirstSample option the trigger value is lowered by one, so a configured
				// value of 10 is sent as 9.
				if (oscilloscope.StartOption == OscilloscopeStartOption.FirstSample)
				{
					// note: correction right now it seems that the first sample is absolutely mandatory,
					//       otherwise the sampler would run infinitely.
					value--;
				}

				samplerConfiguration.startTrigger.value = value;
			}
			else
			{
				// Without a start trigger the condition is still set explicitly, so the sampler
				// starts at once and never keeps a condition from earlier settings.
				samplerConfiguration.startTrigger.condition = SamplerTriggerCondition.TC_TRUE;
			}

			// The addresses are added in channel order. PushSampledData relies on that same order
			// to map each interleaved value back to its channel by position.
			uint numberOfTrackedAddresses = (uint)_oscilloscopeChannels.Count;
			OdIndexVector trackedAddresses = new OdIndexVector((int)numberOfTrackedAddresses);
			foreach (var channel in _oscilloscopeChannels)
			{
				var index = new OdIndex(channel.Index, channel.SubIndex);
				trackedAddresses.Add(index);
			}

			samplerConfiguration.trackedAddresses = trackedAddresses;

			/*
			 * scenario 1) normal mode || scenario 2) repetitive mode || scenario 3) continuous mode
			 * - configure mode
			 * - configure duration
			 * - configure sampling interval
			 * - configure start trigger
			 * - configure tracked addresses
			 */
			Log.Information("Set variable sampler configuration scenarios");
			// Continuous takes precedence: it is chosen whatever the Repetitive flag says.
			if (!oscilloscope.Continuous && !oscilloscope.Repetitive)
			{
				ConfigureNormalMode(oscilloscope, samplerConfiguration, numberOfTrackedAddresses);
			}
			else if (!oscilloscope.Continuous && oscilloscope.Repetitive)
			{
				ConfigureRepetetiveMode(oscilloscope, samplerConfiguration, numberOfTrackedAddresses);
			}
			else if (oscilloscope.Continuous)
			{
				ConfigureContinuousMode(oscilloscope, samplerConfiguration);
			}

			// The sampler is stopped before the new configuration is applied, and the state
			// becomes Configured only after Configure returns without throwing.
			device.Sampler.StopSampler();
			device.Sampler.Configure(samplerConfiguration);

			SetLastKnownState(SamplerState.Configured);
		}

		/// <summary>
		/// Realtime selects the firmware sampler, which needs a duration to size its buffer. The
		/// software sampler needs either a duration or a stop trigger to know when to end.
		/// </summary>
		private void ConfigureNormalMode(OscilloscopeSettingsDataEntry oscilloscope, SamplerConfiguration samplerConfiguration, uint numberOfTrackedAddresses)
		{
			if (oscilloscope.Realtime)
			{
				// Option 1 (Mode=Normal; Software=No) || Option 2 (Mode=Normal; Software=No; Duration=0)
				if (oscilloscope.Duration == 0)
				{
					Log.Error("Mode=Normal;Software=No;Duration=0 : Illegal oscilloscope configuration");
					throw new InvalidEnumArgumentException("The duration is required to calculate the number of samples");
				}

				samplerConfiguration.mode = SamplerMode.Normal;
				samplerConfiguration.usingSoftwareImplementation = false;
				samplerConfiguration.durationMilliseconds = oscilloscope.Duration;
				// Stop Trigger condition
				CalculateStopTriggerCondition(oscilloscope, samplerConfiguration, numberOfTrackedAddresses);
			}
			else
			{
				if (oscilloscope.Duration == 0)
				{
					// InvalidCase
					if (!oscilloscope.UsingStopTrigger)
					{
						Log.Error("Mode=Normal;Software=Yes;Duration=0;StopTrigger=No : Illegal oscilloscope configuration");
						throw new InvalidEnumArgumentException("No conditions to end sampling");
					}

					// Option 3 (Mode=Normal; Software=Yes; Duration=0; StopTrigger=Yes)
					samplerConfiguration.mode = SamplerMode.Normal;
					samplerConfiguration.usingSoftwareImplementation = true;
					samplerConfiguration.stopTrigger.condition = (SamplerTriggerCondition)oscilloscope.StopTriggerCondition;
					samplerConfiguration.stopTrigger.address = oscilloscope.StopTriggerAddress.AsIndex();
					samplerConfiguration.stopTrigger.value = (uint)oscilloscope.StopTriggerValue;
				}
				else
				{
					// Option 4 (Mode=Normal; Software=Yes; Duration=5sec) || Option 5 (Mode=Normal; Software=Yes; Duration=5sec; StopTrigger=Yes)
					samplerConfiguration.mode = SamplerMode.Normal;
					samplerConfiguration.usingSoftwareImplementation = true;
					samplerConfiguration.durationMilliseconds = oscilloscope.Duration;

					if (oscilloscope.UsingStopTrigger)
					{
						samplerConfiguration.stopTrigger.condition = (SamplerTriggerCondition)oscilloscope.StopTriggerCondition;
						samplerConfiguration.stopTrigger.address = oscilloscope.StopTriggerAddress.AsIndex();
						samplerConfiguration.stopTrigger.value = (uint)oscilloscope.StopTriggerValue;
					}
				}
			}
		}

		/// <summary>
		/// The firmware path rejects a zero duration. The software path passes Duration through
		/// unchecked and adds the stop trigger only when one is enabled.
		/// </summary>
		private void ConfigureRepetetiveMode(OscilloscopeSettingsDataEntry oscilloscope, SamplerConfiguration samplerConfiguration, uint numberOfTrackedAddresses)
		{
			if (oscilloscope.Realtime)
			{
				if (oscilloscope.Duration == 0)
				{
					// Option 1 (Mode=Repetitive; Software=No)
					Log.Error("Mode=Repetitive;Software=No;Duration=0 : Illegal oscilloscope configuration");
					throw new InvalidEnumArgumentException("The duration is required to calculate the number of samples.");
				}

				// Option 2 (Mode=Repetitive; Software=No; Duration=10sec)
				samplerConfiguration.mode = SamplerMode.Repetitive;
				samplerConfiguration.usingSoftwareImplementation = false;
				samplerConfiguration.durationMilliseconds = oscilloscope.Duration;
				// Stop Trigger configuration
				CalculateStopTriggerCondition(oscilloscope, samplerConfiguration, numberOfTrackedAddresses);
			}
			else
			{
				// Option 3 (Mode=Repetitive; Software=Yes; Duration=10sec)
				// Option 4 (Mode=Repetitive; Software=Yes; Duration=10sec; StopTrigger=Yes)
				samplerConfiguration.mode = SamplerMode.Repetitive;
				samplerConfiguration.usingSoftwareImplementation = true;
				samplerConfiguration.durationMilliseconds = oscilloscope.Duration;

				if (oscilloscope.UsingStopTrigger)
				{
					samplerConfiguration.stopTrigger.condition = (SamplerTriggerCondition)oscilloscope.StopTriggerCondition;
					samplerConfiguration.stopTrigger.address = oscilloscope.StopTriggerAddress.AsIndex();
					samplerConfiguration.stopTrigger.value = (uint)oscilloscope.StopTriggerValue;
				}
			}
		}

		/// <summary>
		/// Duration and stop trigger settings are ignored here; only the mode and the software flag
		/// are set.
		/// </summary>
		private void ConfigureContinuousMode(OscilloscopeSettingsDataEntry oscilloscope, SamplerConfiguration samplerConfiguration)
		{
			// Option 1 (Mode=Continuous; Software=Yes)
			// Option 2 (Mode=Continuous; Software=Yes; Duration=Yes)
			// Option 3 (Mode=Continuous; Software=Yes; StopTrigger=Yes)
			// Option 4 (Mode=Continuous; Software=Yes; Duration=Yes; StopTrigger=Yes)
			Log.Information("Continuous Mode selected, so Software implementation without duration and stop trigger is used.");
			samplerConfiguration.mode = SamplerMode.Continuous;
			samplerConfiguration.usingSoftwareImplementation = true;
		}

		/// <summary>
		/// With a user stop trigger, the trigger is copied from the settings. Otherwise a stop
		/// trigger is derived on the device data buffer block that will hold the last sample.
		/// </summary>
		private void CalculateStopTriggerCondition(OscilloscopeSettingsDataEntry oscilloscope, SamplerConfiguration samplerConfiguration, uint numberOfTrackedAddresses)
		{
			if (oscilloscope.UsingStopTrigger)
			{
				// Normal mode or Repetitive mode (Software=No, Duration=Yes, StopTrigger=Yes)
				samplerConfiguration.stopTrigger.condition = (SamplerTriggerCondition)oscilloscope.StopTriggerCondition;
				samplerConfiguration.stopTrigger.address = oscilloscope.StopTriggerAddress.AsIndex();
				samplerConfiguration.stopTrigger.value = (uint)oscilloscope.StopTriggerValue;
			}
			else
			{
				// Normal mode or Repetitive mode (Software=No, Duration=Yes, StopTrigger=No)
				uint numberOfSamples = 1 + (samplerConfiguration.durationMilliseconds / samplerConfiguration.periodMilliseconds);

				// Use the data buffer range starting at object 20480 inside the device to automatically end the sampling
				// after the last needed block, so that the device does not operate in ring buffer mode.
				uint numberOfBlocks = ((numberOfSamples + (SamplerConstants.SingleChannelDataBufferSize - 1)) / SamplerConstants.SingleChannelDataBufferSize) * numberOfTrackedAddresses;
				ushort blockIndex = (ushort)(20480 + (ushort)numberOfBlocks - 1);

				// The last block is completely filled when the number of samples is a multiple of the block size
				uint remainingSamples = numberOfSamples % SamplerConstants.SingleChannelDataBufferSize;
				// With 100 samples and a block size of 50, the remainder is 0, and the trigger
				// value becomes the full block size of 50.
				if (remainingSamples == 0)
				{
					remainingSamples = SamplerConstants.SingleChannelDataBufferSize;
				}

				samplerConfiguration.stopTrigger.condition = SamplerTriggerCondition.TC_GREATER;
				samplerConfiguration.stopTrigger.address = new OdIndex(blockIndex, 0);
				samplerConfiguration.stopTrigger.value = remainingSamples;
			}
		}

		/// <summary>
		/// Resets the activation flag so that the first Ready or Running notification raises
		/// Running again. It passes this instance as the context that the static callback casts
		/// back.
		/// </summary>
		public void Activate()
		{
			lock (_lock)
			{
				_activationNotify = false;
				_sampler.SetNotificationContext(DeviceSamplerNotification, this);
				_sampler.Start();
			}
		}

		/// <summary>
		/// Notifies only if a sampler was configured and still running when it was freed.
		/// </summary>
		public void Deactivate()
		{
			FreeSampler(true);
		}

		/// <summary>
		/// Assigns a list of individual sampled items to a list of sampled items of the element
		/// </summary>
		/// <param name="sampledData">Date received from the device</param>
		public void ProcessSampledData(List<ISampledObjectDictionaryElementsList> sampledData)
		{
			lock (_sampledDataProcessLock)
			{
				int len = sampledData != null ? sampledData.Count : 0;
				if (len > 0)
				{
					for (int i = 0; i < len; i++)
					{
						ISampledObjectDictionaryElementsList node = sampledData[i];
						// Only the last list of a batch updates each channel's last read value, so
						// each channel ends holding its most recent sample.
						bool lastDataIndex = i == (len - 1);
						for (int j = 0, count = node.Count; j < count; j++)
						{
							ISampledObjectDictionaryElement element = node[j];
							OscilloscopeChannelDataEntry oscilloscopeChannel = element.OscilloscopeChannel;
							oscilloscopeChannel.ProcessSampledData(element);
							if (lastDataIndex)
							{
								oscilloscopeChannel.SetLastReadValue(element.Value);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Disposal frees the sampler without raising any notifications.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				FreeSampler(false);
				Error = null;
			}
		}

		/// <summary>
		/// Remarks: Marshal the property change event to the UI-thread if necessary
		/// </summary>
		/// <param name="propertyName">name of the changed property</param>
		protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
		{
			// Copying the handler to a local keeps an unsubscription between the null check and
			// the invoke from changing which handler runs.
			PropertyChangedEventHandler propertyChanged = PropertyChanged;
			if (propertyChanged == null)
			{
				return;
			}

			// A change is recorded as postponed only if there is a subscriber at that moment.
			if (!_notifyPropertyChangedEnabled)
			{
				_postponedPropertiesChanged[propertyName] = true;
				return;
			}

			// Without a WPF Application there is no dispatcher, so nothing is raised and the
			// postponed flag keeps its value.
			Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;
			if (dispatcher == null)
			{
				return;
			}

			var propertyChangedArgs = new PropertyChangedEventArgs(propertyName);
			// On the UI thread the handler runs synchronously. From other threads it is queued
			// with BeginInvoke at Send priority, and the flag is cleared without waiting for it to
			// run.
			if (dispatcher.CheckAccess())
			{
				propertyChanged(this, propertyChangedArgs);
			}
			else
			{
				Delegate d = propertyChanged;
				dispatcher.BeginInvoke(d, DispatcherPriority.Send, this, propertyChangedArgs);
			}

			_postponedPropertiesChanged[propertyName] = false;
		}

		/// <summary>
		/// Callers hold _lock. A missing sampler counts as not running.
		/// </summary>
		private bool IsSamplerRunningLocked()
		{
			return _sampler?.Running ?? false;
		}

		/// <summary>
		/// Returns whether the state actually changed. Callers that pass notify false can then
		/// decide whether to raise the change themselves.
		/// </summary>
		private bool SetLastKnownState(SamplerState samplerState, bool notify = true)
		{
			bool changed = false;
			lock (_lastKnownStateLock)
			{
				if (samplerState != _lastKnownState)
				{
					_lastKnownState = samplerState;
					changed = true;
				}
			}

			if (changed && notify)
			{
				OnPropertyChanged(nameof(LastKnownState));
			}

			return changed;
		}

		/// <summary>
		/// Detaches from the system, frees the device's sampler and resets the state to
		/// Unconfigured outside _lock. When notify is requested, it stays true only if a sampler
		/// existed and was running, and then LastKnownState (if changed) and Running are raised.
		/// </summary>
		private void FreeSampler(bool notify)
		{
			lock (_lock)
			{
				if (_system != null)
				{
					if (_system.SamplingContext == this)
					{
						_system.SamplingContext = null;
					}

					_system = null;
					if (_sampler != null)
					{
						if (notify)
						{
							notify = _sampler.Running;
						}

						// The device is captured before the fields are cleared, so FreeSampler is
						// called on the device that owned the sampler.
						var device = _device;
						_sampler = null;
						_device = null;
						device.FreeSampler();
					}
					else
					{
						notify = false;
					}
				}
				else
				{
					notify = false;
				}
			}

			var stateChanged = SetLastKnownState(SamplerState.Unconfigured, false);
			if (notify)
			{
				if (stateChanged)
				{
					OnPropertyChanged(nameof(LastKnownState));
				}

				OnPropertyChanged(nameof(Running));
			}
		}

		/// <summary>
		/// Each SampleData holds values interleaved by channel. For 2 channels, [a0, b0, a1, b1]
		/// becomes two lists with the same iteration number. Vectors that are null, or whose length
		/// is not a multiple of the channel count, are skipped.
		/// </summary>
		private void PushSampledData(SampleDataVector sampleDataVector)
		{
			var sampledData = new List<ISampledObjectDictionaryElementsList>();

			lock (_sampledDataLock)
			{
				int trackedAddressesCount = _oscilloscopeChannels.Count;

				foreach (SampleData sampleData in sampleDataVector)
				{
					SampledValueVector sampledValues = sampleData.sampledValues;

					// prevent potential index overflow from the sampling data structure
					if (sampledValues == null)
					{
						continue;
					}

					int sampledValuesCount = sampledValues.Count;
					if ((sampledValuesCount % trackedAddressesCount) != 0)
					{
						continue;
					}

					// Reserves room before the loop adds this vector's lists, to avoid repeated
					// regrowth.
					sampledData.Capacity = sampledData.Count + sampledValuesCount;
					var iterationNumber = sampleData.iterationNumber;

					int i = 0;
					while (i < sampledValuesCount)
					{
						var element = new SampledObjectDictionaryElementsList(iterationNumber);
						for (int j = 0; j < trackedAddressesCount; j++)
						{
							var sampledValue = sampledValues[i + j];
							element.CreateElement(_oscilloscopeChannels[j], sampledValue);
						}

						sampledData.Add(element);
						i += trackedAddressesCount;
					}
				}

				// Processing runs on a thread-pool task and is waited for while _sampledDataLock
				// is held, so the next notification's data cannot be pushed before this batch is
				// processed.
				Task.Factory.StartNew(data => {
					ProcessSampledData(data as List<ISampledObjectDictionaryElementsList>);
				}, sampledData).Wait();
			}
		}

		/// <summary>
		/// Steps run in this order: record the state, raise Running once on the first Ready or
		/// Running state, push any data, store an error unless it is OperationAborted, and finally
		/// raise Running whenever the state is neither Ready nor Running.
		/// </summary>
		private void DeviceSamplerNotificationHandler(ResultVoid error, SamplerState state, SampleDataVector data)
		{
			SetLastKnownState(state);

			var running = (state == SamplerState.Ready || state == SamplerState.Running);
			if (running && !_activationNotify)
			{
				_activationNotify = true;
				OnPropertyChanged(nameof(Running));
			}

			if (data?.Count > 0)
			{
				PushSampledData(data);
			}

			if (error != null && error.hasError() && error.getErrorCode() != NlcErrorCode.OperationAborted)
			{
				var errorString = string.Format(Resources.SystemSamplingContext_DeviceSamplerNotificationHandler___0____1_, error.getErrorCode(), error.getError());
				Error = errorString;
			}

			if (!running)
			{
				OnPropertyChanged(nameof(Running));
			}
		}

		/// <summary>
		/// Static entry point for the sampler callback. The context is this instance, passed in by
		/// Activate, and any exception is swallowed so it does not propagate into the sampler's
		/// notification call.
		/// </summary>
		private static void DeviceSamplerNotification(object context, ResultVoid error, SamplerState state, SampleDataVector data)
		{
			try
			{
				(context as SystemSamplingContext).DeviceSamplerNotificationHandler(error, state, data);
			}
			catch
			{
				// treated silently
			}
		}
	}
}
