using System.Collections.Concurrent;
using lanbenia.pnds.tests.nanolib;
using lanbenia.services.nanolib.service.iface;
using Nlc;

namespace lanbenia.pnds.tests.viewmodel.modules;

// The oscilloscope with triggers: SystemSamplingContext.ConfigureOscilloscope sets the start
// trigger's condition, address and value, and for "Normal, software, duration 0, stop trigger" the
// stop trigger; its channels' PnDSystem loads WPF here, so the configuration is built as it builds
// it and runs through the system's DeviceSampler, whose notifications the context waits on.
[Collection("nanolib")]
public class OscilloscopeTriggerTests
{
    private const ushort Step = 0x2500;
    private const byte StepSub = 0x20;

    [Fact]
    public void SamplingBeginsWhenTheStartConditionHoldsAndEndsWhenTheStopConditionHolds()
    {
        BusAdapterTests.WithConnectedDevice(BusType.MODBUS_TCP, (adapter, handle) =>
        {
            var configuration = new SamplerConfiguration { periodMilliseconds = 5 };
            configuration.startTrigger.condition = SamplerTriggerCondition.TC_GREATER;
            configuration.startTrigger.address = new OdIndex(Step, StepSub);
            configuration.startTrigger.value = 0;
            var tracked = new OdIndexVector(1);
            tracked.Add(new OdIndex(Step, StepSub));
            configuration.trackedAddresses = tracked;
            configuration.mode = SamplerMode.Normal;
            configuration.usingSoftwareImplementation = true;
            configuration.stopTrigger.condition = SamplerTriggerCondition.TC_GREATER_OR_EQUAL;
            configuration.stopTrigger.address = new OdIndex(Step, StepSub);
            configuration.stopTrigger.value = 3;
            var values = new ConcurrentQueue<long>();

            IDeviceSampler sampler = adapter.GetDeviceSampler(handle);
            sampler.SetNotificationContext((context, error, state, data) =>
            {
                foreach (SampleData sample in data)
                {
                    values.Enqueue(sample.sampledValues[0].value);
                }
            }, null);
            sampler.Configure(configuration);
            sampler.Start();
            Thread.Sleep(100);
            Assert.Empty(values);

            adapter.WriteObject(handle, Step, StepSub, 1, 32);
            Assert.True(SpinWait.SpinUntil(() => !values.IsEmpty, 2000));
            Assert.True(sampler.Running);
            adapter.WriteObject(handle, Step, StepSub, 3, 32);
            Assert.True(SpinWait.SpinUntil(() => !sampler.Running, 2000));

            Assert.Equal(SamplerState.Completed, sampler.State);
            Assert.Equal((1, 3), (values.First(), values.Last()));
            adapter.WriteObject(handle, Step, StepSub, 0, 32);
            adapter.FreeDeviceSampler(handle);
        });
    }
}
