using Microsoft.Extensions.DependencyInjection;
using BellaDex.Enums;
using lanbenia.wpfbase.ioc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using lanbenia.wpfbase.dialogs;
using System.Runtime.ConstrainedExecution;

namespace BellaDex.Models
{
    /// <summary>
    /// A model of project that is loaded and user interaction is made,
    /// Name, FilesRelativeNames, DefaultProgramingLanguage, FileName, NameMaxLength, ProjectFiles and MissingFiles are important to deserialize project file to this project model. Name, FilesRelativeNames, ProjectFiles, MissingFiles and Directory are only properties to work with after reading the project file 
    /// </summary>
    [Serializable()]
    public class ProjectModel : INotifyPropertyChanged
    {
        #region Private Fields
        private bool isModified;

        private string directory;
        
        private string name;
        
        private FileModel? currentFile;
        
        private string? entryPointName;

        private string? defaultPath;
        
        /// <summary>
        /// Resolved when the object is constructed, so deserialization and Clone both need the IoC
        /// container to be ready.
        /// </summary>
        private readonly IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();

        /// <summary>
        /// Holds the paths returned by the last CreateTempCopies call, and DeleteTempCopies works
        /// through this list.
        /// </summary>
        private List<string> tempFiles = new List<string>();
        #endregion Private Fields

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// The name of the project, the same as file name without extension (.ts_proj)
        /// </summary>
        public string Name {
            get => name;
            set
            {
                name = value;
                NotifyPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// The version of the project
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The entry file that will be loaded when loading the project
        /// </summary>
        public string? EntryPoint
        {
            get => entryPointName;
            set
            {
                // Null, or the same name again, is ignored, so EntryPoint cannot be cleared here.
                // During deserialization ProjectFiles is still empty, so only the name is stored.
                if (value != null && entryPointName != value)
                {
                    entryPointName = value;
                    SetEntryPoint(value);
                    NotifyPropertyChanged(nameof(EntryPoint));
                }
            }
        }

        /// <summary>
        /// Name of the currently loaded file
        /// </summary>
        public string CurrentFileName
        {
            // Read-only but not JsonIgnore, so it is written to the project JSON and skipped when
            // read back.
            get
            {
                if (CurrentFile == null)
                {
                    return string.Empty;
                }

                return CurrentFile.Name;
            }
        }

        [JsonIgnore]
        public string? DefaultPath
        {
            get => defaultPath;
            set
            {
                defaultPath = value;
                NotifyPropertyChanged(nameof(DefaultPath));
            }
        }

        /// <summary>
        /// Path not including project directory
        /// </summary>
        public List<string> FilesRelativeNames { get; set; } = new List<string>();

        /// <summary>
        /// Default program language that will be loaded when new file is created
        /// </summary>
        public Languages DefaultProgramingLanguage { get; set; } = Languages.CSharp;

        /// <summary>
        /// The name of the project file with extension (.ts_proj)
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Maximal root explorer name length
        /// </summary>
        public int NameMaxLength { get; set; } = 25;

        /// <summary>
        /// Project type
        /// </summary>
        public string ProjectType { get; set; }

        /// <summary>
        /// Directory of the loaded project
        /// </summary>
        [JsonIgnore]
        public string? Directory
        {
            get => directory;
            set
            {
                // The first assignment, when directory is still null, leaves the files alone.
                // Later assignments rebase each file. For example, with the old value "C:\P" and
                // the new value "D:\Q", a file in "C:\P\src" moves to "D:\Q\src". A file with an
                // empty directory takes the new value. Replace is ordinal and affects every
                // occurrence.
                if (directory != null)
                {
                    ProjectFiles.ForEach(delegate(FileModel file)
                    {
                        file.Directory = string.IsNullOrEmpty(file.Directory) ? value : file.Directory.Replace(directory, value);
                    });
                }

                directory = value;
            }
        }

        /// <summary>
        /// Return Directory and FileName in one - not used for now
        /// </summary>
        [JsonIgnore]
        public string FullName { 
            // SaveProjectFile and DeleteProject use this path. With Directory "C:\P" and FileName
            // "a.ts_proj" it returns "C:\P\a.ts_proj". The setter splits a full path back into
            // Name, FileName and Directory.
            get => Directory + "\\" + FileName; 
            set
            {
                Name = Path.GetFileNameWithoutExtension(value);
                FileName = Path.GetFileName(value);
                Directory = Path.GetDirectoryName(value);
            }
        }

        /// <summary>
        /// File currently selected by user
        /// </summary>
        [JsonIgnore]
        public FileModel? CurrentFile
        {
            get => currentFile;
            set
            {
                currentFile = value;
                NotifyPropertyChanged(nameof(CurrentFile));
            }
        }

        /// <summary>
        /// If a file in the project is modified, this is set to True
        /// </summary>
        [JsonIgnore]
        public bool IsModified
        {
            get => isModified;
            set
            {
                isModified = value;
                NotifyPropertyChanged(nameof(IsModified));
            }
        }

        /// <summary>
        /// Extracted project file names from ProjectFiles
        /// </summary>
        [JsonIgnore]
        public List<string> ProjectFilesNames => ProjectFiles.Select(f => f.Name).ToList();

        /// <summary>
        /// A list of file models that are loaded from project
        /// </summary>
        [JsonIgnore]
        public List<FileModel> ProjectFiles { get; private set; } = new List<FileModel>();

        /// <summary>
        /// A list of file names that are loaded from MissingFiles
        /// </summary>
        [JsonIgnore]
        public List<string> MissingFiles { get; private set; } = new List<string>();

        /// <summary>
        /// Filled by LoadReferences from the .tsref file and never persisted.
        /// </summary>
        [JsonIgnore]
        public List<string> References { get; set; } = new List<string>();

        /// <summary>
        /// Boolean that must be set to true when file is selected
        /// </summary>
        [JsonIgnore]
        public bool CanSaveToFileSystem { get; set; } = false;

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Add new file to the ProjectFiles if it is unique
        /// </summary>
        /// <param name="file">File model</param>
        /// <param name="originalPath">If the path is provided, file will be added to ProjectFiles, file content will be written according to its type and it will be in the project directory </param>
        /// <param name="textContent">Used as the file content instead of reading it from originalPath</param>
        /// <returns></returns>
        public bool AddFile(FileModel file, string? originalPath = null, string? textContent = null)
        {
            // Returns false for null or for a name already present, and changes nothing in that
            // case. The first file added to an empty project with no entry point becomes the entry
            // point.
            if (file != null)
            {
                if (!ProjectFilesNames.Contains(file.Name))
                {
                    //if list is empty, next file will be entry point
                    if (ProjectFiles.Count == 0 && EntryPoint == null)
                    {
                        file.IsEntryPoint = true;
                        EntryPoint = file.Name;
                    }

                    file.TextContent = string.Empty;
                    // Content comes from textContent when it is non-empty. Otherwise it is read
                    // from originalPath if that file exists, and otherwise it stays empty.
                    if (string.IsNullOrEmpty(textContent))
                    {
                        if (!string.IsNullOrEmpty(originalPath))
                        {
                            if (File.Exists(originalPath))
                            {
                                // Binary files are kept as base64 so they fit in the string
                                // TextContent.
                                file.TextContent = (DeterminFileType(originalPath) == FileType.Binary) ?
                                    Convert.ToBase64String(File.ReadAllBytes(originalPath)) : File.ReadAllText(originalPath);
                            }
                        }
                    }
                    else
                    {
                        file.TextContent = textContent;
                    }

                    // A file already on disk is never overwritten here.
                    if(!File.Exists(file.FullName))
                    {
                        if (string.IsNullOrEmpty(textContent) && !string.IsNullOrEmpty(originalPath) && File.Exists(originalPath) && DeterminFileType(originalPath) == FileType.Binary)
                            File.WriteAllBytes(file.FullName, File.ReadAllBytes(originalPath));
                        else
                            File.WriteAllText(file.FullName, file.TextContent);
                    }

                    //in case that file is opened from out of the project folder, relative path is added to FilesRelativePaths and file will be in project directory
                    if (!FilesRelativeNames.Contains("..\\" + file.Name))
                    {
                        FilesRelativeNames.Add("..\\" + file.Name);
                    }

                    ProjectFiles.Add(file);
                    // Removing first prevents a double subscription when the same instance is
                    // added again.
                    file.PropertyChanged -= new PropertyChangedEventHandler(OnFileModelPropertyChanged);
                    file.PropertyChanged += new PropertyChangedEventHandler(OnFileModelPropertyChanged);

                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Only the in-memory list changes, and the file on disk stays. The current file falls back
        /// to the first remaining file, or to null.
        /// </summary>
        public void DeleteFile(FileModel file)
        {
            ProjectFiles.Remove(file);
            FilesRelativeNames?.Remove("..\\" + file.Name);
            IsModified = true;
            CurrentFile = ProjectFiles != null && ProjectFiles.Count > 0 ? ProjectFiles[0] : null;
            file.PropertyChanged -= OnFileModelPropertyChanged;
        }

        /// <summary>
        /// Deletes only the project file, not the source files.
        /// </summary>
        public void DeleteProject()
        {
            try
            {
                if (File.Exists(FullName))
                {
                    File.Delete(FullName);
                }
            }
            catch (Exception ex)
            {
                _dialogMessageService.ShowError(ex.Message, "Unexpected error");
            }
        }

        /// <summary>
        /// Serialize project
        /// </summary>
        /// <param name="projectFullName"></param>
        /// <returns></returns>
        public bool SaveAsProjectFile(string projectFullName)
        {
            try
            {
                // Writes every public property without JsonIgnore: Name, Version, EntryPoint,
                // CurrentFileName, FilesRelativeNames, DefaultProgramingLanguage, FileName,
                // NameMaxLength and ProjectType.
                File.WriteAllText(projectFullName, JsonConvert.SerializeObject(this));
            }
            catch (Exception ex)
            {
                _dialogMessageService.ShowError("Can not save project with name " + Name + ". \r\n " + ex.ToString(), "Invalid project name");
                return false;
            }

            // Cleared only after a successful write.
            IsModified = false;
            return true;
        }

        public void SaveProjectFile()
        {
            SaveAsProjectFile(FullName);
        }

        public void LoadFiles()
        {
            string tempFilePath = string.Empty;
            foreach (string relativePath in FilesRelativeNames)
            {
                // Replace swaps every "..", so names must not contain ".." beyond the prefix. An
                // entry that resolves to a missing file is recorded by bare name in MissingFiles.
                tempFilePath = relativePath.Replace("..", Directory);
                if (File.Exists(tempFilePath))
                {
                    if (Path.GetExtension(tempFilePath) == ".tsref")
                        AddFile(new ReferencesFileModel() { Name = Path.GetFileName(tempFilePath), Directory = Path.GetDirectoryName(tempFilePath), TextContent = File.ReadAllText(tempFilePath) }, originalPath: tempFilePath);
                    else
                        AddFile(new FileModel() { Name = Path.GetFileName(tempFilePath), Directory = Path.GetDirectoryName(tempFilePath)}, originalPath: tempFilePath);
                }
                else if (!string.IsNullOrWhiteSpace(tempFilePath))
                {
                    MissingFiles.Add(relativePath.Replace("..\\", ""));
                }

                // Reassigned on every pass. The final value is the entry point file if it loaded,
                // and null otherwise.
                CurrentFile = ProjectFiles.Find((FileModel file) => file.Name == EntryPoint);
            }
        }

        /// <summary>
        /// Select App.json if file tree view is browsed - not used for now
        /// </summary>
        public void SelectAppJson()
        {
            CurrentFile = ProjectFiles.Find((FileModel file) => file.Name.EndsWith("app.json"));
        }

        public void SaveAllProjectFiles(bool forceSave = false)
        {
            // ToList iterates a snapshot, so a SaveFile that changes ProjectFiles does not break
            // the loop.
            ProjectFiles.ToList().ForEach(delegate (FileModel f)
            {
                if (f.IsModified | forceSave)
                    f.SaveFile();
            });
        }

        /// <summary>
        /// Name of project is displayed
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Name;
        }

        public void LoadReferences()
        {
            // Only the first .tsref file is read.
            FileModel f = ProjectFiles.Find(file => Path.GetExtension(file.Name) == ".tsref");
            if (f != null)
            {
                References.Clear();
                string[] lines = f.TextContent.Split(new string[] {"\r\n", "\n"}, StringSplitOptions.None);
                if (lines.Length > 0)
                {
                    foreach (string line in lines)
                    {
                        // Lines of four characters or fewer are skipped. A longer line that does
                        // not end in ".dll" (ordinal, case-sensitive) clears every reference and
                        // stops. For example, "System.dll" is kept, while "System.DLL" aborts the
                        // load.
                        if(line.Length > 4)
                        {
                            if(!line.EndsWith(".dll", StringComparison.Ordinal))
                            {
                                _dialogMessageService.ShowError("Please enter every references on new line with .dll extension!\nExample - System.dll", "DLL reference problem");
                                References.Clear();
                                return;
                            }
                            References.Add(line);
                        }                            
                    }
                }
            }
        }

        /// <summary>
        /// For every .cs file in project collect its path in temp folder
        /// </summary>
        /// <returns>List of directories with temporary files</returns>
        public List<string> CreateTempCopies()
        {
            // Nothing is copied here. The method only makes sure the Temp folder exists and
            // returns one path per .cs file. For example, TempName "main.cs" under "C:\P" gives
            // "C:\P\Temp\main.cs". Asterisks are stripped before comparing and building the path.
            tempFiles = new List<string>();
            if (!System.IO.Directory.Exists(Directory + "\\Temp"))
            {
                System.IO.Directory.CreateDirectory(Directory + "\\Temp");
            }

            foreach (FileModel f in ProjectFiles)
            {
                if (Path.GetExtension(f.Name).Replace("*", "") == ".cs")
                    tempFiles.Add(Directory + "\\Temp\\" + f.TempName.Replace("*", ""));
            }
            return tempFiles;
        }

        /// <summary>
        /// Used to delete temporary files - currently not in use
        /// </summary>
        public void DeleteTempCopies()
        {
            foreach (string file in tempFiles)
            {
                File.Delete(file);
            }

            // The non-recursive delete throws if the folder still holds other files. That error is
            // shown and not rethrown.
            try
            {
                System.IO.Directory.Delete(Directory + "\\Temp");
            }
            catch (Exception ex)
            {
                _dialogMessageService.ShowError("Something went wrong when trying to delete file:\r\n" + ex.Message, "Unexpected error");
            }
            tempFiles.Clear();
        }

        public bool Contains(FileModel fileModel)
        {
            return ProjectFiles.Contains(fileModel);
        }


        /// <summary>
        /// Deep copy of the project
        /// </summary>
        /// <returns></returns>
        public ProjectModel Clone()
        {
            // EntryPoint is set before any files are added, so the IsEntryPoint flags come from
            // the cloned files themselves. References, MissingFiles, ProjectType, DefaultPath and
            // CanSaveToFileSystem are not copied.
            ProjectModel newModel = new ProjectModel
            {
                Name = Name,
                Version = Version,
                EntryPoint = EntryPoint,
                FilesRelativeNames = FilesRelativeNames != null ? new List<string>() : null,
                DefaultProgramingLanguage = DefaultProgramingLanguage,
                FileName = FileName,
                NameMaxLength = NameMaxLength,
                ProjectFiles = ProjectFiles != null ? new List<FileModel>() : null,
                IsModified = false
            };
            if (FilesRelativeNames != null)
            {
                FilesRelativeNames.ForEach(delegate(string name)
                {
                    newModel.FilesRelativeNames.Add(name);
                });
            }

            if (ProjectFiles != null)
            {
                ProjectFiles.ForEach(delegate (FileModel file)
                {
                    newModel.ProjectFiles.Add(file.Clone());
                });
            }

            // Assigned after the files are added. Since the copy's directory is still null at this
            // point, the files are not rebased.
            newModel.Directory = Directory;
            // If the source has no current file, the source itself is set to its entry point file,
            // and the copy then matches it by name.
            if (CurrentFile == null)
            {
                CurrentFile = ProjectFiles?.Find((FileModel f) => f.Name == EntryPoint);
            }

            newModel.CurrentFile = newModel.ProjectFiles.Find((FileModel file) => file.Name == CurrentFile?.Name);
            return newModel;
        }

        /// <summary>
        /// The extension is compared case-insensitively, so "Main.CS" counts as text. Unknown
        /// extensions count as binary, so for example "notes.md" is stored as base64.
        /// </summary>
        public static FileType DeterminFileType(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLower())
            {
                case ".bmp":
                case ".svg":
                case ".gif":
                case ".png":
                case ".jpg":
                case ".exe":
                case ".dll":
                case ".jpeg":
                    return FileType.Binary;
                case ".cpp":
                case ".cxx":
                case ".xml":
                case ".log":
                case ".txt":
                case ".json":
                case ".h":
                case ".c":
                case ".cs":
                case ".tsref":
                    return FileType.Text;
                default:
                    return FileType.Binary;
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// At most one file ends up flagged. If no name matches, every flag is cleared. Null or
        /// empty input is ignored.
        /// </summary>
        private void SetEntryPoint(string? newEntryPointName)
        {
            if (!string.IsNullOrEmpty(newEntryPointName))
            {
                foreach (FileModel file in ProjectFiles)
                {
                    if (file.Name == newEntryPointName)
                    {
                        file.IsEntryPoint = true;
                    }
                    else if (file.IsEntryPoint)
                    {
                        file.IsEntryPoint = false;
                    }
                }
            }
        }

        #endregion Private Methods

        #region Event Subscribers
        private void OnFileModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Recomputed as an OR over all files, so saving one file leaves the project modified
            // while any other file is still modified.
            if (e.PropertyName == "IsModified")
            {
                bool anyFileModified = false;
                foreach (FileModel file in ProjectFiles)
                {
                    anyFileModified = anyFileModified || file.IsModified;
                    if (anyFileModified)
                    {
                        break;
                    }
                }

                IsModified = anyFileModified;
            }
        }

        #endregion Event Subscribers

        #region Notify Methods

        private void NotifyPropertyChanged([CallerMemberName] string? propertyName = "")
        {
            // Reads the delegate once, so an unsubscribe between the null check and the call
            // cannot cause a null invocation.
            Volatile.Read(ref PropertyChanged)?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Notify Methods
    }
}
