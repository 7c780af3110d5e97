using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.modules.documentviewer;

/// <summary>
/// The document viewer: the system's documents, shown in a browser control.
/// </summary>
public partial class DocumentViewerView : InjectedUserControl
{
    public DocumentViewerView()
    {
        InitializeComponent();
    }
}
