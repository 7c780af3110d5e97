/*
 * Keeps the catalog of project templates: built-in ones from the default templates folder and user
 * ones from the templates folder, each an .nprj file named by the project service. It answers add
 * and remove messages by copying or deleting files on disk, then broadcasts
 * TemplateListChangedMessage with a list reread from both folders. Both folders must exist before
 * construction.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.core;
using lanbenia.pnds.model.files;
using lanbenia.wpfbase.messages;
using lanbenia.pnds.service.project;

namespace lanbenia.pnds.service.files;

public class TemplateManagementService : CommunityToolkit.Mvvm.ComponentModel.ObservableRecipient,
    IRecipient<RemoveTemplateMessage>, IRecipient<AddTemplateMessage>
{
    private readonly IProjectService _projectService;
    private readonly string _defaultTemplatesPath;

    private ObservableCollection<NprjFile> _buildInTemplates = new();
    private ObservableCollection<NprjFile> _userTemplates = new();


    public TemplateManagementService(IProjectService projectService)
    {
        _projectService = projectService;
        // Setting IsActive registers this instance for the add and remove template messages it
        // implements.
        IsActive = true;

        string templateFolder = AppConfig.Paths.TemplatesFolder;

        if (!Directory.Exists(templateFolder))
        {
            // A missing folder stops construction, so later folder reads start from existing
            // paths.
            throw new FileNotFoundException($"Template folder path {templateFolder} does not exist!");
        }

        var defaultTemplateFolder = AppConfig.Paths.DefaultTemplatesFolder;

        if (!Directory.Exists(defaultTemplateFolder))
        {
            throw new FileNotFoundException($"Template folder path {defaultTemplateFolder} does not exist!");
        }

        TemplateFolderPath = templateFolder;
        _defaultTemplatesPath = defaultTemplateFolder;
        LoadTemplates();
    }

    /// <summary>
    /// Each read rescans both folders, then returns built-in templates sorted by project name
    /// followed by user templates sorted by project name, as a new collection.
    /// </summary>
    private ObservableCollection<NprjFile> TemplatesList
    {
        get
        {
            LoadTemplates();
            var bindTemp = new ObservableCollection<NprjFile>(_buildInTemplates.OrderBy(item => item.ProjectName));
            var userTemp = new ObservableCollection<NprjFile>(_userTemplates.OrderBy(item => item.ProjectName));

            return new ObservableCollection<NprjFile>(bindTemp.Concat(userTemp));
        }
    }

    private string TemplateFolderPath { get; }


    /// <summary>
    /// Replaces both collections; files whose project name is null or empty are left out, and only
    /// built-in entries get IsDefault.
    /// </summary>
    private void LoadTemplates()
    {
        _buildInTemplates = new ObservableCollection<NprjFile>();
        _userTemplates = new ObservableCollection<NprjFile>();

        var defaultTemplatePaths = Directory.GetFiles(_defaultTemplatesPath, "*.nprj");
        foreach (var file in defaultTemplatePaths)
        {
            var name = _projectService.GetProjectName(file);

            if (string.IsNullOrEmpty(name)) continue;
            _buildInTemplates.Add(new NprjFile
                { FilePath = Path.GetFullPath(file), ProjectName = name, IsTemplate = true, IsDefault = true });
        }

        var userTemplatePaths = Directory.GetFiles(TemplateFolderPath, "*.nprj");
        foreach (var file in userTemplatePaths)
        {
            var name = _projectService.GetProjectName(file);

            if (string.IsNullOrEmpty(name)) continue;
            _userTemplates.Add(new NprjFile
                { FilePath = Path.GetFullPath(file), ProjectName = name, IsTemplate = true });
        }
    }

    /// <summary>
    /// Returns a free path by adding " (n)" to the part before the first dot, counting up from 1
    /// and rebuilding from the original name each time: with "Plant.nprj" and "Plant (1).nprj"
    /// present, the result is "Plant (2).nprj", and "A.b.nprj" becomes "A (1).b.nprj".
    /// </summary>
    private string ValidateFilePath(string inputStr)
    {
        var fileName = Path.GetFileName(inputStr);
        var directoryPath = Path.GetDirectoryName(inputStr);
        if (!Directory.Exists(directoryPath))
        {
            throw new DirectoryNotFoundException();
        }

        var resultFilePath = inputStr;
        int fileCount = 0;
        while (File.Exists(resultFilePath))
        {
            fileCount++;
            var splittedString = fileName.Split('.');
            splittedString[0] += $" ({fileCount})";
            resultFilePath = Path.Combine(directoryPath, string.Join(".", splittedString));
        }

        return resultFilePath;
    }

    /// <summary>
    /// Copies the source into the user templates folder under a free name, so an existing template
    /// is never overwritten.
    /// </summary>
    private void AddTemplateToList(string filePath)
    {
        var projectName = _projectService.GetProjectName(filePath);

        var newFile = new NprjFile { FilePath = filePath, ProjectName = projectName, IsTemplate = true, IsDefault = false };

        var newPath =
            Path.GetFullPath(Path.Combine(TemplateFolderPath, Path.GetFileName(filePath)));

        newPath = ValidateFilePath(newPath);
        File.Copy(filePath, newPath);
        newFile.FilePath = newPath;
        _userTemplates.Add(newFile);
        WeakReferenceMessenger.Default.Send(new TemplateListChangedMessage(TemplatesList));
    }

    /// <summary>
    /// Throws ArgumentException unless the entry is in the user list; the file is deleted before
    /// the entry is removed, and listeners then get a reloaded list.
    /// </summary>
    private void RemoveTemplate(NprjFile userTemplate)
    {
        if (!_userTemplates.Contains(userTemplate))
        {
            throw new ArgumentException(nameof(userTemplate),
                $"Template {userTemplate.ProjectName} located at {userTemplate.FilePath} is not part of templates list!");
        }

        File.Delete(userTemplate.FilePath);
        if (!_userTemplates.Remove(userTemplate))
        {
            throw new ArgumentException($"Unable to remove template from template list {userTemplate}!");
        }

        WeakReferenceMessenger.Default.Send(new TemplateListChangedMessage(TemplatesList));
    }

    public void Receive(RemoveTemplateMessage message)
    {
        RemoveTemplate(message.File);
    }

    public void Receive(AddTemplateMessage message)
    {
        AddTemplateToList(message.FilePath);
    }


    public ObservableCollection<NprjFile> GetTemplateList()
    {
        return TemplatesList;
    }
}
