/*
 * Holds the monitoring Active and Paused flags, which start as active and not paused. Every set of
 * either flag raises MonitoringActiveChanged, even when the value does not change.
 */
using System;

namespace lanbenia.pnds.service.project;

public class MonitoringService : IMonitoringService
{
    bool _active = true;
    bool _paused = false;

    public bool Active { get => _active; set { _active = value; MonitoringActiveChanged?.Invoke(); } }
    public bool Paused { get => _paused; set { _paused = value; MonitoringActiveChanged?.Invoke(); } }
    public event Action MonitoringActiveChanged;
}
