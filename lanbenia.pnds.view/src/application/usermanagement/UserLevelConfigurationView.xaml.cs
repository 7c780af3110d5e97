using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.application.usermanagement;

/// <summary>
/// User levels: from which user level each item of the project is visible and editable.
/// </summary>
public partial class UserLevelConfigurationView : InjectedUserControl
{
    public UserLevelConfigurationView()
    {
        InitializeComponent();
    }
}
