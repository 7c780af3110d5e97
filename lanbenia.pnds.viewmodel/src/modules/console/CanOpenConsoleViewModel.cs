/*
 * A per-device command console. Enter sends the typed command through the project service to the
 * selected device and appends the response to a text transcript. Up and Down walk a command
 * history, and an optional suggestion mode queries the object dictionary service every time the
 * command text is assigned. History and transcript are kept per device in TabContent entries keyed
 * by system ID: changing SelectedDevice stores the current pair in the old device's tab and loads
 * or creates the new one. Project service events reset all tabs when the project changes and
 * follow the current system. Changes to the project's Siblings rebuild the tab list while keeping
 * existing tabs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.console;
using lanbenia.pnds.model.enums.console;
using lanbenia.pnds.service.od;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.viewmodel.modules.console
{
    public class CanOpenConsoleViewModel : ObservableRecipient
    {
        private string _consoleContent = Resources.CanOpenConsoleViewModel_Default_console_text;
        private string _consoleCommand = string.Empty;
        private string _selectedDevice;
        /// <summary>
        /// Index into Commands of the history entry shown in the input line. The CommandsPointer
        /// setter clamps it to the list.
        /// </summary>
        private int _commandsPointer;
        private int _consoleCommandCaretIndex;
        private bool _isConsoleCommandsTextBoxFocused = true;
        /// <summary>
        /// One entry per system ID. An entry holds a device's history list and transcript while
        /// another device is selected.
        /// </summary>
        private List<TabContent> _tabs = new List<TabContent>();
        private readonly IProjectService _projectService;
        private PnDProject _currentProject;
        private readonly IObjectDictionaryService _odService;
        private bool _isIntellisenseEnabled;
        /// <summary>
        /// Index of the highlighted suggestion. Up and Down wrap it around the ends of the list.
        /// </summary>
        private int _suggestedCommandsPointer; 
        private List<ObjectDictionaryItem> _suggestedCommands = new List<ObjectDictionaryItem>();
        private ObjectDictionaryItem _selectedSuggestion;
        
        /// <summary>
        /// After each executed command, this list holds every command once, in order of last use,
        /// followed by one empty entry that serves as the fresh input line.
        /// </summary>
        public List<string> Commands { get; set; } = new List<string>();

        /// <summary>
        /// Both services come from the global container, and the project service subscription is
        /// what drives the tab handling below.
        /// </summary>
        public CanOpenConsoleViewModel()
        {
            IsActive = true;
            _projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
            _projectService.PropertyChanged += OnProjectServicePropertyChanged;
            _odService = IocHandler.Instance.ServiceProvider.GetRequiredService<IObjectDictionaryService>();
        }


        /// <summary>
        /// Each of these command properties returns a new RelayCommand on every read.
        /// </summary>
        public RelayCommand ClearConsoleCommand => new RelayCommand(OnClearConsoleCommand);

        private void OnClearConsoleCommand()
        {
            ConsoleContent = Resources.CanOpenConsoleViewModel_Default_console_text;
            IsConsoleCommandsTextBoxFocused = true;
        }


        public RelayCommand ToggleIntellisenseCommand => new RelayCommand(OnToggleIntellisenseCommand);
        
        public bool IsIntellisenseEnabled { 
            get => _isIntellisenseEnabled;
            private set {
                _isIntellisenseEnabled = value;
                OnPropertyChanged();
            } }
        
        private void OnToggleIntellisenseCommand()
        {
            // The new state is applied before searching, so turning the mode on runs a search for
            // the current text at once.
            IsIntellisenseEnabled = !_isIntellisenseEnabled;
            DisplayIntellisenseSuggestions(_consoleCommand);
        }
        
        /// <summary>
        /// When the mode is off, the previous suggestion list is left in place.
        /// HasIntellisenseError is raised in either case because it depends on the current text.
        /// </summary>
        private void DisplayIntellisenseSuggestions(string userInput)
        {
            if (_isIntellisenseEnabled)
                SuggestedCommands = _odService.SearchForOdElements(userInput);
            
            OnPropertyChanged(nameof(HasIntellisenseError));
        }
        /// <summary>
        /// Example: with the mode on and no matches, "xyz" gives true, while "1000=5" or "help x"
        /// give false.
        /// </summary>
        public bool HasIntellisenseError
        {
            get
            {
                // if intellisense is turned on and no suggestions can be delivered and the user input does not contain an "=" sign and does not contain "help"
                if (_isIntellisenseEnabled && _suggestedCommands.Count == 0 && !_consoleCommand.Contains('=') && !_consoleCommand.StartsWith("help"))
                    return true;
                return false;
            }
        }

        public RelayCommand<object> PressReturnCommand => new RelayCommand<object>(OnPressReturnCommand);

        private void OnPressReturnCommand(object parameter)
        {
            if (IsIntellisenseEnabled && SuggestedCommands.Count >= 1)
            {
                // user entered Enter and SuggestedCommands are available
                // copy the entry to the console but skip execution; also close Intellisense
                _consoleCommand = _selectedSuggestion.GetIndexSubIndex();
                // The field was written directly, so the change is announced by hand. Going
                // through ConsoleCommand would run a new search for the copied text while the mode
                // is still on.
                OnPropertyChanged(nameof(ConsoleCommand));
                // The mode is on here, so toggling turns it off.
                OnToggleIntellisenseCommand();
                ConsoleCommandCaretIndex = _consoleCommand.Length;
                SuggestedCommands = new List<ObjectDictionaryItem>();
                return;
            }
            
            // user entered Enter and no SuggestedCommands are available - execute console command
            if (parameter is TextBox textBox)
            {
                // An empty text box falls back to the last history entry. After a command has run,
                // that entry is the empty slot, and AddResponse then repeats the last non-empty
                // command. Example: ["1000", ""] with an empty box executes "1000" again.
                var command = Commands.LastOrDefault();
                if (!string.IsNullOrEmpty(textBox.Text))
                {
                    command = textBox.Text;
                }

                AddResponse(command);
            }

            // The mode is switched off even when the parameter is not a TextBox and nothing was
            // executed.
            IsIntellisenseEnabled = false;
            
            // after the return is recognized, there should be no further intellisense error anymore.
            OnPropertyChanged(nameof(HasIntellisenseError));
        }

        /// <summary>
        /// Empty input with no history returns without executing anything. Otherwise the command is
        /// moved to the end of the history, sent to the device, and the response is appended to the
        /// transcript.
        /// </summary>
        public void AddResponse(string command)
        {
            if (string.IsNullOrEmpty(command))
            {
                if (Commands.Count == 0)
                    return;
                command = Commands.Where(x => !string.IsNullOrEmpty(x)).LastOrDefault();
            }

            // Remove then Add moves a repeated command to the end. Example: ["a","b",""] running
            // "a" becomes ["b","","a"], and the steps further down turn it into ["b","a",""].
            Commands.Remove(command);
            Commands.Add(command);

            // SelectedDevice is passed as it stands and may be null when no system is selected.
            var consoleResponse = _projectService.ExecuteControllerCommand(SelectedDevice, command);

            var prefix = string.Empty;
            // Error and Warning set a prefix and jump into the Info branch, so all three share one
            // formatting path. Any other response type throws.
            switch (consoleResponse.Type)
            {
                case ConsoleResponseType.Error:
                    prefix = Resources.CanOpenConsoleViewModel_AddResponse_prefix_ERROR;
                    goto case ConsoleResponseType.Info;
                case ConsoleResponseType.Warning:
                    prefix = Resources.CanOpenConsoleViewModel_AddResponse_prefix_WARNING;
                    goto case ConsoleResponseType.Info;
                case ConsoleResponseType.Info:
                    if (!string.IsNullOrEmpty(consoleResponse.Text))
                    {
                        // The format receives, in order, a newline, the command, another newline,
                        // and the prefixed response text.
                        ConsoleContent =  ConsoleContent + string.Format(Resources.CanOpenConsoleViewModel_AddResponse____0__1____2__3_, Environment.NewLine, command, Environment.NewLine, prefix + consoleResponse.Text);
                    }
                    else
                    {
                        // A response with no text adds only a new prompt line.
                        ConsoleContent = ConsoleContent + Environment.NewLine + ">";
                    }

                    // Trailing whitespace is trimmed, so the transcript never ends in blank lines.
                    ConsoleContent = ConsoleContent.TrimEnd();
                    // Only the first empty entry is removed, then one is re-added at the end. The
                    // pointer is then set to that slot, which also loads it into the input line.
                    Commands.Remove(string.Empty);
                    Commands.Add(string.Empty);
                    CommandsPointer = Commands.Count() - 1;
                    ConsoleCommand = string.Empty;
                    break;
                default:
                    throw new ArgumentException(@"Illegal Console Response Type");
            }
        }

        public RelayCommand PressUpCommand => new RelayCommand(OnPressUpCommand);

        /// <summary>
        /// With suggestions showing, the highlight moves up and wraps to the last item (three
        /// items, index 0 becomes 2). Otherwise the history moves back, and the setter stops it at
        /// index 0.
        /// </summary>
        private void OnPressUpCommand()
        {
            if (IsIntellisenseEnabled && SuggestedCommands.Count >= 1)
            {
                SuggestedCommandsPointer--;
                if (_suggestedCommandsPointer < 0 || _suggestedCommandsPointer >= _suggestedCommands.Count)
                    SuggestedCommandsPointer = _suggestedCommands.Count - 1;   // restart from end
                DisplaySelectedSuggestion();
                return;
            }
            
            CommandsPointer--;
        }

        public RelayCommand PressDownCommand => new RelayCommand(OnPressDownCommand);
        
        /// <summary>
        /// With suggestions showing, the highlight moves down and wraps to index 0. Otherwise the
        /// history moves forward, and the setter stops it at the last entry.
        /// </summary>
        private void OnPressDownCommand()
        {
            if (IsIntellisenseEnabled && SuggestedCommands.Count >= 1)
            {
                SuggestedCommandsPointer++;
                if (_suggestedCommandsPointer < 0 || _suggestedCommandsPointer >= _suggestedCommands.Count)
                    SuggestedCommandsPointer = 0;       // restart from beginning
                DisplaySelectedSuggestion();
                return;
            }
            
            CommandsPointer++;
        }

        public RelayCommand ClearCommand => new RelayCommand(OnClearCommand);
        
        /// <summary>
        /// While suggestions are showing, the first press only closes them. A later press sets the
        /// history pointer to 0 and then empties the input line.
        /// </summary>
        private void OnClearCommand()
        {
            if (IsIntellisenseEnabled && SuggestedCommands.Count >= 1)
            {
                OnToggleIntellisenseCommand();
                return;
            }
                
            CommandsPointer = 0;
            ConsoleCommand = string.Empty;
        }

        public RelayCommand LostFocusCommand => new RelayCommand(OnLostFocusCommand);

        /// <summary>
        /// Leaving the console closes suggestion mode so no list stays open.
        /// </summary>
        private void OnLostFocusCommand()
        {
            if (_isIntellisenseEnabled)
                OnToggleIntellisenseCommand();
        }

        public RelayCommand<object> MyKeyDownCommand => new RelayCommand<object>(OnMyKeyDownCommand);

        /// <summary>
        /// Any key except left Ctrl sets the focus flag to true. It is set even when it is already
        /// true.
        /// </summary>
        private void OnMyKeyDownCommand(object parameter)
        {
            if (parameter is KeyEventArgs keyEvent && keyEvent.Key != Key.LeftCtrl)
                IsConsoleCommandsTextBoxFocused = true;
        }

        /// <summary>
        /// The setter raises PropertyChanged even when the value does not change, so assigning true
        /// again notifies again.
        /// </summary>
        public Boolean IsConsoleCommandsTextBoxFocused
        {
            get => _isConsoleCommandsTextBoxFocused;
            set
            {
                _isConsoleCommandsTextBoxFocused = value;
                OnPropertyChanged();
            }
        }

        public int ConsoleCommandCaretIndex
        {
            get => _consoleCommandCaretIndex;
            set
            {
                _consoleCommandCaretIndex = value;
                OnPropertyChanged();
            }
        }

        public string ConsoleContent
        {
            get => _consoleContent;
            set
            {
                _consoleContent = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Every assignment, including history navigation and device switches, runs a suggestion
        /// search when the mode is on.
        /// </summary>
        public string ConsoleCommand
        {
            get => _consoleCommand;
            set
            {
                _consoleCommand = value;
                OnPropertyChanged();
                DisplayIntellisenseSuggestions(_consoleCommand);
            }
        }

        /// <summary>
        /// An empty history gets one empty entry first, so indexing cannot fail. Example: with 3
        /// entries, setting 5 gives 2 and setting -1 gives 0. The caret goes to the text length
        /// plus one.
        /// </summary>
        public int CommandsPointer
        {
            get => _commandsPointer;
            set
            {
                _commandsPointer = value;
                if (Commands.Count == 0) Commands.Add(string.Empty);
                if (_commandsPointer < 0) _commandsPointer = 0;
                if (_commandsPointer >= Commands.Count) _commandsPointer = Commands.Count - 1;

                ConsoleCommand = Commands.ToList()[_commandsPointer];
                ConsoleCommandCaretIndex = (string.IsNullOrEmpty(ConsoleCommand) ? 0 : ConsoleCommand.Length) + 1;
            }
        }

        /// <summary>
        /// Assigning the same value does nothing. On a change, the outgoing device's history and
        /// transcript are stored in its tab before the incoming device's are loaded, and the input
        /// line is cleared.
        /// </summary>
        public string SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                if (_selectedDevice != value)
                {
                    if (!string.IsNullOrEmpty(_selectedDevice))
                    {
                        var tab = _tabs.FirstOrDefault(tc=>tc.SystemID == _selectedDevice);
                        if (tab != null)
                        {
                            // The tab stores the list itself, not a copy, so the tab and the
                            // console share one history list until Commands is replaced.
                            tab.Commands = Commands;
                            tab.Content = ConsoleContent;
                        }
                    }
                    
                    if (!string.IsNullOrEmpty(value))
                    {
                        var tab = _tabs.FirstOrDefault(tc=>tc.SystemID == value);
                        if (tab == null)
                        {
                            tab = new TabContent();
                            tab.SystemID = value;
                            _tabs.Add(tab);
                            // A device seen for the first time starts with a cleared history. A
                            // new list is used, so the list the previous tab holds stays intact.
                            Commands = new List<string>();
                            ConsoleContent = Resources.CanOpenConsoleViewModel_Default_console_text;
                        }
                        else
                        {
                            // The tab's own list becomes Commands, so later history changes go
                            // straight into that tab.
                            this.Commands = tab.Commands;
                            this.ConsoleContent = tab.Content;
                        }
                    }

                    _selectedDevice = value;
                    ConsoleCommand = string.Empty;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Each new list resets the highlight to 0 and preselects the first item. An empty list
        /// leaves _selectedSuggestion at its previous value.
        /// </summary>
        public List<ObjectDictionaryItem> SuggestedCommands
        {
            get => _suggestedCommands;
            set
            {
                _suggestedCommands = value;
                SuggestedCommandsPointer = 0;
                if (_suggestedCommands.Count >= 1)
                    _selectedSuggestion = _suggestedCommands[0];
                OnPropertyChanged();
            }
        }
        
        public int SuggestedCommandsPointer
        {
            get => _suggestedCommandsPointer;
            set
            {
                _suggestedCommandsPointer = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// This setter runs when a suggestion is chosen through the binding. It copies the item's
        /// index text into the input line, toggles the mode (turning it off when it was on), moves
        /// the caret to the end, and empties the list.
        /// </summary>
        public ObjectDictionaryItem SelectedSuggestion
        {
            get => _selectedSuggestion;
            set
            {
                _selectedSuggestion = value;
                OnPropertyChanged();
                if (_selectedSuggestion != null)
                {
                    _consoleCommand = _selectedSuggestion.GetIndexSubIndex();
                    OnPropertyChanged(nameof(ConsoleCommand));
                    OnToggleIntellisenseCommand(); 
                    ConsoleCommandCaretIndex = _consoleCommand.Length;
                    IsConsoleCommandsTextBoxFocused = true;
                    // The selection is cleared before the list is emptied. An empty list
                    // preselects nothing, so the field stays null.
                    _selectedSuggestion = null;
                    SuggestedCommands = new List<ObjectDictionaryItem>();
                }
            }
        }
        
        /// <summary>
        /// The field is written directly and only the change notice is raised, so keyboard
        /// highlighting never runs the accepting setter above.
        /// </summary>
        private void DisplaySelectedSuggestion()
        {
            if (_suggestedCommandsPointer >= 0 && _suggestedCommandsPointer < SuggestedCommands.Count)
            {
                _selectedSuggestion = _suggestedCommands[_suggestedCommandsPointer];
                OnPropertyChanged(nameof(SelectedSuggestion));
            }
        }

        private void OnProjectServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IProjectService.Project):
                    var project = _projectService.Project;
                    if (_currentProject != project)
                    {
                        // unregister from current project if any
                        if (_currentProject != null)
                            _currentProject.PropertyChanged -= OnProjectPropertyChanged;
                        // _tabs is cleared and the selection reset before SelectedDevice is set,
                        // so the setter creates a fresh tab for the selected device that is kept,
                        // also when the new project's system has the same ID.
                        _tabs.Clear();
                        // The tabs are already empty, so this null assignment stores nothing. It
                        // only makes sure the next assignment counts as a change, even when the
                        // new system has the same ID.
                        SelectedDevice = null;
                        SelectedDevice = project?.CurrentSystem?.ID.ToString();
                        // If a device was selected, this list is now shared with that device's new
                        // tab, so both are emptied together.
                        Commands.Clear();
                        ConsoleCommand = string.Empty;
                        ConsoleContent = Resources.CanOpenConsoleViewModel_Default_console_text;
                        // Pointer 0 on the empty history adds a single empty entry and loads it
                        // into the input line.
                        CommandsPointer = 0;
                        
                        // The project is remembered so its handler can be detached when the next
                        // project arrives.
                        _currentProject = project;
                        
                        // register for project changes in case a project was opened
                        if (_currentProject != null)
                            _currentProject.PropertyChanged += OnProjectPropertyChanged;
                    }
                    break;
                
                case nameof(IProjectService.CurrentSystem):
                    // Switching the current system switches the console to that device's tab, or
                    // creates one for it.
                    SelectedDevice = _projectService.CurrentSystem?.ID.ToString();
                    break;
                
                default:
                    break;
            }
        }

        /// <summary>
        /// Only Siblings changes are handled. The tab list is rebuilt in sibling order from the
        /// PnDSystem siblings, and existing tabs are reused by ID so their history and transcript
        /// survive. Other sibling types get no tab.
        /// </summary>
        private void OnProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(PnDProject.Siblings):
                    var oldTabs = new Dictionary<string, TabContent>();
                    foreach (var tab in _tabs)
                    {
                        oldTabs.Add(tab.SystemID, tab);
                    }
                    
                    _tabs = new List<TabContent>();
                    var siblings = _projectService.Project?.Siblings;
                    if (siblings != null)
                    {
                        foreach (var treeNode in siblings)
                        {
                            if (treeNode is PnDSystem system)
                            {
                                // copy from existing tab or create new one
                                var systemId = system.ID.ToString();
                                if (!oldTabs.TryGetValue(systemId, out var tab))
                                {
                                    tab = new TabContent();
                                    tab.SystemID = systemId;
                                }
                                _tabs.Add(tab);
                            }
                        }
                    }

                    // perhaps the current tab was removed? fallback to selecting nothing
                    if (!string.IsNullOrEmpty(_selectedDevice) && _tabs.FirstOrDefault(tc => tc.SystemID == _selectedDevice) == null)
                    {
                        // The removed device's tab is gone, so nothing is saved or loaded here.
                        // The current history and transcript stay on screen, and only the input
                        // line is cleared.
                        SelectedDevice = null;
                    }
                    break;
            }
        }
    }
}
