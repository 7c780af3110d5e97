/*
 * Keeps a NanoJ project for a module tree entry in step with its persisted data item. The project
 * is a root directory of source files, an optional offline linker record, and a list of
 * application configurations with a selected id. Reading DataObject turns each non-null part into
 * JSON, zips the UTF-8 bytes and stores them as blobs on the item. Setting DataObject unpacks
 * those blobs back into the properties. File operations edit the root directory's file list in
 * memory, matching names case-insensitively and refusing reserved names. Export writes the files
 * and the serialized item to disk, and import accepts either that JSON form or an older form that
 * lists separate source files.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using lanbenia.pnds.core;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.parameters.complex.nanoj;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree.complex;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.modules.nanoj;
using lanbenia.pnds.service.modules.nanoj.legacy;
using lanbenia.pnds.service.modules.nanoj.objects;
using lanbenia.pnds.service.tree.helpers;
using lanbenia.pnds.service.tree.shared;
using lanbenia.services.nanoj;
using lanbenia.services.nanoj.model;
using lanbenia.techbase.filesystem;
using lanbenia.techbase.general;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace lanbenia.pnds.service.tree.moduleentries
{
    public class NanoJComplexParameterModuleEntry : ComplexModuleEntry, INanoJComplexParameterModuleEntry
    {
        #region fields

        /// <summary>
        /// Both services are resolved from the global provider when the instance is created;
        /// GetRequiredService throws if either is not registered, so no entry can be built without
        /// them.
        /// </summary>
        private readonly IDialogMessage _dialogMessageService =
            IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
        private readonly INanoJPrototypeService _nanoJService =
            IocHandler.Instance.ServiceProvider.GetRequiredService<INanoJPrototypeService>();

        // Legacy Methods =======================================
        private readonly DataModelNanoJLegacy _legacyNanoJDataModel = new();
        // ======================================================

        private readonly List<string> _reservedFileNames =
            new()
            {
                AppConfig.Paths.NanoJVariblesHeaderName,
                AppConfig.Paths.NanoJVariblesCppName,
                AppConfig.Paths.NanoJVariblesJsonName
            };

        /// <summary>
        /// Starts as an empty item so the DataObject getter has a target to pack into even before
        /// any item is assigned.
        /// </summary>
        private NanoJComplexParameterDataItem _dataObject = new();

        /// <summary>
        /// Stays null until a linker record is read from a data item or assigned; while null,
        /// nothing is written for it.
        /// </summary>
        private LinkerInformation? _offlineLinker;
        /// <summary>
        /// Backing members for the public properties below, which wrap them and raise change
        /// notifications.
        /// </summary>
        private NanoJDirectory? _nanoJRootDirectory { get; set; }
        /// <summary>
        /// Null until read or assigned; WriteDataItem treats null as "no settings" and stores a
        /// selected id of 0.
        /// </summary>
        private List<NanoJApplicationConfiguration> _allNanoJSettings { get; set; }
        private byte _selectedSettingsID { get; set; }

        #endregion

        #region properties

        /// <summary>
        /// The getter has side effects, so it is kept out of XML serialization.
        /// </summary>
        [XmlIgnore]
        public override DataItem DataObject
        {
            // Each read re-packs the current root directory, linker and settings into the same
            // _dataObject instance, so the item returned always reflects the latest edits.
            get
            {
                WriteDataItem(_dataObject);
                return _dataObject;
            }
            // The cast throws for any item that is not a NanoJComplexParameterDataItem;
            // ReadDataItem then overwrites the properties from the item's blobs.
            set
            {
                _dataObject = (NanoJComplexParameterDataItem)value;
                ReadDataItem(_dataObject);
            }
        }

        public List<string> ReservedFileNames => _reservedFileNames;

        public LinkerInformation? OfflineLinker
        {
            get => _offlineLinker;
            set
            {
                // Notifies only on a real change, unlike the other project properties below.
                if(_offlineLinker != value)
                {
                    _offlineLinker = value;
                    // Raising DataObject tells listeners the packed form is stale; their next read
                    // of DataObject rebuilds the blobs.
                    OnPropertyChanged(nameof(DataObject));
                    OnPropertyChanged(nameof(OfflineLinker));
                }
            }
        }

        /// <summary>
        /// Returns the first NanoJFile flagged as main, or null if none is; SetAsMainFile clears
        /// the flag on the others so at most one is normally set.
        /// </summary>
        public NanoJFile? MainFile => NanoJRootDirectory.Files.OfType<NanoJFile>().FirstOrDefault(obj => obj.IsMainFile);

        public NanoJDirectory? NanoJRootDirectory
        {
            get => _nanoJRootDirectory;
            // Notifies even when the same instance is assigned again.
            set 
            {
                _nanoJRootDirectory = value;
                OnPropertyChanged(nameof(DataObject));
                OnPropertyChanged(nameof(NanoJRootDirectory));
            }
        }

        public List<NanoJApplicationConfiguration> AllNanoJSettings
        {
            get => _allNanoJSettings;
            set
            {
                _allNanoJSettings = value;
                OnPropertyChanged(nameof(DataObject));
                OnPropertyChanged(nameof(AllNanoJSettings));
            }
        }

        public byte SelectedSettingsID
        {
            get => _selectedSettingsID;
            set
            {
                _selectedSettingsID = value;
                OnPropertyChanged(nameof(DataObject));
                OnPropertyChanged(nameof(SelectedSettingsID));
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Leaves the root directory unset; callers follow with CreateDefaultDataEntries or a
        /// DataObject assignment, as CloneComplexUC does.
        /// </summary>
        public NanoJComplexParameterModuleEntry() : base()
        {
            Type = ModuleEntryType.NanoJ;
        }

        /// <summary>
        /// The DataObject setter unpacks the item, and the getter used on the next line packs it
        /// again before the properties table is filled from its Name, Version and Description.
        /// </summary>
        public NanoJComplexParameterModuleEntry(DataItem dataObject) : base()
        {
            Type = ModuleEntryType.NanoJ;

            DataObject = dataObject;

            SetupNanoJProperties(DataObject as NanoJComplexParameterDataItem);
        }

        #endregion

        #region methodes

        #region base

        /// <summary>
        /// Builds a one-file project whose root directory is keyed by this entry's ID string and
        /// whose main file holds the default program text; IsModified is cleared only after all
        /// these assignments so the entry starts out unmodified.
        /// </summary>
        public override void CreateDefaultDataEntries()
        {
            Name = "New NanoJ Project";
            DataObject.Name = Name;

            var newProject = new NanoJDirectory(ID.ToString())
            {
                Name = DataObject.Name
            };

            NanoJRootDirectory = newProject;

            var mainFile = new NanoJFile
            {
                Name = "vmmcode.cpp",
                Content = NanoJBuilder.GetDefaultProgramText(),
                IsMainFile = true
            };
            NanoJRootDirectory.AddFile(mainFile);

            SetupNanoJProperties(DataObject as NanoJComplexParameterDataItem);

            IsModified = false;
        }

        /// <summary>
        /// Copies through the same JSON-and-zip path as WriteDataItem, so the clone gets its own
        /// deserialized objects. If the argument is not a NanoJ entry, including the default null,
        /// a fresh default project is returned instead.
        /// </summary>
        public override ComplexModuleEntry CloneComplexUC(ComplexModuleEntry complexModuleEntry = null)
        {
            if (complexModuleEntry is NanoJComplexParameterModuleEntry sourceModuleEntry)
            {
                NanoJComplexParameterModuleEntry clonedModuleEntry = new NanoJComplexParameterModuleEntry();
                clonedModuleEntry.Name = sourceModuleEntry.Name;

                NanoJComplexParameterDataItem nanoJComplexParameterDataItem = new NanoJComplexParameterDataItem();
                nanoJComplexParameterDataItem.Name = sourceModuleEntry.Name;

                if (sourceModuleEntry.NanoJRootDirectory != null)
                {
                    var serializedNanoJRootDirectory = JsonConvert.SerializeObject(sourceModuleEntry.NanoJRootDirectory);
                    var compressedData = DataCompressing.Zip(Encoding.UTF8.GetBytes(serializedNanoJRootDirectory));
                    nanoJComplexParameterDataItem.NanoJProjectFilesData = new BlobDataEntryDataItem { Value = compressedData };
                }

                if (sourceModuleEntry.OfflineLinker != null)
                {
                    var serializedOfflinedLinker = JsonConvert.SerializeObject(sourceModuleEntry.OfflineLinker);
                    var compressedData = DataCompressing.Zip(Encoding.UTF8.GetBytes(serializedOfflinedLinker));
                    nanoJComplexParameterDataItem.NanoJOfflineLinker = new BlobDataEntryDataItem { Value = compressedData };
                }

                if (sourceModuleEntry.AllNanoJSettings != null)
                {
                    var serializedAllNanoJSettings = JsonConvert.SerializeObject(sourceModuleEntry.AllNanoJSettings);
                    var compressedData = DataCompressing.Zip(Encoding.UTF8.GetBytes(serializedAllNanoJSettings));
                    nanoJComplexParameterDataItem.NanoJSettingsData = new BlobDataEntryDataItem { Value = compressedData };
                    // The selected id is copied only together with a settings list; without one it
                    // resets to 0.
                    nanoJComplexParameterDataItem.SelectedNanoJSettingsID = sourceModuleEntry.SelectedSettingsID;
                }
                else
                {
                    nanoJComplexParameterDataItem.SelectedNanoJSettingsID = 0;
                }

                // The setter runs ReadDataItem, unpacking the blobs into new directory, file,
                // linker and settings instances, so the source and the clone share none of them.
                clonedModuleEntry.DataObject = nanoJComplexParameterDataItem;

                // clone the properties
                foreach (PnDKeyValuePair sourceKeyValuePair in sourceModuleEntry.Properties)
                {
                    // Only values whose keys already exist on the clone are copied; keys missing
                    // there are not added.
                    var destinationKeyValuePair = clonedModuleEntry.Properties.FirstOrDefault(obj => obj.Key == sourceKeyValuePair.Key);
                    if (destinationKeyValuePair != null)
                    {
                        destinationKeyValuePair.Value = sourceKeyValuePair.Value;
                    }
                }

                return clonedModuleEntry;
            }
            else
            {
                var clonedModuleEntry = new NanoJComplexParameterModuleEntry();
                clonedModuleEntry.CreateDefaultDataEntries();
                return clonedModuleEntry;
            }
        }

        /// <summary>
        /// Packs into the _dataObject field, while the item argument is passed only to the base
        /// class. A null part leaves whatever blob _dataObject already holds for it unchanged.
        /// </summary>
        public void WriteDataItem(DataItem item)
        {
            // NanoJRootDirectory data
            if (NanoJRootDirectory != null)
            {
                var serializedNanoJRootDirectory = JsonConvert.SerializeObject(NanoJRootDirectory);
                var compressedData = DataCompressing.Zip(Encoding.UTF8.GetBytes(serializedNanoJRootDirectory));
                _dataObject.NanoJProjectFilesData = new BlobDataEntryDataItem { Value = compressedData };
            }

            // Linker data
            if (OfflineLinker != null)
            {
                var serializedOfflinedLinker = JsonConvert.SerializeObject(OfflineLinker);
                var compressedData = DataCompressing.Zip(Encoding.UTF8.GetBytes(serializedOfflinedLinker));
                _dataObject.NanoJOfflineLinker = new BlobDataEntryDataItem { Value = compressedData };
            }

            // Settings and the selected id travel together; with no list, the id stored is 0.
            if (AllNanoJSettings != null)
            {
                var serializedAllNanoJSettings = JsonConvert.SerializeObject(AllNanoJSettings);
                var compressedData = DataCompressing.Zip(Encoding.UTF8.GetBytes(serializedAllNanoJSettings));
                _dataObject.NanoJSettingsData = new BlobDataEntryDataItem { Value = compressedData };
                _dataObject.SelectedNanoJSettingsID = SelectedSettingsID;
            }
            else
            {
                _dataObject.SelectedNanoJSettingsID = 0;
            }

            base.WriteDataItem(item);
        }

        /// <summary>
        /// Each assignment below goes through a property setter and so raises change notifications.
        /// A missing project or linker blob leaves the current value in place.
        /// </summary>
        public void ReadDataItem(DataItem item)
        {
            var dataItem = (NanoJComplexParameterDataItem)item;

            // NanoJRootDirectory data
            if (dataItem.NanoJProjectFilesData?.Value != null)
            {
                var unzippedData = DataCompressing.Unzip(dataItem.NanoJProjectFilesData.Value);
                var serializedNanoJRootDirectory = Encoding.UTF8.GetString(unzippedData);
                NanoJRootDirectory = JsonConvert.DeserializeObject<NanoJDirectory>(serializedNanoJRootDirectory);
            }

            // Linker data
            if (dataItem.NanoJOfflineLinker != null)
            {
                var unzippedData = DataCompressing.Unzip(dataItem.NanoJOfflineLinker.Value);
                var serializedOfflinedLinker = Encoding.UTF8.GetString(unzippedData);
                OfflineLinker = JsonConvert.DeserializeObject<LinkerInformation>(serializedOfflinedLinker);
            }

            // Settings data
            if (dataItem.NanoJSettingsData?.Value != null)
            {
                var unzippedData = DataCompressing.Unzip(dataItem.NanoJSettingsData.Value);
                var serializedAllNanoJSettings = Encoding.UTF8.GetString(unzippedData);
                AllNanoJSettings = JsonConvert.DeserializeObject<List<NanoJApplicationConfiguration>>(serializedAllNanoJSettings);
                // Without a settings blob the selected id falls back to 0, but AllNanoJSettings
                // keeps its previous list.
                SelectedSettingsID = dataItem.SelectedNanoJSettingsID;
            }
            else
            {
                SelectedSettingsID = 0;
            }

            base.ReadDataItem(item);
        }

        #endregion

        #region NanoJ Methodes Main Hook

        #region NanoJ workspace import/export

        /// <summary>
        /// Writes every project file flat into the target folder, which defaults to the service's
        /// workspace path. Directory.Delete throws if the folder does not exist, so callers must
        /// create it first, as ExportProjectNanoJ does.
        /// </summary>
        public bool SetupWorkspace(string? targetDirectoryPath)
        {
            var workspacePath = _nanoJService.GetWorkspacePath();

            if (string.IsNullOrEmpty(targetDirectoryPath))
            {
                targetDirectoryPath = workspacePath;
            }

            // Wipes the folder recursively so files from an earlier run do not linger beside the
            // current ones.
            Directory.Delete(targetDirectoryPath, recursive: true);
            Directory.CreateDirectory(targetDirectoryPath);

            // The legacy model's name list is rebuilt to mirror exactly the files written here.
            _legacyNanoJDataModel.FilesRelativeNames.Clear();

            foreach (var file in NanoJRootDirectory.Files)
            {
                var filePath = System.IO.Path.Combine(targetDirectoryPath, file.Name);
                // A name such as "..\x.cpp" resolves outside the target and stops the loop with
                // false; any files already written stay on disk.
                if (!IsPathInsideDirectory(targetDirectoryPath, filePath))
                {
                    return false;
                }

                File.WriteAllText(filePath, file.Content, Encoding.UTF8);
                _legacyNanoJDataModel.FilesRelativeNames.Add(file.Name);
            }

            return true;
        }

        /// <summary>
        /// Both paths are made absolute, and the base gets exactly one trailing separator. This
        /// stops "C:\work" from matching "C:\workspace\a.cpp", and the base folder itself does not
        /// count as inside. The comparison ignores case.
        /// </summary>
        internal static bool IsPathInsideDirectory(string baseDirectory, string path)
        {
            var basePath = System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(baseDirectory)) + System.IO.Path.DirectorySeparatorChar;
            var fullPath = System.IO.Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region NanoJ project import/export

        /// <summary>
        /// targetProjectPath names the project file. The sources go into a folder named after
        /// DataObject.Name beside it, then the serialized data item is written to the given path. A
        /// name that escapes the parent folder, or an empty path, yields false.
        /// </summary>
        public bool ExportProjectNanoJ(string targetProjectPath)
        {
            if (!string.IsNullOrEmpty(targetProjectPath))
            {
                var directory = System.IO.Path.GetDirectoryName(targetProjectPath);
                if (!string.IsNullOrEmpty(directory))
                {
                    var projectPath = System.IO.Path.Combine(directory, DataObject.Name);
                    if (!IsPathInsideDirectory(directory, projectPath))
                    {
                        return false;
                    }

                    if (!Directory.Exists(projectPath))
                    {
                        Directory.CreateDirectory(projectPath);
                    }

                    if (SetupWorkspace(projectPath))
                    {
                        return ExportPrototypeProjectNanoJ(targetProjectPath);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Serialized with Newtonsoft; reading DataObject first packs the current files, linker and
        /// settings into its blobs.
        /// </summary>
        private bool ExportPrototypeProjectNanoJ(string projectFilePath)
        {
            var serializedProject = JsonConvert.SerializeObject(DataObject);
            File.WriteAllText(projectFilePath, serializedProject);
            return true;
        }

        #endregion

        #region NanoJ file import/export

        /// <summary>
        /// Writes the file's content as-is to the given path, replacing any existing file.
        /// </summary>
        public bool ExportFileNanoJ(NanoJFile nanoJFile, string targetFilePath)
        {
            if (string.IsNullOrEmpty(targetFilePath) || nanoJFile == null)
            {
                return false;
            }
            else
            {
                File.WriteAllText(targetFilePath, nanoJFile.Content);
                return true;
            }
        }

        /// <summary>
        /// Picks the format by a plain text search: if the raw file contains the property name
        /// "EntryPoint" anywhere, it is read as the older layout. An unreadable file shows an error
        /// dialog; an empty path returns false without one.
        /// </summary>
        public bool ImportProjectNanoJ(string targetProjectPath)
        {
            if (!string.IsNullOrEmpty(targetProjectPath))
            {
                if (FileSystemFunctions.IsFileReadable(targetProjectPath))
                {
                    var serializedProject = File.ReadAllText(targetProjectPath);

                    if (serializedProject.Contains(nameof(DataModelNanoJLegacy.EntryPoint)))
                    {
                        return ImportLegacyProjectNanoJ(targetProjectPath);
                    }
                    else
                    {
                        return ImportPrototypeProjectNanoJ(targetProjectPath);
                    }
                }
                else
                {
                    _dialogMessageService.ShowError("Failed to import NanoJ project", "NanoJ Project Import");
                }
            }

            return false;
        }

        /// <summary>
        /// Read with System.Text.Json. The deserialized item serves only as a source for
        /// ReadDataItem; _dataObject stays the same instance.
        /// </summary>
        private bool ImportPrototypeProjectNanoJ(string targetProjectPath)
        {
            var serializedProject = File.ReadAllText(targetProjectPath);
            var newDataItem = (NanoJComplexParameterDataItem)JsonSerializer.Deserialize(serializedProject, typeof(NanoJComplexParameterDataItem));
            ReadDataItem(newDataItem);

            return true;
        }

        /// <summary>
        /// Sets the name and builds a fresh root keyed by this entry's ID. Each listed file is read
        /// from the project file's own folder by file name only, so subfolder parts are dropped. A
        /// missing file makes File.ReadAllText throw.
        /// </summary>
        private bool ImportLegacyProjectNanoJ(string targetProjectPath)
        {
            var serializedProject = File.ReadAllText(targetProjectPath);
            var legacyV4NanoJProject = (DataModelNanoJLegacy)JsonSerializer.Deserialize(serializedProject, typeof(DataModelNanoJLegacy));

            Name = legacyV4NanoJProject.Name;
            DataObject.Name = legacyV4NanoJProject.Name;

            var projectDirectory = System.IO.Path.GetDirectoryName(targetProjectPath);
            var newProject = new NanoJDirectory(ID.ToString())
            {
                Name = legacyV4NanoJProject.Name
            };

            NanoJRootDirectory = newProject;
            foreach (var prohectFileName in legacyV4NanoJProject.FilesRelativeNames)
            {
                var FileName = System.IO.Path.GetFileName(prohectFileName);
                var fileContent = File.ReadAllText(System.IO.Path.Combine(projectDirectory, FileName));

                var nanoJFile = new NanoJFile()
                {
                    Name = FileName,
                    Content = fileContent,
                };

                // The entry point is matched by exact, case-sensitive comparison with the stripped
                // file name.
                if (FileName == legacyV4NanoJProject.EntryPoint)
                {
                    nanoJFile.IsMainFile = true;
                }

                NanoJRootDirectory.AddFile(nanoJFile);
            }

            return true;
        }
        #endregion

        #region NanoJ file operations

        /// <summary>
        /// Returns the added file, or null when the path is empty, there is no root directory, the
        /// file is unreadable, or its name is reserved. The reserved check uses the list's
        /// exact-case Contains, while duplicate detection ignores case.
        /// </summary>
        public NanoJFile? ImportFileNanoJ(string targetFilePath)
        {
            if (string.IsNullOrEmpty(targetFilePath) || NanoJRootDirectory == null)
            {
                return null;
            }

            if (FileSystemFunctions.IsFileReadable(targetFilePath))
            {
                var importdFilename = System.IO.Path.GetFileName(targetFilePath);
                var content = File.ReadAllText(targetFilePath);

                if (!_reservedFileNames.Contains(importdFilename))
                {
                    var nanoJFile = new NanoJFile
                    {
                        Name = importdFilename,
                        Content = content,
                        IsMainFile = false,
                    };

                    // A clashing name is replaced by a prefixed form of the original, not a
                    // stacked one. If "main.cpp" and "file1-main.cpp" both exist, the loop tries
                    // "file1-main.cpp", then takes "file2-main.cpp".
                    var counter = 0;
                    while (DoesFileNameExist(nanoJFile))
                    {
                        counter++;
                        nanoJFile.Name = $"file{counter}-{importdFilename}";
                    }

                    // Path is the entry ID joined with the final, deduplicated name.
                    nanoJFile.Path = System.IO.Path.Combine(ID.ToString(), nanoJFile.Name);
                    NanoJRootDirectory.AddFile(nanoJFile);

                    return nanoJFile;
                }
                else
                {
                    _dialogMessageService.ShowError("Failed to import file because the name is reserved", "NanoJ File Import");
                }
            }

            return null;
        }

        /// <summary>
        /// Returns false for the main file, so a project that has one keeps it; other files are
        /// located with == and removed.
        /// </summary>
        public bool RemoveFileNanoJ(NanoJFile targetFile)
        {
            if (targetFile == null || NanoJRootDirectory == null)
            {
                return false;
            }

            var foundFile = NanoJRootDirectory.Files.FirstOrDefault(file => file == targetFile);
            if (foundFile != null && !targetFile.IsMainFile)
            {
                NanoJRootDirectory.Files.Remove(targetFile);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the flag on every NanoJFile before setting it on the target, leaving exactly one
        /// main file among them; false if the target is not in the project.
        /// </summary>
        public bool SetAsMainFile(NanoJFile targetFile)
        {
            if (targetFile == null || NanoJRootDirectory == null)
            {
                return false;
            }

            var foundFile = NanoJRootDirectory.Files.FirstOrDefault(file => file == targetFile);

            if (foundFile != null)
            {
                foreach (var oldMainFile in NanoJRootDirectory.Files.OfType<NanoJFile>())
                {
                    oldMainFile.IsMainFile = false;
                }
                targetFile.IsMainFile = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The root directory must be set. The new file becomes main only when the project is
        /// empty. Names run "New File.cpp", then "New File (1).cpp", "New File (2).cpp" until one
        /// is free regardless of case.
        /// </summary>
        public NanoJFile AddEmptyFileNanoJ()
        {
            var newFile = new NanoJFile
            {
                Name = "New File.cpp",
                Content = string.Empty,
                IsMainFile = NanoJRootDirectory.Files.Count == 0,
            };

            var counter = 0;
            while (DoesFileNameExist(newFile))
            {
                counter++;
                newFile.Name = $"New File ({counter}).cpp";
            }

            newFile.Path = System.IO.Path.Combine(ID.ToString(), newFile.Name);
            NanoJRootDirectory.Files.Add(newFile);

            return newFile;
        }

        /// <summary>
        /// Lower-cases both names, so "VMMCODE.CPP" finds "vmmcode.cpp"; null for a null name or no
        /// match.
        /// </summary>
        public NanoJFile? GetFileFromProjectByName(string? fileNameInProject)
        {
            if (fileNameInProject == null)
            {
                return null;
            }

            return NanoJRootDirectory.Files.OfType<NanoJFile>().FirstOrDefault(file => file.Name.ToLower().Equals(fileNameInProject.ToLower()));
        }

        /// <summary>
        /// Looks up the JSON variables file, which is one of the reserved names, by the same
        /// case-insensitive search.
        /// </summary>
        public NanoJFile? GetAppJsonVariables()
        {
            return GetFileFromProjectByName(AppConfig.Paths.NanoJVariblesJsonName);
        }

        /// <summary>
        /// Refused when the name is empty, reserved in exact case, or already used by any file
        /// ignoring case. The target itself counts, so renaming "Main.cpp" to "main.cpp" is
        /// refused.
        /// </summary>
        public bool RenameFileNanoJ(NanoJFile targetFile, string? fileName)
        {
            if (targetFile != null && !string.IsNullOrEmpty(fileName) && !_reservedFileNames.Contains(fileName)
                && !NanoJRootDirectory.Files.Any(obj => obj.Name.Equals(fileName, StringComparison.OrdinalIgnoreCase)))
            {
                targetFile.Name = fileName;
                // The stored path is rebuilt from the entry ID so it follows the new name.
                targetFile.Path = System.IO.Path.Combine(ID.ToString(), fileName);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Changes only the entry and data item names; the root directory's name and the files stay
        /// as they are.
        /// </summary>
        public bool RenameProjectNanoJ(string targetName)
        {
            if (string.IsNullOrEmpty(targetName))
            {
                return false;
            }

            Name = targetName;
            DataObject.Name = targetName;
            return true;
        }

        #endregion

        #region NanoJ helper methodes

        /// <summary>
        /// Compares against every file in the root directory, including the target itself if it is
        /// already there, so callers check before adding.
        /// </summary>
        public bool DoesFileNameExist(NanoJFile targetFile)
        {
            return NanoJRootDirectory.Files.Any(obj => obj.Name.Equals(targetFile.Name, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #endregion

        #region helper

        /// <summary>
        /// Adds the Name, Version and Description keys only when absent, matched ignoring case, so
        /// repeated calls add no duplicates. Values already present are not refreshed from the
        /// item.
        /// </summary>
        private void SetupNanoJProperties(NanoJComplexParameterDataItem dataItem)
        {
            if (!Properties.Any(obj => obj.Key.Equals(EnumHelper.GetDescription(PropertiesType.NAME), StringComparison.OrdinalIgnoreCase)))
            {
                Properties.Add(new TextBoxPropertyKeyValuePair()
                {
                    Key = EnumHelper.GetDescription(PropertiesType.NAME),
                    Value = dataItem.Name
                });
            }

            if (!Properties.Any(obj => obj.Key.Equals(EnumHelper.GetDescription(PropertiesType.VERSION), StringComparison.OrdinalIgnoreCase)))
            {
                Properties.Add(new TextBoxPropertyKeyValuePair()
                {
                    Key = EnumHelper.GetDescription(PropertiesType.VERSION),
                    Value = dataItem.Version
                });
            }

            if (!Properties.Any(obj => obj.Key.Equals(EnumHelper.GetDescription(PropertiesType.DESCRIPTION), StringComparison.OrdinalIgnoreCase)))
            {
                Properties.Add(new TextBoxPropertyKeyValuePair()
                {
                    Key = EnumHelper.GetDescription(PropertiesType.DESCRIPTION),
                    Value = dataItem.Description
                });
            }
        }
        #endregion

        #endregion
    }
}
