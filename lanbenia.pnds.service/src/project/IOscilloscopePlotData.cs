/*
 * Contract for one oscilloscope curve: a named list of measured samples tied to a channel entry
 * and an oscilloscope settings entry.
 */
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using System.Collections.Generic;

namespace lanbenia.pnds.service.project
{
    public interface IOscilloscopePlotData
    {
        OscilloscopeChannelDataEntry Channel { get; }
        List<IObjectDictionaryEntryMeasuredValue> Data { get; }
        string Name { get; }
        OscilloscopeSettingsDataEntry Settings { get; }
    }
}
