using lanbenia.pnds.service.settings;
using lanbenia.pnds.viewmodel.application.settings.visual;

namespace lanbenia.pnds.tests.viewmodel.application;

/// <summary>
/// The settings window's edited values: one that applying the settings (which parses numbers in
/// the invariant culture) could not read is flagged, and the option keeps its value.
/// </summary>
public class SettingsTests
{
    [Fact]
    public void AValueTheSettingsCouldNotParseIsFlagged()
    {
        var number = new MenuOptionItem(new SettingsOption { Type = SettingsOptionType.Double, Value = "1.5" });
        var check = new MenuOptionItem(new SettingsOption { Type = SettingsOptionType.Checkbox, Value = "yes" });
        var path = new MenuOptionItem(new SettingsOption { Type = SettingsOptionType.Path, Value = "" });

        Assert.False(number.HasValidationError);
        number.SelectedValue = "1,5";
        Assert.True(number.HasValidationError);
        Assert.Equal("1.5", number.Option.Value);
        Assert.True(check.HasValidationError);
        check.SelectedValue = "True";
        Assert.False(check.HasValidationError);
        Assert.False(path.HasValidationError);
    }
}
