/*
 * Subscribes to the log events of connected system devices taken from the comm service and
 * forwards each entry through LogItemsChanged. EnableNanolibListening and DisableNanolibListening
 * run on the thread pool. Both hold the lock on the _listened list, which records the subscribed
 * devices and is the state that Disable undoes. Dispose stops listening synchronously if it is on.
 */
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.tree.interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace lanbenia.pnds.service.project
{
    /// <summary>
    /// Collects the device library's log entries of every system device while listening is on,
    /// and hands each on through LogItemsChanged.
    /// </summary>
    public sealed class TraceLogService : ITraceLogService
    {
        private readonly ICommService _commService;
        /// <summary>
        /// Devices currently subscribed. The list also serves as the lock object for Enable and
        /// Disable, so the two never modify it at the same time.
        /// </summary>
        private readonly List<ISystemDevice> _listened = new();
        private bool _isListening;

        public TraceLogService(ICommService commService)
        {
            _commService = commService;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event NanolibLoggingHandler LogItemsChanged;

        public event StoppedLoggingHandler StoppedLogging;

        public bool IsListeningToNanolibLogMessages
        {
            get => _isListening;
            private set
            {
                _isListening = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsListeningToNanolibLogMessages)));
            }
        }

        public Task EnableNanolibListening()
        {
            return Task.Run(() =>
            {
                lock (_listened)
                {
                    // Only devices with connected firmware that are not yet in the list are taken,
                    // so a repeated call subscribes only newly connected devices and never
                    // attaches the handler twice.
                    foreach (ISystemDevice device in _commService.SystemDevices.Where(d => d.IsConnectedFirmware && !_listened.Contains(d)))
                    {
                        device.LogItem += DeviceLogItem;
                        device.InitLogging();
                        _listened.Add(device);
                    }

                    // Set to true even when no device qualified, for example when none is
                    // connected; PropertyChanged is raised on the pool thread.
                    IsListeningToNanolibLogMessages = true;
                }
            });
        }

        public Task DisableNanolibListening()
        {
            return Task.Run(() =>
            {
                lock (_listened)
                {
                    foreach (ISystemDevice device in _listened)
                    {
                        device.LogItem -= DeviceLogItem;
                        device.ShutdownLogging();
                    }

                    // The list is cleared after the loop, because removing items while enumerating
                    // the list would throw.
                    _listened.Clear();
                    IsListeningToNanolibLogMessages = false;
                }

                // Raised after the lock is released, so its handlers run without holding it.
                StoppedLogging?.Invoke();
            });
        }

        private void DeviceLogItem(object sender, Dictionary<string, string> logItem)
        {
            // Runs on whatever thread the device raises LogItem on; the entry is passed on as is.
            LogItemsChanged?.Invoke(logItem);
        }

        public void Dispose()
        {
            // Wait blocks the caller until every subscribed device has been unsubscribed and shut
            // down.
            if (IsListeningToNanolibLogMessages)
            {
                DisableNanolibListening().Wait();
            }
        }
    }
}
