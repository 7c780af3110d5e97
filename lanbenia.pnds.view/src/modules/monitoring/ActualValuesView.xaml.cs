using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.view.modules.monitoring;

/// <summary>
/// Actual values: the monitoring modules with their groups of monitored values.
/// </summary>
public partial class ActualValuesView : InjectedUserControl
{
    public ActualValuesView()
    {
        InitializeComponent();
    }
}
