using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.service.files;
using lanbenia.pnds.viewmodel.application.startup.guided;
using Microsoft.Extensions.Logging.Abstractions;

namespace lanbenia.pnds.tests.viewmodel.application;

/// <summary>
/// The guided start-up's template step, as its view model receives the selected devices and hands
/// the choice per device on. In the cloud collection: the templates folder it reads is shared.
/// </summary>
[Collection("cloud")]
public class GuidedStartupTests
{
    [Fact]
    public void TemplateSelectionNamesEachSystemAfterItsControllerAndMotor()
    {
        var service = new SystemTemplatesService(new SystemTemplatesCloudClient(NullLogger<SystemTemplatesCloudClient>.Instance, new HttpClient()));
        var selection = new SystemTemplateSelectionViewModel(service);
        var motor = new ObservableDeviceInfo { Name = "AS4118", DeviceCategory = "Motor" };
        var controller = new ObservableDeviceInfo { Name = "C5-E", DeviceCategory = "Controller", PairedMotor = motor };
        var thirdParty = new ObservableDeviceInfo { Name = "N5", DeviceCategory = "Controller", HasThirdPartyMotor = true };
        var pdMotor = new ObservableDeviceInfo { Name = "PD4-C", DeviceCategory = "PD Motor" };
        TemplateSelectionNextNavigationMessage? next = null;
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<TemplateSelectionNextNavigationMessage>(recipient, (_, message) => next = message);

        WeakReferenceMessenger.Default.Send(new TemplateSelectionMessage([controller, thirdParty, pdMotor]));
        Assert.Equal("C5-E + AS4118", selection.SystemCustomName);
        Assert.Equal("C5-E + AS4118", selection.TemplateStructureRoot!.Name);
        selection.NextDeviceButtonClickCommand.Execute(null);
        selection.SystemCustomName = "Axis 2";
        selection.NextDeviceButtonClickCommand.Execute(null);
        selection.NextDeviceButtonClickCommand.Execute(null);
        WeakReferenceMessenger.Default.Unregister<TemplateSelectionNextNavigationMessage>(recipient);

        Assert.NotNull(next);
        var infos = next!.TemplateSelectionInfo;
        var first = infos[controller.InstanceId.ToString()];
        Assert.Equal(("C5-E + AS4118", "C5-E", "AS4118", SystemTemplatesService.BlankTemplateId),
            (first.SystemName, first.ControllerDeviceName, first.MotorDeviceName, first.SelectedTemplate!.TemplateId));
        var second = infos[thirdParty.InstanceId.ToString()];
        Assert.Equal(("Axis 2", string.Empty), (second.SystemName, second.MotorDeviceName));
        Assert.Equal(("PD4-C", "PD4-C"), (infos[pdMotor.InstanceId.ToString()].SystemName, infos[pdMotor.InstanceId.ToString()].MotorDeviceName));
    }
}
