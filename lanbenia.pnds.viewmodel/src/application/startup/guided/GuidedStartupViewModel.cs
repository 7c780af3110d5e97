/*
 * Drives a four-step wizard by stage: CurrentStage picks the screen and UpdateSteps marks the step
 * bar from it. The child screens report Back and Next through messenger messages, which this class
 * answers by moving the stage and sending the next screen its input. State shared across steps is
 * the selected device list, whose motor fields are written here, the template selection taken at
 * the last step, and which device screen was used. CreateProject hands the templates to the
 * project service, and Close resets all of it and asks for the window to close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.model.startup.guided;
using lanbenia.pnds.service.project;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.wpfbase.dialogs;

namespace lanbenia.pnds.viewmodel.application.startup.guided;

/// <summary>
/// The guided start-up window: leads from finding the devices (autoscan or catalogue search)
/// through a motor for each controller and a template for each device to the project that the
/// project service creates from them, either a new project or systems added to the open one.
/// </summary>
public partial class GuidedStartupViewModel : ObservableRecipient,
    IRecipient<AutoscanBackNavigationMessage>, IRecipient<AutoscanNextNavigationMessage>,
    IRecipient<DeviceSearchBackNavigationMessage>, IRecipient<DeviceSearchNextNavigationMessage>,
    IRecipient<MotorSelectionBackNavigationMessage>, IRecipient<MotorSelectionNextNavigationMessage>,
    IRecipient<TemplateSelectionBackNavigationMessage>, IRecipient<TemplateSelectionNextNavigationMessage>,
    IRecipient<GuidedStartupCancelRequestedMessage>, IRecipient<GuidedStartupFromProjectTreeMessage>
{
    private readonly IProjectService _projectService;
    private readonly IDialogMessage _dialogMessage;

    /// <summary>
    /// The device objects from the device screen; their motor fields are written in place by this
    /// class.
    /// </summary>
    private List<ObservableDeviceInfo> _selectedDevices = [];
    /// <summary>
    /// Set only by template selection Next and passed unchanged to the project service.
    /// </summary>
    private Dictionary<string, TemplateSelectionInfo> _templateSelectionInfo = [];
    /// <summary>
    /// Remembers which device screen (autoscan or catalogue search) was used, so Back from the
    /// motor or template step returns to that screen rather than to the initial choice.
    /// </summary>
    private GuidedStartupScreenStage _deviceStage = GuidedStartupScreenStage.Autoscan;

    public GuidedStartupViewModel(AutoscanViewModel autoscan, DeviceSearchViewModel deviceSearch,
        MotorSelectionViewModel motorSelection, SystemTemplateSelectionViewModel templateSelection,
        IProjectService projectService, IDialogMessage dialogMessage)
    {
        Autoscan = autoscan;
        DeviceSearch = deviceSearch;
        MotorSelection = motorSelection;
        TemplateSelection = templateSelection;
        _projectService = projectService;
        _dialogMessage = dialogMessage;
        // The order is fixed: UpdateSteps highlights them by index 0 to 3 and treats Steps[1] as
        // the motor step.
        Steps =
        [
            new GuidedStartupStepInfo { Label = "Devices" },
            new GuidedStartupStepInfo { Label = "Motors" },
            new GuidedStartupStepInfo { Label = "Templates" },
            new GuidedStartupStepInfo { Label = "Project" },
        ];
        // Registers for every navigation message listed by the IRecipient interfaces.
        IsActive = true;
        // The Initial stage maps to -1, so no step starts highlighted.
        UpdateSteps();
    }

    public AutoscanViewModel Autoscan { get; }

    public DeviceSearchViewModel DeviceSearch { get; }

    public MotorSelectionViewModel MotorSelection { get; }

    public SystemTemplateSelectionViewModel TemplateSelection { get; }

    public ObservableCollection<GuidedStartupStepInfo> Steps { get; }

    [ObservableProperty] private GuidedStartupScreenStage _currentStage = GuidedStartupScreenStage.Initial;

    /// <summary>
    /// Opened from the project tree: the systems are added to the open project.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ProjectCreationHeading), nameof(ProjectCreationDescription), nameof(CreateButtonLabel))]
    private bool _isFromProjectTree;

    [ObservableProperty] private string _projectName = Resources.GuidedStartupViewModel_DefaultProjectName;

    [ObservableProperty] private bool _isCreating;

    public string ProjectCreationHeading => IsFromProjectTree
        ? Resources.GuidedStartupViewModel_ProjectCreationHeadingExisting
        : Resources.GuidedStartupViewModel_ProjectCreationHeadingNew;

    public string ProjectCreationDescription => IsFromProjectTree
        ? Resources.GuidedStartupViewModel_ProjectCreationDescriptionExisting
        : Resources.GuidedStartupViewModel_ProjectCreationDescriptionNew;

    public string CreateButtonLabel => IsFromProjectTree
        ? Resources.GuidedStartupViewModel_AddToProjectButtonLabel
        : Resources.GuidedStartupViewModel_CreateProjectButtonLabel;

    /// <summary>
    /// The devices the systems are made for, each with its paired motor.
    /// </summary>
    public IReadOnlyList<ObservableDeviceInfo> SelectedDevices => _selectedDevices;

    partial void OnCurrentStageChanged(GuidedStartupScreenStage value) => UpdateSteps();

    [RelayCommand]
    private void StartAutoscanStage()
    {
        _deviceStage = GuidedStartupScreenStage.Autoscan;
        // Autoscan is reinitialized each time this stage is entered, before the stage switches to
        // it.
        Autoscan.InitializeForChipSelector();
        CurrentStage = GuidedStartupScreenStage.Autoscan;
    }

    [RelayCommand]
    private void StartDeviceSelectionStage()
    {
        _deviceStage = GuidedStartupScreenStage.DeviceSelection;
        CurrentStage = GuidedStartupScreenStage.DeviceSelection;
    }

    /// <summary>
    /// Back from either device screen returns to the initial choice between them.
    /// </summary>
    public void Receive(AutoscanBackNavigationMessage message) => CurrentStage = GuidedStartupScreenStage.Initial;

    public void Receive(DeviceSearchBackNavigationMessage message) => CurrentStage = GuidedStartupScreenStage.Initial;

    public void Receive(AutoscanNextNavigationMessage message) => DevicesChosen(message.SelectedDevices);

    public void Receive(DeviceSearchNextNavigationMessage message) => DevicesChosen(message.SelectedDevices);

    /// <summary>
    /// Controllers (and devices of unknown kind) get a motor first; when there are none the motor
    /// step is skipped.
    /// </summary>
    private void DevicesChosen(List<ObservableDeviceInfo> devices)
    {
        _selectedDevices = devices;
        // Pairings from an earlier pass, reached again through Back, are cleared so they do not
        // carry over.
        foreach (var device in devices)
        {
            device.PairedMotor = null;
            device.HasThirdPartyMotor = false;
        }

        var controllers = ControllersNeedingMotor();
        if (controllers.Count > 0)
        {
            CurrentStage = GuidedStartupScreenStage.MotorSelection;
            // Only the devices that need a motor are sent to the motor screen.
            WeakReferenceMessenger.Default.Send(new MotorSelectionMessage(controllers));
        }
        else
        {
            ShowTemplateSelection();
        }
    }

    private List<ObservableDeviceInfo> ControllersNeedingMotor() =>
        _selectedDevices.Where(device => DeviceCategories.RequiresMotor(device.DeviceCategory)).ToList();

    /// <summary>
    /// Back from motors returns to the device screen that was used.
    /// </summary>
    public void Receive(MotorSelectionBackNavigationMessage message) => CurrentStage = _deviceStage;

    /// <summary>
    /// Pairs each controller with the motor chosen for it, keyed by the controller's instance.
    /// </summary>
    public void Receive(MotorSelectionNextNavigationMessage message)
    {
        foreach (var device in _selectedDevices)
        {
            // Every selected device is rewritten: one missing from the pairs, or a null map, ends
            // with no motor, and the third-party flag is true only if its instance ID is listed.
            device.PairedMotor = message.ControllerMotorPairs != null
                && message.ControllerMotorPairs.TryGetValue(device.InstanceId, out var motor) ? motor : null;
            device.HasThirdPartyMotor = message.ThirdPartyMotorControllerInstanceIds?.Contains(device.InstanceId) ?? false;
        }

        ShowTemplateSelection();
    }

    private void ShowTemplateSelection()
    {
        CurrentStage = GuidedStartupScreenStage.TemplateSelection;
        // The template screen gets the full device list, motors included.
        WeakReferenceMessenger.Default.Send(new TemplateSelectionMessage(_selectedDevices));
    }

    public void Receive(TemplateSelectionBackNavigationMessage message)
    {
        // Back goes to motors only if that step applies to the current devices; with no device
        // needing a motor it goes straight to the device screen.
        CurrentStage = ControllersNeedingMotor().Count > 0 ? GuidedStartupScreenStage.MotorSelection : _deviceStage;
    }

    public void Receive(TemplateSelectionNextNavigationMessage message)
    {
        // A Next without template info is ignored and the stage stays on template selection.
        if (message.TemplateSelectionInfo == null)
            return;

        _templateSelectionInfo = message.TemplateSelectionInfo;
        CurrentStage = GuidedStartupScreenStage.ProjectCreation;
    }

    [RelayCommand]
    private void BackProjectCreationStage() => CurrentStage = GuidedStartupScreenStage.TemplateSelection;

    /// <summary>
    /// Creates the project (or adds the systems to the open one) from the chosen templates; a
    /// notice tells which default values could not be loaded.
    /// </summary>
    [RelayCommand]
    private async Task CreateProject()
    {
        // A name is required only for a new project; when adding to the open project it is passed
        // but not checked.
        if (!IsFromProjectTree && string.IsNullOrWhiteSpace(ProjectName))
        {
            _dialogMessage.ShowWarning(Resources.GuidedStartupViewModel_ProjectNameRequiredMessage, ProjectCreationHeading);
            return;
        }

        // The third-party motor warning is only shown; creation goes on afterwards.
        if (_selectedDevices.Any(device => device.HasThirdPartyMotor))
        {
            _dialogMessage.ShowWarning(Resources.GuidedStartupViewModel_ThirdPartyMotorWarningMessage,
                Resources.GuidedStartupViewModel_ThirdPartyMotorWarningTitle);
        }

        // IsCreating stays true for the whole await, and finally clears it on success and on
        // failure.
        IsCreating = true;
        try
        {
            // The last argument is true when this run creates a new project rather than adding to
            // the open one.
            var result = await _projectService.CreateFromTemplateAsync(_templateSelectionInfo, ProjectName.Trim(), !IsFromProjectTree);
            WeakReferenceMessenger.Default.Send(new ProjectChangedMessage());
            var notice = TemplateDefaultsNoticeBuilder.Build(result);
            // When the builder returns null, no notice is sent.
            if (notice != null)
            {
                WeakReferenceMessenger.Default.Send(new GuidedStartupNoticeMessage(notice, Resources.GuidedStartupViewModel_DefaultValuesTitle));
            }
        }
        catch (Exception e)
        {
            // On failure the error is shown and return skips Close, so the window stays open with
            // every choice kept for another try.
            _dialogMessage.ShowError(e, ProjectCreationHeading);
            return;
        }
        finally
        {
            IsCreating = false;
        }

        Close(created: true);
    }

    public void Receive(GuidedStartupCancelRequestedMessage message)
    {
        // Cancelling needs confirmation; declining leaves the wizard as it is.
        if (_dialogMessage.ShowQuestion(Resources.GuidedStartupViewModel_DiscardConfirmationMessage,
                Resources.GuidedStartupViewModel_DiscardConfirmationTitle))
        {
            Close(created: false);
        }
    }

    /// <summary>
    /// The flag is cleared again in Close, so each run started from the project tree must send this
    /// message anew.
    /// </summary>
    public void Receive(GuidedStartupFromProjectTreeMessage message) => IsFromProjectTree = true;

    /// <summary>
    /// Resets every step for the next run and asks the main window to close this one.
    /// </summary>
    private void Close(bool created)
    {
        WeakReferenceMessenger.Default.Send(new GuidedStartupResetMessage());
        // The local state goes back to its starting values: no devices, no templates, the initial
        // stage and the default name.
        _selectedDevices = [];
        _templateSelectionInfo = [];
        CurrentStage = GuidedStartupScreenStage.Initial;
        ProjectName = Resources.GuidedStartupViewModel_DefaultProjectName;

        // IsCreating reports whether anything was created, and FromProjectTree still carries this
        // run's flag.
        WeakReferenceMessenger.Default.Send(new OpenGuidedStartupWindowMessage { IsOpened = false, IsCreating = created, FromProjectTree = IsFromProjectTree });
        WeakReferenceMessenger.Default.Send(new WindowStateMessage { WindowType = GetType(), State = WindowStateInformation.Closed });
        // Cleared after the messages: the main window answers a close from the project tree by
        // announcing the project tree once more.
        IsFromProjectTree = false;
    }

    private void UpdateSteps()
    {
        // Both device screens count as step 0; Initial and any other stage give -1, so no step is
        // current.
        var current = CurrentStage switch
        {
            GuidedStartupScreenStage.Autoscan or GuidedStartupScreenStage.DeviceSelection => 0,
            GuidedStartupScreenStage.MotorSelection => 1,
            GuidedStartupScreenStage.TemplateSelection => 2,
            GuidedStartupScreenStage.ProjectCreation => 3,
            _ => -1,
        };

        for (var index = 0; index < Steps.Count; index++)
        {
            Steps[index].IsCurrent = index == current;
        }

        // The motor step shows as skipped only once the wizard is past it and no device needs a
        // motor: at templates (2) with no controllers it is skipped, while at the device step (0)
        // it never is.
        Steps[1].IsSkipped = current > 1 && ControllersNeedingMotor().Count == 0;
    }
}
