using System.ComponentModel;
using lanbenia.pnds.model.enums;

namespace lanbenia.pnds.view.modules.oscilloscope
{
    /// <summary>
    /// The panel of the data axes beside one oscilloscope view: it gives the axes and the view one
    /// shared number of horizontal ticks.
    /// </summary>
    public interface IPnDOscDataAxisContainer : INotifyPropertyChanged
    {
        int TickCount { get; }

        /// <summary>
        /// Tells the container the data format of the channel shown, which decides the tick count.
        /// </summary>
        void UpdateTickCount(OscilloscopeDataFormat channelDataFormat);
    }
}
