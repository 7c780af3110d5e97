using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.ui;
using lanbenia.pnds.viewmodel.modules;
using lanbenia.pnds.viewmodel.parameters.complex.scripting.graph;
using lanbenia.wpfbase.commands;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.definition;

/// <summary>
/// The ViewModel for the Script Editor
/// </summary>
public class ScriptDefinitionEditorViewModel : BaseDetachableViewModel, IDialogRequestClose
{
    #region fields

    /// <summary>
    /// User interface service for managing UI-related events and states.
    /// Dependency injected by the framework
    /// </summary>
    private readonly UIControlService _uiControlService;

    /// <summary>
    /// Resolved from the container while the field initializers run, before the constructor body.
    /// The service provider must therefore already be built when this view model is created.
    /// </summary>
    private readonly IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();

    private ScriptingCommand _selectedCommand;
    private ScriptingElementBase _selectedElement;
    private bool _addItem;
    private bool _editItem;
    private bool _isEditCommmandAreaVisible;
    private bool _isEditScriptNameEnabled;
    private bool _isSwitchDefinitionVisible;
    private bool _isCommandDefinitionEditing;
    private bool _isSwitchDefinitionEditing;
    private List<ScriptingElementBase> _currentElements = new();
    private ScriptingSwitchCase _targetCase;
    private bool _addSwitch;
    private ScriptingSwitch _pendingSwitch;
    private ScriptingSwitchCase _targetSwitchCase;
    private ScriptingElementBase _newlyAddedElement;
    private ScriptNodeBaseViewModel _nodeBeforeAdd;

    /// <summary>
    /// Element dropped onto the canvas whose initial insertion has not yet been confirmed with
    /// Apply. If the user cancels before that first Apply (e.g. by Esc while the editor is up),
    /// the element is deleted rather than added - Cancel means no changes. After one Apply the
    /// tracking is cleared and the element stays, so further Cancels revert edits instead.
    /// </summary>
    private ScriptingElementBase _droppedElementAwaitingFirstApply;

    /// <summary>
    /// Node that was current before the drop added <see cref="_droppedElementAwaitingFirstApply"/>, used
    /// to restore the vanished element's position when it is deleted.
    /// </summary>
    private ScriptNodeBaseViewModel _nodeBeforeDrop;

    /// <summary>
    /// The group the latest group-add action inserted into the model, consumed by the
    /// selection/editor sync to distinguish add from a structural click on the same node
    /// (see <see cref="SyncSelectionFromGraph"/>). Null when no add is pending.
    /// </summary>
    private ScriptingGroup _justAddedGroup;

    /// <summary>
    /// Guards <see cref="SyncSelectionFromGraph"/> against re-entrant invocation: it assigns to
    /// <see cref="ScriptGraphViewModel.SelectedNode"/> while handling the selection change.
    /// </summary>
    private bool _isSyncingSelectionFromGraph;

    /// <summary>
    /// Set while an add is applying its selection so <see cref="SyncSelectionFromGraph"/> reaches
    /// the rebuild. Distinct from <see cref="ScriptGraphViewModel.IsAddingElement"/>, which stays
    /// true for the whole add - drop added, editor open - and must keep blocking structural clicks.
    /// </summary>
    private bool _isAddingNewElement;
    private ScriptingSwitchCase _selectedSwitchCase;
    private ScriptingGroup _selectedContainingGroup;
    private ScriptingElementBase _insertAfterElement;
    private ScriptingSwitchCase _insertAfterElementCase;
    private ScriptingGroup _insertAfterElementGroup;
    private bool _insertAtTopLevelBeginning;
    private List<ScriptingElementBase> _pendingStructureSnapshot;
    private AsyncRelayCommand _applyEditScriptNameCommand;

    /// <summary>
    /// True while internal code changes the definition selection (opening an editor programmatically),
    /// so those changes do not auto-expand the panel. Manual clicks keep auto-expand on.
    /// </summary>
    private bool _suppressPanelAutoExpand;
    private RelayCommand _toggleDefinitionPanelCommand;
    private RelayCommand _toggleSettingsCommand;
    private RelayCommand<ScriptUserVariable> _navigateToVariableCommand;
    private RelayCommand _findNextCommand;
    private RelayCommand _findPreviousCommand;
    private string _searchOdAddress = string.Empty;
    private bool _isFindByOdAddress;
    private ScriptUserVariable _selectedSearchVariable;
    private List<ScriptingCommand> _findMatches = new();
    private int _findMatchIndex = -1;
    private bool _isScriptSaved;
    private ScriptingButtonDefinition _backupButtonDefinition;
    private ScriptingElementBase _copiedElement;

    /// <summary>
    /// Element structure history of this editing session. Per-editor value history (follow-up
    /// stages) resets its stacks around each internal carrier <see cref="UndoRedoHistory{T}"/> action.
    /// </summary>
    private readonly UndoRedoHistory<List<ScriptingElementBase>> _structureHistory = new();

    #endregion

    #region user dialog texts

    private static string UserDialog_SaveScriptQuestion => Properties.Resources.ScriptDefinitionEditorViewModel_UserDialog_SaveScriptQuestion;

    private static string UserDialog_UnsavedChangesTitle => Properties.Resources.ScriptDefinitionEditorViewModel_UserDialog_UnsavedChangesTitle;

    private static string UserDialog_DiscardScriptQuestion => Properties.Resources.ScriptDefinitionEditorViewModel_UserDialog_DiscardScriptQuestion;

    private static string UserDialog_ScriptValidationTitle => Properties.Resources.ScriptDefinitionEditorViewModel_UserDialog_ScriptValidationTitle;

    private static string UserDialog_ScriptValidationSuffix => Properties.Resources.ScriptDefinitionEditorViewModel_UserDialog_ScriptValidationSuffix;

    private static string UserDialog_DeleteElementQuestion => Properties.Resources.ScriptDefinitionEditorViewModel_UserDialog_DeleteElementQuestion;

    private static string UserDialog_DeleteElementTitle => Properties.Resources.ScriptDefinitionEditorViewModel_UserDialog_DeleteElementTitle;

    private static string UserDialog_GroupElementsQuestion => Properties.Resources.ScriptDefinitionEditorViewModel_UserDialog_GroupElementsQuestion;

    private static string UserDialog_GroupElementsTitle => Properties.Resources.ScriptDefinitionEditorViewModel_UserDialog_GroupElementsTitle;

    private static string UserDialog_UngroupElementsQuestion => Properties.Resources.ScriptDefinitionEditorViewModel_UserDialog_UngroupElementsQuestion;

    private static string UserDialog_UngroupElementsTitle => Properties.Resources.ScriptDefinitionEditorViewModel_UserDialog_UngroupElementsTitle;

    private static string UserDialog_GroupTooDeepMessage => Properties.Resources.ScriptDefinitionEditorViewModel_UserDialog_GroupTooDeepMessage;

    private static string UserDialog_GroupTooDeepTitle => Properties.Resources.ScriptDefinitionEditorViewModel_UserDialog_GroupTooDeepTitle;

    private static string UserDialog_TooManyCasesMessage => Properties.Resources.ScriptDefinitionEditorViewModel_UserDialog_TooManyCasesMessage;

    private static string UserDialog_TooManyCasesTitle => Properties.Resources.ScriptDefinitionEditorViewModel_UserDialog_TooManyCasesTitle;

    private static string UserDialog_Apply_TitleEditing => Properties.Resources.ScriptDefinitionEditorViewModel_UserDialog_Apply_TitleEditing;

    private static string UserDialog_Apply_MessageEditing => Properties.Resources.ScriptDefinitionEditorViewModel_UserDialog_Apply_MessageEditing;

    private static string UserDialog_Apply_MessageRenaming => Properties.Resources.ScriptDefinitionEditorViewModel_UserDialog_Apply_MessageRenaming;

    #endregion

    /// <summary>
    /// Raised when the definition window is requested to close.
    /// </summary>
    public event EventHandler<DialogCloseRequestEventArgs> CloseRequested;

    #region ctors
    /// <summary>
    /// Initializes a new instance of the <see cref="ScriptDefinitionEditorViewModel"/> class with the specified UI control service.
    /// </summary>
    public ScriptDefinitionEditorViewModel(UIControlService uIControlService)
    {
        // Assigned before Attach, because Attach subscribes to the service's PropertyChanged.
        _uiControlService = uIControlService;
        ScriptDefinition = new ScriptingCommandDefinitionViewModel();
        SwitchDefinition = new ScriptingSwitchDefinitionViewModel();
        // The definitions and the graph must exist before Attach subscribes to their events.
        Graph = new ScriptGraphViewModel(false);

        Attach();

        // Action commands for the UsersettingsWindow
        ApplyCommand = new ActionDlgCommand(_ => OnApplyUserChanges());
    }

    /// <summary>
    /// Attaches event handlers for script editing actions.
    /// </summary>
    private void Attach()
    {
        // Detach runs first, so repeated Attach calls, as from OnEditScript, never subscribe a
        // handler twice.
        Detach();

        // attach to the DI property -> script code is read only when there is an elevated user logon
        _uiControlService.PropertyChanged += OnUiControlServicePropertyChanged;

        ScriptDefinition.Cancel += OnEditCommandCancel;
        ScriptDefinition.Apply += OnEditCommandApply;
        ScriptDefinition.PropertyChanged += OnActiveEditorHistoryChanged;
        SwitchDefinition.Cancel += OnSwitchDefinitionCancel;
        SwitchDefinition.Apply += OnSwitchDefinitionApply;
        SwitchDefinition.PropertyChanged += OnActiveEditorHistoryChanged;
        Graph.PropertyChanged += OnGraphPropertyChanged;
        Graph.AddCommandRequested += OnGraphAddCommand;
        Graph.AddSwitchRequested += OnGraphAddSwitch;
        Graph.AddGroupRequested += OnGraphAddGroup;
        Graph.AddSwitchCaseRequested += OnGraphAddSwitchCase;
        Graph.DeleteNodeRequested += OnGraphDeleteNode;
        Graph.DuplicateNodeRequested += OnGraphDuplicateNode;
        Graph.NodeRenamed += OnGraphNodeRenamed;
        Graph.NodeOrderChanged += OnGraphNodeOrderChanged;
        Graph.PaletteDropRequested += OnGraphPaletteDrop;
        Graph.GroupRequested += OnGraphGroupRequested;
        Graph.UngroupRequested += OnGraphUngroupRequested;
    }

    /// <summary>
    /// Triggered after user has clicked on edit script command
    /// </summary>
    public void OnEditScript(ScriptingButtonDefinitionViewModel buttondefinition)
    {
        if (buttondefinition is null)
        {
            return;
        }

        // Re-attached for each session, because HandleWindowClosing detaches everything when the
        // window closes.
        Attach();
        _isScriptSaved = false;
        ClearAddingInProgress();

        // extract the script name
        ScriptName = buttondefinition.ScriptName;
        EditScriptName = buttondefinition.ScriptName;

        // reset the command area visibility
        IsEditCommmandAreaVisible = false;

        // update the entries from the details of the current user
        var allElements = buttondefinition.ScriptCode.Cast<ScriptingElementBase>().Concat(buttondefinition.ScriptSwitches.Cast<ScriptingElementBase>()).Concat(buttondefinition.ScriptGroups.Cast<ScriptingElementBase>());
        // Commands, switches and groups share one OrderNo sequence and are merged into a single
        // top-level list ordered by it.
        CurrentElements = allElements.OrderBy(e => e.OrderNo).ToList();
        SelectedCommand = null;

        // a fresh editing session starts with an empty element history and a script backup for "discard"
        StoreScriptBackup();
        // The backup and the cleared history both describe the state just loaded. This must follow
        // the CurrentElements and ScriptName assignments above.
        ClearStructureHistory();

        Graph.ZoomToRoot();
        // While the graph is busy, IsGraphCanvasEnabled is false and the canvas takes no
        // selection.
        Graph.IsGraphBusy = true;
        RebuildGraph();
        Graph.IsGraphBusy = false;
    }

    /// <summary>
    /// Resets the state of an add operation in progress.
    /// </summary>
    private void ClearAddingInProgress()
    {
        Graph.IsAddingElement = false;
        _newlyAddedElement = null;
        _nodeBeforeAdd = null;
    }

    /// <summary>
    /// Selects the graph node of the given element and brings it into view.
    /// </summary>
    public void SelectElement(ScriptingElementBase element)
    {
        var node = Graph.FindNodeByElement(element);
        if (node is not null)
        {
            Graph.SelectedNode = node;
            Graph.RequestBringIntoView(node.Center);
        }
    }

    /// <summary>
    /// Stores a deep copy of the edited script, so the user can discard all changes afterwards.
    /// </summary>
    private void StoreScriptBackup()
    {
        _backupButtonDefinition = new ScriptingButtonDefinition
        {
            ScriptName = ScriptName
        };
        // Only the top-level elements are passed; the name is taken from ScriptName as it stands
        // at this moment.
        _backupButtonDefinition.SetAllElements(_currentElements.Select(element => element.Duplicate(element.OrderNo)));
    }

    /// <summary>
    /// Restores the script to the state captured by <see cref="StoreScriptBackup"/> (discard of all changes).
    /// </summary>
    private void RecoverScriptBackup()
    {
        if (_backupButtonDefinition is null)
        {
            return;
        }

        ScriptName = _backupButtonDefinition.ScriptName;
        EditScriptName = _backupButtonDefinition.ScriptName;

        // The backup entries themselves become the live model here, and this method has no effect
        // once the backup is null.
        CurrentElements = _backupButtonDefinition.GetAllElements()
            .OrderBy(e => e.OrderNo)
            .ToList();
    }

    public override void HandleWindowClosing()
    {
        Detach();
    }

    /// <summary>
    /// Handles the closing of the definition window and validates the script.
    /// </summary>
    public bool OnClosingDefinitionWindow()
    {
        // prompt the user if unsaved changes exist
        if (!_isScriptSaved)
        {
            var saveScript = _dialogMessageService.ShowQuestionWithCancel(UserDialog_SaveScriptQuestion, UserDialog_UnsavedChangesTitle);

            // Cancel returns true, which keeps the window open without restoring anything.
            if (saveScript == MessageBoxCustomResult.Cancel)
            {
                // cancel -> no revert, cancel the window closing
                return true;
            }
            else if (saveScript == MessageBoxCustomResult.Yes)
            {
                // save and close, or cancel on validation failure
                if (!OnApplyUserChanges())
                {
                    // A refused Apply, from an open editor, a rename in progress or a validation
                    // error, also keeps the window open.
                    return true;
                }
            }
            else if (saveScript == MessageBoxCustomResult.No)
            {
                // discard changes -> recover previously stored details
                RecoverScriptBackup();
                ClearStructureHistory();
            }
        }

        // reset the add and edit-in-progress states
        ClearAddingInProgress();

        // reset the zoom for the next open
        Graph.ZoomToRoot();

        // close the definition window
        CloseRequested?.Invoke(this, new DialogCloseRequestEventArgs(true));
        // The backup is dropped once the window closes; a later discard has nothing to restore
        // until OnEditScript stores a new one.
        _backupButtonDefinition = null;
        return false;
    }

    /// <summary>
    /// Prompts the user to confirm discarding all script changes.
    /// </summary>
    /// <returns>True if the discard should proceed; false if the user cancelled.</returns>
    public bool OnDiscardScript()
    {
        // With nothing unsaved, the discard proceeds without a prompt.
        if (!_isScriptSaved)
        {
            if (!_dialogMessageService.ShowQuestion(UserDialog_DiscardScriptQuestion, UserDialog_UnsavedChangesTitle))
            {
                return false;
            }

            RecoverScriptBackup();
            ClearStructureHistory();
        }

        // Marked saved so that closing right after a discard does not ask again.
        _isScriptSaved = true;
        return true;
    }

    /// <summary>
    /// Validates the script and marks the first erroneous variable with an error marker.
    /// </summary>
    /// <returns>An error message, or empty if the script is valid.</returns>
    private string ValidateScript()
    {
        // clear all existing error overlays first
        foreach (var node in Graph.Nodes.Where(n => n.Failed))
        {
            node.Failed = false;
        }

        // Error markers are cleared even for an empty script, which is always valid.
        if (_currentElements is null || _currentElements.Count == 0)
        {
            return string.Empty;
        }

        var (errorMessage, erroneousElement, erroneousCase) = ScriptValidationHelper.ValidateScript(_currentElements);
        // A message without an erroneous element is returned without marking any node.
        if (string.IsNullOrEmpty(errorMessage) || erroneousElement is null)
        {
            return errorMessage;
        }

        // uncollapse containing switches / scopes so the marker node is actually rendered
        Graph.ReconcileScopeForElement(erroneousElement);

        // locate the erroneous node, either a command or a switch
        var failedNode = erroneousCase is not null
            ? Graph.FindNodeBySwitchCase(erroneousCase)
            : Graph.FindNodeByElement(erroneousElement);

        // A failing case marks the case node; other failures mark the element's node.
        if (failedNode is not null)
        {
            failedNode.Failed = true;
        }

        return errorMessage;
    }

    /// <summary>
    /// Determines whether an open definition editor holds pending work - an in-progress add or
    /// unapplied field input - which the user must not be able to silently discard by selecting
    /// another node or closing the window.
    /// </summary>
    /// <param name="isSwitch">True if the unapplied editor is the switch definition editor.</param>
    private bool HasPendingDefinitionWork(out bool isSwitch)
    {
        // An add in progress counts as pending work even when no field has changed yet. This
        // covers a toolbox add with Graph.IsAddingElement, a command-button add with _addItem, and
        // a switch-button add with _addSwitch.
        var isManipulation = Graph.IsAddingElement || _addItem || _addSwitch;
        isSwitch = false;

        if (IsEditCommmandAreaVisible)
        {
            if (isManipulation || ScriptDefinition.HasUnappliedChanges)
            {
                return true;
            }
        }

        // isSwitch is set to true before the switch test, so its value is only meaningful when the
        // method returns true. Callers read it only in that case.
        isSwitch = true;
        return IsSwitchDefinitionVisible && (isManipulation || SwitchDefinition.HasUnappliedChanges);
    }

    /// <summary>Tells the user his Apply was refused because an editor is in progress.</summary>
    private void ShowEditingInProgress(bool isSwitch)
    {
        string typeName = isSwitch ? Properties.Resources.ScriptingModule_ScriptDefinitionEditorViewModel_ElementType_Switch
            : Properties.Resources.ScriptingModule_ScriptDefinitionEditorViewModel_ElementType_Command;

        _dialogMessageService.ShowInfo(string.Format(UserDialog_Apply_MessageEditing, typeName), UserDialog_Apply_TitleEditing);
    }

    /// <summary>
    /// Closes any definition editor panel that is open but holds no pending work - merely
    /// navigating between the nodes of a graph must not leave editor panels behind. A panel
    /// whose unapplied input may still come back stays open.
    /// </summary>
    private void CloseDefinitionPanelIfOnlyViewed()
    {
        if (Graph.IsAddingElement || _addItem || _addSwitch)
        {
            return;
        }

        if (IsEditCommmandAreaVisible && !ScriptDefinition.HasUnappliedChanges)
        {
            _editItem = false;
            IsEditCommmandAreaVisible = false;
            IsCommandDefinitionEditing = false;
        }

        if (IsSwitchDefinitionVisible && !SwitchDefinition.HasUnappliedChanges)
        {
            IsSwitchDefinitionVisible = false;
            IsSwitchDefinitionEditing = false;
        }
    }

    /// <summary>
    /// Applies the user changes of the script.
    /// </summary>
    /// <returns>
    /// True if the user changes are applied to the edited script object, false otherwise
    /// </returns>
    public bool OnApplyUserChanges()
    {
        // an open editor with pending work must not be applied silently
        if (HasPendingDefinitionWork(out var isSwitch))
        {
            ShowEditingInProgress(isSwitch);
            return false;
        }

        // the selection may no longer match the node the definition panel refers to (for example after
        // an undo in between) - re-synchronize it first
        SyncSelectionFromGraph();
        // Must run after SyncSelectionFromGraph, which may have reopened a panel for the selected
        // node. A panel that was only being viewed is closed here; one still open afterwards holds
        // unapplied input and blocks Apply below.
        CloseDefinitionPanelIfOnlyViewed();

        // a definition editor panel still being open here refers to unapplied input
        if (IsEditCommmandAreaVisible)
        {
            ShowEditingInProgress(isSwitch: false);
            return false;
        }

        if (IsSwitchDefinitionVisible)
        {
            ShowEditingInProgress(isSwitch: true);
            return false;
        }

        // an inline group name edit refers to user input that is not yet applied
        if (Graph.Nodes.Any(n => n.IsRenaming))
        {
            _dialogMessageService.ShowInfo(UserDialog_Apply_MessageRenaming, UserDialog_Apply_TitleEditing);
            return false;
        }

        // ValidateScript marks the failing node, which the else branch below navigates to.
        var errorMsg = ValidateScript();
        if (string.IsNullOrEmpty(errorMsg))
        {
            // Reuses the command Apply handler for its side effects: it clears the drop and add
            // state, closes the command area and rebuilds the graph. _addItem is false here, so it
            // inserts nothing. It writes the editor values to the selected command only if
            // _editItem is still set.
            OnEditCommandApply(null, new());
            if (IsSwitchDefinitionVisible)
            {
                SwitchDefinition.StoreToOriginal();
                if (_addSwitch)
                {
                    CommitPendingSwitch();
                }
            }
            _addSwitch = false;
            _pendingSwitch = null;
            _targetSwitchCase = null;

            // apply the edited script name
            var trimmedName = EditScriptName?.Trim();
            // The name is taken only when it is valid and differs from the current one. Only then
            // is the name field closed.
            if (ScriptingViewModel.IsValidScriptName(trimmedName) && ScriptName != trimmedName)
            {
                ScriptName = trimmedName;
                IsEditScriptNameEnabled = false;
            }

            // Set true on this path and false on a validation error; the return value below
            // reflects the field.
            _isScriptSaved = true;

            // everything applied is the new saved point
            ClearStructureHistory();
        }
        else
        {
            _dialogMessageService.ShowInfo(string.Format(Properties.Resources.ScriptingModule_ScriptDefinitionEditorViewModel_ValidationError_Format, errorMsg, UserDialog_ScriptValidationSuffix), UserDialog_ScriptValidationTitle);
            _isScriptSaved = false;

            // focus the erroneous node for convenient fixing
            Graph.NavigateToNode(Graph.Nodes.FirstOrDefault(n => n.Failed));
        }

        // dynamic evaluation of return -> update the GUI elements
        return _isScriptSaved;
    }

    #endregion

    #region undo/redo

    /// <summary>
    /// ICommand for applying the user changes.
    /// </summary>
    public ICommand ApplyCommand { get; }

    /// <summary>
    /// Whether an element modification of the currently edited definition can be undone.
    /// Delegates to the active per-element value history; false while no element editor is open.
    /// </summary>
    public bool CanUndo
    {
        get
        {
            // The command editor wins when both editing flags are set. With neither set, CanUndo
            // is false and the undo goes to the structure history instead.
            if (IsCommandDefinitionEditing)
            {
                return ScriptDefinition.CanUndo;
            }
            return IsSwitchDefinitionEditing && SwitchDefinition.CanUndo;
        }
    }

    /// <summary>
    /// Whether an element modification of the currently edited definition can be redone.
    /// Delegates to the active per-element value history; false while no element editor is open.
    /// </summary>
    public bool CanRedo
    {
        get
        {
            if (IsCommandDefinitionEditing)
            {
                return ScriptDefinition.CanRedo;
            }
            return IsSwitchDefinitionEditing && SwitchDefinition.CanRedo;
        }
    }

    /// <summary>
    /// ICommand for undoing the last change of the element being edited.
    /// </summary>
    public ICommand UndoCommand => new RelayCommand(
        () =>
        {
            if (IsCommandDefinitionEditing)
            {
                ScriptDefinition.Undo();
            }
            else if (IsSwitchDefinitionEditing)
            {
                SwitchDefinition.Undo();
            }
        }
    );

    /// <summary>
    /// ICommand for redoing the last undone change of the element being edited.
    /// </summary>
    public ICommand RedoCommand => new RelayCommand(
        () =>
        {
            if (IsCommandDefinitionEditing)
            {
                ScriptDefinition.Redo();
            }
            else if (IsSwitchDefinitionEditing)
            {
                SwitchDefinition.Redo();
            }
        }
    );

    /// <summary>
    /// Whether a structural change of the script (node add, delete, duplicate, drag, group or
    /// ungroup) can be undone. Only meaningful while no element editor panel is open.
    /// </summary>
    public bool CanUndoElements => !IsCommandDefinitionEditing && !IsSwitchDefinitionEditing && _structureHistory.CanUndo;

    /// <summary>
    /// Whether a structural change of the script (node add, delete, duplicate, drag, group or
    /// ungroup) can be redone. Only meaningful while no element editor panel is open.
    /// </summary>
    public bool CanRedoElements => !IsCommandDefinitionEditing && !IsSwitchDefinitionEditing && _structureHistory.CanRedo;

    /// <summary>
    /// ICommand for undoing the last structural change of the script.
    /// </summary>
    public ICommand UndoElementsCommand => new RelayCommand(UndoElements);

    /// <summary>
    /// ICommand for redoing the last undone structural change of the script.
    /// </summary>
    public ICommand RedoElementsCommand => new RelayCommand(RedoElements);

    private void UndoElements()
    {
        if (!CanUndoElements)
        {
            return;
        }

        // The current state is passed in so the history can hand it back on a later redo.
        var current = CaptureElementsSnapshot();
        // The current state is captured before the restore and handed to the history together with
        // the undo request. The returned snapshot becomes the live model.
        RestoreElementsSnapshot(_structureHistory.Undo(current));
        NotifyStructureHistoryChanged();
    }

    private void RedoElements()
    {
        if (!CanRedoElements)
        {
            return;
        }

        var current = CaptureElementsSnapshot();
        RestoreElementsSnapshot(_structureHistory.Redo(current));
        NotifyStructureHistoryChanged();
    }

    private List<ScriptingElementBase> CaptureElementsSnapshot()
    {
        return _currentElements.Select(element => element.Duplicate(element.OrderNo)).ToList();
    }

    private void RestoreElementsSnapshot(List<ScriptingElementBase> snapshot)
    {
        // Any element awaiting its first Apply may be absent from the restored snapshot, so the
        // tracking is dropped.
        ClearDroppedElementTracking();
        // The live list is built from fresh Duplicate results instead of the snapshot's own
        // entries. Later edits to the model therefore do not write into the stored history entry.
        _currentElements = snapshot.Select(element => element.Duplicate(element.OrderNo)).ToList();
        OnPropertyChanged(nameof(ScriptElements));
        Graph.ZoomToRoot();
        RebuildGraph();
    }
    #endregion

    #region undo/redo
    private void RecordStructureChange(List<ScriptingElementBase> before)
    {
        // Every entry gets a new GUID string as its key, so no two recorded changes share a key.
        // Recording also ends drop tracking: once another structural change is on the history, the
        // dropped element can no longer be removed by discarding the last entry.
        _structureHistory.RecordChange(Guid.NewGuid().ToString(), before);
        NotifyStructureHistoryChanged();
        ClearDroppedElementTracking();
    }

    /// <summary>
    /// Mutates the script structure and records the change in the element history.
    /// </summary>
    /// <param name="mutate">Performs the mutation on the model and applies it to the graph.</param>
    /// <param name="shouldCommit">
    /// Optional guard that is evaluated after the mutation - if it returns false, the mutation is
    /// undone (for example a grouping that would exceed the maximum nesting depth).
    /// </param>
    private bool MutateElementsWithHistory(Action mutate, Func<bool> shouldCommit = null)
    {
        // The snapshot is taken before mutate runs. It serves both as the history entry and as the
        // rollback state when shouldCommit rejects the result.
        var before = CaptureElementsSnapshot();
        mutate();

        if (shouldCommit is not null && !shouldCommit())
        {
            // The rollback restores the whole model and rebuilds the graph, but records nothing,
            // so a rejected change leaves no history entry.
            RestoreElementsSnapshot(before);
            return false;
        }

        RecordStructureChange(before);
        return true;
    }

    /// <summary>
    /// Notifies the bindings that the structure history state changed.
    /// </summary>
    private void NotifyStructureHistoryChanged()
    {
        OnPropertyChanged(nameof(CanUndoElements));
        OnPropertyChanged(nameof(CanRedoElements));
    }

    /// <summary>
    /// Clears the element history - called at the start of an editing session and after a
    /// defined save point (apply changes), so undo/redo never crosses such a boundary.
    /// </summary>
    private void ClearStructureHistory()
    {
        _structureHistory.Clear();
        _pendingStructureSnapshot = null;
        ClearDroppedElementTracking();
        NotifyStructureHistoryChanged();
    }

    /// <summary>
    /// Forwards the undo/redo state changes of the currently open element editors to the script
    /// editor's undo/redo commands - the per-element value history and the script-level
    /// element history thereby present themselves as one shared undo/redo.
    /// </summary>
    private void OnActiveEditorHistoryChanged(object sender, PropertyChangedEventArgs e)
    {
        // Notifications from an editor that is not editing are ignored. The editors must raise
        // CanUndo and CanRedo under exactly these property names, because the names are compared
        // as strings.
        bool isActiveEditor = (IsCommandDefinitionEditing && sender == ScriptDefinition)
                           || (IsSwitchDefinitionEditing && sender == SwitchDefinition);
        if (!isActiveEditor)
        {
            return;
        }

        if (e.PropertyName == nameof(CanUndo))
        {
            OnPropertyChanged(nameof(CanUndo));
        }
        else if (e.PropertyName == nameof(CanRedo))
        {
            OnPropertyChanged(nameof(CanRedo));
        }
    }
    #endregion

    #region event handling
    /// <summary>
    /// Detaches event handlers for script editing actions.
    /// </summary>
    public override void Detach()
    {
        // detach from the DI properties
        _uiControlService.PropertyChanged -= OnUiControlServicePropertyChanged;

        ScriptDefinition.Cancel -= OnEditCommandCancel;
        ScriptDefinition.Apply -= OnEditCommandApply;
        ScriptDefinition.PropertyChanged -= OnActiveEditorHistoryChanged;
        SwitchDefinition.Cancel -= OnSwitchDefinitionCancel;
        SwitchDefinition.Apply -= OnSwitchDefinitionApply;
        SwitchDefinition.PropertyChanged -= OnActiveEditorHistoryChanged;
        Graph.PropertyChanged -= OnGraphPropertyChanged;
        Graph.AddCommandRequested -= OnGraphAddCommand;
        Graph.AddSwitchRequested -= OnGraphAddSwitch;
        Graph.AddGroupRequested -= OnGraphAddGroup;
        Graph.AddSwitchCaseRequested -= OnGraphAddSwitchCase;
        Graph.DeleteNodeRequested -= OnGraphDeleteNode;
        Graph.DuplicateNodeRequested -= OnGraphDuplicateNode;
        Graph.NodeRenamed -= OnGraphNodeRenamed;
        Graph.NodeOrderChanged -= OnGraphNodeOrderChanged;
        Graph.PaletteDropRequested -= OnGraphPaletteDrop;
        Graph.GroupRequested -= OnGraphGroupRequested;
        Graph.UngroupRequested -= OnGraphUngroupRequested;

        // The graph and editor subscriptions are all removed before the base class detaches.
        base.Detach();
    }

    /// <summary>
    /// Event handler for command editing control canceling
    /// </summary>
    private void OnEditCommandCancel(object sender, EventArgs args)
    {
        // a not yet applied element dropped onto the canvas is deleted again on Cancel (or Esc) - nothing
        // was applied, so Cancel must mean "nothing changed" rather than leaving the node in
        DeleteDroppedElementIfAwaitingFirstApply();

        // re-opening a defined command and cancelling restores its unapplied edits; only an element
        // that was just added by ExecuteAddCommand is deleted again
        DeleteNewlyAddedElement();

        // The cancel path first removes any unapplied dropped or added element, then clears the
        // add flags and insertion context. It closes the area last and then restores the previous
        // selection, because that selection change triggers a sync that reads these flags.
        _addItem = false;
        _editItem = false;
        _targetCase = null;
        _insertAfterElement = null;
        _insertAfterElementCase = null;
        _insertAfterElementGroup = null;

        // in any case, close the command area
        IsEditCommmandAreaVisible = false;
        IsCommandDefinitionEditing = false;

        // restore the previously selected node (if any), as the add-state handling has overridden it
        RestorePreviousSelection();
    }

    /// <summary>
    /// Event handler for command editing control applying/closing
    /// </summary>
    private void OnEditCommandApply(object sender, EventArgs args)
    {
        // from now on the element is a regular, persisted node -> Cancel keeps reverting its edits
        ClearDroppedElementTracking();

        // Reached only from the Add button path; the toolbox add resets _addItem before any Apply.
        if (_addItem)
        {
            MutateElementsWithHistory(() => AddNewCommand());
        }
        else if (_editItem && _selectedCommand is not null)
        {
            // The edit path writes the editor values into the existing command; nothing is
            // recorded in the structure history.
            UpdateSelectedCommand();
        }

        // The add state is cleared here, so a later Cancel no longer deletes the element.
        ClearAddingInProgress();

        _addItem = false;
        _editItem = false;

        // close the edit control
        IsEditCommmandAreaVisible = false;
        IsCommandDefinitionEditing = false;

        // The graph is rebuilt even for a plain edit, so the node shows the new values.
        OnPropertyChanged(nameof(ScriptElements));
        RebuildGraph();
    }

    /// <summary>
    /// Adds a new command element to the script.
    /// </summary>
    private ScriptingCommand AddNewCommand()
    {
        ScriptingCommand newCommand;

        // The explicit insertion context from a selection or a drop comes first, then a target
        // case, then the selected command. A command added with no context and no selection goes
        // to the end of the top-level list.
        if (_insertAfterElementCase is not null)
        {
            newCommand = InsertCommandInCase();
        }
        else if (_insertAfterElementGroup is not null)
        {
            newCommand = InsertCommandInGroup();
        }
        else if (_insertAfterElement is not null)
        {
            newCommand = InsertCommandAfterElement();
        }
        else if (_insertAtTopLevelBeginning)
        {
            newCommand = InsertCommandAtTopLevelBeginning();
        }
        else if (_targetCase is not null)
        {
            // _targetCase is reset inside AddCommandToCase only. The fields reset below cover the
            // insertion-context routes.
            newCommand = AddCommandToCase();
        }
        else if (_selectedCommand is not null)
        {
            // The new command is placed before the selected command, not after it. A selected
            // command not found at the top level means the command is appended instead.
            newCommand = InsertCommandBeforeSelected();
        }
        else
        {
            newCommand = AppendCommand();
        }

        // The context is consumed once, so the next add without a fresh capture falls through to
        // the later branches.
        _insertAfterElement = null;
        _insertAfterElementCase = null;
        _insertAfterElementGroup = null;
        _insertAtTopLevelBeginning = false;

        return newCommand;
    }

    /// <summary>
    /// Inserts a new command at the very beginning of the top level.
    /// </summary>
    private ScriptingCommand InsertCommandAtTopLevelBeginning()
    {
        // Example: orders 1, 2, 3 give the new command a temporary 4. After it is inserted at
        // index 0 and resequenced, the order is new=1 and the former elements 2, 3, 4.
        var ordered = _currentElements.OrderBy(e => e.OrderNo).ToList();
        int maxOrderNo = ordered.Select(e => e.OrderNo).DefaultIfEmpty(0).Max();

        var newCommand = BuildCommand(maxOrderNo + 1);
        ordered.Insert(0, newCommand);
        ResequenceOrderNos(ordered);
        _currentElements = ordered;

        return newCommand;
    }

    /// <summary>
    /// Inserts a new command into the given case, after the anchor element or at the beginning.
    /// </summary>
    private ScriptingCommand InsertCommandInCase()
    {
        var ordered = _insertAfterElementCase.CaseElements.OrderBy(e => e.OrderNo).ToList();

        // a node dropped inside a switch case lands right after the node it was dropped onto
        int index;
        // An anchor not found in the case appends the command at the end. Without an anchor the
        // command goes to the start of the case, as when a case header is selected.
        if (_insertAfterElement is not null)
        {
            int anchorIndex = ordered.IndexOf(_insertAfterElement);
            index = anchorIndex >= 0 ? anchorIndex + 1 : ordered.Count;
        }
        else
        {
            index = 0;
        }

        int maxOrderNo = ordered.Select(e => e.OrderNo).DefaultIfEmpty(0).Max();

        var newCommand = BuildCommand(maxOrderNo + 1);
        ordered.Insert(index, newCommand);
        ResequenceOrderNos(ordered);

        // The case list is refilled in place, so the switch keeps the same list instance.
        _insertAfterElementCase.CaseElements.Clear();
        _insertAfterElementCase.CaseElements.AddRange(ordered);

        return newCommand;
    }

    /// <summary>
    /// Inserts a new command after the after element in the specified group.
    /// </summary>
    private ScriptingCommand InsertCommandInGroup()
    {
        var ordered = _insertAfterElementGroup.Elements.OrderBy(e => e.OrderNo).ToList();
        int index;

        // a node dropped inside a group lands right after the node it was dropped onto;
        // without an anchor node it is appended at the end of the group
        if (_insertAfterElement is not null)
        {
            int anchorIndex = ordered.IndexOf(_insertAfterElement);
            index = anchorIndex >= 0 ? anchorIndex + 1 : ordered.Count;
        }
        else
        {
            // Without an anchor the command is appended at the end of the group. This is the route
            // for a drop onto a group node and for an add into the active scope.
            index = ordered.Count;
        }

        int maxOrderNo = ordered.Select(e => e.OrderNo).DefaultIfEmpty(0).Max();

        var newCommand = BuildCommand(maxOrderNo + 1);
        ordered.Insert(index, newCommand);
        ResequenceOrderNos(ordered);

        // The group list is refilled in place, so the group keeps the same list instance.
        _insertAfterElementGroup.Elements.Clear();
        _insertAfterElementGroup.Elements.AddRange(ordered);

        return newCommand;
    }

    /// <summary>
    /// Adds a command to the specified case within a switch element.
    /// </summary>
    private ScriptingCommand AddCommandToCase()
    {
        // The command is appended with max+1 and the case is not resequenced; an empty case starts
        // at 1.
        int maxOrderNo = _targetCase.CaseElements.Select(e => e.OrderNo).DefaultIfEmpty(0).Max();

        var newCommand = BuildCommand(maxOrderNo + 1);
        _targetCase.CaseElements.Add(newCommand);
        _targetCase = null;

        return newCommand;
    }

    /// <summary>
    /// Inserts a new command before the selected command element.
    /// </summary>
    private ScriptingCommand InsertCommandBeforeSelected()
    {
        var ordered = _currentElements.OrderBy(e => e.OrderNo).ToList();

        int index = ordered.IndexOf(_selectedCommand);
        if (index < 0)
        {
            index = ordered.Count;
        }

        int maxOrderNo = ordered.Select(e => e.OrderNo).DefaultIfEmpty(0).Max();

        var newCommand = BuildCommand(maxOrderNo + 1);
        ordered.Insert(index, newCommand);
        ResequenceOrderNos(ordered);
        _currentElements = ordered;

        return newCommand;
    }

    /// <summary>
    /// Inserts a new command after the specified element.
    /// </summary>
    private ScriptingCommand InsertCommandAfterElement()
    {
        var ordered = _currentElements.OrderBy(e => e.OrderNo).ToList();

        // An anchor not found at the top level appends the command at the end.
        int anchorIndex = ordered.IndexOf(_insertAfterElement);
        int index = anchorIndex >= 0 ? anchorIndex + 1 : ordered.Count;

        int maxOrderNo = ordered.Select(e => e.OrderNo).DefaultIfEmpty(0).Max();

        var newCommand = BuildCommand(maxOrderNo + 1);
        ordered.Insert(index, newCommand);
        ResequenceOrderNos(ordered);
        _currentElements = ordered;

        return newCommand;
    }

    /// <summary>
    /// Appends a new command to the end of the main script element list.
    /// </summary>
    private ScriptingCommand AppendCommand()
    {
        // An empty script starts at OrderNo 1. The list is not resequenced, so existing gaps
        // remain.
        int maxOrderNo = _currentElements.Select(c => c.OrderNo).DefaultIfEmpty(0).Max();

        var newCommand = BuildCommand(maxOrderNo + 1);
        _currentElements.Add(newCommand);

        return newCommand;
    }

    /// <summary>
    /// Builds a new command from the current editor values.
    /// </summary>
    private ScriptingCommand BuildCommand(int orderNo)
    {
        return new ScriptingCommand
        {
            OrderNo = orderNo,
            CommandType = ScriptDefinition.SelectedCommandType,
            Format = ScriptDefinition.SelectedNumberFormat,
            Arguments = LoadArguments()
        };
    }

    /// <summary>
    /// Updates the currently selected command from the editor values.
    /// </summary>
    private void UpdateSelectedCommand()
    {
        _selectedCommand.CommandType = ScriptDefinition.SelectedCommandType;

        // trim leading and trailing spaces
        var loadedArguments = LoadArguments();
        // Null arguments are dropped and the others are trimmed, so the stored list can be shorter
        // than the one LoadArguments built. E.g. SOD with a null ParameterBitTarget stores two
        // entries instead of three.
        _selectedCommand.Arguments = new();
        foreach (var arg in loadedArguments)
        {
            if (arg is not null)
            {
                var trimmed = arg.Trim();
                _selectedCommand.Arguments.Add(trimmed);
            }
        }

        _selectedCommand.Format = ScriptDefinition.SelectedNumberFormat;
    }

    /// <summary>
    /// Event handler for switch definition control canceling
    /// </summary>
    private void OnSwitchDefinitionCancel(object sender, EventArgs args)
    {
        // see OnEditCommandCancel - an unapplied dropped switch element is deleted again on Cancel (or Esc)
        DeleteDroppedElementIfAwaitingFirstApply();

        // A switch added from the toolbox is removed again here.
        DeleteNewlyAddedElement();
        _addSwitch = false;
        _pendingSwitch = null;
        _targetSwitchCase = null;
        _insertAfterElement = null;
        _insertAfterElementCase = null;
        _insertAfterElementGroup = null;

        // in any case, close the switch definition area
        IsSwitchDefinitionVisible = false;
        IsSwitchDefinitionEditing = false;

        // restore the previously selected node (if any)
        RestorePreviousSelection();
        OnPropertyChanged(nameof(ScriptElements));
    }

    /// <summary>
    /// Event handler for switch definition control applying/closing
    /// </summary>
    private void OnSwitchDefinitionApply(object sender, EventArgs args)
    {
        // from now on the element is a regular, persisted node -> Cancel keeps reverting its edits
        ClearDroppedElementTracking();

        // Set only by OnAddSwitch, where the switch enters the model on Apply. A toolbox switch is
        // already in the model.
        if (_addSwitch)
        {
            MutateElementsWithHistory(CommitPendingSwitch);
        }

        ClearAddingInProgress();
        _addSwitch = false;
        _pendingSwitch = null;
        _targetSwitchCase = null;

        // in any case, close the switch definition area
        IsSwitchDefinitionVisible = false;
        IsSwitchDefinitionEditing = false;

        OnPropertyChanged(nameof(ScriptElements));
        RebuildGraph();
    }

    /// <summary>
    /// Commits the pending switch element to the script.
    /// </summary>
    private void CommitPendingSwitch()
    {
        if (_pendingSwitch is null)
        {
            return;
        }

        // The _targetSwitchCase route is taken only when no case or group insertion context is
        // set. The switch is appended with OrderNo max+1 and the list is not resequenced; e.g.
        // with case orders 1, 2, 5 it gets 6.
        if (_insertAfterElementCase is null && _insertAfterElementGroup is null && _targetSwitchCase is not null)
        {
            // Case elements start at 1 when the case is empty.
            _pendingSwitch.OrderNo = _targetSwitchCase.CaseElements.Select(e => e.OrderNo).DefaultIfEmpty(0).Max() + 1;
            _targetSwitchCase.CaseElements.Add(_pendingSwitch);
            _insertAfterElement = null;
            _insertAfterElementCase = null;
            _insertAfterElementGroup = null;
            _insertAtTopLevelBeginning = false;
        }
        else
        {
            InsertAtCurrentInsertionContext(_pendingSwitch);
        }
    }

    /// <summary>
    /// Inserts an element into the current insertion context (top-level list, a switch case list,
    /// or a group children list), positioned after the anchored element when one is set, otherwise
    /// at the end.
    /// </summary>
    private void InsertAtCurrentInsertionContext(ScriptingElementBase element)
    {
        // A case without an anchor receives the element at its beginning, while a group without an
        // anchor receives it at its end. The same defaults hold in InsertCommandInCase and
        // InsertCommandInGroup.
        if (_insertAfterElementCase is not null)
        {
            InsertIntoList(_insertAfterElementCase.CaseElements, element, insertAtBeginningByDefault: true,
                writeBack: sorted => { _insertAfterElementCase.CaseElements.Clear(); _insertAfterElementCase.CaseElements.AddRange(sorted); });
        }
        else if (_insertAfterElementGroup is not null)
        {
            InsertIntoList(_insertAfterElementGroup.Elements, element, insertAtBeginningByDefault: false,
                writeBack: sorted => { _insertAfterElementGroup.Elements.Clear(); _insertAfterElementGroup.Elements.AddRange(sorted); });
        }
        else if (_insertAfterElement is not null || _insertAtTopLevelBeginning)
        {
            // The top-level list is replaced through writeBack, while case and group lists are
            // cleared and refilled in place. The owning switch or group thereby keeps the same
            // list instance.
            InsertIntoList(_currentElements, element, insertAtBeginningByDefault: _insertAtTopLevelBeginning,
                writeBack: sorted => { _currentElements = sorted; });
        }
        else
        {
            // Without an anchor or a beginning flag the element is appended. It takes max+1
            // without resequencing, so gaps remain; e.g. orders 1, 2, 5 give the new element 6.
            element.OrderNo = _currentElements.Select(e => e.OrderNo).DefaultIfEmpty(0).Max() + 1;
            _currentElements.Add(element);
        }

        _insertAfterElement = null;
        _insertAfterElementCase = null;
        _insertAfterElementGroup = null;
        _insertAtTopLevelBeginning = false;
    }

    /// <summary>
    /// Inserts an element into the given list, after the anchor element or at the default position.
    /// </summary>
    private void InsertIntoList(IEnumerable<ScriptingElementBase> currentList, ScriptingElementBase element,
        bool insertAtBeginningByDefault, Action<List<ScriptingElementBase>> writeBack)
    {
        // Positions come from the list sorted by OrderNo, not from its storage order. An anchor
        // that is not in the list places the element at the end.
        var ordered = currentList.OrderBy(e => e.OrderNo).ToList();

        int index;
        if (_insertAfterElement is not null)
        {
            int anchorIndex = ordered.IndexOf(_insertAfterElement);
            index = anchorIndex >= 0 ? anchorIndex + 1 : ordered.Count;
        }
        else
        {
            index = insertAtBeginningByDefault ? 0 : ordered.Count;
        }

        // The temporary OrderNo max+1 only keeps the value unique until ResequenceOrderNos
        // renumbers the list 1..n by position. E.g. orders 1, 2, 3 with the anchor at index 0 give
        // a new element placed second and numbered 2.
        element.OrderNo = ordered.Select(e => e.OrderNo).DefaultIfEmpty(0).Max() + 1;
        ordered.Insert(index, element);
        ResequenceOrderNos(ordered);
        // Runs after resequencing, so the list written back is already numbered 1..n.
        writeBack(ordered);
    }

    private List<string> LoadArguments()
    {
        // Argument positions are fixed per command type. WFC yields five entries plus the timeout
        // flag only when one is set, so five or six in total. Types not listed fall back to two
        // parameters.
        List<string> loadedArguments = ScriptDefinition.SelectedCommandType switch
        {
            ScriptingCommandType.Exit => new List<string>() { ScriptDefinition.ExitScope },
            ScriptingCommandType.WriteOd => new List<string>() { ScriptDefinition.Parameter1, ScriptDefinition.Parameter2, ScriptDefinition.ParameterBitTarget },
            ScriptingCommandType.ReadOd => new List<string>() { ScriptDefinition.Parameter1, ScriptDefinition.Parameter2 },
            ScriptingCommandType.CalculateFormula => new List<string>() { ScriptDefinition.Parameter1, ScriptDefinition.Parameter2},
            ScriptingCommandType.Sleep => new List<string>() { ScriptDefinition.Parameter1 },
            ScriptingCommandType.WaitFor => [ScriptDefinition.Parameter1, ScriptDefinition.CompareItem, ScriptDefinition.Parameter2, ScriptDefinition.ParameterTimeout, ScriptDefinition.ParameterBitTarget, .. LoadTimeOutFlag()],
            _ => new List<string>() { ScriptDefinition.Parameter1, ScriptDefinition.Parameter2 }
        };

        return loadedArguments;
    }

    private List<string> LoadTimeOutFlag()
    {
        // special case 'SetFlag', only save the flag if it is not null/empty, because it is the optional parameter
        var trimmedFlag = ScriptDefinition.TimeoutFlagToSave;
        // An empty or null flag adds no entry at all, so the WFC argument list has no sixth
        // position then.
        return !string.IsNullOrEmpty(trimmedFlag) ? [trimmedFlag] : [];
    }

    /// <summary>
    /// Rebuilds the graph from the current script elements.
    /// </summary>
    private void RebuildGraph()
    {
        // Every rebuild also refreshes the variable lists and resets find navigation, so any
        // structural change invalidates the current find position.
        Graph.BuildGraph(_currentElements);
        OnPropertyChanged(nameof(UserVariables));
        OnPropertyChanged(nameof(SearchVariables));
        // The find matches are recomputed from the new model after the graph is built.
        RecomputeFindMatches();
    }

    /// <summary>
    /// Event handler for graph node order changes (drag).
    /// </summary>
    private void OnGraphNodeOrderChanged(object sender, EventArgs e)
    {
        // An order change raised without a preceding drag snapshot records no history entry; the
        // model is still refreshed below.
        if (_pendingStructureSnapshot is not null)
        {
            RecordStructureChange(_pendingStructureSnapshot);
            _pendingStructureSnapshot = null;
        }

        OnPropertyChanged(nameof(ScriptElements));
        RebuildGraph();
    }

    /// <summary>
    /// Event handler for graph property changes (selected node synchronization, drag tracking).
    /// </summary>
    private void OnGraphPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Graph.SelectedNode))
        {
            SyncSelectionFromGraph();
        }
        else if (e.PropertyName == nameof(Graph.DraggedNode))
        {
            // snapshot the structure when a drag starts, so the whole drag is a single element history entry
            if (Graph.DraggedNode is not null)
            {
                // Only the start of a drag (a non-null DraggedNode) takes a snapshot.
                // OnGraphNodeOrderChanged turns it into one history entry, however many positions
                // the node moved through.
                _pendingStructureSnapshot = CaptureElementsSnapshot();
            }
        }
        else if (e.PropertyName == nameof(Graph.IsGraphBusy))
        {
            // re-evaluate IsGraphCanvasEnabled once a long-running graph rebuild completes
            UpdateCanvasEnabledState();
        }
    }

    /// <summary>
    /// Cancels a not yet completed add operation.
    /// </summary>
    public void CancelPendingAddIfAny()
    {
        // Tracking is cleared before the editor is cancelled, so this path never deletes a dropped
        // element. Only an element still held in _newlyAddedElement, added from the toolbox with
        // its editor open, is removed by the cancel below. A deselection therefore keeps a dropped
        // element in the script.
        ClearDroppedElementTracking();

        // end an ongoing add by cancelling the open definition editor
        if (IsCommandDefinitionEditing)
        {
            OnEditCommandCancel(this, EventArgs.Empty);
        }
        else if (IsSwitchDefinitionEditing)
        {
            OnSwitchDefinitionCancel(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Synchronizes the definition editor visibility, the element selection and the property bindings
    /// from the currently selected graph node.
    /// </summary>
    private void SyncSelectionFromGraph()
    {
        // Re-entrant calls return at once. Handling a selection change can assign
        // Graph.SelectedNode, and that assignment raises SelectedNode again.
        if (_isSyncingSelectionFromGraph)
        {
            return;
        }

        _isSyncingSelectionFromGraph = true;
        try
        {
            // once the selection moves off a dropped element that awaits its first Apply, it is no longer tracked
            if (_droppedElementAwaitingFirstApply is not null
                && !ReferenceEquals(GetElementOfNode(Graph.SelectedNode), _droppedElementAwaitingFirstApply))
            {
                ClearDroppedElementTracking();
            }

            // a group created just now stays marked only while it remains selected
            if (_justAddedGroup is not null)
            {
                if (Graph.SelectedNode is not GroupNodeViewModel selectedGroup || !ReferenceEquals(selectedGroup.Group, _justAddedGroup))
                {
                    _justAddedGroup = null;
                }
            }

            // Read before CancelPendingAddIfAny, which may close the editors itself. These locals
            // decide below which panels this sync must hide.
            bool commandEditorOpen = IsCommandDefinitionEditing;
            bool switchEditorOpen = IsSwitchDefinitionEditing;

            // a deselection or a selection change during an add cancels the add, unless the
            // selection change is made by the add itself
            if (!_isAddingNewElement
                && (Graph.SelectedNodes.Count == 0 || Graph.IsAddingElement))
            {
                // Skipped while _isAddingNewElement is set, because the add's own selection of the
                // new node must not cancel that same add. Outside that window, any selection
                // change while Graph.IsAddingElement is true, or an empty selection, ends the add.
                CancelPendingAddIfAny();
            }

            // Both editing flags are reset on every selection change; OnEditSelectedNode below
            // sets the matching one again for the new selection. A panel is hidden only if its
            // editor was editing, so a panel opened from the add buttons without the editing flag
            // stays visible.
            IsCommandDefinitionEditing = false;
            IsSwitchDefinitionEditing = false;
            if (commandEditorOpen)
            {
                IsEditCommmandAreaVisible = false;
            }
            if (switchEditorOpen)
            {
                IsSwitchDefinitionVisible = false;
            }

            // Each node type maps to the element the actions work on: a case node or end node
            // stands for its owning switch, and a case node also fixes the selected case.
            switch (Graph.SelectedNode)
            {
                case CommandNodeViewModel commandNode:
                    _selectedElement = commandNode.Command;
                    _selectedCommand = commandNode.Command;
                    _selectedSwitchCase = FindContainingCase(commandNode.Command);
                    _selectedContainingGroup = FindContainingGroup(commandNode.Command);
                    break;
                case SwitchNodeViewModel switchNode:
                    _selectedElement = switchNode.Switch;
                    _selectedCommand = null;
                    _selectedSwitchCase = FindContainingCase(switchNode.Switch);
                    _selectedContainingGroup = FindContainingGroup(switchNode.Switch);
                    break;
                // A case node has no containing group of its own, so the group is cleared.
                case SwitchCaseNodeViewModel switchCaseNode:
                    _selectedElement = switchCaseNode.ParentSwitch;
                    _selectedCommand = null;
                    _selectedSwitchCase = switchCaseNode.Case;
                    _selectedContainingGroup = null;
                    break;
                case SwitchEndNodeViewModel switchEndNode:
                    _selectedElement = switchEndNode.SwitchEnd.OwnerSwitch;
                    _selectedCommand = null;
                    _selectedSwitchCase = FindContainingCase(switchEndNode.SwitchEnd.OwnerSwitch);
                    _selectedContainingGroup = FindContainingGroup(switchEndNode.SwitchEnd.OwnerSwitch);
                    break;
                case GroupNodeViewModel groupNode:
                    _selectedElement = groupNode.Group;
                    _selectedCommand = null;
                    _selectedSwitchCase = FindContainingCase(groupNode.Group);
                    _selectedContainingGroup = FindContainingGroup(groupNode.Group);
                    break;
                default:
                    _selectedElement = null;
                    _selectedCommand = null;
                    _selectedSwitchCase = null;
                    _selectedContainingGroup = null;
                    break;
            }

            OnPropertyChanged(nameof(SelectedElement));
            OnPropertyChanged(nameof(SelectedCommand));
            OnPropertyChanged(nameof(IsEditCommandEnabled));
            OnPropertyChanged(nameof(IsEditSwitchEnabled));
            OnPropertyChanged(nameof(IsDeleteCommandEnabled));

            // opening the definition editor through a selection change must not expand the panel
            _suppressPanelAutoExpand = true;
            // Reopens the command or switch editor for the new selection. With
            // _suppressPanelAutoExpand set, the editing setters do not expand a panel the user has
            // collapsed.
            OnEditSelectedNode();
            _suppressPanelAutoExpand = false;
        }
        finally
        {
            _isSyncingSelectionFromGraph = false;
        }
    }

    /// <summary>
    /// Finds the switch case which contains the given element within the current element model.
    /// </summary>
    private ScriptingSwitchCase FindContainingCase(ScriptingElementBase element)
    {
        return FindContainingCaseIn(_currentElements, element);
    }

    private static ScriptingSwitchCase FindContainingCaseIn(IEnumerable<ScriptingElementBase> elements, ScriptingElementBase target)
    {
        // Breadth-first, so among the cases holding the element, the one found at the shallowest
        // depth wins.
        var queue = new Queue<ScriptingElementBase>(elements);
        while (queue.Count > 0)
        {
            var element = queue.Dequeue();
            // Only a direct member of a case counts. An element inside a group inside a case
            // yields null here and is reached through FindContainingGroup instead.
            if (element is ScriptingSwitch scriptingSwitch)
            {
                var scriptingCase = scriptingSwitch.AllCases.FirstOrDefault(c => c.CaseElements.Contains(target));
                if (scriptingCase is not null)
                {
                    return scriptingCase;
                }
            }

            foreach (var child in GetChildElementLists(element).SelectMany(list => list))
            {
                queue.Enqueue(child);
            }
        }

        return null;
    }

    /// <summary>
    /// Finds the group which contains the given element directly within the current element model.
    /// Switch cases are searched as well, so a group nested inside a switch case is found too.
    /// </summary>
    private ScriptingGroup FindContainingGroup(ScriptingElementBase element)
    {
        return FindContainingGroupIn(_currentElements, element);
    }

    private static ScriptingGroup FindContainingGroupIn(IEnumerable<ScriptingElementBase> elements, ScriptingElementBase target)
    {
        // A top-level element belongs to no group and yields null.
        var stack = new Stack<IEnumerable<ScriptingElementBase>>();
        stack.Push(elements);

        while (stack.Count > 0)
        {
            var currentList = stack.Pop();
            foreach (var child in currentList)
            {
                if (child is ScriptingGroup group)
                {
                    if (group.Elements.Contains(target))
                    {
                        return group;
                    }
                    // The walk continues into the group's children, so nested groups are found at
                    // any depth. The first group that directly holds the target wins.
                    stack.Push(group.Elements);
                }
                else if (child is ScriptingSwitch scriptingSwitch)
                {
                    // search the children of all its cases too
                    foreach (var scriptingCase in scriptingSwitch.AllCases)
                    {
                        stack.Push(scriptingCase.CaseElements);
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Captures the insertion context from the current graph selection.
    /// </summary>
    private void CaptureInsertionContext()
    {
        // The checks run in priority order. A case header inserts at the case's start, a case
        // child after itself within the case, a group child after itself within the group, and a
        // top-level element after itself. With nothing selected, the element goes to the end of
        // the active scope, else to the end of the script.
        if (Graph.SelectedNode is SwitchCaseNodeViewModel)
        {
            // a case header is selected - add the new element at the beginning of the case
            _insertAfterElementCase = _selectedSwitchCase;
            _insertAfterElementGroup = null;
            _insertAfterElement = null;
        }
        else if (_selectedSwitchCase is not null)
        {
            // a case child is selected - insert new command right after the selected element within the case
            _insertAfterElementCase = _selectedSwitchCase;
            _insertAfterElementGroup = null;
            _insertAfterElement = _selectedElement;
        }
        else if (_selectedContainingGroup is not null)
        {
            // a group child is selected - insert new command right after the selected element within the group
            _insertAfterElementCase = null;
            _insertAfterElementGroup = _selectedContainingGroup;
            _insertAfterElement = _selectedElement;
        }
        else if (_currentElements.Contains(_selectedElement))
        {
            // top-level element - insert new command right after the selected element
            _insertAfterElementCase = null;
            _insertAfterElementGroup = null;
            _insertAfterElement = _selectedElement;
        }
        else if (Graph.ActiveScope is not null)
        {
            // implicitly add into the currently active scope
            _insertAfterElementCase = null;
            // With no anchor in a group context, the command lands at the group's end.
            _insertAfterElementGroup = Graph.ActiveScope;
            _insertAfterElement = null;
        }
        else
        {
            // otherwise, append at the end of the script
            _insertAfterElementCase = null;
            _insertAfterElementGroup = null;
            _insertAfterElement = null;
        }
    }

    /// <summary>
    /// Handles an add request from the graph toolbox to the command definition.
    /// </summary>
    private void OnGraphAddCommand(object sender, EventArgs e)
    {
        // The current node is saved so that Cancel can reselect it after the add has moved the
        // selection to the new node.
        _nodeBeforeAdd = Graph.SelectedNode;
        CaptureInsertionContext();
        ExecuteAddCommand();
    }

    /// <summary>
    /// Handles an add request from the graph toolbox to the switch definition.
    /// </summary>
    private void OnGraphAddSwitch(object sender, EventArgs e)
    {
        _nodeBeforeAdd = Graph.SelectedNode;
        CaptureInsertionContext();
        ExecuteAddSwitch();
    }

    /// <summary>
    /// Handles an add request from the graph toolbox to a group insert.
    /// </summary>
    private void OnGraphAddGroup(object sender, EventArgs e)
    {
        // A group opens no editor and has no Cancel, so no previous node is saved.
        CaptureInsertionContext();
        ExecuteAddGroup();
    }

    /// <summary>
    /// Handles an add case request directly from a switch node.
    /// </summary>
    private void OnGraphAddSwitchCase(object sender, EventArgs e)
    {
        if (Graph.SelectedNode is SwitchNodeViewModel switchNode)
        {
            ExecuteAddSwitchCase(switchNode.Switch);
        }
    }

    /// <summary>
    /// Handles a palette drag-drop request from the graph canvas.
    /// </summary>
    private void OnGraphPaletteDrop(object sender, ScriptPaletteDropEventArgs e)
    {
        // ignore the drop while another element is still being added
        if (Graph.IsAddingElement)
        {
            // Only one element may be in its add state at a time. A drop while one is pending is
            // ignored, not queued.
            return;
        }

        // add-case drops insert a case instead of a new node
        if (e.NodeType == ScriptPaletteNodeType.SwitchCase)
        {
            if (e.TargetSwitchNode is not null)
            {
                ExecuteAddSwitchCase(e.TargetSwitchNode.Switch);
            }
            return;
        }

        // remember the currently selected node, so it may be restored on cancel
        _nodeBeforeAdd = Graph.SelectedNode;

        // A drop onto a group node ignores any anchor: with no anchor and a group set, the element
        // is appended at the end of that group.
        if (e.TargetGroupNode is not null)
        {
            // dropping directly onto a group -> insert into that group at the end
            _insertAfterElement = null;
            _insertAfterElementCase = null;
            _insertAfterElementGroup = e.TargetGroupNode.Group;
            _insertAtTopLevelBeginning = false;
        }
        else
        {
            // An anchor applies only to command, switch and group nodes; case, end or other nodes
            // give no anchor. When an active scope is set, the anchor is looked up in that scope's
            // list; an anchor outside it puts the element at the scope's end.
            _insertAfterElement = e.InsertAfterNode switch
            {
                CommandNodeViewModel commandNode => commandNode.Command,
                SwitchNodeViewModel switchNode => switchNode.Switch,
                GroupNodeViewModel groupNode => groupNode.Group,
                _ => null
            };
            // A case target excludes the active scope, so an element dropped inside a case goes
            // into the case list. With no anchor it goes to the start of the case.
            _insertAfterElementCase = e.TargetCaseNode?.Case;
            // outside a switch case the currently active scope decides the insert position
            _insertAfterElementGroup = _insertAfterElementCase is null ? Graph.ActiveScope : null;
            // without an anchor node, case or active scope the element is inserted at the top-level beginning
            _insertAtTopLevelBeginning = e.InsertAfterNode is null && e.TargetCaseNode is null && Graph.ActiveScope is null;
        }

        // Copied into a local because the ExecuteAdd* calls below end in ClearAddingInProgress
        // when no editor is opened, which nulls _nodeBeforeAdd. Without this copy, Cancel would
        // have no node to restore.
        var nodeBeforeDrop = _nodeBeforeAdd;

        // until their first Apply, dropped elements share add-like cancel semantics (Cancel/Esc
        // deletes the element again) - the tracking is set after the insertion below
        ClearDroppedElementTracking();

        switch (e.NodeType)
        {
            case ScriptPaletteNodeType.Command:
                ExecuteAddCommand(openEditor: false);
                break;
            case ScriptPaletteNodeType.Switch:
                ExecuteAddSwitch(openEditor: false);
                break;
            // A group needs no definition editor and is recorded and selected by ExecuteAddGroup
            // itself, so the drop tracking below is skipped.
            default:
                ExecuteAddGroup();
                return;
        }

        // The add just selected the new node, so the selected node's element is the dropped
        // command or switch. If the node was not found, nothing is tracked and _nodeBeforeDrop
        // stays null. Groups leave the switch above early, and GetElementOfNode maps no group, so
        // a dropped group is never tracked.
        _droppedElementAwaitingFirstApply = GetElementOfNode(Graph.SelectedNode);
        // Only a tracked element keeps the node to return to.
        _nodeBeforeDrop = _droppedElementAwaitingFirstApply is not null ? nodeBeforeDrop : null;
    }

    /// <summary>
    /// Inserts a new (empty) group at the current insertion context (top-level, case, or group child list).
    /// </summary>
    private void ExecuteAddGroup()
    {
        // fixed per-level name of the tag-like group header: the first unused "Group N"
        var group = new ScriptingGroup { UserRepresentation = NextGroupName() };

        // groups may not be nested deeper than 100 levels -> the insertion is undone otherwise
        bool committed = MutateElementsWithHistory(() => InsertAtCurrentInsertionContext(group),
            shouldCommit: () => ScriptingElementBase.ComputeMaxNestingDepth(_currentElements) <= 100);

        // A rejected insertion has already been rolled back and records nothing.
        if (!committed)
        {
            _dialogMessageService.ShowInfo(UserDialog_GroupTooDeepMessage, UserDialog_GroupTooDeepTitle);
            return;
        }

        // a group does not need the element definition editor - select the empty group
        OnPropertyChanged(nameof(ScriptElements));
        RebuildGraph();
        // SelectElement raises a selection sync. _justAddedGroup is set only afterwards, so that
        // sync cannot clear the new mark, and it stays while the group remains selected.
        SelectElement(group);

        // mark the group as just added, so an immediate ungroup request on it is ignored
        _justAddedGroup = group;
    }

    /// <summary>
    /// Adds a new case to the provided switch element.
    /// </summary>
    private void ExecuteAddSwitchCase(ScriptingSwitch targetSwitch)
    {
        // hard cap on the number of cases of a switch
        if (targetSwitch.Cases.Count >= 100)
        {
            _dialogMessageService.ShowInfo(UserDialog_TooManyCasesMessage, UserDialog_TooManyCasesTitle);
            return;
        }

        MutateElementsWithHistory(() =>
        {
            // The first case gets CaseOrderNo 0 and later cases take max+1; e.g. cases 0, 1, 4
            // give 5. Case numbering thus starts at 0, unlike element OrderNo, which starts at 1.
            var nextOrder = targetSwitch.Cases.Count == 0
                ? 0
                : targetSwitch.Cases.Max(c => c.CaseOrderNo) + 1;

            var newCase = new ScriptingSwitchCase
            {
                CaseSign = Properties.Resources.ScriptingModule_ScriptDefinitionEditorViewModel_NewSwitchCase_Sign,
                CaseValue = Properties.Resources.ScriptingModule_ScriptDefinitionEditorViewModel_NewSwitchCase_Value,
                CaseOrderNo = nextOrder
            };
            targetSwitch.Cases.Add(newCase);
        });

        OnPropertyChanged(nameof(ScriptElements));
        RebuildGraph();

        // select the switch node - no editor is opened for adding a case
        var switchNode = Graph.Nodes.OfType<SwitchNodeViewModel>().FirstOrDefault(n => n.Switch == targetSwitch);
        if (switchNode is not null)
        {
            Graph.SelectedNode = switchNode;
        }
    }

    private void ExecuteAddCommand(bool openEditor = true)
    {
        // reset editor fields to populate data
        ScriptDefinition.OdDataType = (ObjectEntryDataType)ushort.MaxValue;
        // The editor fields are reset before the mutation because AddNewCommand, through
        // BuildCommand, reads the new command's type, format and arguments from them. The command
        // therefore starts as ASSIGN with two empty arguments.
        ScriptDefinition.SelectedCommandType = ScriptingCommandType.ReadOd;
        ScriptDefinition.Parameter1 = string.Empty;
        ScriptDefinition.Parameter2 = string.Empty;

        // create the new command and insert it into the model, keeping it as working reference
        // until it is either confirmed (Apply) or deleted (Cancel)
        ScriptingCommand newCommand = null;
        // _addItem is raised only for the duration of AddNewCommand. A later command Apply
        // therefore takes the edit path (_editItem) and updates the inserted command instead of
        // adding a second one.
        MutateElementsWithHistory(() =>
        {
            _addItem = true;
            newCommand = AddNewCommand();
            _addItem = false;
        });
        // Kept so that Cancel can delete exactly this command.
        _newlyAddedElement = newCommand;
        Graph.IsAddingElement = true;

        // refresh the graph and select the node of the new command
        OnPropertyChanged(nameof(ScriptElements));
        // Set only around the rebuild and selection, so that SyncSelectionFromGraph does not treat
        // this add's own selection as a cancel. Graph.IsAddingElement stays true after this block
        // and keeps guarding the add.
        _isAddingNewElement = true;
        try
        {
            RebuildGraph();

            var commandNode = Graph.Nodes.OfType<CommandNodeViewModel>().FirstOrDefault(n => n.Command == newCommand);
            if (commandNode is not null)
            {
                Graph.SelectedNode = commandNode;
                Graph.RequestBringIntoView(commandNode.Center);
            }
        }
        finally
        {
            _isAddingNewElement = false;
        }

        // the element has already been inserted into the model -> open the definition editor for
        // filling in the remaining details (apply keeps the element, cancel deletes it again);
        // when no editor should be opened, the element is already selected and ready for individual changes
        if (openEditor)
        {
            _editItem = true;
            IsSwitchDefinitionVisible = false;
            LoadCommandIntoDefinition(newCommand);
            IsEditCommmandAreaVisible = true;
            IsCommandDefinitionEditing = true;
        }
        else
        {
            ClearAddingInProgress();
        }
    }

    private void ExecuteAddSwitch(bool openEditor = true)
    {
        MutateElementsWithHistory(() =>
        {
            _pendingSwitch = new ScriptingSwitch();
            // _addSwitch stays false because the switch is inserted into the model right here,
            // inside the mutation. A later switch Apply then commits nothing a second time. This
            // is the reverse of OnAddSwitch, where the switch enters the model only on Apply.
            _addSwitch = false;
            _targetSwitchCase = null;
            CommitPendingSwitch();
        });

        // the pending switch has already been inserted into the model by CommitPendingSwitch
        var committedSwitch = _pendingSwitch;
        // Kept so that Cancel can delete exactly this switch.
        _newlyAddedElement = committedSwitch;
        Graph.IsAddingElement = true;

        OnPropertyChanged(nameof(ScriptElements));

        _isAddingNewElement = true;
        try
        {
            RebuildGraph();

            var switchNode = Graph.Nodes.OfType<SwitchNodeViewModel>().FirstOrDefault(n => n.Switch == committedSwitch);
            if (switchNode is not null)
            {
                Graph.SelectedNode = switchNode;
                Graph.RequestBringIntoView(switchNode.Center);
            }
        }
        finally
        {
            _isAddingNewElement = false;
        }

        // the switch element has already been inserted into the model -> open the switch definition editor for filling in the
        // remaining details (apply keeps the switch, cancel deletes it again);
        // when no editor should be opened, the switch is already selected and ready for individual changes
        if (openEditor)
        {
            IsEditCommmandAreaVisible = false;
            LoadSwitchIntoDefinition(committedSwitch);
            IsSwitchDefinitionVisible = true;
            IsSwitchDefinitionEditing = true;
        }
        else
        {
            ClearAddingInProgress();
        }
    }

    /// <summary>
    /// Handles a delete request from the graph.
    /// </summary>
    private void OnGraphDeleteNode(object sender, EventArgs e)
    {
        OnDelete();
    }

    /// <summary>
    /// Handles a duplicate request from the graph.
    /// </summary>
    private void OnGraphDuplicateNode(object sender, EventArgs e)
    {
        OnDuplicate(_selectedElement);
    }

    /// <summary>
    /// Handles a rename request from the graph.
    /// </summary>
    private void OnGraphNodeRenamed(object sender, EventArgs e)
    {
        OnPropertyChanged(nameof(ScriptElements));
    }

    /// <summary>
    /// Executes a graph keyboard shortcut. Returns true if the shortcut was handled.
    /// </summary>
    public bool HandleGraphShortcut(ScriptGraphShortcut shortcut)
    {
        // the shortcuts only act while the canvas is enabled
        if (!IsGraphCanvasEnabled)
        {
            return false;
        }

        switch (shortcut)
        {
            case ScriptGraphShortcut.Undo:
                // undo applies to the currently edited element when a definition editor is open,
                // otherwise to the graph structure
                UndoInActiveContext();
                return true;

            case ScriptGraphShortcut.Redo:
                RedoInActiveContext();
                return true;

            case ScriptGraphShortcut.Delete:
                // Delete and Paste are refused while an element is still being added; Copy stays
                // available.
                return !Graph.IsAddingElement && TryExecute(Graph.DeleteSelectedNodeCommand, null);

            case ScriptGraphShortcut.Copy:
                // Copy stays available during an add.
                return CopySelectedNode();

            case ScriptGraphShortcut.Paste:
                // Paste is refused while an element is being added.
                return !Graph.IsAddingElement && PasteCopiedNode();

            case ScriptGraphShortcut.Escape:
                return CancelAddOrClearSelection();

            default:
                return false;
        }
    }

    /// <summary>
    /// Only one history is used per keystroke: the open editor's value history when an editor is
    /// editing, otherwise the structure history. CanUndoElements is false while an editor edits.
    /// </summary>
    private void UndoInActiveContext()
    {
        if (IsCommandDefinitionEditing || IsSwitchDefinitionEditing)
        {
            if (CanUndo)
            {
                UndoCommand.Execute(null);
            }
        }
        else if (CanUndoElements)
        {
            UndoElements();
        }
    }

    private void RedoInActiveContext()
    {
        if (IsCommandDefinitionEditing || IsSwitchDefinitionEditing)
        {
            if (CanRedo)
            {
                RedoCommand.Execute(null);
            }
        }
        else if (CanRedoElements)
        {
            RedoElements();
        }
    }

    private bool CopySelectedNode()
    {
        // Only nodes the duplicate command accepts can be copied.
        var node = Graph.SelectedNode;
        if (!Graph.DuplicateSelectedNodeCommand.CanExecute(node))
        {
            return false;
        }

        // Case and end nodes map to no element and cannot be copied.
        var element = GetElementOfGraphNode(node);
        if (element is null)
        {
            return false;
        }

        // A reference to the live element is stored, not a copy. A later Paste looks it up by
        // reference.
        _copiedElement = element;
        return true;
    }

    private bool PasteCopiedNode()
    {
        if (_copiedElement is null)
        {
            return false;
        }

        // The duplicate command receives the copied element's node as its parameter, not the
        // current selection. Once that exact instance has no node in the graph, Paste returns
        // false.
        var node = Graph.Nodes.FirstOrDefault(n => GetElementOfGraphNode(n) == _copiedElement);
        return node is not null && TryExecute(Graph.DuplicateSelectedNodeCommand, node);
    }

    private bool CancelAddOrClearSelection()
    {
        if (Graph.IsAddingElement)
        {
            CancelPendingAddIfAny();
            return true;
        }

        if (Graph.SelectedNodes.Count > 0)
        {
            // Clearing the selection raises a selection sync, which closes viewed panels.
            Graph.SelectedNode = null;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Maps a graph node view model back to its persisted script element.
    /// </summary>
    private static ScriptingElementBase GetElementOfGraphNode(ScriptNodeBaseViewModel node)
    {
        return node switch
        {
            CommandNodeViewModel commandNode => commandNode.Command,
            SwitchNodeViewModel switchNode => switchNode.Switch,
            GroupNodeViewModel groupNode => groupNode.Group,
            _ => null
        };
    }

    /// <summary>
    /// Executes the graph command when it accepts the parameter.
    /// </summary>
    private static bool TryExecute(System.Windows.Input.ICommand command, object parameter)
    {
        if (!command.CanExecute(parameter))
        {
            return false;
        }

        command.Execute(parameter);
        return true;
    }

    /// <summary>
    /// Executes the AddCommandCommand command, to add a new command to the detail part, so that the user can select the adequate behaviors
    /// of a new command.
    /// </summary>
    public ICommand AddCommandCommand
    {
        get
        {
            return new RelayCommand(OnAddCommand);
        }
    }

    /// <summary>
    /// Executes the addCommand command, to add a new Command to the detail part, so that the user can select the adequate behaviors
    /// of a new Command.
    /// </summary>
    public ICommand AddCommand
    {
        get
        {
            return new RelayCommand(OnAddCommand);
        }
    }

    /// <summary>
    /// Command for adding a new script command.
    /// </summary>
    private void OnAddCommand()
    {
        // The button path only opens the editor. The command enters the model on Apply, at the
        // position AddNewCommand picks then.
        IsSwitchDefinitionVisible = false;

        // reset editor fields to populate data
        ScriptDefinition.SetKnownVariables(GetVariablesDefinedBefore(null));
        ScriptDefinition.OdDataType = (ObjectEntryDataType)ushort.MaxValue;
        ScriptDefinition.SelectedCommandType = ScriptingCommandType.ReadOd;
        ScriptDefinition.Parameter1 = string.Empty;
        ScriptDefinition.Parameter2 = string.Empty;

        IsEditCommmandAreaVisible = true;
        // IsCommandDefinitionEditing is not set here, so the undo commands keep working on the
        // structure history.
        _addItem = true;
    }

    /// <summary>
    /// Executes the AddSwitchCommand command, to add a new switch element to the detail part, so that the user can select the adequate behaviors
    /// of a new switch.
    /// </summary>
    public ICommand AddSwitchCommand
    {
        get
        {
            return new RelayCommand(OnAddSwitch);
        }
    }

    /// <summary>
    /// Command for adding a new script switch definition.
    /// </summary>
    private void OnAddSwitch()
    {
        _pendingSwitch = new ScriptingSwitch();
        _addSwitch = true;
        _targetSwitchCase = null;

        IsEditCommmandAreaVisible = false;
        LoadSwitchIntoDefinition(_pendingSwitch);
        IsSwitchDefinitionVisible = true;
    }

    /// <summary>
    /// Command for opening the selected graph node in the appropriate editor.
    /// </summary>
    public ICommand EditSelectedNodeCommand
    {
        get
        {
            return new RelayCommand(OnEditSelectedNode);
        }
    }

    /// <summary>
    /// Opens the right definition editor according to the currently selected graph node.
    /// </summary>
    private void OnEditSelectedNode()
    {
        // A command wins; a switch opens its own editor; groups, cases and an empty selection open
        // nothing.
        if (_selectedCommand is not null)
        {
            OnEditCommand();
        }
        else if (_selectedElement is ScriptingSwitch)
        {
            OnEditSwitch();
        }
    }

    /// <summary>
    /// Executes the EditCommand command, to edit the currently selected command element to the detail part.
    /// </summary>
    public ICommand EditCommand
    {
        get
        {
            return new RelayCommand(OnEditCommand);
        }
    }

    /// <summary>
    /// Command for editing the selected script command.
    /// </summary>
    private void OnEditCommand()
    {
        if (_selectedCommand is null)
        {
            return;
        }

        IsSwitchDefinitionVisible = false;
        LoadCommandIntoDefinition(_selectedCommand);
        IsEditCommmandAreaVisible = true;
        IsCommandDefinitionEditing = true;
        _editItem = true;
    }

    /// <summary>
    /// Loads a command into the script definition editor.
    /// </summary>
    private void LoadCommandIntoDefinition(ScriptingCommand command)
    {
        ScriptDefinition.SetKnownVariables(GetVariablesDefinedBefore(command));
        ScriptDefinition.LoadCommand(command);
    }

    private void LoadSwitchIntoDefinition(ScriptingSwitch scriptingSwitch)
    {
        SwitchDefinition.SetKnownVariables(GetVariablesDefinedBefore(scriptingSwitch));
        SwitchDefinition.LoadSwitch(scriptingSwitch);
    }

    /// <summary>
    /// Variables defined before the given element, or all user variables of the script (except those
    /// of the element itself) when no scope information is available.
    /// </summary>
    private IEnumerable<string> GetVariablesDefinedBefore(ScriptingElementBase element)
    {
        // When the helper returns null, no scope information is available. The fallback offers
        // every variable of the script except those defined by the element itself.
        return ScriptValidationHelper.GetVariablesInScopeBefore(_currentElements, element)
               ?? ScriptValidationHelper.GetUserVariables(_currentElements).Where(v => !ReferenceEquals(v.Element, element)).Select(v => v.Name);
    }

    /// <summary>
    /// Executes the EditSwitchCommand command, to edit the currently selected switch element to the detail part.
    /// </summary>
    public ICommand EditSwitchCommand
    {
        get
        {
            return new RelayCommand(OnEditSwitch);
        }
    }

    /// <summary>
    /// Command for editing the selected switch element.
    /// </summary>
    private void OnEditSwitch()
    {
        if (_selectedElement is ScriptingSwitch scriptingSwitch)
        {
            IsEditCommmandAreaVisible = false;
            LoadSwitchIntoDefinition(scriptingSwitch);
            IsSwitchDefinitionVisible = true;
            IsSwitchDefinitionEditing = true;
        }
    }

    /// <summary>
    /// Executes the command of the current element. The definition is deleted
    /// </summary>
    public ICommand DeleteCommand
    {
        get
        {
            return new RelayCommand(OnDelete);
        }
    }

    /// <summary>
    /// Command for deleting the selected script element.
    /// </summary>
    private void OnDelete()
    {
        // Nothing is recorded when no element is selected or the user declines.
        if (_selectedElement is not null && _dialogMessageService.ShowQuestion(UserDialog_DeleteElementQuestion, UserDialog_DeleteElementTitle))
        {
            MutateElementsWithHistory(() =>
            {
                // Only the top-level list is renumbered here. RemoveElementFromAnyCase renumbers
                // the nested list it removes from.
                if (_currentElements.Remove(_selectedElement))
                {
                    ResequenceOrderNos(_currentElements);
                }
                else
                {
                    // Nested removal stops at the first list that held the element.
                    RemoveElementFromAnyCase(_currentElements, _selectedElement);
                }
            });

            // trigger reevaluation
            SelectedElement = null;
            OnPropertyChanged(nameof(ScriptElements));

            RebuildGraph();
        }
    }

    /// <summary>
    /// Handles a group request from the graph toolbox (selected nodes are wrapped into a new group).
    /// </summary>
    private void OnGraphGroupRequested(object sender, EventArgs e)
    {
        // Fewer than two nodes pass through unchanged. A selection touching a switch header, case
        // or end node is widened to the whole switch, so a group never holds part of a switch.
        var nodes = ResolveSwitchSubtreeSelection(Graph.SelectedNodes.ToList());

        // a group needs at least one node; a single selected node is wrapped as well
        if (nodes.Count < 1)
        {
            return;
        }

        // the selected nodes must form one contiguous run among direct siblings
        if (!Graph.IsContiguousSiblingRun(nodes))
        {
            return;
        }

        // Case and end nodes have no element of their own. If one is left after the widening, the
        // request is dropped.
        var elements = nodes.Select(NodeToElement).ToList();
        if (elements.Contains(null))
        {
            return;
        }

        // Every element must lie directly in the same list instance as the first one. Elements
        // spread over several levels are not grouped.
        var containingList = FindContainingElementList(elements[0]);
        // An empty result means the element was not found anywhere in the model, not merely that
        // its list is empty.
        if (containingList.Count == 0 || elements.Any(el => !ReferenceEquals(FindContainingElementList(el), containingList)))
        {
            return;
        }

        if (!_dialogMessageService.ShowQuestion(UserDialog_GroupElementsQuestion, UserDialog_GroupElementsTitle))
        {
            return;
        }

        // fixed per-level name of the tag-like group header: the first unused "Group N"
        string groupName = NextGroupName();

        // The name is computed before the group enters the model, so the new group's own name is
        // not counted as taken.
        var group = new ScriptingGroup { UserRepresentation = groupName };

        // groups may not be nested deeper than 100 levels -> the grouping is undone otherwise
        bool committed = MutateElementsWithHistory(() =>
        {
            // the moved elements keep their relative order
            var ordered = elements.OrderBy(containingList.IndexOf).ToList();
            // firstIndex is taken before the removals, so the group lands where the first selected
            // element stood. The elements are ordered by list position, so the order of the
            // selection does not matter.
            int firstIndex = containingList.IndexOf(ordered[0]);

            foreach (var element in ordered)
            {
                containingList.Remove(element);
            }

            group.Elements.AddRange(ordered);
            ResequenceOrderNos(group.Elements);

            // insert the group in place of the first former selected element
            containingList.Insert(firstIndex, group);
            // Both the group's children and the outer list are renumbered 1..n, because removing
            // the elements left gaps in the outer list.
            ResequenceOrderNos(containingList);
        }, shouldCommit: () => ScriptingElementBase.ComputeMaxNestingDepth(_currentElements) <= 100);

        if (!committed)
        {
            _dialogMessageService.ShowInfo(UserDialog_GroupTooDeepMessage, UserDialog_GroupTooDeepTitle);
            return;
        }

        OnPropertyChanged(nameof(ScriptElements));
        RebuildGraph();
        SelectElement(group);
    }

    /// <summary>
    /// Handles an ungroup request from the graph toolbox (selected group is dissolved into its siblings).
    /// </summary>
    private void OnGraphUngroupRequested(object sender, EventArgs e)
    {
        if (Graph.SelectedNode is not GroupNodeViewModel groupNode)
        {
            return;
        }

        // A group counts as just added only until the selection moves off it;
        // SyncSelectionFromGraph drops the mark then.
        var group = groupNode.Group;

        // a group that was just added is not dissolved right away - the request is ignored once
        if (ReferenceEquals(group, _justAddedGroup))
        {
            // The first ungroup request for a group created right now is swallowed and the mark
            // removed. A second request on the same group dissolves it.
            _justAddedGroup = null;
            return;
        }

        var containingList = FindContainingElementList(group);
        if (containingList.Count == 0)
        {
            return;
        }

        if (!_dialogMessageService.ShowQuestion(UserDialog_UngroupElementsQuestion, UserDialog_UngroupElementsTitle))
        {
            return;
        }

        MutateElementsWithHistory(() =>
        {
            // Example: [A, G(x, y), B] becomes [A, x, y, B] and is renumbered 1..4. The children
            // keep their OrderNo sequence from inside the group.
            int groupIndex = containingList.IndexOf(group);
            containingList.RemoveAt(groupIndex);

            // the children move up to the group's level, keeping their relative order
            var ordered = group.Elements.OrderBy(el => el.OrderNo).ToList();
            containingList.InsertRange(groupIndex, ordered);
            ResequenceOrderNos(containingList);
        });

        OnPropertyChanged(nameof(ScriptElements));
        RebuildGraph();
    }

    /// <summary>
    /// Expands a graph selection which touches a switch element - via its header, a case header or
    /// its end node - into the complete switch on that level, so a group cannot be formed which
    /// contains only a part of a switch.
    /// </summary>
    /// <param name="nodes">The currently selected sibling nodes.</param>
    private List<ScriptNodeBaseViewModel> ResolveSwitchSubtreeSelection(List<ScriptNodeBaseViewModel> nodes)
    {
        // Single nodes cannot cover part of a switch, so no widening is needed.
        if (nodes.Count < 2)
        {
            return nodes;
        }

        // switches which are touched by the selection
        var touchedSwitches = CollectTouchedSwitches(nodes);
        if (touchedSwitches.Count == 0)
        {
            return nodes;
        }

        // outermost switch wins when a selection reaches a switch nested inside another touched one
        var confirmed = ConfirmOutermostTouchedSwitches(touchedSwitches, nodes);
        // Confirmed switches come first, each as its switch node, followed by the other nodes that
        // no confirmed switch covers. The grouping later sorts the elements by position, so this
        // order is not carried into the model.
        var expanded = new List<ScriptNodeBaseViewModel>(nodes.Count);

        // every confirmed root switch is represented by its switch node
        expanded.AddRange(confirmed.Select(Graph.FindNodeByElement).Where(switchNode => switchNode is not null));

        // nodes which lie within a confirmed switch are covered by its switch node
        foreach (var node in nodes.Where(candidate => !ShouldExcludeFromCanonicalSelection(candidate, confirmed)))
        {
            expanded.Add(node);
        }

        return expanded;
    }

    /// <summary>
    /// Collects the switches which are touched by the given nodes.
    /// A switch header / case header / switch end always touches its corresponding switch.
    /// </summary>
    private static List<ScriptingSwitch> CollectTouchedSwitches(List<ScriptNodeBaseViewModel> nodes)
    {
        var touchedSwitches = new List<ScriptingSwitch>();
        foreach (var node in nodes)
        {
            ScriptingSwitch findSwitch = node switch
            {
                SwitchNodeViewModel switchNode => switchNode.Switch,
                SwitchCaseNodeViewModel caseNode => caseNode.ParentSwitch,
                SwitchEndNodeViewModel switchEndNode => switchEndNode.SwitchEnd.OwnerSwitch,
                _ => null
            };
            if (findSwitch is not null)
            {
                touchedSwitches.Add(findSwitch);
            }
        }

        return touchedSwitches;
    }

    /// <summary>
    /// Collapses nested switches to the outermost touched switch, keeping only switches which
    /// contain a selected command, switch or group node.
    /// </summary>
    private static List<ScriptingSwitch> ConfirmOutermostTouchedSwitches(List<ScriptingSwitch> touched, List<ScriptNodeBaseViewModel> nodes)
    {
        // Duplicates come from several nodes of the same switch.
        var distinctTouched = touched.Distinct().ToList();
        // A switch is dropped when another touched switch contains it, so only the outermost
        // remains. It is kept only if a selected command, switch or group node lies inside it; a
        // selection of just case or end headers confirms nothing. E.g. with switch S1 containing
        // S2 and both touched, only S1 remains.
        var confirmed = distinctTouched
            .Where(s => !distinctTouched.Any(other => !ReferenceEquals(other, s) && IsSameOrWithinSubtree(other, s)))
            .Where(root => nodes.Any(n => n is not SwitchCaseNodeViewModel && n is not SwitchEndNodeViewModel
                                       && NodeToElement(n) is { } element && IsSameOrWithinSubtree(root, element)))
            .ToList();

        return confirmed;
    }

    /// <summary>
    /// True for selected nodes which are covered by a confirmed switch (or have no element) and
    /// therefore are not kept as separate nodes of the selection.
    /// </summary>
    private static bool ShouldExcludeFromCanonicalSelection(ScriptNodeBaseViewModel node, List<ScriptingSwitch> confirmed)
    {
        // A case or end node is covered when its owner switch lies within a confirmed switch.
        var owner = node switch
        {
            SwitchCaseNodeViewModel caseNode => caseNode.ParentSwitch,
            SwitchEndNodeViewModel switchEndNode => switchEndNode.SwitchEnd.OwnerSwitch,
            _ => null
        };
        if (owner is not null)
        {
            return confirmed.Any(root => IsSameOrWithinSubtree(root, owner));
        }

        var element = NodeToElement(node);
        // Nodes without an element are always excluded, so case and end nodes of switches that
        // were not confirmed drop out of the selection as well.
        return element is null || confirmed.Any(root => IsSameOrWithinSubtree(root, element));
    }

    /// <summary>
    /// True when the target element is the root element itself or a descendant of it.
    /// </summary>
    private static bool IsSameOrWithinSubtree(ScriptingElementBase root, ScriptingElementBase target)
    {
        // The root itself counts as inside its own subtree.
        if (ReferenceEquals(root, target))
        {
            return true;
        }

        var stack = new Stack<ScriptingElementBase>();
        stack.Push(root);

        while (stack.Count > 0)
        {
            var element = stack.Pop();
            foreach (var childList in GetChildElementLists(element))
            {
                foreach (var child in childList)
                {
                    if (ReferenceEquals(child, target))
                    {
                        return true;
                    }
                    // Descendants are searched depth-first through every child list
                    // GetChildElementLists returns. Matching is by reference, not by value.
                    stack.Push(child);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Maps a graph node to its script element - switch case and end nodes have no element.
    /// </summary>
    private static ScriptingElementBase NodeToElement(ScriptNodeBaseViewModel node)
    {
        return node switch
        {
            CommandNodeViewModel commandNode => commandNode.Command,
            SwitchNodeViewModel switchNode => switchNode.Switch,
            GroupNodeViewModel groupNode => groupNode.Group,
            _ => null
        };
    }

    /// <summary>
    /// Finds the list which contains the given element directly.
    /// </summary>
    private List<ScriptingElementBase> FindContainingElementList(ScriptingElementBase target)
    {
        // A top-level element returns the live top-level list itself.
        if (_currentElements.Contains(target))
        {
            return _currentElements;
        }

        return FindContainingElementListIn(_currentElements, target);
    }

    private static List<ScriptingElementBase> FindContainingElementListIn(IEnumerable<ScriptingElementBase> elements, ScriptingElementBase target)
    {
        foreach (var element in elements)
        {
            foreach (var childList in GetChildElementLists(element))
            {
                if (childList.Contains(target))
                {
                    return childList;
                }

                var nested = FindContainingElementListIn(childList, target);
                if (nested.Count > 0)
                {
                    return nested;
                }
            }
        }

        // Callers treat an empty result as "not found", so the returned list must never be one of
        // the model's lists.
        return [];
    }

    /// <summary>
    /// Returns the next unused generated name for a group: the first name in a scheme of
    /// "Group N" (N = 1, 2, 3, ...) which is not yet taken.
    /// </summary>
    private string NextGroupName()
    {
        var existingNames = new HashSet<string>();
        CollectGroupNames(_currentElements, existingNames);

        // The first free N wins; e.g. with names for 1 and 3 taken, N = 2 is returned.
        int n = 1;
        string candidate = FormatGroupName(n);
        while (existingNames.Contains(candidate))
        {
            n++;
            candidate = FormatGroupName(n);
        }

        return candidate;
    }

    private static string FormatGroupName(int n) => string.Format(Properties.Resources.ScriptDefinitionEditorViewModel_DefaultGroupName_Format, n);

    private static void CollectGroupNames(IEnumerable<ScriptingElementBase> elements, HashSet<string> groupNames)
    {
        foreach (var element in elements)
        {
            if (element is ScriptingGroup group)
            {
                // Names are collected from every nesting level, so a generated name is unique
                // across the whole script.
                groupNames.Add(group.UserRepresentation);
            }

            foreach (var childList in GetChildElementLists(element))
            {
                CollectGroupNames(childList, groupNames);
            }
        }
    }

    /// <summary>
    /// Removes the element that has just been added through the add dialog, in case of a cancelled
    /// add operation (the element was never applied).
    /// </summary>
    private void DeleteNewlyAddedElement()
    {
        if (_newlyAddedElement is null)
        {
            return;
        }

        // Read before ClearAddingInProgress nulls the field.
        var newlyAdded = _newlyAddedElement;

        // the history entry of the add describes a state which is never persisted - drop it
        _structureHistory.DiscardLastChange();
        NotifyStructureHistoryChanged();

        // release the add state up-front: the deletion below may fire structural change notifications
        // synchronously, which consult Graph.IsAddingElement / _newlyAddedElement
        ClearAddingInProgress();

        // Top-level removal renumbers the top list. Nested removal renumbers the list it removed
        // from.
        if (_currentElements.Remove(newlyAdded))
        {
            ResequenceOrderNos(_currentElements);
        }
        else
        {
            RemoveElementFromAnyCase(_currentElements, newlyAdded);
        }

        OnPropertyChanged(nameof(ScriptElements));
        RebuildGraph();
    }

    /// <summary>
    /// Deletes a dropped element which has never been applied (Cancel semantics).
    /// </summary>
    /// <returns>
    /// True if a not yet applied dropped element was deleted, false if nothing was pending.
    /// </returns>
    private bool DeleteDroppedElementIfAwaitingFirstApply()
    {
        // The dropped element is read before ClearDroppedElementTracking nulls the fields.
        var droppedElement = _droppedElementAwaitingFirstApply;
        if (droppedElement is null)
        {
            return false;
        }

        // remember the node the drop replaced, so the deletion restores the previous selection
        var nodeBeforeDrop = _nodeBeforeDrop;
        // The tracking is cleared before the removal, so the rebuild cannot see it.
        ClearDroppedElementTracking();

        // the history entry of the drop describes a state which is never persisted - drop it
        _structureHistory.DiscardLastChange();
        NotifyStructureHistoryChanged();

        // the graph rebuild must not be handled as a selection change - the original node is
        // reselected afterwards
        bool previousIsSyncing = _isSyncingSelectionFromGraph;
        // Set so that the synchronous selection change raised by RebuildGraph returns early from
        // SyncSelectionFromGraph and opens no editor for an interim node. The previous value is
        // restored in finally rather than reset to false, so a call made while a sync is already
        // running leaves that sync's guard in place.
        _isSyncingSelectionFromGraph = true;
        try
        {
            if (_currentElements.Remove(droppedElement))
            {
                ResequenceOrderNos(_currentElements);
            }
            else
            {
                RemoveElementFromAnyCase(_currentElements, droppedElement);
            }

            _selectedElement = null;
            _selectedCommand = null;

            OnPropertyChanged(nameof(ScriptElements));
            RebuildGraph();
        }
        finally
        {
            // The previous guard value is restored even if the removal throws.
            _isSyncingSelectionFromGraph = previousIsSyncing;
        }

        // Handed to _nodeBeforeAdd so that the RestorePreviousSelection at the end of the cancel
        // handler reselects the node that was current before the drop.
        _nodeBeforeAdd = nodeBeforeDrop;
        return true;
    }

    /// <summary>
    /// Stops tracking the unapplied dropped element - after that the element is a regular node and
    /// Cancel keeps reverting its edits instead of deleting it.
    /// </summary>
    private void ClearDroppedElementTracking()
    {
        _droppedElementAwaitingFirstApply = null;
        _nodeBeforeDrop = null;
    }

    private static ScriptingElementBase GetElementOfNode(ScriptNodeBaseViewModel node)
    {
        return node switch
        {
            CommandNodeViewModel commandNode => commandNode.Command,
            SwitchNodeViewModel switchNode => switchNode.Switch,
            _ => null
        };
    }

    /// <summary>
    /// Restores the selected graph node that was current before an add operation has started.
    /// </summary>
    private void RestorePreviousSelection()
    {
        var nodeBeforeAdd = _nodeBeforeAdd;
        _nodeBeforeAdd = null;

        // The lookup is by model element, because the rebuilt graph holds new node instances. If
        // the element is gone the selection becomes null, which also raises a selection sync.
        Graph.SelectedNode = nodeBeforeAdd switch
        {
            CommandNodeViewModel c => Graph.Nodes.OfType<CommandNodeViewModel>().FirstOrDefault(n => n.Command == c.Command),
            SwitchNodeViewModel s => Graph.Nodes.OfType<SwitchNodeViewModel>().FirstOrDefault(n => n.Switch == s.Switch),
            SwitchCaseNodeViewModel sc => Graph.Nodes.OfType<SwitchCaseNodeViewModel>().FirstOrDefault(n => n.Case == sc.Case),
            SwitchEndNodeViewModel se => Graph.Nodes.OfType<SwitchEndNodeViewModel>().FirstOrDefault(n => n.SwitchEnd.OwnerSwitch == se.SwitchEnd.OwnerSwitch),
            GroupNodeViewModel g => Graph.Nodes.OfType<GroupNodeViewModel>().FirstOrDefault(n => n.Group == g.Group),
            _ => null
        };
    }

    /// <summary>
    /// Enumerates the direct child element lists of a container element.
    /// </summary>
    private static IEnumerable<List<ScriptingElementBase>> GetChildElementLists(ScriptingElementBase element)
    {
        return ScriptGraphViewModel.GetChildElementLists(element);
    }

    /// <summary>
    /// Removes the given element from any nested child list (for example a switch case list),
    /// resequencing the order no values of the list the element was removed from.
    /// </summary>
    /// <returns>True, if the element was removed.</returns>
    private static bool RemoveElementFromAnyCase(IEnumerable<ScriptingElementBase> elements, ScriptingElementBase target)
    {
        // Every nested child list is searched, not only switch cases, and only the list that held
        // the element is renumbered.
        foreach (var childList in elements.SelectMany(GetChildElementLists))
        {
            if (childList.Remove(target))
            {
                // Only the list the element was removed from is renumbered.
                ResequenceOrderNos(childList);
                return true;
            }

            if (RemoveElementFromAnyCase(childList, target))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Executes the DuplicateCommand, to duplicate a command element
    /// </summary>
    public ICommand DuplicateCommand
    {
        get
        {
            return new RelayCommand<ScriptingElementBase>(OnDuplicate);
        }
    }

    /// <summary>
    /// Command for duplicating a script element.
    /// </summary>
    private void OnDuplicate(ScriptingElementBase originalObj)
    {
        if (originalObj is null)
        {
            return;
        }

        // The snapshot is taken by hand instead of through MutateElementsWithHistory. A change is
        // then recorded only when the element was actually found and duplicated.
        var before = CaptureElementsSnapshot();
        var ordered = _currentElements.OrderBy(e => e.OrderNo).ToList();
        int index = ordered.IndexOf(originalObj);

        ScriptingElementBase duplicated;

        if (index >= 0)
        {
            // Example: orders 1, 2, 3, duplicating element 2. The duplicate gets a temporary 4, is
            // inserted after the original and renumbered, so the original stays 2, the duplicate
            // becomes 3 and the last element becomes 4.
            duplicated = originalObj.Duplicate(ordered.Select(e => e.OrderNo).DefaultIfEmpty(0).Max() + 1);
            ordered.Insert(index + 1, duplicated);
            ResequenceOrderNos(ordered);
            _currentElements = ordered;
        }
        else
        {
            // Elements not at the top level are searched in every nested list. The result is null
            // when the element is nowhere in the model.
            duplicated = DuplicateInAnyCase(_currentElements, originalObj);
        }

        // Nothing is recorded or selected when the element was not found.
        if (duplicated is not null)
        {
            RecordStructureChange(before);
            // trigger reevaluation
            SelectedElement = duplicated;
        }

        OnPropertyChanged(nameof(ScriptElements));

        // update graph
        RebuildGraph();
    }

    /// <summary>
    /// Duplicates the given element from within a nested child list (for example a switch case list),
    /// placing the duplicate directly after the original one.
    /// </summary>
    /// <returns>The duplicated element, or null if the element was not found.</returns>
    private static ScriptingElementBase DuplicateInAnyCase(IEnumerable<ScriptingElementBase> elements, ScriptingElementBase target)
    {
        foreach (var element in elements)
        {
            foreach (var childList in GetChildElementLists(element))
            {
                // Positions come from OrderNo, not from the list's storage order.
                var childOrdered = childList.OrderBy(e => e.OrderNo).ToList();
                int index = childOrdered.IndexOf(target);
                if (index >= 0)
                {
                    var duplicated = target.Duplicate(childOrdered.Select(e => e.OrderNo).DefaultIfEmpty(0).Max() + 1);
                    childOrdered.Insert(index + 1, duplicated);
                    ResequenceOrderNos(childOrdered);
                    // The nested list is refilled in place, so its owner keeps the same list
                    // instance.
                    childList.Clear();
                    childList.AddRange(childOrdered);
                    return duplicated;
                }

                var result = DuplicateInAnyCase(childList, target);
                if (result is not null)
                {
                    return result;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Executes the EditScriptNameCommand command, enabling edit of the script name text field
    /// </summary>
    public ICommand EditScriptNameCommand
    {
        get
        {
            return new RelayCommand(OnEditScriptName);
        }
    }

    /// <summary>
    /// Command for starting the edit of the script name.
    /// </summary>
    private void OnEditScriptName()
    {
        EditScriptName = ScriptName;
        IsEditScriptNameEnabled = true;
        ClearAddingInProgress();
    }

    /// <summary>
    /// Executes the ApplyEditScriptNameCommand command, applying the edited script name
    /// </summary>
    public ICommand ApplyEditScriptNameCommand
    {
        get
        {
            // One instance is kept so that EditScriptName can raise its can-execute change.
            return _applyEditScriptNameCommand ??= new AsyncRelayCommand(OnApplyEditScriptNameAsync, CanApplyEditScriptName);
        }
    }

    /// <summary>
    /// Determines whether the edited script name is valid.
    /// </summary>
    private bool CanApplyEditScriptName()
    {
        return ScriptingViewModel.IsValidScriptName(EditScriptName);
    }

    /// <summary>
    /// Command for applying the trimmed script name.
    /// </summary>
    private Task OnApplyEditScriptNameAsync()
    {
        // The validity is checked again because the command can be executed without a prior
        // CanExecute check.
        if (!CanApplyEditScriptName())
        {
            return Task.CompletedTask;
        }

        var trimmedName = EditScriptName.Trim();
        if (ScriptName != trimmedName)
        {
            ScriptName = trimmedName;
        }

        IsEditScriptNameEnabled = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Gets the currently edited script name
    /// </summary>
    public string ScriptName
    {
        get => _scriptName;
        set
        {
            _scriptName = value;

            OnPropertyChanged(nameof(ScriptName));
            OnPropertyChanged(nameof(WindowTitle));
        }
    }
    private string _scriptName = string.Empty;

    /// <summary>
    /// Title of the script definition editor window (includes the script name).
    /// </summary>
    public string WindowTitle => string.Format(Properties.Resources.ScriptDefinitionEditorViewModel_WindowTitle_Format, _scriptName ?? string.Empty);

    /// <summary>
    /// Gets or sets the editable script name, used to edit the script name
    /// </summary>
    public string EditScriptName
    {
        get => _editScriptName;
        set
        {
            _editScriptName = value;

            OnPropertyChanged(nameof(EditScriptName));
            // No notification is raised before the command has first been requested.
            _applyEditScriptNameCommand?.NotifyCanExecuteChanged();
        }
    }
    private string _editScriptName = string.Empty;

    /// <summary>
    /// Indicator to manage the enabled state of textfield for script name
    /// </summary>
    public bool IsEditScriptNameEnabled
    {
        get => _isEditScriptNameEnabled;
        set
        {
            _isEditScriptNameEnabled = value;

            OnPropertyChanged(nameof(IsEditScriptNameEnabled));
            OnPropertyChanged(nameof(IsCommandManipulationVisible));
            UpdateCanvasEnabledState();
            OnPropertyChanged(nameof(IsEditCommandEnabled));
            OnPropertyChanged(nameof(IsEditSwitchEnabled));
            OnPropertyChanged(nameof(IsDeleteCommandEnabled));
            OnPropertyChanged(nameof(IsAddScriptEnabled));
            OnPropertyChanged(nameof(IsDeleteScriptEnabled));
        }
    }

    /// <summary>
    /// Indicator to manage the visibility of the Manipulate Button
    /// The manipulate button is only visible for the Engineer user level and while the script name is not edited
    /// </summary>
    public bool IsCommandManipulationVisible => _uiControlService.CurrentUserLevel == UserRoles.Engineer && !IsEditScriptNameEnabled;

    /// <summary>
    /// Determines whether the graph canvas (element selection) is operable: only while no
    /// long-running graph rebuild is in progress and the controls are visible/enabled.
    /// </summary>
    public bool IsGraphCanvasEnabled => !Graph.IsGraphBusy && IsCommandManipulationVisible;

    /// <summary>
    /// Re-evaluates the graph canvas enabled state from its inputs.
    /// </summary>
    private void UpdateCanvasEnabledState()
    {
        // IsGraphCanvasEnabled is true only while no rebuild keeps the graph busy and the user
        // level is Engineer with no script name edit in progress.
        OnPropertyChanged(nameof(IsGraphCanvasEnabled));

        // no node stays selected while the canvas is disabled
        if (!IsGraphCanvasEnabled)
        {
            // Clearing the selection raises a selection sync. That sync cancels a pending toolbox
            // add, because the selection becomes empty.
            Graph.SelectedNode = null;
        }
    }

    /// <summary>
    /// Indicator to manage the enablement of the add script button
    /// Disabled while the script name is being edited
    /// </summary>
    public bool IsAddScriptEnabled => !IsEditScriptNameEnabled;

    /// <summary>
    /// Indicator to manage the enablement of the delete script button
    /// Disabled while the script name is being edited
    /// </summary>
    public bool IsDeleteScriptEnabled => !IsEditScriptNameEnabled;

    /// <summary>
    /// The user may edit a command, if a command is selected, the current user has the Engineer user level and the action button is enabled
    /// Disabled while the script name is being edited
    /// </summary>
    public bool IsEditCommandEnabled => _selectedCommand is not null && _uiControlService.CurrentUserLevel == UserRoles.Engineer && !IsEditScriptNameEnabled && IsActionButtonEnabled;

    /// <summary>
    /// The user may edit a switch, if a switch is selected, the current user has the Engineer user level and the action button is enabled
    /// Disabled while the script name is being edited
    /// </summary>
    public bool IsEditSwitchEnabled => _selectedElement is ScriptingSwitch && _uiControlService.CurrentUserLevel == UserRoles.Engineer && !IsEditScriptNameEnabled && IsActionButtonEnabled;

    /// <summary>
    /// The user may delete a command, if a script element is selected, the current user has the Engineer user level and the action button is enabled
    /// Disabled while the script name is being edited
    /// </summary>
    public bool IsDeleteCommandEnabled => _selectedElement is not null && _uiControlService.CurrentUserLevel == UserRoles.Engineer && !IsEditScriptNameEnabled && IsActionButtonEnabled;

    /// <summary>
    /// DI property changed handling (log in/out)
    /// </summary>
    private void OnUiControlServicePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(UIControlService.CurrentUserLevel))
        {
            // The refresh is queued on the application dispatcher. When Application.Current is
            // null, nothing is refreshed.
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                OnPropertyChanged(nameof(IsCommandManipulationVisible));

                // script code is also read only on elevated user logon -> reset a running selection
                UpdateCanvasEnabledState();

                OnPropertyChanged(nameof(IsEditCommandEnabled));
                OnPropertyChanged(nameof(IsEditSwitchEnabled));
                OnPropertyChanged(nameof(IsDeleteCommandEnabled));
            }));
        }
    }

    /// <summary>
    /// Indicator whether a selection of an element is activated
    /// </summary>
    public ScriptingElementBase SelectedElement
    {
        get => _selectedElement;
        set
        {
            _selectedElement = value;
            // A non-command element clears SelectedCommand, so the edit-command action turns off.
            _selectedCommand = value as ScriptingCommand;

            OnPropertyChanged(nameof(SelectedElement));
            OnPropertyChanged(nameof(SelectedCommand));
            OnPropertyChanged(nameof(IsEditCommandEnabled));
            OnPropertyChanged(nameof(IsEditSwitchEnabled));
            OnPropertyChanged(nameof(IsDeleteCommandEnabled));
        }
    }

    /// <summary>
    /// Gets or sets the command element instance
    /// </summary>
    public ScriptingCommand SelectedCommand
    {
        get => _selectedCommand;
        set
        {
            // a command is always an element too -> activate its controls dependent on
            // either a command or just a generic element being selected
            _selectedElement = value;
            // Setting null clears SelectedElement as well, not only the command.
            _selectedCommand = value;

            OnPropertyChanged(nameof(SelectedCommand));
            OnPropertyChanged(nameof(SelectedElement));
            OnPropertyChanged(nameof(IsEditCommandEnabled));
            OnPropertyChanged(nameof(IsEditSwitchEnabled));
            OnPropertyChanged(nameof(IsDeleteCommandEnabled));
        }
    }

    /// <summary>
    /// Gets or sets the enabled state for the edit command control
    /// </summary>
    public bool IsEditCommmandAreaVisible
    {
        // The backing field holds the negation of this property: the getter returns
        // !_isEditCommmandAreaVisible and the setter stores !value. IsActionButtonEnabled reads
        // the raw field, not this property, so the add and edit actions are enabled exactly while
        // this property is false, that is, while the command area is hidden and no switch area is
        // shown.
        get => !_isEditCommmandAreaVisible;
        set
        {
            _isEditCommmandAreaVisible = !value;
            OnPropertyChanged(nameof(IsEditCommmandAreaVisible));
            OnPropertyChanged(nameof(IsActionButtonEnabled));
            OnPropertyChanged(nameof(IsEditCommandEnabled));
            OnPropertyChanged(nameof(IsEditSwitchEnabled));
            OnPropertyChanged(nameof(IsDeleteCommandEnabled));
            OnPropertyChanged(nameof(IsNothingSelectedVisible));
        }
    }

    /// <summary>
    /// Gets the enabled state for the add command and add switch control
    /// </summary>
    public bool IsActionButtonEnabled => _isEditCommmandAreaVisible && !IsSwitchDefinitionVisible;

    /// <summary>
    /// Gets or sets the visibility for the switch definition area.
    /// Only one of the two definition areas (command editor or switch editor) may be visible at a time.
    /// </summary>
    public bool IsSwitchDefinitionVisible
    {
        get => _isSwitchDefinitionVisible;
        set
        {
            _isSwitchDefinitionVisible = value;
            OnPropertyChanged(nameof(IsSwitchDefinitionVisible));
            OnPropertyChanged(nameof(IsActionButtonEnabled));
            OnPropertyChanged(nameof(IsEditCommandEnabled));
            OnPropertyChanged(nameof(IsEditSwitchEnabled));
            OnPropertyChanged(nameof(IsDeleteCommandEnabled));
            OnPropertyChanged(nameof(IsNothingSelectedVisible));
        }
    }

    /// <summary>
    /// Indicates that no definition area is visible, so a hint saying that the user may select
    /// a behaviour graph element is shown instead.
    /// </summary>
    public bool IsNothingSelectedVisible => !IsEditCommmandAreaVisible && !IsSwitchDefinitionVisible;

    /// <summary>
    /// Indicates whether the command definition area is currently in use for editing a command.
    /// </summary>
    public bool IsCommandDefinitionEditing
    {
        get => _isCommandDefinitionEditing;
        private set
        {
            // The equality guard keeps repeated writes from raising the undo/redo notifications
            // again or expanding the panel.
            if (_isCommandDefinitionEditing == value)
            {
                return;
            }
            _isCommandDefinitionEditing = value;
            OnPropertyChanged(nameof(IsCommandDefinitionEditing));
            OnPropertyChanged(nameof(CanUndo));
            OnPropertyChanged(nameof(CanRedo));
            NotifyStructureHistoryChanged();

            // Expansion happens only on a change to true outside a programmatic selection sync.
            // Closing an editor never collapses the panel.
            if (value && !_suppressPanelAutoExpand)
            {
                IsDefinitionPanelExpanded = true;
            }
        }
    }

    /// <summary>
    /// Indicates whether the switch definition area is currently in use for editing a switch.
    /// </summary>
    public bool IsSwitchDefinitionEditing
    {
        get => _isSwitchDefinitionEditing;
        private set
        {
            if (_isSwitchDefinitionEditing == value)
            {
                return;
            }
            _isSwitchDefinitionEditing = value;
            OnPropertyChanged(nameof(IsSwitchDefinitionEditing));
            OnPropertyChanged(nameof(CanUndo));
            OnPropertyChanged(nameof(CanRedo));
            NotifyStructureHistoryChanged();

            if (value && !_suppressPanelAutoExpand)
            {
                IsDefinitionPanelExpanded = true;
            }
        }
    }

    /// <summary>
    /// Gets or sets whether the script definition panel is expanded.
    /// User toggle: collapsed state gives the script canvas more space.
    /// </summary>
    public bool IsDefinitionPanelExpanded
    {
        get => _isDefinitionPanelExpanded;
        set
        {
            _isDefinitionPanelExpanded = value;
            OnPropertyChanged(nameof(IsDefinitionPanelExpanded));
        }
    }
    private bool _isDefinitionPanelExpanded = true;

    /// <summary>
    /// Executes the ToggleDefinitionPanelCommand, toggling the script definition panel expansion state.
    /// </summary>
    public ICommand ToggleDefinitionPanelCommand
    {
        get
        {
            return _toggleDefinitionPanelCommand ??= new RelayCommand(() => IsDefinitionPanelExpanded = !IsDefinitionPanelExpanded);
        }
    }

    /// <summary>
    /// Gets or sets the command definition of the detail part, which is used to edit the properties of the currently selected command
    /// </summary>
    public ScriptingCommandDefinitionViewModel ScriptDefinition { get; set; }

    /// <summary>
    /// Gets the switch definition of the detail part, which is used to edit the properties of the currently selected switch
    /// </summary>
    public ScriptingSwitchDefinitionViewModel SwitchDefinition { get; }

    /// <summary>
    /// Gets the graph view model for the script canvas.
    /// </summary>
    public ScriptGraphViewModel Graph { get; }

    /// <summary>
    /// Gets or sets the entities which are currently loaded (set before editing)
    /// </summary>
    public List<ScriptingElementBase> CurrentElements
    {
        get
        {
            return _currentElements;
        }
        set
        {
            // A replaced model cannot contain the tracked dropped element, so the tracking ends.
            // The setter also rebuilds the graph.
            ClearDroppedElementTracking();
            _currentElements = value;
            OnPropertyChanged(nameof(ScriptElements));
            RebuildGraph();
        }
    }

    /// <summary>
    /// Gets the current script elements ordered by their order no as they are drawn in the gui (for serialization)
    /// </summary>
    public ObservableCollection<ScriptingElementBase> ScriptElements => new(_currentElements.OrderBy(o => o.OrderNo));

    /// <summary>
    /// Gets the user defined variables contained in the script - grouped to a single entry
    /// per variable name when the alphabetical sorting mode is active.
    /// </summary>
    public ObservableCollection<ScriptUserVariable> UserVariables
    {
        get
        {
            var variables = ScriptValidationHelper.GetUserVariables(_currentElements);
            // Alphabetical mode shows one entry per name, ignoring case. Definition mode lists
            // every occurrence in the order the helper returns them.
            return VariableSortMode == VariableSortMode.Alphabetical
                ? new ObservableCollection<ScriptUserVariable>(GetFlattenedUserVariables(variables))
                : new ObservableCollection<ScriptUserVariable>(variables);
        }
    }

    /// <summary>
    /// Gets the user variables offered by the search dialog - always flattened to a single entry
    /// per variable name, independent of the outline sorting mode.
    /// </summary>
    public ObservableCollection<ScriptUserVariable> SearchVariables => new(GetFlattenedUserVariables(ScriptValidationHelper.GetUserVariables(_currentElements)));

    /// <summary>
    /// Flattens the variable list to a single entry per variable name: duplicate occurrences of the
    /// same name (ignoring case) are collapsed into one entry and the output is given in an
    /// alphabetical order. The first occurrence is used as navigation target.
    /// </summary>
    private static IEnumerable<ScriptUserVariable> GetFlattenedUserVariables(IEnumerable<ScriptUserVariable> variables)
    {
        return DeduplicateByName(variables)
            .OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase)
            .Select(v => new ScriptUserVariable(v.Name, v.Element, 0, string.Empty));
    }

    /// <summary>
    /// Keeps the first occurrence of each variable name (ignoring case).
    /// </summary>
    private static IEnumerable<ScriptUserVariable> DeduplicateByName(IEnumerable<ScriptUserVariable> variables)
    {
        // GroupBy keeps first-seen order within each group, so g.First() is the earliest
        // occurrence, which becomes the navigation target.
        return variables.GroupBy(v => v.Name, StringComparer.OrdinalIgnoreCase).Select(g => g.First());
    }

    /// <summary>
    /// Gets or sets the sort mode of the script elements viewer
    /// </summary>
    public VariableSortMode VariableSortMode
    {
        get => _variableSortMode;
        set
        {
            _variableSortMode = value;
            OnPropertyChanged(nameof(VariableSortMode));
            OnPropertyChanged(nameof(UserVariables));
            OnPropertyChanged(nameof(IsDefinitionSortMode));
        }
    }
    private VariableSortMode _variableSortMode = VariableSortMode.Alphabetical;

    /// <summary>
    /// Indicates whether the outline shows the variables in their definition sequence.
    /// Bound to the sorting mode ToggleButton (checked = definition sequence,
    /// unchecked = alphabetical order).
    /// </summary>
    public bool IsDefinitionSortMode => VariableSortMode == VariableSortMode.Definition;

    /// <summary>
    /// Gets the command which navigates to the corresponding behaviour graph element of a variable.
    /// </summary>
    public ICommand NavigateToVariableCommand
    {
        get
        {
            return _navigateToVariableCommand ??= new RelayCommand<ScriptUserVariable>(OnNavigateToVariable);
        }
    }

    /// <summary>
    /// Navigates to the behaviour graph element of the clicked variable.
    /// In the definition sequence mode, the full match list of the variable is built and the
    /// first match is shown; clicking the same variable again advances to the next match.
    /// In the alphabetical mode, the single element of the entry is navigated to.
    /// </summary>
    private void OnNavigateToVariable(ScriptUserVariable variable)
    {
        if (variable?.Element is null)
        {
            return;
        }

        if (VariableSortMode == VariableSortMode.Alphabetical)
        {
            NavigateToElement(variable.Element);
            return;
        }

        // A repeated click on the same variable, compared by name, steps on without rebuilding the
        // list.
        if (!IsFindByOdAddress && _selectedSearchVariable?.Name == variable.Name)
        {
            // same variable as before -> continue with the next match
            OnFindNext();
            return;
        }

        // new variable -> build the matching list and show the first match
        IsFindByOdAddress = false;
        // Clearing IsFindByOdAddress and setting the variable each recompute the matches and reset
        // the index to -1. The OnFindNext below therefore always lands on the first match.
        SelectedSearchVariable = variable;
        OnFindNext();
    }

    private void NavigateToElement(ScriptingElementBase element)
    {
        // elements inside a collapsed switch or scope are not (visually) components of the graph
        Graph.ReconcileScopeForElement(element);

        // Must run after ReconcileScopeForElement, because an element hidden inside a collapsed
        // switch or scope has no node to find.
        var node = Graph.FindNodeByElement(element);
        if (node is not null)
        {
            Graph.SelectedNode = node;
            Graph.RequestBringIntoView(node.Center);
        }
    }

    /// <summary>
    /// Gets or sets whether the find dialog searches by a valid OD address (true) or
    /// by user defined variable names (false). Both options are mutually exclusive.
    /// </summary>
    public bool IsFindByOdAddress
    {
        get => _isFindByOdAddress;
        set
        {
            _isFindByOdAddress = value;
            OnPropertyChanged(nameof(IsFindByOdAddress));
            RecomputeFindMatches();
        }
    }

    /// <summary>
    /// Gets or sets the variable selected in the find dialog combo box.
    /// </summary>
    public ScriptUserVariable SelectedSearchVariable
    {
        get => _selectedSearchVariable;
        set
        {
            _selectedSearchVariable = value;
            OnPropertyChanged(nameof(SelectedSearchVariable));
            OnPropertyChanged(nameof(IsSelectedSearchVariableUnset));
            RecomputeFindMatches();
        }
    }

    /// <summary>
    /// Indicates whether no search variable is selected (unset combo box).
    /// </summary>
    public bool IsSelectedSearchVariableUnset => _selectedSearchVariable is null;

    /// <summary>
    /// Gets or sets the OD address string used as search key.
    /// </summary>
    public string SearchOdAddress
    {
        get => _searchOdAddress;
        set
        {
            _searchOdAddress = value;
            OnPropertyChanged(nameof(SearchOdAddress));
            OnPropertyChanged(nameof(IsValidSearchOdAddress));
            RecomputeFindMatches();
        }
    }

    /// <summary>
    /// Gets whether the current OD address string is a valid OD address.
    /// </summary>
    public bool IsValidSearchOdAddress => ScriptValidationHelper.Regex_OdAddress.IsMatch(_searchOdAddress ?? string.Empty);

    /// <summary>
    /// Gets the text of the position indicator, e.g. "3/12" or "0/0".
    /// </summary>
    public string FindMatchPositionText => _findMatches.Count == 0 ? "0/0" : $"{_findMatchIndex + 1}/{_findMatches.Count}";

    /// <summary>
    /// Recomputes the matching commands for the current search criteria and resets the navigation index.
    /// </summary>
    private void RecomputeFindMatches()
    {
        // The match list is recomputed after every rebuild and criteria change, and the index is
        // reset each time. Any structural change therefore restarts navigation at the first match.
        _findMatches = IsFindByOdAddress
            ? ScriptValidationHelper.FindNodesUsingOdAddress(_currentElements, SearchOdAddress)
            : ScriptValidationHelper.FindNodesUsingVariable(_currentElements, SelectedSearchVariable?.Name);
        // An index of -1 means no match has been shown yet. The position text then reads "0/n",
        // e.g. "0/5", and the next Find goes to the first match.
        _findMatchIndex = -1;
        OnPropertyChanged(nameof(FindMatchPositionText));
        _findNextCommand?.NotifyCanExecuteChanged();
        _findPreviousCommand?.NotifyCanExecuteChanged();
    }

    private bool CanExecuteFind() => _findMatches.Count > 0;

    /// <summary>
    /// Gets the command which navigates to the next found match (wraps around at the end, Enter).
    /// </summary>
    public ICommand FindNextCommand
    {
        get
        {
            return _findNextCommand ??= new RelayCommand(OnFindNext, CanExecuteFind);
        }
    }

    /// <summary>
    /// Gets the command which navigates to the previous found match (wraps around at the beginning, Shift+Enter).
    /// </summary>
    public ICommand FindPreviousCommand
    {
        get
        {
            return _findPreviousCommand ??= new RelayCommand(OnFindPrevious, CanExecuteFind);
        }
    }

    private void OnFindNext()
    {
        if (_findMatches.Count == 0)
        {
            return;
        }

        // Wraps past the end; from the initial -1 it goes to index 0. E.g. with 3 matches: -1 to
        // 0, 0 to 1, 1 to 2, 2 to 0.
        NavigateToMatch((_findMatchIndex + 1) % _findMatches.Count);
    }

    private void OnFindPrevious()
    {
        if (_findMatches.Count == 0)
        {
            return;
        }

        // From -1 or 0 it wraps to the last match; e.g. with 3 matches, -1 gives 2.
        NavigateToMatch(_findMatchIndex <= 0 ? _findMatches.Count - 1 : _findMatchIndex - 1);
    }

    private void NavigateToMatch(int index)
    {
        _findMatchIndex = index;
        NavigateToElement(_findMatches[_findMatchIndex]);
        OnPropertyChanged(nameof(FindMatchPositionText));
    }

    /// <summary>
    /// Gets or sets whether the toolbox panel (settings area) is expanded.
    /// </summary>
    public bool IsToolboxExpanded
    {
        get => _isToolboxExpanded;
        set
        {
            _isToolboxExpanded = value;
            OnPropertyChanged(nameof(IsToolboxExpanded));
        }
    }
    private bool _isToolboxExpanded = true;

    /// <summary>
    /// Executes the ToggleSettingsCommand, toggling the toolbox expansion state.
    /// </summary>
    public ICommand ToggleSettingsCommand
    {
        get
        {
            return _toggleSettingsCommand ??= new RelayCommand(() => IsToolboxExpanded = !IsToolboxExpanded);
        }
    }
    #endregion

    /// <summary>
    /// Resequences the order no values of the specified elements to be 1..n, equal to their current order.
    /// </summary>
    private static void ResequenceOrderNos(List<ScriptingElementBase> elements)
    {
        for (int i = 0; i < elements.Count; i++)
        {
            // Example: [x, y, z] gets OrderNo 1, 2, 3, numbering from 1 by position.
            elements[i].OrderNo = i + 1;
        }
    }
}
