using System;

namespace lanbenia.pnds.service.project;

/// <summary>
/// The Paused flag stops work only for a while; Active turns monitoring on or off.
/// </summary>
public interface IMonitoringService
{
    /// <summary>
    /// Whetner the service is currently active or not
    /// </summary>
    bool Active { get; set; }

    /// <summary>
    /// Whetner the service is temporarily paused.
    /// </summary>
    bool Paused { get; set; }

    /// <summary>
    /// Raised when <see cref="Active">Active</see> gets a new Value.
    /// </summary>
    event Action MonitoringActiveChanged;
}
