/*
 * Wraps an oscilloscope settings entry for display by grouping its enabled channels into up to
 * three view collections, keyed by each channel's view index, and by computing a time view port
 * from the stop option. The constructor subscribes to the settings entry's change events, builds
 * the view port, then builds the collections. Changes to the name, the enabled channels or the
 * view count, and changes to a channel's view index or collected-data flag, either re-raise a
 * property or rebuild the collections. Dispose detaches both handlers and disposes the current
 * channel view models.
 */
namespace lanbenia.pnds.viewmodel.modules.oscilloscope
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using global::lanbenia.pnds.service.tree;
    using global::lanbenia.pnds.service.tree.dataentries;
    using global::lanbenia.wpfbase.ioc;
    using Microsoft.Extensions.DependencyInjection;

    /// <summary>
    /// Oscilloscope class which reading out oscilloscope settings object to create a
    /// view structure for quick identification and comparision to axis service channels.
    /// </summary>
    public class OscilloscopeComboItem : PropertyChangedPublisher
    {
        private readonly OscilloscopeSettingsDataEntry _oscilloscope;
        /// <summary>
        /// Resolved from the global container when the object is built and used only to report
        /// errors from ResetViewPort.
        /// </summary>
        private readonly wpfbase.dialogs.IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<wpfbase.dialogs.IDialogMessage>();
        /// <summary>
        /// Holds the exact entries the channel handler is attached to, so the next rebuild or
        /// Dispose can detach it from those same entries.
        /// </summary>
        private List<OscilloscopeChannelDataEntry>? _enabledChannelsList;
        private PnDViewPort? _viewPort;

        public OscilloscopeComboItem(OscilloscopeSettingsDataEntry oscilloscope)
        {
            _oscilloscope = oscilloscope;
            _oscilloscope.PropertyChanged += OnOscilloscopePropertyChanged;
            // None of this class's change handlers call ResetViewPort again, so a later change to
            // the stop option or interval leaves the view port as it is.
            ResetViewPort();
            UpdateEnabledChannelCollections();
        }

        public OscilloscopeSettingsDataEntry Oscilloscope => _oscilloscope;

        public string OscilloscopeName => _oscilloscope.Name;

        public ReadOnlyObservableCollection<ReadOnlyObservableCollection<IOscilloscopeChannelViewModel>>? ChannelCollections { get; private set; }

        /// <summary>
        /// View area for oscilloscope display of y axis values from 0 to 100% and x axis between 0 and calculated time.
        /// </summary>
        public PnDViewPort? ViewPort
        {
            get { return _viewPort; }
            set { SetProperty(ref _viewPort, value, SetPropertyFlag.RaiseEventWithNullArgument, nameof(ViewPort)); }
        }

        public void ResetViewPort()
        {
            try
            {
                // Stays 60000 for any stop option other than Timed or WhenBuffersAreFilled, and
                // also when no channels are enabled.
                uint timeout = 60000; // 60seconds
                if (Oscilloscope.StopOption == model.enums.OscilloscopeStopOption.Timed)
                {
                    timeout = Oscilloscope.Duration;
                }
                else if (Oscilloscope.StopOption == model.enums.OscilloscopeStopOption.WhenBuffersAreFilled)
                {
                    uint noEnabledChannels = (uint)Oscilloscope.EnabledChannels.Count();
                    // A buffer count of zero means every sampler data buffer is used.
                    uint buffers = Oscilloscope.NumberOfSampleBuffers == 0 ? PnDComm.Constants.SamplerConstants.TotalNumberOfChannelDataBuffers : Oscilloscope.NumberOfSampleBuffers;
                    if (noEnabledChannels > 0)
                    {
                        // Uses integer division: with 8 buffers and 3 enabled channels, each
                        // channel gets 2 buffers, and the result is 2 times the single-buffer size
                        // times Interval.
                        timeout = (buffers / noEnabledChannels) * PnDComm.Constants.SamplerConstants.SingleChannelDataBufferSize * Oscilloscope.Interval;
                    }
                }

                ViewPort = new PnDViewPort(0, timeout);
            }
            catch (Exception ex)
            {
                // Any exception is shown in an error dialog, and ViewPort keeps its previous
                // value.
                _dialogMessageService.ShowError(ex.Message, Properties.Resources.OscilloscopeComboItem_ResetViewPort_Error_showing_Oscilloscope);
            }
        }

        public override bool Dispose(bool disposing)
        {
            if (Disposed)
            {
                return false;
            }

            if (disposing)
            {
                _enabledChannelsList?.ForEach(c => c.PropertyChanged -= OnOscilloscopeChannelPropertyChanged);
                // Relies on the constructor having already built ChannelCollections.
                foreach (var collection in ChannelCollections!)
                {
                    foreach (var item in collection)
                    {
                        (item as OscilloscopeChannelViewModel)!.Dispose();
                    }
                }

                _oscilloscope.PropertyChanged -= OnOscilloscopePropertyChanged;
            }

            return base.Dispose(disposing);
        }

        private void OnOscilloscopePropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Property names are compared as literal strings, so renaming a property on the
            // settings entry silently disables these branches.
            if (e.PropertyName == "Name")
            {
                OnPropertyChanged(nameof(OscilloscopeName));
            }

            if (e.PropertyName == "EnabledChannels")
            {
                UpdateEnabledChannelCollections();
            }

            if (e.PropertyName == "NumberOfViews")
            {
                UpdateEnabledChannelCollections();
            }
        }

        private void OnOscilloscopeChannelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ViewIndex")
            {
                UpdateEnabledChannelCollections();
            }

            if (e.PropertyName == "HaveCollectedData")
            {
                OnPropertyChanged(nameof(HaveCollectedData));
            }
        }

        /// <summary>
        /// Returns false before the first build or when no enabled channel has collected data.
        /// </summary>
        public bool HaveCollectedData => _enabledChannelsList?.Any(c => c.HaveCollectedData) == true;

        private void UpdateEnabledChannelCollections()
        {
            _enabledChannelsList?.ForEach(c => c.PropertyChanged -= OnOscilloscopeChannelPropertyChanged);

            var collections = new ObservableCollection<ReadOnlyObservableCollection<IOscilloscopeChannelViewModel>>();
            // There are three fixed view slots. A channel whose ViewIndex falls outside 0 to 2
            // gets no view model but is still subscribed, so moving it into range triggers a
            // rebuild.
            var channelCollections = new ObservableCollection<IOscilloscopeChannelViewModel>[3];
            for (int i = 0; i < channelCollections.Length; i++)
            {
                channelCollections[i] = new ObservableCollection<IOscilloscopeChannelViewModel>();
            }

            _enabledChannelsList = _oscilloscope.EnabledChannels.ToList();
            _enabledChannelsList?.ForEach(c => c.PropertyChanged += OnOscilloscopeChannelPropertyChanged);

            foreach (var entry in _enabledChannelsList!)
            {
                OscilloscopeChannelViewModel? axisChannel = null;

                sbyte index = entry.ViewIndex;
                if (index >= 0 && index < channelCollections.Length)
                {
                    Guid oscId = _oscilloscope.ID;
                    axisChannel = new(entry, oscId);
                    channelCollections[index].Add(axisChannel);
                }
            }

            // Empty slots are skipped, so the position in the outer collection need not match the
            // view index. For example, channels only in views 0 and 2 end up at positions 0 and 1.
            for (int i = 0; i < channelCollections.Length; i++)
            {
                if (channelCollections[i].Count > 0)
                {
                    collections.Add(new ReadOnlyObservableCollection<IOscilloscopeChannelViewModel>(channelCollections[i]));
                }
            }

            // The old view models are disposed only after the new collections have replaced them.
            var oldChannelCollection = ChannelCollections;
            ChannelCollections = new ReadOnlyObservableCollection<ReadOnlyObservableCollection<IOscilloscopeChannelViewModel>>(collections);

            if (oldChannelCollection != null)
            {
                foreach (var collection in oldChannelCollection)
                {
                    foreach (var item in collection)
                    {
                        (item as OscilloscopeChannelViewModel)!.Dispose();
                    }
                }
            }

            // Raised by hand because ChannelCollections is a plain auto-property that raises no
            // event of its own.
            OnPropertyChanged(nameof(ChannelCollections));
        }
    }
}
