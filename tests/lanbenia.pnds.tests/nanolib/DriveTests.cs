/*
 * Puts the connected CAN drive into motion, runs the adapter's software sampler in continuous mode
 * on the position actual value, then checks three things: samples keep arriving while it runs,
 * their values change, and no more arrive once it is stopped. The notification callback is the
 * only place samples land, so the test reads them from a concurrent queue on its own thread. The
 * calls go in this order: set the callback, configure, start, stop, then free the sampler last.
 */
using System.Collections.Concurrent;
using lanbenia.services.nanolib.service.iface;
using Nlc;

namespace lanbenia.pnds.tests.nanolib;

// The oscilloscope's recording through the bus adapter's device sampler.
[Collection("nanolib")]
public class DriveTests
{
    private const ushort Controlword = 0x6040, ModesOfOperation = 0x6060, PositionActualValue = 0x6064;

    [Fact]
    public void AContinuousSamplerRunGivesChangingValuesUntilStopped()
    {
        BusAdapterTests.WithConnectedDevice(BusType.CAN_BUS, (adapter, handle) =>
        {
            // The drive runs in profile velocity, so its position changes.
            adapter.WriteObject(handle, ModesOfOperation, 0, 3, 8);
            adapter.WriteObject(handle, 0x60FF, 0, 2000, 32);
            // In CiA 402 these controlword steps (shutdown, switch on, enable operation) take the
            // drive through its state machine in order; without them it would not move, and the
            // distinct-value assertion would fail.
            foreach (long command in new long[] { 0x6, 0x7, 0xF })
                adapter.WriteObject(handle, Controlword, 0, command, 16);
            var tracked = new OdIndexVector(1);
            tracked.Add(new OdIndex(PositionActualValue, 0));
            var configuration = new SamplerConfiguration { mode = SamplerMode.Continuous, usingSoftwareImplementation = true, periodMilliseconds = 5 };
            configuration.trackedAddresses = tracked;
            var positions = new ConcurrentQueue<long>();

            IDeviceSampler sampler = adapter.GetDeviceSampler(handle);
            sampler.SetNotificationContext((context, error, state, data) =>
            {
                foreach (SampleData sample in data)
                {
                    SampledValueVector values = sample.sampledValues;
                    for (int i = 0; i < values.Count; i++)
                    {
                        positions.Enqueue(values[i].value);
                    }
                }
            }, null);
            sampler.Configure(configuration);
            sampler.Start();
            // At 5 ms per sample, 60 values take about 300 ms. SpinUntil returns false after 5 s
            // instead of throwing, so a slow sampler is caught by the count assertion further
            // down.
            SpinWait.SpinUntil(() => positions.Count >= 60, 5000);
            Assert.True(sampler.Running);
            sampler.Stop();
            adapter.WriteObject(handle, Controlword, 0, 6, 16);

            Assert.False(sampler.Running);
            Assert.True(positions.Count >= 60);
            Assert.True(positions.Distinct().Count() > 10, "the samples do not change");
            // If the count stays the same over 100 ms after Stop, no callback ran once the sampler
            // was stopped.
            int afterStop = positions.Count;
            Thread.Sleep(100);
            Assert.Equal(afterStop, positions.Count);
            adapter.FreeDeviceSampler(handle);
        });
    }
}
