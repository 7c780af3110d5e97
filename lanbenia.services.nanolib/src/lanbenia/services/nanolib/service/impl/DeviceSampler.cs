using System;
using Nlc;
using lanbenia.services.nanolib.service.iface;

namespace lanbenia.services.nanolib.service.impl {

    /// <summary>
    /// A wrapper for the untyped sampler interfaces
    /// of the nanoLibmor Basic functionality 
    /// </summary>
    public class DeviceSampler : IDeviceSampler, IDisposable {

        /// <summary>
        /// The handle to the device to be controlled
        /// </summary>
        private readonly DeviceHandle deviceHandle;

        /// <summary>
        /// Lock for working with the sampler interface
        /// </summary>
        private readonly object interfaceLock;

        /// <summary>
        /// Lock for working with the sampler notification state
        /// </summary>
        private readonly object notificationLock;

        /// <summary>
        /// Lock for checking/modifying sampler state
        /// </summary>
        private readonly object runningLock;

        /// <summary>
        /// The sampler interface of the nanoLibmor library
        /// </summary>
        private SamplerInterface samplerInterface;

        /// <summary>
        /// Mapper for central notifications of sampler state changes
        /// </summary>
        private SamplerNotification samplerNotification;

        /// <summary>
        /// Is the sampler running?
        /// </summary>
        private volatile bool running;

        /// <summary>
        /// Callback signature for sampler state change notifications
        /// </summary>
        private Notification notification;

        /// <summary>
        /// Context to be transferred with sampler state change notifications
        /// </summary>
        private object notificationContext;

        /// <summary>
        /// The sampler interface is fetched once here and kept until Dispose; deviceHandle selects
        /// the device that every call addresses.
        /// </summary>
        public DeviceSampler(NanoLibAccessor accessor, DeviceHandle deviceHandle) {
            running = false;
            notification = null;
            notificationContext = null;
            samplerNotification = null;

            this.deviceHandle = deviceHandle;
            samplerInterface = accessor.getSamplerInterface();

            interfaceLock = new object();
            runningLock = new object();
            notificationLock = new object();            
        }

        public DeviceHandle Device { get => deviceHandle; }

        /// <inheritdoc/>
        public bool Running {
            get {
                bool result;
                lock (runningLock) {
                    result = running;
                }
                return result;
            }
            private set {
                lock (runningLock) {
                    running = value;
                }
            }
        }

        /// <inheritdoc/>
        public SamplerState State => CheckedResult(GetState()).getResult();

        /// <inheritdoc/>
        public ResultVoid LastError => GetLastError();

        /// <inheritdoc/>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc/>
        public void Configure(SamplerConfiguration configuration) {
            // Throws PnDCommException when the result has an error, while ConfigureSampler hands
            // the result back unchecked.
            CheckResult(ConfigureSampler(configuration));
        }

        /// <inheritdoc/>
        public ResultVoid ConfigureSampler(SamplerConfiguration configuration) {
            lock (interfaceLock) {
                return DoConfigureSampler(configuration);
            }
        }

        /// <inheritdoc/>
        public SampleDataVector GetData() => CheckedResult(GetSampledData()).getResult();

        /// <inheritdoc/>
        public ResultVoid GetLastError() {
            lock (interfaceLock) {
                return DoGetLastError();
            }
        }

        /// <inheritdoc/>
        public ResultSampleDataArray GetSampledData() {
            lock (interfaceLock) {
                return DoGetSampledData();
            }
        }

        /// <inheritdoc/>
        public ResultSamplerState GetState() {
            lock (interfaceLock) {
                return DoGetState();
            }
        }

        /// <inheritdoc/>
        public void SetNotificationContext(Notification notification, Object context) {
            lock (notificationLock) {
                this.notification = notification;
                this.notificationContext = context;
            }
        }

        /// <inheritdoc/>
        public void Start() {
            // Throws PnDCommException on an error result, while StartSampler returns the result
            // unchecked.
            CheckResult(StartSampler());
        }

        /// <inheritdoc/>
        public ResultVoid StartSampler() {
            lock (interfaceLock) {
                return ActivateSampler();
            }
        }

        /// <inheritdoc/>
        public void Stop() {
            // Calls stop only when Running is true, so stopping a sampler that has finished or
            // never started does not reach the library.
            CheckResult(Deactivate(false));
        }

        /// <inheritdoc/>
        public ResultVoid StopSampler() {
            // Unlike Stop, this always calls stop on the library, whatever Running says.
            lock (interfaceLock) {
                return DeactivateSampler();
            }
        }

        /// <inheritdoc/>
        public ResultVoid Deactivate() {
            lock (interfaceLock) {
                return Deactivate(false);
            }
        }

        /// <summary>
        /// Only the disposing path releases anything; with false nothing is done.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                lock (interfaceLock) {
                    SamplerInterface localInterface = samplerInterface;
                    // A second Dispose finds the field null and returns here.
                    if (localInterface == null)
                        return;
                    // disposing is true in this branch, so this passes false: stop is called only
                    // if Running, Running is then cleared, and the stop result is not checked.
                    Deactivate(!disposing);
                    // Cleared before the interface is disposed, so later calls fail in
                    // EnsureInterface with InvalidOperationException instead of reaching a
                    // disposed object.
                    samplerInterface = null;
                    localInterface.Dispose();
                    // The mapper exists only if some start ran with a callback set.
                    if (samplerNotification == null)
                        return;
                    samplerNotification.Dispose();
                }

            }
        }

        /// <summary>
        /// Starts the sampler of the device and registers the
        /// notification mapper if a notification callback is set.
        /// </summary>
        private ResultVoid ActivateSampler() {
            EnsureInterface();
            Notification localNotification;
            // The callback is read once here; setting it after Start does not register the mapper
            // for that run, though a registered mapper forwards to whatever callback is current.
            lock (notificationLock) {
                localNotification = notification;
            }
            SamplerNotify localSamplerNotify = null;
            if (localNotification != null) {
                // One mapper is created lazily and reused by every later start; it is disposed
                // only in Dispose.
                if (samplerNotification == null) {
                    samplerNotification = new SamplerNotification(this);
                }
                localSamplerNotify = samplerNotification;
            }

            // Set before start because the library may notify during the call and
            // HandleNotification may clear the flag; setting it afterwards would overwrite that. A
            // failed start resets it.
            Running = true;
            // Without a callback a null notify object is passed. The 0L comes back as
            // applicationData, which HandleNotification ignores.
            ResultVoid result = samplerInterface.start(deviceHandle, localSamplerNotify, 0L);
            if (result.hasError()) {
                Running = false;
            }
            return result;
        }

        /// <summary>
        /// Stops the sampler and marks the sampler state with running = false.
        /// </summary>
        private ResultVoid DeactivateSampler(bool destroying = false) {
            EnsureInterface();
            ResultVoid result = samplerInterface.stop(deviceHandle);
            // With destroying true the flag is left as it is.
            if (!destroying) {
                Running = false;
            }
            return result;
        }

        /// <summary>
        /// Conditional deactivation (otherwise states inconsistency will occur at dispose)
        /// </summary>
        private ResultVoid Deactivate(bool destroying) {
            // When not running, stop is skipped and a new ResultVoid is returned in its place.
            return Running ? DeactivateSampler(destroying) : new ResultVoid();
        }    
        
        /// <summary>
        /// Request configuration of the sampler of the device,
        /// such as sample interval and trigger.
        /// This is only possible when the required conditions are met!
        /// </summary>
        private ResultVoid DoConfigureSampler(SamplerConfiguration configuration) {
            EnsureInterface();
            return samplerInterface.configure(deviceHandle, configuration);
        }

        
        /// <summary>
        /// Read the current sampler state of the device.
        /// 
        /// See the documentation of SamplerState for details
        /// on the sampler's state machine.
        /// </summary>
        private ResultSamplerState DoGetState() {
            EnsureInterface();
            return samplerInterface.getState(deviceHandle);
        }

        /// <summary>
        /// Allows read access of the last error that occured on
        /// the device during sampling.
        /// </summary>
        private ResultVoid DoGetLastError() {
            EnsureInterface();
            return samplerInterface.getLastError(deviceHandle);
        }

        /// <summary>
        /// Return the sampled data after sampler termination.
        /// The sampled data may only be queried if the device's
        /// sampler is not running.
        /// </summary>
        private ResultSampleDataArray DoGetSampledData() {
            EnsureInterface();
            return samplerInterface.getData(deviceHandle);
        }        

        /// <summary>
        /// Translating and forwarding sampler state change notifications
        /// to subscribed clients.
        /// </summary>
        private void HandleNotification(ResultVoid samplerLastError, SamplerState samplerState, SampleDataVector samplerSampleDatas, long applicationData) {
            // Exceptions from the callback are dropped so the flag update below still runs.
            try {
                // The callback runs while notificationLock is held, so SetNotificationContext
                // blocks until it returns.
                lock (notificationLock) {
                    if (notification != null) {
                        notification(notificationContext, samplerLastError, samplerState, samplerSampleDatas);
                    }
                }
            } catch (Exception) {
                // ignore for the time being
            }
            // Only Ready and Running keep the flag; any other state means sampling ended, so Stop
            // and Dispose will not call stop again.
            if (samplerState != SamplerState.Ready && samplerState != SamplerState.Running) {
                Running = false;
            }
        }

        

        /// <summary>
        /// Validates, whether the sampler interface is valid
        /// before actual use.
        /// </summary>
        private void EnsureInterface() {
            // samplerInterface is null only after Dispose.
            if (samplerInterface == null) {
                throw new System.InvalidOperationException(Properties.Resources.DeviceSampler_EnsureInterface_Invalid_sampler_interface_);
            }
        }

        /// <summary>
        /// throws a PnDCommException if the nanoLibmor result has an error
        /// </summary>
        private void CheckResult(Result result) {
            if (result.hasError()) {
                throw new PnDCommException(result); 
            }
        }

        /// <summary>
        /// throws a PnDCommException if the nanoLibmor result has an error,
        /// otherwise returns the result
        /// </summary>
        private T CheckedResult<T>(T result) where T : Result {
            CheckResult(result);
            return result; 
        }

        /// <summary>
        /// Mapper for central notifications of sampler state changes
        /// </summary>
        protected internal class SamplerNotification : SamplerNotify {
            /// <summary>
            /// Holds the owning sampler so library notifications reach its HandleNotification.
            /// </summary>
            private readonly DeviceSampler deviceSampler;

            public SamplerNotification(DeviceSampler deviceSampler) {
                this.deviceSampler = deviceSampler;
            }

            public override void notify(ResultVoid lastError, SamplerState samplerState, SampleDataVector sampleDatas, long applicationData) {
                deviceSampler.HandleNotification(lastError, samplerState, sampleDatas, applicationData);
            }
        }
    }
}
