/*
 * Checks the standard editability strategies of the jog, moving test, firmware update and auto
 * setup controls against a module entry that requires Engineer. Each answer combines the user's
 * role, held in a UserLevelService or a UIControlService, with the SystemState passed in. A
 * Mechanic role fails where Engineer passes.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.ui;
using lanbenia.pnds.service.usermanagement;
using lanbenia.pnds.viewmodel.application.visibility.strategies.editability;

namespace lanbenia.pnds.tests.viewmodel.application;

/// <summary>
/// The standard editability strategies of the complex controls: the user level against the
/// control's editability, and what the state of its system allows.
/// </summary>
public class StandardEditabilityTests
{
    [Fact]
    public void JogNeedsAConnectedSystemWithoutARunningNanoJProgram()
    {
        var entry = new ModuleEntry { Editability = UserRoles.Engineer };
        var userLevelService = new UserLevelService();
        var strategy = new StandardJogEditabilityStrategy();

        // A new UserLevelService passes the Engineer check, so its starting role covers Engineer.
        Assert.True(strategy.CheckEditability(entry, userLevelService, SystemState.TestModus));
        Assert.True(strategy.CheckEditability(entry, userLevelService, SystemState.Running));
        // Jog is refused while the state is Undefined and while a NanoJ program runs.
        Assert.False(strategy.CheckEditability(entry, userLevelService, SystemState.Undefined));
        Assert.False(strategy.CheckEditability(entry, userLevelService, SystemState.NanoJProgram));
        userLevelService.SetUserRole(UserRoles.Mechanic);
        Assert.False(strategy.CheckEditability(entry, userLevelService, SystemState.TestModus));
    }

    [Fact]
    public void AMovingTestIsSetUpWhileIdleStartedWhenConnectedAndStoppedWhileRunning()
    {
        var entry = new ModuleEntry { Editability = UserRoles.Engineer };
        // This strategy reads the role from UIControlService.CurrentUserLevel, not from a
        // UserLevelService.
        var controlService = new UIControlService { CurrentUserLevel = UserRoles.Engineer };
        var strategy = new StandardMovingTestEditabilityStrategy();

        // The data grid is editable while the state is Undefined but not while Running. Among the
        // states tried, the start button is editable only in TestModus.
        Assert.True(strategy.CheckDataGridEditability(entry, controlService, SystemState.Undefined));
        Assert.False(strategy.CheckStartButtonEditability(entry, controlService, SystemState.Undefined));
        Assert.True(strategy.CheckStartButtonEditability(entry, controlService, SystemState.TestModus));
        Assert.False(strategy.CheckStartButtonEditability(entry, controlService, SystemState.Running));
        Assert.False(strategy.CheckDataGridEditability(entry, controlService, SystemState.Running));
        controlService.CurrentUserLevel = UserRoles.Mechanic;
        Assert.False(strategy.CheckDataGridEditability(entry, controlService, SystemState.Undefined));
    }

    [Fact]
    public void AFirmwareIsLoadedWhileNothingRunsAndWrittenToAConnectedDeviceAsAnAutoSetupRuns()
    {
        var entry = new ModuleEntry { Editability = UserRoles.Engineer };
        var userLevelService = new UserLevelService();
        var firmware = new StandardFirmwareUpdateEditabilityStrategy();
        var autoSetup = new StandardAutoSetupEditabilityStrategy();

        // Loading from file is allowed while Disconnected, but updating the device needs
        // TestModus; loading from the cloud is refused while Running.
        Assert.True(firmware.CheckLoadFromFileButtonEditability(entry, userLevelService, SystemState.Disconnected));
        Assert.False(firmware.CheckUpdateDeviceButtonEditability(entry, userLevelService, SystemState.Disconnected));
        Assert.True(firmware.CheckUpdateDeviceButtonEditability(entry, userLevelService, SystemState.TestModus));
        Assert.False(firmware.CheckLoadFromCloudEditability(entry, userLevelService, SystemState.Running));
        Assert.False(autoSetup.CheckEditability(entry, userLevelService, SystemState.Undefined));
        // Auto setup works the other way round: it is editable while Running and refused while
        // Undefined, and its context menu stays disabled while Running.
        Assert.True(autoSetup.CheckEditability(entry, userLevelService, SystemState.Running));
        Assert.False(autoSetup.CheckContextMenuEditability(entry, userLevelService, SystemState.Running));
    }
}
