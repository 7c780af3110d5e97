/*
 * Switches listening to nanolib log messages on and off as tasks. Each new log item arrives as a
 * string dictionary, and a separate event signals when logging has stopped. Implementations are
 * disposable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace lanbenia.pnds.service.project
{
    public delegate void NanolibLoggingHandler(Dictionary<string, string> newItem);
    public delegate void StoppedLoggingHandler();

    public interface ITraceLogService : INotifyPropertyChanged, IDisposable
    {
        #region Properties

        bool IsListeningToNanolibLogMessages { get; }

        #endregion

        #region Events

        event NanolibLoggingHandler LogItemsChanged;

        event StoppedLoggingHandler StoppedLogging;

        #endregion

        #region Methods

        public Task EnableNanolibListening();

        public Task DisableNanolibListening();

        #endregion
    }
}
