/*
 * Backs a preset-picking dialog. The host assigns AllPresets once. Typing into FilterText narrows
 * FilteredPresets by a case-insensitive match on each preset's value. OK, Cancel or a double-click
 * raise CloseRequested with true or false, so the host can close the dialog and read
 * SelectedPreset. AllPresets must be assigned before FilterText, because ApplyFilter clears and
 * refills FilteredPresets, which exists only once AllPresets has been set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using lanbenia.wpfbase.commands;
using lanbenia.wpfbase.dialogs;

namespace lanbenia.pnds.viewmodel.parameters.complex.tuning;
    

public class TuningPresetsDialogViewModel : ObservableObject, IDialogRequestClose
{
    private KeyValuePair<string, string> _selectedPreset;
    private string _filterText;
    private ObservableCollection<KeyValuePair<string, string>> _allPresets;
    private ObservableCollection<KeyValuePair<string, string>> _filteredPresets;

    public TuningPresetsDialogViewModel()
    {
        OkCommand = new ActionDlgCommand(_ =>
        {
            CloseRequested?.Invoke(this, new DialogCloseRequestEventArgs(true));
        });

        CancelCommand = new RelayCommand(() =>
        {
            CloseRequested?.Invoke(this, new DialogCloseRequestEventArgs(false));
        });
    }

    public event EventHandler<DialogCloseRequestEventArgs> CloseRequested;

    public ObservableCollection<KeyValuePair<string, string>> AllPresets
    {
        get => _allPresets;
        set
        {
            // Only the first non-null assignment is taken, and any later assignment, including
            // null, is ignored. FilteredPresets starts as a full copy, so the list is filled
            // before any filter text is typed.
            if (_allPresets==null && value!=null)
            {
                _allPresets = value;
                OnPropertyChanged(nameof(AllPresets));
                FilteredPresets = new ObservableCollection<KeyValuePair<string, string>>(_allPresets);
            }
        }
    }

    public ObservableCollection<KeyValuePair<string, string>> FilteredPresets
    {
        get => _filteredPresets;
        private set
        {
            _filteredPresets = value;
            OnPropertyChanged(nameof(FilteredPresets));
        }
    }

    public KeyValuePair<string, string> SelectedPreset
    {
        get => _selectedPreset;
        set
        {
            _selectedPreset = value;
            OnPropertyChanged(nameof(SelectedPreset));
        }
    }

    public string FilterText
    {
        get => _filterText;
        set
        {
            _filterText = value;
            OnPropertyChanged(nameof(FilterText));
            ApplyFilter();
        }
    }

    public string WindowCaption
    {
        get => _windowCaption;
        private set
        {
            _windowCaption = value;
            OnPropertyChanged(nameof(WindowCaption));
        }
    }
    private string _windowCaption = "PI Parameter Presets";

    public ICommand OkCommand { get; }
    public RelayCommand CancelCommand { get; }

    /// <summary>
    /// A new command is built on each read and simply runs OkCommand, so a double-click closes the
    /// dialog with a true result.
    /// </summary>
    public RelayCommand DoubleClickCommand => new(() => { OkCommand.Execute(null); });

    

    private void ApplyFilter()
    {
        FilteredPresets.Clear();
        foreach (KeyValuePair<string, string> kvp in AllPresets)
        {
            // A null or empty filter keeps every preset; otherwise only the value is searched, not
            // the key, so "pi" matches a preset whose value is "Fast PI" but not one whose key
            // alone contains "pi".
            if (string.IsNullOrEmpty(FilterText) ||
                kvp.Value.Contains(FilterText, StringComparison.OrdinalIgnoreCase))
            {
                FilteredPresets.Add(kvp);
            }
        }
    }

   
}
