using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.persistance.tree;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.viewmodel.modules;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using GongSolutions.Wpf.DragDrop;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.definition;

/// <summary>
/// Editor for one switch step. It works on a copy of the loaded switch, and only StoreToOriginal
/// writes back. AvailableSwitchCases holds the condition cases in runtime order, with the default
/// case always last; SyncCasesOrder keeps _switch.Cases matching it.
/// </summary>
public class ScriptingSwitchDefinitionViewModel : BaseDetachableViewModel, IDropTarget
{
    private readonly IDialogMessage _dialogMessageService;
    private ScriptingSwitch? _switch;
    private ScriptingSwitch? _originalSwitch;

    // Case currently being edited and the values it had before the edit began,
    // so that cancelling the edit can restore them.
    private ScriptingSwitchCaseViewModel? _editingCase;
    private string _originalCaseSign = string.Empty;
    private string _originalCaseValue = string.Empty;
    private readonly IReadOnlyList<string> _compareItems;

    // First line of operation
    private string _switchVariable = string.Empty;

    // Second line of operation
    private readonly ObservableCollection<ScriptingSwitchCaseViewModel> _availableSwitchCases = new();
    private ScriptingSwitchCaseViewModel? _selectedSwitchCase;
    private string _switchCaseSign;
    private string _switchCaseValue = string.Empty;
    private System.Collections.Generic.HashSet<string>? _knownVariables;
    // Set once the user has tried the Add/Apply button while the first compare
    // operand was empty, so the first box can be shown as invalid (red) before
    // they start typing. Cleared on any input and on programmatic reloads.
    private bool _isEmptyCaseValueRejected;
    private bool _isEditingAnySwitchCase;

    // Cached relay commands so the same command instance is returned on each access.
    private RelayCommand<ScriptingSwitchCaseViewModel>? _moveCaseUpCommand;
    private RelayCommand<ScriptingSwitchCaseViewModel>? _moveCaseDownCommand;

    // Guard flag used by LoadSwitch / Undo / Redo to suppress history recording while
    // several property writes are performed programmatically.
    private bool _isApplyingProgrammaticChange;

    public event System.EventHandler? Cancel;
    public event System.EventHandler? Apply;

    /// <summary>
    /// The dialog service is resolved from the application container. The first compare item is the
    /// starting sign, so CompareItems must not be empty.
    /// </summary>
    public ScriptingSwitchDefinitionViewModel()
    {
        _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
        _compareItems = ScriptExecution.CompareItems;
        _switchCaseSign = _compareItems[0];
    }

    // Loads a working copy of the switch and starts a fresh undo/redo history.
    public void LoadSwitch(ScriptingSwitch sw)
    {
        // History is reset before the new switch is loaded, so undo cannot reach a previously
        // loaded switch.
        _history.Clear();
        _isApplyingProgrammaticChange = true;
        try
        {
            _originalSwitch = sw;
            // A separate copy is edited, so the loaded switch stays unchanged until Apply.
            _switch = new ScriptingSwitch();
            _switch.StoreSwitch(sw);
            SwitchVariable = _switch.Variable;
            _availableSwitchCases.Clear();
            foreach (var c in _switch.Cases)
            {
                _availableSwitchCases.Add(new ScriptingSwitchCaseViewModel(c, false));
            }
            _availableSwitchCases.Add(new ScriptingSwitchCaseViewModel(_switch.DefaultCase, true));
            // Selection is cleared before the editing flag is reset, so the selection setter still
            // sees the previous editing state.
            SelectedSwitchCase = null;
            IsEditingAnySwitchCase = false;
            _editingCase = null;
            // Reset the compare-side editors to their defaults.
            SwitchCaseSign = _compareItems[0];
            SwitchCaseValue = string.Empty;
            SyncMoveButtons();
        }
        finally
        {
            _isApplyingProgrammaticChange = false;
        }

        // These are raised after the guard is cleared, because the history was reset above.
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
    }

    // Applies the supplied change and records the state before it as one undo step
    // under the given group key. Nested calls only apply the change.
    private void MutateWithHistory(string groupKey, System.Action applyChange)
    {
        // Inside an outer mutation, Undo/Redo or LoadSwitch the change is applied without a
        // snapshot. Nested setters such as SwitchVariable therefore add no separate undo step.
        if (_isApplyingProgrammaticChange)
        {
            applyChange();
            return;
        }

        _isApplyingProgrammaticChange = true;
        try
        {
            // The snapshot is taken before the change, so undoing returns to the state the user
            // saw before this action.
            var before = CaptureSnapshot();
            applyChange();
            _history.RecordChange(groupKey, before);
        }
        finally
        {
            _isApplyingProgrammaticChange = false;
        }

        // CanUndo/CanRedo are raised only after the guard is cleared, so any handler that reacts
        // sees a finished state.
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
    }

    private SwitchSnapshot CaptureSnapshot()
    {
        var sw = _switch;
        return new SwitchSnapshot(
            _switchVariable,
            sw?.Cases.Select(c => c.CloneCase()).ToList() ?? new List<ScriptingSwitchCase>());
    }

    private void RestoreSnapshot(SwitchSnapshot snapshot)
    {
        SwitchVariable = snapshot.Variable;
        if (_switch == null)
        {
            return;
        }
        _switch.Cases.Clear();
        _availableSwitchCases.Clear();
        foreach (var c in snapshot.Cases)
        {
            // Each snapshot case is cloned again, so the restored working state never shares
            // instances with the history. The same snapshot can then be restored any number of
            // times.
            var clone = c.CloneCase();
            _switch.Cases.Add(clone);
            _availableSwitchCases.Add(new ScriptingSwitchCaseViewModel(clone, false));
        }
        // The default case is not part of a snapshot. It is re-added from the working switch at
        // the tail, so it keeps the last position.
        _availableSwitchCases.Add(new ScriptingSwitchCaseViewModel(_switch.DefaultCase, true));
        SelectedSwitchCase = null;
        SyncMoveButtons();
    }

    public bool HasUnappliedChanges
    {
        get
        {
            if (_originalSwitch is null || _switch is null)
            {
                // With nothing loaded, this reports unapplied changes, so the embedder never
                // closes silently in that state.
                return true;
            }
            // An in-flight case edit that has not been committed via Apply / Finalize counts
            // as unapplied so the embedder can prompt before destroying the editor.
            if (IsEditingAnySwitchCase || !string.IsNullOrWhiteSpace(_switchCaseValue))
            {
                return true;
            }
            var origVar = _originalSwitch.Variable ?? string.Empty;
            if (!string.Equals(_switchVariable ?? string.Empty, origVar, System.StringComparison.Ordinal))
            {
                return true;
            }
            // The comparison is positional on sign and value. Reordering cases, even without
            // changing any condition, counts as a change.
            return !_switch.Cases.Select(c => (c.CaseSign, c.CaseValue))
                .SequenceEqual(_originalSwitch.Cases.Select(c => (c.CaseSign, c.CaseValue)));
        }
    }

    // Reports whether at least one step can be undone.
    public bool CanUndo => _history.CanUndo;

    // Reports whether at least one undone step can be redone.
    public bool CanRedo => _history.CanRedo;

    // Undoes the last recorded change and restores the previous state.
    public void Undo()
    {
        // Refused during a case edit, because restoring rebuilds every case view model and would
        // leave _editingCase pointing at an item no longer in the list.
        if (!_history.CanUndo || IsEditingAnySwitchCase)
        {
            return;
        }
        _isApplyingProgrammaticChange = true;
        try
        {
            // The present state is captured before the history is asked for the earlier one, so
            // both states are available to it.
            var current = CaptureSnapshot();
            RestoreSnapshot(_history.Undo(current));
        }
        finally
        {
            _isApplyingProgrammaticChange = false;
        }
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
    }

    // Redoes the most recently undone change and restores it.
    public void Redo()
    {
        if (!_history.CanRedo || IsEditingAnySwitchCase)
        {
            return;
        }
        _isApplyingProgrammaticChange = true;
        try
        {
            var current = CaptureSnapshot();
            RestoreSnapshot(_history.Redo(current));
        }
        finally
        {
            _isApplyingProgrammaticChange = false;
        }
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
    }

    // Gets a command that undoes the last change.
    public ICommand UndoCommand => new RelayCommand(Undo);

    // Gets a command that redoes the last undone change.
    public ICommand RedoCommand => new RelayCommand(Redo);

    // Writes the edited switch back to the switch that was loaded.
    public bool StoreToOriginal()
    {
        if (_originalSwitch is null || _switch is null)
        {
            return false;
        }
        _switch.Variable = SwitchVariable;
        return _originalSwitch.StoreSwitch(_switch);
    }

    public string SwitchVariable
    {
        get => _switchVariable;
        // Every write uses the same fixed group key. The one-shot commits below each use a fresh
        // Guid key instead.
        set => MutateWithHistory("SwitchVariable", () =>
                  {
                      _switchVariable = value;
                      // Binding may pass null, which is stored as is. Non-null input is trimmed,
                      // so "  x " is kept as "x".
                      if (_switchVariable != null)
                      {
                          _switchVariable = _switchVariable.Trim();
                      }
                      OnPropertyChanged(nameof(SwitchVariable));
                      OnPropertyChanged(nameof(IsValidSwitchVariable));
                  });
    }

    public bool IsValidSwitchVariable => ScriptValidationHelper.IsVariable(_switchVariable);

    public string SwitchVariableRequirements => Resources.ScriptingModule_ScriptingCommandDefinitionViewModel_Requirements_VariableName;

    // Values offered for the case sign selection.
    public IReadOnlyList<string> CompareItems => _compareItems;

    // Bound to the SwitchCaseSign combobox.
    public string SwitchCaseSign
    {
        get => _switchCaseSign;
        set
        {
            _switchCaseSign = value;
            OnPropertyChanged(nameof(SwitchCaseSign));
            NotifyCaseConditionChanged();
        }
    }

    public string SwitchCaseValue
    {
        get => _switchCaseValue;
        set
        {
            _switchCaseValue = value;
            if (_switchCaseValue != null)
            {
                _switchCaseValue = _switchCaseValue.Trim();
            }
            // Any write clears the rejection mark, including the resets done by LoadSwitch, cancel
            // and a successful add. The red border only comes back after another failed commit.
            _isEmptyCaseValueRejected = false;
            OnPropertyChanged(nameof(SwitchCaseValue));
            OnPropertyChanged(nameof(IsValidSwitchCaseValue));
            NotifyCaseConditionChanged();
        }
    }

    public bool IsValidSwitchCaseValue => ScriptValidationHelper.IsNumericOrVariable(_switchCaseValue);

    // True when the current sign/value pair collides with a branch already present in
    // the switch (excluding the entry being edited).
    public bool IsDuplicateSwitchCase => _availableSwitchCases.Any(c => !c.IsDefaultCase && !ReferenceEquals(c, _editingCase)
        && ScriptValidationHelper.IsSameCaseCondition(c.CaseSign, c.CaseValue, _switchCaseSign, _switchCaseValue));

    // Whether Add / Apply may commit the current sign/value pair.
    public bool CanCommitSwitchCase => IsValidSwitchCaseValue && !IsDuplicateSwitchCase;

    public string SwitchCaseValueRequirements => !IsValidSwitchCaseValue || !IsDuplicateSwitchCase
        ? Resources.ScriptingModule_ScriptingSwitchDefinitionViewModel_Requirements_CaseValue
        : Resources.ScriptingModule_ScriptingSwitchDefinitionViewModel_Requirements_CaseDuplicate;

    // Supplies the variable names known in the embedding editor, used for the
    // undefined-variable warning.
    public void SetKnownVariables(IEnumerable<string>? variableNames)
    {
        // Names are matched ordinally, so case and culture matter. Passing null turns the
        // undefined-variable warning off.
        _knownVariables = variableNames is null ? null : new HashSet<string>(variableNames, System.StringComparer.Ordinal);
        NotifyCaseConditionChanged();
    }

    // True when the case value is a variable that never occurs in the editor. Not an
    // error, but likely a typo.
    public bool HasSwitchCaseValueWarning => CanCommitSwitchCase && _knownVariables is not null
        && ScriptValidationHelper.IsVariable(_switchCaseValue) && !_knownVariables.Contains(_switchCaseValue);

    public string SwitchCaseValueWarning => HasSwitchCaseValueWarning
        ? ScriptingCommandDefinitionViewModel.FormatRequirements(Resources.ScriptingModule_ScriptingSwitchDefinitionViewModel_Warning_UndefinedVariable, new object[] { _switchCaseValue })
        : string.Empty;

    // Drives the case-value box's red "invalid" border. An empty value is only marked
    // invalid after the user has tried an Add/Apply with it.
    public bool IsCaseValueMarkedValid => CanCommitSwitchCase || (string.IsNullOrEmpty(_switchCaseValue) && !_isEmptyCaseValueRejected);

    // Returns remove button should be available
    public bool IsAllowedToRemoveCase => _selectedSwitchCase is not null && !_selectedSwitchCase.IsDefaultCase;

    // Returns is any case edit
    public bool IsEditingAnySwitchCase
    {
        get => _isEditingAnySwitchCase;
        set
        {
            _isEditingAnySwitchCase = value;
            OnPropertyChanged(nameof(IsEditingAnySwitchCase));
            SyncMoveButtons();
        }
    }

    // Return available cases in switch
    public ObservableCollection<ScriptingSwitchCaseViewModel> AvailableSwitchCases => _availableSwitchCases;

    // Return selected case in switch
    public ScriptingSwitchCaseViewModel? SelectedSwitchCase
    {
        get => _selectedSwitchCase;
        set
        {
            // Selection is frozen during a case edit, so the item being edited stays selected.
            if (IsEditingAnySwitchCase)
            {
                return;
            }
            _selectedSwitchCase = value;
            OnPropertyChanged(nameof(SelectedSwitchCase));
            OnPropertyChanged(nameof(IsAllowedToRemoveCase));
        }
    }

    public ICommand AddCaseInSwitchCommand => new RelayCommand(OnAddCaseInSwitch);
    private void OnAddCaseInSwitch()
    {
        if (_switch is null)
        {
            return;
        }

        // At most 100 condition cases are allowed; the default case is not counted.
        if (_availableSwitchCases.Count(c => !c.IsDefaultCase) >= 100)
        {
            _dialogMessageService.ShowInfo(
                Resources.ScriptingModule_ScriptingSwitchDefinitionViewModel_TooManyCases_Message,
                Resources.ScriptingModule_ScriptingSwitchDefinitionViewModel_AddCase_Title);
            return;
        }

        if (IsDuplicateSwitchCase)
        {
            _dialogMessageService.ShowInfo(
                Resources.ScriptingModule_ScriptingSwitchDefinitionViewModel_DuplicateCondition_Message,
                Resources.ScriptingModule_ScriptingSwitchDefinitionViewModel_AddCase_Title);
            return;
        }

        if (IsValidSwitchCaseValue)
        {
            // Fresh group key per commit so each added case is its own undo step.
            MutateWithHistory(System.Guid.NewGuid().ToString(), () =>
            {
                var newCase = new ScriptingSwitchCase
                {
                    CaseSign = SwitchCaseSign,
                    CaseValue = SwitchCaseValue
                };
                // Default placeholder lives at the tail; new cases are inserted just above
                // it so they appear in the order they will be checked at runtime and the
                // default keeps the last position regardless of add/edit/move interaction.
                _availableSwitchCases.Insert(_availableSwitchCases.Count - 1, new ScriptingSwitchCaseViewModel(newCase, false));
                SwitchCaseValue = string.Empty;

                // This must run inside the mutation. It rebuilds _switch.Cases from the view list,
                // which is the state the snapshot describes.
                SyncCasesOrder();
                // This selects the last condition case, which is the case just added.
                SelectedSwitchCase = _availableSwitchCases.LastOrDefault(switchCase => !switchCase.IsDefaultCase);
            });
        }
        else
        {
            MarkEmptyCaseValueRejected();
            _dialogMessageService.ShowInfo(
                Resources.ScriptingModule_ScriptingSwitchDefinitionViewModel_InvalidCondition_Message,
                Resources.ScriptingModule_ScriptingSwitchDefinitionViewModel_AddCase_Title);
        }
    }


    public ICommand RemoveCaseInSwitchCommand => new RelayCommand(OnRemoveCaseInSwitch);
    private void OnRemoveCaseInSwitch()
    {
        if (_selectedSwitchCase is null)
        {
            return;
        }

        if (_selectedSwitchCase.IsDefaultCase || _switch is null)
        {
            return;
        }

        MutateWithHistory(System.Guid.NewGuid().ToString(), () =>
        {
            var selected = _selectedSwitchCase;
            // Selection is cleared before removal, so the bound selection never refers to an item
            // that is no longer in the list.
            SelectedSwitchCase = null;
            _availableSwitchCases.Remove(selected);

            SyncCasesOrder();
            SelectedSwitchCase = _availableSwitchCases.LastOrDefault(switchCase => !switchCase.IsDefaultCase);
        });
    }


    public ICommand EditCaseCommand => new RelayCommand<ScriptingSwitchCaseViewModel>(OnEditCase);
    private void OnEditCase(ScriptingSwitchCaseViewModel? caseVM)
    {
        if (caseVM is null || caseVM.IsDefaultCase || IsEditingAnySwitchCase)
        {
            return;
        }


        // The case's current sign and value are kept so that cancelling can restore them.
        _editingCase = caseVM;
        _originalCaseSign = caseVM.CaseSign;
        _originalCaseValue = caseVM.CaseValue;

        SwitchCaseSign = caseVM.CaseSign;
        SwitchCaseValue = caseVM.CaseValue;

        IsEditingAnySwitchCase = true;
    }

    // Command can be performed during case edit:
    // Cause this edit case is performed only during case edit
    public ICommand EditSwitchCaseFinalizeCommand => new RelayCommand(OnFinalizeCaseEdit);
    private void OnFinalizeCaseEdit()
    {
        // The duplicate check comes first, so a colliding condition is reported as a duplicate
        // rather than as invalid.
        if (_editingCase is not null && IsDuplicateSwitchCase)
        {
            _dialogMessageService.ShowInfo(
                Resources.ScriptingModule_ScriptingSwitchDefinitionViewModel_DuplicateCondition_Message,
                Resources.ScriptingModule_ScriptingSwitchDefinitionViewModel_EditCase_Title);
            return;
        }

        if (_editingCase is not null && IsValidSwitchCaseValue)
        {
            // Fresh group key so committing the edit is its own undo step.
            MutateWithHistory(System.Guid.NewGuid().ToString(), () =>
            {
                _editingCase.CaseSign = SwitchCaseSign;
                _editingCase.CaseValue = SwitchCaseValue;

                // Once _editingCase is cleared, the duplicate check includes this case again.
                _editingCase = null;
                SwitchCaseValue = string.Empty;
            });
        }
        else
        {
            MarkEmptyCaseValueRejected();
            _dialogMessageService.ShowInfo(
                Resources.ScriptingModule_ScriptingSwitchDefinitionViewModel_InvalidCondition_Message,
                Resources.ScriptingModule_ScriptingSwitchDefinitionViewModel_EditCase_Title);
            return;
        }
        // This runs only on the commit path; an invalid value keeps the edit open.
        IsEditingAnySwitchCase = false;
    }


    // Command can be performed during case edit:
    // Cause this edit case is performed only during case edit
    public ICommand EditSwitchCaseCancelCommand => new RelayCommand(OnCancelCaseEdit);
    private void OnCancelCaseEdit()
    {
        // The restored values go back to the case view model; the compare editors are reset
        // separately below.
        if (_editingCase is not null)
        {
            _editingCase.CaseSign = _originalCaseSign;
            _editingCase.CaseValue = _originalCaseValue;
            _editingCase = null;
        }

        // Reset the compare-side editors to their defaults.
        SwitchCaseSign = _compareItems[0];
        SwitchCaseValue = string.Empty;

        IsEditingAnySwitchCase = false;
    }

    /// <summary>
    /// The instance is cached so bindings always see the same command.
    /// </summary>
    public ICommand MoveCaseUpCommand => _moveCaseUpCommand ??= new RelayCommand<ScriptingSwitchCaseViewModel>(OnMoveCaseUp);
    private void OnMoveCaseUp(ScriptingSwitchCaseViewModel? caseVM)
    {
        if (caseVM is null || caseVM.IsDefaultCase || IsEditingAnySwitchCase)
        {
            return;
        }

        int index = _availableSwitchCases.IndexOf(caseVM);
        // An index of 0 is already the top; -1 means the item is not in the list.
        if (index <= 0)
        {
            return;
        }
        MutateWithHistory(System.Guid.NewGuid().ToString(), () =>
        {
            _availableSwitchCases.Move(index, index - 1); // up
            SyncCasesOrder();
        });
    }

    public ICommand MoveCaseDownCommand => _moveCaseDownCommand ??= new RelayCommand<ScriptingSwitchCaseViewModel>(OnMoveCaseDown);
    private void OnMoveCaseDown(ScriptingSwitchCaseViewModel? caseVM)
    {
        if (caseVM is null || caseVM.IsDefaultCase || IsEditingAnySwitchCase)
        {
            return;
        }

        int index = _availableSwitchCases.IndexOf(caseVM);
        // -1 to be below last element case and -1 to have mirror index
        // default case must be the last to be executed
        if (index >= _availableSwitchCases.Count - 2)
        {
            return;
        }
        MutateWithHistory(System.Guid.NewGuid().ToString(), () =>
        {
            _availableSwitchCases.Move(index, index + 1); // down
            SyncCasesOrder();
        });
    }


    public ICommand CancelCommand => new RelayCommand(OnCancel);
    public ICommand ApplyCommand => new RelayCommand(OnApply);
    private void OnCancel()
    {
        // Drop any unapplied in-flight edit by reloading the original switch, then
        // wipe history so undo/redo cannot resurrect the discarded session.
        if (_originalSwitch is not null)
        {
            // LoadSwitch itself clears history. The clear below also covers the case where nothing
            // was loaded.
            LoadSwitch(_originalSwitch);
        }
        _history.Clear();
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
        Cancel?.Invoke(this, System.EventArgs.Empty);
    }

    private void OnApply()
    {
        // Invalid variable names and case values are refused with a dialog that
        // explains why the apply was rejected.
        string unableToSave = Resources.ScriptingModule_ScriptingSwitchDefinitionViewModel_UnableToSave_Title;
        // Checks run in order: the variable first, then each case value, then reachability. The
        // first failure shows its dialog and stops the apply.
        if (!IsValidSwitchVariable)
        {
            _dialogMessageService.ShowInfo(string.Format(Resources.ScriptingModule_ScriptingSwitchDefinitionViewModel_InvalidVariableName_Format, _switchVariable), unableToSave);
            return;
        }
        var candidateSwitch = _switch;
        if (candidateSwitch?.Cases is { } cases)
        {
            if (cases.Any(switchCase => !ScriptValidationHelper.IsNumericOrVariable(switchCase.CaseValue)))
            {
                _dialogMessageService.ShowInfo(
                    Resources.ScriptingModule_ScriptingSwitchDefinitionViewModel_InvalidCaseValue_Message, unableToSave);
                return;
            }

            // A branch that follows an unconditional case can never be reached - reject
            // it here, mirroring the duplicate check.
            var (deadCase, blockingCase) = ScriptValidationHelper.FindUnreachableCase(cases);
            if (deadCase is not null)
            {
                _dialogMessageService.ShowInfo(ScriptValidationHelper.GetUnreachableCaseError(deadCase, blockingCase!), unableToSave);
                return;
            }
        }
        StoreToOriginal();
        // After a successful apply, history is cleared, so undo cannot step back past the stored
        // state.
        _history.Clear();
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
        Apply?.Invoke(this, System.EventArgs.Empty);
    }

    // IDropTarget
    public void DragOver(IDropInfo dropInfo)
    {
        // permit collect according to default case - must be last in list
        if (dropInfo.Data is not ScriptingSwitchCaseViewModel { IsDefaultCase: false })
        {
            return;
        }

        // permit collect according to default case - must be last in list
        if (dropInfo.InsertIndex >= _availableSwitchCases.Count)
        {
            return;
        }

        dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
        dropInfo.Effects = DragDropEffects.Move;
    }
    public void Drop(IDropInfo dropInfo)
    {
        // Fresh group key so the drag-drop reorder is its own undo step.
        MutateWithHistory(System.Guid.NewGuid().ToString(), () =>
        {
            // The library's default handler moves the item within the bound collection.
            // SyncCasesOrder then carries that order into the model inside the same undo step.
            GongSolutions.Wpf.DragDrop.DragDrop.DefaultDropHandler.Drop(dropInfo);
            SyncCasesOrder();
        });
    }

    // Helper functions
    private void SyncCasesOrder()
    {
        if (_switch is null)
        {
            return;
        }

        // The model list is rebuilt from the view list, with order numbers starting at 1. Example:
        // [B, A, Default] gives B=1 and A=2, and the default gets no number.
        _switch.Cases.Clear();
        int orderNo = 1;
        foreach (var currCase in _availableSwitchCases)
        {
            if (!currCase.IsDefaultCase)
            {
                currCase.CaseOrderNo = orderNo++;
                _switch.Cases.Add(currCase.Model);
            }
        }

        // fix state of move up/move down buttons in each case
        SyncMoveButtons();
    }
    private void NotifyCaseConditionChanged()
    {
        OnPropertyChanged(nameof(IsDuplicateSwitchCase));
        OnPropertyChanged(nameof(CanCommitSwitchCase));
        OnPropertyChanged(nameof(SwitchCaseValueRequirements));
        OnPropertyChanged(nameof(HasSwitchCaseValueWarning));
        OnPropertyChanged(nameof(SwitchCaseValueWarning));
        OnPropertyChanged(nameof(IsCaseValueMarkedValid));
    }
    private void MarkEmptyCaseValueRejected()
    {
        _isEmptyCaseValueRejected = true;
        OnPropertyChanged(nameof(IsCaseValueMarkedValid));
    }
    private void SyncMoveButtons()
    {
        // Duplicate and validity state depend on the case list, so it is re-raised together with
        // the move buttons.
        NotifyCaseConditionChanged();

        // Default case is always on the end of list and cannot be moved.
        var conditionCases = _availableSwitchCases.Where(c => !c.IsDefaultCase).ToList();
        for (int i = 0; i < conditionCases.Count; i++)
        {
            // Example: with three conditions, the first can only move down, the last only up, and
            // the middle both ways. During a case edit, none can move.
            conditionCases[i].CanMoveUp = !_isEditingAnySwitchCase && i > 0;
            conditionCases[i].CanMoveDown = !_isEditingAnySwitchCase && i < conditionCases.Count - 1;
        }
    }

    // Snapshot of the editor's mutable state for undo/redo: the switch variable and
    // the list of cases with their comparison sign and value.
    private readonly UndoRedoHistory<SwitchSnapshot> _history = new();

    /// <summary>
    /// An immutable value holding the variable and cloned cases. The default case is left out
    /// because undo and redo never change it.
    /// </summary>
    private readonly record struct SwitchSnapshot(
        string? Variable,
        IReadOnlyList<ScriptingSwitchCase> Cases);
}
