using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.od;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.services.nanolib.service.iface;
using Serilog;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace lanbenia.pnds.service.modules.nanoj
{
    /// <summary>
    /// Starts and stops the drive program by writing NanoJ-Control and polling the status, on
    /// dedicated threads. Results are reported through events raised on those threads, not on the
    /// caller's thread.
    /// </summary>
    public class NanoJDeviceCommandsService : INanoJDeviceCommandsService
    {
        /// <summary>
        /// The TimeSpan(long) constructor counts in ticks, so this is 10 ticks, i.e. 1 µs.
        /// TotalMilliseconds then casts to 0, which makes each Sleep(0) only yield the thread.
        /// </summary>
        private readonly TimeSpan _pollingRate = new TimeSpan(10);
        /// <summary>
        /// Set by StopNanoJProgram so that the start thread leaves its monitoring loop. The start
        /// thread resets it when it sees it, and RunNanoJProgram clears it before a new start.
        /// </summary>
        private volatile bool startCanceled = false;
        private Thread? _startThread { get; set; }
        private Thread? _stopThread { get; set; }

        public event EventHandler<EventArgs>? RaiseNanoJStarted;

        protected virtual void OnRaiseNanoJStarted(EventArgs e)
        {
            EventHandler<EventArgs>? handler = RaiseNanoJStarted;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<EventArgs>? RaiseNanoJStopped;
        protected virtual void OnRaiseNanoJStopped(EventArgs e)
        {
            EventHandler<EventArgs>? handler = RaiseNanoJStopped;

            if (handler != null)
            {
                handler(this, e);
            }
        }


        /// <summary>
        /// Error that occurred by using nanoj commands like start/stop.
        /// </summary>
        public event EventHandler<NanoJProgramStatus>? RaiseNanoJHasError;
        protected virtual void OnRaiseNanoJHasError(NanoJProgramStatus e)
        {
            EventHandler<NanoJProgramStatus>? handler = RaiseNanoJHasError;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Only one start thread at a time; a second call while one is alive reports
        /// NanoJProgramAlreadyRunning.
        /// </summary>
        public void RunNanoJProgram(ISystemDevice system)
        {
            if (_startThread != null && _startThread.IsAlive)
            {
                OnRaiseNanoJHasError(NanoJProgramStatus.NanoJProgramAlreadyRunning);
                return;
            }

            startCanceled = false;
            _startThread = new Thread(() => RunGuarded(() =>
            {
                //timeout for obtaining the "NanoJ status is running"
                int timeout = 5000;
                bool resultSuccess = false;

                // Status bit 0x4 is treated as the error flag and bit 0x1 as running. An error or
                // an already running program ends the thread before any write.
                if ((system.NanoJStatus & 0x4) > 0)
                {
                    this.OnRaiseNanoJHasError(NanoJProgramStatus.IsInErrorState);
                    return;
                }
                else if ((system.NanoJStatus & 0x1) > 0)
                {
                    this.OnRaiseNanoJHasError(NanoJProgramStatus.NanoJProgramAlreadyRunning);
                    return;
                }

                //NanoJ-Control set to 1
                system.WriteObject(OdAddress.NanoJControl_x2300_x00.Index,
                    OdAddress.NanoJControl_x2300_x00.SubIndex, (long)1);

                // watch and wait for successful start
                var watch = new Stopwatch();
                watch.Start();
                // Waits up to 5 s for the running bit after control is set to 1. The error flag
                // ends the wait at once.
                while (watch.ElapsedMilliseconds < timeout)
                {
                    if ((system.NanoJStatus & 0x4) > 0)
                    {
                        resultSuccess = false;
                        this.OnRaiseNanoJHasError(NanoJProgramStatus.IsInErrorState);
                        return;
                    }

                    if ((system.NanoJStatus & 0x1) > 0)
                    {
                        OnRaiseNanoJStarted(EventArgs.Empty);
                        resultSuccess = true;
                        break;
                    }

                    Thread.Sleep((int)_pollingRate.TotalMilliseconds);
                }

                // If running is never seen, control is reset to 0 so the drive does not start
                // later without being watched.
                if (!resultSuccess)
                {
                    system.WriteObject(OdAddress.NanoJControl_x2300_x00.Index,
                    OdAddress.NanoJControl_x2300_x00.SubIndex, (long)0);
                    this.OnRaiseNanoJHasError(NanoJProgramStatus.MultipleStart);
                    return;
                }

                // Keeps watching after a successful start until the program stops, errors or
                // StopNanoJProgram sets startCanceled. A stop seen here raises RaiseNanoJStopped.
                while (resultSuccess)
                {
                    if (startCanceled)
                    {
                        startCanceled = false;
                        return;
                    }

                    try
                    {
                        if ((system.NanoJStatus & 0x4) > 0)
                        {
                            this.OnRaiseNanoJHasError(NanoJProgramStatus.IsInErrorState);
                            return;
                        }
                        else if ((system.NanoJStatus & 0x1) == 0)
                        {
                            this.OnRaiseNanoJStopped(EventArgs.Empty);
                            resultSuccess = false;
                        }

                        Thread.Sleep((int)_pollingRate.TotalMilliseconds);
                    }
                    catch (Exception e)
                    {
                        resultSuccess = false;
                        this.OnRaiseNanoJHasError(NanoJProgramStatus.IsInErrorState);
                        Log.Error("NanoJ status unknown. The following error occured: {0}", e.Message);
                    }
                }
            }));

            _startThread.Start();
        }


        /// <summary>
        /// Ignored while a stop thread is alive. It always cancels the monitoring of the start
        /// thread first, so that thread does not also report the stop.
        /// </summary>
        public void StopNanoJProgram(ISystemDevice system)
        {
            if(_stopThread != null && _stopThread.IsAlive)
            {
                return;
            }

            startCanceled = true;

            _stopThread = new Thread(() => RunGuarded(() =>
            {
                bool resultSuccess = true;

                //timeout for obtaining the "NanoJ status is stopped"
                int timeout = 5000;

                int nanoJStatus = (int)system.ReadObject(OdAddress.NanoJStatus_x2301_x00.Index,
                    OdAddress.NanoJStatus_x2301_x00.SubIndex);

                // The error flag is reported first. If the program is already stopped, Stopped is
                // raised without writing to the drive.
                if ((nanoJStatus & 0x4) > 0)
                {
                    this.OnRaiseNanoJHasError(NanoJProgramStatus.IsInErrorState);
                    return;
                }
                else if((nanoJStatus & 0x1) == 0)
                {
                    this.OnRaiseNanoJStopped(EventArgs.Empty);
                    return;
                }

                // NanoJ-Control set to 0 
                system.WriteObject(OdAddress.NanoJControl_x2300_x00.Index,
                    OdAddress.NanoJControl_x2300_x00.SubIndex, (long)0);

                // watch and wait for successful stop
                var watch = new Stopwatch();
                watch.Start();
                // Polls up to 5 s for the running bit to clear; if it never clears,
                // UnableToStop is reported.
                while (resultSuccess && watch.ElapsedMilliseconds < timeout)
                {
                    nanoJStatus = (int)system.ReadObject(OdAddress.NanoJStatus_x2301_x00.Index,
                        OdAddress.NanoJStatus_x2301_x00.SubIndex);
                    if ((nanoJStatus & 0x4) > 0)
                    {
                        this.OnRaiseNanoJHasError(NanoJProgramStatus.IsInErrorState);
                        return;
                    }
                    else if ((nanoJStatus & 0x1) == 0)
                    {
                        this.OnRaiseNanoJStopped(EventArgs.Empty);
                        resultSuccess = false;
                    }

                    Thread.Sleep((int)_pollingRate.TotalMilliseconds);
                }

                if (resultSuccess)
                {
                    this.OnRaiseNanoJHasError(NanoJProgramStatus.UnableToStop);
                }

                return;
            }));

            _stopThread.Start();
        }

        private void RunGuarded(Action body)
        {
            try
            {
                body();
            }
            catch (Exception e)
            {
                this.OnRaiseNanoJHasError(NanoJProgramStatus.IsInErrorState);
                Log.Error("NanoJ status unknown. The following error occured: {0}", e.Message);
            }
        }


        public event NanoJUploadEventHandler NanoJUploadProgress;

        /// <summary>
        /// Upper bound for a NanoJ upload; a stuck device must not block the caller forever.
        /// </summary>
        internal TimeSpan UploadTimeout { get; set; } = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Pause between the reboot command and the first reconnect attempt.
        /// </summary>
        internal TimeSpan RebootDelay { get; set; } = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Upper bound for re-establishing the device connection after a NanoJ removal reboot.
        /// </summary>
        internal TimeSpan ReconnectTimeout { get; set; } = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Pause between two connect attempts while waiting for the device to come back.
        /// </summary>
        internal TimeSpan ReconnectInterval { get; set; } = TimeSpan.FromSeconds(1);

        private CancellationTokenSource? uploadCTS;

        /// <summary>
        /// Uploads the compiled program to the drive. Completes when the upload finished, failed,
        /// timed out or was cancelled via <see cref="CancelUpload"/>.
        /// </summary>
        public async Task UploadNanoJ(byte[] binaryFile, PnDSystem targetSystem)
        {
            // Without a file or a connected device, it returns without uploading or throwing.
            if (binaryFile == null || targetSystem?.SystemDevice.IsConnectedAny != true)
            {
                return;
            }

            using var cts = new CancellationTokenSource();
            // Exposes the source for CancelUpload; it is cleared in finally before the using
            // disposes it.
            uploadCTS = cts; // published for the Stop button's UI thread
            try
            {
                await CancelableUpload(binaryFile, targetSystem, cts.Token);
            }
            finally
            {
                uploadCTS = null;
            }
        }

        /// <summary>
        /// Runs the transfer on a background thread and races it against the upload timeout.
        /// A cancelled upload is still awaited so that its result is observed.
        /// </summary>
        private async Task CancelableUpload(byte[] binaryFile, PnDSystem targetSystem, CancellationToken ct)
        {
            // The token is checked only before the transfer begins. Once UpdateNanoJ is running,
            // cancelling only ends the wait.
            var uploadTask = Task.Run(() =>
            {
                ct.ThrowIfCancellationRequested();
                targetSystem.SystemDevice.UpdateNanoJ(binaryFile, UploadNanoJCallback);
            }, ct);

            // The delay uses the same token, so cancelling ends the delay as well and WhenAny
            // returns.
            var finished = await Task.WhenAny(uploadTask, Task.Delay(UploadTimeout, ct));
            // A transfer that faulted after cancel was requested is treated as cancelled, not as
            // its own error.
            var cancelledDuringUpload = ct.IsCancellationRequested && uploadTask.IsFaulted;
            if (finished == uploadTask && !cancelledDuringUpload)
            {
                await uploadTask;
                return;
            }

            // On cancel, the transfer is awaited to its end before TaskCanceledException is
            // thrown. On timeout, it is left running and TimeoutException is thrown.
            if (ct.IsCancellationRequested)
            {
                await WaitForTransferEndAsync(uploadTask);
                throw new TaskCanceledException("NanoJ upload was cancelled by the user.");
            }

            throw new TimeoutException(
                $"NanoJ upload did not finish within {UploadTimeout.TotalSeconds:0} s. " +
                $"The device may still be programming.");
        }

        /// <summary>
        /// Waits for a cancelled transfer to end and observes its outcome, so its exception
        /// does not go unobserved.
        /// </summary>
        private static async Task WaitForTransferEndAsync(Task uploadTask)
        {
            try
            {
                await uploadTask;
            }
            catch (OperationCanceledException)
            {
                // expected result of a successful cancellation
            }
            catch (Exception e)
            {
                Log.Warning(e, "NanoJ upload failed after it was cancelled");
            }
        }

        /// <summary>
        /// Requests cancellation of a running <see cref="UploadNanoJ"/>.
        /// </summary>
        public void CancelUpload()
        {
            // Reads the field once, so a concurrent reset to null between the check and the call
            // does no harm.
            var cts = uploadCTS;
            try
            {
                cts?.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // the upload finished in the meantime
            }
        }

        /// <summary>
        /// Removes the program, reboots and disconnects the drive on a worker thread, then
        /// reconnects. Without a connection it does nothing.
        /// </summary>
        public async Task RemoveNanoJAsyncRestart(PnDSystem targetSystem)
        {
            var systemDevice = targetSystem?.SystemDevice;
            if (systemDevice?.IsConnectedAny != true)
            {
                return; // no connection -> nothing to do
            }

            await Task.Run(() =>
            {
                systemDevice.RemoveProgramNanoJ();
                systemDevice.RebootAndDisconnect();
            }, CancellationToken.None).ConfigureAwait(false);

            await ReconnectAfterRebootAsync(targetSystem, systemDevice).ConfigureAwait(false);
        }

        /// <summary>
        /// Waits for the drive to reboot and tries to re-establish the connection until it is
        /// back or the reconnect timeout elapses.
        /// </summary>
        private async Task ReconnectAfterRebootAsync(PnDSystem targetSystem, ISystemDevice systemDevice)
        {
            try
            {
                // Gives the drive time to go down before the first Connect attempt.
                await Task.Delay(RebootDelay, CancellationToken.None).ConfigureAwait(false);

                var stopwatch = Stopwatch.StartNew();
                // Stops trying when the device is back, the timeout passes, or the system no
                // longer holds this device.
                while (IsDeviceOfSystem(targetSystem, systemDevice)
                       && !systemDevice.IsConnectedAny
                       && stopwatch.Elapsed < ReconnectTimeout)
                {
                    systemDevice.Connect();
                    await Task.Delay(ReconnectInterval, CancellationToken.None).ConfigureAwait(false);
                }
            }
            finally
            {
                // Re-arm auto-connect, unless the device was released or replaced in the meantime.
                if (IsDeviceOfSystem(targetSystem, systemDevice))
                {
                    // Only this device gets AutoConnect again; a replacement device is left
                    // untouched.
                    systemDevice.AutoConnect = true;
                }
            }

            if (!IsDeviceOfSystem(targetSystem, systemDevice))
            {
                Log.Information("NanoJ remove: the device was released during the reconnect; reconnect abandoned.");
            }
            else if (!systemDevice.IsConnectedAny)
            {
                Log.Warning("NanoJ remove: the device did not reconnect within {Timeout} s after the reboot; auto-connect keeps trying.",
                    ReconnectTimeout.TotalSeconds);
            }
        }

        /// <summary>
        /// Whether the system object is not disposed and still holds the given device.
        /// </summary>
        private static bool IsDeviceOfSystem(PnDSystem targetSystem, ISystemDevice systemDevice)
            => !targetSystem.Disposed && ReferenceEquals(targetSystem.SystemDevice, systemDevice);


        /// <summary>
        /// Returns at once when there is no connection. Otherwise it only launches the start
        /// thread; the outcome arrives through the events.
        /// </summary>
        public async Task RunNanoJProgramAsync(PnDSystem targetSystem)
        {
            if (targetSystem == null || !targetSystem.SystemDevice.IsConnectedAny)
            {
                return;
            }

            await Task.Run(() => this.RunNanoJProgram(targetSystem.SystemDevice));
        }

        public async Task StopNanoJProgramAsync(PnDSystem targetSystem)
        {
            if (targetSystem == null || !targetSystem.SystemDevice.IsConnectedAny)
            {
                return;
            }
            
            await Task.Run(() => this.StopNanoJProgram(targetSystem.SystemDevice));
        }

        /// <summary>
        /// Forwards the transfer progress to subscribers and always returns a default result.
        /// </summary>
        private Nlc.ResultVoid UploadNanoJCallback(object sender, Nlc.DataTransferInfo info, int data)
        {
            this.NanoJUploadProgress?.Invoke(sender, info, data);
            return new Nlc.ResultVoid();
        }
    }
}
