/*
 * Runs a script's element list on a background task through IScriptExecution and mirrors its
 * progress on a read-only graph and a newest-first console. Execution events arrive off the UI
 * thread and are queued onto the dispatcher, where they set executing, successful and failed flags
 * on element, switch-case and group nodes. While a run is active, a 200 ms timer keeps the camera
 * on the most recently reported element. Initialize must be called before StartCommand can do
 * anything, and Detach releases every subscription made in the constructor. A failure leads either
 * to a prompt to open the editor or to an info dialog, depending on the user level.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.ui;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.viewmodel.parameters.complex.scripting.graph;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.wpfbase.dialogs;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.model.enums;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting
{
    /// <summary>
    /// Implements IDialogRequestClose so the hosting dialog closes when CloseRequested is raised,
    /// for example from OnOpenEditor.
    /// </summary>
    public class ScriptExecutionVisualizationViewModel : ObservableObject, IDialogRequestClose
    {
        private readonly IDialogMessage _dialogMessageService;
        private readonly UIControlService _uiControlService;
        private readonly IScriptExecution _scriptExecution;

        private readonly IProjectService _projectService;
        /// <summary>
        /// Set by Initialize; while it is null, OnStart returns without doing anything.
        /// </summary>
        private IList<ScriptingElementBase> _elements;
        /// <summary>
        /// Node of the top-level element now running; OnElementExecuted finalizes it, together with
        /// its chosen case and switch end when it is a switch.
        /// </summary>
        private ScriptNodeBaseViewModel _currentExecutingNode;
        /// <summary>
        /// Chosen case of a top-level switch only; cases of nested switches are kept on
        /// _nestedCaseStack instead.
        /// </summary>
        private ScriptNodeBaseViewModel _currentSwitchCaseNode;

        public ScriptGraphViewModel Graph { get; } = new ScriptGraphViewModel(isReadOnly: true);
        /// <summary>
        /// Supplies the timestamp for console lines this class writes itself; lines from the Log
        /// event keep the timestamp the execution passes in.
        /// </summary>
        internal TimeProvider Clock { get; set; } = TimeProvider.System;

        /// <summary>
        /// Deepest node reported by an executing or case event; navigation falls back to it when
        /// the graph has no node for the target element.
        /// </summary>
        private ScriptNodeBaseViewModel _currentLeafNode;
        /// <summary>
        /// The element the camera follows; while it is null, NavigateToCurrentlyExecutingNode does
        /// nothing.
        /// </summary>
        private ScriptingElementBase _currentLeafElement;
        private bool _visualizeGroupElements;
        /// <summary>
        /// Last node passed to FinalizeNode with a non-null value; the camera goes here at the end
        /// of a run that has no failed element.
        /// </summary>
        private ScriptNodeBaseViewModel _lastFinalizedNode;
        private readonly DispatcherTimer _autoNavigationTimer;

        private bool _isRunning;
        /// <summary>
        /// Set by OnStop so that elements failing because of the interrupt do not trigger the
        /// failure prompt in FinalizeNode.
        /// </summary>
        private bool _isStopRequested;
        /// <summary>
        /// Limits the failure prompt raised from FinalizeNode to once per run;
        /// OnClearExecutionState resets it.
        /// </summary>
        private bool _failureReported;
        /// <summary>
        /// Kept so closing the window can wait, with a timeout, for a stopped run to wind down.
        /// </summary>
        private Task _runningExecutionTask;
        private string _scriptName;

        /// <summary>
        /// Pairs each nested switch's case event (push) with that switch's executed event (pop),
        /// last in first out, so the innermost switch finalizes its own case.
        /// </summary>
        private readonly Stack<ScriptNodeBaseViewModel> _nestedCaseStack = new();
        /// <summary>
        /// Newest line first; ConsoleOutput is rebuilt from this list each time a line is added.
        /// </summary>
        private readonly List<string> _consoleLines = new();

        public event EventHandler<DialogCloseRequestEventArgs> CloseRequested;

        /// <summary>
        /// True when the user chose "Open editor" from the failure notification — tells the launcher to open the editor center once this window closes.
        /// </summary>
        public bool ShouldOpenEditor { get; private set; }

        /// <summary>
        /// The element where execution failed, surfaced so the launcher can select it in the editor center when ShouldOpenEditor is true.
        /// </summary>
        public ScriptingElementBase FailedElement { get; private set; }

        /// <summary>
        /// Subscribes to execution, project, UI-control and graph events; Detach must be called to
        /// remove these handlers, or the services keep this instance alive.
        /// </summary>
        public ScriptExecutionVisualizationViewModel(IScriptExecution scriptExecution, IProjectService projectService, IDialogMessage dialogMessage, UIControlService uiControlService)
        {
            _scriptExecution = scriptExecution;
            _projectService = projectService;
            _dialogMessageService = dialogMessage;
            _uiControlService = uiControlService;

            _scriptExecution.ElementExecuting += OnElementExecuting;
            _scriptExecution.ElementExecuted += OnElementExecuted;
            _scriptExecution.SwitchCaseExecuting += OnSwitchCaseExecuting;
            _scriptExecution.Log += OnLog;
            _projectService.SystemConnectionStateChanged += OnSystemConnectionStateChanged;
            _uiControlService.PropertyChanged += OnUiControlServicePropertyChanged;
            Graph.ScopeChanged += OnGraphScopeChanged;
            Graph.PropertyChanged += OnGraphPropertyChanged;

            // 200 ms means the camera is recentered up to five times a second while the timer is
            // enabled, which OnStart does and the end of a run undoes.
            _autoNavigationTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
            _autoNavigationTimer.Tick -= OnAutoNavigationTimerTick;
            _autoNavigationTimer.Tick += OnAutoNavigationTimerTick;
        }

        /// <summary>
        /// Re-raised when the user level changes and again in Initialize, because the value is
        /// computed on every read.
        /// </summary>
        public bool IsCommandManipulationVisible => _uiControlService.CurrentUserLevel == UserRoles.Expert;

        private void OnSystemConnectionStateChanged(lanbenia.pnds.service.tree.PnDSystem system, SystemState state)
        {
            // The connection event may arrive on any thread, so notifications are queued onto the
            // UI dispatcher; without an Application nothing is raised.
            Application.Current?.Dispatcher.BeginInvoke(() =>
            {
                OnPropertyChanged(nameof(IsStartEnabled));
                OnPropertyChanged(nameof(IsDeviceConnected));
                OnPropertyChanged(nameof(IsOfflineHintVisible));
            });
        }

        private void OnUiControlServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UIControlService.CurrentUserLevel))
            {
                Application.Current?.Dispatcher.BeginInvoke(() =>
                {
                    OnPropertyChanged(nameof(IsCommandManipulationVisible));
                });
            }
        }

        /// <summary>
        /// Returns true to cancel closing. When no run is active it returns false at once.
        /// Otherwise it asks the user: "no" cancels, and "yes" stops the run, waits at most
        /// StopWaitTimeout for the task, and lets the window close even if the run has not ended.
        /// </summary>
        public bool OnClosingExecutionWindow()
        {
            if (_isRunning)
            {
                bool close = _dialogMessageService.ShowQuestion(UserDialog_ScriptRunningQuestion, UserDialog_ScriptRunningTitle);
                if (!close)
                {
                    return true;
                }

                StopCommand.Execute(null);
                try
                {
                    // Blocks the UI thread for up to two seconds; the run's UI work is only queued
                    // with BeginInvoke, so the task can still finish while this thread waits.
                    _runningExecutionTask?.Wait(StopWaitTimeout);
                }
                catch (AggregateException)
                {
                }
            }
            return false;
        }

        public bool VisualizeGroupElements
        {
            get => _visualizeGroupElements;
            set => SetProperty(ref _visualizeGroupElements, value);
        }

        public string ScriptName
        {
            get => _scriptName;
            private set => SetProperty(ref _scriptName, value);
        }

        public bool IsRunning
        {
            get => _isRunning;
            private set
            {
                // SetProperty returns true only on an actual change, so the dependent properties
                // are raised once per transition.
                if (SetProperty(ref _isRunning, value))
                {
                    OnPropertyChanged(nameof(IsStartEnabled));
                    OnPropertyChanged(nameof(IsStopEnabled));
                    OnPropertyChanged(nameof(IsIdle));
                }
            }
        }

        /// <summary>
        /// False when the project service is null or reports no connected system.
        /// </summary>
        public bool IsDeviceConnected => _projectService?.IsAnySystemConnected() == true;

        public bool IsOfflineHintVisible => !IsDeviceConnected;

        /// <summary>
        /// Requires both no active run and a connected system; OnStart itself does not check the
        /// connection.
        /// </summary>
        public bool IsStartEnabled => !IsRunning && IsDeviceConnected;

        public bool IsIdle => !IsRunning;

        public bool IsStopEnabled => IsRunning;

        private bool _isConsoleVisible = true;
        public bool IsConsoleVisible
        {
            get => _isConsoleVisible;
            set => SetProperty(ref _isConsoleVisible, value);
        }
        private string _consoleOutput = string.Empty;
        public string ConsoleOutput
        {
            get => _consoleOutput;
            set => SetProperty(ref _consoleOutput, value);
        }

        private RelayCommand _toggleConsoleCommand;
        /// <summary>
        /// Commands are created on first access and then reused.
        /// </summary>
        public ICommand ToggleConsoleCommand => _toggleConsoleCommand ??=
            new RelayCommand(
                () => IsConsoleVisible = !IsConsoleVisible);

        private RelayCommand _clearConsoleCommand;
        public ICommand ClearConsoleCommand => _clearConsoleCommand ??=
            new RelayCommand(
                () =>
                {
                    _consoleLines.Clear();
                    ConsoleOutput = string.Empty;
                });

        /// <summary>
        /// Membership decides whether an execution event refers to a top-level element or a nested
        /// one, which changes how nodes and switch cases are tracked.
        /// </summary>
        private HashSet<ScriptingElementBase> _topLevelElements = new();
        /// <summary>
        /// Binds the already built element tree to the visualization (Graph.BuildGraph, _topLevelElements, ScriptName).
        /// </summary>
        public void Initialize(IList<ScriptingElementBase> elements, string scriptName)
        {
            // Reset so the launcher does not reopen the editor because of a previous run.
            ShouldOpenEditor = false;
            FailedElement = null;
            _elements = elements;
            // The set is replaced, not cleared, so elements from an earlier Initialize are not
            // treated as top level.
            _topLevelElements = new(elements);
            ScriptName = scriptName;
            Graph.BuildGraph(elements);
            // The user level may have changed since the last call, and nothing else raises this
            // value at that point.
            OnPropertyChanged(nameof(IsCommandManipulationVisible));
        }

        #region Command handlers

        private RelayCommand _startCommand;
        public ICommand StartCommand => _startCommand ??= new RelayCommand(OnStart);

        private RelayCommand _stopCommand;
        public ICommand StopCommand => _stopCommand ??= new RelayCommand(OnStop);

        private RelayCommand _clearExecutionStateCommand;
        public ICommand ClearExecutionStateCommand => _clearExecutionStateCommand ??= new RelayCommand(OnClearExecutionState);

        private RelayCommand _openEditorCommand;
        public ICommand OpenEditorCommand => _openEditorCommand ??= new RelayCommand(OnOpenEditor);

        #endregion

        /// <summary>
        /// Log may be raised off the UI thread; the append is queued onto the dispatcher because it
        /// changes bound state.
        /// </summary>
        private void OnLog(DateTime timestamp, string message)
        {
            Application.Current?.Dispatcher.BeginInvoke(() =>
            {
                AppendConsole(timestamp, message);
            });
        }

        private void AppendConsole(string message) => AppendConsole(Clock.GetLocalNow().DateTime, message);

        private void AppendConsole(DateTime timestamp, string message)
        {
            // Inserting at index 0 puts the newest line first: appending "A" and then "B" yields
            // "B", a newline, and then "A". Each append joins every stored line again.
            _consoleLines.Insert(0, ScriptConsoleLine.Format(timestamp, message));
            ConsoleOutput = string.Join(Environment.NewLine, _consoleLines);
        }

        /// <summary>
        /// Asks the launcher to close the visualization and open the editor center, so the failed element can be fixed and the script re-run.
        /// </summary>
        private void OnOpenEditor()
        {
            // Set before CloseRequested is raised so the launcher sees it when it handles the
            // close.
            ShouldOpenEditor = true;
            CloseRequested?.Invoke(this, new DialogCloseRequestEventArgs(false));
        }


        /// <summary>
        /// Resets node flags, the failure tracking and group highlights; OnStart calls it before
        /// each run so results from the previous run do not carry over.
        /// </summary>
        private void OnClearExecutionState()
        {
            Graph.ClearExecutionState();
            FailedElement = null;
            _failureReported = false;

            _currentLeafNode = null;
            _currentLeafElement = null;
            _lastFinalizedNode = null;
            _groupHighlightState.Clear();
            // Emptied without ExitGroup calls, because the graph state was already cleared above.
            _activeGroupChain = Array.Empty<ScriptingGroup>();
        }

        private void OnAutoNavigationTimerTick(object sender, EventArgs e)
        {
            NavigateToCurrentlyExecutingNode();
        }

		/// <summary>
		/// Moves the camera to the current leaf element: with group elements visualized it reconciles the scope so the leaf is visible; otherwise it zooms to the root and centers the leaf's outermost group.
		/// </summary>
		public void NavigateToCurrentlyExecutingNode()
        {
            // Nothing is followed until an executing or switch-case event has set the leaf
            // element.
            if (_currentLeafElement is null)
            {
                return;
            }

            if (VisualizeGroupElements)
            {
                // The graph may change its scope so the leaf's node becomes visible before the
                // leaf is searched.
                Graph.ReconcileScopeForElement(_currentLeafElement);

                // When the graph returns no node for the leaf in the current scope, the last
                // highlighted leaf node is used instead.
                ScriptNodeBaseViewModel target = Graph.FindNodeByElement(_currentLeafElement)
                    ?? _currentLeafNode;

                Graph.NavigateToNode(target);
            }
            else
            {
                Graph.ZoomToRoot();

                // The chain runs from outermost to innermost group, so index 0 is the group that
                // contains the leaf at root level; an empty chain means the leaf is itself at root
                // level.
                IReadOnlyList<ScriptingGroup> chain = Graph.FindGroupAncestorChain(_currentLeafElement);

                ScriptingElementBase anchor = chain.Count > 0
                    ? chain[0]
                    : _currentLeafElement;

                ScriptNodeBaseViewModel target = Graph.FindNodeByElement(anchor)
                    ?? _currentLeafNode;

                Graph.NavigateToNode(target);
            }
        }

        /// <summary>
        /// Reapplies the stored state of every group seen in this run to whatever node the graph
        /// now returns for it, so group highlights persist across scope changes; groups without a
        /// node are skipped.
        /// </summary>
        private void OnGraphScopeChanged(object sender, EventArgs e)
        {
            foreach (ScriptingGroup group in _groupHighlightState.Keys)
            {
                ApplyGroupHighlight(group);
            }
        }

        private void OnGraphPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Turning auto navigation off also turns group visualization off, while turning it on
            // leaves that setting unchanged.
            if (e.PropertyName == nameof(ScriptGraphViewModel.AutoNavigation) && !Graph.AutoNavigation)
            {
                VisualizeGroupElements = false;
            }
        }

        /// <summary>
        /// Kept per group, apart from any node, so the highlight can be applied again when the
        /// group's node appears after a scope change.
        /// </summary>
        private sealed class GroupHighlightState
        {
            public bool IsExecuting;
            public bool Failed;
        }

        private readonly Dictionary<ScriptingGroup, GroupHighlightState> _groupHighlightState = new();
        private IReadOnlyList<ScriptingGroup> _activeGroupChain = Array.Empty<ScriptingGroup>();

        private GroupHighlightState GetOrCreateGroupState(ScriptingGroup group)
        {
            if (!_groupHighlightState.TryGetValue(group, out GroupHighlightState state))
            {
                state = new GroupHighlightState();
                _groupHighlightState[group] = state;
            }
            return state;
        }

        private void ApplyGroupHighlight(ScriptingGroup group)
        {
            if (Graph.FindNodeByElement(group) is not GroupNodeViewModel node)
            {
                return;
            }

            GroupHighlightState state = GetOrCreateGroupState(group);
            node.IsExecuting = state.IsExecuting;
            node.Failed = state.Failed;
            // A group is shown as successful whenever it is neither executing nor failed,
            // including right after a successful exit.
            node.Successful = !state.IsExecuting && !state.Failed;
        }

        private void EnterGroup(ScriptingGroup group)
        {
            GroupHighlightState state = GetOrCreateGroupState(group);
            state.IsExecuting = true;
            ApplyGroupHighlight(group);
        }

        private void ExitGroup(ScriptingGroup group)
        {
            GroupHighlightState state = GetOrCreateGroupState(group);
            state.IsExecuting = false;
            ApplyGroupHighlight(group);
        }

        /// <summary>
        /// Exits the groups unique to the old chain, innermost first, then enters those unique to
        /// the new one. Example: with old [A, B, C] and new [A, D], common is 1, so C and B are
        /// exited in that order and D is entered. Groups are compared by reference.
        /// </summary>
        private void TransitionGroupChains(IReadOnlyList<ScriptingGroup> oldChain, IReadOnlyList<ScriptingGroup> newChain)
        {
            int common = 0;
            while (common < oldChain.Count && common < newChain.Count && ReferenceEquals(oldChain[common], newChain[common]))
            {
                common++;
            }

            for (int i = oldChain.Count - 1; i >= common; i--)
            {
                ExitGroup(oldChain[i]);
            }
            for (int i = common; i < newChain.Count; i++)
            {
                EnterGroup(newChain[i]);
            }
        }

        /// <summary>
        /// Called when a run ends so that the groups still open are no longer shown as executing;
        /// without it the last chain would keep its executing highlight.
        /// </summary>
        private void FlushActiveGroupChain()
        {
            for (int i = _activeGroupChain.Count - 1; i >= 0; i--)
            {
                ExitGroup(_activeGroupChain[i]);
            }
            _activeGroupChain = Array.Empty<ScriptingGroup>();
        }

        // How long closing the window waits for a stopped run to wind down.
        private static readonly TimeSpan StopWaitTimeout = TimeSpan.FromSeconds(2);

        private void OnStop()
        {
            // The flag is set before Interrupt so that failures reported by interrupted elements
            // are already seen as caused by the stop.
            _isStopRequested = true;
            _scriptExecution.Interrupt();
        }

        /// <summary>
        /// Writes the outcome of a finished run to the console, or reports a failure that no element has reported yet.
        /// </summary>
        internal void ReportOutcome(ScriptExecutionOutcome outcome, string failureMessage)
        {
            // Queued after the element events at the same dispatcher priority, so FailedElement
            // already reflects any element failure when this runs.
            switch (outcome)
            {
                case ScriptExecutionOutcome.Failed:
                    // An element failure has already recorded FailedElement and gone through
                    // FinalizeNode, so only a failure with no failed element is reported here.
                    if (FailedElement is null)
                    {
                        HandleExecutionFailure(failureMessage);
                    }
                    break;
                case ScriptExecutionOutcome.Interrupted:
                    AppendConsole(UserDialog_ExecutionInterrupted);
                    break;
                default:
                    AppendConsole(UserDialog_ExecutionCompleted);
                    break;
            }
        }

        private void OnStart()
        {
            // Ignored before Initialize or while a run is active; IsStartEnabled additionally
            // requires a connected system.
            if (_elements is null || _isRunning)
            {
                return;
            }

            OnClearExecutionState();

            _currentExecutingNode = null;
            _currentSwitchCaseNode = null;
            _nestedCaseStack.Clear();
            _isStopRequested = false;
            IsRunning = true;

            // Track the executing node with the camera while the script runs.
            _autoNavigationTimer.IsEnabled = true;

            _consoleLines.Clear();
            ConsoleOutput = string.Empty;

            // The run works on a copy, so changes to _elements after the start do not affect it.
            var elementsSnapshot = new List<ScriptingElementBase>(_elements);
            // Captured on the UI thread before Task.Run, because the background code needs it to
            // queue UI work.
            Dispatcher uiDispatcher = Application.Current?.Dispatcher;

            _runningExecutionTask = Task.Run(async () =>
            {
                try
                {
                    RunOnUiThread(uiDispatcher, () => AppendConsole(UserDialog_ExecutionStarted));
                    await _scriptExecution.Execute(_projectService.CurrentSystem, elementsSnapshot);
                    // The outcome and message are read right after Execute completes and are
                    // passed by value into the queued UI action.
                    ScriptExecutionOutcome outcome = _scriptExecution.LastOutcome;
                    string failureMessage = _scriptExecution.LastFailureMessage;
                    RunOnUiThread(uiDispatcher, () => ReportOutcome(outcome, failureMessage));
                }
                catch (Exception ex)
                {
                    // Any exception from Execute is reported with its message, whether or not an
                    // element has already failed.
                    RunOnUiThread(uiDispatcher, () => HandleExecutionFailure(ex.Message));
                }
                finally
                {
                    // Runs on the UI thread after every outcome. It stops the camera timer, clears
                    // the running state, exits the open groups, and moves the camera to the failed
                    // element, or otherwise to the last finalized node.
                    RunOnUiThread(
                        uiDispatcher,
                        () =>
                        {
                            _autoNavigationTimer.IsEnabled = false;
                            IsRunning = false;

                            FlushActiveGroupChain();

                            ScriptNodeBaseViewModel navigationTarget =
                                FailedElement is not null
                                    ? Graph.FindNodeByElement(FailedElement)
                                    : _lastFinalizedNode;

                            Graph.NavigateToNode(navigationTarget);
                        });
                }
            });
        }

        /// <summary>
        /// Without a dispatcher, for example when no Application exists, the action runs at once on
        /// the calling thread.
        /// </summary>
        private static void RunOnUiThread(Dispatcher dispatcher, Action action)
        {
            if (dispatcher is not null)
            {
                dispatcher.BeginInvoke(action, DispatcherPriority.Normal);
                return;
            }

            action();
        }

        /// <summary>
        /// The group chain is updated first so ancestor groups show as executing along with the
        /// element; a top-level element's node is stored in _currentExecutingNode for
        /// OnElementExecuted.
        /// </summary>
        private void OnElementExecuting(ScriptingElementBase element)
        {
            Application.Current?.Dispatcher.BeginInvoke(() =>
            {
                _currentLeafElement = element;

                IReadOnlyList<ScriptingGroup> ancestorChain = Graph.FindGroupAncestorChain(element);
                TransitionGroupChains(_activeGroupChain, ancestorChain);
                _activeGroupChain = ancestorChain;

                if (_topLevelElements.Contains(element))
                {
                    _currentExecutingNode = Graph.FindNodeByElement(element);
                    if (_currentExecutingNode is not null)
                    {
                        _currentExecutingNode.IsExecuting = true;
                        _currentLeafNode = _currentExecutingNode;
                    }
                }
                else
                {
                    // A nested element's node is highlighted but not stored, because
                    // OnElementExecuted looks it up again by element.
                    ScriptNodeBaseViewModel node = Graph.FindNodeByElement(element);
                    if (node is not null)
                    {
                        node.IsExecuting = true;
                        _currentLeafNode = node;
                    }
                }
            });
        }

        private void OnElementExecuted(ScriptingElementBase element, bool success)
        {
            Application.Current?.Dispatcher.BeginInvoke(() =>
            {
                // A failure marks every ancestor group as failed; that mark stays set until
                // OnClearExecutionState runs, even after the group is exited.
                if (!success)
                {
                    FailedElement = element;

                    foreach (ScriptingGroup ancestor in Graph.FindGroupAncestorChain(element))
                    {
                        GetOrCreateGroupState(ancestor).Failed = true;
                        ApplyGroupHighlight(ancestor);
                    }
                }

                if (_topLevelElements.Contains(element))
                {
                    // Uses the node stored by OnElementExecuting, not a new lookup; it is null if
                    // no node was found then, and FinalizeNode ignores null.
                    FinalizeNode(_currentExecutingNode, success);

                    // Finish the chosen case and the switch end together with the switch.
                    if (_currentExecutingNode is SwitchNodeViewModel topSwitchNode)
                    {
                        FinalizeNode(_currentSwitchCaseNode, success);
                        _currentSwitchCaseNode = null;
                        FinalizeNode(Graph.FindSwitchEndBySwitch(topSwitchNode.Switch), success);
                    }

                    _currentExecutingNode = null;
                }
                else
                {
                    ScriptNodeBaseViewModel node = Graph.FindNodeByElement(element);
                    FinalizeNode(node, success);

                    if (node is SwitchNodeViewModel nestedSwitchNode)
                    {
                        // The guard leaves the case null when nothing was pushed, and FinalizeNode
                        // ignores a null case.
                        ScriptNodeBaseViewModel switchCaseNode = _nestedCaseStack.Count > 0 ? _nestedCaseStack.Pop() : null;
                        FinalizeNode(switchCaseNode, success);
                        FinalizeNode(Graph.FindSwitchEndBySwitch(nestedSwitchNode.Switch), success);
                    }
                }
            });
        }
        
        private void OnSwitchCaseExecuting(ScriptingSwitch sw, ScriptingSwitchCase chosenCase)
        {
            Application.Current?.Dispatcher.BeginInvoke(() =>
            {
                // The case is not an element, so the camera follows the switch itself while a case
                // runs.
                _currentLeafElement = sw;

                if (_topLevelElements.Contains(sw))
                {
                    // Only one chosen case of a top-level switch is shown as executing at a time.
                    if (_currentSwitchCaseNode is not null)
                    {
                        _currentSwitchCaseNode.IsExecuting = false;
                    }

                    _currentSwitchCaseNode = Graph.FindNodeBySwitchCase(chosenCase);
                    if (_currentSwitchCaseNode is not null)
                    {
                        _currentSwitchCaseNode.IsExecuting = true;
                        _currentLeafNode = _currentSwitchCaseNode;
                    }
                }
                else
                {
                    SwitchCaseNodeViewModel node = Graph.FindNodeBySwitchCase(chosenCase);               
                    // Pushed even when null so each push still pairs with the pop in
                    // OnElementExecuted.
                    _nestedCaseStack.Push(node);
                    if (node is not null)
                    {
                        node.IsExecuting = true;
                        _currentLeafNode = node;
                    }
                }
            });
        }

        /// <summary>
        /// Clears the executing flag, records the node for end-of-run navigation, and marks the
        /// result. On a failure that is not caused by a stop, the first such failure in a run
        /// raises the failure prompt.
        /// </summary>
        private void FinalizeNode(ScriptNodeBaseViewModel node, bool success)
        {
            if (node is null)
            {
                return;
            }

            node.IsExecuting = false;
            _lastFinalizedNode = node;

            if (success)
            {
                node.Successful = true;
            }
            else
            {
                node.Failed = true;

                // A deliberate stop makes interrupted elements come back as failures; the interrupted outcome is reported once the run has wound down.
                if (!_isStopRequested && !_failureReported)
                {
                    _failureReported = true;
                    HandleExecutionFailure(string.Empty);
                }
            }
        }

        internal void HandleExecutionFailure(string errorMessage)
        {
            // With a message, the body is built from the resource format string, the prefix and
            // the message; with a null or empty message, as FinalizeNode passes, the body is the
            // prefix alone.
            string body = !string.IsNullOrEmpty(errorMessage)
                ? string.Format(Resources.ScriptingModule_ScriptExecutionVisualizationViewModel_ExecutionFailed_Format, UserDialog_ExecutionFailedPrefix, errorMessage)
                : UserDialog_ExecutionFailedPrefix;

            AppendConsole(body);

            // Expert users are asked whether to open the editor and close this window; all other
            // user levels get the failure text as information only.
            if (_uiControlService.CurrentUserLevel == UserRoles.Expert)
            {
                bool openEditor = _dialogMessageService.ShowQuestion(
                    UserDialog_OpenScriptEditorQuestion,
                    UserDialog_ExecutionFailedPrefix);

                if (openEditor)
                {
                    OnOpenEditor();
                }
            }
            else
            {
                _dialogMessageService.ShowInfo(body, UserDialog_ExecutionFailedPrefix);
            }
        }

        /// <summary>
        /// Each text is read from Resources on every access.
        /// </summary>
        private static string UserDialog_ScriptRunningQuestion => Resources.ScriptExecutionVisualizationViewModel_UserDialog_ScriptRunningQuestion;
        private static string UserDialog_ScriptRunningTitle => Resources.ScriptExecutionVisualizationViewModel_UserDialog_ScriptRunningTitle;
        private static string UserDialog_ExecutionStarted => Resources.ScriptExecutionVisualizationViewModel_UserDialog_ExecutionStarted;
        private static string UserDialog_ExecutionCompleted => Resources.ScriptExecutionVisualizationViewModel_UserDialog_ExecutionCompleted;
        private static string UserDialog_ExecutionInterrupted => Resources.ScriptExecutionVisualizationViewModel_UserDialog_ExecutionInterrupted;
        private static string UserDialog_ExecutionFailedPrefix => Resources.ScriptExecutionVisualizationViewModel_UserDialog_ExecutionFailedPrefix;
        private static string UserDialog_OpenScriptEditorQuestion => Resources.ScriptExecutionVisualizationViewModel_UserDialog_OpenScriptEditorQuestion;

        /// <summary>
        /// Removes every handler added in the constructor, stops the timer and then raises
        /// VisualizationClosed; it does not interrupt a run that is still active.
        /// </summary>
        public void Detach()
        {
            _scriptExecution.ElementExecuting -= OnElementExecuting;
            _scriptExecution.ElementExecuted -= OnElementExecuted;
            _scriptExecution.SwitchCaseExecuting -= OnSwitchCaseExecuting;
            _scriptExecution.Log -= OnLog;
            _projectService.SystemConnectionStateChanged -= OnSystemConnectionStateChanged;
            _uiControlService.PropertyChanged -= OnUiControlServicePropertyChanged;
            Graph.ScopeChanged -= OnGraphScopeChanged;
            Graph.PropertyChanged -= OnGraphPropertyChanged;
            _autoNavigationTimer.IsEnabled = false;
            _autoNavigationTimer.Tick -= OnAutoNavigationTimerTick;

            VisualizationClosed?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler VisualizationClosed;
    }
}
