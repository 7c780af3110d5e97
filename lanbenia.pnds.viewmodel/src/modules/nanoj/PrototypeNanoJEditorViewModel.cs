using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Nlc;
using lanbenia.pnds.core;
using lanbenia.pnds.service.modules.nanoj;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.parameters.complex.nanoj;
using lanbenia.pnds.viewmodel.modules.nanoj.codeeditor;
using lanbenia.pnds.viewmodel.modules.nanoj.cloudexamples;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages.galasoft;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using lanbenia.pnds.viewmodel.parameters.complex.nanoj;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.service.modules;
using lanbenia.services.nanolib;
using System.Windows.Controls;
using System.Windows.Forms;
using lanbenia.services.nanoj.model;
using lanbenia.services.nanoj.model.enums;

namespace lanbenia.pnds.viewmodel.modules.nanoj;

/// <summary>
/// This class inherits from <see cref="BaseDetachableViewModel"/>
/// Is the <see cref="CommunityToolkit.Mvvm.Messaging.IRecipient{T}"/> for <see cref="NanoJSaveAllFilesMessage"/>
/// </summary>
public sealed partial class PrototypeNanoJEditorViewModel : BaseDetachableViewModel, IDisposable,
    CommunityToolkit.Mvvm.Messaging.IRecipient<NanoJSaveAllFilesMessage>,
    CommunityToolkit.Mvvm.Messaging.IRecipient<NanoJFileSelectedMessage>,
    CommunityToolkit.Mvvm.Messaging.IRecipient<LoadProjectInNanoJEditorMessage>,
    CommunityToolkit.Mvvm.Messaging.IRecipient<NasnoJUploadStatusMessage>
{
    private readonly NanoJDeviceCommandsService _nanoJDeviceCommandsService;
    #region fields

    /// <summary>
    /// Interface to the <see cref="NanoJPrototypeService"/>
    /// </summary>
    private readonly INanoJPrototypeService _nanoJPrototypeService;
    /// <summary>
    /// Interface to the <see cref="ProjectService"/>
    /// </summary>
    private readonly IProjectService _projectService;
    private readonly IDialogMessage _dialogMessageService;
    private readonly IDialogService _dialogService;

    /// <summary>
    /// State of Expander: if <see cref="true" /> project tree is visible, else is hidden, default visible
    /// </summary>
    private bool _isProjectTreeVisible = true;

    /// <summary>
    /// State of <see cref="ModalDialog"/>: if <see cref="true" /> dialog is active, else close, default close
    /// </summary>
    private bool _modalDialogActive;

    /// <summary>
    /// Tooltip: name related to <see cref="_isProjectTreeVisible"/>
    /// </summary>
    private string _expanderTooltip = "Hide project tree";

    private bool _isBusy;
    private bool _isUploadingNanoJ;
    private bool _isNanoJProgramRunning;

    #endregion fields

    #region Public Property

    /// <summary>
    /// <see cref="ModalDialogActive"/>
    /// </summary>
    public bool ModalDialogActive
    {
        get => _modalDialogActive;
        set
        {
            _modalDialogActive = value;
            OnPropertyChanged(nameof(ModalDialogActive));
        }
    }

    /// <summary>
    /// Set project tree is visible or is hidden
    /// </summary>
    public bool IsProjectTreeVisible
    {
        get => _isProjectTreeVisible;
        set
        {
            _isProjectTreeVisible = value;
            OnPropertyChanged(nameof(IsProjectTreeVisible));
        }
    }

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            _isBusy = value;
            OnPropertyChanged(nameof(IsBusy));
        }
    }

    public bool IsUploadingNanoJ
    {
        get => _isUploadingNanoJ;
        set
        {
            _isUploadingNanoJ = value;
            OnPropertyChanged(nameof(IsUploadingNanoJ));
        }
    }

    /// <summary>
    /// <see cref="_isCancelUploadVisisble"/>
    /// </summary>
    [ObservableProperty]
    private bool _isCancelUploadVisisble;

    /// <summary>
    /// <see cref="ExpanderTooltip"/>
    /// </summary>
    public string ExpanderTooltip
    {
        get => _expanderTooltip;
        set
        {
            _expanderTooltip = value;
            OnPropertyChanged(nameof(ExpanderTooltip));
        }
    }

    #region ProjectTree

    /// <summary>
    /// Project Tree represents the <see cref="ModuleEntry"/> of <see cref="lanbenia.pnds.service.tree.interfaces.ITreeNode"/>.
    /// This data is visualised in the <see cref="NanoJPrototypeEditorView"/> Treeviewer for NanoJ project structure..
    /// </summary>
    private ObservableCollection<NanoJProjectTreeStructure> _projectTree = new ObservableCollection<NanoJProjectTreeStructure>();

    /// <summary>
    /// Gets or sets the <see cref="ProjectTree"/>.
    /// </summary>
    public ObservableCollection<NanoJProjectTreeStructure> ProjectTree
    {
        get => _projectTree;
        set
        {
            _projectTree = value;
            OnPropertyChanged(nameof(ProjectTree));
        }
    }

    #endregion ProjectTree

    /// <summary>
    /// Descibes the device label and the name of the module.
    /// </summary>
    private string _descriptionOfDevice = string.Empty;

    /// <summary>
    /// Gets or sets the <see cref="DescriptionOfDevice"/>.
    /// </summary>
    public string DescriptionOfDevice
    {
        get => _descriptionOfDevice;
        set
        {
            _descriptionOfDevice = value;
            OnPropertyChanged(nameof(DescriptionOfDevice));
        }
    }

    /// <summary>
    /// Represent the selected tree item structure in the <see cref="ProjectTree"/>
    /// </summary>
    private NanoJProjectTreeStructure _selectedProjectItem;

    /// <summary>
    /// Gets or sets the  <see cref="SelectedProjectItem"/> element of <see cref="ProjectTree"/>.
    /// </summary>
    public NanoJProjectTreeStructure SelectedProjectItem
    {
        get => _selectedProjectItem;
        set
        {
            // Finalize rename of previously selected item.
            if (_selectedProjectItem is not null && _selectedProjectItem.File.OnRenaming)
            {
                // Finalize a pending rename before the selection moves, so the typed name is
                // applied to the file it was typed for. Finalizing regenerates the tree, which
                // assigns null to this property again; the nested call does not finalize again
                // because the rename flag is already cleared.
                RenameFileFinalizeCommand.Execute(null);
            }
            _selectedProjectItem = value;
            OnPropertyChanged(nameof(SelectedProjectItem));
        }
    }

    public bool HasProjectTreeItems => ProjectTree.Any();

    /// <summary>
    /// Every Can* value is read from service state and is re-raised only in UpdateUI. A change to
    /// one of its inputs shows in the view only after UpdateUI runs.
    /// </summary>
    public bool CanBuildNanoJ => !_nanoJPrototypeService.IsBusy && NanoJAvailableOnDevice;

    public bool CanUploadNanoJ => _nanoJPrototypeService.IsConnected && !_nanoJPrototypeService.IsBusy && NanoJAvailableOnDevice;

    public bool CanRemoveNanoJ => _nanoJPrototypeService.IsConnected && !_nanoJPrototypeService.IsBusy && NanoJAvailableOnDevice;

    /// <summary>
    /// Start and Stop depend on the running flag in opposite ways, so at most one of them is
    /// enabled at a time.
    /// </summary>
    public bool CanStartNanoJ => _nanoJPrototypeService.IsConnected && !_nanoJPrototypeService.IsBusy && !_isNanoJProgramRunning && NanoJAvailableOnDevice;

    public bool CanStopNanoJ => _nanoJPrototypeService.IsConnected && !_nanoJPrototypeService.IsBusy && _isNanoJProgramRunning && NanoJAvailableOnDevice;
    #endregion Public Property

    #region ctor

    public PrototypeNanoJEditorViewModel(IProjectService projectService, IDialogService dialogService)
    {
        IsActive = true;
        _projectService = projectService;
        _dialogService = dialogService;
        _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
        _projectService.SystemConnectionStateChanged += _projectService_SystemConnectionStateChanged;
        _nanoJDeviceCommandsService = IocHandler.Instance.ServiceProvider.GetRequiredService<NanoJDeviceCommandsService>();
        _nanoJDeviceCommandsService.NanoJUploadProgress += NanoJPrototypeService_NanoJUploadProgress;
        _nanoJDeviceCommandsService.RaiseNanoJStarted += OnNanoJStarted;
        _nanoJDeviceCommandsService.RaiseNanoJStopped += OnNanoJStopped;
        _nanoJDeviceCommandsService.RaiseNanoJHasError += OnNanoJHasError;

        // Get or initialize the NanoJ prototype service.
        _nanoJPrototypeService = IocHandler.Instance.ServiceProvider.GetRequiredService<INanoJPrototypeService>();
        _nanoJPrototypeService.PropertyChanged += NanoJPrototypeService_PropertyChanged; ;

        // Subscribe to the notification about the modal dialog state.
        WeakReferenceMessenger.Default.Register<NotificationMessage<bool>>(this, (_, message) =>
        {
            // Messages of this type carry other notification strings too. Only this one drives the
            // modal dialog flag.
            if (message.Notification == "ModalDialogActive")
            {
                ModalDialogActive = message.Content;
            }
        });

        if (_projectService.CurrentNanoJModuleEntry is not null)
        {
            // A module entry without a stored linker gets a fresh default instance. It is not
            // stored into the entry until a linker text changes.
            offlineLinker = _projectService.CurrentNanoJModuleEntry.OfflineLinker ?? new LinkerInformation();
        }
        // The generated change handler runs only when IsV3Selected changes, so the initial
        // visibility has to be set here.
        IsLinkerVisible = AppConfig.IsAdminMode && IsV3Selected;
        UpdateLinkerValues();
    }

    /// <summary>
    /// ToString("X") writes uppercase hex with no prefix, for example 0x20000000 becomes
    /// "20000000". Each assignment that changes a text runs its On...TextChanged handler. That
    /// handler parses the text back and stores offlineLinker into the current module entry, so this
    /// refresh can also write the linker into the entry.
    /// </summary>
    private void UpdateLinkerValues()
    {
        FlashStartText = offlineLinker.FlashStart.ToString("X");
        FlashEndText = offlineLinker.FlashEnd.ToString("X");
        RamStartText = offlineLinker.RamStart.ToString("X");
        RamEndText = offlineLinker.RamEnd.ToString("X");
    }

    private void StoreLinkerInfo()
    {
        if (_projectService.CurrentNanoJModuleEntry is null)
        {
            return;
        }

        _projectService.CurrentNanoJModuleEntry.OfflineLinker = offlineLinker;
    }

    private void _projectService_SystemConnectionStateChanged(PnDSystem system, SystemState state)
    {

        if (_projectService.CurrentNanoJModuleEntry is null)
        {
            return;
        }

        // Only state changes of the system that owns the current module are acted on. Changes from
        // other connected systems are ignored.
        if (_projectService.CurrentNanoJModuleEntry.Path.Contains(system)) // system is only connected but not selected
        {
            UpdateBuildVersion();
            // After a connection change the device may report different NanoJ support, so
            // availability is checked again.
            NanoJAvailableOnDevice = _projectService.CheckNanoJAvailable(system);
        }
    }

    public override void HandleWindowClosing()
    {
        // Closing the separate window reports the editor as docked again and its tab as checked.
        WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(false, "TabNanoJIsSeparateWindow"));
        WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(true, "TabNanoJIsChecked"));
    }

    /// <summary>
    /// Detaches the handlers that the constructor attached to the device command service and the
    /// prototype service.
    /// </summary>
    public void Dispose()
    {
        _nanoJPrototypeService.PropertyChanged -= NanoJPrototypeService_PropertyChanged;
        _nanoJDeviceCommandsService.NanoJUploadProgress -= NanoJPrototypeService_NanoJUploadProgress;
        _nanoJDeviceCommandsService.RaiseNanoJStarted -= OnNanoJStarted;
        _nanoJDeviceCommandsService.RaiseNanoJStopped -= OnNanoJStopped;
        _nanoJDeviceCommandsService.RaiseNanoJHasError -= OnNanoJHasError;
    }
    #endregion ctor

    #region ChangedEvents

    private void NanoJPrototypeService_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(INanoJPrototypeService.IsBusy) ||
            e.PropertyName == nameof(INanoJPrototypeService.IsConnected))
        {
            UpdateUI();
        }
    }

    private void UpdateUI()
    {
        IsBusy = _nanoJPrototypeService.IsBusy;

        OnPropertyChanged(nameof(CanBuildNanoJ));
        OnPropertyChanged(nameof(CanUploadNanoJ));
        OnPropertyChanged(nameof(CanRemoveNanoJ));
        OnPropertyChanged(nameof(CanStartNanoJ));
        OnPropertyChanged(nameof(CanStopNanoJ));
    }

    private void OnNanoJStarted(object sender, EventArgs e)
    {
        _isNanoJProgramRunning = true;
        UpdateUI();
    }
    private void OnNanoJStopped(object sender, EventArgs e)
    {
        _isNanoJProgramRunning = false;
        UpdateUI();
    }
    /// <summary>
    /// An error also counts as stopped, which enables Start again.
    /// </summary>
    private void OnNanoJHasError(object sender, NanoJProgramStatus e)
    {
        _isNanoJProgramRunning = false;
        UpdateUI();
    }

    private void NanoJPrototypeService_NanoJUploadProgress(object sender, DataTransferInfo info, int data)
    {
        switch (info)
        {
            case DataTransferInfo.FileOpen:
                // Every transfer state except Finished and states not listed here keeps the upload
                // flag set, FileOpen included.
                IsUploadingNanoJ = true;
                break;

            case DataTransferInfo.Init:
                IsUploadingNanoJ = true;
                _nanoJPrototypeService.AddConsoleMessage("Upload initialized", NanoJConsoleMessageType.Information);
                break;

            case DataTransferInfo.Progress:
                IsUploadingNanoJ = true;
                // data is shown as a percentage.
                _nanoJPrototypeService.AddConsoleMessage($"└───> Upload progress {data}%", NanoJConsoleMessageType.Information);
                break;

            case DataTransferInfo.Reboot:
                IsUploadingNanoJ = true;
                _nanoJPrototypeService.AddConsoleMessage("└───> Rebooting", NanoJConsoleMessageType.Information);
                break;

            case DataTransferInfo.Finished:
                IsUploadingNanoJ = false;
                _nanoJPrototypeService.AddConsoleMessage("└───> Upload finished", NanoJConsoleMessageType.Information);
                break;
            default:
                // Any state not listed here clears the upload flag without writing to the console.
                IsUploadingNanoJ = false;
                break;
        }
    }
    #endregion ChangedEvents

    #region Public Commands // Description(Figure) | Type | Event | Initial

    /// <summary>
    /// Gets an <see cref="ChangeExpanderCommand"/> which expands or hides the tree.
    /// </summary>
    public ICommand ChangeExpanderCommand => new RelayCommand(OnChangeExpanderCommand);

    /// <summary>
    /// Expands or hides the tree with using <see cref="IsProjectTreeVisible"/> and <see cref="ExpanderTooltip"/>.
    /// </summary>
    private void OnChangeExpanderCommand()
    {
        IsProjectTreeVisible = !IsProjectTreeVisible;
        if (IsProjectTreeVisible)
        {
            ExpanderTooltip = "Hide project tree";
        }
        else
        {
            ExpanderTooltip = "Show project tree";
        }
    }

    /// <summary>
    /// Gets an <see cref="LoadFileInCodeEditorCommand"/> which loads the file from the tree in the code editor.
    /// </summary>
    public ICommand LoadFileInCodeEditorCommand => new RelayCommand<NanoJProjectTreeStructure>(OnLoadFileInCodeEditorCommand);

    /// <summary>
    /// Selects the file from <see cref="ProjectTree"/> and sends it to the code editor.
    /// </summary>
    private void OnLoadFileInCodeEditorCommand(NanoJProjectTreeStructure? entry)
    {
        if (entry?.File is not null)
        {
            // Select tree view entry.
            SelectedProjectItem = entry;

            // Handover to editor control.
            WeakReferenceMessenger.Default.Send(new LoadFileInCodeEditorMessage(SelectedProjectItem.File));
        }
    }

    /// <summary>
    /// Gets the <see cref="RenameFileCommand"/>
    /// </summary>
    public ICommand RenameFileCommand => new RelayCommand(OnRenameFileCommand);

    /// <summary>
    /// Starts editing the item's name in the project tree.
    /// </summary>
    private void OnRenameFileCommand()
    {
        if (SelectedProjectItem is not null && _projectService.CurrentNanoJModuleEntry is not null)
        {
            // The edit box starts from the current name. Finalize compares against it to tell
            // whether anything changed.
            SelectedProjectItem.File.TemporaryName = SelectedProjectItem.File.Name;
            SelectedProjectItem.File.OnRenaming = true;
        }
    }

    /// <summary>
    /// Gets the <see cref="RenameFileFinalizeCommand"/>
    /// </summary>
    public ICommand RenameFileFinalizeCommand => new RelayCommand(OnRenameFileFinalizeCommand);

    /// <summary>
    /// Sets the final name of the currently edited item in the list.
    /// </summary>
    private void OnRenameFileFinalizeCommand()
    {
        // This does nothing unless a rename was started with RenameFileCommand.
        if (_projectService.CurrentNanoJModuleEntry is null || SelectedProjectItem is null || !SelectedProjectItem.File.OnRenaming)
        {
            return;
        }

        var oldName = SelectedProjectItem.File.Name;
        var newName = SelectedProjectItem.File.TemporaryName;

        var renamed = _projectService.CurrentNanoJModuleEntry.RenameFileNanoJ(SelectedProjectItem.File, newName);

        // The flag must be cleared before GenerateProjectTree below. That method assigns null to
        // SelectedProjectItem, and the setter would otherwise call this finalize command again on
        // the same item.
        SelectedProjectItem.File.OnRenaming = false;

        // Regeneration replaces every tree item. From here on SelectedProjectItem is the default
        // item picked by GenerateProjectTree (the main file, else the first file, else null), not
        // the item that was renamed.
        GenerateProjectTree(_projectService.CurrentNanoJModuleEntry.NanoJRootDirectory);

        // Open the selected file in the editor.
        LoadSelectedFileInEditor();

        // A rename that keeps the name or changes only its letter case shows no failure message
        // even when RenameFileNanoJ returns false. Example: "Main.cpp" to "main.cpp" stays silent,
        // while "Main.cpp" to "Motor.cpp" reports the failure.
        if (!renamed && !newName.Equals(oldName, StringComparison.OrdinalIgnoreCase))
        {
            _dialogMessageService.ShowInfo($"Failed to rename '{oldName}' to '{newName}'", "File Rename");
        }
        // This clears the name on the item that is selected after regeneration.
        SelectedProjectItem.File.TemporaryName = string.Empty;
    }

    /// <summary>
    /// Gets the <see cref="AddNewFileCommand"/>
    /// </summary>
    public ICommand AddNewFileCommand => new RelayCommand(OnAddNewFileCommand);

    /// <summary>
    /// Adds a new <see cref="NanoJFile"/> to <see cref="NanoJProjectTreeStructure.File"/> in the <see cref="ProjectTree"/> and initializes it. 
    /// </summary>
    private void OnAddNewFileCommand()
    {
        if (_projectService.CurrentNanoJModuleEntry is not null)
        {
            var nanoJFile = _projectService.CurrentNanoJModuleEntry.AddEmptyFileNanoJ();

            if (nanoJFile is not null)
            {
                // The rebuild already selects and opens a default file. The new file is then
                // selected by path and opened in its place. If its path is not in the tree, the
                // selection becomes null and the editor load does nothing.
                GenerateProjectTree(_projectService.CurrentNanoJModuleEntry.NanoJRootDirectory);

                // Select newly created file.
                SelectedProjectItem = ProjectTree.FirstOrDefault(obj => obj.File.Path == nanoJFile.Path);

                // Open the newly created file in the editor.
                LoadSelectedFileInEditor();
            }
        }
    }

    /// <summary>
    /// Gets the <see cref="ImportFileCommand"/>
    /// </summary>
    public ICommand ImportFileCommand => new RelayCommand(OnImportFileCommand);

    /// <summary>
    /// Opens file dialog to import a file and copies it to the nanoj folder.
    /// </summary>
    private void OnImportFileCommand()
    {
        if (_projectService.CurrentNanoJModuleEntry is not null)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.InitialDirectory = _projectService.DefaultNanoJFolder;

                // A cancelled dialog or an empty file name imports nothing.
                if (dialog.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(dialog.FileName))
                {
                    var nanoJFile = _projectService.CurrentNanoJModuleEntry.ImportFileNanoJ(dialog.FileName);

                    if (nanoJFile is not null)
                    {
                        GenerateProjectTree(_projectService.CurrentNanoJModuleEntry.NanoJRootDirectory);

                        // Select newly created file.
                        SelectedProjectItem = ProjectTree.FirstOrDefault(obj => obj.File.Path == nanoJFile.Path);

                        // Open the imported file in the editor.
                        LoadSelectedFileInEditor();

                        // Infrom use over successfully file import.
                        _dialogMessageService.ShowInfo($"Successfully imported the file '{nanoJFile.Name}'", "File Import");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Opens the Cloud Examples dialog to choose NanoJ examples.
    /// </summary>
    [RelayCommand]
    private void LoadCloudExample()
    {
        var viewModel = IocHandler.Instance.ServiceProvider.GetRequiredService<NanoJCloudExamplesDialogViewModel>();

        var result = _dialogService.ShowDialog(viewModel);

        if (result == true)
        {
            GenerateProjectTree(_projectService.CurrentNanoJModuleEntry.NanoJRootDirectory);

            SetDefaultSelectedItem();

            LoadSelectedFileInEditor();

            // Infrom user over successfully example import.
            _dialogMessageService.ShowInfo("Succesfully imported cloud example.", "Example import");
        }
    }

    /// <summary>
    /// Gets the <see cref="ExportFileCommand"/>
    /// </summary>
    public ICommand ExportFileCommand => new RelayCommand(OnExportFileCommand);

    /// <summary>
    /// Opens file dialog to export currently selected item in the project tree.
    /// </summary>
    private void OnExportFileCommand()
    {
        if (SelectedProjectItem is not null && _projectService.CurrentNanoJModuleEntry is not null)
        {
            using (var dialog = new SaveFileDialog())
            {
                dialog.InitialDirectory = _projectService.DefaultNanoJFolder;
                dialog.FileName = SelectedProjectItem.File.Name;

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    if (_projectService.CurrentNanoJModuleEntry.ExportFileNanoJ(SelectedProjectItem.File, dialog.FileName))
                    {
                        // Infrom user over successfully file export.
                        _dialogMessageService.ShowInfo($"Successfully exported the file '{SelectedProjectItem.File.Name}'", "File Export");
                    }
                    else
                    {
                        // Infrom user over unsuccessfully file export.
                        _dialogMessageService.ShowInfo($"Failed to export the file '{SelectedProjectItem.File.Name}'", "File Export");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gets the <see cref="DeleteFileCommand"/>
    /// </summary>
    public ICommand DeleteFileCommand => new RelayCommand(OnDeleteFileCommand);

    /// <summary>
    /// Deletes currently selected item of <see cref="ProjectTree"/> in the project folder.
    /// </summary>
    private void OnDeleteFileCommand()
    {
        if (SelectedProjectItem is not null && _projectService.CurrentNanoJModuleEntry is not null &&
            _dialogMessageService.ShowQuestion($"Are you sure you want to delete the file '{SelectedProjectItem.File.Name}'?",
            "Delete File"))
        {
            // The name is captured before removal. After the tree is rebuilt, SelectedProjectItem
            // refers to another file or is null.
            var fileName = SelectedProjectItem.File.Name;
            if (_projectService.CurrentNanoJModuleEntry.RemoveFileNanoJ(SelectedProjectItem.File))
            {
                GenerateProjectTree(_projectService.CurrentNanoJModuleEntry.NanoJRootDirectory);

                // Select the first file in the project folder.
                SetDefaultSelectedItem();

                // Open the selected file in the editor.
                LoadSelectedFileInEditor();

                // Infrom user over successfully file deletion.
                _dialogMessageService.ShowInfo($"Successfully deleted the file '{fileName}'", "File Delete");
            }
            else
            {
                // Infrom user over unsuccessfully file deletion.
                _dialogMessageService.ShowInfo($"Failed to delete the file '{SelectedProjectItem.File.Name}'", "File Delete");
            }
        }
    }

    /// <summary>
    /// Gets the <see cref="SetAsMainFileCommand"/>
    /// </summary>
    public ICommand SetAsMainFileCommand => new RelayCommand(OnSetAsMainFileCommand);

    /// <summary>
    /// Sets user selected <see cref="NanoJFile"/> as the main parameter file <see cref="NanoJFile.IsMainFile"/> in the project folder.
    /// </summary>
    private void OnSetAsMainFileCommand()
    {
        if (SelectedProjectItem is not null && _projectService.CurrentNanoJModuleEntry is not null)
        {
            if (_projectService.CurrentNanoJModuleEntry.SetAsMainFile(SelectedProjectItem.File))
            {
                GenerateProjectTree(_projectService.CurrentNanoJModuleEntry.NanoJRootDirectory);

                // Infrom user over successfully file as project main file .
                _dialogMessageService.ShowInfo($"Successfully set as main the file '{SelectedProjectItem.File.Name}'", "Set Main File");
            }
            else
            {
                // Infrom user over unsuccessfully file as project main file.
                _dialogMessageService.ShowInfo($"Failed to set as main the file '{SelectedProjectItem.File.Name}'", "Set Main File");
            }
        }
    }

    /// <summary>
    /// Gets the <see cref="SaveFileCommand" />.
    /// </summary>
    public ICommand SaveFileCommand => new RelayCommand(OnSaveFileCommand);

    /// <summary>
    /// Saves current opened item of <see cref="ProjectTree" /> using <see cref="NanoJModuleEntry.NanoJRootDirectory" />.
    /// </summary>
    private void OnSaveFileCommand()
    {
        if (SelectedProjectItem is not null && _projectService.CurrentNanoJModuleEntry?.NanoJRootDirectory is not null)
        {
            if (SelectedProjectItem.IsFileModified)
            {
                SelectedProjectItem.Save();
                // The project is stored only when the selected file actually had changes.
                _projectService.StoreCurrentNanoJProject(_projectService.CurrentNanoJModuleEntry.NanoJRootDirectory);
            }
        }
    }

    /// <summary>
    /// Gets the <see cref="SaveAllFilesCommand" />.
    /// </summary>
    public ICommand SaveAllFilesCommand => new RelayCommand(OnSaveAllFilesCommand);

    /// <summary>
    /// Saves all available  <see cref="ProjectTree" /> items using <see cref="NanoJModuleEntry.NanoJRootDirectory" />.
    /// </summary>
    private void OnSaveAllFilesCommand()
    {
        if (ProjectTree is not null && _projectService.CurrentNanoJModuleEntry?.NanoJRootDirectory is not null)
        {
            // The query is lazy. Any() evaluates it once, and the foreach evaluates it again item
            // by item, so each item's modified flag is checked before that item is saved.
            var projectTreeStructure = ProjectTree.Where(x => x.IsFileModified);

            if (projectTreeStructure.Any())
            {
                foreach (var nanoJProjectTreeStructure in projectTreeStructure)
                {
                    nanoJProjectTreeStructure.Save();
                }

                // The project is stored once after all files are saved, and not at all when
                // nothing was modified.
                _projectService.StoreCurrentNanoJProject(_projectService.CurrentNanoJModuleEntry.NanoJRootDirectory);
            }
        }
    }

    /// <summary>
    /// Gets the command which builds the NanoJ program with <see cref="BuildNanoJCommand"/>.
    /// </summary>
    public ICommand BuildNanoJCommand => new RelayCommand(OnBuildNanoJCommand);


    /// <summary>
    /// Builds the NanoJ program from <see cref="CanBuildNanoJ"/>.
    /// </summary>
    private void OnBuildNanoJCommand()
    {
        if (_projectService.CurrentNanoJModuleEntry is not null)
        {
            // Modified files are written to disk before the build so it compiles what the editor
            // shows.
            OnSaveAllFilesCommand();

            // The selected build version and the current linker are passed to the build. The build
            // does not depend on a device connection, unlike upload, remove, start and stop.
            _nanoJPrototypeService.BuildNanoJ(_projectService.CurrentNanoJModuleEntry, IsV2Selected, offlineLinker);
        }
    }

    /// <summary>
    /// Gets the command which uploads the NanoJ program with <see cref="UploadNanoJCommand"/>.
    /// </summary>
    public ICommand UploadNanoJCommand => new RelayCommand(OnUploadNanoJCommand);

    /// <summary>
    /// Gets upload command <see cref="CancelUploadCommand"/>.
    /// </summary>
    [RelayCommand]
    private void CancelUpload()
    {
        _nanoJPrototypeService.CancelUpload();
    }

    /// <summary>
    /// Uploads the NanoJ program from <see cref="CanUploadNanoJ"/>.
    /// </summary>
    private void OnUploadNanoJCommand()
    {
        if (_projectService.CurrentNanoJModuleEntry is not null)
        {
            // Saves first so the upload uses the current sources.
            OnSaveAllFilesCommand();
            _nanoJPrototypeService.UploadNanoJ(_projectService.CurrentNanoJModuleEntry);
        }
    }

    /// <summary>
    /// Gets the command which removes the NanoJ program with <see cref="RemoveNanoJCommand"/>.
    /// </summary>
    public ICommand RemoveNanoJCommand => new RelayCommand(OnRemoveNanoJCommand);

    /// <summary>
    /// Removes the NanoJ program from <see cref="CanRemoveNanoJ"/>.
    /// </summary>
    private void OnRemoveNanoJCommand()
    {
        if (_projectService.CurrentNanoJModuleEntry is not null)
        {
            PnDSystem selectedSystem = _projectService.CurrentNanoJModuleEntry.GetPnDSystem();
            _nanoJPrototypeService.RemoveNanoJ(selectedSystem);
        }
    }

    /// <summary>
    /// Gets the command which starts the NanoJ program with <see cref="StartNanoJCommand"/>.
    /// </summary>
    public ICommand StartNanoJCommand => new RelayCommand(OnStartNanoJCommand);

    /// <summary>
    /// Starts the NanoJ program from <see cref="CanStartNanoJ"/>.
    /// </summary>
    private void OnStartNanoJCommand()
    {
        if (_projectService.CurrentNanoJModuleEntry is not null)
        {
            PnDSystem selectedSystem = _projectService.CurrentNanoJModuleEntry.GetPnDSystem();
            _nanoJPrototypeService.StartNanoJ(selectedSystem);
        }
    }

    /// <summary>
    /// Gets the command which stops the NanoJ program with <see cref="StopNanoJCommand"/>.
    /// </summary>
    public ICommand StopNanoJCommand => new RelayCommand(OnStopNanoJCommand);

    /// <summary>
    /// Stops the NanoJ program from <see cref="CanStopNanoJ"/>.
    /// </summary>
    private void OnStopNanoJCommand()
    {
        if (_projectService.CurrentNanoJModuleEntry is not null)
        {
            PnDSystem selectedSystem = _projectService.CurrentNanoJModuleEntry.GetPnDSystem();
            _nanoJPrototypeService.StopNanoJ(selectedSystem);
        }
    }


    private void UpdateBuildVersion()
    {
        var system = _projectService.CurrentNanoJModuleEntry?.Path.FirstOrDefault(x => x is PnDSystem) as PnDSystem;
        if (system is null)
        {
            return;
        }
        // In the Error state the device version cannot be read, so the user may choose the build
        // version. Otherwise the version comes from the device and the selector is locked.
        if (system.State == SystemState.Error)
        {
            IsBuildVersionSelectable = true;
        }
        else
        {
            IsBuildVersionSelectable = false;
            system.SystemDevice.ReadNanoJVersion();
            // Only exactly 0x300 selects V3. Every other value read from the device selects V2.
            if (system.SystemDevice.NanoJVersion == 0x300u)
            {
                // V2 is cleared before V3 is set, so both flags are briefly false. Setting V3 runs
                // OnIsV3SelectedChanged, which updates the linker visibility.
                IsV2Selected = false;
                IsV3Selected = true;
            }
            else
            {
                IsV2Selected = true;
                IsV3Selected = false;
            }
            UpdateBuildVersionText();
        }
    }
    #endregion Public Commands

    #region private methods
    private void SetDefaultSelectedItem()
    {
        var mainFile = ProjectTree.FirstOrDefault(x => x.File.IsMainFile);
        if (mainFile is not null)
        {
            SelectedProjectItem = mainFile;
        }
        else
        {
            SelectedProjectItem = ProjectTree.FirstOrDefault();
        }
    }

    /// <summary>
    /// Rebuilds the flat tree list. The root directory is added first with indentation -1 so its
    /// files come out at level 0, and then the root is removed at index 0. When rootFolder is null,
    /// a single node is still added and removed, which leaves an empty tree.
    /// </summary>
    private void GenerateProjectTree(NanoJDirectory? rootFolder)
    {
        // Clear previously set error underlines
        _nanoJPrototypeService.ClearAllMarkers();

        // Close all open tabs in common editor
        _nanoJPrototypeService.CloseAllTabs();

        // Clearing the selection first makes the setter finalize any pending rename on the old
        // items before they are discarded.
        SelectedProjectItem = null;

        // Create new empty tree structure
        ProjectTree = new ObservableCollection<NanoJProjectTreeStructure>();

        // Generate new tree structure
        GenerateProjectTreeNodes(rootFolder, -1);

        // Remove the root folder from the tree view
        ProjectTree.RemoveAt(0);

        // Pick the main file, else the first file. On an empty tree the selection stays null and
        // the editor load below does nothing.
        SetDefaultSelectedItem();

        // Editor tabs were all closed above, so the new selection has to be opened again here.
        LoadSelectedFileInEditor();

        // Notify the view that the project tree has been regenerated.
        OnPropertyChanged(nameof(HasProjectTreeItems));
    }

    /// <summary>
    /// The file is sent to the code editor first and its markers are requested second.
    /// OpenSourceFileInEditor expects the file to be open already.
    /// </summary>
    private void LoadSelectedFileInEditor()
    {
        if (SelectedProjectItem is not null)
        {
            // Open the selected file in the codeeditor.
            OnLoadFileInCodeEditorCommand(SelectedProjectItem);

            // first load file in editor, then send highlights
            _nanoJPrototypeService.OpenSourceFileInEditor(SelectedProjectItem.File);
        }
    }

    /// <summary>
    /// Generates the project tree's and nodes via recursive callback method for <see cref="PrototypeNanoJEditorViewModel.ProjectTree" />.
    /// </summary>
    /// <param name="fileOrFolder">The file or folder.</param>
    /// <param name="indentationLevel">The indentation level.</param>
    private void GenerateProjectTreeNodes(NanoJItemIde? fileOrFolder, int indentationLevel)
    {
        var projectTreeStructure = new NanoJProjectTreeStructure(fileOrFolder, indentationLevel);
        ProjectTree.Add(projectTreeStructure);

        // Prepare project tree structure (iterate recursively)
        if (fileOrFolder is NanoJDirectory folder && _projectService.CurrentNanoJModuleEntry is not null)
        {
            // Iterate over all files
            foreach (var file in folder.Files)
            {
                // Prevent reserved files from being displayed in the tree list.
                if (!_projectService.CurrentNanoJModuleEntry.ReservedFileNames.Contains(file.Name))
                {
                    // Only the Files of a directory are visited, and each is indented one level
                    // below its parent. Names listed in ReservedFileNames never reach the tree, so
                    // they cannot be selected, saved or exported from here.
                    GenerateProjectTreeNodes(file, indentationLevel + 1);
                }
            }
        }
    }
    #endregion private methods

    #region Receive<T>

    /// <summary>
    /// Receives the <see cref="NanoJFileSelectedMessage"/> in <see cref="PrototypeNanoJEditorViewModel"/>.
    /// </summary>
    /// <param name="message">The message.</param>
    public void Receive(NanoJFileSelectedMessage message)
    {
        if (message?.File is not null)
        {
            // Matches by file name, not by path, so the first item with that name wins. If nothing
            // matches, the selection becomes null. The editor is not reloaded here.
            SelectedProjectItem = ProjectTree.FirstOrDefault(obj => obj.File.Name == message.File.Name);
        }
    }

    /// <summary>
    /// Receives the <see cref="NanoJSaveAllFilesMessage"/> in <see cref="PrototypeNanoJEditorViewModel"/>.
    /// </summary>
    /// <param name="message">The message.</param>
    public void Receive(NanoJSaveAllFilesMessage message)
    {
        // Save all file command
        SaveAllFilesCommand.Execute(null);
    }

    /// <summary>
    /// Receives the <see cref="LoadProjectInNanoJEditorMessage"/> in <see cref="PrototypeNanoJEditorViewModel"/>.
    /// </summary>
    /// <param name="message">The message.</param>
    public void Receive(LoadProjectInNanoJEditorMessage message)
    {
        var moduleEntry = message.ModuleEntry;

        if (_projectService.CurrentNanoJModuleEntry is not null)
        {
            GenerateProjectTree(_projectService.CurrentNanoJModuleEntry.NanoJRootDirectory);

            var system = _projectService.CurrentNanoJModuleEntry.GetPnDSystem();

            DescriptionOfDevice = $"{system.Name} | {_projectService.CurrentNanoJModuleEntry.Name}";
            // The module's stored linker replaces the current one, and the text fields are
            // refreshed from it by UpdateLinkerValues below.
            offlineLinker = _projectService.CurrentNanoJModuleEntry.OfflineLinker ?? new LinkerInformation();

            // Evaluate whether NanoJ feature is supported by device.
            NanoJAvailableOnDevice = _projectService.CheckNanoJAvailable(system);
        }
        else
        {
            DescriptionOfDevice = string.Empty;
        }


        // Runs even when no module is loaded. It returns early without a module or a system, so
        // the previous version selection stays.
        UpdateBuildVersion();
        UpdateLinkerValues();

        OnPropertyChanged(nameof(ProjectTree));
        OnPropertyChanged(nameof(IsProjectTreeVisible));
        OnPropertyChanged(nameof(ExpanderTooltip));

        _nanoJPrototypeService.RefreshUI();
        UpdateUI();
    }

    public void Receive(NasnoJUploadStatusMessage message)
    {
        // Shows or hides the cancel upload button.
        IsCancelUploadVisisble = message.Status;
    }

    # endregion Receive<T>

    /// <summary>
    /// Gets the buildState state changed command <see cref="BuildStateStateChangedCommand"/>.
    /// </summary>
    [RelayCommand]
    private void BuildStateStateChanged()
    {
        // This toggle relies on exactly one of the two flags being true. It flips both flags, so
        // it keeps them exclusive only if they already were.
        IsV2Selected = !IsV2Selected;
        IsV3Selected = !IsV3Selected;
        UpdateBuildVersionText();
    }

    private void UpdateBuildVersionText()
    {
        if (IsV2Selected)
        {
            BuildVersionText = "Build Ver.: V2";
        }
        else
        {
            BuildVersionText = "Build Ver.: V3";
        }
    }

    [ObservableProperty]
    private string _flashStartText = string.Empty;

    [ObservableProperty]
    private string _flashEndText = string.Empty;

    [ObservableProperty]
    private string _ramStartText = string.Empty;

    [ObservableProperty]
    private string _ramEndText = string.Empty;

    /// <summary>
    /// The initial text matches the initial V2 selection.
    /// </summary>
    [ObservableProperty]
    private string _buildVersionText = "Build Ver.: V2";

    [ObservableProperty]
    private bool _isBuildVersionSelectable = true;

    private LinkerInformation offlineLinker = new LinkerInformation();

    [ObservableProperty]
    private bool _isV2Selected = true;

    [ObservableProperty]
    private bool _isV3Selected;

    [ObservableProperty]
    private bool _isLinkerVisible;

    /// <summary>
    /// Starts as true, so the device commands are not blocked before the first availability check.
    /// </summary>
    [ObservableProperty]
    private bool _nanoJAvailableOnDevice = true;

    [ObservableProperty]
    private string _nanoJNotAvailableWarning = "NanoJ not available for current device.";

    partial void OnFlashStartTextChanged(string value)
    {
        // The text is read as base 16, and a leading "0x" is accepted. Example: "8000" gives
        // 32768. Text with non-hex characters throws, and anything above FFFFFFFF overflows a
        // UInt32.
        offlineLinker.FlashStart = Convert.ToUInt32(value, 16);
        // Every edited field is written straight back to the module entry, so nothing is kept only
        // in this view model.
        StoreLinkerInfo();
    }

    partial void OnFlashEndTextChanged(string value)
    {
        offlineLinker.FlashEnd = Convert.ToUInt32(value, 16);
        StoreLinkerInfo();
    }

    partial void OnRamStartTextChanged(string value)
    {
        offlineLinker.RamStart = Convert.ToUInt32(value, 16);
        StoreLinkerInfo();
    }

    partial void OnRamEndTextChanged(string value)
    {
        offlineLinker.RamEnd = Convert.ToUInt32(value, 16);
        StoreLinkerInfo();
    }

    /// <summary>
    /// The linker fields are shown only in admin mode with a V3 build. The build method always
    /// receives offlineLinker, whatever this flag says.
    /// </summary>
    partial void OnIsV3SelectedChanged(bool value)
    {
        IsLinkerVisible = AppConfig.IsAdminMode && IsV3Selected;
    }
}
