/*
 * Backs a document viewer view: it lists local documents from the document viewer service, tracks
 * the document the current system points at, and offers reload, edit and log-out commands that run
 * service calls on the thread pool. The service's three events drive the shared state.
 * DocumentChangingTarget updates the current path, while DocumentLoadingStart and
 * DocumentLoadingStop set and clear a loading flag that the reload and edit availability
 * properties read. A messenger notification named ModalDialogActive switches a modal background
 * z-index, and closing the window broadcasts tab-state messages. Detach, also reached through
 * Dispose, removes the event handlers and disposes the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.project;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages;
using lanbenia.wpfbase.messages.galasoft;

namespace lanbenia.pnds.viewmodel.modules.documentviewer;

public sealed class DocumentViewerViewModel : BaseErrorWarningReporterViewModel, IDisposable
{
    private bool _modalDialogActive;
    /// <summary>
    /// Starts at -1, the same value ModalDialogActive sets when no dialog is active, so the initial
    /// state equals the inactive-dialog state.
    /// </summary>
    private int _modalBackgroundZIndex = -1;
    private readonly IDocumentViewerService _documentViewerService;
    private readonly IProjectService _projectService;
    private bool _isLoadedSuccessfully;
    /// <summary>
    /// Stays null until LoadAvailableFiles runs; each entry maps a full path (Key) to its file name
    /// (Value).
    /// </summary>
    private IEnumerable<KeyValuePair<object, string>> _visibleFileNames;
    private KeyValuePair<object, string> _selectedFileKeyValue;
    /// <summary>
    /// Set by DocumentLoadingStart and cleared by DocumentLoadingStop or by a start event that
    /// carries an error; while true it blocks edit, and it blocks reload for sources that are not
    /// online.
    /// </summary>
    private bool _isDocumentLoading;

    public bool IsLoadedSuccessfully
    {
        get => _isLoadedSuccessfully;
        set
        {
            _isLoadedSuccessfully = value;
            OnPropertyChanged(nameof(IsLoadedSuccessfully));
        }
    }

    /// <summary>
    /// The null check is needed because the list is only assigned by LoadAvailableFiles; an empty
    /// list also gives false.
    /// </summary>
    public bool HasDocuments => VisibleFileNames is not null && VisibleFileNames.Any();

    public bool IsOfflineFileSource => _documentViewerService.IsValidLocalBasePath;

    public bool IsOnlineFileSource => _documentViewerService.IsValidOnlineBasePath;

    public string OnlineDocumentBasePath => _documentViewerService.OnlineDocumentBasePath;

    private string _currentSystemPathToDocument = string.Empty;

    public string CurrentSystemPathToDocument
    {
        get => _currentSystemPathToDocument;
        // Only the DocumentChangingTarget handler sets this, and the reload and edit properties
        // are re-raised because each of them reads this path.
        private set
        {
            _currentSystemPathToDocument = value;

            OnPropertyChanged(nameof(CurrentSystemPathToDocument));
            OnPropertyChanged(nameof(IsReloadAllowed));
            OnPropertyChanged(nameof(IsEditAllowed));
            OnPropertyChanged(nameof(IsEditVisible));
        }
    }

    public IEnumerable<KeyValuePair<object, string>> VisibleFileNames => _visibleFileNames;

    public KeyValuePair<object, string> SelectedFileKeyValue
    {
        get => _selectedFileKeyValue;
        set
        {
            // The service receives the entry's Value, the bare file name, not the full path held
            // in Key; if it rejects the name, the old selection stays and the file list is rebuilt
            // from disk.
            if (_documentViewerService.SetLocalDocumentName(value.Value))
            {
                _selectedFileKeyValue = value;
            }
            else
            {
                LoadAvailableFiles();
            }

            // Raised in both branches, so after a rejection the view reads back the previous
            // selection.
            OnPropertyChanged(nameof(SelectedFileKeyValue));
            OnPropertyChanged(nameof(IsReloadAllowed));
            OnPropertyChanged(nameof(IsEditAllowed));
            OnPropertyChanged(nameof(IsEditVisible));
        }
    }

    #region SharePointLogOut

    /// <summary>
    /// Each read of this property builds a new command around OnSharePointLogOut.
    /// </summary>
    public AsyncRelayCommand SharePointLogOut => new(OnSharePointLogOut);

    #endregion SharePointLogOut

    #region Reload

    public AsyncRelayCommand ReloadCommand => new(OnReloadCommand);

    private async Task OnReloadCommand()
    {
        // A valid local base path takes precedence: when local and online are both valid, only the
        // local branch runs, and when neither is valid nothing happens.
        if (_documentViewerService.IsValidLocalBasePath)
        {
            // Reloads the current system's target document off the UI thread.
            await Task.Run(() =>
            {
                _documentViewerService.SetLocalDocumentName(_currentSystemPathToDocument);
                _documentViewerService.LoadLocalDocument();
            });
        }
        else if (_documentViewerService.IsValidOnlineBasePath)
        {
            await Task.Run(() =>
            {
                // For an online source the document name is cleared before loading rather than set
                // to the current path.
                _documentViewerService.SetLocalDocumentName(string.Empty);
                _documentViewerService.LoadLocalDocument();
            });
        }
    }

    #endregion Reload

    #region LogOut

    private async Task OnSharePointLogOut()
    {
        // Only an online source has browsing history cleared; for any other source the command
        // does nothing.
        if (_documentViewerService.IsValidOnlineBasePath)
        {
            await Task.Run(() =>
            {
                _documentViewerService.ClearBrowsingHistory();
            });
        }
    }

    #endregion LogOut

    public bool IsReloadAllowed
    {
        get
        {
            // An online source always allows reload, regardless of the loading flag or the current
            // path.
            if (_documentViewerService.IsValidOnlineBasePath)
            {
                return true;
            }

            // For example, an empty path gives false, and a set path while no document is loading
            // gives true.
            return !_isDocumentLoading && !string.IsNullOrEmpty(_currentSystemPathToDocument);
        }
    }

    public bool IsEditAllowed
    {
        get
        {
            // Differs from IsEditVisible only in its first condition, the loading flag here versus
            // write permission there, so during a load edit can be visible yet not allowed.
            return !_isDocumentLoading && _documentViewerService.IsOfficeInstalled() && _documentViewerService.IsLocalWordDocument(_currentSystemPathToDocument);
        }
    }

    public bool IsEditVisible
    {
        get
        {
            return _documentViewerService.HasLocalWritePermissions && _documentViewerService.IsOfficeInstalled() && _documentViewerService.IsLocalWordDocument(_currentSystemPathToDocument);
        }
    }

    public AsyncRelayCommand EditCommand => new(OnEditCommand);

    /// <summary>
    /// Both Office flags are read once in the constructor and raise no change notification, so they
    /// keep their construction-time values.
    /// </summary>
    public bool IsMicrosoftOfficeInstalled { get; private set; }
    public bool IsOfficeInstalled { get; private set; }

    //load document in MS Word
    private async Task OnEditCommand()
    {
        // The document name is set before IsValidLocalTargetPath is checked; when the path is
        // valid, the file is opened for editing and then loaded into the viewer again.
        await Task.Run(() =>
        {
            _documentViewerService.SetLocalDocumentName(_currentSystemPathToDocument);
            if (_documentViewerService.IsValidLocalTargetPath)
            {
                _documentViewerService.EditLocalOfficeFile();
                _documentViewerService.LoadLocalDocument();
            }
        });
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public DocumentViewerViewModel()
    {
        // Services come from the application's service provider rather than from constructor
        // parameters, and they must be resolved before LoadAvailableFiles, which calls the
        // document viewer service.
        _projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
        _documentViewerService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDocumentViewerService>();
        LoadAvailableFiles();
        IsMicrosoftOfficeInstalled = _documentViewerService.IsMicrosoftOfficeInstalled();
        IsOfficeInstalled = _documentViewerService.IsOfficeInstalled();
        // The handlers are attached after the first file list load; Detach removes these same
        // three.
        _documentViewerService.DocumentChangingTarget += DocumentViewerService_DocumentChangingTarget;
        _documentViewerService.DocumentLoadingStart += DocumentViewerService_DocumentLoadingStart;
        _documentViewerService.DocumentLoadingStop += DocumentViewerService_DocumentLoadingStop;
        WeakReferenceMessenger.Default.Register<NotificationMessage<bool>>(this, (recipient, message) =>
        {
            // Only notifications named ModalDialogActive are acted on; other bool notifications
            // are ignored.
            if (message.Notification == "ModalDialogActive")
            {
                ModalDialogActive = message.Content;
            }
        });
    }

    public void Dispose()
    {
        // Dispose and Detach share one teardown path.
        Detach();
    }

    public override void Detach()
    {
        // After unsubscribing the three handlers, the view model also disposes the service
        // instance it resolved.
        if (_documentViewerService is not null)
        {
            _documentViewerService.DocumentChangingTarget -= DocumentViewerService_DocumentChangingTarget;
            _documentViewerService.DocumentLoadingStart -= DocumentViewerService_DocumentLoadingStart;
            _documentViewerService.DocumentLoadingStop -= DocumentViewerService_DocumentLoadingStop;
            _documentViewerService.Dispose();
        }

        base.Detach();
    }

    /// <summary>
    ///  Close Command for Window
    /// </summary>
    public RelayCommand WindowClosedCommand => new(OnWindowClosed);

    public bool ModalDialogActive
    {
        get => _modalDialogActive;

        set
        {
            _modalDialogActive = value;
            // Uses 100 while a dialog is active and -1 otherwise; the z-index setter raises its
            // own notification before ModalDialogActive's.
            if (_modalDialogActive)
            {
                ModalBackgroundZIndex = 100;
            }
            else
            {
                ModalBackgroundZIndex = -1;
            }

            OnPropertyChanged(nameof(ModalDialogActive));
        }
    }

    public int ModalBackgroundZIndex
    {
        get => _modalBackgroundZIndex;
        private set
        {
            _modalBackgroundZIndex = value;
            OnPropertyChanged(nameof(ModalBackgroundZIndex));
        }
    }

    private void OnWindowClosed()
    {
        HandleWindowClosing();
        // HandleWindowClosing runs first, so the tab messages are sent before this closed-window
        // message, which carries this view model's type to identify the window.
        WeakReferenceMessenger.Default.Send(new WindowStateMessage() { State = WindowStateInformation.Closed, WindowType = GetType() });
    }

    /// <summary>
    /// prepare the document viewer tab for close
    /// </summary>
    public override void HandleWindowClosing()
    {
        // Send Message
        WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(false, "TabDocumentViewerIsSeparateWindow"));
        // Follows the separate-window message, so receivers get false for the separate window and
        // then true for the checked tab.
        WeakReferenceMessenger.Default.Send(new NotificationMessage<bool>(true, "TabDocumentViewerIsChecked"));
    }

    /// <summary>
    /// Update the document path of the current system, if the document target changes.
    /// </summary>
    /// <param name="filePath"></param>
    private void DocumentViewerService_DocumentChangingTarget(string filePath)
    {
        // The filePath argument is not used; the path is read from the current system, and with no
        // current system the old path is kept.
        if (_projectService.CurrentSystem is not null)
        {
            CurrentSystemPathToDocument = _projectService.CurrentSystem.DocumentViewerTarget;
        }
    }

    private void DocumentViewerService_DocumentLoadingStart(string errorMessage)
    {
        _isDocumentLoading = true;

        // A non-empty error message means the load did not start, so the flag is reset at once and
        // the file list is rebuilt.
        if (!string.IsNullOrEmpty(errorMessage))
        {
            _isDocumentLoading = false;
            LoadAvailableFiles();
        }

        OnPropertyChanged(nameof(IsReloadAllowed));
        OnPropertyChanged(nameof(IsEditAllowed));
        OnPropertyChanged(nameof(IsEditVisible));
    }

    private void DocumentViewerService_DocumentLoadingStop(bool success)
    {
        // The loading flag is cleared whatever the outcome; success only drives
        // IsLoadedSuccessfully.
        IsLoadedSuccessfully = success;
        _isDocumentLoading = false;
        OnPropertyChanged(nameof(IsReloadAllowed));
        OnPropertyChanged(nameof(IsEditAllowed));
        OnPropertyChanged(nameof(IsEditVisible));
    }

    private void LoadAvailableFiles()
    {
        List<KeyValuePair<object, string>> _localFileNames = new();

        foreach (string filePath in _documentViewerService.ListPathToLocalDocuments())
        {
            // For example, C:\Docs\Plan.docx becomes Key C:\Docs\Plan.docx and Value Plan.docx.
            _localFileNames.Add(new KeyValuePair<object, string>(filePath, System.IO.Path.GetFileName(filePath)));
        }

        // Replaces the whole list rather than merging, and notifies both the list and
        // HasDocuments.
        _visibleFileNames = _localFileNames.AsEnumerable();
        OnPropertyChanged(nameof(VisibleFileNames));
        OnPropertyChanged(nameof(HasDocuments));
    }

    /// <summary>
    /// This view model reports no errors or warnings: both flags are fixed to false, and the two
    /// lists below are always empty.
    /// </summary>
    public override bool HasErrors => false;

    public override bool HasWarnings => false;

    protected override IEnumerable<PnDErrorType> GetProjectTreeErrors()
    {
        List<PnDErrorType> _errors = [];
        return _errors;
    }

    protected override IEnumerable<PnDWarningType> GetProjectTreeWarnings()
    {
        List<PnDWarningType> _warnings = [];
        return _warnings;
    }
}
