/*
 * Container for a system's oscilloscope settings and monitoring modules; both lists are empty by
 * default.
 */
using System;
using System.Collections.Generic;

namespace lanbenia.pnds.model.persistance.tree.module;

[Serializable]
public class SnapInsDataItem
{
    public List<OscilloscopeSettingsDataItem> OscilloscopeSettings { get; set; } = new();

    public List<MonitoringDataItem> MonitoringDataItem { get; set; } = new();
}
