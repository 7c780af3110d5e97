/*
 * Read-only description of an oscilloscope channel for display: labels and unit, current and
 * historical sample series, value range, binding and visibility flags, and line, mark,
 * data-format, bit-number and color styling, with change notification.
 */
using lanbenia.pnds.model.enums;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

namespace lanbenia.pnds.viewmodel.modules.oscilloscope;

public interface IOscilloscopeChannelViewModel
    : INotifyPropertyChanged
{
    string Description { get; }
    string OptionalSystemName { get; }
    string Unit { get; }
    IPnDOscDataSeries DataSeries { get; }
    IReadOnlyList<IPnDOscDataSeries> HistoricalDataSeries { get; }
    double Min { get; }
    double Max { get; }
    bool BoundToChannel { get; }
    bool IsHidden { get; }
    OscilloscopeLineStyle LineStyle { get; }
    OscilloscopeMarkStyle MarkStyle { get; }
    OscilloscopeDataFormat DataFormat { get; }
    byte BitNumber { get; }
    Color Color { get; }
}
