using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.modules.nanoj;

/// <summary>
/// The NanoJ editor: the project's files, the Monaco editor, and build, upload, start and stop on the device.
/// </summary>
public partial class PrototypeNanoJEditorView : InjectedUserControl
{
    public PrototypeNanoJEditorView()
    {
        InitializeComponent();
    }
}
