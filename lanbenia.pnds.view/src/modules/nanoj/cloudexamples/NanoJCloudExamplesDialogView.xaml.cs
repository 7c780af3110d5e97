using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.modules.nanoj.cloudexamples;

/// <summary>
/// The NanoJ cloud examples: choose an example and import it into the project.
/// </summary>
public partial class NanoJCloudExamplesDialogView : InjectedUserControl
{
    public NanoJCloudExamplesDialogView()
    {
        InitializeComponent();
    }
}
