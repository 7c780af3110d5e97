/*
 * Represents one source file of a legacy NanoJ project. It keeps the file's name, directory, text
 * and state flags, and raises PropertyChanged for the properties whose setters call
 * NotifyPropertyChanged. The Name setter fills Extension and NameWithoutExtension, and FullName
 * joins Directory and Name. DeleteFile and Rename act on the file at FullName on disk, and they
 * report errors in a dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace lanbenia.pnds.service.modules.nanoj.legacy;

[Serializable]
public class LegacyNanoJFileModel : INotifyPropertyChanged
{
    /// <summary>
    /// Resolved from the IoC container when the instance is created, so every construction,
    /// including JSON deserialization, needs IDialogMessage registered.
    /// </summary>
    private readonly IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
    public event PropertyChangedEventHandler? PropertyChanged; // Implementare INotifyPropertyChanged
    private string name = string.Empty;
    private string nameWithoutExtension = string.Empty;
    private string extension = string.Empty;
    /// <summary>
    /// "main.cpp" sets Extension to ".cpp" and NameWithoutExtension to "main". A name without a dot
    /// leaves both at their previous values.
    /// </summary>
    public string Name { get => name; set { name = value; if (name.Contains('.')) { Extension = System.IO.Path.GetExtension(name); NameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(name); } NotifyPropertyChanged(); } }
    public string NameWithoutExtension { get => nameWithoutExtension; private set { nameWithoutExtension = value; NotifyPropertyChanged(); } }
    public string Extension { get => extension; private set { extension = value; NotifyPropertyChanged(); } }
    public string TextContent { get; set; }
    [JsonIgnore]
    public bool IsModified { get => isModified; set { isModified = value; NotifyPropertyChanged(); } }
    private bool isModified = false;
    [JsonIgnore]
    public bool OnRenaming { get => onRenaming; set { onRenaming = value; NotifyPropertyChanged(); } }
    private bool onRenaming = false;
    [JsonIgnore]
    public string Directory { get; set; }
    [JsonIgnore]
    public string TempName { get => Name + ".tmp"; }
    [JsonIgnore]
    public string FullName { get => Directory + "\\" + Name; set { Name = System.IO.Path.GetFileName(value); Directory = System.IO.Path.GetDirectoryName(value); Extension = System.IO.Path.GetExtension(value); } }
    public bool IsEntryPoint { get => isEntryPoint; set { isEntryPoint = value; NotifyPropertyChanged(); } }
    private bool isEntryPoint = false;

    public void DeleteFile()
    {
        try
        {
            if (File.Exists(FullName))
            {
                System.IO.File.Delete(FullName);
            }
        }
        catch (Exception ex)
        {
            _dialogMessageService.ShowError(ex.Message, "Unexpected error");
        }
    }
    /// <summary>
    /// Changing the name deletes the file at the old FullName first. No file is written under the
    /// new name here.
    /// </summary>
    public void Rename(string newName)
    {
        if (newName != Name)
        {
            DeleteFile();
            Name = newName;
        }
    }
    public LegacyNanoJFileModel Clone()
    {
        // IsEntryPoint is not copied, and the clone starts unmodified.
        return new LegacyNanoJFileModel() { Name = this.Name, TextContent = this.TextContent, IsModified = false, Directory = this.Directory };
    }

    public override string ToString()
    {
        return this.Name;
    }
    private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); // Notify property changed
    }

}
