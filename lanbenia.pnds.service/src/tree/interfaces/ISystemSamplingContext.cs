/*
 * Sampling run over oscilloscope channels. Configure takes the channels, Activate and Deactivate
 * switch the run on and off, and ProcessSampledData accepts lists of sampled elements. The session
 * number, last known sampler state, running flag and error text can be read. Property change
 * notification can be toggled, and the run is disposable.
 */
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.services.nanolib.service.iface;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace lanbenia.pnds.service.tree.interfaces
{
    public interface ISystemSamplingContext : IDisposable, INotifyPropertyChanged
    {
        ulong SamplingSession { get; }
        IEnumerable<OscilloscopeChannelDataEntry> Channels { get; }
        bool NotifyPropertyChangedEnabled { get; set; }
        Nlc.SamplerState LastKnownState { get; }
        bool Running { get; }
        string Error { get; }

        void Configure(IEnumerable<OscilloscopeChannelDataEntry> oscilloscopeChannels);
        void Activate();
        void Deactivate();
        void ProcessSampledData(List<ISampledObjectDictionaryElementsList> sampledData);
    }
}
