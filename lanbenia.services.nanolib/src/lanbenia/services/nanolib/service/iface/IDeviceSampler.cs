/*
 * A sampler attached to one device that is configured, started and stopped; its results are either
 * pulled or delivered through a Notification callback along with a context the caller chooses.
 * Most operations appear twice, once as a plain member and once returning a Result type.
 */
using Nlc;
using System;

namespace lanbenia.services.nanolib.service.iface
{
    public delegate void Notification(
      object context,
      ResultVoid error,
      SamplerState state,
      SampleDataVector data
    );

    public interface IDeviceSampler : IDisposable
    {
        DeviceHandle Device { get; }
        bool Running { get; }
        SamplerState State { get; }
        ResultVoid LastError { get; }
        void Configure(SamplerConfiguration configuration);
        void SetNotificationContext(Notification notification, object context);
        void Start();
        void Stop();
        SampleDataVector GetData();
        ResultSamplerState GetState();
        ResultVoid GetLastError();
        ResultVoid ConfigureSampler(SamplerConfiguration configuration);
        ResultVoid StartSampler();
        ResultVoid StopSampler();
        ResultVoid Deactivate();
        ResultSampleDataArray GetSampledData();
    }
}
