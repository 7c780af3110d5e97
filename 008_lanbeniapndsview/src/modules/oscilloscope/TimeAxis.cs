using System.Windows.Controls;
using System.Windows.Data;

namespace lanbenia.pnds.view.modules.oscilloscope
{
    public class TimeAxis : Canvas
    {
        public TimeAxis(Binding markerStrokeBinding)
        {
        }
    }
}
