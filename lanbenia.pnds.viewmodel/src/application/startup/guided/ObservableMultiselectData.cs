using CommunityToolkit.Mvvm.ComponentModel;

namespace lanbenia.pnds.viewmodel.application.startup.guided;

/// <summary>
/// One entry of a multi-select list (a check box or chip): the value it stands for, the label
/// shown for it, and whether it is selected and enabled.
/// </summary>
public partial class ObservableMultiselectData<T> : ObservableObject
{
    public ObservableMultiselectData(T value, string key, bool isSelected, bool isEnabled)
    {
        Value = value;
        Key = key;
        _isSelected = isSelected;
        _isEnabled = isEnabled;
    }

    public T Value { get; }

    public string Key { get; }

    [ObservableProperty] private bool _isSelected;

    [ObservableProperty] private bool _isEnabled;
}
