using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.modules.oscilloscope;

/// <summary>
/// The oscilloscope: its toolbar, settings and plot, in its own window (OscilloscopeWindow) or
/// inline in the main window.
/// </summary>
public partial class OscilloscopeView : InjectedUserControl
{
    public OscilloscopeView()
    {
        InitializeComponent();
    }
}
