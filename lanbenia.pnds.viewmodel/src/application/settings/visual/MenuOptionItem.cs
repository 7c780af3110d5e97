using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using lanbenia.pnds.service.settings;

namespace lanbenia.pnds.viewmodel.application.settings.visual;

/// <summary>
/// One option of the selected settings menu as the settings window edits it: the value typed in
/// is kept apart from the option until the settings are applied, and checked against the
/// option's kind.
/// </summary>
public partial class MenuOptionItem : ObservableObject
{
    public MenuOptionItem(SettingsOption option)
    {
        Option = option;
        _selectedValue = option.Value;
        HasValidationError = !IsValid(option.Value);
    }

    public SettingsOption Option { get; }

    public string Name => Option.Name;

    public SettingsOptionType Type => Option.Type;

    /// <summary>
    /// The option's default value in its stored text form.
    /// </summary>
    public string DefaultValue => Convert.ToString(Option.Default, CultureInfo.InvariantCulture) ?? string.Empty;

    [ObservableProperty] private string _selectedValue;

    [ObservableProperty] private bool _hasValidationError;

    partial void OnSelectedValueChanged(string value) => HasValidationError = !IsValid(value);

    /// <summary>
    /// A number option must hold a number and a check box option true or false, as the settings
    /// are parsed when applied; text and paths take any value.
    /// </summary>
    private bool IsValid(string value)
    {
        return Type switch
        {
            SettingsOptionType.Int => int.TryParse(value, out _),
            SettingsOptionType.Double => double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _),
            SettingsOptionType.Checkbox => bool.TryParse(value, out _),
            _ => true,
        };
    }
}
