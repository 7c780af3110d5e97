/*
 * Settings for one oscilloscope capture: repetition, duration, interval, realtime and continuous
 * flags, and start and stop options, each with a trigger condition, address and value. It also
 * holds an overlap mode and two channel lists. The lists start empty; the two trigger addresses
 * have no initializer and stay null until set.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.shared;

using System;
using System.Collections.Generic;

namespace lanbenia.pnds.model.persistance.tree.module;

[Serializable]
public class OscilloscopeSettingsDataItem : DataItem
{
    public bool Repetitive { get; set; }

    public uint Duration { get; set; }

    public ushort Interval { get; set; }

    public bool Realtime { get; set; }

    public bool Continuous { get; set; }

    public OscilloscopeStartOption StartOption { get; set; }

    public OscilloscopeTriggerCondition StartTriggerCondition { get; set; }

    public OdAddressDataItem StartTriggerAddress { get; set; }

    public long StartTriggerValue { get; set; }

    public OscilloscopeStopOption StopOption { get; set; }

    public OscilloscopeTriggerCondition StopTriggerCondition { get; set; }

    public OdAddressDataItem StopTriggerAddress { get; set; }

    public long StopTriggerValue { get; set; }

    public OscilloscopeOverlap Overlap { get; set; }

    public List<OscilloscopeChannelDataItem> Channels { get; set; } = new();

    /// <summary>
    /// Kept apart from Channels; both hold the same channel type, and nothing here moves entries
    /// between them.
    /// </summary>
    public List<OscilloscopeChannelDataItem> PrivateChannels { get; set; } = new();
}
