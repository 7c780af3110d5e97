/*
 * Walks the user through the selected devices one at a time, letting each device be given a
 * template and a system name. A TemplateSelectionMessage fills the device list and seeds one
 * TemplateSelectionInfo per device, keyed by the device's InstanceId string, with the "__blank__"
 * template and a composed name. Changing SelectedDeviceIndex loads that device's template list,
 * its stored choice and its name into the bound properties. Edits to the template or the name are
 * written back into the same dictionary. On the last device Next sends that dictionary onward, on
 * the first device Previous sends a back message, and a reset message clears the devices, the
 * selections and the index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.model.startup.guided;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.pnds.service.files;

namespace lanbenia.pnds.viewmodel.application.startup.guided;

/// <summary>
/// ViewModel für die Template-Auswahl pro selektiertem Gerät
/// </summary>
public partial class SystemTemplateSelectionViewModel : ObservableRecipient, IRecipient<TemplateSelectionMessage>, IRecipient<GuidedStartupResetMessage>
{
    /// <summary>
    /// Supplies the template list for a product code (the device's Name) and is passed to
    /// TemplateStructureBuilder when the tree is rebuilt.
    /// </summary>
    private readonly SystemTemplatesService _systemTemplatesService;

    #region generated

    /// <summary>
    /// Gets the value of the <see cref="_selectedDevice"/> field.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNavigationEnabled))]
    public partial ObservableDeviceInfo SelectedDevice { get; set; }

    /// <summary>
    /// The step's buttons work while a device is shown; after a reset there is none.
    /// </summary>
    public bool IsNavigationEnabled => SelectedDevice is not null;

    /// <summary>
    /// Gets the value of the <see cref="_selectedDeviceIndex"/> field.
    /// </summary>
    [ObservableProperty]
    public partial int SelectedDeviceIndex { get; set; } = -1;

    /// <summary>
    /// Gets the value of the <see cref="_selectedTemplate"/> field.
    /// </summary>
    [ObservableProperty]
    public partial SystemTemplateInfo SelectedTemplate { get; set; }

    /// <summary>
    /// Structural template tree for the currently selected template (drives TreeView on view).
    /// </summary>
    [ObservableProperty]
    public partial TemplateStructureNode? TemplateStructureRoot { get; set; }

    /// <summary>
    /// Gets the value of the <see cref="_templateList"/> field.
    /// </summary>
    [ObservableProperty]
    public partial ObservableCollection<SystemTemplateInfo> TemplateList { get; set; } = new ObservableCollection<SystemTemplateInfo>();

    /// <summary>
    /// Gets the value of the <see cref="_systemCustomName"/> field.
    /// </summary>
    [ObservableProperty]
    public partial string SystemCustomName { get; set; } = string.Empty;

    /// <summary>
    /// Index changes are how Previous and Next switch devices; an out-of-range value such as the -1
    /// set on reset loads no device but still refreshes the step label.
    /// </summary>
    partial void OnSelectedDeviceIndexChanged(int value)
    {
        if (value >= 0 && value < _selectedDevices.Count)
        {
            SelectedDevice = _selectedDevices[value];
            SelectDevice(SelectedDevice);
        }

        UpdateStepLabel();
    }

    /// <summary>
    /// Keeps the tree root's shown name and the device's stored SystemName in step with the edited
    /// text.
    /// </summary>
    partial void OnSystemCustomNameChanged(string oldValue, string newValue)
    {
        if (TemplateStructureRoot != null)
        {
            TemplateStructureRoot.Name = newValue;
        }

        // A device without a stored entry keeps the edited name only in this property.
        if (!_templateSelectionInfoByDeviceInstanceId.ContainsKey(SelectedDevice.InstanceId.ToString()))
        {
            return;
        }

        _templateSelectionInfoByDeviceInstanceId[SelectedDevice.InstanceId.ToString()].SystemName = newValue;
    }

    #endregion

    public string StepLabel
    {
        get;
        set => SetProperty(ref field, value);
    }= Resources.SystemTemplateSelectionViewModel_StepLabelDefault;

    /// <summary>
    /// Example: with 3 devices and index 1 the label shows position 2 of 3; with no devices, as
    /// after a reset, the default label is used.
    /// </summary>
    private void UpdateStepLabel()
    {
        // Erhöhe den SelectedDeviceIndex um 1, da dieser mit 0 beginnt
        StepLabel = _selectedDevices.Count > 0 ? string.Format(Resources.SystemTemplateSelectionViewModel_StepLabelWithPosition, (SelectedDeviceIndex + 1), _selectedDevices.Count) : Resources.SystemTemplateSelectionViewModel_StepLabelDefault;
    }

    /// <summary>
    /// Gets the value of the <see cref="_selectedDevices"/> field.
    /// </summary>
    private List<ObservableDeviceInfo> _selectedDevices = new List<ObservableDeviceInfo>();

    /// <summary>
    /// Holds one entry per device, keyed by InstanceId.ToString(); it is replaced on each new
    /// device list and on reset, and the Next message carries this same instance.
    /// </summary>
    private Dictionary<string, TemplateSelectionInfo> _templateSelectionInfoByDeviceInstanceId = new Dictionary<string, TemplateSelectionInfo>();

    public SystemTemplateSelectionViewModel(SystemTemplatesService systemTemplatesService)
    {
        // Activation registers the two IRecipient interfaces with the messenger, so the messages
        // are only received after this line.
        IsActive = true;
        _systemTemplatesService = systemTemplatesService;
    }

    /// <summary>
    /// Tells listeners that the view has loaded, via TemplateSelectionLoadedMessage.
    /// </summary>
    [RelayCommand]
    private static void Loaded()
    {
        WeakReferenceMessenger.Default.Send(new TemplateSelectionLoadedMessage());
    }

    void IRecipient<TemplateSelectionMessage>.Receive(TemplateSelectionMessage message)
    {
        GenerateItems(message.SelectedDevices);
    }

    private void GenerateItems(List<ObservableDeviceInfo> selectedDevices)
    {
        // An empty device list is ignored, so the previous devices and selections stay in place.
        if (selectedDevices.Count == 0)
        {
            return;
        }

        _selectedDevices = selectedDevices;
        _templateSelectionInfoByDeviceInstanceId = new Dictionary<string, TemplateSelectionInfo>();
        foreach (var selectedDevice in _selectedDevices)
        {
            // First throws InvalidOperationException when the service returns no template with
            // TemplateId "__blank__" for this product code.
            _templateSelectionInfoByDeviceInstanceId[selectedDevice.InstanceId.ToString()] = new TemplateSelectionInfo
            {
                SystemName = ComposeSystemName(selectedDevice),
                ControllerDeviceName = selectedDevice.Name,
                MotorDeviceName = ComposeMotorDeviceName(selectedDevice),
                SelectedTemplate = _systemTemplatesService.GetTemplatesForProductCode(selectedDevice.Name)
                    .First(static t => t.TemplateId == "__blank__"),
            };
        }

        // If the index was already 0, no change handler runs, so the device is assigned and loaded
        // explicitly in the next two lines.
        SelectedDeviceIndex = 0;
        SelectedDevice = _selectedDevices[0];
        SelectDevice(SelectedDevice);

        UpdateStepLabel();
    }

    /// <summary>
    /// Default card name derived from the selected hardware combo (controller + optional motor).
    /// </summary>
    private static string ComposeSystemName(ObservableDeviceInfo device)
    {
        // Example: a device shown as "C1" with paired motor "M1" gives "C1 + M1", with a
        // third-party motor "C1 + 3rd Party", and otherwise just "C1".
        if (device.PairedMotor is not null)
        {
            return $"{device.DisplayName} + {device.PairedMotor.Name}";
        }

        return device.HasThirdPartyMotor
            ? $"{device.DisplayName} + 3rd Party"
            : device.DisplayName;
    }

    /// <summary>
    /// Returns the paired motor's name; without one, it returns an empty string when the category
    /// needs a motor and the controller's own name when it does not.
    /// </summary>
    private static string ComposeMotorDeviceName(ObservableDeviceInfo device)
    {
        if (device.PairedMotor is not null)
        {
            return device.PairedMotor.Name;
        }
        return DeviceCategories.RequiresMotor(device.DeviceCategory) ? string.Empty : device.Name;
    }

    /// <summary>
    /// Device selected within combo boxes
    /// </summary>
    /// <param name="device"/>
    /// <exception cref="ArgumentNullException"/>
    /// <exception cref="ArgumentException"/>
    private void SelectDevice(ObservableDeviceInfo device)
    {
        // The device must be one of the current list, because its template list, stored entry and
        // name are all looked up from it.
        ArgumentNullException.ThrowIfNull(device, nameof(device));
        if (!_selectedDevices.Contains(device))
        {
            throw new ArgumentException("Device not in available list!");
        }

        // The template list is fetched from the service again on every device switch.
        TemplateList = new ObservableCollection<SystemTemplateInfo>(
            _systemTemplatesService.GetTemplatesForProductCode(device.Name));

        // With no stored entry, templateSelectionInfo stays null, so SelectedTemplate is cleared.
        _templateSelectionInfoByDeviceInstanceId.TryGetValue(device.InstanceId.ToString(), out var templateSelectionInfo);
        SelectedTemplate = templateSelectionInfo?.SelectedTemplate;
        // The stored per-device name is shown when one exists; otherwise the name is composed
        // from the hardware.
        SystemCustomName = string.IsNullOrEmpty(templateSelectionInfo?.SystemName)
            ? ComposeSystemName(device)
            : templateSelectionInfo!.SystemName;

        // Stores the composed name in an entry that has none; this covers the case where the name
        // property kept its value and so its change handler did not write it.
        if (templateSelectionInfo != null && string.IsNullOrEmpty(templateSelectionInfo.SystemName))
        {
            templateSelectionInfo.SystemName = SystemCustomName;
        }

        // Runs last so that the tree uses both the new template and the new name.
        RebuildTemplateStructure();
    }

    /// <summary>
    /// Records the chosen template for the current device, creating its entry from the current name
    /// and hardware if none exists, and then redraws the tree.
    /// </summary>
    [RelayCommand]
    private void SelectedTemplateChanged(SystemTemplateInfo selectedTemplate)
    {
        if (SelectedDevice == null || selectedTemplate == null)
        {
            return;
        }

        var instanceKey = SelectedDevice.InstanceId.ToString();
        if (!_templateSelectionInfoByDeviceInstanceId.TryGetValue(instanceKey, out var selectionInfo))
        {
            selectionInfo = new TemplateSelectionInfo
            {
                SystemName = SystemCustomName,
                ControllerDeviceName = SelectedDevice.Name,
                MotorDeviceName = ComposeMotorDeviceName(SelectedDevice),
            };
            _templateSelectionInfoByDeviceInstanceId[instanceKey] = selectionInfo;
        }

        selectionInfo.SelectedTemplate = selectedTemplate;
        RebuildTemplateStructure();
    }

    /// <summary>
    /// Without a template there is no tree; otherwise the root carries the current system name.
    /// </summary>
    private void RebuildTemplateStructure()
    {
        TemplateStructureRoot = SelectedTemplate == null
            ? null
            : TemplateStructureBuilder.BuildRoot(_systemTemplatesService, SelectedTemplate, SystemCustomName);
    }

    #region Commands

    [RelayCommand]
    private void PreviousDeviceButtonClick()
    {
        // On the first device, Previous leaves this step instead of moving the index.
        if (SelectedDeviceIndex > 0)
        {
            SelectedDeviceIndex = SelectedDeviceIndex - 1;
        }
        else
        {
            WeakReferenceMessenger.Default.Send(new TemplateSelectionBackNavigationMessage());
        }
    }

    [RelayCommand]
    private void NextDeviceButtonClick()
    {
        // On the last device, Next hands every device's selection onward in one message.
        if (SelectedDeviceIndex < _selectedDevices.Count - 1)
        {
            SelectedDeviceIndex += 1;
        }
        else
        {
            WeakReferenceMessenger.Default.Send(new TemplateSelectionNextNavigationMessage(_templateSelectionInfoByDeviceInstanceId));
        }
    }

    [RelayCommand]
    private static void CancelGuidedStartup()
    {
        // Cancelling is only requested here; the message's receivers decide what happens next.
        WeakReferenceMessenger.Default.Send(new GuidedStartupCancelRequestedMessage());
    }

    #endregion

    void IRecipient<GuidedStartupResetMessage>.Receive(GuidedStartupResetMessage message)
    {
        // The list is emptied before the index is set to -1, so the label handler sees no devices
        // and shows the default label.
        _selectedDevices = [];
        _templateSelectionInfoByDeviceInstanceId = new Dictionary<string, TemplateSelectionInfo>();
        SelectedDeviceIndex = -1;
        // Clearing the device also turns IsNavigationEnabled false.
        SelectedDevice = null!;
        SelectedTemplate = null!;
    }
} 
