/*
 * Backs the scripting panel of a module entry: it keeps the script buttons stored in the entry's
 * ScriptingDataItem, lets the user add, duplicate, delete, reorder and edit them, and runs one
 * script at a time through IScriptExecution. The commands change ButtonDefinitions directly and
 * then raise PropertyChanged for Scripts, which builds fresh wrapper view models on every read. A
 * run starts on a worker task, and each console line or UI flag change it makes is sent back
 * through the dispatcher. The Run, Edit, Delete and Duplicate flags are cleared when a run starts
 * and restored when it ends or is stopped, and Run and Stop also depend on whether any system is
 * connected. Editing and visualizing both raise and clear an application-busy message, and both
 * refuse to proceed while the visualization dialog is open.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using GongSolutions.Wpf.DragDrop;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.complex;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.pnds.viewmodel.parameters.complex.scripting.definition;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages.galasoft;
using Serilog;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting;

public class ScriptingViewModel : UCBaseViewModel, IControlsStateController, IDropTarget
{
    /// <summary>
    /// Injectable time source used for console-line timestamps. Defaults to <see cref="TimeProvider.System"/>.
    /// </summary>
    internal TimeProvider Clock { get; set; } = TimeProvider.System;

    /// <summary>
    /// Upper bound on a script name after trimming; IsValidScriptName checks it for new captions.
    /// </summary>
    public const int MaxScriptNameLength = 64;

    // Bounds how long Stop waits for the running logic to unwind after it was signalled.
    private static readonly TimeSpan StopWaitTimeout = TimeSpan.FromSeconds(2);

    // Recognizes the trailing " (n)" suffix that duplicate captions carry, e.g. "Foobar (2)".
    private static readonly Regex DuplicateCaptionSuffixPattern =
        new(@"^(?<root>.*) \((?<number>\d+)\)$", RegexOptions.Compiled, TimeSpan.FromMilliseconds(100));

    /// <summary>
    /// Backs IsConsoleVisible; nothing else in this class reads it.
    /// </summary>
    private bool _isConsoleVisible;
    private readonly IScriptExecution _scriptExecution;
    /// <summary>
    /// The task of the current or most recent run; OnStart checks whether it has completed to allow
    /// only one run at a time, and OnStop waits on it.
    /// </summary>
    private Task _runningExecutionTask;
    private readonly IProjectService _projectService;
    private readonly IDialogService _dialogService;
    private readonly IModelessDialogService _modelessDialogService;
    private readonly IDialogMessage _dialogMessageService;
    /// <summary>
    /// Created lazily on first read of VisualizeScriptCommand, so the binding always gets the same
    /// command instance.
    /// </summary>
    private AsyncRelayCommand<ScriptingButtonDefinitionViewModel> _visualizeScriptCommand;

    public ScriptingViewModel(ModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel,
        IProjectService projectService,
        IDialogService dialogService,
        IScriptExecution scriptExecution,
        IModelessDialogService modelessDialogService,
        IDialogMessage dialogMessageService)
        : base(moduleEntry, parentViewModel)
    {
        _projectService = projectService;
        _dialogService = dialogService;
        _scriptExecution = scriptExecution;
        _modelessDialogService = modelessDialogService;
        _dialogMessageService = dialogMessageService;
        // Log messages can arrive from the execution's thread; OnLog marshals them to the UI.
        // Detach removes this handler and the connection handler below.
        _scriptExecution.Log += OnLog;
        _projectService.SystemConnectionStateChanged += OnProjectServiceSystemConnectionStateChanged;
        // When a UIControlService property such as the user level changes,
        // SetEnableDisableControlsState refreshes IsCommandManipulationVisible.
        UIControlService.PropertyChanged += SetEnableDisableControlsState;
    }

    private void OnProjectServiceSystemConnectionStateChanged(PnDSystem system, SystemState state)
    {
        // Both getters combine the run flag with IsAnySystemConnected, so a connection change
        // alone can flip Run and Stop.
        OnPropertyChanged(nameof(IsRunEnabled));
        OnPropertyChanged(nameof(IsStopEnabled));
    }

    // Bridges a log message from a (possibly non-UI) thread into the console output property,
    // which is bound to the WPF console text box.
    private void OnLog(DateTime timestamp, string message)
    {
        // With no WPF application, and so no dispatcher, RunOnUiThread runs the prepend inline on
        // the calling thread.
        RunOnUiThread(Application.Current?.Dispatcher, () => PrependConsoleLine(timestamp, message));
    }

    private void PrependConsoleLine(string message)
    {
        // Takes the timestamp from Clock, so replacing Clock changes the stamp on lines written
        // from the view model itself.
        PrependConsoleLine(Clock.GetLocalNow().DateTime, message);
    }

    private void PrependConsoleLine(DateTime timestamp, string message)
    {
        // New lines go in front, so the console reads newest first. Trailing CR and LF are trimmed
        // from the message so that the single NewLine added here is the only break after it.
        ConsoleOutput = ScriptConsoleLine.Format(timestamp, message.TrimEnd('\r', '\n')) + Environment.NewLine + ConsoleOutput;
    }

    public override void Detach()
    {
        // Unhooks the execution and project events, so they stop reaching this view model after it
        // is detached.
        _scriptExecution.Log -= OnLog;
        _projectService.SystemConnectionStateChanged -= OnProjectServiceSystemConnectionStateChanged;
        base.Detach();
    }

    /// <summary>
    /// The command is cached, so ButtonCaption's setter can call NotifyCanExecuteChanged on the
    /// same instance the view is bound to.
    /// </summary>
    public ICommand AddButtonCommand => _addButtonCommand ??= new RelayCommand(OnAddButton, CanAddButton);

    private bool CanAddButton()
    {
        return IsValidScriptName(ButtonCaption);
    }

    public static bool IsValidScriptName(string scriptName)
    {
        // Length is counted after Trim. For example, "  Pump  " is valid with length 4, while
        // null, "" and whitespace-only names are rejected, as is any name longer than 64
        // characters after trimming.
        return !string.IsNullOrWhiteSpace(scriptName) && scriptName.Trim().Length <= MaxScriptNameLength;
    }

    private void OnAddButton()
    {
        // Checked again here because the command can be executed without going through CanExecute.
        if (!CanAddButton())
        {
            return;
        }
        var desiredCaption = ButtonCaption.Trim();
        var existingCaptions = ScriptingDataItem?.ButtonDefinitions
                                   ?.Select(bd => bd?.ScriptName) ?? Enumerable.Empty<string>();
        var uniqueCaption = GetUniqueCaption(desiredCaption, existingCaptions);
        // If the module entry has no ScriptingDataItem, nothing is added, but the caption is still
        // cleared and Scripts refreshed below.
        ScriptingDataItem?.ButtonDefinitions.Add(new ScriptingButtonDefinition
        {
            ScriptName = uniqueCaption
        });
        ButtonCaption = string.Empty;
        OnPropertyChanged(nameof(Scripts));
    }

    private static string GetUniqueCaption(string baseCaption, IEnumerable<string> existingCaptions)
    {
        // Comparison ignores case, so "Pump" collides with an existing "pump" even though deletion
        // and lookup elsewhere compare names exactly.
        var existing = new HashSet<string>(existingCaptions, StringComparer.OrdinalIgnoreCase);
        if (!existing.Contains(baseCaption))
        {
            return baseCaption;
        }
        // If the caption already ends in " (n)", numbering restarts from its root. For example,
        // duplicating "Foobar (2)" yields root "Foobar", so candidates are built from "Foobar" and
        // not from "Foobar (2)".
        var root = baseCaption;
        try
        {
            var match = DuplicateCaptionSuffixPattern.Match(baseCaption);
            if (match.Success)
            {
                root = match.Groups["root"].Value;
            }
        }
        catch (RegexMatchTimeoutException)
        {
            // Falls through with root = baseCaption (the full caption).
        }
        // Tries suffix 1, then 2, and so on, formatting the resource string with each number,
        // until a candidate is not in the set. Because the set is finite, the loop always ends.
        var i = 1;
        string candidate;
        do
        {
            candidate = root + string.Format(lanbenia.pnds.viewmodel.Properties.Resources.ScriptingModule_ScriptingViewModel_DuplicateCaption_Suffix, i);
            i++;
        } while (existing.Contains(candidate));
        return candidate;
    }

    public ICommand DeleteButtonCommand => new RelayCommand<ScriptingButtonDefinitionViewModel>(OnDeleteButton);

    private void OnDeleteButton(ScriptingButtonDefinitionViewModel buttondefinition)
    {
        // Asks for confirmation first; declining leaves the list and Scripts untouched.
        var question = string.Format(lanbenia.pnds.viewmodel.Properties.Resources.ScriptingModule_ScriptingViewModel_DeleteScript_Question, buttondefinition.ScriptName);
        if (!_dialogMessageService.ShowQuestion(question, lanbenia.pnds.viewmodel.Properties.Resources.ScriptingModule_ScriptingViewModel_DeleteScript_Title))
        {
            return;
        }
        if (ScriptingDataItem != null)
        {
            // Walks backwards so that RemoveAt does not shift the indexes still to be visited.
            // Every definition with exactly the same name is removed, not just the first.
            for (var i = ScriptingDataItem.ButtonDefinitions.Count - 1; i >= 0; i--)
            {
                if (ScriptingDataItem.ButtonDefinitions[i]?.ScriptName == buttondefinition.ScriptName)
                {
                    ScriptingDataItem.ButtonDefinitions.RemoveAt(i);
                }
            }
        }
        OnPropertyChanged(nameof(Scripts));
    }

    public ICommand DuplicateButtonCommand => new RelayCommand<ScriptingButtonDefinitionViewModel>(OnDuplicateButton);

    private void OnDuplicateButton(ScriptingButtonDefinitionViewModel buttondefinition)
    {
        if (ScriptingDataItem == null)
        {
            return;
        }
        // Uses the first definition whose name matches exactly; if none matches, for example after
        // a concurrent delete, nothing happens.
        var index = ScriptingDataItem.ButtonDefinitions.FindIndex(bd => bd?.ScriptName == buttondefinition.ScriptName);
        if (index < 0)
        {
            return;
        }
        var original = ScriptingDataItem.ButtonDefinitions[index];
        // The unique name is computed against all current names, including the original's, so a
        // copy of "Pump" never reuses "Pump".
        var uniqueCaption = GetUniqueCaption(original.ScriptName,
            ScriptingDataItem.ButtonDefinitions.Select(bd => bd?.ScriptName));
        // Each element is passed through Duplicate with its own OrderNo, and each list is built
        // anew with ToList, so the copy keeps the original's ordering without sharing its lists.
        var duplicate = new ScriptingButtonDefinition
        {
            ScriptName = uniqueCaption,
            ScriptCode = original.ScriptCode
                             .Select(c => (ScriptingCommand)c.Duplicate(c.OrderNo))
                             .ToList(),
            ScriptSwitches = original.ScriptSwitches
                                 .Select(s => (ScriptingSwitch)s.Duplicate(s.OrderNo))
                                 .ToList(),
            ScriptGroups = original.ScriptGroups
                               .Select(g => (ScriptingGroup)g.Duplicate(g.OrderNo))
                               .ToList()
        };
        // Inserted directly after the original, so the copy appears next to it in the list.
        ScriptingDataItem.ButtonDefinitions.Insert(index + 1, duplicate);
        OnPropertyChanged(nameof(Scripts));
    }

    public ICommand StartCommand => new RelayCommand<ScriptingButtonDefinitionViewModel>(OnStart);

    private void OnStart(ScriptingButtonDefinitionViewModel buttondefinition)
    {
        // Refuses a second run while the previous task is unfinished; a completed or never-started
        // task lets the run proceed.
        if (_runningExecutionTask is { IsCompleted: false })
        {
            _dialogMessageService.ShowInfo(lanbenia.pnds.viewmodel.Properties.Resources.ScriptingModule_ScriptingViewModel_AnotherScriptRunning_Message, lanbenia.pnds.viewmodel.Properties.Resources.ScriptingModule_ScriptingViewModel_AnotherScriptRunning_Title);
            return;
        }
        // A script with no commands, switches or groups never reaches the executor; the console is
        // cleared and shows only the empty-script line.
        if (!buttondefinition.GetAllElements().Any())
        {
            ConsoleOutput = string.Empty;
            PrependConsoleLine(lanbenia.pnds.viewmodel.Properties.Resources.ScriptingModule_ScriptingViewModel_EmptyScript_Console);
            return;
        }
        ConsoleOutput = string.Empty;
        // These flags are cleared before the task starts and restored in its finally or by OnStop.
        // Clearing IsRunEnabled also raises IsStopEnabled, since both share one field.
        IsRunEnabled = false;
        IsEditEnabled = false;
        IsDeleteEnabled = false;
        IsDuplicateEnabled = false;
        // Captured on the calling UI thread, because inside Task.Run Application.Current is read
        // from a worker thread.
        var dispatcher = Application.Current?.Dispatcher;
        _runningExecutionTask = Task.Run(async () =>
        {
            try
            {
                var elements = buttondefinition.GetAllElements().ToList();
                // Warnings are only logged and shown on the console; they never stop the run.
                var warnings = ScriptValidationHelper.GetUnreachableCaseWarnings(elements);
                foreach (var warning in warnings)
                {
                    Log.Warning("Script {ScriptName}: {Warning}", buttondefinition.ScriptName, warning);
                }
                // The start line is prepended first and the warnings after it, so in the
                // newest-first console the warnings appear above the start line.
                RunOnUiThread(dispatcher, () =>
                {
                    PrependConsoleLine(lanbenia.pnds.viewmodel.Properties.Resources.ScriptingModule_ScriptingViewModel_ExecutionStarted_Console);
                    foreach (var warning in warnings)
                    {
                        PrependConsoleLine(warning);
                    }
                    buttondefinition.Running = true;
                });
                // Runs against the project's current system; the outcome and failure message are
                // read from the executor only after this await returns.
                await _scriptExecution.Execute(_projectService.CurrentSystem,
                    elements);
                var outcome = _scriptExecution.LastOutcome;
                var failureMessage = _scriptExecution.LastFailureMessage;
                RunOnUiThread(dispatcher, () =>
                {
                    // Anything other than Failed or Interrupted, including a normal finish, is
                    // reported as completed.
                    switch (outcome)
                    {
                        case ScriptExecutionOutcome.Failed:
                            PrependFailureLine(failureMessage);
                            break;
                        case ScriptExecutionOutcome.Interrupted:
                            PrependConsoleLine(lanbenia.pnds.viewmodel.Properties.Resources.ScriptingModule_ScriptingViewModel_ExecutionInterrupted_Console);
                            break;
                        default:
                            PrependConsoleLine(lanbenia.pnds.viewmodel.Properties.Resources.ScriptingModule_ScriptingViewModel_ExecutionCompleted_Console);
                            break;
                    }
                });
            }
            catch (Exception ex)
            {
                // Exceptions thrown by validation or execution end up here and are shown both as a
                // console line and in a message box.
                RunOnUiThread(dispatcher, () => ReportUnexpectedFailure(ex.Message));
            }
            finally
            {
                // Always restore the UI state, even after an unexpected exception.
                RunOnUiThread(dispatcher, () =>
                {
                    buttondefinition.Running = false;
                    IsRunEnabled = true;
                    IsEditEnabled = true;
                    IsDeleteEnabled = true;
                    IsDuplicateEnabled = true;
                });
            }
        });
    }

    private void PrependFailureLine(string message)
    {
        // Shared by executor-reported failures and unexpected exceptions, so both produce the same
        // console line format.
        PrependConsoleLine(string.Format(lanbenia.pnds.viewmodel.Properties.Resources.ScriptingModule_ScriptingViewModel_ExecutionFailed_Console, message));
    }

    private void ReportUnexpectedFailure(string message)
    {
        PrependFailureLine(message);
        _dialogMessageService.ShowInfo(string.Format(lanbenia.pnds.viewmodel.Properties.Resources.ScriptingModule_ScriptingViewModel_ExecutionFailed_Message, message), lanbenia.pnds.viewmodel.Properties.Resources.ScriptingModule_ScriptingViewModel_ExecutionFailed_Title);
    }

    private static void RunOnUiThread(Dispatcher dispatcher, Action action)
    {
        if (dispatcher != null)
        {
            // BeginInvoke returns at once, so callers on the worker thread do not wait for the UI
            // update to run.
            dispatcher.BeginInvoke(action, DispatcherPriority.Normal);
        }
        else
        {
            // No dispatcher means no WPF application; the action then runs synchronously on the
            // current thread.
            action();
        }
    }

    public ICommand VisualizeScriptCommand =>
        _visualizeScriptCommand ??= new AsyncRelayCommand<ScriptingButtonDefinitionViewModel>(OnVisualizeScriptAsync);

    private async Task OnVisualizeScriptAsync(ScriptingButtonDefinitionViewModel buttondefinition)
    {
        // Only one visualization dialog may be open at a time; a second request only shows a
        // message.
        if (_modelessDialogService.IsDialogOpen(typeof(ScriptExecutionVisualizationViewModel)))
        {
            _dialogMessageService.ShowInfo(lanbenia.pnds.viewmodel.Properties.Resources.ScriptingModule_ScriptingViewModel_VisualizationAlreadyOpen_Message, lanbenia.pnds.viewmodel.Properties.Resources.ScriptingModule_ScriptingViewModel_VisualizationAlreadyOpen_Title);
            return;
        }

        // The busy flag is raised before the work and cleared in finally. Since the dialog is
        // modeless, it is cleared right after Show returns, not when the dialog closes.
        WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(true, "ApplicationBusy"));
        try
        {
            // Yielding at background priority lets the UI process pending work, such as showing
            // the busy state, before the view model is built.
            await Dispatcher.Yield(DispatcherPriority.Background);
            var elements = buttondefinition.GetAllElements().ToList();
            var visualizationVm = IocHandler.Instance.ServiceProvider.GetRequiredService<ScriptExecutionVisualizationViewModel>();
            visualizationVm.Initialize(elements, buttondefinition.ScriptName);
            EventHandler onVisualizationClosed = null;
            // The handler removes itself on the first close, so each visualization opens the
            // editor at most once. The failed element is passed along so that the editor can
            // select it.
            onVisualizationClosed = async (sender, e) =>
            {
                visualizationVm.VisualizationClosed -= onVisualizationClosed;
                if (visualizationVm.ShouldOpenEditor)
                {
                    await OnEditScriptAsync(buttondefinition, visualizationVm.FailedElement);
                }
            };
            visualizationVm.VisualizationClosed += onVisualizationClosed;
            _modelessDialogService.Show(visualizationVm, true, false, false);
        }
        finally
        {
            WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(false, "ApplicationBusy"));
        }
    }

    public ICommand EditScriptCommand => new AsyncRelayCommand<ScriptingButtonDefinitionViewModel>(
        async buttondefinition => await OnEditScriptAsync(buttondefinition));

    private async Task OnEditScriptAsync(ScriptingButtonDefinitionViewModel buttondefinition,
        ScriptingElementBase elementToSelect = null)
    {
        // The editor is refused while a visualization dialog is still reported as open.
        if (_modelessDialogService.IsDialogOpen(typeof(ScriptExecutionVisualizationViewModel)))
        {
            _dialogMessageService.ShowInfo(lanbenia.pnds.viewmodel.Properties.Resources.ScriptingModule_ScriptingViewModel_EditorBlockedByVisualization_Message, lanbenia.pnds.viewmodel.Properties.Resources.ScriptingModule_ScriptingViewModel_EditorBlockedByVisualization_Title);
            return;
        }
        WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(true, "ApplicationBusy"));
        try
        {
            await Dispatcher.Yield(DispatcherPriority.Background);
            // Captured before the editor can rename the script, because the stored definition is
            // found below by this old name.
            var oldScriptName = buttondefinition.ScriptName;
            var editorVm = IocHandler.Instance.ServiceProvider.GetRequiredService<ScriptDefinitionEditorViewModel>();
            editorVm.OnEditScript(buttondefinition);
            if (elementToSelect != null)
            {
                editorVm.SelectElement(elementToSelect);
            }
            var result = _dialogService.ShowDialog(editorVm);
            // ShowDialog returns a nullable bool; only an explicit true commits, while cancel or
            // close leaves everything unchanged.
            if (result == true)
            {
                _projectService.HasChanged = true;
                buttondefinition.ScriptName = editorVm.ScriptName;
                // Sorts by the current OrderNo and renumbers from 1 in place. For example,
                // elements numbered 3, 7 and 5 are ordered 3, 5, 7 and become 1, 2 and 3.
                editorVm.CurrentElements = editorVm.CurrentElements
                    .OrderBy(e => e.OrderNo)
                    .Select((e, index) =>
                    {
                        e.OrderNo = index + 1;
                        return e;
                    }).ToList();
                buttondefinition.SetAllElements(editorVm.CurrentElements);
                if (ScriptingDataItem != null)
                {
                    // Searches from the end and stops at the first match, so if several
                    // definitions share the old name only the last one is updated.
                    for (var i = ScriptingDataItem.ButtonDefinitions.Count - 1; i >= 0; i--)
                    {
                        if (ScriptingDataItem.ButtonDefinitions[i]?.ScriptName == oldScriptName)
                        {
                            ScriptingDataItem.ButtonDefinitions[i].ScriptName = buttondefinition.ScriptName;
                            ScriptingDataItem.ButtonDefinitions[i].SetAllElements(editorVm.CurrentElements);
                            break;
                        }
                    }
                }
            }
        }
        finally
        {
            WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(false, "ApplicationBusy"));
        }
    }

    public ICommand StopCommand => new RelayCommand<ScriptingButtonDefinitionViewModel>(OnStop);

    private void OnStop(ScriptingButtonDefinitionViewModel buttondefinition)
    {
        // Stopping is set before the interrupt request, so the view can show the stopping state
        // while this method waits.
        buttondefinition.Stopping = true;
        _scriptExecution.Interrupt();
        try
        {
            // Blocks the calling thread for up to StopWaitTimeout. On timeout Wait just returns
            // false, and the state below is reset whether or not the task has finished.
            _runningExecutionTask?.Wait(StopWaitTimeout);
        }
        catch (AggregateException)
        {
            // The execution task faulted; its own finally resets the UI.
        }
        // Resets the same flags as the run's finally block, so the controls come back even if the
        // task is still unwinding after the timeout.
        buttondefinition.Stopping = false;
        buttondefinition.Running = false;
        IsRunEnabled = true;
        IsEditEnabled = true;
        IsDeleteEnabled = true;
        IsDuplicateEnabled = true;
    }

    public ICommand ClearConsoleCommand => new RelayCommand(OnClearConsole);

    private void OnClearConsole()
    {
        ConsoleOutput = string.Empty;
    }

    /// <summary>
    /// Only the Engineer role can reorder scripts by drag and drop; SetEnableDisableControlsState
    /// re-raises this property when the user level may have changed.
    /// </summary>
    public bool IsCommandManipulationVisible =>
        UIControlService.CurrentUserLevel == UserRoles.Engineer;

    public bool IsConsoleVisible
    {
        get => _isConsoleVisible;
        set
        {
            _isConsoleVisible = value;
            OnPropertyChanged(nameof(IsConsoleVisible));
        }
    }

    private bool _isRunEnabled = true;
    private bool _isEditEnabled = true;
    private bool _isDeleteEnabled = true;
    private bool _isDuplicateEnabled = true;
    private string _consoleOutput = string.Empty;
    /// <summary>
    /// Starts with a default caption from the resources, so Add is enabled before the user types
    /// anything.
    /// </summary>
    private string _buttonCaption = lanbenia.pnds.viewmodel.Properties.Resources.ScriptingModule_ScriptingViewModel_NewButton_Caption;
    private RelayCommand _addButtonCommand;

    public bool IsEditEnabled
    {
        get => _isEditEnabled;
        set
        {
            _isEditEnabled = value;
            OnPropertyChanged(nameof(IsEditEnabled));
        }
    }

    public bool IsDeleteEnabled
    {
        get => _isDeleteEnabled;
        set
        {
            _isDeleteEnabled = value;
            OnPropertyChanged(nameof(IsDeleteEnabled));
        }
    }

    public bool IsDuplicateEnabled
    {
        get => _isDuplicateEnabled;
        set
        {
            _isDuplicateEnabled = value;
            OnPropertyChanged(nameof(IsDuplicateEnabled));
        }
    }

    public bool IsRunEnabled
    {
        // Both a free run slot and at least one connected system are needed. With no project
        // service the answer is false.
        get => _isRunEnabled &&
               (_projectService?.IsAnySystemConnected() ?? false);
        set
        {
            _isRunEnabled = value;
            OnPropertyChanged(nameof(IsRunEnabled));
            OnPropertyChanged(nameof(IsStopEnabled));
        }
    }

    public bool IsStopEnabled
    {
        // Shares _isRunEnabled with IsRunEnabled. For example, during a run with a connected
        // system Run is false and Stop true, while with no connected system both are false.
        get => !_isRunEnabled &&
               (_projectService?.IsAnySystemConnected() ?? false);
        set
        {
            // Setting Stop is the same as setting Run to the opposite value, so both notifications
            // are raised.
            _isRunEnabled = !value;
            OnPropertyChanged(nameof(IsStopEnabled));
            OnPropertyChanged(nameof(IsRunEnabled));
        }
    }

    public string ConsoleOutput
    {
        get => _consoleOutput;
        set
        {
            _consoleOutput = value;
            OnPropertyChanged(nameof(ConsoleOutput));
        }
    }

    public string ButtonCaption
    {
        get => _buttonCaption;
        set
        {
            _buttonCaption = value;
            OnPropertyChanged(nameof(ButtonCaption));
            // The null check skips notifying until AddButtonCommand has been read and created.
            _addButtonCommand?.NotifyCanExecuteChanged();
        }
    }

    private ScriptingModuleEntry ScriptingModuleEntry => ModuleEntry as ScriptingModuleEntry;
    /// <summary>
    /// Null whenever the entry is not a ScriptingModuleEntry or its data object is not a
    /// ScriptingDataItem; the commands then leave the data unchanged.
    /// </summary>
    private ScriptingDataItem ScriptingDataItem => ScriptingModuleEntry?.DataObject as ScriptingDataItem;

    public ObservableCollection<ScriptingButtonDefinitionViewModel> Scripts
    {
        get
        {
            // With no data item or no definitions list the view gets an empty collection instead
            // of null.
            if (ScriptingDataItem?.ButtonDefinitions == null)
            {
                return
                [
                ];
            }
            // Builds new wrapper view models on every read and skips null entries, so raising
            // PropertyChanged for Scripts is how changes to ButtonDefinitions reach the view.
            return new ObservableCollection<ScriptingButtonDefinitionViewModel>(ScriptingDataItem?.ButtonDefinitions
                .Where(bd => bd != null).Select(bd => new ScriptingButtonDefinitionViewModel(bd)));
        }
    }

    public void DragOver(IDropInfo dropInfo)
    {
        // Without the Insert adorner and Move effect set below, the view does not show a drop
        // position for the dragged item.
        if (dropInfo.Data is not ScriptingButtonDefinitionViewModel || !IsCommandManipulationVisible)
        {
            return;
        }
        dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
        dropInfo.Effects = DragDropEffects.Move;
    }

    public void Drop(IDropInfo dropInfo)
    {
        if (dropInfo.Data is not ScriptingButtonDefinitionViewModel)
        {
            return;
        }
        // the default drop handler moves the item within the collection
        var handler = GongSolutions.Wpf.DragDrop.DragDrop.DefaultDropHandler;
        // The default handler moves the item within the bound collection; the new order is then
        // read back from that collection and copied to the data.
        handler.Drop(dropInfo);

        var newOrderNames = dropInfo.TargetCollection
            .Cast<ScriptingButtonDefinitionViewModel>()
            .Select(vm => vm.ScriptName);
        ReorderButtonDefinitions(newOrderNames);
    }

    public void ReorderButtonDefinitions(IEnumerable<string> scriptNamesInNewOrder)
    {
        if (ScriptingDataItem == null)
        {
            return;
        }
        // Builds a new list in the order given, mapping each name to the first definition with
        // that exact name. Every name must match an existing definition, or First throws.
        ScriptingDataItem.ButtonDefinitions = scriptNamesInNewOrder
            .Select(scriptName =>
                ScriptingDataItem.ButtonDefinitions.First(bd => bd?.ScriptName == scriptName))
            .ToList();
    }

    public override void SetEnableDisableControlsState(object sender, PropertyChangedEventArgs e)
    {
        // Runs the base handling first, then re-raises IsCommandManipulationVisible, which depends
        // on the current user level.
        base.SetEnableDisableControlsState(sender, e);
        OnPropertyChanged(nameof(IsCommandManipulationVisible));
    }
}
