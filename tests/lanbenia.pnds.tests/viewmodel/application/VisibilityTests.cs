/*
 * Tests SimpleVisibilityStrategy through a VisibilityContext, and SimpleEditabilityStrategy
 * directly, with the role either set in a UserLevelService or passed in. An item is visible or
 * editable when the role reaches its Accessibility or Editability level. Editing also needs a
 * system that is not Running.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.usermanagement;
using lanbenia.pnds.viewmodel.application.visibility;
using lanbenia.pnds.viewmodel.application.visibility.strategies.editability;
using lanbenia.pnds.viewmodel.application.visibility.strategies.visibility;

namespace lanbenia.pnds.tests.viewmodel.application;

/// <summary>
/// The visibility and editability of a project item for the user level set in the user level
/// service, as the controls and tree nodes ask for it.
/// </summary>
public class VisibilityTests
{
    /// <summary>
    /// The roles run from the one that sees most to the one that sees least, so the expected flags
    /// read true until the item's level is passed.
    /// </summary>
    private static readonly UserRoles[] WiderToNarrower = [UserRoles.Expert, UserRoles.Engineer, UserRoles.Mechanic];

    [Fact]
    public void AnItemIsVisibleUpToItsAccessibilityLevel()
    {
        var item = new BlobDataEntry { Accessibility = UserRoles.Engineer };
        var userLevelService = new UserLevelService();
        var context = new VisibilityContext(item, userLevelService);
        // The context checks through this strategy, so it must be set before any CheckVisibility
        // call.
        context.SetVisibilityStrategy(new SimpleVisibilityStrategy());

        // Select is lazy, so each role is set just before its own check as Assert.Equal enumerates
        // the sequence in order.
        var visible = WiderToNarrower.Select(role =>
        {
            userLevelService.SetUserRole(role);
            return context.CheckVisibility();
        });

        Assert.Equal([true, true, false], visible);
        Assert.False(context.CheckVisibility(UserRoles.Mechanic));
    }

    [Fact]
    public void AnItemIsEditableUpToItsEditabilityLevelWhileTheSystemDoesNotRun()
    {
        var item = new BlobDataEntry { Editability = UserRoles.Expert };
        var userLevelService = new UserLevelService();
        var strategy = new SimpleEditabilityStrategy();

        // A new UserLevelService passes an Expert-level check, so its starting role covers Expert.
        Assert.True(strategy.CheckEditability(item, userLevelService, SystemState.Stopped, ApplicationMode.Offline));
        Assert.False(strategy.CheckEditability(item, userLevelService, SystemState.Running, ApplicationMode.Offline));
        userLevelService.SetUserRole(UserRoles.Engineer);
        Assert.False(strategy.CheckEditability(item, userLevelService, SystemState.Stopped, ApplicationMode.Offline));
    }

    [Fact]
    public void ForAGivenRoleAnItemIsEditableUpToItsEditabilityLevelWhileTheSystemDoesNotRun()
    {
        var item = new BlobDataEntry { Editability = UserRoles.Engineer };
        var strategy = new SimpleEditabilityStrategy();

        Assert.False(strategy.CheckEditability(item, UserRoles.Engineer, SystemState.Running, ApplicationMode.Offline));
        // Unlike Running, Undefined does not block editing.
        Assert.True(strategy.CheckEditability(item, UserRoles.Engineer, SystemState.Undefined, ApplicationMode.Offline));
        Assert.False(strategy.CheckEditability(item, UserRoles.Mechanic, SystemState.Running, ApplicationMode.Offline));
    }
}
