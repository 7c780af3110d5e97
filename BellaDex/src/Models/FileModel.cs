using BellaDex.Enums;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

namespace BellaDex.Models
{
    /// <summary>
    /// One file of a project: its name, folder and content, and whether the content has unsaved changes.
    /// </summary>
    public class FileModel : INotifyPropertyChanged
    {
        private string name;
        private string directory;
        private string textContent;
        private bool isEntryPoint;
        private bool isModified;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get => name;
            set { name = value; NotifyPropertyChanged(); }
        }

        public string Directory
        {
            get => directory;
            set { directory = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// The content; a binary file holds it as base64.
        /// </summary>
        public string TextContent
        {
            get => textContent;
            set { textContent = value; NotifyPropertyChanged(); }
        }

        public bool IsEntryPoint
        {
            get => isEntryPoint;
            set { isEntryPoint = value; NotifyPropertyChanged(); }
        }

        public bool IsModified
        {
            get => isModified;
            set { isModified = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Directory and name, joined as the project joins its paths.
        /// </summary>
        public string FullName => Directory + "\\" + Name;

        /// <summary>
        /// The name of the file's copy in the project's Temp folder.
        /// </summary>
        public string TempName => Name;

        /// <summary>
        /// Writes the content to FullName (base64 content of a binary file as bytes) and clears IsModified.
        /// </summary>
        public virtual void SaveFile()
        {
            if (ProjectModel.DeterminFileType(Name) == FileType.Binary)
            {
                File.WriteAllBytes(FullName, System.Convert.FromBase64String(TextContent ?? string.Empty));
            }
            else
            {
                File.WriteAllText(FullName, TextContent ?? string.Empty);
            }
            IsModified = false;
        }

        /// <summary>
        /// A copy of the same kind with the same values.
        /// </summary>
        public FileModel Clone()
        {
            FileModel copy = (FileModel)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
