using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.viewmodel.application.shared;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.pnds.viewmodel.parameters.complex.nanoj;
using lanbenia.pnds.viewmodel.parameters.single;

namespace lanbenia.pnds.viewmodel.modules.properites;

/// <summary>
/// The properties area (PropertiesView): the control, tree node or monitoring item whose properties
/// were last asked for with a <see cref="ChangePropertiesMessage"/>. Its grid shows that item's
/// Properties and hands its current cell changes to the item's OnCurrentCellChanged; for a NanoJ
/// control the NanoJ variables panel shows below it.
/// </summary>
public partial class PropertiesViewModel : ObservableRecipient, IRecipient<ChangePropertiesMessage>
{
    public PropertiesViewModel(UcNanoJViewModel nanoJConsole)
    {
        NanoJConsole = nanoJConsole;
        IsActive = true;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNanoJVariablesVisible))]
    private IPropertiesParameter? _parameterViewModel;

    /// <summary>
    /// The NanoJ variables panel, which follows the NanoJ entry whose properties are shown.
    /// </summary>
    public UCNanoJVariablesControlsViewModel NanoJVariables { get; } = new();

    /// <summary>
    /// The NanoJ console's settings name box, shown with the NanoJ variables panel.
    /// </summary>
    public UcNanoJViewModel NanoJConsole { get; }

    partial void OnParameterViewModelChanged(IPropertiesParameter? value) => NanoJConsole.Refresh();

    public bool IsNanoJVariablesVisible => ParameterViewModel is PrototypeNanoJControlViewModel;

    public void Receive(ChangePropertiesMessage message) => ParameterViewModel = message.ParameterViewMode;
}
