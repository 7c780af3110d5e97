using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using lanbenia.pnds.viewmodel.modules.oscilloscope;

namespace lanbenia.pnds.view.modules.oscilloscope
{
    internal abstract class PnDOscilloscopeViewBase : Control, IPnDOscilloscopeView, INotifyPropertyChanged
    {
        protected PnDOscilloscopeViewBase(IPnDOscilloscopeViewContainer container)
        {
            Container = container;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract event TimeTicksChangedEventHandler TimeTicksChanged;

        public abstract event ViewPortChangedEventHandler ViewPortWorldChanged;

        public abstract ReadOnlyObservableCollection<IOscilloscopeChannelViewModel> Channels { get; set; }

        protected IPnDOscilloscopeViewContainer Container { get; }

        protected abstract void OnViewPortWorldChanged(bool forcedUpdate = false);

        protected abstract void Draw(bool forceDrawDataCharts);

        protected abstract void UpdateMarker();

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
