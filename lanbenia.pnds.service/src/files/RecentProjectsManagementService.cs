using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.core;
using lanbenia.pnds.model.files;
using lanbenia.wpfbase.messages;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;

namespace lanbenia.pnds.service.files;

/// <summary>
/// Keeps the recent project list in memory and in the metadata file, and broadcasts the list
/// whenever it is added to or removed from.
/// </summary>
public class RecentProjectsManagementService : ObservableRecipient, IRecentProjectsManagementService, IRecipient<UpdateRecentFilesMessage>
{
    private const int MaxRecentFiles = 10;

    public RecentProjectsManagementService()
    {
        // Activating the recipient registers it for UpdateRecentFilesMessage, so a project opened
        // elsewhere reaches AddRecentFile.
        IsActive = true;

        // Ensure we have the file path ready
        FilePath = lanbenia.pnds.core.AppConfig.Paths.MetadataFile;

        // Runs in the constructor, so the file and its directory can be created on disk as soon as
        // the service is built.
        LoadOrCreateFile();
    }

    // --- Private Helpers ---

    private string FilePath { get; }

    /// <summary>
    /// Holds the complete structure, including recent files and recent paths.
    /// </summary>
    private DotPNDSFile File { get; set; }

    private void LoadOrCreateFile()
    {
        // 1. File doesn't exist -> Create New
        if (!System.IO.File.Exists(FilePath))
        {
            CreateOrOverwriteFile();
            return;
        }

        // Any read or parse failure falls through to a full overwrite, so a corrupt file loses
        // both recent files and recent paths.
        try
        {
            // 2. Read raw text
            var jsonContent = System.IO.File.ReadAllText(FilePath);

            // 3. Deserialize to DotPNDSFile
            var parsedData = JsonSerializer.Deserialize<DotPNDSFile>(jsonContent);

            // 4. Validate structure (Sanity Check)
            // A missing list is replaced by an empty one, entries whose files no longer exist are dropped
            File = ValidateFileData(parsedData);
        }
        catch (Exception)
        {
            // If reading/parsing fails, overwrite with fresh data
            CreateOrOverwriteFile();
        }
    }

    private void CreateOrOverwriteFile()
    {
        // Initialize with an empty list
        File = new DotPNDSFile
        {
            recentFiles = new List<NprjFile>()
        };

        // Ensure directory exists
        var directory = Path.GetDirectoryName(FilePath);
        if (!Directory.Exists(directory))
        {
            if (directory != null)
            {
                Directory.CreateDirectory(directory);
            }
            else
            {
                // Only a path with no parent component, such as a root, has no directory name to
                // create.
                throw new ArgumentException($"Cannot find parent directory for .pnds.json file located at {FilePath}");
            }
        }

        // Writes the empty list straight away so the next start finds a readable file.
        SaveToFile();
    }

    /// <summary>
    /// Checks if the loaded file contains valid entries.
    /// </summary>
    private DotPNDSFile ValidateFileData(DotPNDSFile? data)
    {
        // Without data, start with a fresh file
        if (data is null) return new DotPNDSFile();

        // If the list is missing, replace it with an empty one
        if (data.recentFiles is null)
        {
            data.recentFiles = new List<NprjFile>();
            // A fresh empty list has nothing to filter, so returning early skips the existence
            // checks.
            return data;
        }

        // Ensure We're not returning a DotPNDSFile that has anything that doesn't file existence checks
        // Users can make many changes outside of the PNDS app, so our records might not match up with the actual files or folders on disk
        if (data.recentFiles.Count == 0) return data;

        // Drops entries whose project file was moved or deleted outside the app; this runs on load
        // and again before every save.
        var filteredIEnumerable = data.recentFiles.Where(f => System.IO.File.Exists(f.FilePath));
        data.recentFiles = new List<NprjFile>(filteredIEnumerable.ToList());
        return data;
    }

    #region IRecentProjectsManagementService interface methods

    public List<NprjFile> GetRecentFiles()
    {
        // Returns the live list, so a caller's edits change the state that the next save writes.
        return File.recentFiles;
    }

    // --- Oscilloscope CSV Path ---
    public string? OscilloscopeCsvPath
    {
        get
        {
            File.RecentPaths.TryGetValue("OscilloscopeCsvPath", out var output);
            return output;
        }
        set
        {
            // A null assignment changes nothing and writes nothing, while a blank string removes
            // the stored path.
            if (value is not null)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (File.RecentPaths.ContainsKey("OscilloscopeCsvPath"))
                    {
                        File.RecentPaths["OscilloscopeCsvPath"] = value;
                    }
                    else
                    {
                        File.RecentPaths.TryAdd("OscilloscopeCsvPath", value);
                    }
                }
                else
                {
                    File.RecentPaths.Remove("OscilloscopeCsvPath");
                }

                SaveToFile();
            }
        }
    }

    // --- OD XML Path ---
    public string? OdXmlPath
    {
        get
        {
            File.RecentPaths.TryGetValue("OdXmlPath", out var output);
            return output;
        }
        set
        {
            if (value is not null)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (File.RecentPaths.ContainsKey("OdXmlPath"))
                    {
                        File.RecentPaths["OdXmlPath"] = value;
                    }
                    else
                    {
                        File.RecentPaths.TryAdd("OdXmlPath", value);
                    }
                }
                else
                {
                    File.RecentPaths.Remove("OdXmlPath");
                }

                SaveToFile();
            }
        }
    }

    // --- Properties List CSV Path ---
    public string? PropertiesListCsvPath
    {
        get
        {
            File.RecentPaths.TryGetValue("PropertiesListCsvPath", out var output);
            return output;
        }
        set
        {
            if (value is not null)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (File.RecentPaths.ContainsKey("PropertiesListCsvPath"))
                    {
                        File.RecentPaths["PropertiesListCsvPath"] = value;
                    }
                    else
                    {
                        File.RecentPaths.TryAdd("PropertiesListCsvPath", value);
                    }
                }
                else
                {
                    File.RecentPaths.Remove("PropertiesListCsvPath");
                }

                SaveToFile();
            }
        }
    }

    /// <summary>
    /// Moves an existing entry with the same path to the front instead of duplicating it. For
    /// example, reopening the third of ten files leaves ten entries with that file first.
    /// </summary>
    public void AddRecentFile(NprjFile nprj)
    {
        var updatedList = File.recentFiles
            .Where(f => f.FilePath != nprj.FilePath)
            .ToList();

        updatedList.Insert(0, nprj);

        // Trims from the tail, so the oldest entries go once the count passes ten.
        while (updatedList.Count > MaxRecentFiles)
        {
            updatedList.RemoveAt(MaxRecentFiles);
        }

        File.recentFiles = updatedList;

        // Sends a copy, so receivers do not share the list this service keeps replacing.
        WeakReferenceMessenger.Default.Send(new RecentFilesChangedMessage(new ObservableCollection<NprjFile>(File.recentFiles)));

        SaveToFile();
    }

    #endregion

    #region Private Methods
    private void SaveToFile()
    {
        // Always save the full wrapper, not just the list
        File = ValidateFileData(File);
        // Saving filters the list again, so files deleted since load disappear here without a
        // separate notification.
        System.IO.File.WriteAllText(FilePath, JsonSerializer.Serialize(File));
    }
    #endregion

    #region Messaging
    public void Receive(UpdateRecentFilesMessage message)
    {
        AddRecentFile(message.File);
    }

    public void RemoveRecentFile(NprjFile file)
    {
        // Removal relies on NprjFile equality, so a different instance with the same path may not
        // match.
        File.recentFiles.Remove(file);
        WeakReferenceMessenger.Default.Send(new RecentFilesChangedMessage(new ObservableCollection<NprjFile>(File.recentFiles)));
        SaveToFile();
    }
    #endregion
}
