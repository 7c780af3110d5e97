using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.DependencyInjection;

using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.service.tuning;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.viewmodel.parameters.complex.tuning;

/// <summary>
/// View model of a tuning item: shows the selected parameter set of the module entry as groups of
/// sliders, fetches the values from the device and sends them to it through the tuning service,
/// and applies a controller preset picked in the presets dialog.
/// </summary>
public class UCTuningViewModel : UCBaseViewModel
{
    private readonly ITuningService _tuningService;
    private readonly IDialogService _dialogService;
    private UCTuningParameterSetViewModel _tuningParameterSet;

    public UCTuningViewModel(TuningModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel) : base(moduleEntry, parentViewModel)
    {
        _tuningService = IocHandler.Instance.ServiceProvider.GetRequiredService<ITuningService>();
        _dialogService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogService>();
        ParameterSetNames = new ObservableCollection<string>(
            moduleEntry.TuningParameterSettings?.ParameterSets.Select(set => set.Name) ?? Enumerable.Empty<string>());
        BuildParameterSet();

        FetchFromDeviceCommand = new AsyncRelayCommand(() => _tuningService.FetchFromDevice(TuningModuleEntry, TuningModuleEntry.GetPnDSystem()));
        SendToDeviceCommand = new AsyncRelayCommand(() => _tuningService.SendToDevice(TuningModuleEntry, TuningModuleEntry.GetPnDSystem()));
        StoreOnDeviceCommand = new RelayCommand(() => _tuningService.StoreOnDevice(TuningModuleEntry.GetPnDSystem()));
        ApplyPresetCommand = new AsyncRelayCommand(ApplyPresetAsync);
    }

    public TuningModuleEntry TuningModuleEntry => (TuningModuleEntry)ModuleEntry;

    /// <summary>
    /// The names of the module entry's parameter sets, in the order their index counts.
    /// </summary>
    public ObservableCollection<string> ParameterSetNames { get; }

    /// <summary>
    /// Selecting another set rebuilds the sliders for it.
    /// </summary>
    public int SelectedParameterSetIndex
    {
        get => TuningModuleEntry.ParameterSetIndex;
        set
        {
            if (value < 0 || value == TuningModuleEntry.ParameterSetIndex)
            {
                return;
            }

            TuningModuleEntry.ParameterSetIndex = (byte)value;
            BuildParameterSet();
            OnPropertyChanged(nameof(SelectedParameterSetIndex));
        }
    }

    /// <summary>
    /// The selected parameter set, or null when the module entry has none.
    /// </summary>
    public UCTuningParameterSetViewModel TuningParameterSet
    {
        get => _tuningParameterSet;
        private set
        {
            _tuningParameterSet = value;
            OnPropertyChanged(nameof(TuningParameterSet));
        }
    }

    public bool SendAutomatically
    {
        get => TuningModuleEntry.SendAutomatically;
        set
        {
            TuningModuleEntry.SendAutomatically = value;
            OnPropertyChanged(nameof(SendAutomatically));
        }
    }

    public IAsyncRelayCommand FetchFromDeviceCommand { get; }

    public IAsyncRelayCommand SendToDeviceCommand { get; }

    public IRelayCommand StoreOnDeviceCommand { get; }

    public IAsyncRelayCommand ApplyPresetCommand { get; }

    public override void Detach()
    {
        TuningParameterSet?.Dispose();
        base.Detach();
    }

    /// <summary>
    /// Shows the presets the tuning service offers; the one picked is applied to the module entry
    /// and, when SendAutomatically is set, sent to the device.
    /// </summary>
    private async Task ApplyPresetAsync()
    {
        var dialog = new TuningPresetsDialogViewModel
        {
            AllPresets = new ObservableCollection<KeyValuePair<string, string>>(_tuningService.GetPresetNames())
        };
        if (_dialogService.ShowDialog(dialog) != true || dialog.SelectedPreset.Key is null)
        {
            return;
        }

        if (_tuningService.ApplyPreset(TuningModuleEntry, dialog.SelectedPreset))
        {
            BuildParameterSet();
            if (SendAutomatically)
            {
                await _tuningService.SendToDevice(TuningModuleEntry, TuningModuleEntry.GetPnDSystem());
            }
        }
    }

    private void BuildParameterSet()
    {
        TuningParameterSet?.Dispose();
        var selectedSet = TuningModuleEntry.SelectedTuningParameterSet;
        TuningParameterSet = selectedSet is null ? null : new UCTuningParameterSetViewModel(selectedSet);
    }
}
