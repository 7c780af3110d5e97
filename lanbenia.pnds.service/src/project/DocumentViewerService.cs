/*
 * Tracks which local document the viewer shows and tells the view what to do through events. The
 * DocumentPath setting is read at construction and again on each settings message for that key. A
 * local path becomes the base path and enables a SystemChanged subscription, while an https URL
 * only sets TriedToSetURL. On each system change, the document named by the current system's
 * DocumentViewerTarget is selected. LoadLocalDocument runs only while the view is visible and
 * converts .docx files to a temporary HTML file before raising DocumentLoadingStart. The view
 * reports the outcome back through NotifyDocumentLoaded.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Mammoth;
using lanbenia.pnds.core;
using lanbenia.pnds.service.settings;
using lanbenia.techbase.filesystem;
using lanbenia.wpfbase.ioc;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace lanbenia.pnds.service.project;

public sealed class DocumentViewerService : ObservableRecipient, IDocumentViewerService, IDisposable, IRecipient<SettingsOptionChangedMessage<string>>
{
    readonly SettingsService _settingsService;

    public bool IsVisibleUC { get; private set; } = false;

    /// <summary>
    /// Resolved from the container when the instance is built, before the constructor body runs, so
    /// IProjectService must already be registered by then.
    /// </summary>
    readonly IProjectService _projectService = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
    readonly string[] _mainFileExtensions = ["pdf", "xml"];
    readonly string[] _wordExtensions = ["docx"];
    readonly string _onlineDocumentBasePath = string.Empty;
    string _localDocumentBasePath = string.Empty;
    string _localTemporaryDirectoryPath = string.Empty;
    /// <summary>
    /// UpdatePath fills this before it sets the base path, so the list is ready whenever
    /// ListPathToLocalDocuments finds an existing base path.
    /// </summary>
    string[] _allowedExtensions;

    public bool HasLocalReadPermissions { get; private set; } = false;
    public bool HasLocalWritePermissions { get; private set; } = false;
    public string LocalDocumentBasePath
    {
        get
        {
            return _localDocumentBasePath;
        }
    }
    public string OnlineDocumentBasePath
    {
        get
        {
            return _onlineDocumentBasePath;
        }
    }
    string _localDocumentName = string.Empty;
    public string LocalDocumentName
    {
        get => _localDocumentName;
        private set => _localDocumentName = value;
    }
    string _localPathToDocument = string.Empty;
    public string LocalPathToDocument
    {
        get => _localPathToDocument;
        private set => _localPathToDocument = value;
    }
    public string LocalTemporaryDirectoryPath => _localTemporaryDirectoryPath;
    string _localTemporaryPathToDocument = string.Empty;
    public string LocalTemporaryPathToDocument
    {
        get => _localTemporaryPathToDocument;
        private set => _localTemporaryPathToDocument = value;
    }
    /// <summary>
    /// Trim makes a whitespace-only path invalid, and Path.Exists accepts either a folder or a
    /// file.
    /// </summary>
    public bool IsValidLocalBasePath => !string.IsNullOrEmpty(LocalDocumentBasePath.Trim())
        && Path.Exists(LocalDocumentBasePath);
    public bool IsValidOnlineBasePath => !string.IsNullOrEmpty(OnlineDocumentBasePath)
        && OnlineDocumentBasePath.StartsWith(AllowedUrlPrefix);
    public bool IsValidLocalTargetPath => !string.IsNullOrEmpty(LocalPathToDocument)
        && File.Exists(LocalPathToDocument);
    public bool IsValidOnlineTargetPath => IsValidOnlineBasePath;
    public bool TriedToSetURL { get; private set; } = false;

    public event DocumentChangedHandler? DocumentChangingTarget;
    public event DocumentLoadStartHandler? DocumentLoadingStart;
    public event DocumentLoadStopHandler? DocumentLoadingStop;
    public event ClearHistoryHandler? SharePointLogOut;

    const string AllowedUrlPrefix = "https://";

    public DocumentViewerService(SettingsService settingsService)
    {
        // Activating the recipient registers this instance for its IRecipient messages, which is
        // how settings changes reach Receive.
        IsActive = true;

        _settingsService = settingsService;

        UpdatePath();
    }

    private void UpdatePath()
    {
        var configuredPath = _settingsService[SettingsOptionKeys.DocumentPath].ToString();

        if (!string.IsNullOrEmpty(configuredPath))
        {
            var suppoortedExtensions = _mainFileExtensions.ToList();
            suppoortedExtensions.AddRange(_wordExtensions);
            // Holds pdf, xml and docx: the main and Word extensions merged into one lookup array.
            _allowedExtensions = [.. suppoortedExtensions];

            //online?
            if (configuredPath.StartsWith(AllowedUrlPrefix))
            {
                Log.Information("User have configured URL", "PNDS Configurations");
                // A URL is only flagged here, and the local paths keep their earlier values.
                TriedToSetURL = true;
            }
            else if (Path.Exists(configuredPath))
            {
                Log.Information("User have configured local path", "PNDS Configurations");
                _localDocumentBasePath = configuredPath;
                // The temporary folder receives the HTML converted from Word files and is created
                // when missing.
                if (!Directory.Exists(AppConfig.Paths.TemporaryFilesFolder))
                    Directory.CreateDirectory(AppConfig.Paths.TemporaryFilesFolder);
                _localTemporaryDirectoryPath = AppConfig.Paths.TemporaryFilesFolder;

                // Removing the handler before adding it keeps a single subscription when
                // UpdatePath runs again after a settings change.
                _projectService.SystemChanged -= ProjectService_SystemChanged;

                _projectService.SystemChanged += ProjectService_SystemChanged;
            }
        }
    }

    private void ProjectService_SystemChanged(tree.PnDSystem currentSystem)
    {
        // Nothing happens without a current system or a valid base path. Otherwise the previous
        // temporary HTML is deleted before the new document is selected.
        if (_projectService.CurrentSystem != null)
            if (IsValidLocalBasePath)
            {
                DeleteLastTemporaryFile();
                SetLocalDocumentName(_projectService.CurrentSystem.DocumentViewerTarget);
            }
    }

    public void Dispose()
    {
        DeleteLastTemporaryFile();

        _projectService.SystemChanged -= ProjectService_SystemChanged;
    }

    /// <summary>
    /// Delete errors are ignored and the path is kept, so a later call tries again. The path is
    /// cleared only after a successful delete.
    /// </summary>
    private void DeleteLastTemporaryFile()
    {
        if (!string.IsNullOrEmpty(LocalTemporaryPathToDocument))
        {
            try
            {
                File.Delete(LocalTemporaryPathToDocument);
                LocalTemporaryPathToDocument = string.Empty;
            }
            catch (Exception)
            {
            }
        }
    }

    public IEnumerable<string> ListPathToLocalDocuments()
    {
        List<string> foundFiles = [];

        if (Path.Exists(LocalDocumentBasePath))
        {
            // Only files directly in the base folder are listed, not files in subfolders.
            var filesInBase = Directory.GetFiles(LocalDocumentBasePath);

            for (int j = 0; j < filesInBase.Length; j++)
            {
                var foundFilePath = filesInBase[j];
                // Ignore special case, word file are marked as "hidden" temporary, while open by Word
                if (IsLocalWordDocument(foundFilePath) && Path.GetFileName(foundFilePath).StartsWith("~$"))
                    continue;

                // The match is on the ending ".ext" and is case-sensitive, so "manual.pdf" is
                // listed but "manual.PDF" is not.
                foreach (var fileExtension in _allowedExtensions.Where(fileExtension => foundFilePath.EndsWith('.' + fileExtension)))
                {
                    foundFiles.Add(foundFilePath);
                }
            }
        }
        return foundFiles;
    }

    public bool SetLocalDocumentName(string fileName)
    {
        // The name is resolved relative to the base path. Selection succeeds only when that file
        // exists, and subscribers receive either the new name or an empty string.
        string pathWithFileName = Path.Combine(LocalDocumentBasePath, fileName);

        if (File.Exists(pathWithFileName))
        {
            LocalDocumentName = fileName;
            LocalPathToDocument = pathWithFileName;
            // Permissions are refreshed only for a file that exists.
            CheckSelectedFilePermissions();

            DocumentChangingTarget?.Invoke(LocalDocumentName);

            return true;
        }

        LocalDocumentName = string.Empty;
        LocalPathToDocument = string.Empty;

        DocumentChangingTarget?.Invoke(string.Empty);

        return false;
    }

    public void LoadLocalDocument()
    {
        // Nothing loads while the view is hidden; NotifyVisibilityOfUC(true) calls this method
        // again.
        if (!IsVisibleUC)
            return;

        if (IsValidLocalTargetPath)
        {
            // word needs extra work
            if (IsLocalWordDocument(LocalPathToDocument))
            {
                // The HTML copy goes to the temporary folder. If conversion fails, the load start
                // is still raised, and LocalTemporaryPathToDocument is left empty.
                ConvertDocxToHtmlTemp(LocalPathToDocument);
            }

            // An empty message signals a valid document, and a non-empty one is text to show
            // instead.
            DocumentLoadingStart?.Invoke(string.Empty);
        }
        else
            DocumentLoadingStart?.Invoke("No document configured for the current system");
    }

    public void NotifyDocumentLoaded(bool success) => DocumentLoadingStop?.Invoke(success);

    public void NotifyVisibilityOfUC(bool isVisible)
    {
        IsVisibleUC = isVisible;

        // Hiding only records the state, while showing triggers a load.
        if (IsVisibleUC)
            LoadLocalDocument();
    }

    public void ClearBrowsingHistory() => SharePointLogOut?.Invoke();

    public bool IsMicrosoftOfficeInstalled()
    {
        // A registered COM ProgID is taken as the sign that the application is installed.
        if (Type.GetTypeFromProgID("Word.Application") != null)
            return true;

        return false;
    }

    public bool IsOfficeInstalled()
    {
        if (Type.GetTypeFromProgID("Writer.Application") != null || IsMicrosoftOfficeInstalled())
            return true;

        return false;
    }

    public bool IsLocalWordDocument(string fileName)
    {
        if (_wordExtensions.FirstOrDefault(fileExtension => fileName.EndsWith('.' + fileExtension)) != null)
            return true;

        return false;
    }

    public bool EditLocalOfficeFile()
    {
        if (IsValidLocalTargetPath && IsOfficeInstalled())
        {
            // The view gets a notice that the file is open elsewhere while the external editor
            // holds it.
            DocumentLoadingStart?.Invoke("The document '" + LocalDocumentName + "' is used by another program.");

            // Workaround to identify, if we need to call LoadFromFile again after ExecuteCommand
            string oldPathToDocument = LocalPathToDocument;

            bool isExecuted = ExecuteCommand(LocalPathToDocument);


            // local document is updated, if
            // (1) Windows understood how to open
            // (2) not renamed yet
            if (isExecuted && oldPathToDocument == LocalPathToDocument)
            {
                LoadLocalDocument();
            }

            return isExecuted;
        }

        return false;
    }

    private void CheckSelectedFilePermissions()
    {
        // The net result is that read follows readability, and write is set only when the file is
        // both readable and writable. An invalid target clears both flags.
        if (IsValidLocalTargetPath)
        {
            var isReadable = FileSystemFunctions.IsFileReadable(LocalPathToDocument);
            var isWriteable = FileSystemFunctions.IsFileWritable(LocalPathToDocument);

            if (isReadable == false)
            {
                HasLocalReadPermissions = false;
                HasLocalWritePermissions = false;
            }
            else
            {
                HasLocalReadPermissions = isReadable;

                if (isWriteable)
                {
                    HasLocalWritePermissions = isWriteable;
                }
                else
                {
                    HasLocalWritePermissions = false;
                }
            }
        }
        else
        {
            HasLocalReadPermissions = false;
            HasLocalWritePermissions = false;
        }
    }

    private bool ConvertDocxToHtmlTemp(string sourcePath)
    {
        // Check if the file is a .docx file
        if (!IsLocalWordDocument(sourcePath))
            return false;

        try
        {
            var converter = new DocumentConverter();
            // Mammoth converts the .docx to HTML, and result.Value holds the HTML text.
            var result = converter.ConvertToHtml(sourcePath);
            var html = result.Value;

            // Define target path
            var tempFileName = Path.GetFileName(sourcePath); // Nur Dateiname
            // For "spec.docx" the output is "spec.docx.html" in the temporary folder, which
            // overwrites any earlier conversion of the same file.
            var outputPath = Path.Combine(LocalTemporaryDirectoryPath, tempFileName + ".html");

            // Write HTML content to disk
            File.WriteAllText(outputPath, html);

            LocalTemporaryPathToDocument = outputPath;

            return true;
        }
        catch (Exception)
        {
            // Any conversion or write error clears the temporary path, and the method returns
            // false.
            LocalTemporaryPathToDocument = string.Empty;
        }

        return false;
    }
    /// <summary>
    /// Shell execute opens the file with the application associated with its type. The method
    /// returns true once the start call returns and does not wait for the program to exit.
    /// </summary>
    static private bool ExecuteCommand(string command)
    {
        if (!string.IsNullOrEmpty(command))
        {
            using Process? process = Process.Start(new ProcessStartInfo
            {
                FileName = command,
                UseShellExecute = true,
            });

            return true;
        }

        return false;
    }

    public void Receive(SettingsOptionChangedMessage<string> message)
    {
        // Other settings keys are ignored. After the path is re-read, listeners are told to
        // refresh their document viewer properties.
        if (message.Key == SettingsOptionKeys.DocumentPath)
        {
            UpdatePath();
            WeakReferenceMessenger.Default.Send(new UpdateDocumentViewerPropertiesMessage());
        }
    }
}
