using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.modules.odmonitor;

/// <summary>
/// The object dictionary monitor: read, export, import, compare and store the device's values.
/// </summary>
public partial class OdMonitorView : InjectedUserControl
{
    public OdMonitorView()
    {
        InitializeComponent();
    }
}
