using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.service.tuning;
using lanbenia.pnds.service.tuning.objects;
using lanbenia.pnds.viewmodel.parameters.complex.tuning;

namespace lanbenia.pnds.tests.viewmodel.parameters;

// The tuning job's sliders: a drag previews the shifted value, the release applies it; of two
// linked parameters only one takes input. The presets dialog filters the presets it offers.
public class TuningTests
{
    private static TuningParameter Parameter(uint value, byte subIndex = 1, byte linkedSubIndex = 2) => new()
    {
        Index = 0x3210, SubIndex = subIndex, Value = value,
        IsAllowedLinking = true, LinkedIndex = 0x3210, LinkedSubIndex = linkedSubIndex
    };

    [Fact]
    public void DraggingPreviewsTheShiftAndReleasingAppliesIt()
    {
        TuningParameter parameter = Parameter(200);
        var slider = new UCTuningSliderViewModel(parameter);

        slider.ClickSliderCommand.Execute(null);
        slider.SliderPercentage = 50;
        slider.MoveSliderCommand.Execute(null);
        Assert.Equal(400u, slider.SliderValue);
        Assert.Equal(200u, parameter.Value);

        slider.CalculatePercentageCommand.Execute(null);
        Assert.Equal(400u, parameter.Value);
        Assert.Equal(0, slider.SliderPercentage);
        Assert.False(slider.IsSliderClicked);

        // Down to a third at -100; a percentage past ±100 is ignored.
        slider.SliderPercentage = -100;
        slider.SliderPercentage = 101;
        slider.CalculatePercentageCommand.Execute(null);
        Assert.Equal(133u, parameter.Value);
    }

    [Fact]
    public void OfTwoLinkedParametersOnlyTheOneLinkedUpwardsTakesInput()
    {
        var lower = new UCTuningSliderViewModel(Parameter(10, subIndex: 1, linkedSubIndex: 2));
        var upper = new UCTuningSliderViewModel(Parameter(10, subIndex: 2, linkedSubIndex: 1));
        Assert.True(upper.IsInputAllowed);

        lower.IsLinked = true;
        upper.IsLinked = true;
        Assert.True(lower.IsInputAllowed);
        Assert.False(upper.IsInputAllowed);
    }

    [Fact]
    public void PresetsFilterOnTheirDescriptionIgnoringCase()
    {
        var dialog = new TuningPresetsDialogViewModel
        {
            AllPresets = new([new("a", "Fast Motor"), new("b", "Slow motor"), new("c", "Default")])
        };

        dialog.FilterText = "MOTOR";
        Assert.Equal(["a", "b"], dialog.FilteredPresets.Select(p => p.Key));
        dialog.FilterText = string.Empty;
        Assert.Equal(3, dialog.FilteredPresets.Count);
    }

    // UCTuningViewModel.ApplyPresetAsync: the presets the tuning service offers; the one picked sets
    // the parameters of the entry's selected set, then the sliders are rebuilt.
    [Fact]
    public void APickedPresetSetsTheSelectedSetsParametersAndAnUnknownOneChangesNothing()
    {
        var entry = new TuningModuleEntry();
        entry.CreateDefaultDataEntries();
        TuningParameter p = entry.SelectedTuningParameterSet.ParameterGroups[0].TuningParameters[0];
        uint presetValue = p.Value;
        p.Value = presetValue + 1;
        var service = new TuningService();

        Assert.False(service.ApplyPreset(entry, new("none", "none")));
        Assert.Equal(presetValue + 1, p.Value);

        KeyValuePair<string, string> preset = Assert.Single(service.GetPresetNames());
        Assert.True(service.ApplyPreset(entry, preset));
        Assert.Equal(presetValue, p.Value);
    }

    [Fact]
    public void ANewEntryHoldsEachParameterReachedByItsIndex()
    {
        var entry = new TuningModuleEntry();
        entry.CreateDefaultDataEntries();

        Assert.Equal(25000u, entry.GetParameterValue(2));
        entry.SetParameterValue(2, 30000);
        Assert.Equal(30000u, entry.GetParameterValue(2));
    }
}
