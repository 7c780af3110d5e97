/*
 * Follows a UserLevelService from its starting role through a change to Engineer. It checks which
 * roles that level can see or edit, and that UserRoleChanged fires once for two identical
 * SetUserRole calls.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.usermanagement;

namespace lanbenia.pnds.tests.service;

public class UserLevelServiceTests
{
    [Fact]
    public void ALevelReachesItemsOfItsOwnAndNarrowerRolesOnly()
    {
        var service = new UserLevelService();
        var raised = new List<UserRoles>();
        // Each role the event passes is appended in order, so the final list shows how often it
        // fired.
        service.UserRoleChanged += raised.Add;

        // The start is Expert, which reaches everything.
        Assert.True(service.IsExpert);
        Assert.True(service.IsVisible(UserRoles.Mechanic));

        service.SetUserRole(UserRoles.Engineer);
        service.SetUserRole(UserRoles.Engineer);
        Assert.True(service.IsEditable(UserRoles.Engineer));
        Assert.True(service.IsVisible(UserRoles.Mechanic));
        Assert.False(service.IsVisible(UserRoles.Expert));
        Assert.False(service.HaveAccesTo(UserRoles.Mechanic, UserRoles.Engineer));

        // Setting the same level again raises nothing.
        Assert.Equal(new[] { UserRoles.Engineer }, raised);
    }
}
