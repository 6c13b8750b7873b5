using AyaNova.Api.ControllerHelpers;
using AyaNova.Biz;
using Xunit;

namespace AyaNova.Tests;

// Rules the server's controllers rest on: role checks against BizRoles, and the server state with its licence lock.
public class RulesTests
{
    [Fact]
    public void RoleLevelsFollowBizRoles()
    {
        // Customer: change = BizAdmin|Service|..., read full = Tech|..., select = All
        Assert.True(Authorized.HasModifyRole(AuthorizationRoles.Service, AyaType.Customer));
        Assert.True(Authorized.HasReadFullRole(AuthorizationRoles.Service, AyaType.Customer)); // change implies read
        Assert.False(Authorized.HasModifyRole(AuthorizationRoles.Tech, AyaType.Customer));
        Assert.True(Authorized.HasReadFullRole(AuthorizationRoles.Tech, AyaType.Customer));
        Assert.False(Authorized.HasReadFullRole(AuthorizationRoles.Inventory, AyaType.Customer));
        Assert.True(Authorized.HasSelectRole(AuthorizationRoles.Inventory, AyaType.Customer));
        Assert.False(Authorized.HasDeleteRole(AuthorizationRoles.NoRole, AyaType.Customer));
        // a type with no role set is denied to everyone
        Assert.False(Authorized.HasAnyRole(AuthorizationRoles.All, AyaType.NoType));
    }

    [Fact]
    public void SystemLockOverridesEveryStateChangeUntilCleared()
    {
        var s = new ApiServerState();
        Assert.True(s.IsClosed);
        s.SetSystemLock("no licence");
        s.SetOpen();
        Assert.False(s.IsOpen);
        Assert.True(s.IsClosed);
        Assert.False(s.IsOpsOnly);
        Assert.Equal(ApiErrorCode.API_OPS_ONLY, s.ApiErrorCode);
        Assert.Contains("no licence", s.Reason);
        s.ClearSystemLock();
        Assert.True(s.IsOpen);
        Assert.Equal("", s.Reason);
    }

    [Fact]
    public void ResumePriorStateSwapsOneLevel()
    {
        var s = new ApiServerState();
        s.SetOpen();
        s.SetOpsOnly("backup");
        s.ResumePriorState();
        Assert.True(s.IsOpen);
        s.ResumePriorState();
        Assert.True(s.IsOpsOnly);
        Assert.Equal("\"backup\"", s.Reason);
    }
}
