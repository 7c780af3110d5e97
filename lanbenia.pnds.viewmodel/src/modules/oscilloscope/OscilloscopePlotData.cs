using System.Collections.Generic;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;

namespace lanbenia.pnds.viewmodel.modules.oscilloscope;

/// <summary>
/// The samples of one channel, as the oscilloscope's export writes them: earlier runs first, each
/// moved behind the one before it.
/// </summary>
public class OscilloscopePlotData : IOscilloscopePlotData
{
    public OscilloscopePlotData(OscilloscopeChannelDataEntry channel, OscilloscopeSettingsDataEntry settings)
    {
        Channel = channel;
        Settings = settings;
        Data = channel.GetCurveData();
        Name = channel.ChannelName ?? string.Empty;
    }

    public OscilloscopeChannelDataEntry Channel { get; }

    public List<IObjectDictionaryEntryMeasuredValue> Data { get; }

    public string Name { get; }

    public OscilloscopeSettingsDataEntry Settings { get; }
}
