/*
 * Read-only view of one oscilloscope channel: its current and historical data series, a min and
 * max, a binding flag and a color, with change notification.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

namespace lanbenia.pnds.viewmodel.modules.oscilloscope
{
    public interface IPnDOscChannel : INotifyPropertyChanged
    {
        string Description { get; }
        IPnDOscDataSeries? DataSeries { get; }
        IReadOnlyList<IPnDOscDataSeries> HistoricalDataSeries { get; }
        double Min { get; }
        double Max { get; }
        bool BoundToChannel { get; }
        Color Color { get; }
    }
}
