using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.modules.console;

/// <summary>
/// The CANopen console: commands typed for the selected device and the answers.
/// </summary>
public partial class CanOpenConsoleView : InjectedUserControl
{
    public CanOpenConsoleView()
    {
        InitializeComponent();
    }
}
