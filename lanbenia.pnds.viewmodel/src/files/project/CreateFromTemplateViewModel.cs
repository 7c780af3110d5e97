using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.model.files;
using lanbenia.pnds.service.files;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.messages;

namespace lanbenia.pnds.viewmodel.files.project;

/// <summary>
/// The start-up assistant's templates: the built-in and the user's project templates, one of
/// which a new project is created from under the name given.
/// </summary>
public partial class CreateFromTemplateViewModel : ObservableRecipient, IRecipient<TemplateListChangedMessage>
{
    private readonly IDialogMessage _dialogMessage;

    [ObservableProperty] private ObservableCollection<NprjFile> _templates;

    [ObservableProperty] private NprjFile? _selectedItem;

    [ObservableProperty] private string _projectName = string.Empty;

    public CreateFromTemplateViewModel(TemplateManagementService templateManagementService, IDialogMessage dialogMessage)
    {
        _dialogMessage = dialogMessage;
        // Read from the service once here. Later changes arrive as TemplateListChangedMessage and
        // replace the whole collection.
        _templates = templateManagementService.GetTemplateList();
        // Activating registers the IRecipient handlers, so Receive is called for each
        // TemplateListChangedMessage.
        IsActive = true;
    }

    public void Receive(TemplateListChangedMessage message) => Templates = message.Value;

    /// <summary>
    /// Picking a template proposes a project name made from it.
    /// </summary>
    partial void OnSelectedItemChanged(NprjFile? value)
    {
        // Clearing the selection keeps whatever name is already typed.
        if (value != null)
            ProjectName = string.Format(Resources.CreateFromTemplateViewModel_OnSelectedItemChanged_ProjectNameTemplate, value.ProjectName);
    }

    [RelayCommand]
    private void CreateProjectClick()
    {
        if (SelectedItem == null)
        {
            _dialogMessage.ShowWarning(Resources.CreateFromTemplateViewModel_OnCreateProjectClick_NoTemplateSeleced_MessageBox_Text,
                Resources.CreateFromTemplateViewModel_OnCreateProjectClick_NoTemplateSeleced_MessageBox_Caption);
            return;
        }

        // A whitespace-only name is refused, and a valid name is sent trimmed.
        if (string.IsNullOrWhiteSpace(ProjectName))
        {
            _dialogMessage.ShowWarning(Resources.CreateFromTemplateViewModel_OnCreateProjectClick_NoProjectName_MessageBox_Text,
                Resources.CreateFromTemplateViewModel_OnCreateProjectClick_NoProjectName_MessageBox_Caption);
            return;
        }

        var file = new NprjFile { ProjectName = ProjectName.Trim() };
        // Creating the project is left to whoever handles the message; this only passes the new
        // name and the template's file path.
        WeakReferenceMessenger.Default.Send(new CreateFromTemplateMessage(file, SelectedItem.FilePath));
    }

    /// <summary>
    /// Only the user's own templates can be deleted, after a confirmation.
    /// </summary>
    [RelayCommand]
    private void DeleteCustomTemplate(NprjFile template)
    {
        // Default templates are ignored silently, without a warning.
        if (template == null || template.IsDefault)
            return;

        if (_dialogMessage.ShowQuestion(Resources.CreateFromTemplateViewModel_OnDeleteCustomTemplate_DeletionConformationMessageBox_Text,
                Resources.CreateFromTemplateViewModel_OnDeleteCustomTemplate_DeletionConformationMessageBox_Caption))
        {
            WeakReferenceMessenger.Default.Send(new RemoveTemplateMessage(template));
        }
    }
}
